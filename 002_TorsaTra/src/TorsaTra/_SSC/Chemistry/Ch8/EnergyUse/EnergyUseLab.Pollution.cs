/*
 * Runs the energy lab's pollution activity in three modes set by SetAgMode: an acid-rain landscape
 * (0), a sequence of four reactions where the learner guesses first (1), and a greenhouse model
 * (2). ResetAg restores the shared state and enters mode 0. UpdateAg is fed a frame delta and
 * forwards it to the active mode's updater, and AgUI refreshes buttons, guidance and the badge
 * after each state change. The acid-rain scene turns the smoke slider into rain pH and eases lake
 * pH and tree health toward targets over simulated years. The greenhouse scene turns CO2 ppm into
 * a trapped-heat fraction and a target temperature, and moves a pool of photons that are absorbed,
 * re-emitted and turned back.
 */
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the polar cap mesh for size a and puts the one new mesh on both caps. Changes
        /// under 0.01 are skipped so the mesh is not rebuilt every frame. The mesh a cap held
        /// before is passed to Zap once it has been replaced.
        /// </summary>
        void GrCaps(float a)
        {
            if (Mathf.Abs(a - _grCapA) < 0.01f || !_grCapN) return;
            _grCapA = a;
            var arc = Own(CapMesh(0.503f, a));
            foreach (var t in new[] { _grCapN, _grCapS })
            {
                var mf = t.GetComponent<MeshFilter>();
                if (mf.sharedMesh && mf.sharedMesh != arc) Zap(mf.sharedMesh);
                mf.sharedMesh = arc;
            }
        }


        /// <summary>
        /// Puts both sub-scenes back to their start values: smoke 20%, year 0, lake pH 7, full tree
        /// health, all four reaction guesses cleared, CO2 280 ppm at 14°C. It then restarts both
        /// quizzes and enters mode 0.
        /// </summary>
        void ResetAg()
        {
            ClearPuffs();
            _acE = 20f; _acClean = false;
            _acYr = 0f; _acLph = 7f; _acTree = 1f;
            for (int i = 0; i < 4; i++) { _acRxPick[i] = -1; _acRxDone[i] = false; }
            _grNone = false;
            _grPpm = 280f; _grTd = 14f;
            QRestart(_acQ); QRestart(_grQ);
            SetAgMode(0);
        }

        

        /// <summary>
        /// Switches the visible roots and panels to mode m. The smog object stays visible in modes
        /// 0 and 1. Each switch clears any result and puffs, then sets camera extents, reloads the
        /// mode's state and posts its opening note.
        /// </summary>
        void SetAgMode(int m)
        {
            _agMode = m;
            MarkModes(_agModes, m);
            if (_acLand) _acLand.gameObject.SetActive(m == 0);
            if (_acRxRoot) _acRxRoot.gameObject.SetActive(m == 1);
            if (_grRoot) _grRoot.gameObject.SetActive(m == 2);
            foreach (var t in new[] { _acEBox, _acLandInfo, _acSmog })
                if (t) t.gameObject.SetActive(m == 0 || (t == _acSmog && m == 1));
            foreach (var t in new[] { _acRxBox, _acRxInfo })
                if (t) t.gameObject.SetActive(m == 1);
            foreach (var t in new[] { _grInBox, _grInfo })
                if (t) t.gameObject.SetActive(m == 2);
            HideResult(); ResultTo3D("", 0); ClearPuffs();
            if (m == 0)
            {
                SetExtents(6.4f, 3.2f); AcSetE(_acE);
                SetTitle("শহর, মেঘ আর হ্রদ", Color.white);
                QShow(_acQ);
                Note(_agMsg, "ধোঁয়ার স্লাইডার বাড়িয়ে দেখুন মেঘ, বৃষ্টি আর হ্রদের কী হয়।", 0);
            }
            else if (m == 1)
            {
                SetExtents(5.4f, 2.6f); AcLoad(_acRi);
                Note(_agMsg, "একটি বিক্রিয়া বেছে আগে অনুমান করুন, তারপর ঘটান।", 0);
            }
            else
            {
                SetExtents(5.9f, 3.0f); GrSetPpm(_grPpm, 0);
                SetTitle("গ্রিনহাউস প্রভাব", Color.white);
                QShow(_grQ);
                Note(_agMsg, "হলুদ কণা সূর্যের আলো, লাল কণা পৃথিবী থেকে ফেরা তাপ। বায়ুমণ্ডলে ছোট ছোট CO<sub>2</sub> অণু ভাসছে।", 0);
            }
            AgUI();
        }

        

        /// <summary>
        /// Clamps the smoke load to 0..100. SetValueWithoutNotify moves the slider without firing
        /// its change callback, so a call made from that callback does not run again.
        /// </summary>
        void AcSetE(float v)
        {
            _acE = Mathf.Clamp(v, 0f, 100f);
            if (_acESlider) _acESlider.SetValueWithoutNotify(_acE);
            SetText(_acEText, UseContent.Bn(Mathf.RoundToInt(_acE)) + "%");
            AgUI();
        }
        /// <summary>
        /// Clean rain is pH 5.6. The drop is 1.6 for every 100 of smoke load, where clean fuel
        /// keeps 12% of it.
        /// </summary>
        float AcRainPh() => 5.6f - 1.6f * _acE * (_acClean ? 0.12f : 1f) / 100f;


        /// <summary>
        /// Advances the acid-rain model by dy years. Lake pH moves toward 7 − 2.9 × effective load,
        /// floored at 4.2, and covers 1 − e^(−dy/5) of the gap, so most of the gap closes in about
        /// 5 years. Tree health targets (rain pH − 4.3)/1.1, clamped: rain at pH 5.4 or above gives
        /// full health and pH 4.3 gives none. Example: smoke 100 without clean fuel gives rain pH
        /// 4.0, so the trees head to 0 and the lake heads to 4.2 (7 − 2.9 = 4.1, raised to the
        /// floor).
        /// </summary>
        void AcStep(float dy)
        {
            float tLake = Mathf.Max(4.2f, 7f - 2.9f * _acE * (_acClean ? 0.12f : 1f) / 100f);
            _acLph += (tLake - _acLph) * (1f - Mathf.Exp(-dy / 5f));
            float tTree = Mathf.Clamp01((AcRainPh() - 4.3f) / 1.1f);
            _acTree += (tTree - _acTree) * (1f - Mathf.Exp(-dy / 5f));
            _acYr += dy;
        }


        /// <summary>
        /// Selects reaction i. The reactor gets a new Rx built from the entry's re, pr and lay
        /// fields, and the pill, equation, title, question and list are refreshed.
        /// </summary>
        void AcLoad(int i)
        {
            _acRi = i;
            var rx = AcRxs[i];
            ReactorLoad(_acR, new Rx { re = rx.re, pr = rx.pr, lay = rx.lay });
            MarkChoice(_acRxPills, i);
            SetText(_acEq, rx.n);
            SetTitle(rx.n, Color.white);
            ShowTip("<b>" + rx.n + "</b>");
            AcRxAsk();
            AcRxList();
            AgUI();
        }

        /// <summary>
        /// A finished reaction shows its question with option 0 revealed as the answer next to the
        /// stored guess. An unfinished one that already has a guess shows that guess highlighted,
        /// with every option button disabled so the guess cannot change.
        /// </summary>
        void AcRxAsk()
        {
            var rx = AcRxs[_acRi];
            if (_acRxDone[_acRi])
                ShowAsk(_agAsk, "আগে অনুমান করুন", rx.q, rx.o, 0, _acRxPick[_acRi]);
            else
            {
                ShowAsk(_agAsk, "আগে অনুমান করুন", rx.q, rx.o, -1, -1);
                if (_acRxPick[_acRi] >= 0)
                    for (int o = 0; o < _agAsk.opts.Count; o++)
                    {
                        SetPillOn(_agAsk.opts[o], o == _acRxPick[_acRi]);
                        if (_agAsk.opts[o].button) _agAsk.opts[o].button.interactable = false;
                    }
            }
        }

        /// <summary>
        /// Builds one line per reaction: a number, the name, a tick when done, and bold white for
        /// the current one. A newline goes between rows only, so the text has no trailing line.
        /// </summary>
        void AcRxList()
        {
            string s = "";
            for (int i = 0; i < AcRxs.Length; i++)
            {
                string row = UseContent.Bn(i + 1) + ". " + AcRxs[i].n + (_acRxDone[i] ? "  <color=#5FD394>✓</color>" : "");
                s += (i == _acRi ? "<b><color=#FFFFFF>" + row + "</color></b>" : row) + (i < AcRxs.Length - 1 ? "\n" : "");
            }
            SetText(_acList, s);
        }

        /// <summary>
        /// Only the first guess for a reaction is kept. Later picks return at once.
        /// </summary>
        void AcRxPickOpt(int k)
        {
            if (_acRxPick[_acRi] >= 0) return;
            _acRxPick[_acRi] = k;
            AcRxAsk();
            Note(_agMsg, "অনুমান জমা হলো। এবার \"বিক্রিয়া ঘটান\" চাপুন।", 0);
            AgUI();
        }

        void AcPlay()
        {
            // A reaction cannot run before it has a guess. The note uses level 2 in that case.
            if (_acRxPick[_acRi] < 0) { Note(_agMsg, "আগে ওপরে অনুমান করুন, তারপর বিক্রিয়া ঘটান।", 2); return; }
            ReactorPlay(_acR);
            AgUI();
        }

        /// <summary>
        /// Scores the current reaction: the guess is right only when it is option 0. The "choose
        /// the next one" hint is added for indices 0–2, so it is left off after the fourth
        /// reaction.
        /// </summary>
        void AcRxDone()
        {
            var rx = AcRxs[_acRi];
            bool ok = _acRxPick[_acRi] == 0;
            _acRxDone[_acRi] = true;
            AcRxAsk(); AcRxList();
            Note(_agMsg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + rx.x + (_acRi < 3 ? " পরের বিক্রিয়াটি বেছে নিন।" : ""), ok ? 1 : 2);
            if (ok) Celebrate(new Vector3(0, 1f, 0));
            AgUI();
        }



        /// <summary>
        /// Clamps CO2 to 200..1000 ppm. The year argument only acts as a flag: 0 or more turns the
        /// no-gas state off, and −1 (as GrToggleNone passes) keeps it. A year pill is highlighted
        /// only when the rounded ppm equals an entry of GrPpm exactly. Otherwise the index is −1
        /// and no pill is marked.
        /// </summary>
        void GrSetPpm(float ppm, int year)
        {
            _grPpm = Mathf.Clamp(ppm, 200f, 1000f);
            if (year >= 0) _grNone = false;
            if (_grCSlider) _grCSlider.SetValueWithoutNotify(_grPpm);
            SetText(_grCText, _grNone ? "০ (কিছুই নেই)" : UseContent.Bn(Mathf.RoundToInt(_grPpm)) + " ppm");
            int k = System.Array.IndexOf(GrPpm, Mathf.RoundToInt(_grPpm));
            MarkChoice(_grYearPills, _grNone ? -1 : k);
            AgUI();
        }

        void GrToggleNone() { _grNone = !_grNone; GrSetPpm(_grPpm, -1); }

        /// <summary>
        /// Target temperature: −18°C with no greenhouse gas, otherwise 14°C plus 3° for each
        /// doubling over 280 ppm. So 280 gives 14, 560 gives 17, 1000 gives about 19.5 and 200
        /// gives about 12.5.
        /// </summary>
        float GrTt() => _grNone ? -18f : 14f + 3f * Mathf.Log(_grPpm / 280f, 2f);

        void AgUI()
        {
            if (_agMode == 0)
            {
                SetPillText(_acCleanBtn, _acClean ? "বিশুদ্ধ জ্বালানি: চালু" : "বিশুদ্ধ জ্বালানি: বন্ধ");
                SetPillOn(_acCleanBtn, _acClean);
                ShowActions(_acFF, _acCleanBtn, _acReset);
                QGuide(_acQ);
            }
            else if (_agMode == 1)
            {
                ShowActions(_acPlay);
                SetPillOn(_acPlay, true);
                // Mode 1 guidance goes through three steps: answer the question, run the reaction,
                // then pick the next one. At the last step the pointer goes to the first reaction
                // not yet done, or PointAll is used when all are done.
                bool picked = _acRxPick[_acRi] >= 0;
                string[] ga = { "ওপরের প্রশ্নের উত্তর দিন", "\"বিক্রিয়া ঘটান\" চাপুন", "পরের বিক্রিয়া বেছে নিন" };
                if (!picked) { Guide(ga, 0); PointPanel(AskTargets(_agAsk, AcRxs[_acRi].o.Length)); }
                else if (!_acRxDone[_acRi]) { Guide(ga, 1); Point(_acPlay); }
                else
                {
                    Guide(ga, 2);
                    int nx = System.Array.IndexOf(_acRxDone, false);
                    if (nx >= 0) PointPanel(ChoiceAt(_acRxPills, nx)); else PointAll();
                }
            }
            else
            {
                SetPillText(_grNoneBtn, _grNone ? "গ্রিনহাউস গ্যাস ফেরত দিন" : "কোনো গ্রিনহাউস গ্যাস নেই");
                SetPillOn(_grNoneBtn, _grNone);
                // The up and down buttons are disabled at the ppm limits and while there is no
                // greenhouse gas.
                ButtonState(_grUp, false, _grNone || _grPpm >= 1000f);
                ButtonState(_grDown, false, _grNone || _grPpm <= 200f);
                SetPillOn(_grNoneBtn, _grNone);
                ShowActions(_grDown, _grUp, _grNoneBtn);
                QGuide(_grQ);
            }
            UpdateBadge();
        }

        string AgBadge() => _agMode == 0 ? "এসিড বৃষ্টি · বছর " + UseContent.Bn(Mathf.FloorToInt(_acYr))
            : _agMode == 1 ? "বিক্রিয়া " + UseContent.Bn(_acRi + 1) + "/৪"
            : "গ্রিনহাউস · CO<sub>2</sub> " + (_grNone ? "নেই" : UseContent.Bn(Mathf.RoundToInt(_grPpm)) + " ppm");

        void UpdateAg(float dt)
        {
            // The reaction mode only advances its reactor and skips the landscape and greenhouse
            // updates.
            if (_agMode == 1) { if (_acR != null) ReactorUpdate(_acR, dt); return; }
            if (_agMode == 0) UpdateLand(dt); else UpdateGreen(dt);
        }

        void UpdateLand(float dt)
        {
            if (!_acLand) return;
            QTick(_acQ, dt);
            // The clock runs at 0.6 simulated years per real second.
            AcStep(dt * 0.6f);
            float t = _clock;
            // Effective smoke load in 0..1. Clean fuel keeps 12% of the slider value, the same
            // factor used by AcRainPh and AcStep.
            float load = _acE * (_acClean ? 0.12f : 1f) / 100f;
            float ph = AcRainPh();
            var lr = _acLand.localRotation;

            // চিমনির ধোঁয়া
            if (dt > 0 && Random.value < dt * (2f + _acE / 8f))
            {
                var c = _acClean ? Hex("5c5f66", 0.6f) : (Random.value < 0.5f ? Hex("7a6a1e", 0.75f) : Hex("4a4d55", 0.75f));
                PuffAt(AcOff + lr * AcChim, lr * new Vector3(Rnd(0.6f, 1.1f), Rnd(0.6f, 0.9f), Rnd(0.2f, 0.5f)), c, 0.30f + _acE / 300f, 2.6f, 0.995f, 1.6f);
            }
            // গাড়ির ধোঁয়া
            float cx = -4f + t * 0.6f % 6f;
            _acCar.localPosition = new Vector3(cx, 0f, 2.5f);
            if (dt > 0 && Random.value < dt * 2f)
                PuffAt(AcOff + lr * new Vector3(cx - 0.5f, 0.2f, 2.5f), new Vector3(-0.3f, 0.3f, 0), Hex("868e96", 0.5f), 0.18f, 0.9f, 0.99f, 1.6f);
            // লেবেল — চিমনি থেকে মেঘের দিকে
            for (int i = 0; i < _acTags.Count; i++)
            {
                // Each label moves along a chimney-to-cloud arc at 0.12 per second, about 8.3
                // seconds a trip. Its alpha follows sin(uπ), so it fades in and out at the ends.
                // Label 2 always peaks at 0.9, and the others reach full strength at 50% effective
                // load.
                _acTagU[i] = (_acTagU[i] + dt * 0.12f) % 1f;
                float u = _acTagU[i];
                var pp = Vector3.Lerp(AcChim, AcCloud, u); pp.y += Mathf.Sin(u * Mathf.PI) * 0.6f;
                _acTags[i].transform.localPosition = pp;
                float a = (i == 2 ? 0.9f : Mathf.Clamp01(load * 2f)) * Mathf.Sin(u * Mathf.PI);
                var tc = _acTags[i].color; tc.a = a; _acTags[i].color = tc;
            }

            // মেঘ
            var cc = Color.Lerp(Hex("f1f3f5", 0.9f), Hex("6c6f78", 0.92f), Mathf.Clamp01(load * 1.2f));
            foreach (var m in _acCloud) TintColor(m, cc);

            // বৃষ্টি
            var rc = Color.Lerp(Hex("9ecbff", 0.7f), Hex("d8f5a2", 0.8f), Mathf.Clamp01((5.6f - ph) / 1.4f));
            foreach (var d in _acDrops)
            {
                d.y -= d.v * dt;
                // A drop that falls below the ground restarts at height 3.8 at a new random x.
                if (d.y < 0f) { d.y = 3.8f; d.x = Rnd(-0.6f, 3.6f); }
                d.t.localPosition = new Vector3(d.x, d.y, d.z);
                TintColor(d.r, rc);
            }

            // হ্রদের মাছ
            float hp = Mathf.Clamp01((_acLph - 4.6f) / 1.0f);
            int nf = Mathf.RoundToInt(8f * hp);
            for (int i = 0; i < _acFish.Count; i++)
            {
                var f = _acFish[i];
                f.t.gameObject.SetActive(i < nf);
                f.a += dt * f.s;
                // Each fish circles the lake centre on an ellipse squashed to 0.6 in z. Its yaw
                // follows its angle so it faces along the path.
                f.t.localPosition = new Vector3(2.8f + Mathf.Cos(f.a) * f.r, 0.05f, 0.9f + Mathf.Sin(f.a) * f.r * 0.6f);
                f.t.localRotation = Quaternion.Euler(0, -f.a * Mathf.Rad2Deg - 90f, 0);
            }

            // গাছ
            foreach (var f in _acCrowns)
            {
                TintColor(f, Color.Lerp(Hex("8d6e3f", 1f), Hex("37b24d", 1f), _acTree));
                // Crown scale goes from 0.715 with no health to 1.1 at full health.
                f.transform.localScale = Vector3.one * (1.1f * (0.65f + 0.35f * _acTree));
            }

            _acAcc += dt;
            // Meters and the tip update every 0.2 s instead of every frame. The pH meters map 4..7
            // onto the bar, and the acid-rain label shows when rain pH is below 5.5.
            if (_acAcc >= 0.2f)
            {
                _acAcc = 0f;
                if (_acMeters.Count >= 4)
                {
                    SetMeter(_acMeters[0], (ph - 4f) / 3f, UseContent.B1(ph));
                    _acMeters[0].fillImg.color = PhColor(ph);
                    SetMeter(_acMeters[1], (_acLph - 4f) / 3f, UseContent.B1(_acLph));
                    _acMeters[1].fillImg.color = PhColor(_acLph);
                    SetMeter(_acMeters[2], hp, UseContent.Bn(nf) + "টি");
                    SetMeter(_acMeters[3], _acTree, BnPct(_acTree));
                }
                ShowTip("বছর " + UseContent.Bn(Mathf.FloorToInt(_acYr)) + " · বৃষ্টির pH <b>" + UseContent.B1(ph) + "</b>" + (ph < 5.5f ? " (<b>এসিড বৃষ্টি</b>)" : "") + " · হ্রদের pH <b>" + UseContent.B1(_acLph) + "</b>");
                UpdateBadge();
            }
        }



        /// <summary>
        /// Returns the first idle photon in the pool, or null when all are in use, in which case
        /// the spawn is skipped.
        /// </summary>
        Photon GrGet() { foreach (var p in _grPh) if (!p.on) return p; return null; }

        void GrSunPh()
        {
            var p = GrGet(); if (p == null) return;
            p.on = true; p.ir = false;
            p.p = GrSun + new Vector3(0.8f, Rnd(-0.6f, 0.6f), Rnd(-0.6f, 0.6f));
            // A sun photon aims at a random point on a 2.2 × 2.2 patch near x ≈ −0.96 and moves at
            // speed 4.5.
            var target = new Vector3(-0.96000004f, Rnd(-1.1f, 1.1f), Rnd(-1.1f, 1.1f));
            p.v = (target - p.p).normalized * 4.5f;
            p.t.localScale = Vector3.one * 0.42f;
            p.t.localPosition = p.p;
            p.t.gameObject.SetActive(true);
            TintColor(p.r, Fade(Hex("ffe066", 1f), glowStrength));
        }

        /// <summary>
        /// Re-emits heat from the direction of at. It starts on the radius-1.62 surface and heads
        /// outward with jitter at speed 2.6. crossed is reset so the atmosphere test runs again.
        /// </summary>
        void GrIrPh(Vector3 at)
        {
            var p = GrGet(); if (p == null) return;
            Vector3 n = at.normalized;
            p.on = true; p.ir = true; p.crossed = false;
            p.p = n * 1.62f;
            p.v = (n + RndV(-0.5f, 0.5f)).normalized * 2.6f;
            p.t.localScale = Vector3.one * 0.36f;
            p.t.localPosition = p.p;
            p.t.gameObject.SetActive(true);
            TintColor(p.r, Fade(Hex("ff6b6b", 1f), glowStrength));
        }

        void UpdateGreen(float dt)
        {
            if (!_grRoot) return;
            QTick(_grQ, dt);
            float t = _clock;
            _grEarth.Rotate(0f, -dt * 7f, 0f, Space.Self);

            // Share of outgoing heat turned back: 0.42 at 280 ppm plus 0.16 per doubling, clamped
            // to 0.15..0.85. So 560 gives 0.58, 1000 about 0.71, 200 about 0.34, and no gas gives
            // 0.
            _grTrap = _grNone ? 0f : Mathf.Clamp(0.42f + 0.16f * Mathf.Log(_grPpm / 280f, 2f), 0.15f, 0.85f);
            // The temperature moves toward GrTt by dt × 0.9 of the gap each frame, capped at the
            // full gap.
            _grTd += (GrTt() - _grTd) * Mathf.Min(1f, dt * 0.9f);

            // সূর্য থেকে দৃশ্যমান ফোটন
            if (dt > 0)
            {
                _grSpT += dt * 9f;
                // Nine sun photons are spawned per second. The while loop spawns more than one on
                // a long frame so the rate holds.
                while (_grSpT >= 1f) { _grSpT -= 1f; GrSunPh(); }
            }

            // বায়ুমণ্ডলের অণু
            int n = _grNone ? 0 : Mathf.RoundToInt(_grPpm / 38f);
            for (int i = 0; i < _grCo2.Count; i++)
            {
                var m = _grCo2[i];
                m.g.gameObject.SetActive(i < n);
                if (i < n)
                {
                    m.g.Rotate(0f, dt * 30f, 0f);
                    // A hit molecule's wiggle starts at 1 and decays at 2 per second, pulsing its
                    // scale by up to ±35%.
                    _grWig[i] = Mathf.Max(0f, _grWig[i] - dt * 2f);
                    float s = 0.2f * (1f + 0.35f * _grWig[i] * Mathf.Sin(t * 40f));
                    m.g.localScale = Vector3.one * s;
                }
            }

            // ফোটন গতি
            foreach (var p in _grPh)
            {
                if (!p.on) continue;
                p.p += p.v * dt;
                p.t.localPosition = p.p;
                float r = p.p.magnitude;
                // A visible photon is absorbed once it is inside radius 1.62 and more than 2 from
                // the sun. In 70% of cases it returns as heat from that point.
                if (!p.ir && r < 1.62f && Vector3.Distance(p.p, GrSun) > 2f)
                {
                    p.on = false; p.t.gameObject.SetActive(false);
                    if (Random.value < 0.7f) GrIrPh(p.p);
                }
                else if (p.ir)
                {
                    if (!p.crossed && r >= GrAR)
                    {
                        p.crossed = true;
                        // On the first outward crossing of the atmosphere radius, the photon is
                        // turned back inward with probability _grTrap. crossed is cleared so the
                        // photon is tested again on its next outward pass. The nearest visible
                        // molecule within 9 units is set wiggling.
                        if (Random.value < _grTrap)
                        {
                            Vector3 nn = p.p.normalized;
                            p.v = (-nn + RndV(-0.6f, 0.6f)).normalized * 2.2f;
                            p.crossed = false;
                            Burst(GrOff + p.p, Hex("ff922b", 1f), 5, 0.6f, 0.12f, 0.35f);
                            int best = -1; float bd = 9f;
                            for (int i = 0; i < n && i < _grCo2.Count; i++)
                            {
                                float d = Vector3.Distance(_grCo2[i].g.localPosition, p.p);
                                if (d < bd) { bd = d; best = i; }
                            }
                            if (best >= 0) _grWig[best] = 1f;
                        }
                    }
                    // Heat that gets back to the ground radius is absorbed and re-emitted right
                    // away. Heat beyond radius 9 has escaped and is retired.
                    if (r < GrER)
                    {
                        p.on = false; p.t.gameObject.SetActive(false);
                        GrIrPh(p.p);
                    }
                    else if (r > 9f)
                    {
                        p.on = false; p.t.gameObject.SetActive(false);
                    }
                }
            }

            // বায়ুমণ্ডলের রং
            float intensity = Mathf.Clamp01((_grPpm - 280f) / 700f) * (_grNone ? 0f : 1f);
            var ca = Color.Lerp(Hex("74c0fc", 1f), Hex("ff922b", 1f), intensity);
            ca.a = _grNone ? 0.04f : 0.08f + 0.14f * Mathf.Clamp01((_grPpm - 200f) / 800f);
            Tint(_grAtm, ca, Color.Lerp(Hex("1c7ed6", 1f), Hex("ff922b", 1f), intensity) * 0.25f);
            // Cap size is 0.30 at 14°C and changes by 0.07 per degree colder, clamped to
            // 0.04..1.35. So 17°C gives 0.09 and −18°C is clamped to 1.35.
            GrCaps(Mathf.Clamp(0.30f + 0.07f * (14f - _grTd), 0.04f, 1.35f));

            _grAcc += dt;
            if (_grAcc >= 0.2f)
            {
                _grAcc = 0f;
                // Ice reading relative to the 14°C size: that size gives 1 (100%) and 17°C gives
                // 0.3. It is clamped to 0..1.6, so the meter fills at 160%. The temperature meter
                // maps −20..25°C onto its bar.
                float rad = Mathf.Clamp((0.3f + 0.07f * (14f - _grTd)) / 0.3f, 0f, 1.6f);
                if (_grMeters.Count >= 3)
                {
                    SetMeter(_grMeters[0], (_grTd + 20f) / 45f, (_grTd < 0 ? "−" : "") + UseContent.B1(Mathf.Abs(_grTd)) + "°C");
                    SetMeter(_grMeters[1], _grTrap, BnPct(_grTrap));
                    SetMeter(_grMeters[2], rad / 1.6f, UseContent.Bn(Mathf.RoundToInt(rad * 100f)) + "%");
                }
                ShowTip("CO<sub>2</sub> <b>" + (_grNone ? "নেই" : UseContent.Bn(Mathf.RoundToInt(_grPpm)) + " ppm") + "</b> · গড় তাপমাত্রা <b>" + (_grTd < 0 ? "−" : "") + UseContent.B1(Mathf.Abs(_grTd)) + "°C</b> · ফেরত তাপের " + UseContent.Bn(Mathf.RoundToInt(_grTrap * 100)) + "% আটকে যাচ্ছে");
            }
        }

        /// <summary>
        /// Sends an option click to the current mode's quiz in modes 0 and 2, or records the
        /// reaction guess in mode 1.
        /// </summary>
        void AgPick(int k)
        {
            if (_agMode == 0) QPick(_acQ, k);
            else if (_agMode == 1) AcRxPickOpt(k);
            else QPick(_grQ, k);
        }
    }
}
