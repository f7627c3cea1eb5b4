/*
 * Runs the cotton-plug diffusion experiment: ammonia enters the glass tube from the left and
 * hydrogen chloride from the right, and they meet to form a white ammonium chloride ring.
 * BuildCottonStage makes the 3D tube, plugs, ruler, molecules, ring and smoke, and
 * BuildCottonControls and BuildCottonInfo make the side panels. The run is a small state machine
 * driven by _ctT and _ctMet: _ctT below zero means idle, _ctT at zero or above with _ctMet false
 * means running, and _ctMet true means the ring has formed. The user must pick a guess before
 * CottonStart will start a run. Each frame UpdateCotton advances the run, detects the meeting and
 * animates the ring. Every state change calls CottonUI so the pills, reading, title and questions
 * stay in step.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab
    {
        // ════════════════════════════════════════════════════════
        //  TAB 2 — COTTON PLUGS AND RATES (Graham's law)
        // ════════════════════════════════════════════════════════

        // √(36.5/17): Graham's law rate ratio of NH3 to HCl.
        // The meet point is the fraction of the tube NH3 travels.
        private static float RateRatio { get { return Mathf.Sqrt(36.5f / 17f); } }          // 1.47
        /// <summary>
        /// Worked value: 1.465 / 2.465 ≈ 0.594, so in a 100 cm tube the ring sits about 59.4 cm
        /// from the NH3 end and 40.6 cm from the HCl end.
        /// </summary>
        private static float MeetFrac { get { return RateRatio / (1f + RateRatio); } }     // the ring lands this fraction from NH3

        /// <summary>
        /// Drops every handle into the cotton stage so later checks such as `if (_ctRing)` skip
        /// cleanly. The three gas and smoke lists are emptied rather than nulled, so
        /// BuildCottonStage can add to them again. _ctGuess is nulled here because
        /// BuildCottonControls creates it afresh.
        /// </summary>
        private void ClearCottonRefs()
        {
            _ctRoot = _ctRing = null;
            _ctRingR = _ctRingGlow = null;
            _ctNh3.Clear();
            _ctHcl.Clear();
            _ctSmoke.Clear();
            _ctTitle = null;
            _ctGuess = null;
            _ctGo = _ctAgain = null;
            _ctHeat = null;
            _ctMsg = _ctRead = null;
            _ctAskWrap = null;
            _ctAsk = null;
        }

        /// <summary>
        /// Builds the scene along the x axis, with NH3 on the negative side and HCl on the positive
        /// side. The 6.4-unit ruler runs from x = -3.2 to 3.2 and stands for 100 cm, so 1 cm ≈
        /// 0.064 units. UpdateCotton relies on that same span.
        /// </summary>
        private void BuildCottonStage()
        {
            _ctRoot = Node("Cotton Model", _view, true).transform;

            // The tube: the cylinder mesh laid on its side.
            MeshRenderer tubeR = Part3D(_ctRoot, "Glass Tube", CylMesh, GlassMat,
                new Vector3(0f, 0f, 0f),
                new Vector3(0.68f, 6.7f, 0.68f), Hex("cfe6ff", 0.18f), new Color());
            // The cylinder's long axis is local y (scale 6.7). A 90° turn about Z lays it along x,
            // between the two plugs.
            tubeR.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

            // The two cotton plugs, one at each end, with their labels.
            for (int side = 0; side < 2; side++)
            {
                // dir is -1 for the NH3 end (side 0) and +1 for the HCl end. It mirrors the plug
                // and its labels about the tube centre.
                float dir = side == 0 ? -1f : 1f;
                Transform plug = Node(side == 0 ? "NH3 Cotton" : "HCl Cotton", _ctRoot, false).transform;
                plug.localPosition = new Vector3(dir * 3.25f, 0f, 0f);
                // Nine white orbs with random offsets and sizes clump into one irregular plug at x
                // = ±3.25.
                for (int i = 0; i < 9; i++)
                {
                    Orb(plug, "Fluff " + (i + 1),
                        new Vector3(Random.Range(-0.15f, 0.15f), Random.Range(-0.18f, 0.18f), Random.Range(-0.18f, 0.18f)),
                        Random.Range(0.13f, 0.19f), Hex("f8f9fa", 1f), Hex("ffffff", 1f) * 0.08f);
                }
                Label(_ctRoot, side == 0 ? "NH<sub>3</sub>" : "HCl",
                    side == 0 ? Hex("74c0fc", 1f) : Hex("c0eb75", 1f), 2.6f,
                    side == 0 ? "NH3 Label" : "HCl Label", false).transform.localPosition = new Vector3(dir * 3.35f, 0.75f, 0f);
                Label(_ctRoot, side == 0 ? "ভর ১৭" : "ভর ৩৬.৫", CMuted, 1.7f,
                    side == 0 ? "NH3 Mass" : "HCl Mass", false).transform.localPosition = new Vector3(dir * 3.35f, 0.42f, 0f);
            }

            // The ruler under the tube, marked 0 to 100 cm.
            Box(_ctRoot, "Ruler", new Vector3(0f, -0.72f, 0f), new Vector3(6.4f, 0.16f, 0.05f), Hex("fff3bf", 1f), new Color());
            // Eleven ticks, 0.64 units apart. Ticks 0, 5 and 10 (0, 50 and 100 cm) are twice as
            // tall, and only the even ticks get a label (0, 20 … 100 cm).
            for (int i = 0; i <= 10; i++)
            {
                float x = -3.2f + 6.4f * i / 10f;
                Box(_ctRoot, "Tick " + i, new Vector3(x, -0.62f, -0.03f),
                    new Vector3(0.02f, i % 5 == 0 ? 0.16f : 0.08f, 0.01f), Hex("343a40", 1f), new Color());
                if (i % 2 == 0)
                    Label(_ctRoot, MatterContent.Bn(i * 10), Hex("fff3bf", 1f), 1.5f, "Cm " + (i * 10), false)
                        .transform.localPosition = new Vector3(x, -1.02f, 0f);
            }

            // The two gases: many small molecules, two rates.
            for (int i = 0; i < 30; i++)
            {
                // Each molecule is created at the origin and left for UpdateCotton to place and
                // show. u is its fixed fraction of the distance behind its gas front, and y, z and
                // ph give each molecule its own sideways offset and wobble phase.
                MeshRenderer ar = Orb(_ctRoot, "NH3 " + (i + 1), Vector3.zero, 0.07f,
                    Hex("74c0fc", 1f), Hex("4dabf7", 1f) * 0.7f);
                _ctNh3.Add(new GasBit { t = ar.transform, u = Random.value, y = Random.Range(-0.2f, 0.2f), z = Random.Range(-0.2f, 0.2f), ph = i * 1.3f });
                MeshRenderer hr = Orb(_ctRoot, "HCl " + (i + 1), Vector3.zero, 0.07f,
                    Hex("c0eb75", 1f), Hex("94d82d", 1f) * 0.7f);
                _ctHcl.Add(new GasBit { t = hr.transform, u = Random.value, y = Random.Range(-0.2f, 0.2f), z = Random.Range(-0.2f, 0.2f), ph = i * 1.7f });
            }

            // The white ring — a TORUS in the tube cross-section, never a
            // flat patch floating in the middle.
            GameObject ritem = Ring(_ctRoot, "NH4Cl Ring", 0.3264f, 0.06f, Hex("ffffff", 1f), false);
            // The ring uses the same 90° Z turn as the tube, so it encircles the tube's long axis
            // instead of facing the camera.
            _ctRing = ritem.transform;
            _ctRing.localRotation = Quaternion.Euler(0f, 0f, 90f);
            _ctRingR = ritem.GetComponent<MeshRenderer>();
            Transform rgl = Glow(_ctRoot, Hex("ffffff", 0.9f), 1.4f, "Ring Glow", false);
            _ctRingGlow = rgl.GetComponent<MeshRenderer>();

            // A short cloud of fine white solid particles around the ring.
            for (int i = 0; i < 16; i++)
            {
                // Sixteen smoke particles start at the origin. UpdateCotton shows and scatters
                // them only after the gases meet.
                MeshRenderer cr = Orb(_ctRoot, "Smoke " + (i + 1), Vector3.zero, 0.09f,
                    Hex("f8f9fa", 0.9f), Hex("ffffff", 1f) * 0.3f);
                _ctSmoke.Add(cr.transform);
            }

            _ctTitle = Label(_ctRoot, "", CLabel, 3.4f, "Name Label", false);
            _ctTitle.transform.localPosition = new Vector3(0f, GraphY1, 0f);
            _result3D = ResultLabel(_ctRoot, 1.45f, 9f);
        }

        // ---------- Controls ----------

        private void BuildCottonControls(Transform content)
        {
            // Builds the control column from top to bottom: guess card, heat switch, start and
            // again buttons, message note, distance reading, then the questions. The column is
            // stored under _ctrlRoots[Part].
            RectTransform col = VBox(content, 10f, "Cotton Panel");

            // ASK FIRST — the guess comes before anything moves.
            RectTransform guessCard = Card(col, "Guess Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            InfoText(guessCard, "<b>আগে অনুমান করুন:</b> নলের কোথায় সাদা বলয় তৈরি হবে?", 16f, CInk, "Question");
            RectTransform gStack = VBox(guessCard, 6f, "Guess Buttons");
            _ctGuess = new System.Collections.Generic.List<Pill>();
            for (int i = 0; i < MatterContent.CGuess.Length; i++)
            {
                // The loop index is copied into k so each pill's delegate keeps its own index
                // instead of sharing the loop variable.
                int k = i;
                Pill p = MakePill(gStack, MatterContent.CGuess[i], 1, delegate { CottonGuess(k); }, 16f);
                WidePill(p);
                _ctGuess.Add(p);
            }

            // Heating is refused while a run is in progress, so the speed cannot change mid-run.
            // It can be toggled when idle or after the ring forms.
            _ctHeat = Switch(col, "নল হালকা গরম করুন", delegate
            {
                if (_ctT >= 0f && !_ctMet)
                    return;
                _ctHot = !_ctHot;
                SetSwitch(_ctHeat, _ctHot);
            });

            RectTransform actions = HBox(col, 8f, TextAnchor.MiddleLeft, "Cotton Actions");
            _ctGo = MakePill(actions, "তুলা বসিয়ে শুরু করুন", 0, CottonStart, 17f);
            // "Again" resets with the guess kept, so the user can rerun, for example with the tube
            // heated, without guessing again.
            _ctAgain = MakePill(actions, "আবার", 1, delegate { CottonReset(true); }, 16f);
            NoteCard(col, out _ctMsg);

            // The reading — the distance each gas travelled.
            RectTransform readCard = Card(col, "Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(readCard, "মাপজোক", "নল ১০০ সেমি");
            _ctRead = InfoText(readCard, "", 16f, CInk, "Values");

            // After the reaction — the questions.
            _ctAskWrap = VBox(col, 10f, "Ask Wrap");
            // The questions sit in _ctAskWrap, which CottonUI keeps hidden until the ring has
            // formed.
            _ctAsk = MakeAsk(_ctAskWrap, "Cotton Ask", MatterContent.CQuiz, null);

            Pause(col);
            _ctrlRoots[Part] = col.gameObject;
        }

        /// <summary>
        /// Builds the explanation pane and stores it under _panes[Part]. The 1.47, 59.4 cm and 40.6
        /// cm figures in the calculation text are typed in by hand and match RateRatio and MeetFrac
        /// only for the masses 17 and 36.5.
        /// </summary>
        private void BuildCottonInfo(Transform content)
        {
            RectTransform col = VBox(content, 12f, "Cotton Info");

            InfoHeader(col, "গ্রাহামের ব্যাপন সূত্র", MatterContent.PartTags[1], "হালকা গ্যাস আগে ছড়ায়");

            RectTransform intro = InfoBlock(col, "Intro");
            InfoText(intro,
                "একটি লম্বা কাচনলের এক মুখে <b>গাঢ় অ্যামোনিয়া দ্রবণে ভেজানো তুলা</b>, অন্য মুখে " +
                "<b>গাঢ় হাইড্রোক্লোরিক এসিডে ভেজানো তুলা</b> দেওয়া হয়। দুই গ্যাস নলের ভেতর ব্যাপিত হয়ে " +
                "যেখানে মেলে সেখানে <b>অ্যামোনিয়াম ক্লোরাইডের (NH<sub>4</sub>Cl) সাদা বলয়</b> তৈরি হয়।",
                18f, CInk, "Body");
            RectTransform calc = Block(col, "Calculation", "হিসাব করে দেখি");
            InfoText(calc, "r<sub>NH3</sub> / r<sub>HCl</sub> = √(M<sub>HCl</sub> / M<sub>NH3</sub>) = √(৩৬.৫ / ১৭) ≈ <b>১.৪৭</b><br>১০০ সেমি নলে বলয়: NH<sub>3</sub> প্রান্ত থেকে প্রায় <b>৫৯.৪ সেমি</b>, HCl প্রান্ত থেকে প্রায় <b>৪০.৬ সেমি</b>।", 16f, CStageInk, "Text");
            PointCards(col, MatterContent.CPoints);
            ExampleCards(col, MatterContent.CExamples);

            _panes[Part] = col.gameObject;
        }

        // ---------- Interaction ----------

        private void ResetCotton()
        {
            // Clears the question answers and does a full reset. Because keepGuess is false, the
            // user has to guess again.
            AskReset(_ctAsk);
            CottonReset(false);
        }

        private void CottonReset(bool keepGuess)
        {
            // Setting _ctT to -1 returns the stage to idle. CottonGuess, CottonStart, CottonUI and
            // UpdateCotton all test `_ctT >= 0f` to tell idle from running.
            _ctT = -1f;
            _ctMet = false;
            _ctHot = false;
            if (!keepGuess)
                _ctPick = -1; // fresh scenario → guess again
            SetSwitch(_ctHeat, false);
            // The "run it again, try heating" note is shown only when a guess survives the reset.
            // A full reset leaves the note blank.
            Note(_ctMsg, keepGuess && _ctPick >= 0 ? "আবার চালিয়ে দেখুন। এবার নল গরম করে দেখতে পারেন বলয় কোথায় হয়।" : "", 0);
            CottonUI();
        }

        private void CottonGuess(int i)
        {
            // _ctT stays at zero or above even after the ring forms, so the guess also stays
            // locked after the run. Only a reset reopens it.
            if (_ctT >= 0f)
                return; // the guess is locked once it runs
            _ctPick = i;
            Done("c_guess");
            Note(_ctMsg, "অনুমান: <b>" + MatterContent.CGuess[i] + "</b>। এবার পরীক্ষা শুরু করুন।", 0);
            CottonUI();
        }

        private void CottonStart()
        {
            if (_ctPick < 0)
                return; // guessing is the whole point of this tab
            // A restart is refused while the gases are still travelling. After the ring has formed
            // it is allowed and starts a fresh run from _ctT = 0.
            if (_ctT >= 0f && !_ctMet)
                return;
            Done("c_go");
            _ctT = 0f;
            _ctMet = false;
            Note(_ctMsg, "দুই প্রান্ত থেকে গ্যাস ছড়াচ্ছে। নীল NH<sub>3</sub>, সবুজ HCl।", 0);
            CottonUI();
        }

        // Combined approach speed of the two fronts; heating the tube speeds both.
        private float CottonSpeed { get { return (_ctHot ? 1.6f : 1f) * 2.2f * TubeHalf * 2f / 8f; } }

        /// <summary>
        /// Refreshes every piece of cotton-stage UI from the state fields alone, so it can be
        /// called after any change.
        /// </summary>
        private void CottonUI()
        {
            if (_ctGuess != null)
                for (int i = 0; i < _ctGuess.Count; i++)
                {
                    // While a run is going or has finished, every option except the picked one is
                    // disabled.
                    SetPillOn(_ctGuess[i], i == _ctPick);
                    SetPillDisabled(_ctGuess[i], _ctT >= 0f && i != _ctPick);
                    // Once the ring has formed, mark the right answer and a wrong pick.
                    if (_ctMet && i == 2)
                        _ctGuess[i].fill.color = CRight; // the ring formed next to HCl
                    if (_ctMet && i == _ctPick && i != 2)
                        _ctGuess[i].fill.color = CWrong;
                }

            // The start pill needs a guess and is greyed out only while a run is in progress. Once
            // the ring forms it becomes "run again".
            SetPillDisabled(_ctGo, _ctPick < 0 || (_ctT >= 0f && !_ctMet));
            SetPillText(_ctGo, _ctMet ? "আবার চালান" : "তুলা বসিয়ে শুরু করুন");

            // How far each gas got in the 100 cm tube before meeting: NH3 is lighter
            // and faster, so NH3 travels √(36.5/17)≈1.47× as far as HCl.
            float nFar = _ctMet ? 100f * MeetFrac : 0f;
            // The ratio shown is MeetFrac / (1 − MeetFrac), which equals RateRatio by
            // construction. For example, 59.4 / 40.6 ≈ 1.46, next to √(36.5/17) printed as 1.47.
            SetText(_ctRead, _ctMet
                ? "NH<sub>3</sub> গেছে <b>" + MatterContent.Bn(nFar, 1) + " সেমি</b> · HCl গেছে <b>" + MatterContent.Bn(100f - nFar, 1) + " সেমি</b><br>অনুপাত " + MatterContent.Bn(nFar / (100f - nFar), 2) + " ≈ √(৩৬.৫/১৭) = " + MatterContent.Bn(RateRatio, 2) +
                  (_ctHot ? "<br><size=85%>গরম নলে সময় কম লাগল, কিন্তু বলয় একই জায়গায়!</size>" : "")
                : "বলয় তৈরি হলে দূরত্ব এখানে দেখাবে।");

            // The questions appear only once the ring exists.
            if (_ctAskWrap)
                _ctAskWrap.gameObject.SetActive(_ctMet);

            SetLabel(_ctTitle,
                _ctMet
                    ? "বলয় NH<sub>3</sub> থেকে " + MatterContent.Bn(100f * MeetFrac, 1) + " সেমি দূরে"
                    : (_ctT >= 0f ? "গ্যাস ব্যাপিত হচ্ছে…" : "কাচনলের দুই মুখে তুলা"),
                CLabel);
            // The tip shows only while a run is in progress and is cleared in every other state.
            ShowTip(_ctT >= 0f && !_ctMet ? "NH<sub>3</sub>-এর অগ্রভাগ HCl-এর চেয়ে প্রায় <b>১.৫ গুণ</b> দ্রুত এগোচ্ছে।" : "");
            UpdateBadge();
        }

        // ---------- Animation ----------

        private void UpdateCotton(float dt, float raw)
        {
            // Time.time drives the wobble and pulse. dt drives the run itself, so frames with dt
            // of 0 move the molecules but do not advance the experiment.
            float t = Time.time;

            // Distance each gas has travelled along the tube so far.
            // Graham: the lighter molecule is faster by √(36.5/17).
            float maxRun = 6.4f;
            // The two speeds split the combined CottonSpeed in the ratio RateRatio : 1, so both
            // fronts reach the meeting point at the same moment. Heating scales both speeds
            // equally, so the ring forms sooner but in the same place.
            float nhSpeed = CottonSpeed * RateRatio / (1f + RateRatio);
            float hclSpeed = CottonSpeed / (1f + RateRatio);

            // Detect the meeting point from time, then latch it so the
            // swirl during the ring fade-in cannot drift the position.
            if (_ctT >= 0f && !_ctMet && dt > 0f)
            {
                _ctT += dt;
                // The fronts meet when their combined distance covers the 6.4-unit ruler, that is
                // when _ctT = 6.4 / CottonSpeed. At that moment NH3 has moved 6.4 × 0.594 ≈ 3.80
                // units and HCl 2.60.
                if ((nhSpeed + hclSpeed) * _ctT >= maxRun)
                {
                    _ctMet = true;
                    _ctMeetT = _ctT;
                    // Only option index 2 counts as correct, the same index CottonUI paints as the
                    // right answer.
                    bool right = _ctPick == 2;
                    Note(_ctMsg, (right ? "<b>অনুমান ঠিক!</b> " : "<b>অনুমান মেলেনি।</b> ") +
                        "সাদা বলয় তৈরি হলো <b>HCl-এর প্রান্তের কাছে</b>। হালকা NH<sub>3</sub> (১৭) ভারী HCl (৩৬.৫)-এর চেয়ে দ্রুত ব্যাপিত হয়ে বেশি পথ গেছে।",
                        right ? 1 : 2);
                    ShowFlash("NH<sub>3</sub> + HCl → NH<sub>4</sub>Cl",
                        "সাদা অ্যামোনিয়াম ক্লোরাইডের বলয়", 3f);
                    if (right)
                        Celebrate(new Vector3(-3.2f + maxRun * MeetFrac, 0f, 0f));
                    CottonUI();
                }
            }

            // After meeting, the fronts use the latched _ctMeetT because _ctT keeps running below
            // to drive the ring fade-in. Each front is also capped at its share of the ruler, so
            // neither passes the ring.
            float left = _ctT < 0f ? 0f : Mathf.Min(nhSpeed * (_ctMet ? _ctMeetT : _ctT), maxRun * MeetFrac);
            float right2 = _ctT < 0f ? 0f : Mathf.Min(hclSpeed * (_ctMet ? _ctMeetT : _ctT), maxRun * (1f - MeetFrac));

            // Each gas's molecules spread behind its front (u^0.7), with a small jitter.
            void Place(System.Collections.Generic.List<GasBit> list, float front, float from, float dir)
            {
                foreach (GasBit b in list)
                {
                    // Molecules stay hidden before a run and until their front has moved past 0.05
                    // units. SetActive is called only when the state actually changes.
                    bool on = _ctT >= 0f && front > 0.05f;
                    if (b.t.gameObject.activeSelf != on)
                        b.t.gameObject.SetActive(on);
                    if (!on)
                        continue;
                    // Raising u to the power 0.7 pushes molecules toward the front: u = 0.5 lands
                    // at about 0.62 of the front distance. The result is clamped to [0, front] so
                    // the wobble cannot carry a molecule past the front or back into the plug.
                    float behind = front * Mathf.Pow(b.u, 0.7f) + Wave(t, 3f, 0.05f, b.ph);
                    b.t.localPosition = new Vector3(
                        from + dir * Mathf.Clamp(behind, 0f, front),
                        b.y + Wave(t, 4f, 0.05f, b.ph * 2f),
                        b.z + Wave(t, 3.5f, 0.05f, b.ph * 3f));
                }
            }
            // NH3 molecules start at x = -3 and move in +x. HCl molecules start at x = 3 and move
            // in -x.
            Place(_ctNh3, left, -3f, 1f);
            Place(_ctHcl, right2, 3f, -1f);

            // The white ring at the meeting point.
            float mx = -3.2f + maxRun * MeetFrac;
            // grow rises from 0 to 1 over the 1.2 s after the meeting. It is computed before _ctT
            // advances, so the first frame after the meeting still shows grow = 0.
            float grow = _ctMet ? Mathf.Clamp01((_ctT - _ctMeetT) / 1.2f) : 0f;
            if (_ctMet && dt > 0f)
                _ctT += dt;

            if (_ctRing)
            {
                _ctRing.gameObject.SetActive(_ctMet);
                _ctRing.localPosition = new Vector3(mx, 0f, 0f);
                // The ring's scale starts at GraphX0 and gains 0.6 as grow reaches 1, while its
                // alpha follows grow from transparent to solid.
                _ctRing.localScale = Vector3.one * (GraphX0 + 0.6f * grow);
                if (_ctRingR) TintColor(_ctRingR, new Color(1f, 1f, 1f, grow));
            }
            if (_ctRingGlow)
            {
                _ctRingGlow.gameObject.SetActive(_ctMet);
                _ctRingGlow.transform.localPosition = new Vector3(mx, 0f, 0f);
                // The glow pulses between 80% and 100% of 0.6 × grow.
                TintColor(_ctRingGlow, new Color(1f, 1f, 1f, 0.6f * grow * (0.8f + 0.2f * Mathf.Sin(t * 3f))));
            }

            // A short drifting cloud of fine white particles.
            for (int i = 0; i < _ctSmoke.Count; i++)
            {
                Transform c = _ctSmoke[i];
                c.gameObject.SetActive(_ctMet);
                if (!_ctMet)
                    continue;
                // Consecutive particles are stepped 2.39996 rad apart around the tube axis, and
                // the whole set turns over time. The radius fraction comes from i × 0.37 mod 1,
                // for example 0.37, 0.74 and 0.11 for i = 1, 2 and 3. It is scaled by grow, so the
                // cloud widens with the ring.
                float a = i * 2.39996f + t * GraphX0;
                float rad = 0.238f * grow * (i * 0.37f % 1f);
                c.localPosition = new Vector3(
                    mx + Wave(t, 1.3f, 0.12f, i) * grow,
                    Mathf.Cos(a) * rad,
                    Mathf.Sin(a) * rad);
            }
        }

        /// <summary>
        /// The states are checked in order: ring formed, then running, then guessed, then waiting
        /// for a guess.
        /// </summary>
        private string CottonBadge()
        {
            return "তুলা পরীক্ষা · " + (_ctMet ? "বলয় তৈরি" : _ctT >= 0f ? "চলছে" : _ctPick >= 0 ? "অনুমান হয়েছে" : "অনুমান করুন");
        }

        /// <summary>
        /// Points the hint at the guess pills, then at the start pill, then leaves it to AskGuide
        /// once the ring forms. When AskGuide returns false, or while molecules are still moving,
        /// the hint is set to "none".
        /// </summary>
        private void CottonGuide()
        {
            // Guess → start → the questions once the ring forms.
            if (_ctPick < 0)
            {
                Hint("c_guess", null, _ctGuess != null && _ctGuess.Count > 0
                    ? (RectTransform)_ctGuess[0].button.transform.parent : null);
                return;
            }
            if (_ctT < 0f)
            {
                Hint("c_go", new Pill[] { _ctGo });
                return;
            }
            if (_ctMet && !AskGuide(_ctAsk))
            {
                Hint("none", null);
                return;
            }
            if (!_ctMet)
                Hint("none", null); // nothing to tweak while molecules crawl
        }
    }
}
