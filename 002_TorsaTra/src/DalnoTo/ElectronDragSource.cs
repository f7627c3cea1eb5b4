using UnityEngine;
using UnityEngine.EventSystems;

namespace DalnoTo
{
    /// <summary>
    /// Put this on the electron you can drag (the hydrogen button in DragElectronGame).
    ///
    /// Drag it from the HUD, let go over a quantum box, and it drops in.
    ///
    /// While you drag, a ghost copy follows your finger so you can see which
    /// box you are about to hit. When you let go, we ask the EventSystem
    /// "what is under this finger right now" and look for a box.
    ///
    /// This never touches the real electron, so the button keeps its drag
    /// handles after every throw. No more "it vanished, reload the scene".
    /// </summary>
    public class ElectronDragSource : MonoBehaviour,
        IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private OrbitalConfigManager manager;
        [SerializeField] private Canvas rootCanvas;
        [SerializeField] private RectTransform dragGhostPrefab;

        private RectTransform _ghost;

        public void OnBeginDrag(PointerEventData e)
        {
            // With no electrons left no ghost is made, and since _ghost stays null the later drag
            // calls do nothing to it.
            if (manager == null || !manager.HasElectronsLeft)
            {
                AudioManager.Error();
                return;
            }
            if (dragGhostPrefab == null || rootCanvas == null) return;

            _ghost = Instantiate(dragGhostPrefab, rootCanvas.transform);
            _ghost.gameObject.SetActive(true);

            var cg = _ghost.GetComponent<CanvasGroup>();
            if (cg == null) cg = _ghost.gameObject.AddComponent<CanvasGroup>();
            // The ghost must not block raycasts, or the drop raycast would hit the ghost under the
            // finger and never reach the box.
            cg.blocksRaycasts = false;

            MoveGhost(e);
        }

        public void OnDrag(PointerEventData e)
        {
            MoveGhost(e);
        }

        public void OnEndDrag(PointerEventData e)
        {
            // The ghost is removed first so it cannot show up in the raycast below.
            if (_ghost != null)
            {
                Destroy(_ghost.gameObject);
                _ghost = null;
            }

            // Ask the EventSystem what is under the finger right now.
            OrbitalBox box = RaycastForBox(e);
            if (box != null)
            {
                // The manager decides whether the drop is allowed; this class only finds the box.
                manager.TryPlace(box);
                return;
            }

            AudioManager.Error();
            // Let go of nothing and nothing happens. The real electron is
            // still in its button, so the player can drag it again.
        }

        private void MoveGhost(PointerEventData e)
        {
            if (_ghost == null) return;
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rootCanvas.transform as RectTransform,
                e.position, EventCamera(), out local);
            _ghost.anchoredPosition = local;
        }

        private Camera EventCamera()
        {
            // Screen-space overlay canvases need a null camera for the conversion; other modes use
            // the canvas camera.
            if (rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            return rootCanvas.worldCamera;
        }

        private OrbitalBox RaycastForBox(PointerEventData e)
        {
            var hits = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(e, hits);
            foreach (var h in hits)
            {
                // GetComponentInParent lets a drop on the box's label, bar or background still
                // count as that box.
                var box = h.gameObject.GetComponentInParent<OrbitalBox>();
                // Hits are ordered front to back, so the topmost box under the finger wins.
                if (box != null) return box;
            }
            return null;
        }
    }
}
