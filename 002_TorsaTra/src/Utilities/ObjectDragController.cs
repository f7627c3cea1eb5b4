/*
 * Lets the user drag this object with the mouse or the first touch, easing it toward the pointer
 * at a fixed camera depth along the allowed axes. A step is refused when a raycast along it hits
 * the collision mask. Mouse drags begin with Unity's OnMouseDown on the object's collider, and
 * touch drags begin when a physics ray from the touch hits this transform. StartDragging records
 * the depth and grab offset, DragObject moves the object each frame, and StopDragging ends the
 * drag and fires the end events. With a Rigidbody and useRigidbodyIfAvailable, the body drops
 * gravity and becomes dynamic during a drag.
 */
using System;
using UnityEngine;

namespace Utilities
{
    public class ObjectDragController : MonoBehaviour
    {
        [Header("Axis Constraints")]
        public bool allowX = true;
        public bool allowY = true;
        public bool allowZ = true;

        [Header("Movement Settings")]
        public float dragSpeed = 10f;
        public Camera mainCamera;
        public LayerMask collisionMask = ~0; // Default: everything

        [Header("Optional Rigidbody Settings")]
        public bool useRigidbodyIfAvailable = true;
        public bool useGravity = true;
        public RigidbodyInterpolation interpolation = RigidbodyInterpolation.Interpolate;
        public CollisionDetectionMode collisionDetection = CollisionDetectionMode.ContinuousDynamic;
        public bool isKinematicWhileIdle = true;

        private Rigidbody rb;
        private bool hasRigidbody = false;
        private Vector3 offset;
        private bool isDragging;
        private float zDepth;
        private Vector3 lastValidPosition;
        
        /// <summary>
        /// Static actions fire for drags on every instance, while OnDrag and OnDragEnded below
        /// belong to this one object.
        /// </summary>
        public static Action<Transform> OnDragEnd; 
        public static Action<Transform> OnDragEndWithBlock; 
        public static Action OnDragging; 
        public Action OnDrag; 
        public Action OnDragEnded; 

        void Awake()
        {
            // OnMouseDown and OnMouseUp are only sent to objects with a collider; a missing one is
            // only logged, not enforced.
            if (!TryGetComponent<Collider>(out _) && !TryGetComponent<Collider2D>(out _))
            {
                Debug.LogError("ObjectDragController requires either a Collider or Collider2D", this);
            }

            rb = GetComponent<Rigidbody>();
            hasRigidbody = rb != null;

            if (hasRigidbody && useRigidbodyIfAvailable)
            {
                rb.useGravity = useGravity;
                rb.interpolation = interpolation;
                rb.collisionDetectionMode = collisionDetection;
                rb.isKinematic = isKinematicWhileIdle;
            }

            // Camera.main is the first enabled camera tagged MainCamera.
            if (mainCamera == null)
                mainCamera = Camera.main;
        }

        void OnMouseDown()
        {
            StartDragging(Input.mousePosition);
        }

        void OnMouseUp()
        {
            StopDragging();
        }

        void Update()
        {
            // A mouse drag keeps following the pointer while the left button is held; OnMouseUp
            // ends it.
            if (isDragging && Input.GetMouseButton(0))
            {
                DragObject(Input.mousePosition);
            }

            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                Ray ray = mainCamera.ScreenPointToRay(touch.position);

                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        // Physics.Raycast only tests 3D colliders, so touch drags need a Collider
                        // rather than a Collider2D.
                        if (Physics.Raycast(ray, out RaycastHit hit) && hit.transform == transform)
                        {
                            StartDragging(touch.position);
                        }
                        break;

                    case TouchPhase.Moved:
                        if (isDragging)
                        {
                            DragObject(touch.position);
                        }
                        break;

                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        if (isDragging)
                        {
                            StopDragging();
                        }
                        break;
                }
            }
        }

        void StartDragging(Vector3 inputPos)
        {
            isDragging = true;

            if (hasRigidbody && useRigidbodyIfAvailable)
            {
                rb.useGravity = false;
                rb.isKinematic = false;
            }

            // The screen-space z of the object is its depth from the camera; pointer positions are
            // mapped back at that depth, and the offset keeps the grabbed point under the pointer
            // instead of snapping the centre to it.
            zDepth = mainCamera.WorldToScreenPoint(transform.position).z;

            Vector3 dragPoint = mainCamera.ScreenToWorldPoint(new Vector3(inputPos.x, inputPos.y, zDepth));
            offset = transform.position - dragPoint;

            lastValidPosition = transform.position;
        }

        void StopDragging()
        {
            isDragging = false;

            if (hasRigidbody && useRigidbodyIfAvailable)
            {
                // Gravity is restored to the configured useGravity setting after every drag.
                rb.useGravity = useGravity;
                if (isKinematicWhileIdle)
                    rb.isKinematic = true;
            }

            // Both end events fire whenever this method runs, even when no drag was active.
            OnDragEnd?.Invoke(transform);
            OnDragEnded?.Invoke();
        }

        void DragObject(Vector3 inputPos)
        {
            Vector3 screenPos = new Vector3(inputPos.x, inputPos.y, zDepth);
            Vector3 worldPos = mainCamera.ScreenToWorldPoint(screenPos) + offset;

            Vector3 targetPos = transform.position;
            // The Lerp factor deltaTime·dragSpeed is about 0.167 at 60 fps with speed 10, so each
            // frame covers a sixth of the remaining gap; disallowed axes keep their current value.
            if (allowX) targetPos.x = Mathf.Lerp(transform.position.x, worldPos.x, Time.deltaTime * dragSpeed);
            if (allowY) targetPos.y = Mathf.Lerp(transform.position.y, worldPos.y, Time.deltaTime * dragSpeed);
            if (allowZ) targetPos.z = Mathf.Lerp(transform.position.z, worldPos.z, Time.deltaTime * dragSpeed);
    
            Vector3 direction = targetPos - transform.position;
            float distance = direction.magnitude;

            // The ray spans the step plus a 0.01 margin; on a hit, the object returns to its last
            // unblocked position and OnDragging and OnDrag are skipped for this frame.
            if (Physics.Raycast(transform.position, direction.normalized, distance + 0.01f, collisionMask))
            {
                OnDragEndWithBlock?.Invoke(transform);
                if (hasRigidbody && useRigidbodyIfAvailable)
                {
                    // MovePosition lets the rigidbody's interpolation smooth the move.
                    rb.MovePosition(lastValidPosition); // Restrict movement
                }
                else
                {
                    transform.position = lastValidPosition;
                }
                return;
            }

            if (hasRigidbody && useRigidbodyIfAvailable)
            {
                rb.MovePosition(targetPos);
            }
            else
            {
                transform.position = targetPos;
            }

            // Only an unblocked step advances the position that a blocked step falls back to.
            lastValidPosition = targetPos;
            
            OnDragging?.Invoke(); 
            OnDrag?.Invoke(); 
        }
    }
}
