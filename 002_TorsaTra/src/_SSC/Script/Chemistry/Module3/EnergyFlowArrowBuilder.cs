/*
 * Draws a curved line into the attached LineRenderer as a quadratic Bezier from startPoint to
 * endPoint. The control point comes from bendPoint or, if that is empty, is pushed sideways from
 * the midpoint. Update rebuilds every frame only outside play mode, so at runtime moving the
 * transforms does not redraw the curve until Rebuild is called again.
 */
using UnityEngine;

namespace _SSC.Script.Chemistry.Module3
{
    [ExecuteAlways]
    [RequireComponent(typeof(LineRenderer))]
    public class EnergyFlowArrowBuilder : MonoBehaviour
    {
        [Header("তীরের প্রান্ত — শুধু এই দুই/তিনটে Transform বসাও")]
        [Tooltip("তীরের শুরু — পরিবেশের প্রান্ত")]
        public Transform startPoint;

        [Tooltip("তীরের শেষ — বিকারের প্রান্ত (শেডার সবসময় শেষ পয়েন্টকেই বিকারের দিক ধরে নেয়)")]
        public Transform endPoint;

        [Tooltip("ঐচ্ছিক — বাঁকের নির্দিষ্ট অবস্থান হাতে ঠিক করতে চাইলে এখানে বসাও; খালি রাখলে স্বয়ংক্রিয়ভাবে বাঁকাবে")]
        public Transform bendPoint;

        [Header("বক্ররেখার সেটিংস")]
        [Range(2, 40)]
        [Tooltip("রেখাটি কতগুলো ছোট অংশে ভাগ হবে — বেশি মান মানে আরও মসৃণ বক্ররেখা")]
        public int segments = 20;

        [Tooltip("Bend Point খালি থাকলে, কতটা পাশে বাঁকাবে (Start-End দূরত্বের ভগ্নাংশ হিসেবে)")]
        public float autoBendAmount = 0.35f;

        [Tooltip("স্বয়ংক্রিয় বাঁক কোন দিকে হবে তা উল্টাতে চাইলে টিক দাও")]
        public bool flipAutoBendSide;

        [Header("ঐচ্ছিক")]
        [Tooltip("চাইলে এখানে ম্যাটেরিয়াল বসিয়ে দিলে LineRenderer-এ সেটাই বসে যাবে — নাহলে LineRenderer-এ যা আগে থেকে বসানো আছে সেটাই থাকবে")]
        public Material lineMaterial;

        private LineRenderer _line;

        private void OnEnable()
        {
            _line = GetComponent<LineRenderer>();
            Rebuild();
        }

        private void OnValidate()
        {
            if (_line == null) _line = GetComponent<LineRenderer>();
            Rebuild();
        }

        private void Update()
        {
            // এডিট মোডে ট্রান্সফর্ম নড়েচড়ে গেলে পয়েন্ট আপডেট করো
            if (!Application.isPlaying) Rebuild();
        }

        [ContextMenu("Rebuild Curve Now")]
        public void Rebuild()
        {
            if (_line == null) _line = GetComponent<LineRenderer>();
            // Without both endpoints it returns and leaves the line's previous positions in place.
            if (_line == null || startPoint == null || endPoint == null) return;

            if (lineMaterial != null) _line.sharedMaterial = lineMaterial;

            Vector3 a = startPoint.position;
            Vector3 b = endPoint.position;

            Vector3 bend;
            if (bendPoint != null)
            {
                bend = bendPoint.position;
            }
            else
            {
                Vector3 mid = (a + b) * 0.5f;
                Vector3 dir = b - a;
                float dist = dir.magnitude;
                // Coincident endpoints would cause a divide by zero below, so the control point
                // falls back to the midpoint.
                if (dist < 0.0001f) { bend = mid; }
                else
                {
                    dir /= dist;
                    // For example, a=(0,0,0) and b=(2,0,0) give dir (1,0,0), side (0,0,1) and,
                    // with the default 0.35, bend (1,0,0.7).
                    Vector3 side = Vector3.Cross(dir, Vector3.up);
                    // A vertical start-to-end line is parallel to up and gives a zero cross
                    // product, so forward is used instead.
                    if (side.sqrMagnitude < 0.0001f) side = Vector3.Cross(dir, Vector3.forward);
                    side.Normalize();
                    if (flipAutoBendSide) side = -side;
                    bend = mid + side * (autoBendAmount * dist);
                }
            }

            // Keeping at least 2 points keeps count - 1 above zero, so t runs exactly from 0 to 1.
            int count = Mathf.Max(2, segments);
            _line.useWorldSpace = true;
            _line.positionCount = count;
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                _line.SetPosition(i, QuadraticBezier(a, bend, b, t));
            }
        }

        private static Vector3 QuadraticBezier(Vector3 a, Vector3 p, Vector3 b, float t)
        {
            float u = 1f - t;
            // The curve passes through a and b but only leans toward p. At t = 0.5 it is 0.25a +
            // 0.5p + 0.25b, so the example above peaks at z = 0.35, half the offset.
            return u * u * a + 2f * u * t * p + t * t * b;
        }
    }
}
