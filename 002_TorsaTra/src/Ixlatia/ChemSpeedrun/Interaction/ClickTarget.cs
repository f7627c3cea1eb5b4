/*
 * Makes a collider clickable through the EventSystem pointer interfaces. On click, a StepGate on
 * the same object, if present, is asked first and the click stops when it refuses; without a gate
 * the named step is completed on the active LabModule. After that, onClick fires. Hover brightens
 * the emission of every cached child renderer through a property block and is suppressed while a
 * gate is closed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Ixlatia.ChemSpeedrun.Flow;

namespace Ixlatia.ChemSpeedrun.Interaction
{
    [RequireComponent(typeof(Collider))]
    public class ClickTarget : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent onClick;
        [Tooltip("Optional: completes this step directly when no StepGate is present.")]
        public string completesStep = "";
        [Tooltip("Emissive boost applied on hover.")]
        public float hoverEmission = 0.35f;

        private StepGate _gate;
        private Renderer[] _renderers;
        private MaterialPropertyBlock _mpb;

        private void Awake()
        {
            _gate = GetComponent<StepGate>();
            // Inactive children are included, but the array is cached once, so renderers added
            // later get no hover highlight.
            _renderers = GetComponentsInChildren<Renderer>(true);
            _mpb = new MaterialPropertyBlock();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_gate != null)
            {
                // With a gate present, completesStep is ignored and onClick fires only if Activate
                // returns true.
                if (!_gate.Activate()) { return; }
            }
            else if (!string.IsNullOrEmpty(completesStep) && LabModule.Active != null)
            {
                LabModule.Active.Complete(completesStep);
            }
            // Without a gate, onClick fires even when completesStep is empty or no module is
            // active.
            onClick?.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_gate != null && !_gate.IsOpen) { return; }
            SetEmission(hoverEmission);
        }

        /// <summary>
        /// Exit always clears emission, even if the enter highlight was skipped.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData) { SetEmission(0f); }

        private void SetEmission(float amount)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                // The renderer's existing block is read first so its other overrides are kept;
                // only _EmissionColor changes.
                _renderers[i].GetPropertyBlock(_mpb);
                _mpb.SetColor("_EmissionColor", Color.white * amount);
                _renderers[i].SetPropertyBlock(_mpb);
            }
        }
    }
}
