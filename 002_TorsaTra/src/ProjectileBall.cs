/*
 * Tells listeners the ball has landed, either on colliding with an object tagged Field or when its
 * height first drops to 0.28 or lower after an enable; the argument is always true.
 */
using System;
using UnityEngine;

//Ball behavior controller
public class ProjectileBall : MonoBehaviour
{
    public event Action<bool> OnHitTheField;

    void OnEnable()
    {
        started = true;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Field"))
        {
            if (OnHitTheField != null)
                OnHitTheField(true);
        }
    }

    private volatile bool started = false;

    void Update()
    {
        if (started && transform.position.y <= .28f)
        {
            if (OnHitTheField != null)
                OnHitTheField(true);
            // Clearing the flag limits the height check to one report per enable.
            started = false;
        }
    }
}
