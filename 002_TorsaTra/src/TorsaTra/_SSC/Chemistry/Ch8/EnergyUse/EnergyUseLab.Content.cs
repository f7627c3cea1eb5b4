/*
 * Builds the Daniell-cell control and info panes and handles the matching quiz. BuildCeControls
 * makes the ask card, note card, reset pill and three action buttons. It then sets up a
 * four-question flow whose checks read the live state UpdateCe keeps (_ceI, _ceTOn, _ceP, _ceOn,
 * _ceBr). BuildCeInfo fills the meter list UpdateCe writes by index, and adds one match item per
 * CeMatchQ entry, which CeMatchToggle and CeMatchCheck then edit and grade. Both builders register
 * their root at slot 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static TorsaTra._SSC.Chemistry.Ch8.EnergyUse.UseContent;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab
    {
        // =====================================================================================
        // ৮.২.১ কন্ট্রোল (ডানিয়েল সেল)
        // =====================================================================================
        void BuildCeControls(Transform content)
        {
            RectTransform v = VBox(content, 10f, "Cell Panel");
            // The lambda reads _ceQ at click time, so it works even though _ceQ is assigned only
            // further down.
            _ceAsk = MakeAsk(v, "Ask Card", 3, k =>
            {
                QPick(_ceQ, k);
            });
            NoteCard(v, out _ceMsg);
            // PillFlow returns the pills it creates, and the single reset pill gets its label
            // here.
            SetPillText(PillFlow(v, "Reset", 1, 1, 18f, _ => CeReset())[0], "নতুন সেল");
            Pause(v);
            _ceSw = ActionButton("সুইচ চালু করুন", CeToggleSwitch);
            _ceBrBtn = ActionButton("লবণ সেতু সরান", CeToggleBridge);
            _ceFastBtn = ActionButton("দ্রুত চালান", CeToggleFast);
            // Each Qs holds a prompt q, options o, correct index c, hint how, state test chk, dock
            // and explanation ex. dock picks the button to highlight from the current state. For
            // example, the last one points at the bridge button if the bridge is out, else the
            // switch if it is off, else fast mode.
            _ceQ = NewFlow(_ceAsk, _ceMsg, "সব অনুমান যাচাই শেষ! \"নতুন সেল\" দিয়ে আবার চালাতে পারেন, অথবা দণ্ড আর দ্রবণে চাপ দিয়ে কী ঘটছে পড়ুন।", CeUI, new Qs[]
            {
                new Qs
                {
                    // [তথ্য-যাচাই] সক্রিয় ধাতু জিংক ইলেকট্রন ছেড়ে Zn2+ হয়; সেই ইলেকট্রন তার দিয়ে যায়
                    q = "সুইচ চালু করলে তারের ভেতর দিয়ে ইলেকট্রন কোন দিকে যাবে?",
                    o = new[] { "Zn দণ্ড থেকে Cu দণ্ডে", "Cu দণ্ড থেকে Zn দণ্ডে", "কোনো দিকেই যাবে না" }, c = 0,
                    how = "\"সুইচ চালু করুন\" চেপে হলুদ ইলেকট্রনগুলো দেখুন।",
                    chk = () => _ceI > 0f && _ceTOn > 1.5f, dock = () => new[] { _ceSw },
                    ex = "জিংক বেশি সক্রিয় ধাতু, তাই প্রতিটি Zn পরমাণু ২টি ইলেকট্রন ছেড়ে Zn<sup>2+</sup> আয়ন হয়ে দ্রবণে যায়। সেই ইলেকট্রন তার দিয়ে Cu দণ্ডে যায়, পথে বাতি জ্বালায়।",
                },
                new Qs
                {
                    // [তথ্য-যাচাই] Zn ক্ষয়ে Zn2+ যায় (ভর কমে); Cu2+ ইলেকট্রন নিয়ে ধাতু হয়ে Cu দণ্ডে জমে (ভর বাড়ে)
                    q = "অনেকক্ষণ সেল চালালে কোন দণ্ডের ভর কমবে?",
                    o = new[] { "Zn দণ্ডের", "Cu দণ্ডের", "কোনোটারই না" }, c = 0,
                    how = "সুইচ চালু রেখে \"দ্রুত চালান\" চাপুন, ডানের মিটার দেখুন।",
                    chk = () => _ceP > 0.35f, dock = () => new[] { _ceOn ? _ceFastBtn : _ceSw },
                    ex = "Zn দণ্ড ক্ষয় হয়ে Zn<sup>2+</sup> আয়ন হিসেবে দ্রবণে চলে যাচ্ছে, তাই সরু হচ্ছে। আর দ্রবণের Cu<sup>2+</sup> আয়ন ইলেকট্রন নিয়ে কপার ধাতু হয়ে Cu দণ্ডে জমছে, তাই Cu দণ্ড ভারী হচ্ছে।",
                },
                new Qs
                {
                    // [তথ্য-যাচাই] লবণ সেতু না থাকলে বাঁ দিকে +ve Zn2+ জমে, ওদিক থেকে ইলেকট্রন আর যেতে পারে না
                    q = "বাতি জ্বলার সময় লবণ সেতু সরিয়ে নিলে কী হবে?",
                    o = new[] { "বাতি নিভে যাবে", "আরও উজ্জ্বল হবে", "একই থাকবে" }, c = 0,
                    how = "বাতি জ্বলা অবস্থায় \"লবণ সেতু সরান\" চাপুন।",
                    chk = () => _ceOn && !_ceBr && _ceP < 1f, dock = () => new[] { _ceOn ? _ceBrBtn : _ceSw },
                    ex = "লবণ সেতু দিয়ে আয়ন চলাচল করে দুই দ্রবণের চার্জ সমান রাখে। সেতু না থাকলে বাঁ দিকে ধনাত্মক Zn<sup>2+</sup> জমে যায়, ইলেকট্রন আর যেতে পারে না, তাই বিদ্যুৎ বন্ধ। সেতু আবার বসান।",
                },
                new Qs
                {
                    // [তথ্য-যাচাই] দ্রবণের নীল Cu2+ আয়ন ফুরোলে ইলেকট্রন নেওয়ার আর কেউ থাকে না; সেল আর
                    // বিদ্যুৎ দেয় না
                    q = "সব নীল Cu<sup>2+</sup> আয়ন শেষ হয়ে গেলে কী হবে?",
                    o = new[] { "বাতি নিভে যাবে", "বাতি জ্বলতেই থাকবে" }, c = 0,
                    how = "লবণ সেতু বসিয়ে, সুইচ চালু রেখে \"দ্রুত চালান\"। নীল রং মিলিয়ে যাওয়া পর্যন্ত দেখুন।",
                    chk = () => _ceP >= 1f,
                    dock = () => new[] { !_ceBr ? _ceBrBtn : !_ceOn ? _ceSw : _ceFastBtn },
                    ex = "বিক্রিয়ক ফুরিয়ে গেছে, তাই রাসায়নিক শক্তিও শেষ। ব্যাটারি \"শেষ হয়ে যাওয়া\" মানে এটাই। দ্রবণ এখন প্রায় বর্ণহীন, Cu দণ্ড মোটা আর Zn দণ্ড সরু।",
                }
            });
            // Slot 0 pairs this panel with _panes[0] and PartTags[0] in the info builder.
            _ctrlRoots[0] = v.gameObject;
        }

        // =====================================================================================
        // ৮.২.১ তথ্য
        // =====================================================================================
        void BuildCeInfo(Transform content)
        {
            RectTransform p = VBox(content, 12f, "Cell Info");
            InfoHeader(p, "৮.২.১ · রাসায়নিক থেকে বিদ্যুৎ", PartTags[0], "রাসায়নিক বিক্রিয়া থেকে বাতি জ্বলে");
            RectTransform s1 = InfoBlock(p, "Intro");
            InfoText(s1, "জিংক সালফেট দ্রবণে <b>জিংক দণ্ড</b>, কপার সালফেট দ্রবণে <b>কপার দণ্ড</b>। দুই দণ্ড তার দিয়ে যুক্ত। বিক্রিয়াটি সরাসরি না ঘটে তারের মধ্য দিয়ে ঘটে, তাই রাসায়নিক শক্তি <b>বিদ্যুৎ শক্তি</b> হয়ে বাতি জ্বালায়।", 18f, CInk, "Body");
            InfoText(s1, "Zn(s) + CuSO<sub>4</sub>(aq) → ZnSO<sub>4</sub>(aq) + Cu(s)", 18f, CGold, "Equation");
            RectTransform s6 = Block(p, "Meters", "সেলের ভেতরে কী বদলাচ্ছে");
            // The list is cleared so a rebuild doesn't append a second set. UpdateCe writes
            // indices 0 to 3 in this order: zinc mass, copper mass, blue ions, bulb light.
            _ceMeters.Clear();
            _ceMeters.Add(MakeMeter(s6, "Zn দণ্ডের ভর", Hex("9fb3c8")));
            _ceMeters.Add(MakeMeter(s6, "Cu দণ্ডের ভর", Hex("d9773a")));
            _ceMeters.Add(MakeMeter(s6, "নীল Cu<sup>2+</sup> আয়ন", Hex("4dabf7")));
            _ceMeters.Add(MakeMeter(s6, "বাতির আলো", Hex("ffd43b")));
            RectTransform s3 = Block(p, "Rods", "দুই দণ্ডে আসলে কী ঘটে");
            InfoText(s3, "জিংক দণ্ড: Zn → Zn<sup>2+</sup> + 2e<sup>−</sup> (ইলেকট্রন দেয়)\nকপার দণ্ড: Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu (ইলেকট্রন নেয়)\n\n<color=#AEB4D4>জিংক কপারের চেয়ে বেশি সক্রিয়, তাই জিংক ইলেকট্রন ছাড়ে। একই বিক্রিয়া এক বিকারে ঘটালে শুধু তাপ হয়; আলাদা বিকারে রাখলে ইলেকট্রনকে তারের পথে যেতে হয়, তাই বিদ্যুৎ পাই।</color>", 17f, CInk, "Body");
            RectTransform s5 = Block(p, "Match", "বইয়ের আরও তিন উদাহরণ: কোন শক্তি পাই?");
            InfoText(s5, "যতগুলো ঠিক মনে হয় সব বেছে \"মিলিয়ে দেখুন\" চাপুন।", 15f, CMuted, "Hint");
            _ceMatch.Clear();
            for (int q = 0; q < CeMatchQ.Length; q++)
            {
                // The loop variable is copied so each lambda keeps its own question index.
                // Capturing q directly would hand every handler the value q has after the loop.
                int n = q;
                Section(s5, Bn(q + 1) + ". " + CeMatchQ[q]);
                MatchItem it = new MatchItem();
                // CeMatchO, CeMatchR and CeMatchX are indexed by question in parallel with
                // CeMatchQ.
                it.pills = PillFlow(s5, "Match Options", CeMatchO[q].Length, 1, 16f, k => CeMatchToggle(n, k));
                for (int i = 0; i < CeMatchO[q].Length; i++) { SetPillText(it.pills[i], CeMatchO[q][i]); }
                List<Pill> row = PillFlow(s5, "Match Check", 1, 1, 16f, _ => CeMatchCheck(n));
                SetPillText(row[0], "মিলিয়ে দেখুন");
                SetPillOn(row[0], true);
                it.note = InfoText(s5, "", 16f, CMuted, "Match Note");
                _ceMatch.Add(it);
            }
            _panes[0] = p.gameObject;
        }

        void CeMatchToggle(int i, int k)
        {
            MatchItem it = _ceMatch[i];
            if (it.done) return;
            // Remove returns false when k wasn't chosen, and only then is k added, so a click
            // toggles the choice.
            if (!it.chosen.Remove(k)) it.chosen.Add(k);
            // Passing false keeps the answers hidden while choosing.
            MarkMulti(it.pills, it.chosen, false, CeMatchR[i]);
        }

        void CeMatchCheck(int i)
        {
            MatchItem it = _ceMatch[i];
            // Grading happens once and needs at least one choice. Once done is set, toggles and
            // rechecks are ignored.
            if (it.done || it.chosen.Count == 0) return;
            it.done = true;
            // The match must be exact: with answers {0,2}, choosing {0} or {0,1,2} fails.
            bool ok = new HashSet<int>(CeMatchR[i]).SetEquals(it.chosen);
            MarkMulti(it.pills, it.chosen, true, CeMatchR[i]);
            SetText(it.note, (ok ? "<color=#8CE99A><b>ঠিক!</b></color> " : "<color=#FF8A80><b>পুরোপুরি মেলেনি।</b></color> সবুজগুলো সঠিক। ") + CeMatchX[i]);
        }
    }
}
