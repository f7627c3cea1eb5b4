/*
 * Drives the Chapter Six chemistry calculation screens in three parts: a category switcher, a
 * practice panel and a composition lab. ChapterSixMathModule shows one practice submodule at a
 * time and writes its progress caption. ChapterSixMathPractice sends the chosen category, mode,
 * choice, target and up to four input values to ChapterSixMathEngine, then shows the question,
 * checks the typed answer and reveals the worked solution and bars. CompositionConceptLab computes
 * mass percentages, empirical formulas and formula multiples for a fixed list of compounds and
 * redraws the whole panel on every control change.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry.ChapterSix
{
    public class ChapterSixMathModule : MonoBehaviour
    {
        public GameObject[] submodules;
        public Button[] categoryButtons;
        public TMP_Text[] categoryLabels;
        public void Start()
        {
            // Each listener captures its own copy x, so every button selects its own index and not
            // the final loop value.
            for (int i = 0; i < categoryButtons.Length; i++) { int x = i; categoryButtons[i].onClick.AddListener(() => Select(x)); }
            Select(0);
        }
        public void Select(int index)
        {
            // Selection is ignored for an out-of-range index or a button that has been made
            // non-interactable, so the current submodule stays shown.
            if (index < 0 || index >= submodules.Length || !categoryButtons[index].interactable) return;
            for (int i = 0; i < submodules.Length; i++) submodules[i].SetActive(i == index);
            for (int i = 0; i < categoryButtons.Length; i++) categoryButtons[i].GetComponent<Image>().color = i == index ? new Color(.035f,.38f,.44f) : new Color(.055f,.14f,.19f);
            // The caption is written to a "Progress" object found under the submodule's parent;
            // the one-based index goes through Bn before it is shown, and Categories supplies the
            // title for the same index.
            MoleCountMathController.Set(submodules[index].transform.parent.Find("Progress").GetComponent<TMP_Text>(), "উপমডিউল " + MoleCountMathController.Bn((index + 1).ToString()) + " / ১১  -  " + Categories[index]);
        }
        /// <summary>
        /// Eleven titles, listed in submodule order; Select uses the button index to pick a title,
        /// so this order must match submodules.
        /// </summary>
        public static readonly string[] Categories = new[] { "মোল সংখ্যা নির্ণয়", "আয়তন নির্ণয়", "অণু সংখ্যা নির্ণয়", "গ্যাসের মোলার আয়তন", "মোলারিটি ও ঘনমাত্রা", "মৌলের শতকরা সংযুতি", "শতকরা সংযুতি থেকে স্থূল সংকেত", "শতকরা সংযুতি থেকে আণবিক সংকেত", "মোল ও রাসায়নিক সমীকরণ", "লিমিটিং বিক্রিয়ক", "উৎপাদের শতকরা পরিমাণ" };
    }

    public class ChapterSixMathPractice : MonoBehaviour
    {
        public int category;
        public TMP_Dropdown modeDropdown, choiceDropdown, targetDropdown;
        public GameObject targetRow;
        public GameObject[] rows;
        public Slider[] sliders;
        public TMP_InputField[] inputs;
        public TMP_Text[] labels;
        public TMP_Text question, reason, answerLabel, feedback, resultLabel, steps, hint, solutionLabel, choiceLabel, visualCaption;
        public TexDrawLib.TEXDraw formula, substitution;
        public TMP_InputField answer;
        public Button checkButton, solutionButton, nextButton, resetButton;
        public GameObject solutionPanel;
        public Image[] bars;
        public TMP_Text[] barLabels;
        /// <summary>
        /// Serialized so a scene can preset the starting mode, choice and target that Start passes
        /// to Configure.
        /// </summary>
        [SerializeField] int mode, choice, target;
        [SerializeField] double[] values = new double[4];
        /// <summary>
        /// bound stops listeners being added twice, updating stops control callbacks from
        /// re-entering while code fills the controls, and showing holds whether the user asked to
        /// see the solution.
        /// </summary>
        bool bound, updating, showing;
        ChapterSixMathEngine.Spec spec;
        public ChapterSixMathEngine.Result Current { get; private set; }
        public int Mode { get { return mode; } }
        public int Choice { get { return choice; } }
        public int Target { get { return target; } }
        static void Set(TMP_Text t, string s) { MoleCountMathController.Set(t, s); }
        /// <summary>
        /// Greedy word wrap that keeps existing line breaks; a word longer than width is placed
        /// alone on its line without being split. Example at width 10, "ab cdefgh ij": "cdefgh"
        /// fits (2+1+6=9), then "ij" would reach 12, so it starts a new line.
        /// </summary>
        static string Wrap(string text, int width)
        {
            var r = new System.Text.StringBuilder(); int c = 0;
            foreach (string p in text.Split('\n')) { if (r.Length>0) r.Append('\n'); c=0; foreach (string w in p.Split(' ')) { if (c>0 && c+w.Length+1>width) {r.Append('\n');c=0;} if (c>0){r.Append(' ');c++;} r.Append(w); c+=w.Length; } }
            return r.ToString();
        }
        /// <summary>
        /// OnEnable runs before Start on first activation, when bound is still false, so the first
        /// Refresh comes from Configure here; later enables refresh with the state they already
        /// have.
        /// </summary>
        void Start() { if (bound) return; Bind(); Configure(category, mode, choice, target, null); }
        void OnEnable() { if (bound) Refresh(); }
        void Bind()
        {
            if (bound) return; bound = true;
            // Changing mode or choice resets target to 0, because the target list is rebuilt for
            // the new selection and the old index may not exist in it.
            modeDropdown.onValueChanged.AddListener(v => { if (!updating) Configure(category, v, choice, 0, null); });
            choiceDropdown.onValueChanged.AddListener(v => { if (!updating) Configure(category, mode, v, 0, null); });
            targetDropdown.onValueChanged.AddListener(v => { if (!updating) Configure(category, mode, choice, v, null); });
            for (int i = 0; i < 4; i++) { int j = i; inputs[i].onEndEdit.AddListener(text => Edit(j, text)); sliders[i].onValueChanged.AddListener(v => { if (!updating) { values[j]=v; Refresh(); } }); }
            checkButton.onClick.AddListener(Check); solutionButton.onClick.AddListener(() => Show(!showing));
            resetButton.onClick.AddListener(() => Configure(category, mode, choice, target, null));
            // Steps to the next mode of the current category and wraps to 0 after the last one,
            // keeping the current choice.
            nextButton.onClick.AddListener(() => Configure(category, (mode+1)%ChapterSixMathEngine.Modes(category).Length, choice, 0, null));
        }
        public void Configure(int cat, int method, int substance, int goal, double[] numbers)
        {
            // updating stays true while the dropdowns are filled, so their listeners do not call
            // Configure again.
            category=cat; mode=method; choice=substance; target=goal; showing=false; updating=true;
            Options(modeDropdown, ChapterSixMathEngine.Modes(cat), mode);
            // Category 8 with mode 8 is the coefficient task, so its choice list holds reaction
            // skeletons in place of the usual substance choices.
            Options(choiceDropdown, cat==8 && mode==8 ? ChapterSixMathEngine.Reactions.Select(ChapterSixMathEngine.Skeleton).ToArray() : ChapterSixMathEngine.Choices(cat), choice);
            Options(targetDropdown, ChapterSixMathEngine.Targets(cat, choice), target);
            spec = ChapterSixMathEngine.Describe(category, mode, choice, target);
            values = new double[4];
            // At most four values are filled: an explicit number wins, then the spec default, then
            // 0; a null numbers array means defaults only.
            for (int i = 0; i < Math.Min(4, spec.labels.Length); i++) values[i]=numbers!=null&&i<numbers.Length ? numbers[i] : i<spec.defaults.Length ? spec.defaults[i] : 0;
            updating=false; Refresh();
        }
        static void Options(TMP_Dropdown d, string[] list, int selected)
        { d.ClearOptions(); d.AddOptions(list.Select(Utilities.TextRenderSystem.MultiLangText.Process).ToList()); d.SetValueWithoutNotify(selected); d.RefreshShownValue(); }
        /// <summary>
        /// Unparsable text leaves the old value in place and shows a message, so one bad entry
        /// never clears the current problem.
        /// </summary>
        public void Edit(int i, string text) { if (updating) return; double n; if (!MoleCountMathController.Parse(text,out n)) { Set(feedback,"মান গ্রহণ করা হয়নি। শূন্য বা ধনাত্মক সংখ্যা লেখো; যেমন ৬.০২৩e২৩।"); return;} values[i]=n; Refresh(); }
        public void Refresh()
        {
            if (spec==null) spec = ChapterSixMathEngine.Describe(category,mode,choice,target);
            updating=true;
            // Slider range is 0 up to the largest of 1, the current value, and three times the
            // default (or 100 if there is no default), so the value always fits. Example: default
            // 2 and value 10 give a maximum of 10; value 0.5 gives 6.
            for (int i=0;i<4;i++){ rows[i].SetActive(i<spec.labels.Length); if(i<spec.labels.Length){Set(labels[i],spec.labels[i]); inputs[i].SetTextWithoutNotify(values[i].ToString("G10",System.Globalization.CultureInfo.InvariantCulture)); sliders[i].minValue=0;sliders[i].maxValue=(float)Math.Max(1,Math.Max(values[i],i<spec.defaults.Length?spec.defaults[i]*3:100)); sliders[i].SetValueWithoutNotify((float)values[i]);}}
            // The target row is shown only for the category and mode pairs listed here, including
            // every category from 8 upward except the coefficient task.
            targetRow.SetActive((category==1&&mode<3)||category==3||(category==2&&(mode==5||mode==7||mode==8||mode==9))||(category==5&&mode<2)||category>=8&&(category!=8||mode!=8));
            Set(choiceLabel, category>=8?"সমীকরণ নির্বাচন":category==6||category==7?"মৌল নির্বাচন":"পদার্থ নির্বাচন");
            // Only as many values as the spec has labels are evaluated, so unused rows never reach
            // the engine.
            Current = ChapterSixMathEngine.Evaluate(category,mode,choice,target,values.Take(spec.labels.Length).ToArray());
            Set(question,Wrap(spec.question,72)); Set(reason,Wrap(Current.valid?spec.reason:Current.error,66));
            foreach (TMP_Text t in new[]{question,reason,steps,feedback}) { t.enableWordWrapping=true; t.overflowMode=TextOverflowModes.Ellipsis; t.enableAutoSizing=true; t.fontSizeMin=18; t.fontSizeMax=t==reason?23:25; t.lineSpacing=12; }
            Set(answerLabel, spec.unit=="সংকেত"?"তোমার উত্তর (যেমন C6H12O6)":"তোমার উত্তর ("+spec.unit+")");
            bool balance = category==8 && mode==8; answer.gameObject.SetActive(true); if(balance) Set(answerLabel,"সহগগুলো লেখো (যেমন ১:২:১)");
            // Each refresh clears the typed answer and the feedback, and both buttons work only
            // when the engine reports a valid result.
            answer.SetTextWithoutNotify(""); Set(feedback,""); checkButton.interactable=solutionButton.interactable=Current.valid;
            Set(hint,"মান লিখে বা স্লাইডার টেনে দেখো। বড় সংখ্যায় e ব্যবহার করো।\nপরের ধরন বোতামে এই বিভাগের অন্য অঙ্ক পাবে।");
            formula.text = Current.valid ? Current.formula : ""; substitution.text = Current.valid ? Current.substitution : ""; Set(steps, Current.valid ? Current.steps : "");
            Show(showing);
            updating=false;
        }
        public void Show(bool value)
        {
            // The toggle label follows the requested state, while the panel opens only if there is
            // a valid result to show.
            showing=value; bool show=value&&Current!=null&&Current.valid; solutionPanel.SetActive(show); Set(solutionLabel,value?"সমাধান লুকাও":"ধাপে সমাধান");
            Set(resultLabel, show ? "উত্তর: "+(Current.answer??MoleCountMathController.Number(Current.value))+" "+(spec.unit=="সংকেত"?"":spec.unit) : "উত্তর = ?");
            // Bars are scaled against the largest bar value, with a tiny floor so all-zero bars
            // cannot cause division by zero; with no bars the scale is 1.
            double max = Current!=null && Current.bars.Length>0 ? Math.Max(Current.bars.Max(), 1e-40) : 1;
            for(int i=0;i<bars.Length;i++){bool on=show&&i<Current.bars.Length;bars[i].transform.parent.gameObject.SetActive(on);if(on){bars[i].fillAmount=(float)(Current.bars[i]/max);Set(barLabels[i],Current.barLabels[i]+": "+MoleCountMathController.Number(Current.bars[i]));}}
            Set(visualCaption, show && Current.bars.Length>0 ? (category==9 ? "তুলনা: মোল ÷ সহগ; ছোট মানটি সীমা নির্ধারণ করে" : category==6 || category==7 ? "স্থূল সংকেতে মৌলগুলোর পরমাণুর অনুপাত" : "শতাংশের তুলনা") : (show ? "মান বদলে ফলের পরিবর্তন দেখো।" : "সমাধান দেখার আগে নিজে হিসাব করো।"));
        }
        public void Check()
        {
            // Coefficient tasks and formula answers are compared as normalized strings; numeric
            // answers pass within 0.5% of the expected value, or must be exactly 0 when 0 is
            // expected. Example: expected 2.5 accepts anything from 2.4875 to 2.5125.
            if (Current==null||!Current.valid) return; bool ok; if (category==8 && mode==8) ok=ChapterSixMathEngine.NormalizeCoefficients(answer.text)==Current.answer; else if(Current.answer!=null) ok=ChapterSixMathEngine.NormalizeFormula(answer.text)==Current.answer; else { double n; if(!MoleCountMathController.Parse(answer.text,out n)) { Set(feedback,"সঠিক বিন্যাসে উত্তর লেখো। সংখ্যার সঙ্গে একক লিখবে না।");return;} ok=Current.value==0?n==0:Math.Abs(n-Current.value)<=Math.Abs(Current.value)*.005;}
            // A correct answer opens the solution at once, so the student sees the worked steps.
            if(ok) Show(true); Set(feedback,ok?"সঠিক! এবার মান বদলে বা পরের ধরনে চেষ্টা করো।":"এখনও মেলেনি। একক, অনুপাত ও হিসাবের ধাপ যাচাই করো।");
        }
    }

    public class CompositionConceptLab : MonoBehaviour
    {
        /// <summary>
        /// Mass is the sum of atomic mass times count; Divisor is the gcd of all counts; Formula
        /// divides each count by it and multiplies by multiple (0 means 1), leaving out a subscript
        /// of 1. Example glucose: counts 6,12,6, gcd 6, mass 72+12+96=180, Formula() gives CH2O and
        /// Formula(6) gives C6H12O6.
        /// </summary>
        public sealed class Sample { public string name, formula; public string[] elements; public double[] atomic; public int[] counts; public Sample(string n,string f,string[] e,double[] a,int[] c){name=n;formula=f;elements=e;atomic=a;counts=c;} public double Mass { get { return atomic.Select((a,i)=>a*counts[i]).Sum(); } } public int Divisor { get { return counts.Aggregate(Gcd); } } static int Gcd(int a,int b){while(b!=0){int t=b;b=a%b;a=t;}return a;} public string Formula(int multiple=0){return string.Concat(elements.Select((e,i)=>e+(counts[i]/Divisor*(multiple==0?1:multiple)==1?"":(counts[i]/Divisor*(multiple==0?1:multiple)).ToString()))); } }
        /// <summary>
        /// Each entry lists its element symbols, rounded atomic masses and atom counts in matching
        /// order; Refresh draws at most three element rows.
        /// </summary>
        public static readonly Sample[] Samples = new[] { new Sample("পানি","H2O",new[]{"H","O"},new[]{1d,16},new[]{2,1}), new Sample("গ্লুকোজ","C6H12O6",new[]{"C","H","O"},new[]{12d,1,16},new[]{6,12,6}), new Sample("বেনজিন","C6H6",new[]{"C","H"},new[]{12d,1},new[]{6,6}), new Sample("সালফিউরিক অ্যাসিড","H2SO4",new[]{"H","S","O"},new[]{1d,32,16},new[]{2,1,4}), new Sample("অ্যালুমিনিয়াম সালফেট","Al2(SO4)3",new[]{"Al","S","O"},new[]{27d,32,16},new[]{2,3,12}), new Sample("হাইড্রোজেন পারঅক্সাইড","H2O2",new[]{"H","O"},new[]{1d,16},new[]{2,2}) };
        static readonly Color[] Colors = { new Color(.2f,.85f,.9f), new Color(1,.72f,.3f), new Color(.65f,.65f,1) };
        public TMP_Dropdown sample;
        public Slider mass, multiple;
        public TMP_InputField massInput;
        public TMP_Text massLabel, multipleLabel, heading, explanation, readout, steps, feedback;
        public TMP_Text stageLabel;
        public TMP_Text[] rowLabels;
        public Image[] bars;
        public Button[] modes;
        public Button nextStep, reset, check;
        public GameObject massRow, multipleRow;
        public TexDrawLib.TEXDraw equation;
        int mode, stage;
        bool bound;
        Sample Current { get { return Samples[sample.value]; } }
        static string N(double n) { return MoleCountMathController.Number(n); }
        static void T(TMP_Text t,string s){MoleCountMathController.Set(t,s);}
        void Start()
        {
            if(bound)return;bound=true;
            // A new compound restarts the stepwise mode at its first step and sets the multiple
            // back to 1.
            sample.onValueChanged.AddListener(_=>{stage=0;multiple.SetValueWithoutNotify(1);T(feedback,"");Refresh();});
            mass.onValueChanged.AddListener(_=>{massInput.SetTextWithoutNotify(N(mass.value));Refresh();});
            // Bengali digits are turned into ASCII digits by their offset from the zero digit.
            // Only finite values from 1 to 500 are accepted, and setting mass.value fires its
            // listener, which refreshes the panel; in every case the field is rewritten from the
            // slider.
            massInput.onEndEdit.AddListener(s=>{s=s.Trim();for(int i=0;i<10;i++)s=s.Replace((char)('০'+i),(char)('0'+i));double n;if(double.TryParse(s,System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out n)&&!double.IsNaN(n)&&!double.IsInfinity(n)&&n>=1&&n<=500)mass.value=(float)n;else T(feedback,"");massInput.SetTextWithoutNotify(N(mass.value));});
            multiple.onValueChanged.AddListener(_=>{T(feedback,"");Refresh();});
            for(int i=0;i<modes.Length;i++){int j=i;modes[i].onClick.AddListener(()=>SelectMode(j));}
            nextStep.onClick.AddListener(()=>{stage=Math.Min(3,stage+1);Refresh();});
            // Controls are reset without notifications, then SelectMode(0) runs the single
            // Refresh.
            reset.onClick.AddListener(()=>{sample.SetValueWithoutNotify(0);mass.SetValueWithoutNotify(100);multiple.SetValueWithoutNotify(1);SelectMode(0);});
            // The target molar mass is the empirical formula mass times Divisor, so the correct
            // multiple is always Divisor; for benzene, CH times 6.
            check.onClick.AddListener(()=>T(feedback,(int)multiple.value==Current.Divisor?"সঠিক! স্থূল সংকেতের সব সূচককে একই গুণিতক দিয়ে গুণ করেছ।":"লক্ষ্য মোলার ভরকে স্থূল সংকেতের মোলার ভর দিয়ে ভাগ করো।"));
            Refresh();
        }
        public void SelectMode(int m)
        {
            mode=m;
            stage=0;
            T(feedback,"");
            Refresh();
        }
        public void Refresh()
        {
            // g is the gcd of the counts, so M/g is the empirical formula mass used in the
            // multiple mode.
            Sample s=Current;double M=s.Mass;int g=s.Divisor,multipleValue=(int)multiple.value;
            massRow.SetActive(mode==0);multipleRow.SetActive(mode==2);nextStep.gameObject.SetActive(mode==1);check.gameObject.SetActive(mode==2);
            for(int i=0;i<modes.Length;i++)modes[i].GetComponent<Image>().color=i==mode?new Color(.02f,.55f,.58f):new Color(.035f,.24f,.3f);
            T(massLabel,"নমুনার ভর: "+N(mass.value)+" গ্রাম");massInput.SetTextWithoutNotify(N(mass.value));T(multipleLabel,"গুণিতক: "+N(multipleValue));
            T(heading,new[]{"ভরের কত অংশ কোন মৌল?","শতাংশ থেকে পরমাণুর অনুপাত","একই অনুপাত, ভিন্ন আণবিক সংকেত"}[mode]);
            T(stageLabel,mode==0?"নমুনার ভর বদলাও; শতকরা সংযুতি অপরিবর্তিত থাকে।":mode==1?"ধাপ "+N(stage+1)+" / ৪ — প্রতিটি ধাপে হিসাবের অর্থ দেখো।":"স্লাইডার দিয়ে গুণিতক বেছে লক্ষ্য মোলার ভর মেলাও।");
            for(int i=0;i<3;i++)
            {
                bool on=i<s.elements.Length;bars[i].transform.parent.gameObject.SetActive(on);rowLabels[i].gameObject.SetActive(on);
                // Each bar's right anchor is set to the element's mass fraction, so its width is
                // proportional to its share of the mass; for water, hydrogen gets 2/18, about
                // 0.111.
                if(on){double f=s.atomic[i]*s.counts[i]/M;RectTransform r=bars[i].rectTransform;r.anchorMin=new Vector2(0,0);r.anchorMax=new Vector2((float)f,1);r.offsetMin=r.offsetMax=Vector2.zero;bars[i].color=Colors[i];
                // In mode 0 the grams are scaled to the chosen sample mass; in the other modes
                // they are given per 100 g.
                T(rowLabels[i],s.elements[i]+": "+N(f*100)+"%   |   "+N(f*(mode==0?mass.value:100))+" গ্রাম");}
            }
            T(readout,"");
            if(mode==0)
            {
                T(explanation,s.name+" ("+s.formula+")\nমোলার ভর = "+N(M)+" গ্রাম/মোল\n"+string.Join("; ",s.elements.Select((e,i)=>e+" পরমাণু: "+N(s.counts[i]))));
                T(steps,"এক মোল যৌগে প্রতিটি মৌলের ভর:\n"+string.Join("\n",s.elements.Select((e,i)=>e+": "+N(s.counts[i])+" × "+N(s.atomic[i])+" = "+N(s.counts[i]*s.atomic[i])+" গ্রাম"))+"\n\nপরমাণুর সংখ্যার শতাংশ ও ভরের শতাংশ এক নয়।");
                equation.text="$\\%=\\frac{a\\times A_r}{M}\\times100$";
                T(readout,"এই নমুনার মোট ভর = "+N(mass.value)+" গ্রাম\nমোট সংযুতি = ১০০% — রঙিন রেখার দৈর্ঘ্য ভরের অংশ বোঝায়।");
            }
            else if(mode==1)
            {
                // Moles per 100 g sample are 100*count/M. For water, H is 200/18 ≈ 11.11 and O is
                // 100/18 ≈ 5.56, so dividing by the smaller gives 2 : 1.
                T(explanation,"");double[]mol=s.atomic.Select((a,i)=>100*s.counts[i]/M).ToArray();double min=mol.Min();
                string k="১. দেওয়া ভর: "+string.Join("; ",s.elements.Select((e,i)=>e+" = "+N(s.atomic[i]*mol[i])+" গ্রাম"));
                if(stage>=1)k+="\n\n২. মোল: "+string.Join("; ",s.elements.Select((e,i)=>e+" = "+N(mol[i])));
                if(stage>=2)k+="\n\n৩. ক্ষুদ্রতম মোল দিয়ে ভাগ: "+string.Join(" : ",mol.Select(x=>N(x/min)));
                // The final ratio is taken straight from the stored counts divided by their gcd,
                // not by rounding the ratios from step 3.
                if(stage>=3)k+="\n\n৪. সরল পূর্ণসংখ্যার অনুপাত: "+string.Join(" : ",s.counts.Select(x=>N(x/g)))+"\nস্থূল সংকেত = "+s.Formula();
                T(steps,k);nextStep.interactable=stage<3;equation.text=stage<3?"$n_i=\\frac{m_i}{A_{r,i}}$":"$"+s.Formula()+"$";
            }
            else if(sample.value==4)
            {
                multipleRow.SetActive(false);check.gameObject.SetActive(false);
                T(explanation,"");T(steps,"");T(stageLabel,"");
                equation.text="$Al_2(SO_4)_3$";
            }
            else
            {
                T(explanation,"স্থূল সংকেত: "+s.Formula()+"\nস্থূল সংকেতের মোলার ভর = "+N(M/g)+" গ্রাম/মোল\nলক্ষ্য যৌগের মোলার ভর = "+N(M)+" গ্রাম/মোল");
                T(steps,"তোমার গুণিতক = "+N(multipleValue)+"\nতোমার আণবিক সংকেত = "+s.Formula(multipleValue)+"\nএর মোলার ভর = "+N(M/g*multipleValue)+" গ্রাম/মোল\n\nসব সূচক একই সংখ্যায় গুণ হয়।\nসংযুতির শতাংশ বদলায় না।\nস্থূল সংকেত দিয়ে একা আণবিক সংকেত নিশ্চিত করা যায় না।");
                equation.text="$k=\\frac{M}{M_{emp}},\\quad M_{emp}="+ChapterSixMathEngine.Tex(M/g)+"$";
            }
        }
    }
}
