/*
 * Builds three kinds of pieces for the mole lab: text tables made of styled rows, 3D bench props
 * (beakers, thermometers, burners, bench tops) from shared meshes and materials, and the
 * percent-composition lesson. The lesson has a 3D stage with eight copies of the current sample's
 * atom unit and a mass tower, a control panel, and an info pane. `_cpSample` selects the sample
 * through `CpCur`. `CompositionRestart` resets the stage, the user's multiplier and the win flag.
 * Each control handler calls `Done` with its own id, changes state and then calls `CompositionUI`
 * to refresh the panel. Changing the sample also rebuilds the atom units before the restart.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab
    {
        // =====================================================  Table helpers
        void GridRow(Transform parent, string[] cells, bool header, UnityAction click,
            out List<TextMeshProUGUI> list, out Image bg, float firstFlex = 1.6f)
        {
            // Sprite, colour and layout styling are applied only when `_fresh` is true, while the
            // click listener, the cell texts and the returned list are set up on every call.
            var row = UiRect(header ? "Header" : "Row", parent, true);
            var fresh = _fresh;
            bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                // Only clickable rows receive UI raycasts, so header and plain rows never take
                // pointer hits.
                bg.raycastTarget = click != null;
                var h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6);
                h.spacing = 4f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
            }
            if (click != null)
            {
                var btn = Get<Button>(row.gameObject);
                if (fresh)
                {
                    btn.targetGraphic = bg;
                    btn.navigation = new Navigation { mode = Navigation.Mode.None };
                    var cb = btn.colors;
                    // Tint components above 1, scaled by the 1.5 colour multiplier, brighten the
                    // row on hover instead of darkening it.
                    cb.highlightedColor = new Color(1.3f, 1.3f, 1.4f);
                    cb.colorMultiplier = 1.5f;
                    btn.colors = cb;
                }
                // Clearing the listeners first means repeated calls on the same row leave a single
                // click handler instead of stacking them.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(click);
            }
            list = new List<TextMeshProUGUI>();
            for (var i = 0; i < cells.Length; i++)
            {
                // Headers use 13pt muted bold text, the first column uses 15pt white bold, and
                // every other cell uses 14pt stage ink.
                var t = Txt(row, cells[i], header ? 13f : i == 0 ? 15f : 14f,
                    header ? CMuted : i == 0 ? Color.white : CStageInk,
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.Midline, "Cell");
                if (_fresh)
                {
                    t.lineSpacing = 0f;
                    // The first cell gets a flex weight of `firstFlex` (1.6 by default) against 1
                    // for the others, so the label column is the widest.
                    Flex(t.gameObject, i == 0 ? firstFlex : 1f);
                }
                list.Add(t);
            }
        }

        /// <summary>
        /// Returns the cell texts of each body row in order, so callers can rewrite values later;
        /// the header texts are discarded.
        /// </summary>
        List<List<TextMeshProUGUI>> Table(Transform parent, string objName, string title, string[] head, string[][] rows, float firstFlex = 1.6f)
        {
            var block = Block(parent, objName, title);
            GridRow(block, head, true, null, out _, out _, firstFlex);
            var cells = new List<List<TextMeshProUGUI>>();
            foreach (var r in rows)
            {
                GridRow(block, r, false, null, out var row, out _, firstFlex);
                cells.Add(row);
            }
            return cells;
        }

        /// <summary>
        /// An out-of-range `_cpSample` makes the array index throw.
        /// </summary>
        MoleContent.Sample CpCur => MoleContent.Samples[_cpSample];
        float CpMass => CpMassOf(CpCur);
        static float CpMassOf(MoleContent.Sample s)
        {
            var m = 0f;
            // Molar mass is the sum of atomic mass times count, e.g. `ar` {12,1,16} with `n`
            // {6,12,6} gives 72 + 12 + 96 = 180.
            for (var i = 0; i < s.el.Length; i++) m += s.ar[i] * s.n[i];
            return m;
        }

        // =====================================================  Bench hardware
        // One shared material per kind.
        Material SolidMat => Lit("bench_solid", Color.white, 0.55f, 0.05f);
        Material MetalMat => Lit("bench_metal", Color.white, 0.8f, 0.85f);
        Material GlassMat => Glass("bench_glass", CGlassTint, 0.95f, Color.black);
        Material LiquidMat => Glass("bench_liquid", CWater, 0.9f, Color.black);
        Material GlowMat => Unlit("bench_glow", Color.white, true, GlowTex, true);

        MeshRenderer Part3D(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Color c, Color emission = default)
        {
            // The scale is passed to `MeshObj` and is also set explicitly as the local scale right
            // after, together with the position.
            var r = MeshObj(parent, objName, mesh, mat, scale, false);
            r.transform.localPosition = pos;
            r.transform.localScale = scale;
            Tint(r, c, emission);
            return r;
        }

        MeshRenderer Box(Transform parent, string objName, Vector3 pos, Vector3 size, Color c, Color emission = default)
            => Part3D(parent, objName, BoxMesh, SolidMat, pos, size, c, emission);

        MeshRenderer Cyl(Transform parent, string objName, Vector3 pos, float radius, float height, Color c, Color emission = default)
            => Part3D(parent, objName, CylMesh, SolidMat, pos, new Vector3(radius * 2f, height, radius * 2f), c, emission);

        MeshRenderer Orb(Transform parent, string objName, Vector3 pos, float radius, Color c, Color emission = default)
            => Part3D(parent, objName, SphereMesh, SolidMat, pos, Vector3.one * radius * 2f, c, emission);

        /// <summary>A lathed beaker mesh, persisted and shared by every beaker.</summary>
        Mesh BeakerMesh => Persist("mesh_bench_beaker", () => Lathe("BenchBeaker", new[]
        {
            new Vector2(0.00f, 0.00f), new Vector2(0.46f, 0.00f), new Vector2(0.50f, 0.04f),
            new Vector2(0.50f, 1.00f), new Vector2(0.54f, 1.03f), new Vector2(0.55f, 1.05f),
        }, 64));

        /// <summary>A beaker: liquid + glass shell, filled to <paramref name="fill"/>.</summary>
        BeakerKit Beaker(Transform parent, string objName, Vector3 pos, float radius, float height, float fill)
        {
            var kit = new BeakerKit { radius = radius, height = height };
            kit.root = Node(objName, parent).transform;
            kit.root.localPosition = pos;
            // The liquid starts at the origin with unit scale; the `Level` call at the end runs
            // only once radius, height, liquid and glass are all assigned.
            kit.liquid = Part3D(kit.root, "Liquid", CylMesh, LiquidMat, Vector3.zero, Vector3.one, CWater);
            kit.glass = Part3D(kit.root, "Glass", BeakerMesh, GlassMat, Vector3.zero, new Vector3(radius * 2, height, radius * 2), CGlassTint);
            kit.Level(fill);
            return kit;
        }

        /// <summary>A thermometer: glass tube, bulb, mercury column, ticks and a readout label, set to <paramref name="min"/>.</summary>
        ThermoKit Thermometer(Transform parent, string objName, Vector3 pos, float length, float min, float max)
        {
            var kit = new ThermoKit { length = length, min = min, max = max };
            kit.root = Node(objName, parent).transform;
            kit.root.localPosition = pos;
            Part3D(kit.root, "Tube", CylMesh, GlassMat, new Vector3(0f, length * 0.5f, 0f),
                new Vector3(0.13f, length, 0.13f), Hex("E9F2FF", 0.30f));
            Orb(kit.root, "Bulb", Vector3.zero, 0.09f, Hex("E03131"), Hex("E03131") * 0.6f);
            kit.columnR = Part3D(kit.root, "Column", CylMesh, SolidMat, Vector3.zero, Vector3.one, Hex("E03131"), Hex("E03131") * 0.5f);
            kit.column = kit.columnR.transform;
            // Five ticks run from 8% to 98% of the tube length, e.g. a length of 2 puts them at
            // 0.16, 0.61, 1.06, 1.51 and 1.96.
            for (var i = 0; i <= 4; i++)
                Box(kit.root, "Tick " + i, new Vector3(0.09f, length * (0.08f + 0.90f * i / 4f), 0f),
                    new Vector3(0.08f, 0.012f, 0.01f), Hex("DBE4FF"));
            kit.label = Label(kit.root, "", Hex("FFD6E2"), 2.4f, "Temperature Label", false);
            // The readout floats 0.35 above the top of the tube.
            kit.label.transform.localPosition = new Vector3(0f, length + 0.35f, 0f);
            kit.Set(min);
            return kit;
        }

        // =====================================================  Burner
        /// <summary>The flame is an unlit cone plus a glow sprite, never a Light. Starts switched off.</summary>
        BurnerKit Burner(Transform parent, string objName, Vector3 pos)
        {
            var k = new BurnerKit();
            k.root = Node(objName, parent).transform;
            k.root.localPosition = pos;
            Cyl(k.root, "Base", new Vector3(0f, 0.06f, 0f), 0.42f, 0.12f, Hex("343A40"));
            Cyl(k.root, "Stem", new Vector3(0f, 0.42f, 0f), 0.1f, 0.62f, Hex("868E96"));
            // The flame has its own unlit material, keyed "bench_flame" with no texture, so its
            // tint can change per power level.
            k.flameR = Part3D(k.root, "Flame", ConeMesh, Unlit("bench_flame", Color.white, true, null, true), new Vector3(0f, 0.95f, 0f),
                new Vector3(0.22f, 0.50f, 0.22f), Hex("4DABF7", 0.8f));
            k.flame = k.flameR.transform;
            k.glow = Glow(k.root, Hex("FF922B", 0.8f), 1.4f, "Flame Glow", false);
            k.glow.localPosition = new Vector3(0f, 0.95f, 0f);
            // A power of 0 falls below the lit threshold, so the flame and glow start deactivated.
            SetBurner(k, 0f);
            return k;
        }
        void SetBurner(BurnerKit k, float power)
        {
            // The Unity bool check on `flame` also catches a flame object that has already been
            // destroyed.
            if (k == null || !k.flame) return;
            k.power = Mathf.Clamp01(power);
            // Any power at or below 0.01 counts as off, and nothing is rescaled or recoloured
            // while off.
            var lit = k.power > 0.01f;
            k.flame.gameObject.SetActive(lit);
            k.glow.gameObject.SetActive(lit);
            if (!lit) return;
            // The flicker: scale a few Sine overtones, bigger and blue-er as power rises.
            var flick = 1f + 0.08f * Mathf.Sin(Time.time * 23f) + 0.05f * Mathf.Sin(Time.time * 37f);
            // The base height runs from 0.25 at no power to 0.70 at full power, e.g. power 0.5
            // gives 0.475 × flick.
            var h = (0.25f + 0.45f * k.power) * flick;
            k.flame.localScale = new Vector3(0.18f + 0.08f * k.power, h, 0.18f + 0.08f * k.power);
            // The flame centre is raised by half its current height above 0.73, so a taller flame
            // extends upward.
            k.flame.localPosition = new Vector3(0f, 0.73f + h * 0.5f, 0f);
            // Colour goes from orange at power 0 to blue at full power.
            TintColor(k.flameR, Color.Lerp(Hex("FFA94D", 0.85f), Hex("4DABF7", 0.85f), k.power));
            // Glow size grows from 0.8 to 1.9 with power.
            k.glow.localScale = Vector3.one * (0.8f + 1.1f * k.power);
        }

        Mesh BottleMesh => Persist("mesh_bench_bottle", () => Lathe("BenchBottle", new[]
        {
            new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.05f), new Vector2(0.50f, 0.66f),
            new Vector2(0.42f, 0.78f), new Vector2(0.20f, 0.86f), new Vector2(0.18f, 0.97f), new Vector2(0.20f, 1f),
            new Vector2(0f, 1f),
        }, 48));
        Mesh FunnelMesh => Persist("mesh_bench_funnel", () => Lathe("BenchFunnel", new[]
        {
            new Vector2(0.07f, 0f), new Vector2(0.07f, 0.45f), new Vector2(0.50f, 1f), new Vector2(0.52f, 1.02f),
        }, 48));
        Mesh FlaskMesh => Persist("mesh_bench_flask", () => Lathe("BenchFlask", new[]
        {
            new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.06f), new Vector2(0.20f, 0.72f),
            new Vector2(0.17f, 0.78f), new Vector2(0.17f, 1f), new Vector2(0.20f, 1.02f),
        }, 48));

        // =====================================================  Layout helpers
        void BenchTop(Transform parent, Vector3 pos, Vector3 size)
        {
            Box(parent, "Bench Top", pos, size, Hex("2B3A67"));
            // The centre sits 0.04 below the top's lower face and 0.03 inside its −z face, so the
            // 0.08-tall, 0.06-deep strip hangs under the front edge.
            Box(parent, "Bench Edge", pos + new Vector3(0f, -size.y * 0.5f - 0.04f, -size.z / 2 + 0.03f),
                new Vector3(size.x, 0.08f, 0.06f), Hex("7FA6FF"), Hex("7FA6FF") * 0.3f);
        }

        static float Wave(float t, float speed, float amp, float phase = 0f) => amp * Mathf.Sin(t * speed + phase);
        /// <summary>
        /// Two-stage blend: t from 0 to 0.5 goes a→b and t from 0.5 to 1 goes b→c, e.g. t 0.75 is
        /// halfway between b and c.
        /// </summary>
        static Color Lerp3(Color a, Color b, Color c, float t) => t < 0.5f ? Color.Lerp(a, b, t * 2f) : Color.Lerp(b, c, (t - 0.5f) * 2f);

        // =====================================================  Composition part

        void ClearCompositionRefs()
        {
            // Only references are dropped and lists emptied here; no scene objects are destroyed.
            _cpRoot = _cpAtoms = _cpTower = null;
            _cpHalo = null;
            _cpUnits.Clear();
            _cpSeg.Clear();
            _cpSegL.Clear();
            _cpTitle = _cpFormula = null;
            _cpModes = _cpSamples = null;
            _cpText = _cpMsg = null;
            _cpStep = _cpCheck = null;
            _cpK = null;
            _cpStepRow = _cpKRow = null;
            _cpAsk = null;
        }

        void BuildCompositionStage()
        {
            _cpRoot = Node("Composition Model", _view, true).transform;
            BenchTop(_cpRoot, new Vector3(0f, -1.6f, 0f), new Vector3(7.4f, 0.16f, 2.2f));
            // Mass tower.
            _cpTower = Node("Mass Tower", _cpRoot).transform;
            // The tower stands at x = `BeamHalf`, on the bench whose top sits at −1.6 + 0.08.
            _cpTower.localPosition = new Vector3(BeamHalf, -1.52f, 0f);
            Cyl(_cpTower, "Tower Base", new Vector3(0f, 0.03f, 0f), 0.62f, 0.06f, Hex("495057"));
            for (var i = 0; i < 3; i++)   // one segment per element, up to three
            {
                _cpSeg.Add(Cyl(_cpTower, "Segment " + (i + 1), Vector3.zero, 0.42f, 1f, Color.white).transform);
                var l = Label(_cpTower, "", CInk, 2.2f, "Segment Label " + (i + 1), false);
                _cpSegL.Add(l);
            }
            // The caption sits above the segments at y 2.95 and is not stored in a field.
            Label(_cpTower, "ভরের অংশ", CMuted, 1.9f, "Tower Caption", false).transform.localPosition = new Vector3(0f, 2.95f, 0f);
            _cpHalo = Glow(_cpRoot, Hex("8CE99A", 0.55f), 2.2f, "Unit Halo", false);
            _cpFormula = Label(_cpRoot, "", Hex("FFE066"), 3f, "Formula Label", false);
            _cpFormula.transform.localPosition = new Vector3(-0.9f, -1.2f, -0.6f);
            _cpTitle = Label(_cpRoot, "", CLabel, 3.4f, "Name Label", false);
            _cpTitle.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            // The shared `_result3D` label is re-pointed to this stage's result label.
            _result3D = ResultLabel(_cpRoot, 1.85f, 9f);
            // This must come after `_cpRoot` is assigned, because `CpBuildUnits` returns early
            // without a root.
            CpBuildUnits();
        }

        List<string> CpUnitAtoms()
        {
            var s = CpCur;
            var list = new List<string>();
            for (var i = 0; i < s.el.Length; i++)
                for (var n = 0; n < s.n[i] / s.k; n++) list.Add(s.el[i]);
            return list;
        }

        void CpBuildUnits()
        {
            // The old atoms node is wiped first; if there is no root, the atoms field and the unit
            // list stay empty.
            Wipe(ref _cpAtoms);
            _cpUnits.Clear();
            if (!_cpRoot) return;
            _cpAtoms = Node("Atoms", _cpRoot).transform;
            _cpAtoms.localPosition = new Vector3(-0.9f, 0.25f, 0f);
            var atoms = CpUnitAtoms();
            // Eight identical units are built from the same atom list.
            for (var u = 0; u < 8; u++)
            {
                var unit = Node("Unit " + (u + 1), _cpAtoms).transform;
                // The grid uses ceil(√count) columns, e.g. 4 atoms give 2 columns and 5 atoms give
                // 3.
                var cols = Mathf.CeilToInt(Mathf.Sqrt(atoms.Count));
                for (var i = 0; i < atoms.Count; i++)
                {
                    var c = ElColor(atoms[i]);
                    // Hydrogen gets a radius of 0.13 and every other element 0.19.
                    var size = atoms[i] == "H" ? 0.13f : 0.19f;
                    var slot = Slot(i, atoms.Count, cols, 0.30f);
                    // Odd-indexed atoms are pushed 0.08 back in z so neighbouring spheres overlap
                    // less, and each glows faintly in its own colour.
                    Orb(unit, atoms[i] + " " + (i + 1), slot + new Vector3(0f, 0f, (i % 2) * 0.08f), size, c, c * 0.12f);
                }
                _cpUnits.Add(unit);
            }
        }

        void BuildCompositionControls(Transform content)
        {
            var f = VBox(content, 10f, "Composition Panel");
            // Switching mode keeps the current sample and only restarts the steps.
            _cpModes = PillFlow(f, "Mode Buttons", 3, 1, 15f, i =>
            {
                Done("s_mode");
                _cpMode = i; CompositionRestart();
            });
            for (var i = 0; i < 3; i++) SetPillText(_cpModes[i], MoleContent.SModes[i]);
            Section(f, "যৌগ বেছে নিন");
            _cpSamples = PillFlow(f, "Sample Buttons", MoleContent.Samples.Length, 1, 15f, i =>
            {
                Done("s_sample");
                // Switching the sample also rebuilds the atom units, because their atoms come from
                // the new sample.
                _cpSample = i; CpBuildUnits(); CompositionRestart();
            });
            for (var i = 0; i < MoleContent.Samples.Length; i++) SetPillText(_cpSamples[i], Formula(MoleContent.Samples[i].f));
            var card0 = Card(f, "Composition Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            _cpText = InfoText(card0, "", 16f, CInk, "Working");
            _cpStepRow = HBox(f, 8f, TextAnchor.MiddleLeft, "Step Row");
            _cpStep = MakePill(_cpStepRow, "পরের ধাপ", 0, () =>
            {
                Done("s_step");
                // The stage is capped at 3, so every press made while already at 3 shows the
                // empirical-formula flash again.
                _cpStage = Mathf.Min(3, _cpStage + 1);
                if (_cpStage == 3) ShowFlash("স্থূল সংকেত: " + Formula(CpCur.emp),
                    "পরমাণুর সরলতম পূর্ণসংখ্যার অনুপাত", 2.2f);
                CompositionUI();
            }, 16f);
            _cpKRow = VBox(f, 8f, "Multiplier Row");
            // Both stepper buttons go through `CpSetK`, which clamps the value to 1–8.
            _cpK = MakeStepper(_cpKRow, "গুণিতক n", () => CpSetK(_cpUserK - 1), () => CpSetK(_cpUserK + 1));
            _cpCheck = MakePill(_cpKRow, "মিলিয়ে দেখুন", 0, CpCheck, 16f);
            NoteCard(f, out _cpMsg);
            _cpAsk = MakeAsk(f, "Composition Ask", MoleContent.SQuiz);
            Pause(f);
            // The panel is registered under the current `Part` key.
            _ctrlRoots[Part] = f.gameObject;
        }

        void BuildCompositionInfo(Transform content)
        {
            var f = VBox(content, 12f, "Composition Info");
            InfoHeader(f, "শতকরা সংযুতি", MoleContent.PartTags[3], "ভরের অংশ থেকে সংকেত");
            var b = InfoBlock(f, "Intro");
            InfoText(b, "কোনো যৌগের মোলার ভরের কত শতাংশ কোন মৌল থেকে আসে তাকে <b>শতকরা সংযুতি</b> বলে। শতকরা সংযুতি থেকে পরমাণুর সরলতম অনুপাত, অর্থাৎ <b>স্থূল সংকেত</b>, আর মোলার ভর জানা থাকলে <b>আণবিক সংকেত</b> বের করা যায়।", 18f, CInk, "Body");
            var ex = Block(f, "Calculation", "উদাহরণ: গ্লুকোজ");
            // These glucose figures match `CpMassOf`: 72 + 12 + 96 = 180, and 180/30 = 6.
            InfoText(ex, "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>, M = ১৮০<br>C = ৭২/১৮০ = ৪০% · H = ১২/১৮০ = ৬.৭% · O = ৯৬/১৮০ = ৫৩.৩%<br>স্থূল সংকেত CH<sub>2</sub>O (ভর ৩০), n = ১৮০/৩০ = ৬", 16f, CStageInk, "Text");
            PointCards(f, MoleContent.SPoints);
            ExampleCards(f, MoleContent.SExamples);
            _panes[Part] = f.gameObject;
        }

        /// <summary>
        /// A reset returns to mode 0 and sample index 3, clears the quiz and rebuilds the units
        /// before restarting.
        /// </summary>
        void ResetComposition() { AskReset(_cpAsk); _cpMode = 0; _cpSample = 3; CpBuildUnits(); CompositionRestart(); }

        void CompositionRestart()
        {
            // Mode and sample are left unchanged; only progress, the user's multiplier, the win
            // flag and the message are reset.
            _cpStage = 0; _cpUserK = 1; _cpWin = false;
            Note(_cpMsg, "", 0);
            CompositionUI();
        }

        void CpSetK(int k)
        {
            Done("s_k");
            // Out-of-range steps stay clamped, e.g. stepping down from 1 asks for 0 and stays at
            // 1.
            _cpUserK = Mathf.Clamp(k, 1, 8);
            // Any change to the multiplier cancels a previous win and clears the message.
            _cpWin = false;
            Note(_cpMsg, "", 0);
            CompositionUI();
        }

        void CpCheck()
        {
            Done("s_check");
            var s = CpCur;
            // The answer counts only when the chosen multiplier equals the sample's own `k`.
            if (_cpUserK == s.k)
            {
                _cpWin = true;
                Note(_cpMsg, "<b>সঠিক!</b> (" + Formula(s.emp) + ")<sub>" + MoleContent.Bn(s.k) + "</sub> = <b>"
                    + Formula(s.f) + "</b>। সব সূচক একই সংখ্যা দিয়ে গুণ হয়েছে।", 1);
                ShowFlash("আণবিক সংকেত: " + Formula(s.f),
                    "n = " + MoleContent.Num(CpMass, 1) + " / " + MoleContent.Num(CpMass / s.k, 1) + " = " + MoleContent.Bn(s.k), 2.4f);
                Celebrate(new Vector3(-0.9f, 0.3f, 0f));
            }
            else
            {
                // The mass of the user's formula is the empirical mass times their multiplier,
                // e.g. glucose with n 2 gives 30 × 2 = 60 against 180.
                Note(_cpMsg, "মেলেনি। তোমার সংকেতের ভর " + MoleContent.Num(CpMass / s.k * _cpUserK, 1) + ", কিন্তু লাগবে "
                    + MoleContent.Num(CpMass, 1) + "। মোলার ভরকে স্থূল সংকেতের ভর দিয়ে ভাগ করুন।", 2);
            }
            // The UI refreshes after both right and wrong answers so the win state and message
            // show.
            CompositionUI();
        }

        /// <param name="k">multiplier for THIS display only; the stepper's own state is untouched.</param>
        string CpEmpWithK(int k)
        {
            var s = CpCur;
            var b = new System.Text.StringBuilder();
            for (var i = 0; i < s.el.Length; i++)
            {
                // Each count is scaled down to the empirical count and back up by `k`; a count of
                // 1 is written without a digit, so glucose gives "CH2O" for k 1 and "C2H4O2" for k
                // 2.
                var n = s.n[i] / s.k * k;
                b.Append(s.el[i]);
                if (n > 1) b.Append(n);
            }
            return b.ToString();
        }
    }
}
