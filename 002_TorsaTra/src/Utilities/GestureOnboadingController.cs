/*
 * Moves a sprite back and forth around its starting position as a gesture hint, along X, Y or both
 * in turn. It hides its GameObject when clicked or after a set number of cycles. Start records the
 * start position and assigns the first sprite. Update then sends each frame to a handler that
 * advances a per-axis clock, turns it into an offset through GetValue and writes the position. A
 * cycle is counted when the offset comes back within 0.02 of centre after leaving it. In Both
 * mode, that return starts a centre pause and then switches axis, and only returns in the vertical
 * phase count.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utilities
{
    public class GestureOnboadingController : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Start always uses element 0, so it needs at least one sprite and a SpriteRenderer on
        /// this object.
        /// </summary>
        [SerializeField] Sprite[] onboardingGestureSprites;
        SpriteRenderer spriteRenderer;
        
        public enum SwingAxis
        {
            LeftRight,
            UpDown,
            Both
        }

        public enum MotionType
        {
            Sine,
            PingPong
        }

        [Header("Mode")]
        public SwingAxis swingAxis = SwingAxis.LeftRight;
        public MotionType motionType = MotionType.Sine;

        [Header("X (Left–Right) Motion")]
        public float xDistance = 1f;
        public float xSpeed = 1f;

        [Header("Y (Up–Down) Motion")]
        public float yDistance = 1f;
        public float ySpeed = 1f;

        [Header("Both Mode")]
        [Tooltip("Pause duration at center before switching axis")]
        public float centerPauseTime = 0.2f;

        [Header("Auto Disable")]
        public bool enableAutoDisable = false;
        /// <summary>
        /// Compared with completedCycles. Nothing resets that count, so it carries over if the
        /// object is enabled again.
        /// </summary>
        public int cyclesBeforeDisable = 3;

        [Header("Space")]
        public bool useLocalPosition = true;
        
        [Header("Interaction")]
        public bool disableOnClick = true;
        
        /// <summary>
        /// Captured once in Start. Every frame writes start plus offset, so any other change to the
        /// position is overwritten.
        /// </summary>
        private Vector3 startPosition;
        private float xTime;
        private float yTime;

        /// <summary>
        /// leftCenter is shared by all three modes and means the offset has been outside the centre
        /// window since the last count or pause.
        /// </summary>
        private float pauseTimer;
        private bool pausingAtCenter;
        private bool horizontalPhase = true;
        private bool leftCenter;

        private int completedCycles;

        void Start()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            startPosition = useLocalPosition ? transform.localPosition : transform.position;
            SetGestureIconBasedOnPlatform();
        }

        void SetGestureIconBasedOnPlatform()
        {
            spriteRenderer.sprite = onboardingGestureSprites[0];
        }
        
        void Update()
        {
            switch (swingAxis)
            {
                case SwingAxis.LeftRight:
                    HandleSingleAxisX();
                    break;

                case SwingAxis.UpDown:
                    HandleSingleAxisY();
                    break;

                case SwingAxis.Both:
                    HandleSequentialBoth();
                    break;
            }
        }

        // ---------------- LeftRight ----------------
        void HandleSingleAxisX()
        {
            // The clock grows without limit. In Sine mode the offset starts at 0, and sin crosses
            // zero every π/xSpeed seconds, so a cycle is counted twice per full sine period.
            xTime += Time.deltaTime;
            float value = GetValue(xTime, xSpeed, xDistance);
            SetPosition(startPosition + Vector3.right * value);
            // A cycle is counted each time the value comes back within 0.02 of centre after
            // having left it.
            CheckCycleCompletion(value);
        }

        // ---------------- UpDown ----------------
        void HandleSingleAxisY()
        {
            yTime += Time.deltaTime;
            float value = GetValue(yTime, ySpeed, yDistance);
            SetPosition(startPosition + Vector3.up * value);
            CheckCycleCompletion(value);
        }

        // ---------------- Both: 좌우 -> Center -> 상하 -> Center ----------------
        void HandleSequentialBoth()
        {
            if (pausingAtCenter)
            {
                pauseTimer += Time.deltaTime;
                // Holds the sprite at its start position for the whole pause.
                SetPosition(startPosition);

                // After the pause the axis flips and only the new axis's time resets, so it starts
                // from the centre (sin 0, or the PingPong midpoint).
                if (pauseTimer >= centerPauseTime)
                {
                    pauseTimer = 0f;
                    pausingAtCenter = false;

                    // 축 전환
                    horizontalPhase = !horizontalPhase;

                    // 새 축 진입 시 시간 초기화 (중앙에서 시작하도록)
                    if (horizontalPhase) xTime = CenterTime(xSpeed, xDistance);
                    else yTime = CenterTime(ySpeed, yDistance);
                }

                return;
            }

            if (horizontalPhase)
            {
                xTime += Time.deltaTime;
                float value = GetValue(xTime, xSpeed, xDistance);
                SetPosition(startPosition + Vector3.right * value);

                // Returns to centre in the horizontal phase start the pause but do not count as a
                // cycle.
                if (!IsAtCenter(value))
                    leftCenter = true;
                else if (leftCenter)
                    EnterCenterPause();
            }
            else
            {
                yTime += Time.deltaTime;
                float value = GetValue(yTime, ySpeed, yDistance);
                SetPosition(startPosition + Vector3.up * value);

                if (!IsAtCenter(value))
                {
                    leftCenter = true;
                }
                else if (leftCenter)
                {
                    EnterCenterPause();
                    // One cycle equals one horizontal sweep plus one vertical sweep.
                    completedCycles++;
                    CheckAutoDisable();
                }
            }
        }

        // ---------------- Utility ----------------
        float GetValue(float time, float speed, float distance)
        {
            // Sine starts at the centre and stays within ±distance. PingPong moves linearly at
            // speed units per second and starts at -distance, not at the centre.
            if (motionType == MotionType.Sine)
                return Mathf.Sin(time * speed) * distance;
            else
                return Mathf.PingPong(time * speed, distance * 2f) - distance;
        }

        float CenterTime(float speed, float distance)
        {
            // At time distance/speed, PingPong returns distance, and subtracting distance gives 0.
            // Sine is already at the centre at time 0.
            if (motionType == MotionType.PingPong && speed != 0f)
                return distance / speed;
            return 0f;
        }

        bool IsAtCenter(float value)
        {
            // The window is a fixed 0.02 regardless of distance, so the same tolerance applies to
            // large and small swings.
            return Mathf.Abs(value) < 0.02f;
        }

        void EnterCenterPause()
        {
            // Clears leftCenter so the next phase must move away from the centre before it can
            // end.
            pausingAtCenter = true;
            pauseTimer = 0f;
            leftCenter = false;
        }

        void CheckCycleCompletion(float value)
        {
            if (!IsAtCenter(value))
            {
                leftCenter = true;
            }
            else if (leftCenter)
            {
                leftCenter = false;
                completedCycles++;
                CheckAutoDisable();
            }
        }

        void CheckAutoDisable()
        {
            if (!enableAutoDisable) return;

            if (completedCycles >= cyclesBeforeDisable)
                DisableSelf();
        }

        void SetPosition(Vector3 pos)
        {
            if (useLocalPosition)
                transform.localPosition = pos;
            else
                transform.position = pos;
        }

        /// <summary>
        /// Needs a collider on this object. OnPointerClick needs an EventSystem with a raycaster
        /// that can hit the object.
        /// </summary>
        void OnMouseDown()
        {
            if (!disableOnClick) return;
            DisableSelf();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!disableOnClick) return;
            DisableSelf();
        }

        void DisableSelf()
        {
            // Clicks reach DisableSelf only when disableOnClick is on.
            if (!disableOnClick && !enableAutoDisable) return;
            // Deactivating the GameObject stops Update. Clocks and cycle counts keep their values
            // because nothing resets them.
            gameObject.SetActive(false);
        }
    }
}
