/*
 * Slides this UI panel up by a fixed local offset while any listed TMP input field has focus in
 * portrait layout, and slides it back when focus ends or the layout turns landscape. Start records
 * the resting position and subscribes to each field's select and deselect events.
 * ResponsiveLayoutSwitcher's static state and event tell the panel which layout is active. Each
 * raised target is clamped to the root canvas before DOTween moves the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace Utilities
{
    public class InputFieldResponsivePopup : MonoBehaviour
    {
        [Header("Fields to Animate")]
        [SerializeField] private List<TMP_InputField> inputFields = new List<TMP_InputField>();

        [Header("Animation Settings")]
        [SerializeField] private float defaultMoveUpValue = 100f;
        [SerializeField] private float moveDuration = 0.3f;
        [SerializeField] private Ease moveEase = Ease.OutQuad;

        /// <summary>
        /// Resting local position, read in Start before any tween has moved the panel; every return
        /// animation goes back here.
        /// </summary>
        private Vector3 originalPosition;
        private Tween moveTween;
        private RectTransform panelRect;
        private Canvas rootCanvas;
        /// <summary>
        /// Count of selected fields not yet deselected; the panel returns home only when this drops
        /// back to zero.
        /// </summary>
        private int activeFieldCount;
        private bool _isInitialized = false;

        private void OnEnable()
        {
            ResponsiveLayoutSwitcher.OnLayoutChanged += OnLayoutChanged;
        }

        private void OnDisable()
        {
            ResponsiveLayoutSwitcher.OnLayoutChanged -= OnLayoutChanged;
        }

        private void Start()
        {
            panelRect = GetComponent<RectTransform>();
            rootCanvas = GetComponentInParent<Canvas>();
            originalPosition = transform.localPosition;
            _isInitialized = true;

            // Hook up input field events
            foreach (TMP_InputField inputField in inputFields)
            {
                if (inputField == null) continue;

                // Hide the native mobile input box above the keyboard
                inputField.shouldHideMobileInput = true;

                // Link field selection
                inputField.onSelect.AddListener(_ => OnFieldSelected());
                inputField.onDeselect.AddListener(_ => OnFieldDeselected());
            }
        }

        private void OnLayoutChanged(bool isLandscape)
        {
            // Layout events can arrive before Start has stored originalPosition, so they are
            // ignored until then.
            if (!_isInitialized) return;

            if (isLandscape)
            {
                // Landscape forgets every focused field and sends the panel home; a later deselect
                // is held at zero by the Mathf.Max in OnFieldDeselected.
                activeFieldCount = 0;
                AnimateMove(originalPosition);
            }
        }

        private void OnFieldSelected()
        {
            activeFieldCount++;

            // The count rises first so deselects stay balanced, but the panel moves only when the
            // layout is known to be portrait; a true or still-null layout returns here.
            if (ResponsiveLayoutSwitcher.CurrentIsLandscape != false) return;

            float dynamicOffset = CalculateDynamicOffset();
            Vector3 targetPos = originalPosition + (Vector3.up * dynamicOffset);

            targetPos = ClampToSafeArea(targetPos);
            AnimateMove(targetPos);
        }

        private void OnFieldDeselected()
        {
            activeFieldCount = Mathf.Max(0, activeFieldCount - 1);

            if (activeFieldCount == 0)
            {
                AnimateMove(originalPosition);
            }
        }

        private void AnimateMove(Vector3 targetPosition)
        {
            // Killing the running move first stops a quick select-deselect pair from leaving two
            // tweens driving localPosition at once.
            moveTween?.Kill();
            moveTween = transform.DOLocalMove(targetPosition, moveDuration).SetEase(moveEase);
        }

        private float CalculateDynamicOffset()
        {
            return defaultMoveUpValue;
        }

        private Vector3 ClampToSafeArea(Vector3 targetLocalPos)
        {
            if (panelRect == null || rootCanvas == null) return targetLocalPos;

            RectTransform rootRect = rootCanvas.GetComponent<RectTransform>();

            Vector3[] panelCorners = new Vector3[4];
            panelRect.GetWorldCorners(panelCorners);

            // Apply simulated offset delta
            Vector3 worldOffsetDelta = transform.parent.TransformPoint(targetLocalPos) - transform.position;
            // Shifts the panel's current world corners by the world distance to the target, so the
            // panel's position there is checked without moving it.
            for (int i = 0; i < 4; i++) panelCorners[i] += worldOffsetDelta;

            Vector3[] screenCorners = new Vector3[4];
            rootRect.GetWorldCorners(screenCorners);

            // Simple clamping
            float topOverflow = panelCorners[1].y - screenCorners[1].y;
            // Corner 0 is bottom-left and 1 is top-left; a shifted panel top at world y 1050 under
            // a canvas top at 1000 gives topOverflow 50.
            float bottomOverflow = screenCorners[0].y - panelCorners[0].y;

            if (topOverflow > 0f)
            {
                // That overflow is converted from world units into the parent's local space and
                // subtracted, so the panel's top edge lands on the canvas top.
                targetLocalPos.y -= transform.parent.InverseTransformVector(Vector3.up * topOverflow).y;
            }
            if (bottomOverflow > 0f)
            {
                targetLocalPos.y += transform.parent.InverseTransformVector(Vector3.up * bottomOverflow).y;
            }

            return targetLocalPos;
        }
    }
}
