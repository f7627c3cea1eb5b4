using UnityEngine;

/// <summary>
/// Pages of the learning website opened from the app, carrying the sign-in token so the site opens signed in.
/// </summary>
public static class WebsiteLink
{
    /// <summary>The address with the token added to its query; the address alone when there is no token.</summary>
    public static string WithToken(string url, string token)
    {
        if (string.IsNullOrEmpty(token)) return url;
        return url + (url.Contains("?") ? "&" : "?") + "token=" + System.Uri.EscapeDataString(token);
    }

    /// <summary>Opens the page with the token that sign-in saved.</summary>
    public static void OpenSignedIn(string url) => Application.OpenURL(WithToken(url, PlayerPrefs.GetString("SavedAuthToken", "")));
}
