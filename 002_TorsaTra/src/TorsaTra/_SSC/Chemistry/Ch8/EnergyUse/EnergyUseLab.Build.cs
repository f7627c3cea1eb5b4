/*
 * Builds the "Engine Panel" controls and "Engine Info" pane for one lab part, and the pooled
 * visual effects that part uses. BuildEpControls creates the mode switch, fuel pills, sliders,
 * buttons and two question flows that share one ask card and note card, and registers its root in
 * _ctrlRoots[1]. BuildEpInfo builds the info column with meters, equations and a six-cell
 * atom-count table; PhTblUI redraws the picks and PhTblCheck grades them and calls Celebrate when
 * all six are right. Sparks, motes and confetti are prebuilt inactive pools. Spawn, Burst and
 * Celebrate reuse them, and StepSparks, StepMotes and StepConfetti animate them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse {
public partial class EnergyUseLab
{
    // ------------------------- ENGINE PANEL -------------------------
    void BuildEpControls(Transform content)
    {
        // Root column for this panel; its GameObject is stored in _ctrlRoots[1] at the end, so
        // slot 1 is this panel.
        var c = VBox(content, 10f, "Engine Panel");
        // Two-option mode selector; each pick is passed to SetEpMode.
        _epModes = Modes(c, new[] { "তাপ ইঞ্জিন", "সালোকসংশ্লেষণ" }, SetEpMode);

        // Pill labels are copied in EnFuels order, so pill index i always refers to EnFuels[i].
        var fn = new string[EnFuels.Length];
        for (int i = 0; i < fn.Length; i++) fn[i] = EnFuels[i].n;
        // The fuel pill list is kept in a field and its container comes back through _enFuelBox; a
        // picked index goes to EnSetFuel.
        _enFuelPills = Choices(c, "জ্বালানি বাছুন", fn, 17f, EnSetFuel, out _enFuelBox);

        // Throttle slider runs 0–100 and reports each change to EnSetTh.
        _enThBox = VBox(c, 6f, "Throttle");
        _enThText = SliderRow(_enThBox, "জ্বালানি সরবরাহ",
            out _enThSlider, 0f, 100f, Hex("ff922b"), EnSetTh);

        // Light and CO2 sliders also run 0–100, reporting to PhSetLight and PhSetCo2.
        _phInBox = VBox(c, 6f, "Photo Inputs");
        _phLText = SliderRow(_phInBox, "সূর্যের আলো", out _phLSlider, 0f, 100f, Hex("ffd43b"), PhSetLight);
        _phCText = SliderRow(_phInBox, "বাতাসে CO<sub>2</sub>", out _phCSlider, 0f, 100f, Hex("adb5bd"), PhSetCo2);

        // One ask card with three answer slots serves both flows; answer k goes to whichever flow
        // EpFlow returns through QPick.
        _epAsk = MakeAsk(c, "Ask Card", 3, k => QPick(EpFlow, k));
        NoteCard(c, out _epMsg);
        Pause(c);

        // The buttons pass EnSetTh a raw ±20 from the current value with no limit applied here: 70
        // becomes 90, and 90 becomes 110.
        _enDown = ActionButton("জ্বালানি কমান",  () => EnSetTh(_enTh - 20f));
        _enUp = ActionButton("জ্বালানি বাড়ান", () => EnSetTh(_enTh + 20f));
        // Works as a toggle: any light above zero turns it off, and zero light sets it to 70.
        _phLightBtn = ActionButton("আলো বন্ধ করুন", () => PhSetLight(_phLight > 0f ? 0f : 70f));
        // Flips the water flag and then redraws through EpUI so the label and state stay in sync.
        _phWaterBtn = ActionButton("পানি দেওয়া: চালু", () => { _phWater = !_phWater; EpUI(); });
        _phEatBtn = ActionButton("শর্করা খান (প্রাণী)", PhEat);

        // Engine flow: each Qs has the prompt, options, correct index c, a hands-on instruction, a
        // chk predicate, the buttons to dock, an optional after hook and an explanation; EpUI is
        // the redraw callback and the first string is the finish message. The second question
        // passes only when the throttle is at least 80 and _enOm exceeds 9 together.
        _enQ = NewFlow(_epAsk, _epMsg,
            "সব অনুমান যাচাই শেষ! জ্বালানি বদলে দেখুন, প্রতিটির দহন সমীকরণ ডানে আছে।",
            EpUI, new[] {
            new Qs {
                // Correct answer is index 2, the third option. The check waits for at least five
                // _enStrokes, and after then sets _enSank and calls EnSank.
                q = "জ্বালানির ১০০ ভাগ রাসায়নিক শক্তির কত ভাগ দিয়ে চাকা ঘোরে?",
                o = new[] {
                "প্রায় সবটুকু (১০০%)",
                "প্রায় অর্ধেক (৫০%)",
                "প্রায় চার ভাগের এক ভাগ (২৫%)" },
                c = 2,
                how = "\"জ্বালানি বাড়ান\" চেপে ইঞ্জিন চালান, কয়েকটি দহন হতে দিন।",
                chk = () => _enStrokes >= 5,
                dock = () => new[] { _enUp },
                after = () => { _enSank = true; EnSank(); },
                ex = "মাত্র প্রায় ২৫%! বাকিটা তাপ হয়ে ধোঁয়ার সাথে আর ইঞ্জিনের গা দিয়ে বেরিয়ে যায়। তাই গাড়ির ইঞ্জিন এত গরম হয়, আর ঠান্ডা রাখতে রেডিয়েটর লাগে। ডানের হিসাব দেখুন।" },
            new Qs {
                q = "জ্বালানি সরবরাহ অনেক বাড়ালে কী হবে?",
                o = new[] {
                "চাকা দ্রুত ঘুরবে, ধোঁয়াও বাড়বে",
                "শুধু চাকা দ্রুত ঘুরবে",
                "কিছুই বদলাবে না" },
                c = 0,
                how = "\"জ্বালানি বাড়ান\" চেপে ৮০%-এর ওপরে নিন।",
                chk = () => _enTh >= 80f && _enOm > 9f,
                dock = () => new[] { _enUp },
                ex = "বেশি জ্বালানি পুড়লে প্রতি সেকেন্ডে বেশি রাসায়নিক শক্তি তাপে বদলায়, তাই চাকা দ্রুত ঘোরে। কিন্তু সমীকরণ বলছে যত জ্বালানি, তত CO<sub>2</sub>। জোরে চালালে ধোঁয়াও বেশি।" } });
        // Photosynthesis flow on the same ask and note cards. The oxygen question needs _phO2 ≥ 6
        // with the light on, and its dock returns null once the light is already on, so no button
        // is offered. The last question passes only after _phAte is set.
        _phQ = NewFlow(_epAsk, _epMsg,
            "সব অনুমান যাচাই শেষ! এবার ডানে সমীকরণের পরমাণু গুনে মিলান।",
            EpUI, new[] {
            new Qs {
                // Correct answer is the first option; the check passes once _phTDark exceeds 3,
                // docking the light-toggle button.
                q = "সূর্যের আলো একদম বন্ধ (০%) করে দিলে কী হবে?",
                o = new[] {
                "গ্লুকোজ তৈরি থেমে যাবে",
                "আগের মতোই চলবে",
                "আরও দ্রুত হবে" },
                c = 0,
                how = "\"আলো বন্ধ করুন\" চেপে পাতার দিকে দেখুন।",
                chk = () => _phTDark > 3f,
                dock = () => new[] { _phLightBtn },
                ex = "আলো ছাড়া সালোকসংশ্লেষণ হয় না, কারণ শক্তির উৎসই সূর্য। CO<sub>2</sub> আর পানি পাতায় জমে আছে, কিন্তু গ্লুকোজ তৈরি থেমে গেছে। রাতে তাই গাছ গ্লুকোজ বানাতে পারে না। আলো আবার চালু করুন।" },
            new Qs {
                q = "পাতা থেকে কোন গ্যাস বের হয়ে বাতাসে মেশে?",
                o = new[] {
                "অক্সিজেন (O<sub>2</sub>)",
                "কার্বন ডাই-অক্সাইড (CO<sub>2</sub>)",
                "হাইড্রোজেন (H<sub>2</sub>)" },
                c = 0,
                how = "আলো চালু রেখে পাতা থেকে উড়ে যাওয়া লাল জোড়া অণু (O=O) দেখুন।",
                chk = () => _phO2 >= 6 && _phLight > 0f,
                dock = () => _phLight > 0f ? null : new[] { _phLightBtn },
                ex = "অক্সিজেন। প্রতিটি CO<sub>2</sub> অণু ঢোকার বিপরীতে একটি O<sub>2</sub> অণু বেরোয়, তাই সমীকরণে ৬CO<sub>2</sub> আর ৬O<sub>2</sub>। আমরা যে অক্সিজেনে শ্বাস নিই, তা এভাবেই তৈরি।" },
            new Qs {
                q = "ভাত বা আলু খেয়ে আমরা যে শক্তি পাই, সেটা আসলে প্রথমে কোথা থেকে এসেছিল?",
                o = new[] {
                "সূর্যের আলো থেকে",
                "মাটি থেকে",
                "পানি থেকে" },
                c = 0,
                how = "ফল একটু বড় হলে \"শর্করা খান\" চাপুন।",
                chk = () => _phAte,
                dock = () => new[] { _phEatBtn },
                ex = "সূর্যের আলো থেকে! উদ্ভিদ আলোর শক্তি শর্করায় রাসায়নিক শক্তি হিসেবে জমায়, আমরা খেলে তা ফেরত পাই। তাই উদ্ভিদ আর প্রাণীদেহকে বলা যায় \"রাসায়নিক যন্ত্র\"। রাসায়নিক শক্তি ছাড়া প্রাণ অসম্ভব।" } });
        // Registers the panel root so slot 1 of _ctrlRoots points at this column.
        _ctrlRoots[1] = c.gameObject;
    }

    // ------------------------- INFO TEXT -------------------------
    void BuildEpInfo(Transform content)
    {
        // Info column for the same part; its root goes into _panes[1] at the end.
        var c = VBox(content, 12f, "Engine Info");
        // The part tag comes from UseContent.PartTags[1], matching the slot-1 index used for this
        // part.
        InfoHeader(c, "৮.২.২ · রাসায়নিক → তাপ → গতি", UseContent.PartTags[1], "তাপ ইঞ্জিন ও সালোকসংশ্লেষণ");

        // Engine blocks and photosynthesis blocks are built as two sibling groups, _enInfo and
        // _phInfo, under one column.
        _enInfo = VBox(c, 12f, "Engine Blocks");
        var cyl = InfoBlock(_enInfo, "Intro");
        InfoText(cyl, "সিলিন্ডারে জ্বালানি আর বাতাস ঢোকে, স্পার্ক প্লাগের স্ফুলিঙ্গে <b>দহন</b> হয়। গরম গ্যাস প্রসারিত হয়ে পিস্টনকে ঠেলে দেয়, পিস্টন চাকা ঘোরায়। শক্তির পথ: <b>রাসায়নিক → তাপ → যান্ত্রিক</b>।", 18f, CInk, "Body");
        var blk = Block(_enInfo, "Sankey", "১০০ ভাগ রাসায়নিক শক্তি কোথায় গেল?");
        // Cleared before refilling so a rebuild does not stack extra meters. Meter i pairs with
        // EnSankName[i] and EnSankCol[i], so EnSankCol needs at least as many entries as
        // EnSankName.
        _enSankM.Clear();
        for (int i = 0; i < EnSankName.Length; i++)
            _enSankM.Add(MakeMeter(blk, EnSankName[i], Hex(EnSankCol[i])));
        // Note text starts empty; the field keeps a handle for later updates.
        _enSankNote = InfoText(blk, "", 15f, CMuted, "Sankey Note");

        var eq = Block(_enInfo, "Equation", "দহন চেম্বারে যা ঘটছে");
        // Equation and its note also start empty and are held in fields.
        _enEq = InfoText(eq, "", 18f, CGold, "Equation");
        _enEqNote = InfoText(eq, "", 16f, CMuted, "Equation Note");
        var more = Block(_enInfo, "More", "আর কোথায় রাসায়নিক শক্তি তাপ হয়?");
        InfoText(more, "রান্নার চুলায় কাঠ বা গ্যাস পোড়ে। ইটের ভাটায় মাটির ইট পোড়ে। লোহা, ইস্পাত আর সিরামিক কারখানায় কয়লা, পেট্রোলিয়াম আর প্রাকৃতিক গ্যাস পুড়িয়ে প্রচুর তাপ পাওয়া যায়। পৃথিবীতে সব শক্তির মধ্যে রাসায়নিক শক্তিই সবচেয়ে বেশি ব্যবহৃত হয়।", 17f, CInk, "Body");

        _phInfo = VBox(c, 12f, "Photo Blocks");
        var eq2 = InfoBlock(_phInfo, "Intro");
        InfoText(eq2, "পাতার <b>ক্লোরোফিল</b> সূর্যের আলো ধরে। সেই শক্তি দিয়ে মূল থেকে আসা <b>পানি</b> আর বাতাসের <b>CO<sub>2</sub></b> মিলে তৈরি হয় <b>গ্লুকোজ</b>, বেরিয়ে যায় <b>অক্সিজেন</b>। আলোর শক্তি তখন গ্লুকোজের বন্ধনে <b>রাসায়নিক শক্তি</b> হিসেবে জমা থাকে।", 18f, CInk, "Body");
        InfoText(eq2, "6CO<sub>2</sub> + 12H<sub>2</sub>O <size=80%>—সূর্যালোক, ক্লোরোফিল→</size> C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> + 6O<sub>2</sub> + 6H<sub>2</sub>O", 17f, CGold, "Equation");
        var stored = Block(_phInfo, "Stored", "জমা হওয়া শক্তি");
        // Meter order fixes the list indices: 0 is glucose made, 1 is stored energy and 2 is
        // released O2.
        _phMeters.Clear();
        _phMeters.Add(MakeMeter(stored, "তৈরি গ্লুকোজ", Hex("51cf66")));
        _phMeters.Add(MakeMeter(stored, "জমা শক্তি", Hex("ffd43b")));
        _phMeters.Add(MakeMeter(stored, "বের হওয়া O<sub>2</sub>", Hex("ff8787")));
        InfoText(stored, "১ মোল (১৮০ গ্রাম) গ্লুকোজে প্রায় ২৮০০ kJ শক্তি জমা থাকে।", 15f, CMuted, "Note");
        var tbl = Block(_phInfo, "Atom Table", "সমীকরণটা কি মিলেছে? পরমাণু গুনে দেখুন");
        InfoText(tbl,
            "বাম দিক: 6CO<sub>2</sub> + 12H<sub>2</sub>O · ডান দিক: C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> + 6O<sub>2</sub> + 6H<sub>2</sub>O। প্রতিটি সারিতে সংখ্যা বেছে \"মিলিয়ে দেখুন\" চাপুন।", 15f, CMuted, "Hint");
        var els = new[] { "C", "H", "O" };
        // The table has 3 elements × 2 sides = 6 cells, with cell = r*2 + side. For example, H on
        // the right side is r=1, side=1, giving cell 3. Rows are added in that same order, so the
        // _phTbl index equals the cell.
        _phTbl.Clear();
        for (int r = 0; r < 3; r++)
            for (int side = 0; side < 2; side++)
            {
                int cell = r * 2 + side;
                Section(tbl, els[r] + " · " + (side == 0 ? "বাম দিক" : "ডান দিক"));
                // cell is declared inside the loop, so each click handler captures its own cell
                // index. A pick stores the pill index in _phTblPick[cell] and redraws.
                var pr = PillFlow(tbl, "Count", PhTblOpts.Length, 1, 16f, k => { _phTblPick[cell] = k; PhTblUI(); });
                // Pill i shows PhTblOpts[i] through UseContent.Bn, so a stored pick is an index
                // into PhTblOpts rather than a count.
                for (int i = 0; i < PhTblOpts.Length; i++) SetPillText(pr[i], UseContent.Bn(PhTblOpts[i]));
                _phTbl.Add(pr);
            }
        // A single always-on pill acts as the check button; its index argument is ignored.
        var pb = PillFlow(tbl, "Check", 1, 1, 16f, _ => PhTblCheck());
        SetPillText(pb[0], "মিলিয়ে দেখুন"); SetPillOn(pb[0], true);
        _phTblNote = InfoText(tbl, "", 16f, CInk, "Result");
        _panes[1] = c.gameObject;
    }
    void PhTblUI()
    {
        // For every cell, MarkChoice highlights the stored pick and all buttons are re-enabled, so
        // the red or green fills from a check are redrawn.
        for (int k = 0; k < _phTbl.Count; k++)
        {
            MarkChoice(_phTbl[k], _phTblPick[k]);
            foreach (var pp in _phTbl[k]) if (pp.button) pp.button.interactable = true;
        }
    }
    void PhTblCheck()
    {
        // Counts cells whose pick index equals PhTblRight for that cell, and colours only the
        // picked pill green or red.
        int ok = 0;
        for (int k = 0; k < _phTbl.Count; k++)
        {
            bool r = _phTblPick[k] == PhTblRight[k]; if (r) ok++;
            // An out-of-range pick, such as an unset negative index, is not coloured but still
            // counts as wrong.
            if (_phTblPick[k] >= 0 && _phTblPick[k] < _phTbl[k].Count)
                _phTbl[k][_phTblPick[k]].fill.color = r ? Hex("2f9e44") : Hex("6b2027");
        }
        // The success text needs all six cells right; otherwise it reports how many were correct.
        // For example, four right cells show the Bn form of 4.
        SetText(_phTblNote, ok == 6
            ? "<color=#8CE99A><b>সব ঠিক!</b></color> দুই দিকেই C ৬, H ২৪, O ২৪। পরমাণু তৈরি বা ধ্বংস হয়নি, শুধু নতুনভাবে জুড়েছে। H হিসাব: বামে ১২×২ = ২৪, ডানে ১২ + ৬×২ = ২৪। O হিসাব: বামে ৬×২ + ১২ = ২৪, ডানে ৬ + ৬×২ + ৬ = ২৪।"
            : UseContent.Bn(ok) + "টি ঘর ঠিক। লাল ঘরগুলো আবার গুনুন। মনে রাখুন সহগ (যেমন 6CO<sub>2</sub>-এর 6) পুরো অণুকে গুণ করে।");
        if (ok == 6) Celebrate(new Vector3(0f, 1f, 0f));
    }

    // ------------------------- SPARKS -------------------------
    Material SparkMat
    {
        // Each read calls Unlit with the same key, white colour and GlowTex, and sparks and motes
        // share the material it returns.
        get { return Unlit("spark_white", Color.white, true, GlowTex, true); }
    }
    void BuildSparks()
    {
        // Prebuilds SparkCount inactive quads under _view. Each is added to _billboards, which the
        // comment on Spawn describes as camera-facing, and its transform and renderer are kept in
        // _sparks.
        _sparkRoot = Node("Sparks", _view, false).transform;
        for (int i = 0; i < SparkCount; i++)
        {
            var go = Node("Spark", _sparkRoot, false);
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            mf.sharedMesh = QuadMesh; mr.sharedMaterial = SparkMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            go.SetActive(false);
            _billboards.Add(go.transform);
            _sparks.Add(new Spark { t = go.transform, r = mr });
        }
    }
    // Spawns one short-lived camera-facing glowing streak (pool).
    void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
    {
        // Does nothing with an empty pool or outside play mode, so editor-time calls leave the
        // pool untouched.
        if (_sparks.Count == 0 || !Application.isPlaying) return;
        // Ring buffer: when every spark is live, the oldest slot is overwritten. With 4 sparks and
        // _sparkNext at 3, this spark uses slot 3 and the next uses slot 0.
        var s = _sparks[_sparkNext];
        _sparkNext = (_sparkNext + 1) % _sparks.Count;
        s.t.gameObject.SetActive(true);
        s.t.localPosition = local;
        s.t.localScale = Vector3.one * size;
        // Life is floored at 0.05 so max is never zero when StepSparks divides life by max.
        s.v = vel; s.c = c; s.size = size; s.life = s.max = Mathf.Max(0.05f, life); s.drag = drag;
        // Starts at full alpha, which is glowStrength clamped to 0–1; StepSparks then fades it.
        TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
    }
    // One-shot puff radiating outward from a point.
    void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
    {
        // Each of the n sparks gets a random direction at 40–100% of speed and 60–100% of life.
        for (int i = 0; i < n; i++)
            Spawn(local, Random.onUnitSphere * (speed * Random.Range(0.4f, 1f)), c,
                size, life * Random.Range(0.6f, 1f), 0.96f);
    }
    void StepSparks(float dt)
    {
        // A zero or negative step changes nothing, which keeps paused frames stable.
        if (dt <= 0f) return;
        foreach (var s in _sparks)
        {
            if (s.life <= 0f) continue;
            s.life -= dt;
            // A spark whose life runs out on this step is hidden immediately and not moved.
            if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
            s.t.localPosition += s.v * dt;
            // drag is a per-frame factor at 60 fps, and raising it to dt*60 keeps the slowdown
            // frame-rate independent. At 1/60 s the velocity scales by 0.96; at 1/30 s it scales
            // by 0.9216.
            s.v *= Mathf.Pow(s.drag, dt * 60f);
            float k = s.life / s.max; // fade + shrink out
            // k falls from 1 to 0, so scale goes from full size down to 40% while alpha fades as k
            // × glowStrength.
            s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
            TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
        }
    }
    /// <summary>
    /// Zeroing life makes StepSparks skip every spark; the transform check tolerates destroyed
    /// objects.
    /// </summary>
    void ClearSparks()
    {
        foreach (var s in _sparks)
        {
            s.life = 0f;
            if (s.t) s.t.gameObject.SetActive(false);
        }
    }

    // --------------------- RISING MOTES (photosynthesis) ---------------------
    // Glowing points circulating slowly around their home positions.
    void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
    {
        // Fixed seed 17 gives the same mote layout on every build; f maps a [0,1) draw into [a,b).
        var root = Node("Motes", _view, false).transform;
        var prng = new System.Random(17);
        System.Func<float, float, float> f = (a, b) => a + (float)prng.NextDouble() * (b - a);
        for (int i = 0; i < count; i++)
        {
            var go = Node("Mote", root, false);
            Get<MeshFilter>(go).sharedMesh = QuadMesh;
            var mr = Get<MeshRenderer>(go);
            mr.sharedMaterial = SparkMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _billboards.Add(go.transform);
            // Each mote is tinted between 0% and 50% of the way toward white.
            Color c = Color.Lerp(tint, Color.white, f(0f, 0.5f));
            // home lies within ±box of center. ph is a start phase of 0–2π, sp is the drift speed,
            // and a is the base alpha of 0.15–0.45.
            var m = new Mote
            {
                t = go.transform, r = mr, c = c,
                home = center + new Vector3(f(-box.x, box.x), f(-box.y, box.y), f(-box.z, box.z)),
                amp = new Vector3(f(0.2f, 0.6f), f(0.2f, 0.5f), f(0.2f, 0.6f)),
                ph = f(0f, 6.28f), sp = f(0.15f, 0.45f),
                size = f(0.04f, 0.12f), a = f(0.15f, 0.45f)
            };
            go.transform.localPosition = m.home;
            go.transform.localScale = Vector3.one * m.size;
            // Before animation starts, alpha is half of a.
            TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
            _motes.Add(m);
        }
    }
    /// <summary>
    /// Takes absolute time, not a step, so position is a pure function of t and no drift
    /// accumulates.
    /// </summary>
    void StepMotes(float t)
    {
        foreach (var m in _motes)
        {
            // Motes whose transforms were destroyed are skipped.
            if (!m.t) continue;
            // Slow Lissajous drift so each mote circulates, never straight up.
            float s = t * m.sp + m.ph;
            m.t.localPosition = m.home + new Vector3(
                Mathf.Sin(s) * m.amp.x,
                Mathf.Sin(s * 0.7f + 1.3f) * m.amp.y,
                Mathf.Cos(s * 0.9f) * m.amp.z);
            // tw ranges from 0.1 to 1.0 and multiplies the mote's base alpha.
            float tw = 0.55f + 0.45f * Mathf.Sin(s * 3.1f); // gentle twinkle
            TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * tw * glowStrength));
        }
    }

    // --------------------- CONFETTI (reward celebration) ---------------------
    // Shared cached paper / foil surfaces.
    Material ConfettiPaper(bool foil)
    {
        // Persist gets a separate key for foil and paper, so the two variants use different
        // factories and settings.
        return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
        {
            var m = LitBase(); m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
            SetColor(m, Color.white);
            // Foil stays a slightly lifelike metal; paper keeps a gentle sheen.
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
            if (m.HasProperty("_Metallic"))   m.SetFloat("_Metallic",   foil ? 0.75f : 0f);
            // Culling off keeps both faces of a tumbling quad visible.
            if (m.HasProperty("_Cull"))       m.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
            m.doubleSidedGI = true;
            return m;
        });
    }
    void BuildConfetti()
    {
        // The pool holds 56 paper pieces plus 10 glints, 66 in all, built inactive.
        _confettiRoot = Node("Confetti FX", _view, false).transform;
        // Bright festive hues.
        string[] pal = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
        for (int i = 0; i < 56; i++)
        {
            // Colours cycle through the six-entry palette by i % 6.
            var c = Hex(pal[i % pal.Length]);
            // Every fifth index (0, 5, …, 55) is foil, 12 pieces in total; even ones get gold and
            // odd ones silver, six of each.
            bool foil = (i % 5) == 0;                 // ~1 in 5 pieces is a bright foil
            if (foil) c = (i % 2 == 0) ? Hex("f2c94c") : Hex("e3e8ef"); // gold / silver leaf
            var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.gameObject.SetActive(false);
            _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
        }
        // A few foil sparks that burst first as a shimmering flash.
        for (int i = 0; i < 10; i++)
        {
            // Indices 0, 3, 6 and 9 get the pale gold halo and the others white.
            var g = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
            var mr = MeshObj(_confettiRoot, "Glint", QuadMesh,
                Halo(g), Vector3.one, false);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.gameObject.SetActive(false);
            _confetti.Add(new Piece { t = mr.transform, r = mr, c = g, spark = true });
        }
    }
    // Launch a shower above the content. Scales with the content's size.
    void Celebrate(Vector3 at)
    {
        // Extents are floored at 1, and gravity, terminal speed and flutter scale with them. For
        // example, hy = 5 gives gravity 5.5, terminal speed 2.1 and a launch height of 4.1.
        if (!Application.isPlaying) return;
        float hx, hy; ContentExtents(out hx, out hy);
        hx = Mathf.Max(1f, hx); hy = Mathf.Max(1f, hy);
        float span = Mathf.Max(hx, hy);
        _cfGravity = hy * 1.10f; _cfTerminal = hy * 0.42f; _cfFlutter = hx * 0.06f;
        Vector3 origin = new Vector3(0f, hy * 0.82f, 0f);
        // Every piece is restarted, so calling this during a shower relaunches the whole pool.
        foreach (var p in _confetti)
        {
            p.t.gameObject.SetActive(true);
            p.t.localPosition = origin + Random.insideUnitSphere * span * 0.04f;
            if (p.spark)
            {
                // Glints fly in any direction at span × 0.25–0.6 and live 0.4–0.7 s.
                p.v = Random.onUnitSphere * span * (0.25f + Random.value * 0.35f);
                p.max = p.life = 0.4f + Random.value * 0.3f;
                p.size = Vector3.one * span * (0.07f + Random.value * 0.05f);
                p.t.localScale = p.size;
            }
            else
            {
                // Toss up & outward; gravity brings it down.
                p.v = new Vector3(
                    Random.Range(-1f, 1f) * hx * 1.05f,
                    Random.Range(0.15f, 0.9f) * hy * 0.9f,
                    Random.Range(-0.4f, 0.4f) * span * 0.20f);
                // Paper tumbles about a random axis at 240–620 degrees per second in either
                // direction.
                p.axis = Random.onUnitSphere;
                p.spin = Random.Range(240f, 620f) * (Random.value < 0.5f ? -1f : 1f);
                p.phase = Random.value * 6.283f;
                p.sway = 0.5f + Random.value;
                // Paper lives 3.4–4.6 s; its height is 50–70% of its width.
                p.max = p.life = 3.4f + Random.value * 1.2f;
                float s = span * (0.024f + Random.value * 0.012f);
                p.size = new Vector3(s, s * (0.5f + Random.value * 0.2f), 1f);
                p.rot = Random.rotation; p.t.localRotation = p.rot;
                p.t.localScale = p.size;
                // Paper is given its own colour plus a second colour at 8% of it.
                Tint(p.r, p.c, p.c * 0.08f);
            }
        }
    }
    void StepConfetti(float dt)
    {
        if (dt <= 0f) return;
        // Slow drag so confetti hangs and tumbles a second or two.
        float drag = Mathf.Exp(-dt * 1.3f);
        foreach (var p in _confetti)
        {
            if (p.life <= 0f) continue;
            p.life -= dt;
            if (p.spark)
            {
                p.t.localPosition += p.v * dt;
                // Glints slow faster, at e^(−4·dt), and their alpha follows k², so they fade
                // quickly.
                p.v *= Mathf.Exp(-dt * 4f);
                float k = Mathf.Clamp01(p.life / p.max);
                p.t.localScale = p.size * (0.3f + 0.7f * k);
                TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
                continue;
            }
            // Decelerate, then fall at a capped terminal velocity with sway.
            p.v.y -= _cfGravity * dt;
            p.v.x *= drag; p.v.z *= drag;
            // Once falling faster than terminal speed, vertical speed eases toward −terminal at
            // rate 5 instead of being clamped hard.
            if (p.v.y < -_cfTerminal)
                p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
            p.phase += dt * (2.6f + p.sway * 1.6f);
            var wind = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
            // Sway is weighted by −vy/terminal clamped to 0–1. It is zero while rising and full at
            // terminal speed, so vy = −terminal/2 gives half sway.
            p.t.localPosition += (p.v + wind * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
            // Tumble end-over-end as it drifts.
            p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
            p.t.localRotation = p.rot;
            // Soft fade out.
            float f = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
            p.t.localScale = new Vector3(p.size.x * f, p.size.y * f, 1f);
            if (p.life <= 0f) p.t.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Hides every piece and zeroes its life, so StepConfetti skips them all.
    /// </summary>
    void ClearConfetti()
    {
        foreach (var p in _confetti)
        {
            p.life = 0f;
            if (p.t) p.t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the proton and neutron materials from CProton and CNeutron, passing a dark hex colour
    /// scaled by 0.6 as the last argument, and stores them in _pMat and _nMat.
    /// </summary>
    void NucleonMats()
    {
        _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
        _nMat = Lit("neutron", CNeutron, 0.58f, 0.10f, Hex("101420") * 0.6f);
    }
}
}
