/*
 * Drives a UI Toolkit button that toggles a set of small viewer panels, which slide in from the
 * right screen edge and back out, and hides the big viewer whenever the toggle turns off. Awake
 * hides the panels, OnEnable finds the button under the UIDocument root and subscribes the toggle,
 * and Start parks the panels off-screen with the inactive tint. The _isActive flag is the toggle
 * state shared by clicks and DeactivateBookUI.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class BookButtonController : MonoBehaviour
{
    [SerializeField] protected GameObject[] _smallPdfViewerScreen;
    [SerializeField] protected GameObject bigPdfViewerScreen;
    [SerializeField] protected Color activeColor;
    [SerializeField] private Color deActiveColor;
    private bool _isActive = false;
    private Button _bookButton;
    public UIDocument _uiDocument;
    private VisualElement root;

    private void Awake()
    {
        foreach (GameObject obj in _smallPdfViewerScreen)
        {
            obj.SetActive(false);
        }
    }

    private void OnEnable()
    {
        root = _uiDocument.rootVisualElement;
        _bookButton = root.Q<Button>("bookBtn");
        _bookButton.style.visibility = Visibility.Visible;
        // The handler is removed again in OnDisable, so each enable leaves exactly one handler.
        _bookButton.clicked += ToggleBookTexts;
    }

    private void OnDisable()
    {
        if (_bookButton != null)
        {
            _bookButton.clicked -= ToggleBookTexts;
        }
    }

    protected virtual void Start()
    {
        // Even this off state makes each panel active and slides it out, and the tween's
        // completion then hides it again.
        SetBookTextsActive(false);
        SetButtonColor(deActiveColor);
    }

    private void ToggleBookTexts()
    {
        _isActive = !_isActive;
        SetBookTextsActive(_isActive);
        // Passing true does nothing here, so the big viewer is only ever hidden by this class.
        SetBigScreenPdfActive(_isActive);
        SetButtonColor(_isActive ? activeColor : deActiveColor);
    }

    private void SetBookTextsActive(bool state)
    {
        float screenWidth = Screen.width;
        // With a 1920-pixel-wide screen, showing tweens X from 1920 to 0 over 0.5 seconds, and
        // hiding tweens from 0 to 1920.
        float targetPosition = state ? 0 : screenWidth;
        float startPosition = state ? screenWidth : 0; 

        foreach (GameObject text in _smallPdfViewerScreen)
        {
            if (text)
            {
                RectTransform textRect = text.GetComponent<RectTransform>();
                if (textRect)
                {
                    // Stops a slide still running, so that a quick second click does not leave the
                    // earlier tween's completion hiding a panel that is sliding in.
                    textRect.DOKill();
                    text.SetActive(true);

                    textRect.anchoredPosition = new Vector2(startPosition, textRect.anchoredPosition.y);
                    textRect.DOAnchorPosX(targetPosition, 0.5f).SetEase(Ease.OutCubic)
                        .OnComplete(() =>
                            {
                                if (!state)
                                {
                                    text.SetActive(false);
                                }
                            });
                }
            }
        }
    }

    private void SetButtonColor(Color color)
    {
        // Relies on _bookButton having been found in OnEnable, which runs before Start and before
        // any click.
        _bookButton.style.unityBackgroundImageTintColor = color;
    }

    private void SetBigScreenPdfActive(bool state)
    {
        if (!state)
        {
            bigPdfViewerScreen.SetActive(false);
        }
    }

    public void DeactivateBookUI()
    {
        // Hides everything at once without sliding, and resets the flag so the next click shows
        // the panels again.
        _isActive = false;
        
        if (_smallPdfViewerScreen != null)
        {
            foreach (GameObject obj in _smallPdfViewerScreen)
            {
                obj.SetActive(false);
            }
            SetBigScreenPdfActive(false);
            SetButtonColor(deActiveColor);
        }
        
    }
}
