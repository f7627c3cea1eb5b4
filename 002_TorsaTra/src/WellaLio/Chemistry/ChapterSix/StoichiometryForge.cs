/*
 * Runs a three-step chemistry lesson: balancing Mg + HCl on a tilting seesaw, finding the limiting
 * reactant of 2Mg + O2 → 2MgO, then working out a percentage yield. Start wires every button and
 * opens the balancing step. LoadPhase shows the matching panel and resets that step's visuals. A
 * correct answer in the first two steps calls the next LoadPhase through a delayed Invoke. The
 * coefficients and the list of spawned particles are shared between the handlers, and TEXDraw
 * shows the notebook math.
 */
using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using TMPro; using TexDrawLib; using Utilities.TextRenderSystem;
namespace WellaLio.Chemistry.ChapterSix {
public class StoichiometryForge:MonoBehaviour {
[Header("--- Master State ---")] public StoichiometryPhase currentPhase;
[Header("--- UI References ---")] public TextMeshProUGUI txtPhaseTitle; public TextMeshProUGUI txtInstruction; public TEXDraw texNotebookMath; public GameObject panelBalancing; public GameObject panelLimiting; public GameObject panelYield;
[Header("--- Phase 1: Balancing (Seesaw) ---")] public RectTransform seesawBeam; public TextMeshProUGUI txtCoeffA; public TextMeshProUGUI txtCoeffB; public Button btnUpA; public Button btnDownA; public Button btnUpB; public Button btnDownB;
[Header("--- Phase 2: Limiting Reactant ---")] public Transform reactionChamber; public GameObject atomPrefabMg; public GameObject moleculePrefabO2; public GameObject moleculePrefabMgO; public Button btnReact; public Button btnSelectMg; public Button btnSelectO2; public TextMeshProUGUI txtLimitingFeedback;
[Header("--- Phase 3: Percentage Yield ---")] public TMP_InputField inputYieldPct; public Button btnCheckYield; public TextMeshProUGUI txtYieldReadout; public ParticleSystem smokeLossVFX;
[Header("--- Audio ---")] public AudioSource audioSrc; public AudioClip sfxSnap; public AudioClip sfxReact; public AudioClip sfxSuccess; public AudioClip sfxError;
/// <summary>
/// Both coefficients start at 1 and the down buttons never take them below 1. activeParticles holds
/// every spawned instance so ClearParticles can destroy them later.
/// </summary>
int coeffA=1; int coeffB=1; List<GameObject> activeParticles=new List<GameObject>();
void Start(){
btnUpA.onClick.AddListener(()=>{coeffA++;UpdateSeesaw();});
// At 1 the value stays put, but UpdateSeesaw still runs and replays the snap sound.
btnDownA.onClick.AddListener(()=>{if(coeffA>1)coeffA--;UpdateSeesaw();});
btnUpB.onClick.AddListener(()=>{coeffB++;UpdateSeesaw();});
btnDownB.onClick.AddListener(()=>{if(coeffB>1)coeffB--;UpdateSeesaw();});
btnReact.onClick.AddListener(RunLimitingReaction);btnSelectMg.onClick.AddListener(()=>CheckLimitingAnswer("Mg"));btnSelectO2.onClick.AddListener(()=>CheckLimitingAnswer("O2"));btnCheckYield.onClick.AddListener(CheckYieldAnswer);
LoadPhase(StoichiometryPhase.Balancing);}
/// <summary>
/// Each panel is active only while currentPhase equals its own phase.
/// </summary>
public void LoadPhase(StoichiometryPhase phase){currentPhase=phase;panelBalancing.SetActive(phase==StoichiometryPhase.Balancing);panelLimiting.SetActive(phase==StoichiometryPhase.LimitingReactant);panelYield.SetActive(phase==StoichiometryPhase.PercentYield);
// Going back to balancing resets both coefficients to 1 before the seesaw is redrawn.
if(phase==StoichiometryPhase.Balancing){txtPhaseTitle.text=MultiLangText.Process("সমতাকরণ (Balancing)");txtInstruction.text=MultiLangText.Process("দাঁড়িপাল্লা সমান করতে সমীকরণটির সমতা বিধান করো।");coeffA=1;coeffB=1;UpdateSeesaw();}
else if(phase==StoichiometryPhase.LimitingReactant){txtPhaseTitle.text=MultiLangText.Process("লিমিটিং বিক্রিয়ক (Limiting Reactant)");txtInstruction.text=MultiLangText.Process("পাত্রে ৫টি Mg এবং ২টি O₂ অণু আছে। 'React' বাটনে চাপ দাও।");SetupLimitingVisuals();}
else if(phase==StoichiometryPhase.PercentYield){txtPhaseTitle.text=MultiLangText.Process("শতকরা উৎপাদ (Percentage Yield)");txtInstruction.text=MultiLangText.Process("বিক্রিয়ায় কিছু গ্যাস উড়ে গেছে! প্রকৃত উৎপাদ ৭৫ গ্রাম। শতকরা উৎপাদ কত?");SetupYieldVisuals();}}
/// <summary>
/// A coefficient of 1 shows as blank, as in written equations.
/// </summary>
void UpdateSeesaw(){txtCoeffA.text=coeffA>1?coeffA.ToString():"";txtCoeffB.text=coeffB>1?coeffB.ToString():"";
// The left mass is coeffA×24 + coeffB×36.5 against a fixed 97 on the right. The tilt is half the
// gap, clamped to ±15 degrees. For example, 1,1 gives 60.5, so (97−60.5)×0.5 = 18.25, clamped to
// 15. 2,2 gives 121, for a tilt of −12. 1,2 gives 97, so the beam sits level.
float left=coeffA*24f+coeffB*36.5f;float tilt=Mathf.Clamp((97f-left)*0.5f,-15f,15f);seesawBeam.localRotation=Quaternion.Euler(0,0,tilt);PlaySound(sfxSnap);
// Only the exact pair 1,2 counts: 2,4 gives a left mass of 194 and is rejected. Invoke finds
// GoToPhase2 by its name string, so renaming that method stops the move to the next step without
// any error.
if(coeffA==1&&coeffB==2){txtInstruction.text=MultiLangText.Process("<color=#57D785>চমৎকার! সমীকরণটি সমতাকৃত হয়েছে।</color>");WriteNotebookMath("\\mathbf{Balanced:}\\\\Mg + 2HCl \\rightarrow MgCl_2 + H_2\\\\ \\\\m_{left} = 97g\\\\m_{right} = 97g");PlaySound(sfxSuccess);Invoke("GoToPhase2",3f);return;}
// The doubled braces escape the TeX braces inside string.Format, and F1 rounds the left mass to
// one decimal.
WriteNotebookMath(string.Format("Mg + HCl \\rightarrow MgCl_2 + H_2\\\\ \\\\m_{{left}} = {0:F1}g\\\\m_{{right}} = 97.0g",left));}
void GoToPhase2(){LoadPhase(StoichiometryPhase.LimitingReactant);}
/// <summary>
/// Clearing first stops particles from piling up when this step is loaded again. The React button
/// is shown again for a fresh run.
/// </summary>
void SetupLimitingVisuals(){ClearParticles();for(int i=0;i<5;i++)SpawnParticle(atomPrefabMg);for(int i=0;i<2;i++)SpawnParticle(moleculePrefabO2);btnReact.gameObject.SetActive(true);txtLimitingFeedback.text="";
WriteNotebookMath("\\mathbf{Reaction:}\\\\2Mg + O_2 \\rightarrow 2MgO\\\\ \\\\ \\text{Given:}\\\\Mg = 5 \\text{ atoms}\\\\O_2 = 2 \\text{ molecules}");}
/// <summary>
/// Hiding the button allows only one reaction per setup.
/// </summary>
void RunLimitingReaction(){btnReact.gameObject.SetActive(false);PlaySound(sfxReact);StartCoroutine(AnimateReaction());}
/// <summary>
/// Two O2 use up 4 Mg and make 4 MgO, so 1 of the 5 Mg is left over. Both are spawned here.
/// </summary>
IEnumerator AnimateReaction(){ClearParticles();for(int i=0;i<4;i++)SpawnParticle(moleculePrefabMgO);SpawnParticle(atomPrefabMg);txtInstruction.text=MultiLangText.Process("বিক্রিয়ার পর ১টি Mg উদ্বৃত্ত আছে। কোন বিক্রিয়কটি সম্পূর্ণ ফুরিয়ে গেছে?");yield return new WaitForSeconds(1f);}
/// <summary>
/// GoToPhase3 is also found by its name string, here after 4 seconds.
/// </summary>
void CheckLimitingAnswer(string choice){if(choice=="O2"){txtLimitingFeedback.text=MultiLangText.Process("<color=#57D785>সঠিক! O₂ আগে শেষ হয়েছে, তাই O₂ হলো লিমিটিং বিক্রিয়ক।</color>");WriteNotebookMath("\\text{Consumed: } 4Mg + 2O_2 \\rightarrow 4MgO\\\\ \\text{Leftover: } 1Mg\\\\ \\\\\\color{#57D785}\\mathbf{Limiting Reactant = O_2}");PlaySound(sfxSuccess);Invoke("GoToPhase3",4f);return;}
txtLimitingFeedback.text=MultiLangText.Process("<color=#E5484D>ভুল। খেয়াল করো, বিক্রিয়ার পর Mg উদ্বৃত্ত আছে (শেষ হয়নি)!</color>");PlaySound(sfxError);}
void GoToPhase3(){LoadPhase(StoichiometryPhase.PercentYield);}
/// <summary>
/// The theoretical mass is 80 g and the actual mass is 75 g. The smoke effect is optional.
/// </summary>
void SetupYieldVisuals(){txtYieldReadout.text="75.0 g";inputYieldPct.text="";if(smokeLossVFX)smokeLossVFX.Play();WriteNotebookMath("\\mathbf{Percentage Yield:}\\\\m_{theory} = 80g\\\\m_{actual} = 75g\\\\ \\\\Y = \\frac{m_{actual}}{m_{theory}} \\times 100\\%");}
/// <summary>
/// The check is an exact string match: 75/80×100 = 93.75, and inputs such as "93.8", "93.750" or "
/// 93.75" are rejected.
/// </summary>
void CheckYieldAnswer(){if(inputYieldPct.text=="93.75"){txtInstruction.text=MultiLangText.Process("<color=#57D785>একদম সঠিক! বাস্তব ল্যাবে ১০০% উৎপাদ পাওয়া যায় না।</color>");WriteNotebookMath("Y = \\frac{75}{80} \\times 100\\%\\\\ \\color{#57D785}\\mathbf{= 93.75\\%}");PlaySound(sfxSuccess);return;}
txtInstruction.text=MultiLangText.Process("<color=#E5484D>হিসাবটি আবার করো। (৭৫ / ৮০) × ১০০ = ?</color>");PlaySound(sfxError);}
/// <summary>
/// The method returns silently if the prefab or chamber is missing. Otherwise it places the
/// particle at a random spot within 2 local units of the chamber's origin.
/// </summary>
void SpawnParticle(GameObject prefab){if(prefab==null||reactionChamber==null)return;GameObject p=Instantiate(prefab,reactionChamber);p.transform.localPosition=Random.insideUnitSphere*2f;activeParticles.Add(p);}
/// <summary>
/// Destroy takes effect at the end of the frame, but the list is emptied right away.
/// </summary>
void ClearParticles(){foreach(GameObject p in activeParticles)Destroy(p);activeParticles.Clear();}
/// <summary>
/// The null check makes the notebook display optional.
/// </summary>
void WriteNotebookMath(string texCode){if(texNotebookMath)texNotebookMath.text=texCode;}
/// <summary>
/// The audio source and each clip are optional.
/// </summary>
void PlaySound(AudioClip clip){if(audioSrc&&clip)audioSrc.PlayOneShot(clip);}
}}
