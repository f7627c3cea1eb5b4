/*
 * Loads, by name, whatever scene the assigned CourseManager reports through OnButtonClick,
 * subscribing only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SubjectManager : MonoBehaviour
{
    [SerializeField]  private CourseManager subjectController;

    public void OnEnable()
    {
        subjectController.OnButtonClick += LoadSceneWithProgress;
       
    }

    public void OnDisable()
    {
        subjectController.OnButtonClick -= LoadSceneWithProgress;
    }
    
    void LoadSceneWithProgress(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
