/*
 * Builds the lab stage's scenery and small scene parts, then keeps them updated each frame. The
 * build helpers (labels, rings, lines, trails, lights, the backdrop dome and the star field)
 * register what needs per-frame work in shared lists: _billboards for FaceCamera, _widths for
 * UpdateWidths and _lights for UpdateLights. Most builders call Node first and then read _fresh,
 * so one-time setup runs only when that flag is set, while list registration runs on every call.
 * The static mesh and texture generators at the end produce the procedural geometry used by these
 * builders.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    /// <summary>
    /// Isometric science-lab stage: gradient dome, star field, glass pipes and matte bulb balls.
    /// </summary>
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>Tint a ball: empty ball goes near-black, full ball glows bright.</summary>
        private void ColorBall(TableLab.Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // The body's lerp factor runs from 0.25 to 1, so an empty ball keeps a quarter of its
            // colour rather than going fully black; bright 0 gives zero emission, and bright 1
            // gives emission of c times 0.55 times glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            // The glow keeps the ball's RGB and carries brightness only in alpha; for example,
            // bright 1 with glowStrength 2 gives 1.1, which is clamped to 1.
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        /// <summary>World label with Bangla shaping and an outline; set up once when fresh,
        /// then turned toward the camera in FaceCamera.</summary>
        private TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);                    // keep across LevelSlot rebuild
            // Captured right after Node and before any other builder call, so the branch below
            // reflects this label's node.
            bool fresh = _fresh;
            var tmp = Get<TextMeshPro>(go);
            if (fresh)                               // text set once on a new label
            {
                if (banglaFont) tmp.font = banglaFont;
                tmp.fontSize = size;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.color = c;
                // The rect is sized from the font size; for example, size 4 gives a 24 by 4.8 box,
                // and overflow mode lets longer text spill past it.
                tmp.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tmp.text = P(text);                               // Bangla-aware shaping
                Outline(tmp);
                // Labels never cast shadows.
                var mr = tmp.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = ShadowCastingMode.Off;
            }
            else
            {
                // On a reused label, only the font and the outline material are repaired; text,
                // colour and size are left to SetLabel.
                if (!tmp.font && banglaFont) tmp.font = banglaFont;         // asset swap re-wires
                var s = tmp.fontSharedMaterial;
                // Unity adds "(Instance)" to the name of a runtime material copy, so such a
                // material, or a missing one, is replaced with the shared outline material.
                if (!s || s.name.Contains("(Instance)")) Outline(tmp);       // persisted outline settings
            }
            // Label adds the transform again on every call, so a label made flat with Flat must be
            // flattened again after each Label call.
            _billboards.Add(go.transform); // always: level-slot rebuild destroys old slot
            return tmp;
        }

        /// <summary>Keep a label flat in its parent's plane instead of facing the camera.
        /// Removes it from the billboard list so per-frame facing can't reintroduce tilt.</summary>
        private TextMeshPro Flat(TextMeshPro t)
        {
            if (!t) return t;
            // FaceCamera overwrites the world rotation of every listed transform, so the removal
            // must come before the reset below.
            _billboards.Remove(t.transform);
            t.transform.localRotation = Quaternion.identity;
            return t;
        }

        /// <summary>Dark navy outline on a persisted copy of the font's own material, one per font;
        /// the font's base material stays untouched.</summary>
        private void Outline(TextMeshPro t)
        {
            if (!t || !t.font || !t.font.material) return;
            var f = t.font;
            // The Persist key holds the font name, so every label using the same font shares one
            // outline material.
            t.fontSharedMaterial = Persist($"mat_tmp_outline_{f.name}", () =>   // never modify a shared font material
            {
                var m = new Material(f.material) { name = f.name + " Outline" };
                m.EnableKeyword(TMPro.ShaderUtilities.Keyword_Outline);
                m.SetFloat(TMPro.ShaderUtilities.ID_OutlineWidth, 0.22f);
                m.SetColor(TMPro.ShaderUtilities.ID_OutlineColor, new Color32(8, 10, 28, 255));
                return m;
            });
        }

        private static void NoOutline(TextMeshPro t)
        {
            if (t && t.font && t.font.material) t.fontSharedMaterial = t.font.material;
        }

        /// <summary>True when the label already shows the shaped form of this raw text.</summary>
        private static bool SameText(TMP_Text t, string raw)
        {
            KeyValuePair<string, string> last;
            // Both checks are needed: the raw text must match the last raw text, and the label
            // must still show the shaped string from that time. If other code changed t.text, the
            // label is shaped again.
            return s_lastText.TryGetValue(t.GetInstanceID(), out last) && last.Key == raw && t.text == last.Value;
        }

        /// <summary>Shapes the raw text and records the pair so SameText can skip repeat assignments.</summary>
        private static string Shaped(TMP_Text t, string raw)
        {
            string s = P(raw);
            // s_lastText is static and keyed by instance ID, so entries are shared across all
            // TableLab components.
            s_lastText[t.GetInstanceID()] = new KeyValuePair<string, string>(raw, s);
            return s;
        }

        /// <summary>
        /// Colour is written only when it differs, and text is shaped and assigned only when
        /// SameText reports a change. This keeps repeated per-frame calls cheap.
        /// </summary>
        private static void SetLabel(TextMeshPro t, string text, Color c)
        { if (t) { if (t.color != c) t.color = c; if (SameText(t, text)) return; t.text = Shaped(t, text); } }

        /// <summary>Stand a ring upright by rotating it 90 degrees about X.</summary>
        private static GameObject FaceRing(GameObject g)
        { if (g) g.transform.localRotation = Quaternion.Euler(90f, 0f, 0f); return g; }

        /// <summary>Full circular tube (orbital rib / electron ring) with a wider translucent glow tube around it.</summary>
        private GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var node = Node(objName, parent, keep);
            // Read before the child Node call below, so it describes the ring node, not its glow
            // child.
            bool firstBuild = _fresh;

            var mf = Get<MeshFilter>(node); var mr = Get<MeshRenderer>(node);

            // Node is called for the glow child even on warm ticks, before the early return, so
            // the child stays kept alongside its parent.
            var glowNode = Node("Ring Glow", node.transform, keep);    // child must keep too
            var gmf = Get<MeshFilter>(glowNode); var gmr = Get<MeshRenderer>(glowNode);
            if (!firstBuild) return node;    // warm tick: nothing else changes
            // The cache key rounds the radius to thousandths and the thickness to ten-thousandths;
            // for example, r 1.25 and thick 0.02 give "1250_200".
            var key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist($"mesh_tube_{key}", () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            // The glow tube follows the same circle at 4.5 times the thickness, with 10 sides
            // instead of 12.
            gmf.sharedMesh = Persist($"mesh_tubeglow_{key}", () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gmr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gmr.shadowCastingMode = ShadowCastingMode.Off; gmr.receiveShadows = false;
            return node;
        }

        private LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;                             // round pipe-end caps
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // Added on every call, including when not fresh, so UpdateWidths can scale this
            // renderer each frame by its base width.
            _widths.Add(new KeyValuePair<Component, float>(lr, width)); // always: per-frame width updates
            return lr;
        }

        private TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness here comes from whether a TrailRenderer already exists, not from _fresh,
            // because this method creates no node of its own.
            bool fresh = go.GetComponent<TrailRenderer>() == null;
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // The width tapers from full at the head to zero at the tail. Alpha fades from 0.7
                // to 0 over the 0.45 second trail life.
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
            // Emission is set on every call, so trails only record points in play mode.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        private void BuildBackdrop(Transform parent)
        {
            // inverted gradient dome behind the stage: one mesh per color pair,
            // shared by all level instances.
            var dome = Node("Backdrop", parent, true);   // keep across LevelSlot rebuild
            bool domeFresh = _fresh;
            var domeMf = Get<MeshFilter>(dome);
            var domeMr = Get<MeshRenderer>(dome);
            // The dome material and scale are set again when _upgrade is set, even on a reused
            // node.
            if (domeFresh || _upgrade)
            {
                dome.transform.localScale = Vector3.one * 260f;
                // Render queue 2990 is just below Unity's transparent queue at 3000, so the dome
                // draws before transparent objects.
                domeMr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                domeMr.shadowCastingMode = ShadowCastingMode.Off; domeMr.receiveShadows = false;
            }
            var dTop = backgroundTop; var dBot = backgroundBottom;   // color identity only, see Key
            // The mesh is fetched on every call and keyed by both colours, so changing
            // backgroundTop or backgroundBottom selects a different dome mesh.
            domeMf.sharedMesh = Persist($"mesh_dome_{Key(dTop)}_{Key(dBot)}", () => GradientDome(dTop, dBot));
            dome.SetActive(showBackdrop);


            var stars = Node("Stars", parent, true);          // keep across LevelSlot rebuild
            bool starsFresh = _fresh;
            var smf = Get<MeshFilter>(stars);
            var smr = Get<MeshRenderer>(stars);
            if (starsFresh)
            {
                smr.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = ShadowCastingMode.Off; smr.receiveShadows = false;
            }
            // Runs on every backdrop build, replacing _starMesh and the star arrays even when the
            // node is reused.
            BuildStarMesh();                                    // one mesh for all ~650 dots
            smf.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }

        /// <summary>~650 small billboard quads on a shell, phases/speeds fixed at build so the brightness
        /// wave is stable across rebuilds; TwinkleStars animates their colors.</summary>
        private void BuildStarMesh()
        {
            // The fixed seed gives the same random sequence each build, so star placement, phases
            // and speeds repeat across rebuilds.
            var rnd = new System.Random(23);
            const int count = 650;
            var vertices = new Vector3[count * 4];
            var uvs = new Vector2[count * 4];
            var triangles = new int[count * 6];
            _starCols = new Color32[count * 4];
            _starPhase = new float[count];
            _starSpeed = new float[count];
            _starBase = new float[count];
            for (int i = 0; i < count; i++)
            {
                // u is an angle, and v is uniform in -1 to 1 used as height. With w as the
                // matching ring radius, this spreads points evenly over the unit sphere.
                float u = (float)rnd.NextDouble() * Mathf.PI * 2f, v = (float)rnd.NextDouble() * 2f - 1f;
                float w = Mathf.Sqrt(1f - v * v);
                // Each star sits between 70 and 120 units from the origin.
                float shell = 70f + (float)rnd.NextDouble() * 50f;
                var center = new Vector3(w * Mathf.Cos(u), v, w * Mathf.Sin(u)) * shell;
                var toCam = (-center).normalized;
                // The quad's right axis comes from crossing the inward direction with world up.
                // World right is used instead near the poles, where the cross with up would shrink
                // toward zero.
                var right = Vector3.Cross(toCam, Mathf.Abs(toCam.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var up = Vector3.Cross(toCam, right);
                // About 8 percent of stars get a half-size of 0.55 to 0.90; the rest get 0.18 to
                // 0.40.
                float size = rnd.NextDouble() < 0.08 ? 0.55f + (float)rnd.NextDouble() * 0.35f : 0.18f + (float)rnd.NextDouble() * 0.22f; // occasional bright anchors
                vertices[i * 4] = center - right * size - up * size;
                vertices[i * 4 + 1] = center - right * size + up * size;
                vertices[i * 4 + 2] = center + right * size + up * size;
                vertices[i * 4 + 3] = center + right * size - up * size;
                uvs[i * 4] = new Vector2(0, 0); uvs[i * 4 + 1] = new Vector2(0, 1);
                uvs[i * 4 + 2] = new Vector2(1, 1); uvs[i * 4 + 3] = new Vector2(1, 0);
                triangles[i * 6] = i * 4; triangles[i * 6 + 1] = i * 4 + 1; triangles[i * 6 + 2] = i * 4 + 2;
                // Each star uses four vertices and two triangles (0,1,2 and 0,2,3), matching the
                // index layout of BuildQuad.
                triangles[i * 6 + 3] = i * 4; triangles[i * 6 + 4] = i * 4 + 2; triangles[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = vertices;
            _starMesh.uv = uvs;
            _starMesh.triangles = triangles;
            _starMesh.RecalculateBounds();
            // Fills the initial colours so the new mesh is not left without colours until the next
            // animation tick.
            TwinkleStars(0f);
        }

        private void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null) return;
            var tint = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // wave runs from 0 to 1. Squaring it in the next line keeps stars dim for more of
                // each cycle.
                float wave = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // For example, with base 0.5 and starBrightness 1, the value ranges from 0.125 at
                // the wave's trough to 0.5 at its peak; it is clamped to 0..1 when it becomes
                // alpha.
                float value = _starBase[i] * (0.25f + 0.75f * wave * wave) * starBrightness;
                // The tint cycles through indices 0 to 2, so StarTints must hold at least three
                // entries.
                var rgb = tint[i % 3];
                var c = new Color32((byte)(rgb.r * 255), (byte)(rgb.g * 255), (byte)(rgb.b * 255), (byte)(Mathf.Clamp01(value) * 255));
                // All four corners of a quad share one colour, so each star twinkles as a flat
                // dot.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            _starMesh.colors32 = _starCols;
        }

        /// <summary>Local point light; UpdateLights scales its range and intensity with the layout scale.</summary>
        private void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent, true);
            bool fresh = _fresh;
            var light = Get<Light>(go);
            if (fresh)
            {
                // Position, type and colour are set only on a fresh node, but distance and
                // strength are recorded on every call.
                go.transform.localPosition = pos;
                light.type = LightType.Point;
                light.color = c;
                light.shadows = LightShadows.None;
            }
            // local is the light's distance from its parent origin, and UpdateLights scales it
            // with the layout.
            _lights.Add(new StageLight { light = light, local = go.transform.localPosition.magnitude, strength = strength });
        }

        private void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                var tr = kv.Key as TrailRenderer;
                // The `as` cast plus Unity's bool check skip destroyed renderers as well as the
                // other type.
                if (tr) { tr.widthMultiplier = kv.Value * scale; continue; }
                var lr = kv.Key as LineRenderer;
                if (lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        private void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // The 0.01 floor keeps range and intensity above zero for a light at the origin or
                // a zero scale.
                float dist = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = dist * 3.0f;
                // Intensity grows with the square of the scaled distance; for example, local 2 and
                // scale 1.5 give distance 3, range 9 and intensity strength times lightIntensity
                // times 9.
                sl.light.intensity = sl.strength * lightIntensity * dist * dist;
            }
        }

        private void FaceCamera()
        {
            var cam = Cam;
            if (!cam) return;
            var rot = cam.transform.rotation;
            // The loop runs backwards so RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = _billboards.Count - 1; i >= 0; i--)       // skip destroyed/level-swap holes
            {
                var tr = _billboards[i];
                if (!tr) { _billboards.RemoveAt(i); continue; }
                // Copying the camera's world rotation makes every label share the view
                // orientation. Inactive ones are left alone.
                if (tr.gameObject.activeInHierarchy) tr.rotation = rot;
            }
        }
        // ---------- procedural assets ----------

        private static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // Each row has lon + 1 vertices, so the seam column is duplicated and u runs fully
            // from 0 to 1 without wrapping.
            var vertices = new Vector3[(lat + 1) * (lon + 1)];
            var normals = new Vector3[vertices.Length];
            var uvs = new Vector2[vertices.Length];
            for (int y = 0; y <= lat; y++)
            {
                float v = (float)y / lat, phi = v * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float u = (float)x / lon, theta = u * Mathf.PI * 2f;
                    var n = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta));
                    int i = y * (lon + 1) + x;
                    // Vertices lie at radius 0.5, so the sphere has a diameter of 1 before
                    // scaling.
                    vertices[i] = n * 0.5f;
                    // For an inside sphere, normals are flipped inward and the winding below is
                    // reversed, so faces are seen from inside.
                    normals[i] = inside ? -n : n;
                    uvs[i] = new Vector2(u, 1f - v);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    // a is a vertex in this row and b is the vertex directly below it in the next
                    // row; each grid cell becomes two triangles.
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    if (inside) tris.AddRange(new[] { a, b, a + 1, b, b + 1, a + 1 });
                    else tris.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = vertices, normals = normals, uv = uvs };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Inside-out sphere whose vertex colors blend bottom, a brightened mid tone and top
        /// by smoothstepped height.</summary>
        private static Mesh GradientDome(
            Color top, Color bottom)
        {
            var m = BuildSphere(96, 64, true);
            var v = m.vertices;
            var cols = new Color[v.Length];
            const float simmer = 0.55f;
            for (int i = 0; i < v.Length; i++)
            {
                // r maps local height -0.5..0.5 to 0.05..0.95; s is the smootherstep
                // 6r^5-15r^4+10r^3, which flattens the blend near the poles.
                float r = Mathf.Clamp01(v[i].y * 0.9f + 0.5f), s = r * r * r * (r * (r * 6f - 15f) + 10f);
                // The mid tone is the colour 55 percent of the way toward top, brightened by 8
                // percent.
                var eq = Color.Lerp(bottom, top, simmer) * 1.08f;
                // The eased value is split in half: s 0 to 0.5 blends bottom toward the mid tone,
                // and 0.5 to 1 blends the mid tone toward top. At r 0.5, s is exactly 0.5, giving
                // the pure mid tone.
                cols[i] = s < 0.5f ? Color.Lerp(bottom, eq, s * 2f) : Color.Lerp(eq, top, (s - 0.5f) * 2f);
                // Alpha is forced back to 1 because the 1.08 multiply above also scales alpha.
                cols[i].a = 1f;
            }
            m.colors = cols; m.name = "IsoGradientDome";
            return m;
        }

        private static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private static Mesh BuildCone()
        {
            var v = new List<Vector3>(); var t = new List<int>();
            for (int s = 0; s < 24; s++)
            {
                // The base circle is split into 24 wedges with radius 0.5 at y 0; the apex is at
                // height 1.
                float a0 = s / 24f * Mathf.PI * 2f, a1 = (s + 1) / 24f * Mathf.PI * 2f;
                var b0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0, Mathf.Sin(a0) * 0.5f);
                var b1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0, Mathf.Sin(a1) * 0.5f);
                var apex = new Vector3(0, 1, 0);

                // Up-facing (side) wedge
                int i = v.Count;
                v.Add(b0); v.Add(apex); v.Add(b1);
                t.Add(i); t.Add(i + 1); t.Add(i + 2);

                // Down-facing (back base) wedge
                i = v.Count;
                v.Add(b0); v.Add(b1); v.Add(Vector3.zero);
                t.Add(i); t.Add(i + 1); t.Add(i + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(v); m.SetTriangles(t, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }
        private static Mesh RoundBox(float w, float h, float d, float r)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            // half is the inner box shrunk by the corner radius on each axis; points are clamped
            // into it and then pushed back out by r.
            var half = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            var axes = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            const int seg = 24;
            foreach (var n in axes)
            {
                // Rotating the components gives an axis perpendicular to n for these unit axes;
                // for example, n right gives a forward and b down.
                var a = new Vector3(n.y, n.z, n.x);
                var b = Vector3.Cross(n, a);
                int start = verts.Count;
                for (int y = 0; y <= seg; y++)
                    for (int x = 0; x <= seg; x++)
                    {
                        // p walks a 25 by 25 grid over one face of a cube spanning -1 to 1.
                        var p = n + a * ((float)y / seg * 2f - 1f) + b * ((float)x / seg * 2f - 1f);
                        var q = new Vector3(p.x * (w * 0.5f), p.y * (h * 0.5f), p.z * (d * 0.5f));
                        var sp = new Vector3(Mathf.Clamp(q.x, -half.x, half.x), Mathf.Clamp(q.y, -half.y, half.y), Mathf.Clamp(q.z, -half.z, half.z));
                        var off = q - sp;
                        // Inside the flat part of a face, the clamp leaves no offset, so the face
                        // axis is used as the normal.
                        var norm = off.sqrMagnitude > 1e-8f ? off.normalized : n;
                        verts.Add(sp + norm * r);
                        norms.Add(norm);
                    }
                for (int y = 0; y < seg; y++)
                    for (int x = 0; x < seg; x++)
                    {
                        int i = start + y * (seg + 1) + x;
                        tris.Add(i); tris.Add(i + seg + 1); tris.Add(i + 1);
                        tris.Add(i + 1); tris.Add(i + seg + 1); tris.Add(i + seg + 2);
                    }
            }
            // Six faces of 25 by 25 vertices give 3750 vertices. The mesh is set to 32-bit
            // indices.
            var m = new Mesh { name = "IsoGlassBox", indexFormat = IndexFormat.UInt32 };
            m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        private static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var pixels = new Color[size * size];
            float mid = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // d is 0 at the centre and reaches 1 at the middle of each edge; corners clamp
                    // to 1 and are fully transparent.
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - mid) * (x - mid) + (y - mid) * (y - mid)) / mid);
                    float f = Mathf.Pow(1f - d, 2.2f);        // smooth falloff so the halo fades instead of clipping at a square edge
                    pixels[y * size + x] = new Color(1, 1, 1, f);
                }
            tex.SetPixels(pixels);
            tex.Apply(false, false);
            return tex;
        }

        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            var v = new Vector3[(seg + 1) * sides];
            var n = new Vector3[v.Length];
            for (int s = 0; s <= seg; s++)
            {
                // seg + 1 cross-sections are made, so the last one repeats the first position and
                // closes the loop.
                float ang = s / (float)seg * Mathf.PI * 2f;
                var center = new Vector3(rx * Mathf.Cos(ang), 0f, rz * Mathf.Sin(ang));
                var tangent = new Vector3(-rx * Mathf.Sin(ang), 0f, rz * Mathf.Cos(ang));
                // Crossing up with the circle tangent gives the outward direction; for example, at
                // angle 0 the tangent is forward and the result is right.
                tangent = Vector3.Cross(Vector3.up, tangent.normalized);
                Vector3 right = tangent.normalized;

                for (int r = 0; r < sides; r++)
                {
                    float ra = r / (float)sides * Mathf.PI * 2f;
                    // Each cross-section is a circle in the plane of up and outward, with thick as
                    // the tube radius.
                    var radial = Vector3.up * Mathf.Cos(ra) + right * Mathf.Sin(ra);
                    v[s * sides + r] = center + radial * thick;
                    n[s * sides + r] = radial;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int s = 0; s < seg; s++)
                for (int r = 0; r < sides; r++)
                {
                    // The modulo wraps the last side back to the first vertex of the same
                    // cross-section.
                    int a = s * sides + r, b = s * sides + (r + 1) % sides;
                    int c = a + sides, d = b + sides;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            var m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Lab-lamp spot light with soft shadows, aimed at the stage center.</summary>
        private void AddKeySpot()
        {
            var go = Node("Key Spot", _view, false);
            go.transform.localPosition = KeySpotPos;
            // Aims the light from KeySpotPos at a point 0.8 units above the local origin of _view.
            go.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, 0.8f, 0f) - KeySpotPos, Vector3.up);
            var l = Get<Light>(go);
            l.type = LightType.Spot; l.spotAngle = 78f; l.innerSpotAngle = 46f;
            l.color = Hex("fff2df"); l.shadows = LightShadows.Soft; l.shadowStrength = 0.72f;
            l.shadowBias = 0.04f; l.shadowNormalBias = 0.3f; l.renderMode = LightRenderMode.ForcePixel;
            _keySpot = l;
        }

        /// <summary>Applies the shadow-casting setup to every mesh renderer under root, inactive ones included.</summary>
        private static void Realize(Transform root)
        {
            if (!root) return;

            // The true argument includes renderers on inactive objects.
            foreach (var mr in root.GetComponentsInChildren<MeshRenderer>(true)) CastShadow(mr);
        }
    }
}
