using UnityEngine;
using UnityEngine.EventSystems; // UI ড্র্যাগ পাওয়ার জন্য
using System.Collections;
using _TALTANOR.Script.Chemistry.Module1;

namespace _SSC.Script.Chemistry.Module1
{
    // এটি একটি ডাইনামিক অ্যান্টাসিড ড্র্যাগ-এন্ড-ড্রপ স্ক্রিপ্ট (Canvas UI)
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasGroup))]
    public class AntacidDragDrop : MonoBehaviour,
        IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("--- Settings ---")]
        public string dropZoneTag = "DropZone";
        public float returnSpeed = 10f;

        /// <summary>
        /// The name is matched in lower case and checked in order magnesium, alumin, calcium; the
        /// first match wins.
        /// </summary>
        [Tooltip("true থাকলে GameObject-এর নামে \"magnesium\"/\"alumin\"/\"calcium\" শব্দ খুঁজে antacidType অটো-সেট করা হবে, যাতে ম্যানুয়ালি কিছু বেছে নেওয়া না লাগে। নামের সাথে না মিললে উপরের ম্যানুয়াল মান-ই থেকে যাবে।")]
        public bool autoDetectAntacidType = true;

        [Header("--- 🚨 NEW: আসল (Default) অবস্থান/স্কেল ---")]
        [Tooltip("true হলে Awake()-এ বর্তমান পজিশন/স্কেল অটোমেটিক ক্যাপচার হবে। false করলে নিচের দুটো ভ্যালু আপনি যা বসাবেন ঠিক তাই ব্যবহার হবে।")]
        public bool autoCaptureDefaults = true;
        [Tooltip("Reset করলে ট্যাবলেট এই anchoredPosition-এ ফিরে যাবে।")]
        public Vector2 startAnchoredPos;
        [Tooltip("Reset করলে ট্যাবলেট এই localScale-এ ফিরে যাবে।")]
        public Vector3 startLocalScale = Vector3.one;

        [Header("--- 🚨 NEW: মাইক্রোস্কোপিক বিক্রিয়ার জন্য ---")]
        [Tooltip("এই ট্যাবলেটটা আসলে কোন অ্যান্টাসিড। autoDetectAntacidType চালু থাকলে GameObject-এর নাম দেখে এটা অটো বসে যাবে।")]
        public AntacidType antacidType;

        [Header("--- References ---")]
        public StomachController stomach; // StomachController স্ক্রিপ্টটি এখানে সেট করুন
        public Camera mainCamera;

        // RectTransform হলো Canvas UI-এর অবজেক্টের কোঅর্ডিনেট
        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private bool isReturning = false;

        // একবার ড্রপ/গেলা হয়ে গেলে আর ড্র্যাগ/রিসেট করা যাবে না 
        // (না হলে প্লেয়ার Reset চাপার সাথে সাথে আবার বিক্রিয়া শুরু হয়ে যেত)
        private bool isConsumed = false;

        // Awake দেরিতে/OnEnable আগে শৃঙ্খলা চালালে সমস্যা হতে পারে, তাই lazy init
        private bool isInitialized = false;

        // Raycast বারবার allocate না করার জন্য একটা শেয়ার্ড বাফার
        private static readonly RaycastHit[] DropHits = new RaycastHit[16];

        void Awake()
        {
            EnsureInitialized();
        }

        /// <summary>
        /// Runs only once, on whichever call comes first: Awake, the start of a drag, or a reset.
        /// Later changes to the name or the transform are not picked up again.
        /// </summary>
        private void EnsureInitialized()
        {
            if (isInitialized) return;

            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }

            // Records the default position and scale only while still uninitialised, so a reset
            // after dragging does not overwrite them with the dragged pose.
            if (autoCaptureDefaults)
            {
                startAnchoredPos = rectTransform.anchoredPosition;
                startLocalScale = rectTransform.localScale;
            }

            if (mainCamera == null)
            {
                mainCamera = Camera.main;
            }

            // GameObject-এর নাম দেখে অ্যান্টাসিডের ধরন ঠিক করা
            if (autoDetectAntacidType)
            {
                string lowerName = gameObject.name.ToLowerInvariant();
                if (lowerName.Contains("magnesium"))
                {
                    antacidType = AntacidType.MagnesiumHydroxide;
                }
                else if (lowerName.Contains("alumin"))
                {
                    antacidType = AntacidType.AluminumHydroxide;
                }
                else if (lowerName.Contains("calcium"))
                {
                    antacidType = AntacidType.CalciumCarbonate;
                }
            }

            isInitialized = true;
        }

        // Hierarchy-তে বসানোর সময় যদি অনিচ্ছাকৃতভাবে Start Position বদলায়,
        // এই ContextMenu দিয়ে আপনি একবার ক্লিক করলেই বর্তমান পজিশন/স্কেল ডিফল্ট হিসেবে lock হয়ে যাবে
        [ContextMenu("🔒 Lock Current Position/Scale As Default")]
        private void LockCurrentAsDefault()
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            startAnchoredPos = rectTransform.anchoredPosition;
            startLocalScale = rectTransform.localScale;
            // Marking it initialised stops a later EnsureInitialized from overwriting the values
            // locked here.
            isInitialized = true;
        }

        // এই ফাংশনটি তখনই কাজ করবে যখন ড্র্যাগের পর ট্যাবলেট ভুল জায়গায় ছাড়া হবে
        void Update()
        {
            if (isReturning && !isConsumed)
            {
                // ধীরে ধীরে 'startAnchoredPos'-এ ফেরত আসবে
                rectTransform.anchoredPosition = Vector2.Lerp(rectTransform.anchoredPosition, startAnchoredPos, Time.deltaTime * returnSpeed);

                // Lerp only approaches the target and never reaches it exactly. Within 1 unit it
                // snaps to the target and stops; at 60 fps with returnSpeed 10, each frame closes
                // about a sixth of the gap.
                if (Vector2.Distance(rectTransform.anchoredPosition, startAnchoredPos) < 1f)
                {
                    rectTransform.anchoredPosition = startAnchoredPos;
                    isReturning = false;
                }
            }
        }

        // ================= ড্র্যাগ-এন্ড-ড্রপ ফাংশন =================

        public void OnBeginDrag(PointerEventData eventData)
        {
            EnsureInitialized();
            if (isConsumed) return;
            isReturning = false; // ড্র্যাগ শুরু হওয়ার সাথে সাথে রিটার্ন বন্ধ হবে
            // Lets raycasts pass through the tablet while it is dragged, so the pointer can hit
            // whatever lies underneath.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 0.8f; // একটু ট্রান্সপারেন্ট করবে
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isConsumed) return;
            // পয়েন্টারের পজিশন অনুযায়ী UI সরে যাবে 
            transform.position = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isConsumed) return;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.alpha = 1f;

            // ট্যাবলেট যে স্ক্রিন পজিশনে ড্রপ করা হয়েছে, সেখান থেকে 3D Ray পাঠানো
            if (stomach != null && stomach.currentState == StomachController.State.Acidic)
            {
                Ray ray = mainCamera.ScreenPointToRay(eventData.position);
                if (TryGetDropZoneHit(ray, out RaycastHit zoneHit))
                {
                    // গিলে ফেলার অ্যানিমেশন শুরু করা হলো
                    StartCoroutine(SwallowTabletRoutine(zoneHit.point));
                    return;
                }
            }

            // যদি ট্যাবলেট ভুল জায়গায় (শেল্ফে/শূন্যে) ড্রপ করা হয়,
            // Update() অটোমেটিক Default Pos-এ ফেরত আনবে
            isReturning = true;
        }

        // সব DropZone hit-এর মধ্যে সবচেয়ে কাছেরটি নেওয়া হয়
        private bool TryGetDropZoneHit(Ray ray, out RaycastHit zoneHit)
        {
            zoneHit = default;
            bool found = false;
            // Results go into a shared static buffer, so at most 16 hits are read and the array is
            // not thread-safe to use. RaycastNonAlloc does not return hits in order, so the loop
            // picks the nearest one.
            int count = Physics.RaycastNonAlloc(ray, DropHits);
            for (int i = 0; i < count; i++)
            {
                // Hits whose collider lacks the drop-zone tag are ignored.
                if (!DropHits[i].collider.CompareTag(dropZoneTag)) continue;
                if (!found || DropHits[i].distance < zoneHit.distance)
                {
                    zoneHit = DropHits[i];
                    found = true;
                }
            }
            return found;
        }

        // ড্রপ হওয়ার পর ছোট হয়ে হাইড হয়ে যাওয়ার অ্যানিমেশন
        private IEnumerator SwallowTabletRoutine(Vector3 hitPoint3D)
        {
            // Setting this first blocks any further drag and the Update return while the shrink is
            // running.
            isConsumed = true;

            Vector3 startScale = rectTransform.localScale;

            // ১. ছোট হতে থাকবে (যেভাবে পানিতে সুন্দর করে মিলে যায়)
            float elapsed = 0f;
            float duration = 0.4f;
            // The last frame can overshoot with progress above 1. Lerp clamps it, so the final
            // scale is zero.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float progress = elapsed / duration;

                // স্কেল কমতে থাকা
                rectTransform.localScale = Vector3.Lerp(startScale, Vector3.zero, progress);

                yield return null;
            }

            // বিক্রিয়া ফায়ার করা
            stomach.TriggerNeutralization(antacidType);

            // ২. আর রেন্ডার করার দরকার নেই
            gameObject.SetActive(false);
        }

        // ================= Reset ফাংশন =================
        public void ResetTablet()
        {
            EnsureInitialized();

            // চলমান অ্যানিমেশন বন্ধ করা
            StopAllCoroutines();

            // আবার ডিফল্ট অবস্থা সেট করে আনা
            isConsumed = false;
            isReturning = false;

            // The tablet must be reactivated before it is repositioned, because a swallowed tablet
            // was left inactive.
            gameObject.SetActive(true);

            rectTransform.anchoredPosition = startAnchoredPos;
            rectTransform.localScale = startLocalScale;
            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;
        }
    }
}
