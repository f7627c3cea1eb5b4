/*
 * Moves a camera between named framings. GoTo snapshots the camera's current position, rotation
 * and field of view, reads the framing's targets, and resets a 0–1 progress value. LateUpdate
 * advances that value by deltaTime over the duration and passes it through a cubic ease into
 * Apply. Framings come from the inspector list or AddFraming, and a framing's pose transform, when
 * set, overrides its stored position and euler angles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ixlatia.ChemSpeedrun.Util;

namespace Ixlatia.ChemSpeedrun.Interaction
{
    public class BenchCameraRig : MonoBehaviour
    {
        [Serializable]
        public class Framing
        {
            public string id;
            [Tooltip("Optional. If set, its position and rotation win over the values below.")]
            public Transform pose;
            public Vector3 position;
            public Vector3 euler;
            /// <summary>
            /// Read once when GoTo runs, so a pose that moves during the transition is not
            /// followed.
            /// </summary>
            public Vector3 Position => pose != null ? pose.position : position;
            public Quaternion Rotation => pose != null ? pose.rotation : Quaternion.Euler(euler);
            public float fieldOfView = 38f;
            [Tooltip("Seconds for the move. 0 = cut.")]
            public float duration = 0.9f;
        }

        [SerializeField] private Camera cam;
        [SerializeField] private List<Framing> framings = new List<Framing>();
        [SerializeField] private float defaultDuration = 0.9f;

        /// <summary>
        /// A value of 1 means idle; LateUpdate does nothing until GoTo resets it to 0.
        /// </summary>
        private float _t = 1f;
        private float _duration = 1f;
        private Vector3 _fromPos, _toPos;
        private Quaternion _fromRot, _toRot;
        private float _fromFov, _toFov;

        private void Awake()
        {
            if (cam == null) { cam = Camera.main; }
        }

        public Camera Camera => cam;

        public void SetCamera(Camera camera) { cam = camera; }

        public void AddFraming(string id, Vector3 position, Vector3 euler, float fieldOfView = 38f, float duration = 0.9f)
        {
            // Replaces any framing with the same id. Duplicates authored in the inspector are not
            // removed, and lookups take the first match.
            framings.RemoveAll(f => f.id == id);
            framings.Add(new Framing { id = id, position = position, euler = euler, fieldOfView = fieldOfView, duration = duration });
        }

        public void ClearFramings() { framings.Clear(); }

        public bool Has(string id) { return framings.Exists(f => f.id == id); }

        public void GoTo(string id)
        {
            // Falls back to Camera.main again and returns quietly if there is still no camera.
            if (cam == null) { cam = Camera.main; }
            if (cam == null) { return; }
            var f = framings.Find(x => x.id == id);
            if (f == null) { Debug.LogWarning("[BenchCameraRig] No framing '" + id + "'."); return; }

            // The start is the camera's current pose, so calling GoTo mid-move continues from the
            // in-between pose without a jump.
            _fromPos = cam.transform.position; _toPos = f.Position;
            _fromRot = cam.transform.rotation; _toRot = f.Rotation;
            _fromFov = cam.fieldOfView;        _toFov = f.fieldOfView;
            _duration = f.duration > 0f ? f.duration : defaultDuration;
            _t = 0f;
            // Cut: jumps straight to the end pose now; LateUpdate then stays idle because _t is
            // already 1.
            if (f.duration <= 0f) { _t = 1f; Apply(1f); }
        }

        private void LateUpdate()
        {
            if (_t >= 1f || cam == null) { return; }
            // With a 0.9 s duration at 60 fps, each frame adds about 0.0185, so the move takes
            // about 54 frames. Min clamps the last step to exactly 1.
            _t = Mathf.Min(1f, _t + Time.deltaTime / _duration);
            Apply(Ease.InOutCubic(_t));
        }

        /// <summary>
        /// k is the eased fraction. Position and field of view interpolate linearly, and rotation
        /// interpolates spherically between the snapshots.
        /// </summary>
        private void Apply(float k)
        {
            cam.transform.position = Vector3.Lerp(_fromPos, _toPos, k);
            cam.transform.rotation = Quaternion.Slerp(_fromRot, _toRot, k);
            cam.fieldOfView = Mathf.Lerp(_fromFov, _toFov, k);
        }
    }
}
