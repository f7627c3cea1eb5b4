/*
 * Two lab modules, each a small state machine in which Advance and Alternate change fields, then
 * call Pulse and Refresh. Refresh rebuilds every text, the liquid colour, the particle tokens and
 * the marker from the current state and the selected sample. ReactionLab steps through fixed
 * stages and picks its text by sample. WaterLab keeps numeric indicators that each slider-chosen
 * treatment changes, until all fall below one and evaluation is allowed. Restart resets fields
 * before Setup and Refresh, so the display starts at step one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry.ChapterNine
{
    public sealed class ReactionLab : LabModule
    {
        /// <summary>
        /// Declaration order matters because Alternate and Refresh compare states with &lt; and
        /// &gt;=.
        /// </summary>
        public enum State { Selected, Predicted, Reacted, Confirmed }
        [SerializeField] State state;
        /// <summary>
        /// Only sample 1 can toggle this, and it switches the lime-water text and the token count.
        /// </summary>
        bool excess;
        /// <summary>
        /// Equations and Observations are indexed by sample, so both must stay aligned with the six
        /// Names.
        /// </summary>
        static readonly string[] Equations = { "Mg + 2HCl → MgCl₂ + H₂↑", "CaCO₃ + 2HCl → CaCl₂ + H₂O + CO₂↑", "CuO + 2HCl → CuCl₂ + H₂O", "Cu²⁺ + 2OH⁻ → Cu(OH)₂↓", "Fe³⁺ + 3OH⁻ → Fe(OH)₃↓", "NH₄⁺ + OH⁻ → NH₃↑ + H₂O" };
        static readonly string[] Observations = { "বর্ণহীন গ্যাস উৎপন্ন। ভার্চুয়াল পরীক্ষায় হাইড্রোজেনের পরিচয় পাওয়া যায়।", "CO₂ চুনের পানিকে ঘোলা করে। অতিরিক্ত CO₂-তে আবার স্বচ্ছ হতে পারে।", "কালো কঠিন ক্ষারক দ্রবীভূত হয়ে লবণ ও পানি দেয়; গ্যাস হয় না।", "হালকা নীল Cu(OH)₂ অধঃক্ষেপ পড়ে।", "লালচে বাদামি Fe(OH)₃ অধঃক্ষেপ পড়ে।", "উৎপন্ন NH₃ ভেজা লাল লিটমাস নীল করে। গন্ধ শুঁকে পরীক্ষা নয়।" };
        protected override string[] Names { get { return new[] { "Mg + এসিড", "CaCO₃ + এসিড", "CuO + এসিড", "Cu²⁺ + ক্ষার", "Fe³⁺ + ক্ষার", "NH₄⁺ + ক্ষার" }; } }
        public override void Restart() { state = State.Selected; excess = false; Setup("০৪ / বিক্রিয়ার গোয়েন্দা", 0f, 1f, 0, false); Refresh(); }
        /// <summary>
        /// Each call moves exactly one stage. Entering Confirmed asks a question whose first option
        /// depends on the sample. At Confirmed it returns early, skipping Pulse and Refresh.
        /// </summary>
        public override void Advance() { if (state == State.Selected) state = State.Predicted; else if (state == State.Predicted) state = State.Reacted; else if (state == State.Reacted) { state = State.Confirmed; Ask(sample == 1 ? "চুনের পানি ঘোলা হওয়ার কারণ?" : sample == 3 || sample == 4 ? "তলায় জমা কঠিন পদার্থটি কী?" : "নোটবুকের সমীকরণে কী সংরক্ষিত থাকে?", sample == 1 ? "CaCO₃ অধঃক্ষেপ" : sample == 3 || sample == 4 ? "অদ্রবণীয় হাইড্রক্সাইড" : "প্রতিটি মৌলের পরমাণু", "সবসময় হাইড্রোজেন", "কোনোটিই নয়", 0); } else return; Pulse(); Refresh(); }
        /// <summary>
        /// Only acts from Reacted onward and only for sample 1.
        /// </summary>
        public override void Alternate() { if (state < State.Reacted || sample != 1) return; excess = !excess; Pulse(); Refresh(); }
        public override void Refresh()
        {
            // done covers both Reacted and Confirmed. The slider is always disabled in this lab.
            bool done = state >= State.Reacted; control.interactable = false; Text(sliderLabel, "পরীক্ষা সম্পূর্ণ ভার্চুয়াল • বিকারক মুখে/হাতে নয়");
            // state == 0 means Selected. The two flags are true before Confirmed, and once done
            // for sample 1, which matches when Advance and Alternate have an effect.
            Protocol(state == 0 ? "১ / নমুনা বেছে সম্ভাব্য ফল মনে মনে অনুমান করো।" : state == State.Predicted ? "২ / পরিমিত বিকারক যোগ করো।" : state == State.Reacted ? "৩ / পর্যবেক্ষণ করো, তারপর পরিচয় যাচাই করো।" : "৪ / প্রমাণের সঙ্গে সিদ্ধান্ত মিলিয়ে দাও।", state == 0 ? "অনুমান করেছি" : state == State.Predicted ? "বিকারক যোগ" : "পরিচয় যাচাই", "CO₂: কম / অতিরিক্ত", state < State.Confirmed, done && sample == 1);
            Text(equation, done ? Equations[sample] : "নমুনা → বিকারক → পর্যবেক্ষণ → সিদ্ধান্ত"); Text(observation, done ? Observations[sample] + (sample == 1 ? excess ? " এখন অতিরিক্ত CO₂: ঘোলাটে ভাব কমছে।" : " এখন অল্প CO₂: সাদা ঘোলাটে অবস্থা।" : "") : "প্রতিটি নলের ফল এক নয়: গ্যাস, অধঃক্ষেপ, অথবা কঠিন পদার্থের দ্রবীভবন।");
            // The notebook note is lime water for sample 1, charge balancing for 3 or 4, and
            // ammonia for 5. Samples 0 and 2 get atom counting.
            Text(notebook, "ল্যাব নোটবুক\n\n" + (done ? Equations[sample] : "প্রথমে বিক্রিয়া ঘটাও।") + "\n\n" + (sample == 1 ? "চুনের পানির পরীক্ষা:\nCa(OH)₂ + CO₂\n→ CaCO₃↓ + H₂O\n\nঅতিরিক্ত CO₂:\nCaCO₃ + CO₂ + H₂O\n→ Ca(HCO₃)₂\n\nদ্রবণীয় বাইকার্বনেটের জন্য ঘোলা ভাব দূর হয়।" : (sample == 3 || sample == 4 ? "আধান মিলিয়ে সহগ বসাও।\nCu²⁺: দুই OH⁻ লাগে\nFe³⁺: তিন OH⁻ লাগে\n\nদ্রবণীয় আয়ন থেকে অদ্রবণীয় কঠিন তৈরি হয়।" : (sample == 5 ? "NH₃ + H₂O ⇌ NH₄⁺ + OH⁻\n\nOH⁻ থাকার কারণে ভেজা লাল লিটমাস নীল হয়।" : "পরমাণু গণনা করো:\nবিক্রিয়ার আগে ও পরে প্রতিটি মৌলের সংখ্যা সমান।\n\nএসিড + ধাতু → লবণ + H₂\nএসিড + কার্বনেট → লবণ + পানি + CO₂\nএসিড + ক্ষারক অক্সাইড → লবণ + পানি"))) + "\n\nরং ও গোলক প্রতীকী; সময় ত্বরান্বিত।");
            // Sample 3 is light blue, 4 is reddish brown, 2 is teal, and 0, 1 and 5 use Neutral.
            Color c = sample == 3 ? new Color(.35f, .75f, 1) : sample == 4 ? new Color(.65f, .23f, .1f) : sample == 2 ? new Color(.1f, .7f, .65f) : Neutral;
            Liquid(done ? c : new Color(.4f, .6f, .68f), .65f);
            // The token count is 0 before the reaction. After it, sample 1 shows 32 without excess
            // and 0 with it, samples 3 and 4 show 32, sample 2 shows 0, and samples 0 and 5 show
            // 14. For samples 1, 3 and 4, active particles are squeezed into a low band: y=5
            // becomes 0.2+0.6=0.8.
            int n = done ? (sample == 1 ? (excess ? 0 : 32) : (sample == 3 || sample == 4 ? 32 : (sample == 2 ? 0 : 14))) : 0; Tokens(n, sample == 1 ? Color.white : c, sample == 1 ? Color.white : c, 1f); if (done && (sample == 3 || sample == 4 || sample == 1)) foreach (Transform p in particles) if (p.gameObject.activeSelf) { Vector3 pos = p.localPosition; pos.y = .2f + pos.y * .12f; p.localPosition = pos; } Marker(new Vector3(3f, done ? 2.2f : .35f, 0f));
        }
    }

    public sealed class WaterLab : LabModule
    {
        public enum State { Collected, Tested, Treating, Evaluated }
        [SerializeField] State state;
        /// <summary>
        /// These are indicator values that treatments zero or shift. Resolved needs every one of
        /// them below 1.
        /// </summary>
        [SerializeField] float hardness, solids, microbes, organic, metal, acidity;
        /// <summary>
        /// While this is empty, Refresh shows the default observation instead.
        /// </summary>
        string last = "";
        static readonly string[] Treatments = { "ফুটানো", "Na₂CO₃ যোগ", "তলানি + কণা ফিল্টার", "জীবাণুনাশ", "জৈব শোধন", "নির্দিষ্ট ধাতু অপসারণ", "চুনাপাথরে প্রশমন" };
        protected override string[] Names { get { return new[] { "অস্থায়ী খরতা", "স্থায়ী খরতা", "জৈব দূষণ", "ধাতু দূষণ", "এসিড বৃষ্টি" }; } }
        /// <summary>
        /// Samples 0 and 1 start with hardness 200. Sample 2 starts with solids 80, microbes 100
        /// and organic 100. Sample 3 starts with metal 100, and sample 4 with acidity 100. Refresh
        /// indexes Treatments with the slider value, so it must stay within 0 to 6.
        /// </summary>
        public override void Restart() { state = State.Collected; hardness = sample < 2 ? 200 : 0; solids = sample == 2 ? 80 : 0; microbes = sample == 2 ? 100 : 0; organic = sample == 2 ? 100 : 0; metal = sample == 3 ? 100 : 0; acidity = sample == 4 ? 100 : 0; last = ""; Setup("০৫ / পানি উদ্ধার অভিযান", 0, 6, 0f, true); Refresh(); }
        public override void Advance()
        {
            // The first Advance only records the test and applies no treatment.
            if (state == 0) { state = State.Tested; Pulse(); Refresh(); return; }
            if (state == State.Evaluated) return;
            // Casting to int truncates the slider value. Every later Advance re-enters Treating
            // and applies one step.
            state = State.Treating; int t = (int)control.value;
            // Boiling turns hardness into solids only for sample 0, for example moving 200 from
            // hardness to solids. Sample 1's hardness survives boiling.
            if (t == 0) { microbes = 0; if (sample == 0 && hardness > 0) { solids += hardness; hardness = 0; } last = "ফুটানো জীবাণু কমায়। স্থায়ী খরতা ও দ্রবীভূত ধাতু দূর করে না।"; }
            else if (t == 1) { solids += hardness; hardness = 0; last = "কার্বনেট যোগে খরতার আয়ন অধঃক্ষেপে পরিণত। এবার কঠিন কণা পৃথক করতে হবে।"; }
            else if (t == 2) { solids = 0; last = "কণা ফিল্টার কঠিন তলানি সরায়; দ্রবীভূত আয়ন বা সব জীবাণু সরায় না।"; }
            else if (t == 3) { microbes = 0; last = "জীবাণুনাশ হয়েছে; জৈব পদার্থ ও ধাতু থেকে যায়।"; }
            else if (t == 4) { organic = 0; solids += 20; last = "জৈব শোধনে অক্সিজেনের চাহিদা কমে। উৎপন্ন কঠিন বর্জ্যও পৃথক করো।"; }
            else if (t == 5) { metal = 0; last = "নির্দিষ্ট ধাতুর জন্য উপযুক্ত শোধন প্রযুক্তি ব্যবহার হয়েছে। সাধারণ ফিল্টার এর বিকল্প নয়।"; }
            else if (t == 6) { if (acidity > 0) { acidity = 0; hardness += 40; } last = "এসিড প্রশমিত; ক্যালসিয়াম আয়নের জন্য খরতা বাড়তে পারে। উৎসে SOₓ/NOₓ কমানোও জরুরি।"; }
            // Runs even when the chosen step changed nothing. For example, in sample 4 liming
            // gives acidity 0 and hardness 40, carbonate then moves the 40 into solids, and
            // filtering clears the solids, leaving everything resolved.
            Pulse(); Refresh();
        }
        /// <summary>
        /// The threshold is below 1, not exactly zero.
        /// </summary>
        bool Resolved { get { return hardness < 1f && solids < 1f && microbes < 1f && organic < 1f && metal < 1f && acidity < 1f; } }
        public override void Alternate()
        {
            if (state < State.Treating || state == State.Evaluated) return;
            // Unresolved water leaves the state unchanged and skips Refresh.
            if (!Resolved) { Text(feedback, "কিছু সূচক এখনও বেশি। নোটবুক দেখে আরেকটি শোধন ধাপ বেছে নাও।"); return; }
            state = State.Evaluated; Ask("পানি স্বচ্ছ হলেই কি পানযোগ্য নিশ্চিত?", "হ্যাঁ", "না, উপযুক্ত পরীক্ষা প্রয়োজন", "শুধু রংই যথেষ্ট", 1); Refresh();
        }
        public override void Refresh()
        {
            // The slider only works between Tested and Evaluated.
            bool tested = state >= State.Tested; int i = (int)control.value; control.interactable = tested && state < State.Evaluated; Text(sliderLabel, "শোধন ধাপ: " + Treatments[i]);
            Protocol(state == 0 ? "১ / সংগৃহীত পানির সূচক পরীক্ষা করো।" : state == State.Evaluated ? "৪ / ফলের সীমাবদ্ধতা ব্যাখ্যা করো।" : "২–৩ / স্লাইডারে পদ্ধতি বেছে প্রয়োগ করো; সব সূচক পুনরায় দেখো।", state == 0 ? "নমুনা পরীক্ষা" : "পদ্ধতি প্রয়োগ", "ফল মূল্যায়ন", state < State.Evaluated, state >= State.Treating && state < State.Evaluated);
            // The equation follows the slider position, not the last applied step.
            string eq = i == 0 ? "Ca(HCO₃)₂ → CaCO₃↓ + CO₂↑ + H₂O" : (i == 1 ? "CaCl₂ + Na₂CO₃ → CaCO₃↓ + 2NaCl" : (i == 6 ? "CaCO₃ + 2H⁺ → Ca²⁺ + CO₂ + H₂O" : "নমুনা → পৃথক শোধন ধাপ → পুনঃপরীক্ষা")); Text(equation, eq);
            // BOD and COD scale with organic, so organic 100 gives BOD 30 and COD 50.
            Text(notebook, "ল্যাব নোটবুক\n\n" + (tested ? "খরতা ≈ " + F(hardness, "0.###") + " mg/L (CaCO₃)\nকঠিন কণা: " + F(solids, "0.###") + "\nজীবাণু সূচক: " + F(microbes, "0.###") + "\nধাতু সূচক: " + F(metal, "0.###") + "\nঅম্লতা সূচক: " + F(acidity, "0.###") + "\n\nBOD = " + F(organic * .3f, "0.###") + " mg O₂/L\nCOD = " + F(organic * .5f, "0.###") + " mg O₂/L" : "পরীক্ষার আগে পাঠ অজানা।") + "\n\nBOD: জীবাণুর জৈব পদার্থ ভাঙতে অক্সিজেনের চাহিদা।\nCOD: রাসায়নিক জারণের অক্সিজেন সমতুল্য।\n\nশিক্ষামূলক আদর্শ মডেল: ধাপে সম্পূর্ণ অপসারণ ধরা হয়েছে। সূচকগুলো বাস্তব পানযোগ্যতার সনদ নয়।\n\nদ্রবীভূত NaCl এই খরতার সূচকে পড়ে না।");
            // Liquid darkens with (solids+organic)/200, clamped, so sample 2 starts at 0.9. Tokens
            // are the indicator sum divided by 12, clamped to 40, so sample 0 starts with 16. The
            // marker's x is -3.7+1.22i, so i=6 gives 3.62.
            Text(observation, string.IsNullOrEmpty(last) ? "স্বচ্ছ পানিতেও দ্রবীভূত দূষক থাকতে পারে। পরীক্ষা ছাড়া শোধনের সঠিক ধাপ বেছে নেওয়া যায় না।" : last); Liquid(Color.Lerp(Neutral, new Color(.55f, .34f, .12f), Mathf.Clamp01((solids + organic) / 200f)), .65f); Tokens(tested ? Mathf.Clamp((int)((hardness + solids + metal + organic + microbes + acidity) / 12f), 0, 40) : 0, new Color(.7f, .4f, .2f), new Color(.9f, .75f, .15f), 1f); Marker(new Vector3(-3.7f + i * 1.22f, 2.8f, 0f));
        }
    }
}
