/*
 * Turns the current tab's values and results into everything the player reads: a Bangla question
 * and given-values list, TeXDraw working steps, a boxed TeX answer, plain answer title and value
 * strings, and a bar chart. Refresh calls Solve before building any text, and the builders then
 * read result fields such as _ip, _is, _r, _if, _itot and _w. Every builder branches on the tab's
 * mode ("series", "res", "cur", otherwise energy), except Question, which branches on the tab id.
 * SetupGraph swaps the scene's ForceDistanceGraph for a CurrentGraph, and UpdateGraph returns
 * early unless that graph exists and is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TorsaTra._SSC.Scripts.Physics.Chapter11.New;
using TorsaTra._SSC.Scripts.Physics.StaticElectricity;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class EnergyLab : MonoBehaviour
    {
        /// <summary>
        /// Maps each ASCII digit to the Bengali digit at the same offset from '০' and leaves every
        /// other character, including '.', unchanged, so "12.5" keeps its decimal point; it is
        /// applied only to counts and days inside Bangla text.
        /// </summary>
        static string Bn(string s) => new string(s.Select(c => c >= '0' && c <= '9' ? (char)('০' + c - '0') : c).ToArray());
        /// <summary>
        /// Plain-text number format: NaN prints "-", either infinity prints "∞", and anything under
        /// 1e-300 in magnitude prints "0", which keeps Log10 away from zero; d is the number of
        /// significant digits kept.
        /// </summary>
        static string N(double v, int d = 4)
        {
            if (double.IsNaN(v)) return "-"; if (double.IsInfinity(v)) return "∞"; if (Math.Abs(v) < 1e-300) return "0";
            // Decimal exponent of the leading digit, e.g. 0.227 gives -1 and 484 gives 2.
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            // Values from 0.01 up to just under a million print as plain decimals rounded to d
            // significant digits: 0.2272727 with d = 3 gives e = -1, so 3 decimals and "0.227";
            // 484 with d = 4 keeps 1 decimal, which the format trims to "484".
            if (e >= -2 && e <= 5) return Math.Round(v, Math.Max(0, d - 1 - e)).ToString("0.#####", Inv);
            // If the mantissa would round to 10, the exponent moves up one: 9999999 gives e = 6
            // and m = 9.999999, which rounds to 10.00, so e becomes 7 and the output is "1 ×
            // 10<sup>7</sup>" rather than "10 × 10<sup>6</sup>".
            double m = v / Math.Pow(10, e); if (Math.Abs(Math.Round(m, 2)) >= 10) { e++; m = v / Math.Pow(10, e); }
            return m.ToString("0.##", Inv) + " × 10<sup>" + e + "</sup>";
        }
        /// <summary>
        /// Same rounding and exponent rules as N, but the output is TeX: "\infty" for infinity and
        /// "m \times 10^{e}" for the scientific form, for use in the TeXDraw step and result
        /// strings.
        /// </summary>
        static string T(double v, int d = 4)
        {
            if (double.IsNaN(v)) return "-"; if (double.IsInfinity(v)) return "\\infty"; if (Math.Abs(v) < 1e-300) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 5) return Math.Round(v, Math.Max(0, d - 1 - e)).ToString("0.#####", Inv);
            double m = v / Math.Pow(10, e); if (Math.Abs(Math.Round(m, 2)) >= 10) { e++; m = v / Math.Pow(10, e); }
            return m.ToString("0.##", Inv) + " \\times 10^{" + e + "}";
        }
        /// <summary>
        /// Formats v with T and wraps it in a TeX \color group, so the numbers substituted into a
        /// formula carry the colour given by hex.
        /// </summary>
        static string Var(string hex, double v) => "\\color{" + hex + "}{" + T(v) + "}";

        /// Every number on screen: question (Bangla), steps and answer (TeXDraw).
        void Refresh()
        {
            // Solve runs first, so every string built below reads result fields computed from the
            // current values.
            Solve();
            if (exampleLabel) exampleLabel.text = MultiLangText.Process(Question());
            if (panelInfoTxt) panelInfoTxt.text = MultiLangText.Process(Given());
            if (eq1ExplanationTxt) eq1ExplanationTxt.text = StepsTex();
            if (eq1ResultTxt) eq1ResultTxt.text = ResultTex();
        }

        string Question()
        {
            // Source reference in brackets, appended to every question variant.
            string src = " [" + _cur.src + "]";
            // Picks the question text by tab id; device counts and day counts go through Bn for
            // Bengali digits, while wattages and voltages stay in ASCII digits.
            switch (_cur.id)
            {
                case "113":
                    return "বিল্ডিং এর ছাদে কাজ করার জন্য " + Bn(N(Val("N"))) + "টি " + N(Val("P")) + "W এর বাল্ব " + N(Val("V")) + "V উৎসের সাথে শ্রেণিতে যুক্ত করা হলো। তড়িৎ প্রবাহ নির্ণয় কর।" + src;
                case "114":
                    return "একটি অফিসে 100W এর তিনটি ফ্যান এবং " + N(Val("P")) + "W এর চারটি বাতি " + N(Val("V")) + "V বিভবান্তরে সংযুক্ত আছে। রাত্রিকালে ব্যবহৃত একটি বাতির রোধ নির্ণয় করো।" + src;
                case "115":
                    return "তমালের বাসায় 70 ওয়াটের 3টি ফ্যান এবং " + N(Val("P")) + " ওয়াটের 5টি বাতি আছে। তার বাসার বিদ্যুৎ ব্যবস্থা " + N(Val("V")) + "V বিদ্যুৎ সরবরাহ লাইনের সাথে সংযুক্ত। একটি বাতির রোধ নির্ণয় করো।" + src;
                case "116":
                    return "একটি কক্ষে বিদ্যুৎ সংযোগের জন্য উপকরণ হিসেবে " + N(Val("fan")) + "W এর একটি ফ্যান, " + N(Val("bulb")) + "W এর একটি বাল্ব, " + N(Val("fridge")) + "W এর একটি ফ্রিজ এবং " + N(Val("F")) + "A এর একটি ফিউজ আনা হলো। কক্ষটি " + N(Val("V")) + "V এর বৈদ্যুতিক লাইনের সাথে যুক্ত হবে। ফ্যানের মধ্য দিয়ে প্রবাহিত বিদ্যুতের পরিমাণ নির্ণয় করো।" + src;
                case "117":
                    return "প্রতিটি " + N(Val("bP")) + "W এর " + Bn(N(Val("bN"))) + "টি বাতি একত্রে " + N(Val("bH")) + " ঘণ্টা ব্যবহার করলে, কী পরিমাণ বিদ্যুৎ শক্তি ব্যয় হবে? নির্ণয় কর।" + src;
                case "118":
                    return "তমালের বাসায় " + N(Val("fP")) + " ওয়াটের " + Bn(N(Val("fN"))) + "টি ফ্যান এবং " + N(Val("bP")) + " ওয়াটের " + Bn(N(Val("bN"))) + "টি বাতি আছে। তার বাসায় প্রতিদিন " + N(Val("fH")) + " ঘণ্টা করে ফ্যান এবং " + N(Val("bH")) + " ঘণ্টা করে বাতি চালানো হয়। তার বাসার বিদ্যুৎ ব্যবস্থা 220V লাইনের সাথে সংযুক্ত। " + Bn(N(Val("D"))) + " দিনের এক মাসে ফ্যান ও বাতির জন্য মোট কত ইউনিট বিদ্যুৎ শক্তি খরচ হবে?" + src;
                // Any id not matched above gets the fan-versus-lamp monthly comparison question.
                default:
                    return "একটি অফিসে " + N(Val("fP")) + "W এর " + Bn(N(Val("fN"))) + "টি ফ্যান এবং " + N(Val("bP")) + "W এর " + Bn(N(Val("bN"))) + "টি বাতি 220V বিভবান্তরে সংযুক্ত আছে। প্রতিদিন ফ্যানগুলো " + N(Val("fH")) + " ঘণ্টা এবং বাতিগুলো " + N(Val("bH")) + " ঘণ্টা করে ব্যবহার করা হয়। " + Bn(N(Val("D"))) + " দিনের এক মাসে ফ্যান ও বাতির মধ্যে কোনটিতে বেশি বিদ্যুৎশক্তি ব্যয় হবে?" + src;
            }
        }

        /// <summary>
        /// Extra line appended to the given list; Given drops it when it returns the empty string.
        /// </summary>
        string Note()
        {
            switch (_cur.mode)
            {
                case "series":
                    // The book's identical question (two 100 W - 220 V bulbs) prints 0.91 A as the
                    // answer. Kirchhoff, done correctly, gives 0.227 A in both Bangla formulations
                    // of the question. Say plainly, don't silently pick a side.
                    if (Val("P") == 100 && Val("V") == 220 && Val("N") == 2)
                        return "বইয়ের উত্তর 0.91 A ছাপা হয়েছে, কিন্তু শ্রেণি সংযোগে সঠিক প্রবাহ 0.227 A। বাল্বে ক্লিক করে শ্রেণি ↔ সমান্তরাল বদলে দেখো।";
                    return "";
                // Fuse warning only when the total current of the switched-on devices exceeds the
                // fuse rating F; otherwise nothing is added.
                case "cur":
                    return _itot > Val("F")
                        ? "সাবধান: চালু যন্ত্রগুলোর মোট প্রবাহ " + N(_itot, 3) + " A, ফিউজের সীমা " + N(Val("F")) + " A। ফিউজ গলে যাবে! কিছু যন্ত্র বন্ধ করে বোর্ডে ক্লিক করো।" : "";
                // Bill line: units consumed times the "rate" value, e.g. 12 units at 5 taka each
                // shows 60 taka, tagged "(LED)" when the LED option is on.
                case "energy":
                    return "বিল ≈ " + N(_w) + " ইউনিট × " + N(Val("rate")) + " টাকা = " + N(_w * Val("rate")) + " টাকা" + (_led ? " (LED)" : "");
                default: return "";
            }
        }

        /// <summary>
        /// Builds the given-values block line by line and joins the lines with newlines, ending
        /// with the unknown being asked for and then any note.
        /// </summary>
        string Given()
        {
            // One line per quantity: Bangla units, and the device count attached to
            // the running time it belongs with.
            var L = new List<string> { "এখানে," };
            switch (_cur.mode)
            {
                case "series":
                    L.Add("প্রতিটি বাল্বের রেটিং = " + N(Val("P")) + " W, " + N(Val("V")) + " V");
                    L.Add("বাল্বের সংখ্যা = " + Bn(N(Val("N"))));
                    L.Add("তড়িচ্চালক শক্তি, V = " + N(Val("V")) + " V");
                    L.Add("তড়িৎ প্রবাহ, I = ?");
                    break;
                case "res":
                    L.Add("একটি বাতির ক্ষমতা, P = " + N(Val("P")) + " W");
                    L.Add("বিভবান্তর, V = " + N(Val("V")) + " V");
                    L.Add("রোধ, R = ?");
                    break;
                case "cur":
                    L.Add("ফ্যানের ক্ষমতা, P = " + N(Val("fan")) + " W");
                    L.Add("তড়িচ্চালক শক্তি, V = " + N(Val("V")) + " V");
                    L.Add("বিদ্যুৎ প্রবাহ, I = ?");
                    break;
                default:
                    // Day multiplier: a single-use tab counts one day, so its times are shown as
                    // plain hours with no day product.
                    double d = _cur.single ? 1 : Val("D");
                    // The fan lines appear only when there are fans; the time line shows the days
                    // × daily-hours product next to the total _fT.
                    if (Val("fN") > 0) { L.Add("ফ্যান = " + Bn(N(Val("fN"))) + "টি × " + N(Val("fP")) + " W = " + N(Val("fN") * Val("fP")) + " W"); L.Add("ফ্যানের সময় = " + (_cur.single ? N(Val("fH")) + " h" : "(" + Bn(N(d)) + " × " + N(Val("fH")) + ") h = " + N(_fT) + " h")); }
                    // Lamp power uses _bPeff rather than the raw "bP" value, and the line is
                    // tagged "(LED)" when that option is on.
                    if (Val("bN") > 0) { L.Add("বাতি = " + Bn(N(Val("bN"))) + "টি × " + N(_bPeff) + " W = " + N(Val("bN") * _bPeff) + " W" + (_led ? " (LED)" : "")); L.Add("বাতির সময় = " + (_cur.single ? N(Val("bH")) + " h" : "(" + Bn(N(d)) + " × " + N(Val("bH")) + ") h = " + N(_bT) + " h")); }
                    // Comparison tabs ask which consumes more instead of asking for W.
                    L.Add(_cur.compare ? "কোনটিতে বেশি শক্তি?" : "ব্যয়িত শক্তি, W = ?");
                    break;
            }
            string note = Note();
            if (note.Length > 0) L.Add(note);
            return string.Join("\n", L);
        }

        /// <summary>
        /// Builds the TeXDraw working as a list of formula lines, then joins them with TeX line
        /// breaks, each line indented by \quad.
        /// </summary>
        string StepsTex()
        {
            var s = new List<string>();
            double V = Val("V");
            switch (_cur.mode)
            {
                case "series":
                    {
                        // This local N hides the N formatter within the block, which is why every
                        // number here goes through T.
                        double N = Val("N"), Rp = N * _rb;
                        // With P = 100 W, V = 220 V and N = 2 this line shows 200 over 220, about
                        // 0.909 A, which is the current the bulbs would draw at full rating in
                        // parallel (_ip).
                        s.Add("I = \\frac{P}{V} = \\frac{" + Var(ColA, N * Val("P")) + "}{" + Var(ColB, V) + "} = " + T(_ip, 3) + "\\ \\text{A}");
                        s.Add("R = \\frac{V^{2}}{P} = \\frac{(" + T(V) + ")^{2}}{" + T(Val("P")) + "} = " + T(_rb) + "\\ \\Omega");
                        s.Add("R_{s} = " + T(N) + " \\times " + T(_rb) + " = " + T(Rp) + "\\ \\Omega");
                        // Continuing that example: each bulb's resistance is 220² / 100 = 484 Ω,
                        // so the series total is 968 Ω and 220 / 968 is about 0.227 A (_is).
                        s.Add("I = \\frac{V}{R_{s}} = \\frac{" + T(V) + "}{" + T(Rp) + "} = " + T(_is, 3) + "\\ \\text{A}");
                        s.Add("P_{b} = I^{2}R = " + T(_ps, 3) + "\\ \\text{W}");
                    }
                    break;
                case "res":
                    s.Add("P = \\frac{V^{2}}{R}");
                    s.Add("\\text{or, }R = \\frac{V^{2}}{P}");
                    s.Add("\\hphantom{\\text{or, }}R = \\frac{(" + Var(ColB, V) + ")^{2}}{" + Var(ColA, Val("P")) + "} = " + T(_r, 5) + "\\ \\Omega");
                    break;
                case "cur":
                    s.Add("P = VI");
                    s.Add("\\text{or, }I = \\frac{P}{V}");
                    s.Add("\\hphantom{\\text{or, }}I = \\frac{" + Var(ColA, Val("fan")) + "}{" + Var(ColB, V) + "} = " + T(_if, 3) + "\\ \\text{A}");
                    s.Add("I_{total} = " + T(_itot, 3) + "\\ \\text{A}\\ " + (_itot > Val("F") ? ">" : "<") + " " + T(Val("F")) + "\\ \\text{A}");
                    break;
                default:
                    {
                        // Total fan power and total lamp power; lamps use the effective per-lamp
                        // wattage _bPeff.
                        double pw1 = Val("fN") * Val("fP"), pw2 = Val("bN") * _bPeff;
                        s.Add("W = \\frac{Pt}{1000}\\ \\text{kWh}");
                        // The W1 line appears only when there are fans and they run for some time.
                        if (Val("fN") > 0 && Val("fH") > 0) s.Add("W_{1} = \\frac{" + Var(ColA, pw1) + " \\times " + Var(ColB, _fT) + "}{1000} = " + T(_w1));
                        // The lamp line is labelled W2 when fans exist, and plain W when the lamps
                        // are the only load.
                        if (Val("bN") > 0 && Val("bH") > 0) s.Add((Val("fN") > 0 ? "W_{2}" : "W") + " = \\frac{" + Var(ColA, pw2) + " \\times " + Var(ColB, _bT) + "}{1000} = " + T(_w2));
                        // The sum line appears only when both device types are present and the tab
                        // is not a comparison; the guard checks counts, not hours.
                        if (Val("fN") > 0 && Val("bN") > 0 && !_cur.compare) s.Add("W = W_{1} + W_{2} = " + T(_w1) + " + " + T(_w2) + " = " + T(_w));
                        // Comparison tabs end with the relation between the fan energy W1 and the
                        // lamp energy W2, including equality.
                        if (_cur.compare) s.Add(_w2 > _w1 ? "W_{2} > W_{1}" : _w1 > _w2 ? "W_{1} > W_{2}" : "W_{1} = W_{2}");
                    }
                    break;
            }
            return string.Join(" \\\\ ", s.Select(x => "\\quad " + x));
        }

        /// <summary>
        /// Boxed final answer in TeX; the series tab shows the series current when _ser is set and
        /// the parallel current otherwise, matching the bar that UpdateGraph leaves undimmed.
        /// </summary>
        string ResultTex()
        {
            switch (_cur.mode)
            {
                case "series": return "\\quad \\therefore \\boxed{I = " + T(_ser ? _is : _ip, 3) + "\\ \\text{A}}";
                case "res": return "\\quad \\therefore \\boxed{R = " + T(_r, 5) + "\\ \\Omega}";
                case "cur": return "\\quad \\therefore \\boxed{I = " + T(_if, 3) + "\\ \\text{A}}";
                default:
                    return _cur.compare ? "\\quad \\therefore \\boxed{W_{1} = " + T(_w1) + ",\\ W_{2} = " + T(_w2) + "\\ \\text{kWh}}"
                        : "\\quad \\therefore \\boxed{W = " + T(_w) + "\\ \\text{kWh}}";
            }
        }

        string AnswerTitle()
        {
            switch (_cur.mode)
            {
                case "series": return _ser ? "শ্রেণিতে প্রকৃত প্রবাহ" : "সমান্তরালে প্রবাহ";
                case "res": return "একটি বাতির রোধ";
                case "cur": return "ফ্যানের মধ্য দিয়ে প্রবাহ";
                default:
                    // For comparisons the title names the larger consumer, or states that both are
                    // equal.
                    if (_cur.compare) return _w2 > _w1 ? "বাতিতে বেশি শক্তি ব্যয় হবে" : _w1 > _w2 ? "ফ্যানে বেশি শক্তি ব্যয় হবে" : "দুটিতে সমান শক্তি";
                    return Val("fN") > 0 ? "মোট বিদ্যুৎ শক্তি" : "ব্যয়িত বিদ্যুৎ শক্তি";
            }
        }

        /// <summary>
        /// Plain-text counterpart of ResultTex using N, with Ω and A units and "ইউনিট" for kWh.
        /// </summary>
        string AnswerValue()
        {
            switch (_cur.mode)
            {
                case "series": return N(_ser ? _is : _ip, 3) + " A";
                case "res": return N(_r, 5) + " Ω";
                case "cur": return N(_if, 3) + " A";
                // Comparison answers list both energies joined by "ও".
                default: return _cur.compare ? N(_w1) + " ও " + N(_w2) + " ইউনিট" : N(_w) + " ইউনিট";
            }
        }

        // ========================================================================
        //  Bar graph (replaces the scene's force-distance graph)
        // ========================================================================
        void SetupGraph()
        {
            // Searches inactive children too, so a graph object disabled in the scene is still
            // found; with no graph the stage keeps no bar chart and UpdateGraph returns early.
            var fdg = GetComponentInChildren<ForceDistanceGraph>(true);
            if (!fdg) return;
            fdg.enabled = false;
            if (fdg.markerDot) fdg.markerDot.gameObject.SetActive(false);
            // A prefab asset has no valid scene, so only a label object that lives in the scene is
            // deactivated and the asset itself is left alone.
            if (fdg.axisLabelPrefab && fdg.axisLabelPrefab.scene.IsValid()) fdg.axisLabelPrefab.SetActive(false);

            var go = new GameObject("CurrentGraph", typeof(RectTransform));
            go.layer = fdg.gameObject.layer;
            var rt = (RectTransform)go.transform;
            rt.SetParent(fdg.transform, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Anchors at 0 and 1 with zero offsets stretch the new graph over the old graph's
            // whole rect.
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            // Places the graph second among its siblings, after the first child and under later
            // ones in UI draw order; when it is the only child, the index falls back to 0.
            rt.SetSiblingIndex(Mathf.Min(1, fdg.transform.childCount - 1));

            _graph = go.AddComponent<CurrentGraph>();
            _graph.raycastTarget = false;
            _graph.marginLeft = 60f;
            _graph.marginBottom = 62f;
            _graph.marginTop = 30f;
            _graph.marginRight = 24f;
            _graph.xAxisTitle = fdg.xAxisTitle;
            _graph.yAxisTitle = fdg.yAxisTitle;
            _graph.labelPrefab = fdg.xAxisTitle;
            // Bar labels use 80% of the axis title size, but never less than 12, so a size of 30
            // gives 24 and a size of 10 gives 12.
            if (fdg.xAxisTitle) _graph.labelFontSize = Mathf.Max(12f, fdg.xAxisTitle.fontSize * 0.8f);
            // Without an axis title to clone, the graph gets no title text.
            if (!fdg.xAxisTitle) return;

            // The title is cloned from the axis title so it shares its font and material, then it
            // is re-anchored along the top edge of the graph.
            TMP_Text title = Instantiate(fdg.xAxisTitle, fdg.transform);
            title.name = "Graph Title";
            var tr = title.rectTransform;
            tr.anchorMin = new Vector2(0f, 1f);
            tr.anchorMax = new Vector2(1f, 1f);
            tr.pivot = new Vector2(0.5f, 1f);
            tr.localRotation = Quaternion.identity;
            tr.anchoredPosition = new Vector2(0f, -2f);
            // Negative width makes it 20 units narrower than the parent; height is a fixed 26,
            // sitting 2 units below the top.
            tr.sizeDelta = new Vector2(-20f, 26f);
            title.alignment = TextAlignmentOptions.Top;
            title.enableAutoSizing = false;
            title.textWrappingMode = TextWrappingModes.NoWrap;
            title.fontSize = _graph.labelFontSize * 1.2f;
            _graph.titleText = title;
        }

        /// <summary>
        /// Shorthand for a bar entry; dim marks a bar that is drawn de-emphasised.
        /// </summary>
        static CurrentGraph.BarItem Bar(string label, string sub, double value, Color color, bool dim = false) =>
            new CurrentGraph.BarItem { label = label, sub = sub, value = value, color = color, dim = dim };

        void UpdateGraph()
        {
            // Skips the update until SetupGraph has created the graph and while it is inactive.
            if (!_graph || !_graph.isActiveAndEnabled) return;
            double V = Val("V");
            switch (_cur.mode)
            {
                case "series":
                    // Series tab: each bulb's actual power in series against its rated power in
                    // parallel, with a reference line at the rating; whichever arrangement is not
                    // selected is dimmed. With V = 220 and N = 2 the series bar is labelled 110 V.
                    _graph.ShowBars(new CurrentGraph.BarView
                    {
                        title = "প্রতিটি বাল্বের প্রকৃত ক্ষমতা", yTitle = "P (W)", unit = "W",
                        refValue = Val("P"), refLabel = "রেটিং " + N(Val("P")) + " W",
                        items = new[]
                        {
                            Bar("শ্রেণিতে", N(V / Val("N")) + " V পায়", _ps, Field, !_ser),
                            Bar("সমান্তরালে", N(V) + " V পায়", Val("P"), Gold, _ser)
                        }
                    });
                    break;
                case "res":
                    // Resistance tab: this lamp's resistance next to the fan's resistance, showing
                    // that higher wattage means lower resistance.
                    _graph.ShowBars(new CurrentGraph.BarView
                    {
                        title = "ক্ষমতা বনাম রোধ: যত ওয়াট, তত কম রোধ", yTitle = "R (Ω)", unit = "Ω",
                        items = new[]
                        {
                            Bar("এই বাতি", N(Val("P")) + " W", _r, Gold),
                            Bar("ফ্যান", N(_cur.fanP) + " W", _rf, Muted)
                        }
                    });
                    break;
                case "cur":
                    {
                        var devs = new List<CurrentGraph.BarItem>();
                        // One bar per device key, four in all; a device whose "on_" value is not
                        // positive shows zero current and is dimmed. A 100 W fan on 220 V shows
                        // about 0.455 A.
                        for (int i = 0; i < 4; i++)
                        {
                            bool on = Val("on_" + DevKeys[i]) > 0;
                            devs.Add(Bar(DevNames[i], N(Val(DevKeys[i])) + " W", on ? Val(DevKeys[i]) / V : 0, Field, !on));
                        }
                        // The total bar turns Pos-coloured once the total current exceeds the fuse
                        // rating, which is also drawn as the reference line.
                        devs.Add(Bar("মোট", "", _itot, _itot > Val("F") ? Pos : Gold));
                        _graph.ShowBars(new CurrentGraph.BarView
                        {
                            title = "কোন যন্ত্র কত প্রবাহ নেয় (মোট বনাম ফিউজ)", yTitle = "I (A)", unit = "A",
                            refValue = Val("F"), refLabel = "ফিউজ " + N(Val("F")) + " A",
                            items = devs.ToArray()
                        });
                    }
                    break;
                default:
                    {
                        var energy = new List<CurrentGraph.BarItem>();
                        // Energy bars read the running totals in _sim rather than the solved _w1
                        // and _w2, and include only the device types that are present; the total
                        // bar is always shown.
                        if (Val("fN") > 0) energy.Add(Bar("ফ্যান", "", _sim.Ef, Field));
                        if (Val("bN") > 0) energy.Add(Bar(_led ? "বাতি (LED)" : "বাতি", "", _sim.Eb, Force));
                        energy.Add(Bar("মোট", "", _sim.Ef + _sim.Eb, Gold));
                        _graph.ShowBars(new CurrentGraph.BarView
                        {
                            title = _cur.single ? "সময়ের সাথে শক্তি (ইউনিট)" : "মাসজুড়ে জমা হওয়া শক্তি (ইউনিট)",
                            yTitle = "kWh", unit = "",
                            items = energy.ToArray()
                        });
                    }
                    break;
            }
        }

        // ========================================================================
        //  Runtime procedural stage
        // ========================================================================
        readonly Dictionary<Color, Material> _solids = new Dictionary<Color, Material>();
        /// <summary>
        /// Runtime objects held by this component, kept as plain UnityEngine.Object references.
        /// </summary>
        readonly List<Object> _owned = new List<Object>();
        readonly List<Part> _parts = new List<Part>();
        /// <summary>
        /// Fixed-size label slots; _labelIndex maps a string key to a slot in this array.
        /// </summary>
        StageLabel[] _labels = new StageLabel[48];
        readonly Dictionary<string, int> _labelIndex = new Dictionary<string, int>();

        float _labelTop = -1f;
        [Range(10, 48), Header("Labels")]
        public float labelFontPx = 22f;
        readonly Dictionary<RectTransform, float> _rowY = new Dictionary<RectTransform, float>();

        /// <summary>
        /// These four lists are filled together, so index i in each refers to the same popup
        /// button.
        /// </summary>
        readonly List<Button> _popButtons = new List<Button>();
        readonly List<TextMeshProUGUI> _popButtonTexts = new List<TextMeshProUGUI>();
        readonly List<Outline> _popButtonOutlines = new List<Outline>();
        readonly List<PopAction> _popActions = new List<PopAction>();

        [Header("Lights"), Range(0, 10)]
        public int maxBulbLights = 4;
        [Range(0f, 10f)]
        public float bulbLightStrength = 3f;

        /// <summary>
        /// Fixed-capacity part arrays: 11 planks and 5 frame parts, 60 wire parts in each of the
        /// two wire arrays, 10 fans, 10 bulbs, 4 iron legs and 4 shadows.
        /// </summary>
        readonly Part[] _planks = new Part[11], _frame = new Part[5];
        readonly Part[] _wires = new Part[60], _wiresN = new Part[60];
        readonly Fan3[] _fans = new Fan3[10];
        readonly Bulb3[] _bulbs = new Bulb3[10];
        readonly Part[] _ironLegs = new Part[4], _shadows = new Part[4];
        readonly List<Hit> _hits = new List<Hit>();
        readonly List<List<Vector3>> _paths = new List<List<Vector3>>(); readonly List<double> _pathI = new List<double>();
        [Header("Stage"), Range(0.008f, 0.06f)]
        public float labelTextSize = 0.020f;
        [Range(0.3f, 2f)] public float stageScale = 0.8f;
        public Vector3 stageOffset = Vector3.zero;  // nudge the whole stage (stage-local)
        [Range(-90f, 0f)] public float stageTilt = -22f;
        [Range(0.02f, 0.3f)] public float electronSize = 0.045f;
        [Range(0f, 4f)] public float glowStrength = 1.6f;
        [Range(0f, 8f)] public float roomLightStrength = 2.5f;
        [SerializeField] float worldLabelSize = 3f;
        public string colorProperty = "_BaseColor";

        [Header("Result Popup")]
        [SerializeField] float popDuration = 0.35f;
        [SerializeField] float popStartScale = 0.6f;
        [SerializeField] Ease popEase = Ease.OutBack;

        // ---- build -----------------------------------------------------------
        Tab _cur = Tabs[0]; int _mode = -1;
        /// <summary>
        /// Named double values keyed by string.
        /// </summary>
        readonly Dictionary<string, double> _v = new Dictionary<string, double>();
        /// <summary>
        /// _ser starts true, so ResultTex, AnswerTitle, AnswerValue and the series bars all start
        /// on the series arrangement.
        /// </summary>
        bool _ser = true, _fuseOk = true;
        readonly List<Ctrl> _ctrls = new List<Ctrl>();
        readonly List<Row> _rows = new List<Row>();
        readonly Sim _sim = new Sim();
    }
}
