/*
 * Runs the nuclear lab's three modes (fission, chain reaction and fusion) each frame and builds
 * their controls. UpdateNk passes each frame to the active mode's update, and SetNkMode decides
 * which scene and panels are shown. The chain update moves pooled neutrons and queues each
 * fission's position, then emits the new neutrons after the loop. Once a second it also derives k,
 * power and the stability streak from the fission tallies. Fusion is a small state machine: 0
 * idle, 1 approaching, 2 rebounding, 3 fused. FuGo starts it, and FuGo or FuReset return it to 0;
 * the sliders built in BuildNkControls write the fields these updates read.
 */
#region Using directives
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
#endregion

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        /*══════════════════  CHAIN REACTION = nuclear power  ══════════════════*/
        private void UpdateCh(float dt)
        {
            // Advances the chain quiz state before the simulation so its guidance matches this
            // frame.
            QTick(_chQ, dt);
            // The moderator on gives slow neutrons with a high split chance (speed 1.5, prob 0.9);
            // off gives fast ones that rarely split (4.2, 0.08).
            float prob = _chMod ? 0.9f : 0.08f;
            float speed = _chMod ? 1.5f : 4.2f;
            // Read once so the rod positions and the absorption tests below use the same height
            // this frame.
            float tip = RodTip;
            // Eases five rods toward their column x and the tip height at rate dt*6, so they glide
            // instead of snapping; this needs _chRodX to hold at least five entries.
            for (int i = 0; i < 5; i++)
                if (_chRods[i]) _chRods[i].localPosition = Vector3.Lerp(_chRods[i].localPosition, new Vector3(_chRodX[i], tip, 0f), dt * 6f);

            // Counts the neutrons that survive this frame; this one value feeds stability, glow,
            // graph and labels.
            int cnt = 0;
            // The core box is 3.4 wide and 2.7 tall, centred on ChCore.
            float xMin = ChCore.x - 1.7f, xMax = ChCore.x + 1.7f, yMin = ChCore.y - 1.35f, yMax = ChCore.y + 1.35f;
            foreach (NkN p in _chN)
            {
                if (!p.on) continue;
                p.life += dt;
                // Any speed outside 0.6–1.3 times the mode speed is reset to exactly that speed,
                // so toggling the moderator retunes live neutrons; for example, 4.2 becomes 1.5
                // when the moderator is on.
                if (p.v.magnitude > speed * 1.3f || p.v.magnitude < speed * 0.6f) p.v = p.v.normalized * speed;
                // out2 marks the neutron for removal; any neutron alive more than 5 s is dropped.
                Vector3 np = p.t.localPosition + p.v * dt; bool out2 = p.life > 5f;
                // Each axis is tested on its own: a wall hit bounces (reflect and clamp) with 55%
                // chance, otherwise the neutron escapes.
                if (np.x < xMin || np.x > xMax) { if (UnityEngine.Random.value < 0.55f) { p.v.x = -p.v.x; np.x = Mathf.Clamp(np.x, xMin, xMax); } else out2 = true; }
                if (np.y < yMin || np.y > yMax) { if (UnityEngine.Random.value < 0.55f) { p.v.y = -p.v.y; np.y = Mathf.Clamp(np.y, yMin, yMax); } else out2 = true; }
                // Above the rod tip a neutron has a chance of dt*5 per frame of being absorbed
                // (about 8% at 60 fps), and it is always absorbed within 0.075 of a rod's x.
                if (!out2 && np.y > tip && UnityEngine.Random.value < dt * 5f) out2 = true;
                if (!out2 && np.y > tip) for (int i = 0; i < 5; i++) if (Mathf.Abs(np.x - _chRodX[i]) < 0.075f) { out2 = true; break; }
                // Only surviving neutrons can split fuel, and the break means each neutron causes
                // at most one fission.
                if (!out2)
                    foreach (NkFuel f in _chFuel)
                    {
                        if (f.cool > 0f) continue;
                        // A squared distance of 0.022 means a hit radius of about 0.148.
                        if ((f.p - np).sqrMagnitude > 0.022f) continue;
                        // The split chance is prob*dt*60*0.12, plus 0.10 when moderated; at 60 fps
                        // that is 0.208 moderated and 0.0096 unmoderated.
                        if (UnityEngine.Random.value > prob * dt * 60f * 0.12f + (prob > 0.5f ? 0.10f : 0f)) continue;
                        // A fission absorbs the neutron, blocks this fuel for 1.4 s, starts its
                        // flash and adds to this second's fission tally.
                        out2 = true; f.cool = 1.4f; f.flash = 1f; _chFisNow++;
                        ChEmitLater(f.p); break;
                    }
                // Removed neutrons are only deactivated and flagged off, so the pool entry stays
                // in _chN.
                if (out2) { p.on = false; p.t.gameObject.SetActive(false); }
                else { p.t.localPosition = np; cnt++; }
            }
            /* fissions are only noted while moving the neutrons; their new neutrons are all emitted here */
            foreach (Vector3 at in _chPend) ChEmit(at, 3);
            // Cleared so each recorded fission emits its three neutrons only once.
            _chPend.Clear();
            _chCount = cnt;
            // Latches true once more than ten neutrons are alive; only ResetNk or a chain quiz
            // pick clears it.
            if (cnt > 10) _chHad = true;

            // The flash fades at 2.5 per second, from 1 to 0 in 0.4 s; cooling fuel tints from
            // grey toward yellow by flash, and ready fuel shows green.
            foreach (NkFuel f in _chFuel)
            {
                if (!f.r) continue;
                if (f.cool > 0f) f.cool -= dt;
                if (f.flash > 0f) f.flash = Mathf.Max(0f, f.flash - dt * 2.5f);
                Tint(f.r, f.cool > 0f ? Color.Lerp(Hex("495057", 1f), Hex("ffe066", 1), f.flash) : Hex("51cf66", 1f),
                    f.flash > 0f ? Hex("ffd43b", 1f) * (2.5f * f.flash) : Hex("2b8a3e", 1f) * 0.4f);
            }

            _chSec += dt;
            if (_chSec >= 1f)
            {
                _chSec = 0f;
                // k is this second's fissions over last second's; for example, 12 then 15 gives
                // 1.25. With no earlier fissions, k is 2 if any happened now, else 0.
                _chK = _chFisPrev > 0 ? (float)_chFisNow / _chFisPrev : (_chFisNow > 0 ? 2f : 0f);
                // Power moves 60% of the way to fissions/40 (capped at 1) each second; for
                // example, 20 fissions from power 0 gives a target of 0.5 and a new power of 0.3.
                _chPow = Mathf.Lerp(_chPow, Mathf.Clamp01(_chFisNow / 40f), 0.6f);
                _chFisPrev = _chFisNow; _chFisNow = 0;
                /* stability = a healthy steady population in the 15-60 band, not just k≈1 */
                bool stableOk = cnt >= 15 && cnt <= 60 && Mathf.Abs(_chK - 1f) < 0.35f;
                // Adds one per qualifying second and resets to zero on any failing one, so a win
                // needs ten consecutive good seconds; cnt here is only this frame's count.
                _chStable = stableOk ? _chStable + 1f : 0f;
                // _chWon stops the win note and celebration from repeating.
                if (_chStable >= 10f && !_chWon)
                {
                    _chWon = true;
                    Note(_chMsg, "<b>চ্যালেঞ্জ জয়!</b> ১০ সেকেন্ড ধরে চুল্লি স্থির: প্রতিটি ফিশন গড়ে ঠিক ১টি নতুন ফিশন ঘটাচ্ছে (k ≈ ১)। আসল বিদ্যুৎ কেন্দ্র এভাবেই নিয়ন্ত্রণ দণ্ড দিয়ে চুল্লি স্থির রাখে।", 1);
                    Celebrate(new Vector3(0f, 1.5f, 0f));
                }
            }

            // Full power turns the turbine 720° per second; at power 0.5 it makes one turn a
            // second.
            _chTurbA += dt * 720f * _chPow;
            if (_chTurb) _chTurb.localRotation = Quaternion.Euler(0f, 0f, -_chTurbA);
            // Steam puffs only above 5% power, with chance _chPow*dt*12 per frame.
            if (_chPow > 0.05f && UnityEngine.Random.value < _chPow * dt * 12f)
                PuffAt(VP(_chRoot, _chSteamAt.localPosition), new Vector3(Rnd(-0.1f, 0.1f), 0.6f, 0f), Hex("f1f3f5", 0.55f), 0.25f, 1.6f, 0.99f, 1.6f);

            Tint(_chBulb, Hex("fff3bf", 0.35f + 0.4f * _chPow), Hex("ffd43b", 1f) * (1.6f * _chPow * glowStrength));
            if (_chBulbGlow) TintColor(_chBulbGlow.GetComponent<MeshRenderer>(), new Color(1f, 0.83f, 0.23f, 0.85f * _chPow * glowStrength));
            // The core glow alpha rises with the neutron count and saturates at 120.
            if (_chGlow) TintColor(_chGlow.GetComponent<MeshRenderer>(), new Color(0.3f, 0.67f, 0.97f, Mathf.Clamp01(cnt / 120f) * 0.8f * glowStrength));
            if (_chWater) _chWater.gameObject.SetActive(_chMod);

            _chHistT += dt;
            // Every 0.15 s the history shifts left and appends the count; the graph spans 3.30
            // units in x, and y is count/170 capped at 1, which needs at least two history slots.
            if (_chHistT >= 0.15f)
            {
                _chHistT = 0f;
                for (int i = 0; i < _chHist.Length - 1; i++) _chHist[i] = _chHist[i + 1];
                _chHist[_chHist.Length - 1] = cnt;
                if (_chGraph) for (int i = 0; i < _chHist.Length; i++)
                        _chGraph.SetPosition(i, _chGraphO + new Vector3(i * 3.30f / (_chHist.Length - 1),
                            Mathf.Min(1f, _chHist[i] / 170f) * 1f, 0f));
            }

            // Text and meters refresh at most five times a second; the early return skips
            // everything after it, so this block must stay last.
            _chAcc += dt; if (_chAcc < 0.2f) return; _chAcc = 0f;
            // The colour bands match the stability rule: above 60 red, 15–60 green, below 15 blue.
            SetLabel(_chCountTag, "নিউট্রন: " + PowerContent.Bn(cnt) + " · k ≈ " + PowerContent.B1(_chK), cnt > 60 ? Hex("ff8787", 1f) : cnt >= 15 ? Hex("8ce99a", 1f) : Hex("a5d8ff", 1f));
            SetMeter(_chMN, cnt / 170f, PowerContent.Bn(cnt));
            // The k meter is full at k = 2.
            SetMeter(_chMK, Mathf.Clamp01(_chK / 2f), PowerContent.B1(_chK));
            SetMeter(_chMP, _chPow, BnPct(_chPow));
            SetMeter(_chMS, Mathf.Clamp01(_chStable / 10f), PowerContent.Bn(Mathf.RoundToInt(_chStable)) + "/১০ সেকেন্ড");
            ShowTip("<b>চেইন বিক্রিয়া</b> · নিয়ন্ত্রণ দণ্ড " + BnPct(_chRod) + " · মডারেটর " + (_chMod ? "আছে" : "নেই") + " · নিউট্রন " + PowerContent.Bn(cnt));
        }

        /// <summary>
        /// Only records the position; UpdateCh emits three neutrons per recorded position after its
        /// neutron loop, then clears the list.
        /// </summary>
        private void ChEmitLater(Vector3 p)
        {
            _chPend.Add(p);
        }

        /*══════════════════  FUSION = join  ══════════════════*/
        private void FuReset()
        {
            // Puts the nuclei back at x ±2.3 at c0's height and depth, hides the products and
            // clears the label; NkUI then refreshes the button text.
            _fuState = 0; _fuT0 = 0f;
            if (_fuD) { _fuD.gameObject.SetActive(true); _fuD.localPosition = new Vector3(-2.3f, 2.3f, -0.30f); }
            if (_fuT) { _fuT.gameObject.SetActive(true); _fuT.localPosition = new Vector3(2.3f, 2.3f, -0.30f); }
            if (_fuHe) _fuHe.gameObject.SetActive(false);
            if (_fuN) _fuN.gameObject.SetActive(false);
            SetLabel(_fuMsg3D, "", Color.white);
            NkUI();
        }

        /// <summary>
        /// Maps temperature 0–1 to 1–15; 0.30 gives 5.2, shown as 5. The hot threshold of 10 is
        /// reached at 9/14 ≈ 0.643, the constant used in UpdateFu.
        /// </summary>
        private float FuCrore => 1f + 14f * _fuTemp;

        private void FuGo()
        {
            // Works as a toggle: pressing during or after any collision resets instead of starting
            // a new one.
            if (_fuState != 0) { FuReset(); return; }
            _fuState = 1; _fuT0 = 0f;
            NkUI();
        }

        /*══════════════════  MODES / UI  ══════════════════*/
        private void SetNkMode(int m)
        {
            _nkMode = m;
            // Entering chain mode sets _chSeen; ResetNk clears it.
            if (m == 1) _chSeen = true;
            /* one shared selector shows only the chosen mode's scene and panels */
            MarkModes(_nkModes, m);
            if (_fiRoot) _fiRoot.gameObject.SetActive(m == 0);
            if (_chRoot) _chRoot.gameObject.SetActive(m == 1);
            if (_fuRoot) _fuRoot.gameObject.SetActive(m == 2);
            foreach (RectTransform c in new RectTransform[] { _fiCtrl, _fiInfo }) if (c) c.gameObject.SetActive(m == 0);
            foreach (RectTransform c in new RectTransform[] { _chCtrl, _chInfo }) if (c) c.gameObject.SetActive(m == 1);
            foreach (RectTransform c in new RectTransform[] { _fuCtrl, _fuInfo }) if (c) c.gameObject.SetActive(m == 2);
            /* the chain reaction needs the wider framing */
            SetExtents(m == 1 ? 5f : 4.5f, 3.2f);
            SetTitle(m == 0 ? "ফিশন: বড় নিউক্লিয়াস ভাঙে" : m == 1 ? "চেইন বিক্রিয়া ও পারমাণবিক চুল্লি" : "ফিউশন: ছোট নিউক্লিয়াস জোড়া লাগে", Color.white);
            HideResult();
            NkUI();
        }

        private void ResetNk()
        {
            // Restores defaults (rod 0.5, moderator on, temperature 0.30). SetValueWithoutNotify
            // keeps the slider callbacks from firing, so the value labels are set by hand.
            FiReset();
            ChClear(); _chRod = 0.5f; _chMod = true;
            if (_chSlider) _chSlider.SetValueWithoutNotify(_chRod);
            SetText(_chSlVal, BnPct(_chRod));
            _fuTemp = 0.30f;
            if (_fuSlider) _fuSlider.SetValueWithoutNotify(_fuTemp);
            SetText(_fuSlVal, PowerContent.Bn(Mathf.RoundToInt(FuCrore)) + " কোটি °C");
            FuReset();
            _fiDone = _chSeen = _fuRepel = _fuFused = _chHad = false;
            QRestart(_fiQ); QRestart(_chQ); QRestart(_fuQ);
            Note(_fiMsg, "", 0); Note(_chMsg, "", 0); Note(_fuMsg, "", 0);
            // SetNkMode runs last so the fission scene and a fresh NkUI follow the cleared state.
            SetNkMode(0);
        }

        private void NkUI()
        {
            // In each mode a running quiz leads the guidance through QGuide; the fallback guide
            // appears only once the quiz is null or over.
            switch (_nkMode)
            {
                case 0:
                    SetPillText(_fiShoot, _fiState == 0 ? "নিউট্রন ছুড়ুন" : "আবার শুরু");
                    ShowActions(_fiShoot);
                    if (_fiQ != null && !_fiQ.Over) QGuide(_fiQ);
                    else
                    {
                        Guide(new[] { "চেইন বিক্রিয়া মোডে গিয়ে চুল্লি চালান" }, 1);
                        PointAll(null, null);
                    }
                    break;
                case 1:
                    SetPillText(_chModBtn, _chMod ? "মডারেটর সরান" : "মডারেটর বসান");
                    SetPillOn(_chModBtn, !_chMod);
                    ShowActions(_chShoot, _chModBtn, _chReset);
                    if (_chQ != null && !_chQ.Over) QGuide(_chQ);
                    else
                    {
                        // Highlights the second step once any neutron is alive and points at the
                        // control panel; otherwise it points at the shoot button.
                        Guide(new[] { "নিউট্রন ছুড়ুন", "দণ্ড সরিয়ে ১০ সেকেন্ড স্থির রাখুন" }, _chCount > 0 ? 2 : 1);
                        if (_chCount > 0) PointPanel(_chCtrl);
                        else Point(_chShoot);
                    }
                    break;
                default:
                    SetPillText(_fuGo, _fuState == 0 ? "সংঘর্ষ ঘটান" : "আবার শুরু");
                    ShowActions(_fuGo);
                    if (_fuQ != null && !_fuQ.Over) QGuide(_fuQ);
                    else
                    {
                        Guide(new[] { "তাপমাত্রা বদলে আবার চেষ্টা করুন" }, 1);
                        PointAll(null, null);
                    }
                    break;
            }

            UpdateBadge();
        }

        /// <summary>
        /// Shows the live neutron count in chain mode and the rounded temperature in fusion.
        /// </summary>
        private string NkBadge() => _nkMode == 0 ? "ফিশন" : _nkMode == 1 ? "চেইন বিক্রিয়া · নিউট্রন " + PowerContent.Bn(_chCount) : "ফিউশন · " + PowerContent.Bn(Mathf.RoundToInt(FuCrore)) + " কোটি °C";

        /*══════════════════  UPDATE  ══════════════════*/
        private void UpdateNk(float dt)
        {
            // Nothing runs before _nkRoot exists, and any mode other than 0 or 1 runs fusion.
            if (!_nkRoot) return;
            if (_nkMode == 0) UpdateFi(dt); else if (_nkMode == 1) UpdateCh(dt); else UpdateFu(dt);
        }

        private void UpdateFu(float dt)
        {
            QTick(_fuQ, dt);
            _fuT0 += dt;
            bool hot = FuCrore >= 10f;

            if (_fuPlasma)
            {
                // The plasma grows from scale 4 to 8 and brightens with temperature.
                _fuPlasma.localScale = Vector3.one * (4f + 4f * _fuTemp);
                TintColor(_fuPlasma.GetComponent<MeshRenderer>(), new Color(1f, 0.45f + 0.3f * _fuTemp, 0.15f + 0.5f * _fuTemp, (0.12f + 0.5f * _fuTemp) * glowStrength));
            }
            // Each spark's v holds orbit data: x is its angle, y its speed factor and z a radius
            // offset. The orbit is flattened vertically by 0.31 with a small wobble, and below
            // temperature 0.15 only every fourth spark shows.
            for (int i = 0; i < _fuSparks.Count; i++)
            {
                NkN n = _fuSparks[i]; if (!n.t) continue;
                n.v.x += dt * (0.4f + 2.6f * _fuTemp) * n.v.y;
                float rr = 2.3f + n.v.z;
                n.t.localPosition = new Vector3(Mathf.Cos(n.v.x) * rr, 2.3f + Mathf.Sin(n.v.x) * rr * 0.31f + Mathf.Sin(n.v.x * 3f + i) * 0.15f, 0.90f + Mathf.Sin(n.v.x) * rr * 0.95f);
                n.t.gameObject.SetActive(_fuTemp > 0.15f || (i % 4 == 0));
            }
            // Jiggle grows with temperature; the second nucleus uses a clock one second later so
            // the two do not move in step.
            if (_fuDN != null) JiggleNucleus(_fuDN, _clock, 0.010f + 0.020f * _fuTemp, dt);
            if (_fuTN != null) JiggleNucleus(_fuTN, _clock + 1f, 0.010f + 0.020f * _fuTemp, dt);

            Vector3 c0 = new(0, 2.3f, -0.30f);
            switch (_fuState)
            {
                case 1:
                    // Closing speed runs from 0.6 to 3.0. The stop gap is 0.35 when hot, else it
                    // shrinks from 1.9 at temperature 0 toward 0.8 at the threshold; at 0.30 it is
                    // about 1.39.
                    float closeSpd = 0.6f + 2.4f * _fuTemp;
                    float gap = _fuT.localPosition.x - _fuD.localPosition.x;
                    float stop = hot ? 0.35f : Mathf.Lerp(1.9f, 0.8f, Mathf.Clamp01(_fuTemp / 0.643f));
                    // Within 1.2 of the stop gap the approach slows, but never below 12% of
                    // closing speed, so the gap still closes.
                    float slow = Mathf.Clamp01((gap - stop) / 1.2f);
                    float step = dt * closeSpd * Mathf.Max(0.12f, slow);
                    _fuD.localPosition += new Vector3(step, 0, 0);
                    _fuT.localPosition -= new Vector3(step, 0, 0);
                    // A 0.02 tolerance ends the approach: hot nuclei fuse (state 3), cold ones
                    // rebound (state 2). The final Note argument depends on whether the fusion
                    // quiz is running with no pick yet.
                    if (gap <= stop + 0.02f)
                    {
                        if (hot)
                        {
                            _fuState = 3; _fuT0 = 0;
                            _fuD.gameObject.SetActive(false); _fuT.gameObject.SetActive(false);
                            _fuHe.gameObject.SetActive(true); _fuHe.localPosition = c0;
                            _fuN.gameObject.SetActive(true); _fuN.localPosition = c0;
                            Burst(VP(_fuRoot, c0), Hex("ffe066", 1f), 40, 3.5f, 0.1f, 0.9f);
                            Burst(VP(_fuRoot, c0), Hex("ffffff", 1f), 20, 5.0f, 0.06f, 0.6f);
                            SetLabel(_fuMsg3D, "জুড়ে গেল! He + n + শক্তি", Hex("ffe066", 1f));
                            _fuFused = true;
                            Note(_fuMsg, "<b>ফিউশন!</b> প্রায় " + PowerContent.Bn(Mathf.RoundToInt(FuCrore)) + " কোটি °C তাপে নিউক্লিয়াস দুটো এত জোরে ছুটল যে বিকর্ষণ পেরিয়ে জুড়ে গেল: তৈরি হলো হিলিয়াম, একটি নিউট্রন আর প্রচুর শক্তি।", _fuQ != null && !_fuQ.Over && _fuQ.pick < 0 ? 1 : 0);
                        }
                        else
                        {
                            _fuState = 2; _fuT0 = 0; _fuRepel = true;
                            SetLabel(_fuMsg3D, "বিকর্ষণ! দুটোই ধনাত্মক", Hex("ff8787", 1));
                            Note(_fuMsg, "<b>সরে গেল!</b> দুই নিউক্লিয়াসই ধনাত্মক, তাই কাছে এলে একে অপরকে ঠেলে দেয়। এই তাপে (" + PowerContent.Bn(Mathf.RoundToInt(FuCrore)) + " কোটি °C) গতি যথেষ্ট নয়। তাপমাত্রা বাড়িয়ে আবার চেষ্টা করুন।", _fuQ != null && !_fuQ.Over && _fuQ.pick < 0 ? 2 : 0);
                        }
                        NkUI();
                    }
                    break;
                case 2:
                    float p = Mathf.Min(1f, _fuT0 / 1.4f);
                    float s = Smooth(p);
                    // Rebound starts from half the cold stop gap and eases out to 2.3 on each side
                    // over 1.4 s, then the scene resets.
                    float pen = Mathf.Lerp(Mathf.Lerp(1.9f, 0.8f, Mathf.Clamp01(_fuTemp / 0.643f)) * 0.5f, 2.3f, s);
                    _fuD.localPosition = c0 + new Vector3(-pen, 0, 0);
                    _fuT.localPosition = c0 + new Vector3(pen, 0, 0);
                    if (p >= 1f) FuReset();
                    break;
                case 3:
                    // The helium eases toward its resting offset and spins at 40° per second; the
                    // neutron flies out only for the first 1.5 s. The scene stays here until FuGo
                    // resets it.
                    _fuHe.localPosition = Vector3.Lerp(_fuHe.localPosition, c0 + new Vector3(-1.2f, 0.60f, 0), dt * 1.2f);
                    _fuHe.Rotate(0, dt * 40, 0);
                    if (_fuT0 < 1.5f) _fuN.localPosition += new Vector3(2.8f, -0.4f, -0.3f) * dt;
                    break;
            }
            // Fusion labels update every frame, unlike the throttled chain labels.
            SetLabel(_fuTemp3D, "প্লাজমার তাপমাত্রা ≈ " + PowerContent.Bn(Mathf.RoundToInt(FuCrore)) + " কোটি °C", hot ? Hex("ffa94d", 1f) : Hex("74c0fc", 1f));
            ShowTip("<b>নিউক্লিয়ার ফিউশন</b> · তাপমাত্রা ≈ " + PowerContent.Bn(Mathf.RoundToInt(FuCrore)) + " কোটি °C" + (hot ? " (জোড়া লাগার মতো গরম)" : ""));
        }

        private void BuildNkControls(Transform content)
        {
            // The slider callbacks write _chRod and _fuTemp, which the updates read each frame.
            // The quiz pick handlers clear _chHad, or _fuRepel and _fuFused, before QPick, so only
            // events after a pick set them again.
            RectTransform panel = VBox(content, 10.00f, "Nuclear Panel");

            _nkModes = Modes(panel, new[] { "ফিশন", "চেইন বিক্রিয়া", "ফিউশন" }, SetNkMode);

            _fiCtrl = VBox(panel, 10f, "Fission Controls");
            _fiAsk = MakeAsk(_fiCtrl, "Fission Ask", 3, k => QPick(_fiQ, k));
            NoteCard(_fiCtrl, out _fiMsg);

            _chCtrl = VBox(panel, 10f, "Chain Controls");
            _chSlVal = SliderRow(_chCtrl, "নিয়ন্ত্রণ দণ্ড কতটা ভেতরে", out _chSlider,
            0f, 1f, Hex("868e96", 1f),
            v => { _chRod = v; SetText(_chSlVal, BnPct(v)); });
            InfoText(_chCtrl, "<b>চ্যালেঞ্জ:</b> নিউট্রন সংখ্যা ১৫–৬০-এর মধ্যে রেখে ১০ সেকেন্ড চুল্লি স্থির রাখুন।", 15f, CYellow, "Challenge");
            _chAsk = MakeAsk(_chCtrl, "Chain Ask", 3, k => { _chHad = false; QPick(_chQ, k); });
            NoteCard(_chCtrl, out _chMsg);

            _fuCtrl = VBox(panel, 10f, "Fusion Controls");
            _fuSlVal = SliderRow(_fuCtrl, "প্লাজমার তাপমাত্রা", out _fuSlider,
            0f, 1f, Hex("ff922b", 1f),
            v => { _fuTemp = v; SetText(_fuSlVal, PowerContent.Bn(Mathf.RoundToInt(FuCrore)) + " কোটি °C"); });
            _fuAsk = MakeAsk(_fuCtrl, "Fusion Ask", 3, k => { _fuRepel = _fuFused = false; QPick(_fuQ, k); });
            NoteCard(_fuCtrl, out _fuMsg);

            Pause(panel);

            _fiShoot = ActionButton("নিউট্রন ছুড়ুন", FiShoot);

            _chShoot = ActionButton("নিউট্রন ছুড়ুন", ChShoot);
            // Flips the moderator; UpdateCh applies it next frame, and NkUI relabels the button.
            _chModBtn = ActionButton("মডারেটর সরান", () => { _chMod = !_chMod; NkUI(); });
            _chReset = ActionButton("চুল্লি রিসেট", () => { ChClear(); NkUI(); });

            _fuGo = ActionButton("সংঘর্ষ ঘটান", FuGo);

            // Registers this panel as control root slot 3.
            _ctrlRoots[3] = panel.gameObject;
        }
    }
}
