// Stand-in for UnityEngine (core module): Pose, a position with a rotation. Written from the scripts' calls.
namespace UnityEngine
{
    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;

        public Pose(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
    }
}
