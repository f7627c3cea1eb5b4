/*
 * Moves one molecule from a gas end toward a meet point along the tube axis, at its own random
 * speed and never past the fraction the front callback returns each frame, while it wobbles around
 * the axis and tumbles.
 */
using System;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// একেকটা অণু — gas end থেকে meet-এর দিকে টিউবের অক্ষ বরাবর এলোমেলো গতিতে এগোয়,
    /// তবে গ্যাসের front-এর বেশি যায় না; অক্ষের চারপাশে হালকা কাঁপে এবং নিজের চারদিকে ঘোরে।
    /// </summary>
    public class DiffusingMolecule : MonoBehaviour
    {
        private Vector3 _gasEnd, _meet, _axis;
        private Vector3 _e1, _e2;
        private float _radius, _alongSpeed, _along, _seed;
        private float _radialAmp;
        private Vector3 _tumble;
        private Func<float> _front;

        public void Init(Vector3 gasEnd, Vector3 meet, float tubeRadius,
                         float alongSpeed, Func<float> frontProvider)
        {
            _gasEnd = gasEnd;
            _meet = meet;
            _radius = tubeRadius;
            _front = frontProvider;
            _axis = (meet - gasEnd);
            float len = _axis.magnitude;
            _axis = len > 0.0001f ? _axis / len : Vector3.right;

            // World forward replaces world up when the axis is nearly vertical, so the cross
            // product never collapses; e1 and e2 then span the tube's cross-section.
            Vector3 helper = Mathf.Abs(_axis.y) < 0.9f ? Vector3.up : Vector3.forward;
            _e1 = Vector3.Normalize(Vector3.Cross(_axis, helper));
            _e2 = Vector3.Normalize(Vector3.Cross(_axis, _e1));

            // Speed is 30% to 110% of the given value; alongSpeed 0.1 gives 0.03 to 0.11 of the
            // tube length per second.
            _alongSpeed = alongSpeed * UnityEngine.Random.Range(0.3f, 1.1f);
            _along = UnityEngine.Random.Range(0f, 0.04f);
            _seed = UnityEngine.Random.Range(0f, 10f);
            _radialAmp = tubeRadius * UnityEngine.Random.Range(0.15f, 0.7f);
            _tumble = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(20f, 70f);
            Place();
        }

        private void Update()
        {
            // With no provider the front is 1; the clamp keeps _along between 0 and the front, so
            // a front that moves back pulls the molecule back with it.
            float front = _front != null ? Mathf.Clamp01(_front()) : 1f;
            _along = Mathf.Clamp(_along + _alongSpeed * Time.deltaTime, 0f, front);
            Place();
            transform.Rotate(_tumble * Time.deltaTime, Space.Self);
        }

        private void Place()
        {
            Vector3 axisPos = Vector3.Lerp(_gasEnd, _meet, _along);
            float t = Time.time + _seed;
            Vector3 radialJitter = (_e1 * Mathf.Sin(t * 1.9f) + _e2 * Mathf.Cos(t * 1.5f)) * _radialAmp;
            Vector3 axialJitter = _axis * Mathf.Sin(t * 3.1f) * (_radius * 0.05f);
            transform.position = axisPos + radialJitter + axialJitter;
        }
    }
}
