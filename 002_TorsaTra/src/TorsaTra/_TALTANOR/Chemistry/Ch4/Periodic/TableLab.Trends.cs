/*
 * Builds and runs an interactive 3D periodic-trends model, along with shared helpers for tile and
 * flame animation, board geometry, element card text, cached sprites and the main UI canvas.
 * BuildPpStage lays out one cell per element in eight columns and seven period rows, each with
 * both a bar and a ball. PpApply turns the chosen property's values into per-cell target heights,
 * radii and colours, and UpdatePp eases the shown sizes toward those targets every frame. The
 * challenge flow in _ppQ drives _ppHide through PpSync, so the options of the current question are
 * drawn yellow with a fixed size until it is answered. PpRemoveElectron starts a short
 * electron-flight animation, which UpdatePp advances and ends after three seconds.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>
        /// Runs once per frame over the given tiles and skips any tile whose root is missing.
        /// Position follows home with a clamped lerp factor; at dt 0.016 that is about 0.11 of the
        /// remaining gap. Lift moves toward liftTo at 2.4 units per second, pop decays at 0.9 per
        /// second, and shake decays at 1 per second.
        /// </summary>
        void StepTiles(List<Tile> list, float dt)
        {
            if (list == null) return;
            foreach (var t in list)
            {
                if (t == null || !t.root) continue;
                t.at = Vector3.Lerp(t.at, t.home, Mathf.Clamp01(dt * 7f));
                t.lift = Mathf.MoveTowards(t.lift, t.liftTo, dt * 2.4f);
                float pop = 0;
                // sin(pop·π) is zero at both pop 1 and pop 0 and peaks at 0.55 when pop is 0.5, so
                // the pop hop starts and ends without a jump.
                if (t.pop > 0) { t.pop = Mathf.Max(0, t.pop - dt * 0.9f); pop = Mathf.Sin(t.pop * Mathf.PI) * 0.55f; }
                float shake = 0;
                // The amplitude shrinks with the remaining shake, so shake 0.5 swings at most 0.08
                // to either side while oscillating at 60 radians per second.
                if (t.shake > 0) { t.shake = Mathf.Max(0, t.shake - dt); shake = Mathf.Sin(t.shake * 60f) * 0.16f * t.shake; }
                t.root.localPosition = t.at + new Vector3(shake, 0, -(t.lift + pop));
                // As pop falls from 1 to 0 the tile turns through a full 360° about Y, so snapping
                // back to identity when pop reaches 0 shows no visible jump.
                t.root.localRotation = t.pop > 0 ? Quaternion.Euler(0, (1 - t.pop) * 360f, 0) : Quaternion.identity;
            }
        }
        /// <summary>
        /// Null tiles give null entries, so each index in the result matches the same index in the
        /// input list.
        /// </summary>
        static List<Transform> Roots(List<Tile> list) { var o = new List<Transform>(); foreach (var t in list) o.Add(t != null ? t.root : null); return o; }

        /// <summary>
        /// Draws a slate board at c, pushed 0.2 back, and frames it with four aluminium bars set
        /// 0.05 outside each edge and 0.2 longer so the corners overlap. Each leg is 1.4 tall and
        /// centred 0.75 below the bottom edge, so it runs from 0.05 to 1.45 below it. The foot sits
        /// at the leg's lower end and the shadow sits 0.05 lower still.
        /// </summary>
        void TableBoard(Transform R, Vector3 c, float w, float h)
        {
            Box(R, "Board", Slate, c + new Vector3(0, 0, 0.2f), new Vector3(w, h, 0.18f));
            Box(R, "Frame Top", Alu, c + new Vector3(0, h * 0.5f + 0.05f, 0.18f), new Vector3(w + 0.2f, 0.12f, 0.26f));
            Box(R, "Frame Bottom", Alu, c + new Vector3(0, -h * 0.5f - 0.05f, 0.18f), new Vector3(w + 0.2f, 0.12f, 0.26f));
            Box(R, "Frame Left", Alu, c + new Vector3(-w * 0.5f - 0.05f, 0, 0.18f), new Vector3(0.12f, h + 0.2f, 0.26f));
            Box(R, "Frame Right", Alu, c + new Vector3(w * 0.5f + 0.05f, 0, 0.18f), new Vector3(0.12f, h + 0.2f, 0.26f));
            // One leg and foot is placed on each side, at ±36% of the board width from the centre.
            foreach (float sx in new[] { -1, 1 })
            {
                float x = c.x + sx * w * 0.36f;
                Box(R, "Leg", Alu, new Vector3(x, c.y - h * 0.5f - 0.75f, c.z + 0.2f), new Vector3(0.12f, 1.4f, 0.12f));
                Box(R, "Foot", Rubber, new Vector3(x, c.y - h * 0.5f - 1.45f, c.z + 0.2f), new Vector3(0.22f, 0.08f, 1.6f));
            }
            ShadowBlob(R, new Vector3(c.x, c.y - h * 0.5f - 1.5f, c.z + 0.2f), w * 0.9f, 2f);
        }

        TextMeshPro AxisLabel(Transform R, string s, Color c, float size, Vector3 at)
        {
            var t = Flat(Label(R, s, c, size, "Axis Label", false));
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = at;
            return t;
        }

        /// <summary>
        /// Takes a 1-based atomic number, and every content array is read at z − 1. State code 2 is
        /// shown as gas, 1 as liquid and anything else as solid. Block must return 0 to 3 because
        /// it indexes the four letters s, p, d and f.
        /// </summary>
        static string ElementCard(int z)
        {
            TableContent.Pos(z, out int period, out int group, out _, out _);
            string phase = TableContent.State(z) == 2 ? "গ্যাস" : TableContent.State(z) == 1 ? "তরল" : "কঠিন";
            char blk = "spdf"[TableContent.Block(z)];
            return $"<size=130%><b>{TableContent.Sym[z - 1]}</b></size>  <b>{TableContent.Name[z - 1]}</b>\nপারমাণবিক সংখ্যা <b>{TableContent.Bn(z)}</b> · ভর <b>{TableContent.B1(TableContent.Mass[z - 1])}</b>\nপর্যায় <b>{TableContent.Bn(period)}</b> · গ্রুপ <b>{TableContent.Bn(group)}</b> · {blk}-ব্লক\n<color=#{TableContent.CatHex[TableContent.Cat(z)]}>{TableContent.CatName[TableContent.Cat(z)]}</color> · সাধারণ তাপমাত্রায় {phase}";
        }

        /// <summary>
        /// f.on moves toward f.target at 3 per second. The product of two sines stays within ±1, so
        /// the flicker factor stays between 0.64 and 1.0. Alpha, width and height all grow with the
        /// flickered value. The flame object is deactivated once on falls to 0.01 or below, and it
        /// becomes visible again as soon as target pulls on back up.
        /// </summary>
        void StepTintFlame(Flame f, float dt, float t, Color outer, Color core)
        {
            if (f == null || !f.root) return;
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            float on = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
            TintColor(f.ro, new Color(outer.r, outer.g, outer.b, outer.a * on * glowStrength));
            TintColor(f.rc, new Color(core.r, core.g, core.b, core.a * on * glowStrength));
            f.outer.localScale = new Vector3(f.size * (0.55f + 0.35f * on), f.size * (0.8f + 0.5f * on), 1);
            f.core.localScale = Vector3.one * (f.size * 0.45f * (0.6f + 0.4f * on));
            f.outer.localPosition = new Vector3(0, f.size * 0.3f, 0);
            f.core.localPosition = new Vector3(0, f.size * 0.08f, 0);
            f.root.gameObject.SetActive(f.on > 0.01f);
        }

        // Jar: open-neck lathe profile, round rim, flat base
        Mesh JarMesh(float r, float h) => Persist("mesh_jar_" + Mathf.RoundToInt(r * 100) + "_" + Mathf.RoundToInt(h * 100), () => Lathe("Jar", new[]
        {
            new Vector2(0, 0), new Vector2(r - 0.04f, 0), new Vector2(r, 0.04f), new Vector2(r, h),
            new Vector2(r + 0.03f, h + 0.02f), new Vector2(r - 0.03f, h + 0.02f), new Vector2(r - 0.03f, 0.05f), new Vector2(0, 0.05f)
        }, 48));

        /// <summary>
        /// Only drops the stored cell list and UI references; it does not destroy the scene objects
        /// they point to.
        /// </summary>
        void ClearPpRefs()
        {
            _ppCells.Clear(); _ppPills = null; _ppAsk = null; _ppIon = _ppArrow = null;
            _ppQ = null; _ppHide = null;
        }

        // -------------------------------------------------------- stage

        static int PpZAt(int p, int g)
        {
            // Does a linear search over atomic numbers 1 to 88, skipping f-block elements, and
            // returns the first element at period p and group g. It returns 0 when no element
            // matches, and BuildPpStage leaves that slot empty.
            for (int z = 1; z <= 88; z++)
            {
                if (TableContent.FBlock(z)) continue;
                TableContent.Pos(z, out int per, out int grp, out _, out _);
                if (per == p && grp == g) return z;
            }
            return 0;
        }

        /// <summary>
        /// Column i is centred on 3.5 with 1.18 spacing, so x runs from −4.13 to 4.13. Period p=1
        /// lands at depth 3.36 and p=7 at −3.36, while p=0, used for the group labels, lands one
        /// row past period 1 at 4.48.
        /// </summary>
        static Vector3 PpAt(int i, int p) => new Vector3((i - 3.5f) * 1.18f, 0, (4 - p) * 1.12f);

        void BuildPpStage()
        {
            _ppRoot = Node("Trends Model", _view).transform;
            _ppRoot.localPosition = PpOff;
            _ppRoot.localRotation = Quaternion.Euler(-28, 0, 0);
            var R = _ppRoot;
            Box(R, "Base Plate", Slate, new Vector3(0, -0.09f, 0.2f), new Vector3(10.6f, 0.16f, 8.6f));
            Box(R, "Base Rim", Alu, new Vector3(0, -0.2f, 0.2f), new Vector3(10.8f, 0.08f, 8.8f));
            var pad = Lit("trend_grid", Hex("343a40"), 0.2f, 0, Color.black);
            // Column i shows the group PpGroups[i], and period rows run from 1 to 7.
            for (int i = 0; i < 8; i++) for (int p = 1; p <= 7; p++)
                {
                    int z = PpZAt(p, PpGroups[i]);
                    if (z == 0) continue;
                    Vector3 at = PpAt(i, p);
                    Box(R, "Pad", pad, at + new Vector3(0, 0.005f, 0), new Vector3(0.96f, 0.02f, 0.92f));
                    var c = new PpCell { z = z, at = at };
                    var m = Lit("trend_cell", Color.white, 0.35f, 0.05f, Color.black);
                    // The bar and the ball both use the same material m, so one tint call per
                    // object keeps the two views the same colour.
                    c.barR = Solid(R, "Bar " + TableContent.Sym[z - 1], BoxMesh, m, at, new Vector3(0.78f, 0.3f, 0.78f));
                    c.bar = c.barR.transform;
                    c.ballR = Ball(R, "Ball " + TableContent.Sym[z - 1], 0.5f, () => m, false);
                    var bm0 = c.ballR.GetComponent<MeshFilter>();
                    // If the ball has a mesh filter, its mesh is swapped for the shared atom mesh.
                    if (bm0) bm0.sharedMesh = AtomMesh;
                    c.ball = c.ballR.transform;
                    c.label = Label(R, TableContent.Sym[z - 1], Color.white, 3.4f, "Symbol " + TableContent.Sym[z - 1], false);
                    c.label.fontStyle = FontStyles.Bold;
                    _ppCells.Add(c);
                }
            string[] gl = { "গ্রুপ ১", "২", "১৩", "১৪", "১৫", "১৬", "১৭", "১৮" };
            for (int i = 0; i < 8; i++) Label(R, gl[i], Hex("74c0fc"), 3, "Group Label", false).transform.localPosition = PpAt(i, 0) + new Vector3(0, 0.2f, -0.35f);
            for (int p = 1; p <= 7; p++) Label(R, "পর্যায় " + TableContent.Bn(p), Hex("ff8787"), 3, "Period Label", false).transform.localPosition = new Vector3(-5.9f, 0.15f, (4 - p) * 1.12f);

            _ppArrows = Node("Trend Arrows", R).transform;
            var yellow = Lit("arrow_yellow", Hex("ffd43b"), 0.3f, 0, Hex("ffd43b") * 0.25f);
            var orange = Lit("arrow_orange", Hex("ff922b"), 0.3f, 0, Hex("ff922b") * 0.25f);
            // The yellow row arrow lies in front of period 7's row at depth −4.75, with its head
            // at +x. The orange column arrow sits to the right of the grid at x 5.6, with its head
            // at depth −3.7, the period-7 end.
            Cyl(_ppArrows, "Row Shaft", yellow, new Vector3(0, 0.06f, -4.75f), new Vector3(0.09f, 9f, 0.09f), Quaternion.Euler(0, 0, -90));
            Solid(_ppArrows, "Row Head", ConeMesh, yellow, new Vector3(4.75f, 0.06f, -4.75f), new Vector3(0.35f, 0.5f, 0.35f), Quaternion.Euler(0, 0, -90));
            Cyl(_ppArrows, "Column Shaft", orange, new Vector3(5.6f, 0.06f, 0.2f), new Vector3(0.09f, 7.6f, 0.09f), Quaternion.Euler(-90, 0, 0));
            Solid(_ppArrows, "Column Head", ConeMesh, orange, new Vector3(5.6f, 0.06f, -3.7f), new Vector3(0.35f, 0.5f, 0.35f), Quaternion.Euler(-90, 0, 0));
            _ppRowTag = Label(_ppArrows, "", Hex("ffe066"), 3.4f, "Row Tag", false);
            _ppRowTag.transform.localPosition = new Vector3(0, 0.7f, -5.2f);
            _ppColTag = Label(_ppArrows, "", Hex("ffc078"), 3.4f, "Column Tag", false);
            _ppColTag.transform.localPosition = new Vector3(6.4f, 1.2f, 0.4f);
            // The electron ball and ion tag start hidden and are shown only by PpRemoveElectron.
            _ppE = Ball(R, "Removed Electron", 0.14f, () => Lit("pp_electron", Hex("ffe066"), 0.6f, 0, Hex("ffd43b") * 1.2f), false).transform;
            _ppE.gameObject.SetActive(false);
            _ppIonTag = Label(R, "", Hex("ffe066"), 3.4f, "Ion Tag", false);
            _ppIonTag.gameObject.SetActive(false);
            Realize(R);
        }

        void PpClick(Vector2 pos)
        {
            var items = new List<Transform>();
            // Picking tests balls for property 0 and bars otherwise, matching what PpApply shows,
            // and the returned index lines up with _ppCells.
            foreach (var c in _ppCells) items.Add(_ppProp == 0 ? c.ball : c.bar);
            int i = Pick(pos, items);
            if (i < 0) return;
            _ppSel = _ppCells[i].z;
            // The cell's local point is rotated by the stage's tilt and offset by PpOff so the
            // burst appears above the cell in the view.
            Burst(PpOff + _ppRoot.localRotation * (_ppCells[i].at + Vector3.up * 0.6f), Color.white, 8, 0.8f, 0.08f, 0.3f);
            PpApply();
            PpUI();
        }

        float PpValue(int z) => TableContent.Trend(_ppProp, z);

        /// <summary>
        /// Sets targets only, and UpdatePp does the easing. Bar height is the value's share of
        /// TrendMax times 3.4, with a minimum of 0.08; for example, half the maximum gives 1.7. A
        /// negative value means no data and gives a stub of 0.06. Ball radius is the value over 270
        /// times PxTilt, and a missing value is treated as 40.
        /// </summary>
        void PpApply()
        {
            foreach (var c in _ppCells)
            {
                float v0 = PpValue(c.z);
                // While a challenge hides values, its option elements are "hidden" and draw yellow
                // at a fixed size, and every other cell is dimmed 82% toward dark grey.
                bool hidden = _ppHide != null && System.Array.IndexOf(_ppHide, c.z) >= 0;
                bool dim = _ppHide != null && !hidden;
                c.th = hidden ? 0.35f : v0 < 0 ? 0.06f : Mathf.Max(0.08f, v0 / TableContent.TrendMax[_ppProp] * 3.4f);
                c.tr = hidden ? 0.3f : (v0 > 0 ? v0 : 40) / 270f * PxTilt;
                var col = hidden ? Hex("ffe066") : CatColor(c.z);
                if (dim) col = Color.Lerp(col, Hex("2b2f36"), 0.82f);
                TintColor(c.barR, col);
                TintColor(c.ballR, col);
                c.bar.gameObject.SetActive(_ppProp != 0);
                c.ball.gameObject.SetActive(_ppProp == 0);
                c.label.color = dim ? Hex("5c636e") : Color.white;
            }
            SetLabel(_ppRowTag, TableContent.TrendRow[_ppProp], Hex("ffe066"));
            SetLabel(_ppColTag, TableContent.TrendCol[_ppProp], Hex("ffc078"));
            if (_ppArrows) _ppArrows.gameObject.SetActive(_ppArrowsOn);
            // The caption names the property and unit, states what the size encodes, and adds a
            // guessing prompt while a hide set is active.
            SetText(_ppCap, $"<b>{TableContent.TrendName[_ppProp]}</b> {TableContent.TrendUnit[_ppProp]} · " + (_ppProp == 0 ? "বলের আকার = পরমাণুর আকার" : "স্তম্ভের উচ্চতা = মান") + (_ppHide != null ? "\n<color=#FFE066>হলুদ মৌলগুলোর মান লুকানো: আগে অনুমান করুন</color>" : ""));
            MarkChoice(_ppPills, _ppProp);
            PpInfo();
        }

        void PpInfo()
        {
            if (_ppSel == 0) { SetText(_ppInfo, "যেকোনো মৌলে চাপ দিন, তার মান দেখাবে।"); return; }
            int z = _ppSel; float v = PpValue(z);
            string val;
            // Property 4 is shown as a band from electronegativity: below 1.2, below 1.9, below
            // 2.2, or higher. For example, 2.0 falls in the third band, and a negative entry shows
            // a dash.
            if (_ppProp == 4)
            {
                float en = TableContent.Negativity[z - 1];
                val = en < 0 ? "–" : en < 1.2f ? "খুব বেশি ধাতব" : en < 1.9f ? "ধাতব" : en < 2.2f ? "অপধাতু ধরনের" : "অধাতু ধরনের";
            }
            else val = v < 0 ? "নির্ভরযোগ্য মান নেই (নিষ্ক্রিয় গ্যাস)" : (_ppProp == 3 ? TableContent.B2(v) : TableContent.Bn(Mathf.RoundToInt(v))) + " " + TableContent.TrendUnit[_ppProp];
            // sh[^1] is the outermost shell's electron count, and sh.Length is the number of
            // shells.
            int[] sh = TableContent.Shells(z);
            SetText(_ppInfo, $"<size=130%><b>{TableContent.Sym[z - 1]}</b></size>  {TableContent.Name[z - 1]}" +
                $"\n<b>{TableContent.TrendName[_ppProp]}:</b> {val}" +
                $"\nপর্যায় {TableContent.Bn(TableContent.Period(z))} · গ্রুপ {TableContent.Bn(TableContent.Group(z))}" +
                $"\nশক্তিস্তর {TableContent.Bn(sh.Length)}টি · বাইরের স্তরে {TableContent.Bn(sh[^1])}টি ইলেকট্রন");
        }

        /// <summary>
        /// Picking a property by hand clears any challenge hide set before redrawing.
        /// </summary>
        void PpChoose(int k) { _ppProp = k; _ppHide = null; PpApply(); PpUI(); }

        /// <summary>
        /// Needs a selected element with a positive ionisation energy. The electron starts at the
        /// cell's current animated top, which is the ball diameter or the bar height. Setting
        /// _ppIonT to 0 starts the flight that UpdatePp moves along.
        /// </summary>
        void PpRemoveElectron()
        {
            if (_ppSel == 0) { ShowResult("আগে একটা মৌলে চাপ দিন।", 2); return; }
            float ie = TableContent.Ionize[_ppSel - 1];
            if (ie <= 0) { ShowResult("এই মৌলের মান নেই।", 2); return; }
            var c = _ppCells.Find(q => q.z == _ppSel);
            _ppIonA = c.at + Vector3.up * (_ppProp == 0 ? c.r * 2 : c.h);
            _ppIonT = 0;
            _ppE.gameObject.SetActive(true);
            _ppIonTag.gameObject.SetActive(true);
            SetLabel(_ppIonTag, TableContent.Sym[_ppSel - 1] + " → " + TableContent.Sym[_ppSel - 1] + "<sup>+</sup> + e<sup>−</sup>  (" + TableContent.Bn(Mathf.RoundToInt(ie)) + " kJ/mol)", Hex("ffe066"));
            _ppIonTag.transform.localPosition = _ppIonA + new Vector3(0, 1.3f, 0);
            string msg = TableContent.Name[_ppSel - 1] + " থেকে ১টি ইলেকট্রন সরাতে লাগে <b>" + TableContent.Bn(Mathf.RoundToInt(ie)) + " kJ/mol</b> (চিত্র ৪.০২)। ";
            // Below 600 kJ/mol is called low and above 1200 kJ/mol high; anything between is
            // called medium.
            msg += ie < 600 ? "কম শক্তি: সহজেই ধনাত্মক আয়ন হয়, তাই বেশি ধাতব।" : ie > 1200 ? "অনেক শক্তি: ইলেকট্রন ছাড়তে চায় না।" : "মাঝারি শক্তি।";
            Note(_ppMsg, msg, 1);
        }

        /// <summary>
        /// While a challenge is open, the view is forced to that challenge's property and its
        /// options stay hidden until rev is set. Once the flow is over, the hide set is cleared.
        /// </summary>
        void PpSync()
        {
            if (_ppQ == null) return;
            if (_ppQ.Over) { _ppHide = null; PpApply(); return; }
            var ch = PpChallenges[_ppQ.i];
            _ppProp = ch.prop; _ppHide = _ppQ.rev ? null : ch.z;
            PpApply();
        }

        /// <summary>
        /// PpSync runs PpApply and sets new targets, and the loop right after copies them into h
        /// and r. The model therefore opens at its final sizes without animating from stale values.
        /// _ppIonT set to −1 means no electron flight is running.
        /// </summary>
        void ResetPp()
        {
            _ppSel = 0; _ppArrowsOn = true; _ppIonT = -1;
            if (_ppE) _ppE.gameObject.SetActive(false);
            if (_ppIonTag) _ppIonTag.gameObject.SetActive(false);
            QRestart(_ppQ);
            PpSync();
            foreach (var c in _ppCells) { c.h = c.th; c.r = c.tr; }
            Note(_ppMsg, "ওপরের চ্যালেঞ্জের উত্তর আগে অনুমান করুন। যেকোনো মৌলে চাপ দিলে তার মান দেখাবে।");
            SetExtents(6.6f, 4.4f); SetTitle(PartLabels[3], Color.white); PpUI();
        }

        void UpdatePp(float dt)
        {
            if (!_ppRoot) return;
            QTick(_ppQ, dt);
            foreach (var c in _ppCells)
            {
                // Each frame the shown value closes min(1, dt·4) of its remaining gap to the
                // target, which is 8% per frame at dt 0.02.
                c.h += (c.th - c.h) * Mathf.Min(1, dt * 4);
                c.r += (c.tr - c.r) * Mathf.Min(1, dt * 4);
                // The bar is scaled in Y and raised by half its height so its base stays on the
                // pad, and the ball is raised by its radius for the same reason.
                if (_ppProp != 0) { c.bar.localScale = new Vector3(0.78f, c.h, 0.78f); c.bar.localPosition = c.at + new Vector3(0, c.h * 0.5f, 0); }
                else { c.ball.localScale = Vector3.one * (c.r * 2f); c.ball.localPosition = c.at + new Vector3(0, c.r, 0); }
                float top = _ppProp == 0 ? c.r * 2f : c.h;
                c.label.transform.localPosition = c.at + new Vector3(0, top + 0.35f, 0);
                // The selected cell pulses between 0% and 50% toward white. This overrides
                // PpApply's tint every frame.
                if (c.z == _ppSel) TintColor(_ppProp == 0 ? c.ballR : c.barR, Color.Lerp(CatColor(c.z), Color.white, 0.25f + 0.25f * Mathf.Sin(_clock * 6f)));
            }
            if (_ppIonT >= 0)
            {
                _ppIonT += dt;
                // The electron rises 1.6 and moves back 0.6 per second, and after 3 seconds both
                // it and its tag are hidden.
                _ppE.localPosition = _ppIonA + new Vector3(0, _ppIonT * 1.6f, -_ppIonT * 0.6f);
                if (_ppIonT > 3) { _ppIonT = -1; _ppE.gameObject.SetActive(false); _ppIonTag.gameObject.SetActive(false); }
            }
        }

        void PpUI()
        {
            ButtonState(_ppArrow, _ppArrowsOn, false);
            SetPillText(_ppArrow, _ppArrowsOn ? "প্রবণতার তীর: চালু" : "প্রবণতার তীর: বন্ধ");
            ShowActions(_ppIon, _ppArrow);
            // While a challenge is running, its own guide is shown. Otherwise the guide is at step
            // 1 with nothing selected and step 2 after a pick, which also points at the electron
            // button.
            if (_ppQ != null && !_ppQ.Over) QGuide(_ppQ);
            else
            {
                Guide(new[] { "ধর্ম বেছে নিন", "একটি মৌলে চাপ দিন", "ইলেকট্রন সরিয়ে দেখুন" }, _ppSel == 0 ? 1 : 2);
                PointAll(_ppSel == 0 ? null : new[] { _ppIon });
            }
            UpdateBadge();
        }

        string PpBadge() => TableContent.TrendName[_ppProp] + (_ppSel > 0 ? " · " + TableContent.Sym[_ppSel - 1] : "");

        void BuildPpControls(Transform content)
        {
            var p = VBox(content, 10f, "Trends Panel");
            _ppPills = Choices(p, "কোন ধর্ম দেখবেন", TableContent.TrendName, 15, PpChoose, out _);
            _ppAsk = MakeAsk(p, "Trends Ask", 7, k => QPick(_ppQ, k));
            NoteCard(p, out _ppMsg);
            Pause(p);
            _ppIon = ActionButton("বাছাই করা পরমাণু থেকে ইলেকট্রন সরান", PpRemoveElectron);
            // The toggle flips the arrows' visibility at once and refreshes the button label and
            // state through PpUI.
            _ppArrow = ActionButton("প্রবণতার তীর: চালু", () => { _ppArrowsOn = !_ppArrowsOn; if (_ppArrows) _ppArrows.gameObject.SetActive(_ppArrowsOn); PpUI(); });
            // Slot 3 holds this part's controls, matching PartLabels[3] and _panes[3].
            _ctrlRoots[3] = p.gameObject;
        }

        void BuildPpInfo(Transform content)
        {
            var p = VBox(content, 12f, "Trends Info");
            InfoHeader(p, "৪.৬ · Periodic properties", TableContent.PartTags[3], "বাম থেকে ডানে, ওপর থেকে নিচে: কী বাড়ে, কী কমে?");
            var cb = InfoBlock(p, "Caption"); _ppCap = InfoText(cb, "", 16, CInk, "Caption");
            var infoBlk = Block(p, "Selected", "বাছাই করা মৌল"); _ppInfo = InfoText(infoBlk, "", 16, CInk, "Info");
            var expBlk = Block(p, "Why", "কেন এমন হয়?");
            InfoText(expBlk, "<b>বাম থেকে ডানে:</b> স্তরের সংখ্যা একই, কিন্তু প্রোটন বাড়ে, তাই নিউক্লিয়াস ইলেকট্রনকে বেশি জোরে টানে: আকার ছোট হয়, ইলেকট্রন সরানো কঠিন হয়।\n<b>ওপর থেকে নিচে:</b> প্রতিবার নতুন একটা শক্তিস্তর যোগ হয়: আকার বড় হয়, বাইরের ইলেকট্রন সহজে ছাড়ে, ধাতব ধর্ম বাড়ে।", 15, CInk, "Body");
            Memo(p);
            // Each challenge becomes a question whose options are the symbols of ch.z. The correct
            // index is where ch.ans sits in ch.z, and IndexOf returns −1 if it is absent. After an
            // answer, the answer element is selected and PpSync shows the revealed values.
            var qs = new Qs[PpChallenges.Length];
            for (int i = 0; i < qs.Length; i++)
            {
                var ch = PpChallenges[i]; var opt = new string[ch.z.Length];
                for (int j = 0; j < opt.Length; j++) opt[j] = TableContent.Sym[ch.z[j] - 1];
                int ans = ch.ans;
                qs[i] = new Qs { q = ch.q, o = opt, c = System.Array.IndexOf(ch.z, ch.ans), ex = ch.ex, how = "উত্তর দিলেই হলুদ মৌলগুলোর মান দেখাবে।", after = () => { _ppSel = ans; PpSync(); } };
            }
            // When the whole flow is finished, PpSync clears the hide set and PpUI returns to the
            // free-exploration guide.
            _ppQ = NewFlow(_ppAsk, _ppMsg, "আটটি চ্যালেঞ্জই শেষ! যেকোনো মৌলে চাপ দিয়ে মান দেখুন।", () => { PpSync(); PpUI(); }, qs);
            _panes[3] = p.gameObject;
        }
        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34);
        Sprite Bevel => PersistSprite("sprite_bevel", BevelTexture, 34);
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0);
        /// <summary>
        /// The cache key is mult·100 rounded, so multipliers within 0.005 of each other share one
        /// sprite. The border width is 1.5·mult, capped at 12.
        /// </summary>
        Sprite StrokeSprite(float mult) { int b = Mathf.RoundToInt(mult * 100f); return PersistSprite("sprite_stroke_" + b, () => RoundTexture(32, Mathf.Min(12, 1.5f * mult)), 34); }
        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id, () => Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0);

        void BuildUI()
        {
            _uiRoot = UiRect(UiName, transform, true);
            var R = _uiRoot;
            bool fresh = _fresh;
            var canvas = Get<Canvas>(R.gameObject); var scaler = Get<CanvasScaler>(R.gameObject); Get<GraphicRaycaster>(R.gameObject);
            // Canvas mode and scaling are set only when _fresh is true; otherwise an existing
            // canvas keeps its settings. Scaling is from a 1920×1080 reference, weighted evenly
            // between width and height.
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080); scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight; scaler.matchWidthOrHeight = 0.5f;
            }
            var safe = UiRect("Safe Area", R, true);
            if (fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area sits between the side panels, inset on each side by that panel's
            // width plus the gap.
            if (fresh) Stretch(_mid, leftPanelWidth + panelGap, 0, rightPanelWidth + panelGap, 0);

            BuildOverlay();
            BuildInput(safe);
            BuildSide(safe);
        }
    }
}
