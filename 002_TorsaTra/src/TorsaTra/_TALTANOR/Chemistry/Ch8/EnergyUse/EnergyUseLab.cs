/*
 * Builds procedural meshes and a radial glow texture, then dresses each lab area with extra
 * geometry, flat contact shadows and point lights, and animates parts of them every frame. Each
 * Dress method returns at once when its root transform is missing. Lights go through AddFxLight
 * into _fxLights, and StepFxLights evaluates their power and colour delegates each frame. RockMesh
 * caches deformed meshes in _rocks. DressAcid fills _subCrowns and DressGreen sets _grClouds, and
 * RealUpdate reads both. ClearRealRefs empties these and nulls the cached piston renderer and
 * cloud transform, so the Dress methods must run again before any of it acts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse {
    // 8.2 使用化学反应获得的能量 · 各实验区的程序化装饰（网格、接触阴影、点光）与逐帧动画。
    public partial class EnergyUseLab : MonoBehaviour {
        /// <summary>
        /// Unit cone with base radius 0.5 on y = 0 and apex at (0, 1, 0). Each of the 24 segments
        /// adds six unshared vertices: a side triangle (p0, top, p1) and a base triangle (p0, p1,
        /// origin). That gives 144 vertices and 48 triangles, and because no vertex is shared,
        /// RecalculateNormals yields faceted shading.
        /// </summary>
        private static Mesh BuildCone() {
            var vs = new List<Vector3>();
            var tris = new List<int>();
            // 24 segments gives a 15° step per wedge.
            int segs = 24;
            for (int i = 0; i < segs; i++) {
                float a0 = i / (float)segs * Mathf.PI * 2f;
                float a1 = (i + 1) / (float)segs * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                Vector3 top = new Vector3(0f, 1f, 0f);
                int b = vs.Count;
                vs.Add(p0); vs.Add(top); vs.Add(p1);
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                b = vs.Count;
                vs.Add(p0); vs.Add(p1); vs.Add(Vector3.zero);
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(vs);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // 倒圆角方块：中间为实体块，每个面向外轻推 r，圆角由球面图块补足。
        private static Mesh RoundBox(float w, float h, float d, float r) {
            // Each of the six cube faces is sampled as a 25 × 25 grid. Every sample is projected
            // onto the box surface, clamped into the inner box and pushed back out by r along the
            // clamp offset. The normals are set directly rather than recalculated.
            var vs = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            // Half-extents shrunk by the corner radius, e.g. w = 2, r = 0.1 gives inner.x = 0.9;
            // the flat part of each face spans this inner box.
            Vector3 inner = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int grid = 24;
            foreach (Vector3 a in axes) {
                // Rotating the components of a unit axis (y, z, x) gives a perpendicular axis,
                // e.g. right (1,0,0) becomes forward (0,0,1), and the cross product gives the
                // third axis, here down. Together they span the face.
                Vector3 b = new Vector3(a.y, a.z, a.x);
                Vector3 c = Vector3.Cross(a, b);
                int baseIdx = vs.Count;
                for (int yi = 0; yi <= grid; yi++) {
                    for (int xi = 0; xi <= grid; xi++) {
                        // x and y run from -1 to 1, so p covers the whole face of the [-1, 1]
                        // cube.
                        float x = xi / (float)grid * 2f - 1f;
                        float y = yi / (float)grid * 2f - 1f;
                        Vector3 p = a + b * y + c * x;
                        Vector3 box = new Vector3(p.x * (w * 0.5f), p.y * (h * 0.5f), p.z * (d * 0.5f));
                        // Nearest point on the inner box; on flat areas only the face axis is
                        // clamped, while near edges and corners two or three axes are.
                        Vector3 base0 = new Vector3(
                            Mathf.Clamp(box.x, -inner.x, inner.x),
                            Mathf.Clamp(box.y, -inner.y, inner.y),
                            Mathf.Clamp(box.z, -inner.z, inner.z)
                        );
                        Vector3 far = box - base0;
                        // On flat areas the offset points along a; near edges and corners it
                        // tilts, so the pushed vertex lands on a cylinder or sphere of radius r.
                        // With r = 0, inner equals the half-extents, the offset is always zero,
                        // and every normal falls back to a, giving a plain box.
                        Vector3 n = far.sqrMagnitude > 1e-8f ? far.normalized : a;
                        // Flat areas end up at inner + r, which is exactly the requested
                        // half-extent.
                        vs.Add(base0 + n * r);
                        normals.Add(n);
                    }
                }
                for (int yi = 0; yi < grid; yi++) {
                    for (int xi = 0; xi < grid; xi++) {
                        // Row stride is grid + 1 = 25 vertices; each cell becomes two triangles
                        // sharing the diagonal from i0 + 1 to i0 + grid + 1.
                        int i0 = baseIdx + yi * (grid + 1) + xi;
                        tris.Add(i0); tris.Add(i0 + grid + 1); tris.Add(i0 + 1);
                        tris.Add(i0 + 1); tris.Add(i0 + grid + 1); tris.Add(i0 + grid + 2);
                    }
                }
            }
            // Six faces of 625 vertices give 3750 vertices and 6912 triangles. The 32-bit index
            // format keeps indices valid if grid is raised past the 16-bit limit.
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(vs);
            m.SetNormals(normals);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // 程序化发光纹理（白色径向渐变）。
        private static Texture2D BuildGlowTexture(int size) {
            // White texture whose alpha falls off from the centre as (1 - d)^2.2, where d is
            // distance divided by the radius c and clamped to 1, so corners are fully transparent.
            // Example: d = 0.5 gives alpha ≈ 0.22.
            Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            t.name = "IsoGlow";
            var px = new Color[size * size];
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++) {
                for (int x = 0; x < size; x++) {
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    float a = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            }
            t.SetPixels(px);
            // No mipmap recalculation, and the texture stays readable on the CPU.
            t.Apply(false, false);
            return t;
        }

        // 闭合圆环管（旋转体），环绕 Y 轴。
        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides) {
            // seg + 1 rings are built so the last ring, at angle 2π, repeats the first position
            // and the tube closes through indices. Around each ring the sides vertices wrap by
            // modulo instead, so there is no duplicate seam there.
            var vs = new Vector3[(seg + 1) * sides];
            var normals = new Vector3[vs.Length];
            for (int i = 0; i <= seg; i++) {
                float a = i / (float)seg * Mathf.PI * 2f;
                // Centre of the ring on an ellipse with radii rx and rz; tangent is its derivative
                // with respect to the angle.
                var c = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                var tangent = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                // Crossing up with the tangent gives the outward horizontal direction in the XZ
                // plane, which with up spans the tube cross-section.
                tangent = Vector3.Cross(Vector3.up, tangent.normalized);
                // n is unit length, so thick is the true tube radius.
                var n = tangent.normalized;
                for (int j = 0; j < sides; j++) {
                    float p = j / (float)sides * Mathf.PI * 2f;
                    // The cross-section circle lies in the plane of up and the outward direction;
                    // j = 0 points straight up.
                    var u = Vector3.up * Mathf.Cos(p) + n * Mathf.Sin(p);
                    vs[i * sides + j] = c + u * thick;
                    normals[i * sides + j] = u;
                }
            }
            // Capacity matches the exact index count: two triangles of three indices per quad.
            var tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++) {
                for (int j = 0; j < sides; j++) {
                    // b wraps to 0 after the last side; c2 and d2 are the same two vertices on the
                    // next ring.
                    int a = i * sides + j, b = i * sides + (j + 1) % sides;
                    int c2 = a + sides, d2 = b + sides;
                    tris.Add(a); tris.Add(c2); tris.Add(b);
                    tris.Add(b); tris.Add(c2); tris.Add(d2);
                }
            }
            // Normals come from the cross-section directions, so shading is smooth without
            // RecalculateNormals.
            var m = new Mesh { name = "IsoRing", vertices = vs, normals = normals };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // ---------------------------------------------------------------------
        // 发光资源 · 为体素添加点光，实现发光 / 高亮
        // ---------------------------------------------------------------------
        // 在 parent 下新建一个点光；亮度与颜色每帧由 power / color 求值。
        private void AddFxLight(Transform parent, Vector3 pos, float range,
            System.Func<float> power, System.Func<Color> color) {
            // The light starts at intensity 0 and stays dark until StepFxLights evaluates power.
            // The range is stored unscaled and multiplied by the world factor later.
            var go = Node("Fx Light", parent, false);
            go.transform.localPosition = pos;
            var l = Get<Light>(go);
            l.type = LightType.Point;
            l.shadows = LightShadows.None;
            l.renderMode = LightRenderMode.ForcePixel;
            l.intensity = 0f;
            _fxLights.Add(new FxLight {
                l = l, range = range, power = power, color = color
            });
        }
        // 每帧更新全部点光（Edit 模式保持熄灭）。
        private void StepFxLights(float world) {
            // Iterates backwards so RemoveAt does not skip the next entry when a destroyed light
            // is pruned.
            for (int i = _fxLights.Count - 1; i >= 0; i--) {
                FxLight fx = _fxLights[i];
                if (!fx.l) { _fxLights.RemoveAt(i); continue; }
                // Outside play mode power is forced to 0, so every light stays off; negative
                // delegate results clamp to 0.
                float p = Application.isPlaying ? Mathf.Max(0f, fx.power()) : 0f;
                // Power at or below 0.01 disables the light, e.g. the cell light when _ceI is 0;
                // an inactive hierarchy disables it too.
                fx.l.enabled = p > 0.01f && fx.l.gameObject.activeInHierarchy;
                if (fx.l.enabled) {
                    // Range scales with world, e.g. a range of 7 at world = 0.5 becomes 3.5.
                    fx.l.range = fx.range * world;
                    fx.l.intensity = p * lightIntensity;
                    // A null colour delegate keeps the light's previous colour.
                    if (fx.color != null) fx.l.color = fx.color();
                }
            }
        }

        // ---------------------------------------------------------------------
        // Contact shadow · 便宜的离地阴影（unlit quad）
        // ---------------------------------------------------------------------
        private Material ShadowMat {
            // Calls Unlit afresh on every access; the property keeps no field of its own.
            get {
                return Unlit("shadow_blob", new Color(0f, 0f, 0f, 0.6f),
                    false, GlowTex, true);
            }
        }
        /// <summary>
        /// The 90° X rotation lays the quad flat, so its local Y scale, d, becomes depth along Z.
        /// </summary>
        private void ShadowBlob(Transform parent, Vector3 pos, float w, float d) {
            Solid(parent, "Contact Shadow", QuadMesh, ShadowMat, pos,
                new Vector3(w, d, 1f), Quaternion.Euler(90f, 0f, 0f), false);
        }

        // 由 AtomMesh 的顶点经 Perlin 噪声变形得到的岩体网格。
        // amount 为顶点变形振幅，已生成的网格会被缓存后复用。
        private Mesh RockMesh(int seed, float amount) {
            // Cache key from seed and rounded amount, e.g. seed 3 with 0.35 gives 335.
            int key = seed * 100 + Mathf.RoundToInt(amount * 100f);
            Mesh cached;
            // The second check also rejects a cached mesh that has since been destroyed.
            if (_rocks.TryGetValue(key, out cached) && cached) return cached;
            Mesh src = AtomMesh;
            // Mesh.vertices returns a copy, so deforming verts leaves AtomMesh unchanged.
            Vector3[] verts = src.vertices;
            // A per-seed offset shifts where the noise is sampled, giving each seed different
            // bumps.
            Vector3 off = new Vector3(seed * 3.17f, seed * 1.91f, seed * 2.53f);
            for (int i = 0; i < verts.Length; i++) {
                Vector3 u = verts[i].normalized;
                // Two noise octaves weighted 0.6 and 0.4 keep n near the 0–1 range. Sampling from
                // the unit direction gives duplicated seam vertices the same value, so seams stay
                // closed.
                float n = Mathf.PerlinNoise(u.x * 2.1f + off.x, u.y * 2.1f + off.y) * 0.6f
                        + Mathf.PerlinNoise(u.z * 3.7f + off.z, u.x * 3.7f + off.y) * 0.4f;
                // Radial scale of 1 + (n - 0.5)·2·amount; with amount 0.35, n = 0 gives 0.65, n =
                // 0.5 gives 1 and n = 1 gives 1.35.
                verts[i] = verts[i] * (1f + (n - 0.5f) * 2f * amount);
            }
            var m = new Mesh { name = "Rock" + seed };
            m.vertices = verts;
            m.triangles = src.triangles;
            m.uv = src.uv;
            m.RecalculateNormals();
            m.RecalculateBounds();
            Own(m);
            _rocks[key] = m;
            return m;
        }
        /// <summary>
        /// A null renderer, or one without a MeshFilter, leaves nothing changed.
        /// </summary>
        private void SetMesh(Renderer r, Mesh m) {
            if (!r) return;
            var mf = r.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = m;
        }

        // 清空运行时引用与缓存。
        private void ClearRealRefs() {
            // After this, RockMesh builds new meshes instead of reusing old ones, and StepFxLights
            // has nothing to update until lights are added again.
            _fxLights.Clear();
            _subCrowns.Clear();
            _rocks.Clear();
            _enPistonR = null;
            _grClouds = null;
        }

        // =====================================================================
        // 电池反应 -> 原电池 · 卡座、灯泡与棉花塞
        // =====================================================================
        private void DressCell() {
            var g = _ceRoot;
            if (!g) return;
            // 接触阴影
            ShadowBlob(g, new Vector3(-2.2f, 0.01f, 0f), 3.4f, 3.4f);
            ShadowBlob(g, new Vector3(2.2f, 0.01f, 0f), 3.4f, 3.4f);
            ShadowBlob(g, new Vector3(0f, -0.19f, 0f), 9.4f, 4f);

            // === 连接线细节：金属卡座 + 红黑绝缘护套 ===
            var matSteel = Lit("clip_steel", Hex("ced4da", 1f), 0.85f, 0.9f, Color.black);
            // sign -1 gets the black sleeve and +1 the red one, mirrored about x = 0.
            foreach (int sign in new[] { -1, 1 }) {
                float px = sign * 2.2f;
                Box(g, "Clip", matSteel, new Vector3(px, 3.12f, 0f), new Vector3(0.22f, 0.32f, 0.34f));
                Cyl(g, "Clip Sleeve",
                    Lit(sign < 0 ? "sleeve_black" : "sleeve_red", sign < 0
                        ? Hex("212529", 1f) : Hex("c92a2a", 1f), 0.45f, 0f, Color.black),
                    new Vector3(px, 3.38f, 0f), new Vector3(0.24f, 0.26f, 0.24f), Quaternion.identity);
            }

            // === 灯泡：黄铜灯座 + 螺纹 ===
            var matBrass = Lit("brass", Hex("c9a227", 1f), 0.8f, 0.9f, Color.black);
            Cyl(g, "Bulb Base", matBrass, new Vector3(0f, 4.5f, 0f),
                new Vector3(0.36f, 0.24f, 0.36f), Quaternion.identity);
            // Three thread rings stacked 0.07 apart: y = 4.42, 4.49 and 4.56.
            for (int i = 0; i < 3; i++)
                Ring(g, "Thread", 0.185f, 0.012f, Hex("a07d1a", 1f), false)
                    .transform.localPosition = new Vector3(0f, 4.42f + i * 0.07f, 0f);

            // === 棉花塞 ===
            var matCotton = Lit("cotton", Hex("f8f9fa", 1f), 0.05f, 0f, Color.black);
            foreach (float dx in new[] { -1.75f, 1.75f })
                Ball(g, "Cotton Plug", 0.17f, () => matCotton, false)
                    .transform.localPosition = new Vector3(dx, 0.92f, -0.55f);
            // Power scales with _ceI and flickers by up to 4% at 31 rad/s, e.g. _ceI = 1 gives
            // 3.07–3.2.
            AddFxLight(g, new Vector3(0f, 4.85f, 0.3f), 7f,
                () => 3.2f * _ceI * (0.96f + 0.04f * Mathf.Sin(_clock * 31f)),
                () => Hex("ffd98a", 1f));
        }

        // =====================================================================
        // 发电机 · 散热鳍片、轮胎与火光
        // =====================================================================
        private void DressEngine() {
            var g = _enRoot;
            if (!g) return;
            // Cached for RealUpdate's tinting; null when there is no piston.
            _enPistonR = _enPiston ? _enPiston.GetComponent<MeshRenderer>() : null;
            ShadowBlob(g, new Vector3(EnCX, -2.34f, 0f), 3.6f, EnLR);
            ShadowBlob(g, new Vector3(2.7f, -2.34f, 0f), 2.6f, 1.4f);

            // === 散热鳍片 ===
            var matFin = Lit("fin_alu", Hex("aeb5bd", 1f), 0.75f, 0.85f, Color.black);
            // Four layers 0.11 apart, each with a fin at two x positions: eight fins in all.
            for (int i = 0; i < 4; i++) {
                Box(g, "Fin", matFin, new Vector3(-2.55f, 3.5f + i * 0.11f, 0f),
                    new Vector3(0.5f, 0.04f, 1.8f));
                Box(g, "Fin", matFin, new Vector3(-1.05f, 3.5f + i * 0.11f, 0f),
                    new Vector3(0.5f, 0.04f, 1.8f));
            }

            // === 轮胎花纹 ===
            var matTread = Lit("tread", Hex("16181b", 1f), 0.15f, 0f, Color.black);
            // 28 tread blocks on a 1.13 radius, each rotated about Z by its own angle so it faces
            // outward. They are parented to _enWheel rather than g.
            for (int i = 0; i < 28; i++) {
                float a = i / 28f * Mathf.PI * 2f;
                Solid(_enWheel, "Tread", BoxMesh, matTread,
                    new Vector3(Mathf.Cos(a) * 1.13f, Mathf.Sin(a) * 1.13f, 0f),
                    new Vector3(0.09f, 0.08f, 0.5f), Quaternion.Euler(0f, 0f, a * Mathf.Rad2Deg), false);
            }
            Cyl(_enWheel, "Hub Cap", Lit("hub_cap", Hex("f1f3f5", 1f), 0.9f, 0.95f, Color.black),
                new Vector3(0f, 0f, -0.12f), new Vector3(0.35f, 0.08f, 0.35f), Quaternion.Euler(90f, 0f, 0f));

            // === 发光点光 ===
            AddFxLight(g, new Vector3(EnCX, 2.6f, 1.2f), 6f, () => 4f * _enBurn, () => Hex("ff9a3c", 1f));
            // Orange light follows _enBurn and blue light follows _enSparkA; each is off while its
            // value keeps power at 0.01 or below.
            AddFxLight(g, new Vector3(EnCX, 3f, 0.8f), 3f,
                () => 2.5f * _enSparkA, () => Hex("8fd0ff", 1f));
        }

        // =====================================================================
        // 光合作用 -> 光合试管 · 发芽幼叶
        // =====================================================================
        private void DressPhoto() {
            var g = _phRoot;
            if (!g) return;
            var matBlade = Lit("blade_a", Hex("2f9e44", 1f), 0.3f, 0f, Hex("0b3d17", 1f) * 0.2f);
            var matBlade2 = Lit("blade_b", Hex("69db7c", 1f), 0.3f, 0f, Hex("0b3d17", 1f) * 0.2f);
            // Fixed seed 11, so the grass layout is the same every time the area is dressed.
            var rnd = new System.Random(11);
            // 70 blades, 0.18–0.42 tall, scattered over x ±3.4 and z ±1.4 with up to ±14° of tilt;
            // every third blade (24 in all) uses the lighter material.
            for (int i = 0; i < 70; i++) {
                float h = (float)(rnd.NextDouble() * 0.24 + 0.18);
                Solid(g, "Grass Blade", ConeMesh, i % 3 == 0 ? matBlade2 : matBlade,
                    new Vector3((float)(rnd.NextDouble() * 6.8 - 3.4), -1.54f,
                        (float)(rnd.NextDouble() * 2.8 - 1.4)),
                    new Vector3(0.06f, h, 0.06f),
                    Quaternion.Euler((float)(rnd.NextDouble() * 28 - 14),
                        (float)(rnd.NextDouble() * 360), (float)(rnd.NextDouble() * 28 - 14)), false);
            }

            // 幼叶
            float[] ly = { 1.95f, 2.1f, 0.45f };
            float[] dirOf = { 1, -1, -1 };
            // Leaves yaw to 40°, 90° and 140°; dirOf flips which side each one tilts toward on Z.
            // Their renderers are kept in _phLeafR.
            for (int i = 0; i < 3; i++) {
                var leaf = Solid(g, "Young Leaf", LeafM,
                    TwoSided("leaf", Hex("40c057", 1f), 0.45f, Hex("1b5e20", 1f) * 0.35f),
                    new Vector3(0f, ly[i], 0f), Vector3.one * 0.65f,
                    Quaternion.Euler(0f, 40f + i * 50f, -dirOf[i] * 48f), false);
                _phLeafR.Add(leaf);
            }
            Cyl(g, "Stem Tip", Lit("stem", Hex("37b24d", 1f), 0.4f, 0f, Hex("0b3d17", 1f) * 0.4f),
                new Vector3(0f, 1.95f, 0f), new Vector3(0.14f, 0.5f, 0.14f), Quaternion.identity);

            // Power ramps from 0 to 2.5 over the first 2 s of each 4 s cycle, holds, then drops
            // back, e.g. _clock = 1 gives 1.25 and _clock = 3 gives 2.5.
            AddFxLight(g, PhSunPos + new Vector3(1.2f, -0.6f, 1.5f), 14f,
                () => 2.5f * Mathf.Clamp01((_clock % 4f) / 2f),
                () => Hex("fff1c1", 1f));
        }

        // =====================================================================
        // 燃料燃烧 · 煤块 + 火光
        // =====================================================================
        private void DressFuel() {
            var g = _fuRoot;
            if (!g) return;
            // Each coal lump gets its own seed starting at 3, so no two share a shape.
            for (int i = 0; i < _fuCoal.Count; i++)
                SetMesh(_fuCoal[i], RockMesh(i + 3, 0.35f));
            ShadowBlob(g, new Vector3(0f, 0.01f, 0f), 2.6f, 2f);
            ShadowBlob(g, new Vector3(0f, -0.19f, 0f), 7f, 3.6f);

            AddFxLight(g, new Vector3(0f, 1.5f, 1f), 6f, () => {
                // hot maps _fuAir from 25 to 80 onto 0–1, e.g. 52.5 gives 0.5.
                float hot = Mathf.Clamp01((_fuAir - 25f) / 55f);
                // Base power of 1.6–3.0, times a two-sine flicker between 0.7 and 1.0.
                return (1.6f + 1.4f * hot) * (0.85f + 0.15f * Mathf.Sin(_clock * 21f)
                        * Mathf.Sin(_clock * 7.7f));
            }, () => {
                float hot = Mathf.Clamp01((_fuAir - 25f) / 55f);
                FuData fu = FuFuels[_fuCur];
                // Coal keeps a fixed orange; other fuels shift from warm yellow toward blue as hot
                // rises.
                if (fu.k == "coal") return Hex("ff8c3a", 1f);
                return Color.Lerp(Hex("ffc35a", 1f), Hex("9fd0ff", 1f), hot);
            });
        }

        // =====================================================================
        // 景观区 · 树冠、房屋、远山与小车
        // =====================================================================
        private void DressAcid() {
            var g = _acLand;
            if (!g) return;

            // 树冠：岩体网格 + 三个子树冠
            for (int i = 0; i < _acCrowns.Count; i++) {
                var cr = _acCrowns[i];
                SetMesh(cr, RockMesh(20 + i, 0.18f));
                var mat = cr.sharedMaterial;
                for (int j = 0; j < 3; j++) {
                    float a = j / 3f * Mathf.PI * 2f + i;
                    int idx = j;
                    var sub = Ball(cr.transform, "Sub Crown", 0.5f, () => mat, false);
                    // Seeds 40–42 do not depend on i, so every crown reuses the same three cached
                    // meshes.
                    SetMesh(sub, RockMesh(40 + idx, 0.2f));
                    sub.transform.localPosition = new Vector3(Mathf.Cos(a) * 0.32f,
                        -0.12f + idx * 0.12f, Mathf.Sin(a) * 0.32f);
                    sub.transform.localScale = Vector3.one * 0.62f;
                    _subCrowns.Add(sub);
                }
            }

            // 窗户、烟囱与房屋
            var matWin = Lit("window_glow", Hex("ffe8a3", 1f), 0.6f, 0f, Hex("ffc94d", 1f) * 1.2f);
            // A 3 × 2 grid of windows 0.6 apart across and 0.45 apart vertically.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 2; j++)
                    Box(g, "Window", matWin, new Vector3(-4.2f + i * 0.6f, 0.4f + j * 0.45f, -0.54f),
                        new Vector3(0.28f, 0.22f, 0.03f));
            var matCh = Lit("chimney_white", Hex("f1f3f5", 1f), 0.3f, 0f, Color.black);
            for (int i = 0; i < 2; i++)
                Cyl(g, "Chimney Band", matCh, new Vector3(-3.1f, 2.6f + i * 0.7f, -1.5f),
                    new Vector3(0.54f, 0.22f, 0.54f), Quaternion.identity);
            // Each row is an (x, z) position; tint is indexed by the same row, so the two arrays
            // must stay the same length.
            float[,] houses = { { -0.6f, -1.4f }, { 0.6f, 3.4f }, { -2.2f, 3.4f } };
            string[] tint = { "f8f0e3", "ffe3e3", "e7f5ff" };
            for (int i = 0; i < houses.GetLength(0); i++) {
                float hx = houses[i, 0], hz = houses[i, 1];
                Box(g, "House", Lit("house_" + i, Hex(tint[i], 1f), 0.2f, 0f, Color.black),
                    new Vector3(hx, 0.3f, hz), new Vector3(0.8f, 0.6f, 0.7f));
                // A box rotated 45° about Z shows a diamond cross-section, whose upper half reads
                // as a ridged roof.
                Solid(g, "Roof", BoxMesh, Lit("roof_tile", Hex("a61e4d", 1f), 0.3f, 0f, Color.black),
                    new Vector3(hx, 0.75f, hz), new Vector3(0.62f, 0.62f, 0.78f),
                    Quaternion.Euler(0f, 0f, 45f), false);
            }

            // 远山：横向按 1.6 拉伸的岩体网格
            var mMBHill = Lit("hill", Hex("2f6b3a", 1f), 0.1f, 0f, Color.black);
            float[,] hills = { { -4.5f, 3.2f }, { 0.5f, 4.2f }, { 5f, 2.8f } };
            for (int k = 0; k < hills.GetLength(0); k++) {
                var mk = Ball(g, "Hill", 0.5f, () => mMBHill, false);
                // Seeds 60–62, with a low amount of 0.12 for gentler bumps.
                SetMesh(mk, RockMesh(60 + k, 0.12f));
                mk.transform.localPosition = new Vector3(hills[k, 0], -0.3f, -3.6f);
                // Only the width is stretched by 1.6; height and depth stay fixed per hill.
                mk.transform.localScale = new Vector3(hills[k, 1] * 1.6f, hills[k, 1] * 0.7f, 2.2f);
            }

            // 小车车轮
            var matTire = Lit("rubber_tire", Hex("212529", 1f), 0.2f, 0f, Color.black);
            // i < 2 picks the left axle, and i % 2 alternates front and back, placing one wheel at
            // each corner.
            for (int i = 0; i < 4; i++) {
                Cyl(_acCar, "Wheel", matTire, new Vector3(i < 2 ? -0.25f : 0.25f, 0.1f,
                    (i % 2 == 0) ? -0.2f : 0.2f), new Vector3(0.2f, 0.06f, 0.2f), Quaternion.Euler(90f, 0f, 0f));
            }

            // 树木接触阴影
            foreach (var t in g.GetComponentsInChildren<Transform>(true))
                if (t.name == "Tree")
                    ShadowBlob(g, new Vector3(t.localPosition.x, 0.012f, t.localPosition.z), 1.4f, 1.4f);
            ShadowBlob(g, new Vector3(-3.6f, 0.012f, -1.2f), 2.6f, 2f);
        }

        // =====================================================================
        // 草地 · 云层 + 阳光
        // =====================================================================
        private void DressGreen() {
            var g = _grRoot;
            if (!g) return;
            // Noise runs at 8 cycles across the width and 4 down the height.
            var clTex = new Texture2D(256, 128, TextureFormat.RGBA32, false) { name = "CloudTex" };
            clTex.wrapMode = TextureWrapMode.Repeat;
            var tex = Own(clTex);
            var px = new Color32[256 * 128];
            for (int y = 0; y < 128; y++) {
                for (int x = 0; x < 256; x++) {
                    float nx = x / 256f * 8f, ny = y / 128f * 4f;
                    float n = Mathf.PerlinNoise(nx, ny) * 0.65f
                            + Mathf.PerlinNoise(nx * 2.3f + 5f, ny * 2.3f + 3f) * 0.35f;
                    // d is 0 on the middle row and 1 at the top and bottom edges, fading alpha by
                    // up to 40%.
                    float d = Mathf.Abs(y - 64f) / 64f;
                    // Noise below 0.52 is clear. Example: n = 0.75 on the middle row gives 0.736
                    // and a byte alpha of 162; the maximum is 220.
                    float a = Mathf.Clamp01((n - 0.52f) * 3.2f) * (1f - d * 0.4f);
                    px[y * 256 + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 220));
                }
            }
            tex.SetPixels32(px);
            tex.Apply();
            var cm = Own(LitBase());
            cm.name = "Clouds";
            MakeTransparent(cm, false);
            // The texture and smoothness are set only under property names the shader actually
            // has.
            if (cm.HasProperty("_BaseMap")) cm.SetTexture("_BaseMap", tex);
            if (cm.HasProperty("_MainTex")) cm.SetTexture("_MainTex", tex);
            if (cm.HasProperty("_Smoothness")) cm.SetFloat("_Smoothness", 0.1f);
            SetColor(cm, Color.white);
            var mk = Ball(g, "Cloud Layer", 1.64f, () => cm, false);
            _grClouds = mk.transform;
            // Constant power of 3.4, so the sun light is on whenever it is in play mode and
            // active.
            AddFxLight(g, GrSun + new Vector3(1.4f, 0f, 1.2f), 16f, () => 3.4f,
                () => Hex("fff1c9", 1f));
        }

        // =====================================================================
        // Frame 帧步进
        // =====================================================================
        private void RealUpdate(float dt) {
            // 白云飘动（静态时不动）
            if (_grClouds && _grClouds.gameObject.activeInHierarchy)
                _grClouds.Rotate(0f, -dt * 11f, 0f, Space.Self);

            // 活塞随燃烧程度发红
            if (_enPistonR && _enRoot && _enRoot.gameObject.activeInHierarchy)
                Tint(_enPistonR, Hex("adb5bd", 1f), Hex("ff5a1f", 1f) * (0.35f * _enBurn));

            // 子树冠颜色随 _acTree 由枯黄变绿
            if (_acLand && _acLand.gameObject.activeInHierarchy && _subCrowns.Count > 0) {
                // _acTree at 0 gives the dry brown and at 1 the green; values between blend
                // linearly.
                var greenC = Color.Lerp(Hex("8d6e3f", 1f), Hex("2f9e44", 1f), _acTree);
                foreach (var sub in _subCrowns)
                    TintColor(sub, greenC);
            }

            // 燃烧：火星粒子上升
            if (_fuRoot && _fuRoot.gameObject.activeInHierarchy && dt > 0f) {
                FuData fu = FuFuels[_fuCur];
                // Coal spawns sparks at about 9 per second, other fuels at 2.5.
                float rate = fu.k == "coal" ? 9f : 2.5f;
                // Chance per frame is dt·rate, e.g. 0.016 s for coal gives 0.144. At most one
                // spark spawns per frame, so the rate caps once dt·rate reaches 1.
                if (Random.value < dt * rate)
                    Spawn(FuOff + new Vector3(Random.Range(-0.4f, 0.4f) * (fu.k == "coal" ? 1.6f : 0.3f),
                        fu.y + 0.5f, Random.Range(-0.3f, 0.3f)),
                        new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(0.8f, 1.6f), 0f),
                        Hex("ffa94d", 1f), 0.07f, 1.1f, 0.985f);
            }
        }

        // ---------------------------------------------------------------------
        // 布局节点辅助
        // ---------------------------------------------------------------------
        private static Nd N(string e, params Nd[] ch) { return new Nd(e, ch); }
    }
}
