/*
 * Builds and maintains the lab's scene objects: textured spheres, glow quads, text labels, tube
 * rings, lines, trails, a gradient sky dome with twinkling stars, and point lights, plus the
 * procedural meshes and glow texture they use. Each builder gets or creates a child through Node,
 * reads _fresh straight after it, and sets up meshes, materials and components only when that flag
 * is set, so an object that already exists keeps its settings. Billboarded objects, line and trail
 * widths, and lights are added to _billboards, _widths and _lights. FaceCamera, UpdateWidths and
 * UpdateLights then use those lists to turn, widen and relight the objects as the chamber scale
 * and camera change. TwinkleStars rewrites the star mesh colours over time and does nothing until
 * BuildStarMesh has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab
    {
        // =================================================================== core

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat,
                             Vector3 scale, bool keep = true)
        {
            // Every builder reads _fresh right after Node and before its Get<> calls, as the Guard
            // A notes say; when it is false the components are returned as they are and scale,
            // mesh and material stay untouched.
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh; // Guard A: before the Get<> cache
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh; mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// Scale is the diameter, so radius 0.1 gives a local scale of 0.2 on each axis. The
        /// material is passed as a Func so it is only created when the object is fresh.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh; // Guard A
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh; mr.sharedMaterial = mat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// Alpha is the input alpha times 0.85 times glowStrength, clamped: c.a 0.75 with
        /// glowStrength 1 gives about 0.64. The transform is added to _billboards on every call,
        /// fresh or not, so FaceCamera keeps turning it.
        /// </summary>
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh; // Guard A
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            }
            _billboards.Add(go.transform);
            return go.transform;
        }

        // --- electron: plain body + glow ---

        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            // The body ball and glow quad are children of one root. The glow quad is 6.5 radii
            // wide, so radius 0.05 gives a quad 0.325 across.
            Transform root = Node(objName, parent, keep).transform;
            MeshRenderer bodyR = Ball(root, "Body", radius,
                () => Lit("electron", Hex("4dabf7"), 0.7f, 0.02f, Hex("1c7ed6") * 0.9f), keep);
            Transform glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            Ball3 e = new Ball3 { root = root, body = bodyR, glow = glow,
                                  glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            // ColorBall runs on every call, not only for fresh objects, so the colour passed here
            // always replaces whatever tint the body and glow had before.
            ColorBall(e, c, 1f);
            return e;
        }
        void ColorBall(Ball3 b, Color c, float bright)
        {
            // Body colour goes from 25% of c at bright 0 up to c itself at bright 1. The second
            // Tint colour and the glow alpha grow linearly with bright and glowStrength. With
            // bright 1 and glowStrength 1 that is c times 0.55 and alpha 0.55.
            if (b == null) return;
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)),
                 c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        // --- billboard label ---

        TextMeshPro Label(Transform parent, string text, Color c, float size,
                          string objName = "Label", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh; // Guard A
            TextMeshPro tmp = Get<TextMeshPro>(go);
            if (fresh)
            {
                // Every setting in this block is applied once, when the label is first made. Later
                // text or colour changes go through SetLabel.
                if (banglaFont) tmp.font = banglaFont;
                tmp.fontSize = size;
                tmp.alignment = TextAlignmentOptions.Center;
                // Because wrapping is off and overflow is allowed, long text runs past the rect
                // rather than breaking. The rect is 6 by 1.2 font sizes, so size 2 gives 12 by
                // 2.4.
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.color = c;
                tmp.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tmp.text = P(text);
                MeshRenderer mrL = tmp.GetComponent<MeshRenderer>();
                if (mrL) mrL.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Like Glow, the label is added to _billboards on every call, fresh or not.
            _billboards.Add(go.transform);
            return tmp;
        }
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            // Unity's bool check returns early for a null or destroyed label as well.
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        // --- orthogonal plane ring: a TUBE (built in code) + wide additive haze ---

        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            // The holder carries the thin tube and its child "Ring Glow" carries a wider, fainter
            // tube around the same path. Both nodes are fetched before the fresh check so the
            // child exists even on a rebuild.
            GameObject holder = Node(objName, parent, keep);
            bool fresh = _fresh; // Guard A
            MeshFilter mf = Get<MeshFilter>(holder);
            MeshRenderer tr = Get<MeshRenderer>(holder);
            GameObject gl = Node("Ring Glow", holder.transform, keep);
            MeshFilter gf = Get<MeshFilter>(gl);
            MeshRenderer glr = Get<MeshRenderer>(gl);
            if (!fresh) return holder;
            // Meshes are shared by rounded size: r 1.5 and thick 0.02 give key "1500_200". Radii
            // that round to the same thousandth, and thicknesses that round to the same
            // ten-thousandth, reuse one persisted mesh.
            string k = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = this.Persist<Mesh>("mesh_tube_" + k, () => TubeMesh(r, r, thick, 360, 12));
            tr.sharedMaterial = RingMat(c);
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; tr.receiveShadows = false;
            // The glow tube has 4.5 times the thickness and fewer sides (10 against 12). Its alpha
            // is 0.16 times glowStrength, clamped to 1.
            gf.sharedMesh = this.Persist<Mesh>("mesh_tubeglow_" + k, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            glr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            glr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; glr.receiveShadows = false;
            return holder;
        }

        // --- positional line ---

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh; // Guard A
            LineRenderer lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Positions are local to this object, and positionCount starts at 0, so the caller
                // has to fill in the points. Width is not set here: it is stored in _widths and
                // applied through widthMultiplier by UpdateWidths.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4; lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        // --- tapered trail: fades to nothing, fat at its source ---

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // No Node call is made here, so freshness is judged by whether the TrailRenderer
            // already exists rather than by _fresh.
            bool fresh = !go.GetComponent<TrailRenderer>();
            TrailRenderer tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f; tr.minVertexDistance = 0.01f;
                // Width goes from full at the newest point down to zero at the tail, and alpha
                // goes from 0.7 to 0 over the same span. Each point lasts 0.45 seconds.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                Gradient g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                          new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4; // rounded head
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; tr.receiveShadows = false;
            }
            // This is set on every call, so trails only emit in play mode and nothing builds up
            // while editing.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // --- gradient sky dome + twinkling star mesh ---

        void BuildBackdrop(Transform parent)
        {
            GameObject dome = Node("Backdrop", parent, true);
            bool fresh = _fresh; // Guard A
            MeshFilter mf = Get<MeshFilter>(dome);
            MeshRenderer mr = Get<MeshRenderer>(dome);
            // The material is reapplied when _upgrade is set even if the dome already exists.
            // Queue 2990 draws it after opaque geometry and just before the standard transparent
            // queue at 3000.
            if (fresh || _upgrade)
            {
                // The dome mesh is a unit-diameter sphere, so scale 260 gives a radius of 130,
                // which encloses the stars at radius 70 to 120.
                dome.transform.localScale = Vector3.one * 260f;
                mr.sharedMaterial = this.Persist<Material>("mat_backdrop_gradient",
                    () => new Material(LabShaders.Find("Sprites/Default"))
                    { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            }
            // The dome mesh is keyed by its colours, so a colour change picks a new mesh.
            Color topC = backgroundTop, botC = backgroundBottom;
            mf.sharedMesh = this.Persist<Mesh>("mesh_dome_" + Key(topC) + "_" + Key(botC),
                () => GradientDome(topC, botC));
            // The mesh is assigned and visibility is set on every call, so changes to the colour
            // and showBackdrop settings take effect without a fresh object.
            dome.SetActive(showBackdrop);

            GameObject starsGo = Node("Stars", parent, true);
            bool fs = _fresh; // Guard A
            MeshFilter smf = Get<MeshFilter>(starsGo);
            MeshRenderer smr = Get<MeshRenderer>(starsGo);
            if (fs)
            {
                smr.sharedMaterial = this.Persist<Material>("mat_stars",
                    () => new Material(LabShaders.Find("Sprites/Default"))
                    { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; smr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every backdrop build and then reassigned. The fixed seed
            // means the layout comes out the same each time.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            starsGo.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            // Seed 23 makes every rebuild produce the same 650 stars, along with the same phases,
            // speeds and base brightnesses.
            System.Random rnd = new System.Random(23);
            int n = 650; // soft billboards facing the centre
            Vector3[] v = new Vector3[n * 4];
            Vector2[] u = new Vector2[n * 4];
            int[] t = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                float az = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in [-1, 1] spreads the stars evenly over the
                // sphere instead of bunching them at the poles.
                float el = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                float rad = 70f + (float)rnd.NextDouble() * 50f;
                Vector3 p = new Vector3(Mathf.Sin(el) * Mathf.Cos(az), Mathf.Cos(el), Mathf.Sin(el) * Mathf.Sin(az)) * rad;
                Vector3 toward = -p.normalized;
                // The up reference changes to right when the direction is nearly vertical, because
                // a cross product with a nearly parallel vector would collapse. side and up2 then
                // span a quad square to the line to the centre.
                Vector3 side = Vector3.Cross(toward, Mathf.Abs(toward.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 up2 = Vector3.Cross(toward, side);
                // sz is half the quad's width. About 8% of stars are large, with sz from 0.55 to
                // 0.9, and the rest have sz from 0.18 to 0.4.
                float sz = (rnd.NextDouble() < 0.08) ? (0.55f + (float)rnd.NextDouble() * 0.35f) : (0.18f + (float)rnd.NextDouble() * 0.22f);
                v[i * 4 + 0] = p - side * sz - up2 * sz;
                v[i * 4 + 1] = p - side * sz + up2 * sz;
                v[i * 4 + 2] = p + side * sz + up2 * sz;
                v[i * 4 + 3] = p + side * sz - up2 * sz;
                u[i * 4 + 0] = new Vector2(0, 0); u[i * 4 + 1] = new Vector2(0, 1);
                u[i * 4 + 2] = new Vector2(1, 1); u[i * 4 + 3] = new Vector2(1, 0);
                // There are two triangles per star, (0,1,2) and (0,2,3), over that star's own four
                // vertices.
                t[i * 6 + 0] = i * 4 + 0; t[i * 6 + 1] = i * 4 + 1; t[i * 6 + 2] = i * 4 + 2;
                t[i * 6 + 3] = i * 4 + 0; t[i * 6 + 4] = i * 4 + 2; t[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Twinkle speed falls between 0.6 and 3.2 radians per second and base brightness
                // between 0.35 and 1.
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            // The mesh is created only after the arrays are filled. TwinkleStars(0) then gives it
            // colours straight away, since the colour array has no values yet.
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v; _starMesh.uv = u; _starMesh.triangles = t;
            _starMesh.RecalculateBounds();
            TwinkleStars(0f);
        }

        void TwinkleStars(float time)
        {
            if (_starMesh == null || _starCols == null) return;
            Color[] tints = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // s moves between 0 and 1. Brightness is base × (0.25 + 0.75 s²) × starBrightness,
                // so a star with base 0.8 moves between 0.2 and 0.8 when starBrightness is 1.
                float s = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float b = _starBase[i] * (0.25f + 0.75f * s * s) * starBrightness;
                // The three tints rotate by star index. All four corners of a star get the same
                // colour, and only alpha changes over time.
                Color t = tints[i % 3];
                Color32 c = new Color32((byte)(t.r * 255), (byte)(t.g * 255), (byte)(t.b * 255),
                                        (byte)(Mathf.Clamp01(b) * 255));
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            // The whole colour array is written back on each call, so this costs per frame in
            // proportion to the 2,600 vertices.
            _starMesh.colors32 = _starCols;
        }

        // --- point lights, parented into the chamber and scaled with it ---

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            GameObject go = Node(objName, parent, true);
            bool fresh = _fresh; // Guard A
            Light light = Get<Light>(go);
            if (fresh)
            {
                // Position and light settings are only set on a fresh object. The registered
                // distance is read from the transform's current local position, so a light that
                // already exists keeps its stored place.
                go.transform.localPosition = pos;
                light.type = LightType.Point;
                light.color = c;
                light.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight
                { light = light, local = go.transform.localPosition.magnitude, strength = strength });
        }

        void UpdateWidths(float scale)
        {
            foreach (KeyValuePair<Component, float> p in _widths)
            {
                // Type tests are combined with Unity's bool check, so destroyed renderers are
                // skipped, though their entries stay in the list.
                if (p.Key is TrailRenderer tr && tr) tr.widthMultiplier = p.Value * scale;
                else if (p.Key is LineRenderer lr && lr) lr.widthMultiplier = p.Value * scale;
            }
        }

        void UpdateLights(float scale)
        {
            foreach (StageLight s in _lights)
            {
                if (!s.light) continue;
                // len is the light's distance from the chamber origin after scaling, with a floor
                // of 0.01. Range is three times that distance, and intensity grows with its
                // square. For example, local 2 at scale 0.5 gives len 1, range 3 and intensity of
                // strength × lightIntensity.
                float len = Mathf.Max(0.01f, s.local * scale);
                s.light.range = len * 3f;
                s.light.intensity = s.strength * lightIntensity * len * len;
            }
        }

        void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            // The camera's rotation is copied rather than using a look-at. Every billboard
            // therefore stays parallel to the view plane, with its front face, the −Z side, toward
            // the camera.
            Quaternion rot = cam.transform.rotation;
            // Walked backwards so destroyed entries can be removed in place.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Inactive billboards keep their place in the list and are only skipped. Only
                // destroyed ones are removed.
                if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }

        /// <summary>UV sphere of diameter 1. Inward normals and winding when
        /// <paramref name="inside"/> is set, for a sky dome.</summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid has (lat+1)×(lon+1) vertices: the seam column is repeated at u = 0 and u =
            // 1 so UVs don't wrap, and each pole row is one point repeated. For example, 96 × 64
            // gives 6,305 vertices.
            Vector3[] verts = new Vector3[(lat + 1) * (lon + 1)];
            Vector3[] norms = new Vector3[verts.Length];
            Vector2[] uvs = new Vector2[verts.Length];
            for (int j = 0; j <= lat; j++)
            {
                float v = (float)j / lat;
                float th = v * Mathf.PI;
                for (int i = 0; i <= lon; i++)
                {
                    float u = (float)i / lon;
                    float ph = u * Mathf.PI * 2f;
                    Vector3 d = new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th),
                                            Mathf.Sin(th) * Mathf.Sin(ph));
                    int k = j * (lon + 1) + i;
                    verts[k] = d * 0.5f;
                    norms[k] = inside ? -d : d;
                    // V is flipped so that v = 1 is the top pole.
                    uvs[k] = new Vector2(u, 1f - v);
                }
            }
            List<int> tris = new List<int>(lat * lon * 6);
            for (int j = 0; j < lat; j++)
                for (int i = 0; i < lon; i++)
                {
                    // a is a vertex on ring j and b is the vertex in the same column on ring j+1.
                    // Each cell becomes two triangles, with the winding reversed when inside is
                    // set so the inner faces are the front ones.
                    int a = j * (lon + 1) + i, b = a + lon + 1;
                    if (inside) { tris.Add(a); tris.Add(b); tris.Add(a + 1); tris.Add(b); tris.Add(b + 1); tris.Add(a + 1); }
                    else        { tris.Add(a); tris.Add(a + 1); tris.Add(b); tris.Add(b); tris.Add(a + 1); tris.Add(b + 1); }
                }
            Mesh m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = verts, normals = norms, uv = uvs };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Vertex-gradient dome: two linear bands from the horizon
        /// through a slightly brightened middle colour up to the top.</summary>
        static Mesh GradientDome(Color top, Color horizon)
        {
            Mesh m = BuildSphere(96, 64, true);
            Vector3[] v = m.vertices;
            Color[] cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Vertex y runs from −0.5 to 0.5, so h runs from 0.075 to 0.925. After
                // smootherstep this is about 0.004 at the bottom, 0.5 at y = 0 and about 0.996 at
                // the top.
                float h = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                h = h * h * h * (h * (h * 6f - 15f) + 10f); // smootherstep
                // The middle colour sits 55% of the way from horizon to top and is brightened by
                // 8%. Multiplying a Color also scales its alpha, which is why alpha is set back to
                // 1 below.
                Color zen = Color.Lerp(horizon, top, 0.55f) * 1.08f;
                // With h = 0.5 at y = 0, the dome's equator gets exactly the middle colour. Below
                // it the colour blends from horizon, and above it the colour blends on to top.
                cols[i] = (h < 0.5f) ? Color.Lerp(horizon, zen, h * 2f)
                                     : Color.Lerp(zen, top, (h - 0.5f) * 2f);
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        /// <summary>4-vertex quad in the XY plane, spanning [-0.5,0.5].</summary>
        static Mesh BuildQuad()
        {
            Mesh m = new Mesh { name = "IsoQuad" };
            // The triangles go clockwise when seen from −Z, so the front face points −Z. That is
            // the side FaceCamera turns toward the camera.
            m.vertices = new Vector3[] { new Vector3(-.5f, -.5f, 0f), new Vector3(-.5f, .5f, 0f),
                                         new Vector3(.5f, .5f, 0f), new Vector3(.5f, -.5f, 0f) };
            m.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Cone, apex up, base radius 0.5.</summary>
        static Mesh BuildCone()
        {
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            // Each of the 24 segments has its own side triangle and base triangle with unshared
            // vertices, 144 in total. RecalculateNormals therefore gives flat facets and a sharp
            // rim, and the base sits at y = 0 with the apex at y = 1.
            const int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                float b = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(b) * 0.5f, 0f, Mathf.Sin(b) * 0.5f);
                Vector3 apex = new Vector3(0f, 1f, 0f);
                int k = v.Count;
                v.Add(p0);
                v.Add(apex);
                v.Add(p1);
                t.Add(k);
                t.Add(k + 1);
                t.Add(k + 2);
                k = v.Count;
                v.Add(p0);
                v.Add(p1);
                v.Add(Vector3.zero);
                t.Add(k);
                t.Add(k + 1);
                t.Add(k + 2);
            }
            Mesh m = new Mesh { name = "IsoCone" };
            m.SetVertices(v);
            m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Box of size w×h×d with edges rounded by radius r.</summary>
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            List<Vector3> v = new List<Vector3>(), no = new List<Vector3>();
            List<int> t = new List<int>();
            // hs is the inner box, shrunk by r on every side. r should not be more than half the
            // smallest dimension, so that hs stays non-negative.
            Vector3 hs = new Vector3(w * .5f - r, h * .5f - r, d * .5f - r);
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            const int seg = 24;
            foreach (Vector3 nrm in faces)
            {
                // ax and bx are two axes lying in the face, found by rotating the normal's
                // components. Each face is a 25 by 25 grid spread over [−1, 1] along both of them.
                Vector3 ax = new Vector3(nrm.y, nrm.z, nrm.x);
                Vector3 bx = Vector3.Cross(nrm, ax);
                int b = v.Count;
                for (int yy = 0; yy <= seg; yy++)
                    for (int x = 0; x <= seg; x++)
                    {
                        Vector3 p = nrm + ax * ((float)yy / seg * 2f - 1f) + bx * ((float)x / seg * 2f - 1f);
                        Vector3 q = new Vector3(p.x * w * .5f, p.y * h * .5f, p.z * d * .5f);
                        // Each grid point is scaled to the box's half-size and clamped onto the
                        // inner box, then pushed out by r along the line from the clamped point.
                        // Flat face interiors stay flat and edges and corners become
                        // quarter-circles.
                        Vector3 cp = new Vector3(Mathf.Clamp(q.x, -hs.x, hs.x),
                                                 Mathf.Clamp(q.y, -hs.y, hs.y), Mathf.Clamp(q.z, -hs.z, hs.z));
                        Vector3 dq = q - cp;
                        // Where the point was already inside the inner box the offset is close to
                        // zero, so the face normal is used in place of normalizing a zero vector.
                        Vector3 nn = dq.sqrMagnitude > 1e-8f ? dq.normalized : nrm;
                        v.Add(cp + nn * r);
                        no.Add(nn);
                    }
                for (int yy = 0; yy < seg; yy++)
                    for (int x = 0; x < seg; x++)
                    {
                        int i0 = b + yy * (seg + 1) + x;
                        t.Add(i0); t.Add(i0 + seg + 1); t.Add(i0 + 1);
                        t.Add(i0 + 1); t.Add(i0 + seg + 1); t.Add(i0 + seg + 2);
                    }
            }
            // Neighbouring faces have matching vertices along their shared edges with the same
            // positions and normals, so shading stays continuous across the seams even though the
            // vertices aren't shared.
            Mesh m = new Mesh { name = "IsoGlassBox", indexFormat = IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(no); m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>One soft radial white dot with alpha falloff.</summary>
        static Texture2D BuildGlowTexture(int size)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoGlow";
            Color[] px = new Color[size * size];
            // cc is the pixel centre. For a size of 64 it is 31.5, the point between the middle
            // four pixels.
            float cc = (size - 1) * .5f;
            for (int yy = 0; yy < size; yy++)
                for (int x = 0; x < size; x++)
                {
                    // Distance is scaled so the inscribed circle reaches 1 and clamped beyond it,
                    // so corner pixels end up with alpha 0. The alpha is (1 − d)^2.2: about 0.22
                    // halfway out and about 0.95 next to the centre at size 64.
                    float dd = Mathf.Clamp01(Mathf.Sqrt((x - cc) * (x - cc) + (yy - cc) * (yy - cc)) / cc);
                    float al = Mathf.Pow(1f - dd, 2.2f);
                    px[yy * size + x] = new Color(1f, 1f, 1f, al);
                }
            tex.SetPixels(px);
            // No mipmaps are built, and the pixel data stays readable after upload.
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>A tube: a circle of radius thick swept around an ellipse
        /// of radii (rx, rz) in the XZ plane.</summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // seg+1 rings are made, so the last ring sits exactly on the first and closes the
            // loop. Around each ring the sides wrap by modulo and are not duplicated. Ring uses
            // 360 × 12, which gives 4,332 vertices.
            Vector3[] v = new Vector3[(seg + 1) * sides];
            Vector3[] n = new Vector3[v.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = (float)i / seg * Mathf.PI * 2f;
                Vector3 c = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                Vector3 tangent = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                // Crossing up with the path tangent gives the horizontal outward direction: at
                // angle 0 the tangent is +Z and radial is +X. thick is the radius of the tube's
                // cross-section, not its full width.
                Vector3 radial = Vector3.Cross(Vector3.up, tangent.normalized).normalized;
                for (int j = 0; j < sides; j++)
                {
                    float th = (float)j / sides * Mathf.PI * 2f;
                    Vector3 dir = Vector3.up * Mathf.Cos(th) + radial * Mathf.Sin(th);
                    v[i * sides + j] = c + dir * thick;
                    n[i * sides + j] = dir;
                }
            }
            List<int> t = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    // a and b are neighbouring vertices around ring i, and c and d are the
                    // matching vertices on ring i+1. Each pair of neighbouring sides makes two
                    // triangles.
                    int a = i * sides + j, b = i * sides + (j + 1) % sides;
                    int c = a + sides, d = b + sides;
                    t.Add(a); t.Add(c); t.Add(b); t.Add(b); t.Add(c); t.Add(d);
                }
            Mesh m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }
        void ClearMatterRefs()
        {
            // This only empties the four reference collections. The objects they point to are left
            // alone.
            _grpLabels.Clear(); _subPills.Clear(); _waterPills.Clear(); _countRows.Clear();
        }

        /// <summary>SVG (origin top-left, y down) → local, for the card + closet
        /// artwork.</summary>
        static Vector3 Svg(float x, float y)
        { return new Vector3((x - 210f) * ElementsContent.Px, -(y - 129f) * ElementsContent.Px, 0f); }

    }
}
