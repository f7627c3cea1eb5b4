/*
 * Draws small icons from code: Build turns an icon id into an ordered list of shapes laid out in a
 * 40×40 unit space, and Paint samples each output pixel 16 times, asks every shape whether it
 * covers the sample, and layers the covering shapes in list order so that later shapes paint over
 * earlier ones. The averaged result goes into a new RGBA32 Texture2D. Ids with no case in Build
 * give an empty list and so a fully transparent texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    // Primitive-shape icons rasterized into Texture2D. 4x4 supersampling with porter-duff "over"
    // against transparent keeps edges clean at 96px.
    internal static class ElectronConfigIcons
    {
        /// <summary>
        /// Prefixes "#" so callers pass bare hex digits, ignores the parse result, and then
        /// overwrites alpha with a, whatever alpha the string carried.
        /// </summary>
        private static Color H(string hex, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + hex, out Color c);
            c.a = a;
            return c;
        }

        private static Color A(Color c, float a)
        {
            c.a = a;
            return c;
        }

        private static Vector2 V(float x, float y)
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// Adds a vertical shaft from y0 to y1 and a triangular head at y1 that points away from
        /// y0. For y0=32 and y1=19, d is 3.2, so the base corners sit at y 22.2 (x ±2.6) and the
        /// apex at 18.04, just past the shaft's end.
        /// </summary>
        private static void Arrow(List<Shape> s, float x, float y0, float y1, Color c)
        {
            s.Add(new Lines(1.6f, c, V(x, y0), V(x, y1)));
            float tip = y1;
            float d = y1 < y0 ? 3.2f : -3.2f;
            s.Add(new Poly(c, V(x - 2.6f, tip + d), V(x, tip - d * 0.3f), V(x + 2.6f, tip + d)));
        }

        /// <summary>
        /// Shapes are added in painting order, so each later shape covers earlier ones wherever
        /// both hit. All coordinates are in the 0..40 space that Paint maps onto the texture.
        /// </summary>
        private static List<Shape> Build(int id, Color ink)
        {
            List<Shape> s = new List<Shape>();
            switch (id)
            {
                case 0:
                    s.Add(new Ring(20, 20, 17, 6.5f, 1.8f, H("9fb3ff", 1f)));
                    s.Add(new Ring(20, 20, 11, 11, 1.6f, H("9fb3ff", 0.7f)));
                    s.Add(new Disc(20, 20, 4, 4, H("e53950", 1f)));
                    s.Add(new Disc(37, 20, 2.4f, 2.4f, H("4dabf7", 1f)));
                    s.Add(new Disc(20, 9, 2.4f, 2.4f, H("51cf66", 1f)));
                    break;
                case 1:
                    // Boxes start at x 3, 12, 21 and 30 with width 7, which leaves 2-unit gaps.
                    // Each gets a darker 4-tall strip over its lower part. The three discs below
                    // are centred on the first three boxes, for example 3 + 3.5 = 6.5.
                    for (int i = 0; i < 4; i++)
                    {
                        s.Add(new Box(3 + i * 9, 18, 7, 14, 2f, H("4c6ef5", 0.85f)));
                        s.Add(new Box(3 + i * 9, 30, 7, 4, 1f, H("364fc7", 1f)));
                    }
                    s.Add(new Disc(6.5f, 13, 3, 3, H("ffd8a8", 1f)));
                    s.Add(new Disc(15.5f, 13, 3, 3, H("ffd8a8", 1f)));
                    s.Add(new Disc(24.5f, 13, 3, 3, H("ffd8a8", 1f)));
                    break;
                case 2:
                    s.Add(new Box(8, 4, 24, 33, 2f, H("495057", 1f)));
                    // A 4×3 grid of 4.5-unit cells at a 7-unit pitch, in which rows 2 and 3 are
                    // yellow and rows 0 and 1 are dark.
                    for (int r = 0; r < 4; r++)
                    for (int q = 0; q < 3; q++)
                        s.Add(new Box(11 + q * 7, 8 + r * 7, 4.5f, 4.5f, 0.6f, r >= 2 ? H("ffd43b", 1f) : H("1c2333", 1f)));
                    s.Add(new Box(17, 31, 6, 6, 0.6f, H("8d6e63", 1f)));
                    break;
                case 3:
                    s.Add(new Box(2, 12, 36, 20, 4f, H("d9b48f", 1f)));
                    for (int i = 0; i < 4; i++)
                    {
                        // The lighter ellipse is drawn after the darker one and is 0.6 smaller on
                        // each radius, so only a thin rim of the first stays visible.
                        s.Add(new Disc(7 + i * 8.7f, 22, 3.8f, 4.8f, H("b08968", 1f)));
                        s.Add(new Disc(7 + i * 8.7f, 22, 3.2f, 4.2f, H("fff3e0", 1f)));
                    }
                    break;
                case 4:
                    s.Add(new Box(3, 14, 34, 22, 2f, H("c08457", 1f)));
                    s.Add(new Box(3, 10, 34, 6, 1.5f, H("a0673a", 1f)));
                    s.Add(new Lines(1f, A(ink, 0.4f), V(20, 16), V(20, 36)));
                    Arrow(s, 11.5f, 32, 19, H("4dabf7", 1f));
                    Arrow(s, 28.5f, 19, 32, H("ff922b", 1f));
                    break;
                case 5:
                    s.Add(new Box(3, 24, 12, 13, 1f, H("69db7c", 1f)));
                    // A staircase: the points alternate 4-unit horizontal and 6-unit vertical
                    // moves.
                    s.Add(new Lines(2f, ink, V(22, 37), V(26, 37), V(26, 31), V(30, 31), V(30, 25), V(34, 25), V(34, 19), V(38, 19)));
                    s.Add(new Box(31, 6, 8, 9, 1f, H("ffa94d", 1f)));
                    s.Add(new Disc(9, 11, 3, 3, ink));
                    s.Add(new Lines(2f, ink, V(9, 14), V(9, 21)));
                    break;
                case 6:
                    for (int i = 0; i < 5; i++)
                    {
                        // The trailing stroke argument makes these boxes outlines 1.2 wide instead
                        // of filled shapes.
                        s.Add(new Box(2 + i * 7.2f, 6, 7, 12, 0.5f, A(ink, 0.7f), 1.2f));
                        s.Add(new Disc(5.5f + i * 7.2f, 12, 2.2f, 2.2f, H("ff922b", 1f)));
                    }
                    s.Add(new Box(15, 26, 10, 12, 0.5f, A(ink, 0.7f), 1.2f));
                    s.Add(new Disc(20, 32, 2.2f, 2.2f, H("4dabf7", 1f)));
                    break;
                case 7:
                    s.Add(new Ring(20, 20, 16, 16, 1.6f, H("9fb3ff", 0.7f)));
                    s.Add(new Disc(20, 20, 4, 4, H("e53950", 1f)));
                    s.Add(new Disc(34, 26, 2.4f, 2.4f, H("4dabf7", 1f)));
                    s.Add(new Disc(8, 12, 2.4f, 2.4f, H("4dabf7", 1f)));
                    s.Add(new Lines(2.4f, H("ffd43b", 1f), V(14, 6), V(17, 3), V(23, 3), V(26, 6), V(26, 9), V(20, 13), V(20, 15)));
                    s.Add(new Disc(20, 18.5f, 1.4f, 1.4f, H("ffd43b", 1f)));
                    break;
                case 8:
                    for (int i = 0; i < 3; i++)
                        s.Add(new Box(4 + i * 11, 12, 10, 16, 0.5f, A(ink, 0.8f), 1.4f));
                    Arrow(s, 7.5f, 25, 15, H("51cf66", 1f));
                    Arrow(s, 11, 15, 25, H("51cf66", 1f));
                    Arrow(s, 20, 25, 15, H("51cf66", 1f));
                    s.Add(new Lines(1.6f, H("f06aa8", 1f), V(30, 32), V(36, 26)));
                    s.Add(new Poly(H("f06aa8", 1f), V(28, 36), V(29, 31), V(32, 34)));
                    break;
                case 9:
                    s.Add(new Disc(20, 16, 10, 10, H("ffd43b", 1f)));
                    s.Add(new Box(15, 24, 10, 6, 1.5f, H("ffd43b", 1f)));
                    s.Add(new Box(15, 31, 10, 3, 1.2f, H("c9b37a", 1f)));
                    s.Add(new Box(16.5f, 35, 7, 2.5f, 1f, H("c9b37a", 1f)));
                    s.Add(new Lines(1.2f, H("fff3bf", 1f), V(16, 13), V(19, 9)));
                    break;
                case 10:
                    s.Add(new Box(11, 9, 6, 22, 2f, ink));
                    s.Add(new Box(23, 9, 6, 22, 2f, ink));
                    break;
                case 11:
                    s.Add(new Poly(ink, V(13, 8), V(31, 20), V(13, 32)));
                    break;
                case 12:
                {
                    List<Vector2> pts = new List<Vector2>();
                    // 31 points from 40° to 310° in 9° steps on a radius-13 circle give an open
                    // 270° arc. The polygon added after it is the arrowhead near the arc's start.
                    for (int i = 0; i <= 30; i++)
                    {
                        float t = Mathf.Deg2Rad * (40 + i * 9);
                        pts.Add(V(20 + 13 * Mathf.Cos(t), 20 + 13 * Mathf.Sin(t)));
                    }
                    s.Add(new Lines(3f, ink, pts.ToArray()));
                    s.Add(new Poly(ink, V(29, 6), V(33, 17), V(22, 14)));
                    break;
                }
                case 13:
                    s.Add(new Disc(9, 31, 4, 4, H("4dabf7", 1f)));
                    s.Add(new Disc(20, 20, 4, 4, H("51cf66", 1f)));
                    s.Add(new Disc(31, 9, 4, 4, H("ff922b", 1f)));
                    s.Add(new Lines(1.6f, A(ink, 0.8f), V(12, 28), V(17, 23)));
                    s.Add(new Lines(1.6f, A(ink, 0.8f), V(23, 17), V(28, 12)));
                    break;
                case 14:
                    s.Add(new Ring(20, 20, 15, 15, 2f, H("f06aa8", 1f)));
                    s.Add(new Ring(20, 20, 9, 9, 2f, H("f06aa8", 1f)));
                    s.Add(new Disc(20, 20, 3.4f, 3.4f, H("f06aa8", 1f)));
                    break;
                case 15:
                    s.Add(new Box(6, 14, 28, 18, 3f, A(ink, 0.85f)));
                    s.Add(new Box(6, 8, 16, 8, 2f, H("ff8a80", 1f)));
                    s.Add(new Lines(1.2f, H("1c1a26", 1f), V(14, 14), V(14, 32)));
                    break;
                case 16:
                    s.Add(new Box(4, 10, 32, 22, 4f, H("b87333", 1f)));
                    s.Add(new Box(7, 13, 26, 16, 3f, H("d9925b", 1f)));
                    s.Add(new Disc(20, 21, 5, 5, H("f4b183", 1f)));
                    break;
                case 17:
                    s.Add(new Box(4, 10, 32, 22, 4f, H("8fa3b8", 1f)));
                    s.Add(new Box(7, 13, 26, 16, 3f, H("c3cfdb", 1f)));
                    s.Add(new Disc(20, 21, 5, 5, H("e9eef3", 1f)));
                    break;
            }
            return s;
        }

        internal static Texture2D Paint(int id, Color ink, int size = 96)
        {
            List<Shape> shapes = Build(id, ink);
            // World units per pixel. At the default size of 96, each pixel spans about 0.417
            // units.
            float px = 40f / size;
            Color[] pixels = new Color[size * size];
            for (int yy = 0; yy < size; yy++)
            {
                for (int xx = 0; xx < size; xx++)
                {
                    float r = 0, g = 0, b = 0, a = 0;
                    // A 4×4 grid of subsamples, each at the centre of its sixteenth of the pixel.
                    for (int sy = 0; sy < 4; sy++)
                    for (int sx = 0; sx < 4; sx++)
                    {
                        float wx = (xx + (sx + 0.5f) / 4f) * px;
                        // Rows are flipped so that world y grows as the row index falls. Because
                        // SetPixels fills from the bottom row, world y=0 ends up along the top
                        // edge of the image.
                        float wy = (size - (yy + (sy + 0.5f) / 4f)) * px;
                        float cr = 0, cg = 0, cb = 0, ca = 0;
                        // Colour is kept premultiplied by alpha while shapes are layered over a
                        // transparent start. For example, opaque red followed by blue at alpha 0.7
                        // gives cr=0.3, cb=0.7 and ca=1.
                        foreach (Shape sh in shapes)
                        {
                            if (!sh.Hit(wx, wy))
                                continue;
                            float sa = sh.c.a;
                            cr = sh.c.r * sa + cr * (1 - sa);
                            cg = sh.c.g * sa + cg * (1 - sa);
                            cb = sh.c.b * sa + cb * (1 - sa);
                            ca = sa + ca * (1 - sa);
                        }
                        r += cr;
                        g += cg;
                        b += cb;
                        a += ca;
                    }
                    // Averages alpha over the 16 samples, then divides the summed premultiplied
                    // colour by it. If half the samples hit opaque white, r sums to 8 and a
                    // becomes 0.5, so 8/16/0.5 = 1: the pixel stays white at half alpha instead of
                    // turning grey. The threshold avoids dividing by zero on empty pixels.
                    a /= 16f;
                    pixels[yy * size + xx] = a > 0.0001f ? new Color(r / 16 / a, g / 16 / a, b / 16 / a, a) : new Color(0, 0, 0, 0);
                }
            }
            // No mip chain is created. Apply(false, false) uploads the pixels without building
            // mips and leaves the texture readable.
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "ConfigIcon" + id;
            tex.SetPixels(pixels);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Paint reads c directly and calls Hit with one world-space point per subsample. Coverage
        /// is all or nothing, and smooth edges come only from supersampling.
        /// </summary>
        private abstract class Shape
        {
            public Color c;

            public abstract bool Hit(float x, float y);
        }

        private sealed class Disc : Shape
        {
            private readonly float _cx, _cy, _rx, _ry;

            public Disc(float cx, float cy, float rx, float ry, Color c)
            {
                _cx = cx;
                _cy = cy;
                _rx = rx;
                _ry = ry;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                // Normalises the offset by the radii, so a point is inside when it falls within
                // the unit circle of the scaled space.
                float dx = (x - _cx) / _rx, dy = (y - _cy) / _ry;
                return dx * dx + dy * dy <= 1f;
            }
        }

        private sealed class Ring : Shape
        {
            private readonly float _cx, _cy, _rx, _ry, _w;

            public Ring(float cx, float cy, float rx, float ry, float w, Color c)
            {
                _cx = cx;
                _cy = cy;
                _rx = rx;
                _ry = ry;
                _w = w;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                // dist is the true distance from the centre, and t is the same offset measured in
                // radii. dist/t is therefore where the ellipse crosses that ray, and the hit test
                // compares the gap to half the stroke width. For a circle, dist/t is just the
                // radius.
                float dx = x - _cx, dy = y - _cy;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);
                float t = Mathf.Sqrt(dx * dx / (_rx * _rx) + dy * dy / (_ry * _ry));
                // Guards the centre itself, where dist/t would be 0/0.
                if (t < 1e-5f)
                    return false;
                return Mathf.Abs(dist - dist / t) <= _w * 0.5f;
            }
        }

        private sealed class Box : Shape
        {
            private readonly float _cx, _cy, _hx, _hy, _r, _stroke;

            public Box(float x, float y, float w, float h, float r, Color c, float stroke = 0)
            {
                // Stores the centre and half extents from the top-left corner, width and height
                // that callers pass in.
                _cx = x + w * 0.5f;
                _cy = y + h * 0.5f;
                _hx = w * 0.5f;
                _hy = h * 0.5f;
                // Clamps the corner radius to the shorter half extent. For a 6×6 box with r 0.6 it
                // is unchanged, but r 10 would become 3, a circle.
                _r = Mathf.Min(r, Mathf.Min(_hx, _hy));
                _stroke = stroke;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                // A rounded-box signed distance. The box is shrunk by r, q measures how far the
                // point lies past each shrunk edge, the length of the positive parts is the
                // outside distance, the largest negative part is the inside depth, and subtracting
                // r restores the rounded corners. The result is negative inside.
                float qx = Mathf.Abs(x - _cx) - (_hx - _r);
                float qy = Mathf.Abs(y - _cy) - (_hy - _r);
                float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                          + Mathf.Min(Mathf.Max(qx, qy), 0) - _r;
                // A positive stroke keeps only a band of that width centred on the boundary.
                // Otherwise the whole interior counts.
                return _stroke > 0 ? Mathf.Abs(d) <= _stroke * 0.5f : d <= 0f;
            }
        }

        private sealed class Lines : Shape
        {
            private readonly Vector2[] _p;
            private readonly float _w;

            public Lines(float w, Color c, params Vector2[] p)
            {
                _p = p;
                _w = w;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                Vector2 q = new Vector2(x, y);
                float hw = _w * 0.5f;
                // Tests each pair of consecutive points as a segment. With fewer than two points
                // there are no segments, so nothing is ever hit.
                for (int i = 0; i < _p.Length - 1; i++)
                {
                    Vector2 a = _p[i];
                    Vector2 d = _p[i + 1] - a;
                    // Projects the point onto the segment and clamps to the endpoints. The Max
                    // keeps repeated points from dividing by zero: t becomes 0 and the test falls
                    // back to distance from a.
                    float t = Mathf.Clamp01(Vector2.Dot(q - a, d) / Mathf.Max(d.sqrMagnitude, 1e-6f));
                    if ((a + d * t - q).sqrMagnitude <= hw * hw)
                        return true;
                }
                return false;
            }
        }

        private sealed class Poly : Shape
        {
            private readonly Vector2[] _p;

            public Poly(Color c, params Vector2[] p)
            {
                _p = p;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                bool inside = false;
                // Even-odd ray casting toward +x. j trails i so each edge is counted once,
                // including the closing edge from the last point back to the first.
                for (int i = 0, j = _p.Length - 1; i < _p.Length; j = i++)
                {
                    Vector2 a = _p[i], b = _p[j];
                    // The first condition only passes when the edge crosses the horizontal line
                    // through y, so b.y never equals a.y in the division. The second checks that
                    // the crossing lies to the right of x.
                    if ((a.y > y) != (b.y > y) && x < (b.x - a.x) * (y - a.y) / (b.y - a.y) + a.x)
                        inside = !inside;
                }
                return inside;
            }
        }
    }
}
