/*
 * Lets a click or tap push mRigidBody. Update checks for a press each frame, and a raycast from
 * the main camera finds what was hit. A hit on mRigidBody applies an impulse at the contact point.
 * A hit on a collider tagged Vorkendro flashes colorCube. ResetPosition returns the body to the
 * position recorded in Start.
 */
using System.Collections;
using UnityEngine;

namespace PhysicsSubject
{
    public class CenterOfMassController : MonoBehaviour
    {
        public Rigidbody mRigidBody;
        public float forceMagnitude = 10f;

        private Vector3 _initialPosition;
        public GameObject colorCube;


        private void Start()
        {
            _initialPosition = mRigidBody.transform.position;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                ApplyForceAtTouchPosition();
            }
        }

        void ApplyForceAtTouchPosition()
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.rigidbody == mRigidBody)
                {
                    // The direction runs from the camera to the hit point, so the push goes away
                    // from the viewer.
                    Vector3 forceDir = hit.point - Camera.main.transform.position;
                    // The vertical part is fixed at 0.25 before normalizing, so every push lifts a
                    // little. For example, an offset of (4, y, 3) becomes (4, 0.25, 3), which
                    // normalizes to about (0.8, 0.05, 0.6).
                    forceDir.y = .25f;
                    forceDir.Normalize();

                    // Pushing at the hit point rather than the centre of mass also adds spin.
                    // Impulse mode applies the force all at once, scaled by the body's mass.
                    mRigidBody.AddForceAtPosition(forceDir * forceMagnitude, hit.point, ForceMode.Impulse);
                }

                // This check is separate from the rigidbody check, so one click can both push the
                // body and flash the cube.
                if (hit.collider.CompareTag("Vorkendro"))
                {
                    StartCoroutine(ChangeColor());
                }
            }
        }


        public void ResetPosition()
        {
            // Velocity is cleared so the body rests at its start when moved.
            mRigidBody.linearVelocity = Vector3.zero;
            mRigidBody.angularVelocity = Vector3.zero;
            mRigidBody.transform.position = _initialPosition;
            mRigidBody.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Flashes twice with 0.2 s steps, about 0.6 s in all, and ends with the cube hidden.
        /// </summary>
        IEnumerator ChangeColor()
        {
            colorCube.SetActive(true);
            yield return new WaitForSeconds(0.2f); 
            colorCube.SetActive(false); 
            yield return new WaitForSeconds(0.2f);
            colorCube.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            colorCube.SetActive(false);
        }

        
    }
}
