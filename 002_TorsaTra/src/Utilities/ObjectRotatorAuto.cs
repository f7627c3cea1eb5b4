using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// Spins this object while active, with on and off driven by PhysicsCar start and stop events
    /// or by SetRotationOnOff.
    /// </summary>
    public class ObjectRotatorAuto : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("True = use directionID (legacy int 0-6), unchanged behavior. False = use rotatorDirection enum below, which also resets rotation to its start value on every direction change.")]
        private bool useOldIDSystem = true;

        [Header("Legacy Direction System (int-based, drives existing scenes/prefabs)")]
        [Tooltip(" 0 : Vector3.forward; 1 : Vector3.up; 2 : Vector3.right; 3 : Vector3.left; 4 : Vector3.down; 5 : Vector3.back; 6 : Vector3.zero;")]
        [SerializeField]
        private int directionID;

        [Header("New Direction System (enum-based, resets rotation to base on change)")]
        [Tooltip("Only consulted when useOldIDSystem is false.")]
        [SerializeField]
        private RotatorDirection rotatorDirection;

        [SerializeField]
        private bool isRotationActive;

        [SerializeField]
        private Vector3 objectsRotationDirection;

        [SerializeField]
        private float rotatingSpeed = 100f;

        // Local rotation captured in Awake, used as the fixed baseline for the
        // new direction system.
        private Quaternion baseLocalRotation;

        // Last applied enum value, used to suppress redundant rotation resets
        // when the same direction arrives more than once.
        private RotatorDirection? activeRotatorDirection;

        private void Awake()
        {
            // Captured in Awake so the baseline precedes any rotation applied in Update.
            baseLocalRotation = transform.localRotation;
        }

        void Start()
        {
            // These static event subscriptions are never removed in the shown code.
            PhysicsCar.OnCarStarted += ObjectRotationStart;
            PhysicsCar.OnCarStopped += ObjectRotationStop;
            PhysicsCar.OnCarDirectionChanged += PhysicsCar_OnCarDirectionChanged;

            // Cleared first, so an unlisted legacy ID leaves the object with no rotation axis.
            objectsRotationDirection = Vector3.zero;

            // Initialize direction from the current Inspector settings.
            // Without this, the rotation direction would remain the serialized
            // default until a PhysicsCar event changes it.
            RecomputeRotationDirection();
        }

        private void PhysicsCar_OnCarDirectionChanged(int obj)
        {
            UpdateRotationDirection(obj);
        }

        /// <summary>
        /// Resolves objectsRotationDirection from whichever representation is
        /// currently authoritative (useOldIDSystem flag). Legacy path maps
        /// directionID through its own switch.
        /// </summary>
        private void RecomputeRotationDirection()
        {
            if (useOldIDSystem)
            {
                // IDs outside 0 to 6 match no case and leave the previous direction unchanged.
                switch (directionID)
                {
                    case 0:
                        objectsRotationDirection = Vector3.forward;
                        break;

                    case 1:
                        objectsRotationDirection = Vector3.up;
                        break;

                    case 2:
                        objectsRotationDirection = Vector3.right;
                        break;

                    case 3:
                        objectsRotationDirection = Vector3.left;
                        break;

                    case 4:
                        objectsRotationDirection = Vector3.down;
                        break;

                    case 5:
                        objectsRotationDirection = Vector3.back;
                        break;

                    case 6:
                        objectsRotationDirection = Vector3.zero;
                        break;
                }
            }
            else
            {
                objectsRotationDirection = DirectionToVector(rotatorDirection);
            }
        }

        private static Vector3 DirectionToVector(RotatorDirection dir)
        {
            switch (dir)
            {
                case RotatorDirection.Forward: return Vector3.forward;
                case RotatorDirection.Up: return Vector3.up;
                case RotatorDirection.Right: return Vector3.right;
                case RotatorDirection.Left: return Vector3.left;
                case RotatorDirection.Down: return Vector3.down;
                case RotatorDirection.Back: return Vector3.back;
                case RotatorDirection.None: return Vector3.zero;
                // Any unlisted enum value yields no rotation rather than an error.
                default: return Vector3.zero;
            }
        }

        /// <summary>
        /// Inspector edits to either directionID (legacy) or rotatorDirection
        /// (new) refresh the flat direction vector so the change is visible
        /// without entering Play mode.
        /// </summary>
        private void OnValidate()
        {
            RecomputeRotationDirection();
        }

        /// <summary>
        /// Legacy entry point taking an int direction ID.
        /// </summary>
        public void UpdateRotationDirection(int rotationDirectionID)
        {
            // Stores the ID even when the enum system is active, but it only takes effect while
            // useOldIDSystem is true.
            directionID = rotationDirectionID;
            RecomputeRotationDirection();
        }

        /// <summary>
        /// Entry point for the enum-based system. Switching to a
        /// different direction resets the local rotation to baseLocalRotation;
        /// applying the same direction repeatedly does not reset it.
        /// </summary>
        public void UpdateRotationDirection(RotatorDirection newDirection)
        {
            // In legacy mode enum requests are ignored entirely, including the rotation reset.
            if (useOldIDSystem) return;

            // Nullable comparison: the first call always resets, because the stored value starts
            // out null.
            if (activeRotatorDirection != newDirection)
            {
                transform.localRotation = baseLocalRotation;
            }

            rotatorDirection = newDirection;
            activeRotatorDirection = newDirection;

            RecomputeRotationDirection();
        }


        void ObjectRotationStop()
        {
            isRotationActive = false;
        }

        void ObjectRotationStart()
        {
            isRotationActive = true;
        }

        public void SetRotationOnOff(bool status)
        {
            isRotationActive = status;
        }

        public float GetRotationSpeedDirection()
        {
            return rotatingSpeed;
        }

        public float SetRotationSpeed(float rotSpeedDir)
        {
            return rotatingSpeed = rotSpeedDir;
        }

        void Update()
        {
            if (!isRotationActive) return;

            // Euler degrees per second, e.g. up times 100 turns 100 degrees a second around the
            // local Y axis.
            transform.Rotate(
                objectsRotationDirection * Time.deltaTime * rotatingSpeed
            );
        }
    }
}
