using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace DalnoTo
{
    /// <summary>
    /// BohrModel — অণুর কাঠামো গেম। ⭐
    ///
    /// শিক্ষা-উদ্দেশ্য:
    ///   • ইলেকট্রন নির্দিষ্ট কক্ষপথে (orbit) ঘোরে — শক্তি যতক্ষণ না
    ///     শোষিত হয় (ground state)।
    ///   • শক্তি শোষণ করলে ইলেকট্রন ঊর্ধ্ব কক্ষপথে লাফ দেয় (excited state)।
    ///   • শক্তি নির্গত হলে (emission) ইলেকট্রন নিচে নামে +
    ///     রঙিন ফোটন মুক্ত করে — এটাই বর্ণালির উৎস।
    ///
    /// ভিজ্যুয়াল:
    ///   • ইলেকট্রন তার বর্তমান কক্ষপথে সর্বদা ঘোরে।
    ///   • লেজার চাপলে ইলেকট্রন এক কক্ষপথ উপরে ওঠে।
    ///   • লেজার ছাড়লে ইলেকট্রন এক কক্ষপথ নেমে যায় — তখন একটি
    ///     PhotonFlash spawn হয়, যার রঙ গন্তব্য কক্ষপথ অনুসারে।
    /// </summary>
    public class BohrModel : MonoBehaviour
    {
        [Header("Actors")]
        [SerializeField] private RectTransform electron;     // ঘোরে-বেড়ানো electron
        [SerializeField] private RectTransform orbitCenter;  // orbit ring-এর ঠিক মাঝে
        [SerializeField] private ElectronVisual electronVisual;

        [Header("Orbits (কক্ষপথ)")]
        [SerializeField] private int   groundLevel = 1;
        [SerializeField] private int   maxLevel    = 4;       // 1..4
        [SerializeField] private float baseRadius  = 70f;     // groundLevel-এর radius
        [SerializeField] private float radiusPerLevel = 55f; // প্রত্যেক কক্ষপথের জন্য
        [SerializeField] private float orbitAngularSpeed = 90f; // deg/s
        [SerializeField] private float jumpSeconds = 0.35f;

        [Header("Laser & Photon")]
        [SerializeField, Tooltip("লেজার চালু থাকার সময় দেখা যাবে (ঐচ্ছিক)")]
        private GameObject laserBeam;
        [SerializeField, Tooltip("নির্গত ফোটনের prefab (PhotonFlash script সহ)")]
        private PhotonFlash photonPrefab;
        [SerializeField, Tooltip("ফোটন যেখানে spawn হবে (খালি রাখলে orbitCenter-এর parent)")]
        private RectTransform photonParent;
        [SerializeField, Tooltip("পতনের শক্তি → রঙ। বাম=লাল(কম শক্তি) ডান=বেগুনি(বেশি শক্তি)")]
        private Gradient emissionGradient;

        [Header("UI")]
        [SerializeField] private TMP_Text messageText;
        [SerializeField] private TMP_Text levelText;

        [Header("Copy (বাংলা)")]
        [SerializeField, TextArea] private string msgGround    = "বোর মডেল: ইলেকট্রন নির্দিষ্ট কক্ষপথে স্থির। লেজার দিয়ে শক্তি দাও!";
        [SerializeField, TextArea] private string msgAbsorb    = "শক্তি শোষণ (Absorption)! ইলেকট্রন উপরের কক্ষপথে লাফ দিলো।";
        [SerializeField, TextArea] private string msgEmit      = "ফোটন নির্গমন (Emission)! রঙিন আলো বের হলো — এটাই বর্ণালির উৎস।";
        [SerializeField, TextArea] private string msgTopReached= "সর্বোচ্চ কক্ষপথে পৌঁছে গেছে!";

        private int   _level;
        private float _radius;
        private float _angleDeg;
        private bool  _busy;

        /// <summary>
        /// Orbit radius grows linearly with level: with the defaults, level 1 = 70, level 2 = 125,
        /// level 4 = 235.
        /// </summary>
        private float RadiusForLevel(int n) => baseRadius + (n - 1) * radiusPerLevel;

        private void OnEnable()
        {
            ResetScene();
        }

        private void Update()
        {
            // The angle keeps growing without wrapping; Cos and Sin accept any value, and
            // ResetScene sets it back to 0.
            _angleDeg += orbitAngularSpeed * Time.deltaTime;
            PlaceElectron(_radius, _angleDeg);
        }

        // ---------------- কন্ট্রোল ----------------

        /// <summary>Hold-to-pump: laser-এর OnPress event এখানে bind করুন।</summary>
        public void OnLaserPressed()
        {
            if (laserBeam) laserBeam.SetActive(true);
            ExciteUp();
        }

        public void OnLaserReleased()
        {
            if (laserBeam) laserBeam.SetActive(false);
            DecayDown();
        }

        /// <summary>বোতাম দিয়ে ট্রিগার করা ExciteUp — hold-to-pump-এ গড়বড় হলে ব্যবহার করুন।</summary>
        public void ExciteUp()
        {
            // While a jump is animating, new presses and releases are dropped, so a release during
            // an upward jump does not queue a fall.
            if (_busy) return;
            if (_level >= maxLevel)
            {
                if (messageText) messageText.text = MultiLangText.Process(msgTopReached);
                return;
            }
            // Level only changes at the end of the jump, so the maxLevel check above uses the
            // level before the animation.
            StartCoroutine(JumpRoutine(_level + 1, absorbing: true));
        }

        public void DecayDown()
        {
            if (_busy) return;
            // Releasing the laser at ground state does nothing; the electron never goes below
            // groundLevel.
            if (_level <= groundLevel) return; // already at ground state
            StartCoroutine(JumpRoutine(_level - 1, absorbing: false));
        }

        private IEnumerator JumpRoutine(int targetLevel, bool absorbing)
        {
            _busy = true;
            AudioManager.Whoosh();
            if (messageText) messageText.text = MultiLangText.Process(absorbing ? msgAbsorb : msgEmit);

            float from = RadiusForLevel(_level);
            float to   = RadiusForLevel(targetLevel);

            float t = 0f;
            while (t < jumpSeconds)
            {
                t += Time.deltaTime;
                // Not clamped here; the assignment after the loop snaps the radius exactly onto
                // the target. A jumpSeconds of zero skips straight to that snap.
                _radius = Mathf.Lerp(from, to, t / jumpSeconds);
                yield return null;
            }
            _radius = to;

            // The old level is saved before it is overwritten, because the photon needs both ends
            // of the fall.
            int fromLevel = _level;
            _level = targetLevel;
            UpdateLevelText();

            // ফোটন শুধু নিচে নামার সময় নির্গত হয় (absorption-এ নয়) —
            // এটাই বর্ণালি emission-এর আসল physics
            if (!absorbing)
                EmitPhoton(targetLevel, fromLevel);

            // Cleared only at the end of the jump; if the routine is stopped, ResetScene clears it
            // instead.
            _busy = false;
        }

        /// <summary>
        /// electron-এর বর্তমান অবস্থান থেকে একটি PhotonFlash spawn করে।
        /// রঙ: emissionGradient evaluate করা হয় গন্তব্য level অনুসারে —
        /// নিচের level (বড় gap) = emissionGradient-এর ডান দিক = বেশি শক্তির ফোটন।
        /// </summary>
        private void EmitPhoton(int destinationLevel, int fromLevel)
        {
            if (photonPrefab == null || orbitCenter == null) return;

            // nearer level → higher energy → gradient-এর ডান দিক (closer to 1)
            float t = 1f - (destinationLevel - 1) / (float)Mathf.Max(1, maxLevel - 1);
            Color col = emissionGradient != null ? emissionGradient.Evaluate(Mathf.Clamp01(t)) : Color.white;

            // Falls back to the orbit centre's parent so the photon shares the electron's anchor
            // space; the cast yields null if that parent is not a RectTransform.
            RectTransform parent = photonParent != null ? photonParent : orbitCenter.parent as RectTransform;
            PhotonFlash spawned = Instantiate(photonPrefab, parent);

            RectTransform spawnRT = spawned.transform as RectTransform;
            // Copying anchoredPosition only lines up when the photon parent uses the same space as
            // the electron.
            if (spawnRT != null) spawnRT.anchoredPosition = electron.anchoredPosition;

            Vector2 outward = electron.anchoredPosition - orbitCenter.anchoredPosition;
            // When the electron sits on the centre the direction would be zero, so a fixed upward
            // direction is used.
            if (outward.sqrMagnitude < 0.01f) outward = Vector2.up;

            spawned.Launch(outward, col);
        }

        private void PlaceElectron(float radius, float angleDeg)
        {
            if (electron == null || orbitCenter == null) return;
            float rad = angleDeg * Mathf.Deg2Rad;
            Vector2 offset = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * radius;
            electron.anchoredPosition = orbitCenter.anchoredPosition + offset;
        }

        private void UpdateLevelText()
        {
            if (levelText) levelText.text = MultiLangText.Process("কক্ষপথ: " + _level);
        }

        public void ResetScene()
        {
            // Stops any jump mid-animation; _busy is reset next because the stopped routine will
            // never clear it.
            StopAllCoroutines();
            _busy = false;
            _level = groundLevel;
            _radius = RadiusForLevel(_level);
            _angleDeg = 0f;
            if (electronVisual) electronVisual.ClearTrail();
            if (laserBeam) laserBeam.SetActive(false);
            PlaceElectron(_radius, _angleDeg);
            UpdateLevelText();
            if (messageText) messageText.text = MultiLangText.Process(msgGround);
        }
    }
}
