/*
 * Turns each drag from the attached Dragger into a velocity value, proportional to the horizontal
 * gap between pointer and body, and raises OnMovement.
 */
using System;
using UnityEngine;

public partial class SlidingBody : MonoBehaviour
{
    public float velocity=8.5f;
    Dragger dragger;


    private void OnEnable()
    {
        rb = GetComponent<Rigidbody>();
        dragger=GetComponent<Dragger>();
        dragger.OnDrag += MoveOnDrag;
    }

    void MoveOnDrag(Vector3 pointerPos)
    {
        float v = (pointerPos.x - transform.position.x)*velocity/5;

        OnMovement?.Invoke(v);
    }
}
