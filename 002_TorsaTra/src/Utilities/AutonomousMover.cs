/*
 * Moves an object back and forth in position, rotation and/or scale, with the work done by a
 * Burst-compiled transform job. In Start each mover captures its starting pose, picks a random
 * direction and speed, and registers with AutonomousMoverSystem. BuildJobData packs those values
 * into a MoverData entry. The job advances each entry's timeProgress, turns it into a 0-to-1
 * factor, writes the transform from the start pose plus that factor, and stores the entry back so
 * progress carries over to the next frame.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using Random = UnityEngine.Random;

namespace Utilities
{
    public class AutonomousMover : MonoBehaviour
    {
        /// <summary>
        /// The job tests these members by their integer values (PositionOnly 0 through All 6).
        /// Reordering or inserting members changes which channels each mode animates.
        /// </summary>
        public enum TransformMode
        {
            PositionOnly,
            RotationOnly,
            ScaleOnly,
            PositionAndRotation,
            PositionAndScale,
            RotationAndScale,
            All
        }
     
        [Header("Transformation Selection")]
        [SerializeField] private TransformMode movementMode;

        [Header("Target Settings")]
        [Tooltip("Optional: Explicit positions to move between. If empty, uses self starting position.")]
        [SerializeField] private List<Vector3> customTargets = new List<Vector3>();

        [Header("Axis Control (Wiggle Filters)")]
        [SerializeField] private bool affectX = true;
        [SerializeField] private bool affectY = false;
        [SerializeField] private bool affectZ = false;

        [Header("Speed & Intensity")]
        [SerializeField] private float minSpeed = 1f;
        [SerializeField] private float maxSpeed = 4f;
        [Tooltip("Distance for position, degrees for rotation, multiplier for scale.")]
        [SerializeField] private float amplitude = 5f;

        [Header("Smoothing")]
        [SerializeField] private bool useEaseInOut = true;

        [Header("Rendering")]
        [Tooltip("Keep MeshRenderer enabled and let Unity draw this object normally. Use when the shader does not support GPU instancing (e.g. jelly/wobble shaders). Transform is still Burst-accelerated.")]
        [SerializeField] private bool _useDirectRendering = false;

        // Cached start values
        private Vector3 startPosition;
        private Quaternion startRotation;
        private Vector3 startScale;

        // Pre-calculated movement seeds
        private Vector3 randomDirection;
        private float chosenSpeed;
        private bool _initialized;

        // Manager-facing property
        internal bool UseDirectRendering => _useDirectRendering;

        void Start()
        {
            // Capture initial transform state
            startPosition = transform.position;
            startRotation = transform.rotation;
            startScale = transform.localScale;

            // Generate specific randomized offset routes
            float rX = affectX ? Random.Range(-1f, 1f) : 0f;
            float rY = affectY ? Random.Range(-1f, 1f) : 0f;
            float rZ = affectZ ? Random.Range(-1f, 1f) : 0f;

            randomDirection = new Vector3(rX, rY, rZ);
            
            // Safety fall back if all axes turned off manually
            if (randomDirection != Vector3.zero)
            {
                randomDirection.Normalize();
            }

            chosenSpeed = Random.Range(minSpeed, maxSpeed);
            _initialized = true;
            AutonomousMoverSystem.Register(this);
        }
        
        /// <summary>
        /// On first activation OnEnable runs before Start. The flag keeps the mover from
        /// registering before its start values exist; Start makes that first registration itself.
        /// </summary>
        void OnEnable()
        {
            if (_initialized)
                AutonomousMoverSystem.Register(this);
        }

        void OnDisable() => AutonomousMoverSystem.Unregister(this);
        void OnDestroy() => AutonomousMoverSystem.Unregister(this);

        /// <summary>
        /// Copies the cached values into a struct for the job, converting Unity vectors to
        /// Mathematics types. timeProgress starts at 0, which gives factor 0 and so the start pose.
        /// Only the first entry of customTargets is used.
        /// </summary>
        internal MoverData BuildJobData()
        {
            return new MoverData
            {
                startPosition = new float3(startPosition.x, startPosition.y, startPosition.z),
                startRotation = new quaternion(startRotation.x, startRotation.y, startRotation.z, startRotation.w),
                startScale    = new float3(startScale.x, startScale.y, startScale.z),
                randomDirection = new float3(randomDirection.x, randomDirection.y, randomDirection.z),
                chosenSpeed     = chosenSpeed,
                timeProgress    = 0f,
                amplitude       = amplitude,
                mode            = (int)movementMode,
                affectX         = affectX,
                affectY         = affectY,
                affectZ         = affectZ,
                useEaseInOut    = useEaseInOut,
                hasCustomTarget = customTargets != null && customTargets.Count > 0,
                customTarget    = (customTargets != null && customTargets.Count > 0)
                    ? new float3(customTargets[0].x, customTargets[0].y, customTargets[0].z)
                    : float3.zero
            };
        }
    }

    [BurstCompile(CompileSynchronously = false)]
    internal struct AutonomousMoveJob : IJobParallelForTransform
    {
        /// <summary>
        /// Lets the job write back into Data; each Execute reads and writes only its own index i.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<MoverData> Data;

        [ReadOnly] public float DeltaTime;

        public void Execute(int i, TransformAccess t)
        {
            MoverData d = Data[i];
            d.timeProgress += DeltaTime * d.chosenSpeed;

            // Standard 0-to-1 loop translation via Mathematics SIMD
            float rawLoop = 1.0f - math.abs(math.fmod(d.timeProgress, 2.0f) - 1.0f);
            // rawLoop is a triangle wave with a period of 2: progress 0.5 gives 0.5, 1.0 gives 1,
            // 1.5 gives 0.5 and 2.0 gives 0. With chosenSpeed 2, one full out-and-back cycle takes
            // one second. Smoothstep then slows the motion near both ends.
            float transformFactor = d.useEaseInOut ? math.smoothstep(0f, 1f, rawLoop) : rawLoop;

            bool doPosition = d.mode == 0 || d.mode == 3 || d.mode == 4 || d.mode == 6;
            bool doRotation = d.mode == 1 || d.mode == 3 || d.mode == 5 || d.mode == 6;
            bool doScale    = d.mode == 2 || d.mode == 4 || d.mode == 5 || d.mode == 6;

            if (doPosition) ApplyPosition(ref t, ref d, transformFactor);
            if (doRotation) ApplyRotation(ref t, ref d, transformFactor);
            if (doScale)    ApplyScale(ref t, ref d, transformFactor);

            // Writing the copy back keeps the advanced timeProgress for the next frame.
            Data[i] = d;
        }

        private static void ApplyPosition(ref TransformAccess t, ref MoverData d, float factor)
        {
            float3 offset;
            // With a custom target, enabled axes lerp between the start position and the target,
            // and disabled axes stay at their start values; amplitude is not used. Otherwise,
            // direction (1,0,0), amplitude 5 and factor 0.5 place the object 2.5 units along X
            // from its start.
            if (d.hasCustomTarget)
            {
                offset = new float3(
                    d.affectX ? math.lerp(d.startPosition.x, d.customTarget.x, factor) : d.startPosition.x,
                    d.affectY ? math.lerp(d.startPosition.y, d.customTarget.y, factor) : d.startPosition.y,
                    d.affectZ ? math.lerp(d.startPosition.z, d.customTarget.z, factor) : d.startPosition.z
                );
            }
            else
            {
                offset = d.startPosition + (d.randomDirection * (d.amplitude * factor));
            }
            t.position = offset;
        }

        private static void ApplyRotation(ref TransformAccess t, ref MoverData d, float factor)
        {
            // Amplitude is read as degrees, scaled per axis by the random direction and the
            // factor, and applied after the start rotation. For example, amplitude 5 with
            // direction (1,0,0) at factor 1 tilts 5 degrees about X. With every axis off the
            // direction is zero, so the rotation stays at the start.
            float anglePercent = d.amplitude * factor;
            float3 spinAxis = d.randomDirection * anglePercent;
            t.rotation = math.mul(d.startRotation, quaternion.Euler(math.radians(spinAxis)));
        }

        private static void ApplyScale(ref TransformAccess t, ref MoverData d, float factor)
        {
            // Here amplitude acts as a tenth-scale multiplier: amplitude 5 at factor 1 gives 1.5
            // times the start scale on enabled axes, and factor 0 returns to the start scale.
            float scalePercent = 1.0f + (d.amplitude * factor * 0.1f);
            t.localScale = new float3(
                d.affectX ? d.startScale.x * scalePercent : d.startScale.x,
                d.affectY ? d.startScale.y * scalePercent : d.startScale.y,
                d.affectZ ? d.startScale.z * scalePercent : d.startScale.z
            );
        }
    }
}
