/*
 * Chooses the first scene at startup. If any command-line argument, trimmed of whitespace and
 * surrounding double quotes, begins with deepLinkPrefix (ignoring case), the viewer scene loads.
 * Otherwise the normal start scene loads.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BootRouter : MonoBehaviour
{
    [Header("Scenes in Build Settings")]
    [SerializeField] private string normalStartScene = "LoadingScene";
    [SerializeField] private string viewerScene      = "WellaLio3DViewer";

    [Header("Deep link scheme")]
    [SerializeField] private string deepLinkPrefix = "wellalio3dv:";

    bool HasDeepLinkArg()
    {
        // Any exception while reading the arguments is swallowed and counts as no deep link, so
        // the normal scene loads.
        try
        {
            var args = Environment.GetCommandLineArgs();
            if (args == null || args.Length == 0) return false;

            foreach (var a in args)
            {
                if (string.IsNullOrEmpty(a)) continue;

                // Trim a surrounding pair of double quotes if the launcher passes them.
                var arg = a.Trim().Trim('"');

                // Exact match OR starts-with, depending how your OS passes it.
                if (arg.StartsWith(deepLinkPrefix, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }
        catch { }

        return false;
    }

    void Start()
    {
        if (HasDeepLinkArg())
        {
            // The return keeps the normal scene from loading right after the viewer scene.
            SceneManager.LoadScene(viewerScene);
            return;
        }

        SceneManager.LoadScene(normalStartScene);
    }
}
