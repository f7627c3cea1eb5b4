// Stand-in for UnityEngine.AI (AI/navigation module): NavMeshAgent keeps its settings and destination;
// no navigation mesh is baked or walked, so the agent does not move by itself.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        private Vector3 _destination;
        public bool SetDestination(Vector3 target) { _destination = target; return true; }
    }
}
