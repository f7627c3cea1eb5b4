/*
 * Simulates a limiting-reactant run for the first two species of a reaction from
 * EquationConceptLab's shared table. Slider values, in grams or moles, are turned into moles and
 * divided by their coefficients, and the smaller quotient becomes the extent. That extent sets the
 * maximum products and the leftovers. Run animates progress from 0 to 1 in Update, and Refresh
 * redraws everything from the sliders and progress. Every input change goes through Changed, which
 * stops and rewinds the run.
 */
using System;
using System.Globalization;
using System.Linq;
using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;
using Time = UnityEngine.Time;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;

namespace WellaLio.Chemistry.ChapterSix
{
    public class LimitingConceptLab : MonoBehaviour
    {
        public TMP_Dropdown reaction, unit;
        public Slider[] quantities;
        public TMP_InputField[] inputs;
        public TMP_Text[] inputLabels;
        public TMP_Text[] vesselLabels;
        public Image[] vesselFills;
        public GameObject[] vessels;
        public TMP_Text explanation, status, results, feedback, runLabel;
        public TEXDraw equation;
        public Button run, reset, exactRatio;
        bool bound, running;
        float progress;

        EquationConceptLab.Reaction R { get { return EquationConceptLab.Reactions[reaction.value]; } }
        static string N(double n) { return MoleCountMathController.Number(n); }
        static void T(TMP_Text t, string s) { MoleCountMathController.Set(t, s); }
        /// <summary>
        /// Unit index 1 means grams, so the value is divided by molar mass; otherwise it is already
        /// moles.
        /// </summary>
        double Moles(int i) { return quantities[i].value / (unit.value == 1 ? R.masses[i] : 1); }

        void Start()
        {
            if (bound) return;
            bound = true;
            reaction.onValueChanged.AddListener(_ => Defaults());
            unit.onValueChanged.AddListener(_ => Defaults());
            // Bengali digits are mapped to ASCII by their offset from the Bengali zero before
            // invariant parsing. A finite value within the slider range is written to the slider,
            // whose listener calls Changed; anything else shows a range message. The field is then
            // rewritten from the slider either way.
            for (int b = 0; b < 2; b++) { int j = b; quantities[b].onValueChanged.AddListener(_ => Changed()); inputs[b].onEndEdit.AddListener(s => { for(int c=0;c<10;c++)s=s.Replace((char)('০'+c),(char)('0'+c));double value; if(double.TryParse(s,NumberStyles.Float,CultureInfo.InvariantCulture,out value) && !double.IsNaN(value) && !double.IsInfinity(value) && value>=0 && value<=quantities[j].maxValue)quantities[j].value=(float)value;else T(feedback,"শূন্য থেকে "+N(quantities[j].maxValue)+" পর্যন্ত মান লেখো।"); inputs[j].SetTextWithoutNotify(N(quantities[j].value)); }); }
            reset.onClick.AddListener(Defaults);
            // Puts the reactants in exact coefficient proportion. The first reactant's moles are
            // kept unless the second slider's maximum cannot supply c1/c0 times as much. For water
            // in moles at 4 and 4, min(4, 10·2/1) = 4, giving 4 mol H2 and 2 mol O2. Values are
            // set without notify, so Changed runs once.
            exactRatio.onClick.AddListener(() => { double extent=Math.Min(Moles(0),quantities[1].maxValue/(unit.value==1?R.masses[1]:1)*R.correct[0]/R.correct[1]);quantities[0].SetValueWithoutNotify((float)(extent*(unit.value==1?R.masses[0]:1)));quantities[1].SetValueWithoutNotify((float)(extent*R.correct[1]/R.correct[0]*(unit.value==1?R.masses[1]:1)));Changed(); });
            run.onClick.AddListener(() => { progress = 0; running = true; Refresh(); });
            Defaults();
        }
        void OnDisable() { running = false; }
        void Update()
        {
            if (!running) return;
            // Progress spans three seconds of scaled time and stops the run on reaching 1.
            progress = Mathf.Min(1, progress + Time.deltaTime / 3);
            if (progress >= 1) running = false;
            Refresh();
        }
        void Changed() { running = false; progress = 0; T(feedback, ""); Refresh(); }
        public void Defaults()
        {
            for (int b = 0; b < 2; b++) { quantities[b].minValue = 0; quantities[b].maxValue = unit.value == 1 ? 200 : 10; quantities[b].SetValueWithoutNotify(unit.value == 1 ? (b == 0 ? 5 : 75) : (b == 0 ? 4 : 4)); }
            Changed();
        }
        public void Refresh()
        {
            var r = R; double n0 = Moles(0), n1 = Moles(1);
            // Quotients tell how many reaction units each reactant supplies. For water with 5 g H2
            // and 75 g O2, 2.5 mol gives e0 = 1.25 and 2.34375 mol gives e1 = 2.34375. So H2 is
            // limiting, 2.5 mol H2O forms, and 1.09375 mol O2 remains.
            double e0 = n0 / r.correct[0], e1 = n1 / r.correct[1];
            // The tolerance is relative to the larger quotient, with a floor of 1, so rounding
            // after gram conversion still counts as equal.
            double extent = Math.Min(e0, e1); bool tie = Math.Abs(e0 - e1) <= 1e-6 * Math.Max(1, Math.Max(e0, e1));
            bool done = progress >= 1;
            Func<int, string> I = i => (r.correct[i] == 1 ? "" : r.correct[i].ToString()) + r.formulas[i];
            equation.text = "$" + I(0) + " + " + I(1) + "\\rightarrow " + string.Join(" + ", Enumerable.Range(2, r.formulas.Length - 2).Select(I)) + "$";
            for (int b = 0; b < 2; b++) { T(inputLabels[b], r.formulas[b] + "-এর পরিমাণ (" + (unit.value == 1 ? "গ্রাম" : "মোল") + ")"); inputs[b].SetTextWithoutNotify(N(quantities[b].value)); }
            T(explanation, "সমীকরণ অনুযায়ী প্রয়োজনীয় মোলের অনুপাত:\n" + N(r.correct[0]) + " : " + N(r.correct[1]) + "\n\nকেবল ভর বা মোল কম দেখেই সিদ্ধান্ত নিও না। প্রতিটির মোলকে তার সহগ দিয়ে ভাগ করো।");
            T(runLabel, running ? "বিক্রিয়া চলছে…" : done ? "আবার চালাও" : "বিক্রিয়া চালাও"); run.interactable = !running;
            // A common scale that is at least 1 and at least every starting reactant amount and
            // every final product amount.
            double drawMax = Math.Max(1, Math.Max(Math.Max(n0, n1), extent * r.correct.Max()));
            for (int b = 0; b < 5; b++)
            {
                bool has = b < r.formulas.Length; vessels[b].SetActive(has);
                if (has)
                {
                    // Reactants drain and products fill linearly with progress; reactant amounts
                    // are clamped at zero.
                    double remaining = b < 2 ? Math.Max(0, (b == 0 ? n0 : n1) - extent * r.correct[b] * progress) : extent * r.correct[b] * progress;
                    RectTransform rt = vesselFills[b].rectTransform; rt.anchorMin = Vector2.zero; rt.anchorMax = new Vector2(1, (float)(remaining / drawMax)); rt.offsetMin = rt.offsetMax = Vector2.zero;
                    vesselFills[b].color = b < 2 ? new Color(.2f, .8f, .9f) : new Color(.45f, .9f, .55f);
                    T(vesselLabels[b], r.formulas[b] + "\n" + N(remaining) + " মোল\n" + N(remaining * r.masses[b]) + " গ্রাম");
                }
            }
            // When the run is done, extent 0 and tie are checked before naming the reactant with
            // the smaller quotient as limiting.
            T(status, running ? "বিক্রিয়ক কমছে, উৎপাদ বাড়ছে…" : done ? extent == 0 ? "একটি বা উভয় বিক্রিয়ক নেই; উৎপাদ তৈরি হয়নি।" : tie ? "দুই বিক্রিয়ক একসঙ্গে শেষ হয়েছে; কোনো উদ্বৃত্ত নেই।" : r.formulas[e0 < e1 ? 0 : 1] + " আগে শেষ হয়েছে — এটিই লিমিটিং বিক্রিয়ক।" : "আগে অনুমান করো: কোন বিক্রিয়ক শেষ হবে? তারপর বিক্রিয়া চালাও।");
            if (done) T(results, "মোল ÷ সহগ: " + r.formulas[0] + " = " + N(e0) + "; " + r.formulas[1] + " = " + N(e1) + "\nসর্বাধিক উৎপাদ:\n" + string.Join("; ", Enumerable.Range(2, r.formulas.Length - 2).Select(i => r.formulas[i] + " = " + N(extent * r.correct[i]) + " মোল")) + "\nঅবশিষ্ট: " + r.formulas[0] + " = " + N(Math.Max(0, n0 - extent * r.correct[0])) + " মোল; " + r.formulas[1] + " = " + N(Math.Max(0, n1 - extent * r.correct[1])) + " মোল");
            else T(results, "");
        }
    }
}
