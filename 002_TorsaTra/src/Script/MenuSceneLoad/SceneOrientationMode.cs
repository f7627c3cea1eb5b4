using UnityEngine;

namespace Script.MenuSceneLoad
{
    /// <summary>
    /// Start is empty, so nothing calls EnforceLandscapeMode from this class.
    /// </summary>
    public class SceneOrientationMode : MonoBehaviour
    {
        [System.Obsolete("Obsolete")]
        void Start()
        {
        }

        [System.Obsolete("Obsolete")]
        private void EnforceLandscapeMode()
        {
            // Enforce landscape and prevent portrait
            Screen.orientation = ScreenOrientation.LandscapeLeft;

            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            // Allow landscape left and right
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;

            // Optionally adjust layout to match current orientation
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
    }
}
