/*
 * Converts a wavelength in nanometres into a display color by clamping it to 380–780 and blending
 * linearly between fixed anchor colors. The anchors run magenta, blue, cyan, green, yellow and
 * red, and everything from 645 upward is plain red at full brightness.
 */
using UnityEngine;

namespace Utilities
{
    public class VisibleWaveLengthColorConverter : MonoBehaviour
    {
        public Color WavelengthToRGB(float wl)
        {
            // Clamp the wavelength to the visible range
            wl = Mathf.Clamp(wl, 380f, 780f);
            Color color = Color.black;

            // Each band blends between its two anchors by the fraction of the way through it. For
            // example, 545 lies halfway through 510–580, giving (0.5, 1, 0).
            if (wl >= 380f && wl < 440f)
            {
                // Purple to Blue
                color = Color.Lerp(new Color(1f, 0f, 1f), new Color(0f, 0f, 1f), (wl - 380f) / (440f - 380f));
            }
            else if (wl < 490f)
            {
                // Blue to Cyan
                color = Color.Lerp(new Color(0f, 0f, 1f), new Color(0f, 1f, 1f), (wl - 440f) / (490f - 440f));
            }
            else if (wl < 510f)
            {
                // Cyan to Green
                color = Color.Lerp(new Color(0f, 1f, 1f), new Color(0f, 1f, 0f), (wl - 490f) / (510f - 490f));
            }
            else if (wl < 580f)
            {
                // Green to Yellow
                color = Color.Lerp(new Color(0f, 1f, 0f), new Color(1f, 1f, 0f), (wl - 510f) / (580f - 510f));
            }
            else if (wl < 645f)
            {
                // Yellow to Red
                color = Color.Lerp(new Color(1f, 1f, 0f), new Color(1f, 0f, 0f), (wl - 580f) / (645f - 580f));
            }
            else if (wl <= 780f)
            {
                // Pure Red
                color = new Color(1f, 0f, 0f);
            }

            return color;
        }
    }
}
