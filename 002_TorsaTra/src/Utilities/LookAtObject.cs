using UnityEngine;

namespace Utilities
{
    public class LookAtObject : MonoBehaviour
    {
        /// <summary>
        /// Each frame, turns this object to face lookTransform.
        /// </summary>
        [SerializeField] private Transform lookTransform;
        // Update is called once per frame
        private void Update()
        {
            transform?.LookAt(lookTransform);
        }
    }
}
