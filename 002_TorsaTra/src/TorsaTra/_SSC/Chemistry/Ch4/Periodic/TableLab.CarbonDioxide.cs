/*
 * Builds a 3D lab scene for making CO2 from carbonate and acid, then runs it as a step-by-step
 * demo. BuildLbStage creates the apparatus and stores handles in the _lb fields, and
 * BuildLbControls wires the choice pills and action buttons to LbNextStep, LbLook, LbTestSplint,
 * LbTestLime and the reset. Those handlers only set state (_lbStep, level targets, stage counters
 * and timers). UpdateLb(dt) turns that state into motion: it eases the liquid and the jar, fills
 * the jar with gas and runs the limewater and splint animations. After each change, LbUI
 * recomputes which buttons are blocked and what the guide shows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        #region CO2 -- carbonate + acid (real proportions)

        void BuildLbStage()
        {
            // Everything is parented under this root at offset LbOff, so the world-space puff
            // positions in UpdateLb and LbSplintStep add LbOff to local coordinates; both must
            // change together.
            _lbRoot = Node("CO2 Model", _view).transform;
            _lbRoot.localPosition = LbOff;
            var lb = _lbRoot;
            LabBench(lb, 11, 4.4f, Vector3.zero);
            var stand = RetortStand(lb, new Vector3(LbFlask.x - 0.5f, 0, 0), 3.6f);
            Clamp(stand, LbFlask.y + 2f);
            Torus(lb, "Flask Ring", 0.42f, 0.06f, Cork, LbFlask + new Vector3(0, -0.06f, 0), Quaternion.identity);

            // Round-bottom flask: a lathed solid of revolution (sphere bulb + tall cylindrical neck).
            var bulb = new List<Vector2>();
            // Outer wall profile: 17 points sweeping from -π/2 (i=0 gives (0,0), the bottom
            // centre) through 0.86π, so it ends at about 65° above the equator with x ≈
            // 0.43·LbBulb, y ≈ 1.9·LbBulb.
            for (int i = 0; i <= 16; i++)
            {
                float t = -Mathf.PI / 2 + (i / 16f) * Mathf.PI * 0.86f;
                bulb.Add(new Vector2(Mathf.Cos(t) * LbBulb, LbBulb + Mathf.Sin(t) * LbBulb));
            }
            bulb.Add(new Vector2(0.24f, LbBulb + 0.765f)); // bulb shoulder up to the neck
            bulb.Add(new Vector2(0.24f, LbNeckTop));       // neck mouth
            bulb.Add(new Vector2(0.28f, LbNeckTop + 0.03f)); // thick rim
            bulb.Add(new Vector2(0.20f, LbNeckTop + 0.03f)); // mouth bore
            bulb.Add(new Vector2(0.20f, LbBulb + 0.765f)); // back down the bore
            // Inner wall traced in reverse at radius LbBulb-0.04, so the outline runs up the
            // outside, over the rim, and back down the inside; the 0.04 gap is the glass
            // thickness.
            for (int i = 16; i >= 0; i--)
            {
                float t = -Mathf.PI / 2 + (i / 16f) * Mathf.PI * 0.86f;
                bulb.Add(new Vector2(Mathf.Cos(t) * (LbBulb - 0.04f), LbBulb + Mathf.Sin(t) * (LbBulb - 0.04f)));
            }
            var flask = Node("Round Flask", lb);
            flask.transform.localPosition = LbFlask;
            Solid(flask.transform, "Glass", Persist("mesh_round_flask", () => Lathe("RoundFlask", bulb.ToArray(), 64)),
                RealGlass, Vector3.zero);
            // The liquid sphere uses the inner-wall radius; LbSetLiquid rescales it and hides it
            // until water is poured.
            _lbLiquid = Ball(flask.transform, "Liquid", LbBulb - 0.04f, () => RealWater, false);

            _lbChips = Node("Chips", flask.transform).transform;
            // Seven chips: i%3 picks one of three shades and also scales the radial offset, so
            // i=0,3,6 sit at the centre and the rest ring out at about 0.16 or 0.32, spread by
            // angle i·2.1 rad.
            for (int i = 0; i < 7; i++)
                Solid(_lbChips, "Chip", BoxMesh,
                    Lit("lb_chip_" + (i % 3), i % 3 == 0 ? Hex("eceae4") : i % 3 == 1 ? Hex("e9e2d0") : Hex("f4efe6"), 0.25f),
                    new Vector3(Mathf.Cos(i * 2.1f) * 0.16f * (i % 3), 0.12f, Mathf.Sin(i * 2.1f) * 0.15f * (i % 3)),
                    new Vector3(0.18f, 0.13f, 0.16f), Quaternion.Euler(i * 23f, i * 41f, i * 17f), false);
            // the CO2 that erupts when acid hits
            _lbFizz = MakeFizz(flask.transform, 36, 0.05f);
            // Bubble top is overwritten every frame in UpdateLb to follow the liquid surface;
            // these values only apply before that.
            _lbFizz.origin = new Vector3(0, 0.15f, 0);
            _lbFizz.radius = 0.35f;
            _lbFizz.top = 0.6f;

            // Cork, funnel and delivery tube are one group so step 1 can show them together;
            // LbFresh hides it again.
            _lbCork = Node("Cork Set", lb).transform;
            var mouth = LbFlask + new Vector3(0, LbNeckTop, 0);
            Solid(_lbCork, "Cork", Persist("mesh_cork_big", () => Lathe("Cork", new[] {
                new Vector2(0, 0), new Vector2(0.2f, 0), new Vector2(0.27f, 0.36f), new Vector2(0, 0.36f)}, 32)),
                Cork, mouth + new Vector3(0, -0.18f, 0));
            // The textbook figure: a thistle funnel stands upright over the flask's open mouth and
            // delivery tube is a cork-mounted goose neck dipping down into the jar.
            var neckGlass = Glass("lb_tube_glass", Hex("ffffff", 0.35f), 0.9f);
            // Shared x of the funnel stem and cup; the leak puffs in UpdateLb use the same -0.08
            // offset from the flask.
            float Fk = LbFlask.x - 0.08f;
            Cyl(_lbCork, "Funnel Stem", neckGlass, new Vector3(Fk, LbFlask.y + 2.1f, LbFlask.z), new Vector3(0.07f, 3.6f, 0.07f));
            Solid(_lbCork, "Funnel Cup", Persist("mesh_thistle", () => Lathe("Thistle", new[] {
                new Vector2(0.04f, 0f), new Vector2(0.18f, 0.12f), new Vector2(0.24f, 0.35f), new Vector2(0.17f, 0.5f),
                new Vector2(0.3f, 0.6f), new Vector2(0.27f, 0.64f), new Vector2(0.14f, 0.52f),
                new Vector2(0.2f, 0.35f), new Vector2(0.14f, 0.14f), new Vector2(0.02f, 0.04f)}, 36)),
                neckGlass, new Vector3(Fk, LbFlask.y + 3.9f, LbFlask.z));
            // stem -> L-turn delivery tube down into the jar
            Cable(_lbCork, neckGlass, 0.04f, new[] {
                mouth + new Vector3(0.1f, 0.1f, 0), mouth + new Vector3(0.12f, 0.6f, 0),
                new Vector3(LbJar.x, mouth.y + 0.6f, LbJar.z), new Vector3(LbJar.x, 0.35f, LbJar.z)});

            // The jar's position is not set here; LbFresh places it aside and UpdateLb slides it
            // under the tube when _lbJarIn is set.
            _lbJar = Node("Gas Jar", lb).transform;
            Solid(_lbJar, "Glass", JarMesh(0.6f, 2.2f), RealGlass, Vector3.zero);
            Box(_lbJar, "Lid", Glass("jar_lid", Hex("e7f5ff", 0.35f), 0.85f), new Vector3(-0.35f, 2.26f, 0), new Vector3(1, 0.04f, 1.3f));
            // Thin cylinder whose height UpdateLb scales with _lbFill to show the collected gas.
            _lbGasLayer = Cyl(_lbJar, "CO2 Layer", Glass("co2_layer", new Color(0.62f, 0.66f, 0.72f, 0.32f), 0.4f),
                new Vector3(0, 0.06f, 0), new Vector3(1.1f, 0.02f, 1.1f), Quaternion.identity).transform;
            Tag3D(_lbJar, "গ্যাসজার", Hex("e9ecef"), 2.4f, new Vector3(0, 2.75f, -0.2f)).fontStyle = FontStyles.Bold;
            Tag3D(lb, "থিসল ফানেল", Hex("e9ecef"), 2.2f, new Vector3(Fk - 0.9f, LbFlask.y + 4.15f, LbFlask.z - 0.1f));
            Tag3D(lb, "গোলতলী ফ্লাস্ক", Hex("e9ecef"), 2.2f, LbFlask + new Vector3(0, -0.45f, -1f));

            // limewater
            TubeRack(lb, new Vector3(4.3f, 0, -0.6f), 1, 0.6f);
            var tube = MakeTube(lb, "Limewater Tube", 0.5f, Hex("f1f8ff", 0.25f));
            tube.g.localPosition = new Vector3(4.3f, 0.12f, -0.6f);
            tube.g.localScale = Vector3.one * 0.6f;
            _lbLimeLiq = tube.liquid;
            _lbLimeFizz = MakeFizz(tube.g, 20, 0.06f);
            _lbLimeFizz.origin = new Vector3(0, 0.5f, 0);
            _lbLimeFizz.radius = 0.08f;
            _lbLimeFizz.top = 1.6f;
            Tag3D(lb, "চুনের পানি", Hex("e9ecef"), 2.2f, new Vector3(4.3f, 2.55f, -0.7f)).fontStyle = FontStyles.Bold;

            // the splint test
            var splintSpot = new Vector3(-4.6f, 0, -0.9f);
            var burner = Burner(lb, splintSpot);
            // Burner and splint flame start lit; LbSplintStep sets the splint flame target to 0 to
            // put it out and back to 1 to relight it.
            burner.target = 1;
            _lbSplint = Node("Splint", lb).transform;
            Box(_lbSplint, "Wood", Lit("splint_wood", Hex("d9a066"), 0.2f), new Vector3(0.75f, 0, 0), new Vector3(1.5f, 0.05f, 0.05f));
            Box(_lbSplint, "Char", Lit("splint_char", Hex("2b2b2b"), 0.1f), new Vector3(0.06f, 0, 0), new Vector3(0.12f, 0.055f, 0.055f));
            _lbSplintFlame = MakeFlame(_lbSplint, "Splint Flame", new Vector3(-0.02f, 0.05f, 0), 0.32f);
            _lbSplintFlame.target = 1;
            // Rest pose of the splint, reused by LbFresh and as the start and end of the splint
            // arc.
            _lbSplintHome = splintSpot + new Vector3(-0.15f, 1.35f, -0.05f);
            _lbSplint.localPosition = _lbSplintHome;
            _lbSplint.localRotation = Quaternion.Euler(0, 0, 18f);  // tip up, like a held lit splint
            _lbBurner = burner;

            ReagentBottle(lb, "HCl Bottle", "লঘু HCl", Hex("eef6ff", 0.25f), new Vector3(-0.3f, 0, 1.5f));
            ReagentBottle(lb, "Vinegar Bottle", "ভিনেগার", Hex("fff9db", 0.35f), new Vector3(0.5f, 0, 1.5f));
            ReagentBottle(lb, "Water Bottle", "পানি", Hex("e7f5ff", 0.2f), new Vector3(-4.6f, 0, 1.4f));
            // Called last, after every child of the bench has been created.
            Realize(lb);
        }

        /// <summary>
        /// Scales the liquid as a squashed sphere: height 2·rw·f·0.55, centre 0.06 + rw·f·0.55, so
        /// the bottom stays at 0.06; e.g. f=0.62 gives height ≈0.68·rw. Hidden at 2% or below.
        /// </summary>
        void LbSetLiquid()
        {
            if (!_lbLiquid) return;
            float f = Mathf.Clamp01(_lbLevel);
            bool on = f > 0.02f;
            _lbLiquid.gameObject.SetActive(on);  // cylinder rising out of the rounded bulb
            if (!on) return;
            float rw = LbBulb - 0.04f;
            _lbLiquid.transform.localScale = new Vector3(rw * 2f, rw * 2f * f * 0.55f, rw * 2f);
            _lbLiquid.transform.localPosition = new Vector3(0, 0.06f + rw * f * 0.55f, 0);
        }

        /// <summary>
        /// Each press runs the action for the current step, then advances; steps 0–3 assemble the
        /// apparatus and step 4 pours acid, after which _lbStep reaches 5 and UpdateLb starts the
        /// reaction.
        /// </summary>
        void LbNextStep()
        {
            switch (_lbStep)
            {
                case 0:
                    _lbChips.gameObject.SetActive(true);
                    Note(_lbMsg, LbSource[_lbSrc] + " (CaCO<sub>3</sub>) গোলতলী ফ্লাস্কে রাখা হলো。".Replace('。', '।'), 0);
                    break;
                case 1:
                    _lbCork.gameObject.SetActive(true);
                    Note(_lbMsg, "কর্কে থিসল ফানেল আর নির্গম নল লাগানো হলো। ফানেলের নিচের প্রান্ত প্রায় ফ্লাস্কের তলায়।", 0);
                    break;
                case 2:
                    _lbJarIn = true;
                    Note(_lbMsg, "গ্যাসজার নির্গম নলের নিচে বসানো হলো। নলের মুখ জারের তলার কাছে।", 0);
                    break;
                case 3:
                    // Low water gives 0.18 instead of 0.62; the acid step then adds 0.22 (0.40 or
                    // 0.84, capped at 0.9).
                    _lbLevelTo = _lbLow ? 0.18f : 0.62f;
                    Note(_lbMsg, _lbLow
                        ? "অল্প পানি ঢালা হলো: ফানেলের নিচের প্রান্ত পানির ওপরে রয়ে গেল!"
                        : "পানি ঢালা হলো: থিসল ফানেলের নিচের প্রান্ত এখন পানিতে ডুবে আছে।", _lbLow ? 2 : 0);
                    break;
                default:
                    _lbLevelTo = Mathf.Min(0.9f, _lbLevelTo + 0.22f);
                    // With too little water the funnel tip stays dry, so the leak path is taken:
                    // gas puffs out of the funnel and the jar never fills.
                    _lbLeak = _lbLow;
                    if (_lbLeak)
                        Note(_lbMsg, "<b>ভুল!</b> ফানেলের প্রান্ত পানিতে ডোবেনি, তাই CO<sub>2</sub> ফানেল দিয়েই বেরিয়ে যাচ্ছে, জারে জমছে না। \"সব খুলে ফেলুন\" চেপে আবার করুন, এবার যথেষ্ট পানি দিন।", 2);
                    else
                        Note(_lbMsg, LbAcid[_lbAcidK] + " ঢালতেই বুদবুদ! CaCO<sub>3</sub> + 2HCl → CaCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>↑। ভারী CO<sub>2</sub> জারের তলা থেকে জমছে।", 1);
                    break;
            }
            // Incremented after the switch, so LbUI labels the button with the step that will run
            // next.
            _lbStep++;
            LbUI();
        }

        /// <summary>
        /// Starts the splint animation only from rest; LbSplintStep advances stages 1→2→3→0 and
        /// LbUI blocks the button meanwhile.
        /// </summary>
        void LbTestSplint()
        {
            if (_lbSplintStage != 0) return;
            _lbSplintStage = 1;
            _lbSplintT = 0;
            _lbSplintFlame.target = 1f;
            LbUI();
        }

        /// <summary>
        /// Refused until the jar is at least half full. The first pass targets full cloudiness
        /// (_lbMilkTo = 1), and any later pass clears it (0). The 2.4 s timer is counted down in
        /// UpdateLb.
        /// </summary>
        void LbTestLime()
        {
            if (_lbFill < 0.5f) { ShowResult("জারে এখনো যথেষ্ট CO<sub>2</sub> জমেনি। আগে সব ধাপ শেষ করে কিছুক্ষণ অপেক্ষা করুন।", 2); return; }
            _lbLimeStage++;
            _lbLimeT = 2.4f;
            _lbLimeFizz.rate = 18f;
            if (_lbLimeStage == 1) _lbMilkTo = 1f; else _lbMilkTo = 0f;
            LbUI();
        }

        /// <summary>
        /// Same half-full gate as the limewater test.
        /// </summary>
        void LbLook()
        {
            if (_lbFill < 0.5f) { ShowResult("জার এখনো প্রায় খালি। CO<sub>2</sub> জমতে দিন।", 2); return; }
            _lbLooked = true;
            Note(_lbMsg, "জারের গ্যাস <b>বর্ণহীন</b>: আলাদা কোনো রং দেখা যায় না। ধূসর স্তরটা শুধু বোঝার জন্য দেখানো。"
                .Replace('。', '।'), 1);
            LbUI();
        }

        /// <summary>
        /// Clears apparatus and reaction state but keeps the source, acid and water choices;
        /// ResetLb also resets those. The jar snaps aside instead of sliding, and chip scale is
        /// restored because the reaction shrinks it.
        /// </summary>
        void LbFresh()
        {
            _lbStep = 0; _lbLevel = _lbLevelTo = 0; _lbFill = 0; _lbLeft = 1;
            _lbLeak = false; _lbJarIn = false;
            _lbSplintStage = 0; _lbLimeStage = 0;
            _lbMilk = _lbMilkTo = 0; _lbLimeT = 0;
            if (_lbChips) { _lbChips.gameObject.SetActive(false); _lbChips.localScale = Vector3.one; }
            if (_lbCork) _lbCork.gameObject.SetActive(false);
            if (_lbJar) _lbJar.localPosition = LbJarAside;
            if (_lbSplint) { _lbSplint.localPosition = _lbSplintHome; _lbSplint.localRotation = Quaternion.Euler(0, 0, 18f); }
            if (_lbSplintFlame != null) _lbSplintFlame.target = 1f;
            ClearFizz(_lbFizz);
            ClearFizz(_lbLimeFizz);
            if (_lbLimeLiq) TintColor(_lbLimeLiq, Hex("f1f8ff", 0.25f));
            LbSetLiquid();
            HideResult();
        }

        /// <summary>
        /// k == 1 is the second water option (very little water). It is only stored here and takes
        /// effect when step 3 runs.
        /// </summary>
        void LbChooseWater(int k)
        {
            _lbLow = k == 1;
            MarkChoice(_lbWaterPills, k);
        }

        /// <summary>
        /// Resets the choices first so LbFresh and the final LbUI show defaults, then restarts the
        /// quiz.
        /// </summary>
        void ResetLb()
        {
            _lbOut = _lbCleared = _lbLooked = false;
            _lbSrc = 0; _lbAcidK = 0;
            MarkChoice(_lbSrcPills, 0); MarkChoice(_lbAcidPills, 0); LbChooseWater(0);
            LbFresh();
            Note(_lbMsg, "নিচের \"পরের ধাপ\" বোতাম চেপে চিত্র ৪.০৩-এর মতো যন্ত্র সাজান。".Replace('。', '।'), 0);
            SetExtents(5.6f, 3.1f);
            SetTitle(TableContent.PartLabels[5], Color.white);
            QRestart(_lbQ);
            LbUI();
        }

        /// <summary>
        /// Advanced by the caller with frame time dt; it does nothing until BuildLbStage has
        /// created the root.
        /// </summary>
        void UpdateLb(float dt)
        {
            if (!_lbRoot) return;
            QTick(_lbQ, dt);
            StepFlame(_lbBurner, dt, _clock);
            StepFlame(_lbSplintFlame, dt, _clock + 3.0f);
            StepFizz(_lbFizz, dt);
            StepFizz(_lbLimeFizz, dt);
            if (_lbJar)
            {
                // The jar slides at 4 units per second toward its target and stops moving once
                // within about 0.003.
                var wantJarInS = _lbJarIn ? LbJar : LbJarAside;
                if (((_lbJar.localPosition - wantJarInS))
                    .sqrMagnitude > 1e-5f)
                   _lbJar.localPosition =
                    Vector3.MoveTowards(_lbJar.localPosition,
                         wantJarInS, dt * 4f);
            }

            // Level eases at 0.5 per second, so pouring to 0.62 takes about 1.24 s.
            _lbLevel = Mathf.MoveTowards(_lbLevel, _lbLevelTo, dt * 0.5f);
            LbSetLiquid();

            // _lbLeft never drops below 0.15 below, so once step 5 is reached the reaction keeps
            // running until LbFresh.
            bool reacting = _lbStep >= 5 && _lbLeft > 0;
            // acid choice sets how hard it boils (HCl fastest)
            float rate = reacting ? _lbAcidK == 0 ? 1f : 0.45f : 0f;
            if (_lbFizz != null)
            {
                // Fresh HCl gives 35 bubbles per unit rate; at the 0.15 floor the factor is
                // lerp(0.3,1,0.15)=0.405, about 14.
                _lbFizz.rate = rate * 35f * Mathf.Lerp(0.3f, 1f, _lbLeft);
                // Equals the liquid's top surface from LbSetLiquid (0.06 + 1.1·rw·level).
                _lbFizz.top = 0.06f + (LbBulb - 0.04f) * _lbLevel * 1.1f;  // rising liquid level
            }
            if (_lbLiquid) TintColor(_lbLiquid, _lbStep >= 5 ? Hex("eef6ff", 0.32f) : Hex("e7f5ff", 0.22f));

            if (reacting)
            {
                // HCl consumes chips at 0.02 per second, reaching the 0.15 floor after about 42 s
                // (vinegar about 94 s); the chips shrink to lerp(0.5,1,0.15)=0.575.
                _lbLeft = Mathf.Max(0.15f, _lbLeft - dt * rate * 0.02f);
                _lbChips.localScale = Vector3.one * Mathf.Lerp(0.5f, 1f, _lbLeft);
                if (_lbLeak)
                {
                    // About eight puffs per second escape at the funnel top while leaking.
                    if (Random.value < dt * 8f)
                        PuffAt(LbOff + LbFlask + new Vector3(-0.08f, LbNeckTop + 2.15f, 0),
                            new Vector3(Rnd(-0.15f, 0.15f), Rnd(0.4f, 0.7f), 0),
                            Hex("ced4da", 0.35f), 0.1f, 1.2f, 0.99f, 1.6f);
                }
                else if (_lbJarIn)
                    _lbFill = Mathf.Min(1f, _lbFill + dt * rate * 0.09f);
            }

            if (_lbGasLayer)
            {
                // Gas only collects when there is no leak and the jar is in place. With HCl the
                // fill rate is 0.09 per second, reaching the 0.5 test threshold in about 5.6 s;
                // with vinegar it is 0.0405 per second, about 12.3 s.
                float h = Mathf.Max(0.02f, _lbFill * 2.05f);
                _lbGasLayer.localScale = new Vector3(1.1f, h, 1.1f);
                // Centred at half its height above 0.06, so the layer grows up from the jar floor.
                _lbGasLayer.localPosition = new Vector3(0, 0.06f + h * 0.5f, 0);
                _lbGasLayer.gameObject.SetActive(_lbFill > 0.01f);
            }

            if (_lbLimeT > 0)
            {
                _lbLimeT -= dt;
                // At 0.45 per second the full change of 1 takes about 2.2 s, which fits inside the
                // 2.4 s timer.
                _lbMilk = Mathf.MoveTowards(_lbMilk, _lbMilkTo, dt * 0.45f);
                TintColor(_lbLimeLiq, Color.Lerp(Hex("f1f8ff", 0.25f), Hex("f4f4f0", 0.92f), _lbMilk));
                // When the timer runs out, bubbling stops and the message depends on the pass: the
                // first reports cloudiness, and later ones set _lbCleared.
                if (_lbLimeT <= 0)
                {
                    _lbLimeFizz.rate = 0;
                    if (_lbLimeStage == 1)
                        Note(_lbMsg, "চুনের পানি <b>ঘোলা</b> হলো! Ca(OH)<sub>2</sub> + CO<sub>2</sub> → CaCO<sub>3</sub>↓ (সাদা) + H<sub>2</sub>O। এবার আরও CO<sub>2</sub> চালান。".Replace('。', '।'), 1);
                    else
                    {
                        _lbCleared = true;
                        Note(_lbMsg, "বেশি CO<sub>2</sub>-তে ঘোলা ভাব <b>আবার পরিষ্কার</b>: CaCO<sub>3</sub> + H<sub>2</sub>O + CO<sub>2</sub> → Ca(HCO<sub>3</sub>)<sub>2</sub>, যা পানিতে দ্রবণীয়。".Replace('。', '।'), 1);
                    }
                    LbUI();
                }
            }

            if (_lbSplintStage > 0)
                LbSplintStep(dt);
        }

        void LbSplintStep(float dt)
        {
            _lbSplintT += dt;
            // Target hovers 2 units above wherever the jar currently is, aside or in place.
            var jarIn = (_lbJarIn ? LbJar : LbJarAside) + new Vector3(0.1f, 2.0f, 0);
            if (_lbSplintStage == 1)
            {
                // Outward move over 1.4 s with smoothstep easing; sin(tπ)·0.9 lifts the path up to
                // 0.9 above the straight line mid-way, and the tilt goes from 18° to -20°.
                float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_lbSplintT / 1.4f));
                _lbSplint.localPosition = Vector3.Lerp(_lbSplintHome, jarIn, t) + Vector3.up * Mathf.Sin(t * Mathf.PI) * 0.9f;
                _lbSplint.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(18f, -20f, t));
                if (t >= 1)
                {
                    _lbSplintStage = 2; _lbSplintT = 0;
                    // The flame only goes out above half fill; otherwise a result message says the
                    // jar needs more gas.
                    if (_lbFill > 0.5f)
                    {
                        _lbOut = true;
                        _lbSplintFlame.target = 0f;
                        for (int i = 0; i < 6; i++)
                            PuffAt(LbOff + jarIn, new Vector3(Rnd(-0.1f, 0.1f), Rnd(0.3f, 0.6f), 0), Hex("adb5bd", 0.5f), 0.12f, 1.4f, 0.99f, 1.6f);
                        Note(_lbMsg, "কাঠির আগুন <b>নিভে গেল</b>! CO<sub>2</sub> জ্বলে না, জ্বলতেও সাহায্য করে না。".Replace('。', '।'), 1);
                    }
                    else
                        ShowResult("জারে এখনো CO<sub>2</sub> কম, তাই কাঠি জ্বলছেই। আগে জারটা ভরতে দিন。".Replace('。', '।'), 2);
                }
                return;
            }
            if (_lbSplintStage == 2)
            {
                // Holds at the jar for 1.5 s before the return.
                if (_lbSplintT > 1.5f) { _lbSplintStage = 3; _lbSplintT = 0; }
                return;
            }
            // Return trip over 1.2 s with the arc and tilt reversed, then the flame is relit and
            // LbUI unblocks the buttons.
            float u = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_lbSplintT / 1.2f));
            _lbSplint.localPosition = Vector3.Lerp(jarIn, _lbSplintHome, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.9f;
            _lbSplint.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(-20f, 18f, u));
            if (u >= 1) { _lbSplintStage = 0; _lbSplintFlame.target = 1f; LbUI(); }
        }

        void LbUI()
        {
            // Each button's third argument is true under its own condition: Next once set; Look
            // until set; Splint until set or while busy; Limewater also after its second pass.
            bool set = _lbStep >= 5;
            bool busy = _lbSplintStage != 0 || _lbLimeT > 0;
            ButtonState(_lbNext, false, (_lbStep >= 5));
            // LbStepName is only indexed while _lbStep < 5, keeping the index in range.
            SetPillText(_lbNext, _lbStep < 5 ? "ধাপ " + TableContent.Bn(_lbStep + 1) + ": " + LbStepName[_lbStep] : "যন্ত্র সাজানো শেষ");
            ButtonState(_lbLook, false, !set);
            ButtonState(_lbSplintBtn, false, !set | busy);
            ButtonState(_lbLime, false, !set | busy || !(_lbLimeStage < 2));
            SetPillText(_lbLime, _lbLimeStage == 0 ? "চুনের পানিতে CO<sub>2</sub> চালান" : "আরও CO<sub>2</sub> চালান");
            ShowActions(_lbNext, _lbLook, _lbSplintBtn, _lbLime, _lbReset);
            SetText(_lbState, "ধাপ " + TableContent.Bn(Mathf.Min(_lbStep, 5)) + "/৫ · উৎস: " + LbSource[_lbSrc] + " · এসিড: " + LbAcid[_lbAcidK] + (_lbLow ? " · <color=#FF8787>পানি কম</color>" : ""));
            // Quiz guidance takes over once the apparatus is set or before any answer is picked;
            // otherwise the three-stage hint is shown (index 1 while fill is below 0.9) and the
            // Next button is pointed at until set.
            if (_lbQ != null && !_lbQ.Over && (set || _lbQ.pick < 0)) QGuide(_lbQ);
            else
            {
                Guide(new[] { "পরের ধাপ চেপে যন্ত্র সাজান", "গ্যাসজার ভরতে দিন", "গ্যাস পরীক্ষা করুন" }, !set ? 0 : _lbFill < 0.9f ? 1 : 2);
                PointAll(!set ? new[] { _lbNext } : null, null);
            }
            UpdateBadge();
        }

        /// <summary>
        /// Before step 5 the badge shows step progress; after that it shows jar fill as a
        /// percentage.
        /// </summary>
        string LbBadge() => _lbStep < 5 ? "ধাপ " + TableContent.Bn(_lbStep) + "/৫" : "জারে CO<sub>2</sub> " + BnPct(_lbFill);

        void BuildLbControls(Transform content)
        {
            var p = VBox(content, 10, "CO2 Panel");
            RectTransform card;
            // The source locks after step 0, the acid after step 4, and the water after step 3. A
            // locked tap returns without re-marking, so the previous pill stays selected.
            _lbSrcPills = Choices(p, "CaCO<sub>3</sub>-এর উৎস", LbSource, 15, k => { if (_lbStep > 0) return; _lbSrc = k; MarkChoice(_lbSrcPills, k); LbUI(); }, out card);
            _lbAcidPills = Choices(p, "এসিড", LbAcid, 15, k => { if (_lbStep > 4) return; _lbAcidK = k; MarkChoice(_lbAcidPills, k); LbUI(); }, out card);
            _lbWaterPills = Choices(p, "কতটা পানি দেবেন", new[] { "ফানেলের প্রান্ত ডুবিয়ে", "খুব অল্প পানি" }, 15,
                k => { if (_lbStep > 3) return; LbChooseWater(k); LbUI(); }, out card);
            _lbAsk = MakeAsk(p, "CO2 Ask", 3, k => QPick(_lbQ, k));
            NoteCard(p, out _lbMsg);
            Pause(p);
            _lbNext = ActionButton("ধাপ ১: CaCO<sub>3</sub> দিন", () => LbNextStep());
            _lbLook = ActionButton("রং দেখুন", () => LbLook());
            _lbSplintBtn = ActionButton("জ্বলন্ত কাঠি ধরুন", () => LbTestSplint());
            _lbLime = ActionButton("চুনের পানিতে CO<sub>2</sub> চালান", () => LbTestLime());
            // Reset keeps the current choices because it calls LbFresh rather than ResetLb.
            _lbReset = ActionButton("সব খুলে ফেলুন", () => { LbFresh(); Note(_lbMsg, "সব খুলে ফেলা হলো। আবার প্রথম ধাপ থেকে সাজান。".Replace('。', '।'), 0); LbUI(); });
            // Slot 5 matches the PartLabels[5] title set in ResetLb.
            _ctrlRoots[5] = p.gameObject;
        }

        #endregion
    }
}
