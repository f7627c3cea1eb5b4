/*
 * Groups the small record types nested inside PowerLab that hold per-object state: scene
 * references such as transforms, renderers, lights and text, plus the numbers and colors that
 * drive them. Nearly all members are public mutable fields with no logic, so any code holding an
 * instance can change it directly. Only QFlow and Reactor derive values. QFlow walks an array of
 * question entries through its index, and Reactor reports whether it is running from its time
 * value and done flag. Collections marked readonly are created with their owner and can be cleared
 * or refilled but never replaced.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        partial class ECell
        {
            /// <summary>
            /// The array holds exactly two slots; readonly fixes the array reference, not its
            /// elements, so both entries can still be assigned.
            /// </summary>
            public readonly MeshRenderer[] els = new MeshRenderer[2];
            /// <summary>
            /// These tuning values start at the given defaults for each new instance, and none is
            /// readonly, so each instance can change them.
            /// </summary>
            public float ex = 0.85f, R = 1.5f, liqTop = 1.9f,
                eY0 = 0.30f, eH = 2.75f, BY = 4.15f,
                pull = 1.6f, eW = 0.30f, labY = 3.35f, spd = 1f;
            public readonly List<EIon> list = new List<EIon>();
            public readonly List<EBub> bubs = new List<EBub>();
            public readonly List<EAnim> anims = new List<EAnim>();
            /// <summary>
            /// Both slots begin at -9f rather than the float default of 0f.
            /// </summary>
            public readonly float[] last = { -9f, -9f };
            public readonly List<MeshRenderer> dots = new List<MeshRenderer>();
            public readonly List<float> dotS = new List<float>();
            public readonly TextMeshPro[] pol = new TextMeshPro[2];
            public readonly TextMeshPro[] term = new TextMeshPro[2];
        }

        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag;
            public Color c;
        }

        class Piece
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public Color c;
            public Vector3 axis;
            public float spin, phase, sway, max;
            public Vector3 size;
            public bool spark;
            public Quaternion rot;
        }

        class Meter
        {
            public RectTransform fill;
            public Image fillImg;
            public TextMeshProUGUI value;
        }

        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p, gone;
            public float ph, flash;
        }

        class Mote
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home, amp;
            public float ph, sp, size, a;
            public Color c;
        }

        class Qs
        {
            public string q, how, ex;
            public string[] o;
            public int c;
            public Func<bool> chk;
            public Action after;
            public Func<Pill[]> dock;
            public Func<RectTransform[]> panel;
            /// <summary>
            /// Entries that never set wait keep 3.5f.
            /// </summary>
            public float wait = 3.5f;
        }

        class QFlow
        {
            public Ask ask;
            public TextMeshProUGUI msg;
            public Qs[] list;
            public string fin;
            public int i;
            public bool rev;
            public float tA, tWait;
            public Action changed;
            /// <summary>
            /// Over turns true once i reaches list.Length, so an empty list is over at once. Cur
            /// then returns null instead of indexing past the end: with three entries and i at 3,
            /// Over is true and Cur is null. Reading either throws if list itself is null.
            /// </summary>
            public bool Over => i >= list.Length;
            public Qs Cur => Over ? null : list[i];
            /// <summary>
            /// Starts at -1, which is not a valid array index, unlike the int default of 0.
            /// </summary>
            public int pick = -1;
        }

        class Puff
        {
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag, grow;
            public Color c;
            public bool on;
        }

        class GvMetal
        {
            public string k, n, salt, ani;
            public int z;
            public float e, liqA;
            public Color rod, liq;
        }

        class GvFloat
        {
            public TextMeshPro l;
            public MeshRenderer e;
            public Vector3 a, b;
            public float u, y0;
        }

        class GvMove
        {
            public EIon m;
            public Vector3 from, to;
            public float u;
        }

        class GuideRow
        {
            public GameObject go;
            public Image bg, badge;
            public TextMeshProUGUI num, text;
        }

        class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }

        class Salt
        {
            public string k, n, f;
            public float M, H;
            public int sgn;
            public Color c;
        }

        class NkN
        {
            public Transform t;
            public Vector3 v;
            public float life;
            public bool on;
        }

        class NkFuel
        {
            public MeshRenderer r;
            public Vector3 p;
            public float cool, flash;
        }

        class FxLight
        {
            public Light l;
            public float range;
            /// <summary>
            /// power and color are delegates, so each read calls them again and can give a fresh
            /// value; an unset one is null and throws if invoked.
            /// </summary>
            public Func<float> power;
            public Func<Color> color;
        }

        class Nd
        {
            public readonly string e;
            public readonly Nd[] ch;

            /// <summary>
            /// Both fields are readonly and set only here. ch keeps the same array reference, so
            /// later writes to that array show through this node, and a null ch is stored as given.
            /// </summary>
            public Nd(string e, Nd[] ch)
            {
                this.e = e;
                this.ch = ch;
            }
        }

        class Sp
        {
            public Nd t;
            public bool bent, pyr, poly;
            public Nd[] parts;
            public Vector3[] offs;
        }

        class Mol
        {
            public Transform g;
            public string sp;
            public float rad, fy;
            public Vector3 home;
            public bool fall;
            public readonly List<MolAtom> atoms = new List<MolAtom>();
        }

        class MolAtom
        {
            public string e;
            public MeshRenderer r;
            public Color c;
        }

        class Fly
        {
            public MeshRenderer r;
            public TextMeshPro l;
            public Vector3 from, to;
            public Color c0, c1;
            public float s0, s1;
        }

        class Rx
        {
            public string re, pr;
            public Dictionary<string, Color> cre, cpr;
            /// <summary>
            /// ppt starts as an empty string instead of null, so string calls on a fresh Rx do not
            /// throw.
            /// </summary>
            public string lay = "swap";
            public string ppt = "";
        }

        class Reactor
        {
            public Transform root;
            public float cx;
            public bool done, broke;
            public Rx rx;
            public Action onDone;
            /// <summary>
            /// Running needs both a non-negative t and done still false, and the initial t of -1
            /// keeps it false until t is set. For example, t=0 with done=false gives true, while
            /// t=2 with done=true gives false; broke plays no part.
            /// </summary>
            public bool Running => t >= 0f && !done;
            public readonly List<Mol> re = new List<Mol>();
            public readonly List<Mol> pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();
            public float t = -1f;
        }

        class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI eyebrow, q;
            public List<Pill> opts;
        }

        class Vessel
        {
            public Transform g;
            public MeshRenderer liquid, top;
            public float r, h, level;
        }

        class Flame
        {
            public Transform root, outer, core;
            public MeshRenderer ro, rc;
            public float on, target, size;
        }

        class Thermo
        {
            public Transform g, merc;
            public TextMeshPro label;
            /// <summary>
            /// A new Thermo reads 25 until value is set.
            /// </summary>
            public float value = 25f;
        }

        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }

        class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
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

        class Stepper
        {
            public TextMeshProUGUI value;
            public Pill minus, plus;
        }

        class Notation
        {
            public TextMeshProUGUI a, z, sym;
        }

        class Fact
        {
            public TextMeshProUGUI value;
        }

        /// <summary>
        /// LA and StageLight are structs, so assigning or reading one from a list or array copies
        /// it; changing a field on that copy leaves the stored element unchanged.
        /// </summary>
        struct LA
        {
            public string e;
            public Vector3 p;
            public int pa;
        }

        struct StageLight
        {
            public Light light;
            public float local, strength;
        }
    }
}
