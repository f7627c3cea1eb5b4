/*
 * Drives the running view and the teaching loop of a chemical-equilibrium scene. ApplyVisuals
 * eases the piston height toward its target and turns temperature, pressure and species-0
 * concentration into haze, glow, frost, thermometer and gauge visuals. Tick refreshes labels,
 * detects when the forward and backward rates balance, and moves a pending prediction forward. A
 * guided change runs PickChange, then AnswerChange (which stores a Watch and applies DoChange),
 * then repeated Tick calls, then Settle, which compares the actual shift in _xi with the
 * prediction. Free-play handlers and the piston drag edit amounts, temperature, pressure and
 * catalyst, and BuildUI assembles the canvas with its left and right panels.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab : MonoBehaviour
    {
        void ApplyVisuals(float dt)
        {
            // Without a piston transform nothing is drawn at all, so the haze, heat, frost and
            // gauge updates are skipped as well.
            if (!_eqPiston) return;

            // Exponential easing closes the fraction min(1, 3·dt) of the gap each frame. For
            // example, dt = 0.02 and a gap of 1 moves the piston by 0.06. A dt of zero or less
            // leaves it still.
            _hv += (_H - _hv) * (dt > 0f ? Mathf.Min(1f, dt * 3f) : 0f);
            _eqPiston.localPosition = new Vector3(0f, _hv + 0.08f, 0f);
            // The haze fills the space under the piston, and its height never drops below 0.1, so
            // it cannot collapse to nothing.
            _eqHaze.localScale = new Vector3(3.86f, Mathf.Max(0.1f, _hv), 3.86f);
            _eqHaze.localPosition = new Vector3(0f, _hv * 0.5f, 0f);
            // Haze opacity follows the concentration of species 0, for example Conc 0.5 gives
            // 0.21, capped by hazeStrength. It applies only to reactions flagged haze.
            float haze = _rx.haze ? Mathf.Min(hazeStrength, 0.42f * Conc(0)) : 0f;
            _eqHazeR.gameObject.SetActive(haze > 0.005f);
            TintColor(_eqHazeR, new Color(no2Haze.r, no2Haze.g, no2Haze.b, haze));

            // u is the temperature offset from the baseline Tb, measured in steps of Ts: T = Tb +
            // Ts gives 1, and T = Tb − Ts gives −1.
            float u = (_T - _rx.Tb) / _rx.Ts;
            float pulse = Time.time;
            // Coils gain hot tint only above the baseline, scaled by 1.6·u.
            foreach (var c in _eqCoils) Tint(c, CCoil, CCoilHot * (Mathf.Max(0f, u) * 1.6f));
            // Heat glow opacity pulses by ±0.08 per unit of u at 7 rad/s around 0.30, then is
            // clamped to 0..1.
            TintColor(_eqHeatR, new Color(1f, 0.42f, 0f, Mathf.Clamp01(Mathf.Max(0f, u) * (0.30f + 0.08f * Mathf.Sin(pulse * 7f)) * glowStrength)));
            TintColor(_eqIceR, new Color(0.6f, 0.83f, 1f, Mathf.Clamp01(Mathf.Max(0f, -u) * 0.35f * glowStrength)));
            for (int i = 0; i < _eqFrost.Count; i++)
            {
                // Frost pieces switch on one after another as it gets colder. Piece i needs
                // 1.2·(−u) − i/40 > 0.01, so at u = −1 pieces 0 through 47 are visible.
                float verif = Mathf.Clamp01(-u * 1.2f - i / 40f); bool on = verif > 0.01f;
                // Active state is changed only when it differs, which avoids a SetActive call on
                // every piece every frame.
                if (_eqFrost[i].gameObject.activeSelf != on) _eqFrost[i].gameObject.SetActive(on);
                if (on) TintColor(_eqFrost[i], new Color(0.90f, 0.96f, 1f, verif * 0.85f));
            }

            // column grows with temperature
            float temp = Mathf.Clamp01((_T - (_rx.Tb - 2f * _rx.Ts)) / (4f * _rx.Ts));
            // temp maps the range Tb − 2Ts .. Tb + 2Ts onto 0..1, so the column runs from 0.10 to
            // 2.80. At T = Tb it is 1.45.
            float h = 0.10f + 2.7f * temp;
            _eqMerc.localScale = new Vector3(0.11f, h, 0.11f);
            // Shifting by half the height keeps the column's bottom fixed at −1.5.
            _eqMerc.localPosition = new Vector3(0f, -1.5f + h * 0.5f, 0f);
            // Pressure is normalised against three times P0, so at P0 the value pr is 1/3.
            float pr = Mathf.Clamp01(Pressure() / (_rx.P0 * 3f));
            // The needle sweeps 270°: pr 0 gives +135°, pr 1 gives −135°, and P0 (pr 1/3) gives
            // +45°.
            _eqNeedle.localRotation = Quaternion.Euler(0f, 0f, -(-135f + 270f * pr));
        }

        void Tick(float rf, float rb)
        {
            // The tiny epsilon prevents division by zero. With both rates at zero, the ratio is 0,
            // which counts as balanced.
            float s = rf + rb + 1e-9f;
            // Rates count as balanced when they differ by under 5% of their sum. For example, 1
            // and 0.96 gives about 2%.
            bool bal = Mathf.Abs(rf - rb) / s < 0.05f;
            float y = YieldPct();
            float p = Pressure();
            SetLabel(_eqGaugeLabel, PText(p), Color.white);
            SetLabel(_eqThermLabel, TText(_T),
                Color.Lerp(Hex("a5d8ff", 1), Hex("ffc9c9", 1), Mathf.Clamp01((_T - (_rx.Tb - 2f * _rx.Ts)) / (4f * _rx.Ts))));
            ShowTip(TText(_T) + "  ·  " + PText(p) + (_cat ? "  ·  প্রভাবক চালু" : ""));

            PanelTick(rf, rb, bal, y);

            // The remark about the golden atom shows once (_tagTold) after equilibrium is reached.
            // It needs _tagSwEq of at least 2, no pending watch, mode 0 and showGoldenAtom.
            if (_eqReached && _tagSwEq >= 2 && !_tagTold && _watch == null && _eqMode == 0 && showGoldenAtom)
            {
                _tagTold = true;
                Note(_eqMsg, "<b>দেখলেন?</b> সাম্যাবস্থায় পরিমাণ একই, অথচ সোনালি N বারবার দল বদলাচ্ছে: কখনো বিক্রিয়কে, কখনো উৎপাদে। মানে বিক্রিয়া <b>থামেনি</b>, দুই দিকেই সমান হারে চলছে। একেই বলে <b>গতিশীল সাম্যাবস্থা</b>।", 1);
            }
            // Equilibrium latches only after more than 8 history entries, so a balance in the
            // first few samples is not accepted.
            if (bal && !_eqReached && _eqHist.Count > 8)
            {
                _eqReached = true;
                // took is the time elapsed since _lastChange, which is what the challenge judges
                // speed by.
                float took = _clock - _lastChange;
                // Guide step 0 is marked only in mode 0, before any marks exist, and only if it is
                // not already done.
                if (_eqMarks.Count == 0 && _eqMode == 0 && !_eqGDone.Contains(EquilibriumContent.GuideSteps[0]))
                {
                    GMark(0);
                    Note(_eqMsg, "<b>সাম্যাবস্থা!</b> দড়ি টানাটানি সমান, তাই পরিমাণ আর বদলাচ্ছে না। কিন্তু পাত্রে গোলাপি আর নীল ঝলক দেখুন: দুই দিকেই বিক্রিয়া চলছে। এবার নিচের বোতাম দিয়ে সাম্যকে নাড়া দিন।", 1);
                }
                // The challenge is judged only in mode 1, for the nh3 reaction, after at least one
                // mark.
                if (_eqMode == 1 && _rx.k == "nh3" && _eqMarks.Count > 0) Challenge(y, took);
                EqUI();
            }

            // Watch time advances 0.25 per Tick call regardless of frame time. It settles once
            // past 3 if balanced, or unconditionally past 14.
            if (_watch == null) return;
            _watch.t += 0.25f;
            if ((_watch.t > 3f && bal) || _watch.t > 14f) Settle();
        }

        void Challenge(float y, float te)
        {
            // A win needs both conditions: yield at or above challengeYield, and time at or below
            // challengeSeconds.
            bool goodY = y >= challengeYield, goodT = te <= challengeSeconds;
            SetCheck(0, goodY); SetCheck(1, goodT);
            // Winning happens once. After _chWon is set, later evaluations update the checkmarks
            // only and give no hint.
            if (goodY && goodT && !_chWon)
            {
                _chWon = true;
                SetTitle("চ্যালেঞ্জ জিতলেন! NH<sub>3</sub> " + EquilibriumContent.Bn(Mathf.RoundToInt(y)) + "% · " + EquilibriumContent.Bn(te, "0.#") + " সেকেন্ডে",
                         Hex("8ce99a", 1f));
                Note(_eqMsg, "<b>দারুণ!</b> কম তাপ আর বেশি চাপে NH<sub>3</sub> বেশি হয় (লা-শাতেলিয়ার), আর প্রভাবক সাম্যে দ্রুত পৌঁছে দেয়। বাস্তবে কম তাপে Fe প্রভাবক ভালো কাজ করে না, তাই কারখানায় মাঝামাঝি ৪৫০–৫৫০°C আর ২০০–২৫০ atm রাখা হয়।", 1);
                Celebrate(Vector3.zero);
                Burst(new Vector3(0f, 0.5f, 0f), Hex("8ce99a", 1f), 40, 3f, 0.2f, 1f);
            }
            else if (!_chWon)
            {
                // The hint starts with the measured time and yield, then adds one sentence for
                // each criterion that failed.
                string hint = "সাম্যে পৌঁছাল " + EquilibriumContent.Bn(te, "0.#") + " সেকেন্ডে, NH<sub>3</sub> " + EquilibriumContent.Bn(Mathf.RoundToInt(y)) + "%। ";
                if (!goodY) hint += "NH<sub>3</sub> বাড়াতে তাপ কমান বা চাপ বাড়ান। ";
                if (!goodT) hint += "আরও দ্রুত করতে প্রভাবক বা একটু বেশি তাপ লাগবে।";
                Note(_eqMsg, hint, 0);
            }
        }

        // ───────── narration ─────────
        string DLab(string d)
        {
            // Unrecognised direction keys, not only "addP", fall through to the product label.
            switch (d) { case "heat": return "তাপ বাড়ালে"; case "cool": return "তাপ কমালে";
                case "press": return "চাপ বাড়ালে"; case "rel": return "চাপ কমালে";
                case "addA": return _rx.lab[0] + " যোগ করলে"; default: return ProdLab + " যোগ করলে"; }
        }
        string DDone(string d)
        {
            switch (d) { case "heat": return "তাপ বাড়ানো হলো"; case "cool": return "তাপ কমানো হলো";
                case "press": return "চাপ বাড়ানো হলো"; case "rel": return "চাপ কমানো হলো";
                case "addA": return _rx.lab[0] + " দেওয়া হলো"; default: return ProdLab + " দেওয়া হলো"; }
        }
        string Why(string d)
        {
            // side sums the magnitudes of the negative stoichiometric coefficients (reactant
            // moles) and other sums the rest. For example, nu {−1, −3, 2} gives 4 and 2.
            int side = 0, other = 0;
            foreach (int v in _rx.nu) if (v < 0) side -= v; else other += v;
            string s;
            switch (d)
            {
                case "heat": s = _rx.exo ? "সম্মুখমুখী বিক্রিয়া তাপোৎপাদী। তাপ বাড়ালে তাপহারী পশ্চাৎমুখী বিক্রিয়া বাড়ে, বাড়তি তাপ শুষে নিতে।"
                                         : "সম্মুখমুখী বিক্রিয়া তাপহারী। তাপ বাড়ালে সেটাই বাড়ে, বাড়তি তাপ শুষে নিতে।"; break;
                case "cool": s = _rx.exo ? "তাপ কমালে তাপোৎপাদী সম্মুখমুখী বিক্রিয়া বাড়ে, কমে যাওয়া তাপ পুষিয়ে দিতে।"
                                         : "তাপ কমালে তাপোৎপাদী পশ্চাৎমুখী বিক্রিয়া বাড়ে।"; break;
                // Equal mole counts on both sides means pressure has no effect, and the text says
                // so.
                case "press": s = side == other ? "দুই দিকেই " + EquilibriumContent.Bn(other) + " মোল গ্যাস, তাই চাপের প্রভাব নেই।"
                                          : "বাঁয়ে " + EquilibriumContent.Bn(side) + " মোল গ্যাস, ডানে " + EquilibriumContent.Bn(other) + " মোল। চাপ বাড়ালে কম মোলের দিকে সরে, চাপ কমাতে।"; break;
                case "rel": s = side == other ? "দুই দিকেই " + EquilibriumContent.Bn(other) + " মোল গ্যাস, তাই চাপের প্রভাব নেই।"
                                         : "চাপ কমালে বেশি মোলের দিকে সরে, চাপ ফিরিয়ে আনতে।"; break;
                case "addA": s = "বাড়তি " + _rx.lab[0] + " খরচ করতে সম্মুখমুখী বিক্রিয়া বাড়ে।"; break;
                default: s = "বাড়তি " + ProdLab + " কমাতে পশ্চাৎমুখী বিক্রিয়া বাড়ে।"; break;
            }
            // Reactions with the haze flag get an extra colour remark for press, heat or cool.
            if (_rx.haze)
            {
                if (d == "press") s += " লক্ষ করুন: চাপ দিলে প্রথমে রং গাঢ় হয় (গ্যাস ঘন হলো), তারপর ধীরে ধীরে হালকা হয়।";
                else if (d == "heat") s += " পাত্রের রং গাঢ় বাদামি হলো।";
                else if (d == "cool") s += " পাত্রের রং হালকা হলো।";
            }
            return s;
        }

        /// <summary>
        /// Returns the predicted shift using the same codes Settle measures: 0 right, 1 left, 2
        /// none. Pressure with a negative Dn predicts right, and release predicts the opposite.
        /// </summary>
        int Expected(string d)
        {
            int dn = Dn();
            switch (d) { case "heat": return _rx.exo ? 1 : 0; case "cool": return _rx.exo ? 0 : 1;
                case "press": return dn < 0 ? 0 : dn > 0 ? 1 : 2; case "rel": return dn < 0 ? 1 : dn > 0 ? 0 : 2;
                case "addA": return 0; default: return 1; }
        }

        void DoChange(string d)
        {
            // Heat and cool move one Ts step. Press halves the volume and release restores 1. addA
            // adds half of species 0's reference amount, and any other key adds a third of the
            // last species' reference amount.
            switch (d) { case "heat": _T += _rx.Ts; break; case "cool": _T -= _rx.Ts; break;
                case "press": SetVol(0.5f); break; case "rel": SetVol(1f); break;
                case "addA": _n[0] += _rx.refN[0] / 2f; break;
                default: { int f = _rx.sp.Length - 1; _n[f] += _rx.refN[f] / 3f; break; } }
            Mark();
        }

        void PickChange(string d)
        {
            // Checks run in order: equilibrium reached, no pending watch, temperature within one
            // Ts of baseline, then volume state. The first failure shows a warning and stops.
            if (!_eqReached && _watch == null) { Note(_eqMsg, "আগে সাম্যাবস্থায় পৌঁছাতে দিন (দড়ি টানাটানি সমান হলে)।", 2); return; }
            if (_watch != null) { Note(_eqMsg, "আগের পরিবর্তনের ফল এখনো দেখা যাচ্ছে, একটু অপেক্ষা করুন।", 2); return; }
            // Heat is refused at or above Tb + Ts, so guided mode allows only one step away from
            // the baseline in each direction.
            if ((d == "heat" && _T >= _rx.Tb + _rx.Ts) || (d == "cool" && _T <= _rx.Tb - _rx.Ts))
            { Note(_eqMsg, d == "heat" ? "তাপমাত্রা ইতিমধ্যে বেশি। এবার কমিয়ে দেখুন।" : "তাপমাত্রা ইতিমধ্যে কম। এবার বাড়িয়ে দেখুন।", 2); return; }
            // Press is refused once the volume is below 1, and release is refused when it is
            // already 1 or more.
            if ((d == "press" && _vol < 1f) || (d == "rel" && _vol >= 1f))
            { Note(_eqMsg, d == "press" ? "পিস্টন ইতিমধ্যে নামানো। এবার চাপ কমান।" : "চাপ ইতিমধ্যে স্বাভাবিক। আগে চাপ বাড়ান।", 2); return; }
            // The chosen direction is held in _askD until AnswerChange receives the prediction.
            _askD = d; ChangeAsk(-1);
            Note(_eqMsg, "আগে অনুমান করুন, তারপর পরিবর্তনটা ঘটবে।", 0);
            EqUI();
        }

        void AnswerChange(int v)
        {
            string d = _askD;
            // Without a pending direction the answer is ignored.
            if (d == null) return;
            // The Watch captures the prediction and the pre-change _xi before DoChange runs, so
            // the shift is measured from the old extent.
            _watch = new Watch { d = d, pred = v, xi0 = _xi, t = 0f };
            DoChange(d);
            ChangeAsk(v);
            SetTitle(DDone(d) + "! দেখুন সাম্য কী করে", CGold);
            Note(_eqMsg, "পরিবর্তন করা হলো! দড়ি টানাটানি দেখুন: কোন দিক জিতছে?", 0);
            EqUI();
        }

        void Settle()
        {
            // Clearing _watch first stops Tick from advancing or settling it again.
            Watch w = _watch; _watch = null;
            // Guide step 1 covers temperature, 2 covers pressure, and 3 covers amount changes.
            GMark(w.d == "heat" || w.d == "cool" ? 1 : (w.d == "press" || w.d == "rel" ? 2 : 3));
            float dxi = _xi - w.xi0;
            // A shift in _xi above 0.25 counts as right (0), below −0.25 as left (1), otherwise
            // none (2). For example, dxi 0.1 gives 2.
            int act = dxi > 0.25f ? 0 : dxi < -0.25f ? 1 : 2;
            bool ok = w.pred == act;
            string outc = act == 0 ? "ডানে" : act == 1 ? "বামে" : "সরেনি";
            // The log row stores label, outcome and explanation, and DrawBook renders it.
            _eqLog.Add(new[] { DLab(w.d), outc, Why(w.d) });
            DrawBook();
            SetTitle(_rx.f, Color.white);
            Note(_eqMsg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + "সাম্য <b>" + outc + "</b>" + (act == 2 ? "। " : " সরল। ") + Why(w.d), ok ? 1 : 2);
            _askD = null;
            FirstAsk();
            EqUI();
        }

        // ───────── guided bookkeeping ─────────
        void GMark(int k)
        {
            // Out-of-range indices and steps already in the set, where Add returns false, are
            // ignored.
            if (k < 0 || k >= EquilibriumContent.GuideSteps.Length || !_eqGDone.Add(EquilibriumContent.GuideSteps[k])) return;
            // Completing four steps triggers the celebration only once, through _allTold.
            if (_eqGDone.Count == 4 && !_allTold)
            {
                _allTold = true;
                SetTitle("চারটা পরীক্ষাই শেষ! এবার নিজে চালান ও চ্যালেঞ্জ", Hex("8ce99a", 1f));
                Celebrate(Vector3.zero);
            }
        }

        // ───────── free play ◀▶ ─────────
        void FreeAdd(bool reactant)
        {
            // Reactant means species 0 and product means the last species.
            int idx = reactant ? 0 : _rx.sp.Length - 1;
            // Additions stop once the amount exceeds 2.2× reference. With reference 4 and quarter
            // steps, 4→5→…→9, then 9 is refused.
            if (_n[idx] > _rx.refN[idx] * 2.2f) { Note(_eqMsg, "পাত্রে আর জায়গা নেই। অন্য কিছু বদলে দেখুন।", 2); return; }
            _n[idx] += _rx.refN[idx] / 4f;
            Mark();
        }
        void SetTempFree(float v) { _T = v; Mark(); }
        /// <summary>
        /// The slider value is clamped to 0..100 before being turned into a volume.
        /// </summary>
        void SetPressFree(float v) { _pVal = Mathf.Clamp(v, 0f, 100f); SetVol(VolFromSlider(_pVal)); Mark(); }
        void ToggleCat()
        {
            _cat = !_cat;
            Mark();
            Note(_eqMsg, _cat ? ((_rx.k == "nh3" ? "Fe চূর্ণ " : "") + "প্রভাবক দুই দিকের হারই সমানভাবে বাড়ায়। সাম্য দ্রুত আসে, কিন্তু উৎপাদের অংশ (মিটার দেখুন) বদলায় না।")
                             : "প্রভাবক বন্ধ: সাম্যে পৌঁছাতে আবার বেশি সময় লাগবে।", 0);
            EqUI();
        }

        void PistonDrag()
        {
            Pointer p = Pointer.current;
            // Dragging works only in mode 1 with a hand object. Otherwise any drag in progress is
            // ended.
            if (p == null || _eqMode != 1 || !_eqHand) { EndPistonDrag(); return; }
            if (p.press.wasPressedThisFrame && !OverUI())
            {
                _downPos = p.position.ReadValue();
                Vector2 handSc = ToScreen(_eqHand.position);
                // The grab radius is 80 px at 1080 height and scales with the screen, so it
                // becomes 160 px at 2160.
                float grab = 80f * Screen.height / 1080f;
                if ((handSc - _downPos).sqrMagnitude < grab * grab)
                {
                    _dragging = true; _dragV = _pVal;
                    var pan = GetComponent<Script.NewInputSystem.CameraPanner>();
                    if (pan) pan.enabled = false;   // hand owns the screen during the pull
                }
            }
            if (!_dragging) return;
            if (!p.press.isPressed) { EndPistonDrag(); return; }
            // Vertical movement is converted to 1080-reference pixels. Max(1) guards against a
            // zero screen height.
            float dy = (p.position.ReadValue().y - _downPos.y) * 1080f / Mathf.Max(1f, Screen.height);
            float v = Mathf.Clamp(_dragV - dy * 0.45f, 0f, 100f);   // pulling down raises pressure
            // Changes under half a unit are skipped, so tiny jitter does not re-apply pressure.
            if (Mathf.Abs(v - _pVal) < 0.5f) return;
            SetPressFree(v);
            // Keeps the free-play sliders matching the value set by dragging.
            SyncFreeSliders();
        }

        void EndPistonDrag()
        {
            // Only an active drag re-enables the camera panner and refreshes the UI.
            if (!_dragging) return;
            _dragging = false;
            var pan = GetComponent<Script.NewInputSystem.CameraPanner>();
            if (pan) pan.enabled = true;
            EqUI();
        }
        /// <summary>
        /// Each sprite is fetched through PersistSprite under a fixed key, with its texture built
        /// by the given function.
        /// </summary>
        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f);
        Sprite Bevel => PersistSprite("sprite_bevel", BevelTexture, 34f);
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0f);
        Sprite StrokeSprite(float mult)
        {
            // The key uses the multiplier ×100 rounded, so nearby multipliers share one sprite.
            // Stroke width is 1.5·mult, capped at 12.
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id, () => Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0f);
        void BuildUI()
        {
            var c = UiRect(UiName, transform, true);
            bool fresh = _fresh;
            _uiRoot = c;
            var canvas = Get<Canvas>(c.gameObject);
            var scaler = Get<CanvasScaler>(c.gameObject);
            Get<GraphicRaycaster>(c.gameObject);
            // Canvas and scaler settings are written only when _fresh is set; otherwise existing
            // values stay.
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // A 1920×1080 reference with a 0.5 match blends width and height equally when
                // scaling.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }

            var safe = UiRect("Safe Area", c, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            // The middle gap is reserved by the 3D model area instead of being clickable UI.
            _mid = UiRect("Model Area", safe, true);
            // The model area is inset by each panel's width plus the gap, leaving the centre for
            // the 3D view.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            // The overlay is built before the input and side panels.
            BuildOverlay();
            BuildInput(safe);
            BuildSide(safe);
        }

        void BuildInput(RectTransform safe)
        {
            var p = UiRect("Input Panel", safe, true);
            bool fresh = _fresh;
            var img = Get<Image>(p.gameObject);
            if (fresh)
            {
                // Anchored to the left edge over the full height, with width leftPanelWidth.
                p.anchorMin = new Vector2(0, 0); p.anchorMax = new Vector2(0, 1);
                p.pivot = new Vector2(0f, 0.5f); p.sizeDelta = new Vector2(leftPanelWidth, 0f);
                p.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f; img.color = CStage;
                Depth(img, 0);
            }
            // Placement runs whether or not the panel is fresh, unlike the anchor and sprite setup
            // above.
            Ch3.Ch3Layout.PlacePanel(p, 60f);
            StrokeChild(p, Fade(CRim, 1.5f), 16f);

            // The badge, a rule and the controls are stacked inside the scroll content.
            var scroll = MakeScroll(p, out _inputScroll, new RectOffset(16, 16, 16, 18), 12);
            var badge = UiRect("Badge", scroll, true);
            bool bfresh = _fresh;
            var bimg = Get<Image>(badge.gameObject);
            if (bfresh)
            {
                bimg.sprite = Round; bimg.type = Image.Type.Sliced; bimg.pixelsPerUnitMultiplier = 3.2f;
                bimg.color = Hex("ffffff", 0.06f); bimg.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(badge.gameObject);
                h.padding = new RectOffset(12, 12, 6, 6); h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = true; h.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40;
            }
            // The badge text starts empty and is filled later through _badge.
            _badge = Txt(badge, "", 17, CStageInk, FontStyles.Normal, TextAlignmentOptions.Left, "Text");
            Rule(scroll, Hex("ffffff", 0.10f), 1f);
            BuildControls(scroll);
        }

        // ---- right: guide / observe / challenge ----
        void BuildSide(RectTransform safe)
        {
            var p = UiRect("Information Panel", safe, true);
            bool fresh = _fresh;
            var img = Get<Image>(p.gameObject);
            if (fresh)
            {
                // Mirrors the input panel on the right edge, with width rightPanelWidth.
                p.anchorMin = new Vector2(1, 0); p.anchorMax = new Vector2(1, 1);
                p.pivot = new Vector2(1f, 0.5f); p.sizeDelta = new Vector2(rightPanelWidth, 0f);
                p.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f; img.color = CStage;
                Depth(img, 0);
            }
            // The right panel is placed with −50 where the left one uses 60.
            Ch3.Ch3Layout.PlacePanel(p, -50f);
            StrokeChild(p, Fade(CRim, 1.5f), 16f);
            var scroll = MakeScroll(p, out _sideScroll, new RectOffset(14, 14, 14, 18), 12);
            BuildInfo(scroll);
        }
    }
}
