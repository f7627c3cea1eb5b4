/*
 * Nested data holders for the AcidLab behaviour: scene objects (balls, vessels, flames, a
 * thermometer, lights), chemistry data (pH samples, element trees, molecules, reactions) and UI
 * widgets (pills, cards, switches). They carry no logic apart from the PhSample constructor and
 * Reactor.Running, so their fields are set and read by the rest of AcidLab.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
            class Ball3
            {
                public Transform root;
                public MeshRenderer body;
                public Transform glow;
                public MeshRenderer glowR;
                public float size;
            }

            /// <summary>
            /// Carries one sample's name, colour and two numeric values along with a kind code that
            /// is derived once at construction.
            /// </summary>
            class PhSample
            {
                public string n;
                public int kind;
                public double c;
                public double k;
                public Color col;

                // sign: 1 acid, 0 neutral, -1 base; weak picks the weak acid or base of PhOf's kinds.
                public PhSample(string n, Color col, double c, double k, int sign, bool weak)
                {
                    this.n = n; this.col = col; this.c = c; this.k = k;
                    // Collapses sign and weak into five codes: sign 1 with weak gives 1 and
                    // without gives 0, sign -1 gives 3 when weak and 4 otherwise, and sign 0
                    // always gives 2 whatever weak says.
                    kind = sign > 0 ? (weak ? 1 : 0) : sign < 0 ? (weak ? 3 : 4) : 2;
                }
            }

            /// <summary>
            /// Power and colour are stored as functions rather than values, so each read that
            /// invokes them gets whatever they return at that moment.
            /// </summary>
            class FxLight
            {
                public Light l;
                public float range;
                public Func<float> power;
                public Func<Color> color;
            }

            /// <summary>
            /// A tree node made of an element string and child nodes. Both fields are readonly, so
            /// they are fixed by the constructor, although the elements of the ch array can still
            /// be replaced.
            /// </summary>
            class Nd
            {
                public readonly string e;
                public readonly Nd[] ch;

                public Nd(string e, Nd[] ch)
                {
                    this.e = e;
                    this.ch = ch;
                }
            }

            /// <summary>
            /// Nothing here ties the lengths of parts and offs together, so code that walks them in
            /// step must keep them matched itself.
            /// </summary>
            class Sp
            {
                public Nd t;
                public bool bent;
                public bool pyr;
                public bool poly;
                public Nd[] parts;
                public Vector3[] offs;
            }

            class Mol
            {
                public Transform g;
                public string sp;
                public float rad;
                public float fy;
                public Vector3 home;
                public bool fall;
                /// <summary>
                /// The list is created with each Mol and its reference cannot be reassigned, so
                /// callers fill or clear it instead of replacing it.
                /// </summary>
                public readonly List<MolAtom> atoms = new List<MolAtom>();
            }

            class MolAtom
            {
                public string e;
                public MeshRenderer r;
                public Color c;
            }

            /// <summary>
            /// Holds three pairs of values: positions from and to, colours c0 and c1, and floats s0
            /// and s1.
            /// </summary>
            class Fly
            {
                public MeshRenderer r;
                public TextMeshPro l;
                public Vector3 from;
                public Vector3 to;
                public Color c0;
                public Color c1;
                public float s0;
                public float s1;
            }

            class Rx
            {
                public string re;
                public string pr;
                public Dictionary<string, Color> cre;
                public Dictionary<string, Color> cpr;
                /// <summary>
                /// The layout string defaults to "swap" for any Rx that does not set it.
                /// </summary>
                public string lay = "swap";
                public string ppt = "";
            }

            class Reactor
            {
                public Transform root;
                public float cx;
                public bool done;
                public bool broke;
                public Rx rx;
                public Action onDone;
                /// <summary>
                /// True only after t has been set to zero or more and before done is set. For
                /// example, t = -1 gives false, t = 0 with done false gives true, and t = 2 with
                /// done true gives false.
                /// </summary>
                public bool Running { get { return t >= 0f && !done; } }
                public readonly List<Mol> re = new List<Mol>();
                public readonly List<Mol> pr = new List<Mol>();
                public readonly List<Fly> fly = new List<Fly>();
                /// <summary>
                /// Starting at -1 keeps a new reactor out of the running state until t is set.
                /// </summary>
                public float t = -1f;
            }

            class Ask
            {
                public RectTransform card;
                public TextMeshProUGUI eyebrow;
                public TextMeshProUGUI q;
                public List<Pill> opts;
            }

            class Vessel
            {
                public Transform g;
                public MeshRenderer liquid;
                public MeshRenderer top;
                public float r;
                public float h;
                public float level;
            }

            class Flame
            {
                public Transform root;
                public Transform outer;
                public Transform core;
                public MeshRenderer ro;
                public MeshRenderer rc;
                public float on;
                public float target;
                public float size;
            }

            class Thermo
            {
                public Transform g;
                public Transform merc;
                public TextMeshPro label;
                /// <summary>
                /// Starts the reading at 25 until something assigns it.
                /// </summary>
                public float value = 25f;
            }

            class Pill
            {
                public Button button;
                public Image fill;
                public Image stroke;
                public TextMeshProUGUI label;
                public CanvasGroup group;
                public int style;
            }

            class TabCard
            {
                public Image bg;
                public Image stroke;
                public Image glow;
                public Image tagBg;
                public TextMeshProUGUI title;
                public TextMeshProUGUI tag;
                public TextMeshProUGUI sub;
                public TextMeshProUGUI chevron;
            }

            class PauseButton
            {
                public Image icon;
                public TextMeshProUGUI label;
            }

            class SwitchRow
            {
                public Image track;
                public RectTransform knob;
                public TextMeshProUGUI state;
            }

            /// <summary>
            /// LA is a struct, so a value read from a list or array is a copy, and changing that
            /// copy does not update the stored element.
            /// </summary>
            struct LA
            {
                public string e;
                public Vector3 p;
                public int pa;
            }

            /// <summary>
            /// Stores a transform with a saved position, scale, rotation and on flag. Being a
            /// struct, it is copied on every assignment.
            /// </summary>
            struct Pose
            {
                public Transform t;
                public Vector3 p;
                public Vector3 s;
                public Quaternion r;
                public bool on;
            }

            struct StageLight
            {
                public Light light;
                public float local;
                public float strength;
            }
    }
}
