/*
 * Builds and runs the two scenes of an energy-use lab, a heat engine and a photosynthesis model,
 * switching between them by `_epMode`. `BuildPhoto` creates the plant, sun and hidden pools of
 * flying items. `ResetEp` clears all state and returns to the engine through `SetEpMode`.
 * `SetEpMode` shows one scene and its panels and reapplies the stored slider values. Each frame
 * `UpdateEp` runs `UpdateEngine` or `UpdatePhoto`. In the plant, `PhLaunch` releases photons, CO2
 * and water at rates set by the sliders; when they arrive they add to waiting counts, and
 * `PhReact` turns those counts into O2 and, every sixth reaction, a glucose that flies into the
 * fruit store.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch8.EnergyUse;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab : MonoBehaviour
    {
        void BuildPhoto()
        {
            // Every part built below is parented to this root, so `SetEpMode` can show or hide the
            // whole plant with one call.
            _phRoot = Node("Photosynthesis Model", _view).transform;
            _phRoot.localPosition = PhOff;
            Transform R = _phRoot;
            Box(R, "Soil", Glass("soil", Hex("6b4423", 0.6f), 0.1f), new Vector3(0f, -2.25f, 0f), new Vector3(7f, 1.3f, 3f));
            Box(R, "Grass", Lit("grass", Hex("2b8a3e"), 0.15f), new Vector3(0f, -1.57f, 0f), new Vector3(7f, 0.06f, 3f));
            Material stem = Lit("stem", Hex("37b24d"), 0.4f, 0f, Hex("0b3d17") * 0.4f);
            Cyl(R, "Stem", stem, new Vector3(0, 0.05f, 0), new Vector3(0.22f, 3.3f, 0.22f), Quaternion.identity);
            // Four leaves at rising heights; the signs in `d` flip each leaf's roll of 62 degrees
            // to the other side, and the yaw (i - 1.5) * 18 spreads them at -27, -9, 9 and 27
            // degrees.
            float[] y = { 0.1f, 0.75f, 1.25f, 1.65f };
            float[] d = { 1, -1, 1, -1 };
            for (int i = 0; i < 4; i++)
            {
                var lf = Solid(R, "Leaf", LeafM, TwoSided("leaf", Hex("40c057"), 0.45f, Hex("1b5e20") * 0.35f), new Vector3(0f, y[i], 0f), Vector3.one,
                    Quaternion.Euler(0f, (i - 1.5f) * 18f, -d[i] * 62f));
                // Each leaf goes into two lists: `_phLeaves` supplies transforms for `PhLeafPt`
                // targets, and `_phLeafR` supplies the objects `UpdatePhoto` tints.
                _phLeaves.Add(lf.transform);
                _phLeafR.Add(lf);
            }

            for (int i = 0; i < 6; i++)
            {
                // Six root tips sit 60 degrees apart on an ellipse, 0.8 wide in x and 0.5 in z,
                // with depths between -2.7 and -2.9. Each tip is kept in `_phRoots` so water
                // molecules can start there, and a rod joins it to the stem base at y -1.55.
                float a = i / 6f * Mathf.PI * 2f;
                var dst = new Vector3(Mathf.Cos(a) * 0.8f, -2.7f - Rnd(0f, 0.2f), Mathf.Sin(a) * 0.5f);
                _phRoots.Add(dst);
                Rods(R, "Root", Lit("root", Hex("e9d8a6"), 0.2f), 0.06f, new Vector3(0f, -1.55f, 0f), dst);
            }

            _phFruit = Ball(R, "Fruit", 0.5f, () => Lit("fruit", Hex("ffa94d"), 0.35f), false).transform;
            _phFruit.localPosition = new Vector3(-0.38f, -0.5f, 0f);
            _phFruitLabel = Tag3D(R, "শর্করা জমা", Hex("ffc078"), 3.4f, new Vector3(-1.3f, -0.5f, 0f)).transform;
            // The sun, its glow and every photon launch all use `PhSunPos`, so moving that
            // constant moves the light source and the photon paths together.
            _phSun = Ball(R, "Sun", 0.65f, () => Lit("sun", Hex("ffe066"), 0.9f), false);
            _phSun.transform.localPosition = PhSunPos;
            _phSunGlow = Glow(R, Hex("ffd43b"), 5f, "Sun Glow");
            _phSunGlow.localPosition = PhSunPos;

            Tag3D(R, "মূল দিয়ে পানি", Hex("74c0fc"), 3.6f, new Vector3(1.9f, -2.3f, 1.6f));
            Tag3D(R, "বাতাস থেকে CO<sub>2</sub>", Hex("ced4da"), 3.6f, new Vector3(3.3f, 2.7f, 0));
            Tag3D(R, "সূর্যের আলো", Hex("ffe066"), 3.6f, new Vector3(-3.2f, 2.5f, 0));
            // Twenty-four photons start hidden. `PhGet` hands out the first idle one, so no more
            // than 24 can be in flight and any extra launches are dropped.
            for (int i = 0; i < 24; i++)
            {
                var o = Glow(R, Hex("ffe066"), 0.45f, "Photon");
                o.gameObject.SetActive(false);
                _phP.Add(new PhFly { t = o });
            }

            PoolN(_phC, "CO2", 12, 0.32f);
            PoolN(_phW, "H2O", 14, 0.3f);
            PoolN(_phO, "O2", 12, 0.32f);
            // Four glucose models, each a ring of six atoms 60 degrees apart at radius 0.2, with
            // the first atom in its own colour. Only four can fly at once; `PhReact` still counts
            // a glucose when none is free.
            for (int i = 0; i < 4; i++)
            {
                Transform g = Node("Glucose", R).transform;
                for (int k = 0; k < 6; k++)
                {
                    float a = k / 6f * Mathf.PI * 2f;
                    Glowing(g, "Ring Atom", 0.09f, k == 0 ? Hex("ff4d6d") : Hex("5c636a"), 0.3f).transform.localPosition =
                        new Vector3(Mathf.Cos(a) * 0.2f, Mathf.Sin(a) * 0.2f, 0);
                }

                Ring(g, "Glucose Ring", 0.2f, 0.025f, Hex("ffd43b")).transform.localRotation = Quaternion.Euler(90, 0, 0);
                g.gameObject.SetActive(false);
                _phG.Add(new PhFly { t = g });
            }
        }

        /// <summary>
        /// Returns both scenes to their start values: engine stopped, light 70, CO2 60, water on,
        /// every counter zero. Every pooled item is switched off so `PhGet` treats it as free, and
        /// the method ends in engine mode.
        /// </summary>
        void ResetEp()
        {
            ClearPuffs();
            _enFi = 0;
            _enTh = 0f;
            _enOm = 0f;
            _enStrokes = 0;
            _enSank = false;
            _phLight = 70f;
            _phCo2 = 60f;
            _phWater = true;
            _phAte = false;
            _phStore = _phO2 = _phUsed = _phG0 = _phNW = _phNC = _phNP = 0;
            _phStoreF = 0f;
            List<PhFly>[] all = { _phP, _phC, _phW, _phO, _phG };
            for (int c = 0; c < all.Length; c++)
                foreach (var o in all[c])
                {
                    o.on = false;
                    if (o.t)
                        o.t.gameObject.SetActive(false);
                }

            // Every table pick is set to -1 before `PhTblUI` redraws the table.
            for (int k = 0; k < _phTblPick.Length; k++)
                _phTblPick[k] = -1;
            if (_phTblNote)
                SetText(_phTblNote, "");
            PhTblUI();
            QRestart(_enQ);
            QRestart(_phQ);
            SetEpMode(0);
        }

        /// <summary>
        /// Mode 0 shows the engine scene and panels, and mode 1 shows the plant. Any other value
        /// hides both roots and both panel sets. Each object is null-checked, so unassigned
        /// references are skipped.
        /// </summary>
        void SetEpMode(int m)
        {
            _epMode = m;
            MarkModes(_epModes, m);
            if (_enRoot)
                _enRoot.gameObject.SetActive(m == 0);
            if (_phRoot)
                _phRoot.gameObject.SetActive(m == 1);
            var engBoxes = new[] { _enFuelBox, _enThBox, _enInfo };
            for (int k = 0; k < engBoxes.Length; k++)
                if (engBoxes[k])
                    engBoxes[k].gameObject.SetActive(m == 0);
            var phBoxesList = new[] { _phInBox, _phInfo };
            for (int k = 0; k < phBoxesList.Length; k++)
                if (phBoxesList[k])
                    phBoxesList[k].gameObject.SetActive(m == 1);
            if (_epAsk != null)
                _epAsk.card.gameObject.SetActive(true);
            HideResult();
            ResultTo3D("", 0);
            ClearPuffs();
            if (m == 0)
            {
                SetExtents(4.6f, 3.5f);
                // The stored fuel, throttle and breakdown values are reapplied so sliders, texts
                // and meters match the state kept while the other mode was showing.
                EnSetFuel(_enFi);
                EnSetTh(_enTh);
                EnSank();
                SetTitle("তাপ ইঞ্জিন", Color.white);
                QShow(_enQ);
                Note(_epMsg, "নিচের \"জ্বালানি বাড়ান\" বোতাম চেপে ইঞ্জিন চালু করুন।");
            }
            else
            {
                SetExtents(4.9f, 3.4f);
                // `PhSetLight` also calls `EpUI`; `PhSetCo2` does not, so the light value alone
                // keeps the buttons and badge current.
                PhSetLight(_phLight);
                PhSetCo2(_phCo2);
                SetTitle("সালোকসংশ্লেষণ", Color.white);
                QShow(_phQ);
                Note(_epMsg, "হলুদ আলো, ধূসর-লাল CO<sub>2</sub> আর নীল-সাদা পানির অণু পাতায় যাচ্ছে। বের হচ্ছে লাল O<sub>2</sub>, আর সোনালি গ্লুকোজ ফলে জমছে।");
            }

            EpUI();
        }

        QFlow EpFlow => _epMode == 0 ? _enQ : _phQ;

        /// <summary>
        /// `i` indexes `EnFuels` without a bounds check, so callers must pass a valid fuel index.
        /// </summary>
        void EnSetFuel(int i)
        {
            _enFi = i;
            MarkChoice(_enFuelPills, i);
            SetText(_enEq, EnFuels[i].f);
            SetText(_enEqNote, EnFuels[i].x);
        }

        /// <summary>
        /// Clamped to 0–100. `SetValueWithoutNotify` moves the slider without firing its change
        /// event, so the slider callback does not run this setter again.
        /// </summary>
        void EnSetTh(float v)
        {
            _enTh = Mathf.Clamp(v, 0f, 100f);
            if (_enThSlider)
                _enThSlider.SetValueWithoutNotify(_enTh);
            SetText(_enThText, UseContent.Bn(Mathf.RoundToInt(_enTh)) + "%");
            EpUI();
        }

        /// <summary>
        /// Until `_enSank` is true, every meter shows zero and a question mark. After that, each
        /// meter shows its `EnSankVal` entry as a fraction and a percent. `ResetEp` sets the flag
        /// back to false.
        /// </summary>
        void EnSank()
        {
            for (int i = 0; i < _enSankM.Count; i++)
                SetMeter(_enSankM[i], _enSank ? EnSankVal[i] / 100f : 0f, _enSank ? UseContent.Bn(EnSankVal[i]) + "%" : "?");
            SetText(_enSankNote, _enSank ? "সাধারণ পেট্রোল ইঞ্জিনের আনুমানিক হিসাব।" : "বাঁয়ের প্রশ্নে অনুমান করে ইঞ্জিন চালান, তারপর ভাগগুলো দেখা যাবে।");
        }

        void PhSetLight(float v)
        {
            _phLight = Mathf.Clamp(v, 0f, 100f);
            if (_phLSlider)
                _phLSlider.SetValueWithoutNotify(_phLight);
            SetText(_phLText, UseContent.Bn(Mathf.RoundToInt(_phLight)) + "%");
            EpUI();
        }

        void PhSetCo2(float v)
        {
            _phCo2 = Mathf.Clamp(v, 0f, 100f);
            if (_phCSlider)
                _phCSlider.SetValueWithoutNotify(_phCo2);
            SetText(_phCText, UseContent.Bn(Mathf.RoundToInt(_phCo2)) + "%");
        }

        /// <summary>
        /// Eating needs at least one stored glucose. `_phEatT` starts a one-second timer that
        /// `UpdatePhoto` counts down, shrinking the fruit and then emptying `_phStore`.
        /// </summary>
        void PhEat()
        {
            if (_phStore < 1)
            {
                Note(_epMsg, "ফলে এখনো শর্করা জমেনি। আলো আর CO<sub>2</sub> দিয়ে আগে গ্লুকোজ বানান।", 2);
                return;
            }

            _phAte = true;
            _phEatT = 1f;
            Burst(PhOff + _phFruit.localPosition, Hex("ffd43b"), 30, 2.2f, 0.2f, 0.9f);
            Note(_epMsg, "প্রাণী শর্করা খেলে কোষে <b>শ্বসন</b> হয়, সালোকসংশ্লেষণের প্রায় উল্টো: C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> + 6O<sub>2</sub> → 6CO<sub>2</sub> + 6H<sub>2</sub>O + শক্তি। জমে থাকা রাসায়নিক শক্তি দিয়ে আমরা নড়াচড়া করি, শরীর গরম রাখি।", 1);
        }

        /// <summary>
        /// For the engine, each throttle button gets a flag for whether the throttle sits at 0 or
        /// at 100. For the plant, the light and water button labels follow the current state.
        /// </summary>
        void EpUI()
        {
            if (_epMode == 0)
            {
                ShowActions(_enDown, _enUp);
                ButtonState(_enDown, false, _enTh <= 0f);
                ButtonState(_enUp, false, _enTh >= 100f);
            }
            else
            {
                SetPillText(_phLightBtn, _phLight > 0 ? "আলো বন্ধ করুন" : "আলো চালু করুন");
                SetPillText(_phWaterBtn, _phWater ? "পানি দেওয়া: চালু" : "পানি দেওয়া: বন্ধ");
                SetPillOn(_phWaterBtn, _phWater);
                ShowActions(_phLightBtn, _phWaterBtn, _phEatBtn);
            }

            QGuide(EpFlow);
            UpdateBadge();
        }

        string EpBadge()
        {
            return _epMode == 0
                ? "তাপ ইঞ্জিন · জ্বালানি " + UseContent.Bn(Mathf.RoundToInt(_enTh)) + "%"
                : "সালোকসংশ্লেষণ · আলো " + UseContent.Bn(Mathf.RoundToInt(_phLight)) + "%";
        }

        void UpdateEp(float dt)
        {
            if (_epMode == 0)
                UpdateEngine(dt);
            else
                UpdatePhoto(dt);
        }

        /// <summary>
        /// Crank speed `_enOm` (radians per second) eases toward throttle/100 × 13, closing a
        /// fraction min(1, dt × 1.2) of the gap each frame. At 50 percent the target is 6.5. Below
        /// 0.05 with zero throttle it snaps to 0 so the engine stops instead of creeping.
        /// </summary>
        void UpdateEngine(float dt)
        {
            if (!_enRoot)
                return;
            QTick(_enQ, dt);
            float target = _enTh / 100f * 13f;
            _enOm += (target - _enOm) * Mathf.Min(1f, dt * 1.2f);
            if (_enOm < 0.05f && _enTh <= 0f)
                _enOm = 0f;
            _enAng += _enOm * dt;
            // Wraps the crank angle into [0, 4π), negative angles included, so one four-stroke
            // cycle spans two turns. floor(rng/π) picks stroke 0–3, and the clamp guards rounding
            // at 4π. For example, an angle of 7.0 gives 7.0/π ≈ 2.23, so stroke 2.
            float rng = ((_enAng % (4f * Mathf.PI)) + 4f * Mathf.PI) % (4f * Mathf.PI);
            int stroke = Mathf.Clamp(Mathf.FloorToInt(rng / Mathf.PI), 0, 3);
            // Ignition fires only on the frame the wrapped angle crosses 2π upward while speed
            // exceeds 0.3. Wrapping from 4π back to 0 never triggers it, because the previous
            // value there is above 2π.
            if (_enPrev < 2f * Mathf.PI && rng >= 2f * Mathf.PI && _enOm > 0.3f)
            {
                _enBurn = 1f;
                _enStrokes++;
                _enSparkA = 1f;
                Burst(EnOff + new Vector3(EnCX, 2.9f, 0f), Hex("ffa94d"), 14, 1.2f, 0.2f, 0.35f);
            }

            _enPrev = rng;
            float a = _enAng;
            // Slider-crank geometry with crank radius 1 and rod length `EnLR`. The pin circles
            // (`EnCX`, `EnCY`), and the piston rides at pin y + sqrt(EnLR² − sin²a). At a = 0 it
            // sits at EnCY + 1 + EnLR. `EnLR` below 1 would make the root negative.
            float px = EnCX + Mathf.Sin(a), py = EnCY + Mathf.Cos(a);
            float st = Mathf.Sin(a), pist = py + Mathf.Sqrt(EnLR * EnLR - st * st);
            _enPin.localPosition = new Vector3(px, py, 0f);
            _enPiston.localPosition = new Vector3(EnCX, pist, 0f);
            Rod(_enRod, new Vector3(px, py, 0f), new Vector3(EnCX, pist, 0f), 0.22f);
            _enFly.localRotation = Quaternion.Euler(0f, 0f, -a * Mathf.Rad2Deg);
            // The second wheel turns at 0.6 of the crank rate. Both use negative angles, so
            // positive crank motion turns them clockwise.
            _enWheel.localRotation = Quaternion.Euler(0f, 0f, -a * 0.6f * Mathf.Rad2Deg);
            // The gas column fills from 0.25 above the piston to a fixed top at 3.12, never
            // thinner than 0.05.
            float top = 3.12f, botM = pist + 0.25f, gh = Mathf.Max(0.05f, top - botM);
            _enGas.transform.localPosition = new Vector3(EnCX, botM + gh / 2f, 0f);
            _enGas.transform.localScale = new Vector3(1.64f, gh, 1.64f);
            // The burn glow fades faster at higher speed. The spark loses full strength in about
            // 1/6 s.
            _enBurn = Mathf.Max(0f, _enBurn - dt * (0.6f + _enOm * 0.15f));
            _enSparkA = Mathf.Max(0f, _enSparkA - dt * 6f);
            TintColor(_enSpark.GetComponent<MeshRenderer>(), new Color(0.45f, 0.75f, 0.99f, _enSparkA * glowStrength));
            // Orange flame shows only during stroke 2 while burn remains. Otherwise the gas is
            // grey in stroke 3 and blue in the others, with alpha 0.32 in stroke 1, 0.2 elsewhere,
            // and 0.08 when stopped.
            if (stroke == 2 && _enBurn > 0f)
            {
                TintColor(_enGas, new Color(1f, 0.57f, 0.17f, 0.25f + 0.55f * _enBurn));
                TintColor(_enHeadGlow.GetComponent<MeshRenderer>(), new Color(1f, 0.57f, 0.17f, 0.8f * _enBurn * glowStrength));
            }
            else
            {
                Color mix = stroke == 3 ? Hex("868e96") : Hex("74c0fc");
                TintColor(_enGas, Fade(mix, _enOm > 0 ? (stroke == 1 ? 0.32f : 0.2f) : 0.08f));
                TintColor(_enHeadGlow.GetComponent<MeshRenderer>(), Color.clear);
            }

            // The chance per frame is dt × (6 + 2ω), so exhaust puffs appear at about 6 + 2ω per
            // second during stroke 3. Intake particles below use 8 per second in stroke 0.
            if (stroke == 3 && _enOm > 0.3f && Random.value < dt * (6f + _enOm * 2f))
                PuffAt(EnOff + new Vector3(EnCX + 1.9f, 4.45f, 0), new Vector3(Rnd(-0.2f, 0.2f), Rnd(0.8f, 1.4f), Rnd(-0.2f, 0.2f)),
                    Random.value < 0.5f ? Hex("868e96", 0.7f) : Hex("e9ecef", 0.6f), 0.22f, 1.4f, 0.985f, 2.2f);
            if (stroke == 0 && _enOm > 0.3f && Random.value < dt * 8f)
                Spawn(EnOff + new Vector3(-3.6f, 4.1f, 0f), new Vector3(Rnd(0.3f, 0.6f), -0.2f, 0), Hex("8ce99a"), 0.25f, 0.5f, 0.96f);
            // Stripes scroll left at 0.51 units per radian of crank speed and jump forward 7.7
            // once past -0.2. Each stripe is visible only while x > 1.2.
            foreach (var s in _enStripes)
            {
                Vector3 lp = s.localPosition;
                lp.x -= _enOm * 0.51f * dt;
                if (lp.x < -0.2f)
                    lp.x += 7.7f;
                s.localPosition = lp;
                s.gameObject.SetActive(lp.x > 1.2f);
            }

            // Tip text refreshes every 0.2 s instead of every frame.
            _enAcc += dt;
            if (_enAcc < 0.2f)
                return;
            _enAcc = 0f;
            ShowTip(_enOm > 0.3f ? "<b>" + EnStroke[stroke] + "</b> · দহন হয়েছে " + UseContent.Bn(_enStrokes) + " বার" : "ইঞ্জিন থেমে আছে: জ্বালানি সরবরাহ বাড়ান");
        }

        /// <summary>
        /// Picks a random leaf and rotates a small offset by that leaf's rotation, so the point
        /// lands on the leaf surface in `_phRoot` space.
        /// </summary>
        Vector3 PhLeafPt()
        {
            int li = UnityEngine.Random.Range(0, _phLeaves.Count);
            Transform lf = _phLeaves[li];
            return lf.localPosition + lf.localRotation * new Vector3(Rnd(-0.15f, 0.15f), Rnd(0.35f, 0.85f), 0.05f);
        }

        /// <summary>
        /// Returns the first idle item in list order, or null when the whole pool is busy; every
        /// caller must handle null.
        /// </summary>
        PhFly PhGet(List<PhFly> l)
        {
            foreach (var o in l)
                if (!o.on)
                    return o;
            return null;
        }

        /// <summary>
        /// Progress `k` grows by sp × dt, so a flight lasts 1/sp seconds (0.9 gives about 1.1 s). A
        /// sine arc lifts the path most at mid-flight. The method returns true on arrival.
        /// </summary>
        bool PhFlyStep(PhFly o, float sp, float dt, float arc)
        {
            o.k += dt * sp;
            float x = Mathf.Min(1f, o.k);
            var v = Vector3.Lerp(o.a, o.b, Ease01(x));
            v.y += Mathf.Sin(x * Mathf.PI) * arc;
            o.t.localPosition = v;
            return x >= 1f;
        }

        // Things reaching the leaf: photons, carbon-dioxide and water molecules
        void PhLaunch(float dt)
        {
            // Fractional spawn credits. Full light gives 7 photons per second, full CO2 gives 3.2
            // molecules per second, and water gives 5 per second when on. At 70 percent light and
            // dt 0.02, the photon credit grows by 0.098.
            _phSp += dt * _phLight / 100f * 7f;
            _phSc += dt * _phCo2 / 100f * 3.2f;
            _phSw += dt * (_phWater ? 5f : 0f);
            Vector3 sun = PhSunPos;
            while (_phSp >= 1f)
            {
                _phSp--;
                var o = PhGet(_phP);
                if (o == null)
                    break;
                o.on = true;
                o.k = 0;
                o.a = sun;
                o.b = PhLeafPt();
                o.t.gameObject.SetActive(true);
            }

            // Once four CO2 wait at the leaf, credits are spent without launching, so they do not
            // pile up; water does the same at eight. When a pool is empty, `break` leaves the
            // remaining credit for the next frame.
            while (_phSc >= 1f)
            {
                _phSc--;
                if (_phNC >= 4)
                    continue;
                var o = PhGet(_phC);
                if (o == null)
                    break;
                o.on = true;
                o.k = 0;
                o.a = new Vector3(Rnd(3.6f, 4.4f), Rnd(0.2f, 2.4f), Rnd(-0.8f, 0.8f));
                o.b = PhLeafPt();
                o.t.gameObject.SetActive(true);
            }

            while (_phSw >= 1f)
            {
                _phSw--;
                if (_phNW >= 8)
                    continue;
                var o = PhGet(_phW);
                if (o == null)
                    break;
                o.on = true;
                o.k = 0;
                Vector3 r = _phRoots[UnityEngine.Random.Range(0, _phRoots.Count)];
                // Water follows three straight segments: root tip to stem base, up the stem, then
                // out to a leaf point.
                o.path = new[] { r, new Vector3(0f, -1.55f, 0f), new Vector3(0f, 0.2f, 0f), PhLeafPt() };
                o.t.gameObject.SetActive(true);
            }
        }

        // Engine: Co2 + H2O + light -> Glucose + O2, with fixed ingredient amounts
        void PhReact()
        {
            // Each pass uses 1 photon, 1 CO2 and 2 water. With 3, 2 and 5 waiting, two passes run
            // and leave 1, 0 and 1. Every pass adds one O2, and every sixth pass (`_phUsed` a
            // multiple of 6) adds one glucose to `_phG0`.
            while (_phNP >= 1 && _phNC >= 1 && _phNW >= 2)
            {
                _phNP--;
                _phNC--;
                _phNW -= 2;
                _phUsed++;
                var o = PhGet(_phO);
                if (o != null)
                {
                    o.on = true;
                    o.k = 0;
                    o.a = PhLeafPt();
                    o.b = o.a + new Vector3(Rnd(-1.5f, 1.5f), Rnd(2.2f, 3f), Rnd(-1f, 1f));
                    o.t.gameObject.SetActive(true);
                }

                _phO2++;
                if (_phUsed % 6 == 0)
                {
                    _phG0++;
                    var g = PhGet(_phG);
                    if (g != null)
                    {
                        g.on = true;
                        g.k = 0;
                        // Glucose needs no end point, because `UpdatePhoto` always sends it to the
                        // fruit.
                        g.a = PhLeafPt();
                        g.t.gameObject.SetActive(true);
                    }
                }
            }
        }

        void UpdatePhoto(float dt)
        {
            if (!_phRoot)
                return;
            QTick(_phQ, dt);
            float t = _clock;
            if (dt > 0)
            {
                PhLaunch(dt);
                // Counts seconds of darkness and resets to 0 whenever light is above zero.
                _phTDark = _phLight <= 0 ? _phTDark + dt : 0f;
                foreach (var o in _phP)
                    if (o.on && PhFlyStep(o, 0.9f, dt, 0f))
                    {
                        o.on = false;
                        o.t.gameObject.SetActive(false);
                        // Waiting photons are capped at 3, so photons that arrive while CO2 or
                        // water is short are lost.
                        _phNP = Mathf.Min(_phNP + 1, 3);
                    }

                foreach (var o in _phC)
                {
                    if (!o.on)
                        continue;
                    o.t.Rotate(0f, dt * 60f, 0f);
                    if (PhFlyStep(o, 0.35f, dt, 0.4f))
                    {
                        o.on = false;
                        o.t.gameObject.SetActive(false);
                        _phNC++;
                    }
                }

                foreach (var o in _phW)
                {
                    if (!o.on)
                        continue;
                    // At speed 0.3 the climb takes about 3.3 s. x × 3 picks the segment; at x =
                    // 0.5 that is segment 1, halfway along.
                    o.k += dt * 0.3f;
                    float x = Mathf.Min(1f, o.k);
                    int seg = Mathf.Min(2, Mathf.FloorToInt(x * 3f));
                    o.t.localPosition = Vector3.Lerp(o.path[seg], o.path[seg + 1], x * 3f - seg);
                    if (x >= 1f)
                    {
                        o.on = false;
                        o.t.gameObject.SetActive(false);
                        _phNW++;
                    }
                }

                // Runs after this frame's arrivals so new molecules can react at once.
                PhReact();
                foreach (var o in _phO)
                {
                    if (!o.on)
                        continue;
                    o.t.Rotate(0f, dt * 60f, 0f);
                    if (PhFlyStep(o, 0.3f, dt, 0f))
                    {
                        o.on = false;
                        o.t.gameObject.SetActive(false);
                    }
                }

                foreach (var o in _phG)
                {
                    if (!o.on)
                        continue;
                    o.k += dt * 0.4f;
                    float x = Mathf.Min(1f, o.k);
                    // Glucose travels from its leaf point to the model origin in the first half,
                    // then to the fruit in the second half, taking 2.5 s in total.
                    o.t.localPosition = x < 0.5f ? Vector3.Lerp(o.a, Vector3.zero, x * 2f) : Vector3.Lerp(Vector3.zero, _phFruit.localPosition, (x - 0.5f) * 2f);
                    o.t.Rotate(0f, 0f, dt * 115f);
                    if (x >= 1f)
                    {
                        o.on = false;
                        o.t.gameObject.SetActive(false);
                        _phStore++;
                        Burst(PhOff + _phFruit.localPosition, Hex("ffd43b"), 6, 0.8f, 0.1f, 0.4f);
                    }
                }

                // While eating, the shown store `_phStoreF` decays by a factor of 1 − 3dt each
                // frame, and the real store is emptied when the timer ends. Otherwise the shown
                // store eases toward `_phStore` at rate min(1, 2dt).
                if (_phEatT > 0)
                {
                    _phEatT -= dt;
                    _phStoreF = Mathf.Max(0f, _phStoreF * (1 - dt * 3f));
                    if (_phEatT <= 0)
                        _phStore = 0;
                }
                else
                    _phStoreF += (_phStore - _phStoreF) * Mathf.Min(1f, dt * 2f);
            }

            // Fruit scale runs from 0.24 to 0.9 and is full at 12 stored; for example, 6 stored
            // gives 0.57.
            _phFruit.localScale = Vector3.one * (0.24f + 0.66f * Mathf.Min(1f, _phStoreF / 12f));
            for (int i = 0; i < _phLeafR.Count; i++)
                Tint(_phLeafR[i], Hex("40c057"), Hex("2b8a3e") * ((0.2f + 0.5f * _phLight / 100f * (0.8f + 0.2f * Mathf.Sin(t * 3 + i))) * glowStrength));
            TintColor(_phSunGlow.GetComponent<MeshRenderer>(), new Color(1f, 0.83f, 0.23f, (0.2f + 0.8f * _phLight / 100f) * glowStrength));
            TintColor(_phSun, _phLight > 0 ? Hex("ffe066") : Hex("5c5f66"));
            _phAcc += dt;
            if (_phAcc < 0.2f)
                return;
            _phAcc = 0f;
            // Glucose meters fill at 30 and the O2 meter at 180, which is six O2 per glucose.
            if (_phMeters.Count >= 3)
            {
                SetMeter(_phMeters[0], _phG0 / 30f, UseContent.Bn(_phG0) + "টি");
                SetMeter(_phMeters[1], _phG0 / 30f, _phG0 > 0 ? "বাড়ছে" : "০");
                SetMeter(_phMeters[2], _phO2 / 180f, UseContent.Bn(_phO2) + "টি");
            }

            // The tip reports the first missing input in this order: light, then water, then CO2.
            // If nothing is missing, it shows the glucose and O2 counts.
            ShowTip(_phLight <= 0 ? "<b>অন্ধকার:</b> গ্লুকোজ তৈরি বন্ধ" : !_phWater ? "<b>পানি নেই:</b> পাতায় পানি পৌঁছাচ্ছে না" : _phCo2 <= 0 ? "<b>CO<sub>2</sub> নেই:</b> কাঁচামাল নেই" : "তৈরি গ্লুকোজ অণু " + UseContent.Bn(_phG0) + " · বের হওয়া O<sub>2</sub> অণু " + UseContent.Bn(_phO2));
        }
    }
}
