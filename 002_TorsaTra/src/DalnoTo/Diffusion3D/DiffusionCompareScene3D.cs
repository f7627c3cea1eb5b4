/*
 * Builds two demo vessels side by side and animates dots leaving them every frame. One is a flask
 * where dots bounce inside a volume before leaving through its neck. The other is a tank that
 * sprays a narrow upward cone of dots while spraying is switched on. Awake optionally respaces the
 * two anchors, builds the apparatus through ApparatusBuilder and keeps the neck and needle
 * transforms it hands back. Update then runs three independent countdown timers (interior
 * spawning, spray, ambient dust) and steers the gauge needle. BeginSpray and EndSpray toggle the
 * one flag that both the spray timer and the needle read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    public class DiffusionCompareScene3D : MonoBehaviour
    {
        [Header("বোতল অ্যাংকর")]
        [Tooltip("ব্যাপন — Erlenmeyer ফ্লাস্ক + পারফিউম অ্যাটোমাইজার")]
        [SerializeField] private Transform perfumeAnchor;
        [Tooltip("নিঃসরণ — গেজ ট্যাঙ্ক")]
        [SerializeField] private Transform sprayAnchor;
        /// <summary>
        /// Only a value above zero moves the anchors; zero or a negative value leaves both where
        /// they were placed.
        /// </summary>
        [Tooltip("দুই বোতলের মধ্যে দূরত্ব — 0 রাখলে Anchor Transform দুটো তুমি যেখানে বসিয়েছ সেটাই থাকবে")]
        [SerializeField] private float bottleSeparation;

        [Header("আকার ও দূরত্ব (এখান থেকেই ঠিক করো)")]
        [SerializeField] private float bottleRadius     = 0.42f;
        [SerializeField] private float bottleHeight     = 1.1f;
        [Tooltip("ব্যাপনের কণার ভিজ্যুয়াল আকার")]
        [SerializeField] private float diffusionDotScale = 0.075f;
        [Tooltip("নিঃসরণ/স্প্রের কণার ভিজ্যুয়াল আকার")]
        [SerializeField] private float sprayDotScale     = 0.065f;

        [Header("ম্যাটেরিয়াল")]
        [SerializeField] private Material atomMaterial;
        [Tooltip("DalnoTo/URP/GlassTube শেডারের ম্যাটেরিয়াল")]
        [SerializeField] private Material glassMaterial;
        [Tooltip("ট্যাঙ্কের ধাতব ব্যান্ড/গেজ রিম/নজলের ম্যাটেরিয়াল — গাঢ় ক্রোম/গ্রে রঙের Lit ম্যাটেরিয়াল দাও (Emission একটু চালু রাখলে ভালো — নাহলে লো-লাইট সিনে অদৃশ্য হয়ে যেতে পারে)")]
        [SerializeField] private Material metalMaterial;
        [Tooltip("DalnoTo/URP/GasCloud শেডারের ম্যাটেরিয়াল — পাদদেশের আলোর জন্য")]
        [SerializeField] private Material pedestalMaterial;

        [Header("রং — দুই-টোন প্যালেট (ছবির মতো নীল+বেগুনি মিশ্রণ)")]
        [SerializeField] private Color perfumeAccent    = new Color(0.72f, 0.55f, 1f);  // light purple
        [SerializeField] private Color perfumeAccentAlt = new Color(0.45f, 0.7f,  1f);  // light blue
        [SerializeField] private Color sprayAccent      = new Color(0.35f, 0.65f, 1f);  // electric blue
        [SerializeField] private Color sprayAccentAlt   = new Color(0.78f, 0.38f, 0.98f); // vivid magenta/purple

        [Header("ব্যাপন — ফ্লাস্কের ভেতরে (আসল বাউন্স ফিজিক্স, তারপর গলা দিয়ে বের হয়)")]
        [Tooltip("ফ্লাস্কের ভেতরে একসাথে সর্বোচ্চ কতগুলো অণু ঘোরাফেরা করবে")]
        [SerializeField] private int diffusionInteriorMax = 36;
        [Tooltip("ফ্লাস্কের ভেতরের বাউন্স-ভলিউমের ব্যাসার্ধ")]
        [SerializeField] private float diffusionInteriorRadius = 0.3f;
        [Tooltip("ফ্লাস্কের ভেতরের বাউন্স-ভলিউমের কেন্দ্র ফ্লাস্কের গোড়া থেকে কত উঁচুতে")]
        [SerializeField] private float diffusionInteriorHeightFraction = 0.3f;
        [Tooltip("প্রতিটি অণু ভেতরে সেকেন্ডে কত দূরত্ব অতিক্রম করে")]
        [SerializeField] private float diffusionInteriorSpeed = 0.55f;
        [SerializeField] private float diffusionInteriorSpeedVariance = 0.25f;
        [Tooltip("গলার (neck) মুখ কতটা চওড়া — এই কোণের মধ্যে পড়লেই অণু বেরিয়ে যেতে পারবে")]
        [SerializeField] private float diffusionNeckEscapeConeDegrees = 26f;
        [SerializeField] private float diffusionSpawnInterval = 0.14f;
        [SerializeField] private float diffusionMaxRadius     = 3.2f;
        /// <summary>
        /// Escapes past this count are still removed from the flask, but get no outside dot and do
        /// not add to DiffusedCount.
        /// </summary>
        [SerializeField] private int   diffusionMaxActiveOutside = 180;

        // directional gauge spray
        [Header("নিঃসরণ (Effusion) স্প্রে হার — ঊর্ধ্বমুখী ঘন ফোয়ারা")]
        [SerializeField] private float spraySpawnInterval = 0.03f;
        /// <summary>
        /// The spray timer is reset rather than accumulated, so at most one burst runs per frame;
        /// at 30 fps (0.033 s frames) the default 0.03 s interval gives 2 × 30 = 60 dots a second
        /// rather than about 67.
        /// </summary>
        [SerializeField] private int   sprayBurstPerTick  = 2;
        [SerializeField] private float sprayConeDegrees   = 16f;
        [SerializeField] private float spraySpeed         = 4.6f;

        [Header("পরিবেশের আবহ (Ambient Dust)")]
        [SerializeField] private bool  enableAmbientDust = true;
        [SerializeField] private float ambientDustInterval = 0.4f;
        [SerializeField] private int   ambientDustMaxActive = 35;
        [SerializeField] private float ambientDustRadius = 2.6f;
        [SerializeField] private Color ambientDustColor = new Color(0.5f, 0.62f, 0.95f);

        [Header("গেজ (Pressure Gauge)")]
        [Tooltip("বিশ্রামে (স্প্রে না করলে) কাঁটার কোণ")]
        [SerializeField] private float gaugeRestAngle = -55f;
        [Tooltip("স্প্রে করার সময় কাঁটা কোন কোণে সুইং করবে")]
        [SerializeField] private float gaugeActiveAngle = 55f;
        [Tooltip("কাঁটা কত দ্রুত নতুন কোণে পৌঁছাবে")]
        [SerializeField] private float gaugeNeedleSpeed   = 220f;
        [Tooltip("বাস্তব গেজের মতো সামান্য কাঁপুনি")]
        [SerializeField] private float gaugeJitterDegrees = 2.5f;
        [Tooltip("গেজ ট্যাঙ্কের গায়ে কোন কোণে গেজটা বসবে — তোমার ক্যামেরা যেদিক থেকে দেখে সেদিকে ঘুরিয়ে নাও")]
        [SerializeField] private float gaugeAzimuthDegrees = 0f;

        private Transform _perfumeNeck;
        private Transform _sprayNeck;
        private Transform _gaugeNeedle;
        /// <summary>
        /// Fixed world position worked out in Awake; moving the flask anchor afterwards does not
        /// move the bounce volume.
        /// </summary>
        private Vector3 _flaskInteriorCenter;
        /// <summary>
        /// Molecules still bouncing inside the flask; each is removed when its escape callback
        /// reaches HandleDiffusionEscape.
        /// </summary>
        private readonly List<VesselMolecule3D> _interiorDiffusion = new List<VesselMolecule3D>();
        private float _diffusionTimer, _sprayTimer, _ambientTimer;
        /// <summary>
        /// The random seed shifts the jitter sine's phase, so the wobble does not start at the same
        /// point on every run.
        /// </summary>
        private float _needleCurrentAngle, _needleJitterSeed;
        private bool _spraying;
        /// <summary>
        /// These counts go down only through the callbacks handed to JetMolecule3D.Init, so they
        /// follow live outside and dust dots only if that callback is invoked.
        /// </summary>
        private int _activeDiffusionOutside, _activeAmbient;
        private TextMesh _lblDiffusion, _lblEffusion;

        /// <summary>
        /// DiffusedCount counts only escapes that got an outside dot; SprayedCount counts every
        /// spray dot spawned.
        /// </summary>
        public int DiffusedCount { get; private set; }
        public int SprayedCount { get; private set; }

        private void Awake()
        {
            if (perfumeAnchor == null || sprayAnchor == null)
            {
                Debug.LogError("DiffusionCompareScene3D: assign perfumeAnchor + sprayAnchor.");
                enabled = false;
                return;
            }

            if (bottleSeparation > 0f)
            {
                // Example: anchors at (0,0,0) and (4,0,0) with separation 2 give centre (2,0,0)
                // and axis (1,0,0), moving the flask to (1,0,0) and the tank to (3,0,0).
                Vector3 center = (perfumeAnchor.position + sprayAnchor.position) * 0.5f;
                Vector3 axis = sprayAnchor.position - perfumeAnchor.position;
                // If the anchors nearly coincide there is no usable direction, so world X is used
                // to pull them apart.
                axis = axis.sqrMagnitude > 0.0001f ? axis.normalized : Vector3.right;
                perfumeAnchor.position = center - axis * (bottleSeparation * 0.5f);
                sprayAnchor.position = center + axis * (bottleSeparation * 0.5f);
            }

            ApparatusBuilder.BuildErlenmeyerFlask(perfumeAnchor, bottleRadius, bottleHeight, glassMaterial, perfumeAccent, out _perfumeNeck);
            ApparatusBuilder.BuildPerfumeAtomizer(perfumeAnchor, bottleRadius * 0.62f, Color.Lerp(perfumeAccent, perfumeAccentAlt, 0.35f));
            ApparatusBuilder.BuildPedestalGlow(perfumeAnchor, bottleRadius, perfumeAccent, pedestalMaterial);
            // Computed after the anchors may have moved, so it must stay below the respacing step.
            _flaskInteriorCenter = perfumeAnchor.position + Vector3.up * (bottleHeight * diffusionInteriorHeightFraction);

            ApparatusBuilder.BuildGaugeTank(sprayAnchor, bottleRadius * 0.85f, bottleHeight, glassMaterial, metalMaterial, sprayAccent, out _sprayNeck, out _gaugeNeedle, gaugeAzimuthDegrees);
            ApparatusBuilder.BuildPedestalGlow(sprayAnchor, bottleRadius, sprayAccent, pedestalMaterial);

            // The needle starts at rest; UpdateGaugeNeedle then eases it from here.
            _needleCurrentAngle = gaugeRestAngle;
            _needleJitterSeed = Random.Range(0f, 100f);
        }

        private void OnEnable()
        {
            // Zeroing the timers makes the first Update after enabling spawn an interior dot, and
            // dust if enabled, right away.
            DiffusedCount = 0; SprayedCount = 0;
            _activeDiffusionOutside = 0; _activeAmbient = 0;
            _diffusionTimer = 0f; _sprayTimer = 0f; _ambientTimer = 0f;
        }

        private void Update()
        {
            _diffusionTimer -= Time.deltaTime;
            // Both conditions must hold; the timer is not reset while the flask is full, so it
            // stays at or below zero until a slot opens.
            if (_diffusionTimer <= 0f && _interiorDiffusion.Count < diffusionInteriorMax)
            {
                _diffusionTimer = diffusionSpawnInterval;
                SpawnInteriorDiffusionMolecule();
            }

            if (_spraying)
            {
                _sprayTimer -= Time.deltaTime;
                if (_sprayTimer <= 0f)
                {
                    _sprayTimer = spraySpawnInterval;
                    // The burst loop spawns sprayBurstPerTick dots at once on one frame, all from
                    // the same neck position.
                    for (int i = 0; i < sprayBurstPerTick; i++) SpawnSprayParticle();
                }
            }

            UpdateGaugeNeedle();

            if (enableAmbientDust)
            {
                _ambientTimer -= Time.deltaTime;
                if (_ambientTimer <= 0f && _activeAmbient < ambientDustMaxActive)
                {
                    _ambientTimer = ambientDustInterval;
                    SpawnAmbientDust();
                }
            }
        }

        /// <summary>
        /// BeginSpray leaves the spray timer as it was, so if it had already run down the first
        /// burst comes on the next frame.
        /// </summary>
        public void BeginSpray() => _spraying = true;
        public void EndSpray()   => _spraying = false;

        /// <summary>
        /// Clears the counters and stops spraying; timers and dots already in the scene are left as
        /// they are.
        /// </summary>
        public void ResetScene()
        {
            DiffusedCount = 0; SprayedCount = 0;
            _spraying = false;
        }

        private void UpdateGaugeNeedle()
        {
            if (_gaugeNeedle == null) return;
            float target = _spraying ? gaugeActiveAngle : gaugeRestAngle;
            // MoveTowards never overshoots, so the needle stops exactly on the target angle once
            // it gets there.
            _needleCurrentAngle = Mathf.MoveTowards(_needleCurrentAngle, target, gaugeNeedleSpeed * Time.deltaTime);
            // The sine runs at 9 rad/s while spraying and 2.5 rad/s at rest, in both cases
            // swinging ±gaugeJitterDegrees around the eased angle.
            float jitter = Mathf.Sin((Time.time + _needleJitterSeed) * (_spraying ? 9f : 2.5f)) * gaugeJitterDegrees;
            // Only the local Y rotation is set, so the needle turns in the plane set up by
            // BuildGaugeTank.
            _gaugeNeedle.localRotation = Quaternion.Euler(0f, _needleCurrentAngle + jitter, 0f);
        }

        private void SpawnInteriorDiffusionMolecule()
        {
            // Each dot gets a random blend between the two perfume colours; the same tint is
            // captured for its outside replacement.
            Color tint = Color.Lerp(perfumeAccent, perfumeAccentAlt, Random.value);
            var go = BuildVaporDot(tint, diffusionDotScale * Random.Range(0.75f, 1.2f));
            var vm = go.AddComponent<VesselMolecule3D>();
            // The callback captures this molecule and its tint; exitPos is not used, since the
            // outside dot starts at the neck and takes only its direction from exitVel.
            vm.Init(
                _flaskInteriorCenter,
                diffusionInteriorRadius,
                Vector3.up,
                diffusionNeckEscapeConeDegrees,
                diffusionInteriorSpeed,
                diffusionInteriorSpeedVariance,
                (exitPos, exitVel) => HandleDiffusionEscape(vm, tint, exitVel));
            _interiorDiffusion.Add(vm);
        }

        private void HandleDiffusionEscape(VesselMolecule3D vm, Color tint, Vector3 exitVelocity)
        {
            // Removal comes before the cap check, so a full outside pool never leaves a finished
            // molecule stuck in the interior list.
            _interiorDiffusion.Remove(vm);
            if (_activeDiffusionOutside >= diffusionMaxActiveOutside) return;
            // Falls back to the flask anchor if the builder returned no neck transform.
            Vector3 start = _perfumeNeck != null ? _perfumeNeck.position : perfumeAnchor.position;
            var go = BuildVaporDot(tint, diffusionDotScale * Random.Range(0.75f, 1.2f));
            go.transform.position = start;
            // Example: an exit velocity of (0,2,0) normalises to (0,1,0); a random offset of up to
            // 0.6 tilts it, and the result is renormalised and scaled to 0.05–0.2, a slow drift.
            Vector3 baseVel = (exitVelocity.sqrMagnitude > 0.0001f ? exitVelocity.normalized : Vector3.up) + Random.insideUnitSphere * 0.6f;
            Vector3 v = baseVel.normalized * Random.Range(0.05f, 0.2f);
            _activeDiffusionOutside++;
            DiffusedCount++;
            var jm = go.AddComponent<JetMolecule3D>();
            // The decrement callback frees a slot under diffusionMaxActiveOutside when
            // JetMolecule3D invokes it.
            jm.Init(v, 0f, 0.55f, 0.4f, Random.Range(3.4f, 5f), tint, 0.028f, diffusionMaxRadius, () => _activeDiffusionOutside--);
        }

        private void SpawnSprayParticle()
        {
            // Falls back to the tank anchor if no neck transform was returned.
            Vector3 origin = _sprayNeck != null ? _sprayNeck.position : sprayAnchor.position;
            Color tint = Color.Lerp(sprayAccent, sprayAccentAlt, Random.value);
            var go = BuildVaporDot(tint, sprayDotScale * Random.Range(0.8f, 1.25f));
            go.transform.position = origin;
            // Euler applies the X tilt (up to ±sprayConeDegrees from vertical) before the Y spin
            // (any heading), so directions fill a cone around world up.
            Vector3 v = (Quaternion.Euler(Random.Range(-sprayConeDegrees, sprayConeDegrees), Random.Range(-180f, 180f), 0f) * Vector3.up);
            SprayedCount++;
            var jm = go.AddComponent<JetMolecule3D>();
            // Spray dots pass a null callback and are not counted as active, so spraying has no
            // population cap, only the spawn rate.
            jm.Init(v * spraySpeed, 0.4f, 0.5f, 0.03f, Random.Range(0.9f, 1.3f), tint, 0.045f, 0f, null);
        }

        private void SpawnAmbientDust()
        {
            // The midpoint is worked out again on each spawn, so it follows the anchors if they
            // move.
            Vector3 center = (perfumeAnchor.position + sprayAnchor.position) * 0.5f;
            Vector3 offset = Random.insideUnitSphere * ambientDustRadius;
            // Folding y to positive and squashing it by 0.6 keeps dust in a flattened half-sphere
            // at or above the midpoint.
            offset.y = Mathf.Abs(offset.y) * 0.6f;
            // Multiplying a Color by a float also scales alpha, so dust is both darker and more
            // transparent than ambientDustColor.
            var go = BuildVaporDot(ambientDustColor * 0.55f, diffusionDotScale * 0.5f);
            go.transform.position = center + offset;
            Vector3 v = Random.insideUnitSphere * 0.03f + Vector3.up * 0.02f;
            _activeAmbient++;
            var jm = go.AddComponent<JetMolecule3D>();
            jm.Init(v, 0f, 0.3f, 0.06f, Random.Range(7f, 11f), ambientDustColor * 0.5f, 0.012f, 0f, () => _activeAmbient--);
        }

        private GameObject BuildVaporDot(Color tint, float scale)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "VaporDot";
            // Destroy is deferred to the end of the frame; the dots need no collider.
            Destroy(go.GetComponent<Collider>());
            go.transform.localScale = Vector3.one * scale;
            var r = go.GetComponent<MeshRenderer>();
            if (atomMaterial != null)
                r.sharedMaterial = atomMaterial;
            // A property block gives each dot its own colour while every dot shares one material,
            // leaving atomMaterial unchanged.
            var mpb = new MaterialPropertyBlock();
            mpb.SetColor("_BaseColor", tint);
            mpb.SetColor("_EmissionColor", tint * 0.7f);
            r.SetPropertyBlock(mpb);
            return go;
        }

        /// <summary>
        /// SetParent with worldPositionStays false is followed by a world position, so pos is the
        /// label's final world position regardless of this object's transform.
        /// </summary>
        private TextMesh MakeLabel(string text, Color color, Vector3 pos)
        {
            var go = new GameObject($"Label_{text}");
            go.transform.SetParent(transform, false);
            go.transform.position = pos;
            var tm = go.AddComponent<TextMesh>();
            tm.font = BuiltinFont();
            go.GetComponent<MeshRenderer>().material = tm.font.material;
            tm.text = text; tm.characterSize = 0.1f; tm.fontSize = 50; tm.color = color;
            tm.anchor = TextAnchor.MiddleCenter; tm.alignment = TextAlignment.Center;
            go.AddComponent<Billboard>();
            return tm;
        }

        /// <summary>
        /// Tries two built-in font names, ignoring any exception, and builds an OS Arial font only
        /// if both lookups fail.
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
