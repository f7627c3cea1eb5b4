using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    // The diffusion topic's frame step: once started, the
    // partition lifts and the motes wander and mix (diffusion), or both balloons leak through
    // their pinholes (effusion), each at Graham's rate 1/√M, faster when warmer.
    public partial class MatterLab
    {
        static class IconId { public const int Bulb = 9; }

        void UpdateSpread(float dt, float raw)
        {
            // Room temperature gives 1; the rate follows √T in kelvin.
            float heat = Mathf.Sqrt((_dfTemp + 273f) / 298f);
            if (_dfRun >= 0f && dt > 0f) _dfRun += dt;

            if (_dfMode == 0)
            {
                // The partition slides up out of the box in about a second.
                if (_dfRun >= 0f) _dfWallY = Mathf.Min(DfBox.y * 2.2f, _dfWallY + dt * 3f);
                if (_dfWall) _dfWall.localPosition = new Vector3(0f, _dfWallY, 0f);
                bool open = _dfRun >= 0f && _dfWallY > DfBox.y;
                float gasSpeed = 1.6f * heat * SpeedOf(MatterContent.GasMass[_dfGas]) / SpeedOf(29f);
                foreach (var m in _dfMotes)
                {
                    if (_dfRun >= 0f && dt > 0f)
                    {
                        // A random walk: the heading turns a little every frame.
                        m.v = (m.v + Random.insideUnitSphere * 0.6f).normalized;
                        m.p += m.v * (dt * (m.left ? gasSpeed : 1.6f * heat));
                        float lo = open ? -DfBox.x : (m.left ? -DfBox.x : 0.05f), hi = open ? DfBox.x : (m.left ? -0.05f : DfBox.x);
                        if (m.p.x < lo || m.p.x > hi) { m.v.x = -m.v.x; m.p.x = Mathf.Clamp(m.p.x, lo, hi); }
                        if (Mathf.Abs(m.p.y) > DfBox.y) { m.v.y = -m.v.y; m.p.y = Mathf.Clamp(m.p.y, -DfBox.y, DfBox.y); }
                        if (Mathf.Abs(m.p.z) > DfBox.z) { m.v.z = -m.v.z; m.p.z = Mathf.Clamp(m.p.z, -DfBox.z, DfBox.z); }
                    }
                    if (m.t) m.t.localPosition = m.p;
                }
                float mix = SpreadMix();
                SetMeter(_dfMix, mix, MatterContent.Bn(Mathf.RoundToInt(mix * 100f)) + "%");
                if (open && mix >= 0.95f && !_dfMixShown)
                {
                    _dfMixShown = true;
                    Note(_dfMsg, "<b>মিশে গেছে!</b> " + MatterContent.Gas[_dfGas] + " আর বাতাস সারা বাক্সে সমানভাবে ছড়িয়ে পড়েছে। এটাই ব্যাপন।", 1);
                    Celebrate(Vector3.zero);
                }
                return;
            }

            // Effusion: each balloon loses gas through the same pinhole at a rate 1/√M.
            for (int b = 0; b < 2; b++)
            {
                var bal = _dfBal[b];
                if (bal == null) continue;
                if (_dfRun >= 0f && dt > 0f && bal.amount > 0f)
                {
                    bal.amount = Mathf.Max(0f, bal.amount - dt * 0.9f * heat * SpeedOf(bal.mass));
                    if (bal.amount <= 0f && bal.doneAt < 0f) bal.doneAt = _dfRun;
                }
                if (bal.body) bal.body.localScale = Vector3.one * (2f * (0.35f + 0.65f * bal.amount));
            }
            if (_dfBal[0] != null) SetMeter(_dfMeterA, _dfBal[0].amount, MatterContent.Bn(Mathf.RoundToInt(_dfBal[0].amount * 100f)) + "%");
            if (_dfBal[1] != null) SetMeter(_dfMeterB, _dfBal[1].amount, MatterContent.Bn(Mathf.RoundToInt(_dfBal[1].amount * 100f)) + "%");
            // Escaping puffs drift from the leaking balloons' pinholes.
            for (int i = 0; i < _dfPuffs.Count; i++)
            {
                var bal = _dfBal[i % 2];
                bool on = _dfRun >= 0f && bal != null && bal.amount > 0f && bal.hole;
                if (_dfPuffs[i].gameObject.activeSelf != on) _dfPuffs[i].gameObject.SetActive(on);
                if (!on) continue;
                float u = Mathf.Repeat(_dfRun * SpeedOf(bal.mass) * 4f + i * 0.1f, 1f);
                _dfPuffs[i].position = bal.hole.position + new Vector3(u * 0.8f, -u * 0.4f, 0f);
            }
            if (!_dfRaceShown && _dfBal[0] != null && _dfBal[1] != null && (_dfBal[0].doneAt >= 0f || _dfBal[1].doneAt >= 0f))
            {
                _dfRaceShown = true;
                bool first = _dfBal[0].doneAt >= 0f && (_dfBal[1].doneAt < 0f || _dfBal[0].doneAt <= _dfBal[1].doneAt);
                var winner = MatterContent.Gas[first ? _dfBal[0].gas : _dfBal[1].gas];
                Note(_dfMsg, "<b>" + winner + "-এর বেলুন আগে চুপসে গেল।</b> হালকা গ্যাস ছিদ্র দিয়ে দ্রুত বের হয় (গ্রাহামের সূত্র)।", 1);
            }
        }
    }
}
