using UnityEngine;

namespace LanleVo
{
    /// <summary>
    /// Slot that holds at most one DraggableObject at a time.
    /// </summary>
    public class Container : MonoBehaviour
    {
        public Transform CurrentObject { get; private set; }

        /// <summary>
        /// A different object already in the slot is sent home first; dropping the same object
        /// again only snaps and replays it.
        /// </summary>
        public void AddObject(Transform newObject)
        {
            // If there's already an object in the container (one dragged out since then no longer counts)
            if (IsOccupied() && CurrentObject != newObject)
            {
                // Reset the current object's position
                CurrentObject.GetComponent<DraggableObject>().ResetPosition();
            }

            // Update the current object to the new one
            CurrentObject = newObject;

            // Set the new object's position to match the container's position
            newObject.position = transform.position;
            // Assumes every placed object carries a DraggableObject; without one this throws.
            newObject.GetComponent<DraggableObject>().PlayAnimation();
        }

        public bool IsOccupied()
        {
            return CurrentObject != null && CurrentObject.position == transform.position;
        }
    }
}
