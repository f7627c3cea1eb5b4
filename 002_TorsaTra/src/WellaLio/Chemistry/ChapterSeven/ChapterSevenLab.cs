/*
 * Drives a ten-lesson interactive chemistry lab screen, switching slider ranges, condition lists,
 * text and drawings on the integer module. Load resets per-example state and slider ranges, and
 * then calls Refresh. Refresh recomputes the explanation, observation and fill bars from the
 * current Case and the slider values. When a rich visual panel is assigned, Refresh hands off to
 * DrawRich. DrawRich redraws the scene from fixed pools of images and captions, which Shape and
 * Text consume in order. Update advances a running animation by moving the first slider or
 * redrawing, and answers go through Choose or CheckNumber into Record, which scores only the first
 * attempt per example.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using WellaLio.Chemistry.ChapterSix;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace WellaLio.Chemistry.ChapterSeven
{
    public class ChapterSevenLab : MonoBehaviour
    {
        /// <summary>
        /// Selects the lesson (0 to 9); almost every branch below compares against it, and Load,
        /// Refresh and DrawRich all read it on every call, so changing it needs a Populate or Load
        /// afterwards.
        /// </summary>
        public int module;
        public TMP_Dropdown examples, condition;
        public Slider first, second;
        public TMP_InputField answer;
        public TMP_Text firstLabel, secondLabel, before, after, explanation, observation, question, feedback, stepLabel, scoreLabel;
        public TEXDraw equation;
        public Button reveal, reset, next, check;
        /// <summary>
        /// Exactly three choice buttons and labels are assumed: Start and Refresh loop with a fixed
        /// count of 3 and index these arrays directly.
        /// </summary>
        public Button[] choices;
        public TMP_Text[] choiceLabels, tokenLabels;
        public RectTransform[] tokens;
        public Image leftFill, rightFill;
        public GameObject firstRow, secondRow, conditionRow, answerRow;
        public RawImage plot;
        public RectTransform richVisual;
        /// <summary>
        /// visualShapes and visualCaptions are pools consumed by Shape and Text through shapeCount
        /// and captionCount; they must hold at least as many entries as the largest drawing uses,
        /// or indexing past the end throws.
        /// </summary>
        public Image[] visualShapes;
        public TMP_Text[] visualCaptions;
        public Sprite disc;
        public Button animate, visualKey, beginStage, endStage;
        public TMP_Text animateLabel, formulaLabel;
        /// <summary>
        /// Re-evaluated on every access, so the case list always follows the current module value.
        /// </summary>
        private ChapterSevenContent.Case[] Cases => ChapterSevenContent.For(module);
        /// <summary>
        /// The dropdown index doubles as the example index into Cases, so the dropdown options must
        /// stay in the same order as the Case array (Populate builds them that way).
        /// </summary>
        private ChapterSevenContent.Case Current => Cases[examples.value];
        /// <summary>
        /// step is the explanation stage 0 to 3; correct and attempts form the first-try score;
        /// bound guards one-time listener wiring; motion is seconds of animation time and
        /// frameClock throttles redraws; answered marks which examples have already been scored.
        /// </summary>
        private int step, correct, attempts, shapeCount, captionCount; private bool bound, keyOpen, running; private float motion, frameClock; private bool[] answered;
        private readonly Color oxygen = new Color(.98f, .30f, .30f), hydrogen = new Color(.92f, .97f, 1), nitrogen = new Color(.35f, .65f, 1), carbon = new Color(.38f, .43f, .53f), gold = new Color(1, .77f, .25f), aqua = new Color(.25f, .90f, .86f), muted = new Color(.62f, .75f, .82f);
        private static void T(TMP_Text t, string s) { MoleCountMathController.Set(t, s); }
        /// <summary>
        /// Rounds to two decimals before formatting, so 3.14159 is passed on as 3.14.
        /// </summary>
        private static string N(double n) { return MoleCountMathController.Number(Math.Round(n, 2)); }
        /// <summary>
        /// Only values greater than zero get an explicit plus; zero and negatives are passed
        /// through unchanged, so 0 shows as plain 0 and -2 keeps its own minus.
        /// </summary>
        private static string Signed(double n) { return (n > 0 ? "+" : "") + N(n); }
        /// <summary>
        /// Wires the UI once and then calls Load. The four optional buttons are wired before the
        /// bound check, and the rest only on the first call.
        /// </summary>
        private void Start()
        {
            if (visualKey) visualKey.onClick.AddListener(() => { keyOpen = !keyOpen; Refresh(); });
            // Jumping to either end stops the animation; motion is set to 0 or 2 so the time-based
            // mix in Solution shows its start or its finished state.
            if (beginStage) beginStage.onClick.AddListener(() => { running = false; motion = 0; first.SetValueWithoutNotify(first.minValue); Refresh(); });
            if (endStage) endStage.onClick.AddListener(() => { running = false; motion = 2; first.SetValueWithoutNotify(first.maxValue); Refresh(); });
            if (animate) animate.onClick.AddListener(() =>
            {
                // Pressing play with the slider already at its maximum rewinds to the minimum
                // first, so a finished run can be replayed.
                if (!running && first.value >= first.maxValue) first.SetValueWithoutNotify(first.minValue);
                if (!running) motion = 0;
                running = !running; T(animateLabel, running ? "থামাও" : "চালিয়ে দেখো");
            });
            // answered is sized from the case count of the module active at this moment.
            if (bound) return; bound = true; answered = new bool[Cases.Length];
            // Changing the example rebuilds everything through Load, because condition options and
            // slider ranges depend on the example; a condition change only needs Refresh.
            examples.onValueChanged.AddListener(_ => Load()); condition.onValueChanged.AddListener(_ => Refresh());
            first.onValueChanged.AddListener(_ => Refresh()); second.onValueChanged.AddListener(_ => Refresh());
            // Each press reveals one more explanation stage, capped at 3, matching the
            // reveal.interactable check in Refresh.
            reveal.onClick.AddListener(() => { step = Math.Min(3, step + 1); Refresh(); });
            // Setting examples.value fires the dropdown's onValueChanged, which calls Load, so no
            // explicit Load is needed. The modulo wraps the last example back to 0.
            reset.onClick.AddListener(Load); next.onClick.AddListener(() => { examples.value = (examples.value + 1) % Cases.Length; });
            check.onClick.AddListener(CheckNumber);
            // j is copied per iteration because the lambda would otherwise capture the single
            // shared loop variable and every button would call Choose(3).
            for (int i = 0; i < 3; i++) { int j = i; choices[i].onClick.AddListener(() => Choose(j)); }
            Load();
        }
        /// <summary>
        /// Rebuilds the example dropdown from the module's case titles and reloads; call this after
        /// changing module so options and indices line up.
        /// </summary>
        public void Populate() { examples.ClearOptions(); examples.AddOptions(Cases.Select(c => MultiLangText.Process(c.title)).ToList()); Load(); }
        /// <summary>
        /// Resets the per-example state and then configures the controls for the module. The order
        /// matters: defaults are set first, module-specific overrides come next, and Refresh runs
        /// last so it reads the final ranges.
        /// </summary>
        public void Load()
        {
            // Clears the revealed steps, the key overlay and any running animation, so a new
            // example always starts unexplained and still.
            step = 0; keyOpen = false; running = false; motion = 0; if (animateLabel) T(animateLabel, "");
            first.minValue = 0; first.maxValue = 100; first.wholeNumbers = false; first.SetValueWithoutNotify(0);
            second.minValue = 0; second.maxValue = 10; second.SetValueWithoutNotify(5); answer.SetTextWithoutNotify(""); T(feedback, "");
            // The condition list depends on the module, and for module 7 also on the example:
            // example 0 gets three options, example 1 two, and any other example two.
            condition.ClearOptions(); var cs = module == 6 ? new[] { "পানি ও অক্সিজেন আছে", "পানি নেই", "অক্সিজেন নেই", "অক্ষত আবরণ আছে" } : module == 7 ? (examples.value == 0 ? new[] { "স্বাভাবিক অবস্থা", "বেশি তাপমাত্রা", "গুঁড়া কঠিন বিক্রিয়ক" } : examples.value == 1 ? new[] { "স্বাভাবিক অবস্থা", "বেশি ঘনমাত্রা" } : new[] { "প্রভাবক নেই", "প্রভাবক আছে" }) : new[] { "কোনো পরিবর্তন নয়", "তাপমাত্রা বৃদ্ধি", "তাপমাত্রা হ্রাস", "চাপ বৃদ্ধি", "চাপ হ্রাস", "বিক্রিয়ক যোগ", "উৎপাদ যোগ", "প্রভাবক যোগ" };
            // Module 7 starts on option 1 so the chosen-condition curve differs from the normal
            // one; every other module starts on option 0.
            condition.AddOptions(cs.Select(s => MultiLangText.Process(s)).ToList()); condition.SetValueWithoutNotify(module == 7 ? 1 : 0);
            // Module 1 uses the slider as a 0 to 4 multiplier of the equation amount, starting at
            // 1.
            if (module == 1) { first.maxValue = 4; first.SetValueWithoutNotify(1); }
            if (module == 4) { first.maxValue = 10; first.SetValueWithoutNotify(5); }
            // Module 5 uses a whole-number count of units from 1 to 12; DrawRich may narrow this
            // to 1 to 6 for example 3.
            if (module == 5) { first.minValue = 1; first.maxValue = 12; first.wholeNumbers = true; first.SetValueWithoutNotify(5); }
            // For modules 7 and 8 the slider is model time in seconds, so they start partway
            // through at 40 rather than at 0.
            if (module == 7 || module == 8) first.SetValueWithoutNotify(40);
            Refresh();
        }
        /// <summary>
        /// Recomputes every label, row visibility, the explanation, the observation and the fill
        /// bars. It then either delegates drawing to DrawRich or lays out the plain tokens and
        /// plot.
        /// </summary>
        public void Refresh()
        {
            // t is the slider position as a fraction of its maximum; Math.Max keeps a zero maximum
            // from dividing by zero. For example, module 1 with value 2 and maximum 4 gives t =
            // 0.5.
            var c = Current; float t = first.value / Math.Max(1, first.maxValue); equation.text = "$" + c.eq + "$"; T(before, c.before); T(after, c.after);
            // Module 2 is the numeric-answer lesson: it hides the slider and the choice buttons
            // and shows the answer field. The plot appears only for the rate and equilibrium
            // lessons.
            bool counting = module == 2; firstRow.SetActive(!counting && module != 9); secondRow.SetActive(module == 4); conditionRow.SetActive(module == 6 || module == 7 || module == 8); answerRow.SetActive(counting); plot.gameObject.SetActive(module == 7 || module == 8);
            T(question, c.question);
            // Labels are rotated by the example index, so with examples.value = 1 button 0 shows
            // choices[1], button 1 shows choices[2] and button 2 shows choices[0]; Choose undoes
            // the same rotation.
            for (int i = 0; i < 3; i++) { choices[i].gameObject.SetActive(!counting); T(choiceLabels[i], c.choices[(i + examples.value) % 3]); }
            // The reveal button disables once all three stages are shown.
            T(stepLabel, "ব্যাখ্যার ধাপ " + N(step) + " / ৩"); reveal.interactable = step < 3;
            // Stage 1 shows the before and after text, stage 2 the reason, and stage 3 the reason
            // plus a closing prompt.
            string exp = step == 0 ? "আগে পর্যবেক্ষণ করো ও নিজের উত্তর দাও। ‘কারণ দেখো’ চাপলে ব্যাখ্যা ধাপে খুলবে।" : step == 1 ? c.before + " → " + c.after : step == 2 ? c.why : c.why + "\n\nনিজের ভাষায় কারণটি বলো; তারপর অন্য উদাহরণে প্রয়োগ করো।";
            // The counting lesson overrides the stages with its own working text. Other lessons at
            // stage 0 pick a prompt from an array indexed by module, so it needs one entry per
            // module from 0 to 9.
            if (counting) exp = step == 0 ? "অজানা জারণ সংখ্যা x ধরো। পরিচিত মৌলের মান ব্যবহার করে মোট চার্জ মেলাও।" : step == 1 ? c.before : step == 2 ? c.working : c.why + "\n" + c.working;
            else if (step == 0) exp = new[] { "স্লাইডার সরাও বা চালিয়ে দেখো। দুই পাশের অণু তুলনা করো: অণুর পরিচয় বদলেছে, নাকি শুধু বিন্যাস?", "পাত্র খোলা না বদ্ধ দেখো। তাপের উদাহরণে শক্তিস্তর ও তাপের তীর দেখে ΔH-এর চিহ্ন বোঝো।", "", "হলুদ e− কোন দিক থেকে যাচ্ছে দেখো। যে দেয় সে বিজারক; যে নেয় সে জারক।", "দুটি স্লাইডারে আয়নের পরিমাণ বদলাও। মেশানোর পর বাড়তি আয়ন এবং পানি/তলানি দেখো।", "গঠনের আগে–পরে তুলনা করো। কোথায় পানি যুক্ত হচ্ছে, কোথায় বন্ধন বদলাচ্ছে?", "একই সময়ে পাত্রগুলো তুলনা করো। পানি, অক্সিজেন বা আবরণ বদলালে ক্ষয় কেন বদলায়?", "একটি শর্ত বদলাও। একই সময়ে গ্যাসের পরিমাণ ও রেখার ঢাল তুলনা করো।", "শর্ত নির্বাচন করে চালাও। সাম্য কোন দিকে সরছে এবং দুই হার কীভাবে সমান হচ্ছে দেখো।", "চিত্র থেকে প্রমাণ খুঁজে উত্তর দাও। তারপর কারণ খুলে নিজের যুক্তি মিলিয়ে নাও।" }[module];
            // The key overlay, toggled by visualKey, replaces whatever explanation was chosen
            // above, with the text picked by module.
            if (keyOpen) exp = module == 0 ? "চিত্রের চাবি: লাল O, সাদা H। রেখা বন্ধন বোঝায়। কণার সংখ্যা ও আকার ব্যাখ্যামূলক।" : module == 3 ? "সবুজ অংশ ইলেকট্রন দাতা, সোনালি অংশ গ্রহীতা। e− হলো ইলেকট্রন; তীর স্থানান্তরের দিক।" : module == 4 ? "রঙিন বল বিক্রিয়ায় অংশ নেওয়া আয়ন। ধূসর বল দর্শক আয়ন। নিচে জমা কঠিন অধঃক্ষেপ। বলের সংখ্যা প্রতীকী; হিসাব মিলিমোলে।" : module == 7 ? "সবুজ রেখা স্বাভাবিক শর্ত; সোনালি রেখা নির্বাচিত শর্ত। খাড়া ঢাল মানে বেশি হার।" : module == 8 ? "সবুজ রেখা সম্মুখ হার; সোনালি রেখা বিপরীত হার। সমান হার মানে বিক্রিয়া থেমে যাওয়া নয়।" : "গঠনচিত্রে রেখা বন্ধন/দিক বোঝায়। রং ও আকার ব্যাখ্যামূলক; বাস্তব কণার মাপ নয়।";
            T(explanation, exp);
            // Before any answer the score line shows a prompt; afterwards it shows correct over
            // attempts, the same form Record writes.
            T(scoreLabel, attempts == 0 ? "নিজে চেষ্টা → উত্তর → কারণ" : "প্রথম চেষ্টায় সঠিক: " + N(correct) + " / " + N(attempts));
            // Defaults let the fill bars show progress: left = 1 - t and right = t, which each
            // module branch below may override.
            string obs = ""; double left = 1 - t, right = t; string leftName = "আগে", rightName = "পরে"; T(firstLabel, "পরিবর্তনের ধাপ: " + N(first.value) + "%");
            if (module == 0) { obs = "নিয়ন্ত্রণটি পরিবর্তনের ধাপ দেখায়, বাস্তব সময় বা তাপমাত্রা নয়।\n" + (examples.value < 2 ? "অণু একই H2O; কেবল বিন্যাস ও চলাচলের সুযোগ বদলায়।" : "পদার্থের পরিচয় তুলনা করো; শুধু দৃশ্যের রং দিয়ে সিদ্ধান্ত নিও না।"); }
            // Module 1 bars are fixed: the product bar is low (.25) when number is negative and
            // high (.95) otherwise. With a nonzero number, product moles are 2 × slider and ΔH is
            // number × slider, so number -50 at slider 3 gives ΔH -150.
            if (module == 1) { T(firstLabel, "সমীকরণ অনুযায়ী বিক্রিয়ার পরিমাণ: " + N(first.value) + " গুণ"); left = .7; right = c.number < 0 ? .25 : .95; obs = c.number != 0 ? "উৎপাদ = " + N(2f * first.value) + " মোল; ΔH = " + Signed(c.number * first.value) + " kJ\n" + (c.number < 0 ? "পরিবেশে তাপ নির্গত হচ্ছে।" : "পরিবেশ থেকে তাপ শোষিত হচ্ছে।") : examples.value == 0 ? "খোলা পাত্রে CO2 বেরিয়ে যায়; এই অবস্থায় উল্টো বিক্রিয়া ঘটে না।" : "বন্ধ ব্যবস্থায় উৎপাদ থেকে বিক্রিয়কও তৈরি হতে পারে।\nউভমুখী মানে একই ব্যবস্থায় দুই দিকের বিক্রিয়া সম্ভব।"; leftName = "বিক্রিয়ক শক্তি"; rightName = "উৎপাদ শক্তি"; }
            // Step 3 also reveals the expected oxidation number in the observation.
            if (module == 2) { left = right = .5; obs = "জারণ সংখ্যা লিখে যাচাই করো। বাংলা সংখ্যা, ঋণচিহ্ন ও দশমিক গ্রহণযোগ্য।\n" + (step == 3 ? "উত্তর: " + Signed(c.number) : "যোগফল = যৌগ বা আয়নের মোট চার্জ"); }
            if (module == 3) { obs = examples.value == 5 ? "বিযোজন হলেও জারণ সংখ্যা অপরিবর্তিত; ইলেকট্রন স্থানান্তর নেই।" : "জারণে ইলেকট্রন ত্যাগ; বিজারণে গ্রহণ।\nবিজারক নিজে জারিত হয়, জারক নিজে বিজারিত হয়।"; leftName = "ইলেকট্রন দাতা"; rightName = "ইলেকট্রন গ্রহীতা"; }
            // n is the second ion's ratio, 2 for example 3, and z is how many product units form
            // before one ion runs out. For first = 5 and second = 6 with n = 2, z = min(5, 3) = 3,
            // leaving 2 of the first ion and 0 of the second. The bars divide by 10, the slider
            // maximum.
            if (module == 4) { int n = examples.value == 3 ? 2 : 1; float z = Math.Min(first.value, second.value / n); left = (first.value - z) / 10; right = (second.value - z * n) / 10; leftName = "প্রথম আয়ন অবশিষ্ট"; rightName = "দ্বিতীয় আয়ন অবশিষ্ট"; T(firstLabel, (examples.value == 0 ? "H+" : examples.value == 1 ? "Ag+" : examples.value == 2 ? "Ba2+" : "Fe2+") + " (মিলিমোল): " + N(first.value)); T(secondLabel, (examples.value == 0 || examples.value == 3 ? "OH−" : examples.value == 1 ? "Cl−" : "SO4²−") + " (মিলিমোল): " + N(second.value)); obs = "উৎপাদ = " + N(z) + " মিলিমোল\nঅবশিষ্ট প্রথম আয়ন = " + N(first.value - z) + "; দ্বিতীয় = " + N(second.value - n * z) + " মিলিমোল"; if (examples.value == 0) obs += "\n" + (Math.Abs(first.value - second.value) < .001 ? "সমান মোল: শক্তিশালী এসিড–ক্ষারের প্রশমন সম্পূর্ণ।" : first.value > second.value ? "H+ বেশি: দ্রবণ অ্যাসিডীয়।" : "OH− বেশি: দ্রবণ ক্ষারীয়।"); }
            // Module 5 example 1 pairs each formula unit with five water molecules, so 4 units
            // give 20.
            if (module == 5) { T(firstLabel, "মডেলে এককের সংখ্যা: " + N(first.value)); left = right = .5; obs = examples.value == 3 ? N(first.value) + "টি মনোমার → " + N(first.value) + "টি পুনরাবৃত্ত এককসহ শৃঙ্খল\nপরমাণু হারায় না; বন্ধনের বিন্যাস বদলায়।" : examples.value == 1 ? N(first.value) + "টি CuSO4 সংকেত এককের জন্য " + N(5f * first.value) + "টি কেলাস পানির অণু।" : "সমীকরণের সহগ অনুসারে সব পদার্থের পরিমাণ একই গুণে বাড়ে।\n" + c.before + " → " + c.after; }
            // Corrosion advances only when condition 0 is selected; other conditions hold the bars
            // at no change. Examples 3 and up ignore the condition, hide its row and use plain
            // slider progress.
            if (module == 6) { bool open = condition.value == 0; left = 1 - (open ? t : 0); right = open ? t : 0; T(firstLabel, "পর্যবেক্ষণের অগ্রগতি: " + N(first.value) + "%"); obs = examples.value < 3 ? (open ? "উন্মুক্ত ভেজা লোহায় ক্ষয় বাড়ছে।" : "এই সরল মডেলে পানি/অক্সিজেনের অভাব বা অক্ষত আবরণে ক্ষয় বাধাপ্রাপ্ত।") : c.why; if (examples.value >= 3) { conditionRow.SetActive(false); left = 1 - t; right = t; } }
            if (module == 7)
            {
                // The selected condition uses the larger rate constant, .055, in place of the
                // normal .025.
                double s = first.value, k = condition.value == 0 ? .025 : .055;
                // First-order approach to a limit of 100: at s = 40 the normal constant gives
                // 100(1 - e^-1) ≈ 63.2, and the faster one gives 100(1 - e^-2.2) ≈ 88.9.
                double amount = 100 * (1 - Math.Exp(-k * s));
                left = 1 - amount / 100; right = amount / 100;
                T(firstLabel, "মডেল সময়: " + N(s) + " সেকেন্ড");
                // The average rate is amount / s, for example 63.2 / 40 ≈ 1.58. At s = 0 the rate
                // text replaces the number to avoid dividing by zero.
                obs = (examples.value == 0 ? "CO2" : examples.value == 1 ? "H2" : "O2") + "-এর আপেক্ষিক সংগৃহীত পরিমাণ: " + N(amount) + " একক\nগড় হার = " + (s > 0 ? N(amount / s) : "অনির্ণেয়") + " একক/সেকেন্ড\nব্যাখ্যামূলক মডেল: সমান লিমিটিং পরিমাণে চূড়ান্ত সীমা একই।";
                // The separate plot is drawn only when there is no rich visual; otherwise Rate
                // draws its own graph.
                if (!richVisual) ChapterSevenPlot.Draw(plot, true, (float)k, .5f, t);
                leftName = "অবশিষ্ট বিক্রিয়ক"; rightName = "উৎপাদের অগ্রগতি";
            }
            if (module == 8)
            {
                // Example 0 is treated as the ammonia system; every other example shares the other
                // branch of the mapping.
                bool ammonia = examples.value == 0;
                // Maps the condition index to a shift direction: -1 is left, +1 is right and 0 is
                // none. Options 5 and 6 always give +1 and -1, and options 0 and 7 give 0. Options
                // 1 to 4 depend on the system, and options 3 and 4 give 0 outside ammonia. The
                // same table is repeated in Equilibrium and must stay in sync.
                int s = condition.value == 6 ? -1 : condition.value == 5 ? 1 : condition.value == 4 ? (ammonia ? -1 : 0) : condition.value == 3 ? (ammonia ? 1 : 0) : condition.value == 2 ? (ammonia ? 1 : -1) : condition.value == 1 ? (ammonia ? -1 : 1) : 0;
                // The equilibrium product share is .5 ± .22. A catalyst (option 7) raises only the
                // approach rate. For t = 40, s = +1 and no catalyst: 1 - e^-2.2 ≈ .889, so prod ≈
                // .1 + .889 × (.72 - .1) ≈ .65.
                float eq = .5f + s * .22f, mark = condition.value == 7 ? .13f : .055f, prod = Mathf.Lerp(.1f, eq, 1 - Mathf.Exp(-mark * first.value));
                left = 1 - prod; right = prod; T(firstLabel, "মডেল সময়: " + N(first.value) + " সেকেন্ড");
                obs = (s == 0 ? "সাম্যের অবস্থান বদলায় না।" : s > 0 ? "সাম্য ডানে সরে: উৎপাদের অনুপাত বাড়ে।" : "সাম্য বামে সরে: বিক্রিয়কের অনুপাত বাড়ে।") + "\n" + (condition.value == 7 ? "প্রভাবক দুই দিকের হার বাড়ায়; দ্রুত একই সাম্যে পৌঁছায়।" : "প্রয়োগ করা পরিবর্তনের প্রভাব কমানোর দিকে সাম্য সরে।") + "\nগুণগত মডেল: সমান হার মানে সমান ঘনমাত্রা নয়।";
                if (!richVisual) ChapterSevenPlot.Draw(plot, false, mark, eq, t);
                leftName = "বিক্রিয়কের আপেক্ষিক ভাগ"; rightName = "উৎপাদের আপেক্ষিক ভাগ";
            }
            if (module == 9)
            {
                // Module 9 hides the slider here as well, because firstRow was set active earlier
                // in this method for every module except 2.
                firstRow.SetActive(false);
                obs = "উদাহরণ দেখে উত্তর বেছে নাও। ভুল হলে কারণ পড়ে আবার চেষ্টা করো।";
            }
            // Fill clamps its value, so the negative or above-one results some branches can
            // produce still draw within the bar.
            T(observation, obs); Fill(leftFill, left); Fill(rightFill, right);
            // With a rich visual assigned, all drawing happens in DrawRich and the token layout
            // below is skipped.
            if (richVisual) { DrawRich(); return; }
            for (int i = 0; i < tokens.Length; i++)
            {
                // Tokens are hidden for the graph, counting and quiz lessons; module 5 narrows
                // visibility further inside the loop.
                tokens[i].gameObject.SetActive(module != 7 && module != 8 && module != 2 && module != 9);
                // Tokens form a grid six wide: index 7 sits at column 1, row 1, so x = -220 and y
                // = -20.
                float x = -360 + i % 6 * 140, y = 45 - i / 6 * 65; string label = "";
                // For the water examples the grid spacing scales from half size at t = 0 to full
                // size at t = 1. Labels longer than 12 characters fall back to a generic before or
                // after word.
                if (module == 0) { label = examples.value < 2 ? "H2O" : (t < .5 ? c.before : c.after); if (label.Length > 12) label = t < .5 ? "বিক্রিয়ক" : "উৎপাদ"; float amount = examples.value < 2 ? .5f + t * .5f : 1; x *= amount; y *= amount; }
                else if (module == 3) { label = examples.value == 5 ? "জারণ মান একই" : "e−"; x = Mathf.Lerp(-360, 360, Mathf.Repeat(t + i * .08f, 1)); }
                else if (module == 5) { label = examples.value == 3 ? "CH2–CH2" : examples.value == 1 ? "H2O" : "একক"; tokens[i].gameObject.SetActive(i < (int)first.value); }
                else { label = i < 6 ? leftName : rightName; if (module == 4) label = i < 6 ? "অবশিষ্ট" : "উৎপাদ"; if (module == 6 && examples.value < 3) label = i < Mathf.RoundToInt((float)right * 12) ? "মরিচা" : "লোহা"; }
                // tokenLabels must be at least as long as tokens, since both are indexed by i.
                tokens[i].anchoredPosition = new Vector2(x, y); T(tokenLabels[i], label);
            }
        }
        /// <summary>
        /// Stretches the image from the left edge to a fraction x of its parent's width by moving
        /// anchorMax, with zero offsets; 0.3 fills 30 percent.
        /// </summary>
        private static void Fill(Image im, double x) { RectTransform r = im.rectTransform; r.anchorMin = Vector2.zero; r.anchorMax = new Vector2(Mathf.Clamp01((float)x), 1); r.offsetMin = r.offsetMax = Vector2.zero; }
        /// <summary>
        /// Counts only the first answer to each example, so retries update feedback but never the
        /// score.
        /// </summary>
        private void Record(bool ok)
        {
            // Lazily created here in case an answer arrives before Start has sized the array.
            if (answered == null) answered = new bool[Cases.Length];
            if (!answered[examples.value]) { attempts++; if (ok) correct++; answered[examples.value] = true; }
            T(scoreLabel, "প্রথম চেষ্টায় সঠিক: " + N(correct) + " / " + N(attempts));
        }
        /// <summary>
        /// Because the labels were rotated, button i shows choices[(i + examples.value) % 3], so
        /// that index is compared with the case's answer. With examples.value = 2 and answer 0,
        /// button 1 is correct.
        /// </summary>
        private void Choose(int i) { bool ok = (i + examples.value) % 3 == Current.answer; Record(ok); T(feedback, (ok ? "সঠিক। " : "আবার ভাবো। ") + Current.why); }
        /// <summary>
        /// Parses the typed number and compares it with the case's number within 0.001; unparseable
        /// input clears the feedback and is not scored.
        /// </summary>
        private void CheckNumber()
        {
            // The learner may type Bengali digits, minus signs or decimals.
            // Converting them keeps validation independent of keyboard layout.
            string raw = answer.text.Trim().Replace('−', '-');
            // Maps each Bengali digit to the ASCII digit with the same offset, so an entry of −৩
            // with the Unicode minus becomes -3 after both replacements.
            for (int i = 0; i < 10; i++) raw = raw.Replace((char)('০' + i), (char)('0' + i));
            // The invariant culture fixes the period as the decimal point. NaN and infinity are
            // rejected as well as text that does not parse.
            if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || double.IsNaN(value) || double.IsInfinity(value)) { T(feedback, ""); return; }
            bool ok = Math.Abs(value - Current.number) < .001; Record(ok);
            T(feedback, ok ? "সঠিক। " + Current.working : "আবার চেষ্টা করো। " + Current.before + "; মোট চার্জ মেলাও।");
        }
        /// <summary>
        /// Animates only when a rich visual exists; the plain layout has no frame-driven motion.
        /// </summary>
        private void Update()
        {
            if (!running || !richVisual) return;
            motion += Time.deltaTime; frameClock += Time.deltaTime;
            // Redraws at most about every 0.05 seconds, and the accumulated time is used so the
            // speed does not depend on the frame rate.
            if (frameClock < .05f) return; float elapsed = frameClock; frameClock = 0;
            // Staged lessons advance the slider by 9 units per second, so a 0 to 100 run takes
            // about 11 seconds; reaching the maximum clamps the slider and stops the run. Refresh
            // then redraws through DrawRich.
            if (module == 0 || module == 3 || module == 6 || module == 7 || module == 8) { float v = first.value + elapsed * 9; if (v >= first.maxValue) { v = first.maxValue; running = false; T(animateLabel, ""); } first.SetValueWithoutNotify(v); Refresh(); return; }
            // Other lessons only redraw with the growing motion value; module 4 stops after 2
            // seconds, the point where Solution's mix fraction reaches 1.
            DrawRich(); if (module == 4 && motion >= 2) { running = false; T(animateLabel, ""); }
        }
        /// <summary>
        /// Takes the next pooled image, activates it and resets its rotation so rotations left over
        /// from earlier Line calls do not carry over. round chooses the disc sprite; otherwise the
        /// sprite is cleared for a plain rectangle.
        /// </summary>
        private Image Shape(float x, float y, float w, float h, Color color, bool round = false)
        {
            Image image = visualShapes[shapeCount++]; image.gameObject.SetActive(true);
            var rect = image.rectTransform; rect.anchoredPosition = new Vector2(x, y); rect.sizeDelta = new Vector2(w, h); rect.localRotation = Quaternion.identity;
            image.sprite = round ? disc : null; image.color = color; return image;
        }
        /// <summary>
        /// Takes the next pooled caption; the box height is fixed at 55 while the width and font
        /// size vary, and the tint defaults to white.
        /// </summary>
        private void Text(string text, float x, float y, float w = 260, float size = 23, Color? tint = null)
        {
            var tmp = visualCaptions[captionCount++]; tmp.gameObject.SetActive(true); tmp.rectTransform.anchoredPosition = new Vector2(x, y);
            tmp.rectTransform.sizeDelta = new Vector2(w, 55); tmp.fontSize = size; tmp.color = tint ?? Color.white; T(tmp, text);
        }
        /// <summary>
        /// Draws a segment as a thin rectangle centred on the midpoint, as long as the segment and
        /// rotated by its angle. From (0,0) to (10,10) it is centred at (5,5), about 14.1 long, and
        /// turned 45 degrees.
        /// </summary>
        private void Line(float x, float y, float x2, float y2, Color color, float thickness = 3)
        {
            Vector2 d = new Vector2(x2 - x, y2 - y);
            Shape((x + x2) / 2, (y + y2) / 2, d.magnitude, thickness, color).rectTransform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        }
        private void Arrow(float x, float y, float end, float ey, Color c)
        {
            // The two barbs start at the tip and end 13 units back along the shaft and 8 units to
            // either side, using the unit direction a and its perpendicular p.
            Line(x, y, end, ey, c, 4); Vector2 a = new Vector2(end - x, ey - y).normalized, p = new Vector2(-a.y, a.x), e = new Vector2(end, ey), q = e - a * 13 + p * 8, r = e - a * 13 - p * 8;
            Line(end, ey, q.x, q.y, c, 4); Line(end, ey, r.x, r.y, c, 4);
        }
        /// <summary>
        /// Each atom uses three pooled shapes: a shadow offset by (2,-3), the coloured body and a
        /// small highlight. A caption is added only when symbol is non-empty.
        /// </summary>
        private void Atom(float x, float y, string symbol, Color c, float diameter = 34)
        {
            Shape(x + 2, y - 3, diameter, diameter, new Color(0, 0, 0, .40f), true);
            Shape(x, y, diameter, diameter, c, true);
            Shape(x - diameter * .18f, y + diameter * .20f, diameter * .22f, diameter * .14f, new Color(1, 1, 1, .45f), true);
            if (symbol != "") Text(symbol, x, y, diameter + 18, diameter * .48f, new Color(.04f, .08f, .13f));
        }
        /// <summary>
        /// An O with two H atoms placed 18 units to either side and 16 above, each bond drawn
        /// before the atoms so the atoms cover it.
        /// </summary>
        private void Water(float x, float y, float scale = 1)
        {
            Line(x, y, x - 18 * scale, y + 16 * scale, muted, 4); Line(x, y, x + 18 * scale, y + 16 * scale, muted, 4);
            Atom(x, y, "O", oxygen, 29 * scale); Atom(x - 18 * scale, y + 16 * scale, "H", hydrogen, 19 * scale); Atom(x + 18 * scale, y + 16 * scale, "H", hydrogen, 19 * scale);
        }
        /// <summary>
        /// A diatomic molecule: two atoms 30 units apart joined by a thick bond.
        /// </summary>
        private void Pair(float x, float y, string s, Color c) { Line(x - 15, y, x + 15, y, muted, 6); Atom(x - 15, y, s, c, 30); Atom(x + 15, y, s, c, 30); }
        /// <summary>
        /// Four H atoms 31 units out along the axes, with the carbon drawn last so it sits on top
        /// of the bonds.
        /// </summary>
        private void Methane(float x, float y)
        {
            foreach (Vector2 p in new[] { new Vector2(-31, 0), new Vector2(31, 0), new Vector2(0, -31), new Vector2(0, 31) }) { Line(x, y, x + p.x, y + p.y, muted, 3); Atom(x + p.x, y + p.y, "H", hydrogen, 23); }
            Atom(x, y, "C", carbon, 34);
        }
        private void CO2(float x, float y) { Line(x - 34, y, x + 34, y, muted, 7); Atom(x, y, "C", carbon); Atom(x - 36, y, "O", oxygen); Atom(x + 36, y, "O", oxygen); }
        /// <summary>
        /// The liquid rectangle sits on the bottom: its centre is h × level / 2 above the base, so
        /// level 0 gives a zero-height fill. Only the left wall, the floor and the right wall are
        /// drawn, leaving the top open.
        /// </summary>
        private void Vessel(float x, float y, float w, float h, float level = .6f, Color? liquid = null)
        {
            float innerW = w - 8, innerH = h * level, lx = x, ly = y - h / 2 + innerH / 2;
            Shape(lx, ly, innerW, innerH, liquid ?? new Color(.08f, .45f, .60f, .30f));
            Line(x - w / 2, y + h / 2, x - w / 2, y - h / 2, muted, 4); Line(x - w / 2, y - h / 2, x + w / 2, y - h / 2, muted, 4); Line(x + w / 2, y - h / 2, x + w / 2, y + h / 2, muted, 4);
        }
        /// <summary>
        /// A fixed 540 × 284 background with a title near its top; the layouts use x = -285 and 285
        /// for two side-by-side panels.
        /// </summary>
        private void Panel(float x, string title) { Shape(x, 0, 540, 284, new Color(.02f, .105f, .16f)); Text(title, x, 116, 510, 24, aqua); }
        /// <summary>
        /// Redraws when re-enabled, but only if the pool exists, since DrawRich writes into it.
        /// </summary>
        private void OnEnable() { if (richVisual && visualShapes != null && visualShapes.Length > 0) DrawRich(); }
        /// <summary>
        /// Rebuilds the whole scene: it resets the pool counters, hides plain-layout elements,
        /// draws the lesson's scene and then deactivates every pooled item that was not used this
        /// time.
        /// </summary>
        public void DrawRich()
        {
            // Resetting both counters to zero is what lets each redraw reuse the same pooled
            // objects from the start.
            if (!richVisual || visualShapes == null) return; captionCount = shapeCount = 0;
            // When a formula label exists, the TEX equation is hidden and the equation is shown as
            // rich text instead.
            if (formulaLabel) { T(formulaLabel, PrettyEquation(Current.eq)); equation.gameObject.SetActive(false); }
            // The jump-to-start and jump-to-end buttons appear only for the lessons whose slider
            // Update advances.
            if (beginStage) { bool staged = module == 0 || module == 3 || module == 6 || module == 7 || module == 8; beginStage.gameObject.SetActive(staged); endStage.gameObject.SetActive(staged); }
            plot.gameObject.SetActive(false);
            foreach (RectTransform token in tokens) token.gameObject.SetActive(false); leftFill.transform.parent.gameObject.SetActive(false); rightFill.transform.parent.gameObject.SetActive(false);
            // visualModule and visualExample normally match the current lesson, but the quiz
            // lesson redirects them below.
            int visualModule = module, visualExample = examples.value; float visualT = first.value / Mathf.Max(1, first.maxValue);
            if (module == 9)
            {
                // The quiz lesson finds which lesson array holds the current Case and draws that
                // lesson's scene at a fixed 65 percent progress. If no array contains it, the
                // scene falls back to module 9, which no switch case handles, so nothing is drawn.
                for (int m = 0; m < ChapterSevenContent.Lessons.Length; m++) { int idx = Array.IndexOf(ChapterSevenContent.Lessons[m], Current); if (idx >= 0) { visualModule = m; visualExample = idx; break; } }
                visualT = .65f;
            }
            // Play is hidden where there is no animation: the counting, structure and quiz
            // lessons.
            if (animate) animate.gameObject.SetActive(module != 2 && module != 5 && module != 9);
            if (module == 5)
            {
                // Chain examples expose one meaningful student control. Other
                // sequence examples intentionally have no hidden/junk slider.
                firstRow.SetActive(visualExample == 3);
                // The chain example narrows the slider to 1 to 6 whole monomers, matching the
                // clamp in Special.
                if (visualExample == 3) { first.minValue = 1; first.maxValue = 6; first.wholeNumbers = true; T(firstLabel, "দেখানো মনোমারের সংখ্যা: " + N(first.value)); }
                T(observation, Current.why);
            }
            // Each scene method receives the example index, and the progress-based ones also
            // receive visualT.
            switch (visualModule)
            {
                case 0: Changes(visualExample, visualT); break; case 1: Heat(visualExample); break; case 2: Oxidation(visualExample); break; case 3: Electrons(visualExample, visualT); break;
                case 4: Solution(visualExample); break; case 5: Special(visualExample, visualT); break; case 6: Everyday(visualExample, visualT); break; case 7: Rate(visualExample); break; case 8: Equilibrium(visualExample); break;
            }
            // Pooled items beyond what was drawn are deactivated so leftovers from a larger
            // earlier scene disappear.
            for (int i = shapeCount; i < visualShapes.Length; i++) visualShapes[i].gameObject.SetActive(false);
            for (int i = captionCount; i < visualCaptions.Length; i++) visualCaptions[i].gameObject.SetActive(false);
        }
        /// <summary>
        /// Converts a TeX-like equation into TextMeshPro rich text. Commands are replaced first,
        /// and then subscripts and superscripts are turned into tags.
        /// </summary>
        private static string PrettyEquation(string tex)
        {
            // Any \xrightarrow{...} with its label becomes a plain arrow followed by a fixed heat
            // label.
            string s = Regex.Replace(tex, "\\\\xrightarrow\\{[^}]*\\}", " → (তাপ) ");
            // _n is replaced before the regexes so a polymer subscript is tagged even though it is
            // a letter, not a digit.
            s = s.Replace("_n", "<sub>n</sub>").Replace("\\rightleftharpoons", " ⇌ ").Replace("\\rightarrow", " → ").Replace("\\Delta", "Δ").Replace("\\cdot", "·").Replace("\\;|\\;coating", " | আবরণ").Replace("\\,", " ");
            // The passes run in this order: braced subscripts, digit subscripts, braced
            // superscripts, then a single + or - superscript. For example, H_2SO_4 becomes
            // H<sub>2</sub>SO<sub>4</sub>, and Fe^{2+} becomes Fe<sup>2+</sup>.
            return Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(s, "_\\{([^}]+)\\}", "<sub>$1</sub>"), "_(\\d+)", "<sub>$1</sub>"), "\\^\\{([^}]+)\\}", "<sup>$1</sup>"), "\\^([+-])", "<sup>$1</sup>");
        }
        /// <summary>
        /// Side-by-side before-and-after scenes for the change lessons; p is the slider fraction
        /// that blends particle positions or switches the shown state.
        /// </summary>
        private void Changes(int e, float p)
        {
            Panel(-285, "আগে - কণার কাছ থেকে দেখো"); Panel(285, "এখন - স্লাইডার বদলে তুলনা করো");
            // Examples 0 and 1 draw six water molecules: a fixed grid on the left, and on the
            // right positions that blend from the same grid towards wobbling, spread-out ones as p
            // rises. Example 0 also fills the right vessel up to .35 of its height.
            if (e < 2)
            {
                Vessel(-285, -3, 430, 172, .05f); Vessel(285, -3, 430, 172, e == 0 ? .35f * p : 0);
                for (int i = 0; i < 6; i++)
                {
                    float lx = -420 + i % 3 * 130, ly = -42 + i / 3 * 65; Water(lx, ly, .75f);
                    // The motion term adds sine jitter only to the target positions, so at p = 0
                    // the molecules are still and at p = 1 they move fully.
                    float gx = Mathf.Lerp(i % 3 * 130 - 135, i % 3 * 151 - 151 + Mathf.Sin(motion + i) * 15, p), gy = e == 0 ? Mathf.Lerp(-42 + i / 3 * 65, -45 + i % 2 * 40 + Mathf.Sin(motion * 2 + i) * 10, p) : Mathf.Lerp(-42 + i / 3 * 65, -50 + i / 3 * 115 + Mathf.Sin(motion * 3 + i) * 15, p); Water(285 + gx, gy, .75f);
                }
                Text(e == 0 ? "বরফ: নির্দিষ্ট বিন্যাস" : "পানি: কাছাকাছি অণু", -285, -117, 500, 21); Text(e == 0 ? "গলে গেলে অণুর অবস্থান বদলায়" : "বাষ্পে অণুর দূরত্ব বাড়ে", 285, -117, 510, 21);
                Text("প্রতি অণুতেই ১টি O ও ২টি H - নতুন পদার্থ নয়", 0, -162, 1050, 22, gold);
            }
            else if (e == 2)
            {
                Methane(-425, 0); Pair(-265, 40, "O", oxygen); Pair(-265, -45, "O", oxygen); Text("CH4 + 2O2", -285, -112, 500, 24);
                // The reaction is shown as all-or-nothing: reactants below p = .5 and products at
                // or above it.
                if (p < .5f) { Methane(140, 0); Pair(310, 40, "O", oxygen); Pair(310, -45, "O", oxygen); Text("বিক্রিয়া শুরুর আগে", 285, -112, 260, 23); } else { CO2(150, 0); Water(335, 48); Water(335, -47); Text("CO2 + 2H2O", 285, -112, 260, 23); }
                Text("পরমাণু একই: C = ১, H = ৪, O = ৪; বন্ধন ও পদার্থ বদলায়", 0, -162, 1100, 22, gold);
            }
            else if (e == 3)
            {
                Vessel(-285, -5, 425, 170, .65f); Vessel(285, -5, 425, 170, .65f);
                // Eight ions alternate between the two kinds; the right copies blend from a tight
                // 4 × 2 lattice to spacing of 100 horizontally and 85 vertically.
                for (int i = 0; i < 8; i++) { bool na = i % 2 == 0; Atom(-330 + i % 4 * 31, -53 + i / 4 * 31, na ? "Na+" : "Cl−", na ? aqua : gold, 30); float sx = Mathf.Lerp(-45 + i % 4 * 31, -160 + i % 4 * 100, p), sy = Mathf.Lerp(-53 + i / 4 * 31, -48 + i / 4 * 85, p); Atom(285 + sx, sy, na ? "Na+" : "Cl−", na ? aqua : gold, 32); }
                Text("স্ফটিকে আয়নের জালিকা", -285, -117, 510, 21); Text("পানিতে আয়ন ছড়িয়ে পড়ে", 285, -117, 510, 21); Text("পানি সরালে লবণ ফেরত পাওয়া যায়; আয়নগুলো হারায় না", 0, -162, 1100, 22, gold);
            }
            else
            {
                // The fallback example draws a bare nail on the left and one whose rust grows with
                // p on the right.
                Nail(-285, 0, 0, false); Nail(285, 0, p, false); Text("ধূসর লোহা", -285, -117, 260, 23); Text("বাদামি নতুন পদার্থ: মরিচা", 285, -117, 510, 22); Text("লোহা + অক্সিজেন + পানি → জলযুক্ত আয়রন অক্সাইড", 0, -162, 1100, 22, gold);
            }
        }
        /// <summary>
        /// Draws either open and closed vessel scenes (examples 0 and 1) or an energy diagram
        /// (examples 2 and up).
        /// </summary>
        private void Heat(int e)
        {
            // In the heat lesson the multiplier slider is shown only for the energy examples.
            if (module == 1) firstRow.SetActive(e >= 2);
            if (e < 2)
            {
                Panel(-285, e == 0 ? "খোলা পাত্র" : "বদ্ধ পাত্র"); Panel(285, "বিক্রিয়ার দিক");
                Vessel(-285, -10, 320, 170, 0);
                if (e == 0) { Shape(-285, -77, 220, 30, muted); Text("CaCO3 / CaO", -285, -77, 235, 18, new Color(.02f, .1f, .15f)); }
                if (e == 1) Line(-445, 75, -125, 75, muted, 5);
                for (int i = 0; i < 4; i++)
                {
                    // Gas particles rise in a loop: motion × 28 plus a per-particle offset,
                    // wrapped to 160 units, so each one climbs from -30 to 130 and then restarts.
                    float lift = -30 + Mathf.Repeat(motion * 28 + i * 32, 160f);
                    string gas = e == 0 ? "CO2" : (i == 3 ? "I2" : i == 1 ? "H2" : "HI");
                    Atom(-385 + i * 63, e == 0 ? lift : Mathf.Sin(motion + i) * 37, gas, e == 0 ? gold : aqua, 33);
                }
                if (e == 0) { Arrow(0, 20, 510, 20, gold); Text("CaCO3 → CaO + CO2", 285, 60, 510, 27); Text("CO2 বাইরে চলে যায়", 285, -50, 510, 25); }
                else { Arrow(70, 30, 490, 30, aqua); Arrow(490, -30, 70, -30, gold); Text("H2 + I2", 110, 70, 200, 23); Text("2HI", 455, 70, 140, 23); Text("দুই দিকেই বিক্রিয়া সম্ভব", 285, -85, 520, 24); }
                Text(e == 0 ? "এখানে CO2 বেরিয়ে যাওয়ায় বিপরীত বিক্রিয়া নগণ্য" : "বদ্ধ অবস্থায় উৎপাদ থেকেও বিক্রিয়ক তৈরি হতে পারে", 0, -162, 1100, 22, gold);
            }
            else
            {
                // For the exothermic case (example 2) the reactant level sits high at 75 and the
                // product level low at -70; any other example swaps them, and the ΔH arrow is
                // drawn from reactants to products.
                bool exo = e == 2; Text("শক্তিস্তর", -455, 143, 190, 23, aqua); Arrow(-500, -105, -500, 108, muted); Line(-435, exo ? 75 : -70, -235, exo ? 75 : -70, aqua, 8); Line(40, exo ? -70 : 75, 240, exo ? -70 : 75, gold, 8);
                Text("বিক্রিয়ক", -335, exo ? 111 : -108, 200, 23); Text("উৎপাদ", 140, exo ? -108 : 111, 200, 23); Arrow(-110, exo ? 75 : -70, -110, exo ? -70 : 75, oxygen); Text(exo ? "ΔH < ০" : "ΔH > ০", -85, 0, 180, 25, oxygen);
                Vessel(415, 5, 175, 145, 0); Text("পরিবেশ", 415, 115, 230, 24, aqua);
                // Three heat dots travel between x = 260 and 475, outward when exothermic and
                // inward otherwise, each offset by a third of a cycle.
                for (int i = 0; i < 3; i++) { float q = Mathf.Repeat(motion * .4f + i * .32f, 1); Atom(Mathf.Lerp(exo ? 260f : 475f, exo ? 475 : 260, q), -48 + i * 45, "", gold, 17); }
                Arrow(exo ? 270 : 500, -99, exo ? 500 : 270, -99, gold); Text(exo ? "তাপ বাইরে যায়" : "তাপ ভিতরে আসে", 410, -140, 275, 22, gold);
                Text("তাপের পরিমাণ = সমীকরণের ΔH × বিক্রিয়ার গুণক", -160, -164, 735, 20, muted);
            }
        }
        /// <summary>
        /// Draws a three-box board showing known contribution, unknown and total charge, with
        /// worksheet hints that follow the explanation step.
        /// </summary>
        private void Oxidation(int e)
        {
            // One entry per counting example, indexed by example, so examples beyond 11 would
            // index past the end.
            string[] regular = { "১ − ৮", "২ − ৮", "−৮", "+৪", "+২", "+১", "+১", "০", "১ − ৬", "২ − ১৪", "২ − ৬", "−১" };
            string unknown = regular[e]; Text("চার্জের হিসাবের বোর্ড", 0, 143, 1000, 27, aqua);
            // Example 3 has a +1 total, example 2 has -2, and every other example totals zero.
            string[] headings = { "জানা অংশ", "অজানা অংশ", "মোট চার্জ" }; string known2 = e == 3 ? "+১" : e == 2 ? "−২" : "০";
            // Each row mirrors the learner worksheet: known contributions,
            // one variable contribution, then their algebraic sum.
            for (int i = 0; i < 3; i++) { Shape(-360 + i * 360, 25, 310, 156, new Color(.04f, .20f, .27f)); Text(headings[i], -360 + i * 360, 70, 295, 25, aqua); }
            // Examples 4, 5, 7, 9 and 10 show the unknown term as 2x; the others show a single x.
            Text(unknown, -360, 10, 300, 29); Text(e == 4 || e == 5 || e == 7 || e == 9 || e == 10 ? "২x" : "x", 0, 10, 300, 35, gold); Text(known2, 360, 10, 300, 35); Text("+", -180, 20, 60, 37); Text("=", 180, 20, 60, 37);
            // Before step 2 a generic hint is shown; from step 2 on, the case's worked solution
            // appears.
            Text(step < 2 ? "ধাপ ১: পরিচিত জারণ সংখ্যা বসাও; পরমাণু সংখ্যা দিয়ে গুণ করো" : Current.working, 0, -92, 1090, 25, gold);
            Text(step == 3 ? "উত্তর: " + Signed(Current.number) + " - একই নিয়মে নতুন যৌগ চেষ্টা করো" : "জানা অংশে চিহ্নসহ সব জারণ সংখ্যার অবদান যোগ করো", 0, -151, 1110, 21, muted);
        }
        /// <summary>
        /// Approximates a circle with 32 straight segments of π/16 radians each, which together
        /// make 2π.
        /// </summary>
        private void Ring(float x, float y, float radius, Color c) { for (int i = 0; i < 32; i++) { float a = i * Mathf.PI / 16, b = (i + 1) * Mathf.PI / 16; Line(x + Mathf.Cos(a) * radius, y + Mathf.Sin(a) * radius, x + Mathf.Cos(b) * radius, y + Mathf.Sin(b) * radius, c, 2); } }
        /// <summary>
        /// Draws the donor and acceptor with electrons moving across; example 5 instead shows a
        /// decomposition with no change in oxidation numbers and returns early.
        /// </summary>
        private void Electrons(int e, float p)
        {
            if (e == 5)
            {
                Panel(-285, "বিযোজনের আগে");
                Panel(285, "বিযোজনের পরে");
                Text("CaCO3", -285, 24, 460, 43, aqua);
                Text("CaO + CO2", 285, 24, 510, 42, gold);
                Text("Ca +২  |  C +৪  |  O −২", -285, -65, 510, 23);
                Text("Ca +২  |  C +৪  |  O −২", 285, -65, 510, 23);
                Text("কোনো জারণ সংখ্যা বদলায়নি → এটি নন-রেডক্স", 0, -162, 1100, 24, gold);
                return;
            }
            string[] red = { "2Na", "Zn", "2Fe²+", "পানির O", "2Mg" }, ox = { "Cl2", "Cu²+", "Cl2", "পানির H", "O2" };
            string[] after = { "2Na+", "Zn²+", "2Fe³+", "O2", "2Mg²+" }, after2 = { "2Cl−", "Cu", "2Cl−", "2H2", "2O²−" };
            // Examples 3 and 4 transfer four electrons and the others two, matching the count
            // printed at the bottom.
            int electrons = e == 3 || e == 4 ? 4 : 2;
            Shape(-360, 10, 177, 177, new Color(.03f, .26f, .29f), true); Shape(360, 10, 177, 177, new Color(.30f, .17f, .09f), true); Ring(-360, 10, 101, aqua); Ring(360, 10, 101, gold);
            Text("ইলেকট্রন দাতা - বিজারক", -350, 132, 450, 23, aqua); Text("ইলেকট্রন গ্রহীতা - জারক", 350, 132, 450, 23, gold);
            // Formulas switch to their after state once the slider passes 85 percent.
            Text(p < .85f ? red[e] : after[e], -360, 24, 245, 36, aqua); Text(p < .85f ? ox[e] : after2[e], 360, 24, 245, 36, gold);
            // Electron arrows are spread over 76 units: with 2 electrons they sit at y = -36 and
            // 40, and with 4 they are about 25.3 apart. Every electron sits at the same x, which
            // moves from -202 to 202 with p.
            for (int i = 0; i < electrons; i++) { float y = -36 + i * (76f / Math.Max(1, electrons - 1)); Arrow(-205, y, 205, y, new Color(.22f, .40f, .46f)); Atom(Mathf.Lerp(-202f, 202f, p), y, "e−", gold, 26); }
            Text("জারণ: ত্যাগ", -360, -108, 310, 25); Text("বিজারণ: গ্রহণ", 360, -108, 310, 25); Text("দেওয়া ও নেওয়া ইলেকট্রন সমান: " + N(electrons) + "টি  •  স্লাইডারে স্থানান্তর দেখো", 0, -162, 1100, 23, gold);
        }
        /// <summary>
        /// Shows two reagent beakers and the mixed beaker. The numbers match Refresh's module 4
        /// branch, and the quiz lesson uses fixed amounts of 5.
        /// </summary>
        private void Solution(int e)
        {
            // p is the mixing fraction: it grows with motion over 2 seconds while running and is 1
            // when the animation is stopped.
            float r1 = module == 9 ? 5 : first.value, r2 = module == 9 ? 5 : second.value; int n = e == 3 ? 2 : 1; float z = Mathf.Min(r1, r2 / n); float p = running ? Mathf.Clamp01(motion / 2) : 1;
            string ion = e == 0 ? "H+" : e == 1 ? "Ag+" : e == 2 ? "Ba²+" : "Fe²+", ion2 = e == 0 || e == 3 ? "OH−" : e == 1 ? "Cl−" : "SO4²−";
            Text("মেশানোর আগে", -343, 143, 415, 24, aqua); Text("মেশানোর পরে - দ্রবণের ভিতর", 250, 143, 590, 24, gold);
            Vessel(-450, -5, 190, 198, .74f); Vessel(-225, -5, 190, 198, .74f); Vessel(295, -5, 445, 198, .74f);
            Arrow(-82, 0, 47, 0, gold);
            // One ball per rounded-up millimole, capped at 10 per beaker and laid out three per
            // row.
            for (int i = 0; i < Mathf.CeilToInt(r1); i++) if (i < 10) Atom(-506 + i % 3 * 55, -55 + i / 3 * 37, ion, aqua, 32);
            for (int i = 0; i < Mathf.CeilToInt(r2); i++) if (i < 10) Atom(-281 + i % 3 * 55, -55 + i / 3 * 37, ion2, gold, 32);
            // Leftover balls follow the larger remainder. With r1 = 5, r2 = 6 and n = 2, z = 3, so
            // the remainders are 2 and 0 and 2 balls are drawn; r1 > z picks the first ion's
            // label.
            int extra = Mathf.CeilToInt(Mathf.Max(r1 - z, r2 - z * n));
            // Leftovers are drawn five per row, with at most 10 shown.
            for (int i = 0; i < extra; i++) if (i < 10) Atom(134 + i % 5 * 78, -5 + i / 5 * 35, r1 > z ? ion : ion2, r1 > z ? aqua : gold, 31);
            for (int i = 0; i < 4; i++) { float x = 150 + i * 95, y = 25; string spectator = i % 2 == 0 ? "Na+" : e == 3 ? "SO4²−" : e == 1 ? "NO3−" : "Cl−"; Atom(x, y, spectator, muted, 31); }
            // Neutralisation draws up to 8 ion pairs that close in as p rises and become water at
            // p ≥ .65. The other examples draw four precipitate flakes per product unit, up to 40
            // in rows of 14, falling from y = 20 to the bottom.
            if (e == 0) for (int i = 0; i < Mathf.CeilToInt(z); i++) { if (i >= 8) break; float x = 158 + i % 4 * 89, y = -53 + i / 4 * 50; if (p < .65f) { Atom(x - 25 * (1 - p), y, "H+", aqua, 24); Atom(x + 25 * (1 - p), y, "OH−", gold, 24); } else Water(x, y, .65f); }
            else { for (int i = 0; i < Mathf.CeilToInt(z * 4); i++) if (i < 40) Shape(116 + i % 14 * 27, Mathf.Lerp(20, -86 + i / 14 * 15, p), 24, 13, e == 3 ? new Color(.34f, .66f, .40f) : hydrogen, true); string precipitate = e == 2 ? "BaSO4 ↓" : e == 1 ? "AgCl ↓" : "Fe(OH)2 ↓"; Text(precipitate, 295, -60, 310, 23, e == 3 ? aqua : gold); }
            Text(N(r1) + " মিলিমোল", -450, -126, 210, 21); Text(N(r2) + " মিলিমোল", -225, -126, 210, 21); Text("দর্শক আয়ন দ্রবণেই থাকে", 295, -126, 500, 21, muted);
            Text(e == 0 ? "H+ ও OH− জোড়ায় পানি হয়; বাড়তি আয়ন দ্রবণে রয়ে যায়" : "অদ্রবণীয় কঠিন নিচে জমে; বাড়তি বিক্রিয়ক দ্রবণে থাকে", 0, -168, 1100, 22, gold);
        }
        /// <summary>
        /// Structure comparisons drawn per example; only example 3 reads the slider, and p is not
        /// used in the drawing.
        /// </summary>
        private void Special(int e, float p)
        {
            Panel(-285, "আগের গঠন"); Panel(285, "পরের গঠন");
            if (e == 0)
            {
                Atom(-380, 0, "Si", gold, 48); for (int i = 0; i < 4; i++) { float a = i * Mathf.PI / 2, x = -380 + Mathf.Cos(a) * 64, y = Mathf.Sin(a) * 64; Line(-380, 0, x, y, muted, 3); Atom(x, y, "Cl", aqua, 32); } Text("+ 4H2O", -165, 0, 190, 30);
                Atom(255, 0, "Si", gold, 48); for (int i = 0; i < 4; i++) { float a = i * Mathf.PI / 2, x = 255 + Mathf.Cos(a) * 65, y = Mathf.Sin(a) * 65; Line(255, 0, x, y, muted, 3); Atom(x, y, "OH", oxygen, 34); } Text("+ 4HCl", 433, 0, 185, 28); Text("পানি বিক্রিয়ক: Si–Cl-এর পরিবর্তে Si–OH গঠন", 0, -163, 1100, 23, gold);
            }
            else if (e == 1)
            {
                Shape(-285, 0, 108, 110, hydrogen); Text("CuSO4", -285, -90, 400, 25); Shape(285, 0, 108, 110, nitrogen);
                for (int i = 0; i < 5; i++) { float a = i * Mathf.PI * 2 / 5; Water(285 + Mathf.Cos(a) * 112, Mathf.Sin(a) * 76, .63f); }
                Text("৫টি কেলাস পানির অণু", 285, -110, 500, 23); Text("সাদা নিরুদক লবণ → নীল স্ফটিক; পানি:লবণ = ৫:১", 0, -163, 1100, 23, gold);
            }
            else if (e == 2)
            {
                Text("NH4+   [O–C≡N]−", -285, 14, 520, 32, aqua);
                Text("H2N–C(=O)–NH2", 285, 14, 520, 32, gold);
                Text("অ্যামোনিয়াম সায়ানেট", -285, -78, 510, 23);
                Text("ইউরিয়া", 285, -78, 510, 23);
                Text("দুই পাশেই C₁H₄N₂O₁; পরমাণুর সংখ্যা একই, সংযোগ আলাদা", 0, -163, 1120, 23, gold);
            }
            else if (e == 3)
            {
                // The monomer count is read from the slider and clamped to 1 to 6, because the
                // left grid has room for two rows of three.
                int n = Mathf.Clamp(Mathf.RoundToInt(first.value), 1, 6);
                for (int i = 0; i < n; i++)
                {
                    float cx = -476 + i % 3 * 179, cy = 40 - i / 3 * 95;
                    Line(cx - 20, cy - 3, cx + 20, cy - 3, aqua, 3); Line(cx - 20, cy + 3, cx + 20, cy + 3, aqua, 3);
                    for (int side = 0; side < 2; side++)
                    {
                        float x = cx + (side == 0 ? -20 : 20);
                        for (int h = 0; h < 2; h++) { float hx = x + (side == 0 ? -15 : 15), hy = cy + (h == 0 ? -27 : 27); Line(x, cy, hx, hy, muted, 2); Shape(hx, hy, 13, 13, hydrogen, true); }
                        Atom(x, cy, "C", carbon, 25);
                    }
                }
                // The chain holds two carbons per monomer. The spacing is capped at 43 but shrinks
                // so the chain fits about 440 units; the division is integer, so for 12 carbons it
                // is 440 / 11 = 40. startX centres the chain on x = 285.
                int carbons = 2 * n; float spacing = Mathf.Min(43, 440 / Mathf.Max(1, carbons - 1)); float startX = 285 - (carbons - 1) * spacing / 2;
                // Carbons alternate between y = 15 and -6 to form a zigzag, and each is linked to
                // the previous one; every carbon gets two hydrogens, one above and one below.
                for (int i = 0; i < carbons; i++) { float x = startX + i * spacing, y = i % 2 == 0 ? 15 : -6; if (i > 0) Line(x - spacing, i % 2 == 0 ? -6 : 15, x, y, gold, 3); for (int h = 0; h < 2; h++) { float hy = y + (h == 0 ? -35 : 35); Line(x, y, x, hy, muted, 2); Shape(x, hy, 13, 13, hydrogen, true); } Atom(x, y, "C", carbon, 25); }
                // Short stubs at both chain ends suggest the chain continues beyond the part
                // shown.
                Line(startX - 23, 15, startX - 12, 15, gold, 3); Line(startX + (carbons - 1) * spacing + 12, -6, startX + (carbons - 1) * spacing + 23, -6, gold, 3);
                Text("সাদা বিন্দু: H; প্রতি C-এর সঙ্গে ২টি H", 285, -85, 535, 21);
                Text("দ্বিবন্ধন", -285, -120, 500, 22, aqua); Text("একক বন্ধনে দীর্ঘ শৃঙ্খল", 285, -120, 530, 22, gold); Text("দ্বিবন্ধনের একটি বন্ধন খুলে পাশের এককের সঙ্গে যুক্ত হয়; শৃঙ্খলের অংশ দেখানো", 0, -163, 1120, 21, gold);
            }
        }
        /// <summary>
        /// A gray nail with a head; coat adds two side strips, and rust draws round(rust × 16)
        /// brown spots, three per row, so rust 0.5 gives 8.
        /// </summary>
        private void Nail(float x, float y, float rust, bool coat) { Shape(x, y, 28, 137, muted); Shape(x, y + 61, 83, 15, muted); if (coat) { Shape(x - 18, y, 8, 137, aqua); Shape(x + 18, y, 8, 137, aqua); } for (int i = 0; i < Mathf.RoundToInt(rust * 16); i++) Shape(x - 9 + i % 3 * 9, y - 55 + i / 3 * 21, 12, 16, new Color(.65f, .24f, .09f), true); }
        /// <summary>
        /// Everyday examples: example 2 compares three metals, examples 0 and 1 compare four rust
        /// conditions, example 3 shows respiration and any other example shows neutralisation.
        /// </summary>
        private void Everyday(int e, float p)
        {
            if (e == 2)
            {
                float[] xs = { -370, 0, 370 }; string[] names = { "অনাবৃত লোহা", "জিঙ্ক-প্রলেপিত লোহা", "অ্যালুমিনিয়াম" };
                for (int i = 0; i < 3; i++)
                {
                    Text(names[i], xs[i], 138, 355, 23, aqua); Shape(xs[i], 0, 130, 145, i == 2 ? hydrogen : muted);
                    // Only the bare iron rusts, with up to 16 spots in rows of four as p grows;
                    // the coated and aluminium blocks get a three-sided outline instead.
                    if (i == 0) for (int j = 0; j < 16f * p; j++) Shape(xs[i] - 55 + j % 4 * 35, -57 + j / 4 * 38, 24, 25, new Color(.65f, .24f, .09f), true);
                    else { Line(xs[i] - 69, -75, xs[i] - 69, 75, i == 1 ? gold : aqua, 10); Line(xs[i] + 69, -75, xs[i] + 69, 75, i == 1 ? gold : aqua, 10); Line(xs[i] - 69, 75, xs[i] + 69, 75, i == 1 ? gold : aqua, 10); }
                    Text(i == 0 ? "ঝুরঝুরে মরিচা" : i == 1 ? "জিঙ্কের প্রলেপ" : "সংলগ্ন Al2O3 স্তর", xs[i], -115, 355, 23, i == 0 ? oxygen : gold);
                }
                conditionRow.SetActive(false);
                T(observation, Current.why);
                Text("মরিচা ভিতরের লোহা রক্ষা করে না; অক্ষত প্রলেপ/অক্সাইড স্তর বাধা দেয়", 0, -169, 1120, 21, gold);
            }
            else if (e < 2)
            {
                string[] names = { "পানি + অক্সিজেন", "পানি নেই", "অক্সিজেন নেই", "অক্ষত আবরণ" };
                // Four fixed vessels, with the caption for the selected condition highlighted. The
                // dry vessel has no liquid, only the first nail rusts with p, the third gets an
                // oil layer and the fourth a coating.
                for (int i = 0; i < 4; i++) { float x = -425 + i * 285; Text(names[i], x, 137, 278, 22, i == condition.value ? gold : aqua); Vessel(x, -8, 226, 207, i == 1 ? 0 : .55f); Nail(x, -10, i == 0 ? p : 0, i == 3); if (i == 2) { Shape(x, 3, 218, 10, gold); Text("ফোটানো পানি + তেল", x, 96, 260, 17); } Text(i == 0 ? "মরিচা বাড়ে" : "ক্ষয় বাধাপ্রাপ্ত", x, -133, 280, 21, i == 0 ? oxygen : muted); }
                Text(e == 2 ? "লোহার এই তুলনার পাশাপাশি: Al₂O₃ স্তর Al-কে, জিঙ্কের প্রলেপ Fe-কে রক্ষা করে" : "একই লোহা ও সময় - শুধু পরিবেশ/আবরণ বদলেছে", 0, -176, 1130, 20, gold);
            }
            else if (e == 3)
            {
                Text("কোষে শ্বসন", -310, 139, 460, 25, aqua); Shape(-310, 0, 290, 177, new Color(.04f, .26f, .27f), true); Text("গ্লুকোজ + O2", -310, 10, 285, 29); Arrow(-135, 0, 40, 0, gold); CO2(180, 30); Water(335, 35);
                for (int i = 0; i < 3; i++) { Arrow(390, -10 + i * 42, 515, -10 + i * 42, gold); } Text("শক্তি মুক্ত হয়", 410, -105, 340, 24, gold); Text("CO2 ও পানি তৈরি; দৃশ্যমান আগুন ছাড়াও শক্তি মুক্ত হয়", 0, -163, 1100, 24, gold);
            }
            else
            {
                Panel(-285, "প্রশমনের আগে"); Panel(285, "প্রশমনের পরে"); Text("Mg(OH)2 + 2HCl", -285, 10, 510, 32, aqua); Water(220, 5); Water(350, 5); Text("MgCl2 + 2H2O", 285, -85, 520, 29, gold); Text("প্রতি Mg(OH)2-এর ২টি OH−, ২টি H+ প্রশমিত করে", 0, -163, 1100, 23, gold);
            }
        }
        /// <summary>
        /// Draws the two reaction vessels and a graph of both curves with a time marker. Module 9
        /// fixes the time at 45 seconds.
        /// </summary>
        private void Rate(int e)
        {
            // Uses the same constants as Refresh's module 7 branch, so the numbers and the drawing
            // agree.
            float s = module == 9 ? 45 : first.value; float k2 = condition.value == 0 ? .025f : .055f;
            // Both amounts use 100(1 - e^(-k s)); the normal one always uses .025, so the two
            // match when condition 0 is selected.
            float a1 = 100 * (1 - Mathf.Exp(-.025f * s)), a2 = 100 * (1 - Mathf.Exp(-k2 * s));
            Text("একই পরিমাণ লিমিটিং বিক্রিয়ক", -290, 146, 530, 24, aqua);
            Vessel(-432, -12, 190, 191, .57f); Vessel(-175, -12, 190, 191, .57f); Text("স্বাভাবিক", -432, 109, 215, 22, aqua); Text("নির্বাচিত শর্ত", -175, 109, 240, 22, gold);
            // Each vessel's solid shrinks with its collected fraction, never below a base width of
            // 8. Bubbles loop over 132 units and show only below f × 150; the selected condition's
            // bubbles move faster (52 against 24) unless condition 0 is chosen.
            for (int k = 0; k < 2; k++) { float x = k == 0 ? -432 : -175, f = (k == 0 ? a1 : a2) / 100; Shape(x, -79, 88 * (1 - f) + 8, 24, muted); for (int i = 0; i < 8; i++) { float o = Mathf.Repeat(motion * (k == 0 ? 24 : condition.value == 0 ? 24 : 52) + i * 22, 132); if (o < f * 150) Shape(x - 55 + i % 3 * 52, -67 + o, 12, 12, k == 0 ? aqua : gold, true); } Text(N(k == 0 ? a1 : a2) + " একক", x, -130, 230, 21); }
            float x0 = 25, y0 = -100, w = 495, h = 210; Arrow(x0, y0, x0 + w + 13, y0, muted); Arrow(x0, y0, x0, y0 + h + 6, muted);
            Text("সংগৃহীত গ্যাস (আপেক্ষিক একক)", 285, 145, 540, 21, aqua);
            Text("০", x0 - 15, y0 - 20, 40, 18); Text("১০০", x0 - 29, y0 + h, 65, 18); Text("সময় (সেকেন্ড)", 315, -136, 360, 21); Text("১০০", x0 + w, y0 - 20, 90, 18);
            // Each curve uses 40 segments sampled at x = 2.5, 5 … 100 seconds, with y scaled to
            // the graph height h.
            for (int c = 0; c < 2; c++) { float prev = 0; for (int i = 1; i <= 40; i++) { float x = i * 2.5f, y = 1 - Mathf.Exp(-(c == 0 ? .025f : k2) * x); Line(x0 + (i - 1) * w / 40, y0 + prev * h, x0 + i * w / 40, y0 + y * h, c == 0 ? aqua : gold, 3); prev = y; } }
            // The marker maps seconds to the axis as s / 100 × w, so 40 seconds sits 40 percent
            // across.
            Line(x0 + s / 100 * w, y0, x0 + s / 100 * w, y0 + h, new Color(1, 1, 1, .4f), 2); Text("নীল: স্বাভাবিক  •  কমলা: নির্বাচিত শর্ত  •  রেখার ঢাল = হার", 0, -173, 1100, 21, gold);
        }
        /// <summary>
        /// Shows molecules in a closed vessel and forward and reverse rate curves. The shift table
        /// and constants match Refresh's module 8 branch.
        /// </summary>
        private void Equilibrium(int e)
        {
            int n = condition.value; bool ammonia = e == 0; int s = n == 6 ? -1 : n == 5 ? 1 : n == 4 ? (ammonia ? -1 : 0) : n == 3 ? (ammonia ? 1 : 0) : n == 2 ? (ammonia ? 1 : -1) : n == 1 ? (ammonia ? -1 : 1) : 0;
            // The quiz lesson fixes the time at 75; a catalyst raises only the approach constant.
            float t = module == 9 ? 75 : first.value, mark = condition.value == 7 ? .13f : .055f, eq = .5f + s * .22f;
            Text("বদ্ধ ব্যবস্থায় দুই দিকেই বিক্রিয়া", -270, 146, 570, 23, aqua); Vessel(-290, -2, 450, 193, 0); Line(-515, 94, -65, 94, muted, 4);
            // The number of groups shown as product, from 0 to 4, grows towards 2 + s. At t = 40
            // with s = +1 and no catalyst, .889 × 3 ≈ 2.67, which rounds to 3.
            int count = Mathf.Clamp(Mathf.RoundToInt((1 - Mathf.Exp(-mark * t)) * (2 + s)), 0, 4);
            // Product groups get two molecules each. Reactant groups get one N2 plus three H2 in
            // the ammonia system, or N2 and O2 otherwise. k is a running index that places them
            // six per row.
            int k = 0; for (int i = 0; i < 4; i++) { int count2 = i < count ? 2 : ammonia ? 4 : 2; for (int j = 0; j < count2; j++) { float x = -482 + k % 6 * 70, y = -58 + k / 6 * 55; Atom(x + Mathf.Sin(motion + k) * 3, y, i < count ? (ammonia ? "NH3" : "NO") : (j == 0 ? "N2" : ammonia ? "H2" : "O2"), i < count ? gold : aqua, 30); k++; } }
            Arrow(-480, 112, -118, 112, aqua); Arrow(-118, -119, -480, -119, gold);
            float x0 = 30, y0 = -98, w = 483, h = 204; Arrow(x0, y0, x0 + w + 12, y0, muted); Arrow(x0, y0, x0, y0 + h + 8, muted); Text("সম্মুখ ও বিপরীত বিক্রিয়ার হার", 285, 146, 560, 23, aqua);
            // The forward curve decays from eq + .4 towards eq and the reverse curve rises from 0
            // towards eq, so they meet at eq.
            for (int c = 0; c < 2; c++) { float prev = c == 0 ? eq + .4f : 0; for (int i = 1; i <= 40; i++) { float x = i * 2.5f, y = c == 0 ? eq + .4f * Mathf.Exp(-mark * x) : eq * (1 - Mathf.Exp(-mark * x)); Line(x0 + (i - 1) * w / 40, y0 + prev * h, x0 + i * w / 40, y0 + y * h, c == 0 ? aqua : gold, 3); prev = y; } }
            // The time marker uses the same t / 100 × w mapping as the rate graph.
            Line(x0 + t / 100 * w, y0, x0 + t / 100 * w, y0 + h, new Color(1, 1, 1, .35f), 2); Text("সময় →  (গুণগত চিত্র)", 290, -135, 470, 20); Text("সবুজ: সম্মুখ  |  সোনালি: বিপরীত", 285, 117, 550, 18, muted);
            Text(s == 0 ? "সাম্যের অবস্থান অপরিবর্তিত" : s > 0 ? "সাম্য ডানে → উৎপাদ বাড়ে" : "সাম্য বামে → বিক্রিয়ক বাড়ে", -285, -159, 575, 22, gold); Text("হার সমান হলেও দুই বিক্রিয়া চলতে থাকে", 300, -170, 570, 21, gold);
        }
    }
}
