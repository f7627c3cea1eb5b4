/*
 * Shared building blocks used by the lab's topics. MeasureModel measures the visible model under
 * _view so the caller can frame it, and Skip keeps effects and labels out of that measurement. The
 * Ask methods form one quiz flow: MakeAsk builds the card, AskShow loads a question, AskPick
 * scores it, AskNext moves on or starts a new pass, and AskGuide hints at the card. Other helpers
 * build tables, tinted 3D parts and labels. The static builders create unit-sized meshes and a
 * glow texture, which callers size through scale.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    // The lab's shared helpers: model bounds, quiz cards, tables, bench parts, element colours
    // and the built meshes.
    public partial class LifeLab
    {
        /// <summary>
        /// Returns false when nothing measurable is visible. Otherwise it gives the centre and
        /// half-size of the model in _view's local x/y, and the z of the corners is ignored.
        /// </summary>
        private bool MeasureModel(out Vector3 centre, out Vector2 half)
        {
            centre = Vector3.zero;
            half = Vector2.zero;
            Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, 0f);
            Vector3 hi = new Vector3(float.MinValue, float.MinValue, 0f);
            bool any = false;
            Vector3[] corner = new Vector3[8];

            Renderer[] all = _view.GetComponentsInChildren<Renderer>(false);
            for (int i = 0; i < all.Length; i++)
            {
                Renderer r = all[i];
                if (r == null || !r.enabled) { continue; }
                if (r is ParticleSystemRenderer) { continue; }
                // Effects and labels are left out, so particles, glows and the floating title do
                // not widen the frame.
                if (Skip(r.transform)) { continue; }

                MeshFilter filter = r.GetComponent<MeshFilter>();
                Bounds b;
                Transform basis;
                // A mesh's local bounds, with their corners carried through the renderer's
                // transform, fit a rotated part more tightly than the renderer's world-axis
                // bounds. Renderers without a mesh fall back to those world bounds.
                if (filter != null && filter.sharedMesh != null)
                {
                    b = filter.sharedMesh.bounds;
                    basis = r.transform;
                }
                else
                {
                    b = r.bounds;
                    basis = null;
                }
                // Degenerate bounds are skipped, because a zero-size box would still pull the
                // lo/hi range toward its point.
                if (b.size.sqrMagnitude < 1e-8f) { continue; }

                Vector3 e = b.extents, p;
                int n = 0;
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
                    // Each corner goes back into _view's space, so the extent is measured in the
                    // model's frame and not in world space.
                    Vector3 lp = _view.InverseTransformPoint(corner[k]);
                    lo = Vector3.Min(lo, lp);
                    hi = Vector3.Max(hi, lp);
                }
                any = true;
            }
            if (!any) { return false; }

            Vector3 size = hi - lo;
            // A negative autoMargin counts as zero. For a model 6 × 3 in size with a margin of
            // 0.1, half comes out as (3.3, 1.65); the floors of 1.0 and 0.8 keep tiny models from
            // being framed too closely.
            float grow = 1f + Mathf.Max(0f, autoMargin);
            half = new Vector2(Mathf.Max(1.0f, size.x * 0.5f * grow),
                               Mathf.Max(0.8f, size.y * 0.5f * grow));
            centre = new Vector3((lo.x + hi.x) * 0.5f, (lo.y + hi.y) * 0.5f, 0f);
            return true;
        }

        private bool Skip(Transform t)
        {
            // Checks the object and every ancestor up to, but not including, _view. A matching
            // name anywhere in that chain excludes the renderer, so "Oven Glow" and everything
            // below a "Sparks" node are skipped.
            for (Transform p = t; p != null && p != _view; p = p.parent)
            {
                string n = p.name;
                if (n == "Motes" || n == "Sparks" || n == "Confetti FX"
                    || n.Contains("Glow") || n.Contains("Halo")
                    || n == "Name Label" || n == "Result Label") { return true; }
            }
            return false;
        }

        /// <summary>
        /// The object name also serves as the quiz's key. AskPick records steps as key plus
        /// question index, for example "Kitchen Ask0".
        /// </summary>
        private Ask MakeAsk(Transform parent, string objName,
            LifeContent.Quiz[] list, Action<int, bool> onAnswer = null)
        {
            Ask a = new Ask { list = list, onAnswer = onAnswer, key = objName };

            a.card = Card(parent, objName, CAccentSoft, 12f,
                new RectOffset(12, 12, 10, 12), 8f);
            RectTransform head = HBox(a.card, 8f, TextAnchor.MiddleLeft,
                "Ask Header");
            TextMeshProUGUI eye = Txt(head, "প্রশ্ন", 14f, CAccent,
                FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) { Flex(eye.gameObject, 1f); }
            a.count = Txt(head, "", 14f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, "Count");

            a.q = InfoText(a.card, "", 16f, CInk, "Question");

            // One answer pill is made for the largest option count across all questions. AskShow
            // hides the pills that the current question does not need.
            int cols = 0;
            for (int i = 0; i < list.Length; i++)
            {
                cols = Mathf.Max(cols, list[i].opts.Length);
            }
            RectTransform ansRow = VBox(a.card, 6f, "Answers");
            for (int i = 0; i < cols; i++)
            {
                // Copying the loop index gives each click handler its own answer number, not the
                // loop's final value.
                int ix = i;
                Pill p = MakePill(ansRow, "", 1,
                    () => AskPick(a, ix), 16f);
                WidePill(p);
                a.pills.Add(p);
            }

            a.next = MakePill(a.card, "পরের প্রশ্ন →", 0,
                () => AskNext(a), 16f);

            NoteCard(parent, out a.msg);

            // The card is registered in _asks and opens on the first question.
            _asks.Add(a);
            AskShow(a, 0);
            return a;
        }

        /// <summary>
        /// Lets long answer texts wrap and line up on the left across the full pill width.
        /// </summary>
        private static void WidePill(Pill p)
        {
            if (p == null || p.label == null) { return; }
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
            if (a == null || a.list == null || a.list.Length == 0) { return; }
            // The index is clamped to the list, and picked/revealed are cleared, so every shown
            // question starts unanswered.
            a.index = Mathf.Clamp(index, 0, a.list.Length - 1);
            a.picked = -1;
            a.revealed = false;

            LifeContent.Quiz q = a.list[a.index];
            SetText(a.q, q.q);
            SetText(a.count, LifeContent.Bn(a.index + 1) + "/"
                + LifeContent.Bn(a.list.Length));
            for (int i = 0; i < a.pills.Count; i++)
            {
                Pill p = a.pills[i];
                bool on = i < q.opts.Length;
                p.button.gameObject.SetActive(on);
                if (!on) { continue; }
                SetPillText(p, q.opts[i]);
                SetPillOn(p, false);
                SetPillDisabled(p, false);
            }
            // The next button stays hidden until AskPick reveals the answer.
            if (a.next != null) { a.next.button.gameObject.SetActive(false); }
            Note(a.msg, "", 0);
        }

        private void AskPick(Ask a, int i)
        {
            // A question can be answered only once per showing, and extra clicks after the reveal
            // are ignored.
            if (a == null || a.revealed) { return; }
            LifeContent.Quiz q = a.list[a.index];
            a.picked = i;
            a.revealed = true;
            bool ok = i == q.ok;
            if (ok) { a.solved++; }
            for (int k = 0; k < q.opts.Length && k < a.pills.Count; k++)
            {
                Pill p = a.pills[k];
                // Only the correct pill and the picked pill stay lit; the rest are disabled.
                SetPillOn(p, k == q.ok || k == i);
                SetPillDisabled(p, !(k == q.ok || k == i));
                if (k == i && !ok)
                {
                    p.fill.color = CWrong;
                }
                // The correct colour is set after the wrong one. When the pick is correct the pill
                // ends up correct-coloured, and a wrong pick stays wrong-coloured because its
                // index differs.
                if (k == q.ok)
                {
                    p.fill.color = CRight;
                }
            }
            Note(a.msg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> সঠিক উত্তর: <b>"
                 + q.opts[q.ok] + "</b>। ") + q.why, ok ? 1 : 2);
            if (a.next != null)
            {
                a.next.button.gameObject.SetActive(true);
                // On the last question the button offers a restart instead of the next question.
                SetPillText(a.next, a.index < a.list.Length - 1
                    ? "পরের প্রশ্ন →" : "আবার শুরু");
            }
            if (ok)
            {
                Burst(Vector3.up * 1.2f, CPink, 26, 2.4f, 0.28f, 0.8f);
                // The big celebration needs every question of the current pass right. solved is
                // counted per pass, and AskNext and AskReset set it back to zero.
                if (a.index == a.list.Length - 1 && a.solved == a.list.Length)
                {
                    Celebrate(Vector3.zero);
                }
            }
            Done(a.key + a.index);
            a.onAnswer?.Invoke(a.index, ok);
            UpdateBadge();
        }

        private void AskNext(Ask a)
        {
            if (a == null) { return; }
            // Moving past the last question starts a new pass from question 0 with the score
            // cleared.
            if (a.index >= a.list.Length - 1)
            {
                a.solved = 0;
                AskShow(a, 0);
            }
            else
            {
                AskShow(a, a.index + 1);
            }
            UpdateBadge();
        }

        private void AskReset(Ask a)
        {
            if (a == null) { return; }
            a.solved = 0;
            AskShow(a, 0);
        }

        private bool AskGuide(Ask a)
        {
            // Returning false tells the caller that the quiz cannot take the hint, for example
            // while its card is hidden.
            if (a == null || a.card == null || !a.card.gameObject.activeInHierarchy)
            {
                return false;
            }
            if (a.revealed)
            {
                // The hint key gets an "n" so that pointing at the next button counts as a
                // different step from answering the same question.
                Hint(a.key + "n" + a.index, new[] { a.next });
            }
            else
            {
                // Before an answer the hint points at the whole answer list, through the first
                // pill's parent.
                Hint(a.key + a.index, null,
                    a.pills[0].button.transform.parent as RectTransform);
            }
            return true;
        }

        private void GridRow(Transform parent, string[] cells, bool header,
            UnityEngine.Events.UnityAction click,
            out List<TextMeshProUGUI> list,
            out Image bg, float firstFlex = 1.6f)
        {
            // Styling is applied only when _fresh is set. The click listener and the cells are
            // added either way.
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            bool first = _fresh;
            bg = Get<Image>(row.gameObject);
            if (first)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                bg.color = header ? new Color(0f, 0f, 0f, 0f)
                    : new Color(1f, 1f, 1f, 0.03f);
                // The background catches clicks only when the row is clickable.
                bg.raycastTarget = click != null;
                HorizontalLayoutGroup hlg = Get<HorizontalLayoutGroup>(
                    row.gameObject);
                hlg.padding = new RectOffset(6, 6, 6, 6);
                hlg.spacing = 4f;
                hlg.childAlignment = TextAnchor.MiddleLeft;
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
                    b.navigation = new Navigation { mode = Navigation.Mode.None };
                    ColorBlock cb = b.colors;
                    cb.highlightedColor = new Color(1.3f, 1.3f, 1.4f);
                    cb.colorMultiplier = 1.5f;
                    b.colors = cb;
                }
                b.onClick.AddListener(click);
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Header cells are small, muted and bold. Column 0 of a body row is bold white at
                // 15, and the other cells are plain CStageInk at 14.
                TextMeshProUGUI c = Txt(row,
                    cells[i], header ? 13f : (i == 0 ? 15f : 14f),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (first)
                {
                    c.lineSpacing = 0f;
                    // Column 0 takes firstFlex shares of the width against 1 for each other
                    // column. With the default 1.6 and three columns, it gets 1.6 / 3.6 ≈ 44%.
                    Flex(c.gameObject, i == 0 ? firstFlex : 1f);
                }
                list.Add(c);
            }
        }

        /// <summary>
        /// Returns the text cells of the body rows only, with one list per row in input order, so
        /// callers can update values later. The header's cells are not included.
        /// </summary>
        private List<List<TextMeshProUGUI>> Table(Transform parent, string objName,
            string title, string[] head, string[][] rows,
            float firstFlex = 1.6f)
        {
            RectTransform block = Block(parent, objName, title);
            List<TextMeshProUGUI> hd;
            Image unused;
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

        /// <summary>
        /// Each read calls Lit or Glass again with the same key, so the result depends on how those
        /// helpers handle a repeated key.
        /// </summary>
        private Material SolidMat =>
            Lit("bench_solid", Color.white, 0.55f, 0.05f, Color.black);
        private Material GlassMat =>
            Glass("bench_glass", CGlassTint, 0.95f, Color.black);
        private Material LiquidMat =>
            Glass("bench_liquid", CWater, 0.90f, Color.black);

        /// <summary>
        /// The scale is set after creation, so the part's size comes from scale applied to a unit
        /// mesh.
        /// </summary>
        private MeshRenderer Part3D(Transform parent, string objName, Mesh mesh,
            Material mat, Vector3 pos, Vector3 scale, Color c, Color emission = default)
        {
            MeshRenderer r = MeshObj(parent, objName, mesh, mat, scale, false);
            r.transform.localPosition = pos;
            r.transform.localScale = scale;
            Tint(r, c, emission);
            return r;
        }

        /// <summary>
        /// The size is the box's scale on the shared box mesh, with the solid bench material.
        /// </summary>
        private MeshRenderer Box(Transform parent, string objName, Vector3 pos,
            Vector3 size, Color c, Color emission = default)
        {
            return Part3D(parent, objName, BoxMesh, SolidMat, pos, size, c, emission);
        }

        TextMeshPro Tag3D(Transform parent, string text, Vector3 pos, Color c, float size = 1.9f, string objName = "Tag")
        {
            TextMeshPro t = Label(parent, text, c, size, objName, false);
            t.transform.localPosition = pos;
            return t;
        }

        // Keeps each atom's letter on the side of its ball that faces the camera.
        void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 eye = cam.transform.position;
            // The loop runs backwards so that RemoveAt does not skip the entry after a removed
            // one.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro letter = _letters[i].Key;
                Transform ball = _letters[i].Value;
                // A pair whose letter or ball has been destroyed is dropped for good.
                if (!letter || !ball) { _letters.RemoveAt(i); continue; }
                if (!letter.gameObject.activeInHierarchy) continue;
                Vector3 p = ball.position;
                // The radius assumes a sphere of unit diameter, as BuildSphere makes. A ball
                // scaled 0.84 has a radius of 0.42, so the letter sits 0.483 from the centre
                // toward the camera.
                float rad = ball.lossyScale.x * 0.5f;
                letter.transform.position = p + (eye - p).normalized * (rad * 1.15f);
            }
        }

        /// <summary>
        /// Maps an element symbol to a colour, and any symbol not listed gets the default grey.
        /// </summary>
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
                default: return Hex("adb5bd", 1f);
            }
        }

        /// <summary>
        /// Hydrogen is smallest at 0.3, C, N, O and B share 0.42, F is 0.4, and every other symbol
        /// gets 0.55.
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

        /// <summary>
        /// Builds a UV sphere of radius 0.5 with (lat+1)(lon+1) vertices. The first and last
        /// columns repeat the seam so that u runs from 0 to 1. With inside set, both the normals
        /// and the winding are flipped so the surface faces inward.
        /// </summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            int vc = (lat + 1) * (lon + 1);
            var v = new Vector3[vc]; var n = new Vector3[vc]; var u = new Vector2[vc];
            for (int y = 0; y <= lat; y++)
            {
                float v0 = y / (float)lat, vr = v0 * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float u0 = x / (float)lon, ur = u0 * Mathf.PI * 2f;
                    // y runs from the top pole (vr = 0, y = 0.5) down to the bottom pole (vr = π).
                    var dir = new Vector3(Mathf.Sin(vr) * Mathf.Cos(ur), Mathf.Cos(vr), Mathf.Sin(vr) * Mathf.Sin(ur));
                    int i = y * (lon + 1) + x;
                    v[i] = dir * 0.5f; n[i] = inside ? -dir : dir; u[i] = new Vector2(u0, 1f - v0);
                }
            }
            var t = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    // b is the same column on the next ring, and each grid cell becomes two
                    // triangles.
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    if (inside) { t.Add(a); t.Add(b); t.Add(a + 1); t.Add(b); t.Add(b + 1); t.Add(a + 1); }
                    else { t.Add(a); t.Add(a + 1); t.Add(b); t.Add(b); t.Add(a + 1); t.Add(b + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = u };
            m.SetTriangles(t, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// The 96 × 64 dome has 65 × 97 = 6305 vertices.
        /// </summary>
        static Mesh GradientDome(Color top, Color bottom)
        {
            var m = BuildSphere(96, 64, true);
            var v = m.vertices; var c = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // y lies in [-0.5, 0.5], so t lies in [0.075, 0.925] and neither end colour is
                // fully reached. The next line eases t with the smootherstep curve 6t⁵ − 15t⁴ +
                // 10t³.
                float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                var mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                // The colour blends from bottom to mid, then from mid to top, with mid a 55% blend
                // lifted by 8%. At y = 0, t is 0.5 and the vertex takes mid exactly.
                c[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                c[i].a = 1f;
            }
            m.colors = c;
            m.name = "IsoGradientDome";
            return m;
        }

        /// <summary>
        /// A unit quad in the XY plane, centred on the origin, made of two triangles.
        /// </summary>
        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// A cone of height 1 with a base of radius 0.5 at y = 0 and its apex at y = 1. The
        /// vertices are not shared between triangles, so RecalculateNormals gives each facet a flat
        /// normal.
        /// </summary>
        static Mesh BuildCone()
        {
            var v = new List<Vector3>(); var t = new List<int>();
            const int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                var p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0, Mathf.Sin(a0) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0, Mathf.Sin(a1) * 0.5f);
                var apex = new Vector3(0, 1, 0);
                int b = v.Count; v.Add(p0); v.Add(apex); v.Add(p1);
                t.Add(b); t.Add(b + 1); t.Add(b + 2);
                b = v.Count; v.Add(p0); v.Add(p1); v.Add(Vector3.zero);
                t.Add(b); t.Add(b + 1); t.Add(b + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(v); m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Each of the six faces is a 25 × 25 grid. Every point of the w × h × d box is clamped
        /// into the inner box, which is shrunk by r, and then pushed out by r along the offset,
        /// which rounds the edges and corners.
        /// </summary>
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            var hs = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            var axes = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            const int seg = 24;
            foreach (var aDir in axes)
            {
                // bDir is aDir with its components rotated, so it is perpendicular to aDir for
                // each axis. cDir completes the face's frame.
                var bDir = new Vector3(aDir.y, aDir.z, aDir.x);
                var cDir = Vector3.Cross(aDir, bDir);
                int b0 = v.Count;
                for (int i = 0; i <= seg; i++)
                    for (int j = 0; j <= seg; j++)
                    {
                        var fpt = aDir + bDir * (i / (float)seg * 2f - 1f) + cDir * (j / (float)seg * 2f - 1f);
                        var p = new Vector3(fpt.x * w * 0.5f, fpt.y * h * 0.5f, fpt.z * d * 0.5f);
                        // For w = 2 and r = 0.2, hs.x is 0.8. A point on the +x face at x = 1
                        // clamps to 0.8, gives an offset of (0.2, 0, 0), and lands back at 1.
                        var rc = new Vector3(Mathf.Clamp(p.x, -hs.x, hs.x), Mathf.Clamp(p.y, -hs.y, hs.y), Mathf.Clamp(p.z, -hs.z, hs.z));
                        var dlt = p - rc;
                        // The offset is zero only when a point already lies inside the inner box,
                        // as with r = 0. The face direction is then used as the normal.
                        var nm = dlt.sqrMagnitude > 1e-8f ? dlt.normalized : aDir;
                        v.Add(rc + nm * r); n.Add(nm);
                    }
                for (int i = 0; i < seg; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int a = b0 + i * (seg + 1) + j;
                        t.Add(a); t.Add(a + seg + 1); t.Add(a + 1);
                        t.Add(a + 1); t.Add(a + seg + 1); t.Add(a + seg + 2);
                    }
            }
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// White texels whose alpha falls off from the centre as (1 − d)^2.2, where d is the
        /// distance over half the size. The corners clamp to 0, and d = 0.5 gives about 0.22.
        /// </summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    float a = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            // Apply is called without mipmaps, and the pixels stay readable.
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Builds an elliptical ring in the XZ plane with radii rx and rz, and a round
        /// cross-section of radius thick with the given number of sides. The path has seg + 1
        /// rings, so the seam is repeated, while the sides wrap around with a modulo.
        /// </summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            int vc = (seg + 1) * sides;
            var v = new Vector3[vc]; var n = new Vector3[vc];
            for (int s = 0; s <= seg; s++)
            {
                float th = s / (float)seg * Mathf.PI * 2f;
                var centre = new Vector3(rx * Mathf.Cos(th), 0f, rz * Mathf.Sin(th));
                var tang = new Vector3(-rx * Mathf.Sin(th), 0f, rz * Mathf.Cos(th));
                // Crossing up with the path's tangent gives the horizontal outward direction. Each
                // cross-section lies in the plane of up and that direction.
                tang = Vector3.Cross(Vector3.up, tang.normalized);
                var side = tang.normalized;
                for (int k = 0; k < sides; k++)
                {
                    float ph = k / (float)sides * Mathf.PI * 2f;
                    var nrm = Vector3.up * Mathf.Cos(ph) + side * Mathf.Sin(ph);
                    v[s * sides + k] = centre + nrm * thick;
                    n[s * sides + k] = nrm;
                }
            }
            var tri = new List<int>(seg * sides * 6);
            for (int s = 0; s < seg; s++)
                for (int k = 0; k < sides; k++)
                {
                    int a = s * sides + k, an = s * sides + (k + 1) % sides;
                    int b = a + sides, bn = an + sides;
                    tri.Add(a); tri.Add(b); tri.Add(an);
                    tri.Add(an); tri.Add(b); tri.Add(bn);
                }
            var m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }
    }
}
