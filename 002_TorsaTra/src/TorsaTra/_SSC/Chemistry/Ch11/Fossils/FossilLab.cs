/*
 * Holds the scene state for several lab setups, each kept in its own group of prefixed fields, and
 * supplies the helpers that build their 3D props: a lathed test tube with a liquid column, a rack,
 * looping bubbles, ball-and-stick molecules, generated straight-chain hydrocarbons and polyatomic
 * ion models with an optional charge aura. Two helpers are pure list builders: Hydrocarbon fills
 * atom and bond lists that BallStick turns into objects, and RadAtoms does the same for RadGroup.
 * Atom registers each symbol label against its ball in _letters, and PlaceLetters reads that list
 * to keep labels toward the camera and to drop pairs whose objects are gone. Bubbles makes hidden
 * bubbles that StepBubbles then shows and moves by dt on each call. ExecuteAlways lets the
 * component run in edit mode as well as in play mode.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    [ExecuteAlways, DefaultExecutionOrder(1000)]
    public partial class FossilLab : MonoBehaviour
    {
        bool _autoOk; Vector3 _autoC, _autoCT; Vector2 _autoE, _autoET;
        const float ColBottom = -1.25f, ColPitch = 0.5f;

        Transform _fdRoot, _fdHalo, _fdFire;
        TextMeshPro _fdTitle;
        List<Pill> _fdPick;
        SwitchRow _fdHeat;
        TextMeshProUGUI _fdRead, _fdMsg;
        Ask _fdAsk;
        bool _fdOn, _fdFull;
        float _fdFill;

        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        Material _pMat, _nMat;

        TextMeshPro _result3D;

        int _ffSource;
        float _ffTime;
        bool _ffDone;

        const int FfLayers = 6;
        Transform _ffRoot, _ffLife;
        Transform _ffCoal, _ffOil, _ffGas, _ffCap, _ffWater;
        TextMeshPro _ffTitle, _ffAge, _ffPress;
        List<Pill> _ffSrc;
        Slider _ffSlider;
        TextMeshProUGUI _ffTimeT, _ffMsg;
        Meter _ffP, _ffH;
        Ask _ffAsk;

        Transform _fgRoot, _fgLeft, _fgRight, _fgHalo;
        Transform _fgLitmus;
        MeshRenderer _fgLitmusR;
        TextMeshPro _fgTitle, _fgArrow, _fgLeftL, _fgRightL;
        List<Pill> _fgRx;
        Pill _fgGo, _fgTest;
        TextMeshProUGUI _fgRead, _fgMsg;
        Ask _fgAsk;
        int _fgSel;
        Vector3 _fgGroup;

        RectTransform _gTag;
        TextMeshProUGUI _gTagText;

        Transform _hcRoot, _hcMol;
        TextMeshPro _hcTitle, _hcFormula, _hcState;
        List<Pill> _hcSeries;
        Stepper _hcN;
        TextMeshProUGUI _hcRead, _hcMsg;
        Ask _hcAsk;
        int _hcS;
        float _hcSpin;

        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch11/Fossil Resources/Generated";
        bool _fresh, _sceneChanged;
        int _layer;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;

        const int PmCount = 10; // 5 reactants + 5 product slots

        Transform _pmRoot, _pmReactor, _pmHold, _pmProduct;
        TextMeshPro _pmTitle, _pmGauge;
        List<Pill> _pmPick;
        Slider _pmPS, _pmTS;
        TextMeshProUGUI _pmPT, _pmTT, _pmRead, _pmMsg;
        Pill _pmGo;
        Ask _pmAsk;
        int _pmSel, _pmPhase; float _pmT;

        RectTransform _uiRoot, _mid;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;
        RectTransform _titleBlock;
        TextMeshProUGUI _titleLine, _resultLine, _tagLine;

        Transform _usRoot, _usTests, _usChlor, _usMol, _usFlash, _usHcl;
        TubeKit _usTube;
        List<Bubble> _usBub;
        TextMeshPro _usTitle, _usGasL;
        List<Pill> _usModes, _usGas;
        Pill _usGo, _usUv;
        RectTransform _usGasBox;
        TextMeshProUGUI _usRead, _usMsg;
        Ask _usAsk;
        int _usMode, _usCl;
        float _usFade, _usFlashT;

        const string StageName = "Fossil Stage", UiName = "Fossil UI", SkyName = "Fossil Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";

        /// <summary>
        /// The Range attribute only limits the inspector slider to 0..9 and does not check values
        /// set from code.
        /// </summary>
        [Header("Part"), Tooltip("Index into FossilContent.PartObjects"), Range(0, 9)] public int part = 0;
        [SerializeField] TMP_FontAsset banglaFont;

        /// <summary>
        /// HideInInspector keeps this serialized with the object while hiding it from the
        /// inspector.
        /// </summary>
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 1;
        bool _upgrade = false;
        /// <summary>
        /// NonSerialized keeps this flag out of Unity serialization, so it is not saved with the
        /// scene and is false again on a freshly loaded instance.
        /// </summary>
        [NonSerialized] bool _built;

        Camera _cam;
        Transform _stage, _view = null, _sky;

        int _tab = -1;
        bool _paused;
        float _flashT, _lift;

        int _fitFrames = 0;
        Vector2 _lastScreen = Vector2.zero;
        Vector2 _downPos;
        bool _down;

        Topic[] _table;

        // ------------------------------------------------------------------ meshes & materials

        Mesh TestTubeMesh => Persist<Mesh>(
            "mesh_common_testtube",
            () =>
            {
                // Straight wall, bulb bottom, rim flared outward.
                List<Vector2> l = new List<Vector2>();
                // The profile starts on the axis at radius 0, so the lathed surface closes at the
                // bottom.
                l.Add(new Vector2(0f, 0f));
                for (int i = 1; i <= 8; i++)
                {
                    // A quarter circle in 8 steps: i = 4 gives t = π/4 and the point (0.354,
                    // 0.146), and i = 8 ends at (0.5, 0.5). The rounded bottom therefore fills the
                    // lower half of the unit height.
                    float t = i / 8f * Mathf.PI * 0.5f;
                    l.Add(new Vector2(Mathf.Sin(t) * 0.5f, 0.5f - Mathf.Cos(t) * 0.5f));
                }

                // Straight wall at radius 0.5 up to height 1. TestTube scales x and z by r * 2 and
                // y by h, so the wall radius becomes r, the height becomes h and the bulb takes
                // the lower h / 2.
                l.Add(new Vector2(0.5f, 1f));
                // The last point steps out to radius 0.56, slightly above the top, and forms the
                // flared rim.
                l.Add(new Vector2(0.56f, 1.02f));
                return Lathe("CommonTestTube", l.ToArray(), 40);
            });

        TubeKit TestTube(Transform parent, string objName, Vector3 pos, float r, float h, Color liquid, float fill)
        {
            TubeKit t = new TubeKit { radius = r, height = h };
            t.root = Node(objName, parent, false).transform; t.root.localPosition = pos;
            // The liquid starts at unit scale. Its visible size is left to the kit's Level call
            // below, which runs only once both liquidR and liquid are assigned.
            t.liquidR = Part3D(t.root, "Liquid", CylMesh, LiquidMat, Vector3.zero, Vector3.one, liquid, default);
            t.liquid = t.liquidR.transform;
            t.glass = Part3D(t.root, "Glass", TestTubeMesh, GlassMat,
                Vector3.zero, new Vector3(r * 2f, h, r * 2f), CGlassTint, default);
            t.Level(fill);
            return t;
        }

        /// <summary>
        /// Does nothing when the kit or its liquid renderer is missing. The second colour passed to
        /// Tint is the same colour scaled to 8%.
        /// </summary>
        void TubeColor(TubeKit k, Color c) { if (k == null || !k.liquidR) return; Tint(k.liquidR, c, c * 0.08f); }

        void Rack(Transform parent, Vector3 pos, float width)
        {
            // The top sits 0.75 above the base. Each leg is 0.75 tall and centred at 0.38, and is
            // inset 0.05 from its edge, so width 2 puts the legs at x = ±0.95.
            Box(parent, "Rack Base", pos, new Vector3(width, 0.08f, 0.6f), Hex("8d5a2b", 1f), default);
            Box(parent, "Rack Top", pos + new Vector3(0f, 0.75f, 0f), new Vector3(width, 0.06f, 0.6f), Hex("a0703c", 1f), default);
            Box(parent, "Rack Leg L", pos + new Vector3(-width * 0.5f + 0.05f, 0.38f, 0f), new Vector3(0.06f, 0.75f, 0.5f), Hex("8d5a2b", 1f), default);
            Box(parent, "Rack Leg R", pos + new Vector3(width * 0.5f - 0.05f, 0.38f, 0f), new Vector3(0.06f, 0.75f, 0.5f), Hex("8d5a2b", 1f), default);
        }

        List<Bubble> Bubbles(Transform parent, string objName, int count, float size, Color c)
        {
            List<Bubble> list = new List<Bubble>();
            for (int i = 0; i < count; i++)
            {
                // Each orb is named with a 1-based index and is created inactive. StepBubbles
                // shows it only when it is called with on = true.
                MeshRenderer r = Orb(parent, objName + " " + (i + 1), Vector3.zero, size, c, c * 0.25f);
                // A random starting k staggers the bubbles so they do not rise in step. The stored
                // size is twice the Orb argument, and it is this value that StepBubbles uses for
                // scale from the first step on.
                list.Add(new Bubble
                {
                    t = r.transform,
                    k = Random.value,
                    speed = Random.Range(0.6f, 1.2f),
                    phase = Random.value * 6f,
                    size = size * 2f
                });
                r.gameObject.SetActive(false);
            }

            return list;
        }

        /// <summary>
        /// k is each bubble's progress from 0 at the source to 1 at the top of the rise. With speed
        /// 1 and rate 1 it gains 0.6 per second, so one trip takes about 1.67 s.
        /// </summary>
        static void StepBubbles(List<Bubble> list, bool on, Vector3 from, float spread, float rise, float dt, float rate = 1f)
        {
            if (list == null) return;
            for (int i = 0; i < list.Count; i++)
            {
                Bubble b = list[i];
                if (!b.t) continue;
                // SetActive is called only when the state differs, so repeated calls with the same
                // flag do not toggle anything.
                if (b.t.gameObject.activeSelf != on) b.t.gameObject.SetActive(on);
                if (!on) continue;
                b.k += dt * b.speed * rate * 0.6f;
                // On wrap, the overshoot is kept, and the bubble gets a new random start within
                // ±spread in x and ±spread / 2 in z. Until the first wrap it uses whatever origin
                // it already had.
                if (b.k > 1f)
                {
                    b.k -= 1f;
                    b.origin = new Vector3(Random.Range(-spread, spread), 0f, Random.Range(-spread, spread) * 0.5f);
                }
                // Height grows linearly with k. The x wobble has amplitude 0.03 and swings about
                // 1.4 times per trip (9 radians).
                b.t.localPosition = from + b.origin + new Vector3(Mathf.Sin(b.phase + b.k * 9f) * 0.03f, b.k * rise, 0f);
                // Bubbles swell from 0.6 to 1.15 times their stored size as they rise.
                b.t.localScale = Vector3.one * (b.size * Mathf.Lerp(0.6f, 1.15f, b.k));
            }
        }

        // By eye, the way a student reads a molecular model: balls and round sticks, no label.

        Transform BallStick(Transform parent, string objName, IList<SAtom> atoms, IList<SBond> bonds, float scale, Vector3 pos)
        {
            Transform root = Node(objName, parent, false).transform;
            root.localPosition = pos;
            root.localScale = Vector3.one * scale;
            for (int i = 0; i < atoms.Count; i++)
            {
                string el = atoms[i].el;
                Color c = ElColor(el);
                // Ball sizes depend only on the symbol: H 0.17, Cl, Br and Na 0.3, and every other
                // element 0.25.
                Orb(root, el + " " + (i + 1), atoms[i].p, el == "H" ? 0.17f : (el == "Cl" || el == "Br" || el == "Na") ? 0.3f : 0.25f, c, c * 0.12f);
            }

            foreach (SBond bnd in bonds)
            {
                Vector3 a = atoms[bnd.a].p, b = atoms[bnd.b].p;
                Vector3 dir = (b - a).normalized;
                // The sideways offset for double and triple sticks is found by crossing with the
                // forward axis. A bond lying along that axis gives a near-zero cross product, so
                // the up axis is used for it instead.
                Vector3 perp = Vector3.Cross(dir, Vector3.forward);
                if (perp.sqrMagnitude < 0.0001f)
                {
                    perp = Vector3.Cross(dir, Vector3.up);
                }

                perp = perp.normalized * 0.075f;
                // Orders below 1 draw one stick and orders above 3 draw three.
                int n = Mathf.Clamp(bnd.order, 1, 3);
                for (int k = 0; k < n; k++)
                {
                    // Sticks are spaced symmetrically around the bond line. Order 2 gives offsets
                    // of ±0.06 and order 3 gives −0.12, 0 and +0.12, from perp length 0.075 times
                    // 1.6.
                    Vector3 off = n == 1 ? Vector3.zero : perp * (k - (n - 1) * 0.5f) * 1.6f;
                    Transform c = Cyl(root, "Bond", (a + b) * 0.5f + off, 0.035f, (b - a).magnitude, Hex("ced4da", 1f), default).transform;
                    // The cylinder is laid along its local up axis, so rotating up onto dir points
                    // it from atom a to atom b. Its length is the full distance between the two
                    // centres.
                    c.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
                }
            }

            return root;
        }

        /// <summary>
        /// Clears and refills both lists. Carbons come first at indices 0..n−1, and only the bond
        /// between carbons 0 and 1 carries the order multi.
        /// </summary>
        static void Hydrocarbon(int n, int multi, List<SAtom> atoms, List<SBond> bonds)
        {
            atoms.Clear(); bonds.Clear();
            // Centres the chain on the origin with 1.05 spacing. n = 3 gives x0 = −1.05, which
            // puts the carbons at −1.05, 0 and 1.05.
            float x0 = -(n - 1) * 1.05f * 0.5f;
            for (int i = 0; i < n; i++)
            {
                atoms.Add(new SAtom { el = "C", p = new Vector3(x0 + i * 1.05f, 0, 0) });
            }

            for (int i = 0; i < n - 1; i++)
            {
                bonds.Add(new SBond { a = i, b = i + 1, order = (i == 0) ? multi : 1 });
            }

            for (int i = 0; i < n; i++)
            {
                // Only C–C bonds can count here. Hydrogen bonds added for earlier carbons have an
                // earlier carbon as a and an index of n or more as b, so they never match the
                // current carbon.
                int used = 0;
                foreach (SBond bnd in bonds)
                {
                    if (bnd.a == i || bnd.b == i)
                    {
                        used += bnd.order;
                    }
                }

                // Valence 4 minus bond orders already used. For example, n = 2 with multi = 2
                // gives used = 2 and free = 2 on each carbon.
                int free = 4 - used;
                bool isL = i == 0, isR = i == n - 1;
                // Points outward along the chain: left for the first carbon, and right for the
                // others.
                Vector3 away = n == 1 ? Vector3.left : isL ? Vector3.left : Vector3.right;
                List<Vector3> dirs = new List<Vector3>();
                if (n == 1)
                {
                    // one carbon takes four directions, as near the tetrahedral as a plane allows
                    dirs.AddRange(new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right });
                }
                else if (free == 3)
                {
                    // A carbon with three free bonds (a chain end on a single bond) gets up, down
                    // and outward hydrogens. In propane (n = 3, multi = 1) both ends take this
                    // branch.
                    dirs.AddRange(new[] { Vector3.up, Vector3.down, away });
                }
                else if (free == 2 && (isL || isR) && used >= 2)
                {
                    // An end carbon on a double bond splays its two hydrogens diagonally outward.
                    // With n = 2 and multi = 2, carbon 0 gets the normalized up+left and down+left
                    // directions.
                    dirs.AddRange(new[] { (Vector3.up + away).normalized, (Vector3.down + away).normalized });
                }
                else if (free == 2)
                {
                    // Middle carbons with two free bonds, such as the centre of propane, take
                    // straight up and down.
                    dirs.AddRange(new[] { Vector3.up, Vector3.down });
                }
                else if (free == 1)
                {
                    // One free bond: an end carbon on a triple bond (n = 2, multi = 3) points it
                    // outward, and a middle carbon points it up.
                    dirs.Add(isL || isR ? away : Vector3.up);
                }

                Vector3 cp = atoms[i].p;
                // Hydrogens sit 0.85 from their carbon. The count is capped by both free and the
                // number of directions, so free of 0 or less adds none.
                for (int d = 0; d < free && d < dirs.Count; d++)
                {
                    atoms.Add(new SAtom { el = "H", p = cp + dirs[d] * 0.85f });
                    bonds.Add(new SBond { a = i, b = atoms.Count - 1, order = 1 });
                }
            }
        }

        static RectTransform RowOf(SwitchRow s)
        {
            // Returns null when the switch or its track is missing. Otherwise the track's parent
            // must be a RectTransform, because the explicit cast throws for a plain Transform.
            return (s == null || !s.track) ? null : (RectTransform)s.track.transform.parent;
        }

        MeshRenderer Rock(Transform parent, string objName, Vector3 pos, float size, Color c, float metal = 0f)
        {
            // A sphere stretched to 1.25 × 0.85 × 1 of size. A metal value above 0.5 switches to
            // the metal material.
            MeshRenderer r = Part3D(parent, objName, SphereMesh, metal > 0.5f ? MetalMat : SolidMat, pos,
                new Vector3(size * 1.25f, size * 0.85f, size), c, c * 0.05f);
            // The random tilt (±20° in x, any y, ±15° in z) makes each rock look different, and it
            // is rolled again every time a rock is built.
            r.transform.localRotation = Quaternion.Euler(Random.Range(-20f, 20f), Random.Range(0f, 360f), Random.Range(-15f, 15f));
            return r;
        }

        MeshRenderer Ingot(Transform parent, string objName, Vector3 pos, Vector3 size, Color c)
        {
            return Part3D(parent, objName, BoxMesh, MetalMat, pos, size, c, c * 0.06f);
        }

        TextMeshPro Tag3D(Transform parent, string text, Vector3 pos, Color c, float size = 1.9f, string objName = "Tag")
        {
            // The label is created through Label and then only moved, so size and colour come from
            // Label's arguments.
            TextMeshPro t = Label(parent, text, c, size, objName, false);
            t.transform.localPosition = pos;
            return t;
        }

        // --- Atom materials ---------------------------------------------------------

        static Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("f1f3f5", 1f);
                case "Li": return Hex("cc5de8", 1f);
                case "Be": return Hex("94d82d", 1f);
                case "B": return Hex("ffc078", 1f);
                case "C": return Hex("5c636a", 1f);
                case "N": return Hex("4dabf7", 1f);
                case "O": return Hex("ff4d6d", 1f);
                case "F": return Hex("8ce99a", 1f);
                case "Ne": return Hex("ffc9c9", 1f);
                case "Na": return Hex("b197fc", 1f);
                case "Mg": return Hex("63e6be", 1f);
                case "Al": return Hex("c0c8d4", 1f);
                case "Si": return Hex("e0c097", 1f);
                case "P": return Hex("ffa94d", 1f);
                case "S": return Hex("ffd43b", 1f);
                case "Cl": return Hex("51cf66", 1f);
                case "Ar": return Hex("d0bfff", 1f);
                case "K": return Hex("9775fa", 1f);
                case "Ca": return Hex("dee2e6", 1f);
                case "Fe": return Hex("e8590c", 1f);
                case "Cu": return Hex("d9773a", 1f);
                case "Zn": return Hex("9fb3c8", 1f);
                case "Ag": return Hex("e9ecef", 1f);
                case "Pb": return Hex("7d8590", 1f);
                // Any symbol not listed falls back to the single default grey.
                default: return Hex("adb5bd", 1f);
            }
        }

        /// <summary>
        /// Returns radii used for ion models: H 0.3, B, C, N and O 0.42, F 0.4, and anything else
        /// 0.55.
        /// </summary>
        static float ElRad(string s)
        {
            switch (s)
            {
                case "H": return 0.3f;
                case "C":
                case "N":
                case "O":
                case "B": return 0.42f;
                case "F": return 0.4f;
                default: return 0.55f;
            }
        }

        Material ElMat(string s)
        {
            Color c = ElColor(s);
            // Exactly six symbols count as metals here and get the higher pair of material values
            // (0.74 and 0.5). Every other element gets 0.58 and 0.05.
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            // The material name carries the symbol, so each element gets its own named material.
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f, c * 0.06f);
        }

        Material BondMat => Lit("bond_dark", Hex("3a4656", 1f), 0.6f, 0.1f, Color.black);

        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            MeshRenderer ball = Ball(parent, objName, r, () => ElMat(sym), keep);
            // r is a radius, so the ball is scaled to a diameter of 2r.
            ball.transform.localScale = Vector3.one * (r * 2f);
            Color c = ElColor(sym);
            // The label turns dark when weighted brightness (0.3 R + 0.59 G + 0.11 B) exceeds
            // 0.72. A white ball scores 1.0 and gets dark text, while a grey of 0.4 scores 0.4 and
            // gets white text.
            bool light = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f > 0.72f;
            TextMeshPro letter = Label(parent, sym, light ? Hex("1b2430", 1f) : Color.white,
                r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol", false);
            letter.fontStyle = FontStyles.Bold;
            // The label is a sibling of the ball, not its child, so it only copies the ball's
            // position here. After this, PlaceLetters moves it through the _letters entry added
            // below.
            letter.transform.localPosition = ball.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(letter, ball.transform));
            return ball;
        }

        // Keeps each atom's letter on the side of its ball that faces the camera.
        void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 eye = cam.transform.position;
            // Walks backward so RemoveAt does not skip the next entry. Pairs whose label or ball
            // has been destroyed are removed for good.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro letter = _letters[i].Key;
                Transform ball = _letters[i].Value;
                if (!letter || !ball)
                {
                    _letters.RemoveAt(i);
                    continue;
                }

                if (!letter.gameObject.activeInHierarchy) continue;
                Vector3 p = ball.position;
                // Half the ball's world x scale is its radius. A ball 0.6 wide puts the label
                // 0.345 from its centre toward the camera, just outside the surface.
                float rad = ball.lossyScale.x * 0.5f;
                letter.transform.position = p + (eye - p).normalized * (rad * 1.15f);
            }
        }

        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            // The rod's placement and thickness between a and b are set by Rod, not by the unit
            // scale given here.
            MeshRenderer r = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            Rod(r.transform, a, b, thick);
            return r.transform;
        }

        /// <summary>
        /// Fills parallel lists of symbols and positions, plus index pairs for bonds. A and B
        /// append in order, so bond indices refer to the order in which atoms were added, and index
        /// 0 is the central atom.
        /// </summary>
        static void RadAtoms(string key, List<string> el, List<Vector3> pos, List<Vector2Int> bonds)
        {
            void A(string sym, Vector3 p)
            {
                el.Add(sym);
                pos.Add(p);
            }

            void B(int x, int y)
            {
                bonds.Add(new Vector2Int(x, y));
            }

            switch (key)
            {
                case "NH4":
                    A("N", Vector3.zero);
                    foreach (Vector3 v in T4) A("H", v);
                    for (int i = 1; i <= 4; i++) B(0, i);
                    return;
                case "PH4":
                    A("P", Vector3.zero);
                    foreach (Vector3 v in T4) A("H", v * 1.3f);
                    for (int i = 1; i <= 4; i++) B(0, i);
                    return;
                case "CO3":
                    A("C", Vector3.zero);
                    foreach (Vector3 v in PL3) A("O", v * 1.25f);
                    for (int i = 1; i <= 3; i++) B(0, i);
                    return;
                case "HCO3":
                    A("C", Vector3.zero);
                    foreach (Vector3 v in PL3) A("O", v * 1.25f);
                    A("H", new Vector3(2.15f, 0f, 0f));
                    for (int i = 1; i <= 3; i++) B(0, i);
                    B(1, 4);
                    return;
                case "SO4":
                case "PO4":
                    A(key == "SO4" ? "S" : "P", Vector3.zero);
                    foreach (Vector3 v in T4) A("O", v * (key == "SO4" ? 1.45f : 1.5f));
                    for (int i = 1; i <= 4; i++) B(0, i);
                    return;
                case "HSO4":
                    A("S", Vector3.zero);
                    foreach (Vector3 v in T4) A("O", v * 1.45f);
                    // The hydrogen lies farther out along the same direction as the first oxygen
                    // (T4[0] at 1.45), and B(1, 5) bonds it to that oxygen.
                    A("H", T4[0] * 2.35f);
                    for (int i = 1; i <= 4; i++) B(0, i);
                    B(1, 5);
                    return;
                case "SO3":
                    A("S", Vector3.zero);
                    foreach (Vector3 v in PYR) A("O", v * 1.45f);
                    for (int i = 1; i <= 3; i++) B(0, i);
                    return;
                case "NO3":
                    A("N", Vector3.zero);
                    foreach (Vector3 v in PL3) A("O", v * 1.2f);
                    for (int i = 1; i <= 3; i++) B(0, i);
                    return;
                case "NO2":
                    A("N", Vector3.zero);
                    A("O", new Vector3(1.05f, -0.6f, 0f));
                    A("O", new Vector3(-1.05f, -0.6f, 0f));
                    B(0, 1);
                    B(0, 2);
                    return;
                default:
                    // Any key not listed above, including an empty or misspelled one, builds an
                    // O–H pair with the H 0.95 along +x.
                    A("O", Vector3.zero);
                    A("H", new Vector3(0.95f, 0f, 0f));
                    B(0, 1);
                    return;
            }
        }

        RadModel RadGroup(Transform parent, string key, int q, bool aura)
        {
            // The key also names the group's root node.
            RadModel m = new RadModel { root = Node(key, parent, false).transform };
            List<string> els = new List<string>();
            List<Vector3> ps = new List<Vector3>();
            List<Vector2Int> bs = new List<Vector2Int>();
            RadAtoms(key, els, ps, bs);
            for (int i = 0; i < els.Count; i++)
            {
                // Each atom is drawn at 85% of its ElRad radius. home keeps the start positions in
                // step with atoms, index for index.
                MeshRenderer a = Atom(m.root, els[i] + " " + (i + 1), els[i], ElRad(els[i]) * 0.85f, false);
                a.transform.localPosition = ps[i];
                m.atoms.Add(a.transform);
                m.home.Add(ps[i]);
            }

            foreach (Vector2Int b in bs)
            {
                m.bonds.Add(Bond(m.root, ps[b.x], ps[b.y], 0.12f, false));
            }

            float ext = 0f;
            foreach (Vector3 p in ps)
            {
                ext = Mathf.Max(ext, p.magnitude);
            }

            // ext is the farthest atom centre from the origin plus a 0.55 margin. For NO2 the
            // oxygens are about 1.21 out, which gives ext ≈ 1.76, and the fallback O–H gives 1.5.
            m.ext = ext + 0.55f;
            if (!aura) return m;

            // Positive charge uses CPos, and zero or negative uses CNeg. The material name
            // combines sign and magnitude, for example aura_neg2, so equal charges share one name.
            Color col = q > 0 ? CPos : CNeg;
            int aq = Mathf.Abs(q);
            // Opacity grows with charge: for |q| = 2 the shell alpha is 0.07 + 0.08 = 0.15, and
            // the glow alpha is 0.25 + 0.16 = 0.41 at 2.6 times ext.
            m.aura = Ball(m.root, "Aura", m.ext,
                () => Glass("aura_" + (q > 0 ? "pos" : "neg") + aq,
                    new Color(col.r, col.g, col.b, 0.07f + 0.04f * aq), 0.9f, col * (0.15f + 0.05f * aq)),
                false);
            m.glow = Glow(m.root, new Color(col.r, col.g, col.b, 0.25f + 0.08f * aq), m.ext * 2.6f, "Aura Glow", false);
            return m;
        }

        static int Gcd(int a, int b)
        {
            // Euclid's algorithm: Gcd(12, 8) goes to Gcd(8, 4), then Gcd(4, 0), and returns 4.
            // Gcd(a, 0) returns a. Because % keeps the dividend's sign, negative inputs can give a
            // negative result.
            return b != 0 ? Gcd(b, a % b) : a;
        }
    }
}
