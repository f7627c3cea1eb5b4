/*
 * Draws a LineRenderer through the current positions of a list of transforms, rebuilding the
 * sampled points every frame. Each neighbouring pair of transforms becomes one segment of
 * curveResolution + 1 samples. With useCurve set, the segment is a Catmull-Rom spline if its flag
 * in segmentUseCurve is true and a straight line otherwise. With useCurve off, every segment is
 * straight. drawProgress then limits how many of those samples are handed to the renderer, so the
 * line can be revealed from the first transform toward the last.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utilities
{
    [RequireComponent(typeof(LineRenderer))]
    public class MultiplePointsLineRenderar : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> listOfObjectsToRenderFrom;

        [SerializeField]
        [Range(2, 50)]
        private int curveResolution = 10;

        /// <summary>
        /// Index i controls the segment from transform i to transform i + 1; Update resizes this
        /// list to match.
        /// </summary>
        [Tooltip("Per-segment curve control: true = curve, false = straight")]
        [SerializeField]
        private List<bool> segmentUseCurve = new List<bool>();

        [Header("Curve Settings")]
        [SerializeField]
        private bool useCurve;

        [Tooltip("0-1: from first to last render object in the List Of Objects To Render From\nRequires Min 2 Points")]
        [SerializeField]
        private float drawProgress = 1f;

        private LineRenderer lineRenderer;
        private List<Vector3> positions = new List<Vector3>();
        private List<Vector3> finalPoints = new List<Vector3>();

        void Start()
        {
            lineRenderer = GetComponent<LineRenderer>();
            positions.Clear();
        }

        void Update()
        {
            // With fewer than two transforms the renderer is left unchanged, so whatever it last
            // showed stays visible.
            if (listOfObjectsToRenderFrom.Count < 2) return;

            // รีเซ็ต Position list
            positions.Clear();
            foreach (var t in listOfObjectsToRenderFrom)
            {
                positions.Add(t.position);
            }

            // ปรับ segmentUseCurve count ตาม Position length
            while (segmentUseCurve.Count < listOfObjectsToRenderFrom.Count - 1)
                segmentUseCurve.Add(true);
            // The list is trimmed or padded to count − 1 entries, and any new entry defaults to
            // curved, so adding a transform curves its new segment.
            while (segmentUseCurve.Count > listOfObjectsToRenderFrom.Count - 1)
                segmentUseCurve.RemoveAt(segmentUseCurve.Count - 1);

            // คำนวณจุด Catmull-Rom
            if (useCurve)
            {
                finalPoints = ApplyCurve(positions, curveResolution, segmentUseCurve);
            }
            else
            {
                finalPoints = ApplyStraightInterpolation(positions, curveResolution);
            }

            // อัปเดต Line Renderer โดยใช้ drawProgress
            UpdateLineRendererProgressive(finalPoints, drawProgress);
        }

        /// <summary>
        /// Lerp clamps its factor, so values outside 0 to 1 are pinned to the ends.
        /// </summary>
        public void SetProgress(float value)=>
            drawProgress = Mathf.Lerp(0, 1, value);

        // Update ค่า progress: 0-1 จาก first Position transform ไป last Position transform
        private void UpdateLineRendererProgressive(List<Vector3> points, float progress)
        {
            if (points.Count == 0) return;

            // จำนวนจุดที่จะแสดงตาม progress
            int totalPoints = points.Count;
            // Progress counts samples, not distance. For example, with 22 points and progress 0.5,
            // floor(10.5) + 1 gives 11 points, and progress 0 still draws one point.
            int drawCount = Mathf.Clamp(Mathf.FloorToInt(Mathf.Lerp(0, totalPoints - 1, progress)) + 1, 1, totalPoints);

            Vector3[] drawPoints = new Vector3[drawCount];
            for (int i = 0; i < drawCount; i++)
            {
                drawPoints[i] = points[i];
            }

            lineRenderer.positionCount = drawCount;
            lineRenderer.SetPositions(drawPoints);
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller show up in the next Update.
        /// </summary>
        public List<Transform> GetCurrentList() => listOfObjectsToRenderFrom;

        // Catmull-Rom Curve
        private List<Vector3> ApplyCurve(List<Vector3> sourcePoints, int resolution, List<bool> segmentFlags)
        {
            List<Vector3> result = new List<Vector3>();
            if (sourcePoints.Count < 2) return sourcePoints;

            for (int i = 0; i < sourcePoints.Count - 1; i++)
            {
                // End segments have no outer neighbour, so the endpoint itself stands in; p0
                // equals p1 on the first segment and p3 equals p2 on the last.
                Vector3 p0 = i == 0 ? sourcePoints[i] : sourcePoints[i - 1];
                Vector3 p1 = sourcePoints[i];
                Vector3 p2 = sourcePoints[i + 1];
                Vector3 p3 = i + 2 < sourcePoints.Count ? sourcePoints[i + 2] : sourcePoints[i + 1];

                if (segmentFlags != null && segmentFlags.Count > i && segmentFlags[i]) // Curve
                {
                    // Every segment emits both its end samples, so the point shared by two
                    // segments appears twice. For example, 3 transforms at resolution 10 give 22
                    // points.
                    for (int j = 0; j <= resolution; j++)
                    {
                        float t = j / (float)resolution;
                        // Uniform Catmull-Rom form: at t = 0 it gives p1 and at t = 1 it gives p2,
                        // so the curve passes through every transform.
                        Vector3 pos = 0.5f * (
                            (2f * p1) +
                            (-p0 + p2) * t +
                            (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t +
                            (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
                        );
                        result.Add(pos);
                    }
                }
                else // Straight
                {
                    for (int j = 0; j <= resolution; j++)
                    {
                        float t = j / (float)resolution;
                        Vector3 pos = Vector3.Lerp(p1, p2, t);
                        result.Add(pos);
                    }
                }
            }

            return result;
        }

        // Straight interpolation for all points
        private List<Vector3> ApplyStraightInterpolation(List<Vector3> sourcePoints, int resolution)
        {
            List<Vector3> result = new List<Vector3>();
            if (sourcePoints.Count < 2) return sourcePoints;

            for (int i = 0; i < sourcePoints.Count - 1; i++)
            {
                Vector3 p1 = sourcePoints[i];
                Vector3 p2 = sourcePoints[i + 1];

                // Matches the curved path's sample count per segment, so drawProgress reveals the
                // same fraction in either mode.
                for (int j = 0; j <= resolution; j++)
                {
                    float t = j / (float)resolution;
                    result.Add(Vector3.Lerp(p1, p2, t));
                }
            }

            return result;
        }
    }
}
