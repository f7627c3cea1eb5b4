/*
 * Runs a guess-then-watch lesson on Graham's law along a tube between two end Transforms. Start
 * computes the meeting point once from the square roots of the two molar masses, builds the ruler
 * and guess marker, wires the buttons and calls ResetLesson to enter the Guess phase. BeginRace
 * locks the guess, may wait for both cotton plugs to be soaked and placed, and then StartDiffusion
 * spawns molecule models and gas columns that all read the shared progress value _prog. Update
 * advances _prog over raceDuration, and FinishRace forms the ring, pops the callout bubble and
 * prints the verdict. ResetLesson can be called in any phase to tear everything down.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// Graham's law in 3D. An NH₃ plug and an HCl plug sit at the two
    /// empty ends of a tube; both vapours diffuse along the axis and meet.
    /// √(36.5/17) ≈ 1.47× faster for NH₃, so the white NH₄Cl ring forms
    /// nearer HCl. The user's drag-marker guess is compared with the real
    /// ring position, measured as a percentage of the tube from the HCl end.
    /// </summary>
    public class GrahamDiffusion3D : MonoBehaviour
    {
        [Header("Tube axis (empties at each end)")]
        [Tooltip("বাম প্রান্ত — NH3 তুলা")] [SerializeField] private Transform nh3End;
        [Tooltip("ডান প্রান্ত — HCl তুলা")] [SerializeField] private Transform hclEnd;
        [SerializeField] private float tubeRadius = 0.5f;

        [Header("Molecules")]
        [Tooltip("URP/Lit material (Emission ON) shared by all atoms")] [SerializeField] private Material atomMaterial;
        [SerializeField] private Material bondMaterial;
        [SerializeField] private int nh3Count = 22;
        [SerializeField] private int hclCount = 22;
        [SerializeField] private float moleculeScale = 0.7f;
        [SerializeField] private Transform moleculeParent;

        [Header("Scene helpers")]
        [SerializeField] private NH4ClRing ring;
        [SerializeField] private GuessMarker3D guessMarker;
        [SerializeField] private TubeRuler ruler;

        [SerializeField] private float raceDuration = 8f;              // seconds

        [Header("Cotton soak-and-place (interactive)")]
        [Tooltip("বাম তুলা — beaker-এ ভিজিয়ে নলের বাম প্রান্তে বসবে")]
        [SerializeField] private CottonPlug nh3Cotton;
        [SerializeField] private CottonPlug hclCotton;
        [Tooltip("NH3 দ্রবণের beaker (বাম)")] [SerializeField] private Transform nh3Beaker;
        [Tooltip("HCl দ্রবণের beaker (ডান)")] [SerializeField] private Transform hclBeaker;
        [SerializeField] private Color nh3WetColor = new Color(0.78f, 0.86f, 0.98f);
        [SerializeField] private Color hclWetColor = new Color(0.80f, 0.95f, 0.80f);

        [Header("Gas smoke (the visible spreading cloud)")]
        [Tooltip("Quad + GasCloud material + Billboard prefab")]
        [SerializeField] private GameObject gasPuffPrefab;
        [SerializeField] private int gasPuffPerSide = 40;
        [SerializeField] private float gasMaxAlpha = 0.35f;
        [SerializeField] private Color nh3GasColor = new Color(0.80f, 0.90f, 1f);
        [SerializeField] private Color hclGasColor = new Color(0.85f, 1f, 0.85f);

        [Header("Ring Callout Bubble")]
        [Tooltip("A World Space Canvas UI Element (e.g. Panel with Text)")]
        [SerializeField] private GameObject ringCalloutBubble;
        [Tooltip("The final target scale for the bubble in world space (keep this very low, e.g. 0.015)")]
        [SerializeField] private float bubbleTargetScale = 0.015f;

        [Header("UI (uGUI + TMP)")]
        [SerializeField] private Button startButton;
        [SerializeField] private Button resetButton;
        [SerializeField] private TMP_Text statusText, verdictText;

        [Header("Copy — bilingual ({r}=real %, {g}=guess %)")]
        [SerializeField, TextArea] private string stWait = "অনুমান করো — সাদা রিং কোথায় হবে? মার্কার টেনে START চাপো। | Guess where the ring forms, then Start.";
        [SerializeField, TextArea] private string stSoak = "তুলা beaker-এ ভিজিয়ে নলের মুখে বসানো হচ্ছে… | Soaking the cotton and plugging the tube…";
        [SerializeField, TextArea] private string stRace = "ব্যাপন চলছে… হালকা <color=#55A0FF>NH₃</color> দ্রুত ছড়াচ্ছে। | Diffusing… light <color=#55A0FF>NH₃</color> moves faster.";
        [SerializeField, TextArea] private string stDone = "রিং তৈরি! | Ring formed!";
        [SerializeField, TextArea] private string vNear = "দারুণ! রিং <color=#55F080>HCl</color> থেকে {r}% দূরে (তোমার অনুমান {g}%). √(36.5/17)≈1.47, তাই হালকা <color=#55A0FF>NH₃</color> বেশি পথ যায়।\nNice! Ring is {r}% from <color=#55F080>HCl</color> (you guessed {g}%). <color=#55A0FF>NH₃</color> travels ~1.47× farther.";
        [SerializeField, TextArea] private string vFar = "রিং <color=#55F080>HCl</color> থেকে {r}% দূরে (অনুমান {g}%). হালকা <color=#55A0FF>NH₃</color> দ্রুত, তাই রিং ভারী <color=#55F080>HCl</color>-এর কাছে।\nRing is {r}% from <color=#55F080>HCl</color> (you guessed {g}%). Light <color=#55A0FF>NH₃</color> is faster, so the ring sits near heavy <color=#55F080>HCl</color>.";

        // numeric molar masses — never rendered
        private const float M_NH3 = 17f, M_HCl = 36.5f;

        /// <summary>
        /// Fraction of the tube from the NH3 end where the vapours meet, set in Start as
        /// √36.5/(√17+√36.5) ≈ 6.042/10.165 ≈ 0.594, so the meeting point lies past the middle, on
        /// the HCl side.
        /// </summary>
        private float MeetFracFromNH3;

        /// <summary>
        /// Guess, then PlacingCotton (only when all four cotton and beaker references are set),
        /// then Racing, then Done; ResetLesson returns to Guess from any phase.
        /// </summary>
        private enum Phase { Guess, PlacingCotton, Racing, Done }
        private Phase _phase = Phase.Guess;
        /// <summary>
        /// Race progress from 0 to 1. Spawned molecules and gas columns get a lambda that reads
        /// this field each time, so they all follow one clock.
        /// </summary>
        private float _prog;
        private readonly System.Collections.Generic.List<GameObject> _molecules = new System.Collections.Generic.List<GameObject>();
        private readonly System.Collections.Generic.List<GameObject> _gasColumns = new System.Collections.Generic.List<GameObject>();
        /// <summary>
        /// World-space meeting point and the unnormalized NH3→HCl vector, both fixed in Start;
        /// moving the end Transforms later does not update them.
        /// </summary>
        private Vector3 _meet, _axis;
        /// <summary>
        /// Cotton positions recorded in Start, before any placement, so ResetLesson can put the
        /// plugs back.
        /// </summary>
        private Vector3 _nh3CottonRest, _hclCottonRest;

        private void Start()
        {
            // Every position below depends on both ends, so without them the component disables
            // itself and Update never runs.
            if (nh3End == null || hclEnd == null)
            {
                Debug.LogError("GrahamDiffusion3D: assign nh3End and hclEnd Transforms.");
                enabled = false; return;
            }
            float diffA = Mathf.Sqrt(M_NH3), diffB = Mathf.Sqrt(M_HCl);
            MeetFracFromNH3 = diffB / (diffA + diffB);
            _meet = Vector3.Lerp(nh3End.position, hclEnd.position, MeetFracFromNH3);
            _axis = hclEnd.position - nh3End.position;

            if (ruler != null) ruler.Build(nh3End.position, hclEnd.position, tubeRadius);
            if (guessMarker != null) guessMarker.Setup(nh3End.position, hclEnd.position, 0.5f);
            if (nh3Cotton != null) _nh3CottonRest = nh3Cotton.transform.position;
            if (hclCotton != null) _hclCottonRest = hclCotton.transform.position;
            // Listeners are added only here in Start, so each button gets one handler for the
            // component's lifetime.
            if (startButton != null) startButton.onClick.AddListener(BeginRace);
            if (resetButton != null) resetButton.onClick.AddListener(ResetLesson);
            if (ringCalloutBubble) ringCalloutBubble.SetActive(false);

            // Puts the scene into the Guess phase: marker at the middle, Start button enabled,
            // verdict cleared, wait text shown.
            ResetLesson();
        }

        private void Update()
        {
            if (_phase != Phase.Racing) return;
            // With raceDuration 8, each frame adds deltaTime/8, so progress reaches 1 after about
            // 8 seconds. The 0.1 floor keeps a zero or negative duration from dividing by zero or
            // running progress backwards.
            _prog += Time.deltaTime / Mathf.Max(0.1f, raceDuration);
            // Clamping before FinishRace leaves followers at exactly 1. Because FinishRace leaves
            // the Racing phase, it runs once per race.
            if (_prog >= 1f) { _prog = 1f; FinishRace(); }
        }

        public void BeginRace()
        {
            // Ignores repeated clicks and calls made during placement, racing or after the ring is
            // done; only ResetLesson reopens the Guess phase.
            if (_phase != Phase.Guess) return;
            if (guessMarker != null) guessMarker.SetLocked(true);
            if (startButton != null) startButton.interactable = false;

            // Soaking is animated only when both plugs and both beakers are assigned; otherwise
            // diffusion starts at once.
            bool soak = nh3Cotton != null && hclCotton != null && nh3Beaker != null && hclBeaker != null;
            if (soak)
            {
                _phase = Phase.PlacingCotton;
                SetStatus(stSoak);
                StartCoroutine(CottonThenRace());
            }
            else StartDiffusion();
        }

        private IEnumerator CottonThenRace()
        {
            // Each Place coroutine is started on its own plug, so the two plugs move at the same
            // time; this routine only polls each frame until both report Placed.
            nh3Cotton.StartCoroutine(nh3Cotton.Place(nh3Beaker, nh3End, nh3WetColor));
            hclCotton.StartCoroutine(hclCotton.Place(hclBeaker, hclEnd, hclWetColor));
            while (!nh3Cotton.Placed || !hclCotton.Placed) yield return null;
            StartDiffusion();
        }

        private void StartDiffusion()
        {
            _phase = Phase.Racing; _prog = 0f;
            SetStatus(stRace);
            // Spawned after _prog is reset to 0, so the first progress value that clouds and
            // columns read is 0.
            SpawnClouds();
            CreateGasColumns();
        }

        private void FinishRace()
        {
            _phase = Phase.Done;
            // The ring gets the raw axis vector; NH4ClRing normalizes it and falls back to
            // Vector3.right if it is near zero.
            if (ring != null) ring.Form(_meet, _axis, tubeRadius);
            if (ringCalloutBubble)
            {
                // Places the bubble just above the tube wall at the meeting point: a tubeRadius of
                // 0.5 puts it 0.6 units above the axis.
                ringCalloutBubble.transform.position = _meet + Vector3.up * (tubeRadius + 0.1f);
                ringCalloutBubble.SetActive(true);
                StartCoroutine(PopBubbleAnimation(ringCalloutBubble.transform, bubbleTargetScale));
            }
            SetStatus(stDone);
            // Reveal runs last, so the verdict replaces the empty text left by ResetLesson.
            Reveal();
        }

        public void ResetLesson()
        {
            // Stops the cotton wait loop and the bubble pop started on this component, so a reset
            // during placement cannot later start diffusion. Coroutines started on the plugs
            // themselves are not stopped by this call.
            StopAllCoroutines();
            _phase = Phase.Guess; _prog = 0f;
            ClearMolecules();
            ClearGasColumns();
            if (ring != null) ring.Clear();
            if (ringCalloutBubble) ringCalloutBubble.SetActive(false);
            if (nh3Cotton != null) nh3Cotton.ResetPlug(_nh3CottonRest);
            if (hclCotton != null) hclCotton.ResetPlug(_hclCottonRest);
            // The marker goes back to the middle, fraction 0.5, and can be dragged again.
            if (guessMarker != null) { guessMarker.SetLocked(false); guessMarker.SetFraction(0.5f); }
            if (startButton != null) startButton.interactable = true;
            if (verdictText != null) verdictText.text = "";
            SetStatus(stWait);
        }

        private void SpawnClouds()
        {
            // Progress units per second, e.g. 1/8 = 0.125 for an 8-second race, passed to every
            // molecule.
            float alongSpeed = 1f / Mathf.Max(0.1f, raceDuration);
            Transform parent = moleculeParent != null ? moleculeParent : transform;
            for (int i = 0; i < nh3Count; i++)
            {
                GameObject m = MoleculeFactory.BuildAmmonia(atomMaterial, bondMaterial);
                // NH3 models start at the NH3 end and HCl models at the HCl end; both are given
                // the same meeting point.
                Spawn(m, nh3End.position, parent, alongSpeed);
            }
            for (int i = 0; i < hclCount; i++)
            {
                GameObject m = MoleculeFactory.BuildHCl(atomMaterial, bondMaterial);
                Spawn(m, hclEnd.position, parent, alongSpeed);
            }
        }

        private void Spawn(GameObject mol, Vector3 gasEnd, Transform parent, float alongSpeed)
        {
            mol.transform.SetParent(parent, true);
            // Overwrites the model's local scale, so moleculeScale is relative to the parent's own
            // scale.
            mol.transform.localScale = Vector3.one * moleculeScale;
            var dm = mol.AddComponent<DiffusingMolecule>();
            // The lambda reads _prog live instead of passing its current value, so every molecule
            // sees the race's present progress.
            dm.Init(gasEnd, _meet, tubeRadius, alongSpeed, () => _prog);
            _molecules.Add(mol);
        }

        private void ClearMolecules()
        {
            // The null check skips models already destroyed elsewhere, since Unity reports
            // destroyed objects as null.
            for (int i = _molecules.Count - 1; i >= 0; i--)
                if (_molecules[i] != null) Destroy(_molecules[i]);
            _molecules.Clear();
        }

        private void CreateGasColumns()
        {
            // Clearing first keeps a repeated start from leaving old columns behind. With no
            // prefab, the race runs without smoke.
            ClearGasColumns();
            if (gasPuffPrefab == null) return;
            Transform parent = moleculeParent != null ? moleculeParent : transform;

            var no1 = new GameObject("NH3 Gas");
            var col1 = no1.AddComponent<GasColumn>();
            // Both columns share puff count, alpha, parent and progress reader, and differ only in
            // their start end and colour.
            col1.Init(gasPuffPrefab, nh3End.position, _meet, tubeRadius, gasPuffPerSide, nh3GasColor, gasMaxAlpha, () => _prog, parent);
            _gasColumns.Add(no1);

            var no2 = new GameObject("HCl Gas");
            var col2 = no2.AddComponent<GasColumn>();
            col2.Init(gasPuffPrefab, hclEnd.position, _meet, tubeRadius, gasPuffPerSide, hclGasColor, gasMaxAlpha, () => _prog, parent);
            _gasColumns.Add(no2);
        }

        private void ClearGasColumns()
        {
            for (int i = _gasColumns.Count - 1; i >= 0; i--)
                if (_gasColumns[i] != null) Destroy(_gasColumns[i]);
            _gasColumns.Clear();
        }

        private void Reveal()
        {
            if (verdictText == null) return;
            // The marker stores 0 at NH3 and 1 at HCl, so the guess is flipped to be measured from
            // HCl. With no marker, the guess counts as 50%.
            float guessFromHcl = guessMarker != null ? 1f - guessMarker.Fraction : 0.5f;
            float realFromHcl = 1f - MeetFracFromNH3;                         // ring sits nearer HCl
            // Worked example: the real value is 1 − 0.594 = 0.406, which rounds to 41; a guess
            // left at the middle gives 50.
            int r = Mathf.RoundToInt(realFromHcl * 100f), g = Mathf.RoundToInt(guessFromHcl * 100f);
            // A guess within 8 percentage points counts as near. In the example |50 − 41| = 9, so
            // the far message is shown.
            bool near = Mathf.Abs(g - r) <= 8;
            string msg = (near ? vNear : vFar).Replace("{r}", r.ToString()).Replace("{g}", g.ToString());
            verdictText.text = msg;
        }

        private void SetStatus(string s){ if (statusText != null) statusText.text = s; }
        
        private IEnumerator PopBubbleAnimation(Transform t, float targetScale)
        {
            // Starts from zero so the bubble grows in from nothing.
            t.localScale = Vector3.zero;
            float elapsed = 0f;
            float duration = 0.35f;
            
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float fraction = elapsed / duration;
                
                // Elastic bounce (OutElastic)
                float c4 = (2f * Mathf.PI) / 3f;
                // OutElastic easing: at fraction 0 it gives sin(−π/2)+1 = 0, then overshoots above
                // 1 and settles toward 1, so the bubble briefly grows past targetScale.
                float easedBounce = fraction == 1f ? 1f : Mathf.Pow(2f, -10f * fraction) * Mathf.Sin((fraction * 10f - 0.75f) * c4) + 1f;
                
                t.localScale = Vector3.one * (easedBounce * targetScale);
                yield return null;
            }
            
            // The last frame can carry fraction past 1, so the exact target scale is set once the
            // loop ends.
            t.localScale = Vector3.one * targetScale;
        }

        private void OnDrawGizmosSelected()
        {
            if (nh3End == null || hclEnd == null) return;
            float diffA = Mathf.Sqrt(M_NH3), diffB = Mathf.Sqrt(M_HCl);
            // Recomputes the same meeting fraction as Start, because in the editor Start has not
            // run and _meet is unset.
            Vector3 mp = Vector3.Lerp(nh3End.position, hclEnd.position, diffB / (diffA + diffB));
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(mp, tubeRadius);
        }
    }
}
