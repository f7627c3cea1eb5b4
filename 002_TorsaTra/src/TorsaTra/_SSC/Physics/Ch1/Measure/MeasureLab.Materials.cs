/*
 * Builds and reuses the lab's scene pieces: materials, meshes, balls, glows, labels, rings, lines,
 * trails, lights and a starry backdrop under given parents. Make finds the Nth same-named child of
 * a parent for the Nth request in a pass (counted in _occ) or creates one, and sets the shared
 * _fresh flag, which each builder reads right away to decide whether to apply first-time setup or
 * only fill gaps on an existing object. Builders register transforms in _billboards, widths in
 * _widths and lights in _lights. UpdateWidths, UpdateLights, FaceCamera and TwinkleStars then
 * apply scale, camera and time to those lists each update.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Switches a lit or unlit material to alpha blending; each shader property is written only
        /// if the shader has it, so one routine serves shaders with different property sets.
        /// additive swaps the destination factor from OneMinusSrcAlpha to One, so colours add onto
        /// what is behind. Depth writes are turned off and the render queue is set to 3000.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive = false)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", additive ? (float)UnityEngine.Rendering.BlendMode.One : (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", 1f);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = 3000;
        }

        /// <summary>
        /// Caps smoothness lower for non-metals than metals. Example: smooth 0.7 with metal 0.01
        /// gives min(0.35, 0.38) = 0.35; with metal 0.85 it gives min(0.434, 0.52) = 0.434.
        /// </summary>
        static float Matte(float smooth, float metal = 0f)
        {
            return metal > 0.5f ? Mathf.Min(smooth * 0.62f, 0.52f) : Mathf.Min(smooth * 0.5f, 0.38f);
        }

        static float GlassSmooth(float smooth)
        {
            return Mathf.Min(smooth, 0.8f);
        }

        /// <summary>
        /// Changes only materials contained in s_newAssets; any other material, or null, is
        /// returned unchanged. The write is skipped when the stored value already matches.
        /// </summary>
        static Material Smooth(Material m, float smooth)
        {
            if (m == null || !s_newAssets.Contains(m)) return m;
            if (!m.HasProperty("_Smoothness")) return m;
            if (Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) return m;
            m.SetFloat("_Smoothness", smooth);
            return m;
        }

        /// <summary>
        /// Metal above 0.5 is capped at 0.85, lower values are halved, and smoothness then goes
        /// through Matte. Example: Lit("electron", ..., 0.7, 0.02) ends with metal 0.01 and
        /// smoothness 0.35.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal = 0f, Color emission = default)
        {
            metal = metal > 0.5f ? Mathf.Min(metal, 0.85f) : metal * 0.5f;
            smooth = Matte(smooth, metal);
            // The factory writes both _Smoothness and _Glossiness so either shader family gets the
            // value.
            Material m = Persist("mat_" + key, () =>
            {
                Material mat = LitBase();
                mat.name = key;
                SetColor(mat, c);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
                if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smooth);
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", metal);
                SetEmission(mat, emission);
                return mat;
            });
            // Polish re-applies the final values to the material Persist returned, so a material
            // built earlier with different inputs is brought in line when it is in s_newAssets.
            return Polish(m, smooth, metal, emission);
        }

        /// <summary>
        /// Same s_newAssets guard as Smooth; each property is rewritten only when it differs, and
        /// emission only when the current emission colour is not equal to the requested one.
        /// </summary>
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (m == null || !s_newAssets.Contains(m)) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }

        /// <summary>
        /// Glass is transparent, non-metallic and back-face culled, with smoothness capped at 0.8
        /// by GlassSmooth; the same capped value is passed to Smooth so a returned material is
        /// brought back to it.
        /// </summary>
        Material Glass(string key, Color c, float smooth, Color emission = default)
        {
            return Smooth(Persist("mat_" + key, () =>
            {
                Material mat = LitBase();
                mat.name = key;
                MakeTransparent(mat, false);
                SetColor(mat, c);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", GlassSmooth(smooth));
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0f);
                if (mat.HasProperty("_Cull")) mat.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);
                SetEmission(mat, emission);
                return mat;
            }), GlassSmooth(smooth));
        }

        /// <summary>
        /// Sets the texture on both _BaseMap and _MainTex when present. With transparent false
        /// MakeTransparent is not called, so the material keeps the shader's default blending and
        /// queue.
        /// </summary>
        Material Unlit(string key, Color c, bool additive = false, Texture tex = null, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                Material mat = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(mat, additive);
                if (tex != null)
                {
                    if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
                    if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
                }
                SetColor(mat, c);
                return mat;
            });
        }

        /// <summary>
        /// Halo is additive and textured with GlowTex, RingMat is alpha blended, RingGlowMat is
        /// additive; each key includes Key(c) so different colours get separate keys.
        /// </summary>
        Material Halo(Color c) { return Unlit("halo_" + Key(c), c, true, GlowTex); }
        Material RingMat(Color c) { return Unlit("ring_" + Key(c), c, false, null); }
        Material RingGlowMat(Color c) { return Unlit("ringglow_" + Key(c), c, true, null); }

        /// <summary>
        /// Colours one renderer without touching its shared material. GetPropertyBlock first loads
        /// that renderer's own block into the shared _mpb, so values set on a previous renderer are
        /// not carried over; both colour ids are written for shaders that read either name.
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
        /// Same as Tint but leaves emission as it already was on the renderer's block.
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
        /// Each call bumps a counter in _occ keyed by parent instance id and name, so the Nth call
        /// for the same name in a pass returns the Nth matching child. Example: the third call for
        /// "Label" under one parent has skip 2 and passes over the first two matches. _fresh is set
        /// to false on reuse and true on creation; callers must read it before their next Make
        /// call.
        /// </summary>
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // While _bake is set every object is kept, whatever the caller asked.
            if (_bake) keep = true;
            string key = parent.GetInstanceID() + "/" + objName;
            int skip;
            _occ.TryGetValue(key, out skip);
            _occ[key] = skip + 1;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform t = parent.GetChild(i);
                if (t.name != objName) continue;
                // Children whose hideFlags share any bit with the mask 52 are never matched, so
                // they are not reused and a new object is made instead.
                if (((int)t.gameObject.hideFlags & 52) != 0) continue;
                if (skip-- > 0) continue;
                _fresh = false;
                return t.gameObject;
            }
            GameObject go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // UI objects go on layer 5 and get a RectTransform; others use _layer.
            go.layer = ui ? 5 : _layer;
            // Non-kept objects are marked DontSave; only kept objects set _sceneChanged.
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component of type T or adds one, so repeated builds do not stack
        /// duplicates.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        /// <summary>
        /// On a reused object only a missing mesh or material is filled in, leaving its scale and
        /// existing assignments alone; a fresh object gets the given scale, mesh, material and no
        /// shadows.
        /// </summary>
        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!fresh)
            {
                if (!mf.sharedMesh) mf.sharedMesh = mesh;
                if (!mr.sharedMaterial) mr.sharedMaterial = mat;
                return mr;
            }
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// The material is passed as a delegate so it is only built when the renderer actually
        /// needs one. The scale is the diameter: radius 0.1 gives a uniform scale of 0.2.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, System.Func<Material> mat, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!fresh)
            {
                if (!mf.sharedMesh) mf.sharedMesh = SphereMesh;
                if (!mr.sharedMaterial) mr.sharedMaterial = mat();
                return mr;
            }
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// Setup runs only for a fresh object, but the transform is added to _billboards on every
        /// call, so FaceCamera turns reused glows too. Halo alpha is c.a × 0.85 × glowStrength
        /// clamped to 0..1; with c.a 0.75 and glowStrength 1 that is about 0.64.
        /// </summary>
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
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

        /// <summary>
        /// Builds a root node with a lit Body ball and a Glow quad 6.5 times the radius, then tints
        /// both through ColorBall at full brightness.
        /// </summary>
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            Transform t = Node(objName, parent, keep).transform;
            MeshRenderer body = Ball(t, "Body", radius, () => Lit("electron", Hex("4dabf7", 1f), 0.7f, 0.02f, Hex("1c7ed6", 1f) * 0.9f), keep);
            Transform glow = Glow(t, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            Ball3 b = new Ball3 { root = t, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        /// <summary>
        /// bright mixes the body from black: bright 1 gives the full colour, bright 0 still gives a
        /// quarter of it. Emission is c × 0.55 × bright × glowStrength and the glow alpha is 0.55 ×
        /// bright × glowStrength clamped to 0..1. A null ball is ignored.
        /// </summary>
        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)),
                c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        /// <summary>
        /// A fresh label gets font, size, centred non-wrapping text, shaped text and the outline
        /// material. Example: size 2 gives a rect of 12 by 2.4.
        /// </summary>
        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            TextMeshPro t = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont != null) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                Outline(t);
                MeshRenderer tr = t.GetComponent<MeshRenderer>();
                if (tr) tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            else
            {
                // A reused label keeps its text; it only gets a missing font, and the outline is
                // reapplied when its material is null or its name contains "(Instance)".
                if (t.font == null && banglaFont != null) t.font = banglaFont;
                Material cur = t.fontSharedMaterial;
                if (cur == null || cur.name.Contains("(Instance)")) Outline(t);
            }
            _billboards.Add(go.transform);
            return t;
        }

        /// <summary>
        /// Takes a label out of _billboards and zeroes its local rotation, so it stays at its
        /// parent's orientation instead of facing the camera.
        /// </summary>
        TextMeshPro Flat(TextMeshPro t)
        {
            if (!t) return t;
            _billboards.Remove(t.transform);
            t.transform.localRotation = Quaternion.identity;
            return t;
        }

        /// <summary>
        /// Gives the label an outline material derived from the font's own material; the Persist
        /// key is per font name, so labels sharing a font get the same key. Width 0.22 with a
        /// near-black outline colour.
        /// </summary>
        void Outline(TextMeshPro t)
        {
            if (!t || t.font == null || t.font.material == null) return;
            TMP_FontAsset font = t.font;
            t.fontSharedMaterial = Persist("mat_tmp_outline_" + font.name, () =>
            {
                Material m = new Material(font.material) { name = font.name + " Outline" };
                m.EnableKeyword(ShaderUtilities.Keyword_Outline);
                m.SetFloat(ShaderUtilities.ID_OutlineWidth, 0.22f);
                m.SetColor(ShaderUtilities.ID_OutlineColor, new Color32(8, 10, 28, 255));
                return m;
            });
        }

        /// <summary>
        /// Puts back the font asset's default material, removing the outline.
        /// </summary>
        static void NoOutline(TextMeshPro t)
        {
            if (t && t.font != null && t.font.material != null) t.fontSharedMaterial = t.font.material;
        }

        /// <summary>
        /// True only when the last raw text stored for this object equals raw and the object's
        /// current text still equals the shaped string stored with it, so text changed elsewhere is
        /// reshaped.
        /// </summary>
        static bool SameText(TMP_Text t, string raw)
        {
            KeyValuePair<string, string> memo;
            return s_lastText.TryGetValue(t.GetInstanceID(), out memo) && memo.Key == raw && t.text == memo.Value;
        }

        /// <summary>
        /// Shapes raw text with P and stores the raw/shaped pair per instance id for SameText.
        /// </summary>
        static string Shaped(TMP_Text t, string raw)
        {
            string shaped = P(raw);
            s_lastText[t.GetInstanceID()] = new KeyValuePair<string, string>(raw, shaped);
            return shaped;
        }

        /// <summary>
        /// Colour is written only when different; the text is reshaped and assigned only when
        /// SameText says it has changed, sparing P on unchanged text.
        /// </summary>
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            if (t.color != c) t.color = c;
            if (SameText(t, text)) return;
            t.text = Shaped(t, text);
        }

        /// <summary>
        /// Turns the object 90 degrees about X and tolerates a null object.
        /// </summary>
        static GameObject FaceRing(GameObject g)
        {
            if (g) g.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            return g;
        }

        /// <summary>
        /// fresh is captured before the "Ring Glow" Node call, because that call overwrites _fresh.
        /// For a reused ring both children are still looked up (keeping the _occ counts aligned)
        /// but nothing is reassigned.
        /// </summary>
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            GameObject glow = Node("Ring Glow", go.transform, keep);
            MeshFilter gmf = Get<MeshFilter>(glow);
            MeshRenderer gmr = Get<MeshRenderer>(glow);
            if (!fresh) return go;
            // Mesh key rounds the radius to thousandths and thickness to ten-thousandths: r 1.25
            // and thick 0.02 give "1250_200", so close sizes share a key.
            string ky = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist("mesh_tube_" + ky, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // The glow tube is the same radius but 4.5 times thicker, with alpha 0.16 ×
            // glowStrength clamped to 0..1.
            gmf.sharedMesh = Persist("mesh_tubeglow_" + ky, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gmr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            gmr.receiveShadows = false;
            return go;
        }

        /// <summary>
        /// Positions start empty and are in local space; the requested width is recorded in _widths
        /// rather than set here, and UpdateWidths applies it with the current scale.
        /// </summary>
        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            LineRenderer lr = Get<LineRenderer>(go);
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

        /// <summary>
        /// This is not built through Make, so freshness is judged by whether the TrailRenderer
        /// already existed. The trail lasts 0.45 s, tapering in width from 1 to 0 and in alpha from
        /// 0.7 to 0.
        /// </summary>
        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            bool fresh = go.GetComponent<TrailRenderer>() == null;
            TrailRenderer t = Get<TrailRenderer>(go);
            if (fresh)
            {
                t.sharedMaterial = LineMat;
                t.time = 0.45f;
                t.minVertexDistance = 0.01f;
                t.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                Gradient g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                    new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                t.colorGradient = g;
                t.numCapVertices = 4;
                t.alignment = LineAlignment.View;
                t.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                t.receiveShadows = false;
            }
            // Emits only in play mode.
            t.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(t, width));
            return t;
        }

        /// <summary>
        /// The dome's material and scale are applied when it is new or when _upgrade is set; its
        /// mesh is reassigned on every call with a key built from both colours, so a colour change
        /// selects a different dome mesh.
        /// </summary>
        void BuildBackdrop(Transform parent)
        {
            GameObject dome = Node("Backdrop", parent);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(dome);
            MeshRenderer mr = Get<MeshRenderer>(dome);
            if (made || _upgrade)
            {
                dome.transform.localScale = Vector3.one * 260f;
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            Color bt = backgroundTop, bb = backgroundBottom;
            mf.sharedMesh = Persist("mesh_dome_" + Key(bt) + "_" + Key(bb), () => GradientDome(bt, bb));
            dome.SetActive(showBackdrop);

            GameObject stars = Node("Stars", parent);
            bool starsMade = _fresh;
            MeshFilter smf = Get<MeshFilter>(stars);
            MeshRenderer sm = Get<MeshRenderer>(stars);
            if (starsMade)
            {
                sm.sharedMaterial = Persist("mat_stars", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                sm.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                sm.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call, even when the Stars object already existed.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }

        /// <summary>
        /// The fixed seed 23 gives the same 650 stars on every rebuild. Each star is a four-vertex,
        /// two-triangle quad; the per-star phase, speed and base arrays drive TwinkleStars.
        /// </summary>
        void BuildStarMesh()
        {
            System.Random rnd = new System.Random(23);
            Vector3[] vert = new Vector3[650 * 4];
            Vector2[] uv = new Vector2[650 * 4];
            int[] tri = new int[650 * 6];
            _starCols = new Color32[650 * 4];
            _starPhase = new float[650];
            _starSpeed = new float[650];
            _starBase = new float[650];
            for (int i = 0; i < 650; i++)
            {
                float u = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // acos(2r − 1) spreads the polar angle so points are uniform over the sphere
                // rather than bunched at the poles; distance is 70 to 120.
                float vv = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                float dist = 70f + (float)rnd.NextDouble() * 50f;
                Vector3 center = new Vector3(Mathf.Sin(vv) * Mathf.Cos(u), Mathf.Cos(vv), Mathf.Sin(vv) * Mathf.Sin(u)) * dist;
                Vector3 nrm = -center.normalized;
                // The quad faces the origin; Vector3.right is used as the helper axis when the
                // normal is near vertical, where a cross with up would be near zero.
                Vector3 ax = Vector3.Cross(nrm, Mathf.Abs(nrm.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 ay = Vector3.Cross(nrm, ax);
                // About 8% of stars get a half-size of 0.55 to 0.9; the rest get 0.18 to 0.4.
                float hs = rnd.NextDouble() < 0.08 ? 0.55f + (float)rnd.NextDouble() * 0.35f : 0.18f + (float)rnd.NextDouble() * 0.22f;
                vert[i * 4 + 0] = center - ax * hs - ay * hs;
                vert[i * 4 + 1] = center - ax * hs + ay * hs;
                vert[i * 4 + 2] = center + ax * hs + ay * hs;
                vert[i * 4 + 3] = center + ax * hs - ay * hs;
                uv[i * 4 + 0] = new Vector2(0f, 0f);
                uv[i * 4 + 1] = new Vector2(0f, 1f);
                uv[i * 4 + 2] = new Vector2(1f, 1f);
                uv[i * 4 + 3] = new Vector2(1f, 0f);
                tri[i * 6 + 0] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2;
                tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = vert;
            _starMesh.uv = uv;
            _starMesh.triangles = tri;
            _starMesh.RecalculateBounds();
            // Time 0 fills the initial vertex colours.
            TwinkleStars(0f);
        }

        /// <summary>
        /// s runs 0..1 along a sine with each star's own speed and phase; brightness is base ×
        /// (0.25 + 0.75 s²) × starBrightness, so a star dims to a quarter of its base at s = 0.
        /// Tints cycle through entries 0 to 2 of StarTints by index, and all four vertices of a
        /// star get the same colour.
        /// </summary>
        void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null) return;
            Color[] tints = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                float s = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float bright = _starBase[i] * (0.25f + 0.75f * s * s) * starBrightness;
                Color t = tints[i % 3];
                Color32 col = new Color32((byte)(t.r * 255), (byte)(t.g * 255), (byte)(t.b * 255), (byte)(Mathf.Clamp01(bright) * 255));
                _starCols[i * 4 + 0] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = col;
            }
            _starMesh.colors32 = _starCols;
        }

        /// <summary>
        /// Position and colour are set only on creation, but a StageLight entry is added on every
        /// call using the current local distance from the parent origin.
        /// </summary>
        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            GameObject go = Node(objName, parent);
            bool fresh = _fresh;
            Light lt = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                lt.type = UnityEngine.LightType.Point;
                lt.color = c;
                lt.shadows = UnityEngine.LightShadows.None;
            }
            _lights.Add(new StageLight { light = lt, local = go.transform.localPosition.magnitude, strength = strength });
        }

        void UpdateWidths(float scale)
        {
            foreach (KeyValuePair<Component, float> pair in _widths)
            {
                TrailRenderer tr = pair.Key as TrailRenderer;
                if (tr && tr)
                {
                    tr.widthMultiplier = pair.Value * scale;
                    continue;
                }
                LineRenderer lr = pair.Key as LineRenderer;
                if (lr && lr) lr.widthMultiplier = pair.Value * scale;
            }
        }

        /// <summary>
        /// d is the light's distance scaled, at least 0.01; range is 3d and intensity grows with
        /// d². Example: local 2 and scale 0.5 give d 1, range 3 and intensity strength ×
        /// lightIntensity.
        /// </summary>
        void UpdateLights(float scale)
        {
            foreach (StageLight s in _lights)
            {
                if (!s.light) continue;
                float d = Mathf.Max(0.01f, s.local * scale);
                s.light.range = d * 3f;
                s.light.intensity = s.strength * lightIntensity * d * d;
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip the next entry; destroyed transforms are
        /// dropped, inactive ones are left as they are, and the rest take the camera's world
        /// rotation.
        /// </summary>
        void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            Quaternion q = cam.transform.rotation;
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (!t)
                {
                    _billboards.RemoveAt(i);
                    continue;
                }
                if (!t.gameObject.activeInHierarchy) continue;
                t.rotation = q;
            }
        }
    }
}
