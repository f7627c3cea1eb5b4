/*
 * Opens a demo-books panel when bookDemoBtn is clicked, growing its first child from zero to full
 * size with a DOTween scale, and hides the panel again from exitBtn.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Script.MenuSceneLoad
{
    public class BookDemoControll : MonoBehaviour
    {
        [SerializeField] private Button bookDemoBtn;
        [SerializeField] private GameObject panel;
        [SerializeField] private Button exitBtn;
        [SerializeField] private Button[] subjectBtn;

        private void Start()
        {
            bookDemoBtn.onClick.AddListener(DemoBooksPanel);
            exitBtn.onClick.AddListener(Exit);
        }

        private void DemoBooksPanel()
        {
            panel?.SetActive(true);

            if (panel == null) return;
            // Setting the scale to zero first makes the 0.5 s pop-in replay on every open, not
            // just the first; the panel needs at least one child.
            panel.transform.GetChild(0).localScale = Vector3.zero;
            panel.transform.GetChild(0).DOScale(1f, 0.5f).SetEase(Ease.InOutQuint);
        }

        private void Exit()
        {
            panel?.SetActive(false);
        }
    }
}
