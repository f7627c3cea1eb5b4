/*
 * Holds the shared data of a partial MonoBehaviour that drives an interactive 3D lab about the
 * mole: colour constants for stickers, UI surfaces, nucleus, shell, isotope and flame models, unit
 * direction tables for placing bonded atoms, cached shader property IDs, and small holder classes
 * for scene and UI objects. The holder classes only carry references and numbers that other parts
 * of the class fill in and read. BeakerKit and ThermoKit are the exception, since each turns a
 * single number into the scale and position of one child transform. DefaultExecutionOrder(1000)
 * runs this component's callbacks after those with a lower order, and ExecuteAlways runs them in
 * edit mode too.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry;
using TorsaTra._SSC.Chemistry.Ch6.Mole;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    /// <summary>
    /// Ch.6 — The Mole. Interactive 3D model lab.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    [ExecuteAlways]
    public partial class MoleLab : MonoBehaviour
    {
        // ------------------------------------------------ sticker palette
        static readonly Color CPink = Hex("f06aa8");
        static readonly Color CPos = Hex("4dabf7");
        static readonly Color CNeg = Hex("ff6b6b");
        static readonly Color CLeaf = Hex("8ce99a");
        static readonly Color CLabel = Hex("ffd6e2");

        /// <summary>
        /// Four normalised cube corners with an even number of minus signs, giving a regular
        /// tetrahedron: any two dot to -1/3, e.g. (1,1,1)·(-1,-1,1) = -1 over 3, which is an angle
        /// of about 109.5°.
        /// </summary>
        static readonly Vector3[] T4 =
        {
            new Vector3(1f, 1f, 1f).normalized, new Vector3(-1f, -1f, 1f).normalized,
            new Vector3(-1f, 1f, -1f).normalized, new Vector3(1f, -1f, -1f).normalized,
        };

        /// <summary>
        /// Three unit vectors in the XY plane, 120° apart; 0.866 is about sin 60°, so (-0.5, 0.866)
        /// sits at 120° and its mirror sits at 240°.
        /// </summary>
        static readonly Vector3[] PL3 =
        {
            new Vector3(1f, 0f, 0f), new Vector3(-0.5f, 0.866f, 0f),
            new Vector3(-0.5f, -0.866f, 0f),
        };

        /// <summary>
        /// Three roughly unit vectors, e.g. 0.94² + 0.33² ≈ 0.99, that share y = -0.33 and whose XZ
        /// parts are 120° apart, so they fan out below the origin like the legs of a pyramid.
        /// </summary>
        static readonly Vector3[] PYR =
        {
            new Vector3(0.94f, -0.33f, 0f),
            new Vector3(-0.47f, -0.33f, 0.82f),
            new Vector3(-0.47f, -0.33f, -0.82f),
        };

        static readonly Color CRight = Hex("2f9e44");
        static readonly Color CWrong = Hex("3a1c1c");
        static readonly Color CGlassTint = Hex("cfe6ff", 0.16f);
        static readonly Color CWater = Hex("4dabf7", 0.42f);
        static readonly string[] ConfettiCols =
        {
            "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b",
        };

        // ------------------------------------------------- nucleus model
        static readonly Color CProton = Hex("e8365a");
        static readonly Color CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43");
        static readonly Color CBeta = Hex("4dabf7");
        static readonly Color CGamma = Hex("8ce99a");
        static readonly Color CGold = Hex("ffd43b");
        static readonly Color CHalo = Hex("ff9f1a");

        // URP Lit renders through _BaseColor; _Color is the legacy name.
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        /// <summary>
        /// Caching these IDs once lets material calls pass an int instead of looking up the
        /// property name each time.
        /// </summary>
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

        // ------------------------------------------ surfaces & inks
        static readonly Color CCard = Hex("1c1a26");
        static readonly Color CInk = Hex("ece8f4");
        static readonly Color CMuted = Hex("a7b4d6");  // cool lavender
        static readonly Color CLine = Hex("2e2a3c");
        static readonly Color CAccent = Hex("f06aa8");     // deep candy pink
        static readonly Color CAccentSoft = Hex("3a1f30"); // wine wash
        static readonly Color CStage = Hex("0d1b3e", 0.96f);
        static readonly Color CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394");
        static readonly Color CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a", 1f);
        static readonly Color CPanelCard = Hex("132554", 1f);
        static readonly Color CTeal = Hex("20c997", 1f);
        static readonly Color CYellow = Hex("ffd43b", 1f);
        static readonly Color CRim = Hex("7fa6ff", 0.24f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("17295a");
        static readonly Color CardActive = Hex("3a1a52");
        static readonly Color CPause = Hex("1c3474");

        // ------------------------------------- shells · isotopes · flame · thermo
        static readonly Color[] LCol =
        {
            Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc"),
        };
        /// <summary>
        /// Both this array and LCol hold four entries, so an index that is valid in one is valid in
        /// the other.
        /// </summary>
        static readonly Color[] LSoft =
        {
            Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350"),
        };
        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7");
        static readonly Color CIsoB = Hex("ff922b");
        static readonly Color COrange = Hex("ffa94d");
        static readonly Vector3 YdHeatPos = new Vector3(-2.1f, -0.42f, 0f);
        static readonly Vector3 YdScalePos = new Vector3(0.1f, -1.02f, 0f);

        /// <summary>
        /// The lists are readonly, so code can only change their contents and never swap the list
        /// objects themselves.
        /// </summary>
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

        /// <summary>
        /// picked starts at -1, which is not the index of any pill, and index and solved start at
        /// 0.
        /// </summary>
        sealed class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI q, msg, count;
            public Pill next;
            public readonly List<Pill> pills = new List<Pill>();
            public MoleContent.Quiz[] list;
            public int index, solved, picked = -1;
            public bool revealed;
            public Action<int, bool> onAnswer;
            public string key;
        }

        sealed class BeakerKit
        {
            public Transform root;
            public MeshRenderer glass;
            public MeshRenderer liquid;
            public float radius, height;

            /// <summary>
            /// Clamps f to 0..1, and the liquid fills at most 92% of the glass height. For example,
            /// height 2 and f 0.5 give a surface of 0.92, a y scale of 0.92, and a centre at 0.46 +
            /// 0.02 = 0.48. The 0.001 floor keeps the scale non-zero, and at f ≤ 0.002 the liquid
            /// is hidden outright. The width of radius × 1.9 sits just inside the glass diameter of
            /// 2 × radius.
            /// </summary>
            public void Level(float f)
            {
                if (!liquid) { return; }
                f = Mathf.Clamp01(f);
                float surface = Mathf.Max(0.001f, height * 0.92f * f);
                liquid.transform.localScale = new Vector3(radius * 1.9f, surface, radius * 1.9f);
                liquid.transform.localPosition = new Vector3(0f, surface * 0.5f + 0.02f, 0f);
                liquid.gameObject.SetActive(f > 0.002f);
            }
        }

        sealed class ThermoKit
        {
            public Transform root, column;
            public MeshRenderer columnR;
            public TextMeshPro label;
            public float length, min, max;

            public void Set(float celsius)
            {
                if (!column) { return; }
                // InverseLerp clamps to 0..1, so readings outside min..max pin the column at
                // either end. Example: min 0, max 100, length 1 and 50 °C give t = 0.5 and h =
                // 0.08 + 0.45 = 0.53.
                float t = Mathf.InverseLerp(min, max, celsius);
                // At the bottom of the range the column keeps 8% of the length showing, and
                // 0.9 sets how much more it grows across the range. The 0.01 floor keeps the
                // scale non-zero.
                float h = Mathf.Max(0.01f, length * (0.08f + 0.9f * t));
                column.localScale = new Vector3(0.05f, h, 0.05f);
                // The centre is placed at half the height, so as the column grows it extends up
                // from the local origin and its foot stays put.
                column.localPosition = new Vector3(0f, h * 0.5f, 0f);
            }
        }

        /// <summary>
        /// Holds the burner's transforms, the flame renderer and a power value that other parts of
        /// the class read and set.
        /// </summary>
        sealed class BurnerKit
        {
            public Transform root, flame, glow;
            public MeshRenderer flameR;
            public float power;
        }

        /// <summary>
        /// Per-particle record holding velocity, a life counter against a maximum, a size, a drag
        /// factor and a colour.
        /// </summary>
        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag;
            public Color c;
        }

        /// <summary>
        /// Confetti-style piece with its own spin axis, sway and phase, and a stored rotation. The
        /// spark flag marks pieces drawn as sparks.
        /// </summary>
        class Piece
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v, axis, size;
            public float life, spin, phase, sway, max;
            public Color c;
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

        class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }

        sealed class GasDot
        {
            public Transform t;
            public Vector3 p, v;
        }

        /// <summary>
        /// Wraps one button with its fill and stroke images, label and CanvasGroup. The style int
        /// selects a look that is applied elsewhere in the class.
        /// </summary>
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
        /// One lab topic, expressed as a set of callbacks. None of the delegates is assigned here,
        /// so each one stays null until a topic sets it. Only extent and the mote colour have
        /// defaults.
        /// </summary>
        sealed class Topic
        {
            public Action stage;
            public Action<Transform> controls, info;
            public Action reset;
            public Action<float, float> update;
            public Func<string> badge;
            public Func<TextMeshPro> title, tag;
            public Action guide;
            public Action<Vector2> click;
            public Action clear;
            public float tilt;
            public Vector2 extent = new Vector2(3.8f, 3.2f);
            public Color mote = new Color(0.65f, 0.85f, 1f);
        }

        /// <summary>
        /// Because this is a struct, a copy read out of an array or list must be written back for
        /// any change to local or strength to take effect.
        /// </summary>
        struct StageLight { public Light light; public float local, strength; }
    }
}
