/*
 * Holds the chapter's Bangla display text as static tables indexed by part or item, plus helpers
 * that write numbers in Bangla digits. PartLabels, PartTags and Hints have six entries each, one
 * per part, and the rate questions and answers run in parallel.
 */
namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    /// <summary>
    /// Ch.7 · রাসায়নিক বিক্রিয়া. The Bangla display copy that ReactionLab reads, one entry a part:
    /// পরিবর্তন, দিক ও তাপ, জারণ-বিজারণ, প্রকারভেদ, বাস্তব জীবনে, বিক্রিয়ার হার.
    /// </summary>
    internal static class ReactionContent
    {
        /// <summary>
        /// Index i in PartLabels, PartTags and Hints belongs to the same part.
        /// </summary>
        internal static readonly string[] PartLabels =
            { "ভৌত ও রাসায়নিক পরিবর্তন", "বিক্রিয়ার দিক ও তাপ", "জারণ-বিজারণ", "বিক্রিয়ার প্রকারভেদ", "বাস্তব জীবনে বিক্রিয়া", "বিক্রিয়ার হার" };

        internal static readonly string[] PartTags = { "৭.১", "৭.২.১", "৭.২.৩", "৭.৩", "৭.৪", "৭.৫" };

        internal static readonly string[] Hints =
        {
            "ঘোরান · জুম করুন · তাপমাত্রা বদলান বা আগুন দিন",
            "ঘোরান · জুম করুন · পরিস্থিতি বা বিক্রিয়া বাছুন",
            "ঘোরান · জুম করুন · ইলেকট্রন পাঠান",
            "ঘোরান · জুম করুন · বিক্রিয়ার প্রকার চিনুন",
            "ঘোরান · জুম করুন · দিন বাড়ান বা এসিড প্রশমন করুন",
            "ঘোরান · জুম করুন · ভিনেগার দিন বা তাপমাত্রা বদলান"
        };

        /// <summary>The sort game: the change, "p" (ভৌত) or "c" (রাসায়নিক), and why.</summary>
        internal static readonly string[,] Sort =
        {
            { "বরফ গলে পানি হওয়া", "p", "অণু একই H<sub>2</sub>O, শুধু অবস্থা বদলালো।" },
            { "কাগজ পোড়ানো", "c", "ছাই, CO<sub>2</sub> আর পানি: নতুন পদার্থ।" },
            { "লোহায় মরিচা পড়া", "c", "লোহা অক্সিজেন আর পানির সাথে মিলে নতুন পদার্থ (মরিচা) হলো।" },
            { "লবণ পানিতে গলানো", "p", "পানি শুকালে লবণ আবার ফিরে আসে।" },
            { "দুধ থেকে দই হওয়া", "c", "ব্যাকটেরিয়া দুধের শর্করাকে ল্যাকটিক এসিডে বদলায়।" },
            { "কাচ ভাঙা", "p", "টুকরোগুলো একই কাচ।" }
        };

        internal static readonly Example[] ChExamples =
        {
            new Example { icon = 19, title = "রান্নার গ্যাস জ্বালানো", tag = "রাসায়নিক", body = "CH<sub>4</sub> পুড়ে CO<sub>2</sub>, পানি আর তাপ: নতুন পদার্থ তৈরি হয়।" },
            new Example { icon = 29, title = "কেটলিতে পানি ফোটানো", tag = "ভৌত", body = "পানি বাষ্প হয়, ঠান্ডা হলে আবার পানি: অণু একই থাকে।" }
        };

        /// <summary>
        /// RtQ[i] is answered by RtA[i].
        /// </summary>
        internal static readonly string[] RtQ =
        {
            "কোন টেস্টটিউবে বুদবুদ সবচেয়ে দ্রুত উঠল?",
            "বুদবুদের গ্যাসটি কী?",
            "১ আর ৩ নম্বরে বুদবুদ উঠল না কেন?"
        };

        internal static readonly string[] RtA =
        {
            "৪ নম্বরে: গরম পানিতে বিক্রিয়ার হার বেশি",
            "কার্বন ডাই-অক্সাইড (CO<sub>2</sub>)",
            "ওগুলোতে ভিনেগার (এসিড) দেওয়া হয়নি, শুধু পানি"
        };

        /// <summary>
        /// Example: 12 becomes ১২; a minus sign from ToString passes through unchanged.
        /// </summary>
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

        internal static string Bn(float v, string fmt = "0")
        {
            // The invariant culture keeps '.' as the decimal mark on any device locale, so
            // Bn(2.5f, "0.0") gives ২.৫.
            return Bn(v.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>An oxidation number with its sign: +৬, −৩, ০.</summary>
        internal static string On(int v)
        {
            // Negative values are passed as −v, so the typographic minus '−' replaces the '-'
            // ToString would add; zero gets no sign.
            return v > 0 ? "+" + Bn(v) : v < 0 ? "−" + Bn(-v) : Bn(0);
        }

        internal struct Example
        {
            /// <summary>
            /// icon holds a numeric id and tag the kind of change shown beside the title.
            /// </summary>
            public int icon;
            public string title;
            public string tag;
            public string body;
        }
    }
}
