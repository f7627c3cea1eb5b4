using UnityEngine;

// The Bohr model's energy bolt: a LineRenderer beam from a source to a target, shown for a given
// time when an electron absorbs energy.
namespace DalnoTo
{
    [RequireComponent(typeof(LineRenderer))]
    public class EnergyBolt3D : MonoBehaviour
    {
        private LineRenderer _lr;
        private float _hideAt = -1f;

        public bool IsFiring => _hideAt >= 0f;

        private void Awake()
        {
            Cache();
            if (!IsFiring) _lr.enabled = false;
        }

        private void Cache()
        {
            if (_lr == null) _lr = GetComponent<LineRenderer>();
        }

        /// <summary>Shows the beam from `from` to `to` (world space) for `seconds`.</summary>
        public void Fire(Vector3 from, Vector3 to, float seconds)
        {
            Cache();
            _lr.useWorldSpace = true;
            _lr.positionCount = 2;
            _lr.SetPosition(0, from);
            _lr.SetPosition(1, to);
            _lr.enabled = true;
            _hideAt = Time.time + Mathf.Max(0f, seconds);
        }

        public void StopFiring()
        {
            Cache();
            _lr.enabled = false;
            _hideAt = -1f;
        }

        private void Update()
        {
            if (IsFiring && Time.time >= _hideAt) StopFiring();
        }
    }
}
