/*
 * Builds and drives part of the fossil fuels lab. It measures the rendered model so the view can
 * be framed around it, and builds multi-question quiz cards whose state lives in an Ask object. It
 * lays out fact tables from rows of text, assembles 3D bench props from shared materials and
 * lathed meshes, and constructs the fractional distillation column. MakeAsk registers each Ask in
 * _asks, and AskShow, AskPick and AskNext then move it between asking, revealing and advancing.
 * BuildDistillStage appends to the _fd lists without clearing them, so ClearDistillRefs has to run
 * before a second build or the lists keep stale entries. Several builders apply styling only while
 * _fresh is true and otherwise leave existing components as found.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    /// <summary>
    /// Fossil fuels lab: model measuring, quiz cards, tables, 3D bench parts
    /// and the distillation stage.
    /// </summary>
    public partial class FossilLab
    {
        // ------------------------------------------------------------- model bounds

        // The model's bounding box in the view's local space.
        private bool MeasureModel(out Vector3 centre, out Vector2 half)
        {
            // Outputs are zeroed first so a false return still leaves defined values. lo and hi
            // start at the float extremes so the first corner replaces them, and only their x and
            // y feed the result.
            centre = Vector3.zero;
            half = Vector2.zero;
            Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, 0f);
            Vector3 hi = new Vector3(float.MinValue, float.MinValue, 0f);
            bool any = false;
            // One reusable buffer holds the eight box corners of whichever renderer is being
            // measured, instead of a new array per renderer.
            Vector3[] corner = new Vector3[8];

            // Passing false excludes inactive children, and disabled renderers are skipped inside
            // the loop.
            Renderer[] all = _view.GetComponentsInChildren<Renderer>(false);
            for (int i = 0; i < all.Length; i++)
            {
                Renderer r = all[i];
                if (r == null || !r.enabled) { continue; }
                // Particles, glow halos and labels are decoration, not the
                // specimen, so they are left out of the measurement.
                if (r is ParticleSystemRenderer) { continue; }
                if (Skip(r.transform)) { continue; }

                // With a mesh filter, the tight local mesh bounds are transformed corner by
                // corner, which fits a rotated part more snugly than the world-axis-aligned
                // Renderer.bounds used as fallback. basis null marks corners that are already in
                // world space.
                MeshFilter filter = r.GetComponent<MeshFilter>();
                Bounds b;
                Transform basis;
                if (filter != null && filter.sharedMesh != null)
                {
                    // Mesh bounds are in the renderer's local space.
                    b = filter.sharedMesh.bounds;
                    basis = r.transform;
                }
                else
                {
                    b = r.bounds;
                    basis = null;
                }
                // Boxes whose squared size is below 1e-8 are skipped, because an empty mesh would
                // still pull the box toward its position.
                if (b.size.sqrMagnitude < 1e-8f) { continue; }

                Vector3 e = b.extents, p;
                int n = 0;
                // The three nested ±1 loops produce all eight sign combinations; for example
                // (-1,-1,-1) gives centre minus extents, the minimum corner.
                for (int ix = -1; ix <= 1; ix += 2)
                for (int iy = -1; iy <= 1; iy += 2)
                for (int iz = -1; iz <= 1; iz += 2)
                {
                    p = b.center + Vector3.Scale(e,
                        new Vector3(ix, iy, iz));
                    corner[n++] = basis != null ? basis.TransformPoint(p) : p;
                }
                for (int k = 0; k < 8; k++)
                {
                    // Each corner is brought into _view's local space before min/max, so the
                    // result is an axis-aligned box in the view's frame even when _view is rotated
                    // or scaled.
                    Vector3 lp = _view.InverseTransformPoint(corner[k]);
                    lo = Vector3.Min(lo, lp);
                    hi = Vector3.Max(hi, lp);
                }
                any = true;
            }
            // With no measurable renderer the outputs stay zero and the caller gets false.
            if (!any) { return false; }

            Vector3 size = hi - lo;
            // autoMargin is a fractional padding with negatives clamped to zero, and the half
            // sizes have floors of 1.0 and 0.8. For example, width 3 with autoMargin 0.1 gives
            // half.x = 3·0.5·1.1 = 1.65, while width 1 gives 0.55, which is raised to 1.0.
            float grow = 1f + Mathf.Max(0f, autoMargin);
            half = new Vector2(Mathf.Max(1.0f, size.x * 0.5f * grow),
                               Mathf.Max(0.8f, size.y * 0.5f * grow));
            centre = new Vector3((lo.x + hi.x) * 0.5f, (lo.y + hi.y) * 0.5f, 0f);
            return true;
        }

        // True for anything under a decoration node — particles, glow halos,
        // name and result labels.
        private bool Skip(Transform t)
        {
            // Walks from the renderer up through its parents, stopping before _view, so a
            // decoration name anywhere in the chain excludes it. The view's own name is never
            // tested, and the Glow/Halo substring checks are case-sensitive.
            for (Transform p = t; p != null && p != _view; p = p.parent)
            {
                string n = p.name;
                if (n == "Motes" || n == "Sparks" || n == "Confetti FX"
                    || n.Contains("Glow") || n.Contains("Halo")
                    || n == "Name Label" || n == "Result Label") { return true; }
            }
            return false;
        }

        // ------------------------------------------------------------ batch quizzes

        // One single-answer question, built once and returned so the panel
        // can read how you did and the next panel can unlock after a pass.
        private Ask MakeAsk(Transform parent, string objName,
            FossilContent.Quiz[] list, Action<int, bool> onAnswer = null)
        {
            // key is the object name and later prefixes the per-question progress and hint keys,
            // so two quizzes given the same name would share those keys.
            Ask a = new Ask { list = list, onAnswer = onAnswer, key = objName };

            a.card = Card(parent, objName, CAccentSoft, 12f,
                new RectOffset(12, 12, 10, 12), 8f);
            RectTransform head = HBox(a.card, 8f, TextAnchor.MiddleLeft,
                "Ask Header");
            TextMeshProUGUI eye = Txt(head, "প্রশ্ন", 14f, CAccent,
                FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            // Stretching the eyebrow pushes the count to the right edge; Flex is applied only on a
            // fresh build.
            if (_fresh) { Flex(eye.gameObject, 1f); }
            a.count = Txt(head, "", 14f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, "Count");

            a.q = InfoText(a.card, "", 16f, CInk, "Question");

            // There is one pill per option slot of the widest question, and AskShow hides the
            // surplus. For example, questions with 3, 4 and 2 options give 4 pills, and the third
            // question shows only 2.
            int cols = 0;
            for (int i = 0; i < list.Length; i++)
            {
                cols = Mathf.Max(cols, list[i].opts.Length);
            }
            RectTransform ansRow = VBox(a.card, 6f, "Answers");
            for (int i = 0; i < cols; i++)
            {
                // Copying the loop variable gives each closure its own pill index instead of the
                // shared, final value of i.
                int ix = i;
                Pill p = MakePill(ansRow, "", 1,
                    () => AskPick(a, ix), 16f);
                WidePill(p);
                a.pills.Add(p);
            }

            // This button is hidden by AskShow and shown by AskPick only after an answer is
            // revealed.
            a.next = MakePill(a.card, "পরের প্রশ্ন →", 0,
                () => AskNext(a), 16f);

            // The feedback note goes under the same parent as the card, beside it rather than
            // inside it.
            NoteCard(parent, out a.msg);

            _asks.Add(a);
            // Showing question 0 sets picked to -1, clears revealed and resets the pills, so the
            // new card starts unanswered.
            AskShow(a, 0);
            return a;
        }

        // Let an answer pill's words wrap and fill the row.
        private static void WidePill(Pill p)
        {
            // Pills without a label are left unchanged.
            if (p == null || p.label == null) { return; }
            // Normal wrapping plus a flex weight lets long answer text wrap onto several lines and
            // fill the row instead of running past the pill.
            p.label.textWrappingMode = TextWrappingModes.Normal;
            p.label.alignment = TextAlignmentOptions.MidlineLeft;
            Flex(p.label.gameObject, 1f);
            HorizontalLayoutGroup hlg = p.button.GetComponent
                <HorizontalLayoutGroup>();
            if (hlg != null)
            {
                hlg.childAlignment = TextAnchor.MiddleLeft;
            }
        }

        private void AskShow(Ask a, int index)
        {
            // A missing or empty question list leaves the card as it is.
            if (a == null || a.list == null || a.list.Length == 0) { return; }
            // The index is clamped, so a request past either end shows the first or last question
            // instead of throwing.
            a.index = Mathf.Clamp(index, 0, a.list.Length - 1);
            a.picked = -1;
            a.revealed = false;

            FossilContent.Quiz q = a.list[a.index];
            SetText(a.q, q.q);
            // The counter reads current/total through FossilContent.Bn; the index is zero-based,
            // so the first of five questions shows 1 over 5.
            SetText(a.count, FossilContent.Bn(a.index + 1) + "/"
                + FossilContent.Bn(a.list.Length));
            for (int i = 0; i < a.pills.Count; i++)
            {
                Pill p = a.pills[i];
                // Pills beyond this question's option count are deactivated, and the rest get
                // their text and are reset to unselected and enabled.
                bool on = i < q.opts.Length;
                p.button.gameObject.SetActive(on);
                if (!on) { continue; }
                SetPillText(p, q.opts[i]);
                SetPillOn(p, false);
                SetPillDisabled(p, false);
            }
            // Hiding the next button and clearing the note return the card to waiting for an
            // answer.
            if (a.next != null) { a.next.button.gameObject.SetActive(false); }
            Note(a.msg, "", 0);
        }

        private void AskPick(Ask a, int i)
        {
            // While revealed is set, further clicks are ignored until AskShow clears it, so each
            // showing of a question takes one answer.
            if (a == null || a.revealed) { return; }
            FossilContent.Quiz q = a.list[a.index];
            a.picked = i;
            a.revealed = true;
            bool ok = i == q.ok;
            // solved counts correct answers in the current run; only AskNext's wrap to the start
            // and AskReset set it back to zero.
            if (ok) { a.solved++; }
            // The loop stops at the smaller of the option count and the pill count. Only the
            // chosen pill and the correct pill stay lit and enabled, and all others are greyed.
            for (int k = 0; k < q.opts.Length && k < a.pills.Count; k++)
            {
                Pill p = a.pills[k];
                SetPillOn(p, k == q.ok || k == i);
                SetPillDisabled(p, !(k == q.ok || k == i));
                if (k == i && !ok)
                {
                    p.fill.color = CWrong;
                }
                // The correct colour is written after the wrong one, so a wrong pick shows CWrong
                // on the pick and CRight on the answer, while a right pick ends as CRight.
                if (k == q.ok)
                {
                    p.fill.color = CRight;
                }
            }
            // A right answer gets the first bold prefix plus q.why with note style 1. A wrong
            // answer gets the second prefix, the correct option's text and then q.why, with style
            // 2.
            Note(a.msg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> সঠিক উত্তর: <b>"
                 + q.opts[q.ok] + "</b>। ") + q.why, ok ? 1 : 2);
            if (a.next != null)
            {
                a.next.button.gameObject.SetActive(true);
                // On the last question the button takes a restart caption, matching AskNext's wrap
                // to the start there.
                SetPillText(a.next, a.index < a.list.Length - 1
                    ? "পরের প্রশ্ন →" : "আবার শুরু");
            }
            if (ok)
            {
                Burst(Vector3.up * 1.2f, CPink, 26, 2.4f, 0.28f, 0.8f);
                // The celebration fires only when the final question is right and every question
                // in the run was solved, for example 5 of 5 on a five-question list.
                if (a.index == a.list.Length - 1 && a.solved == a.list.Length)
                {
                    Celebrate(Vector3.zero);
                }
            }
            // The progress key joins the quiz key and the index, so key Q at index 2 gives Q2. The
            // callback and badge refresh run for right and wrong answers alike, with onAnswer
            // getting the index and the result.
            Done(a.key + a.index);
            a.onAnswer?.Invoke(a.index, ok);
            UpdateBadge();
        }

        private void AskNext(Ask a)
        {
            if (a == null) { return; }
            if (a.index >= a.list.Length - 1)
            {
                // Back to the start with a clean score.
                a.solved = 0;
                AskShow(a, 0);
            }
            else
            {
                AskShow(a, a.index + 1);
            }
            // The badge is refreshed after either branch because the wrap to the start resets
            // solved.
            UpdateBadge();
        }

        private void AskReset(Ask a)
        {
            if (a == null) { return; }
            // Same reset as AskNext's wrap, but without a badge refresh.
            a.solved = 0;
            AskShow(a, 0);
        }

        private bool AskGuide(Ask a)
        {
            // Returns false when the quiz is missing or its card is inactive in the hierarchy, so
            // a caller can try another target.
            if (a == null || a.card == null || !a.card.gameObject.activeInHierarchy)
            {
                return false;
            }
            // The two states use different hint keys: key Q at index 2 gives Qn2 aimed at the next
            // button after a reveal, and Q2 aimed at the answer column before one. Reading
            // a.pills[0] assumes the quiz has at least one answer pill.
            if (a.revealed)
            {
                Hint(a.key + "n" + a.index, new[] { a.next });
            }
            else
            {
                Hint(a.key + a.index, null,
                    a.pills[0].button.transform.parent as RectTransform);
            }
            return true;
        }

        // --------------------------------------------------------------- fact table

        // A row of an auto-sized table: a rounded cell row, click-reactive
        // when given a callback. Cells lay out in one flex row.
        private void GridRow(Transform parent, string[] cells, bool header,
            UnityEngine.Events.UnityAction click,
            out List<TextMeshProUGUI> list,
            out Image bg, float firstFlex = 1.6f)
        {
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            // first is read from _fresh. On a fresh build the background, layout and button
            // colours are configured; otherwise they are left as found, and only the listener and
            // the cells are added.
            bool first = _fresh;
            bg = Get<Image>(row.gameObject);
            if (first)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                // Header rows are fully transparent and body rows a faint white. The image takes
                // raycasts only when the row is clickable, so plain rows let clicks pass through.
                bg.color = header ? new Color(0f, 0f, 0f, 0f)
                    : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = click != null;
                HorizontalLayoutGroup hlg = Get<HorizontalLayoutGroup>(
                    row.gameObject);
                hlg.padding = new RectOffset(6, 6, 6, 6);
                hlg.spacing = 4f;
                hlg.childAlignment = TextAnchor.MiddleLeft;
                // Width is controlled and force-expanded but height is not, so cells share the row
                // width by their flex weights and keep their own height.
                hlg.childControlWidth = hlg.childControlHeight = true;
                hlg.childForceExpandWidth = true;
                hlg.childForceExpandHeight = false;
            }
            if (click != null)
            {
                Button b = Get<Button>(row.gameObject);
                if (first)
                {
                    b.targetGraphic = bg;
                    // Turning navigation off keeps keyboard or pad focus off table rows. A
                    // highlight colour above 1 with a 1.5 multiplier brightens the row on hover.
                    b.navigation = new Navigation { mode = Navigation.Mode.None };
                    ColorBlock cb = b.colors;
                    cb.highlightedColor = new Color(1.3f, 1.3f, 1.4f);
                    cb.colorMultiplier = 1.5f;
                    b.colors = cb;
                }
                // The listener is attached whether or not the build is fresh.
                b.onClick.AddListener(click);
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Header cells are 13pt, muted and bold. In body rows the first cell is 15pt,
                // white and bold, and the others are 14pt in CStageInk at normal weight.
                TextMeshProUGUI c = Txt(row,
                    cells[i], header ? 13f : (i == 0 ? 15f : 14f),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (first)
                {
                    c.lineSpacing = 0f;
                    // The first column gets firstFlex against 1 for each other column. With the
                    // default 1.6 and four cells it takes about 1.6/4.6 ≈ 35% of the flexible
                    // width.
                    Flex(c.gameObject, i == 0 ? firstFlex : 1f);
                }
                list.Add(c);
            }
        }

        // A fact table: a titled block with a header row and one row per
        // entry; returns each row's cells.
        private List<List<TextMeshProUGUI>> Table(Transform parent, string objName,
            string title, string[] head, string[][] rows,
            float firstFlex = 1.6f)
        {
            RectTransform block = Block(parent, objName, title);
            List<TextMeshProUGUI> hd;
            Image unused;
            // The header's cells and background are discarded and no row is clickable. Only
            // body-row cells are returned, one list per row in input order, so cells[i] matches
            // rows[i].
            GridRow(block, head, true, null, out hd, out unused, firstFlex);
            var cells = new List<List<TextMeshProUGUI>>();
            for (int i = 0; i < rows.Length; i++)
            {
                List<TextMeshProUGUI> cs;
                GridRow(block, rows[i], false, null, out cs, out unused,
                    firstFlex);
                cells.Add(cs);
            }
            return cells;
        }

        // --------------------------------------------------------------- 3D parts

        // Shared materials; colour goes on per part.
        private Material SolidMat =>
            Lit("bench_solid", Color.white, 0.55f, 0.05f, Color.black);
        private Material MetalMat =>
            Lit("bench_metal", Color.white, 0.80f, 0.85f, Color.black);
        private Material GlassMat =>
            Glass("bench_glass", CGlassTint, 0.95f, Color.black);
        private Material LiquidMat =>
            Glass("bench_liquid", CWater, 0.90f, Color.black);
        private Material GlowMat =>
            Unlit("bench_glow", Color.white, true, GlowTex, true);

        private MeshRenderer Part3D(Transform parent, string objName, Mesh mesh,
            Material mat, Vector3 pos, Vector3 scale, Color c, Color emission = default)
        {
            // scale goes both to MeshObj and to localScale, and position is set afterwards. Colour
            // and emission go through Tint, where the default emission is transparent black.
            MeshRenderer r = MeshObj(parent, objName, mesh, mat, scale, false);
            r.transform.localPosition = pos;
            r.transform.localScale = scale;
            Tint(r, c, emission);
            return r;
        }

        private MeshRenderer Box(Transform parent, string objName, Vector3 pos,
            Vector3 size, Color c, Color emission = default)
        {
            return Part3D(parent, objName, BoxMesh, SolidMat, pos, size, c, emission);
        }

        private MeshRenderer Cyl(Transform parent, string objName, Vector3 pos,
            float radius, float height, Color c, Color emission = default)
        {
            // The radius is doubled into the x and z scale (0.42 gives 0.84), and the height goes
            // straight to y.
            return Part3D(parent, objName, CylMesh, SolidMat, pos,
                new Vector3(radius * 2f, height, radius * 2f), c, emission);
        }

        private MeshRenderer Orb(Transform parent, string objName, Vector3 pos,
            float radius, Color c, Color emission = default)
        {
            return Part3D(parent, objName, SphereMesh, SolidMat, pos,
                Vector3.one * radius * 2f, c, emission);
        }

        // Beaker profile, lathed.
        private Mesh BeakerMesh
        {
            get
            {
                // The profile runs from a closed base at the axis up a wall at 0.5 to height 1,
                // flaring to 0.55 at 1.05. Scaling x and z by twice the radius and y by height
                // therefore gives a beaker of that size with a small lip.
                return Persist("mesh_bench_beaker", () =>
                    Lathe("BenchBeaker", new[]
                    {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f),
                        new Vector2(0.50f, 0.04f), new Vector2(0.50f, 1f),
                        new Vector2(0.54f, 1.03f), new Vector2(0.55f, 1.05f)
                    }, 64));
            }
        }

        // A beaker: glass sides round a liquid cylinder.
        private BeakerKit Beaker(Transform parent, string objName, Vector3 pos,
            float radius, float height, float fill)
        {
            // The liquid starts at unit scale, and k.Level(fill) is what sizes it, so the fill
            // amount is applied by BeakerKit after both parts exist.
            BeakerKit k = new BeakerKit { radius = radius, height = height };
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            k.liquid = Part3D(k.root, "Liquid", CylMesh, LiquidMat, Vector3.zero,
                Vector3.one, CWater, new Color());
            k.glass = Part3D(k.root, "Glass", BeakerMesh, GlassMat, Vector3.zero,
                new Vector3(radius * 2f, height, radius * 2f), CGlassTint, new Color());
            k.Level(fill);
            return k;
        }

        // A vertical thermometer — glass tube, red column that grows.

        private ThermoKit Thermometer(Transform parent, string objName, Vector3 pos,
            float length, float min, float max)
        {
            // The tube is centred at half the length so it spans 0 to length above the bulb.
            // k.Set(min) runs last so the column and label start at the minimum reading.
            ThermoKit k = new ThermoKit { length = length, min = min, max = max };
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            Part3D(k.root, "Tube", CylMesh, GlassMat,
                new Vector3(0f, length * 0.5f, 0f),
                new Vector3(0.13f, length, 0.13f),
                Hex("e9f2ff", 0.30f), new Color());
            Color red = Hex("e03131", 1f);
            Orb(k.root, "Bulb", Vector3.zero, 0.09f, red, red * 0.6f);
            k.columnR = Part3D(k.root, "Column", CylMesh, SolidMat, Vector3.zero,
                Vector3.one, red, red * 0.5f);
            k.column = k.columnR.transform;
            // Five ticks run from 8% to 98% of the length; for length 2 they sit at heights 0.16,
            // 0.61, 1.06, 1.51 and 1.96.
            for (int i = 0; i <= 4; i++)
            {
                Box(k.root, "Tick " + i, new Vector3(0.09f, length * (0.08f
                    + 0.9f * i / 4f), 0f), new Vector3(0.08f, 0.012f, 0.01f),
                    Hex("dbe4ff", 1f));
            }
            k.label = Label(k.root, "", Hex("ffd6e2", 1f), 2.4f,
                "Temperature Label");
            // The reading label floats 0.35 above the tube's top.
            k.label.transform.localPosition = new Vector3(0f, length + 0.35f, 0f);
            k.Set(min);
            return k;
        }

        // A bunsen burner — flame grows and changes hue with power; it flickers.
        private BurnerKit Burner(Transform parent, string objName, Vector3 pos)
        {
            BurnerKit k = new BurnerKit();
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            Cyl(k.root, "Base", new Vector3(0f, 0.06f, 0f), 0.42f, 0.12f,
                Hex("343a40", 1f));
            Cyl(k.root, "Stem", new Vector3(0f, 0.42f, 0f), 0.10f, 0.62f,
                Hex("868e96", 1f));
            k.flameR = Part3D(k.root, "Flame", ConeMesh,
                Unlit("bench_flame", Color.white, true, null, true),
                new Vector3(0f, 0.95f, 0f), new Vector3(0.22f, 0.5f, 0.22f),
                Hex("4dabf7", 0.8f));
            k.flame = k.flameR.transform;
            k.glow = Glow(k.root, Hex("ff922b", 0.8f), 1.4f, "Flame Glow");
            k.glow.localPosition = new Vector3(0f, 0.95f, 0f);
            // Power 0 leaves the flame and glow deactivated until a later call gives power.
            SetBurner(k, 0f);
            return k;
        }

        private void SetBurner(BurnerKit k, float power)
        {
            if (k == null || k.flame == null) { return; }
            // Power is clamped to 0..1. Anything at or below 0.01 counts as off, which hides flame
            // and glow and skips the rest.
            k.power = Mathf.Clamp01(power);
            bool lit = k.power > 0.01f;
            k.flame.gameObject.SetActive(lit);
            k.glow.gameObject.SetActive(lit);
            if (!lit) { return; }
            // Two sines at 23 and 37 rad/s make an irregular flicker of up to ±13%, computed from
            // Time.time, so the flame moves only if this is called repeatedly.
            float flick = 1f + 0.08f * Mathf.Sin(Time.time * 23f)
                             + 0.05f * Mathf.Sin(Time.time * 37f);
            // Height runs 0.25 to 0.70 before flicker, and the width runs 0.18 to 0.26. At power
            // 0.5 with no flicker, h = 0.475, the width is 0.22 and the centre sits at 0.73 +
            // 0.2375 = 0.9675.
            float h = (0.25f + 0.45f * k.power) * flick;
            k.flame.localScale = new Vector3(0.18f + 0.08f * k.power, h,
                0.18f + 0.08f * k.power);
            k.flame.localPosition = new Vector3(0f, 0.73f + h * 0.5f, 0f);
            // Orange when low, blue at full power.
            TintColor(k.flameR, Color.Lerp(Hex("ffa94d", 0.85f),
                Hex("4dabf7", 0.85f), k.power));
            // The glow grows from 0.8 at minimal power to 1.9 at full.
            k.glow.localScale = Vector3.one * (0.8f + 1.1f * k.power);
        }

        // A bottle: straight sides, a shoulder and a narrow neck.
        private Mesh BottleMesh
        {
            get
            {
                // Starts and ends on the axis, so the lathed bottle is closed at the base and at
                // the top of the neck.
                return Persist("mesh_bench_bottle", () =>
                    Lathe("BenchBottle", new[]
                    {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f),
                        new Vector2(0.50f, 0.05f), new Vector2(0.50f, 0.66f),
                        new Vector2(0.42f, 0.78f), new Vector2(0.20f, 0.86f),
                        new Vector2(0.18f, 0.97f), new Vector2(0.20f, 1f),
                        new Vector2(0f, 1f)
                    }, 48));
            }
        }

        private Mesh FunnelMesh
        {
            get
            {
                // The profile starts at radius 0.07 and never returns to the axis, so the funnel
                // is open at both the stem and the mouth.
                return Persist("mesh_bench_funnel", () =>
                    Lathe("BenchFunnel", new[]
                    {
                        new Vector2(0.07f, 0f), new Vector2(0.07f, 0.45f),
                        new Vector2(0.50f, 1f), new Vector2(0.52f, 1.02f)
                    }, 48));
            }
        }

        private Mesh FlaskMesh
        {
            get
            {
                // Closed at the base but ending at a 0.20 lip, so the flask is open at the neck.
                return Persist("mesh_bench_flask", () =>
                    Lathe("BenchFlask", new[]
                    {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f),
                        new Vector2(0.50f, 0.06f), new Vector2(0.20f, 0.72f),
                        new Vector2(0.17f, 0.78f), new Vector2(0.17f, 1f),
                        new Vector2(0.20f, 1.02f)
                    }, 48));
            }
        }

        // A bench slab: dark top with a glowing front edge.
        private void BenchTop(Transform parent, Vector3 pos, Vector3 size)
        {
            Box(parent, "Bench Top", pos, size, Hex("2b3a67", 1f));
            // The strip is 0.08 tall and centred 0.04 below the slab, so its top meets the slab's
            // underside. At 0.06 deep and centred 0.03 inside the −z face, its front is flush with
            // the slab's front. Its emission is 30% of its colour.
            Box(parent, "Bench Edge", pos + new Vector3(0f, -size.y * 0.5f - 0.04f,
                -size.z * 0.5f + 0.03f), new Vector3(size.x, 0.08f, 0.06f),
                Hex("7fa6ff", 1f), Hex("7fa6ff", 1f) * 0.3f);
        }

        // -------------------------------------------------------- animation maths

        private static float Wave(float t, float speed, float amp, float phase = 0f)
        {
            // The output stays within ±amp; phase shifts several waves that share t and speed
            // apart.
            return amp * Mathf.Sin(t * speed + phase);
        }

        // Three-stop gradient across a 0..1 parameter.
        private static Color Lerp3(Color a, Color b, Color c, float t)
        {
            // t up to 0.5 maps onto a→b and the rest onto b→c; t = 0.25 is halfway from a to b and
            // t = 0.5 is exactly b. Color.Lerp clamps, so t outside 0..1 gives a or c.
            return t < 0.5f
                ? Color.Lerp(a, b, t * 2f)
                : Color.Lerp(b, c, (t - 0.5f) * 2f);
        }

        // Tray height for fraction i; the first fraction sits at the top.
        private static float TrayY(int i)
        {
            // Fraction 0 is highest: with 5 fractions, i = 0 sits at ColBottom + 4·ColPitch and i
            // = 4 at ColBottom.
            return ColBottom + (FossilContent.Fractions.Length - 1 - i) * ColPitch;
        }

        // --------------------------------------------------------- distill stage

        private void ClearDistillRefs()
        {
            // Only references are dropped and lists emptied here; no objects are destroyed.
            _fdRoot = _fdHalo = _fdFire = null;
            _fdVap.Clear();
            _fdCups.Clear();
            _fdTrays.Clear();
            _fdTitle = null;
            _fdPick = null;
            _fdHeat = null;
            _fdRead = _fdMsg = null;
            _fdAsk = null;
        }

        // The distillation column: furnace, trays, side outlets, product
        // cups and rising vapour beads.
        private void BuildDistillStage()
        {
            _fdRoot = Node("Distillation Model", _view, true).transform;
            BenchTop(_fdRoot, new Vector3(0f, -1.75f, 0f),
                new Vector3(7.4f, 0.16f, 2f));

            int n = FossilContent.Fractions.Length;
            // The column is 0.5 taller per fraction beyond the first, plus 0.9, so 5 fractions
            // give 2.9. Its base is at y -1.6 and the cap sphere is centred on its top.
            float colH = (n - 1) * 0.5f + 0.9f;
            // Translucent column.
            Part3D(_fdRoot, "Column", CylMesh, GlassMat,
                new Vector3(0f, -1.6f + colH * 0.5f, 0f),
                new Vector3(1.3f, colH, 1.3f), Hex("cfe6ff", 0.22f));
            Part3D(_fdRoot, "Column Cap", SphereMesh, GlassMat,
                new Vector3(0f, -1.6f + colH, 0f),
                new Vector3(1.3f, 0.6f, 1.3f), Hex("cfe6ff", 0.22f));

            for (int i = 0; i < n; i++)
            {
                float y = TrayY(i);
                Color fc = Hex(FossilContent.Fractions[i].hex, 1f);
                // Each fraction gets, at its tray height, a tray disc kept in _fdTrays and a side
                // pipe turned horizontal by 90° about z. It also gets a cup kept in _fdCups, a
                // name tag on the right and a temperature tag on the left. List indices therefore
                // match fraction indices.
                _fdTrays.Add(Cyl(_fdRoot, "Tray " + (i + 1),
                    new Vector3(0f, y, 0f), 0.6f, 0.04f, fc, fc * 0.15f));
                // Side outlet.
                Cyl(_fdRoot, "Side Pipe " + (i + 1),
                    new Vector3(1.1f, y, 0f), 0.05f, 0.9f,
                    Hex("adb5bd", 1f)).transform.localRotation =
                    Quaternion.Euler(0f, 0f, 90f);
                // Product cup.
                _fdCups.Add(TestTube(_fdRoot, "Cup " + (i + 1),
                    new Vector3(1.75f, y - 0.32f, 0f), 0.13f, 0.45f, fc, 0f));
                Tag3D(_fdRoot, FossilContent.Fractions[i].name,
                    new Vector3(2.75f, y - 0.05f, 0f), CInk, 1.5f,
                    "Fraction " + (i + 1));
                // The last fraction shows a fixed open-ended temperature text; the others show
                // their tray value rounded to a whole degree and formatted by FossilContent.Bn.
                Tag3D(_fdRoot, i == n - 1 ? "৩৪০°C+"
                        : FossilContent.Bn(Mathf.RoundToInt(FossilContent.Fractions[i].tray)) + "°C",
                    new Vector3(-1.05f, y, 0f), Hex("ffd8a8", 1f), 1.5f,
                    "Temp " + (i + 1));
            }

            // Furnace.
            Transform fur = Node("Furnace", _fdRoot, false).transform;
            fur.localPosition = new Vector3(-2.4f, -1.67f, 0f);
            Box(fur, "Furnace Body", new Vector3(0f, 0.6f, 0f),
                new Vector3(1.1f, 1.2f, 1f), Hex("868e96", 1f));
            // The fire cone is flattened to 0.05 deep at z -0.52, just in front of the furnace
            // body's face at -0.5, and is kept in _fdFire.
            _fdFire = Part3D(fur, "Fire", ConeMesh,
                Unlit("ch11_fire", Color.white, true, null, true),
                new Vector3(0f, 0.35f, -0.52f), new Vector3(0.5f, 0.5f, 0.05f),
                Hex("ff922b", 0.9f)).transform;
            Tag3D(fur, "চুল্লি", new Vector3(0f, -0.15f, -0.6f),
                CMuted, 1.6f, "Furnace Label");
            Tag3D(fur, "অপরিশোধিত তেল", new Vector3(0f, 1.45f, 0f),
                Hex("ffc078", 1f), 1.6f, "Crude Label");

            // Feed pipe into the column.
            Cyl(_fdRoot, "Feed Pipe",
                new Vector3(-1.3f, -1.15f, 0f), 0.07f, 1.2f,
                Hex("adb5bd", 1f)).transform.localRotation =
                Quaternion.Euler(0f, 0f, 90f);

            // Gentle band highlight that rides the trays.
            _fdHalo = Glow(_fdRoot, Hex("ffffff", 0.6f), 1.6f, "Tray Halo");

            // Rising glowing vapour beads.
            int beads = 42;
            // Beads cycle through fractions by i % n, so 42 beads over 5 fractions give 9 each to
            // fractions 0 and 1 and 8 to the rest. Each bead gets a random phase k in 0..1, a
            // random x/z offset inside the column and a random speed. Positions are left at zero
            // here.
            for (int i = 0; i < beads; i++)
            {
                int f = i % n;
                Color vCol = Hex(FossilContent.Fractions[f].hex, 1f);
                MeshRenderer v = Orb(_fdRoot, "Vapour " + (i + 1),
                    Vector3.zero, 0.07f, vCol, vCol * 0.4f);
                _fdVap.Add(new Vapour
                {
                    t = v.transform,
                    f = f,
                    k = UnityEngine.Random.value,
                    x = UnityEngine.Random.Range(-0.45f, 0.45f),
                    z = UnityEngine.Random.Range(-0.4f, 0.4f),
                    speed = UnityEngine.Random.Range(0.35f, 0.6f)
                });
            }

            // The name "Name Label" makes Skip leave the title out of MeasureModel's framing box.
            _fdTitle = Label(_fdRoot, "", CLabel, 3.4f, "Name Label");
            _fdTitle.transform.localPosition = new Vector3(0f, 2.5f, 0f);
            // _result3D is outside the _fd set, so ClearDistillRefs leaves it untouched.
            _result3D = ResultLabel(_fdRoot, 2.15f, 9f);
        }
    }
}
