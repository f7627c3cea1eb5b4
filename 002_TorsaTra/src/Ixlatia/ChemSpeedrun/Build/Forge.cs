/*
 * Builds runtime scene pieces (primitives, mesh objects, line rings, lights, click colliders and a
 * grid texture) and parents or registers each object and asset through the SpawnScope passed in,
 * so that scope's teardown removes them. Materials go through SpawnScope.Material with a kind
 * prefix ("op:", "tr:", "un:", "grid:") added to the caller's key, so one key yields one shared
 * material per kind. The standard and unlit shaders are looked up lazily and held in static fields
 * shared by every Forge instance.
 */
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Build
{
    /// <summary>
    /// Single point of shape/material/decal construction for the whole suite.
    /// </summary>
    public class Forge
    {
        /// <summary>
        /// Owner of everything built here: objects are parented under it (its Root when no parent
        /// is given), and materials and textures are registered with it.
        /// </summary>
        public readonly SpawnScope Scope;

        public Forge(SpawnScope scope)
        {
            Scope = scope;
        }

        /// <summary>
        /// Looked up on first use and then reused by every Forge, since the fields are static.
        /// </summary>
        private static Shader _standard, _unlit;

        /// <summary>
        /// Shader.Find returns null when the named shader is not available, so the legacy diffuse
        /// shader is the second choice; that shader has no _Glossiness or _Metallic, which is why
        /// those writes go through TrySet.
        /// </summary>
        private static Shader Standard
        {
            get
            {
                if (_standard == null) _standard = Shader.Find("Standard");
                if (_standard == null) _standard = Shader.Find("Legacy Shaders/Diffuse");
                return _standard;
            }
        }

        /// <summary>
        /// Same lazy two-step lookup, falling back to the sprite shader when Unlit/Color is not
        /// found.
        /// </summary>
        private static Shader UnlitShader
        {
            get
            {
                if (_unlit == null) _unlit = Shader.Find("Unlit/Color");
                if (_unlit == null) _unlit = Shader.Find("Sprites/Default");
                return _unlit;
            }
        }

        /// <summary>
        /// Caches on key so every caller with the same key shares one material.
        /// </summary>
        public Material Opaque(string key, Color colour, float smoothness = 0.30f, float metallic = 0f)
        {
            // The factory runs only on a cache miss, so a later call with the same key but a
            // different colour, smoothness or metallic gets the first material unchanged.
            return Scope.Material("op:" + key, () =>
            {
                Material m = new Material(Standard) { name = "M_" + key, color = colour };
                TrySet(m, "_Glossiness", smoothness);
                TrySet(m, "_Metallic", metallic);
                EnableEmission(m);
                return m;
            });
        }

        /// <summary>
        /// Fade-mode material, cached on key.
        /// </summary>
        public Material Transparent(string key, Color colour, float smoothness = 0.9f)
        {
            // The "tr:" prefix keeps this cache apart from Opaque's, so Opaque("glass", …) and
            // Transparent("glass", …) yield two separate materials.
            return Scope.Material("tr:" + key, () =>
            {
                Material m = new Material(Standard) { name = "M_" + key, color = colour };
                TrySet(m, "_Glossiness", smoothness);
                TrySet(m, "_Metallic", 0f);
                MakeFade(m);
                EnableEmission(m);
                return m;
            });
        }

        public Material Unlit(string key, Color colour)
        {
            // Only the colour is applied; there is no gloss, metallic or emission setup on unlit
            // materials.
            return Scope.Material("un:" + key, () => new Material(UnlitShader) { name = "M_" + key, color = colour });
        }

        /// <summary>
        /// Standard-shader transparency settings.
        /// </summary>
        private static void MakeFade(Material m)
        {
            // Setting _Mode alone does not reconfigure the Standard shader at runtime; the blend
            // factors, depth-write flag, keywords and queue below are what make it render as Fade.
            m.SetFloat("_Mode", 2f);                      // Fade
            m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Depth writes are off so a faded surface does not hide transparent geometry drawn
            // behind it afterwards.
            m.SetInt("_ZWrite", 0);
            m.DisableKeyword("_ALPHATEST_ON");
            m.EnableKeyword("_ALPHABLEND_ON");
            m.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            // Queue 3000 is the Transparent queue, drawn after opaque geometry so alpha blending
            // has something to blend over.
            m.renderQueue = 3000;
        }

        private static void EnableEmission(Material m)
        {
            // Emission is switched on with a black colour, so it adds no light until
            // _EmissionColor is later set on the shared material.
            m.EnableKeyword("_EMISSION");
            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", Color.black);
        }

        private static void TrySet(Material m, string prop, float v)
        {
            if (m.HasProperty(prop)) m.SetFloat(prop, v);
        }

        /// <summary>
        /// Primitive child with optional collider strip.
        /// </summary>
        public GameObject Prim(PrimitiveType type, string name, Transform parent,
                               Vector3 localPos, Vector3 localScale, Material material,
                               bool keepCollider = false, Vector3 localEuler = default(Vector3))
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = name;
            // Parenting happens before the local position, rotation and scale are written, so
            // those values are relative to the parent, or to the scope's Root when parent is null.
            Scope.Adopt(go, parent);
            go.transform.localPosition = localPos;
            go.transform.localEulerAngles = localEuler;
            go.transform.localScale = localScale;
            Collider col = go.GetComponent<Collider>();
            // Every built-in primitive comes with a collider; it is dropped unless keepCollider is
            // set, so decorative pieces do not catch physics or raycasts.
            if (col != null && !keepCollider) Object.Destroy(col);
            Renderer rd = go.GetComponent<Renderer>();
            // A null material leaves the primitive's default material in place.
            if (rd != null && material != null) rd.sharedMaterial = material;
            return go;
        }

        public GameObject Cube(string name, Transform parent, Vector3 pos, Vector3 scale,
                               Material m, bool collider = false)
        { return Prim(PrimitiveType.Cube, name, parent, pos, scale, m, collider); }

        public GameObject Cylinder(string name, Transform parent, Vector3 pos, Vector3 scale,
                                   Material m, bool collider = false)
        { return Prim(PrimitiveType.Cylinder, name, parent, pos, scale, m, collider); }

        public GameObject Sphere(string name, Transform parent, Vector3 pos, Vector3 scale,
                                 Material m, bool collider = false)
        { return Prim(PrimitiveType.Sphere, name, parent, pos, scale, m, collider); }

        /// <summary>
        /// Quads made here never keep their collider.
        /// </summary>
        public GameObject Quad(string name, Transform parent, Vector3 pos, Vector3 scale,
                               Material m, Vector3 euler = default(Vector3))
        { return Prim(PrimitiveType.Quad, name, parent, pos, scale, m, false, euler); }

        /// <summary>
        /// Pivot parent plus a "mesh" child offset up by half its height, so scaling the mesh
        /// grows UPWARD from the placed base rather than sinking into it.
        /// </summary>
        public Transform BasePivot(PrimitiveType type, string name, Transform parent,
                                   Vector3 basePos, float radius, float height, Material material)
        {
            Transform pivot = Scope.New(name, parent).transform;
            pivot.localPosition = basePos;
            // Unity's built-in cylinder is two units tall while cube and sphere are one unit, so
            // the cylinder's Y scale is halved: for height 1 the Y scale is 0.5 and the mesh
            // centre sits at 0.5, putting its base on the pivot. X and Z use radius*2 because
            // these primitives are one unit across.
            float segs = (type == PrimitiveType.Cylinder) ? 2f : 1f;
            Prim(type, name + "_Mesh", pivot, new Vector3(0f, height * 0.5f, 0f),
                 new Vector3(radius * 2f, height / segs, radius * 2f), material);
            return pivot;
        }

        /// <summary>
        /// Object with a mesh filter and renderer, no collider.
        /// </summary>
        public GameObject FromMesh(string name, Transform parent, UnityEngine.Mesh mesh,
                                   Material material, Vector3 pos = default(Vector3), Vector3? scale = null,
                                   Vector3 euler = default(Vector3))
        {
            GameObject go = Scope.New(name, parent);
            go.transform.localPosition = pos;
            go.transform.localEulerAngles = euler;
            // A default Vector3 would be zero, which is why scale is nullable; null means unit
            // scale.
            go.transform.localScale = scale ?? Vector3.one;
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = material;
            return go;
        }

        public BoxCollider ClickBox(GameObject go, Vector3 size, Vector3 centre = default(Vector3))
        {
            // Reuses an existing BoxCollider, so repeated calls resize one collider instead of
            // stacking several.
            BoxCollider bc = go.GetComponent<BoxCollider>();
            if (bc == null) bc = go.AddComponent<BoxCollider>();
            bc.size = size;
            bc.center = centre;
            return bc;
        }

        /// <summary>
        /// Unlit LineRenderer ring in XZ or XY.
        /// </summary>
        public LineRenderer Circle(string name, Transform parent, float radius, Color colour,
                                   float width = 0.004f, int segments = 72, bool flatOnXZ = false)
        {
            LineRenderer lr = Scope.New<LineRenderer>(name, parent);
            lr.useWorldSpace = false;
            lr.loop = true;
            lr.positionCount = segments;
            lr.widthMultiplier = width;
            // The material key comes from the colour's RGBA hex, so rings of the same colour share
            // one unlit material; opaque red gives the cache key "un:ring:FF0000FF".
            lr.sharedMaterial = Unlit("ring:" + ColorUtility.ToHtmlStringRGBA(colour), colour);
            lr.startColor = lr.endColor = colour;
            lr.alignment = LineAlignment.View;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            for (int i = 0; i < segments; i++)
            {
                // Points are spaced evenly over a full turn; with the default 72 segments each
                // step is 5 degrees, and loop joins the last point back to the first, so no point
                // is repeated at 360.
                float a = (float)i / segments * Mathf.PI * 2f;
                float x = Mathf.Cos(a) * radius, y = Mathf.Sin(a) * radius;
                // flatOnXZ lays the ring in the ground plane by putting the sine term on Z instead
                // of Y.
                lr.SetPosition(i, flatOnXZ ? new Vector3(x, 0f, y) : new Vector3(x, y, 0f));
            }
            return lr;
        }

        public Light Directional(string name, Transform parent, Vector3 euler, float intensity, Color colour,
                                 LightShadows shadows = LightShadows.None)
        {
            Light l = Scope.New<Light>(name, parent);
            l.type = LightType.Directional;
            l.transform.localEulerAngles = euler;
            l.intensity = intensity;
            l.color = colour;
            l.shadows = shadows;
            return l;
        }

        /// <summary>
        /// Lattice texture. The lines are already in the texture, so the mesh only stretches.
        /// </summary>
        public Texture2D GridTexture(int pixels, int cells, Color line, Color background, int lineWidth = 2)
        {
            // No mip chain; Repeat wrap lets a material's tiling repeat the lattice across a
            // surface.
            Texture2D t = new Texture2D(pixels, pixels, TextureFormat.RGBA32, false);
            t.name = "T_Grid";
            t.wrapMode = TextureWrapMode.Repeat;
            t.filterMode = FilterMode.Bilinear;
            // Pixel size of one cell, with the divisor and the result both clamped to at least 1;
            // 512 pixels and 8 cells give 64, so with lineWidth 2 the rows and columns 0–1, 64–65,
            // 128–129 and so on take the line colour.
            int cell = Mathf.Max(1, pixels / Mathf.Max(1, cells));
            Color32[] px = new Color32[pixels * pixels];
            Color32 bg = background, ln = line;
            for (int y = 0; y < pixels; y++)
            {
                bool rowLine = (y % cell) < lineWidth;
                for (int x = 0; x < pixels; x++)
                {
                    bool colLine = (x % cell) < lineWidth;
                    // Row-major index; a pixel takes the line colour when it falls in either a
                    // horizontal or a vertical line band.
                    px[y * pixels + x] = (rowLine || colLine) ? ln : bg;
                }
            }
            t.SetPixels32(px);
            // Uploads the pixels without regenerating mipmaps and leaves the texture readable.
            t.Apply(false, false);
            return Scope.Track(t);
        }

        /// <summary>
        /// Fade-mode grid material, cached on key.
        /// </summary>
        public Material GridMaterial(string key, int cells, Color line, Color background, Vector2 tiling)
        {
            // The 512-pixel texture is built on every call, before the cache lookup; only the
            // material is cached per key.
            Texture2D tex = GridTexture(512, cells, line, background);
            return Scope.Material("grid:" + key, () =>
            {
                // A white main colour leaves the texture's own colours as they are, since the main
                // colour multiplies the texture.
                Material m = new Material(Standard) { name = "M_Grid_" + key, mainTexture = tex,
                                                      mainTextureScale = tiling, color = Color.white };
                TrySet(m, "_Glossiness", 0f);
                MakeFade(m);
                EnableEmission(m);
                return m;
            });
        }
    }
}
