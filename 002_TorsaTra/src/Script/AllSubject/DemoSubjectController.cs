using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Script.AllSubject
{
    /// <summary>
    /// Demo subject menu. Each button raises OnButtonClick with a scene name, and that scene is
    /// loaded behind a progress panel.
    /// </summary>
    public class DemoSubjectController : MonoBehaviour
    {
        //Biology Subject Button
        [SerializeField] private Button biology1StSubjectBtnClick;
        
        //Physics Subject Button
        [SerializeField] private Button physic1StSubjectBtnClick;
        
        //Chemistry Subject Button
        [SerializeField] private Button chemistry1StNdSubjectBtnClick;
    
        // Scenes for Each Subject
        [SerializeField] private string bio1StScene;
        [SerializeField] private string physic1StScene;
        [SerializeField] private string chemistry1StScene;
    
        //Loading Interface
        [Header("Loading UI")]
        [SerializeField] private GameObject loadingUI;    // Loading screen panel
        [SerializeField] private Slider progressBar;      // Loading bar UI
        [SerializeField] private TMP_Text loadingText;       // Loading percentage text
    
        //Action
        public event System.Action<string> OnButtonClick;
        
        #region Subject Button

        private void Start()
        {
            biology1StSubjectBtnClick.onClick.AddListener(() =>
            {
                OnButtonClick?.Invoke(bio1StScene);
            });
        
            physic1StSubjectBtnClick.onClick.AddListener(() =>
            {
                OnButtonClick?.Invoke(physic1StScene);
            });
        
            chemistry1StNdSubjectBtnClick.onClick.AddListener(() =>
            {
                OnButtonClick?.Invoke(chemistry1StScene);
            });
            // Ensure Loading UI is hidden at start
            if (loadingUI != null) loadingUI.SetActive(false);
        }

        #endregion
    
        #region Register Event
    
        public void OnEnable()
        {
            OnButtonClick += LoadSceneWithProgress;
            // Records this scene as the demo origin so that the back navigation can return here.
            MyBack.sceneTypeMyBack = "Demo";
            MyBack.demoSceneMyBack = SceneManager.GetActiveScene().name;
        }
        
        public void OnDisable()
        {
            // Unsubscribing here balances the subscription in OnEnable, so re-enabling never adds
            // a second load handler.
            OnButtonClick -= LoadSceneWithProgress;
        }

        
        #endregion

        #region Scene Load

        // METHOD 1: Name of Build Scene
        private void LoadSceneWithProgress(string sceneName)
        {
            StartCoroutine(LoadSceneAsync(sceneName));
        }

        // METHOD 2: Main Loading Logic
        private System.Collections.IEnumerator LoadSceneAsync(string sceneName)
        {
            // Show Loading UI (Panel + Slider)
            if (loadingUI != null)
                loadingUI.SetActive(true);
            // Logs the panel state when a loading panel is assigned.
            if (loadingUI != null)
                print(loadingUI.activeSelf);
            // Initialize Async Load
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
            // With activation held back, progress stops at 0.9. The loop below releases it.
            asyncLoad.allowSceneActivation = false; // Prevents Unity from instantly switching when it reaches 100%
        
            // Loop Until Scene Load (0 - 90%)
            while (!asyncLoad.isDone)
            {
                // Unity's async scene progress is from 0 to 0.9 , just for loading phase, This only runs until 0.9 — i.e., until the scene is loaded into memory but still waiting to be activated. After 0.9 , it stops updating. So that's why you manually handle the remaining 10%.
                float progress = Mathf.Clamp01(asyncLoad.progress / 0.9f);  // Normalize to 0-1
                // Update UI
                if (progressBar != null)
                    progressBar.value = progress;

                // For example, raw progress 0.45 divided by 0.9 shows as 50%.
                if (loadingText != null)
                    loadingText.text = $" {progress * 100:0}%";
                // When scene is 90% loaded
                if (asyncLoad.progress >= 0.9f)
                {
                    // visually simulate last 10%
                    if (loadingText != null)
                        loadingText.text = "100%";
                
                    // Wait for 0.3 sec fake post-load setup
                    yield return new WaitForSeconds(0.3f);

                    //Then call AllowSceneActivation so scene can load
                    asyncLoad.allowSceneActivation = true;

                }
                // After activation is allowed, the loop waits frame by frame until isDone is set.
                yield return null;
            }
        
            //Wait 0.5 more sec on scene load delay
            yield return new WaitForSeconds(0.5f);
            
            //Finaly disable loading ui
            if (loadingUI != null)
                loadingUI.SetActive(false);
        }

        #endregion
    }
}
