/*
 * Builds the resistivity bench scene from the current lab values and turns pointer input into
 * edits of those values. ApplyStage places the specimens, the meter and the props for each mode
 * ("explore", "stretch", "compare", "prac"), then draws either the practical rig (ApplyPrac) or a
 * magnified view of the wire's ions and electrons (ApplyMicro). At the end it hides any pooled
 * part or label whose used flag was not set during that pass. HandlePointer picks a drag target
 * through ray tests against the stage. DragMove then writes "k", "af", "L" or "gap", which the
 * next layout reads back.
 */
namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using Random = UnityEngine.Random;

    public partial class ResistivityLab : MonoBehaviour
    {
        void ApplyStage()
        {
            // Falls back to the main camera. Without one, nothing is laid out, and the sweep at
            // the end does not run either.
            if (!_cam) _cam = Camera.main;
            if (!_cam) return;
            var cur = PlayP();
            var mode = _cur.mode;
            BuildSpecs(cur);
            Box(_bench, L(0, -0.08f, 0), new Vector3(10, 0.16f, 4.6f), Quaternion.identity);
            var glowPeak = 0f;
            foreach (var s in _specs)
            {
                PlaceWire(s);
                glowPeak = Mathf.Max(glowPeak, s.glow);
                if (!string.IsNullOrEmpty(s.label) || s.ghost)
                {
                    // Label placement: "ab" sits 1.75 left of the wire's left end and "cd" 1.75
                    // right of its right end. In the practical the label goes at a fixed spot near
                    // the front. Any other wire gets its label above the spool top, or above its
                    // radius.
                    var at = s.id == "ab" ? L(-s.len / 2 - 1.75f, WY, s.z) : s.id == "cd" ? L(s.len / 2 + 1.75f, WY, s.z) : s.prac ? L(0, 0.12f, 0.85f) : L(0, WY + (s.spool ? SpoolTop(s) + 0.3f : s.r + 0.42f), s.z);
                    ShowLabel("wl" + s.id, WireLabel(s), at, s.ghost ? Muted : Ink, 0.9f, true);
                }
            }
            // The light scales with the hottest specimen, so a peak glow of 0.4 gives intensity
            // 1.0. The light is switched off entirely at 0.02 or below.
            _glowLight.intensity = glowPeak * 2.5f;
            _glowLight.enabled = glowPeak > 0.02f;
            if (mode == "explore")
            {
                foreach (var sp in _rack)
                {
                    Seg(sp.core, L(sp.x - 0.21f, 0.34f, sp.z), L(sp.x + 0.21f, 0.34f, sp.z), 0.16f);
                    Seg(sp.coil, L(sp.x - 0.16f, 0.34f, sp.z), L(sp.x + 0.16f, 0.34f, sp.z), 0.27f);
                    Seg(sp.flangeA, L(sp.x - 0.22f, 0.34f, sp.z), L(sp.x - 0.18f, 0.34f, sp.z), 0.33f);
                    Seg(sp.flangeB, L(sp.x + 0.18f, 0.34f, sp.z), L(sp.x + 0.22f, 0.34f, sp.z), 0.33f);
                    var m = MatOf(sp.k);
                    // The label key changes with selection ("g_rk" versus "rk"), so the chosen
                    // material's label is a separate pooled label with gold ink and a check mark.
                    ShowLabel(_mat == sp.k ? "g_rk" + sp.k : "rk" + sp.k, m.nm + (_mat == sp.k ? " ✓" : ""), L(sp.x, 0.85f, sp.z), _mat == sp.k ? Gold : Muted, 0.85f, true);
                }
            }
            var now = Time.time;
            // For 1.2 s after a cut, the removed piece fades and falls. At k = 0.5 it is half
            // transparent, has dropped 0.25 × 1.4 = 0.35 and has moved 0.3 toward the front.
            if (now - _cutT < 1.2f)
            {
                var k = (now - _cutT) / 1.2f;
                SetColor(_fallMat, new Color(_fallC.r, _fallC.g, _fallC.b, 1 - k));
                Seg(_fall, L(_fallX - _fallLen / 2, WY - k * k * 1.4f, _fallZ + k * 0.6f), L(_fallX + _fallLen / 2, WY - k * k * 1.4f, _fallZ + k * 0.6f), _fallR);
                ShowLabel("g_cut", N(_cutL, 3) + " m কেটে বাদ দেওয়া হলো", L(_fallX, 1.1f, _fallZ), Gold, 0.9f, true);
            }
            if (now - _touchT < 3.2f) ShowLabel(_touchHot ? "w_touch" : "touch", _touchText, _touchPos, _touchHot ? new Color32(255, 140, 149, 255) : Ink, 0.9f, true);
            // The meter and its leads attach to the first non-ghost specimen. The lead ends sit
            // 0.13 past each wire end, the same points the stretch clamps use in DragTarget.
            var h = _specs.FirstOrDefault(x => !x.ghost);
            if (h != null && mode != "compare" && mode != "prac")
            {
                Box(_meterBody, L(0, 0.16f, 1.75f), new Vector3(1.3f, 0.32f, 0.8f), Quaternion.identity);
                Box(_meterScreen, L(0, 0.33f, 1.65f), new Vector3(0.85f, 0.02f, 0.32f), Quaternion.identity);
                Seg(_meterKnob, L(0, 0.31f, 1.97f), L(0, 0.37f, 1.97f), 0.12f);
                Seg(_leads[0], L(-0.25f, 0.34f, 1.55f), L(-h.len / 2 - 0.13f, 0.45f, h.z + 0.1f), 0.025f);
                Seg(_leads[1], L(0.25f, 0.34f, 1.55f), L(h.len / 2 + 0.13f, 0.45f, h.z + 0.1f), 0.025f);
                ShowLabel("meter", mode == "explore" ? N(h.R, 3) + " Ω\nরোধ · " + N(Val("I"), 3) + " A এ তাপ " + N(_pw, 3) + " W" : N(h.R, 3) + " Ω\nওহমমিটার", L(0, 0.75f, 1.75f), MeterInk, 1f, true);
            }
            // Example: k = 2 with _af = 0.5 reads 2× length, 0.5× cross-section, 4× resistance.
            if (mode == "stretch")
                ShowLabel("g_gain", N(Val("k") * 1d, 3) + "× লম্বা · " + N(_af, 3) + "× প্রস্থচ্ছেদ\n→ " + N(Val("k") / _af, 3) + "× রোধ", L(-3.4f, 1.2f, 0.9f), Gold, 0.9f, true);
            if (mode == "prac") ApplyPrac(); else ApplyMicro();
            Hints();
            ShowLabel("hud", HudText(), L(0, -0.1f, 2.85f), Ink, 1f, true);
            if (_playing) ShowLabel("phase", PhaseText(cur), L(0, 0.05f, 3.4f), Ink, 1f, true);
            // Mark-and-sweep pooling: any part not flagged as used since the last pass is
            // deactivated. Every flag is then cleared, so the next pass must flag again whatever
            // it wants kept.
            foreach (var p in _parts)
            {
                if (!p.used && p.go.activeSelf) p.go.SetActive(false);
                p.used = false;
            }
            for (var i = 0; i < _labelCount; i++)
            {
                var l = _labels[i];
                if (!l.used && l.root.gameObject.activeSelf) l.root.gameObject.SetActive(false);
                l.used = false;
            }
        }

        void ApplyPrac()
        {
            PrLive(out _, out var reading, out var over3);
            // Maps the jockey position L in cm onto the 6-unit rule from x = -3 to 3. For example,
            // L = 50 gives x = 0.
            var rodX = -3f + 6f * (float)Val("L") / 100f;
            Box(_rule, L(0, 0.33f, 0.1f), new Vector3(6.3f, 0.06f, 0.55f), Quaternion.identity);
            // Ticks are 0.6 apart starting at x = -3, and every fifth tick is drawn longer.
            for (var i = 0; i < _ticks.Length; i++) Box(_ticks[i], L(-3f + 0.6f * i, 0.365f, -0.08f), new Vector3(0.015f, 0.005f, i % 5 == 0 ? 0.22f : 0.12f), Quaternion.identity);
            var t = Use(_jockeyTip);
            t.localPosition = L(rodX, 0.67f, 0.1f);
            t.localRotation = Quaternion.Euler(180, 0, 0);
            t.localScale = new Vector3(0.14f, 0.25f, 0.14f);
            Seg(_jockeyHandle, L(rodX, 0.795f, 0.1f), L(rodX, 1.145f, 0.1f), 0.05f);
            Box(_ammeter, L(-1.6f, 0.225f, 1.75f), new Vector3(0.9f, 0.45f, 0.6f), Quaternion.identity);
            Box(_voltmeter, L(1.6f, 0.225f, 1.75f), new Vector3(0.9f, 0.45f, 0.6f), Quaternion.identity);
            Seg(_battery, L(-4.25f, 0.22f, -1.3f), L(-3.35f, 0.22f, -1.3f), 0.22f);
            Seg(_rheo, L(3, 0.25f, -1.3f), L(4.4f, 0.25f, -1.3f), 0.2f);
            // The rheostat slider tracks the current: I = 0.05 A puts it at 3.1 and I = 0.5 A at
            // 4.3. Values outside that range are clamped.
            var rowX = 3.1f + 1.2f * Mathf.Clamp01((float)((Val("I") - 0.05) / 0.45));
            Box(_rheoSlider, L(rowX, 0.5f, -1.3f), new Vector3(0.1f, 0.2f, 0.5f), Quaternion.identity);
            // The gauge never opens narrower than the contact value SgContact, so the spindle
            // stops at the wire or anvil. The gap is scaled by 0.12 into stage units, and the
            // spindle and thimble are offset from it.
            var open = (float)Math.Max(Val("gap"), SgContact()) * 0.12f;
            Box(_sgFrameA, L(-4.05f, 0.35f, 1.7f), new Vector3(0.12f, 0.7f, 0.12f), Quaternion.identity);
            Box(_sgFrameB, L(-3.6f, 0.06f, 1.7f), new Vector3(0.9f, 0.12f, 0.12f), Quaternion.identity);
            Seg(_sgAnvil, L(-4, 0.6f, 1.7f), L(-3.8f, 0.6f, 1.7f), 0.05f);
            Seg(_sgSleeve, L(-3.3f, 0.6f, 1.7f), L(-2.8f, 0.6f, 1.7f), 0.08f);
            var sx = -3.8f + open + 0.3f;
            Seg(_sgSpindle, L(sx - 0.3f, 0.6f, 1.7f), L(sx + 0.3f, 0.6f, 1.7f), 0.05f);
            var tx = -3.8f + open + 0.75f;
            var ti = Use(_sgThimble);
            ti.localPosition = L(tx, 0.6f, 1.7f);
            // The thimble turns 20 radians per unit of gap about x, applied after a 90° turn about
            // z that lays the cylinder along the gauge axis.
            ti.localRotation = Quaternion.Euler((float)Val("gap") * 20 * Mathf.Rad2Deg, 0, 0) * Quaternion.Euler(0, 0, 90);
            ti.localScale = new Vector3(0.24f, 0.2f, 0.24f);
            if (Val("inw") > 0) Seg(_sgWire, L(-3.77f, 0.6f, 1.4f), L(-3.77f, 0.6f, 2), 0.03f);
            // Five lead endpoint pairs. The loop below indexes this table by _pLeads' length, so
            // _pLeads must have no more than five entries.
            var leads = new[,] { { L(-3.8f, 0.3f, -1.3f), L(-3, WY, 0.1f) }, { L(3.7f, 0.3f, -1.3f), L(-3.4f, 0.3f, -1.3f) }, { L(rodX, 0.75f, 0.1f), L(1.6f, 0.45f, 1.5f) }, { L(-3, WY, 0.1f), L(1.4f, 0.45f, 1.5f) }, { L(-1.6f, 0.45f, 1.5f), L(3.2f, 0.3f, -1.3f) } };
            for (var i = 0; i < _pLeads.Length; i++) Seg(_pLeads[i], leads[i, 0], leads[i, 1], 0.02f);
            ShowLabel("pa", "A · " + N(Val("I"), 3) + " A\nঅ্যামিটার", L(-1.6f, 0.75f, 1.75f), MeterInk, 1f, true);
            ShowLabel("pv", "V · " + N(reading, 3) + " V\nভোল্টমিটার" + (over3 ? " · 3 V ছাড়িয়েছে!" : ""), L(1.6f, 0.75f, 1.75f), MeterInk, 1f, true);
            ShowLabel("g_pj", "L = " + N(Val("L"), 3) + " cm", L(rodX, 1.3f, 0.1f), Gold, 0.9f, true);
            // The gauge counts as closed once gap is within 1e-9 of the contact value, which is
            // also the lower clamp DragMove applies.
            var full = Val("gap") <= SgContact() + 1e-9;
            ShowLabel("psg", full ? "স্ক্রু গজ বন্ধ\nক্লিক করে পাঠ নাও" : "স্ক্রু গজ\nথিম্বল টেনে বন্ধ করো", L(-3.2f, 0.02f, 2.45f), Muted, 0.85f, true);
            foreach (var m in new[] { 0, 50, 100 }) ShowLabel("pr" + m, Bn(m + "") + " cm", L(-3f + 6f * m / 100f, 0.3f, -0.75f), Muted, 0.85f, true);
        }

        void ApplyMicro()
        {
            var mode = _cur.mode;
            // Compare mode shows every non-ghost specimen; any other mode shows just the first.
            var sh = mode == "compare" ? _specs.Where(s => !s.ghost).ToList() : _specs.Where(s => !s.ghost).Take(1).ToList();
            if (sh.Count == 0) return;
            var t = Time.time * 1000f;
            var two = sh.Count > 1;
            // Height of the magnified view: 2.25 for two specimens, otherwise 2.55. A spool raises
            // it by however much its top exceeds 0.7.
            var e = two ? 2.25f : sh[0].spool ? 2.55f + Mathf.Max(0, SpoolTop(sh[0]) - 0.7f) : 2.55f;
            var fieldLen = two ? 3.6f : 4.6f;
            var total = 0; var na = 0; var nb = 0; var ns = 0;
            for (var cp = 0; cp < sh.Count; cp++)
            {
                var s = sh[cp];
                var ox = two ? (cp == 1 ? 2.25f : -2.25f) : 0;
                // Tube radius grows with wire radius. For a single wire, r = 0.165 gives 0.35 +
                // 1.1 × 0.5 = 0.9.
                var rr = two ? 0.45f + 0.5f * Mathf.Clamp01(s.r / 0.25f) : 0.35f + 1.1f * Mathf.Clamp01((s.r - 0.03f) / 0.27f);
                var sp1 = cp == 0 ? _micro : _microB;
                var pm = cp == 0 ? _microMat : _microMatB;
                SetColor(pm, new Color(s.mat.c.r, s.mat.c.g, s.mat.c.b, 0.16f));
                Seg(sp1, L(ox - fieldLen / 2, e, -0.6f), L(ox + fieldLen / 2, e, -0.6f), rr);
                if (!two) { var rot1 = Quaternion.Euler(0, 0, 90); Ring(_rimA, L(ox - fieldLen / 2, e, -0.6f), rr * 2, rot1); Ring(_rimB, L(ox + fieldLen / 2, e, -0.6f), rr * 2, rot1); }
                var alloy = s.mat.alloy;
                var heat = mode == "explore" ? (float)Val("T") : 20;
                // Jitter amplitude grows with temperature and glow. At 770° it is 0.01 + 0.06 ×
                // 0.5 = 0.04 before the glow term is added.
                var shake = 0.01f + 0.06f * Mathf.Clamp01((heat - 20) / 1500) + s.glow * 0.03f;
                // Disorder t2 in 0..1: alloys are fully disordered. For pure metals, a resistivity
                // eight times the reference gives 0.55 at 20°, and heat adds 1/2500 per degree
                // above 20.
                var t2 = alloy ? 1f : Mathf.Clamp01(Mathf.Log10((float)(s.mat.rho / 1.59e-8)) / Mathf.Log10(8f) * 0.55f + (heat - 20) / 2500f);
                // With a 4.6 field that gives 10 ion rings, and with 3.6 it gives 8. For rr = 0.9
                // there are 3 rows per ring.
                var rings = Mathf.FloorToInt(fieldLen / 0.42f);
                var maxRows = Mathf.Max(1, Mathf.RoundToInt(rr / 0.3f));
                var widx = 0;
                for (var rI = 0; rI < rings; rI++)
                    for (var row = 0; row < maxRows; row++)
                    {
                        // Row 0 is a single centre ion and row n has 6n ions, in a hexagonal
                        // packing. Three rows give 19 ions per ring, or 190 for ten rings.
                        var ct = row == 0 ? 1 : 6 * row;
                        for (var j = 0; j < ct; j++)
                        {
                            // The 400 cap is shared by all three ion pools and by both specimens.
                            // The break only leaves the innermost loop, so the remaining
                            // iterations each stop immediately.
                            if (na + nb + ns >= 400) break;
                            var a = (float)j / ct * Mathf.PI * 2 + rI * 0.4f;
                            var rw = maxRows > 1 ? (float)row / (maxRows - 1) * rr * 0.78f : 0;
                            // A hash of the ion index and the specimen index gives each ion a
                            // fixed pseudo-random value in [0, 1). Alloy offsets therefore stay
                            // the same from frame to frame instead of flickering.
                            var nm = Mathf.Abs(Mathf.Sin(widx * 12.9898f + cp * 7.1f) * 43758.547f) % 1f;
                            var spread = alloy ? (nm - 0.5f) * 0.16f : 0;
                            var p = L(ox - fieldLen / 2 + 0.2f + rI * 0.42f + spread + Mathf.Sin(t * 0.02f + widx) * shake, e + Mathf.Cos(a) * rw + spread * 0.7f + Mathf.Cos(t * 0.023f + widx * 1.7f) * shake, -0.6f + Mathf.Sin(a) * rw - spread * 0.6f + Mathf.Sin(t * 0.019f + widx * 0.9f) * shake);
                            // Alloy ions are split between two pools by that value, so the two
                            // kinds of atom can be drawn differently.
                            if (!alloy) SetDot(_ionPure, na++, p, 0.055f);
                            else if (nm > 0.45f) SetDot(_ionA, nb++, p, 0.055f);
                            else SetDot(_ionB, ns++, p, 0.055f);
                            widx++;
                        }
                    }
                // For one specimen with 3 rows the count is 14 + 54 = 68, capped to 60. In
                // compare, two specimens at 28 each give 56, which stays under the shared limit of
                // 60.
                var shown = two ? 28 : Mathf.Min(60, 14 + maxRows * maxRows * 6);
                // Electrons slow as disorder rises: 0.0006 per ms at t2 = 0, and one fifth of that
                // at t2 = 1.
                var speed = 0.0006f / (1f + 4f * t2);
                for (var k = 0; k < shown && total < 60; k++)
                {
                    // u falls over time and wraps, so each electron drifts toward +x and reappears
                    // at the left end. The 0.618 step spreads the start points, and k × 7 % 3
                    // sorts electrons into three speed bands (×1, ×1.3 and ×1.6).
                    var u = Mathf.Repeat(k * 0.618f % 1f - t * speed * (1 + 0.3f * (k * 7 % 3)), 1f);
                    var ang = k * 2.4f;
                    // The square root spreads radii evenly over the cross-section's area rather
                    // than bunching them at the centre.
                    var r0 = rr * 0.8f * Mathf.Sqrt(k * 0.37f % 1f);
                    var amp = Mathf.Min(0.12f, 0.02f + 0.1f * t2);
                    SetDot(_electrons, total++, L(ox + fieldLen / 2 - u * fieldLen, e + Mathf.Cos(ang) * r0 + Mathf.Sin(t * 0.01f * (1 + t2 * 4) + k) * amp, -0.6f + Mathf.Sin(ang) * r0 + Mathf.Cos(t * 0.012f * (1 + t2 * 4) + k) * amp), electronSize);
                }
                if (two) ShowLabel("ml" + cp, s.id.ToUpperInvariant() + " এর ভেতর (প্রায় " + s.mat.nm + ")", L(ox, e + rr + 0.3f, -0.6f), Ink, 0.85f, true);
            }
            // Slots left over from earlier passes are shrunk to zero size at the origin, so a pool
            // that shrinks leaves no stale dots.
            for (var i = na; i < _ionPure.count; i++) SetDot(_ionPure, i, Vector3.zero, 0);
            for (var i = nb; i < _ionA.count; i++) SetDot(_ionA, i, Vector3.zero, 0);
            for (var i = ns; i < _ionB.count; i++) SetDot(_ionB, i, Vector3.zero, 0);
            for (var i = total; i < _electrons.count; i++) SetDot(_electrons, i, Vector3.zero, 0);
            ShowDots(_ionPure);
            ShowDots(_ionA);
            ShowDots(_ionB);
            ShowDots(_electrons);
            if (!two)
            {
                var s = sh[0];
                var heat = mode == "explore" ? Val("T") : 20;
                ShowLabel("mlab", s.mat.alloy ? "সংকর ধাতু (" + s.mat.nm + "): পরমাণু এলোমেলো, ইলেকট্রন বেশি ধাক্কা খায়, তাই ρ বেশি" : "বিশুদ্ধ ধাতু (" + s.mat.nm + "): আয়ন সারি সারি সাজানো" + (heat > 100 ? " · গরমে আয়ন বেশি কাঁপে, রোধ বাড়ে" : ""), L(0, e + 1.45f, -0.6f), Ink, 0.85f, true);
                // Two thin lines run from the real wire up to the magnified tube, showing which
                // wire is being magnified.
                Seg(_coneA, L(-0.3f, WY + s.r, s.z), L(-2.3f, e - 0.3f, -0.6f), 0.01f);
                Seg(_coneB, L(0.3f, WY + s.r, s.z), L(2.3f, e - 0.3f, -0.6f), 0.01f);
            }
        }

        bool PlaneY(Ray ray, float y, out Vector3 hit)
        {
            hit = Vector3.zero;
            var o = _stage.InverseTransformPoint(ray.origin);
            var d = _stage.InverseTransformDirection(ray.direction);
            // A ray nearly parallel to the plane has no usable hit. A hit behind the ray origin is
            // also rejected. Both tests work in stage-local space.
            if (Mathf.Abs(d.y) < 1e-5f) return false;
            var tt = (y - o.y) / d.y;
            if (tt < 0) return false;
            hit = o + d * tt;
            return true;
        }

        bool NearPoint(Ray ray, Vector3 local, float r, out float t)
        {
            var o = _stage.InverseTransformPoint(ray.origin);
            var d = _stage.InverseTransformDirection(ray.direction).normalized;
            // t is the distance along the normalized ray to the point nearest the target. The hit
            // counts only when that nearest point lies within r.
            t = Vector3.Dot(local - o, d);
            if (t < 0) return false;
            return Vector3.Distance(o + d * t, local) <= r;
        }

        string DragTarget(Ray ray)
        {
            var mode = _cur.mode;
            if (mode == "stretch")
            {
                var h = _specs.FirstOrDefault(s => !s.ghost);
                // Either clamp, 0.13 past each wire end, starts a stretch drag when the ray passes
                // within 0.4 of it.
                if (h != null && (NearPoint(ray, L(h.len / 2 + 0.13f, WY, h.z), 0.4f, out _) || NearPoint(ray, L(-h.len / 2 - 0.13f, WY, h.z), 0.4f, out _))) return "clamp";
            }
            if (mode == "prac")
            {
                var rx = -3f + 6f * (float)Val("L") / 100f;
                // The jockey is tested before the thimble, so it wins where both are within reach.
                // The thimble position repeats ApplyPrac's formula and must be kept in step with
                // it.
                if (NearPoint(ray, L(rx, 0.85f, 0.1f), 0.4f, out _)) return "jockey";
                var open = (float)Math.Max(Val("gap"), SgContact()) * 0.12f;
                if (NearPoint(ray, L(-3.8f + open + 0.75f, 0.6f, 1.7f), 0.4f, out _)) return "thimble";
            }
            return null;
        }

        void HandlePointer()
        {
            if (!_cam) return;
            var mouse = (Vector2)Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                // A press counts only when it is not over a UI element; the first touch is checked
                // too. With no EventSystem, every press counts.
                _pressed = !EventSystem.current || (!EventSystem.current.IsPointerOverGameObject() && (Input.touchCount <= 0 || !EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)));
                _pressAt = mouse;
                _lastPointer = mouse;
                _dragMoved = false;
                _drag = _pressed ? DragTarget(_cam.ScreenPointToRay(mouse)) : null;
                if (_drag != null)
                {
                    // Records that this mode's drag hint has been used.
                    _hintDone.Add(_cur.mode + _drag);
                    HoldCamera(true);
                }
            }

            if (_pressed && Input.GetMouseButton(0) && _drag != null)
            {
                // The drag starts only after the pointer moves more than 5 px. A small jiggle on a
                // target still ends as a click.
                if ((mouse - _pressAt).magnitude > 5f) _dragMoved = true;
                if (_dragMoved) DragMove(mouse);
                _lastPointer = mouse;
            }

            if (!Input.GetMouseButtonUp(0) || !_pressed) return;
            _pressed = false;
            HoldCamera(false);
            // A completed drag calls Changed once on release and suppresses the click.
            if (_drag != null && _dragMoved)
            {
                _drag = null;
                Changed();
                return;
            }

            _drag = null;
            // A press that moved more than 12 px without a drag target is treated as a pan, not a
            // click.
            if ((mouse - _pressAt).magnitude > 12f) return;
            Click(mouse);
        }

        void HoldCamera(bool hold)
        {
            if (hold)
            {
                _heldCams.Clear();
                // Disables every enabled behaviour whose type is named "CameraPanner" and
                // remembers it. On release, the remembered ones still alive are re-enabled.
                foreach (var c in FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                    if (c && c.enabled && c.GetType().Name == "CameraPanner")
                    {
                        c.enabled = false;
                        _heldCams.Add(c);
                    }

                return;
            }

            foreach (var c in _heldCams) if (c) c.enabled = true;
            _heldCams.Clear();
        }

        void DragMove(Vector2 mouse)
        {
            var ray = _cam.ScreenPointToRay(mouse);
            switch (_drag)
            {
                case "clamp":
                {
                    if (!PlaneY(ray, WY, out var p)) return;
                    // The clamp's distance from the centre sets the stretch factor k, rounded to
                    // 0.1 within 0.5..4. At x = 3.33: (6.66 − 0.26) / 3.2 = 2.0.
                    var k = Math.Round(Math.Max(0.5, Math.Min(4, (2f * Math.Abs(p.x) - 0.26) / 3.2)) * 10) / 10;
                    if (Math.Abs(k - Val("k")) <= 1e-9) return;
                    SetVal("k", k);
                    // With the volume held fixed, cross-section scales by 1/k, so doubling the
                    // length halves the area.
                    if (Val("vol") > 0) _v["af"] = 1 / k;
                    Refresh();
                    return;
                }
                case "jockey":
                {
                    if (!PlaneY(ray, WY, out var p)) return;
                    // The inverse of ApplyPrac's mapping: x = 0 gives 50 cm. The result is rounded
                    // to a whole cm and kept within 10..100.
                    var x = Math.Round(Math.Max(10, Math.Min(100, (p.x + 3) / 6 * 100)));
                    if (Math.Abs(x - Val("L")) <= 1e-9) return;
                    SetVal("L", x);
                    Refresh();
                    return;
                }
                case "thimble":
                {
                    var d = mouse - _lastPointer;
                    // Works incrementally from the previous pointer position. Each pixel moved
                    // right or down closes the gap by 0.004, so 50 px right closes it by 0.2.
                    var o = Val("gap") - (-d.y + d.x) * 0.004;
                    var min = SgContact();
                    // The gap is clamped between the contact value and 2, then rounded to 0.001.
                    // No Refresh is called here; the value is written straight to _v and Changed
                    // runs on release.
                    o = Math.Min(2, Math.Max(min, o));
                    _v["gap"] = Math.Round(o * 1000) / 1000;
                    return;
                }
            }
        }

        List<PopAction> Acts(params (string label, Action act, Color color)[] items)
        {
            // Wraps each tuple in a PopAction, keeping the order the items were given in.
            return items.Select(i => new PopAction { label = i.label, act = i.act, color = i.color }).ToList();
        }
    }
}
