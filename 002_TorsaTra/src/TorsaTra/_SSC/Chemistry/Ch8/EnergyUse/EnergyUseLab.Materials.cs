/*
 * Builds and styles the lab's scene objects: materials, meshes, labels, lines, trails, lights and
 * the sky backdrop with twinkling stars. Every object helper goes through Make, which reuses an
 * existing child in the same name slot or creates a new one, and sets the _fresh flag that the
 * caller reads at once to decide whether to set the object up. Colour changes go through a shared
 * MaterialPropertyBlock, so shared materials are never edited per object. Widths, lights and
 * camera-facing transforms are collected into _widths, _lights and _billboards during building;
 * UpdateWidths, UpdateLights and FaceCamera later apply scale and camera rotation to them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab : MonoBehaviour
    {
        /// <summary>
        /// Switches a URP-style material to transparent blending. Every shader property is guarded
        /// by HasProperty, so this also works on shaders that lack some of them. Additive blending
        /// uses a destination factor of One, so colours only brighten what lies behind; otherwise
        /// it uses ordinary alpha blending with OneMinusSrcAlpha.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);        // SurfaceType.Transparent
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            // With depth writes off, a transparent surface does not hide objects drawn after it.
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // Moves the material to queue 3000, so it draws after all opaque geometry.
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        /// <summary>
        /// Builds the lit material once per key through Persist. Polish then re-applies smoothness,
        /// metallic and emission, so a material handed back for an existing key still gets this
        /// call's values.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal = 0f, Color emission = default) => Polish(Persist("mat_" + key, () =>
        {
            var m = LitBase(); m.name = key; SetColor(m, c);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            // Also sets _Glossiness, the Standard shader's name for smoothness, so either shader
            // family gets the value.
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
            SetEmission(m, emission);
            return m;
        }), smooth, metal, emission);
        /// <summary>
        /// Writes a value only when it differs from the stored one; Approximately keeps float noise
        /// from causing a needless write.
        /// </summary>
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }
        Material Glass(string key, Color c, float smooth = 0.95f, Color emission = default) => Persist("mat_" + key, () =>
        {
            // Transparency is applied before the colour, and back faces are culled so the far side
            // of the glass is not drawn through the front.
            var m = LitBase(); m.name = key; MakeTransparent(m, false); SetColor(m, c);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)CullMode.Back);
            SetEmission(m, emission);
            return m;
        });
        /// <summary>
        /// Transparent is on by default, so opaque unlit materials must pass false. Both _BaseMap
        /// (URP) and _MainTex are filled, so the texture reaches either kind of shader.
        /// </summary>
        Material Unlit(string key, Color c, bool additive = false, Texture tex = null, bool transparent = true) => Persist("mat_" + key, () =>
        {
            var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
            if (transparent) MakeTransparent(m, additive);
            if (tex)
            {
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
            }
            SetColor(m, c);
            return m;
        });
        /// <summary>
        /// Halos blend additively over GlowTex. Ring bodies use plain alpha blending, while ring
        /// glows are additive and untextured.
        /// </summary>
        Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex);
        Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null);
        Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, true, null);

        /// <summary>
        /// A MaterialPropertyBlock overrides colours per renderer without creating a material
        /// instance. Reading the existing block first keeps any other overrides it already holds.
        /// Both colour IDs are written so shaders using either name pick up the tint.
        /// </summary>
        void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }
        /// <summary>
        /// Same as Tint but leaves emission as it is; used for glow quads, whose alpha lives in the
        /// colour.
        /// </summary>
        void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Gives each call a slot: the number of earlier calls with the same parent and name,
        /// counted in _occ. With keep set, it returns the slot-th saved child of that name. For
        /// example, three calls for "Ring" under one parent return the first, second and third
        /// existing "Ring" children. If no child matches, a new object is created. Callers must
        /// read _fresh before the next Make call, because each call overwrites it.
        /// </summary>
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            var key = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(key, out int slot);
            _occ[key] = slot + 1;
            if (keep)
            {
                int n = 0;
                foreach (Transform ex in parent)
                {
                    // DontSave objects are skipped; those come from keep=false calls and are never
                    // treated as reusable.
                    if (ex.name != objName || (ex.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (n++ == slot) { _fresh = false; return ex.gameObject; }
                }
            }
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // Layer 5 is Unity's built-in UI layer; other objects take _layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only saved objects mark the scene as changed.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }
        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            // Adds the component only if it is missing, so calling this again on a reused object
            // never duplicates components.
            return c ? c : go.AddComponent<T>();
        }
        GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go); var mr = Get<MeshRenderer>(go);
            // A reused object keeps its existing scale, mesh and material; only a new one is set
            // up.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh; mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            return mr;
        }
        /// <summary>
        /// The material is passed as a factory, so it is only requested when the object is new.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go); var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            // BuildSphere makes meshes of diameter 1, so a scale of twice the radius gives the
            // requested radius.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh; mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            return mr;
        }
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go); var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // The requested alpha is scaled by 0.85 and glowStrength and clamped. For example,
                // alpha 0.75 with strength 1 gives about 0.64.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            }
            // Registered on every call, new or reused, so FaceCamera turns this quad toward the
            // camera.
            _billboards.Add(go.transform);
            return go.transform;
        }
        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Body colour blends from black toward c by 0.25 + 0.75·bright. For example, bright
            // 0.5 gives 62.5% of c, and even bright 0 keeps 25%. Emission and glow alpha both
            // scale linearly with bright and glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            // The body material key is always "electron"; the per-electron colour c is applied
            // afterwards by ColorBall through the property block.
            var body = Ball(root, "Body", radius, () => Lit("electron", Hex("4dabf7", 1f), 0.7f, 0.02f, Hex("1c7ed6", 1f) * 0.9f), keep);
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = root, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        /// <summary>
        /// The text is set only when the label is new; later changes go through SetLabel.
        /// </summary>
        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var t = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) t.font = banglaFont;
                t.fontSize = size; t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                // With no wrapping and overflow allowed, the box (6 × size wide, 1.2 × size tall;
                // 12 by 2.4 for size 2) only anchors the text, and longer text spills past it.
                t.color = c; t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                var rm = t.GetComponent<MeshRenderer>();
                if (rm) rm.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return t;
        }
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text); t.color = c;
        }

        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // Fresh is captured before creating "Ring Glow", because that second Node call
            // overwrites _fresh.
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go); var mr = Get<MeshRenderer>(go);
            var g2 = Node("Ring Glow", go.transform, keep);
            var mf2 = Get<MeshFilter>(g2); var mr2 = Get<MeshRenderer>(g2);
            if (!fresh) return go;
            // Radius is counted in thousandths and thickness in ten-thousandths, so r 1.25 and
            // thick 0.02 give "1250_200". Rings with the same tag share their tube meshes.
            string tag = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist("mesh_tube_" + tag, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            // The glow tube is 4.5 times thicker than the ring. It blends additively at alpha
            // 0.16·glowStrength, forming a soft halo around the body.
            mf2.sharedMesh = Persist("mesh_tubeglow_" + tag, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            mr2.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            mr2.shadowCastingMode = ShadowCastingMode.Off; mr2.receiveShadows = false;
            return go;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Points are in local space, so the line moves with its parent. Position count
                // starts at zero until the caller supplies points.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4; lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // The width is recorded rather than set; UpdateWidths applies it times the current
            // scale. Each call adds one entry.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }
        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness is judged by whether a TrailRenderer was already present, because the
            // GameObject comes from the caller, not from Make.
            bool fresh = go.GetComponent<TrailRenderer>() == null;
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f; tr.minVertexDistance = 0.01f;
                // The trail tapers from full width to zero and fades from alpha 0.7 to 0 over its
                // 0.45 s lifetime.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var grad = new Gradient();
                grad.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                             new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = grad;
                tr.numCapVertices = 4; tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off; tr.receiveShadows = false;
            }
            // Trails emit only in play mode, so editing the scene leaves no trail behind.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        void BuildBackdrop(Transform parent)
        {
            var sky = Node("Backdrop", parent, true);
            bool skyNew = _fresh;
            var smf = Get<MeshFilter>(sky); var smr = Get<MeshRenderer>(sky);
            // The backdrop material is set on creation or when _upgrade is set. The dome mesh is
            // reassigned on every call under a key built from both colours, so changing a colour
            // switches to a matching dome.
            if (skyNew || _upgrade)
            {
                // BuildSphere's radius is 0.5, so scale 260 gives a dome of radius 130, outside
                // the star shell at 70 to 120.
                sky.transform.localScale = Vector3.one * 260f;
                smr.sharedMaterial = Persist("mat_backdrop_gradient", () =>
                {
                    // Queue 2990 sits just before the Transparent queue (3000), so the dome draws
                    // behind transparent lab objects.
                    return new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 };
                });
                smr.shadowCastingMode = ShadowCastingMode.Off; smr.receiveShadows = false;
            }
            Color bt = backgroundTop, bb = backgroundBottom;
            smf.sharedMesh = Persist("mesh_dome_" + Key(bt) + "_" + Key(bb), () => GradientDome(bt, bb));
            sky.SetActive(showBackdrop);

            var stars = Node("Stars", parent, true);
            bool starNew = _fresh;
            var tmf = Get<MeshFilter>(stars); var tmr = Get<MeshRenderer>(stars);
            if (starNew)
            {
                tmr.sharedMaterial = Persist("mat_stars", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                tmr.shadowCastingMode = ShadowCastingMode.Off; tmr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call, with the same layout each time because of
            // the fixed seed.
            BuildStarMesh();
            tmf.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }
        void BuildStarMesh()
        {
            // Seed 23 makes the star layout repeat exactly from build to build.
            var rng = new System.Random(23);
            const int n = 650;
            var v = new Vector3[n * 4]; var uv = new Vector2[n * 4]; var tri = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                float az = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Height is uniform in [-1, 1] and azimuth is uniform in [0, 2π). Together these
                // spread stars evenly over the sphere; Sin(Acos(y)) is the horizontal radius √(1 −
                // y²).
                float y = 2f * (float)rng.NextDouble() - 1f;
                float r = 70f + (float)rng.NextDouble() * 50f;
                var dir = new Vector3(Mathf.Sin(Mathf.Acos(y)) * Mathf.Cos(az), y, Mathf.Sin(Mathf.Acos(y)) * Mathf.Sin(az));
                var pos = dir * r;
                var f = -dir.normalized;
                // Vector3.right replaces up as the helper axis when f is nearly vertical, because
                // the cross product of near-parallel vectors degenerates.
                var right = Vector3.Cross(f, Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var up = Vector3.Cross(f, right);
                // s is half the quad's side. About 8% of stars are large (0.55 to 0.9); the rest
                // are 0.18 to 0.40.
                float s = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f : 0.18f + (float)rng.NextDouble() * 0.22f;
                v[i * 4] = pos - right * s - up * s; v[i * 4 + 1] = pos - right * s + up * s;
                v[i * 4 + 2] = pos + right * s + up * s; v[i * 4 + 3] = pos + right * s - up * s;
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1);
                uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                tri[i * 6] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2;
                tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Each star gets its own phase, speed (0.6 to 3.2) and base brightness (0.35 to
                // 1.0), so stars twinkle out of step.
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v; _starMesh.uv = uv; _starMesh.triangles = tri;
            _starMesh.RecalculateBounds();
            // Called once at time zero so the mesh has colours before the first update.
            TwinkleStars(0f);
        }
        void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null) return;
            var tints = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // tw swings between 0 and 1, and squaring it keeps stars dim longer than bright.
                // For example, base 0.8 and starBrightness 1 give alpha 0.8 at tw 1 and 0.2 at tw
                // 0.
                float tw = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float a = _starBase[i] * (0.25f + 0.75f * tw * tw) * starBrightness;
                // Tints cycle by star index, so StarTints needs at least three entries.
                var t = tints[i % 3];
                var c32 = new Color32((byte)(t.r * 255), (byte)(t.g * 255), (byte)(t.b * 255), (byte)(Mathf.Clamp01(a) * 255));
                // All four corners share one colour, so each quad fades as a whole.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c32;
            }
            _starMesh.colors32 = _starCols;
        }

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent, true);
            bool fresh = _fresh;
            var l = Get<Light>(go);
            if (fresh)
            {
                // Position is set only on creation. The stored distance uses the current position,
                // so a moved light keeps its new distance.
                go.transform.localPosition = pos;
                l.type = LightType.Point; l.color = c;
                l.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                // The is-pattern together with Unity's bool check skips components that have been
                // destroyed.
                if (kv.Key is TrailRenderer tr && tr) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }
        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // e is the light's distance from its parent's origin after scaling, kept at least
                // 0.01. For example, distance 2 at scale 0.5 gives e 1, range 3, and intensity
                // strength × lightIntensity; intensity grows with e².
                float e = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = e * 3f;
                sl.light.intensity = sl.strength * lightIntensity * e * e;
            }
        }
        /// <summary>
        /// Copies the camera's rotation rather than looking at the camera, so all billboards stay
        /// parallel to the view plane.
        /// </summary>
        void FaceCamera()
        {
            var cam = Cam;
            if (!cam) return;
            var q = cam.transform.rotation;
            // Iterates backwards so RemoveAt does not skip the next entry when a destroyed
            // transform is dropped.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                if (t.gameObject.activeInHierarchy) t.rotation = q;
            }
        }

        /// <summary>
        /// Builds a latitude/longitude grid with one extra column and row, so u and v reach 1 at
        /// the seam and poles. Vertices sit at radius 0.5. For example, 96 by 64 gives 97 × 65 =
        /// 6305 vertices and 12288 triangles.
        /// </summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            var v = new Vector3[(lat + 1) * (lon + 1)];
            var nrm = new Vector3[v.Length];
            var uv = new Vector2[v.Length];
            for (int y = 0; y <= lat; y++)
            {
                float vv = y / (float)lat, phi = vv * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float u = x / (float)lon, theta = u * Mathf.PI * 2f;
                    var dir = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta));
                    int i = y * (lon + 1) + x;
                    v[i] = dir * 0.5f;
                    // For a dome seen from inside, both the normals and the triangle winding below
                    // are flipped so the inner faces are the visible ones.
                    nrm[i] = inside ? -dir : dir;
                    uv[i] = new Vector2(u, 1f - vv);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    int i0 = y * (lon + 1) + x, i1 = i0 + lon + 1;
                    if (inside) { tris.Add(i0); tris.Add(i1); tris.Add(i0 + 1); tris.Add(i1); tris.Add(i1 + 1); tris.Add(i0 + 1); }
                    else { tris.Add(i0); tris.Add(i0 + 1); tris.Add(i1); tris.Add(i1); tris.Add(i0 + 1); tris.Add(i1 + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = nrm, uv = uv };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        static Mesh GradientDome(Color top, Color bottom)
        {
            var m = BuildSphere(96, 64, true);
            var v = m.vertices;
            var cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Vertex heights run from -0.5 to 0.5, so t only spans 0.075 to 0.925. The
                // smootherstep (6t⁵ − 15t⁴ + 10t³) then eases it, reaching about 0.997 at the top.
                float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                // The midpoint colour sits 55% of the way toward the top colour and is brightened
                // by 1.08. At height 0, t is exactly 0.5, so the horizon takes this colour.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                // Alpha is forced to 1 whatever the input colours.
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            // The vertices wind clockwise as seen from -Z, so the front faces a camera looking
            // along +Z. This matches a quad whose rotation is copied from the camera in
            // FaceCamera.
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
