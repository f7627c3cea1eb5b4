/*
 * Builds and updates the lab's scene objects: shared materials, named children that are reused
 * across rebuilds, meshes, lights, lines, labels and a starry backdrop. Make is the core of it: it
 * either returns an existing saved child or creates a new one, and it records which case happened
 * in _fresh. Each builder reads _fresh immediately after its own Make call, and configures
 * components only on a fresh object. Builders also register their objects in _billboards, _widths
 * and _lights. FaceCamera, UpdateWidths, UpdateLights and TwinkleStars then rewrite those lists
 * each time they are called.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        /// <summary>
        /// Builds a lit transparent material under the key "mat_" plus the given key. Smoothness,
        /// metallic and cull are written only when the shader exposes those properties, so a shader
        /// without them still gets colour and emission.
        /// </summary>
        Material Glass(string key, Color c, float smooth, Color emission) => Persist("mat_" + key, () =>
        {
            var m = LitBase();
            m.name = key;
            MakeTransparent(m, false);
            SetColor(m, c);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);
            SetEmission(m, emission);
            return m;
        });
        /// <summary>
        /// Unlit counterpart of Glass. With transparent = false the material stays opaque and
        /// additive is ignored. The texture is written under both _BaseMap and _MainTex where
        /// present, so either naming convention picks it up.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true) => Persist("mat_" + key, () =>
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
        /// <summary>
        /// The prefixes halo_, ring_ and ringglow_ keep the three uses apart, so one colour yields
        /// three separate Persist keys. The halo is additive and textured with GlowTex; the plain
        /// ring is neither.
        /// </summary>
        Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex);
        Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null);
        // A luminous ring is two shells: a tighter bright one and a wider, dimmer halo.
        Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, true, null);

        // Per-renderer tints go through one shared property block, so the
        // materials themselves stay shared.
        void Tint(Renderer r, Color c, Color emission)
        {
            // Destroyed or missing renderers are skipped. The block is read back from the renderer
            // before writing, so values it already holds (such as those from TintColor) survive.
            // The colour goes to both ColorId and LegacyColorId, so shaders using either property
            // name receive it.
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }
        /// <summary>
        /// Same as Tint but leaves emission untouched. It is used for the additive glow quads,
        /// whose only tint is colour and alpha.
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

        // Create or reuse a named child. `keep` marks it as part of the built scene
        // so it is saved; objects made with keep = false are not saved.
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // Several siblings may share a name. Count how often each (parent, name)
            // has been asked for and pair the n-th request with the n-th match, which
            // is stable across rebuilds because it is still the same lookup.
            var key = parent.GetInstanceID() + "/" + objName;
            // Every request counts, including keep = false ones. For example, three calls for
            // "Label" under one parent see seen = 0, 1 and 2, and on a rebuild they map to the
            // first, second and third saved "Label" child in sibling order.
            _occ.TryGetValue(key, out int seen);
            _occ[key] = seen + 1;
            // Objects made with keep = false are never looked up, so every such request creates a
            // new object.
            if (keep)
            {
                int match = 0;
                foreach (Transform ch in parent)
                {
                    // DontSave children are skipped, so throwaway objects never take the place of
                    // a saved one in the count.
                    if (ch.name != objName || (ch.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (match++ != seen) continue;
                    _fresh = false;
                    return ch.gameObject;
                }
            }
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // Layer 5 is Unity's built-in UI layer; everything else goes on _layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only creating a saved object marks the scene as changed. _fresh is overwritten by
            // the next Make, so callers must copy it before making another child.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component or adds one, so calling it on a reused object never
        /// duplicates components.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        // ---------- primitives ----------

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A reused object is returned as is. Its saved scale, mesh and material are kept, and
            // new arguments are not applied to it.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// Sphere of the given radius. SphereMesh is scaled by 2 * radius, so a mesh of diameter 1
        /// gets that radius. The material is passed as a factory and is only invoked when the
        /// object is new.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        // A soft additive halo that always faces the camera.
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // The halo alpha is the input alpha scaled by 0.85 and glowStrength, then clamped.
                // For example, a = 0.75 with glowStrength 1 gives 0.6375.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Registered even when reused, so FaceCamera keeps turning it. Each call adds another
            // entry.
            _billboards.Add(go.transform);
            return go.transform;
        }

        // A solid, lit electron sphere with a bright white glow.
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // The body material is always the fixed electron blue. The colour c reaches the
            // electron only through the property-block tint in ColorBall below.
            var b = Ball(go.transform, "Body", radius, () => Lit("electron", Hex("4dabf7", 1f), 0.7f, 0.02f, Hex("1c7ed6", 1f) * 0.9f), keep: keep);
            // The halo quad is 6.5 times the radius across; radius 0.1 gives a 0.65-unit quad.
            var halo = Glow(go.transform, Hex("ffffff", 0.75f), radius * 6.5f, keep: keep);
            var b3 = new Ball3 { root = go.transform, body = b, glow = halo,
                glowR = halo.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b3, c, 1f);
            return b3;
        }

        // Recolours an atom's body and halo through property blocks.
        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Body colour is c darkened toward black: bright = 1 gives c, and bright = 0 gives 25%
            // of c. Emission grows linearly with bright and glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            // Only the glow's alpha depends on brightness. With glowStrength 1, bright = 1 gives
            // alpha 0.55, and values above 1 clamp.
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        // A billboarded TMP label.
        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var tm = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) tm.font = banglaFont;
                tm.fontSize = size;
                tm.alignment = TextAlignmentOptions.Center;
                tm.textWrappingMode = TextWrappingModes.NoWrap;
                tm.overflowMode = TextOverflowModes.Overflow;
                tm.color = c;
                // The rect is 6 sizes wide and 1.2 tall; size 2 gives 12 by 2.4. With no wrapping
                // and overflow enabled, longer text simply extends past it.
                tm.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tm.text = P(text);
                var mr = tm.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Text and colour are set only on creation. Later changes go through SetLabel, while
            // orientation is handled by FaceCamera.
            _billboards.Add(go.transform);
            return tm;
        }

        /// <summary>
        /// Updates text and colour of an existing label; null or destroyed labels are ignored.
        /// </summary>
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        // A luminous ring built from a generated tube mesh plus a wider glow tube.
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // The glow child is requested even on reuse so that its Make count and components stay
            // in step. fresh was copied before this call, because this Make overwrites _fresh.
            var glow = Node("Ring Glow", go.transform, keep);
            var mfG = Get<MeshFilter>(glow);
            var mrG = Get<MeshRenderer>(glow);
            if (!fresh) return go;

            // Radius and thickness are rounded into the mesh key; r = 1.25 and thick = 0.02 give
            // "1250_200". Rings that differ below that precision get the same key.
            var key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            // The halo is a wider concentric tube, so it reads as a glow rather than
            // a second piece of geometry.
            mfG.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // The glow tube is 4.5 times thicker, with alpha fixed at 0.16 times glowStrength
            // whatever the input alpha.
            mrG.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            mrG.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mrG.receiveShadows = false;
            return go;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Positions are in the object's local space and start empty; callers fill them
                // later.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // The base width is stored rather than applied, and UpdateWidths multiplies it by the
            // current scale. An entry is added on every call, reused or not.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // The object is not created here, so freshness is judged by whether a TrailRenderer
            // already exists rather than by _fresh.
            var fresh = !go.GetComponent<TrailRenderer>();
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // Head wide and bright, tail tapering while fading to nothing.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var grad = new Gradient();
                grad.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = grad;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Set on every call, so trails emit only while the application is playing.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // Background: a gradient dome and a field of procedural stars whose
        // brightness is rewritten per frame.

        void BuildBackdrop(Transform parent)
        {
            var back = Node("Backdrop", parent);
            var freshDome = _fresh;
            var mfDome = Get<MeshFilter>(back);
            var mrDome = Get<MeshRenderer>(back);
            // The dome material is also reapplied when _upgrade is set, not only on creation.
            if (freshDome || _upgrade)
            {
                // BuildSphere meshes are one unit across, so a scale of 260 gives a dome of radius
                // 130. That surrounds the stars, which lie 70 to 120 units out.
                back.transform.localScale = Vector3.one * 260f;
                mrDome.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mrDome.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mrDome.receiveShadows = false;
            }
            // Each colour pair builds its dome mesh once and it is shared.
            var top = backgroundTop; var bottom = backgroundBottom;
            // The mesh is assigned on every call, so a change to backgroundTop or backgroundBottom
            // reaches a reused dome; the key changes with both colours.
            mfDome.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom), () => GradientDome(top, bottom));
            back.SetActive(showBackdrop);

            var stars = Node("Stars", parent);
            var freshStars = _fresh;
            var mfS = Get<MeshFilter>(stars);
            var mrS = Get<MeshRenderer>(stars);
            if (freshStars)
            {
                mrS.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                mrS.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mrS.receiveShadows = false;
            }
            // Called on every build, so _starMesh and the twinkle arrays are recreated each time.
            BuildStarMesh();
            mfS.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            // Star mesh: each star is a 4-vertex quad sitting on a random direction
            // far out, with per-vertex colour carrying its brightness.
            var rnd = new System.Random(23);
            // Fixed seed 23, so the same 650 stars appear in the same places on every build.
            const int n = 650;
            var verts = new Vector3[n * 4];
            var uvs = new Vector2[n * 4];
            var tris = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n];
            _starSpeed = new float[n];
            _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                var th = (float)rnd.NextDouble() * Mathf.PI * 2;
                // Taking acos of a uniform value in [-1, 1] spreads directions evenly over the
                // sphere instead of bunching them at the poles.
                var ph = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                var far = 70f + (float)rnd.NextDouble() * 50f;
                var dir = new Vector3(Mathf.Sin(ph) * Mathf.Cos(th), Mathf.Cos(ph), Mathf.Sin(ph) * Mathf.Sin(th)) * far;
                // Billboard basis in the tangent plane at that point.
                var n0 = -dir.normalized;
                // The helper axis switches to right when the direction is within about 26 degrees
                // of vertical (|y| >= 0.9), where a cross product with up would degenerate.
                var u = Vector3.Cross(n0, Mathf.Abs(n0.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var v = Vector3.Cross(n0, u);
                // s is the half-width of the star's quad. About 8% of stars are large, with s from
                // 0.55 to 0.90; the rest range from 0.18 to 0.40.
                var s = rnd.NextDouble() < 0.08 ? 0.55f + (float)rnd.NextDouble() * 0.35f : 0.18f + (float)rnd.NextDouble() * 0.22f;
                // The corner order matches the uvs below and the two triangles (0,1,2) and
                // (0,2,3).
                verts[i * 4 + 0] = dir - u * s - v * s;
                verts[i * 4 + 1] = dir - u * s + v * s;
                verts[i * 4 + 2] = dir + u * s + v * s;
                verts[i * 4 + 3] = dir + u * s - v * s;
                uvs[i * 4 + 0] = new Vector2(0, 0); uvs[i * 4 + 1] = new Vector2(0, 1);
                uvs[i * 4 + 2] = new Vector2(1, 1); uvs[i * 4 + 3] = new Vector2(1, 0);
                tris[i * 6 + 0] = i * 4; tris[i * 6 + 1] = i * 4 + 1; tris[i * 6 + 2] = i * 4 + 2;
                tris[i * 6 + 3] = i * 4; tris[i * 6 + 4] = i * 4 + 2; tris[i * 6 + 5] = i * 4 + 3;
                // Each star gets its own phase, a speed of 0.6 to 3.2 and a base brightness of
                // 0.35 to 1.0, all consumed by TwinkleStars.
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2;
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            // Colours are not set here; the TwinkleStars(0) call below writes the first set.
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = verts;
            _starMesh.uv = uvs;
            _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            TwinkleStars(0f);
        }

        void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null) return;
            var cs = new[] { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // tw oscillates between 0 and 1.
                var tw = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // Squaring tw sharpens the peaks, and the 0.25 floor keeps stars from vanishing.
                // For example, base 0.8 with starBrightness 1 swings between 0.2 and 0.8.
                var a = _starBase[i] * (0.25f + 0.75f * tw * tw) * starBrightness;
                var c = cs[i % 3];
                var col = new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(Mathf.Clamp01(a) * 255));
                // The three tints cycle by index, and all four corners of a quad get the same
                // colour, so each star is flat-coloured.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = col;
            }
            _starMesh.colors32 = _starCols;
        }

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent);
            var fresh = _fresh;
            var lt = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                lt.type = LightType.Point;
                lt.color = c;
                lt.shadows = LightShadows.None;
            }
            // The light's distance from its parent origin is measured from its current local
            // position, so a reused light keeps its saved placement. An entry is added on every
            // call.
            _lights.Add(new StageLight { light = lt, local = go.transform.localPosition.magnitude, strength = strength });
        }

        // Line and trail widths follow the current visual scale.
        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                // Destroyed renderers fail the truth test and are skipped; the width is the stored
                // base times scale.
                if (kv.Key is TrailRenderer tr && tr) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        // Light range and intensity follow the current visual scale, and
        // lightIntensity scales all scene lights.
        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // d is the scaled distance, floored at 0.01 so a light at the origin still gets a
                // nonzero range.
                var d = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = d * 3f;
                // Intensity grows with the square of d. For example, local 2 and scale 0.5 give d
                // = 1, range 3 and intensity strength * lightIntensity.
                sl.light.intensity = sl.strength * lightIntensity * d * d;
            }
        }

        void FaceCamera()
        {
            var cam = Cam;
            if (!cam) return;
            var rr = cam.transform.rotation;
            // The loop walks backwards so RemoveAt on a destroyed entry does not skip the next
            // one. Inactive objects keep their old rotation. Copying the camera's rotation leaves
            // quads and labels parallel to the view plane.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var b = _billboards[i];
                if (!b) { _billboards.RemoveAt(i); continue; }
                if (b.gameObject.activeInHierarchy) b.rotation = rr;
            }
        }

        // ---------- meshes ----------

        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid has (lat + 1) by (lon + 1) vertices, with the seam column duplicated so u
            // runs cleanly from 0 to 1. A 96 by 64 grid gives 6305 vertices and 12288 triangles.
            var verts = new Vector3[(lat + 1) * (lon + 1)];
            var normals = new Vector3[verts.Length];
            var uvs = new Vector2[verts.Length];
            for (int y = 0; y <= lat; y++)
            {
                var v = (float)y / lat;
                var th = v * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    var u = (float)x / lon;
                    var ph = u * Mathf.PI * 2;
                    var p = new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph));
                    var idx = y * (lon + 1) + x;
                    // Vertices are halved, so the mesh is one unit across. th = 0 is the top pole
                    // (y = 0.5), and the uv v coordinate is flipped so the top row sits at v = 1.
                    verts[idx] = p * 0.5f;
                    normals[idx] = inside ? -p : p;
                    uvs[idx] = new Vector2(u, 1f - v);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    var i = y * (lon + 1) + x;
                    var i1 = i + lon + 1;
                    // inside reverses both the normals and the triangle winding, so the faces are
                    // visible from within the sphere.
                    if (inside)
                    {
                        tris.Add(i); tris.Add(i1); tris.Add(i + 1);
                        tris.Add(i1); tris.Add(i1 + 1); tris.Add(i + 1);
                    }
                    else
                    {
                        tris.Add(i); tris.Add(i + 1); tris.Add(i1);
                        tris.Add(i1); tris.Add(i + 1); tris.Add(i1 + 1);
                    }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = verts, normals = normals, uv = uvs };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        static Mesh GradientDome(Color top, Color bottom)
        {
            var m = BuildSphere(96, 64, true);
            var verts = m.vertices;
            var cols = new Color[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                // A smoothstep-like ramp keeps the base dark and a slightly brightened
                // middle colour between bottom and top.
                var t = Mathf.Clamp01(verts[i].y * 0.85f + 0.5f);
                // The smootherstep curve 6t^5 - 15t^4 + 10t^3. Because y runs from -0.5 to 0.5, t
                // spans only 0.075 to 0.925 before this step, so the poles land at about 0.0035
                // and 0.9965 rather than exactly on the end colours.
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                // The middle colour is 55% of the way toward the top and raised by 8%. The
                // multiply scales alpha too, which is why alpha is reset to 1 below.
                var mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            // Winding is clockwise as seen from -z, so the front face points toward a camera
            // looking along +z. That matches the rotation FaceCamera copies onto it.
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        static Mesh BuildCone()
        {
            // Unit cone: base on the xz-plane at y=0 with radius 0.5, apex at y=1,
            // with a closed base.
            const int seg = 24;
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i < seg; i++)
            {
                var a0 = (float)i / seg * Mathf.PI * 2;
                var a1 = (float)(i + 1) / seg * Mathf.PI * 2;
                var p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                var apex = new Vector3(0f, 1f, 0f);
                // Side and base triangles each get their own vertices and nothing is shared, so
                // RecalculateNormals gives flat per-face shading. Twenty-four segments make 144
                // vertices and 48 triangles.
                var b = verts.Count; verts.Add(p0); verts.Add(apex); verts.Add(p1);
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                b = verts.Count; verts.Add(p0); verts.Add(p1); verts.Add(Vector3.zero);
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
