/*
 * Builds, caches and reuses the lab's materials, meshes and scene nodes, and keeps the per-frame
 * upkeep lists for them. Make either returns an existing child matched by parent, name and
 * occurrence count, or creates one, and sets _fresh to say which. Callers must read _fresh
 * straight after their Node call, before any other Node call overwrites it, and configure only new
 * nodes. Glow, Label, Line, Trail and AddLight also register their objects in _billboards, _widths
 * and _lights, which FaceCamera, UpdateWidths and UpdateLights walk later. The backdrop builds a
 * gradient dome and a seeded star mesh whose vertex colours TwinkleStars rewrites over time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    public partial class ValencyLab : MonoBehaviour
    {
        /// <summary>
        /// Both properties hand Persist a fixed key, so every caller asks for the same key. The
        /// glow texture is shared by Halo materials and the star material.
        /// </summary>
        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        /// <summary>
        /// Falls back to the built-in Standard shader when the URP Lit shader is not found.
        /// </summary>
        static Material LitBase()
        {
            Shader sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        /// <summary>
        /// Writes whichever of the two colour properties the shader has, so one call serves both
        /// URP and built-in shaders. A null material is ignored.
        /// </summary>
        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        /// <summary>
        /// The _EMISSION keyword must be on for the emission colour to show. Turning off the GI
        /// flags keeps emission out of global illumination. Materials without the emission property
        /// are left untouched.
        /// </summary>
        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        // Opaque finish – solids, atoms, furniture
        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The factory sets both _Smoothness and _Glossiness so URP Lit and Standard each get
            // the value. The result always passes through Polish, so this call's smooth, metal and
            // emission are applied whether or not the factory ran.
            return Polish(Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            }), smooth, metal, emission);
        }

        // idempotent values refresh so cached materials track defaults
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            // Compares before writing, so repeated calls with the same values change nothing.
            // Example: a material at smoothness 0.5 called with 0.7 is set to 0.7; a second call
            // with 0.7 makes no write. An emission change goes through SetEmission so the keyword
            // is enabled too.
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth))
                m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal))
                m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }

        // ----- Unified URP material system -----
        static void MakeTransparent(Material mat, bool additive)
        {
            // The material must not be null. Additive mode uses One as the destination factor so
            // colours add up; otherwise OneMinusSrcAlpha gives ordinary alpha blending. ZWrite is
            // off so a transparent surface does not hide what lies behind it. Queue 3000 is
            // Unity's transparent queue.
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = 3000;
        }

        /// <summary>
        /// Alpha-blended, non-metallic, back-face culled. Unlike Lit there is no Polish step, so
        /// smooth and emission are applied only when the factory runs.
        /// </summary>
        Material Glass(string key, Color c, float smooth, Color emission)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)CullMode.Back);
                SetEmission(m, emission);
                return m;
            });
        }

        // Transparent cartoon – lines, rings, trails, halos, floor
        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            // Passing transparent as false gives an opaque unlit material. The texture goes to
            // both _BaseMap and _MainTex, so either shader convention picks it up.
            return Persist("mat_" + key, () =>
            {
                Material m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                SetColor(m, c);
                return m;
            });
        }

        Material Halo(Color c)
        {
            // The key is built from the colour, so each distinct halo colour has its own additive,
            // glow-textured material.
            return Unlit("halo_" + Key(c), c, true, GlowTex);
        }

        Material RingMat(Color c)
        {
            // The ring body is alpha-blended, while RingGlowMat is additive. The different
            // prefixes keep the two apart even for the same colour.
            return Unlit("ring_" + Key(c), c, false, null);
        }
        Material RingGlowMat(Color c)
        {
            return Unlit("ringglow_" + Key(c), c, true, null);
        }

        /// <summary>
        /// A MaterialPropertyBlock colours this one renderer without creating a material instance,
        /// so renderers sharing a material can differ. The existing block is read first so other
        /// overrides survive. The single _mpb is created lazily and reused.
        /// </summary>
        void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);   // keep fixed-function/legacy path in sync
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Same as Tint but leaves any emission override as it was.
        /// </summary>
        void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        // occurrence counters: nodes persist by (parent, name, occurrence) so
        // identical elements (octet dots, hole rings) each get their own node
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The occurrence index counts requests for this name under this parent. Example: three
            // Make("Dot", p) calls get indices 0, 1 and 2, and with keep they return the first,
            // second and third existing child named "Dot". DontSave children are skipped, so
            // temporary nodes are never reused as kept ones.
            string oc = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(oc, out int idx);
            _occ[oc] = idx + 1;

            if (keep)
            {
                int k = 0;
                foreach (Transform ch in parent)
                {
                    if (ch.name != objName) continue;
                    if ((ch.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (k++ == idx) { _fresh = false; return ch.gameObject; }
                }
            }

            // Fewer matching children than the index, or keep false, leads here. UI nodes get a
            // RectTransform and layer 5, Unity's UI layer. Non-kept nodes are marked DontSave so
            // they are not saved. Creating a kept node sets _sceneChanged.
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component or adds one, so reused nodes never get a second copy.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        /// <summary>
        /// fresh is captured before anything else runs. A reused node keeps its own scale, mesh and
        /// material, so new arguments here do not change it.
        /// </summary>
        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// The material comes as a factory so it is only looked up for new nodes. The scale is the
        /// diameter: radius 0.1 gives a uniform scale of 0.2.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// Halo alpha is c.a × 0.85 × glowStrength, clamped: alpha 0.75 at strength 1 gives 0.6375.
        /// The transform is added to _billboards on every call, new or reused, so FaceCamera keeps
        /// turning it.
        /// </summary>
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            _billboards.Add(go.transform);
            return go.transform;
        }

        // ----- Electron: blue ball + white glow
        class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }

        /// <summary>
        /// The body always uses the shared electron material. The requested colour is applied
        /// afterwards by ColorBall through property blocks. Example: radius 0.05 gives a body scale
        /// of 0.1 and a glow quad of 0.325.
        /// </summary>
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            Transform root = Node(objName, parent, keep).transform;
            MeshRenderer bm = Ball(root, "Body", radius,
                () => Lit("electron", Hex("4dabf7"), .7f, .02f, Hex("1c7ed6") * .9f), keep);
            Transform gl = Glow(root, Hex("ffffff", .75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = root, body = bm, glow = gl, glowR = gl.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        // Orbital-electron colouring: metallic tint + soft energy glow around the ball
        void ColorBall(Ball3 b, Color c, float bright)
        {
            // A bright value of 0 leaves the body at 25% of c with no emission and an invisible
            // glow. Example: bright 0.5 at glowStrength 1 gives a body lerp of 0.625, emission c ×
            // 0.275 and a glow alpha of 0.275.
            if (b == null) return;
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)),
                 c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        // ----- Billboarded text (faces current camera every frame)
        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            // Font, size, layout, colour and text are set only on new labels; later changes go
            // through SetLabel. The rect is six font-sizes wide and 1.2 high, with no wrapping and
            // overflow allowed, so longer text spills past it rather than breaking.
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var tmp = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) tmp.font = banglaFont;
                tmp.fontSize = size;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.color = c;
                tmp.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tmp.text = P(text);
                var r = tmp.GetComponent<MeshRenderer>();
                if (r) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return tmp;
        }

        /// <summary>
        /// Passes the text through P, as Label does, so updated text is treated the same way as the
        /// initial text.
        /// </summary>
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        // ----- Torus ring + glow
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            // Both Node calls run before the fresh check so the glow child's occurrence count
            // advances even for reused rings. fresh is read before the second Node call, which
            // overwrites _fresh.
            var ring = Node(objName, parent, keep);
            bool fresh = _fresh;
            var rm = Get<MeshFilter>(ring);
            var rr = Get<MeshRenderer>(ring);
            var glowGo = Node("Ring Glow", ring.transform, keep);
            var gm = Get<MeshFilter>(glowGo);
            var gr = Get<MeshRenderer>(glowGo);
            if (!fresh) return ring;

            // Mesh keys come from rounded sizes: r 1.25 and thick 0.02 give "1250_200", so rings
            // of equal rounded size share tube meshes.
            string key = Mathf.RoundToInt(r * 1000) + "_" + Mathf.RoundToInt(thick * 10000);
            rm.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            rr.sharedMaterial = RingMat(c);
            rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rr.receiveShadows = false;
            // The glow tube is 4.5 times thicker, with an additive alpha of 0.16 × glowStrength,
            // clamped.
            gm.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            gr.receiveShadows = false;
            return ring;
        }

        // ----- Line renderer (orbit paths, leaders, tracers, energy beams)
        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            // Points are local to the node and the line faces the view. positionCount starts at 0
            // for the caller to fill. Width is not set here: it is stored in _widths and applied,
            // scaled, by UpdateWidths on every call.
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // This takes an existing object rather than calling Node, so newness is judged by
            // whether a TrailRenderer is already present.
            bool fresh = !go.GetComponent<TrailRenderer>();
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // Over 0.45 s the width tapers from full to zero and the alpha fades from 0.7 to
                // 0.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                          new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Emits only in play mode, so no trail builds up while editing.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ----- Night sky: cinematic gradient dome + twinkling star nebula mesh
        void BuildBackdrop(Transform parent)
        {
            var sky = Node("Backdrop", parent);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(sky);
            var mr = Get<MeshRenderer>(sky);
            // The dome material is also reassigned when _upgrade is set. The dome mesh has radius
            // 0.5, so a scale of 260 gives radius 130, enclosing stars placed at 70 to 120.
            if (fresh || _upgrade)
            {
                sky.transform.localScale = Vector3.one * 260f;
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default"))
                {
                    name = "IsoBackdropGradient",
                    color = Color.white,
                    renderQueue = 2990,
                });
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            Color skyTop = backgroundTop;
            Color skyBottom = backgroundBottom;
            // The key contains both colours, so changing backgroundTop or backgroundBottom selects
            // a different key and a matching gradient.
            mf.sharedMesh = Persist("mesh_dome_" + Key(skyTop) + "_" + Key(skyBottom),
                () => GradientDome(skyTop, skyBottom));
            sky.SetActive(showBackdrop);

            var nebula = Node("Stars", parent);
            bool fresh2 = _fresh;
            var mf2 = Get<MeshFilter>(nebula);
            var mr2 = Get<MeshRenderer>(nebula);
            if (fresh2)
            {
                mr2.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default"))
                { name = "IsoStars", mainTexture = GlowTex });
                mr2.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr2.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call.
            BuildStarMesh();
            mf2.sharedMesh = _starMesh;
            nebula.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            // Seed 23 gives the same sky on every rebuild. The order of NextDouble calls sets
            // every star, so adding or moving a call reshuffles them all.
            var rng = new System.Random(23);
            const int STARS = 650;
            var verts = new Vector3[STARS * 4];
            var uvs = new Vector2[STARS * 4];
            var tris = new int[STARS * 6];
            _starCols = new Color32[STARS * 4];
            _starPhase = new float[STARS];
            _starSpeed = new float[STARS];
            _starBase = new float[STARS];
            for (int s = 0; s < STARS; s++)
            {
                float u1 = (float)rng.NextDouble(), u2 = (float)rng.NextDouble();
                float theta = 2f * Mathf.PI * u1;
                // theta uniform with phi = acos(2u − 1) spreads directions evenly over the sphere
                // instead of bunching them at the poles.
                float phi = Mathf.Acos(2f * u2 - 1f);
                float dist = 70f + (float)rng.NextDouble() * 50f;
                Vector3 center = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * dist;
                Vector3 n = -center.normalized;
                // Near the poles the cross product with up would degenerate, so right is used when
                // |n.y| ≥ 0.9. Each quad faces the centre.
                Vector3 t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 b = Vector3.Cross(n, t);
                // About 8% of stars are large (0.55–0.9); the rest are 0.18–0.4.
                float size = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f : 0.18f + (float)rng.NextDouble() * 0.22f;
                verts[s * 4 + 0] = center - t * size - b * size;
                verts[s * 4 + 1] = center - t * size + b * size;
                verts[s * 4 + 2] = center + t * size + b * size;
                verts[s * 4 + 3] = center + t * size - b * size;
                uvs[s * 4 + 0] = new Vector2(0, 0);
                uvs[s * 4 + 1] = new Vector2(0, 1);
                uvs[s * 4 + 2] = new Vector2(1, 1);
                uvs[s * 4 + 3] = new Vector2(1, 0);
                tris[s * 6 + 0] = s * 4; tris[s * 6 + 1] = s * 4 + 1; tris[s * 6 + 2] = s * 4 + 2;
                tris[s * 6 + 3] = s * 4; tris[s * 6 + 4] = s * 4 + 2; tris[s * 6 + 5] = s * 4 + 3;
                // Each star gets a twinkle phase of 0–2π, a speed of 0.6–3.2 and a base brightness
                // of 0.35–1.
                _starPhase[s] = (float)rng.NextDouble() * 2f * Mathf.PI;
                _starSpeed[s] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[s] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = verts;
            _starMesh.uv = uvs;
            _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            // Fills the vertex colours at once so the mesh is never left uncoloured.
            TwinkleStars(0f);
        }

        /// <summary>
        /// Does nothing until BuildStarMesh has run. The twinkle value lies in 0–1 and is squared,
        /// so stars spend more time dim. Example: base 0.8 at starBrightness 1 gives an alpha of
        /// 0.8 at peak and 0.2 at trough. Tints cycle by star index, and all four vertices of a
        /// quad share one colour.
        /// </summary>
        void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null) return;
            Color[] tint = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int s = 0; s < _starPhase.Length; s++)
            {
                float twinkle = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[s] + _starPhase[s]);
                float a = _starBase[s] * (0.25f + 0.75f * twinkle * twinkle) * starBrightness;
                Color c = tint[s % 3];
                var col = new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(Mathf.Clamp01(a) * 255));
                _starCols[s * 4] = _starCols[s * 4 + 1] = _starCols[s * 4 + 2] = _starCols[s * 4 + 3] = col;
            }
            _starMesh.colors32 = _starCols;
        }

        // ----- Point lights
        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            // Position, type and colour are set only on new lights. The distance from the parent
            // origin is recorded on every call for UpdateLights.
            var go = Node(objName, parent);
            bool fresh = _fresh;
            var l = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                l.type = LightType.Point;
                l.color = c;
                l.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        /// <summary>
        /// Applied width is the stored width × scale: 0.02 at scale 3 gives 0.06. Destroyed
        /// renderers fail Unity's null check and are skipped.
        /// </summary>
        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                if (kv.Key is TrailRenderer tr) { if (tr) tr.widthMultiplier = kv.Value * scale; }
                else if (kv.Key is LineRenderer lr) { if (lr) lr.widthMultiplier = kv.Value * scale; }
            }
        }

        /// <summary>
        /// d is the scaled distance, floored at 0.01. Range is 3d and intensity grows with d²,
        /// offsetting inverse-square falloff as the scene scales. Example: distance 2 at scale 0.5
        /// gives d 1, range 3 and intensity strength × lightIntensity.
        /// </summary>
        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                float d = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = d * 3f;
                sl.light.intensity = sl.strength * lightIntensity * d * d;
            }
        }

        /// <summary>
        /// Copies the camera's rotation so billboards lie parallel to the view plane. It walks
        /// backwards so RemoveAt skips nothing. Destroyed entries are pruned; inactive ones are
        /// kept but not turned.
        /// </summary>
        void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            Quaternion rot = cam.transform.rotation;
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }

        /// <summary>
        /// Radius 0.5 gives a unit diameter. The seam column is duplicated so U runs fully from 0
        /// to 1. inside flips both normals and winding so the faces show from within. Example: lon
        /// 96, lat 64 gives 97 × 65 = 6305 vertices and 12288 triangles.
        /// </summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            var v = new Vector3[(lat + 1) * (lon + 1)];
            var n = new Vector3[v.Length];
            var u = new Vector2[v.Length];
            for (int y = 0; y <= lat; y++)
            {
                float v2 = y / (float)lat;
                float phi = v2 * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float u2 = x / (float)lon;
                    float theta = u2 * Mathf.PI * 2f;
                    var dir = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta));
                    int i = y * (lon + 1) + x;
                    v[i] = dir * 0.5f;
                    n[i] = inside ? -dir : dir;
                    u[i] = new Vector2(u2, 1f - v2);
                }
            }
            var tris = new System.Collections.Generic.List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    if (inside) { tris.Add(a); tris.Add(b); tris.Add(a + 1); tris.Add(b); tris.Add(b + 1); tris.Add(a + 1); }
                    else { tris.Add(a); tris.Add(a + 1); tris.Add(b); tris.Add(b); tris.Add(a + 1); tris.Add(b + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = u };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        // dome with per-vertex vertical gradient, brightest at the horizon glow
        static Mesh GradientDome(Color top, Color bottom)
        {
            // Vertex y lies in −0.5 to 0.5, so h spans 0.075 to 0.925 and never reaches pure top
            // or bottom. At the horizon, y = 0 gives h = 0.5, which smootherstep keeps at 0.5,
            // giving exactly cmid, the 8%-brightened mix 55% of the way to top. Alpha is forced to
            // 1.
            Mesh m = BuildSphere(96, 64, true);
            var v = m.vertices;
            var cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                float h = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                h = h * h * h * (h * (h * 6f - 15f) + 10f); // smootherstep
                Color cmid = Color.Lerp(bottom, top, 0.55f) * 1.08f; // soft horizon glow
                cols[i] = h < 0.5f ? Color.Lerp(bottom, cmid, h * 2f) : Color.Lerp(cmid, top, (h - 0.5f) * 2f);
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }
    }
}
