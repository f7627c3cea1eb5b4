/*
 * Tells the FallingObjectController through FallenOnGround each time this body enters any
 * collision.
 */
using UnityEngine;

namespace PhysicsSubject
{
    public class FallingObject : MonoBehaviour
    {
        public FallingObjectController controller;
        
        public Rigidbody mRigidbody;
        void OnMouseDown()
        {
            
        }

        private void OnCollisionEnter(Collision other)
        {
            controller.FallenOnGround();
        }
    }
}
