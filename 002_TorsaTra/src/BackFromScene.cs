/*
 * Survives scene loads and copies MyBack's two static scene strings into its own public fields
 * every frame.
 */
using UnityEngine;

public class BackFromScene : MonoBehaviour
{
    public string demoSceneMyBack;
    public string sceneTypeMyBack;

    void Start()
    {
        DontDestroyOnLoad(this.gameObject);
    }
    void Update()
    {
        demoSceneMyBack = MyBack.demoSceneMyBack;
        sceneTypeMyBack = MyBack.sceneTypeMyBack;
    }
}
