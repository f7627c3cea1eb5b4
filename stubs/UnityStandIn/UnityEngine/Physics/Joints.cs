// Stand-in for UnityEngine (physics module): joints keep their settings; with no simulation they never
// pull, swing or break.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct JointSpring
    {
        public float spring;
        public float damper;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public float breakForce { get; set; } = Mathf.Infinity;
        public float breakTorque { get; set; } = Mathf.Infinity;
        public bool enableCollision { get; set; }
    }

    public class HingeJoint : Joint
    {
        public JointSpring spring { get; set; }
        public bool useSpring { get; set; }
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
    }

    public class FixedJoint : Joint { }
}
