/*
 * Builds and runs the fuel-combustion part of the energy lab: a bench with three interchangeable
 * fuel holders, a flame, a hood and chimney, and a pool of smoke particles. The selected fuel, the
 * air level and the purity toggle feed FuF, which turns them into one completeness fraction and
 * six gas weights. UpdateFu reads those weights every frame to tint the flame, spawn and move
 * puffs, and every 0.2 s to refresh the emission meters, the tip line and the notebook table.
 * BuildFuStage and BuildFuInfo must run before ResetFu, because the reset relies on the holders,
 * the puff pool and the table's header row they create.
 */
namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    using System.Collections.Generic;
    using DG.Tweening;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using static TorsaTra._SSC.Chemistry.Ch8.EnergyUse.UseContent;

    public partial class EnergyUseLab
    {
        /// <summary>
        /// Returns the point at arc length s along the polyline and outputs its total length. The
        /// segment lengths are summed first, then s is wrapped into [0, total) so that negative or
        /// overlong distances loop. For points (0,0,0), (1,0,0), (1,2,0) the total is 3, and s = -1
        /// wraps to 2. The first segment uses up 1, and halfway along the second gives (1,1,0).
        /// </summary>
        private static Vector3 Along(IList<Vector3> pts, float s, out float total)
        {
            total = 0f;
            for (int i = 0; i < pts.Count - 1; i++) total += Vector3.Distance(pts[i], pts[i + 1]);
            // A single point or coincident points give zero length, so the first point is returned
            // instead of dividing by zero.
            if (total <= 0f) return pts[0];
            // A plain % keeps the sign of s, so total is added and the result taken mod total
            // again to make it non-negative.
            s = (s % total + total) % total;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                float seg = Vector3.Distance(pts[i], pts[i + 1]);
                if (s <= seg) return Vector3.Lerp(pts[i], pts[i + 1], s / seg);
                s -= seg;
            }
            // Reached only by floating-point leftovers past the last segment.
            return pts[pts.Count - 1];
        }

        // ============================================================
        // MODULE C · FUEL COMBUSTION
        // ------------------------------------------------------------
        // Pick a fuel and set the air supply. The chimney sensor shows the
        // gases by fuel composition and by complete or incomplete combustion.
        // ============================================================

        private void ClearFuRefs()
        {
            // Empties the module's renderer, particle, meter and row collections and drops its UI
            // references, so a rebuild starts from fresh lists.
            _fuCoal.Clear();
            _fuP.Clear();
            _fuEm.Clear();
            _fuHeat.Clear();
            _fuRows.Clear();
            _fuQ = null;
            _fuAsk = null;
            _fuPills = null;
            _fuLess = _fuMore = _fuPureBtn = null;
        }

        /// <summary>
        /// Derives the combustion state from the current fuel, the air level and the purity flag.
        /// The completeness cf rises linearly from 0 at air 25 to 1 at air 80, so air 52.5 gives
        /// 0.5. Six weights follow in a fixed index order that the meters, the spawn types and the
        /// log all share. Index 0 grows with cf. Index 1 comes from the fuel's H. Indices 2 and 3
        /// split the incomplete share (1 - cf) by the fuel's soot fraction. Indices 4 and 5 scale
        /// the fuel's S and N.
        /// </summary>
        private FuFrac FuF()
        {
            FuData f = FuFuels[_fuCur];
            float fc = Mathf.Clamp01((_fuAir - 25f) / 55f);
            // Purifying multiplies the S and N terms by 0.1 but leaves the 0.12·cf part of index 5
            // alone, so that weight never drops to zero under full combustion.
            float px = _fuPure ? 0.1f : 1f;
            return new FuFrac
            {
                cf = fc,
                g = new[]
                {
                    fc, f.H * 0.55f, (1f - fc) * (1f - f.soot), (1f - fc) * f.soot,
                    f.S * px * 0.7f, (f.N * px + 0.12f * fc) * 0.5f,
                },
            };
        }

        // ------------------------------------------------------------
        // STAGE
        // ------------------------------------------------------------

        private void BuildFuStage()
        {
            // The model hangs under _view at FuOff, and every part below is parented to it.
            _fuRoot = Node("Fuel Model", _view, false).transform;
            _fuRoot.localPosition = FuOff;
            Transform f = _fuRoot;
            Box(f, "Table", Lit("bench", Hex("2b2f36"), 0.35f, 0.1f, Color.black),
                new Vector3(0f, -0.1f, 0f), new Vector3(6f, 0.2f, 3f));

            Transform b = Node("Gas Burner", f, false).transform;
            Cyl(b, "Body", DarkSteel, new Vector3(0f, 0.4f, 0f), new Vector3(1f, 0.8f, 1f), Quaternion.identity);
            Ring(b, "Burner Ring", 0.38f, 0.06f, Hex("868e96")).transform.localPosition = new Vector3(0f, 0.82f, 0f);
            Rods(
                b, "Gas Pipe", Lit("gas_pipe", Hex("fab005"), 0.5f, 0.4f), 0.12f,
                new Vector3(0.5f, 0.3f, 0f), new Vector3(1.6f, 0.3f, 0f));
            // Holder slots 0–2 are matched against FuData.g in FuSetFuel, so only one holder shows
            // at a time.
            _fuHolders[0] = b;

            Transform l = Node("Lamp", f, false).transform;
            Solid(
                l, "Bowl", Persist($"mesh_lamp_bowl",
                    () => Lathe(
                        "LampBowl", new Vector2[]
                        {
                            new Vector2(0f, 0f), new Vector2(0.45f, 0.04f), new Vector2(0.62f, 0.3f),
                            new Vector2(0.6f, 0.62f), new Vector2(0.56f, 0.62f), new Vector2(0.58f, 0.3f),
                            new Vector2(0.43f, 0.08f), new Vector2(0f, 0.04f),
                        }, 64)),
                RealGlass, Vector3.zero, Vector3.one, Quaternion.identity, false);
            // The lamp's liquid is kept so FuSetFuel can tint it for fuels that define a liquid
            // colour.
            _fuLiquid = Cyl(l, "Fuel", RealWater, new Vector3(0f, 0.2f, 0f), new Vector3(1.05f, 0.3f, 1.05f), Quaternion.identity);
            Cyl(l, "Cap", Steel, new Vector3(0f, 0.66f, 0f), new Vector3(0.24f, 0.12f, 0.24f), Quaternion.identity);
            Cyl(l, "Wick", Lit("wick", Hex("f8f9fa"), 0.2f), new Vector3(0f, 0.8f, 0f), new Vector3(0.08f, 0.2f, 0.08f), Quaternion.identity);
            _fuHolders[1] = l;

            Transform c = Node("Coal Grate", f, false).transform;
            Box(c, "Grate", DarkSteel, new Vector3(0f, 0.1f, 0f), new Vector3(1.8f, 0.12f, 1.2f));
            // Eleven coal lumps get random position, scale and rotation, and are kept in _fuCoal
            // so UpdateFu can pulse their emission.
            for (int i = 0; i < 11; i++)
            {
                MeshRenderer cc = Ball(c, "Coal", 0.5f, () => Lit("coal", Hex("212529"), 0.15f, 0f, Hex("ff4400") * 0.5f), false);
                MeshFilter cf = cc.GetComponent<MeshFilter>();
                if (cf) cf.sharedMesh = AtomMesh;
                cc.transform.localPosition = new Vector3(Rnd(-0.7f, 0.7f), 0.3f + Rnd(0f, 0.15f), Rnd(-0.45f, 0.45f));
                cc.transform.localScale = new Vector3(Rnd(0.36f, 0.52f), Rnd(0.26f, 0.4f), Rnd(0.36f, 0.5f));
                cc.transform.localRotation = Quaternion.Euler(Rnd(0f, 180f), Rnd(0f, 180f), 0f);
                _fuCoal.Add(cc);
            }
            _fuHolders[2] = c;

            // The flame node holds an outer cone, an inner cone and a glow. FuSetFuel moves and
            // widens it per fuel, and UpdateFu scales and tints the parts.
            _fuFlame = Node("Flame", f, false).transform;
            Material add = Unlit("flame_add", Color.white, true, null, true);
            _fuOuter = Solid(_fuFlame, "Outer", ConeMesh, add, Vector3.zero, new Vector3(0.64f, 1.3f, 0.64f), Quaternion.identity, false);
            _fuInner = Solid(
                _fuFlame, "Inner", ConeMesh, Unlit("flame_core", Color.white, true, null, true), Vector3.zero,
                new Vector3(0.32f, 0.6f, 0.32f), Quaternion.identity, false);
            _fuFlameGlow = Glow(_fuFlame, Hex("ff922b"), 2.2f, "Flame Glow", false);
            _fuFlameGlow.localPosition = new Vector3(0f, 0.6f, 0f);

            // Exhaust hood and sensor column.
            Material dg = Glass("hood_glass", Hex("adb5bd", 0.3f));
            Solid(
                f, "Hood", Persist($"mesh_hood",
                    () => Lathe("Hood", new Vector2[]
                    {
                        new Vector2(1.5f, 0f), new Vector2(0.3f, 1.1f), new Vector2(0.27f, 1.1f), new Vector2(1.46f, 0f),
                    }, 64)),
                dg, new Vector3(0f, 2.8f, 0f), Vector3.one, Quaternion.identity, false);
            Solid(
                f, "Chimney", Persist($"mesh_chimney",
                    () => Lathe("Chimney", new Vector2[]
                    {
                        new Vector2(0.3f, 0f), new Vector2(0.3f, 1.4f), new Vector2(0.27f, 1.4f), new Vector2(0.27f, 0f),
                    }, 48)),
                dg, new Vector3(0f, 3.9f, 0f), Vector3.one, Quaternion.identity, false);
            Box(f, "Sensor", Lit("sensor", Hex("2f9e44"), 0.5f, 0.2f, Hex("2f9e44") * 0.6f), new Vector3(0.42f, 4.6f, 0f), new Vector3(0.3f, 0.2f, 0.2f));
            Tag3D(f, "ধোঁয়া মাপার সেন্সর", Hex("ced4da"), 3.4f, new Vector3(1.75f, 4.6f, 0f));

            Transform smoke = Node("Smoke", f, false).transform;
            Material pm = Unlit("puff", Color.white, false, null, true);
            // A fixed pool of 110 inactive puffs is created once and reused. When none is free,
            // FuSpawn skips the spawn rather than allocating.
            for (int i = 0; i < 110; i++)
            {
                MeshRenderer s = Ball(smoke, "Particle", 0.5f, () => pm, false);
                MeshFilter sf = s.GetComponent<MeshFilter>();
                if (sf) sf.sharedMesh = AtomMesh;
                s.gameObject.SetActive(false);
                _fuP.Add(new Puff { r = s });
            }
        }

        /// <summary>
        /// Restores the module's defaults: air 80, impure fuel, first fuel, no notebook rows, and
        /// all puffs hidden.
        /// </summary>
        private void ResetFu()
        {
            _fuAir = 80f;
            _fuPure = false;
            _fuRows.Clear();
            if (_fuTable)
            {
                // Deletes from the end down to index 1, keeping child 0, the header row that
                // BuildFuInfo adds first.
                for (int i = _fuTable.childCount - 1; i >= 1; i--) Zap(_fuTable.GetChild(i).gameObject);
            }
            foreach (Puff p in _fuP)
            {
                p.on = false;
                if (p.r) p.r.gameObject.SetActive(false);
            }
            SetExtents(3.6f, 3.3f);
            SetTitle("জ্বালানির দহন", Color.white);
            // Fuel is set before air so that the holders, flame and heat meters are correct before
            // the final FuUI refresh.
            FuSetFuel(0);
            FuSetAir(80f);
            QRestart(_fuQ);
            Note(_fuMsg, "জ্বালানি বেছে নিন আর বাতাস কমবেশি করুন। চিমনির সেন্সর ধোঁয়া মাপছে।");
            FuUI();
        }

        /// <summary>
        /// Switches the fuel. Resetting _fuTSel restarts the timer that quiz checks use to require
        /// a fuel to stay selected for a while.
        /// </summary>
        private void FuSetFuel(int i)
        {
            _fuCur = i;
            _fuTSel = 0f;
            FuData f = FuFuels[i];
            for (int k = 0; k < 3; k++) if (_fuHolders[k]) _fuHolders[k].gameObject.SetActive(k == f.g);
            if (_fuLiquid && f.lc != null) TintColor(_fuLiquid, Hex(f.lc, 0.6f));
            if (_fuFlame)
            {
                _fuFlame.localPosition = new Vector3(0f, f.y, 0f);
                // Only the "coal" key widens the flame 2.2 times on X and Z to cover the grate.
                _fuFlame.localScale = new Vector3(f.k == "coal" ? 2.2f : 1f, 1f, f.k == "coal" ? 2.2f : 1f);
            }
            MarkChoice(_fuPills, i);
            for (int k = 0; k < _fuHeat.Count; k++)
            {
                // Each heat meter is scaled against 60 kJ/g, so hg 47 fills about 0.78. The
                // selected fuel's bar gets a different fill colour from the rest.
                SetMeter(_fuHeat[k], FuFuels[k].hg / 60f, Bn(Mathf.RoundToInt(FuFuels[k].hg)));
                if (_fuHeat[k].fillImg) _fuHeat[k].fillImg.color = k == i ? Hex("ff922b") : Hex("868e96");
            }
            FuUI();
        }

        /// <summary>
        /// Clamps the air level to 0–100. The slider is set without notifying it, because its
        /// callback is this same method.
        /// </summary>
        private void FuSetAir(float v)
        {
            _fuAir = Mathf.Clamp(v, 0f, 100f);
            if (_fuAirSlider) _fuAirSlider.SetValueWithoutNotify(_fuAir);
            SetText(_fuAirText, FuAirWord());
            FuUI();
        }

        private string FuAirWord()
        {
            // The thresholds 35 and 70 split the word into three bands. Air 35 already counts as
            // the middle band. These words also form part of the notebook row key.
            return _fuAir < 35f ? "কম" : _fuAir < 70f ? "মাঝারি" : "যথেষ্ট";
        }

        private void FuTogglePure()
        {
            _fuPure = !_fuPure;
            FuUI();
        }

        /// <summary>
        /// Refreshes the purity pill, greys out the less/more buttons at the 0 and 100 limits,
        /// re-shows the action buttons, advances the quiz guide and updates the badge.
        /// </summary>
        private void FuUI()
        {
            SetPillText(_fuPureBtn, _fuPure ? "বিশুদ্ধ জ্বালানি: চালু" : "জ্বালানি বিশুদ্ধ করুন");
            SetPillOn(_fuPureBtn, _fuPure);
            ButtonState(_fuLess, false, _fuAir <= 0f);
            ButtonState(_fuMore, false, _fuAir >= 100f);
            SetPillOn(_fuPureBtn, _fuPure);
            ShowActions(_fuLess, _fuMore, _fuPureBtn);
            QGuide(_fuQ);
            UpdateBadge();
        }

        private string FuBadge()
        {
            return FuFuels[_fuCur].sn + " · বাতাস " + FuAirWord() + (_fuPure ? " · বিশুদ্ধ" : "");
        }

        // ------------------------------------------------------------
        // PARTICLES AND LOG
        // ------------------------------------------------------------

        private void FuSpawn(int type)
        {
            // Takes the first inactive puff. If all 110 are in use, or its renderer is gone,
            // nothing spawns.
            Puff p = null;
            foreach (Puff x in _fuP) if (!x.on) { p = x; break; }
            if (p == null || !p.r) return;
            FuData f = FuFuels[_fuCur];
            FuFrac q = FuF();
            p.on = true;
            // The type is a gas index from FuF. Type 1 is drawn at half alpha, the others at 0.9.
            // Type 3 puffs are smallest, type 1 medium, and the rest 0.18.
            p.c = Hex(FuGasCol[type], type == 1 ? 0.5f : 0.9f);
            p.size = type == 3 ? 0.14f : type == 1 ? 0.16f : 0.18f;
            // Coal spreads puffs across the grate width (±0.7), while narrow flames keep them
            // within ±0.12.
            float sp = f.k == "coal" ? 0.7f : 0.12f;
            // Puffs start higher when combustion is poorer: cf 0 adds 0.6 above f.y + 1.1, and cf
            // 1 adds nothing.
            p.r.transform.localPosition = new Vector3(Rnd(-sp, sp), f.y + 1.1f + (1f - q.cf) * 0.6f, Rnd(-sp * 0.6f, sp * 0.6f));
            p.r.transform.localScale = Vector3.one * p.size;
            p.v = new Vector3(Rnd(-0.25f, 0.25f), Rnd(1f, 1.4f), Rnd(-0.2f, 0.2f));
            p.r.gameObject.SetActive(true);
            TintColor(p.r, p.c);
        }

        /// <summary>
        /// Writes or updates the notebook row for the current fuel, air band and purity. Each
        /// combination gets one row, and repeating a combination overwrites its cells.
        /// </summary>
        private void FuLog()
        {
            FuFrac q = FuF();
            FuData f = FuFuels[_fuCur];
            string key = f.k + "|" + FuAirWord() + "|" + (_fuPure ? 1 : 0);
            List<string> bad = new List<string>();
            // Only gas indices 2–5 count as harmful, and they are listed once their weight passes
            // 0.12.
            for (int i = 2; i < 6; i++) if (q.g[i] > 0.12f) bad.Add(FuGasName[i].Replace(" (বিষাক্ত)", ""));
            string[] cells = new[]
            {
                f.sn + (_fuPure ? " (বিশুদ্ধ)" : ""), FuAirWord(),
                q.cf > 0.6f && f.k != "coal" ? "নীল" : "হলুদ/কমলা",
                bad.Count > 0 ? string.Join(", ", bad) : "<color=#5FD394>প্রায় নেই</color>",
            };
            if (!_fuRows.TryGetValue(key, out List<TextMeshProUGUI> r))
            {
                // Without a table, nothing is cached, so the row is created later once a table
                // exists.
                if (!_fuTable) return;
                GridRow(_fuTable, cells, false, out r);
                _fuRows[key] = r;
            }
            for (int i = 0; i < r.Count && i < cells.Length; i++) SetText(r[i], cells[i]);
        }

        // ------------------------------------------------------------
        // RENDER
        // ------------------------------------------------------------

        private void UpdateFu(float dt)
        {
            if (!_fuRoot) return;
            QTick(_fuQ, dt);
            _fuTSel += dt;
            float t = _clock;
            FuFrac q = FuF();
            FuData f = FuFuels[_fuCur];
            Color col = f.k == "coal"
                ? Color.Lerp(Hex("ff922b"), Hex("ffd43b"), q.cf * 0.5f)
                : Color.Lerp(Hex("ffd43b"), Hex("4dabf7"), q.cf);
            // Flame height grows as combustion worsens: cf 0 gives a height factor of 1.7, cf 1
            // gives 1.0, each with a ±0.08 flicker.
            float li = 1f + (1f - q.cf) * 0.7f + 0.08f * Mathf.Sin(t * 17f);
            _fuOuter.transform.localScale = new Vector3(0.64f * (1f + 0.05f * Mathf.Sin(t * 13f)), 1.3f * li, 0.64f);
            TintColor(_fuOuter, Fade(col, (f.k == "coal" ? 0.45f : 0.4f + 0.25f * (1f - q.cf)) * glowStrength));
            // The coal fire has no inner cone. The coal lumps glow brighter with higher cf
            // instead.
            _fuInner.gameObject.SetActive(f.k != "coal");
            TintColor(_fuInner, Fade(q.cf > 0.5f ? Hex("4dabf7") : Hex("ffd43b"), 0.5f));
            TintColor(_fuFlameGlow.GetComponent<MeshRenderer>(), Fade(col, (0.45f + 0.3f * q.cf) * glowStrength));
            if (f.k == "coal")
                for (int i = 0; i < _fuCoal.Count; i++)
                    Tint(_fuCoal[i], Hex("212529"), Hex("ff4400") * (0.35f + 0.5f * q.cf + 0.15f * Mathf.Sin(t * 3f + i)));

            if (dt > 0f)
            {
                float tot = 0f;
                foreach (float g in q.g) tot += g;
                // Emits 26 puffs per second. The fractional remainder carries over in _fuSpc, so a
                // 0.05 s frame adds 1.3 and spawns one puff, leaving 0.3.
                _fuSpc += dt * 26f;
                while (_fuSpc >= 1f)
                {
                    _fuSpc--;
                    // Roulette pick weighted by the gas weights. With weights [1, 0.5, 0, 0, 0.2,
                    // 0.3] the total is 2. A roll of 1.3 drops to 0.3 after index 0 and to -0.2
                    // after index 1, so a type-1 puff spawns.
                    float roll = Random.value * tot;
                    for (int i = 0; i < 6; i++)
                    {
                        roll -= q.g[i];
                        if (roll <= 0f) { FuSpawn(i); break; }
                    }
                }
                foreach (Puff p in _fuP)
                {
                    if (!p.on || !p.r) continue;
                    Vector3 lp = p.r.transform.localPosition;
                    // Above y 2.8 each velocity's sideways part eases, at rate 3 per second,
                    // toward -3 times the offset from the axis, which draws the puffs into the
                    // column.
                    if (lp.y > 2.8f)
                    {
                        p.v.x += (-lp.x * 3f - p.v.x) * dt * 3f;
                        p.v.z += (-lp.z * 3f - p.v.z) * dt * 3f;
                    }
                    lp += p.v * dt;
                    p.r.transform.localPosition = lp;
                    // Puffs above y 5.4 are hidden and returned to the pool.
                    if (lp.y > 5.4f) { p.on = false; p.r.gameObject.SetActive(false); }
                }
            }

            _fuAcc += dt;
            // Everything below runs at most every 0.2 s, because _fuAcc accumulates before this
            // check.
            if (_fuAcc < 0.2f) return;
            _fuAcc = 0f;
            for (int i = 0; i < _fuEm.Count; i++)
                SetMeter(_fuEm[i], q.g[i] / 1.3f, q.g[i] > 0.12f ? i >= 2 ? "বেশি!" : "আছে" : "–");
            ShowTip(
                "<b>" + (q.cf > 0.55f ? f.f : f.fi) + "</b> · " + (q.cf > 0.55f ? "পূর্ণ দহন" : "<b>অপূর্ণ দহন</b>")
                + " · তাপ পাচ্ছেন " + Bn(Mathf.RoundToInt((0.7f + 0.3f * q.cf) * 100f)) + "%"
                + (f.ren ? " · নবায়নযোগ্য" : ""));
            // Any change to fuel, exact air value or purity restarts the log timer. The table
            // therefore records a setting only after it has stayed unchanged for about a second.
            string key = f.k + _fuAir + _fuPure;
            if (key != _fuLastKey)
            {
                _fuLastKey = key;
                _fuLogT = 0f;
            }
            _fuLogT += 0.2f;
            // The window (1, 1.25) is narrower than the 0.2 step, so FuLog runs on a single tick
            // per stable setting.
            if (_fuLogT > 1f && _fuLogT < 1.25f) FuLog();
        }

        /// <summary>
        /// Builds the fuel picker, the air slider, the question card, the note card and three
        /// action buttons. It then wires a four-question flow whose chk lambdas read the live
        /// state: air below 30, fuel key and purity, and how long the fuel has been selected.
        /// </summary>
        private void BuildFuControls(Transform content)
        {
            RectTransform col = VBox(content, 10f, "Fuel Panel");
            string[] names = new string[FuFuels.Length];
            for (int i = 0; i < names.Length; i++) names[i] = FuFuels[i].n;
            _fuPills = Choices(col, "জ্বালানি বাছুন", names, 17f, FuSetFuel, out _);
            RectTransform b = VBox(col, 6f, "Air Input");
            _fuAirText = SliderRow(b, "বাতাস (O<sub>2</sub>)", out _fuAirSlider, 0f, 100f, Hex("74c0fc"), FuSetAir);
            _fuAsk = MakeAsk(col, "Ask Card", 4, k => QPick(_fuQ, k));
            NoteCard(col, out _fuMsg);
            Pause(col);
            // The buttons step air by 20 and go through FuSetAir, which clamps to 0–100.
            _fuLess = ActionButton("বাতাস কমান", () => FuSetAir(_fuAir - 20f));
            _fuMore = ActionButton("বাতাস বাড়ান", () => FuSetAir(_fuAir + 20f));
            _fuPureBtn = ActionButton("জ্বালানি বিশুদ্ধ করুন", FuTogglePure);
            _fuQ = NewFlow(_fuAsk, _fuMsg,
                "সব অনুমান যাচাই শেষ! বিভিন্ন জ্বালানি আর বাতাস মিলিয়ে ডানের খাতা ভরুন।", FuUI,
                new Qs
                {
                    q = "চুলায় বাতাস (অক্সিজেন) কমিয়ে দিলে শিখা আর ধোঁয়ার কী হবে?",
                    o = new[] { "শিখা হলুদ হবে, বিষাক্ত CO বেরোবে", "কোনো পরিবর্তন হবে না", "শিখা আরও নীল আর গরম হবে" },
                    c = 0,
                    how = "\"বাতাস কমান\" চেপে বাতাস একদম কমিয়ে দিন।",
                    chk = () => _fuAir < 30f,
                    dock = () => new[] { _fuLess },
                    ex = "বাতাস কম হলে কার্বন পুরো পুড়ে CO<sub>2</sub> হতে পারে না, তৈরি হয় <b>কার্বন মনোক্সাইড (CO)</b> আর কালি। শিখা হলুদ, তাপও কম। CO রক্তের হিমোগ্লোবিনের সাথে অক্সিজেনের চেয়ে ২০০ গুণের বেশি শক্তভাবে জুড়ে যায়, ফলে শরীরে অক্সিজেন পৌঁছায় না। তাই বন্ধ ঘরে চুলা বা কয়লার আগুন জ্বালিয়ে রাখা বিপজ্জনক। বাতাস আবার বাড়ান।",
                },
                new Qs
                {
                    q = "অবিশুদ্ধ কয়লা পোড়ালে CO<sub>2</sub> আর পানির বাষ্প ছাড়া আর কোন গ্যাস বেরোবে?",
                    o = new[] { "শুধু SO<sub>2</sub>", "শুধু NO<sub>2</sub>", "SO<sub>2</sub> আর NO<sub>2</sub> দুটোই", "O<sub>2</sub> আর H<sub>2</sub>" },
                    c = 2,
                    how = "বাতাস যথেষ্ট রেখে \"কয়লা\" বেছে ডানের ধোঁয়ার বার দেখুন।",
                    chk = () => FuFuels[_fuCur].k == "coal" && !_fuPure && _fuTSel > 2f,
                    dock = () => _fuPure ? new[] { _fuPureBtn } : null,
                    panel = () => new[] { ChoiceAt(_fuPills, 2) },
                    ex = "কয়লায় সালফার আর নাইট্রোজেন মিশে থাকে। পুড়লে সালফার থেকে <b>SO<sub>2</sub></b>, নাইট্রোজেন থেকে <b>NO<sub>2</sub></b>। এরাই পরে বৃষ্টির পানিতে মিশে এসিড বৃষ্টি তৈরি করে (\"এসিড বৃষ্টি ও গ্রিনহাউস\" অংশ)।",
                },
                new Qs
                {
                    q = "\"জ্বালানি বিশুদ্ধ করুন\" চাপলে কোন গ্যাসটা একটুও কমবে না?",
                    o = new[] { "CO<sub>2</sub>", "SO<sub>2</sub>", "NO<sub>2</sub>" },
                    c = 0,
                    how = "কয়লা চালু রেখে \"জ্বালানি বিশুদ্ধ করুন\" চাপুন।",
                    chk = () => _fuPure && FuFuels[_fuCur].k == "coal",
                    dock = () => new[] { _fuPureBtn },
                    ex = "CO<sub>2</sub> কমে না, কারণ কার্বনই তো জ্বালানি; কার্বন পুড়লেই CO<sub>2</sub> হবে। বিশুদ্ধ করলে সালফার আর নাইট্রোজেনের যৌগ সরে যায়, তাই SO<sub>2</sub> আর NO<sub>2</sub> অনেক কমে, এসিড বৃষ্টিও কমে। CO<sub>2</sub> কমানোর একমাত্র উপায় জীবাশ্ম জ্বালানি কম পোড়ানো।",
                },
                new Qs
                {
                    q = "১ গ্রাম ইথানল আর ১ গ্রাম পেট্রোল পোড়ালে কোনটা বেশি তাপ দেবে?",
                    o = new[] { "পেট্রোল", "ইথানল", "সমান" },
                    c = 0,
                    how = "\"ইথানল\" বেছে ডানের \"১ গ্রাম জ্বালানি পোড়ালে কত তাপ\" বারগুলো মেলান।",
                    chk = () => FuFuels[_fuCur].k == "eth" && _fuTSel > 1.5f,
                    panel = () => new[] { ChoiceAt(_fuPills, 3) },
                    ex = "পেট্রোল প্রায় ৪৭ kJ/g, ইথানল প্রায় ৩০ kJ/g। ইথানলের অণুতে আগে থেকেই একটি O পরমাণু আছে, মানে এটি আংশিক \"পোড়া\"। তবু ইথানলের সুবিধা: আখ বা ভুট্টা থেকে বানানো যায়, গাছ বড় হওয়ার সময় CO<sub>2</sub> শুষে নেয়, তাই এটি <b>নবায়নযোগ্য</b>, আর এতে সালফার নেই।",
                });
            _ctrlRoots[2] = col.gameObject;
        }

        /// <summary>
        /// Builds the info pane: six emission meters in gas-index order, one heat meter per fuel in
        /// FuFuels order, and the notebook table. FuSetFuel and UpdateFu address these by index, so
        /// their order must match.
        /// </summary>
        private void BuildFuInfo(Transform content)
        {
            RectTransform panel = VBox(content, 12f, "Fuel Info");
            InfoHeader(
                panel, "৮.২.৩ · ৮.২.৪ · ৮.২.৬ · জ্বালানি", PartTags[2],
                "কোন জ্বালানি, কতটা বাতাস, কী ধোঁয়া");
            RectTransform i0 = InfoBlock(panel, "Intro");
            InfoText(
                i0,
                "<b>জীবাশ্ম জ্বালানি</b> (কয়লা, পেট্রোলিয়াম, প্রাকৃতিক গ্যাস) পোড়ালে তাপ পাই, সাথে CO<sub>2</sub> বেরোয়। <b>বাতাস কম</b> হলে বিষাক্ত <b>CO</b> তৈরি হয়। প্রাকৃতিক জ্বালানিতে নাইট্রোজেন, সালফার, ফসফরাস মিশে থাকে, <b>বিশুদ্ধ না করলে</b> তাদের অক্সাইডও বাতাসে যায়।",
                18f, CInk, "Body");
            RectTransform em = Block(panel, "Emission", "ধোঁয়ায় কী আছে (চিমনির ওপরে মাপা)");
            _fuEm.Clear();
            for (int i = 0; i < 6; i++)
                _fuEm.Add(MakeMeter(em, FuGasName[i], i == 3 ? Hex("5c636a") : Hex(FuGasCol[i])));
            InfoText(em, "উচ্চ তাপে বাতাসের নাইট্রোজেন থেকেও কিছু NO<sub>2</sub> তৈরি হয়।", 15f, CMuted, "Note");
            RectTransform hb = Block(panel, "Heat", "১ গ্রাম জ্বালানি পোড়ালে কত তাপ (kJ/g)");
            _fuHeat.Clear();
            foreach (FuData f in FuFuels) _fuHeat.Add(MakeMeter(hb, f.sn, Hex("868e96")));
            InfoText(hb, "পূর্ণ দহনে আনুমানিক মান। কয়লার মান ধরন অনুযায়ী বদলায়।", 15f, CMuted, "Note");
            RectTransform ft = Block(panel, "Notebook", "আপনার খাতা: কোন জ্বালানি কেমন");
            _fuTable = VBox(ft, 4f, "Table");
            // The header row becomes child 0 of the table, which ResetFu relies on to keep it.
            GridRow(_fuTable, new[] { "জ্বালানি", "বাতাস", "শিখা", "ক্ষতিকর ধোঁয়া" }, true, out _);
            _panes[2] = panel.gameObject;
        }

        /// <summary>
        /// Closes the guide card, sets the closed and mute flags, and calls PointAll with nulls.
        /// </summary>
        private void CloseGuide()
        {
            _gClosed = true;
            if (_gCard) _gCard.SetActive(false);
            _gMute = true;
            PointAll(null, null);
        }
    }
}
