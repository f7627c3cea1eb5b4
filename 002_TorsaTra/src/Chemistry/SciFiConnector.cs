/*
 * Draws a four-point elbowed line each frame with the required LineRenderer: start point, an elbow
 * off the start, an elbow above the end, and the end point. The start elbow's direction and length
 * adapt to the main camera. A Z-shaped fallback is used when either bend is too shallow. The
 * script can also scale another object in proportion to the camera's field of view.
 */
using UnityEngine;

namespace Chemistry
{
    [RequireComponent(typeof(LineRenderer))]
    public class SciFiConnector : MonoBehaviour
    {
        [Header("Elbow Control")]
        public float baseElbowLength = 0.3f;
        public float angleTolerance = 30f;  // degrees: if too close to straight line

        [Header("Line Width")]
        public float startWidth = 0.02f;
        public float endWidth = 0.005f;

        public Transform startPoint;
        public Transform endPoint;
        public Transform changeWithZoomObject;
        public float changeWithZoomRatio;

        private LineRenderer lineRenderer;
        private Camera mainCam;

        void Start()
        {
            mainCam = Camera.main;
            lineRenderer = GetComponent<LineRenderer>();
            // Four world-space positions match the four SetPosition calls in LateUpdate.
            lineRenderer.positionCount = 4;
            lineRenderer.useWorldSpace = true;
        }

        void LateUpdate()
        {
            // Unity's overloaded bool check also treats destroyed objects as missing, so the line
            // simply stops updating.
            if (!startPoint || !endPoint || !mainCam) return;

            Vector3 pointA = startPoint.position;
            Vector3 pointB = endPoint.position;

            Vector3 startToEnd = pointB - pointA;
            Vector3 midPoint = (pointA + pointB) * 0.5f;

            // 计算摄像机方向
            Vector3 viewDir = (midPoint - mainCam.transform.position).normalized;

            // Step 1：根据摄像机朝向，选择开始点的 elbow 方向
            Vector3 startElbowDir = GetAdaptiveStartElbow(startToEnd, viewDir);

            // Step 2：结束点的 elbow 固定朝上
            Vector3 endElbowDir = Vector3.up;

            // Step 3：根据镜头投影长度调整 elbow 长度
            float startElbowLen = baseElbowLength * Mathf.Abs(Vector3.Dot(mainCam.transform.up, startElbowDir));
            float endElbowLen = baseElbowLength;

            // Step 4：计算拐点位置
            Vector3 elbow1 = pointA + startElbowDir * Mathf.Max(startElbowLen, 0.01f);
            // Clamping to 0.01 keeps an elbow off its endpoint, e.g. a sideways start elbow seen
            // by an upright camera gives a dot near 0 and would otherwise collapse.
            Vector3 elbow2 = pointB + endElbowDir * Mathf.Max(endElbowLen, 0.01f);

            // Step 5：角度差保护，防止耀眼或直线问题
            float angle1 = Vector3.Angle(elbow1 - pointA, elbow2 - elbow1);
            float angle2 = Vector3.Angle(elbow2 - elbow1, pointB - elbow2);

            // A small angle means adjacent segments run almost straight on (below 30° by default),
            // so both elbows are rebuilt at full baseElbowLength.
            if (angle1 < angleTolerance || angle2 < angleTolerance)
            {
                // fallback: 直接用 Z 型结构
                startElbowDir = Vector3.right * Mathf.Sign(startToEnd.x);
                elbow1 = pointA + startElbowDir * baseElbowLength;
                elbow2 = pointB + Vector3.up * baseElbowLength;
            }

            lineRenderer.SetPosition(0, pointA);
            lineRenderer.SetPosition(1, elbow1);
            lineRenderer.SetPosition(2, elbow2);
            lineRenderer.SetPosition(3, pointB);

            // Line width setting
            lineRenderer.startWidth = startWidth;
            lineRenderer.endWidth = endWidth;

            if(changeWithZoomObject)
            {
                // Scale grows linearly with field of view, e.g. a ratio of 0.01 at 60° gives 0.6
                // on each axis.
                float ratio = changeWithZoomRatio * mainCam.fieldOfView;
                changeWithZoomObject.localScale = new Vector3(ratio, ratio, ratio);
            }
        }

        Vector3 GetAdaptiveStartElbow(Vector3 startToEnd, Vector3 camDir)
        {
            // |dot| above 0.5 means the view is tilted more than 30° from horizontal, which turns
            // the elbow downward. Otherwise it points along x toward the end; Mathf.Sign(0) is 1,
            // so a vertically aligned end goes right.
            if (Mathf.Abs(Vector3.Dot(camDir, Vector3.up)) > 0.5f)
            {
                return Vector3.down;
            }

            // 默认走线由终点方向决定
            return Vector3.right * Mathf.Sign(startToEnd.x);
        }


    }
}
