/*
 * Holds the inspector references for one chapter card: cover image, number and name text, status
 * icon, purchase-lock and free-demo objects, and the sprites to swap in. It has no logic, so other
 * code reads and sets these fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChapterCardController : MonoBehaviour
{
    public Image chapterCoverImage;
    public TextMeshProUGUI chapterNumberText;
    public TextMeshProUGUI chapterName;
    public Image chapterStatusIndicatorImage;
    public Sprite maintenanceSprite;
    public Sprite downloadedStatusSprite;
    public Sprite notDownloadedStatusSprite;

    // Marks a chapter that has to be purchased. Separate from the maintenance state above.
    [Header("Purchase lock (distinct from the maintenance lock above)")]
    public Transform purchaseLockedBanner;
    public Transform freeDemoVisHolder;

    public Image chapterCardImage;
    public Sprite availableChapterCardSprite;
    public Sprite unavailableChapterCardSprite;
}
