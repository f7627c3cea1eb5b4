using UnityEngine;

/// <summary>
/// One-shot memory for the user's place on the all-classes menu: which class they had open,
/// where they had scrolled in it and which book they opened, so coming back to this screen
/// reopens there instead of from scratch.
/// </summary>
public static class AllSubjectMenuState
{
    /// <summary>
    /// Only the key is kept, not the asset, so a class later removed from the data is not revived.
    /// </summary>
    static string _classKey;
    static Vector2 _booksScroll;

    /// <summary>
    /// The book the user opened, so the books grid can show which one they were in.
    /// </summary>
    static SubjectId _openedBook;

    /// <summary>
    /// Records the class, the books scroll position and the opened book. Ignored when no class is given.
    /// </summary>
    public static void SaveBooks(ClassSO classData, Vector2 normalizedScroll, SubjectId openedBook)
    {
        if (classData == null)
            return;

        _classKey = classData.Key;
        _booksScroll = normalizedScroll;
        _openedBook = openedBook;
    }

    /// <summary>
    /// Returns true once, with the remembered class, scroll position and book, and clears the class so a
    /// later plain visit to the menu starts fresh. Resolves the key against the live data asset, so a saved
    /// class that no longer exists just falls back to the normal fresh load.
    /// </summary>
    public static bool TryTakeBooks(AllClassesMenuDataSO menuData, out ClassSO classData, out Vector2 normalizedScroll, out SubjectId openedBook)
    {
        classData = null;
        // The scroll and book are handed out even on a false result, but callers should only use
        // them when it returns true.
        normalizedScroll = _booksScroll;
        openedBook = _openedBook;

        string key = _classKey;
        // Cleared before lookup, so even a failed match is consumed and the next visit starts
        // fresh.
        _classKey = null;

        if (string.IsNullOrEmpty(key) || menuData == null)
            return false;

        foreach (ClassSO candidate in menuData.classes)
        {
            if (candidate == null || candidate.Key != key)
                continue;

            classData = candidate;
            return true;
        }

        return false;
    }
}
