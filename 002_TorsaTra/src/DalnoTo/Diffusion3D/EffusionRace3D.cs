/*
 * Sets up a race between two equal balloons, one holding molecules of mass 2 (hydrogen) and one of
 * mass 44 (carbon dioxide), and reports when the light one empties. Awake optionally respaces the
 * two anchors and attaches or reuses a GasBalloon3D on each. It then works out a speed for each
 * gas, configures both balloons and subscribes to the light balloon's OnEmptied. PierceBoth calls
 * Pierce on both balloons, and ResetRace restores them. A flag lets OnLightEmptiedFirst fire at
 * most once between resets.
 */
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    public class EffusionRace3D : MonoBehaviour
    {
        [Header("বেলুন অ্যাংকর — দৃশ্যে যেখানে বসবে")]
        [Tooltip("হালকা গ্যাস (H2) এখানে বসবে")]
        [SerializeField] private Transform lightBalloonAnchor;
        [Tooltip("ভারী গ্যাস (CO2) এখানে বসবে")]
        [SerializeField] private Transform heavyBalloonAnchor;
        [Tooltip("দুই বেলুনের কেন্দ্রের মধ্যে দূরত্ব — 0 রাখলে Anchor Transform দুটো তুমি যেখানে বসিয়েছ সেটাই থাকবে")]
        [SerializeField] private float balloonSeparation;

        [Header("আকার ও দূরত্ব (এখান থেকেই ঠিক করো)")]
        [Tooltip("বেলুনের (গোলকের) ব্যাসার্ধ — পুরো বেলুনটা কত বড়")]
        [SerializeField] private float balloonRadius      = 1.3f;
        /// <summary>
        /// Both balloons get the same count and radius, so only mass, speed, colour and molecule
        /// model differ.
        /// </summary>
        [SerializeField] private int   moleculeCountEach  = 90;
        [Tooltip("প্রতিটি অণুর ভিজ্যুয়াল স্কেল — উভয় বেলুনে একসাথে প্রয়োগ হবে। অণু বড় মনে হলে এটা কমাও")]
        [SerializeField] private float moleculeScale      = 0.4f;

        [Header("অণুর গতি (বাস্তব গ্যাস কণার মতো)")]
        [Tooltip("চালু থাকলে হালকা গ্যাস (H2) ভারী গ্যাসের (CO2) চেয়ে দ্রুত ছোটে — speed ∝ 1/√ভর, বাস্তব গতিবিজ্ঞান")]
        [SerializeField] private bool  scaleSpeedByMass      = true;
        [Tooltip("গতি ধ্রুবক — speed = এই মান / √(আণবিক ভর)")]
        [SerializeField] private float speedConstant         = 6.6f;
        [Tooltip("scaleSpeedByMass বন্ধ থাকলে উভয় বেলুনে এই স্থির গতি ব্যবহার হবে")]
        [SerializeField] private float fixedSpeed            = 1.4f;
        [Tooltip("গতির এলোমেলো তারতম্যের ভগ্নাংশ (0.3 মানে ±30%)")]
        [SerializeField] private float speedVarianceFraction = 0.3f;

        [Header("ম্যাটেরিয়াল")]
        [Tooltip("URP/Lit, Emission ON — MoleculeFactory এই ম্যাটেরিয়াল দিয়ে অণু রং করে")]
        [SerializeField] private Material atomMaterial;
        [SerializeField] private Material bondMaterial;
        [Tooltip("DalnoTo/URP/GlassTube শেডারের ম্যাটেরিয়াল")]
        [SerializeField] private Material membraneMaterial;
        [Tooltip("DalnoTo/URP/GasCloud শেডারের ম্যাটেরিয়াল")]
        [SerializeField] private Material pedestalMaterial;

        [Header("রং (আগের 2D মডিউলের সাথে মিল রেখে)")]
        [SerializeField] private Color lightAccent = new Color(0.27f, 0.84f, 0.72f);
        [SerializeField] private Color heavyAccent = new Color(0.95f, 0.65f, 0.29f);

        public GasBalloon3D LightBalloon { get; private set; }
        public GasBalloon3D HeavyBalloon { get; private set; }

        public event System.Action OnLightEmptiedFirst;

        /// <summary>
        /// Set on the first light-balloon OnEmptied after a reset and cleared only by ResetRace.
        /// </summary>
        private bool _verdictFired;
        private TextMesh _lblLight, _lblHeavy;

        private void Awake()
        {
            if (lightBalloonAnchor == null || heavyBalloonAnchor == null)
            {
                Debug.LogError("EffusionRace3D: assign lightBalloonAnchor + heavyBalloonAnchor in the Inspector.");
                enabled = false;
                return;
            }

            if (balloonSeparation > 0f)
            {
                Vector3 center = (lightBalloonAnchor.position + heavyBalloonAnchor.position) * 0.5f;
                Vector3 axis = heavyBalloonAnchor.position - lightBalloonAnchor.position;
                // If the anchors nearly coincide there is no usable direction, so world X is used
                // to separate them.
                axis = axis.sqrMagnitude > 0.0001f ? axis.normalized : Vector3.right;
                lightBalloonAnchor.position = center - axis * (balloonSeparation * 0.5f);
                heavyBalloonAnchor.position = center + axis * (balloonSeparation * 0.5f);
            }

            // Reuses a balloon component already on the anchor rather than adding a second one.
            LightBalloon = GetOrAdd(lightBalloonAnchor);
            HeavyBalloon = GetOrAdd(heavyBalloonAnchor);

            float lightSpeed = scaleSpeedByMass ? speedConstant / Mathf.Sqrt(2f)  : fixedSpeed;
            float heavySpeed = scaleSpeedByMass ? speedConstant / Mathf.Sqrt(44f) : fixedSpeed;

            // The factory lambdas read the material fields each time they run, not when Setup is
            // called.
            LightBalloon.Setup(2f,  moleculeCountEach, balloonRadius, lightAccent, () => MoleculeFactory.BuildHydrogen(atomMaterial, bondMaterial), membraneMaterial, pedestalMaterial, moleculeScale, lightSpeed, lightSpeed * speedVarianceFraction);
            HeavyBalloon.Setup(44f, moleculeCountEach, balloonRadius, heavyAccent, () => MoleculeFactory.BuildCarbonDioxide(atomMaterial, bondMaterial), membraneMaterial, pedestalMaterial, moleculeScale, heavySpeed, heavySpeed * speedVarianceFraction);

            // Only the light balloon is subscribed; the heavy balloon emptying raises nothing in
            // this class.
            LightBalloon.OnEmptied += HandleLightEmptied;

            // Labels sit 1.6 radii below each anchor, 2.08 units with the default radius of 1.3.
            _lblLight = MakeLabel("H₂  Mass=2",  lightAccent, lightBalloonAnchor.position + Vector3.down * (balloonRadius * 1.6f));
            _lblHeavy = MakeLabel("CO₂  Mass=44", heavyAccent, heavyBalloonAnchor.position + Vector3.down * (balloonRadius * 1.6f));
        }

        private static GasBalloon3D GetOrAdd(Transform t)
        {
            var b = t.GetComponent<GasBalloon3D>();
            return b != null ? b : t.gameObject.AddComponent<GasBalloon3D>();
        }

        private void HandleLightEmptied()
        {
            // Later OnEmptied calls before a reset are ignored, so subscribers see the event once
            // per race.
            if (_verdictFired) return;
            _verdictFired = true;
            OnLightEmptiedFirst?.Invoke();
        }

        public void PierceBoth()
        {
            // The null checks skip balloons that do not exist, as when Awake stopped early because
            // an anchor was missing.
            LightBalloon?.Pierce();
            HeavyBalloon?.Pierce();
        }

        public void ResetRace()
        {
            // The flag is cleared before the balloons reset, so the next emptying after a reset
            // raises the event again.
            _verdictFired = false;
            LightBalloon?.ResetBalloon();
            HeavyBalloon?.ResetBalloon();
        }

        public string RemainingStatsText()
        {
            // Returns an empty string until both balloons exist; otherwise it shows light / heavy
            // remaining counts.
            if (LightBalloon == null || HeavyBalloon == null) return "";
            return $"{LightBalloon.Remaining} / {HeavyBalloon.Remaining}";
        }

        private TextMesh MakeLabel(string text, Color color, Vector3 pos)
        {
            var go = new GameObject($"Label_{text}");
            go.transform.SetParent(transform, false);
            go.transform.position = pos;
            var tm = go.AddComponent<TextMesh>();
            tm.font = BuiltinFont();
            go.GetComponent<MeshRenderer>().material = tm.font.material;
            // Compared with the other scene's labels, these use a larger characterSize with a
            // smaller fontSize.
            tm.text = text; tm.characterSize = 0.14f; tm.fontSize = 30; tm.color = color;
            tm.anchor = TextAnchor.MiddleCenter; tm.alignment = TextAlignment.Center;
            go.AddComponent<Billboard>();
            return tm;
        }

        /// <summary>
        /// Falls back from two built-in font names to an OS Arial font, ignoring exceptions from
        /// the lookups.
        /// </summary>
        private static Font BuiltinFont()
        {
            Font f = null;
            try { f = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); } catch { }
            if (f == null) { try { f = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch { } }
            if (f == null) f = Font.CreateDynamicFontFromOSFont("Arial", 16);
            return f;
        }
    }
}
