using UnityEngine;

/// <summary>
/// Has no behavior; both Unity callbacks are empty.
/// </summary>
public class DemoSceneLoadUnload : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
