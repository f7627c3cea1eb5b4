/*
 * Drives an intro card that grows out of a floating toggle button and shrinks back into it. Show
 * fills in the text, rebinds the start button and plays an expand. Pressing start plays a collapse
 * and then runs the caller's callback, while tapping the floating button toggles the card. Expands
 * asked for while the component is inactive wait for OnEnable, and a collapse cut short by
 * disabling resumes there. Only one animation coroutine runs at a time, held in _animRoutine.
 */
using System.Collections;
using Utilities.TextRenderSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalnoTo
{
    public class TopicIntroOverlay : MonoBehaviour
    {
        [Header("ব্যাকড্রপ + কার্ড")]
        [Tooltip("পুরো স্ক্রিন ডিম করা GameObject (ঐচ্ছিক) — প্যানেলের সাথেই দেখানো/লুকানো হয়")]
        [SerializeField] private GameObject backdrop;
        [Tooltip("আসল কার্ড — RectTransform, কারণ এটাই স্কেল/পজিশন অ্যানিমেট হয়")]
        [SerializeField] private RectTransform panelRoot;
        [Tooltip("ঐচ্ছিক — থাকলে অ্যানিমেশনের সাথে সাথে fade ও হবে")]
        [SerializeField] private CanvasGroup panelCanvasGroup;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text bodyText;
        [SerializeField] private Button startButton;
        [SerializeField] private TMP_Text startButtonLabelText;
        [SerializeField, TextArea] private string startButtonLabel = "শুরু করি";

        [Header("ফ্লোটিং টগল বাটন (এক্সপ্যান্ড/কোলাপ্স + কোলাপ্সড অবস্থায় ড্র্যাগযোগ্য)")]
        [Tooltip("Panel Root-এর SIBLING হতে হবে, ভেতরে নয় — Awake()-এ এর অবস্থানটাই 'attached' পজিশন হিসেবে সংরক্ষিত হয়")]
        [SerializeField] private RectTransform floatingButton;
        [SerializeField] private FloatingDragToggle floatingButtonDrag;

        [SerializeField] private float collapseExpandSeconds = 0.28f;
        [SerializeField] private AnimationCurve collapseCurve =
            AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Tooltip("ড্র্যাগের গতি — 1 = পিক্সেল-টু-পিক্সেল")]
        [SerializeField] private float dragSensitivity = 1f;
        [Tooltip("বাটনকে প্যারেন্ট Rect-এর বাইরে যেতে না দেওয়া")]
        [SerializeField] private bool clampButtonToParent = true;

        /// <summary>
        /// Callback from the latest Show; it runs after a start-button collapse finishes, or at
        /// once if the card is already collapsed.
        /// </summary>
        private UnityAction _pendingStart;
        private string _lastTitle;
        private string _lastBody;
        private bool _everShown;
        private Coroutine _animRoutine;
        /// <summary>
        /// Starts true, so the card counts as collapsed before it is ever shown; it turns false
        /// only when an expand finishes and true again when a collapse finishes.
        /// </summary>
        private bool _collapsed = true;
        private bool _collapsing;
        private bool _collapseInvokeStart;
        private bool _collapseResume;

        private bool _ready;
        /// <summary>
        /// Set when an expand is requested while coroutines cannot run; _pendingFromPos stays null
        /// when the request came before Awake captured the home position.
        /// </summary>
        private bool _expandPending;
        private Vector2? _pendingFromPos;
        private Vector2 _panelHomeAnchoredPos;
        private Vector3 _panelHomeScale = Vector3.one;
        /// <summary>
        /// Where the button sits while the card is open; the collapse also shrinks toward this
        /// point, and the button returns here after collapsing.
        /// </summary>
        private Vector2 _buttonAttachedPos;

        private void Awake()
        {
            if (panelRoot != null)
            {
                // The card's designed position is captured before anything moves it, and its scale
                // is fixed at one.
                _panelHomeAnchoredPos = panelRoot.anchoredPosition;
                _panelHomeScale = Vector3.one;
                panelRoot.localScale = _panelHomeScale;
            }

            if (floatingButton != null)
            {
                _buttonAttachedPos = floatingButton.anchoredPosition;
                floatingButton.gameObject.SetActive(false);
            }

            if (panelRoot != null)
                panelRoot.gameObject.SetActive(false);

            if (backdrop != null)
                backdrop.SetActive(false);

            if (startButtonLabelText != null)
                startButtonLabelText.text = MultiLangText.Process(startButtonLabel);

            _ready = true;
        }

        private void OnEnable()
        {
            if (floatingButtonDrag != null)
            {
                floatingButtonDrag.OnTap += HandleFloatingTap;
                floatingButtonDrag.OnDragDelta += HandleFloatingDrag;
            }

            // The listener is rebound only after a first Show; removing it first keeps a single
            // HandleStart listener across repeated enables.
            if (startButton != null && _everShown)
            {
                startButton.onClick.RemoveListener(HandleStart);
                startButton.onClick.AddListener(HandleStart);
            }

            // The resume flag is cleared before acting so a later enable does not resume again; a
            // pending expand takes precedence over a resume.
            bool resumeCollapse = _collapseResume;
            _collapseResume = false;

            if (_expandPending)
            {
                _expandPending = false;
                StartExpand(_pendingFromPos ?? _panelHomeAnchoredPos, animate: true);
            }
            else if (resumeCollapse)
            {
                // Collapse reads the card's current position and scale, so a resumed collapse
                // continues from where it stopped and keeps its original start-callback choice.
                Collapse(_collapseInvokeStart);
            }
        }

        private void OnDisable()
        {
            if (floatingButtonDrag != null)
            {
                floatingButtonDrag.OnTap -= HandleFloatingTap;
                floatingButtonDrag.OnDragDelta -= HandleFloatingDrag;
            }

            if (startButton != null)
                startButton.onClick.RemoveListener(HandleStart);

            // A stopped expand never reaches its finish step, so the card can stay half-scaled
            // until the next expand or collapse; a stopped collapse resumes in OnEnable.
            if (_animRoutine != null)
            {
                StopCoroutine(_animRoutine);
                _animRoutine = null;
                _collapseResume = _collapsing;
                _collapsing = false;
            }
        }

        /// <summary>Shows the card with (possibly new) copy. If the card was collapsed, it re-expands.</summary>
        public void Show(string title, string body, UnityAction onStart)
        {
            // Only this object's own active flag is set; if a parent is inactive, StartExpand
            // defers the expand until OnEnable.
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            _lastTitle = title;
            _lastBody = body;
            _pendingStart = onStart;

            ApplyCopy(title, body);

            if (startButton != null)
            {
                startButton.onClick.RemoveListener(HandleStart);
                startButton.onClick.AddListener(HandleStart);
            }

            bool firstTime = !_everShown;
            _everShown = true;

            // First-ever play uses the Inspector-designed home position (not necessarily the
            // button's starting one); later re-runs open from wherever the floating button sits.
            Vector2 fromPos = firstTime ? _panelHomeAnchoredPos : CurrentFloatingPos();
            StartExpand(fromPos, animate: true);
        }

        public void ShowOnce(string title, string body, UnityAction onStart)
        {
            if (_everShown) return;
            Show(title, body, onStart);
        }

        /// <summary>
        /// Re-expands the last shown card from the floating button, but only if the card
        /// was shown before and is currently collapsed.
        /// </summary>
        public void ReopenLast()
        {
            if (!_everShown || !_collapsed) return;
            StartExpand(CurrentFloatingPos(), animate: true);
        }

        private void ApplyCopy(string title, string body)
        {
            if (titleText) titleText.text = MultiLangText.Process(title);
            if (bodyText) bodyText.text = MultiLangText.Process(body);
        }

        private Vector2 CurrentFloatingPos()
        {
            // Falls back to the card's home position when there is no button or it is hidden, as
            // it is during an animation.
            return (floatingButton != null && floatingButton.gameObject.activeSelf)
                ? floatingButton.anchoredPosition
                : _panelHomeAnchoredPos;
        }

        private void HandleFloatingTap()
        {
            // While the card is open a tap collapses it without the start callback; while
            // collapsed it reopens the card from the button's spot.
            if (_collapsed) StartExpand(CurrentFloatingPos(), animate: true);
            else Collapse(invokeStartCallback: false);
        }

        private void HandleFloatingDrag(Vector2 screenDelta)
        {
            if (floatingButton == null) return;
            // The reported delta is scaled and added to the anchored position; dragSensitivity 2
            // moves the button twice as far.
            floatingButton.anchoredPosition += screenDelta * dragSensitivity;
            if (clampButtonToParent) ClampButtonToParent();
        }

        private void ClampButtonToParent()
        {
            var parent = floatingButton.parent as RectTransform;
            if (parent == null) return;

            // The bounds treat anchoredPosition as the offset from the parent's centre to the
            // button's centre: a 100×100 button in an 800×600 parent stays within x ±350 and y
            // ±250.
            Vector2 parentHalf = parent.rect.size * 0.5f;
            Vector2 btnHalf = floatingButton.rect.size * 0.5f;
            Vector2 pos = floatingButton.anchoredPosition;
            pos.x = Mathf.Clamp(pos.x, -parentHalf.x + btnHalf.x, parentHalf.x - btnHalf.x);
            pos.y = Mathf.Clamp(pos.y, -parentHalf.y + btnHalf.y, parentHalf.y - btnHalf.y);
            floatingButton.anchoredPosition = pos;
        }

        private void HandleStart() => Collapse(invokeStartCallback: true);

        private void StartExpand(Vector2 fromPos, bool animate)
        {
            if (panelRoot == null) return;

            // Before Awake or while disabled, no coroutine can start, so the request is stored and
            // replayed in OnEnable.
            if (!_ready || !isActiveAndEnabled)
            {
                _expandPending = true;
                _pendingFromPos = _ready ? fromPos : (Vector2?)null;
                return;
            }

            // A running expand or collapse is cut off and its collapsing state dropped, so this
            // expand has sole control of the card.
            if (_animRoutine != null) StopCoroutine(_animRoutine);
            _collapsing = false;

            if (backdrop != null) backdrop.SetActive(true);
            panelRoot.gameObject.SetActive(true);
            if (floatingButton != null) floatingButton.gameObject.SetActive(false);

            // Without animation, or when collapseExpandSeconds is zero or less, the card jumps
            // straight to its home position and finishes.
            if (!animate || collapseExpandSeconds <= 0f)
            {
                panelRoot.anchoredPosition = _panelHomeAnchoredPos;
                panelRoot.localScale = _panelHomeScale;
                if (panelCanvasGroup != null) panelCanvasGroup.alpha = 1f;
                FinishExpand();
                return;
            }

            _animRoutine = StartCoroutine(AnimateExpand(fromPos));
        }

        private IEnumerator AnimateExpand(Vector2 fromPos)
        {
            panelRoot.anchoredPosition = fromPos;
            panelRoot.localScale = Vector3.zero;
            if (panelCanvasGroup != null) panelCanvasGroup.alpha = 0f;

            float t = 0f;
            while (t < collapseExpandSeconds)
            {
                t += Time.deltaTime;
                // The curve takes progress clamped to 0..1; with the default ease-in-out curve and
                // 0.28 s, k is 0.5 at 0.14 s, so the card is halfway home at half scale and half
                // alpha.
                float k = collapseCurve.Evaluate(Mathf.Clamp01(t / collapseExpandSeconds));
                panelRoot.anchoredPosition = Vector2.Lerp(fromPos, _panelHomeAnchoredPos, k);
                panelRoot.localScale = Vector3.Lerp(Vector3.zero, _panelHomeScale, k);
                if (panelCanvasGroup != null) panelCanvasGroup.alpha = k;
                yield return null;
            }

            panelRoot.anchoredPosition = _panelHomeAnchoredPos;
            panelRoot.localScale = _panelHomeScale;
            if (panelCanvasGroup != null) panelCanvasGroup.alpha = 1f;

            FinishExpand();
            _animRoutine = null;
        }

        private void FinishExpand()
        {
            _collapsed = false;
            if (floatingButton != null)
            {
                // The button snaps to its attached place on the open card, and dragging is
                // switched off while the card is open.
                floatingButton.anchoredPosition = _buttonAttachedPos;
                floatingButton.gameObject.SetActive(true);
            }
            if (floatingButtonDrag != null) floatingButtonDrag.DragEnabled = false;
        }

        private void Collapse(bool invokeStartCallback)
        {
            // An already-collapsed card or a missing panel still runs the start callback right
            // away when asked, so a press of the start button still reaches the caller.
            if (panelRoot == null || _collapsed)
            {
                if (invokeStartCallback) _pendingStart?.Invoke();
                return;
            }

            if (_animRoutine != null) StopCoroutine(_animRoutine);

            if (floatingButton != null) floatingButton.gameObject.SetActive(false);

            if (collapseExpandSeconds <= 0f)
            {
                FinishCollapse();
                if (invokeStartCallback) _pendingStart?.Invoke();
                return;
            }

            _collapsing = true;
            _collapseInvokeStart = invokeStartCallback;
            _animRoutine = StartCoroutine(AnimateCollapse(invokeStartCallback));
        }

        private IEnumerator AnimateCollapse(bool invokeStartCallback)
        {
            Vector2 startPos = panelRoot.anchoredPosition;
            Vector3 startScale = panelRoot.localScale;
            // The card shrinks from its current position and scale toward the button's attached
            // position; both share one parent space because the button is a sibling of the card.
            Vector2 targetPos = _buttonAttachedPos;

            float t = 0f;
            while (t < collapseExpandSeconds)
            {
                t += Time.deltaTime;
                float k = collapseCurve.Evaluate(Mathf.Clamp01(t / collapseExpandSeconds));
                panelRoot.anchoredPosition = Vector2.Lerp(startPos, targetPos, k);
                panelRoot.localScale = Vector3.Lerp(startScale, Vector3.zero, k);
                if (panelCanvasGroup != null) panelCanvasGroup.alpha = 1f - k;
                yield return null;
            }

            FinishCollapse();
            _animRoutine = null;
            _collapsing = false;
            // The callback runs after FinishCollapse, so any code it triggers sees the card
            // collapsed and the button back in place.
            if (invokeStartCallback) _pendingStart?.Invoke();
        }

        private void FinishCollapse()
        {
            // The hidden card is reset to its home position, full size and full alpha, so an
            // unanimated expand starts from a clean state.
            panelRoot.gameObject.SetActive(false);
            panelRoot.anchoredPosition = _panelHomeAnchoredPos;
            panelRoot.localScale = _panelHomeScale;
            if (panelCanvasGroup != null) panelCanvasGroup.alpha = 1f;

            if (backdrop != null) backdrop.SetActive(false);

            if (floatingButton != null)
            {
                // The button returns to its attached spot rather than any earlier drag position,
                // and dragging is enabled only while the card is collapsed.
                floatingButton.anchoredPosition = _buttonAttachedPos;
                floatingButton.gameObject.SetActive(true);
            }
            if (floatingButtonDrag != null) floatingButtonDrag.DragEnabled = true;
            _collapsed = true;
        }
    }
}
