using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Keeps exactly one hub child active, the one matching the agent's current position index. Its
    /// children are collected at startup by sibling order.
    /// </summary>
    public class ManageHubObjects : MonoBehaviour
    {
        public GameObject[] hub;  // Public array to hold the GameObjects
        public int index;       // Public variable for active index
        public MoveAgent MoveAgent;

        void Start()
        {
            // Get all direct child GameObjects of "Hub"
            hub = new GameObject[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                hub[i] = transform.GetChild(i).gameObject;
            }

            // Ensure only one GameObject is active initially
            UpdateHubState();
        }

        void Update()
        {
            // The state is refreshed only when the index changes; UpdateHubState can be called
            // directly to force it.
            if (MoveAgent.currentPosIndex != index)
            {
                index = MoveAgent.currentPosIndex;
                UpdateHubState();
            }
            
        }

        public void UpdateHubState()
        {
            // Ensure index is within bounds
            if (index >= 0 && index < hub.Length)
            {
                // Activating the selected child before hiding the others means at least one child
                // is active at every moment.
                hub[index].SetActive(true); // Activate selected GameObject
                
                // Deactivate all others
                for (int i = 0; i < hub.Length; i++)
                {
                    if (i != index)
                    {
                        hub[i].SetActive(false);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Index out of bounds! No GameObject was activated.");
            }
        }
    }
}
