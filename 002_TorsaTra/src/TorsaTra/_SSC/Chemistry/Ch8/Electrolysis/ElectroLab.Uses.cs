/*
 * Runs the electrolysis-uses section of the lab, where one cell, _usC, shows either silver plating
 * of an iron spoon (mode 0) or copper refining (mode 1). SetUsMode and UsSetup rebuild the cell,
 * its ions and its labels. UpdateUs then turns battery state and elapsed time into slowly changing
 * amounts such as plate mass, coating, spoon size, Ag+ level, rod sizes and mud count, and redraws
 * meshes and meters from them. UsDis moves ions that reach electrode side 1 back to the other
 * electrode, and the two quiz flows check their answers against those same shared fields. The file
 * also holds round data and helpers for other sections.
 */
using UnityEngine;

using UnityEngine.UI;

using TMPro;



namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis

{
    public partial class ElectroLab : MonoBehaviour

    {
        /// <summary>
        /// Handles an ion that reaches electrode side 1 and returns true only when it consumes it.
        /// A handled ion is moved to a random point 0.4 in from c.AX toward x = 0, with its
        /// velocity and born time reset, so the same ion reappears as if freshly oxidised at side
        /// 0. In plating mode the ion is always reused while the spoon is the cathode. Otherwise it
        /// is reused only with chance _usAgI and removed the rest of the time, so free Ag ions thin
        /// out as _usAgI decays.
        /// </summary>
        bool UsDis(int side, EIon m)
        {
            ECell c = _usC;
            if (side != 1) return false;
            // The target point is picked before either mode branch, so both modes re-emit ions in
            // the same region.
            Vector3 at = m.t.localPosition, to = new Vector3(c.AX + (c.AX < 0 ? .4f : -.4f), Rnd(.5f, 1.7f), Rnd(-.4f, .4f));
            if (_usMode == 0 && m.k == "Ag")
            {
                CellEvent(c, 1, at, "Ag<sup>+</sup> + e<sup>−</sup> → Ag");
                // The side 0 label shows silver dissolving while the spoon is the cathode or still
                // carries coating. Once the coating is used up with the spoon on +, the label
                // shows iron dissolving instead.
                if (_usSpoonC || Random.value < _usAgI) { m.t.localPosition = to; m.v = Vector3.zero; m.born = 0; CellEvent(c, 0, to, _usSpoonC || _usCoat > 0 ? "Ag → Ag<sup>+</sup> + e<sup>−</sup>" : "Fe → Fe<sup>2+</sup> + 2e<sup>−</sup>"); }
                else { RemoveIon(c, m); }
                return true;
            }
            if (_usMode == 1 && m.k == "Cu")
            {
                CellEvent(c, 1, at, "Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu");
                // Refining always reuses each Cu ion, so the copper ion count stays at the five
                // added in UsSetup.
                m.t.localPosition = to; m.v = Vector3.zero; m.born = 0;
                CellEvent(c, 0, to, "Cu → Cu<sup>2+</sup> + 2e<sup>−</sup>");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Brings the cell back to the starting state of the current mode: battery off, ions
        /// cleared and all amounts reset. _usCath starts at 0.3, which is the 100% point of the
        /// refining meter. It does not change the spoon choice or quiz progress.
        /// </summary>
        void UsSetup()
        {
            ECell c = _usC;
            c.on = false; ClearCell(c);
            _usAgM = 1; _usCoat = 0; _usSpM = 1; _usAgI = 1; _usFe = 0;
            _usAnM = 1; _usCath = .3f; _usMud = 0; _usTRev = 0;
            MeshRenderer pl = c.els[0], sp = c.els[1];
            if (_usMode == 0)
            {
                // The cell's polarity is flipped when the spoon is on the + terminal.
                c.rev = !_usSpoonC;
                sp.gameObject.SetActive(false);
                _usSpoon.gameObject.SetActive(true);
                Tint(pl, Hex("f1f3f5"), Color.black);
                if (c.beaker != null) TintColor(c.beaker.liquid, Hex("e7f5ff", .22f));
                // Plating starts with 6 Ag and 6 NO3 ions, and refining starts with 5 Cu and 5
                // SO4, so each solution starts neutral in ion count.
                for (int i = 0; i < 6; i++) { AddIon(c, "Ag"); AddIon(c, "NO3"); }
            }
            else
            {
                c.rev = false;
                sp.gameObject.SetActive(true);
                _usSpoon.gameObject.SetActive(false);
                Tint(pl, Hex("8a5a3c"), Color.black);
                Tint(sp, Hex("d9773a"), Hex("3a1a08") * .2f);
                if (c.beaker != null) TintColor(c.beaker.liquid, Hex("1c7ed6", .5f));
                for (int i = 0; i < 5; i++) { AddIon(c, "Cu"); AddIon(c, "SO4"); }
            }
            // Each impurity speck goes back to its saved base position with its fall flag cleared,
            // so the mud count can build up again from zero. Specks are shown only in refining
            // mode.
            for (int i = 0; i < _usSpecks.Count; i++) { _usSpecks[i].gameObject.SetActive(_usMode == 1); _usSpecks[i].localPosition = _usSpeckBase[i]; _usSpeckFall[i] = false; }
            _usSpoonLab.gameObject.SetActive(_usMode == 0);
            _usPlateLab.gameObject.SetActive(_usMode == 0);
            _usImpLab.gameObject.SetActive(_usMode == 1);
            _usPureLab.gameObject.SetActive(_usMode == 1);
            SetPol(c);
            UsUI();
        }

        /// <summary>
        /// Full reset: spoon on the cathode, normal speed, speed factor 1, both quiz flows
        /// restarted, and the plating mode shown.
        /// </summary>
        void ResetUs()
        {
            _usSpoonC = true; _usFast = false;
            MarkChoice(_usSpoonPills, 0);
            _usC.spd = 1; MarkChoice(_usSpeed, 1);
            QRestart(_plQ);
            QRestart(_rfQ);
            SetUsMode(0);
        }

        /// <summary>
        /// Switches the visible mode and its info blocks, and clears any shown result. UsSetup
        /// already calls UsUI, but UsUI runs again at the end so the guide reflects the flow that
        /// QShow has just shown.
        /// </summary>
        void SetUsMode(int m)
        {
            _usMode = m;
            MarkModes(_usModes, m);
            if (_usSpoonBox) _usSpoonBox.gameObject.SetActive(m == 0);
            foreach (RectTransform b in new[] { _plInfo, _plMeterBox })
                if (b) b.gameObject.SetActive(m == 0);
            foreach (RectTransform b in new[] { _rfInfo, _rfMeterBox })
                if (b) b.gameObject.SetActive(m == 1);
            HideResult();
            ResultTo3D("", 0);
            SetExtents(3.6f, 3.1f);
            UsSetup();
            if (m == 0)
            {
                SetTitle("ইলেকট্রোপ্লেটিং", Color.white);
                QShow(_plQ);
                Note(_usMsg, "বাঁয়ে সিলভার পাত, ডানে লোহার চামচ। AgNO<sub>3</sub> দ্রবণে Ag<sup>+</sup> আর NO<sub>3</sub><sup>−</sup> আয়ন।");
            }
            else
            {
                SetTitle("ধাতু বিশুদ্ধকরণ", Color.white);
                QShow(_rfQ);
                Note(_usMsg, "বাঁয়ে ভেজালমিশ্রিত তামা (হলুদ-ধূসর কণা ভেজাল), ডানে পাতলা বিশুদ্ধ তামা। দ্রবণ CuSO<sub>4</sub>।");
            }

            UsUI();
        }

        /// <summary>
        /// Picks the quiz flow for the current mode, so answer clicks and guides always reach the
        /// active set of questions.
        /// </summary>
        QFlow UsFlow => _usMode == 0 ? _plQ : _rfQ;

        /// <summary>
        /// Index 0 means the spoon is on the − terminal. The choice is stored in either mode but
        /// only changes cell polarity in plating mode. _usTRev is reset so the reversed-spoon
        /// question measures time only from the latest switch.
        /// </summary>
        void UsSpoon(int k)
        {
            _usSpoonC = k == 0;
            MarkChoice(_usSpoonPills, k);
            if (_usMode != 0) return;
            _usC.rev = !_usSpoonC;
            SetPol(_usC);
            _usTRev = 0;
            Note(_usMsg, _usSpoonC ? "চামচ এখন ক্যাথোড (−), সিলভার পাত অ্যানোড (+)।" : "চামচ এখন অ্যানোড (+), সিলভার পাত ক্যাথোড (−)।");
            UsUI();
        }

        void UsUI()
        {
            SetPillText(_usSw, _usC != null && _usC.on ? "ব্যাটারি বন্ধ করুন" : "ব্যাটারি চালু করুন");
            SetPillOn(_usSw, _usC != null && _usC.on);
            SetPillText(_usFastBtn, _usFast ? "স্বাভাবিক গতি" : "দ্রুত চালান");
            SetPillOn(_usFastBtn, _usFast);
            ShowActions(_usSw, _usFastBtn);
            QGuide(UsFlow);
            UpdateBadge();
        }

        string UsBadge()
        {
            return (_usMode == 0 ? "ইলেকট্রোপ্লেটিং · চামচ " + (_usSpoonC ? "− প্রান্তে" : "+ প্রান্তে") : "ধাতু বিশুদ্ধকরণ") + " · " +
                   (_usC != null && _usC.on ? "ব্যাটারি চালু" : "ব্যাটারি বন্ধ");
        }

        /// <summary>
        /// Advances one frame. em is the amount of change for this frame: 0.03 × (6 when fast) ×
        /// speed × dt while the battery is on, else 0. Example: at speed 1 and normal pace the
        /// coating climbs 0.03 per second, so full coating takes about 33 s, or about 5.6 s when
        /// fast.
        /// </summary>
        void UpdateUs(float dt)
        {
            ECell c = _usC;
            if (c == null) return;
            c.I = c.on ? 1f : 0f;
            StepCell(c, dt);
            float em = c.on ? .03f * (_usFast ? 6 : 1) * c.spd * dt : 0;
            MeshRenderer pl = c.els[0], sp = c.els[1];
            if (_usMode == 0)
            {
                QTick(_plQ, dt);
                // _usTRev counts only time with the battery on and the spoon on +. The second
                // plating question needs more than 3 s of it.
                if (!_usSpoonC && c.on) _usTRev += dt;
                // Three plating regimes. With the spoon as cathode, silver moves from plate to
                // spoon. With the spoon on + and coating left, the coating is stripped at 1.5×
                // rate back onto the plate. Once the coating is gone, the iron spoon shrinks, Fe
                // in solution rises and free Ag falls.
                if (_usSpoonC)
                {
                    // Plate mass is floored at 0.15 and capped at 1.3 in the other branches, so
                    // the plate never disappears or grows without bound.
                    _usAgM = Mathf.Max(.15f, _usAgM - em * .5f);
                    _usCoat = Mathf.Min(1, _usCoat + em);
                }
                else if (_usCoat > 0)
                {
                    _usCoat = Mathf.Max(0, _usCoat - em * 1.5f);
                    _usAgM = Mathf.Min(1.3f, _usAgM + em * .5f);
                }
                else
                {
                    _usSpM = Mathf.Max(.6f, _usSpM - em * .4f);
                    _usFe = Mathf.Min(1, _usFe + em);
                    _usAgI = Mathf.Max(.15f, _usAgI - em * .4f);
                    _usAgM = Mathf.Min(1.3f, _usAgM + em * .4f);
                    // An Fe ion is spawned with chance em × 3 per frame, limited to 6 Fe ions in
                    // the cell.
                    if (c.on && Random.value < em * 3 && CountIons(c, "Fe") < 6)
                        AddIon(c, "Fe", new Vector3(c.AX + (c.AX < 0 ? .4f : -.4f), Rnd(.5f, 1.4f), Rnd(-.3f, .3f)));
                }
                // Plate width follows mass. At mass 1 it is 1.3 × eW, and at the floor of 0.15 it
                // is 0.62 × eW.
                pl.transform.localScale = new Vector3(c.eW * (.5f + .8f * _usAgM), c.eH, .18f);
                // Spoon colour moves from grey to silver as the coating grows, with emission
                // rising up to 0.6 of the dark tint.
                Color cc = Color.Lerp(Hex("6c757d"), Hex("f1f3f5"), _usCoat);
                Color ee = Hex("343a40") * (_usCoat * .6f);
                Tint(_usHandle, cc, ee); Tint(_usBowl, cc, ee);
                _usBowl.transform.localScale = new Vector3(.64f * _usSpM, .96f * _usSpM, .24f);
                // The liquid is tinted toward green in step with _usFe, starting from the same
                // tint UsSetup applies.
                if (c.beaker != null) TintColor(c.beaker.liquid, Color.Lerp(Hex("e7f5ff", .22f), Hex("b2f2bb", .4f), _usFe));
            }
            else
            {
                QTick(_rfQ, dt);
                // The impure anode loses and the pure cathode gains at the same rate, 0.6 × em.
                // The anode has a floor of 0.2, and the cathode a cap of 1.4.
                _usAnM = Mathf.Max(.2f, _usAnM - em * .6f);
                _usCath = Mathf.Min(1.4f, _usCath + em * .6f);
                pl.transform.localScale = new Vector3(c.eW * (.4f + .8f * _usAnM), c.eH, .18f);
                sp.transform.localScale = new Vector3(c.eW * _usCath, c.eH, .18f);
                for (int i = 0; i < _usSpecks.Count; i++)
                {
                    // Speck i drops once anode mass falls below 1 − (i + 1) × 0.055. Speck 0 goes
                    // at 0.945 and speck 3 at 0.78. The fall flag makes sure each speck adds to
                    // _usMud only once. At normal speed, anode mass reaches 0.78 after about 12 s.
                    if (!_usSpeckFall[i] && _usAnM < 1f - (i + 1) * .055f) { _usSpeckFall[i] = true; _usMud++; }
                    // The speck eases toward its target each frame. The factor is clamped to 1, so
                    // a long frame snaps it into place.
                    if (_usSpeckFall[i]) _usSpecks[i].localPosition = Vector3.Lerp(_usSpecks[i].localPosition, _usSpeckTgt[i], Mathf.Min(1, dt * 1.5f));
                }
            }

            // Meters and tip text update only every 0.2 s, while the simulation itself still steps
            // every frame.
            _usAcc += dt;
            if (_usAcc < .2f) return;
            _usAcc = 0;
            if (_usMode == 0)
            {
                // Meters are written only when all three exist. Their order must match the order
                // BuildUsInfo adds them. Plate mass is shown as a share of its 1.3 cap, but its
                // label gives mass × 100%.
                if (_plMeters.Count >= 3) { SetMeter(_plMeters[0], _usAgM / 1.3f, ElectroContent.Bn(Mathf.RoundToInt(_usAgM * 100)) + "%"); SetMeter(_plMeters[1], _usCoat, BnPct(_usCoat)); SetMeter(_plMeters[2], _usAgI, BnPct(_usAgI)); }
                ShowTip("চামচ: <b>" + (_usSpoonC ? "ক্যাথোড (−)" : "অ্যানোড (+)") + "</b> · " + (c.on ? (_usSpoonC ? "চামচে রুপা জমছে" : _usCoat > 0 ? "চামচের রুপা উঠে যাচ্ছে" : "চামচের লোহা ক্ষয় হচ্ছে") : "ব্যাটারি বন্ধ"));
            }
            else
            {
                if (_rfMeters.Count >= 3)
                {
                    SetMeter(_rfMeters[0], _usAnM, BnPct(_usAnM));
                    // The pure-rod label measures growth against the 0.3 start. At 0.6 it reads
                    // 200%, and at the 1.4 cap about 467%.
                    SetMeter(_rfMeters[1], _usCath / 1.4f, ElectroContent.Bn(Mathf.RoundToInt(_usCath / .3f * 100)) + "%");
                    // The mud meter is full at 12 fallen specks.
                    SetMeter(_rfMeters[2], _usMud / 12f, ElectroContent.Bn(_usMud) + "টি");
                }

                ShowTip(c.on ? "ভেজাল দণ্ড ক্ষয় হচ্ছে, বিশুদ্ধ দণ্ড মোটা হচ্ছে" : "ব্যাটারি বন্ধ");
            }
        }

        /// <summary>
        /// Builds the controls for this section and both quiz flows. Each check in a flow reads the
        /// live fields that UpdateUs changes. The dock and panel lambdas choose which controls to
        /// highlight: the battery switch while it is off, otherwise the fast button or the spoon
        /// choice.
        /// </summary>
        void BuildUsControls(Transform content)
        {
            RectTransform c = VBox(content, 10, "Uses Panel");
            _usModes = Modes(c, new[] { "ইলেকট্রোপ্লেটিং", "ধাতু বিশুদ্ধকরণ" }, SetUsMode);
            _usSpoonPills = Choices(c, "চামচ কোন প্রান্তে যুক্ত", new[] { "চামচ → ব্যাটারির − প্রান্তে", "চামচ → ব্যাটারির + প্রান্তে" }, 16, UsSpoon, out _usSpoonBox);
            SpeedChoices(c, s => { if (_usC != null) _usC.spd = s; }, out _usSpeed);
            // Answer picks are routed through UsFlow, so one answer card serves both modes.
            _usAsk = MakeAsk(c, "Ask Card", 3, k => QPick(UsFlow, k));
            NoteCard(c, out _usMsg);
            // Reset calls UsSetup rather than ResetUs, so the spoon choice, speed and quiz
            // progress are kept.
            SetPillText(PillFlow(c, "Reset", 1, 1, 18, _ => { UsSetup(); Note(_usMsg, "সব আবার শুরু থেকে।"); })[0], "আবার শুরু");
            Pause(c);
            _usSw = ActionButton("ব্যাটারি চালু করুন", () =>
            {
                _usC.on = !_usC.on;
                UsUI();
            });
            _usFastBtn = ActionButton("দ্রুত চালান", () =>
            {
                _usFast = !_usFast;
                UsUI();
            });
            // Plating checks: coating above 0.3 with the spoon as cathode; more than 3 s running
            // with the spoon on +; and the flow's tA above 6 with the spoon as cathode and the
            // battery on.
            _plQ = NewFlow(
                _usAsk, _usMsg, "সব অনুমান যাচাই শেষ! এবার ওপরের \"ধাতু বিশুদ্ধকরণ\" দেখুন।", UsUI,
                new Qs { q = "চামচে রুপার প্রলেপ দিতে চামচকে ব্যাটারির কোন প্রান্তে যুক্ত করবেন?", o = new[] { "ঋণাত্মক (−) প্রান্তে", "ধনাত্মক (+) প্রান্তে" }, c = 0,
                    how = "বাঁয়ে \"চামচ → ব্যাটারির − প্রান্তে\" রেখে ব্যাটারি চালু করুন, দরকারে \"দ্রুত চালান\"।",
                    chk = () => _usC.on && _usSpoonC && _usCoat > .3f, dock = () => !_usC.on ? new[] { _usSw } : new[] { _usFastBtn },
                    panel = () => !_usSpoonC ? new[] { _usSpoonBox } : null,
                    ex = "চামচ ক্যাথোড হলে Ag<sup>+</sup> আয়ন এসে ইলেকট্রন নেয় আর রুপা হয়ে চামচে জমে: Ag<sup>+</sup> + e<sup>−</sup> → Ag। চামচ ঝকঝকে রুপালি হচ্ছে, আর সিলভার পাত ক্ষয় হচ্ছে।" },
                new Qs { q = "ভুল করে চামচকে + প্রান্তে লাগালে কী হবে?", o = new[] { "চামচ নিজেই ক্ষয় হবে", "তবুও প্রলেপ পড়বে", "কিছুই হবে না" }, c = 0,
                    how = "বাঁয়ে \"চামচ → ব্যাটারির + প্রান্তে\" চেপে ব্যাটারি চালু রাখুন।",
                    chk = () => _usC.on && !_usSpoonC && _usTRev > 3, dock = () => !_usC.on ? new[] { _usSw } : null,
                    panel = () => _usSpoonC ? new[] { _usSpoonBox } : null,
                    ex = "চামচ অ্যানোড হলে চামচ নিজেই জারিত হয়: আগে ওপরের রুপা উঠে যায়, তারপর লোহা Fe → Fe<sup>2+</sup> হয়ে দ্রবণে যায় (দ্রবণ হালকা সবুজ হচ্ছে)। রুপা জমছে সিলভার পাতে। তাই যে জিনিসে প্রলেপ চাই, তাকে সবসময় ক্যাথোড (−) করতে হয়।" },
                new Qs { q = "চামচ − প্রান্তে রেখে অনেকক্ষণ চালালে দ্রবণে Ag<sup>+</sup>-এর পরিমাণ কী হবে?", o = new[] { "প্রায় একই থাকবে", "কমে যাবে", "বেড়ে যাবে" }, c = 0,
                    how = "চামচ − প্রান্তে রেখে ব্যাটারি চালু রাখুন, ডানের \"দ্রবণে Ag<sup>+</sup>\" মিটার দেখুন।",
                    chk = () => _usSpoonC && _usC.on && _plQ.tA > 6, dock = () => !_usC.on ? new[] { _usSw } : null,
                    panel = () => !_usSpoonC ? new[] { _usSpoonBox } : null,
                    ex = "সিলভার পাত থেকে যতটা Ag<sup>+</sup> দ্রবণে আসে, চামচে ঠিক ততটাই জমে। তাই দ্রবণের ঘনমাত্রা প্রায় একই থাকে। আসলে রুপা পাত থেকে দ্রবণের মধ্য দিয়ে চামচে স্থানান্তরিত হচ্ছে।" }
            );
            // Refining checks: pure-rod size above 0.5, which is reached after about 11 s at
            // normal speed from 0.3, and at least 4 fallen specks.
            _rfQ = NewFlow(
                _usAsk, _usMsg, "সব অনুমান যাচাই শেষ! তড়িৎ বিশ্লেষণে তামা প্রায় ৯৯.৯৯% বিশুদ্ধ করা যায়, যা বৈদ্যুতিক তারের জন্য দরকার।",
                UsUI,
                new Qs { q = "ব্যাটারি চালু রাখলে কোন দণ্ড মোটা হবে?", o = new[] { "বিশুদ্ধ তামার দণ্ড (−)", "ভেজাল তামার দণ্ড (+)", "কোনোটাই না" }, c = 0,
                    how = "ব্যাটারি চালু করে \"দ্রুত চালান\" চাপুন।",
                    chk = () => _usCath > .5f, dock = () => !_usC.on ? new[] { _usSw } : new[] { _usFastBtn },
                    ex = "ভেজাল দণ্ড (অ্যানোড) থেকে তামা Cu<sup>2+</sup> হয়ে দ্রবণে যায়, আর দ্রবণের Cu<sup>2+</sup> বিশুদ্ধ দণ্ডে (ক্যাথোড) এসে তামা হয়ে জমে। ফলে বিশুদ্ধ দণ্ড মোটা হয়, ভেজাল দণ্ড ক্ষয় হয়।" },
                new Qs { q = "ভেজাল দণ্ডের সোনা-রুপা কোথায় যাবে?", o = new[] { "দণ্ডের নিচে তলানি হয়ে জমবে", "বিশুদ্ধ দণ্ডে জমবে", "দ্রবণে মিশে যাবে" }, c = 0,
                    how = "চালু রাখুন, ভেজাল দণ্ডের হলুদ-ধূসর কণাগুলো দেখুন।",
                    chk = () => _usMud >= 4, dock = () => !_usC.on ? new[] { _usSw } : new[] { _usFastBtn },
                    ex = "সোনা-রুপা তামার চেয়ে কম সক্রিয়, তাই জারিত হয়ে দ্রবণে যায় না; দণ্ড ক্ষয় হলে নিচে তলানি (অ্যানোড মাড) হয়ে জমে, যা থেকে পরে সোনা-রুপা উদ্ধার করা হয়। আর লোহা-দস্তার মতো বেশি সক্রিয় ভেজাল আয়ন হয়ে দ্রবণে থেকে যায়, কিন্তু সারিতে Cu<sup>2+</sup>-এর ওপরে বলে ক্যাথোডে জমে না। তাই ক্যাথোডে শুধু বিশুদ্ধ তামা জমে।" }
            );
            // Slot 3 of _ctrlRoots holds this section's control root.
            _ctrlRoots[3] = c.gameObject;
        }

        /// <summary>
        /// Builds the info pane. It clears the meter lists before adding to them, so a rebuild does
        /// not leave stale entries ahead of the three meters that UpdateUs reads by index.
        /// </summary>
        void BuildUsInfo(Transform content)
        {
            RectTransform c = VBox(content, 12, "Uses Info");
            InfoHeader(c, "৮.৩.৩ · Uses of electrolysis", ElectroContent.PartTags[3], "চামচে রুপার প্রলেপ আর তামা বিশুদ্ধ করা");
            _plInfo = InfoBlock(c, "Plating");
            InfoText(_plInfo, "বিকারে AgNO<sub>3</sub> দ্রবণ। <b>সিলভার পাত</b> একটা দণ্ড, <b>লোহার চামচ</b> অন্যটা। যে জিনিসে প্রলেপ দিতে হবে, তাকে ক্যাথোড বানাতে হয়।\n<color=#FF8787><b>অ্যানোড · জারণ:</b></color> Ag → Ag<sup>+</sup> + e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড · বিজারণ:</b></color> Ag<sup>+</sup> + e<sup>−</sup> → Ag");
            _rfInfo = InfoBlock(c, "Refining");
            InfoText(_rfInfo, "বিকারে CuSO<sub>4</sub> দ্রবণ। <b>ভেজালমিশ্রিত তামার দণ্ড</b> যুক্ত ব্যাটারির + প্রান্তে (অ্যানোড), <b>পাতলা বিশুদ্ধ তামার দণ্ড</b> − প্রান্তে (ক্যাথোড)।\n<color=#FF8787><b>অ্যানোড · জারণ:</b></color> Cu → Cu<sup>2+</sup> + 2e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড · বিজারণ:</b></color> Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu");
            _plMeterBox = Block(c, "Plating Meters", "মাপুন");
            _plMeters.Clear();
            _plMeters.Add(MakeMeter(_plMeterBox, "সিলভার পাতের ভর", Hex("ced4da")));
            _plMeters.Add(MakeMeter(_plMeterBox, "চামচে রুপার প্রলেপ", Hex("e9ecef")));
            _plMeters.Add(MakeMeter(_plMeterBox, "দ্রবণে Ag<sup>+</sup>", Hex("74c0fc")));
            _rfMeterBox = Block(c, "Refining Meters", "মাপুন");
            _rfMeters.Clear();
            _rfMeters.Add(MakeMeter(_rfMeterBox, "ভেজাল তামার দণ্ড", Hex("b07a4f")));
            _rfMeters.Add(MakeMeter(_rfMeterBox, "বিশুদ্ধ তামার দণ্ড", Hex("d9773a")));
            _rfMeters.Add(MakeMeter(_rfMeterBox, "তলানি (সোনা-রুপা)", Hex("fab005")));
            RectTransform c2 = Block(c, "More", "আরও কোথায় তড়িৎ বিশ্লেষণ");
            InfoText(c2, "<b>ধাতু নিষ্কাশন:</b> সোডিয়াম, অ্যালুমিনিয়ামের মতো সক্রিয় ধাতু তড়িৎ বিশ্লেষণে বের করা হয়। গলিত অ্যালুমিনা থেকে:\n<color=#FFD43B>Al<sub>2</sub>O<sub>3</sub> ⇌ 2Al<sup>3+</sup> + 3O<sup>2−</sup>\nঅ্যানোড: 3O<sup>2−</sup> → ³⁄₂O<sub>2</sub> + 6e<sup>−</sup> · ক্যাথোড: 2Al<sup>3+</sup> + 6e<sup>−</sup> → 2Al</color>\n\nবিশুদ্ধ তামা দিয়ে বৈদ্যুতিক তার (রুপার রোধ কম হলেও দাম বেশি), হালকা অ্যালুমিনিয়াম দিয়ে বিমান ও হাঁড়িপাতিল, লোহায় দস্তার প্রলেপ দিয়ে মরিচা রোধ, নিকেল-ক্রোমিয়ামের প্রলেপে উজ্জ্বলতা।");
            Memo(c);
            _panes[3] = c.gameObject;
        }

        /// <summary>
        /// Returns the round data. Rounds with cat true pair cations, and the others pair anions. w
        /// names the winning candidate. The last round repeats the Cl/OH pair with conc set and the
        /// opposite winner.
        /// </summary>
        static SeRound[] NewRounds()
        {
            return new[]
            {
                new SeRound { cat = true, a = "Na", b = "H", w = "H", x = "H<sup>+</sup> সারিতে Na<sup>+</sup>-এর নিচে, তাই H<sup>+</sup> আগে ইলেকট্রন নেয়। NaCl দ্রবণে তাই ক্যাথোডে Na নয়, H<sub>2</sub> গ্যাস পাই।" },
                new SeRound { cat = true, a = "Zn", b = "Fe", w = "Fe", x = "Fe<sup>2+</sup> সারিতে Zn<sup>2+</sup>-এর নিচে, তাই Fe<sup>2+</sup> আগে বিজারিত হয়ে লোহা জমে।" },
                new SeRound { cat = true, a = "H", b = "Cu", w = "Cu", x = "Cu<sup>2+</sup> সারিতে H<sup>+</sup>-এর নিচে, তাই CuSO<sub>4</sub> দ্রবণে ক্যাথোডে তামা জমে, H<sub>2</sub> নয়।" },
                new SeRound { cat = true, a = "Cu", b = "Ag", w = "Ag", x = "Ag<sup>+</sup> আরও নিচে, তাই আগে চার্জমুক্ত হয়। এজন্যই রুপার প্রলেপ সহজে দেওয়া যায়।" },
                new SeRound { cat = false, a = "SO4", b = "Cl", w = "Cl", x = "Cl<sup>−</sup> সারিতে SO<sub>4</sub><sup>2−</sup>-এর নিচে, তাই Cl<sup>−</sup> আগে ইলেকট্রন ছেড়ে Cl<sub>2</sub> হয়। SO<sub>4</sub><sup>2−</sup> আর NO<sub>3</sub><sup>−</sup> জলীয় দ্রবণে কার্যত চার্জমুক্ত হয় না।", },
                new SeRound { cat = false, a = "Cl", b = "OH", w = "OH", x = "শুধু সারি দেখলে OH<sup>−</sup> নিচে, তাই OH<sup>−</sup> আগে, অ্যানোডে O<sub>2</sub>। লঘু দ্রবণে আসলেই এটা ঘটে।" },
                new SeRound
                {
                    cat = false, a = "Cl", b = "OH", conc = true, w = "Cl",
                    x = "গাঢ় দ্রবণে Cl<sup>−</sup>-এর ঘনমাত্রা OH<sup>−</sup>-এর চেয়ে বহু গুণ বেশি (০.১ মোলার NaCl-এই প্রায় ১০<sup>৬</sup> গুণ)। ঘনমাত্রার প্রভাব সারির চেয়ে বেশি কার্যকর, তাই Cl<sup>−</sup> আগে চার্জমুক্ত হয়ে Cl<sub>2</sub> দেয়।"
                }
            };
        }

        /// <summary>
        /// Drops the references and list contents held for the wa and se parts, so a later rebuild
        /// starts without stale UI links.
        /// </summary>
        void ClearWaRefs()
        {
            _waMeters.Clear(); _seNodes.Clear(); _seSel.Clear();
            _waQ = null; _waAsk = null; _seChips = null; _waModes = _waSpeed = null;
            _seClearBtn = null; _waSw = _waTh = _waTo = _waRefill = _seConcBtn = null;
            _waC = null; _seRace = null;
        }

        /// <summary>
        /// Linear map: f = 0 gives 3.28, and f = 1 gives 0.63.
        /// </summary>
        float WaIface(float f) { return 3.2800002f - f * 2.65f; }

    }
}
