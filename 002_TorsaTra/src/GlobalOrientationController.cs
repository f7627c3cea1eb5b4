/*
 * Keeps one persistent instance that switches the app to landscape-only autorotation after each
 * scene load, except the loading and login scenes. It also holds a static flag that EnterLandscape
 * raises and every scene load clears, so other code can tell when the login rotation to landscape
 * is under way.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlobalOrientationController : MonoBehaviour
{
    private static GlobalOrientationController _instance;

    // True only during the login-screen landscape transition (see EnterLandscape below); cleared on every scene load.
    public static bool IsLoginRotationTransitionActive { get; private set; }

    private void Awake()
    {
        // A later copy, such as one placed again when its scene reloads, destroys itself, so only
        // the first keeps the sceneLoaded subscription.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject); // Prevent duplicates
            return;
        }

        _instance = this;

        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDestroy()
    {
        // A destroyed duplicate never subscribed, and clearing _instance from it would drop the
        // live one.
        if (_instance != this)
        {
            return;
        }

        SceneManager.sceneLoaded -= HandleSceneLoaded;
        _instance = null;
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        IsLoginRotationTransitionActive = false;

        // These two scenes keep whatever orientation they set themselves.
        if (scene.name == "LodingScene" || scene.name == "LoginScene")
            return;

        // Force app orientation
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }
    public static void EnterLandscape(bool alreadyLandscape)
    {
        IsLoginRotationTransitionActive = true;

        // Snapping to LandscapeLeft first turns a portrait device before AutoRotation reopens both
        // landscape sides.
        if (!alreadyLandscape)
            Screen.orientation = ScreenOrientation.LandscapeLeft;

        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }
}
