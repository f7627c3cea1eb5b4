/*
 * Formats floats as short strings whose precision depends on their size, and converts ASCII digits
 * to and from a set of Bengali digits so that shown and typed values use the same script. Num
 * picks a fixed-point width, trims trailing zeros, then passes the string to Digits. TryParse maps
 * the digits back before an invariant-culture parse.
 */
using System.Globalization;

namespace PhysicsSim
{
    /// <summary>Value formatting shared by the graph's axis numbers and areas.</summary>
    public static class PowerFormat
    {
        /// <summary>
        /// Indexed by digit value, so Bn[3] is the character used for 3. TryParse relies on IndexOf
        /// returning that same value.
        /// </summary>
        const string Bn = "০১২৩৪৫৬৭৮৯";

        /// <summary>Short, lab-readable value: 20, 12.5, 0.4 – arabic or Bengali.</summary>
        public static string Num(float v, bool bengali)
        {
            if (float.IsNaN(v) || float.IsInfinity(v)) return "—";
            float a = UnityEngine.Mathf.Abs(v);
            // Precision has three tiers: 1234.5 gives "1235", 123.45 gives "123.5", and 0.4 gives
            // "0.40" before trimming.
            string s = a >= 1000f ? v.ToString("F0", CultureInfo.InvariantCulture)
                     : a >= 100f ? v.ToString("F1", CultureInfo.InvariantCulture)
                     :             v.ToString("F2", CultureInfo.InvariantCulture);
            // Zeros are trimmed only when a decimal point exists, so "1200" from F0 keeps its
            // zeros, "12.50" becomes "12.5" and "3.00" becomes "3".
            if (s.Contains(".")) s = s.TrimEnd('0').TrimEnd('.');
            // A small negative such as -0.001 formats as "-0.00", trims to "-0", and is shown as
            // plain zero.
            if (s == "-0") s = "0";
            return Digits(s, bengali);
        }

        public static string Digits(string s, bool bengali)
        {
            if (!bengali || string.IsNullOrEmpty(s)) return s;
            char[] c = s.ToCharArray();
            for (int i = 0; i < c.Length; i++)
                if (c[i] >= '0' && c[i] <= '9') c[i] = Bn[c[i] - '0'];
            return new string(c);
        }

        /// <summary>Arabic or Bengali digits, locale-independent decimal point.</summary>
        public static bool TryParse(string s, out float v)
        {
            v = 0f;
            if (string.IsNullOrWhiteSpace(s)) return false;
            char[] c = s.Trim().ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                int b = Bn.IndexOf(c[i]);
                if (b >= 0) c[i] = (char)('0' + b);
            }
            return float.TryParse(new string(c), NumberStyles.Float,
                                  CultureInfo.InvariantCulture, out v);
        }
    }
}
