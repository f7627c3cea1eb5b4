using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Guides
{
    /// <summary>
    /// The spotlight overlay. Four dimmer bars darken everything except one control,
    /// which is framed by a pulsing ring and a bouncing pointer.
    ///
    /// The spotlight parts do not block touches, so every touch falls through to the
    /// real screen. The learner uses the control.
    /// </summary>
    [DisallowMultipleComponent]
    public class GuideTourOverlay : MonoBehaviour, IBackContext
    {
        [Header("Spotlight (none of these block touches)")]
        [SerializeField] RectTransform dimTop;
        [SerializeField] RectTransform dimBottom;
        [SerializeField] RectTransform dimLeft;
        [SerializeField] RectTransform dimRight;
        [SerializeField] RectTransform ring;
        [SerializeField] Image ringImage;
        [SerializeField] RectTransform hand;
        [SerializeField] Image handIcon;
        [SerializeField] Sprite mouseSprite;
        [SerializeField] Sprite touchSprite;

        [Header("Bubble")]
        [SerializeField] RectTransform bubble;
        [SerializeField] TMP_Text bodyLabel;
        [SerializeField] Button backButton;
        [SerializeField] TMP_Text backLabel;
        [SerializeField] Button nextButton;
        [SerializeField] TMP_Text nextLabel;
        [SerializeField] Button closeButton;
        [SerializeField] Image[] dots;

        [SerializeField] CanvasGroup group;

        [Tooltip("Space between the control and the edge of the ring, in canvas units.")]
        [SerializeField, Min(0)] float padding = 18f;
        [SerializeField] Color ringColor = new Color(0.467f, 0.996f, 1f, 0.95f);
        [SerializeField] Color doneColor = new Color(0.45f, 1f, 0.55f, 1f);
        [SerializeField] Color dotOn = Color.white;
        [SerializeField] Color dotOff = new Color(1f, 1f, 1f, 0.3f);

        const float DoneHold = 0.5f;

        /// <summary>Clear of the ring on every side, so the bubble never reads as part of it.</summary>
        const float BubbleMargin = 24f;

        /// <summary>How far the bubble slides outward to reach clear space, if it has to.</summary>
        const float BubbleReachStep = 48f;
        const int BubbleReachSteps = 6;

        readonly List<GuideDeckSO.Step> _steps = new List<GuideDeckSO.Step>();
        readonly List<Action> _unhooks = new List<Action>();
        readonly Vector3[] _corners = new Vector3[4];

        /// <summary>The other controls' rects in overlay space, for collision. Reused each pass.</summary>
        readonly List<Rect> _obstacles = new List<Rect>();

        RectTransform _overlay;
        float _reach;

        Scene _scene;
        Transform _skipRoot;
        Action<bool> _onEnded;

        RectTransform _target;
        int _index;
        bool _running;

        /// <summary>Showing a one-line note, not walking a tour. Only moves the bubble.</summary>
        bool _note;

        /// <summary>True while <see cref="DoneHold"/> is running, so a second touch does nothing.</summary>
        bool _completing;

        /// <summary>Whether we have swapped to spotlight mode. Re-applying every frame would fight DOTween.</summary>
        bool _spotlight;

        /// <summary>Earliest time a lost target may be looked up again.</summary>
        float _refindAt;

        Tween _ringTween;
        Tween _handTween;
        Tween _fadeTween;
        Tween _doneTween;
        Tween _noteTween;

        // Which side the bubble sits on. Picked once per step, because the control does not move.
        int _side = -1;

        static readonly Vector2[] BubbleSides =
        {
            new Vector2(0f, -1f), new Vector2(0f, 1f), new Vector2(1f, 0f), new Vector2(-1f, 0f),
            new Vector2(1f, 1f), new Vector2(-1f, 1f), new Vector2(1f, -1f), new Vector2(-1f, -1f),
        };

        public bool IsRunning => _running;

        public int BackPriority => 300;

        public bool TryBack()
        {
            if (!_running)
            {
                return false;
            }

            // Back closes a running tour.
            Close();
            return true;
        }

        void Awake()
        {
            _overlay = (RectTransform)transform;
        }

        void OnEnable()
        {
            BackMediator.Register(this);
            Loc.OnTextChanged += RenderText;

            backButton.onClick.AddListener(Retreat);
            nextButton.onClick.AddListener(Advance);
            closeButton.onClick.AddListener(Close);

            handIcon.sprite = Application.isMobilePlatform ? touchSprite : mouseSprite;
        }

        void OnDisable()
        {
            BackMediator.Unregister(this);
            Loc.OnTextChanged -= RenderText;

            backButton.onClick.RemoveListener(Retreat);
            nextButton.onClick.RemoveListener(Advance);
            closeButton.onClick.RemoveListener(Close);

            Unhook();
            KillTweens();
        }

        /// <summary>Starts a tour. Returns false if the deck came to nothing.</summary>
        public bool Begin(GuideDeckSO deck, Scene scene, Transform skipRoot, Action<bool> onEnded)
        {
            // Begin refuses while a tour runs, so a second caller cannot overwrite the steps,
            // scene or callback of the first.
            if (_running || deck == null)
            {
                return false;
            }

            _steps.Clear();

            var withAction = 0;
            foreach (var step in deck.Steps)
            {
                // A stale target name means a screen forgot to mark its control, and
                // skipping the step is better than spotlighting empty space.
                var wantsControl = !string.IsNullOrEmpty(step.targetName);
                // Looked up once here only to filter the deck. The real target is found again in
                // Resolve when the step is entered, because the screen may have changed by then.
                var found = wantsControl && GuideTargets.TryFind(scene, step.targetName, skipRoot, out _);
                // A step with no target name is kept only if it asks for no tap. A tap step with
                // no target could never be completed, so it is dropped.
                if (!wantsControl && step.action != GuideStepAction.Interact)
                {
                    _steps.Add(step);
                }
                else if (found)
                {
                    _steps.Add(step);
                    if (step.action == GuideStepAction.Interact)
                    {
                        withAction++;
                    }
                }
            }

            // A tour with nothing in it is worse than no tour: it leaves the player
            // holding a dimmed screen with a Close button and nothing to use.
            if (withAction == 0)
            {
                return false;
            }

            _scene = scene;
            _skipRoot = skipRoot;
            _onEnded = onEnded;
            _index = 0;
            _running = true;
            _note = false;
            // A note may still be pending. Killing its delayed call stops it from fading out the
            // tour that is just starting.
            _noteTween?.Kill();

            // The object has to be active before the fade, because a tween on an inactive group
            // would leave the overlay hidden.
            gameObject.SetActive(true);
            group.alpha = 0f;
            FadeTo(1f);

            EnterStep();
            return true;
        }

        /// <summary>
        /// Shows a single explanatory line on its own, with no spotlight and no buttons,
        /// and fades it out after <paramref name="seconds"/>.
        /// </summary>
        public void ShowNote(string key, float seconds = 4f)
        {
            // A note never interrupts a tour. The call is dropped rather than queued.
            if (_running)
            {
                return;
            }

            // This is set before FadeTo, so a fade-out still completing from an earlier tour sees
            // the flag and does not deactivate the object under the note.
            _note = true;
            gameObject.SetActive(true);
            group.alpha = 0f;
            FadeTo(1f);

            SetSpotlight(false);
            bodyLabel.text = Loc.Resolve(key, key);

            backButton.gameObject.SetActive(false);
            nextButton.gameObject.SetActive(false);
            closeButton.gameObject.SetActive(false);
            foreach (var dot in dots)
            {
                if (dot != null)
                {
                    dot.gameObject.SetActive(false);
                }
            }

            PlaceBubbleAtRest();

            _noteTween?.Kill();
            _noteTween = DOVirtual.DelayedCall(seconds, delegate
            {
                // The flag is cleared before FadeOut, so its completion may deactivate the object.
                // Clearing it afterwards would leave the overlay active but invisible.
                _note = false;
                FadeOut();
            }).SetUpdate(true);
        }

        public void Close()
        {
            End(false);
        }

        void End(bool completed)
        {
            if (!_running)
            {
                return;
            }

            // This is cleared before the callback runs. A callback that starts a new tour at once
            // therefore passes the check in Begin.
            _running = false;
            Unhook();
            KillTweens();

            // The callback is taken and cleared first, so it fires at most once even if the
            // callback itself ends or restarts the tour.
            var callback = _onEnded;
            _onEnded = null;

            FadeOut();
            callback?.Invoke(completed);
        }

        void Advance()
        {
            if (!_running)
            {
                return;
            }

            // Advancing from the last step ends the tour as completed. This covers both the Next
            // button and a completed tap.
            if (_index >= _steps.Count - 1)
            {
                End(true);
                return;
            }

            _index++;
            EnterStep();
        }

        void Retreat()
        {
            if (!_running || _index == 0)
            {
                return;
            }

            _index--;
            EnterStep();
        }

        void EnterStep()
        {
            Unhook();
            // A pending done-delay from the previous step would otherwise advance a second time.
            _doneTween?.Kill();
            _completing = false;
            // This resets the done colour left over from a completed step.
            ringImage.color = ringColor;

            backButton.gameObject.SetActive(true);
            nextButton.gameObject.SetActive(true);
            closeButton.gameObject.SetActive(true);
            GuidePresenter.SetBackEnabled(backButton, backLabel, _index > 0);

            Resolve(_steps[_index]);
            RenderText();
            RefreshDots();
            Refresh();
        }

        void Resolve(GuideDeckSO.Step step)
        {
            _target = null;
            // The side is reset to -1, which makes Refresh choose a side again on the first frame
            // that has a hole.
            _side = -1; // the rect changes per step, so the bubble is free to move

            // If the step has no target, or its target is not found, the step shows without a
            // spotlight and without hooks. Only Next can move it on.
            if (!GuideTargets.TryFind(_scene, step.targetName, _skipRoot, out _target))
            {
                return;
            }

            if (step.action == GuideStepAction.Interact)
            {
                Hook(_target);
            }
        }

        void LateUpdate()
        {
            if (!_running)
            {
                return;
            }

            // A screen can rebuild its hierarchy under a step, destroying or hiding
            // the cached target. Look it up again, but not every frame.
            var step = _steps[_index];
            if (!string.IsNullOrEmpty(step.targetName)
                && (_target == null || !_target.gameObject.activeInHierarchy)
                && Time.unscaledTime >= _refindAt)
            {
                // The next allowed lookup is scheduled before Resolve. A failed lookup is then
                // retried only every RefindInterval (0.4 s), not every frame.
                _refindAt = Time.unscaledTime + RefindInterval;

                // The hooks on the old, possibly destroyed, control are dropped so they cannot
                // fire for a step that has moved on.
                Unhook();
                Resolve(step);
            }

            Refresh();
        }

        /// <summary>Minimum time between lookups of a lost target.</summary>
        const float RefindInterval = 0.4f;

        void Refresh()
        {
            // A hidden control cannot be used, so drop back to the whole-screen
            // view until one comes back.
            if (_target != null && !_completing && !_target.gameObject.activeInHierarchy)
            {
                _target = null;
            }

            if (_target != null && TryGetHole(out var hole))
            {
                SetSpotlight(true);

                var area = _overlay.rect;

                // Four bars, so the hole is never covered and stays tappable.
                SetBar(dimTop, area.xMin, hole.yMax, area.xMax, area.yMax, area);
                SetBar(dimBottom, area.xMin, area.yMin, area.xMax, hole.yMin, area);
                SetBar(dimLeft, area.xMin, hole.yMin, hole.xMin, hole.yMax, area);
                SetBar(dimRight, hole.xMax, hole.yMin, area.xMax, hole.yMax, area);

                ring.anchoredPosition = hole.center;
                ring.sizeDelta = hole.size;

                // The pointer sits down and to the right of the centre, towards a corner.
                hand.anchoredPosition = hole.center + new Vector2(
                    Mathf.Min(hole.width * 0.3f, 90f),
                    -Mathf.Min(hole.height * 0.3f, 60f));

                if (_side < 0)
                {
                    ChooseBubbleSide(hole);
                }

                // _reach comes from the same ChooseBubbleSide call as _side, so both always
                // describe the same pick.
                bubble.anchoredPosition = BubbleRect(_side, hole, _reach).center;
            }
            else
            {
                SetSpotlight(false);
                PlaceBubbleAtRest();
            }
        }

        /// <summary>
        /// The control's rect in overlay space, padded outward and clamped to the overlay.
        /// </summary>
        bool TryGetHole(out Rect hole)
        {
            hole = default;

            if (!TryGetRect(_target, out var rect))
            {
                return false;
            }

            var area = _overlay.rect;
            // The padding grows the rect on each side, and the result is clamped to the overlay,
            // so a control near the edge gets a hole cut flush with the screen.
            hole = Rect.MinMaxRect(
                Mathf.Max(area.xMin, rect.xMin - padding),
                Mathf.Max(area.yMin, rect.yMin - padding),
                Mathf.Min(area.xMax, rect.xMax + padding),
                Mathf.Min(area.yMax, rect.yMax + padding));

            // A hole of 1 unit or less, such as a collapsed or fully off-screen control, counts as
            // no target.
            return hole.width > 1f && hole.height > 1f;
        }

        /// <summary>
        /// The control's corners in overlay space. Only the corners are projected,
        /// and the result is their bounding rect.
        /// </summary>
        bool TryGetRect(RectTransform control, out Rect rect)
        {
            rect = default;

            var canvas = control.GetComponentInParent<Canvas>();
            var root = canvas != null ? canvas.rootCanvas : null;

            Camera camera = null;
            // A Screen Space Overlay canvas projects with a null camera. Other modes need a
            // camera, falling back to Camera.main.
            if (root != null && root.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                camera = root.worldCamera != null ? root.worldCamera : Camera.main;
            }

            control.GetWorldCorners(_corners);

            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);

            foreach (var corner in _corners)
            {
                var screen = RectTransformUtility.WorldToScreenPoint(camera, corner);
                // The null camera assumes the overlay itself sits on a Screen Space Overlay
                // canvas.
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_overlay, screen, null,
                        out var local))
                {
                    // If any one corner fails to map, the whole rect is rejected instead of being
                    // built from only some corners.
                    return false;
                }

                min = Vector2.Min(min, local);
                max = Vector2.Max(max, local);
            }

            rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            return true;
        }

        static void SetBar(RectTransform bar, float xMin, float yMin, float xMax, float yMax, Rect area)
        {
            var width = xMax - xMin;
            var height = yMax - yMin;
            // Bars thinner than 0.5 units are deactivated rather than drawn as slivers. This
            // happens when the hole touches an edge.
            var visible = width > 0.5f && height > 0.5f;

            if (bar.gameObject.activeSelf != visible)
            {
                bar.gameObject.SetActive(visible);
            }

            if (!visible)
            {
                return;
            }

            // The position is taken relative to the area's minimum corner, so each bar is expected
            // to be anchored and pivoted at bottom left.
            bar.anchoredPosition = new Vector2(xMin - area.xMin, yMin - area.yMin);
            bar.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Picks the nearest of eight sides that keeps the bubble clear of the ring
        /// and of the other active controls in the scene.
        /// </summary>
        void ChooseBubbleSide(Rect hole)
        {
            _obstacles.Clear();

            // Every control is projected into the same overlay space as the hole.
            foreach (var root in _scene.GetRootGameObjects())
            {
                foreach (var selectable in root.GetComponentsInChildren<Selectable>(false))
                {
                    // The overlay's own buttons and the target's parts are not obstacles.
                    // Otherwise the bubble would count as colliding with itself and with the
                    // spotlighted control.
                    if (selectable.transform.IsChildOf(transform) || selectable.transform.IsChildOf(_target))
                    {
                        continue;
                    }

                    if (selectable.transform is RectTransform rect && TryGetRect(rect, out var corners))
                    {
                        _obstacles.Add(corners);
                    }
                }
            }

            var bestSide = 0;
            var bestReach = 0f;
            var bestScore = float.MaxValue;

            // Near first, so the bubble sits where it belongs whenever there is room.
            for (var reach = 0; reach <= BubbleReachSteps && bestScore > 1f; reach++)
            {
                var reachPx = reach * BubbleReachStep;

                for (var i = 0; i < BubbleSides.Length; i++)
                {
                    var rect = BubbleRect(i, hole, reachPx);
                    // Covering the ring costs four times as much as covering another control.
                    var score = Overlap(rect, hole) * 4f;
                    foreach (var other in _obstacles)
                    {
                        score += Overlap(rect, other);
                    }

                    // A later side must win by more than 1. Ties keep the earlier entry in
                    // BubbleSides, so below is tried first, then above, right and left, then the
                    // diagonals.
                    if (score < bestScore - 1f)
                    {
                        bestSide = i;
                        bestReach = reachPx;
                        bestScore = score;
                    }
                }
            }

            _side = bestSide;
            _reach = bestReach;
        }

        /// <summary>
        /// The bubble on one side of the hole, pushed out by <paramref name="reach"/>
        /// and clamped inside the screen.
        /// </summary>
        Rect BubbleRect(int side, Rect hole, float reach)
        {
            var screen = _overlay.rect;
            var size = bubble.rect.size;
            var axis = BubbleSides[side];

            var center = hole.center + new Vector2(
                axis.x * (hole.width * 0.5f + BubbleMargin + size.x * 0.5f + reach),
                axis.y * (hole.height * 0.5f + BubbleMargin + size.y * 0.5f + reach));

            // Clamping can pull the bubble back over the hole on a small screen. The score in
            // ChooseBubbleSide is computed after the clamp, so it accounts for this.
            center.x = Mathf.Clamp(center.x,
                screen.xMin + size.x * 0.5f + BubbleMargin,
                screen.xMax - size.x * 0.5f - BubbleMargin);
            center.y = Mathf.Clamp(center.y,
                screen.yMin + size.y * 0.5f + BubbleMargin,
                screen.yMax - size.y * 0.5f - BubbleMargin);

            return new Rect(center - size * 0.5f, size);
        }

        static float Overlap(Rect a, Rect b)
        {
            var x = Mathf.Min(a.xMax, b.xMax) - Mathf.Max(a.xMin, b.xMin);
            var y = Mathf.Min(a.yMax, b.yMax) - Mathf.Max(a.yMin, b.yMin);
            return x <= 0f || y <= 0f ? 0f : x * y;
        }

        void PlaceBubbleAtRest()
        {
            var area = _overlay.rect;
            bubble.anchoredPosition = new Vector2(0f,
                area.yMin + bubble.rect.height * 0.5f + 140f);
        }

        void SetSpotlight(bool on)
        {
            // The active state of the ring is checked as well as the flag, because KillTweens
            // clears _spotlight without hiding the parts.
            if (_spotlight == on && ring.gameObject.activeSelf == on)
            {
                return;
            }

            _spotlight = on;

            var parts = new[] { dimTop, dimBottom, dimLeft, dimRight, ring, hand };
            foreach (var part in parts)
            {
                part.gameObject.SetActive(on);
            }

            _ringTween?.Kill();
            _handTween?.Kill();

            if (!on)
            {
                return;
            }

            // The scales are reset before the new loops, so a killed mid-pulse tween does not
            // leave a shrunken ring or pointer.
            ring.localScale = Vector3.one;
            _ringTween = ring.DOScale(1.05f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true);

            var icon = handIcon.rectTransform;
            icon.localScale = Vector3.one;
            _handTween = DOTween.Sequence()
                .Append(icon.DOScale(0.85f, 0.22f))
                .Append(icon.DOScale(1f, 0.22f))
                .AppendInterval(1f)
                .SetLoops(-1)
                .SetUpdate(true);
        }

        void RenderText()
        {
            if (!_running)
            {
                return;
            }

            var last = _index == _steps.Count - 1;
            bodyLabel.text = Loc.Resolve(_steps[_index].textKey, _steps[_index].textKey);
            nextLabel.text = Loc.Resolve(last ? "guide.done" : "guide.next", "");
            backLabel.text = Loc.Resolve("guide.back", "");
        }

        void RefreshDots()
        {
            for (var i = 0; i < dots.Length; i++)
            {
                if (dots[i] == null)
                {
                    continue;
                }

                // Dots beyond the step count are hidden. Steps beyond the number of dots get no
                // dot.
                dots[i].gameObject.SetActive(i < _steps.Count);
                dots[i].color = i == _index ? dotOn : dotOff;
            }
        }

        /// <summary>
        /// The player did the thing. The ring turns to the done colour briefly,
        /// then the tour moves on.
        /// </summary>
        void OnTargetUsed()
        {
            // _completing blocks a second use during the done hold, so a double tap advances only
            // one step.
            if (!_running || _completing)
            {
                return;
            }

            _completing = true;
            ringImage.color = doneColor;

            _doneTween?.Kill();
            // Advance is re-checked against _running when it fires, so closing during the hold
            // does nothing.
            _doneTween = DOVirtual.DelayedCall(DoneHold, Advance).SetUpdate(true);
        }

        /// <summary>
        /// Listens to every button, slider, toggle and input field under the targeted
        /// control. Slider and toggle changes only count when the player made them.
        /// </summary>
        void Hook(RectTransform target)
        {
            foreach (var button in target.GetComponentsInChildren<Button>(true))
            {
                // The delegate is stored so the same instance can be removed. A fresh method-group
                // conversion would not match at removal.
                UnityEngine.Events.UnityAction used = OnTargetUsed;
                button.onClick.AddListener(used);
                _unhooks.Add(() => button.onClick.RemoveListener(used));
            }

            foreach (var slider in target.GetComponentsInChildren<Slider>(true))
            {
                // Slider and toggle values also change from code, such as a screen syncing its
                // state. Those changes must not count as the player's move.
                UnityEngine.Events.UnityAction<float> used = delegate
                {
                    if (IsPersonOn(slider))
                    {
                        OnTargetUsed();
                    }
                };
                slider.onValueChanged.AddListener(used);
                _unhooks.Add(() => slider.onValueChanged.RemoveListener(used));
            }

            foreach (var toggle in target.GetComponentsInChildren<Toggle>(true))
            {
                UnityEngine.Events.UnityAction<bool> used = delegate
                {
                    if (IsPersonOn(toggle))
                    {
                        OnTargetUsed();
                    }
                };
                toggle.onValueChanged.AddListener(used);
                _unhooks.Add(() => toggle.onValueChanged.RemoveListener(used));
            }

            foreach (var field in target.GetComponentsInChildren<TMP_InputField>(true))
            {
                // An input field counts when editing ends, whatever the text. Empty text counts
                // too.
                UnityEngine.Events.UnityAction<string> used = delegate { OnTargetUsed(); };
                field.onEndEdit.AddListener(used);
                _unhooks.Add(() => field.onEndEdit.RemoveListener(used));
            }
        }

        void Unhook()
        {
            foreach (var unhook in _unhooks)
            {
                unhook();
            }

            _unhooks.Clear();
        }

        /// <summary>
        /// True when the change came from the player: the control (or a child of it)
        /// is selected in the EventSystem, or a pointer is pressed.
        /// </summary>
        static bool IsPersonOn(Component control)
        {
            if (EventSystem.current != null)
            {
                var selected = EventSystem.current.currentSelectedGameObject;
                if (selected != null && selected.transform.IsChildOf(control.transform))
                {
                    return true;
                }
            }

            var pointer = Pointer.current;
            // Any pressed pointer counts, even one outside the control. This is a loose test.
            return pointer != null && pointer.press.isPressed;
        }

        void FadeTo(float alpha)
        {
            _fadeTween?.Kill();
            _fadeTween = group.DOFade(alpha, 0.2f).SetUpdate(true);
        }

        void FadeOut()
        {
            _fadeTween?.Kill();
            _fadeTween = group.DOFade(0f, 0.2f).SetUpdate(true).OnComplete(delegate
            {
                // The object is deactivated only if nothing has started in the meantime. A Begin
                // or ShowNote during the 0.2 s fade keeps it alive.
                if (!_running && !_note)
                {
                    gameObject.SetActive(false);
                }
            });
        }

        void KillTweens()
        {
            _ringTween?.Kill();
            _handTween?.Kill();
            _doneTween?.Kill();
            _fadeTween?.Kill();
            _noteTween?.Kill();
            // With the flag cleared, the next SetSpotlight(true) rebuilds the pulse tweens that
            // were just killed.
            _spotlight = false;
        }
    }
}
