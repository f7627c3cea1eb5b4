using UnityEngine;

namespace Profiles
{
    /// <summary>
    /// The crop's coordinate math on plain values.
    /// </summary>
    public static class CropGeometry
    {
        /// <summary>The image's on-screen size at the given zoom.</summary>
        public static Vector2 DisplaySize(int width, int height, float viewport, float zoom)
        {
            // The shorter side fills viewport * zoom: 1200x800 at viewport 300, zoom 1 gives (450,
            // 300).
            var fit = viewport * zoom;
            return width < height
                ? new Vector2(fit, fit * height / width)
                : new Vector2(fit * width / height, fit);
        }

        /// <summary>Clamps a pan so the image keeps covering the whole frame.</summary>
        public static Vector2 ClampPan(Vector2 pan, Vector2 display, float viewport)
        {
            // Half the overhang on each axis: 450 against 300 allows ±75 across and 0 down.
            var slackX = Mathf.Max(0f, (display.x - viewport) * 0.5f);
            var slackY = Mathf.Max(0f, (display.y - viewport) * 0.5f);
            return new Vector2(Mathf.Clamp(pan.x, -slackX, slackX), Mathf.Clamp(pan.y, -slackY, slackY));
        }

        /// <summary>The read window's center, in normalized UVs.</summary>
        public static Vector2 UvCenter(Vector2 pan, Vector2 display) =>
            new Vector2(0.5f - pan.x / display.x, 0.5f - pan.y / display.y);

        /// <summary>The read window's size inside the scaled image, in normalized UVs.</summary>
        public static Vector2 UvSize(Vector2 display, float viewport) =>
            new Vector2(viewport / display.x, viewport / display.y);
    }
}
