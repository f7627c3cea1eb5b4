// Stand-in for Unity's UI package (UnityEngine.UI): CanvasScaler, GraphicRaycaster and CanvasUpdateRegistry, and
// UnityEngine's RectTransformUtility. Nothing is drawn: the scaler works out the canvas's scale factor, a raycast
// hits nothing, and the rect math is real (an overlay canvas has screen points as world points).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;

        // The factor the canvas gets: for ScaleWithScreenSize, the screen against the reference resolution.
        internal float ComputeScaleFactor()
        {
            // ConstantPhysicalSize also returns scaleFactor here; Unity works that mode out from
            // the screen DPI (or fallbackScreenDPI) against physicalUnit and defaultSpriteDPI.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
            float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default: return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight));
            }
        }
        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.isRootCanvas) canvas.scaleFactor = ComputeScaleFactor();
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
        public override Camera eventCamera
        {
            get { var c = GetComponent<Canvas>(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera; }
        }
        // Nothing is drawn, so a raycast hits nothing.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    public class CanvasUpdateRegistry
    {
        public static bool IsRebuildingLayout() => LayoutRebuilder.Rebuilding;
        /// <summary>
        /// Always false, where Unity gives true while it rebuilds graphics.
        /// </summary>
        public static bool IsRebuildingGraphics() => false;
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // With a camera the point is taken through its projection; without one (an overlay canvas) screen and world agree.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            var ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (Mathf.Approximately(Vector3.Dot(ray.direction, plane.normal), 0f)) return false;
            plane.Raycast(ray, out float enter);
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect != null && ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}
