/*
 * Declares nested data holders for MeasureLab: particles, guide rows, saved poses, molecule trees
 * and reactions, lab apparatus, and UI controls. Almost all are classes with public fields and no
 * behaviour. Nd fixes its fields in a constructor, and Reactor derives Running from its timer and
 * done flag. Pose, LA and StageLight are structs and are copied by value. QFlow gets a pick field
 * here that starts at -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.UI;
using TouchControls = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        // ===========================================================
        //  Q FLOW DATA
        // ===========================================================
        partial class QFlow { public int pick = -1; }

        /// <summary>
        /// Every field starts at its default (r null, on false, floats zero) until its creator sets
        /// it.
        /// </summary>
        class Puff
        {
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag, grow;
            public Color c;
            public bool on;
        }

        // ===========================================================
        //  GUIDE (hint banner, numbered rows) refs
        // ===========================================================
        struct LA { public string e; public Vector3 p; public int pa; }

        class GuideRow
        {
            public GameObject go;
            public Image bg, badge;
            public TextMeshProUGUI num, text;
        }

        // ===========================================================
        //  3-D SCENE STATE
        // ===========================================================
        struct Pose { public Transform t; public Vector3 p, s; public Quaternion r; public bool on; }

        class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }

        /// <summary>
        /// power and color are delegates, read only when invoked, so the light can follow values
        /// that change. While they are still null, invoking them throws NullReferenceException.
        /// </summary>
        class FxLight
        {
            public Light l;
            public float range;
            public Func<float> power;
            public Func<Color> color;
        }

        /// <summary>
        /// Once constructed, e and ch cannot be reassigned. ch holds child nodes, so nodes form a
        /// tree. The array's elements can still be replaced, and ch is null if null was passed in.
        /// </summary>
        class Nd
        {
            public readonly string e;
            public readonly Nd[] ch;
            public Nd(string e, Nd[] ch) { this.e = e; this.ch = ch; }
        }

        class Sp
        {
            /// <summary>
            /// The root of an Nd tree.
            /// </summary>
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
            /// <summary>
            /// The list is created with the Mol and cannot be replaced, so atoms is never null.
            /// Only its contents change.
            /// </summary>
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
            /// lay starts as "swap" and ppt starts as "", so both are non-null even if never set.
            /// re, pr, cre and cpr start null.
            /// </summary>
            public string lay = "swap";
            public string ppt = "";
        }

        //  3-D scene
        class Reactor
        {
            public Transform root;
            /// <summary>
            /// These lists are created with the Reactor and are readonly, so they are refilled or
            /// cleared rather than replaced.
            /// </summary>
            public readonly List<Mol> re = new List<Mol>(), pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();
            /// <summary>
            /// t starts at -1, so a new Reactor reports that it is not running.
            /// </summary>
            public float cx, t = -1f;
            public bool done, broke;
            public Rx rx;
            public Action onDone;
            /// <summary>
            /// With t = -1 this is false. With t = 0 and done false it is true. Once done is true
            /// it is false whatever t holds.
            /// </summary>
            public bool Running { get { return t >= 0 && !done; } }
        }

        // ===========================================================
        //  MINI QUIZ UI REFS
        // ===========================================================
        class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI eyebrow, q;
            /// <summary>
            /// Unlike Spin.pills, opts is not created here and stays null until assigned.
            /// </summary>
            public List<Pill> opts;
        }

        // An open glass vessel whose liquid level we can move.
        class Vessel
        {
            public Transform g;
            public MeshRenderer liquid, top;
            public float r, h, level;
        }

        // A procedural burner flame: an inner core inside an outer cone.
        class Flame
        {
            public Transform root, outer, core;
            public MeshRenderer ro, rc;
            public float on, target, size;
        }

        // A thermometer whose liquid column rises with temperature.
        class Thermo
        {
            public Transform g, merc;
            public TextMeshPro label;
            /// <summary>
            /// Starts at 25, not zero.
            /// </summary>
            public float value = 25f;
        }

        class Spin
        {
            public TextMeshProUGUI value, label;
            /// <summary>
            /// Created empty, so it is never null for a new Spin.
            /// </summary>
            public List<Pill> pills = new List<Pill>();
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
            public Image bg, stroke, glow, tagBg; public TextMeshProUGUI title, tag, sub, chevron;
        }

        class PauseButton { public Image icon; public TextMeshProUGUI label; }

        class SwitchRow
        {
            public Image track; public RectTransform knob; public TextMeshProUGUI state;
        }

        // A value stepper with minus and plus buttons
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
        /// As a struct, a copy taken from an array or list is separate; changing the copy leaves
        /// the stored entry as it was.
        /// </summary>
        struct StageLight
        {
            public Light light;
            public float local;
            public float strength;
        }
    }
}
