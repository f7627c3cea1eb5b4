/*
 * Colours every subject entry that has a button with one active colour. When a button is clicked,
 * it raises OnButtonClick with that entry's scene name; entries without a button are skipped.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using EGF.UI;

public class CourseManager : UIPanelBase
{
    [SerializeField] private SubjectButton[] subjectButtons;

    [SerializeField] private Color activeColor;

    public event System.Action<string> OnButtonClick;

    void Start()
    {
        for (int i = 0; i < subjectButtons.Length; i++)
        {
            if (subjectButtons[i].button)
            {
                subjectButtons[i].button.GetComponent<Image>().color = activeColor;

                // Copied per iteration so each listener captures its own index.
                int nameIndex = i;
                subjectButtons[i].button.onClick.RemoveAllListeners();
                subjectButtons[i].button.onClick.AddListener(() =>
                {
                    OnButtonClick?.Invoke(subjectButtons[nameIndex].scenesName);
                });
            }
        }
    }
    private void OnDestroy()
    {
        // KillAll stops every running DOTween tween, not only this panel's.
        DOTween.KillAll();
    }

    [System.Serializable]
    public struct SubjectButton
    {
        public int subjectId;
        public Button button;
        public string scenesName;
    }
}
