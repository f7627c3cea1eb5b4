using UnityEngine;
using UnityEngine.SceneManagement;

namespace DalnoTo
{
    /// <summary>
    /// Attach to its own GameObject (e.g. SceneNavigator). Wire UI Button OnClick.
    /// ওয়েবে Application.Quit no-op — ঠিক আছে।
    /// </summary>
    public class SceneNavigator : MonoBehaviour
    {
        /// <summary>
        /// Empty or null names are ignored so an unset Button argument does not trigger a load.
        /// </summary>
        public void LoadScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                return;
            }

            SceneManager.LoadScene(sceneName);
        }

        public void ReloadCurrent()
        {
            // Reloads by name, so the active scene must be in the build settings under that name.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        public void QuitApp()
        {
            Application.Quit();
        }
    }
}
