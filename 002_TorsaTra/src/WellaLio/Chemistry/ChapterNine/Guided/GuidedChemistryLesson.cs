/*
 * Drives one of six guided chemistry experiments, picked by the lesson index, through four phases:
 * an introduction, two hands-on steps and a closing quiz. Tool and answer buttons are bound once.
 * Each press updates a counter or a bitmask, then calls Render. Render first restores shared
 * defaults in BaseView, then lets the lesson-specific method set up vessels, tools and text, and
 * finally lays out whatever ended up visible. Next moves on only when the lesson's completion rule
 * is met, and Update animates the drop, the bubbles and the pH marker between renders.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace WellaLio.Chemistry.ChapterNine.Guided
{
    public sealed class GuidedChemistryLesson : MonoBehaviour
    {
        /// <summary>
        /// The lesson value must be 0 to 5, because Titles and the answer key both index six
        /// entries with it.
        /// </summary>
        public int lesson; public BottomTabController navigation;
        public TMP_Text heading, subtitle, instruction, explanation, formula, result, actionText, progressText;
        public TMP_Text question, feedback;
        public Button primary, restart;
        public Button[] tools, answers;
        public TMP_Text[] toolTexts, answerTexts, stepTexts;
        public Image[] steps;
        public VesselView[] vessels;
        public RectTransform drop, phMarker;
        public Image dropImage;
        public GameObject phScale, moleculeView, quizPanel;
        public Image[] ions, pollutants, bubbles;
        public TMP_Text molecularCaption;
        public AudioSource sound;
        public AudioClip clickClip, completeClip;

        /// <summary>
        /// phase runs 0 to 3. count is how many capped presses were made in the current phase,
        /// selected is the last tool pressed or -1, and visited holds one bit per tool used (bit i
        /// for tool i).
        /// </summary>
        [SerializeField] int phase, count, selected, visited;
        [SerializeField] bool solved;
        /// <summary>
        /// Guards against adding the listeners again each time the component is re-enabled.
        /// </summary>
        bool bound;
        /// <summary>
        /// Set to 1 by a tool press and decayed by Update at 1.6 per second, so the drop animation
        /// lasts about 0.625 s.
        /// </summary>
        float motion;
        /// <summary>
        /// Only Dilution assigns this. The marker maps pH 0 to 14 onto x positions -390 to 390.
        /// </summary>
        float targetPh;
        readonly Color red = new Color(.96f, .28f, .34f), blue = new Color(.25f, .47f, .95f), green = new Color(.16f, .73f, .56f);
        public static string[] Titles = { "এসিড না ক্ষার?", "pH বদলায় কেন?", "কখন প্রশমন সম্পূর্ণ?", "কোন গ্যাস তৈরি হলো?", "সাবান ফেনা করছে না কেন?", "স্বচ্ছ পানি কি নিরাপদ?" };

        /// <summary>
        /// A null target is skipped, but a null value would throw at Replace. Bullets become
        /// slashes before the text goes through the multilingual processor.
        /// </summary>
        public static void T(TMP_Text target, string value)
        { if (target) target.text = MultiLangText.Process(value.Replace("•", " / ")); }
        public int Phase => phase; public bool Solved => solved;
        /// <summary>
        /// The primary check makes sure the references are wired before binding. Every enable
        /// restarts the lesson from phase 0.
        /// </summary>
        void OnEnable() { if (primary) { Bind(); ResetLesson(); } }
        void Bind()
        {
            if (bound) return; bound = true;
            primary.onClick.AddListener(Next); restart.onClick.AddListener(ResetLesson);
            // Copying i into n gives each lambda its own index. Without it, every button would see
            // the final loop value.
            for (int i = 0; i < tools.Length; i++) { int n = i; tools[i].onClick.AddListener(() => Use(n)); }
            for (int i = 0; i < answers.Length; i++) { int n = i; answers[i].onClick.AddListener(() => Answer(n)); }
        }
        /// <summary>
        /// targetPh is left as it is, so the marker keeps its last pH until Dilution renders again.
        /// </summary>
        public void ResetLesson(){ phase = 0; count = 0; selected = -1; visited = 0; solved = false; motion = 0; Render(); }
        public void Next()
        {
            // In the quiz phase the button does nothing until solved. It then opens the next
            // section, or restarts if this is the last lesson or no navigation is assigned.
            if (phase == 3) { if (!solved) return;
                if (lesson < 5 && navigation) navigation.SelectSection(lesson + 1); else ResetLesson(); return; }
            // Phase 0 always advances, while phases 1 and 2 need their rule met.
            if (phase > 0 && !Ready) return;
            phase++;
            // Counters are cleared when entering phases 1 and 2. Entering phase 3 keeps them, so
            // the quiz still reflects the finished experiment.
            if (phase < 3) { count = 0; visited = 0; selected = -1; }
            Render();
        }
        /// <summary>
        /// Lessons 0 and 5 check bitmasks: 7 means tools 0, 1 and 2 were all used, and 3 means
        /// tools 0 and 1. The other lessons compare count against the same caps Use applies, e.g.
        /// lesson 2 phase 2 needs ten presses.
        /// </summary>
        bool Ready => lesson switch { 0 => phase == 1 ? visited == 7 : visited == 3, 1 => count >= 3, 2 => count >= (phase == 1 ? 5 : 10), 3 => count >= (phase == 1 ? 1 : 2), 4 => count >= 2, 5 => visited == (phase == 1 ? 7 : 3), _ => false };
        public void Use(int index)
        {
            // Presses only count in phases 1 and 2, for tools 0 to 2, and only while the tool is
            // shown and enabled.
            if (phase == 0 || phase == 3 || index < 0 || index >= 3 || !tools[index].gameObject.activeSelf || !tools[index].interactable) return;
            selected = index;
            switch (lesson)
            {
                // Pressing the same tool again sets a bit that is already set, so repeats never
                // add progress.
                case 0: visited |= 1 << index; break;
                // Each cap equals its Ready threshold, so count stops exactly where the phase is
                // complete.
                case 1: count = Mathf.Min(3, count + 1); break;
                case 2: count = Mathf.Min(phase == 1 ? 5 : 10, count + 1); break;
                case 3: count = Mathf.Min(phase == 1 ? 1 : 2, count + 1); break;
                case 4: count = Mathf.Min(2, count + 1); break;
                case 5: visited |= 1 << index; break;
            }
            // Setting motion to 1 starts the falling-drop animation. Sound plays only in play
            // mode.
            motion = 1; if (Application.isPlaying && sound && clickClip) sound.PlayOneShot(clickClip); Render();
        }
        public void Answer(int index)
        {
            // Each entry holds the correct answer index for the lesson at that position.
            if (phase != 3 || solved) return; int[] correct = { 1, 2, 0, 1, 2, 0 };
            // A wrong answer only shows feedback and leaves solved false, so the learner can keep
            // trying.
            if (index != correct[lesson]) { T(feedback, "সঠিক বাক্রের উত্তর"); return; }
            solved = true; Render(); if (Application.isPlaying && sound && completeClip) sound.PlayOneShot(completeClip);
        }
        void BaseView()
        {
            T(heading, Titles[lesson]); T(subtitle, "অধ্যায় ৯  /  পরীক্ষা " + (lesson + 1) + " / ৬  /  রং ও কণা প্রতীকী");
            string[] labels = { "১  দেখো", "২  নিজে করো", "৩  তুলনা করো", "৪  বুঝে বলো" };
            // The current step is green, finished steps are dim teal and later steps are dark.
            for (int i = 0;i<4;i++) { steps[i].color = i == phase ? green : i < phase ? new Color(.12f,.28f,.30f) : new Color(.09f,.14f,.20f); T(stepTexts[i], labels[i]); }
            T(progressText, phase == 0 ? "প্রথমে লক্ষ্যটি পড়ো। তারপর পরীক্ষা শুরু করো।" : phase == 3 ? (solved ? "পরীক্ষা সম্পন্ন • পরের পরীক্ষায় এগিয়ে যাও" : "একটি উত্তর বেছে কারণটি যাচাই করো") : (Ready ? "ধাপ সম্পন্ন • নিচের উজ্জ্বল বোতামে এগিয়ে যাও" : "এখন করণীয় • চিহ্নিত বোতাম ব্যবহার করো"));
            T(actionText, phase == 0 ? "পরীক্ষা শুরু করি  →" : phase == 1 ? "এবার তুলনা করি  →" : phase == 2 ? "কী শিখলাম?  →" : lesson == 5 ? "আবার পরীক্ষা করি" : "পরের পরীক্ষা  →");
            // In phase 0 the button is always enabled, in phase 3 only once solved, and otherwise
            // only when Ready.
            primary.interactable = phase == 0 || phase == 3 ? phase == 0 || solved : Ready;
            // The quiz panel replaces the experiment area, which is the drop's parent, in phase 3.
            quizPanel.SetActive(phase == 3); drop.parent.gameObject.SetActive(phase != 3);
            phScale.SetActive(lesson == 1); moleculeView.SetActive(lesson == 0 && phase >= 2);
            // All tools, vessel extras, ions, pollutants and bubbles are reset here. Each lesson
            // method switches on only what it needs, so nothing from an earlier phase stays
            // visible.
            foreach (var t in tools) t.gameObject.SetActive(false);
            foreach (var v in vessels)
            {
                v.root.gameObject.SetActive(true); v.strip.gameObject.SetActive(false); v.foam.gameObject.SetActive(false);
                v.liquid.color = new Color(.20f, .65f, .83f, .65f); v.liquid.rectTransform.sizeDelta = new Vector2(174, 125); T(v.reading, "");
            }
            foreach (var i in ions) i.gameObject.SetActive(false); foreach (var p in pollutants) p.gameObject.SetActive(false); if (bubbles != null) foreach (var b in bubbles) b.gameObject.SetActive(false);
            drop.gameObject.SetActive(Application.isPlaying && motion > 0);
            T(feedback, solved ? "সঠিক! তুমি পর্যবেক্ষণ থেকে সিদ্ধান্তে পৌঁছেছ।" : "");
            for (int i = 0; i < answers.Length; i++) answers[i].interactable = !solved;
        }
        /// <summary>
        /// Tools appear only in phases 1 and 2, so calls made during phase 0 or 3 only set the
        /// label and the enabled state.
        /// </summary>
        void Tool(int n,string label,bool enabled = true){ tools[n].gameObject.SetActive(phase==1 || phase==2); tools[n].interactable=enabled; T(toolTexts[n],label); }
        /// <summary>
        /// When no colour is given, the liquid keeps the default colour set in BaseView.
        /// </summary>
        void Vessel(int n,string name,string reading,Color? color=null){ T(vessels[n].name,name); T(vessels[n].reading,reading); if(color.HasValue) vessels[n].liquid.color=color.Value; }
        void Copy(string task,string why,string math,string seen){ T(instruction,task); T(explanation,why); T(formula,math); T(result,seen); }
        void Quiz(string q,string a,string b,string c){ T(question,q); T(answerTexts[0],a); T(answerTexts[1],b); T(answerTexts[2],c); }
        public void Render()
        {
            // Rendering is skipped when the UI references are not assigned.
            if (!heading) return; BaseView();
            switch (lesson) { case 0: Indicators(); break; case 1: Dilution(); break; case 2: Neutralise(); break; case 3: Gas(); break; case 4: Hardness(); break; case 5: Water(); break; }
            // A lesson that hides the third vessel switches to the two-vessel layout.
            bool two = !vessels[2].root.gameObject.activeSelf; int visibleTools = 0;
            foreach (var t in tools) if (t.gameObject.activeSelf) visibleTools++;
            // Two visible tools sit at -230 and 230, one sits at 0, and three sit at -348, 0 and
            // 348. Hidden tools are positioned too.
            for (int i = 0; i < 3; i++) { var r = (RectTransform)tools[i].transform; int x = visibleTools == 2 ? -230 + i * 460 : visibleTools == 1 ? 0 : -348 + i * 348; r.anchoredPosition = new Vector2(x,-177); }
            // Vessels move up 75 units when the pH scale (lesson 1) or the molecule view (lesson
            // 0, phase 2 or later) needs room below.
            for (int i = 0; i < 3; i++) vessels[i].root.anchoredPosition = new Vector2(two ? -230 + i * 460 : -330 + i * 330, lesson == 1 || (lesson == 0 && phase >= 2) ? 75 : 0);
            // The sheen follows the liquid top at -84 plus the liquid height. For example, the
            // default height of 125 gives 41, and a burette height of 25 gives -59.
            for (int i = 0; i < 3; i++) { var shade = vessels[i].root.Find("Surface sheen") as RectTransform; if (shade) shade.anchoredPosition = new Vector2(0, -84 + vessels[i].liquid.rectTransform.sizeDelta.y); }
            // Outside play mode the marker is placed directly at the target. In play mode Update
            // eases it there instead.
            if (!Application.isPlaying) { var p = phMarker.anchoredPosition; p.x = -390 + targetPh / 14 * 780; phMarker.anchoredPosition = p; }
        }
        void Indicators()
        {
            if (phase < 2)
            {
                for(int i=0;i<3;i++)
                {
                    // A vessel counts as tested once its tool's bit is set in visited.
                    bool done = (visited & (1 << i)) != 0;
                    Vessel(i,new[]{"লেবুর রস","সাবান পানি","বিশুদ্ধ পানি"}[i],done ? new[]{"নীল → লাল","লাল → নীল","রং অপরিবর্তিত"}[i] : "লিটমাস পরীক্ষা হয়নি");
                    vessels[i].strip.gameObject.SetActive(done); vessels[i].strip.color = i==0?red:i==1?blue:new Color(.66f,.4f,.74f);
                    // Litmus tools are offered only in phase 1, and each one disables itself after
                    // use.
                    if(phase==1) Tool(i,done?"পরীক্ষা হয়েছে":"লিটমাস ডোবাও",!done);
                }
            }
            else
            {
                // From phase 2 on, only the two acids of equal concentration are compared.
                vessels[2].root.gameObject.SetActive(false);
                for(int i=0;i<2;i++)
                {
                    Vessel(i,i==0?"HCl • তীব্র এসিড":"CH₃COOH • দুর্বল এসিড",(visited & (1<<i))!=0 ? (i==0?"প্রায় সব অণু আয়নিত":"কিছু অণু আয়নিত") : "একই ঘনমাত্রা");
                    Tool(i,(visited & (1<<i))!=0?"আয়ন দেখেছি":"ভেতরের আয়ন দেখো",(visited & (1<<i))==0);
                }
                for(int i=0;i<ions.Length;i++)
                {
                    ions[i].gameObject.SetActive(selected>=0);
                    // After tool 0, every ion alternates red and blue. After tool 1, only the
                    // first four ions are coloured and the rest turn grey.
                    ions[i].color = selected==0 ? (i%2==0?red:blue) : (i<4 ? (i%2==0?red:blue) : new Color(.67f,.75f,.82f));
                }
                T(molecularCaption,selected<0?"পাত্রের নিচের বোতামে চাপ দাও":selected==0?"H⁺ ও Cl⁻ • চলনশীল আয়ন":"ধূসর: অবিয়োজিত অণু • রঙিন: আয়ন");
            }
            Copy(phase==0?"তিনটি দ্রবণ দেখতে কাছাকাছি। কোনটি এসিড, কোনটি ক্ষার—কীভাবে জানবে?":phase==1?"তিনটি পাত্রেই লিটমাস পরীক্ষা করো। রং দেখে তুলনা করো।":phase==2?"এসিড দুটির ঘনমাত্রা সমান। একে একে ভেতরের কণা দেখো।":"লিটমাস প্রকৃতি চেনে; শক্তি আলাদা প্রশ্ন।",phase<2?"এসিড নীল লিটমাসকে লাল করে। ক্ষার লাল লিটমাসকে নীল করে। বিশুদ্ধ পানিতে দুটির রংই থাকে।":"তীব্র এসিড বেশি অংশ আয়নিত হয়। ঘনমাত্রা মানে প্রতি লিটারে কত মোল; শক্তি মানে কত অংশ আয়নিত।",phase<2?"এসিড → H⁺     ক্ষার → OH⁻":"HCl → H⁺ + Cl⁻\nCH₃COOH ⇌ H⁺ + CH₃COO⁻",phase==0?"স্বাদ নেওয়া ছাড়াই পরীক্ষা করা যায়।":phase==1?"পরীক্ষা হয়েছে: "+Bits(visited)+" / ৩":"একই ঘনমাত্রা হলেও আয়নের পরিমাণ সমান নয়।");
            Quiz("লাল লিটমাস বদলায়নি। শুধু এটুকু দিয়ে কি এসিড নিশ্চিত?","হ্যাঁ","না, নিরপেক্ষও হতে পারে","এটি অবশ্যই ক্ষার");
        }
        void Dilution()
        {
            // Each dilution divides c by ten, e.g. count 2 gives 1e-4 mol/L. In phases 2 and 3 the
            // value is negated when passed to LabChemistry.PH, and the result drives the pH
            // marker.
            bool basic = phase >= 2; double c = 0.01 / System.Math.Pow(10, count); double ph = LabChemistry.PH(basic ? -c : c); targetPh=(float)ph; vessels[2].root.gameObject.SetActive(false);
            Vessel(0,basic?"NaOH • ক্ষার":"HCl • এসিড","শুরুতে pH "+(basic?"১২":"২"),basic?blue:red);
            // The diluted vessel shifts toward green by count/5, so three dilutions reach 60
            // percent of the way.
            Vessel(1,"প্রতি বার ১০ গুণ লঘু","এখন pH "+ph.ToString("0.00"),Color.Lerp(basic?blue:red,green,count/5f));
            Tool(0,"১ ভাগ দ্রবণ + ৯ ভাগ পানি",count<3);
            Copy(phase==0?"পানি মেশালে এসিড কি আরও শক্তিশালী হয়? pH দিয়ে পরীক্ষা করো.":phase==1?"তিনবার লঘু করো। প্রতি বার নতুন দ্রবণের ১ ভাগের সঙ্গে ৯ ভাগ পানি মেশে.":phase==2?"এবার ক্ষার দিয়ে একই কাজ করো। pH কোন দিকে যায়?":"এসিড ও ক্ষার—দুটিই লঘু হলে pH ৭-এর দিকে যায়.","প্রতি ধাপে ঘনমাত্রা দশ ভাগের এক ভাগ হয়। এসিডের pH প্রায় ১ বাড়ে; ক্ষারের প্রায় ১ কমে। এখানে ২৫°C ও তীব্র দ্রবণ ধরা হয়েছে.","C = 0.01 / 10<sup>"+count+"</sup> mol/L\npH = −log₁₀[H⁺]",phase==0?"এক pH ধাপ = দশগুণ [H⁺] পরিবর্তন":"লঘুকরণ "+count+" / ৩  •  C = "+c.ToString("0.0E+0")+" mol/L");
            Quiz("pH ২ থেকে ৪ হলে [H⁺] কত কমে?","২ গুণ","১০ গুণ","১০০ গুণ");
        }
        void Neutralise()
        {
            // Phase 1 (HCl) needs five presses and phase 2 (H₂SO₄) needs ten, with each press
            // adding 5 mL and removing 0.5 mmol. For example, sulfuric at count 4 leaves 3.0 mmol
            // after 20 of 50 mL.
            bool sulfuric = phase>=2; int required=sulfuric?2:1; int total=required*5; double naoh=count*5, left=sulfuric?(2.5*2-count*.5):2.5-count*.5; bool done=count>=total;
            for(int i=0;i<pollutants.Length;i++)
            {
                // The number of visible particles is proportional to the remaining fraction,
                // rounded up. With ten particles, 3.0 of 5.0 mmol shows six.
                pollutants[i].gameObject.SetActive(i < Mathf.CeilToInt((float)((left/(sulfuric?5.0:2.5))*pollutants.Length)));
                pollutants[i].color=new Color(1,.65f,.65f);
            }
            Vessel(0,sulfuric?"২৫ mL H₂SO₄":"২৫ mL HCl","0.10 mol/L",red);
            Vessel(1,"NaOH যোগ হচ্ছে",naoh.ToString()+" mL / "+(total*5).ToString()+" mL",done?green:red);
            Vessel(2,"ব্যুরেট • 0.10 M","প্রতি চাপে ৫ mL",blue);
            // The burette level drops 10 units per press but never goes below 15, e.g. count 10
            // gives 25.
            vessels[2].liquid.rectTransform.sizeDelta=new Vector2(44,Mathf.Max(15,125-count*10));
            Tool(0,done?"সমতুল্য মিলেছে":"৫ mL ক্ষার যোগ করো",!done);
            Copy(phase==0?"এসিড ও ক্ষার একে অন্যকে প্রশমিত করে। কিন্তু কতটা ক্ষার লাগবে?":phase==1?"ক্ষার যোগ করো। অবশিষ্ট H⁺ শূন্য হওয়া পর্যন্ত খেয়াল করো.":phase==2?"এসিড বদলে H₂SO₄ নাও। একই আয়তন ও ঘনমাত্রায় এবার কত ক্ষার লাগে?":"সমান আয়তন সবসময় যথেষ্ট নয়; সমতুল্য মোল মেলাতে হয়.","H⁺ ও OH⁻ একসঙ্গে পানি তৈরি করে। H₂SO₄ প্রতি মোলে দুই সমতুল্য H⁺ দেয়; তাই দ্বিগুণ NaOH লাগে। সবুজ এখানে শেষবিন্দুর প্রতীক.",sulfuric?"H₂SO₄ + 2NaOH → Na₂SO₄ + 2H₂O":"HCl + NaOH → NaCl + H₂O",done?"শেষবিন্দু! অবশিষ্ট H⁺ সমতুল্য = ০":"অবশিষ্ট H⁺ সমতুল্য = "+left.ToString("0.0")+" mmol");
            Quiz("২৫ mL, 0.10 M H₂SO₄-এর জন্য 0.10 M NaOH কত লাগে?","৫০ mL","২৫ mL","১২.৫ mL");
        }
        void Gas()
        {
            // Bubbles show after the first press in phases 1 and 2. Because count resets on
            // entering phase 2, they stop until gas is passed again.
            if(bubbles!=null) foreach(var b in bubbles)b.gameObject.SetActive(phase>0 && phase<3 && count>0);
            // The white precipitate shows only at count 1 in phase 2. The second press returns
            // count to 2, and BaseView then hides it.
            if(phase>=2 && count==1) foreach(var p in pollutants)
            {
                p.gameObject.SetActive(true);
                p.color=Color.white;
            }
            Vessel(0,"চুনাপাথর + HCl",phase>0&&count>0?"বুদবুদ: অজানা গ্যাস":"বিকারক যোগের অপেক্ষা");
            Vessel(1,"চুনের পানি",phase<2?"গ্যাস এখানে পরীক্ষা হবে":count==0?"শুরুতে স্বচ্ছ":count==1?"সাদা ঘোলা":"আবার স্বচ্ছ",phase>=2&&count==1?new Color(.88f,.93f,.95f):new Color(.32f,.70f,.78f));
            vessels[2].root.gameObject.SetActive(false);
            // Once count reaches that phase's cap (1 in phase 1, 2 in phase 2), the tool is
            // disabled.
            Tool(0,phase==1?"লঘু HCl যোগ করো":count==0?"গ্যাস চুনের পানিতে চালাও":"আরও CO₂ চালাও",count<(phase==1?1:2));
            Copy(phase==0?"বুদবুদ দেখেই কি গ্যাসের নাম বলা যায়? একটি নিশ্চিতকরণ পরীক্ষা করো.":phase==1?"চুনাপাথরে লঘু এসিড যোগ করো। গ্যাসের উৎপত্তি দেখো.":phase==2?"গ্যাস চুনের পানিতে চালাও। তারপর আরও চালিয়ে পরিবর্তন দেখো.":"CO₂-র প্রমাণ: চুনের পানি প্রথমে ঘোলা, অতিরিক্ত গ্যাসে স্বচ্ছ.","প্রথমে অদ্রবণীয় CaCO₃ তৈরি হয়ে ঘোলা করে। অতিরিক্ত CO₂-তে দ্রবণীয় Ca(HCO₃)₂ তৈরি হয়। তাই ঘোলা ভাব চলে যায়.",phase<2?"CaCO₃ + 2HCl → CaCl₂ + H₂O + CO₂↑":count<2?"Ca(OH)₂ + CO₂ → CaCO₃↓ + H₂O":"CaCO₃ + CO₂ + H₂O → Ca(HCO₃)₂",phase==0?"দেখা → পরীক্ষা → প্রমাণ → সিদ্ধান্ত":phase==1?"গ্যাসের পরিচয় এখনও নিশ্চিত নয়.":count==1?"সাদা অধঃক্ষেপ = CaCO₃":"দ্রবণীয় বাইকার্বনেট: ঘোলা ভাব নেই.");
            Quiz("চুনের পানি প্রথমে ঘোলা হওয়ার কারণ কী?","H₂ গ্যাস","CaCO₃ অধঃক্ষেপ","NaCl তৈরি");
        }
        void Hardness()
        {
            // The boiled-out sediment appears only after the first step of phase 1.
            if(count==1 && phase==1) foreach(var p in pollutants)
            {
                p.gameObject.SetActive(true);
                p.color=new Color(.9f,.9f,.8f);
            }
            Vessel(0,phase<2?"অস্থায়ী খর পানি":"স্থায়ী খর পানি",count==0?"সাবানে কম ফেনা":count==1?(phase==1?"ফুটিয়ে তলানি তৈরি":"ফুটিয়েও খরতা থাকে"):"শোধনের পর বেশি ফেনা");
            Vessel(1,"মৃদু পানি","সাবানে বেশি ফেনা");
            // The soft-water vessel always foams, and the hard-water vessel foams only after the
            // second step.
            vessels[2].root.gameObject.SetActive(false);vessels[1].foam.gameObject.SetActive(true);vessels[0].foam.gameObject.SetActive(count>=2);
            Tool(0,count==0?"ফুটিয়ে দেখো":phase==1?"তলানি ছেঁকে সাবান দাও":"Na₂CO₃ যোগ → ছাঁকো → সাবান",count<2);
            Copy(phase==0?"একই সাবান, একই ঝাঁকুনি—এক পাত্রে ফেনা কম কেন?":phase==1?"অস্থায়ী খর পানি ফুটিয়ে তারপর তলানি পৃথক করো.":phase==2?"এবার স্থায়ী খর পানি। শুধু ফুটিয়ে ফল বদলায় কি?":"খরতার ধরন বুঝে শোধনের পদ্ধতি বেছে নিতে হয়.","Ca²⁺ ও Mg²⁺ সাবানের সঙ্গে অদ্রবণীয় পদার্থ তৈরি করে। অস্থায়ী খরতা ফুটিয়ে দূর করা যায়। স্থায়ী খরতায় কার্বনেট যোগ ও অধঃক্ষেপ পৃথক করা প্রয়োজন.",phase<2?"Ca(HCO₃)₂ → CaCO₃↓ + CO₂ + H₂O":"CaCl₂ + Na₂CO₃ → CaCO₃↓ + 2NaCl",count>=2?"ফেনা বেড়েছে: খরতার আয়ন কমেছে.":"একই পরিমাণ সাবান ব্যবহার করা হয়েছে.");
            Quiz("স্থায়ী খরতা দূর করতে কোন পথটি উপযুক্ত?","শুধু ফুটানো","শুধু ঝাঁকানো","কার্বনেট যোগ ও অধঃক্ষেপ ছাঁকা");
        }
        void Water()
        {
            bool permanent=phase>=2;
            Vessel(0,permanent?"স্বচ্ছ কিন্তু ধাতু আছে":"ঘোলা ও জীবাণুযুক্ত পানি",permanent?"স্বচ্ছতা ≠ নিরাপত্তা":"কণা + জীবাণু + জৈব বর্জ্য",permanent?new Color(.32f,.70f,.78f):new Color(.62f,.48f,.23f));
            // Phase 2 is complete at mask 3 and phase 1 at mask 7, which matches the Ready rule.
            string seen=permanent?(visited==3?"উপযুক্ত ধাতু শোধন হয়েছে":"সাধারণ ফিল্টারে ধাতু থাকে"):(visited==7?"তিনটি লক্ষ্য পূরণ":"আরও দূষক বাকি");
            // Treated water turns clear once the particle filter (bit 0) is used, and it is always
            // clear in phase 2.
            Vessel(1,"শোধনের পর",visited==0?"পদ্ধতি বেছে নাও":seen,visited==7 || (visited&1)!=0 || permanent ? new Color(.32f,.70f,.78f) : new Color(.62f,.48f,.23f));
            vessels[2].root.gameObject.SetActive(false);
            for(int i=0;i<pollutants.Length;i++)
            {
                // In phase 1, pollutant i disappears once treatment i mod 3 is applied. In phase
                // 2, all pollutants disappear once the metal treatment (bit 1) is done.
                bool show=permanent ? (visited & 2)==0 : (visited & (1<<(i%3)))==0;
                pollutants[i].gameObject.SetActive(show);
                pollutants[i].color=permanent?new Color(.83f,.45f,.91f):(i%3==0?new Color(.85f,.68f,.3f):i%3==1?red:green);
            }
            if(!permanent)
            {
                Tool(0,"কণা ফিল্টার",(visited&1)==0);Tool(1,"জীবাণুনাশ",(visited&2)==0);Tool(2,"জৈব শোধন",(visited&4)==0);
            }
            else { Tool(0,"সাধারণ ফিল্টার পরীক্ষা",(visited&1)==0); Tool(1,"উপযুক্ত ধাতু শোধন",(visited&1)!=0 && (visited&2)==0); }
            Copy(phase==0?"দূষক না চিনে শোধন বেছে নিলে কী বাদ পড়ে যায়?":phase==1?"তিনটি পদ্ধতি একে একে প্রয়োগ করো। প্রতিটি কোন দূষক সরায় দেখো.":phase==2?"স্বচ্ছ পানিতে দ্রবীভূত ধাতু আছে। আগে সাধারণ ফিল্টার পরীক্ষা করো.":"প্রতিটি দূষকের জন্য উপযুক্ত শোধন ও পুনঃপরীক্ষা দরকার.","সাধারণ কণা ফিল্টার দ্রবীভূত ধাতু সরায় না। জীবাণুনাশও সব রাসায়নিক দূষক সরায় না। এই মডেলের অপসারণ আদর্শ; বাস্তবে পানযোগ্যতা পরীক্ষায় নিশ্চিত করতে হয়.",permanent?"দ্রবীভূত ধাতু → নির্দিষ্ট শোধন → পুনঃপরীক্ষা":"জৈব বর্জ্য কমে → BOD ও COD কমে",permanent?"বেগুনি কণা: দ্রবীভূত ধাতুর প্রতীক":"হলুদ: কঠিন কণা • লাল: জীবাণু • সবুজ: জৈব বর্জ্য");
            Quiz("পানি স্বচ্ছ হলেই পানযোগ্য বলা যায়?","না, উপযুক্ত পরীক্ষা চাই","হ্যাঁ, সবসময়","শুধু গন্ধ না থাকলেই হয়");
        }
        /// <summary>
        /// Counts the set bits of a non-negative value, e.g. 5 gives 2. Here it reports how many
        /// litmus tests are done.
        /// </summary>
        static int Bits(int n) { int c=0; for(; n>0; n>>=1) c+=n&1; return c; }
        /// <summary>
        /// Unscaled time keeps the animations running even when the time scale is zero.
        /// </summary>
        void Update() { motion=Mathf.Max(0,motion-Time.unscaledDeltaTime*1.6f); drop.gameObject.SetActive(motion>0 && phase<3);
            // The drop falls over vessel 1 for lessons 1, 2 and 5, over the selected vessel for
            // lesson 0 (vessel 0 if none), and over vessel 0 otherwise. It moves from 150 to -5
            // while fading out with motion.
            if(motion>0){ int z = lesson>=1 && lesson<=2 || lesson==5 ? 1 : lesson==0 ? Mathf.Max(0,selected) : 0; drop.anchoredPosition = vessels[z].root.anchoredPosition + new Vector2(0,150+(1-motion)*-155); dropImage.color=new Color(.35f,.8f,1,motion); }
            // Bubbles sit in five columns 28 units apart. Each rises and wraps every 115 units,
            // offset by 19 per index so they do not rise in step.
            if(bubbles!=null) for(int i=0;i<bubbles.Length;i++) if(bubbles[i].gameObject.activeSelf) bubbles[i].rectTransform.anchoredPosition=new Vector2(-60+i%5*28,-75+Mathf.Repeat(Time.unscaledTime*45+i*19,115));
            // Blending by 1 - e^(-8·dt) eases the marker toward the target at the same rate at any
            // frame rate.
            var p=phMarker.anchoredPosition; p.x=Mathf.Lerp(p.x,-390+targetPh/14*780,1-Mathf.Exp(-8*Time.unscaledDeltaTime)); phMarker.anchoredPosition=p; }
    }
}
