/*
 * Builds the hydrocarbon part of the lab and the shared helpers the scene is made from. The series
 * index `_hcS` and carbon count `_hcCount` drive a text readout, 3D labels and a badge, and
 * `_hcSeen` records which series/count pairs have been viewed. Meshes, textures and materials are
 * made once per string key through `Persist`, which caches them in `_assets` and marks them
 * DontSave via `Own`. Scene objects come from `Make`, which reuses an existing child with the same
 * name and occurrence index when `keep` is set. `Make` sets `_fresh` so the builders configure
 * only newly created objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab : MonoBehaviour
    {
        /// <summary>
        /// Stacks the header, intro text, series table, point cards and example cards in one
        /// vertical box, then registers the box as the pane for `Part`.
        /// </summary>
        void BuildHydrocarbonInfo(Transform content)
        {
            RectTransform body = VBox(content, 12f, "Hydrocarbon Info");
            InfoHeader(body, "সমগোত্রীয় শ্রেণি", FossilContent.PartTags[2], "শুধু কার্বন আর হাইড্রোজেন");
            RectTransform intro = InfoBlock(body, "Intro");
            InfoText(intro, "শুধু কার্বন ও হাইড্রোজেন দিয়ে গঠিত যৌগকে <b>হাইড্রোকার্বন</b> বলে। একই কার্যকরী মূলকের যৌগগুলোর ধর্মে গভীর মিল থাকে এবং তাদের একটি <b>সাধারণ সংকেত</b> দিয়ে লেখা যায়; এদের বলে <b>সমগোত্রীয় শ্রেণি</b>। পরপর দুটি সদস্যের পার্থক্য একটি CH<sub>2</sub>।",
                18f, CInk, "Body");
            Table(body, "Series Table", "টেবিল ১১.০১: সমগোত্রীয় শ্রেণি", FossilContent.HHead, FossilContent.HRows, 1.1f);
            PointCards(body, FossilContent.HPoints);
            ExampleCards(body, FossilContent.HExamples);
            _panes[Part] = body.gameObject;
        }

        /// <summary>
        /// Puts the model back to the first series and one carbon. Clearing `_hcSeen` lets the
        /// six-combination celebration fire again. The model is rebuilt before `HydrocarbonUI` so
        /// the readout describes the rebuilt state.
        /// </summary>
        void ResetHydrocarbon()
        {
            AskReset(_hcAsk);
            _hcS = 0;
            _hcCount = 1;
            _hcSeen.Clear();
            HcBuild();
            HydrocarbonUI();
        }

        void HcSetN(int n)
        {
            // Records the guide step that `HydrocarbonGuide` tests, so the count stepper is no
            // longer hinted.
            Done("h_n");
            // Keeps the count within `HcMin` to 6, the same bounds that disable the stepper
            // buttons. For example, 9 becomes 6.
            _hcCount = Mathf.Clamp(n, HcMin, 6);
            HcBuild();
            HydrocarbonUI();
        }

        void HydrocarbonUI()
        {
            // Lights only the pill of the current series among the three series pills.
            if (_hcSeries != null)
                for (int k = 0; k < 3; k++)
                    SetPillOn(_hcSeries[k], k == _hcS);
            if (_hcN != null)
            {
                SetText(_hcN.value, FossilContent.Bn(_hcCount));
                SetPillDisabled(_hcN.minus, _hcCount <= HcMin);
                SetPillDisabled(_hcN.plus, _hcCount >= 6);
            }
            // The name tables are indexed by series and then by count minus one, so `_hcCount`
            // must stay at least 1 and within the table length.
            string name = FossilContent.HNames[_hcS][_hcCount - 1];
            // Omits the carbon subscript for a single carbon. A count of 1 gives "CH" followed by
            // `HcH`, and a count of 3 gives "C3H" followed by `HcH`.
            string mol = "C" + (_hcCount > 1 ? _hcCount.ToString() : "") + "H" + HcH;
            // Only the text of the rule is chosen here: series 0 shows 2n + 2, series 1 shows 2n,
            // and any other series shows 2n - 2.
            string ruleN = _hcS == 0 ? "2n + 2" : _hcS == 1 ? "2n" : "2n - 2";
            SetText(_hcRead,
                "সাধারণ সংকেত: <b>" + FossilContent.HRule[_hcS] + "</b>" +
                "<br>n = " + FossilContent.Bn(_hcCount) + " হলে H = " + ruleN + " = <b>" + FossilContent.Bn(HcH) + "</b>" +
                "<br>আণবিক সংকেত: <b>" + FossilContent.F(mol) + "</b>" +
                "<br>গঠন সংকেত: " + Condensed() +
                "<br>বন্ধন: " + FossilContent.HBond[_hcS]);
            // Counts up to 4 are labelled gas, and 5 and 6 are labelled liquid.
            string state = _hcCount <= 4 ? "গ্যাস" : "তরল";
            SetLabel(_hcTitle, name + " (" + FossilContent.HEnglish[_hcS][_hcCount - 1] + ")", CLabel);
            SetLabel(_hcFormula, FossilContent.F(mol), Hex("ffe066"));
            SetLabel(_hcState, "সাধারণ তাপমাত্রায়: " + state, CMuted);
            // The key pairs series and count, such as "1:4". `Add` is true only for a new key, and
            // the count equals 6 only on the step that reaches the sixth distinct pair. The flash
            // therefore fires once per reset, and only in play mode.
            string key = _hcS + ":" + _hcCount;
            if (_hcSeen.Add(key) && _hcSeen.Count == 6 && Application.isPlaying)
            {
                ShowFlash("দারুণ!", "ছয়টি হাইড্রোকার্বন গড়া হলো", 2f);
                Celebrate(Vector3.zero);
            }
            // Series 0 gets the saturated note, and every other series gets the unsaturated note.
            Note(_hcMsg, _hcS == 0
                ? "অ্যালকেনে প্রতিটি কার্বনের চারটি বন্ধনই একক; তাই এটি <b>সম্পৃক্ত</b>।"
                : "দ্বিবন্ধন বা ত্রিবন্ধন থাকায় এটি <b>অসম্পৃক্ত</b>; প্রতি অতিরিক্ত বন্ধনে দুটি H কম।");
            ShowTip("প্রতিটি কার্বনের মোট চারটি বন্ধন। একটি CH<sub>2</sub> বাড়লে পরের সদস্য পাওয়া যায়।");
            UpdateBadge();
        }

        void UpdateHydrocarbon(float dt, float raw)
        {
            // The rotation comes from waves of `Time.time`, not from `dt`. Nothing happens while
            // no molecule transform exists.
            float t = Time.time;
            if (!_hcMol) return;
            _hcSpin += dt * 18f;
            _hcMol.localRotation = Quaternion.Euler(Wave(t, 0.6f, 10f, 0f), Wave(t, 0.4f, 25f, 0f), 0f);
        }

        string HydrocarbonBadge()
        {
            // Builds the formula the same way as `HydrocarbonUI`, so the badge and the readout
            // agree only while both stay in step.
            string mol = "C" + (_hcCount > 1 ? _hcCount.ToString() : "") + "H" + HcH;
            return FossilContent.HNames[_hcS][_hcCount - 1] + " · " + FossilContent.F(mol);
        }

        void HydrocarbonGuide()
        {
            // Hints steps in a fixed order: the count stepper first, then the series pills, then
            // any pending question. It stops at the first step not yet done.
            if (!_gDone.Contains("h_n")) { Hint("h_n", null, RowOf(_hcN)); return; }
            if (!_gDone.Contains("h_series")) { Hint("h_series", null, FlowOf(_hcSeries)); return; }
            if (!AskGuide(_hcAsk)) Hint("none", null);
        }

        /// <summary>
        /// A null or destroyed object is returned untouched and is not recorded. Every other object
        /// is marked DontSave and added to `_owned`.
        /// </summary>
        T Own<T>(T obj) where T : UnityEngine.Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        static Color Hex(string h, float a = 1f)
        {
            // The alpha argument replaces whatever alpha the parse produced, so `Hex("ffffff",
            // 0.75f)` is white at 0.75 alpha.
            Color c; ColorUtility.TryParseHtmlString("#" + h, out c); c.a = a; return c;
        }

        /// <summary>
        /// Scales the existing alpha rather than replacing it: 0.8 faded by 0.5 gives 0.4.
        /// </summary>
        static Color Fade(Color c, float a) { c.a *= a; return c; }

        /// <summary>
        /// The RGBA hex string becomes part of material keys, so each distinct colour, alpha
        /// included, gets its own cached material.
        /// </summary>
        static string Key(Color c) { return ColorUtility.ToHtmlStringRGBA(c); }

        static string P(string s) { return MultiLangText.Process(s); }

        T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            UnityEngine.Object cached;
            // A hit needs the key, the right type and a live object. A destroyed or wrong-typed
            // entry falls through, and the new object overwrites it. `make` runs only on a miss.
            if (_assets.TryGetValue(key, out cached) && cached is T tc && tc) return tc;
            T made = Own(make());
            _assets[key] = made;
            return made;
        }

        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            UnityEngine.Object cached;
            if (_assets.TryGetValue(key, out cached) && cached is Sprite cs && cs) return cs;
            // The texture is not cached under the key. It is owned and marked DontSave here so it
            // is still tracked beside the sprite that uses it.
            Texture2D tx = makeTex();
            // The sprite covers the whole texture at 100 pixels per unit with a centred pivot. The
            // same border on all four sides sets the slicing margins.
            Sprite s = Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), new Vector2(0.5f, 0.5f), 100f,
                0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            tx.hideFlags = HideFlags.DontSave; _owned.Add(tx);
            _assets[key] = Own(s);
            return s;
        }

        /// <summary>
        /// Each mesh property builds its mesh on first use and returns the cached one afterwards.
        /// The sphere uses 64 by 40 segments, and the dome uses 48 by 24 with the builder's flag
        /// set.
        /// </summary>
        Mesh SphereMesh { get { return Persist("mesh_sphere", () => BuildSphere(64, 40, false)); } }
        Mesh DomeMesh { get { return Persist("mesh_dome", () => BuildSphere(48, 24, true)); } }
        Mesh QuadMesh { get { return Persist("mesh_quad", BuildQuad); } }
        Mesh ConeMesh { get { return Persist("mesh_cone", BuildCone); } }
        Mesh BoxMesh { get { return Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f)); } }
        Mesh CylMesh
        {
            get
            {
                // The profile runs from the axis out to radius 0.5, up 1 unit and back to the
                // axis. Because it touches the axis at both ends, the lathe yields closed end caps
                // on a unit-diameter, unit-height cylinder centred on the origin.
                return Persist("mesh_cyl", () => Lathe("IsoCylinder", new Vector2[] {
                    new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f)
                }, 48));
            }
        }
        Mesh PanMesh
        {
            get
            {
                // The profile goes from the axis out and up to the rim at radius 0.5 and height
                // 0.2. It then turns back inward slightly lower, returning to the axis at 0.035,
                // so the pan has an inner surface above its outer bottom.
                return Persist("mesh_pan", () => Lathe("IsoPan", new Vector2[] {
                    new Vector2(0f, 0f), new Vector2(0.30f, 0.015f), new Vector2(0.44f, 0.09f),
                    new Vector2(0.50f, 0.20f), new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f),
                    new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f)
                }, 64));
            }
        }

        /// <summary>
        /// Sweeps each profile segment around the Y axis into its own band of vertices with one
        /// normal per segment. Edges between segments therefore render hard. The vertex count is
        /// (points minus 1) × (seg + 1) × 2; the cylinder gives 3 × 49 × 2 = 294.
        /// </summary>
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            List<Vector3> vv = new List<Vector3>();
            List<Vector3> vn = new List<Vector3>();
            List<int> tris = new List<int>();
            for (int i = 0; i < prof.Length - 1; i++)
            {
                Vector2 p0 = prof[i], p1 = prof[i + 1];
                Vector2 d = (p1 - p0).normalized;
                // Rotates the segment direction by minus 90 degrees. A segment heading outward, d
                // = (1, 0), gets the normal (0, -1), so the bottom cap faces down.
                Vector2 nrm = new Vector2(d.y, -d.x).normalized;
                int baseIdx = vv.Count;
                for (int k = 0; k <= seg; k++)
                {
                    // Step k = seg lands on 2π, the same place as k = 0. The seam vertices are
                    // duplicated so the band closes without wrapping indices.
                    float ang = k / (float)seg * Mathf.PI * 2f;
                    float cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
                    vv.Add(new Vector3(p0.x * cos, p0.y, p0.x * sin));
                    vv.Add(new Vector3(p1.x * cos, p1.y, p1.x * sin));
                    Vector3 no = new Vector3(nrm.x * cos, nrm.y, nrm.x * sin);
                    vn.Add(no); vn.Add(no);
                }
                for (int k = 0; k < seg; k++)
                {
                    // Vertices are stored in pairs per angle step: `a0` is the inner-profile point
                    // at step k, `a0 + 1` its outer partner, and `a1` the pair at step k + 1. Each
                    // quad becomes two triangles.
                    int a0 = baseIdx + k * 2;
                    int a1 = a0 + 2;
                    tris.Add(a0); tris.Add(a0 + 1); tris.Add(a1 + 1);
                    tris.Add(a0); tris.Add(a1 + 1); tris.Add(a1);
                }
            }
            Mesh m = new Mesh { name = meshName };
            m.SetVertices(vv); m.SetNormals(vn); m.SetTriangles(tris, 0);
            // Only the bounds are recalculated, because explicit normals are already set and must
            // not be overwritten.
            m.RecalculateBounds();
            return m;
        }

        Texture2D GlowTex { get { return Persist("tex_glow", () => BuildGlowTexture(96)); } }
        Material LineMat
        {
            get
            {
                return Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });
            }
        }

        /// <summary>
        /// Falls back to the Standard shader when the URP Lit shader is not found.
        /// </summary>
        static Material LitBase()
        {
            Shader s = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!s) s = LabShaders.Find("Standard");
            return new Material(s);
        }

        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Writes whichever of the two colour properties the shader has, so the same call works
            // on either shader.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            // Does nothing if the material has no emission property. Otherwise it turns on the
            // emission keyword and turns off global-illumination contribution before setting the
            // colour.
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>
        /// Switches to the transparent surface type. Additive mode uses One as the destination
        /// blend, while normal mode blends by one minus source alpha. Depth writing is turned off
        /// and the material moves to the transparent queue.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive)
        {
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
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The factory runs only on the first request for a key. `Polish` then reapplies
            // smoothness, metallic and emission on every call, but the colour stays whatever the
            // first call for that key set.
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

        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            // Writes a value only when it differs from the current one, compared approximately for
            // floats and exactly for the emission colour.
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }

        Material Glass(string key, Color c, float smooth, Color emission)
        {
            // Unlike `Lit`, a cached glass material is returned as first built, so later arguments
            // under the same key are ignored. It is alpha-blended, non-metallic and culls back
            // faces.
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

        Material Unlit(string key, Color c, bool additive, Texture tex)
        {
            // Defaults to a transparent material.
            return Unlit(key, c, additive, tex, true);
        }

        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent)
        {
            return Persist("mat_" + key, () =>
            {
                // Uses the URP Unlit shader with no fallback. A given texture is bound to
                // whichever base texture property the shader exposes.
                Material m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex != null)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                SetColor(m, c);
                return m;
            });
        }

        /// <summary>
        /// The colour's hex is in each key, so these helpers yield one shared material per colour.
        /// Halo and ring glow blend additively, and the plain ring does not.
        /// </summary>
        Material Halo(Color c) { return Unlit("halo_" + Key(c), c, true, GlowTex); }
        Material RingMat(Color c) { return Unlit("ring_" + Key(c), c, false, null); }
        Material RingGlowMat(Color c) { return Unlit("ringglow_" + Key(c), c, true, null); }

        /// <summary>
        /// Colours this one renderer through a property block, leaving its shared material
        /// untouched. Reading the block first keeps any properties already set on it.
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
        /// Same as `Tint`, but leaves emission as it is.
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

        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // Counts calls per parent and name. When `keep` is set, the occurrence number picks
            // the matching existing child, in sibling order. For example, the second call for
            // "Atom" under one parent returns the second "Atom" child.
            string pk = parent.GetInstanceID() + "/" + objName;
            int occ;
            _occ.TryGetValue(pk, out occ);
            _occ[pk] = occ + 1;
            if (keep)
            {
                int n = 0;
                foreach (Transform ch in parent)
                {
                    if (ch.name != objName) continue;
                    // Children with any hide flag in this mask are skipped, and they do not
                    // advance the match count.
                    if (((int)ch.gameObject.hideFlags & 52) != 0) continue;
                    if (n++ != occ) continue;
                    // Reports reuse through `_fresh`. Callers copy it at once, because the next
                    // `Make` call overwrites it.
                    _fresh = false;
                    return ch.gameObject;
                }
            }
            GameObject go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // UI objects go on layer 5, and all others go on `_layer`.
            go.layer = ui ? 5 : _layer;
            // Non-kept objects are DontSave and do not mark the scene as changed.
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        static T Get<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            // Returns the existing component when present and adds one otherwise.
            return c != null ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            GameObject o = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(o);
            MeshRenderer mr = Get<MeshRenderer>(o);
            // A reused object keeps its earlier scale, mesh and material. New arguments take
            // effect only on creation.
            if (!fresh) return mr;
            o.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            GameObject o = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(o);
            MeshRenderer mr = Get<MeshRenderer>(o);
            if (!fresh) return mr;
            // The scale is the diameter, radius × 2. The material factory is called only when the
            // object is newly created.
            o.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject o = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(o);
            MeshRenderer mr = Get<MeshRenderer>(o);
            if (fresh)
            {
                o.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // The halo alpha is the colour alpha × 0.85 × `glowStrength`, clamped. For
                // example, 0.75 at strength 1 gives 0.6375.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Registers the glow as a billboard on every call, reused or new.
            _billboards.Add(o.transform);
            return o.transform;
        }

        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            Transform root = Node(objName, parent, keep).transform;
            MeshRenderer body = Ball(root, "Body", radius,
                () => Lit("electron", Hex("4dabf7"), 0.7f, 0.02f, Hex("1c7ed6") * 0.9f), keep);
            Transform glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            // `ColorBall` runs right after construction, so the per-renderer tint, not the shared
            // blue material, sets the visible colour.
            Ball3 b = new Ball3 { root = root, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Brightness blends the body from black toward the colour by 0.25 + 0.75 × bright.
            // Bright 0 keeps a quarter of the colour, and bright 1 gives the full colour.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            GameObject o = Node(objName, parent, keep);
            bool fresh = _fresh;
            TextMeshPro t = Get<TextMeshPro>(o);
            if (fresh)
            {
                if (banglaFont) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The text box is six times the font size wide and 1.2 times tall, and text
                // overflows instead of wrapping. A reused label keeps its old text, so `SetLabel`
                // is needed to change it.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                MeshRenderer mr = t.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(o.transform);
            return t;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            GameObject o = Node(objName, parent, keep);
            // `_fresh` must be read before the glow child's `Node` call overwrites it. The child
            // is requested on every call so the occurrence counts stay the same whether or not the
            // ring is new.
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(o);
            MeshRenderer mr = Get<MeshRenderer>(o);
            GameObject g = Node("Ring Glow", o.transform, keep);
            MeshFilter gf = Get<MeshFilter>(g);
            MeshRenderer gr = Get<MeshRenderer>(g);
            if (!fresh) return o;
            // Tube meshes are keyed by radius in thousandths and thickness in ten-thousandths. r =
            // 1.5 and thick = 0.02 give "1500_200".
            string k = Mathf.RoundToInt(r * 1000) + "_" + Mathf.RoundToInt(thick * 10000);
            mf.sharedMesh = Persist("mesh_tube_" + k, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            gf.sharedMesh = Persist("mesh_tubeglow_" + k, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // The glow tube is 4.5 times thicker, with alpha 0.16 × `glowStrength`.
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = ShadowCastingMode.Off;
            gr.receiveShadows = false;
            return o;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            GameObject o = Node(objName, parent, keep);
            bool fresh = _fresh;
            LineRenderer lr = Get<LineRenderer>(o);
            if (fresh)
            {
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                // The line draws in local space and faces the camera, starting with no points. Its
                // width is not set here but recorded in `_widths` on every call.
                lr.positionCount = 0;
            }
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // No `Make` is involved here, so freshness means the object had no trail renderer yet.
            bool fresh = go.GetComponent<TrailRenderer>() == null;
            TrailRenderer tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // Width tapers from full to zero, and alpha fades from 0.7 to 0 over the 0.45
                // second trail life.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                Gradient g = new Gradient();
                g.SetKeys(new GradientColorKey[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                          new GradientAlphaKey[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Emitting is reset on every call, so trails emit only in play mode.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }
    }
}
