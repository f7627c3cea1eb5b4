using UnityEngine;

namespace _TALTANOR.Script.Physic.Chapter7
{
    /// <summary>
    /// Draws y = A·sin(kx − ωt) across a fixed width. Wavelength and speed are exaggerated for
    /// display.
    /// </summary>
    public class WaveAnimation : MonoBehaviour
    {
        [Header("Configuration")] public int points = 100;
        public float width = 10.0f;
        public float amplitude = 0.5f;

        public float visualTimeSpeed = 0.2f;

        // Private
        LineRenderer _lr;
        private float scaleFactor = 2.0f;
        /// <summary>
        /// These defaults are used until the controller pushes values.
        /// </summary>
        private float velocity = 340f;
        private float frequency = 250f;

        void Awake()
        {
            _lr = GetComponent<LineRenderer>();
            // The point count is fixed here. Changing points after Awake would make SetPosition go
            // out of range.
            _lr.positionCount = points;
            _lr.useWorldSpace = false;
        }

        // Called by PhysicsController
        public void UpdateWaveParams(float v, float f)
        {
            velocity = v;
            frequency = f;
        }

        void Update()
        {
            // This guard stops the division by frequency below. Negative velocity still passes and
            // gives a negative λ, which reverses the wave's direction.
            if (frequency <= 0) return;
            DrawTravelingWave();
        }

        void DrawTravelingWave()
        {
            // 1. Calculate Physical Wavelength (meters)
            float realWavelength = (velocity / frequency) * scaleFactor;

            // 2. Calculate Wave Number (k)
            // k = 2π / λ
            // This determines how "tight" the wave geometry is.
            float k = (2 * Mathf.PI) / realWavelength;

            // 3. Calculate Time Factor (omega)
            // Physical Angular Frequency = 2 * PI * f, scaled by visualTimeSpeed
            float time_term = (2 * Mathf.PI * frequency) * visualTimeSpeed;

            for (int i = 0; i < points; i++)
            {
                // Dividing by points − 1 places the last point exactly at width. Points must be at
                // least 2.
                float x_ratio = (float)i / (points - 1);
                float x_pos = x_ratio * width; // Physical X position on screen

                // Standard Wave Equation: y = A * sin(kx - ωt)
                float y_disp = amplitude * Mathf.Sin(k * x_pos - time_term * Time.time);

                _lr.SetPosition(i, new Vector3(x_pos, y_disp, 0));
            }
        }
    }
}
