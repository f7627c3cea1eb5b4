/*
 * Draws the resistor-circuit scene from the current lab state and turns clicks on that scene into
 * actions. ApplyStage calls PlaceRes, PlaceNode and PlaceBox and the wire, label and meter
 * helpers. When current flows it also calls FlowElectrons, which moves dots along wire polylines
 * using Along. ApplyStage also rebuilds _resHits, _nodeHits and the voltmeter position, and
 * HandleClick reads these through PlaneHit, so clicks act on the layout from the latest ApplyStage
 * call. At the end of each pass, pooled parts and labels whose used flag is still false are
 * deactivated, and every flag is cleared for the next pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistorLab : MonoBehaviour {
        /// <summary>
        /// Places one resistor: a body segment, two end caps and, only when fully opaque, four
        /// colour bands. The eq flag gives the warm highlighted look, dim gives the grey off look,
        /// and selected adds a faint glow.
        /// </summary>
        void PlaceRes(string id, string key, float x, float z, float len, float alpha, double ohms, bool eq, bool dim, bool selected) {
            // Below 2% opacity nothing is positioned at all.
            if (alpha < 0.02f) return;
            var R = GetRes(id);
            // Anything not practically opaque uses the transparent material with the given alpha,
            // and later skips the colour bands.
            var faded = alpha < 0.98f;
            Color32 bodyC = eq
                ? new Color32(255, 214, 122, 255)
                : dim ? new Color32(168, 160, 140, 255) : new Color32(217, 195, 154, 255);
            var bodyMat = faded ? R.clear : R.solid;
            SetColor(bodyMat, new Color(bodyC.r / 255f, bodyC.g / 255f, bodyC.b / 255f, faded ? alpha : 1f));
            SetEmission(bodyMat, eq ? new Color(1f, 0.69f, 0.13f) * 0.35f : (selected ? new Color(0.3f, 0.3f, 0.3f) : Color.black));
            SetMat(R.body, bodyMat); SetMat(R.endA, bodyMat); SetMat(R.endB, bodyMat);
            Seg(R.body, L(x - len / 2, YW, z), L(x + len / 2, YW, z), 0.21f);
            var end = new Vector3(0.253f, 0.46f, 0.46f);
            Box(R.endA, L(x - len / 2, YW, z), end, Quaternion.identity);
            Box(R.endB, L(x + len / 2, YW, z), end, Quaternion.identity);
            if (faded) return;
            // Band code: two significant digits and a power of ten. 470 Ω gives floor(log10)=2, so
            // exp=1 and mant=47, read as yellow, violet, multiplier 1. Clamping to 1e-6 keeps the
            // logarithm defined for zero or negative values.
            int exp = (int)Math.Floor(Math.Log10(Math.Max(ohms, 0.000001))) - 1;
            int mant = (int)Math.Round(ohms / Math.Pow(10, exp));
            // Rounding can reach three digits. 995 Ω gives exp=1 and mant=round(99.5)=100, which
            // is rescaled to mant=10 and exp=2, that is 1000 Ω.
            if (mant >= 100) { mant = (int)Math.Round(mant / 10.0); exp += 1; }
            var gold = new Color32(212, 175, 55, 255);
            // The multiplier band clamps exponents above 9 to 9. It is gold for exp=-1 (4.7 Ω
            // gives mant 47) and silver for anything lower (0.47 Ω). The fourth band is always
            // gold.
            var cols = new Color[] { BandColor(mant / 10), BandColor(mant % 10), exp >= 0 ? BandColor(Math.Min(9, exp)) : (exp == -1 ? (Color)gold : (Color)new Color32(192, 192, 192, 255)), gold };
            // Band centres as fractions of the body length, measured from its centre.
            var offs = new[] { -0.30f, -0.15f, 0f, 0.30f };
            for (int k = 0; k < 4; k++) {
                float x0 = x + offs[k] * len;
                Seg(R.bands[k], L(x0 - 0.035f, YW, z), L(x0 + 0.035f, YW, z), 0.218f);
                SetColor(R.bandMats[k], cols[k]);
            }
        }
        /// <summary>
        /// Places a node post and its ball. Probed or picked nodes glow purple, and a picked node
        /// pulses between 1.3 and 1.7 times the 0.11 base radius.
        /// </summary>
        void PlaceNode(string id, float x, float z, bool probe, bool pick) {
            var Nd = GetNode(id);
            bool lit = probe || pick; var c = lit ? Purple * 0.8f : Color.black;
            SetEmission(Nd.mat, c);
            Seg(Nd.post, L(x, 0, z), L(x, 0.32f, z), 0.09f);
            float pulse = pick ? 1.5f + 0.2f * Mathf.Sin(Time.time * 8f) : (lit ? 1.25f : 1f);
            Ball(Nd.top, L(x, 0.34f, z), 0.11f * pulse);
        }
        /// <summary>
        /// Draws a translucent box over a region: x0..x1 across, z0 above z1 in depth. The fill
        /// uses 55% of alpha, and 12 edge segments form the outline, so b.edges needs at least 12
        /// entries.
        /// </summary>
        void PlaceBox(Box3 b, float x0, float x1, float z0, float z1, float alpha) {
            if (alpha < 0.02f) return;
            float cx = (x0 + x1) / 2, cz = (z0 + z1) / 2;
            Box(b.fill, L(cx, 0.48f, cz), new Vector3(x1 - x0, 0.96f, z0 - z1), Quaternion.identity);
            SetColor(b.fillMat, new Color(0.043f, 0.086f, 0.15f, 0.55f * alpha));
            SetColor(b.edgeMat, new Color(1f, 0.78f, 0.34f, alpha));
            // Each height (floor and top) gets its four rectangle edges, which fills edge slots 0
            // to 7.
            int k = 0; float[] ys = { 0f, 0.96f };
            foreach (var y in ys) {
                Seg(b.edges[k++], L(x0, y, z0), L(x1, y, z0), 0.014f);
                Seg(b.edges[k++], L(x0, y, z1), L(x1, y, z1), 0.014f);
                Seg(b.edges[k++], L(x0, y, z0), L(x0, y, z1), 0.014f);
                Seg(b.edges[k++], L(x1, y, z0), L(x1, y, z1), 0.014f);
            }
            // The four vertical corner edges use slots 8 to 11.
            Seg(b.edges[k++], L(x0, 0, z0), L(x0, 0.96f, z0), 0.014f);
            Seg(b.edges[k++], L(x1, 0, z0), L(x1, 0.96f, z0), 0.014f);
            Seg(b.edges[k++], L(x0, 0, z1), L(x0, 0.96f, z1), 0.014f);
            Seg(b.edges[k], L(x1, 0, z1), L(x1, 0.96f, z1), 0.014f);
        }
        /// <summary>
        /// In house mode a keyed element shows its device name and either its off state, no power,
        /// or its draw. The _hser flag shortens the name to its first word and shows watts only.
        /// Otherwise the label is the resistance, with a suffix when dang is set. The key must
        /// exist in _info.
        /// </summary>
        string ResLabelText(string key, string name, double ohms, bool dang, Sim st) {
            if (_cur.house && key != null) {
                var e = _info[key];
                string dev = _hser ? name.Split(' ')[0] : name;
                string line2 = e.off ? "বন্ধ" : (!st.on ? "বিদ্যুৎ নেই" : (_hser ? N(e.V * e.I) + " W পাচ্ছে" : N(e.I) + " A · " + N(e.V * e.I) + " W"));
                return dev + "\n" + line2;
            }
            return name + " = " + N(ohms) + " Ω" + (dang ? " (খোলা)" : "");
        }
        void ApplyStage() {
            // Depth of branch dh: branch 0 lies on the top rail _zt, and each further branch sits
            // _gz lower.
            float Zk(int dh) { return _zt - dh * _gz; }
            if (!_cam) _cam = Camera.main;
            if (!_cam) return;
            var st = SimState();
            float s1 = st.s1, s2 = st.s2;
            // Counters and hit lists are rebuilt from scratch so clicks only match what this pass
            // places.
            _wireCount = 0; _jointCount = 0;
            _resHits.Clear(); _nodeHits.Clear(); _vmShown = false;
            Joint(_xl, _zt); Joint(_xr, _zt); Joint(_xl, _zb); Joint(_xr, _zb);

            // The switch is shown only when neither the ohmmeter nor the house layout is active.
            // The wire gap from -2.9 to -2.3 is where the switch posts stand.
            bool close = !_cur.ohm && !_cur.house;
            if (close) {
                Wire(_xl, _zb, -2.9f, _zb);
                Wire(-2.3f, _zb, BatL, _zb);
            } else Wire(_xl, _zb, BatL, _zb);
            // With a fuse, the bottom wire stops at 1.3 and resumes at 2.1, leaving room for the
            // fuse caps drawn between 1.27 and 2.13.
            if (_cur.fuse) {
                Wire(BatR, _zb, 1.3f, _zb);
                Wire(2.1f, _zb, _xr, _zb);
            } else Wire(BatR, _zb, _xr, _zb);
            Wire(_xl, _zb, _xl, _zt); Wire(_xr, _zb, _xr, _zt); Wire(_xl, _zt, _xr, _zt);

            bool meterOnly = !_cur.house;
            // Tracks the lowest branch depth reached, so the overall box can enclose every
            // parallel group.
            float bottom = _zt;

            // Swap mode replaces all elements with one highlighted equivalent resistor at the
            // centre, and shows only the first and last nodes.
            if (_swap) {
                float len = Mathf.Min(1.5f, _lr * 1.2f);
                PlaceRes("swap", null, 0f, _zt, len, 1f, _req, true, false, false);
                ShowLabel("swapcap", "একটি " + N(_req) + " Ω রোধ বসানো হলো" + (_cur.ohm ? "" : " · I = " + N(st.I) + " A") + "\n" + (_cur.ohm ? "ওহমমিটারের পাঠ আগের মতোই" : "আসল বর্তনীতেও I = " + N(_i) + " A, ব্যাটারি পার্থক্য বুঝতেই পারে না"), L(0f, 1.35f, _zt), Gold, 0.92f, true);
                PlaceNode("n0", _nodesX[0], _zt, false, false);
                PlaceNode("n" + (_nodesX.Count - 1), _nodesX[_nodesX.Count - 1], _zt, false, false);
                ShowLabel("nl0", NodeName(0), L(_nodesX[0], 0.75f, _zt), Ink, 1.15f, false);
                ShowLabel("nl" + (_nodesX.Count - 1), NodeName(_nodesX.Count - 1), L(_nodesX[_nodesX.Count - 1], 0.75f, _zt), Ink, 1.15f, false);
            } else {
                // Index of the next free per-group box. The last entry of _boxes is kept for the
                // overall box.
                int bx = 0;
                for (int e = 0; e < _els.Count && e < _elX0.Count; e++) {
                    var E = _els[e]; float ex0 = _elX0[e], ex1 = _elX1[e], cx = (ex0 + ex1) / 2;
                    if (!E.par) {
                        // Series elements fade by up to 62% as s2 rises, and off elements are
                        // scaled to 0.45. With s2=1 an on element has a=0.38, so its label is
                        // hidden.
                        float a = (1 - 0.62f * s2) * (E.off ? 0.45f : 1f);
                        PlaceRes("r:" + E.key, E.key, cx, _zt, _lr, a, Val(E.key), false, E.off, _sel == E.key);
                        _resHits.Add(new ResHit { key = E.key, x = cx, z = _zt, len = _lr, alpha = a });
                        if (a > 0.6f || E.off)
                            ShowLabel("rl" + E.key, ResLabelText(E.key, NameOf(E.key), Val(E.key), false, st), L(cx, 0.02f, _zt - 0.62f), E.off ? Muted : Ink, 0.78f, true);
                    } else {
                        // A parallel group with n branches. Only n>1 needs side rails and the
                        // rungs for branches 1 and below, because branch 0 runs along the top
                        // rail.
                        int n = E.br.Count;
                        bottom = Mathf.Min(bottom, Zk(n - 1));
                        if (n > 1) {
                            Wire(ex0, _zt, ex0, Zk(n - 1)); Wire(ex1, _zt, ex1, Zk(n - 1));
                            for (int j = 1; j < n; j++) Wire(ex0, Zk(j), ex1, Zk(j));
                        }
                        for (int j = 0; j < n; j++) {
                            var br = E.br[j]; int m = br.keys.Count;
                            float bl = ex0 + 0.3f * _sc, br2 = ex1 - 0.3f * _sc;
                            // Resistor length is capped so that m resistors fit across the inset
                            // span scaled by BatR.
                            float len = Mathf.Min(_lr, BatR * (br2 - bl) / m);
                            for (int t = 0; t < m; t++) {
                                // Each resistor is centred in one of m equal slots, so m=2 gives
                                // fractions 0.25 and 0.75.
                                var k = br.keys[t]; float rx = Mathf.Lerp(bl, br2, (t + 0.5f) / m);
                                // Branch resistors also fade with s1, but only when meterOnly is
                                // set.
                                float a = (1 - 0.62f * Mathf.Max(meterOnly ? s1 : 0f, s2)) * (br.off ? 0.45f : 1f);
                                PlaceRes("r:" + k, k, rx, Zk(j), len, a, Val(k), false, br.off, _sel == k);
                                _resHits.Add(new ResHit { key = k, x = rx, z = Zk(j), len = len, alpha = a });
                                if (a > 0.6f || br.off)
                                    ShowLabel("rl" + k, ResLabelText(k, NameOf(k), Val(k), false, st), L(rx, 0.02f, Zk(j) - 0.62f), br.off ? Muted : Ink, 0.78f, true);
                                // A labelled middle node from E.mid is drawn at each boundary
                                // between neighbouring resistors of branch j.
                                if (t < m - 1 && E.mid.TryGetValue(j, out var mn)) {
                                    float mx = Mathf.Lerp(bl, br2, (t + 1f) / m);
                                    PlaceNode("m" + e + "_" + j, mx, Zk(j), false, false);
                                    ShowLabel("ml" + e + "_" + j, mn, L(mx, 0.75f, Zk(j)), Ink, 1.15f, false);
                                }
                            }
                        }
                        // Per-group boxes need meterOnly, more than one branch and a spare box.
                        // Their opacity s1*(1-s2) peaks at s1=1, s2=0 and falls to 0.5 at s2=0.5,
                        // handing over to the overall box.
                        if (meterOnly && n > 1 && bx < _boxes.Length - 1) {
                            float fa = s1 * (1 - s2);
                            PlaceBox(_boxes[bx++], ex0 - 0.22f, ex1 + 0.22f, _zt + 0.5f, Zk(n - 1) - 0.5f, fa);
                            if (fa > 0.05f) ShowLabel("bx" + e, "Rₚ = " + N(E.R) + " Ω\nবাইরে থেকে একটি রোধের মতো", L(cx, 1.1f, Zk(n - 1) - 0.45f), Gold, 0.92f, true);
                        }
                    }
                }
                // The overall box uses the last box slot and fades in with s2. It spans the first
                // element's start to the last element's end, and down to the lowest branch.
                if (meterOnly && _els.Count > 0 && _elX0.Count > 0 && s2 > 0.02f) {
                    PlaceBox(_boxes[_boxes.Length - 1], _elX0[0] - 0.35f, _elX1[_elX1.Count - 1] + 0.35f, _zt + 0.62f, bottom - 0.62f, s2);
                    ShowLabel("bxall", "R = " + N(_req) + " Ω\n" + (_cur.ohm ? "ওহমমিটারের কাছে একটি রোধ" : "ব্যাটারির কাছে একটি রোধ"), L(0f, 1.1f, bottom - 0.55f), Gold, 0.92f, true);
                }
                // Node highlighting is off in ohmmeter mode. Entries go into _nodeHits in node
                // order, so HandleClick's index i equals node p.
                for (int p = 0; p < _nodesX.Count; p++) {
                    bool probed = p == _probeA || p == _probeB, picked = p == _pick;
                    bool lit = !_cur.ohm && (probed || picked);
                    PlaceNode("n" + p, _nodesX[p], _zt, lit && probed, picked);
                    _nodeHits.Add(new Vector2(_nodesX[p], _zt));
                    ShowLabel("nl" + p, NodeName(p), L(_nodesX[p], 0.75f, _zt), lit ? Purple : Ink, 1.15f, false);
                }
            }
            // An open-ended element is drawn right of the right rail with a ring marking the open
            // end. It is dimmed, and its label gets the dangling suffix.
            if (_cur.dangling != null && !_swap) {
                var dk = _cur.dangling; float px = _xr + 1.75f;
                Wire(_xr, _zt, px, _zt);
                PlaceRes("r:" + dk, dk, _xr + 0.95f, _zt, 0.90f, 1f, Val(dk), false, true, _sel == dk);
                _resHits.Add(new ResHit { key = dk, x = _xr + 0.95f, z = _zt, len = 0.90f, alpha = 1f });
                ShowLabel("rl" + dk, ResLabelText(dk, NameOf(dk), Val(dk), true, st), L(_xr + 0.95f, 0.05f, _zt + 0.60f), Muted, 0.85f, true);
                Ring(_openRing, L(_xr + 1.85f, YW, _zt), 0.48f, Quaternion.identity);
                ShowLabel("open", "খোলা প্রান্ত", L(_xr + 1.95f, 0.45f, _zt - 0.2f), Muted, 0.85f, true);
            }
            if (_cur.ohm) {
                Box(_ohmBody, L(0f, 0.25f, _zb), new Vector3(1.5f, 0.5f, BatR), Quaternion.identity);
                Box(_ohmScreen, L(0f, 0.52f, _zb - 0.05f), new Vector3(1.1f, 0.04f, 0.45f), Quaternion.identity);
                ShowLabel("bat", "ওহমমিটার\n" + N(_req) + " Ω", L(0f, BatR, _zb), Field, 1f, true);
            } else {
                Seg(_batBody, L(-0.75f, 0.36f, _zb), L(0.75f, 0.36f, _zb), 0.32f);
                Seg(_batBand, L(-0.745f, 0.36f, _zb), L(-0.295f, 0.36f, _zb), 0.325f);
                Seg(_batNub, L(-0.89f, 0.36f, _zb), L(-0.75f, 0.36f, _zb), 0.10f);
                Seg(_batLegA, L(-0.92f, 0.36f, _zb), L(-0.92f, YW, _zb), 0.055f);
                Seg(_batLegB, L(BatR, 0.36f, _zb), L(BatR, YW, _zb), 0.055f);
                ShowLabel("bat", (_cur.house ? "বিদ্যুৎ লাইন · " : "ব্যাটারি · ") + N(Val("V")) + " V", L(0f, 0.05f, _zb + 0.85f), Ink, 1f, true);
            }
            if (close) {
                Box(_swBase, L(SwX, 0.04f, _zb), new Vector3(0.95f, 0.08f, 0.42f), Quaternion.identity);
                Seg(_swPostA, L(-2.9f, 0.05f, _zb), L(-2.9f, 0.25f, _zb), 0.07f);
                Seg(_swPostB, L(-2.3f, 0.05f, _zb), L(-2.3f, 0.25f, _zb), 0.07f);
                // A closed switch lies flat at angle 0, and an open one is raised 0.75 radians.
                float ang = _sw ? 0f : 0.75f;
                Vector3 here = L(-2.9f, 0.23f, _zb);
                Vector3 tip = here + new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0) * 0.66f;
                Seg(_lever, here, tip, 0.04f); Ball(_knob, tip, 0.07f);
                SetColor(_knobMat, _sw ? Field : Pos);
                ShowLabel("sw", _sw ? "সুইচ অন" : "সুইচ অফ", L(SwX, 0.05f, _zb + 0.75f), _sw ? Field : Pos, 0.85f, true);
            }
            if (_cur.fuse) {
                Seg(_fuseGlass, L(1.39f, YW, _zb), L(2.01f, YW, _zb), 0.16f);
                Seg(_fuseCapA, L(1.27f, YW, _zb), L(1.39f, YW, _zb), 0.17f);
                Seg(_fuseCapB, L(2.01f, YW, _zb), L(2.13f, YW, _zb), 0.17f);
                if (_fuseOk) {
                    Seg(_fuseWire, L(1.39f, YW, _zb), L(2.01f, YW, _zb), 0.018f);
                    // Glow of the intact fuse wire grows with the ratio of current to the rating
                    // F, clamped to 0..1; the 0.1 floor avoids dividing by zero. For I=1 and F=2
                    // the factor is 0.3+0.45=0.75.
                    SetEmission(_fuseWireMat, new Color(1f, 0.63f, 0.13f) * (0.3f + 0.9f * Mathf.Clamp01((float)(st.I / Math.Max(0.1, Val("F"))))));
                } else {
                    Seg(_fuseBrokenA, L(1.4f, 0.12f, _zb), L(1.6f, 0.21f, _zb), 0.018f);
                    Seg(_fuseBrokenB, L(1.8f, 0.09f, _zb), L(2f, 0.18f, _zb), 0.018f);
                    float ts = Time.time * 4f;
                    // Sparks circle the fuse position. Each is visible while its sine stays above
                    // -0.2, and a size of 0 hides it.
                    for (int k = 0; k < _sparks.count; k++) {
                        float ph = k * 0.8f + ts;
                        bool on = Mathf.Sin(Time.time * 20f + k * 2.3f) > -0.2f;
                        SetDot(_sparks, k, L(FuseX + Mathf.Cos(ph) * 0.18f, 0.2f + Mathf.Sin(ph * 1.3f) * 0.12f, _zb + Mathf.Sin(ph) * 0.12f), on ? 0.03f : 0f);
                    }
                    ShowDots(_sparks);
                }
                string fuseName = _cur.house ? "MCB" : "ফিউজ";
                ShowLabel("fuse", _fuseOk ? fuseName + " " + N(Val("F")) + " A" : (_cur.house ? "MCB পড়ে গেছে" : "ফিউজ গলে গেছে! ক্লিক করে বদলাও"), _cur.house ? L(1.95f, 0.05f, _zb + BatR) : L(FuseX, 0.62f, _zb), _fuseOk ? Muted : Pos, 0.85f, true);
            }
            if (!_cur.ohm) {
                // Full scale is 1.5 times _i, so the needle sits at two thirds for that current.
                // If _i is not positive, full scale falls back to 1.
                double full = _i > 0 ? _i * 1.5 : 1.0;
                PlaceMeter(_amm, AmmX, _zb, (float)(st.I / full), "A", Short(full));
                ShowLabel("amm", "A · " + N(st.I) + " A", L(AmmX, 1f, _zb), Field, 1f, true);
            }
            // The voltmeter or ohmmeter spans nodes _p1 to _p2, and is drawn only before the merge
            // (s2<0.5) and when both indices are within _nodesX.
            if (!_cur.ohm && !_swap && s2 < 0.5f && _nodesX.Count > Math.Max(_p1, _p2)) {
                float x1 = _nodesX[_p1], x2 = _nodesX[_p2], midx = (x1 + x2) / 2;
                bool isR = _meter == "R" && !_cur.house;
                bool rl = isR && _sw;
                var c = isR ? Gold : Purple;
                SetColor(_vm.ringMat, c); SetColor(_leadMat, c);
                string txt;
                if (isR) {
                    // Resistance is the sum of _els[_p1] up to _els[_p2-1], and is 0 when
                    // _p1>=_p2. The needle reads 1-1/(1+R/10), so R=10 Ω points halfway. With the
                    // switch on it stays at zero and a warning is shown.
                    double R = 0; for (int t = _p1; t < _p2; t++) R += _els[t].R;
                    PlaceMeter(_vm, midx, 0.45f, rl ? 0f : 1f - Mathf.Clamp01(1f / (1f + (float)R / 10f)), "Ω", "∞");
                    txt = rl ? "Ω · আগে সুইচ অফ করো!\nচালু বর্তনীতে রোধ মাপা যায় না" : "Ω · R(" + NodeName(_p1) + NodeName(_p2) + ") = " + N(R) + " Ω";
                } else {
                    // The voltage reading is zero while the circuit is off. Its scale is _vs,
                    // floored at 1e-6.
                    double v = st.on ? _vp : 0;
                    PlaceMeter(_vm, midx, 0.45f, (float)(v / Math.Max(0.000001, _vs)), "V", Short(_vs));
                    txt = "V · V(" + NodeName(_p1) + NodeName(_p2) + ") = " + N(v) + " V";
                }
                // The leads run from either side of the meter at depth 0.45 to each probed node
                // post.
                Seg(_leads[0], L(midx - 0.45f, 0.25f, 0.45f), L(x1, 0.25f, 0.45f), 0.025f);
                Seg(_leads[1], L(x1, 0.25f, 0.45f), L(x1, 0.34f, _zt + 0.05f), 0.025f);
                Seg(_leads[2], L(midx + 0.45f, 0.25f, 0.45f), L(x2, 0.25f, 0.45f), 0.025f);
                Seg(_leads[3], L(x2, 0.25f, 0.45f), L(x2, 0.34f, _zt + 0.05f), 0.025f);
                ShowLabel("vm", txt, L(midx, 1f, 0.45f), c, 1f, true);
                _vmShown = true; _vmAt = new Vector2(midx, 0.45f);
            }
            if (_cur.ground) {
                for (int k = 0; k < 3; k++) Box(_gnd[k], L(_xr, 0.02f, _zb + 0.35f + k * 0.12f), new Vector3(0.5f - k * 0.14f, 0.04f, 0.06f), Quaternion.identity);
                Seg(_gnd[3], L(_xr, YW, _zb), L(_xr, 0.02f, _zb + 0.35f), 0.055f);
                ShowLabel("gnd", "D (ভূমি, 0 V)", L(_xr + 0.2f, 0.05f, _zb + 0.95f), Muted, 0.85f, true);
            }
            // _flow grows 1.1 per second while current flows, and this drives the electron phase
            // in FlowElectrons.
            if (st.on && st.I > 0) {
                _flow += 1.1f * Time.deltaTime; FlowElectrons();
                this.Arrow(_curShaft, _curHead, L(_xl - 0.45f, YW, 1f), L(_xl - 0.45f, YW, -0.4f));
                ShowLabel("cur", "প্রচলিত প্রবাহ", L(_xl - 0.5f, 0.1f, 1.35f), Cur, 0.85f, true);
            }
            if (_playing) ShowLabel("phase", PhaseText(st.p), L(0f, 0.05f, _zb + 1.6f), Ink, 1f, true);
            if (_pick >= 0) ShowLabel("hint", "ভোল্টমিটারের দ্বিতীয় প্রান্তের জন্য আরেকটি বিন্দুতে ক্লিক করো", L(0f, 0.05f, _zb + 2.1f), Purple, 0.85f, true);

            // Parts and labels not used in this pass are hidden, and every flag is reset for the
            // next pass.
            foreach (var p in _parts) {
                if (!p.used && p.go.activeSelf) p.go.SetActive(false);
                p.used = false;
            }
            for (int i = 0; i < _labelCount; i++) {
                var s = _labels[i];
                if (!s.used && s.root.gameObject.activeSelf) s.root.gameObject.SetActive(false);
                s.used = false;
            }
        }
        /// <summary>
        /// Adding the new list to _paths registers it with FlowElectrons' loop, and each path needs
        /// a matching _pathShare entry.
        /// </summary>
        List<Vector2> NewPath() { var l = new List<Vector2>(); _paths.Add(l); return l; }
        void FlowElectrons() {
            _paths.Clear(); _pathShare.Clear();
            // c1 runs from the battery's left end up to the top-left corner, and c2 runs from the
            // top-right corner down to the battery's right end.
            var c1 = new[] { new Vector2(BatL, _zb), new Vector2(_xl, _zb), new Vector2(_xl, _zt) };
            var c2 = new[] { new Vector2(_xr, _zt), new Vector2(_xr, _zb), new Vector2(BatR, _zb) };
            // With parallel groups, the stem stops at each group's start. Every branch with
            // positive share becomes its own loop path, and a new stem starts at the group's end,
            // so stems and branches alternate in _paths.
            if (!_swap && HasP()) {
                var stem = NewPath(); stem.AddRange(c1);
                for (int e = 0; e < _els.Count && e < _elX0.Count; e++) {
                    var E = _els[e]; if (!E.par) continue;
                    float ex0 = _elX0[e], ex1 = _elX1[e];
                    stem.Add(new Vector2(ex0, _zt));
                    _pathShare.Add(1); // main trunk carries full current
                    for (int j = 0; j < E.br.Count; j++) {
                        var br = E.br[j];
                        if (br.share <= 0) continue;
                        float bz = _zt - j * _gz;
                        var path = NewPath();
                        path.Add(new Vector2(ex0, _zt)); path.Add(new Vector2(ex0, bz)); path.Add(new Vector2(ex1, bz)); path.Add(new Vector2(ex1, _zt));
                        _pathShare.Add((float)br.share);
                    }
                    stem = NewPath(); stem.Add(new Vector2(ex1, _zt));
                }
                stem.AddRange(c2); _pathShare.Add(1);
            } else {
                var p = NewPath(); p.AddRange(c1); p.AddRange(c2); _pathShare.Add(1);
            }
            // Dots are pushed 0.10 units toward the camera so they draw in front of the wires.
            var off = _stage.InverseTransformDirection(_cam.transform.position - _stage.position).normalized * 0.10f;
            int idx = 0;
            for (int pi = 0; pi < _paths.Count && pi < _pathShare.Count; pi++) {
                var pts = _paths[pi];
                float total = 0;
                for (int t = 1; t < pts.Count; t++) total += Vector2.Distance(pts[t - 1], pts[t]);
                if (total <= 0) continue;
                // Dots are spaced about 0.42 units apart, so a path of length 2.1 gets 5 dots. The
                // pool size caps the total across all paths.
                int n = Mathf.Max(1, Mathf.RoundToInt(total / 0.42f));
                for (int k = 0; k < n && idx < _electrons.count; k++) {
                    // Dots are spread evenly along the path and shifted back by _flow times the
                    // path's share, wrapped into 0..total. Branches with a smaller share therefore
                    // move more slowly.
                    float d = Mathf.Repeat(k * total / n - _flow * _pathShare[pi], total);
                    var p = Along(pts, d);
                    SetDot(_electrons, idx++, L(p.x, YW, p.y) + off, electronSize);
                }
            }
            // Pool entries not used this pass get size 0.
            for (int k = idx; k < _electrons.count; k++) SetDot(_electrons, k, Vector3.zero, 0);
            ShowDots(_electrons);
        }
        /// <summary>
        /// Returns the point at distance d along the polyline, and the last segment absorbs any
        /// overshoot. For (0,0),(1,0),(1,2) and d=1.5 the first segment uses 1, which leaves 0.5
        /// into the second, giving (1,0.5).
        /// </summary>
        static Vector2 Along(List<Vector2> pts, float d) {
            for (int q = 1; q < pts.Count; q++) {
                float seg = Vector2.Distance(pts[q - 1], pts[q]);
                if (d <= seg || q == pts.Count - 1) return Vector2.Lerp(pts[q - 1], pts[q], seg > 0 ? Mathf.Min(1f, d / seg) : 0f);
                d -= seg;
            }
            return pts[pts.Count - 1];
        }
        /// <summary>
        /// Intersects a world ray with the horizontal plane at height y in stage space. It fails
        /// for rays parallel to the plane or pointing away from it. The z value is negated so it
        /// compares directly with layout depths such as _zb.
        /// </summary>
        bool PlaneHit(Ray ray, float y, out float x, out float z) {
            x = 0; z = 0;
            Vector3 o = _stage.InverseTransformPoint(ray.origin), dd = _stage.InverseTransformDirection(ray.direction);
            if (Mathf.Abs(dd.y) < 0.00001f) return false;
            float u = (y - o.y) / dd.y;
            if (u < 0) return false;
            var p = o + dd * u;
            x = p.x; z = -p.z;
            return true;
        }
        /// <summary>
        /// A click counts only if the press started off any UI element, for the mouse and the first
        /// touch, and the release lands within 12 pixels. Hits are then tried in this order:
        /// switch, fuse reset, battery popup, meter popup, nodes, resistors; a miss closes the
        /// popup.
        /// </summary>
        void HandleClick() {
            if (!_cam) return;
            if (Input.GetMouseButtonDown(0)) {
                _pressed = !EventSystem.current || (!EventSystem.current.IsPointerOverGameObject() && (Input.touchCount <= 0 || !EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)));
                _pressAt = Input.mousePosition;
            }
            if (!Input.GetMouseButtonUp(0) || !_pressed) return;
            _pressed = false;
            if (((Vector2)Input.mousePosition - _pressAt).magnitude > 12f) return;
            Vector2 sp = Input.mousePosition;
            var ray = _cam.ScreenPointToRay(sp);
            if (!PlaneHit(ray, YW, out float x, out float z)) { ClosePop(); return; }
            if (!_cur.ohm && !_cur.house && Mathf.Abs(x - SwX) < 0.55f && Mathf.Abs(z - _zb) < 0.45f) { _sw = !_sw; ClosePop(); Changed(); return; }
            if (_cur.fuse && Mathf.Abs(x - FuseX) < 0.5f && Mathf.Abs(z - _zb) < 0.35f) { _fuseOk = true; ClosePop(); Changed(); return; }
            if (!_cur.ohm && x > -1.05f && x < 0.95f && Mathf.Abs(z - _zb) < 0.5f) { OpenBatteryPop(sp); return; }
            if (_vmShown && Mathf.Abs(x - _vmAt.x) < 0.5f && Mathf.Abs(z - _vmAt.y) < 0.4f && !_cur.house) { OpenMeterPop(sp); return; }
            if (!_swap && !_cur.ohm) {
                // First click picks a node. A second, different node becomes the probe pair and
                // clears the pick, and clicking the picked node again cancels it. Any node click
                // resets _stageStep to 0 unless playback is running.
                for (int i = 0; i < _nodeHits.Count; i++) if (Vector2.Distance(new Vector2(x, z), _nodeHits[i]) <= 0.4f) {
                    ClosePop(); if (_stageStep != 0 && !_playing) _stageStep = 0;
                    if (_pick < 0) _pick = i;
                    else if (_pick != i) { _probeA = _pick; _probeB = i; _pick = -1; Changed(); }
                    else _pick = -1;
                    return;
                }
            }
            if (!_swap) {
                // Hit boxes reach 0.12 past each end and 0.35 in depth, and faded resistors stay
                // clickable. The first match in _resHits wins: house mode toggles the appliance,
                // and other modes open the resistor popup.
                foreach (var r in _resHits)
                    if (Mathf.Abs(x - r.x) <= r.len / 2 + 0.12f && Mathf.Abs(z - r.z) <= 0.35f) {
                        if (_stageStep != 0 && !_playing) _stageStep = 0;
                        if (_cur.house) ToggleApp(r.key); else OpenResPop(r.key, sp);
                        return;
                    }
            }
            ClosePop();
        }
    }
}
