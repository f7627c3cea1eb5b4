/*
 * Runs an interactive stage for checking which atoms have a full outer shell, along with the
 * lights, billboards and procedural meshes the stage uses. LoadNoble copies the chosen atom's
 * shell counts from NB into _nSh, which is the working state that everything else reads.
 * BuildNoble redraws rings, electron balls, core and shield from _nSh, and UpdateNoble animates
 * them every frame. NobleGive, NobleTake and NobleArrive change _nSh and then call BuildNoble
 * again. The quiz state in _nChosen and _nQDone, together with _nTried, decides what NobleUI
 * highlights and which step NobleGuide points at.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    // Stage helpers (lights, billboards, procedural meshes) and the noble gas stage.
    public sealed partial class IonsLab
    {
        // ---------- Lights and billboards ----------
        private void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            GameObject go = Node(objName, parent, true);
            bool fresh = _fresh;
            Light l = Get<Light>(go);
            // Position, type, colour and shadows are set only when fresh is true. Otherwise the
            // existing light keeps its settings, but it is still registered below.
            if (fresh)
            {
                go.transform.localPosition = pos;
                l.type = LightType.Point;
                l.color = c;
                l.shadows = LightShadows.None;
            }
            // local is the light's distance from the parent origin. UpdateLights multiplies it by
            // the stage scale to get range and intensity.
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        private void UpdateWidths(float scale)
        {
            foreach (KeyValuePair<Component, float> w in _widths)
            {
                // The extra truth test uses Unity's destroyed-object check, so renderers destroyed
                // since registration are skipped. w.Value is the base width that gets multiplied
                // by scale.
                if (w.Key is TrailRenderer tr && tr) tr.widthMultiplier = w.Value * scale;
                else if (w.Key is LineRenderer lr && lr) lr.widthMultiplier = w.Value * scale;
            }
        }

        private void UpdateLights(float scale)
        {
            foreach (StageLight s in _lights)
            {
                if (!s.light) continue;
                // For example, local 2 and scale 0.5 give r = 1, so range = 3 and intensity =
                // strength × lightIntensity. Intensity grows with r², so brightness keeps up with
                // stage size. The 0.01 floor keeps the range above zero.
                float r = Mathf.Max(0.01f, s.local * scale);
                s.light.range = r * 3f;
                s.light.intensity = s.strength * lightIntensity * r * r;
            }
        }

        private void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            Quaternion rot = cam.transform.rotation;
            // Iterating backwards lets RemoveAt drop destroyed transforms without skipping the
            // next entry. Inactive billboards are kept but not rotated. Copying the camera
            // rotation keeps each billboard parallel to the view plane.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (!t) _billboards.RemoveAt(i);
                else if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }

        // ---------- Meshes ----------
        private static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The seam column and both pole rows are duplicated, so u and v run fully from 0 to 1.
            // For example, lon 96 and lat 64 give 65 × 97 = 6305 vertices. The sphere has radius
            // 0.5, which makes it a unit-diameter mesh.
            var verts = new Vector3[(lat + 1) * (lon + 1)];
            var normals = new Vector3[verts.Length];
            var uvs = new Vector2[verts.Length];
            for (int y = 0; y <= lat; y++)
            {
                float v = (float)y / lat;
                float theta = v * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float u = (float)x / lon;
                    float phi = u * Mathf.PI * 2f;
                    Vector3 p = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    int k = y * (lon + 1) + x;
                    verts[k] = p * 0.5f;
                    // For a dome viewed from inside, the normals point toward the centre.
                    normals[k] = inside ? -p : p;
                    uvs[k] = new Vector2(u, 1f - v);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
            {
                for (int x = 0; x < lon; x++)
                {
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    // The inside case reverses the winding of both quad triangles, so the faces
                    // are visible from within the sphere and culled from outside.
                    if (inside) { tris.Add(a); tris.Add(b); tris.Add(a + 1); tris.Add(b); tris.Add(b + 1); tris.Add(a + 1); }
                    else { tris.Add(a); tris.Add(a + 1); tris.Add(b); tris.Add(b); tris.Add(a + 1); tris.Add(b + 1); }
                }
            }
            Mesh m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = verts, normals = normals, uv = uvs };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        private static Mesh GradientDome(Color top, Color bottom)
        {
            // The dome is 96 × 64 cells and inward-facing, and its vertex colours replace a
            // texture for the gradient.
            Mesh m = BuildSphere(96, 64, true);
            Vector3[] v = m.vertices;
            var cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Vertex y lies in [−0.5, 0.5], so t lies in [0.075, 0.925]. After the
                // smootherstep below, 0.925 becomes about 0.997, so the poles reach almost, but
                // not exactly, the end colours.
                float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                // mid sits 55% of the way from bottom to top and is brightened by 8%. t = 0.5 maps
                // exactly to mid, and each half is blended linearly.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        private static Mesh BuildQuad()
        {
            Mesh m = new Mesh { name = "IsoQuad" };
            // The quad is unit-sized, centred and in the XY plane. Its winding makes the front
            // face −Z, which is the side a camera looking along +Z sees. That suits billboards
            // that copy the camera rotation.
            m.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
            m.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private static Mesh BuildCone()
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            // Each of the 24 slices adds one side triangle to the tip at y = 1 and one base
            // triangle to the origin. Vertices are not shared, so RecalculateNormals gives flat
            // facets and a hard base edge (144 vertices).
            for (int i = 0; i < 24; i++)
            {
                float a0 = i / 24f * Mathf.PI * 2f;
                float a1 = (i + 1) / 24f * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                Vector3 tip = new Vector3(0f, 1f, 0f);
                int k = verts.Count;
                verts.Add(p0); verts.Add(tip); verts.Add(p1);
                tris.Add(k); tris.Add(k + 1); tris.Add(k + 2);
                k = verts.Count;
                verts.Add(p0); verts.Add(p1); verts.Add(Vector3.zero);
                tris.Add(k); tris.Add(k + 1); tris.Add(k + 2);
            }
            Mesh m = new Mesh { name = "IsoCone" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private static Mesh RoundBox(float w, float h, float d, float r)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            // inner is the box shrunk by r on every side. Each surface point is the nearest point
            // on inner plus r along the offset direction, which rounds edges and corners with
            // radius r.
            Vector3 inner = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int res = 24;
            foreach (Vector3 n in faces)
            {
                // For an axis vector n, permuting its components gives a perpendicular axis u, and
                // the cross product gives the third axis v. Together they span the face.
                Vector3 u = new Vector3(n.y, n.z, n.x);
                Vector3 v = Vector3.Cross(n, u);
                int start = verts.Count;
                for (int i = 0; i <= res; i++)
                {
                    for (int j = 0; j <= res; j++)
                    {
                        // The grid on each cube face runs from −1 to 1 in u and v. It is then
                        // scaled to the half-extents, so each face has 25 × 25 vertices and 6
                        // faces give 3750.
                        Vector3 p = n + u * ((float)i / res * 2f - 1f) + v * ((float)j / res * 2f - 1f);
                        Vector3 q = new Vector3(p.x * (w * 0.5f), p.y * (h * 0.5f), p.z * (d * 0.5f));
                        Vector3 c = new Vector3(Mathf.Clamp(q.x, -inner.x, inner.x), Mathf.Clamp(q.y, -inner.y, inner.y), Mathf.Clamp(q.z, -inner.z, inner.z));
                        Vector3 off = q - c;
                        // The offset is zero only when r is 0, because the clamped point then
                        // equals q. In that case the flat face normal is used instead of
                        // normalizing a zero vector.
                        Vector3 nrm = off.sqrMagnitude > 1e-08f ? off.normalized : n;
                        verts.Add(c + nrm * r);
                        normals.Add(nrm);
                    }
                }
                for (int i = 0; i < res; i++)
                {
                    for (int j = 0; j < res; j++)
                    {
                        int k = start + i * (res + 1) + j;
                        tris.Add(k); tris.Add(k + res + 1); tris.Add(k + 1);
                        tris.Add(k + 1); tris.Add(k + res + 1); tris.Add(k + res + 2);
                    }
                }
            }
            Mesh m = new Mesh { name = "IsoGlassBox", indexFormat = IndexFormat.UInt32 };
            m.SetVertices(verts);
            m.SetNormals(normals);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        private static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoGlow"
            };
            var px = new Color[size * size];
            // c is the pixel-space centre. dist is 0 there and reaches 1 at the edge midpoints;
            // corners clamp to 1. Alpha falls off as (1 − dist)^2.2, so the glow is white with a
            // soft radial fade.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    float a = Mathf.Pow(1f - dist, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            }
            tex.SetPixels(px);
            // Mip maps are not regenerated and the texture stays readable, which matches the false
            // mip-chain flag in the constructor.
            tex.Apply(false, false);
            return tex;
        }

        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // The path is an ellipse in XZ with radii rx and rz, swept by a circular cross-section
            // of radius thick. There are seg + 1 rings, and the last repeats the first position to
            // close the loop.
            var verts = new Vector3[(seg + 1) * sides];
            var normals = new Vector3[verts.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = (float)i / seg * Mathf.PI * 2f;
                Vector3 center = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // tangent is the derivative of the ellipse point with respect to a. Crossing it
                // with up gives the horizontal outward direction, so each cross-section is
                // perpendicular to the path.
                Vector3 tangent = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                Vector3 side = Vector3.Cross(Vector3.up, tangent.normalized).normalized;
                for (int j = 0; j < sides; j++)
                {
                    float b = (float)j / sides * Mathf.PI * 2f;
                    Vector3 n = Vector3.up * Mathf.Cos(b) + side * Mathf.Sin(b);
                    verts[i * sides + j] = center + n * thick;
                    normals[i * sides + j] = n;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
            {
                for (int j = 0; j < sides; j++)
                {
                    int a0 = i * sides + j;
                    // The modulo wraps the last side back to the first, so each ring's
                    // cross-section closes without a duplicate vertex.
                    int a1 = i * sides + (j + 1) % sides;
                    int b0 = a0 + sides;
                    int b1 = a1 + sides;
                    tris.Add(a0); tris.Add(b0); tris.Add(a1);
                    tris.Add(a1); tris.Add(b0); tris.Add(b1);
                }
            }
            Mesh m = new Mesh { name = "IsoRing", vertices = verts, normals = normals };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        private void ClearNobleRefs()
        {
            // These stage objects and UI references are nulled or emptied so that the null checks
            // in BuildNoble, NobleUI and NobleGuide skip them until they are rebuilt.
            _nb = null;
            _nShots.Clear();
            _nRows.Clear();
            _nPills = _nQPills = null;
            _nCheck = null;
        }

        // ---------- Noble stage ----------
        private void BuildNobleStage()
        {
            _nRoot = Node("Noble Gas Model", _view, true).transform;
            // The Bohr model object is stored in _nb, which every noble-stage method uses to reach
            // rings, the ball pool, core, shield and nucleus.
            _nb = MakeBohr(_nRoot, 18f, Hex("4dabf7", 1f));
            _nName = Label(_nRoot, "", CLabel, 4.2f, "Name Label", false);
            _nName.transform.localPosition = new Vector3(0f, 3.85f, 0f);
            _result3D = ResultLabel(_nRoot, 3.15f, 8.6f);
        }

        private void ResetNoble()
        {
            // The quiz selection and its checked flag are reset before the second NB entry is
            // loaded.
            _nChosen.Clear();
            _nQDone = false;
            LoadNoble(1);
            Note(_nMsg, "আগে বেছে নিন কোনগুলো স্থিতিশীল।", 0);
        }

        private NobleDef NX => NB[_ni];

        /// <summary>
        /// A single shell counts as full at 2; otherwise the outermost shell must hold 8. For
        /// example, [2] and [2,8] are full, [2,8,1] is not, and an empty list is not.
        /// </summary>
        private static bool NFull(List<int> sh) => sh.Count == 1 ? sh[0] == 2 : sh.Count > 0 && sh[sh.Count - 1] == 8;

        private void LoadNoble(int i)
        {
            // The index is clamped so a stray pill index cannot go past NB. _nSh receives a copy
            // of the counts, so give and take edits never alter the NobleDef itself.
            _ni = Mathf.Clamp(i, 0, NB.Length - 1);
            _nSh.Clear();
            _nSh.AddRange(NX.sh);
            // A pull value of −1 stops any pull animation still running from the previous atom.
            _nPull = -1;
            ClearShots(_nShots);
            SetCharge(_nb, NX.z);
            ResultTo3D("", 0);
            HideResult();
            BuildNoble();
            NobleUI();
        }

        private void BuildNoble()
        {
            if (_nb == null) return;
            bool full = NFull(_nSh);
            int n = _nSh.Count;
            // With more than three shells, the inner shells get faint rings but no balls. A core
            // sphere sized just past the second-to-last ring stands in for them, labelled with
            // their total electron count.
            bool three = n > 3;
            HideRings(_nb);
            // idx counts pool balls in shell order from the innermost drawn shell, so the outer
            // shell's balls always come last. NobleTake and UpdateNoble rely on this ordering.
            int idx = 0;
            for (int s = 0; s < n; s++)
            {
                bool outer = s == n - 1;
                Color oc = outer ? (full ? CGold : CPink) : CInner;
                BohrRing(_nb, NR(s, n), new Color(oc.r, oc.g, oc.b, outer ? 0.9f : (three ? 0.2f : 0.4f)));
                if (outer || !three)
                {
                    for (int i = 0; i < _nSh[s]; i++)
                    {
                        Ball3 e = BohrE(_nb, idx++);
                        ColorBall(e, outer ? oc : CPos, outer ? 1.3f : 0.6f);
                        e.root.localScale = Vector3.one * (outer ? 1.1f : 0.75f);
                    }
                }
            }
            // Pool balls from idx onward are hidden, so fewer electrons after a take leave no
            // stray balls.
            HideFrom(_nb, idx);
            _nb.core.gameObject.SetActive(three);
            _nb.coreLabel.gameObject.SetActive(three);
            if (three)
            {
                float coreR = NR(n - 2, n) + 0.15f;
                _nb.core.transform.localScale = Vector3.one * (coreR * 2f);
                int rest = 0;
                for (int i = 0; i < n - 1; i++) rest += _nSh[i];
                SetLabel(_nb.coreLabel, "ভেতরে " + IonsContent.Bn(rest) + "টি", Hex("a5d8ff", 1f));
                _nb.coreLabel.transform.localPosition = new Vector3(0f, -coreR - 0.45f, 0f);
            }
            // The shield appears only for a full outer shell and sits 0.35 beyond the outer ring.
            _nb.shield.gameObject.SetActive(full);
            if (full)
                _nb.shield.transform.localScale = Vector3.one * ((NR(n - 1, n) + 0.35f) * 2f);

            // The label shows the element with its current charge. For example, Na with shells
            // [2,8] gets charge +1 from NCharge.
            int lv = NCharge();
            SetLabel(_nName, NX.n + " (" + NX.s + IonsContent.Charge(lv) + ")", full ? CGold : CLabel);
            ShowTip(NX.n + " (" + NX.s + IonsContent.Charge(lv) + "): সর্বশেষ স্তরে <b>" + IonsContent.Bn(_nSh[n - 1]) + "টি</b> → " + (full ? "<color=#FFD43B><b>পূর্ণ (" + (n == 1 ? "দ্বিত্ব" : "অষ্টক") + ")</b></color>" : "<color=#F8A5C8><b>অপূর্ণ</b></color>"));
        }

        /// <summary>
        /// Up to three shells use radii 0.85, 1.45 and 2.05. With more shells, the inner radii are
        /// compressed (n = 4 gives 0.75, 1.13, 1.51) and the outer ring is fixed at 2.6.
        /// </summary>
        private float NR(int k, int n) => n <= 3 ? 0.85f + k * 0.6f : (k == n - 1 ? 2.6f : 0.75f + k * 0.38f);

        private int NCharge()
        {
            int e = 0;
            foreach (int x in _nSh) e += x;
            // The charge is the nuclear charge minus the current electron total. For example, z =
            // 17 with shells [2,8,8] gives −1.
            return NX.z - e;
        }

        private void NobleGuide()
        {
            string[] t = { "স্থিতিশীলগুলো বেছে \"মিলিয়ে দেখুন\" চাপুন", "\"+ ইলেকট্রন দিন\" বা \"− ইলেকট্রন কেড়ে নিন\" চেপে দেখুন", "বাম দিক থেকে তুলনার পরমাণু বাছুন" };
            // The guide step follows progress: the quiz comes first, then trying the give and take
            // buttons, then picking another atom. Once the current atom is a comparison entry, no
            // pill is pointed at.
            if (!_nQDone) { Guide(t, 0); PointPanel(ParentRect(_nCheck != null && _nCheck.button ? _nCheck.button : null)); }
            else if (!_nTried) { Guide(t, 1); Point(_nGive, _nTake); }
            else { Guide(t, 2); PointPanel(NX.cmp ? null : NextPill(_nPills, 5)); }
        }

        // ---------- Quiz choices ----------
        private void ToggleQuiz(int i)
        {
            if (_nQDone) return;
            string s = NobleQuiz[i];
            // Remove returns false when the choice is absent, so a single call toggles membership.
            if (!_nChosen.Remove(s)) _nChosen.Add(s);
            NobleUI();
        }

        private void CheckQuiz()
        {
            if (_nQDone) return;
            bool ok = true;
            foreach (string s in NobleQuiz)
            {
                // A quiz choice counts as stable when its NB entry is not marked cmp. The answer
                // is correct only if the chosen set matches exactly the stable choices.
                bool stable = !NB[System.Array.FindIndex(NB, x => x.s == s)].cmp;
                ok &= stable == _nChosen.Contains(s);
            }
            // The quiz locks after one check whether or not the answer was right, and NobleUI then
            // colours the pills.
            _nQDone = true;
            Note(_nMsg, (ok ? "<b>ঠিক!</b> " : "<b>প্রায়!</b> ") + "He, Ne, Ar-এর সর্বশেষ স্তর পূর্ণ, তাই এরা স্থিতিশীল। Na, Mg, Cl, O-এর স্তর অপূর্ণ। এবার নিচের বোতামে নিজে পরীক্ষা করুন।", ok ? 1 : 2);
            if (ok) Celebrate(Vector3.zero);
            NobleUI();
        }

        // ---------- Exchange ----------
        private static bool IsMetal(string s) => s == "Na" || s == "Mg";

        private void NobleGive()
        {
            _nTried = true;
            NobleGuide();
            // An incoming electron is accepted only by an atom that is neither full nor a metal.
            // The decision is stored on the shot and applied when it reaches the atom in
            // NobleArrive.
            bool stable = NFull(_nSh) || IsMetal(NX.s);
            Ball3 b = FlyBall(_nb, Hex("74c0fc", 1f));
            b.root.localPosition = new Vector3(5.2f, 2.3f, 1.4f);
            _nShots.Add(new Shot { b = b, inbound = true, accept = !stable });
        }

        private void NobleTake()
        {
            _nTried = true;
            NobleGuide();
            bool full = NFull(_nSh);
            NobleDef d = NX;
            int n = _nSh.Count, st = 0, sh;
            // sh is the pool index of the last drawn outer electron. With three or fewer shells,
            // the inner balls come first, so for example [2,8,1] gives 10 + 1 − 1 = 10. With more
            // shells only the outer balls exist, so the result is outer − 1.
            if (n <= 3) for (int i = 0; i < n - 1; i++) st += _nSh[i];
            sh = st + _nSh[n - 1] - 1;
            if (!full && IsMetal(d.s))
            {
                Transform o = _nb.pool[sh].root;
                Vector3 p = _nRoot.InverseTransformPoint(o.position);
                Ball3 b = FlyBall(_nb, CPink);
                b.root.localPosition = p;
                _nShots.Add(new Shot { b = b, inbound = false, v = p.normalized * 5f });
                _nSh[n - 1]--;
                // An emptied outer shell is removed, so Na [2,8,1] becomes [2,8], which is full
                // and has charge +1.
                if (_nSh[n - 1] == 0) _nSh.RemoveAt(n - 1);
                BuildNoble();
                Burst(p, CPink, 20, 2f, 0.26f, 0.7f);
                if (NFull(_nSh)) { Note(_nMsg, d.s + " সহজেই দিয়ে দিল! এখন নিয়নের মতো পূর্ণ।", 1); ShowFlash(d.s + " → " + d.s + IonsContent.Charge(NCharge()), "এখন নিয়নের মতো", 2f); }
                else Note(_nMsg, "একটি দিল। আরও একটি দিলে স্তর পূর্ণ হবে।", 0);
            }
            else
            {
                // A refused take only animates that electron pulling outward and back, over the
                // one-second timer in UpdateNoble.
                _nPull = sh;
                _nPullT = 0f;
                Note(_nMsg, full ? "ছাড়ল না! পূর্ণ স্তর ইলেকট্রন শক্ত করে ধরে রাখে।" : d.s + " দিতে চায় না, বরং নিতে চায়। \"ইলেকট্রন দিন\" চাপুন।", 2);
            }
        }

        private bool NobleArrive(Shot s)
        {
            NobleDef d = NX;
            bool full = NFull(_nSh);
            if (s.accept && !full)
            {
                // The shot lands in the outer shell. For example, Cl [2,8,7] becomes [2,8,8].
                _nSh[_nSh.Count - 1]++;
                BuildNoble();
                Burst(s.b.root.localPosition, Hex("74c0fc", 1f), 24, 2f, 0.24f, 0.7f);
                _nHitT = Time.time;
                if (NFull(_nSh))
                {
                    Note(_nMsg, d.s + " নিয়ে নিল! এখন " + (d.s == "O" ? "নিয়নের" : "আর্গনের") + " মতো পূর্ণ।", 1);
                    ShowFlash(d.s + IonsContent.Charge(NCharge()) + " তৈরি", "স্তর পূর্ণ", 2f);
                    Celebrate(Vector3.zero);
                }
                else Note(_nMsg, "নিয়ে নিল! আরও একটি দিলে পূর্ণ হবে।", 0);
                return true;
            }
            // A refused shot records the hit time, which makes the shield flash in UpdateNoble.
            // Returning false lets StepShots treat the ball as not absorbed.
            _nHitT = Time.time;
            Note(_nMsg, full ? "ঢুকতে দিল না! স্তর আগেই পূর্ণ, জায়গা নেই।" : d.s + " ধাতু, ইলেকট্রন নিতে চায় না, দিতে চায়। \"ইলেকট্রন কেড়ে নিন\" চাপুন।", 2);
            return false;
        }

        // ---------- Per-frame (electron ring, pull animation, shields) ----------
        private void UpdateNoble(float dt, float raw)
        {
            if (_nb == null) return;
            float t = Time.time;
            _nb.atom.Rotate(0f, dt * spinSpeed * 0.5f * Mathf.Rad2Deg, 0f);
            if (_nb.nuc)
                _nb.nuc.transform.localScale = Vector3.one * (0.9f * (1f + 0.04f * Mathf.Sin(t * 3f)));
            int n = _nSh.Count;
            bool three = n > 3;
            int idx = 0;
            if (_nPull >= 0) { _nPullT += dt; if (_nPullT > 1f) _nPull = -1; }
            for (int s = 0; s < n; s++)
            {
                // Only shells that have balls are animated, and this skip matches BuildNoble, so
                // idx follows the same pool order.
                if (s != n - 1 && three) continue;
                // Inner shells orbit faster (0.8 / (s + 1)). The + s term offsets each shell's
                // starting phase so the shells do not line up.
                float sp = 0.8f / (s + 1), baseR = NR(s, n);
                for (int i = 0; i < _nSh[s]; i++)
                {
                    int ei = idx++;
                    if (ei >= _nb.pool.Count) break;
                    float a = t * sp + 2f * Mathf.PI * i / _nSh[s] + s;
                    float r = baseR;
                    if (ei == _nPull)
                    {
                        // The pulled electron moves outward over 0.7 s and returns over the next
                        // 0.25 s. It then stays at its base radius until the timer ends at 1 s. At
                        // its peak the radius reaches 1.9× the base.
                        float lt = _nPullT < 0.7f ? _nPullT / 0.7f : Mathf.Max(0f, 1f - (_nPullT - 0.7f) / 0.25f);
                        r *= 1f + 0.9f * Mathf.Sin(Mathf.Min(1f, lt) * Mathf.PI / 2f);
                    }
                    _nb.pool[ei].root.localPosition = new Vector3(r * Mathf.Cos(a), 0f, r * Mathf.Sin(a));
                }
            }
            if (_nb.shield.gameObject.activeSelf)
            {
                // Shield alpha is a slow pulse plus a flash of up to 0.35 that fades out about
                // 0.67 s after the last refused shot.
                float f = Mathf.Max(0f, 1f - (t - _nHitT) * 1.5f);
                TintColor(_nb.shield, new Color(1f, 0.83f, 0.23f, 0.06f + 0.03f * Mathf.Sin(t * 2f) + f * 0.35f));
            }
            // Shots use the shield radius as the atom's boundary when the shield is shown,
            // otherwise 0.2 beyond the outer ring.
            float outerR = _nb.shield.gameObject.activeSelf ? _nb.shield.transform.localScale.x * 0.5f : NR(n - 1, n) + 0.2f;
            StepShots(_nb, _nShots, dt, outerR, NobleArrive);
        }

        // ---------- UI ----------
        private string NobleBadge() => "মৌল · " + NX.n + " (" + NX.s + ")";

        private void BuildNobleControls(Transform content)
        {
            RectTransform col = VBox(content, 10f, "Noble Panel");

            Section(col, "পরমাণু বাছুন");
            _nPills = PillFlow(col, "Atom Buttons", NB.Length, 1, 18f, LoadNoble);
            // Comparison atoms get a smaller prefix tag before their symbol.
            for (int i = 0; i < NB.Length; i++) SetPillText(_nPills[i], NB[i].cmp ? "<size=75%>তুলনা</size> " + NB[i].s : NB[i].s);

            RectTransform q = Card(col, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            InfoText(q, "<b>আগে অনুমান করুন:</b> কোনগুলো স্থিতিশীল, মানে কাউকে ইলেকট্রন দেয়ও না, নেয়ও না? সবগুলো বেছে নিন।", 16f, CInk, "Question");
            _nQPills = PillFlow(q, "Choice Buttons", NobleQuiz.Length, 0, 18f, ToggleQuiz);
            for (int f = 0; f < NobleQuiz.Length; f++) SetPillText(_nQPills[f], NobleQuiz[f]);
            _nCheck = MakePill(q, "মিলিয়ে দেখুন", 1, CheckQuiz, 18f);
            NoteCard(col, out _nMsg);
            Pause(col);

            Pill g = _nGive = ActionButton("+ ইলেকট্রন দিন", NobleGive);
            Pill tk = _nTake = ActionButton("− ইলেকট্রন কেড়ে নিন", NobleTake);
            // Restart reloads the current atom, which restores its original shells but keeps the
            // quiz state.
            Pill restart = ActionButton("আবার শুরু", () => LoadNoble(_ni));
            ShowActions(g, tk, restart);

            // The panel is registered as the control root in slot 2 of _ctrlRoots.
            _ctrlRoots[2] = col.gameObject;
        }

        private void NobleUI()
        {
            if (_nPills != null) for (int i = 0; i < _nPills.Count; i++) SetPillOn(_nPills[i], i == _ni);
            // Table rows, if any have been registered, highlight the current atom, and the other
            // rows fade to near-transparent.
            for (int i = 0; i < _nRows.Count; i++) if (_nRows[i]) _nRows[i].color = i == _ni ? CAccentSoft : new Color(1f, 1f, 1f, 0.03f);
            if (_nQPills != null)
                for (int i = 0; i < _nQPills.Count; i++)
                {
                    string s = NobleQuiz[i];
                    bool st = !NB[System.Array.FindIndex(NB, x => x.s == s)].cmp;
                    bool chosen = _nChosen.Contains(s);
                    SetPillOn(_nQPills[i], chosen && !_nQDone);
                    SetPillDisabled(_nQPills[i], false);
                    // After checking, the quiz pills are locked. Stable choices are filled with
                    // one colour, wrongly chosen ones with another, and the rest are faded to 45%
                    // alpha.
                    if (_nQDone) _nQPills[i].button.interactable = false;
                    if (_nQDone)
                    {
                        if (st) _nQPills[i].fill.color = Hex("2f9e44", 1f);
                        else if (chosen) _nQPills[i].fill.color = Hex("6b2027", 1f);
                        else _nQPills[i].group.alpha = 0.45f;
                    }
                }
            if (_nCheck != null) SetPillDisabled(_nCheck, _nQDone);
            NobleGuide();
            UpdateBadge();
        }
    }
}
