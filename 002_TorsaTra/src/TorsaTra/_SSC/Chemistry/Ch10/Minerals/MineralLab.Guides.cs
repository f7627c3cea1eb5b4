/*
 * Drives three parts of the mineral lab: step-by-step hints for the corrosion stage, the
 * electrolysis stage, and a pool of spark particles. The electrolysis path runs from
 * BuildElectroStage and BuildElectroControls, which create the 3D model and panel; control
 * callbacks change the `_el*` state and call ElectroRestart or ElectroUI to refresh labels and
 * visibility. Each frame, UpdateElectro advances the shared progress `_elK` and animates from it,
 * and ElectroGuide reads the same state to choose a hint. Sparks come from a fixed pool built once
 * by BuildSparks: Spawn and Burst reuse its entries in turn, StepSparks ages them, and ClearSparks
 * hides them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab
    {
        /// <summary>
        /// Checks conditions in order and gives at most one hint, returning at the first that
        /// applies. In mode 0 the order is: make a guess, then reveal the days, then try the other
        /// mode, then answer the question. In any other mode, the day value must reach 1 before the
        /// question hint. Hint("none") is sent only when AskGuide returns false.
        /// </summary>
        private void CorrosionGuide()
        {
            if (_crMode == 0)
            {
                if (_crPick < 0 && !_crRevealed)
                {
                    // The hint points at the parent of the first guess button. It becomes null
                    // when the guess list is null or empty, or when that parent is not a
                    // RectTransform.
                    Hint("c_guess", null, _crGuess != null && _crGuess.Count > 0 ? _crGuess[0].button.transform.parent as RectTransform : null);
                    return;
                }
                if (!_crRevealed)
                {
                    Hint("c_day*", null, _crDays ? _crDays.transform as RectTransform : null);
                    return;
                }
                if (!_gDone.Contains("c_mode"))
                {
                    Hint("c_mode", new[] { _crModes[1] });
                    return;
                }
                if (!AskGuide(_crAsk))
                {
                    Hint("none");
                    return;
                }
            }
            else
            {
                if (_crDay < 1f)
                {
                    Hint("c_day2*", null, _crDays ? _crDays.transform as RectTransform : null);
                    return;
                }
                if (!AskGuide(_crAsk))
                {
                    Hint("none");
                    return;
                }
            }
        }
        // -------------------- তড়িৎ বিশ্লেষণ --------------------

        private bool ElMolten { get { return _elTemp >= (_elCryoOn ? MineralContent.AlMeltCryo : MineralContent.AlMelt); } }

        /// <summary>
        /// Nulls every reference made by the build methods and empties the lists in place, so the
        /// null and destroyed-object checks elsewhere skip missing parts. Values such as `_elMode`,
        /// `_elTemp` and `_elK` are left unchanged.
        /// </summary>
        private void ClearElectroRefs()
        {
            _elRoot = _elAl = _elCu = _elPlate = _elMelt = _elSolid = _elPool = _elAnodeCu = _elCathodeCu = null;
            _elIons.Clear();
            _elSludge.Clear();
            _elKey = null;
            _elKeyParts.Clear();
            _elO2 = null;
            _elMeltR = null;
            _elTitle = _elTempL = null;
            _elModes = null;
            _elPower = _elCryo = null;
            _elTempT = _elRead = null;
            _elTempS = null;
            _elMsg = null;
            _elAlBox = null;
            _elAsk = null;
        }

        /// <summary>
        /// Places a thin cylinder at the midpoint of a and b, as long as the distance between them,
        /// and turns its up axis to point from a to b. For example, a=(0.6,0.3,-0.4) and
        /// b=(0.5,1.25,0) give a wire centred at (0.55,0.775,-0.2).
        /// </summary>
        private void Lead(Transform parent, Vector3 a, Vector3 b, Color c)
        {
            var w = Cyl(parent, "Wire", (a + b) * 0.5f, 0.025f, (b - a).magnitude, c);
            w.transform.localRotation = Quaternion.FromToRotation(Vector3.up, (b - a).normalized);
        }

        /// <summary>
        /// Builds the aluminium cell and the copper cell under one root, each created with false
        /// passed to Node; ElectroUI later shows one of them by mode. The ions, title and result
        /// label sit on the root itself, so they stay with whichever cell is shown.
        /// </summary>
        private void BuildElectroStage()
        {
            _elRoot = Node("Electrolysis Model", _view).transform;
            BenchTop(_elRoot, new Vector3(0, -1.7f, 0), new Vector3(7.6f, 0.16f, 2.2f));

            Box(_elRoot, "Battery", new Vector3(0, 1.45f, 0), new Vector3(1f, 0.4f, 0.4f), Hex("343a40"));
            Box(_elRoot, "Battery Band", new Vector3(0, 1.45f, -0.21f), new Vector3(1f, 0.12f, 0.02f), Hex("ffd43b"));
            Tag3D(_elRoot, "+", new Vector3(0.62f, 1.45f, -0.25f), Hex("ff6b6b"), 3f, "Plus");
            Tag3D(_elRoot, "-", new Vector3(-0.62f, 1.45f, -0.25f), Hex("74c0fc"), 3f, "Minus");

            // অ্যালুমিনিয়াম কোষ
            _elAl = Node("Aluminium Cell", _elRoot, false).transform;
            Box(_elAl, "Steel Tank", new Vector3(0, -0.9f, 0), new Vector3(3.2f, 1.4f, 1.3f), Hex("495057"));
            Box(_elAl, "Graphite Lining", new Vector3(0, -0.85f, -0.66f), new Vector3(2.9f, 1.2f, 0.02f), Hex("212529"));
            _elSolid = Box(_elAl, "Solid Ore", new Vector3(0, -0.65f, -0.68f), new Vector3(2.7f, 0.7f, 0.02f), Hex("f1f3f5")).transform;
            _elMeltR = Box(_elAl, "Molten Mix", new Vector3(0, -0.6f, -0.69f), new Vector3(2.7f, 0.8f, 0.02f), Hex("ff922b"), Hex("ff922b") * 0.8f);
            _elMelt = _elMeltR.transform;
            _elPool = Box(_elAl, "Molten Aluminium", new Vector3(0, -1.35f, -0.7f), new Vector3(2.7f, 0.05f, 0.02f),
                Hex("dee2e6"), Hex("ffffff") * 0.3f).transform;
            // Two carbon anodes, at x=-0.6 and x=0.6, each wired to the battery's positive side at
            // (0.5,1.25,0).
            for (int i = 0; i < 2; i++)
            {
                float x = i == 0 ? -0.6f : 0.6f;
                Box(_elAl, "Carbon Anode " + (i + 1), new Vector3(x, -0.15f, -0.4f), new Vector3(0.45f, 0.9f, 0.45f), Hex("212529"));
                Lead(_elAl, new Vector3(x, 0.3f, -0.4f), new Vector3(0.5f, 1.25f, 0), Hex("ff6b6b"));
            }
            // The cathode lead runs from the tank side to the battery's negative side at x=-0.5.
            Lead(_elAl, new Vector3(-1.6f, -0.6f, 0), new Vector3(-0.5f, 1.25f, 0), Hex("74c0fc"));
            Tag3D(_elAl, "কার্বন অ্যানোড (+)", new Vector3(0, 0.55f, -0.7f), Hex("ffc9c9"), 1.6f, "Anode Label");
            Tag3D(_elAl, "ক্যাথোড (-): গ্রাফাইটের আস্তরণ", new Vector3(0, -1.85f, -0.7f), Hex("a5d8ff"), 1.6f, "Cathode Label");
            // Starts empty; ElectroUI fills it with the furnace temperature and colours it by melt
            // state.
            _elTempL = Tag3D(_elAl, "", new Vector3(2.1f, -0.3f, -0.7f), Hex("ffd8a8"), 2f, "Temperature");
            _elO2 = Bubbles(_elAl, "O2", CnGrains, 0.05f, Hex("e7f5ff", 0.8f));

            // কপার বিশোধন
            _elCu = Node("Copper Cell", _elRoot, false).transform;
            var granule = Beaker(_elCu, "Beaker", new Vector3(0, -1.62f, 0), 1.4f, 2.4f, 0.8f);
            Tint(granule.liquid, Hex("228be6", 0.5f));
            _elAnodeCu = Box(_elCu, "Impure Copper Anode", new Vector3(0.8f, -0.4f, 0), new Vector3(0.35f, 2.2f, 0.7f), Hex("a0522d")).transform;
            _elCathodeCu = Box(_elCu, "Pure Copper Cathode", new Vector3(-0.8f, -0.4f, 0), new Vector3(0.08f, 2.2f, 0.7f),
                Hex("e8743b"), Hex("e8743b") * 0.1f).transform;
            Lead(_elCu, new Vector3(0.8f, 0.7f, 0), new Vector3(0.5f, 1.25f, 0), Hex("ff6b6b"));
            Lead(_elCu, new Vector3(-0.8f, 0.7f, 0), new Vector3(-0.5f, 1.25f, 0), Hex("74c0fc"));
            Tag3D(_elCu, "অবিশুদ্ধ কপার (+)", new Vector3(1.75f, 0.3f, 0), Hex("ffc9c9"), 1.6f, "Anode Label");
            Tag3D(_elCu, "বিশুদ্ধ কপার (-)", new Vector3(-1.75f, 0.3f, 0), Hex("a5d8ff"), 1.6f, "Cathode Label");
            // Ten anode-mud orbs start at the origin; UpdateElectro places them and switches them
            // on as progress grows.
            for (int i = 0; i < 10; i++)
                _elSludge.Add(Orb(_elCu, "Anode Mud " + (i + 1), Vector3.zero, 0.05f, Hex("495057")).transform);

            // প্রলেপ
            _elPlate = Node("Plating Key", _elCu, false).transform;
            _elPlate.localPosition = new Vector3(-0.8f, -0.6f, 0);
            _elKeyParts.Add(Ring(_elPlate, "Key Bow", 0.22f, 0.05f, Hex("adb5bd")).GetComponent<MeshRenderer>());
            // Finding the ring by name requires Ring to create a child called "Key Bow" under the
            // key.
            _elPlate.Find("Key Bow").localRotation = Quaternion.Euler(90, 0, 0);
            _elPlate.Find("Key Bow").localPosition = new Vector3(0, 0.55f, 0);
            _elKeyParts.Add(Box(_elPlate, "Key Shaft", new Vector3(0, -0.05f, 0), new Vector3(0.09f, 1.0f, 0.06f), Hex("adb5bd")));
            _elKeyParts.Add(Box(_elPlate, "Key Bit 1", new Vector3(0.09f, -0.45f, 0), new Vector3(0.12f, 0.08f, 0.06f), Hex("adb5bd")));
            _elKeyParts.Add(Box(_elPlate, "Key Bit 2", new Vector3(0.08f, -0.3f, 0), new Vector3(0.1f, 0.07f, 0.06f), Hex("adb5bd")));
            // `_elKey` and `_elPlate` are the same transform; UpdateElectro rocks it while
            // plating.
            _elKey = _elPlate;

            // Sixteen ions, each with a random starting phase k, a height y in [-1.4,0.4], a depth
            // z in [-0.3,0.3] and a speed in [0.25,0.4]. UpdateElectro uses these to move them.
            for (int i = 0; i < 16; i++)
            {
                var ion = Orb(_elRoot, "Ion " + (i + 1), Vector3.zero, 0.06f, Hex("4dabf7"), Hex("4dabf7") * 0.6f);
                _elIons.Add(new Ion
                {
                    t = ion.transform,
                    k = Random.value,
                    y = Random.Range(-1.4f, 0.4f),
                    z = Random.Range(-0.3f, 0.3f),
                    speed = Random.Range(0.25f, 0.4f)
                });
            }
            _elTitle = Label(_elRoot, "", CLabel, 3.4f, "Name Label");
            _elTitle.transform.localPosition = new Vector3(0, 2.3f, 0);
            _result3D = ResultLabel(_elRoot, 1.95f, 9f);
        }

        /// <summary>
        /// Mode pills, the aluminium-only cryolite switch and temperature slider, the power switch,
        /// a reading card, a note and a quiz. Each callback marks its guide step with Done before
        /// changing state.
        /// </summary>
        private void BuildElectroControls(Transform content)
        {
            var panel = VBox(content, 10f, "Electro Panel");

            // Changing mode goes through ElectroRestart, so power is switched off and progress
            // restarts from zero.
            _elModes = PillFlow(panel, "Mode Buttons", 3, 1, 15f, i =>
            {
                Done("e_mode");
                _elMode = i;
                ElectroRestart();
            });
            // Labels the three pills from the first three entries of MineralContent.EModes.
            for (int i = 0; i < 3; i++) SetPillText(_elModes[i], MineralContent.EModes[i]);

            _elAlBox = VBox(panel, 8f, "Aluminium Box");
            // Toggling cryolite refreshes the display but keeps the current power state and
            // progress.
            _elCryo = Switch(_elAlBox, "ক্রায়োলাইট মেশান", () =>
            {
                Done("e_cryo");
                _elCryoOn = !_elCryoOn;
                SetSwitch(_elCryo, _elCryoOn);
                ElectroUI();
            });
            // The slider range is 600 to 2200, and the value is rounded to the nearest 10: 1234
            // becomes 123.4, rounds to 123, and gives 1230.
            _elTempT = SliderRow(_elAlBox, "চুল্লির তাপমাত্রা", out _elTempS, 600f, 2200f, Hex("ff922b"), v =>
            {
                Done("e_temp");
                _elTemp = Mathf.Round(v / 10f) * 10f;
                ElectroUI();
            });

            // In mode 0 below the melting point, power still turns on and a warning note appears.
            // UpdateElectro's flow test also requires ElMolten, so no progress is made.
            _elPower = Switch(panel, "বিদ্যুৎ চালু করুন", () =>
            {
                Done("e_power");
                _elOn = !_elOn;
                SetSwitch(_elPower, _elOn);
                if (_elOn && _elMode == 0 && !ElMolten)
                    Note(_elMsg, "মিশ্রণ এখনো কঠিন! কঠিন অবস্থায় আয়ন চলতে পারে না, তাই বিদ্যুৎ প্রবাহিত হচ্ছে না। আগে গলান।", 2);
                ElectroUI();
            });

            var read = Card(panel, "Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(read, "কী ঘটছে", "অ্যানোড + · ক্যাথোড -");
            _elRead = InfoText(read, "", 16f, CInk, "Values");
            NoteCard(panel, out _elMsg);

            _elAsk = MakeAsk(panel, "Electro Ask", MineralContent.EQuiz);
            Pause(panel);
            // Registers the panel under the current Part index, matching `_panes[Part]` in
            // BuildElectroInfo.
            _ctrlRoots[Part] = panel.gameObject;
        }

        private void BuildElectroInfo(Transform content)
        {
            var p = VBox(content, 12f, "Electro Info");
            InfoHeader(p, "তড়িৎ বিশ্লেষণ", MineralContent.PartTags[3], "বিদ্যুৎ দিয়ে ধাতু আলাদা করা");
            var intro = InfoBlock(p, "Intro");
            InfoText(intro, "গলিত বা দ্রবীভূত আয়নিক যৌগে বিদ্যুৎ চালালে ধনাত্মক ধাতব আয়ন <b>ক্যাথোডে</b> (ঋণাত্মক প্রান্ত) গিয়ে ইলেকট্রন নিয়ে ধাতু হয়, আর ঋণাত্মক আয়ন <b>অ্যানোডে</b> ইলেকট্রন ছেড়ে দেয়। এভাবে সক্রিয় ধাতু নিষ্কাশন, অবিশুদ্ধ ধাতু বিশোধন আর ধাতুর প্রলেপ দেওয়া হয়।", 18f, CInk, "Body");
            var eqs = Block(p, "Equations", "কপার বিশোধনের বিক্রিয়া");
            InfoText(eqs, "অ্যানোডে: Cu(s) → Cu<sup>2+</sup> + 2e<sup>-</sup><br>ক্যাথোডে: Cu<sup>2+</sup> + 2e<sup>-</sup> → Cu(s)<br>অ্যানোডের অপদ্রব্য নিচে জমে অ্যানোড মাড হয়।", 16f, CStageInk, "Text");
            PointCards(p, MineralContent.EPoints);
            ExampleCards(p, MineralContent.EExamples);
            _panes[Part] = p.gameObject;
        }

        /// <summary>
        /// Sets the slider without notification, so its callback does not run and mark the "e_temp"
        /// guide step done. ElectroRestart then redraws everything.
        /// </summary>
        private void ResetElectro()
        {
            AskReset(_elAsk);
            _elMode = 0;
            _elTemp = 1000f;
            if (_elTempS) _elTempS.SetValueWithoutNotify(_elTemp);
            _elCryoOn = false;
            SetSwitch(_elCryo, false);
            ElectroRestart();
        }

        /// <summary>
        /// Clearing `_elWon` lets the completion message and effects fire again on the next full
        /// run.
        /// </summary>
        private void ElectroRestart()
        {
            _elOn = false;
            _elK = 0f;
            _elWon = false;
            SetSwitch(_elPower, false);
            Note(_elMsg, "", 0);
            ElectroUI();
        }

        /// <summary>
        /// Refreshes pill states, visibility, labels, the reading text and the tip from current
        /// state. It is called from callbacks, restart, and UpdateElectro at each 5% of progress.
        /// </summary>
        private void ElectroUI()
        {
            if (_elModes != null)
                for (int i = 0; i < 3; i++) SetPillOn(_elModes[i], i == _elMode);
            // Mode 0 shows only the aluminium cell and its controls. Modes 1 and 2 share the
            // copper cell: mode 1 shows the pure cathode, and mode 2 shows the key in its place.
            if (_elAl) _elAl.gameObject.SetActive(_elMode == 0);
            if (_elCu) _elCu.gameObject.SetActive(_elMode != 0);
            if (_elAlBox) _elAlBox.gameObject.SetActive(_elMode == 0);
            if (_elAnodeCu) _elAnodeCu.gameObject.SetActive(true);
            if (_elCathodeCu) _elCathodeCu.gameObject.SetActive(_elMode == 1);
            if (_elPlate) _elPlate.gameObject.SetActive(_elMode == 2);

            SetText(_elTempT, MineralContent.Bn(Mathf.RoundToInt(_elTemp)) + "°C");
            SetLabel(_elTempL, MineralContent.Bn(Mathf.RoundToInt(_elTemp)) + "°C", ElMolten ? Hex("ffd8a8") : Hex("a5d8ff"));
            var titles = new[] { "অ্যালুমিনিয়াম নিষ্কাশন", "কপার বিশোধন", "চাবিতে কপারের প্রলেপ" };
            SetLabel(_elTitle, titles[_elMode], CLabel);

            // Progress as a whole percentage. In mode 1 the remaining anode is 100 - pct*6/10
            // using integer division, so pct 55 gives 100-33=67 and pct 100 gives 40.
            int pct = Mathf.RoundToInt(_elK * 100f);
            if (_elMode == 0)
                SetText(_elRead, "গলনাঙ্ক: <b>" + (_elCryoOn ? "৯০০°C (ক্রায়োলাইটসহ)" : "২০৫০°C (শুধু Al<sub>2</sub>O<sub>3</sub>)") + "</b><br>অবস্থা: " +
                    (ElMolten ? "গলিত, Al<sup>3+</sup> ও O<sup>2-</sup> আয়ন মুক্ত" : "কঠিন, আয়ন নড়তে পারে না") +
                    "<br>উৎপন্ন Al: <b>" + MineralContent.Bn(pct) + "%</b>" + (_elOn && ElMolten ? "<br>অ্যানোডে O<sub>2</sub> বুদবুদ, ক্যাথোডে গলিত Al" : ""));
            else if (_elMode == 1)
                SetText(_elRead, "অ্যানোড (অবিশুদ্ধ, ৯৮%): <b>" + MineralContent.Bn(100 - pct * 6 / 10) + "%</b> বাকি" +
                    "<br>ক্যাথোডে জমা বিশুদ্ধ কপার (৯৯.৯%): <b>" + MineralContent.Bn(pct) + "%</b>" +
                    "<br>তড়িৎ বিশ্লেষ্য: CuSO<sub>4</sub> দ্রবণ");
            else
                SetText(_elRead, "অ্যানোড: কপার দণ্ড · ক্যাথোড: লোহার চাবি" +
                    "<br>প্রলেপ: <b>" + MineralContent.Bn(pct) + "%</b>" +
                    "<br>Cu → Cu<sup>2+</sup> + 2e<sup>-</sup>; Cu<sup>2+</sup> + 2e<sup>-</sup> → Cu (চাবির গায়ে)");

            // All three tips are built on every call and one is picked by `_elMode`, so the mode
            // must be 0, 1 or 2.
            var tips = new[] {
                ElMolten ? (_elOn ? "Al<sup>3+</sup> ক্যাথোডে ইলেকট্রন নিয়ে গলিত Al হয়ে তলায় জমছে।" : "মিশ্রণ গলেছে। এবার বিদ্যুৎ চালু করুন।") : "তাপমাত্রা বাড়ান, নাকি ক্রায়োলাইট মেশাবেন?",
                _elOn ? "অ্যানোডের Cu, Cu<sup>2+</sup> হয়ে দ্রবণে যাচ্ছে, ক্যাথোডে বিশুদ্ধ কপার জমছে।" : "বিদ্যুৎ চালু করলে আয়নের চলাচল দেখবেন।",
                _elOn ? "চাবিতে ধীরে ধীরে কপারের প্রলেপ পড়ছে।" : "চাবিটি ঋণাত্মক প্রান্তে (ক্যাথোড) যুক্ত।"
            };
            ShowTip(tips[_elMode]);
            UpdateBadge();
        }

        /// <summary>
        /// Current flows only with power on, and in mode 0 only when the mix is molten. While
        /// flowing, `_elK` rises by dt/14, so 0 to 1 takes 14 seconds of flow. After that, the cell
        /// parts for the current mode and the ions are moved from `_elK`.
        /// </summary>
        private void UpdateElectro(float dt, float raw)
        {
            float t = Time.time;
            bool flow = _elOn && (_elMode != 0 || ElMolten);

            if (flow && dt > 0f && _elK < 1f)
            {
                _elK = Mathf.Min(1f, _elK + dt / 14f);
                // `_elWon` makes the completion note, flash and celebration happen once per run.
                if (_elK >= 1f && !_elWon)
                {
                    _elWon = true;
                    var msgs = new[] {
                        "<b>অ্যালুমিনিয়াম তৈরি!</b> " + (_elCryoOn ? "ক্রায়োলাইট থাকায় মাত্র ৯০০°C-এই কাজ হলো, খরচ অনেক কম।" : "তবে ২০৫০°C তাপমাত্রা রাখা খুব ব্যয়বহুল; ক্রায়োলাইট মিশিয়ে আবার চেষ্টা করুন।"),
                        "<b>বিশোধন সম্পন্ন!</b> ক্যাথোডে ৯৯.৯% বিশুদ্ধ কপার, অ্যানোডের অপদ্রব্য তলায় জমেছে।",
                        "<b>প্রলেপ সম্পন্ন!</b> লোহার চাবি এখন কপারে ঢাকা, তাই সহজে মরিচা ধরবে না।"
                    };
                    Note(_elMsg, msgs[_elMode], 1);
                    var results = new[] { "2Al<sup>3+</sup> + 6e<sup>-</sup> → 2Al", "Cu<sup>2+</sup> + 2e<sup>-</sup> → Cu", "ইলেকট্রোপ্লেটিং সম্পন্ন" };
                    ShowFlash(results[_elMode], "ক্যাথোডে বিজারণ", 2.4f);
                    // Mode 0 without cryolite completes but gets no celebration.
                    if (_elMode != 0 || _elCryoOn) Celebrate(new Vector3(0f, -0.5f, 0f));
                }
                // Redraws the UI only when progress crosses a multiple of 0.05. For example, going
                // from 0.049 to 0.0504 changes floor(k*20) from 0 to 1.
                if (Mathf.FloorToInt(_elK * 20f) != Mathf.FloorToInt((_elK - dt / 14f) * 20f)) ElectroUI();
            }

            if (_elMode == 0)
            {
                bool molten = ElMolten;
                if (_elSolid) _elSolid.gameObject.SetActive(!molten);
                if (_elMelt) _elMelt.gameObject.SetActive(molten);
                if (_elMeltR && molten)
                    Tint(_elMeltR, Hex("ff922b"), Hex("ff922b") * (0.6f + 0.2f * Mathf.Sin(t * 3f)));
                if (_elPool)
                {
                    // Pool height grows from 0.04 to 0.36. Its centre is set at -1.5 + h/2, which
                    // keeps the bottom edge at -1.5.
                    float h = 0.04f + 0.32f * _elK;
                    _elPool.localScale = new Vector3(2.7f, h, 0.02f);
                    _elPool.localPosition = new Vector3(0, -1.5f + h * 0.5f, -0.7f);
                }
                StepBubbles(_elO2, flow, new Vector3(0, -0.65f, -0.7f), 0.7f, 0.6f, dt);
            }
            else
            {
                float k = _elK;
                if (_elAnodeCu)
                {
                    // The anode thins from 0.35 to 0.14 over a full refining run, but only to
                    // 0.245 when plating, since k is halved. Shifting by half the lost width keeps
                    // the outer face fixed at x=0.975.
                    float w = Mathf.Lerp(0.35f, 0.14f, _elMode == 1 ? k : k * 0.5f);
                    _elAnodeCu.localScale = new Vector3(w, 2.2f, 0.7f);
                    _elAnodeCu.localPosition = new Vector3(0.8f + (0.35f - w) * 0.5f, -0.4f, 0f);
                }
                if (_elCathodeCu)
                {
                    // The cathode widens from 0.08 to 0.30, and its centre moves left by half the
                    // growth, so the inner face stays at x=-0.76.
                    float w = Mathf.Lerp(0.08f, 0.30f, k);
                    _elCathodeCu.localScale = new Vector3(w, 2.2f, 0.7f);
                    _elCathodeCu.localPosition = new Vector3(-0.8f - (w - 0.08f) * 0.5f, -0.4f, 0f);
                }
                for (int i = 0; i < _elSludge.Count; i++)
                {
                    var d = _elSludge[i];
                    if (!d) continue;
                    // Orb i appears in mode 1 once k exceeds i*0.08, so orb 9 needs k>0.72. They
                    // form rows of five with a scattered depth: i=7 sits at x=0.81, y=-1.5 and
                    // z=((21%5)-2)*0.1=-0.1.
                    bool on = _elMode == 1 && k > i * 0.08f;
                    d.gameObject.SetActive(on);
                    d.localPosition = new Vector3(0.65f + i % 5 * 0.08f, -1.55f + (i / 5) * 0.05f, (i * 3 % 5 - 2) * 0.1f);
                }
                // The key shifts from grey to copper colour as progress goes from 0 to 1. This
                // also runs in mode 1, where the key is hidden.
                var col = Color.Lerp(Hex("adb5bd"), Hex("e8743b"), k);
                foreach (var part in _elKeyParts)
                    if (part) Tint(part, col, col * 0.08f);
                if (_elKey) _elKey.localRotation = Quaternion.Euler(0f, Wave(t, 0.6f, 20f), 0f);
            }

            // Ions are shown only while current flows, and SetActive is called only when the state
            // changes. Each phase k wraps at 1. In mode 0 an ion keeps a fixed x, taken from z
            // mapped from [-0.3,0.3] to [-1.2,1.2], and sinks from y=-0.4 to -1.4. In the copper
            // modes ions travel from x=0.6 to x=-0.65, at height y*0.8-0.2, which lies in
            // [-1.32,0.12].
            foreach (var ion in _elIons)
            {
                if (!ion.t) continue;
                bool show = flow;
                if (ion.t.gameObject.activeSelf != show) ion.t.gameObject.SetActive(show);
                if (!show) continue;
                ion.k = (ion.k + dt * ion.speed) % 1f;
                Vector3 p;
                if (_elMode == 0)
                    p = new Vector3(Mathf.Lerp(-1.2f, 1.2f, (ion.z + 0.3f) / 0.6f), Mathf.Lerp(-0.4f, -1.4f, ion.k), -0.75f);
                else
                    p = new Vector3(Mathf.Lerp(0.6f, -0.65f, ion.k), ion.y * 0.8f - 0.2f, ion.z);
                ion.t.localPosition = p;
            }
        }

        /// <summary>
        /// Mode name, power state and progress percentage, joined for the badge.
        /// </summary>
        private string ElectroBadge()
        {
            return MineralContent.EModes[_elMode] + " · " + (_elOn ? "বিদ্যুৎ চালু" : "বিদ্যুৎ বন্ধ") + " · " + MineralContent.Bn(Mathf.RoundToInt(_elK * 100f)) + "%";
        }

        /// <summary>
        /// Gives one hint in order: melt the mix in mode 0, turn the power on, then after
        /// completion try another mode, and finally answer the quiz. Otherwise it sends "none".
        /// </summary>
        private void ElectroGuide()
        {
            if (_elMode == 0 && !ElMolten)
            {
                // Once the temperature or cryolite has been touched, the melt hint switches to its
                // second wording, still pointing at both the slider and the cryolite row.
                Hint((_gDone.Contains("e_temp") || _gDone.Contains("e_cryo")) ? "e_melt2" : "e_melt", null,
                    _elTempS ? _elTempS.transform as RectTransform : null, RowOf(_elCryo));
                return;
            }
            if (!_elOn)
            {
                Hint("e_power*", null, RowOf(_elPower));
                return;
            }
            if (_elK >= 1f && !_gDone.Contains("e_mode"))
            {
                Hint("e_mode", null, FlowOf(_elModes));
                return;
            }
            if (_elK >= 1f && !AskGuide(_elAsk))
            {
                Hint("none");
                return;
            }
            Hint("none");
        }

        // -------------------- স্পার্ক --------------------

        private Material SparkMat { get { return Unlit("spark_white", Color.white, true, GlowTex, true); } }

        /// <summary>
        /// Creates SparkCount hidden quads that share one mesh and the spark material, with shadows
        /// off. Each is added to `_billboards` and to the spark pool.
        /// </summary>
        private void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var o = Node("Spark", _sparkRoot, false);
                var mf = Get<MeshFilter>(o);
                var mr = Get<MeshRenderer>(o);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                o.SetActive(false);
                _billboards.Add(o.transform);
                _sparks.Add(new Spark { t = o.transform, r = mr });
            }
        }

        /// <summary>
        /// Reuses pool entries in turn through `_sparkNext`, so when all are busy the oldest is
        /// overwritten. Nothing happens with an empty pool or outside play mode. Life is at least
        /// 0.05, and both life and max are set so the fade ratio starts at 1.
        /// </summary>
        private void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var sp = _sparks[_sparkNext];
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            sp.t.gameObject.SetActive(true);
            sp.t.localPosition = local;
            sp.t.localScale = Vector3.one * size;
            sp.v = vel;
            sp.c = c;
            sp.size = size;
            sp.life = sp.max = Mathf.Max(0.05f, life);
            sp.drag = drag;
            TintColor(sp.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>
        /// Sends n sparks in random directions at 40% to 100% of speed, each living 60% to 100% of
        /// the given life.
        /// </summary>
        private void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
                Spawn(local, Random.onUnitSphere * (speed * Random.Range(0.4f, 1f)), c, size, life * Random.Range(0.6f, 1f));
        }

        /// <summary>
        /// Counts down each live spark, hides it when its life runs out, and moves it. Drag is
        /// raised to dt*60 so slowing stays even across frame rates: at 60 fps the speed is
        /// multiplied by 0.96 once, and at 30 fps by 0.96²≈0.92. Size falls to 40% and alpha fades
        /// as life/max goes to 0.
        /// </summary>
        private void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                float f = s.life / s.max;
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * f));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(f * glowStrength)));
            }
        }

        /// <summary>
        /// Zero life makes StepSparks skip every spark until Spawn reuses it; `_sparkNext` keeps
        /// its place.
        /// </summary>
        private void ClearSparks()
        {
            foreach (var s in _sparks)
            {
                s.life = 0f;
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }
    }
}
