/*
 * Lets the user frame a square crop of a photo inside a circular mask, then hands the cropped
 * texture, or null, to a single callback. Open takes ownership of the source texture, resets zoom
 * and pan, and lays out the view. Every later change to zoom or pan goes through Apply, which gets
 * the displayed size and pan from CropGeometry and writes both to the photo's RectTransform. Zoom
 * comes from the buttons or a two-finger pinch read in Update, and pan comes from Pan calls, which
 * are ignored while a pinch is under way. Confirm, Cancel, Dismiss and a second Open all end the
 * session through Finish, which destroys the source and hides the cropper.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Profiles
{
    /// <summary>
    /// Pan-and-zoom crop for a profile picture. Pinch or use the buttons to zoom, and drag to move.
    /// </summary>
    public class PhotoCropper : MonoBehaviour
    {
        /// <summary>
        /// Side length in pixels of the mask sprite; the same value is passed to
        /// AvatarStore.CropToSquare as its last argument.
        /// </summary>
        const int MaskSize = 512;

        [SerializeField] private RectTransform viewport;
        [SerializeField] private RawImage photo;
        [SerializeField] private Image circleOverlay;
        [SerializeField] private Button zoomInButton;
        [SerializeField] private Button zoomOutButton;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button cancelButton;
        [SerializeField, Min(1.5f)] private float maxZoom = 4f;
        [SerializeField, Min(0.05f)] private float zoomStep = 0.25f;

        /// <summary>
        /// Built once by MaskSprite and shared by every cropper; ResetStatics clears it.
        /// </summary>
        private static Sprite _maskSprite;

        /// <summary>
        /// Owned by the cropper from Open until ReleaseSource destroys it; while it is null,
        /// Update, Pan, Apply and Confirm do nothing.
        /// </summary>
        private Texture2D _source;
        private Action<Texture2D> _onDone;
        private float _zoom = 1f;
        private Vector2 _pan;
        /// <summary>
        /// Finger distance on the previous frame of a two-finger touch; zero when fewer than two
        /// fingers are down.
        /// </summary>
        private float _lastPinchDistance;

        /// <summary>
        /// Side of the largest square that fits the viewport, e.g. 800 by 600 gives 600.
        /// </summary>
        float ViewportSize => Mathf.Min(viewport.rect.width, viewport.rect.height);

        void Awake()
        {
            zoomInButton.onClick.AddListener(() => ZoomBy(zoomStep));
            zoomOutButton.onClick.AddListener(() => ZoomBy(-zoomStep));
            confirmButton.onClick.AddListener(Confirm);
            cancelButton.onClick.AddListener(Cancel);
        }

        void OnDestroy() => ReleaseSource();

        /// <summary>Shows the cropper over <paramref name="source"/> and invokes onDone with the result, or null.</summary>
        public void Open(Texture2D source, Action<Texture2D> onDone)
        {
            // A session that is still open is ended first, so its caller receives null and its
            // source is destroyed before the new one is taken.
            if (_onDone != null)
                Finish(null);

            _source = source;
            _onDone = onDone;
            _zoom = 1f;
            _pan = Vector2.zero;
            circleOverlay.sprite = MaskSprite();
            photo.texture = source;
            gameObject.SetActive(true);

            // Layout must be resolved before Apply(), because the clamp reads the viewport rect.
            Canvas.ForceUpdateCanvases();
            Apply();
        }

        public void Dismiss()
        {
            if (_source != null)
                Finish(null);
        }

        void Update()
        {
            if (_source == null)
                return;

            var touchscreen = UnityEngine.InputSystem.Touchscreen.current;
            if (touchscreen == null || !touchscreen.touches[0].press.isPressed || !touchscreen.touches[1].press.isPressed)
            {
                // Resetting here gives the next pinch a fresh baseline and lets Pan work again.
                _lastPinchDistance = 0f;
                return;
            }

            var distance = Vector2.Distance(touchscreen.touches[0].position.ReadValue(), touchscreen.touches[1].position.ReadValue());
            // The first frame of a pinch only records the distance; later frames scale zoom by the
            // ratio, e.g. zoom 2 with fingers moving from 100 to 150 px apart asks for 3.
            if (_lastPinchDistance > 0f && distance > 0f)
                SetZoom(_zoom * distance / _lastPinchDistance);
            _lastPinchDistance = distance;
        }

        public void Pan(Vector2 delta)
        {
            // Drags are ignored after the first frame of a pinch, while _lastPinchDistance is
            // non-zero.
            if (_source == null || _lastPinchDistance > 0f)
                return;
            _pan += delta;
            Apply();
        }

        public void ZoomBy(float amount) => SetZoom(_zoom + amount);

        void SetZoom(float zoom)
        {
            // Clamping to 1..maxZoom and then skipping near-equal values means a zoom button at
            // either limit changes nothing and skips Apply.
            zoom = Mathf.Clamp(zoom, 1f, maxZoom);
            if (Mathf.Approximately(zoom, _zoom))
                return;

            // Keep the pan the same RELATIVE position so zooming stays centred on what is already framed.
            _pan *= zoom / _zoom;
            // Zoom is stored only after the ratio above has used the old value; e.g. going from 1
            // to 2 turns a pan of (10, 0) into (20, 0) before Apply clamps it.
            _zoom = zoom;
            Apply();
        }

        void Apply()
        {
            if (_source == null)
                return;

            Vector2 displayed = CropGeometry.DisplaySize(_source.width, _source.height, ViewportSize, _zoom);
            // The clamp runs on every Apply, so a pan stored by Pan or SetZoom may be reduced here
            // before it is shown.
            _pan = CropGeometry.ClampPan(_pan, displayed, ViewportSize);

            photo.rectTransform.sizeDelta = displayed;
            photo.rectTransform.anchoredPosition = _pan;
        }

        void Confirm()
        {
            if (_source == null)
                return;

            // Recomputed from the current zoom, not read back from the RectTransform.
            Vector2 displayed = CropGeometry.DisplaySize(_source.width, _source.height, ViewportSize, _zoom);
            var square = AvatarStore.CropToSquare(_source, CropGeometry.UvCenter(_pan, displayed), CropGeometry.UvSize(displayed, ViewportSize), MaskSize);
            Finish(square);
        }

        void Cancel() => Finish(null);

        void Finish(Texture2D result)
        {
            // The callback is detached before it runs, so it can call Open again without being
            // ended as a stale session; the source is destroyed before the callback gets the
            // result.
            var onDone = _onDone;
            _onDone = null;
            ReleaseSource();
            gameObject.SetActive(false);
            onDone?.Invoke(result);
        }

        void ReleaseSource()
        {
            photo.texture = null;
            if (_source != null)
                Destroy(_source);
            _source = null;
        }

        /// <summary>
        /// Dims everything outside a centred circle, with a soft light-blue ring on the edge.
        /// The ring is drawn with an alpha ramp across the antialias band, not a constant-width line.
        /// </summary>
        static Sprite MaskSprite()
        {
            if (_maskSprite != null)
                return _maskSprite;

            const int Diameter = MaskSize;
            const float Feather = 1.5f;             // px of antialias band at sprite resolution
            var texture = new Texture2D(Diameter, Diameter, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
            };

            var pixels = new Color32[Diameter * Diameter];
            float radius = Diameter / 2f;
            // The ring sits three pixels inside the sprite edge; with radius 256, inner is 253.
            float inner = radius - 3f;
            var ring = new Color(0.31f, 0.72f, 0.94f);

            for (int y = 0; y < Diameter; y++)
            for (int x = 0; x < Diameter; x++)
            {
                // Measured from pixel centres, hence the 0.5 offsets.
                float distance = Mathf.Sqrt((x + 0.5f - radius) * (x + 0.5f - radius) + (y + 0.5f - radius) * (y + 0.5f - radius));

                // Dimming: fully transparent inside the circle, fading to the scrim across the edge band.
                float dim = Mathf.Clamp01(distance - inner + 0.5f);
                // Traced at inner 253: dim is 0 up to distance 252.5 and 1 from 253.5 outward,
                // while onRing is 1 from 252.5 to 253.5 and falls to 0 at 251.5 and 254.5.
                float onRing = Mathf.Clamp01(Feather - Mathf.Abs(distance - inner));

                // The ring colour is opaque, so where onRing is 1 it replaces the scrim; pixels
                // past the ring, corners included, get black at alpha 0.62.
                var colour = Color.Lerp(new Color(0f, 0f, 0f, 0.62f * dim), ring, onRing);
                pixels[y * Diameter + x] = colour;
            }

            texture.SetPixels32(pixels);
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: false);

            _maskSprite = Sprite.Create(texture, new Rect(0, 0, Diameter, Diameter), new Vector2(0.5f, 0.5f), 100f);
            return _maskSprite;
        }

        /// <summary>
        /// Clears the cached sprite when the runtime starts, so a play session without a domain
        /// reload builds it afresh.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() => _maskSprite = null;
    }
}
