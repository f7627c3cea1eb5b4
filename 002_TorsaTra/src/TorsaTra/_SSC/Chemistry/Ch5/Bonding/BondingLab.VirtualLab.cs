/*
 * Builds the lab's small UI helpers and runs a two-part virtual experiment. In the first part,
 * each of the six kinds in LS is dropped into water and watched until it dissolves or not, then
 * tested with a switch and bulb, and finally classified by the learner as ionic or covalent. In
 * the second part, salt or sugar crystals grow on a thread as a day slider advances. Shared `_lb*`
 * fields carry the state: `_lbI` picks the current Kind, `_lbR` keeps one LabRec per kind, and
 * `_lbDrop`, `_lbDis`, `_lbBulb` and `_lbSwT` track progress within one substance. Each action
 * changes that state and then calls WorkUI, which rebuilds button states and guidance from it,
 * while UpdateWork advances the timed steps each frame.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    // আয়নিক ও সমযোজী বন্ধনের পরীক্ষাগার
    // ====================================
    public partial class BondingLab : MonoBehaviour
    {
        /// <summary>
        /// Lays out nuclide notation: a vertical stack of mass and atomic numbers at 42% of the
        /// symbol size, followed by the symbol. The negative spacing of -0.12 × size pulls the two
        /// numbers together; for example, size 50 gives 21-pt numbers with -6 spacing.
        /// </summary>
        Notation MakeNotation(Transform parent, float size)
        {
            RectTransform box = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            RectTransform nums = VBox(box, -size * 0.12f, "Numbers");
            if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI s = Txt(box, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            // Zero line spacing and no wrapping keep the stacked numbers tight beside the symbol,
            // but they are applied only when `_fresh` is set.
            if (_fresh)
            {
                a.lineSpacing = z.lineSpacing = s.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = s.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Notation { a = a, z = z, sym = s };
        }

        /// <summary>
        /// A null notation is ignored, and each of its three texts is written only if that
        /// component exists.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            // The parameters arrive as (z, a) even though the mass number is written first here,
            // so callers must pass the atomic number before the mass number.
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>
        /// Builds a card with a small muted label above a bold value. The returned Fact exposes
        /// only the value text, so callers can update the value while the label stays fixed.
        /// </summary>
        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform r = UiRect("Fact", parent);
            bool f = _fresh;
            Image img = Get<Image>(r.gameObject);
            if (f) { img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 3.2f;
                img.color = new Color(1, 1, 1, 0.05f); img.raycastTarget = false;
                VLayout(r, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft; Flex(r.gameObject); }
            // The rim stroke is added whether or not `_fresh` is set, unlike the background
            // styling above it.
            StrokeChild(r, CRim, 10f);
            TextMeshProUGUI l = Txt(r, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            if (f || _upgrade) l.lineSpacing = 6f;
            l.text = P(label);
            TextMeshProUGUI v = Txt(r, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (f) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        /// <summary>
        /// Creates `count` pills in a wrapping flow with 7-unit gaps. Each pill starts with empty
        /// text, so callers fill in the labels later. A click reports the pill's index.
        /// </summary>
        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, System.Action<int> click)
        {
            RectTransform flow = Flow(parent, 7f, 7f, objName);
            var list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // The index is copied so each lambda captures its own value. Capturing the loop
                // variable directly would make every pill report `count`.
                int idx = i;
                list.Add(MakePill(flow, "", style, () => click(idx), size));
            }
            return list;
        }

        /// <summary>
        /// Produces bold, top-left text; the 4-unit line spacing is applied only when `_fresh` is
        /// set.
        /// </summary>
        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        /// <summary>
        /// Returns the card and hands back its inner text through `text`, so the caller can later
        /// write notes into it.
        /// </summary>
        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform c = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(c, "", 18f, CInk, "Note");
            return c;
        }

        /// <summary>
        /// Uses the invariant culture so the decimal separator is always '.', with at most four
        /// decimals and no trailing zeros. For example, 12.5 gives "12.5", 0.123456 gives "0.1235"
        /// and 3.0 gives "3".
        /// </summary>
        static string Pct(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        // ---------------- kinds ----------------
        static Kind[] LS => _ls ?? (_ls = new[] {
            new Kind { k = "salt", n = "খাদ্য লবণ", f = "NaCl", ionic = true, dis = true,
                cat = Hex("b197fc", 1), an = Hex("51cf66", 1) },
            new Kind { k = "camphor", n = "কর্পূর", f = "C10H16O", col = Hex("f8f9fa", 1), flt = true },
            new Kind { k = "naph", n = "ন্যাপথলিন", f = "C10H8", col = Hex("dee2e6", 1) },
            new Kind { k = "soda", n = "কাপড় কাচা সোডা", f = "Na2CO3", ionic = true, dis = true,
                cat = Hex("b197fc", 1), an = Hex("adb5bd", 1) },
            new Kind { k = "sugar", n = "চিনি", f = "C12H22O11", dis = true, col = Hex("fff3bf", 1) },
            new Kind { k = "cuso4", n = "তুঁতে", f = "CuSO4", ionic = true, dis = true,
                cat = Hex("4dabf7", 1), an = Hex("ffd43b", 1), tinted = true, tint = Hex("1c7ed6", 0.5f) }
        });

        // ---------------- derived ----------------
        void ClearWorkRefs()
        {
            // Drops every work-stage widget and beaker reference and empties the crystal and row
            // lists, so that null-checked code such as WorkUI's pill loop skips them instead of
            // using old objects.
            _lbBK = null;
            _lbCR.Clear();
            _lbPills = _lbCOpts = null;
            _lbCrysPill = _lbDropBtn = _lbSwBtn = _lbIon = _lbCov = _lbSaltBtn = _lbSugarBtn = _lbBack = null;
            _lbDaySlider = null;
            _lbRows.Clear();
        }

        /// <summary>
        /// Indexes LS with `_lbI`, which LoadWork clamps into range.
        /// </summary>
        Kind Cur => LS[_lbI];
        /// <summary>
        /// Lazily creates a LabRec for each kind key. Repeated calls return the same record, so
        /// results persist across substance switches until ResetWork clears `_lbR`.
        /// </summary>
        LabRec Rec(string k) { if (!_lbR.TryGetValue(k, out LabRec r)) _lbR[k] = r = new LabRec(); return r; }

        // =========================================================
        //  WORK STAGE
        // =========================================================
        void BuildWorkStage()
        {
            _lbRoot = Node("Lab Model", _view, true).transform;
            _lbBK = MakeBeaker(_lbRoot);
            // Lowers the beaker by 2.4 units within the lab root.
            _lbBK.g.localPosition = new Vector3(0f, -2.4f, 0f);

            // crystal overlay (hidden at work)
            _lbCrys = Node("Crystal Growth", _lbBK.g).transform;
            // The pencil cylinder is rotated 90° about Z so it lies across the beaker at height
            // 3.35. The thread rod is then given the points 3.35 and 0.7, so the thread crystals
            // placed in BuildCrystals at heights 0.85 to 2.15 fall along it.
            Solid(_lbCrys, "Pencil", CylMesh, Lit("pencil", Hex("fcc419", 1), 0.35f, 0f, Color.black), new Vector3(0f, 3.35f, 0f),
                new Vector3(0.12f, 4.2f, 0.12f), Quaternion.Euler(0f, 0f, 90f), false);
            MeshRenderer th = MeshObj(_lbCrys, "Thread", CylMesh, Lit("thread", Hex("f8f9fa", 1), 0.1f, 0f, Color.black),
                Vector3.one, false);
            Rod(th.transform, new Vector3(0f, 3.35f, 0f), new Vector3(0f, 0.7f, 0f), 0.024f);
            // Stays hidden until EnterCrys shows it.
            _lbCrys.gameObject.SetActive(false);

            _result3D = ResultLabel(_lbRoot, 3.2f, 9f);
        }

        /// <summary>
        /// Wipes every result and the crystal-question answer, refreshes the table so it shows "?"
        /// everywhere, then loads the first kind.
        /// </summary>
        void ResetWork()
        {
            _lbR.Clear();
            _lbCDone = false; _lbCPick = -1;
            WorkTable();
            LoadWork(0);
        }

        void LoadWork(int i)
        {
            // Leaves crystal mode first so the crystal overlay is hidden and the beaker level is
            // restored before the new substance loads.
            ExitCrys();
            // Out-of-range requests are clamped; for example, 9 becomes 5 with six kinds.
            _lbI = Mathf.Clamp(i, 0, LS.Length - 1);
            Kind k = Cur;
            BeakerLoad(_lbBK, k);
            _lbBK.el.gameObject.SetActive(true);
            // Resets the per-substance step flags. Here -1 means the dissolve or bulb result is
            // not yet known, and a `_lbSwT` of -1 means no switch timer is pending. Records in
            // `_lbR` are kept, so an answered kind still shows its answer.
            _lbDrop = false; _lbDis = -1; _lbBulb = -1; _lbWatch = 0f; _lbSwT = -1f;
            SetTitle(k.n + " (" + BondingContent.Sub(k.f) + ")", Color.white);
            ResultTo3D("", 0); HideResult();
            SetText(_lbQ, "<b>৩ · আপনার সিদ্ধান্ত:</b> আগে দুটি পরীক্ষা করুন।");
            ShowTip("<b>" + k.n + "</b> (" + BondingContent.Sub(k.f) + ") · ধাপ ১: পানিতে দিন");
            Note(_lbMsg, "ধাপ ১ দিয়ে শুরু করুন।", 0);
            WorkUI();
        }

        void WorkUI()
        {
            // The current kind's pill is highlighted only outside crystal mode.
            if (_lbPills != null)
                for (int i = 0; i < _lbPills.Count; i++)
                    SetPillOn(_lbPills[i], !_lbCrysMode && i == _lbI);
            SetPillOn(_lbCrysPill, _lbCrysMode);
            if (_lbAskCard) _lbAskCard.SetActive(!_lbCrysMode);
            if (_lbCAskCard) _lbCAskCard.SetActive(_lbCrysMode);
            if (_lbDayCard) _lbDayCard.SetActive(_lbCrysMode);

            if (_lbCrysMode)
            {
                ShowActions(_lbSaltBtn, _lbSugarBtn, _lbBack);
                SetPillText(_lbSaltBtn, _lbSalt ? "লবণ (এখন)" : "লবণ");
                SetPillText(_lbSugarBtn, _lbSalt ? "চিনি" : "চিনি (এখন)");
                MarkPills(_lbCOpts, _lbCDone, 1, _lbCPick);
                string[] gc = { "বাম প্যানেলের প্রশ্নের উত্তর দিন",
                                 "\"রোদে রাখা দিন\" স্লাইডার ডানে টানুন",
                                 "\"চিনি\" চাপুন, আকৃতি তুলনা করুন",
                                 "\"পরীক্ষায় ফিরুন\" চাপুন" };
                // Picks the crystal guidance step in order: question unanswered, then fewer than 7
                // days, then still showing salt, then return to the work stage.
                if (!_lbCDone) { Guide(gc, 0); PointPanel(_lbCAskCard ? (RectTransform)_lbCAskCard.transform : null); }
                else if (_lbDay < 7f) { Guide(gc, 1); PointPanel(_lbDayCard ? (RectTransform)_lbDayCard.transform : null); }
                else if (_lbSalt) { Guide(gc, 2); Point(_lbSugarBtn); }
                else { Guide(gc, 3); Point(_lbBack); }
                UpdateBadge();
                return;
            }

            ShowActions(_lbDropBtn, _lbSwBtn, _lbIon, _lbCov);
            SetPillDisabled(_lbDropBtn, _lbDrop);
            SetPillDisabled(_lbSwBtn, _lbDis < 0);
            SetPillText(_lbSwBtn, (_lbBK != null && _lbBK.on) ? "সুইচ অফ" : "২ · বিদ্যুৎ পরীক্ষা");
            LabRec r = Rec(Cur.k);
            // `dec` is true only when the bulb result is known and no answer has been given yet,
            // so the two decision buttons are clickable only in that window.
            bool dec = _lbBulb >= 0 && !r.ans;
            // After answering, both buttons look enabled but are not interactable, because `dec`
            // is false while `r.ans` is true.
            SetPillDisabled(_lbIon, !dec && !r.ans);
            SetPillDisabled(_lbCov, !dec && !r.ans);
            if (_lbIon?.button) _lbIon.button.interactable = dec;
            if (_lbCov?.button) _lbCov.button.interactable = dec;

            string[] gw = { "\"১ · পানিতে দিন\" চাপুন", "\"২ · বিদ্যুৎ পরীক্ষা\" চাপুন",
                            "আয়নিক না সমযোজী? নিচের একটি বাছুন", "বাম দিক থেকে পরের পদার্থ বাছুন" };
            if (!_lbDrop) { Guide(gw, 0); Point(_lbDropBtn); }
            else if (_lbDis < 0) { Guide(gw, 1); PointAll(); }
            else if (_lbBulb < 0) { Guide(gw, 1); if (_lbBK != null && _lbBK.on) PointAll(); else Point(_lbSwBtn); }
            else if (!r.ans) { Guide(gw, 2); Point(_lbIon, _lbCov); }
            else
            {
                int next = -1;
                // Searches cyclically for the next unanswered kind, starting after the current
                // one; for example, with `_lbI` 5, the first candidate is index 0. The loop stops
                // at the first hit or after checking all kinds.
                for (int s = 1; s <= LS.Length && next < 0; s++)
                {
                    int k = (_lbI + s) % LS.Length;
                    if (!_lbR.TryGetValue(LS[k].k, out LabRec rr) || !rr.ans) next = k;
                }
                if (next >= 0)
                {
                    Guide(gw, 3);
                    PointPanel(_lbPills != null ? (RectTransform)_lbPills[next].button.transform : null);
                }
                else
                {
                    // When every kind is answered, the last guide line is swapped for the prompt
                    // pointing to the crystal pill.
                    Guide(new[] { gw[0], gw[1], gw[2], "সব শেষ! এবার \"কেলাস গঠন পরীক্ষা\" চাপুন" }, 3);
                    PointPanel(_lbCrysPill != null && _lbCrysPill.button ? (RectTransform)_lbCrysPill.button.transform : null);
                }
            }
            if (r.ans)
            {
                // This comparison always selects the button the learner pressed. For an ionic kind
                // answered wrongly, `ok` is false and `ionic` is true, so the covalent pill is
                // chosen and coloured red.
                Pill pick = r.ok == Cur.ionic ? _lbIon : _lbCov;
                if (pick != null && pick.fill) pick.fill.color = r.ok ? Hex("2f9e44", 1f) : Hex("6b2027", 1f);
            }
            UpdateBadge();
        }

        void WorkDrop()
        {
            // Repeated drops and drops made in crystal mode are ignored.
            if (_lbCrysMode || _lbDrop) return;
            BeakerDrop(_lbBK);
            _lbDrop = true;
            // Restarts the watch timer that UpdateWork uses to declare a non-dissolving result
            // after 2.4 s.
            _lbWatch = 0f;
            ShowTip("পানিতে দেওয়া হলো, দেখুন কী হয়...");
            WorkUI();
        }

        void WorkSwitch()
        {
            // The switch works only once the dissolve result is known.
            if (_lbCrysMode || _lbDis < 0) return;
            _lbBK.on = !_lbBK.on;
            // Turning the switch on schedules the bulb result 1.3 s later through UpdateWork,
            // while turning it off cancels any pending result.
            _lbSwT = _lbBK.on ? 1.3f : -1f;
            WorkUI();
        }

        void WorkSwitchResult()
        {
            if (!_lbBK.on) return;
            Kind k = Cur;
            // The bulb lights if the beaker reports at least one ion. The result is stored in the
            // kind's record so the table keeps it.
            _lbBulb = BeakerIons(_lbBK) > 0 ? 1 : 0;
            Rec(k.k).bulb = _lbBulb;
            WorkTable();
            ShowTip(_lbBulb == 1 ? "<color=#FFD43B><b>বাল্ব জ্বলছে!</b></color>" : "বাল্ব জ্বলল না");
            SetText(_lbQ, "<b>৩ · আপনার সিদ্ধান্ত:</b> " + k.n + " আয়নিক না সমযোজী? নিচের বোতামে বলুন।");
            Note(_lbMsg, _lbBulb == 1 ? "বাল্ব জ্বলেছে: দ্রবণে চলমান আয়ন আছে। এবার সিদ্ধান্ত নিন।"
                                          : "বাল্ব জ্বলেনি: দ্রবণে আয়ন নেই। এবার সিদ্ধান্ত নিন।", 0);
            WorkUI();
        }

        void WorkDecide(bool ion)
        {
            Kind k = Cur;
            LabRec r = Rec(k.k);
            // Only one answer is allowed per kind, and only after the bulb result exists.
            if (r.ans || _lbBulb < 0) return;
            bool ok = ion == k.ionic;
            r.ans = true; r.ok = ok;
            WorkTable();
            string msg;
            // Sugar gets its own messages because it dissolves yet does not conduct.
            if (k.k == "sugar" && ion)
                msg = "<b>ফাঁদে পড়লেন!</b> চিনি দ্রবীভূত হয়, কিন্তু বাল্ব জ্বলেনি, তাই আয়ন নেই। চিনি <b>সমযোজী</b>। শুধু দ্রবীভূত হওয়া দেখে সিদ্ধান্ত নিলে ভুল হতে পারে!";
            else if (k.k == "sugar")
                msg = "<b>ঠিক!</b> চিনি গলে, কিন্তু বিদ্যুৎ চালায় না, তাই সমযোজী। শুধু \"গলে কিনা\" দেখলে ভুল হতো!";
            else msg = ok
                ? "<b>ঠিক!</b> " + k.n + (k.ionic ? " পানিতে গলে আর বিদ্যুৎ চালায়, তাই আয়নিক।"
                                               : " পানিতে গলে না, বিদ্যুৎও চালায় না, তাই সমযোজী।")
                : "<b>হয়নি।</b> " + k.n + (k.ionic ? " গলেছে আর বাল্ব জ্বলেছে, তাই আয়নিক।"
                                                    : " গলেনি, বাল্বও জ্বলেনি, তাই সমযোজী।");
            // Counts answered and correct records across all kinds. Once all six are answered, the
            // message appends the score, such as 5 of 6.
            int done = 0, got = 0;
            foreach (Kind x in LS)
                if (_lbR.TryGetValue(x.k, out LabRec rr) && rr.ans) { done++; if (rr.ok) got++; }
            msg += done == LS.Length ? " <b>সব ৬টি শেষ! (" + BondingContent.Bn(got) + "/৬ ঠিক)</b>" : " পরের পদার্থ বাছুন।";
            Note(_lbMsg, msg, ok ? 1 : 2);
            if (ok)
            {
                Burst(new Vector3(0f, 1f, 0f), CLeaf, 30, 2.4f, 0.24f, 0.8f);
                // The celebration fires only when the answer that completes the set is itself
                // correct.
                if (done == LS.Length) Celebrate(Vector3.zero);
            }
            WorkUI();
        }

        void WorkTable()
        {
            // Row i belongs to LS[i], and columns 1 to 3 hold dissolve, bulb and answer. The loop
            // is bounded by both counts, so a short row list is safe to iterate.
            for (int i = 0; i < _lbRows.Count && i < LS.Length; i++)
            {
                Kind k = LS[i];
                var row = _lbRows[i];
                _lbR.TryGetValue(k.k, out LabRec r);
                // A missing record or a value of -1 shows the "?" placeholder.
                SetText(row[1], r == null || r.dis < 0 ? Q("?") : (r.dis == 1 ? "হ্যাঁ" : "না"));
                SetText(row[2], r == null || r.bulb < 0 ? Q("?") : (r.bulb == 1 ? "<color=#FFD43B>জ্বলে</color>" : "জ্বলে না"));
                SetText(row[3], r == null || !r.ans ? Q("?") : "<color=" + (r.ok ? "#8CE99A" : "#FF8A80") + "><b>" + (k.ionic ? "আয়নিক" : "সমযোজী") + "</b></color>");
            }
        }

        // =========================================================
        //  CRYSTAL GROWTH
        // =========================================================
        void EnterCrys(bool salt)
        {
            _lbCrysMode = true;
            _lbSalt = salt;
            _lbEv.Clear();
            // LS[0] and LS[4] are salt and sugar only because of the array order in LS.
            BeakerLoad(_lbBK, salt ? LS[0] : LS[4], false, false, true);
            // Hides `el` and forces the switch off, so the bulb test cannot run in crystal mode.
            _lbBK.el.gameObject.SetActive(false);
            _lbBK.on = false;
            _lbCrys.gameObject.SetActive(true);
            BuildCrystals();
            // Sets the slider without triggering OnDay, then applies day 0 directly. Clearing
            // `_lbEv` above lets the day-2 and day-7 messages fire again on each entry.
            if (_lbDaySlider) _lbDaySlider.SetValueWithoutNotify(0f);
            SetDay(0f);
            SetTitle(salt ? "লবণের কেলাস গঠন" : "চিনির কেলাস গঠন", Hex("d0bfff", 1));
            ResultTo3D("", 0); HideResult();
            if (!_lbCDone) Note(_lbMsg, "দ্রবণে সুতা ঝোলানো আছে। আগে অনুমান করুন, তারপর দিন বাড়ান।", 0);
            else Note(_lbMsg, "বাম প্যানেলের \"দিন\" স্লাইডার ধীরে ধীরে টানুন।", 0);
            WorkUI();
        }

        void ExitCrys()
        {
            // Does nothing unless crystal mode is active.
            if (!_lbCrysMode) return;
            _lbCrysMode = false;
            _lbCrys.gameObject.SetActive(false);
            ClearCrystals();
            // Restores the full water level that SetDay lowered.
            BeakerLevel(_lbBK, 1f);
        }

        void ClearCrystals()
        {
            // Removes each crystal object that still exists before the list is emptied.
            foreach (Crystal c in _lbCR) if (c.m) Zap(c.m.gameObject);
            _lbCR.Clear();
        }

        void BuildCrystals()
        {
            ClearCrystals();
            // Each entry holds a position in xyz and a start day in w. The first four sit along
            // the thread and start later the lower they hang. The last four sit on the bottom at y
            // 0, and SetDay lifts them as they grow.
            Vector4[] pts =
            {
                new Vector4(0f, 2.15f, 0f, 0.6f), new Vector4(0f, 1.7f, 0f, 1.0f),
                new Vector4(0f, 1.25f, 0f, 1.5f), new Vector4(0f, 0.85f, 0f, 1.9f),
                new Vector4(0.7f, 0f, 0.3f, 1f), new Vector4(-0.6f, 0f, -0.4f, 1.4f),
                new Vector4(0.2f, 0f, -0.75f, 2.2f), new Vector4(-0.3f, 0f, 0.65f, 1.8f)
            };
            Material m = Glass("crystal", Hex("f8f9fa", 0.86f), 0.92f, Hex("8899aa", 1f) * 0.18f);
            for (int i = 0; i < pts.Length; i++)
            {
                Vector4 p = pts[i];
                // Salt uses box meshes and sugar uses cylinders, which SetDay stretches 1.9 times
                // taller. Every crystal starts at a scale of 0.001, so it is effectively invisible
                // at first.
                MeshRenderer f = MeshObj(_lbCrys, "Crystal", _lbSalt ? BoxMesh : CylMesh, m,
                    Vector3.one * 0.001f, false);
                f.transform.localPosition = new Vector3(p.x, p.y, p.z);
                f.transform.localRotation = Quaternion.Euler(Rnd(-14f, 14f), Rnd(0f, 170f), Rnd(-14f, 14f));
                _lbCR.Add(new Crystal
                {
                    m = f.transform, s0 = p.w, y = p.y, el = _lbSalt ? 1f : 1.9f,
                    max = (i < 4 ? 0.32f : 0.26f) * Rnd(0.85f, 1.15f)
                });
            }
        }

        /// <summary>
        /// The slider value is divided by ten, so a value of 35 gives day 3.5.
        /// </summary>
        void OnDay(float v) => SetDay(v / 10f);

        void SetDay(float day)
        {
            _lbDay = day;
            // The water level falls linearly to 18% at day 7; for example, day 3.5 gives 1 − 0.41
            // = 0.59.
            BeakerLevel(_lbBK, 1f - 0.82f * day / 7f);
            // The share of visible particles shrinks to 3% at day 7 and is clamped at 0 beyond
            // that. With 20 parts at day 7, round(20 × 0.03) = 1 part stays visible.
            float logical = Mathf.Max(0f, 1f - 0.97f * day / 7f);
            int n = _lbBK.parts.Count;
            for (int i = 0; i < n; i++)
                _lbBK.parts[i].m.gameObject.SetActive(i < Mathf.RoundToInt(n * logical));
            foreach (var c in _lbCR)
            {
                // Growth runs from each crystal's start day to day 7, and the square root makes
                // early growth fastest. For example, with s0 = 1 at day 4, t is 0.5 and the size
                // is about 0.707 × max.
                float t = Mathf.Clamp01((day - c.s0) / (7f - c.s0));
                float s = Mathf.Max(0.001f, c.max * Mathf.Sqrt(t));
                c.m.localScale = new Vector3(s, s * c.el, s);
                // Bottom crystals are re-centred at half their height so their base stays 0.05
                // above the floor as they grow.
                if (c.y == 0f) c.m.localPosition = new Vector3(c.m.localPosition.x, 0.05f + s * c.el / 2f, c.m.localPosition.z);
            }
            int wd = Mathf.FloorToInt(day);
            SetText(_lbDv, BondingContent.Bn(wd) + " দিন");
            ShowTip(BondingContent.Bn(wd) + " দিন · পানি " + BondingContent.Bn(Mathf.RoundToInt((1f - 0.82f * day / 7f) * 100f))
                    + "% · " + (day < 1f ? "স্বচ্ছ দ্রবণ" : day < 7f ? "দানা বড় হচ্ছে" : "<color=#8CE99A><b>কেলাস তৈরি!</b></color>"));
            // A HashSet Add returns true only the first time, so each milestone message appears
            // once per visit.
            if (day >= 2f && _lbEv.Add("d2"))
                Note(_lbMsg, "পানি কমছে, দ্রবণে আর জায়গা নেই। কণাগুলো সুতায় জমে দানা বাঁধছে!", 0);
            if (day >= 7f && _lbEv.Add("d7"))
            {
                // Refreshes the guidance, because reaching day 7 moves the hint to the next step.
                WorkUI();
                Note(_lbMsg, _lbSalt ? "<b>লবণের কেলাস ঘনক আকৃতির!</b> আয়নগুলো সুশৃঙ্খলভাবে সাজানো বলে এমন সুন্দর আকৃতি। প্রায় সব আয়নিক যৌগ কেলাস গঠন করে। এবার চিনি দিয়েও করে দেখুন।"
                                                : "<b>চিনিও কেলাস গঠন করল,</b> তবে আকৃতি আলাদা, লম্বাটে দানা। চিনি সমযোজী, কিছু সমযোজী যৌগ এভাবে কেলাস গঠন করে, তবে বেশির ভাগ সমযোজী যৌগ করে না।",
                          1);
                Burst(new Vector3(0f, -0.4f, 0f), Hex("e7f5ff", 1), 30, 2f, 0.24f, 0.8f);
                Celebrate(Vector3.zero);
            }
        }

        void CrysAnswer(int i)
        {
            // The first answer locks the question, and option 1 is treated as the correct guess.
            if (_lbCDone) return;
            _lbCDone = true; _lbCPick = i;
            Note(_lbMsg, (i == 1 ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + "এবার \"দিন\" স্লাইডার ধীরে ধীরে টানুন।", i == 1 ? 1 : 0);
            WorkUI();
        }

        // =========================================================
        //  UPDATE
        // =========================================================
        void UpdateWork(float dt)
        {
            if (_lbBK == null) return;
            // The beaker keeps animating even in crystal mode, but the step timers below run only
            // in work mode and stop when `dt` is zero or negative.
            BeakerUpdate(_lbBK, dt, Time.time);
            if (_lbCrysMode || dt <= 0f) return;

            if (_lbSwT > 0f) { _lbSwT -= dt; if (_lbSwT <= 0f) WorkSwitchResult(); }

            // Watching runs only after a drop and until the dissolve result is set.
            if (!_lbDrop || _lbDis >= 0) return;
            Kind k = Cur;
            _lbWatch += dt;
            // Dissolving kinds wait until the beaker reports that everything has dissolved, while
            // other kinds are declared undissolved after 2.4 s.
            if (k.dis && BeakerDissolvedAll(_lbBK)) _lbDis = 1;
            else if (!k.dis && _lbWatch > 2.4f) _lbDis = 0;
            if (_lbDis < 0) return;
            Rec(k.k).dis = _lbDis;
            WorkTable();
            ShowTip(_lbDis == 1 ? k.n + " পুরো দ্রবীভূত হলো" + (k.tinted ? ", পানি নীল হয়ে গেল!" : "") : k.n + " দ্রবীভূত হলো না" + (k.flt ? ", পানির ওপর ভাসছে" : ", তলায় পড়ে আছে"));
            Note(_lbMsg, (_lbDis == 1 ? "গলে গেল!" : "গলল না।") + " এবার ধাপ ২: বিদ্যুৎ পরীক্ষা।", 0);
            WorkUI();
        }

        string WorkBadge()
        {
            // Outside crystal mode, the badge shows the current kind's name and formula; inside
            // it, the badge shows which crystal is growing.
            if (!_lbCrysMode) return "পদার্থ · " + Cur.n + " (" + BondingContent.Sub(Cur.f) + ")";
            return "কেলাস গঠন · " + (_lbSalt ? "লবণ" : "চিনি");
        }
    }
}
