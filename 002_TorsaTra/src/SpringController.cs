using UnityEngine;

/// <summary>
/// Stretches the object along x so it reaches objectToPull, relative to the starting distance.
/// </summary>
public class SpringController : MonoBehaviour
{
    public GameObject objectToPull;
    private float distance;
    // Start is called before the first frame update
    void Start()
    {
        // The starting distance is the scale-1 length; if it is zero, later scaling divides by
        // zero.
        distance = Vector3.Distance(transform.position, objectToPull.transform.position);
    }

    // Update is called once per frame
    void Update()
    {
        transform.localScale = new Vector3(Vector3.Distance(transform.position, objectToPull.transform.position) / distance,
            transform.localScale.y, transform.localScale.z);
    }
}
