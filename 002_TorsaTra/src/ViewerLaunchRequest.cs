using UnityEngine;

/// <summary>
/// A chapter the desktop menu asks the viewer to open: the scene's asset key, the chapter topics endpoint,
/// the sign-in token, the chapter and the book. The request is read once, then cleared.
/// </summary>
public static class ViewerLaunchRequest
{
    const string AssetKeyKey = "DesktopMenuAssetKey";
    const string ApiEndpointKey = "DesktopMenuApiEndpoint";
    const string AuthTokenKey = "DesktopMenuAuthToken";
    const string ChapterIdKey = "DesktopMenuChapterId";
    const string BookIdKey = "DesktopMenuBookId";

    /// <summary>False when the menu left no request.</summary>
    public static bool TryConsumeDesktopMenuRequest(out string assetKey, out string apiEndpoint, out string authToken,
        out int chapterId, out int bookId)
    {
        assetKey = PlayerPrefs.GetString(AssetKeyKey, "");
        apiEndpoint = PlayerPrefs.GetString(ApiEndpointKey, "");
        authToken = PlayerPrefs.GetString(AuthTokenKey, "");
        chapterId = PlayerPrefs.GetInt(ChapterIdKey, 0);
        bookId = PlayerPrefs.GetInt(BookIdKey, 0);
        if (string.IsNullOrEmpty(assetKey)) return false;

        foreach (var key in new[] { AssetKeyKey, ApiEndpointKey, AuthTokenKey, ChapterIdKey, BookIdKey }) PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
        return true;
    }
}
