/*
 * Runs the valency part as a staged exercise. LoadY draws the central atom with one pink hand per
 * unit of its highest valency and prepares hidden partners, each owning consecutive hands. _yStage
 * goes from 1 (guess the shown valency) to 2 (attach partners by button or tap), then 3 (guess the
 * latent valency) and 4 (done). HandAnswer advances the guessing stages, and Attach starts a timer
 * once every partner is placed. UpdateHand eases partners in, tints hands and moves to stage 3
 * when the timer runs out, while HandUI redraws the question, pills and meters from the stage
 * after each change.
 */
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    // Part 1 (যোজনী): the central atom's "hands" are its highest valency; the partners (H, Cl or
    // O × 2) of a compound take some of them; the empty hands are the latent valency.
    public partial class ValencyLab : MonoBehaviour
    {
        // An O partner takes two hands, H and Cl one each.
        static int HandsPer(ValencyContent.Compound y) => y.g == 2 ? 2 : 1;
        /// <summary>
        /// Counts the hands in use: n 2 O partners (g 2) take 4. Latent subtracts that from max, so
        /// a max of 6 leaves 2 empty hands.
        /// </summary>
        static int Shown(ValencyContent.Compound y) => y.n * HandsPer(y);
        static int Latent(ValencyContent.Compound y) => y.max - Shown(y);

        void BuildHandStage()
        {
            _hRoot = Node("Hand Model", _view, true).transform;
            _hFormula = Label(_hRoot, "", Color.white, 5.5f, "Formula Label", false);
            _hFormula.transform.localPosition = new Vector3(0, 3.95f, 0);
            _hResult = ResultLabel(_hRoot, 3.25f, 7.5f);
        }

        /// <summary>
        /// Reloads the current compound, which also returns the stage to 1.
        /// </summary>
        void ResetHand() { LoadY(_yi); }

        void LoadY(int i)
        {
            _yi = Mathf.Clamp(i, 0, ValencyContent.Compounds.Length - 1);
            var y = Y;
            // _yFinishT below zero means no finish timer is running. The old Atoms group is
            // destroyed so that stubs and partners start empty.
            _yStage = 1; _yAtt = 0; _yFinishT = -1f;
            _stubs.Clear(); _partners.Clear();
            if (_hGrp) Zap(_hGrp.gameObject);
            _hGrp = null;
            if (_hRoot)
            {
                _hGrp = Node("Atoms", _hRoot, false).transform;
                float r = ElRad(y.c);
                Atom(_hGrp, y.c, y.c, r, false);
                // Hands spread evenly round the atom in the view plane.
                for (int k = 0; k < y.max; k++)
                {
                    // Hands start at 90° and split the circle by max, so max 4 puts them at 90°,
                    // 180°, 270° and 0°. Hands past Shown are flagged res, since no partner will
                    // take them.
                    float a = Mathf.PI * 0.5f + k * Mathf.PI * 2f / y.max;
                    var d = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                    var s = new Stub { d = d };
                    s.stick = Bond(_hGrp, d * r, d * (r + 0.8f), 0.09f);
                    s.stickR = s.stick.GetComponent<MeshRenderer>();
                    s.tipR = Ball(_hGrp, "Hand " + (k + 1), 0.2f, () => Lit("hand", CPink, 0.6f, 0.05f, CPink * 0.6f), false);
                    s.tip = s.tipR.transform;
                    s.tip.localPosition = d * (r + 0.95f);
                    s.res = k >= Shown(y);
                    _stubs.Add(s);
                }
                for (int p = 0; p < y.n; p++)
                {
                    var pt = new Partner();
                    int per = HandsPer(y);
                    // Partner p owns hands p·per to p·per + per − 1. Hands are therefore claimed
                    // in order, and the empty ones are always the last.
                    for (int k = 0; k < per; k++) pt.use.Add(p * per + k);
                    Vector3 dir = Vector3.zero;
                    foreach (int k in pt.use) dir += _stubs[k].d;
                    // The partner sits along the mean of its hands' directions. If those cancel,
                    // as two opposite hands would, it falls back to the first hand's direction.
                    pt.dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : _stubs[pt.use[0]].d;
                    pt.len = r + 0.95f + ElRad(y.p);
                    pt.tgt = pt.dir * pt.len;
                    pt.root = Node(y.p + " " + (p + 1), _hGrp, false).transform;
                    Atom(pt.root, y.p, y.p, ElRad(y.p), false);
                    // Each partner waits hidden 3.5 beyond its target, and UpdateHand eases it in
                    // once Attach activates it.
                    pt.root.localPosition = pt.dir * (pt.len + 3.5f);
                    pt.root.gameObject.SetActive(false);
                    _partners.Add(pt);
                }
            }
            SetLabel(_hFormula, ValencyContent.Sub(y.f), Color.white);
            if (_hResult) _hResult.gameObject.SetActive(false);
            ShowTip($"<b>{ValencyContent.Sub(y.f)}</b>: {ValencyContent.ElName(y.c)}-এর গোলাপি হাত {ValencyContent.Bn(y.max)}টি। {ValencyContent.GroupNames[y.g]}।");
            Note(_yMsg, "আগে অনুমান করুন।", 0);
            HandUI();
        }

        void HandUI()
        {
            var y = Y;
            for (int i = 0; i < _yPills.Count; i++) SetPillOn(_yPills[i], _yPillIdx[i] == _yi);
            // Stages 1 and 2 ask for the valency; stages 3 and 4 ask for the latent valency.
            if (_yStage <= 2)
                SetText(_yQ, $"<b>আগে অনুমান করুন:</b> {ValencyContent.Sub(y.f)}-এ {ValencyContent.ElName(y.c)}-এর যোজনী কত?");
            else
                SetText(_yQ, $"<b>{ValencyContent.ElName(y.c)}-এর সর্বোচ্চ যোজনী {ValencyContent.Bn(y.max)}।</b> সুপ্ত যোজনী কত?");
            if (_yOpts != null)
                for (int i = 0; i < _yOpts.Count; i++)
                {
                    SetPillOn(_yOpts[i], false);
                    // Answers are blocked while attaching and after finishing, and the attach pill
                    // works only in stage 2.
                    SetPillDisabled(_yOpts[i], _yStage == 2 || _yStage == 4);
                }
            SetPillDisabled(_yGo, _yStage != 2);
            bool done = _yStage == 4;
            // Meters divide by 7, matching the seven answer pills 0 to 6. The shown and latent
            // meters read "?" until their stage is reached.
            SetMeter(_mMax, y.max / 7f, ValencyContent.Bn(y.max));
            SetMeter(_mAct, _yStage >= 2 ? Shown(y) / 7f : 0f, _yStage >= 2 ? ValencyContent.Bn(Shown(y)) : "?");
            SetMeter(_mLat, done ? Latent(y) / 7f : 0f, done ? ValencyContent.Bn(Latent(y)) : "?");
            UpdateBadge();
        }

        void HandAnswer(int n)
        {
            var y = Y;
            if (_yStage == 1)
            {
                // A wrong answer keeps the stage and returns before HandUI, so the learner can try
                // again. Answers given in stages 2 and 4 are ignored.
                bool ok = n == Shown(y);
                Note(_yMsg, ok
                    ? $"<b>ঠিক!</b> {ValencyContent.Sub(y.f)}-এ {ValencyContent.ElName(y.c)}-এর যোজনী {ValencyContent.Bn(n)}। এবার \"হাত মেলান\" চেপে দেখুন।"
                    : $"<b>হয়নি।</b> {ValencyContent.Sub(y.f)}-এ কয়টি {y.p} আছে গুনুন ({ValencyContent.GroupNames[y.g]})।", ok ? 1 : 2);
                if (!ok) return;
                _yStage = 2;
            }
            else if (_yStage == 3)
            {
                bool ok = n == Latent(y);
                Note(_yMsg, ok
                    ? $"<b>ঠিক!</b> খালি হাত {ValencyContent.Bn(n)}টি: সর্বোচ্চ {ValencyContent.Bn(y.max)} − {ValencyContent.Bn(Shown(y))} = সুপ্ত যোজনী {ValencyContent.Bn(n)}।"
                    : "<b>হয়নি।</b> খালি গোলাপি হাতগুলো গুনুন।", ok ? 1 : 2);
                if (!ok) return;
                _yStage = 4;
                // Stage 4 shows the result both in 3D and on the result label.
                ResultTo3D($"সুপ্ত যোজনী {ValencyContent.Bn(n)}।", 1);
                if (_hResult) _hResult.gameObject.SetActive(true);
                Celebrate(Vector3.zero);
            }
            else return;
            HandUI();
            RefreshGuide();
        }

        // The next partner takes its hands.
        void HandGo()
        {
            if (_yStage != 2) return;
            // Only the first still-hidden partner is attached, so each press adds one partner.
            foreach (var pt in _partners) if (!pt.root.gameObject.activeSelf) { Attach(pt); return; }
        }

        void Attach(Partner pt)
        {
            pt.root.gameObject.SetActive(true);
            foreach (int k in pt.use) _stubs[k].used = true;
            _yAtt++;
            // Only the last partner's attach starts the 0.8 s finish timer, which UpdateHand
            // counts down.
            if (_yAtt < _partners.Count) return;
            _yFinishT = 0.8f;
        }

        // A tap on an empty hand that a partner will take attaches that partner.
        void HandClick(Vector2 screen)
        {
            var cam = Cam;
            if (!cam || _yStage != 2) return;
            foreach (var pt in _partners)
            {
                if (pt.root.gameObject.activeSelf) continue;
                foreach (int k in pt.use)
                {
                    // A partner attaches when any of its hand tips lies in front of the camera and
                    // that tip's squared screen distance to the tap is under 40·40 scaled by
                    // Screen.height / 1080.
                    Vector3 sp = cam.WorldToScreenPoint(_stubs[k].tip.position);
                    if (sp.z > 0f && ((Vector2)sp - screen).sqrMagnitude < 40f * 40f * Screen.height / 1080f) { Attach(pt); return; }
                }
            }
        }

        void UpdateHand(float dt, float raw)
        {
            if (!_hGrp) return;
            float t = Time.time;
            // Slowly sways the whole group, up to 12° about X and 20° about Y.
            _hGrp.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.3f) * 12f, Mathf.Sin(t * 0.2f) * 20f, 0f);
            foreach (var pt in _partners)
            {
                if (!pt.root.gameObject.activeSelf || pt.att) continue;
                // The factor 1 − exp(−4·dt) keeps the easing independent of frame rate. Within 0.1
                // units the partner snaps to its target and is marked att, which stops further
                // moves.
                pt.root.localPosition = Vector3.Lerp(pt.root.localPosition, pt.tgt, 1f - Mathf.Exp(-dt * 4f));
                if ((pt.root.localPosition - pt.tgt).sqrMagnitude < 0.01f) { pt.root.localPosition = pt.tgt; pt.att = true; }
            }
            // The empty hands pulse; the taken ones dim.
            float pulse = 0.5f + 0.5f * Mathf.Sin(t * 4f);
            foreach (var s in _stubs)
                if (s.tipR) TintColor(s.tipR, s.used ? Fade(CPink, 0.35f) : Color.Lerp(CPink, Color.white, 0.35f * pulse));
            if (_yFinishT < 0f) return;
            // The finish timer counts down with raw rather than dt. At zero it is disarmed, stage
            // 3 begins and a flash shows the valency.
            _yFinishT -= raw;
            if (_yFinishT > 0f) return;
            _yFinishT = -1f;
            _yStage = 3;
            ShowFlash(ValencyContent.Sub(Y.f), $"যোজনী {ValencyContent.Bn(Shown(Y))}", 2f);
            HandUI();
            RefreshGuide();
        }

        string HandBadge() => "যোজনী · " + ValencyContent.Sub(Y.f);

        void BuildHandControls(Transform content)
        {
            var stack = VBox(content, 10, "Valency Panel");
            Section(stack, "যৌগ বাছুন");
            _yPills.Clear(); _yPillIdx.Clear();
            // Each compound pill first calls Done("y4"), then loads its compound. _yPillIdx maps
            // pill i to compound i for the highlight in HandUI.
            _yPills.AddRange(PillFlow(stack, "Compound Buttons", ValencyContent.Compounds.Length, 1, 17, i => { Done("y4"); LoadY(i); }));
            for (int i = 0; i < ValencyContent.Compounds.Length; i++) { SetPillText(_yPills[i], ValencyContent.Sub(ValencyContent.Compounds[i].f)); _yPillIdx.Add(i); }

            var ask = Card(stack, "Ask Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            _yQ = InfoText(ask, "", 16, CInk, "Question");
            // Seven answer pills, labelled 0 to 6, pass their index straight to HandAnswer as the
            // guessed number.
            _yOpts = PillFlow(ask, "Answer Buttons", 7, 0, 18, HandAnswer);
            for (int i = 0; i < 7; i++) SetPillText(_yOpts[i], ValencyContent.Bn(i));
            _yGo = MakePill(ask, "হাত মেলান", 1, HandGo, 17);

            NoteCard(stack, out _yMsg);
            Pause(stack);
            _ctrlRoots[1] = stack.gameObject;
        }

        void BuildHandInfo(Transform content)
        {
            var panel = VBox(content, 12, "Valency Info");
            InfoHeader(panel, "যোজনী", ValencyContent.PartTags[1], "পরমাণুর হাত");
            var main = InfoBlock(panel, "Intro");
            InfoText(main, "কোনো মৌলের একটি পরমাণু যতগুলো হাইড্রোজেন বা ক্লোরিন পরমাণুর সাথে যুক্ত হয়, অথবা যতগুলো অক্সিজেন পরমাণুর দ্বিগুণের সাথে যুক্ত হয়, সেই সংখ্যাই তার <b>যোজনী</b>। সর্বোচ্চ যোজনী থেকে কোনো যৌগে দেখানো যোজনী বাদ দিলে থাকে <b>সুপ্ত যোজনী</b>।", 18, CInk, "Body");
            var bars = Block(panel, "Valency Meters", "এই যৌগে");
            // These are the meters HandUI fills: highest, shown and latent valency.
            _mMax = MakeMeter(bars, "সর্বোচ্চ যোজনী", CAccent);
            _mAct = MakeMeter(bars, "যোজনী", CGood);
            _mLat = MakeMeter(bars, "সুপ্ত যোজনী", CLeaf);
            ExampleCards(panel, ValencyContent.YExamples);
            _panes[1] = panel.gameObject;
        }
    }
}
