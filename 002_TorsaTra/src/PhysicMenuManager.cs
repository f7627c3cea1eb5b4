/*
 * MyBack copies the active scene's name into a static field at Start. PhysicMenuManager finds the
 * UI Toolkit element named MenuBtn in its UIDocument during Awake and loads the Inspector-set menu
 * scene when it is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public class MyBack : MonoBehaviour
{
    public static string demoSceneMyBack, sceneTypeMyBack, menuScene;
    public string currentScene;

    void Start()
    {
        menuScene = SceneManager.GetActiveScene().name;
        currentScene = menuScene;
    }
}

public class PhysicMenuManager : MonoBehaviour
{
    UIDocument document;
    [SerializeField] string menuScene;

    Button _button;

    void Awake()
    {
        document = GetComponent<UIDocument>();
        // The cast gives null if MenuBtn is missing or is not a Button.
        _button = document.rootVisualElement.Q("MenuBtn") as Button;

        _button.RegisterCallback<ClickEvent>(OnMenuSceneClick);
    }

    void OnDisable()
    {
        _button.UnregisterCallback<ClickEvent>(OnMenuSceneClick);
    }

    void OnMenuSceneClick(ClickEvent evt)
    {
        print("MenuSceneClick Called");
        SceneManager.LoadScene(menuScene);
    }
}
