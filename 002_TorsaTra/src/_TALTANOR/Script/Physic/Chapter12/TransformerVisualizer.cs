/*
 * Draws a transformer's two coils and two scrolling sine waves with LineRenderers, using values
 * read from a TransformerManager. When the manager raises OnValuesChanged, the coils are redrawn
 * from the turn counts, the voltages are cached and the waves are shown or hidden by mode. Update
 * then animates the waves each frame from the cached voltages. Start draws once, so the view
 * matches the manager before any change event arrives.
 */
using UnityEngine;

namespace _TALTANOR.Script.Physic.Chapter12
{
    public class TransformerVisualizer : MonoBehaviour
    {
        public TransformerManager manager;

        [Header("Line Renderers")]
        public LineRenderer primaryCoil; 
        public LineRenderer secondaryCoil;
        public LineRenderer primaryWave; 
        public LineRenderer secondaryWave;

        [Header("Visual Settings")]
        public float coilHeight = 4f;
        public float coilWidth = 1f;
        public float waveLength = 5f;
        public float waveSpeed = 5f; 

        private float _time; 
        private float _currentVp; // Biến lưu trữ giá trị Vp hiện tại
        private float _currentVs; // Biến lưu trữ giá trị Vs hiện tại

        private void OnEnable()
        {
            if (manager != null) manager.OnValuesChanged += OnTransformerValuesChanged;
        }

        private void OnDisable()
        {
            if (manager != null) manager.OnValuesChanged -= OnTransformerValuesChanged;
        }

        private void Start()
        {
            // Points are set in local space, so each shape follows its GameObject's transform.
            primaryCoil.useWorldSpace = false; 
            secondaryCoil.useWorldSpace = false;
            primaryWave.useWorldSpace = false; 
            secondaryWave.useWorldSpace = false;
            
            if (manager != null) OnTransformerValuesChanged();
        }

        private void OnTransformerValuesChanged()
        {
            DrawCoil(primaryCoil, manager.GetNp());
            DrawCoil(secondaryCoil, manager.GetNs());
            
            _currentVp = manager.GetVp(); 
            _currentVs = manager.GetVs(); 
            
            // "n_I" is the same id nIStrategy returns as ModeId. Checking activeSelf first skips
            // redundant SetActive calls.
            bool shouldShowWaves = manager.GetMode() != "n_I";
            if (primaryWave.gameObject.activeSelf != shouldShowWaves) primaryWave.gameObject.SetActive(shouldShowWaves);
            if (secondaryWave.gameObject.activeSelf != shouldShowWaves) secondaryWave.gameObject.SetActive(shouldShowWaves);
        }

        private void Update()
        {
            // Both waves are toggled together, so checking primaryWave alone is enough. While the
            // waves are hidden, _time stops advancing.
            if (!primaryWave.gameObject.activeSelf) return;

            _time += Time.deltaTime * waveSpeed;
            
            // Vẽ sóng dựa trên điện áp
            DrawWave(primaryWave, _currentVp, true);
            DrawWave(secondaryWave, _currentVs, false);
        }

        private void DrawCoil(LineRenderer lr, float turns)
        {
            // One loop per ten turns, clamped to 5..30 and truncated. 200 turns gives 20 loops, 30
            // turns gives 5 and 1000 gives 30. At 15 points per loop, 20 loops use 300 positions.
            int numLoops = (int)Mathf.Clamp(turns / 10f, 5f, 30f); 
            int pointsPerLoop = 15; 
            lr.positionCount = numLoops * pointsPerLoop;

            float startY = coilHeight / 2f;
            float loopHeight = coilHeight / numLoops;

            for (int i = 0; i < numLoops; i++)
            {
                for (int j = 0; j < pointsPerLoop; j++)
                {
                    // segment runs from 0 to 1 across a loop (j / 14), so each loop drops one
                    // loopHeight while x traces one full sine cycle of width coilWidth. A loop's
                    // last point coincides with the next loop's first point, which keeps the line
                    // continuous. With coilHeight 4 and 20 loops, loopHeight is 0.2 and y runs
                    // from 2 down to -2.
                    float segment = (float)j / (pointsPerLoop - 1);
                    float currentY = startY - (i * loopHeight) - (loopHeight * segment);
                    float angle = segment * Mathf.PI * 2f; 
                    float currentX = Mathf.Sin(angle) * (coilWidth / 2f);

                    lr.SetPosition(i * pointsPerLoop + j, new Vector3(currentX, currentY, 0));
                }
            }
        }

        private void DrawWave(LineRenderer lr, float voltage, bool isPrimary)
        {
            int resolution = 50; 
            lr.positionCount = resolution;

            // Chia cho 100f để biên độ không bị quá lố (VD: 200/100 = 2)
            float amplitude = Mathf.Clamp(voltage / 100f, 0.2f, 2f); 
            float step = waveLength / resolution;

            for (int i = 0; i < resolution; i++)
            {
                float x = i * step;
                // The primary wave is mirrored to negative x. Because the phase 2x - _time stays
                // constant where x grows with time, both waves travel outward from the origin in
                // opposite directions.
                float posX = isPrimary ? -x : x; 
                float y = Mathf.Sin(x * 2f - _time) * amplitude;

                lr.SetPosition(i, new Vector3(posX, y, 0));
            }
        }
    }
}
