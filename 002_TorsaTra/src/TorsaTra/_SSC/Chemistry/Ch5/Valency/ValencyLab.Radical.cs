/*
 * Builds procedural meshes and a glow texture, then runs two lesson stages on a shared view:
 * radicals (polyatomic groups with a charge) and an electron-shell atom model. Each stage has a
 * Build step that creates 3D objects, a Load step that picks an item and resets quiz state, a
 * UI-refresh step that restyles pills, labels and table cells from that state, and an answer
 * handler that reveals the result. Model groups, pill lists and table cells are stored in parallel
 * lists whose indices match ValencyContent.Radicals or ValencyContent.TableRows. The Clear…Refs
 * methods drop these references, and the UI methods null-check them so they can run before the
 * controls exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    public partial class ValencyLab : MonoBehaviour
    {
        // ===================================================================
        //  Mesh builders
        // ===================================================================
        static Mesh BuildQuad()
        {
            // Unit quad centred on the origin in the XY plane, spanning -0.5 to 0.5, with UVs
            // mapping the full 0..1 texture square onto its corners.
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f),
                                 new Vector3( 0.5f,  0.5f, 0f), new Vector3( 0.5f, -0.5f, 0f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>Cone along +Y, apex at (0,1,0), base centred at origin.</summary>
        static Mesh BuildCone()
        {
            // Radius 0.5, height 1. The shape is built from 24 wedges, and each wedge adds its own
            // three vertices per triangle, so no vertex is shared between faces.
            var verts = new List<Vector3>(); var tris = new List<int>();
            const int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector3 v0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0, Mathf.Sin(a0) * 0.5f);
                Vector3 v1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0, Mathf.Sin(a1) * 0.5f);
                Vector3 apex = new Vector3(0, 1, 0);
                int t = verts.Count;
                // Side triangle (rim point, apex, next rim point). Because its vertices are
                // unshared, RecalculateNormals gives each facet a flat normal instead of averaging
                // it with its neighbours.
                verts.Add(v0); verts.Add(apex); verts.Add(v1); tris.Add(t); tris.Add(t + 1); tris.Add(t + 2);
                t = verts.Count;
                // Base triangle fanning from the rim to the centre at the origin, which closes the
                // bottom.
                verts.Add(v0); verts.Add(v1); verts.Add(Vector3.zero); tris.Add(t); tris.Add(t + 1); tris.Add(t + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(verts); m.SetTriangles(tris, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>Rounded box (cube-sphere projection).</summary>
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            const int res = 24;
            // Half-extents of the inner box left after shrinking each side by r. Every surface
            // point is this core's nearest point pushed out by r, so the edges become
            // quarter-circles of radius r.
            Vector3 core = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (var dir in dirs)
            {
                // Cyclically shifting the axis components gives a vector perpendicular to an
                // axis-aligned dir. For example, right (1,0,0) gives forward (0,0,1), and the
                // cross product then gives (0,-1,0).
                Vector3 u = new Vector3(dir.y, dir.z, dir.x);   // in-plane tangent
                Vector3 vv = Vector3.Cross(dir, u);             // second in-plane tangent
                int start = verts.Count;
                for (int j = 0; j <= res; j++)
                    for (int i = 0; i <= res; i++)
                    {
                        // A grid point on the face of the cube from -1 to 1. Each face has
                        // (res+1)² = 625 vertices, so edge vertices are duplicated between faces.
                        Vector3 p = dir + u * ((j / (float)res) * 2f - 1f) + vv * ((i / (float)res) * 2f - 1f);
                        Vector3 q = new Vector3(p.x * w * 0.5f, p.y * h * 0.5f, p.z * d * 0.5f);
                        // Worked example: w=h=d=2 and r=0.5 give a core of (0.5,0.5,0.5). The
                        // corner p=(1,1,1) clamps to cp=(0.5,0.5,0.5), its normal is (1,1,1)/√3,
                        // and its final vertex is about (0.789,0.789,0.789).
                        Vector3 cp = new Vector3(Mathf.Clamp(q.x, -core.x, core.x), Mathf.Clamp(q.y, -core.y, core.y), Mathf.Clamp(q.z, -core.z, core.z));
                        // The fallback to the face direction only applies when the point lies on
                        // the core, which happens when r is 0. This avoids normalising a zero
                        // vector.
                        Vector3 nrm = (q - cp).sqrMagnitude > 1e-8f ? (q - cp).normalized : dir;
                        verts.Add(cp + nrm * r);
                        norms.Add(nrm);
                    }
                for (int j = 0; j < res; j++)
                    for (int i = 0; i < res; i++)
                    {
                        // Two triangles per grid cell. Row stride is res+1 because each row holds
                        // res+1 vertices.
                        int a = start + j * (res + 1) + i;
                        tris.Add(a); tris.Add(a + res + 1); tris.Add(a + 1);
                        tris.Add(a + 1); tris.Add(a + res + 1); tris.Add(a + res + 2);
                    }
            }
            // A UInt32 index format lifts the 65,535-vertex limit of 16-bit indices. Normals are
            // supplied explicitly rather than recalculated, so duplicated seam vertices still get
            // the rounded normals.
            var m = new Mesh { name = "IsoGlassBox", indexFormat = IndexFormat.UInt32 };
            m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Soft radial white alpha falloff. White keeps it free to tint per-pass.</summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            // Centre of the pixel grid. With size 64 this is 31.5, so corner pixels sit about 44.5
            // away, d clamps to 1, and alpha is 0.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    // Falloff exponent 2.2. At d=0.5 alpha is 0.5^2.2 ≈ 0.22, so brightness is
                    // concentrated near the centre.
                    float Area = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1, 1, 1, Area);
                }
            // Apply(false, false) skips mipmap generation and keeps the pixel data readable.
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        /// <summary>Closed torus (one glossy plastic band), proper per-side normals.</summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // seg+1 rings, because the last ring repeats angle 2π to close the seam with
            // duplicated vertices. The sides wrap instead through the modulo on the index.
            Vector3[] verts = new Vector3[(seg + 1) * sides];
            Vector3[] norms = new Vector3[verts.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                // Centre line is an ellipse in the XZ plane with radii rx and rz. The tangent is
                // its derivative, so the outward direction is perpendicular to the ellipse rather
                // than simply radial.
                Vector3 centre = new Vector3(rx * Mathf.Cos(a), 0, rz * Mathf.Sin(a));
                Vector3 tangent = new Vector3(-rx * Mathf.Sin(a), 0, rz * Mathf.Cos(a));
                // Up × tangent points away from the centre line. For example, at a=0 the tangent
                // is (0,0,1) and outward is (1,0,0).
                Vector3 outward = Vector3.Cross(Vector3.up, tangent.normalized).normalized;
                for (int k = 0; k < sides; k++)
                {
                    float ba = k / (float)sides * Mathf.PI * 2f;
                    // The cross-section circle of radius thick lies in the plane spanned by up and
                    // outward, and the direction doubles as the exact vertex normal.
                    Vector3 dir = Vector3.up * Mathf.Cos(ba) + outward * Mathf.Sin(ba);
                    verts[i * sides + k] = centre + dir * thick;
                    norms[i * sides + k] = dir;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int k = 0; k < sides; k++)
                {
                    int p0 = i * sides + k, p1 = i * sides + (k + 1) % sides, p2 = p0 + sides, p3 = p1 + sides;
                    tris.Add(p0); tris.Add(p2); tris.Add(p1);
                    tris.Add(p1); tris.Add(p2); tris.Add(p3);
                }
            var m = new Mesh { name = "IsoRing", vertices = verts, normals = norms };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // ===================================================================
        //  Stage 3 — Radicals
        // ===================================================================

        void ClearRadRefs() { _rModels.Clear(); _rCells.Clear(); _rRows.Clear(); _rPills = _rOpts = null; }

        /// <summary>
        /// Current radical. _ri is only set through LoadRad's clamp, so the index stays within
        /// Radicals.
        /// </summary>
        ValencyContent.Radical R => ValencyContent.Radicals[_ri];

        void BuildRadStage()
        {
            // Each radical gets one model group under a shared parent. Entries are added in
            // Radicals order so that _rModels[_ri] matches R, and all groups start hidden until
            // LoadRad shows one.
            _rRoot = Node("Radical Model", _view, true).transform;
            var all = Node("Radicals", _rRoot, false).transform;
            foreach (var r in ValencyContent.Radicals)
            {
                var g = RadGroup(all, r.key, r.q, true);
                g.root.gameObject.SetActive(false);
                _rModels.Add(g);
            }
            _rLabel = Label(_rRoot, "", Color.white, 5.5f, "Formula Label", false);
            _rLabel.transform.localPosition = new Vector3(0, 3.95f, 0);
            _result3D = ResultLabel(_rRoot, 3.25f, 7.5f);
        }

        /// <summary>
        /// Clears solved progress and starts on radical index 3.
        /// </summary>
        void ResetRad() { _rSolved.Clear(); LoadRad(3); }

        void LoadRad(int i)
        {
            // Clamping keeps the index valid for both the Radicals array and _rModels.
            _ri = Mathf.Clamp(i, 0, ValencyContent.Radicals.Length - 1);
            // _rRev false and _rAns -1 mean the quiz for this radical is unanswered, which
            // re-enables the answer pills in RadUI.
            _rRev = false;
            _rAns = -1;
            // Cancels any running ammonium animation and restores every model before switching, so
            // a half-finished animation never carries over.
            EndNh4();
            // Only the model whose index equals _ri stays active.
            for (int k = 0; k < _rModels.Count; k++)
                _rModels[k].root.gameObject.SetActive(k == _ri);
            var r = R;
            SetLabel(_rLabel, ValencyContent.RadLabel(r), Color.white);
            ShowTip($"<b>{r.name} ({ValencyContent.RadLabel(r)})</b>: {ValencyContent.Bn(_rModels[_ri].atoms.Count)}টি পরমাণু মিলে একটি দল। পুরো দলের আধান {(r.q > 0 ? "+" : "−")}{ValencyContent.Bn(Mathf.Abs(r.q))}, তাই চারপাশে {(r.q > 0 ? "নীল" : "লাল")} আভা।");
            Note(_rMsg, "আগে অনুমান করুন।", 0);
            RadUI();
        }

        void EndNh4()
        {
            // A negative _rAnimT is the idle marker that UpdateRad checks before animating.
            _rAnimT = -1f;
            if (_rProton) Zap(_rProton.gameObject);
            _rProton = null;
            foreach (var g in _rModels)
            {
                // Snaps every atom back to its stored home position. home[k] is the rest position
                // for atoms[k].
                for (int k = 0; k < g.atoms.Count; k++) g.atoms[k].localPosition = g.home[k];
                foreach (var b in g.bonds) b.gameObject.SetActive(true);
                if (g.aura) g.aura.gameObject.SetActive(true);
                if (g.glow) g.glow.gameObject.SetActive(true);
            }
            if (_rLabel) _rLabel.gameObject.SetActive(true);
        }

        void RadUI()
        {
            var r = R;
            // Valency is the charge magnitude, so a radical with q = -2 expects the answer 2.
            int want = Mathf.Abs(r.q);
            if (_rPills != null) for (int i = 0; i < _rPills.Count; i++) SetPillOn(_rPills[i], i == _ri);
            SetText(_rQ, $"<b>আগে অনুমান করুন:</b> {r.name} ({ValencyContent.RadLabel(r)})-এর যোজনী কত?");
            if (_rOpts != null)
                for (int i = 0; i < _rOpts.Count; i++)
                {
                    // Option i is labelled i+1 in BuildRadControls, so n is the value the pill
                    // stands for.
                    int n = i + 1;
                    SetPillOn(_rOpts[i], false);
                    SetPillDisabled(_rOpts[i], _rRev);
                    // After a reveal the correct pill gets one fill colour and a wrong chosen pill
                    // gets another. If the choice was correct, only the correct colouring applies.
                    if (_rRev)
                    {
                        if (n == want) _rOpts[i].fill.color = Hex("2f9e44");
                        else if (n == _rAns) _rOpts[i].fill.color = Hex("3a1c1c");
                    }
                }
            // current formula colour + progress table
            for (int i = 0; i < _rRows.Count && i < ValencyContent.Radicals.Length; i++)
            {
                // Both bounds are checked because the row lists are filled only when the info
                // panel is built.
                if (_rRows[i]) _rRows[i].color = i == _ri ? CAccentSoft : new Color(1, 1, 1, 0.03f);
                var cell = i < _rCells.Count ? _rCells[i] : null;
                if (cell == null) continue;
                bool done = _rSolved.Contains(i);
                // A solved radical shows its valency as |q| in the digits produced by Bn. Unsolved
                // radicals show "?".
                SetText(cell, done ? ValencyContent.Bn(Mathf.Abs(ValencyContent.Radicals[i].q)) : "?");
                cell.color = done ? CGood : CMuted;
            }
            UpdateBadge();
        }

        void RadAnswer(int n)
        {
            // "r1" is recorded before the early return, so any press counts even after the answer
            // has been revealed.
            _gDone.Add("r1");
            // Only the first answer per load is graded. LoadRad clears _rRev again.
            if (_rRev) return;
            var r = R;
            int want = Mathf.Abs(r.q);
            bool ok = n == want;
            _rRev = true;
            _rAns = n;
            // Only correct answers fill the table cell. A wrong answer reveals the result but
            // leaves the radical unsolved.
            if (ok) _rSolved.Add(_ri);
            RadUI();
            Note(_rMsg, (ok ? "<b>ঠিক!</b> " : $"<b>হয়নি, উত্তর {ValencyContent.Bn(want)}।</b> ") +
                $"আধান {(r.q > 0 ? "+" : "−")}{ValencyContent.Bn(want)}। যোজনী হলো আধানের সংখ্যাটি, চিহ্ন ছাড়া, তাই যোজনী {ValencyContent.Bn(want)}।", ok ? 1 : 2);
            if (!ok) return;
            // The burst colour follows the sign of the charge.
            Burst(Vector3.zero, r.q > 0 ? CPos : CNeg, 30, 2.4f, 0.3f, 0.8f);
            Celebrate(Vector3.zero);
        }

        // ---- ৩.৩ NH4+ formation --------------------------------------------
        void ShowNh4()
        {
            _gDone.Add("r2");
            // Loads radical 0 and treats its model as the one whose fifth atom (index 4) is the
            // incoming proton. Radical 0 and those atom and bond indices must exist for this to
            // work.
            LoadRad(0);
            // Marks the quiz as already revealed with answer 1, so the answer pills are disabled
            // while the demo runs.
            _rRev = true;
            _rAns = 1;
            RadUI();

            // Drop the N aura (and the molecule label, which is about to become a
            // different formula) so the proton reads clearly on its own.
            var m = _rModels[0];
            if (m.aura) m.aura.gameObject.SetActive(false);
            if (m.glow) m.glow.gameObject.SetActive(false);
            _rLabel.gameObject.SetActive(false);

            // Starts the proton 7 times farther out along its home direction. UpdateRad eases it
            // back in.
            m.atoms[4].localPosition = m.home[4] * 7f;
            m.bonds[3].gameObject.SetActive(false);   // hide the last bond so it doesn't dart across
            _rProton = Glow(m.atoms[4], Hex("74c0fc", 0.9f), 2.0f, "H+ Glow");
            // Setting 0 starts the animation clock. EndNh4 resets it to -1.
            _rAnimT = 0f;
            ShowTip("প্রথমে একটি N আর তিনটি H মিলে অ্যামোনিয়া (NH<sub>3</sub>)। এবার একটি <b>H<sup>+</sup></b> (নীল আভা) এগিয়ে আসছে...");
            Note(_rMsg, "দেখুন, H<sup>+</sup> যুক্ত হলে পুরো দলটি ধনাত্মক হয়ে যায়।", 0);
        }

        void UpdateRad(float dt, float raw)
        {
            float t = Time.time;
            var m = _ri < _rModels.Count ? _rModels[_ri] : null;
            if (m == null) return;
            // Spins about local Y at 0.35 rad/s converted to degrees. The next lines rebuild the
            // rotation from that yaw, add a ±14° sine tilt on X, and zero the roll.
            m.root.Rotate(0, dt * 0.35f * Mathf.Rad2Deg, 0, Space.Self);
            var e = m.root.localEulerAngles;
            m.root.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.3f) * 14, e.y, 0);

            if (m.glow && m.glow.gameObject.activeSelf)
            {
                var c = R.q > 0 ? CPos : CNeg;
                // Glow alpha is (0.25 + 0.08·|q| + 0.06·sin 3t) × glowStrength. For example, q =
                // -2 gives 0.41 ± 0.06 before scaling.
                TintColor(m.glow.GetComponent<MeshRenderer>(),
                    new Color(c.r, c.g, c.b, (0.25f + 0.08f * Mathf.Abs(R.q) + 0.06f * Mathf.Sin(t * 3)) * glowStrength));
            }

            if (_rAnimT < 0f) return;
            _rAnimT += dt;
            // Exponential approach with factor 1 - e^(-2.2·dt), so the closing speed does not
            // depend on frame rate. After 1.6 s EndNh4 snaps the atom to its exact home.
            m.atoms[4].localPosition = Vector3.Lerp(m.atoms[4].localPosition, m.home[4], 1f - Mathf.Exp(-dt * 2.2f));
            if (_rAnimT >= 1.6f)
            {
                EndNh4();
                Burst(Vector3.zero, CPos, 34, 2.5f, 0.3f, 0.9f);
                ShowTip("<b>NH<sub>4</sub><sup>+</sup> তৈরি হলো!</b> N + ৩H + H<sup>+</sup> মিলে অ্যামোনিয়াম যৌগমূলক। আধান +১, তাই যোজনীও ১।");
                ShowFlash("অ্যামোনিয়াম আয়ন", "NH<sub>3</sub> + H<sup>+</sup> → NH<sub>4</sub><sup>+</sup>", 2.6f);
            }
        }

        string RadBadge() => "যৌগমূলক · " + R.name;

        void BuildRadControls(Transform content)
        {
            var stack = VBox(content, 10, "Radical Panel");
            Section(stack, "যৌগমূলক বাছুন");
            // Choosing any radical records "r3" and loads it. Pill i maps to Radicals[i].
            _rPills = PillFlow(stack, "Radical Buttons", ValencyContent.Radicals.Length, 1, 17, i => { _gDone.Add("r3"); LoadRad(i); });
            for (int i = 0; i < ValencyContent.Radicals.Length; i++)
                SetPillText(_rPills[i], ValencyContent.RadLabel(ValencyContent.Radicals[i]));
            _rNh4 = MakePill(stack, "NH<sub>4</sub><sup>+</sup> কীভাবে তৈরি হয়? দেখুন", 1, ShowNh4, 17);

            var ask = Card(stack, "Ask Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            _rQ = InfoText(ask, "", 16, CInk, "Question");
            // Three answer pills labelled 1 to 3. The callback passes i+1, matching the n used in
            // RadUI.
            _rOpts = PillFlow(ask, "Answer Buttons", 3, 0, 18, i => RadAnswer(i + 1));
            for (int i = 0; i < 3; i++) SetPillText(_rOpts[i], ValencyContent.Bn(i + 1));

            NoteCard(stack, out _rMsg);
            Pause(stack);
            // Slot 2 of _ctrlRoots is the radical stage, the same index used for _panes in
            // BuildRadInfo.
            _ctrlRoots[2] = stack.gameObject;
        }

        void BuildRadInfo(Transform content)
        {
            var panel = VBox(content, 12, "Radical Info");
            InfoHeader(panel, "যৌগমূলক", ValencyContent.PartTags[2], "কয়েকটি পরমাণু মিলে একটি আয়নের মতো");

            var main = InfoBlock(panel, "Intro");
            InfoText(main, "একাধিক মৌলের কয়েকটি পরমাণু মিলে ধনাত্মক বা ঋণাত্মক আধানবিশিষ্ট একটি দল তৈরি করে, যা একটি মৌলের আয়নের মতো আচরণ করে। একে বলে <b>যৌগমূলক</b>। এর <b>আধান সংখ্যাই যোজনী</b>, তবে যোজনীতে + বা − চিহ্ন থাকে না।", 18, CInk, "Body");

            var tbl = Block(panel, "Table 5.04", "টেবিল ৫.০৪ · যৌগমূলকের নাম, সংকেত, আধান ও যোজনী");
            GridRow(tbl, new[] { "নাম", "সংকেত", "আধান", "যোজনী" }, true, null, out _, out _);
            for (int i = 0; i < ValencyContent.Radicals.Length; i++)
            {
                var r = ValencyContent.Radicals[i];
                // idx is a per-iteration copy. A C# for-loop variable is shared across iterations,
                // so capturing i would make every row load the last index.
                int idx = i;
                GridRow(tbl, new[] { r.name, ValencyContent.RadLabel(r), (r.q > 0 ? "+" : "−") + ValencyContent.Bn(Mathf.Abs(r.q)), "?" },
                    false, () => LoadRad(idx), out var c, out var bg);
                // Column 3 is the valency cell and bg is the row background. Both are added in
                // Radicals order so RadUI can index them by radical.
                _rCells.Add(c[3]);
                _rRows.Add(bg);
            }
            // rows select the interactive molecule; the card ask quizzes the same entries
            InfoText(tbl, "সারিতে চাপলে সেই যৌগমূলক 3D-তে দেখা যাবে। ঠিক উত্তর দিলে যোজনীর ঘর পূরণ হবে।", 14, CMuted, "Note");

            ExampleCards(panel, ValencyContent.RExamples);
            _panes[2] = panel.gameObject;
        }

        // ===================================================================
        //  Stage 1 — Electron shell model
        // ===================================================================

        void ClearShellRefs()
        {
            _shEls.Clear(); _shGhosts.Clear(); _shCells.Clear(); _shRows.Clear();
            _v1Pills = _v2Pills = _zPills = null;
            // Four shell rings, K to N, each with an optional glow renderer.
            for (int i = 0; i < 4; i++) _shRings[i] = _shRingGlows[i] = null;
        }

        static List<int> ShellsOf(int z)
        {
            // Fills shells in order with capacities 2, 8, 8, 2 until the electrons run out. For
            // example, z=19 gives [2,8,8,1] and z=11 gives [2,8,1].
            int[] max = { 2, 8, 8, 2 };
            var shells = new List<int>();
            int left = z;
            foreach (int m in max)
            {
                if (left <= 0) break;
                int take = Mathf.Min(m, left);
                shells.Add(take);
                left -= take;
            }
            return shells;
        }

        /// <summary>
        /// These three atomic numbers are the ones given valency 0 by ValOf.
        /// </summary>
        static bool Noble(int z) => z == 2 || z == 10 || z == 18;

        /// <summary>Valency from the outer-shell electron count (0 for noble gases).</summary>
        static int ValOf(int z)
        {
            if (Noble(z)) return 0;
            var sh = ShellsOf(z);
            int outer = sh[sh.Count - 1];
            // Eight minus the outer count when more than four electrons are in the outer shell,
            // otherwise the count itself. For example, z=17 gives [2,8,7] and valency 1, while
            // z=14 gives [2,8,4] and valency 4.
            return outer > 4 ? 8 - outer : outer;
        }

        void BuildShellStage()
        {
            _shRoot = Node("Valence Model", _view, true).transform;
            _shAtom = Node("Atom", _shRoot, false).transform;
            // Tilted so the orbits read as 3D.
            _shAtom.localRotation = Quaternion.Euler(22, 0, 0);   // tilted so the orbits read as 3D

            _shNuc = Ball(_shAtom, "Nucleus", 0.45f, () => Lit("nucleus", Hex("e8365a"), 0.70f, 0.10f, Hex("a0102a") * 0.9f));
            _shNucGlow = Glow(_shAtom, Hex("ff6b6b", 0.6f), 1.9f, "Nucleus Glow");

            for (int k = 0; k < 4; k++)
            {
                const string names = "KLMN";
                var ring = Ring(_shAtom, $"Shell {names[k]}", ShellR[k], 0.018f, Hex("9fb3ff", 0.5f));
                _shRings[k] = ring.GetComponent<MeshRenderer>();
                // The glow is looked up as a child named "Ring Glow" and may be missing, hence the
                // null fallback.
                var rg = ring.transform.Find("Ring Glow");
                _shRingGlows[k] = rg ? rg.GetComponent<MeshRenderer>() : null;
            }

            // Twenty electrons matches both the 2+8+8+2 capacity of ShellsOf and LoadZ's upper
            // clamp, so every z in range has enough electron objects.
            const int cap = 20;
            for (int i = 0; i < cap; i++)
            {
                var e = Electron(_shAtom, $"Electron {i + 1}", 0.13f, Hex("4dabf7"));
                _shEls.Add(new ShellE { b = e });
            }

            // Eight hidden slot spheres that share one material. LoadZ keeps them hidden.
            var slotMat = Glass("ghost_slot", Hex("8ce99a", 0.35f), 0.9f, Hex("8ce99a") * 0.6f);
            for (int i = 0; i < 8; i++)
            {
                var g = Ball(_shAtom, $"Empty Slot {i + 1}", 0.19f, () => slotMat);
                g.gameObject.SetActive(false);
                _shGhosts.Add(g);
            }

            _shName = Label(_shRoot, "", CLabel, 3.6f, "Name Label");
            _shName.transform.localPosition = new Vector3(0, 4.05f, 0);
            _shTag = Label(_shRoot, "", CLeaf, 3.8f, "Valency Label");
            _shTag.transform.localPosition = new Vector3(0, -4.05f, 0);
            _result3D = ResultLabel(_shRoot, 3.3f, 9f);
        }

        /// <summary>
        /// Resets progress and starts at z = 19.
        /// </summary>
        void ResetShell() { _shSolved.Clear(); LoadZ(19); Note(_v1Msg, "গুনে উত্তর দিন। চিত্র ৫.০১-এর মতো পটাশিয়াম দিয়ে শুরু।"); }

        void LoadZ(int z)
        {
            // Clamped to 1..20, so ShellsOf always returns at least one shell and indexing its
            // last entry is valid.
            _z = Mathf.Clamp(z, 1, 20);
            _shRev = _shRev2 = false;
            _shAns = _shAns2 = -1;
            // Both question stages are reset: the outer-electron count (first) and the valency
            // (second).
            _shMode = 0;

            var sh = ShellsOf(_z);
            for (int k = 0; k < 4; k++)
                if (_shRings[k]) _shRings[k].gameObject.SetActive(k < sh.Count);

            // Electrons in order of shell, then position within the shell.
            int idx = 0;
            // Electrons are assigned in order. For z=11, indices 0–1 go to shell 0, indices 2–9 to
            // shell 1, and index 10 to shell 2, flagged as outer. Remaining electrons are hidden.
            for (int k = 0; k < sh.Count; k++)
                for (int i = 0; i < sh[k]; i++)
                {
                    var e = _shEls[idx++];
                    e.k = k; e.i = i; e.n = sh[k]; e.outer = k == sh.Count - 1;
                    e.b.root.gameObject.SetActive(true);
                }
            for (; idx < _shEls.Count; idx++) _shEls[idx].b.root.gameObject.SetActive(false);
            foreach (var g in _shGhosts) g.gameObject.SetActive(false);

            SetLabel(_shName, $"{ValencyContent.Name[_z]} ({ValencyContent.Sym[_z]}) · {ValencyContent.Bn(_z)}টি ইলেকট্রন", CLabel);
            SetLabel(_shTag, "", CLeaf);
            Note(_v1Msg, "গুনে উত্তর দিন।");
            Note(_v2Msg, "");
            ShellUI();
        }

        void ShellUI()
        {
            var sh = ShellsOf(_z);
            int outer = sh[sh.Count - 1];

            if (_zPills != null) for (int i = 0; i < _zPills.Count; i++) SetPillOn(_zPills[i], i + 1 == _z);

            SetText(_v1Q, $"<b>আগে গুনে বলুন:</b> {ValencyContent.Name[_z]} ({ValencyContent.Sym[_z]})-এর যোজ্যতা ইলেকট্রন কয়টি? 3D মডেল ঘুরিয়ে সবচেয়ে বাইরের রিংয়ের ইলেকট্রন গুনুন।");
            if (_v1Pills != null)
                for (int i = 0; i < _v1Pills.Count; i++)
                {
                    int n = i + 1;
                    // First question: pill i means count i+1. After a reveal only the correct and
                    // chosen pills stay enabled and coloured.
                    SetPillOn(_v1Pills[i], _shRev && (n == outer || n == _shAns));
                    SetPillDisabled(_v1Pills[i], _shRev && n != outer && n != _shAns);
                    if (_shRev && n == _shAns && n != outer) _v1Pills[i].fill.color = Hex("3a1c1c");
                    if (_shRev && n == outer) _v1Pills[i].fill.color = Hex("2f9e44");
                }

            // The valency question appears only after the outer-electron count has been revealed.
            if (_v2Card) _v2Card.gameObject.SetActive(_shRev);
            if (_shRev)
            {
                int wantVal = ValOf(_z);
                SetText(_v2Q, $"<b>এবার যোজনী বলুন:</b> {ValencyContent.Sym[_z]}-এর বাইরের কক্ষপথে {ValencyContent.Bn(outer)}টি ইলেকট্রন। তাহলে {ValencyContent.Sym[_z]}-এর যোজনী কত?");
                if (_v2Pills != null)
                    for (int i = 0; i < _v2Pills.Count; i++)
                    {
                        // Unlike the first row, valency pills are indexed from 0, so pill i means
                        // valency i, which allows 0 for the ValOf noble cases.
                        SetPillOn(_v2Pills[i], _shRev2 && (i == wantVal || i == _shAns2));
                        SetPillDisabled(_v2Pills[i], _shRev2 && i != wantVal && i != _shAns2);
                        if (_shRev2 && i == _shAns2 && i != wantVal) _v2Pills[i].fill.color = Hex("3a1c1c");
                        if (_shRev2 && i == wantVal) _v2Pills[i].fill.color = Hex("2f9e44");
                    }
            }

            // distribution readout
            string info = "";
            // Readout such as "K: 2 · L: 8 · M: 1" for z=11, with digits from Bn. After a reveal
            // the outer shell and its count are appended.
            for (int k = 0; k < sh.Count; k++) info += (k > 0 ? " · " : "") + "KLMN"[k] + ": " + ValencyContent.Bn(sh[k]);
            if (_shRev) info += $" · সর্বশেষ কক্ষপথ <b>{"KLMN"[sh.Count - 1]}</b>-এ <b>{ValencyContent.Bn(outer)}টি</b>";
            ShowTip(info);

            ShellTable();
            UpdateBadge();
        }

        void ShellTable()
        {
            for (int i = 0; i < ValencyContent.TableRows.Length && i < _shRows.Count; i++)
            {
                int z = ValencyContent.TableRows[i];
                if (_shRows[i]) _shRows[i].color = z == _z ? CAccentSoft : new Color(1, 1, 1, 0.03f);
                var sh = ShellsOf(z);
                // The table cell shows the outer-shell electron count, not the valency. The row
                // with z == 7 always shows it; other rows show it only once solved.
                bool known = z == 7 || _shSolved.Contains(z);
                var cell = i < _shCells.Count ? _shCells[i] : null;
                if (cell == null) continue;
                SetText(cell, known ? ValencyContent.Bn(sh[sh.Count - 1]) : "?");
                cell.color = known ? CGood : CMuted;
            }
        }
    }
}
