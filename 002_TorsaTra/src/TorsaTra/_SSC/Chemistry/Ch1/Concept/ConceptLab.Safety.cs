/*
 * Runs two parts of the concept lab: a stepped research activity in which NH4Cl is dissolved in
 * water while a thermometer falls, and a safety part in which protective gear is put on a 3D
 * student figure. Each part has the same set of methods. Builders create the 3D stage and the UI
 * panels. A UI method repaints every widget from the part's state fields. An update method
 * animates the scene from a frame delta, and Badge and Guide methods feed the status badge and the
 * hint system. Input handlers change the _rs* or _sf* state first and then call the UI method, so
 * the visuals always follow the state.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab : MonoBehaviour
    {
        // ====================================================== গবেষণা ======
        private void ResearchUI()
        {
            // Colours the step list: the current step gets the accent colour, earlier steps get
            // dark green and later steps are almost transparent. The _rsStepText list must have at
            // least as many entries as _rsStepBg.
            for (int i = 0; i < _rsStepBg.Count; i++)
            {
                if (_rsStepBg[i])
                    _rsStepBg[i].color = i == _rsStep ? CAccentSoft : i < _rsStep ? Hex("17301f") : new Color(1, 1, 1, .03f);
                if (_rsStepText[i])
                    _rsStepText[i].color = i == _rsStep ? Color.white : i < _rsStep ? CGood : CMuted;
            }

            // The body text comes from StepBody at the current step index. On step 3 it also shows
            // the running total, Grams[_rsAdds], which holds the cumulative amount dissolved after
            // _rsAdds additions.
            string body = ConceptContent.StepBody[_rsStep];
            if (_rsStep == 3)
                body += $"<br><size=85%>মোট দ্রবীভূত: <b>{ConceptContent.Bn(ConceptContent.Grams[_rsAdds])} গ্রাম</b> · পানি ২৫০ মিলি</size>";
            SetText(_rsBody, body);

            // At most one input box is visible at a time: the guess box on step 1, the kit box on
            // step 2 and the add box on step 3. Steps 0 and 4 onward show none.
            if (_rsGuessBox) _rsGuessBox.gameObject.SetActive(_rsStep == 1);
            if (_rsKitBox) _rsKitBox.gameObject.SetActive(_rsStep == 2);
            if (_rsAddBox) _rsAddBox.gameObject.SetActive(_rsStep == 3);

            if (_rsGuess != null)
                for (int i = 0; i < _rsGuess.Count; i++) SetPillOn(_rsGuess[i], i == _rsGuessed);
            if (_rsKit != null)
                for (int i = 0; i < _rsKit.Count; i++)
                {
                    // The wrong-colour override must come after SetPillOn, which sets the normal
                    // fill. A picked item that KitNeeded marks false is repainted so the choice
                    // shows as wrong.
                    SetPillOn(_rsKit[i], _rsPicked.Contains(i));
                    if (_rsPicked.Contains(i) && !ConceptContent.KitNeeded[i]) _rsKit[i].fill.color = CWrong;
                }

            // _rsAddT below zero means no pour is running. With five Grams entries, finished
            // becomes true only once _rsAdds is 4 and the last pour animation has ended.
            bool finished = _rsAdds >= ConceptContent.Grams.Length - 1 && _rsAddT < 0;
            if (_rsNext != null)
            {
                // Next is shown on steps 0 to 2, and on step 3 only after all data is collected.
                // It stays disabled on step 1 until a guess exists and on step 2 until the chosen
                // kit is ready.
                _rsNext.button.gameObject.SetActive(_rsStep <= 2 || (_rsStep == 3 && finished));
                SetPillDisabled(_rsNext, (_rsStep == 1 && _rsGuessed < 0) || (_rsStep == 2 && !ResearchKitReady()));
            }
            // Add is blocked while a pour animates, so _rsAdds cannot move ahead of the
            // temperature it is waiting for.
            SetPillDisabled(_rsAdd, _rsAddT >= 0 || _rsAdds >= ConceptContent.Grams.Length - 1);

            // The question card appears from step 4 onward. Before that, any leftover answer
            // message is hidden through its parent.
            if (_rsAsk != null && _rsAsk.card) _rsAsk.card.gameObject.SetActive(_rsStep >= 4);
            if (_rsAsk != null && _rsAsk.msg && _rsStep < 4) _rsAsk.msg.transform.parent.gameObject.SetActive(false);

            for (int i = 0; i < _rsKit3D.Count; i++)
                if (_rsKit3D[i])
                {
                    // The 3D kit shows only the needed items from step 3 onward and exactly the
                    // picked items on step 2. Before that it shows items 0 and 1.
                    bool show = _rsStep >= 3 ? ConceptContent.KitNeeded[i]
                              : _rsStep == 2 ? _rsPicked.Contains(i)
                              : i == 0 || i == 1;
                    _rsKit3D[i].gameObject.SetActive(show);
                }

            // Row i holds Temps[i] and starts at 1. A row is revealed once its addition is
            // complete. With _rsAdds at 2 and a pour still running, row 1 shows its temperature
            // and row 2 still reads "?".
            if (_rsTable != null)
                for (int i = 1; i < _rsTable.Count; i++)
                {
                    bool done = i < _rsAdds || (i == _rsAdds && _rsAddT < 0);
                    SetText(_rsTable[i][1], done ? ConceptContent.Bn(ConceptContent.Temps[i]) + "°C" : "?");
                    _rsTable[i][1].color = done ? CGood : CMuted;
                }

            // The scale reads 5 from step 3 onward and 0 before.
            SetLabel(_rsScale, ConceptContent.Bn(_rsStep >= 3 ? 5f : 0f, 1) + " গ্রাম", Hex("63e6be"));
            SetLabel(_rsTitle, $"ধাপ {ConceptContent.Bn(_rsStep + 1)} · {ConceptContent.Steps[_rsStep]}", CLabel);
            if (_rsThermo != null)
            {
                SetLabel(_rsThermo.label, ConceptContent.Bn(_rsTemp, 1) + "°C", Hex("ffd6e2"));
            }
            // The thermometer tip appears only from step 3; an empty string clears it on earlier
            // steps.
            ShowTip(_rsStep >= 3
                ? $"থার্মোমিটার: <b>{ConceptContent.Bn(_rsTemp, 1)}°C</b> · NH<sub>4</sub>Cl: <b>{ConceptContent.Bn(ConceptContent.Grams[_rsAdds])} গ্রাম</b>"
                : "");
            UpdateBadge();
        }

        /// <summary>
        /// The target temperature for the current pour is Temps[_rsAdds]. The pour branch runs only
        /// while _rsAddT is set and dt is positive, so a zero delta freezes the crystals, the rod
        /// and the cooling.
        /// </summary>
        private void UpdateResearch(float dt, float raw)
        {
            float t = Time.time;
            float target = ConceptContent.Temps[_rsAdds];

            // --- নুন ঢালা চলছে -------------------------------------------
            if (_rsAddT >= 0 && dt > 0)
            {
                // _rsAddT is the elapsed pour time. Crystals fall at 2.2 units per second, start
                // shrinking at 1.1 s and disappear at 2.3 s. For example, at 1.7 s a crystal's
                // scale is 0.12 × (1 − 0.6/1.2) = 0.06.
                _rsAddT += dt;

                // স্ফটিক একটার পর একটা পড়ে গলে যায়
                for (int i = 0; i < _rsCrystals.Count; i++)
                {
                    var c = _rsCrystals[i];
                    if (!c.gameObject.activeSelf) continue;
                    var p = c.localPosition;
                    // Crystals are clamped at a fixed local height so they rest on the bottom
                    // instead of passing through it.
                    float bottom = -1.6532121f;
                    p.y = Mathf.Max(bottom, p.y - dt * 2.2f);
                    c.localPosition = p;
                    c.Rotate(dt * 90f, dt * 60f, 0);
                    if (_rsAddT > 1.1f) c.localScale = Vector3.one * Mathf.Max(0.001f, 0.12f * (1f - (_rsAddT - 1.1f) / 1.2f));
                    if (_rsAddT > 2.3f) c.gameObject.SetActive(false);
                }

                // কাচদণ্ড নেড়ে মেশানো
                if (_rsRod)
                {
                    // The rod circles an ellipse of 0.35 by 0.25 at 6 radians per second and tilts
                    // up to 8 degrees in step with its position.
                    float wob = t * 6f;
                    _rsRod.localPosition = new Vector3(Mathf.Cos(wob) * 0.35f, -0.6f, Mathf.Sin(wob) * 0.25f);
                    _rsRod.localRotation = Quaternion.Euler(Mathf.Sin(wob) * 8f, 0, Mathf.Cos(wob) * 8f);
                }

                // তাপমান নামে, থেমে যায় লক্ষ্য তাপমানে
                if (_rsAddT > 1.1f) _rsTemp = Mathf.MoveTowards(_rsTemp, target, dt * 3.2f);
                // MoveTowards lands exactly on the target, so Approximately is reliable here. The
                // pour also waits a minimum of 2.6 s. A 4-degree drop at 3.2 °C per second
                // finishes about 2.35 s in, but the pour still holds until 2.6 s.
                if (_rsAddT > 2.6f && Mathf.Approximately(_rsTemp, target))
                {
                    // Setting the time back to −1 ends the pour. ResearchUI then reveals the new
                    // table value and re-enables Add or Next.
                    _rsAddT = -1f;
                    Note(_rsMsg, $"তাপমাত্রা মাপা হলো: <b>{ConceptContent.Bn(ConceptContent.Grams[_rsAdds])} গ্রামে {ConceptContent.Bn(ConceptContent.Temps[_rsAdds])}°C</b>। টেবিলে লেখা হয়েছে।", 1);
                    if (_rsAdds >= ConceptContent.Grams.Length - 1)
                        ShowFlash("সব তথ্য সংগ্রহ শেষ", "এবার পরের ধাপে বিশ্লেষণ করুন", 2.8f);
                    ResearchUI();
                }
                // তাপমান চলার সময় শুধু সংখ্যাটা আপডেট হয় — প্রতি ফ্রেমে নয়
                if (_rsThermo != null && Time.frameCount % 6 == 0)
                    SetLabel(_rsThermo.label, ConceptContent.Bn(_rsTemp, 1) + "°C", Hex("ffd6e2"));
            }
            else if (_rsRod)
            {
                // When no pour is running, the rod eases back to its resting pose by a fraction of
                // raw × 3 per call. This uses raw rather than dt.
                _rsRod.localPosition = Vector3.Lerp(_rsRod.localPosition, new Vector3(-0.35f, -0.6f, 0), raw * 3f);
                _rsRod.localRotation = Quaternion.Slerp(_rsRod.localRotation, Quaternion.Euler(0, 0, 12), raw * 3f);
            }

            // The thermometer model is updated on every call, while its text label is refreshed
            // only every sixth frame during a pour.
            _rsThermo?.Set(_rsTemp);

            // তাপমাত্রা কমলে পাত্র ঠান্ডা হয়
            float cold = Mathf.InverseLerp(RoomTemp, 10f, _rsTemp);
            // cold is 0 at RoomTemp and 1 at 10 °C or below, clamped by InverseLerp. At full cold
            // the frost alpha shimmers between 0.40 and 0.55. The same value sets how many
            // condensation drops appear from step 3 onward.
            if (_rsFrostR)
                TintColor(_rsFrostR, new Color(0.45f, 0.75f, 1f, 0.05f + 0.5f * cold * (0.85f + 0.15f * Mathf.Sin(t * 2f))));
            if (_rsBeaker != null)
            {
                // The liquid blends from the water colour towards pale blue, and its emission
                // grows with the same cold factor.
                Tint(_rsBeaker.liquid, Color.Lerp(CWater, Hex("a5d8ff", 0.5f), cold), Hex("74c0fc") * (0.25f * cold));
            }

            // ফোঁটা ফোঁটা ঘনীভবন পাত্রের বাইরের দেওয়ালে
            for (int i = 0; i < _rsDrops.Count; i++)
                if (_rsDrops[i])
                    _rsDrops[i].gameObject.SetActive(_rsStep >= 3 && cold > (i + 1f) / (_rsDrops.Count + 2f));
        }

        /// <summary>
        /// Shows the current step as a 1-based number out of the total number of steps.
        /// </summary>
        private string ResearchBadge()
        {
            return $"গবেষণা · ধাপ {ConceptContent.Bn(_rsStep + 1)}/{ConceptContent.Bn(ConceptContent.Steps.Length)}";
        }

        /// <summary>
        /// Picks a hint key from the current step and its state. From step 4 onward the question
        /// guide takes over, and the "none" hint is used only when that guide has nothing to show.
        /// </summary>
        private void ResearchGuide()
        {
            switch (_rsStep)
            {
                case 0: Hint("r_next0", new[] { _rsNext }); break;
                case 1: if (_rsGuessed < 0) Hint("r_guess", null, _rsGuessBox); else Hint("r_next1", new[] { _rsNext }); break;
                case 2: if (!ResearchKitReady()) Hint("r_kit*", null, _rsKitBox); else Hint("r_next2", new[] { _rsNext }); break;
                case 3:
                    // The key carries the number of additions made so far; after two additions it
                    // is "r_add2".
                    if (_rsAdds < ConceptContent.Grams.Length - 1) Hint("r_add" + _rsAdds, new[] { _rsAdd });
                    else Hint("r_next3", new[] { _rsNext });
                    break;
                default: if (!AskGuide(_rsAsk)) Hint("none"); break;
            }
        }

        // ====================================================== নিরাপত্তা ====
        private void ClearSafetyRefs()
        {
            // Drops every reference into the safety stage and controls. The gear and switch arrays
            // are assumed to hold five slots.
            _sfRoot = _sfFigure = null;
            for (int i = 0; i < 5; i++) { _sfGear[i] = null; _sfSwitch[i] = null; }
            _sfFumes.Clear();
            _sfRing = null; _sfTitle = null; _sfMeter = null; _sfAsk = null;
        }

        private void BuildSafetyStage()
        {
            // The stage is built under _view. Its eight fume orbs start at the origin because
            // UpdateSafety positions them on every frame.
            _sfRoot = Node("Safety Model", _view).transform;
            BenchTop(_sfRoot, new Vector3(2.3f, -0.55f, 0), new Vector3(2.6f, 0.16f, 1.6f));
            Box(_sfRoot, "Bench Leg", new Vector3(2.3f, -1.75f, 0), new Vector3(2.3f, 2.2f, 1.3f), Hex("1f2d52"));

            var flask = Part3D(_sfRoot, "Flask", FlaskMesh, GlassMat, new Vector3(2.0f, -0.47f, 0), new Vector3(0.7f, 0.95f, 0.7f), CGlassTint);
            Part3D(flask.transform, "Liquid", SphereMesh, LiquidMat, new Vector3(0, 0.16f, 0), new Vector3(0.8f, 0.3f, 0.8f), Hex("69db7c", 0.55f));

            for (int i = 0; i < 8; i++)
            {
                var f = Orb(_sfRoot, "Fume " + (i + 1), Vector3.zero, 0.09f, Hex("b2f2bb", 0.6f), Hex("69db7c") * 0.3f);
                _sfFumes.Add(f.transform);
            }

            // প্রাথমিক চিকিৎসার বাক্স + অগ্নিনির্বাপক যন্ত্র
            var kit = Box(_sfRoot, "First Aid Box", new Vector3(3.15f, -0.25f, 0.1f), new Vector3(0.6f, 0.45f, 0.35f), Hex("f8f9fa"));
            // The cross bars share the box's parent and sit at z −0.08. The box's front face is at
            // 0.1 − 0.175 = −0.075, so the bars lie just in front of it.
            Box(kit.transform.parent, "Cross H", new Vector3(3.15f, -0.25f, -0.08f), new Vector3(0.34f, 0.1f, 0.02f), Hex("e03131"));
            Box(kit.transform.parent, "Cross V", new Vector3(3.15f, -0.25f, -0.08f), new Vector3(0.1f, 0.34f, 0.02f), Hex("e03131"));
            Cyl(_sfRoot, "Extinguisher", new Vector3(3.6f, -2.2f, 0.4f), 0.22f, 1.1f, Hex("e03131"));
            Cyl(_sfRoot, "Extinguisher Top", new Vector3(3.6f, -1.55f, 0.4f), 0.09f, 0.22f, Hex("343a40"));

            _sfFigure = Node("Student", _sfRoot, false).transform;
            _sfFigure.localPosition = new Vector3(-1.2f, 0, 0);
            var skin = Hex("e8b38a");
            // মুখ
            Orb(_sfFigure, "Head", new Vector3(0, 1.55f, 0), 0.42f, skin);
            Orb(_sfFigure, "Hair", new Vector3(0, 1.72f, 0.06f), 0.4f, Hex("2b2b2b"));
            Orb(_sfFigure, "Eye L", new Vector3(-0.15f, 1.6f, -0.37f), 0.05f, Hex("212529"));
            Orb(_sfFigure, "Eye R", new Vector3(0.15f, 1.6f, -0.37f), 0.05f, Hex("212529"));
            // পোশাক
            Part3D(_sfFigure, "Torso", SphereMesh, SolidMat, new Vector3(0, 0.45f, 0), new Vector3(1.1f, 1.6f, 0.7f), Hex("4c6ef5"));
            Cyl(_sfFigure, "Leg L", new Vector3(-0.22f, -0.95f, 0), 0.15f, 1.5f, Hex("343a40"));
            Cyl(_sfFigure, "Leg R", new Vector3(0.22f, -0.95f, 0), 0.15f, 1.5f, Hex("343a40"));
            Cyl(_sfFigure, "Arm L", new Vector3(-0.68f, 0.45f, 0), 0.12f, 1.25f, Hex("4c6ef5")).transform.localRotation = Quaternion.Euler(0, 0, -12);
            Cyl(_sfFigure, "Arm R", new Vector3(0.68f, 0.45f, 0), 0.12f, 1.25f, Hex("4c6ef5")).transform.localRotation = Quaternion.Euler(0, 0, 12);
            Orb(_sfFigure, "Hand L", new Vector3(-0.82f, -0.2f, 0), 0.13f, skin);
            Orb(_sfFigure, "Hand R", new Vector3(0.82f, -0.2f, 0), 0.13f, skin);
            Orb(_sfFigure, "Foot L", new Vector3(-0.22f, -1.72f, -0.08f), 0.14f, skin);
            Orb(_sfFigure, "Foot R", new Vector3(0.22f, -1.72f, -0.08f), 0.14f, skin);

            // প্রতিটি সরঞ্জাম আলাদা অংশ — টগল করলে 3D তেই দেখা যায় কী পরা হলো
            var apron = Node("Apron", _sfFigure, false).transform;
            Part3D(apron, "Coat", SphereMesh, SolidMat, new Vector3(0, 0.35f, 0), new Vector3(1.22f, 1.9f, 0.8f), Hex("f8f9fa"));
            Cyl(apron, "Sleeve L", new Vector3(-0.68f, 0.45f, 0), 0.14f, 1.2f, Hex("f8f9fa")).transform.localRotation = Quaternion.Euler(0, 0, -12);
            Cyl(apron, "Sleeve R", new Vector3(0.68f, 0.45f, 0), 0.14f, 1.2f, Hex("f8f9fa")).transform.localRotation = Quaternion.Euler(0, 0, 12);
            _sfGear[0] = apron;

            var goggles = Node("Goggles", _sfFigure, false).transform;
            Part3D(goggles, "Lens L", SphereMesh, GlassMat, new Vector3(-0.15f, 1.6f, -0.38f), new Vector3(0.24f, 0.18f, 0.12f), Hex("74c0fc", 0.45f));
            Part3D(goggles, "Lens R", SphereMesh, GlassMat, new Vector3(0.15f, 1.6f, -0.38f), new Vector3(0.24f, 0.18f, 0.12f), Hex("74c0fc", 0.45f));
            Box(goggles, "Band", new Vector3(0, 1.6f, 0), new Vector3(0.88f, 0.06f, 0.82f), Hex("ffd43b"));
            _sfGear[1] = goggles;

            var gloves = Node("Gloves", _sfFigure, false).transform;
            Orb(gloves, "Glove L", new Vector3(-0.82f, -0.2f, 0), 0.16f, Hex("3bc9db"));
            Orb(gloves, "Glove R", new Vector3(0.82f, -0.2f, 0), 0.16f, Hex("3bc9db"));
            _sfGear[2] = gloves;

            var mask = Node("Mask", _sfFigure, false).transform;
            Box(mask, "Mask", new Vector3(0, 1.38f, -0.33f), new Vector3(0.42f, 0.24f, 0.12f), Hex("e9ecef"));
            _sfGear[3] = mask;

            var shoes = Node("Shoes", _sfFigure, false).transform;
            Box(shoes, "Shoe L", new Vector3(-0.22f, -1.74f, -0.1f), new Vector3(0.3f, 0.2f, 0.48f), Hex("212529"));
            Box(shoes, "Shoe R", new Vector3(0.22f, -1.74f, -0.1f), new Vector3(0.3f, 0.2f, 0.48f), Hex("212529"));
            _sfGear[4] = shoes;

            // The ring at the figure's feet starts red. UpdateSafety recolours it as gear is
            // added.
            var ring = Ring(_sfFigure, "Ready Ring", 0.95f, 0.03f, Hex("ff6b6b"), false);
            ring.transform.localPosition = new Vector3(0, -1.85f, 0);
            _sfRing = ring.GetComponent<MeshRenderer>();
            _sfTitle = Label(_sfRoot, "", CLabel, 3.4f, "Name Label");
            _sfTitle.transform.localPosition = new Vector3(0, 2.6f, 0);

            // Places the result label for this part above the stage.
            _result3D = ResultLabel(_sfRoot, 2.2f, 9f);
        }

        private void BuildSafetyControls(Transform content)
        {
            var box = VBox(content, 10, "Safety Panel");
            Section(box, "নিরাপত্তা সরঞ্জাম পরিয়ে দিন");
            for (int i = 0; i < ConceptContent.Gear.Length; i++)
            {
                // Copying i into k gives each lambda its own index. A C# for-loop variable is
                // shared across iterations, so capturing i directly would pass Gear.Length to
                // SafetyToggle.
                int k = i;
                _sfSwitch[i] = Switch(box, ConceptContent.Gear[i], () => SafetyToggle(k));
            }

            var card = Card(box, "Ready Card", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            _sfMeter = MakeMeter(card, "প্রস্তুতি", CGood);

            _sfAsk = MakeAsk(box, "Safety Ask", ConceptContent.SQuiz, null);
            Pause(box);
            // The panel is registered under the current Part index so the part switcher can show
            // or hide it.
            _ctrlRoots[Part] = box.gameObject;
        }

        private void BuildSafetyInfo(Transform content)
        {
            var a = VBox(content, 12, "Safety Info");
            InfoHeader(a, "পরীক্ষাগারে সতর্কতা", ConceptContent.PartTags[4], "নিজেকে ও অন্যকে নিরাপদ রাখুন");
            var box = InfoBlock(a, "Intro");
            InfoText(box, "রসায়ন পরীক্ষাগারের বেশির ভাগ যন্ত্রপাতি কাচের, আর অনেক রাসায়নিক দ্রব্য দাহ্য, বিষাক্ত বা ক্ষয়কারক। তাই পরীক্ষাগারে ঢোকা থেকে বের হওয়া পর্যন্ত প্রতিটি ধাপে সতর্ক থাকতে হয়।", 18, CInk, "Body");

            // Each row pairs a gear name with its reason, so Gear and GearWhy must be the same
            // length.
            var rows = new string[ConceptContent.Gear.Length][];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = new[] { ConceptContent.Gear[i], ConceptContent.GearWhy[i] };
            }
            Table(a, "Gear Table", "কোন সরঞ্জাম কী বাঁচায়", new[] { "সরঞ্জাম", "কাজ" }, rows, 0.7f);
            PointCards(a, ConceptContent.SRules);
            ExampleCards(a, ConceptContent.SExamples);
            _panes[Part] = a.gameObject;
        }

        private void ResetSafety()
        {
            // Clears all five gear flags, the ready latch and the quiz, then repaints so the
            // switches, meter and 3D gear all match.
            for (int i = 0; i < 5; i++) _sfOn[i] = false;
            _sfReady = false;
            AskReset(_sfAsk);
            SafetyUI();
        }

        private void SafetyToggle(int i)
        {
            // Effects play only when an item is turned on; turning an item off just updates the
            // state and the UI.
            _sfOn[i] = !_sfOn[i];
            Done("s_gear");
            if (_sfOn[i])
            {
                Burst(new Vector3(-1.2f, 0.6f, 0), CTeal, 18, 1.8f, 0.2f, 0.6f);
                Note(_sfAsk != null ? _sfAsk.msg : null, "");
                ShowFlash(ConceptContent.Gear[i], ConceptContent.GearWhy[i], 2.2f);
            }
            // _sfReady latches so the celebration fires once, on the change to all five worn.
            // Removing any item clears the latch, so completing the set again celebrates again.
            bool all = true;
            foreach (var b in _sfOn) all &= b;
            if (all && !_sfReady)
            {
                _sfReady = true;
                ShowFlash("প্রস্তুত!", "এবার নিরাপদে পরীক্ষাগারে কাজ শুরু করা যাবে", 3f);
                Celebrate(new Vector3(-1.2f, 0, 0));
            }
            if (!all) _sfReady = false;
            SafetyUI();
        }

        /// <summary>
        /// Counts the gear items currently switched on, from zero to five.
        /// </summary>
        private int SafetyCount()
        {
            int n = 0;
            foreach (var b in _sfOn) if (b) n++;
            return n;
        }

        private void SafetyUI()
        {
            for (int i = 0; i < 5; i++)
            {
                SetSwitch(_sfSwitch[i], _sfOn[i]);
                if (_sfGear[i]) _sfGear[i].gameObject.SetActive(_sfOn[i]);
            }
            // The meter fraction is count/5, so three items give 0.6 with the text 3/5 formatted
            // through Bn.
            int count = SafetyCount();
            SetMeter(_sfMeter, count / 5f, ConceptContent.Bn(count) + "/" + ConceptContent.Bn(5));
            SetLabel(_sfTitle, count == 5 ? "পরীক্ষাগারের জন্য প্রস্তুত" : "নিরাপত্তা সরঞ্জাম " + ConceptContent.Bn(count) + "/" + ConceptContent.Bn(5), count == 5 ? CLeaf : CLabel);

            // Missing items are listed in Gear order, giving a stable reminder text.
            var missing = new List<string>();
            for (int i = 0; i < 5; i++) if (!_sfOn[i]) missing.Add(ConceptContent.Gear[i]);
            ShowTip(missing.Count == 0 ? "সব সরঞ্জাম পরা হয়েছে। এবার প্রশ্নগুলোর উত্তর দিন।" : "এখনো বাকি: <b>" + string.Join(", ", missing) + "</b>");
            UpdateBadge();
        }

        private void UpdateSafety(float dt, float raw)
        {
            float t = Time.time;
            // The figure sways ±18 degrees about the vertical axis, so the gear on its front and
            // sides comes into view.
            if (_sfFigure) _sfFigure.localRotation = Quaternion.Euler(0, 18f * Mathf.Sin(t * 0.6f), 0);
            // ফ্লাস্ক থেকে উঠতে থাকা ধোঁয়া
            for (int i = 0; i < _sfFumes.Count; i++)
            {
                var f = _sfFumes[i];
                // Each puff's phase is offset by i/count, which spaces the puffs evenly along a
                // loop of about 2.86 s. As life goes from 0 to 1 a puff rises 1.8 units and grows
                // from 0.12 to 0.42, then wraps to the bottom. At t = 0, puff 4 of 8 has life 0.5,
                // height 1.15 and scale 0.27.
                float life = (t * 0.35f + i / (float)_sfFumes.Count) % 1f;
                f.localPosition = new Vector3(2.0f + Wave(t, 2f, 0.15f, i), 0.25f + life * 1.8f, Wave(t, 1.6f, 0.1f, i * 2f));
                f.localScale = Vector3.one * (0.12f + 0.3f * life);
                // Fumes are hidden when dt is zero in play mode but stay visible outside play
                // mode.
                f.gameObject.SetActive(dt > 0 || !Application.isPlaying);
            }
            if (_sfRing)
            {
                // The ring's colour moves from red towards CGood in proportion to the gear worn,
                // and its alpha pulses between 0.6 and 1.0.
                float frac = SafetyCount() / 5f;
                var c = Color.Lerp(Hex("ff6b6b"), CGood, frac);
                TintColor(_sfRing, new Color(c.r, c.g, c.b, 0.8f + 0.2f * Mathf.Sin(t * 4f)));
            }
        }

        /// <summary>
        /// Shows how many of the five gear items are worn.
        /// </summary>
        private string SafetyBadge()
        {
            return $"নিরাপত্তা · {ConceptContent.Bn(SafetyCount())}/{ConceptContent.Bn(5)} সরঞ্জাম";
        }

        private void SafetyGuide()
        {
            // Points the hint at the first switch that is still off, using the rect of its track's
            // parent. Once all gear is worn, the question guide takes over.
            for (int i = 0; i < 5; i++)
                if (!_sfOn[i] && _sfSwitch[i] != null && _sfSwitch[i].track)
                {
                    Hint("s_gear" + i, null, (RectTransform)_sfSwitch[i].track.transform.parent);
                    return;
                }
            if (!AskGuide(_sfAsk)) Hint("none");
        }
    }
}
