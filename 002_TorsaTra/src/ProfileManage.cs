/*
 * Toggles the profile panel from its button, then pops in the panel's second child by scaling it
 * from zero to one over half a second with an overshooting ease.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ProfileManage : MonoBehaviour
{
    [SerializeField] Button profileBtn;
    [SerializeField] GameObject profilePanel;
    
    private void Start()
    {
        profileBtn.onClick.AddListener(ActiveObject);
    }
    void ActiveObject()
    {
        if(!profilePanel) return;
        bool isActive =profilePanel.gameObject.activeSelf;
        profilePanel?.gameObject.SetActive(!isActive);

        profilePanel.transform.GetChild(1).localScale = Vector3.zero;
        profilePanel.transform.GetChild(1).DOScale(1, .5f).SetEase(Ease.OutBack);

    }
    private void OnDestroy()
    {
        // Kills every running DOTween tween, not only this panel's.
        DOTween.KillAll();
    }
}
