/*
 * Drags a UI hazard sign and accepts it only when it is released over an object with the matching
 * tag. A match hides the sign, shows the bottle's label and tells the HazardTestController; a miss
 * snaps the sign back. Once matched, drag events are ignored until ResetSign.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace _SSC.Script.Chemistry.Module4
{
    [RequireComponent(typeof(CanvasGroup))]
    public class DraggableSign : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("--- Matching Logic ---")]
        [Tooltip("এই সাইনটি কোন বোতলে বসবে তার ট্যাগ (যেমন: Bottle_Flammable)")]
        public string targetDropZoneTag; 
        [Tooltip("সঠিক বোতলে বসার পর বোতলের গায়ে যে লেবেলটি দৃশ্যমান হবে")]
        public GameObject bottleLabelToEnable; 

        private HazardTestController testController; 
        
        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private Vector2 startPos;
        private bool isMatched = false;

        void Start()
        {
            // Directly finding the controller in the scene
            testController = FindObjectOfType<HazardTestController>();
            
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
            startPos = rectTransform.anchoredPosition;
            
            if(bottleLabelToEnable != null) 
                bottleLabelToEnable.SetActive(false); 
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (isMatched) return;
            canvasGroup.alpha = 0.6f;
            // With raycast blocking off, the pointer raycast sees what lies under the sign, so
            // OnEndDrag reads the bottle and not the sign itself.
            canvasGroup.blocksRaycasts = false; 
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isMatched) return;
            // Setting the world position to pixel coordinates follows the pointer only where the
            // canvas's world units are screen pixels, as in a Screen Space Overlay canvas.
            rectTransform.position = Input.mousePosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isMatched) return;
            
            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;

            GameObject hoveredObject = eventData.pointerCurrentRaycast.gameObject;

            if (hoveredObject != null && hoveredObject.CompareTag(targetDropZoneTag))
            {
                isMatched = true;
                // isMatched stops a sign from reporting twice, so each sign adds one to the
                // controller's count.
                gameObject.SetActive(false); 
                
                if (bottleLabelToEnable != null) 
                    bottleLabelToEnable.SetActive(true);
                
                if (testController != null) 
                    testController.OnSignMatched(); 
            }
            else
            {
                rectTransform.anchoredPosition = startPos;
            }
        }
        
        public void ResetSign()
        {
            isMatched = false;
            gameObject.SetActive(true);
            // ResetSign can reach a sign whose Start never ran, since inactive signs are collected
            // too, and the null check covers that case.
            if(rectTransform != null) rectTransform.anchoredPosition = startPos;
            if(bottleLabelToEnable != null) 
                bottleLabelToEnable.SetActive(false);
        }
    }
}
