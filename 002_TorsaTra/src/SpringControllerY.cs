/*
 * Stretches this object along its local y axis in proportion to its current distance from
 * objectToPull, relative to the distance measured at Start.
 */
using UnityEngine;

public class SpringControllerY : MonoBehaviour
{
    public GameObject objectToPull;

    private float distance;
    void Start()
    {
        distance = Vector3.Distance(transform.position, objectToPull.transform.position);
    }

    // Update is called once per frame
    void Update()
    {
        // If the distance was 2 at Start and is now 3, the y scale becomes 1.5.
        transform.localScale= new Vector3(transform.localScale.x, Vector3.Distance(transform.position, objectToPull.transform.position)/ distance,transform.localScale.z);              
    }

}
