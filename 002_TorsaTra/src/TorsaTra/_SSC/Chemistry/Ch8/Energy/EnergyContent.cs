using System.Globalization;
using System.Text;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    /// <summary>
    /// Ch.8 · ৮.১ — রাসায়নিক শক্তি. The Bangla display copy that ChemEnergyLab reads, one
    /// entry a part (0 bond and state energy, 1 conversion and units, 2 exo/endothermic,
    /// 3 bond-energy calculation), and its number formats.
    /// </summary>
    internal static class EnergyContent
    {
        internal static readonly string[] PartLabels = { "বন্ধন ও অবস্থার শক্তি", "শক্তির রূপান্তর ও একক", "তাপোৎপাদী ও তাপহারী", "বন্ধন শক্তির হিসাব" };

        internal static readonly string[] PartTags = { "৮.১.১", "৮.১", "৮.১.২", "৮.১.৩" };

        internal static readonly string[] Hints =
        {
            "ঘোরান · জুম করুন · বন্ধনে শক্তি দিন, তাপ বাড়িয়ে অবস্থা বদলান",
            "ঘোরান · জুম করুন · মোমবাতি, টর্চ, আতশবাজি জ্বালিয়ে শক্তির রূপান্তর দেখুন",
            "ঘোরান · জুম করুন · বিক্রিয়া ঘটিয়ে থার্মোমিটার দেখুন",
            "ঘোরান · জুম করুন · বন্ধনে চাপ দিয়ে ভাঙুন ও গড়ুন"
        };

        internal static readonly Example[] HtExamples =
        {
            new Example { icon = 0, title = "রান্নার গ্যাস", tag = "ΔH ঋণাত্মক", body = "মিথেন পুড়লে তাপ বেরোয়: CH<sub>4</sub> + 2O<sub>2</sub> → CO<sub>2</sub> + 2H<sub>2</sub>O, ΔH = −৮৯০ kJ/mol।" },
            new Example { icon = 1, title = "ঠান্ডা প্যাক", tag = "ΔH ধনাত্মক", body = "NH<sub>4</sub>Cl পানিতে গুললে তাপ শোষিত হয়, পাত্র ঠান্ডা হয়ে যায়।" }
        };

        internal static string Bn(int v) { return Bn(v.ToString(CultureInfo.InvariantCulture)); }

        internal static string Bn(float v, string fmt) { return Bn(v.ToString(fmt, CultureInfo.InvariantCulture)); }

        // Latin digits to Bengali digits, hyphen to a true minus sign.
        internal static string Bn(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c == '-' ? '−' : c);
            return sb.ToString();
        }

        // An energy change with its sign: +১৮০, −১৮৫, ০.
        internal static string Kj(float v)
        {
            float r = (float)System.Math.Round(v, 2);
            return (r > 0f ? "+" : "") + Bn(r, "0.##");
        }

        internal struct Example
        {
            public int icon;
            public string title;
            public string tag;
            public string body;
        }
    }
}
