using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Utilities.TextRenderSystem;

namespace DalnoTo
{
    /// <summary>
    /// বোর তত্ত্বের 3D ইন্টারঅ্যাক্টিভ মডেল — কক্ষপথ-ভিত্তিক (Atom3DKit-এর NucleusBuilder3D,
    /// OrbitPath3D, ElectronOrbiter3D, EnergyBolt3D, PhotonFlash3D, ShellLayout3D পুনর্ব্যবহার করে)।
    /// লেভেল 1..maxLevel-এর প্রতিটিতে একটি আলাদা, নিজস্ব কাত-করা কক্ষপথ ring — ইলেকট্রন সরাসরি
    /// (teleport না করে) এক ring থেকে আরেক ring-এ যায়; নিচে নামলে একটি রঙিন ফোটন নির্গত হয়।
    ///
    /// ═════════ HUD/LAYOUT ═════════
    /// Every TMP reference below is optional — messageText is the legacy single-label path and is
    /// filled alongside the headline/sub labels when wired.
    ///
    /// ═════════ AUTO-BUILT: orbits, electron ═════════
    /// One `orbitPathPrefab` and one `electronPrefab` are enough — one ring per level is instantiated
    /// in BuildLevelRings, and the electron is spawned/positioned/animated in code.
    ///
    /// EFFECT 1 — energy bolt on absorption: a single shared EnergyBolt3D fired from
    /// `energySourcePoint` (or a point left of the model) to this transform. Leave `energyBolt` null →
    /// effect skipped silently.
    ///
    /// EFFECT 2 — electron during jump: the trail is recoloured for the jump, and the electron does a
    /// brief scale-pop (`jumpPopScale`). After the jump the trail takes the level's gradient color.
    ///
    /// ═════════ JUMP LOGIC ═════════
    /// - ExciteUp() : absorption — fires the energy bolt, Lerps the electron from its current ring to
    ///   the next-higher ring along a straight chord between the two rings' points.
    /// - DecayDown(): emission — same chord-lerp, and on completion spawns a colored PhotonFlash3D
    ///   launched outward from the nucleus through the electron's position. emissionGradient picks the color.
    /// Utilities singletons: AudioManager 'Whoosh'.
    /// </summary>
    public class BohrModel3D : MonoBehaviour
    {
        [Header("Atom3DKit — নিউক্লিয়াস")]
        [SerializeField] private NucleusBuilder3D nucleus;
        [SerializeField] private int decorativeNucleonCount = 16;
        [SerializeField] private Color nucleusGlowColor = new Color(1f, 0.3f, 0.7f);

        [Header("Atom3DKit — কক্ষপথ (n = 1..Max Level)")]
        [Tooltip("LineRenderer + OrbitPath3D, material = OrbitRingGlow — একটি প্রিফ্যাব, প্রতি লেভেলে instantiate হয়")]
        [SerializeField] private OrbitPath3D orbitPathPrefab;
        [SerializeField] private Color orbitColor = new Color(0.55f, 0.68f, 1f, 0.55f);
        [SerializeField] private float orbitWidth = 0.03f;
        [Tooltip("প্রতিটি লেভেলের tilt হাতে override করতে চাইলে — খালি রাখলে ShellLayout3D-এর অটো ফর্মুলা চলবে")]
        [SerializeField] private Vector3[] levelTiltOverrides;

        [Header("ইলেকট্রন")]
        [Tooltip("Sphere + ElectronCore + TrailRenderer + ElectronOrbiter3D")]
        [SerializeField] private GameObject electronPrefab;
        [Tooltip("লাফানোর শুরুতে ছোট্ট 'পপ' — বিশুদ্ধ juice, ঐচ্ছিক")]
        [SerializeField] private float jumpPopScale = 1.4f;

        [Header("এনার্জি বোল্ট (Absorption zap)")]
        [Tooltip("দৃশ্যে বসানো একটি EnergyBolt3D — লেজার/absorption মুহূর্তে জ্বলে ওঠে")]
        [SerializeField] private EnergyBolt3D energyBolt;
        [Tooltip("বোল্ট কোথা থেকে ছোঁড়া হবে — খালি রাখলে নিউক্লিয়াসের বাম দিকের একটি কাল্পনিক বিন্দু ব্যবহৃত হবে")]
        [SerializeField] private Transform energySourcePoint;

        [Header("ফোটন (Emission)")]
        [Tooltip("নির্গত ফোটনের prefab (PhotonFlash3D script সহ)")]
        [SerializeField] private PhotonFlash3D photonPrefab;
        [Tooltip("ফোটন যেখানে spawn হবে (খালি রাখলে এই object-ই ব্যবহৃত হবে)")]
        [SerializeField] private Transform photonParent;
        [Tooltip("পতনের শক্তি → রঙ। বাম=লাল(কম শক্তি) ডান=বেগুনি(বেশি শক্তি) — ট্রেইল আর ladder marker-ও এই একই রঙ ব্যবহার করে")]
        [SerializeField] private Gradient emissionGradient;

        [Header("এনার্জি লেভেল ল্যাডার (ঐচ্ছিক — সহজ 'পাঠ্যবই ডায়াগ্রাম' ভিউ)")]
        [SerializeField] private EnergyLevelLadderUI ladder;

        [Header("অরবিট (কক্ষপথ)")]
        [SerializeField] private int groundLevel = 1;
        [SerializeField] private int maxLevel = 4;
        [SerializeField] private float baseRadius = 1.1f;
        [SerializeField] private float radiusPerLevel = 0.75f;
        [SerializeField] private float orbitAngularSpeed = 70f; // deg/sec
        [SerializeField] private float jumpSeconds = 0.35f;
        [SerializeField] private Color absorbBoltColor = new Color(0.85f, 0.55f, 1f);

        [Header("UI")]
        [SerializeField] private TMP_Text messageText;
        [Tooltip("ঐচ্ছিক — ছোট, ঝাঁঝালো হেডলাইন")]
        [SerializeField] private TMP_Text messageHeadlineText;
        [Tooltip("ঐচ্ছিক — এক লাইনের 'কেন এমন হচ্ছে' ব্যাখ্যা")]
        [SerializeField] private TMP_Text messageSubText;
        [SerializeField] private TMP_Text levelText;

        [Header("Copy (বাংলা) — হেডলাইন + এক লাইনের ব্যাখ্যা")]
        [TextArea] [SerializeField] private string headGround = "বোর মডেল: স্থির কক্ষপথ";
        [TextArea] [SerializeField] private string subGround = "লেজার দিয়ে ইলেকট্রনকে শক্তি দাও, দেখো কী হয়!";
        [TextArea] [SerializeField] private string headAbsorb = "শক্তি শোষণ!";
        [TextArea] [SerializeField] private string subAbsorb = "ইলেকট্রন লাফিয়ে উপরের কক্ষপথে উঠলো।";
        [TextArea] [SerializeField] private string headEmit = "আলো নির্গত হলো!";
        [TextArea] [SerializeField] private string subEmit = "নিচে নামার সময় রঙিন ফোটন বের হলো - এটাই বর্ণালির রহস্য।";
        [TextArea] [SerializeField] private string headTopReached = "সর্বোচ্চ কক্ষপথ!";
        [TextArea] [SerializeField] private string subTopReached = "আর ওপরে যাওয়া যাবে না - এবার ছেড়ে দাও, দেখো আলো বের হয়।";

        [Header("ইভেন্ট (বাইরের সিস্টেম এখানে জুড়ে নিতে পারে)")]
        [SerializeField] private UnityEvent onAbsorb;
        [SerializeField] private UnityEvent onEmit;

        private readonly List<GameObject> _spawned = new();
        private OrbitPath3D[] _levelPaths;

        private GameObject _electron;
        private ElectronOrbiter3D _orbiter;
        private float _electronBaseScale = 1f;
        private bool _electronBaseScaleCaptured;

        private int _level;
        private float _angleDeg;
        private bool _busy;

        /// <summary>
        /// Level n is 1-based. With the defaults, n=1 → 1.1, n=2 → 1.85, n=4 → 3.35.
        /// </summary>
        private float RadiusForLevel(int n) => baseRadius + (n - 1) * radiusPerLevel;

        private Color ColorForLevel(int level)
        {
            // Normalize (1..maxLevel) → (1..0); n=1(ground) → 1.0, n=maxLevel → 0.0.
            float t = Mathf.Max(1, maxLevel - 1);
            // Worked example with maxLevel 4: t = 3, so level 1 → 1.0, level 2 → 0.667, level 3 →
            // 0.333, level 4 → 0.0. The Max(1, …) keeps t from being zero when maxLevel is 1.
            float normalized = 1f - ((level - 1) / t);
            return emissionGradient != null
                ? emissionGradient.Evaluate(Mathf.Clamp01(normalized))
                : Color.white;
        }

        private void Awake()
        {
            if (nucleus != null)
                nucleus.BuildDecorative(decorativeNucleonCount, nucleusGlowColor);

            BuildLevelRings();

            if (ladder != null)
                ladder.Configure(maxLevel);

            if (electronPrefab != null)
            {
                _electron = Instantiate(electronPrefab, transform);
                _orbiter = _electron.GetComponent<ElectronOrbiter3D>();
                // The orbiter is disabled so it does not move the electron itself. This class
                // positions the electron every frame.
                if (_orbiter != null) _orbiter.enabled = false; // script-driven, not auto-orbit
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < _spawned.Count; i++)
                if (_spawned[i] != null) Destroy(_spawned[i]);
            _spawned.Clear();
            // Stopping coroutines skips a jump's finally block, so _busy is cleared here by hand.
            _busy = false;
            StopAllCoroutines();
        }

        private void BuildLevelRings()
        {
            // The array is sized even when no prefab is set. The placement methods then see null
            // entries and return early.
            _levelPaths = new OrbitPath3D[maxLevel];
            if (orbitPathPrefab == null) return;

            for (int i = 0; i < maxLevel; i++)
            {
                OrbitPath3D path = Instantiate(orbitPathPrefab, transform);
                path.transform.localPosition = Vector3.zero;
                path.transform.localRotation = ShellLayout3D.TiltFor(i, levelTiltOverrides);
                path.Draw(RadiusForLevel(i + 1), orbitColor, orbitWidth);
                _levelPaths[i] = path;
            }
        }

        /// <summary>
        /// OnEnable runs after Awake, so the electron and rings already exist when the reset places
        /// the electron.
        /// </summary>
        private void OnEnable() => ResetScene();

        private void Update()
        {
            // Keep orbiting visually advancing even during jumps.
            _angleDeg += orbitAngularSpeed * Time.deltaTime;
            // Update leaves positioning alone while a jump is running. Otherwise it would fight
            // the chord lerp every frame.
            if (!_busy)
                PlaceOnLevel(_level, _angleDeg);
        }

        // ------------------------- Input -------------------------

        public void OnLaserPressed() => ExciteUp();
        public void OnLaserReleased() => DecayDown();

        public void ExciteUp()
        {
            if (_busy) return;
            // At the top ring a press only shows the top-reached message. No bolt fires and no
            // jump starts.
            if (_level >= maxLevel) { SetMessage(headTopReached, subTopReached); return; }

            FireEnergyBolt();
            StartCoroutine(JumpRoutine(_level + 1, absorbing: true));
        }

        public void DecayDown()
        {
            if (_busy) return;
            // Below or at groundLevel nothing happens, so releasing the laser in the ground state
            // gives no photon.
            if (_level <= groundLevel) return;

            StartCoroutine(JumpRoutine(_level - 1, absorbing: false));
        }

        private void FireEnergyBolt()
        {
            if (energyBolt == null) return;

            Vector3 start;
            if (energySourcePoint != null)
                start = energySourcePoint.position;
            else
            {
                // Plausible default: off to the left of the nucleus, slightly up — nothing hand-placed.
                start = transform.position + transform.right * -6f + transform.up * 1.5f;
            }

            // Hold the bolt a touch longer than the jump itself so it reads as "this hits first".
            energyBolt.Fire(start, transform.position, jumpSeconds + 0.15f);
        }

        /// <summary>
        /// Direct A→B transfer along a straight chord between the two orbits' points at the current angle.
        /// </summary>
        private IEnumerator JumpRoutine(int targetLevel, bool absorbing)
        {
            _busy = true;
            // The finally block clears _busy even when the coroutine is stopped early. A stuck
            // _busy would make every later ExciteUp/DecayDown return without doing anything.
            try
            {
                AudioManager.Whoosh();

                SetMessage(absorbing ? headAbsorb : headEmit, absorbing ? subAbsorb : subEmit);

                // The starting level is captured before _level changes. The ladder animation and
                // the photon both need the level the jump started from.
                int previous = _level;
                Color jumpColor = absorbing ? absorbBoltColor : ColorForLevel(targetLevel);

                if (ladder != null)
                    ladder.AnimateJump(previous, targetLevel, jumpSeconds, jumpColor);

                // Run the visible trail entirely in the jump's own color during the transition.
                if (_orbiter != null)
                    _orbiter.SetTrailColor(jumpColor);

                // Ring indices are level − 1. The ring array has maxLevel entries, so groundLevel
                // and maxLevel must stay within 1..maxLevel, or the clamps in the placement
                // methods will silently snap to an end ring.
                int fromIdx = _level - 1;
                int toIdx = targetLevel - 1;

                float elapsed = 0f;
                // The loop can end with k slightly above 1. The exact placement on the target ring
                // that follows removes that overshoot.
                while (elapsed < jumpSeconds)
                {
                    elapsed += Time.deltaTime;
                    float k = elapsed / jumpSeconds;
                    // _angleDeg keeps advancing in Update during the jump, so both chord ends move
                    // along their rings as the electron crosses.
                    PlaceBetweenLevels(fromIdx, toIdx, _angleDeg, k);
                    PopElectron(k);
                    yield return null;
                }

                // The electron is snapped to the target ring and its scale restored. This covers a
                // last frame that stopped short of k = 1 or ended mid-pop.
                PlaceOnLevel(targetLevel, _angleDeg);
                if (_electron != null)
                    _electron.transform.localScale = Vector3.one * _electronBaseScale;

                // _level only changes once the motion has finished. Until then, Update is held
                // back by _busy and does not pull the electron onto either ring.
                _level = targetLevel;
                UpdateLevelText();

                // From here on, orbit movement uses this level's normal identity color.
                if (_orbiter != null)
                    _orbiter.SetTrailColor(ColorForLevel(_level));

                if (ladder != null)
                    ladder.SetLevel(_level, false);

                if (!absorbing)
                {
                    // The photon colour comes from the lower, destination level. With 4 levels, a
                    // drop to n=1 takes the gradient's right end and a drop to n=3 takes a point
                    // one third of the way along.
                    EmitPhoton(targetLevel, previous);
                    onEmit?.Invoke();
                }
                else
                {
                    onAbsorb?.Invoke();
                }
            }
            finally
            {
                _busy = false;
            }
        }

        private void PopElectron(float k)
        {
            if (_electron == null) return;
            // The base scale is read lazily, on the first pop, from the spawned prefab's x scale.
            // Scale is treated as uniform from then on.
            if (!_electronBaseScaleCaptured)
            {
                _electronBaseScale = _electron.transform.localScale.x;
                _electronBaseScaleCaptured = true;
            }
            // Rise-and-fall pulse peaking at k=0.5 — fires during the transition itself.
            float pop = Mathf.Sin(Mathf.Clamp01(k) * Mathf.PI);
            float s = Mathf.Lerp(_electronBaseScale, _electronBaseScale * jumpPopScale, pop);
            _electron.transform.localScale = Vector3.one * s;
        }

        private void PlaceOnLevel(int level, float angleDeg)
        {
            if (_electron == null || _levelPaths == null) return;
            // The level is clamped onto an existing ring so that an out-of-range level cannot
            // index past the array.
            int idx = Mathf.Clamp(level - 1, 0, _levelPaths.Length - 1);
            if (_levelPaths[idx] == null) return;
            _electron.transform.position = _levelPaths[idx].WorldPointAtAngle(angleDeg);
        }

        private void PlaceBetweenLevels(int fromIdx, int toIdx, float angleDeg, float k)
        {
            if (_electron == null || _levelPaths == null) return;
            fromIdx = Mathf.Clamp(fromIdx, 0, _levelPaths.Length - 1);
            toIdx = Mathf.Clamp(toIdx, 0, _levelPaths.Length - 1);
            if (_levelPaths[fromIdx] == null || _levelPaths[toIdx] == null) return;

            Vector3 a = _levelPaths[fromIdx].WorldPointAtAngle(angleDeg);
            Vector3 b = _levelPaths[toIdx].WorldPointAtAngle(angleDeg);
            _electron.transform.position = Vector3.Lerp(a, b, k);
        }

        private void EmitPhoton(int destinationLevel, int fromLevel)
        {
            if (photonPrefab == null || _electron == null) return;

            Color col = ColorForLevel(destinationLevel);
            Transform parent = photonParent != null ? photonParent : transform;
            PhotonFlash3D flash = Instantiate(photonPrefab, parent);
            flash.transform.position = _electron.transform.position;
            // Photons are tracked so that ResetScene and OnDisable can destroy any still alive.
            _spawned.Add(flash.gameObject);

            // Photon travels outward from the nucleus through the electron's final position.
            Vector3 dirOut = _electron.transform.position - transform.position;
            // This guards against a zero-length direction when the electron sits on the nucleus,
            // for example with a zero radius.
            if (dirOut.sqrMagnitude < 0.0001f) dirOut = Vector3.up;

            flash.Launch(dirOut, col);
        }

        // ------------------------- Messaging / reset -------------------------

        private void UpdateLevelText()
        {
            if (levelText)
                levelText.text = MultiLangText.Process($"কক্ষপথ  n = {_level}");
        }

        private void SetMessage(string headline, string sub)
        {
            if (messageHeadlineText)
                messageHeadlineText.text = MultiLangText.Process(headline);
            if (messageSubText)
                messageSubText.text = MultiLangText.Process(sub);

            // The single label gets the headline and explanation joined by a newline. It is filled
            // as well as the separate labels, not in place of them.
            if (messageText) // legacy single-label fallback
                messageText.text = MultiLangText.Process($"{headline}\n{sub}");
        }

        public void ResetScene()
        {
            // Running coroutines are stopped first so that none of them can move the electron or
            // change _level after the reset.
            StopAllCoroutines();
            _busy = false;

            for (int i = 0; i < _spawned.Count; i++)
                if (_spawned[i] != null) Destroy(_spawned[i]);
            _spawned.Clear();

            _level = groundLevel;
            _angleDeg = 0f;

            if (_orbiter != null)
            {
                _orbiter.ClearTrail();
                _orbiter.SetTrailColor(ColorForLevel(_level));
            }

            if (energyBolt != null)
                energyBolt.StopFiring();

            PlaceOnLevel(_level, _angleDeg);
            // Scale is only restored if a pop has already captured the base. Before that, the
            // prefab's own scale is still in place.
            if (_electron != null && _electronBaseScaleCaptured)
                _electron.transform.localScale = Vector3.one * _electronBaseScale;

            if (ladder != null)
                ladder.SetLevel(_level, false);

            UpdateLevelText();
            SetMessage(headGround, subGround);
        }
    }
}
