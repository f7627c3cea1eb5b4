/*
 * Builds the procedural pieces of the lab scene. These are cables with plugs, crocodile clips,
 * graduation marks on vessels, ember sparks, effect lights, contact shadows, noise-displaced rock
 * meshes, bench cabinets, noise textures, ambient lighting and a reflection probe. Effect lights
 * and rock meshes are kept in the shared _fxLights and _rocks collections. StepFxLights updates
 * the registered lights on each call and drops any that were destroyed. BuildRoom creates the
 * probe and starts the _probeIn countdown, ApplySceneLight raises it to at least 3, and StepProbe
 * counts it down, rendering the probe once when it reaches zero. ClearRealRefs and ClearRoomRefs
 * only drop these references.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>
        /// Only renderers whose material sits below render queue 2500 get shadows, so
        /// transparent-range materials are left as they are; a missing renderer or material is a
        /// no-op.
        /// </summary>
        static void CastShadow(MeshRenderer r)
        {
            if (!r) return;
            Material m = r.sharedMaterial;
            if (!m || m.renderQueue >= 2500) return;
            r.shadowCastingMode = ShadowCastingMode.On;
            r.receiveShadows = true;
        }

        /// <summary>
        /// pts must hold at least one point. The tube gets 24 segments per control point, so 3
        /// points give 72. Steel plug balls, 1.5 times the cable radius, go on the first and last
        /// control points. The returned list is the spline sampled at t = 0, 1/30, ... 1, which
        /// gives 31 points including both ends.
        /// </summary>
        List<Vector3> Cable(Transform parent, Material mat, float radius, params Vector3[] pts)
        {
            Mesh tube = Own(TubeAlong(pts, radius, radius, 24 * pts.Length, 10));
            CastShadow(Solid(parent, "Cable", tube, mat, Vector3.zero, Vector3.one, Quaternion.identity));
            List<Vector3> dense = new List<Vector3>();
            for (int i = 0; i <= 30; i++) dense.Add(Spline(pts, i / 30f));
            Material plug = Lit("plug_steel", Hex("ced4da"), 0.9f, 0.9f);
            foreach (Vector3 end in new[] { pts[0], pts[pts.Length - 1] })
                Ball(parent, "Cable End", radius * 1.5f, () => plug).transform.localPosition = end;
            return dense;
        }

        /// <summary>
        /// Sleeve colour and material key depend on red. The steel parts are the same for both
        /// clips.
        /// </summary>
        void Clip(Transform parent, Vector3 top, bool red)
        {
            Material steel = Lit("clip_steel", Hex("ced4da"), 0.9f, 0.9f);
            Material sleeve = Lit(red ? "sleeve_red" : "sleeve_black",
                red ? Hex("c92a2a") : Hex("212529"), 0.45f, 0f);
            Transform clip = Node("Crocodile Clip", parent).transform;
            clip.localPosition = top;
            // s takes only -1 and +1, which mirrors the jaw pair about the clip's centre plane.
            // Each jaw tilts ±8 degrees about X, and its four teeth sit at x = -0.12, -0.04, 0.04
            // and 0.12.
            for (int s = -1; s <= 1; s += 2)
            {
                Box(clip, "Jaw", steel, new Vector3(0f, -0.05f, s * 0.13f),
                    new Vector3(0.36f, 0.30f, 0.05f)).transform.localRotation = Quaternion.Euler(s * 8f, 0f, 0f);
                for (int t = 0; t < 4; t++)
                    Box(clip, "Tooth", steel, new Vector3(-0.12f + t * 0.08f, -0.20f, s * 0.10f),
                        new Vector3(0.03f, 0.05f, 0.03f));
            }
            Cyl(clip, "Spring", Lit("spring_steel", Hex("868e96"), 0.7f, 0.9f, Color.black),
                new Vector3(0f, 0.12f, 0f), new Vector3(0.08f, 0.32f, 0.08f), Quaternion.Euler(90f, 0f, 0f));
            Cyl(clip, "Sleeve", sleeve, new Vector3(0f, 0.26f, 0f), new Vector3(0.24f, 0.30f, 0.24f));
        }

        /// <summary>
        /// Does nothing without a vessel or its object. The meniscus must be created before
        /// SetLevel so that the level call can position it.
        /// </summary>
        void Graduate(Vessel v, float scale)
        {
            if (v == null || !v.g) return;
            Material mark = Unlit("grad_mark", Hex("ffffff", 0.75f), false);
            // 0.42 rad is about 24.064 degrees, so this yaw matches the placement angle a used
            // below.
            Quaternion yaw = Quaternion.Euler(0f, 24.064226f, 0f);
            // The 1.035 factor puts the marks just outside the wall radius, so they are not hidden
            // inside the glass.
            float dipR = v.r * 1.035f;
            for (int i = 1; i <= 8; i++)
            {
                // Marks step by 10% of the vessel height above a 0.08 base. For example, i = 4
                // with h = 5 gives 0.08 + 2 = 2.08.
                float local = 0.08f + v.h * 0.10f * i;
                // Even marks are longer and labelled i * 50, so only 100, 200, 300 and 400 get
                // text.
                bool tall = i % 2 == 0;
                float len = (tall ? 0.32f : 0.18f) * scale;
                float a = -0.42f;
                Solid(v.g, "Graduation", BoxMesh, mark,
                    new Vector3(Mathf.Sin(a) * dipR, local, -Mathf.Cos(a) * dipR),
                    new Vector3(len, 0.016f, 0.006f), yaw, false);
                if (!tall) continue;
                Tag3D(v.g, TableContent.Bn(i * 50), Hex("ffffff", 0.8f), 1.9f * scale,
                    new Vector3(Mathf.Sin(a) * dipR + 0.32f * scale, local,
                        -Mathf.Cos(a) * dipR - 0.02f));
            }
            // The unit label sits at 92% of the height, above the highest mark at 80%.
            Tag3D(v.g, "mL", Hex("ffffff", 0.8f), 2f * scale,
                new Vector3(Mathf.Sin(-0.42f) * dipR + 0.25f * scale, 0.08f + v.h * 0.92f,
                    -Mathf.Cos(-0.42f) * dipR - 0.02f));
            v.top = Solid(v.g, "Meniscus", CylMesh, Glass("liquid_surface", Hex("ffffff", 0.16f)),
                Vector3.zero, Vector3.one, Quaternion.identity);
            SetLevel(v, v.level);
        }

        void Embers(ECell c, float dt)
        {
            // The chance of spawning on each call is dt * 7. At dt = 0.02 that is 14%, and from dt
            // ≥ 1/7 a spark spawns on every call. A null cell or non-positive dt spawns nothing.
            if (c == null || dt <= 0f || Random.value > dt * 7f) return;
            // Sparks start just above the liquid surface in the cell's local space, within ±1 in x
            // and ±0.5 in z. VP converts that position before spawning.
            Vector3 local = new Vector3(Rnd(-1f, 1f), c.liqTop + 0.05f, Rnd(-0.5f, 0.5f));
            Spawn(VP(c.g, local), new Vector3(Rnd(-0.15f, 0.15f), Rnd(0.5f, 1.1f), 0f),
                Random.value < 0.5f ? Hex("ff922b", 1f) : Hex("ffd43b", 1f), 0.07f, 1.2f, 0.985f);
        }

        /// <summary>
        /// The light starts at zero intensity. Its brightness and colour come only from the power
        /// and color delegates, which StepFxLights evaluates.
        /// </summary>
        void AddFxLight(Transform parent, Vector3 pos, float range,
            System.Func<float> power, System.Func<Color> color)
        {
            GameObject go = Node("Fx Light", parent);
            go.transform.localPosition = pos;
            Light li = Get<Light>(go);
            li.type = LightType.Point;
            li.shadows = LightShadows.None;
            li.renderMode = LightRenderMode.ForcePixel;
            li.intensity = 0f;
            _fxLights.Add(new FxLight { l = li, range = range, power = power, color = color });
        }

        void StepFxLights(float world)
        {
            StepKeySpot(world);
            // Iterating backwards lets RemoveAt drop destroyed lights without skipping the next
            // entry.
            for (int i = _fxLights.Count - 1; i >= 0; i--)
            {
                FxLight fx = _fxLights[i];
                if (!fx.l) { _fxLights.RemoveAt(i); continue; }
                // Outside play mode power is never called and p is 0, so every effect light is
                // switched off. power must be non-null, because it is called without a check.
                float p = Application.isPlaying ? Mathf.Max(0f, fx.power()) : 0f;
                // Lights below 0.01 power, or under an inactive parent, are disabled and skip the
                // range, intensity and colour updates.
                fx.l.enabled = p > 0.01f && fx.l.gameObject.activeInHierarchy;
                if (!fx.l.enabled) continue;
                // Range scales with the world factor, and intensity scales with the shared
                // lightIntensity setting.
                fx.l.range = fx.range * world;
                fx.l.intensity = p * lightIntensity;
                if (fx.color != null) fx.l.color = fx.color();
            }
        }

        Material ShadowMat => Unlit("shadow_blob", new Color(0f, 0f, 0f, 0.6f), false, GlowTex, true);

        /// <summary>
        /// The quad is turned 90 degrees about X so that it lies flat. w and d stretch it along x
        /// and z.
        /// </summary>
        void ShadowBlob(Transform parent, Vector3 pos, float w, float d)
        {
            Solid(parent, "Contact Shadow", QuadMesh, ShadowMat, pos,
                new Vector3(w, d, 1f), Quaternion.Euler(90f, 0f, 0f), false);
        }

        Mesh RockMesh(int seed, float amount)
        {
            // The key packs the seed with the amount rounded to hundredths. For example, seed 3
            // and amount 0.25 give 325. A cached mesh that has been destroyed fails the second
            // test and is rebuilt.
            int key = seed * 100 + Mathf.RoundToInt(amount * 100f);
            if (_rocks.TryGetValue(key, out Mesh cached) && cached) return cached;
            Mesh src = AtomMesh;
            Vector3[] verts = src.vertices;
            // The seed shifts the noise field, so different seeds give differently shaped rocks
            // from the same base mesh.
            Vector3 off = new Vector3(seed * 3.17f, seed * 1.91f, seed * 2.53f);
            for (int i = 0; i < verts.Length; i++)
            {
                // Noise is sampled by direction, so vertices at the same position get the same
                // displacement and the surface does not tear.
                Vector3 n = verts[i].normalized;
                // The two Perlin layers are weighted 0.6 and 0.4, which keeps o roughly within 0
                // to 1.
                float o = Mathf.PerlinNoise(n.x * 2.1f + off.x, n.y * 2.1f + off.y) * 0.6f
                        + Mathf.PerlinNoise(n.z * 3.7f + off.z, n.x * 3.7f + off.y) * 0.4f;
                // The radius scales by 1 + (o - 0.5) * 2 * amount. At amount 0.2 this ranges from
                // about 0.8 to 1.2 times.
                verts[i] = verts[i] * (1f + (o - 0.5f) * 2f * amount);
            }
            Mesh m = Own(new Mesh { name = "Rock" + seed });
            m.vertices = verts;
            // Triangles and UVs are reused from the base mesh. Only positions change, so normals
            // and bounds must be recalculated.
            m.triangles = src.triangles;
            m.uv = src.uv;
            m.RecalculateNormals();
            m.RecalculateBounds();
            _rocks[key] = m;
            return m;
        }

        /// <summary>
        /// Swaps the mesh on the renderer's MeshFilter, and is a no-op when either is missing.
        /// </summary>
        void SetMesh(Renderer r, Mesh m)
        {
            if (!r) return;
            MeshFilter mf = r.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = m;
        }

        /// <summary>
        /// Drops references only; it destroys no lights or meshes.
        /// </summary>
        void ClearRealRefs()
        {
            _fxLights.Clear();
            _rocks.Clear();
            _keySpot = null;
        }

        /// <summary>
        /// Wood stretches noise to 2 by 18 cells and uses the banded grain mode. Slate and speckle
        /// use plain contrast noise plus per-pixel variation of 0.35 and 0.12.
        /// </summary>
        Texture2D WoodTex => Persist("tex_wood", () => NoiseTexture("Wood", 256, 5, 2, 18, 1f,
            new Color(1f, 0.86f, 0.7f), new Color(0.6f, 0.45f, 0.3f), true));
        Texture2D SlateTex => Persist("tex_slate", () => NoiseTexture("Slate", 256, 3, 8, 8, 0.35f,
            new Color(1f, 1f, 1f), new Color(0.72f, 0.74f, 0.78f), false));
        Texture2D SpeckleTex => Persist("tex_speckle", () => NoiseTexture("Speckle", 256, 17, 24, 24, 0.12f,
            Color.white, new Color(0.86f, 0.86f, 0.86f), false));
        Material CabinetMat => LitTex("lab_cabinet", Hex("cfd4da"), 0.40f, SpeckleTex, Vector2.one);
        Material Plinth => Lit("cabinet_plinth", Hex("2b2d31"), 0.25f, 0f);
        Material Handle => Lit("cabinet_handle", Hex("b8bec6"), 0.7f, 0.9f, Color.black);

        /// <summary>
        /// Sets both naming schemes (_BaseMap/_Smoothness and _MainTex/_Glossiness), so the
        /// material works with whichever base shader LitBase returns. Metallic is forced to 0, and
        /// the texture is set only when one is given.
        /// </summary>
        Material LitTex(string key, Color c, float smooth, Texture2D tex, Vector2 tiling)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", Matte(smooth, 0f));
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", Matte(smooth, 0f));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) { m.SetTexture("_BaseMap", tex); m.SetTextureScale("_BaseMap", tiling); }
                    if (m.HasProperty("_MainTex")) { m.SetTexture("_MainTex", tex); m.SetTextureScale("_MainTex", tiling); }
                }
                return m;
            });
        }

        /// <summary>
        /// Measures everything under _view in _view's local space, then places a reflection probe
        /// at the centre height and depth of that box, 2 units toward -z.
        /// </summary>
        void BuildRoom()
        {
            if (!_view) return;
            Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
            bool any = false;
            foreach (MeshRenderer mr in _view.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Text meshes and renderers without a mesh are left out of the bounds.
                if (!mr || mr.GetComponent<TMPro.TMP_Text>()) continue;
                MeshFilter mf = mr.GetComponent<MeshFilter>();
                if (!mf || !mf.sharedMesh) continue;
                Material mat = mr.sharedMaterial;
                // Contact-shadow quads (queue 3000 or more, name starting "shadow") are skipped so
                // that flat shadow planes do not stretch the box.
                if (mat && mat.renderQueue >= 3000 && ((Object)mat).name.StartsWith("shadow")) continue;
                Bounds b = mf.sharedMesh.bounds;
                // The low three bits of i choose min or max per axis, giving all 8 corners of the
                // local bounds. Each corner is taken to world space and then into _view space.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x,
                        (i & 2) == 0 ? b.min.y : b.max.y,
                        (i & 4) == 0 ? b.min.z : b.max.z);
                    Vector3 p = _view.InverseTransformPoint(mr.transform.TransformPoint(corner));
                    mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p);
                }
                any = true;
            }
            // With nothing measured, a 12 by 6 by 6 box around the origin is used.
            if (!any) { mn = new Vector3(-6f, -3f, -3f); mx = new Vector3(6f, 3f, 3f); }
            if (reflectionProbe)
            {
                GameObject go = Node("Room Reflections", _view);
                go.transform.localPosition = new Vector3(0f, (mn.y + mx.y) * 0.5f, (mn.z + mx.z) * 0.5f - 2f);
                _probe = Get<ReflectionProbe>(go);
                _probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
                _probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
                _probe.timeSlicingMode = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
                _probe.resolution = 128;
                _probe.hdr = true;
                // The 2000-unit box with box projection off makes the probe apply to the whole
                // scene.
                _probe.size = Vector3.one * 2000f;
                _probe.boxProjection = false;
                _probe.importance = 2;
                _probe.intensity = 1f;
                _probe.clearFlags = UnityEngine.Rendering.ReflectionProbeClearFlags.SolidColor;
                _probe.backgroundColor = Color.Lerp(backgroundTop, backgroundBottom, 0.5f);
                // Excludes layer 5, Unity's built-in UI layer, from reflections.
                _probe.cullingMask = ~(1 << 5);
                _probe.nearClipPlane = 0.05f;
                _probe.farClipPlane = 1000f;
                // The probe is not rendered here. StepProbe renders it on the fourth call after
                // this.
                _probeIn = 4;
            }
        }

        void BenchCabinet(Transform R, float w, float d, Vector3 at)
        {
            // The cabinet is 0.3 narrower and 0.35 shallower than the bench top at.
            float cabinetH = 2.74f, tw = w - 0.3f, td = d - 0.35f;
            Box(R, "Cabinet", CabinetMat, at + new Vector3(0f, -0.26f - cabinetH * 0.5f, 0.05f),
                new Vector3(tw, cabinetH - 0.2f, td));
            Box(R, "Plinth", Plinth, at + new Vector3(0f, -3f, 0.15f), new Vector3(tw - 0.1f, 0.2f, td - 0.2f));
            // At least two doors, roughly 3.4 units each. For example, w = 10 gives tw = 9.7,
            // round(2.85) = 3 doors of about 3.23.
            int doors = Mathf.Max(2, Mathf.RoundToInt(tw / 3.4f));
            float dw = tw / doors, doorTop = at.y - 1.73f, front = at.z - td * 0.5f + 0.05f;
            for (int i = 0; i < doors; i++)
            {
                float cx = at.x - tw * 0.5f + dw * (i + 0.5f);
                // Gaps are drawn at the left edge of every door except the first, so they appear
                // only between doors.
                if (i > 0)
                    Box(R, "Door Gap", Plinth, new Vector3(cx - dw * 0.5f, doorTop + 0.1f, front - 0.006f),
                        new Vector3(0.025f, cabinetH - 0.32f, 0.01f));
                // Handles sit on the right of even doors and the left of odd doors, so each pair
                // meets toward their shared gap.
                float hx = cx + (i % 2 == 0 ? dw * 0.36f : -dw * 0.36f), y = at.y - 0.36f - 0.42f;
                Box(R, "Handle", Handle, new Vector3(hx, y, front - 0.06f), new Vector3(0.05f, 0.5f, 0.05f));
                Box(R, "Handle Foot", Handle, new Vector3(hx, y + 0.20f, front - 0.03f), new Vector3(0.04f, 0.04f, 0.06f));
                Box(R, "Handle Foot", Handle, new Vector3(hx, y - 0.20f, front - 0.03f), new Vector3(0.04f, 0.04f, 0.06f));
            }
            // The shadow is 8% wider and 20% deeper than the bench footprint, and sits at the
            // floor height below the plinth.
            ShadowBlob(R, at + new Vector3(0f, -3.096f, 0.1f), w * 1.08f, d * 1.20f);
        }

        void ApplySceneLight()
        {
            // These are global RenderSettings, so they affect the whole scene, not just this lab.
            if (!tuneSceneLight || !isActiveAndEnabled) return;
            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = ambientSky;
            RenderSettings.ambientEquatorColor = ambientEquator;
            RenderSettings.ambientGroundColor = ambientGround;
            RenderSettings.reflectionIntensity = reflectionStrength;
            RenderSettings.fogColor = backgroundBottom;
            // Max keeps a longer countdown that is already running. Otherwise the probe re-renders
            // three steps after the lighting change.
            _probeIn = Mathf.Max(_probeIn, 3);
        }

        /// <summary>
        /// With a count of n, the probe renders on the n-th call and the count then stays at 0. If
        /// the probe is inactive at that moment, the countdown is used up without rendering.
        /// </summary>
        void StepProbe()
        {
            if (!_probe || _probeIn <= 0) return;
            if (--_probeIn > 0) return;
            if (_probe.isActiveAndEnabled) _probe.RenderProbe();
        }

        /// <summary>
        /// Only assigns the look fields. RenderSettings change when ApplySceneLight runs.
        /// </summary>
        void ReferenceLook()
        {
            backgroundTop = new Color(0.043f, 0.063f, 0.125f, 1f);
            backgroundBottom = new Color(0.027f, 0.043f, 0.086f, 1f);
            showStars = true; showBackdrop = true; starBrightness = 0.75f;
            ambientSky = new Color(0.600f, 0.660f, 0.800f, 1f);
            ambientEquator = new Color(0.320f, 0.330f, 0.400f, 1f);
            ambientGround = new Color(0.100f, 0.063f, 0.125f, 1f);
        }

        void ClearRoomRefs() { _probe = null; _probeIn = 0; }

        static float Hash(int x, int y, int seed)
        {
            // Integer overflow wraps in C#'s default unchecked context. The low 16 bits are
            // divided by 65535, so the result spans 0 to 1 inclusive.
            int h = x * 374761393 + y * 668265263 + seed * 982451653;
            h = (h ^ (h >> 13)) * 1274126177;
            return ((h ^ (h >> 16)) & 0xffff) / 65535f;
        }

        /// <summary>
        /// Value noise with smoothstep easing. Lattice coordinates wrap modulo px and py, so the
        /// noise tiles with that period. W keeps negatives in range, for example W(-1, 4) = 3. px
        /// and py must be nonzero.
        /// </summary>
        static float CellNoise(float x, float y, int px, int py, int seed)
        {
            int W(int v, int p) { return ((v % p) + p) % p; }
            int ix = Mathf.FloorToInt(x), iy = Mathf.FloorToInt(y);
            float fx = x - ix, fy = y - iy;
            fx = fx * fx * (3f - 2f * fx);
            fy = fy * fy * (3f - 2f * fy);
            float a = Hash(W(ix, px), W(iy, py), seed);
            float b = Hash(W(ix + 1, px), W(iy, py), seed);
            float c = Hash(W(ix, px), W(iy + 1, py), seed);
            float d = Hash(W(ix + 1, px), W(iy + 1, py), seed);
            return Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fy);
        }

        /// <summary>
        /// Five octaves halve the amplitude and double both frequency and period. Since u and v run
        /// over 0 to 1, each octave tiles seamlessly. Dividing by the amplitude sum of 0.96875
        /// keeps the result in 0 to 1.
        /// </summary>
        static float Fbm(float u, float v, int fx, int fy, int seed)
        {
            float n = 0f, amp = 0.5f, sum = 0f;
            int mul = 1;
            for (int o = 0; o < 5; o++)
            {
                n += amp * CellNoise(u * fx * mul, v * fy * mul, fx * mul, fy * mul, seed + o * 31);
                sum += amp;
                amp *= 0.5f;
                mul *= 2;
            }
            return n / sum;
        }

        /// <summary>
        /// The texture is sRGB, with mipmaps and repeat wrap. Apply(true, false) builds the mips
        /// and keeps the pixels readable.
        /// </summary>
        static Texture2D NoiseTexture(string nm, int size, int seed, int fx, int fy,
            float amount, Color light, Color dark, bool grain)
        {
            Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, true, false)
            { name = nm, wrapMode = TextureWrapMode.Repeat,
              filterMode = FilterMode.Trilinear, anisoLevel = 4 };
            Color32[] px = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float u = (float)x / size, v = (float)y / size;
                    float n = Fbm(u, v, fx, fy, seed), val;
                    if (grain)
                    {
                        float warp = Fbm(u, v, 3, 3, seed + 7);
                        // Sine bands run along v with fy * 1.5 cycles, 27 for wood, bent by a
                        // coarse 3 by 3 warp. Squaring the wave sharpens the dark lines.
                        float wav = 0.5f + 0.5f * Mathf.Sin((v * fy * 1.5f + warp * 5f) * Mathf.PI * 2f);
                        val = Mathf.Clamp01(0.55f * n + 0.45f * wav * wav);
                    }
                    else
                    {
                        float phys = Hash(x, y, seed + 99);
                        // Noise contrast is boosted 2.2 times around 0.5, then a per-pixel hash
                        // scaled by amount adds fine speckle.
                        val = Mathf.Clamp01(0.5f + (n - 0.5f) * 2.2f + (phys - 0.5f) * amount);
                    }
                    px[y * size + x] = Color.Lerp(dark, light, val);
                }
            t.SetPixels32(px);
            t.Apply(true, false);
            return t;
        }

        /// <summary>
        /// Wraps the Nd constructor, so children can be passed as trailing arguments in nested
        /// calls.
        /// </summary>
        static Nd N(string e, params Nd[] ch) { return new Nd(e, ch); }
    }
}
