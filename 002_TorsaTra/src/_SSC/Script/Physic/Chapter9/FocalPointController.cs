/*
 * Maps one slider value to the X position of one transform and the X scale of another, leaving
 * their other axes untouched. Start subscribes UpdateObjects to the slider, so nothing moves until
 * the slider first changes.
 */
namespace _SSC.Script.Physic.Chapter9
{
    using UnityEngine;
    using UnityEngine.UI;
    
    public class FocalPointController : MonoBehaviour
    {
        [Header("Objects to Control")] public Transform positionObject;
        public Transform scaleObject;
        [SerializeField] private Slider focalSlider;

        [Header("Position Settings")] public float minXPosition = -5f;
        public float maxXPosition = 5f;

        [Header("Scale Settings")] public float minXScale = 1f;
        public float maxXScale = 5f;

        private void Start()
        {
            focalSlider.onValueChanged.AddListener((_ => UpdateObjects(focalSlider.value)));
        }

        private void UpdateObjects(float value)
        {
            // Update position (X-axis only)
            if (positionObject != null)
            {
                var pos = positionObject.position;
                // Mathf.Lerp clamps its t to 0..1, so only slider values in that range give
                // distinct results. For example, 0.5 gives x = 0 with the default -5..5 range and
                // a scale of 3 with 1..5.
                pos.x = Mathf.Lerp(minXPosition, maxXPosition, value);
                positionObject.position = pos;
            }

            // Update scale (X-axis only)
            if (scaleObject != null)
            {
                var scl = scaleObject.localScale;
                scl.x = Mathf.Lerp(minXScale, maxXScale, value);
                scaleObject.localScale = scl;
            }
        }
    }
}
