/*
 * Runs the salt part of the electrolysis lab, which switches between a molten-NaCl cell (mode 0)
 * and a brine cell (mode 1). Both modes share one panel, message card, ask card and 0.2 s display
 * throttle. BuildSaControls must run first, because it creates the buttons, the slider and both
 * question flows that the reset, mode and UI methods read. Button handlers only flip state and
 * call SaUI to relabel the pills. UpdateSa steps the active cell each frame and rewrites meters
 * and text five times a second. Several handlers snapshot counters so that question checks measure
 * only what happens after the user acts.
 */
using TorsaTra._SSC.Chemistry.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>
        /// Slider callback and programmatic setter: it maps a position of 0–100 onto a logarithmic
        /// molarity from 0.01 M to about 5 M, then derives how strongly chloride wins at the anode.
        /// </summary>
        void BrSetC(float v)
        {
            _brCv = Mathf.Clamp(v, 0f, 100f);
            // SetValueWithoutNotify keeps the slider in step when this is called from code,
            // without re-entering this method through the slider's own callback.
            if (_brSlider) _brSlider.SetValueWithoutNotify(_brCv);
            // The exponent spans 2.7 decades: v=0 gives 0.01 M, v=90 gives 0.01·10^2.43 ≈ 2.69 M,
            // and v=100 gives about 5.01 M. Molarity drops below 0.05 M when v is under roughly
            // 26.
            _brM = 0.01f * Mathf.Pow(10f, _brCv / 100f * 2.7f);
            // Maps log10(M) from −1.3 (0.05 M) to 0 (1 M) onto 0..1 and clamps it; for example,
            // 0.2 M gives (−0.70+1.3)/1.3 ≈ 0.46. UpdateBrine treats values above 0.5, about 0.22
            // M or a slider value near 50, as chloride discharging.
            _brPCl = Mathf.Clamp01((Mathf.Log10(_brM) + 1.3f) / 1.3f);
            // The number of decimals shrinks as the value grows: one place from 1 M upward, two
            // from 0.1 M, three below that.
            SetText(_brCvText, (_brM >= 1f ? ElectroContent.B1(_brM) :
                _brM >= 0.1f ? ElectroContent.Bn(_brM, "0.00") : ElectroContent.Bn(_brM, "0.000")) + " M");
            // The particle recount runs only when the cell exists and its list is non-empty.
            if (_brC != null && _brC.list.Count > 0) BrCounts();
            // While the solution is dilute, each call moves the oxygen baseline to the current
            // count. The dilute-solution question therefore needs two more O2 after the last
            // slider change below 0.05 M.
            if (_brM < 0.05f) _brO2At = _brO2;
        }

        /// <summary>
        /// Returns both cells to their start: batteries off and unreversed, litmus, phenolphthalein
        /// and mercury off, concentration at 90 (≈2.69 M), speed 1, both question flows restarted.
        /// Molten mode is shown last, so SetSaMode labels the pills and shows the flow from this
        /// reset state.
        /// </summary>
        void ResetSa()
        {
            ClearPuffs();
            _moLitOn = false; _moC.on = _moC.rev = false; SetPol(_moC); MoFill();
            // _brHg is cleared before BrSetCathode runs, so the cathode is repainted with its
            // platinum tint.
            _brHg = _brPh = false; _brC.on = false; BrFill(); BrSetC(90f); BrSetCathode();
            _moC.spd = _brC.spd = 1f;
            // Marks the second speed choice to go with the speed reset just above.
            MarkChoice(_saSpeed, 1);
            QRestart(_moQ); QRestart(_brQ);
            SetSaMode(0);
        }

        /// <summary>
        /// Refills only the molten cell from the Reset pill: battery off, polarity restored, litmus
        /// removed, puffs cleared. Unlike ResetSa, it leaves the question flow where it is.
        /// </summary>
        void MoReset()
        {
            _moC.on = _moC.rev = false; _moLitOn = false; SetPol(_moC); MoFill(); ClearPuffs();
            Note(_saMsg, "নতুন করে গলিত NaCl নেওয়া হলো।");
            SaUI();
        }

        /// <summary>
        /// Refills the brine cell and switches its battery off, but keeps the concentration, the
        /// mercury cathode and the indicator setting, and leaves the question flow untouched.
        /// </summary>
        void BrReset()
        {
            _brC.on = false; BrFill();
            Note(_saMsg, "নতুন দ্রবণ নেওয়া হলো।");
            SaUI();
        }

        /// <summary>
        /// Mode 0 shows the molten setup and mode 1 shows the brine setup with its concentration
        /// inputs. The active flow's question and an intro note appear, and the shared result
        /// display and puffs are cleared so nothing carries over between modes.
        /// </summary>
        void SetSaMode(int m)
        {
            _saMode = m;
            MarkModes(_saModes, m);
            if (_moRoot) _moRoot.gameObject.SetActive(m == 0);
            if (_brRoot) _brRoot.gameObject.SetActive(m == 1);
            if (_brInBox) _brInBox.gameObject.SetActive(m == 1);
            if (_moInfo) _moInfo.gameObject.SetActive(m == 0);
            if (_brInfo) _brInfo.gameObject.SetActive(m == 1);
            HideResult();
            ResultTo3D("", 0);
            ClearPuffs();
            if (m == 0)
            {
                SetExtents(3.6f, 3.25f);
                SetTitle("গলিত NaCl-এর তড়িৎ বিশ্লেষণ", Color.white);
                QShow(_moQ);
                Note(_saMsg, "বেগুনি Na<sup>+</sup> আর সবুজ Cl<sup>−</sup> আয়ন গলিত লবণে এলোমেলো ঘুরছে। ব্যাটারি চালু করলে কী হবে, আগে অনুমান করুন।");
            }
            else
            {
                SetExtents(3.6f, 3.1f);
                SetTitle("NaCl দ্রবণের তড়িৎ বিশ্লেষণ", Color.white);
                QShow(_brQ);
                Note(_saMsg, "বেগুনি Na<sup>+</sup>, সবুজ Cl<sup>−</sup>, সাদা H<sup>+</sup>, লাল OH<sup>−</sup>। পানির অণুও আছে।");
            }
            SaUI();
        }

        /// <summary>
        /// The question flow of whichever mode is active. The ask card and SaUI use it, so answers
        /// and guidance go to the visible experiment.
        /// </summary>
        QFlow SaFlow => _saMode == 0 ? _moQ : _brQ;

        /// <summary>
        /// Resetting _moTOn restarts the on-time that the first molten question waits for (more
        /// than 2.5 s).
        /// </summary>
        void MoToggle() { _moC.on = !_moC.on; _moTOn = 0f; SaUI(); }

        void MoReverse()
        {
            // Records the Na and Cl2 counts at the moment of reversal. The fourth molten question
            // then needs 2 new Na and at least 1 new Cl2 produced after this point.
            _moC.rev = !_moC.rev; SetPol(_moC); _moNaR = _moNa; _moClR = _moCl2;
            // A particle burst 4.15 units above the molten offset marks the switch.
            Burst(MoOff + new Vector3(0f, 4.15f, 0f), Hex("ffd43b"), 14, 1.4f, 0.12f, 0.5f);
            Note(_saMsg, "ব্যাটারির সংযোগ উল্টে দেওয়া হলো। এখন বাঁ দিকের দণ্ড " + (_moC.rev ? "ক্যাথোড" : "অ্যানোড")
                + ", ডান দিকের দণ্ড " + (_moC.rev ? "অ্যানোড" : "ক্যাথোড") + "।");
            SaUI();
        }

        /// <summary>
        /// Snapshotting _moCl2 means the paper reacts only to chlorine made after it is held, and
        /// its timer restarts from zero.
        /// </summary>
        void MoToggleLitmus() { _moLitOn = !_moLitOn; _moLitT = 0f; _moClAtLit = _moCl2; SaUI(); }
        /// <summary>
        /// _brTOn restarts on each toggle.
        /// </summary>
        void BrToggle() { _brC.on = !_brC.on; _brTOn = 0f; SaUI(); }
        void BrTogglePh() { _brPh = !_brPh; SaUI(); }
        /// <summary>
        /// Toggling mercury repaints the cathode at once.
        /// </summary>
        void BrToggleHg() { _brHg = !_brHg; BrSetCathode(); SaUI(); }

        /// <summary>
        /// Tints whichever electrode is the cathode: index 1 normally, index 0 when reversed.
        /// Mercury gets a grey tint with a dark second colour scaled by 0.4, and platinum gets a
        /// lighter tint with black.
        /// </summary>
        void BrSetCathode()
        {
            if (_brC == null) return;
            MeshRenderer el = _brC.els[_brC.rev ? 0 : 1];
            Tint(el, _brHg ? Hex("b8c2cc") : Hex("dee2e6"), _brHg ? Hex("3b4148") * 0.4f : Color.black);
        }

        /// <summary>
        /// Relabels and lights the three action pills of the active mode from the current flags,
        /// then refreshes the flow guidance and the badge. Every handler calls it after changing
        /// state.
        /// </summary>
        void SaUI()
        {
            if (_saMode == 0)
            {
                SetPillText(_moSw, _moC.on ? "ব্যাটারি বন্ধ করুন" : "ব্যাটারি চালু করুন");
                SetPillOn(_moSw, _moC.on);
                SetPillText(_moRev, "ব্যাটারি উল্টে দিন");
                SetPillOn(_moRev, _moC.rev);
                SetPillText(_moLitBtn, _moLitOn ? "লিটমাস সরান" : "ভেজা নীল লিটমাস ধরুন");
                SetPillOn(_moLitBtn, _moLitOn);
                ShowActions(_moSw, _moRev, _moLitBtn);
            }
            else
            {
                SetPillText(_brSw, _brC.on ? "ব্যাটারি বন্ধ করুন" : "ব্যাটারি চালু করুন");
                SetPillOn(_brSw, _brC.on);
                SetPillText(_brPhBtn, _brPh ? "ফেনলফথ্যালিন সরান" : "ফেনলফথ্যালিন দিন");
                SetPillOn(_brPhBtn, _brPh);
                SetPillText(_brHgBtn, _brHg ? "ক্যাথোড: পারদ" : "ক্যাথোড: প্লাটিনাম");
                SetPillOn(_brHgBtn, _brHg);
                ShowActions(_brSw, _brPhBtn, _brHgBtn);
            }
            QGuide(SaFlow);
            UpdateBadge();
        }

        /// <summary>
        /// A null cell reads as battery off. Only the brine label adds the cathode metal.
        /// </summary>
        string SaBadge()
        {
            return _saMode == 0
                ? "গলিত NaCl · " + (_moC != null && _moC.on ? "ব্যাটারি চালু" : "ব্যাটারি বন্ধ")
                : "NaCl দ্রবণ · " + (_brC != null && _brC.on ? "ব্যাটারি চালু" : "ব্যাটারি বন্ধ") + " · " + (_brHg ? "পারদ" : "প্লাটিনাম");
        }

        /// <summary>
        /// Only the visible cell is simulated each frame, so the hidden one stays frozen.
        /// </summary>
        void UpdateSa(float dt)
        {
            if (_saMode == 0) UpdateMolten(dt); else UpdateBrine(dt);
        }

        /// <summary>
        /// Current is all or nothing (1 when on). On-time advances scaled by speed, then the cell
        /// and the question flow are stepped before the visuals.
        /// </summary>
        void UpdateMolten(float dt)
        {
            ECell c = _moC;
            if (c == null) return;
            c.I = c.on ? 1f : 0f;
            if (c.on) _moTOn += dt * c.spd;
            StepCell(c, dt);
            QTick(_moQ, dt);

            StepFlame(_moFlame, dt, _clock);
            Embers(c, dt);
            // Each active sodium drop eases toward its target x/z at a rate of 0.8 per second and
            // floats toward 0.02 below the liquid surface at 1.2. With dt=0.02, it closes 1.6% of
            // the x gap per frame.
            foreach (NaDrop dp in _moDrops)
            {
                if (!dp.on || !dp.r) continue;
                Vector3 lp = dp.r.transform.localPosition;
                lp.x += (dp.tx - lp.x) * dt * 0.8f;
                lp.z += (dp.tz - lp.z) * dt * 0.8f;
                lp.y += (c.liqTop - 0.02f - lp.y) * dt * 1.2f;
                dp.r.transform.localPosition = lp;
            }

            // নীল লিটমাস: ভেজা Cl₂ পানির সাথে মেশে (HCl+HOCl) — লাল হয়ে যায়, তারপর বিরঞ্জন করে।
            if (_moLit)
            {
                _moLit.gameObject.SetActive(_moLitOn);
                _moLitLab.gameObject.SetActive(_moLitOn);
                if (_moLitOn)
                {
                    _moLitT += dt * c.spd;
                    // The paper sits 0.35 inward from the anode rod and the label 0.75 outward,
                    // both 0.6 above the liquid. The sign test on AX keeps this correct on either
                    // side.
                    _moLit.transform.localPosition = new Vector3(c.AX + (c.AX < 0f ? 0.35f : -0.35f), c.liqTop + 0.6f, 0.5f);
                    _moLitLab.transform.localPosition = new Vector3(c.AX + (c.AX < 0f ? -0.75f : 0.75f), c.liqTop + 0.6f, 0.5f);
                    Color blue = Hex("4dabf7");
                    Color red = Hex("fa5252");
                    Color white = Hex("f8f9fa");
                    Color col;
                    // Colour timeline while held: blue turns to red over 0–1.5 s, stays red until
                    // 6 s, then fades to white over 3 s. At t=7.5 the colour is halfway between
                    // red and white. Without new chlorine, the timer is held at 0 and the paper
                    // stays blue.
                    if (_moCl2 > _moClAtLit)
                    {
                        float t = _moLitT;
                        col = t < 1.5f ? Color.Lerp(blue, red, t / 1.5f)
                            : t < 6f ? red
                            : Color.Lerp(red, white, Mathf.Min(1f, (t - 6f) / 3f));
                    }
                    else
                    {
                        _moLitT = 0f;
                        col = blue;
                    }

                    Tint(_moLit, col, Color.black);
                }
            }

            // The shared accumulator refreshes text and meters at most five times a second rather
            // than every frame.
            _saAcc += dt;
            if (_saAcc < 0.2f) return;
            _saAcc = 0f;
            // Meters fill against fixed scales: 30 for Cl2, and 60 for Na and _moNe. The count
            // check skips them if fewer than three meters were built.
            if (_moMeters.Count >= 3)
            {
                SetMeter(_moMeters[0], _moCl2 / 30f, ElectroContent.Bn(_moCl2));
                SetMeter(_moMeters[1], _moNa / 60f, ElectroContent.Bn(_moNa));
                SetMeter(_moMeters[2], _moNe / 60f, ElectroContent.Bn(_moNe));
            }

            // The ratio appears only once Cl2 exists, which avoids dividing by zero; for example,
            // 20 Na and 10 Cl2 reads about 2.0 : 1.
            SetText(_moRatio, _moCl2 > 0
                ? "Na : Cl<sub>2</sub> = " + ElectroContent.Bn(_moNa) + " : " + ElectroContent.Bn(_moCl2) + " ≈ " + ElectroContent.B1(_moNa / (float)_moCl2) + " : ১ (সমীকরণে ২ : ১, কারণ ২টি Cl<sup>−</sup> মিলে ১টি Cl<sub>2</sub>)"
                : "");
            // Rod roles come from rev: the left rod is the anode and the right rod the cathode
            // unless the cell is reversed.
            ShowTip(c.on ? "বাঁ দণ্ড: <b>" + (c.rev ? "ক্যাথোড (−)" : "অ্যানোড (+)") + "</b> · ডান দণ্ড: <b>"
                + (c.rev ? "অ্যানোড (+)" : "ক্যাথোড (−)") + "</b> · Na " + ElectroContent.Bn(_moNa) + " · Cl<sub>2</sub> " + ElectroContent.Bn(_moCl2)
                : "ব্যাটারি বন্ধ: আয়নগুলো এলোমেলো ঘুরছে");
        }

        /// <summary>
        /// Uses the same step order as the molten cell, but the on-time here is not scaled by
        /// speed.
        /// </summary>
        void UpdateBrine(float dt)
        {
            ECell c = _brC;
            if (c == null) return;
            c.I = c.on ? 1f : 0f;
            if (c.on) _brTOn += dt;
            StepCell(c, dt);
            QTick(_brQ, dt);

            // Pink shows only with phenolphthalein added and a platinum cathode. It grows with
            // NaOH and saturates at 14 units; for example, 7 units gives 0.5.
            float gphase = _brPh && !_brHg ? Mathf.Clamp01(_brNaoh / 14f) : 0f;
            if (_brPink)
            {
                // Both glows sit on the inner side of the cathode position CX, whichever side that
                // is.
                _brPink.localPosition = new Vector3(c.CX + (c.CX > 0f ? -0.35f : 0.35f), 1f, 0f);
                TintColor(_brPink.GetComponent<MeshRenderer>(), Hex("f783ac", 0.75f * gphase * glowStrength));
            }
            if (_brPink2)
            {
                _brPink2.localPosition = new Vector3(c.CX + (c.CX > 0f ? -0.2f : 0.2f), 0.6f, 0.2f);
                TintColor(_brPink2.GetComponent<MeshRenderer>(), Hex("f06595", 0.6f * gphase * glowStrength));
            }
            if (c.beaker != null && c.beaker.liquid)
            {
                // The liquid tint goes at most halfway from the pale blue toward pink.
                TintColor(c.beaker.liquid, Color.Lerp(Hex("d0ebff", 0.25f), Hex("fcc2d7", 0.4f), gphase * 0.5f));
            }

            _saAcc += dt;
            if (_saAcc < 0.2f) return;
            _saAcc = 0f;
            // Chloride wins the anode when _brPCl is above 0.5, which means above about 0.22 M.
            // Below that, the OH− equation and explanation are shown.
            bool clwon = _brPCl > 0.5f;
            SetText(_brAn, clwon ? "2Cl<sup>−</sup> → Cl<sub>2</sub> + 2e<sup>−</sup>" : "4OH<sup>−</sup> → O<sub>2</sub> + 2H<sub>2</sub>O + 4e<sup>−</sup>");
            SetText(_brAnX, clwon ? "Cl<sup>−</sup>-এর ঘনমাত্রা অনেক বেশি, তাই Cl<sup>−</sup> আগে" : "দ্রবণ লঘু: Cl<sup>−</sup> কম, তাই সারি অনুযায়ী OH<sup>−</sup> আগে");
            // With mercury, the cathode text changes from hydrogen to sodium amalgam.
            SetText(_brCa, _brHg ? "Na<sup>+</sup> + e<sup>−</sup> → Na (পারদে মিশে যায়)" : "2H<sup>+</sup> + 2e<sup>−</sup> → H<sub>2</sub>");
            SetText(_brCaX, _brHg ? "পারদ ক্যাথোডে H<sub>2</sub> তৈরিতে বাধা" : "H<sup>+</sup> সারিতে Na<sup>+</sup>-এর নিচে");
            SetText(_brLeftT, _brHg ? "Na তৈরি হয়ে পারদের সাথে অ্যামালগাম হচ্ছে।" :
                "দ্রবণে থেকে যাচ্ছে <b>Na<sup>+</sup> আর OH<sup>−</sup></b>, মিলে <b>NaOH</b> (কস্টিক সোডা)" +
                (_brNaoh > 0 ? ": এ পর্যন্ত " + ElectroContent.Bn(_brNaoh) + " একক" : "") + "।");
            ShowTip("H<sub>2</sub> " + ElectroContent.Bn(_brH2) + " · Cl<sub>2</sub> " + ElectroContent.Bn(_brCl2) + " · O<sub>2</sub> " + ElectroContent.Bn(_brO2)
                + (_brHg ? " · Na (অ্যামালগাম) " + ElectroContent.Bn(_brNaAm) : "") + (c.on ? "" : " · ব্যাটারি বন্ধ"));
        }

        /// <summary>
        /// Builds the salt panel that the other methods here depend on. It creates the mode
        /// switcher, a concentration slider wired to BrSetC, a speed chooser applied to both cells,
        /// and a 3-option ask card that forwards picks to the active flow. It also adds the message
        /// card, a Reset pill, the six action buttons and the two question flows.
        /// </summary>
        void BuildSaControls(Transform content)
        {
            RectTransform col = VBox(content, 10f, "Salt Panel");
            _saModes = Modes(col, new[] { "গলিত NaCl", "NaCl দ্রবণ" }, SetSaMode);
            _brInBox = VBox(col, 6f, "Brine Inputs");
            _brCvText = SliderRow(_brInBox, "NaCl ঘনমাত্রা", out _brSlider, 0f, 100f, Hex("74c0fc"), BrSetC);
            // One speed applies to both cells, so switching modes keeps the same pace.
            SpeedChoices(col, s =>
            {
                if (_moC != null) _moC.spd = s;
                if (_brC != null) _brC.spd = s;
            }, out _saSpeed);
            _saAsk = MakeAsk(col, "Ask Card", 3, k => QPick(SaFlow, k));
            NoteCard(col, out _saMsg);

            // Reset refills only the visible experiment.
            SetPillText(PillFlow(col, "Reset", 1, 1, 18f, _ =>
            {
                if (_saMode == 0) MoReset(); else BrReset();
            })[0], "আবার শুরু");
            Pause(col);
            _moSw = ActionButton("ব্যাটারি চালু করুন", MoToggle);
            _moRev = ActionButton("ব্যাটারি উল্টে দিন", MoReverse);
            _moLitBtn = ActionButton("ভেজা নীল লিটমাস ধরুন", MoToggleLitmus);
            _brSw = ActionButton("ব্যাটারি চালু করুন", BrToggle);
            _brPhBtn = ActionButton("ফেনলফথ্যালিন দিন", BrTogglePh);
            _brHgBtn = ActionButton("ক্যাথোড: প্লাটিনাম", BrToggleHg);

            // Molten flow: each chk passes once the user has produced the evidence. Each dock
            // returns the button still needing a press, or null once the needed state is set. The
            // last two checks compare against the snapshots taken by MoToggleLitmus and MoReverse.
            _moQ = NewFlow(_saAsk, _saMsg, "সব অনুমান যাচাই শেষ! মিটারে দেখুন, প্রতি ২টি Na পরমাণুর জন্য ১টি Cl<sub>2</sub> অণু: ২NaCl → ২Na + Cl<sub>2</sub>।", SaUI,
                new Qs
                {
                    q = "ব্যাটারি চালু করলে Cl<sup>−</sup> আয়ন কোন দণ্ডের দিকে যাবে?",
                    o = new[] { "অ্যানোড (+) এর দিকে", "ক্যাথোড (−) এর দিকে", "কোনো দিকে না" },
                    c = 0,
                    how = "\"ব্যাটারি চালু করুন\" চেপে সবুজ Cl<sup>−</sup> আয়নগুলো দেখুন।",
                    chk = () => _moC.on && _moTOn > 2.5f,
                    dock = () => new[] { _moSw },
                    ex = "বিপরীত চার্জ পরস্পরকে আকর্ষণ করে। ঋণাত্মক Cl<sup>−</sup> যায় ধনাত্মক অ্যানোডে, তাই একে বলে <b>অ্যানায়ন</b>। ধনাত্মক Na<sup>+</sup> যায় ঋণাত্মক ক্যাথোডে, তাই সে <b>ক্যাটায়ন</b>।"
                },
                new Qs
                {
                    q = "ক্যাথোডে কী উৎপন্ন হবে?",
                    o = new string[] { "সোডিয়াম ধাতু", "ক্লোরিন গ্যাস", "হাইড্রোজেন গ্যাস" },
                    c = 0,
                    how = "ক্যাথোডের দিকে লক্ষ করুন, কী জমছে।",
                    chk = () => _moNa >= 3,
                    dock = () => _moC.on ? null : new[] { _moSw },
                    ex = "Na<sup>+</sup> আয়ন ক্যাথোড থেকে ইলেকট্রন নিয়ে <b>সোডিয়াম ধাতু</b> হয় (বিজারণ)। গলিত সোডিয়াম হালকা বলে রুপালি ফোঁটা হয়ে ওপরে ভেসে ওঠে। এখানে পানি নেই, তাই H<sub>2</sub> হওয়ার প্রশ্নই নেই।"
                },
                new Qs
                {
                    q = "অ্যানোডের গ্যাসে ভেজা নীল লিটমাস কাগজ ধরলে কী হবে?",
                    o = new string[] { "লাল হবে", "সবুজ হবে", "কিছুই হবে না" },
                    c = 0,
                    how = "\"ভেজা নীল লিটমাস ধরুন\" চাপুন, ব্যাটারি চালু রাখুন।",
                    chk = () => _moLitOn && _moLitT > 2.5f && _moCl2 > _moClAtLit,
                    dock = () => _moLitOn ? (_moC.on ? null : new[] { _moSw }) : new[] { _moLitBtn },
                    ex = "ক্লোরিন ভেজা কাগজের পানির সাথে বিক্রিয়া করে HCl আর HOCl এসিড বানায়, তাই নীল লিটমাস লাল হয়। আরও কিছুক্ষণ ধরে রাখুন: HOCl বিরঞ্জক, তাই লাল রংও একসময় সাদা হয়ে যায়। এটাও ক্লোরিনের পরিচয়।"
                },
                new Qs
                {
                    q = "ব্যাটারির সংযোগ উল্টে দিলে কী হবে?",
                    o = new string[] { "দুই দণ্ডের উৎপাদ জায়গা বদলাবে", "কিছুই বদলাবে না", "বিক্রিয়া থেমে যাবে" },
                    c = 0,
                    how = "\"ব্যাটারি উল্টে দিন\" চেপে দেখুন কোথায় কী জমছে।",
                    chk = () => _moC.rev && _moNa - _moNaR >= 2 && !(_moCl2 - _moClR < 1),
                    dock = () => _moC.rev ? (_moC.on ? null : new[] { _moSw }) : new[] { _moRev },
                    ex = "দণ্ডের নাম ঠিক হয় ব্যাটারির সংযোগ দিয়ে। + প্রান্তে যে দণ্ড, সেটাই অ্যানোড। উল্টে দিলে বাঁ দণ্ডে এখন Na জমছে, ডান দণ্ডে Cl<sub>2</sub>। দণ্ড একই, কাজ বদলেছে।"
                });

            // Brine flow: the first two checks need the platinum cathode. The third needs M below
            // 0.05 (slider under about 26) plus 2 O2 above the baseline from BrSetC. The fourth
            // needs mercury and 3 amalgamated Na.
            _brQ = NewFlow(_saAsk, _saMsg, "সব অনুমান যাচাই শেষ! তিনটি বিষয়ই দেখলেন: সারিতে অবস্থান, ঘনমাত্রা আর তড়িৎদ্বারের প্রকৃতি।", SaUI,
                new Qs
                {
                    q = "ক্যাথোডে Na<sup>+</sup> আর H<sup>+</sup> দুটোই যায়। কোনটা ইলেকট্রন নিয়ে চার্জমুক্ত হবে?",
                    o = new[] { "H<sup>+</sup>, তৈরি হবে H<sub>2</sub> গ্যাস", "Na<sup>+</sup>, তৈরি হবে সোডিয়াম ধাতু" },
                    c = 0,
                    how = "ব্যাটারি চালু করে ক্যাথোডের দিকে দেখুন।",
                    chk = () => !_brHg && _brH2 >= 2,
                    dock = () => _brC.on ? null : new[] { _brSw },
                    ex = "H<sup>+</sup> তড়িৎ রাসায়নিক সারিতে Na<sup>+</sup>-এর নিচে, তাই H<sup>+</sup>-এর ইলেকট্রন গ্রহণের প্রবণতা বেশি: H<sup>+</sup> + e<sup>−</sup> → H, তারপর H + H → H<sub>2</sub>। Na<sup>+</sup> দ্রবণেই থেকে যায়। (তাই গলিত NaCl-এ Na পাই, কিন্তু দ্রবণে পাই না।)"
                },
                new Qs
                {
                    q = "ফেনলফথ্যালিন দিলে দ্রবণের কোথায় গোলাপি রং দেখা দেবে?",
                    o = new string[] { "ক্যাথোডের কাছে", "অ্যানোডের কাছে", "কোথাও না" },
                    c = 0,
                    how = "\"ফেনলফথ্যালিন দিন\" চেপে ব্যাটারি চালু রাখুন।",
                    chk = () => _brPh && _brNaoh >= 5 && !_brHg,
                    dock = () => _brPh ? (_brC.on ? null : new[] { _brSw }) : new[] { _brPhBtn },
                    ex = "ক্যাথোডে H<sup>+</sup> চলে যাওয়ায় সেখানে পানির OH<sup>−</sup> বাড়তি থেকে যায়, সাথে Na<sup>+</sup>। Na<sup>+</sup> + OH<sup>−</sup> মিলে <b>NaOH (ক্ষার)</b>, আর ক্ষারে ফেনলফথ্যালিন গোলাপি। শিল্পে এভাবেই কস্টিক সোডা তৈরি হয়।"
                },
                new Qs
                {
                    q = "দ্রবণ খুব লঘু করলে অ্যানোডে কোন গ্যাস বেশি পাবেন?",
                    o = new string[] { "ক্লোরিন (Cl<sub>2</sub>)", "অক্সিজেন (O<sub>2</sub>)" },
                    c = 1,
                    how = "বাঁয়ের \"NaCl ঘনমাত্রা\" একদম বাঁয়ে নিন, অ্যানোডের বুদবুদ দেখুন।",
                    chk = () => _brM < 0.05f && _brO2 - _brO2At >= 2,
                    dock = () => _brC.on ? null : new[] { _brSw },
                    panel = () => new[] { _brInBox },
                    ex = "এটাই <b>ঘনমাত্রার প্রভাব</b>। সারি অনুযায়ী OH<sup>−</sup> আগে চার্জমুক্ত হওয়ার কথা। গাঢ় দ্রবণে Cl<sup>−</sup> অনেক বেশি বলে Cl<sup>−</sup> জিতে যায়; কিন্তু খুব লঘু দ্রবণে Cl<sup>−</sup> কম, তাই OH<sup>−</sup> চার্জমুক্ত হয়ে O<sub>2</sub> দেয়। ঘনমাত্রা আবার বাড়ান।"
                },
                new Qs
                {
                    q = "প্লাটিনামের বদলে পারদকে ক্যাথোড বানালে ক্যাথোডে কী চার্জমুক্ত হবে?",
                    o = new[] { "আগের মতোই H<sup>+</sup>", "এবার Na<sup>+</sup>" },
                    c = 1,
                    how = "\"ক্যাথোড: প্লাটিনাম\" বোতাম চেপে পারদ করুন।",
                    chk = () => _brHg && _brNaAm >= 3,
                    dock = () => _brHg ? (_brC.on ? null : new[] { _brSw }) : new[] { _brHgBtn },
                    ex = "এটাই <b>তড়িৎদ্বারের প্রকৃতির প্রভাব</b>। পারদের ওপর H<sub>2</sub> তৈরি হতে বাধা পায়, আর Na পারদে মিশে অ্যামালগাম তৈরি করে। তাই এখানে Na<sup>+</sup> আগে চার্জমুক্ত হয়। (পারদ বিষাক্ত বলে এখন শিল্পে এই পদ্ধতি বাদ দেওয়া হচ্ছে।)"
                });
            // Registers the panel root in slot 1 of the control roots.
            _ctrlRoots[1] = col.gameObject;
        }
    }
}
