/*
 * Turns this object to face lookTransform each frame, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BondDirection : MonoBehaviour
{
    public Transform lookTransform;

    void Start()
    {
        
    }

    void Update()
    {
        if(lookTransform!=null)
        {
            transform.LookAt(lookTransform);
        }
    }
}
