using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Shows the frame only while at least one object in myObjs is active in the hierarchy. Null
    /// entries throw.
    /// </summary>
    public class FrameActivator : MonoBehaviour
    {
        public GameObject[] myObjs;
        public GameObject myFrame;

        // Update is called once per frame
        void Update()
        {
            bool aGameObjectIsActive = false;

            // Check if any GameObject in the array is active
            foreach (GameObject obj in myObjs)
            {
                if (obj.activeInHierarchy)
                {
                    aGameObjectIsActive = true;
                    break; // No need to check further if at least one is active
                }
            }

            // Enable or disable the frame based on the result
            myFrame.SetActive(aGameObjectIsActive);
        }
    }
}
