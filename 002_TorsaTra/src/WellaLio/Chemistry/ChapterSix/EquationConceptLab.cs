/*
 * Runs a two-mode lab over a fixed table of reactions. In balance mode, the learner's coefficients
 * in c are drawn into a TeX equation. They are then checked element by element, with bars for each
 * element and the total reactant and product mass. In ratio mode, the table's correct coefficients
 * scale every species from a chosen amount of one species. Start wires the controls once and calls
 * Load, and every later change goes through Refresh, which redraws all output.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;

namespace WellaLio.Chemistry.ChapterSix
{
    public class EquationConceptLab : MonoBehaviour
    {
        public TMP_Dropdown reaction, given; public Slider amount; public TMP_Text amountLabel, explanation, status, amounts, feedback; public TMP_Text[] speciesLabels, atomLabels; public GameObject[] speciesRows; public Image[] leftBars, rightBars; public Button[] plus, minus;
        public Button balanceMode, ratioMode, hint, reset; public GameObject coefficients, ratioControls; public TEXDraw equation;
        /// <summary>
        /// Arrays are parallel by species index: atoms[species][element] counts each entry of
        /// elements in that formula, masses are grams per mole, and species before split are
        /// reactants.
        /// </summary>
        public sealed class Reaction { public string name; public string[] formulas, elements; public int split; public int[] correct; public double[] masses; public int[][] atoms; public Reaction(string n, string[] f, int s, string[] e, int[] c, double[] m, int[][] a) { name=n;formulas=f;split=s;elements=e;correct=c;masses=m;atoms=a; } }
        /// <summary>
        /// Each entry has at most five species and five elements, matching the five rows, bars and
        /// buttons the loops assume; for water, atoms {2,0},{0,2},{2,1} are the H and O counts of
        /// H2, O2 and H2O.
        /// </summary>
        public static readonly Reaction[] Reactions = { new Reaction("পানি তৈরি", new[]{"H2","O2","H2O"}, 2, new[]{"H","O"}, new[]{2,1,2}, new[]{2.0,32,18}, new[]{new[]{2,0},new[]{0,2},new[]{2,1}}),
            new Reaction("ম্যাগনেসিয়াম ও অক্সিজেন", new[]{"Mg","O2","MgO"}, 2, new[]{"Mg","O"}, new[]{2,1,2}, new[]{24.0,32,40}, new[]{new[]{1,0},new[]{0,2},new[]{1,1}}),
            new Reaction("অ্যামোনিয়া তৈরি", new[]{"N2","H2","NH3"}, 2, new[]{"N","H"}, new[]{1,3,2}, new[]{28.0,2,17}, new[]{new[]{2,0},new[]{0,2},new[]{1,3}}),
            new Reaction("কার্বনেট ও অ্যাসিড", new[]{"Na2CO3","HCl","NaCl","H2O","CO2"}, 2, new[]{"Na","C","O","H","Cl"}, new[]{1,2,2,1,1}, new[]{106.0,36.5,58.5,18,44}, new[]{new[]{2,1,3,0,0},new[]{0,0,0,1,1},new[]{1,0,0,0,1},new[]{0,0,1,2,0},new[]{0,1,2,0,0}}),
            new Reaction("অ্যালুমিনিয়াম অক্সাইড ও অ্যাসিড", new[]{"Al2O3","HCl","AlCl3","H2O"}, 2, new[]{"Al","O","H","Cl"}, new[]{1,6,2,3}, new[]{102.0,36.5,133.5,18}, new[]{new[]{2,3,0,0},new[]{0,0,1,1},new[]{1,0,0,3},new[]{0,1,2,0}}) };
        /// <summary>
        /// The reaction dropdown index selects directly into Reactions, so its options must follow
        /// the same order.
        /// </summary>
        Reaction R { get { return Reactions[reaction.value]; } }
        static string N(double v) { return MoleCountMathController.Number(v); }
        /// <summary>
        /// c holds one coefficient for each of up to five species, changed only by the plus, minus
        /// and hint buttons and reset to 1 by Load.
        /// </summary>
        static void T(TMP_Text t,string s){MoleCountMathController.Set(t,s);} bool ratio; bool bound; int[] c=new int[5];
        /// <summary>
        /// bound keeps listeners from being added twice; plus and minus clamp each coefficient to
        /// 1..12, and j copies b so each lambda keeps its own index.
        /// </summary>
        void Start(){if(bound)return;bound=true;reaction.onValueChanged.AddListener((int _)=>Load());given.onValueChanged.AddListener((int _)=>Refresh());amount.onValueChanged.AddListener((float _)=>Refresh());for(int b=0;b<5;b++){int j=b;plus[b].onClick.AddListener(()=>{c[j]=System.Math.Min(12,c[j]+1);Refresh();});minus[b].onClick.AddListener(()=>{c[j]=System.Math.Max(1,c[j]-1);Refresh();});}balanceMode.onClick.AddListener(()=>{ratio=false;Refresh();});ratioMode.onClick.AddListener(()=>{ratio=true;Refresh();});reset.onClick.AddListener(Load);hint.onClick.AddListener(()=>{for(int b=0;b<R.correct.Length;b++)c[b]=R.correct[b];Refresh();T(feedback,"");});Load();}
        /// <summary>
        /// Values are set without notify so only the final Refresh runs; the given dropdown is
        /// rebuilt because each reaction has different species.
        /// </summary>
        public void Load(){for(int b=0;b<5;b++)c[b]=1;given.ClearOptions();given.AddOptions(R.formulas.Select(f=>Utilities.TextRenderSystem.MultiLangText.Process(f)).ToList());given.SetValueWithoutNotify(0);amount.SetValueWithoutNotify(1f);Refresh();}
        /// <summary>
        /// Ratio mode shows the correct coefficients, not the learner's; a coefficient of 1 is left
        /// out of the equation text.
        /// </summary>
        public void Refresh(){var r=R;coefficients.SetActive(!ratio);ratioControls.SetActive(ratio);hint.gameObject.SetActive(!ratio);T(feedback,"");balanceMode.GetComponent<Image>().color=!ratio?new Color(0,.55f,.58f):new Color(.03f,.25f,.30f);ratioMode.GetComponent<Image>().color=ratio?new Color(0,.55f,.58f):new Color(.03f,.25f,.30f);var use=ratio?r.correct:c;equation.text="$"+string.Join(" + ",Enumerable.Range(0,r.split).Select(i=>(use[i]==1?"":use[i].ToString())+r.formulas[i]))+"\\rightarrow "+string.Join(" + ",Enumerable.Range(r.split,r.formulas.Length-r.split).Select(i=>(use[i]==1?"":use[i].ToString())+r.formulas[i]))+"$";bool bal=true;double l=0,rmass=0;
            for(int a=0;a<r.formulas.Length;a++)if(a<r.split)l+=use[a]*r.masses[a];else rmass+=use[a]*r.masses[a];
            // One loop drives species rows up to formulas.Length and element rows up to
            // elements.Length separately. For water at 1,1,1, H gives 2 | 2 but O gives 2 | 1, so
            // bal is false; at 2,1,2 they give 4 | 4 and 2 | 2.
            for(int a=0;a<5;a++){speciesRows[a].SetActive(a<r.formulas.Length);if(a<r.formulas.Length)T(speciesLabels[a],r.formulas[a]+"   ×   "+N(c[a]));bool has=a<r.elements.Length;atomLabels[a].gameObject.SetActive(has);leftBars[a].transform.parent.gameObject.SetActive(has);rightBars[a].transform.parent.gameObject.SetActive(has);if(has){int ln=0,rn=0;for(int b=0;b<r.formulas.Length;b++)if(b<r.split)ln+=use[b]*r.atoms[b][a];else rn+=use[b]*r.atoms[b][a];
                        // Bars are scaled by the larger side with a floor of 1, so the larger
                        // count fills fully and zero counts avoid division by zero.
                        bal&=ln==rn;T(atomLabels[a],r.elements[a]+":   "+N(ln)+"  |  "+N(rn));float mx=System.Math.Max(1,System.Math.Max(ln,rn));Fill(leftBars[a],ln/mx);Fill(rightBars[a],rn/mx);rightBars[a].color=ln==rn?new Color(.4f,.9f,.6f):new Color(1,.6f,.3f);}}
            T(status,bal?"প্রতিটি মৌলের পরমাণু সংখ্যা সমান — সমতাকরণ হয়েছে।":"দুই পাশে পরমাণু গুনে সহগ বদলাও। সূচক বদলাবে না।");
            // Balance mode shows total masses, such as 34 g against 18 g for water at 1,1,1. Ratio
            // mode divides the amount by the chosen species' coefficient: 1 mol H2O gives 0.5,
            // hence 1 mol H2 (2 g) and 0.5 mol O2 (16 g).
            if(!ratio){T(explanation,"");T(amounts,"সমীকরণের সহগ মোলের অনুপাত প্রকাশ করে।\nবর্তমান সহগে মোট ভর: "+N(l)+" গ্রাম  |  "+N(rmass)+" গ্রাম\n"+(bal?"পরমাণু ও মোট ভর সংরক্ষিত।":"মোট ভর মেলালেই যথেষ্ট নয়; প্রতিটি মৌলও মেলাতে হবে।"));if(bal&&System.Linq.Enumerable.Range(0,r.correct.Length).Any(i=>c[i]!=r.correct[i]))T(feedback,"");}
            else{double extent=amount.value/r.correct[given.value];T(amountLabel,"নির্বাচিত পদার্থ: "+N(amount.value)+" মোল");T(explanation,"");T(amounts,string.Join("\n",System.Linq.Enumerable.Range(0,r.formulas.Length).Select(i=>r.formulas[i]+": "+N(extent*r.correct[i])+" মোল  =  "+N(extent*r.correct[i]*r.masses[i])+" গ্রাম")));T(feedback,"");}
        }
        /// <summary>
        /// Stretches the image from its parent's left edge to the given fraction through
        /// anchorMax.x, zeroing offsets so anchors alone set the size.
        /// </summary>
        static void Fill(Image image,float value){RectTransform rt=image.rectTransform;rt.anchorMin=Vector2.zero;rt.anchorMax=new Vector2(value,1);rt.offsetMin=rt.offsetMax=Vector2.zero;}
    }
}
