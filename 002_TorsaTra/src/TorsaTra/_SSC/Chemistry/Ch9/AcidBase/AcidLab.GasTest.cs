/*
 * Builds and runs an interactive acid–gas test scene: a reaction tube of dilute HCl, five samples
 * on watch glasses, a limewater tube linked by a delivery tube, a burner and a splint. The user
 * picks a sample by clicking its watch glass or a choice pill, then drops it into the acid. Each
 * frame, UpdateGs uses the shared _gs fields to animate the drop, use up the sample, collect gas,
 * cloud the limewater and move the splint. The splint runs as a small stage machine, and
 * GsSplintResult fires when the splint reaches the tube mouth. GsFreshTube clears the state of one
 * tube. ResetGs also clears the results table and the session-wide flags.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        void BuildGsStage()
        {
            // The whole stage hangs under this root, offset by GsOff. GsSplintResult and Celebrate
            // add GsOff back onto stage-local points such as _gsMouth and GsTubeB.
            _gsRoot = Node("Gas Model", _view, false).transform;
            _gsRoot.localPosition = GsOff;
            var R = _gsRoot;
            LabBench(R, 10f, 4.4f, Vector3.zero);

            var rack = RetortStand(R, new Vector3(GsTubeA.x + 0.5f - 1f, 0f, GsTubeA.z - 0.25f), 4.2f);
            Clamp(rack, 2.4f, 1f);

            _gsA = MakeTube(R, "Reaction Tube", 0.32f, Hex("eef6ff", 0.25f));
            _gsA.g.localPosition = GsTubeA;
            _gsA.g.localScale = Vector3.one * GsTubeS;
            // Stage-local point 2.07 above the reaction tube's origin. The stopper, the delivery
            // path, the pop label and the splint's target are all placed from it.
            _gsMouth = GsTubeA + new Vector3(0f, 2.07f, 0f);

            // Bubble origin, radius and top are in the tube's local units. The rate starts at zero
            // and is driven each frame by UpdateGs.
            _gsFizzA = MakeFizz(_gsA.g, 36, 0.07f);
            _gsFizzA.origin = new Vector3(0f, 0.2f, 0f);
            _gsFizzA.radius = 0.22f;
            _gsFizzA.top = 1.024f;

            // One hidden copy of each sample goes inside the reaction tube, indexed like GsShort,
            // GsGas and GsRate. GsDrop activates only the chosen one.
            for (int k = 0; k < 5; k++)
            {
                _gsPiece[k] = GsMakePiece(_gsA.g, k, 1f);
                _gsPiece[k].gameObject.SetActive(false);
            }

            _gsDelivery = Node("Delivery Tube", R, false).transform;
            Solid(_gsDelivery, "Stopper", Persist("mesh_stopper", () => Lathe("Stopper",
                new[] { new Vector2(0, 0), new Vector2(0.21f, 0), new Vector2(0.26f, 0.32f), new Vector2(0, 0.32f) }, 32)),
                Rubber, _gsMouth + new Vector3(0f, -0.12f, 0f));
            var gls = Glass("delivery_glass", Hex("ffffff", 0.35f), 0.9f);
            // The glass path rises 0.75 above the mouth, runs level to a point over the limewater
            // tube, then drops to 0.35 above its base. The assembly stays hidden until GsLimeTest
            // routes the gas.
            Cable(_gsDelivery, gls, 0.035f,
                _gsMouth + new Vector3(0f, 0.1f, 0f),
                _gsMouth + new Vector3(0f, 0.75f, 0f),
                new Vector3(GsTubeB.x, _gsMouth.y + 0.75f, GsTubeB.z),
                new Vector3(GsTubeB.x, GsTubeB.y + 0.35f, GsTubeB.z));
            _gsDelivery.gameObject.SetActive(false);

            TubeRack(R, new Vector3(GsTubeB.x + 0.3f, 0f, GsTubeB.z), 2, 0.6f);

            // The limewater starts fully clear (milk 0). UpdateGs re-tints it as _gsMilk grows.
            _gsB = MakeTube(R, "Limewater Tube", 0.48f, GsLime(0f));
            _gsB.g.localPosition = GsTubeB;
            _gsB.g.localScale = Vector3.one * GsTubeS;
            // The spare tube has its liquid hidden and takes no part in the logic.
            var spareB = MakeTube(R, "Spare Tube", 0f, Hex("ffffff", 0f));
            spareB.g.localPosition = GsTubeB + new Vector3(0.6f, 0f, 0f);
            spareB.g.localScale = Vector3.one * GsTubeS;
            spareB.liquid.gameObject.SetActive(false);
            _gsFizzB = MakeFizz(_gsB.g, 24, 0.06f);
            _gsFizzB.origin = new Vector3(0f, 0.55f, 0f);
            _gsFizzB.radius = 0.06f;
            _gsFizzB.top = 1.536f;

            Tag3D(R, "চুনের পানি", Hex("e9ecef", 1f), 2.4f, GsTubeB + new Vector3(0.3f, 2.55f, -0.2f)).fontStyle = FontStyles.Bold;
            Tag3D(R, "লঘু HCl", Hex("e9ecef", 1f), 2.4f, GsTubeA + new Vector3(-0.85f, 0.6f, -0.2f)).fontStyle = FontStyles.Bold;

            ReagentBottle(R, "Limewater Bottle", "Ca(OH)₂", Hex("f8f9fa", 0.3f), new Vector3(-4.2f, 0f, 1.4f), 0.8f);
            ReagentBottle(R, "HCl Bottle", "লঘু HCl", Hex("eef6ff", 0.25f), new Vector3(-3.3f, 0f, 1.4f), 0.8f);

            var burnerPos = new Vector3(3.7f, 0f, 0.5f);
            _gsBurner = Burner(R, burnerPos);
            _gsBurner.target = 1f;

            _gsSplint = Node("Splint", R, false).transform;
            Box(_gsSplint, "Wood", Lit("splint_wood", Hex("d9a066", 1f), 0.2f, 0f, Color.black),
                new Vector3(0.75f, 0, 0), new Vector3(1.5f, 0.05f, 0.05f));
            Box(_gsSplint, "Char", Lit("splint_char", Hex("2b2b2b", 1f), 0.1f, 0f, Color.black),
                new Vector3(0.06f, 0, 0), new Vector3(0.12f, 0.055f, 0.055f));
            _gsSplintFlame = MakeFlame(_gsSplint, "Splint Flame", new Vector3(-0.02f, 0.05f, 0f), 0.32f);
            _gsSplintFlame.target = 1f;
            // Rest pose above the burner. GsFreshTube and the return leg of the splint animation
            // both restore this position and the 18° tilt.
            _gsSplintHome = burnerPos + new Vector3(-0.15f, 1.35f, -0.05f);
            _gsSplint.localPosition = _gsSplintHome;
            _gsSplint.localRotation = Quaternion.Euler(0f, 0f, 18f);

            // Hidden until a hydrogen result. UpdateGs then grows and fades it out over _gsPopT.
            _gsPop = Tag3D(R, "পপ!", Hex("ffd43b", 1f), 6f, _gsMouth + new Vector3(0f, 0.7f, -0.2f));
            _gsPop.fontStyle = FontStyles.Bold;
            _gsPop.gameObject.SetActive(false);

            // Starts empty. GsDrop fills it with the chosen sample's equation, and GsFreshTube
            // clears it.
            _gsEq3D = Tag3D(R, "", Hex("dee2e6", 1f), 2.4f, new Vector3(0.4f, 4.1f, 0.6f));

            _gsSel = Torus(R, "Selected", 0.42f, 0.025f,
                Lit("gas_select_glow", Hex("ffd43b", 1f), 0.3f, 0f, Hex("ffd43b", 1f) * 0.9f),
                Vector3.zero, Quaternion.identity).transform;

            var watch = Persist("mesh_watch_glass", () => Lathe("WatchGlass",
                new[] { new Vector2(0, 0), new Vector2(0.2f, 0.01f), new Vector2(0.38f, 0.06f),
                        new Vector2(0.4f, 0.09f), new Vector2(0.37f, 0.08f), new Vector2(0.19f, 0.03f), new Vector2(0, 0.02f) }, 40));
            // Watch glass k sits at x = -4.2 + 0.85k; for example, k = 2 gives x = -2.5. GsChoose
            // repeats this formula to place the selection ring, so the two must change together.
            for (int k = 0; k < 5; k++)
            {
                var wg = new Vector3(-4.2f + k * 0.85f, 0.02f, -1.35f);
                Solid(R, "Watch Glass", watch, Glass("watch_glass", Hex("ffffff", 0.35f), 0.9f), wg, Vector3.one, Quaternion.identity);
                var piece = GsMakePiece(R, k, 0.55f);
                piece.localPosition = wg + new Vector3(0f, 0.06f, 0f);
                // Empty pick targets 0.15 above each glass. GsClick hands this array to Pick, so
                // the returned index is the sample index.
                _gsHot[k] = Node("Hot " + k, R, false).transform;
                _gsHot[k].localPosition = wg + new Vector3(0f, 0.15f, 0f);
                var lab = Tag3D(R, GsShort[k], Hex("e9ecef", 1f), 1.8f, wg + new Vector3(0f, 0.55f, -0.05f));
                lab.fontStyle = FontStyles.Bold;
            }
            // Called only after every child of the stage has been created.
            Realize(R);
        }

        /// <summary>
        /// Builds the model for sample k at uniform scale s: 1 inside the reaction tube, 0.55 on
        /// the watch glasses. Indices 0–3 each have their own shape, and any other index falls
        /// through to the powder heap.
        /// </summary>
        Transform GsMakePiece(Transform parent, int k, float s)
        {
            var t = Node("Piece " + GsShort[k], parent, false).transform;
            switch (k)
            {
                case 0:
                    var mg = Lit("magnesium", Hex("c9ced6", 1f), 0.62f, 0.85f, Color.black);
                    for (int i = 0; i < 3; i++)
                        Solid(t, "Ribbon", BoxMesh, mg, new Vector3((i - 1) * 0.11f * s, 0.06f * s, 0f),
                            new Vector3(0.05f * s, 0.012f * s, 0.32f * s), Quaternion.Euler(0f, i * 35f, 0f));
                    break;
                case 1:
                    var zn = Lit("zinc", Hex("9aa1a9", 1f), 0.48f, 0.8f, Color.black);
                    for (int i = 0; i < 4; i++)
                    {
                        var b = Ball(t, "Granule", 0.075f * s, () => zn);
                        // The four granules sit on a circle of radius 0.1·s at angles of i·1.7
                        // radians, with a squashed scale so they look irregular.
                        b.transform.localPosition = new Vector3(Mathf.Cos(i * 1.7f) * 0.1f * s, 0.07f * s, Mathf.Sin(i * 1.7f) * 0.1f * s);
                        b.transform.localScale = new Vector3(0.17f, 0.12f, 0.15f) * s;
                    }
                    break;
                case 2:
                    var cu = Lit("copper", Hex("b87333", 1f), 0.6f, 0.9f, Color.black);
                    for (int i = 0; i < 4; i++)
                        Solid(t, "Turning", BoxMesh, cu, new Vector3(Mathf.Cos(i * 2.1f) * 0.1f * s, 0.04f * s, Mathf.Sin(i * 2.1f) * 0.1f * s),
                            new Vector3(0.16f * s, 0.03f * s, 0.06f * s), Quaternion.Euler(10f * i, i * 50f, 15f));
                    break;
                case 3:
                    var ch = Lit("marble_chip", Hex("eceae4", 1f), 0.28f, 0f, Color.black);
                    for (int i = 0; i < 3; i++)
                        Solid(t, "Chip", BoxMesh, ch, new Vector3((i - 1) * 0.12f * s, 0.07f * s, (i % 2) * 0.05f * s),
                            new Vector3(0.13f, 0.11f, 0.12f) * s, Quaternion.Euler(i * 25f, i * 40f, i * 15f)).name = "Chip";
                    break;
                default:
                    var pw = Lit("baking_soda", Hex("fbfbf8", 1f), 0.08f, 0f, Color.black);
                    Solid(t, "Powder", Persist("mesh_powder_heap", () => Lathe("Heap",
                        new[] { new Vector2(0, 0), new Vector2(0.24f, 0), new Vector2(0.16f, 0.07f), new Vector2(0.05f, 0.12f), new Vector2(0, 0.125f) }, 32)), pw,
                        Vector3.zero, Vector3.one * s, Quaternion.identity);
                    break;
            }
            return t;
        }

        /// <summary>
        /// At milk 0 this returns a faint tint with alpha 0.25, and at milk 1 a near-opaque white
        /// with alpha 0.92. Color.Lerp clamps milk to 0–1. For example, milk 0.6 gives alpha 0.25 +
        /// 0.6·0.67 ≈ 0.65.
        /// </summary>
        static Color GsLime(float milk)
        {
            return Color.Lerp(Hex("f1f8ff", 0.25f), Hex("f4f4f0", 0.92f), milk);
        }

        void GsClick(Vector2 pos)
        {
            int hit = Pick(pos, _gsHot);
            // A negative result means no target was hit, and the selection stays as it was.
            if (hit >= 0)
                GsChoose(hit);
        }

        /// <summary>
        /// Changes only the selected sample. A sample already in the tube (_gsIn) keeps reacting
        /// until the next drop or a fresh tube.
        /// </summary>
        void GsChoose(int k)
        {
            _gsPick = k;
            MarkChoice(_gsPills, k);
            if (_gsSel) _gsSel.localPosition = new Vector3(-4.2f + k * 0.85f, 0.04f, -1.35f);
            GsUI();
        }

        /// <summary>
        /// Per-tube reset. _gsIn = -1 marks an empty tube, and _gsDropT = -1 marks that no drop is
        /// animating. Session flags such as _gsPopped and _gsMilky, and the results table, are left
        /// alone.
        /// </summary>
        void GsFreshTube()
        {
            _gsIn = -1;
            _gsLeft = 0f;
            _gsDropT = -1f;
            _gsGasAmt = 0f;
            _gsMilk = 0f;
            _gsQuietT = 0f;
            _gsRoute = false;
            _gsH2Lime = false;
            _gsSplintStage = 0;
            _gsSplintT = 0f;
            for (int k = 0; k < 5; k++)
                if (_gsPiece[k]) _gsPiece[k].gameObject.SetActive(false);
            if (_gsDelivery) _gsDelivery.gameObject.SetActive(false);
            if (_gsSplint)
            {
                _gsSplint.localPosition = _gsSplintHome;
                _gsSplint.localRotation = Quaternion.Euler(0f, 0f, 18f);
            }
            // Relights the splint in case a CO2 test put it out.
            if (_gsSplintFlame != null) _gsSplintFlame.target = 1f;
            if (_gsPop) _gsPop.gameObject.SetActive(false);
            ClearFizz(_gsFizzA);
            ClearFizz(_gsFizzB);
            if (_gsB != null) TintColor(_gsB.liquid, GsLime(0f));
            SetLabel(_gsEq3D, "", Color.white);
            SetText(_gsEqUi, "টেস্টটিউবে লঘু HCl আছে। এখনো কিছু দেওয়া হয়নি।");
            HideResult();
            Note(_gsMsg, "নিচের কাচের পাত্র থেকে বা বাঁ দিক থেকে একটি পদার্থ বেছে \"এসিডে দিন\" চাপুন।");
        }

        void ResetGs()
        {
            // These flags make each one-time result fire at most once per session. Only this
            // method clears them.
            _gsPopped = _gsOut = _gsMilky = _gsCuQuiet = false;
            // Columns 1–3 of every row are blanked. Column 0 is left as it is.
            for (int r = 0; r < _gsRows.Count; r++)
                for (int c = 1; c < 4; c++)
                    SetText(_gsRows[r][c], "–");
            // Selects sample 0 before the tube reset, so that GsFreshTube's messages apply to a
            // defined pick.
            GsChoose(0);
            GsFreshTube();
            SetExtents(5.1f, 3.1f);
            SetTitle(AcidContent.PartLabels[3], Color.white);
            QRestart(_gsQ);
            GsUI();
        }

        void GsDrop()
        {
            // Only one sample can be in the tube at a time. Dropping again first discards the
            // current reaction.
            if (_gsIn >= 0) GsFreshTube();
            _gsIn = _gsPick;
            _gsLeft = 1f;
            _gsDropT = 0f;
            var t = _gsPiece[_gsIn];
            t.gameObject.SetActive(true);
            t.localScale = Vector3.one;
            // Start 3.6 above the tube's base. UpdateGs lowers the piece from here while _gsDropT
            // runs from 0 to 1.
            t.localPosition = new Vector3(0f, 0.6f + 3f, 0f);
            SetText(_gsEqUi, GsEq[_gsIn]);
            SetLabel(_gsEq3D, P(GsEq[_gsIn]), Hex("dee2e6", 1f));
            Note(_gsMsg, GsNames[_gsIn] + " লঘু HCl-এ দেওয়া হলো। দেখুন কী হয়।");
            // Gas code 1 means H2 and 2 means CO2. Any other value is recorded as no gas.
            SetText(_gsRows[_gsIn][1], GsGas[_gsIn] == 1 ? "H<sub>2</sub>" : GsGas[_gsIn] == 2 ? "CO<sub>2</sub>" : "নেই");
            GsUI();
        }

        void GsSplint()
        {
            // Ignored while the splint is already moving or held at the mouth.
            if (_gsSplintStage != 0) return;
            // Removes the delivery tube so that gas can collect again. While routed, UpdateGs
            // drains the gas amount instead of filling it.
            if (_gsRoute) { _gsRoute = false; _gsDelivery.gameObject.SetActive(false); }
            _gsSplintStage = 1;
            _gsSplintT = 0f;
            _gsSplintFlame.target = 1f;
            GsUI();
        }

        void GsLimeTest()
        {
            // Routing needs a sample in the tube. Each call toggles the delivery tube on or off.
            if (_gsIn < 0) return;
            _gsRoute = !_gsRoute;
            _gsDelivery.gameObject.SetActive(_gsRoute);
            if (_gsRoute) Note(_gsMsg, "ছিপি লাগিয়ে নল দিয়ে গ্যাস চুনের পানিতে পাঠানো হচ্ছে।");
            GsUI();
        }

        /// <summary>
        /// Called once, when the splint arrives at the mouth (stage 1 to 2). The result depends on
        /// both the gas type and whether at least 0.18 of gas has collected.
        /// </summary>
        void GsSplintResult()
        {
            var mouth = GsOff + _gsMouth;
            int type = _gsIn >= 0 ? GsGas[_gsIn] : 0;
            if (_gsGasAmt < 0.18f || type == 0)
            {
                // Sample index 2 gets its own no-reaction message. Any other case with too little
                // gas asks the user to wait.
                ShowResult(_gsIn == 2
                    ? "তামা লঘু HCl-এর সাথে বিক্রিয়া করে না, তাই কোনো গ্যাস নেই। কাঠি স্বাভাবিকভাবেই জ্বলছে।"
                    : "টেস্টটিউবে এখনো যথেষ্ট গ্যাস জমেনি। কয়েক সেকেন্ড বুদবুদ উঠতে দিন, তারপর আবার কাঠি ধরুন।", 2);
                if (_gsIn >= 0) SetText(_gsRows[_gsIn][2], "পরিবর্তন নেই");
                return;
            }

            if (type == 1)
            {
                _gsPopped = true;
                // The pop uses up the gas, so a second pop needs the tube to refill. _gsPopT = 0.9
                // drives the label's grow-and-fade in UpdateGs.
                _gsGasAmt = 0f;
                _gsPopT = 0.9f;
                _gsPop.gameObject.SetActive(true);
                Burst(mouth + new Vector3(0f, 0.15f, 0f), Hex("ffa94d", 1f), 40, 2.2f, 0.12f, 0.45f);
                Burst(mouth + new Vector3(0f, 0.15f, 0f), Hex("fff3bf", 1f), 20, 1.4f, 0.08f, 0.3f);
                SetText(_gsRows[_gsIn][2], "<color=#FFD43B>পপ শব্দ</color>");
                ShowResult("<b>পপ!</b> জ্বলন্ত কাঠি ধরতেই ছোট শব্দে জ্বলে উঠল। " +
                    "এটি <b>হাইড্রোজেন</b> গ্যাসের পরীক্ষা: 2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O", 1);
            }
            else
            {
                _gsOut = true;
                // The flame stays out until the splint finishes its return leg, where stage 3 sets
                // the target back to 1.
                _gsSplintFlame.target = 0f;
                for (int i = 0; i < 6; i++)
                    PuffAt(mouth + new Vector3(0f, 0.2f, 0f), new Vector3(Rnd(-0.1f, 0.1f), Rnd(0.3f, 0.6f), 0), Hex("adb5bd", 0.5f), 0.12f, 1.4f, 0.99f, 1.6f);
                SetText(_gsRows[_gsIn][2], "<color=#ADB5BD>নিভে যায়</color>");
                ShowResult("কাঠির আগুন <b>নিভে গেল</b>। CO<sub>2</sub> জ্বলে না, জ্বলতেও সাহায্য করে না। " +
                    "নিশ্চিত হতে চুনের পানিতে গ্যাস চালান।", 1);
            }
        }

        void UpdateGs(float dt)
        {
            // Does nothing until BuildGsStage has created the root.
            if (!_gsRoot) return;
            QTick(_gsQ, dt);
            StepFlame(_gsBurner, dt, _clock);
            StepFlame(_gsSplintFlame, dt, _clock + 3f);
            StepFizz(_gsFizzA, dt);
            StepFizz(_gsFizzB, dt);

            if (_gsDropT >= 0f && _gsIn >= 0)
            {
                // At 1.6 per second, the drop takes 1/1.6 ≈ 0.63 s. Squaring u makes the fall
                // speed up from y = 3.6 down to 0.05.
                _gsDropT += dt * 1.6f;
                float u = Mathf.Clamp01(_gsDropT);
                _gsPiece[_gsIn].localPosition = new Vector3(0, Mathf.Lerp(0.6f + 3f, 0.05f, u * u), 0);
                if (u >= 1f) _gsDropT = -1f;
            }

            float rate = 0f;
            // Reaction starts only after the drop animation has ended (_gsDropT < 0) and while
            // some of the sample remains.
            if (_gsIn >= 0 && _gsDropT < 0f && _gsLeft > 0f)
            {
                rate = GsRate[_gsIn];
                if (rate > 0f)
                {
                    // The sample is used up at rate/900 per second and shrinks from scale 1 to
                    // 0.25. A rate of 30, for example, uses it up in 30 s. Unrouted gas fills at
                    // rate/60 per second (0.5/s, so full in 2 s), and routed gas drains at 0.3/s.
                    _gsLeft = Mathf.Max(0f, _gsLeft - dt * rate / 900f);
                    _gsPiece[_gsIn].localScale = Vector3.one * Mathf.Lerp(0.25f, 1f, _gsLeft);
                    if (!_gsRoute) _gsGasAmt = Mathf.Min(1f, _gsGasAmt + dt * rate / 60f);
                    else _gsGasAmt = Mathf.Max(0f, _gsGasAmt - dt * 0.3f);
                }
                else
                {
                    // A zero rate counts as quiet time. After 2.5 s, row 2's test columns are
                    // filled in, once per session through _gsCuQuiet.
                    _gsQuietT += dt;
                    if (_gsQuietT > 2.5f && !_gsCuQuiet)
                    {
                        _gsCuQuiet = true;
                        SetText(_gsRows[2][2], "পরিবর্তন নেই");
                        SetText(_gsRows[2][3], "পরিবর্তন নেই");
                        ShowResult("তামা দেওয়ার পর কোনো বুদবুদ নেই। সক্রিয়তা সিরিজে তামা হাইড্রোজেনের নিচে, তাই লঘু এসিড থেকে H<sub>2</sub> সরাতে পারে না।", 2);
                        GsUI();
                    }
                }
            }
            // Bubbling in the acid weakens to 30% as the sample runs out, and it is zero when no
            // gas is being produced.
            if (_gsFizzA != null) _gsFizzA.rate = rate * Mathf.Lerp(0.3f, 1f, _gsLeft);

            // The limewater bubbles only while the gas is routed and still being produced.
            bool fizzing = _gsRoute && rate > 0f && _gsLeft > 0f;
            if (_gsFizzB != null) _gsFizzB.rate = fizzing ? rate * 0.6f : 0f;

            if (fizzing && GsGas[_gsIn] == 2)
            {
                // Milkiness rises by 0.22/s, so it passes 0.6 after about 2.7 s of routing CO2.
                // The result and celebration fire once per session through _gsMilky.
                _gsMilk = Mathf.Min(1f, _gsMilk + dt * 0.22f);
                TintColor(_gsB.liquid, GsLime(_gsMilk));
                if (_gsMilk > 0.6f && !_gsMilky)
                {
                    _gsMilky = true;
                    SetText(_gsRows[_gsIn][3], "<color=#F1F3F5>ঘোলা</color>");
                    ShowResult("চুনের পানি <b>দুধের মতো ঘোলা</b> হলো! " +
                        "Ca(OH)<sub>2</sub> + CO<sub>2</sub> → CaCO<sub>3</sub>↓ + H<sub>2</sub>O. " +
                        "সাদা CaCO<sub>3</sub> অদ্রবণীয়, তাই ঘোলা দেখায়।", 1);
                    Celebrate(GsOff + GsTubeB + new Vector3(0, 1.2f, 0));
                    GsUI();
                }
            }
            else if (fizzing && GsGas[_gsIn] == 1 && !_gsH2Lime)
            {
                _gsH2Lime = true;
                SetText(_gsRows[_gsIn][3], "পরিবর্তন নেই");
                Note(_gsMsg, "H₂ চুনের পানির সাথে বিক্রিয়া করে না, তাই পানি স্বচ্ছই থাকছে।");
            }

            // The splint moves through stages. Stage 1 travels to the mouth in 1.1 s, stage 2
            // holds for 1.6 s, stage 3 returns in 1.1 s, and stage 0 is idle. GsSplint is the only
            // way to start stage 1.
            if (_gsSplintStage > 0)
            {
                _gsSplintT += dt;
                Vector3 mouth = _gsMouth + new Vector3(0.06f, 0.08f, 0);
                if (_gsSplintStage == 1)
                {
                    // SmoothStep eases the motion, and sin(u·π)·0.8 lifts the path into an arc
                    // that peaks 0.8 above the straight line at the midpoint.
                    float u = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_gsSplintT / 1.1f));
                    Vector3 p = Vector3.Lerp(_gsSplintHome, mouth, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.8f;
                    _gsSplint.localPosition = p;
                    _gsSplint.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(18f, -12f, u));
                    if (u >= 1f)
                    {
                        // Resetting the timer before GsSplintResult gives the hold stage a full
                        // 1.6 s.
                        _gsSplintStage = 2;
                        _gsSplintT = 0f;
                        GsSplintResult();
                    }
                }
                else if (_gsSplintStage == 2)
                {
                    if (_gsSplintT > 1.6f) { _gsSplintStage = 3; _gsSplintT = 0f; }
                }
                else
                {
                    float u = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_gsSplintT / 1.1f));
                    _gsSplint.localPosition = Vector3.Lerp(mouth, _gsSplintHome, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.8f;
                    _gsSplint.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(-12f, 18f, u));
                    if (u >= 1f)
                    {
                        _gsSplintStage = 0;
                        // Relights the splint and refreshes the buttons, since GsUI treats any
                        // stage other than 0 as busy.
                        _gsSplintFlame.target = 1f;
                        GsUI();
                    }
                }
            }

            if (_gsPopT > 0f)
            {
                _gsPopT -= dt;
                // Scale grows from 1 to 1.72 as the timer runs from 0.9 to 0. Alpha stays full
                // until 0.5 s remain, then fades. For example, at 0.25 s the scale is 1.52 and
                // alpha is 0.5.
                float g = 1f + (0.9f - Mathf.Max(0f, _gsPopT)) * 0.8f;
                _gsPop.transform.localScale = Vector3.one * g;
                _gsPop.color = new Color(1f, 0.83f, 0.23f, Mathf.Clamp01(_gsPopT / 0.5f));
                if (_gsPopT <= 0f) _gsPop.gameObject.SetActive(false);
            }

            // Percentages are formatted through AcidContent.Bn. A sample that gives no gas shows
            // text instead of a number.
            SetMeter(_gsMGas, _gsGasAmt, _gsIn >= 0 && GsGas[_gsIn] > 0 ? AcidContent.Bn(Mathf.RoundToInt(_gsGasAmt * 100f)) + "%" : "নেই");
            SetMeter(_gsMLeft, _gsIn >= 0 ? _gsLeft : 0f, _gsIn >= 0 ? AcidContent.Bn(Mathf.RoundToInt(_gsLeft * 100f)) + "%" : "–");
        }

        /// <summary>
        /// Refreshes buttons, guide hints and the badge from the current state. It is called after
        /// every action that changes _gsIn, _gsRoute or _gsSplintStage.
        /// </summary>
        void GsUI()
        {
            bool busy = _gsSplintStage != 0;
            ButtonState(_gsAdd, false, busy);
            ButtonState(_gsSplintBtn, false, busy);
            // The lime button's second argument reflects whether gas is routed. It is also blocked
            // while no sample is in the tube.
            ButtonState(_gsLime, _gsRoute, busy || _gsIn < 0);
            SetPillText(_gsLime, _gsRoute ? "নল খুলে ফেলুন" : "চুনের পানিতে গ্যাস চালান");
            ShowActions(_gsAdd, _gsSplintBtn, _gsLime, _gsFresh);
            // While the quiz is still running it drives the guide. Otherwise the step index is 0
            // with an empty tube, 2 while routed, and 1 otherwise.
            if (_gsQ != null && !_gsQ.Over) QGuide(_gsQ);
            else
            {
                Guide(new[] { "একটি পদার্থ এসিডে দিন", "জ্বলন্ত কাঠি ধরুন", "চুনের পানিতে গ্যাস চালান" },
                    _gsIn < 0 ? 0 : _gsRoute ? 2 : 1);
                PointAll(new[] { _gsIn < 0 ? _gsAdd : _gsSplintBtn }, null);
            }
            UpdateBadge();
        }

        /// <summary>
        /// Badge text is the selected sample's short name plus the state of the tube. The tube may
        /// hold a different sample than the one selected.
        /// </summary>
        string GsBadge()
        {
            return GsShort[_gsPick] + (_gsIn >= 0
                ? " · " + (GsGas[_gsIn] == 1 ? "H₂ বের হচ্ছে" : GsGas[_gsIn] == 2 ? "CO₂ বের হচ্ছে" : "গ্যাস নেই")
                : " · এসিডে দেওয়া হয়নি");
        }

        void BuildGsControls(Transform content)
        {
            var L = VBox(content, 10f, "Gas Panel");
            _gsPills = Choices(L, "এসিডে কী দেবেন", GsNames, 15f, GsChoose, out _gsBox);
            // Quiz answers go straight to QPick on _gsQ, which ResetGs restarts and UpdateGs
            // ticks.
            _gsAsk = MakeAsk(L, "Gas Ask", 3, k => QPick(_gsQ, k));
            NoteCard(L, out _gsMsg);
            Pause(L);
            _gsAdd = ActionButton("এসিডে দিন", GsDrop);
            _gsSplintBtn = ActionButton("জ্বলন্ত কাঠি ধরুন", GsSplint);
            _gsLime = ActionButton("চুনের পানিতে গ্যাস চালান", GsLimeTest);
            // A new tube also needs GsUI, because GsFreshTube does not refresh the buttons itself.
            _gsFresh = ActionButton("নতুন টেস্টটিউব", () => { GsFreshTube(); GsUI(); });
            // Registered as the controls for part 3, the same index ResetGs uses for the title.
            _ctrlRoots[3] = L.gameObject;
        }
    }
}
