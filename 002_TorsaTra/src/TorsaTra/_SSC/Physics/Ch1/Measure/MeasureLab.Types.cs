/*
 * Declares the plain data holders that the lab's partial classes keep per effect and per question:
 * each is a set of public fields with no behaviour beyond a few computed properties. Several types
 * keep readonly lists that run in parallel, one entry per visual item across all of them. Qs
 * records one guess question, such as the ruler questions built with text, options, a correct
 * index and check, panel and dock functions, and QFlow holds an array of them with a cursor that
 * moves through it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    // The lab's nested state types.
    public partial class MeasureLab
    {
        class Flask { public Transform g; public MeshRenderer liquid; public MeshFilter liquidMf; public Mesh mesh; public Color col; public float h = -1; }

        /// <summary>b, v and on are parallel: entry i of each is one bubble.</summary>
        class Fizz
        {
            /// <summary>
            /// A bubble is added by appending to all three lists together, and one must be removed
            /// at the same index from each, or later entries stop lining up.
            /// </summary>
            public readonly List<Transform> b = new List<Transform>();
            public readonly List<float> v = new List<float>();
            public readonly List<bool> on = new List<bool>();
            public Transform root;
            public Vector3 origin;
            public float radius, top, rate, acc, size = 0.05f;
        }

        /// <summary>d, y and v are parallel: entry i of each is one drop.</summary>
        class Drops
        {
            /// <summary>
            /// Drops follow the same rule as bubbles: add to and remove from all three lists at one
            /// index.
            /// </summary>
            public readonly List<MeshRenderer> d = new List<MeshRenderer>();
            public readonly List<float> y = new List<float>();
            public readonly List<float> v = new List<float>();
            public Vector3 from;
            public float floor;
            public Action land;
        }

        struct IonDef
        {
            public string t; public Color c; public int q; public float r;
            /// <summary>
            /// The colour arrives as a hex string and is converted by Hex once here, so the stored
            /// c is already a Color.
            /// </summary>
            public IonDef(string t, string c, int q, float r) { this.t = t; this.c = Hex(c); this.q = q; this.r = r; }
        }

        class EIon { public Transform t; public MeshRenderer b; public string k; public int q; public float r; public Vector3 v; public Mol mol; public float born = 1f; }
        class EBub { public MeshRenderer m; public float v; public int side; public bool on; public Action<Vector3> cb; }
        class EAnim { public MeshRenderer e; public TextMeshPro l; public Vector3 a, b, c; public float u, y0; }

        /// <summary>One electrolysis cell; index 0 and 1 of els, last, pol and term are the same two electrodes.</summary>
        class ECell
        {
            public readonly MeshRenderer[] els = new MeshRenderer[2];
            public readonly List<EIon> list = new List<EIon>();
            public readonly List<EBub> bubs = new List<EBub>();
            public readonly List<EAnim> anims = new List<EAnim>();
            public readonly float[] last = { -9f, -9f };
            public readonly List<MeshRenderer> dots = new List<MeshRenderer>();
            public readonly List<float> dotS = new List<float>();
            public readonly TextMeshPro[] pol = new TextMeshPro[2];
            public readonly TextMeshPro[] term = new TextMeshPro[2];
            public Transform g, ions, fx, battery;
            public Vessel beaker;
            public MeshRenderer melt;
            public bool low, on, rev;
            public float I, clk;
            public Vector3[] wire;
            public TextMeshPro eLab;
            public float ex = 0.85f, R = 1.5f, liqTop = 1.9f, eY0 = 0.3f, eH = 2.75f, BY = 4.15f, pull = 1.6f, eW = 0.3f, labY = 3.35f, spd = 1f;
            public Func<int, EIon, bool> dis;
            public Func<int, float> bubTop;
            public Func<float, float> yTop;
            /// <summary>Anode and cathode x swap sides when rev is set.</summary>
            public float AX => rev ? ex : -ex;
            /// <summary>
            /// CX is always the mirror of AX; with the default ex = 0.85 and rev false, AX = -0.85
            /// and CX = 0.85, and setting rev swaps them.
            /// </summary>
            public float CX => rev ? -ex : ex;
            /// <summary>
            /// With the defaults, ET is 0.3 when low is set and 0.3 + 2.75 = 3.05 otherwise.
            /// </summary>
            public float ET => low ? eY0 : eY0 + eH;
        }

        class Spark { public Transform t; public MeshRenderer r; public Vector3 v; public float life, max, size, drag; public Color c; }
        class Piece { public Transform t; public MeshRenderer r; public Vector3 v, axis, size; public float life, spin, phase, sway, max; public bool spark; public Quaternion rot; public Color c; }
        class Nucleon { public MeshRenderer r; public Vector3 home; public bool p, gone; public float ph, flash; }
        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size, a; public Color c; }

        /// <summary>One guess question: c indexes the right entry of o; chk holds the reveal until the learner has measured.</summary>
        class Qs
        {
            public string q, how, ex;
            public string[] o;
            public int c;
            public Func<bool> chk;
            public Action after;
            /// <summary>
            /// dock and panel are functions, so the pills and panels they return are looked up each
            /// time they are called rather than fixed when the question is built; the ruler
            /// questions return the check button and a mode pill this way.
            /// </summary>
            public Func<Pill[]> dock;
            public Func<RectTransform[]> panel;
            public float wait = 3.5f;
        }

        /// <summary>Walks list in order; i reaching list.Length means the questions are over.</summary>
        partial class QFlow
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
            /// Over is true once i reaches list.Length, so an empty list is over from the start,
            /// and Cur then gives null instead of indexing past the end.
            /// </summary>
            public bool Over => i >= list.Length;
            public Qs Cur => Over ? null : list[i];
        }
    }
}
