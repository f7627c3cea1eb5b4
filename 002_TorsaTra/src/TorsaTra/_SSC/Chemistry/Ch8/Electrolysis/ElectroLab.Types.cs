/*
 * Declares the data-only inner types that the rest of the partial ElectroLab class fills and
 * reads. They cover molecule description and layout (LA, Nd, Sp, SpecTable), reaction animation
 * state (Mol, MolAtom, Fly, Rx, Reactor), 3D props (Vessel, Flame, Thermo, Puff, NaDrop, Ball3,
 * FxLight, StageLight) and UI widgets (Pill, Ask, TabCard, Stepper and others). Apart from
 * Reactor.Running and the QFlow.Over and QFlow.Cur properties, the types hold fields only, so all
 * behaviour lives in the class's other files.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        #region Inner types

        struct LA
        {
            public string e; public Vector3 p; public int pa;
        }

        /// <summary>
        /// Both fields are readonly and set only in the constructor, so a built tree's links cannot
        /// be re-pointed, though the child array's slots can still be overwritten.
        /// </summary>
        class Nd { public readonly string e; public readonly Nd[] ch; public Nd(string e, Nd[] ch) { this.e = e; this.ch = ch; } }

        class Sp { public Nd t; public bool bent, pyr, poly; public Nd[] parts; public Vector3[] offs; }
        /// <summary>
        /// LayoutKind.Auto lets the runtime order the fields freely. Because the struct wraps a
        /// reference, every copy shares the same dictionary.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        struct SpecTable { public Dictionary<string, Sp> d; }

        class Mol
        {
            public Transform g; public string sp; public float rad, fy;
            public readonly List<MolAtom> atoms = new List<MolAtom>();
            public Vector3 home; public bool fall;
        }
        class MolAtom { public string e; public MeshRenderer r; public Color c; }

        class Fly { public MeshRenderer r; public TextMeshPro l; public Vector3 from, to; public Color c0, c1; public float s0, s1; }

        /// <summary>One balanced reaction and the colours that follow each element.</summary>
        class Rx
        {
            public string re, pr;
            /// <summary>
            /// Both fields default to non-null strings, so an Rx built without setting them can
            /// still be compared against "swap".
            /// </summary>
            public string lay = "swap", ppt = "";
            /// <summary>
            /// Element names are the keys. One map holds the reactant-side colours and the other
            /// the product-side colours.
            /// </summary>
            public Dictionary<string, Color> cre, cpr;
        }

        class Reactor
        {
            /// <summary>
            /// The lists are readonly references, so their contents are changed in place rather
            /// than the lists being replaced.
            /// </summary>
            public readonly List<Mol> re = new List<Mol>(), pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();
            public Transform root;
            /// <summary>
            /// t starts at -1, so Running stays false until t is set to zero or more.
            /// </summary>
            public float t = -1f, cx;
            public bool done, broke;
            public Rx rx;
            public Action onDone;
            /// <summary>
            /// With t at -1, Running is false; with t at 0.3 and done false, it is true; once done
            /// is true, it is false whatever t is.
            /// </summary>
            public bool Running { get { return t >= 0f && !done; } }
        }

        class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI eyebrow, q;
            public List<Pill> opts;
        }

        class Vessel { public Transform g; public MeshRenderer liquid, top; public float r, h, level; }
        class Flame { public Transform root, outer, core; public MeshRenderer ro, rc; public float on, target, size; }

        class Thermo
        {
            public Transform g, merc;
            public TextMeshPro label;
            /// <summary>
            /// The reading starts at 25 before any code changes it.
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

        class PauseButton { public Image icon; public TextMeshProUGUI label; }
        class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }
        class QFlow
        {
            public Ask ask;
            public TextMeshProUGUI msg;
            public Qs[] list;
            public string fin;
            /// <summary>
            /// pick starts at -1, before any option has been chosen.
            /// </summary>
            public int i, pick = -1;
            public bool rev;
            public float tA, tWait;
            public Action changed;
            /// <summary>
            /// list must be assigned first or this throws. With three questions, i equal to 3 makes
            /// Over true and Cur null.
            /// </summary>
            public bool Over { get { return i >= list.Length; } }
            public Qs Cur { get { return Over ? null : list[i]; } }
        }
        class Puff { public MeshRenderer r; public Vector3 v; public float life, max, size, drag, grow; public Color c; public bool on; }
        class GuideRow { public GameObject go; public Image bg, badge; public TextMeshProUGUI num, text; }
        class FxLight { public Light l; public float range; public Func<float> power; public Func<Color> color; }

        class NaDrop { public MeshRenderer r; public bool on; public float tx, tz; }

        class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }

        class SeRound
        {
            public bool cat, conc;
            public string a, b, w, x;
            /// <summary>
            /// As in QFlow, -1 means no answer picked yet.
            /// </summary>
            public int pick = -1;
            public bool done;
        }

        class SeRace
        {
            public SeNode a, b, w;
            public Transform ga, gb;
            public Vector3[] from, to;
            public float t;
            public bool fin;
            public Action cb;
        }

        class SeNode { public Transform t; public MeshRenderer r; public bool cat; public int i; public string k, n, p; public Color col; }

        class Stepper { public TextMeshProUGUI value; public Pill minus, plus; }
        class Notation { public TextMeshProUGUI a, z, sym; }
        class Fact { public TextMeshProUGUI value; }
        struct StageLight { public Light light; public float local, strength; }
        #endregion
    }
}
