using UnityEngine;

/// <summary>
/// What a chapter scene reads of the menu that opened it: the chapter topics endpoint, the sign-in token,
/// the chapter and the book (subject). The scene loaders save them just before they load a chapter.
/// </summary>
public static class UserPreferences
{
    const string ApiEndPointKey = "PdfApiEndPoint";
    const string AuthTokenKey = "PdfApiAuthToken";
    const string ChapterIdKey = "SelectedChapterId";
    const string BookIdKey = "SelectedBookId";

    public static void SaveApiEndPoint(string endPoint) { PlayerPrefs.SetString(ApiEndPointKey, endPoint); PlayerPrefs.Save(); }
    public static void SaveAuthToken(string token) { PlayerPrefs.SetString(AuthTokenKey, token); PlayerPrefs.Save(); }
    public static void SaveChapterId(int chapterId) { PlayerPrefs.SetInt(ChapterIdKey, chapterId); PlayerPrefs.Save(); }
    public static void SaveBookId(int bookId) { PlayerPrefs.SetInt(BookIdKey, bookId); PlayerPrefs.Save(); }

    /// <summary>Null when no token was saved.</summary>
    public static string GetAuthToken() => PlayerPrefs.HasKey(AuthTokenKey) ? PlayerPrefs.GetString(AuthTokenKey) : null;
    public static int GetChapterId() => PlayerPrefs.GetInt(ChapterIdKey, 0);
    public static int GetBookId() => PlayerPrefs.GetInt(BookIdKey, 0);
}
