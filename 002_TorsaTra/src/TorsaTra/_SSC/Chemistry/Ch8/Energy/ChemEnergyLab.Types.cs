/*
 * Declares the nested types that the rest of the partial class fills and reads, mostly small
 * classes and structs that only hold fields. Beyond field defaults, the behavior here is the Nd
 * constructor, the AddSpec helper that writes entries into a string-keyed Sp table, and Reactor's
 * Running check.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab : MonoBehaviour
    {
        /// <summary>
        /// The fields are readonly, so a tree built from Nd cannot be changed after construction.
        /// Its ch array holds children of the same type, which makes the tree recursive, and
        /// whatever the caller passes as ch decides what a leaf looks like.
        /// </summary>
        class Nd { public readonly string e; public readonly Nd[] ch; public Nd(string e, Nd[] ch) { this.e = e; this.ch = ch; } }
        class Sp { public Nd t; public bool bent, pyr, poly; public Nd[] parts; public UnityEngine.Vector3[] offs; }
        /// <summary>
        /// Assigns through the dictionary indexer, so a repeated key replaces the earlier Sp
        /// instead of throwing. Entries made here leave parts and offs null and poly false, so any
        /// code that needs them must set them separately.
        /// </summary>
        static void AddSpec(Dictionary<string, Sp> specs, string k, Nd t, bool bent = false, bool pyr = false) { specs[k] = new Sp { t = t, bent = bent, pyr = pyr }; }

        struct CalcRx { public string eq, re, pr; public bool book; public float meas; public bool nh3; }
        struct HeatEx { public string name, eq, re, pr, why; public float dh; public float tt; public bool lab; }
        struct BondKind { public string key, a, b; public int order; public int be; }
        struct Substance { public string name, sp, why; public int mp, bp; }
        struct Device { public string name, flow, why; }

        struct LA { public string e; public Vector3 p; public int pa; }
        struct LaidBond { public int a, b, o; }
        struct StageLight { public Light light; public float local; public float strength; }

        class CAtom { public string e; public Transform t; public Vector3 rp, pp, spread, tgt; }

        class CBond
        {
            public int a, b, o, v, kind;
            public string key;
            public bool done;
            /// <summary>
            /// Each CBond creates its own list, and readonly keeps the reference fixed, so code
            /// adds to or clears this list rather than replacing it.
            /// </summary>
            public readonly List<MeshRenderer> cs = new List<MeshRenderer>();
        }

        class Spark { public Transform t; public MeshRenderer r; public Vector3 v; public float life, max, size, drag; public Color c; }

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

        class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }

        class Nucleon { public MeshRenderer r; public Vector3 home; public bool p, gone; public float ph, flash; }

        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size, a; public Color c; }

        class GuideRow { public GameObject go; public Image bg, badge; public TextMeshProUGUI num, text; }


        class Mol
        {
            public Transform g;
            public string sp;
            public float rad, fy;
            public Vector3 home;
            public bool fall;
            /// <summary>
            /// Created per Mol and fixed by readonly, so atoms are appended to this list rather
            /// than swapped in as a new one.
            /// </summary>
            public readonly List<MolAtom> atoms = new List<MolAtom>();
        }

        class MolAtom { public string e; public MeshRenderer r; public Color c; }

        class Fly { public MeshRenderer r; public TextMeshPro l; public Vector3 from, to; public Color c0, c1; public float s0, s1; }

        class Rx
        {
            public string re, pr;
            public Dictionary<string, Color> cre, cpr;
            /// <summary>
            /// With these defaults, an Rx whose lay is never set uses "swap", and its ppt is an
            /// empty string rather than null.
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
            /// Running is true only when t has been set to zero or more and done is still false. A
            /// new Reactor starts with t at -1, so it is not running until something starts its
            /// clock. For example, t = 0.5 with done false gives true, and setting done gives false
            /// whatever t is.
            /// </summary>
            public bool Running => t >= 0f && !done;
            /// <summary>
            /// The re, pr and fly lists are created once per Reactor and fixed by readonly, so they
            /// are filled and cleared in place.
            /// </summary>
            public readonly List<Mol> re = new List<Mol>();
            public readonly List<Mol> pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();
            /// <summary>
            /// The -1 start value is what keeps Running false before the reaction begins.
            /// </summary>
            public float t = -1f;
        }

        class Ask { public RectTransform card; public TextMeshProUGUI eyebrow, q; public List<Pill> opts; }

        class Vessel { public Transform g; public MeshRenderer liquid, top; public float r, h; }

        class Flame
        {
            public Transform root, outer, core;
            public MeshRenderer ro, rc;
            public float on, target, size;
        }

        /// <summary>
        /// The value starts at 25 until some other code writes it.
        /// </summary>
        class Thermo { public Transform g, merc; public TextMeshPro label; public float value = 25f; }

        class Grain { public Transform t; public int col; public Vector3 home, liq, v; public float ph; public bool mol; }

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

        class PauseButton { public Image icon; public TextMeshProUGUI label; }

        class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }

        class Stepper { public TextMeshProUGUI value; public Pill minus, plus; }

        class Notation { public TextMeshProUGUI a, z, sym; }

        class Fact { public TextMeshProUGUI value; }
    }
}
