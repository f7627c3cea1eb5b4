/*
 * Runs the Daniell-cell scene. The bridge and fast-mode handlers flip their flags, and CeUI
 * refreshes button labels, the question guide and the badge. UpdateCe is the per-frame step: it
 * derives the current _ceI from the flags and the progress _ceP, then advances _ceP by that
 * current. From those two values it drives the electrons, bridge ions, bulb tint, ion swaps, rod
 * thinning and solution colour. CeWander keeps each solution ion drifting inside its beaker, and
 * CeClick maps a tap to one of six scene parts. Meters and the status tip refresh on a 0.15 s
 * timer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static TorsaTra._SSC.Chemistry.Ch8.EnergyUse.UseContent;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab
    {
        // =====================================================================================
        // ৮.২.১  ড্যানিয়েল সেল
        // =====================================================================================
        //  জিংক দণ্ড ZnSO4 দ্রবণে, কপার দণ্ড CuSO4 দ্রবণে, তারে বাতি। নীল রঙ কপার আয়নের।
        //  - সুইচ চালু  : ইলেকট্রন তার বেয়ে Zn থেকে Cu এ যায়, বাতি জ্বলে। জিংক গলে আয়ন হয়ে
        //    ঢোকে, Zn সরু হয়; নীল কপার আয়ন ইলেকট্রন নিয়ে কপার ধাতু হয়ে Cu দণ্ডে জমে, Cu মোটা হয়
        //  - লবণ সেতু  : আয়ন এই সেতু দিয়ে চলাচল করে দুই দ্রবণের চার্জ সমান রাখে
        //  - দ্রুত চালান: Cu2+ ফুরোলে নীল রং মিলিয়ে যায়, বাতি নেভে
        // =====================================================================================

        void CeToggleBridge()
        {
            // UpdateCe reads _ceBr every frame, so lifting the bridge cuts the current on the next
            // update even with the switch on.
            _ceBr = !_ceBr;
            if (_ceBridge) _ceBridge.gameObject.SetActive(_ceBr);
            if (_ceBridgeLabel) _ceBridgeLabel.gameObject.SetActive(_ceBr);
            Burst(CeOff + new Vector3(0f, 3.45f, -0.55f), Hex("f1f3f5"), 14, 1.4f, 0.12f, 0.5f);
            CeUI();
        }

        void CeToggleFast()
        {
            _ceFast = !_ceFast;
            CeUI();
        }

        void CeUI()
        {
            SetPillText(_ceSw, _ceOn ? "সুইচ বন্ধ করুন" : "সুইচ চালু করুন");
            SetPillOn(_ceSw, _ceOn);
            SetPillText(_ceBrBtn, _ceBr ? "লবণ সেতু সরান" : "লবণ সেতু বসান");
            // The bridge button is highlighted when the bridge is absent, the opposite of the
            // switch and fast buttons.
            SetPillOn(_ceBrBtn, !_ceBr);
            SetPillText(_ceFastBtn, _ceFast ? "স্বাভাবিক গতি" : "দ্রুত চালান");
            SetPillOn(_ceFastBtn, _ceFast);
            ShowActions(_ceSw, _ceBrBtn, _ceFastBtn);
            QGuide(_ceQ);
            UpdateBadge();
        }

        string CeBadge()
        {
            // Example: switch on with _ceP at 1 gives the name, "সুইচ চালু" and the "সেল শেষ"
            // suffix.
            return "ড্যানিয়েল সেল · " + (_ceOn ? "সুইচ চালু" : "সুইচ বন্ধ") + (_ceP >= 1f ? " · সেল শেষ" : "");
        }

        void CeClick(Vector2 pos)
        {
            if (!_ceRoot) return;
            // The order must match CeInfo, because the index from Pick goes straight into CeInfo.
            // Entries 0 to 5 are the zinc rod, copper rod, bridge middle, left liquid, right
            // liquid and bulb. A missing liquid becomes a null entry so the indices stay aligned.
            List<Transform> cr = new List<Transform>
            {
                _ceZn, _ceCu, _ceBridgeMid,
                _ceL.liquid ? _ceL.liquid.transform : null,
                _ceR.liquid ? _ceR.liquid.transform : null,
                _ceBulbT,
            };
            int ck = Pick(pos, cr);
            // A negative index means nothing was hit, and the null test skips slots with no
            // object.
            if (ck >= 0 && cr[ck])
            {
                Note(_ceMsg, CeInfo[ck]);
                Burst(_view.InverseTransformPoint(cr[ck].position), Color.white, 8, 1f, 0.1f, 0.4f);
            }
        }

        // আয়ন আলোড়ন করা
        void CeWander(CeIon m, float cx, float dt)
        {
            Transform t = m.r.transform;
            // This is the candidate next position; the horizontal offset is measured from the
            // column centre cx, with z used directly.
            Vector3 p = t.localPosition + m.v * dt;
            Vector2 rr = new Vector2(p.x - cx, p.z);
            // Beyond radius 1.05, or inside the thin 0.3 by 0.2 core around cx, the horizontal
            // velocity reverses and the ion keeps its old position this frame.
            if (rr.magnitude > 1.05f || (Mathf.Abs(p.x - cx) < 0.3f && Mathf.Abs(p.z) < 0.2f))
            {
                m.v.x *= -1f;
                m.v.z *= -1f;
                p = t.localPosition;
            }
            if (p.y < 0.2f || p.y > 1.75f)
            {
                m.v.y *= -1f;
                p.y = Mathf.Clamp(p.y, 0.2f, 1.75f);
            }
            // Random.value < dt gives about one new random heading per second whatever the frame
            // rate; for example, dt 0.02 is a 2% chance this frame.
            if (Random.value < dt) m.v = RndV(-1f, 1f) * 0.15f;
            t.localPosition = p;
        }

        void UpdateCe(float dt)
        {
            if (!_ceRoot) return;
            float now = _clock;

            // বাতি জ্বলে ঠিক যতক্ষণ সুইচ চালু, সেতু আছে, সেল শেষ হয়নি
            _ceI = _ceOn && _ceBr && _ceP < 1f
                ? (_ceP > 0.88f ? (1f - _ceP) / 0.12f : 1f) : 0f;
            // _ceTOn counts switch-on time even when no current flows. The first question's check
            // needs more than 1.5 s of it.
            if (_ceOn) _ceTOn += dt;
            QTick(_ceQ, dt);

            // At full current progress grows 0.022 per second, seven times that in fast mode. Over
            // the last 12% the current fades linearly. For example, _ceP 0.94 gives _ceI
            // (1−0.94)/0.12 = 0.5, so the bulb dims and progress slows.
            if (_ceI > 0f) _ceP = Mathf.Min(1f, _ceP + dt * 0.022f * _ceI * (_ceFast ? 7f : 1f));

            // ইলেকট্রন
            for (int k = 0; k < _ceEls.Count; k++)
            {
                // Each electron's path parameter moves 1.6 per second at full current. With zero
                // current the electrons stop and are hidden.
                _ceElS[k] += dt * 1.6f * _ceI;
                float seg;
                _ceEls[k].transform.localPosition = Along(CeWire, _ceElS[k], out seg);
                _ceEls[k].gameObject.SetActive(_ceI > 0f);
            }
            if (_ceELabel) _ceELabel.gameObject.SetActive(_ceI > 0f);
            if (_ceArrow) _ceArrow.gameObject.SetActive(_ceI > 0f);

            // লবণ সেতুর আয়ন আস্তে বয়ে চলে
            for (int k = 0; k < _ceBIons.Count; k++)
            {
                _ceBIons[k].gameObject.SetActive(_ceBr);
                // Odd and even ions run opposite ways and move only while current flows. The
                // double modulo wraps negatives into 0..1, so −0.3 becomes 0.7.
                if (_ceI > 0f) _ceBIonS[k] += dt * 0.12f * (k % 2 == 1 ? 1f : -1f);
                float u = ((_ceBIonS[k] % 1f) + 1f) % 1f;
                _ceBIons[k].transform.localPosition = Spline(CeBridge, u);
            }

            // বাতি ও তার
            Tint(_ceBulb, Hex("fff3bf", 0.35f + 0.4f * _ceI), Hex("ffd43b") * (1.6f * _ceI * glowStrength));
            Tint(_ceFil, Color.Lerp(Hex("5c5f66"), Hex("ffa94d"), _ceI), Hex("ffa94d") * (2f * _ceI));
            if (_ceGlow)
            {
                MeshRenderer gm = _ceGlow.GetComponent<MeshRenderer>();
                // Alpha carries a 5% flicker at sin(30·time) and scales with both current and
                // glowStrength.
                TintColor(gm, new Color(1f, 0.83f, 0.23f, 0.85f * _ceI * (0.95f + 0.05f * Mathf.Sin(now * 30f)) * glowStrength));
            }

            // নীল Cu2+ আয়ন ফুরোনো: নীল আয়ন কমায়, তাদের জায়গায় তামার পরমাণু (Cu দণ্ডের দিকে) উড়ে ওঠে
            int keep = Mathf.RoundToInt(16f * (1f - _ceP));
            while (_ceCuI.Count > keep)
            {
                // A random surplus Cu ion is moved from the wandering list to _ceMoving, with a
                // target beside x 2.2±0.24. Each removal spawns one Zn2+ near x −2.2, so the two
                // counts change in step. The target count is round(16·(1−_ceP)): _ceP 0.5 keeps 8,
                // and none remain from about 0.97 on.
                int k = Random.Range(0, _ceCuI.Count);
                CeIon m = _ceCuI[k];
                _ceCuI.RemoveAt(k);
                m.from = m.r.transform.localPosition;
                m.to = new Vector3(2.2f + (Random.value < 0.5f ? -0.24f : 0.24f), Rnd(0.35f, 1.65f), Rnd(-0.06f, 0.06f));
                m.k = 0f;
                _ceMoving.Add(m);
                // বাঁয়ে নতুন Zn2+ আয়ন জন্মায় জিংক দণ্ডের পাশ থেকে
                MeshRenderer z = Glowing(_ceIonRoot, "Zn2+", 0.09f, Hex("dee2e6"), 0.35f);
                z.transform.localPosition = new Vector3(-2.2f + (Random.value < 0.5f ? -0.24f : 0.24f), Rnd(0.35f, 1.65f), 0f);
                // drift 1 gives the new ion an extra push at twice its velocity for 1.25 s,
                // because drift falls by 0.8 per second.
                _ceZnI.Add(new CeIon { r = z, v = new Vector3(Rnd(-1f, 1f) * 0.2f, 0f, Rnd(-1f, 1f) * 0.15f), drift = 1f });
            }
            // The loop runs backward so RemoveAt doesn't skip an item. A flight lasts 1/1.6 ≈ 0.63
            // s. On arrival the ion is recoloured and rescaled as copper and stays put, since it
            // is in neither wander list.
            for (int k = _ceMoving.Count - 1; k >= 0; k--)
            {
                CeIon m = _ceMoving[k];
                m.k += dt * 1.6f;
                float u = Mathf.Min(1f, m.k);
                m.r.transform.localPosition = Vector3.Lerp(m.from, m.to, Ease01(u));
                if (u >= 1f)
                {
                    Tint(m.r, Hex("d9773a"), Hex("7a3b12") * 0.5f);
                    m.r.transform.localScale = Vector3.one * 0.24f;
                    _ceMoving.RemoveAt(k);
                }
            }

            // আয়নগুলো দ্রবণে আলোড়ন করুক
            for (int k = 0; k < _ceCuI.Count; k++) CeWander(_ceCuI[k], 2.2f, dt);
            for (int k = 0; k < _ceZnI.Count; k++)
            {
                CeIon m = _ceZnI[k];
                if (m.drift > 0f)
                {
                    m.drift -= dt * 0.8f;
                    m.r.transform.localPosition += m.v * (dt * 2f);
                }
                CeWander(m, -2.2f, dt);
            }

            // জিংক দণ্ড সরু হয়
            if (_ceZn) _ceZn.localScale = new Vector3(0.40f * (1f - 0.5f * _ceP), 3f, 0.16f * (1f - 0.5f * _ceP));

            // দ্রবণের রং: নীল ফিকে হয়
            if (_ceR != null) TintColor(_ceR.liquid, Color.Lerp(Hex("1c7ed6", 0.6f), Hex("d0e4ff", 0.25f), _ceP));

            _ceAcc += dt;
            // Meters and the tip refresh at most every 0.15 s, and any time past that is dropped
            // when the timer resets.
            if (_ceAcc < 0.15f) return;
            _ceAcc = 0f;
            // Zinc mass falls linearly from 20 to 13.5 g and copper rises from 20 to 26.4 g, both
            // divided by 27 for the bar. At _ceP 0.5 that gives 16.75 g and 23.2 g.
            float zg = 20f - 6.5f * _ceP;
            float cg = 20f + 6.4f * _ceP;
            // Indices follow the order BuildCeInfo adds meters, and the count check skips updates
            // until all four exist.
            if (_ceMeters.Count >= 4)
            {
                SetMeter(_ceMeters[0], zg / 27f, B1(zg) + " g");
                SetMeter(_ceMeters[1], cg / 27f, B1(cg) + " g");
                SetMeter(_ceMeters[2], 1f - _ceP, BnPct(1f - _ceP));
                SetMeter(_ceMeters[3], _ceI, BnPct(_ceI));
            }
            ShowTip((_ceOn ? "সুইচ চালু" : "সুইচ বন্ধ") + " · " + (_ceBr ? "লবণ সেতু আছে" : "<b>লবণ সেতু নেই</b>")
                + " · বিদ্যুৎ " + (_ceI > 0f ? "<b>চলছে</b> (প্রায় ১.১ ভোল্ট)" : "বন্ধ") + (_ceP >= 1f ? " · <b>সেল শেষ</b>" : ""));
        }
    }
}
