using UnityEngine;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11.New
{
    // Books P-6 and P-7 -- find the current I = V/R (or find R when a bulb is the load).
    public class OhmLawProblem : MonoBehaviour
    {
        public enum Mode
        {
            P6_FindCurrent,
            P7_BulbResistance
        }

        public CurrentLabUI ui;
        public Mode mode;

        private float _v, _x;
        private bool _switch = true;
        private float _fuse;
        private bool _fuseOk = true;
        private CurrentLabUI.WirePos _amm = CurrentLabUI.WirePos.Right;

        /// <summary>
        /// _playStart is the Time.time a play run began, or -1 when no run is active; Refresh and
        /// Update both test its sign.
        /// </summary>
        private float _playStart = -1f;
        public float playDuration = 6f;
        public float flowSpeed = 0.06f;
        private float _flow;

        private bool Bulb => mode == Mode.P7_BulbResistance;
        /// <summary>
        /// With the P6 book values V = 10 and R = 2 this gives I = 5 A; with the P7 values V = 6
        /// and I = 7, Resistance gives 6/7, about 0.857 Ω.
        /// </summary>
        private double Current => Bulb ? _x : _v / _x;
        private double Resistance => Bulb ? _v / _x : _x;

        private void SetBookValues()
        {
            if (Bulb)
            {
                _v = 6f;
                _x = 7f;
            }
            else
            {
                _v = 10f;
                _x = 2f;
            }

            // A 10 A limit is above both book currents (5 A and 7 A), so the book setup starts
            // with an intact fuse.
            _fuse = 10f;
            _switch = true;
            _fuseOk = true;
            _amm = CurrentLabUI.WirePos.Right;
        }

        private void Awake() => SetBookValues();

        private void OnEnable()
        {
            ui.UseCircuitScene();
            ui.HideRow(3);
            ui.HideRow(4);
            ui.ShowAddRemove(false, false, false);

            // Row 0 is V, row 1 is _x, whose label and range follow the mode, and row 2 is the
            // fuse limit; rows 3 and 4 stay hidden.
            ui.SetRow(0, "বিভব পার্থক্য, V [V]", 1f, 24f, 1f, _v, v =>
            {
                _v = v;
                Changed();
            });
            if (Bulb)
            {
                ui.SetRow(1, "তড়িৎ প্রবাহ, I [A]", 0.5f, 15f, 0.5f, _x, v =>
                {
                    _x = v;
                    Changed();
                });
            }
            else
            {
                ui.SetRow(1, "রোধ, R [Ω]", 0.5f, 20f, 0.5f, _x, v =>
                {
                    _x = v;
                    Changed();
                });
            }
            ui.SetRow(2, "ফিউজের সীমা [A]", 1f, 15f, 0.5f, _fuse, v =>
            {
                _fuse = v;
                Changed();
            });

            ui.onPlay = () =>
            {
                _playStart = Time.time;
                _flow = 0f;
                ui.SetResult("");
            };
            // Reset restores the book values, then re-runs OnEnable so the rows are rebuilt from
            // them and the callbacks are bound again.
            ui.onReset = () =>
            {
                SetBookValues();
                OnEnable();
            };
            ui.onSwitch = () => { _switch = !_switch; Refresh(); };
            // Replacing the fuse only marks it intact; if the current still exceeds the limit, the
            // next Update with the switch closed blows it again.
            ui.onFuse = () => { _fuseOk = true; Refresh(); };
            // Only wire positions ordered before BottomLeft in WirePos move the ammeter; the rest
            // are ignored.
            ui.onWire = p => { if (p < CurrentLabUI.WirePos.BottomLeft) _amm = p; };
            ui.onBattery = () => ui.OpenPopup("ব্যাটারির বিভব, V", 0, "V");
            ui.onResistor = i =>
            {
                // In P6 only the first resistor opens a popup, tied to row 1 like the bulb popup
                // in P7.
                if (!Bulb && i == 0) ui.OpenPopup("রোধ, R", 1, "\u03A9");
            };
            ui.onBulb = () =>
            {
                if (Bulb) ui.OpenPopup("তড়িৎ প্রবাহ, I", 1, "A");
            };

            ui.SetHint("ক্লিক করো: সুইচ · ফিউজ · ব্যাটারি · "
                       + (Bulb ? "বাতি" : "রোধ") + " · তারে (অ্যামিটার সরাতে) · টেনে ঘোরাও");
            // Enabling cancels any play run, so Refresh shows the answer at once.
            _playStart = -1f;
            Refresh();
        }

        private void Changed()
        {
            // Otherwise _fuseOk is left as it is, and Update blows an intact fuse as soon as the
            // switch is closed.
            if (Current <= _fuse) _fuseOk = true; // a new fuse choice replaces a blown fuse
            Refresh();
        }

        private string FuseNote()
        {
            if (Current <= _fuse)
            {
                // Bulb brightness is asked in P.7, so only state the link here.
                return Bulb ? "প্রবাহ যত বেশি, বাতি তত উজ্জ্বল। ফিউজের সীমা ছাড়ালে ফিউজ গলে যায়।" : "";
            }

            // Example: V = 24 V and R = 2 Ω give 12 A against a 10 A limit, so this warning is
            // returned.
            return "সাবধান: প্রবাহ " + N(Current) + " A, কিন্তু ফিউজের সীমা " + N(_fuse) +
                   " A। তাই ফিউজ গলে বর্তনী ভেঙে যাবে, প্রবাহ বন্ধ হবে "
                   + "(ফিউজে ক্লিক করে নতুন ফিউজ লাগাও বা সীমা বাড়াও)।";
        }

        private string Answer()
        {
            var ansBook = Bulb
                ? "বাতিটির ফিলামেন্টের রোধ R = " + N(Resistance) + " Ω।"
                : "তড়িৎ প্রবাহ I = " + N(Current) + " A।";
            // The switch only adds a note; the stated value is still the one for the closed
            // circuit.
            if (!_switch) ansBook += " সুইচ অফ, তাই এখন প্রবাহ 0।";
            var note = FuseNote();
            // An empty fuse note adds no second line.
            return note.Length > 0 ? ansBook + "\n" + note : ansBook;
        }

        private void Refresh()
        {
            string q, given, step, ans;
            if (Bulb)
            {
                // Problem 7: find the resistance of the bulb.
                q = "একটি বাতির ফিলামেন্টের দুই প্রান্তের বিভব পার্থক্য " + N(_v) + " V। এর মধ্য দিয়ে "
                    + N(_x) + " A তড়িৎ প্রবাহিত হলে রোধ কত হবে?";
                given = "এখানে,\nতড়িৎপ্রবাহ, I = " + N(_x) + " A\nবিভব পার্থক্য, V = " + N(_v) + " V\nরোধ, R = ?";
                step = "\\text{আমরা জানি, } V = IR \\\\ \\text{বা, } R = \\frac{V}{I} \\\\ = \\frac{" + T(_v) +
                       "}{" + T(_x) + "} \\\\ = " + T(Resistance) + "\\ \\Omega";
                ans = "\\therefore R = " + T(Resistance) + "\\ \\Omega";
            }
            else
            {
                // Problem 6: find the current.
                q = "কোন তারের প্রান্তদ্বয়ের বিভব পার্থক্য " + N(_v) + " V এবং রোধ " + N(_x) +
                    " Ω হলে এর মধ্যে দিয়ে কি পরিমাণ তড়িৎ প্রবাহ চলবে?";
                given = "এখানে,\nবিভব পার্থক্য, V = " + N(_v) + " V\nরোধ, R = " + N(_x) + " Ω\nতড়িৎ প্রবাহ, I = ?";
                step = "\\text{আমরা জানি, } I = \\frac{V}{R} \\\\ = \\frac{" + T(_v) + "}{" + T(_x) + "} \\\\ = " +
                       T(Current) + "\\ \\text{A}";
                ans = "\\therefore I = " + T(Current) + "\\ \\text{A}";
            }

            ui.SetTexts(q, given, step, ans);
            // While a run is active the result stays empty; Update writes the answer when the run
            // ends.
            ui.SetResult(_playStart < 0f ? Answer() : "");
        }

        private void Update()
        {
            var playing = _playStart >= 0f;
            // p is the run's progress from 0 to 1, and the Max guard avoids dividing by a zero
            // duration; with no run p is 1, so the final state is drawn.
            var p = playing ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(0.1f, playDuration)) : 1f;
            // The switch closes over the first 12% of the run, and rev then raises the voltage
            // from p = 0.12 to p = 0.85; Phase uses the same bounds for its captions.
            var sw = _switch ? (playing ? CurrentLabUI.Smooth(p / 0.12f) : 1f) : 0f;
            var rev = playing ? CurrentLabUI.Smooth((p - 0.12f) / 0.73f) : 1f;

            // The wire carries I only after the switch has closed, and it stops (and the
            // fuse blows) when the current rises above the fuse limit.
            var full = Current * rev;
            // With V = 24 V, R = 2 Ω and a 10 A limit, full = 12 × rev, which passes 10 once rev
            // exceeds about 0.83. The _fuseOk test makes this fire once per blow.
            if (sw > 0.95f && full > _fuse && _fuseOk)
            {
                _fuseOk = false;
                Refresh();
            }

            var flowing = sw > 0.95f && _fuseOk;
            var iSim = flowing ? full : 0.0;
            // _flow grows in step with the shown current, so it stops while the switch is open or
            // the fuse is blown.
            _flow += (float)iSim * flowSpeed * Time.deltaTime;

            ui.ShowOhm(new CurrentLabUI.OhmView
            {
                bulb = Bulb,
                switchOn = sw,
                switchClosed = _switch,
                fuseOk = _fuseOk,
                fuseLimit = _fuse,
                V = _v * rev,
                I = iSim,
                R = Resistance,
                flow = _flow,
                ammeter = _amm,
                selected = ui.PopupRow == 1
            });

            DrawGraph(flowing, iSim, rev, p, playing);
            ui.SetText(ui.stateText, playing ? Phase(p) : "");
            // When the run ends it is cleared and the answer, with any fuse warning, is shown.
            if (playing && p >= 1f)
            {
                _playStart = -1f;
                ui.SetResult(Answer());
            }
        }

        // V-I graph: a straight line through the origin whose slope is V/I (= R).
        private void DrawGraph(bool flowing, double iSim, float rev, float p, bool playing)
        {
            if (!ui.graph) return;
            // The End and Need points are both the full (Current, V) point, while Now follows the
            // animated point and drops to the origin when no current flows.
            ui.graph.ShowLine(new()
            {
                title = "V–I লেখচিত্র: ঢাল = V/I = R",
                xTitle = "I (অ্যাম্পিয়ার)",
                yTitle = "V (ভোল্ট)",
                xEnd = Current,
                yEnd = _v,
                xNow = iSim,
                yNow = flowing ? _v * rev : 0f,
                xNeed = Current,
                yNeed = _v,
                slopeLabel = "R = V/I = " + N(Resistance) + " Ω",
                pointLabel = flowing ? "(" + N(iSim) + " A, " + N(_v * rev) + " V)" : ""
            });
        }

        private string Phase(float p)
        {
            // The switch and fuse states take priority over the timed captions.
            if (!_switch) return "সুইচ অফ: বর্তনী খোলা, প্রবাহ নেই";
            if (!_fuseOk) return "ফিউজ গলে গেছে: প্রবাহ বন্ধ";
            if (p < 0.12f) return Bulb ? "সুইচ অন: বাতি জ্বলছে" : "সুইচ অন: বর্তনী সম্পূর্ণ হলো";
            if (p < 0.85f) return Bulb ? "বিভব বাড়ছে, প্রবাহও বাড়ছে; অনুপাত V/I স্থির"
                : "ব্যাটারির বিভব 0 থেকে বাড়ছে, প্রবাহও সমানুপাতে বাড়ছে";
            return Bulb ? "V/I = রোধ" : "V = " + N(_v) + " V-এ প্রবাহ স্থির";
        }

        private static string N(double v) => CurrentLabUI.Num(v);
        private static string T(double v) => CurrentLabUI.Tex(v);
    }
}
