using EGF.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles button-driven menu-bar interactions — currently just the opinion link.
/// </summary>
public class MenuBarSectionController : UIPanelBase
{
   
    [SerializeField] protected Button opnionBtn;
    [SerializeField]
    private  string  URL;

    private void Start()
    {
        // Null-conditional skips the listener when no opinion button is assigned.
        opnionBtn?.onClick.AddListener(OpinionUrl);
    }
    private void OpinionUrl() => WebsiteLink.OpenSignedIn(URL);
}
