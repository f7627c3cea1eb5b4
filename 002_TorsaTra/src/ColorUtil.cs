using UnityEngine;

/// <summary>
/// Maps wavelengths to approximate display colours, dimming toward both ends of the visible range.
/// </summary>
public static class ColorUtil
{
    // Constants for visible spectrum
    private const double VisibleMinNm = 380.0; // violet
    private const double VisibleMaxNm = 780.0; // red

    /// <summary>
    /// Convert wavelength (nm) to Unity Color using simplified visible spectrum.
    /// Values outside the visible range are clamped to it.
    /// </summary>
    public static Color WavelengthToColor(double nm)
    {
        // Clamps to the visible range so every branch below has a defined colour.
        nm = System.Math.Max(VisibleMinNm, System.Math.Min(VisibleMaxNm, nm));
        return NmToColor(nm);
    }

    private static Color NmToColor(double nm)
    {
        double r = 0.0, g = 0.0, b = 0.0;

        // Piecewise linear hue; for example, 465 nm gives g = 0.5 and b = 1, which is a sky blue.
        if (nm >= 380 && nm < 440) { r = -(nm - 440) / (440 - 380); g = 0.0; b = 1.0; }
        else if (nm < 490) { r = 0.0; g = (nm - 440) / (490 - 440); b = 1.0; }
        else if (nm < 510) { r = 0.0; g = 1.0; b = -(nm - 510) / (510 - 490); }
        else if (nm < 580) { r = (nm - 510) / (580 - 510); g = 1.0; b = 0.0; }
        else if (nm < 645) { r = 1.0; g = -(nm - 645) / (645 - 580); b = 0.0; }
        else if (nm <= 780) { r = 1.0; g = 0.0; b = 0.0; }

        // edge intensity falloff
        double factor = 0.0;
        // Intensity rises from 0.3 to 1 between 380 and 420 nm and falls back to 0.3 from 645 to
        // 780 nm; 400 nm gives a factor of 0.65.
        if (nm >= 380 && nm < 420)
            factor = 0.3 + 0.7 * (nm - 380) / (420 - 380);
        else if (nm < 645)
            factor = 1.0;
        else if (nm <= 780)
            factor = 0.3 + 0.7 * (780 - nm) / (780 - 645);

        return new Color((float)(r * factor), (float)(g * factor), (float)(b * factor));
    }
}
