/*
 * Holds static helpers. Two lookup tables convert numeric strings digit by digit between ASCII and
 * Bangla digits. There is also a km/h to m/s conversion and a linear normalisation of a value into
 * a range.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;




public class PhysicsUtils
{
    /// <summary>
    /// Maps only digits, '-' and '+'; '.' is handled in the loops, and any other character, such as
    /// an 'E' from exponent formatting or a comma, makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<char, string> enToBnDigits = new Dictionary<char, string>() {
            {'0',"০"},
            {'1',"১"},
            {'2',"২"},
            {'3',"৩"},
            {'4',"৪"},
            {'5',"৫"},
            {'6',"৬"},
            {'7',"৭"},
            {'8',"৮"},
            {'9',"৯"},
            {'-',"-"},
            {'+',"+"},
        };

    /// <summary>
    /// Bangla digits to English
    /// </summary>
    public static Dictionary<char, string> bnToEnDigits = new Dictionary<char, string>() {
            {'০', "0" },
            {'১', "1" },
            {'২', "2" },
            {'৩', "3" },
            {'৪', "4" },
            {'৫', "5" },
            {'৬', "6" },
            {'৭', "7" },
            {'৮', "8" },
            {'৯', "9" },
            {'-',"-"},
            {'+',"+"},
        };

    #region Language Translation
    public static string GetEnToBnNum(string enNum)
    {
        StringBuilder bnNum = new StringBuilder();

        for (int i = 0; i < enNum.Length; i++)
        {
            if (enNum[i] == '.')
            {
                bnNum.Append(".");
                continue;
            }
            // For example, "-12.5" becomes "-১২.৫".
            bnNum.Append(enToBnDigits[enNum[i]]);
        }
        return bnNum.ToString(); // Bengali Numeric number
    }

    /// <summary>
    /// Converts Bangla numbers to english numbers
    /// </summary>
    /// <param name="bnNum">Bangla Number</param>
    /// <returns>English Number</returns>
    public static string GetBnToEnNum(string bnNum)
    {
        StringBuilder enNum = new StringBuilder();

        for (int i = 0; i < bnNum.Length; i++)
        {
            if (bnNum[i] == '.')
            {
                enNum.Append(".");
                continue;
            }
            // This table has no ASCII digits, so mixed input containing Latin digits throws here.
            enNum.Append(bnToEnDigits[bnNum[i]]);
        }
        return enNum.ToString(); // English Numeric number
    }
    #endregion

    #region Physics
    public static float GetVelocityInMeterPerSecond(float velocityInKmPerHour)
    {
        // 0.277778 ≈ 1000/3600, so 36 km/h gives about 10 m/s.
        return velocityInKmPerHour * 0.277778f;
    }
    #endregion

    #region PhysicsExperiment
    public static float Normalize(float value, float minValue, float maxValue)
    {
        // Maps minValue to 0 and maxValue to 1 without clamping; for example, 15 in [10, 20] gives
        // 0.5, and values outside the range go below 0 or above 1. Equal bounds divide by zero and
        // give infinity or NaN.
        return (value - minValue) / (maxValue - minValue);
    }

    #endregion

}
