namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    /// <summary>
    /// Ch.7 · ৭.৫.১ — রাসায়নিক সাম্যাবস্থা (লা-শাতেলিয়ারের নীতি).
    /// The Bangla display copy that EquilibriumLab reads; one part.
    /// </summary>
    internal static class EquilibriumContent
    {
        internal static readonly string[] PartLabels = { "রাসায়নিক সাম্যাবস্থা" };

        internal static readonly string[] PartTags = { "৭.৫.১" };

        internal static readonly string[] Hints = { "ঘোরান · জুম করুন · বোতাম চেপে সাম্যকে নাড়া দিন" };

        /// <summary>
        /// The guided run, in order: reach equilibrium, then heat, pressure and amount changes
        /// (GMark 0-3), then the free mode.
        /// </summary>
        internal static readonly string[] GuideSteps =
        {
            "সাম্যাবস্থায় পৌঁছাতে দিন",
            "তাপ বাড়ান বা কমান",
            "চাপ বাড়ান বা কমান",
            "বিক্রিয়ক বা উৎপাদ যোগ করুন",
            "এবার নিজে চালান ও চ্যালেঞ্জ"
        };

        internal static readonly string[] Rules =
        {
            "সাম্যাবস্থায় সম্মুখ আর পশ্চাৎ বিক্রিয়ার হার সমান; বিক্রিয়া থামে না।",
            "তাপ বাড়ালে সাম্য তাপহারী দিকে, তাপ কমালে তাপোৎপাদী দিকে সরে।",
            "চাপ বাড়ালে সাম্য কম মোল গ্যাসের দিকে সরে; দুই দিকে সমান মোল হলে প্রভাব নেই।",
            "কোনো পদার্থ যোগ করলে সাম্য তাকে খরচ করার দিকে সরে।",
            "প্রভাবক সাম্য দ্রুত আনে, কিন্তু সাম্যের অবস্থান বদলায় না।"
        };

        internal static readonly Example[] Examples =
        {
            new Example { icon = 0, title = "হেবার পদ্ধতি", tag = "NH<sub>3</sub>", body = "N<sub>2</sub> + 3H<sub>2</sub> ⇌ 2NH<sub>3</sub>: বেশি চাপ আর Fe প্রভাবকে অ্যামোনিয়া তৈরি হয়।" },
            new Example { icon = 1, title = "কোমল পানীয়ের বোতল", tag = "CO<sub>2</sub>", body = "ঢাকনা খুললে চাপ কমে, তাই দ্রবীভূত CO<sub>2</sub> বুদবুদ হয়ে বেরিয়ে আসে।" }
        };

        internal static string Bn(int v)
        {
            return Bn(v.ToString());
        }

        internal static string Bn(string s)
        {
            // Each ASCII digit becomes the Bangla digit at the same offset from '০'; the rest
            // passes through.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            return sb.ToString();
        }

        internal static string Bn(float v, string fmt)
        {
            return Bn(v.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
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
