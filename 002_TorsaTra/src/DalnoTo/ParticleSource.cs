/*
 * Makes a basket draggable toward ParticleDropZone areas. During a drag, a ghost instance follows
 * the pointer. On release, a UI raycast finds the zone under the pointer and offers it this source
 * through TryAccept. The zone reads Type and SettledPrefab back from the source. If no zone is hit
 * or the zone refuses, AudioManager.Error sounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// ড্র্যাগেবল কণার ঝুড়ি (প্রোটন/নিউট্রন/ইলেকট্রন)।
    ///
    /// ① ঝুড়ি থেকে টানলে ghost কার্সরের সাথে চলে।
    /// ② dropzone-এ ছাড়লে → ParticleDropZone.TryAccept()।
    /// ③ গ্রহণ হলে AtomBuilderManager.AddParticle() কল হয়; নইলে error শব্দ।
    /// </summary>
    public class ParticleSource : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("What this basket dispenses")]
        [SerializeField] private ParticleType particleType;

        [Header("Links (assign in Inspector)")]
        [SerializeField] private Canvas rootCanvas;
        [Tooltip("কার্সরের সাথে ঘুরবে এমন ghost Image prefab")]
        [SerializeField] private RectTransform dragGhostPrefab;
        [Tooltip("zone-এ বসার পর যে prefab দেখা যাবে")]
        [SerializeField] private GameObject settledParticlePrefab;

        private RectTransform _ghost;

        public ParticleType Type => particleType;
        public GameObject SettledPrefab => settledParticlePrefab;

        public void OnBeginDrag(PointerEventData e)
        {
            // Without the prefab or the canvas no ghost appears, but OnEndDrag still tests the
            // drop.
            if (dragGhostPrefab == null || rootCanvas == null) return;
            _ghost = Instantiate(dragGhostPrefab, rootCanvas.transform);
            // Activated in case the prefab asset is stored inactive.
            _ghost.gameObject.SetActive(true);
            var cg = _ghost.GetComponent<CanvasGroup>();
            if (cg == null) cg = _ghost.gameObject.AddComponent<CanvasGroup>();
            // Destroy in OnEndDrag is deferred to the end of the frame, so the ghost still exists
            // during RaycastAll. This setting keeps it out of the hits.
            cg.blocksRaycasts = false;
            MoveGhost(e);
        }

        public void OnDrag(PointerEventData e) { MoveGhost(e); }

        public void OnEndDrag(PointerEventData e)
        {
            if (_ghost != null) { Destroy(_ghost.gameObject); _ghost = null; }

            ParticleDropZone zone = RaycastForZone(e);
            if (zone == null || !zone.TryAccept(this))
                AudioManager.Error();
        }

        private void MoveGhost(PointerEventData e)
        {
            // A ghost exists only when rootCanvas was set, so EventCamera's unguarded canvas
            // access is reached only when a canvas exists.
            if (_ghost == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rootCanvas.transform as RectTransform, e.position, EventCamera(), out Vector2 p);
            _ghost.anchoredPosition = p;
        }

        private Camera EventCamera()
        {
            return rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null : rootCanvas.worldCamera;
        }

        private ParticleDropZone RaycastForZone(PointerEventData e)
        {
            var hits = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(e, hits);
            // RaycastAll returns hits with the front-most first. The first hit with a zone on
            // itself or an ancestor wins.
            foreach (var h in hits)
            {
                var z = h.gameObject.GetComponentInParent<ParticleDropZone>();
                if (z != null) return z;
            }
            return null;
        }
    }
}
