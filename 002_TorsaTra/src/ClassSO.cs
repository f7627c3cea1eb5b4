using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One class (e.g. "Class VI") and the books / subjects / papers it owns. Books are listed here,
/// pre-enlisted, so a class card can show its books without opening the class.
///
/// Create via Assets > Create > SubjectMenuData > ClassSO.
/// </summary>
[CreateAssetMenu(fileName = "ClassSO", menuName = "SubjectMenuData/ClassSO")]
public class ClassSO : ScriptableObject
{
    [Tooltip("Identifies the class: names its card and the pick the class picker remembers across scene loads. Also the hook for a future class catalog/API.")]
    public string classId;
    public string displayNameEnglish;
    [Tooltip("For Bangla, write in Unicode (i.e. plain Bangla)")]
    public string displayNameBangla;
    public Sprite classImage;
    [Tooltip("e.g. a grade-range caption shown under the class name on its card.")]
    public string containsCaption;

    /// <summary>
    /// Unlike BookSO there is no fall back to the asset name, so both names empty gives an empty
    /// string.
    /// </summary>
    public string DisplayName
        => string.IsNullOrEmpty(displayNameBangla) ? displayNameEnglish : displayNameBangla;

    /// <summary>
    /// Falls back to the asset name, so renaming an asset without a classId changes the key a
    /// remembered pick is stored under.
    /// </summary>
    public string Key => string.IsNullOrEmpty(classId) ? name : classId;

    [Header("Books (subjects/papers) this class owns")]
    public List<BookSO> books = new List<BookSO>();
}
