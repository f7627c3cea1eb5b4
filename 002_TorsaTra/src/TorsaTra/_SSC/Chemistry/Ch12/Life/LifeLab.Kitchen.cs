/*
 * Runs the salt-harvest and cake-baking topic as a small state machine over _bkMode, _bkDay,
 * _bkCollected and _bkT. The build methods create the 3D models and the panel, and ResetKitchen or
 * a mode press calls KitchenRestart to clear the state. The harvest, oven and slider handlers
 * change the state and then call KitchenUI, which shows the parts for the active mode and updates
 * the texts and button states. Each frame UpdateKitchen reads the same state to move the models
 * and advance the bake timer, while KitchenBadge and KitchenGuide report progress and pick the
 * next control to point at.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    // Topic 0, salt and baking powder: the stage, panels and steps behind the topic's fields
    // (_bk*) and LifeContent's B* texts.
    // Salt mode: the sun dries a salt bed over the days; dry enough, the salt is harvested.
    // Cake mode: three cake pans (baking powder, yeast, nothing) go into the oven together.
    public partial class LifeLab
    {
        /// <summary>
        /// Days of sun needed to dry the bed. KitchenDry divides by it, so with the slider's 0–15
        /// range, days 10 to 15 all count as fully dry.
        /// </summary>
        const float BkHarvestDay = 10f;
        /// <summary>
        /// Seconds of oven time for the cakes to reach full rise. The bake message fires when _bkT
        /// first crosses it.
        /// </summary>
        const float BkBake = 4f;

        /// <summary>
        /// Drops every kitchen reference so that later null checks see nothing stale. The fixed
        /// three-slot batter and bubble arrays are cleared slot by slot rather than replaced.
        /// </summary>
        void ClearKitchenRefs()
        {
            _bkRoot = _bkSalt = _bkCake = _bkSea = _bkSun = _bkHeap = _bkDoor = null;
            _bkCrystals.Clear();
            for (int i = 0; i < 3; i++) { _bkBatter[i] = null; _bkGas[i] = null; }
            _bkOvenGlow = null; _bkTitle = null; _bkModes = null; _bkDays = null;
            _bkDayT = _bkRead = _bkMsg = null; _bkSaltBox = null;
            _bkHarvest = _bkOven = null; _bkAsk = null;
        }

        /// <summary>
        /// Both mode models are built at the same time under one root. KitchenUI then switches
        /// between _bkSalt and _bkCake, so neither is rebuilt when the mode changes.
        /// </summary>
        void BuildKitchenStage()
        {
            _bkRoot = Node("Kitchen Model", _view, true).transform;
            BenchTop(_bkRoot, new Vector3(0, -1.7f, 0), new Vector3(7.4f, 0.16f, 2.2f));

            _bkSalt = Node("Salt Bed", _bkRoot).transform;
            Box(_bkSalt, "Bed", new Vector3(0, -1.5f, 0), new Vector3(4.6f, 0.25f, 1.8f), Hex("8d6e4b"));
            _bkSea = Box(_bkSalt, "Sea Water", new Vector3(0, -1.35f, 0), new Vector3(4.4f, 0.12f, 1.6f), CWater).transform;
            _bkSun = Orb(_bkSalt, "Sun", new Vector3(-2.6f, 1.6f, 0.4f), 0.45f, Hex("ffd43b"), Hex("ffd43b") * 0.8f).transform;
            // 24 crystals on an 8 × 3 grid: i % 8 gives x from -2 up to 1.99 in steps of 0.57, and
            // i / 8 picks the row z of -0.6, 0 or 0.6. The list order sets the order in which
            // UpdateKitchen reveals them.
            for (int i = 0; i < 24; i++)
            {
                Vector3 p = new Vector3(-2f + (i % 8) * 0.57f, -1.36f, -0.6f + (i / 8) * 0.6f);
                Transform c = Box(_bkSalt, "Crystal " + (i + 1), p, Vector3.one * 0.12f, Hex("f8f9fa")).transform;
                c.localRotation = Quaternion.Euler(0, i * 37f, 0);
                _bkCrystals.Add(c);
            }
            // The cone mesh's base sits at y = 0, so this position places the heap's base on the
            // bench.
            _bkHeap = Part3D(_bkSalt, "Salt Heap", ConeMesh, SolidMat, new Vector3(2.9f, -1.62f, 0), new Vector3(0.9f, 0.6f, 0.9f), Hex("f1f3f5")).transform;

            _bkCake = Node("Oven", _bkRoot).transform;
            Box(_bkCake, "Oven Body", new Vector3(0, -0.5f, 0.3f), new Vector3(5.2f, 2.3f, 1.4f), Hex("495057"));
            _bkOvenGlow = Box(_bkCake, "Oven Glow", new Vector3(0, -0.5f, -0.38f), new Vector3(4.8f, 1.9f, 0.02f), Hex("ff922b", 0.5f));
            _bkDoor = Box(_bkCake, "Oven Door", new Vector3(0, -0.5f, -0.42f), new Vector3(4.9f, 2.0f, 0.04f), Hex("cfe6ff", 0.18f)).transform;
            for (int i = 0; i < 3; i++)
            {
                // Pans sit at x = -1.6, 0 and 1.6. UpdateKitchen repeats this formula to place
                // each pan's bubbles.
                float x = -1.6f + i * 1.6f;
                Cyl(_bkCake, "Pan " + (i + 1), new Vector3(x, -1.35f, 0), 0.6f, 0.12f, Hex("adb5bd"));
                _bkBatter[i] = Cyl(_bkCake, "Batter " + (i + 1), new Vector3(x, -1.2f, 0), 0.55f, 0.2f, Hex("ffe8a3")).transform;
                _bkGas[i] = Bubbles(_bkCake, "CO2 " + (i + 1), 6, 0.05f, Hex("e7f5ff", 0.6f));
                Tag3D(_bkCake, LifeContent.BAgent[i], new Vector3(x, -1.85f, -0.7f), CInk, 1.5f, "Pan Label " + (i + 1));
            }

            // Its object name "Name Label" makes Skip leave it out of MeasureModel's bounds.
            _bkTitle = Label(_bkRoot, "", CLabel, 3.4f, "Name Label", false);
            _bkTitle.transform.localPosition = new Vector3(0, 2.1f, 0);
            _result3D = ResultLabel(_bkRoot, 1.7f, 9f);
        }

        void BuildKitchenControls(Transform content)
        {
            RectTransform col = VBox(content, 10, "Kitchen Panel");
            // Choosing a mode always restarts the kitchen, so switching away from a half-dried bed
            // or a finished bake loses that progress.
            _bkModes = PillFlow(col, "Mode Buttons", 2, 1, 15, i => { Done("b_mode"); _bkMode = i; KitchenRestart(); });
            for (int i = 0; i < 2; i++) SetPillText(_bkModes[i], LifeContent.BModes[i]);

            _bkSaltBox = VBox(col, 8, "Salt Box");
            // The slider value is stored as a float. KitchenUI rounds it only for the day text,
            // while KitchenDry uses the raw value.
            _bkDayT = SliderRow(_bkSaltBox, "রোদে কত দিন", out _bkDays, 0, 15, Hex("ffd43b"), v => { Done("b_day"); _bkDay = v; KitchenUI(); });
            _bkHarvest = MakePill(_bkSaltBox, "লবণ তুলুন", 0, KitchenHarvest, 17);
            _bkOven = MakePill(col, "ওভেনে দিন", 0, KitchenBake, 17);

            RectTransform read = Card(col, "Reading", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            SectionHeader(read, "বিক্রিয়া", "");
            _bkRead = InfoText(read, "", 16, CInk, "Values");
            NoteCard(col, out _bkMsg);
            _bkAsk = MakeAsk(col, "Kitchen Ask", LifeContent.BQuiz);
            Pause(col);
            _ctrlRoots[Part] = col.gameObject;
        }

        void BuildKitchenInfo(Transform content)
        {
            RectTransform col = VBox(content, 12, "Kitchen Info");
            InfoHeader(col, "ঘরের রসায়ন", LifeContent.PartTags[0], LifeContent.PartLabels[0]);
            PointCards(col, LifeContent.BPoints);
            ExampleCards(col, LifeContent.BExamples);
            _panes[Part] = col.gameObject;
        }

        /// <summary>
        /// Resets the quiz and returns to salt mode, then clears the rest of the state through
        /// KitchenRestart.
        /// </summary>
        void ResetKitchen()
        {
            AskReset(_bkAsk);
            _bkMode = 0;
            KitchenRestart();
        }

        void KitchenRestart()
        {
            // A _bkT of -1 means the cakes are not in the oven. Any value of 0 or more is the time
            // they have spent baking.
            _bkDay = 0; _bkCollected = false; _bkT = -1f;
            // SetValueWithoutNotify keeps the slider's callback from firing, so a restart does not
            // record the "b_day" step or set _bkDay a second time.
            if (_bkDays) _bkDays.SetValueWithoutNotify(0);
            Note(_bkMsg, "");
            KitchenUI();
        }

        // The salt is harvested only once the bed has dried (BkHarvestDay days of sun).
        void KitchenHarvest()
        {
            if (_bkCollected) return;
            // The step is recorded even on an early press that is turned down below.
            Done("b_harvest");
            if (_bkDay < BkHarvestDay)
            {
                Note(_bkMsg, "এখনো পানি শুকায়নি। আরও কিছু দিন রোদে রাখুন।", 2);
                return;
            }
            _bkCollected = true;
            Note(_bkMsg, "<b>লবণ তোলা হলো!</b> রোদে পানি বাষ্প হয়ে উড়ে গেছে, NaCl কেলাস জমে আছে।", 1);
            ShowFlash("লবণ সংগ্রহ", "রোদে পানি বাষ্প হয়ে NaCl জমে", 2.4f);
            Celebrate(Vector3.zero);
            KitchenUI();
        }

        void KitchenBake()
        {
            // Baking can start only once per restart, because _bkT stays at 0 or more until
            // KitchenRestart sets it back.
            if (_bkT >= 0f) return;
            Done("b_oven");
            _bkT = 0f;
            KitchenUI();
        }

        void KitchenUI()
        {
            // Shows the mode-specific parts: the salt box and salt bed in salt mode, and the oven
            // model and oven button in cake mode.
            if (_bkModes != null) for (int i = 0; i < 2; i++) SetPillOn(_bkModes[i], i == _bkMode);
            bool salt = _bkMode == 0;
            if (_bkSalt) _bkSalt.gameObject.SetActive(salt);
            if (_bkCake) _bkCake.gameObject.SetActive(!salt);
            if (_bkSaltBox) _bkSaltBox.gameObject.SetActive(salt);
            if (_bkOven != null && _bkOven.button) _bkOven.button.gameObject.SetActive(!salt);
            // The harvest button stays disabled once the salt is collected, and the oven button
            // stays disabled once baking has begun.
            SetPillDisabled(_bkHarvest, _bkCollected);
            SetPillDisabled(_bkOven, _bkT >= 0f);
            int day = Mathf.RoundToInt(_bkDay);
            SetText(_bkDayT, LifeContent.Bn(day) + " দিন");
            if (salt)
                SetText(_bkRead, "পানি বাকি: <b>" + BnPct(1f - KitchenDry()) + "</b><br>" + (_bkCollected ? "লবণ সংগ্রহ হয়েছে" : "লবণ: মাঠে"));
            else
                SetText(_bkRead, "NaHCO<sub>3</sub> → Na<sub>2</sub>CO<sub>3</sub> + CO<sub>2</sub> + H<sub>2</sub>O<br>ইস্ট: চিনি → CO<sub>2</sub> + ইথানল");
            SetLabel(_bkTitle, salt ? "সল্ট হারভেস্টিং" : "কেক ফোলানো", CLabel);
            ShowTip(salt ? "দিন বাড়িয়ে পানি শুকান, তারপর লবণ তুলুন।" : "ওভেনে দিয়ে দেখুন কোন কেক ফোলে।");
            UpdateBadge();
        }

        // How far the bed has dried: 0 on day 0, 1 from BkHarvestDay on.
        float KitchenDry() => Mathf.Clamp01(_bkDay / BkHarvestDay);

        // How far pan i's cake has risen: baking powder fastest, yeast slower, nothing never.
        float KitchenRise(int i)
        {
            if (_bkT < 0f || i == 2) return 0f;
            return Mathf.Clamp01(_bkT / BkBake) * (i == 0 ? 1f : 0.7f);
        }

        /// <summary>
        /// Drives the models from the state each frame. Drying depends only on _bkDay, while the
        /// cakes depend on _bkT, which advances only when dt is positive.
        /// </summary>
        void UpdateKitchen(float dt, float raw)
        {
            float dry = KitchenDry();
            // The water layer thins as the bed dries, and the 0.001 floor keeps its height above
            // zero. For example, day 5 gives dry 0.5 and a height of 0.06.
            if (_bkSea) _bkSea.localScale = new Vector3(4.4f, Mathf.Max(0.001f, 0.12f * (1f - dry)), 1.6f);
            for (int i = 0; i < _bkCrystals.Count; i++)
                if (_bkCrystals[i]) _bkCrystals[i].gameObject.SetActive(!_bkCollected && dry > i / (float)_bkCrystals.Count);
            if (_bkHeap) _bkHeap.gameObject.SetActive(_bkCollected);
            if (_bkSun) _bkSun.localScale = Vector3.one * 0.9f * (1f + 0.06f * Wave(Time.time, 2f, 1f));

            if (_bkT >= 0f && dt > 0f)
            {
                float before = _bkT;
                _bkT += dt;
                // Comparing the old and new times makes the message fire on only one frame, even
                // though _bkT keeps growing after the bake ends.
                if (before < BkBake && _bkT >= BkBake)
                {
                    Note(_bkMsg, "<b>কেক ফুলেছে!</b> বেকিং পাউডার ও ইস্ট CO<sub>2</sub> ছাড়ে; কিছু না দিলে কেক চ্যাপ্টা থাকে।", 1);
                    ShowFlash("CO₂ কেক ফোলায়", "বেকিং পাউডার ও ইস্ট", 2.4f);
                }
            }
            for (int i = 0; i < 3; i++)
            {
                float rise = KitchenRise(i);
                // Heights at full rise: baking powder 0.2 + 0.5 = 0.7, yeast 0.2 + 0.35 = 0.55,
                // and the plain pan stays at 0.2.
                if (_bkBatter[i]) _bkBatter[i].localScale = new Vector3(1.1f, 0.2f + 0.5f * rise, 1.1f);
                float x = -1.6f + i * 1.6f;
                // Gas shows only while baking is under way (0 ≤ _bkT < 4) and only over the first
                // two pans. It rises with the batter surface.
                StepBubbles(_bkGas[i], _bkT >= 0f && _bkT < BkBake && i < 2, new Vector3(x, -1.1f + 0.25f * rise, 0), 0.35f, 0.6f, dt);
            }
            if (_bkOvenGlow) TintColor(_bkOvenGlow, Hex("ff922b", _bkT >= 0f ? 0.55f : 0.08f));
        }

        /// <summary>
        /// In cake mode the percentage comes from pan 0's rise, which reaches 100% at BkBake
        /// seconds.
        /// </summary>
        string KitchenBadge() => _bkMode == 0
            ? "লবণ চাষ · " + LifeContent.Bn(Mathf.RoundToInt(_bkDay)) + " দিন"
            : "কেক · " + (_bkT < 0f ? "ওভেনের বাইরে" : BnPct(KitchenRise(0)));

        /// <summary>
        /// Points at the next unfinished step. In salt mode that is drying, then the harvest, then
        /// the cake-mode button; in cake mode it is the oven. After that it hands over to the quiz,
        /// and it falls back to no hint when the quiz card is not visible.
        /// </summary>
        void KitchenGuide()
        {
            if (_bkMode == 0)
            {
                if (_bkDay < BkHarvestDay) { Hint("b_day", null, _bkDays ? (RectTransform)_bkDays.transform : null); return; }
                if (!_bkCollected) { Hint("b_harvest", new[] { _bkHarvest }); return; }
                if (!_gDone.Contains("b_mode")) { Hint("b_mode", new[] { _bkModes[1] }); return; }
            }
            else if (_bkT < 0f) { Hint("b_oven", new[] { _bkOven }); return; }
            if (!AskGuide(_bkAsk)) Hint("none");
        }
    }
}
