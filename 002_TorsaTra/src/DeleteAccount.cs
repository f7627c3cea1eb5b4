/*
 * Wires a yes/no confirmation panel: yes opens the serialized url through
 * WebsiteLink.OpenSignedIn, and no hides deletePanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeleteAccount : MonoBehaviour
{
    [SerializeField] private Button yesBtn;
    [SerializeField] private Button noBtn;
    [SerializeField] private string url;
    [SerializeField] private GameObject deletePanel;
    void Start()
    {
        yesBtn.onClick.AddListener(MoveUrl);
        noBtn.onClick.AddListener(PanelDeActive);
    }

    void MoveUrl()
    {
        WebsiteLink.OpenSignedIn(url);
    }
    void PanelDeActive()
    {
        deletePanel?.SetActive(false);
    }
}
