/*
 * Builds and reuses the lab's scene pieces, so a rebuild adopts nodes already in the hierarchy
 * instead of duplicating them. Make is the single entry point. It counts how often each name is
 * asked for under a parent and returns the matching existing child or a new one, setting _fresh
 * true only for a new one. The piece builders read _fresh right after their Node call and set
 * meshes, materials and sizes only on fresh nodes, while adopted nodes keep what they already
 * carry. Meshes, textures and materials come from Persist, a keyed cache in _assets, so pieces
 * with equal keys share one asset. Glows and labels join _billboards, trails join _widths and
 * lights join _lights, and FaceCamera, UpdateWidths and UpdateLights walk those lists.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    // The scene kit the lab's files call: named nodes adopted or made, cached assets, materials,
    // balls, glows, rings, labels, electrons, photons, stars and lights.
    public partial class AtomicModelLab
    {
        #region Scene nodes

        // Adopts an existing child by name and occurrence, or creates a new one; sets _fresh when
        // the node was just created.
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The key joins the parent's instance id and the name, so occurrences are counted
            // separately per parent; seen is how many earlier calls asked for this name under this
            // parent, starting at zero.
            string occKey = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(occKey, out int seen);
            // The count grows on every call, kept or not, before any search is made.
            _occ[occKey] = seen + 1;
            if (keep)
            {
                int match = 0;
                // Only children with this exact name count, and DontSave children are skipped; the
                // second request for "Ring" under one parent takes the second such child.
                foreach (Transform child in parent)
                {
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (match++ == seen) { _fresh = false; return child.gameObject; }
                }
            }
            // UI nodes get a RectTransform from the start and go on layer 5, Unity's built-in UI
            // layer; other nodes go on _layer.
            GameObject go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            // DontSave keeps a throwaway node out of the saved scene and, through the check above,
            // out of later adoption.
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only kept nodes mark the scene as changed.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Adds T only when the object lacks it; Unity's overloaded truth test treats a destroyed
        /// component as missing.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            T comp = go.GetComponent<T>();
            return comp ? comp : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        #endregion

        #region Assets and materials

        /// <summary>
        /// Returns the asset cached under key when it is still alive and of type T. Otherwise it
        /// calls make, passes the result through Own and stores it, replacing a destroyed entry or
        /// one of another type. For a live key, later calls never run their own make, so the first
        /// caller decides the asset.
        /// </summary>
        T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            if (_assets.TryGetValue(key, out UnityEngine.Object existing) && existing is T cached && cached) return cached;
            T made = Own(make());
            _assets[key] = made;
            return made;
        }

        /// <summary>
        /// Caches like Persist, but wraps the built texture in a sprite with a centred pivot, 100
        /// pixels per unit and an equal border on all four sides for sliced drawing. Only the
        /// sprite is stored under key, so a lost sprite rebuilds its texture too.
        /// </summary>
        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border = 0f)
        {
            if (_assets.TryGetValue(key, out UnityEngine.Object existing) && existing is Sprite cached && cached) return cached;
            Texture2D tex = makeTex();
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f, 0u,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            sprite.name = key;
            Own(tex);
            _assets[key] = Own(sprite);
            return sprite;
        }

        Mesh SphereMesh => Persist("mesh_sphere", () => Resources.GetBuiltinResource<Mesh>("Sphere.fbx"));
        Mesh QuadMesh => Persist("mesh_quad", () => Resources.GetBuiltinResource<Mesh>("Quad.fbx"));
        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "AtomLine" });

        void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Sets whichever of the two colour properties the shader has, possibly both, so one
            // call serves different shaders.
            if (mat.HasProperty(_colorId)) mat.SetColor(_colorId, c);
            if (mat.HasProperty(_legacyColorId)) mat.SetColor(_legacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty("_EmissionColor")) return;
            // The emission colour only shows once the keyword is enabled.
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", c);
        }

        /// <summary>
        /// Materials without an emission property read as black.
        /// </summary>
        static Color GetEmission(Material mat) =>
            mat && mat.HasProperty("_EmissionColor") ? mat.GetColor("_EmissionColor") : Color.black;

        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The cache key comes from key alone and not from the colour or other values, so a
            // later request with the same key but another colour gets the first material
            // unchanged.
            return Persist("mat_" + key, () =>
            {
                Shader shader = LabShaders.Find("Universal Render Pipeline/Lit");
                // Falls back to the built-in Standard shader when the URP Lit shader is not found.
                if (!shader) shader = LabShaders.Find("Standard");
                var m = new Material(shader) { name = key };
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            });
        }

        Material Unlit(string key, Color c, bool additive, Texture tex)
        {
            return Persist("mat_" + key, () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                // Surface 1 makes the material transparent, Blend 2 picks additive and 0 alpha
                // blending, depth writes are off, and queue 3000 draws it among transparent
                // objects.
                if (m.HasProperty("_Surface")) m.SetFloat("_Surface", 1f);
                if (m.HasProperty("_Blend")) m.SetFloat("_Blend", additive ? 2f : 0f);
                if (m.HasProperty("_ZWrite")) m.SetFloat("_ZWrite", 0f);
                m.renderQueue = 3000;
                if (tex && m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                SetColor(m, c);
                return m;
            });
        }

        /// <summary>
        /// One halo material per colour key, textured with the shared glow and drawn additively;
        /// RingMat gives alpha-blended untextured ones.
        /// </summary>
        Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex);
        Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null);

        #endregion

        #region Stage pieces

        /// <summary>
        /// mat is a factory, so no material is looked up for an adopted node, which is returned
        /// untouched.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            // _fresh is copied at once because the next Make call, here or in the caller,
            // overwrites it.
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            // The built-in sphere is one unit across, so a radius of 0.2 needs a scale of 0.4.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Alpha is scaled by 0.85 times glowStrength and clamped to 1: alpha 0.75 at
                // strength 1 gives 0.6375.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Adopted glows are registered too, so FaceCamera turns every glow made here, fresh or
            // not.
            _billboards.Add(go.transform);
            return go.transform;
        }

        // An ellipse of radii rx (x) and rz (z) as a tube; dash and gap above zero break it into
        // dashes.
        GameObject Ring(Transform parent, float rx, float rz, float thick, Color c, float dash = 0f, float gap = 0f, bool keep = true)
        {
            GameObject go = Node("Ring", parent, keep);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!fresh) return go;
            // The mesh key rounds radii, dash and gap to thousandths and thickness to
            // ten-thousandths, so rx 1.5 gives 1500; rings whose values round alike share one tube
            // mesh.
            string key = Mathf.RoundToInt(rx * 1000f) + "_" + Mathf.RoundToInt(rz * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f)
                         + "_" + Mathf.RoundToInt(dash * 1000f) + "_" + Mathf.RoundToInt(gap * 1000f);
            // TubeMesh receives 256 and 8 as its segment counts along with the shape values.
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(rx, rz, thick, 256, 8, dash, gap));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return go;
        }

        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            TextMeshPro tmp = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) tmp.font = banglaFont;
                tmp.fontSize = size;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.color = c;
                // The text box is six font sizes wide and 1.2 high; with no wrapping and overflow
                // allowed, longer text spills past it instead of breaking lines.
                tmp.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tmp.text = P(text);
            }
            // Every label made here is registered, fresh or adopted, so FaceCamera turns it.
            _billboards.Add(go.transform);
            return tmp;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        // Keeps a label on the camera's side of its anchor, so the anchor never hides it.
        void FrontOf(Transform label, Transform anchor) => _frontLabels.Add(new FrontLabel { label = label, anchor = anchor });

        // A blue electron with its own material (so it can be recoloured alone), a bright core,
        // a glow and, when asked, a trail.
        Electron MakeElectron(Transform parent, string key, float radius, float glow, bool trail = true)
        {
            // Electrons are kept nodes, so several under one parent are told apart by their
            // occurrence order in Make.
            Transform root = Node("Electron", parent, true).transform;
            Color baseColor = Hex("4dabf7"), baseEmission = Hex("1c7ed6") * (0.9f * glowStrength);
            // The material key includes key, so each electron key gets its own lit material;
            // baseColor and baseEmission are stored on the Electron alongside it.
            MeshRenderer body = Ball(root, "Body", radius, () => Lit("electron_" + key, baseColor, 0.7f, 0.02f, baseEmission));
            Transform core = Glow(root, Hex("e7f5ff", 0.9f), radius * 2.2f, "Core");
            // With radius 0.1 and glow 1 the halo quad is 0.65 across, while the core is 2.2 radii
            // across.
            float glowSize = radius * 6.5f * glow;
            Transform halo = Glow(root, Hex("74c0fc", 0.75f), glowSize, "Glow");
            var e = new Electron { root = root, body = body, mat = body.sharedMaterial, baseColor = baseColor, baseEmission = baseEmission, core = core, glow = halo, glowSize = glowSize };
            if (trail)
            {
                // Freshness is judged by whether the root already had a TrailRenderer, because the
                // Ball and Glow calls have overwritten _fresh.
                bool fresh = !root.GetComponent<TrailRenderer>();
                e.trail = Get<TrailRenderer>(root.gameObject);
                if (fresh)
                {
                    e.trail.sharedMaterial = LineMat;
                    e.trail.time = 0.6f;
                    e.trail.minVertexDistance = 0.01f;
                    e.trail.startColor = Hex("74c0fc", 0.7f);
                    e.trail.endColor = Hex("74c0fc", 0f);
                    e.trail.shadowCastingMode = ShadowCastingMode.Off;
                }
                // The stored base width is 0.8 radii, and UpdateWidths multiplies it by the stage
                // scale.
                _widths.Add(new KeyValuePair<Component, float>(e.trail, radius * 0.8f));
            }
            return e;
        }

        void ShowTrail(Electron e, bool on)
        {
            if (e == null || !e.trail) return;
            // Clearing on switch-off drops old points, so switching back on does not draw a streak
            // from where the electron was.
            if (!on) e.trail.Clear();
            // Trails emit only in play mode.
            e.trail.emitting = on && Application.isPlaying;
        }

        // A throwaway light packet: a bright head with a glow, flown along dir by its caller.
        Photon MakePhoton(Transform parent, Color c, float size)
        {
            // Photon parts are not kept: they carry DontSave, are never adopted and are always
            // made fresh.
            Transform root = Node("Photon", parent, false).transform;
            // The head's radius is 0.09 of size, and the glow is 1.4 of size across.
            Ball(root, "Head", 0.09f * size, () => Unlit("photon_" + Key(c), c, false, null), false);
            Glow(root, c, 1.4f * size, "Glow", false);
            return new Photon { root = root };
        }

        static void Orient(Photon p, Vector3 dir)
        {
            // LookRotation needs a non-zero direction, so very short vectors leave the rotation as
            // it was.
            if (p == null || !p.root || dir.sqrMagnitude < 1e-8f) return;
            p.root.localRotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
        }

        void Kill(ref Photon p)
        {
            // Taking the photon by reference lets the caller's field be cleared in the same call.
            if (p != null && p.root) Zap(p.root.gameObject);
            p = null;
        }

        // The spiral path of the falling electron.
        LineRenderer MakePath(Transform parent, Color c)
        {
            GameObject go = Node("Path", parent, true);
            bool fresh = _fresh;
            LineRenderer lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Points are in the Path node's local space, so the path moves and scales with its
                // parent, and it starts with no points.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.positionCount = 0;
            }
            return lr;
        }

        // A fixed-seed shell of star quads around the stage.
        void BuildStars()
        {
            // An adopted star node keeps its existing mesh; the mesh below is built only for a
            // fresh node.
            _stars = Node(StarsName, _stage, true);
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(_stars);
            MeshRenderer mr = Get<MeshRenderer>(_stars);
            if (!fresh) return;
            // The fixed seed gives the same sky on every build.
            var rnd = new System.Random(23);
            int n = 400;
            var v = new Vector3[n * 4]; var uv = new Vector2[n * 4]; var tri = new int[n * 6];
            for (int i = 0; i < n; i++)
            {
                float theta = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // The arccosine of a uniform value in -1..1 spreads points evenly over the sphere
                // instead of bunching them at the poles.
                float phi = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                // Each star sits 70 to 120 units from the stage centre.
                Vector3 c = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * (70f + (float)rnd.NextDouble() * 50f);
                Vector3 f = -c.normalized;
                // The quad faces the centre; the helper axis switches from up to right when the
                // facing direction is nearly vertical, where a cross product with up would be near
                // zero.
                Vector3 right = Vector3.Cross(f, Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 up = Vector3.Cross(f, right);
                // s is the half-size, from 0.18 to 0.48.
                float s = 0.18f + (float)rnd.NextDouble() * 0.3f;
                v[i * 4] = c - right * s - up * s; v[i * 4 + 1] = c - right * s + up * s;
                v[i * 4 + 2] = c + right * s + up * s; v[i * 4 + 3] = c + right * s - up * s;
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1); uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                // Each quad has two triangles, corners 0-1-2 and 0-2-3; 400 stars make 1600
                // vertices and 2400 indices.
                tri[i * 6] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2;
                tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
            }
            var mesh = Own(new Mesh { name = "AtomStars" });
            mesh.vertices = v; mesh.uv = uv; mesh.triangles = tri;
            mesh.RecalculateBounds();
            mf.sharedMesh = mesh;
            mr.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default")) { name = "AtomStars", mainTexture = GlowTex });
            mr.shadowCastingMode = ShadowCastingMode.Off;
        }

        // A point light on the stage whose range and intensity follow the stage's scale.
        void AddLight(string objName, Vector3 pos, Color c, float strength)
        {
            // Lights hang under _view, and local records their distance from its origin.
            GameObject go = Node(objName, _view, true);
            bool fresh = _fresh;
            Light light = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                light.type = LightType.Point;
                light.color = c;
                light.shadows = LightShadows.None;
            }
            // Every call records the light, whether it was adopted or fresh.
            _lights.Add(new StageLight { light = light, local = go.transform.localPosition.magnitude, strength = strength });
        }

        void UpdateLights(float scale)
        {
            foreach (StageLight stage in _lights)
            {
                if (!stage.light) continue;
                // d is the scaled distance, at least 0.01. With local 2 and scale 0.5, d is 1,
                // range is 3 and intensity is strength times lightIntensity; doubling the scale
                // doubles the range and quadruples the intensity.
                float d = Mathf.Max(0.01f, stage.local * scale);
                stage.light.range = d * 3f;
                stage.light.intensity = stage.strength * lightIntensity * d * d;
            }
        }

        void UpdateWidths(float scale)
        {
            foreach (var entry in _widths)
            {
                // Only trail and line renderers are resized; destroyed entries and other
                // components are passed over.
                if (entry.Key is TrailRenderer tr && tr) tr.widthMultiplier = entry.Value * scale;
                else if (entry.Key is LineRenderer lr && lr) lr.widthMultiplier = entry.Value * scale;
            }
        }

        // Turns every floating label and glow toward the camera, and keeps front labels ahead of
        // their anchors.
        void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            Quaternion want = cam.transform.rotation;
            // Walking backwards lets destroyed entries be removed without skipping the next one.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Inactive pieces keep their rotation. All others copy the camera's rotation, so
                // they lie parallel to the view plane instead of each pointing at the camera.
                if (t.gameObject.activeInHierarchy) t.rotation = want;
            }
            foreach (FrontLabel f in _frontLabels)
            {
                if (!f.label || !f.anchor) continue;
                Vector3 toCam = (cam.transform.position - f.anchor.position).normalized;
                // The label sits one anchor x-scale from the anchor's centre, toward the camera.
                f.label.position = f.anchor.position + toCam * f.anchor.lossyScale.x;
            }
        }

        #endregion
    }
}
