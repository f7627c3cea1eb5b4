/*
 * Drives the motion and electronics labs by type name through a player run. Each fact passes
 * `--add` and `--field` arguments to Run.Start, feeds the run inputs (clicks, typed text, slider
 * and dropdown sets, frame steps) and then reads a control's shown state through Show as text and
 * matches the formatted numbers. Run.Player.Added gives direct access to an added component, so a
 * fact can raise an animation event or call a setter the scene would call. Helpers such as Rows,
 * CollisionLab, PulleyLab, MirrorLab and FallingLab build the argument arrays that several facts
 * share. Range and TextureScrollSpeed reach into the scene through UnityPlayer.Find before or
 * during a run.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Part 2 (motion): 001's distance-time simulator and the motion, force and mirror labs.
    public class MotionTests
    {
        /// <summary>
        /// The simulator's type name, added on its own by most simulator facts and, in the
        /// procedural-car fact, with its car field pointed at the car object.
        /// </summary>
        const string Simulator = "PhysicsSim.SimulationController";

        [Fact]
        public void SimulatorAppliesTheThreeSegmentsTotalsTheJourneyAndPlaysIt()
        {
            var run = Run.Start("--add", Simulator);
            // Each segment's reference values stand in the fields: OA 0→15 in 6 s, AB 15→15 in 4 s, BC 15→0 in 6 s.
            run.Input("click buttonApply");
            // OA traced: a = (15 − 0) / 6 = 2.5 and s = (0 + 15) / 2 × 6 = 45. After a successful
            // Apply the hint moves on to AB, so Apply also advances the open segment.
            Assert.Contains("a = 2.5 ms<sup>-2</sup>   |   s = 45 m", run.Show("resultOA"));
            Assert.Contains("Phase AB", run.Show("hintText"));

            // Two more presses apply AB and then BC in that order, each from the values already in
            // the fields.
            run.Input("click buttonApply", "click buttonApply");
            // AB: a = (15 − 15) / 4 = 0 and s = 15 × 4 = 60. BC: a = (0 − 15) / 6 = −2.5 and s =
            // 45. The total is 45 + 60 + 45 = 150 m, and the play button only shows once the
            // journey is complete.
            Assert.Contains("a = 0 ms<sup>-2</sup>   |   s = 60 m", run.Show("resultAB"));
            Assert.Contains("a = -2.5 ms<sup>-2</sup>   |   s = 45 m", run.Show("resultBC"));
            Assert.Contains("text=\"150 m\"", run.Show("totalDistText"));
            Assert.Contains("buttonPlay [button]", run.Show("buttonPlay"));
            // The question table holds the journey's (t, v) columns, two a segment, running on from t = 0.
            var table = string.Join(" ", Regex.Matches(run.Show("questionTable"), "text=\"([^\"]*)\"").Select(m => m.Groups[1].Value).Skip(1));
            // The regex collects every text="..." value in order, and Skip(1) drops the first one
            // so the string starts at the time header. Each segment adds its midpoint and its end:
            // t = 3, 6 for OA, 8, 10 for AB and 13, 16 for BC. v at each midpoint is the segment's
            // mean speed, for example (0 + 15) / 2 = 7.5 at t = 3.
            Assert.Equal("সময়\\nt(s) 0 3 6 8 10 13 16 বেগ\\nv(ms<sup>-1</sup>) 0 7.5 15 15 15 7.5 0", table);

            // After 20 frames of play the phase readout names the first phase, and the distance
            // has left zero.
            run.Input("click buttonPlay", "frames 20");
            Assert.Contains("text=\"Acceleration\"", run.Show("telePhase"));
            Assert.DoesNotContain("Distance = 0.0 m", run.Show("teleDist"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChangingTheModeStopsAJourneyThatIsPlaying()
        {
            var run = Run.Start("--add", Simulator);
            // A full journey is applied and played first, so the mode change lands on a readout
            // that is already running.
            run.Input("click buttonApply", "click buttonApply", "click buttonApply", "click buttonPlay", "frames 20");
            Assert.DoesNotContain("Distance = 0.0 m", run.Show("teleDist"));

            // The results are cleared, and the readout stays cleared rather than running on.
            run.Input("set modeDropdown Single", "frames 30");
            // After 30 more frames the distance still reads 0.0 m, so the playback stopped rather
            // than being cleared once and then updated again.
            Assert.Contains("text=\"0.0 m\"", run.Show("teleDist"));
            Assert.Contains("Awaiting input...", run.Show("resultOA"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatorRejectsAZeroTimeAndABrokenContinuationAndKeepsTheEarlierResult()
        {
            var run = Run.Start("--add", Simulator);
            // A zero time is refused with a warning, and OA keeps its "Awaiting input..." state.
            run.Input("type inputT 0", "click buttonApply");
            Assert.Contains("Warning: Time (t) must be > 0", run.Show("messageText"));
            Assert.Contains("Awaiting input...", run.Show("resultOA"));

            // OA is applied with t = 6 and ends at 15. AB is then given u = 10, which does not
            // match that end, so AB is refused while OA's 45 m stays shown.
            run.Input("type inputT 6", "click buttonApply", "type inputU 10", "click buttonApply");
            Assert.Contains("Warning: Continuation: AB", run.Show("messageText"));
            Assert.Contains("s = 45 m", run.Show("resultOA"));
            Assert.Contains("Awaiting input...", run.Show("resultAB"));
        }

        [Fact]
        public void SimulatorAsksForTheEarlierSegmentsInContinuousModeButNotInSingleMode()
        {
            var run = Run.Start("--add", Simulator);
            // In continuous mode BC cannot be applied before OA, because each segment has to start
            // where the previous one ended.
            run.Input("set segmentDropdown BC", "click buttonApply");
            Assert.Contains("Warning: Before OA", run.Show("messageText"));

            run.Input("set modeDropdown Single", "set segmentDropdown BC", "click buttonApply");
            // In single mode BC is solved on its own from the field values: a = (0 − 15) / 6 =
            // −2.5 and s = 45. The total is this one segment's 45 m.
            Assert.Contains("a = -2.5 ms<sup>-2</sup>   |   s = 45 m", run.Show("resultBC"));
            Assert.Contains("text=\"45 m\"", run.Show("totalDistText"));
            Assert.Contains("Single mode: only segment BC", run.Show("hintText"));
            // The table then ends with only BC's three samples, t = 0, 3, 6 and v = 15, 7.5, 0,
            // counted from the segment's own start.
            Assert.EndsWith(" 0 3 6 বেগ\\nv(ms<sup>-1</sup>) 15 7.5 0",
                string.Join(" ", Regex.Matches(run.Show("questionTable"), "text=\"([^\"]*)\"").Select(m => m.Groups[1].Value)));
            // QuestionTableView hides the journey's other columns and marks the segment's border samples (t = 0 and 6).
            var cells = UnityPlayer.Find("questionTable/Table/Row_Time").GetComponentsInChildren<Image>().Skip(1).Select(i => i.color == new UnityEngine.Color(1f, 0.92f, 0.62f));
            Assert.Equal(new[] { true, false, true }, cells);
        }

        [Fact]
        public void SimulatorShowsTheOpenSegmentsFormulaAsTheSlidersMoveAndResetsTheJourney()
        {
            var run = Run.Start("--add", Simulator);
            // The ranges are set before any slider value. A Slider keeps its default 0 to 1 range
            // otherwise, and it would clamp 12 down to 1.
            Range("sliderU", 0, 30); Range("sliderV", 0, 30); Range("sliderT", 0, 20);
            // V = 12 and T = 4, with u left at 0, give the live formula a = (12 − 0) / 4. The
            // slider value is also copied into the matching input field.
            run.Input("set sliderV 12", "set sliderT 4");
            Assert.Contains("text=\"a = \\\\frac{12 - 0}{4}\"", run.Show("OAaFormulaDisplay"));
            Assert.Contains("[input \"12\"]", run.Show("inputV"));

            run.Input("click buttonApply");
            // a = 3 and s = (0 + 12) / 2 × 4 = 24.
            Assert.Contains("a = 3 ms<sup>-2</sup>   |   s = 24 m", run.Show("resultOA"));
            // AB is given u = 12 so that it continues from OA's end, then BC is applied. Reset
            // afterwards brings OA back to "Awaiting input..." and the total back to a dash.
            run.Input("type inputU 12", "click buttonApply", "click buttonApply");
            run.Input("click buttonReset");
            Assert.Contains("Awaiting input...", run.Show("resultOA"));
            Assert.Contains("text=\"— m\"", run.Show("totalDistText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PressureLabWorksOutForceAreaAndPressureForEachShape()
        {
            var run = Run.Start("--add", "PhysicsSim.PressureSim");
            // The first shape's default: 49 N over 0.01 m² gives 4,900 Pa, written with a
            // thousands separator.
            Assert.Contains("P = F ÷ A = 49 ÷ 0.01 = 4,900 Pa", run.Show("stepsText"));

            run.Input("set shapeDropdown 1");
            // Shape 1 uses the rectangle area 0.15 × 0.1 = 0.015 m². 49 / 0.015 = 3266.7, shown
            // rounded as 3,267 Pa.
            Assert.Contains("A = L × B = 0.15 × 0.1 = 0.015 m²", run.Show("stepsText"));
            Assert.Contains("text=\"3,267 Pa\"", run.Show("pressureText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerConceptShowsTheWorkAndEachMotorsPower()
        {
            var run = Run.Start("--add", "PhysicsSim.PowerConceptController");
            // The default weight is 490 N over a height of 8 m, so the work is 3920 J. Motor 2's
            // 392 W means 3920 J in 10 s.
            Assert.Contains("W = mgh = 490 × 8 = <b>3920 J</b>", run.Show("derivationText"));
            Assert.Contains("text=\"P = 392 W\"", run.Show("motor2PowerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerConceptFollowsTheMassSnapsATypedTimeToItsStepAndPlays()
        {
            const string type = "PhysicsSim.PowerConceptController";
            // Rows binds the mass row to massSlider and the time2 row's input to time2Input.
            // Without those bindings the typed and set values would reach no row.
            var run = Run.Start(new[] { "--add", type }.Concat(Rows(type, "mass.slider=massSlider", "time2.input=time2Input")).ToArray());
            run.Input("set massSlider 20", "type time2Input 3.3");
            // A 20 kg mass gives a weight of 20 × 9.8 = 196 N and a work of 196 × 8 = 1568 J.
            Assert.Contains("W = mgh = 196 × 8 = <b>1568 J</b>", run.Show("derivationText"));
            // 3.3 s snaps to the 0.5 s grid from 1 s: 3.5 s, so P = 1568 / 3.5.
            Assert.Contains("[input \"3.5\"]", run.Show("time2Input"));
            // 1568 / 3.5 = 448 W.
            Assert.Contains("text=\"P = 448 W\"", run.Show("motor2PowerText"));
            // Text that is not a number is refused, and the field goes back to the last accepted
            // 3.5.
            run.Input("type time2Input abc");
            Assert.Contains("[input \"3.5\"]", run.Show("time2Input"));

            // The marker's shown state is stored before play, and after 60 frames of play it must
            // have changed.
            var marker = run.Show("markerDot1");
            run.Input("click playButton", "frames 60");
            Assert.NotEqual(marker, run.Show("markerDot1"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyLabFindsTheHeightWhereOneEnergyIsNTimesTheOther()
        {
            var run = Run.Start("--add", "PhysicsLab.Energy.EnergySimulationController");
            // The starting case gives x = 33.33 m, before any control is moved.
            Assert.Contains("text=\"x = 33.33 m\"", run.Show("targetHeightText"));

            // With multiplier 3 and height 90 under the starting condition, x = 3h / (3 + 1) = 3 ×
            // 90 / 4 = 67.5.
            run.Input("set heightSlider 90", "set multiplierSlider 3");
            Assert.Contains("text=\"x = 3h / (3 + 1)\"", run.Show("formulaText"));
            Assert.Contains("text=\"x = 67.5 m\"", run.Show("targetHeightText"));

            // The button switches the condition to Ek = 3 × Ep. The height becomes x = h / (n + 1)
            // = 90 / 4 = 22.5.
            run.Input("click ekEqualsNTimesEpButton");
            Assert.Contains("text=\"Ek = 3 × Ep\"", run.Show("conditionText"));
            Assert.Contains("text=\"x = 22.5 m\"", run.Show("targetHeightText"));

            run.Input("type heightInput abc");
            // Non-numeric text in the height field is refused, and the field shows the last
            // accepted height with its unit.
            Assert.Contains("[input \"90 m\"]", run.Show("heightInput"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MirrorLabLocatesTheImageForConcaveAndConvexMirrors()
        {
            var run = Run.Start("--add", "MirrorSim.MirrorUIBindings");
            // The default object sits at u = 2 in front of a concave mirror with f = 1. 1/v = 1/f
            // − 1/u = 1 − 0.5 gives v = 2, and m = −v/u = −1: real, inverted, same size.
            Assert.Contains("u = 2 m   |   v = 2 m   |   m = -1x   |   Real Image, Inverted, Same size", run.Show("objectReadoutText"));

            run.Input("set objectDistanceSlider 0.5", "frames 10");
            // At u = 0.5, inside the focal length, 1/v = 1 − 2 = −1, so v = −1 and m = −(−1)/0.5 =
            // 2: a virtual, upright, enlarged image.
            Assert.Contains("v = -1 m   |   m = 2x   |   Virtual Image, Upright, Enlarged", run.Show("objectReadoutText"));

            run.Input("set mirrorTypeDropdown Convex", "frames 10");
            // Choosing convex flips the sign of R and f to −2 and −1. At u = 0.5, 1/v = −1 − 2 =
            // −3, so v = −0.333 and m = 0.333 / 0.5 = 0.667.
            Assert.Contains("Convex Mirror   |   R = -2 m   |   f = -1 m", run.Show("mirrorReadoutText"));
            Assert.Contains("v = -0.333 m   |   m = 0.667x   |   Virtual Image, Upright, Diminished", run.Show("objectReadoutText"));
            // At u = |f| = 1 m its image is still virtual, at 1/(1/f - 1/u) = -0.5 m, not at infinity.
            run.Input("set objectDistanceSlider 1", "frames 10");
            // m = 0.5 / 1 = 0.5.
            Assert.Contains("v = -0.5 m   |   m = 0.5x   |   Virtual Image, Upright, Diminished", run.Show("objectReadoutText"));

            run.Input("type radiusInput 4", "frames 10");
            // Typing the positive radius 4 while convex is selected gives a concave mirror again,
            // with f = R / 2 = 2. The typed radius's sign therefore sets the mirror type.
            Assert.Contains("Concave Mirror   |   R = 4 m   |   f = 2 m", run.Show("mirrorReadoutText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BulletLabWorksOutTheDecelerationAndFiresThroughTheBlock()
        {
            // fireFallbackDelay is set to 0 so that a play press moves the bullet without any gun
            // animation event. The event-driven path is covered by the GunEvent facts below.
            var run = Run.Start("--add", "BulletLab.BulletLab", "--field", "BulletLab.BulletLab.fireFallbackDelay=0");
            run.Input("set presetDropdown 1");
            Assert.Contains("a = -23438 ms<sup>-2</sup>", run.Show("answerText"));
            Assert.Contains("= 1.333 cm", run.Show("answerText"));

            // After 20 frames of play both the clock and the depth have left zero.
            run.Input("click playButton", "frames 20");
            Assert.DoesNotContain("t = 0.00 s", run.Show("readT"));
            Assert.DoesNotContain("text=\"0.00 cm\"", run.Show("readDepth"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            [Fact]
        public void NumberSystemConverterShowsBinaryOctalAndHexAndTakesNoNegatives()
        {
            var run = Run.Start("--add", "Phys.HSC_Part2.CH10.NumberSystemVisualizer");
            run.Input("type decimalInput 45", "click convertButton");
            // 45 = 32 + 8 + 4 + 1 = 101101 in binary, 5 × 8 + 5 = 55 in octal, and 2 × 16 + 13 =
            // 2D in hex.
            Assert.Contains("text=\"101101\"", run.Show("binaryText"));
            Assert.Contains("text=\"55\"", run.Show("octalText"));
            Assert.Contains("text=\"2D\"", run.Show("hexText"));

            // A negative number is refused. The input field is reset to 0, and the binary output
            // shows 0.
            run.Input("type decimalInput -3", "click convertButton");
            Assert.Contains("text=\"0\"", run.Show("binaryText"));
            Assert.Contains("[input \"0\"]", run.Show("decimalInput"));
        }

        [Fact]
        public void AmplifierMultipliesTheInputAndSaturatesAtItsCap()
        {
            var run = Run.Start("--add", "Phys.HSC_Part2.CH10.WaveAmplifierBySlider");
            run.Input("set inputSlider 0.5");
            Assert.Contains("text=\"Input Volume 0.15\"", run.Show("inputVolumeText"));
            Assert.Contains("text=\"Output Volume 0.80\"", run.Show("outputVolumeText"));

            run.Input("set inputSlider 1");
            // At full input the output reads 1.00, the cap, instead of growing with the input.
            Assert.Contains("text=\"Output Volume 1.00\"", run.Show("outputVolumeText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The labs' parameter rows are [Serializable] rows of the component: the scene gives each its id and controls.
        static string[] Rows(string type, params string[] rows) =>
            rows.SelectMany(r => new[] { "--field", $"{type}.{r}" }).ToArray();

        // A slider's range is the scene's: set as the scene holds it.
        static void Range(string slider, float min, float max)
        {
            // The slider is looked up by its object name in the running scene, so Range has to be
            // called after Run.Start.
            var s = UnityPlayer.Find(slider).GetComponent<Slider>();
            // Both ends are set together. The slider's current value is not set here, so it stays
            // wherever the lab's own code left it.
            s.minValue = min; s.maxValue = max;
        }

        /// <summary>
        /// The friction lab's type name, shared by the two friction facts.
        /// </summary>
        const string Friction = "FrictionLab.FrictionLab";

        [Fact]
        public void FrictionLabSolvesEachPresetAndSlidesTheBox()
        {
            var run = Run.Start("--add", Friction);
            run.Input("set presetDropdown 1", "frames 6");
            // Preset 1 solves for an applied force of 499.8 N, shown both in the formula and in
            // the answer line.
            Assert.Contains("\\\\therefore F = \\\\mathbf{499.8\\\\ N}", run.Show("formulaText"));
            Assert.Contains("F = 499.8 N", run.Show("answerText"));

            run.Input("click playButton", "frames 30");
            // Once played, the velocity readout no longer shows 0.0 behind its two no-break
            // spaces, and the acceleration reads 2.24.
            Assert.DoesNotContain(">\u00a0\u00a00.0<", run.Show("readV"));
            Assert.Contains("2.24", run.Show("readA"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FrictionLabHoldsTheBoxWhileTheForceStaysWithinTheFrictionLimit()
        {
            // Rows gives the force row the id F and binds it to forceSlider, so setting the slider
            // changes the applied force.
            var run = Run.Start(new[] { "--add", Friction }.Concat(Rows(Friction, "rowF.id=F", "rowF.slider=forceSlider")).ToArray());
            // 60 kg at μ = 0.5: the limit is 294 N; 200 N does not move the box, and static friction matches it.
            run.Input("set forceSlider 200", "frames 6");
            // Static friction matches the applied 200 N, the acceleration stays 0, and the formula
            // shows 200 ≤ 294, the limit 0.5 × 60 × 9.8.
            Assert.Contains("mg,  a = 0  (", run.Show("answerText"));
            Assert.Contains(">200<", run.Show("readFr"));
            Assert.Contains("\\\\Rightarrow 200 \\\\le 294", run.Show("formulaText"));
        }

        const string Momentum = "MomentumLab.MomentumLab";

        [Fact]
        public void MomentumLabWorksOutTheFinalVelocityAndMomentumAndSolvesForTheMass()
        {
            // Rows binds the acceleration row to accelSlider.
            var run = Run.Start(new[] { "--add", Momentum }.Concat(Rows(Momentum, "rowA.id=a", "rowA.slider=accelSlider")).ToArray());
            run.Input("set accelSlider 4", "frames 6");
            // With a = 4 the final velocity comes to 50 m/s and the momentum to 250 kg m/s. That
            // makes the mass 250 / 50 = 5 kg.
            Assert.Contains("\\\\therefore v = 50\\\\ \\\\text{ms}^{-1}", run.Show("formulaText"));
            Assert.Contains("\\\\therefore P = 250\\\\ \\\\text{kg ms}^{-1}", run.Show("formulaPText"));

            run.Input("click modeButtonM", "frames 6");
            // Mode M solves the momentum equation for the mass instead, as 250 / 50.
            Assert.Contains("m = \\\\frac{250}{50}", run.Show("formulaPText"));

            run.Input("click playButton", "frames 30");
            // After play the velocity readout has moved off its starting 10.0.
            Assert.DoesNotContain(">10.0<", run.Show("readV"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The recoil lab's type name, used with the mass and speed rows bound by Rows.
        /// </summary>
        const string Gun = "PhysicsLab.GunRecoilLab";

        [Fact]
        public void GunRecoilLabDerivesTheRecoilAndFiresOnTheAnimationsEvent()
        {
            // Besides the lab and its rows, a GunFireEventRelay is added on the object anim, with
            // its lab field pointed at the lab. The relay is how the animation event reaches the
            // lab.
            var run = Run.Start(new[] { "--add", Gun }
                .Concat(Rows(Gun, "mBullet.slider=bulletMass", "MGun.slider=gunMass", "vBullet.slider=bulletSpeed", "vBullet.inputField=speedInput"))
                .Concat(new[] { "--add", "PhysicsLab.GunFireEventRelay@anim", "--field", "PhysicsLab.GunFireEventRelay@anim.lab=GunRecoilLab" }).ToArray());
            run.Input("set bulletMass 0.1", "frames 6");
            // V = −(m v) / M. With the gun mass of 4 shown by the clamp fact's formula, −(0.1 × v)
            // / 4 = −5 gives a bullet speed of 200.
            Assert.Contains("\\\\therefore V= -5\\\\ \\\\text{ms}^{-1}", run.Show("derivationText"));

            // Fire plays the gun's animation and waits; the animation's event reaches the lab through the relay.
            var animator = UnityPlayer.Find("anim").GetComponent<UnityEngine.Animator>();
            // The animator's current state hash is taken before firing, as the idle state to
            // compare against.
            int idle = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            // Fire changes the animator's state, but the velocity stays 0.00 because the lab waits
            // for the event.
            run.Input("click fireButton", "frames 30");
            Assert.NotEqual(idle, animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            // The readout pads its number with a figure space.
            Assert.Contains(">\u20070.00<", run.Show("velocityText"));
            ((PhysicsLab.GunFireEventRelay)run.Player.Added["PhysicsLab.GunFireEventRelay@anim"]).FireNow();
            run.Input("frames 30");
            // After the event the recoil velocity is no longer zero, and the bullet is no longer
            // at x = 2.90.
            Assert.DoesNotContain(">\u20070.00<", run.Show("velocityText"));
            Assert.DoesNotContain("bullet pos=(2.90", run.Show("bullet"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GunRecoilLabClampsATypedSpeedToItsRange()
        {
            var run = Run.Start(new[] { "--add", Gun }
                .Concat(Rows(Gun, "mBullet.slider=bulletMass", "MGun.slider=gunMass", "vBullet.slider=bulletSpeed", "vBullet.inputField=speedInput")).ToArray());
            run.Input("type speedInput 900", "frames 6");
            // 900 is above the speed row's range, so the field shows 500 and the derivation uses
            // −(0.05 × 500) / 4.
            Assert.Contains("[input \"500\"]", run.Show("speedInput"));
            Assert.Contains("\\\\frac{-(0.05 \\\\times 500)}{4}", run.Show("derivationText"));
        }

        const string Collision = "PhysicsLab.MomentumCollisionLab";
        /// <summary>
        /// Builds the collision lab's arguments, binding each of the five rows (m1, v01, m2, v02,
        /// e) to a slider of the same name.
        /// </summary>
        static string[] CollisionLab() => new[] { "--add", Collision }
            .Concat(Rows(Collision, "m1.slider=m1", "v01.slider=v01", "m2.slider=m2", "v02.slider=v02", "e.slider=e")).ToArray();

        [Fact]
        public void CollisionLabConservesMomentumThroughAnElasticHit()
        {
            var run = Run.Start(CollisionLab());
            // The balls are played for 70 frames after setting v02 to 8, which gives them time to
            // meet.
            run.Input("set v02 8", "click playButton", "frames 70");
            // The momentum after the hit is 2 × 9.2 + 3 × 3.2 = 18.4 + 9.6 = 28, equal to the
            // total before the hit, as the comparison line shows.
            Assert.Contains("= 2 \\\\times 9.2 + 3 \\\\times 3.2 = 28", run.Show("derivationText"));
            Assert.Contains("Before: <b>28</b> = After: <b>28</b>", run.Show("compareText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CollisionLabSaysTheBallsNeverMeetWhenTheRearOneIsNotFaster()
        {
            var run = Run.Start(CollisionLab());
            // With v02 = 1 the lab shows its banglaText message and no momentum comparison,
            // because the balls never meet.
            run.Input("set v02 1");
            Assert.Contains("banglaText", run.Show("MomentumCollisionLab"));
            Assert.DoesNotContain("compareText", run.Show("MomentumCollisionLab"));
        }

        const string Pulley = "PhysicsLab.Pulley.PulleyLabUI";
        /// <summary>
        /// Builds the pulley lab's arguments. Row 0 is m1, bound to a slider; row 1 is μ, bound to
        /// a typed input.
        /// </summary>
        static string[] PulleyLab() => new[] { "--add", Pulley }
            .Concat(Rows(Pulley, "rows[0].id=m1", "rows[0].slider=m1Slider", "rows[1].id=mu", "rows[1].input=muInput")).ToArray();

        [Fact]
        public void PulleyLabSolvesTheAccelerationAndTensions()
        {
            var run = Run.Start(PulleyLab());
            run.Input("set m1Slider 10", "frames 6");
            // The driving force (m2 − m1) × g = 294 N with m1 = 10 means m2 − m1 = 30, so m2 = 40.
            Assert.Contains("F = (m_2 - m_1) \\\\times g = 294 N", run.Show("workingText"));
            Assert.Contains("Moving: m2 falls, m1 rises", run.Show("stateText"));
            Assert.Contains("text=\"10 kg\"", run.Show("massM1Text"));

            // m2 falls and m1 rises as the table block slides.
            run.Input("click playButton", "frames 30");
            // After 30 frames m2's block is below its rest height and m1's is above it. Only the
            // leading digits of each position are matched.
            Assert.Contains("blockM2 pos=(0.00, -0.", run.Show("lab"));
            Assert.Contains("blockM1 pos=(0.00, 0.1", run.Show("lab"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PulleyLabHoldsStillWhenFrictionOutweighsTheDrive()
        {
            var run = Run.Start(PulleyLab());
            // m1 = 40 matches the m2 of 40 found above, so the drive is 0, and a μ of 1.5 keeps
            // the table block still.
            run.Input("set m1Slider 40", "type muInput 1.5", "frames 6");
            Assert.Contains("Static: friction holds the block", run.Show("stateText"));
            Assert.Contains("|F| \\\\le f_{max}, a = 0", run.Show("workingText"));
        }

        [Fact]
        public void ForceLabWorksOutTheForceFromTheChangeOfVelocity()
        {
            const string type = "ForceLab.ForceLab";
            var run = Run.Start(new[] { "--add", type }.Concat(Rows(type, "rowM.id=m", "rowM.slider=massSlider")).ToArray());
            run.Input("set massSlider 50", "frames 6");
            // F = m (v − u) / t = 50 × (45 − 15) / 5 = 300.
            Assert.Contains("F = 50 \\\\times \\\\frac{45 - 15}{5}", run.Show("formulaSecondText"));
            Assert.Contains(" F = 300 N", run.Show("answerText"));

            run.Input("set presetDropdown 1", "frames 6");
            // Preset 1 gives 900 N, and playing it moves the time readout off 0.0.
            Assert.Contains(" F = 900 N", run.Show("answerText"));
            run.Input("click playButton", "frames 30");
            Assert.DoesNotContain(">\u00a0\u00a00.0<", run.Show("readT"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ForceLabBrakingPresetGivesTheTimeToStopNotTheTimeToHalfSpeed()
        {
            const string type = "ForceLab.ForceLab";
            var run = Run.Start(new[] { "--add", type }.Concat(Rows(type, "rowM.id=m", "rowM.slider=massSlider")).ToArray());
            run.Input("set presetDropdown 6", "frames 6");
            // u = 30 falls to 15 over 50 m: a = -6.75, so the car stops after 30 / 6.75 = 4.44 s.
            Assert.Contains(" F = 675 N ,  t = 4.44 s", run.Show("answerText"));
            Assert.Contains("\\\\frac{0 - 30}{-6.75}", run.Show("formulaThirdText"));
        }

        const string ForceSim = "PhysicsSim.ForceSimController";
        /// <summary>
        /// Builds the force simulator's arguments. Mass and time are bound to a slider and a typed
        /// input, and the v, u and s rows get ids but no controls.
        /// </summary>
        static string[] ForceSimLab() => new[] { "--add", ForceSim }.Concat(Rows(ForceSim, "rowMass.id=m", "rowMass.slider=massSlider",
            "rowTime.id=t", "rowTime.input=timeInput", "rowFinalVelocity.id=v", "rowInitialVelocity.id=u", "rowDistance.id=s")).ToArray();

        [Fact]
        public void ForceSimulatorSolvesTheForceAndDrivesTheCar()
        {
            var run = Run.Start(ForceSimLab());
            run.Input("set massSlider 20", "type timeInput 10", "frames 6");
            // F = m (v − u) / t = 20 × (30 − 0) / 10 = 60.
            Assert.Contains("text=\"F = 60 N\"", run.Show("resultText"));
            Assert.Contains("F = \\\\frac{20 \\\\times (30 - 0)}{10}", run.Show("solutionText"));

            run.Input("click playButton", "frames 30");
            // After play the live velocity readout no longer reads 0.0.
            Assert.DoesNotContain(">0.0<", run.Show("liveVelocity"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ForceSimulatorClampsATypedTimeToItsRange()
        {
            var run = Run.Start(ForceSimLab());
            // 99 s is above the time row's range and is held at 20. With the default 10 kg mass
            // this gives 10 × (30 − 0) / 20.
            run.Input("type timeInput 99", "frames 6");
            Assert.Contains("F = \\\\frac{10 \\\\times (30 - 0)}{20}", run.Show("solutionText"));
        }

        [Fact]
        public void TwoBodyLabAppliesTheInverseSquareLawToEachPreset()
        {
            var run = Run.Start("--add", "PhysicsSim.TwoBodyForceLab");
            // The scene's ranges are set first, so the preset's masses of 50 and 100 and its
            // distance of 12 are not clamped.
            Range("m1Slider", 1, 1000); Range("m2Slider", 1, 1000); Range("dSlider", 1, 100);
            run.Input("set presetDropdown 1", "frames 6");
            Assert.Contains("\\\\times 50 \\\\times 100}{12^2}", run.Show("workText"));
            // G × 50 × 100 / 12² with G ≈ 6.674e-11 is 3.337e-7 / 144 ≈ 2.317e-9 N. The bold value
            // shows its first digits.
            Assert.Contains("F = \\\\mathbf{2.317", run.Show("bigValue"));

            run.Input("type dInput abc", "frames 6");
            // Non-numeric text in the distance field is refused, and the field goes back to the
            // preset's 12.
            Assert.Contains("[input \"12\"]", run.Show("dInput"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GravityLabWeakensGravityWithHeight()
        {
            var run = Run.Start("--add", "PhysicsSim.GravityAccelLab");
            Range("MSlider", 0, 100); Range("RSlider", 0, 100);
            // Preset 1's planet gives 6.26 m/s² at the surface.
            run.Input("set presetDropdown 1", "frames 6");
            Assert.Contains("text=\"6.26 m/s²\"", run.Show("bigValue"));

            run.Input("set hSlider 6400", "frames 6");
            // Raising the height to 6400 lowers the value to 2.44 m/s².
            Assert.Contains("text=\"2.44 m/s²\"", run.Show("bigValue"));
            run.Input("type hInput abc");
            // Non-numeric text in the height field is refused, and the field keeps 6400.
            Assert.Contains("[input \"6400\"]", run.Show("hInput"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatorDrivesTheProceduralCarAlongItsTrack()
        {
            // The car's object holds the car builder with the controller it requires; the simulator points at it.
            var run = Run.Start("--add", "PhysicsSim.ProceduralCar", "--add", Simulator, "--field", Simulator + ".car=ProceduralCar");
            var car = run.Show("ProceduralCar");
            // The car builder lays out its body at y = 0.65 and four wheel objects, and the
            // CarController on the same object holds all four wheels.
            Assert.Contains("Body pos=(0.00, 0.65, 0.00)", car);
            Assert.Equal(4, Regex.Matches(car, "Wheel_").Count);
            Assert.Equal(4, UnityPlayer.Find("ProceduralCar").GetComponent<PhysicsSim.CarController>().wheels.Length);

            run.Input("click buttonApply", "click buttonApply", "click buttonApply", "click buttonPlay", "frames 60");
            // With no track ends the car runs 10 m along +x: 5.3 m of the 150 m journey puts it 0.36 m along.
            Assert.Contains("text=\"Distance = 5.3 m\"", run.Show("teleDist"));
            // 5.3 / 150 × 10 ≈ 0.35 m, shown as 0.36 in the car's x.
            Assert.StartsWith("ProceduralCar pos=(0.36, 0.00, 0.00)", run.Show("ProceduralCar"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Adds the bullet lab without the zero fallback delay, plus a GunEvent on anim whose lab
        /// and gun fields point at the lab and gunModel.
        /// </summary>
        static string[] BulletLabWithGunEvent() => new[] { "--add", "BulletLab.BulletLab", "--add", "BulletLab.GunEvent@anim",
            "--field", "BulletLab.GunEvent@anim.lab=BulletLab", "--field", "BulletLab.GunEvent@anim.gun=gunModel" };

        [Fact]
        public void BulletLabFiresWhenTheGunAnimationsEventArrives()
        {
            var run = Run.Start(BulletLabWithGunEvent());
            // The GunEvent component is taken from Added, so the animation's event can be raised
            // by hand.
            var gunEvent = (BulletLab.GunEvent)run.Player.Added["BulletLab.GunEvent@anim"];
            run.Input("set presetDropdown 1", "click playButton", "frames 20");
            // The gun's fire animation plays; the bullet waits for its event.
            Assert.Contains("t = 0.00 s", run.Show("readT"));

            // The event arrives after the play press, so the bullet fires, and the clock and depth
            // leave zero.
            gunEvent.FireNow();
            run.Input("frames 20");
            Assert.DoesNotContain("t = 0.00 s", run.Show("readT"));
            Assert.DoesNotContain("text=\"0.00 cm\"", run.Show("readDepth"));

            gunEvent.DeactiveGameObject();
            // DeactiveGameObject hides the gun model: anim's view no longer lists gunModel.
            Assert.DoesNotContain("gunModel", run.Show("anim"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BulletLabIgnoresAGunEventThatNoFirePressArmed()
        {
            var run = Run.Start(BulletLabWithGunEvent());
            ((BulletLab.GunEvent)run.Player.Added["BulletLab.GunEvent@anim"]).FireNow();
            run.Input("frames 20");
            Assert.Contains("t = 0.00 s", run.Show("readT"));
        }

        // The mirror lab as its scene holds it: the model, renderer, both modes, the bindings and the controller on one
        // object, each pointing at the others beside it.
        static string[] MirrorLab()
        {
            // Starts from the model component on its own object.
            var args = new System.Collections.Generic.List<string> { "--add", "MirrorSim.MirrorModel" };
            // Each pair is a component type and the comma-separated fields that must point at the
            // object MirrorModel, which holds every component.
            foreach (var (type, refs) in new[] { ("MirrorRenderer", "model"), ("RayModeController", "model,renderer"), ("ObjectModeController", "model,renderer"),
                ("MirrorUIBindings", "model,mirrorRenderer,rayMode,objectMode"), ("MirrorUIController", "model,renderer,rayMode,objectMode") })
            {
                // For example, ("MirrorRenderer", "model") becomes an add of
                // MirrorSim.MirrorRenderer@MirrorModel followed by a field setting its model to
                // MirrorModel.
                args.AddRange(new[] { "--add", $"MirrorSim.{type}@MirrorModel" });
                foreach (var r in refs.Split(',')) args.AddRange(new[] { "--field", $"MirrorSim.{type}@MirrorModel.{r}=MirrorModel" });
            }
            return args.ToArray();
        }

        [Fact]
        public void MirrorLabDrawsItsFocusCentreAndRaysFromTheModel()
        {
            var run = Run.Start(MirrorLab());
            run.Input("frames 5");
            // With the default f = 1 the F label is drawn at x = −1, on the mirror's axis.
            Assert.Contains("Label_1 text=\"F\" pos=(-1.00, 0.00, 0.00)", run.Show("MirrorModel"));
            // The number of solid lines at the default ray count is kept, to compare with a single
            // ray below.
            int eleven = Regex.Matches(run.Show("MirrorModel"), "Line_Solid").Count;

            run.Input("type radiusInput 4", "set rayCountSlider 1", "frames 5");
            var view = run.Show("MirrorModel");
            // R = 4 moves F to −f = −2 and C to −R = −4.
            Assert.Contains("Label_1 text=\"F\" pos=(-2.00, 0.00, 0.00)", view);
            Assert.Contains("Label_2 text=\"C\" pos=(-4.00, 0.00, 0.00)", view);
            // With one ray there are fewer solid lines than with the default ray count.
            Assert.True(Regex.Matches(view, "Line_Solid").Count < eleven);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MirrorControllerSetsTheMirrorAndObjectForTheBindingsReadouts()
        {
            // The scene's controls call the controller's setters.
            const string c = "MirrorSim.MirrorUIController@MirrorModel";
            var run = Run.Start(MirrorLab());
            // The controller is fetched from Added by its type@object key, so its setters can be
            // called directly.
            var controller = (MirrorSim.MirrorUIController)run.Player.Added[c];
            controller.SetObjectDistance(0.5f);
            run.Input("frames 10");
            // The controller's setter gives the same readout as the bindings fact's slider at 0.5:
            // v = −1, m = 2.
            Assert.Contains("u = 0.5 m   |   v = -1 m   |   m = 2x   |   Virtual Image, Upright, Enlarged", run.Show("objectReadoutText"));

            // A distance below its floor is held at 0.05 m.
            controller.SetObjectDistance(-3f);
            run.Input("frames 10");
            // −3 is held at the 0.05 m floor.
            Assert.Contains("u = 0.05 m", run.Show("objectReadoutText"));

            controller.SetRadius(4f);
            run.Input("frames 10");
            // SetRadius(4) shows R = 4 and f = 2.
            Assert.Contains("R = 4 m   |   f = 2 m", run.Show("mirrorReadoutText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BinaryCalculatorAddsAndSubtractsBitByBit()
        {
            const string type = "Phys.HSC_Part2.CH10.BinaryAdditionVisualizer";
            // Adds the visualiser, a TMP text object as the bit-cell prefab, and two Buttons whose
            // onClick fields are wired to the add and subtract handlers.
            var run = Run.Start("--add", type, "--add", "TMPro.TextMeshProUGUI@BitCellPrefab",
                "--add", "Button@AddButton", "--field", "Button@AddButton.onClick=" + type + ".OnAddPressed",
                "--add", "Button@SubtractButton", "--field", "Button@SubtractButton.onClick=" + type + ".OnSubtractPressed");
            // Typing keeps only the binary digits.
            run.Input("type InputA 1a01x1", "type InputB 111");
            // "1a01x1" keeps its binary digits 1, 0, 1, 1, giving 1011, which is 11. InputB's 111
            // is 7.
            Assert.Contains("[input \"1011\"]", run.Show("InputA"));

            run.Input("click AddButton");
            // 11 + 7 = 18 = 10010 in binary, and the carry row then holds five cells.
            Assert.Contains("text=\"10010\"", run.Show("BinaryResult"));
            Assert.Contains("text=\"18  (11 + 7)\"", run.Show("DecimalResult"));
            Assert.Equal(5, UnityPlayer.Find("CarryRow").transform.childCount);

            run.Input("click SubtractButton", "frames 1");
            // 11 − 7 = 4 = 100 in binary, and the result row then holds four cells.
            Assert.Contains("text=\"100\"", run.Show("BinaryResult"));
            Assert.Equal(4, UnityPlayer.Find("ResultRow").transform.childCount);

            run.Input("type InputB 1111");
            run.Input("click SubtractButton");
            // B = 1111 = 15, so 11 − 15 = −4. This is shown as −100, a sign in front of the
            // magnitude's bits.
            Assert.Contains("text=\"-100\"", run.Show("BinaryResult"));
            Assert.Contains("text=\"-4  (11 - 15)\"", run.Show("DecimalResult"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LabModeSwitchDimsTheOtherModesRowsAndSwitchesTheGravityLab()
        {
            const string type = "PhysicsSim.LabModeUIController";
            // Adds a GravityLabManager with both of its views set to null, and the mode controller
            // linked to it. The force objects are twoBodies and the gravity object is planet.
            var run = Run.Start(new[] { "--add", "GravityLabManager", "--field", "GravityLabManager.orbitView=null", "--field", "GravityLabManager.appleView=null",
                    "--add", type, "--field", type + ".lab=GravityLabManager", "--field", type + ".forceSceneObjects=twoBodies", "--field", type + ".gravitySceneObjects=planet" }
                .Concat(Rows(type, "rows[0].id=m1", "rows[0].root=m1Row", "rows[0].slider=m1Row/m1RowSlider", "rows[1].id=h", "rows[1].root=hRow",
                    "readoutLabels[0].text=unitLabel", "readoutLabels[0].textForce=N", "readoutLabels[0].textGravity=m/s²")).ToArray());
            // The lab starts in force mode. twoBodies is shown, the unit label reads N, and the h
            // row, which only gravity mode uses, is dimmed to 0.25.
            Assert.Contains("twoBodies", run.Show("LabModeUIController"));
            Assert.Contains("text=\"N\"", run.Show("unitLabel"));
            Assert.Equal(0.25f, UnityPlayer.Find("hRow").GetComponent<UnityEngine.CanvasGroup>().alpha);

            // In gravity mode planet replaces twoBodies and the unit switches to m/s². The m1
            // slider is locked, the h row is at full alpha, and the big label changes.
            run.Input("click gravityModeBtn");
            var view = run.Show("LabModeUIController");
            Assert.DoesNotContain("twoBodies", view);
            Assert.Contains("planet", view);
            Assert.Contains("text=\"m/s²\"", run.Show("unitLabel"));
            Assert.False(UnityPlayer.Find("m1RowSlider").GetComponent<Slider>().interactable);
            Assert.Equal(1f, UnityPlayer.Find("hRow").GetComponent<UnityEngine.CanvasGroup>().alpha);
            Assert.Contains("text=\"অভিকর্ষজ ত্বরণ g\"", run.Show("bigLabel"));

            run.Input("click forceModeBtn");
            // Switching back to force mode unlocks the m1 slider.
            Assert.True(UnityPlayer.Find("m1RowSlider").GetComponent<Slider>().interactable);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The preset dropdown's options are the scene's: a placeholder and the five cases.
        static string[] PulleyWithPresets() => new[] { "--add", "TMPro.TMP_Dropdown" }
            .Concat(Rows("TMPro.TMP_Dropdown", "m_Options[0].m_Text=Custom", "m_Options[1].m_Text=1", "m_Options[2].m_Text=2",
                "m_Options[3].m_Text=3", "m_Options[4].m_Text=4", "m_Options[5].m_Text=5"))
            .Concat(new[] { "--add", Pulley, "--field", Pulley + ".presetDropdown=TMP_Dropdown" }).ToArray();

        [Fact]
        public void PulleyLabFillsInEachPresetFromItsDropdown()
        {
            // The dropdown's own options are built by Rows, and the pulley lab's presetDropdown
            // field is pointed at it.
            var run = Run.Start(PulleyWithPresets());
            // The first case is applied on start; its working lands once the heavy-text throttle lets it.
            Assert.Contains("[dropdown 1 \"1\"]", run.Show("TMP_Dropdown"));
            run.Input("frames 6");
            // After six frames preset 1's acceleration and both tensions have landed.
            Assert.Contains("text=\"3.181 m/s²\"", run.Show("accelerationText"));
            Assert.Contains("T_1 = 259.62 N, T_2 = 264.76 N", run.Show("workingText"));

            run.Input("set TMP_Dropdown 4", "frames 6");
            // Preset 4's working uses the friction-limited form of a. T_1 is 0 because there is no
            // mass on the left.
            Assert.Contains("a = (|F| - f_{max}) / (m_0 + m_1 + m_2) = 9.513 m/s^2", run.Show("workingText"));
            Assert.Contains("T_1 = 0 N, T_2 = 11.47 N", run.Show("workingText"));
            // With no mass on the left, the left block is hidden.
            Assert.DoesNotContain("blockM1", run.Show("lab"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HeavyTextWaitsOutItsThrottleThenLandsTheLatestValue()
        {
            // The working is written on enable and again by the start preset inside one throttle window.
            var run = Run.Start(PulleyWithPresets());
            // Right after start the working still shows the zero tensions from enable. The
            // preset's values only land six frames later, once the throttle allows.
            Assert.Contains("T_1 = 0 N, T_2 = 0 N", run.Show("workingText"));
            run.Input("frames 6");
            Assert.Contains("T_1 = 259.62 N", run.Show("workingText"));
        }

        [Fact]
        public void RopeRunsBetweenItsBlocksAndHidesWithAnEmptyBlock()
        {
            const string rope = "PhysicsLab.Pulley.RopeLine";
            // The rope runs from blockM1 to blockM2, with its end raised by 1 and a sag of 0.2.
            var run = Run.Start(PulleyWithPresets().Concat(new[] { "--add", rope, "--field", rope + ".startPoint=blockM1",
                "--field", rope + ".endPoint=blockM2", "--field", rope + ".endOffset=(0,1,0)", "--field", rope + ".sag=0.2" }).ToArray());
            var line = UnityPlayer.Find("RopeLine").GetComponent<UnityEngine.LineRenderer>();
            Assert.True(line.enabled);
            // A sagging rope takes its twelve points and dips in the middle.
            Assert.Equal(12, line.positionCount);
            // The middle point, index 6, has to sit lower than 0.35, below the straight line
            // between the ends.
            Assert.True(line.GetPosition(6).y < 0.5f - 0.15f);

            // Preset 4 empties the left block, and two frames later the rope's renderer is
            // disabled.
            run.Input("set TMP_Dropdown 4", "frames 2");
            Assert.False(line.enabled);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PerformanceBoosterJoinsTheForceChapterSceneAndTrimsItsLabels()
        {
            // In this scene a camera with URP data and the power lab are added.
            var run = Run.Start("--scene", "SSC_PHY_CHA_03", "--add", "Camera",
                "--add", "UnityEngine.Rendering.Universal.UniversalAdditionalCameraData@Camera", "--add", "PhysicsSim.PowerConceptController");
            // A booster object joins the scene by itself. The derivation label loses its raycast
            // target, and the camera's colour texture option is turned Off.
            Assert.Contains("[Sim Performance Booster]", run.Show());
            Assert.False(UnityPlayer.Find("derivationText").GetComponent<TMPro.TMP_Text>().raycastTarget);
            var camera = UnityPlayer.Find("Camera").GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
            Assert.Equal(UnityEngine.Rendering.Universal.CameraOverrideOption.Off, camera.requiresColorOption);

            // In another scene no booster appears, and the same label keeps its raycast target.
            var other = Run.Start("--scene", "SSC_PHY_CHA_02", "--add", "PhysicsSim.PowerConceptController");
            Assert.DoesNotContain("[Sim Performance Booster]", other.Show());
            Assert.True(UnityPlayer.Find("derivationText").GetComponent<TMPro.TMP_Text>().raycastTarget);
        }

        [Fact]
        public void SimPerformanceBoosterAuthoredInTheSceneIsTheOnlyOneAndLeavesAButtonsLabelHitTestable()
        {
            // A booster is added directly, next to a Button with a TMP label and a TMP text
            // outside any button.
            var run = Run.Start("--scene", "SSC_PHY_CHA_03", "--add", "PhysicsSim.Perf.SimPerformanceBooster",
                "--add", "Button", "--add", "Button/TMPro.TextMeshProUGUI", "--add", "TMPro.TextMeshProUGUI");
            // When one is already there, no second booster under the bracketed name is made.
            Assert.DoesNotContain("[Sim Performance Booster]", run.Show());
            // The label under the Button stays hit-testable, while the plain text's raycast target
            // is turned off.
            Assert.True(UnityPlayer.Find("Button/TextMeshProUGUI").GetComponent<TMPro.TMP_Text>().raycastTarget);
            Assert.False(((TMPro.TMP_Text)run.Player.Added["TMPro.TextMeshProUGUI"]).raycastTarget);
        }

        [Fact]
        public void HeavyTextRunnerHoldsAQuickSecondChangeOfTheGunDerivationUntilItsWindowPasses()
        {
            // Only the three sliders are bound. The speed stays at its default, so the derivation
            // changes with the bullet mass alone.
            var run = Run.Start(new[] { "--add", Gun }
                .Concat(Rows(Gun, "mBullet.slider=bulletMass", "MGun.slider=gunMass", "vBullet.slider=bulletSpeed")).ToArray());
            // A label idle for longer than SimUi.HeavyInterval (0.08 s) is written at once.
            run.Input("frames 10", "set bulletMass 0.1");
            // After 10 idle frames the first change, 0.1 kg, is written at once: V = −(0.1 × 200)
            // / 4 = −5.
            Assert.Contains("V= -5\\\\ ", run.Show("derivationText"));
            // A change one frame later is staged, and lands once 0.08 s have passed since the last write.
            run.Input("set bulletMass 0.2", "frames 1");
            // One frame after the 0.2 kg change the label still reads −5, because the new value is
            // staged.
            Assert.Contains("V= -5\\\\ ", run.Show("derivationText"));
            run.Input("frames 5");
            // Five frames later it reads −(0.2 × 200) / 4 = −10.
            Assert.Contains("V= -10\\\\ ", run.Show("derivationText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Namespace prefix shared by the chapter-10 electronics types.
        /// </summary>
        const string CH10 = "Phys.HSC_Part2.CH10.";

        [Fact]
        public void PTypeCrystalDopesItsShareOfAtomsWithHoles()
        {
            // The scene's atom prefab is a renderer with a child renderer; the ring prefab a plain mesh.
            const string type = CH10 + "PTypeSimeconductor";
            // The atom and ring prefabs are objects added to the scene, and a single 1 × 1 × 1
            // cell is built with 25% doping.
            var run = Run.Start("--add", "UnityEngine.MeshRenderer", "--add", "MeshRenderer/UnityEngine.MeshRenderer", "--add", "UnityEngine.MeshFilter",
                "--add", type, "--field", type + ".atomPrefab=MeshRenderer", "--field", type + ".ringPrefab=MeshFilter",
                "--field", type + ".cellsX=1", "--field", type + ".cellsY=1", "--field", type + ".cellsZ=1", "--field", type + ".dopingPercentage=25");
            var crystal = run.Show("PTypeSimeconductor");
            // One diamond cell: 8 atoms, 7 nearest-neighbour bonds, a quarter of the atoms doped with a hole each.
            Assert.Equal(8, Regex.Matches(crystal, "MeshRenderer\\(Clone\\)").Count);
            Assert.Equal(7, Regex.Matches(crystal, "bondPrefab\\(Clone\\)").Count);
            Assert.Equal(2, Regex.Matches(crystal, "MeshFilter\\(Clone\\)").Count);
            Assert.Contains("MeshRenderer(Clone) pos=(0.40, 0.40, 0.40)", crystal);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SiliconCrystalBuildsTheDiamondLatticeAtItsLatticeConstant()
        {
            const string type = CH10 + "SiliconCrystalGenerator";
            // Two cells along x, with a lattice constant of 2.
            var run = Run.Start("--add", type, "--field", type + ".cellsX=2", "--field", type + ".cellsY=1", "--field", type + ".cellsZ=1",
                "--field", type + ".latticeConstant=2");
            var crystal = run.Show("SiliconCrystalGenerator");
            // 2 cells × 8 atoms = 16.
            Assert.Equal(16, Regex.Matches(crystal, "Si_\\d+ ").Count);
            // The second cell starts at x = 2. This atom adds a quarter of the lattice constant,
            // 0.25 × 2 = 0.5, on each axis.
            Assert.Contains("Si_9 pos=(2.50, 0.50, 0.50)", crystal);
            // Each cell's 7 bonds, and two across the shared face.
            Assert.Equal(16, Regex.Matches(crystal, "bondPrefab\\(Clone\\)").Count);
        }

        [Fact]
        public void FullWaveRectifierDrivesOneScrollerGroupEachHalfWave()
        {
            const string type = CH10 + "FullWaveScrollControler";
            // Two clockwise scrollers and one anticlockwise scroller, with each half wave lasting
            // 0.5 s.
            var run = Run.Start("--add", type, "--field", type + ".clockScroller=cw1,cw2", "--field", type + ".aniClockScroller=acw",
                "--field", type + ".halfWaveTime=0.5");
            // The speed readers are taken once, before any frame, and read the live values
            // afterwards.
            TextureScrollSpeed(out var cw, out var acw);
            run.Input("frames 15");
            // 15 frames into the first half wave, the clockwise group scrolls and the
            // anticlockwise group stands still. The clockwise material takes the active colour.
            Assert.True(cw() > 0.3f && acw() == 0f);
            var controller = (Phys.HSC_Part2.CH10.FullWaveScrollControler)run.Player.Added[type];
            Assert.Equal(controller.activeColor, controller.clockMaterial.GetColor("_BaseColor"));
            // The output wave is the input's magnitude, shifted down.
            var ac = UnityPlayer.Find("acWave").GetComponent<UnityEngine.LineRenderer>();
            var dc = UnityPlayer.Find("dcWave").GetComponent<UnityEngine.LineRenderer>();
            Assert.Equal(100, dc.positionCount);
            // The output line has 100 points. Each point's y is |input y| − 2, checked to 4 places
            // at point 40.
            Assert.Equal(System.Math.Abs(ac.GetPosition(40).y) - 2f, dc.GetPosition(40).y, 4);

            run.Input("frames 30");
            // After 45 frames in all, the second half wave runs the anticlockwise group, and its
            // material takes the active colour.
            Assert.True(cw() == 0f && acw() > 0.3f);
            Assert.Equal(controller.activeColor, controller.aniClockMaterial.GetColor("_BaseColor"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        static void TextureScrollSpeed(out System.Func<float> cw, out System.Func<float> acw)
        {
            // Only cw1 of the clockwise pair is read.
            var a = UnityPlayer.Find("cw1").GetComponent<Phys.HSC_Part2.CH10.TextureScrolling>();
            var b = UnityPlayer.Find("acw").GetComponent<Phys.HSC_Part2.CH10.TextureScrolling>();
            // The lambdas capture the components rather than their values, so each call returns
            // the current scrollSpeedY.
            cw = () => a.scrollSpeedY; acw = () => b.scrollSpeedY;
        }

        [Fact]
        public void HalfWaveRectifierTurnsTheCurrentAndPassesOnlyThePositiveHalf()
        {
            const string type = CH10 + "ScrollDirectionController";
            // The electrons scroller runs 1 s clockwise and 1 s anticlockwise.
            var run = Run.Start("--add", type, "--field", type + ".scroller=electrons", "--field", type + ".clockwiseTime=1", "--field", type + ".anticlockTime=1");
            var electrons = UnityPlayer.Find("electrons").GetComponent<Phys.HSC_Part2.CH10.TextureScrolling>();
            var ac = UnityPlayer.Find("acLine").GetComponent<UnityEngine.LineRenderer>();
            var dc = UnityPlayer.Find("dcLine").GetComponent<UnityEngine.LineRenderer>();
            run.Input("frames 70");
            // By frame 70 the electrons scroll in reverse, at −0.3.
            Assert.Equal(-0.3f, electrons.scrollSpeedY);
            run.Input("frames 30");
            // In the reverse half the input goes negative and the output stays at zero.
            int last = ac.positionCount - 1;
            // The last input point is below zero while the last output point stays at 0, and an
            // earlier output point rose above 0.1.
            Assert.True(ac.GetPosition(last).y < 0f);
            Assert.Equal(0f, dc.GetPosition(last).y);
            Assert.Contains(Enumerable.Range(0, last), i => dc.GetPosition(i).y > 0.1f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GravityBetweenTwoMassesFollowsTheTypedMassesAndTheirDistance()
        {
            const string type = "PhysicsSubject.GravityMassController";
            // The second mass's renderer is placed at (0, 4, 0), so the distance between the
            // masses is 4.
            var run = Run.Start("--add", type, "--add", "UnityEngine.MeshRenderer@mObject2", "--field", "UnityEngine.MeshRenderer@mObject2.position=(0,4,0)");
            // The typed 2 and 3 are taken as 2000 and 3000 in the force, as the comment below
            // shows.
            run.Input("type mObject1MassInputField 2", "type mObject2MassInputField 3", "frames 1");
            // 6.6743e-11 × 2000 × 3000 / 4².
            Assert.Contains("text=\"r = 4.00\"", run.Show("mRvalue"));
            Assert.Contains("text=\"Gravitational Force = 2.5028625E-05\"", run.Show("mGravitationalConstant"));
            // The line's end point follows the second mass's position.
            Assert.Equal(new UnityEngine.Vector3(0, 4, 0), UnityPlayer.Find("mLineRenderer").GetComponent<UnityEngine.LineRenderer>().GetPosition(1));
            Assert.Equal(0, run.ScriptExceptions);

            // A mass that is not a number is refused by its parse and the force stays.
            run.Input("type mObject1MassInputField abc", "frames 1");
            Assert.Contains("text=\"Gravitational Force = 2.5028625E-05\"", run.Show("mGravitationalConstant"));
        }

        [Fact]
        public void GravitationalFieldMeasuresTheDistanceBetweenTheBodies()
        {
            const string type = "PhysicsSubject.GravitationalFieldController";
            // The small body is placed at (3, 4, 0), so r = √(9 + 16) = 5.
            var run = Run.Start("--add", type, "--add", "UnityEngine.MeshRenderer@mSmallObject", "--field", "UnityEngine.MeshRenderer@mSmallObject.position=(3,4,0)");
            run.Input("type mBigObjectMassInputField 2", "type mSmallObjectMassInputField 1", "frames 1");
            Assert.Contains("text=\"r = 5\"", run.Show("mRValueText"));
            // 6.674e-11 × 2 × 5e6 / 5², and the small body's pull on the big one half of it.
            Assert.Contains("Gravitational Field at Object 2 due to Object 1: 2.6696001E-05", run.Output);
            Assert.Contains("Gravitational Field at Object 1 due to Object 2: 1.3348001E-05", run.Output);
            Assert.Equal(0, run.ScriptExceptions);
        }

        static string[] FallingLab(params string[] fields)
        {
            // c is the controller and o is the falling body's component on the object
            // mfallingObject.
            const string c = "PhysicsSubject.FallingObjectController", o = "PhysicsSubject.FallingObject@mfallingObject";
            // Each field is set on the controller, and the body starts at y = 5 with its Rigidbody
            // field on o set to null.
            return new[] { "--add", c }.Concat(fields.SelectMany(f => new[] { "--field", c + "." + f }))
                .Concat(new[] { "--add", "UnityEngine.Rigidbody@mfallingObject", "--field", "UnityEngine.Rigidbody@mfallingObject.position=(0,5,0)",
                    "--add", o, "--field", o + ".controller=FallingObjectController", "--field", o + ".mRigidbody=null" }).ToArray();
        }

        [Fact]
        public void FallingObjectCountsTimeFromSpaceUntilItLands()
        {
            // Variable gravity that may increase, over the range −9.8 to −2, with a lab height of
            // 10.
            var run = Run.Start(FallingLab("mIsVariableGravity=true", "mCanIncreaseGravity=true", "mMinMaxGravity=(-9.8,-2)", "mMaxHeight=10"));
            var controller = (PhysicsSubject.FallingObjectController)run.Player.Added["PhysicsSubject.FallingObjectController"];
            float time = 0, gravity = 0, height = 0;
            // The update event's time, gravity and height are captured so the values can be
            // compared after the frames run.
            controller.OnFallingObjectUpdate += (t, g, v, h) => { time = t; gravity = g; height = h; };
            var body = UnityPlayer.Find("mfallingObject").GetComponent<UnityEngine.Rigidbody>();
            // The body stays kinematic, held still, until Space releases it.
            Assert.True(body.isKinematic);

            run.Input("key Space", "frames 30");
            Assert.False(body.isKinematic);
            // 30 frames after the release the clock reads 0.5 s.
            Assert.Equal(0.5f, time, 1);
            // Halfway up the lab the gravity is halfway between its two ends.
            Assert.Equal(-5.9f, gravity, 3);
            Assert.Equal(-5.9f, UnityEngine.Physics.gravity.y, 3);
            Assert.Equal(5f, height);

            // Landing stops the clock.
            UnityPlayer.Find("mfallingObject").SendMessage("OnCollisionEnter", null);
            run.Input("frames 30");
            // 30 more frames leave the clock at 0.5 s, so it stopped when the body landed.
            Assert.Equal(0.5f, time, 1);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FallingObjectLaunchedUpwardKeepsTheGravityItHad()
        {
            // Here the gravity may only decrease, with a lab height of 40.
            var run = Run.Start(FallingLab("mIsVariableGravity=true", "mCanDecreaseGravity=true", "mMinMaxGravity=(-9.8,-2)", "mMaxHeight=40"));
            var controller = (PhysicsSubject.FallingObjectController)run.Player.Added["PhysicsSubject.FallingObjectController"];
            run.Input("frames 2");
            // Two frames after start the gravity is −3.95.
            Assert.Equal(-3.95f, UnityEngine.Physics.gravity.y, 3);
            controller.ApplyVelocity(10f);
            UnityPlayer.Find("mfallingObject").transform.position = new UnityEngine.Vector3(0, 8, 0);
            run.Input("frames 2");
            // Launching upward at 10 m/s and moving the body to y = 8 leaves the gravity at −3.95
            // and the upward speed at 10.
            Assert.Equal(-3.95f, UnityEngine.Physics.gravity.y, 3);
            Assert.Equal(10f, UnityPlayer.Find("mfallingObject").GetComponent<UnityEngine.Rigidbody>().linearVelocity.y, 3);

            controller.ResetSimulation();
            // ResetSimulation puts Physics.gravity back to −9.81.
            Assert.Equal(-9.81f, UnityEngine.Physics.gravity.y, 3);
        }

        [Fact]
        public void PoleViewsShowOneSetOfObjectsAndZoomTheCamera()
        {
            const string type = "PhysicsSubject.NorthSouthPoleController";
            // View 0 shows northPole and fieldLinesN with a field of view of 35. View 1 shows
            // southPole with 50.
            var run = Run.Start(new[] { "--add", type }.Concat(Rows(type, "mData[0].mObjects=northPole,fieldLinesN", "mData[0].mCameraVirtualCameraFOV=35",
                "mData[1].mObjects=southPole", "mData[1].mCameraVirtualCameraFOV=50")).ToArray());
            var camera = UnityPlayer.Find("mVirtualCamera").GetComponent<Unity.Cinemachine.CinemachineVirtualCamera>();
            // At start neither view's objects are shown.
            Assert.DoesNotContain("northPole", run.Show("NorthSouthPoleController"));

            // A second after it opens, the first view plays.
            run.Input("frames 90");
            Assert.Contains("fieldLinesN", run.Show("NorthSouthPoleController"));
            // After 90 frames view 0 plays, and the camera's lens reaches 35.
            Assert.Equal(35f, camera.m_Lens.FieldOfView, 2);

            ((PhysicsSubject.NorthSouthPoleController)run.Player.Added[type]).PlaySequence(1);
            run.Input("frames 30");
            var view = run.Show("NorthSouthPoleController");
            Assert.Contains("southPole", view);
            Assert.DoesNotContain("northPole", view);
            // After 30 frames southPole replaces northPole, and the lens reaches 50.
            Assert.Equal(50f, camera.m_Lens.FieldOfView, 2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ForceSimulatorLoadsAProblemFromItsLibrary()
        {
            var run = Run.Start(ForceSimLab());
            // The fifth problem stops a 10 kg body moving at 30 m/s within 75 m.
            run.Input("set problemDropdown 4", "frames 6");
            // F = m (v² − u²) / (2s) = 10 × (0 − 900) / 150 = −60.
            Assert.Contains("F = \\\\frac{10 \\\\times (0^2 - 30^2)}{2 \\\\times 75}", run.Show("solutionText"));
            Assert.Contains("\\\\therefore F = -60.00", run.Show("solutionText"));
            // The result shows the braking force's size.
            Assert.Contains("text=\"F = 60 N\"", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyLabLoadsANotebookExampleAndRaisesTheBallToItsHeight()
        {
            // A marker is placed at y = 10 as the track's top point.
            var run = Run.Start("--add", "PhysicsLab.Energy.EnergySimulationController",
                "--add", "UnityEngine.MeshRenderer@topPoint", "--field", "UnityEngine.MeshRenderer@topPoint.position=(0,10,0)");
            // The third example: from 40 m, where is the kinetic energy four times the potential?
            run.Input("set examplesDropdown 2");
            // The third example asks for Ek = 4 × Ep from 40 m, so x = h / (4 + 1) = 40 / 5 = 8.
            Assert.Contains("text=\"Ek = 4 × Ep\"", run.Show("conditionText"));
            Assert.Contains("text=\"x = 8 m\"", run.Show("targetHeightText"));
            Assert.Contains("x = h / (4 + 1)", run.Show("proofText"));

            run.Input("click playButton", "frames 300");
            // The ball stops at 8 m of the 40 m, a fifth of the way up the 10-unit track.
            Assert.StartsWith("ball pos=(0.00, 2.00, 0.00)", run.Show("ball"));
            Assert.Contains("Complete: Ball x = 8m", run.Show("statusText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyLabHiddenMidRunRunsAgainWhenShown()
        {
            var run = Run.Start("--add", "PhysicsLab.Energy.EnergySimulationController");
            // The run is hidden and shown again 10 frames into play.
            run.Input("click playButton", "frames 10");
            var lab = UnityPlayer.Find("EnergySimulationController");
            lab.SetActive(false);
            lab.SetActive(true);
            run.Input("frames 400");
            // After 400 more frames it completes at the default 33.33 m, and the play button can
            // be pressed again.
            Assert.Contains("Complete: Ball x = 33.33m", run.Show("statusText"));
            Assert.True(UnityPlayer.Find("playButton").GetComponent<Button>().interactable);
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
