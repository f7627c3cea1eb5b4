/*
 * Runs a galvanic cell demonstration: a per-frame update turns the wire and salt-bridge switches
 * into a simulated charge build-up, current and reaction progress, then animates electrons, bridge
 * ions, dissolving and depositing metal ions, rod sizes and liquid colours from those values. The
 * update shares its state fields with the two builders here, which create the control panel, the
 * info pane, its meters and the two-question salt bridge quiz that the update ticks and refreshes.
 * Two small helpers at the end reset the guide overlay. Readouts and the status tip are refreshed
 * only five times a second, while motion runs every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Per-frame step. Flow, charge build-up (_gvQ), current (_gvI) and progress (_gvP, 0 to 1)
        /// are updated first, and every visual below reads them.
        /// </summary>
        private void UpdateGv(float dt0)
        {
            if (!_gvRoot) return;
            float dt = dt0;
            _gvClk += dt;
            QTick(_gvBrQ, dt0);
            // Flow is all-or-nothing. It is 1 only while the wire is connected, the two rods are
            // different metals, and the reactants are not used up.
            float flow = _gvOn && !GvSame && _gvP < 1f ? 1f : 0f;
            int i;
            // Iterates backwards so RemoveAt does not skip the next entry. An entry that holds
            // neither a moving element nor a label is dropped.
            for (i = _gvFl.Count - 1; i >= 0; i--)
            {
                GvFloat f = _gvFl[i];
                if (f.e)
                {
                    // Speed 1.1 per second means the move from a to b takes about 0.91 s before
                    // the object is destroyed.
                    f.u += dt * 1.1f;
                    float q = Mathf.Min(1f, f.u);
                    f.e.transform.localPosition = Vector3.Lerp(f.a, f.b, q);
                    if (q >= 1f) { Zap(f.e.gameObject); _gvFl.RemoveAt(i); }
                }
                else if (f.l)
                {
                    f.u += dt * 0.5f;
                    Vector3 p = f.l.transform.localPosition;
                    p.y = f.y0 + f.u * 0.4f;
                    f.l.transform.localPosition = p;
                    // A label rises 0.4 units over 2 s. It stays opaque until u reaches 0.7, then
                    // fades linearly to 0 at u = 1; for example, u = 0.85 gives alpha 0.5.
                    f.l.alpha = f.u < 0.7f ? 1f : Mathf.Max(0f, 1f - (f.u - 0.7f) / 0.3f);
                    if (f.u >= 1f) { Zap(f.l.gameObject); _gvFl.RemoveAt(i); }
                }
                else _gvFl.RemoveAt(i);
            }
            int k;
            // Both imbalance markers become fully visible once _gvQ reaches about 0.77. The sine
            // term pulses them between 75% and 100% of that alpha.
            for (k = 0; k < 2; k++) if (_gvImb[k]) _gvImb[k].alpha = Mathf.Clamp01(_gvQ * 1.3f) * (0.75f + 0.25f * Mathf.Sin(_clock * 6f));
            if (_gvOn) _gvTOn += dt;
            // Charge builds only when current flows with no bridge, at 0.55 per second, so it goes
            // from 0 to full in about 1.8 s. A bridge drains it at 1.5 per second, and an open
            // wire drains it at 0.3 per second.
            if (flow > 0f && !_gvBrOn) _gvQ = Mathf.Min(1f, _gvQ + dt * 0.55f);
            if (_gvBrOn) _gvQ = Mathf.Max(0f, _gvQ - dt * 1.5f);
            if (!_gvOn) _gvQ = Mathf.Max(0f, _gvQ - dt * 0.3f);
            // The current is reduced by the charge build-up and tapers linearly to zero over the
            // last 10% of progress. For example, _gvQ = 0.2 and _gvP = 0.95 give 1 × 0.8 × 0.5 =
            // 0.4.
            _gvI = flow * (1f - _gvQ) * (_gvP > 0.9f ? (1f - _gvP) / 0.1f : 1f);
            // The voltage and reaction answer for this metal pair is revealed after the wire has
            // been on for more than 1.3 s, once per key in _gvDone.
            if (_gvOn && _gvTOn > 1.3f && !_gvDone.Contains(GvKey)) GvReveal();
            // Progress advances only while the bridge is in place. At full current it takes 50 s,
            // or about 7 s in fast mode, plus extra time from the taper near the end.
            if (_gvI > 0f && _gvBrOn) _gvP = Mathf.Min(1f, _gvP + dt * 0.02f * _gvI * (_gvFast ? 7f : 1f));

            // Electrons travel along the wire in the direction set by which side is the anode.
            // They are hidden when the current is at or below 0.02.
            float dDir = GvAn == 1 ? -1f : 1f;
            var show = _gvI > 0.02f;
            for (i = 0; i < _gvDots.Count; i++)
            {
                // _gvDotS is a distance along _gvWire, advanced at 1.6 units per second times the
                // current.
                _gvDotS[i] += dt * 1.6f * _gvI * dDir;
                _gvDots[i].transform.localPosition = Along(_gvWire, _gvDotS[i], out _);
                _gvDots[i].gameObject.SetActive(show);
            }
            // The bulb, filament and glow all scale with current times GvBright(). Zero current
            // leaves the filament grey and the glow transparent.
            float glBr = GvBright();
            Tint(_gvBulb, Hex("fff3bf", 0.35f + 0.4f * _gvI * glBr), Hex("ffd43b", 1f) * (1.6f * _gvI * glBr * glowStrength));
            Tint(_gvFil, Color.Lerp(Hex("5c5f66", 1f), Hex("ffa94d", 1f), _gvI * glBr), Hex("ffa94d", 1f) * (2f * _gvI * glBr));
            if (_gvGlow) TintColor(_gvGlow.GetComponent<MeshRenderer>(), new Color(1f, 0.83f, 0.23f, 0.85f * _gvI * glBr * glowStrength));

            for (i = 0; i < _gvBrIons.Count; i++)
            {
                EIon e = _gvBrIons[i];
                if (!e.t) continue;
                if (show && _gvBrOn && !GvSame)
                {
                    // K ions head toward the cathode side and the other bridge ions toward the
                    // anode side. rr picks the sign of travel along _gvBrPath from which index
                    // holds that electrode.
                    float rr = e.k == "K" ? (GvCa == 1 ? 1f : 0f) : (GvAn == 1 ? 1f : 0f);
                    _gvBrS[i] += dt * 0.12f * _gvI * (rr > 0.5f ? 1f : -1f);
                    // An ion that runs past either end of the path is put back at the middle
                    // (0.5).
                    if (_gvBrS[i] > 1f || _gvBrS[i] < 0f) _gvBrS[i] = 0.5f;
                }
                // The stored fraction is clamped and scaled by the path length, so each ion always
                // sits on the bridge path.
                e.t.localPosition = Along(_gvBrPath, Mathf.Clamp01(_gvBrS[i]) * GvBrLen(), out _);
            }

            if (!GvSame)
            {
                // Metal dissolution into liquor
                int an = GvAn, ca = GvCa;
                float[] ox = { -GvX, GvX };
                // Target number of cations left on the cathode side. It shrinks from 7 toward 0 as
                // progress rises; for example, _gvP = 0.3 gives round(4.9) = 5.
                int left = Mathf.RoundToInt(7f * (1f - _gvP));
                // Each surplus cation is sent to the cathode rod to deposit, and a new anode ion
                // is spawned in exchange. Per step, as many ions move as the target dropped by.
                while (_gvSide[ca].Count > left)
                {
                    int j = Random.Range(0, _gvSide[ca].Count);
                    EIon go = _gvSide[ca][j];
                    _gvSide[ca].RemoveAt(j);
                    _gvMv.Add(new GvMove
                    {
                        m = go,
                        from = go.t.localPosition,
                        to = new Vector3(ox[ca] + (Random.value < 0.5f ? -0.25f : 0.25f), Rnd(0.35f, 1.65f), Rnd(-0.06f, 0.06f))
                    });
                    EIon n = MakeIon(_gvIons, GvA.k, 2.6f);
                    n.t.localPosition = new Vector3(ox[an] + (Random.value < 0.5f ? -0.25f : 0.25f), Rnd(0.4f, 1.7f), 0f);
                    // The new ion gets a random sideways drift of ±0.3. GvWander below moves it
                    // each frame.
                    n.v = new Vector3((Random.value < 0.5f ? -1f : 1f) * 0.3f, 0f, 0f);
                    Realize(n.t);
                    _gvSide[an].Add(n);
                    GvFloatText(0, ox[an], n.t.localPosition.y, GvA.k + " → " + GvIon(GvA) + " + " + N(GvA.z) + "e<sup>−</sup>");
                    // With the bridge in, each exchange also adds a K ion on the cathode side and
                    // a Cl ion on the anode side, each capped at 4 per side.
                    if (_gvBrOn)
                    {
                        var key = new KeyValuePair<int, string>[] { new KeyValuePair<int, string>(ca, "K"), new KeyValuePair<int, string>(an, "Cl") };
                        int ii;
                        for (ii = 0; ii < key.Length; ii++)
                        {
                            KeyValuePair<int, string> kk = key[ii];
                            if (_gvBrIn[kk.Key].Count < 4)
                            {
                                EIon br = MakeIon(_gvIons, kk.Value, 2.4f);
                                br.t.localPosition = new Vector3(kk.Key == 1 ? 1.75f : -1.75f, 0.9f, -0.55f);
                                br.v = new Vector3(kk.Key == 1 ? 0.4f : -0.4f, 0f, 0.2f);
                                _gvBrIn[kk.Key].Add(br);
                            }
                        }
                    }
                }
                // Queued deposit moves run backwards so removal is safe. Entries whose ion or
                // transform is gone are dropped first.
                for (i = _gvMv.Count - 1; i >= 0; i--)
                {
                    GvMove s = _gvMv[i];
                    if (s.m == null || !s.m.t) { _gvMv.RemoveAt(i); continue; }
                    // Each move takes about 0.67 s with eased interpolation. On arrival the ion
                    // shows the reduction text, loses its label, and is restyled as a small piece
                    // of cathode metal.
                    s.u += dt * 1.5f;
                    float q = Mathf.Min(1f, s.u);
                    s.m.t.localPosition = Vector3.Lerp(s.from, s.to, Smooth(q));
                    if (q >= 1f)
                    {
                        // Deposit
                        GvFloatText(1, s.m.t.localPosition.x, s.m.t.localPosition.y, GvIon(GvC) + " + " + N(GvC.z) + "e<sup>−</sup> → " + GvC.k);
                        Transform lbl = s.m.t.Find("Ion Label");
                        if (lbl) lbl.gameObject.SetActive(false);
                        if (s.m.b)
                        {
                            s.m.b.sharedMaterial = GvMetalMat(GvC);
                            s.m.b.transform.localScale = Vector3.one * 0.2f;
                        }
                        _gvDeps.Add(s.m.t);
                        _gvMv.RemoveAt(i);
                    }
                }
                // At full progress the anode rod's width and depth shrink by 45% and the cathode's
                // grow by 25%. The height stays at 2.9.
                if (_gvRod[an]) _gvRod[an].transform.localScale = new Vector3(0.42f * (1f - 0.45f * _gvP), 2.9f, 0.16f * (1f - 0.45f * _gvP));
                if (_gvRod[ca]) _gvRod[ca].transform.localScale = new Vector3(0.42f * (1f + 0.25f * _gvP), 2.9f, 0.16f * (1f + 0.25f * _gvP));
                // The cathode solution's alpha blends from its own value down to 0.12 as its ions
                // deposit, while the anode solution gains up to 0.1 alpha.
                if (_gvBk[ca] != null) TintColor(_gvBk[ca].liquid, Hex(ColorUtility.ToHtmlStringRGB(GvC.liq), GvC.liqA * (1f - _gvP) + 0.12f * _gvP));
                if (_gvBk[an] != null) TintColor(_gvBk[an].liquid, Hex(ColorUtility.ToHtmlStringRGB(GvA.liq), GvA.liqA + 0.1f * _gvP));
            }

            // Index 0 is the left beaker at -GvX and index 1 is the right at +GvX. Every ion list
            // on each side wanders around its beaker centre every frame.
            for (int s = 0; s < 2; s++)
            {
                float ox = s == 0 ? -GvX : GvX;
                foreach (EIon io in _gvSide[s]) GvWander(io, ox, dt);
                foreach (EIon io in _gvAni[s]) GvWander(io, ox, dt);
                foreach (EIon io in _gvBrIn[s]) GvWander(io, ox, dt);
            }
            // The readouts below are throttled to once every 0.2 s; the early return skips only
            // them.
            _gvAcc += dt;
            if (_gvAcc < 0.2f) return;
            _gvAcc = 0f;
            bool seen = _gvDone.Contains(GvKey);
            // The voltage reads "?" until this pair's key is in _gvDone. The meter is scaled
            // against 3.2 V.
            SetLabel(_gvVolt3D, (seen ? PowerContent.B1(GvVolt) : "?") + " V", Hex("ffe066", 1f));
            SetMeter(_gvMV, GvVolt / 3.2f, seen ? PowerContent.B1(GvVolt) + " V" : "?");
            // Mass readouts go from 100% to 60% for the anode and to 138% for the cathode, on a
            // meter whose full scale is 140%. They are mapped to left and right by which side is
            // the anode.
            float m1 = 100f - 40f * _gvP;
            float m2 = 100f + 38f * _gvP;
            float s1 = GvSame ? 100f : (GvAn == 0 ? m1 : m2);
            float s2 = GvSame ? 100f : (GvAn == 1 ? m1 : m2);
            SetMeter(_gvM1, s1 / 140f, PowerContent.Bn(Mathf.RoundToInt(s1)) + "%");
            SetMeter(_gvM2, s2 / 140f, PowerContent.Bn(Mathf.RoundToInt(s2)) + "%");
            SetMeter(_gvMQa, _gvQ, BnPct(_gvQ));
            SetMeter(_gvMQc, _gvQ, BnPct(_gvQ));
            SetMeter(_gvMI, _gvI, BnPct(_gvI));
            // The status checks run in priority order: open wire, current above 0.05, same metals,
            // charge above 0.8, reactants used up, otherwise no flow.
            string status;
            if (!_gvOn) status = "তার খোলা";
            else if (_gvI > 0.05f) status = "বিদ্যুৎ চলছে";
            else if (GvSame) status = "প্রবাহ নেই";
            else if (_gvQ > 0.8f) status = "আধান জমে প্রবাহ বন্ধ";
            else if (_gvP >= 1f) status = "বিক্রিয়ক শেষ";
            else status = "প্রবাহ নেই";
            // The tip shows the cell notation, left metal | ion ‖ ion | right metal, followed by
            // the status.
            ShowTip("<b>" + GvLm.k + " | " + GvIon(GvLm) + " ‖ " + GvIon(GvRm) + " | " + GvRm.k + "</b> · " + status);
        }

        /// <summary>
        /// Calls Along only to read the total path length through its out parameter. The 0.999
        /// factor keeps a fully advanced bridge ion just inside the path end.
        /// </summary>
        private float GvBrLen()
        {
            float len;
            Along(_gvBrPath, 0f, out len);
            return len * 0.999f;
        }

        /// <summary>
        /// Builds the galvanic controls: two metal pickers, the anode and cell-reaction questions,
        /// and the action buttons. The root is stored in _ctrlRoots[0].
        /// </summary>
        private void BuildGvControls(Transform content)
        {
            RectTransform c = VBox(content, 10, "Galvanic Panel");
            string[] names = new string[GvMetals.Length];
            // Each pill label is the metal's k followed by its n in parentheses, in GvMetals
            // order. The picked index is passed to GvSelect with side 0 for left and 1 for right.
            for (int i = 0; i < names.Length; i++) names[i] = GvMetals[i].k + " (" + GvMetals[i].n + ")";
            _gvLPills = Choices(c, "বাঁ দণ্ডের ধাতু", names, 15f, k => GvSelect(0, k), out _gvLBox);
            _gvRPills = Choices(c, "ডান দণ্ডের ধাতু", names, 15f, k => GvSelect(1, k), out _gvRBox);
            _gvAsk = MakeAsk(c, "Anode Ask", 3, GvPickOpt);
            NoteCard(c, out _gvMsg);
            _gvRxAsk = MakeAsk(c, "Cell Reaction Ask", 3, GvRxPick);
            NoteCard(c, out _gvRxMsg);
            Pause(c);
            _gvSw = ActionButton("তার জুড়ে দিন", GvToggleWire);
            _gvBrBtn = ActionButton("লবণ সেতু সরান", GvToggleBridge);
            // Fast mode only multiplies the progress rate in UpdateGv. GvUI is called so the
            // button reflects the new state.
            _gvFastBtn = ActionButton("দ্রুত চালান", () => { _gvFast = !_gvFast; GvUI(); });
            _gvNew = ActionButton("নতুন কোষ", () => { GvBuild(); Note(_gvMsg, "নতুন কোষ, দণ্ড আর দ্রবণ আবার শুরুর মতো।", 0); });
            _ctrlRoots[0] = c.gameObject;
        }

        /// <summary>
        /// Builds the info pane into _panes[0]. It creates the meters that UpdateGv writes and the
        /// _gvBrQ quiz flow that UpdateGv passes to QTick.
        /// </summary>
        private void BuildGvInfo(Transform content)
        {
            RectTransform c = VBox(content, 12, "Galvanic Info");
            InfoHeader(c, "৮.৪ · Galvanic cell", PowerContent.PartTags[0], "দুই ধাতু বেছে নিজের কোষ বানাও");
            RectTransform rule = InfoBlock(c, "Rule");
            InfoText(rule, "তড়িৎ রাসায়নিক সারিতে <b>ওপরের (বেশি সক্রিয়) ধাতু অ্যানোড</b>, নিচের ধাতু ক্যাথোড। গ্যালভানিক কোষে অ্যানোড <b>ঋণাত্মক (−)</b>, ক্যাথোড <b>ধনাত্মক (+)</b>; তবু অ্যানোডে জারণ, ক্যাথোডে বিজারণ।\n<color=#FFD43B>Mg > Zn > Fe > Ni > Pb > Cu > Ag</color>  <color=#AEB4D4>(বাঁ থেকে ডানে সক্রিয়তা কমে)</color>", 16f, CInk, "Body");

            RectTransform cell = Block(c, "Your Cell", "আপনার কোষ");
            // Notation, anode, cathode and cell texts start empty or as "?". They are kept as
            // fields so other code can fill them in.
            _gvNot = InfoText(cell, "", 18f, CYellow, "Notation");
            InfoText(cell, "<color=#FF8787><b>অ্যানোড · জারণ অর্ধবিক্রিয়া</b></color>", 15f, CInk, "Anode Head");
            _gvAn = InfoText(cell, "?", 17f, CInk, "Anode");
            InfoText(cell, "<color=#74C0FC><b>ক্যাথোড · বিজারণ অর্ধবিক্রিয়া</b></color>", 15f, CInk, "Cathode Head");
            _gvCa = InfoText(cell, "?", 17f, CInk, "Cathode");
            InfoText(cell, "<b>কোষ বিক্রিয়া</b>", 15f, CMuted, "Cell Head");
            _gvCell = InfoText(cell, "?", 17f, CYellow, "Cell");
            _gvMV = MakeMeter(cell, "ভোল্টেজ (প্রায়)", Hex("ffd43b", 1f));
            _gvM1 = MakeMeter(cell, "বাঁ দণ্ডের ভর", Hex("ced4da", 1f));
            _gvM2 = MakeMeter(cell, "ডান দণ্ডের ভর", Hex("ced4da", 1f));
            InfoText(cell, "দ্রবণে SO<sub>4</sub><sup>2−</sup> বা NO<sub>3</sub><sup>−</sup> আয়নও আছে (চলে না, শুধু দেখার জন্য)। ভোল্টেজ মানক তড়িৎদ্বার বিভব থেকে আনুমানিক: সারিতে দুই ধাতু যত দূরে, ভোল্টেজ তত বেশি।", 13f, CMuted, "Note");

            RectTransform sb = Block(c, "Salt Bridge", "লবণ সেতু কী করে (চিত্র ৮.০৯)");
            InfoText(sb, "লবণ সেতুতে KCl-এর মতো লবণের জেল থাকে। কোষ চললে অ্যানোডের দ্রবণে ধনাত্মক আয়ন বাড়ে, ক্যাথোডের দ্রবণে ধনাত্মক আয়ন কমে। সেতুর <b>Cl<sup>−</sup> যায় অ্যানোডের দিকে</b>, <b>K<sup>+</sup> যায় ক্যাথোডের দিকে</b>; দুই দ্রবণ নিরপেক্ষ থাকে, তাই বিদ্যুৎ চলতে থাকে।", 16f, CInk, "Body");
            _gvMQa = MakeMeter(sb, "অ্যানোড দ্রবণে বাড়তি +", Hex("ff8787", 1f));
            _gvMQc = MakeMeter(sb, "ক্যাথোড দ্রবণে বাড়তি −", Hex("74c0fc", 1f));
            _gvMI = MakeMeter(sb, "বিদ্যুৎ প্রবাহ", Hex("ffd43b", 1f));
            // A pick on the two-option bridge question is routed to QPick on _gvBrQ. That flow is
            // assigned further down, before the lambda can first run.
            _gvBrAsk = MakeAsk(sb, "Bridge Ask", 2, k => QPick(_gvBrQ, k));
            NoteCard(sb, out _gvBrMsg);

            RectTransform tb = Block(c, "Compare", "টেবিল ৮.০৩: দুই কোষের পার্থক্য");
            GridRow(tb, new[] { "তড়িৎ বিশ্লেষ্য কোষ", "গ্যালভানিক কোষ" }, true, out _);
            GridRow(tb, new[] { "তড়িৎ শক্তি দিয়ে রাসায়নিক বিক্রিয়া ঘটায়", "রাসায়নিক বিক্রিয়া ঘটিয়ে তড়িৎ শক্তি দেয়" }, false, out _);
            GridRow(tb, new[] { "অ্যানোড ধনাত্মক, ক্যাথোড ঋণাত্মক", "অ্যানোড ঋণাত্মক, ক্যাথোড ধনাত্মক" }, false, out _);
            GridRow(tb, new[] { "মৌল উৎপাদন, ইলেকট্রোপ্লেটিং, ধাতু বিশোধন", "ব্যাটারি তৈরি" }, false, out _);
            Memo(c);
            // The two bridge questions. Each chk reads live simulation state, and dock points at
            // the control the learner needs.
            _gvBrQ = NewFlow(_gvBrAsk, _gvBrMsg, "লবণ সেতুর দুটি প্রশ্ন শেষ! এবার ধাতু বদলে নতুন কোষ বানান।", GvUI, new[]
            {
                new Qs
                {
                    // The first check needs current above 0.3 with the bridge in, and _gvBrQ.tA
                    // above 3.
                    q = "কোষ চলার সময় লবণ সেতুর K<sup>+</sup> আয়ন কোন দ্রবণে যাবে?",
                    o = new[] { "ক্যাথোডের দ্রবণে", "অ্যানোডের দ্রবণে" }, c = 0,
                    how = "লবণ সেতু রেখে কোষ চালু করুন, বেগুনি K<sup>+</sup> আর সবুজ Cl<sup>−</sup> দেখুন।",
                    chk = () => _gvI > 0.3f && _gvBrOn && _gvBrQ.tA > 3f, dock = () => new Pill[] { _gvSw },
                    ex = "ক্যাথোডের দ্রবণ থেকে ধনাত্মক আয়ন দণ্ডে জমে চলে যাচ্ছে, তাই সেখানে ঋণাত্মক আধান বাড়তি হয়: K<sup>+</sup> গিয়ে তা পূরণ করে। অ্যানোডের দ্রবণে নতুন ধনাত্মক আয়ন আসছে, তাই সেখানে Cl<sup>−</sup> যায়। দুই দ্রবণ নিরপেক্ষ থাকে।",
                },
                new Qs
                {
                    q = "চলমান কোষ থেকে লবণ সেতু সরিয়ে নিলে কী হবে?",
                    o = new[] { "কিছুক্ষণের মধ্যে বিদ্যুৎ বন্ধ হয়ে যাবে", "আগের মতোই চলবে" }, c = 0,
                    how = "কোষ চালু রেখে \"লবণ সেতু সরান\" চাপুন, ডানের মিটার দেখুন।",
                    chk = () => !_gvBrOn && _gvOn && _gvQ > 0.85f, dock = () => new Pill[] { _gvBrBtn },
                    ex = "সেতু না থাকলে অ্যানোডের দ্রবণে ধনাত্মক আর ক্যাথোডের দ্রবণে ঋণাত্মক আধান জমতে থাকে। এই জমা আধান ইলেকট্রনের প্রবাহকে আটকে দেয়, তাই কিছুক্ষণের মধ্যেই বিদ্যুৎ বন্ধ। সেতু আবার বসালে কোষ চলবে।",
                },
            });
            _panes[0] = c.gameObject;
        }

        /// <summary>
        /// Hides the guide card, mutes the guide, and clears every pointer through PointAll(null,
        /// null).
        /// </summary>
        private void CloseGuide()
        {
            _gClosed = true;
            if (_gCard) _gCard.SetActive(false);
            _gMute = true;
            PointAll(null, null);
        }

        /// <summary>
        /// Empties every guide collection and drops the current tag, so stale targets and halos are
        /// not reused.
        /// </summary>
        private void ClearGuideRefs()
        {
            _gRows.Clear();
            _gOn.Clear();
            _gTargets.Clear();
            _gTagTargets.Clear();
            _gHalos.Clear();
            _gTag = null;
        }
    }
}
