/*
 * Fills the top bar's subject background and name; SetSubjectInfo runs at Start or from the
 * context menu and writes the name only when showFromPrefab is off, while SetTitle retitles at
 * once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneTopBarInfoController : MonoBehaviour
{
    [Header("Content Refs")]
    [SerializeField] UnityEngine.UI.Image subjectBg;
    [SerializeField] TextMeshProUGUI subjectName;

    [SerializeField] bool showFromPrefab = true;

    [Header("Item Refs")]
    [SerializeField] Sprite subjectBgImage;
    [SerializeField] string subjectNameText;

    void Start() { SetSubjectInfo(); }

    [ContextMenu("Set Subject Info")]
    public void SetSubjectInfo()
    {
        subjectBg.sprite = subjectBgImage;

        if (!showFromPrefab) subjectName.text = subjectNameText;
    }

    /// Change the title live, for screens that retitle while staying open.
    public void SetTitle(string title)
    {
        // Stored as well, so a later SetSubjectInfo with showFromPrefab off shows this title
        // instead of the serialized one.
        subjectNameText = title;
        if (subjectName != null) subjectName.text = title;
    }
}
