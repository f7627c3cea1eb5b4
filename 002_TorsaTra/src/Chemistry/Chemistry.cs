/*
 * Collects small per-frame scene behaviours: visibility toggles, looping transforms, camera
 * placement, IK posing and camera-to-UI rendering. Most of them poll state in Update and push it
 * into GameObjects every frame, so what they do follows their inspector references rather than
 * events. Some share state: SnapTrigger sets the static GrabbableObject.MoveStop and then raises a
 * LiquidFillController_3's fillLevel, which ion_Text_Enable reads to show its Reaction object,
 * while paperChromatography eases the same controller type's bottom and middle colors.
 * TorchButtonTouch and getMango both drive an IKHandler's weight toward 0 or 1 and act when it
 * crosses a threshold.
 */
using System;
using DG.Tweening;
using TMPro;
using Unity.Burst.Intrinsics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Chemistry
{
    /// <summary>
    /// Reveals elements one per interval in array order, then after one more interval hides them
    /// all and starts over. With 3 elements and interval 1, ticks 1 to 3 enable elements 0 to 2,
    /// tick 4 only sets allEnabled, and tick 5 hides everything, so one cycle spans Length + 2
    /// intervals.
    /// </summary>
    public class LoopElements : MonoBehaviour
    {
        public GameObject[] elements;
        public float interval = 1.0f;

        /// <summary>
        /// Next element to enable; only used while allEnabled is false.
        /// </summary>
        int currentIndex = 0;
        bool allEnabled = false;
        float timer;

        /// <summary>
        /// Hides every element so the first reveal starts from an empty set; null entries are
        /// skipped here and in Update.
        /// </summary>
        void Start()
        {
            foreach (GameObject obj in elements)
            {
                if (obj != null) obj.SetActive(false);
            }
        }

        void Update()
        {
            timer += Time.deltaTime;

            if (timer >= interval)
            {
                // Resetting to zero rather than subtracting interval drops any overshoot, so on
                // slow frames the ticks drift later.
                timer = 0f;

                if (!allEnabled)
                {

                    if (currentIndex < elements.Length)
                    {
                        if (elements[currentIndex] != null)
                            elements[currentIndex].SetActive(true);

                        currentIndex++;
                    }
                    else
                    {
                        // This tick enables nothing, which keeps the last element visible for a
                        // full interval before everything is hidden.
                        allEnabled = true;
                        currentIndex = 0;
                    }
                }
                else
                {
                    foreach (GameObject obj in elements)
                    {
                        if (obj != null) obj.SetActive(false);
                    }

                    allEnabled = false;
                    currentIndex = 0;
                }
            }
        }

    }

    /// <summary>
    /// Keeps room active exactly while at least one topic is active in the hierarchy, re-checked
    /// every frame.
    /// </summary>
    public class RoomEnable : MonoBehaviour
    {
        public GameObject[] topics;
        public GameObject room;

        void Update()
        {
            // A missing room or a null array leaves room's state unchanged, whereas an empty array
            // counts as none active and hides room.
            if (!room || topics == null)
                return;

            bool anyActive = false;

            for (int i = 0; i < topics.Length; i++)
            {
                if (topics[i] != null && topics[i].activeInHierarchy)
                {
                    anyActive = true;
                    // One active topic is enough, so the scan stops at the first.
                    break;
                }
            }

            room.SetActive(anyActive);
        }
    }

    /// <summary>
    /// Spins the object at speed degrees per second about each flagged local axis.
    /// </summary>
    public class RotateAxisSpeed : MonoBehaviour
    {
        public float speed;

        public bool x;
        public bool y;
        public bool z;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Each flagged axis is its own Rotate call in x, y, z order and in local space, since
            // no Space is given; with several flags set the result depends on that order.
            if (x) transform.Rotate(Vector3.right * speed * Time.deltaTime);
            if (y) transform.Rotate(Vector3.up * speed * Time.deltaTime);
            if (z) transform.Rotate(Vector3.forward * speed * Time.deltaTime);
        }
    }




    /// <summary>
    /// Pulses localScale back and forth between minScale and maxScale.
    /// </summary>
    public class ScaleLooper : MonoBehaviour
    {
        public Vector3 minScale = Vector3.one;
        public Vector3 maxScale = Vector3.one * 2f;
        public float speed = 1f;

        void Update()
        {
         
            // PingPong maps time to 0, then 1, then back to 0; with speed 1 at Time.time 1.5 it
            // returns 0.5, so with the default scales the result is (1.5, 1.5, 1.5). A full cycle
            // lasts 2 / speed seconds.
            float time = Mathf.PingPong(Time.time * speed, 1f);
            transform.localScale = Vector3.Lerp(minScale, maxScale, time);
        }
    }




    /// <summary>
    /// While a held GrabbableObject stays inside this trigger it is pinned to snapTarget, and while
    /// the static MoveStop flag is set the linked liquid fills.
    /// </summary>
    public class SnapTrigger : MonoBehaviour
    {
        public Transform snapTarget;
        public LiquidFillController_3  LiquidFillController;

        private void OnTriggerStay(Collider other)
        {
            {
                // Get the GrabbableObject component directly from the collided object
                GrabbableObject grabbableObject = other.GetComponent<GrabbableObject>();
                // IsGrabbed forwards to IsBeingGrabbed, so an object inside the trigger that is
                // not being held is neither snapped nor sets the flag.
                if (grabbableObject != null && IsGrabbed(grabbableObject))
                {
                    // Only a held grabbable sets the static flag; its release clears it again.
                    GrabbableObject.MoveStop = true;
                    // Snap position and rotation
                    other.transform.position = snapTarget.position;
                    // Position and rotation are overwritten on every physics step the contact
                    // lasts, which keeps the object held at the target.
                    other.transform.rotation = snapTarget.rotation;


                }

               
            }
        }

        void Update()
        {
            // Filling is per frame, not per second: at 0.001 per frame it takes about 1000 frames
            // to go from 0 to 1, so it is faster at higher frame rates. Nothing is added once
            // fillLevel reaches 1.
            if(LiquidFillController.fillLevel < 1)
            {
                if (GrabbableObject.MoveStop)
                {
                    LiquidFillController.fillLevel += 0.001f;
                }

            }
        }

        // Method to check if the object is being held by an interactor
        private bool IsGrabbed(GrabbableObject grabbable)
        {
            return grabbable.IsBeingGrabbed();
        }
    }

    /// <summary>
    /// Radio-style highlight: a click paints every image in allImage regularColor and then this
    /// object's own Image selectedColor.
    /// </summary>
    public class buttonColorUpdate : MonoBehaviour
    {
        public Color regularColor;
        public Color selectedColor;
        public Image[] allImage;
        Image myImage;
        Button button;
   

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            // Requires an Image and a Button on this same GameObject; the click listener is
            // registered once here.
            myImage = GetComponent<Image>();
            button = GetComponent<Button>();
            button.onClick.AddListener(myClick);
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public void myClick()
        {
           foreach(Image image in allImage)
            {
                image.color = regularColor;
            }

            // Runs after the loop, so this image ends up selected even when it is also listed in
            // allImage.
            myImage.color = selectedColor;
        }
    }

    /// <summary>
    /// Two independent calls: Enable activates allEnable and Disable deactivates allDisable.
    /// Neither touches the other list, and null entries are skipped.
    /// </summary>
    public class EnableDisable : MonoBehaviour
    {
        public GameObject[] allEnable;
        public GameObject[] allDisable;

        public void Enable()
        {
            foreach(GameObject G in allEnable)
            {
                if (G != null)
                    G.SetActive(true);
            }
        }

        public void Disable()
        {
            foreach (GameObject G in allDisable)
            {
                if (G != null)
                    G.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows ColorIndicatorText while the liquid's topColor is near myColor, and Reaction while
    /// fillLevel is above 0.35, both checked every frame.
    /// </summary>
    public class ion_Text_Enable : MonoBehaviour
    {
        public LiquidFillController_3 LiquidFillController_3;
        public Color myColor;
        public GameObject ColorIndicatorText;
        public GameObject Reaction;
        public float colorDiff;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            colorDiff = ColorDistance(myColor, LiquidFillController_3.topColor);
            // The 0.1 threshold sits on a scale whose maximum is about 1.732 (black to white). For
            // example, myColor (1,0,0) against topColor (0.95,0.05,0) gives about 0.071, so the
            // text is shown.
            if(colorDiff < 0.1f) ColorIndicatorText.SetActive(true);
            else ColorIndicatorText.SetActive(false);

            if(LiquidFillController_3.fillLevel > 0.35f) Reaction.SetActive(true);
            else Reaction.SetActive(false);

        }


        /// <summary>
        /// Straight-line distance in RGB that ignores alpha, so colors that differ only in
        /// transparency count as equal.
        /// </summary>
        float ColorDistance(Color a, Color b)
        {
            float r = a.r - b.r;
            float g = a.g - b.g;
            float bl = a.b - b.b;
            return Mathf.Sqrt(r * r + g * g + bl * bl);
        }
    }

    /// <summary>
    /// Animates in two stages on the LiquidFillController_3 attached to the same object: the bottom
    /// color eases toward BottomEndColor, and only once it is close does the middle color ease
    /// toward MiddleEndColor.
    /// </summary>
    public class paperChromatography : MonoBehaviour
    {
        public Color MiddleStartColor;
        public Color MiddleEndColor;
        public Color BottomStartColor;
        public Color BottomEndColor;
        LiquidFillController_3 LiquidFillController_3;
        public float colorDiff;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            LiquidFillController_3 = GetComponent<LiquidFillController_3>();
        }

        // Update is called once per frame
        void Update()
        {
            // A Lerp with t = deltaTime * 0.2 closes a fixed fraction of the remaining gap each
            // frame (about 0.33% at 60 fps). This is an exponential approach that never lands
            // exactly on the target.
            LiquidFillController_3.bottomColor = Color.Lerp
                (LiquidFillController_3.bottomColor, BottomEndColor, Time.deltaTime * 0.2f);


            colorDiff = ColorDistance(LiquidFillController_3.bottomColor, BottomEndColor);

            // Stage gate: the middle color does not move until the bottom is within 0.1 of its end
            // color, which is why the bottom never needs to reach that color exactly.
            if(colorDiff < 0.1f)
            {
                LiquidFillController_3.middleColor = Color.Lerp
                  (LiquidFillController_3.middleColor, MiddleEndColor, Time.deltaTime * 0.2f);
            }
        }

        float ColorDistance(Color a, Color b)
        {
            float r = a.r - b.r;
            float g = a.g - b.g;
            float bl = a.b - b.b;
            return Mathf.Sqrt(r * r + g * g + bl * bl);
        }

        /// <summary>
        /// Restores both start colors; the bottom then eases again, and the middle waits until the
        /// bottom is once more within 0.1 of its end.
        /// </summary>
        public void Reset()
        {
            LiquidFillController_3.middleColor = MiddleStartColor;
            LiquidFillController_3.bottomColor = BottomStartColor;
        }
    }

    /// <summary>
    /// SetPos copies pos's world position and rotation onto myCamera in one step, with no
    /// transition.
    /// </summary>
    public class rutherfordCameraPosition : MonoBehaviour
    {
        public Transform pos;
        public Camera myCamera;
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        public void SetPos()
        {
            myCamera.transform.position = pos.position;
            myCamera.transform.rotation = pos.rotation;
        }
    }

    /// <summary>
    /// Shuttles the object between pointA and pointB at speed units per second.
    /// </summary>
    public class MoveBetweenTwoPoints : MonoBehaviour
    {
        public Transform pointA; // Starting position
        public Transform pointB; // Ending position

        public float speed = 1.0f; // Movement speed

        private Vector3 target;

        /// <summary>
        /// The first leg heads to pointB; target keeps a copy of that position as it was at this
        /// moment.
        /// </summary>
        void Start()
        {
            // Set the initial target to point B
            target = pointB.position;
        }

        /// <summary>
        /// Arrival counts within 0.01 units. The next target is chosen by comparing against
        /// pointA's current position, so if pointA has moved since target was set, the object heads
        /// to pointA again.
        /// </summary>
        void Update()
        {
            // Move towards the target position
            transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);

            // Check if the object has reached the target
            if (Vector3.Distance(transform.position, target) < 0.01f)
            {
                // Switch the target to the other point
                target = target == pointA.position ? pointB.position : pointA.position;
            }
        }
    }


    /// <summary>
    /// Applies optional IK goals on each IK pass, with one weight per limb shared by position and
    /// rotation.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class SimpleIKController : MonoBehaviour
    {
        [Header("IK Targets (Optional)")]

        public Transform leftHandTarget;
        public Transform rightHandTarget;
        public Transform lookTarget;
        public Transform leftFootTarget;
        public Transform rightFootTarget;

        [Header("IK Weights")]
        [Range(0, 1)] public float leftHandWeight = 1f;
        [Range(0, 1)] public float rightHandWeight = 1f;
        [Range(0, 1)] public float lookAtWeight = 1f;
        [Range(0, 1)] public float leftFootWeight = 1f;
        [Range(0, 1)] public float rightFootWeight = 1f;

        private Animator animator;

        void Start()
        {
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Unity calls this only for animator layers that have IK Pass enabled. A null target skips
        /// that goal, so this component does not set its weights.
        /// </summary>
        void OnAnimatorIK(int layerIndex)
        {
            if (animator == null) return;

            // Look At
            if (lookTarget != null)
            {
                // Only the overall look weight is given; body, head and eye weights take the
                // overload's defaults.
                animator.SetLookAtWeight(lookAtWeight);
                animator.SetLookAtPosition(lookTarget.position);
            }

            // Left Hand
            if (leftHandTarget != null)
            {
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, leftHandWeight);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, leftHandWeight);
                animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandTarget.position);
                animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandTarget.rotation);
            }

            // Right Hand
            if (rightHandTarget != null)
            {
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, rightHandWeight);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, rightHandWeight);
                animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandTarget.position);
                animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandTarget.rotation);
            }

            // Left Foot
            if (leftFootTarget != null)
            {
                animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, leftFootWeight);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, leftFootWeight);
                animator.SetIKPosition(AvatarIKGoal.LeftFoot, leftFootTarget.position);
                animator.SetIKRotation(AvatarIKGoal.LeftFoot, leftFootTarget.rotation);
            }

            // Right Foot
            if (rightFootTarget != null)
            {
                animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, rightFootWeight);
                animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, rightFootWeight);
                animator.SetIKPosition(AvatarIKGoal.RightFoot, rightFootTarget.position);
                animator.SetIKRotation(AvatarIKGoal.RightFoot, rightFootTarget.rotation);
            }
        }
    }


    /// <summary>
    /// Toggles myLight through a hand animation. ButtonPress starts easing the IKHandler weight
    /// toward 1; when it passes 0.99 the light flips, the label changes and the weight eases back
    /// toward 0.
    /// </summary>
    public class TorchButtonTouch : MonoBehaviour
    {
        public IKHandler IKHandler;
        public GameObject myLight;
        bool moveHand;

        [Header("Text")]
        public TMP_Text buttonText;
        public string buttonOff;
        public string buttonOn;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (moveHand)
            {
                // A Lerp by deltaTime * 2 only approaches 1, so the 0.99 check below is what ends
                // the reach. From 0 this takes about 136 frames, roughly 2.3 seconds at 60 fps.
                IKHandler.weight = Mathf.Lerp(IKHandler.weight, 1, Time.deltaTime * 2f);
            }
            else
            {
                IKHandler.weight = Mathf.Lerp(IKHandler.weight, 0, Time.deltaTime * 2f);
            }

            if (IKHandler.weight > 0.99f)
            {
                // Clearing moveHand here makes the weight start falling on the next frame.
                moveHand = false;

                if (myLight.activeInHierarchy)
                {
                    myLight.SetActive(false);
                    buttonText.text = buttonOn;
                }
                else
                {
                    myLight.SetActive(true);
                    buttonText.text = buttonOff;
                }

            }
        }


        public void ButtonPress()
        {
            moveHand = true;
        }
    }

    /// <summary>
    /// Loops a reach-and-pick cycle with no end: the IKHandler weight rises toward 1 while the
    /// mango shows on the tree, then falls toward 0 while it shows in the hand, and the look weight
    /// follows the same direction.
    /// </summary>
    public class getMango : MonoBehaviour
    {
        IKHandler IKHandler;

        bool grabbing;
        public GameObject MangoOnTree;
        public GameObject MangoOnHand;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            // Requires an IKHandler on the same GameObject. Because grabbing starts false, the
            // first frames ease downward unless the weight is already below 0.01.
            IKHandler = GetComponent<IKHandler>();

        }

        // Update is called once per frame
        void Update()
        {
            // Hysteresis: grabbing turns on below 0.01 and off above 0.99 and keeps its value in
            // between, so each direction runs to its end before reversing. Since Lerp only
            // approaches its target, these bands are what allow the switch.
            if (IKHandler.weight < 0.01f) grabbing = true;
            if (IKHandler.weight > 0.99f) grabbing = false;

            if (grabbing)
            {
                // At rate deltaTime, going from 0.01 to 0.99 takes about ln(99), roughly 4.6
                // seconds, at nearly any frame rate.
                IKHandler.weight = Mathf.Lerp(IKHandler.weight, 1f, Time.deltaTime * 1f);
                MangoOnTree.SetActive(true);
                MangoOnHand.SetActive(false);

               IKHandler.lookWeight = Mathf.Lerp(IKHandler.lookWeight, 1, Time.deltaTime);

            }
            else
            {
                IKHandler.weight = Mathf.Lerp(IKHandler.weight, 0f, Time.deltaTime * 1f);
                MangoOnTree.SetActive(false);
                MangoOnHand.SetActive(true);

                IKHandler.lookWeight = Mathf.Lerp(IKHandler.lookWeight, 0, Time.deltaTime);

            }
        }
    }

    /// <summary>
    /// Renders targetCamera into a 512x512 RenderTexture shown by rawImage, replaces it if it is no
    /// longer created, and releases it on destroy.
    /// </summary>
    public class CameraToRawImage : MonoBehaviour
    {
        public Camera targetCamera; // Assign the camera in the Inspector
        public RawImage rawImage;   // Assign the RawImage component in the Inspector
        RenderTexture renderTexture;

        void Start()
        {
            // If either reference is missing, setup stops and renderTexture stays null, so Update
            // does nothing and OnDestroy has nothing to release.
            if (targetCamera == null || rawImage == null)
            {
                Debug.LogError("Camera or RawImage not assigned!");
                return;
            }

            // Create a fixed 512x512 RenderTexture
            renderTexture = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32);

            // Set the camera's target texture to the render texture
            targetCamera.targetTexture = renderTexture;

            // Set the RawImage's texture to the render texture
            rawImage.texture = renderTexture;


            // These logs are diagnostics only. IsCreated can report false here because a
            // RenderTexture's GPU resource is created on first use, not in its constructor.
            Debug.Log("Render Texture Format: " + renderTexture.format);
            Debug.Log("Render Texture Width: " + renderTexture.width);
            Debug.Log("Render Texture Height: " + renderTexture.height);
            Debug.Log("Render Texture Is Created: " + renderTexture.IsCreated());

            // Check the camera and RawImage state.
            if (!targetCamera.enabled) Debug.LogWarning("Camera is disabled!");
            if (targetCamera.targetTexture == null) Debug.LogWarning("Camera target texture is null!");
            if (rawImage.texture == null) Debug.LogWarning("RawImage texture is null!");
        }

        void Update()
        {
            if (targetCamera != null && targetCamera.targetTexture != null && rawImage != null && rawImage.texture != null)
            {
                // Whenever IsCreated reports false, a fresh texture is built and assigned to both
                // the camera and the image; depth 0 means it has no depth buffer.
                if (!targetCamera.targetTexture.IsCreated())
                {
                    Debug.LogWarning("Target Texture was destroyed, recreating");
                    renderTexture = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32);
                    targetCamera.targetTexture = renderTexture;
                    rawImage.texture = renderTexture;
                }
            }
        }


        void OnDestroy()
        {
            if (renderTexture != null)
            {
                // Frees the GPU resource of whichever texture is current at destroy time.
                renderTexture.Release();
            }

        }
    }
}
