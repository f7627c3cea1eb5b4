/*
 * Builds procedural geometry (a rounded box mesh, a radial glow texture, an elliptical tube ring
 * and a revolved flask hull) and runs the limiting-reactant stage, which counts molecules into
 * batches by the equation's coefficients. The user picks a reaction, sets both reactant amounts
 * with steppers, guesses which runs out first and then runs it. Three fields carry the stage
 * state: _lrT is -1 while idle and counts up once running, _lrDone marks the finished run, and
 * _lrPick holds the guess (-1 for none). Run is refused until a guess exists. UpdateLimiting
 * advances _lrT each frame, moves the molecules and calls LimitingFinish once every batch has
 * played out. LimitingUI redraws all panel text after each state change.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        /// <summary>
        /// Builds a box with rounded edges of radius r. Each face's grid point is scaled to the
        /// box, clamped into an inner box shrunk by r, then pushed back out by r along the clamp
        /// offset. Flat areas stay on the face and edges become quarter circles. Example: w = 2, r
        /// = 0.2 gives an inner half-width of 0.8, so a point at x = 1 clamps to 0.8 and is pushed
        /// back out to 1.0.
        /// </summary>
        private static Mesh RoundBox(float w, float h, float d, float r)
        {
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norm = new List<Vector3>();
            List<int> tris = new List<int>();
            // Half-extents of the inner box that the rounded shell wraps around.
            Vector3 h3 = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);

            Vector3[] faces =
            {
                Vector3.right, Vector3.left, Vector3.up,
                Vector3.down, Vector3.forward, Vector3.back
            };
            // Each face is a (res+1)×(res+1) vertex grid, so 625 vertices per face and 3750 in
            // all. Faces do not share vertices along their seams.
            int res = 24;

            foreach (Vector3 n in faces)
            {
                // Permuting n's components gives a tangent that lies in the face plane. For n =
                // right, t is forward and b is down.
                Vector3 t = new Vector3(n.y, n.z, n.x);
                Vector3 b = Vector3.Cross(n, t);
                int start = verts.Count;

                for (int j = 0; j <= res; j++)
                {
                    for (int i = 0; i <= res; i++)
                    {
                        // u and v run from -1 to 1 across the face of the unit cube before it is
                        // scaled to w, h and d.
                        float u = j / (float)res * 2f - 1f;
                        float v = i / (float)res * 2f - 1f;
                        Vector3 p = n + t * u + b * v;
                        Vector3 px = new Vector3(p.x * w * 0.5f, p.y * h * 0.5f, p.z * d * 0.5f);
                        Vector3 clamped = new Vector3(
                            Mathf.Clamp(px.x, -h3.x, h3.x),
                            Mathf.Clamp(px.y, -h3.y, h3.y),
                            Mathf.Clamp(px.z, -h3.z, h3.z));
                        Vector3 diff = px - clamped;
                        // On the flat part of a face the clamp leaves no offset, so the face
                        // normal is used instead of normalising a zero vector.
                        Vector3 nrm = diff.sqrMagnitude > 1e-8f ? diff.normalized : n;
                        verts.Add(clamped + nrm * r);
                        norm.Add(nrm);
                    }
                }

                for (int j = 0; j < res; j++)
                {
                    for (int i = 0; i < res; i++)
                    {
                        // The grid is stored in rows of res+1, so a+res+1 is the vertex one row on
                        // and a+res+2 is its diagonal neighbour. Each cell becomes two triangles.
                        int a = start + j * (res + 1) + i;
                        tris.Add(a);
                        tris.Add(a + res + 1);
                        tris.Add(a + 1);
                        tris.Add(a + 1);
                        tris.Add(a + res + 1);
                        tris.Add(a + res + 2);
                    }
                }
            }

            Mesh m = new Mesh
            {
                name = "IsoGlassBox",
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            m.SetVertices(verts);
            m.SetNormals(norm);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// White texture whose alpha fades from the centre outward as (1 - d)^2.2, where d is the
        /// pixel's distance from the centre divided by the half-width. Corner pixels beyond that
        /// radius clamp to d = 1 and come out fully transparent.
        /// </summary>
        private static Texture2D BuildGlowTexture(int size)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoGlow"
            };
            Color[] pixels = new Color[size * size];
            float c = (size - 1) * 0.5f;

            for (int j = 0; j < size; j++)
            {
                for (int i = 0; i < size; i++)
                {
                    float d = Mathf.Clamp01(Mathf.Sqrt((i - c) * (i - c) + (j - c) * (j - c)) / c);
                    float a = Mathf.Pow(1f - d, 2.2f);
                    pixels[j * size + i] = new Color(1f, 1f, 1f, a);
                }
            }

            tex.SetPixels(pixels);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Builds a ring tube around an ellipse in the XZ plane with semi-axes rx and rz. Each of
        /// seg+1 centre-line samples carries a circle of sides vertices with radius thick. The last
        /// row repeats the first so the ring closes.
        /// </summary>
        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            Vector3[] verts = new Vector3[(seg + 1) * sides];
            Vector3[] norms = new Vector3[verts.Length];

            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                Vector3 c = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // d starts as the ellipse tangent. Crossing up with it gives the horizontal
                // direction pointing away from the centre, which is (1,0,0) at a = 0 on a circle.
                Vector3 d = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                d = Vector3.Cross(Vector3.up, d.normalized);
                Vector3 outward = d.normalized;

                for (int j = 0; j < sides; j++)
                {
                    float b = j / (float)sides * Mathf.PI * 2f;
                    // The cross-section circle lies in the plane spanned by up and the outward
                    // direction, and its direction doubles as the vertex normal.
                    Vector3 dir = Vector3.up * Mathf.Cos(b) + outward * Mathf.Sin(b);
                    verts[i * sides + j] = c + dir * thick;
                    norms[i * sides + j] = dir;
                }
            }

            List<int> tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
            {
                for (int j = 0; j < sides; j++)
                {
                    int a = i * sides + j;
                    // The modulo wraps the last side back to side 0, so the tube's cross-section
                    // closes without an extra vertex column.
                    int bRow = i * sides + (j + 1) % sides;
                    int c = a + sides;
                    int d = bRow + sides;
                    tris.Add(a);
                    tris.Add(c);
                    tris.Add(bRow);
                    tris.Add(bRow);
                    tris.Add(c);
                    tris.Add(d);
                }
            }

            Mesh m = new Mesh { name = "IsoRing", vertices = verts, normals = norms };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // --- Limiting reactant (product goes with the weaker supply) ---
        private MoleContent.Reaction LrCur { get { return MoleContent.Reactions[MoleContent.LReactions[_lrR]]; } }
        /// <summary>
        /// ok[0] and ok[1] are the two reactant coefficients, and ok[2] is the number of product
        /// molecules made per batch.
        /// </summary>
        private int LrA { get { return LrCur.ok[0]; } }
        private int LrB { get { return LrCur.ok[1]; } }
        /// <summary>
        /// Whole batches each supply can feed, taking the smaller. Example for 2H2 + O2 → 2H2O with
        /// 4 and 3: min(4/2, 3/1) = 2.
        /// </summary>
        private int LrBatches { get { return Mathf.Min(_lrNa / LrA, _lrNb / LrB); } }
        private int LrProdPer { get { return LrCur.ok[2]; } }
        /// <summary>
        /// Returns 0 if A runs out first, 1 if B does, and 2 if both ratios match within 1e-4.
        /// These values line up with the three guess buttons' indices. Example: 4/2 = 2 against 3/1
        /// = 3 gives 0.
        /// </summary>
        private int LrLimit
        {
            get
            {
                float ra = (float)_lrNa / LrA;
                float rb = (float)_lrNb / LrB;
                if (Mathf.Abs(ra - rb) < 1e-4f) return 2;
                return ra < rb ? 0 : 1;
            }
        }

        /// <summary>
        /// Nulls every stage and panel reference and empties the molecule lists, so the null checks
        /// in LimitingUI and LrBuildMolecules see them as gone.
        /// </summary>
        private void ClearLimitingRefs()
        {
            _lrRoot = _lrHold = _lrChamber = null;
            _lrA.Clear(); _lrB.Clear(); _lrP.Clear();
            _lrTitle = _lrLabA = _lrLabB = _lrLabP = null;
            _lrRx = _lrGuess = null;
            _lrStepA = _lrStepB = null; _lrGo = _lrAgain = null;
            _lrRead = _lrMsg = null;
            _lrAskWrap = null; _lrAsk = null;
        }


        // --------------------------------------------------------------------
        //  The limiting reactant — the product goes with the weaker supply
        // --------------------------------------------------------------------
        private void BuildLimitingStage()
        {
            // Tray x positions and the reaction centre set here are repeated as literals in
            // UpdateLimiting and LimitingFinish, so all of them must move together.
            _lrRoot = Node("Limiting Model", _view, true).transform;

            BenchTop(_lrRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.6f, 0.16f, 2.2f));

            // Three supply trays — A, B and the product line beyond them.
            float[] trayX = { -2.75f, -0.95f, 2.45f };
            for (int i = 0; i < 3; i++)
            {
                Box(_lrRoot, "Tray " + (i + 1), new Vector3(trayX[i], -1.58f, 0f),
                    new Vector3(i == 2 ? 2.6f : 1.8f, 0.06f, 1.2f),
                    Hex(i == 2 ? "2b8a3e" : "1c7ed6", 0.6f));
            }

            // The glow and ring share the reaction centre (0.55, -0.2, 0) that molecules fly into
            // in UpdateLimiting.
            _lrChamber = Glow(_lrRoot, Hex("ffd43b", 0.7f), 1.6f, "Reaction Glow", false);
            _lrChamber.localPosition = new Vector3(0.55f, -0.2f, 0f);
            Transform ring = Ring(_lrRoot, "Reaction Ring", 0.6f, 0.03f, Hex("ffd43b", 1f), false).transform;
            ring.localPosition = new Vector3(0.55f, -0.2f, 0f);
            ring.localRotation = Quaternion.Euler(90f, 0f, 0f);

            _lrLabA = Label(_lrRoot, "", Hex("a5d8ff", 1f), 2.2f, "Label A", false);
            _lrLabA.transform.localPosition = new Vector3(trayX[0], -1.95f, -0.7f);
            _lrLabB = Label(_lrRoot, "", Hex("a5d8ff", 1f), 2.2f, "Label B", false);
            _lrLabB.transform.localPosition = new Vector3(trayX[1], -1.95f, -0.7f);
            _lrLabP = Label(_lrRoot, "", Hex("8ce99a", 1f), 2.2f, "Label Product", false);
            _lrLabP.transform.localPosition = new Vector3(trayX[2], -1.95f, -0.7f);

            _lrTitle = Label(_lrRoot, "", CLabel, 3.4f, "Name Label", false);
            _lrTitle.transform.localPosition = new Vector3(0f, 2.1f, 0f);
            _result3D = ResultLabel(_lrRoot, 1.7f, 9f);

            LrBuildMolecules();
        }

        /// <summary>
        /// Recreates every molecule object up front: LrMax for each reactant and LrMaxProd
        /// products. UpdateLimiting then only toggles, moves and scales them. Call it again after
        /// the reaction changes so formulas and atoms match LrCur.
        /// </summary>
        private void LrBuildMolecules()
        {
            Wipe(ref _lrHold);
            _lrA.Clear(); _lrB.Clear(); _lrP.Clear();
            // The lists are emptied before this check, so a stage that was never built ends up
            // with no molecules rather than stale ones.
            if (!_lrRoot) return;
            _lrHold = Node("Molecules", _lrRoot, false).transform;

            MoleContent.Reaction r = LrCur;
            Func<int, int, Transform> make = delegate (int spix, int i)
            {
                MolSize(r.sp[spix].atoms);
                return Molecule(_lrHold, r.sp[spix].f + " " + (i + 1), r.sp[spix].atoms,
                    LrScale(r.sp[spix].atoms), Vector3.zero);
            };
            for (int i = 0; i < LrMax; i++) { _lrA.Add(make(0, i)); _lrB.Add(make(1, i)); }
            for (int i = 0; i < LrMaxProd; i++) _lrP.Add(make(2, i));
        }

        /// <summary>
        /// Scales a molecule to a common size. Example: a MolSize of 0.5 gives 0.34 / 0.5 = 0.68,
        /// and any size under 0.16 is treated as 0.16, capping the scale at 2.125.
        /// </summary>
        private static float LrScale(IList<string> atoms)
        {
            return 0.34f / Mathf.Max(0.16f, MolSize(atoms));
        }

        private void BuildLimitingControls(Transform content)
        {
            RectTransform col = VBox(content, 10f, "Limiting Panel");

            Section(col, "বিক্রিয়া বেছে নিন");
            // Picking a reaction rebuilds the molecules and restarts with amounts clamped back
            // into range, which also clears the guess.
            _lrRx = PillFlow(col, "Reaction Buttons", MoleContent.LReactions.Length, 1, 15f,
                delegate (int i) { _lrR = i; LrBuildMolecules(); LimitingRestart(false); });
            for (int i = 0; i < MoleContent.LReactions.Length; i++)
                SetPillText(_lrRx[i], MoleContent.Reactions[MoleContent.LReactions[i]].name);

            _lrStepA = MakeStepper(col, "", delegate { LrSet(0, -1); }, delegate { LrSet(0, +1); });
            _lrStepB = MakeStepper(col, "", delegate { LrSet(1, -1); }, delegate { LrSet(1, +1); });

            RectTransform pierCard = Card(col, "Guess Card", CAccentSoft, 12f,
                new RectOffset(12, 12, 10, 12), 8f);
            InfoText(pierCard, "<b>আগে অনুমান করুন:</b> কোন বিক্রিয়ক আগে ফুরাবে?",
                16f, CInk, "Question");
            RectTransform pierRow = VBox(pierCard, 6f, "Guess Buttons");
            _lrGuess = new List<Pill>();
            for (int i = 0; i < 3; i++)
            {
                // Each delegate needs its own copy of the index, or every button would see the
                // loop variable's final value.
                int id = i;
                Pill p = MakePill(pierRow, "", 1,
                    delegate { LrGuess(id); }, 15f);
                WidePill(p);
                _lrGuess.Add(p);
            }

            RectTransform actions = HBox(col, 8f, TextAnchor.MiddleLeft, "Limiting Actions");
            _lrGo = MakePill(actions, "বিক্রিয়া চালান", 0, LimitingRun, 17f);
            _lrAgain = MakePill(actions, "আবার", 1, delegate { LimitingRestart(true); }, 16f);

            RectTransform read = Card(col, "Reading", CPanelCard, 12f,
                new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(read, "হিসাব", "প্রতিটি কণা = ১ মোল");
            _lrRead = InfoText(read, "", 16f, CInk, "Values");

            NoteCard(col, out _lrMsg);

            _lrAskWrap = VBox(col, 10f, "Ask Wrap");
            _lrAsk = MakeAsk(_lrAskWrap, "Limiting Ask", MoleContent.LQuiz);

            Pause(col);
            // Registers this column under Part so the stage's control panel can be found by part.
            _ctrlRoots[Part] = col.gameObject;
        }

        private void BuildLimitingInfo(Transform content)
        {
            RectTransform col = VBox(content, 12f, "Limiting Info");
            InfoHeader(col, "সীমিত বিক্রিয়ক", MoleContent.PartTags[5],
                "যে আগে ফুরায়, সে-ই উৎপাদ ঠিক করে");

            RectTransform intro = InfoBlock(col, "Intro");
            InfoText(intro, "বিক্রিয়কগুলো সমীকরণের অনুপাতে না থাকলে একটি আগে শেষ হয়ে যায়, বিক্রিয়াও থেমে যায়। যে বিক্রিয়ক আগে শেষ হয়ে উৎপাদের পরিমাণ সীমিত করে তাকে <b>লিমিটিং বিক্রিয়ক</b> বলে; অন্যটি <b>উদ্বৃত্ত</b> থেকে যায়।",
                18f, CInk, "Body");

            RectTransform calc = Block(col, "Calculation", "হিসাব করে দেখি");
            InfoText(calc,
                "2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O, নেওয়া হলো ৪ মোল H<sub>2</sub> ও ৩ মোল O<sub>2</sub>" +
                "<br>H<sub>2</sub>: ৪ / ২ = ২ · O<sub>2</sub>: ৩ / ১ = ৩ → <b>H<sub>2</sub> লিমিটিং</b>" +
                "<br>পানি = ২ × ২ = ৪ মোল; O<sub>2</sub> বাকি ৩ − ২ = ১ মোল",
                16f, CStageInk, "Text");

            PointCards(col, MoleContent.LPoints);
            ExampleCards(col, MoleContent.LExamples);
            // Registers the info column under Part, the same way the control column is registered.
            _panes[Part] = col.gameObject;
        }

        /// <summary>
        /// Starts from the first reaction with 4 and 3, matching the worked example in the info
        /// pane.
        /// </summary>
        private void ResetLimiting()
        {
            AskReset(_lrAsk);
            _lrR = 0;
            _lrNa = 4;
            _lrNb = 3;
            LrBuildMolecules();
            LimitingRestart(false);
        }

        /// <summary>
        /// Sets _lrT = -1 to mark the stage idle, clears the guess and the surplus glow. When
        /// amounts are not kept they are clamped to 0..LrMax, which matters after a reaction
        /// switch.
        /// </summary>
        private void LimitingRestart(bool keepAmounts)
        {
            _lrT = -1f;
            _lrDone = false;
            _lrPick = -1;
            if (!keepAmounts) { _lrNa = Mathf.Clamp(_lrNa, 0, LrMax); _lrNb = Mathf.Clamp(_lrNb, 0, LrMax); }
            Note(_lrMsg, "", 0);

            foreach (Transform t in _lrA) MolGlow(t, 0f);
            foreach (Transform t in _lrB) MolGlow(t, 0f);
            LimitingUI();
        }

        /// <summary>
        /// Steps one amount by d within 1..LrMax. It is ignored mid-run, and after a finished run
        /// it first restarts keeping the amounts. Any change clears the guess, so a new guess is
        /// needed before the next run.
        /// </summary>
        private void LrSet(int which, int d)
        {
            if (_lrT >= 0f && !_lrDone) return;
            if (_lrDone) LimitingRestart(true);
            // The "l_amt" key is the same one LimitingGuide checks in _gDone before hinting at the
            // steppers.
            Done("l_amt");
            if (which == 0) _lrNa = Mathf.Clamp(_lrNa + d, 1, LrMax);
            else _lrNb = Mathf.Clamp(_lrNb + d, 1, LrMax);
            _lrPick = -1;
            Note(_lrMsg, "", 0);
            LimitingUI();
        }

        /// <summary>
        /// Guessing is locked from the moment a run starts until a restart sets _lrT back to -1.
        /// </summary>
        private void LrGuess(int i)
        {
            if (_lrT >= 0f) return;
            Done("l_guess");
            _lrPick = i;
            LimitingUI();
        }

        /// <summary>
        /// Needs a guess and an idle stage. Setting _lrT to 0 hands control to UpdateLimiting,
        /// which advances time and finishes the run.
        /// </summary>
        private void LimitingRun()
        {
            if (_lrPick < 0 || _lrT >= 0f) return;
            Done("l_go");
            _lrT = 0f;
            _lrDone = false;
            Note(_lrMsg, "অণুগুলো সমীকরণের অনুপাতে দল বেঁধে বিক্রিয়া করছে…", 0);
            LimitingUI();
        }

        /// <summary>
        /// Compares the guess with LrLimit, then reports the result, the leftover reactant and the
        /// whole-batch product count. It also glows the leftover molecules.
        /// </summary>
        private void LimitingFinish()
        {
            _lrDone = true;
            int limit = LrLimit;
            bool right = _lrPick == limit;
            MoleContent.Reaction r = LrCur;

            string limitText = limit == 2
                ? "দুটো একসঙ্গে শেষ হয়েছে"
                : Formula(r.sp[limit].f) + " আগে শেষ: এটিই লিমিটিং বিক্রিয়ক";

            Note(_lrMsg,
                (right ? "<b>অনুমান ঠিক!</b> " : "<b>অনুমান মেলেনি।</b> ") + limitText + "।" +
                (limit == 2 ? " কোনো উদ্বৃত্ত নেই।" :
                    " বাকি " + Formula(r.sp[1 - limit].f) + " উদ্বৃত্ত থেকে গেল।"),
                right ? 1 : 2);

            ShowFlash(limit == 2 ? "নিখুঁত অনুপাত!" :
                "লিমিটিং: " + Formula(r.sp[limit].f),
                MoleContent.Bn(LrBatches * LrProdPer) + " মোল " + Formula(r.sp[2].f) +
                " তৈরি", 2.6f);
            if (right) Celebrate(new Vector3(2.45f, -0.8f, 0f));

            // Mark the molecules that did not get to react.
            List<Transform> surplus = limit == 0 ? _lrB : _lrA;
            int surplusCount = limit == 0 ? _lrNb - LrBatches * LrB : _lrNa - LrBatches * LrA;
            int first = limit == 0 ? LrBatches * LrB : LrBatches * LrA;
            for (int i = first; i < first + surplusCount && i < surplus.Count; i++)
                MolGlow(surplus[i], 0.9f);

            LimitingUI();
        }

        /// <summary>
        /// Redraws every control from the current state: reaction pills, steppers, guess buttons,
        /// the Run button, the readout, the 3D title, the tip and the badge.
        /// </summary>
        private void LimitingUI()
        {
            MoleContent.Reaction r = LrCur;
            if (_lrRx != null)
                for (int i = 0; i < _lrRx.Count; i++) SetPillOn(_lrRx[i], i == _lrR);

            bool still = _lrT < 0f;
            foreach (Stepper s in new[] { _lrStepA, _lrStepB })
                if (s != null)
                {
                    // Steppers are disabled only while a run is in progress, so a finished run can
                    // still have its amounts changed.
                    SetPillDisabled(s.minus, !still && !_lrDone);
                    SetPillDisabled(s.plus, !still && !_lrDone);
                }
            if (_lrStepA != null) SetText(_lrStepA.value, MoleContent.Bn(_lrNa) + " মোল " + Formula(r.sp[0].f));
            if (_lrStepB != null) SetText(_lrStepB.value, MoleContent.Bn(_lrNb) + " মোল " + Formula(r.sp[1].f));

            if (_lrGuess != null)
            {
                // Relabel the guess buttons for the current reaction.
                SetPillText(_lrGuess[0], Formula(r.sp[0].f) + " আগে শেষ হবে");
                SetPillText(_lrGuess[1], Formula(r.sp[1].f) + " আগে শেষ হবে");
                SetPillText(_lrGuess[2], MoleContent.LGuess[2]);
                // After a finish the true answer is always tinted CRight, and a wrong pick is
                // tinted CWrong on top of its selection.
                int limit = LrLimit;
                for (int i = 0; i < 3; i++)
                {
                    SetPillOn(_lrGuess[i], i == _lrPick);
                    SetPillDisabled(_lrGuess[i], !still && i != _lrPick);
                    if (_lrDone && i == limit) _lrGuess[i].fill.color = CRight;
                    if (_lrDone && i == _lrPick && i != limit) _lrGuess[i].fill.color = CWrong;
                }
            }

            SetPillDisabled(_lrGo, _lrPick < 0 || !still);

            // The moles of each reactant, then the limiting test.
            float moleA = (float)_lrNa / LrA;
            float moleB = (float)_lrNb / LrB;
            float reactions = Mathf.Min(moleA, moleB);

            SetText(_lrRead, !_lrDone
                ? "নেওয়া হলো " + MoleContent.Bn(_lrNa) + " মোল " + Formula(r.sp[0].f) +
                    " ও " + MoleContent.Bn(_lrNb) + " মোল " + Formula(r.sp[1].f) + "।" +
                    "<br>সহগ " + MoleContent.Bn(LrA) + " : " + MoleContent.Bn(LrB) +
                    "। প্রতিটির মোল / সহগ বের করুন; যার মান ছোট সেটিই লিমিটিং। আগে অনুমান করুন, তারপর চালান।"
                : "মোল / সহগ: " + Formula(r.sp[0].f) + " = " + MoleContent.Bn(_lrNa) + " / " + MoleContent.Bn(LrA) +
                    " = " + MoleContent.Num(moleA, 2) + " · " + Formula(r.sp[1].f) + " = " +
                    MoleContent.Bn(_lrNb) + " / " + MoleContent.Bn(LrB) + " = " + MoleContent.Num(moleB, 2) +
                    (_lrDone
                        ? "<br>সর্বাধিক " + Formula(r.sp[2].f) + " = " + MoleContent.Bn(LrProdPer) +
                            " × " + MoleContent.Num(reactions, 2) + " = <b>" +
                            MoleContent.Num(LrProdPer * reactions, 2) + " মোল</b> (দেখানো হয়েছে " +
                            MoleContent.Bn(LrBatches * LrProdPer) + "টি)" +
                            "<br>উদ্বৃত্ত: " + Formula(r.sp[0].f) + " " +
                            MoleContent.Num(_lrNa - LrA * reactions, 2) + " মোল, " +
                            Formula(r.sp[1].f) + " " + MoleContent.Num(_lrNb - LrB * reactions, 2) + " মোল"
                        : ""));

            // --- 3D: the balanced equation as the title ---
            string composition = MoleContent.Term(LrA, r.sp[0].f) + " + " + MoleContent.Term(LrB, r.sp[1].f) +
                " → " + MoleContent.Term(LrProdPer, r.sp[2].f);
            SetLabel(_lrTitle, composition, CLabel);

            ShowTip(_lrT >= 0f && !_lrDone
                ? "প্রতি দফায় " + MoleContent.Bn(LrA) + "টি " + Formula(r.sp[0].f) + " + " +
                    MoleContent.Bn(LrB) + "টি " + Formula(r.sp[1].f) + " মিলে " + MoleContent.Bn(LrProdPer) +
                    "টি " + Formula(r.sp[2].f) + "।"
                : "নীল ট্রেতে বিক্রিয়ক, সবুজ ট্রেতে উৎপাদ।");
            // Badge text comes from LimitingBadge and reflects the state set above.
            UpdateBadge();
        }

        /// <summary>
        /// Advances the run and positions every molecule each frame. cur counts elapsed batches,
        /// capped at LrBatches. Each reactant batch leaves in its first 0.55 of a batch, and each
        /// product batch appears halfway through and reaches its tray one batch after it started.
        /// </summary>
        private void UpdateLimiting(float dt, float raw)
        {
            float now = Time.time;
            MoleContent.Reaction r = LrCur;
            int batches = LrBatches;

            // Time only advances for positive dt. The run finishes 0.3 past the last batch, or
            // after 0.3 alone when no batch can form.
            if (_lrT >= 0f && !_lrDone && dt > 0f)
            {
                _lrT += dt;
                if (_lrT >= batches * LrBatch + 0.3f) LimitingFinish();
            }

            bool running = _lrT >= 0f;
            float cur = running ? Mathf.Min(_lrT / LrBatch, batches) : 0f;
            Vector3 centre = new Vector3(0.55f, -0.2f, 0f);

            // Supply molecules leave their tray one reaction-batch at a time.
            void Lay(List<Transform> list, int count, int per, Vector3 tray, int cols)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Transform t = list[i];
                    if (!t) continue;
                    int batch = i / per;
                    bool on = i < count && (!running || batch >= batches || cur < batch + 0.55f);
                    if (t.gameObject.activeSelf != on) t.gameObject.SetActive(on);
                    if (!on) continue;

                    Vector3 seat = Slot(i, Mathf.Max(1, count), cols, 0.6f, tray);
                    // Rows stack from a fixed base height in the tray, overriding the y that Slot
                    // returned.
                    seat.y = -1.2f + (i / cols) * 0.58f;
                    // The squared ease makes each molecule start slowly, and the sine/cosine
                    // offset keeps a batch from landing on one point. Example: at cur = 1.3 batch
                    // 1 gives go = 0.545, drawn as about 0.30 of the way.
                    float go = running && batch < batches ? Mathf.Clamp01((cur - batch) / 0.55f) : 0f;
                    Vector3 pos = Vector3.Lerp(seat, centre + new Vector3(
                        Mathf.Sin(i * 2.1f) * 0.12f, Mathf.Cos(i * 1.7f) * 0.12f, 0f), go * go);
                    t.localPosition = pos + new Vector3(0f, Wave(now, 2f, 0.03f, i), 0f);
                    t.localRotation = Quaternion.Euler(0f, now * 30f + i * 25f, 0f);
                }
            }

            Lay(_lrA, _lrNa, LrA, new Vector3(-2.75f, 0f, 0f), 3);
            Lay(_lrB, _lrNb, LrB, new Vector3(-0.95f, 0f, 0f), 3);

            // Product molecules fly into the tray in the product slot.
            int produced = running ? batches * LrProdPer : 0;
            for (int i = 0; i < _lrP.Count; i++)
            {
                Transform t = _lrP[i];
                if (!t) continue;
                // Product i belongs to batch i / LrProdPer. It appears at cur = batch + 0.5, flies
                // out over the next 0.5 and grows from 0.3 to full size in the first half of that
                // flight.
                int batch = i / LrProdPer;
                bool on = i < produced && cur >= batch + 0.5f;
                if (t.gameObject.activeSelf != on) t.gameObject.SetActive(on);
                if (!on) continue;

                float go = Mathf.Clamp01((cur - batch - 0.5f) / 0.5f);
                Vector3 seat = Slot(i, Mathf.Max(1, produced), 4, 0.6f, new Vector3(2.45f, 0f, 0f));
                seat.y = -1.2f + (i / 4) * 0.58f;
                t.localPosition = Vector3.Lerp(centre, seat, go);
                t.localScale = Vector3.one * LrScale(r.sp[2].atoms) * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01(go * 2f));
                t.localRotation = Quaternion.Euler(0f, now * 30f + i * 25f, 0f);
            }

            if (_lrChamber)
            {
                bool on = running && !_lrDone;
                // The glow pulses around 1.3 while reacting and rests at 0.7 otherwise.
                _lrChamber.localScale = Vector3.one * (on ? 1.3f + 0.25f * Mathf.Sin(now * 9f) : 0.7f);
            }

            // --- 3D labels: the molecules left in each tray ---
            int leftA = running ? Mathf.Min(_lrNa, Mathf.FloorToInt(cur + 0.45f) * LrA) : 0;
            int leftB = running ? Mathf.Min(_lrNb, Mathf.FloorToInt(cur + 0.45f) * LrB) : 0;
            SetLabel(_lrLabA, Formula(r.sp[0].f) + ": " + MoleContent.Bn(_lrNa - leftA), Hex("a5d8ff", 1f));
            SetLabel(_lrLabB, Formula(r.sp[1].f) + ": " + MoleContent.Bn(_lrNb - leftB), Hex("a5d8ff", 1f));
            // The product count rises at whole cur values, the moment each product batch finishes
            // flying to its tray.
            SetLabel(_lrLabP, Formula(r.sp[2].f) + ": " +
                MoleContent.Bn(running ? Mathf.Min(produced, Mathf.FloorToInt(cur) * LrProdPer) : 0),
                Hex("8ce99a", 1f));
        }

        /// <summary>
        /// State words in priority order: finished, running, ready to run, then waiting for a
        /// guess.
        /// </summary>
        private string LimitingBadge()
        {
            return LrCur.name + " · " + (_lrDone ? "শেষ" : _lrT >= 0f ? "চলছে" :
                _lrPick >= 0 ? "চালাতে প্রস্তুত" : "অনুমান করুন");
        }

        /// <summary>
        /// Hints walk the user through the steps in order: guess, then run, then, after a finish,
        /// try changing an amount if not yet done. After that AskGuide may take over for the quiz.
        /// </summary>
        private void LimitingGuide()
        {
            if (_lrPick < 0)
            {
                Hint("l_guess", null, new RectTransform[] { _lrGuess != null && _lrGuess.Count > 0
                    ? (RectTransform)_lrGuess[0].button.transform.parent : null });
                return;
            }
            if (_lrT < 0f)
            {
                Hint("l_go", new[] { _lrGo });
                return;
            }
            if (_lrDone && !_gDone.Contains("l_amt"))
            {
                Hint("l_amt", null, new RectTransform[] { RowOf(_lrStepA), RowOf(_lrStepB) });
                return;
            }
            if (_lrDone && !AskGuide(_lrAsk)) { Hint("none"); return; }
            Hint("none");
        }

        // --------------------------------------------------------------
        //  Volumetric flask — a real revolved hull (lathe, r(t) along y).
        // --------------------------------------------------------------
        private static float FlaskRadius(float y)
        {
            if (y < 0.50f)
            {
                float d = y - 0.25f;
                return Mathf.Sqrt(Mathf.Max(0f, 0.26f * 0.26f - d * d)) / 0.26f * 0.5f * 0.98f + 0.010f;
            }
            if (y < 0.56f)
            {
                float t = (y - 0.50f) / 0.06f;
                // 0.4999 keeps the call in the bulb branch, so the taper starts from the bulb's
                // edge radius.
                return Mathf.Lerp(FlaskRadius(0.4999f), 0.075f, t);
            }
            return 0.075f;
        }

        /// <summary>
        /// Closed lathe outline: it starts on the axis at the base, samples 41 heights up to top
        /// with the radius scaled by inset (never below 0.004), and returns to the axis at top.
        /// </summary>
        private static Vector2[] FlaskProfile(float top, float inset)
        {
            List<Vector2> outline = new List<Vector2>();
            outline.Add(new Vector2(0f, 0.012f));
            for (int s = 0; s <= 40; s++)
            {
                float y = Mathf.Lerp(0.012f, top, s / 40f);
                outline.Add(new Vector2(Mathf.Max(0.004f, FlaskRadius(y) * inset), y));
            }
            outline.Add(new Vector2(0f, top));
            return outline.ToArray();
        }

        private Mesh VolFlaskMesh
        {
            get
            {
                // The builder thickens the radius by 0.012 over 51 samples to y = 1, adds a flared
                // lip at 0.095, and starts the outline on the axis at the origin. It is revolved
                // with 56 segments and stored through Persist under "mesh_ch6_volflask".
                return Persist<Mesh>("mesh_ch6_volflask", delegate
                {
                    List<Vector2> o = new List<Vector2>();
                    for (int s = 0; s <= 50; s++)
                    {
                        float y = Mathf.Lerp(0.012f, 1.00f, s / 50f);
                        o.Add(new Vector2(FlaskRadius(y) + 0.012f, y));
                    }
                    o.Add(new Vector2(0.095f, 1.01f));
                    o.Insert(0, new Vector2(0f, 0f));
                    return Lathe("Ch6VolFlask", o.ToArray(), 56);
                });
            }
        }
    }
}
