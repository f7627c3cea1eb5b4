using System.Globalization;
using System.Text;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Localization
{
    /// <summary>
    /// Bengali digits and scientific numerals for the notebook and equipment UI.
    /// The decimal point stays ".".
    /// </summary>
    public static class BnNum
    {
        private static readonly char[] Bn = { '০', '১', '২', '৩', '৪', '৫', '৬', '৭', '৮', '৯' };

        public static string Digits(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Only ASCII digits change; signs, '.', 'E' and other characters pass through.
                sb.Append(c >= '0' && c <= '9' ? Bn[c - '0'] : c);
            }
            return sb.ToString();
        }

        /// <summary>Bengali digits with a fixed decimal count, e.g. Num(12.4034, 3) = "১২.৪০৩".</summary>
        public static string Num(float value, int decimals = 2, bool trimZeros = true)
        {
            string s = value.ToString("F" + decimals, CultureInfo.InvariantCulture);
            // Trims only when a decimal point exists, so "120" keeps its zeros; "12.500" becomes
            // "12.5" and "3.000" becomes "3".
            if (trimZeros && s.Contains("."))
            {
                s = s.TrimEnd('0').TrimEnd('.');
            }
            return Digits(s);
        }

        /// <summary>Bengali digits, no trimming — for aligned tables and readouts.</summary>
        public static string Fixed(float value, int decimals)
        {
            return Digits(value.ToString("F" + decimals, CultureInfo.InvariantCulture));
        }

        /// <summary>Scientific style a × 10ⁿ with Bengali digits (rich text), e.g. 1.23e-5 -&gt; "১.২৩০ × ১০<sup>-৫</sup>"</summary>
        public static string Scientific(double value, int mantissaDecimals = 3)
        {
            if (value == 0d) return Bn[0].ToString();
            // Example: 0.0000123 gives log10 ≈ -4.91, floor -5, mantissa 1.23. Negative values
            // keep their sign in the mantissa.
            int exp = (int)System.Math.Floor(System.Math.Log10(System.Math.Abs(value)));
            double mantissa = value / System.Math.Pow(10, exp);
            string m = mantissa.ToString("F" + mantissaDecimals, CultureInfo.InvariantCulture);
            // Guard rounding that pushes mantissa to 10.000.
            if (m.StartsWith("10"))
            {
                exp++;
                mantissa /= 10.0;
                m = mantissa.ToString("F" + mantissaDecimals, CultureInfo.InvariantCulture);
            }
            return Digits(m) + " × " + Digits("10") + "<sup>" + Digits(exp.ToString()) + "</sup>";
        }

        /// <summary>Percentage with Bengali digits and % sign.</summary>
        public static string Percent(float value, int decimals = 2)
        {
            return Num(value, decimals) + "%";
        }

        /// <summary>Common ratio reading a/b as two Bengali integers, e.g. Fraction(2,1) = "২ / ১".</summary>
        public static string Fraction(int a, int b)
        {
            return Digits(a.ToString(CultureInfo.InvariantCulture)) + " / " + Digits(b.ToString(CultureInfo.InvariantCulture));
        }
    }
}
