/*
 * Spreads a slider-chosen number of pooled ray objects evenly along the segment between two
 * points. Start builds the pool once, sizes the slider to 2..maxRays in whole steps, subscribes to
 * it and lays out the initial count. Later changes only toggle and move existing objects.
 */
namespace _SSC.Script.Physic.Chapter9
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class RaySpawner : MonoBehaviour
    {
        [Header("Settings")] public int maxRays = 20;
        public GameObject rayPrefab;
        public Transform startPoint;
        public Transform endPoint;

        [Header("UI Controls")] public Slider raySlider;

        private readonly List<GameObject> _rayPool = new List<GameObject>();

        private void Start()
        {
            // Pre-instantiate and edit the pool
            for (var i = 0; i < maxRays; i++)
            {
                // Pooled rays are children of this object, but their positions are set in world
                // space from startPoint and endPoint.
                var ray = Instantiate(rayPrefab, transform);
                ray.SetActive(false);
                _rayPool.Add(ray);
            }

            // Configure the slider range
            raySlider.minValue = 2; // can't spawn only 1 ray
            raySlider.maxValue = maxRays;
            raySlider.wholeNumbers = true;

            // Listen to slider changes
            raySlider.onValueChanged.AddListener(OnSliderValueChanged);

            // Initialize
            OnSliderValueChanged(raySlider.value);
        }

        private void OnSliderValueChanged(float value)
        {
            var count = (int)value;
            UpdateRays(count);
        }

        private void UpdateRays(int count)
        {
            for (var i = 0; i < _rayPool.Count; i++)
            {
                // The first count entries are spaced at t = i/(count-1). For count 3, t is 0, 0.5
                // and 1, so the ends land exactly on startPoint and endPoint; a count of 1 would
                // make t 0/0. Entries past count are hidden.
                if (i < count)
                {
                    // Activate the ray
                    _rayPool[i].SetActive(true);
                    // Compute the leading ratio
                    var t = (float)i / (count - 1);
                    // Change the ray's position
                    var pos = Vector3.Lerp(startPoint.position, endPoint.position, t);
                    // Set the position
                    _rayPool[i].transform.position = pos;
                }
                else
                {
                    _rayPool[i].SetActive(false);
                }
            }
        }
    }
}
