/*
 * Leaves a scene for a configured menu scene from menuButton or Escape; on Escape,
 * BackMediator.TryHandle is asked first and the menu loads only when it returns false. LoadScene
 * sets rotation to landscape only before loading a named scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using DG.Tweening;

namespace Script.MenuSceneLoad
{
    public class SceneManage : MonoBehaviour
    {
        [SerializeField] private Button exitButton;
        [SerializeField] private Button menuButton;
        [SerializeField] private string menuSceneName;

        private void Start()
        {
            menuButton.onClick.AddListener(GoToMenu);
        }

        private void Update()
        {
            // Keyboard.current is null on devices without a keyboard, which turns Escape handling
            // off there.
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
                if (!BackMediator.TryHandle())
                    GoToMenu();
        }

        private void GoToMenu() => SceneManager.LoadScene(menuSceneName);

        [System.Obsolete("Obsolete")]
        public void LoadScene(string sceneName)
        {
        
            // Allow all orientations by default
            Screen.orientation = ScreenOrientation.AutoRotation;
        
            // Disallow portrait orientations
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            // Force landscape only via script
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
        
            // AutoRotation with both portrait flags off and both landscape flags on lets the
            // device turn only between the two landscape orientations in the next scene.
            SceneManager.LoadScene(sceneName);
        }
    }
}
