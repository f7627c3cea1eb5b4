/*
 * Builds and reuses the lab's procedural meshes, materials, scene nodes, star backdrop and point
 * lights. Meshes and materials come from Persist under string keys, so later requests with the
 * same key get the cached object. Make either finds an existing child by name and occurrence or
 * creates one, and sets _fresh; each builder copies _fresh at once and configures the object only
 * when it is new. Per-renderer colours go through one shared MaterialPropertyBlock, so materials
 * stay shared. Builders also add entries to _billboards, _widths and _lights, which FaceCamera,
 * UpdateWidths and UpdateLights later walk to apply camera rotation and stage scale.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        // Surface of revolution for the lab cylinder and the chemistry pan.
        Mesh CylMesh => Persist("mesh_cyl", () =>
            Lathe("IsoCylinder", new[] { new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f),
                                         new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f) }, 48));
        /// <summary>
        /// The profile runs from the axis out to the rim (radius 0.5, height 0.2) and then back
        /// inward just above itself to the axis at 0.035, so the pan has both an outer and an inner
        /// surface. Its eight points give seven bands.
        /// </summary>
        Mesh PanMesh => Persist("mesh_pan", () =>
            Lathe("IsoPan", new[] { new Vector2(0f, 0f), new Vector2(0.30f, 0.015f),
                                    new Vector2(0.44f, 0.09f), new Vector2(0.50f, 0.20f),
                                    new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f),
                                    new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f) }, 64));

        /// <summary>
        /// Spins a 2D profile (x = radius, y = height) around the Y axis, with one band of quads
        /// for each pair of neighbouring points. For CylMesh, 4 points give 3 bands (bottom cap,
        /// side, top cap); with 48 segments each band has 49 × 2 = 98 vertices, for 294 vertices
        /// and 288 triangles in all.
        /// </summary>
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            for (int i = 0; i < prof.Length - 1; i++)
            {
                var a = prof[i]; var b = prof[i + 1];
                var t = b - a;
                // The normal is the segment direction turned a quarter turn. Side: a=(0.5,-0.5),
                // b=(0.5,0.5), t=(0,1), n=(1,0), facing away from the axis. Bottom cap: t=(0.5,0),
                // n=(0,-1), facing down. Every vertex in a band shares this normal, so edges
                // between bands stay hard.
                var n = new Vector2(t.y, -t.x).normalized;     // outward along the slice
                // Keeps the index of this band's first vertex, so the triangle indices below refer
                // only to this band's vertices.
                int baseI = verts.Count;
                for (int k = 0; k <= seg; k++)
                {
                    // When k == seg the angle is 2π, which repeats the first column as a separate
                    // seam column. The last quad needs that column for its q vertices.
                    float ang = k / (float)seg * Mathf.PI * 2f;
                    float cs = Mathf.Cos(ang), sn = Mathf.Sin(ang);
                    // Vertices are interleaved: even offsets lie on a's ring and odd offsets on
                    // b's ring.
                    verts.Add(new Vector3(a.x * cs, a.y, a.x * sn));
                    verts.Add(new Vector3(b.x * cs, b.y, b.x * sn));
                    var nn = new Vector3(n.x * cs, n.y, n.x * sn);
                    norms.Add(nn); norms.Add(nn);
                }
                for (int k = 0; k < seg; k++)
                {
                    // p and p+1 are column k's vertices on a and b; q and q+1 are the same pair in
                    // column k+1. The two triangles below fill the quad between them.
                    int p = baseI + k * 2; int q = p + 2;
                    tris.Add(p); tris.Add(p + 1); tris.Add(q + 1);
                    tris.Add(p); tris.Add(q + 1); tris.Add(q);
                }
            }
            var m = new Mesh { name = meshName };
            m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));
        /// <summary>
        /// One sprite-shader material is shared by every Line and Trail; their colours come from
        /// the renderer's start/end colours or gradient.
        /// </summary>
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        // ---------------- shader-agnostic material builders ----------------

        static Material LitBase()
        {
            // Uses the URP Lit shader if it is found, otherwise the built-in Standard shader.
            var sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        /// <summary>
        /// Writes whichever of the two colour ids the material has, so the same call works on
        /// either shader LitBase picked.
        /// </summary>
        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(ColorId))       mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            // Does nothing on shaders without an emission property. GI flags are set to None so
            // the emission only changes the material's own colour and does not feed global
            // illumination.
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>
        /// Makes a material transparent by setting properties directly. The numbers are
        /// Rendering.BlendMode values: 5 = SrcAlpha, 10 = OneMinusSrcAlpha, 1 = One. Normal mode is
        /// standard alpha blending; additive mode is SrcAlpha, One.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive)
        {
            // In URP, _Surface 1 means Transparent and _Blend 2 means Additive (0 means Alpha).
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend"))   mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend"))      mat.SetFloat("_SrcBlend", 5f);
            if (mat.HasProperty("_DstBlend"))      mat.SetFloat("_DstBlend", additive ? 1f : 10f);
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", 1f);
            // Alpha uses One, OneMinusSrcAlpha in both modes; only the colour blend changes with
            // additive.
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", 10f);
            if (mat.HasProperty("_ZWrite"))        mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // 3000 is the Transparent queue, so these draw after opaque geometry. The backdrop
            // uses 2990 so it draws before them.
            mat.renderQueue = 3000;
        }

        // Lit colour, memoised by key; gloss and emission are restamped on every call.
        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The factory runs only the first time a key is used; after that, Polish brings
            // smoothness, metallic and emission up to the current arguments. Colour is set only in
            // the factory, so a later call with the same key but a different colour still gets the
            // first colour.
            return Polish(Persist("mat_" + key, () =>
            {
                var m = LitBase(); m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness"))  m.SetFloat("_Smoothness",  smooth);
                // _Glossiness is the Standard shader's name for smoothness; setting both covers
                // either shader.
                if (m.HasProperty("_Glossiness"))  m.SetFloat("_Glossiness",  smooth);
                if (m.HasProperty("_Metallic"))    m.SetFloat("_Metallic",    metal);
                SetEmission(m, emission);
                return m;
            }), smooth, metal, emission);
        }

        // Restamp gloss on a material that already exists: Persist memoises by key, so a
        // reused material would otherwise keep its earlier surface.
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            // Each value is compared before it is written, so a call with unchanged values writes
            // nothing to the material.
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth))
                m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal))
                m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission)
                SetEmission(m, emission);
            return m;
        }

        // Glass / liquid: transparent lit material with back faces culled.
        Material Glass(string key, Color c, float smooth, Color emission)
        {
            // Cached by key alone and not passed through Polish, so later calls with the same key
            // ignore their colour, smoothness and emission.
            return Persist("mat_" + key, () =>
            {
                var m = LitBase(); m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic"))   m.SetFloat("_Metallic", 0f);
                // Sets back-face culling so only the outer faces of a closed glass or liquid mesh
                // are drawn.
                if (m.HasProperty("_Cull"))       m.SetFloat("_Cull", (float)CullMode.Back);
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Uses only the URP Unlit shader. The texture is bound under both base-map names, and
        /// colour is applied after the blend setup.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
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
        }

        /// <summary>
        /// Materials are cached per colour through Key(c), so each distinct colour gets its own
        /// material. Halo is additive with the glow texture; RingMat is alpha-blended and
        /// RingGlowMat additive, both without a texture.
        /// </summary>
        Material Halo(Color c)    => Unlit("halo_" + Key(c), c, true,  GlowTex);
        Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null);
        Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, true, null);

        // ---------------- node creation + reconcile ----------------

        /// Colour per renderer via MaterialPropertyBlock — the material stays shared.
        void Tint(Renderer r, Color c, Color emission)
        {
            // Reads the renderer's current block into the shared _mpb before overwriting colour
            // and emission, so other overrides already on that renderer are kept. The block is
            // created once and reused for every renderer.
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Same as Tint, but leaves any emission override already on the block unchanged.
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
        /// Returns the occ-th child of parent with this name, where occ counts how many times this
        /// name has been requested under this parent so far. The second "Glow" request under the
        /// same parent therefore maps to the second matching child. The matching only restarts at
        /// the first child when _occ starts empty. _fresh tells the caller whether the object was
        /// just created.
        /// </summary>
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            var key = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(key, out int occ); _occ[key] = occ + 1;

            if (keep)
            {
                int seen = 0;
                foreach (Transform ch in parent)
                {
                    if (ch.name != objName) continue;
                    // DontSave children come from keep == false requests; skipping them means
                    // temporary nodes are never reused as kept ones.
                    if ((ch.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    // seen counts matching children. For occ 1, the first match is skipped and the
                    // second is returned.
                    if (seen++ != occ) continue;
                    _fresh = false; return ch.gameObject;
                }
            }
            // Layer 5 is Unity's built-in UI layer; other objects go on the lab's own layer.
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only creating a kept object marks the scene changed; temporary DontSave objects do
            // not.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            // Returns the existing component if there is one, otherwise adds it, so calling this
            // on every pass does not stack duplicate components.
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true) =>
            Make(objName, parent, false, keep);

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat,
                             Vector3 scale, bool keep = true)
        {
            // _fresh has to be copied right away because the next Node or Make call overwrites it.
            var go = Node(objName, parent, keep); bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A reused node is returned as it is, so new scale, mesh or material arguments take
            // effect only when the object is created.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat,
                          bool keep = true)
        {
            // The material is passed as a factory so Lit or Glass runs only when a new object
            // needs it.
            var go = Node(objName, parent, keep); bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            // localScale is the diameter: radius 0.1 gives a scale of 0.2.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();          // only the fresh one pays the new-material cost
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep); bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Halo alpha = c.a × 0.85 × glowStrength, clamped. With c.a 0.75 and glowStrength
                // 1 that is 0.6375. The alpha becomes part of the material's cache key.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            _billboards.Add(go.transform);     // every round
            return go.transform;
        }

        /// <summary>
        /// Every electron body shares one cached "electron" material; each electron's own colour is
        /// applied by ColorBall through property blocks. The glow quad is 6.5 times the radius.
        /// </summary>
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            var body = Ball(root, "Body", radius, () => Lit("electron",
                Hex("4dabf7", 1f), 0.70f, 0.02f, Hex("1c7ed6", 1f) * 0.9f), keep);
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f,
                            "Glow", keep);
            // The glow's renderer is stored so ColorBall can tint the halo separately from the
            // body.
            var b = new Ball3 { root = root, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Body colour moves from black toward c by 0.25 + 0.75 × bright: bright 1 gives c,
            // bright 0 gives a quarter of c. Emission is c × 0.55 × bright × glowStrength, and the
            // glow alpha uses the same factor, clamped to 0–1.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        /// <summary>
        /// Font, size, layout, colour and text are set only when the label is new; the rect is 6 ×
        /// size wide and 1.2 × size high. To update an existing label, use SetLabel.
        /// </summary>
        TextMeshPro Label(Transform parent, string text, Color c, float size,
                          string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep); bool fresh = _fresh;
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
                var r = t.GetComponent<MeshRenderer>();
                if (r) r.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);              // every round: a skipped re-add = label facing the table
            return t;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;                             // TMP compares strings & dirties the mesh only on change
            // Passes the text through P, the same step Label uses, so updated text looks the same
            // as text set at creation.
            t.text = P(text);
            t.color = c;
        }

        // A tube ring of radius r, with a wider glow tube around it.
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep); bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            var gow = Node("Ring Glow", go.transform, keep);
            var mfw = Get<MeshFilter>(gow);
            var mrw = Get<MeshRenderer>(gow);
            if (!fresh) return go;
            // The tube mesh cache key is the radius in thousandths plus the thickness in
            // ten-thousandths: r 1.5 and thick 0.02 give "1500_200". Rings that round to the same
            // size share meshes.
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            mfw.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // The glow alpha is 0.16 × glowStrength and does not use c.a; the glow tube is 4.5
            // times as thick as the ring.
            mrw.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            mrw.shadowCastingMode = ShadowCastingMode.Off; mrw.receiveShadows = false;
            return go;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep); bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Positions are local to the line's object, and positionCount starts at 0 for the
                // caller to fill. The actual width is set later by UpdateWidths.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // The object is passed in rather than made with Make, so newness is judged by whether
            // it already has a TrailRenderer.
            bool fresh = !go.GetComponent<TrailRenderer>();
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.010f;
                // Width narrows from 1 to 0 along the trail while alpha fades from 0.7 to 0 over
                // its 0.45 s life.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                          new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Emits only while playing; trails stay idle in edit mode.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ---------------- backdrop ----------------

        void BuildBackdrop(Transform parent)
        {
            // Large gradient dome around the stage.
            var go = Node("Backdrop", parent, true);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // _upgrade makes an existing backdrop take the current scale and material again.
            if (fresh || _upgrade)
            {
                go.transform.localScale = Vector3.one * 260f;
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            var top = backgroundTop; var bottom = backgroundBottom;
            // Assigned on every call and cached per top/bottom colour pair, so a colour change
            // builds or reuses that pair's dome without touching anything else.
            mf.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom), () => GradientDome(top, bottom));
            // The node is hidden rather than destroyed, so Make still finds it on the next pass.
            go.SetActive(showBackdrop);

            // Stars — one procedural quad mesh whose colours twinkle in place.
            var sg = Node("Stars", parent, true);
            bool freshStars = _fresh;
            var smf = Get<MeshFilter>(sg);
            var smr = Get<MeshRenderer>(sg);
            if (freshStars)
            {
                smr.sharedMaterial = Persist("mat_stars", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = ShadowCastingMode.Off;
                smr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call; the fixed seed makes the layout the same
            // each time.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            sg.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            // Stars at radius 70–120, two magnitude groups; phases stored per star for TwinkleStars.
            var rng = new System.Random(23);
            // 650 stars give 2600 vertices and 3900 triangle indices.
            int count = 650;
            var verts = new Vector3[count * 4];
            var uvs = new Vector2[count * 4];
            var tris = new int[count * 6];
            _starCols = new Color32[count * 4];
            _starPhase = new float[count]; _starSpeed = new float[count]; _starBase = new float[count];
            for (int i = 0; i < count; i++)
            {
                float yaw   = (float)rng.NextDouble() * Mathf.PI * 2f;
                // acos(2u − 1) spreads the stars evenly over the sphere instead of bunching them
                // at the poles.
                float pitch = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                float radius = 70f + (float)rng.NextDouble() * 50f;
                var center = new Vector3(Mathf.Sin(pitch) * Mathf.Cos(yaw), Mathf.Cos(pitch),
                                         Mathf.Sin(pitch) * Mathf.Sin(yaw)) * radius;
                var viewDir = -center.normalized;
                var n = viewDir;
                // The helper axis is picked so it is never nearly parallel to n, which would make
                // the cross product near zero.
                var abs = Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right;
                var t = Vector3.Cross(n, abs).normalized;
                // t and b are unit vectors at right angles to the view direction, so each quad
                // faces the centre.
                var b = Vector3.Cross(viewDir, t);

                // Two magnitude groups: a few bright big stars, mostly small and faint.
                float size = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f
                                                     : 0.18f + (float)rng.NextDouble() * 0.22f;
                verts[i * 4 + 0] = center - t * size - b * size;
                verts[i * 4 + 1] = center - t * size + b * size;
                verts[i * 4 + 2] = center + t * size + b * size;
                verts[i * 4 + 3] = center + t * size - b * size;

                uvs[i * 4 + 0] = new Vector2(0, 0);
                uvs[i * 4 + 1] = new Vector2(0, 1);
                uvs[i * 4 + 2] = new Vector2(1, 1);
                uvs[i * 4 + 3] = new Vector2(1, 0);

                // Two triangles per quad, 0-1-2 and 0-2-3, using the corner order set above.
                tris[i * 6 + 0] = i * 4 + 0;
                tris[i * 6 + 1] = i * 4 + 1;
                tris[i * 6 + 2] = i * 4 + 2;
                tris[i * 6 + 3] = i * 4 + 0;
                tris[i * 6 + 4] = i * 4 + 2;
                tris[i * 6 + 5] = i * 4 + 3;

                // twinkle: soft sinusoid, different phase & speed per star
                _starPhase[i] = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Speeds run from 0.6 to 3.2 radians per second and base brightness from 0.35 to
                // 1.0.
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i]  = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            var mesh = Own(new Mesh { name = "IsoStars" });
            mesh.vertices = verts; mesh.uv = uvs; mesh.triangles = tris;
            mesh.RecalculateBounds();
            _starMesh = mesh;
            // Fills in the first vertex colours so stars are visible before any time-based update.
            TwinkleStars(0f);
        }

        /// <summary>
        /// Each star's brightness is base × (0.25 + 0.75 × wave²) × starBrightness, with wave
        /// between 0 and 1. With base 0.8 and starBrightness 1, a peak gives 0.8 and a trough 0.2.
        /// Brightness goes into the alpha channel, and the RGB comes from a palette cycled by star
        /// index.
        /// </summary>
        void TwinkleStars(float time)
        {
            // Returns early if the star mesh has not been built yet or has been destroyed.
            if (!_starMesh || _starCols == null) return;
            // gentle colour variety: white / warm / cool, cycled per star
            var palette = new[] {
                new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f)
            };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                float wave = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float brightness = _starBase[i] * (0.25f + 0.75f * wave * wave) * starBrightness;
                var c = palette[i % palette.Length];
                var col = new Color32((byte)(c.r * 255f), (byte)(c.g * 255f), (byte)(c.b * 255f),
                                      (byte)(Mathf.Clamp01(brightness) * 255f));
                // All four corners get the same colour, so each star is evenly lit.
                _starCols[i * 4 + 0] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = col;
            }
            _starMesh.colors32 = _starCols;
        }

        // ---------------- lights serve the stage itself ----------------

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            // Position, type and colour are set only when the light is new. The distance stored
            // for scaling is read from its actual localPosition, so a light moved by hand keeps
            // its new distance.
            var go = Node(objName, parent, true); bool fresh = _fresh;
            var lt = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                lt.type = LightType.Point;
                lt.color = c;
                lt.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight { light = lt, local = go.transform.localPosition.magnitude, strength = strength });
        }

        /// <summary>
        /// Sets each registered width × scale. Destroyed renderers are skipped by Unity's null
        /// check; the trail check comes first.
        /// </summary>
        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                if (kv.Key is TrailRenderer tr && tr) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // Range is 3r and intensity is strength × lightIntensity × r², which keeps stage
                // lighting about even under inverse-square falloff. Example: local 2 at scale 0.5
                // gives r 1, range 3 and intensity strength × lightIntensity. The 0.01 floor keeps
                // the range above zero.
                float r = Mathf.Max(0.01f, sl.local * scale);   // never 0
                sl.light.range = r * 3f;
                sl.light.intensity = sl.strength * lightIntensity * r * r;
            }
        }

        /// <summary>
        /// Copies the camera's rotation instead of aiming each item at the camera, so every
        /// billboard lies parallel to the view plane. The loop runs backwards so RemoveAt never
        /// skips an entry; inactive items stay in the list and are left unrotated.
        /// </summary>
        void FaceCamera()
        {
            var cam = Cam;
            if (!cam) return;
            var rot = cam.transform.rotation;
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) _billboards.RemoveAt(i);                   // drops destroyed transforms
                else if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }
    }
}
