/*
 * Shows the username saved under the SavedUsername PlayerPrefs key, an empty string when unset,
 * and wires two buttons: one opens the delete panel with a pop-in scale tween, the other hides the
 * profile panel.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.MenuSceneLoad
{
    public class ProfilePanelController : MonoBehaviour
    {
        [SerializeField] private Button deleteBtn;
        [SerializeField] private Button panelDeActiveBtn;
        [SerializeField] private TextMeshProUGUI usernameTxt;
        [SerializeField] private GameObject deletePanel;
        [SerializeField] private GameObject profilePanel;

        private void Start()
        {
            deleteBtn.onClick.AddListener(DeletePanel);
            panelDeActiveBtn.onClick.AddListener(PanelDeActive);
            usernameTxt.text = PlayerPrefs.GetString("SavedUsername");
        }

        private void DeletePanel()
        {
            deletePanel?.SetActive(true);

            if (deletePanel == null) return;
            // Child index 1 is the part that animates, so deletePanel needs at least two children
            // or GetChild throws.
            deletePanel.transform.GetChild(1).localScale = Vector3.zero;
            deletePanel.transform.GetChild(1).DOScale(1f, 0.5f).SetEase(Ease.InOutQuint);
            
        }

        private void PanelDeActive()
        {
            profilePanel?.SetActive(false);
        }
    }
}
