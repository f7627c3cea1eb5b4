using UnityEngine;

/// <summary>
/// Has no behaviour of its own.
/// </summary>
public class Sec8ParallelPlateCapacitorController : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {

    }
}
