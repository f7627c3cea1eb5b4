/*
 * Builds the 3D lab scene for a MonoBehaviour that runs after scripts with a lower execution
 * order, and holds its state. The helpers here create materials from one base shader: flat colours
 * are cached by colour and surface values, while glow, glass and halo materials are made new on
 * each call. They also generate sphere, cone, torus and dial-tick meshes, and create stage parts.
 * Every created Unity object goes through Own into _owned. Prim and MeshPartOf parent new parts
 * under _stage and register them hidden in _parts, then Seg, Box, Ball, Ring and the meter and
 * text placers activate and position them through Use, so _stage must exist first. Dots keep
 * per-dot positions that ShowDots turns into instanced draw calls.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    [DefaultExecutionOrder(1000)]
    public partial class EnergyLab : MonoBehaviour
    {
        /// <summary>
        /// The IDs are hashed once. SetColor writes both so that URP shaders (_BaseColor) and
        /// built-in or sprite shaders (_Color) all take the colour.
        /// </summary>
        private int _colorId = Shader.PropertyToID("_BaseColor");
        private int _legacyColorId = Shader.PropertyToID("_Color");

        private Material _labelBackMat;
        private Mesh _ball, _cone, _torus, _thinTorus, _dialTicks;

        private int _labelCount;
        [SerializeField] private RectTransform labelUI;
        private Transform _labelRoot;
        private Canvas _labelCanvas;
        private Sprite _roundFill, _roundEdge;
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

        private const float RY = 3.3f;
        private const float RZ = -3.05f;
        private const float RailX = 4.6f;
        private const float BoardX = -4.7f;
        private const float BoardY = 1.7f;
        private const float BoardZ = -1.6f;

        private Part _floor, _backWall, _leftWall, _window, _sun, _sill;
        private Part _skirtBack, _skirtLeft, _corniceBack, _corniceLeft;
        private Part _rug, _rugInner;
        private Part _sofaBase, _sofaBack, _sofaArmA, _sofaArmB, _sofaCushA, _sofaCushB;
        private Part _art, _artFrame;
        private Part _curtainA, _curtainB;
        private Part _pot, _plant;
        private Light _sunLight;

        private Part _slab, _parapetA, _parapetB, _poleA, _poleB, _capA, _capB;
        private Material _skyMat, _sunMat;

        private int _wireCount;
        private Part _wireL, _wireN;
        private Part _boardBox, _boardDoor, _boardScreen, _boardFuse, _boardLever;
        private Material _leverMat;

        private Bulb3 _hero;
        private Part _heroStand, _heroSock;

        private Part _fridgeBody, _fridgeTop, _fridgeGap, _fridgeHandleA, _fridgeHandleB;
        private Part _fridgeLed;
        private Material _fridgeLedMat;

        private Part _ironTop, _ironBody, _ironPlate, _ironHandle;
        private Material _plateMat;

        private Dots _electrons;
        private Light _roomLight;
        private Mesh _glassMesh, _motorMesh, _quad;
        private Texture2D _radial;
        private float _flow;
        private int _lightsUsed;
        private Vector2 _pressAt;
        private bool _pressed;

        /// <summary>
        /// The invariant culture keeps '.' as the decimal separator whatever the device locale is.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private const string ColA = "4ECDC4";
        private const string ColB = "5EE09B";
        private const string ColC = "FFD93D";

        private static readonly Color Ink = new Color32(26, 38, 58, 255);
        private static readonly Color Muted = new Color32(145, 153, 170, 255);
        private static readonly Color Field = new Color32(12, 22, 38, 255);
        private static readonly Color Pos = Hex(0x4ECDC4);
        private static readonly Color Neg = Hex(0xB0B9C7);
        private static readonly Color Force = new Color32(199, 166, 255, 255);
        private static readonly Color Gold = Hex(0xFFD93D);
        private static readonly Color Bad = new Color32(255, 59, 59, 255);
        private static readonly Color MeterInk = new Color32(242, 245, 250, 255);
        private static readonly Color LabelBack = new Color(0.18f, 0.23f, 0.3f, 0.78f);
        private static readonly Color ElectronGlow = new Color(0.5f, 0.86f, 1f);

        private const float FanStart = 6f;
        private const float BulbStart = 18f;

        private static readonly Tab[] Tabs;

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
        [SerializeField] private Material baseMaterial;

        private bool _led = true;

        private bool _started;
        private bool _playing;
        private float _playStart;

        private VerticalLayoutGroup _rowGroup;
        private float _rowHeight;
        private float _questionSize;
        private float _givenSize;

        private double _rb, _is, _ps, _ip, _r, _ires, _rf, _ptot, _rcold;
        private double _if, _itot, _w1, _w2, _w, _w2o, _bPeff, _fT, _bT;
        private Camera _cam;

        private const string SectionName = "Energy expended Lab";

        private static readonly string[] DevKeys;
        private static readonly string[] DevNames;

        private TorsaTra._SSC.Scripts.Physics.Chapter11.New.CurrentGraph _graph;

        /// <summary>
        /// Adds a live Unity object to _owned and returns it unchanged, so a constructor call can
        /// be wrapped inline. A null or destroyed object is returned without being recorded.
        /// </summary>
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            if (obj) { _owned.Add(obj); }
            return obj;
        }

        // The shader is found once; every material is built from it.
        private Material BaseMaterial()
        {
            // A material assigned in the Inspector takes priority. Otherwise the shaders are tried
            // in this order: URP Lit, then Standard, then URP Unlit. The result is stored in
            // baseMaterial, so later calls skip the search.
            if (baseMaterial) { return baseMaterial; }

            UnityEngine.Shader shader = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!shader) { shader = LabShaders.Find("Standard"); }
            if (!shader) { shader = LabShaders.Find("Universal Render Pipeline/Unlit"); }

            baseMaterial = Own(new Material(shader));
            return baseMaterial;
        }

        private Material NewLit(Color c, float metal, float smooth)
        {
            // Copies the base material's shader and values, then enables instancing so renderers
            // sharing it can be batched. Each property is set only if the shader has it: URP reads
            // _Smoothness, Standard reads _Glossiness, and both get the same value.
            Material mat = new Material(BaseMaterial()) { enableInstancing = true };
            if (mat.HasProperty("_Metallic")) { mat.SetFloat("_Metallic", metal); }
            if (mat.HasProperty("_Smoothness")) { mat.SetFloat("_Smoothness", smooth); }
            if (mat.HasProperty("_Glossiness")) { mat.SetFloat("_Glossiness", smooth); }
            SetColor(mat, c);
            return Own(mat);
        }

        private Material Solid(Color c)
        {
            // Most flat parts share a handful of colours; keyed by colour, metallic and
            // smoothness folded into the spare alpha (nothing in a solid colour reads alpha) so
            // the plain look still shares a material and the shiny ones stay distinct from it.
            return Shiny(c, 0.1f, 0.55f);
        }

        private Material Shiny(Color c, float metal, float smooth)
        {
            // Metallic and smoothness are added into the key's alpha. For example, Solid on an
            // opaque colour gives 1 + 0.1·10 + 0.55·100 = 57, while Shiny(c, 0.6, 0.75) gives 1 +
            // 6 + 75 = 82. Equal arguments return the same shared material, so editing it changes
            // every part that uses it.
            Color key = new Color(c.r, c.g, c.b, c.a + metal * 10f + smooth * 100f);
            if (_solids.TryGetValue(key, out Material mat)) { return mat; }
            mat = NewLit(c, metal, smooth);
            _solids[key] = mat;
            return mat;
        }

        private Material Glow(Color c, float strength)
        {
            // Not cached, so each call creates its own material. The emission is the colour times
            // strength, and a strength above 1 pushes it into HDR.
            Material mat = NewLit(c, 0f, 0.8f);
            SetEmission(mat, c * strength);
            return mat;
        }

        private static void SetEmission(Material mat, Color c)
        {
            // Does nothing for a null material or a shader without emission. The _EMISSION keyword
            // has to be on for Lit or Standard to read the colour, and flag None keeps the glow
            // out of global illumination.
            if (!mat || !mat.HasProperty("_EmissionColor")) { return; }

            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor("_EmissionColor", c);
        }

        private static void MakeTransparent(Material mat, bool additive)
        {
            // Switching URP to transparent needs the surface value, blend factors, keywords and
            // queue set together. In UnityEngine.Rendering.BlendMode, 5 is SrcAlpha, 10 is
            // OneMinusSrcAlpha and 1 is One. So additive blends SrcAlpha+One, and otherwise
            // SrcAlpha+OneMinusSrcAlpha.
            if (mat.HasProperty("_Surface")) { mat.SetFloat("_Surface", 1f); }
            if (mat.HasProperty("_Blend")) { mat.SetFloat("_Blend", additive ? 2f : 0f); }
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) { mat.SetFloat("_SrcBlend", 5f); }
            if (mat.HasProperty("_DstBlend")) { mat.SetFloat("_DstBlend", additive ? 1f : 10f); }
            if (mat.HasProperty("_SrcBlendAlpha")) { mat.SetFloat("_SrcBlendAlpha", 1f); }
            if (mat.HasProperty("_DstBlendAlpha")) { mat.SetFloat("_DstBlendAlpha", 10f); }
            // With depth writes off, a transparent surface does not hide things drawn behind it
            // later.
            if (mat.HasProperty("_ZWrite")) { mat.SetFloat("_ZWrite", 0f); }
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // 3000 is the Transparent queue. Shade treats a queue of 3000 or more as transparent,
            // so this line also switches shadows off.
            mat.renderQueue = 3000;
        }

        private Material Glass(Color c, float smooth = 0.95f)
        {
            Material mat = NewLit(c, 0f, smooth);
            // 0 is CullMode.Off, so both faces of the glass are drawn.
            if (mat.HasProperty("_Cull")) { mat.SetFloat("_Cull", 0f); }
            MakeTransparent(mat, false);
            return mat;
        }

        private Material Halo(Color c)
        {
            // An unlit, additively blended material whose colour simply adds light. If URP Unlit
            // is missing it falls back to Overlay, which in turn falls back to Glass when
            // Sprites/Default is missing.
            UnityEngine.Shader shader = LabShaders.Find("Universal Render Pipeline/Unlit");
            if (!shader) { return Overlay(c); }
            Material mat = new Material(shader) { enableInstancing = true };
            MakeTransparent(mat, true);
            SetColor(mat, c);
            return Own(mat);
        }

        private void SetColor(Material mat, Color c)
        {
            // Null-safe. Each colour property is written only if the shader has it.
            if (!mat) { return; }
            if (mat.HasProperty(_colorId)) { mat.SetColor(_colorId, c); }
            if (mat.HasProperty(_legacyColorId)) { mat.SetColor(_legacyColorId, c); }
        }

        private Material Overlay(Color c)
        {
            UnityEngine.Shader shader = LabShaders.Find("Sprites/Default");
            if (!shader) { return Glass(c); }
            // Sprites/Default reads its tint from _Color, which the color property sets.
            return Own(new Material(shader) { color = c });
        }

        private static void Quiet(Renderer renderer)
        {
            // Turns shadows off whatever the material is, unlike Shade, which decides from the
            // render queue.
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        // Transparent materials neither cast nor receive shadows.
        private static void Shade(Renderer renderer, Material mat)
        {
            // A null material counts as opaque, so the renderer casts and receives shadows.
            bool transparent = mat && mat.renderQueue >= 3000;
            renderer.shadowCastingMode = transparent ? ShadowCastingMode.Off : ShadowCastingMode.On;
            renderer.receiveShadows = !transparent;
        }

        private Part AddPart(GameObject go)
        {
            // A new part starts inactive and stays hidden until a placement helper calls Use on
            // it. This way it never shows at its default transform.
            Part part = new Part { go = go };
            _parts.Add(part);
            go.SetActive(false);
            return part;
        }

        private Part Prim(PrimitiveType type, string partName, Material mat)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = partName;
            // CreatePrimitive adds a collider. DestroyImmediate removes it at once rather than at
            // the end of the frame.
            UnityEngine.Object.DestroyImmediate(go.GetComponent<Collider>());
            // Parenting with worldPositionStays false makes every later local transform relative
            // to _stage.
            go.transform.SetParent(_stage, false);
            MeshRenderer renderer = go.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;
            Shade(renderer, mat);
            return AddPart(go);
        }

        private Part MeshPartOf(string partName, Mesh mesh, Material mat)
        {
            // Like Prim, but for a generated mesh. No collider is added.
            GameObject go = new GameObject(partName);
            go.transform.SetParent(_stage, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;
            Shade(renderer, mat);
            return AddPart(go);
        }

        private static void SetMat(Part part, Material mat)
        {
            MeshRenderer renderer = part.go.GetComponent<MeshRenderer>();
            // Reassigning the same material is skipped, which also skips the shadow update.
            if (renderer.sharedMaterial == mat) { return; }
            renderer.sharedMaterial = mat;
            Shade(renderer, mat);
        }

        private static Transform Use(Part part)
        {
            // Marks the part as used this placement and calls SetActive only when it is currently
            // inactive.
            part.used = true;
            if (!part.go.activeSelf) { part.go.SetActive(true); }
            return part.go.transform;
        }

        private static void Seg(Part part, Vector3 a, Vector3 b, float radius)
        {
            // A Unity cylinder primitive is 2 units tall and 1 unit wide. The Y scale is therefore
            // half the span and X/Z is the diameter. For example, a=(0,0,0), b=(0,3,0) and radius
            // 0.1 give position (0,1.5,0) and scale (0.2,1.5,0.2).
            Transform t = Use(part);
            Vector3 span = b - a;
            float length = span.magnitude;
            t.localPosition = (a + b) * 0.5f;
            // A near-zero span keeps an identity rotation, and the minimum half-height keeps the
            // scale non-zero, so coincident endpoints do not divide by zero.
            t.localRotation = length > 1e-05f ? Quaternion.FromToRotation(Vector3.up, span / length) : Quaternion.identity;
            t.localScale = new Vector3(radius * 2f, Mathf.Max(length * 0.5f, 0.0005f), radius * 2f);
        }

        private static void Box(Part part, Vector3 centre, Vector3 size, Quaternion rot)
        {
            Transform t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            t.localScale = size;
        }

        private static void Ball(Part part, Vector3 centre, float radius)
        {
            Transform t = Use(part);
            t.localPosition = centre;
            t.localRotation = Quaternion.identity;
            // The sphere primitive and the generated ball both have diameter 1, so the scale is
            // twice the radius.
            t.localScale = Vector3.one * radius * 2f;
        }

        private static void Ring(Part part, Vector3 centre, float scale, Quaternion rot)
        {
            Transform t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            // Scales the torus mesh uniformly, so its ring and tube radii grow together.
            t.localScale = Vector3.one * scale;
        }

        private void Arrow(Part shaft, Part head, Vector3 a, Vector3 b)
        {
            Vector3 span = b - a;
            float length = span.magnitude;
            // Spans shorter than 0.05 leave both parts exactly as they were last placed.
            if (length < 0.05f) { return; }

            Vector3 dir = span / length;
            // The cone head is 0.32 tall (unit-height mesh scaled 0.32) and is centred 0.16 past
            // the shaft end. For spans of at least 0.33 its tip therefore lands on b. For example,
            // a length of 1 gives a shaft of 0.68, a head centre at 0.84 and a tip at 1.0.
            float shaftLength = Mathf.Max(0.01f, length - 0.32f);
            Seg(shaft, a, a + dir * shaftLength, 0.045f);

            Transform t = Use(head);
            t.localPosition = a + dir * (shaftLength + 0.16f);
            t.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
            t.localScale = new Vector3(0.26f, 0.32f, 0.26f);
        }

        private static Mesh SphereMesh(int lon, int lat)
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();

            // Builds a UV sphere of radius 0.5 with (lon+1)·(lat+1) vertices. Theta runs pole to
            // pole, and the seam column is duplicated so each row closes without wrapping indices.
            // With 14×9 that is 150 vertices and 252 triangles.
            for (int y = 0; y <= lat; y++)
            {
                float theta = Mathf.PI * y / lat;
                for (int x = 0; x <= lon; x++)
                {
                    float phi = Mathf.PI * 2f * x / lon;
                    verts.Add(new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)) * 0.5f);
                }
            }

            for (int y = 0; y < lat; y++)
            {
                for (int x = 0; x < lon; x++)
                {
                    // Each grid cell is split into two triangles between this row and the next one
                    // down.
                    int here = y * (lon + 1) + x;
                    int below = here + lon + 1;
                    tris.Add(here);
                    tris.Add(here + 1);
                    tris.Add(below);
                    tris.Add(below);
                    tris.Add(here + 1);
                    tris.Add(below + 1);
                }
            }

            Mesh mesh = new Mesh { name = "LabBall" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private static Mesh ConeMesh()
        {
            // Index 0 is the apex at y=0.5, index 1 is the base centre at y=-0.5, and 16 rim
            // vertices follow, giving a unit-height, unit-diameter cone.
            List<Vector3> verts = new List<Vector3>
            {
                new Vector3(0f, 0.5f, 0f),
                new Vector3(0f, -0.5f, 0f)
            };
            List<int> tris = new List<int>();

            for (int i = 0; i < 16; i++)
            {
                float angle = i * Mathf.PI * 2f / 16f;
                verts.Add(new Vector3(Mathf.Cos(angle) * 0.5f, -0.5f, Mathf.Sin(angle) * 0.5f));
            }

            for (int i = 0; i < 16; i++)
            {
                int current = 2 + i;
                int next = 2 + (i + 1) % 16;
                // The side triangle and the base-cap triangle list the rim in opposite orders, so
                // the sides face outward and the cap faces down.
                tris.Add(0);
                tris.Add(next);
                tris.Add(current);
                tris.Add(1);
                tris.Add(current);
                tris.Add(next);
            }

            Mesh mesh = new Mesh { name = "LabCone" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private static Mesh TorusMesh(float radius, float tube, int segments, int sides)
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();

            // Lays out segments×sides vertices: radius runs from the centre to the tube's middle,
            // and tube is the tube's own radius, in the XZ plane. The seam is not duplicated.
            // Indices wrap with modulo instead.
            for (int s = 0; s < segments; s++)
            {
                float around = s * Mathf.PI * 2f / segments;
                Vector3 outward = new Vector3(Mathf.Cos(around), 0f, Mathf.Sin(around));
                for (int k = 0; k < sides; k++)
                {
                    float angle = k * Mathf.PI * 2f / sides;
                    verts.Add(outward * (radius + tube * Mathf.Cos(angle)) + Vector3.up * (tube * Mathf.Sin(angle)));
                }
            }

            for (int s = 0; s < segments; s++)
            {
                int nextSegment = (s + 1) % segments;
                for (int k = 0; k < sides; k++)
                {
                    int nextSide = (k + 1) % sides;
                    int a = s * sides + k;
                    int b = s * sides + nextSide;
                    int c = nextSegment * sides + nextSide;
                    int d = nextSegment * sides + k;
                    tris.Add(a);
                    tris.Add(b);
                    tris.Add(c);
                    tris.Add(a);
                    tris.Add(c);
                    tris.Add(d);
                }
            }

            Mesh mesh = new Mesh { name = "LabRing" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private static Vector3 DialDir(float frac)
        {
            // Maps a fraction 0..1 to an angle from +0.9 to -0.9 rad about the up axis. Frac 0
            // points left-forward (-0.78, 0, 0.62), 0.5 points straight along +Z, and 1 points
            // right-forward (0.78, 0, 0.62).
            float angle = 0.9f - 1.8f * frac;
            return new Vector3(-Mathf.Sin(angle), 0f, Mathf.Cos(angle));
        }

        private static Mesh TickMesh()
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();

            // Draws 21 ticks across the dial's arc. Every fifth one (0, 5, 10, 15, 20) is major:
            // it starts further in (0.15 instead of 0.18) and is wider (0.012 instead of 0.007).
            // All ticks end at radius 0.215.
            for (int i = 0; i <= 20; i++)
            {
                bool major = i % 5 == 0;
                Vector3 dir = DialDir(i / 20f);
                float inner = major ? 0.15f : 0.18f;
                // A perpendicular to the tick direction in the XZ plane, scaled to half the width,
                // so the quad straddles the tick's centre line.
                Vector3 side = new Vector3(dir.z, 0f, -dir.x) * ((major ? 0.012f : 0.007f) * 0.5f);
                int first = verts.Count;

                verts.Add(dir * inner - side);
                verts.Add(dir * inner + side);
                verts.Add(dir * 0.215f + side);
                verts.Add(dir * 0.215f - side);

                tris.Add(first);
                tris.Add(first + 1);
                tris.Add(first + 2);
                tris.Add(first);
                tris.Add(first + 2);
                tris.Add(first + 3);
                // The same quad is added again with reversed winding so the tick is visible from
                // either side.
                tris.Add(first);
                tris.Add(first + 2);
                tris.Add(first + 1);
                tris.Add(first);
                tris.Add(first + 3);
                tris.Add(first + 2);
            }

            Mesh mesh = new Mesh { name = "LabDialTicks" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);

            // Normals are set straight up by hand. Otherwise the two opposite windings that share
            // each vertex would cancel out.
            Vector3[] normals = new Vector3[verts.Count];
            for (int i = 0; i < normals.Length; i++) { normals[i] = Vector3.up; }
            mesh.normals = normals;
            mesh.RecalculateBounds();
            return mesh;
        }

        private Dots MakeDots(int count, Material mat, Material halo = null, float haloScale = 1.8f)
        {
            // The ball mesh is built once and shared by every Dots set. Instancing must be on for
            // Graphics.RenderMeshInstanced to accept the material.
            if (!_ball) { _ball = Own(SphereMesh(14, 9)); }
            mat.enableInstancing = true;
            return new Dots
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

        private static void SetDot(Dots dots, int i, Vector3 c, float r)
        {
            // The w component carries the radius. A radius of zero or less hides that dot in
            // ShowDots.
            dots.spots[i] = new Vector4(c.x, c.y, c.z, r);
        }

        private void ShowDots(Dots dots)
        {
            Matrix4x4 stageMatrix = _stage.localToWorldMatrix;
            int shown = 0;

            // Visible dots are packed to the front of the matrix arrays, so only the first "shown"
            // entries are drawn. Each stage-local centre is taken to world space through the stage
            // matrix.
            for (int i = 0; i < dots.count; i++)
            {
                Vector4 spot = dots.spots[i];
                if (spot.w <= 0f) { continue; }

                Vector3 centre = new Vector3(spot.x, spot.y, spot.z);
                dots.matrices[shown] = stageMatrix * Matrix4x4.TRS(centre, Quaternion.identity, Vector3.one * (spot.w * 2f));
                if (dots.halo)
                {
                    // The halo uses the same centre, scaled by haloScale (1.8 unless given),
                    // around the core dot.
                    dots.haloMatrices[shown] = stageMatrix * Matrix4x4.TRS(centre, Quaternion.identity, Vector3.one * (spot.w * 2f * dots.haloScale));
                }
                shown++;
            }

            if (shown == 0) { return; }

            // A 60-unit box around the stage serves as the culling bounds for the whole batch.
            Bounds bounds = new Bounds(_stage.position, Vector3.one * 60f);
            RenderParams dotParams = new RenderParams(dots.mat)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };
            // RenderMeshInstanced draws only for the frame in which it is called.
            Graphics.RenderMeshInstanced(dotParams, _ball, 0, dots.matrices, shown, 0);

            if (!dots.halo) { return; }

            RenderParams haloParams = new RenderParams(dots.halo)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };
            Graphics.RenderMeshInstanced(haloParams, _ball, 0, dots.haloMatrices, shown, 0);
        }

        private Part FaceText(string textName, float size)
        {
            GameObject go = new GameObject(textName);
            go.transform.SetParent(_stage, false);
            TextMeshPro text = go.AddComponent<TextMeshPro>();
            text.fontSize = size;
            text.alignment = TextAlignmentOptions.Center;
            // Text is centred and never wraps inside its small 0.5×0.15 rect, so longer strings
            // spill out evenly on both sides.
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.color = new Color32(26, 38, 58, 255);
            text.fontStyle = FontStyles.Bold;
            text.rectTransform.sizeDelta = new Vector2(0.5f, 0.15f);
            text.text = string.Empty;
            return AddPart(go);
        }

        private static void PlaceFaceText(Part part, Vector3 local, string text)
        {
            Transform t = Use(part);
            t.localPosition = local;
            // A 90° turn about X lays the text flat, facing up, on the horizontal dial face.
            t.localRotation = Quaternion.Euler(90f, 0f, 0f);
            t.localScale = Vector3.one;
            TextMeshPro label = part.go.GetComponent<TextMeshPro>();
            // The text is assigned only when it changes, so TextMeshPro does not rebuild its mesh
            // each call.
            if (label.text != text) { label.text = text; }
        }

        private static string Short(double v)
        {
            if (double.IsInfinity(v)) { return "∞"; }
            // Values of 10 or more are rounded to whole numbers and smaller ones keep at most one
            // decimal. For example, 12.6 gives "13", 3.14 gives "3.1" and 2.0 gives "2". Infinity
            // becomes "∞".
            return v.ToString(v >= 10d ? "0" : "0.#", CultureInfo.InvariantCulture);
        }

        private Meter MakeMeter(string meterName, Color ring)
        {
            // The tick mesh is shared by all meters. The ring uses _thinTorus, which must already
            // be built before this runs.
            if (!_dialTicks) { _dialTicks = Own(TickMesh()); }

            Meter meter = new Meter
            {
                body = Prim(PrimitiveType.Cube, meterName + "Body", Shiny(new Color32(26, 38, 58, 255), 0.6f, 0.75f)),
                face = Prim(PrimitiveType.Cylinder, meterName + "Face", Shiny(new Color32(242, 245, 250, 255), 0f, 0.9f)),
                ringMat = NewLit(ring, 0.8f, 0.8f),
                needle = Prim(PrimitiveType.Cube, meterName + "Needle", Solid(new Color32(255, 59, 59, 255)))
            };
            meter.ring = MeshPartOf(meterName + "Ring", _thinTorus, meter.ringMat);
            meter.ticks = MeshPartOf(meterName + "Ticks", _dialTicks, Solid(new Color32(26, 38, 58, 255)));
            meter.unitText = FaceText(meterName + "Unit", 0.9f);
            meter.lowText = FaceText(meterName + "Low", 0.55f);
            meter.highText = FaceText(meterName + "High", 0.55f);
            return meter;
        }

        private void PlaceMeter(Meter m, float x, float z, float frac, string unit, string high)
        {
            Box(m.body, L(x, 0.25f, z), new Vector3(0.9f, 0.5f, 0.62f), Quaternion.identity);
            // Heights stack upward: the body's top is at 0.5, the face disc runs from 0.5 to 0.54,
            // the ticks sit at 0.543 and the labels another 0.001 higher. Each layer clears the
            // one below so the surfaces do not flicker against each other.
            Seg(m.face, L(x, 0.5f, z), L(x, 0.54f, z), 0.24f);
            Ring(m.ring, L(x, 0.54f, z), 1f, Quaternion.identity);

            // Uses the same angle as DialDir, so the needle lines up with the ticks. frac is
            // clamped to 0..1, so frac 0.5 points straight along +Z and anything past 1 rests on
            // the last tick.
            float degrees = (0.9f - 1.8f * Mathf.Clamp01(frac)) * Mathf.Rad2Deg;
            Transform needle = Use(m.needle);
            Quaternion turn = Quaternion.Euler(0f, -degrees, 0f);
            needle.localRotation = turn;
            // Moves the 0.2-long needle 0.1 forward along its own turn, so it starts at the pivot
            // and reaches outward.
            needle.localPosition = L(x, 0.56f, z) + turn * new Vector3(0f, 0f, 0.1f);
            needle.localScale = new Vector3(0.02f, 0.02f, 0.2f);

            Vector3 dial = L(x, 0.543f, z);
            Transform ticks = Use(m.ticks);
            ticks.localPosition = dial;
            ticks.localRotation = Quaternion.identity;
            ticks.localScale = Vector3.one;

            PlaceFaceText(m.unitText, dial + new Vector3(0f, 0.001f, -0.1f), unit);
            // The end labels sit 0.115 out along the first and last tick directions, inside the
            // ticks, which start at 0.15.
            PlaceFaceText(m.lowText, dial + DialDir(0f) * 0.115f + new Vector3(0f, 0.001f, 0f), "0");
            PlaceFaceText(m.highText, dial + DialDir(1f) * 0.115f + new Vector3(0f, 0.001f, 0f), high);
        }

        private static Color Hex(uint rgb, float alpha = 1f)
        {
            // Shift binds tighter than &, so each byte is extracted and then scaled to 0..1. For
            // example, 0x336699 gives (0.2, 0.4, 0.6).
            return new Color((rgb >> 16 & 255u) / 255f, (rgb >> 8 & 255u) / 255f, (rgb & 255u) / 255f, alpha);
        }
    }
}
