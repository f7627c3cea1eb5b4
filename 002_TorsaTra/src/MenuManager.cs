/*
 * Loads the serialized menu scene whenever Escape, which is also the Android back button, is
 * pressed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    [SerializeField] string menuScene;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Escape key pressed");
            HandleBackButtonPress();
        }
    }
    private void HandleBackButtonPress()
    {

        // This passes the serialized menuScene field.
        SceneManager.LoadScene(menuScene);

        // The coroutine only waits one frame and changes nothing else.
        StartCoroutine(SetPortraitMode());
    }

    private IEnumerator SetPortraitMode()
    {
        yield return null;
    }
}
