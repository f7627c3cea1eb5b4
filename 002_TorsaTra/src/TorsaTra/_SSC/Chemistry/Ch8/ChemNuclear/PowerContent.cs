/*
 * Holds the Bengali lesson text for five parts (galvanic cell, dry cell, fuel cell and glucose
 * meter, nuclear reactions, virtual lab) and small helpers that format chemistry and numbers for
 * display. Most strings carry rich-text tags such as <b>, <sub>, <sup> and <color>, and use \n to
 * break lines. F turns plain formulas into subscripted rich text. Bn, B1 and B2 turn numbers into
 * Bengali digits. PartTags, BarWords, PartLabels and Hints each hold five entries in the same part
 * order, so one part index reads matching entries from all four.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    static class PowerContent
    {
        /// <summary>
        /// One short Latin tag per part, in the same order as BarWords, PartLabels and Hints; all
        /// four arrays must keep five entries in step.
        /// </summary>
        internal static readonly string[] PartTags = new string[] { "Galvanic cell · Salt bridge", "Dry cell", "Fuel cell · Glucose meter", "Fission · Chain · Fusion", "Experiments 1 · 2 · 3" };
        internal struct Example { public int icon; public string title; public string tag, body; }
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";
        /// <summary>
        /// The first line states the rule in bold and the second adds a coloured note; the two are
        /// split by \n.
        /// </summary>
        internal const string Memo = "<b>অ্যানোডে জারণ</b> (ইলেকট্রন ছাড়ে), <b>ক্যাথোডে বিজারণ</b> (ইলেকট্রন নেয়)। গ্যালভানিক কোষে অ্যানোড <b>ঋণাত্মক (−)</b>, ক্যাথোড <b>ধনাত্মক (+)</b>।\n<color=#AEB4D4>ইলেকট্রন বাইরের তার দিয়ে অ্যানোড থেকে ক্যাথোডে যায়, আর আয়ন চলে দ্রবণ ও লবণ সেতুর ভেতর দিয়ে।</color>";
        internal const string GvEyebrow = "৮.৪ · Galvanic cell";
        internal const string GvTitle = "দুই ধাতু বেছে নিজের কোষ বানাও";
        /// <summary>
        /// The coloured series lists the metals from most to least active, so within any pair the
        /// metal further left is the anode.
        /// </summary>
        internal const string GvRule = "তড়িৎ রাসায়নিক সারিতে <b>ওপরের (বেশি সক্রিয়) ধাতু অ্যানোড</b>, নিচের ধাতু ক্যাথোড। গ্যালভানিক কোষে অ্যানোড <b>ঋণাত্মক (−)</b>, ক্যাথোড <b>ধনাত্মক (+)</b>; তবু অ্যানোডে জারণ, ক্যাথোডে বিজারণ।\n<color=#FFD43B>Mg > Zn > Fe > Ni > Pb > Cu > Ag</color>  <color=#AEB4D4>(বাঁ থেকে ডানে সক্রিয়তা কমে)</color>";
        internal const string GvNote = "দ্রবণে SO<sub>4</sub><sup>2−</sup> বা NO<sub>3</sub><sup>−</sup> আয়নও আছে (চলে না, শুধু দেখার জন্য)। ভোল্টেজ মানক তড়িৎদ্বার বিভব থেকে আনুমানিক: সারিতে দুই ধাতু যত দূরে, ভোল্টেজ তত বেশি।";
        internal const string GvBridge = "লবণ সেতুতে KCl-এর মতো লবণের জেল থাকে। কোষ চললে অ্যানোডের দ্রবণে ধনাত্মক আয়ন বাড়ে, ক্যাথোডের দ্রবণে ধনাত্মক আয়ন কমে। সেতুর <b>Cl<sup>−</sup> যায় অ্যানোডের দিকে</b>, <b>K<sup>+</sup> যায় ক্যাথোডের দিকে</b>; দুই দ্রবণ নিরপেক্ষ থাকে, তাই বিদ্যুৎ চলতে থাকে।";
        internal const string GvBridgeDone = "লবণ সেতুর দুটি প্রশ্ন শেষ! এবার ধাতু বদলে নতুন কোষ বানান।";
        internal const string DrEyebrow = "৮.৪ · Dry cell (চিত্র ৮.১০)";
        internal const string DrTitle = "টর্চের ব্যাটারির ভেতরে কী আছে?";
        internal const string DrBody = "<b>দস্তার কৌটা</b> অ্যানোড (−), মাঝের <b>কার্বন দণ্ড</b> ক্যাথোড (+)। দুইয়ের মাঝে MnO<sub>2</sub>, NH<sub>4</sub>Cl, ZnCl<sub>2</sub> আর পানির <b>কাই</b> (তরল নয়, তাই নাম \"ড্রাই\" সেল)। এটাও একধরনের গ্যালভানিক কোষ।";
        internal const string DrRx = "<color=#FF8787><b>অ্যানোড:</b></color> Zn → Zn<sup>2+</sup> + 2e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড:</b></color> 2NH<sub>4</sub><sup>+</sup> + 2MnO<sub>2</sub> + 2e<sup>−</sup> → 2NH<sub>3</sub> + Mn<sub>2</sub>O<sub>3</sub> + H<sub>2</sub>O\n<b>সামগ্রিক:</b> Zn + 2NH<sub>4</sub><sup>+</sup> + 2MnO<sub>2</sub> → Zn<sup>2+</sup> + 2NH<sub>3</sub> + Mn<sub>2</sub>O<sub>3</sub> + H<sub>2</sub>O";
        internal const string DrEnv = "ড্রাই সেলে দস্তা (Zn) ও ম্যাঙ্গানিজ ডাই-অক্সাইড (MnO<sub>2</sub>), লেড-স্টোরেজ ব্যাটারিতে সিসা (Pb) ও সিসার অক্সাইড (PbO<sub>2</sub>) থাকে। এগুলো বিষাক্ত ও ক্যানসার সৃষ্টিকারী। যেখানে-সেখানে ফেললে মাটি আর পানি দূষিত হয়।";
        internal const string DrDone = "সব অনুমান যাচাই শেষ! ব্যাটারির অংশগুলোতে চাপ দিয়ে কোনটা কী পড়ে নিন।";
        internal const string ApEyebrow = "৮.৪ · Applications";
        internal const string ApTitle = "হাইড্রোজেনে গাড়ি চলে, রক্তে গ্লুকোজ মাপা যায়";
        internal const string FcBody = "অ্যানোডে <b>হাইড্রোজেন জারিত</b> হয়, ক্যাথোডে <b>অক্সিজেন বিজারিত</b> হয়, তৈরি হয় শুধু <b>পানি</b>। মাঝখান দিয়ে H<sup>+</sup> যায়, আর ইলেকট্রন বাইরের তার দিয়ে গিয়ে মোটর ঘোরায়।\n<color=#FF8787><b>অ্যানোড:</b></color> 2H<sub>2</sub> → 4H<sup>+</sup> + 4e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড:</b></color> O<sub>2</sub> + 4H<sup>+</sup> + 4e<sup>−</sup> → 2H<sub>2</sub>O\n<color=#FFD43B>মোট: 2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O + বিদ্যুৎ</color>";
        internal const string GlBody = "স্ট্রিপের সরু নালিতে রক্ত পড়লে একটা ছোট তড়িৎ কোষ তৈরি হয়। রক্তের <b>গ্লুকোজ অ্যানোডে জারিত</b> হয়ে ইলেকট্রন দেয়। মিটার সেই ইলেকট্রন গুনে পর্দায় গ্লুকোজের পরিমাণ দেখায়, এক মিনিটেরও কম সময়ে।";
        internal const string GlNote = "আসল মিটারে স্ট্রিপে একটা এনজাইম থাকে, যা শুধু গ্লুকোজকে জারিত করে। খালি পেটে স্বাভাবিক মান মোটামুটি ৭০–১০০ mg/dL।";
        internal const string FcDone = "সব অনুমান যাচাই শেষ! H<sub>2</sub> সরবরাহ কমবেশি করে মোটরের গতি দেখুন।";
        internal const string GlDone = "যাচাই শেষ! বিভিন্ন মান দিয়ে আরও মেপে খাতা ভরুন।";
        internal const string NkEyebrow = "৮.৫ · Nuclear reactions";
        internal const string NkTitle = "ইলেকট্রন নয়, এবার বদলায় নিউক্লিয়াস";
        internal const string NkBody = "<b>রাসায়নিক বিক্রিয়ায়</b> শুধু বাইরের ইলেকট্রনের আদান-প্রদান হয়, নিউক্লিয়াস একই থাকে। <b>নিউক্লিয়ার বিক্রিয়ায়</b> নিউক্লিয়াসই বদলে নতুন মৌল তৈরি হয়, আর শক্তি বেরোয় বহু গুণ বেশি।";
        internal const string FiEq = "<sup>235</sup><sub>92</sub>U + <sup>1</sup><sub>0</sub>n → <sup>141</sup><sub>56</sub>Ba + <sup>92</sup><sub>36</sub>Kr + 3<sup>1</sup><sub>0</sub>n + প্রচুর শক্তি";
        internal const string ChBody = "প্রতিটি ফিশনে ৩টি নিউট্রন বেরোয়, তারা আরও U-235 ভাঙে: এটাই <b>চেইন বিক্রিয়া</b>। চুল্লিতে <b>নিয়ন্ত্রণ দণ্ড</b> বাড়তি নিউট্রন শুষে নেয়, আর <b>মডারেটর</b> নিউট্রনের গতি কমিয়ে ফিশনের সম্ভাবনা বাড়ায়। তাপে বাষ্প, বাষ্পে টারবাইন, টারবাইনে বিদ্যুৎ।";
        internal const string FuEq = "<sup>2</sup><sub>1</sub>H + <sup>3</sup><sub>1</sub>H → <sup>4</sup><sub>2</sub>He + <sup>1</sup><sub>0</sub>n + প্রচুর শক্তি";
        internal const string FuBody = "দুটি ছোট নিউক্লিয়াস জুড়ে বড় নিউক্লিয়াস হয়। সূর্য এভাবেই শক্তি পায়।";
        internal const string Rooppur = "পাবনার রূপপুরে বাংলাদেশের প্রথম পারমাণবিক বিদ্যুৎ কেন্দ্র। দুটি ইউনিট, প্রতিটি ১২০০ মেগাওয়াট। ২০২৬ সালের অক্টোবরে প্রথম ইউনিট বিদ্যুৎ উৎপাদন শুরুর ধাপে যাওয়ার অনুমোদন পেয়েছে, পরীক্ষামূলকভাবে জাতীয় গ্রিডে বিদ্যুৎ দেওয়ার প্রস্তুতি চলছে।";
        internal const string FiDone = "যাচাই শেষ! নিচে ভরসংখ্যা আর পারমাণবিক সংখ্যা মিলিয়ে দেখুন।";
        internal const string ChDone = "সব অনুমান যাচাই শেষ! দণ্ড এমনভাবে রাখুন যাতে নিউট্রন সংখ্যা মোটামুটি স্থির থাকে: সেটাই নিরাপদ চুল্লি।";
        internal const string FuDone = "যাচাই শেষ! ফিশনে বড় নিউক্লিয়াস ভাঙে, ফিউশনে ছোট নিউক্লিয়াস জোড়া লাগে; দুটোতেই প্রচুর শক্তি।";
        internal const string LbEyebrow = "পরীক্ষণ ১ · ২ · ৩";
        internal const string LbTitle = "ভার্চুয়াল ল্যাব: ধাপে ধাপে নিজে করুন";
        internal const string LedCare = "সতর্কতা: দুই দ্রবণের উচ্চতা সমান রাখুন, লবণ সেতু বা ভেজা কাগজ দিয়ে দুই দ্রবণ ভালোভাবে যুক্ত করুন।";
        internal const string NhIntro = "<b>মূলনীতি:</b> অ্যামোনিয়াম ক্লোরাইডের কেলাস ভাঙতে আর আয়নিত হতে শক্তি লাগে; সেই শক্তি আসে পানি থেকে।\n<b>কার্যপ্রণালী:</b> ৫০ g পাতিত পানি নিন, তাপমাত্রা মাপুন, ১০ g NH<sub>4</sub>Cl যোগ করে নাড়ুন, আবার তাপমাত্রা মাপুন।\n<color=#FFD43B>NH<sub>4</sub>Cl(s) → NH<sub>4</sub><sup>+</sup>(aq) + Cl<sup>−</sup>(aq)</color>";
        internal const string CaoIntro = "<b>মূলনীতি:</b> চুন পানির সাথে বিক্রিয়া করে ক্যালসিয়াম হাইড্রোক্সাইড আর তাপ দেয়।\n<b>কার্যপ্রণালী:</b> বিকারের অর্ধেক পানি নিন, তাপমাত্রা মাপুন, চুন যোগ করে নাড়ুন, আবার তাপমাত্রা মাপুন।\n<color=#FFD43B>CaO + H<sub>2</sub>O → Ca(OH)<sub>2</sub> + তাপ</color>";
        internal const string LedDone = "পরীক্ষণ ১ শেষ! এবার \"পানিতে NH<sub>4</sub>Cl\" করুন।";
        internal const string NhDone = "পরীক্ষণ ২ শেষ! এবার \"পানিতে চুন (CaO)\" করুন।";
        internal const string CaoDone = "পরীক্ষণ ৩ শেষ! দুটো পরীক্ষার গ্রাফ মিলিয়ে দেখুন: একটায় নিচে, একটায় ওপরে।";

        // Digits that follow a letter or a closing bracket become subscripts: H2O -> H<sub>2</sub>O.
        internal static string F(string f)
        {
            // Reads left to right, appending each character unchanged unless it starts a digit run
            // that qualifies as a subscript; an empty string returns empty, and null throws at
            // f.Length.
            var sb = new StringBuilder();
            int i = 0;
            while (i < f.Length)
            {
                char c = f[i];
                // At index 0 the previous character counts as a space, so a leading coefficient
                // such as the 2 in "2H2O" stays full size, giving "2H<sub>2</sub>O".
                char prev = i > 0 ? f[i - 1] : ' ';
                // A digit is a subscript only after a letter or ')', so "Ca(OH)2" becomes
                // "Ca(OH)<sub>2</sub>", while a digit after a space or '+' stays normal.
                bool sub = c >= '0' && c <= '9' && (char.IsLetter(prev) || prev == ')');
                if (!sub) { sb.Append(c); i++; continue; }
                // The inner loop takes the whole digit run into one tag, so "C12" becomes
                // "C<sub>12</sub>"; checking digit by digit would fail because a later digit's
                // predecessor is a digit, not a letter.
                sb.Append("<sub>");
                while (i < f.Length && f[i] >= '0' && f[i] <= '9') sb.Append(f[i++]);
                sb.Append("</sub>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Negative values come out with a true minus sign, for example -5 gives "−৫".
        /// </summary>
        internal static string Bn(int v) { return Bn(v.ToString()); }
        /// <summary>
        /// The invariant culture keeps '.' as the decimal point on every device locale, so 3.5 with
        /// "0.0" gives "৩.৫".
        /// </summary>
        internal static string Bn(float v, string fmt) { return Bn(v.ToString(fmt, CultureInfo.InvariantCulture)); }

        // Latin digits to Bengali digits, hyphen to a true minus sign.
        internal static string Bn(string s)
        {
            var sb = new StringBuilder();
            foreach (char ch in s)
            {
                // Bengali digits are consecutive code points starting at '০', so adding the Latin
                // digit's offset maps them directly, for example '7' gives '৭'.
                if (ch >= '0' && ch <= '9') sb.Append((char)('০' + (ch - '0')));
                else sb.Append(ch == '-' ? '−' : ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rounds to tenths before formatting: 2.46 becomes 24.6, which rounds to 25 and then 2.5,
        /// shown as "২.৫". Math.Round rounds halves to even by default, so 0.25 gives 2.5, which
        /// rounds to 2, shown as "০.২".
        /// </summary>
        internal static string B1(float v) { return Bn((float)Math.Round(v * 10d) / 10f, "0.0"); }
        /// <summary>
        /// Same as B1 but to hundredths: 1.234 becomes 123.4, which rounds to 123, shown as "১.২৩".
        /// </summary>
        internal static string B2(float v) { return Bn((float)Math.Round(v * 100d) / 100f, "0.00"); }

        /// <summary>
        /// Each part's name split into separate words, one array per part in PartTags order; the
        /// word counts differ (2, 2, 5, 2, 2), so callers must not assume a fixed length.
        /// </summary>
        internal static readonly string[][] BarWords = new string[][]
        {
          new string[]{"গ্যালভানিক","কোষ"}, new string[]{"ড্রাই","সেল"},
          new string[]{"ফুয়েল","সেল","ও","গ্লুকোজ","মিটার"}, new string[]{"নিউক্লিয়ার","বিক্রিয়া"},
          new string[]{"ভার্চুয়াল","ল্যাব"},
        };
        /// <summary>
        /// The full Bengali name of each part, in the same order as PartTags.
        /// </summary>
        internal static readonly string[] PartLabels = new string[]
        { "গ্যালভানিক কোষ বানাও", "ড্রাই সেলের ভেতরে", "ফুয়েল সেল ও গ্লুকোজ মিটার",
          "নিউক্লিয়ার বিক্রিয়া", "ভার্চুয়াল ল্যাব" };
        /// <summary>
        /// One control hint per part; the third and fourth entries are identical.
        /// </summary>
        internal static readonly string[] Hints = new string[]
          { "ঘোরান · জুম করুন · বাঁ দিক থেকে দুই ধাতু বেছে নিচের বোতাম চাপুন",
            "ঘোরান · জুম করুন · ব্যাটারির অংশে বা বাঁয়ের তালিকায় চাপ দিন",
            "ঘোরান · জুম করুন · বাঁয়ে মোড বেছে নিচের বোতাম চাপুন",
            "ঘোরান · জুম করুন · বাঁয়ে মোড বেছে নিচের বোতাম চাপুন",
            "ঘোরান · জুম করুন · বাঁয়ে পরীক্ষণ বেছে ধাপে ধাপে করুন" };
    }
}
