/*
 * Each frame, sets the object's Y scale to its XY-plane distance from the spring bottom object.
 */
using UnityEngine;

public class ElasticityController : MonoBehaviour
{
    public GameObject springBottomGO;
    void Start()
    {
    }

    void Update()
    {
        transform.localScale = new Vector3(1, Vector2.Distance(transform.position, springBottomGO.transform.position), 1);
    }
}
