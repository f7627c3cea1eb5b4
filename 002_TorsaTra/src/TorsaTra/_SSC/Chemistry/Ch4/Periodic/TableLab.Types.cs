/*
 * Holds the state records that the partial TableLab class works on, nested inside it. Nested types
 * default to private, so only TableLab and its own nested types can create or read them. Each
 * record groups scene objects (transforms, renderers, TextMeshPro labels, UI images) with the
 * numbers that drive them. The records link into small graphs: an ECell owns lists of EIon, EBub
 * and EAnim plus a Vessel, an EIon can point to a Mol, a Mol lists MolAtom entries, a Reactor
 * holds Mol and Fly lists with one Rx, and a QFlow walks an array of Qs shown on an Ask built from
 * Pill buttons. Apart from IonDef's constructor and a few read-only properties they have no code,
 * so TableLab sets and reads every field directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>
        /// Groups one object's transform, liquid renderer, mesh filter and mesh with a colour; the
        /// float field starts at -1 instead of the default 0.
        /// </summary>
        class Flask
        {
            public Transform g;
            public MeshRenderer liquid;
            public MeshFilter liquidMf;
            public Mesh mesh;
            public Color col;
            public float h = -1;
        }

        /// <summary>
        /// Its three readonly lists are kept separately, so an index means the same entry in each
        /// only while the code that adds and removes entries keeps them the same length. The lists
        /// themselves can never be replaced, only their contents changed.
        /// </summary>
        class Fizz
        {
            public readonly List<Transform> b = new List<Transform>();
            public readonly List<float> v = new List<float>();
            public readonly List<bool> on = new List<bool>();
            public Transform root;
            public Vector3 origin;
            public float radius;
            public float top;
            public float rate;
            public float acc;
            /// <summary>
            /// Starts at 0.05 unless TableLab sets another value.
            /// </summary>
            public float size = 0.05f;
        }

        /// <summary>
        /// Like Fizz, the three lists are parallel only if callers keep them the same length; land
        /// is a callback with no arguments that stays null until it is assigned.
        /// </summary>
        class Drops
        {
            public readonly List<MeshRenderer> d = new List<MeshRenderer>();
            public readonly List<float> y = new List<float>();
            public readonly List<float> v = new List<float>();

            public Vector3 from;

            public float floor;

            public Action land;
        }

        struct IonDef
        {
            public string t;

            public Color c;

            public int q;

            public float r;

            /// <summary>
            /// Copies three arguments unchanged, but passes the colour string through TableLab's
            /// Hex helper, so the struct stores a Color, not the text it was given.
            /// </summary>
            public IonDef(string t, string c, int q, float r)
            {
                this.t = t;
                this.c = Hex(c);
                this.q = q;
                this.r = r;
            }
        }

        /// <summary>
        /// One moving item inside an ECell, carrying its own numbers and an optional Mol reference;
        /// born starts at 1 rather than 0.
        /// </summary>
        class EIon
        {
            public Transform t;
            public MeshRenderer b;
            public string k;
            public int q;
            public float r;
            public Vector3 v;
            public Mol mol;
            public float born = 1f;
        }

        /// <summary>
        /// The callback takes a Vector3 and stays null until it is assigned.
        /// </summary>
        class EBub
        {
            public MeshRenderer m;
            public float v;
            public int side;
            public bool on;
            public Action<Vector3> cb;
        }

        class EAnim
        {
            public Vector3 a;
            public Vector3 b;
            public MeshRenderer e;
            public TextMeshPro l;
            public Vector3 c;
            public float u;
            public float y0;
        }

        /// <summary>
        /// All the state for one ECell scene: fixed-size pairs indexed 0 and 1, readonly lists of
        /// EIon, EBub, EAnim and dot renderers, layout numbers with defaults, and three delegates
        /// that TableLab supplies. The properties below derive the per-side X positions and a top
        /// height from the rev and low flags.
        /// </summary>
        class ECell
        {
            /// <summary>
            /// Each two-slot array is sized once, so only indices 0 and 1 are valid; side 0 and
            /// side 1 line up across els, last, pol and term.
            /// </summary>
            public readonly MeshRenderer[] els = new MeshRenderer[2];

            public readonly List<EIon> list = new List<EIon>();

            public readonly List<EBub> bubs = new List<EBub>();

            public readonly List<EAnim> anims = new List<EAnim>();

            /// <summary>
            /// Both entries start at -9 rather than 0.
            /// </summary>
            public readonly float[] last = new float[2] { -9f, -9f };

            /// <summary>
            /// dots and dotS are separate lists, so they stay paired only while callers add and
            /// remove entries together.
            /// </summary>
            public readonly List<MeshRenderer> dots = new List<MeshRenderer>();

            public readonly List<float> dotS = new List<float>();

            public readonly TextMeshPro[] pol = new TextMeshPro[2];

            public readonly TextMeshPro[] term = new TextMeshPro[2];

            public Transform g;

            public Transform ions;

            public Transform fx;

            public Transform battery;

            public Vessel beaker;

            public MeshRenderer melt;

            public bool low;

            public bool on;

            public bool rev;

            public float I;

            public float clk;

            public Vector3[] wire;

            public TextMeshPro eLab;

            /// <summary>
            /// These defaults set the layout, for example ex 0.85 for the horizontal offset used by
            /// AX and CX, and eY0 plus eH for the ET height.
            /// </summary>
            public float ex = 0.85f;

            public float R = 1.5f;

            public float liqTop = 1.9f;

            public float eY0 = 0.3f;

            public float eH = 2.75f;

            public float BY = 4.15f;

            public float pull = 1.6f;

            public float eW = 0.3f;

            public float labY = 3.35f;

            public float spd = 1f;

            /// <summary>
            /// All three delegates start null, so they must be assigned before they are invoked or
            /// the call throws.
            /// </summary>
            public Func<int, EIon, bool> dis;

            public Func<int, float> bubTop;

            public Func<float, float> yTop;

            /// <summary>
            /// Returns -ex normally and +ex when rev is set. With the default ex of 0.85 that gives
            /// -0.85, or 0.85 when reversed.
            /// </summary>
            public float AX
            {
                get
                {
                    if (!rev)
                    {
                        return 0f - ex;
                    }

                    return ex;
                }
            }

            /// <summary>
            /// Always the mirror of AX: +ex normally and -ex when rev is set, so the two values
            /// swap sides and never land on the same one.
            /// </summary>
            public float CX
            {
                get
                {
                    if (!rev)
                    {
                        return ex;
                    }

                    return 0f - ex;
                }
            }

            /// <summary>
            /// With the defaults, ET is 0.3 + 2.75 = 3.05 when low is false, and just eY0 = 0.3
            /// when low is true.
            /// </summary>
            public float ET
            {
                get
                {
                    if (!low)
                    {
                        return eY0 + eH;
                    }

                    return eY0;
                }
            }
        }

        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public float max;
            public float size;
            public float drag;
            public Color c;
        }

        /// <summary>
        /// Keeps its own rotation and spin axis next to the velocity, and the spark flag marks the
        /// record.
        /// </summary>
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
            public bool spark;
            public Quaternion rot;
        }

        class Meter
        {
            public RectTransform fill;
            public Image fillImg;
            public TextMeshProUGUI value;
        }

        /// <summary>
        /// Besides the bools p and gone, it keeps the home position to compare against.
        /// </summary>
        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p;
            public bool gone;
            public float ph;
            public float flash;
        }

        class Mote
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home;
            public Vector3 amp;
            public float ph;
            public float sp;
            public float size;
            public float a;
            public Color c;
        }

        /// <summary>
        /// One step in a QFlow; wait starts at 3.5, and the four delegates stay null until they are
        /// assigned.
        /// </summary>
        class Qs
        {
            public string q;

            public string how;

            public string ex;

            public string[] o;

            public int c;

            public Func<bool> chk;

            public Action after;

            public Func<Pill[]> dock;

            public Func<RectTransform[]> panel;

            public float wait = 3.5f;
        }

        /// <summary>
        /// Steps through list using the index i. pick starts at -1 rather than 0, and changed stays
        /// null until it is assigned.
        /// </summary>
        class QFlow
        {
            public Ask ask;

            public TextMeshProUGUI msg;

            public Qs[] list;

            public string fin;

            public int i;

            public bool rev;

            public float tA;

            public float tWait;

            public Action changed;

            public int pick = -1;

            /// <summary>
            /// Uses &gt;= rather than ==, so an i pushed past the end still counts as finished.
            /// With a list of 3, i = 3 makes Over true.
            /// </summary>
            public bool Over => i >= list.Length;

            /// <summary>
            /// Returns null once Over is true, instead of reading outside the array. With 3
            /// entries, i = 2 gives list[2] and i = 3 gives null. Because Over reads list.Length, a
            /// null list throws here.
            /// </summary>
            public Qs Cur
            {
                get
                {
                    if (!Over)
                    {
                        return list[i];
                    }

                    return null;
                }
            }
        }

        class Puff
        {
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public float max;
            public float size;
            public float drag;
            public float grow;
            public Color c;
            public bool on;
        }
        /// <summary>
        /// The five readonly arrays each have eight slots, so an index from 0 to 7 refers to the
        /// same slot in every array; slots is a separate count that nothing here keeps within that
        /// range.
        /// </summary>
        class FoAtom
        {
            public readonly Transform[] e = new Transform[8];
            public readonly MeshRenderer[] eR = new MeshRenderer[8];
            public readonly Transform[] hole = new Transform[8];
            public readonly bool[] has = new bool[8];
            public readonly bool[] taken = new bool[8];
            public Transform root;
            public Transform core;
            public Transform ring;
            public MeshRenderer coreR;
            public TextMeshPro label;
            public int slots;
            public float r;
            public Vector3 home;
        }

        class GuideRow
        {
            public GameObject go;
            public Image bg;
            public Image badge;
            public TextMeshProUGUI num;
            public TextMeshProUGUI text;
        }

        class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }

        /// <summary>
        /// The brightness and colour come from delegates, so they are read each time they are
        /// called rather than stored; both stay null until assigned.
        /// </summary>
        class FxLight
        {
            public Light l;
            public float range;
            public Func<float> power;
            public Func<Color> color;
        }
        /// <summary>
        /// As a struct, a StageLight is copied when it is read from a collection, so changing its
        /// fields on that copy leaves the stored entry unchanged.
        /// </summary>
        struct StageLight
        {
            public Light light;
            public float local;
            public float strength;
        }
        /// <summary>
        /// An immutable tree node: a string with an array of child nodes. Both fields are readonly
        /// and set only in the constructor. The child array is stored as passed and may be null, so
        /// code that walks the tree must handle that.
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
        /// Holds a root Nd, three bool flags and two arrays, parts and offs, that are kept
        /// separately.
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

        /// <summary>
        /// Four plain ints that are copied by value like any struct, with no bounds of their own;
        /// any limit on them is up to the code that fills them.
        /// </summary>
        struct FoMove
        {
            public int a;

            public int k;

            public int b;

            public int slot;
        }
        /// <summary>
        /// Owns a readonly atoms list, so the list can be emptied or refilled but never replaced.
        /// </summary>
        class Mol
        {
            public Transform g;
            public string sp;
            public float rad;
            public float fy;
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
            public Vector3 from;
            public Vector3 to;
            public Color c0;
            public Color c1;
            public float s0;
            public float s1;
        }
        /// <summary>
        /// lay defaults to "swap" and ppt to an empty string, so both are non-null before anything
        /// is assigned; the two colour dictionaries stay null until set.
        /// </summary>
        class Rx
        {
            public string re;

            public string pr;

            public string lay = "swap";

            public string ppt = "";

            public Dictionary<string, Color> cre;

            public Dictionary<string, Color> cpr;
        }

        /// <summary>
        /// Holds reactant-side and product-side Mol lists plus Fly records, and its timing state
        /// starts inactive.
        /// </summary>
        class Reactor
        {
            public readonly List<Mol> re = new List<Mol>();
            public readonly List<Mol> pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();

            public Transform root;

            public float cx;

            public bool done;

            public bool broke;

            /// <summary>
            /// Starts at -1 so that Running reads false before anything sets a start time.
            /// </summary>
            public float t = -1f;

            public Rx rx;

            public Action onDone;

            /// <summary>
            /// True only while t is zero or more and done is false. At the default t = -1 it is
            /// false, at t = 0.4 with done false it is true, and setting done makes it false
            /// whatever t holds.
            /// </summary>
            public bool Running => t >= 0f && !done;
        }

        class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI eyebrow;
            public TextMeshProUGUI q;
            public List<Pill> opts;
        }

        struct LA
        {
            public string e;

            public Vector3 p;

            public int pa;
        }
        /// <summary>
        /// A value-type snapshot of a transform's position, scale, rotation and on flag, copied on
        /// assignment.
        /// </summary>
        struct Pose
        {
            public Transform t;
            public Vector3 p;
            public Vector3 s;
            public Quaternion r;
            public bool on;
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

        /// <summary>
        /// The value field starts at 25 rather than 0.
        /// </summary>
        class Thermo
        {
            public Transform g;
            public Transform merc;
            public TextMeshPro label;
            public float value = 25f;
        }
        /// <summary>
        /// The goal fields sit beside the current ones (alpha next to goalAlpha, bg next to
        /// goalBg), and both alphas start at 1.
        /// </summary>
        class PxTile
        {
            public int z;
            public int row;
            public int col;
            public RectTransform rt;
            public RectTransform face;
            public Image bg;
            public Image sel;
            public Image edge;
            public Image shadow;
            public Image shine;
            public CanvasGroup cg;
            public TextMeshProUGUI num;
            public TextMeshProUGUI sym;
            public TextMeshProUGUI name;
            public TextMeshProUGUI val;
            public float lift;
            public float liftV;
            public float wait;
            public float alpha = 1f;
            public float goalAlpha = 1f;
            public Color goalBg;
            public Color goalEdge;
            public Color goalInk;
            public Color goalSoft;
        }

        class PxLeg
        {
            public GameObject go;
            public Image bg;
            public Image sw;
            public TextMeshProUGUI label;
            public string key;
        }
        class Tile
        {
            public Transform root;
            public MeshRenderer body;
            public TextMeshPro num;
            public TextMeshPro sym;
            public TextMeshPro mass;
            public TextMeshPro name;
            public int z;
            public Color col;
            public Vector3 home;
            public Vector3 at;
            public float pop;
            public float shake;
            public float lift;
            public float liftTo;
            public bool dim;
        }
        /// <summary>
        /// All four floats start at 0.3, so each current and target pair (h/th, r/tr) begins equal.
        /// </summary>
        class PpCell
        {
            public int z;
            public Transform bar;
            public Transform ball;
            public MeshRenderer barR;
            public MeshRenderer ballR;
            public TextMeshPro label;
            public Vector3 at;
            public float h = 0.3f;
            public float th = 0.3f;
            public float r = 0.3f;
            public float tr = 0.3f;
        }

        /// <summary>
        /// Bundles a UI Button with its fill, stroke, label and CanvasGroup, and an int style whose
        /// values are not limited here.
        /// </summary>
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

        class Stepper
        {
            public TextMeshProUGUI value;
            public Pill minus;
            public Pill plus;
        }
        class Notation
        {
            public TextMeshProUGUI a;
            public TextMeshProUGUI z;
            public TextMeshProUGUI sym;
        }
        class Fact
        {
            public TextMeshProUGUI value;
        }
    }
}
