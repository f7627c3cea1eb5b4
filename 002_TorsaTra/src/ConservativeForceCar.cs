/*
 * On each left click, pushes the car along its local right axis in a timed series of impulses, and
 * ignores further clicks until the series ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConservativeForceCar : MonoBehaviour
{
    public float force = 10f;
    public float forceDelay = 1f;
    public float dividor = 10f;
    private bool isCarActionComplete = true;
    private Rigidbody body;


    void Start()
    {
        body = GetComponent<Rigidbody>();

    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) && isCarActionComplete)
        {
            StartCoroutine(ApplyForce());
        }
    }

    IEnumerator ApplyForce()
    {
        // The impulse count is the smallest integer at or above force / dividor. For example,
        // 10/10 gives 1, 110/10 gives 11 and 50/10 gives 5. Each impulse is a fixed 10, so force
        // sets only the count.
        for (int i = 0; i < force / dividor; i++)
        {
            // The flag is cleared inside the loop, so a ratio of zero or less fires nothing and
            // leaves clicks enabled.
            isCarActionComplete = false;
            body.AddForce(transform.right * 10f, ForceMode.Impulse);
            yield return new WaitForSeconds(forceDelay);
        }
        // Clicks are accepted again one forceDelay after the last impulse.
        isCarActionComplete = true;
    }
}
