/*
 * Holds the shared constants and small data holders for a Unity lab scene built from primitive
 * meshes and a generated UI. It defines colour tables, cached shader property IDs, unit-direction
 * tables for molecule shapes, a fixed path of points, and plain classes that bundle the
 * transforms, renderers and labels of each prop or widget. Only three members hold logic:
 * TubeKit.Level, BeakerKit.Level and ThermoKit.Set. Each turns a fraction or a temperature into
 * the scale and local position of a child transform that the caller must assign first. Topic
 * bundles the per-topic behaviour as delegates rather than as subclasses.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab : MonoBehaviour
    {
        // ---------- palette ----------
        static readonly Color CPink = Hex("f06aa8");
        static readonly Color CPos = Hex("4dabf7");
        static readonly Color CNeg = Hex("ff6b6b");
        static readonly Color CLeaf = Hex("8ce99a");
        static readonly Color CLabel = Hex("ffd6e2");
        /// <summary>
        /// Each entry is an alternating corner of a cube, normalised, giving tetrahedral
        /// directions: for example (1,1,1)·(-1,-1,1) = -1, divided by 3 for the two lengths of √3,
        /// gives -1/3, about 109.5° between any pair.
        /// </summary>
        static readonly Vector3[] T4 = {
            new Vector3(1f, 1f, 1f).normalized, new Vector3(-1f, -1f, 1f).normalized,
            new Vector3(-1f, 1f, -1f).normalized, new Vector3(1f, -1f, -1f).normalized };
        /// <summary>
        /// The entries are unit length and 120° apart, since 0.866 ≈ sin 60°, so the three vectors
        /// sum to roughly zero.
        /// </summary>
        static readonly Vector3[] PL3 = { // 3 points in the XY plane -> planar trigonal
            new Vector3(1f, 0f, 0f), new Vector3(-0.5f, 0.866f, 0f), new Vector3(-0.5f, -0.866f, 0f) };
        /// <summary>
        /// Every entry has y = -0.33 and is close to unit length, for example 0.94² + 0.33² ≈ 0.99,
        /// and the horizontal parts are about 120° apart, so the three directions lean evenly below
        /// the centre.
        /// </summary>
        static readonly Vector3[] PYR = { // 3 points below the equator -> pyramidal
            new Vector3(0.94f, -0.33f, 0f), new Vector3(-0.47f, -0.33f, 0.82f),
            new Vector3(-0.47f, -0.33f, -0.82f) };
        static readonly Color CRight = Hex("2f9e44");
        static readonly Color CWrong = Hex("3a1c1c");
        static readonly Color CGlassTint = Hex("cfe6ff", 0.16f);
        static readonly Color CWater = Hex("4dabf7", 0.42f);
        static readonly Color CIron = new Color(0.62f, 0.65f, 0.7f);
        static readonly Color CRust = new Color(0.55f, 0.25f, 0.1f);
        static readonly String[] ConfettiCols = { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };
        static readonly Color CProton = Hex("e8365a");
        static readonly Color CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43");
        static readonly Color CBeta = Hex("4dabf7");
        static readonly Color CGamma = Hex("8ce99a");
        static readonly Color CGold = Hex("ffd43b");
        static readonly Color CHalo = Hex("ff9f1a");
        /// <summary>
        /// IDs are looked up once so that per-frame material writes skip the string lookup;
        /// _BaseColor and _Color are the main colour property names in different shader families.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        static readonly Vector3 OrStage = new Vector3(-0.6f, 0.1f, 0f);
        /// <summary>
        /// Each consecutive pair of points shares x or y, so the path is made only of horizontal
        /// and vertical segments in the z = 0 plane.
        /// </summary>
        static readonly Vector3[] SfPath = {
            new Vector3(-2.6f, 0.4f, 0f), new Vector3(-2.6f, 1.2f, 0f), new Vector3(-0.3f, 1.2f, 0f),
            new Vector3(-0.3f, 0.7f, 0f), new Vector3(-0.3f, -1.1f, 0f), new Vector3(0.9f, -1.1f, 0f),
            new Vector3(0.9f, 1.2f, 0f), new Vector3(2.3f, 1.2f, 0f), new Vector3(2.3f, 0.6f, 0f)
        };
        // ---------- UI kit ----------
        static readonly Color CCard = Hex("1c1a26");
        static readonly Color CInk = Hex("ece8f4");
        static readonly Color CMuted = Hex("a7b4d6");
        static readonly Color CLine = Hex("2e2a3c");
        static readonly Color CAccent = Hex("f06aa8");
        static readonly Color CAccentSoft = Hex("3a1f30");
        static readonly Color CStage = Hex("0d1b3e", 0.96f);
        static readonly Color CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394");
        static readonly Color CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a");
        static readonly Color CPanelCard = Hex("132554");
        static readonly Color CTeal = Hex("20c997");
        static readonly Color CYellow = Hex("ffd43b");
        static readonly Color CRim = Hex("7fa6ff", 0.24f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("17295a");
        static readonly Color CardActive = Hex("3a1a52");
        static readonly Color CPause = Hex("1c3474");
        /// <summary>
        /// LCol and LSoft both have four entries, so an index that is valid in one is valid in the
        /// other.
        /// </summary>
        static readonly Color[] LCol = {
            Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = {
            Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7");
        static readonly Color CIsoB = Hex("ff922b");
        static readonly Color COrange = Hex("ffa94d");

        sealed class TubeKit
        {
            public Transform root, liquid, layer;
            public MeshRenderer liquidR, layerR, glass;
            public float radius, height;
            /// <summary>
            /// Maps a fill fraction to a cylinder scaled inside the tube; for example, with height
            /// 2 and f = 0.5, h = 2·0.9·0.5 = 0.9, and the centre sits at 0.6·radius + 0.45, so the
            /// base stays at 0.6·radius.
            /// </summary>
            public void Level(float f)
            {
                // Returns without effect until the liquid transform has been assigned.
                if (!liquid) return;
                f = Mathf.Clamp01(f);
                // The 0.001 floor keeps the scale from reaching zero; the 1.8·radius width is a
                // little under the 2·radius diameter, so the liquid stays inside the glass.
                float h = Mathf.Max(0.001f, height * 0.9f * f);
                liquid.localScale = new Vector3(radius * 1.8f, h, radius * 1.8f);
                liquid.localPosition = new Vector3(0f, radius * 0.6f + h * 0.5f, 0f);
                // Near-empty levels are hidden instead of drawing the floored sliver.
                liquid.gameObject.SetActive(f > 0.003f);
            }
        }

        sealed class Bubble
        {
            public Transform t;
            public float k, speed, phase, size;
            public Vector3 origin;
        }

        class RadModel
        {
            public Transform root;
            public MeshRenderer aura;
            public Transform glow;
            public float ext;
            public readonly List<Transform> atoms = new List<Transform>();
            public readonly List<Transform> bonds = new List<Transform>();
            public readonly List<Vector3> home = new List<Vector3>();
        }

        sealed class Ask
        {
            public RectTransform card;
            public TMPro.TextMeshProUGUI q, msg, count;
            public Pill next;
            /// <summary>
            /// Index counts a position in list, so it must stay below list.Length whenever an entry
            /// is read.
            /// </summary>
            public MineralContent.Quiz[] list;
            public int index, solved;
            public bool revealed;
            public readonly List<Pill> pills = new List<Pill>();
            /// <summary>
            /// -1 lies outside every pill index and so stands for no selection yet.
            /// </summary>
            public int picked = -1;
            public Action<int, bool> onAnswer;
            public string key;
        }

        sealed class BeakerKit
        {
            public Transform root;
            public MeshRenderer glass, liquid;
            public float radius, height;
            /// <summary>
            /// Same scheme as TubeKit.Level, with 92% of the height, a 1.9·radius width and the
            /// base fixed at 0.02; with height 1 and f = 1, h = 0.92 and the centre is at 0.48.
            /// </summary>
            public void Level(float f)
            {
                if (!liquid) return;
                f = Mathf.Clamp01(f);
                float h = Mathf.Max(0.001f, height * 0.92f * f);
                liquid.transform.localScale = new Vector3(radius * 1.9f, h, radius * 1.9f);
                liquid.transform.localPosition = new Vector3(0f, h * 0.5f + 0.02f, 0f);
                // The hide threshold is 0.002 here, against 0.003 for the tube.
                liquid.gameObject.SetActive(f > 0.002f);
            }
        }

        sealed class ThermoKit
        {
            public Transform root, column;
            public MeshRenderer columnR;
            public TextMeshPro label;
            public float length, min, max;
            /// <summary>
            /// InverseLerp clamps the result to 0..1 and returns 0 when min equals max, so
            /// out-of-range or degenerate input still yields a valid column; for example, with min
            /// -10, max 110 and 50 °C, f = 0.5 and h = length·0.53.
            /// </summary>
            public void Set(float celsius) // column height maps range->[0.08..0.98] of the tube
            {
                if (!column) return;
                float f = Mathf.InverseLerp(min, max, celsius);
                float h = Mathf.Max(0.01f, length * (0.08f + 0.90f * f));
                column.localScale = new Vector3(0.05f, h, 0.05f);
                // The column is offset by half its height so its base stays at the origin of the
                // tube as it grows.
                column.localPosition = new Vector3(0f, h * 0.5f, 0f);
            }
        }

        sealed class BurnerKit
        {
            public Transform root, flame, glow;
            public MeshRenderer flameR;
            public float power;
        }

        sealed class Grain
        {
            public Transform t;
            public bool ore;
            public Vector3 p, v;
            public float u, ph;
        }

        sealed class Ion
        {
            public Transform t;
            public float k, y, z, speed;
        }

        // ---------- tiny fx pools ----------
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
            public float spin;
            public float phase;
            public float sway;
            public float max;
            public Vector3 size;
            /// <summary>
            /// One Piece type serves both plain fragments and spark-style particles, told apart by
            /// this flag.
            /// </summary>
            public bool spark;
            public Quaternion rot;
        }

        // =====================================================================
        //  UI widgets
        // =====================================================================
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

        class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }

        sealed class Puff
        {
            public Transform t;
            public float k;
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

        /// <summary>
        /// The extent and mote fields start with defaults, so a topic assigns only the delegates
        /// and values that differ; delegates left unassigned stay null.
        /// </summary>
        sealed class Topic
        {
            public float tilt;
            public Vector2 extent = new Vector2(3.8f, 3.2f);
            public Color mote = new Color(0.65f, 0.85f, 1f);
            public Action stage;
            public Action<Transform> controls, info;
            public Action reset;
            /// <summary>
            /// Takes two floats per call, and a caller must check for null because nothing here
            /// assigns a default.
            /// </summary>
            public Action<float, float> update;
            public Func<string> badge;
            public Func<TextMeshPro> title, tag;
            public Action guide;
            public Action<Vector2> click;    // optional: clicked at world xy
            public Action clear;             // optional: topic-specific cleanup on disengage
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
        /// Being a struct, a StageLight copied out of an array or list does not change the stored
        /// entry until it is assigned back.
        /// </summary>
        struct StageLight
        {
            public Light light;
            public float local, strength;
        }

        struct SAtom
        {
            public string el;
            public Vector3 p;
        }

        /// <summary>
        /// order is a plain int, and nothing here limits its range.
        /// </summary>
        struct SBond
        {
            public int a, b, order;
        }
    }
}
