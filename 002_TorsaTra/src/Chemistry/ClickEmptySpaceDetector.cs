using UnityEngine;

namespace Chemistry
{
    public class ClickEmptySpaceDetector : MonoBehaviour
    {

        /// <summary>
        /// The Filter must sit on this same GameObject.
        /// </summary>
        private Filter Filter;


        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            Filter = GetComponent<Filter>();
        }

        private void OnEnable()
        {
            // OnEnable runs before Start, so Filter may still be unset here; OnClickEmptySpace
            // fetches it itself.
            OnClickEmptySpace();
        }
        

        // Update is called once per frame
        void Update()
        {
            if (Input.GetMouseButtonDown(0)) // Left mouse button
            {
                // Check if clicking over UI
                if (UnityEngine.EventSystems.EventSystem.current != null &&
                  UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    return; // ignore clicks over UI
                }

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // Only a raycast that hits no collider counts as empty space; any hit, even on a
                // non-interactive object, keeps the filter.
                if (!Physics.Raycast(ray))
                {
                    OnClickEmptySpace();
                }
            }
        }

        public void OnClickEmptySpace()
        {
            if (Filter == null)
            {
                Filter = GetComponent<Filter>();
            }

            // Throws if no Filter exists on this GameObject.
            Filter.TotalResetFilter();
        }
    }
}
