/*
 * Builds the 3D scenes for the lab and runs the LED cell's step logic. Static helpers make meshes
 * and a glow texture in code. BuildLbStage creates one root and builds the LED-cell and
 * thermal-cell scenes under it, storing transforms, renderers and paths in fields. The LED part
 * tracks six steps in _ldDone plus the reversed, dried and running-animation state. LedDo checks
 * the order of steps before it starts a step's animation, and LedReset and LedPaint bring the
 * scene objects back in line with those flags.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        // ---------------------------------------------------------------- Procedural helpers
        private static Mesh BuildCone()
        {
            // Vertices are not shared between triangles, so RecalculateNormals gives each facet
            // its own flat normal.
            var v = new List<Vector3>(); var t = new List<int>();
            // There are 24 wedges around the cone. Each wedge adds 6 vertices and 2 triangles, so
            // the mesh has 144 vertices.
            const int n = 24;
            for (var i = 0; i < n; i++)
            {
                // a and b are the start and end angles of one wedge. With n = 24, each wedge spans
                // 15 degrees.
                var a = i / (float)n * Mathf.PI * 2f;
                var b = (i + 1) / (float)n * Mathf.PI * 2f;
                // The base circle has radius 0.5 and lies at y = 0. The apex sits 1 unit above its
                // centre.
                var p0 = new Vector3(Mathf.Cos(a) * 0.5f, 0, Mathf.Sin(a) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(b) * 0.5f, 0, Mathf.Sin(b) * 0.5f);
                var apex = new Vector3(0, 1f, 0);
                int s = v.Count;
                v.Add(p0); v.Add(apex); v.Add(p1);
                t.Add(s); t.Add(s + 1); t.Add(s + 2);
                // This second triangle closes the base by joining the wedge's two rim points to
                // the centre of the base.
                s = v.Count; v.Add(p0); v.Add(p1); v.Add(Vector3.zero);
                t.Add(s); t.Add(s + 1); t.Add(s + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(v); m.SetTriangles(t, 0); m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Builds a box of size w×h×d whose edges and corners are rounded with radius r. Every
        /// point on each face is pushed out from an inner box that is shrunk by r. As an example,
        /// take w = 2 and r = 0.2, so half.x = 0.8. A point on the face at x = 1 clamps to 0.8,
        /// then moves 0.2 along +x and lands back at 1. A corner at (1,1,1), with h and d also 2,
        /// ends up about 0.915 from the centre on each axis.
        /// </summary>
        private static Mesh RoundBox(float w, float h, float d, float r)
        {
            var points = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            // half holds the half-extents of the inner box. When r is 0 it is the box itself.
            var half = new Vector3(w * .5f - r, h * .5f - r, d * .5f - r);
            var dirs = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            const int seg = 24;
            foreach (var dir in dirs)
            {
                // A cyclic swap of the axes gives a tangent at right angles to dir. For
                // Vector3.right the tangent is forward and the binormal is down.
                var tangent = new Vector3(dir.y, dir.z, dir.x);
                var binormal = Vector3.Cross(dir, tangent);
                var start = points.Count;
                // Each face is a grid of (seg+1)² = 625 vertices, so the six faces add up to 3750
                // vertices.
                for (var u = 0; u <= seg; u++)
                {
                    for (var v = 0; v <= seg; v++)
                    {
                        // sx and sy run from -1 to 1 across the face of a unit cube, before it is
                        // scaled to the box size.
                        var sx = (u / (float)seg) * 2f - 1f;
                        var sy = (v / (float)seg) * 2f - 1f;
                        var cube = dir + tangent * sx + binormal * sy;
                        var actual = new Vector3(cube.x * w * .5f, cube.y * h * .5f, cube.z * d * .5f);
                        var center = new Vector3(Mathf.Clamp(actual.x, -half.x, half.x), Mathf.Clamp(actual.y, -half.y, half.y), Mathf.Clamp(actual.z, -half.z, half.z));
                        var off = actual - center;
                        // If a point lies exactly on the inner box, as happens when r is 0, its
                        // offset is empty. The face direction then serves as the normal in place
                        // of normalising a zero vector.
                        var engaged = off.sqrMagnitude > 1e-8f ? off.normalized : dir;
                        points.Add(center + engaged * r);
                        normals.Add(engaged);
                    }
                }
                for (var u = 0; u < seg; u++)
                {
                    for (var v = 0; v < seg; v++)
                    {
                        // i is the grid corner (u, v). i+seg+1 is the next column and i+1 is the
                        // next row, and together they form two triangles per cell.
                        var i = start + u * (seg + 1) + v;
                        triangles.Add(i); triangles.Add(i + seg + 1); triangles.Add(i + 1);
                        triangles.Add(i + 1); triangles.Add(i + seg + 1); triangles.Add(i + seg + 2);
                    }
                }
            }
            var mesh = new Mesh { name = "IsoGlassBox", indexFormat = IndexFormat.UInt32 };
            mesh.SetVertices(points); mesh.SetNormals(normals); mesh.SetTriangles(triangles, 0); mesh.RecalculateBounds();
            return mesh;
        }

        private static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            // c is the pixel centre. For size 64, c = 31.5.
            var c = (size - 1) * .5f;
            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                {
                    // d is the distance from the centre, divided by the radius. Pixels past the
                    // inscribed circle, such as the corners, clamp to 1.
                    var d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    // The alpha falls off along a curve. At d = 0.5, alpha = 0.5^2.2, which is
                    // about 0.22, and at d ≥ 1 it is 0, so the sprite fades to clear.
                    var a = Mathf.Pow(1 - d, 2.2f);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            // Apply(false, false) uploads the pixels without building mipmaps and keeps the
            // texture readable on the CPU.
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Builds a closed tube that follows an ellipse in the XZ plane, with radii rx and rz. The
        /// tube's cross-section is a circle of radius thick, made from `sides` vertices.
        /// </summary>
        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            var verts = new Vector3[(seg + 1) * sides];
            var norms = new Vector3[verts.Length];
            // The loop runs to i == seg, so the last ring repeats the first one at angle 2π.
            // Because of this the path needs no wrap-around indices, while the ring's sides wrap
            // with % sides.
            for (var i = 0; i <= seg; i++)
            {
                var a = i / (float)seg * Mathf.PI * 2f;
                var c = new Vector3(rx * Mathf.Cos(a), 0, rz * Mathf.Sin(a));
                // tg is the derivative of the ellipse at angle a. Crossing it with up gives a
                // horizontal vector at right angles to the path, which lies in the tube's
                // cross-section plane.
                var tg = new Vector3(-rx * Mathf.Sin(a), 0, rz * Mathf.Cos(a));
                var side = Vector3.Cross(Vector3.up, tg.normalized).normalized;
                for (var k = 0; k < sides; k++)
                {
                    var ang = k / (float)sides * Mathf.PI * 2f;
                    var offset = Vector3.up * Mathf.Cos(ang) + side * Mathf.Sin(ang);
                    verts[i * sides + k] = c + offset * thick;
                    // The unit offset from the path centre doubles as the vertex normal, so no
                    // RecalculateNormals call is needed.
                    norms[i * sides + k] = offset;
                }
            }
            var tri = new List<int>(seg * sides * 6);
            for (var i = 0; i < seg; i++)
                for (var k = 0; k < sides; k++)
                {
                    var a0 = i * sides + k; var a1 = i * sides + (k + 1) % sides;
                    var b0 = a0 + sides; var b1 = a1 + sides;
                    tri.Add(a0); tri.Add(b0); tri.Add(a1);
                    tri.Add(a1); tri.Add(b0); tri.Add(b1);
                }
            var m = new Mesh { name = "IsoRing", vertices = verts, normals = norms };
            m.SetTriangles(tri, 0); m.RecalculateBounds();
            return m;
        }

        // ---------------------------------------------------------------- State
        private Salt ThSalt { get { return Salts[_lbMode == 2 ? 1 : 0]; } }
        private QFlow ThQ { get { return _lbMode == 2 ? _caQ : _nhQ; } }

        /// <summary>
        /// Empties the lists and nulls the references for the lab's objects and controls.
        /// BuildLedStage and BuildThStage add to these lists, for example 12 entries each to
        /// _ldDots and _ldDotS, so without this step they would keep growing on a later build.
        /// </summary>
        private void ClearLbRefs()
        {
            _ldDots.Clear(); _ldDotS.Clear(); _thPts.Clear(); _thSpeckList.Clear(); _thRows.Clear(); _lbModes = null; _ldStepPills = null;
            _ldAsk = _thAsk = null; _ldNext = _ldRevBtn = _ldDryBtn = _ldReset = _thAdd = _thStirBtn = _thNew = null; _ldQ = _nhQ = _caQ = null;
            _thSm = _thS0 = _thS1 = null;
        }

        // ================================================================ LAB BUILD
        private void BuildLbStage()
        {
            // The lab root hangs under _view at the offset LbOff. Realize runs on it only after
            // both stages have been added beneath it.
            _lbRoot = Node("Virtual Lab Model", _view).transform;
            _lbRoot.localPosition = LbOff;
            BuildLedStage();
            BuildThStage();
            Realize(_lbRoot);
        }

        // ────── Electrolyte bottle (shared) ──────
        private Transform LbBottle(Transform R, string nm, string label, Color liq, Vector3 at)
        {
            // B is already a Transform, so the B.transform that is returned is B itself.
            var B = Node(nm, R).transform; B.localPosition = at;
            // This is a lathe profile given as (radius, height) pairs. It goes up the outer wall
            // to the shoulder and neck, then comes back down the inner wall to a floor at 0.1,
            // which gives the glass its thickness.
            var prof = new[] {
                new Vector2(0,0), new Vector2(.42f,0), new Vector2(.45f,.08f), new Vector2(.45f,1.1f),
                new Vector2(.2f,1.45f), new Vector2(.16f,1.7f), new Vector2(.14f,1.7f), new Vector2(.14f,1.46f),
                new Vector2(.4f,1.1f), new Vector2(.4f,.1f), new Vector2(0f,.1f) };
            // Persist stores the lathed bottle under a key, so every bottle can use the same mesh.
            Solid(B, "Glass", Persist("mesh_reagent_bottle", () => Lathe("Bottle", prof, 48)), RealGlass, Vector3.zero, Vector3.one);
            var lq = Solid(B, "Liquid", CylMesh, RealWater, new Vector3(0, .55f, 0),
                new Vector3(.78f, .9f, .78f), Quaternion.identity, false);
            // The liquid starts from the shared water material and is then tinted with the colour
            // given for this bottle.
            TintColor(lq, liq);
            Solid(B, "Label", CylMesh, Lit("bottle_label", Hex("f8f9fa"), .30f),
                new Vector3(0, .6f, 0), new Vector3(.915f, .42f, .915f));
            var t = Label(B, label, Hex("212529"), 2.6f, "Label Text");
            t.transform.localPosition = new Vector3(0, .6f, -.47f); t.fontStyle = FontStyles.Bold;
            return B.transform;
        }

        // ================================================================ STAGE · LED CELL
        private void BuildLedStage()
        {
            // Index 0 is always the zinc side at negative x, and index 1 is the copper side at
            // positive x. The same rule applies to the beakers, bottles, strips and tags.
            _ledRoot = Node("LED Cell", _lbRoot).transform; var R = _ledRoot;
            Box(R, "Bench", Bench, new Vector3(0, -0.12f, 0), new Vector3(9.4f, .22f, 3.6f));
            ShadowBlob(R, new Vector3(0, -0.24f, 0), 10f, 4.4f);

            // ---- beakers ----
            var bLiq = new[] { Hex("f1f3f5", .18f), Hex("1c7ed6", .55f) };
            for (var i = 0; i < 2; i++)
            {
                // The beakers sit at x = ±1.5 and the bottles further out at x = ±3.4.
                var x = i == 0 ? -1.5f : 1.5f;
                _ldBk[i] = MakeBeaker(R, i == 0 ? "Zn Beaker" : "Cu Beaker", 0.62f, 0f, bLiq[i]);
                _ldBk[i].g.localPosition = new Vector3(x, 0, 0);
                ShadowBlob(R, new Vector3(x, .012f, 0), 2.6f, 2.2f);
                _ldBottle[i] = LbBottle(R, i == 0 ? "ZnSO4 Bottle" : "CuSO4 Bottle",
                    i == 0 ? "ZnSO₄" : "CuSO₄", bLiq[i], new Vector3(i == 0 ? -3.4f : 3.4f, 0f, 0.6f));

                var sMat = i == 0 ? Lit("gv_metal_Zn", Hex("9fb3c8"), .72f, .85f) : Lit("gv_metal_Cu", Hex("d9773a"), .72f, .85f);
                _ldStrip[i] = Node(i == 0 ? "Zinc Strip" : "Copper Strip", R).transform;
                Box(_ldStrip[i], "Plate", sMat, new Vector3(0, 1f, 0), new Vector3(.5f, 2.3f, .05f));
                // _ldStripHome and _ldStripRot are where each strip rests on the bench. The -90°
                // turn about x lays it down. LedReset puts the strips back here.
                _ldStripHome[i] = new Vector3(i == 0 ? -2.6f : 2.6f, 0.05f, -1.1f);
                _ldStripRot[i] = Quaternion.Euler(-90f, i == 0 ? 20f : -20f, 0f);
                // The dipped position sits 0.35 outward from the centre of its beaker, toward the
                // outer side.
                _ldStripIn[i] = new Vector3(x + (i == 0 ? -.35f : .35f), .15f, 0f);
                Tag3D(R, i == 0 ? "Zn" : "Cu", Color.white, 4.4f, new Vector3(x + (i == 0 ? -.95f : .95f), 2.85f, 0f));
            }

            // pour stream
            _ldStream = Solid(R, "Pour Stream", CylMesh, RealWater, Vector3.zero, new Vector3(.07f, 1f, .07f), Quaternion.identity, false).transform;
            _ldStream.gameObject.SetActive(false);

            // ---- paper bridge (inverted U) ----
            var bridgePath = new[] {
                new Vector3(-1.1f,.9f,.2f), new Vector3(-1.1f,2.25f,.2f), new Vector3(-0.8f,2.45f,.2f),
                new Vector3(0.8f,2.45f,.2f), new Vector3(1.1f,2.25f,.2f), new Vector3(1.1f,.9f,.2f) };
            _ldPaper = Node("Paper Bridge", R).transform;
            // A 4-sided tube scaled to 0.35 in z gives a flat strip in place of a round rope.
            _ldPaperR = Solid(_ldPaper, "Paper", Own(TubeAlong(bridgePath, .09f, .09f, 60, 4)),
                Lit("filter_paper", Hex("f8f9fa"), .15f), Vector3.zero, new Vector3(1, 1, .35f));
            // The bridge rests here tilted -60° about x, which is the same pose that LedReset
            // sets.
            _ldPaperHome = new Vector3(0f, 1.6f, -0.9f);
            Tag3D(_ldPaper, "ভেজা কাগজ (KNO₃)", Hex("dee2e6"), 2.8f, new Vector3(0, 2.75f, .2f));

            // ---- LED stand + LED ----
            var ledPos = new Vector3(0f, 4.2f, 0f);
            Box(R, "LED Stand", Lit("led_stand", Hex("343a40"), .40f, .1f), new Vector3(0, 3.6f, .35f), new Vector3(.9f, .18f, .5f));
            Solid(R, "Stand Rod", CylMesh, Steel, new Vector3(0, 1.8f, .55f), new Vector3(.08f, 3.6f, .08f));
            Box(R, "Stand Foot", Steel, new Vector3(0, .04f, .55f), new Vector3(.9f, .08f, .7f));

            _ldLed = Node("LED", R).transform; _ldLed.localPosition = ledPos;
            _ldDome = Solid(_ldLed, "Dome", Own(Lathe("LedDome", new[] { new Vector2(0, 0), new Vector2(.2f, 0), new Vector2(.2f, .04f),
                new Vector2(.17f, .05f), new Vector2(.17f, .3f), new Vector2(.12f, .43f), new Vector2(0, .47f) }, 32)),
                Glass("led_dome", Hex("ff6b6b", .6f), .95f), Vector3.zero, Vector3.one);
            Solid(_ldLed, "Long Leg (+)", CylMesh, Steel, new Vector3(.08f, -.3f, 0f), new Vector3(.025f, .6f, .025f));
            Solid(_ldLed, "Short Leg (−)", CylMesh, Steel, new Vector3(-.08f, -.22f, 0f), new Vector3(.025f, .44f, .025f));
            _ldPolTag = Tag3D(R, "", Hex("ced4da"), 2.8f, ledPos + new Vector3(0, .95f, 0));
            _ldGlow = Glow(R, Hex("ff6b6b"), 2.4f, "LED Glow"); _ldGlow.localPosition = ledPos + new Vector3(0, .25f, 0);
            // The LED light reaches intensity 2.5 only while tab 4 and mode 0 are shown and LedOn
            // is true. Otherwise it is 0.
            AddFxLight(R, ledPos + new Vector3(0f, 0.2f, -.4f), 5f, () => _tab == 4 && _lbMode == 0 && LedOn ? 2.5f : 0f, () => Hex("ff6b6b"));

            // ---- wires ----
            _ldWires = Node("Wires", R).transform;
            // Wire A runs from the clip on the zinc side to the LED's short leg. Wire B runs from
            // the long leg to the clip on the copper side.
            var wA = Cable(_ldWires, WireBlack, .04f, new[] { new Vector3(-1.85f, 2.6f, 0f), new Vector3(-1.9f, 3.6f, -.1f), new Vector3(-.6f, 4.1f, -.1f), ledPos + new Vector3(-.08f, -.44f, 0f) });
            var wB = Cable(_ldWires, WireRed, .04f, new[] { ledPos + new Vector3(.08f, -.6f, 0f), new Vector3(.6f, 4.0f, -.1f), new Vector3(1.9f, 3.6f, -.1f), new Vector3(1.85f, 2.6f, 0f) });
            Clip(_ldWires, new Vector3(-1.85f, 2.45f, 0), false); Clip(_ldWires, new Vector3(1.85f, 2.45f, 0), true);

            // The two wires are joined into one path in this order, so the path runs from zinc,
            // through the LED, to copper.
            _ldWire = new List<Vector3>(wA); _ldWire.AddRange(wB);
            Along(_ldWire, 0f, out _ldWireLen);
            // The 12 electron dots are spread evenly by arc length. For a path 12 units long, they
            // sit at 0, 1, 2 and so on up to 11.
            for (var i = 0; i < 12; i++)
            {
                _ldDots.Add(Glowing(_ldWires, "Electron", .05f, Hex("ffd43b"), 1.4f));
                _ldDotS.Add(i / 12f * _ldWireLen);
            }
        }

        // ================================================================ STAGE · THERMAL CELL
        private void BuildThStage()
        {
            _thRoot = Node("Thermal", _lbRoot).transform; var R = _thRoot;
            Box(R, "Bench", Bench, new Vector3(0, -0.12f, 0), new Vector3(9.4f, .22f, 3.6f));
            ShadowBlob(R, new Vector3(0, -0.24f, 0), 10f, 4.4f);

            // beaker
            _thBk = MakeBeaker(R, "Beaker", 0.78f, 0.55f, Hex("e7f5ff", .22f));
            // The thermal beaker sits left of centre, and the watch glass and graph are on the
            // right.
            _thBk.g.localPosition = new Vector3(-1.2f, 0, 0);
            ShadowBlob(R, new Vector3(-1.2f, .012f, 0), 3.2f, 2.6f);
            Tag3D(R, "৫০ g পাতিত পানি", Hex("dee2e6"), 3f, new Vector3(-1.2f, -0.5f, -1.5f));

            // thermometer
            _thThermo = MakeThermo(R, new Vector3(-0.65f, 2.55f, 0.15f));

            // glass rod (for stirring)
            _thRod = Node("Stir Rod", R).transform; _thRod.localPosition = new Vector3(-1.55f, .25f, .1f);
            Solid(_thRod, "Glass Rod", CylMesh, Glass("glass_rod", Hex("e7f5ff", .5f), .95f),
                new Vector3(0, 1.6f, 0), new Vector3(.09f, 3.2f, .09f));
            // The stir rod leans 12° about z.
            _thRod.localRotation = Quaternion.Euler(0, 0, 12);

            // ---- watch glass with heap ----
            var wgPos = new Vector3(1.4f, 0.05f, -0.2f);
            Solid(R, "Watch Glass", PanMesh, RealGlass, wgPos, new Vector3(1.6f, .6f, 1.6f));
            _thPile = Node("Pile", R).transform; _thPile.localPosition = wgPos + new Vector3(0, .08f, 0);
            _thPileR = Solid(_thPile, "Powder", SphereMesh, Lit("powder", Hex("f8f9fa"), .2f), Vector3.zero, new Vector3(.9f, .3f, .9f));
            // Eighteen small crystals are scattered at random over the powder heap. Their
            // positions change on every build.
            for (var i = 0; i < 18; i++)
                Solid(_thPile, "Crystal", BoxMesh, Lit("crystal", Hex("ffffff"), .85f),
                    new Vector3(Rnd(-.3f, .3f), Rnd(.05f, .14f), Rnd(-.3f, .3f)), Vector3.one * Rnd(.05f, .09f), UnityEngine.Random.rotation);
            _thPileTag = Tag3D(R, "", Hex("dee2e6"), 3f, wgPos + new Vector3(0, -0.5f, -1.1f));

            // ---- spoon ----
            _thSpoon = Node("Spoon", R).transform;
            var metal = Lit("spoon", Hex("ced4da"), .85f, .95f);
            Solid(_thSpoon, "Handle", CylMesh, metal, new Vector3(.55f, 0, 0), new Vector3(.05f, 1.1f, .05f), Quaternion.Euler(0, 0, 90));
            Solid(_thSpoon, "Bowl", PanMesh, metal, Vector3.zero, new Vector3(.4f, .4f, .4f));
            Solid(_thSpoon, "Scoop", SphereMesh, Lit("powder", Hex("f8f9fa"), .2f), new Vector3(0, .08f, 0), new Vector3(.28f, .1f, .28f));
            _thSpoonHome = new Vector3(2.3f, 0.35f, -0.6f);
            _thSpoon.localPosition = _thSpoonHome;

            // crystal specks
            _thSpecks = Node("Specks", R).transform;
            // Forty specks are made once and hidden. They are kept in _thSpeckList as a pool.
            for (var i = 0; i < 40; i++)
            {
                var sp = Solid(_thSpecks, "Speck", BoxMesh, Lit("crystal", Hex("ffffff"), .85f), Vector3.zero, Vector3.one * Rnd(.04f, .07f), UnityEngine.Random.rotation);
                sp.gameObject.SetActive(false);
                _thSpeckList.Add(sp.transform);
            }

            // ---- big T-graph panel ----
            var gp = new Vector3(2.1f, 3.6f, 0.4f);
            Box(R, "Graph Panel", Lit("graph_bg", Hex("12162a"), .40f), gp, new Vector3(3.2f, 2.0f, .05f));
            // _thGraphO is the lower-left origin of the graph. The axes run 2.9 to the right and
            // 1.7 upward, inside the 3.2×2.0 panel.
            _thGraphO = gp + new Vector3(-1.45f, -0.85f, -0.04f);
            Box(R, "Axis X", Unlit("axis", Hex("adb5bd", .8f)), _thGraphO + new Vector3(1.45f, 0, 0), new Vector3(2.9f, .012f, .01f));
            Box(R, "Axis Y", Unlit("axis", Hex("adb5bd", .8f)), _thGraphO + new Vector3(0, .85f, 0), new Vector3(.012f, 1.7f, .01f));
            // The start line is drawn at 25 °C, using the same ThY mapping as the curve.
            Box(R, "Start Line", Unlit("axis_dim", Hex("adb5bd", .35f)), _thGraphO + new Vector3(1.45f, ThY(25f), 0), new Vector3(2.9f, .008f, .01f));
            _thGraph = Line(R, "Temperature Graph", Hex("ff8787"), .035f);
            // positionCount starts at 0, so the graph begins empty. Its points are local to R.
            _thGraph.useWorldSpace = false; _thGraph.positionCount = 0;
            Tag3D(R, "তাপমাত্রা (°C) বনাম সময়", Hex("ced4da"), 2.8f, gp + new Vector3(0, 1.22f, 0));
            Tag3D(R, "২৫°C", Hex("adb5bd"), 2.4f, _thGraphO + new Vector3(-0.3f, ThY(25f), 0));
            _thGraphMax = Tag3D(R, "", Hex("ffe066"), 2.8f, gp + new Vector3(0.9f, 0.7f, -0.05f));
        }

        /// <summary>
        /// Maps a temperature onto the graph's height, with 5–50 °C spread over 0–1.7. For example,
        /// 25 °C gives 20/45 × 1.7, which is about 0.76. Values below 5 clamp to 0 and values above
        /// 50 clamp to 1.7.
        /// </summary>
        private static float ThY(float t) { return Mathf.Clamp01((t - 5f) / 45f) * 1.7f; }

        // ---------------------------------------------------------------- LED GAME STATE
        private bool LedReady { get { foreach (var d in _ldDone) if (!d) return false; return true; } }
        /// <summary>
        /// The LED lights only when all six steps are done, the polarity is not reversed, the paper
        /// is not dry and no step animation is running.
        /// </summary>
        private bool LedOn { get { return LedReady && !_ldRev && !_ldDry && _ldAnim < 0; } }
        /// <summary>
        /// Returns the first step that is not done, or -1 once all six are complete.
        /// </summary>
        private int LedNextStep() { for (var i = 0; i < 6; i++) if (!_ldDone[i]) return i; return -1; }

        private void LedDo(int i)
        {
            // Input is ignored while any step animation is running.
            if (_ldAnim >= 0) return;
            if (_ldDone[i]) { Note(_ldMsg, "এই ধাপ আগেই করা হয়েছে।", 0); return; }
            string why = null;
            // Steps 0 and 2 can always run. Step 1 needs step 0, step 3 needs step 2, step 4 needs
            // both 0 and 2, and step 5 needs steps 0–4 all done.
            if (i == 1 && !_ldDone[0]) why = "বিকার খালি! আগে বাঁ বিকারে ZnSO₄ দ্রবণ ঢালুন, তারপর পাত ডোবান।";
            else if (i == 3 && !_ldDone[2]) why = "বিকার খালি! আগে ডান বিকারে CuSO₄ দ্রবণ ঢালুন।";
            else if (i == 4 && (!_ldDone[0] || !_ldDone[2])) why = "দুই বিকারেই দ্রবণ না থাকলে কাগজের সেতু কিছু যুক্ত করবে না। আগে দুটো দ্রবণ ঢালুন।";
            else if (i == 5 && LedNextStep() != 5) why = "আগের ধাপগুলো শেষ করুন: দুই দ্রবণ, দুই পাত আর ভেজা কাগজ না থাকলে বর্তনী পূর্ণ হয় না।";
            if (why != null) { Note(_ldMsg, "<b>ক্রম ঠিক নেই।</b> " + why, 2); return; }
            // This marks step i as the running animation and restarts its timer at 0.
            _ldAnim = i; _ldT = 0; LbUI();
        }

        private void LedReset()
        {
            // Clearing _ldAnim to -1 and the two flags returns LedOn to false.
            for (var i = 0; i < 6; i++) _ldDone[i] = false;
            _ldAnim = -1; _ldRev = _ldDry = false;
            for (var i = 0; i < 2; i++)
            {
                // The null checks let this run before the stage exists. The beakers are emptied
                // and their liquid is hidden, not just lowered.
                if (_ldBk[i] != null) { SetLevel(_ldBk[i], 0); _ldBk[i].liquid.gameObject.SetActive(false); }
                if (_ldStrip[i]) { _ldStrip[i].localPosition = _ldStripHome[i]; _ldStrip[i].localRotation = _ldStripRot[i]; }
            }
            if (_ldPaper) { _ldPaper.localPosition = _ldPaperHome; _ldPaper.localRotation = Quaternion.Euler(-60, 0, 0); }
            // These are two separate ifs on one line. The stream is hidden whether or not _ldWires
            // exists.
            if (_ldWires) _ldWires.gameObject.SetActive(false); if (_ldStream) _ldStream.gameObject.SetActive(false);
            if (_ldLed) _ldLed.localRotation = Quaternion.identity;
            // LedPaint runs last, so the paper tint, polarity tag and step markers all match the
            // cleared flags.
            LedPaint(); LbUI();
        }

        private void LedPaint()
        {
            // The paper shows grey only once step 4 is done and while it is not dry.
            if (_ldPaperR) Tint(_ldPaperR, _ldDone[4] && !_ldDry ? Hex("d0d4d9") : Hex("f8f9fa"));
            SetLabel(_ldPolTag, _ldRev ? "লম্বা পা (+) → Zn (উল্টো)" : "লম্বা পা (+) → Cu",
                _ldRev ? Hex("ff8787") : Hex("ced4da"));
            // When the polarity is reversed, the LED is turned 180° about y, which swaps which
            // side its long leg faces.
            if (_ldLed) _ldLed.localRotation = Quaternion.Euler(0, _ldRev ? 180f : 0f, 0f);
            MarkMulti(_ldStepPills, LedDoneSet(), false);
        }

        /// <summary>
        /// Collects the indices of the completed steps for MarkMulti.
        /// </summary>
        private HashSet<int> LedDoneSet()
        { var s = new HashSet<int>(); for (var i = 0; i < 6; i++) if (_ldDone[i]) s.Add(i); return s; }
    }
}
