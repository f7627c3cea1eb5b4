/*
 * Holds the Bengali text for a five-part chemistry lesson (sections 5.5 to 5.9), along with small
 * helpers that format chemistry text using rich-text tags, and a UI graphic that draws a line. The
 * text covers headings, bodies, notes, one memory-aid card per part, per-part labels and hints,
 * and element symbols and names indexed by atomic number. Sub turns digit runs into subscripts,
 * Charge turns a signed charge into a superscript, and Bn converts ASCII digits to Bengali digits.
 * IonsCurve draws a polyline from normalized points as a strip of quads inside its RectTransform;
 * callers replace the points through SetPoints, which queues a mesh rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    internal static class IonsContent
    {
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        /// <summary>
        /// The six letters are used as given; valid indexes run from 0 to 5.
        /// </summary>
        internal const string Shells = "KLMNOP";

        /// <summary>
        /// One memory-aid card: icon is an integer passed to the code that shows the card, and
        /// title, tag and body are display text; body may contain &lt;sub&gt; and &lt;sup&gt; tags.
        /// </summary>
        internal struct Example
        {
            public int icon;
            public string title, tag, body;
        }



        // Section 5.5
        internal const string SEyebrow = "৫.৫ · আণবিক ও গাঠনিক সংকেত";
        internal const string STitle = "কয়টি পরমাণু, আর কে কার সাথে যুক্ত";
        /// <summary>
        /// These strings embed &lt;b&gt;, &lt;sub&gt; and &lt;sup&gt; tags, so they only render as
        /// intended in a text component with rich text enabled.
        /// </summary>
        internal const string SBody =
            "<b>আণবিক সংকেত</b> বলে অণুতে কোন মৌলের কয়টি পরমাণু আছে, যেমন প্রোপেন C<sub>3</sub>H<sub>8</sub>। " +
            "<b>গাঠনিক সংকেত</b> বলে পরমাণুগুলো কীভাবে সাজানো আর কে কার সাথে যুক্ত। প্রতিটি রেখা (−) একটি বন্ধন।";
        internal const string SFormulaNote = "গুনে ঠিক উত্তর দিলে দুটি সংকেতই খুলবে। 3D-তে কোনো C-তে চাপ দিলে দেখবেন তার ঠিক ৪টি রেখা।";

        // Section 5.6
        internal const string OEyebrow = "৫.৬ · অষ্টক ও দুই-এর নিয়ম";
        internal const string OTitle = "প্রতিটি পরমাণুর চারপাশে কয়টি ইলেকট্রন?";
        internal const string OBody =
            "অণু গঠনের সময় প্রতিটি পরমাণু ইলেকট্রন গ্রহণ, বর্জন বা <b>ভাগাভাগি</b> করে " +
            "সর্বশেষ শক্তিস্তরে <b>৮টি</b> ইলেকট্রন পেতে চায়, এটাই <b>অষ্টক নিয়ম</b>। কিন্তু সবাই ৮ পায় না। " +
            "তাই <b>দুই-এর নিয়ম</b>: সর্বশেষ শক্তিস্তরে ইলেকট্রন থাকবে <b>জোড়ায় জোড়ায়</b>।";
        internal const string OTableNote = "প্রতিটি অণুতে উত্তর দিয়ে জোড়া লাগালে সারি পূরণ হবে। BeCl<sub>2</sub> আর BF<sub>3</sub>-তে কী হয় দেখুন।";

        // Section 5.7
        internal const string NEyebrow = "৫.৭ · নিষ্ক্রিয় গ্যাস ও স্থিতিশীলতা";
        internal const string NTitle = "যাদের কিছু লাগে না, কিছু দেয়ও না";
        internal const string NBody =
            "হিলিয়ামের সর্বশেষ শক্তিস্তরে <b>২টি</b> (দ্বিত্ব), বাকি নিষ্ক্রিয় গ্যাসের <b>৮টি</b> (অষ্টক, ns<sup>2</sup>np<sup>6</sup>) " +
            "ইলেকট্রন। স্তর পূর্ণ, তাই এরা ইলেকট্রন দেয়ও না, নেয়ও না, রাসায়নিকভাবে <b>নিষ্ক্রিয়</b>।";

        // Section 5.8
        internal const string BEyebrow = "৫.৮ · রাসায়নিক বন্ধন";
        internal const string BTitle = "পরমাণুরা একা না থেকে জোড় বাঁধে কেন?";
        internal const string BBody =
            "দুটি পরমাণু কাছাকাছি এলে তাদের সর্বশেষ শক্তিস্তরের ইলেকট্রন ভাগাভাগি (বা গ্রহণ-বর্জন) করে দুজনেই নিষ্ক্রিয় গ্যাসের মতো স্থিতিশীল বিন্যাস পায়। " +
            "তখন তাদের মধ্যে যে <b>আকর্ষণ বল</b> তৈরি হয়, সেটাই <b>রাসায়নিক বন্ধন</b>।";
        internal const string BGraphNote = "বিন্দু যত নিচে, পরমাণু দুটি তত স্থিতিশীল। খাদের তলায় পৌঁছালেই বন্ধন।";

        // Section 5.9
        internal const string IEyebrow = "৫.৯ · ক্যাটায়ন ও অ্যানায়ন";
        internal const string ITitle = "ইলেকট্রন দিলে ক্যাটায়ন, নিলে অ্যানায়ন";
        internal const string IBody =
            "ধাতব পরমাণু সর্বশেষ শক্তিস্তরের ইলেকট্রন <b>ত্যাগ</b> করে ধনাত্মক আয়ন, অর্থাৎ <b>ক্যাটায়ন</b> হয় (Li<sup>+</sup>, Mg<sup>2+</sup>)। " +
            "অধাতু ইলেকট্রন <b>গ্রহণ</b> করে ঋণাত্মক আয়ন, অর্থাৎ <b>অ্যানায়ন</b> হয় (Cl<sup>−</sup>)। দুই ক্ষেত্রেই উদ্দেশ্য নিকটতম নিষ্ক্রিয় গ্যাসের বিন্যাস।";
        /// <summary>
        /// The three lines are joined with \n, so the story shows as three rows in one text
        /// element.
        /// </summary>
        internal const string IStory =
            "<b>লক্ষ্য:</b> নিষ্ক্রিয় গ্যাসের মতো পূর্ণ স্তর (৮টি, H-এর ২টি)\n" +
            "<b>উপায় ১, ভাগাভাগি:</b> H<sub>2</sub>, CH<sub>4</sub>, H<sub>2</sub>O (অণু ও বন্ধন)\n" +
            "<b>উপায় ২, দেওয়া-নেওয়া:</b> Na<sup>+</sup>, Cl<sup>−</sup> (আয়ন)";

        // Section 5.5 examples
        internal static readonly Example[] SExamples = new Example[] {
            new Example {
                icon = 12,
                title = "লেগোর বাক্স আর নকশা",
                tag = "মনে রাখার উপায়",
                body = "আণবিক সংকেত হলো লেগোর বাক্সের গায়ে লেখা \"৩টি কালো, ৮টি সাদা টুকরো\"। " +
                    "গাঠনিক সংকেত হলো ভেতরের নকশা, কোন টুকরো কোথায় বসবে। একই টুকরো দিয়ে আলাদা নকশাও হয়: " +
                    "C<sub>2</sub>H<sub>6</sub>O দিয়ে ইথানল আর ডাইমিথাইল ইথার, দুটি আলাদা পদার্থ।"
            }
        };

        // Section 5.6 examples
        internal static readonly Example[] OExamples = new Example[] {
            new Example {
                icon = 8,
                title = "দুই বন্ধুর এক ছাতা",
                tag = "মনে রাখার উপায়",
                body = "বৃষ্টিতে দুই বন্ধু একটি ছাতা ভাগ করে নিলে দুজনেই ভাবেন \"আমার ছাতা আছে\"। " +
                    "ভাগাভাগি করা ইলেকট্রন জোড়াও তেমন: দুই পরমাণুই নিজের গোনায় ধরে।"
            }
        };

        // Section 5.7 examples
        internal static readonly Example[] NExamples = new Example[] {
            new Example {
                icon = 20,
                title = "ভরা ডিমের খাঁচা",
                tag = "মনে রাখার উপায়",
                body = "ডিমের খাঁচার সব ঘর ভরা থাকলে নতুন ডিম রাখার জায়গা নেই, আর একটি বের করলে খাঁচা " +
                    "অসম্পূর্ণ হয়ে যায়। তাই ভরা খাঁচা যেমন আছে তেমনই থাকে।"
            }
        };

        // Section 5.8 examples
        internal static readonly Example[] BExamples = new Example[] {
            new Example {
                icon = 0,
                title = "বাটিতে মার্বেল",
                tag = "মনে রাখার উপায়",
                body = "বাটির কিনারা থেকে মার্বেল ছেড়ে দিলে গড়িয়ে তলায় গিয়ে থামে, নিজে থেকে আর ওঠে না। " +
                    "পরমাণু দুটিও শক্তির \"বাটির\" তলায় পৌঁছে জোড়া বাঁধে। বন্ধন ভাঙতে বাইরে থেকে শক্তি দিতে হয়।"
            }
        };

        // Section 5.9 examples
        internal static readonly Example[] IExamples = new Example[] {
            new Example {
                icon = 12,
                title = "দোকানের খুচরা",
                tag = "মনে রাখার উপায়",
                body = "সোডিয়ামের কাছে একটি বাড়তি পয়সা (ইলেকট্রন), ক্লোরিনের দরকার ঠিক একটি। " +
                    "সোডিয়াম দিয়ে দিলে দুজনেরই হিসাব মিলে যায়: Na<sup>+</sup> আর Cl<sup>−</sup>।"
            }
        };

        // Parts and Bengali names
        internal static readonly string[] PartLabels = new string[] {
            "আণবিক ও গাঠনিক সংকেত", "অষ্টক ও দুই-এর নিয়ম", "নিষ্ক্রিয় গ্যাস", "রাসায়নিক বন্ধন", "ক্যাটায়ন ও অ্যানায়ন" };
        /// <summary>
        /// PartLabels, BarLabels, PartTags and Hints each hold five entries in the same section
        /// order, so one part index reads all four arrays.
        /// </summary>
        internal static readonly string[] BarLabels = new string[] {
            "AvYweK I MvVwbK ms‡KZ", "AóK I `yB-Gi wbqg", "wbw®Œq M¨vm", "ivmvqwbK eÜb", "K¨vUvqb I A¨vbvqb" };
        internal static readonly string[] PartTags = new string[] {
            "Molecular and Structural Formula", "Octet and Duet Rules", "Inert Gases",
            "Chemical Bonds", "Cations and Anions" };
        internal static readonly string[] Hints = new string[] {
            "ঘোরান · জুম করুন · কোনো পরমাণুতে চাপ দিয়ে তার বন্ধন গুনুন",
            "ঘোরান · জুম করুন · বাইরের পরমাণুতে চাপ দিয়ে জোড়া লাগান",
            "ঘোরান · জুম করুন · সোনালি রিং মানে সর্বশেষ স্তর পূর্ণ",
            "ঘোরান · জুম করুন · দূরত্ব বদলে শক্তির খাদ খুঁজুন",
            "ঘোরান · জুম করুন · বাইরের গোলাপি ইলেকট্রনে চাপ দিলে সরে যাবে" };

        /// <summary>
        /// Indexed by atomic number, with an empty entry at index 0, so Sym[1] is "H" and Sym[20]
        /// is "Ca"; Name follows the same 21-entry layout.
        /// </summary>
        internal static readonly string[] Sym = { "", "H","He","Li","Be","B","C","N","O","F","Ne","Na","Mg","Al","Si","P","S","Cl","Ar","K","Ca" };
        internal static readonly string[] Name = { "",
            "হাইড্রোজেন","হিলিয়াম","লিথিয়াম","বেরিলিয়াম","বোরন","কার্বন","নাইট্রোজেন","অক্সিজেন","ফ্লোরিন",
            "নিয়ন","সোডিয়াম","ম্যাগনেসিয়াম","অ্যালুমিনিয়াম","সিলিকন","ফসফরাস","সালফার","ক্লোরিন","আর্গন","পটাশিয়াম","ক্যালসিয়াম" };

        /// <summary>
        /// Maps only nine symbols to Bengali names; any other symbol comes back unchanged, so "Na"
        /// returns "Na" even though Name holds a Bengali name for it. A null input falls through to
        /// the default branch and returns null.
        /// </summary>
        internal static string ElName(string s)
        {
            switch (s)
            {
                case "C":
                    return "কার্বন";
                case "H":
                    return "হাইড্রোজেন";
                case "O":
                    return "অক্সিজেন";
                case "N":
                    return "নাইট্রোজেন";
                case "Cl":
                    return "ক্লোরিন";
                case "Be":
                    return "বেরিলিয়াম";
                case "B":
                    return "বোরন";
                case "F":
                    return "ফ্লোরিন";
                case "He":
                    return "হিলিয়াম";
                default:
                    return s;
            }
        }

        /// <summary>
        /// Wraps each run of consecutive digits in a single &lt;sub&gt; pair and copies every other
        /// character unchanged; "C2H6O" becomes
        /// "C&lt;sub&gt;2&lt;/sub&gt;H&lt;sub&gt;6&lt;/sub&gt;O", and "C12" becomes
        /// "C&lt;sub&gt;12&lt;/sub&gt;" rather than two separate subscripts. An empty string
        /// returns "".
        /// </summary>
        internal static string Sub(string f)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < f.Length; i++)
            {
                var c = f[i];
                if (c >= '0' && c <= '9')
                {
                    sb.Append("<sub>");
                    // The inner loop consumes the whole digit run, which leaves i one past its
                    // last digit.
                    while (i < f.Length && f[i] >= '0' && f[i] <= '9')
                        sb.Append(f[i++]);
                    sb.Append("</sub>");
                    // Steps back one because the for loop's own i++ would otherwise skip the
                    // character after the run; in "H2O" that character would be the "O".
                    i--;
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }





        /// <summary>
        /// Zero gives an empty string, and a magnitude of 1 omits the digit: 2 gives
        /// "&lt;sup&gt;2+&lt;/sup&gt;" and -1 gives "&lt;sup&gt;−&lt;/sup&gt;". The minus is the
        /// Unicode minus sign, matching the content strings. Math.Abs throws OverflowException for
        /// int.MinValue.
        /// </summary>
        internal static string Charge(int q)
        {
            if (q == 0)
                return "";
            int m = Math.Abs(q);
            return "<sup>" + (m > 1 ? m.ToString() : "") + (q > 0 ? "+" : "−") + "</sup>";
        }

        // Bengali digit conversion
        internal static string Bn(int v)
        {
            // Formats the number first, so any non-digit character such as a leading minus passes
            // through unchanged.
            return Bn(v.ToString());
        }

        internal static string Bn(string s)
        {
            var sb = new System.Text.StringBuilder();
            // The Bengali digits are contiguous starting at '০', so adding the digit's offset maps
            // '7' to '৭'; only ASCII 0–9 are converted.
            foreach (var c in s) sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Points are fractions of the RectTransform's rect: (0,0) maps to the bottom-left corner and
    /// (1,1) to the top-right, so the curve rescales whenever the rect changes size.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class IonsCurve : MaskableGraphic
    {
        /// <summary>
        /// Full line width in the rect's local units; half of it is applied on each side of the
        /// segment.
        /// </summary>
        public float thickness = 3f;
        /// <summary>
        /// Kept out of Unity serialization, so points exist only at runtime; the list reference
        /// never changes, only its contents.
        /// </summary>
        [NonSerialized]
        public readonly List<Vector2> points = new List<Vector2>();

        /// <summary>
        /// Copies the caller's list, so later edits to pts do not change the drawing until
        /// SetPoints is called again. SetVerticesDirty makes Unity call OnPopulateMesh on the next
        /// graphic rebuild.
        /// </summary>
        public void SetPoints(List<Vector2> pts)
        {
            points.Clear();
            points.AddRange(pts);
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // With fewer than two points there is no segment, and the mesh stays empty after the
            // Clear above.
            if (points.Count < 2)
                return;
            var r = rectTransform.rect;
            float ht = thickness * 0.5f;
            var c = (Color32)color;
            for (int i = 0; i < points.Count - 1; i++)
            {
                // For example, with xMin of -50, a width of 100 and x of 0.25, p0.x comes out at
                // -25.
                var p0 = new Vector2(r.xMin + points[i].x * r.width, r.yMin + points[i].y * r.height);
                var p1 = new Vector2(r.xMin + points[i + 1].x * r.width, r.yMin + points[i + 1].y * r.height);
                var dir = p1 - p0;
                // A zero-length segment has no direction to normalize, so it adds no quad.
                if (dir.sqrMagnitude < 1e-6f)
                    continue;
                // Rotating dir by 90 degrees and scaling it to half the thickness gives the quad's
                // half-width offset.
                var perp = new Vector2(-dir.y, dir.x).normalized * ht;
                // Pushes each end out along the segment by 0.3 times the thickness (0.9 when
                // thickness is 3), so neighbouring quads overlap at joints and bends show no gap.
                var ext = dir.normalized * ht * 0.6f;
                // Records the index of this quad's first vertex, so the triangle indices below
                // refer only to the four vertices added next.
                int i0 = vh.currentVertCount;
                vh.AddVert(p0 - perp - ext, c, Vector2.zero);
                vh.AddVert(p0 + perp - ext, c, Vector2.zero);
                vh.AddVert(p1 + perp + ext, c, Vector2.zero);
                vh.AddVert(p1 - perp + ext, c, Vector2.zero);
                // Two triangles split the quad along the diagonal from vertex 0 to vertex 2, both
                // with the same winding.
                vh.AddTriangle(i0, i0 + 1, i0 + 2);
                vh.AddTriangle(i0, i0 + 2, i0 + 3);
            }
        }
    }
}
