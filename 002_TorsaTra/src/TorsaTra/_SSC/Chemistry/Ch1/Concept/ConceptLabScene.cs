/*
 * Builds the hazard-sign info page and runs a quiz in which each bottle in ConceptContent.Bottles
 * gets its sign picked, then flies onto a shelf; it also holds shared helpers for cached assets,
 * material tinting and object reuse. Quiz state lives in the _hz fields: HazardLoad prepares a
 * bottle, HazardPick judges a choice, HazardNext starts the flight timer, and UpdateHazard
 * animates each frame, loading the next bottle or resetting after the last. HazardUI refreshes
 * buttons and labels after every state change. Generated meshes, textures and materials go through
 * Persist, keyed in _assets. Make reuses same-named children by call order and reports through
 * _fresh whether the caller must do first-time setup.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab : MonoBehaviour
    {
        /// <summary>
        /// One row is made per entry of ConceptContent.Sign, and SignEn, SignMeaning and
        /// SignExample are read with the same index, so they must be at least as long as Sign. The
        /// finished page is stored in _panes under Part.
        /// </summary>
        private void BuildHazardInfo(Transform content)
        {
            var page = VBox(content, 12f, "Hazard Info");
            InfoHeader(page, "সাংকেতিক চিহ্ন", ConceptContent.PartTags[5], "বোতলের চিহ্ন দেখেই বিপদ চিনুন");

            var intro = InfoBlock(page, "Intro");
            InfoText(intro, "রাসায়নিক দ্রব্যের বোতলে লাল বর্ডারের হীরা আকৃতির <b>বিপদ চিহ্ন</b> থাকে। " +
                "চিহ্নটি দেখেই বোঝা যায় পদার্থটি বিস্ফোরক, দাহ্য, বিষাক্ত নাকি পরিবেশের জন্য ক্ষতিকর। " +
                "তাই যেকোনো রাসায়নিক ব্যবহারের আগে লেবেল পড়তে হয়।", 18f, CInk, "Body");

            // nine signs: picture + Bangla + English meaning + example
            var all = Block(page, "Sign Table", "৯টি বিপদ চিহ্ন");
            for (int i = 0; i < ConceptContent.Sign.Length; i++)
            {
                var row = HBox(all, 10f, TextAnchor.MiddleLeft, "Sign Row");
                var iconRect = UiRect("Icon", row, true);
                // _fresh is read straight after UiRect, so later builder calls that set it cannot
                // change which object this row treats as new.
                bool made0 = _fresh;
                var img = Get<Image>(iconRect.gameObject);
                if (made0)
                {
                    var le0 = Get<LayoutElement>(iconRect.gameObject);
                    le0.minHeight = le0.minWidth = le0.preferredHeight = le0.preferredWidth = 46f;
                    img.preserveAspect = true;
                    img.raycastTarget = false;
                }
                // The sprite is assigned outside the first-time block, so a reused icon still gets
                // the current image for its index.
                img.sprite = HazardSprite(i);
                var col = VBox(row, 2f, "Text Column");
                // Flex runs only for a newly made column, so a reused column keeps the settings it
                // already has.
                if (_fresh) Flex(col.gameObject, 1f);
                Txt(col,
                    "<b>" + ConceptContent.Sign[i] + "</b> " +
                    "<size=80%><color=#a7b4d6>" + ConceptContent.SignEn[i] + "</color></size>",
                    16f, CInk, FontStyles.Normal, TextAlignmentOptions.Left, "Title");
                Txt(col, ConceptContent.SignMeaning[i] + "। " +
                    "<color=#a7b4d6>যেমন: " + ConceptContent.SignExample[i] + "</color>",
                    14f, CStageInk, FontStyles.Normal, TextAlignmentOptions.Left, "Body");
            }

            ExampleCards(page, ConceptContent.HExamples);
            _panes[Part] = page.gameObject;
        }


        /// <summary>
        /// This runs after the last bottle lands: the score is zeroed, every shelf slot is cleared
        /// and hidden, and the quiz restarts at bottle 0.
        /// </summary>
        private void ResetHazard()
        {
            _hzScore = 0;
            foreach (var s in _hzShelf) { s.done = false; s.t.gameObject.SetActive(false); }
            HazardLoad(0);
        }

        private void HazardLoad(int i)
        {
            // Out-of-range indices snap to an end, so with 6 bottles a request for 7 loads index
            // 5. At least one bottle is required: with none, the clamp yields -1 and the lookup
            // below throws.
            _hzIndex = Mathf.Clamp(i, 0, ConceptContent.Bottles.Length - 1);
            _hzSolved = false;
            _hzWrong = 0;
            // _hzFly is -1 while no flight runs; from 0 upward it counts seconds of the flight to
            // the shelf.
            _hzFly = -1f;
            if (_hzBottle)
            {
                _hzBottle.gameObject.SetActive(true);
                // This rest position is repeated in UpdateHazard's hover and as the flight start,
                // so all three must change together.
                _hzBottle.localPosition = new Vector3(1.3f, -1.9f, -0.6f);
                _hzBottle.localScale = Vector3.one;
            }
            var b = ConceptContent.Bottles[_hzIndex];
            // The liquid takes the bottle's colour at alpha 0.62. Its emission is the full colour
            // scaled by 0.1, which also scales the alpha channel.
            if (_hzLiquid) Tint(_hzLiquid, Hex(b.color, 0.62f), Hex(b.color, 1f) * 0.1f);
            if (_hzSignR) _hzSignR.gameObject.SetActive(false);
            if (_hzSlotR) _hzSlotR.gameObject.SetActive(true);
            SetLabel(_hzName, b.formula, Hex("1b2a55"));
            Note(_hzMsg, "<b>" + b.name + "</b> (" + b.formula + ")-এর বোতলে কোন চিহ্ন বসবে?", 0);
            HazardUI();
        }

        private void HazardPick(int id)
        {
            // Picks are ignored once the bottle is solved or while it is flying to the shelf.
            if (_hzSolved || _hzFly >= 0f) return;
            Done("h_pick");
            var b = ConceptContent.Bottles[_hzIndex];
            // The id indexes both the Sign arrays and _hzButtons, so the button order must match
            // the sign order.
            if (id == b.sign)
            {
                _hzSolved = true;
                // The score counts only first-try successes: one wrong pick sets _hzWrong to 1,
                // and a later correct pick adds nothing.
                if (_hzWrong == 0) _hzScore++;
                if (_hzSignR)
                {
                    _hzSignR.gameObject.SetActive(true);
                    _hzSignR.sharedMaterial = HazardMat(id);
                }
                if (_hzSlotR) _hzSlotR.gameObject.SetActive(false);
                Note(_hzMsg, "<b>ঠিক!</b> " + b.name + " <b>" + ConceptContent.Sign[id] + "</b>: " +
                    ConceptContent.SignMeaning[id] + "।", 1);
                Burst(new Vector3(1.3f, 0f, -0.9f), CGood, 28, 2.4f, 0.25f, 0.8f);
                // On the last bottle, the flash reports first-try hits out of the bottle count.
                if (_hzIndex == ConceptContent.Bottles.Length - 1)
                {
                    ShowFlash("সব বোতলে চিহ্ন বসানো শেষ!",
                        "প্রথম চেষ্টায় ঠিক: " + ConceptContent.Bn(_hzScore) + "/" + ConceptContent.Bn(ConceptContent.Bottles.Length), 3.2f);
                    Celebrate(Vector3.zero);
                }
            }
            else
            {
                _hzWrong++;
                // This shake strength is drained by raw in UpdateHazard, so the jitter fades to
                // nothing over 0.5 units of raw time.
                _hzShake = 0.5f;
                Note(_hzMsg, "<b>হয়নি।</b> \"" + ConceptContent.Sign[id] + "\" মানে " + ConceptContent.SignMeaning[id] +
                    "। " + b.name + " কেমন পদার্থ ভেবে আবার চেষ্টা করুন।", 2);
            }
            HazardUI();
        }

        private void HazardNext()
        {
            // The flight can only start after a correct pick and not while one is running.
            if (!_hzSolved || _hzFly >= 0f) return;
            Done("h_next");
            // Setting 0 arms the flight; UpdateHazard advances it and loads the next bottle when
            // it ends.
            _hzFly = 0f;
            HazardUI();
        }

        private void HazardUI()
        {
            var b = ConceptContent.Bottles[_hzIndex];
            for (int i = 0; i < _hzButtons.Count; i++)
            {
                var c = _hzButtons[i];
                // Only the correct button is highlighted, and only after solving. Every button is
                // disabled from then until the next bottle loads.
                bool got = _hzSolved && i == b.sign;
                c.bg.color = got ? CRight : CPanelCard;
                c.button.interactable = !_hzSolved;
            }

            if (_hzNext != null)
            {
                _hzNext.button.gameObject.SetActive(_hzSolved);
                // On the last bottle the next button restarts instead, matching UpdateHazard's
                // reset after the final flight.
                SetPillText(_hzNext, _hzIndex < ConceptContent.Bottles.Length - 1 ? "তাকে রাখুন, পরের বোতল →" : "আবার শুরু");
            }

            SetLabel(_hzTitle, b.name + " · বোতল " + ConceptContent.Bn(_hzIndex + 1) + "/" + ConceptContent.Bn(ConceptContent.Bottles.Length), CLabel);
            // The shelved count equals _hzIndex because every earlier bottle has landed; at index
            // 2 it shows 2.
            ShowTip("তাকে সাজানো: <b>" + ConceptContent.Bn(_hzIndex) + "টি</b> বোতল · প্রথম চেষ্টায় ঠিক: <b>" +
                ConceptContent.Bn(_hzScore) + "</b>");
            UpdateBadge();
        }

        private void UpdateHazard(float dt, float raw)
        {
            // Oscillations use Time.time rather than dt, so hover, turn and slot pulse keep a
            // continuous phase.
            float now = Time.time;

            // Bottle: steady hover and slow turn; a wrong pick makes it shake
            // briefly while the shake fades out.
            if (_hzBottle && _hzFly < 0f)
            {
                // Jitter amplitude is 0.12 times the shake, so a fresh 0.5 shake swings about
                // ±0.06 and shrinks as it decays.
                float jx = _hzShake > 0f ? 0.12f * Mathf.Sin(now * 60f) * _hzShake : 0f;
                _hzBottle.localPosition = new Vector3(1.3f + jx, -1.9f + 0.05f * Mathf.Sin(now * 1.5f), -0.6f);
                _hzBottle.localRotation = Quaternion.Euler(0f, 12f * Mathf.Sin(now * 0.7f), 0f);
                // The shake decays by raw while the flight below advances by dt. The flight needs
                // dt above 0, so a zero dt holds it in place.
                if (_hzShake > 0f) _hzShake = Mathf.Max(0f, _hzShake - raw);
            }

            // a fresh empty slot breathes to show where the sign lands
            if (_hzSlotR && _hzSlotR.gameObject.activeSelf)
            {
                // The slot's alpha swings between 0.05 and 0.45 at 4 radians per second.
                TintColor(_hzSlotR, Hex("ffd43b", 0.25f + 0.2f * Mathf.Sin(now * 4f)));
            }

            // solved: the bottle drifts onto the shelf with its sign
            if (_hzFly >= 0f && dt > 0f)
            {
                _hzFly += dt;
                // Progress reaches 1 at 0.9 seconds and is eased at both ends; the scale shrinks
                // from 1 to 0.3 along the way.
                float u = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_hzFly / 0.9f));
                // _hzShelf needs at least one entry per bottle, since it is indexed by the bottle
                // index.
                var target = _hzShelf[_hzIndex].t.localPosition;
                if (_hzBottle)
                {
                    _hzBottle.localPosition = Vector3.Lerp(new Vector3(1.3f, -1.9f, -0.6f), target, u);
                    _hzBottle.localScale = Vector3.one * Mathf.Lerp(1f, 0.3f, u);
                }
                // The swap waits until 0.95 seconds, just after u reaches 1, so the bottle briefly
                // sits on its shelf spot first.
                if (_hzFly > 0.95f)
                {
                    _hzShelf[_hzIndex].done = true;
                    _hzShelf[_hzIndex].t.gameObject.SetActive(true);
                    // After the last bottle the quiz resets, and the return skips loading a bottle
                    // past the end.
                    if (_hzIndex >= ConceptContent.Bottles.Length - 1) { ResetHazard(); return; }
                    HazardLoad(_hzIndex + 1);
                }
            }
        }

        private string HazardBadge()
        {
            // The bottle number is shown 1-based, so index 0 of 6 reads as 1/6.
            return "বিপদ চিহ্ন · বোতল " + ConceptContent.Bn(_hzIndex + 1) + "/" + ConceptContent.Bn(ConceptContent.Bottles.Length);
        }

        private void HazardGuide()
        {
            // Hint ids include the bottle index, so each bottle gets its own pick hint and next
            // hint.
            if (!_hzSolved)
            {
                // point at the sign grid
                Hint("h_pick" + _hzIndex, null, _hzGrid);
                return;
            }
            Hint("h_next" + _hzIndex, new[] { _hzNext });
        }

        /// <summary>
        /// Null or destroyed objects come back untouched. Others are marked DontSave, which keeps
        /// them out of saved scenes, and are recorded in _owned.
        /// </summary>
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        private static Color Hex(string h, float a = 1f)
        {
            // The parse result is ignored. Any alpha in the string is replaced by a, so
            // Hex("ffd43b", 0.25f) yields alpha 0.25.
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            c.a = a;
            return c;
        }

        private static Color Fade(Color c, float a)
        {
            // The alpha is multiplied, not replaced: 0.8 faded by 0.5 gives 0.4.
            c.a *= a;
            return c;
        }

        private static string Key(Color c)
        {
            // The RGBA hex string keys cached materials by colour, so each distinct colour, alpha
            // included, builds its own material.
            return ColorUtility.ToHtmlStringRGBA(c);
        }

        private static string P(string s)
        {
            return Utilities.TextRenderSystem.MultiLangText.Process(s);
        }

        private T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            // The hit must have the right type and still exist under Unity's null check, so a
            // destroyed asset is rebuilt. The same key requested as another type is rebuilt and
            // overwritten.
            if (_assets.TryGetValue(key, out var found) && found is T hit && hit) return hit;
            var made = Own(make());
            _assets[key] = made;
            return made;
        }

        private Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border = 0f)
        {
            if (_assets.TryGetValue(key, out var found) && found is Sprite hit && hit) return hit;
            var tex = makeTex();
            // The sprite uses a centred pivot and 100 pixels per unit; border gives the same
            // nine-slice inset on all four sides.
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f),
                100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            sprite.name = key;
            // Both texture and sprite are owned, but only the sprite is cached under the key, so
            // the texture is made again only along with a new sprite.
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
        /// The profile starts and ends on the axis at x 0, so the lathe closes the bottom and top
        /// with flat discs.
        /// </summary>
        private Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder", new[]
        {
            new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f)
        }, 48));

        /// <summary>
        /// The profile runs out along the underside to the rim, then back in along the inner
        /// surface, giving the pan a thin wall.
        /// </summary>
        private Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0f, 0f), new Vector2(0.3f, 0.015f), new Vector2(0.44f, 0.09f), new Vector2(0.5f, 0.2f),
            new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f), new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f)
        }, 64));

        // spins a 2D profile (x = radius, y = height) around the Y axis
        private static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            // Each profile segment becomes a band of seg+1 vertex pairs, with the seam pair
            // repeated at angle 0 and 2π. A 4-point, 48-segment profile gives 3 × 49 × 2 = 294
            // vertices and no UVs.
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            for (int s = 0; s < prof.Length - 1; s++)
            {
                var p0 = prof[s];
                var p1 = prof[s + 1];
                var edge = p1 - p0;
                // The edge is turned a quarter turn to give a flat per-band normal. The cylinder
                // side from (0.5,-0.5) to (0.5,0.5) yields (1,0), facing outward, and its base
                // yields (0,-1), facing down.
                var n2 = new Vector2(edge.y, -edge.x).normalized;
                int start = verts.Count;
                for (int k = 0; k <= seg; k++)
                {
                    float ang = (float)k / seg * Mathf.PI * 2f;
                    float cos = Mathf.Cos(ang);
                    float sin = Mathf.Sin(ang);
                    verts.Add(new Vector3(p0.x * cos, p0.y, p0.x * sin));
                    verts.Add(new Vector3(p1.x * cos, p1.y, p1.x * sin));
                    var n = new Vector3(n2.x * cos, n2.y, n2.x * sin);
                    normals.Add(n);
                    normals.Add(n);
                }
                for (int k = 0; k < seg; k++)
                {
                    // Each quad joins pair k to pair k+1 with two triangles; a point on the axis
                    // collapses its ring to a single spot.
                    int a = start + k * 2;
                    int b = a + 2;
                    tris.Add(a);
                    tris.Add(a + 1);
                    tris.Add(b + 1);
                    tris.Add(a);
                    tris.Add(b + 1);
                    tris.Add(b);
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

        private static Material LitBase()
        {
            var shader = LabShaders.Find("Universal Render Pipeline/Lit");
            // If the URP Lit shader is not found, the built-in Standard shader is used instead.
            if (!shader) shader = LabShaders.Find("Standard");
            return new Material(shader);
        }

        private static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both colour properties are set where present, so one call works on URP and built-in
            // materials.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        private static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            // Turning off the global illumination flags keeps the emission from feeding baked
            // lighting.
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        private static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            // In URP terms, _Blend 2 is additive and 0 is alpha blending; _DstBlend matches with
            // One or OneMinusSrcAlpha.
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend"))
                mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // Queue 3000 starts the transparent range, drawing after opaque objects, and depth
            // writes are off.
            mat.renderQueue = 3000;
        }

        private Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The factory runs only for the first request under a key. Polish then reapplies
            // smoothness, metallic and emission on every call, so a later call with new values
            // changes the shared material for every renderer using it; colour is not reapplied.
            return Polish(Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            }), smooth, metal, emission);
        }

        private static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m) return m;
            // Values are written only when they differ from the current ones. _Glossiness is not
            // refreshed here.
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
            // Settings apply only on first build; later calls with the same key but other values
            // get the cached material unchanged.
            return Persist("mat_" + key, () =>
            {
                var m = LitBase();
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

        private Material Unlit(string key, Color c, bool additive, Texture tex = null, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex)
                {
                    // Both texture slots are filled so the texture shows on URP and built-in
                    // property names.
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                SetColor(m, c);
                return m;
            });
        }

        private Material Halo(Color c)
        {
            return Unlit("halo_" + Key(c), c, true, GlowTex);
        }

        private Material RingMat(Color c)
        {
            return Unlit("ring_" + Key(c), c, false, null);
        }

        private Material RingGlowMat(Color c)
        {
            return Unlit("ringglow_" + Key(c), c, true, null);
        }

        private void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            // A single property block is shared. Reading the renderer's block first keeps its
            // other overrides, and the shared material stays untouched.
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

        // reuses the n-th kept child of that name under the parent, else creates one;
        // _fresh tells the caller whether the object is new
        private GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The slot key is the parent's instance id plus the name. _occ counts calls per slot,
            // so three "Sign Row" calls under one parent map to the first, second and third
            // existing rows.
            string slot = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(slot, out int seen);
            _occ[slot] = seen + 1;
            if (keep)
            {
                int n = 0;
                foreach (Transform child in parent)
                {
                    // DontSave children, made with keep false, are never matched, so temporary
                    // objects are always made anew.
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (n++ == seen)
                    {
                        _fresh = false;
                        return child.gameObject;
                    }
                }
            }
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // UI objects go on layer 5, Unity's built-in UI layer; the rest use _layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only kept objects mark the scene changed.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        private static T Get<T>(GameObject go) where T : Component
        {
            var comp = go.GetComponent<T>();
            return comp ? comp : go.AddComponent<T>();
        }

        private GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        private MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool made = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A reused object is returned as is, so scale, mesh and material changes take effect
            // only on new objects.
            if (!made) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        private MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool made = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!made) return mr;
            // Scale is twice the radius, so a radius of 0.1 gives a scale of 0.2; the material
            // factory runs only for a new object.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        private Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool made = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (made)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // The halo alpha is 0.85 times the colour's alpha times glowStrength, clamped to
                // 1, and it keys a separate cached material.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // The transform is added to _billboards on every call, reused or new.
            _billboards.Add(go.transform);
            return go.transform;
        }

        private Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            var body = Ball(root, "Body", radius,
                () => Lit("electron", Hex("4dabf7"), 0.7f, 0.02f, Hex("1c7ed6") * 0.9f), keep);
            // The glow quad is 6.5 times the radius, so a 0.1 electron gets a 0.65 quad.
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var e = new Ball3
            {
                root = root,
                body = body,
                glow = glow,
                glowR = glow.GetComponent<MeshRenderer>(),
                size = radius
            };
            // Colour is applied on every call, reused or new, through property blocks rather than
            // the shared material.
            ColorBall(e, c, 1f);
            return e;
        }

        private void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // The body colour runs from black toward c by 0.25 + 0.75 × bright: 25% at 0 and full
            // at 1. Emission is c times 0.55 × bright × glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            // The glow alpha is 0.55 × bright × glowStrength, clamped to 1, so bright 0 hides the
            // halo.
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }
    }
}
