/*
 * Builds the 3D pieces of an interactive lab scene in Unity. Materials are created and cached
 * here: lit, glowing, glass, additive halo and flat overlay. Sphere, cone, torus and dial-tick
 * meshes are generated in code, and spawned GameObjects are wrapped as Part records parented to
 * the stage transform. Parts start inactive; the placement helpers (Seg, Box, Ball, Ring, Arrow,
 * PlaceMeter) switch them on, pose them and mark them used. Dot clouds are kept as arrays of
 * centre/radius values and drawn with GPU instancing when ShowDots is called, not as GameObjects.
 * The stage must exist before any part is made, because each new object is parented to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    // A material's resistivity — how strongly it opposes current — and how ρ = RA / L
    // pulls it out of a wire by measuring R against the wire's area and length.
    [DefaultExecutionOrder(1000)]
    public partial class ResistivityLab : MonoBehaviour
    {
        /// <summary>
        /// Shader property ids that SetColor writes the tint to; a material gets whichever of the
        /// two it has, or both.
        /// </summary>
        private int _colorId;
        private int _legacyColorId;
        private Material _labelBackMat;
        /// <summary>
        /// Sphere mesh shared by every dot batch; built on first use in MakeDots.
        /// </summary>
        private Mesh _ball;
        private Mesh _cone;
        private Mesh _torus;
        /// <summary>
        /// Mesh used for every meter's range ring in MakeMeter, so it has to be built before the
        /// first meter is made.
        /// </summary>
        private Mesh _thinTorus;
        /// <summary>
        /// Tick-band mesh shared by all meters; built on first use in MakeMeter.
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

        private bool _started;
        private bool _playing;
        private bool _fold;
        private float _playStart;
        private bool _reveal;

        private VerticalLayoutGroup _rowGroup;
        private float _rowHeight;

        private float _questionSize;
        private float _givenSize;

        private double _area;
        private double _len;
        private double _r2;
        private double _af;
        private double _ib;
        private double _ia;
        private double _rho1;
        private double _rho2;
        private double _sig1, _sig2;
        private double _R;
        private double _rf;
        private double _r0;
        private double _vd;
        private double _pw, _pl, _z0;
        private double _dr, _dc;
        private double _pA;
        private double _slope;
        private double _c0;
        private double _rhoP;
        private bool _hasZ;
        private bool _hasD;
        private bool _hasFit;

        private Mat _m1, _m2, _near;

        private Canvas _canvas;
        private Camera _cam;

        private const string SectionName = "Resistance and Resistivity Lab";
        private TorsaTra._SSC.Scripts.Physics.Chapter11.New.CurrentGraph _graph;

        private RectTransform _popRt, _popRow;
        private TextMeshProUGUI _popTitle, _popUnit, _popNote;
        private TMP_InputField _popInput;
        private string _sel;
        private float _popH, _popW;

        // ---------------- Stage & batches ----------------

        private Transform _stage;
        private Vector3 _look;
        private bool _stageReady;
        private const float WY = 0.55f;

        // ---------------- Scene model ----------------

        private Part _bench;

        private const string ColA = "4ECDC4";
        private const string ColB = "5EE09B";
        private const string ColC = "FFD93D";

        private static readonly Color Ink;
        private static readonly Color Muted;
        private static readonly Color Field;
        private static readonly Color Pos;
        private static readonly Color Gold;
        private static readonly Color Bad;
        private static readonly Color MeterInk;
        private static readonly Color LabelBack;
        private static readonly Color ElectronGlow;
        private static readonly Mat[] Mats;
        private static readonly Tab[] Tabs;
        private static readonly object[][] Presets;
        private static readonly object[][] Secrets;

        private const double PI = 3.1416;

        private static readonly CultureInfo Inv;

        private Part _meterBody, _meterScreen, _meterKnob;
        private Part _micro;
        private Part _rimA, _rimB;
        private Part _coneA, _coneB;
        private Part _microB;
        private Material _microMat;
        private Material _microMatB;
        private Dots _ionPure;
        private Dots _ionA;
        private Dots _ionB;
        private Dots _electrons;
        private Part _fall;
        private Material _fallMat;
        private float _fallX, _fallLen, _fallR;
        private float _fallZ;
        private Color _fallC;
        private double _cutL;
        private string _touchText;
        private bool _touchHot;
        private Vector3 _touchPos;

        private Part _rule;
        private Part _jockeyTip;
        private Part _jockeyHandle;
        private Part _ammeter;
        private Part _voltmeter;
        private Part _battery;
        private Part _rheo;
        private Part _rheoSlider;

        // The screw gauge.
        private Part _sgFrameA, _sgFrameB, _sgAnvil, _sgSleeve, _sgSpindle, _sgThimble, _sgWire;

        private Light _glowLight;

        // ---------------- Input ----------------

        private Vector2 _pressAt, _lastPointer;
        private bool _pressed, _dragMoved;
        private string _drag;

        /// <summary>
        /// Records any non-null Unity object in the owned list and hands it back unchanged, so
        /// creation calls can be wrapped inline. Destroyed objects test as false in Unity and are
        /// skipped.
        /// </summary>
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            if (obj) _owned.Add(obj);
            return obj;
        }

        /// <summary>
        /// Uses the serialized material when one is assigned. Otherwise it tries the URP Lit,
        /// Standard and URP Unlit shaders in that order and stores the result back in baseMaterial,
        /// so the lookup happens only once.
        /// </summary>
        private Material BaseMaterial()
        {
            if (baseMaterial) return baseMaterial;
            var sh = LabShaders.Find("Universal Render Pipeline/Lit")
                     ?? LabShaders.Find("Standard")
                     ?? LabShaders.Find("Universal Render Pipeline/Unlit");
            baseMaterial = Own(new Material(sh));
            return baseMaterial;
        }

        private Material NewLit(Color c, float metal, float smooth)
        {
            // A copy of the base material, so the colour and finish set below never touch the
            // shared base. Instancing lets parts using the same material batch.
            var mat = new Material(BaseMaterial()) { enableInstancing = true };
            // Each property is set only if the shader has it. URP Lit names the finish _Smoothness
            // while the built-in Standard shader uses _Glossiness, so writing both covers either
            // base shader.
            if (mat.HasProperty("_Metallic"))   mat.SetFloat("_Metallic", metal);
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smooth);
            SetColor(mat, c);
            return Own(mat);
        }

        // Identical colours share a material rather than each object carrying its own.
        private Material Solid(Color c) { return Shiny(c, 0.1f, 0.55f); }

        // Metal and smoothness are packed into the key's alpha, so different finishes
        // of the same colour get their own material.
        private Material Shiny(Color c, float metal, float smooth)
        {
            // Example: red (1,0,0,1) with metal 0.1 and smooth 0.55 gets alpha 1 + 1 + 5.5 = 7.5,
            // so the same red with a different finish looks up a different entry.
            var key = new Color(c.r, c.g, c.b, c.a + metal * 10f + smooth * 100f);
            if (_solids.TryGetValue(key, out var mat)) return mat;
            // Only the first request for a key builds a material; later requests reuse the cached
            // one, and all parts sharing it change together if it is edited.
            mat = NewLit(c, metal, smooth);
            _solids[key] = mat;
            return mat;
        }

        private Material Glow(Color c, float strength)
        {
            // Not cached: each call makes a fresh material, so one glow can be retuned without
            // affecting another. Emission is the colour scaled by strength, e.g. strength 2
            // doubles each channel.
            var mat = NewLit(c, 0f, 0.8f);
            SetEmission(mat, c * strength);
            return mat;
        }

        // Every glowing material enables the emission keyword explicitly rather than
        // hoping the shader was prewarmed with it.
        private static void SetEmission(Material mat, Color c)
        {
            // Does nothing for a null material or a shader without an emission colour.
            if (!mat || !mat.HasProperty("_EmissionColor")) return;
            mat.EnableKeyword("_EMISSION");
            // With no GI flags the emission only brightens the surface itself and is not fed into
            // the scene's lighting.
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor("_EmissionColor", c);
        }

        // See-through material; additive for glows, alpha-blended otherwise.
        private static void MakeTransparent(Material mat, bool additive)
        {
            // On URP-style shaders _Surface 1 selects transparent, and _Blend chooses additive (2)
            // or plain alpha (0).
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend"))   mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            // Blend SrcAlpha OneMinusSrcAlpha (One One when additive)
            if (mat.HasProperty("_SrcBlend"))      mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend"))      mat.SetFloat("_DstBlend", additive
                                                                   ? (float)UnityEngine.Rendering.BlendMode.One
                                                                   : (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // The alpha channel uses One / OneMinusSrcAlpha in both modes; only the colour blend
            // differs.
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)UnityEngine.Rendering.BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Depth writes are turned off so a see-through surface does not hide objects drawn
            // behind it.
            if (mat.HasProperty("_ZWrite"))        mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // Shade treats any material at this queue or later as a glow, so this queue is what
            // turns shadows off for the part.
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        private Material Glass(Color c, float smooth = 0.95f)
        {
            var mat = NewLit(c, 0f, smooth);
            // Culling is off so the inner faces of glass show through its front.
            if (mat.HasProperty("_Cull")) mat.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
            MakeTransparent(mat, additive: false);
            return mat;
        }

        // Additive unlit glow; falls back to the flat overlay when the unlit shader is missing.
        private Material Halo(Color c)
        {
            var sh = LabShaders.Find("Universal Render Pipeline/Unlit");
            // Without the unlit shader the halo becomes a flat overlay, which is alpha-blended
            // rather than additive.
            if (!sh) return Overlay(c);
            var mat = new Material(sh) { enableInstancing = true };
            MakeTransparent(mat, additive: true);
            SetColor(mat, c);
            return Own(mat);
        }

        private void SetColor(Material mat, Color c)
        {
            // No-op on a null material.
            if (!mat) return;
            if (mat.HasProperty(_colorId))       mat.SetColor(_colorId, c);
            if (mat.HasProperty(_legacyColorId)) mat.SetColor(_legacyColorId, c);
        }

        // Flat tint that reads against a bright scene, not a lit gem
        private Material Overlay(Color c)
        {
            // The variable holds a shader, not a material. If the sprite shader cannot be found, a
            // lit alpha-blended Glass material is returned instead.
            var mat = LabShaders.Find("Sprites/Default");
            return mat == null
                ? Glass(c)
                : Own(new Material(mat) { color = c });
        }

        private static void Quiet(Renderer r)
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        // Transparent materials (glows, glass) neither cast nor receive shadows.
        private static void Shade(Renderer r, Material mat)
        {
            // The decision rests only on the render queue, so a material must already be
            // transparent when it is assigned; Prim, MeshPartOf and SetMat each call this at
            // assignment time.
            bool glow = mat && mat.renderQueue >= (int)UnityEngine.Rendering.RenderQueue.Transparent;
            r.shadowCastingMode = glow
                ? UnityEngine.Rendering.ShadowCastingMode.Off
                : UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = !glow;
        }

        // ---------------- Primitives ----------------

        private Part AddPart(GameObject go)
        {
            // Every part is registered and starts hidden; it only appears once a placement helper
            // calls Use on it.
            var p = new Part { go = go };
            _parts.Add(p);
            go.SetActive(false);
            return p;
        }

        private Part Prim(PrimitiveType type, string partName, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = partName;
            // The collider that CreatePrimitive adds is removed at once, so the part carries only
            // its mesh and renderer.
            UnityEngine.Object.DestroyImmediate(go.GetComponent<Collider>());
            // worldPositionStays is false, so the transforms set later are read relative to the
            // stage; _stage must be assigned before any part is created.
            go.transform.SetParent(_stage, false);
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            Shade(r, mat);
            return AddPart(go);
        }

        private Part MeshPartOf(string partName, Mesh mesh, Material mat)
        {
            var go = new GameObject(partName);
            go.transform.SetParent(_stage, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            Shade(r, mat);
            return AddPart(go);
        }

        private static void SetMat(Part part, Material mat)
        {
            var r = part.go.GetComponent<MeshRenderer>();
            // Reassigning the same material is skipped, which also skips a redundant shadow
            // update.
            if (r.sharedMaterial == mat) return;
            r.sharedMaterial = mat;
            Shade(r, mat);
        }

        private static Transform Use(Part part)
        {
            // Marks the part as used this pass and activates it only if it is hidden, avoiding
            // repeated SetActive calls.
            part.used = true;
            if (!part.go.activeSelf) part.go.SetActive(true);
            return part.go.transform;
        }

        /// <summary>
        /// Unity's cylinder primitive is 2 units tall and 1 wide, hence the half-length Y scale and
        /// doubled radius. Example: a=(0,0,0), b=(0,1,0), radius 0.1 gives centre (0,0.5,0) and
        /// scale (0.2,0.5,0.2).
        /// </summary>
        private static void Seg(Part part, Vector3 a, Vector3 b, float radius)
        {
            var t = Use(part);
            var axis = b - a;
            float len = axis.magnitude;
            t.localPosition = (a + b) * 0.5f;
            // A zero-length segment keeps the identity rotation and a minimum height of 0.0005
            // instead of dividing by zero.
            t.localRotation = len > 1e-5f
                ? Quaternion.FromToRotation(Vector3.up, axis / len)
                : Quaternion.identity;
            t.localScale = new Vector3(radius * 2f, Mathf.Max(len * 0.5f, 0.0005f), radius * 2f);
        }

        private static void Box(Part part, Vector3 centre, Vector3 size, Quaternion rot)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            t.localScale = size;
        }

        private static void Ball(Part part, Vector3 centre, float radius)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = Quaternion.identity;
            // The sphere primitive has diameter 1, so the uniform scale is twice the radius.
            t.localScale = Vector3.one * radius * 2f;
        }

        private static void Ring(Part part, Vector3 centre, float scale, Quaternion rot)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            t.localScale = Vector3.one * scale;
        }

        // A shaft and a cone head from a to b; too short an arrow is not drawn.
        private void Arrow(Part shaft, Part head, Vector3 a, Vector3 b)
        {
            var axis = b - a;
            float len = axis.magnitude;
            // Below 0.05 the function returns without touching either part, so they keep whatever
            // pose and visibility they already had.
            if (len < 0.05f) return;
            var dir = axis / len;
            // The head takes the last 0.32 of the arrow. For a length of 1, the shaft runs to 0.68
            // and the head centre sits at 0.84; a unit-height head mesh scaled to 0.32 then spans
            // 0.68 to 1.0. A very short arrow keeps a 0.01 shaft, and its head reaches past b.
            float shaftLen = Mathf.Max(0.01f, len - 0.32f);
            Seg(shaft, a, a + dir * shaftLen, 0.045f);
            var t = Use(head);
            t.localPosition = a + dir * (shaftLen + 0.16f);
            t.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
            t.localScale = new Vector3(0.26f, 0.32f, 0.26f);
        }

        // ---------------- Meshes ----------------

        // Unit-diameter UV sphere.
        private static Mesh SphereMesh(int lon, int lat)
        {
            // Builds (lat+1)×(lon+1) vertices, repeating the seam column so the grid closes. With
            // 14×9 that is 150 vertices and 252 triangles. The 0.5 radius gives diameter 1,
            // matching the 2×radius scaling in ShowDots.
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i <= lat; i++)
            {
                float theta = Mathf.PI * i / lat;
                for (int j = 0; j <= lon; j++)
                {
                    float phi = 2f * Mathf.PI * j / lon;
                    verts.Add(new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi),
                                          Mathf.Cos(theta),
                                          Mathf.Sin(theta) * Mathf.Sin(phi)) * 0.5f);
                }
            }
            for (int i = 0; i < lat; i++)
            {
                for (int j = 0; j < lon; j++)
                {
                    // Index of the vertex at row i, column j. The row below starts lon+1 entries
                    // later, so each quad joins top, top+1, bottom and bottom+1.
                    int top = i * (lon + 1) + j;
                    int bottom = top + lon + 1;
                    tris.Add(top);    tris.Add(top + 1); tris.Add(bottom);
                    tris.Add(bottom); tris.Add(top + 1); tris.Add(bottom + 1);
                }
            }
            var mesh = new Mesh { name = "LabBall" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // Unit cone: apex at +0.5, a 16-sided base at -0.5.
        private static Mesh ConeMesh()
        {
            // Index 0 is the apex and index 1 the base centre; the 16 rim vertices start at index
            // 2.
            var verts = new List<Vector3> { new Vector3(0f, 0.5f, 0f), new Vector3(0f, -0.5f, 0f) };
            var tris = new List<int>();
            const int sides = 16;
            for (int i = 0; i < sides; i++)
            {
                float ang = i * Mathf.PI * 2f / sides;
                verts.Add(new Vector3(Mathf.Cos(ang) * 0.5f, -0.5f, Mathf.Sin(ang) * 0.5f));
            }
            for (int i = 0; i < sides; i++)
            {
                int cur = 2 + i;
                int next = 2 + (i + 1) % sides;
                // The side triangle runs apex to rim, and the base triangle uses the opposite
                // order so its face points down.
                tris.Add(0); tris.Add(next); tris.Add(cur);
                tris.Add(1); tris.Add(cur);  tris.Add(next);
            }
            var mesh = new Mesh { name = "LabCone" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// The ring lies in the XZ plane. It has segments×sides vertices and no repeated seam,
        /// because both indices wrap with a modulo.
        /// </summary>
        private static Mesh TorusMesh(float radius, float tube, int segments, int sides)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (int s = 0; s < segments; s++)
            {
                float u = s * Mathf.PI * 2f / segments;
                var around = new Vector3(Mathf.Cos(u), 0f, Mathf.Sin(u));
                for (int k = 0; k < sides; k++)
                {
                    float v = k * Mathf.PI * 2f / sides;
                    verts.Add(around * (radius + tube * Mathf.Cos(v)) + Vector3.up * (tube * Mathf.Sin(v)));
                }
            }
            for (int s = 0; s < segments; s++)
            {
                int sNext = (s + 1) % segments;
                for (int k = 0; k < sides; k++)
                {
                    int kNext = (k + 1) % sides;
                    int a = s * sides + k;
                    int b = sNext * sides + k;
                    int c = sNext * sides + kNext;
                    int d = s * sides + kNext;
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

        // Direction on the dial for a scale fraction: 0 is the left end, 1 the right.
        private static Vector3 DialDir(float frac)
        {
            // The scale sweeps 1.8 radians. Fraction 0 gives (−0.78, 0, 0.62), fraction 0.5 points
            // straight along +Z, and fraction 1 gives (0.78, 0, 0.62).
            float ang = 0.9f - 1.8f * frac;
            return new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
        }

        // 21 flat, double-sided tick marks; every fifth one is longer and wider.
        private static Mesh TickMesh()
        {
            // Ticks sit at fractions 0, 0.05, … 1. Indices 0, 5, 10, 15 and 20 are major ticks,
            // starting at radius 0.15 instead of 0.18. Every tick ends at 0.215.
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i <= 20; i++)
            {
                bool major = i % 5 == 0;
                var dir = DialDir(i / 20f);
                float inner = major ? 0.15f : 0.18f;
                // The side vector is perpendicular to the tick direction in the XZ plane. Half of
                // 0.012 (major) or 0.007 (minor) goes each way, giving the tick's width.
                var side = new Vector3(dir.z, 0f, -dir.x) * ((major ? 0.012f : 0.007f) * 0.5f);
                int v = verts.Count;
                verts.Add(dir * inner - side);
                verts.Add(dir * inner + side);
                verts.Add(dir * 0.215f + side);
                verts.Add(dir * 0.215f - side);
                tris.Add(v); tris.Add(v + 1); tris.Add(v + 2);
                tris.Add(v); tris.Add(v + 2); tris.Add(v + 3);
                // The same quad is added again with reversed winding so the tick shows from both
                // sides. That makes 84 vertices and 84 triangles in all.
                tris.Add(v); tris.Add(v + 2); tris.Add(v + 1);
                tris.Add(v); tris.Add(v + 3); tris.Add(v + 2);
            }
            var mesh = new Mesh { name = "LabDialTicks" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            var normals = new Vector3[verts.Count];
            // The two windings share vertices, so computed normals would cancel out; all normals
            // are set straight up instead.
            for (int i = 0; i < normals.Length; i++) normals[i] = Vector3.up;
            mesh.normals = normals;
            mesh.RecalculateBounds();
            return mesh;
        }

        // ---------------- Instanced dots ----------------

        private Dots MakeDots(int count, Material mat, Material halo = null, float haloScale = 1.8f)
        {
            // The material is forced to support instancing because RenderMeshInstanced needs it.
            // Halo matrices are allocated only when a halo material is given.
            if (!_ball) _ball = Own(SphereMesh(14, 9));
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

        // A dot is its centre (xyz) and radius (w); a radius of zero hides it.
        private static void SetDot(Dots dots, int i, Vector3 c, float r)
        {
            // Writes only the slot; the dot appears the next time ShowDots runs for this batch.
            dots.spots[i] = new Vector4(c.x, c.y, c.z, r);
        }

        private void ShowDots(Dots dots)
        {
            // Visible dots are packed to the front of the matrix arrays, so hidden slots cost
            // nothing. Stage-local centres are converted to world space here, so the dots follow
            // the stage.
            var toWorld = _stage.localToWorldMatrix;
            int shown = 0;
            for (int i = 0; i < dots.count; i++)
            {
                var s = dots.spots[i];
                if (s.w <= 0f) continue;
                var pos = new Vector3(s.x, s.y, s.z);
                // The scale is twice the radius because the shared sphere mesh has diameter 1.
                // Example: r = 0.05 with the default haloScale 1.8 gives a 0.1 dot inside a 0.18
                // halo.
                dots.matrices[shown] = toWorld * Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one * (s.w * 2f));
                if (dots.halo)
                    dots.haloMatrices[shown] = toWorld * Matrix4x4.TRS(pos, Quaternion.identity,
                        Vector3.one * (s.w * 2f * dots.haloScale));
                shown++;
            }
            if (shown == 0) return;

            // One fixed 60-unit cube centred on the stage serves as the culling bounds for the
            // whole batch.
            var bounds = new Bounds(_stage.position, Vector3.one * 60f);
            var rp = new RenderParams(dots.mat)
            {
                layer = gameObject.layer,
                shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };
            // Instanced draws last one frame, so a batch must be shown again every frame to stay
            // visible. The halo pass is drawn after the dots, with the same count.
            Graphics.RenderMeshInstanced(rp, _ball, 0, dots.matrices, shown);
            if (!dots.halo) return;

            var hp = new RenderParams(dots.halo)
            {
                layer = gameObject.layer,
                shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };
            Graphics.RenderMeshInstanced(hp, _ball, 0, dots.haloMatrices, shown);
        }

        // Flat TextMeshPro text lying on a part's face.
        private ResistivityLab.Part FaceText(string textName, float size)
        {
            // Starts hidden with empty text; PlaceFaceText positions it and fills it in.
            var go = new GameObject(textName);
            go.transform.SetParent(_stage, false);
            var t = go.AddComponent<TMPro.TextMeshPro>();
            t.fontSize = size;
            t.alignment = TextAlignmentOptions.Center;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.color = new Color32(26, 38, 58, 255);
            t.fontStyle = FontStyles.Bold;
            t.rectTransform.sizeDelta = new Vector2(0.5f, 0.15f);
            t.text = string.Empty;
            return AddPart(go);
        }

        // TMP's `text` setter rebuilds the mesh whatever it does, so text that has not
        // changed is not rewritten.
        private static void PlaceFaceText(Part part, Vector3 local, string text)
        {
            var t = Use(part);
            t.localPosition = local;
            // Lies flat, facing up
            t.localRotation = Quaternion.Euler(90f, 0f, 0f);
            t.localScale = Vector3.one;
            var tmp = part.go.GetComponent<TMPro.TextMeshPro>();
            if (tmp.text != text) tmp.text = text;
        }

        private static string Short(double v)
        {
            // Infinity prints as "∞". Values of 10 or more are rounded to whole numbers (12.6 →
            // "13"); smaller ones keep at most one decimal (3.14 → "3.1", 2.0 → "2").
            return double.IsInfinity(v) ? "∞" : v.ToString(v >= 10 ? "0" : "0.#", CultureInfo.InvariantCulture);
        }

        // An analogue meter: body, flat dial face, coloured range ring, needle, tick band
        // and three labels (unit, low end, high end).
        private ResistivityLab.Meter MakeMeter(string meterName, Color ring)
        {
            // Body, face, needle and ticks come from the shared Shiny/Solid cache. Only the ring
            // gets its own NewLit material, so one meter's ring colour can change without
            // affecting the others.
            if (!_dialTicks) _dialTicks = Own(TickMesh());
            var m = new Meter
            {
                body = Prim(PrimitiveType.Cube, meterName + "Body",
                    Shiny(new Color32(26, 38, 58, 255), 0.6f, 0.75f)),
                face = Prim(PrimitiveType.Cylinder, meterName + "Face",
                    Shiny(new Color32(242, 245, 250, 255), 0f, 0.9f)),
                ringMat = NewLit(ring, 0.8f, 0.8f),
                needle = Prim(PrimitiveType.Cube, meterName + "Needle",
                    Solid(new Color32(255, 59, 59, 255)))
            };
            m.ring = MeshPartOf(meterName + "Ring", _thinTorus, m.ringMat);
            m.ticks = MeshPartOf(meterName + "Ticks", _dialTicks,
                Solid(new Color32(26, 38, 58, 255)));
            m.unitText = FaceText(meterName + "Unit", 0.9f);
            m.lowText = FaceText(meterName + "Low", 0.55f);
            m.highText = FaceText(meterName + "High", 0.55f);
            return m;
        }

        private void PlaceMeter(Meter m, float x, float z, float frac, string unit, string high)
        {
            Box(m.body, L(x, 0.25f, z), new Vector3(0.9f, 0.5f, 0.62f), Quaternion.identity);
            // The dial lies flat on top of the box.
            Seg(m.face, L(x, 0.50f, z), L(x, 0.54f, z), 0.24f);
            Ring(m.ring, L(x, 0.54f, z), 1f, Quaternion.identity);
            // Uses the same angle formula as DialDir, in degrees, with the reading clamped, so
            // values outside 0..1 pin the needle at an end. Example: frac 0.25 gives 0.45 rad,
            // about 25.8°.
            float ang = (0.9f - 1.8f * Mathf.Clamp01(frac)) * Mathf.Rad2Deg;
            var n = Use(m.needle);
            var nq = Quaternion.Euler(0f, -ang, 0f);
            n.localRotation = nq;
            // The needle is pushed 0.10 out along its own heading, so its 0.2-long body runs from
            // the dial centre to the tick ring.
            n.localPosition = L(x, 0.56f, z) + nq * new Vector3(0f, 0f, 0.10f);
            n.localScale = new Vector3(0.02f, 0.02f, 0.2f);
            // Sits 0.003 above the top of the face, and the labels a further 0.001, so the flat
            // layers do not flicker against each other.
            var tTick = L(x, 0.543f, z);   // the tick band lies flat on the face
            var tk = Use(m.ticks);
            tk.localPosition = tTick;
            tk.localRotation = Quaternion.identity;
            tk.localScale = Vector3.one;
            // The unit label is placed 0.10 back along −Z, on the side of the dial away from the
            // scale.
            PlaceFaceText(m.unitText, tTick + new Vector3(0f, 0.001f, -0.10f), unit);
            // The scale's end values, just inside the ticks
            PlaceFaceText(m.lowText, tTick + DialDir(0f) * 0.115f + new Vector3(0f, 0.001f, 0f), "0");
            // End labels sit at radius 0.115, just inside where the major ticks begin at 0.15.
            PlaceFaceText(m.highText, tTick + DialDir(1f) * 0.115f + new Vector3(0f, 0.001f, 0f), high);
        }

        /// <summary>
        /// Unpacks a 0xRRGGBB value into a colour. For example, 0xFF8000 gives (1, 0.502, 0) with
        /// the given alpha.
        /// </summary>
        private static Color Hex(uint rgb, float alpha = 1f)
        {
            return new Color(((rgb >> 16) & 0xFFu) / 255f,
                             ((rgb >> 8) & 0xFFu) / 255f,
                             (rgb & 0xFFu) / 255f,
                             alpha);
        }
    }
}
