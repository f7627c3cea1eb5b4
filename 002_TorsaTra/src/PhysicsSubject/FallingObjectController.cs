/*
 * Drops an object under a gravity that can vary with its height. While timing runs, it reports
 * elapsed time, gravity, vertical speed and height on every frame. The rigidbody is held kinematic
 * until StartSimulation, triggered by Space or ApplyVelocity, releases it. While
 * mIsVariableGravity is set, Update recomputes newGravity and writes it into the scene-wide
 * Physics.gravity.
 */
using System;
using UnityEngine;

namespace PhysicsSubject
{
    public class FallingObjectController : MonoBehaviour
    {
        public Transform mfallingObject;
        public float mMaxHeight;
        public Vector3 newGravity = new Vector3(0,-9.81f,0);
        public bool mCanIncreaseGravity;
        public bool mCanDecreaseGravity;
        public bool mIsVariableGravity;
        public Vector2 mMinMaxGravity;
        public bool mCanCountTime;
        
        private Rigidbody _rigidbody;
        private float _time;
        /// <summary>
        /// The arguments are elapsed time, signed gravity y, absolute vertical speed and the
        /// object's world height.
        /// </summary>
        public event Action<float, float, float,float> OnFallingObjectUpdate;
        private void Start()
        {
            _rigidbody = mfallingObject.GetComponent<Rigidbody>();
            _rigidbody.isKinematic = true;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                StartSimulation();
            }
            if(mIsVariableGravity)
            {
                UpdateGravity();
                // Physics.gravity is global, so this changes gravity for every rigidbody in the
                // scene.
                Physics.gravity = newGravity;
            }

            if(mCanCountTime)
            {
                _time += Time.deltaTime;
                OnFallingObjectUpdate?.Invoke(_time,newGravity.y, Mathf.Abs(_rigidbody.linearVelocity.y), mfallingObject.transform.position.y);
            }
        }

        void UpdateGravity()
        {
            
            if (mCanIncreaseGravity)
            {
                // Height divided by mMaxHeight is the lerp factor, clamped to 0..1; with
                // mMaxHeight 10 and mMinMaxGravity (-5, -20), a height of 2.5 gives -8.75.
                newGravity.y = Mathf.Lerp(mMinMaxGravity.x, mMinMaxGravity.y, mfallingObject.position.y / mMaxHeight);
            }
            
            // Runs after the increase branch, so it wins when both flags are set. It reaches
            // mMinMaxGravity.x at half of mMaxHeight; height 2.5 with the same values gives
            // Lerp(-20, -5, 0.5) = -12.5.
            if (mCanDecreaseGravity)
            {
                newGravity.y = Mathf.Lerp(mMinMaxGravity.y, mMinMaxGravity.x, mfallingObject.position.y / (mMaxHeight * 0.5f));
            }
        }

        public void StartSimulation()
        {
            _rigidbody.isKinematic = false;
            mCanCountTime = true;
            _time = 0;
        }

        public void FallenOnGround()
        {
            mCanCountTime = false;
        }
        
        public void ApplyVelocity(float velocity)
        {
            // Variable gravity is switched off first, so Physics.gravity keeps its last value
            // during the throw; the impulse changes velocity by velocity divided by the
            // rigidbody's mass.
            mIsVariableGravity = false;
            StartSimulation();
            _rigidbody.AddForce(Vector3.up * velocity, ForceMode.Impulse);
        }
        
        public void ResetSimulation()
        {
            mIsVariableGravity = true;
            mCanCountTime = false;
            _time = 0;
            // While mIsVariableGravity is true, the next Update overwrites this value with
            // newGravity.
            Physics.gravity = 9.81f * Vector3.down;
        }
    }
}
