/*
 * Moves an atom in its local space along direction at moveSpeed per second while move is set.
 * StartMove sets the speed and direction and starts it. StopMove stops it and restores the
 * defaults (forward and 1).
 */
using UnityEngine;

public class ViscosityAtom : MonoBehaviour
{
    public volatile bool move;
    public float moveSpeed = 1;
    public Vector3 direction = Vector3.forward;
    Rigidbody rb;

    private void OnEnable()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if (move)
        {
            transform.Translate(direction * moveSpeed * Time.deltaTime);
        }
    }

    public void StartMove(Vector3 direction, float speed)
    {
        moveSpeed = speed;
        this.direction = direction;
        move = true;
    }

    public void StopMove()
    {
        move = false;
        direction = Vector3.forward;
        moveSpeed = 1;
    }
}
