/*
 * Draws the atomic-model lab's icons in code, with no image assets: each numeric id picks a list
 * of vector shapes and optional text labels, laid out on a 40×40 unit canvas where y grows
 * downward. Build is the single source for both outputs. Paint samples each pixel 4×4 times, asks
 * every shape whether it covers each sample, and blends the hits in list order into a Texture2D.
 * Texts runs the same Build only to collect the text labels, which Paint never draws. Path, Spiral
 * and Quad turn quadratic curves into point lists for the Lines and Poly shapes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    /// <summary>
    /// অ্যাটমিক মডেল ল্যাবের আইকনগুলো কোডে আঁকা হয় — কোনো এসেট নেই।
    /// </summary>
    internal static class AtomicModelIcons
    {
        // ── ভেক্টর আকার ───────────────────────────────────────────
        private static Color H(string hex, float a = 1f)
        {
            // The hex string is given without '#', so it is added here; the requested alpha then
            // replaces whatever alpha was parsed.
            ColorUtility.TryParseHtmlString("#" + hex, out var c);
            c.a = a;
            return c;
        }
        /// <summary>
        /// Returns a copy of the colour with its alpha replaced; used to fade the ink colour, for
        /// example to 0.4 for orbit outlines.
        /// </summary>
        private static Color A(Color c, float a) { c.a = a; return c; }
        private static Vector2 V(float x, float y) => new Vector2(x, y);

        /// <summary>
        /// Every shape is a pure hit test in icon units, and c is its fill colour; the subclass
        /// constructors set c.
        /// </summary>
        private abstract class Shape { public Color c; public abstract bool Hit(float x, float y); }

        private sealed class Disc : Shape   // উপবৃত্ত, কেন্দ্র (cx,cy), অর্ধ-অক্ষ (rx,ry)
        {
            private readonly float _cx, _cy, _rx, _ry;
            public Disc(float cx, float cy, float rx, float ry, Color c)
            { _cx = cx; _cy = cy; _rx = rx; _ry = ry; this.c = c; }
            /// <summary>
            /// Scales the offset by each semi-axis so the ellipse becomes the unit circle; a point
            /// is inside when the scaled distance is at most 1.
            /// </summary>
            public override bool Hit(float x, float y)
            {
                float dx = (x - _cx) / _rx, dy = (y - _cy) / _ry;
                return dx * dx + dy * dy <= 1f;
            }
        }

        private sealed class Ring : Shape   // উপবৃত্তাকার রিং, লাইনের পুরুত্ব w; dash > 0 হলে ঐ দৈর্ঘ্যের পর gap রেখে ভাঙা
        {
            private readonly float _cx, _cy, _rx, _ry, _w, _dash, _gap;
            public Ring(float cx, float cy, float rx, float ry, float w, Color c, float dash = 0, float gap = 0)
            { _cx = cx; _cy = cy; _rx = rx; _ry = ry; _w = w; _dash = dash; _gap = gap; this.c = c; }
            public override bool Hit(float x, float y)
            {
                float dx = x - _cx, dy = y - _cy;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                // e is the ellipse's normalised radius along the ray from the centre to the point,
                // so r / e is the distance from the centre to the ellipse edge along that same
                // ray.
                float e = Mathf.Sqrt(dx * dx / (_rx * _rx) + dy * dy / (_ry * _ry));
                // At the exact centre, e is zero and r / e would divide by zero; that point is
                // never on the ring.
                if (e < 1e-5f) return false;
                // Radial distance to the edge is checked against half the line width. For example,
                // for a circle of radius 17 with w = 1, a point at distance 17.4 gives r / e = 17,
                // a difference of 0.4 ≤ 0.5, so it is a hit.
                if (Mathf.Abs(r - r / e) > _w * 0.5f) return false;
                if (_dash <= 0) return true;
                float t = Mathf.Atan2(dy, dx);
                if (t < 0) t += Mathf.PI * 2f;
                // Arc length is approximated as the angle times the mean of the two semi-axes,
                // then folded into one dash-plus-gap period. With rx = ry = 17, dash 3 and gap 3,
                // an angle of 0.2 rad gives 3.4, and 3.4 % 6 = 3.4 ≥ 3, so that point falls in a
                // gap.
                return (t * (_rx + _ry) * 0.5f) % (_dash + _gap) < _dash;
            }
        }

        private sealed class Box : Shape    // গোলকোণা আয়তক্ষেত্র, stroke > 0 হলে কেবল ধার
        {
            private readonly float _cx, _cy, _hx, _hy, _r, _stroke;
            /// <summary>
            /// The constructor takes the top-left corner and the size, and stores the centre and
            /// half extents. The corner radius is capped at the smaller half extent, so Box(3, 8,
            /// 34, 24, 12) gets r = 12 and fully rounded short ends.
            /// </summary>
            public Box(float x, float y, float w, float h, float r, Color c, float stroke = 0)
            { _cx = x + w * 0.5f; _cy = y + h * 0.5f; _hx = w * 0.5f; _hy = h * 0.5f; _r = Mathf.Min(r, Mathf.Min(_hx, _hy)); _stroke = stroke; this.c = c; }
            public override bool Hit(float x, float y)
            {
                // The rectangle is shrunk by the corner radius, and the point is folded into one
                // quadrant. qx and qy are the offsets beyond the shrunk rectangle's edges.
                float qx = Mathf.Abs(x - _cx) - (_hx - _r), qy = Mathf.Abs(y - _cy) - (_hy - _r);
                // This is the signed distance to the rounded rectangle: negative inside, zero on
                // the border, and positive outside.
                float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                          + Mathf.Min(Mathf.Max(qx, qy), 0) - _r;
                // With a stroke, only points within half the stroke width of the border count.
                // Without one, the whole interior is filled.
                return _stroke > 0 ? Mathf.Abs(d) <= _stroke * 0.5f : d <= 0;
            }
        }

        private sealed class Lines : Shape  // ভাঙা রেখা, প্রতিটি অংশের দূরত্ব যাচাই
        {
            private readonly Vector2[] _p;
            private readonly float _w;
            /// <summary>
            /// Points are joined in order. Each consecutive pair is one segment with round ends of
            /// half width w/2, and a list of fewer than two points never hits.
            /// </summary>
            public Lines(float w, Color c, params Vector2[] p) { _p = p; _w = w; this.c = c; }
            public override bool Hit(float x, float y)
            {
                var q = new Vector2(x, y);
                float h = _w * 0.5f;
                for (int i = 0; i < _p.Length - 1; i++)
                {
                    var a = _p[i]; var ab = _p[i + 1] - a;
                    // Projects the point onto the segment and clamps the projection to its end
                    // points. The floor on the squared length avoids a division by zero when two
                    // consecutive points coincide.
                    float t = Mathf.Clamp01(Vector2.Dot(q - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-6f));
                    if ((a + ab * t - q).sqrMagnitude <= h * h) return true;
                }
                return false;
            }
        }

        private sealed class Poly : Shape   // রে কাস্টিং — even-odd ভরণ
        {
            private readonly Vector2[] _p;
            public Poly(Color c, Vector2[] p) { _p = p; this.c = c; }
            public override bool Hit(float x, float y)
            {
                bool inside = false;
                // j trails i by one, wrapping to the last point, so the closing edge from the last
                // point back to the first is tested too.
                for (int i = 0, j = _p.Length - 1; i < _p.Length; j = i++)
                {
                    var a = _p[i]; var b = _p[j];
                    // An edge counts only if it straddles the horizontal line through y, which
                    // also ensures that b.y - a.y is non-zero in the division. Each crossing to
                    // the right of the point flips inside, giving even-odd fill.
                    if ((a.y > y) != (b.y > y) &&
                        x < (b.x - a.x) * (y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                }
                return inside;
            }
        }

        /// <summary>Quadratic curve from the last point of pts through control c to end, added in 14 steps.</summary>
        private static void Quad(List<Vector2> pts, Vector2 c, Vector2 end)
        {
            // pts must already hold at least one point, which is used as the curve's start. That
            // start is not added again; only the 14 new points are appended.
            Vector2 a = pts[pts.Count - 1];
            const int N = 14;
            for (int i = 1; i <= N; i++)
            {
                float t = i / (float)N, u = 1f - t;
                // This is the quadratic Bézier formula (1-t)²a + 2(1-t)t·c + t²·end; at i = N, t =
                // 1, so the last point added equals end.
                pts.Add(u * u * a + 2f * u * t * c + t * t * end);
            }
        }

        private static Vector2[] Path(Vector2 start, params Vector2[] segs)
        {
            var pts = new List<Vector2> { start };
            // segs is read as (control, end) pairs with absolute coordinates, and any unpaired
            // trailing element is ignored.
            for (int i = 0; i + 1 < segs.Length; i += 2) Quad(pts, segs[i], segs[i + 1]);
            return pts.ToArray();
        }
        private static Vector2[] Spiral()
        {
            // প্রতিটি চারটি সংখ্যা: শেষ বিন্দু থেকে আপেক্ষিক নিয়ন্ত্রণ বিন্দু ও শেষ বিন্দু
            float[] d =
            {
                3, -1, 3, 2,     -1, 5, -6, 4,
                -7, -2, -6, -9,  2, -9, 11, -9,
                11, 1, 12, 12,   0, 12, -13, 14,
            };
            // The curve starts at the canvas centre. The 24 numbers form 6 segments, so the spiral
            // has 1 + 6 × 14 = 85 points.
            var pts = new List<Vector2> { V(20, 20) };
            for (int i = 0; i < d.Length; i += 4)
            {
                // The offsets are relative, so each segment's control and end points are measured
                // from the current last point of the curve.
                Vector2 p = pts[pts.Count - 1];
                Quad(pts, p + V(d[i], d[i + 1]), p + V(d[i + 2], d[i + 3]));
            }
            return pts.ToArray();
        }

        // ── প্রতিটি আইকনের আকার (40×40 ইউনিট, y নিচের দিকে) ─────────────
        private static List<Shape> Build(int id, Color ink, List<IconText> texts)
        {
            // List order is draw order, so shapes added later are blended over earlier ones. Ids
            // with no case, such as 17 or 30, return an empty list and paint a fully transparent
            // texture.
            var s = new List<Shape>();
            switch (id)
            {
                case 0:
                    s.Add(new Disc(20, 20, 6, 6, H("f5b301")));
                    s.Add(new Ring(20, 20, 17, 8, 1, A(ink, .4f)));
                    s.Add(new Disc(37, 20, 3, 3, H("3a86ff")));
                    break;
                case 1:
                    s.Add(new Disc(20, 20, 2, 2, H("555555")));
                    s.Add(new Lines(1.5f, ink, V(20, 20), V(33, 9)));
                    s.Add(new Disc(34, 8, 4, 4, H("8d6e63")));
                    s.Add(new Ring(20, 20, 17, 17, 1, A(ink, .4f), 3, 3));
                    break;
                case 2:
                    s.Add(new Box(3, 8, 34, 24, 12, H("2e7d32", .8f)));
                    s.Add(new Disc(20, 20, 1.4f, 1.4f, Color.white));
                    break;
                case 3:
                    s.Add(new Box(18, 4, 4, 32, 0, H("d4a017")));
                    s.Add(new Lines(1, A(ink, .5f), V(2, 12), V(38, 12)));
                    s.Add(new Lines(1, A(ink, .5f), V(2, 20), V(38, 20)));
                    s.Add(new Lines(1, A(ink, .5f), V(2, 28), V(38, 28)));
                    s.Add(new Lines(1.5f, H("e53935"), V(20, 20), V(4, 32)));
                    break;
                case 4:
                    // This begins as a closed outline: a straight edge from (20,36) to (10,14),
                    // then a curve through control (20,6) to (30,14). Poly closes it back to
                    // (20,36).
                    var hcl = new List<Vector2> { V(20, 36), V(10, 14) };
                    Quad(hcl, V(20, 6), V(30, 14));
                    s.Add(new Poly(H("ef6c00"), hcl.ToArray()));
                    s.Add(new Lines(2, ink, V(20, 6), V(20, 2)));
                    break;
                case 5:
                    s.Add(new Disc(20, 20, 18, 16, H("4dabf7", .25f)));
                    s.Add(new Lines(1.8f, H("1c7ed6"), Spiral()));
                    s.Add(new Disc(20, 20, 2.2f, 2.2f, ink));
                    break;
                case 6: // বৃত্ত + উপরে '?'
                    s.Add(new Ring(20, 20, 14, 14, 1, A(ink, .4f)));
                    s.Add(new Disc(20, 20, 4, 4, H("e53935")));
                    texts.Add(new IconText { text = "?", pos = V(20, 7), size = 9, color = ink });
                    break;
                case 7:
                    s.Add(new Box(8, 3, 24, 34, 2, A(ink, .5f), 1));
                    s.Add(new Lines(1, A(ink, .5f), V(8, 13), V(32, 13)));
                    s.Add(new Lines(1, A(ink, .5f), V(8, 23), V(32, 23)));
                    s.Add(new Box(15, 25, 10, 9, 0, H("f06aa8")));
                    break;
                case 8:
                    s.Add(new Lines(2, ink, V(2, 36), V(18, 22)));
                    s.Add(new Lines(2, ink, V(20, 36), V(25, 36), V(25, 30), V(30, 30), V(30, 24), V(35, 24), V(35, 18), V(39, 18)));
                    s.Add(new Disc(11, 26, 2.6f, 2.6f, H("ff922b")));
                    s.Add(new Disc(27.5f, 27, 2.6f, 2.6f, H("3a86ff")));
                    break;
                case 9:
                    s.Add(new Disc(12, 14, 8, 8, H("c0c0c0")));
                    s.Add(new Disc(28, 14, 8, 8, H("d4a017")));
                    s.Add(new Disc(20, 30, 8, 8, H("c0c0c0")));
                    // Each label's pos equals the centre of the disc drawn for it above.
                    texts.Add(new IconText { text = "১", pos = V(12, 14), size = 10, color = H("333333") });
                    texts.Add(new IconText { text = "২", pos = V(28, 14), size = 10, color = H("333333") });
                    texts.Add(new IconText { text = "৫", pos = V(20, 30), size = 10, color = H("333333") });
                    break;
                case 10:
                    s.Add(new Box(4, 32, 32, 4, 1, A(ink, .55f)));
                    // Path turns four (control, end) pairs into curves starting at (12,32), and
                    // Poly closes the last end back to the start.
                    s.Add(new Poly(H("4dabf7"), Path(V(12, 32), V(10, 22), V(15, 16), V(15, 24), V(20, 26), V(19, 18), V(24, 12), V(25, 22), V(28, 32))));
                    s.Add(new Poly(H("ffb300"), Path(V(16, 32), V(16, 26), V(20, 22), V(22, 27), V(24, 32))));
                    break;
                case 11:
                    s.Add(new Box(2, 2, 36, 36, 6, H("1a1b2e")));
                    s.Add(new Poly(H("9cf6a0"), new[] { V(20, 8), V(23, 16), V(32, 16), V(25, 21), V(28, 30), V(20, 25), V(12, 30), V(15, 21), V(8, 16), V(17, 16) }));
                    break;
                case 13:
                    s.Add(new Box(3, 3, 34, 34, 3, H("d9a066")));
                    s.Add(new Box(6, 6, 28, 28, 0, H("f3d9a4")));
                    s.Add(new Disc(20, 20, 3, 3, H("e53935")));
                    s.Add(new Disc(14, 15, 2.5f, 2.5f, H("222222")));
                    // Each grey disc is followed by a slightly smaller white disc at the same
                    // centre, so only a thin grey rim of width 0.4 stays visible.
                    s.Add(new Disc(26, 15, 2.7f, 2.7f, H("999999")));
                    s.Add(new Disc(26, 15, 2.3f, 2.3f, Color.white));
                    s.Add(new Disc(15, 26, 2.7f, 2.7f, H("999999")));
                    s.Add(new Disc(15, 26, 2.3f, 2.3f, Color.white));
                    s.Add(new Disc(26, 26, 2.5f, 2.5f, H("222222")));
                    break;
                case 14:
                    s.Add(new Box(0, 0, 40, 40, 4, H("1a1b2e")));
                    s.Add(new Disc(10, 14, 2.2f, 2.2f, H("fff6c2")));
                    s.Add(new Disc(30, 14, 2.2f, 2.2f, H("fff6c2")));
                    s.Add(new Disc(20, 30, 2.6f, 2.6f, H("fff6c2")));
                    s.Add(new Lines(.8f, H("fff6c2", .7f), V(10, 17), V(19, 28)));
                    s.Add(new Lines(.8f, H("fff6c2", .7f), V(30, 17), V(21, 28)));
                    break;
                case 15:
                    s.Add(new Ring(20, 20, 17, 10, 1.8f, H("ff922b")));
                    s.Add(new Disc(11, 20, 1.8f, 1.8f, ink));
                    s.Add(new Disc(29, 20, 1.8f, 1.8f, ink));
                    s.Add(new Lines(.8f, ink, V(11, 20), V(20, 10), V(29, 20)));
                    break;
                case 16: // খাড়া আয়তক্ষেত্র + নিম্নমুখী তীর
                    s.Add(new Box(10, 3, 20, 34, 4, ink, 1.6f));
                    s.Add(new Lines(2, H("1b7f4b"), V(20, 12), V(20, 24)));
                    s.Add(new Lines(2, H("1b7f4b"), V(15, 19), V(20, 24), V(25, 19)));
                    break;
                case 20:
                    s.Add(new Ring(20, 20, 17, 6.5f, 1.8f, H("9fb3ff")));
                    s.Add(new Ring(20, 20, 6.5f, 17, 1.8f, H("9fb3ff")));
                    s.Add(new Disc(20, 20, 4, 4, H("e53950")));
                    s.Add(new Disc(36, 20, 2.4f, 2.4f, H("4dabf7")));
                    s.Add(new Disc(20, 4, 2.4f, 2.4f, H("4dabf7")));
                    break;
                case 21: // আটটি রশ্মিসহ বৃত্ত
                    for (int i = 0; i < 8; i++)
                    {
                        // The eight rays are 45° apart. Each one runs from radius 11 to radius 17,
                        // outside the filled radius-8 disc added after the loop.
                        float t = i * Mathf.PI / 4f;
                        s.Add(new Lines(2.2f, H("ffb300"), V(20 + 11 * Mathf.Cos(t), 20 + 11 * Mathf.Sin(t)), V(20 + 17 * Mathf.Cos(t), 20 + 17 * Mathf.Sin(t))));
                    }
                    s.Add(new Disc(20, 20, 8, 8, H("ffb300")));
                    break;
                case 22: // বৃত্তচাপ + তীরের মাথা
                    var arc = new List<Vector2>();
                    for (int k = 0; k <= 30; k++)
                    {
                        // Steps from 40° in 9° increments over 31 points, so the arc ends at 310°
                        // and leaves a 90° opening where the arrowhead polygon sits.
                        float t = (40 + k * 9) * Mathf.Deg2Rad;
                        arc.Add(V(20 + 13 * Mathf.Cos(t), 20 + 13 * Mathf.Sin(t)));
                    }
                    s.Add(new Lines(3, ink, arc.ToArray()));
                    s.Add(new Poly(ink, new[] { V(29, 6), V(33, 17), V(22, 14) }));
                    break;
                case 23:
                    s.Add(new Ring(20, 20, 13, 13, 1.6f, H("9fb3ff")));
                    s.Add(new Disc(20, 20, 4, 4, H("e53950")));
                    s.Add(new Disc(33, 20, 2.6f, 2.6f, H("4dabf7")));
                    break;
                case 24:
                    s.Add(new Ring(20, 20, 13, 13, 1.6f, H("9fb3ff")));
                    s.Add(new Disc(20, 20, 4.5f, 4.5f, H("e53950")));
                    s.Add(new Disc(33, 20, 2.6f, 2.6f, H("4dabf7")));
                    s.Add(new Disc(7, 20, 2.6f, 2.6f, H("4dabf7")));
                    s.Add(new Lines(1, H("ff6b6b"), V(9.5f, 20), V(16, 20)));
                    break;
                case 25:
                    s.Add(new Ring(20, 20, 17, 9, 1.8f, H("ff922b")));
                    s.Add(new Ring(20, 20, 11, 11, 1.2f, H("74c0fc")));
                    s.Add(new Disc(13, 20, 3, 3, H("e53950")));
                    break;
                case 26:
                    s.Add(new Lines(1.8f, H("74c0fc"), Spiral()));
                    s.Add(new Disc(20, 20, 3, 3, H("e53950")));
                    break;
                case 29:
                    s.Add(new Disc(20, 16, 10, 10, H("ffd43b")));
                    s.Add(new Box(15, 24, 10, 6, 1.5f, H("ffd43b")));
                    s.Add(new Box(15, 31, 10, 3, 1.2f, H("c9b37a")));
                    s.Add(new Box(16.5f, 35, 7, 2.5f, 1, H("c9b37a")));
                    s.Add(new Lines(1.2f, H("fff3bf"), V(16, 13), V(19, 9)));
                    break;
                case 27: // pause
                    s.Add(new Box(11, 9, 6, 22, 2, ink));
                    s.Add(new Box(23, 9, 6, 22, 2, ink));
                    break;
                case 28: // play
                    s.Add(new Poly(ink, new[] { V(13, 8), V(31, 20), V(13, 32) }));
                    break;
                case 12: // কেন্দ্র থেকে পাঁচ রঙের রশ্মি
                    s.Add(new Lines(2, H("e53935"), V(20, 20), V(20, 5)));
                    s.Add(new Lines(2, H("43a047"), V(20, 20), V(33, 12)));
                    s.Add(new Lines(2, H("1e88e5"), V(20, 20), V(33, 28)));
                    s.Add(new Lines(2, H("fdd835"), V(20, 20), V(7, 28)));
                    s.Add(new Lines(2, H("8e24aa"), V(20, 20), V(7, 12)));
                    break;
            }
            return s;
        }

        internal struct IconText { public string text; public Vector2 pos; public float size; public Color color; }

        /// <summary>
        /// Build is run only to fill the text list, and its shapes are thrown away. Each label's
        /// pos is in the same 40-unit, y-down space as the shapes.
        /// </summary>
        internal static List<IconText> Texts(int id, Color ink)
        {
            var texts = new List<IconText>();
            Build(id, ink, texts);
            return texts;
        }

        /// <summary>
        /// ৪×৪ সুপারস্যাম্পলিং করে আইকনটি টেক্সচারে আঁকে, যাতে প্রান্ত মসৃণ থাকে।
        /// আইকনের ইউনিটে y নিচের দিকে বাড়ে; টেক্সচারের পিক্সেল (0,0) নিচ-বাম।
        /// </summary>
        internal static Texture2D Paint(int id, Color ink, int size = 96)
        {
            // The text list passed here is discarded, so labels such as '?' or the digits never
            // appear in the texture.
            var s = Build(id, ink, new List<IconText>());
            // At the default size of 96, each pixel covers about 0.417 units.
            float du = 40f / size;  // প্রতি পিক্সেলে কত ইউনিট
            var pix = new Color[size * size];
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float r = 0f, g = 0f, b = 0f, a = 0f;
                for (int sy = 0; sy < 4; sy++)
                for (int sx = 0; sx < 4; sx++)
                {
                    // The sub-sample offsets are 0.125, 0.375, 0.625 and 0.875 of a pixel, placing
                    // the 16 samples evenly inside it.
                    float u = (x + (sx + 0.5f) / 4f) * du;
                    // Pixel rows count upward from the bottom while icon y counts downward, so the
                    // row is subtracted from size to flip the image vertically.
                    float v = (size - (y + (sy + 0.5f) / 4f)) * du;
                    float br = 0, bg = 0, bb = 0, ba = 0;   // পরের আকার আগেরটির উপরে মেশে
                    foreach (var sh in s)
                        if (sh.Hit(u, v))
                        {
                            float na = sh.c.a;
                            // This is the "over" operator on premultiplied values: the new colour
                            // times its alpha, plus whatever lay beneath, weakened by 1 - alpha.
                            br = sh.c.r * na + br * (1f - na);
                            bg = sh.c.g * na + bg * (1f - na);
                            bb = sh.c.b * na + bb * (1f - na);
                            ba = na + ba * (1f - na);
                        }
                    // The premultiplied results of all 16 samples are summed, so coverage and
                    // colour are averaged together.
                    r += br; g += bg; b += bb; a += ba;
                }
                a /= 16f;
                // The summed colour is divided by 16 and then by the averaged alpha, which undoes
                // the premultiplication. For example, a pixel half covered by opaque red sums to r
                // = 8 and a = 8, giving a = 0.5 and r = 8/16/0.5 = 1. Pixels with near-zero alpha
                // become fully transparent rather than dividing by almost zero.
                pix[y * size + x] = a > 1e-4f
                    ? new Color(r / 16f / a, g / 16f / a, b / 16f / a, a)
                    : new Color(0, 0, 0, 0);
            }
            // The texture is built without mipmaps. Clamp wrapping keeps bilinear filtering from
            // pulling in colour from the opposite edge.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear,
                name = "AtomIcon" + id,
            };
            // pix is filled row by row from the bottom, matching the order SetPixels expects for
            // size × size pixels.
            tex.SetPixels(pix);
            // Apply uploads the pixels to the GPU. The false argument skips mipmap generation,
            // which fits a texture created without mipmaps.
            tex.Apply(false);
            return tex;
        }
    }
}
