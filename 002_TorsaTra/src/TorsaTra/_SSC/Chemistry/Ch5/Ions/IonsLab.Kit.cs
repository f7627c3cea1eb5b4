/*
 * Sets up the static data for the ions lab and the helpers that build its scene. A static
 * constructor fills shader property ids, the colour palette and the lab's lookup tables. `TetFill`
 * finds the free tetrahedral directions around an atom. The rest builds sprites, meshes and
 * materials and reuses nodes found again on a rebuild: `Make` matches a child by name and
 * occurrence count, and sets `_fresh`, which each caller must read before its next `Node` call.
 * The backdrop dome and a seeded star field close the file, and `TwinkleStars` reuses the per-star
 * arrays that `BuildStarMesh` fills.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    // The scene, material and mesh helpers that the other IonsLab pieces call, and the values of
    // the lab's static tables and palette.
    public partial class IonsLab
    {
        /// <summary>
        /// Runs once before any static member of the class is first used, so every table and colour
        /// below is ready before any instance code runs.
        /// </summary>
        static IonsLab()
        {
            // Ids are looked up once for the integer overloads. Both `_BaseColor` and `_Color` are
            // kept so that materials from the URP Lit shader and from the Standard fallback both
            // take a colour.
            ColorId = Shader.PropertyToID("_BaseColor");
            LegacyColorId = Shader.PropertyToID("_Color");
            EmissionId = Shader.PropertyToID("_EmissionColor");

            // Palette values; `ConfettiCols` is kept as hex strings rather than `Color` values,
            // and `CDrop` is built from components directly.
            CGold = Hex("ffd43b"); CInner = Hex("74c0fc");
            CProton = Hex("e8365a"); CNeutron = Hex("aab3c5");
            CAlpha = Hex("ff9f43"); CBeta = Hex("4dabf7"); CGamma = Hex("8ce99a");
            CGuide = Hex("ffd43b");
            ConfettiCols = new[] { "ff8fab", "ffd43b", "51cf66", "4dabf7", "b197fc", "ff922b" };
            CCard = Hex("1c1a26"); CInk = Hex("ece8f4"); CMuted = Hex("a7b4d6"); CLine = Hex("2e2a3c");
            CAccent = Hex("f06aa8"); CAccentSoft = Hex("3a1f30");
            CStage = Hex("0d1b3e", 0.96f); CStageInk = Hex("dbe4ff");
            CGood = Hex("5fd394"); CBad = Hex("ff8a80");
            CInfoCard = Hex("15285a"); CPanelCard = Hex("132554");
            CTeal = Hex("20c997"); CYellow = Hex("ffd43b"); CRim = Hex("7fa6ff", 0.24f);
            CDrop = new Color(0.01f, 0.02f, 0.07f, 0.60f);
            CardIdle = Hex("17295a"); CardActive = Hex("3a1a52"); CPause = Hex("1c3474");
            // `LCol` and `LSoft` both hold five entries.
            LCol = new[] { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc"), Hex("ff8fab") };
            LSoft = new[] { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350"), Hex("3a1f30") };
            CElectron = Hex("4dabf7"); CIsoA = Hex("4dabf7"); CIsoB = Hex("ff922b"); COrange = Hex("ffa94d");

            // Morse wells: distances in stage units (Å), depths in kJ/mol; He-He has no well.
            PR = new[]
            {
                new BondPair { k = "H2", a = "H", b = "H", f = "H2", q = "দুটি H পরমাণুর শক্তি কখন সবচেয়ে কম?", re = 0.74f, De = 436f, al = 1.94f, rmin = 0.40f, ca = 0.37f, cb = 0.37f },
                new BondPair { k = "HCl", a = "H", b = "Cl", f = "HCl", q = "H আর Cl-এর শক্তি কখন সবচেয়ে কম?", re = 1.27f, De = 431f, al = 1.87f, rmin = 0.75f, ca = 0.37f, cb = 0.50f },
                new BondPair { k = "Cl2", a = "Cl", b = "Cl", f = "Cl2", q = "দুটি Cl পরমাণুর শক্তি কখন সবচেয়ে কম?", re = 1.99f, De = 242f, al = 2.00f, rmin = 1.30f, ca = 0.50f, cb = 0.50f },
                new BondPair { k = "He2", a = "He", b = "He", f = "He2", q = "দুটি He পরমাণু কি বন্ধন গড়বে?", re = 0f, De = 0f, al = 0f, rmin = 1.00f, ca = 0.32f, cb = 0.32f },
            };

            // Metals first, in IonMetal's order, then non-metals; the answers cover every TargetQ.
            IonEls = new[] { 3, 11, 19, 12, 20, 13, 8, 16, 9, 17 };
            // Four radii, each 0.6 larger than the last: 0.85, 1.45, 2.05, 2.65.
            IonR = new[] { 0.85f, 1.45f, 2.05f, 2.65f };
            // Three positive charges, then the same magnitudes negative.
            IonQs = new[] { 1, 2, 3, -1, -2, -3 };

            // Noble gases, then the comparison atoms (from index 5, where NobleGuide points).
            NB = new[]
            {
                new NobleDef { s = "He", n = "হিলিয়াম", z = 2, sh = new[] { 2 }, cfg = "1s<sup>2</sup>", hi = "দ্বিত্ব" },
                new NobleDef { s = "Ne", n = "নিয়ন", z = 10, sh = new[] { 2, 8 }, cfg = "2s<sup>2</sup> 2p<sup>6</sup>", hi = "অষ্টক" },
                new NobleDef { s = "Ar", n = "আর্গন", z = 18, sh = new[] { 2, 8, 8 }, cfg = "3s<sup>2</sup> 3p<sup>6</sup>", hi = "অষ্টক" },
                new NobleDef { s = "Kr", n = "ক্রিপ্টন", z = 36, sh = new[] { 2, 8, 18, 8 }, cfg = "4s<sup>2</sup> 4p<sup>6</sup>", hi = "অষ্টক" },
                new NobleDef { s = "Xe", n = "জেনন", z = 54, sh = new[] { 2, 8, 18, 18, 8 }, cfg = "5s<sup>2</sup> 5p<sup>6</sup>", hi = "অষ্টক" },
                new NobleDef { s = "Na", n = "সোডিয়াম", z = 11, sh = new[] { 2, 8, 1 }, cfg = "3s<sup>1</sup>", hi = "অপূর্ণ", cmp = true },
                new NobleDef { s = "Mg", n = "ম্যাগনেসিয়াম", z = 12, sh = new[] { 2, 8, 2 }, cfg = "3s<sup>2</sup>", hi = "অপূর্ণ", cmp = true },
                new NobleDef { s = "Cl", n = "ক্লোরিন", z = 17, sh = new[] { 2, 8, 7 }, cfg = "3s<sup>2</sup> 3p<sup>5</sup>", hi = "অপূর্ণ", cmp = true },
                new NobleDef { s = "O", n = "অক্সিজেন", z = 8, sh = new[] { 2, 6 }, cfg = "2s<sup>2</sup> 2p<sup>4</sup>", hi = "অপূর্ণ", cmp = true },
            };
            // Every symbol here is also in `NB`, mixing noble gases with comparison atoms; Kr and
            // Xe do not appear.
            NobleQuiz = new[] { "He", "Na", "Ne", "Mg", "Ar", "Cl", "O" };

            // Central atom c with partners p at angles ang (degrees) carrying lone pairs; fin is the
            // count that the central atom ends with once joined.
            OMols = new[]
            {
                new OMol { k = "H2", f = "H2", c = "H", p = new[] { "H" }, ang = new[] { 0f }, lone = new[] { 0f }, fin = 2 },
                new OMol { k = "CH4", f = "CH4", c = "C", p = new[] { "H", "H", "H", "H" }, ang = new[] { 90f, 0f, 270f, 180f }, lone = new[] { 0f, 0f, 0f, 0f }, fin = 8 },
                new OMol { k = "H2O", f = "H2O", c = "O", p = new[] { "H", "H" }, ang = new[] { 215f, 325f }, lone = new[] { 0f, 0f }, fin = 8 },
                new OMol { k = "NH3", f = "NH3", c = "N", p = new[] { "H", "H", "H" }, ang = new[] { 180f, 0f, 270f }, lone = new[] { 0f, 0f, 0f }, fin = 8 },
                new OMol { k = "BeCl2", f = "BeCl2", c = "Be", p = new[] { "Cl", "Cl" }, ang = new[] { 180f, 0f }, lone = new[] { 3f, 3f }, fin = 4 },
                new OMol { k = "BF3", f = "BF3", c = "B", p = new[] { "F", "F", "F" }, ang = new[] { 90f, 210f, 330f }, lone = new[] { 3f, 3f, 3f }, fin = 6 },
            };

            // The four element symbols used for counting.
            CountEls = new[] { "C", "H", "O", "N" };
        }

        // ---------- molecules of the formula part ----------
        static List<MolDef> Mols => _mols ??= MakeMols();
        /// <summary>
        /// `Mols` is built by `MakeMols` on first access and kept in `_mols`. The list indexer
        /// throws if `_mi` is outside the list.
        /// </summary>
        MolDef M => Mols[_mi];

        // Flat-drawing slot of a letter: up, down, left, right.
        static Vector2 D2(char c) => c switch
        {
            'u' => Vector2.up,
            'd' => Vector2.down,
            'l' => Vector2.left,
            _ => Vector2.right,
        };

        // The tetrahedral directions left free by the bonds u already holds: the tetrahedron is
        // turned so one corner lies on the first bond, and the corner nearest each bond is dropped.
        static Vector3[] TetFill(List<Vector3> u)
        {
            // Unit corners of a regular tetrahedron; any two are about 109.47° apart. For example,
            // the dot product of the first two is (1 − 1 − 1)/3 = −1/3.
            var t = new List<Vector3>
            {
                new Vector3(1f, 1f, 1f).normalized, new Vector3(1f, -1f, -1f).normalized,
                new Vector3(-1f, 1f, -1f).normalized, new Vector3(-1f, -1f, 1f).normalized,
            };
            // With no bonds there is no rotation and nothing is removed, so all four default
            // corners come back.
            if (u.Count > 0)
            {
                // Turns the whole tetrahedron so its first corner points along the first bond.
                // That corner is then the one removed on the first pass below.
                Quaternion r = Quaternion.FromToRotation(t[0], u[0]);
                for (int i = 0; i < t.Count; i++) t[i] = r * t[i];
            }
            // Each bond drops the remaining corner with the largest dot product. One bond leaves
            // three directions and two leave two. With more than four bonds, the loop stops once
            // the list is empty.
            foreach (Vector3 d in u)
            {
                if (t.Count == 0) break;
                int best = 0;
                // The strict `>` keeps the lower index when two corners tie.
                for (int i = 1; i < t.Count; i++) if (Vector3.Dot(t[i], d) > Vector3.Dot(t[best], d)) best = i;
                t.RemoveAt(best);
            }
            return t.ToArray();
        }

        // ---------- generated assets ----------
        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            // A cached entry is reused only if it is a `Sprite` that Unity still reports alive. A
            // destroyed sprite, or any other object under the key, is rebuilt and its entry
            // overwritten.
            if (_assets.TryGetValue(key, out UnityEngine.Object o) && o is Sprite sp && sp) return sp;
            Texture2D tex = Own(makeTex());
            // Pivot at the centre, 100 pixels per unit, a full-rect mesh, and the same border on
            // all four sides for nine-slice drawing.
            Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            _assets[key] = Own(s);
            return s;
        }

        /// <summary>
        /// Each access goes through `Persist` with a fixed key, so every caller asks for the same
        /// key for the same shared asset.
        /// </summary>
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh CylMesh => Persist("mesh_cyl", BuildCylinder);
        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(64));

        // Unit cylinder along Y (radius 0.5, y from -0.5 to 0.5), as Rod scales it.
        static Mesh BuildCylinder()
        {
            // The loop runs to `seg` inclusive: 33 columns and 66 vertices. The last column
            // repeats angle 2π, so the seam has its own vertices. Only the side wall is built;
            // there are no end caps.
            const int seg = 32;
            var v = new List<Vector3>(); var tris = new List<int>();
            for (int j = 0; j <= seg; j++)
            {
                float a = j / (float)seg * Mathf.PI * 2f;
                float x = Mathf.Cos(a) * 0.5f, z = Mathf.Sin(a) * 0.5f;
                v.Add(new Vector3(x, -0.5f, z)); v.Add(new Vector3(x, 0.5f, z));
            }
            for (int j = 0; j < seg; j++)
            {
                // Vertex 2j is at the bottom and 2j+1 at the top. Each of the 32 segments adds two
                // triangles: 64 triangles and 192 indices.
                int a0 = j * 2, b0 = a0 + 2;
                tris.Add(a0); tris.Add(a0 + 1); tris.Add(b0 + 1);
                tris.Add(a0); tris.Add(b0 + 1); tris.Add(b0);
            }
            var m = new Mesh { name = "IonsCylinder" };
            m.SetVertices(v); m.SetTriangles(tris, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        // ---------- materials ----------
        static Material LitBase()
        {
            // Falls back to the Standard shader when the URP Lit shader is not found.
            Shader sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both colour properties are set when present, so one call serves URP and built-in
            // shaders alike.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            // The `_EMISSION` keyword lets the shader use the emission colour. The GI flag `None`
            // keeps this emission out of global illumination.
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>
        /// In URP, `_Surface` 1 means transparent, and `_Blend` 2 is additive while 0 is alpha.
        /// Additive blends SrcAlpha + One, so colours add up; alpha blends SrcAlpha with
        /// OneMinusSrcAlpha. Depth writes are turned off and the queue is set to Transparent
        /// (3000).
        /// </summary>
        static void MakeTransparent(Material mat, bool additive = false)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        /// <summary>
        /// The `Persist` key is built from `key` alone; `c`, `smooth`, `metal` and `emission` do
        /// not enter it.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Like `Lit`, but transparent and with no metallic value. The surface is switched to
        /// transparent before the colour is set.
        /// </summary>
        Material Glass(string key, Color c, float smooth, Color emission)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                MakeTransparent(m);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// A texture is bound to both `_BaseMap` and `_MainTex` where present. `additive` only
        /// matters when `transparent` is true.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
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

        /// <summary>
        /// The colour enters the material key through `Key`, so halos of different colour or alpha
        /// ask `Persist` under different keys. Each uses additive blending over the glow texture.
        /// </summary>
        Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex);

        // Per-renderer colour through one reused property block.
        void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            // One block is shared by `Tint` and `TintColor`. `GetPropertyBlock` first loads this
            // renderer's own values into it, so the previous renderer's values do not carry over.
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            // Emission is written even when the material has no emission property.
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Writes only the colour and leaves any emission already in the renderer's block
        /// untouched.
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

        // ---------- scene nodes ----------
        // A kept node is found again by name and occurrence on a rebuild; an unkept one is made anew
        // and marked DontSave. _fresh says whether the object was just made.
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // `_occ` counts how often this name has been requested under this parent, so the nth
            // request maps to the nth matching child. Three "Label" calls under one parent get idx
            // 0, 1 and 2.
            string key = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(key, out int idx);
            _occ[key] = idx + 1;
            if (keep)
            {
                int seen = 0;
                foreach (Transform child in parent)
                {
                    // `DontSave` children are skipped and not counted, so unkept nodes are never
                    // handed back for reuse.
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    // The comparison happens before the increment, so the first matching child
                    // matches idx 0.
                    if (seen++ == idx) { _fresh = false; return child.gameObject; }
                }
            }
            // UI nodes get a `RectTransform` and layer 5, Unity's built-in UI layer; other nodes
            // take `_layer`.
            GameObject go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only newly made kept nodes mark the scene as changed.
            if (keep) _sceneChanged = true;
            // `_fresh` is overwritten by the next `Make`, so callers read it straight after
            // `Node`.
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component, or adds one when none exists.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            // Captured at once, because a later `Node` call would overwrite `_fresh`.
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            // A reused node comes back as it is: the scale, mesh and material arguments are
            // ignored, so its existing settings stay.
            if (!made) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// `mat` is a factory that is invoked only for a new object, so a reused ball skips the
        /// material lookup. Scale is the diameter: radius 0.3 gives 0.6.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!made) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        // A billboarded glow quad.
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (made)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Halo alpha is c.a × 0.85 × glowStrength, clamped. Alpha 0.75 with strength 1
                // gives 0.6375, which becomes part of the material key.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Added to `_billboards` on every call, whether the node is new or reused.
            _billboards.Add(go.transform);
            return go.transform;
        }

        // An electron sphere with a soft glow around it.
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            // The body's material colour is fixed. The `c` argument reaches the electron only
            // through the per-renderer tint that `ColorBall` applies.
            Transform node = Node(objName, parent, keep).transform;
            MeshRenderer body = Ball(node, "Body", radius, () => Lit("electron", Hex("4dabf7"), 0.92f, 0.05f, Hex("1c7ed6") * 0.9f), keep);
            // The glow quad is 6.5 times the radius: radius 0.1 gives 0.65.
            Transform glow = Glow(node, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = node, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            // Applies `c` at full brightness.
            ColorBall(b, c, 1f);
            return b;
        }

        // bright 0 still leaves a quarter of the colour; the glow follows the brightness.
        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Body colour is a blend from black toward `c` by 0.25 + 0.75 × bright: bright 0 gives
            // 0.25, 0.5 gives 0.625 and 1 gives 1. Emission and glow alpha both scale with bright
            // × glowStrength; the glow alpha at bright 1 and strength 1 is 0.35.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.35f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.35f * bright * glowStrength)));
        }

        // A billboarded label, set up once; afterwards only its text and colour change.
        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            TextMeshPro t = Get<TextMeshPro>(go);
            // Font, size, alignment, colour and text are set only when the node is created. The
            // font is assigned only if `banglaFont` is set.
            if (made)
            {
                if (banglaFont) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The rect is six sizes wide and 1.2 sizes tall: size 2 gives 12 × 2.4. `NoWrap`
                // with `Overflow` lets longer text spill past it.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
            }
            _billboards.Add(go.transform);
            return t;
        }

        /// <summary>
        /// Null-safe, and passes the text through `P` as `Label` does.
        /// </summary>
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        // A torus of radius r with a wider soft band ("Ring Glow") round it.
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            // `made` was read from the ring's own `Node` call before this second call overwrites
            // `_fresh`.
            GameObject glow = Node("Ring Glow", go.transform, keep);
            MeshFilter gf = Get<MeshFilter>(glow);
            MeshRenderer gr = Get<MeshRenderer>(glow);
            if (!made) return go;
            // The tube key rounds `r` to thousandths and `thick` to ten-thousandths: r 1.45 and
            // thick 0.02 give "1450_200". Rings that round alike share one mesh.
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 180, 10));
            mr.sharedMaterial = Unlit("ring_" + Key(c), c, false, null);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            // The glow band is 4.5 times as thick: 0.02 gives 0.09.
            gf.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 180, 8));
            // Glow alpha is 0.16 × glowStrength; the alpha of `c` is not used.
            Color gc = new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength));
            gr.sharedMaterial = Unlit("ringglow_" + Key(gc), gc, true, null);
            gr.shadowCastingMode = ShadowCastingMode.Off;
            return go;
        }

        // ---------- sky ----------
        void BuildBackdrop(Transform parent)
        {
            GameObject g = Node("Backdrop", parent);
            bool created = _fresh;
            MeshFilter mf = Get<MeshFilter>(g);
            MeshRenderer mr = Get<MeshRenderer>(g);
            // The material and scale are set on creation or when `_upgrade` is set. A queue of
            // 2990 draws the dome just before the Transparent queue.
            if (created || _upgrade)
            {
                g.transform.localScale = Vector3.one * 260f;
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default"))
                { name = "IonsBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            Color top = backgroundTop, bottom = backgroundBottom;
            // Reassigned on every call with a key built from the current colours, so changing
            // `backgroundTop` or `backgroundBottom` selects a different dome mesh.
            mf.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom), () => GradientDome(top, bottom));
            // Visibility follows the toggle on every rebuild.
            g.SetActive(showBackdrop);

            GameObject g2 = Node("Stars", parent);
            bool created2 = _fresh;
            MeshFilter smf = Get<MeshFilter>(g2);
            MeshRenderer smr = Get<MeshRenderer>(g2);
            if (created2)
            {
                smr.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default"))
                { name = "IonsStars", mainTexture = GlowTex });
                smr.shadowCastingMode = ShadowCastingMode.Off;
                smr.receiveShadows = false;
            }
            // The star mesh and its twinkle arrays are rebuilt on every call, then assigned again.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            g2.SetActive(showStars);
        }

        // All stars in one mesh, one quad a star facing the centre; a fixed seed gives the same sky.
        void BuildStarMesh()
        {
            // The fixed seed gives the same positions, sizes and phases on every rebuild. 650
            // stars make 2600 vertices and 3900 indices.
            var rng = new System.Random(23);
            const int n = 650;
            var verts = new Vector3[n * 4];
            var uvs = new Vector2[n * 4];
            var tris = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                // A uniform angle `a` with b = acos(2u − 1) spreads stars evenly over the sphere
                // instead of bunching them at the poles.
                float a = (float)rng.NextDouble() * 2f * Mathf.PI, b = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                // Star distances fall between 70 and 120 units.
                float rad = 70f + (float)rng.NextDouble() * 50f;
                Vector3 p = new Vector3(Mathf.Sin(b) * Mathf.Cos(a), Mathf.Cos(b), Mathf.Sin(b) * Mathf.Sin(a)) * rad;
                Vector3 n2 = -p.normalized;
                // `Vector3.up` is the helper axis unless the star is nearly overhead or underfoot
                // (|y| ≥ 0.9). There `Vector3.right` is used, so the cross product does not
                // collapse.
                Vector3 right = Vector3.Cross(n2, Mathf.Abs(n2.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 up = Vector3.Cross(n2, right);
                // Half-size runs from 0.18 to 0.40, so quads are 0.36 to 0.80 across.
                float half = 0.18f + (float)rng.NextDouble() * 0.22f;
                verts[i * 4] = p - right * half - up * half;
                verts[i * 4 + 1] = p - right * half + up * half;
                verts[i * 4 + 2] = p + right * half + up * half;
                verts[i * 4 + 3] = p + right * half - up * half;
                uvs[i * 4] = new Vector2(0, 0); uvs[i * 4 + 1] = new Vector2(0, 1);
                uvs[i * 4 + 2] = new Vector2(1, 1); uvs[i * 4 + 3] = new Vector2(1, 0);
                tris[i * 6] = i * 4; tris[i * 6 + 1] = i * 4 + 1; tris[i * 6 + 2] = i * 4 + 2;
                tris[i * 6 + 3] = i * 4; tris[i * 6 + 4] = i * 4 + 2; tris[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rng.NextDouble() * 2f * Mathf.PI;
                // Speeds run from 0.6 to 3.2 radians per second, and base brightness from 0.35 to
                // 1.0.
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IonsStars" });
            _starMesh.vertices = verts; _starMesh.uv = uvs; _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            // No colours are set on the mesh above; this first call fills them at time 0.
            TwinkleStars(0f);
        }

        // Each star's alpha follows its own sine, never below a quarter of its base brightness.
        void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null) return;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // `s` runs from 0 to 1. Brightness is base × (0.25 + 0.75·s²) × starBrightness.
                // For base 0.8, starBrightness 1 and s 0.5: 0.8 × 0.4375 = 0.35, stored as byte
                // 89.
                float s = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float v = _starBase[i] * (0.25f + 0.75f * s * s) * starBrightness;
                byte a = (byte)(Mathf.Clamp01(v) * 255);
                // All four corners share one colour with fixed RGB, so only the alpha twinkles.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = new Color32(230, 235, 255, a);
            }
            // The whole colour array is assigned back on every call.
            _starMesh.colors32 = _starCols;
        }
    }
}
