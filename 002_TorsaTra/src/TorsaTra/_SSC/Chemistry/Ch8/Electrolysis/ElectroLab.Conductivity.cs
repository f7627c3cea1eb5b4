/*
 * Runs a conductance lab in which a probe rod is lowered into a chosen substance, a lamp glows by
 * that substance's level, and each first test fills one row of a journal. A second quiz compares
 * galvanic and electrolytic cells. The same part also keeps pooled sparks, drifting motes,
 * confetti and packed nucleon balls for the rest of the class. The state shared across these
 * methods is _cdCur (the current substance), _cdPick (guesses by key), _cdDone (keys already
 * tested), _cdOn (rod down) and _cdLc (smoothed lamp level). BuildCdInfo must create _cdRows
 * before ResetCd or CdReveal touch them, and the pool builders must run before Spawn, Burst or
 * Celebrate have anything to reuse.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // 8.2.1 / 8.3 · Conductance test: a rod dips in and a lamp's glow rises
        //   with how freely the substance carries charge.
        // ------------------------------------------------------------------
        void ResetCd()
        {
            // Clearing both sets and _cdRowN makes every substance testable again, and the next
            // reveal writes into journal row 0.
            _cdPick.Clear(); _cdDone.Clear(); _cdRowN = 0;
            // Each row is hidden through the parent of its first cell, which is the same object
            // CdReveal shows; rows with no cells or a destroyed first cell are skipped.
            foreach (var r in _cdRows) if (r.Count > 0 && r[0]) r[0].transform.parent.gameObject.SetActive(false);
            SetText(_cdLeft, "মোট " + ElectroContent.Bn(CdSubs.Length) + "টি পদার্থ।");
            _cdZoom = false;
            if (_cdRoot) _cdRoot.localPosition = CdOff;
            // Setting _cdLc to 0 starts the lamp dark instead of fading down from the last test.
            SetExtents(4.3f, 3.1f); _cdLc = 0f;
            SetTitle("কোনটায় বাতি জ্বলে?", Color.white);
            // A pick of -1 means the galvanic question is unanswered, which is the only state in
            // which CdGvPickOpt accepts a choice; mode 0 shows the electrolytic text first.
            _cdGvPick = -1; CdGvMode(0); CdGvAskUI(); Note(_cdGvMsg, "", 0);
            CdSelect(0);
        }

        /// <summary>
        /// UpdateCd calls this on every frame the rod has been down past 1.6 s, so the _cdDone
        /// check is what makes each substance key count only once. A test with no recorded guess
        /// counts as a miss, because TryGetValue fails.
        /// </summary>
        void CdReveal()
        {
            var s = CdSubs[_cdCur];
            if (_cdDone.Contains(s.k)) { return; }
            _cdDone.Add(s.k);
            bool right = _cdPick.TryGetValue(s.k, out int v) && v == CdRight(s);
            CdAskUI();
            Note(_cdMsg, (right ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + s.x, right ? 1 : 2);
            if (right) Celebrate(new Vector3(0f, 1.2f, 0f));
            // Rows fill in the order substances are tested, not in CdSubs order; the guard stops
            // writing once every row is used.
            if (_cdRowN < _cdRows.Count)
            {
                var row = _cdRows[_cdRowN++];
                SetText(row[0], s.n);
                // The journal reads the substance's own level L rather than the smoothed lamp:
                // above 0.6 is bright, above 0.1 is dim, otherwise off, so L = 0.3 is logged as
                // dim.
                SetText(row[1], s.L > 0.6f ? "উজ্জ্বল" : s.L > 0.1f ? "মৃদু" : "নেভা");
                SetText(row[2], s.car);
                SetText(row[3], s.cls);
                row[0].transform.parent.gameObject.SetActive(true);
            }
            // When every substance is done, the remaining-count line is replaced by the summary
            // sentence.
            int left = CdSubs.Length - _cdDone.Count;
            SetText(_cdLeft, left > 0 ? $"আরও {ElectroContent.Bn(left)}টি পদার্থ পরীক্ষা বাকি।" : "সব পদার্থ পরীক্ষা শেষ! খাতায় দেখুন: ধাতু-গ্রাফাইটে ইলেকট্রন চলে, তড়িৎ বিশ্লেষ্যে আয়ন চলে, আর অণু বা আটকে থাকা আয়ন বিদ্যুৎ বয় না।");
            CdUI();
        }

        /// <summary>
        /// Rebuilds the two action buttons and the three-step guide from the current state: Guide
        /// gets 3 once this substance is tested, 1 while no guess is recorded and 2 once a guess
        /// exists but no test has run, and the pointer moves to the substance list, the ask card or
        /// the test button to match.
        /// </summary>
        void CdUI()
        {
            var s = CdSubs[_cdCur];
            // The test button doubles as the lift button, so its label and lit state follow _cdOn.
            SetPillText(_cdTest, _cdOn ? "দণ্ড তুলে নিন" : "পরীক্ষা করুন");
            SetPillOn(_cdTest, _cdOn);
            SetPillText(_cdZoomBtn, _cdZoom ? "পুরো দৃশ্য দেখুন" : "ভেতরের কণা দেখুন");
            SetPillOn(_cdZoomBtn, _cdZoom);
            ShowActions(_cdTest, _cdZoomBtn);
            var o = new[] { "বাঁয়ে একটি পদার্থ বেছে নিন", "প্রশ্নে অনুমান করুন", "\"পরীক্ষা করুন\" চেপে বাতি দেখুন" };
            if (_cdDone.Contains(s.k)) { Guide(o, 3); PointAll(null, new[] { _cdSubBox }); }
            else if (!_cdPick.ContainsKey(s.k)) { Guide(o, 1); PointPanel(AskTargets(_cdAsk, 3)); }
            else { Guide(o, 2); Point(_cdTest); }
            UpdateBadge();
        }

        string CdBadge() => CdSubs[_cdCur].n + " · " + (_cdOn ? "দণ্ড ছোঁয়ানো" : "দণ্ড ওপরে");

        void UpdateCd(float dt)
        {
            // Nothing runs until the conductance rig exists.
            if (!_cdRoot) return;
            var s = CdSubs[_cdCur];
            // _cdTOn only grows while the rod is on, and it is not reset here.
            if (_cdOn) _cdTOn += dt;
            // The variable named from is the target height: the base while on, 1.1 above it while
            // off.
            float from = _cdOn ? _cdYb : _cdYb + 1.1f;
            // Each frame closes min(1, dt·4) of the gap, which is about 6.7% at 60 fps, and stops
            // once within 0.005 so CdSetProbe is not called forever.
            if (Mathf.Abs(_cdY - from) > 0.005f) CdSetProbe(_cdY + (from - _cdY) * Mathf.Min(1f, dt * 4f));
            // Touching needs the rod within 0.05 of the base, so the lamp stays dark during the
            // descent.
            bool touching = _cdOn && Mathf.Abs(_cdY - _cdYb) < 0.05f;
            // Brightness 0 insulator, 1 metal, the salts between. The glide smooths
            // the switch.
            _cdLc += ((touching ? s.L : 0f) - _cdLc) * Mathf.Min(1f, dt * 5f);
            // The result is recorded only once the rod has stayed down for 1.6 s.
            if (touching && _cdTOn > 1.6f) CdReveal();
            float flick = CdFlicker();
            // Bulb alpha runs from 0.35 to 0.75 with _cdLc (0.5 gives 0.55), and emission scales
            // with level, flicker and glowStrength.
            Tint(_cdBulb, Hex("fff3bf", 0.35f + 0.4f * _cdLc), Hex("ffd43b") * (1.6f * _cdLc * flick * glowStrength));
            // The filament shifts from grey toward orange as the lamp level rises.
            Tint(_cdFil, Color.Lerp(Hex("5c5f66"), Hex("ffa94d"), _cdLc), Hex("ffa94d") * (2f * _cdLc * flick));
            if (_cdGlow) TintColor(_cdGlow.GetComponent<MeshRenderer>(), new Color(1f, 0.83f, 0.23f, 0.9f * _cdLc * flick * glowStrength));

            // Electron dots drift along the wire at a speed set by the conducting level.
            for (int i = 0; i < _cdEDots.Count; i++)
            {
                // Dots sit a twelfth of the wire apart and advance at 0.35·L per clock second; the
                // double modulo keeps t in [0, 1) even for negative sums. For example, i = 3,
                // clock 2 and L = 1 give 0.25 + 0.7 = 0.95.
                float t = ((i / 12f + _clock * (touching ? 0.35f * s.L : 0f)) % 1f + 1f) % 1f;
                // With the rod up, each dot is frozen at its resting slot.
                if (!touching) t = i / 12f;
                // t maps to x from −1.05 to 1.05 along the wire, with a small fixed per-index
                // wobble in y and z.
                _cdEDots[i].transform.localPosition =
                    new Vector3(-1.05f + t * 2.1f, 1.2f + Mathf.Sin(i * 1.7f) * 0.05f, Mathf.Cos(i * 2.3f) * 0.05f);
            }
            for (int i = 0; i < _cdLatT.Count; i++)
            {
                // The jitter is a fresh offset from the stored rest position _cdLat each frame,
                // not an accumulated one, so lattice ions shake in place without drifting.
                if (_cdLatT[i]) _cdLatT[i].localPosition = _cdLat[i] + RndV(-0.025f, 0.025f);
            }
            if (_cdFlame != null) StepFlame(_cdFlame, dt, _clock);

            foreach (var p in _cdParts)
            {
                if (!p.t) continue;
                // A random kick scaled by dt keeps neutral particles wandering.
                var v = p.v + RndV(-1f, 1f) * dt;
                // Only charged particles are steered, and only while the rod touches.
                if (touching && p.q != 0)
                {
                    // Drawn to the rod of the opposite sign, so the kind of liquid
                    // reads from the motion alone.
                    float want = p.q > 0 ? 0.55f : -0.55f;
                    // The push is a constant 1.4 units/s² toward x = +0.55 for positive charge and
                    // −0.55 for negative, whichever side the particle is on.
                    v.x += Mathf.Sign(want - p.t.localPosition.x) * dt * 1.4f;
                }
                // Linear damping keeps the random kicks from building up speed.
                v *= 1f - dt * 1.5f;
                // Particles being drawn to a rod may move at 0.7; everything else is held to 0.25.
                float cap = touching && p.q != 0 ? 0.7f : 0.25f;
                if (v.magnitude > cap) v = v.normalized * cap;
                // Kept inside the vessel.
                var q = p.t.localPosition + v * dt;
                // The vessel is an ellipse with x semi-axis 1 and z semi-axis 0.6, and a point
                // outside is scaled back onto its edge. For example, (0.9, 0.3) gives fx ≈ 1.03,
                // so both x and z shrink by that factor.
                float fx = Mathf.Sqrt(q.x * q.x + (q.z / 0.6f) * (q.z / 0.6f));
                if (fx > 1f) { q.x /= fx; q.z /= fx; }
                // Height is clamped between the vessel floor and the liquid surface.
                q.y = Mathf.Clamp(q.y, 0.3f, 1.25f);
                // Charged particles are held at least 0.18 from the rod's x, on the side they came
                // from, so they crowd around it instead of passing through.
                if (touching && p.q != 0) { float want = p.q > 0 ? 0.55f : -0.55f; if (Mathf.Abs(q.x - want) < 0.18f) q.x = want + (q.x < want ? -0.18f : 0.18f); }
                p.v = v;
                p.t.localPosition = q;
                // Particles carrying a molecule turn 40° per second about their own up axis.
                if (p.mol != null) p.t.Rotate(0f, dt * 40f, 0f, Space.Self);
            }

            _cdAcc += dt;
            // The tip text is throttled to one update per 0.2 s, and this early return ends the
            // frame, so any per-frame work must sit above it.
            if (_cdAcc < 0.2f) return;
            _cdAcc = 0f;
            // The tip uses the smoothed _cdLc with cut-offs of 0.5 and 0.08, so it can show a dim
            // lamp while the glow is still rising.
            ShowTip("<b>" + s.n + "</b> · " + (touching ? _cdLc > 0.5f ? "বাতি জ্বলছে" : _cdLc > 0.08f ? "বাতি মৃদু জ্বলছে" : "বাতি জ্বলছে না" : "দণ্ড ওপরে তোলা"));
        }

        // ------------------------------------------------------------------
        // 8.2.2 / 8.3.2 · galvanic versus electrolytic, and who the anode is.
        // ------------------------------------------------------------------
        void CdGvMode(int m)
        {
            // Mode 0 is the electrolytic cell and any other value is the galvanic cell.
            MarkModes(_cdGvModes, m);
            SetText(_cdGvText, m == 0
                ? "<b>তড়িৎ বিশ্লেষ্য কোষ:</b> বাইরের ব্যাটারির বিদ্যুৎ দিয়ে এমন বিক্রিয়া ঘটানো হয় যা নিজে থেকে ঘটত না। <b>বিদ্যুৎ → রাসায়নিক শক্তি</b>। ব্যাটারি অ্যানোড থেকে ইলেকট্রন টেনে নেয়, তাই অ্যানোড ধনাত্মক।"
                : "<b>গ্যালভানিক কোষ</b> (যেমন ড্যানিয়েল সেল): নিজে থেকে ঘটা বিক্রিয়া থেকে বিদ্যুৎ পাওয়া যায়। <b>রাসায়নিক → বিদ্যুৎ শক্তি</b>। জিংক নিজে ইলেকট্রন ছেড়ে তারে ঠেলে দেয়, তাই অ্যানোড ঋণাত্মক।");
        }
        /// <summary>
        /// The question's correct index, 0, is passed only after a pick exists, and -1 is passed
        /// before that.
        /// </summary>
        void CdGvAskUI() => ShowAsk(_cdGvAsk, "অনুমান করুন", "গ্যালভানিক কোষে অ্যানোডের চিহ্ন কী?",
            new[] { "ঋণাত্মক (−)", "ধনাত্মক (+)" },
            _cdGvPick >= 0 ? 0 : -1, _cdGvPick);
        void CdGvPickOpt(int k)
        {
            // Only the first answer counts; later taps are ignored.
            if (_cdGvPick >= 0) return;
            _cdGvPick = k;
            // After answering, the panel switches to the galvanic text that explains the result.
            CdGvMode(1);
            CdGvAskUI();
            // Option 0 (negative anode) is the correct one, and it decides both the verdict prefix
            // and the note style.
            Note(_cdGvMsg, (k == 0 ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + "গ্যালভানিক কোষে অ্যানোড <b>ঋণাত্মক</b>। কিন্তু দুই কোষেই অ্যানোডে <b>জারণ</b> হয়, এটা কখনো বদলায় না; শুধু চিহ্ন বদলায়। গ্যালভানিক কোষে অ্যানোড নিজেই ইলেকট্রন তৈরি করে ঠেলে দেয় বলে ঋণাত্মক, আর তড়িৎ বিশ্লেষ্য কোষে ব্যাটারি অ্যানোড থেকে ইলেকট্রন টেনে নেয় বলে ধনাত্মক।", k == 0 ? 1 : 2);
        }

        /// <summary>
        /// Builds one pill per substance in CdSubs order, each passing its index to CdSelect, plus
        /// a three-option guess card and the test and zoom buttons; the panel becomes control root
        /// 0.
        /// </summary>
        void BuildCdControls(Transform content)
        {
            var box = VBox(content, 10f, "Conductivity Panel");
            var names = new string[CdSubs.Length];
            for (int i = 0; i < names.Length; i++) names[i] = CdSubs[i].n;
            _cdSubPills = Choices(box, "পদার্থ বাছুন", names, 16f, CdSelect, out _cdSubBox);
            _cdAsk = MakeAsk(box, "Ask Card", 3, CdPickOpt);
            NoteCard(box, out _cdMsg);
            Pause(box);
            _cdTest = ActionButton("পরীক্ষা করুন", CdToggleTest);
            _cdZoomBtn = ActionButton("ভেতরের কণা দেখুন", CdToggleZoom);
            // Slot 0 ties this panel to the conductance part.
            _ctrlRoots[0] = box.gameObject;
        }

        /// <summary>
        /// Must run before ResetCd and CdReveal, because it creates the hidden journal rows they
        /// toggle and fill.
        /// </summary>
        void BuildCdInfo(Transform content)
        {
            var box = VBox(content, 12f, "Conductivity Info");
            InfoHeader(box, "৮.৩.১ · Conductor & Electrolyte", ElectroContent.PartTags[0], "কোন পদার্থ দিয়ে বিদ্যুৎ যায়, আর কীভাবে?");
            var intro = InfoBlock(box, "Intro");
            InfoText(intro, "<b>ইলেকট্রনীয় পরিবাহী</b> (ধাতু, গ্রাফাইট): মুক্ত ইলেকট্রন চলে বিদ্যুৎ বয়, পদার্থ বদলায় না। <b>তড়িৎ বিশ্লেষ্য</b> (গলিত বা দ্রবীভূত আয়নিক যৌগ, এসিড, ক্ষার): আয়ন চলে বিদ্যুৎ বয়, সাথে রাসায়নিক পরিবর্তন ঘটে। কঠিন অবস্থায় এরা বিদ্যুৎ পরিবহন করে না।", 17f, CInk, "Body");

            // The journal: one hidden row per substance, shown as each is tested.
            var journal = Block(box, "Journal", "আপনার পরীক্ষার খাতা");
            List<TextMeshProUGUI> cells;
            // The header row's cells are not kept; cells is only reused as a throwaway out
            // variable.
            GridRow(journal, new[] { "পদার্থ", "বাতি", "কী চলে", "ধরন" }, true, out cells);
            // Clearing first keeps a rebuild from doubling the rows.
            _cdRows.Clear();
            for (int i = 0; i < CdSubs.Length; i++)
            {
                // One blank row per substance means the journal has room for every test.
                GridRow(journal, new[] { "", "", "", "" }, false, out List<TextMeshProUGUI> row);
                row[0].transform.parent.gameObject.SetActive(false);
                _cdRows.Add(row);
            }
            _cdLeft = InfoText(journal, "", 14f, CMuted, "Left");

            var cellBox = Block(box, "Cells", "দুই ধরনের তড়িৎ রাসায়নিক কোষ");
            // Two pills in one row, each calling CdGvMode with its index, so pill 0 is
            // electrolytic and pill 1 is galvanic.
            _cdGvModes = PillFlow(cellBox, "Cell Modes", 2, 1, 16f, CdGvMode);
            SetPillText(_cdGvModes[0], "তড়িৎ বিশ্লেষ্য কোষ");
            SetPillText(_cdGvModes[1], "গ্যালভানিক কোষ");
            _cdGvText = InfoText(cellBox, "", 16f, CInk, "Cell Text");
            GridRow(cellBox, new[] { "", "তড়িৎ বিশ্লেষ্য", "গ্যালভানিক" }, true, out cells);
            GridRow(cellBox, new[] { "শক্তি", "বিদ্যুৎ → রাসায়নিক", "রাসায়নিক → বিদ্যুৎ" }, false, out cells);
            GridRow(cellBox, new[] { "বিক্রিয়া", "ব্যাটারি লাগে", "নিজে থেকে ঘটে" }, false, out cells);
            GridRow(cellBox, new[] { "অ্যানোড", "+ (জারণ)", "− (জারণ)" }, false, out cells);
            GridRow(cellBox, new[] { "ক্যাথোড", "− (বিজারণ)", "+ (বিজারণ)" }, false, out cells);
            GridRow(cellBox, new[] { "উদাহরণ", "NaCl-এর তড়িৎ বিশ্লেষণ, প্রলেপ", "ড্যানিয়েল সেল, ড্রাই সেল" }, false, out cells);
            // The galvanic question has two options, handled by CdGvPickOpt.
            _cdGvAsk = MakeAsk(cellBox, "Galvanic Ask", 2, CdGvPickOpt);
            NoteCard(cellBox, out _cdGvMsg);

            var strong = Block(box, "Strong Weak", "তীব্র আর মৃদু তড়িৎ বিশ্লেষ্য");
            InfoText(strong, "<b>তীব্র</b> (NaCl, CuSO<sub>4</sub>, H<sub>2</sub>SO<sub>4</sub>): দ্রবণে প্রায় সব অণু আয়ন হয়ে যায়, বাতি উজ্জ্বল। <b>মৃদু</b> (CH<sub>3</sub>COOH, NH<sub>4</sub>OH): খুব অল্প অংশ আয়ন হয়, বেশিরভাগ অণু অক্ষত থাকে, বাতি মিটমিট করে। \"ভেতরের কণা দেখুন\" চেপে দুই ধরনের দ্রবণের কণা তুলনা করুন।", 16f, CInk, "Body");
            // Pane 0 pairs with control root 0 from BuildCdControls.
            _panes[0] = box.gameObject;
        }

        // ------------------------------------------------------------------
        // Sparks, motes and confetti.
        // ------------------------------------------------------------------
        Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

        /// <summary>
        /// Makes SparkCount inactive quads up front, so bursts reuse objects instead of creating
        /// new ones.
        /// </summary>
        void BuildSparks()
        {
            // All burst motes instance one unit quad and share one unlit material;
            // colour and brightness are set per spark.
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var g = Node("Spark", _sparkRoot, false);
                var mf = Get<MeshFilter>(g);
                var mr = Get<MeshRenderer>(g);
                // Every spark shares one mesh and one material, and per-spark colour goes through
                // TintColor.
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;

                // The quads neither cast nor receive shadows.
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;

                // Parked until a burst reuses it.
                g.SetActive(false);
                // Sparks join the shared _billboards list, which motes also use.
                _billboards.Add(g.transform);
                // Only the transform and renderer are set here; velocity, colour and life are
                // filled in by Spawn.
                _sparks.Add(new Spark { t = g.transform, r = mr });
            }
        }

        // One burst mote, placed in the rig's local space.
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // Without a pool, or outside play mode, nothing is spawned.
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            // Slots are reused round-robin, so when more sparks are spawned than the pool holds,
            // the one spawned longest ago is taken over; with 64 slots, index 63 wraps to 0.
            var s = _sparks[_sparkNext]; _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            // Life is at least 0.05 s, and max keeps the starting life so the fade fraction can be
            // computed.
            s.v = vel; s.c = c; s.size = size; s.life = s.max = Mathf.Max(0.05f, life); s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>
        /// Each of the n motes gets a random direction, 40–100% of speed and 60–100% of life.
        /// </summary>
        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
                Spawn(local,
                    UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f)),
                    c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }

        void StepSparks(float dt)
        {
            // A zero dt, as when paused, leaves every spark frozen.
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                // Spent sparks have life ≤ 0 and are skipped.
                if (s.life <= 0f) continue;
                s.life -= dt;
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // Drag is a per-1/60 s factor raised to dt·60, so the slowdown does not depend on
                // frame rate; 0.96 over 1/30 s gives 0.9216.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                // Shrinks and fades as its life runs out.
                float f = s.life / s.max;
                // Scale eases from full size to 40% and alpha falls linearly with the remaining
                // fraction.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * f));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(f * glowStrength)));
            }
        }

        void ClearSparks()
        {
            foreach (var s in _sparks)
            {
                // Zero life makes StepSparks skip the spark until Spawn revives it.
                s.life = 0f;
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The fixed seed 17 gives the same cloud layout on every build, and each call adds its own
        /// Motes root.
        /// </summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view, false).transform;
            var rng = new System.Random(17);
            // R returns a uniform value from a up to b.
            float R(float a, float b) { return a + (float)rng.NextDouble() * (b - a); }
            for (int i = 0; i < count; i++)
            {
                var g = Node("Mote", root, false);
                Get<MeshFilter>(g).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(g);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                _billboards.Add(g.transform);
                // Each mote's colour lies between the tint and halfway to white.
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = g.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f), a = R(0.15f, 0.45f),
                };
                g.transform.localPosition = m.home;
                g.transform.localScale = Vector3.one * m.size;
                // This starting alpha only lasts until StepMotes overwrites it.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// Positions are a pure function of the elapsed time t, not of dt, so motes never drift
        /// from home.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                float p = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(p) * m.amp.x,
                    Mathf.Sin(p * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(p * 0.9f) * m.amp.z);
                // Blink, so the cloud is never still.
                float b = 0.55f + 0.45f * Mathf.Sin(p * 3.1f);
                // b swings between 0.1 and 1.0, scaling the mote's own alpha and glowStrength.
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * b * glowStrength));
            }
        }

        /// <summary>
        /// There are two cache keys, one for the paper finish and one for the foil finish, and the
        /// factory builds a lit white material for each.
        /// </summary>
        Material ConfettiPaper(bool foil)
        {
            return Persist<Material>(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                // Matte paper or shiny foil.
                var m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white);
                // Each property is set only if the shader has it.
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);   // both faces, so it reads top and bottom as it turns
                m.doubleSidedGI = true;
                return m;
            });
        }

        /// <summary>
        /// Builds 56 slips whose colours cycle through six hues, where every fifth slip is foil
        /// (even i gold, odd i silver, so i = 15 is silver), then 10 glints.
        /// </summary>
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            var hues = new[] { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            for (int i = 0; i < 56; i++)
            {
                var c = Hex(hues[i % hues.Length]);
                bool foil = i % 5 == 0;
                if (foil) c = i % 2 == 0 ? Hex("f2c94c") : Hex("e3e8ef");   // gold and silver

                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            // A few glints that fly out and burn out fast.
            for (int i = 0; i < 10; i++)
            {
                // Glints 0, 3, 6 and 9 take a warm tint and the rest are white.
                var c = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                // spark = true sends a glint down the straight-flight branch in Celebrate and
                // StepConfetti.
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
            }
        }

        /// <summary>Falling slips and flying glints from above the work. Call after each correct choice.</summary>
        void Celebrate(Vector3 at)
        {
            // Confetti only flies in play mode.
            if (!Application.isPlaying) return;

            // The fall takes its scale from the content.
            ContentExtents(out float w, out float h);
            // Extents are floored at 1, so tiny content still gets a visible fall.
            w = Mathf.Max(1f, w); h = Mathf.Max(1f, h);
            float span = Mathf.Max(w, h);

            // Gravity, terminal speed and flutter scale with the content; with h = 3, gravity is
            // 3.3, terminal speed 1.26, and slips start at y = 2.46.
            _cfGravity = h * 1.1f;
            _cfTerminal = h * 0.42f;
            _cfFlutter = w * 0.06f;
            Vector3 top = new Vector3(0f, h * 0.82f, 0f);
            foreach (var c in _confetti)
            {
                // Every piece is relaunched, including any still in flight from an earlier call.
                c.t.gameObject.SetActive(true);
                c.t.localPosition = top + UnityEngine.Random.insideUnitSphere * span * 0.04f;

                if (c.spark)
                {
                    // Glints get a random direction at 0.25–0.6 of span per second and live
                    // 0.4–0.7 s.
                    c.v = UnityEngine.Random.onUnitSphere * span * (0.25f + UnityEngine.Random.value * 0.35f);
                    c.max = c.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    c.size = Vector3.one * span * (0.07f + UnityEngine.Random.value * 0.05f);
                    c.t.localScale = c.size;
                }
                else
                {
                    // Slips launch upward at 0.15–0.9 of 0.9·h, scatter sideways by up to 1.05·w,
                    // and get a little depth.
                    c.v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * w * 1.05f,
                                      UnityEngine.Random.Range(0.15f, 0.9f) * h * 0.9f,
                                      UnityEngine.Random.Range(-0.4f, 0.4f) * span * 0.2f);
                    c.axis = UnityEngine.Random.onUnitSphere;
                    // Tumble speed is 240–620°/s in a random direction.
                    c.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                    c.phase = UnityEngine.Random.value * 6.283f;
                    c.sway = 0.5f + UnityEngine.Random.value;
                    c.max = c.life = 3.4f + UnityEngine.Random.value * 1.2f;
                    // A slim rectangle, never square.
                    float wd = span * (0.024f + UnityEngine.Random.value * 0.012f);
                    c.size = new Vector3(wd, wd * (.5f + UnityEngine.Random.value * .2f), 1f);
                    c.rot = UnityEngine.Random.rotation;
                    c.t.localRotation = c.rot;
                    c.t.localScale = c.size;
                    // Emission is a faint 8% of the slip's colour, so slips stay visible in shade.
                    Tint(c.r, c.c, c.c * 0.08f);
                }
            }
        }

        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            // Drag is exponential in dt, so it is frame-rate independent; over 1 s it leaves
            // e^−1.3 ≈ 27% of the drift.
            float drag = Mathf.Exp(-dt * 1.3f);                  // horizontal drag, which is what gives the drift its weight
            foreach (var c in _confetti)
            {
                if (c.life <= 0f) continue;
                c.life -= dt;
                if (c.spark)
                {
                    // The glints fly straight and burn out: no gravity, no tumble, no flutter.
                    c.t.localPosition += c.v * dt;
                    // Glints lose speed by e^−4dt with no gravity.
                    c.v *= Mathf.Exp(-dt * 4f);
                    float fr = Mathf.Clamp01(c.life / c.max);
                    c.t.localScale = c.size * (0.3f + 0.7f * fr);
                    // Alpha falls with the square of the remaining fraction, so at half life it is
                    // 0.25.
                    TintColor(c.r, new Color(c.c.r, c.c.g, c.c.b, fr * fr * glowStrength));
                    if (c.life <= 0f) c.t.gameObject.SetActive(false);
                    continue;
                }

                // Gravity accelerates the fall, the drag bleeds off the drift, and above
                // the terminal speed the drop settles to a steady flutter.
                c.v.y -= _cfGravity * dt;
                c.v.x *= drag; c.v.z *= drag;
                // Beyond terminal speed, the fall is eased back toward it rather than clamped
                // hard.
                if (c.v.y < -_cfTerminal) c.v.y = Mathf.Lerp(c.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                // Pieces with more sway also sway faster.
                c.phase += dt * (2.6f + c.sway * 1.6f);
                var side = new Vector3(Mathf.Cos(c.phase), 0f, Mathf.Sin(c.phase * 0.8f)) * (c.sway * _cfFlutter);
                // Flutter scales with how near the fall is to terminal speed: zero while rising,
                // and half at vy = −0.63 when the terminal speed is 1.26.
                c.t.localPosition += (c.v + side * Mathf.Clamp01(-c.v.y / Mathf.Max(.01f, _cfTerminal))) * dt;

                // Tumble accumulates about each slip's own random axis.
                c.rot = Quaternion.AngleAxis(c.spin * dt, c.axis) * c.rot;
                c.t.localRotation = c.rot;
                // Shrinks to nothing in its last 0.7 s.
                float f = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(c.life / 0.7f));
                // Thickness stays 1 and only width and height shrink with the smoothed fraction.
                c.t.localScale = new Vector3(c.size.x * f, c.size.y * f, 1f);
                if (c.life <= 0f) c.t.gameObject.SetActive(false);
            }
        }

        void ClearConfetti()
        {
            foreach (var c in _confetti)
            {
                c.life = 0f;
                // As with sparks, zero life parks each piece until Celebrate relaunches it.
                if (c.t) c.t.gameObject.SetActive(false);
            }
        }

        // ------------------------------------------------------------------
        // Nuclei: protons and neutrons packed into a ball.
        // ------------------------------------------------------------------
        void NucleonMats()
        {
            // Proton and neutron materials are stored in _pMat and _nMat, which the material
            // callback in MakeNucleus reads.
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * .6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * .6f);
        }

        /// <summary>
        /// Positions for <paramref name="count"/> balls of radius <paramref name="r0"/>,
        /// spread evenly through a sphere on a golden-angle spiral.
        /// </summary>
        static List<Vector3> Slots(int count, float r0)
        {
            var list = new List<Vector3>();
            // Radius grows with the cube root of the count, so each ball keeps about the same
            // volume; 8 balls of r0 0.1 give 0.1·1.15·2 = 0.23.
            float radius = r0 * 1.15f * Mathf.Pow(Mathf.Max(count, 1), 1f / 3f);
            for (int i = 0; i < count; i++)
            {
                // Evenly spaced cosines give each index its own polar band; with i = 0 and count
                // 4, theta = acos(0.75).
                float theta = Mathf.Acos(1f - 2f * (i + 0.5f) / count);
                // Azimuth steps by a full golden-ratio turn per index, which is equivalent to the
                // golden angle, so neighbours never line up.
                float phi = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // Distance is the cube root of a golden-ratio fraction, which fills the volume
                // evenly instead of crowding the centre; a single ball sits at the origin.
                float d = count == 1 ? 0f : radius * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                list.Add(d * new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)));
            }
            return list;
        }

        /// <summary>
        /// Builds count balls on the Slots positions, decides for each whether it is a proton, and
        /// returns their home positions and phases.
        /// </summary>
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            var slots = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // Protons spread evenly through the packing order.
                bool isP = Mathf.FloorToInt((i + 1) * (float)protons / count) > Mathf.FloorToInt(i * (float)protons / count);
                // Names carry a two-digit index, and the material is chosen from isP through the
                // callback.
                var mr = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                mr.transform.localPosition = slots[i];
                // Phase i·1.7 gives each nucleon its own offset.
                list.Add(new Nucleon { r = mr, home = slots[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }
    }
}
