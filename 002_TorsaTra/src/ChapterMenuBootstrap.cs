using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Checks that a book was picked through <see cref="ChapterMenuSelection"/> when the chapter menu opens.
///
/// Without one, a build returns to the book picker; in the editor the scene's own default subject
/// is shown instead.
/// </summary>
public class ChapterMenuBootstrap : MonoBehaviour
{
    // Scene that lets the user pick a book; loaded when this scene is opened without one.
    [SerializeField] private string bookPickerScene = "AllSubjectMenuScene";

    private void Start()
    {
        // This uses Unity's bool conversion, so a destroyed asset counts as no selection.
        if (ChapterMenuSelection.Current) return;

        if (Application.isEditor)
        {
            Debug.LogWarning("[ChapterMenuBootstrap] No book was picked, showing this scene's own default subject. Enter through the book picker to test the real flow.", this);
            return;
        }

        // In a build, opening this scene directly always sends the user back to the picker.
        SceneManager.LoadScene(bookPickerScene);
    }
}

/// <summary>
/// The book being read this session: set when one is picked, read by the scene that draws its chapters.
/// </summary>
public static class ChapterMenuSelection
{
    /// <summary>
    /// The static value persists across scene loads until Set replaces it. Passing null clears it.
    /// </summary>
    public static SubjectMenuDataContainerSO Current { get; private set; }

    public static void Set(SubjectMenuDataContainerSO subject) => Current = subject;
}
