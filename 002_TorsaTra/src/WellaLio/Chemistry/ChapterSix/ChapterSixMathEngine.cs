/*
 * Computes and explains chemistry stoichiometry exercises, split into chapters c from 1 to 10.
 * Modes, Choices and Targets supply menu text, and the chosen mode m, selection s and target t
 * index into them. Describe turns those indices into a Spec holding the question text, input
 * labels and default inputs. Evaluate takes the same indices plus the numeric inputs and returns a
 * Result with the value, LaTeX formula and substitution, step text and optional bar data. The
 * parallel static tables Atomic/Percents/Elements, Compounds and Reactions are shared, read-only
 * data that every method indexes with s. NormalizeCoefficients and NormalizeFormula bring typed
 * answers into the same text form as Result.answer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace WellaLio.Chemistry.ChapterSix
{
    /// <summary>
    /// Pure, auditable stoichiometry engine.
    /// </summary>
    public static class ChapterSixMathEngine
    {
        /// <summary>
        /// Avogadro constant used in every particle conversion; the chapter 2 substitution text
        /// hard-codes 6.023\times10^{23}, so changing this value also needs that string changed.
        /// </summary>
        public const double NA = 6.023e+23;

        /// <summary>
        /// Question text, hint, answer unit and input fields for one exercise; defaults[i]
        /// pre-fills labels[i], but the lengths may differ, e.g. chapter 2 gives a single label two
        /// default values.
        /// </summary>
        public class Spec
        {
            public string[] labels;
            public double[] defaults;
            public string question;
            public string reason;
            public string unit;
            public Spec(string q,string why,string u,string[] l,params double[] d){question=q;reason=why;unit=u;labels=l;defaults=d;}
        }
        /// <summary>
        /// Outcome of Evaluate; valid stays true unless Bad built it, and the empty bar arrays let
        /// callers iterate without null checks; answer is filled only for formula and coefficient
        /// exercises.
        /// </summary>
        public class Result
        {
            public double value;
            public string answer;
            public string steps;
            public string formula;
            public string substitution;
            public string error;
            public bool valid=true;
            public double[] bars=new double[0];
            public string[] barLabels=new string[0];
        }
        /// <summary>
        /// A formula stored as parallel arrays of element, atomic weight and atom count; Mass sums
        /// weight×count, e.g. H2SO4 gives 1×2+32×1+16×4 = 98.
        /// </summary>
        public class Compound
        {
            public string name,symbol;
            public string[] elements;
            public double[] weights;
            public int[] counts;
            public Compound(string n,string s,string[] e,double[] w,int[] c){name=n;symbol=s;elements=e;weights=w;counts=c;}
            public double Mass=>weights.Select((w,i)=>w*counts[i]).Sum();
        }
        /// <summary>
        /// Species lists the reactants first and then the products, with reactants giving how many
        /// lead the list; mass, coeff and gas run parallel to species, e.g. "CaCO3 → CaO + CO2" has
        /// reactants = 1.
        /// </summary>
        public class Reaction
        {
            public string equation;
            public string[] species;
            public double[] mass,coeff;
            public bool[] gas;
            public int reactants;
            public Reaction(string eq,string[] s,double[] m,double[] c,bool[] g,int r){equation=eq;species=s;mass=m;coeff=c;gas=g;reactants=r;}
        }

        /// <summary>
        /// Atomic weights per element set; row s lines up column by column with Elements[s] and
        /// Percents[s], e.g. row 0 is C, H, O → 12, 1, 16.
        /// </summary>
        static readonly double[][] Atomic=new[]{
            new[]{12d,1,16}, new[]{1d,32,16}, new[]{12d,1}, new[]{56d,16}, new[]{14d,16}
        };
        /// <summary>
        /// Default mass percentages for chapters 6 and 7; each row sums to 100, within the 0.15
        /// tolerance Evaluate checks.
        /// </summary>
        static readonly double[][] Percents=new[]{
            new[]{40d,6.67,53.33},
            new[]{2.04,32.65,65.31},
            new[]{92.31,7.69},
            new[]{70d,30d},
            new[]{30.43,69.57},
        };
        /// <summary>
        /// Element sets for chapters 6 and 7, listed by Choices and indexed by s in Describe and
        /// Evaluate.
        /// </summary>
        public static readonly string[][] Elements=new[]{
            new[]{"C","H","O"}, new[]{"H","S","O"}, new[]{"C","H"}, new[]{"Fe","O"}, new[]{"N","O"}
        };
        /// <summary>
        /// Compounds for chapter 5; s picks the compound and t picks one of its elements.
        /// </summary>
        public static readonly Compound[] Compounds=new[]{
            new Compound("পানি","H2O",new[]{"H","O"},new[]{1d,16},new[]{2,1}),
            new Compound("সালফিউরিক এসিড","H2SO4",new[]{"H","S","O"},new[]{1d,32,16},new[]{2,1,4}),
            new Compound("অ্যালুমিনিয়াম সালফেট","Al2(SO4)3",new[]{"Al","S","O"},new[]{27d,32,16},new[]{2,3,12}),
            new Compound("গ্লুকোজ","C6H12O6",new[]{"C","H","O"},new[]{12d,1,16},new[]{6,12,6}),
            new Compound("সোডিয়াম ক্লোরাইড","NaCl",new[]{"Na","Cl"},new[]{23d,35.5},new[]{1,1}),
            new Compound("তুঁতে","CuSO4·5H2O",new[]{"Cu","S","O","H"},new[]{63.5,32,16,1},new[]{1,1,9,10}),
            new Compound("ক্যালসিয়াম কার্বনেট","CaCO3",new[]{"Ca","C","O"},new[]{40d,12,16},new[]{1,1,3}),
        };
        // Equations are the subject of the practice. Coefficients are molar ratios, not mass ratios.
        public static readonly Reaction[] Reactions=new[]{
            new Reaction("2Mg + O2 → 2MgO",new[]{"Mg","O2","MgO"},new[]{24d,32,40},new[]{2d,1,2},new[]{false,true,false},2),
            new Reaction("N2 + 3H2 → 2NH3",new[]{"N2","H2","NH3"},new[]{28d,2,17},new[]{1d,3,2},new[]{true,true,true},2),
            new Reaction("2H2 + O2 → 2H2O",new[]{"H2","O2","H2O"},new[]{2d,32,18},new[]{2d,1,2},new[]{true,true,false},2),
            new Reaction("H2 + Cl2 → 2HCl",new[]{"H2","Cl2","HCl"},new[]{2d,71,36.5},new[]{1d,1,2},new[]{true,true,true},2),
            new Reaction("4Al + 3O2 → 2Al2O3",new[]{"Al","O2","Al2O3"},new[]{27d,32,102},new[]{4d,3,2},new[]{false,true,false},2),
            new Reaction("CaCO3 → CaO + CO2",new[]{"CaCO3","CaO","CO2"},new[]{100d,56,44},new[]{1d,1,1},new[]{false,false,true},1),
            new Reaction("Na2CO3 + 2HCl → 2NaCl + H2O + CO2",new[]{"Na2CO3","HCl","NaCl","H2O","CO2"},new[]{106d,36.5,58.5,18,44},new[]{1d,2,2,1,1},new[]{false,false,false,false,true},2),
            new Reaction("2Mg(NO3)2 → 2MgO + 4NO2 + O2",new[]{"Mg(NO3)2","MgO","NO2","O2"},new[]{148d,40,46,32},new[]{2d,2,4,1},new[]{false,false,true,true},1),
            new Reaction("SiCl4 + 4H2O → Si(OH)4 + 4HCl",new[]{"SiCl4","H2O","Si(OH)4","HCl"},new[]{170d,18,96,36.5},new[]{1d,4,1,4},new[]{false,false,false,false},2),
            new Reaction("CaCO3 + H2O + CO2 → Ca(HCO3)2",new[]{"CaCO3","H2O","CO2","Ca(HCO3)2"},new[]{100d,18,44,162},new[]{1d,1,1,1},new[]{false,false,true,false},3),
            new Reaction("Mg + Cl2 → MgCl2",new[]{"Mg","Cl2","MgCl2"},new[]{24d,71,95},new[]{1d,1,1},new[]{false,true,false},2),
            new Reaction("CaO + CO2 → CaCO3",new[]{"CaO","CO2","CaCO3"},new[]{56d,44,100},new[]{1d,1,1},new[]{false,true,false},2),
            new Reaction("Mg + 2HCl → MgCl2 + H2",new[]{"Mg","HCl","MgCl2","H2"},new[]{24d,36.5,95,2},new[]{1d,2,1,1},new[]{false,false,false,true},2),
            new Reaction("Al2O3 + 6HCl → 2AlCl3 + 3H2O",new[]{"Al2O3","HCl","AlCl3","H2O"},new[]{102d,36.5,133.5,18},new[]{1d,6,2,3},new[]{false,false,false,false},2),
            new Reaction("CH4 + 2O2 → CO2 + 2H2O",new[]{"CH4","O2","CO2","H2O"},new[]{16d,32,44,18},new[]{1d,2,1,2},new[]{true,true,true,false},2),
        };

        /// <summary>
        /// Mode titles for chapter c; any c outside 1–10 throws ArgumentOutOfRangeException, which
        /// is an ArgumentException, so Evaluate's catch turns it into an invalid Result; an m past
        /// the array end raises IndexOutOfRangeException, which that catch does not handle.
        /// </summary>
        public static string[] Modes(int c)
        {
            switch(c){
                case 1:return new[]{"মোল থেকে গ্যাসের আয়তন","ভর থেকে গ্যাসের আয়তন","কণা থেকে গ্যাসের আয়তন","দ্রবণের আয়তন","পাতলাকরণের শেষ আয়তন"};
                case 2:return new[]{"মোল থেকে কণাসংখ্যা","ভর থেকে কণাসংখ্যা","গ্যাসের আয়তন থেকে কণা","দ্রবণে দ্রবের কণাসংখ্যা","ভর থেকে মোট পরমাণু","ভর থেকে নির্দিষ্ট মৌলের পরমাণু","একটি কণার ভর","গ্যাস থেকে নির্দিষ্ট মৌলের পরমাণু","মোল থেকে নির্দিষ্ট মৌলের পরমাণু","দ্রবণে নির্দিষ্ট মৌলের পরমাণু","মোল থেকে মোট পরমাণু","গ্যাস থেকে মোট পরমাণু"};
                case 3:return new[]{"আয়তন ও মোল থেকে","আয়তন ও ভর থেকে","ঘনত্ব থেকে","তাপমাত্রা ও চাপ থেকে"};
                case 4:return new[]{"মোলারিটি নির্ণয়","প্রয়োজনীয় দ্রবের ভর","দ্রবণের আয়তন","মোলার ভর নির্ণয়","পাতলাকরণ","একই দ্রবের দুই দ্রবণ মেশানো"};
                case 5:return new[]{"সংকেত থেকে মৌলের শতাংশ","নমুনায় মৌলের ভর","উপাদানের ভর থেকে শতাংশ","তুঁতের কেলাস পানির শতাংশ","পরীক্ষায় কেলাস পানির শতাংশ"};
                case 6:return new[]{"শতাংশ থেকে স্থূল সংকেত","ভর থেকে স্থূল সংকেত","অবশিষ্ট শতাংশ থেকে"};
                case 7:return new[]{"শতাংশ ও মোলার ভর থেকে","শতাংশ ও বাষ্পঘনত্ব থেকে","স্থূল সংকেতের গুণিতক"};
                // Describe and Evaluate depend on this order: index 8 is the coefficient-balancing
                // exercise and needs no numeric input.
                case 8:return new[]{"মোল → মোল","গ্রাম → গ্রাম","কণা → কণা","লিটার → লিটার","গ্রাম → লিটার","লিটার → গ্রাম","মোল → গ্রাম","দ্রবণ → গ্রাম","সমীকরণের সহগ যাচাই"};
                // Index 3 is the solution exercise, which Evaluate accepts only for two-reactant
                // equations.
                case 9:return new[]{"ভর দিয়ে লিমিটিং বিক্রিয়ক","মোল দিয়ে লিমিটিং বিক্রিয়ক","কণা দিয়ে লিমিটিং বিক্রিয়ক","দ্রবণের সঙ্গে বিক্রিয়া"};
                case 10:return new[]{"শতকরা উৎপাদ","প্রকৃত উৎপাদের ভর","প্রয়োজনীয় বিক্রিয়কের ভর","বিশুদ্ধতার সংশোধন","বিশুদ্ধতা ও শতকরা উৎপাদ"};
                default:throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Selection list for chapter c; the position picked becomes s, indexing Reactions,
        /// Elements, Compounds or MoleCountMathController.Substances to match the branch taken
        /// here.
        /// </summary>
        public static string[] Choices(int c)
        {
            if(c>=8) return Reactions.Select(r=>r.equation).ToArray();
            if(c==6||c==7) return Elements.Select(e=>string.Join(" : ",e)).ToArray();
            if(c==5) return Compounds.Select(s=>s.name+" ("+s.symbol+")").ToArray();
            return MoleCountMathController.Substances.Select(s=>s.name+" ("+s.formula+")").ToArray();
        }
        /// <summary>
        /// Target list for chapter c. For chapters 1 and 3, t==1 asks for millilitres. For chapter
        /// 8 it lists every ordered species pair, so three species give 0→1, 0→2, 1→0, 1→2, 2→0,
        /// 2→1, the same order Pair decodes. For chapters 9 and 10 it lists the products only, and
        /// t is an offset into them.
        /// </summary>
        public static string[] Targets(int c,int choice)
        {
            if(c==1||c==3) return new[]{"ফল লিটারে","ফল মিলিলিটারে"};
            if(c==8){
                var r=Reactions[choice];var list=new System.Collections.Generic.List<string>();
                for(int i=0;i<r.species.Length;i++)for(int j=0;j<r.species.Length;j++)if(i!=j)list.Add(r.species[i]+" → "+r.species[j]);
                return list.ToArray();
            }
            if(c>=9){var r=Reactions[choice];return r.species.Skip(r.reactants).Select(s=>"উৎপাদ: "+s).ToArray();}
            if(c==5) return Compounds[choice].elements;
            if(c==2)return EntityElements(choice);
            return new[]{"প্রদত্ত তথ্য ব্যবহার করো"};
        }
        /// <summary>
        /// Element symbols for chapter 2 selection s; t from Targets picks one, and the same
        /// position in EntityCounts(s) gives its atom count.
        /// </summary>
        static string[] EntityElements(int s)
        {
            return new[]{
                "H,O","C,O","H","O","N","Na,Cl","H,Cl","Na,S,O","Na,C,O","H,S,O","C","Ca,C,O",
                "C,H","N,H","Ca,O,Cl","Cu,S,O,H","Mg,N,O","C,H,O","Ca,O","N,O","Cl","Na,O,H","Ca,H,C,O"
            }[s].Split(',');
        }
        /// <summary>
        /// Atom counts parallel to EntityElements(s), e.g. row 0 pairs "H,O" with {2,1}; Evaluate
        /// uses the count as a per-particle multiplier in the per-element modes.
        /// </summary>
        static int[] EntityCounts(int s)
        {
            return new[]{new[]{2,1},new[]{1,2},new[]{2},new[]{2},new[]{2},new[]{1,1},new[]{1,1},
                new[]{2,1,4},new[]{2,1,3},new[]{2,1,4},new[]{1},new[]{1,1,3},new[]{1,4},new[]{1,3},
                new[]{1,1,2},new[]{1,1,9,10},new[]{1,2,6},new[]{6,12,6},new[]{1,1},new[]{1,2},
                new[]{2},new[]{1,1,1},new[]{1,2,2,6}}[s];
        }
        /// <summary>
        /// Decodes target t by walking species pairs in the same nested order Targets uses, e.g. t
        /// = 3 with three species gives from = 1, to = 2; a t past the last pair falls back to the
        /// first reactant → first product.
        /// </summary>
        public static void Pair(Reaction r,int t,out int from,out int to)
        {
            int o=0;for(int i=0;i<r.species.Length;i++)for(int j=0;j<r.species.Length;j++)if(i!=j){if(o++==t){from=i;to=j;return;}}from=0;to=r.reactants;
        }
        /// <summary>
        /// Builds the Spec for one exercise; title defaults to the mode name and q to a generic
        /// hint, and each chapter branch returns early with its own labels and defaults.
        /// </summary>
        public static Spec Describe(int c,int m,int s,int t)
        {
            string title=Modes(c)[m],q="প্রদত্ত রাশি ও একক শনাক্ত করো। সূত্রে মান বসিয়ে হিসাব করো।",unit="গ্রাম",v="আয়তন (লিটার)",ml="আয়তন (মিলিলিটার)",mass="নমুনার ভর (গ্রাম)",moles="মোল সংখ্যা",conc="মোলারিটি (মোল/লিটার)";
            if(c==1){q="গ্যাসের ক্ষেত্রে প্রমাণ অবস্থা: ০° সেলসিয়াস ও ১ বায়ুমণ্ডল চাপ। দ্রবণে শেষ দ্রবণের আয়তন ব্যবহার করো।";
                // The volume modes take one input (moles, mass or particle count); the unit shows
                // millilitres when t == 1 because Evaluate multiplies by 1000 at the end.
                if(m<3)return new Spec(title,q,t==1?"মিলিলিটার":"লিটার",new[]{m==0?moles:m==1?mass:"কণাসংখ্যা"},m==0?0.5:m==1?10:5);
                if(m==3)return new Spec(title,q,"মিলিলিটার",new[]{mass,conc},10.6,0.5);
                // Default dilution: 0.5 M × 250 mL ÷ 0.01 M gives a final volume of 12500 mL in
                // Evaluate.
                return new Spec(title,"পাতলাকরণে দ্রবের মোল অপরিবর্তিত থাকে। শেষ ঘনমাত্রা প্রথমটির বেশি হতে পারে না।","মিলিলিটার",new[]{"প্রথম মোলারিটি","প্রথম আয়তন (মিলিলিটার)","শেষ মোলারিটি"},0.5,250,0.01);}
            if(c==2){q="কণার ধরন খেয়াল করো: অণু, পরমাণু বা সংকেত একক। প্রতি মোল নির্দিষ্ট কণায় ৬.০২৩ × ১০²³টি কণা।";
                // Label choice follows Evaluate's grouping: modes 3 and 9 take molarity and
                // millilitres, mode 6 takes nothing (it needs only the molar mass), modes 0/8/10
                // take moles, 2/7/11 take gas litres, and the rest take grams; 200 is the default
                // millilitre value.
                return new Spec(title,q,m==6?unit:"টি",m==3||m==9?new[]{conc,ml}:m==6?new string[0]:new[]{m==0||m==8||m==10?moles:m==2||m==7||m==11?v:mass},m==0||m==8||m==10?1d:m==2||m==7||m==11?5d:m==3||m==9?0.5:10d,200);}
            if(c==3){q="মোলার আয়তন = এক মোল গ্যাসের আয়তন। ২২.৪ লিটার/মোল কেবল পাঠ্যবইয়ের প্রমাণ অবস্থায় প্রযোজ্য।";
                // Defaults chosen to give about 22.4 L/mol: 11.2 L ÷ 0.5 mol, and 0.082057 ×
                // 273.15 K ÷ 1 atm ≈ 22.41.
                return new Spec(title,q,t==1?"মিলিলিটার/মোল":"লিটার/মোল",m==0?new[]{v,moles}:m==1?new[]{v,mass}:m==2?new[]{"ঘনত্ব (গ্রাম/লিটার)"}:new[]{"তাপমাত্রা (কেলভিন)","চাপ (বায়ুমণ্ডল)"},m==0?11.2:m==1?22.4:m==2?1.964:273.15,m==0?0.5:m==1?44:1);}
            if(c==4){q="মোলারিটি = দ্রবের মোল ÷ শেষ দ্রবণের লিটার আয়তন। মিলিলিটার হলে ১০০০ দিয়ে ভাগ করো।";
                switch(m){
                    // Default 4 g in 100 mL; with M = 40 Evaluate gives 1000×4/(40×100) = 1 M.
                    case 0:return new Spec(title,q,"মোল/লিটার",new[]{mass,ml},4,100);
                    case 1:return new Spec(title,q,unit,new[]{conc,ml},0.5,200);
                    case 2:return new Spec(title,q,"মিলিলিটার",new[]{mass,conc},10.6,0.5);
                    case 3:return new Spec(title,q,"গ্রাম/মোল",new[]{mass,conc,ml},20,0.75,250);
                    // Defaults trace to 0.5 × 250 ÷ 12500 = 0.01 M.
                    case 4:return new Spec(title,"দ্রবের মোল অপরিবর্তিত: প্রথম ঘনমাত্রা × প্রথম আয়তন = শেষ ঘনমাত্রা × শেষ আয়তন।","মোল/লিটার",new[]{"প্রথম মোলারিটি","প্রথম আয়তন (মিলিলিটার)","শেষ আয়তন (মিলিলিটার)"},0.5,250,12500);
                    // Defaults mix to (0.5×200 + 0.1×300)/(200+300) = 130/500 = 0.26 M.
                    default:return new Spec(title,"একই দ্রবের দুই দ্রবণ মেশাও। মোট মোল যোগ করো; আয়তন যোগযোগ্য ধরে হিসাব করা হচ্ছে।","মোল/লিটার",new[]{"প্রথম মোলারিটি","প্রথম আয়তন (মিলিলিটার)","দ্বিতীয় মোলারিটি","দ্বিতীয় আয়তন (মিলিলিটার)"},0.5,200,0.1,300);}}
            if(c==5){q="মৌলের ভরের অংশ × ১০০ = শতকরা সংযুতি। বন্ধনীর বাইরের সংখ্যাটি ভেতরের সব পরমাণুতে প্রযোজ্য।";
                // Modes 0 and 3 need no input. The mode 4 defaults give (22.495 − 21.595)/(22.495
                // − 20) × 100 ≈ 36.07%, the same figure as the fixed mode 3 result. The mode 2
                // defaults give 2/18 × 100 ≈ 11.1%.
                return new Spec(title,q,m==1?unit:"%",m==0||m==3?new string[0]:m==1?new[]{mass}:m==2?new[]{"মৌলের ভর (গ্রাম)",mass}:new[]{"খালি পাত্রের ভর (গ্রাম)","পাত্র ও তুঁতে (গ্রাম)","পাত্র ও শুষ্ক লবণ (গ্রাম)"},m==1?100:m==2?2:20,m==2?18:22.495,21.595);}
            if(c==6||c==7){var e=Elements[s];var labels=e.Select(x=>x+(c==6&&m==1?"-এর ভর (গ্রাম)":"-এর শতাংশ")).ToList();var vals=Percents[s].ToList();
                // Remaining-percent mode leaves out the last element, which Evaluate derives as
                // 100 minus the others.
                if(c==6&&m==2){labels.RemoveAt(labels.Count-1);vals.RemoveAt(vals.Count-1);}
                // For the multiple-of-empirical-formula mode, the inputs are whole atom counts per
                // element rather than percentages.
                if(c==7&&m==2){labels=e.Select(x=>"স্থূল সংকেতে "+x+" পরমাণু").ToList();vals=(s==0?new[]{1d,2,1}:s==1?new[]{2d,1,4}:s==2?new[]{1d,1}:s==3?new[]{2d,3}:new[]{1d,2}).ToList();}
                // Molar mass is appended last; in vapour density mode the default is halved (e.g.
                // 180 → 90) because Evaluate doubles that input back into a molar mass.
                if(c==7){labels.Add(m==1?"বাষ্পঘনত্ব (H2-এর তুলনায়)":"মোলার ভর (গ্রাম/মোল)");vals.Add(s==0?180:s==1?98:s==2?78:s==3?160:92);
                    if(m==1)vals[vals.Count-1]/=2;}
                return new Spec(title,"প্রতি মৌলের ভরকে পারমাণবিক ভর দিয়ে ভাগ করো। ক্ষুদ্রতম ভাগফল দিয়ে ভাগ করে পূর্ণসংখ্যার অনুপাত নাও।","সংকেত",labels.ToArray(),vals.ToArray());}
            // Product index: the first product plus t, clamped to the last species, e.g. Na2CO3 +
            // 2HCl (reactants 2, five species) with t = 5 gives 2 + min(5, 2) = 4, CO2.
            var r=Reactions[s];int bx=r.reactants+Math.Min(t,r.species.Length-r.reactants-1);
            if(c==8){int from,to;Pair(r,t,out from,out to);q=r.equation+"\nসহগ মোলের অনুপাত বোঝায়; সরাসরি ভরের অনুপাত নয়।";
                // Balancing takes no numbers; the hint shows the skeleton equation with its
                // coefficients stripped.
                if(m==8)return new Spec("সমীকরণটি সমতা করো। সব সহগ ক্রমানুসারে লেখো।",Skeleton(r)+"\nসংকেতের নিচের সংখ্যা বদলাবে না। সহগ দিয়ে প্রতিটি মৌলের পরমাণু সংখ্যা সমান করো।","সহগ",new string[0]);
                // Both arrays are indexed by m 0–7 only, which holds because mode 8 has already
                // returned.
                var displayUnit=new[]{"মোল","গ্রাম","কণা","লিটার","গ্রাম","লিটার","মোল","মোল/লিটার"}[m];var inputKind=new[]{"মোল","গ্রাম","টি","লিটার","লিটার","গ্রাম","গ্রাম","গ্রাম"}[m];
                return new Spec(r.species[from]+" থেকে "+r.species[to]+"-এর পরিমাণ নির্ণয় করো।",q,inputKind,m==7?new[]{r.species[from]+" দ্রবণের মোলারিটি",ml}:new[]{r.species[from]+" ("+displayUnit+")"},m==7?0.5:(m==0||m==6?2d:5),200);}
            if(c==9){
                q=r.equation+"\nপ্রতি বিক্রিয়কের মোলকে তার সহগ দিয়ে ভাগ করো। সর্বনিম্ন মানটি উৎপাদের সীমা ঠিক করে।";
                var labels=r.species.Take(r.reactants).Select(a=>a+(m==1?" (মোল)":(m==2?" (কণা)":" (গ্রাম)"))).ToList();
                // Mass-mode defaults are coefficient × molar mass, so the reactants are exactly
                // stoichiometric (2Mg + O2 → 48 g and 32 g) and every reactant comes out limiting;
                // other modes use coefficient × 10.
                var values=r.coeff.Take(r.reactants).Select((a,i)=>(m==0?a*r.mass[i]:a*10)).ToList();
                // The solution mode swaps in molarity and volume for the first reactant and a gram
                // mass for the second; with a different reactant count the per-gram labels stay
                // and Evaluate rejects the request.
                if(m==3&&r.reactants==2){labels=new System.Collections.Generic.List<string>{r.species[0]+"-এর মোলারিটি",r.species[0]+" দ্রবণ (মিলিলিটার)",r.species[1]+"-এর ভর (গ্রাম)"};values=new System.Collections.Generic.List<double>{0.87,865,10};}
                return new Spec(r.species[bx]+"-এর সর্বাধিক উৎপাদ এবং অবশিষ্ট বিক্রিয়ক নির্ণয় করো।",q,m==1?"মোল":(m==2?"টি":"গ্রাম"),labels.ToArray(),values.ToArray());}
            q=r.equation+"\nঅন্য বিক্রিয়ক প্রয়োজনের অতিরিক্ত আছে। তাত্ত্বিক উৎপাদ ও প্রকৃত উৎপাদ আলাদা রাখো।";
            switch(m){
                // With 2Mg + O2 → 2MgO and t = 0: mass ratio 2×40/(2×24) ≈ 1.667, theoretical
                // yield 3.333 g, so 3.25 g gives 97.5%.
                case 0:return new Spec(title,q,"%",new[]{r.species[0]+"-এর ভর (গ্রাম)",r.species[bx]+"-এর প্রকৃত ভর (গ্রাম)"},2,3.25);
                case 1:return new Spec(title,q,unit,new[]{r.species[0]+"-এর ভর (গ্রাম)","শতকরা উৎপাদ (%)"},2,90);
                case 2:return new Spec(title,q,unit,new[]{r.species[bx]+"-এর কাঙ্ক্ষিত ভর (গ্রাম)","শতকরা উৎপাদ (%)"},10,80);
                case 3:return new Spec(title,q,unit,new[]{"অবিশুদ্ধ বিক্রিয়কের ভর (গ্রাম)","বিশুদ্ধতা (%)"},80,90);
                default:return new Spec(title,q,unit,new[]{"অবিশুদ্ধ বিক্রিয়কের ভর (গ্রাম)","বিশুদ্ধতা (%)","শতকরা উৎপাদ (%)"},80,90,80);
            }
        }

        /// <summary>
        /// Fixed-point text with at most six decimals and no trailing zeros, culture-independent,
        /// e.g. 1/3 → "0.333333".
        /// </summary>
        static string F(double x)=>x.ToString("0.######",CultureInfo.InvariantCulture);
        public static string Tex(double x)
        {
            // Nonzero values below 1e-4 or from 1e7 up become mantissa\times10^{e}, e.g. 6.023e23
            // → e = 23, and 5e-5 → floor(−4.30) = −5 → 5\times10^{-5}.
            if(x!=0 && (Math.Abs(x)<0.0001 || Math.Abs(x)>=1e7)){int e=(int)Math.Floor(Math.Log10(Math.Abs(x)));return F(x/Math.Pow(10,e))+"\\times10^{"+e+"}";}
            return F(x);
        }
        /// <summary>
        /// Step-text number formatting is delegated to MoleCountMathController.Number.
        /// </summary>
        static string B(double x)=>MoleCountMathController.Number(x);
        static Result Bad(string s)=>new Result{valid=false,error=s};
        /// <summary>
        /// Wraps the formula and substitution in $…$ and appends "=" plus the result to the
        /// substitution.
        /// </summary>
        static Result Finish(double n,string eq,string sub,string steps)=>new Result{value=n,formula="$"+eq+"$",substitution="$"+sub+"="+Tex(n)+"$",steps=steps};
        /// <summary>
        /// Throws instead of returning, so a guard anywhere inside Evaluate ends the calculation
        /// and its catch reports the message.
        /// </summary>
        static void Positive(double x)
        {
            if(x<=0)throw new ArgumentException("ভাগের রাশি, চাপ, তাপমাত্রা বা প্রয়োজনীয় পরিমাণ শূন্যের বেশি হতে হবে।");
        }
        /// <summary>
        /// Accepts 0 through 100 inclusive.
        /// </summary>
        static void Percent(double x)
        {
            if(x<0||x>100)throw new ArgumentException("শতকরা মান ০ থেকে ১০০-এর মধ্যে দাও।");
        }
        /// <summary>
        /// Computes one exercise from the inputs x, which are read as a, b, d, e (missing ones as
        /// 0). Each chapter branch sets h, eq, sub and steps, or returns early with its own Result.
        /// The shared tail converts to millilitres, checks that the result is finite and formats
        /// it.
        /// </summary>
        public static Result Evaluate(int c,int m,int s,int t,double[] x)
        {
            try{
                // Zero is allowed here, so branches that divide still need Positive on their
                // divisors.
                if(x.Any(a=>double.IsNaN(a)||double.IsInfinity(a)||a<0||a>1e30))return Bad("শূন্য বা ধনাত্মক সসীম মান দাও।");
                // Describe runs first for its unit text, and so that a bad chapter index fails
                // inside the try.
                var specification=Describe(c,m,s,t);
                double a=x.Length>0?x[0]:0,b=x.Length>1?x[1]:0,d=x.Length>2?x[2]:0,e=x.Length>3?x[3]:0,h=0;string eq="",sub="",steps="";
                // Read for every chapter, so s must also be a valid index into Substances even
                // where it selects a reaction or compound.
                var sub0=MoleCountMathController.Substances[s];double M=sub0.mass;
                // Moles from moles, mass or particles times 22.4 L/mol, e.g. 10 g with M = 32 →
                // 0.3125 mol → 7 L. Solution volume in mL is mass ÷ M ÷ molarity × 1000, e.g. 10.6
                // g, M = 106, 0.5 M → 200 mL. Dilution solves C1V1 = C2V2 for V2.
                if(c==1){
                    if(m<3){if(!sub0.gas)return Bad("প্রমাণ অবস্থার গ্যাস নির্বাচন করো। তরল বা কঠিনে এই সূত্র ব্যবহার করা যাবে না।");double n=m==0?a:(m==1?a/M:a/NA);h=n*22.4;eq=m==0?"V=n\\times22.4":(m==1?"V=\\frac{m}{M}\\times22.4":"V=\\frac{N}{N_A}\\times22.4");sub=Tex(n)+"\\times22.4";steps="১. মোল সংখ্যা = "+B(n)+"\n২. মোল × ২২.৪ লিটার/মোল\n৩. আয়তন = "+B(h)+" লিটার";}
                    else if(m==3){Positive(b);h=a/M/b*1000;eq="V=\\frac{m}{MC}\\times1000";sub="\\frac{"+Tex(a)+"}{"+F(M)+"\\times"+Tex(b)+"}\\times1000";steps="১. দ্রবের মোল = "+B(a/M)+"\n২. মোল ÷ মোলারিটি = লিটার\n৩. লিটার × ১০০০ = মিলিলিটার";}
                    else{Positive(a);Positive(d);if(d>a)return Bad("পাতলাকরণে শেষ মোলারিটি প্রথমটির চেয়ে বেশি হতে পারে না।");h=a*b/d;eq="C_1V_1=C_2V_2";sub="V_2=\\frac{"+Tex(a)+"\\times"+Tex(b)+"}{"+Tex(d)+"}";steps="১. প্রথম মোল = "+B(a*b/1000)+"\n২. শেষ আয়তন = "+B(h)+" মিলিলিটার\n৩. আয়তন বৃদ্ধি = "+B(h-b)+" মিলিলিটার";}
                } else if(c==2){
                    // Gas-volume inputs use 22.4 L/mol, so a non-gas is refused.
                    if((m==2||m==7||m==11)&&!sub0.gas)return Bad("গ্যাসের আয়তন থেকে কণা নির্ণয়ে গ্যাস নির্বাচন করো।");
                    // Moles n come from the input by mode group; per is the multiplier: total
                    // atoms per particle for modes 4/10/11, the selected element's count for
                    // 5/7/8/9, else 1; e.g. 1 mol with count 2 gives 1.2046×10^24 atoms.
                    double n=m==0||m==8||m==10?a:(m==2||m==7||m==11?a/22.4:(m==3||m==9?a*b/1000:a/M)),per=m==4||m==10||m==11?sub0.atoms:((m==5||m==7||m==8||m==9)?EntityCounts(s)[t]:1);
                    // Mode 6 ignores the inputs and gives the mass of one particle, M/N_A, e.g.
                    // 18/6.023e23 ≈ 2.99×10^-23 g.
                    h=m==6?M/NA:n*NA*per;eq=m==6?"m_1=\\frac{M}{N_A}":((m==4||m==5||m>=7)?"N=nN_A\\times a":"N=nN_A");
                    sub=m==6?"\\frac{"+F(M)+"}{6.023\\times10^{23}}":Tex(n)+"\\times6.023\\times10^{23}"+(per==1?"":"\\times"+per);
                    steps=m==6?"১. এক মোলের ভর = "+B(M)+" গ্রাম\n২. অ্যাভোগাড্রো সংখ্যা দিয়ে ভাগ করো\n৩. এটি একটি "+sub0.entity+"-এর ভর":
                    "১. পদার্থের মোল = "+B(n)+"\n২. "+sub0.entity+" সংখ্যা = মোল × অ্যাভোগাড্রো সংখ্যা\n৩. "+((m==4||m==10||m==11)?"মোট পরমাণু":((m==5||m==7||m==8||m==9)?EntityElements(s)[t]+" পরমাণু":sub0.entity))+" সংখ্যা = "+B(h);
                } else if(c==3){
                    // All four molar-volume routes need a gas.
                    if(!sub0.gas)return Bad("এই পরীক্ষায় একটি গ্যাস নির্বাচন করো।");
                    if(m==0){Positive(b);h=a/b;eq="V_m=\\frac{V}{n}";sub="\\frac{"+Tex(a)+"}{"+Tex(b)+"}";}
                    if(m==1){Positive(b);h=a*M/b;eq="V_m=\\frac{VM}{m}";sub="\\frac{"+Tex(a)+"\\times"+F(M)+"}{"+Tex(b)+"}";}
                    if(m==2){Positive(a);h=M/a;eq="V_m=\\frac{M}{\\rho}";sub="\\frac{"+F(M)+"}{"+Tex(a)+"}";}
                    // R = 0.082057 L·atm/(mol·K), so T must be in kelvin and P in atmospheres.
                    if(m==3){Positive(a);Positive(b);h=0.082057*a/b;eq="V_m=\\frac{RT}{P}";sub="\\frac{0.082057\\times"+Tex(a)+"}{"+Tex(b)+"}";}
                    // Steps always report litres; the millilitre step is appended at the end when
                    // t == 1.
                    steps="১. গ্যাসের মোলার ভর = "+B(M)+" গ্রাম/মোল\n২. সূত্রে প্রদত্ত মান বসাও\n৩. প্রতি মোলের আয়তন = "+B(h)+" লিটার";
                } else if(c==4){
                    switch(m){
                        // e.g. 4 g, M = 40, 100 mL → 1 M; the 1000 converts mL to L.
                        case 0:Positive(b);h=1000*a/(M*b);eq="C=\\frac{1000m}{MV}";sub="\\frac{1000\\times"+Tex(a)+"}{"+F(M)+"\\times"+Tex(b)+"}";break;
                        // Grams needed = molarity × mL × M / 1000; with zero inputs this is 0, so
                        // no guard is needed.
                        case 1:h=a*b*M/1000;eq="m=\\frac{CVM}{1000}";sub="\\frac{"+Tex(a)+"\\times"+Tex(b)+"\\times"+F(M)+"}{1000}";break;
                        case 2:Positive(b);h=1000*a/(M*b);eq="V=\\frac{1000m}{MC}";sub="\\frac{1000\\times"+Tex(a)+"}{"+F(M)+"\\times"+Tex(b)+"}";break;
                        // Unknown molar mass, e.g. 20 g at 0.75 M in 250 mL → 1000×20/(0.75×250) ≈
                        // 106.7 g/mol.
                        case 3:Positive(b);Positive(d);h=1000*a/(b*d);eq="M=\\frac{1000m}{CV}";sub="\\frac{1000\\times"+Tex(a)+"}{"+Tex(b)+"\\times"+Tex(d)+"}";break;
                        // Dilution requires the final volume to be at least the first volume.
                        case 4:Positive(d);if(d<b)return Bad("পাতলাকরণে শেষ আয়তন প্রথম আয়তনের চেয়ে কম হতে পারে না।");h=a*b/d;eq="C_2=\\frac{C_1V_1}{V_2}";sub="\\frac{"+Tex(a)+"\\times"+Tex(b)+"}{"+Tex(d)+"}";break;
                        // Volumes are treated as additive; Positive(b+e) blocks dividing by a zero
                        // total volume.
                        default:Positive(b+e);h=(a*b+d*e)/(b+e);eq="C=\\frac{C_1V_1+C_2V_2}{V_1+V_2}";sub="\\frac{"+Tex(a*b)+"+"+Tex(d*e)+"}{"+Tex(b+e)+"}";break;}
                    steps=m==1?"১. প্রয়োজনীয় ভর = "+B(h)+" গ্রাম\n২. ওজন করে অল্প পানিতে দ্রবীভূত করো\n৩. ফ্লাস্কে শেষ আয়তন "+B(b)+" মিলিলিটার করো":
                    m==3?"১. দ্রবের মোল = "+B(b*d/1000)+"\n২. ভর ÷ মোল = মোলার ভর\n৩. প্রাপ্ত মানকে নির্বাচিত পদার্থের ভর ধরে নিও না":
                    "১. সব আয়তনের একক মিলিয়ে নাও\n২. মোল = মোলারিটি × লিটার আয়তন\n৩. ফল = "+B(h)+" "+specification.unit;
                } else if(c==5){
                    // Mass share of element t, e.g. oxygen in H2SO4 is 16×4 = 64 of 98 → 65.31%.
                    var comp=Compounds[s];var mass=comp.weights[t]*comp.counts[t];
                    // Mode 0 gives a percentage and mode 1 grams in a sample of a grams. Mode 2 is
                    // element mass ÷ sample mass with a ≤ b. Mode 3 is the fixed 90/249.5 × 100 ≈
                    // 36.07 and ignores the inputs. Mode 4 needs the weighings in the order b > d
                    // > a and gives (b − d)/(b − a) × 100.
                    if(m<2){h=mass/comp.Mass*(m==0?100:a);
                        eq=m==0?"p=\\frac{aA_r}{M}\\times100":"m_E=m\\frac{aA_r}{M}";
                        sub="\\frac{"+F(mass)+"}{"+F(comp.Mass)+"}\\times"+Tex(m==0?100:a);
                        steps="১. "+comp.symbol+"-এর মোলার ভর = "+B(comp.Mass)+"\n২. "+comp.elements[t]+"-এর ভরের অবদান = "+B(mass)+"\n৩. অনুপাত = "+B(mass)+" : "+B(comp.Mass);}
                    else if(m==2){Positive(b);if(a>b)return Bad("মৌলের ভর নমুনার মোট ভরের বেশি হতে পারে না।");h=a/b*100;eq="p=\\frac{m_E}{m}\\times100";sub="\\frac{"+Tex(a)+"}{"+Tex(b)+"}\\times100";steps="১. মৌলের ভর = "+B(a)+" গ্রাম\n২. মোট ভর = "+B(b)+" গ্রাম\n৩. ভরের ভগ্নাংশ × ১০০";}
                    else if(m==3){const double water=36.07214428857716;h=water;eq="p=\\frac{5M_{H_2O}}{M_{hydrate}}\\times100";sub="\\frac{90}{249.5}\\times100";steps="১. CuSO4·5H2O-এর মোলার ভর = ২৪৯.৫\n২. পাঁচ মোল পানির ভর = ৯০ গ্রাম\n৩. পানির ভগ্নাংশ × ১০০";}
                    else{if(!(b>d&&d>a))return Bad("পাত্রসহ তুঁতের ভর > পাত্রসহ শুষ্ক লবণের ভর > খালি পাত্রের ভর হতে হবে।");h=(b-d)/(b-a)*100;eq="p=\\frac{b-c}{b-a}\\times100";sub="\\frac{"+Tex(b-d)+"}{"+Tex(b-a)+"}\\times100";steps="১. তুঁতের ভর = "+B(b-a)+" গ্রাম\n২. অপসারিত পানি = "+B(b-d)+" গ্রাম\n৩. পানির ভর ÷ তুঁতের ভর × ১০০";}
                    // Bars always sum to 100; in mode 1 h is grams, so the bar uses the percentage
                    // instead.
                    var mr=Finish(h,eq,sub,steps);mr.bars=new[]{m==1?(mass/comp.Mass*100):h,100-(m==1?(mass/comp.Mass*100):h)};mr.barLabels=new[]{"নির্বাচিত অংশ","অবশিষ্ট অংশ"};return mr;
                } else if(c==6||c==7){
                    // One value per element of the selected set, in Elements[s] order.
                    int count=Elements[s].Length;double[] vals=x.Take(count).ToArray();
                    // The last element's percentage is derived, e.g. Fe 70 → O 30.
                    if(c==6&&m==2){vals=new double[count];for(int i=0;i<count-1;i++)vals[i]=x[i];vals[count-1]=100-vals.Take(count-1).Sum();}
                    // Also rejects remaining-percent inputs that already reach 100, since the
                    // derived share would be zero or negative.
                    if(vals.Any(z=>z<=0))return Bad("নির্বাচিত প্রতিটি মৌলের পরিমাণ শূন্যের বেশি দাও।");
                    // The mass mode skips the sum check, count inputs must be whole within 1e-8,
                    // and every other mode needs percentages summing to within 0.15 of 100.
                    if(c==6&&m==1){}else if(c==7&&m==2){if(vals.Any(z=>Math.Abs(z-Math.Round(z))>1e-8))return Bad("স্থূল সংকেতে পরমাণুর সংখ্যা পূর্ণসংখ্যা হওয়া চাই।");}
                    else if(Math.Abs(vals.Sum()-100)>0.15)return Bad("মৌলগুলোর মোট শতাংশ প্রায় ১০০ হতে হবে।");
                    // Moles per element are value ÷ atomic weight; count inputs are already a mole
                    // ratio.
                    double[] molRatio=c==7&&m==2?vals:vals.Select((z,i)=>z/Atomic[s][i]).ToArray();
                    // Dividing by the smallest value makes the smallest ratio exactly 1.
                    double min=molRatio.Min();double[] ratioOut=molRatio.Select(z=>z/min).ToArray();
                    // Tries multipliers 1–12 until every scaled ratio is within 0.025 of a
                    // positive integer, e.g. Fe 70/56 = 1.25, O 30/16 = 1.875 → 1:1.5 → factor 2 →
                    // 2:3.
                    int[] ratio=null;for(int factor=1;factor<=12&&ratio==null;factor++){var trial=ratioOut.Select(z=>(int)Math.Round(z*factor)).ToArray();
                        if(trial.All(z=>z>0)&&ratioOut.Select((z,i)=>Math.Abs(z*factor-trial[i])<=0.025).All(z=>z))ratio=trial;}
                    if(ratio==null)return Bad("এই তথ্য থেকে ছোট পূর্ণসংখ্যার অনুপাত মিলছে না। মান বা একক যাচাই করো; ইচ্ছামতো গোল করো না।");
                    // Reduces the integer ratio to lowest terms.
                    int gcd=ratio.Aggregate(Gcd);ratio=ratio.Select(z=>z/gcd).ToArray();
                    // Empirical formula mass, e.g. CH → 12 + 1 = 13.
                    double empiricalMass=ratio.Select((z,i)=>z*Atomic[s][i]).Sum();int multiple=1;
                    // Molecular mass is the input, doubled for vapour density, and must be a whole
                    // multiple of the empirical mass within 0.025, e.g. 78/13 = 6 → C6H6.
                    if(c==7){double givenMass=x[count]*(m==1?2:1);Positive(givenMass);double q=givenMass/empiricalMass;multiple=(int)Math.Round(q);
                        if(multiple<1||Math.Abs(q-multiple)>0.025)return Bad("মোলার ভর স্থূল সংকেতের ভরের পূর্ণসংখ্যা গুণিতক হতে হবে।");}
                    var chemical=Chemical(Elements[s],ratio);var actual=Chemical(Elements[s],ratio.Select(z=>z*multiple).ToArray());
                    // answer holds the formula text for comparing with a normalized user entry;
                    // value is the multiple, which is 1 for chapter 6.
                    return new Result{answer=actual,value=multiple,formula=c==6?"$r_i=\\frac{m_i/A_i}{\\min(m/A)}$":"$k=\\frac{M}{M_{emp}}$",
                        substitution=c==6?"$r="+string.Join(":",ratioOut.Select(Tex))+"$":"$k="+Tex(c==7?(m==1?x[count]*2:x[count]):0)+"/"+Tex(empiricalMass)+"="+multiple+"$",
                        steps="১. মোলের অনুপাত = "+string.Join(" : ",ratioOut.Select(B))+"\n২. স্থূল সংকেত = "+chemical+"; ভর = "+B(empiricalMass)+"\n৩. "+((c==6)?"স্থূল সংকেত":"আণবিক সংকেত")+" = "+actual,
                        bars=ratio.Select(z=>(double)z).ToArray(),barLabels=Elements[s]};
                }
                // Same product index as in Describe, so the labels and the computed species match.
                if(c>=8){var r=Reactions[s];int bx=r.reactants+Math.Min(t,r.species.Length-r.reactants-1);
                if(c==8){int from,to;Pair(r,t,out from,out to);
                    // The answer is the coefficients joined by ":", e.g. "2:1:2", the same form
                    // NormalizeCoefficients produces from typed input.
                    if(m==8)return new Result{answer=string.Join(":",r.coeff.Select(F)),value=1,formula="$N_{left}=N_{right}$",
                        substitution="$a="+string.Join(":",r.coeff.Select(F))+"$",steps="১. প্রতিটি মৌলের পরমাণু দুই পাশে গুনে নাও\n২. ক্ষুদ্রতম সহগ: "+string.Join(" : ",r.coeff.Select(B))+"\n৩. "+r.equation};
                    // Litre inputs (modes 3 and 5) need a gaseous source, and litre outputs (modes
                    // 3 and 4) a gaseous target.
                    if((m==3||m==5)&&!r.gas[from]||(m==3||m==4)&&!r.gas[to])return Bad("আয়তনের রাশির জন্য গ্যাসীয় পদার্থ নির্বাচন করো; প্রমাণ অবস্থায় হিসাব হবে।");
                    // Moles of the source by mode, scaled by the coefficient ratio, e.g. 6 mol H2
                    // in N2 + 3H2 → 2NH3 gives 6 × 2/3 = 4 mol NH3.
                    double n=m==0||m==6?a:(m==1||m==4?a/r.mass[from]:(m==2?a/NA:(m==7?a*b/1000:a/22.4))),ratio=n*r.coeff[to]/r.coeff[from];
                    // Output is moles for mode 0, particles for 2, litres for 3 and 4, and grams
                    // for the rest.
                    h=m==0?ratio:(m==2?ratio*NA:((m==3||m==4)?ratio*22.4:ratio*r.mass[to]));
                    eq="n_B=n_A\\frac{b}{a}";sub=Tex(n)+"\\times\\frac{"+F(r.coeff[to])+"}{"+F(r.coeff[from])+"}"+(m==0?"":"\\times"+Tex(m==2?NA:((m==3||m==4)?22.4:r.mass[to])));
                    steps="১. "+r.species[from]+"-এর মোল = "+B(n)+"\n২. "+r.species[to]+"-এর মোল = "+B(ratio)+"\n৩. চাওয়া এককে ফল = "+B(h)+" "+specification.unit;
                } else if(c==9){
                    // A single-reactant equation has no limiting reactant.
                    if(r.reactants<2)return Bad("লিমিটিং বিক্রিয়কের জন্য অন্তত দুই বিক্রিয়কের সমীকরণ নাও।");
                    if(r.reactants!=2&&m==3)return Bad("দ্রবণের অনুশীলনে দুই বিক্রিয়কের সমীকরণ নাও।");
                    // Moles of each reactant; in solution mode the first comes from molarity ×
                    // mL/1000 and the second from its grams d.
                    double[] quantities=new double[r.reactants];for(int i=0;i<quantities.Length;i++)quantities[i]=m==3?(i==0?a*b/1000:d/r.mass[i]):(m==0?x[i]/r.mass[i]:(m==1?x[i]:x[i]/NA));
                    // The extent of reaction is the smallest moles-over-coefficient, e.g. 48 g Mg
                    // (2 mol) and 16 g O2 (0.5 mol) give 1 and 0.5 → 0.5, with O2 limiting.
                    double[] ext=quantities.Select((nn,i)=>nn/r.coeff[i]).ToArray();double extent=ext.Min();
                    // Reactants tie as limiting within a relative 1e-8; the 1e-40 floor keeps a
                    // zero extent from demanding an exact match.
                    int[] limit=Enumerable.Range(0,ext.Length).Where(i=>Math.Abs(ext[i]-extent)<=Math.Max(Math.Abs(extent)*1e-8,1e-40)).ToArray();
                    // Leftover moles, clamped at zero against rounding; in the example Mg keeps 2
                    // − 0.5×2 = 1 mol (24 g).
                    double[] remaining=quantities.Select((nn,i)=>Math.Max(0,nn-extent*r.coeff[i])).ToArray();
                    // Product in the mode's unit, with solution mode falling to grams; the example
                    // gives 0.5 × 2 × 40 = 40 g MgO.
                    h=extent*r.coeff[bx]*(m==1?1:(m==2?NA:r.mass[bx]));eq="\\xi=\\min\\left(\\frac{n_i}{a_i}\\right)";
                    sub=Tex(extent)+"\\times"+F(r.coeff[bx])+"\\times"+Tex(m==1?1:(m==2?NA:r.mass[bx]));
                    steps="১. "+(limit.Length==quantities.Length?"সব বিক্রিয়ক সমান অনুপাতে শেষ":"লিমিটিং: "+string.Join(", ",limit.Select(i=>r.species[i])))+"\n২. উৎপাদ = "+B(h)+" "+specification.unit+"\n৩. অবশিষ্ট ("+specification.unit+"): "+string.Join("; ",remaining.Select((nn,i)=>r.species[i]+" = "+B(nn*(m==1?1:(m==2?NA:r.mass[i])))));
                    // Returns here, so the shared non-finite check and millilitre step do not run;
                    // the bars are the per-reactant extents.
                    return new Result{value=h,formula="$"+eq+"$",substitution="$"+sub+"="+Tex(h)+"$",steps=steps,bars=ext,barLabels=r.species.Take(r.reactants).ToArray()};
                } else {
                    // Grams of product per gram of the first reactant, e.g. CaCO3 → CaO gives
                    // 56/100 = 0.56.
                    double ratio=r.coeff[bx]*r.mass[bx]/(r.coeff[0]*r.mass[0]);
                    // Actual yield may exceed the theoretical yield only by a tiny rounding
                    // margin.
                    if(m==0){Positive(a);double theory=a*ratio;if(b>theory*1.000000001)return Bad("প্রকৃত উৎপাদ তাত্ত্বিক উৎপাদের বেশি। ভর, আর্দ্রতা বা বিশুদ্ধতার তথ্য যাচাই করো।");h=b/theory*100;
                        eq="Y=\\frac{m_{actual}}{m_{theory}}\\times100";sub="\\frac{"+Tex(b)+"}{"+Tex(theory)+"}\\times100";steps="১. তাত্ত্বিক উৎপাদ = "+B(theory)+" গ্রাম\n২. প্রকৃত উৎপাদ = "+B(b)+" গ্রাম\n৩. শতকরা উৎপাদ = "+B(h)+"%";
                    }else{Percent(b);if(m==4)Percent(d);if(m==2)Positive(b);
                        // Mode 1 applies the yield, mode 2 inverts it to find the reactant needed,
                        // mode 3 applies purity, and mode 4 applies both, e.g. 80 g × 0.56 × 0.9 ×
                        // 0.8 = 32.256 g CaO.
                        h=m==2?a/(ratio*b/100):a*ratio*b/100*(m==4?d/100:1);
                        eq=m==2?"m_R=\\frac{m_P}{r(Y/100)}":(m==4?"m_P=m_Rr\\frac{p}{100}\\frac{Y}{100}":"m_P=m_Rr\\frac{p}{100}");
                        sub=m==2?"\\frac{"+Tex(a)+"}{"+Tex(ratio*b/100)+"}":Tex(a)+"\\times"+Tex(ratio*b/100*(m==4?d/100:1));
                        steps="১. সমীকরণ থেকে ভরের অনুপাত = "+B(ratio)+"\n২. "+(m==3||m==4?"বিশুদ্ধতার":"উৎপাদের")+" শতাংশকে ভগ্নাংশ করো\n৩. চাওয়া ভর = "+B(h)+" গ্রাম";
                }}}
                // Only the gas-volume results of chapters 1 and 3 are in litres at this point; the
                // solution and dilution modes already give millilitres.
                if(t==1&&(c==1&&m<3||c==3)){h*=1000;sub="("+sub+")\\times1000";steps+="\n৪. মিলিলিটারে রূপান্তর করতে × ১০০০";}
                // A non-finite result becomes an error message instead of a shown value.
                if(double.IsNaN(h)||double.IsInfinity(h))return Bad("এই মানে হিসাব করা যাচ্ছে না। ইনপুট যাচাই করো।");
                return Finish(h,eq,sub,steps);
            }catch(ArgumentException ex){return Bad(ex.Message);}
        }
        /// <summary>
        /// The equation without coefficients, reactants and products in species order.
        /// </summary>
        public static string Skeleton(Reaction r)=>string.Join(" + ",r.species.Take(r.reactants))+" → "+string.Join(" + ",r.species.Skip(r.reactants));
        /// <summary>
        /// Bengali digits become ASCII, and runs of whitespace, commas, semicolons, ঃ and colons
        /// become one ":", so "২, ১ ২" → "2:1:2".
        /// </summary>
        public static string NormalizeCoefficients(string text)
        {
            for(int i=0;i<10;i++)text=text.Replace((char)('০'+i),(char)('0'+i));
            return Regex.Replace(text.Trim(),"[\\s,;ঃ:]+",":");
        }
        /// <summary>
        /// Euclid's algorithm; Aggregate folds it across the whole ratio.
        /// </summary>
        static int Gcd(int a,int b){while(b!=0){int q=a%b;a=b;b=q;}return a;}
        /// <summary>
        /// Counts of 1 are omitted, so {Fe, O} with {2, 3} → "Fe2O3" and {C, H} with {1, 1} → "CH".
        /// </summary>
        static string Chemical(string[] es,int[] cs)=>string.Concat(es.Select((v,i)=>v+(cs[i]==1?"":cs[i].ToString(CultureInfo.InvariantCulture))));
        /// <summary>
        /// Subscript and Bengali digits become ASCII and whitespace is removed, then a 1 directly
        /// after a symbol and not followed by another digit is dropped: "C₁H₂" → "CH2", while "C12"
        /// keeps its digits.
        /// </summary>
        public static string NormalizeFormula(string text)
        {
            string english="₀₁₂₃₄₅₆₇₈₉",bengali="০১২৩৪৫৬৭৮৯";
            for(int i=0;i<10;i++)text=text.Replace(english[i],(char)('0'+i)).Replace(bengali[i],(char)('0'+i));
            text=Regex.Replace(text,"\\s","");
            // Empirical formulas use 1 only as an omitted-one shorthand, e.g. NaOH means Na¹O¹H¹.
            return Regex.Replace(text,"([A-Z][a-z]?)1(?!\\d)","$1");
        }
    }
}
