/*
 * Walks a NavMeshAgent through the pos waypoints and drives its walk animation. Start,
 * MoveToNextPosition and MoveToSpecificPosition set the destination. Update zeroes the agent's
 * speeds within 1 unit of the current waypoint and restores the speeds cached in Start when
 * farther away.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Chemistry
{
    public class MoveAgent : MonoBehaviour
    {
        public NavMeshAgent agent;  // Reference to NavMeshAgent
        public Transform[] pos;  // Array of destination points
        public int currentPosIndex = 0; // Index of the current destination

        public Animator anim;

        private float walkSpeed;
        private float rotationSpeed;

        void Start()
        {
            if (agent != null && pos.Length > 0)
            {
                // Set the initial destination when the game starts
                agent.SetDestination(pos[currentPosIndex].position);
            }

            // Cache original agent movement values
            walkSpeed = agent.speed;
            rotationSpeed = agent.angularSpeed;
        }

        void Update()
        {
            if (anim != null)
            {
                // Distance is measured from anim's transform, not the agent's; beyond 1 unit the
                // walk flag is on and the cached speeds apply.
                if (Vector3.Distance(anim.transform.position, pos[currentPosIndex].position) > 1)
                {
                    anim.SetBool("walk", true);
                    agent.speed = walkSpeed;
                    agent.angularSpeed = rotationSpeed;
                }
                else
                {
                    anim.SetBool("walk", false);
                    agent.speed = 0;
                    agent.angularSpeed = 0;
                }

            }
        }

        public void MoveToNextPosition()
        {
            if (pos.Length > 0)
            {
                // Wraps around: with 3 points, index 2 advances to 0.
                currentPosIndex = (currentPosIndex + 1) % pos.Length;
                agent.SetDestination(pos[currentPosIndex].position);
            }
        }

        public void MoveToSpecificPosition(int index)
        {
            // Out-of-range indices are ignored and leave the current destination unchanged.
            if (index >= 0 && index < pos.Length)
            {
                currentPosIndex = index;
                agent.SetDestination(pos[currentPosIndex].position);
            }
        }
    }

}
