/*
 * Draws two scrolling traces, an alternating signal and its half-wave rectified copy, and flips
 * the scroll direction and the material colour every half cycle. Each frame, Update advances a
 * phase. For every pointSpacing of scrolled distance it samples the sine once and passes the value
 * to UpdatePoints for both lines. On each flip, SetScrollSpeed pushes the signed speed to every
 * TextureScrolling.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Phys.HSC_Part2.CH10
{
    public class ScrollDirectionController : MonoBehaviour
    {
        public TextureScrolling[] scroller;
        
        [Header("Scroll Control")]
        public float scrollSpeed = 0.3f;
        public Color clockwiseColor = Color.green;
        public Color anticlockwiseColor = Color.red;
        
        [Header("Wave Control")]
        public float targetAmplitude = 0.5f; 
        public float amplitudeChangeSpeed = 2f; 
        /// <summary>
        /// Eased toward targetAmplitude each frame, so a change in amplitude ramps in instead of
        /// jumping.
        /// </summary>
        private float _currentAmplitude = 0.5f; 
        public float pointSpacing = 0.1f;
        public int maxPoints = 500;

        [Header("LINE RENDERERS")]
        public LineRenderer acLine; 
        public LineRenderer dcLine;

        [Header("AC Cycle Control")] 
        public float clockwiseTime = 4f;
        public float anticlockTime = 4f;

        [Header("Material Control")]
        public Material material;
        
        private readonly List<Vector3> _acPoints = new();
        private readonly List<Vector3> _dcPoints = new();
        
        private float _accumulatedDistance = 0f;
        private float _currentDir = 1f;
        private float _cycleTimer = 0f;
        private float _manualPhase = 0f;
        
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

        private void Update()
        {
            float dt = Time.deltaTime;
            _cycleTimer += dt;

            _currentAmplitude = Mathf.Lerp(_currentAmplitude, targetAmplitude, dt * amplitudeChangeSpeed);

            float currentDuration = _currentDir > 0 ? clockwiseTime : anticlockTime;
            // The phase advances by π over one direction period: clockwise runs it from 0 to π
            // (the positive half) and anticlockwise from π to 2π (the negative half).
            float phaseIncrement = (Mathf.PI / currentDuration) * dt; 
            _manualPhase += phaseIncrement;

            if (_cycleTimer >= currentDuration)
            {
                _cycleTimer = 0f; 
                _currentDir *= -1f; 
                // Snapping the phase on each flip keeps each half-wave aligned with its direction
                // period even as frame times add up.
                _manualPhase = (_currentDir > 0) ? 0 : Mathf.PI;
                SetScrollSpeed(scrollSpeed * _currentDir);
                if (material)
                {
                    material.SetColor(BaseColor, _currentDir > 0 ? clockwiseColor : anticlockwiseColor);
                }
            }

            _accumulatedDistance += scrollSpeed * dt;

            // One sample is taken per pointSpacing of travel: at 0.3 units/s and spacing 0.1 that
            // is three points per second, and a long frame can add more than one.
            while (_accumulatedDistance >= pointSpacing)
            {
                _accumulatedDistance -= pointSpacing;
                
                float sinValue = Mathf.Sin(_manualPhase);
                float acAmp = sinValue * _currentAmplitude;
                // The DC trace keeps only the positive half of the wave and flattens the negative
                // half to zero.
                float dcAmp = sinValue > 0 ? acAmp : 0f;

                UpdatePoints(_acPoints, acAmp, acLine);
                UpdatePoints(_dcPoints, dcAmp, dcLine);
            }
        }

        private void UpdatePoints(List<Vector3> points, float newY, LineRenderer line)
        {
            if (!line) return;
            // Every point shifts left by one spacing and the newest is appended at x = 0, so the
            // trace scrolls leftward; capped at 500 points, it spans 49.9 units.
            for (int i = 0; i < points.Count; i++) 
                points[i] = new Vector3(points[i].x - pointSpacing, points[i].y, 0);
            
            points.Add(new Vector3(0, newY, 0));
            if (points.Count > maxPoints) points.RemoveAt(0);
            
            line.positionCount = points.Count;
            line.SetPositions(points.ToArray());
        }

        private void SetScrollSpeed(float s)
        {
            foreach (var sc in scroller)
                sc.scrollSpeedY = s;
        }
    }
}
