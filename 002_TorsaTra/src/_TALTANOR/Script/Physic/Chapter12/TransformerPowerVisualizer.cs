using UnityEngine;

namespace _TALTANOR.Script.Physic.Chapter12
{
    /// <summary>
    /// Draws the primary and secondary voltage waves from the power manager's values.
    /// </summary>
    public class TransformerPowerVisualizer : MonoBehaviour
    {
        public TransformerPowerManager manager;

        [Header("Line Renderers")]
        public LineRenderer primaryWave; 
        public LineRenderer secondaryWave;

        [Header("Wave Settings")]
        public float waveLength = 5f; // Chiều dài sóng trên màn hình
        public float waveSpeed = 5f;  // Tốc độ sóng di chuyển
        
        private float _time;
        private float _currentVp;
        private float _currentVs;

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the handler from firing while
            // this object is disabled.
            if (manager != null) manager.OnValuesChanged += OnTransformerValuesChanged;
        }

        private void OnDisable()
        {
            if (manager != null) manager.OnValuesChanged -= OnTransformerValuesChanged;
        }

        private void Start()
        {
            primaryWave.useWorldSpace = false;
            secondaryWave.useWorldSpace = false;

            // Reads the values once at start, since any OnValuesChanged raised before this object
            // subscribed is missed.
            if (manager != null) OnTransformerValuesChanged();
        }

        private void OnTransformerValuesChanged()
        {
            _currentVp = manager.GetVp();
            _currentVs = manager.GetVs();
        }

        private void Update()
        {
            // Chỉ chạy animation sóng
            if (!primaryWave.gameObject.activeSelf) return;

            // Cập nhật thời gian cho hiệu ứng chạy sóng
            _time += Time.deltaTime * waveSpeed;

            // Vẽ sóng
            DrawWave(primaryWave, _currentVp, true);
            DrawWave(secondaryWave, _currentVs, false);
        }

        private void DrawWave(LineRenderer lr, float voltage, bool isPrimary)
        {
            int resolution = 50; // Số điểm vẽ sóng
            lr.positionCount = resolution;

            // Amplitude is voltage / 100 clamped to 0.2–2, so 220 V draws at 2, 110 V at 1.1 and
            // 10 V at 0.2.
            float amplitude = Mathf.Clamp(voltage / 100f, 0.2f, 2f); 
            float step = waveLength / resolution;

            for (int i = 0; i < resolution; i++)
            {
                // x chạy từ trái sang phải
                float x = i * step; 
                // Bù trừ nếu là sơ cấp/thứ cấp
                float posX = isPrimary ? -x : x; 
                
                // Sóng Sine: y = sin(2x - time) * amplitude
                float y = Mathf.Sin(x * 2f - _time) * amplitude; 
                
                lr.SetPosition(i, new Vector3(posX, y, 0));
            }
        }
    }
}
