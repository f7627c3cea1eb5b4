/*
 * Builds the lab's 3D circuit scene in code. Materials are made at runtime with shader fallbacks,
 * and procedural meshes and Unity primitives become Part objects under the _stage transform;
 * meters, arrows and text are then posed on those parts. Each Part is created inactive and
 * registered in _parts. The placement helpers such as Seg, Box, Ball and PlaceMeter all go through
 * Use, which marks the part used and activates it, so a part appears only once it has been posed.
 * Moving dots are not GameObjects: their spots are filled with SetDot and drawn by ShowDots with
 * GPU instancing. _stage must exist before any part is built, and _thinTorus must exist before
 * MakeMeter.
 */
namespace TorsaTra._SSC.Scripts.Physics.Chapter11 {
    using TorsaTra._SSC.Scripts.Physics.Chapter11.New;
    using DG.Tweening;
    using System.Collections.Generic;
    using System.Globalization;
    using TMPro;
    using TexDrawLib;
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.UI;

    [DefaultExecutionOrder(1000)]
    public partial class ResistorLab : MonoBehaviour
    {
        /// <summary>
        /// Shader property id that SetColor writes whenever the material has it; with the id below,
        /// this lets one call colour a material from whichever shader BaseMaterial ended up
        /// finding.
        /// </summary>
        private int _colorId;
        private int _legacyColorId;
        private Material _labelBackMat;
        /// <summary>
        /// Shared unit-diameter sphere, created lazily by MakeDots and used for every instanced dot
        /// and halo draw.
        /// </summary>
        private Mesh _ball;
        private Mesh _cone;
        private Mesh _torus;
        private Mesh _thinTorus;
        /// <summary>
        /// Tick strip mesh, built once by the first MakeMeter call and shared by every meter.
        /// </summary>
        private Mesh _dialTicks;
        private int _labelCount;
        [SerializeField] private RectTransform labelUI;
        private Transform _labelRoot;
        private Canvas _labelCanvas;
        private Sprite _roundFill;
        private Sprite _roundEdge;
        private float _labelBase;
        private Color _labelColor;
        private const int VisibleRows = 3;
        private ScrollRect _rowScroll;
        private RectTransform _rowViewport;
        private RectTransform _rowContent;
        private Scrollbar _rowBar;
        private CanvasGroup _resCg;
        private RectTransform _resRt;
        private Sequence _resSeq;
        private Canvas _canvas;
        private RectTransform _popRt;
        private RectTransform _popRow;
        private TextMeshProUGUI _popTitle;
        private TextMeshProUGUI _popUnit;
        private TextMeshProUGUI _popNote;
        private TMP_InputField _popInput;
        private string _sel;
        private float _popH;
        private float _popW;
        private Transform _stage;
        private Vector3 _look;
        private bool _stageReady;
        private float _xl;
        private float _xr;
        private float _zt;
        private float _zb;
        private float _gz;
        private float _lr;
        private float _sc;
        private int _wireCount;
        private int _jointCount;
        private ResistorLab.Part _batBody;
        private ResistorLab.Part _batBand;
        private ResistorLab.Part _batNub;
        private ResistorLab.Part _batLegA;
        private ResistorLab.Part _batLegB;
        private ResistorLab.Part _ohmBody;
        private ResistorLab.Part _ohmScreen;
        private ResistorLab.Part _swBase;
        private ResistorLab.Part _swPostA;
        private ResistorLab.Part _swPostB;
        private ResistorLab.Part _lever;
        private ResistorLab.Part _knob;
        private Material _knobMat;
        private ResistorLab.Part _fuseGlass;
        private ResistorLab.Part _fuseCapA;
        private ResistorLab.Part _fuseCapB;
        private ResistorLab.Part _fuseWire;
        private ResistorLab.Part _fuseBrokenA;
        private ResistorLab.Part _fuseBrokenB;
        private Material _fuseWireMat;
        private ResistorLab.Dots _sparks;
        private ResistorLab.Dots _electrons;
        private ResistorLab.Meter _amm;
        private ResistorLab.Meter _vm;
        private Material _leadMat;
        private ResistorLab.Part _openRing;
        private ResistorLab.Part _curShaft;
        private ResistorLab.Part _curHead;
        private bool _vmShown;
        private Vector2 _vmAt;
        private const float SwX = -2.6f;
        private const float FuseX = 1.7f;
        private const float AmmX = 3.05f;
        private const float BatL = -0.8f;
        private const float BatR = 0.8f;
        private Vector2 _pressAt;
        private bool _pressed;
        private const float YW = 0.15f;
        private const string ColA = "4ECDC4";
        private const string ColB = "5EE09B";
        private const string ColC = "FFD93D";
        private static readonly CultureInfo Inv;
        private static readonly Color Ink;
        private static readonly Color Muted;
        private static readonly Color Field;
        private static readonly Color Pos;
        private static readonly Color Force;
        private static readonly Color Cur;
        private static readonly Color Purple;
        private static readonly Color Gold;
        private static readonly Color Bad;
        private static readonly Color LabelBack;
        private static readonly Color ElectronGlow;
        private static readonly ResistorLab.Prob[] Problems;
        [Header("UI (found in this section when left empty)")]
        public TMP_Dropdown modeDropdown;
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private Image resultPanel;
        [SerializeField] private TextMeshProUGUI resultLabel;
        public Button playButton;
        public Button resetButton;
        [SerializeField] private TMP_FontAsset worldLabelFont;
        /// <summary>
        /// When left empty, BaseMaterial fills it with a generated, owned material, so later calls
        /// reuse that instead of searching for shaders again.
        /// </summary>
        [SerializeField] private Material baseMaterial;
        private int _extra;
        private bool _swap;
        private bool _hser;
        private bool _started;
        private int _probeA;
        private int _probeB;
        private int _stageStep;
        private float _stageS;
        private bool _playing;
        private float _playStart;
        private float _flow;
        private const float PlayTime = 9f;
        private VerticalLayoutGroup _rowGroup;
        private float _rowHeight;
        private float _questionSize;
        private float _givenSize;
        private double _req;
        private double _i;
        private double _vs;
        private double _rp;
        private double _vp;
        private int _p1;
        private int _p2;
        private Camera _cam;
        private const string SectionName = "Resistor Combination Lab";
        private static readonly Dictionary<string, string> HouseTex;
        private CurrentGraph _graph;

        /// <summary>
        /// Adds the object to _owned only when Unity's implicit bool says it is alive, and returns
        /// it unchanged so a constructor call can be wrapped inline.
        /// </summary>
        private T Own<T>(T obj) where T : Object
        {
            if (obj) _owned.Add(obj);
            return obj;
        }

        /// <summary>
        /// Tries the URP Lit shader, then Standard, then URP Unlit, and caches the resulting
        /// material in the serialized field so the search runs at most once.
        /// </summary>
        private Material BaseMaterial()
        {
            if (baseMaterial) return baseMaterial;
            var shader = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!shader) shader = LabShaders.Find("Standard");
            if (!shader) shader = LabShaders.Find("Universal Render Pipeline/Unlit");
            baseMaterial = Own(new Material(shader));
            return baseMaterial;
        }

        /// <summary>
        /// Each call copies the base material into a new owned instance. Metallic and smoothness
        /// are set only where the shader has those properties; _Glossiness covers the built-in
        /// Standard shader's name for smoothness.
        /// </summary>
        private Material NewLit(Color c, float metal, float smooth)
        {
            // Instancing is enabled on the copy so renderers sharing it can be batched.
            var mat = new Material(BaseMaterial()) { enableInstancing = true };
            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", metal);
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smooth);
            SetColor(mat, c);
            return Own(mat);
        }

        private Material Solid(Color c) { return Shiny(c, 0.10f, 0.55f); }

        /// <summary>
        /// Returns one cached material per colour and surface setting, so many parts with the same
        /// look share a single material.
        /// </summary>
        private Material Shiny(Color c, float metal, float smooth)
        {
            // The cache key packs metal and smooth into the alpha channel. For example, Solid on
            // an opaque colour gives alpha 1 + 0.10*10 + 0.55*100 = 57.
            var key = new Color(c.r, c.g, c.b, c.a + metal * 10f + smooth * 100f);
            if (_solids.TryGetValue(key, out var mat)) return mat;
            mat = NewLit(c, metal, smooth);
            _solids[key] = mat;
            return mat;
        }

        /// <summary>
        /// Not cached: every call makes a new emissive material, so its emission can be changed
        /// without touching other parts.
        /// </summary>
        private Material Glow(Color c, float strength)
        {
            var mat = NewLit(c, 0f, 0.8f);
            SetEmission(mat, c * strength);
            return mat;
        }

        /// <summary>
        /// Does nothing on a null material or on a shader without _EmissionColor. The GI flags are
        /// set to None so the emission only tints the surface and does not feed global
        /// illumination.
        /// </summary>
        private static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty("_EmissionColor")) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor("_EmissionColor", c);
        }

        /// <summary>
        /// Switches a lit or unlit URP material to its transparent surface mode: _Surface 1 is
        /// transparent, and _Blend 2 is additive while 0 is alpha blending. The destination factor
        /// is One for additive, so colours add up, and OneMinusSrcAlpha otherwise. Depth writes go
        /// off, and the Transparent render queue is what Shade later reads to treat the material as
        /// glass.
        /// </summary>
        private static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", additive ? (float)BlendMode.One : (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        /// <summary>
        /// Double-sided transparent lit material: culling is turned off so the back wall of a glass
        /// tube shows through the front.
        /// </summary>
        private Material Glass(Color c, float smooth = 0.95f)
        {
            var mat = NewLit(c, 0f, smooth);
            if (mat.HasProperty("_Cull")) mat.SetFloat("_Cull", (float)CullMode.Off);
            MakeTransparent(mat, false);
            return mat;
        }

        /// <summary>
        /// Additive unlit material for glows. It falls back to Overlay when URP Unlit is missing,
        /// and Overlay in turn falls back to Glass.
        /// </summary>
        private Material Halo(Color c)
        {
            var shader = LabShaders.Find("Universal Render Pipeline/Unlit");
            if (!shader) return Overlay(c);
            var mat = new Material(shader) { enableInstancing = true };
            MakeTransparent(mat, true);
            SetColor(mat, c);
            return Own(mat);
        }
        /// <summary>
        /// A null material is ignored; both colour ids are tried, so the call works whichever of
        /// them the shader exposes.
        /// </summary>
        private void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(_colorId)) mat.SetColor(_colorId, c);
            if (mat.HasProperty(_legacyColorId)) mat.SetColor(_legacyColorId, c);
        }

        /// <summary>
        /// Uses the sprite shader's main colour when that shader can be found; otherwise it returns
        /// an alpha-blended Glass material.
        /// </summary>
        private Material Overlay(Color c)
        {
            var shader = LabShaders.Find("Sprites/Default");
            return shader ? Own(new Material(shader) { color = c }) : Glass(c, 0.95f);
        }
        /// <summary>
        /// Turns off both casting and receiving of shadows for one renderer.
        /// </summary>
        private static void Quiet(Renderer r)
        {
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        /// <summary>
        /// Any material in the transparent queue or later counts as glass and neither casts nor
        /// receives shadows; a null material is treated as opaque.
        /// </summary>
        private static void Shade(Renderer r, Material mat)
        {
            var glass = mat && mat.renderQueue >= (int)RenderQueue.Transparent;
            r.shadowCastingMode = glass ? ShadowCastingMode.Off : ShadowCastingMode.On;
            r.receiveShadows = !glass;
        }

        /// <summary>
        /// Every part is registered in _parts and starts inactive. It becomes visible only once a
        /// placement helper calls Use on it.
        /// </summary>
        private ResistorLab.Part AddPart(GameObject go)
        {
            var part = new ResistorLab.Part { go = go };
            _parts.Add(part);
            go.SetActive(false);
            return part;
        }

        /// <summary>
        /// The collider is removed with DestroyImmediate, so it is gone at once rather than at the
        /// end of the frame. Parenting with worldPositionStays false makes all later positions
        /// local to _stage.
        /// </summary>
        private ResistorLab.Part Prim(PrimitiveType type, string name, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(_stage, false);
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            Shade(r, mat);
            return AddPart(go);
        }

        private ResistorLab.Part MeshPartOf(string name, Mesh mesh, Material mat)
        {
            var go = new GameObject(name);
            go.transform.SetParent(_stage, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            Shade(r, mat);
            return AddPart(go);
        }

        /// <summary>
        /// Skips the assignment when the material is unchanged, so shadow settings are not reset
        /// every frame. It expects a part that has a MeshRenderer, as built by Prim or MeshPartOf.
        /// </summary>
        private static void SetMat(ResistorLab.Part part, Material mat)
        {
            var r = part.go.GetComponent<MeshRenderer>();
            if (r.sharedMaterial == mat) return;
            r.sharedMaterial = mat;
            Shade(r, mat);
        }

        /// <summary>
        /// Sets the used flag on every call, but calls SetActive only when the object is actually
        /// inactive.
        /// </summary>
        private static Transform Use(ResistorLab.Part part)
        {
            part.used = true;
            if (!part.go.activeSelf) part.go.SetActive(true);
            return part.go.transform;
        }

        /// <summary>
        /// Stretches a Unity cylinder, which is 2 units tall with radius 0.5, between a and b. For
        /// a=(0,0,0) and b=(0,0,2): centre (0,0,1), rotation turns up to forward, scale (2r, 1,
        /// 2r). A zero-length segment keeps identity rotation, and a minimum Y scale of 0.0005
        /// stops the scale reaching zero.
        /// </summary>
        private static void Seg(ResistorLab.Part part, Vector3 a, Vector3 b, float radius)
        {
            var t = Use(part);
            var delta = b - a;
            var len = delta.magnitude;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = len > 1e-5f ? Quaternion.FromToRotation(Vector3.up, delta / len) : Quaternion.identity;
            t.localScale = new Vector3(radius * 2f, Mathf.Max(len * 0.5f, 0.0005f), radius * 2f);
        }

        /// <summary>
        /// The cube primitive is one unit on each side, so size is applied directly as the scale.
        /// </summary>
        private static void Box(ResistorLab.Part part, Vector3 centre, Vector3 size, Quaternion rot)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            t.localScale = size;
        }

        /// <summary>
        /// The sphere primitive has diameter 1, so the scale is twice the radius.
        /// </summary>
        private static void Ball(ResistorLab.Part part, Vector3 centre, float radius)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one * radius * 2f;
        }

        private static void Ring(ResistorLab.Part part, Vector3 centre, float scale, Quaternion rot)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            t.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Draws a shaft plus a cone head whose tip lands on b. For a=0 and b=(1,0,0): tail 0.68,
        /// head centre at 0.84, and since the cone is 0.32 tall its tip ends at 1.0. Below 0.05
        /// length nothing is touched, so both parts keep whatever pose they had before.
        /// </summary>
        private void Arrow(ResistorLab.Part shaft, ResistorLab.Part head, Vector3 a, Vector3 b)
        {
            var delta = b - a;
            var len = delta.magnitude;
            if (len < 0.05f) return;
            var dir = delta / len;
            var tail = Mathf.Max(0.01f, len - 0.32f);
            Seg(shaft, a, a + dir * tail, 0.045f);
            var t = Use(head);
            t.localPosition = a + dir * (tail + 0.16f);
            t.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
            t.localScale = new Vector3(0.26f, 0.32f, 0.26f);
        }

        /// <summary>
        /// UV sphere of radius 0.5 with (lon+1)*(lat+1) vertices; the seam column is duplicated,
        /// and every pole row repeats one point. It has 2*lon*lat triangles, so (14, 9) gives 150
        /// vertices and 252 triangles.
        /// </summary>
        private static Mesh SphereMesh(int lon, int lat)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (var y = 0; y <= lat; y++)
            {
                var v = Mathf.PI * y / lat;
                for (var x = 0; x <= lon; x++)
                {
                    var u = 2f * Mathf.PI * x / lon;
                    verts.Add(new Vector3(Mathf.Sin(v) * Mathf.Cos(u), Mathf.Cos(v), Mathf.Sin(v) * Mathf.Sin(u)) * 0.5f);
                }
            }

            for (var y = 0; y < lat; y++)
            {
                for (var x = 0; x < lon; x++)
                {
                    // a is the vertex at this ring and column, and b is the same column on the
                    // next ring down.
                    var a = y * (lon + 1) + x;
                    var b = a + lon + 1;
                    tris.Add(a); tris.Add(a + 1); tris.Add(b);
                    tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                }
            }

            var mesh = new Mesh { name = "LabBall" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Cone with apex at y 0.5 and base centre at y -0.5 over 16 rim vertices. Each step adds
        /// one side triangle and one base triangle. Side and cap share rim vertices, so
        /// RecalculateNormals averages across that edge.
        /// </summary>
        private static Mesh ConeMesh()
        {
            const int sides = 16;
            var verts = new List<Vector3> { new Vector3(0f, 0.5f, 0f), new Vector3(0f, -0.5f, 0f) };
            var tris = new List<int>();
            for (var i = 0; i < sides; i++)
            {
                var u = i * Mathf.PI * 2f / sides;
                verts.Add(new Vector3(Mathf.Cos(u) * 0.5f, -0.5f, Mathf.Sin(u) * 0.5f));
            }

            for (var i = 0; i < sides; i++)
            {
                var a = 2 + i;
                // The modulo closes the rim: the last side joins back to vertex 2.
                var b = 2 + (i + 1) % sides;
                tris.Add(0); tris.Add(b); tris.Add(a);
                tris.Add(1); tris.Add(a); tris.Add(b);
            }

            var mesh = new Mesh { name = "LabCone" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Torus lying in the XZ plane, where radius reaches the tube's centre line. There are
        /// segments*sides vertices and no duplicated seam, because both indices wrap with modulo
        /// when the triangles are built.
        /// </summary>
        private static Mesh TorusMesh(float radius, float tube, int segments, int sides)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (var i = 0; i < segments; i++)
            {
                var u = i * Mathf.PI * 2f / segments;
                var along = new Vector3(Mathf.Cos(u), 0f, Mathf.Sin(u));
                for (var j = 0; j < sides; j++)
                {
                    var v = j * Mathf.PI * 2f / sides;
                    verts.Add(along * (radius + tube * Mathf.Cos(v)) + Vector3.up * (tube * Mathf.Sin(v)));
                }
            }

            for (var i = 0; i < segments; i++)
            {
                var ni = (i + 1) % segments;
                for (var j = 0; j < sides; j++)
                {
                    var nj = (j + 1) % sides;
                    var a = i * sides + j;
                    var b = ni * sides + j;
                    var c = ni * sides + nj;
                    var d = i * sides + nj;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(a); tris.Add(d); tris.Add(c);
                }
            }

            var mesh = new Mesh { name = "LabRing" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // Position on the sweeping dial as 0 to 1 of its arc: 0 pointing left,
        // 1 pointing right, 0.5 pointing straight up. Flat dial.
        private static Vector3 DialDir(float frac)
        {
            // At frac 0 the angle is 0.9 rad, giving about (-0.78, 0, 0.62); 0.5 gives (0, 0, 1);
            // 1 gives about (0.78, 0, 0.62). The whole arc therefore spans 1.8 rad, about 103
            // degrees.
            var angle = 0.9f - 1.8f * frac;
            return new Vector3(-Mathf.Sin(angle), 0f, Mathf.Cos(angle));
        }

        // Major ticks at 0/25/50/75/100 per cent and minor ticks every 5 per
        // cent, each a short width x depth strip along its radial so it can be
        // rotated into place. Flat on the dial face, no collider.
        private static Mesh TickMesh()
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            const int spokes = 20;
            const float dialR = 0.215f;
            // The loop runs 21 times, from i=0 to 20, so the last tick sits exactly on the right
            // end; i = 0, 5, 10, 15 and 20 are the major ones.
            for (var i = 0; i <= spokes; i++)
            {
                var major = i % 5 == 0;
                var dir = DialDir(i / (float)spokes);
                // Every strip runs inward from dialR to this radius, so a major tick is 0.065 long
                // and a minor one 0.035.
                var outer = major ? 0.15f : 0.18f;
                const float innerR = dialR;
                var halfW = (major ? 0.012f : 0.007f) * 0.5f;
                // A perpendicular to the spoke within the dial plane, scaled to half the strip
                // width.
                var side = new Vector3(dir.z, 0f, -dir.x) * halfW;
                var o = verts.Count;
                verts.Add(dir * outer - side);
                verts.Add(dir * outer + side);
                verts.Add(dir * innerR + side);
                verts.Add(dir * innerR - side);
                tris.Add(o); tris.Add(o + 1); tris.Add(o + 2);
                tris.Add(o); tris.Add(o + 2); tris.Add(o + 3);
                // The same quad is added again with reversed winding, so it is visible from either
                // side.
                tris.Add(o); tris.Add(o + 2); tris.Add(o + 1);
                tris.Add(o); tris.Add(o + 3); tris.Add(o + 2);
            }

            var mesh = new Mesh { name = "LabDialTicks" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            // Normals are set to straight up by hand. With both windings present, recalculated
            // normals would average opposite faces and cancel out.
            var ups = new Vector3[verts.Count];
            for (var i = 0; i < ups.Length; i++) ups[i] = Vector3.up;
            mesh.normals = ups;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Builds the shared sphere on first use. Instancing must be on for RenderMeshInstanced to
        /// accept the material. The arrays are sized to count once, and the halo matrices exist
        /// only when a halo material is given.
        /// </summary>
        private ResistorLab.Dots MakeDots(int count, Material mat, Material halo = null, float haloScale = 1.8f)
        {
            if (!_ball) _ball = Own(SphereMesh(14, 9));
            mat.enableInstancing = true;
            return new ResistorLab.Dots
            {
                mat = mat,
                halo = halo,
                haloScale = haloScale,
                count = count,
                spots = new Vector4[count],
                matrices = new Matrix4x4[count],
                haloMatrices = halo ? new Matrix4x4[count] : null
            };
        }

        /// <summary>
        /// Packs the centre into xyz and the radius into w; a radius of zero or less hides that dot
        /// in ShowDots.
        /// </summary>
        private static void SetDot(ResistorLab.Dots dots, int i, Vector3 c, float r)
        {
            dots.spots[i] = new Vector4(c.x, c.y, c.z, r);
        }

        /// <summary>
        /// Immediate-mode draw that shows only for the current frame, so it has to run every frame.
        /// Visible dots are packed into the first n matrix slots, and the halo uses the same slots
        /// scaled by haloScale. A radius of 0.05 gives a mesh scale of 0.1, and with haloScale 1.8
        /// a halo scale of 0.18.
        /// </summary>
        private void ShowDots(ResistorLab.Dots dots)
        {
            var stage = _stage.localToWorldMatrix;
            var n = 0;
            for (var i = 0; i < dots.count; i++)
            {
                var s = dots.spots[i];
                if (s.w <= 0f) continue;
                var local = new Vector3(s.x, s.y, s.z);
                dots.matrices[n] = stage * Matrix4x4.TRS(local, Quaternion.identity, Vector3.one * (s.w * 2f));
                if (dots.halo)
                {
                    dots.haloMatrices[n] = stage * Matrix4x4.TRS(local, Quaternion.identity, Vector3.one * (s.w * 2f * dots.haloScale));
                }

                n++;
            }

            if (n == 0) return;
            // A fixed 60-unit box around the stage is used for culling instead of the real extent
            // of the dots.
            var bounds = new Bounds(_stage.position, Vector3.one * 60f);
            var props = new RenderParams(dots.mat)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };

            Graphics.RenderMeshInstanced(in props, _ball, 0, dots.matrices, n);
            if (!dots.halo) return;
            var halo = new RenderParams(dots.halo)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };

            Graphics.RenderMeshInstanced(in halo, _ball, 0, dots.haloMatrices, n);
        }
        /// <summary>
        /// World-space TextMeshPro label in a fixed 0.5 by 0.15 rect, centred and unwrapped. Like
        /// other parts, it stays inactive until PlaceFaceText poses it.
        /// </summary>
        private ResistorLab.Part FaceText(string name, float size)
        {
            var go = new GameObject(name);
            go.transform.SetParent(_stage, false);
            var tmp = go.AddComponent<TextMeshPro>();
            tmp.fontSize = size;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.color = new Color32(0x1A, 0x26, 0x3A, 255);
            tmp.fontStyle = FontStyles.Bold;
            tmp.rectTransform.sizeDelta = new Vector2(0.5f, 0.15f);
            tmp.text = string.Empty;
            return AddPart(go);
        }

        private static void PlaceFaceText(ResistorLab.Part part, Vector3 local, string text)
        {
            var t = Use(part);
            t.localPosition = local;
            // TextMeshPro faces local +Z, so tip it face-up like a label.
            t.localRotation = Quaternion.Euler(90f, 0f, 0f);
            t.localScale = Vector3.one;
            var tmp = part.go.GetComponent<TextMeshPro>();
            // Text is assigned only when it changes, so the label is not marked dirty and
            // re-meshed on every call.
            if (tmp.text != text) tmp.text = text;
        }

        /// <summary>
        /// Infinity prints as the infinity sign. Values of 10 or more are rounded to whole numbers,
        /// so 12.4 gives "12"; smaller values keep at most one decimal, so 2.46 gives "2.5" and 3.0
        /// gives "3". The invariant culture keeps the decimal point fixed.
        /// </summary>
        private static string Short(double v)
        {
            if (double.IsInfinity(v)) return "∞";
            var d = v >= 10d ? "0" : "0.#";
            return v.ToString(d, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates all the pieces of one meter: body, face, needle, ring, ticks and three labels.
        /// _thinTorus must already be built. The ring gets its own uncached material, so
        /// recolouring one meter's ring leaves other parts alone.
        /// </summary>
        private ResistorLab.Meter MakeMeter(string name, Color ring)
        {
            if (!_dialTicks) _dialTicks = Own(TickMesh());
            var m = new ResistorLab.Meter
            {
                body = Prim(PrimitiveType.Cube, name + "Body", Shiny(new Color32(0x1A, 0x26, 0x3A, 255), 0.6f, 0.75f)),
                face = Prim(PrimitiveType.Cylinder, name + "Face", Shiny(new Color32(0xF2, 0xF5, 0xFA, 255), 0f, 0.9f)),
                ringMat = NewLit(ring, 0.8f, 0.8f),
                needle = Prim(PrimitiveType.Cube, name + "Needle", Solid(new Color32(0xFF, 0x3B, 0x3B, 255))),
            };

            m.ring = MeshPartOf(name + "Ring", _thinTorus, m.ringMat);
            m.ticks = MeshPartOf(name + "Ticks", _dialTicks, Solid(new Color32(0x1A, 0x26, 0x3A, 255)));
            m.unitText = FaceText(name + "Unit", 0.9f);
            m.lowText = FaceText(name + "Low", 0.55f);
            m.highText = FaceText(name + "High", 0.55f);
            return m;
        }

        /// <summary>
        /// Poses one meter at stage position (x, z). The body is 0.5 tall and centred at 0.25, so
        /// its top is at 0.5; the face cylinder spans 0.5 to 0.54, with the ring on its top.
        /// </summary>
        private void PlaceMeter(ResistorLab.Meter m, float x, float z, float frac, string unit, string high)
        {
            Box(m.body, L(x, 0.25f, z), new Vector3(0.9f, 0.5f, 0.62f), Quaternion.identity);
            Seg(m.face, L(x, 0.5f, z), L(x, 0.54f, z), 0.24f);
            Ring(m.ring, L(x, 0.54f, z), 1f, Quaternion.identity);
            // Uses the same angle as DialDir, so the needle lines up with the ticks. The clamp
            // pins readings outside 0 to 1 to the ends of the arc.
            var deg = (0.9f - 1.8f * Mathf.Clamp01(frac)) * Mathf.Rad2Deg;
            // Needle: a thin tab laid flat on the dial, pivoting about the face centre.
            var nt = Use(m.needle);
            // A yaw of -deg turns forward onto DialDir(frac). For frac 0, deg is about 51.6, and
            // the needle points to about (-0.78, 0, 0.62).
            var nrot = Quaternion.Euler(0f, -deg, 0f);
            nt.localRotation = nrot;
            // The needle is 0.2 long, so shifting it 0.1 along its direction puts one end on the
            // pivot.
            nt.localPosition = L(x, 0.56f, z) + nrot * new Vector3(0f, 0f, 0.1f);
            nt.localScale = new Vector3(0.02f, 0.02f, 0.2f);
            // Dial ring + ticks flat on the face with the labels at the two ends of the arc.
            var dc = L(x, 0.543f, z);
            var tt = Use(m.ticks);
            tt.localPosition = dc;
            tt.localRotation = Quaternion.identity;
            tt.localScale = Vector3.one;
            PlaceFaceText(m.unitText, dc + new Vector3(0f, 0.001f, -0.1f), unit);
            // The end labels sit at radius 0.115, inside the tick band that starts at 0.15.
            PlaceFaceText(m.lowText, dc + DialDir(0f) * 0.115f + new Vector3(0f, 0.001f, 0f), "0");
            PlaceFaceText(m.highText, dc + DialDir(1f) * 0.115f + new Vector3(0f, 0.001f, 0f), high);
        }

        /// <summary>
        /// Splits a 0xRRGGBB integer into channels; for example 0x336699 gives (0.2, 0.4, 0.6) with
        /// the given alpha.
        /// </summary>
        private static Color Hex(uint rgb, float alpha = 1f)
        {
            return new Color((rgb >> 16 & 0xFF) / 255f, (rgb >> 8 & 0xFF) / 255f, (rgb & 0xFF) / 255f, alpha);
        }

        /// <summary>
        /// Only the background alpha and the size multiplier vary; the text colours, sub size and
        /// padding are the same for every label.
        /// </summary>
        private static ResistorLab.LabelLook Lbl(float alpha, float size)
        {
            return new ResistorLab.LabelLook
            {
                back = new Color(8f / 255f, 18f / 255f, 31f / 255f, alpha),
                sub = Hex(0x9fb3d1),
                light = Hex(0xdce8f7),
                size = size,
                subSize = 0.85f,
                pad = new Vector2(7f, 1f)
            };
        }

        /// <summary>
        /// The rules are checked in order, and the first match wins. "rl" keys get a small, lighter
        /// back, "bx" keys and "swapcap" get a bordered back, "phase" gets a larger bordered back,
        /// and "nl" and "ml" get a fully transparent back. A short list of fixed keys gets the
        /// small size, and any other key gets alpha 0.72 at size 1. key must not be null.
        /// </summary>
        private static ResistorLab.LabelLook LookFor(string key, float sizeMul)
        {
            if (key.StartsWith("rl")) return Lbl(0.6f, 0.9230769f);
            if (key.StartsWith("bx") || key == "swapcap")
            {
                var m = Lbl(0.72f, 1f);
                m.border = Hex(0xFFC857);
                m.sub = Hex(0xFFC857, 0.85f);
                return m;
            }

            if (key == "phase")
            {
                var ph = Lbl(0.82f, 1.0769231f);
                ph.border = Hex(0x2A3E63);
                ph.pad = new Vector2(10f, 4f);
                return ph;
            }

            if (key.StartsWith("nl") || key.StartsWith("ml")) return Lbl(0f, 1.1538461f);
            var small = key == "sw" || key == "fuse" || key == "open" || key == "gnd" || key == "cur" || key == "hint";
            return Lbl(0.72f, small ? 0.9230769f : 1f);
        }
    }
}
