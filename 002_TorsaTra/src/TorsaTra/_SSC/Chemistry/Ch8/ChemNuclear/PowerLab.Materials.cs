/*
 * Builds the lab's materials, meshes and scene objects and keeps them in step with the current
 * settings. Lit, Glass and Unlit hand Persist a key and a factory, and Lit and Glass then write
 * the current values back onto the material Persist returns. Make finds an existing child by name
 * and occurrence, or creates one, and sets the shared _fresh flag that each builder reads at once
 * to decide whether to configure it. Builders register billboards, line and trail widths, and
 * lights in lists that FaceCamera, UpdateWidths and UpdateLights read each time they run. The
 * backdrop is a vertex-coloured gradient dome plus star quads whose colours TwinkleStars rewrites.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        #region PBR response

        /// <summary>
        /// Switches a lit or unlit material to transparent rendering, touching only the properties
        /// the shader has. Additive mode sets _Blend to 2 and the destination factor to One, so
        /// colour adds onto what is behind. Otherwise it uses standard alpha blending with
        /// OneMinusSrcAlpha. ZWrite is turned off so transparent surfaces don't hide each other in
        /// the depth buffer, and queue 3000 is Unity's Transparent queue.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface"))
                mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend"))
                mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend"))
                mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend"))
                mat.SetFloat("_DstBlend",
                    (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha"))
                mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha"))
                mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite"))
                mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = 3000;
        }

        /// <summary>
        /// Caps smoothness so surfaces stay soft under point lights. Non-metals get half the input,
        /// capped at 0.38: 0.7 gives 0.35, 1.0 gives 0.38. Metals use 0.62, capped at 0.52.
        /// </summary>
        static float Matte(float smooth, float metal)
        {
            return metal > 0.5f
                ? Mathf.Min(smooth * 0.62f, 0.52f)
                : Mathf.Min(smooth * 0.5f, 0.38f);
        }

        /// <summary>
        /// Caps glass smoothness at 0.8: 0.95 gives 0.8, while 0.5 stays 0.5.
        /// </summary>
        static float GlassSmooth(float smooth)
        {
            return Mathf.Min(smooth, 0.8f);
        }

        /// <summary>
        /// Null-safe. It writes _Smoothness only when the stored value differs, then returns the
        /// same material so the call can wrap a Persist result.
        /// </summary>
        static Material Smooth(Material m, float smooth)
        {
            if (m && m.HasProperty("_Smoothness") &&
                !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth))
                m.SetFloat("_Smoothness", smooth);
            return m;
        }

        /// <summary>
        /// Metals above 0.5 are capped at 0.85 and non-metals are halved, so Matte then sees the
        /// adjusted value. For example, metal 0.02 becomes 0.01 and smoothness 0.7 becomes 0.35,
        /// while metal 1.0 becomes 0.85 and smoothness 0.9 gives 0.558, capped to 0.52. The factory
        /// runs only when Persist needs it. Polish then reapplies smoothness, metal and emission,
        /// so a material built earlier under the same key picks up the current values.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            metal = metal > 0.5f ? Mathf.Min(metal, 0.85f) : metal * 0.5f;
            smooth = Matte(smooth, metal);
            return Polish(Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;

                SetColor(m, c);
                // Both smoothness property names are written, so either shader naming gets the
                // value.
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);


                SetEmission(m, emission);
                return m;
            }),
                smooth, metal, emission);
        }

        /// <summary>
        /// Re-syncs a material to the requested smoothness, metal and emission, writing each one
        /// only when it differs from the stored value. A null material is returned unchanged.
        /// </summary>
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m)
                return m;
            if (m.HasProperty("_Smoothness") &&
                !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth))
                m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") &&
                !Mathf.Approximately(m.GetFloat("_Metallic"), metal))
                m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission)
                SetEmission(m, emission);
            return m;
        }

        /// <summary>
        /// Builds an alpha-blended, non-metal glass with back-face culling. Smoothness is capped by
        /// GlassSmooth, both inside the factory and again through Smooth afterwards, so a material
        /// Persist returns gets the current cap. Colour and emission are set only inside the
        /// factory.
        /// </summary>
        Material Glass(string key, Color c, float smooth, Color emission)
        {
            return Smooth(Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);


                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", GlassSmooth(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)CullMode.Back);
                SetEmission(m, emission);
                return m;
            }), GlassSmooth(smooth));
        }


        /// <summary>
        /// Unlit URP material, transparent by default. The texture goes under both _BaseMap and
        /// _MainTex where those exist, and SetColor runs last, after the blend setup.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex,
            bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent)
                    MakeTransparent(m, additive);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }

                SetColor(m, c);
                return m;
            });
        }

        /// <summary>
        /// Each helper puts Key(c) in the key, so each colour gets its own material. Halos are
        /// additive and use GlowTex, rings are alpha-blended with no texture, and ring glows are
        /// additive.
        /// </summary>
        Material Halo(Color c) { return Unlit("halo_" + Key(c), c, true, GlowTex); }
        Material RingMat(Color c) { return Unlit("ring_" + Key(c), c, false, null); }
        Material RingGlowMat(Color c) { return Unlit("ringglow_" + Key(c), c, true, null); }


        /// <summary>
        /// Sets per-renderer colour and emission through a MaterialPropertyBlock, so the shared
        /// material is not changed. The block is read back first, which keeps other overrides
        /// already on the renderer. The single _mpb is reused across calls, and colour is written
        /// under both colour ids.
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
        /// Same as Tint but leaves emission alone, as used for glow quads.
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
        #endregion

        #region Build kit

        /// <summary>
        /// The key joins the parent's instance id and the name, and _occ counts how many times this
        /// pair has been asked for. idx is the zero-based occurrence: the third "Label" request
        /// under one parent gets idx 2 and reuses the third kept child with that name. Children
        /// marked DontSave are skipped, since those come from keep=false calls. Reuse sets _fresh
        /// false and creation sets it true, so callers must read _fresh before their next Make
        /// call.
        /// </summary>
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            var key = parent.GetInstanceID() + "/" + objName;
            int idx; _occ.TryGetValue(key, out idx); _occ[key] = idx + 1;

            if (keep)
            {
                int seen = 0;
                foreach (Transform child in parent)
                {

                    if (child.name != objName) continue;
                    if ((child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (seen++ == idx)
                    {
                        _fresh = false;
                        return child.gameObject;
                    }
                }
            }

            // UI objects get a RectTransform and go on layer 5, Unity's built-in UI layer. Others
            // go on _layer.
            var go = ui
                ? new GameObject(objName, typeof(RectTransform))
                : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            // Objects made with keep false are flagged DontSave so they are not saved with the
            // scene. Only kept objects mark the scene as changed.
            if (!keep)

                go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            if (keep)
                _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component or adds one. Unity's bool test treats a destroyed
        /// component as missing.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {

            var c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        /// <summary>
        /// _fresh is copied before anything else runs. A reused object is returned untouched, so
        /// its scale, mesh and material stay as they are; only a new one is configured.
        /// </summary>
        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh,
            Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var r = Get<MeshRenderer>(go);
            if (!fresh)
                return r;
            go.transform.localScale = scale;
            f.sharedMesh = mesh;
            r.sharedMaterial = mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
            return r;
        }

        /// <summary>
        /// The material comes from a delegate, so Lit or any other factory runs only when the ball
        /// is newly created. Scale is the diameter: radius 0.3 gives a uniform scale of 0.6.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius,
            Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var r = Get<MeshRenderer>(go);
            if (!fresh) return r;
            go.transform.localScale = Vector3.one * (radius * 2f);
            f.sharedMesh = SphereMesh;
            r.sharedMaterial = mat();
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
            return r;
        }

        /// <summary>
        /// The halo alpha is c.a × 0.85 × glowStrength, clamped to 0–1. For example, alpha 0.75
        /// with strength 1 gives 0.6375, and that adjusted colour also picks the halo material. The
        /// transform is added to _billboards on every call, reused or not, so FaceCamera turns it.
        /// </summary>
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var r = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                f.sharedMesh = QuadMesh;
                r.sharedMaterial = Halo(new Color(c.r, c.g, c.b,
                    Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            _billboards.Add(go.transform);
            return go.transform;
        }


        /// <summary>
        /// Builds a root with Body and Glow children. The body always uses the shared "electron"
        /// material whatever c is. The actual colour goes on per renderer through ColorBall at full
        /// brightness, and the glow quad spans 6.5 radii.
        /// </summary>
        Ball3 Electron(Transform parent, string objName, float radius, Color c,
            bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            var body = Ball(root, "Body", radius,
                () => Lit("electron", Hex("4dabf7", 1f), 0.7f, 0.02f,
                    Hex("1c7ed6", 1f) * 0.9f), keep);
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = root, body = body, glow = glow,
                glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        /// <summary>
        /// The body colour lerps from black toward c by 0.25 + 0.75 × bright, so bright 0 still
        /// shows 25% of c. Emission and glow alpha both scale by 0.55 × bright × glowStrength. For
        /// example, bright 0.5 with strength 1 gives a 0.625 lerp, emission c × 0.275 and glow
        /// alpha 0.275.
        /// </summary>
        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)),
                c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b,
                Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        /// <summary>
        /// Settings are written only on creation, so a reused label keeps its text and colour until
        /// SetLabel changes them. The rect is 6 × size wide by 1.2 × size tall: size 2 gives 12 ×
        /// 2.4. Text passes through P.
        /// </summary>
        TextMeshPro Label(Transform parent, string text, Color c, float size,
            string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var t = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                t.outlineWidth = 0.22f;
                t.outlineColor = new Color32(8, 10, 28, 255);
                var r = t.GetComponent<MeshRenderer>();
                if (r)
                    r.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return t;
        }

        /// <summary>
        /// Null-safe update of an existing label's text, passed through P, and its colour.
        /// </summary>
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        /// <summary>
        /// fresh must be captured before the "Ring Glow" Node call, because that call overwrites
        /// _fresh. The glow child is found or created even when the ring itself is reused.
        /// </summary>
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c,
            bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var r2 = Get<MeshRenderer>(go);
            var glowGo = Node("Ring Glow", go.transform, keep);
            var gf = Get<MeshFilter>(glowGo);
            var gr = Get<MeshRenderer>(glowGo);
            if (!fresh)
                return go;
            // Mesh keys round the radius to thousandths and the thickness to ten-thousandths. For
            // example, r 1.25 and thick 0.02 give "1250_200", so rings with matching sizes share
            // their tube meshes.
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            f.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            r2.sharedMaterial = RingMat(c);
            r2.shadowCastingMode = ShadowCastingMode.Off;
            r2.receiveShadows = false;
            // The glow tube is 4.5 times thicker than the ring, and its alpha is 0.16 ×
            // glowStrength.
            gf.sharedMesh = Persist("mesh_tubeglow_" + key,
                () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = ShadowCastingMode.Off;
            gr.receiveShadows = false;
            return go;
        }

        /// <summary>
        /// Points are in local space, the line faces the view, and it starts with no positions. The
        /// width is not applied here: it is stored in _widths for UpdateWidths to scale.
        /// </summary>
        LineRenderer Line(Transform parent, string objName, Color c, float width,
            bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var l = Get<LineRenderer>(go);
            if (fresh)
            {
                l.useWorldSpace = false;
                l.sharedMaterial = LineMat;
                l.startColor = l.endColor = c;
                l.numCapVertices = 4;
                l.numCornerVertices = 3;
                l.alignment = LineAlignment.View;
                l.shadowCastingMode = ShadowCastingMode.Off;
                l.receiveShadows = false;
                l.positionCount = 0;
            }
            _widths.Add(new KeyValuePair<Component, float>(l, width));
            return l;
        }

        /// <summary>
        /// The game object is passed in, so freshness is judged by whether a TrailRenderer already
        /// exists rather than by _fresh. Alpha fades from 0.7 to 0 and width from full to 0 over
        /// 0.45 s.
        /// </summary>
        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            bool fresh = !go.GetComponent<TrailRenderer>();
            var t = Get<TrailRenderer>(go);
            if (fresh)
            {
                t.sharedMaterial = LineMat;
                t.time = 0.45f;
                t.minVertexDistance = 0.01f;
                t.widthCurve = new AnimationCurve(
                    new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var g = new Gradient();
                g.SetKeys(
                    new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                    new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                t.colorGradient = g;
                t.numCapVertices = 4;
                t.alignment = LineAlignment.View;
                t.shadowCastingMode = ShadowCastingMode.Off;
                t.receiveShadows = false;
            }
            // The trail emits only in play mode, so edit-mode builds leave no trail.
            t.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(t, width));
            return t;
        }

        /// <summary>
        /// Lights are always kept objects. Position is set only on creation, and its distance from
        /// the parent origin is stored for UpdateLights.
        /// </summary>
        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent, true);
            bool fresh = _fresh;
            var l = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                l.type = LightType.Point;
                l.color = c;
                l.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight
            {
                light = l,
                local = go.transform.localPosition.magnitude,
                strength = strength
            });
        }

        /// <summary>
        /// Each entry is tried as a TrailRenderer, then as a LineRenderer. Destroyed components
        /// fail Unity's bool test and are skipped, and the multiplier is the base width times
        /// scale.
        /// </summary>
        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                var tr = kv.Key as TrailRenderer;
                if (tr && tr)
                    tr.widthMultiplier = kv.Value * scale;
                else
                {
                    var lr = kv.Key as LineRenderer;
                    if (lr && lr)
                        lr.widthMultiplier = kv.Value * scale;
                }
            }
        }

        /// <summary>
        /// d is the stored distance times scale, floored at 0.01. Range is 3d and intensity is
        /// strength × lightIntensity × d². For example, distance 2 at scale 0.5 gives d 1, range 3
        /// and an intensity of strength × lightIntensity. At scale 1 the range is 6 and the
        /// intensity is four times that.
        /// </summary>
        void UpdateLights(float scale)
        {
            foreach (var s in _lights)
            {
                if (!s.light) continue;
                float d = Mathf.Max(0.01f, s.local * scale);
                s.light.range = d * 3f;
                s.light.intensity = s.strength * lightIntensity * d * d;
            }
        }

        /// <summary>
        /// The loop walks backwards so RemoveAt doesn't skip entries. Destroyed transforms are
        /// dropped; inactive ones are kept but not turned. Each billboard copies the camera's
        /// rotation, so it lies parallel to the view plane.
        /// </summary>
        void FaceCamera()
        {
            var cam = Cam;
            if (!cam)
                return;
            var rot = cam.transform.rotation;
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t)
                    _billboards.RemoveAt(i);
                else if (t.gameObject.activeInHierarchy)
                    t.rotation = rot;
            }
        }

        /// <summary>
        /// Scale and material are set when the backdrop is new or _upgrade is set. The dome mesh is
        /// reassigned on every call under a key made from both colours, so changing either colour
        /// selects another mesh. Queue 2990 draws it just before the transparent queue.
        /// </summary>
        void BuildBackdrop(Transform parent)
        {
            var go = Node("Backdrop", parent, true);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var r = Get<MeshRenderer>(go);
            if (fresh || _upgrade)
            {
                go.transform.localScale = Vector3.one * 260f;
                r.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(
                    LabShaders.Find("Sprites/Default"))
                {
                    name = "IsoBackdropGradient",
                    color = Color.white,
                    renderQueue = 2990
                });
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            var top = backgroundTop;
            var bottom = backgroundBottom;
            f.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom),
                () => GradientDome(top, bottom));
            if (go.activeSelf != showBackdrop)
                go.SetActive(showBackdrop);

            var so = Node("Stars", parent, true);
            bool freshS = _fresh;
            var sf = Get<MeshFilter>(so);
            var ss = Get<MeshRenderer>(so);
            if (freshS)
            {
                ss.sharedMaterial = Persist("mat_stars", () => new Material(
                    LabShaders.Find("Sprites/Default"))
                {
                    name = "IsoStars",
                    mainTexture = GlowTex
                });
                ss.shadowCastingMode = ShadowCastingMode.Off;
                ss.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call. Material setup happens only when the Stars
            // object is new.
            BuildStarMesh();
            sf.sharedMesh = _starMesh;
            if (so.activeSelf != showStars)
                so.SetActive(showStars);
        }

        /// <summary>
        /// The fixed seed 23 gives the same sky on every rebuild. 650 stars use 4 vertices and 6
        /// indices each, so 2600 vertices and 3900 indices. Drawing cos φ uniformly from −1 to 1
        /// spreads the stars evenly over the sphere, at distances of 70–120.
        /// </summary>
        void BuildStarMesh()
        {
            var rng = new System.Random(23);
            int count = 650;
            var verts = new Vector3[count * 4];
            var uvs = new Vector2[count * 4];
            var tris = new int[count * 6];
            _starCols = new Color32[count * 4];
            _starPhase = new float[count];
            _starSpeed = new float[count];
            _starBase = new float[count];

            for (int i = 0; i < count; i++)
            {
                float theta = (float)rng.NextDouble() * Mathf.PI * 2f;
                float cosPhi = 2f * (float)rng.NextDouble() - 1f;
                float phi = Mathf.Acos(cosPhi);
                float dist = 70f + (float)rng.NextDouble() * 50f;
                var center = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta),
                    Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * dist;

                // Each quad faces the origin. The helper axis switches from up to right when the
                // facing direction is nearly vertical, which keeps the cross product from
                // collapsing to zero.
                var face = -center.normalized;
                var tangent = Vector3.Cross(face,
                    Mathf.Abs(face.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var bitan = Vector3.Cross(face, tangent);
                // About 8% of stars get a half-size of 0.55–0.9. The rest get 0.18–0.4.
                float size = rng.NextDouble() < 0.08
                    ? 0.55f + (float)rng.NextDouble() * 0.35f
                    : 0.18f + (float)rng.NextDouble() * 0.22f;

                verts[i * 4 + 0] = center - tangent * size - bitan * size;
                verts[i * 4 + 1] = center - tangent * size + bitan * size;
                verts[i * 4 + 2] = center + tangent * size + bitan * size;
                verts[i * 4 + 3] = center + tangent * size - bitan * size;
                uvs[i * 4 + 0] = new Vector2(0, 0);
                uvs[i * 4 + 1] = new Vector2(0, 1);
                uvs[i * 4 + 2] = new Vector2(1, 1);
                uvs[i * 4 + 3] = new Vector2(1, 0);
                tris[i * 6 + 0] = i * 4; tris[i * 6 + 1] = i * 4 + 1; tris[i * 6 + 2] = i * 4 + 2;
                tris[i * 6 + 3] = i * 4; tris[i * 6 + 4] = i * 4 + 2; tris[i * 6 + 5] = i * 4 + 3;

                // Per-star twinkle values: phase 0–2π, speed 0.6–3.2, base brightness 0.35–1.0.
                // TwinkleStars(0) below writes the first colours.
                _starPhase[i] = (float)rng.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }

            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = verts;
            _starMesh.uv = uvs;
            _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            TwinkleStars(0f);
        }

        /// <summary>
        /// Does nothing until BuildStarMesh has run. Alpha is base × (0.25 + 0.75t²) ×
        /// starBrightness, where t is a 0–1 sine. For example, base 0.8, t 0.5 and brightness 1
        /// give 0.35, so alpha 89. Tints cycle by star index, and all four vertices of a quad share
        /// one colour.
        /// </summary>
        void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null)
                return;
            var tints = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {

                float t = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float b = _starBase[i] * (0.25f + 0.75f * t * t) * starBrightness;
                var tint = tints[i % tints.Length];
                var c32 = new Color32((byte)(tint.r * 255), (byte)(tint.g * 255),
                    (byte)(tint.b * 255), (byte)(Mathf.Clamp01(b) * 255));
                _starCols[i * 4] = _starCols[i * 4 + 1] =
                    _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c32;
            }
            _starMesh.colors32 = _starCols;
        }

        /// <summary>
        /// The grid has (lat+1) × (lon+1) vertices, with a duplicated seam column so U runs fully
        /// from 0 to 1. The radius is 0.5. With inside true, normals and winding are flipped so the
        /// faces are seen from within. For example, 96 × 64 gives 6305 vertices and 36864 indices.
        /// </summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            var v = new Vector3[(lat + 1) * (lon + 1)];
            var n = new Vector3[v.Length];
            var uv = new Vector2[v.Length];
            for (int y = 0; y <= lat; y++)
            {
                float v2 = (float)y / lat;
                float phi = v2 * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float u = (float)x / lon;
                    float th = u * Mathf.PI * 2f;
                    var p = new Vector3(Mathf.Sin(phi) * Mathf.Cos(th),
                        Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th));
                    int idx = y * (lon + 1) + x;
                    v[idx] = p * 0.5f;
                    n[idx] = inside ? -p : p;
                    uv[idx] = new Vector2(u, 1 - v2);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    if (inside)
                    {
                        tris.Add(a); tris.Add(b); tris.Add(a + 1);
                        tris.Add(b); tris.Add(b + 1); tris.Add(a + 1);
                    }
                    else
                    {
                        tris.Add(a); tris.Add(a + 1); tris.Add(b);
                        tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                    }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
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
                // y runs from −0.5 to 0.5, so t runs from 0.075 to 0.925 before the smootherstep
                // 6t⁵ − 15t⁴ + 10t³. For example, y 0 gives exactly mid, and y 0.5 gives about
                // 0.9965, so the top colour is nearly but not fully reached.
                float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                // mid is 55% of the way from bottom to top, brightened by 8%. The two lerps meet
                // there at t = 0.5.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = t < 0.5f
                    ? Color.Lerp(bottom, mid, t * 2f)
                    : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        /// <summary>
        /// A unit quad centred on the origin in the XY plane, with the same corner order and UVs as
        /// the star quads. Normals come from the winding.
        /// </summary>
        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] {
                new Vector3(-0.5f,-0.5f), new Vector3(-0.5f, 0.5f),
                new Vector3( 0.5f, 0.5f), new Vector3( 0.5f,-0.5f) };
            m.uv = new[] {
                new Vector2(0, 0), new Vector2(0, 1),
                new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
        #endregion
    }
}
