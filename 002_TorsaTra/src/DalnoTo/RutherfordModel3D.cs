using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// Scene 3 (3D upgrade): Rutherford model design, with Maxwell's correction.
    ///
    ///  - Play: the electron spirals INWARD (because, per Maxwell, a spinning charge radiates
    ///    energy and must collapse in), with small "energy-leak" light pulses trickling off it,
    ///    then into the nucleus it crashes — a real big flash at the impact point, an optional
    ///    full-camera Screen Flash, an error sound, and a Bangla explanation that says WHY it
    ///    failed (not just "it failed").
    ///  - Reset: put it back in a stable orbit, a headline + sub-line the whole time.
    ///
    /// All messaging is driven by inspector UnityEvents (onCrash / onReset) so any
    /// scene-specific reaction (e.g. screen shake) stays wirable without this class needing
    /// to know about it.
    ///
    /// Setup — assign in the Inspector (leave a field empty to skip that beat):
    ///   nucleus .............. a NucleusBuilder3D face on this GameObject (BuildDecorative on Awake)
    ///   electronPrefab ....... Sphere + ElectronCore + TrailRenderer + ElectronOrbiter3D
    ///   spiralPathPrefab ..... LineRenderer + OrbitPath3D (material = OrbitRingGlow)
    ///   energyLeakPrefab ..... PhotonFlash3D (a small/dim variant reads well as a "leak")
    ///   explosion ............. ParticleSystem at the nucleus (emits into NucleusFX)
    ///   impactFlashPrefab .... PhotonFlash3D (a big/bright variant reads well as the crash flash)
    ///   screenFlash .......... (optional) ScreenFlashUI — a full-screen flash on crash
    ///   playButton / resetButton, messageText, messageHeadlineText, messageSubText
    /// </summary>
    public class RutherfordModel3D : MonoBehaviour
    {
        [Header("Atom3DKit — নিউক্লিয়াস")]
        [SerializeField] private NucleusBuilder3D nucleus;
        [SerializeField] private int decorativeNucleonCount = 20;
        [SerializeField] private Color nucleusGlowColor = new Color(1f, 0.3f, 0.7f);

        [Header("Atom3DKit — ইলেকট্রন + শ্রিংকিং অরবিট")]
        [Tooltip("Sphere + ElectronCore + TrailRenderer + ElectronOrbiter3D")]
        [SerializeField] private GameObject electronPrefab;
        [Tooltip("LineRenderer + OrbitPath3D, material = OrbitRingGlow")]
        [SerializeField] private OrbitPath3D spiralPathPrefab;
        [SerializeField] private Color spiralRingColor = new Color(0.55f, 0.68f, 1f, 0.6f);
        [SerializeField] private float spiralRingWidth = 0.03f;

        [Header("ট্রেইলের রঙ — ঠান্ডা নীল থেকে সাদা-গরম (পতনের সাথে বদলায়)")]
        [SerializeField] private Color trailColorStart = new Color(0.3f, 0.85f, 1f);
        [SerializeField] private Color trailColorHot = new Color(1f, 0.95f, 0.75f);

        [Header("এনার্জি লিক — স্পাইরালের সময় ছোট ছোট আলোর ফুঁ (ঐচ্ছিক)")]
        [Tooltip("PhotonFlash3D — Photon Prefab এর মতোই, শুধু ছোট/ম্লান একটা variant হলে ভালো দেখায়")]
        [SerializeField] private PhotonFlash3D energyLeakPrefab;
        [SerializeField] private float energyLeakInterval = 0.22f;
        [SerializeField] private Color energyLeakColor = new Color(0.55f, 0.8f, 1f, 0.8f);

        [Header("বিস্ফোরণ")]
        [SerializeField] private ParticleSystem explosion;
        [Tooltip("PhotonFlash3D — বড়/উজ্জ্বল একটা variant হলে ভালো (impact flash হিসেবে reuse করা হয়)")]
        [SerializeField] private PhotonFlash3D impactFlashPrefab;
        [SerializeField] private Color impactFlashColor = new Color(1f, 0.85f, 0.9f);
        [Tooltip("ঐচ্ছিক — ক্র্যাশের মুহূর্তে পুরো স্ক্রিনে একটা ঝলক (ক্যামেরা ছোঁয়া হয় না, দেখো ScreenFlashUI.cs)")]
        [SerializeField] private ScreenFlashUI screenFlash;
        [SerializeField] private Color screenFlashColor = new Color(1f, 0.75f, 0.85f);

        [Header("Spiral tuning (world units, 3D)")]
        [SerializeField] private float startRadius = 2.6f;
        [SerializeField] private float spiralSeconds = 4f;
        [Tooltip("ঘূর্ণনের গতি — spiral যত ভেতরে যায় তত দ্রুত")]
        [SerializeField] private float baseAngularSpeed = 120f;
        [SerializeField] private float speedUpAsItFalls = 3f;

        [Header("Controls")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button resetButton;
        [SerializeField] private TMP_Text messageText;
        [Tooltip("ঐচ্ছিক — ছোট, ঝাঁঝালো হেডলাইন ('শক্তি হারাচ্ছে...') আলাদা করে দেখাতে চাইলে")]
        [SerializeField] private TMP_Text messageHeadlineText;
        [Tooltip("ঐচ্ছিক — এক লাইনের 'কেন এমন হচ্ছে' ব্যাখ্যা")]
        [SerializeField] private TMP_Text messageSubText;

        [Header("Copy (বাংলা) — হেডলাইন + এক লাইনের ব্যাখ্যা")]
        [SerializeField, TextArea] private string headIdle = "ইলেকট্রন কক্ষপথে ঘুরছে";
        [SerializeField, TextArea] private string subIdle = "'Play Time' চাপলে দেখবে বাস্তবে কী ঘটে।";
        [SerializeField, TextArea] private string headSpiral = "শক্তি হারাচ্ছে ইলেকট্রন...";
        [SerializeField, TextArea] private string subSpiral = "ঘূর্ণায়মান চার্জ শক্তি বিকিরণ করে — তাই কক্ষপথ ছোট হয়ে আসছে।";
        [SerializeField, TextArea] private string headCrash = "💥 ধ্বংস!";
        [SerializeField, TextArea] private string subCrash = "শক্তি হারিয়ে ইলেকট্রন নিউক্লিয়াসে পড়ে গেল — তাই রাদারফোর্ড মডেল ভুল প্রমাণিত হলো।";

        [Header("ইভেন্ট (বাইরের সিস্টেম যেমন ক্যামেরা শেক এখানে জুড়ে নিতে পারে)")]
        [SerializeField] private UnityEvent onCrash;
        [SerializeField] private UnityEvent onReset;

        private OrbitPath3D _spiralPath;   // runtime instance — reused every run (never destroyed)
        private GameObject _electron;      // runtime instance — reused every run (never destroyed)
        private ElectronOrbiter3D _orbiter;
        private float _angleDeg;
        private float _leakTimer;
        private Coroutine _running;
        private readonly List<GameObject> _spawned = new List<GameObject>();

        private void Awake()
        {
            // Built once in Awake, not on reset, so the decorative nucleus is not rebuilt on every
            // run.
            if (nucleus != null) nucleus.BuildDecorative(decorativeNucleonCount, nucleusGlowColor);

            if (spiralPathPrefab != null)
            {
                _spiralPath = Instantiate(spiralPathPrefab, transform);
                _spiralPath.transform.localPosition = Vector3.zero;
                _spiralPath.transform.localRotation = Quaternion.identity;
                _spiralPath.Draw(startRadius, spiralRingColor, spiralRingWidth);
            }

            if (electronPrefab != null && _spiralPath != null)
            {
                // The electron is parented to the spiral path, so the local point returned by the
                // path is also the electron's local position.
                _electron = Instantiate(electronPrefab, _spiralPath.transform);
                _orbiter = _electron.GetComponent<ElectronOrbiter3D>();
                // The orbiter is turned off because its own motion would fight the spiral
                // placement done by this class each frame.
                if (_orbiter != null) _orbiter.enabled = false; // this model drives position itself
            }
        }

        private void OnEnable()
        {
            if (playButton) playButton.onClick.AddListener(Play);
            if (resetButton) resetButton.onClick.AddListener(ResetScene);
            ResetScene();
        }

        private void OnDisable()
        {
            if (playButton) playButton.onClick.RemoveListener(Play);
            if (resetButton) resetButton.onClick.RemoveListener(ResetScene);
            // Clear any spawned leak/impact sprites from a run, and end that run.
            for (int i = 0; i < _spawned.Count; i++)
                if (_spawned[i] != null) Destroy(_spawned[i]);
            _spawned.Clear();
            // StopAllCoroutines ends the run without passing through its finally block, so
            // _running is cleared by hand here.
            StopAllCoroutines();
            _running = null;
        }

        public void Play()
        {
            if (_running != null) return;
            _running = StartCoroutine(SpiralRoutine());
        }

        private IEnumerator SpiralRoutine()
        {
            if (playButton) playButton.interactable = false;

            // The finally block clears _running when the run completes or is stopped through
            // StopCoroutine, so Play is never left locked out.
            try
            {
            // The crash branch is inside try, so it runs only if the loop ends normally and not
            // when Reset stops the run.
            SetMessage(headSpiral, subSpiral);
            if (_orbiter != null) _orbiter.SetTrailEmitting(true);
            _leakTimer = 0f;

            float t = 0f;
            while (t < spiralSeconds)
            {
                t += Time.deltaTime;
                // Same schedule as the flat model: radius goes linearly to 0 over spiralSeconds
                // while angular speed grows up to fourfold with the defaults.
                float k = Mathf.Clamp01(t / spiralSeconds); // 0→1
                float r = Mathf.Lerp(startRadius, 0f, k);   // closing in
                float speed = baseAngularSpeed * (1f + speedUpAsItFalls * k);
                _angleDeg += speed * Time.deltaTime;

                PlaceElectron(r, _angleDeg);

                // Colour shift as it heats up: cool blue → white-hot.
                if (_orbiter != null)
                    _orbiter.SetTrailColor(Color.Lerp(trailColorStart, trailColorHot, k));

                TickEnergyLeak(k);
                yield return null;
            }

            // crashed
            PlaceElectron(0f, _angleDeg);
            if (_electron != null) _electron.SetActive(false);
            if (explosion) explosion.Play();   // assign NucleusFX ParticleSystem so it emits pink
            SpawnImpactFlash();

            if (screenFlash != null)
                screenFlash.Flash(screenFlashColor, 0.85f, 0.04f, 0.05f, 0.35f);

            AudioManager.Error();
            SetMessage(headCrash, subCrash);
            onCrash?.Invoke();
            }
            finally
            {
                _running = null;
            }
        }

        private void TickEnergyLeak(float k)
        {
            if (energyLeakPrefab == null || _electron == null) return;

            _leakTimer += Time.deltaTime;
            // The timer resets to zero, not by subtracting the interval, so at low frame rates
            // leaks come less often than every energyLeakInterval.
            if (_leakTimer < energyLeakInterval) return;
            _leakTimer = 0f;

            // Each leak is recorded in _spawned so both Reset and OnDisable can remove it before
            // it finishes its own lifetime.
            var flash = Instantiate(energyLeakPrefab, transform);
            flash.transform.position = _electron.transform.position;
            _spawned.Add(flash.gameObject);

            // Push it outward, away from the nucleus, so it visibly sheds.
            Vector3 outward = _electron.transform.position - transform.position;
            // Near the centre the direction would have no length, so a fixed upward direction is
            // used in its place.
            if (outward.sqrMagnitude < 1e-4f) outward = Vector3.up;
            flash.Launch(outward, energyLeakColor);
        }

        private void SpawnImpactFlash()
        {
            if (impactFlashPrefab == null) return;
            var burst = Instantiate(impactFlashPrefab, transform);
            // The flash is placed on this object's origin, which is where the electron ends at
            // radius 0.
            burst.transform.position = transform.position;
            _spawned.Add(burst.gameObject);
            burst.LaunchStationary(impactFlashColor);
        }

        private void PlaceElectron(float radius, float angleDeg)
        {
            if (_spiralPath == null || _electron == null) return;
            // The ring is resized along with the electron, so the drawn orbit visibly shrinks with
            // it.
            _spiralPath.SetRadius(radius);
            _electron.transform.localPosition = _spiralPath.LocalPointAtAngle(angleDeg);
        }

        private void SetMessage(string headline, string sub)
        {
            if (messageHeadlineText) messageHeadlineText.text = Utilities.TextRenderSystem.MultiLangText.Process(headline);
            if (messageSubText) messageSubText.text = Utilities.TextRenderSystem.MultiLangText.Process(sub);
            // The combined text is formed from the raw strings and then processed once, so the
            // single text box matches the two separate ones.
            if (messageText) messageText.text = Utilities.TextRenderSystem.MultiLangText.Process($"{headline}\n{sub}");
        }

        public void ResetScene()
        {
            // The coroutine is stopped before the sprites are cleared so no new leak can be
            // spawned into the emptied list.
            if (_running != null) { StopCoroutine(_running); _running = null; }

            for (int i = 0; i < _spawned.Count; i++)
                if (_spawned[i] != null) Destroy(_spawned[i]);
            _spawned.Clear();

            _angleDeg = 0f;
            _leakTimer = 0f;
            if (_electron) _electron.SetActive(true);
            if (_orbiter != null)
            {
                _orbiter.ClearTrail();
                _orbiter.SetTrailColor(trailColorStart);
            }
            PlaceElectron(startRadius, 0f);
            if (explosion) explosion.Stop();
            if (playButton) playButton.interactable = true;
            SetMessage(headIdle, subIdle);
            // onReset also fires from OnEnable, so listeners get it each time the scene is shown,
            // not only when the button is pressed.
            onReset?.Invoke();
        }
    }
}
