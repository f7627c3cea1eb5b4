/*
 * Runs the heat-change part of the energy lab in two modes that share one energy graph, one store
 * of prediction answers and one per-frame update. BuildHeatStage, BuildHeatControls and
 * BuildHeatInfo create the 3D scene, the side panel and the info pane once, and SetHtMode shows
 * one mode's set and loads its data. In book mode, the chosen reaction and mole count feed HtTotal
 * and HtDeltaT, and HtPlay starts the reactor. While it runs, UpdateHeat moves the graph dot and
 * the thermometer, and the reactor's onDone callback, HtDone, writes the result. In own-numbers
 * mode, the sliders call HtSetOwn, which redraws the graph, thermometer and beaker at once, while
 * UpdateHeat animates the heat waves.
 */
using Object = UnityEngine.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    // ==================================================================
    // ChemEnergyLab — অষ্টম অধ্যায় · রসায়নে শক্তি
    // ==================================================================
    public partial class ChemEnergyLab : MonoBehaviour
    {
        void ClearHeatRefs()
        {
            // Both wave lists are filled in matching order by BuildHeatStage, so they must be
            // cleared together; otherwise a rebuild would append new waves after stale entries and
            // misalign each renderer with its seed.
            _htWaves.Clear(); _htWaveSeed.Clear();
            _htR = null; _htTh = _htTh2 = null; _htBeaker = null;
            _htModes = _htExPills = _htMolPills = null; _htAsk = null;
            _htPlay = _htReset = _htBook1 = _htBook2 = null;
        }

        // ==================================================================
        // ৮.১.২ — তাপোৎপাদী (ΔH −ve) ও তাপহারী (ΔH +ve)
        // ==================================================================
        void BuildHeatStage()
        {
            // Everything for both modes hangs under one root so the stage can be hidden as a
            // whole; the two children hold the book-reaction scene and the own-numbers scene, and
            // SetHtMode toggles them.
            _htRoot = Node("Heat Model", _view, true).transform;
            _htEx = Node("Book Reactions", _htRoot, false).transform;
            _htOwn = Node("Own Numbers", _htRoot, false).transform;

            // বইয়ের বিক্রিয়াগুলো দেখানো একটি স্বচ্ছ কাচের বিকার।
            _htR = MkReactor(_htEx, 2.2f);
            _htR.root.localPosition = new Vector3(-0.7f, 0f, 0f);
            // The reactor calls HtDone when its animation ends, which is what finalises the
            // thermometer, graph and messages in book mode.
            _htR.onDone = HtDone;

            // থার্মোমিটার — ব্যয় হওয়া/সরবরাহ হওয়া তাপ এখানেই বোঝা যায়।
            _htTh = MakeThermo(_htEx, new Vector3(4.1f, -0.3f, 0f));

            // তাপ তৈরি হচ্ছে/শোষিত হচ্ছে দেখাতে চারপাশের জ্যোতি (aura)।
            _htAura = Glow(_htEx, CHot, 8f, "Aura", false);
            _htAura.localPosition = new Vector3(-0.7f, 0f, -0.5f);
            // The renderer is cached so UpdateHeat can retint the aura's alpha each frame without
            // looking it up again.
            _htAuraR = _htAura.GetComponent<MeshRenderer>();

            // "নিজে সংখ্যা বসান" মোডের আলাদা টেবিল, বিকার আর থার্মোমিটার।
            Solid(_htOwn, "Bench", BoxMesh, Wood, new Vector3(0.3f, -1.86f, 0f), new Vector3(5.4f, 0.2f, 2.6f));
            // This beaker's liquid is retinted by HtSetOwn: reddish for ΔH < 0, bluish for ΔH > 0
            // and grey at zero.
            _htBeaker = MakeBeaker(_htOwn, "Beaker", 0.75f, 0.55f, Hex("dee2e6", .5f));
            _htBeaker.g.localPosition = new Vector3(-0.4f, -1.76f, 0f);
            _htTh2 = MakeThermo(_htOwn, new Vector3(2.2f, -0.2f, 0f));

            // তাপ-তরঙ্গ (heat waves) — তাপোৎপাদীতে বাইরে ছড়ায়, তাপহারী-তে ভেতরে আসে
            for (int i = 0; i < 12; i++)
            {
                Transform w = Glow(_htOwn, CHot, .55f, "Heat Wave " + i);
                _htWaves.Add(w.GetComponent<MeshRenderer>());
                // Each seed packs three per-wave numbers: x is a fixed angle spacing the 12 waves
                // evenly around the beaker, y is a random start phase for the in/out cycle, and z
                // is a random phase for the vertical bob in UpdateHeat.
                _htWaveSeed.Add(new Vector3(i / 12f * Mathf.PI * 2f, Rnd(0f, 1f), Rnd(0f, 6f)));
            }

            // বিকারের গায়ে লেখা "বিক্রিয়ার পাত্র"
            Label(_htOwn, "বিক্রিয়ার পাত্র", Color.white, 3.8f, "Beaker Label").transform
                .localPosition = new Vector3(-0.4f, 1.1f, 0f);

            // One shared 3D result label sits under the stage root, so it stays visible in both
            // modes.
            _result3D = ResultLabel(_htRoot, 2.8f, 8f);
        }

        void ResetHeat()
        {
            // Forgets every prediction answer and every reaction marked as seen, then returns to
            // the first reaction, mole option 1 and book mode.
            _htPick.Clear(); _htSeen.Clear();
            _htI = 0; _htMi = 1;
            SetHtMode(0);
        }

        void SetHtMode(int m)
        {
            _htMode = m;
            // Each UI box is null-checked below because the panel may not have been built yet when
            // the mode is first set.
            MarkModes(_htModes, m);

            // বইয়ের সমীকরণ / নিজে সংখ্যা — আলাদা সিন আর আলাদা ইন্টারফেস।
            _htEx.gameObject.SetActive(m == 0);
            _htOwn.gameObject.SetActive(m == 1);
            if (_htExBox) _htExBox.gameObject.SetActive(m == 0);
            if (_htMolBox) _htMolBox.gameObject.SetActive(m == 0);
            if (_htMolInfo) _htMolInfo.gameObject.SetActive(m == 0);
            if (_htOwnBox) _htOwnBox.gameObject.SetActive(m == 1);

            // Clears any result left from the other mode before the new mode writes its own title,
            // tip and note.
            HideResult(); ResultTo3D("", 0);

            if (m == 0)
            {
                SetExtents(4.9f, 2.6f);
                HtLoad(_htI);
            }
            else
            {
                SetExtents(3.2f, 2.5f);
                // The same 50 → 20 pair as the first book example, so own mode opens on an
                // exothermic case that matches the prediction question's numbers.
                HtSetOwn(50f, 20f); // default উদাহরণ: তাপোৎপাদী
                SetTitle("ΔH = H<sub>2</sub> − H<sub>1</sub>", Color.white);
                Note(_htMsg, "স্লাইডার দুটো টেনে দেখুন কখন তাপ বেরোয় আর কখন লাগে।", 0);
                HtAsk(); HtUI();
            }
        }

        /// <summary>
        /// Clamps the mole index so an out-of-range _htMi falls back to the first or last entry
        /// instead of throwing.
        /// </summary>
        float HtMol => HtMoles[Mathf.Clamp(_htMi, 0, HtMoles.Length - 1)];

        // বইয়ের বিক্রিয়াটি বেছে নেওয়া আর তাপমাত্রা ঠিক করা — মোল তাতে ছোঁয় না।
        // ΔH যে kJ/mol, তার মানে এ হিসাব এক মোলের; আট মোল হলে মোট তাপও আট গুণ।
        void HtLoad(int i)
        {
            // Marking the reaction as seen lets HtUI point at a reaction the learner has not yet
            // opened.
            _htI = i; _htSeen.Add(i);
            var d = HtEx[i];
            ReactorLoad(_htR, new Rx { re = d.re, pr = d.pr });
            // Resets to room temperature (25) with the run not finished; HtPlay later computes the
            // real target.
            SetThermo(_htTh, 25f); _htTarget = 25f; _htDone = false;

            MarkChoice(_htExPills, i);
            MarkChoice(_htMolPills, _htMi);

            SetTitle(d.eq, Color.white);
            ShowTip("<b>" + d.eq + "</b>" + (d.lab ? " · <size=85%>দ্রবীভবন, বইয়ের বাইরের উদাহরণ</size>" : ""));
            // Progress 0 places the graph dot on the reactant plateau.
            HtExGraph(0f);
            HtTotal();
            Note(_htMsg, "আগে অনুমান করুন, তারপর \"বিক্রিয়া ঘটান\" চাপুন।", 0);
            HtAsk(); HtUI();
        }

        // মোল বদলালে ΔH বদলায় না, বদলায় মোট তাপ।
        void HtSetMol(int k)
        {
            _htMi = k;
            MarkChoice(_htMolPills, k);
            // If the reaction already ran, it is reloaded so the thermometer and graph restart at
            // the new mole count instead of showing the old result.
            if (_htDone) HtLoad(_htI); // চলে গেলে নতুন মোলে আবার শুরু

            float q = HtTotal();
            Note(_htMsg, "ΔH (kJ/mol) বদলায় না, এটি প্রতি মোলের হিসাব। কিন্তু " + HtMoleNames[k] +
                " বিক্রিয়া হলে মোট তাপ <b>" + EnergyContent.Kj(q) + " kJ</b>। \"বিক্রিয়া ঘটান\" চেপে থার্মোমিটার মিলিয়ে দেখুন।", 0);
            HtUI();
        }

        float HtTotal()
        {
            // Total heat is ΔH per mole times the mole count; for example, ΔH = −50 kJ/mol with 2
            // mol gives −100 kJ.
            var d = HtEx[_htI]; float q = d.dh * HtMol;
            // The mole name has its unit word stripped so the formula prints the number once,
            // followed by its own unit.
            SetText(_htTot, "মোট তাপ = " + HtMoleNames[_htMi].Replace(" মোল", "") + " মোল × (" +
                EnergyContent.Kj(d.dh) + " kJ/mol) = <b>" + EnergyContent.Kj(q) + " kJ</b>");
            return q;
        }

        // তাপমাত্রার পরিবর্তন মোলের সঙ্গে বাড়ে, তবে থার্মোমিটারের পাল্লার
        // (−২৪ থেকে +৩০ ডিগ্রি) বাইরে যায় না।
        float HtDeltaT()
        {
            // A reaction with a given tt (not NaN) uses tt − 25 as its per-mole temperature
            // change. Otherwise the change is derived from ΔH: exothermic gives +|ΔH|/25 capped at
            // 30, and endothermic gives −ΔH/10 capped at 18 in size. For example, ΔH = −500 gives
            // +20 and ΔH = +300 gives −18.
            float c = HtEx[_htI].tt;
            float raw = !float.IsNaN(c)
                ? c - 25f
                : (HtEx[_htI].dh < 0f ? Mathf.Min(30f, Mathf.Abs(HtEx[_htI].dh) / 25f) : -Mathf.Min(18f, HtEx[_htI].dh / 10f));
            // The per-mole change is scaled by the mole count and then clamped. For example, +20
            // per mole at 2 mol would be +40, which is held at +30.
            return Mathf.Clamp(raw * HtMol, -24f, 30f);
        }

        // বইয়ের বিক্রিয়ার ΔH থেকে লেখচিত্রের H<sub>1</sub>, H<sub>2</sub> মানগুলো তৈরি করে।
        void HtExH(out float h1, out float h2)
        {
            var d = HtEx[_htI];
            // For exothermic reactions, H1 = 1.4·|ΔH| so H2 = 0.4·|ΔH| stays positive; for
            // example, ΔH = −50 gives H1 = 70 and H2 = 20. For endothermic reactions, H1 is fixed
            // at 100 and H2 = 100 + ΔH sits above it.
            h1 = d.dh < 0f ? Mathf.Abs(d.dh) * 1.4f : 100f;
            h2 = h1 + d.dh;
        }

        /// <summary>
        /// u is the run's progress from 0 to 1 and only moves the marker dot along the curve.
        /// </summary>
        void HtExGraph(float u) { HtExH(out float a, out float b); HtGraph(a, b, u, "বিক্রিয়ক (H<sub>1</sub>)", "উৎপাদ (H<sub>2</sub>)"); }

        // তিন অংশের মসৃণ রেখা: সমতল অংশ → ঢাল → সমতল অংশ
        static float HtCurve(float x, float r, float p, float top)
        {
            // Flat at r up to x = 0.25, eased up to the hump top by 0.5, eased down to p by 0.72,
            // then flat at p, which gives the reactant plateau, activation hump and product
            // plateau.
            if (x <= 0.25f) return r;
            if (x <= 0.5f) return r + (top - r) * Smooth((x - .25f) / .25f);
            if (x <= 0.72f) return top + (p - top) * Smooth((x - .5f) / .22f);
            return p;
        }

        void HtGraph(float h1, float h2, float u, string lab1, string lab2)
        {
            // The graph exists only after BuildHeatInfo, so earlier calls such as SetHtMode during
            // setup skip drawing.
            if (!_htGraph) return;
            // Both energies are scaled so the larger one lands at 0.8 of the graph's scale, and
            // the 1 floor avoids dividing by zero when both are 0. For example, H1 = 50 and H2 =
            // 20 give scale 62.5, r = 0.70 and p = 0.316.
            float scale = Mathf.Max(new float[] { h1, h2, 1f }) * 1.25f;
            float r = .06f + h1 / scale * .8f, p = .06f + h2 / scale * .8f;
            // The hump rises 0.10 above the higher plateau and is capped at 0.97 so it stays
            // inside the plot; in the 50 → 20 case it tops out at 0.80.
            float bump = Mathf.Min(.97f, Mathf.Max(r, p) + .10f);

            while (_htGraph.series.Count < 1) _htGraph.series.Add(new EnergyGraph.Series());
            var s = _htGraph.series[0];
            s.color = CAccent; s.width = 3f; s.points.Clear();
            for (int i = 0; i <= 60; i++)
            {
                // Sixty-one points span x from 0 to 0.84, leaving room on the right for the ΔH
                // arrow at x = 0.92.
                float x = i / 60f * .84f;
                s.points.Add(new Vector2(x, HtCurve(x, r, p, bump)));
            }

            bool exo = h2 < h1;
            Color dc = exo ? Hex("ff6b6b", 1f) : Hex("4dabf7", 1f);
            _htGraph.arrows.Clear();
            // No arrow is drawn when the two levels are essentially equal, because a zero-length
            // arrow would have no direction.
            if (Mathf.Abs(h2 - h1) > .01f)
                _htGraph.arrows.Add(new EnergyGraph.Arrow { from = new Vector2(.92f, r), to = new Vector2(.92f, p), color = dc });

            // u ≤ 0 parks the dot on the reactant plateau (0.12), u ≥ 1 parks it on the product
            // plateau (0.8), and values in between move it from 0.25 to 0.72 across the hump.
            float tx = u <= 0f ? .12f : u >= 1f ? .8f : .25f + u * .47f;
            _htGraph.dot = new Vector2(tx, HtCurve(tx, r, p, bump));
            _htGraph.dotColor = Hex("f06aa8", 1f);
            _htGraph.Refresh();

            SetText(_htReText, lab1);
            SetText(_htPrText, lab2);
            SetText(_htDhText, "ΔH = " + EnergyContent.Kj(h2 - h1));
            if (_htDhText) _htDhText.color = dc;
            // The reactant and product labels sit just above their plateaus at the left and right
            // ends, and the ΔH label sits beside the arrow's midpoint.
            PlaceText(_htGraph, _htReText, new Vector2(0f, r), new Vector2(0f, 14f), TMPro.TextAlignmentOptions.BottomLeft);
            PlaceText(_htGraph, _htPrText, new Vector2(.84f, p), new Vector2(0f, 14f), TMPro.TextAlignmentOptions.BottomRight);
            PlaceText(_htGraph, _htDhText, new Vector2(.9f, (r + p) * .5f), new Vector2(-6f, 0f), TMPro.TextAlignmentOptions.BottomRight);
            SetText(_htGraphCap, Mathf.Abs(h2 - h1) < .01f ? "কোনো পরিবর্তন নেই" : (exo ? "শক্তি বেরিয়ে গেল → চারপাশ গরম (তাপোৎপাদী)" : "শক্তি শোষিত হলো → চারপাশ ঠান্ডা (তাপহারী)"));
        }

        void HtPlay()
        {
            // Play is ignored mid-run; after a finished run, the reactor and thermometer are reset
            // to 25 first so the rise or fall replays from room temperature.
            if (_htR.Running) return;
            if (_htR.done) { ReactorReset(_htR); SetThermo(_htTh, 25f); }
            ReactorPlay(_htR);
            // The target is stored so UpdateHeat can interpolate toward it and HtDone can snap to
            // it exactly.
            _htDone = false; _htTarget = 25f + HtDeltaT();
            ShowTip("বন্ধন ভাঙছে, নতুন বন্ধন গড়ছে... থার্মোমিটার দেখুন"); HtUI();
        }

        void HtDone()
        {
            var d = HtEx[_htI];
            _htDone = true;
            // Progress 1 puts the graph dot on the product plateau.
            HtExGraph(1f);
            SetThermo(_htTh, _htTarget);

            // The sign of ΔH alone decides exothermic versus endothermic; ΔH = 0 counts as
            // endothermic here.
            float q = HtTotal(); bool exo = d.dh < 0;
            SetTitle((exo ? "তাপোৎপাদী" : "তাপহারী") + " · ΔH = " + EnergyContent.Kj(d.dh) + " kJ/mol", exo ? Hex("ff8787", 1f) : Hex("74c0fc", 1f));
            ShowTip("ΔH = " + EnergyContent.Kj(d.dh) + " kJ/mol · মোট " + EnergyContent.Kj(q) + " kJ");

            // ΔH নিজে kJ/mol — তাই বড় বিক্রিয়ায় মানটা একই, শুধু মোট তাপ আর
            // থার্মোমিটারের ওঠা-নামা দেখানো বড় হয়। সেটাই দেখানো দরকার।
            string sc = Mathf.Approximately(HtMol, 1f) ? "" :
                " আপনি " + HtMoleNames[_htMi] + " নিয়েছেন, তাই মোট " + (q < 0 ? "বেরোল" : "শোষিত হলো") +
                " <b>" + EnergyContent.Bn(Mathf.Abs(q), "0.##") + " kJ</b>, থার্মোমিটারের পরিবর্তনও " + (HtMol > 1f ? "বেশি।" : "কম।");
            Note(_htMsg,
                d.why + " ΔH = <b>" + EnergyContent.Kj(d.dh) + " kJ/mol</b>, " +
                (exo ? "ঋণাত্মক, কারণ বিক্রিয়কের অভ্যন্তরীণ শক্তি (H<sub>1</sub>) উৎপাদের (H<sub>2</sub>) চেয়ে বেশি।"
                     : "ধনাত্মক, কারণ উৎপাদের অভ্যন্তরীণ শক্তি (H<sub>2</sub>) বিক্রিয়কের (H<sub>1</sub>) চেয়ে বেশি।") + sc, 1);

            // Particle burst at the reactor's position, in the hot colour for exothermic reactions
            // and the cold colour otherwise.
            Burst(new Vector3(-.7f, 0f, 0f), exo ? CHot : CCold, 26, 2.2f, .18f, .8f);
            HtUI();
        }

        // ---------------- নিজের সংখ্যা: রিয়েল-টাইম সম্পর্ক ----------------
        void HtSetOwn(float h1, float h2, bool fromSlider = false)
        {
            // Inputs are clamped to the slider range 0–100 and rounded to whole kJ/mol, so the
            // book buttons and the sliders produce the same values.
            _htH1 = Mathf.Round(Mathf.Clamp(h1, 0f, 100f));
            _htH2 = Mathf.Round(Mathf.Clamp(h2, 0f, 100f));
            // Slider callbacks skip writing back to their own slider; programmatic calls move both
            // sliders without firing their change events.
            if (!fromSlider)
            {
                if (_htH1Slider) _htH1Slider.SetValueWithoutNotify(_htH1);
                if (_htH2Slider) _htH2Slider.SetValueWithoutNotify(_htH2);
            }
            SetText(_htH1Text, EnergyContent.Bn(Mathf.RoundToInt(_htH1)) + " kJ/mol");
            SetText(_htH2Text, EnergyContent.Bn(Mathf.RoundToInt(_htH2)) + " kJ/mol");

            float dh = _htH2 - _htH1;
            HtGraph(_htH1, _htH2, 1f, "H<sub>1</sub> = " + EnergyContent.Bn(Mathf.RoundToInt(_htH1)), "H<sub>2</sub> = " + EnergyContent.Bn(Mathf.RoundToInt(_htH2)));

            // থার্মোমিটার: ΔH < 0 হলে উঠবে, ΔH > 0 হলে নামবে
            float t = 25f - dh * .4f;
            SetThermo(_htTh2, t);
            if (_htBeaker != null)
                TintColor(_htBeaker.liquid, dh < 0 ? Hex("ffa8a8", .55f) : (dh > 0 ? Hex("a5d8ff", .55f) : Hex("dee2e6", .5f)));

            string sign = dh < 0 ? "<color=#ff8787><b>তাপ উৎপাদন: " + EnergyContent.Bn(Mathf.RoundToInt(-dh)) + " kJ/mol বেরোবে</b></color>"
                       : dh > 0 ? "<color=#74c0fc><b>তাপ শোষণ: কমপক্ষে " + EnergyContent.Bn(Mathf.RoundToInt(dh)) + " kJ/mol দিতে হবে</b></color>"
                       : "কোনো পরিবর্তন নেই";
            ShowTip("ΔH = H<sub>2</sub> − H<sub>1</sub> = " + EnergyContent.Bn(Mathf.RoundToInt(_htH2)) + " − " + EnergyContent.Bn(Mathf.RoundToInt(_htH1)) +
                    " = <b>" + EnergyContent.Kj(dh) + " kJ/mol</b> · " + sign);
            UpdateBadge();
        }

        void HtBook(int k)
        {
            // Both examples go through HtSetOwn so the sliders, graph, thermometer and beaker all
            // match the numbers quoted in the note.
            if (k == 0) { HtSetOwn(50f, 20f);  Note(_htMsg, "বইয়ের উদাহরণ: H<sub>1</sub> = 50, H<sub>2</sub> = 20, ΔH = 20 − 50 = <b>−30 kJ/mol</b>। ৩০ kJ/mol তাপ নির্গত হয়: তাপোৎপাদী।", 1); }
            else             { HtSetOwn(70f, 80f);  Note(_htMsg, "বইয়ের উদাহরণ: H<sub>1</sub> = 70, H<sub>2</sub> = 80, ΔH = 80 − 70 = <b>+10 kJ/mol</b>। কমপক্ষে ১০ kJ শক্তি দিতে হবে, নইলে বিক্রিয়া ঘটবে না: তাপহারী।", 1); }
            HtUI();
        }

        // ---------------- পূর্বাভাস-ভিত্তিক শিক্ষা (objective) ----------------
        string HtKey => _htMode == 0 ? "ex" + _htI : "own";

        void HtAsk()
        {
            // −1 means no answer yet; ShowAsk receives the stored pick so an earlier answer stays
            // shown.
            int pick = _htPick.TryGetValue(HtKey, out int v) ? v : -1;
            if (_htMode == 0)
                ShowAsk(_htAsk, "আগে অনুমান করুন", "<b>" + HtEx[_htI].name + "</b>: ΔH ধনাত্মক না ঋণাত্মক?",
                    new[] { "ঋণাত্মক (তাপ বেরোবে)", "ধনাত্মক (তাপ লাগবে)" }, HtEx[_htI].dh < 0 ? 0 : 1, pick);
            else
                ShowAsk(_htAsk, "আগে হিসাব করুন", "H<sub>1</sub> = ৫০ আর H<sub>2</sub> = ২০ kJ/mol হলে ΔH কত?",
                    new[] { "−৩০ kJ/mol", "+৩০ kJ/mol", "৭০ kJ/mol" }, 0, pick);
        }

        void HtPickAns(int i)
        {
            // Only the first answer per key counts; later clicks are ignored, so a prediction
            // cannot be changed after feedback.
            if (_htPick.ContainsKey(HtKey)) return;
            _htPick[HtKey] = i;
            HtAsk();
            if (_htMode == 0)
            {
                // Option 0 is "negative" and option 1 is "positive", matching the order built in
                // HtAsk.
                bool ok = i == (HtEx[_htI].dh < 0 ? 0 : 1);
                Note(_htMsg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + "\"বিক্রিয়া ঘটান\" চাপুন, থার্মোমিটার দেখুন।", ok ? 1 : 0);
            }
            else
            {
                if (i == 0) HtBook(0);
                else { HtSetOwn(50, 20); Note(_htMsg, "<b>হয়নি।</b> ΔH = H<sub>2</sub> − H<sub>1</sub> = 20 − 50 = −30। আগে উৎপাদ, তারপর বিয়োগ বিক্রিয়ক।", 2); }
            }
            HtUI();
        }

        // ---------------- ইন্টারফেস ----------------
        void HtUI()
        {
            bool answered = _htPick.ContainsKey(HtKey);
            if (_htMode == 0)
            {
                ShowActions(_htPlay, _htReset);
                SetPillText(_htPlay, _htDone ? "আবার ঘটান" : "বিক্রিয়া ঘটান");
                string[] steps = { "ওপরের প্রশ্নের উত্তর দিন", "\"বিক্রিয়া ঘটান\" চাপুন", "অন্য বিক্রিয়া বা মোল বাছুন" };
                // The guide step follows progress: unanswered points at the question, answered but
                // not run points at Play (or everywhere while running), and finished moves to the
                // next suggestion.
                if (!answered) { Guide(steps, 0); PointPanel(AskTargets(_htAsk, 2)); }
                else if (!_htDone) { Guide(steps, 1); if (_htR != null && _htR.Running) PointAll(); else Point(_htPlay); }
                else
                {
                    Guide(steps, 2);
                    int fresh = -1;
                    // Searches forward from the current reaction, wrapping around, for the first
                    // one not yet seen. If every reaction has been seen, the pointer moves to the
                    // next mole option instead, also wrapping.
                    for (int d = 1; d <= HtEx.Length && fresh < 0; d++) if (!_htSeen.Contains((_htI + d) % HtEx.Length)) fresh = (_htI + d) % HtEx.Length;
                    PointPanel(fresh >= 0 ? ChoiceAt(_htExPills, fresh) : ChoiceAt(_htMolPills, (_htMi + 1) % HtMoles.Length));
                }
            }
            else
            {
                ShowActions(_htBook1, _htBook2);
                string[] steps = { "ওপরের প্রশ্নের উত্তর দিন", "স্লাইডার টেনে H<sub>1</sub> আর H<sub>2</sub> বদলান", "বইয়ের দুটি উদাহরণ চেপে দেখুন" };
                if (!answered) { Guide(steps, 0); PointPanel(AskTargets(_htAsk, 3)); }
                else { Guide(steps, 2); Point(_htBook1, _htBook2); }
            }
            UpdateBadge();
        }

        /// <summary>
        /// Badge text names the current reaction in book mode, or shows the live ΔH = H2 − H1 in
        /// own mode.
        /// </summary>
        string HeatBadge() => _htMode == 0 ? "বইয়ের উদাহরণ · " + HtEx[_htI].name : "নিজে সংখ্যা · ΔH = " + EnergyContent.Kj(_htH2 - _htH1);

        // ---------------- আপডেট ----------------
        void UpdateHeat(float dt)
        {
            float time = _clock;
            if (_htMode == 0)
            {
                ReactorUpdate(_htR, dt);
                bool on = _htR.Running;
                if (on)
                {
                    // Graph and thermometer progress stay at 0 until reactor time 0.8, then ramp
                    // linearly to 1 at time 2.6.
                    float u = Mathf.Clamp01((_htR.t - .8f) / 1.8f);
                    HtExGraph(u);
                    SetThermo(_htTh, 25f + (_htTarget - 25f) * u);
                }
                // চারপাশের আভা — বিক্রিয়া চলাকালীন তাপ তৈরি/শোষিত হওয়া
                Color glow = HtEx[_htI].dh < 0 ? CHot : CCold;
                // While the reaction runs, the aura pulses between 0.10 and 0.40 opacity. After it
                // finishes it holds a faint 0.12, and before any run it is invisible; all of these
                // are scaled by glowStrength.
                float gIn = (_htR != null && _htR.Running) ? (.25f + .15f * Mathf.Sin(time * 8f))
                          : (_htDone ? .12f : 0f);
                TintColor(_htAuraR, new Color(glow.r, glow.g, glow.b, gIn * glowStrength));
            }
            else
            {
                float dh = _htH2 - _htH1;
                Color tc = dh < 0 ? Hex("ff6b6b", 1f) : Hex("74c0fc", 1f);
                for (int i = 0; i < _htWaves.Count; i++)
                {
                    var w = _htWaves[i]; if (!w) continue;
                    var s = _htWaveSeed[i];
                    // Each wave's phase a climbs from 0 to 1 and wraps, completing one cycle every
                    // 2.5 seconds, offset by its random seed.
                    float a = (s.y + time * .4f) % 1f;
                    // For exothermic cases the ring radius grows from 1.4 to 3.0, so waves travel
                    // outward; otherwise it shrinks from 3.0 to 1.4, so they travel inward.
                    float rr = dh < 0 ? 1.4f + a * 1.6f : 3f - a * 1.6f;
                    w.transform.localPosition = new Vector3(-.4f + Mathf.Cos(s.x) * rr, -.6f + Mathf.Sin(time + s.z) * .25f, Mathf.Sin(s.x) * rr * .5f);
                    // Waves fade as they move away from the beaker when exothermic, and brighten
                    // as they approach when endothermic. Their strength grows with |ΔH| up to full
                    // at 20, and they are hidden when |ΔH| is under 0.5.
                    float al = Mathf.Abs(dh) < .5f ? 0f : .75f * (dh < 0 ? 1f - a : a) * Mathf.Clamp01(Mathf.Abs(dh) / 20f);
                    TintColor(w, new Color(tc.r, tc.g, tc.b, al * glowStrength));
                }
            }
        }

        // ---------------- প্যানেল ----------------
        void BuildHeatControls(Transform content)
        {
            var p = VBox(content, 10f, "Heat Panel");
            // The mode switch calls SetHtMode directly, so picking a mode swaps both the scene and
            // the panel sections.
            _htModes = Modes(p, new[] { "বইয়ের উদাহরণ", "নিজে সংখ্যা বসান" }, SetHtMode);

            // দুই মোডের সব নিয়ন্ত্রণ একবারেই তৈরি হয়; SetHtMode দরকারমতো দেখায় বা লুকায়।
            var names = new string[HtEx.Length];
            for (int i = 0; i < names.Length; i++) names[i] = HtEx[i].name;
            _htExPills = Choices(p, "বিক্রিয়া বাছুন", names, 17f, HtLoad, out _htExBox);
            _htMolPills = Choices(p, "কত মোল বিক্রিয়া করবে?", HtMoleNames, 17f, HtSetMol, out _htMolBox);

            _htOwnBox = VBox(p, 6f, "Own Numbers Input");
            // Each slider passes the other slider's current value and fromSlider = true, so moving
            // one level keeps the other unchanged.
            _htH1Text = SliderRow(_htOwnBox, "H<sub>1</sub> (বিক্রিয়কের শক্তি)", out _htH1Slider, 0f, 100f, Hex("ff8787"), v => HtSetOwn(v, _htH2, true));
            _htH2Text = SliderRow(_htOwnBox, "H<sub>2</sub> (উৎপাদের শক্তি)", out _htH2Slider, 0f, 100f, Hex("74c0fc"), v => HtSetOwn(_htH1, v, true));
            if (_htH1Slider) _htH1Slider.wholeNumbers = true;
            if (_htH2Slider) _htH2Slider.wholeNumbers = true;

            // The card has three answer slots: book mode uses two and own mode uses three.
            _htAsk = MakeAsk(p, "Ask Card", 3, HtPickAns);
            NoteCard(p, out _htMsg);
            Pause(p);
            _htPlay = ActionButton("বিক্রিয়া ঘটান", HtPlay);
            // Reset reloads the current reaction, which returns the thermometer to 25 and the
            // graph dot to the start.
            _htReset = ActionButton("আবার শুরু", () => HtLoad(_htI));
            _htBook1 = ActionButton("বইয়ের উদাহরণ ১: 50 → 20", () => HtBook(0));
            _htBook2 = ActionButton("উদাহরণ ২: 70 → 80", () => HtBook(1));
            // Slot 2 is this part's entry among the panel control roots.
            _ctrlRoots[2] = p.gameObject;
        }

        void BuildHeatInfo(Transform content)
        {
            var info = VBox(content, 12f, "Heat Info");
            InfoHeader(info, "৮.১.২ · তাপোৎপাদী ও তাপহারী বিক্রিয়া", EnergyContent.PartTags[2], "ΔH = H<sub>2</sub> − H<sub>1</sub>");

            var intro = InfoBlock(info, "Intro");
            InfoText(intro, "<b>তাপোৎপাদী:</b> H<sub>1</sub> > H<sub>2</sub>, বাড়তি শক্তি তাপ হয়ে বেরোয়, ΔH <b>ঋণাত্মক</b>। " +
                            "<b>তাপহারী:</b> H<sub>2</sub> > H<sub>1</sub>, বাইরে থেকে শক্তি দিতে হয়, ΔH <b>ধনাত্মক</b>। " +
                            "(H<sub>1</sub> = বিক্রিয়কের, H<sub>2</sub> = উৎপাদের অভ্যন্তরীণ শক্তি)", 18f, CInk, "Body");

            var gBlock = Block(info, "Energy Graph", "শক্তি চিত্র");
            // _htGraph stays null until this runs, which is why HtGraph checks it before drawing.
            _htGraph = MakeGraph(gBlock, "Graph", 200f);
            _htReText = GraphText(_htGraph, "Reactant", 14f, CMuted);
            _htPrText = GraphText(_htGraph, "Product", 14f, CMuted);
            _htDhText = GraphText(_htGraph, "Delta H", 16f, CInk);
            _htGraphCap = InfoText(gBlock, "", 15f, CMuted, "Caption");

            _htMolInfo = Block(info, "Per Mole", "kJ/mol আর kJ কি এক?");
            InfoText(_htMolInfo, "ΔH-এর একক <b>kJ/mol</b>: সমীকরণে যেমন লেখা, ঠিক ততটুকু (১ মোল) বিক্রিয়ায় কত তাপ। " +
                                 "বেশি মোল বিক্রিয়া করলে মোট তাপ বাড়ে: <b>মোট তাপ = মোল সংখ্যা × ΔH</b>।", 16f, CInk, "Body");
            _htTot = InfoText(_htMolInfo, "", 17f, CGold, "Total");

            ExampleCards(info, EnergyContent.HtExamples);

            var next = Block(info, "Next Question", "পরের প্রশ্ন");
            InfoText(next, "H<sub>1</sub> আর H<sub>2</sub> সরাসরি মাপা কঠিন। বন্ধন ভাঙা আর গড়ার শক্তি দিয়ে কি ΔH বের করা যায়? \"বন্ধন শক্তির হিসাব\" অংশে দেখুন।", 17f, CMuted, "Body");
            // Slot 2 is this part's entry among the info panes.
            _panes[2] = info.gameObject;
        }

        // ---------------- বিবিধ সহায়ক ----------------
        T Own<T>(T obj) where T : Object
        {
            // Null or destroyed objects pass straight through; live ones are kept out of scene
            // saving and tracked in _owned.
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }
        /// <summary>
        /// The alpha argument always overrides whatever alpha was parsed from the hex string.
        /// </summary>
        static Color Hex(string h, float a = 1f) { ColorUtility.TryParseHtmlString("#" + h, out Color c); c.a = a; return c; }
        static Color Fade(Color c, float a) { c.a *= a; return c; }
        /// <summary>
        /// Builds an RGBA hex string from the colour, usable as a dictionary key for colours.
        /// </summary>
        static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);
        // বাংলা লেখা দেখানোর আগে প্রক্রিয়া করা।
        static string P(string s) => MultiLangText.Process(s);
        T Persist<T>(string key, System.Func<T> make) where T : Object
        {
            // A cached asset is reused only if it has the requested type and has not been
            // destroyed; otherwise it is rebuilt and replaces the entry.
            if (_assets.TryGetValue(key, out var o) && o is T t1 && t1) return t1;
            var t = Own(make()); _assets[key] = t; return t;
        }
        // স্প্রাইট একবার তৈরি করে ক্যাশে রাখা হয়।
        Sprite PersistSprite(string key, System.Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out var o) && o is Sprite s1 && s1) return s1;
            var tex = makeTex();
            // The sprite uses the full texture, a centred pivot, 100 pixels per unit and the same
            // border on all four sides for nine-slice scaling.
            var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            // Both the texture and the sprite are registered as owned, but only the sprite is
            // cached under the key.
            Own(tex);
            _assets[key] = Own(s);
            return s;
        }
        /// <summary>
        /// Each mesh is built on first access and then served from the asset cache.
        /// </summary>
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh AtomMesh => Persist("mesh_atom", () => BuildSphere(32, 20, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, .12f));
    }
}
