// Stand-in for UnityEngine (animation module): Animator keeps its parameters and the state that Play
// recorded, and advances that state's time over player-loop time at its speed. No controller or clip is
// evaluated, so nothing moves; a state with no clip lasts one second, as an empty state does.
using System;
using System.Collections.Generic;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float speed { get; internal set; }
        public float speedMultiplier { get; internal set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class Animator : Behaviour
    {
        private const float EmptyStateLength = 1f;
        private static readonly List<Animator> Live = new List<Animator>();
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private int _stateHash = Hash("Base Layer.Entry");
        private float _stateTime;

        public float speed { get; set; } = 1f;
        public bool isInitialized => isActiveAndEnabled;

        static Animator()
        {
            Engine.FrameTickers.Add(Tick);
            Engine.ResetHooks += () => Live.Clear();
        }
        public Animator() { Live.Add(this); }

        private static void Tick()
        {
            Live.RemoveAll(a => a.destroyed);
            foreach (var a in Live.ToArray())
                if (a.isActiveAndEnabled) a._stateTime += Time.deltaTime * a.speed;
        }

        public void SetTrigger(string name) => _parameters[name] = true;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && v is bool b && b;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(Hash(stateName.Contains(".") ? stateName : "Base Layer." + stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateNameHash != _stateHash || !float.IsNegativeInfinity(normalizedTime))
                _stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * EmptyStateLength;
            _stateHash = stateNameHash;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            fullPathHash = _stateHash, normalizedTime = _stateTime / EmptyStateLength, speed = 1f, speedMultiplier = 1f
        };
        // No controller is loaded, so the current state plays no clip.
        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) => clips.Clear();

        public void Update(float deltaTime) => _stateTime += deltaTime * speed;
        public void Rebind() { _parameters.Clear(); _stateHash = Hash("Base Layer.Entry"); _stateTime = 0f; }
        public void StopPlayback() { }

        // Inverse kinematics and look-at are applied by the animation pass, which does not run.
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }

        // A name's hash: CRC-32 of its UTF-8 bytes.
        private static int Hash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }
    }

    // The legacy Animation component.
    public class Animation : Behaviour
    {
        public void Stop() { }
    }
}
