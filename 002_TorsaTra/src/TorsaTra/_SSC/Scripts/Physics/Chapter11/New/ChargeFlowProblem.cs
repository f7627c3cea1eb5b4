/*
 * Drives an interactive worked-problem screen for four charge and current exercises, all built on
 * Q = It, with charge from an electron count taken as Q = ne. Awake loads preset inputs for the
 * selected mode, and OnEnable sets up two slider rows whose callbacks write _a and _b and call
 * Changed, which cancels playback and rebuilds the text. Compute is the single source of current,
 * time in seconds, charge and electron count, and Refresh, Answer and Update each call it afresh
 * rather than caching results. Update animates a timed playback from _playStart, feeding a
 * conductor view and a Q–t graph, and shows the answer once playback ends.
 */
using UnityEngine;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11.New
{
    /// <summary>
    /// অধ্যায় ১১ – প্রবাহমাত্রা ও চল তড়িৎ চার্জ। চারটি অঙ্ক।
    /// </summary>
    public class ChargeFlowProblem : MonoBehaviour
    {
        /// <summary>
        /// The mode decides what _a and _b mean and which formula Compute applies.
        /// </summary>
        public enum Mode { P10_ChargeFromCurrent, P11_ChargeInOneMinute, P12_CurrentFromElectrons, P13_CurrentFromCharge }
        /// <summary>একবারের প্লে (সেকেন্ড)।</summary>
        public float playDuration = 6.5f;
        public CurrentLabUI ui;
        public Mode mode;
        /// <summary>
        /// Used both to turn an electron count into charge (P12) and a charge into an electron
        /// count (other modes).
        /// </summary>
        private const double E = 1.6e-19; // বইয়ের মান

        /// <summary>
        /// The two slider inputs: current in A and time in minutes for P10 and P11, electron count
        /// in units of 10^8 and seconds for P12, and charge in C and minutes for P13.
        /// </summary>
        private float _a, _b;
        /// <summary>
        /// Negative means idle; Refresh then shows the answer at once and Update draws the
        /// completed state with k = 1.
        /// </summary>
        private float _playStart = -1f;
        /// <summary>
        /// Animation offset for the moving electrons, reset on each play and advanced only while
        /// the flow phase is on.
        /// </summary>
        private float _flow;

        private bool Electron => mode == Mode.P12_CurrentFromElectrons;
        /// <summary>
        /// True for both modes whose unknown is current; it picks the graph title and phase
        /// wording.
        /// </summary>
        private bool FindCurrent => mode == Mode.P12_CurrentFromElectrons || mode == Mode.P13_CurrentFromCharge;

        /// <summary>
        /// Restores each mode's preset inputs, so a reset discards slider edits.
        /// </summary>
        private void SetBookValues()
        {
            switch (mode)
            {
                // For example, 3 A for 12 min gives 3 × 720 = 2160 C.
                case Mode.P10_ChargeFromCurrent: _a = 3f; _b = 12f; break;
                case Mode.P11_ChargeInOneMinute: _a = 3.5f; _b = 1f; break;       // 210 C
                case Mode.P12_CurrentFromElectrons: _a = 90f; _b = 10f; break;    // n×10^8
                // Default covers P13: 360 C over 2 min gives 360 / 120 = 3 A.
                default: _a = 360f; _b = 2f; break;
            }
        }

        private void Awake() { SetBookValues(); }

        private void OnEnable()
        {
            ui.UseConductorScene();
            // Rows 2 to 4 are hidden because every mode uses only rows 0 and 1.
            for (int i = 2; i < 5; i++) ui.HideRow(i);
            ui.ShowAddRemove(false, false, false);
            switch (mode)
            {
                case Mode.P12_CurrentFromElectrons:
                    // The slider value counts hundreds of millions, so the preset 90 means 9 ×
                    // 10^9 electrons.
                    ui.SetRow(0, "ইলেকট্রন সংখ্যা [× 10<sup>8</sup>]", 10, 200, 10, _a, v => { _a = v; Changed(); });
                    ui.SetRow(1, "সময়, t [s]", 1, 60, 1, _b, v => { _b = v; Changed(); });
                    break;
                case Mode.P13_CurrentFromCharge:
                    ui.SetRow(0, "প্রবাহিত চার্জ, Q [C]", 10, 1000, 10, _a, v => { _a = v; Changed(); });
                    ui.SetRow(1, "সময়, t [min]", 0.5f, 10, 0.5f, _b, v => { _b = v; Changed(); });
                    break;
                // P10 and P11 share the same inputs and ranges and differ only in presets and
                // wording.
                default:
                    ui.SetRow(0, "তড়িৎ প্রবাহ, I [A]", 0.5f, 10, 0.5f, _a, v => { _a = v; Changed(); });
                    ui.SetRow(1, "সময়, t [min]", 0.5f, 30, 0.5f, _b, v => { _b = v; Changed(); });
                    break;
            }
            // Clearing the result makes the answer appear only when Update reaches the end of
            // playback.
            ui.onPlay = () => { _playStart = Time.time; _flow = 0f; ui.SetResult(""); };
            // Rerunning OnEnable rebuilds the sliders with the reloaded presets and reassigns
            // these handlers.
            ui.onReset = () => { SetBookValues(); OnEnable(); };
            ui.SetHint("হলুদ রিং = প্রস্থচ্ছেদ · নীল বিন্দু = ইলেকট্রন · টেনে ঘোরাও");
            _playStart = -1f;
            Refresh();
        }

        /// <summary>
        /// A slider change cancels playback so the answer for the new values shows straight away.
        /// </summary>
        private void Changed() { _playStart = -1f; Refresh(); }

        /// <summary>
        /// Minute inputs are multiplied by 60 before use. For the P12 presets: 90 × 10^8 × 1.6e-19
        /// = 1.44e-9 C, and over 10 s that gives 1.44e-10 A.
        /// </summary>
        private void Compute(out double current, out double seconds, out double charge, out double count)
        {
            switch (mode)
            {
                case Mode.P12_CurrentFromElectrons:
                    count = _a * 1e8; seconds = _b; charge = count * E; current = charge / seconds; break;
                case Mode.P13_CurrentFromCharge:
                    seconds = _b * 60.0; charge = _a; current = charge / seconds; count = charge / E; break;
                default:
                    current = _a; seconds = _b * 60.0; charge = current * seconds; count = charge / E; break;
            }
        }

        private string Answer()
        {
            Compute(out double current, out double seconds, out double charge, out double count);
            switch (mode)
            {
                case Mode.P12_CurrentFromElectrons:
                    return "তড়িৎ প্রবাহমাত্রা I = " + Num(current) + " A। একটি ইলেকট্রনের চার্জ খুব ছোট, তাই এত ইলেকট্রন গেলেও প্রবাহ খুব কম।";
                case Mode.P13_CurrentFromCharge:
                    return "তড়িৎ প্রবাহ I = " + Num(current) + " A (প্রতি সেকেন্ডে " + Num(current) + " C চার্জ যায়)।";
                case Mode.P11_ChargeInOneMinute: {
                    string s = "চার্জের পরিমাণ Q = " + Num(charge) + " C।";
                    // The note is added only while both inputs equal the P11 presets exactly;
                    // moving either slider drops it.
                    if (_a == 3.5f && _b == 1f) s += "\nবইয়ের উত্তরে \"201C\" ছাপা হয়েছে, কিন্তু 3.5 × 60 = 210 C; সঠিক উত্তর 210 C।";
                    return s;
                }
                default:
                    return "সঞ্চালিত চার্জের পরিমাণ Q = " + Num(charge) + " C। সময় অবশ্যই সেকেন্ডে নিতে হবে, মিনিটে নয়।";
            }
        }

        /// <summary>
        /// Builds the problem statement, given data, math-markup solution and result line from the
        /// current inputs, and shows the answer only when not playing.
        /// </summary>
        private void Refresh()
        {
            Compute(out double current, out double seconds, out double charge, out double count);
            string prob, given, solve, result;
            switch (mode)
            {
                case Mode.P12_CurrentFromElectrons:
                    prob = Num(_b) + " সেকেন্ডে একটি তারের কোনো এক অংশের মধ্যদিয়ে " + Num(_a) + "×10<sup>8</sup> টি ইলেকট্রন প্রবাহিত হলে তারে তড়িৎ প্রবাহমাত্রা নির্ণয় করো।";
                    given = "এখানে,\nএকটি ইলেকট্রনের চার্জ, e = 1.6 × 10<sup>-19</sup> C\nইলেকট্রন সংখ্যা, n = " + Num(_a) + " × 10<sup>8</sup>\nসময়, t = " + Num(_b) + " s\nতড়িৎ প্রবাহ, I = ?";
                    // Tex formats numbers for the math markup and Num for plain text; both
                    // delegate to CurrentLabUI.
                    solve = @"\text{প্রবাহিত চার্জ, } Q = ne = " + Tex(_a) + @" \times 10^{8} \times 1.6 \times 10^{-19}\ \text{C} \\ = " + Tex(charge) + @"\ \text{C} \\ \text{আমরা জানি, } Q = It \text{ বা, } I = \frac{Q}{t} \\ = \frac{" + Tex(charge) + @"}{" + Tex(_b) + @"} \\ = " + Tex(current) + @"\ \text{A}";
                    result = @"\therefore I = " + Tex(current) + @"\ \text{A}";
                    break;
                case Mode.P13_CurrentFromCharge:
                    prob = "একটি রোধকের মধ্যদিয়ে প্রতি " + Num(_b) + " মিনিটে " + Num(_a) + "C চার্জ প্রবাহিত হলে এর তড়িৎ প্রবাহ কত?";
                    given = "এখানে,\nপ্রবাহিত চার্জ, Q = " + Num(_a) + " C\nসময়, t = " + Num(_b) + " min = " + Num(seconds) + " s\nতড়িৎ প্রবাহ, I = ?";
                    solve = @"\text{আমরা জানি, } Q = It \text{ বা, } I = \frac{Q}{t} \\ = \frac{" + Tex(_a) + @"\ \text{C}}{" + Tex(seconds) + @"\ \text{s}} \\ = " + Tex(current) + @"\ \text{A}";
                    result = @"\therefore I = " + Tex(current) + @"\ \text{A}";
                    break;
                case Mode.P11_ChargeInOneMinute:
                    prob = "কোনো ধাতব পরিবাহীর মধ্য দিয়ে " + Num(_a) + " A অপরিবর্তনশীল তড়িৎ প্রবাহ চলছে, " + Num(_b) + " মিনিট এর যেকোনো প্রস্থচ্ছেদের মধ্য দিয়ে কী পরিমাণ চার্জ স্থানান্তরিত হবে তা নির্ণয় করো।";
                    given = "এখানে,\nতড়িৎ প্রবাহ, I = " + Num(_a) + " A\nসময়, t = " + Num(_b) + " min = " + Num(seconds) + " s\nচার্জ, Q = ?";
                    solve = @"\text{আমরা জানি, } Q = It \\ = " + Tex(_a) + @"\ \text{A} \times " + Tex(seconds) + @"\ \text{s} \\ = " + Tex(charge) + @"\ \text{C}";
                    result = @"\therefore Q = " + Tex(charge) + @"\ \text{C}";
                    break;
                default:
                    prob = "কোনো পরিবাহীর মধ্য দিয়ে " + Num(_a) + " A বিদ্যুৎ প্রবাহমাত্রা " + Num(_b) + " minute সময় ধরে প্রবাহিত হলে, সঞ্চালিত চার্জের পরিমাণ নির্ণয় করো।";
                    given = "এখানে,\nতড়িৎ প্রবাহ, I = " + Num(_a) + " A\nসময়, t = " + Num(_b) + " min = (" + Num(_b) + " × 60) s = " + Num(seconds) + " s\nচার্জ, Q = ?";
                    solve = @"\text{আমরা জানি, } Q = It \\ = " + Tex(_a) + @"\ \text{A} \times " + Tex(seconds) + @"\ \text{s} \\ = " + Tex(charge) + @"\ \text{C}";
                    result = @"\therefore Q = " + Tex(charge) + @"\ \text{C}";
                    break;
            }
            ui.SetTexts(prob, given, solve, result);
            ui.SetResult(_playStart < 0 ? Answer() : "");
        }

        /// <summary>
        /// Everything is recomputed every frame, so slider edits show at once even during playback.
        /// </summary>
        private void Update()
        {
            Compute(out double current, out double seconds, out double charge, out double count);
            bool playing = _playStart >= 0;
            // p is playback progress from 0 to 1; the 0.1 floor guards against a zero or negative
            // duration. With 6.5 s, 3.25 s after play p = 0.5.
            float p = playing ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(0.1f, playDuration)) : 1f;
            // k maps the window p = 0.10 to 0.92 onto 0 to 1, so time and charge stay at zero
            // first, grow linearly, then hold at full; p = 0.51 gives k = 0.5.
            float k = playing ? Mathf.Clamp01((p - 0.10f) / 0.82f) : 1f;
            bool on = !playing || (p > 0.10f && p < 0.92f);
            // Electrons move only inside that window, or continuously when idle, at 0.12 per
            // second plus 0.02 per ampere, capped at 10 A (0.32).
            _flow += (on ? (0.12f + 0.02f * Mathf.Min(10f, (float)current)) : 0f) * Time.deltaTime;

            ui.ShowConductor(new CurrentLabUI.ConductorView
            {
                k = k,
                flow = _flow,
                tNow = seconds * k,
                qNow = charge * k,
                I = current,
                electrons = count,
                electronMode = Electron,
                clockTurns = Mathf.Min(6f, Mathf.Max(1f, (float)(seconds / 60.0))),
            });

            // The graph is optional; the line spans the final time and charge while the marker
            // point tracks k.
            if (ui.graph)
                ui.graph.ShowLine(new CurrentGraph.LineView
                {
                    title = FindCurrent ? "Q–t লেখচিত্র: ঢাল = Q/t = I" : "Q–t লেখচিত্র: সরলরেখা, ঢাল = I",
                    xTitle = "t (সেকেন্ড)",
                    yTitle = "Q (কুলম্ব)",
                    xEnd = seconds, yEnd = charge,
                    xNow = seconds * k, yNow = charge * k,
                    xNeed = seconds, yNeed = charge,
                    slopeLabel = "I = " + Num(current) + " A (প্রতি সেকেন্ডে " + Num(current) + " C)",
                    pointLabel = "(" + Num(seconds * k) + " s, " + Num(charge * k) + " C)",
                });

            ui.SetText(ui.stateText, playing ? Phase(p) : "");
            // When progress reaches 1 playback stops and the answer appears, matching what Refresh
            // shows when idle.
            if (playing && p >= 1f) { _playStart = -1f; ui.SetResult(Answer()); }
        }

        /// <summary>
        /// Uses the same 0.10 and 0.92 boundaries as k to choose one of three stage texts for the
        /// current mode.
        /// </summary>
        private string Phase(float p)
        {
            if (p < 0.10f) return Electron ? "প্রস্থচ্ছেদে ইলেকট্রন গোনা শুরু" : "প্রস্থচ্ছেদে ঘড়ি চালু";
            if (p < 0.92f) return Electron ? "ইলেকট্রন গোনা হচ্ছে: চার্জ = সংখ্যা × e" : FindCurrent ? "চার্জ জমা হচ্ছে, সময় চলছে" : "প্রতি সেকেন্ডে I কুলম্ব চার্জ প্রস্থচ্ছেদ পার হচ্ছে";
            return Electron ? "I = Q/t" : FindCurrent ? "প্রতি সেকেন্ডে কত চার্জ গেল = I" : "মোট চার্জ Q = It";
        }

        private static string Num(double v) => CurrentLabUI.Num(v);
        private static string Tex(double v) => CurrentLabUI.Tex(v);
    }
}
