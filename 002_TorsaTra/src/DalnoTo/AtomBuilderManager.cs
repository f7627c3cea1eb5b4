/*
 * Tracks proton, neutron and electron counts for an atom-building screen and redraws every display
 * from them. Public add, remove and reset calls change the counts, and each one ends in Refresh,
 * which rewrites the element name, count labels, charge label and halo, scale-needle target and
 * world-space visualizer. Update then eases the needle toward the target that Refresh stored. Two
 * coroutines run the blinking halo for a charged atom and the scale "punch" of the name panel, and
 * each is stopped before it is restarted. _lastProtons carries the previous proton count between
 * refreshes so the chime and punch fire only when that count rises.
 */
using System.Collections;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PhysicsSim.Perf;

namespace DalnoTo
{
    /// <summary>
    /// main builder logic
    /// </summary>
    public class AtomBuilderManager : MonoBehaviour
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
        /// <summary>
        /// Shown solid when the charge is zero. For a charged atom, the blink keeps chargedColor's
        /// RGB but overwrites its alpha.
        /// </summary>
        [SerializeField] private Color neutralColor = new Color(0.30f, 0.85f, 0.40f); // green
        [SerializeField] private Color chargedColor = new Color(0.95f, 0.25f, 0.25f); // red
        /// <summary>
        /// Multiplies Time.time inside a sine, so it acts as radians per second. At 4 one full
        /// pulse takes about 1.57 seconds.
        /// </summary>
        [SerializeField] private float blinkSpeed = 4f;

        [Header("── Balance Scale (দাঁড়িপাল্লা) ──")]
        [Tooltip("যে সূচ/বিম ভরসংখ্যা অনুযায়ী ঘুরবে")]
        [SerializeField] private RectTransform massNeedle;
        /// <summary>
        /// With 4 degrees per unit and an 80 degree cap, the needle stops moving at mass number 20.
        /// For example, mass 7 gives a target of 28 degrees.
        /// </summary>
        [SerializeField] private float degreesPerMass = 4f;
        [SerializeField] private float maxNeedleAngle = 80f;
        /// <summary>
        /// Scales the LerpAngle factor each frame, so a larger value closes the remaining gap
        /// faster.
        /// </summary>
        [SerializeField] private float needleSmooth = 6f;

        [Header("── Name-change 'punch' animation ──")]
        [SerializeField] private float punchScale = 1.35f;
        [SerializeField] private float punchTime = 0.28f;

        [Header("── Atom Visualizer (world-space atom) ──")]
        [Tooltip("নিউক্লিয়াস + কক্ষপথ + ঘূর্ণায়মান ইলেকট্রন (trail সহ) আঁকে")]
        [SerializeField] private AtomVisualizer visualizer;

        // -------- current counts --------
        public int Protons { get; private set; }
        public int Neutrons { get; private set; }
        public int Electrons { get; private set; }

        public int MassNumber => Protons + Neutrons;
        public int Charge => Protons - Electrons;

        private float _needleTargetAngle;
        /// <summary>
        /// Starts at -1 so the first Refresh always sees a change. With zero protons that first
        /// refresh records 0 without chiming, because the Protons &gt; 0 test fails.
        /// </summary>
        private int _lastProtons = -1;
        private Coroutine _blinkRoutine;
        private Coroutine _punchRoutine;

        private void Start()
        {
            Refresh();
        }

        private void Update()
        {
            // smooth balance-scale needle
            if (massNeedle != null)
            {
                // localEulerAngles.z comes back in 0..360. LerpAngle takes the short way round, so
                // a target of -28 is reached as 332 without sweeping the long way.
                float current  = massNeedle.localEulerAngles.z;
                float target   = -_needleTargetAngle; // negative = tip down toward heavier mass
                float newAngle = Mathf.LerpAngle(current, target, Time.deltaTime * needleSmooth);
                massNeedle.localEulerAngles = new Vector3(0f, 0f, newAngle);
            }
        }

        // ============================================================
        // ------------------- public actions (UI buttons) -------------
        // ============================================================

        public void AddParticle(ParticleType type)
        {
            switch (type)
            {
                case ParticleType.Proton:
                    Protons++;
                    AudioManager.Pop(); // 🔊 adding a nucleon
                    break;
                case ParticleType.Neutron:
                    Neutrons++;
                    AudioManager.Pop();
                    break;
                case ParticleType.Electron:
                    Electrons++; // electrons have negligible mass → no Pop
                    break;
            }
            Refresh();
        }

        public void RemoveParticle(ParticleType type)
        {
            switch (type)
            {
                // Clamped at zero, so removing from an empty count leaves it at 0. Refresh still
                // runs after the clamp.
                case ParticleType.Proton:   Protons   = Mathf.Max(0, Protons - 1);   break;
                case ParticleType.Neutron:  Neutrons  = Mathf.Max(0, Neutrons - 1);  break;
                case ParticleType.Electron: Electrons = Mathf.Max(0, Electrons - 1); break;
            }
            Refresh();
        }

        public void ResetAtom()
        {
            Protons = Neutrons = Electrons = 0;
            // Makes the following Refresh record 0 as the last proton count with no chime. The
            // next added proton (0 to 1) then chimes and punches.
            _lastProtons = -1;
            Refresh();
        }

        // ============================================================
        // ------------------------- display --------------------------
        // ============================================================

        private void Refresh()
        {
            // ---- element name from the periodic table (driven by proton count) ----
            ElementInfo info = PeriodicTableData.Get(Protons);

            // With no protons the symbol shows "?", but both name labels still take whatever the
            // table returns for 0.
            if (elementSymbolText)
                elementSymbolText.text = Protons == 0 ? "?" : info.Symbol;
            if (elementNameEnText)
                elementNameEnText.text = info.NameEnglish;
            if (elementNameBnText)
                elementNameBnText.text = info.NameBangla;

            // ---- counts ----
            if (protonCountText)   protonCountText.text   = Protons.ToString();
            if (neutronCountText)  neutronCountText.text  = Neutrons.ToString();
            if (electronCountText) electronCountText.text = Electrons.ToString();
            if (massNumberText)    massNumberText.text    = MassNumber.ToString();

            // ---- balance scale target angle ----
            _needleTargetAngle = Mathf.Min(MassNumber * degreesPerMass, maxNeedleAngle);

            // ---- charge signal ----
            UpdateChargeSignal();

            // ---- world-space atom visualizer ----
            if (visualizer != null)
                visualizer.Rebuild(Protons, Neutrons, Electrons, Charge);

            // ---- name punch / sound when the element actually changes ----
            if (Protons != _lastProtons)
            {
                // Only a rise in proton count chimes and punches. For example, 2 to 3 triggers it,
                // while 3 to 2 changes the element silently but still updates _lastProtons below.
                if (Protons > 0 && Protons > _lastProtons)
                {
                    // only chime when a *new* proton is added
                    AudioManager.Success(); // 🔔 element recognised!
                    if (elementNamePanel)
                        PunchName(); // small visual cue
                }
                // Stored after the comparison so the next refresh compares against this count.
                _lastProtons = Protons;
            }
        }

        // ============================================================
        // --------------------- charge indicator ---------------------
        // ============================================================

        private void UpdateChargeSignal()
        {
            bool neutral = (Charge == 0);

            // charge label
            if (chargeText)
            {
                // For example, 3 protons and 1 electron give "+2". A negative charge already
                // carries its minus sign from the int conversion, so no prefix is added.
                if (Charge == 0)
                    chargeText.text = "0  (নিরপেক্ষ)";
                else if (Charge > 0)
                    chargeText.text = "+" + Charge + "  (ধনাত্মক আয়ন)";
                else
                    chargeText.text = Charge + "  (ঋণাত্মক আয়ন)";
            }

            // stop any running blink, then either go solid (neutral)
            // or start blinking (charged)
            if (_blinkRoutine != null)
            {
                // Runs on every refresh, so at most one blink coroutine writes the halo colour. A
                // charged atom gets a fresh blink each time a particle changes.
                StopCoroutine(_blinkRoutine);
                _blinkRoutine = null;
            }

            if (chargeHalo != null)
            {
                if (neutral)
                {
                    chargeHalo.color = neutralColor;
                }
                else
                {
                    // Started only when a halo is assigned. A neutral atom stops blinking because
                    // the routine was stopped above and the colour is set solid.
                    _blinkRoutine = StartCoroutine(BlinkHalo());
                }
            }
        }

        private IEnumerator BlinkHalo()
        {
            // Never exits by itself. It ends only through StopCoroutine in UpdateChargeSignal or
            // when the component's coroutines stop.
            while (true)
            {
                // pulse between chargedColor and a dimmer version of it
                float t = (Mathf.Sin(Time.time * blinkSpeed) + 1f) * 0.5f; // 0..1
                Color c = chargedColor;
                c.a = Mathf.Lerp(0.35f, 1f, t);
                if (chargeHalo) chargeHalo.color = c;
                yield return null;
            }
        }

        // ============================================================
        // ------------------------ name punch ------------------------
        // ============================================================

        private void PunchName()
        {
            // Stopping the previous punch keeps two routines from writing the panel scale at once.
            // A rapid second rise restarts the bounce from the beginning.
            if (_punchRoutine != null) StopCoroutine(_punchRoutine);
            _punchRoutine = StartCoroutine(PunchRoutine());
        }

        private IEnumerator PunchRoutine()
        {
            if (elementNamePanel == null) yield break;

            float t = 0f;
            // The bounce always works relative to unit scale, not the panel's current scale.
            Vector3 baseScale = Vector3.one;

            while (t < punchTime)
            {
                t += Time.deltaTime;
                // With punchScale 1.35, the scale peaks at 1.35 when k is 0.5 and returns toward 1
                // at both ends.
                float k = t / punchTime; // 0..1

                // bounce: scale 1 -> punchScale -> 1 using a sine wave
                float s = 1f + (punchScale - 1f) * Mathf.Sin(k * Mathf.PI);
                elementNamePanel.localScale = baseScale * s;
                yield return null;
            }

            // Sets the scale to exactly baseScale once the loop ends, whatever the last frame's k
            // produced.
            elementNamePanel.localScale = baseScale;
        }
    }
}
