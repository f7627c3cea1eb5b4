using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// The hub position is set by writing CurrentPosIndex. Every frame it pushes that index and its
    /// destination to the agent, so other ways of changing the agent get overridden.
    /// </summary>
    public class ContentManager : MonoBehaviour
    {
        public int CurrentPosIndex;
        public MoveAgent MoveAgent;

     
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // An index outside pos throws here; myButtons sets it to sibling index + 1.
            MoveAgent.currentPosIndex = CurrentPosIndex;
            MoveAgent.agent.SetDestination(MoveAgent.pos[CurrentPosIndex].position);
     
        }
    }
}
