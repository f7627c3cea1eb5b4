/*
 * Connects two buttons that open the first and second configured URLs through
 * WebsiteLink.OpenSignedIn. Start indexes both arrays at 0 and 1, so each needs at least two
 * entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class WebsieUrlController : MonoBehaviour
{
    [SerializeField] private Button[] moveWebsiteBtn;
    [SerializeField] private string[] url;

    private void Start()
    {
        moveWebsiteBtn[0].onClick.AddListener(MCQUrl);
        moveWebsiteBtn[1].onClick.AddListener(PursechUrl);
    }

    private void MCQUrl()
    {
        WebsiteLink.OpenSignedIn(url[0]);
    }

    private void PursechUrl()
    {
        WebsiteLink.OpenSignedIn(url[1]);
    }
}
