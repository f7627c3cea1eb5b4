/*
 * Runs the bonding part of the ions lab, where the learner picks a pair of atoms, answers a
 * prediction question and then watches the two atoms move along an energy-versus-distance curve.
 * LoadBond resets the simulation state and rebuilds both atoms. The control and info panels are
 * built once, and their widgets are stored in fields that BondUI, BondGraph and UpdateBond refresh
 * later. Each frame, UpdateBond integrates the distance `_br` while `_bRun` is set, then drives
 * the glows, electron placement, graph dot and zone text from that distance. The same file also
 * holds pooled spark, mote and confetti effects that the celebration code spawns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    // ==========================================================================
    // অধ্যায় ৫ · আয়নীয় যৌগ ও রাসায়নিক বন্ধন
    // পর্ব A: আয়নেরা কীভাবে গড়ে ওঠে · পর্ব B: রাসায়নিক বন্ধন
    // একই মঞ্চের ওপর "প্যানেল" নামে কনটেন্ট বদল হয়।
    // ==========================================================================
    public partial class IonsLab
    {
        // ---------- লোড / জোড় বদল -------------------------------------------
        void LoadBond(int i)
        {
            // Clamping keeps the PR index valid even for out-of-range pill indices, and every
            // later BP lookup depends on `_pi`. The rest of the reset starts the pair at rest at
            // RMax with no zone text, so the first UpdateBond call always refreshes the tip.
            _pi = Mathf.Clamp(i, 0, PR.Length - 1);
            _bRun = false; _bv = 0f; _br = RMax;
            _bZone = ""; _bReleased = false;
            // The old atom roots and each of their electron roots are passed to Zap before new
            // sides are made, so switching pairs does not leave earlier atoms in the scene.
            if (_ba != null) { Zap(_ba.g.gameObject); foreach (var b in _ba.es) Zap(b.root.gameObject); }
            if (_bb != null) { Zap(_bb.g.gameObject); foreach (var b in _bb.es) Zap(b.root.gameObject); }
            var q = BP;
            _ba = MakeSide("Atom A", q.a, q.ca, CPink);
            _bb = MakeSide("Atom B", q.b, q.cb, CPos);
            SetLabel(_bName, IonsContent.Sub(q.f), Color.white);
            ResultTo3D("", 0); HideResult();
            Note(_bMsg, "আগে অনুমান করুন, তারপর দূরত্বের স্লাইডার টানুন বা \"ছেড়ে দিন\" চাপুন।", 0);
            // Order matters here: the curve and slider are set from the fresh `_br` before BondUI,
            // which also calls BondGuide.
            BondGraph(); SyncSlider(); BondUI();
        }

        /// <summary>
        /// Picks a guide step from progress on the current pair: step 0 points at the question
        /// panel until an answer is stored for BP.k, step 1 points at the release button until it
        /// is pressed, and step 2 points at the next pair pill.
        /// </summary>
        void BondGuide()
        {
            string[] title =
            {
                "বাম প্যানেলের প্রশ্নের উত্তর দিন",
                "\"ছেড়ে দিন\" চাপুন",
                "বাম দিক থেকে অন্য জোড়া বাছুন",
            };
            if (!_bPicked.ContainsKey(BP.k))
            {
                Guide(title, 0);
                PointPanel(ParentRect(_bQ));
                return;
            }
            if (!_bReleased)
            {
                Guide(title, 1);
                Point(_bFree);
                return;
            }
            Guide(title, 2);
            PointPanel(NextPill(_bPills, _pi));
        }

        void BondUI()
        {
            var q = BP;
            if (_bPills != null)
                for (int i = 0; i < _bPills.Count; i++) SetPillOn(_bPills[i], i == _pi);
            SetText(_bQ, "<b>আগে অনুমান করুন:</b> " + q.q);
            if (_bOpts != null)
            {
                // A pair whose `re` is zero or below has no well, so it gets a yes/no question
                // instead of the three distance choices.
                bool isH = q.re <= 0f;
                string[] labs = isH
                    ? new[] { "হ্যাঁ", "না" }
                    : new[] { "অনেক দূরে থাকলে", "একটি নির্দিষ্ট দূরত্বে", "একদম মিশে গেলে" };
                for (int i = 0; i < _bOpts.Count; i++)
                {
                    // Only as many option buttons as there are labels stay visible; with the
                    // yes/no labels, the third button is hidden.
                    bool on = i < labs.Length;
                    _bOpts[i].button.gameObject.SetActive(on);
                    if (on) SetPillText(_bOpts[i], labs[i]);
                }
                bool done = _bPicked.ContainsKey(q.k);
                MarkPills(_bOpts, done, isH ? 1 : 1, done ? _bPicked[q.k] : -1);
            }
            BondGuide();
            UpdateBadge();
        }

        void BondAnswer(int i)
        {
            var q = BP;
            // Only the first answer per pair key counts, and later taps are ignored. Index 1 is
            // the correct choice in both label sets.
            if (_bPicked.ContainsKey(q.k)) return;
            _bPicked[q.k] = i;
            bool right = i == 1;
            string why = q.re > 0f
                ? "খুব দূরে টান নেই, খুব কাছে ঠেলাঠেলি। মাঝামাঝি এক দূরত্বে শক্তি সবচেয়ে কম, সেখানেই বন্ধন। এবার \"ছেড়ে দিন\" চাপুন।"
                : "He-এর স্তর আগেই পূর্ণ, ভাগ করে কোনো লাভ নেই। তাই খাদও নেই। \"ছেড়ে দিন\" চেপে দেখুন।";
            Note(_bMsg, (right ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + why, right ? 1 : 2);
            BondUI();
        }

        void BondRelease()
        {
            // Release starts from at most 2.6 with an inward velocity of -1.6. A pair left at RMax
            // therefore begins closer in before the motion takes over in UpdateBond.
            if (_br > 2.6f) _br = 2.6f;
            _bv = -1.6f; _bRun = true; _bReleased = true;
            BondGuide();
        }

        void OnDist(float v)
        {
            var q = BP;
            // Dragging stops any running motion. The 0–1000 slider value maps linearly onto
            // rmin..RMax; for example, v = 500 gives the midpoint between rmin and RMax.
            _bRun = false; _bv = 0f;
            _br = q.rmin + (v / 1000f) * (RMax - q.rmin);
        }

        void SyncSlider()
        {
            if (!_bSlider) return;
            var q = BP;
            // This is the inverse of OnDist's mapping. SetValueWithoutNotify avoids calling OnDist
            // back, which would stop the running motion.
            _bSlider.SetValueWithoutNotify(Mathf.Round((_br - q.rmin) / (RMax - q.rmin) * 1000f));
        }

        // ---------- শক্তি বনাম দূরত্ব নকশা ------------------------------------
        const float GraphMinR = 0.2f, GraphMaxR = 3.4f;
        const float GraphMaxVal = 320f, GraphMinVal = -520f;

        /// <summary>
        /// Maps a distance to a 0–1 horizontal anchor; for example, r = 1.8 gives (1.8 − 0.2) / 3.2
        /// = 0.5. Values outside 0.2..3.4 stick to the edges.
        /// </summary>
        static float GX(float r)
            => Mathf.Clamp01((r - GraphMinR) / (GraphMaxR - GraphMinR));

        /// <summary>
        /// Maps an energy to a 0–1 vertical anchor after clamping to −520..320, so −520 gives 0,
        /// 320 gives 1 and 0 gives 520/840 ≈ 0.62.
        /// </summary>
        static float GY(float e)
            => (Mathf.Clamp(e, GraphMinVal, GraphMaxVal) - GraphMinVal)
               / (GraphMaxVal - GraphMinVal);

        void BondGraph()
        {
            if (!_bCurve) return;
            var q = BP;
            var pts = new List<Vector2>();
            // Samples BE every 0.02 from the pair's rmin up to 3.4; the 1e-4 tolerance keeps the
            // last sample despite float drift in the repeated additions.
            for (float r = q.rmin; r <= GraphMaxR + 1e-4f; r += 0.02f)
                pts.Add(new Vector2(GX(r), GY(BE(r))));
            _bCurve.SetPoints(pts);
            // খাদের তলার লেবেল (খাদ না থাকলে লুকানো)
            if (_bBottom)
            {
                _bBottom.gameObject.SetActive(q.re > 0f);
                if (q.re > 0f)
                {
                    var r = _bBottom.rectTransform;
                    // The well label sits just right of the well bottom at (re, −De), shifted by
                    // 0.04 in anchor space.
                    r.anchorMin = r.anchorMax
                        = new Vector2(GX(q.re) + 0.04f, GY(-q.De));
                }
            }
            if (_bNoWell) _bNoWell.gameObject.SetActive(q.re <= 0f);
        }

        // ---------- দৃশ্য -----------------------------------------------------
        void PlaceSide(BSide s, float x, float t, float ph, float sf, float fx)
        {
            s.g.localPosition = new Vector3(x, 0f, 0f);
            // The orbit radius scales with the side's `cr` but is capped at 0.95.
            float cr = Mathf.Min(s.cr * BSC * 0.7f, 0.95f);
            for (int i = 0; i < s.es.Count; i++)
            {
                // Adding i·π puts successive electrons half a turn apart on the orbit.
                float a = t * 3f + ph + i * Mathf.PI;
                var orbit = new Vector3(x + cr * Mathf.Cos(a),
                    cr * Mathf.Sin(a) * 0.55f, cr * Mathf.Sin(a) * 0.8f);
                float u = t * 2.6f + fx;
                // These formulas trace a figure-eight (lemniscate) in the x–z plane whose
                // half-width is the atom's distance from the centre plus 0.9, so the shared path
                // loops around both nuclei.
                float s2 = Mathf.Sin(u), den = 1f + s2 * s2;
                float half = Mathf.Abs(x) + 0.9f;
                var shared = new Vector3(half * Mathf.Cos(u) / den,
                    0.25f * Mathf.Sin(u * 2f), half * s2 * Mathf.Cos(u) / den);
                // `sf` blends from the private orbit (0) to the shared figure-eight (1).
                s.es[i].root.localPosition = Vector3.Lerp(orbit, shared, sf);
            }
        }

        void UpdateBond(float dt, float raw) {
            if (_ba == null || _bb == null) return;
            var q = BP;
            float t = Time.time;
            if (_bRun)
            {
                // Splitting the frame into four substeps keeps the integration steadier; at dt =
                // 0.02 each step is 0.005.
                const int subs = 4;
                for (int n = 0; n < subs; n++)
                {
                    float H = dt / subs;
                    // Velocity changes by the negated BdE value scaled by 1/50, then decays by
                    // exp(−1.3·H) in each substep.
                    _bv += -BdE(_br) / 50f * H;
                    _bv *= Mathf.Exp(-1.3f * H);
                    _br += _bv * H;
                    if (_br < q.rmin)
                    {
                        _br = q.rmin;
                        // Hitting rmin clamps the distance and sends the atoms back outward at
                        // half speed.
                        _bv = Mathf.Abs(_bv) * 0.5f;
                    }
                    if (_br > RMax)
                    {
                        // Passing RMax stops the run, which is how a no-well pair ends after
                        // flying apart.
                        _br = RMax; _bv = 0f; _bRun = false;
                    }
                }
                SyncSlider();
                // Settling counts only within 0.01 of `re` at a speed below 0.03. The distance
                // then snaps to `re` and the run stops, so the celebration fires once per release.
                if (q.re > 0f && Mathf.Abs(_br - q.re) < 0.01f && Mathf.Abs(_bv) < 0.03f)
                {
                    _bRun = false; _br = q.re;
                    ShowFlash(IonsContent.Sub(q.f) + " অণু তৈরি!", "খাদের তলায় পৌঁছেছে · বন্ধন", 2f);
                    Note(_bMsg, "<b>" + IonsContent.Sub(q.f)
                        + " অণু তৈরি!</b> খাদের তলায় শক্তি সবচেয়ে কম, তাই এখানেই বন্ধন।", 1);
                    Burst(Vector3.zero, CLeaf, 30, 2.4f, 0.3f, 0.8f);
                    Celebrate(Vector3.zero);
                }
                // This is reached only in the frame where the RMax clamp stopped the run, because
                // the whole block needs `_bRun` to be set at entry.
                if (q.re <= 0f && !_bRun && dt > 0f && _br >= RMax)
                    Note(_bMsg, "He দুটি ফিরে গেল। পূর্ণ স্তর, তাই বন্ধন হয় না।", 2);
            }
            // Each atom sits half the scaled separation from the origin.
            float sepX = _br * BSC * 0.5f;
            // `link` rises as the distance drops below the scaled `re`, clamped to 0–1; pairs
            // without a well always get 0.
            float link = q.re > 0f
                ? Mathf.Clamp01((q.re * BSC - _br) / (q.re * 1.1f)) : 0f;
            float en = BE(_br);

            TintColor(_bondGlow, new Color(0.94f, 0.42f, 0.66f,
                link * 0.75f * (en < 0 ? 1f : 0.3f) * glowStrength));
            _bondGlow.transform.localScale = new Vector3(2.2f + sepX, 1.6f, 1f);
            // The repulsion glow shows only above energy 40, at en/400 capped at 0.8; for example,
            // en = 200 gives 0.5 before the glowStrength factor.
            TintColor(_repGlow, new Color(1f, 0.42f, 0.42f,
                (en > 40f ? Mathf.Min(0.8f, en / 400f) : 0f) * glowStrength));
            var gA = new Color(0.94f, 0.42f, 0.66f, 0.07f + 0.10f * link);
            var gB = new Color(0.30f, 0.67f, 0.97f, 0.07f + 0.10f * link);
            TintColor(_ba.cloud, gA); TintColor(_bb.cloud, gB);
            // Electron sharing starts at link 0.35 and is complete at 0.85; for example, link =
            // 0.6 gives 0.5.
            float shareSf = q.re > 0f ? Mathf.Clamp01((link - 0.35f) / 0.5f) : 0f;
            PlaceSide(_ba, -sepX, t, 0f, shareSf, 0f);
            // The second atom gets phase 1 and an offset of π, so its electrons run half a cycle
            // behind the first atom's on the shared path.
            PlaceSide(_bb, sepX, t, 1f, shareSf, Mathf.PI);

            if (_bDot)
            {
                _bDot.anchorMin = _bDot.anchorMax
                    = new Vector2(GX(_br), GY(en));
            }
            // Zones are checked in order: energy above 40 is "near", within 0.08 of `re` is "ok"
            // (well pairs only), energy below −25 is "mid", and anything else is "far".
            string zone = en > 40f ? "near"
                : q.re > 0f && Mathf.Abs(_br - q.re) < 0.08f ? "ok"
                : en < -25f ? "mid" : "far";
            // The text and pills are updated only when the zone changes, not on every frame.
            if (zone == _bZone) return;
            _bZone = zone;
            string txt = zone == "near" ? "<color=#FF8787><b>খুব কাছে! নিউক্লিয়াস দুটি একে অপরকে ঠেলছে</b></color>"
                       : zone == "ok" ? "<color=#8CE99A><b>ঠিক দূরত্বে · ইলেকট্রন জোড়া ভাগাভাগি · বন্ধন হয়েছে</b></color>"
                       : zone == "mid" ? "কাছে আসছে, ইলেকট্রন মেঘ মিশছে, টান বাড়ছে" : "অনেক দূরে, কোনো টান নেই";
            ShowTip(txt);
            SetText(_bDistV, zone == "near" ? "খুব কাছে" : zone == "ok" ? "ঠিক দূরত্ব" : zone == "mid" ? "কাছে" : "দূরে");
            if (_bState != null)
            {
                // Pill 0 stands for far or mid, 1 for ok and 2 for near. The active pill is opaque
                // and recoloured, and the others are dimmed to 0.45.
                int seg = zone == "near" ? 2 : zone == "ok" ? 1 : 0;
                for (int i = 0; i < _bState.Count; i++)
                {
                    SetPillOn(_bState[i], false);
                    _bState[i].group.alpha = i == seg ? 1f : 0.45f;
                    if (i == seg) _bState[i].fill.color = i == 1 ? Hex("2f9e44", 1f)
                        : i == 2 ? Hex("6b2027", 1f) : CardActive;
                }
            }
        }

        string BondBadge() => "জোড়া · " + IonsContent.Sub(BP.f);

        // ---------- নিয়ন্ত্রণপ্যানেল -----------------------------------------
        void BuildBondControls(Transform content)
        {
            var root = VBox(content, 10f, "Bond Panel");
            Section(root, "পরমাণুর জোড়া বাছুন");
            // One pill per PR entry; tapping a pill calls LoadBond with its index.
            _bPills = PillFlow(root, "Pair Buttons", PR.Length, 1, 19f, LoadBond);
            for (int i = 0; i < PR.Length; i++) SetPillText(_bPills[i], IonsContent.Sub(PR[i].f));
            var qc = Card(root, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _bQ = InfoText(qc, "", 16f, CInk, "Question");
            _bOpts = PillFlow(qc, "Answer Buttons", 3, 0, 17f, BondAnswer);
            NoteCard(root, out _bMsg);
            var dc = Card(root, "Distance Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _bDistV = SliderRow(dc, "দুই পরমাণুর দূরত্ব", out _bSlider,
                0f, 1000f, CAccent, OnDist);
            // The state pills only display the current zone, so their click callback does nothing.
            _bState = PillFlow(dc, "State", 3, 1, 15f, _ => { });
            SetPillText(_bState[0], "দূরে · টান নেই");
            SetPillText(_bState[1], "ঠিক দূরত্বে · বন্ধন হয়েছে");
            SetPillText(_bState[2], "খুব কাছে · ঠেলাঠেলি");
            Pause(root);
            var free = _bFree = ActionButton("ছেড়ে দিন", BondRelease);
            var re = ActionButton("আবার শুরু", () => LoadBond(_pi));
            ShowActions(free, re);
            // Slot 3 of `_ctrlRoots` holds this panel's root, matching `_panes[3]` in
            // BuildBondInfo.
            _ctrlRoots[3] = root.gameObject;
        }

        TextMeshProUGUI GraphText(RectTransform parent, string s, Vector2 anchor, Vector2 pivot,
                           Color c, float size, string objName)
        {
            var t = Txt(parent, s, size, c, FontStyles.Bold,
                TextAlignmentOptions.Center, objName);
            var r = t.rectTransform;
            r.anchorMin = r.anchorMax = anchor;
            r.pivot = pivot;
            r.anchoredPosition = Vector2.zero;
            r.sizeDelta = new Vector2(220f, 26f);
            t.textWrappingMode = TextWrappingModes.NoWrap;
            // Text alignment follows the pivot: a pivot x below 0.3 aligns left, above 0.7 aligns
            // right, and anything else is centred.
            t.alignment = pivot.x < 0.3f ? TextAlignmentOptions.MidlineLeft
                        : pivot.x > 0.7f ? TextAlignmentOptions.MidlineRight
                        : TextAlignmentOptions.Center;
            return t;
        }

        // ---------- পাঠ্যপ্যানেল ----------------------------------------------
        void BuildBondInfo(Transform content)
        {
            var root = VBox(content, 12f, "Bond Info");
            InfoHeader(root, "৫.৮ · রাসায়নিক বন্ধন", IonsContent.PartTags[3],
                "পরমাণুরা একা না থেকে জোড় বাঁধে কেন?");
            var o1 = InfoBlock(root, "Intro");
            InfoText(o1, "দুটি পরমাণু কাছাকাছি এলে তাদের সর্বশেষ শক্তিস্তরের ইলেকট্রন ভাগাভাগি "
                + "(বা গ্রহণ-বর্জন) করে দুজনেই নিষ্ক্রিয় গ্যাসের মতো স্থিতিশীল বিন্যাস পায়। "
                + "তখন তাদের মধ্যে যে <b>আকর্ষণ বল</b> তৈরি হয়, সেটাই <b>রাসায়নিক বন্ধন</b>।",
                18f, CInk, "Body");
            var blk = Block(root, "Energy Graph", "শক্তি বনাম দূরত্ব");
            // ----- গ্রাফ -----
            var graph = UiRect("Graph", blk, true);
            var gle = Get<LayoutElement>(graph.gameObject);
            gle.minHeight = gle.preferredHeight = 230f;
            // গ্রাফ এলাকা (অক্ষ বাদে)
            var plot = UiRect("Plot", graph, true);
            // The plot is inset inside the graph rect, leaving room for the axis labels.
            Stretch(plot, 34f, 28f, 8f, 10f);
            // y-অক্ষ, x-অক্ষ (দূরত্ব), শূন্য-রেখা
            var yAxis = Get<Image>(UiRect("Axis Y", plot, true).gameObject);
            var ry = yAxis.rectTransform;
            ry.anchorMin = new Vector2(0f, 0f); ry.anchorMax = new Vector2(0f, 1f);
            ry.pivot = new Vector2(0.5f, 0.5f);
            ry.sizeDelta = new Vector2(2f, 0f);
            ry.anchoredPosition = Vector2.zero;
            yAxis.color = Fade(CStageInk, 0.3f); yAxis.raycastTarget = false;
            var xAxis = Get<Image>(UiRect("Axis X", plot, true).gameObject);
            var rx = xAxis.rectTransform;
            rx.anchorMin = new Vector2(0f, 0f); rx.anchorMax = new Vector2(1f, 0f);
            rx.pivot = new Vector2(0.5f, 0.5f);
            rx.sizeDelta = new Vector2(0f, 2f);
            rx.anchoredPosition = Vector2.zero;
            xAxis.color = Fade(CStageInk, 0.3f); xAxis.raycastTarget = false;
            var zero = Get<Image>(UiRect("Zero Line", plot, true).gameObject);
            var rz = zero.rectTransform;
            // The zero-energy line uses the same GY mapping as the curve, so it meets the curve
            // where BE is 0.
            rz.anchorMin = new Vector2(0f, GY(0f));
            rz.anchorMax = new Vector2(1f, GY(0f));
            rz.pivot = new Vector2(0.5f, 0.5f);
            rz.sizeDelta = new Vector2(0f, 1.5f);
            rz.anchoredPosition = Vector2.zero;
            zero.color = Fade(CMuted, 0.5f); zero.raycastTarget = false;
            // বক্ররেখা
            var cv = UiRect("Curve", plot, true);
            Stretch(cv, 0f, 0f, 0f, 0f);
            _bCurve = Get<IonsCurve>(cv.gameObject);
            _bCurve.color = CAccent;
            _bCurve.thickness = 3.5f;
            _bCurve.raycastTarget = false;
            // চলমান বিন্দু
            var dot = Get<Image>(UiRect("Dot", plot, true).gameObject);
            _bDot = dot.rectTransform;
            _bDot.sizeDelta = new Vector2(18f, 18f);
            _bDot.pivot = new Vector2(0.5f, 0.5f);
            _bDot.anchoredPosition = Vector2.zero;
            dot.sprite = Round;
            dot.color = CAccent;
            dot.raycastTarget = false;
            var halo = StrokeChild(_bDot, Color.white, 9f);
            halo.raycastTarget = false;
            // লেবেল
            GraphText(plot, "দূরে: টান নেই", new Vector2(1f, GY(0f)),
                new Vector2(1f, -0.2f), CMuted, 14f, "Far Label");
            GraphText(plot, "← ঠেলাঠেলি", new Vector2(0.03f, 0.95f),
                new Vector2(0f, 1f), CBad, 14f, "Push Label");
            GraphText(graph, "দুই পরমাণুর দূরত্ব →", new Vector2(0.55f, 0f),
                new Vector2(0.5f, 0f), CMuted, 13f, "X Label");
            var lblY = GraphText(graph, "শক্তি →", new Vector2(0f, 0.5f),
                new Vector2(0.5f, 0.5f), CMuted, 13f, "Y Label");
            // The rotation turns the y-axis label to run vertically along the left edge.
            lblY.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            lblY.rectTransform.anchoredPosition = new Vector2(14f, 0f);
            // The well label's initial anchor is replaced in BondGraph once a pair with a well
            // loads.
            _bBottom = GraphText(plot, "← খাদের তলা: বন্ধন",
                new Vector2(0.30f, 0.1f), new Vector2(0f, 0.5f), CGood, 14f, "Well Label");
            _bNoWell = GraphText(plot, "কোনো খাদ নেই, বন্ধন হয় না", new Vector2(0.55f, GY(0f) - 0.12f),
                new Vector2(0.5f, 0.5f), CBad, 14f, "No Well Label");
            // ----- টীকা -----
            InfoText(blk, "বিন্দু যত নিচে, পরমাণু দুটি তত স্থিতিশীল। খাদের তলায় পৌঁছালেই বন্ধন।", 14f, CMuted, "Note");
            // ----- উদাহরণ -----
            ExampleCards(root, IonsContent.BExamples);
            _panes[3] = root.gameObject;
        }

        Material SparkMat
        {
            get
            {
                // Unlit is called on every read of this property, with the same name and
                // arguments.
                return Unlit("spark_white", Color.white, true, GlowTex, true);
            }
        }

        // আগে থেকে তৈরি ছোটো স্ফুলিঙ্গের পুল
        void BuildSparks()
        {
            // Builds a pool of SparkCount inactive quads ahead of time so that Spawn never creates
            // objects.
            _sparkRoot = Node("Sparks", _view).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var go = Node("Spark", _sparkRoot);
                var mf = Get<MeshFilter>(go);
                var mr = Get<MeshRenderer>(go);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = mr });
            }
        }

        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // Spawn does nothing while the pool is empty or outside play mode.
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            // চক্রাকার একটি স্থান খুলে নেওয়া
            var sp = _sparks[_sparkNext];
            // The cursor wraps around the pool, so a new spark reuses the oldest slot even if that
            // spark is still alive.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            sp.t.gameObject.SetActive(true);
            sp.t.localPosition = local;
            sp.t.localScale = Vector3.one * size;
            sp.v = vel; sp.c = c; sp.size = size;
            // Lifetimes are floored at 0.05 s so that `max` is never zero when StepSparks divides
            // by it.
            sp.life = sp.max = Mathf.Max(0.05f, life);
            sp.drag = drag;
            TintColor(sp.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
            {
                // Each spark gets a random direction, with speed between 40 and 100 percent of
                // `speed`.
                Vector3 d = Random.onUnitSphere * (speed * Random.Range(0.4f, 1f));
                Spawn(local, d, c, size, life * Random.Range(0.6f, 1f));
            }
        }

        void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var sp in _sparks)
            {
                // Sparks that are already dead are skipped; a spark is hidden in the frame its
                // remaining life reaches zero.
                if (sp.life <= 0f) continue;
                sp.life -= dt;
                if (sp.life <= 0f)
                {
                    sp.t.gameObject.SetActive(false);
                    continue;
                }
                sp.t.localPosition += sp.v * dt;
                // Raising the drag to dt·60 makes the slowdown match one drag factor per frame at
                // 60 fps, whatever the actual frame rate.
                sp.v *= Mathf.Pow(sp.drag, dt * 60f);
                float frac = sp.life / sp.max;
                // Sparks shrink to 40 percent of their size and fade out as their remaining life
                // fraction falls to zero.
                sp.t.localScale = Vector3.one * (sp.size * (0.4f + 0.6f * frac));
                TintColor(sp.r, new Color(sp.c.r, sp.c.g, sp.c.b,
                    Mathf.Clamp01(frac * glowStrength)));
            }
        }

        void ClearSparks()
        {
            foreach (var sp in _sparks)
            {
                sp.life = 0f;
                // Unity's boolean check skips transforms that have already been destroyed.
                if (sp.t) sp.t.gameObject.SetActive(false);
            }
        }

        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view).transform;
            // The fixed seed of 17 gives the same mote layout on every build.
            var rng = new System.Random(17);
            float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", root);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                // Each mote stores its random home inside ±box around the centre, plus its drift
                // amplitude, phase, speed, size and base alpha, for use in StepMotes.
                var m = new Mote
                {
                    t = go.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f), a = R(0.15f, 0.45f),
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                // Each mote drifts around its home on three sine waves with different rates.
                float u = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(u) * m.amp.x,
                    Mathf.Sin(u * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(u * 0.9f) * m.amp.z);
                // The alpha pulses between 0.1 and 1.0 times the mote's base alpha.
                float fade = 0.55f + 0.45f * Mathf.Sin(u * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * fade * glowStrength));
            }
        }

        // ---------- রঙিন কাগজের টুকরা (কনফেটি) ---------------------------------
        Material ConfettiPaper(bool foil)
        {
            // The key passed to Persist differs between foil and paper, so each variant gets its
            // own material.
            return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                var m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white);
                // The property checks let this work with shaders that lack smoothness, metallic or
                // cull settings.
                if (m.HasProperty("_Smoothness"))
                    m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (m.HasProperty("_Metallic"))
                    m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                // Turning culling off keeps the flat pieces visible from both sides as they
                // tumble.
                if (m.HasProperty("_Cull"))
                    m.SetFloat("_Cull", (float)CullMode.Off);
                m.doubleSidedGI = true;
                return m;
            });
        }

        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view).transform;
            string[] cols = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            // Builds 56 paper pieces that cycle through the six colours.
            for (int i = 0; i < 56; i++)
            {
                var c = Hex(cols[i % cols.Length], 1f);
                bool foil = i % 5 == 0;
                // Every fifth piece is foil, and its colour alternates by parity: i = 0 and 10 get
                // the first foil colour, while i = 5 gets the second.
                if (foil) c = i % 2 == 0 ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f);
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            // নরম আলোর ঝলক (ছোটো বিন্দু)
            for (int i = 0; i < 10; i++)
            {
                // Every third glint gets a warm tint; the rest are white.
                var c = i % 3 == 0 ? Hex("ffe9a8", 1f) : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c,
                    spark = true });
            }
        }
    }
}
