/*
 * While enabled, listens to the books grid's BookSelected event. For a book that has a chapter
 * container, it stores that container in ChapterMenuSelection and loads the shared chapter menu
 * scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AllSubjectMenuNavigator : MonoBehaviour
{
    [SerializeField, Tooltip("Scene name in Build Settings of the shared chapter menu.")]
    string sharedChapterMenuScene = "ChapterMenuScene";

    [SerializeField] AllSubjectMenuLoader loader;

    void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so a disabled navigator never reacts to a
        // selection.
        if (loader != null)
            loader.BookSelected += OnBookSelected;
    }

    void OnDisable()
    {
        if (loader != null)
            loader.BookSelected -= OnBookSelected;
    }

    void OnBookSelected(BookSO book)
    {
        // No fallback: the user stays put and the warning says what's missing.
        if (book.subjectMenuDataContainerSO == null || string.IsNullOrEmpty(sharedChapterMenuScene))
        {
            Debug.LogWarning($"[{nameof(AllSubjectMenuNavigator)}] '{book.name}' has no chapter container (or the scene name is empty).", book);
            return;
        }

        // Stored before LoadScene so the chapter menu scene can pick up the chosen container once
        // it loads.
        ChapterMenuSelection.Set(book.subjectMenuDataContainerSO);
        SceneManager.LoadScene(sharedChapterMenuScene);
    }
}
