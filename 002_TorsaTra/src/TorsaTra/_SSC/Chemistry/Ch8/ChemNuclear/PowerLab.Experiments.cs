/*
 * Runs three chemistry simulations on one lab panel: a step-by-step electrochemical cell that
 * lights an LED, and a dissolving experiment whose code two modes share. Each frame UpdateLb
 * passes control to UpdateLed or UpdateTh, depending on _lbMode, which SetLbMode sets while
 * showing the matching 3D root and control panels. Buttons built in BuildLbControls change shared
 * state (the animating step, _thState, the stir flag) and then call LbUI to refresh button text,
 * disabled flags and guidance. A dissolving run moves _thState from 0 (ready) to 1 (spoon
 * animation), then 2 (dissolving and graphing), then 3 (finished), where ThFinish writes the
 * results.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    // Experiment 1 is the LED cell: Zn in zinc sulphate and Cu in copper sulphate, joined by
    // wet paper, with the wires and the LED. Experiments 2 and 3 dissolve NH4Cl or CaO in water
    // with a thermometer in the beaker. One experiment at a time, switched from its panel.
    public partial class PowerLab
    {
        // ================================ Experiment 1: LED cell =======================
        // The steps must be done in order; each one animates (pour the liquid, slide in
        // the strip, ...). 0..3 pour ZnSO4, strip Zn, pour CuSO4, strip Cu; 4 paper bridge;
        // 5 connect the wires and the LED lights.
        private void UpdateLed(float dt)
        {
            QTick(_ldQ, dt);
            // _ldAnim holds the index of the step being animated, or -1 when idle. The progress p
            // below assumes _ldT counts up from zero for the current step.
            if (_ldAnim >= 0)
            {
                _ldT += dt;
                int k = _ldAnim;
                // The pour steps (0 and 2) take 1.8 s and the others 1.2 s. p is clamped to 1 so
                // the last frame lands exactly on the end pose.
                float total = (k == 0 || k == 2) ? 1.8f : 1.2f;
                float p = Mathf.Min(1f, _ldT / total);
                switch (k)
                {
                    case 0: case 2:
                    {
                        // Index 0 is the left, zinc-side beaker and index 1 the right, copper-side
                        // one. The bottle starts 3.4 units out on that side.
                        int i = k == 0 ? 0 : 1;
                        Transform b = _ldBottle[i];
                        float side = i == 0 ? -3.4f : 3.4f;
                        float bx = _ldBk[i].g.localPosition.x;
                        // Envelope: it rises linearly over the first third, holds at 1, then falls
                        // from 1 to 0 between p = 0.85 and 1. For example, p = 0.1 gives 0.3, p =
                        // 0.5 gives 1, and p = 0.925 gives 0.075 / 0.15 = 0.5, which is a 55°
                        // tilt.
                        float outB = Mathf.Clamp01(p * 3f) * (p < 0.85f ? 1f : (1f - p) / 0.15f);
                        // The position uses the same envelope but eases the rise with Smooth. The
                        // bottle lifts to beside the beaker rim and returns to its start as it
                        // untilts.
                        b.localPosition = Vector3.Lerp(new Vector3(side, 0f, 0.6f),
                            new Vector3(bx + (i == 0 ? -1.15f : 1.15f), 2.3f, 0.1f),
                            Smooth(Mathf.Min(1f, p * 3f)) * (p < 0.85f ? 1f : (1f - p) / 0.15f));
                        b.localRotation = Quaternion.Euler(0f, 0f, (i == 0 ? -1f : 1f) * 110f * outB);
                        // Liquid flows only while the bottle is up. The level fills from 0 to 0.72
                        // across the 0.3–0.85 window, so p = 0.575 gives 0.36.
                        bool pouring = p > 0.3f && p < 0.85f;
                        ((Component)_ldStream).gameObject.SetActive(pouring);
                        if (pouring)
                        {
                            _ldStream.localPosition = new Vector3(bx + (i == 0 ? -0.4f : 0.4f), 1.55f, 0.1f);
                            _ldStream.localScale = new Vector3(0.06f, 1.7f, 0.06f);
                            TintColor(_ldStream.GetComponent<MeshRenderer>(), i == 0 ? Hex("f1f3f5", 0.3f) : Hex("1c7ed6", 0.6f));
                            ((Component)_ldBk[i].liquid).gameObject.SetActive(true);
                            SetLevel(_ldBk[i], Mathf.Lerp(0f, 0.72f, (p - 0.3f) / 0.55f));
                        }
                        break;
                    }
                    case 1: case 3:
                    {
                        int i = k == 1 ? 0 : 1;
                        // The strip follows a quadratic Bézier curve: two lerps toward and away
                        // from a control point raised 2.6 above the midpoint, blended with the
                        // same e. At e = 0.5 the strip sits at the midpoint raised by 1.3.
                        Vector3 arc = (_ldStripHome[i] + _ldStripIn[i]) * 0.5f + new Vector3(0f, 2.6f, 0f);
                        float e = Smooth(p);
                        Vector3 a = Vector3.Lerp(_ldStripHome[i], arc, e), b2 = Vector3.Lerp(arc, _ldStripIn[i], e);
                        _ldStrip[i].localPosition = Vector3.Lerp(a, b2, e);
                        // The strip finishes straightening at p = 1/1.6 ≈ 0.63, before it reaches
                        // the solution.
                        _ldStrip[i].localRotation = Quaternion.Slerp(_ldStripRot[i], Quaternion.identity, Mathf.Min(1f, p * 1.6f));
                        // p stays at 1 only on the frame that ends the step, so this burst fires
                        // once.
                        if (p >= 1f) Burst(VP(_ledRoot, _ldStripIn[i] + new Vector3(0f, 1.4f, 0f)),
                            Hex("e7f5ff", 1f), 10, 1f, 0.05f, 0.40f);
                        break;
                    }
                    case 4:
                    {
                        float e = Smooth(p);
                        // The paper slides to the root's origin while turning from a 60° tilt to
                        // flat.
                        _ldPaper.localPosition = Vector3.Lerp(_ldPaperHome, Vector3.zero, e);
                        _ldPaper.localRotation = Quaternion.Slerp(Quaternion.Euler(-60f, 0f, 0f), Quaternion.identity, e);
                        break;
                    }
                    case 5:
                        ((Component)_ldWires).gameObject.SetActive(true);
                        break;
                }
                // The stream is hidden here as well, in case the pour window ended during this
                // frame.
                if (p >= 1f)
                {
                    ((Component)_ldStream).gameObject.SetActive(false);
                    _ldDone[k] = true;
                    _ldAnim = -1;
                    LedPaint();
                    string done;
                    switch (k)
                    {
                        case 0: done = "ZnSO₄ দ্রবণ ঢালা হলো। এবার দস্তার পাত ডোবান।"; break;
                        case 1: done = "দস্তার পাত ZnSO₄-এ: এটা হবে অ্যানোড (−)।"; break;
                        case 2: done = "CuSO₄ দ্রবণ ঢালা হলো (নীল রং Cu<sup>2+</sup> আয়নের)।"; break;
                        case 3: done = "কপারের পাত CuSO₄-এ: এটা হবে ক্যাথোড (+)।"; break;
                        case 4: done = "ভেজা কাগজ দুই দ্রবণ যুক্ত করল: আয়ন চলাচলের পথ তৈরি, লবণ সেতুর কাজ করবে।"; break;
                        default: done = LedOn
                            ? "<b>LED জ্বলে উঠল!</b> Zn → Zn<sup>2+</sup> + 2e<sup>−</sup> (অ্যানোড), Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu (ক্যাথোড)। প্রায় ১.১ ভোল্ট তৈরি হচ্ছে।"
                            : "তার জোড়া হলো, কিন্তু LED জ্বলছে না: LED-এর দিক বা কাগজ ভেজা কিনা দেখুন।";
                            break;
                    }
                    // Steps 0–4 get the neutral tone. Step 5 gets tone 1 if the LED lit and tone 2
                    // if it did not.
                    Note(_ldMsg, done, k == 5 ? (LedOn ? 1 : 2) : 0);
                    if (k == 5 && LedOn) Celebrate(new Vector3(0f, 1.6f, 0f));
                    LbUI();
                }
            }
            // The LED is tinted every frame from LedOn, so the reverse and dry toggles show at
            // once even when no step is animating. Emission is zero when the LED is off.
            bool on = LedOn;
            if (_ldDome) Tint(_ldDome, Hex("ff6b6b", on ? 0.85f : 0.55f), Hex("ff2b2b", 1f) * (on ? 2.4f * glowStrength : 0f));
            if (_ldGlow) TintColor(_ldGlow.GetComponent<MeshRenderer>(), new Color(1f, 0.3f, 0.3f, on ? 0.8f * glowStrength : 0f));
            // Electrons flow through the wire only while the LED is on.
            for (int i = 0; i < _ldDots.Count; i++)
            {
                // Each dot's distance along the wire grows by 1.2 units per second and wraps at
                // the wire length. Dots keep moving while hidden, so they stay spread out when
                // they reappear.
                _ldDotS[i] = Mathf.Repeat(_ldDotS[i] + dt * 1.2f, _ldWireLen);
                _ldDots[i].transform.localPosition = Along(_ldWire, _ldDotS[i], out _);
                _ldDots[i].gameObject.SetActive(on);
            }
            // The tip text refreshes at most every 0.2 s. The early return skips only the tip, not
            // the animation above.
            _ldAcc += dt; if (_ldAcc < 0.20f) return; _ldAcc = 0f;
            // Counts the finished steps out of six.
            int dn = 0; foreach (bool d in _ldDone) if (d) dn++;
            ShowTip("<b>পরীক্ষণ ১: LED কোষ</b> · " + PowerContent.Bn(dn) + "/৬ ধাপ · "
                + (on ? "LED জ্বলছে (≈১.১ V)" : "LED নিভে আছে"));
        }

        // ================================ Experiment 2: dissolving solids in water =====
        private float ThDTmax { get { return ThSalt.sgn * (_thMass / ThSalt.M * ThSalt.H) / ((50f + _thMass) * 4.18f) * 0.85f; } }
        /// <summary>
        /// ThDTmax is the full signed change: mass / M × H gives the heat, divided by the heat
        /// capacity of 50 g of water plus the solid at 4.18 J/(g·°C), then scaled by 0.85. With a
        /// heat of 2090 and 10 g, that is 2090 / (60 × 4.18) × 0.85 ≈ 7.1 °C. ThTemp moves from
        /// _thT0 toward that change in proportion to the dissolved fraction _thD.
        /// </summary>
        private float ThTemp { get { return _thT0 + ThDTmax * _thD; } }

        /// <summary>
        /// Returns to state 0 and keeps the chosen mass. It clears the graph, resets the
        /// thermometer and spoon, hides the specks and removes the clouding left by a lime run.
        /// </summary>
        private void ThNew()
        {
            _thState = 0; _thD = 0f; _thTime = 0f; _thStir = false; _thStirUsed = false;
            _thPts.Clear();
            if (_thGraph) _thGraph.positionCount = 0;
            SetLabel(_thGraphMax, "", Color.white);
            SetThermo(_thThermo, _thT0);
            if (_thSpoon) _thSpoon.localPosition = _thSpoonHome;
            foreach (Transform s in _thSpeckList) if (s) s.gameObject.SetActive(false);
            if (_thBk != null) TintColor(_thBk.liquid, Hex("e7f5ff", 0.22f));
            ThLook();
            LbUI();
        }

        /// <summary>
        /// Also called when the mass slider changes, so the pile label follows the mass. Mode 2
        /// gets the lime text and the other modes get the NH4Cl text.
        /// </summary>
        private void ThLook()
        {
            var sa = ThSalt;
            if (_thPileR) Tint(_thPileR, sa.c, Color.black);
            SetLabel(_thPileTag, sa.f + " · " + PowerContent.Bn(Mathf.RoundToInt(_thMass)) + " g", Hex("dee2e6", 1f));
            SetText(_thIntro, _lbMode == 2
                ? "<b>মূলনীতি:</b> চুন পানির সাথে বিক্রিয়া করে ক্যালসিয়াম হাইড্রোক্সাইড আর তাপ দেয়।\n<b>কার্যপ্রণালী:</b> বিকারের অর্ধেক পানি নিন, তাপমাত্রা মাপুন, চুন যোগ করে নাড়ুন, আবার তাপমাত্রা মাপুন।\n<color=#FFD43B>CaO + H<sub>2</sub>O → Ca(OH)<sub>2</sub> + তাপ</color>"
                : "<b>মূলনীতি:</b> অ্যামোনিয়াম ক্লোরাইডের কেলাস ভাঙতে আর আয়নিত হতে শক্তি লাগে; সেই শক্তি আসে পানি থেকে।\n<b>কার্যপ্রণালী:</b> ৫০ g পাতিত পানি নিন, তাপমাত্রা মাপুন, ১০ g NH<sub>4</sub>Cl যোগ করে নাড়ুন, আবার তাপমাত্রা মাপুন।\n<color=#FFD43B>NH<sub>4</sub>Cl(s) → NH<sub>4</sub><sup>+</sup>(aq) + Cl<sup>−</sup>(aq)</color>");
        }

        private void ThAdd()
        {
            // Only a fresh run (state 0) accepts the solid. Later states just show a note.
            if (_thState != 0) { Note(_thMsg, "এই পরীক্ষায় পদার্থ দেওয়া হয়ে গেছে। আবার করতে \"নতুন পরীক্ষা\" চাপুন।", 0); return; }
            // State 1 starts the spoon animation in UpdateTh.
            _thState = 1; _thAnimT = 0f; LbUI();
        }

        private void UpdateTh(float dt)
        {
            QTick(ThQ, dt);
            // Falls back to x = 0 when there is no beaker.
            float bx = _thBk != null ? _thBk.g.localPosition.x : 0f;
            // The spoon moves over the beaker, tips its load, and the salt starts dissolving.
            if (_thState == 1)
            {
                _thAnimT += dt;
                // The animation lasts 1.6 s. For the first 60% the spoon travels above the beaker.
                // For the last 40% it tips up to 120° and back along a half sine, peaking at p =
                // 0.8.
                float p = Mathf.Min(1f, _thAnimT / 1.6f);
                Vector3 pileTop = new Vector3(bx + 0.3f, 3.0f, 0f);
                if (p < 0.6f) _thSpoon.localPosition = Vector3.Lerp(_thSpoonHome, pileTop, Smooth(p / 0.6f));
                else
                {
                    _thSpoon.localPosition = pileTop;
                    _thSpoon.localRotation = Quaternion.Euler(0f, 0f, 120f * Mathf.Sin(Mathf.Clamp01((p - 0.6f) / 0.4f) * Mathf.PI));
                }
                // This holds only on the frame where p crosses 0.7, since p − dt/1.6 is the
                // previous frame's p. For example, with a step of 0.0125, p = 0.705 fires because
                // 0.6925 ≤ 0.7, and the next frame does not.
                if (p > 0.7f && p - dt / 1.6f <= 0.7f)          // specks leave the spoon once
                {
                    foreach (Transform s in _thSpeckList)
                    {
                        s.gameObject.SetActive(true);
                        s.localPosition = pileTop + new Vector3(Rnd(-0.15f, 0.15f), Rnd(-0.1f, 0.2f), Rnd(-0.15f, 0.15f));
                    }
                }
                if (p >= 1f)
                {
                    // Entering state 2 restarts the run clock and seeds the graph with (0, _thT0).
                    _thState = 2; _thTime = 0f; _thSpoon.localRotation = Quaternion.identity; _thSpoon.localPosition = _thSpoonHome;
                    _thPts.Clear(); _thPts.Add(new Vector2(0f, _thT0));
                    Burst(VP(_thRoot, new Vector3(bx, 1.4976f, 0f)), Hex("ffffff", 1f), 14, 1f, 0.05f, 0.5f);
                }
            }
            // The salt specks fall and drift until they dissolve.
            float beakerBottom = 1.4528f;
            // Specks fall fast (3 units/s) down to beakerBottom, then sink slowly (0.4 units/s)
            // until y = 0.2. They sway more while stirring. They shrink as _thD grows and are
            // hidden once _thD passes 0.95.
            foreach (Transform s in _thSpeckList)
            {
                if (s == null || !s.gameObject.activeSelf) continue;
                Vector3 lp = s.localPosition;
                if (lp.y > beakerBottom) lp.y -= dt * 3f;
                else if (lp.y > 0.2f) lp.y -= dt * 0.4f;
                lp.x += Mathf.Sin(_clock * 3f + lp.z * 9f) * dt * (_thStir ? 0.6f : 0.05f);
                s.localPosition = lp;
                float vis = Mathf.Clamp01(1f - _thD);
                s.localScale = Vector3.one * 0.06f * vis;
                if (vis < 0.05f) s.gameObject.SetActive(false);
            }
            // While stirring, the glass rod circles in the beaker; otherwise it eases back to rest.
            if (_thStir)
            {
                // The rod circles at 6 rad/s on an ellipse 0.45 by 0.35 wide. Stirring switches
                // itself off after 6 s.
                _thStirT += dt;
                _thRod.localPosition = new Vector3(bx + Mathf.Cos(_thStirT * 6f) * 0.45f, 0.25f, Mathf.Sin(_thStirT * 6f) * 0.35f);
                _thRod.localRotation = Quaternion.Euler(0f, 0f, 6f);
                if (_thStirT > 6f) _thStir = false;
            }
            else
            {
                // Eases toward the resting pose at a rate of 4 per second, which gives an
                // exponential approach that depends on frame time.
                _thRod.localPosition = Vector3.Lerp(_thRod.localPosition, new Vector3(bx - 0.35f, 0.25f, 0.1f), dt * 4f);
                _thRod.localRotation = Quaternion.Slerp(_thRod.localRotation, Quaternion.Euler(0f, 0f, 12f), dt * 4f);
            }
            if (_thState == 2)
            {
                _thTime += dt;
                // Stirring dissolves it faster. While lime dissolves, the liquid clouds.
                float rate = _thStir ? 0.7f : 0.2f;
                // Each frame closes rate × dt of the gap left to fully dissolved. Unstirred
                // (0.2/s), reaching 0.9 takes about ln 10 / 0.2 ≈ 11.5 s. Stirred (0.7/s), it
                // takes about 3.3 s.
                _thD += (1f - _thD) * rate * dt;
                // In lime mode the liquid's opacity rises from 0.22 to 0.62 as it dissolves.
                if (_lbMode == 2 && _thBk != null) TintColor(_thBk.liquid, Hex("f1f3f5", 0.22f + 0.4f * _thD));
                SetThermo(_thThermo, ThTemp);
                // Temperature-time graph: one point every quarter second.
                _thSampleT += dt;
                // Adds a graph point every 0.25 s of dissolving.
                if (_thSampleT >= 0.25f)
                {
                    _thSampleT = 0f; _thPts.Add(new Vector2(_thTime, ThTemp)); ThGraph();
                }
                // The run ends at 90% dissolved, so the recorded final change is about 0.9 ×
                // ThDTmax.
                if (_thD > 0.9f) { _thState = 3; ThFinish(); }
                // The chance per frame is dt × 6 × (1 − _thD): about six puffs per second at
                // first, thinning as the solid dissolves.
                if (_lbMode == 2 && UnityEngine.Random.value < dt * 6f * (1f - _thD))
                    PuffAt(VP(_thRoot, new Vector3(bx + Rnd(-0.5f, 0.5f), 2.1f, 0f)), new Vector3(0f, 0.35f, 0f),
                        Hex("f8f9fa", 0.35f), 0.18f, 1.4f, 0.99f, 1.6f);
            }
            // Same 0.2 s limit on tip refreshes as the LED experiment.
            _thAcc += dt; if (_thAcc < 0.20f) return; _thAcc = 0f;
            ShowTip("<b>পরীক্ষণ " + (_lbMode == 2 ? "৩" : "২") + ": পানিতে " + ThSalt.f + "</b> · "
                + PowerContent.B1(ThTemp) + "°C" + (_thState == 2 ? " · দ্রবীভূত " + BnPct(_thD) : ""));
        }

        private void ThGraph()
        {
            if (!_thGraph) return;
            // The time axis spans at least 12 s and widens to the whole run, so every point fits
            // within 2.9 units. In a 20 s run, a point at 10 s sits at x = 1.45.
            float span = Mathf.Max(12f, _thTime);
            _thGraph.positionCount = _thPts.Count;
            for (int i = 0; i < _thPts.Count; i++)
                _thGraph.SetPosition(i, _thGraphO + new Vector3(_thPts[i].x / span * 2.9f, ThY(_thPts[i].y), 0f));
            _thGraph.startColor = _thGraph.endColor = ThSalt.sgn < 0 ? Hex("74c0fc", 1f) : Hex("ff8787", 1f);
        }

        private void ThFinish()
        {
            // dT is signed: negative means the water cooled.
            float tEnd = ThTemp, dT = tEnd - _thT0;
            // Records whether this run was stirred at any point.
            if (_thStirUsed) _thRunStir = true; else _thRunNoStir = true;
            // A mode 1 run with 6 g or less sets _thRanHalf.
            if (_thMass <= 6f && _lbMode == 1) _thRanHalf = true;
            SetLabel(_thGraphMax, (dT < 0 ? "সর্বনিম্ন " : "সর্বোচ্চ ") + PowerContent.B1(tEnd) + "°C",
                dT < 0 ? Hex("a5d8ff", 1f) : Hex("ffc9c9", 1f));
            if (_thRows.Count > 0)
            {
                // Results rows are filled in turn and wrap around. With three rows, the fourth run
                // overwrites row 0.
                var row = _thRows[_thRow % _thRows.Count]; _thRow++;
                SetText(row[0], ThSalt.f);
                SetText(row[1], PowerContent.Bn(Mathf.RoundToInt(_thMass)) + " g");
                SetText(row[2], PowerContent.B1(_thT0) + "°C");
                SetText(row[3], PowerContent.B1(tEnd) + "°C");
                SetText(row[4], (dT < 0 ? "−" : "+") + PowerContent.B1(Mathf.Abs(dT)));
            }
            // Tone 0 is used while this mode's quiz exists, is not over and has a pick of 0 or
            // more. Otherwise tone 1 is used.
            var q = ThQ; int who = (q != null && !q.Over && q.pick >= 0) ? 0 : 1;
            // The explanation follows only the sign of dT. A drop gets the heat-absorbing text,
            // and a rise or zero gets the heat-releasing text.
            Note(_thMsg, dT < 0
                ? ("<b>তাপমাত্রা " + PowerContent.B1(-dT) + "°C কমল</b> (" + PowerContent.B1(_thT0) + " → " + PowerContent.B1(tEnd) + "°C)। "
                   + "NH<sub>4</sub>Cl দ্রবীভূত হতে পানি থেকে তাপ নিয়েছে: এটা <b>তাপহারী</b> প্রক্রিয়া, বিকার হাতে ঠান্ডা লাগে।")
                : ("<b>তাপমাত্রা " + PowerContent.B1(dT) + "°C বাড়ল</b> (" + PowerContent.B1(_thT0) + " → " + PowerContent.B1(tEnd) + "°C)। "
                   + "চুন পানির সাথে বিক্রিয়া করে Ca(OH)<sub>2</sub> হলো আর তাপ ছাড়ল: এটা <b>তাপোৎপাদী</b> বিক্রিয়া।"), who);
            LbUI();
        }

        // ---------------- Real-life measurement. -------------------------------------
        private void ThReal()
        {
            // Refreshes the three real-measurement readouts. Each one is skipped if its stepper
            // was not built.
            if (_thSm != null) SetText(_thSm.value, PowerContent.Bn(_thRm) + " g");
            if (_thS0 != null) SetText(_thS0.value, PowerContent.B1(_thR0) + "°C");
            if (_thS1 != null) SetText(_thS1.value, PowerContent.B1(_thR1) + "°C");
        }

        private void ThCompare()
        {
            PowerLab.Salt sa = ThSalt;
            // Uses the same formula as ThDTmax, but with the user's mass and no dissolved
            // fraction, so it is the full simulated change. A finished simulated run records only
            // about 90% of it.
            float dTmax = sa.sgn * (_thRm / sa.M * sa.H) / ((50f + _thRm) * 4.18f) * 0.85f;
            float dT = _thR1 - _thR0, miss = Mathf.Abs(dT - dTmax);
            // The signs must match and the measured change must exceed 0.05 °C, so equal start and
            // end readings fail.
            bool okSign = Mathf.Sign(dT) == Mathf.Sign(dTmax) && Mathf.Abs(dT) > 0.05f;
            // A wrong sign gets tone 2. Within 2 °C it gets praise. For example, a predicted −3.0
            // and a measured −1.5 miss by 1.5, which counts as close.
            Note(_thRealMsg, "আপনার মাপ: ΔT = " + (dT < 0 ? "−" : "+") + PowerContent.B1(Mathf.Abs(dT)) + "°C। "
                + "সিমুলেশনে " + PowerContent.Bn(_thRm) + " g " + sa.f + "-এ ΔT ≈ " + (dTmax < 0 ? "−" : "+") + PowerContent.B1(Mathf.Abs(dTmax)) + "°C। "
                + (!okSign ? "দিক মেলেনি: থার্মোমিটার ঠিকমতো পড়েছেন তো?"
                   : miss < 2f ? "খুব কাছাকাছি, চমৎকার!"
                   : "দিক ঠিক আছে; পার্থক্য হতে পারে তাপ বাইরে হারানো বা পদার্থের বিশুদ্ধতার জন্য।"), okSign ? 1 : 2);
        }

        // ---------------- Experiment switching, buttons, guidance, UI. ---------------
        private void SetLbMode(int m)
        {
            // Mode 0 is the LED cell. Modes 1 and 2 share the thermal root and panels.
            _lbMode = m;
            MarkModes(_lbModes, m);
            if (_ledRoot) _ledRoot.gameObject.SetActive(m == 0);
            if (_thRoot) _thRoot.gameObject.SetActive(m != 0);
            foreach (RectTransform p in new[] { _ledCtrl, _ledInfo }) if (p) p.gameObject.SetActive(m == 0);
            foreach (RectTransform p in new[] { _thCtrl, _thInfo }) if (p) p.gameObject.SetActive(m != 0);
            if (m != 0)
            {
                // Entering a thermal mode resets the mass to 10 g without firing the slider
                // callback.
                _thMass = 10f;                                          // the 10 g measurement always exists
                if (_thSlider) _thSlider.SetValueWithoutNotify(_thMass);
                SetText(_thSlVal, PowerContent.Bn(10) + " g");
                // Each thermal mode shows only its own question card.
                if (_nhQ != null && _nhQ.ask != null) ((Component)_nhQ.ask.card).gameObject.SetActive(m == 1);
                if (_caQ != null && _caQ.ask != null) ((Component)_caQ.ask.card).gameObject.SetActive(m == 2);
                QShow(ThQ); Note(_thMsg, "", 0); Note(_thRealMsg, "", 0);
                // ThNew discards any run in progress, so switching modes always starts fresh.
                ThNew();
            }
            SetExtents(4.6f, 3.1f);
            SetTitle(m == 0 ? "পরীক্ষণ ১: লেবুর মতো নিজের কোষে LED"
                : m == 1 ? "পরীক্ষণ ২: পানিতে NH₄Cl" : "পরীক্ষণ ৩: পানিতে চুন", Color.white);
            HideResult();
            LbUI();
        }

        private void ResetLb()
        {
            // Clears the LED cell, the run flags and the results table, and restarts all three
            // quizzes. SetLbMode(0) comes last so the panels and UI reflect the cleared state.
            LedReset();
            _thRunStir = _thRunNoStir = _thRanHalf = false; _thRow = 0;
            foreach (var r in _thRows) foreach (TextMeshProUGUI c in r) SetText(c, "–");
            QRestart(_ldQ); QRestart(_nhQ); QRestart(_caQ);
            Note(_ldMsg, "ধাপগুলো ক্রম অনুযায়ী করুন: নিচের \"পরের ধাপ\" বা বাঁয়ের তালিকা থেকে।", 0);
            ThReal();
            SetLbMode(0);
        }

        private void LbUI()
        {
            if (_lbMode == 0)
            {
                int next = LedNextStep();
                // The label drops the first three characters of the step name.
                SetPillText(_ldNext, next >= 0 ? "পরের ধাপ: " + LedSteps[next].Substring(3) : "সব ধাপ শেষ");
                // Disabled when every step is done or while a step is still animating.
                SetPillDisabled(_ldNext, next < 0 || !(_ldAnim < 0));
                SetPillText(_ldRevBtn, _ldRev ? "LED সোজা করুন" : "LED উল্টে দিন");
                SetPillOn(_ldRevBtn, _ldRev);
                SetPillText(_ldDryBtn, _ldDry ? "কাগজ ভিজিয়ে দিন" : "কাগজ শুকনো করুন");
                SetPillOn(_ldDryBtn, _ldDry);
                ShowActions(_ldNext, _ldRevBtn, _ldDryBtn, _ldReset);
                // Guidance goes in this order: the steps until the cell is ready, then the quiz,
                // then a pointer to experiment 2.
                if (!LedReady) { Guide(LedSteps, Mathf.Max(0, next)); Point(_ldNext); }
                else if (_ldQ != null && !_ldQ.Over) QGuide(_ldQ);
                else { Guide(new[] { "পরীক্ষণ ২-এ যান" }, 1); PointAll(null, null); }
            }
            else
            {
                // Adding is allowed only in state 0.
                SetPillDisabled(_thAdd, _thState != 0);
                SetPillText(_thStirBtn, _thStir ? "নাড়া থামান" : "কাচদণ্ড দিয়ে নাড়ুন");
                SetPillOn(_thStirBtn, _thStir);
                ShowActions(_thAdd, _thStirBtn, _thNew);
                var q = ThQ;
                // The quiz takes priority. After it, the guide points at Add before a run and at
                // New afterwards.
                if (q != null && !q.Over) QGuide(q);
                else { Guide(new[] { "ভর বদলে আবার করুন", "নিজের মাপ বসিয়ে মিলিয়ে দেখুন" }, 1); Point(_thState == 0 ? _thAdd : _thNew); }
            }
            UpdateBadge();
        }

        private string LbBadge()
        {
            // The badge shows the LED state in mode 0 and the current simulated temperature
            // otherwise.
            return _lbMode == 0 ? "পরীক্ষণ ১ · LED " + (LedOn ? "জ্বলছে" : "নিভে")
                : "পরীক্ষণ " + (_lbMode == 1 ? "২" : "৩") + " · " + PowerContent.B1(ThTemp) + "°C";
        }

        private void UpdateLb(float dt)
        {
            // Nothing updates until the lab root exists.
            if (!_lbRoot) return;
            if (_lbMode == 0) { UpdateLed(dt); return; }
            UpdateTh(dt);
        }

        // ---------------- Controls for all three experiments. ------------------------
        private void BuildLbControls(Transform content)
        {
            // Builds the panel for all three modes. SetLbMode later shows or hides the LED and
            // thermal sub-panels.
            RectTransform panel = VBox(content, 10f, "Lab Panel");
            _lbModes = Modes(panel, new[] { "LED কোষ", "পানিতে NH₄Cl", "পানিতে চুন" }, SetLbMode);

            _ledCtrl = VBox(panel, 10f, "LED Controls");
            _ldStepPills = Choices(_ledCtrl, "ধাপ (ক্রম মেনে চাপুন)", LedSteps, 15f, LedDo, out _ledStepBox);
            _ldAsk = MakeAsk(_ledCtrl, "LED Ask", 3, k => QPick(_ldQ, k));
            NoteCard(_ledCtrl, out _ldMsg);
            InfoText(_ledCtrl, "সতর্কতা: দুই দ্রবণের উচ্চতা সমান রাখুন, লবণ সেতু বা ভেজা কাগজ দিয়ে দুই দ্রবণ ভালোভাবে যুক্ত করুন।", 14f, CMuted, "Care");

            _thCtrl = VBox(panel, 10f, "Thermal Controls");
            // The slider ranges from 2 to 10 g. While a run is active the change is refused and
            // the slider is reset without notify, so the callback does not run again. Otherwise
            // the value is rounded to whole grams.
            _thSlVal = SliderRow(_thCtrl, "পদার্থের ভর", out _thSlider, 2f, 10f, Hex("ced4da", 1f),
                v => { if (_thState != 0) { if (_thSlider) _thSlider.SetValueWithoutNotify(_thMass); Note(_thMsg, "পরীক্ষা চলার মধ্যে ভর বদলানো যায় না। \"নতুন পরীক্ষা\" চাপুন।", 0); return; }
                    _thMass = Mathf.Round(v); SetText(_thSlVal, PowerContent.Bn(Mathf.RoundToInt(_thMass)) + " g"); ThLook(); });
            if (_thSlider) _thSlider.wholeNumbers = true;
            // Both question cards are built here, and SetLbMode shows the one for the current
            // mode.
            Ask qN = MakeAsk(_thCtrl, "NH4Cl Ask", 3, k => QPick(_nhQ, k));
            Ask qC = MakeAsk(_thCtrl, "CaO Ask", 3, k => QPick(_caQ, k));
            NoteCard(_thCtrl, out _thMsg);
            _thAsk = qN;
            RectTransform real = Block(_thCtrl, "Real Measure", "আসল ল্যাবে মাপলে এখানে বসান");
            // The steppers are clamped: mass 1–20 g in 1 g steps, start temperature 0–50 °C and
            // end temperature 0–80 °C in 0.5 °C steps. Each press refreshes the readouts.
            _thSm = MakeStepper(real, "ভর", () => { _thRm = Mathf.Max(1, _thRm - 1); ThReal(); }, () => { _thRm = Mathf.Min(20, _thRm + 1); ThReal(); });
            _thS0 = MakeStepper(real, "শুরুর তাপমাত্রা", () => { _thR0 = Mathf.Max(0f, _thR0 - 0.5f); ThReal(); }, () => { _thR0 = Mathf.Min(50f, _thR0 + 0.5f); ThReal(); });
            _thS1 = MakeStepper(real, "শেষের তাপমাত্রা", () => { _thR1 = Mathf.Max(0f, _thR1 - 0.5f); ThReal(); }, () => { _thR1 = Mathf.Min(80f, _thR1 + 0.5f); ThReal(); });
            // PillFlow builds a single pill here, and the first element is that Compare button.
            var cmp = PillFlow(real, "Compare", 1, 1, 16f, _ => ThCompare())[0]; SetPillText(cmp, "সিমুলেশনের সাথে মিলিয়ে দেখুন");
            NoteCard(real, out _thRealMsg);
            Pause(panel);

            // Runs the next unfinished step, or does nothing once all steps are done.
            _ldNext = ActionButton("পরের ধাপ", () => { int n = LedNextStep(); if (n >= 0) LedDo(n); });
            _ldRevBtn = ActionButton("LED উল্টে দিন", () => { _ldRev = !_ldRev; LedPaint(); LbUI(); });
            _ldDryBtn = ActionButton("কাগজ শুকনো করুন", () => { _ldDry = !_ldDry; LedPaint(); LbUI(); });
            _ldReset = ActionButton("রিসেট", () => { LedReset(); Note(_ldMsg, "সব খালি করা হলো। আবার প্রথম ধাপ থেকে শুরু করুন।", 0); });
            _thAdd = ActionButton("চামচে পদার্থ দিন", ThAdd);
            // Each toggle restarts the 6 s stir timer. Turning stirring on in states 0–2 marks the
            // run as stirred, and turning it on after the run ends does not.
            _thStirBtn = ActionButton("কাচদণ্ড দিয়ে নাড়ুন", () => { _thStir = !_thStir; _thStirT = 0f; if (_thStir && _thState == 2) _thStirUsed = true; if (_thStir && _thState < 2) _thStirUsed = true; LbUI(); });
            // Starts a fresh run at the current mass.
            _thNew = ActionButton("নতুন পরীক্ষা", () => { ThNew(); Note(_thMsg, "নতুন বিকার, ৫০ g পানি, ২৫°C।", 0); });

            // Slot 4 of _ctrlRoots holds this panel.
            _ctrlRoots[4] = panel.gameObject;
            _lbNhAsk = qN; _lbCaAsk = qC;
        }
    }
}
