/*
 * Builds the ore-concentration part of the mineral lab: a 3D bench with three setups (a
 * froth-flotation tube, a magnetic-separation belt and a tilted washing table), a control panel
 * with mode, action and quiz widgets, and an info pane with a method table. It also holds shared
 * helpers for quiz cards, grid tables, bench materials and 3D kits (beaker, thermometer, burner).
 * The build methods store scene and widget references in the _cn fields. ConcentrateRestart, Oil,
 * Shake and Run then change state through those fields: _cnMode picks the setup, and _cnOiled,
 * _cnShakeT, _cnRunning and the grain lists hold the run state. ClearConcentrateRefs drops those
 * references again.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    // অধ্যায় ১০: খনিজ থেকে ধাতু — ঘনীকরণের ধাপ যাচাই করি
    // আকরিকের ঘনীকরণ: ফেনা-প্লবন, চৌম্বক পৃথকীকরণ, জলীয় টেবিল
    public partial class MineralLab : MonoBehaviour
    {
        /// <summary>
        /// Moves to the next question and wraps to the first after the last one, resetting the
        /// solved count on the wrap. With a list of 3, index 2 wraps to 0 with solved = 0, while
        /// index 0 goes to 1. The badge is refreshed in both cases.
        /// </summary>
        void AskNext(Ask a)
        {
            if (a == null) return;
            if (a.index >= a.list.Length - 1) { a.solved = 0; AskShow(a, 0); }
            else AskShow(a, a.index + 1);
            UpdateBadge();
        }
        /// <summary>
        /// Puts the quiz back on its first question with the solved count at zero; a null card is
        /// ignored.
        /// </summary>
        void AskReset(Ask a) { if (a != null) { a.solved = 0; AskShow(a, 0); } }
        /// <summary>
        /// Returns false without hinting when there is no card or the card is hidden in the
        /// hierarchy. Once the answer is revealed, the hint key gets an "n" (key "q", index 2 gives
        /// "qn2") and points at the next pill. Before that it is plain key plus index ("q2") and
        /// targets the container of the first pill, so pills must not be empty.
        /// </summary>
        bool AskGuide(Ask a)
        {
            if (a == null || a.card == null || !a.card.gameObject.activeInHierarchy) return false;
            if (a.revealed)
                Hint(a.key + "n" + a.index, new Pill[] { a.next }, Array.Empty<RectTransform>());
            else
                Hint(a.key + a.index, null, new RectTransform[] { (RectTransform)a.pills[0].button.transform.parent });
            return true;
        }
        void GridRow(Transform parent, string[] cells, bool header,
                UnityAction click, out List<TextMeshProUGUI> list, out Image bg, float firstFlex = 1.6f)
        {
            // one shared shape per table: a header row and plain rows that optionally open something when clicked
            var row = UiRect(header ? "Header" : "Row", parent, true);
            // _fresh is read right after UiRect, so sprite, colour, layout and button styling are
            // applied only when that flag is set, and an existing row keeps its look.
            bool fresh = _fresh;
            bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                bg.color = header ? new Color(0, 0, 0, 0) : new Color(1, 1, 1, 0.03f); // clear header, soft stripe
                // Only clickable rows catch raycasts, so header and plain rows let clicks pass
                // through.
                bg.raycastTarget = click != null;
                var l = Get<HorizontalLayoutGroup>(row.gameObject);
                l.padding = new RectOffset(6, 6, 6, 6); l.spacing = 4f; l.childAlignment = TextAnchor.MiddleLeft;
                l.childControlWidth = l.childControlHeight = true; l.childForceExpandWidth = true;
                l.childForceExpandHeight = false;
            }
            if (click != null)
            {
                var b = Get<Button>(row.gameObject);
                if (fresh)
                {
                    b.targetGraphic = bg; b.navigation = new Navigation { mode = Navigation.Mode.None };
                    var bc = b.colors; bc.highlightedColor = new Color(1.3f, 1.3f, 1.4f); bc.colorMultiplier = 1.5f; b.colors = bc;
                }
                // The listener is added whether or not the row is fresh, so calling this again on
                // an existing row adds another listener.
                b.onClick.AddListener(click);
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Header cells are size 13, muted and bold. The first body column is size 15,
                // white and bold. The other body cells are size 14, CStageInk and normal weight.
                var t = Txt(row, cells[i], header ? 13 : (i == 0 ? 15 : 14),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk), header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                // The first cell gets firstFlex as its flex weight against 1 for every other cell,
                // which widens the label column.
                if (_fresh) { t.lineSpacing = 0f; Flex(t.gameObject, i == 0 ? firstFlex : 1f); }
                list.Add(t);
            }
        }
        /// <summary>
        /// Builds a titled block with one header row and one non-clickable row per entry. It
        /// returns the cell texts of the body rows only, in input order. With no rows it still
        /// draws the header and returns an empty list.
        /// </summary>
        List<List<TextMeshProUGUI>> Table(Transform parent, string objName, string title, string[] head, string[][] rows, float firstFlex = 1.6f)
        {
            var wrap = Block(parent, objName, title);
            GridRow(wrap, head, true, null, out _, out _, firstFlex);
            var list = new List<List<TextMeshProUGUI>>();
            foreach (var r in rows) { GridRow(wrap, r, false, null, out List<TextMeshProUGUI> cells, out _, firstFlex); list.Add(cells); }
            return list;
        }
        /// <summary>
        /// Shared material presets for the bench. Box, Cyl and Orb all use the solid preset and
        /// only vary their tint.
        /// </summary>
        Material SolidMat => Lit("bench_solid", Color.white, 0.55f, 0.05f, Color.black);
        Material MetalMat => Lit("bench_metal", Color.white, 0.8f, 0.85f, Color.black);
        Material GlassMat => Glass("bench_glass", CGlassTint, 0.95f, Color.black);
        Material LiquidMat => Glass("bench_liquid", CWater, 0.9f, Color.black);
        Material GlowMat => Unlit("bench_glow", Color.white, true, GlowTex, true);

        /// <summary>
        /// Position and scale are set again after MeshObj, then the renderer is tinted. The
        /// emission defaults to a zero colour.
        /// </summary>
        MeshRenderer Part3D(Transform parent, string objName, Mesh mesh, Material mat,
                Vector3 pos, Vector3 scale, Color c, Color emission = default)
        {
            var r = MeshObj(parent, objName, mesh, mat, scale, false);
            r.transform.localPosition = pos; r.transform.localScale = scale;
            Tint(r, c, emission);
            return r;
        }
        MeshRenderer Box(Transform parent, string objName, Vector3 pos, Vector3 size, Color c, Color emission = default)
            => Part3D(parent, objName, BoxMesh, SolidMat, pos, size, c, emission);
        /// <summary>
        /// The radius is doubled into the x and z scale: radius 0.35 and height 1 give a scale of
        /// (0.7, 1, 0.7).
        /// </summary>
        MeshRenderer Cyl(Transform parent, string objName, Vector3 pos, float radius, float height, Color c, Color emission = default)
            => Part3D(parent, objName, CylMesh, SolidMat, pos, new Vector3(radius * 2, height, radius * 2), c, emission);
        /// <summary>
        /// A uniform scale of twice the radius: radius 0.09 gives 0.18 on each axis.
        /// </summary>
        MeshRenderer Orb(Transform parent, string objName, Vector3 pos, float radius, Color c, Color emission = default)
            => Part3D(parent, objName, SphereMesh, SolidMat, pos, Vector3.one * radius * 2f, c, emission);
        /// <summary>
        /// Profile points for a lathed beaker with 64 segments, kept under a fixed Persist key. The
        /// wall reaches radius 0.5 and flares slightly at the top to 0.55.
        /// </summary>
        Mesh BeakerMesh => Persist("mesh_bench_beaker", () => Lathe("BenchBeaker", new[]
        {
            new Vector2(0, 0), new Vector2(0.46f, 0), new Vector2(0.5f, 0.04f), new Vector2(0.5f, 1f),
            new Vector2(0.54f, 1.03f), new Vector2(0.55f, 1.05f)
        }, 64));
        /// <summary>
        /// The liquid starts at the kit origin with unit scale. Only k.Level(fill) at the end gives
        /// it its real size, so the kit is complete only after that call.
        /// </summary>
        BeakerKit Beaker(Transform parent, string objName, Vector3 pos, float radius, float height, float fill)
        {
            var k = new BeakerKit { radius = radius, height = height };
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            k.liquid = Part3D(k.root, "Liquid", CylMesh, LiquidMat, Vector3.zero, Vector3.one, CWater);
            k.glass = Part3D(k.root, "Glass", BeakerMesh, GlassMat, Vector3.zero, new Vector3(radius * 2f, height, radius * 2f), CGlassTint);
            k.Level(fill);
            return k;
        }
        ThermoKit Thermometer(Transform parent, string objName, Vector3 pos, float length, float min, float max)
        {
            // The range min..max is stored on the kit, and k.Set(min) at the end starts the column
            // at the bottom of that range.
            var k = new ThermoKit { length = length, min = min, max = max };
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            Part3D(k.root, "Tube", CylMesh, GlassMat, new Vector3(0, length * 0.5f, 0), new Vector3(0.13f, length, 0.13f), Hex("e9f2ff", 0.3f));
            Orb(k.root, "Bulb", Vector3.zero, 0.09f, Hex("e03131", 1f), Hex("e03131", 1f) * 0.6f);
            k.columnR = Part3D(k.root, "Column", CylMesh, SolidMat, Vector3.zero, Vector3.one, Hex("e03131", 1f), Hex("e03131", 1f) * 0.5f);
            k.column = k.columnR.transform;
            for (int i = 0; i <= 4; i++) // tick marks every quarter of the range
            {
                // Tick heights are length × (0.08 + 0.9·i/4). For length 2 they fall at 0.16,
                // 0.61, 1.06, 1.51 and 1.96.
                Box(k.root, "Tick " + i, new Vector3(0.09f, length * (0.08f + 0.9f * i / 4f), 0), new Vector3(0.08f, 0.012f, 0.01f), Hex("dbe4ff", 1f));
            }
            k.label = Label(k.root, "", Hex("ffd6e2", 1f), 2.4f, "Temperature Label", false);
            k.label.transform.localPosition = new Vector3(0, length + 0.35f, 0);
            k.Set(min);
            return k;
        }
        /// <summary>
        /// The flame and glow are built first, then SetBurner(k, 0) hides them, so a new burner
        /// starts off.
        /// </summary>
        BurnerKit Burner(Transform parent, string objName, Vector3 pos)
        {
            var k = new BurnerKit();
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            Cyl(k.root, "Base", new Vector3(0, 0.06f, 0), 0.42f, 0.12f, Hex("343a40", 1f));
            Cyl(k.root, "Stem", new Vector3(0, 0.42f, 0), 0.1f, 0.62f, Hex("868e96", 1f));
            k.flameR = Part3D(k.root, "Flame", ConeMesh, Unlit("bench_flame", Color.white, true, null, true),
                new Vector3(0, 0.95f, 0), new Vector3(0.22f, 0.5f, 0.22f), Hex("4dabf7", 0.8f));
            k.flame = k.flameR.transform;
            k.glow = Glow(k.root, Hex("ff922b", 0.8f), 1.4f, "Flame Glow", false);
            k.glow.localPosition = new Vector3(0, 0.95f, 0);
            SetBurner(k, 0f);
            return k;
        }
        /// <summary>
        /// Power is clamped to 0..1, and anything at or below 0.01 hides the flame and glow and
        /// stops before resizing. The flicker uses two sine terms on Time.time, staying within
        /// about 0.87 to 1.13, so it only moves when this is called again. At power 1 with no
        /// flicker, the height is 0.7, the width 0.26 and the y position 0.73 + 0.35 = 1.08. The
        /// colour runs from orange at 0 to blue at 1, and the glow scale from 0.8 to 1.9.
        /// </summary>
        void SetBurner(BurnerKit k, float power)
        {
            // Only the kit and flame are checked; the glow is used below without a null check.
            if (k == null || k.flame == null) return;
            k.power = Mathf.Clamp01(power);
            bool on = k.power > 0.01f;
            k.flame.gameObject.SetActive(on);
            k.glow.gameObject.SetActive(on);
            if (!on) return;
            float flicker = 1f + 0.08f * Mathf.Sin(Time.time * 23f) + 0.05f * Mathf.Sin(Time.time * 37f);
            float tall = (0.25f + 0.45f * k.power) * flicker;
            k.flame.localScale = new Vector3(0.18f + 0.08f * k.power, tall, 0.18f + 0.08f * k.power);
            k.flame.localPosition = new Vector3(0, 0.73f + tall * 0.5f, 0);
            TintColor(k.flameR, Color.Lerp(Hex("ffa94d", 0.85f), Hex("4dabf7", 0.85f), k.power));
            k.glow.localScale = Vector3.one * (0.8f + 1.1f * k.power);
        }
        /// <summary>
        /// Lathed with 48 segments. The last point returns to the axis at height 1, which closes
        /// the neck. The funnel profile below instead starts at radius 0.07, leaving a spout.
        /// </summary>
        Mesh BottleMesh => Persist("mesh_bench_bottle", () => Lathe("BenchBottle", new[]
        {
            new Vector2(0, 0), new Vector2(0.46f, 0), new Vector2(0.5f, 0.05f), new Vector2(0.5f, 0.66f),
            new Vector2(0.42f, 0.78f), new Vector2(0.2f, 0.86f), new Vector2(0.18f, 0.97f), new Vector2(0.2f, 1f),
            new Vector2(0, 1f)
        }, 48));
        Mesh FunnelMesh => Persist("mesh_bench_funnel", () => Lathe("BenchFunnel", new[]
        {
            new Vector2(0.07f, 0), new Vector2(0.07f, 0.45f), new Vector2(0.5f, 1f), new Vector2(0.52f, 1.02f)
        }, 48));
        Mesh FlaskMesh => Persist("mesh_bench_flask", () => Lathe("BenchFlask", new[]
        {
            new Vector2(0, 0), new Vector2(0.46f, 0), new Vector2(0.5f, 0.06f), new Vector2(0.2f, 0.72f),
            new Vector2(0.17f, 0.78f), new Vector2(0.17f, 1f), new Vector2(0.2f, 1.02f)
        }, 48));
        /// <summary>
        /// The edge strip sits just under the top's front face: y = pos.y − size.y/2 − 0.04 and z =
        /// pos.z − size.z/2 + 0.03. For the stage bench at y −1.7 with depth 2.2, that puts it at y
        /// −1.82, z −1.07.
        /// </summary>
        void BenchTop(Transform parent, Vector3 pos, Vector3 size)
        {
            Box(parent, "Bench Top", pos, size, Hex("2b3a67", 1f));
            Box(parent, "Bench Edge", pos + new Vector3(0, -size.y * 0.5f - 0.04f, -size.z * 0.5f + 0.03f),
                new Vector3(size.x, 0.08f, 0.06f), Hex("7fa6ff", 1f), Hex("7fa6ff", 1f) * 0.3f);
        }
        /// <summary>
        /// A sine offset in the range −amp..amp.
        /// </summary>
        static float Wave(float t, float speed, float amp, float phase = 0f) => amp * Mathf.Sin(t * speed + phase);
        /// <summary>
        /// Blends a→b over t 0..0.5 and b→c over 0.5..1; t = 0.75 lands halfway between b and c.
        /// </summary>
        static Color Lerp3(Color a, Color b, Color c, float t) => t < 0.5f ? Color.Lerp(a, b, t * 2f) : Color.Lerp(b, c, (t - 0.5f) * 2f);
        /// <summary>
        /// BuildConcentrateStage appends to the three grain lists without clearing them, so they
        /// must be emptied here before a rebuild. They are cleared rather than replaced, keeping
        /// the same list objects.
        /// </summary>
        void ClearConcentrateRefs()
        {
            _cnRoot = _cnFroth = _cnFlot = _cnMag = _cnHyd = _cnWater = null;
            _cnRollerR = null;
            _cnTube = null;
            _cnTubeG.Clear(); _cnBeltG.Clear(); _cnTableG.Clear();
            _cnTitle = null; _cnModes = null; _cnShake = _cnOil = _cnRun = null;
            _cnPure = null; _cnMsg = null; _cnAsk = null;
        }
        /// <summary>
        /// The colour is chosen by the ore flag, and the emission is a tenth of that colour. u is a
        /// random value in 0..1 and ph a random value in 0..6, stored per grain.
        /// </summary>
        Grain MakeGrain(Transform parent, string objName, bool ore, float r, Color oreC, Color gangC)
        {
            var m = Orb(parent, objName, Vector3.zero, r, ore ? oreC : gangC, (ore ? oreC : gangC) * 0.1f);
            return new Grain { t = m.transform, ore = ore, u = UnityEngine.Random.value, ph = UnityEngine.Random.value * 6f };
        }
        /// <summary>
        /// All three setups hang under one root on a shared bench. The grain lists, the roller, the
        /// water stream and the labels are stored in _cn fields for the run methods.
        /// </summary>
        void BuildConcentrateStage()
        {
            _cnRoot = Node("Concentration Model", _view, true).transform;
            BenchTop(_cnRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.6f, 0.16f, 2.2f));
            // --- 1. froth flotation: a big test tube of water with a layer of foam ---
            _cnFlot = Node("Froth Flotation", _cnRoot, false).transform;
            _cnTube = TestTube(_cnFlot, "Big Test Tube", new Vector3(0, -1.62f, 0), 0.55f, 3.2f, CWater, 0.82f);
            var froth = Node("Froth", _cnFlot, false).transform;
            for (int i = 0; i < 26; i++)
            {
                // small balls of foam laid out in a spiral
                float an = i * 2.4f;
                // The angle steps 2.4 rad per ball. The radius factor i%3/3 + 0.3 cycles through
                // 0.3, 0.633 and 0.967, and the height steps through 0, 0.07, 0.14 and 0.21. For
                // example, ball 2 (i = 1) sits at x ≈ cos(2.4)·0.38·0.633 ≈ −0.18.
                Orb(froth, "Foam " + (i + 1), new Vector3(Mathf.Cos(an) * 0.38f * (i % 3 / 3f + 0.3f), (i % 4) * 0.07f,
                    Mathf.Sin(an) * 0.3f * (i % 3 / 3f + 0.3f)), 0.09f, Hex("f8f9fa", 0.9f), Hex("ffffff", 1f) * 0.2f);
            }
            _cnFroth = froth;
            // 36 tube grains, 18 of them ore. Their positions are set later by ConcentrateRestart.
            for (int i = 0; i < 36; i++)
            {
                // every other grain is ore, the rest is sand
                _cnTubeG.Add(MakeGrain(_cnFlot, "Grain " + (i + 1), i % 2 == 0, 0.055f, Hex("495057", 1f), Hex("e6c98f", 1f)));
            }
            Tag3D(_cnFlot, "চূর্ণ আকরিক + বালি", new Vector3(1.4f, -1.1f, 0), CMuted, 1.6f, "Mix Label");
            // --- 2. magnetic separation: a hopper pours onto the belt over a magnetic roller ---
            _cnMag = Node("Magnetic Separation", _cnRoot, false).transform;
            var roll = Cyl(_cnMag, "Roller L", new Vector3(-1.8f, 0, 0), 0.35f, 1f, Hex("868e96", 1f));
            // Both rollers are turned 90° about x to lie on their sides under the belt. Only the
            // magnetic roller's transform is kept.
            roll.transform.localRotation = Quaternion.Euler(90, 0, 0);
            var roll2 = Cyl(_cnMag, "Magnetic Roller", new Vector3(1.2f, 0, 0), 0.35f, 1f,
                Hex("e03131", 1f), Hex("e03131", 1f) * 0.3f);
            roll2.transform.localRotation = Quaternion.Euler(90, 0, 0);
            _cnRollerR = roll2.transform;
            Box(_cnMag, "Belt Top", new Vector3(-0.3f, 0.36f, 0), new Vector3(3f, 0.04f, 0.9f), Hex("343a40", 1f));
            Box(_cnMag, "Belt Bottom", new Vector3(-0.3f, -0.36f, 0), new Vector3(3f, 0.04f, 0.9f), Hex("343a40", 1f));
            Part3D(_cnMag, "Hopper", FunnelMesh, SolidMat, new Vector3(-1.6f, 0.9f, 0), new Vector3(0.8f, 0.7f, 0.8f), Hex("74c0fc", 1f));
            Box(_cnMag, "Magnetic Bin", new Vector3(1.15f, -1.3f, 0), new Vector3(0.7f, 0.6f, 0.8f), Hex("1c7ed6", 0.8f));
            Box(_cnMag, "Gangue Bin", new Vector3(2.4f, -1.3f, 0), new Vector3(0.8f, 0.6f, 0.8f), Hex("e6c98f", 0.8f));
            Tag3D(_cnMag, "চৌম্বক আকরিক", new Vector3(1.15f, -1.75f, -0.55f), Hex("a5d8ff", 1f), 1.6f, "Bin A");
            Tag3D(_cnMag, "অচৌম্বক মল", new Vector3(2.4f, -1.75f, -0.55f), Hex("ffe8cc", 1f), 1.6f, "Bin B");
            Tag3D(_cnMag, "চৌম্বক চাকা", new Vector3(1.2f, 0.65f, -0.55f), Hex("ffc9c9", 1f), 1.6f, "Roller Label");
            // 24 belt grains, alternating ore and sand, so 12 are ore.
            for (int i = 0; i < 24; i++)
            {
                _cnBeltG.Add(MakeGrain(_cnMag, "Belt Grain " + (i + 1), i % 2 == 0, 0.07f, Hex("343a40", 1f), Hex("e6c98f", 1f)));
            }
            // --- 3. hydrolytic table: a tilted deck, water, the heavy ore stopping in the groove ---
            _cnHyd = Node("Hydrolytic Table", _cnRoot, false).transform;
            var deck = Node("Table", _cnHyd, false).transform;
            deck.localPosition = new Vector3(-0.2f, -0.6f, 0);
            // The deck and its grooves tilt −12° about z together. The legs and the wash bin hang
            // from the untilted parent, which is why the left leg is longer (1.1) than the right
            // one (0.5).
            deck.localRotation = Quaternion.Euler(0, 0, -12);
            Box(deck, "Deck", Vector3.zero, new Vector3(3.6f, 0.1f, 1.2f), Hex("a0703c", 1f));
            for (int i = 0; i < 7; i++)
            {
                // Grooves are spaced 0.45 apart, from x −1.4 to 1.3 in the deck's tilted frame.
                Box(deck, "Groove " + (i + 1), new Vector3(-1.4f + i * 0.45f, 0.08f, 0),
                    new Vector3(0.05f, 0.06f, 1.1f), Hex("5c3d2e", 1f));
            }
            Box(_cnHyd, "Leg L", new Vector3(-1.8f, -1.05f, 0), new Vector3(0.1f, 1.1f, 0.1f), Hex("5c3d2e", 1f));
            Box(_cnHyd, "Leg R", new Vector3(1.4f, -1.4f, 0), new Vector3(0.1f, 0.5f, 0.1f), Hex("5c3d2e", 1f));
            Box(_cnHyd, "Wash Bin", new Vector3(2.3f, -1.4f, 0), new Vector3(0.8f, 0.5f, 1f), Hex("e6c98f", 0.8f));
            _cnWater = Cyl(_cnHyd, "Water Stream", new Vector3(-1.9f, 0.4f, 0), 0.05f, 0.9f, Hex("74c0fc", 0.75f)).transform;
            Tag3D(_cnHyd, "ভারী আকরিক খাঁজে", new Vector3(-0.4f, 0.1f, -0.7f), Hex("ffc9c9", 1f), 1.6f, "Hyd A");
            Tag3D(_cnHyd, "হালকা মল", new Vector3(2.3f, -1.85f, -0.6f), Hex("ffe8cc", 1f), 1.6f, "Hyd B");
            // 24 table grains with dark red ore, half of them ore.
            for (int i = 0; i < 24; i++)
            {
                _cnTableG.Add(MakeGrain(_cnHyd, "Table Grain " + (i + 1), i % 2 == 0, 0.065f, Hex("8f2d1f", 1f), Hex("e6c98f", 1f)));
            }
            _cnTitle = Label(_cnRoot, "", CLabel, 3.4f, "Name Label", false);
            _cnTitle.transform.localPosition = new Vector3(0, 2.1f, 0);
            // _result3D is a shared field that is overwritten here with this stage's result label.
            _result3D = ResultLabel(_cnRoot, 1.7f, 9f);
        }
        void BuildConcentrateControls(Transform content)
        {
            var pane = VBox(content, 10f, "Concentrate Panel");
            // Choosing a mode stores its index in _cnMode and restarts the stage, so switching
            // mode discards any oil, shake or run progress.
            _cnModes = PillFlow(pane, "Mode Buttons", 3, 1, 15f, i => { Done("k_mode"); _cnMode = i; ConcentrateRestart(); });
            // Exactly three pills are labelled, so KModes needs at least three entries.
            for (int i = 0; i < 3; i++) SetPillText(_cnModes[i], MineralContent.KModes[i]);
            var row = HBox(pane, 8f, TextAnchor.MiddleLeft, "Concentrate Actions");
            _cnOil = MakePill(row, "সাবান ও কেরোসিন দিন", 1, ConcentrateOil, 15f);
            _cnShake = MakePill(row, "ঝাঁকান", 0, ConcentrateShake, 16f);
            _cnRun = MakePill(pane, "চালু করুন", 0, ConcentrateRun, 16f);
            var box = Card(pane, "Purity", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            _cnPure = MakeMeter(box, "আকরিকের বিশুদ্ধতা", Hex("69db7c", 1f));
            NoteCard(pane, out _cnMsg);
            _cnAsk = MakeAsk(pane, "Concentrate Ask", MineralContent.KQuiz, null);
            Pause(pane);
            // The panel is registered under Part so it can be looked up alongside the info pane
            // below.
            _ctrlRoots[Part] = pane.gameObject;
        }
        void BuildConcentrateInfo(Transform content)
        {
            var pane = VBox(content, 12f, "Concentrate Info");
            // The intro text, the table (first-column flex 1.2), the point cards and the example
            // cards all come from MineralContent. The pane is registered under the same Part key
            // as the controls.
            InfoHeader(pane, "ধাতু নিষ্কাশনের ধাপ", MineralContent.PartTags[1], "আকরিক থেকে খনিজমল দূর করা");
            var intro = InfoBlock(pane, "Intro");
            InfoText(intro, "খনি থেকে তোলা আকরিকের সাথে বালি, মাটির মতো অপদ্রব্য বা <b>খনিজমল</b> মিশে থাকে। চূর্ণ আকরিক থেকে খনিজমল দূর করে বিশুদ্ধ আকরিক পাওয়ার পদ্ধতিকে <b>আকরিকের ঘনীকরণ</b> বলে। আকরিকের ধর্ম অনুযায়ী পদ্ধতি বেছে নিতে হয়।", 18, CInk, "Body");
            Table(pane, "Method Table", "কোন আকরিকে কোন পদ্ধতি", MineralContent.KHead, MineralContent.KRows, 1.2f);
            PointCards(pane, MineralContent.KPoints);
            ExampleCards(pane, MineralContent.KExamples);
            _panes[Part] = pane.gameObject;
        }
        /// <summary>
        /// Resets the quiz and returns to mode 0 before restarting the stage state.
        /// </summary>
        void ResetConcentrate() { AskReset(_cnAsk); _cnMode = 0; ConcentrateRestart(); }
        void ConcentrateRestart()
        {
            // _cnShakeT = −1 marks "not shaken yet". ConcentrateShake checks this before starting.
            _cnOiled = false; _cnRunning = false; _cnShakeT = -1f; _cnSep = 0f; _cnRunT = 0f;
            // Only the tube grains are reset: each gets a random position in x ±0.32, y
            // 0.06..0.35, z ±0.2 and zero velocity. Belt and table grains are left as they are.
            foreach (var g in _cnTubeG)
            {
                g.p = new Vector3(UnityEngine.Random.Range(-0.32f, 0.32f), UnityEngine.Random.Range(0.06f, 0.35f),
                    UnityEngine.Random.Range(-0.2f, 0.2f)); g.v = Vector3.zero;
            }
            Note(_cnMsg, "", 0);
            ConcentrateUI();
        }
        /// <summary>
        /// Works only in mode 0 and only once until the next restart. Shaking does not check this
        /// flag.
        /// </summary>
        void ConcentrateOil() { if (_cnMode != 0 || _cnOiled) return; Done("k_oil"); _cnOiled = true; Note(_cnMsg, "সাবান ও কয়েক ফোঁটা কেরোসিন দেওয়া হলো। এবার ঝাঁকান।", 0); ConcentrateUI(); }
        void ConcentrateShake()
        {
            // Shaking is allowed in mode 0 only and once per restart. Setting _cnShakeT to 0
            // starts its timer, and each tube grain gets a random velocity of up to 2.5 in any
            // direction.
            if (_cnMode != 0 || _cnShakeT >= 0f) return;
            Done("k_shake"); _cnShakeT = 0f;
            foreach (var g in _cnTubeG) g.v = UnityEngine.Random.insideUnitSphere * 2.5f;
            ConcentrateUI();
        }
        void ConcentrateRun()
        {
            // Run is ignored in mode 0. In the other modes each press flips _cnRunning, so it acts
            // as start/stop and records k_run every time.
            if (_cnMode == 0) return;
            Done("k_run"); _cnRunning = !_cnRunning;
            ConcentrateUI();
        }
    }
}
