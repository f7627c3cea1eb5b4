/*
 * Runs the harm view of the radioactive lab and supplies the lab's shared asset, material and
 * scene-node helpers. Each frame UpdateHarm moves the helix and the source. While the run timer
 * `_hRun` counts down, it launches pooled rays at random base pairs at a rate scaled by Dose().
 * Each ray flies toward its rung and is either stopped near the shield or marks that rung hit
 * once. Persist caches meshes, textures, sprites and materials by string key and registers each
 * through Own as DontSave. Make adopts or creates scene nodes and reports through `_fresh` whether
 * the caller must initialise them, so callers read `_fresh` immediately after each Make.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    /// <summary>
    /// Radioactive Isotopes — harmful effects.
    ///
    /// Press the button and watch rays fly from the source to the DNA helix. Each ray
    /// that reaches a base-pair rung breaks it and colours it pink. Distance, time and a
    /// lead shield change the dose.
    ///
    /// The helix rotates slowly and the source pulses. The same part also holds the shared
    /// asset, material and scene-node helpers of the lab.
    /// </summary>
    public partial class RadioactiveLab : MonoBehaviour
    {
        #region Harmful effects

        /// <summary>
        /// Advances the harm scene by `dt`. When `dt` is zero, no sparks or rays spawn, the timer
        /// holds and rays stay in place, but a ray already within 0.15 of its rung still lands.
        /// </summary>
        private void UpdateHarm(float dt, float raw)
        {
            // 0.25 rad/s becomes about 14.3 degrees per second, because Rotate takes degrees.
            if (_dna) _dna.Rotate(0f, dt * 0.25f * Mathf.Rad2Deg, 0f, Space.Self);
            // The source scale oscillates between 0.94 and 1.06 at 5 rad/s.
            if (_src) _src.localScale = Vector3.one * (1f + 0.06f * Mathf.Sin(Time.time * 5f));
            // A per-frame chance of `dt * 6` gives about six sparks a second; at `dt` = 1/60 the
            // chance is 0.1.
            if (_src && dt > 0f && UnityEngine.Random.value < dt * 6f)
                Spawn(HarmOff + _src.localPosition, UnityEngine.Random.onUnitSphere * 0.6f,
                      Hex("ffe066"), 0.12f, 0.8f, 0.98f);
            // The y value is overwritten every frame, so the helix bobs within ±0.06 around y = 0
            // at x = DnaX.
            if (_dna) _dna.localPosition = new Vector3(DnaX, Mathf.Sin(Time.time * 0.6f) * 0.06f, 0f);
            if (_hRun > 0f && dt > 0f)
            {
                // The countdown pauses along with `dt`, so a paused run does not expire.
                _hRun -= dt;
                // The per-frame launch chance is `dt * Dose() * 42`. For example, if Dose()
                // returns 0.5 at 60 fps, the chance is 0.35, about 21 launch attempts a second.
                // Each attempt is still limited by free rays in the pool.
                float spawnRate = Dose() * 14f;
                if (UnityEngine.Random.value < dt * spawnRate * 3f) LaunchRay();

                // Runs on the single frame the timer crosses zero; after that the check at the top
                // of this block is false. `_pairs` needs at least 14 entries for the celebration
                // index.
                if (_hRun <= 0f)
                {
                    SetPillDisabled(_goPill, false);
                    ShowFlash("রশ্মি বন্ধ",
                        _hits == 0
                            ? "এবার কোনো ক্ষতি হয়নি।"
                            : "মোট " + RadioactiveContent.Bn(_hits) + "টি জায়গায় DNA ভেঙেছে বা বদলে গেছে।", 2.6f);
                    if (_hits == 0) Celebrate(PairLocal(_pairs[13]));
                }
            }

            // Rays are a fixed pool; inactive entries are skipped and reused by LaunchRay.
            foreach (HarmRay r in _rays)
            {
                if (!r.on) continue;
                BasePair bp = _pairs[r.target];
                Vector3 hit = PairLocal(bp);
                Vector3 cur = r.t.localPosition;
                Vector3 d2 = hit - cur;
                float dist = d2.magnitude;

                // Blocking was decided at launch. A blocked ray bursts once its x passes 0.2 short
                // of the shield. Without a shield transform, blocked rays fly on and can hit.
                if (r.blocked && _shield && cur.x > _shield.localPosition.x - 0.2f)
                {
                    Burst(HarmOff + cur, Hex("ffe066"), 12, 1.2f, 0.15f, 0.5f);
                    StopRay(r);
                    continue;
                }

                // A ray lands when it is within 0.15 of its rung; it is stopped whether or not the
                // rung is already broken.
                if (dist < 0.15f)
                {
                    StopRay(r);
                    Burst(HarmOff + hit, Hex("ff6b6b"), 24, 1.4f, 0.18f, 0.7f);
                    // Touching the same thread rung again is a miss, not more damage.
                    if (!bp.hit)
                    {
                        // Each rung counts once in `_hits`, so the total can never exceed
                        // `_pairs.Count`.
                        bp.hit = true;
                        _hits++;
                        // The two halves move 0.08 up and 0.08 down from their stored home
                        // positions, so repeated hits cannot push them further apart.
                        bp.h1.localPosition = bp.home1 + new Vector3(0f, 0.08f, 0f);
                        bp.h2.localPosition = bp.home2 + new Vector3(0f, -0.08f, 0f);
                        Tint(bp.r1, Hex("e64980"), Hex("e64980") * 0.9f);
                        SetText(_hitVal, RadioactiveContent.Bn(_hits) + "টি");
                        ShowTip("<b>আঘাত!</b> রশ্মি DNA-র একটি ধাপ ভেঙে দিল, ক্ষারের রং বদলে গেল (গোলাপি)। এটিই <b>জিনগত পরিবর্তন</b>। এমন পরিবর্তন জমে ক্যান্সার হতে পারে। মোট ক্ষতি: " +
                                RadioactiveContent.Bn(_hits) + "টি।");
                    }
                }
                else
                {
                    // Moves 7 units per second along the unit direction. At 60 fps the step is
                    // about 0.117, under the 0.15 landing radius.
                    r.t.localPosition = cur + d2 / dist * (dt * 7f);
                    if (dt > 0f) Spawn(HarmOff + r.t.localPosition, Vector3.zero, Hex("ffe066"), 0.12f, 0.25f, 0.96f);
                }
            }
        }

        /// <summary>
        /// Activates the first idle ray in the pool. When every ray is busy, the launch is simply
        /// dropped.
        /// </summary>
        private void LaunchRay()
        {
            foreach (HarmRay r in _rays)
            {
                if (r.on) continue;
                r.on = true;
                // Integer Random.Range excludes the upper bound, so any index in `_pairs` can be
                // chosen.
                r.target = UnityEngine.Random.Range(0, _pairs.Count);
                // Only a fraction (0.9) of rays are blocked, even with the shield on.
                r.blocked = _hSh && UnityEngine.Random.value < 0.9f;
                r.t.localPosition = _src ? _src.localPosition : Vector3.zero;
                r.t.gameObject.SetActive(true);
                return;
            }
        }

        /// <summary>
        /// Only deactivates the ray; its transform stays in the pool for LaunchRay.
        /// </summary>
        private static void StopRay(HarmRay r)
        {
            r.on = false;
            if (r.t) r.t.gameObject.SetActive(false);
        }

        /// <summary>
        /// Badge text made of the dose as a percentage, plus a suffix when the shield is on.
        /// </summary>
        private string HarmBadge()
        {
            string shield = _hSh ? " · সীসার আড়াল" : "";
            return "রশ্মির মাত্রা " + BnPct(Dose()) + shield;
        }

        /// <summary>
        /// Builds the harm control panel and registers its root as control pane 4.
        /// </summary>
        private void BuildHarmControls(Transform content)
        {
            RectTransform list = VBox(content, 10f, "Harm Panel");
            Section(list, "রশ্মি চালান");

            RectTransform actions = HBox(list, 8f, TextAnchor.MiddleLeft, "Actions");
            // Kept in `_goPill` so UpdateHarm can re-enable it when the run ends.
            _goPill = MakePill(actions, "৫ সেকেন্ড রশ্মি চালান", 0, HarmGo, 17f);
            SetPillOn(_goPill, true);
            MakePill(actions, "নতুন DNA", 1, NewDna, 17f);

            RectTransform rowCard = InfoCard(list);
            _hitVal = InfoRow(rowCard, Hex("e64980"), "DNA-তে ক্ষতির জায়গা", "০টি", Hex("ff8fab"));

            RectTransform levers = InfoCard(list, "নিরাপদ থাকার তিন উপায়: চেষ্টা করে দেখুন");
            _hdVal = SliderRow(levers, "উৎস থেকে দূরত্ব", out _hdSlider, 2f, 10f, CBeta, v => HarmUI());
            _htVal = SliderRow(levers, "কাছে থাকার সময়", out _htSlider, 1f, 10f, Hex("ffa94d"), v => HarmUI());
            // SetValueWithoutNotify sets the starting distance of 2 and time of 10 without firing
            // HarmUI during construction. Both values are the ends of their slider ranges.
            if (_hdSlider) _hdSlider.SetValueWithoutNotify(2f);
            if (_htSlider) _htSlider.SetValueWithoutNotify(10f);
            _shSw = Switch(levers, "সীসার আড়াল দিন", ToggleShield);
            _doseMeter = MakeMeter(levers, "রশ্মির মাত্রা", CBad);
            NoteCard(levers, out _hMsg);
            Pause(list);
            _ctrlRoots[4] = list.gameObject;
        }

        /// <summary>
        /// Builds the harm info pane: an intro, the warning-sign row and example cards. It
        /// registers the pane as `_panes[4]`.
        /// </summary>
        private void BuildHarmInfo(Transform content)
        {
            RectTransform list = VBox(content, 12f, "Harm Info");
            InfoHeader(list, "তেজস্ক্রিয় আইসোটোপের ক্ষতিকর প্রভাব", "সাবধানতা", "রশ্মি যখন DNA-তে আঘাত করে");

            RectTransform intro = InfoBlock(list, "Intro");
            InfoText(intro, "আলফা, বিটা ও গামা রশ্মি কোষের <b>জিনগত পরিবর্তন</b> ঘটাতে পারে, যার ফলে ক্যান্সারের মতো রোগ হতে পারে। 3D-তে দেখুন, রশ্মি DNA-র সিঁড়ির ধাপে আঘাত করলে কী হয়।",
                17f, CInk, "Body");

            RectTransform warn = InfoBlock(list, "Warning Sign");
            RectTransform row = HBox(warn, 12f, TextAnchor.UpperLeft, "Row");
            RectTransform icon = UiRect("Icon", row, true);
            // `_fresh` is captured right away because later node calls overwrite it. An adopted
            // icon keeps its existing layout and sprite.
            bool iconFresh = _fresh;
            Image iconImage = Get<Image>(icon.gameObject);
            if (iconFresh)
            {
                LayoutElement le = Get<LayoutElement>(icon.gameObject);
                le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 64f;
                le.flexibleWidth = 0f;
                iconImage.sprite = IconSprite(27);
                iconImage.preserveAspect = true;
                iconImage.raycastTarget = false;
            }
            RectTransform wt = VBox(row, 4f, "Text Column");
            if (_fresh) Flex(wt.gameObject, 1f);
            Txt(wt, "এই চিহ্ন চিনে রাখুন", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            InfoText(wt, "হাসপাতাল বা কারখানায় এই হলুদ-কালো চিহ্ন দেখলে বুঝবেন সেখানে তেজস্ক্রিয় পদার্থ আছে। অনুমতি ছাড়া কাছে যাবেন না।",
                16f, CMuted, "Body");

            ExampleCards(list, RadioactiveContent.HarmHistory);
            _panes[4] = list.gameObject;
        }

        #endregion

        #region Assets

        // Everything this lab creates is kept out of saved scenes and assets.
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            // A null or destroyed object is returned untouched and never tracked.
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        private static Color Hex(string h, float a = 1f)
        {
            // The alpha parsed from `h` is always replaced by `a`.
            ColorUtility.TryParseHtmlString("#" + h, out Color c);
            c.a = a;
            return c;
        }

        private static Color Fade(Color c, float a)
        {
            // Multiplies rather than sets alpha: 0.8 faded by 0.5 gives 0.4.
            c.a *= a;
            return c;
        }

        /// <summary>
        /// The RGBA hex includes alpha, so colours that differ only in alpha get separate cached
        /// materials.
        /// </summary>
        private static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);

        private static string P(string s) => MultiLangText.Process(s);

        private T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            // A cached entry is reused only if it has the requested type and has not been
            // destroyed. Otherwise a new object is made and overwrites the key.
            if (_assets.TryGetValue(key, out UnityEngine.Object existing) && existing is T cached && cached)
                return cached;
            T made = Own(make());
            _assets[key] = made;
            return made;
        }

        private Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out UnityEngine.Object existing) && existing is Sprite cached && cached)
                return cached;
            Texture2D tex = makeTex();
            // Centre pivot, 100 pixels per unit and an equal nine-slice border on all four sides.
            // The texture is owned but cached only through its sprite.
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f, 0u,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            sprite.name = key;
            Own(tex);
            _assets[key] = Own(sprite);
            return sprite;
        }

        private Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        private Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        private Mesh QuadMesh => Persist<Mesh>("mesh_quad", BuildQuad);
        private Mesh ConeMesh => Persist<Mesh>("mesh_cone", BuildCone);
        private Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));

        /// <summary>
        /// The profile runs from the bottom centre out, up the side and back to the top centre. The
        /// result is a capped cylinder one unit tall and one unit wide.
        /// </summary>
        private Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder", new[]
        {
            new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f)
        }, 48));

        /// <summary>
        /// The profile runs outward along the base to the rim, then back inward just above it to
        /// the axis, forming a thin shallow dish.
        /// </summary>
        private Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0f, 0f), new Vector2(0.3f, 0.015f), new Vector2(0.44f, 0.09f), new Vector2(0.5f, 0.2f),
            new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f), new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f)
        }, 64));

        // Spins a 2D profile (x = radius, y = height) around the Y axis.
        private static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            // Each profile segment gets its own vertices, so normals are flat per segment and not
            // smoothed across profile corners. No UVs are written.
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            for (int s = 0; s < prof.Length - 1; s++)
            {
                Vector2 p0 = prof[s];
                Vector2 p1 = prof[s + 1];
                Vector2 edge = p1 - p0;
                // Rotating the edge clockwise gives the normal. A bottom edge (0.5, 0) yields (0,
                // -1), facing down, and a side edge (0, 1) yields (1, 0), facing out.
                Vector2 n2 = new Vector2(edge.y, -edge.x).normalized;
                int start = verts.Count;
                // `seg + 1` columns duplicate the seam: k = seg lands on the same positions as k =
                // 0. For the cylinder with seg = 48, that gives 3 × 49 × 2 = 294 vertices.
                for (int k = 0; k <= seg; k++)
                {
                    float ang = (float)k / seg * Mathf.PI * 2f;
                    float cos = Mathf.Cos(ang);
                    float sin = Mathf.Sin(ang);
                    verts.Add(new Vector3(p0.x * cos, p0.y, p0.x * sin));
                    verts.Add(new Vector3(p1.x * cos, p1.y, p1.x * sin));
                    Vector3 n = new Vector3(n2.x * cos, n2.y, n2.x * sin);
                    normals.Add(n);
                    normals.Add(n);
                }
                for (int k = 0; k < seg; k++)
                {
                    // Vertices are stored in column pairs (p0, p1), so the next column starts two
                    // indices later.
                    int a = start + k * 2;
                    int b = a + 2;
                    tris.Add(a); tris.Add(a + 1); tris.Add(b + 1);
                    tris.Add(a); tris.Add(b + 1); tris.Add(b);
                }
            }
            var mesh = new Mesh { name = meshName };
            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        private Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));

        private Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        #endregion

        #region Materials

        private static Material LitBase()
        {
            // Falls back to the built-in Standard shader when the URP Lit shader cannot be found.
            Shader shader = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!shader) shader = LabShaders.Find("Standard");
            return new Material(shader);
        }

        private static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Writes both colour IDs so the same call works on URP and built-in shaders.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        private static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            // Disabling GI flags keeps the emission on the surface only, with no baked or realtime
            // bounce.
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        private static void MakeTransparent(Material mat, bool additive = false)
        {
            // On URP, `_Surface` 1 means transparent and `_Blend` 2 means additive. DstBlend One
            // adds light instead of blending over what is behind.
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend"))
                mat.SetFloat("_DstBlend", additive ? (float)BlendMode.One : (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // 3000 is the transparent render queue, so these materials draw after opaque geometry.
            // ZWrite is off so overlapping glass does not hide itself.
            mat.renderQueue = 3000;
        }

        private Material Lit(string key, Color c, float smooth, float metal = 0f, Color emission = default)
        {
            // The colour is applied only when the material is first created. A later call with the
            // same key keeps the first colour, but Polish updates the shared material's
            // smoothness, metallic and emission for every user.
            Material mat = Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            });
            return Polish(mat, smooth, metal, emission);
        }

        // Brings a cached material back in line with the requested surface values.
        private static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            // The Approximately and equality checks skip writes when the cached values already
            // match.
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth))
                m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal))
                m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission)
                SetEmission(m, emission);
            return m;
        }

        private Material Glass(string key, Color c, float smooth, Color emission)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                // Cull 2 is back-face culling, so only the outer faces of the glass render.
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 2f);
                SetEmission(m, emission);
                return m;
            });
        }

        private Material Unlit(string key, Color c, bool additive = false, Texture tex = null, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                // Always uses the URP Unlit shader. The texture is written under both the URP and
                // legacy property names.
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
        }

        /// <summary>
        /// Halo and ring-glow materials are additive; the ring material is alpha-blended. Each
        /// distinct colour gets its own cached material.
        /// </summary>
        private Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex);
        private Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null);
        private Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, true, null);

        private void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            // One property block is shared. Reading it first keeps any other overrides on the
            // renderer, and the renderer is recoloured without creating a material instance.
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        private void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        #endregion

        #region Scene nodes

        // Adopts an existing child by name and occurrence, or creates a new one.
        // Sets _fresh when the node was just created.
        private GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // Occurrences are counted per parent and name. The nth call for "Label" under a parent
            // adopts the nth existing "Label" child. A third call when only two exist creates a
            // new one. Non-kept calls also consume an occurrence.
            string occKey = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(occKey, out int seen);
            _occ[occKey] = seen + 1;

            if (keep)
            {
                int match = 0;
                foreach (Transform child in parent)
                {
                    // DontSave children are temporary nodes and are never adopted.
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (match++ == seen)
                    {
                        _fresh = false;
                        return child.gameObject;
                    }
                }
            }

            GameObject go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // UI nodes go on layer 5, Unity's built-in UI layer; other nodes use `_layer`.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only kept, newly created nodes flag the scene as changed; temporary nodes do not.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        private static T Get<T>(GameObject go) where T : Component
        {
            // Adds the component only when the object lacks one.
            T comp = go.GetComponent<T>();
            return comp ? comp : go.AddComponent<T>();
        }

        private GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        private MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            // Adopted nodes keep their existing scale, mesh and material, so edits made in the
            // scene survive.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// The material is passed as a factory so it is built only for a fresh node. Scale is 2 ×
        /// radius.
        /// </summary>
        private MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        private Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Alpha is 0.85 × alpha × glowStrength, clamped to 0–1. The material is cached by
                // that final colour.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Registered for billboarding on every call, whether the node is fresh or adopted.
            _billboards.Add(go.transform);
            return go.transform;
        }

        private Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            Transform root = Node(objName, parent, keep).transform;
            MeshRenderer body = Ball(root, "Body", radius,
                () => Lit("electron", Hex("4dabf7"), 0.7f, 0.02f, Hex("1c7ed6") * 0.9f), keep);
            Transform glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var ball = new Ball3
            {
                root = root,
                body = body,
                glow = glow,
                glowR = glow.GetComponent<MeshRenderer>(),
                size = radius
            };
            ColorBall(ball, c, 1f);
            return ball;
        }

        private void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // The body colour is lerped from black by 0.25 + 0.75 × bright, clamped, so bright 0.4
            // gives 55% of `c` and bright 0 still shows 25%. Emission and glow alpha scale with
            // 0.55 × bright × glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        private TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            TextMeshPro tmp = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) tmp.font = banglaFont;
                tmp.fontSize = size;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.color = c;
                // The rect is six font sizes wide and 1.2 tall. Wrapping is off and overflow is
                // allowed, so longer text still shows.
                tmp.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tmp.text = P(text);
                MeshRenderer mr = tmp.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return tmp;
        }

        /// <summary>
        /// Updates an existing label, including an adopted one whose text Label left untouched.
        /// </summary>
        private static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        #endregion
    }
}
