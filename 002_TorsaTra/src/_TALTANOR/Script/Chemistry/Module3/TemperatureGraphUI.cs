/*
 * Draws a scrolling temperature-versus-time line as UI mesh geometry. AddSample appends a sample,
 * drops ones older than the time window, optionally refits the vertical range and marks the mesh
 * dirty; OnPopulateMesh then maps each sample into the rect with the newest at the right edge,
 * building one quad per segment plus a round end dot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Chemistry.Module3
{
    [AddComponentMenu("UI/Temperature Graph")]
    public class TemperatureGraphUI : MaskableGraphic
    {
        [Header("অক্ষের সীমা")]
        [SerializeField] private float timeWindowSeconds = 120f;
        [SerializeField] private float minTemp = 20f;
        [SerializeField] private float maxTemp = 30f;
        /// <summary>
        /// When on, minTemp and maxTemp are overwritten on each AddSample, so Inspector values only
        /// hold with this off.
        /// </summary>
        [SerializeField] private bool autoFitTempRange = true;
        [SerializeField] private float autoFitPadding = 2f;

        [Header("লাইনের চেহারা")]
        [SerializeField] private float lineThickness = 3f;
        [SerializeField] private Color lineColor = new Color(0.3f, 0.85f, 1f);
        [SerializeField] private bool showEndDot = true;
        [SerializeField] private float endDotRadius = 6f;

        /// <summary>
        /// x is time, y is temperature; trimming from the front relies on times arriving in
        /// increasing order.
        /// </summary>
        private readonly List<Vector2> _samples = new List<Vector2>();

        public float MinTemp => minTemp;
        public float MaxTemp => maxTemp;

        public void Clear()
        {
            _samples.Clear();
            SetVerticesDirty();
        }

        public void AddSample(float timeSeconds, float temperature)
        {
            _samples.Add(new Vector2(timeSeconds, temperature));
            // সময়-উইন্ডোর বাইরের পুরনো নমুনাগুলো বাদ দাও, কিন্তু অন্তত একটা রাখো।
            while (_samples.Count > 1 && timeSeconds - _samples[0].x > timeWindowSeconds)
            {
                _samples.RemoveAt(0);
            }

            if (autoFitTempRange) AutoFit();

            SetVerticesDirty();
        }

        private void AutoFit()
        {
            if (_samples.Count == 0) return;

            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var s in _samples)
            {
                if (s.y < lo) lo = s.y;
                if (s.y > hi) hi = s.y;
            }

            // Samples from 22.4 to 25.1 with padding 2 give a 20.4 to 27.1 axis.
            minTemp = lo - autoFitPadding;
            maxTemp = hi + autoFitPadding;

            // Reached when padding is 0 and all samples are equal; all at 25 then gives 24 to 26.
            if (Mathf.Approximately(minTemp, maxTemp))
            {
                minTemp -= 1f;
                maxTemp += 1f;
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (_samples.Count == 0) return;

            if (_samples.Count == 1)
            {
                // A lone sample gets a window ending at its own time, so it lands on the right
                // edge.
                if (showEndDot) AddDot(vh, ToLocal(_samples[0], _samples[0].x - timeWindowSeconds, _samples[0].x), endDotRadius, lineColor);
                return;
            }

            float tMax = _samples[_samples.Count - 1].x;
            float tMin = tMax - timeWindowSeconds;

            var points = new List<Vector2>(_samples.Count);
            foreach (var s in _samples) points.Add(ToLocal(s, tMin, tMax));

            for (int i = 0; i < points.Count - 1; i++)
            {
                AddSegment(vh, points[i], points[i + 1], lineThickness, lineColor);
            }

            if (showEndDot) AddDot(vh, points[points.Count - 1], endDotRadius, lineColor);
        }

        private Vector2 ToLocal(Vector2 sample, float tMin, float tMax)
        {
            var rect = rectTransform.rect;

            // InverseLerp clamps, so temperatures outside minTemp..maxTemp sit on the top or
            // bottom edge.
            float xNorm = tMax > tMin ? Mathf.InverseLerp(tMin, tMax, sample.x) : 1f;
            float yNorm = Mathf.InverseLerp(minTemp, maxTemp, sample.y);

            float x = rect.xMin + xNorm * rect.width;
            float y = rect.yMin + yNorm * rect.height;

            return new Vector2(x, y);
        }

        private void AddSegment(VertexHelper vh, Vector2 a, Vector2 b, float thickness, Color col)
        {
            // Nearly coincident points fall back to a horizontal direction rather than normalizing
            // a zero vector.
            Vector2 dir = (b - a).sqrMagnitude > 0.0001f ? (b - a).normalized : Vector2.right;
            Vector2 perp = new Vector2(-dir.y, dir.x) * thickness * 0.5f;

            int vi = vh.currentVertCount;

            UIVertex v = UIVertex.simpleVert;
            v.color = col;

            v.position = new Vector3(a.x - perp.x, a.y - perp.y);
            vh.AddVert(v);
            v.position = new Vector3(a.x + perp.x, a.y + perp.y);
            vh.AddVert(v);
            v.position = new Vector3(b.x + perp.x, b.y + perp.y);
            vh.AddVert(v);
            v.position = new Vector3(b.x - perp.x, b.y - perp.y);
            vh.AddVert(v);

            vh.AddTriangle(vi, vi + 1, vi + 2);
            vh.AddTriangle(vi, vi + 2, vi + 3);
        }

        private void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            int vi = vh.currentVertCount;
            // Fan of one centre vertex and 13 rim vertices, the last repeating the first at 2π to
            // close the circle.
            const int segments = 12;

            UIVertex v = UIVertex.simpleVert;
            v.color = col;

            v.position = new Vector3(center.x, center.y);
            vh.AddVert(v);

            for (int i = 0; i <= segments; i++)
            {
                float angle = (i / (float)segments) * Mathf.PI * 2f;
                v.position = new Vector3(center.x + Mathf.Cos(angle) * radius,
                                         center.y + Mathf.Sin(angle) * radius);
                vh.AddVert(v);

                if (i > 0)
                {
                    // Rim vertex i sits at index vi + 1 + i, so this triangle joins rim points i-1
                    // and i.
                    vh.AddTriangle(vi, vi + i, vi + i + 1);
                }
            }
        }
    }
}
