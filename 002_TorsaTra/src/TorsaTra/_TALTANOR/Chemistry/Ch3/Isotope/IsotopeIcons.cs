/*
 * Builds small flat icons out of analytic shapes placed in a 40-unit square, then rasterises them
 * into textures. Paint is the entry point. It asks Build for the shape list of one numbered
 * picture. For each texture pixel it then takes 4x4 sub-samples, asks every shape whether it
 * covers each sample, and composites the covering shapes in list order. Each Shape subclass only
 * answers a point-in-shape test, and the helpers Arrow, Nucleus and Wedge append several shapes at
 * once. There are no static fields, so each Paint call builds a fresh shape list and a fresh
 * texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    /// <summary>
    /// Flat-style icons for the isotope chapter, drawn from simple shapes
    /// instead of picture files and rasterised on demand.
    /// </summary>
    static class IsotopeIcons
    {
        /// <summary>
        /// Ids of the pause and play pictures, matching cases 10 and 11 of Build.
        /// </summary>
        internal const int Pause = 10, Play = 11;
        /// <summary>
        /// Prefixes "#" for TryParseHtmlString and ignores its success flag; the alpha argument
        /// then replaces whatever alpha the string gave, so H("ff4d6d", 0.5f) is that colour at
        /// half opacity.
        /// </summary>
        static Color H(string hex, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + hex, out Color c);
            c.a = a;
            return c;
        }
        /// <summary>
        /// Color is a struct, so this returns a changed copy and leaves the caller's colour alone;
        /// A(ink, 0.5f) is ink at half opacity.
        /// </summary>
        static Color A(Color c, float a) { c.a = a; return c; }

        // ---- shapes, hit-tested in the 40x40 drawing space ----
        abstract class Shape { public Color c; public abstract bool Hit(float x, float y); }

        /// <summary>
        /// Filled axis-aligned ellipse with radii rx and ry.
        /// </summary>
        sealed class Disc : Shape
        {
            readonly float _cx, _cy, _rx, _ry;
            public Disc(float cx, float cy, float rx, float ry, Color c)
            { _cx = cx; _cy = cy; _rx = rx; _ry = ry; this.c = c; }
            public override bool Hit(float x, float y)
            {
                // Offsets are divided by the radii so the test becomes the unit circle; for
                // Disc(8, 20, 3, 2), the point (10, 20) gives dx = 0.667, dy = 0, sum 0.44, so it
                // is inside.
                float dx = (x - _cx) / _rx, dy = (y - _cy) / _ry;
                return dx * dx + dy * dy <= 1f;
            }
        }

        /// <summary>
        /// Elliptical outline of width w, centred on the ellipse curve so half the width lies
        /// inside and half outside.
        /// </summary>
        sealed class Ring : Shape
        {
            readonly float _cx, _cy, _rx, _ry, _w;
            public Ring(float cx, float cy, float rx, float ry, float w, Color c)
            { _cx = cx; _cy = cy; _rx = rx; _ry = ry; _w = w; this.c = c; }
            public override bool Hit(float x, float y)
            {
                // measure against the ellipse's own normalised axes
                float dx = x - _cx, dy = y - _cy;
                // s is the true distance from the centre; t is how many ellipse radii that is in
                // this direction, so s / t is the distance to the curve along the same ray and the
                // difference is the radial gap.
                float s = Mathf.Sqrt(dx * dx + dy * dy);
                float t = Mathf.Sqrt(dx * dx / (_rx * _rx) + dy * dy / (_ry * _ry));
                // At the centre s / t would divide by zero, so the centre point counts as outside.
                if (t < 1e-5f) return false;
                // For a circle of radius 15 and width 2, a point at distance 16 gives t = 16/15, s
                // / t = 15, gap 1 <= 1, a hit; at distance 16.5 the gap is 1.5, a miss.
                return Mathf.Abs(s - s / t) <= _w * 0.5f;
            }
        }

        /// <summary>
        /// Rounded rectangle given by its top-left corner, width and height; filled, or an outline
        /// band when stroke &gt; 0.
        /// </summary>
        sealed class Box : Shape
        {
            readonly float _cx, _cy, _hx, _hy, _r, _stroke;
            public Box(float x, float y, float w, float h, float r, Color c, float stroke = 0f)
            { _cx = x + w * 0.5f; _cy = y + h * 0.5f; _hx = w * 0.5f; _hy = h * 0.5f; _r = Mathf.Min(r, Mathf.Min(_hx, _hy)); _stroke = stroke; this.c = c; }
            public override bool Hit(float x, float y)
            {
                // Signed-distance test: q is how far the point lies beyond the inner rectangle
                // shrunk by the radius, and d is negative inside and zero on the edge. For Box(3,
                // 10, 15, 24, 4) the centre is (10.5, 22), the halves are 7.5 and 12, and r is 4;
                // the point (18, 22) gives qx = 4, qy = -8, d = 0, which is on the edge.
                float qx = Mathf.Abs(x - _cx) - (_hx - _r);
                float qy = Mathf.Abs(y - _cy) - (_hy - _r);
                float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) + Mathf.Min(Mathf.Max(qx, qy), 0f) - _r;
                // The outline band straddles the edge, so half the stroke extends past the box's
                // nominal size.
                return _stroke > 0 ? Mathf.Abs(d) <= _stroke * 0.5f : d <= 0f;
            }
        }

        /// <summary>
        /// Open polyline of thickness w through consecutive points; closed outlines repeat the
        /// first point at the end, as the beaker and the pans do.
        /// </summary>
        sealed class Lines : Shape
        {
            readonly Vector2[] _p;
            readonly float _w;
            public Lines(float w, Color c, params Vector2[] p) { _p = p; _w = w; this.c = c; }
            public override bool Hit(float x, float y)
            {
                var q = new Vector2(x, y);
                float half = _w * 0.5f;
                // With fewer than two points the loop does not run and nothing is hit.
                for (int i = 0; i < _p.Length - 1; i++)
                {
                    Vector2 a = _p[i], b = _p[i + 1];
                    Vector2 ab = b - a;
                    // u projects the point onto the segment, clamped to 0..1 so the ends act as
                    // round caps; the floor on the squared length keeps coincident points from
                    // dividing by zero.
                    float u = Mathf.Clamp01(Vector2.Dot(q - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-6f));
                    if ((a + ab * u - q).sqrMagnitude <= half * half) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Filled polygon tested with the even-odd crossing rule, so the winding direction of the
        /// points does not matter.
        /// </summary>
        sealed class Poly : Shape
        {
            readonly Vector2[] _p;
            public Poly(Color c, Vector2[] p) { _p = p; this.c = c; }
            public override bool Hit(float x, float y)
            {
                bool inside = false;
                for (int i = 0, j = _p.Length - 1; i < _p.Length; j = i++)
                {
                    Vector2 a = _p[i], b = _p[j];
                    // An edge toggles the flag when it straddles the horizontal through y and
                    // crosses it right of x; the straddle test guarantees a.y differs from b.y, so
                    // the denominator is never zero.
                    if ((a.y > y) != (b.y > y) && x < (b.x - a.x) * (y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                }
                return inside;
            }
        }

        // ---- the drawing space is 40 units square ----
        static Vector2 V(float x, float y) { return new Vector2(x, y); }

        // vertical arrow from y0 to y1 with its head at y1
        static void Arrow(List<Shape> s, float x, float y0, float y1, Color c)
        {
            s.Add(new Lines(1.6f, c, V(x, y0), V(x, y1)));
            // Paint flips rows so drawing-space y grows downward, and y1 < y0 therefore points up.
            // For x = 20, y0 = 30, y1 = 10: dir = 1, the head base runs from x 17.4 to 22.6 at y
            // 13.2, and the tip sits at y 9.04, just past the shaft end.
            float dir = y1 < y0 ? 1 : -1, e = y1;
            s.Add(new Poly(c, new[] { V(x - 2.6f, e + 3.2f * dir), V(x, e - 3.2f * dir * 0.3f), V(x + 2.6f, e + 3.2f * dir) }));
        }

        // small round nuclei on a spiral; protons red, others grey, extra ones haloed
        static void Nucleus(List<Shape> s, float cx, float cy, float r, int count, int protons, int extra)
        {
            for (int i = 0; i < count; i++)
            {
                // This reduces to r * 1.25 * sqrt(i + 0.5), so the spiral widens with the square
                // root of the index; a single particle sits exactly at the centre.
                float rr = count == 1 ? 0f : r * 1.25f * Mathf.Sqrt((i + 0.5f) / count) * Mathf.Sqrt(count);
                // The golden angle in radians, which spreads successive particles evenly around
                // the spiral.
                float a = i * 2.39996f;
                float x = cx + rr * Mathf.Cos(a), y = cy + rr * Mathf.Sin(a);
                // Only the first count - extra particles can be protons. For count 5, protons 2,
                // extra 0, indices 0 and 3 qualify (7 % 5 = 2, 21 % 5 = 1). When count equals
                // extra, i < 0 fails first, so the modulo by zero is never reached.
                bool isProton = i < count - extra && (i * 7) % (count - extra) < protons;
                // The halo is added before the particle's own disc, so the core draws over it and
                // leaves a 0.9-wide ring.
                if (i >= count - extra) s.Add(new Disc(x, y, r + 0.9f, r + 0.9f, H("f06aa8", 1f)));
                s.Add(new Disc(x, y, r, r, isProton ? H("ff4d6d", 1f) : H("aab3c5", 1f)));
            }
        }

        // pie wedge
        static void Wedge(List<Shape> s, float cx, float cy, float r, float a0, float a1, Color c)
        {
            // Fan polygon made of the centre plus n + 1 = 9 points along the arc from a0 to a1
            // (angles in radians).
            var pts = new List<Vector2> { V(cx, cy) };
            int n = 8;
            for (int i = 0; i <= n; i++)
            {
                float a = Mathf.Lerp(a0, a1, i / (float)n);
                pts.Add(V(cx + r * Mathf.Cos(a), cy + r * Mathf.Sin(a)));
            }
            s.Add(new Poly(c, pts.ToArray()));
        }

        // ---- one shape list per picture, in draw order ----
        static List<Shape> Build(int id, Color ink)
        {
            // Later shapes composite over earlier ones; an id with no case returns an empty list,
            // which Paint turns into a fully transparent texture.
            var s = new List<Shape>();
            switch (id)
            {
            // 0 atom: two orbits around a nucleus, two electrons
            case 0:
            {
                s.Add(new Ring(20, 20, 17, 6.5f, 1.6f, H("9fb3ff", 0.8f)));
                // Same orbit rotated a quarter turn and drawn fainter, crossing the first at four
                // points.
                s.Add(new Ring(20, 20, 6.5f, 17, 1.6f, H("9fb3ff", 0.5f)));
                Nucleus(s, 20, 20, 2.6f, 5, 2, 0);
                s.Add(new Disc(37, 20, 2.3f, 2.3f, H("4dabf7", 1f)));
                s.Add(new Disc(20,  3.5f, 2.3f, 2.3f, H("4dabf7", 1f)));
            }
                break;
            // 1 same Z, different A: a row of nuclei with growing extra particles
            case 1:
            {
                Nucleus(s, 7, 20, 2.4f, 1, 1, 0);
                // Two particles with one extra: index 0 is red (0 % 1 = 0 < 1) and index 1 is grey
                // with a halo.
                Nucleus(s, 19, 20, 2.4f, 2, 1, 1);
                Nucleus(s, 32, 20, 2.4f, 3, 1, 2);
                s.Add(new Lines(1.2f, A(ink, 0.5f), V(3, 33), V(37, 33))); // shelf
            }
                break;
            // 2 two blocks with outlined tops and a small marker on the right
            case 2:
            {
                s.Add(new Box(3, 10, 15, 24, 4, H("4dabf7", 1f)));
                s.Add(new Box(22, 10, 15, 24, 4, H("4dabf7", 1f)));
                s.Add(new Box(6, 6, 9, 6, 2, H("1c7ed6", 1f), 1.6f));
                s.Add(new Box(25, 6, 9, 6, 2, H("1c7ed6", 1f), 1.6f));
                // These last two boxes overlap the right outline and are drawn over it.
                s.Add(new Box(25, 5, 9, 8, 1, H("ff922b", 1f)));
                s.Add(new Box(27, 2, 9, 6, 1, H("e8590c", 1f)));
            }
                break;
            // 3 balance: post, beam, two hanging pans with their loads
            case 3:
            {
                s.Add(new Lines(2f, ink, V(20, 6), V(20, 32)));                                   // post
                s.Add(new Lines(2f, ink, V(8, 12), V(32, 12)));                                   // beam
                // Each pan path returns to its hanging point, making a closed triangular outline.
                s.Add(new Lines(1.4f, A(ink, 0.8f), V(8, 12), V(3, 22), V(13, 22), V(8, 12)));    // left pan
                s.Add(new Lines(1.4f, A(ink, 0.8f), V(32, 12), V(27, 22), V(37, 22), V(32, 12))); // right pan
                s.Add(new Disc(8, 20, 3, 2, H("ff4d6d", 1f)));
                s.Add(new Box(28, 18, 3, 3, 0.5f, H("ff922b", 1f)));
                s.Add(new Box(32, 18, 3, 3, 0.5f, H("ff922b", 1f)));
                s.Add(new Box(14, 32, 12, 4, 1, ink));                                            // base
                s.Add(new Poly(H("f06aa8", 1f), new[] { V(17, 4), V(23, 4), V(20, 9) }));         // pointer
            }
                break;
            // 4 beaker holding a mixture of two kinds of particles
            case 4:
            {
                // Translucent fill first so the outline drawn next sits on top of it.
                s.Add(new Poly(A(ink, 0.25f), new[] { V(6, 14), V(34, 14), V(31, 36), V(9, 36) }));
                s.Add(new Lines(1.6f, ink, V(6, 14), V(34, 14), V(31, 36), V(9, 36), V(6, 14)));
                s.Add(new Disc(13, 24, 2, 2, H("4dabf7", 1f)));
                s.Add(new Disc(18, 28, 2, 2, H("4dabf7", 1f)));
                s.Add(new Disc(14, 31, 2, 2, H("4dabf7", 1f)));
                s.Add(new Disc(21, 22, 2, 2, H("4dabf7", 1f)));
                s.Add(new Disc(24, 30, 2, 2, H("4dabf7", 1f)));
                s.Add(new Disc(17, 19, 2, 2, H("4dabf7", 1f)));
                s.Add(new Disc(27, 24, 2, 2, H("ff922b", 1f)));
                s.Add(new Disc(29, 30, 2, 2, H("ff922b", 1f)));
            }
                break;
            // 5 cart loaded with three balls
            case 5:
            {
                s.Add(new Box(6, 18, 28, 16, 3, A(ink, 0.85f), 1.6f));
                s.Add(new Disc(12, 12, 4, 4, H("ff922b", 1f)));
                s.Add(new Disc(21, 10, 3, 3, H("4dabf7", 1f)));
                s.Add(new Disc(29, 12, 5, 5, H("51cf66", 1f)));
                s.Add(new Disc(12, 35, 3, 3, ink));                          // wheels
                s.Add(new Disc(28, 35, 3, 3, ink));
            }
                break;
            // 6 clock: twelve segments, the first one highlighted
            case 6:
            {
                for (int i = 0; i < 12; i++)
                {
                    // Starting at -π/2 with y downward puts segment 0 at the top of the dial, and
                    // each step of π/6 moves clockwise on screen; the 0.04 inset leaves gaps
                    // between wedges.
                    float a0 = i / 12f * Mathf.PI * 2 - Mathf.PI / 2, a1 = (i + 1) / 12f * Mathf.PI * 2 - Mathf.PI / 2;
                    Wedge(s, 20, 20, 18, a0 + 0.04f, a1 - 0.04f, i == 0 ? H("ff922b", 1f) : H("3b4a78", 1f));
                }
                // This dark disc covers the wedge tips where they meet at the centre.
                s.Add(new Disc(20, 20, 6, 6, H("132554", 1f)));
            }
                break;
            // 7 shop front: counter and an outlined register
            case 7:
            {
                s.Add(new Box(4, 16, 32, 14, 3, H("ff922b", 1f)));           // counter
                s.Add(new Box(4, 16, 32, 5, 2, H("ffc078", 1f)));            // display face
                s.Add(new Box(14, 8, 12, 9, 2, H("e8590c", 1f), 2f));        // register
            }
                break;
            // 8 ball between two pans, with slope hints
            case 8:
            {
                s.Add(new Disc(20, 20, 7, 7, H("ff4d6d", 1f)));
                s.Add(new Disc(9, 28, 4.5f, 4.5f, H("e9ecef", 1f)));
                s.Add(new Disc(31, 28, 4.5f, 4.5f, H("e9ecef", 1f)));
                s.Add(new Lines(2.2f, A(ink, 0.6f), V(14, 24), V(12, 26)));  // slope hint
                s.Add(new Lines(2.2f, A(ink, 0.6f), V(26, 24), V(28, 26)));
            }
                break;
            // 9 light bulb
            case 9:
            {
                s.Add(new Disc(20, 16, 10, 10, H("ffd43b", 1f)));
                s.Add(new Box(15, 24, 10, 6, 1.5f, H("ffd43b", 1f)));
                s.Add(new Box(15, 31, 10, 3, 1.2f, H("c9b37a", 1f)));        // base
                s.Add(new Box(16.5f, 35, 7, 2.5f, 1f, H("c9b37a", 1f)));     // foot
                s.Add(new Lines(1.2f, H("fff3bf", 1f), V(16, 13), V(19, 9)));// highlight
            }
                break;
            // 10 pause: two bars
            case 10:
            {
                s.Add(new Box(11, 9, 6, 22, 2, ink));
                s.Add(new Box(23, 9, 6, 22, 2, ink));
            }
                break;
            // 11 play: a single triangle
            case 11:
            {
                s.Add(new Poly(ink, new[] { V(13, 8), V(31, 20), V(13, 32) }));
            }
                break;
            // 12 grid of 16 dots, 12 blue and 4 orange
            case 12:
            {
                // Index i * 4 + j below 12 makes the first three rows blue and the bottom row
                // orange.
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        s.Add(new Disc(8 + j * 8, 8 + i * 8, 3, 3, (i * 4 + j < 12) ? H("4dabf7", 1f) : H("ff922b", 1f)));
            }
                break;
            // 13 line with two points and a marker above
            case 13:
            {
                s.Add(new Lines(1.6f, A(ink, 0.8f), V(4, 26), V(36, 26)));
                s.Add(new Disc(10, 26, 3, 3, H("4dabf7", 1f)));
                s.Add(new Disc(30, 26, 3, 3, H("ff922b", 1f)));
                s.Add(new Poly(H("f06aa8", 1f), new[] { V(11, 12), V(19, 12), V(15, 20) }));
            }
                break;
            // 14 target: two rings and a centre dot
            case 14:
            {
                s.Add(new Ring(20, 20, 15, 15, 2, H("f06aa8", 1f)));
                s.Add(new Ring(20, 20, 9, 9, 2, H("f06aa8", 1f)));
                s.Add(new Disc(20, 20, 3.4f, 3.4f, H("f06aa8", 1f)));
            }
                break;
            }
            return s;
        }

        /// <summary>
        /// Each call allocates a new RGBA32 texture of size x size pixels; the default 96 gives
        /// 40/96 ≈ 0.417 drawing units per pixel. The work grows with size² × 16 samples × shape
        /// count.
        /// </summary>
        internal static Texture2D Paint(int id, Color ink, int size = 96)
        {
            var shapes = Build(id, ink);
            float scale = 40f / size;
            var px = new Color[size * size];
            for (int py = 0; py < size; py++)
            for (int qx = 0; qx < size; qx++)
            {
                // 4x4 super-sample; over-composite in draw order
                float r = 0, g = 0, b = 0, a = 0;
                const int s = 4;
                for (int jy = 0; jy < s; jy++)
                for (int ix = 0; ix < s; ix++)
                {
                    // (ix + 0.5) / s places the 16 samples at the centres of a 4x4 grid inside the
                    // pixel.
                    float x = (qx + (ix + 0.5f) / s) * scale;
                    // SetPixels treats row 0 as the bottom, so this flip maps py = 0 near y = 40
                    // and puts drawing y = 0 at the top; for size 96, py = 0, jy = 0 gives y ≈
                    // 39.95.
                    float y = ((size) - (py + (jy + 0.5f) / s)) * scale;
                    float cr = 0, cg = 0, cb = 0, ca = 0;
                    foreach (var sh in shapes)
                    {
                        if (!sh.Hit(x, y)) continue;
                        float k = sh.c.a;
                        // Colour is kept premultiplied: each covering shape contributes k of its
                        // colour over (1 - k) of what is beneath.
                        cr = sh.c.r * k + cr * (1 - k);
                        cg = sh.c.g * k + cg * (1 - k);
                        cb = sh.c.b * k + cb * (1 - k);
                        ca = k + ca * (1 - k);
                    }
                    r += cr; g += cg; b += cb; a += ca;
                }
                a /= s * s;
                // The averaged premultiplied colour is divided by coverage. If half the samples
                // hit opaque red, r sums to 8 and a is 0.5, so red = 8/16/0.5 = 1 at alpha 0.5.
                // Nearly empty pixels become transparent black instead of dividing by a tiny
                // alpha.
                px[py * size + qx] = a > 1e-4f
                    ? new Color(r / (s * s) / a, g / (s * s) / a, b / (s * s) / a, a) // un-premultiplied
                    : new Color(0, 0, 0, 0);
            }
            // Clamp stops bilinear filtering from mixing in the opposite edge, and no mip chain is
            // created.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoIcon" + id };
            tex.SetPixels(px);
            // Uploads the pixels without generating mipmaps and keeps the texture readable on the
            // CPU.
            tex.Apply(false, false);
            return tex;
        }
    }
}
