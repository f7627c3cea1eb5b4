/*
 * Paint gets the shape list for one icon id from Build and rasterizes it into a new square
 * Texture2D. Build assembles each icon from Disc, Ring, Box, Lines and Poly primitives, partly
 * through the Nucleus and Wedge helpers, and the list order is the paint order. Each Shape only
 * tests whether a point lies inside it, so Paint does all colouring: it composites every hit shape
 * over the earlier ones at each sub-sample, then averages and un-premultiplies the result.
 * Icon-space y grows downward on the finished texture, because Paint flips rows to match Unity's
 * bottom-up pixel order. No state is kept between calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    // ---------------------------------------------------------------------
    // Procedural concept illustrations for the radioactivity cards. Each
    // icon is authored once as vector shapes in icon space (0..40), then
    // rasterized into a small smooth Texture2D by sampling the primitives
    // with 4x4 super-sampled coverage.
    //
    // The ink colour is passed in so callers can repaint an icon in another
    // tint.
    // ---------------------------------------------------------------------
    internal static class RadioactiveIcons
    {
        // Ids of the light bulb, pause and play icons (cases 9, 10 and 11 of Build).
        internal const int Bulb = 9, Pause = 10, Play = 11;

        // ------------------------------------------------------------------
        // Helpers
        // ------------------------------------------------------------------

        static Color H(string hex, float a = 1f)
        {
            // The parse result is ignored, and the prefix lets callers pass bare hex digits.
            ColorUtility.TryParseHtmlString("#" + hex, out Color c);
            // Any alpha parsed from the string is always replaced by a, so colour strings set only
            // RGB.
            c.a = a;
            return c;
        }

        /// <summary>
        /// Color is a struct, so this changes a copy; the caller's colour keeps its alpha.
        /// </summary>
        static Color A(Color c, float a)
        {
            c.a = a;
            return c;
        }

        static Vector2 V(float x, float y) => new Vector2(x, y);

        /// <summary>
        /// Draws a vertical shaft from y0 to y1 with a triangular head at the y1 end.
        /// </summary>
        static void Arrow(List<Shape> s, float x, float y0, float y1, Color c)
        {
            s.Add(new Lines(1.6f, c, V(x, y0), V(x, y1)));
            float t = y1;
            // d points back along the shaft. With y0 = 30 and y1 = 10, d is 3.2, so the head's
            // base corners sit at y 13.2 and its tip at 9.04, 0.96 past the shaft end.
            float d = y1 < y0 ? 3.2f : -3.2f;
            s.Add(new Poly(c, V(x - 2.6f, t + d), V(x, t - d * 0.3f), V(x + 2.6f, t + d)));
        }

        /// <summary>
        /// Lays count particles of radius r on a spiral around (cx, cy). The last extra particles
        /// get a halo, and the variable proton picks one of two colours for the rest.
        /// </summary>
        static void Nucleus(List<Shape> s, float cx, float cy, float r, int count, int protons, int extra)
        {
            for (int i = 0; i < count; i++)
            {
                // The expression reduces to r * 1.25 * sqrt(i + 0.5), so particle spacing is even
                // in area. With r = 2.6, i = 0 lands 2.30 from the centre and i = 4 lands 6.89. A
                // single particle sits exactly on the centre.
                float rad = count == 1 ? 0f : r * 1.25f * Mathf.Sqrt((i + 0.5f) / count) * Mathf.Sqrt(count);
                // Adding the golden angle (about 137.5 degrees, in radians) per step keeps
                // neighbours from lining up.
                float a = i * 2.39996f;
                float x = cx + rad * Mathf.Cos(a);
                float y = cy + rad * Mathf.Sin(a);
                // Short-circuit evaluation skips the modulo when count equals extra, so it never
                // divides by zero. For count 5, protons 2, extra 0, i * 7 % 5 gives 0, 2, 4, 1, 3,
                // so particles 0 and 3 take the first colour.
                bool proton = i < count - extra && (i * 7) % (count - extra) < protons;
                // Extra particles are the last ones in the loop. Each gets a disc 0.9 larger drawn
                // first, which shows as a rim around it, and never takes the proton colour.
                if (i >= count - extra)
                {
                    s.Add(new Disc(x, y, r + 0.9f, r + 0.9f, H("f06aa8")));
                }
                s.Add(new Disc(x, y, r, r, proton ? H("ff4d6d") : H("aab3c5")));
            }
        }

        /// <summary>
        /// Builds a filled pie slice as a fan polygon: the centre, then arc points from angle a0 to
        /// a1 in radians. Because icon y runs downward, a growing angle sweeps clockwise on the
        /// texture.
        /// </summary>
        static void Wedge(List<Shape> s, float cx, float cy, float r, float a0, float a1, Color c)
        {
            var p = new List<Vector2> { V(cx, cy) };
            // n = 8 gives nine arc points, so each edge of the slice spans an eighth of the
            // slice's angle.
            const int n = 8;
            for (int i = 0; i <= n; i++)
            {
                float a = Mathf.Lerp(a0, a1, i / (float)n);
                p.Add(V(cx + r * Mathf.Cos(a), cy + r * Mathf.Sin(a)));
            }
            s.Add(new Poly(c, p.ToArray()));
        }

        /// <summary>
        /// Returns the shapes for one icon in paint order; later entries cover earlier ones where
        /// they overlap. An id without a case returns an empty list, so its texture is fully
        /// transparent. ink is used only where a case asks for it.
        /// </summary>
        static List<Shape> Build(int id, Color ink)
        {
            var s = new List<Shape>();
            switch (id)
            {
                case 0: // crossed orbits around a small nucleus
                    // Swapping the two radii gives one wide and one tall ellipse, which form the
                    // crossed orbits.
                    s.Add(new Ring(20f, 20f, 17f, 6.5f, 1.6f, H("9fb3ff", 0.8f)));
                    s.Add(new Ring(20f, 20f, 6.5f, 17f, 1.6f, H("9fb3ff", 0.5f)));
                    // Five particles with two in the first colour; the modulo test picks indices 0
                    // and 3.
                    Nucleus(s, 20f, 20f, 2.6f, 5, 2, 0);
                    s.Add(new Disc(37f, 20f, 2.3f, 2.3f, H("4dabf7")));
                    s.Add(new Disc(20f, 3.5f, 2.3f, 2.3f, H("4dabf7")));
                    break;
                case 1: // nuclei of one, two and three particles over a baseline
                    Nucleus(s, 7f, 20f, 2.4f, 1, 1, 0);
                    // Two particles with extra 1: index 0 takes the first colour and index 1 gets
                    // the halo. The three-particle call below follows the same rule.
                    Nucleus(s, 19f, 20f, 2.4f, 2, 1, 1);
                    Nucleus(s, 32f, 20f, 2.4f, 3, 1, 2);
                    s.Add(new Lines(1.2f, A(ink, 0.5f), V(3f, 33f), V(37f, 33f)));
                    break;
                case 2: // two tall blocks with outlined caps
                    s.Add(new Box(3, 10, 15, 24, 4f, H("4dabf7")));
                    s.Add(new Box(22, 10, 15, 24, 4f, H("4dabf7")));
                    // A positive stroke makes a Box draw only a band around its outline, so these
                    // caps are hollow.
                    s.Add(new Box(6, 6, 9, 6, 2f, H("1c7ed6"), stroke: 1.6f));
                    s.Add(new Box(25, 6, 9, 6, 2f, H("1c7ed6"), stroke: 1.6f));
                    // These two filled boxes come after the right cap's outline and paint over it.
                    s.Add(new Box(25, 5, 9, 8, 1f, H("ff922b")));
                    s.Add(new Box(27, 2, 9, 6, 1f, H("e8590c")));
                    break;
                case 3: // balance scale
                    s.Add(new Lines(2f, ink, V(20f, 6f), V(20f, 32f)));
                    s.Add(new Lines(2f, ink, V(8f, 12f), V(32f, 12f)));
                    // Repeating the first point closes the triangular pan outline, because Lines
                    // joins only consecutive points.
                    s.Add(new Lines(1.4f, A(ink, 0.8f), V(8f, 12f), V(3f, 22f), V(13f, 22f), V(8f, 12f)));
                    s.Add(new Lines(1.4f, A(ink, 0.8f), V(32f, 12f), V(27f, 22f), V(37f, 22f), V(32f, 12f)));
                    s.Add(new Disc(8f, 20f, 3f, 2f, H("ff4d6d")));
                    s.Add(new Box(28f, 18f, 3f, 3f, 0.5f, H("ff922b")));
                    s.Add(new Box(32f, 18f, 3f, 3f, 0.5f, H("ff922b")));
                    s.Add(new Box(14f, 32f, 12f, 4f, 1f, ink));
                    s.Add(new Poly(H("f06aa8"), V(17f, 4f), V(23f, 4f), V(20f, 9f)));
                    break;
                case 4: // open container of particles
                    // The translucent fill comes first, so the opaque outline on the same four
                    // corners stays crisp on top.
                    s.Add(new Poly(A(ink, 0.25f), V(6, 14), V(34, 14), V(31, 36), V(9, 36)));
                    s.Add(new Lines(1.6f, ink, V(6, 14), V(34, 14), V(31, 36), V(9, 36), V(6, 14)));
                    s.Add(new Disc(13f, 24f, 2f, 2f, H("4dabf7")));
                    s.Add(new Disc(18f, 28f, 2f, 2f, H("4dabf7")));
                    s.Add(new Disc(14f, 31f, 2f, 2f, H("4dabf7")));
                    s.Add(new Disc(21f, 22f, 2f, 2f, H("4dabf7")));
                    s.Add(new Disc(24f, 30f, 2f, 2f, H("4dabf7")));
                    s.Add(new Disc(17f, 19f, 2f, 2f, H("4dabf7")));
                    s.Add(new Disc(27f, 24f, 2f, 2f, H("ff922b")));
                    s.Add(new Disc(29f, 30f, 2f, 2f, H("ff922b")));
                    break;
                case 5: // cart carrying coloured balls
                    // Stroke only: the cart body is an outline and its interior stays transparent.
                    s.Add(new Box(6f, 18f, 28f, 16f, 3f, A(ink, 0.85f), stroke: 1.6f));
                    s.Add(new Disc(12f, 12f, 4f, 4f, H("ff922b")));
                    s.Add(new Disc(21f, 10f, 3f, 3f, H("4dabf7")));
                    s.Add(new Disc(29f, 12f, 5f, 5f, H("51cf66")));
                    s.Add(new Disc(12f, 35f, 3f, 3f, ink));
                    s.Add(new Disc(28f, 35f, 3f, 3f, ink));
                    break;
                case 6: // segmented ring
                    for (int t = 0; t < 12; t++)
                    {
                        // Subtracting PI/2 starts the first segment at the top of the icon. Each
                        // segment spans 30 degrees.
                        float a0 = t / 12f * Mathf.PI * 2f - Mathf.PI * 0.5f;
                        float a1 = (t + 1) / 12f * Mathf.PI * 2f - Mathf.PI * 0.5f;
                        // Trimming 0.04 rad from both ends leaves a gap between neighbours. Only
                        // segment 0 takes the accent colour.
                        Wedge(s, 20f, 20f, 18f, a0 + 0.04f, a1 - 0.04f, t == 0 ? H("ff922b") : H("3b4a78"));
                    }
                    // The hub disc covers the inner points of all wedges, turning the fan into a
                    // ring.
                    s.Add(new Disc(20f, 20f, 6f, 6f, H("132554")));
                    break;
                case 7: // stack
                    s.Add(new Box(4f, 16f, 32f, 14f, 3f, H("ff922b")));
                    s.Add(new Box(4f, 16f, 32f, 5f, 2f, H("ffc078")));
                    s.Add(new Box(14f, 8f, 12f, 9f, 2f, H("e8590c"), stroke: 2f));
                    break;
                case 8: // central disc with two linked satellites
                    s.Add(new Disc(20f, 20f, 7f, 7f, H("ff4d6d")));
                    s.Add(new Disc(9f, 28f, 4.5f, 4.5f, H("e9ecef")));
                    s.Add(new Disc(31f, 28f, 4.5f, 4.5f, H("e9ecef")));
                    s.Add(new Lines(2.2f, A(ink, 0.6f), V(14f, 24f), V(12f, 26f)));
                    s.Add(new Lines(2.2f, A(ink, 0.6f), V(26f, 24f), V(28f, 26f)));
                    break;
                case 9: // light bulb
                    s.Add(new Disc(20f, 16f, 10f, 10f, H("ffd43b")));
                    s.Add(new Box(15f, 24f, 10f, 6f, 1.5f, H("ffd43b")));
                    s.Add(new Box(15f, 31f, 10f, 3f, 1.2f, H("c9b37a")));
                    s.Add(new Box(16.5f, 35f, 7f, 2.5f, 1f, H("c9b37a")));
                    s.Add(new Lines(1.2f, H("fff3bf"), V(16f, 13f), V(19f, 9f)));
                    break;
                case 10: // twin vertical bars
                    s.Add(new Box(11f, 9f, 6f, 22f, 2f, ink));
                    s.Add(new Box(23f, 9f, 6f, 22f, 2f, ink));
                    break;
                case 11: // arrowhead
                    s.Add(new Poly(ink, V(13, 8), V(31, 20), V(13, 32)));
                    break;
                case 12: // particle grid
                    for (int row = 0; row < 4; row++)
                    {
                        for (int col = 0; col < 4; col++)
                        {
                            // Cells are numbered row by row, so indices 12 to 15 (the fourth row,
                            // lowest on screen) take the second colour.
                            s.Add(new Disc(8 + col * 8, 8 + row * 8, 3f, 3f, (row * 4 + col) < 12 ? H("4dabf7") : H("ff922b")));
                        }
                    }
                    break;
                case 13: // line with two markers and a pointer
                    s.Add(new Lines(1.6f, A(ink, 0.8f), V(4, 26), V(36, 26)));
                    s.Add(new Disc(10f, 26, 3f, 3f, H("4dabf7")));
                    s.Add(new Disc(30f, 26, 3f, 3f, H("ff922b")));
                    s.Add(new Poly(H("f06aa8"), V(11, 12), V(19, 12), V(15, 20)));
                    break;
                case 14: // rings
                    s.Add(new Ring(20f, 20f, 15f, 15f, 2f, H("f06aa8")));
                    s.Add(new Ring(20f, 20f, 9f, 9f, 2f, H("f06aa8")));
                    s.Add(new Disc(20f, 20f, 3.4f, 3.4f, H("f06aa8")));
                    break;
                case 15: // two rows of blocks
                    s.Add(new Box(2f, 8f, 11f, 9f, 2f, H("ff4d6d")));
                    s.Add(new Box(13f, 8f, 11f, 9f, 2f, H("ff4d6d")));
                    s.Add(new Box(5f, 24f, 10f, 9f, 2f, H("ff4d6d")));
                    s.Add(new Box(15f, 24f, 10f, 9f, 2f, H("495057")));
                    s.Add(new Box(25f, 24f, 10f, 9f, 2f, H("ff4d6d")));
                    break;
                case 16: // twin dunes
                    s.Add(new Poly(H("ff922b"), V(4, 26), V(6, 21), V(11, 20), V(17, 20), V(20, 26), V(20, 30), V(4, 30)));
                    // The second dune repeats the first shape shifted right at 0.6 alpha.
                    s.Add(new Poly(H("ff922b", 0.6f), V(22, 26), V(24, 21), V(29, 20), V(35, 20), V(38, 26), V(38, 30), V(22, 30)));
                    break;
                case 17: // body on two legs with a curved tail
                    // Unequal radii (13 by 9) make the body an ellipse rather than a circle.
                    s.Add(new Disc(17f, 22f, 13f, 9f, H("868e96")));
                    s.Add(new Box(8f, 28f, 4f, 8f, 1f, H("868e96")));
                    s.Add(new Box(21f, 28f, 4f, 8f, 1f, H("868e96")));
                    s.Add(new Lines(3f, H("868e96"), V(5, 20), V(2, 26), V(3, 32)));
                    s.Add(new Disc(35f, 33f, 3f, 3f, H("ff922b")));
                    break;
                case 18: // framed panel with a dot and text lines
                    s.Add(new Box(3f, 9f, 34f, 22f, 3f, ink, stroke: 1.6f));
                    s.Add(new Disc(12f, 19f, 4f, 4f, A(ink, 0.5f)));
                    s.Add(new Lines(1.6f, ink, V(20f, 16f), V(32f, 16f)));
                    s.Add(new Lines(1.6f, ink, V(20f, 21f), V(29f, 21f)));
                    s.Add(new Lines(1.6f, ink, V(8f, 26f), V(32f, 26f)));
                    break;
                case 19: // flame and a drop
                    s.Add(new Poly(H("ff922b"), V(12, 34), V(5, 26), V(8, 16), V(12, 22), V(14, 8), V(20, 20), V(19, 28)));
                    s.Add(new Poly(H("ffd43b"), V(12, 34), V(9, 28), V(12, 24), V(15, 30)));
                    s.Add(new Poly(H("4dabf7"), V(29, 8), V(35, 22), V(23, 22)));
                    s.Add(new Disc(29f, 25f, 6f, 6f, H("4dabf7")));
                    break;
                case 20: // three linked nodes
                    s.Add(new Disc(11f, 14f, 6f, 6f, H("ff4d6d")));
                    s.Add(new Disc(29f, 14f, 6f, 6f, H("ff4d6d")));
                    s.Add(new Disc(20f, 30f, 6f, 6f, H("495057")));
                    s.Add(new Lines(2f, A(ink, 0.6f), V(11, 14), V(20, 30), V(29, 14)));
                    break;
                case 21: // bordered T
                    s.Add(new Box(6f, 6f, 28f, 28f, 5f, H("3a1f30")));
                    // The outline reuses the filled box's geometry, so the stroke band is centred
                    // on the fill's edge.
                    s.Add(new Box(6f, 6f, 28f, 28f, 5f, H("f06aa8"), stroke: 1.8f));
                    s.Add(new Box(14f, 13f, 12f, 3f, 1f, ink));
                    s.Add(new Box(18.5f, 13f, 3f, 15f, 1f, ink));
                    break;
                case 22: // two discs inside an orbit
                    s.Add(new Disc(14f, 20f, 6f, 6f, H("ff4d6d")));
                    s.Add(new Disc(26f, 20f, 6f, 6f, H("aab3c5")));
                    s.Add(new Ring(20f, 20f, 17f, 7f, 1.4f, H("9fb3ff", 0.8f)));
                    s.Add(new Disc(36f, 18f, 2.4f, 2.4f, H("4dabf7")));
                    break;
                case 23: // large disc beside a dot lattice
                    s.Add(new Disc(11f, 20f, 8f, 8f, H("d6334f")));
                    // A 5 by 5 lattice with steps of 3.2 and 3.4, spanning x 24 to 36.8 and y 13
                    // to 26.6.
                    for (int r = 0; r < 5; r++)
                    {
                        for (int c = 0; c < 5; c++)
                        {
                            s.Add(new Disc(24f + c * 3.2f, 13f + r * 3.4f, 1f, 1f, H("4dabf7")));
                        }
                    }
                    break;
                case 24: // figure in a coat
                    s.Add(new Disc(20, 7, 4f, 4f, H("ffd8a8")));
                    s.Add(new Poly(H("868e96"), V(10, 12), V(30, 12), V(32, 36), V(8, 36)));
                    s.Add(new Box(14, 16, 12, 16, 2f, H("5c6370")));
                    s.Add(new Lines(1.4f, A(ink, 0.7f), V(10, 12), V(30, 12), V(32, 36), V(8, 36), V(10, 12)));
                    break;
                case 25: // red cross
                    s.Add(new Box(4f, 4f, 32f, 32f, 6f, H("e9ecef")));
                    s.Add(new Box(16, 9, 8, 22, 1.5f, H("ff4d6d")));
                    s.Add(new Box(9, 16, 22, 8, 1.5f, H("ff4d6d")));
                    break;
                case 26: // branching stem with grains
                    s.Add(new Lines(2f, H("2f9e44"), V(20f, 36f), V(20f, 24f), V(22f, 14f), V(25f, 6f)));
                    s.Add(new Lines(2f, H("2f9e44"), V(20f, 30f), V(14f, 24f), V(9f, 16f)));
                    s.Add(new Lines(2f, H("2f9e44"), V(20f, 28f), V(28f, 22f), V(33f, 14f)));
                    for (int t = 0; t < 5; t++)
                    {
                        // t % 2 shifts every other grain 3.5 right, so the grains zig-zag up the
                        // stem.
                        s.Add(new Disc(24 + (t % 2) * 3.5f, 7 + t * 3.3f, 1.8f, 2.6f, H("fab005")));
                    }
                    break;
                case 27: // radiation trefoil
                    s.Add(new Disc(20f, 20f, 18f, 18f, H("ffd43b")));
                    s.Add(new Disc(20f, 20f, 3.4f, 3.4f, H("222222")));
                    for (int b = 0; b < 3; b++)
                    {
                        // A half-turn (PI/2) points the first blade straight down, and the other
                        // two follow 120 degrees apart.
                        float a = Mathf.PI * 0.5f + b * Mathf.PI * 2f / 3f;
                        // A half-width of 0.52 rad (about 30 degrees) makes each blade 60 degrees
                        // wide.
                        Wedge(s, 20f, 20f, 15.5f, a - 0.52f, a + 0.52f, H("222222"));
                    }
                    // Redrawing the backdrop colour at radius 5.2 cuts a gap between the blades
                    // and the centre dot, which is redrawn next.
                    s.Add(new Disc(20f, 20f, 5.2f, 5.2f, H("ffd43b")));
                    s.Add(new Disc(20f, 20f, 3.2f, 3.2f, H("222222")));
                    break;
                case 28: // mushroom cloud
                    s.Add(new Disc(20f, 12, 13f, 8f, H("ff922b")));
                    s.Add(new Disc(20f, 10, 9f, 5f, H("ffd43b")));
                    s.Add(new Box(16, 16, 8, 16, 2f, H("e8590c")));
                    s.Add(new Disc(20f, 33, 14f, 4f, H("868e96")));
                    break;
                case 29: // vessels with vapour
                    s.Add(new Poly(H("adb5bd"), V(8, 36), V(11, 12), V(19, 12), V(22, 36)));
                    s.Add(new Box(24, 22, 12, 14, 2f, H("868e96")));
                    // A on top of H replaces the default alpha of 1 with 0.8 (0.6 on the next
                    // puff).
                    s.Add(new Disc(12, 8, 4f, 3f, A(H("dee2e6"), 0.8f)));
                    s.Add(new Disc(18, 5, 5f, 3.5f, A(H("dee2e6"), 0.6f)));
                    break;
                case 30: // framed glowing disc
                    s.Add(new Box(5f, 5f, 30f, 30f, 6f, H("2b3245")));
                    s.Add(new Disc(20f, 20f, 10f, 10f, H("ff922b")));
                    s.Add(new Disc(20f, 20f, 6f, 6f, H("ffd43b")));
                    break;
                case 31: // base with three rounded shapes
                    s.Add(new Box(5f, 22f, 30f, 13f, 4f, H("4dabf7")));
                    s.Add(new Disc(13, 14, 5f, 4f, H("dee2e6")));
                    s.Add(new Disc(22, 10, 6f, 5f, H("dee2e6")));
                    s.Add(new Disc(30, 15, 4f, 3.5f, H("dee2e6")));
                    break;
                case 32: // ringed star
                    // The ring takes the caller's ink at 0.6 alpha, so a repainted icon changes
                    // this ring too.
                    s.Add(new Ring(20f, 20f, 15f, 15f, 2f, A(ink, 0.6f)));
                    s.Add(new Lines(3f, H("f06aa8"), V(20, 6), V(20, 34)));
                    s.Add(new Lines(3f, H("f06aa8"), V(6, 20), V(34, 20)));
                    s.Add(new Lines(3f, H("f06aa8"), V(10, 10), V(30, 30)));
                    s.Add(new Lines(3f, H("f06aa8"), V(30, 10), V(10, 30)));
                    s.Add(new Disc(20f, 20f, 3.5f, 3.5f, ink));
                    break;
                case 33: // lightning bolt on a panel
                    s.Add(new Box(6, 9, 28, 22, 5f, H("495057")));
                    // One open polyline of three strokes forms the zig-zag bolt.
                    s.Add(new Lines(3f, H("ffd43b"), V(23, 12), V(16, 21), V(24, 21), V(17, 30)));
                    break;
                case 34: // house with a lit window
                    s.Add(new Poly(H("868e96"), V(5, 20), V(20, 6), V(35, 20)));
                    s.Add(new Box(9f, 20, 22, 16, 1.5f, H("adb5bd")));
                    s.Add(new Disc(20f, 27, 4.5f, 4.5f, H("ffd43b")));
                    break;
            }
            return s;
        }

        // ------------------------------------------------------------------
        // Rasterization: sample shapes with 4x4 super-sampled coverage so a
        // 96px texture reads as a small smooth picture, not a pixel mosaic.
        // ------------------------------------------------------------------

        internal static Texture2D Paint(int id, Color ink, int size = 96)
        {
            // The shapes are rebuilt and a new texture is created on every call; nothing is cached
            // between calls.
            var shapes = Build(id, ink);
            const float icon = 40f;
            // Icon units per pixel: at the default 96 px, step is 40 / 96, about 0.417.
            float step = icon / size;
            var pixels = new Color[size * size];
            for (int py = 0; py < size; py++)
            {
                for (int px = 0; px < size; px++)
                {
                    float r = 0f, g = 0f, b = 0f, a = 0f;
                    for (int sy = 0; sy < 4; sy++)
                    {
                        for (int sx = 0; sx < 4; sx++)
                        {
                            // Sub-sample offsets are 0.125, 0.375, 0.625 and 0.875 of a pixel, the
                            // centres of a 4 by 4 grid. The work is size squared times 16 samples
                            // times the shape count: 147,456 samples for each shape at 96 px.
                            float x = (px + (sx + 0.5f) / 4f) * step;
                            // Texture row 0 is the bottom in Unity, so y is flipped to put icon y
                            // = 0 at the top of the image.
                            float y = (size - (py + (sy + 0.5f) / 4f)) * step;
                            float cr = 0f, cg = 0f, cb = 0f, ca = 0f;
                            // Each sample starts transparent and applies every hit shape in list
                            // order with the "over" operator. The colour channels are kept
                            // premultiplied by alpha.
                            foreach (var sh in shapes)
                            {
                                if (!sh.Hit(x, y))
                                {
                                    continue;
                                }
                                float na = sh.c.a;
                                cr = sh.c.r * na + cr * (1f - na);
                                cg = sh.c.g * na + cg * (1f - na);
                                cb = sh.c.b * na + cb * (1f - na);
                                ca = na + ca * (1f - na);
                            }
                            r += cr;
                            g += cg;
                            b += cb;
                            a += ca;
                        }
                    }
                    // a becomes the pixel's coverage. One opaque shape covering 4 of 16 samples
                    // gives a = 0.25, and dividing the premultiplied sums by it recovers that
                    // shape's straight colour.
                    a /= 16f;
                    // The threshold avoids dividing by a near-zero alpha; uncovered pixels become
                    // transparent black.
                    pixels[py * size + px] = a > 0.0001f
                        ? new Color(r / 16f / a, g / 16f / a, b / 16f / a, a)
                        : new Color(0f, 0f, 0f, 0f);
                }
            }
            // No mip chain is created. Clamp stops bilinear filtering from blending in pixels from
            // the opposite edge.
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoIcon" + id,
            };
            t.SetPixels(pixels);
            // Apply uploads the pixels without recalculating mips and keeps the texture readable.
            t.Apply(false, false);
            return t;
        }

        /// <summary>
        /// Base for every primitive. Paint reads c for the colour and asks Hit whether an
        /// icon-space point lies inside.
        /// </summary>
        abstract class Shape
        {
            public Color c;

            public abstract bool Hit(float x, float y);
        }

        /// <summary>
        /// An axis-aligned ellipse with radii rx and ry; equal radii give a circle.
        /// </summary>
        sealed class Disc : Shape
        {
            readonly float _cx;
            readonly float _cy;
            readonly float _rx;
            readonly float _ry;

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
                float a = (x - _cx) / _rx;
                float b = (y - _cy) / _ry;
                // Normalising by each radius turns the test into the unit-circle check, with
                // points on the edge counting as inside.
                return a * a + b * b <= 1f;
            }
        }

        /// <summary>
        /// An elliptical outline of width w centred on the ellipse with radii rx and ry.
        /// </summary>
        sealed class Ring : Shape
        {
            readonly float _cx;
            readonly float _cy;
            readonly float _rx;
            readonly float _ry;
            readonly float _w;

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
                float a = x - _cx;
                float b = y - _cy;
                float d = Mathf.Sqrt(a * a + b * b);
                // e scales linearly with distance along any ray from the centre, so d / e is where
                // that ray meets the ellipse.
                float e = Mathf.Sqrt(a * a / (_rx * _rx) + b * b / (_ry * _ry));
                // At the centre, e is zero and the point cannot lie on the band, so the test
                // returns false before dividing.
                if (e < 0.00001f)
                {
                    return false;
                }
                float g = d / e;
                // Width is measured along the ray from the centre. For a circle with radius 15 and
                // w = 2, e = d / 15, g = 15, and points 14 to 16 from the centre hit.
                return Mathf.Abs(g - d) <= _w * 0.5f;
            }
        }

        /// <summary>
        /// A rounded rectangle given by its top-left corner and size in icon units, tested through
        /// its signed distance.
        /// </summary>
        sealed class Box : Shape
        {
            readonly float _cx;
            readonly float _cy;
            readonly float _hx;
            readonly float _hy;
            readonly float _r;
            readonly float _stroke;

            public Box(float x, float y, float w, float h, float r, Color c, float stroke = 0f)
            {
                _cx = x + w * 0.5f;
                _cy = y + h * 0.5f;
                _hx = w * 0.5f;
                _hy = h * 0.5f;
                // The corner radius is capped at half the shorter side. For Box(6, 6, 9, 6, 2),
                // the half sizes are 4.5 and 3 and the radius stays 2.
                _r = Mathf.Min(r, Mathf.Min(_hx, _hy));
                _stroke = stroke;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                float ax = Mathf.Abs(x - _cx) - (_hx - _r);
                float ay = Mathf.Abs(y - _cy) - (_hy - _r);
                // Standard rounded-box signed distance: negative inside, positive outside. For
                // Box(3, 10, 15, 24, 4) at its centre (10.5, 22), ax = -3.5 and ay = -8, so d =
                // -3.5 - 4 = -7.5, which is 7.5 inside the nearest edge.
                float d = Mathf.Sqrt(Mathf.Max(ax, 0f) * Mathf.Max(ax, 0f) + Mathf.Max(ay, 0f) * Mathf.Max(ay, 0f))
                        + Mathf.Min(Mathf.Max(ax, ay), 0f) - _r;
                // With a stroke, only points within half the stroke of the outline hit, on either
                // side of it. Otherwise the whole interior fills.
                return _stroke > 0f ? Mathf.Abs(d) <= _stroke * 0.5f : d <= 0f;
            }
        }

        /// <summary>
        /// An open polyline of round-capped segments of width w. Closing a shape requires repeating
        /// its first point, and fewer than two points never hit.
        /// </summary>
        sealed class Lines : Shape
        {
            readonly Vector2[] _p;
            readonly float _w;

            public Lines(float w, Color c, params Vector2[] p)
            {
                _p = p;
                _w = w;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                var q = new Vector2(x, y);
                float hw = _w * 0.5f;
                for (int i = 0; i < _p.Length - 1; i++)
                {
                    Vector2 a = _p[i];
                    Vector2 ab = _p[i + 1] - a;
                    // Projects the point onto the segment and clamps to its ends, which rounds the
                    // caps. The floor on the length keeps a zero-length segment from dividing by
                    // zero.
                    float t = Mathf.Clamp01(Vector2.Dot(q - a, ab) / Mathf.Max(ab.sqrMagnitude, 0.000001f));
                    // Comparing squared distances avoids a square root for every segment and
                    // sample.
                    if ((a + ab * t - q).sqrMagnitude <= hw * hw)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A filled polygon in either winding, using the even-odd rule, so self-crossing outlines
        /// leave alternating holes.
        /// </summary>
        sealed class Poly : Shape
        {
            readonly Vector2[] _p;

            public Poly(Color c, params Vector2[] p)
            {
                _p = p;
                this.c = c;
            }

            public override bool Hit(float x, float y)
            {
                bool inside = false;
                for (int i = 0, j = _p.Length - 1; i < _p.Length; j = i++)
                {
                    Vector2 a = _p[i];
                    Vector2 b = _p[j];
                    // Counts edges that straddle the sample's height and cross it to the right.
                    // The straddle check guarantees a.y differs from b.y before the division.
                    if ((a.y > y) != (b.y > y) && x < (b.x - a.x) * (y - a.y) / (b.y - a.y) + a.x)
                    {
                        inside = !inside;
                    }
                }
                return inside;
            }
        }
    }
}
