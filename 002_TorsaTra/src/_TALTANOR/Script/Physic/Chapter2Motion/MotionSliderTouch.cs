using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    /// <summary>
    /// Makes a gameplay <see cref="Slider"/> feel like a control you can actually use on a phone:
    /// <list type="bullet">
    ///   <item>A tap <b>anywhere</b> on the track moves the handle there (classic OS slider), instead of only
    ///         being able to grab the ~20 px knob.</item>
    ///   <item>The whole track strip is a generous touch target (an invisible padded area), so the finger
    ///         never has to hit a 10 px line exactly.</item>
    ///   <item>The handle is enlarged (small coloured bars → a proper round knob with a white ring) and it
    ///         visibly <b>swells while the finger is down</b> — immediate feedback on every touch.</item>
    ///   <item>Whichever slider you are touching is reported through <see cref="AnyDragging"/>, so the stage
    ///         can tell a sliding finger from someone steering the camera.</item>
    /// </list>
    /// <para>Scene authoring: attach this next to the <see cref="Slider"/>. It lays out the pad/handle at runtime,
    /// so the scene only needs a plain Slider — no need to hand-tune anchors in the editor. The defaults are
    /// tuned for phones.</para></summary>
    [DisallowMultipleComponent, RequireComponent(typeof(Slider))]
    public class MotionSliderTouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>Visible handle diameter (canvas units).</summary>
        [Tooltip("Visible handle diameter (canvas units).")]
        public float handleSize = 34f;
        /// <summary>Track thickness (canvas units).</summary>
        [Tooltip("Track thickness (canvas units).")]
        public float trackThickness = 10f;
        /// <summary>Invisible touch area added above and below the track (canvas units).</summary>
        [Tooltip("Invisible touch area added above and below the track (canvas units).")]
        public float touchPadExtra = 24f;
        /// <summary>Handle grows by this factor while the finger is down.</summary>
        [Tooltip("Handle grows by this factor while the finger is down.")]
        [Range(1f, 1.6f)] public float pressedScale = 1.22f;
        /// <summary>Thin white ring around the handle so it reads on any panel colour.</summary>
        [Tooltip("Thin white ring around the handle so it reads on any panel colour.")]
        public bool handleRing = true;
        /// <summary>
        /// Colour of the Outline added around the handle; only used when handleRing is on and
        /// keepLook is off.
        /// </summary>
        public Color ringColor = new Color(1f, 1f, 1f, .95f);
        /// <summary>Don't rebuild the look (track, handle) — just add the touch pad + the grab feedback. Use for
        /// sliders whose bars are themselves the handles, e.g. the vector magnitude/angle dials, where the
        /// tap-to-move / pressed-scale behaviour is all that is wanted.</summary>
        [Tooltip("Keep the slider's own track and handle look; only add the touch area and the grab feedback.")]
        public bool keepLook;
        /// <summary>Handle diameter used with <see cref="keepLook"/>: small like the original dots, and kept
        /// <b>inside</b> the track ends (so it is the dot a newcomer expects, and more of it stays grabbable).</summary>
        [Tooltip("Handle diameter used with Keep Look: small like the original dots, and kept inside the track ends.")]
        public float keepLookHandleSize = 22f;

        /// <summary>A read-only slider (e.g. a computed value) keeps its colour instead of turning grey.</summary>
        [Tooltip("A read-only slider (e.g. a computed value) keeps its colour instead of turning grey.")]
        public bool keepColourWhenReadOnly = true;

        /// <summary>
        /// Current animated handle scale; LateUpdate eases it between 1 and pressedScale, OnDisable
        /// snaps it back to 1.
        /// </summary>
        float _scale = 1f;

        /// <summary>True while <b>any</b> MotionSliderTouch in the scene is held by a finger — the stage uses
        /// this to tell a sliding finger from a camera drag.</summary>
        static int s_Held;
        /// <summary>
        /// A shared counter rather than a bool, so two sliders held at once (multi-touch) keep this
        /// true until both are released.
        /// </summary>
        public static bool AnyDragging => s_Held > 0;

        Slider _slider;
        RectTransform _handle;
        RectTransform _pad;
        /// <summary>
        /// _held keeps Hold/Release paired per instance so s_Held is counted once; _applied gates
        /// the scale animation until Apply has set up the handle.
        /// </summary>
        bool _held, _applied;

        void Awake() => _slider = GetComponent<Slider>();

        /// <summary>
        /// Layout runs on every enable, so geometry changed in the scene while disabled is
        /// overwritten.
        /// </summary>
        void OnEnable() => Apply();

        void OnDisable()
        {
            // Release before disabling, otherwise a slider switched off mid-drag would leave
            // s_Held above zero and AnyDragging stuck true.
            Release();
            _scale = 1f;
            if (_handle) _handle.localScale = Vector3.one;
        }

        /// <summary>(Re)builds the track and handle geometry from <see cref="handleSize"/> /
        /// <see cref="trackThickness"/> / <see cref="touchPadExtra"/>. Called automatically on enable; call
        /// manually if these values change at runtime.</summary>
        public void Apply()
        {
            if (!_slider) _slider = GetComponent<Slider>();
            if (!_slider) return;
            var own = (RectTransform)transform;
            bool horiz = _slider.direction == Slider.Direction.LeftToRight || _slider.direction == Slider.Direction.RightToLeft;
            // Cross-axis size of the slider row: height for a horizontal slider, width for a
            // vertical one.
            float span = horiz ? own.rect.height : own.rect.width;
            // A rect not yet laid out can report zero; 20 is used so the handle and pad sizes stay
            // positive.
            if (span <= 0f) span = 20f;

            _handle = _slider.handleRect;
            if (keepLook)
            {
                // Keep the slider's own track AND knob (e.g. the dot on a vector magnitude bar) — only add
                // the padded touch target and the press feedback.
                if (_handle)
                {
                    float hs = keepLookHandleSize;
                    var hp = _handle.parent as RectTransform;
                    if (hp && hp != own)
                    {
                        hp.anchorMin = Vector2.zero; hp.anchorMax = Vector2.one;
                        // Inset the handle area by half the handle at each end so the knob centre
                        // stops at hs/2 and the whole dot stays inside the track; 22 gives 11
                        // units each side.
                        hp.offsetMin = horiz ? new Vector2(hs * .5f, 0f) : new Vector2(0f, hs * .5f);
                        hp.offsetMax = horiz ? new Vector2(-hs * .5f, 0f) : new Vector2(0f, -hs * .5f);
                    }
                    _handle.pivot = new Vector2(.5f, .5f);
                    // The handle is stretched across the handle area, so its cross-axis sizeDelta
                    // is relative: hs - span makes the final size hs. With span 30 and hs 22,
                    // sizeDelta is (22, -8), a 22x22 knob.
                    _handle.sizeDelta = horiz ? new Vector2(hs, hs - span) : new Vector2(hs - span, hs);
                    _handle.anchoredPosition = Vector2.zero;
                    var hImg = _handle.GetComponent<Image>();
                    if (hImg) { hImg.preserveAspect = true; hImg.raycastTarget = true; }
                    var hOutline = _handle.GetComponent<Outline>();
                    if (hOutline) hOutline.enabled = false;
                }
                // A read-only slider (a computed readout) keeps its normal colour instead of the disabled tint.
                if (keepColourWhenReadOnly)
                {
                    var displayColors = _slider.colors;
                    // Copying normal into disabled keeps a non-interactable slider at its normal
                    // tint; set on a copy because Slider.colors is a struct.
                    displayColors.disabledColor = displayColors.normalColor;
                    _slider.colors = displayColors;
                }
            }
            else
            {
                // Background: keep whatever art/colours the slider had, recentred to a pad thickness (and pull the
                // row in horizontally so the handle never pokes out past it).
                var bg = own.Find("Background") as RectTransform;
                // NaN means leave the travel-axis offsets as authored; only the thickness is
                // pinned.
                if (bg) CenterBar(bg, horiz, trackThickness, float.NaN);
                // Fill: the coloured running bit. Pull it in too, and let the padded ends show the dark track.
                if (_slider.fillRect)
                {
                    var fa = _slider.fillRect.parent as RectTransform;
                    // `is object` is a plain reference test that skips Unity's overloaded null
                    // check; the fill area is inset by handleSize/2 so it lines up with the
                    // shortened handle area.
                    if (fa is object && fa != own && fa != bg) CenterBar(fa, horiz, trackThickness, handleSize * .5f);
                }

                _handle = _slider.handleRect;
                if (_handle)
                {
                    // The handle should never sit past the ends (a finger then can't drag it off the track and it
                    // can be clamped cleanly): shorten the handle area by `handleSize` along the travel axis.
                    var ha = _handle.parent as RectTransform;
                    if (ha && ha != own)
                    {
                        if (horiz)
                        {
                            ha.anchorMin = new Vector2(0f, 0f); ha.anchorMax = new Vector2(1f, 1f);
                            ha.offsetMin = new Vector2(handleSize * .5f, 0f);
                            ha.offsetMax = new Vector2(-handleSize * .5f, 0f);
                        }
                        else
                        {
                            ha.anchorMin = new Vector2(0f, 0f); ha.anchorMax = new Vector2(1f, 1f);
                            ha.offsetMin = new Vector2(0f, handleSize * .5f);
                            ha.offsetMax = new Vector2(0f, -handleSize * .5f);
                        }
                    }
                    var hs = handleSize;
                    float tk = span;
                    _handle.pivot = new Vector2(.5f, .5f);
                    // Same relative sizing as the keepLook branch: with span 30 and handleSize 34,
                    // sizeDelta is (34, 4), giving a 34x34 knob.
                    _handle.sizeDelta = horiz ? new Vector2(hs, hs - tk) : new Vector2(hs - tk, hs);
                    _handle.anchoredPosition = Vector2.zero;
                    var img = _handle.GetComponent<Image>();
                    if (img)
                    {
                        img.preserveAspect = true;
                        img.raycastTarget = true;
                        if (handleRing)
                        {
                            var ring = _handle.GetComponent<Outline>();
                            if (!ring) ring = _handle.gameObject.AddComponent<Outline>();
                            ring.effectColor = ringColor;
                            // Shadow-style offset of 2 units; useGraphicAlpha makes the ring fade
                            // with the handle image.
                            ring.effectDistance = new Vector2(2, -2);
                            ring.useGraphicAlpha = true;
                        }
                    }
                }
            }

            // Touch pad: an empty, invisible graphic behind the slider row, sized a generous 'handleSize/2'
            // beyond the track ends and padded out across the track — anywhere on it (including the handle)
            // grabs the slider. Child index 0 so the handle still draws and catches the drag first.
            if (!_pad)
            {
                // Reuse a pad from an earlier run or one saved in the scene, so repeated Apply
                // calls never stack duplicate pads.
                var existing = own.Find("Touch Pad") as RectTransform;
                if (!existing)
                {
                    var go = new GameObject("Touch Pad", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image)) { layer = gameObject.layer };
                    existing = (RectTransform)go.transform;
                    existing.SetParent(own, false);
                    var img = go.GetComponent<Image>();
                    // Fully transparent yet still a raycast target, so it catches taps without
                    // drawing anything.
                    img.color = new Color(0, 0, 0, 0);
                    img.raycastTarget = true;
                }
                // First sibling draws underneath and is hit last, so the handle and fill still
                // receive the pointer before the pad.
                existing.SetAsFirstSibling();
                _pad = existing;
            }
            _pad.anchorMin = Vector2.zero; _pad.anchorMax = Vector2.one;
            _pad.pivot = new Vector2(.5f, .5f);
            // keepLook sliders get a fixed 12-unit overhang at the ends; otherwise the pad reaches
            // half a handle past each end, 17 units with the default 34.
            float endPad = keepLook ? 12f : Mathf.Max(0f, handleSize * .5f);   // tap slightly past the ends
            // Cross-axis padding: touchPadExtra plus however far the handle overhangs the row.
            // With span 10 and handleSize 34, t = 24 + 12 = 36 units on each side.
            float t = Mathf.Max(0f, touchPadExtra + Mathf.Max(0f, (handleSize - span) * .5f));
            if (horiz)
            {
                _pad.offsetMin = new Vector2(-endPad, -t);
                _pad.offsetMax = new Vector2(endPad, t);
            }
            else
            {
                _pad.offsetMin = new Vector2(-t, -endPad);
                _pad.offsetMax = new Vector2(t, endPad);
            }

            // Keep keyboard/other navigation OUT of the way of finger drags (Unity sometimes steals them).
            var nav = _slider.navigation;
            // Navigation is switched off on every Apply, so arrow keys and gamepad no longer move
            // this slider.
            nav.mode = Navigation.Mode.None;
            _slider.navigation = nav;
            _applied = true;
        }

        /// <summary>Pin a bar to a fixed visual thickness (cross-axis size) with its travel-axis pair of edges untouched
        /// (the caller may then re-set an inset) — so the padded track is the *same* thickness on every control no matter
        /// what offsets/anchors that control authored in the scene.</summary>
        static void CenterBar(RectTransform r, bool horizontal, float thickness, float inset)
        {
            var o = r.offsetMin; var m = r.offsetMax;
            // The inset is applied to the travel axis before thickness is set, so one call handles
            // both axes.
            if (!float.IsNaN(inset))
            {
                if (horizontal) { o.x = inset; m.x = -inset; }
                else { o.y = inset; m.y = -inset; }
            }
            if (horizontal)
            {
                // Collapsing the cross-axis anchors to 0.5 turns the offsets into an absolute
                // thickness centred on the row, whatever the authored anchors were.
                r.anchorMin = new Vector2(r.anchorMin.x, .5f); r.anchorMax = new Vector2(r.anchorMax.x, .5f);
                r.offsetMin = new Vector2(o.x, -thickness * .5f);
                r.offsetMax = new Vector2(m.x, thickness * .5f);
            }
            else
            {
                r.anchorMin = new Vector2(.5f, r.anchorMin.y); r.anchorMax = new Vector2(.5f, r.anchorMax.y);
                r.offsetMin = new Vector2(-thickness * .5f, o.y);
                r.offsetMax = new Vector2(thickness * .5f, m.y);
            }
        }

        #region Events

        public void OnPointerDown(PointerEventData e)
        {
            // A non-interactable slider never counts as held, so read-only readouts never block
            // camera drags.
            if (!_slider || !_slider.IsInteractable()) return;
            Hold();
            // The Slider's own PointerDown moves the handle to the tapped spot on the track.
        }

        public void OnPointerUp(PointerEventData e) => Release();
        /// <summary>
        /// A drag can begin without a matching pointer-down reaching this component; Hold ignores
        /// the repeat when one already arrived.
        /// </summary>
        public void OnBeginDrag(PointerEventData e) { if (_slider && _slider.IsInteractable()) Hold(); }
        public void OnEndDrag(PointerEventData e) => Release();

        void Hold() { if (_held) return; _held = true; s_Held++; }
        /// <summary>
        /// Clamped at zero so an unmatched Release can never drive the shared counter negative.
        /// </summary>
        void Release() { if (!_held) return; _held = false; s_Held = Mathf.Max(0, s_Held - 1); }

        void LateUpdate()
        {
            if (!_applied || !_handle) return;
            float target = _held ? pressedScale : 1f;
            // Returns early once settled, so the handle transform is not written every frame.
            if (Mathf.Approximately(_scale, target)) return;
            // Unscaled time keeps the feedback working while the game is paused; 4 per second
            // means the default 1.22 swell takes about 0.055 s.
            _scale = Mathf.MoveTowards(_scale, target, Time.unscaledDeltaTime * 4f);
            _handle.localScale = new Vector3(_scale, _scale, 1f);
        }

        #endregion
    }
}
