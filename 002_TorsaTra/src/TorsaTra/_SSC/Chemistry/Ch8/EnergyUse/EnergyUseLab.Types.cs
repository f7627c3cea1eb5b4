/*
 * Plain records that the lab's partial pieces create, fill and pass to one another. Most are field
 * bags with no behaviour of their own. The few computed members (QFlow.Over and Cur,
 * Reactor.Running, EnFuel.n and x) derive their answer from fields each time they are read, so
 * changing a field changes them at once. The last group holds the pooled movers and state of the
 * photosynthesis, cell, burning and greenhouse models.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    // The records that the lab's pieces hold and pass between them; no piece declares them.
    // The shared ones are as the sibling chemistry labs declare them.
    public partial class EnergyUseLab
    {
        /// <summary>
        /// Walks a question list by index i. The pick field starts at -1, which is outside any
        /// array index, and tWait and tA are plain timers that the flow's owner advances.
        /// </summary>
        class QFlow
        {
            public Ask ask;
            public TextMeshProUGUI msg;
            public Qs[] list;
            public string fin;
            public int i, pick = -1;
            public bool rev;
            public float tA, tWait;
            public Action changed;
            /// <summary>
            /// Over reads list.Length, so list must be assigned before Over or Cur is read. With
            /// three questions, i = 3 makes Over true and Cur return null instead of indexing past
            /// the end, so callers can test Cur for null.
            /// </summary>
            public bool Over { get { return i >= list.Length; } }
            public Qs Cur { get { return Over ? null : list[i]; } }
        }

        class Sp { public Nd t; public bool bent, pyr, poly; public Nd[] parts; public Vector3[] offs; }

        class Puff { public MeshRenderer r; public Vector3 v; public float life, max, size, drag, grow; public Color c; public bool on; }

        class Reactor
        {
            public readonly List<Mol> re = new List<Mol>(), pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();
            public Transform root;
            /// <summary>
            /// Running is true only while t is zero or more and done is false. Because t starts at
            /// -1, a new reactor does not count as running until something sets t to 0 or above,
            /// and it stops counting once done is set.
            /// </summary>
            public float t = -1f, cx;
            public bool done, broke;
            public Rx rx;
            public Action onDone;
            public bool Running { get { return t >= 0f && !done; } }
        }

        class Mol
        {
            public Transform g; public string sp; public float rad, fy;
            public readonly List<MolAtom> atoms = new List<MolAtom>();
            public Vector3 home; public bool fall;
        }

        class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI eyebrow, q;
            public List<Pill> opts;
        }

        /// <summary>
        /// An immutable tree node: e and ch are fixed in the constructor and are read-only
        /// afterwards, though the array's elements can still be replaced.
        /// </summary>
        class Nd { public readonly string e; public readonly Nd[] ch; public Nd(string e, Nd[] ch) { this.e = e; this.ch = ch; } }

        struct LA
        {
            public string e; public Vector3 p; public int pa;
        }

        class Vessel { public Transform g; public MeshRenderer liquid, top; public float r, h, level; }

        class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }

        class Nucleon { public MeshRenderer r; public Vector3 home; public bool p, gone; public float ph, flash; }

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

        class PauseButton { public Image icon; public TextMeshProUGUI label; }

        class GuideRow { public GameObject go; public Image bg, badge; public TextMeshProUGUI num, text; }

        class FxLight { public Light l; public float range; public Func<float> power; public Func<Color> color; }

        class Thermo
        {
            public Transform g, merc;
            public TextMeshPro label;
            public float value = 25f;
        }

        class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }

        struct StageLight { public Light light; public float local, strength; }

        class Spark { public Transform t; public MeshRenderer r; public Vector3 v; public float life, max, size, drag; public Color c; }

        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size, a; public Color c; }

        class MolAtom { public string e; public MeshRenderer r; public Color c; }

        class Flame { public Transform root, outer, core; public MeshRenderer ro, rc; public float on, target, size; }

        class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }

        class Stepper { public TextMeshProUGUI value; public Pill minus, plus; }

        /// <summary>
        /// Unless a caller overrides them, lay starts as "swap" and ppt as an empty string, so
        /// neither is null when read.
        /// </summary>
        class Rx
        {
            public string re, pr;
            public string lay = "swap", ppt = "";
            public Dictionary<string, Color> cre, cpr;
        }

        class Fact { public TextMeshProUGUI value; }

        class Notation { public TextMeshProUGUI a, z, sym; }

        class Fly { public MeshRenderer r; public TextMeshPro l; public Vector3 from, to; public Color c0, c1; public float s0, s1; }

        /// <summary>
        /// The wait value stays 3.5 unless a question sets its own.
        /// </summary>
        class Qs
        {
            public string q, how, ex; public string[] o; public int c;
            public Func<bool> chk; public Action after; public Func<Pill[]> dock; public Func<RectTransform[]> panel;
            public float wait = 3.5f;
        }

        // A pooled mover of the photosynthesis model: eased from a to b, or along path.
        class PhFly { public Transform t; public Vector3 a, b; public Vector3[] path; public float k; public bool on; }
        // An ion of the cell model, wandering or eased from one spot to another.
        class CeIon { public MeshRenderer r; public Vector3 v, from, to; public float drift, k; }
        // One matching question: its option pills, the picks so far, and its verdict line.
        class MatchItem { public List<Pill> pills; public readonly HashSet<int> chosen = new HashSet<int>(); public bool done; public TextMeshProUGUI note; }
        // The burning state: cf is the share burnt completely; g the six gas shares.
        class FuFrac { public float cf; public float[] g; }
        /// <summary>
        /// n and x are read-only aliases: n returns label and x returns q, so assigning label or q
        /// changes what n or x report on the next read.
        /// </summary>
        class EnFuel { public string label, col, q, f; public float liq; public bool rich; public string n => label; public string x => q; }
        class Fish { public Transform t; public float a, r, s; }
        class Drop { public Transform t; public MeshRenderer r; public float x, y, z, v; }
        // A light ray of the greenhouse model: sunlight, or infrared (ir) once the ground re-emits it.
        class Photon { public Transform t; public MeshRenderer r; public Vector3 p, v; public bool on, ir, crossed; }
    }
}
