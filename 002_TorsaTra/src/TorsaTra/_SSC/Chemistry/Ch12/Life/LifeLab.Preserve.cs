/*
 * Builds 3D ball models of small molecules from lists of element symbols, and the scenes, control
 * panels, info panes, per-frame animation and hints for two lab parts: food preservation and soap
 * making. In the Preserve part, the build methods store every scene object and widget in `_fp`
 * fields. The mode, day slider, bottle and yes/no buttons change `_fpMode`, `_fpDay`, `_fpSel` and
 * `_fpState`. `PreserveUI` then redraws labels and buttons from that state, while `UpdatePreserve`
 * animates mold, mango colour, verdict rings and the lifted bottle each frame. The clear methods
 * must run before each rebuild, because the build methods append to the shared lists. The Soap
 * part follows the same build, controls, info and reset pattern.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using static TorsaTra._SSC.Chemistry.Ch12.Life.LifeContent;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        // ==================================================================== 3D builders
        static Vector3[] MolLayout(IList<string> atoms)
        {
            int n = atoms.Count;
            Vector3[] p = new Vector3[n];
            // With no atoms or a single atom, the zero-filled array is returned as is, so a lone
            // atom sits at the origin.
            if (n <= 1) return p;
            // For three or more atoms, atom 0 stays at the origin as the centre, and each other
            // atom sits at r0 plus 0.45 of its own radius from it.
            float r0 = ElRad(atoms[0]) * 0.55f;
            // Two atoms are centred as a pair on the x axis, 0.42 of their summed radii apart;
            // radii 1 and 1 give d = 0.84 and positions at x = -0.42 and x = 0.42.
            if (n == 2) { float d = (ElRad(atoms[0]) + ElRad(atoms[1])) * 0.42f; p[0] = new Vector3(-d * 0.5f, 0, 0); p[1] = new Vector3(d * 0.5f, 0, 0); return p; }
            for (int i = 1; i < n; i++)
            {
                float d = r0 + ElRad(atoms[i]) * 0.45f;
                Vector3 dir;
                // With three atoms, a central "C" gives a straight line along x. Any other centre
                // gets a bent shape: the directions (sin ±52°, -cos ±52°) point down-left and
                // down-right, 104° apart.
                if (n == 3) { bool c = atoms[0] == "C", l = i == 1; float off = (l ? -(c ? 90 : 52) : (c ? 90 : 52)) * Mathf.Deg2Rad; dir = c ? new Vector3(l ? -1 : 1, 0, 0) : new Vector3(Mathf.Sin(off), -Mathf.Cos(off), 0); }
                else if (n == 4) dir = PYR[(i - 1) % 3];
                else dir = T4[(i - 1) % 4];
                // The final offset is the table direction scaled by d, so bond length grows with
                // both the centre's size and the outer atom's size.
                p[i] = dir * d;
            }
            return p;
        }

        /// <summary>
        /// Each orb is named "symbol index" (for example "O 2"). MolGlow depends on that format,
        /// recovering the element from the text before the first space. The base emission of 0.12
        /// times the colour matches MolGlow with k = 0.
        /// </summary>
        Transform Molecule(Transform parent, string objName, IList<string> atoms, float scale, Vector3 pos)
        {
            Transform m = Node(objName, parent).transform;
            m.localPosition = pos;
            m.localScale = Vector3.one * scale;
            Vector3[] p = MolLayout(atoms);
            for (int i = 0; i < atoms.Count; i++)
            {
                Color c = ElColor(atoms[i]);
                Orb(m, atoms[i] + " " + (i + 1), p[i], ElRad(atoms[i]) * 0.5f, c, c * 0.12f);
            }
            return m;
        }

        /// <summary>
        /// Bounding radius of the layout: the farthest atom centre plus the same half-radius used
        /// for the orbs in Molecule. Two atoms of radius 1 give 0.42 + 0.5 = 0.92.
        /// </summary>
        static float MolSize(IList<string> atoms)
        {
            Vector3[] p = MolLayout(atoms);
            float r = 0f;
            for (int i = 0; i < atoms.Count; i++) r = Mathf.Max(r, p[i].magnitude + ElRad(atoms[i]) * 0.5f);
            return r;
        }

        /// <summary>
        /// Taking the field by ref lets one call destroy the object and null the caller's field
        /// together; an already-destroyed or null Transform is skipped by Unity's bool check.
        /// </summary>
        static void Wipe(ref Transform t) { if (t) Zap(t.gameObject); t = null; }

        /// <summary>
        /// The glow adds k to the base emission factor of 0.12, so k = 0 restores the look Molecule
        /// built. Inactive children are included, so hidden atoms are re-tinted too.
        /// </summary>
        void MolGlow(Transform mol, float k)
        {
            if (!mol) return;
            foreach (MeshRenderer r in mol.GetComponentsInChildren<MeshRenderer>(true))
            {
                Color c = ElColor(r.gameObject.name.Split(' ')[0]);
                Tint(r, c, c * (0.12f + k));
            }
        }

        /// <summary>
        /// Lays items out on a grid centred on `centre`, and centres the last, shorter row by its
        /// own item count. With count 5, cols 3 and i = 4: rows = 2, col = 1, row = 1, inRow = 2,
        /// so x = 0.5·gap and y = -0.5·gap.
        /// </summary>
        static Vector3 Slot(int i, int count, int cols, float gap, Vector3 centre)
        {
            // Caps the column count at the item count, so three items asked for in five columns
            // still fill one centred row.
            cols = Mathf.Max(1, Mathf.Min(cols, count));
            int rows = Mathf.CeilToInt(count / (float)cols);
            int col = i % cols, row = i / cols;
            int inRow = row == rows - 1 ? count - row * cols : cols;
            float x = (col - (inRow - 1) * 0.5f) * gap;
            float y = ((rows - 1) * 0.5f - row) * gap;
            return centre + new Vector3(x, y, 0);
        }

        // ==================================================================== string helpers
        static string Formula(string f) => F(f);

        // ==================================================================== 1) Preserve

        // সাফ করুন এবং পুনরায় বেঁধে দিন
        void ClearPreserveRefs()
        {
            // Nulls every Preserve reference and empties the lists. BuildPreserveStage only
            // appends to `_fpMold`, `_fpMango`, `_fpBottles` and `_fpRings`, so a rebuild without
            // this would double them.
            _fpRoot = _fpJars = _fpShelf = null; _fpMold.Clear(); _fpMango.Clear(); _fpBottles.Clear(); _fpRings.Clear();
            _fpTitle = _fpDayL = null; _fpModes = _fpPick = _fpYesNo = null; _fpDays = null;
            _fpDayT = _fpCount = _fpMsg = null; _fpJarBox = _fpSortBox = _fpDecide = null; _fpAsk = null;
        }

        // তৈরি করুন
        void BuildPreserveStage()
        {
            _fpRoot = Node("Preserve Model", _view, true).transform;
            BenchTop(_fpRoot, new Vector3(0, -1.7f, 0), new Vector3(7.4f, 0.16f, 2.2f));

            // রান্নাঘরের কাউন্টারে সাজানো আচারের বয়াম।
            _fpJars = Node("Pickle Jars", _fpRoot).transform;
            // Jar 1 at x = -1.4 holds the vinegar pickle and jar 2 at x = 1.4 the one without.
            // Only jar 2's mangoes go into `_fpMango`, so only they darken as days pass.
            for (int j = 0; j < 2; j++)
            {
                float x = j == 0 ? -1.4f : 1.4f;
                Part3D(_fpJars, "Jar " + (j + 1), CylMesh, GlassMat, new Vector3(x, -0.6f, 0), new Vector3(1.6f, 2.0f, 1.6f), CGlassTint);
                Cyl(_fpJars, "Lid " + (j + 1), new Vector3(x, 1.45f - 1, 0), 0.82f, 0.12f, Hex("c92a2a"));
                Part3D(_fpJars, "Liquid " + (j + 1), CylMesh, LiquidMat, new Vector3(x, -0.95f, 0), new Vector3(1.45f, 1.25f, 1.45f),
                    j == 0 ? Hex("fff3bf", 0.45f) : Hex("ffd8a8", 0.35f));
                for (int k = 0; k < 7; k++)
                {
                    // Seven mango pieces stack in rows of three: k % 3 picks the column, k / 3 the
                    // layer and (2k % 3 - 1) the depth. For k = 4 this gives x offset 0, y = -1.03
                    // and z = 0.3.
                    Vector3 p = new Vector3(x + (k % 3 - 1) * 0.38f, -1.35f + k / 3 * 0.32f, (k * 2 % 3 - 1) * 0.3f);
                    MeshRenderer mango = Box(_fpJars, "Mango " + (j + 1) + "-" + (k + 1), p, new Vector3(0.32f, 0.2f, 0.25f), Hex("f59f00"));
                    // The random tilt means the pieces lie differently on each build.
                    mango.transform.localRotation = Quaternion.Euler(Random.Range(-30f, 30), Random.Range(0f, 90f), Random.Range(-30f, 30));
                    if (j == 1) _fpMango.Add(mango);
                }
                Tag3D(_fpJars, j == 0 ? "ভিনেগারসহ" : "ভিনেগার ছাড়া", new Vector3(x, -1.95f, -0.85f), CInk, 1.9f, "Jar Label " + (j + 1));
            }
            // Twenty-two mold orbs spiral over jar 2: orb m sits at angle m·2.39 rad and radius
            // 0.15 + 0.5·frac(m·0.37). For m = 1 that is 2.39 rad at a radius of 0.335, with sizes
            // cycling over three steps by m % 3.
            for (int m = 0; m < 22; m++)
            {
                float a = m * 2.39f, rr = 0.15f + 0.5f * (m * 0.37f % 1f);
                _fpMold.Add(Orb(_fpJars, "Mold " + (m + 1), new Vector3(1.4f + Mathf.Cos(a) * rr, -0.3f + m % 3 * 0.04f, Mathf.Sin(a) * rr * 0.8f),
                    0.07f + 0.04f * (m % 3), Hex("8ce99a"), Hex("2f9e44") * 0.2f).transform);
            }
            // Starts empty; PreserveUI writes the current day into it.
            _fpDayL = Tag3D(_fpJars, "", new Vector3(0, 1.2f, 0), Hex("ffe066"), 2.2f, "Day Label");

            // শেলফে ফরমালিন, ক্যালসিয়াম কার্বাইড ও ভিনেগারের বোতল
            _fpShelf = Node("Preservative Shelf", _fpRoot).transform;
            Box(_fpShelf, "Shelf Board", new Vector3(0, -1.55f, 0), new Vector3(6.8f, 0.1f, 1.0f), Hex("8d5a2b"));
            string[] fill = { "fff3bf", "e7f5ff", "f8f9fa", "e9fac8", "dee2e6", "ffe8cc" };
            // One bottle, label and ring per preservative, spaced 1.16 apart from -2.9. The `fill`
            // colours use the same index, so this expects no more than six preservatives.
            for (int i = 0; i < LifeContent.Preservatives.Length; i++)
            {
                float x = -2.9f + i * 1.16f;
                MeshRenderer bottle = Part3D(_fpShelf, "Bottle " + (i + 1), BottleMesh, GlassMat,
                    new Vector3(x, -1.5f, 0), new Vector3(0.7f, 1.3f, 0.7f), Hex(fill[i], 0.5f));
                _fpBottles.Add(bottle.transform);
                Tag3D(_fpShelf, LifeContent.Preservatives[i].name, new Vector3(x, -1.85f, -0.55f), CInk, 1.4f, "Bottle Label " + (i + 1));
                // The rings are index-aligned with `_fpBottles`, `Preservatives` and `_fpState`,
                // and UpdatePreserve relies on that alignment. Rotating 90° about x lays each ring
                // flat under its bottle.
                GameObject ring = Ring(_fpShelf, "Verdict " + (i + 1), 0.48f, 0.04f, Color.white);
                ring.transform.localPosition = new Vector3(x, -0.85f, -0.4f);
                ring.transform.localRotation = Quaternion.Euler(90, 0, 0);
                _fpRings.Add(ring.transform);
            }
            _fpTitle = Label(_fpRoot, "", CLabel, 3.4f, "Name Label", false);
            _fpTitle.transform.localPosition = new Vector3(0, 2.0f, 0);
            // `_result3D` is shared between parts, so each stage build repoints it at its own
            // root.
            _result3D = ResultLabel(_fpRoot, 1.65f, 9f);
        }

        // নিয়ন্ত্রণ
        void BuildPreserveControls(Transform content)
        {
            RectTransform col = VBox(content, 10, "Preserve Panel");
            // Choosing a mode also restarts the part, so the day and selected bottle reset but
            // bottle verdicts are kept.
            _fpModes = PillFlow(col, "Mode Buttons", 2, 1, 15, i => { Done("v_mode"); _fpMode = i; PreserveRestart(); });
            for (int i = 0; i < 2; i++) SetPillText(_fpModes[i], PModes[i]);

            _fpJarBox = VBox(col, 8, "Jar Box");
            // The slider spans days 0 to 30. Each change records the "v_day" step used by
            // PreserveGuide and redraws the UI.
            _fpDayT = SliderRow(_fpJarBox, "কত দিন রাখলেন", out _fpDays, 0, 30, Hex("8ce99a"), v => { Done("v_day"); _fpDay = v; PreserveUI(); });
            _fpSortBox = VBox(col, 8, "Sort Box");
            Section(_fpSortBox, "বোতল বেছে নিন");
            // Picking a bottle clears the previous verdict message before the redraw.
            _fpPick = PillFlow(_fpSortBox, "Bottle Buttons", LifeContent.Preservatives.Length, 1, 14, i => { Done("v_pick"); _fpSel = i; Note(_fpMsg, ""); PreserveUI(); });
            for (int i = 0; i < LifeContent.Preservatives.Length; i++) SetPillText(_fpPick[i], LifeContent.Preservatives[i].name);

            _fpDecide = Card(_fpSortBox, "Decide Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            InfoText(_fpDecide, "<b>এটি কি খাদ্যে ব্যবহার করা যাবে?</b>", 16, CInk, "Question");
            RectTransform yn = VBox(_fpDecide, 6, "Decide Buttons");
            _fpYesNo = new List<Pill>();
            string[] yes = { "অনুমোদিত", "অননুমোদিত (ক্ষতিকর)" };
            for (int i = 0; i < 2; i++)
            {
                // Copies the loop index so each closure keeps its own value; button 0 ("approved")
                // calls PreserveDecide(true).
                int k = i;
                Pill p = MakePill(yn, yes[i], 1, () => PreserveDecide(k == 0), 16);
                WidePill(p);
                _fpYesNo.Add(p);
            }
            RectTransform count = Card(_fpSortBox, "Progress", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 4);
            _fpCount = InfoText(count, "", 16, CInk, "Count");
            NoteCard(col, out _fpMsg);
            _fpAsk = MakeAsk(col, "Preserve Ask", VQuiz);
            Pause(col);
            // Registers the panel under the current Part key, alongside the pane stored by
            // BuildPreserveInfo.
            _ctrlRoots[Part] = col.gameObject;
        }

        // তথ্য-প্যানে
        void BuildPreserveInfo(Transform content)
        {
            RectTransform col = VBox(content, 12, "Preserve Info");
            InfoHeader(col, "খাদ্য সংরক্ষণ", PartTags[1], "ভিনেগার: আচারের পাহারাদার");
            RectTransform core = InfoBlock(col, "Intro");
            InfoText(core, "ইথানয়িক এসিডের ৪-১০% জলীয় দ্রবণ <b>ভিনেগার</b>। ২৫-৩৫°C-এ ইথানলে অ্যাসিটোব্যাকটর ব্যাকটেরিয়া ও অক্সিজেন দিলে ভিনেগার তৈরি হয়। যে রাসায়নিক খাদ্যে ব্যাকটেরিয়া জন্মাতে দেয় না অথচ শরীরের ক্ষতি করে না, তাকে <b>অনুমোদিত ফুড প্রিজারভেটিভ</b> বলে।", 18, CInk, "Body");
            RectTransform eq = Block(col, "Equation", "ভিনেগার প্রস্তুতি");
            InfoText(eq, "CH<sub>3</sub>CH<sub>2</sub>OH + O<sub>2</sub> → CH<sub>3</sub>COOH + H<sub>2</sub>O (অ্যাসিটোব্যাকটর)", 16, CStageInk, "Text");
            PointCards(col, LifeContent.VPoints);
            ExampleCards(col, LifeContent.VExamples);
            _panes[Part] = col.gameObject;
        }

        // পুনরায় সেট করুন
        void ResetPreserve()
        {
            // A full reset clears every bottle verdict and returns to jar mode; PreserveRestart
            // alone leaves verdicts in place.
            AskReset(_fpAsk);
            for (int i = 0; i < _fpState.Length; i++) _fpState[i] = 0;
            _fpMode = 0;
            PreserveRestart();
        }

        void PreserveRestart()
        {
            // Clearing `_fpRotShown` lets the mold message fire again once the day reaches 12.
            _fpDay = 0; _fpSel = 0; _fpRotShown = false;
            // SetValueWithoutNotify moves the slider back without triggering its callback, so the
            // "v_day" step is not marked done.
            if (_fpDays) _fpDays.SetValueWithoutNotify(0);
            Note(_fpMsg, "");
            PreserveUI();
        }

        void PreserveDecide(bool sayOk)
        {
            LifeContent.Preservative p = LifeContent.Preservatives[_fpSel];
            // A bottle answered correctly is locked. A wrong answer (state 2) can be retried.
            if (_fpState[_fpSel] == 1) return;
            Done("v_decide");
            // The answer is right when the button pressed matches the preservative's `ok` flag.
            bool right = sayOk == p.ok;
            _fpState[_fpSel] = right ? 1 : 2;
            Note(_fpMsg, (right ? "<b>ঠিক!</b> " : "<b>মেলেনি।</b> ") + p.name + ": " + p.why, right ? 1 : 2);
            int seen = 0;
            foreach (int s in _fpState) if (s == 1) seen++;
            // The celebration needs a correct answer that completes the set. Since correct bottles
            // then lock, it plays at most once until ResetPreserve clears `_fpState`.
            if (right && seen == _fpState.Length)
            {
                ShowFlash("সব বোতল বাছাই হলো!", "ফরমালিন ও কার্বাইড খাবারে নয়", 2.6f);
                Celebrate(Vector3.zero);
            }
            PreserveUI();
        }

        void PreserveUI()
        {
            if (_fpModes != null) for (int i = 0; i < 2; i++) SetPillOn(_fpModes[i], i == _fpMode);
            bool jars = _fpMode == 0;
            if (_fpJars) _fpJars.gameObject.SetActive(jars);
            if (_fpShelf) _fpShelf.gameObject.SetActive(!jars);
            if (_fpJarBox) _fpJarBox.gameObject.SetActive(jars);
            if (_fpSortBox) _fpSortBox.gameObject.SetActive(!jars);
            SetText(_fpDayT, Bn(Mathf.RoundToInt(_fpDay)) + " দিন");
            SetLabel(_fpDayL, Bn(Mathf.RoundToInt(_fpDay)) + " দিন পর", Hex("ffe066"));
            // The mold message and flash show once per restart, the first time jar mode reaches
            // day 12 or later.
            if (jars && _fpDay >= 12 && !_fpRotShown)
            {
                _fpRotShown = true;
                Note(_fpMsg, "<b>ভিনেগার ছাড়া আচারে ছত্রাক জন্মেছে!</b> ভিনেগারের ইথানয়িক এসিড যে H<sup>+</sup> দেয় তা ব্যাকটেরিয়া ধ্বংস করে, তাই বাম পাশের আচার ভালো আছে।", 1);
                ShowFlash("ভিনেগার = সংরক্ষক", "CH<sub>3</sub>COOH-এর H<sup>+</sup> জীবাণু মারে", 2.4f);
            }
            int n = 0;
            foreach (int s in _fpState) if (s == 1) n++;
            SetText(_fpCount, "বাছাই হয়েছে: <b>" + Bn(n) + " / " + Bn(_fpState.Length) + "</b>");
            if (_fpPick != null)
            {
                for (int i = 0; i < _fpPick.Count; i++)
                {
                    SetPillOn(_fpPick[i], i == _fpSel);
                    // Correctly sorted bottles other than the selected one turn green, while the
                    // selected pill keeps its highlighted state.
                    if (_fpState[i] == 1 && i != _fpSel) _fpPick[i].fill.color = CRight;
                }
            }
            if (_fpYesNo != null)
            {
                LifeContent.Preservative p = LifeContent.Preservatives[_fpSel];
                for (int i = 0; i < 2; i++)
                {
                    SetPillOn(_fpYesNo[i], false);
                    // `i == 0 == p.ok` groups as `(i == 0) == p.ok`, meaning button i is the
                    // correct answer. Once the selected bottle is solved, the other button is
                    // disabled and the correct one turns green; for a harmful bottle (ok false),
                    // button 1 stays green.
                    bool right = _fpState[_fpSel] == 1;
                    SetPillDisabled(_fpYesNo[i], right && !(i == 0 == p.ok));
                    if (right && i == 0 == p.ok) _fpYesNo[i].fill.color = CRight;
                }
            }
            SetLabel(_fpTitle, jars ? "আমের আচার: ভিনেগারসহ বনাম ছাড়া" : LifeContent.Preservatives[_fpSel].name, CLabel);
            ShowTip(jars ? "দিন বাড়িয়ে দেখুন কোন বয়ামের আচার নষ্ট হয়।" : "সবুজ বলয়: অনুমোদিত, লাল বলয়: অননুমোদিত।");
            UpdateBadge();
        }

        // রেন্ডার
        void UpdatePreserve(float dt, float raw)
        {
            float t = Time.time;
            // Decay is 0 up to day 4 and reaches 1 at day 24; day 14 gives 0.5.
            float damp = Mathf.Clamp01((_fpDay - 4) / 20f);
            for (int i = 0; i < _fpMold.Count; i++)
            {
                Transform m = _fpMold[i];
                if (!m) continue;
                // Mold orb i shows once decay passes i/22, so at day 14 orbs 0 to 10 (11 of 22)
                // are visible. In shelf mode they stay hidden with their inactive jar parent.
                bool on = damp > i / (float)_fpMold.Count;
                if (m.gameObject.activeSelf != on) m.gameObject.SetActive(on);
            }
            foreach (MeshRenderer mg in _fpMango)
                if (mg) Tint(mg, Color.Lerp(Hex("f59f00"), Hex("5c3d1e"), damp), Color.black);
            for (int i = 0; i < _fpRings.Count; i++)
            {
                Transform r = _fpRings[i];
                if (!r) continue;
                // A verdict ring appears only for correctly sorted bottles, coloured CGood for
                // approved preservatives and CBad for harmful ones.
                bool on = _fpState[i] == 1;
                r.gameObject.SetActive(on);
                if (on) TintColor(r.GetComponent<MeshRenderer>(), LifeContent.Preservatives[i].ok ? CGood : CBad);
                if (i < _fpBottles.Count && _fpBottles[i])
                {
                    // In shelf mode the selected bottle rises 0.2 and bobs. Every other bottle
                    // targets its resting height of -1.5.
                    float lift = i == _fpSel && _fpMode == 1 ? 0.2f + Wave(t, 2f, 0.04f) : 0f;
                    Vector3 q = _fpBottles[i].localPosition;
                    // Lerping by raw·6 closes part of the gap each frame, so bottles ease up and
                    // down rather than snapping; the lerp fraction is clamped at 1.
                    _fpBottles[i].localPosition = new Vector3(q.x, Mathf.Lerp(q.y, -1.5f + lift, raw * 6f), q.z);
                }
            }
        }

        string PreserveBadge() => _fpMode == 0 ? "আচার · " + Bn(Mathf.RoundToInt(_fpDay)) + " দিন" : LifeContent.Preservatives[_fpSel].name;

        /// <summary>
        /// Hints follow a fixed order. In jar mode: raise the day to 12, then switch to shelf mode,
        /// then the quiz. In shelf mode: decide the current bottle, then each unsolved bottle in
        /// index order, then the quiz.
        /// </summary>
        void PreserveGuide()
        {
            if (_fpMode == 0)
            {
                // After the slider's first use, the follow-up "v_day2*" hint replaces "v_day".
                if (_fpDay < 12) { Hint(_gDone.Contains("v_day") ? "v_day2*" : "v_day", null, _fpDays ? (RectTransform)_fpDays.transform : null); return; }
                if (!_gDone.Contains("v_mode")) { Hint("v_mode", new[] { _fpModes[1] }); return; }
                if (!AskGuide(_fpAsk)) Hint("none");
            }
            else
            {
                // The first decide hint changes to "v_decide2" once any decision has been made.
                if (_fpState[_fpSel] != 1) { Hint(_gDone.Contains("v_decide") ? "v_decide2" : "v_decide", null, _fpDecide); return; }
                for (int i = 0; i < _fpState.Length; i++)
                    if (_fpState[i] != 1) { Hint("v_next*", new[] { _fpPick[i] }); return; }
                if (!AskGuide(_fpAsk)) Hint("none");
            }
        }

        // ==================================================================== 2) Soap

        // সাফ করুন এবং পুনরায় বেঁধে দিন
        void ClearSoapRefs()
        {
            // Nulls every Soap reference and empties `_spCurds`, which BuildSoapStage appends to.
            _spRoot = _spMix = _spLayer = _spBowl = _spRod = _spCake = null;
            _spCurds.Clear(); _spMixR = _spLayerR = _spPh = null; _spBurner = null; _spSteam = null;
            _spTitle = null; _spNext = _spTest = null; _spRead = _spMsg = null; _spAsk = null;
        }

        // তৈরি করুন
        void BuildSoapStage()
        {
            _spRoot = Node("Soap Model", _view, true).transform;
            BenchTop(_spRoot, new Vector3(0, -1.7f, 0), new Vector3(7.4f, 0.16f, 2.2f));

            // ত্রিপদ, বার্নার ও বাটি।
            Transform burRoot = Node("Tripod", _spRoot).transform;
            burRoot.localPosition = new Vector3(-0.8f, -1.62f, 0);
            // The four legs go at the corners (±0.75, ±0.45), rising 1.1 to the gauze at y = 1.12.
            for (int j = 0; j < 4; j++)
                Box(burRoot, "Leg " + (j + 1), new Vector3(j < 2 ? -0.75f : 0.75f, 0.55f, j % 2 == 0 ? -0.45f : 0.45f), new Vector3(0.08f, 1.1f, 0.08f), Hex("495057"));
            Box(burRoot, "Gauze", new Vector3(0, 1.12f, 0), new Vector3(1.8f, 0.04f, 1.2f), Hex("adb5bd"));
            _spBurner = Burner(_spRoot, "Burner", new Vector3(-0.8f, -1.62f, 0));
            BeakerKit steam = Beaker(_spRoot, "Steam Bath", new Vector3(-0.8f, -0.48f, 0), 0.8f, 1.3f, 0.75f);
            Tint(steam.liquid, Hex("74c0fc", 0.5f), Color.black);
            _spBowl = Node("Porcelain Bowl", _spRoot).transform;
            _spBowl.localPosition = new Vector3(-0.8f, 0.85f, 0);
            Part3D(_spBowl, "Bowl", PanMesh, SolidMat, Vector3.zero, new Vector3(1.9f, 1.3f, 1.9f), Hex("f8f9fa"));
            // The mixture and top layer keep both their renderers and transforms, so later code
            // can recolour and move them separately.
            _spMixR = Part3D(_spBowl, "Mixture", CylMesh, SolidMat, new Vector3(0, 0.08f, 0), new Vector3(1.2f, 0.08f, 1.2f), Hex("ffe066"));
            _spMix = _spMixR.transform;
            _spLayerR = Part3D(_spBowl, "Top Layer", CylMesh, SolidMat, new Vector3(0, 0.16f, 0), new Vector3(1.15f, 0.04f, 1.15f), Hex("e7f5ff", 0.8f));
            _spLayer = _spLayerR.transform;
            // Fourteen soap curds spiral in the bowl by the same rule as the mold: angle i·2.39
            // rad and radius 0.15 + 0.4·frac(i·0.41).
            for (int i = 0; i < 14; i++)
            {
                float a = i * 2.39f, rr = 0.15f + 0.4f * (i * 0.41f % 1f);
                _spCurds.Add(Orb(_spBowl, "Soap Curd " + (i + 1), new Vector3(Mathf.Cos(a) * rr, 0.2f, Mathf.Sin(a) * rr), 0.08f, Hex("f8f9fa"), Hex("ffffff") * 0.1f).transform);
            }
            _spRod = Cyl(_spBowl, "Stirring Rod", new Vector3(0.2f, 0.45f, 0), 0.03f, 1.0f, Hex("e7f5ff", 0.7f)).transform;
            _spSteam = Bubbles(_spRoot, "Steam", 12, 0.09f, Hex("f8f9fa", 0.45f));

            // ছাঁকনি, গ্লিসারিনের বিকার ও সাবানের টুকরো।
            Transform fil = Node("Filter", _spRoot).transform;
            fil.localPosition = new Vector3(2.0f, -1.62f, 0);
            Beaker(fil, "Glycerin Beaker", Vector3.zero, 0.5f, 0.9f, 0.3f);
            Part3D(fil, "Funnel", FunnelMesh, GlassMat, new Vector3(0, 0.85f, 0), new Vector3(0.9f, 0.8f, 0.9f), CGlassTint);
            // The soap cake rests above the funnel mouth, over the glycerin beaker.
            _spCake = Box(fil, "Soap Cake", new Vector3(0, 1.5f, 0), new Vector3(0.55f, 0.2f, 0.35f), Hex("fff0f6")).transform;

            // pH কাগজ
            _spPh = Box(_spRoot, "pH Paper", new Vector3(3.2f, -1.2f, 0), new Vector3(0.14f, 0.9f, 0.02f), Hex("ffe066"));
            Tag3D(_spRoot, "pH কাগজ", new Vector3(3.2f, -1.85f, -0.3f), CMuted, 1.5f, "pH Label");
            _spTitle = Label(_spRoot, "", CLabel, 3.4f, "Name Label", false);
            _spTitle.transform.localPosition = new Vector3(0, 2.2f, 0);
            _result3D = ResultLabel(_spRoot, 1.85f, 9f);
        }

        // নিয়ন্ত্রণ
        void BuildSoapControls(Transform content)
        {
            RectTransform col = VBox(content, 10, "Soap Panel");
            RectTransform read = Card(col, "Step Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            _spRead = InfoText(read, "", 16, CInk, "Steps");
            // Steps advance only through SoapNext; SoapTest runs the pH check from its own button.
            _spNext = MakePill(col, "পরের ধাপ", 0, SoapNext, 17);
            _spTest = MakePill(col, "সাবানের pH পরীক্ষা করুন", 1, SoapTest, 15);
            NoteCard(col, out _spMsg);
            _spAsk = MakeAsk(col, "Soap Ask", MQuiz);
            Pause(col);
            _ctrlRoots[Part] = col.gameObject;
        }

        // তথ্য-প্যানে
        void BuildSoapInfo(Transform content)
        {
            RectTransform col = VBox(content, 12, "Soap Info");
            InfoHeader(col, "সাবানায়ন", PartTags[2], "তেল + ক্ষার = সাবান");
            RectTransform core = InfoBlock(col, "Intro");
            InfoText(core, "উচ্চতর ফ্যাটি এসিডের সোডিয়াম বা পটাশিয়াম লবণই <b>সাবান</b>, যেমন সোডিয়াম স্টিয়ারেট C<sub>17</sub>H<sub>35</sub>COONa। তেল বা চর্বির সাথে NaOH বা KOH-এর বিক্রিয়ায় সাবান ও গ্লিসারিন তৈরির প্রক্রিয়াকে <b>সাবানায়ন (Saponification)</b> বলে।", 18, CInk, "Body");
            RectTransform eq = Block(col, "Equation", "সাবানায়ন বিক্রিয়া");
            InfoText(eq, "তেল বা চর্বি + NaOH → সাবান (R-COONa) + গ্লিসারিন", 16, CStageInk, "Text");
            PointCards(col, LifeContent.MPoints);
            ExampleCards(col, LifeContent.MExamples);
            _panes[Part] = col.gameObject;
        }

        void ResetSoap()
        {
            AskReset(_spAsk);
            // Rewinds `_spStep` and `_spT` to 0 and sets `_spPhT` to -1, then redraws through
            // SoapUI after clearing the quiz and message.
            _spStep = 0; _spT = 0; _spPhT = -1;
            Note(_spMsg, "");
            SoapUI();
        }
    }
}
