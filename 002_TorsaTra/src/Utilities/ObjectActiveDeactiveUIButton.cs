using UnityEngine;
using UnityEngine.UI;

namespace Utilities
{
    public class ObjectActiveDeactiveUIButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private GameObject[] objectToToggle;
        /// <summary>
        /// Holds the state applied on the next click. It flips after every click, so the first
        /// click sets the objects to the serialized value.
        /// </summary>
        [SerializeField] private bool isActive= true;
        private void Start()
        {
            // If you haven't assigned it in the Inspector, it'll look for one on this GameObject
            if (button == null)
            {
                button = GetComponent<Button>();
                if (button == null)
                {
                    Debug.LogError("Button component not found on " + gameObject.name);
                    return;
                }
            }

            // Remove any existing listeners to prevent duplicates
            button.onClick.RemoveListener(ToggleObjectsActiveStatus);
            // Add the ToggleObjectsActiveStatus method as a listener
            button.onClick.AddListener(ToggleObjectsActiveStatus);
        }

        private void ToggleObjectsActiveStatus()
        {
            for (int i = 0; i < objectToToggle.Length; i++)
            {
                if (objectToToggle[i] != null)
                {
                    // Null slots are skipped and logged, but they still share the single flip that
                    // happens at the end of the loop.
                    objectToToggle[i].SetActive(isActive);
                }
                else
                {
                    Debug.LogWarning("Object to toggle at index " + i + " is null in " + gameObject.name);
                }
            }
            isActive = !isActive;
        }
    }
}
