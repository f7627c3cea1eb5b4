// Stand-in for UnityEngine (core module): RectTransform. Anchors, pivot and size are kept; rect and the
// local position follow Unity's layout formulas from the parent's rect (the screen for a root).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f), _pivot = new Vector2(0.5f, 0.5f);

        public static event Action<RectTransform> reapplyDrivenProperties;

        private Vector2 ParentSize =>
            parentField is RectTransform p ? p.rect.size : parentField == null ? new Vector2(Screen.width, Screen.height) : Vector2.zero;
        private Vector2 ParentMin =>
            parentField is RectTransform p ? p.rect.min : parentField == null ? -0.5f * new Vector2(Screen.width, Screen.height) : Vector2.zero;
        // The point that anchoredPosition is measured from, in the parent's local space.
        private Vector2 AnchorReference
        {
            get
            {
                var min = ParentMin + Vector2.Scale(ParentSize, _anchorMin);
                var max = ParentMin + Vector2.Scale(ParentSize, _anchorMax);
                return new Vector2(Mathf.Lerp(min.x, max.x, _pivot.x), Mathf.Lerp(min.y, max.y, _pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPositionField - AnchorReference;
            set { var p = value + AnchorReference; localPosition = new Vector3(p.x, p.y, localPositionField.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPositionField.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPositionField.x, localPositionField.y, value.z); }
        }
        // Setting anchors, pivot or size keeps anchoredPosition, as in Unity.
        private void Keep(Action change) { var a = anchoredPosition; change(); anchoredPosition = a; }
        public Vector2 anchorMin { get => _anchorMin; set => Keep(() => _anchorMin = value); }
        public Vector2 anchorMax { get => _anchorMax; set => Keep(() => _anchorMax = value); }
        public Vector2 pivot { get => _pivot; set => Keep(() => _pivot = value); }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize, _anchorMax - _anchorMin) + _sizeDelta;
                return new Rect(-Vector2.Scale(size, _pivot), size);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                var delta = value - offsetMin;
                _sizeDelta -= delta;
                anchoredPosition += Vector2.Scale(delta, Vector2.one - _pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                var delta = value - offsetMax;
                _sizeDelta += delta;
                anchoredPosition += Vector2.Scale(delta, _pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var s = _sizeDelta;
            s[i] = size - ParentSize[i] * (_anchorMax[i] - _anchorMin[i]);
            _sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool fromMax = edge == Edge.Top || edge == Edge.Right;
            var min = _anchorMin; var max = _anchorMax;
            min[axis] = max[axis] = fromMax ? 1f : 0f;
            _anchorMin = min; _anchorMax = max;
            var s = _sizeDelta; s[axis] = size; _sizeDelta = s;
            var a = anchoredPosition;
            a[axis] = fromMax ? -inset - size * (1f - _pivot[axis]) : inset + size * _pivot[axis];
            anchoredPosition = a;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        /// <summary>
        /// Does nothing in this stub, since rect and anchoredPosition are worked out afresh from
        /// the parent on each read, so nothing is cached that could go stale; Unity recomputes its
        /// stored layout here.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
