/*
 * Keeps running proton, neutron and electron counts and redraws every dependent display after each
 * change. AddParticle, RemoveParticle and ResetAtom change the counts and then call Refresh.
 * Refresh updates the name and count texts, sets the needle's target angle, sets the charge text
 * and halo, and rebuilds the AtomVisualizer3D. It also plays a sound and a scale punch when the
 * proton count has just risen. Between changes, Update eases the needle toward the target each
 * frame, and coroutines run the halo blink and the punch.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DalnoTo;

namespace DalnoTo
{
    public class AtomBuilderManager3D : MonoBehaviour
    {
        [Header("── Element Name Display (মৌলের নাম) ──")]
        [Tooltip("বড় করে সিম্বল, যেমন 'He'")]
        [SerializeField] private TMP_Text elementSymbolText;
        [Tooltip("ইংরেজি নাম, যেমন 'Helium'")]
        [SerializeField] private TMP_Text elementNameEnText;
        [Tooltip("বাংলা নাম, যেমন 'হিলিয়াম'")]
        [SerializeField] private TMP_Text elementNameBnText;
        [Tooltip("নাম বদলালে যে প্যানেলটি 'punch' করে বড় হবে")]
        [SerializeField] private RectTransform elementNamePanel;

        [Header("── Particle Counts (কণা সংখ্যা) ──")]
        [SerializeField] private TMP_Text protonCountText;
        [SerializeField] private TMP_Text neutronCountText;
        [SerializeField] private TMP_Text electronCountText;
        [SerializeField] private TMP_Text massNumberText;


        [Header("── Charge Signal (চার্জ সিগন্যাল) ──")]
        [Tooltip("পরমাণুর গায়ের রঙিন হ্যালো/রিং Image")]
        [SerializeField] private Image chargeHalo;
        [SerializeField] private TMP_Text chargeText;
        [SerializeField] private Color neutralColor = new Color(0.3f, 0.85f, 0.4f);
        [SerializeField] private Color chargedColor = new Color(0.95f, 0.25f, 0.25f);
        [SerializeField] private float blinkSpeed = 4f;

        [Header("── Balance Scale (দাঁড়িপাল্লা) ──")]
        [Tooltip("যে সূচ/বিম ভরসংখ্যা অনুযায়ী ঘুরবে")]
        [SerializeField] private RectTransform massNeedle;  // the beam/needle to rotate
        [SerializeField] private float degreesPerMass = 4f;
        [SerializeField] private float maxNeedleAngle = 80f;
        [SerializeField] private float needleSmooth = 6f;

        [Header("── Atom Visualizer (3D — Atom3DKit) ──")]
        [Tooltip("নিউক্লিয়াস + tilted কক্ষপথ + ঘূর্ণায়মান ইলেকট্রন (comet trail সহ) আঁকে")]
        [SerializeField] private AtomVisualizer3D visualizer;

        [Header("── Name-change 'punch' animation ──")]
        [SerializeField] private float punchScale = 1.35f;
        [SerializeField] private float punchTime = 0.28f;


        // ------------------------------------------------------------------
        public int Protons { get; private set; }
        public int Neutrons { get; private set; }
        public int Electrons { get; private set; }
        public int MassNumber => Protons + Neutrons;
        public int Charge => Protons - Electrons;

        /// <summary>
        /// Refresh writes this value in degrees, capped at maxNeedleAngle, and Update reads it
        /// every frame.
        /// </summary>
        private float _needleTargetAngle;
        private Coroutine _blinkRoutine;
        private Coroutine _punchRoutine;

        private void Start() => Refresh();

        private void Update()
        {
            if (massNeedle != null)
            {
                // LerpAngle is needed because localEulerAngles reads back in 0..360. A target of
                // -20 is then reached from 340 the short way instead of swinging round the whole
                // dial.
                float z = Mathf.LerpAngle(massNeedle.localEulerAngles.z, -_needleTargetAngle, Time.deltaTime * needleSmooth);
                massNeedle.localEulerAngles = new Vector3(0f, 0f, z);
            }
        }

        // ------------------------------------------------------------------
        public void AddParticle(ParticleType type)
        {
            // Protons and neutrons play a pop sound, while electrons change their count silently.
            switch (type)
            {
                case ParticleType.Proton: Protons++; AudioManager.Pop(); break;
                case ParticleType.Neutron: Neutrons++; AudioManager.Pop(); break;
                case ParticleType.Electron: Electrons++; break;
            }
            Refresh();
        }

        public void RemoveParticle(ParticleType type)
        {
            switch (type)
            {
                case ParticleType.Proton: Protons = Mathf.Max(0, Protons - 1); break;
                case ParticleType.Neutron: Neutrons = Mathf.Max(0, Neutrons - 1); break;
                case ParticleType.Electron: Electrons = Mathf.Max(0, Electrons - 1); break;
            }
            Refresh();
        }

        public void ResetAtom()
        {
            Protons = Neutrons = Electrons = 0;
            // With every count at zero, the next Refresh sees a change from -1 but fires nothing,
            // because Protons is 0, and it stores 0.
            _lastProtons = -1;
            Refresh();
        }

        // ------------------------------------------------------------------
        private void Refresh()
        {
            // Element name
            var info = PeriodicTableData.Get(Protons);
            if (elementSymbolText) elementSymbolText.text = Protons == 0 ? "?" : info.Symbol;
            if (elementNameEnText) elementNameEnText.text = info.NameEnglish;
            if (elementNameBnText) elementNameBnText.text = Utilities.TextRenderSystem.MultiLangText.Process(info.NameBangla);

            // Particle counts
            if (protonCountText) protonCountText.text = Protons.ToString();
            if (neutronCountText) neutronCountText.text = Neutrons.ToString();
            if (electronCountText) electronCountText.text = Electrons.ToString();
            if (massNumberText) massNumberText.text = MassNumber.ToString();

            // Balance needle — rotates clockwise with mass, and back when particles are removed.
            _needleTargetAngle = Mathf.Min(MassNumber * degreesPerMass, maxNeedleAngle);

            UpdateChargeSignal();

            // Atom visualizer
            if (visualizer != null) visualizer.Rebuild(Protons, Neutrons, Electrons, Charge);

            // Fire once per proton-count change, when a new element forms.
            if (Protons != _lastProtons)
            {
                // Only a rise to a non-zero proton count celebrates, but a drop is still recorded.
                // So 2 to 3 fires, 3 to 2 is silent, and 2 to 3 fires again.
                if (Protons > 0 && Protons > _lastProtons)
                {
                    AudioManager.Success();
                    if (elementNamePanel) PunchName();
                }
                _lastProtons = Protons;
            }
        }

        private void UpdateChargeSignal()
        {
            bool neutral = Charge == 0;

            if (chargeText)
            {
                if (Charge == 0) chargeText.text = Utilities.TextRenderSystem.MultiLangText.Process("0  (নিরপেক্ষ)");
                else if (Charge > 0) chargeText.text = Utilities.TextRenderSystem.MultiLangText.Process("+" + Charge + "  (ধনাত্মক আয়ন)");
                else chargeText.text = Utilities.TextRenderSystem.MultiLangText.Process(Charge + "  (ঋণাত্মক আয়ন)");
            }

            // The running blink is stopped first, so each Refresh leaves at most one coroutine
            // driving the halo colour.
            if (_blinkRoutine != null) { StopCoroutine(_blinkRoutine); _blinkRoutine = null; }

            if (chargeHalo != null)
            {
                if (neutral)
                {
                    chargeHalo.color = neutralColor;   // green "balanced" signal
                }
                else
                {
                    _blinkRoutine = StartCoroutine(BlinkHalo());
                }
            }
        }

        private System.Collections.IEnumerator BlinkHalo()
        {
            while (true)
            {
                // The sine is mapped from -1..1 onto 0..1, so alpha swings between 0.35 and 1. At
                // blinkSpeed 4, one cycle lasts about 1.57 seconds (2π / 4).
                float t = (Mathf.Sin(Time.time * blinkSpeed) + 1f) * 0.5f;
                Color c = chargedColor;
                c.a = Mathf.Lerp(0.35f, 1f, t);
                if (chargeHalo) chargeHalo.color = c;
                yield return null;
            }
        }

        // ------------------------------------------------------------------
        private int _lastProtons = -1;

        private void PunchName()
        {
            // Restarting cancels any punch still in progress, and the new routine overwrites the
            // scale from its first frame.
            if (_punchRoutine != null) StopCoroutine(_punchRoutine);
            _punchRoutine = StartCoroutine(PunchRoutine());
        }

        private System.Collections.IEnumerator PunchRoutine()
        {
            var t = elementNamePanel;
            if (t == null) yield break;
            float elapsed = 0f;
            Vector3 baseScale = Vector3.one;
            while (elapsed < punchTime)
            {
                elapsed += Time.deltaTime;
                float k = elapsed / punchTime;
                // With punchScale 1.35, the scale peaks at 1.35 when k is 0.5. The last frame can
                // push k past 1, and the assignment after the loop puts the scale back to exactly
                // 1.
                float s = 1f + (punchScale - 1f) * Mathf.Sin(k * Mathf.PI);  // up and back to 1
                t.localScale = baseScale * s;
                yield return null;
            }
            t.localScale = baseScale;
        }
    }
}
