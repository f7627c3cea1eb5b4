/*
 * Runs a tabbed chemistry lab in Unity. ChapterNineLab keeps one LabModule active at a time, and
 * activating a module makes its OnEnable bind the UI once and call Restart. Each subclass is a
 * small state machine: Advance comes from the main button or a viewport click, Alternate from the
 * secondary button, and Refresh redraws the texts, liquid, particle tokens and marker from the
 * current state, sample and slider value. LabChemistry holds the closed-form ion and pH formulas
 * used by the ion, pH and neutralisation modules. LabViewport turns clicks and horizontal drags on
 * the 3D view into Advance calls and slider moves.
 */
using UnityEngine;using UnityEngine.UI;using TMPro;
namespace WellaLio.Chemistry.ChapterNine{public sealed class ChapterNineLab:MonoBehaviour{public LabModule[] modules;public Button[] tabs;
/// <summary>
/// Each lambda captures its own copy n rather than the loop variable, so every tab selects its own
/// index. Select(0) then opens the first module.
/// </summary>
void Start(){for(int i=0;i<tabs.Length;i++){int n=i;tabs[i].onClick.AddListener(()=>Select(n));}Select(0);}
/// <summary>
/// Only the chosen module stays active. Its tab is made non-interactable, so the open tab cannot be
/// pressed again.
/// </summary>
public void Select(int n){for(int i=0;i<modules.Length;i++){modules[i].gameObject.SetActive(i==n);tabs[i].interactable=i!=n;}}}
/// <summary>
/// Solves x²/(C−x)=k for the positive root, written as 2kC/(√(k²+4kC)+k), which is the same as
/// (−k+√(k²+4kC))/2 without subtracting two nearly equal numbers. With C=0.1 and k=1.8e-5:
/// √(7.2e-6)≈2.683e-3, plus k gives 2.701e-3, and 3.6e-6/2.701e-3≈1.33e-3, so about 1.3% is
/// ionised.
/// </summary>
public static class LabChemistry{public static double WeakIon(double concentration,double k)=>2*k*concentration/(System.Math.Sqrt(k*k+4*k*concentration)+k);
/// <summary>
/// The argument is the net strong-acid concentration; a negative value means excess base. The code
/// solves [H⁺]²−a[H⁺]−1e-14=0. For a≥0 it uses (a+√(a²+4e-14))/2. For a&lt;0 it uses the equivalent
/// 2e-14/(√(a²+4e-14)−a), which avoids cancellation. a=0 gives 1e-7 and pH 7, and a=−0.01 gives
/// 1e-12 and pH 12.
/// </summary>
public static double PH(double netStrongAcid)=>-System.Math.Log10(netStrongAcid>=0?(netStrongAcid+System.Math.Sqrt(netStrongAcid*netStrongAcid+4e-14))/2:2e-14/(System.Math.Sqrt(netStrongAcid*netStrongAcid+4e-14)-netStrongAcid));
/// <summary>
/// Millilitres appear in both the numerator and the denominator, so the ratio is in mol/L. With one
/// equivalent, 0.1 M acid, 25 mL acid and 20 mL base: (2.5−2)/45≈0.0111 mol/L, which gives pH≈1.95.
/// </summary>
public static double TitrationPH(int acidEquivalents,double acidMolarity,double acidMl,double baseMolarity,double baseMl)=>PH((acidEquivalents*acidMolarity*acidMl-baseMolarity*baseMl)/(acidMl+baseMl));}
/// <summary>
/// The states are compared with &lt; and &gt;=, so their declared order is the order of the
/// experiment. Sample indices follow Names: 1 and 3 are weak, 2 and 3 are basic, and 4 is
/// insoluble.
/// </summary>
public sealed class IonLab:LabModule{[SerializeField]State state;protected override string[] Names=>new[]{"HCl","CH₃COOH","NaOH","NH₃","CuO"};public enum State{Dry,WaterReady,Dissolved,Compared}
/// <summary>
/// The slider is the concentration C, from 0.001 to 0.1 mol/L, starting at 0.05.
/// </summary>
public override void Restart(){state=State.Dry;Setup("০১ / আয়নের পরিচয়",.001f,.1f,.05f);Refresh();}
/// <summary>
/// Each call moves forward one state. Reaching Compared asks the question, with answer 0 correct.
/// After that the call returns before Pulse and Refresh.
/// </summary>
public override void Advance(){if(state==State.Dry)state=State.WaterReady;else if(state==State.WaterReady)state=State.Dissolved;else if(state==State.Dissolved){state=State.Compared;Ask("একই ঘনমাত্রায় দুর্বল এসিডে কম আয়ন কেন?","আংশিক আয়নিত হয়","পানি নেই","সব অণু আয়নিত হয়",0);}else return;Pulse();Refresh();}
/// <summary>
/// Halves C, but not below the slider minimum. Setting control.value fires onValueChanged, which
/// calls Change and then Refresh, so no explicit Refresh is needed here.
/// </summary>
public override void Alternate(){if(state<State.Dissolved)return;control.value=Mathf.Max(control.minValue,control.value/2);Pulse();}
/// <summary>
/// The ion concentration is 0 for CuO, the weak-ion root with K=1.8e-5 for weak samples, and C
/// itself for strong samples (full dissociation, so α=100%). C is never below 0.001, so the
/// division is defined.
/// </summary>
public override void Refresh(){bool activeReading=state>=State.Dissolved;bool weak=sample==1||sample==3;bool basic=sample==2||sample==3;double c=control.value;double ions=sample==4?0:weak?LabChemistry.WeakIon(c,1.8e-5):c;double dissociation=ions/c;
Text(sliderLabel,"ঘনমাত্রা C = "+F(c)+" mol/L");control.interactable=state>=State.WaterReady;
// The secondary halving button is enabled only once a reading exists, and the main button turns
// off at Compared.
Protocol(state==State.Dry?"১ / প্রথমে পানি প্রস্তুত করো।":state==State.WaterReady?"২ / এবার নির্বাচিত নমুনা যোগ করো।":state==State.Dissolved?"৩ / ঘনমাত্রা বদলে আয়নের সংখ্যা তুলনা করো।":"৪ / নিচের প্রশ্নের উত্তর দাও।",state==State.Dry?"পানি নাও":state==State.WaterReady?"নমুনা যোগ":"তুলনা শেষ","অর্ধেক ঘনমাত্রা",state<State.Compared,activeReading);
// The equations are indexed by sample, in the same order as Names.
string[] equations={"HCl → H<sup>+</sup> + Cl<sup>−</sup>","CH₃COOH ⇌ H<sup>+</sup> + CH₃COO<sup>−</sup>","NaOH → Na<sup>+</sup> + OH<sup>−</sup>","NH₃ + H₂O ⇌ NH₄<sup>+</sup> + OH<sup>−</sup>","CuO + 2HCl → CuCl₂ + H₂O"};Text(equation,equations[sample]);
Text(notebook,"ল্যাব নোটবুক\n\nC = n / V\nC = "+F(c)+" mol/L\n\n"+(activeReading&&sample!=4?"আয়নিত অংশ α ≈ "+F(dissociation*100,"0.0")+"%\n"+(basic?"[OH⁻]":"[H⁺]")+" ≈ "+F(ions,"0.00E+0")+" mol/L":sample==4?"CuO-এর জন্য দ্রবীভূত আয়নের পাঠ প্রযোজ্য নয়।":"পানি ও নমুনা যোগের অপেক্ষা")+"\n\n"+(sample==4?"CuO পানিতে অদ্রবণীয় ক্ষারক; ক্ষার নয়। এখানে দ্রবীভূত আয়নের হিসাব প্রযোজ্য নয়।":"দুর্বল নমুনা: K = 1.8 × 10⁻⁵\nK = x² / (C − x)\nα = x / C\n\nশক্তি: কত অংশ আয়নিত\nঘনমাত্রা: প্রতি লিটারে কত মোল")+"\n\nগোলক: আয়নের প্রতীক। প্রদর্শিত সংখ্যা বাস্তব অণুর সংখ্যা নয়।");
Text(observation,!activeReading?"শুকনো নমুনার পাশে পানির সুইচ: জলীয় দ্রবণ তৈরি না হলে মিটার সক্রিয় নয়।":sample==4?"তলায় কঠিন CuO থাকে। সব ক্ষারক পানিতে দ্রবীভূত হয় না।":weak?"কিছু অণু আয়নিত হয়। সমান ঘনমাত্রার তীব্র নমুনার তুলনায় মিটারে কম সাড়া।":"প্রায় সম্পূর্ণ আয়নিত: সমান ঘনমাত্রায় বেশি চলনশীল আয়ন।");
Liquid(activeReading?(sample==4?Color.black:basic?Base:Acid):Color.gray,activeReading?.65f:.1f);
// The token count grows with √(ions/0.1)·32, clamped to 2–32. Strong at 0.1 gives 32 and strong at
// 0.05 gives 22. Weak at 0.1 (ions≈1.33e-3) gives 3. CuO always shows 8 black tokens.
Tokens(activeReading?sample==4?8:Mathf.Clamp((int)(System.Math.Sqrt(ions/.1)*32),2,32):0,sample==4?Color.black:Acid,sample==4?Color.black:Base);
// The marker rises from 0.5 by up to 2.5 units, reaching the top when ions equal 0.1 mol/L.
Marker(new Vector3(3.4f,activeReading?.5f+(float)System.Math.Sqrt(ions/.1)*2.5f:.5f,0));}}
public abstract class LabModule:MonoBehaviour{public TMP_Text title,protocol,notebook,observation,equation,actionLabel,secondaryLabel,sliderLabel,question,feedback;public Button action,secondary,reset;public Button[] samples,answers;public TMP_Text[] sampleLabels,answerLabels;public Slider control;public RawImage viewport;public Camera modelCamera;public Transform marker,liquid,movingPart;public Renderer liquidSurface;public Transform[] particles;public Renderer[] particleSurfaces;
public ParticleSystem bubbles;public AudioSource sound;public AudioClip clickSound,successSound;
/// <summary>
/// sample survives Restart, so each restart keeps the chosen sample. bound stops listeners being
/// added again on each OnEnable. A single property block is reused for every tint.
/// </summary>
[SerializeField]protected int sample;[SerializeField]protected bool completed;protected int correctAnswer;protected bool answering;bool bound;MaterialPropertyBlock block;
public static readonly Color Acid=new Color(.98f,.28f,.3f),Base=new Color(.25f,.55f,1),Neutral=new Color(.22f,.88f,.65f);
protected abstract string[] Names { get; }public abstract void Restart();public abstract void Advance();public abstract void Alternate();public abstract void Refresh();
/// <summary>
/// Unity's bool check skips unassigned or destroyed targets. Null becomes an empty string, and
/// every string passes through MultiLangText.Process before display.
/// </summary>
public static void Text(TMP_Text target,string value){if(target)target.text=Utilities.TextRenderSystem.MultiLangText.Process(value??"");}
/// <summary>
/// Uses the invariant culture, so numbers always use "." as the decimal mark whatever the device
/// locale.
/// </summary>
public static string F(double value,string format="0.###")=>value.ToString(format,System.Globalization.CultureInfo.InvariantCulture);
/// <summary>
/// By default any slider move redraws the module. PHLab overrides this to add its own state change.
/// </summary>
protected virtual void Change(float _)=>Refresh();
/// <summary>
/// If no action button is assigned, the module is neither bound nor restarted.
/// </summary>
protected virtual void OnEnable(){if(action){Bind();Restart();}}
void Bind(){if(bound)return;bound=true;action.onClick.AddListener(Advance);secondary.onClick.AddListener(Alternate);reset.onClick.AddListener(Restart);control.onValueChanged.AddListener(Change);for(int i=0;i<samples.Length;i++){int n=i;samples[i].onClick.AddListener(()=>SelectSample(n));}for(int i=0;i<answers.Length;i++){int n=i;answers[i].onClick.AddListener(()=>Answer(n));}}
/// <summary>
/// Indices beyond the current Names are ignored. Picking a sample restarts the experiment with it.
/// </summary>
public void SelectSample(int index){if(index>=Names.Length)return;sample=index;Restart();}
/// <summary>
/// SetValueWithoutNotify keeps Change and Refresh from running before the subclass has reset its
/// state. Each Restart calls Refresh itself afterwards. Sample buttons without a name are hidden,
/// answer buttons are hidden, and bubbles are cleared.
/// </summary>
protected void Setup(string heading,float min,float max,float value,bool integral=false){completed=false;answering=false;Text(title,heading);Text(feedback,"");Text(question,"");control.minValue=min;control.maxValue=max;control.wholeNumbers=integral;control.SetValueWithoutNotify(value);for(int i=0;i<samples.Length;i++){samples[i].gameObject.SetActive(i<Names.Length);if(i<Names.Length)Text(sampleLabels[i],Names[i]);}foreach(var item in answers)item.gameObject.SetActive(false);action.interactable=true;secondary.interactable=true;control.interactable=true;if(bubbles)bubbles.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);}
protected void Protocol(string text,string primary,string other,bool primaryEnabled=true,bool otherEnabled=true){Text(protocol,text);Text(actionLabel,primary);Text(secondaryLabel,other);action.interactable=primaryEnabled;secondary.interactable=otherEnabled;}
/// <summary>
/// Exactly three choices are written into the first three answer buttons and labels.
/// </summary>
protected void Ask(string prompt,string a,string b,string c,int correct){answering=true;correctAnswer=correct;Text(question,prompt);string[]choices={a,b,c};for(int i=0;i<3;i++){answers[i].gameObject.SetActive(true);answers[i].interactable=true;Text(answerLabels[i],choices[i]);}}
/// <summary>
/// A wrong answer only shows a hint and leaves the buttons live for another try. A correct answer
/// marks the module completed and disables all choices.
/// </summary>
void Answer(int index){if(!answering)return;if(index!=correctAnswer){Text(feedback,"আবার ভাবো—পর্যবেক্ষণ ও নোটবুকের তথ্য মিলিয়ে দেখো।");return;}completed=true;answering=false;Text(feedback,"সঠিক! এই পরীক্ষাটি সম্পন্ন। অন্য নমুনা নিয়ে একই ধারণা যাচাই করো।");foreach(var item in answers)item.interactable=false;if(Application.isPlaying){if(sound&&successSound)sound.PlayOneShot(successSound);if(bubbles)bubbles.Emit(18);}}
/// <summary>
/// StopAllCoroutines ends any running Pop, so repeated presses restart the scale bounce instead of
/// stacking it. Sound and particles play only in play mode.
/// </summary>
protected void Pulse(){if(!Application.isPlaying)return;if(sound&&clickSound)sound.PlayOneShot(clickSound);if(bubbles)bubbles.Emit(8);StopAllCoroutines();StartCoroutine(Pop());}
/// <summary>
/// The scale is 1+0.12·sin(24t)·e^(−7t) over 0.45 s of unscaled time, so it still runs while the
/// game is paused. At t≈0.065 the scale is about 1.076, and it is reset to exactly one at the end.
/// </summary>
System.Collections.IEnumerator Pop(){Vector3 origin=Vector3.one;for(float t=0;t<.45f;t+=Time.unscaledDeltaTime){float k=1+.12f*Mathf.Sin(t*24)*Mathf.Exp(-7*t);movingPart.localScale=origin*k;yield return null;}movingPart.localScale=origin;}
/// <summary>
/// Both _Color and _BaseColor are set, so the tint applies whichever of the two the shader reads.
/// The property block changes the colour without assigning a new material.
/// </summary>
protected void Tint(Renderer target,Color color){if(!target)return;if(block==null)block=new MaterialPropertyBlock();target.GetPropertyBlock(block);block.SetColor("_Color",color);block.SetColor("_BaseColor",color);target.SetPropertyBlock(block);}
/// <summary>
/// The liquid height is 0.12+fill·0.62. A fill of 0.65 gives about 0.52, and 0.1 gives 0.18.
/// </summary>
protected void Liquid(Color color,float fill=.65f){color.a=.82f;Tint(liquidSurface,color);Vector3 s=liquid.localScale;s.y=.12f+fill*.62f;liquid.localScale=s;}
/// <summary>
/// Tokens sit on an 8-column grid: x runs from −1.19 to 1.19 (scaled by separated), and rows are
/// 0.32 apart. Colours alternate by index parity. Tokens past count are hidden, and a count larger
/// than the array simply shows all of them.
/// </summary>
protected void Tokens(int count,Color first,Color second,float separated=1){for(int i=0;i<particles.Length;i++){bool visible=i<count;particles[i].gameObject.SetActive(visible);if(visible){float x=((i%8)-3.5f)*.34f;float y=.4f+(i/8)*.32f;particles[i].localPosition=new Vector3(x*separated,y,-1.25f);particles[i].localScale=Vector3.one*.19f;Tint(particleSurfaces[i],i%2==0?first:second);}}}
/// <summary>
/// Each frame closes a fraction 1−e^(−7·dt) of the gap to markerTarget, which is about 11% at 60
/// fps, so the glide looks the same at any frame rate.
/// </summary>
protected virtual void Update(){if(marker){marker.localPosition=Vector3.Lerp(marker.localPosition,markerTarget,1-Mathf.Exp(-7*Time.unscaledDeltaTime));}
for(int i=0;i<particles.Length;i++)if(particles[i].gameObject.activeSelf)particles[i].Rotate(0,25*Time.unscaledDeltaTime,0);}
/// <summary>
/// Outside play mode the marker is placed at once instead of waiting for Update's glide.
/// </summary>
protected Vector3 markerTarget;protected void Marker(Vector3 position){markerTarget=position;if(!Application.isPlaying)marker.localPosition=position;}}
/// <summary>
/// A click advances only when it is not part of a drag and the action button is interactable. A
/// drag of 700 px spans the whole slider range. pending keeps the part of a move lost to clamping
/// or whole-number rounding, so small drags add up. On PHLab's 0–6 integer slider, one step needs
/// about 117 px.
/// </summary>
public sealed class LabViewport:MonoBehaviour,UnityEngine.EventSystems.IPointerClickHandler,UnityEngine.EventSystems.IDragHandler{public LabModule lab;float pending;public void OnPointerClick(UnityEngine.EventSystems.PointerEventData e){if(!e.dragging&&lab.action.interactable)lab.Advance();}public void OnDrag(UnityEngine.EventSystems.PointerEventData e){if(!lab.control.interactable)return;float before=lab.control.value;pending=Mathf.Clamp(before+pending+e.delta.x*(lab.control.maxValue-lab.control.minValue)/700,lab.control.minValue,lab.control.maxValue)-before;lab.control.value=before+pending;pending-=lab.control.value-before;}}
/// <summary>
/// Sample 0 gives one H⁺ per acid unit and sample 1 gives two. baseMl is the total base added so
/// far.
/// </summary>
public sealed class NeutralisationLab:LabModule{[SerializeField]State state;[SerializeField]double baseMl;public enum State{AcidReady,BuretteReady,Dosing,Endpoint,Recorded}protected override string[] Names=>new[]{"HCl / এক H⁺","H₂SO₄ / দুই H⁺"};
/// <summary>
/// The slider is the drop size, from 0.1 to 5 mL, starting at 1 mL.
/// </summary>
public override void Restart(){baseMl=0;state=State.AcidReady;Setup("০৩ / প্রশমনের ভারসাম্য",.1f,5,1);Refresh();}
/// <summary>
/// Adds one drop, rounded to 3 decimals so repeated sums do not drift, with the total capped at 65
/// mL. The endpoint is reached within 0.051 mL of (sample+1)·25. For example, HCl with 1 mL drops
/// hits 25.0 mL after 25 presses.
/// </summary>
public override void Advance(){if(state==State.AcidReady)state=State.BuretteReady;else if(state==State.BuretteReady||state==State.Dosing){baseMl=System.Math.Min(65,System.Math.Round(baseMl+control.value,3));state=System.Math.Abs(baseMl-(sample+1)*25)<.051?State.Endpoint:State.Dosing;}else if(state==State.Endpoint){state=State.Recorded;Ask("দ্বিক্ষারক H₂SO₄-এর জন্য ক্ষার বেশি লাগে কেন?","দুই সমতুল্য H⁺ দেয়","পাত্র বড়","দ্রবণের রং আলাদা",0);}else return;Pulse();Refresh();}
/// <summary>
/// Removes one drop volume, never going below zero, and re-checks the endpoint. Stepping back is
/// allowed from Endpoint too.
/// </summary>
public override void Alternate(){if(state<State.BuretteReady||state>=State.Recorded)return;baseMl=System.Math.Max(0,System.Math.Round(baseMl-control.value,3));state=System.Math.Abs(baseMl-(sample+1)*25)<.051?State.Endpoint:State.Dosing;Pulse();Refresh();}
/// <summary>
/// Amounts are in mmol. The acid provides 2.5 or 5 H⁺ equivalents, and the base adds 0.1 per mL. A
/// positive surplus means leftover acid. A pH value is computed only for HCl.
/// </summary>
public override void Refresh(){int n=sample+1;double acid=n*.1*25,base_=.1*baseMl;double surplus=acid-base_;string phText=sample==0?F(LabChemistry.TitrationPH(n,.1,25,.1,baseMl),"0.00"):"এই মডেলে গণনা করা হয়নি";
Text(sliderLabel,"প্রতি চাপে ক্ষার: "+F(control.value,"0.0")+" mL");control.interactable=state>=State.BuretteReady&&state<State.Recorded;
// The main button stops at the 65 mL cap. Stepping back needs some base already added.
Protocol(state==State.AcidReady?"১ / ২৫ mL এসিড প্রস্তুত। ব্যুরেট ভরো।":state==State.Endpoint?"৩ / ঠিক অনুপাত! শেষবিন্দু নথিভুক্ত করো।":state==State.Recorded?"৪ / অনুপাতের কারণ ব্যাখ্যা করো।":surplus<0?"বেশি ক্ষার পড়েছে। ভার্চুয়াল এক ধাপ ফেরত নিয়ে ছোট ফোঁটায় চেষ্টা করো।":"২ / ক্ষার যোগ করো। কাছাকাছি এলে ফোঁটার মাপ কমাও।",state==State.AcidReady?"ব্যুরেট প্রস্তুত":state==State.Endpoint?"শেষবিন্দু নথিভুক্ত":"এক ফোঁটা ক্ষার","এক ধাপ ফেরত",state<State.Recorded&&baseMl<65,state>=State.BuretteReady&&state<State.Recorded&&baseMl>0);
Text(equation,sample==0?"HCl + NaOH → NaCl + H₂O":"H₂SO₄ + 2NaOH → Na₂SO₄ + 2H₂O");
Text(notebook,"ল্যাব নোটবুক\n\na Cₐ Vₐ = b Cᵦ Vᵦ\na = "+n+", b = 1\nCₐ = Cᵦ = 0.100 mol/L\nVₐ = 25.0 mL\n\nH⁺ সমতুল্য = "+F(acid,"0.###")+" mmol\nযোগ করা OH⁻ = "+F(base_,"0.###")+" mmol\nVᵦ = "+F(baseMl,"0.0")+" mL\n\nশেষবিন্দুর Vᵦ = "+(n*25)+" mL\nঅবশিষ্ট "+(surplus>=0?"H⁺":"OH⁻")+" = "+F(System.Math.Abs(surplus),"0.###")+" mmol\npH: "+phText+"\n\nH⁺ + OH⁻ → H₂O\nলাল ও নীল টোকেন জোড়ায় অপসারিত হয়।\n\nH₂SO₄: দুই সমতুল্যের হিসাব; দ্বিতীয় আয়নীকরণের pH সরল করা হয়নি।");
Text(observation,state==State.Endpoint?"H⁺ ও OH⁻-এর সমতুল্য সংখ্যা মিলেছে। আয়তন শুধু একাই শেষবিন্দু নির্ধারণ করে না।":"লাল: অবশিষ্ট এসিড • নীল: অতিরিক্ত ক্ষার • দোলকের ঝোঁক: মোলের অসমতা।");
// The liquid reads as neutral when the surplus is under 0.005 mmol. Tokens are 8 per mmol, capped
// at 40, so HCl starts with 20 and H₂SO₄ with 40. The moving part tilts 6° per mmol. The marker
// falls from 3.5 to 1.0 as base goes from 0 to 65 mL.
Liquid(System.Math.Abs(surplus)<.005?Neutral:surplus>0?Acid:Base);Tokens(Mathf.Clamp((int)(System.Math.Abs(surplus)*8),0,40),surplus>0?Acid:Base,surplus>0?Acid:Base);movingPart.localRotation=Quaternion.Euler(0,0,(float)surplus*6);Marker(new Vector3(2.8f,3.5f-(float)baseMl/65*2.5f,0));}}
/// <summary>
/// Index 2 is pure water, which cannot be diluted further.
/// </summary>
public sealed class PHLab:LabModule{[SerializeField]State state;public enum State{Sample,Probe,Diluted,Recorded}protected override string[] Names=>new[]{"এসিড / HCl","ক্ষার / NaOH","বিশুদ্ধ পানি"};
/// <summary>
/// The integer slider counts tenfold dilutions, from 0 to 6.
/// </summary>
public override void Restart(){state=State.Sample;Setup("০২ / pH-এর দশগুণ সিঁড়ি",0,6,0,true);Refresh();}
/// <summary>
/// Entering Diluted quietly sets the slider to one dilution. Answer 1 is correct.
/// </summary>
public override void Advance(){if(state==State.Sample)state=State.Probe;else if(state==State.Probe){state=State.Diluted;control.SetValueWithoutNotify(1);}else if(state==State.Diluted){state=State.Recorded;Ask("pH ৩ থেকে ৪ হলে [H⁺] কী হয়?","দশগুণ বাড়ে","দশ ভাগের এক ভাগ হয়","একই থাকে",1);}else return;Pulse();Refresh();}
/// <summary>
/// Setting control.value already fires Change, which refreshes once, and this method then refreshes
/// again.
/// </summary>
public override void Alternate(){if(state<State.Probe||state>=State.Recorded||sample==2)return;state=State.Diluted;control.value=Mathf.Min(6,control.value+1);Pulse();Refresh();}
/// <summary>
/// Slider moves count as dilution only between Probe and Diluted. In other states they change
/// nothing on screen.
/// </summary>
protected override void Change(float value){if(state>=State.Probe&&state<State.Recorded){state=State.Diluted;Refresh();}}
/// <summary>
/// raw is 0.01/10^steps, and base is passed as negative acid. With 0 steps, HCl reads pH 2. With 6
/// steps, [H⁺]≈(1e-8+2.0025e-7)/2≈1.05e-7, giving pH≈6.98, so dilution approaches 7 without
/// crossing it. Water reads exactly 7.
/// </summary>
public override void Refresh(){double raw=sample==2?0:.01/System.Math.Pow(10,control.value);double p=LabChemistry.PH(sample==1?-raw:raw);bool measured=state>=State.Probe;
Text(sliderLabel,"দশগুণ লঘুকরণ: "+F(control.value,"0")+" বার");control.interactable=measured&&state<State.Recorded&&sample!=2;
Protocol(state==State.Sample?"১ / দ্রবণে pH প্রোব বসাও।":state==State.Probe?"২ / দশগুণ লঘুকরণ করে লিফটের অবস্থান দেখো।":state==State.Diluted?"৩ / সিঁড়ি ও নোটবুকের হিসাব মিলিয়ে নাও।":"৪ / ঘাতের পরিবর্তন ব্যাখ্যা করো।",state==State.Sample?"প্রোব বসাও":state==State.Probe?"দশগুণ পাতলা":"হিসাব মিলেছে","আরও দশগুণ পাতলা",state<State.Recorded,measured&&state<State.Recorded&&sample!=2&&control.value<6);
Text(equation,"pH = −log₁₀[H<sup>+</sup>]     [H<sup>+</sup>] = 10<sup>−pH</sup>");
Text(notebook,"ল্যাব নোটবুক\n\nতাপমাত্রা: ২৫°C\nশুরুর দ্রব: 0.01 mol/L\nবিশুদ্ধ পানিতে যোগ করা দ্রব নেই\nলঘুকরণ গুণক = 10^"+F(control.value,"0")+"\nC = "+F(raw,"0.00E+0")+" mol/L\n\n"+(measured?"pH = "+F(p,"0.00")+"\n[H⁺] = "+F(System.Math.Pow(10,-p),"0.00E+0")+" mol/L":"প্রোব বসালে পাঠ দেখা যাবে।")+"\n\nএক ধাপ = দশগুণ\nদুই ধাপ = একশ গুণ\n\nখুব লঘু দ্রবণে পানির নিজস্ব আয়নীকরণও ধরা হয়েছে। pH ৭-এর দিকে যায়।\n\nলিটমাস এসিড/ক্ষার চেনে; নির্ভুল pH জানায় না। নির্দেশকের রং আনুমানিক।");
Text(observation,measured?sample==2?"বিশুদ্ধ পানি: pH ৭। পানি দিয়ে পাতলা করলেও নিরপেক্ষ থাকে।":sample==0?"পাতলা করলে [H⁺] কমে; লিফট pH ৭-এর দিকে ওঠে।":"পাতলা করলে [OH⁻] কমে; লিফট pH ৭-এর দিকে নামে।":"প্রোব ছাড়া শুধু রং দেখে নির্ভুল pH বলা যায় না।");
// The colour blends from Acid at pH 0 to Base at pH 14. The marker climbs diagonally at
// (−3.7+0.53p, 0.35+0.17p), so pH 7 sits near (0.01, 1.54).
Liquid(Color.Lerp(Acid,Base,(float)p/14),.65f);Tokens(0,Acid,Base);Marker(new Vector3(-3.7f+(float)p*.53f,.35f+(float)p*.17f,0));}}}
