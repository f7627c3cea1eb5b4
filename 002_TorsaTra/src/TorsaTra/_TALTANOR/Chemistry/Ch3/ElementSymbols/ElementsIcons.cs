/*
 * Turns an integer id into a small raster icon for Unity. Build assembles an ordered list of
 * shapes (discs, elliptical rings, rounded boxes, polylines and polygons) in a 40 by 40 design
 * space, using small helpers for colors, points and repeated groups. Paint takes 16 samples inside
 * each output pixel and asks every shape's Hit whether the sample lies inside it. Hits are blended
 * in list order, so later shapes cover earlier ones. The caller's ink color is used for the
 * neutral parts, and each call returns a newly created texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    internal static class ElementsIcons
    {
        /// <summary>
        /// Prepends '#' to the hex code before parsing, then replaces the parsed alpha with a, so
        /// only the a argument controls transparency.
        /// </summary>
        static Color H(string hex, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + hex, out Color c);
            c.a = a;
            return c;
        }

        /// <summary>
        /// Color is a struct, so only this copy gets the new alpha and the caller's color keeps its
        /// own.
        /// </summary>
        static Color A(Color c, float a)
        {
            c.a = a;
            return c;
        }

        static Vector2 V(float x, float y) => new(x, y);

        /// <summary>
        /// Draws a vertical shaft from y0 to y1 with a triangular head at y1. dir points back
        /// toward y0, so the head opens away from the tip. For example, with y0=30 and y1=10, dir
        /// is 3.2, the base corners sit at y=13.2 and the apex sits slightly past the tip at
        /// y=9.04.
        /// </summary>
        static void Arrow(List<Shape> s, float x, float y0, float y1, Color c)
        {
            s.Add(new Lines(1.6f, c, V(x, y0), V(x, y1)));
            float tip = y1, dir = y1 < y0 ? 3.2f : -3.2f;
            s.Add(new Poly(c, new[] { V(x - 2.6f, tip + dir), V(x, tip - dir * 0.3f), V(x + 2.6f, tip + dir) }));
        }

        /// <summary>
        /// Adds count small discs of radius r around (cx,cy). Each disc is turned by a fixed
        /// 2.39996 radian step from the previous one and sits farther out as i grows, so the discs
        /// spread without piling up.
        /// </summary>
        static void Nucleus(List<Shape> s, float cx, float cy, float r, int count, int protons, int extra)
        {
            for (int i = 0; i < count; i++)
            {
                // The two square roots reduce to r*1.25*sqrt(i+0.5), so spacing does not depend on
                // count. With r=2.4, the radii are about 2.12, 3.67 and 4.74 for i=0,1,2. A single
                // disc is centred instead.
                float rr = count == 1 ? 0f : r * 1.25f * Mathf.Sqrt((i + 0.5f) / count) * Mathf.Sqrt(count);
                float a = i * 2.39996f;
                float x = cx + rr * Mathf.Cos(a), y = cy + rr * Mathf.Sin(a);
                // The last extra discs are never marked proton. Among the others, the
                // multiply-by-7 modulo spreads the protons out. With count 5, protons 2 and extra
                // 0, only i=0 (0%5) and i=3 (21%5=1) fall below 2. If count equals extra, the &&
                // stops before the modulo, so there is no division by zero.
                bool proton = i < count - extra && (i * 7) % (count - extra) < protons;
                // The larger halo disc is added first so that the grey disc drawn next sits on top
                // of it and leaves a 0.9-unit rim.
                if (i >= count - extra)
                    s.Add(new Disc(x, y, r + 0.9f, r + 0.9f, H("f06aa8")));
                s.Add(new Disc(x, y, r, r, proton ? H("ff4d6d") : H("aab3c5")));
            }
        }

        /// <summary>
        /// Builds a fan polygon from the centre plus 9 evenly spaced points on the arc from a0 to
        /// a1 (radians).
        /// </summary>
        static void Wedge(List<Shape> s, float cx, float cy, float r, float a0, float a1, Color c)
        {
            var pts = new List<Vector2> { V(cx, cy) };
            for (int i = 0; i <= 8; i++)
            {
                float a = Mathf.Lerp(a0, a1, i / 8f);
                pts.Add(V(cx + r * Mathf.Cos(a), cy + r * Mathf.Sin(a)));
            }
            s.Add(new Poly(c, pts.ToArray()));
        }

        /// <summary>
        /// Ids without a case fall through and return an empty list, which Paint turns into a fully
        /// transparent texture.
        /// </summary>
        static List<Shape> Build(int id, Color ink)
        {
            var s = new List<Shape>();
            switch (id)
            {
                case 0:
                    s.Add(new Ring(20, 20, 17, 6.5f, 1.6f, H("9fb3ff", .8f)));
                    s.Add(new Ring(20, 20, 6.5f, 17, 1.6f, H("9fb3ff", .5f)));
                    Nucleus(s, 20, 20, 2.6f, 5, 2, 0);
                    s.Add(new Disc(37, 20, 2.3f, 2.3f, H("4dabf7")));
                    s.Add(new Disc(20, 3.5f, 2.3f, 2.3f, H("4dabf7")));
                    break;
                case 1:
                    Nucleus(s, 7, 20, 2.4f, 1, 1, 0);
                    Nucleus(s, 19, 20, 2.4f, 2, 1, 1);
                    Nucleus(s, 32, 20, 2.4f, 3, 1, 2);
                    s.Add(new Lines(1.2f, A(ink, .5f), V(3, 33), V(37, 33)));
                    break;
                case 2:
                    // Box arguments are left, top, width, height, corner radius, color and stroke;
                    // a stroke of 0 fills the box, and a positive stroke draws only an outline
                    // band.
                    s.Add(new Box(3, 10, 15, 24, 4, H("4dabf7"), 0));
                    s.Add(new Box(22, 10, 15, 24, 4, H("4dabf7"), 0));
                    s.Add(new Box(6, 6, 9, 6, 2, H("1c7ed6"), 1.6f));
                    s.Add(new Box(25, 6, 9, 6, 2, H("1c7ed6"), 1.6f));
                    s.Add(new Box(25, 5, 9, 8, 1, H("ff922b"), 0));
                    s.Add(new Box(27, 2, 9, 6, 1, H("e8590c"), 0));
                    break;
                case 3:
                    s.Add(new Lines(2f, ink, V(20, 6), V(20, 32)));
                    s.Add(new Lines(2f, ink, V(8, 12), V(32, 12)));
                    // Repeating the first point closes the triangle outline, because Lines joins
                    // consecutive points only.
                    s.Add(new Lines(1.4f, A(ink, .8f), V(8, 12), V(3, 22), V(13, 22), V(8, 12)));
                    s.Add(new Lines(1.4f, A(ink, .8f), V(32, 12), V(27, 22), V(37, 22), V(32, 12)));
                    s.Add(new Disc(8, 20, 3, 2, H("ff4d6d")));
                    s.Add(new Box(28, 18, 3, 3, .5f, H("ff922b"), 0));
                    s.Add(new Box(32, 18, 3, 3, .5f, H("ff922b"), 0));
                    s.Add(new Box(14, 32, 12, 4, 1, ink, 0));
                    s.Add(new Poly(H("f06aa8"), new[] { V(17, 4), V(23, 4), V(20, 9) }));
                    break;
                case 4:
                    // The translucent fill is drawn first, and the outline over the same four
                    // vertices is drawn on top of it.
                    s.Add(new Poly(A(ink, .25f), new[] { V(6, 14), V(34, 14), V(31, 36), V(9, 36) }));
                    s.Add(new Lines(1.6f, ink, V(6, 14), V(34, 14), V(31, 36), V(9, 36), V(6, 14)));
                    s.Add(new Disc(13, 24, 2, 2, H("4dabf7")));
                    s.Add(new Disc(18, 28, 2, 2, H("4dabf7")));
                    s.Add(new Disc(14, 31, 2, 2, H("4dabf7")));
                    s.Add(new Disc(21, 22, 2, 2, H("4dabf7")));
                    s.Add(new Disc(24, 30, 2, 2, H("4dabf7")));
                    s.Add(new Disc(17, 19, 2, 2, H("4dabf7")));
                    s.Add(new Disc(27, 24, 2, 2, H("ff922b")));
                    s.Add(new Disc(29, 30, 2, 2, H("ff922b")));
                    break;
                case 5:
                    s.Add(new Box(6, 18, 28, 16, 3, A(ink, .85f), 1.6f));
                    s.Add(new Disc(12, 12, 4, 4, H("ff922b")));
                    s.Add(new Disc(21, 10, 3, 3, H("4dabf7")));
                    s.Add(new Disc(29, 12, 5, 5, H("51cf66")));
                    s.Add(new Disc(12, 35, 3, 3, ink));
                    s.Add(new Disc(28, 35, 3, 3, ink));
                    break;
                case 6:
                    for (int i = 0; i < 12; i++)
                    {
                        // Angles start at -PI/2, which points toward smaller y and ends up at the
                        // top of the image. Trimming .04 rad from each edge leaves a thin gap
                        // between neighbouring wedges.
                        float a0 = i / 12f * Mathf.PI * 2 - Mathf.PI / 2;
                        float a1 = (i + 1) / 12f * Mathf.PI * 2 - Mathf.PI / 2;
                        Wedge(s, 20, 20, 18f, a0 + .04f, a1 - .04f, i == 0 ? H("ff922b") : H("3b4a78"));
                    }
                    // Drawn last so it covers the inner tips of all twelve wedges.
                    s.Add(new Disc(20, 20, 6, 6, H("132554")));
                    break;
                case 7:
                    s.Add(new Box(4, 16, 32, 14, 3, H("ff922b"), 0));
                    s.Add(new Box(4, 16, 32, 5, 2, H("ffc078"), 0));
                    s.Add(new Box(14, 8, 12, 9, 2, H("e8590c"), 2));
                    break;
                case 8:
                    s.Add(new Disc(20, 20, 7, 7, H("ff4d6d")));
                    s.Add(new Disc(9, 28, 4.5f, 4.5f, H("e9ecef")));
                    s.Add(new Disc(31, 28, 4.5f, 4.5f, H("e9ecef")));
                    s.Add(new Lines(2.2f, A(ink, .6f), V(14, 24), V(12, 26)));
                    s.Add(new Lines(2.2f, A(ink, .6f), V(26, 24), V(28, 26)));
                    break;
                case 9:
                    s.Add(new Disc(20, 16, 10, 10, H("ffd43b")));
                    s.Add(new Box(15, 24, 10, 6, 1.5f, H("ffd43b"), 0));
                    s.Add(new Box(15, 31, 10, 3, 1.2f, H("c9b37a"), 0));
                    s.Add(new Box(16.5f, 35, 7, 2.5f, 1, H("c9b37a"), 0));
                    s.Add(new Lines(1.2f, H("fff3bf"), V(16, 13), V(19, 9)));
                    break;
                case 10:
                    s.Add(new Box(11, 9, 6, 22, 2, ink, 0));
                    s.Add(new Box(23, 9, 6, 22, 2, ink, 0));
                    break;
                case 11:
                    s.Add(new Poly(ink, new[] { V(13, 8), V(31, 20), V(13, 32) }));
                    break;
                case 12:
                    // The index r*4+col counts cells in row-major order, so the first 12 cells
                    // (rows 0 to 2) get the first color and the 4 cells of the bottom row get the
                    // second.
                    for (int r = 0; r < 4; r++)
                        for (int col = 0; col < 4; col++)
                            s.Add(new Disc(8 + col * 8, 8 + r * 8, 3, 3, r * 4 + col < 12 ? H("4dabf7") : H("ff922b")));
                    break;
                case 13:
                    s.Add(new Lines(1.6f, A(ink, .8f), V(4, 26), V(36, 26)));
                    s.Add(new Disc(10, 26, 3, 3, H("4dabf7")));
                    s.Add(new Disc(30, 26, 3, 3, H("ff922b")));
                    s.Add(new Poly(H("f06aa8"), new[] { V(11, 12), V(19, 12), V(15, 20) }));
                    break;
                case 14:
                    s.Add(new Ring(20, 20, 15, 15, 2, H("f06aa8")));
                    s.Add(new Ring(20, 20, 9, 9, 2, H("f06aa8")));
                    s.Add(new Disc(20, 20, 3.4f, 3.4f, H("f06aa8")));
                    break;
                case 15:
                    s.Add(new Box(2, 8, 11, 9, 2, H("ff4d6d"), 0));
                    s.Add(new Box(13, 8, 11, 9, 2, H("ff4d6d"), 0));
                    s.Add(new Box(5, 24, 10, 9, 2, H("ff4d6d"), 0));
                    s.Add(new Box(15, 24, 10, 9, 2, H("495057"), 0));
                    s.Add(new Box(25, 24, 10, 9, 2, H("ff4d6d"), 0));
                    break;
                case 16:
                    s.Add(new Poly(H("ff922b"), new[] { V(4, 26), V(6, 21), V(11, 20), V(17, 20), V(20, 26), V(20, 30), V(4, 30) }));
                    s.Add(new Poly(H("ff922b", .6f), new[] { V(22, 26), V(24, 21), V(29, 20), V(35, 20), V(38, 26), V(38, 30), V(22, 30) }));
                    break;
                case 17:
                    s.Add(new Disc(17, 22, 13, 9, H("868e96")));
                    s.Add(new Box(8, 28, 4, 8, 1, H("868e96"), 0));
                    s.Add(new Box(21, 28, 4, 8, 1, H("868e96"), 0));
                    s.Add(new Lines(3, H("868e96"), V(5, 20), V(2, 26), V(3, 32)));
                    s.Add(new Disc(35, 33, 3, 3, H("ff922b")));
                    break;
                case 18:
                    // A positive stroke makes this an outline only; the shapes inside stay visible
                    // through it.
                    s.Add(new Box(3, 9, 34, 22, 3, ink, 1.6f));
                    s.Add(new Disc(12, 19, 4, 4, A(ink, .5f)));
                    s.Add(new Lines(1.6f, ink, V(20, 16), V(32, 16)));
                    s.Add(new Lines(1.6f, ink, V(20, 21), V(29, 21)));
                    s.Add(new Lines(1.6f, ink, V(8, 26), V(32, 26)));
                    break;
                case 19:
                    s.Add(new Poly(H("ff922b"), new[] { V(12, 34), V(5, 26), V(8, 16), V(12, 22), V(14, 8), V(20, 20), V(19, 28) }));
                    s.Add(new Poly(H("ffd43b"), new[] { V(12, 34), V(9, 28), V(12, 24), V(15, 30) }));
                    s.Add(new Poly(H("4dabf7"), new[] { V(29, 8), V(35, 22), V(23, 22) }));
                    s.Add(new Disc(29, 25, 6, 6, H("4dabf7")));
                    break;
                case 20:
                    s.Add(new Disc(11, 14, 6, 6, H("ff4d6d")));
                    s.Add(new Disc(29, 14, 6, 6, H("ff4d6d")));
                    s.Add(new Disc(20, 30, 6, 6, H("495057")));
                    s.Add(new Lines(2f, A(ink, .6f), V(11, 14), V(20, 30), V(29, 14)));
                    break;
                case 21:
                    // The same rectangle is drawn twice: once filled, then outlined with a 1.8
                    // stroke on top.
                    s.Add(new Box(6, 6, 28, 28, 5, H("3a1f30"), 0));
                    s.Add(new Box(6, 6, 28, 28, 5, H("f06aa8"), 1.8f));
                    s.Add(new Box(14, 13, 12, 3, 1, ink, 0));
                    s.Add(new Box(18.5f, 13, 3, 15, 1, ink, 0));
                    break;
                case 22:
                    s.Add(new Disc(14, 20, 6, 6, H("ff4d6d")));
                    s.Add(new Disc(26, 20, 6, 6, H("aab3c5")));
                    // Added after both discs, so the ring crosses over them.
                    s.Add(new Ring(20, 20, 17, 7, 1.4f, H("9fb3ff", .8f)));
                    s.Add(new Disc(36, 18, 2.4f, 2.4f, H("4dabf7")));
                    break;
                case 23:
                    s.Add(new Disc(11, 20, 8, 8, H("d6334f")));
                    // This makes a 5 by 5 grid of dots spaced 3.2 units across and 3.4 down,
                    // starting at (24,13).
                    for (int r = 0; r < 5; r++)
                        for (int col = 0; col < 5; col++)
                            s.Add(new Disc(24 + col * 3.2f, 13 + r * 3.4f, 1, 1, H("4dabf7")));
                    break;
            }
            return s;
        }

        /// <summary>
        /// The alpha of c is the weight each hit gets when Paint blends the colors together.
        /// </summary>
        abstract class Shape { public Color c; public abstract bool Hit(float x, float y); }

        sealed class Disc : Shape
        {
            readonly float _cx, _cy, _rx, _ry;
            public Disc(float cx, float cy, float rx, float ry, Color c) { _cx = cx; _cy = cy; _rx = rx; _ry = ry; this.c = c; }
            public override bool Hit(float x, float y)
            {
                // Scales the offset by each radius so the ellipse becomes a unit circle. For
                // example, with rx=13 and ry=9 around (17,22), the point (30,22) gives dx=1, which
                // lies exactly on the edge and counts as a hit.
                float dx = (x - _cx) / _rx, dy = (y - _cy) / _ry;
                return dx * dx + dy * dy <= 1f;
            }
        }

        sealed class Ring : Shape
        {
            readonly float _cx, _cy, _rx, _ry, _w;
            public Ring(float cx, float cy, float rx, float ry, float w, Color c) { _cx = cx; _cy = cy; _rx = rx; _ry = ry; _w = w; this.c = c; }
            public override bool Hit(float x, float y)
            {
                // r is the plain distance, and a is the distance in ellipse-normalised units. That
                // makes r/a the ellipse's radius in the direction of the point, and a hit is any
                // point within half the line width of it. For a circle of radius 15 and width 2,
                // that is every distance from 14 to 16.
                float dx = x - _cx, dy = y - _cy;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                float a = Mathf.Sqrt((dx * dx) / (_rx * _rx) + (dy * dy) / (_ry * _ry));
                // At the centre the direction is undefined and r/a would divide by zero, so the
                // centre is never part of the ring.
                if (a < 1e-5f) return false;
                return Mathf.Abs(r - r / a) <= _w * .5f;
            }
        }

        sealed class Box : Shape
        {
            readonly float _cx, _cy, _hx, _hy, _r, _stroke;
            public Box(float x, float y, float w, float h, float r, Color c, float stroke = 0)
            {
                // Converts the top-left corner and size into a centre and half-extents, which is
                // what the distance test in Hit works with.
                _cx = x + w * .5f; _cy = y + h * .5f; _hx = w * .5f; _hy = h * .5f;
                // Keeps the corner radius no larger than the shorter half-side. For example, a 4
                // by 8 box asked for radius 5 gets radius 2.
                _r = Mathf.Min(r, Mathf.Min(_hx, _hy)); _stroke = stroke; this.c = c;
            }
            public override bool Hit(float x, float y)
            {
                // This is a rounded-rectangle signed distance: q is how far the point lies past
                // the inner, unrounded rectangle on each axis. d is negative inside the box, zero
                // on its edge and positive outside.
                float qx = Mathf.Abs(x - _cx) - (_hx - _r), qy = Mathf.Abs(y - _cy) - (_hy - _r);
                float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) + Mathf.Min(Mathf.Max(qx, qy), 0) - _r;
                // With a stroke, only points within half the stroke width of the edge hit, on
                // either side of it; without a stroke, the whole interior hits.
                return _stroke > 0 ? Mathf.Abs(d) <= _stroke * .5f : d <= 0;
            }
        }

        sealed class Lines : Shape
        {
            readonly Vector2[] _p;
            readonly float _w;
            public Lines(float w, Color c, params Vector2[] p) { _p = p; _w = w; this.c = c; }
            public override bool Hit(float x, float y)
            {
                var q = new Vector2(x, y);
                float half = _w * .5f;
                // Each consecutive pair of points is a segment, so a single point or an empty
                // array never hits.
                for (int i = 0; i < _p.Length - 1; i++)
                {
                    var a = _p[i]; var ab = _p[i + 1] - a;
                    // Projects the point onto the segment and clamps the result to its two ends.
                    // The lower bound on the length keeps a zero-length segment from dividing by
                    // zero; t then becomes 0 and the test is against the point itself.
                    float t = Mathf.Clamp01(Vector2.Dot(q - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-6f));
                    if ((a + ab * t - q).sqrMagnitude <= half * half) return true;
                }
                return false;
            }
        }

        sealed class Poly : Shape
        {
            readonly Vector2[] _p;
            public Poly(Color c, Vector2[] p) { _p = p; this.c = c; }
            public override bool Hit(float x, float y)
            {
                bool inside = false;
                // This is an even-odd ray test: each polygon edge crossed by a ray from the point
                // toward +x flips inside. j trails i, so the last vertex also connects back to the
                // first.
                for (int i = 0, j = _p.Length - 1; i < _p.Length; j = i++)
                {
                    var pi = _p[i]; var pj = _p[j];
                    // The straddle check is false for horizontal edges, so the division that
                    // follows never uses a zero height.
                    if (pi.y > y != pj.y > y && x < (pj.x - pi.x) * (y - pi.y) / (pj.y - pi.y) + pi.x)
                        inside = !inside;
                }
                return inside;
            }
        }

        internal static Texture2D Paint(int id, Color ink, int size = 96)
        {
            var shapes = Build(id, ink);
            // This is the design-space size of one pixel; at the default size of 96, each pixel
            // covers about 0.417 units of the 40-unit square.
            float em = 40f / size;
            var px = new Color[size * size];
            for (int py = 0; py < size; py++)
                for (int x = 0; x < size; x++)
                {
                    // 4 by 4 subsamples per pixel give 16 coverage samples, spaced evenly at
                    // offsets of 1/8, 3/8, 5/8 and 7/8 of a pixel.
                    const int n = 4;
                    float r = 0, g = 0, b = 0, a = 0;
                    for (int sy = 0; sy < n; sy++)
                        for (int sx = 0; sx < n; sx++)
                        {
                            // Unity stores pixel rows bottom-up, so y is flipped here. This puts
                            // design-space y=0 at the top of the finished image.
                            float ux = (x + (sx + .5f) / n) * em, uy = (size - (py + (sy + .5f) / n)) * em;
                            float sr = 0, sg = 0, sb = 0, sa = 0;
                            foreach (var s in shapes)
                                if (s.Hit(ux, uy))
                                {
                                    // This is the over operator on colors that start from
                                    // transparent black, so sr, sg and sb end up already
                                    // multiplied by alpha.
                                    float t = s.c.a;
                                    sr = s.c.r * t + sr * (1 - t);
                                    sg = s.c.g * t + sg * (1 - t);
                                    sb = s.c.b * t + sb * (1 - t);
                                    sa = t + sa * (1 - t);
                                }
                            r += sr; g += sg; b += sb; a += sa;
                        }
                    // Average coverage and color are taken over the 16 samples, and the color is
                    // then divided by alpha. For example, if 8 of 16 samples hit one opaque shape,
                    // a=0.5 and r/16/0.5 gives back that shape's red exactly. Near-zero alpha
                    // becomes transparent black to avoid dividing by almost nothing.
                    a /= n * n;
                    px[py * size + x] = a > 1e-4f ? new Color(r / n / n / a, g / n / n / a, b / n / n / a, a) : new Color(0, 0, 0, 0);
                }
            // The texture is RGBA32 without mipmaps and uses clamp wrapping so bilinear filtering
            // does not pull in colors from the opposite edge.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoIcon" + id };
            tex.SetPixels(px);
            // Uploads the pixels to the GPU; false skips generating mip levels, which this texture
            // does not have.
            tex.Apply(false);
            return tex;
        }
    }
}
