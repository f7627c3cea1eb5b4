/*
 * Hides the assigned close button when the scene starts; the menu-click handler has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class DemoSceneController : MonoBehaviour
{
    [SerializeField] private string sceneName;

    [SerializeField] private Button closeBtn;

    void Start()
    {
        closeBtn.gameObject.SetActive(false);
    }

    private void OnMenuSceneClick()
    {
    }
}
