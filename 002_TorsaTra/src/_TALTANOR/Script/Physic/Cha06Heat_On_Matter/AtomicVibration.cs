using UnityEngine;
using UnityEngine.UI; // Required for Image component

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter
{
    /// <summary>
    /// Controls the vibration of atoms represented as UI Images and synchronizes their color with temperature.
    /// </summary>
    public class AtomicVibration : MonoBehaviour
    {
        /// <summary>
        /// Each entry's first child is expected to hold the Image that gets tinted. Entries may be
        /// null and are skipped.
        /// </summary>
        [Header("Setup")] public Transform[] atomParents;

        [Header("Vibration Settings")] public float baseVibrationSpeed = 20f;
        public float vibrationAmount = 10f;

        // Private per-atom data arrays
        private Vector3[] _initialPositions;
        private Image[] _childImages; // Stores references to the child's Image components
        private float _currentTempFactor;
        private float[] _randomPhases;

        private void Awake()
        {
            // Initialize arrays to hold data for each atom
            _initialPositions = new Vector3[atomParents.Length];
            // Initialize the array for the Image components
            _childImages = new Image[atomParents.Length];
            _randomPhases = new float[atomParents.Length];

            // Iterate through each atom cluster
            for (int i = 0; i < atomParents.Length; i++)
            {
                if (atomParents[i] == null)
                {
                    continue;
                }

                // Store the cluster's starting position
                _initialPositions[i] = atomParents[i].localPosition;

                // Generate a large random starting point for this atom's vibration pattern
                _randomPhases[i] = Random.Range(0f, 100f);

                // 2. CACHE THE IMAGE COMPONENT IN THE 1ST CHILD
                // We assume the 1st child holds the Image component to be colored.
                if (atomParents[i].childCount > 0)
                {
                    Image img = atomParents[i].GetChild(0).GetComponent<Image>();

                    if (img != null)
                    {
                        _childImages[i] = img;
                    }
                    else
                    {
                        Debug.LogWarning($"Warning: Child 1 of {atomParents[i].name} does not have an Image component.");
                    }
                }
            }
        }

        /// <summary>
        /// Updates the vibration pattern of the atoms each frame.
        /// </summary>
        private void Update()
        {
            // Base time scaled by vibration settings
            float time = Time.time * baseVibrationSpeed;
            // The amplitude is increased by the temperature factor (0.1f is a minimum baseline vibration)
            float currentAmp = vibrationAmount * (_currentTempFactor + 0.1f);

            for (int i = 0; i < atomParents.Length; i++)
            {
                if (!atomParents[i]) continue;

                float phase = _randomPhases[i];

                // Calculate Organic Vibration Vector (X and Y displacement)
                float xVibe = Mathf.Sin(time + phase) * 0.5f;
                // The 1.2 ratio between the X and Y rates makes the path an irregular loop instead
                // of a circle.
                float yVibe = Mathf.Cos(time * 1.2f + phase) * 0.5f;

                Vector3 displacement = new Vector3(xVibe, yVibe, 0f) * currentAmp;

                // Apply Position: InitialPosition + Calculated Displacement
                atomParents[i].localPosition = _initialPositions[i] + displacement;
            }
            
        }

        /// <summary>
        /// Updates the vibration factor and image color based on current temperature and min/max temperature range.
        /// Called externally (e.g., by AreaExpansionSim).
        /// </summary>
        public void UpdateTemperature(float currentTemp, float minTemp, float maxTemp, Color color)
        {
            // Calculate normalized temperature factor (0 to 1), then multiply for amplitude control.
            _currentTempFactor = Mathf.InverseLerp(minTemp, maxTemp, currentTemp) * 2f;

            if (_childImages == null)
            {
                return;
            }

            // 2. APPLY COLOR: Instantly update the color property of the 
            //    UI Image component drawn on the 1st child (the atom shape).
            foreach (Image img in _childImages)
            {
                if (img != null)
                {
                    // This performs an instant color swap.
                    img.color = color;
                }
            }
        }
    }
}
