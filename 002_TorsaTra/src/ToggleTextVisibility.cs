/*
 * Shows or hides a text panel with a 0.2 s DOTween fade and recolours this object's Image to
 * match. Start adds a CanvasGroup if the panel lacks one and leaves the panel hidden at alpha 0. A
 * click either activates the panel and fades it in, or fades it out and then deactivates it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ToggleTextVisibility : MonoBehaviour
{
    // Fields
    public GameObject textObject;
    [SerializeField] private Color activeColor;
    [SerializeField] private Color inactiveColor;
    [SerializeField] private Button bookButton;

    private Image _buttonImage;
    private CanvasGroup textCanvasGroup;

    // Methods
    void Start()
    {
        if (textObject != null)
        {
            textCanvasGroup = textObject.GetComponent<CanvasGroup>();
            if (textCanvasGroup == null)
                textCanvasGroup = textObject.AddComponent<CanvasGroup>();
            textCanvasGroup.alpha = 0;
            textObject.SetActive(false); // initial state
        }

        bookButton.onClick.AddListener(OnToggleTextButtonIconClicked);
        // The recoloured Image is the one on this GameObject, not on bookButton.
        _buttonImage = GetComponent<Image>();
        if (_buttonImage != null)
            _buttonImage.color = inactiveColor;
    }

    void OnToggleTextButtonIconClicked()
    {
        if (textObject == null || _buttonImage == null || textCanvasGroup == null)
            return;

        // The direction comes from activeSelf. It turns true at once when showing but turns false
        // only after the fade-out ends, so a click during a fade-out starts another fade-out.
        if (!textObject.activeSelf)
        {
            textObject.SetActive(true);
            textCanvasGroup.DOFade(1f, 0.2f).OnComplete(() =>
            {
                // The button takes the active colour only once the fade-in completes.
                _buttonImage.color = activeColor;
            });
        }
        else
        {
            textCanvasGroup.DOFade(0f, 0.2f).OnComplete(() =>
            {
                // The panel is deactivated only after it reaches alpha 0, so the fade stays
                // visible.
                textObject.SetActive(false);
                _buttonImage.color = inactiveColor;
            });
        }
    }
}
