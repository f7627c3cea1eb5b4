/*
 * Builds and caches the lab's generated assets and scene objects. Meshes, textures, sprites and
 * materials are created once per string key in _assets, flagged DontSave and recorded in _owned.
 * Material helpers write both URP and legacy property names, so either shader family works. Make
 * and its wrappers (Node, MeshObj, Ball, Glow) reuse an existing named child where they can,
 * matched by how many times that name was requested under the same parent, and set _fresh so the
 * wrappers only configure an object when it was newly created.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    // The lab's scene kit (owned assets, colours, text pass, cached meshes and materials, named
    // nodes, balls and glows).
    public partial class MatterLab
    {
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            // A null or destroyed object is returned untouched and not recorded.
            if (!obj) return obj;
            // DontSave keeps generated objects out of the saved scene, and _owned records every
            // such object.
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        private static Color Hex(string h, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            // The given alpha always replaces any alpha in the string.
            c.a = a;
            return c;
        }

        private static Color Fade(Color c, float a)
        {
            // Multiplies rather than replaces: alpha 0.8 faded by 0.5 gives 0.4.
            c.a *= a;
            return c;
        }

        private static string Key(Color c)
        {
            // The key includes alpha, so colours that differ only in alpha get separate cached
            // materials.
            return ColorUtility.ToHtmlStringRGBA(c);
        }

        private static string P(string s)
        {
            return Utilities.TextRenderSystem.MultiLangText.Process(s);
        }

        private T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            // A missing, destroyed or differently typed entry falls through, and the rebuilt
            // object overwrites the key.
            if (_assets.TryGetValue(key, out var found) && found is T hit && hit) return hit;
            var made = Own(make());
            _assets[key] = made;
            return made;
        }

        private Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border = 0f)
        {
            if (_assets.TryGetValue(key, out var found) && found is Sprite hit && hit) return hit;
            var tex = makeTex();
            // The pivot is centred at 100 pixels per unit, and the same border on all four sides
            // lets the sprite be used as a sliced image.
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f),
                100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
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
        /// The profile closes at radius 0 top and bottom, giving a capped cylinder of height 1 and
        /// radius 0.5.
        /// </summary>
        private Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder", new[]
        {
            new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f)
        }, 48));

        private Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0f, 0f), new Vector2(0.3f, 0.015f), new Vector2(0.44f, 0.09f), new Vector2(0.5f, 0.2f),
            new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f), new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f)
        }, 64));

        // spins a 2D profile (x = radius, y = height) around the Y axis
        private static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            // Each profile segment gets its own ring of vertices, so normals are flat per segment
            // and corners stay hard. A seg+1 column repeats the seam, so the vertex count is
            // (points-1)*(seg+1)*2; for CylMesh that is 3*49*2 = 294.
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            for (int s = 0; s < prof.Length - 1; s++)
            {
                var p0 = prof[s];
                var p1 = prof[s + 1];
                var edge = p1 - p0;
                // This rotates the edge a quarter turn. The wall edge (0, 1) gives the outward
                // normal (1, 0), and the bottom edge (0.5, 0) gives (0, -1), pointing down.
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
                    // Columns k and k+1 of a strip form a quad split into two triangles. Within
                    // each pair, the even index is the p0 vertex and the odd index is the p1
                    // vertex.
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
            // Falls back to the built-in Standard shader when URP Lit cannot be found.
            var shader = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!shader) shader = LabShaders.Find("Standard");
            return new Material(shader);
        }

        private static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both names are tried because which one exists depends on the shader found.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        private static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            // Without the _EMISSION keyword the emission colour has no visible effect.
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        private static void MakeTransparent(Material mat, bool additive = false)
        {
            // In URP, _Surface 1 means transparent and _Blend 2 means additive (0 is alpha).
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend"))
                mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            // Depth writes are off and the queue is 3000, so these draw with the transparent
            // objects after opaques.
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = 3000;
        }

        private Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The material is cached by key, but Polish re-applies smoothness, metallic and
            // emission on every call. The colour is only set when the material is first built.
            return Polish(Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                // _Glossiness is the Standard shader's name for smoothness.
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            }), smooth, metal, emission);
        }

        private static Material Polish(Material m, float smooth, float metal, Color emission)
        {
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
            // Unlike Lit, a later call with the same key returns the first material unchanged,
            // whatever colour or smoothness is passed.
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
            // Cached by key only: colour, texture and blend apply just when the key is first
            // built.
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

        private Material Halo(Color c)
        {
            // Each distinct colour gets its own additive material using the shared glow texture.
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
            // One property block is reused. Reading the renderer's block first keeps its other
            // overrides, and the shared material is never changed.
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
            // The slot is the parent's instance id plus the name, and _occ counts calls per slot.
            // For example, the third "Ball" request under one parent has seen = 2 and returns the
            // third kept child named "Ball".
            string slot = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(slot, out int seen);
            _occ[slot] = seen + 1;
            if (keep)
            {
                int n = 0;
                foreach (Transform child in parent)
                {
                    // DontSave children, the non-kept ones, are never reused.
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (n++ == seen)
                    {
                        _fresh = false;
                        return child.gameObject;
                    }
                }
            }
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // Layer 5 is Unity's built-in UI layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // _sceneChanged is raised only for newly created kept objects.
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
            // _fresh is read straight after Node, since any later Make call would overwrite it.
            bool made = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A reused object keeps its existing scale, mesh and material.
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
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            // The material is passed as a factory, so it is only built when the ball is new.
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
                // Alpha is scaled by 0.85 × glowStrength and clamped. For example, alpha 1 with
                // glowStrength 1 gives 0.85, and the result keys its own halo material.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // The transform is added on every call, whether the object was new or reused.
            _billboards.Add(go.transform);
            return go.transform;
        }
    }
}
