/*
 * Runs the shell part of the valency lab, which asks two questions in order. ShellAnswer checks
 * the outer-shell electron count and sets _shRev. ShellAnswer2 is accepted only after that, checks
 * the valency and picks a display mode in _shMode. UpdateShell reads _shRev, _shMode and the ghost
 * fields every frame to animate electrons, ghosts and rings. BuildShellControls and BuildShellInfo
 * build the element pills, answer pills and the table. GridRow builds each table row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    public partial class ValencyLab
    {
        // ============================================================
        // SHELLS PART
        // ============================================================
        private void ShellAnswer(int n)
        {
            // The "v1" mark is recorded even when the answer is already revealed. After that, the
            // early return lets only the first answer for the current element count.
            _gDone.Add("v1");
            if (_shRev) return;
            List<int> sh = ShellsOf(_z);
            // The answer is the count in the last shell, so if ShellsOf returns [2, 8, 7] the
            // expected answer is 7.
            int truth = sh[sh.Count - 1];
            _shAns = n;
            _shRev = true;
            bool right = n == truth;
            string list = "";
            // Builds text like "K 2, L 8, M 7" with shell letters taken by index from "KLMN". This
            // indexing allows at most four shells.
            for (int i = 0; i < sh.Count; i++)
                list += (i > 0 ? ", " : "") + "KLMN"[i] + " " + ValencyContent.Bn(sh[i]);
            // Note level 1 marks a correct answer and 2 a wrong one. The message always shows the
            // full configuration and the correct count.
            Note(_v1Msg, (right ? "<b>ঠিক!</b> " : "<b>হয়নি, উত্তর " + ValencyContent.Bn(truth) + "।</b> ")
                + ValencyContent.Name[_z] + "-এর ইলেকট্রন বিন্যাস " + list + "। সর্বশেষ কক্ষপথ "
                + "KLMN"[sh.Count - 1] + "-এ " + ValencyContent.Bn(truth) + "টি ইলেকট্রন, তাই যোজ্যতা ইলেকট্রন "
                + ValencyContent.Bn(truth) + "। জ্বলজ্বলে গোলাপি ইলেকট্রনগুলো দেখুন।", right ? 1 : 2);
            // Only correct answers add the element to _shSolved and fire the pink burst.
            if (right) { _shSolved.Add(_z); Burst(Vector3.zero, CPink, 30, 2.5f, 0.3f, 0.8f); }
            ShellUI();
        }

        // -- যোজনীর প্রশ্ন: উত্তরের পর কারণ ও 3D-তে দেওয়া/নেওয়া/শেয়ার দেখানো --
        private void ShellAnswer2(int n)
        {
            // Valency is accepted only after question 1 is revealed, and only once. Before that, a
            // press records "v2" and does nothing else.
            _gDone.Add("v2");
            if (!_shRev || _shRev2) return;
            List<int> sh = ShellsOf(_z);
            int last = sh[sh.Count - 1];
            int truth = ValOf(_z);
            _shAns2 = n;
            _shRev2 = true;
            bool right = n == truth;
            string point;
            // The branch order matters: noble gases first, then 1–3 outer electrons (given away,
            // mode 1), then 4 (shared, also mode 1), then 5 or more (taken, mode 2).
            if (Noble(_z))
            {
                point = ValencyContent.Name[_z] + "-এর বাইরের কক্ষপথ "
                        + (_z == 2 ? "(K-তে ২টি)" : "(৮টি)") + " আগে থেকেই পূর্ণ। দেওয়া-নেওয়ার কিছু নেই, তাই "
                        + "যোজনী ০। এজন্যই নিষ্ক্রিয় গ্যাস।";
                _shMode = 0;
            }
            else if (last <= 3)
            {
                point = "বাইরের " + ValencyContent.Bn(last) + "টি ইলেকট্রন দিয়ে দেওয়া সহজ, তাহলে ভেতরের "
                        + "পূর্ণ কক্ষপথটি বাইরে চলে আসে। যতগুলো দেয়, যোজনী ততো: " + ValencyContent.Bn(last)
                        + "। 3D-তে দেখুন, গোলাপি ইলেকট্রনগুলো বাইরে যেতে চাইছে।";
                _shMode = 1;
            }
            else if (last == 4)
            {
                point = "৪টি দেওয়াও কঠিন, ৪টি নেওয়াও কঠিন। তাই ৪টিই অন্যের সাথে শেয়ার করে, "
                        + "যোজনী ৪।";
                _shMode = 1;
            }
            else
            {
                // For the taking case the text shows the subtraction, so last 6 gives 8 − 6 = 2.
                point = "৮ পূর্ণ করতে আরও " + ValencyContent.Bn(8 - last) + "টি ইলেকট্রন দরকার (৮ − "
                        + ValencyContent.Bn(last) + " = " + ValencyContent.Bn(8 - last) + ")। যতগুলো নেয়, যোজনী "
                        + "ততো: " + ValencyContent.Bn(8 - last) + "। 3D-তে সবুজ খালি জায়গাগুলো দেখুন।";
                _shMode = 2;
            }
            // Hydrogen only replaces the text. _shMode stays as the earlier branch set it.
            if (_z == 1)
                point = "H-এর মাত্র ১টি ইলেকট্রন, আর একটি পেলেই K কক্ষপথ (২টি) পূর্ণ। সে ১টি দেয় "
                        + "বা ১টি শেয়ার করে, তাই যোজনী ১।";
            // Z 15 and 16 append a note about other possible valencies to whichever text was
            // chosen.
            if (_z == 15 || _z == 16)
                point += " তবে " + ValencyContent.Sym[_z] + "-এর যোজনী " + (_z == 15 ? "৫" : "৪ ও ৬")
                         + "-ও হতে পারে। এটাই পরের অংশের পরিবর্তনশীল যোজনী।";

            Note(_v2Msg, (right ? "<b>ঠিক!</b> " : "<b>হয়নি, উত্তর " + ValencyContent.Bn(truth) + "।</b> ") + point,
                right ? 1 : 2);

            // নেওয়ার ক্ষেত্রে বাইরের কক্ষপথের খালি জায়গাগুলো সবুজ ghost হিসেবে দেখানো হয়।
            _ghostFrom = 8;
            // _ghostFrom is reset to 8 so that no ghost slot is drawn unless the taking branch
            // lowers it.
            string tag;
            if (_shMode == 2)
            {
                // The ghosts sit on the outermost shell, and the slots from index last upward are
                // shown. With last 7, only ghost 7 is active and the tag says one will be taken.
                _ghostShell = sh.Count - 1;
                _ghostFrom = last;
                for (int k = 0; k < _shGhosts.Count; k++)
                    _shGhosts[k].gameObject.SetActive(k >= last);
                tag = ValencyContent.Bn(8 - last) + "টি নেবে · যোজনী " + ValencyContent.Bn(truth);
            }
            else
                tag = Noble(_z) ? "পূর্ণ · যোজনী ০"
                          : ValencyContent.Bn(last) + "টি " + (last == 4 ? "শেয়ার করবে" : "দেবে") + " · যোজনী " + ValencyContent.Bn(truth);
            // The tag is set whether the answer was right or wrong. Only a right answer adds the
            // burst and the celebration.
            SetLabel(_shTag, tag, CLeaf);
            if (right)
            {
                Burst(Vector3.zero, CLeaf, 26, 2.4f, 0.3f, 0.8f);
                Celebrate(Vector3.zero);
            }
            ShellUI();
        }

        /// <summary>
        /// Animates the shell view each frame from the state set by the two answer methods.
        /// </summary>
        private void UpdateShell(float dt, float raw)
        {
            float t = Time.time;
            // Spins the atom about the world Y axis. The radian rate is converted to degrees
            // because Rotate takes degrees.
            if (_shAtom) _shAtom.Rotate(0, dt * spinSpeed * 0.6f * Mathf.Rad2Deg, 0, Space.World);
            // The nucleus pulses between 0.86 and 0.94 scale.
            if (_shNuc) _shNuc.transform.localScale = Vector3.one * (0.9f + 0.04f * Mathf.Sin(t * 3f));

            foreach (ShellE e in _shEls)
            {
                if (!e.b.root.gameObject.activeSelf) continue;
                // নেওয়ার মোডে বাইরের কক্ষপথকে ৮টি ঘরে ভাগ করা হয়, যাতে খালি ঘরগুলোর সাথে মিলে যায়।
                float sp = 0.9f / (e.k + 1);
                // In taking mode the outer shell is split into 8 slots instead of its electron
                // count. Seven electrons then fill slots 0–6 and leave slot 7 for the ghost, whose
                // angle formula matches this one.
                int cap = _shMode == 2 && e.outer ? 8 : e.n;
                // Adding k as a radian offset staggers the starting angles of the shells.
                float a = t * sp + Mathf.PI * 2f * e.i / cap + e.k;
                float y = ShellR[e.k];
                // শেয়ারিংয়ের সময় বাইরের ইলেকট্রনগুলো বাইরের দিকে সরে আসে।
                if (_shMode == 1 && e.outer) y += 0.9f * (0.5f - 0.5f * Mathf.Cos(t * 2.2f));
                // While sharing, the outer radius swings from ShellR[k] to ShellR[k] + 0.9.
                e.b.root.localPosition = new Vector3(y * Mathf.Cos(a), 0f, y * Mathf.Sin(a));
                // After question 1 is revealed, outer electrons are enlarged and pulse pink at
                // brightness 1.0–1.6. Inner ones dim from 0.9 to 0.4.
                bool hot = _shRev && e.outer;
                e.b.root.localScale = Vector3.one * (hot ? 1.25f : 1f);
                ColorBall(e.b, hot ? CPink : Hex("4dabf7", 1f), hot ? 1.3f + 0.3f * Mathf.Sin(t * 5f) : _shRev ? 0.4f : 0.9f);
            }
            // দেখার সময়ের খালি শেল (নেওয়া মোডে ঘরগুলো এখনো খালি)
            if (_shMode == 2)
            {
                // Ghosts are placed only from _ghostFrom up to 7. Each one's scale pulses between
                // 0.32 and 0.44, with a phase offset by its index.
                for (int i = _ghostFrom; i < 8; i++)
                {
                    Transform g = _shGhosts[i].transform;
                    float sp = 0.9f / (_ghostShell + 1);
                    float a = t * sp + Mathf.PI * 2f * i / 8f + _ghostShell;
                    float y = ShellR[_ghostShell];
                    g.localPosition = new Vector3(y * Mathf.Cos(a), 0f, y * Mathf.Sin(a));
                    g.localScale = Vector3.one * (0.38f + 0.06f * Mathf.Sin(t * 5f + i));
                }
            }
            List<int> sh = ShellsOf(_z);
            // Only active rings are tinted. After reveal, the ring at the last shell index turns
            // pink and the others fade to alpha 0.22.
            for (int k = 0; k < 4; k++)
                if (_shRings[k] && _shRings[k].gameObject.activeSelf)
                {
                    bool hot = _shRev && k == sh.Count - 1;
                    TintColor(_shRings[k], hot ? Fade(CPink, 0.95f) : Hex("9fb3ff", _shRev ? 0.22f : 0.5f));
                    if (_shRingGlows[k]) TintColor(_shRingGlows[k], hot ? Fade(CPink, 0.3f * glowStrength) : Hex("9fb3ff", 0.12f * glowStrength));
                }
        }

        // ============================================================
        // SHELLS UI
        // ============================================================
        private string ShellBadge()
        {
            return "মৌল · " + ValencyContent.Name[_z] + " (" + ValencyContent.Sym[_z] + ")";
        }

        private void BuildShellControls(Transform content)
        {
            RectTransform col = VBox(content, 10f, "Valence Panel");
            Section(col, "মৌল বাছুন (১ থেকে ২০)");
            // Pill index i loads atomic number i + 1, so the first pill is Z 1.
            _zPills = PillFlow(col, "Element Buttons", 20, 1, 17f, i => { _gDone.Add("z"); LoadZ(i + 1); });
            for (int i = 0; i < 20; i++) SetPillText(_zPills[i], ValencyContent.Sym[i + 1]);

            // প্রশ্ন ১: সর্বশেষ কক্ষপথে কয়টি ইলেকট্রন।
            RectTransform ask = Card(col, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _v1Q = InfoText(ask, "", 16f, CInk, "Question");
            // The eight count pills answer 1 to 8. The five valency pills pass their index
            // straight to ShellAnswer2, so they answer 0 to 4.
            _v1Pills = PillFlow(ask, "Count Buttons", 8, 0, 18f, i => ShellAnswer(i + 1));
            for (int i = 0; i < 8; i++) SetPillText(_v1Pills[i], ValencyContent.Bn(i + 1));
            NoteCard(col, out _v1Msg);

            // প্রশ্ন ২: যোজনী কত।
            _v2Card = Card(col, "Valency Ask", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _v2Q = InfoText(_v2Card, "", 16f, CInk, "Question");
            _v2Pills = PillFlow(_v2Card, "Valency Buttons", 5, 0, 18f, ShellAnswer2);
            for (int i = 0; i < 5; i++) SetPillText(_v2Pills[i], ValencyContent.Bn(i));
            NoteCard(col, out _v2Msg);

            Pause(col);
            // Slot 0 of _ctrlRoots and _panes holds this part's control column and info pane.
            _ctrlRoots[0] = col.gameObject;
        }

        private void BuildShellInfo(Transform content)
        {
            RectTransform col = VBox(content, 12f, "Valence Info");
            InfoHeader(col, "যোজ্যতা ইলেকট্রন", ValencyContent.PartTags[0], "সবচেয়ে বাইরের কক্ষপথের ইলেকট্রন");
            RectTransform intro = InfoBlock(col, "Intro");
            InfoText(intro, "কোনো মৌলের ইলেকট্রন বিন্যাসে <b>সর্বশেষ কক্ষপথে</b> যতগুলো ইলেকট্রন থাকে, সেই সংখ্যাকে "
                     + "<b>যোজ্যতা ইলেকট্রন</b> সংখ্যা বলে।", 18f, CInk, "Body");

            RectTransform tb = Block(col, "Table 5.01", "টেবিল ৫.০১ · মৌলের যোজ্যতা ইলেকট্রন");
            // The header row has no click action. Both of its out values are discarded.
            GridRow(tb, new[] { "মৌল", "K", "L", "M", "N", "যোজ্যতা" }, true, null, out _, out _);
            foreach (int z in ValencyContent.TableRows)
            {
                List<int> sh = ShellsOf(z);
                var cells = new string[6];
                cells[0] = ValencyContent.Sym[z] + "(" + ValencyContent.Bn(z) + ")";
                // Shells beyond the element's last one are left as empty cells. The valency column
                // starts as "?".
                for (int i = 0; i < 4; i++) cells[i + 1] = i < sh.Count ? ValencyContent.Bn(sh[i]) : "";
                cells[5] = "?";
                // zz gives each row's click its own copy of the atomic number, so that row loads
                // that element.
                int zz = z;
                GridRow(tb, cells, false, () => LoadZ(zz), out var tl, out var bg);
                // The valency cell and row background are stored in TableRows order, so a row's
                // index in these lists matches its table position.
                _shCells.Add(tl[5]);
                _shRows.Add(bg);
            }
            InfoText(tb, "F, P, Cl আর Ca-এর ঘরে \"?\" আছে। 3D-তে গুনে ঠিক উত্তর দিলে ঘর পূরণ হবে।", 14f, CMuted, "Note");
            ExampleCards(col, ValencyContent.ValExamples);
            _panes[0] = col.gameObject;
        }

        /// <summary>একটি table row। প্রথম কলাম একটু চওড়া, বাকিগুলো সমান ভাগ।</summary>
        private void GridRow(Transform parent, string[] cells, bool header, UnityAction click, out List<TextMeshProUGUI> list, out Image bg)
        {
            // Setup guarded by fresh is done only when the row is newly made. Reused rows keep
            // their look, but their click listener is cleared and rebound every call so listeners
            // never pile up.
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            bool fresh = _fresh;
            bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.55555556f;
                // Header rows are transparent and data rows get a faint white tint. Only clickable
                // rows catch raycasts.
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = click != null;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6);
                h.spacing = 4f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
            }
            if (click != null)
            {
                Button b = Get<Button>(row.gameObject);
                if (fresh)
                {
                    b.targetGraphic = bg;
                    b.navigation = new Navigation { mode = Navigation.Mode.None };
                    ColorBlock c = b.colors;
                    c.highlightedColor = new Color(1.3f, 1.3f, 1.4f);
                    c.colorMultiplier = 1.5f;
                    b.colors = c;
                }
                b.onClick.RemoveAllListeners();
                b.onClick.AddListener(click);
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Headers use size 13 muted bold text. The first column uses 15 white bold and the
                // rest use 14 normal.
                TextMeshProUGUI t = Txt(row, cells[i], header ? 13 : i == 0 ? 15 : 14,
                    header ? CMuted : i == 0 ? Color.white : CStageInk,
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (_fresh)
                {
                    t.lineSpacing = 0f;
                    // The first column gets flex weight 1.6 against 1 for the others, which makes
                    // it about 60% wider.
                    Flex(t.gameObject, i == 0 ? 1.6f : 1f);
                }
                list.Add(t);
            }
        }
    }
}
