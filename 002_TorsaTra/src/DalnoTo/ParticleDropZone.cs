/*
 * Receives particles dropped from ParticleSource. TryAccept checks the per-type flags, places a
 * copy of the source's settled prefab under the content parent, and reports the type to
 * AtomBuilderManager. Where a copy goes depends on the zone kind. The _placed counter drives the
 * orbit spiral until ClearPlaced destroys the children and resets it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// UI এলাকা যেখানে শিক্ষার্থী কণা টেনে ছাড়ে — প্রোটন বা নিউট্রন বসাও।
    /// ইলেকট্রন শুধু acceptElectron true হলে গ্রহণ করা হয়।
    ///
    /// ♠ এখানে বসার পর AtomBuilderManager.AddParticle(type) কল হয়।
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ParticleDropZone : MonoBehaviour
    {
        [Header("Links")]
        [SerializeField] private AtomBuilderManager manager;
        [SerializeField] private ZoneKind kind = ZoneKind.Nucleus;
        [SerializeField] private bool acceptElectron;

        [Header("Placement")]
        [Tooltip("বসানো কণাগুলো যেখানে parent হবে (খালি RectTransform)")]
        [SerializeField] private RectTransform content;
        [SerializeField] private float nucleusRadius = 40f;
        [SerializeField] private float orbitRadius = 160f;

        /// <summary>
        /// Number of accepted particles since the last clear, counting those without a settled
        /// prefab. It serves as the spiral index for orbit placement.
        /// </summary>
        private int _placed;

        public enum ZoneKind { Nucleus, Orbit }

        public bool Accepts(ParticleType t)
        {
            switch (t)
            {
                case ParticleType.Proton: return acceptProton;
                case ParticleType.Neutron: return acceptNeutron;
                case ParticleType.Electron: return acceptElectron;
                default: return false;
            }
        }

        [Header("Allowed particles (কোন কণা এখানে বসবে)")]
        [SerializeField] private bool acceptProton = true;
        [SerializeField] private bool acceptNeutron = true;

        /// <summary>ড্র্যাগ শেষে এই API-টি কল করো। true হলে বসানো হয়েছে।</summary>
        public bool TryAccept(ParticleSource source)
        {
            // A null source or refused type returns false, with nothing placed or reported.
            // ParticleSource then plays the error sound.
            if (source == null || !Accepts(source.Type)) return false;
            PlaceSettled(source);
            if (manager != null) manager.AddParticle(source.Type);
            return true;
        }

        private void PlaceSettled(ParticleSource source)
        {
            // The cast holds because RequireComponent guarantees a RectTransform on this object.
            var parent = content != null ? content : (RectTransform)transform;
            if (source.SettledPrefab != null)
            {
                var rt = Instantiate(source.SettledPrefab, parent)
                    .GetComponent<RectTransform>();
                // A prefab without a RectTransform is still instantiated, but it keeps its own
                // position.
                if (rt != null) rt.anchoredPosition = NextPosition();
            }
            _placed++;
        }

        private Vector2 NextPosition()
        {
            // A nucleus zone picks a random point inside a disc. For example, radius 40 gives any
            // point within 40 units of the centre.
            if (kind == ZoneKind.Nucleus)
                return UnityEngine.Random.insideUnitCircle * nucleusRadius;
            // An orbit zone uses a golden-angle spiral whose radius grows by 30 every eight
            // particles, by integer division. Index 0 sits at (160, 0); index 9 sits at about 21.6
            // radians with radius 190.
            const float GoldenAngle = 2.39982771f;
            float angle = _placed * GoldenAngle;
            float r = orbitRadius + (_placed / 8) * 30f;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * r;
        }

        /// <summary>সব বসানো জিনিস মুছে দাও (রিসেট)।</summary>
        public void ClearPlaced()
        {
            var parent = content != null ? content : (RectTransform)transform;
            // Removes every child of the parent, not only placed particles. Destroy is deferred to
            // the end of the frame, so childCount stays steady during the loop.
            for (int i = parent.childCount - 1; i >= 0; i--)
                Destroy(parent.GetChild(i).gameObject);
            _placed = 0;
        }
    }
}
