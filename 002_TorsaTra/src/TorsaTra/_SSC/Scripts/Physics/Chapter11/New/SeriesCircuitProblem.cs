/*
 * Models a series circuit of two to four resistors on a battery, with node letters A to E between
 * them, an ammeter, and a voltmeter whose leads sit on node indices _p1 < _p2. Compute derives the
 * total resistance, the current, each resistor's drop and the voltmeter reading, and Refresh,
 * Answer, Update and DrawGraph each call it afresh instead of storing results. OnEnable and
 * BuildRows bind the slider rows and click callbacks of the shared CurrentLabUI. Count changes go
 * through SetCount, which rebuilds the rows, and value changes go through Changed, which stops a
 * play run. Update animates the switch and then the drop across each resistor in turn.
 */
using System.Text;
using UnityEngine;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11.New
{
    // Book P-8, and the same circuit with any number of resistors. All are in series, so the
    // one ammeter reads the same current wherever it is put, and the voltmeter between any
    // two of the leads reads I times the resistance of the part of the wire between them.
    public class SeriesCircuitProblem : MonoBehaviour
    {
        public CurrentLabUI ui;
        private const int MaxResistors = 4;

        // Book P-8 resistor values.
        private static readonly float[] BookR = { 10f, 10f, 5f, 10f };
        /// <summary>
        /// Resistor i lies between Letters[i] and Letters[i + 1], so with n resistors the last node
        /// is Letters[n].
        /// </summary>
        private static readonly string Letters = "ABCDE";

        /// <summary>
        /// Only the first _n entries are in the circuit; the rest keep their values for when
        /// resistors are added back.
        /// </summary>
        private readonly float[] _r = new float[MaxResistors];
        private int _n = 3;
        private float _v = 16f;
        private bool _switch = true;
        private CurrentLabUI.WirePos _amm = CurrentLabUI.WirePos.Right;
        /// <summary>
        /// Node and SetCount keep _p1 &lt; _p2, and the reading covers resistors _p1 to _p2 − 1.
        /// </summary>
        private int _p1 = 2, _p2 = 3; // the voltmeter's two leads: C and D on the book

        private float _playStart = -1f;
        public float playDuration = 7f;
        public float flowSpeed = 0.2f;
        private float _flow;
        /// <summary>
        /// The node chosen by a first voltmeter click, or -1 when no pick is pending.
        /// </summary>
        private int _pick = -1;

        private void SetBookValues()
        {
            for (var i = 0; i < MaxResistors; i++) _r[i] = BookR[i];
            _n = 3;
            _v = 16f;
            _p1 = 2;
            _p2 = 3;
            _pick = -1;
            _switch = true;
            _amm = CurrentLabUI.WirePos.Right;
        }

        private void Awake() => SetBookValues();

        private void OnEnable()
        {
            ui.UseCircuitScene();
            BuildRows();

            ui.onPlay = () =>
            {
                _playStart = Time.time;
                _flow = 0f;
                ui.SetResult("");
            };
            ui.onReset = () =>
            {
                SetBookValues();
                OnEnable();
            };
            ui.onSwitch = () => { _switch = !_switch; Refresh(); };
            ui.onWire = p =>
            {
                if (p == CurrentLabUI.WirePos.Left || p == CurrentLabUI.WirePos.Right
                    || p == CurrentLabUI.WirePos.BottomLeft || p == CurrentLabUI.WirePos.BottomRight) _amm = p;
            };
            // The battery popup uses row _n, which BuildRows gives to the battery after the
            // resistor rows.
            ui.onBattery = () => ui.OpenPopup("ব্যাটারির বিভব", _n, "V");
            ui.onResistor = i =>
            {
                // Clicks on slots past the current count are ignored, and Remove is offered only
                // while more than two resistors remain, matching SetCount's lower bound.
                if (i >= _n) return;
                var idx = i;
                ui.OpenPopup(Letters[i] + "" + Letters[i + 1] + " রোধ, R" + (i + 1), i, "\u03A9",
                    _n > 2 ? () => Remove(idx) : null);
            };
            ui.onNode = Node;
            ui.onAdd = () => SetCount(_n + 1);
            ui.onRemove = () => SetCount(_n - 1);

            _playStart = -1f;
            Refresh();
        }

        private void BuildRows()
        {
            for (var i = 0; i < _n; i++)
            {
                // A C# for loop shares one i across iterations, so each row's callback captures
                // its own copy to write the right slot.
                var idx = i;
                ui.SetRow(i, Letters[i] + "" + Letters[i + 1] + " রোধ, R" + (i + 1) + " [\u03A9]", 1f, 30f, 1f, _r[i],
                    v =>
                    {
                        _r[idx] = v;
                        Changed();
                    });
            }
            // The battery takes the row right after the resistors, and rows _n + 1 to 4 are
            // hidden, so five rows hold four resistors plus the battery.
            ui.SetRow(_n, "ব্যাটারির বিভব, V [V]", 1f, 30f, 1f, _v, v =>
            {
                _v = v;
                Changed();
            });
            for (var i = _n + 1; i < 5; i++) ui.HideRow(i);
            ui.ShowAddRemove(true, _n < MaxResistors, _n > 2);
        }

        private void Changed()
        {
            // Any edit cancels a running animation so the answer for the new values shows at once.
            _playStart = -1f;
            Refresh();
        }

        private void SetCount(int n)
        {
            // The count stays between 2 and 4; a request that clamps to the current count does
            // nothing.
            n = Mathf.Clamp(n, 2, MaxResistors);
            if (n == _n) return;
            _n = n;
            // Keep the two leads on real connections.
            _p1 = Mathf.Min(_p1, _n);
            _p2 = Mathf.Min(_p2, _n);
            // Min keeps _p1 ≤ _p2, so only equal leads can occur. For example, leads D and E (3,
            // 4) with four resistors both become 3 when the count drops to three, so the leads
            // move to C and D, across the last resistor.
            if (_p1 == _p2)
            {
                _p1 = _n - 1;
                _p2 = _n;
            }
            _pick = -1;
            ui.ClosePopup();
            BuildRows();
            Changed();
        }

        // Taking a resistor out shifts the later ones up; the freed last slot goes back to
        // its book value.
        private void Remove(int index)
        {
            // Example: removing index 1 from 10, 10, 5, 10 gives 10, 5, 10, 10, with the last slot
            // reset from BookR.
            for (var i = index; i < MaxResistors - 1; i++) _r[i] = _r[i + 1];
            _r[MaxResistors - 1] = BookR[MaxResistors - 1];
            SetCount(_n - 1);
        }

        // The first click puts one lead on a point; the second puts the other one there.
        private void Node(int i)
        {
            // Nodes past the last letter of the current circuit are ignored.
            if (i > _n) return;
            if (_pick < 0)
            {
                _pick = i;
                ui.SetHint("ভোল্টমিটারের দ্বিতীয় প্রান্তের জন্য আরেকটি বিন্দুতে ক্লিক করো");
                return;
            }
            // Clicking the same point twice cancels the pick and keeps the old leads.
            if (_pick != i)
            {
                _p1 = Mathf.Min(_pick, i);
                _p2 = Mathf.Max(_pick, i);
            }
            _pick = -1;
            // Refresh also restores the default hint that the first click replaced.
            Refresh();
        }

        // I = V / Rs, and the voltage across the section from lead p1 to lead p2 is I times
        // the resistance between the two leads.
        private void Compute(out double rs, out double current, out double[] drops, out double vp)
        {
            // Book values 10, 10, 5 Ω and 16 V give Rs = 25 Ω, I = 0.64 A and drops of 6.4, 6.4
            // and 3.2 V; leads C and D span only the 5 Ω resistor, so vp = 3.2 V.
            rs = 0;
            for (var i = 0; i < _n; i++) rs += _r[i];
            current = _v / rs;
            drops = new double[_n];
            for (var i = 0; i < _n; i++) drops[i] = current * _r[i];

            double through = 0;
            for (var i = _p1; i < _p2; i++) through += _r[i];
            vp = current * through;
        }

        private string Pair => Letters[_p1] + "" + Letters[_p2];

        // True while the circuit is the one in the book (3 resistors, leads C and D, V = 16),
        // so a reworded answer is only offered once a student has changed something.
        private bool IsBook
        {
            get
            {
                // Floats are compared exactly, so any slider change makes this false; the unused
                // fourth slot is not checked.
                if (_n != 3 || _p1 != 2 || _p2 != 3 || _v != 16f) return false;
                for (var i = 0; i < 3; i++) if (_r[i] != BookR[i]) return false;
                return true;
            }
        }

        private string Answer()
        {
            Compute(out var rs, out var i, out _, out var vp);
            var ans = Letters[_p1] + " ও " + Letters[_p2] + " এর বিভব পার্থক্য V(" + Pair +
                      ") = " + N(vp) + " Volt। সব রোধে একই প্রবাহ " + N(i) + " A — অ্যামিটার যেখানেই বসাও একই পাঠ।";
            // The switch only adds a note; the stated reading is the closed-circuit value.
            if (!_switch) ans += " সুইচ অফ, তাই এখন ভোল্টমিটারের পাঠ 0।";
            if (!IsBook) ans += "\nবইয়ের প্রশ্ন V(CD); তুমি ভোল্টমিটার বা রোধ বদলেছ, তাই উত্তরও বদলেছে।";
            return ans;
        }

        private void Refresh()
        {
            Compute(out var rs, out var i, out _, out var vp);
            var rl = new StringBuilder();
            var rd = new StringBuilder();
            var rp = new StringBuilder();
            for (var n = 0; n < _n; n++)
            {
                if (n > 0)
                {
                    rl.Append(", ");
                    rd.Append(" + ");
                }
                rl.Append(N(_r[n])).Append('\u03A9');
                rd.Append(T(_r[n]));
            }
            for (var n = _p1; n < _p2; n++)
            {
                if (n > _p1) rp.Append(" + ");
                rp.Append(T(_r[n]));
            }
            // Sections of several resistors are bracketed in the product, e.g. leads A and C give
            // I × (10 + 10).
            var part = _p2 - _p1 <= 1 ? rp.ToString() : "(" + rp + ")";

            var q = "চিত্রে " + rl + " রোধ শ্রেণী সমবায়ে " + N(_v) + "V ব্যাটারির সাথে যুক্ত। " + Letters[_p1] + " ও "
                    + Letters[_p2] + " এর বিভব পার্থক্য নির্ণয় কর।";
            var given = "এখানে,\nতুল্য রোধ, Rₛ = " + N(rs) + " Ω\nতড়িৎ বিভব, V = " + N(_v) + " Volt\nV(" + Pair + ") = ?";
            var step = "\\text{বর্তনীতে } " + _n + "\\text{টি রোধ শ্রেণী সমবায়ে যুক্ত} \\\\ R_s = (" + rd + ")\\ \\Omega = " +
                       T(rs) + "\\ \\Omega \\\\ I = \\frac{V}{R_s} = \\frac{" + T(_v) + "}{" + T(rs) + "} = " + T(i) +
                       "\\ \\text{A} \\\\ \\text{" + Letters[_p1] + " ও " + Letters[_p2] + " এর বিভব পার্থক্য,} \\\\ V_{" +
                       Pair + "} = IR_{" + Pair + "} = " + T(i) + " \\times " + part + " = " + T(vp) + "\\ \\text{Volt}";
            var ans = "\\therefore V_{" + Pair + "} = " + T(vp) + "\\ \\text{Volt}";

            ui.SetTexts(q, given, step, ans);
            ui.SetResult(_playStart < 0f ? Answer() : "");
            ui.SetHint("ক্লিক করো: A–" + Letters[_n] + " বিন্দু (ভোল্টমিটার) · রোধ · ব্যাটারি · সুইচ · তারে (অ্যামিটার) · টেনে ঘোরাও");
            ui.ShowAddRemove(true, _n < MaxResistors, _n > 2);
        }

        private void Update()
        {
            var playing = _playStart >= 0f;
            var p = playing ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(0.1f, playDuration)) : 1f;

            var swOn = _switch;
            // The switch closes over the first 15% of the run; with no run p is 1 and the final
            // state is drawn.
            var sw = swOn ? (playing ? CurrentLabUI.Smooth(p / 0.15f) : 1f) : 0f;
            var closed = sw > 0.95f;
            // Compute gives the closed-circuit current even with the switch open; the closed flag
            // and the flow update carry the open state.
            Compute(out var rs, out var iSim, out var drops, out var vp);

            // The current crosses the wire left to right, in series order.
            var reveal = new float[_n];
            // Resistor i's drop is revealed over a slice of width 0.72/_n starting at 0.2 +
            // 0.72·i/_n. With three resistors the slices are 0.2–0.44, 0.44–0.68 and 0.68–0.92,
            // the same bounds Phase uses for its captions.
            for (var i = 0; i < _n; i++)
                reveal[i] = playing ? CurrentLabUI.Smooth((p - (0.2f + 0.72f * i / _n)) / (0.72f / _n)) : 1f;

            // The flow only advances while the switch is fully closed.
            if (closed) _flow += (float)iSim * flowSpeed * Time.deltaTime; // nothing moves while the switch is open
            var rr = new double[_n];
            // The resistances are copied into a double array sized to the current count for the
            // view.
            for (var i = 0; i < _n; i++) rr[i] = _r[i];

            ui.ShowSeries(new()
            {
                count = _n, r = rr, drop = drops, reveal = reveal,
                V = _v, I = iSim, Rs = rs, Vp = vp, on = closed, switchClosed = swOn, switchOn = sw, flow = _flow,
                p1 = _p1, p2 = _p2, pick = _pick,
                selected = ui.PopupRow >= 0 && ui.PopupRow < _n ? ui.PopupRow : -1,
                ammeter = _amm
            });

            DrawGraph(drops, reveal, closed, vp);

            ui.SetText(ui.stateText, playing ? Phase(p) : "");
            if (playing && p >= 1f)
            {
                _playStart = -1f;
                ui.SetResult(Answer());
            }
        }

        // P.D. along the wire from the battery's high end, stepping down by I*R at each resistor.
        private void DrawGraph(double[] drops, float[] reveal, bool on, double vp)
        {
            // Nothing is drawn when the UI has no graph.
            if (!ui.graph) return;

            // pot[k] is the potential at node k; the book values give 16, 9.6, 3.2, 0, because the
            // drops add up to V.
            var pot = new double[_n + 1];
            pot[0] = _v;
            for (var i = 0; i < _n; i++)
            {
                var v = pot[i] - drops[i];
                pot[i + 1] = System.Math.Abs(v) < 1e-9 ? 0 : v; // guard against -0.0000001 after many subtractions
            }

            ui.graph.ShowStairs(new()
            {
                title = "বর্তনী বরাবর বিভব (" + Letters[_n] + "-কে 0 V ধরে)",
                V = _v,
                potentials = pot,
                reveal = reveal,
                on = on,
                p1 = _p1,
                p2 = _p2,
                Vp = vp
            });
        }

        private string Phase(float p)
        {
            // An open switch overrides the timed captions.
            if (!_switch) return "সুইচ অফ: প্রবাহ নেই";
            if (p < 0.2f) return "সুইচ অন: সব রোধে একই প্রবাহ";
            for (var i = 0; i < _n; i++)
                if (p < 0.2f + 0.72f * (i + 1) / _n) return Letters[i] + "" + Letters[i + 1] + " রোধে বিভব পতন";
            // Past p = 0.92, once every drop is shown, the caption states that the drops sum to
            // the battery voltage.
            return "সব পতনের যোগফল = ব্যাটারির বিভব";
        }

        private static string N(double v) => CurrentLabUI.Num(v);
        private static string T(double v) => CurrentLabUI.Tex(v);
    }
}
