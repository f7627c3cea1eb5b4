/*
 * Builds several pieces of a measurement lab scene. BuildSiInfo fills the SI info pane with a unit
 * card, a prefix table, a ladder card, a timeline card and a three-question prediction flow. A set
 * of material properties and static mesh builders produces the wooden table and the metal
 * instrument parts: an extruded polygon prism triangulated by ear clipping, flat and
 * cylinder-wrapped engraving strokes, x-axis cylinders, arcs and a knurled sleeve. The magnifier
 * has three steps: BuildMagnifier creates a hidden UI frame with a RawImage, EnsureMagCam lazily
 * creates a camera that renders into a RenderTexture, and AimMagnifier shows or hides the frame
 * and poses that camera on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Builds the info column for the current Part. The four cards go into _siInfoRoots slots
        /// 0–3 so they can be shown or hidden by index. The head and body texts are created empty
        /// and kept in fields to be filled later, and the finished column is registered in
        /// _panes[Part].
        /// </summary>
        private void BuildSiInfo(Transform content)
        {
            RectTransform col = VBox(content, 12, "SI Info");

            // IsHis switches both the chapter tag and the title between the history variant and
            // the SI-units variant.
            InfoHeader(col, IsHis ? "অধ্যায় ১ · ১.১" : "অধ্যায় ১ · ১.৩–১.৬ ও ১.১", MeasureContent.PartTags[Part],
                IsHis ? "পদার্থবিজ্ঞানের ক্রমবিকাশ: সময়রেখা" : "সাতটি মৌলিক রাশি ও উপসর্গ");

            RectTransform card = Block(col, "Unit Card", "নির্বাচিত একক");
            _siUnitHead = InfoText(card, "", 20, CInk, "Head");
            _siUnitBody = InfoText(card, "", 15, CInk, "Body");
            _siInfoRoots[0] = card.gameObject;

            RectTransform pre = Block(col, "Prefix Table", "উপসর্গের ছক");
            GridRow(pre, new[] { "প্রতীক", "নাম", "গুণক" }, true, out _);
            // Reads exactly the first 14 entries of MeasureContent.Prefixes, so that list must
            // hold at least 14.
            for (int i = 0; i < 14; i++)
            {
                var p = MeasureContent.Prefixes[i];
                // An empty symbol is shown as a dash so the cell is not blank, and the multiplier
                // column is produced from the exponent by Pow.
                GridRow(pre, new[] { p.sym == "" ? "–" : p.sym, p.name, Pow(p.exp) }, false, out _);
            }
            _siInfoRoots[1] = pre.gameObject;

            RectTransform lad = Block(col, "Ladder Card", "বড় থেকে ছোট");
            _siLadderBody = InfoText(lad, "", 16, CInk, "Body");
            _siInfoRoots[2] = lad.gameObject;

            RectTransform ev = Block(col, "Event Card", "সময়রেখা");
            _siEventHead = InfoText(ev, "", 20, CInk, "Head");
            _siEventBody = InfoText(ev, "", 15, CInk, "Body");
            // Only the history variant gets the era legend and the reflection note inside the
            // event card.
            if (IsHis)
            {
                // Each era becomes one TMP rich-text line with a coloured bullet, using e.col as
                // the hex after '#'. TrimEnd drops the final newline so the block ends without an
                // empty line.
                string ledger = "";
                foreach (var e in MeasureContent.Eras)
                    ledger += "<color=#" + e.col + ">●</color> " + e.name + "\n";
                InfoText(Block(ev, "Eras", ""), ledger.TrimEnd('\n'), 15, CInk, "Eras");

                InfoText(Block(ev, "Think", ""),
                    "<b>ভাবুন:</b> সময়ের অনুপাতের রেখায় প্রায় ২০০ খ্রিস্টপূর্ব থেকে ১৫০০ খ্রিস্টাব্দ পর্যন্ত ইউরোপে প্রায় কোনো বিন্দু নেই। এটিই \"অন্ধকার কাল\"। এ সময় ভারতীয়, মুসলিম ও চীনা সভ্যতা জ্ঞানচর্চা বাঁচিয়ে রেখেছিল। আবার ১৯০০ থেকে ১৯৪০ সালে বিন্দুগুলো কত ঘন। বিংশ শতাব্দীতে পদার্থবিজ্ঞানের বিস্ময়কর অগ্রগতির পক্ষে এটি একটি যুক্তি।",
                    15, CMuted, "Think");
            }
            _siInfoRoots[3] = ev.gameObject;

            // The chk, panel and dock members are lambdas, so they read _siSeen, _siConvKm,
            // _siSawBose and the pill and converter references only when invoked, not when this
            // flow is built. All three questions list their options with c = 0.
            _siQ = NewFlow(_siAsk, _siMsg,
                "চমৎকার! সব অনুমান যাচাই শেষ। এবার নিজের মতো করে আরও মেপে দেখুন।", SiUI,
                new Qs
                {
                    q = "নিচের কোনটি SI মৌলিক একক নয়?",
                    o = new[] { "নিউটন (N)", "কেলভিন (K)", "ক্যান্ডেলা (cd)" }, c = 0,
                    how = "\"SI একক\" মোডে চাকার অন্তত তিনটি অংশে চাপ দিয়ে দেখুন।",
                    chk = () => _siSeen.Count >= 3, panel = () => new[] { ChoiceAt(_siModePills, 0) },
                    ex = "মৌলিক একক সাতটি: s, m, kg, A, K, mol, cd। নিউটন (kg m s<sup>−2</sup>) একটি <b>লব্ধ একক</b>।"
                },
                new Qs
                {
                    q = "১ km = কত mm?",
                    o = new[] { "১০<sup>৬</sup> mm", "১০<sup>৩</sup> mm", "১০<sup>৯</sup> mm" }, c = 0,
                    how = "\"উপসর্গ\" মোডে কিলো থেকে মিলি-তে রূপান্তর করুন।",
                    chk = () => _siConvKm, panel = () => new[] { ChoiceAt(_siModePills, 1) }, dock = () => new[] { _siConvert },
                    ex = "কিলো = ১০<sup>৩</sup>, মিলি = ১০<sup>−৩</sup>; পার্থক্য ১০<sup>৬</sup>। তাই ১ km = ১০,০০,০০০ mm।"
                },
                new Qs
                {
                    q = "জগদীশচন্দ্র বসু বেতার তরঙ্গ নিয়ে কাজ দেখান কখন?",
                    o = new[] { "১৮৯৫ সালের দিকে", "১৯৫০ সালের দিকে", "১৭০০ সালের দিকে" }, c = 0,
                    how = "\"সময়রেখা\" মোডে গোলাপি পুঁতিটি খুঁজুন।",
                    chk = () => _siSawBose, panel = () => null,
                    ex = "১৮৯৫ সালে জগদীশচন্দ্র বসু বেতার তরঙ্গ পাঠিয়ে দেখান — মার্কনির আগেই।"
                });
            // The flow is always constructed but is dropped when predictions are turned off,
            // leaving _siQ null.
            if (!showPredictions)
                _siQ = null;

            _panes[Part] = col.gameObject;
        }

        /// <summary>
        /// Each access calls LitTex again with the current tableColor and tableGlow. The top colour
        /// is brightened by 1.3 and the emission is tableColor * tableGlow.
        /// </summary>
        private Material TableWood =>
            LitTex("table_wood_top4", Opaque(tableColor * 1.3f), 0.3f, WoodTex, new Vector2(2.5f, 1),
                Opaque(tableColor * tableGlow));

        private Material TableDark =>
            Lit("table_wood_dark2", Opaque(tableColor * 0.75f), 0.3f, 0, Opaque(tableColor * tableGlow * 0.6f));

        /// <summary>
        /// Multiplying a Unity Color by a float scales alpha too, so every scaled colour here
        /// passes through this to force alpha back to 1.
        /// </summary>
        private static Color Opaque(Color c)
        {
            return new Color(c.r, c.g, c.b, 1);
        }

        /// <summary>
        /// Builds the table under R with its top surface at y = 0: the top is 0.16 thick and
        /// centred at −0.08.
        /// </summary>
        private void WoodTable(Transform R, float w, float d)
        {
            // Writes the emission from the current tableColor and tableGlow onto the materials
            // returned by the two properties before any boxes use them.
            SetEmission(TableWood, Opaque(tableColor * tableGlow));
            SetEmission(TableDark, Opaque(tableColor * tableGlow * 0.6f));
            Box(R, "Table Top", TableWood, new Vector3(0, -0.08f, 0), new Vector3(w, 0.16f, d));
            // The apron is inset 0.25 on each side and shifted 0.05 in z.
            Box(R, "Table Apron", TableDark, new Vector3(0, -0.3f, 0.05f), new Vector3(w - 0.5f, 0.28f, d - 0.5f));
            for (int i = 0; i < 4; i++)
            {
                // i % 2 picks the x side and i < 2 picks the z side, giving the four corners
                // (−,−), (+,−), (−,+), (+,+), each inset 0.35. For w = 4, lx = ±1.65.
                float lx = (i % 2 == 0 ? -1 : 1) * (w * 0.5f - 0.35f);
                float lz = (i < 2 ? -1 : 1) * (d * 0.5f - 0.35f);
                // A leg centred at −1.6 with height 3 spans −3.1 to −0.1, so it reaches 0.06 into
                // the top slab, whose underside is at −0.16.
                Box(R, "Table Leg", TableDark, new Vector3(lx, -1.6f, lz), new Vector3(0.22f, 3.0f, 0.22f));
            }
        }

        private Texture2D BrushedTex => Persist("tex_brushed", () => NoiseTexture("Brushed", 256, 29, 1, 64, 0.22f,
            Color.white, new Color(0.78f, 0.8f, 0.83f), true));

        /// <summary>
        /// Sets both URP-style (_Smoothness, _BaseMap) and built-in Standard (_Glossiness,
        /// _MainTex) properties, each behind HasProperty, so the setup works whichever of these
        /// property sets the LitBase shader exposes.
        /// </summary>
        private Material MetalTex(string key, Color c, float smooth, float metal)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                Texture2D brush = BrushedTex;
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", brush);
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", brush);
                return m;
            });
        }

        /// <summary>
        /// Steel and satin differ only in darkening factor, smoothness and metallic value; both use
        /// the brushed texture.
        /// </summary>
        private Material SteelMat =>
            MetalTex("instrument_steel2", steelColor * 0.86f, 0.5f, 0.85f);

        private Material SatinMat =>
            MetalTex("instrument_satin2", steelColor * 0.78f, 0.42f, 0.8f);

        private Material DarkSteel =>
            Lit("instrument_dark_steel", Hex("5b636d"), 0.55f, 0.85f, Color.black);

        private Material Engrave =>
            Lit("engrave_black", engraveColor, 0.15f, 0, Color.black);

        private Material HintMat => Unlit("hint_green", hintColor);

        private Material BlackRubber =>
            Lit("rubber_pad", Hex("1f2226"), 0.2f, 0, Color.black);

        private Material FeltMat =>
            Lit("felt_green", Hex("2f6b4f"), 0.05f, 0, Color.black);

        /// <summary>
        /// Extrudes a 2D polygon along z from z0 to z1 into a closed mesh with two caps and one
        /// flat quad per edge.
        /// </summary>
        private static Mesh Prism(string name, Vector2[] poly, float z0, float z1)
        {
            var pts = new List<Vector3>();
            var nor = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tri = new List<int>();
            int n = poly.Length;

            // Shoelace sum, equal to twice the signed area. For the square (0,0),(1,0),(1,1),(0,1)
            // it is +2, meaning counter-clockwise.
            float area = 0;
            for (int i = 0; i < n; i++)
            {
                Vector2 p = poly[i], q = poly[(i + 1) % n];
                area += p.x * q.y - q.x * p.y;
            }
            // A negative area means clockwise input, so the order is reversed. P is always
            // counter-clockwise, which Ears and the outward side normals rely on.
            var P = new Vector2[n];
            for (int i = 0; i < n; i++)
                P[i] = area < 0 ? poly[n - 1 - i] : poly[i];

            // Cap f = 0 sits at z0 with a back normal and swaps the second and third index of each
            // triangle. Cap f = 1 keeps the ear order, so each cap faces along its own normal.
            for (int f = 0; f < 2; f++)
            {
                float z = f == 0 ? z0 : z1;
                int v0 = pts.Count;
                for (int i = 0; i < n; i++)
                {
                    pts.Add(new Vector3(P[i].x, P[i].y, z));
                    nor.Add(f == 0 ? Vector3.back : Vector3.forward);
                    // Planar UVs at 0.05 per unit, the same scale the side walls use.
                    uvs.Add(P[i] * 0.05f);
                }
                List<int> ear = Ears(P);
                for (int t = 0; t < ear.Count; t += 3)
                {
                    tri.Add(v0 + ear[t]);
                    tri.Add(v0 + (f == 0 ? ear[t + 2] : ear[t + 1]));
                    tri.Add(v0 + (f == 0 ? ear[t + 1] : ear[t + 2]));
                }
            }

            // Each edge gets its own four vertices so its normal stays flat and the corners shade
            // hard. (d.y, −d.x) is the right-hand perpendicular, which points outward for a
            // counter-clockwise polygon. For the edge (0,0)→(1,0) it is (0,−1).
            for (int i = 0; i < n; i++)
            {
                Vector2 a = P[i], b = P[(i + 1) % n];
                Vector2 d = (b - a).normalized;
                Vector3 out_ = new Vector3(d.y, -d.x, 0);
                int v = pts.Count;
                pts.Add(new Vector3(a.x, a.y, z0));
                pts.Add(new Vector3(b.x, b.y, z0));
                pts.Add(new Vector3(b.x, b.y, z1));
                pts.Add(new Vector3(a.x, a.y, z1));
                for (int k = 0; k < 4; k++) nor.Add(out_);
                // U runs along the edge length and v along the depth, both scaled by 0.05.
                float w = (b - a).magnitude * 0.05f;
                uvs.Add(new Vector2(0, 0));
                uvs.Add(new Vector2(w, 0));
                uvs.Add(new Vector2(w, (z1 - z0) * 0.05f));
                uvs.Add(new Vector2(0, (z1 - z0) * 0.05f));
                tri.Add(v);
                tri.Add(v + 1);
                tri.Add(v + 2);
                tri.Add(v);
                tri.Add(v + 2);
                tri.Add(v + 3);
            }

            Mesh mesh = new Mesh { name = name };
            mesh.SetVertices(pts);
            mesh.SetNormals(nor);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tri, 0);
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>Ear-clipping triangulation. Returns triangle indices (CCW).</summary>
        private static List<int> Ears(Vector2[] pts)
        {
            // idx holds the vertices not yet clipped. Each pass clips the first convex corner with
            // no other remaining vertex inside it, removes that corner's middle vertex, and starts
            // over. The n² guard bounds the loop, and a pass with no ear stops early, returning
            // only the triangles found so far. Fewer than three points yield an empty list, and
            // exactly three skip the loop.
            var idx = new List<int>();
            for (int i = 0; i < pts.Length; i++) idx.Add(i);
            var tris = new List<int>();
            int guard = pts.Length * pts.Length;
            while (idx.Count > 3 && guard-- > 0)
            {
                bool clipped = false;
                for (int i = 0; i < idx.Count; i++)
                {
                    int ia = idx[(i + idx.Count - 1) % idx.Count], ib = idx[i], ic = idx[(i + 1) % idx.Count];
                    Vector2 A = pts[ia], B = pts[ib], C = pts[ic];
                    float cross = (B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x);
                    // A near-zero or negative cross product marks a collinear or reflex corner for
                    // counter-clockwise input, which can't be an ear.
                    if (cross <= 1e-7f) continue;
                    bool inside = false;
                    foreach (int j in idx)
                    {
                        if (j == ia || j == ib || j == ic) continue;
                        if (InTri(pts[j], A, B, C))
                        {
                            inside = true;
                            break;
                        }
                    }
                    if (inside) continue;
                    tris.Add(ia);
                    tris.Add(ib);
                    tris.Add(ic);
                    idx.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped) break;
            }
            // The last remaining triangle is added only when clipping got all the way down to
            // three vertices.
            if (idx.Count == 3)
            {
                tris.Add(idx[0]);
                tris.Add(idx[1]);
                tris.Add(idx[2]);
            }
            return tris;
        }

        private static bool InTri(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            // S is the 2D cross product. The point counts as inside when it is on the left of or
            // on all three edges, so a vertex lying exactly on an edge also blocks that ear.
            float S(Vector2 u, Vector2 v, Vector2 w) => (v.x - u.x) * (w.y - u.y) - (v.y - u.y) * (w.x - u.x);
            return S(a, b, p) >= 0 && S(b, c, p) >= 0 && S(c, a, p) >= 0;
        }

        private static Mesh Strokes(string name, List<Rect> rects, float z)
        {
            // One mesh for all the engraved strokes: a few draw calls for the rail
            // instead of one per tick.
            var v = new List<Vector3>();
            // Each rect becomes one quad at depth z, all facing −z, with no UVs.
            var nrm = new List<Vector3>();
            var t = new List<int>();
            foreach (var r in rects)
            {
                int i = v.Count;
                v.Add(new Vector3(r.xMin, r.yMin, z));
                v.Add(new Vector3(r.xMax, r.yMin, z));
                v.Add(new Vector3(r.xMax, r.yMax, z));
                v.Add(new Vector3(r.xMin, r.yMax, z));
                for (int k = 0; k < 4; k++) nrm.Add(Vector3.back);
                t.Add(i); t.Add(i + 2); t.Add(i + 1);
                t.Add(i); t.Add(i + 3); t.Add(i + 2);
            }
            // UInt32 indices let the combined mesh exceed 65,535 vertices when there are many
            // ticks.
            Mesh m = new Mesh { name = name, indexFormat = IndexFormat.UInt32 };
            m.SetVertices(v);
            m.SetNormals(nrm);
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Strokes wrapped around a +x-axis cylinder of radius <paramref name="r"/>; rects are
        /// (x, along-circumference angle span) in metres. Subdivided along the span so the raking
        /// light catches the curved line where the face turns away.</summary>
        private static Mesh WrapStrokes(string name, List<Rect> rects, float r)
        {
            // The rect's y range goes straight into Sin and Cos as the angle. Angle 0 lies at (0,
            // 0, −r) facing −z, and it increases toward +y, matching the angle convention of XCyl
            // and Knurl.
            Vector3 P(float x, float a) => new Vector3(x, Mathf.Sin(a) * r, -Mathf.Cos(a) * r);
            Vector3 N(float a) => new Vector3(0, Mathf.Sin(a), -Mathf.Cos(a));
            var v = new List<Vector3>();
            var nrm = new List<Vector3>();
            var t = new List<int>();
            foreach (var rc in rects)
            {
                // One segment per 0.03 of span, at least one. A span of 0.1 gives 4 segments and
                // 10 vertices.
                int seg = Mathf.Max(1, Mathf.CeilToInt((rc.yMax - rc.yMin) / 0.03f));
                int i = v.Count;
                for (int k = 0; k <= seg; k++)
                {
                    float a = Mathf.Lerp(rc.yMin, rc.yMax, k / (float)seg);
                    v.Add(P(rc.xMin, a));
                    v.Add(P(rc.xMax, a));
                    nrm.Add(N(a));
                    nrm.Add(N(a));
                }
                for (int k = 0; k < seg; k++)
                {
                    // The vertices form a strip with two per step: q and q + 1 at step k, and q +
                    // 2 and q + 3 at step k + 1.
                    int q = i + k * 2;
                    t.Add(q); t.Add(q + 2); t.Add(q + 1);
                    t.Add(q + 1); t.Add(q + 2); t.Add(q + 3);
                }
            }
            Mesh m = new Mesh { name = name, indexFormat = IndexFormat.UInt32 };
            m.SetVertices(v);
            m.SetNormals(nrm);
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Open cylinder along +x from x0 to x1 with cap discs (for jaw legs and hubs).</summary>
        private static Mesh XCyl(string name, float r, float x0, float x1, int seg, bool caps = true)
        {
            // The side has seg + 1 rings, so the seam vertices are duplicated and v runs 0 to 1
            // without wrapping back. With seg = 24 the side has 50 vertices.
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var u = new List<Vector2>();
            var t = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2;
                Vector3 dir = new Vector3(0, Mathf.Sin(a), -Mathf.Cos(a));
                v.Add(new Vector3(x0, 0, 0) + dir * r);
                v.Add(new Vector3(x1, 0, 0) + dir * r);
                n.Add(dir);
                n.Add(dir);
                u.Add(new Vector2(0, i / (float)seg));
                u.Add(new Vector2((x1 - x0) * 0.05f, i / (float)seg));
            }
            for (int i = 0; i < seg; i++)
            {
                int k = i * 2;
                t.Add(k);
                t.Add(k + 2);
                t.Add(k + 1);
                t.Add(k + 1);
                t.Add(k + 2);
                t.Add(k + 3);
            }
            if (caps)
                for (int s = 0; s < 2; s++)
                {
                    // Each cap is a fan of one centre vertex and seg + 1 rim vertices. The x0 cap
                    // swaps the winding so it faces −x.
                    float xc = s == 0 ? x0 : x1;
                    Vector3 nrm = s == 0 ? Vector3.left : Vector3.right;
                    int c0 = v.Count;
                    v.Add(new Vector3(xc, 0, 0));
                    n.Add(nrm);
                    u.Add(new Vector2(.5f, .5f));
                    for (int i = 0; i <= seg; i++)
                    {
                        float a = i / (float)seg * Mathf.PI * 2;
                        v.Add(new Vector3(xc, Mathf.Sin(a) * r, -Mathf.Cos(a) * r));
                        n.Add(nrm);
                        u.Add(new Vector2(.5f + Mathf.Cos(a) * .5f, .5f + Mathf.Sin(a) * .5f));
                    }
                    for (int i = 0; i < seg; i++)
                    {
                        t.Add(c0);
                        t.Add(c0 + (s == 0 ? i + 2 : i + 1));
                        t.Add(c0 + (s == 0 ? i + 1 : i + 2));
                    }
                }
            Mesh m = new Mesh { name = name };
            m.SetVertices(v);
            m.SetNormals(n);
            m.SetUVs(0, u);
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            m.RecalculateTangents();
            return m;
        }

        /// <summary>
        /// Appends steps + 1 points from a0 to a1 degrees around c. A point within 0.001 of the
        /// previous one is skipped, so chained arcs don't create zero-length edges, which would
        /// give Prism a zero direction and a zero side normal.
        /// </summary>
        private static void Arc(List<Vector2> pts, Vector2 c, float r, float a0, float a1, int steps = 10)
        {
            for (int i = 0; i <= steps; i++)
            {
                float a = Mathf.Lerp(a0, a1, i / (float)steps) * Mathf.Deg2Rad;
                Vector2 p = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
                if (pts.Count > 0 && (pts[pts.Count - 1] - p).sqrMagnitude < 1e-6f) continue;
                pts.Add(p);
            }
        }

        /// <summary>
        /// Builds a cylindrical sleeve from 4·ridges flat facets with no caps or UVs. Of every four
        /// angle steps, two sit at r and two at 0.955·r, which forms the ridges. For example, 30
        /// ridges give 120 facets.
        /// </summary>
        private static Mesh Knurl(string name, float r, float x0, float x1, int ridges)
        {
            int seg = ridges * 4;
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var t = new List<int>();
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2, a1 = (i + 1) / (float)seg * Mathf.PI * 2;
                float r0 = i % 4 < 2 ? r : r * 0.955f, r1 = (i + 1) % 4 < 2 ? r : r * 0.955f;
                Vector3 d0 = new Vector3(0, Mathf.Sin(a0) * r0, -Mathf.Cos(a0) * r0);
                Vector3 d1 = new Vector3(0, Mathf.Sin(a1) * r1, -Mathf.Cos(a1) * r1);
                // The facet normal is perpendicular to the facet edge and to the x axis. It is
                // flipped when it points toward the axis, using the midpoint direction d0 + d1.
                Vector3 nrm = Vector3.Cross(d1 - d0, Vector3.right).normalized;
                if (Vector3.Dot(nrm, d0 + d1) < 0) nrm = -nrm;
                int q = v.Count;
                v.Add(d0 + Vector3.right * x0);
                v.Add(d1 + Vector3.right * x0);
                v.Add(d1 + Vector3.right * x1);
                v.Add(d0 + Vector3.right * x1);
                for (int k = 0; k < 4; k++) n.Add(nrm);
                t.Add(q); t.Add(q + 1); t.Add(q + 2);
                t.Add(q); t.Add(q + 2); t.Add(q + 3);
            }
            Mesh m = new Mesh { name = name };
            m.SetVertices(v);
            m.SetNormals(n);
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        private TextMeshPro Print(Transform parent, string text, Color c, float size, Vector3 pos,
            TextAlignmentOptions align = TextAlignmentOptions.Center, string objName = "Print")
        {
            // The colour is assigned again after Label and Flat, so the requested colour is what
            // the text ends with.
            TextMeshPro t = Flat(Label(parent, text, c, size, objName));
            NoOutline(t);
            t.alignment = align;
            t.color = c;
            t.transform.localPosition = pos;
            return t;
        }
        // ==================================================================
        //  MAGNIFIER
        // ==================================================================

        private void BuildMagnifier(Transform parent)
        {
            // _fresh is sampled right after each UiRect call and gates that element's one-time
            // layout and style.
            _magBox = UiRect("Magnifier", parent);
            bool fresh = _fresh;
            Image frame = Get<Image>(_magBox.gameObject);
            if (fresh)
            {
                LayoutElement le = Get<LayoutElement>(_magBox.gameObject);
                // Fixed 258 height with the width stretching to fill the row.
                le.minHeight = le.preferredHeight = 258;
                le.flexibleWidth = 1;
                frame.sprite = Round;
                frame.type = Image.Type.Sliced;
                frame.pixelsPerUnitMultiplier = 2.2857144f;
                frame.color = Hex("0a1120", 0.94f);
                frame.raycastTarget = false;
                Depth(frame, 1);
            }
            StrokeChild(_magBox, CGold, ActionPad);

            _magCap = Txt(_magBox, "আতশ কাচ · স্কেলের বড় ছবি", 16, CGold, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Caption");
            if (fresh)
            {
                RectTransform ct = _magCap.rectTransform;
                ct.anchorMin = new Vector2(0, 1);
                ct.anchorMax = new Vector2(1, 1);
                ct.pivot = new Vector2(.5f, 1);
                ct.anchoredPosition = new Vector2(0, -4);
                ct.sizeDelta = new Vector2(-24, 30);
                _magCap.textWrappingMode = TextWrappingModes.NoWrap;
            }

            RectTransform vw = UiRect("View", _magBox);
            bool vFresh = _fresh;
            _magImg = Get<RawImage>(vw.gameObject);
            if (vFresh)
            {
                vw.anchorMin = Vector2.zero;
                vw.anchorMax = Vector2.one;
                vw.offsetMin = new Vector2(6, 6);
                // The view is inset 6 on three sides and 38 at the top, below the caption, which
                // is 30 high and starts 4 from the top, so it ends at 34.
                vw.offsetMax = new Vector2(-6, -38);
                _magImg.raycastTarget = false;
                _magImg.color = Color.white;
            }

            // The frame starts hidden; only AimMagnifier turns it on.
            _magBox.gameObject.SetActive(false);
        }

        private void EnsureMagCam()
        {
            // The camera is created once and only in play mode. DontSave and the _owned list keep
            // it out of saved scenes and under this component's ownership.
            if (_magCam || !Application.isPlaying) return;
            var go = new GameObject("Magnifier Camera") { hideFlags = HideFlags.DontSave };
            go.transform.SetParent(transform, false);
            _owned.Add(go);
            _magCam = go.AddComponent<Camera>();
            _magCam.enabled = true;
            _magCam.clearFlags = CameraClearFlags.SolidColor;
            _magCam.backgroundColor = Color.Lerp(backgroundTop, backgroundBottom, 0.5f);
            // Only the lab's own layer is rendered, and depth −10 orders it before cameras with a
            // higher depth.
            _magCam.cullingMask = 1 << _layer;
            _magCam.allowHDR = false;
            _magCam.allowMSAA = true;
            _magCam.depth = -10;
            int w = Mathf.Max(64, magnifierResolution);
            // The height follows the magnifierSize aspect, with at least 64 by 36 and the divide
            // guarded against zero. For example, resolution 512 with size 16×9 gives 512×288.
            int h = Mathf.Max(36, Mathf.RoundToInt(w * magnifierSize.y / Mathf.Max(1, magnifierSize.x)));
            _magRT = Own(new RenderTexture(w, h, 24) { name = "Magnifier RT", antiAliasing = 4 });
            _magCam.targetTexture = _magRT;
            // The texture is linked to the image only here, so BuildMagnifier must already have
            // created _magImg.
            if (_magImg) _magImg.texture = _magRT;
        }

        /// <summary>Poses the headless camera to magnify the current measurement, or hides it.</summary>
        private void AimMagnifier(Vector3 focus, Vector3 normal, Vector3 up, float span, string caption)
        {
            // Visible only when the inspector switch, the runtime flag and play mode all agree.
            // SetActive is called only on a change, and when hidden the camera is disabled too.
            bool on = showMagnifier && _magOn && Application.isPlaying;
            if (_magBox && _magBox.gameObject.activeSelf != on)
                _magBox.gameObject.SetActive(on);
            if (!on)
            {
                if (_magCam && _magCam.enabled) _magCam.enabled = false;
                return;
            }

            EnsureMagCam();
            if (!_magCam) return;
            if (!_magCam.enabled) _magCam.enabled = true;
            // A null caption keeps the previous caption text.
            if (_magCap && caption != null) SetText(_magCap, caption);

            const float hFov = 22f * Mathf.Deg2Rad;
            // The visible half-height is 3·span / zoom, and the distance is chosen so the 22°
            // vertical view fits it exactly. For span 0.01 and zoom 4, pxH = 0.0075 and dist ≈
            // 0.0075 / tan 11° ≈ 0.0386.
            float pxH = Mathf.Max(1e-4f, span * 3f / Mathf.Max(1, magnifierZoom));
            float dist = pxH / Mathf.Tan(hFov * 0.5f);
            _magCam.fieldOfView = 22f;
            // Near and far scale with the distance, giving 0.0019 and 1.54 in that example, so
            // depth precision keeps up with the zoom.
            _magCam.nearClipPlane = dist * 0.05f;
            _magCam.farClipPlane = dist * 40f;
            // The camera sits on the normal through focus and looks back along it, with up setting
            // the roll.
            _magCam.transform.position = focus + normal.normalized * dist;
            _magCam.transform.rotation = Quaternion.LookRotation(-normal.normalized, up);
        }
    }
}
