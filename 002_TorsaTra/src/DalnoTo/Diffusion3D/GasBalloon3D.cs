/*
 * Simulates a gas balloon that leaks once pierced. Setup stores the gas parameters and applies any
 * overrides. It builds the membrane sphere, pedestal quad, hidden hole marker and root trigger
 * collider, then calls ResetBalloon to spawn Total interior molecules. After Pierce runs, from a
 * click or a direct call, Update turns an escape rate of 22 × (Remaining ÷ Total) ÷ √M per second
 * into whole escapes. EscapeOne handles each escape by removing an interior molecule and launching
 * a JetMolecule3D from the hole. Each frame the radius then shrinks, and ApplyRadius rescales the
 * visuals and the interior bounds to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// একটা ফোলানো গ্যাসের বেলুন — স্বচ্ছ ঝিল্লি, নিচে একটা pedestal, আর ভেতরে অণুরা
    /// ঝিল্লির ভেতরেই ঘুরে বেড়ায় (BrownianMolecule3D)। ক্লিক করলে বেলুন বিদ্ধ হয়; তখন অণুরা
    /// (remaining × 22 ÷ √M হারে) ফুটো দিয়ে বেরিয়ে যায় আর বেলুন ধীরে ধীরে চুপসে যায়।
    /// </summary>
    public class GasBalloon3D : MonoBehaviour
    {
        /// <summary>
        /// Visual scale and footprint together set how far in from the membrane a molecule's centre
        /// must stay; ContainedInteriorRadius combines them.
        /// </summary>
        [Header("আকার (EffusionRace3D থেকে moleculeScale override করলে সেটাই চলবে)")]
        [Tooltip("প্রতিটি অণুর সামগ্রিক ভিজ্যুয়াল স্কেল — অণু বড় মনে হলে এটা কমাও")]
        [SerializeField] private float moleculeVisualScale = 0.4f;
        [Tooltip("scale=1 অবস্থায় একটা অণুর আনুমানিক অর্ধ-ব্যাস (world units) — অণু যেন ঝিল্লি ভেদ করে বাইরে বেরিয়ে না যায় সেটা হিসেব করতে ব্যবহৃত হয়। MoleculeFactory-র অণুগুলোর জন্য 0.55 মোটামুটি ঠিক আছে")]
        [SerializeField] private float moleculeFootprintRadius = 0.55f;
        [Tooltip("সত্যিকারের ব্যাসার্ধের কত অংশে অণুরা ঘোরাফেরা করবে (অণুর নিজের আকার বাদ দেওয়ার আগে)")]
        [Range(0.3f, 0.95f)][SerializeField] private float interiorFill = 0.8f;

        [Header("গতি (বাস্তব গ্যাস কণার মতো — সরলরেখায় চলে, দেয়ালে বাউন্স করে)")]
        [Tooltip("প্রতিটি অণু সেকেন্ডে কত দূরত্ব অতিক্রম করে")]
        [SerializeField] private float moleculeSpeed = 1.4f;
        [Tooltip("গতির এলোমেলো তারতম্য — সব অণু যেন একই ছন্দে না চলে")]
        [SerializeField] private float moleculeSpeedVariance = 0.6f;

        // ---- Measured data ------------------------------------------------

        public bool IsPierced { get; private set; }
        /// <summary>
        /// Counts molecules still inside; it is set to Total on reset and lowered only by
        /// EscapeOne, one per escape.
        /// </summary>
        public int Remaining { get; private set; }
        public int Total { get; private set; }
        /// <summary>
        /// True only after piercing with nothing left, so an unpierced balloon is never reported
        /// empty.
        /// </summary>
        public bool IsEmpty => IsPierced && Remaining <= 0;

        public event Action OnPierced;
        public event Action OnEmptied;

        // ---- Internal ------------------------------------------------

        private float _molarMass;
        /// <summary>
        /// Square root of the molar mass, used as the divisor of the escape rate so heavier gases
        /// leak more slowly.
        /// </summary>
        private float _sqrtM;
        private float _initialRadius;
        private Color _accentColor;
        private Func<GameObject> _moleculeBuilder;
        private Material _membraneMat, _pedestalMat;

        private Transform _membrane, _pedestal, _holeMarker, _moleculesParent;
        private readonly List<BrownianMolecule3D> _interior = new List<BrownianMolecule3D>();

        private float _currentRadius;
        /// <summary>
        /// Fractional escapes carried between frames; Update releases one molecule per whole unit
        /// and keeps the remainder.
        /// </summary>
        private float _escAccum;

        public void Setup(float molarMass, int totalCount, float initialRadius, Color accentColor,
            Func<GameObject> moleculeBuilder, Material membraneMaterialTemplate, Material pedestalMaterialTemplate,
            float? moleculeScaleOverride = null, float? moleculeSpeedOverride = null, float? moleculeSpeedVarianceOverride = null)
        {
            _molarMass = molarMass;
            // Clamping the mass to 0.01 keeps the square root at 0.1 or more, so the escape rate
            // is never divided by zero.
            _sqrtM = Mathf.Sqrt(Mathf.Max(0.01f, molarMass));
            _initialRadius = initialRadius;
            _accentColor = accentColor;
            _moleculeBuilder = moleculeBuilder;
            _membraneMat = membraneMaterialTemplate;
            _pedestalMat = pedestalMaterialTemplate;

            // Overrides replace the inspector values before any molecule is built, so every
            // molecule made in ResetBalloon uses them.
            if (moleculeScaleOverride.HasValue) moleculeVisualScale = moleculeScaleOverride.Value;
            if (moleculeSpeedOverride.HasValue) moleculeSpeed = moleculeSpeedOverride.Value;
            if (moleculeSpeedVarianceOverride.HasValue) moleculeSpeedVariance = moleculeSpeedVarianceOverride.Value;

            // At least one, so Remaining ÷ Total in Update and in the radius formula is always
            // defined.
            Total = Mathf.Max(1, totalCount);

            BuildMembrane();
            BuildPedestal();
            BuildHoleMarker();
            EnsureCollider();
            // The molecules parent must exist before ResetBalloon, which parents every new
            // molecule under it.
            _moleculesParent = new GameObject("Molecules").transform;
            _moleculesParent.SetParent(transform, false);

            ResetBalloon();
        }

        /// <summary>
        /// Restores the full, unpierced state and can be called again to replay; it relies on Setup
        /// having set the molecule builder and parent transform.
        /// </summary>
        public void ResetBalloon()
        {
            IsPierced = false;
            Remaining = Total;
            _escAccum = 0f;
            _currentRadius = _initialRadius;

            // Old interior molecules are destroyed first; the null check skips entries whose
            // objects were already destroyed elsewhere.
            for (int i = _interior.Count - 1; i >= 0; i--)
            {
                if (_interior[i] != null) Destroy(_interior[i].gameObject);
            }
            _interior.Clear();

            for (int i = 0; i < Total; i++)
            {
                var go = _moleculeBuilder();
                go.transform.SetParent(_moleculesParent, false);
                go.transform.localScale = Vector3.one * moleculeVisualScale;
                var bm = go.AddComponent<BrownianMolecule3D>();
                // Bounded by the interior radius of the full-size balloon, since _currentRadius
                // was reset to the initial radius above.
                bm.Init(transform.position, ContainedInteriorRadius(), moleculeSpeed, moleculeSpeedVariance);
                _interior.Add(bm);
            }

            if (_holeMarker != null) _holeMarker.gameObject.SetActive(false);
            ApplyRadius();
        }

        public void Pierce()
        {
            // Repeated piercing is ignored, so OnPierced and the sound fire once per reset.
            if (IsPierced) return;
            IsPierced = true;
            if (_holeMarker != null) _holeMarker.gameObject.SetActive(true);
            OnPierced?.Invoke();
            AudioManager.Pop();
        }

        private void OnMouseDown()
        {
            // Clicks that land on UI elements are ignored, so pressing an overlaid button does not
            // pierce the balloon.
            if (UnityEngine.EventSystems.EventSystem.current != null &&
                UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) return;

            Pierce();
        }

        private void Update()
        {
            // Once Remaining reaches zero Update returns here, so OnEmptied is raised only in the
            // frame the last molecule escapes.
            if (!IsPierced || Remaining <= 0) return;

            float frac = (float)Remaining / Total;
            // Example: for M = 4 at full, 22 × 1 ÷ 2 = 11 molecules per second; at half full the
            // rate is 5.5.
            float escapeRate = 22f * frac / _sqrtM;
            _escAccum += escapeRate * Time.deltaTime;
            // A loop rather than a single check, so a long frame can release several molecules;
            // with rate 11 and a 0.1 s frame the accumulator gains 1.1, one molecule escapes and
            // 0.1 carries over.
            while (_escAccum >= 1f && Remaining > 0)
            {
                _escAccum -= 1f;
                EscapeOne();
            }

            frac = (float)Remaining / Total;
            // Radius follows √fraction with a 15% floor: with a quarter left it is 0.5 × 0.85 +
            // 0.15 = 0.575 of the initial size, and 0.15 when empty.
            _currentRadius = _initialRadius * (Mathf.Sqrt(frac) * 0.85f + 0.15f);
            ApplyRadius();

            if (Remaining == 0)
            {
                OnEmptied?.Invoke();
                AudioManager.Success();
            }
        }

        private void EscapeOne()
        {
            Remaining--;

            // Removes the last interior molecule; if the list is already empty the count still
            // drops and a jet is still spawned.
            if (_interior.Count > 0)
            {
                var m = _interior[_interior.Count - 1];
                _interior.RemoveAt(_interior.Count - 1);
                if (m != null) Destroy(m.gameObject);
            }

            var pos = HolePosition();
            var go = _moleculeBuilder();
            // Parented while keeping its world position, then placed at the hole point in world
            // space.
            go.transform.SetParent(_moleculesParent, true);
            go.transform.position = pos;
            go.transform.localScale = Vector3.one * moleculeVisualScale;

            var dir = (pos - transform.position);
            // If the hole point is almost at the centre, as with a near-zero radius, the jet
            // direction falls back to straight up.
            dir = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.up;
            // Lighter gases shoot faster: M = 2 or less gives 1.7×, M = 44 or more gives 1×, and M
            // = 23 lies halfway at 1.35×.
            float massSpeedScale = Mathf.Lerp(1.7f, 1f, Mathf.InverseLerp(2f, 44f, _molarMass));
            // Outward from the centre at 2–3 units per second plus an upward kick of 0.5–1.3, all
            // scaled by the mass factor.
            var vel = (dir * UnityEngine.Random.Range(2f, 3f) + Vector3.up * UnityEngine.Random.Range(0.5f, 1.3f)) * massSpeedScale;
            var jet = go.AddComponent<JetMolecule3D>();
            jet.Init(velocity: vel, gravityScale: 0.55f, drag: 0.12f, jitterStrength: 0.12f, life: UnityEngine.Random.Range(1.6f, 2.3f), glowColor: _accentColor, trailWidth: 0.045f);
            AudioManager.Whoosh();
        }

        private Vector3 HolePosition()
        {
            // A point near the top of the membrane, tilted by up to ±0.15 in x and z before
            // normalising, so jets do not all leave from one spot.
            var dir = (Vector3.up + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), 0f, UnityEngine.Random.Range(-0.15f, 0.15f))).normalized;
            return transform.position + dir * _currentRadius;
        }

        private void ApplyRadius()
        {
            // Unity's sphere primitive has diameter 1, so scaling by twice the radius gives the
            // current radius.
            if (_membrane != null) _membrane.localScale = Vector3.one * (_currentRadius * 2f);
            if (_holeMarker != null)
            {
                _holeMarker.localPosition = Vector3.up * _currentRadius;
                // The hole marker rides on top of the membrane and scales with it, with 0.04 as
                // its smallest size.
                _holeMarker.localScale = Vector3.one * Mathf.Max(0.04f, _currentRadius * 0.1f);
            }
            // The pedestal stays at the initial-radius offset, so the base does not move as the
            // balloon shrinks.
            if (_pedestal != null) _pedestal.localPosition = Vector3.down * (_initialRadius * 1.05f);

            float maxRadius = ContainedInteriorRadius();
            // Each interior molecule gets the new bound whenever the radius changes, so molecules
            // stay inside the shrinking membrane.
            foreach (var m in _interior) if (m != null) m.SetRadius(maxRadius);
        }

        /// <summary>
        /// অণুর কেন্দ্র কতদূর পর্যন্ত যেতে পারবে (বর্তমান ব্যাসার্ধ × interiorFill − অণুর নিজস্ব অর্ধ-ব্যাস),
        /// তবে কখনো বর্তমান ব্যাসার্ধের 12%-এর কম নয়।
        /// </summary>
        private float ContainedInteriorRadius()
        {
            // Example: scale 0.4 and footprint 0.55 give 0.22; at radius 1 and fill 0.8 the bound
            // is 0.58, while at radius 0.15 the value 0.12 − 0.22 is negative and the 12% floor of
            // 0.018 is used.
            float moleculeHalf = moleculeVisualScale * moleculeFootprintRadius;
            return Mathf.Max(_currentRadius * 0.12f, _currentRadius * interiorFill - moleculeHalf);
        }

        private void BuildMembrane()
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "Membrane";
            go.transform.SetParent(transform, false);
            go.transform.localScale = Vector3.one * (_initialRadius * 2f);
            // The membrane's own collider is removed so it does not take clicks meant for the root
            // SphereCollider.
            Destroy(go.GetComponent<Collider>());

            var mr = go.GetComponent<MeshRenderer>();
            if (_membraneMat != null)
            {
                // The template is copied per balloon so setting the rim colour leaves other users
                // of the template untouched; HasProperty skips shaders without that property.
                var m = new Material(_membraneMat) { name = "Membrane_" + gameObject.name };
                if (m.HasProperty("_RimColor")) m.SetColor("_RimColor", _accentColor);
                mr.material = m;
            }

            _membrane = go.transform;
        }

        private void BuildPedestal()
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "PedestalGlow";
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.down * (_initialRadius * 1.05f);
            go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            go.transform.localScale = Vector3.one * (_initialRadius * 2.6f);
            Destroy(go.GetComponent<Collider>());

            var mr = go.GetComponent<MeshRenderer>();
            if (_pedestalMat != null)
            {
                var m = new Material(_pedestalMat) { name = "Pedestal_" + gameObject.name };
                if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", _accentColor);
                if (m.HasProperty("_Additive")) m.SetFloat("_Additive", 1f);
                mr.material = m;
            }

            _pedestal = go.transform;
        }

        private void BuildHoleMarker()
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "PierceHole";
            go.transform.SetParent(transform, false);
            Destroy(go.GetComponent<Collider>());

            var mr = go.GetComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // If the shader is not found, the marker keeps the primitive's default material.
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader != null)
            {
                var m = new Material(shader) { color = new Color(0.05f, 0.06f, 0.08f) };
                mr.material = m;
            }

            go.SetActive(false);
            _holeMarker = go.transform;
        }

        private void EnsureCollider()
        {
            var c = GetComponent<SphereCollider>();
            if (c == null) c = gameObject.AddComponent<SphereCollider>();
            // Sized from the initial radius and not updated as the balloon shrinks, so the click
            // area stays constant.
            c.radius = _initialRadius * 1.05f;
            c.isTrigger = true;
        }
    }
}
