/*
 * These are end-to-end tests of the SSC physics chapter labs. Each test starts a Run with one lab
 * component, plus any --field bindings that tie the lab's members to child objects or set its
 * values. It then feeds scripted input (typing into named fields, clicks, dropdown choices, frame
 * steps) and asserts on the text that Run.Show dumps for named objects. Shared helpers build the
 * same argument lists for several labs: Problem pairs a lab UI with a problem,
 * Chapter11LabWithRows adds a slider row to clone, and MeasureLab picks a part. Every test ends by
 * checking that ScriptExceptions is 0, so a passing display with a logged exception still fails.
 */
using Xunit;

namespace Tests
{
    // Part 3 (ssc-physics): the SSC physics chapter labs.
    public class SscPhysicsTests
    {
        /// <summary>
        /// Chapter-relative names such as "Chapter2.TwoBusesCatchUp" are appended to this prefix;
        /// the Measure constant below sits outside it and is spelled in full.
        /// </summary>
        private const string Ns = "TorsaTra._SSC.Scripts.Physics.";

        // --- Chapter 2: motion ---

        [Fact]
        public void TwoBusesCatchUpSolvesTheMeetingTimeAndDistance()
        {
            // The lab is added with no field bindings, so anything it reads comes from its own
            // defaults apart from the two typed speeds.
            var run = Run.Start("--add", Ns + "Chapter2.TwoBusesCatchUp");
            // Inputs go in order: both speeds are typed before the click, and the five frames
            // after it let the click's result reach the texts.
            run.Input("type bus1InputU 4", "type bus2InputU 12", "click simulateButton", "frames 5");

            // t = 2(u2 - u1) / (a1 - a2) = 2 × 8 / 1; S = u1 t + ½ a1 t² = 64 + 384.
            Assert.Contains(@"t = 16.00", run.Show("eq1ResultTxt"));
            // The asserted 448 fixes the lab's first acceleration: 384 = ½ × a1 × 16² gives a1 =
            // 3, and a1 − a2 = 1 then gives a2 = 2.
            Assert.Contains(@"S = 448.0", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TwoBusesCatchUpRefusesASlowerSecondBus()
        {
            var run = Run.Start("--add", Ns + "Chapter2.TwoBusesCatchUp");
            // With u1 = 12 and u2 = 4, u2 − u1 is −8, so the formula above would give t = −16, a
            // time before the start.
            run.Input("type bus1InputU 12", "type bus2InputU 4", "click simulateButton", "frames 5");

            // The refusal is seen as a non-empty catchUpLabel, and the clock stays at 0.0 s
            // because no run is started.
            Assert.DoesNotContain("text=\"\"", run.Show("catchUpLabel"));
            Assert.Contains("t = 0.0 s", run.Show("timeLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarTruckOvertakeFindsBothMeetings()
        {
            var run = Run.Start("--add", Ns + "Chapter2.CarTruckOvertake");
            // A truck acceleration of 2 makes its ½at² term simply t², which is why the equation
            // in the comment below has t² with no factor.
            run.Input("type carInputV 20", "type truckInputA 2", "type truckInputD 50", "click simulateButton", "frames 5");

            // 20t = 50 + t²: t = 10 ∓ √50.
            Assert.Contains(@"t_1 = 2.93", run.Show("eq2ResultTxt"));
            // S_1 = 20 × 2.929 = 58.58, shown to one decimal as 58.6.
            Assert.Contains(@"S_1 = 58.6", run.Show("eq2ResultTxt"));
            // The second root, 10 + 7.071 = 17.07, is the later meeting, shown in a separate text
            // from the first.
            Assert.Contains(@"t_2 = 17.07", run.Show("eq3ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TigerDeerCatchUpSolvesTheQuadratic()
        {
            var run = Run.Start("--add", Ns + "Chapter2.TigerDeerCatchUp");
            // With V = 10, a = 4 and d = 12, the root is √(100 + 96) = 14; only the positive root
            // gives a time after the start.
            run.Input("type tigerInputA 4", "type deerInputV 10", "type deerInputD 12", "click simulateButton", "frames 5");

            // t = (V + √(V² + 2ad)) / a = (10 + 14) / 4; S = ½at².
            Assert.Contains(@"t = 6.00", run.Show("eq1ResultTxt"));
            // As a check, the deer covers 10 × 6 = 60 m in that time, and 60 + 12 = 72 m is the
            // same meeting point.
            Assert.Contains(@"S = 72.0", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void UpwardMovingSolvesVelocityAndHeightFromUAndT()
        {
            var run = Run.Start("--add", Ns + "Chapter2.UpwardMoving");
            // Taking g = 9.8, v = u − gt = 19.6 − 9.8 = 9.8 and h = ut − ½gt² = 19.6 − 4.9 = 14.7.
            run.Input("type inputU 19.6", "type inputT 1", "click simulateButton", "frames 5");

            Assert.Contains("v = 9.8 ms<sup>-1</sup>\\nh = 14.7 m", run.Show("resultShowText"));
            // Derived values are written back into their own input fields, set to two decimals and
            // disabled so they can't be typed.
            Assert.Contains("[input \"9.80\" disabled]", run.Show("inputV"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void UpwardMovingRefusesATimeThatEndsBelowTheGround()
        {
            var run = Run.Start("--add", Ns + "Chapter2.UpwardMoving");
            // Only three frames are stepped here, because the refusal comes straight from the
            // check and there is no run to animate.
            run.Input("type inputU 9.8", "type inputT 5", "click simulateButton", "frames 3");

            // h = 9.8 × 5 − 4.9 × 25 is shown, and the run is refused with the h message.
            Assert.Contains("[input \"-73.50\" disabled]", run.Show("inputH"));
            // The message opens with the h symbol in a font tag, which ties the refusal to the
            // height rather than to u or t.
            Assert.StartsWith("validityDataShowText text=\"<font=\\\"LiberationSans SDF\\\">h </font>", run.Show("validityDataShowText"));
            // A refused run leaves the result text empty instead of showing v and h for a point
            // under the ground.
            Assert.Contains("resultShowText text=\"\"", run.Show("resultShowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void UpwardProjectileGivesPeakHeightAndFlightTime()
        {
            var run = Run.Start("--add", Ns + "Chapter2.UpwardProjectile");
            // Only u is typed, because peak height and flight time both follow from u and g alone.
            run.Input("type inputU 19.6", "click simulateButton", "frames 5");

            // H = u²/2g = 384.16 / 19.6 = 19.6 m, T = 2u/g = 4 s and t_max = u/g = 2 s; the whole
            // numbers are shown without decimals.
            Assert.Contains("H = 19.6 m\\nT = 4 s\\nt<sub>max</sub> = 2 s", run.Show("resultShowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Chapter 4: work and energy ---

        [Fact]
        public void EnergyConservationUpwardsStartsWithAllEnergyKinetic()
        {
            // The x input and slider live under a child object named groupX, so the fields are
            // bound to those paths.
            var run = Run.Start("--add", Ns + "Chapter4.EnergyConservationUpwards",
                "--field", "EnergyConservationUpwards.inputX=groupX/inputX", "--field", "EnergyConservationUpwards.sliderX=groupX/sliderX");
            run.Input("type inputM 2", "type inputU 10", "click playButton", "frames 5");

            // E_k = ½ × 2 × 10² = 100 J at launch, and the total equals it because the height at
            // launch is zero.
            Assert.Contains(@"E_k = 100.00", run.Show("eq2ResultTxt"));
            Assert.Contains(@"E = 100.00", run.Show("totalEnergy"));
            // The dump of the whole scene is expected to hold no inputX after play, even though
            // the field is bound.
            Assert.DoesNotContain("inputX", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyRatioFallingFindsTheHeightWherePotentialIsNTimesKinetic()
        {
            var run = Run.Start("--add", Ns + "Chapter4.EnergyRatioFalling");
            // The mass cancels out: Ep = n·Ek and Ep + Ek = mgH give Ep = n/(n + 1) × mgH, so x =
            // 3/4 × 100 = 75.
            run.Input("type inputM 2", "type inputH 100", "type inputN 3", "click playButton", "frames 5");

            Assert.Contains("x = 75", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyRatioUpwardsFindsTheHeightFromTheLaunchSpeed()
        {
            var run = Run.Start("--add", Ns + "Chapter4.EnergyRatioUpwards");
            // The typed mass of 2 doesn't enter the asserted x, because mass cancels as it does in
            // the falling case.
            run.Input("type inputM 2", "type inputU 20", "type inputN 3", "click playButton", "frames 5");

            // x = n u² / (2g(n + 1)) = 3 × 400 / 78.4.
            Assert.Contains(@"x = 15.306", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void KineticEnergyUpwardsUsesTheSpeedAtTheMeasuredPoint()
        {
            // Both the t and the h controls have a slider and an input under their own groups (gT,
            // gH), and each pair is bound by path.
            var run = Run.Start("--add", Ns + "Chapter4.KineticEnergyUpwards",
                "--field", "KineticEnergyUpwards.inputT=gT/inputT", "--field", "KineticEnergyUpwards.sliderT=gT/sliderT",
                "--field", "KineticEnergyUpwards.inputH=gH/inputH", "--field", "KineticEnergyUpwards.sliderH=gH/sliderH");
            // The typed u of 20 doesn't reach the asserted energy, because the mode keeps its own
            // speed.
            run.Input("type inputM 2", "type inputU 20", "click simulateButton", "frames 5");

            // Mode 0 keeps v = 19.6: Ek = ½ × 2 × 19.6².
            Assert.Contains(@"E_k = 384.16", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PotentialEnergyUpwardsGivesTheHeightAndEnergyAfterT()
        {
            // The v and h controls are bound to their group paths, as in the other upward lab.
            var run = Run.Start("--add", Ns + "Chapter4.PotentialEnergyUpwards",
                "--field", "PotentialEnergyUpwards.inputV=gV/inputV", "--field", "PotentialEnergyUpwards.sliderV=gV/sliderV",
                "--field", "PotentialEnergyUpwards.inputH=gH/inputH", "--field", "PotentialEnergyUpwards.sliderH=gH/sliderH");
            // Three inputs are typed here (m, u, t), and h is then derived from u and t.
            run.Input("type inputM 2", "type inputU 40", "type inputT 2", "click simulateButton", "frames 5");

            // h = ut − ½gt² = 80 − 19.6; Ep = mgh.
            Assert.Contains(@"h = 60.4", run.Show("eq1ResultTxt"));
            // Ep = 2 × 9.8 × 60.4 = 1183.84 J.
            Assert.Contains(@"E_p = 1183.84", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PotentialEnergyUpwardsPastThePeakShowsTheEnergyOfTheEquations()
        {
            // The bindings are the same as in the test above; only the inputs and the number of
            // frames differ.
            var run = Run.Start("--add", Ns + "Chapter4.PotentialEnergyUpwards",
                "--field", "PotentialEnergyUpwards.inputV=gV/inputV", "--field", "PotentialEnergyUpwards.sliderV=gV/sliderV",
                "--field", "PotentialEnergyUpwards.inputH=gH/inputH", "--field", "PotentialEnergyUpwards.sliderH=gH/sliderH");
            // t = 5 s lies past the peak at u/g = 40/9.8 ≈ 4.08 s, and 400 frames let the
            // animation reach it.
            run.Input("type inputM 2", "type inputU 40", "type inputT 5", "click simulateButton", "frames 400");

            // Past the peak (4.08 s) the ball is on its way down: h = 200 − 122.5 = 77.5 m, Ep = 1519 J.
            Assert.Contains("E_p = 1519", run.Show("eq2ResultTxt"));
            // The label written at the end of the animation must agree with the equation text, so
            // the two can't drift apart past the peak.
            Assert.Contains("E<sub>p</sub> = 1519 J", run.Show("epLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Chapters 10 and 11: static and current electricity ---

        private static readonly string[] Rows3 = { "--field", "X.rowInputs=row0/input0,row1/input1,row2/input2",
            "--field", "X.rowSliders=row0/slider0,row1/slider1,row2/slider2", "--field", "X.rowLabels=row0/label0,row1/label1,row2/label2" };
        /// <summary>
        /// Rows3 and Rows5 bind a UI's row inputs, sliders and labels to row{i}/... children as
        /// comma lists. The "X." prefix is a placeholder that Problem swaps for the UI's short type
        /// name.
        /// </summary>
        private static readonly string[] Rows5 = { "--field", "X.rowInputs=row0/input0,row1/input1,row2/input2,row3/input3,row4/input4",
            "--field", "X.rowSliders=row0/slider0,row1/slider1,row2/slider2,row3/slider3,row4/slider4",
            "--field", "X.rowLabels=row0/label0,row1/label1,row2/label2,row3/label3,row4/label4" };

        // A problem panel as its scene holds it: the lab's UI with its rows, and the problem on the child that the
        // UI's problem list names.
        private static Run Problem(string ui, string[] rows, string problem, params string[] fields)
        {
            // The list starts by adding the UI type and setting its problems field to the
            // problem's short name, e.g. "CapacitorProblem".
            var args = new System.Collections.Generic.List<string> { "--add", Ns + ui, "--field", Name(ui) + ".problems=" + Name(problem) };
            // Replace turns "X.rowInputs=..." into, for example, "CapacitorLabUI.rowInputs=...",
            // so one row table serves every UI.
            foreach (var a in rows) args.Add(a.Replace("X.", Name(ui) + "."));
            // The problem is added on a child path named after the UI, and its ui field points
            // back at that UI, so the two reference each other.
            args.AddRange(new[] { "--add", Name(ui) + "/" + Ns + problem, "--field", Name(problem) + ".ui=" + Name(ui) });
            // Caller fields such as mode or playDuration go last, after both components exist in
            // the argument list.
            args.AddRange(fields);
            return Run.Start(args.ToArray());
        }
        /// <summary>
        /// Returns the text after the last dot, e.g. "Chapter11.New.OhmLawProblem" gives
        /// "OhmLawProblem". A name with no dot gives LastIndexOf −1, so the start index is 0 and
        /// the whole string is returned.
        /// </summary>
        private static string Name(string type) => type.Substring(type.LastIndexOf('.') + 1);

        [Fact]
        public void CapacitorProblemGivesTheStoredEnergyAfterPlay()
        {
            // The mode field picks which problem variant runs, and a playDuration of 0.1 is paired
            // with the twelve frames stepped below.
            var run = Problem("Chapter10.New.CapacitorLabUI", Rows3, "Chapter10.New.CapacitorProblem",
                "--field", "CapacitorProblem.mode=P123_StoredEnergy", "--field", "CapacitorProblem.playDuration=0.1");
            // input0 holds the capacitance in µF and input1 the voltage, matching the ½CV² comment
            // below.
            run.Input("type input0 20", "type input1 10", "click playButton", "frames 12");

            // W = ½CV² = ½ × 20 µF × 10².
            Assert.Contains(@"W = 1 \\times 10^{-3}", run.Show("answerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SphereCapacitanceProblemDividesTheRadiusByK()
        {
            var run = Problem("Chapter10.New.CapacitorLabUI", Rows3, "Chapter10.New.SphereCapacitanceProblem",
                "--field", "SphereCapacitanceProblem.playDuration=0.1");
            run.Input("type input0 10", "type input1 5", "click playButton", "frames 12");

            // 1.11 × 10⁻¹¹ equals 0.1 / (9 × 10⁹), so the typed 10 enters as 0.1 m and input1
            // doesn't change the result.
            Assert.Contains(@"C = 1.11 \\times 10^{-11}", run.Show("answerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PotentialFlowProblemSendsElectronsTowardTheHigherPotential()
        {
            var run = Problem("Chapter10.New.PotentialLabUI", Rows3, "Chapter10.New.PotentialFlowProblem",
                "--field", "PotentialFlowProblem.playDuration=0.1");
            // Three rows are typed before play, so all of them are in place when the solution is
            // written.
            run.Input("type input0 10", "type input1 20", "type input2 2", "click playButton", "frames 12");

            // V(q2) = W1/q1 = 10/2 = 5 V is above V(q1) = 20/40 V.
            Assert.Contains(@"\\frac{10}{2} = 5", run.Show("solutionText"));
            // The answer must name the direction from q₁ to q₂, the charge whose potential is
            // higher.
            Assert.Contains("q₁ থেকে q₂", run.Show("answerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PotentialChargeProblemBalancesTheMidpointChargeOnlyForEqualCharges()
        {
            // No playDuration or play click is used here: the answer follows the typed values
            // after a couple of frames.
            var run = Problem("Chapter10.New.PotentialLabUI", Rows3, "Chapter10.New.PotentialChargeProblem");
            run.Input("type input0 10", "type input1 30", "frames 2");
            // 10 × 0.15 = 1.5 against 30 × 0.5 = 15: the spheres hold unequal charges, so the
            // forces on the midpoint charge differ.
            Assert.Contains(@"F_{AC} \\neq F_{BC}", run.Show("answerText"));

            // V_A r_A = 50 × 0.15 equals V_B r_B = 15 × 0.5, so both spheres hold the same charge.
            run.Input("type input0 50", "type input1 15", "frames 2");
            // The answer is rewritten in place when the inputs change, with no reset needed
            // between the two checks.
            Assert.Contains(@"F_{AC} = F_{BC}", run.Show("answerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChargeFlowProblemGivesCurrentAndClampsChargeToTheSliderRange()
        {
            var run = Problem("Chapter11.New.CurrentLabUI", Rows5, "Chapter11.New.ChargeFlowProblem",
                "--field", "ChargeFlowProblem.mode=P13_CurrentFromCharge", "--field", "ChargeFlowProblem.playDuration=0.1");
            // input1 is taken in minutes here, since 5 gives the 300 s of the comment below.
            run.Input("type input0 600", "type input1 5", "click playButton", "frames 12");
            // I = Q/t = 600 C / 300 s.
            Assert.Contains(@"I = 2\\ \\text{A}", run.Show("answerText"));

            // A charge under the row's minimum of 10 C counts as 10 C.
            run.Input("type input0 2", "click playButton", "frames 12");
            // 10 C / 300 s = 0.0333 A; the typed 2 C alone would have given 0.00667 A.
            Assert.Contains(@"I = 0.03333", run.Show("answerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OhmLawProblemDividesVoltageByResistance()
        {
            var run = Problem("Chapter11.New.CurrentLabUI", Rows5, "Chapter11.New.OhmLawProblem",
                "--field", "OhmLawProblem.playDuration=0.1");
            // 12 V over 4 Ω gives 3 A; the answer carries a LaTeX space and the unit in \text.
            run.Input("type input0 12", "type input1 4", "click playButton", "frames 12");

            Assert.Contains(@"I = 3\\ \\text{A}", run.Show("answerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SeriesCircuitProblemSharesTheVoltageByResistance()
        {
            // The UI's nodes field names five points, which the series problem uses to pick the
            // pair that it measures between.
            var run = Problem("Chapter11.New.CurrentLabUI", Rows5, "Chapter11.New.SeriesCircuitProblem",
                "--field", "CurrentLabUI.nodes=n0,n1,n2,n3,n4", "--field", "SeriesCircuitProblem.playDuration=0.1");
            // Only the middle resistor (input1) is typed; 16 V, 10 Ω and 5 Ω are the problem's own
            // values.
            run.Input("type input1 12", "click playButton", "frames 12");

            // 16 V over 10 + 12 + 5 Ω; C to D is the 5 Ω resistor.
            Assert.Contains(@"V_{CD} = 2.963", run.Show("answerText"));
            // I = 16/27 = 0.5926 A, and 5 Ω × 0.5926 A = 2.963 V.
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CoulombsLawFollowsTheInverseSquare()
        {
            var run = Run.Start("--add", Ns + "Chapter10.New.CoulombsLaw");
            // The values are read without a play click: F = 9 × 10⁹ × 10 × 40 / 20² = 9 × 10⁹,
            // since 400/400 cancels.
            run.Input("type inputA 10", "type inputB 40", "type inputC 20", "frames 2");
            Assert.Contains(@"F = 9 \\times 10^{9}", run.Show("eq1ResultTxt"));

            // A distance of 0 is floored, so the force stays finite.
            run.Input("type inputC 0", "frames 2");
            // 3.6 × 10¹⁶ = 9 × 10⁹ × 400 / r² gives r² = 10⁻⁴, so the floor on the distance is
            // 0.01.
            Assert.Contains(@"F = 3.6 \\times 10^{16}", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectricFieldLabGivesTheForceOnTheTestCharge()
        {
            var f = "ElectricFieldLab.";
            // A, B and C each have an input and a slider under groups gA, gB and gC, bound by
            // path.
            var run = Run.Start("--add", Ns + "Chapter10.New.ElectricFieldLab",
                "--field", f + "inputA=gA/inputA", "--field", f + "sliderA=gA/sliderA", "--field", f + "inputB=gB/inputB",
                "--field", f + "sliderB=gB/sliderB", "--field", f + "inputC=gC/inputC", "--field", f + "sliderC=gC/sliderC");
            // A negative charge is allowed, and its sign carries into the force.
            run.Input("type inputA -5", "type inputB 3", "frames 2");

            // F = q'E.
            Assert.Contains(@"F = -15\\ \\text{N}", run.Show("eq1ResultTxt"));
            // inputC is bound but is expected not to show anywhere in the dump for this lab.
            Assert.DoesNotContain("inputC", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectricPotentialLabComparesThePotentialsOfBothBodies()
        {
            // flowDuration 0.1 is paired with the twelve frames, so the play has run its course by
            // the time of the asserts.
            var run = Run.Start("--add", Ns + "Chapter10.New.ElectricPotentialLab", "--field", "ElectricPotentialLab.flowDuration=0.1");
            run.Input("click playButton", "frames 12");

            // The explanation highlights the lab's own W₁ of 25 with the FFD93D colour, with no
            // values typed.
            Assert.Contains(@"\\frac{W_1}{q_1} = \\frac{\\color{FFD93D}{25}", run.Show("eq1ExplanationTxt"));
            // A non-empty result label after play shows that the comparison was written out.
            Assert.DoesNotContain("text=\"\"", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CapacitorLabShowsTheCapacitanceWhenPlayEnds()
        {
            var run = Run.Start("--add", Ns + "Chapter10.New.CapacitorLab", "--field", "CapacitorLab.capacitorDuration=0.1");
            // Before any play the label is empty, so the later value can only come from the play.
            Assert.Contains("text=\"\"", run.Show("resultLabel"));
            run.Input("click playButton", "frames 12");

            // The capacitance is the lab's own value, shown in farads once the 0.1 s play is over.
            Assert.Contains("C = 0.025 F", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CapacitorLabStartsAProblemFromItsOwnValues()
        {
            // The row's slider stands at 0, below the first problem's 10..500 V range.
            var run = Run.Start("--add", "RectTransform@Lab/Rows", "--add", "UnityEngine.UI.VerticalLayoutGroup@Lab/Rows",
                "--add", "RectTransform@Lab/Rows/row", "--add", "UnityEngine.UI.Slider@Lab/Rows/row", "--add", "TMPro.TMP_InputField@Lab/Rows/row",
                "--add", Ns + "Chapter10.New.CapacitorLab@Lab");
            // The scene is built as Lab/Rows/row, a layout group holding one row with a slider and
            // an input field, before the lab is added on Lab.
            run.Input("frames 2");

            // Instead of clamping the slider's 0 to 10, the lab sets both the range and the value
            // from the problem, giving 200.
            Assert.Contains("[slider 200 of 10..500]", run.Show("row"));
            // The example text uses the same 200 V, so the row and the text start from one value.
            Assert.Contains(" 200V ", run.Show("exampleLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OhmLabShowsTheCurrentWhenPlayEnds()
        {
            var run = Run.Start("--add", Ns + "Chapter11.OhmLab");
            // The current is written before any input, from the lab's defaults.
            Assert.Contains(@"I = 5\\ \\text{A}", run.Show("eq1ResultTxt"));
            // 370 frames run the play until its result label is filled.
            run.Input("click playButton", "frames 370");

            Assert.Contains(">5 A<", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ResistorLabShowsTheDropAcrossTheFirstResistorWhenPlayEnds()
        {
            // The three resistors are in series, and AB is the 2 Ω one.
            var run = Run.Start("--add", Ns + "Chapter11.ResistorLab");
            // 6 V over 2 + 4 + 6 Ω gives 0.5 A, so AB drops 1 V.
            Assert.Contains(@"I = \\frac{E}{R} = \\frac{\\color{FFD93D}{6}}{12} = 0.5", run.Show("eq1ExplanationTxt"));
            // 545 frames let the play finish before the label is read.
            run.Input("click playButton", "frames 545");

            // 0.5 A × 2 Ω = 1 V, shown in the label as ">1 V<".
            Assert.Contains(">1 V<", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ResistivityLabComparesTheConductivityOfTwoWires()
        {
            var run = Run.Start("--add", Ns + "Chapter11.ResistivityLab");
            // Dropdown index 3 picks the two-wire comparison, which is played out over 250 frames.
            run.Input("set modeDropdown 3", "click playButton", "frames 250");

            // ρ = RA/L: AB 20 × 10⁻⁹ / 2 = 10⁻⁸ Ω m, CD 40 × 5 × 10⁻⁹ / 1 = 2 × 10⁻⁷ Ω m.
            Assert.Contains(@"\\boxed{\\sigma_{AB} > \\sigma_{CD}}", run.Show("eq1ResultTxt"));
            // σ = 1/ρ: 1/10⁻⁸ = 10⁸ for AB, and 1/(2 × 10⁻⁷) = 5 × 10⁶ for CD, so AB conducts
            // better.
            Assert.Contains("1 × 10<sup>8</sup>", run.Show("resultLabel"));
            Assert.Contains("5 × 10<sup>6</sup>", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ResistivityLabStretchedWireScalesByLengthOverArea()
        {
            var run = Run.Start("--add", Ns + "Chapter11.ResistivityLab");
            // Mode 2 is checked after two frames with no play, so its result is written as soon as
            // the mode is chosen.
            run.Input("set modeDropdown 2", "frames 2");

            // Twice the length on half the area: R₂ = 2 × 2 × 4 Ω.
            Assert.Contains(@"\\boxed{R_{2} = 16\\ \\Omega}", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyLabSeriesBulbsDrawTheCurrentOfTheirJoinedResistance()
        {
            var run = Run.Start("--add", Ns + "Chapter11.EnergyLab");
            // Index 0 is the series-bulb case: R = V²/P = 220²/100 = 484 Ω per bulb.
            run.Input("set modeDropdown 0", "click playButton", "frames 250");

            // Each 100 W bulb at 220 V is 484 Ω; two in series take 220 / 968 A.
            Assert.Contains(@"\\boxed{I = 0.227\\ \\text{A}}", run.Show("eq1ResultTxt"));
            // The label uses the same three decimals as the boxed result.
            Assert.Contains("0.227 A", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyLabComparesTheMonthsEnergyOfFansAndBulbs()
        {
            var run = Run.Start("--add", Ns + "Chapter11.EnergyLab");
            // The comma after 72 is part of the LaTeX line that lists both totals.
            run.Input("set modeDropdown 6", "frames 2");

            // 3 × 100 W × 8 h × 30 days = 72 kWh; 4 × 60 W × 6 h × 30 days = 43.2 kWh.
            Assert.Contains(@"W_{1} = 72,\\ W_{2} = 43.2", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The lab's control rows, as its scene holds them: one slider row in a layout group, cloned per control.
        private static Run Chapter11LabWithRows(string lab) => Run.Start("--add", "UnityEngine.UI.VerticalLayoutGroup",
            "--add", "VerticalLayoutGroup/UnityEngine.UI.Slider", "--add", "TMPro.TMP_InputField@Slider",
            "--add", Ns + "Chapter11." + lab + "@VerticalLayoutGroup");

        /// <summary>
        /// The lab clones the one slider row per control; the tests reach the clones by names such
        /// as Slider_1 and Slider_1_2_3_4.
        /// </summary>
        [Fact]
        public void EnergyLabWarnsWhenTheDevicesDrawMoreThanTheFuse()
        {
            var run = Chapter11LabWithRows("EnergyLab");
            // Mode 3 is the fuse problem: its first row starts at 80 within 25..150.
            run.Input("set modeDropdown 3", "frames 2");
            // The rows keep the problem's own values, not the clamp of the slider's range.
            Assert.Contains("[slider 80 of 25..150]", run.Show("Slider"));
            // At the start the fuse is 5 A, so the 2 A total is below it.
            Assert.Contains(@"I_{total} = 2\\ \\text{A}\\ < 5", run.Show("eq1ExplanationTxt"));

            // Fan 80 W + bulb 60 W + fridge 300 W at 220 V draw 2 A, over a 1 A fuse.
            run.Input("type Slider_1_2_3_4 1", "frames 2");
            // The fifth row (Slider_1_2_3_4) takes the fuse rating, and typing 1 flips the
            // comparison.
            Assert.Contains(@"I_{total} = 2\\ \\text{A}\\ > 1", run.Show("eq1ExplanationTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ResistivityLabClampsATypedDiameterToTheRowsRange()
        {
            var run = Chapter11LabWithRows("ResistivityLab");
            // Mode 4 is the copper-wire case: 10 m long and 1 mm across.
            run.Input("set modeDropdown 4", "frames 2");
            // 10 m of 1 mm copper: R = 1.7 × 10⁻⁸ × 10 / (π × 10⁻⁶ / 4).
            Assert.Contains(@"\\boxed{R = 0.2165\\ \\Omega", run.Show("eq1ResultTxt"));

            // Typing 9 into the diameter row goes past its 3 mm maximum.
            run.Input("type Slider_1 9", "frames 2");
            // The value is clamped to 3, the top of the 0.05..3 range.
            Assert.Contains("[slider 3 of 0.05..3]", run.Show("Slider_1"));
            // With d = 3 mm, A = π × 9 × 10⁻⁶ / 4 = 7.07 × 10⁻⁶ m², so R = 1.7 × 10⁻⁷ / 7.07 ×
            // 10⁻⁶ = 0.02405 Ω.
            Assert.Contains(@"\\boxed{R = 0.02405\\ \\Omega", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ResistivityLabHotWireResistanceGrowsWithTheTemperatureCoefficient()
        {
            var run = Chapter11LabWithRows("ResistivityLab");
            // The fourth row takes the temperature: 520 against the 20 that the ΔT of 500 implies
            // as the start.
            run.Input("set modeDropdown 4", "set Slider_1_2_3 520", "frames 2");

            // R(1 + αΔT) = 0.2165 × (1 + 0.0039 × 500).
            Assert.Contains(@"R_{T} = R(1 + \\alpha \\Delta T) = 0.6385", run.Show("eq1ExplanationTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Chapter 1: measurement (MeasureLab; part picks the instrument or topic) ---

        private const string Measure = "TorsaTra._SSC.Physics.Ch1.Measure.MeasureLab";

        /// <summary>
        /// part is an int field on MeasureLab that selects the section; the tests use 0 to 4.
        /// </summary>
        private static Run MeasureLab(int part) => Run.Start("--add", Measure, "--field", "MeasureLab.part=" + part);

        // The lab's texts carry font tags around their Latin runs; the tags are taken off to read them.
        private static string Plain(string shown) => System.Text.RegularExpressions.Regex.Replace(shown, "</?font[^>]*>", "");

        /// <summary>
        /// Each click is its own Input call, and the jaws move 1 mm per click.
        /// </summary>
        [Fact]
        public void MeasureLabCalipersJawsStopAtTheObjectAndAReadingIsCheckedBeforeItIsRecorded()
        {
            var run = MeasureLab(0);
            // The jaws open 12-18 mm wider than the object; twenty 1 mm closes reach it and stop there.
            for (int i = 0; i < 20; i++) run.Input("click \"Action Bar/Button\"");
            // The font tags are stripped before matching, so the regex sees only the button states
            // and labels.
            string bar = Plain(run.Show("Action Bar"));
            // The close button is disabled once the jaws touch the object, while the open button
            // stays live.
            Assert.Matches(@"\[button disabled\]\s+Stroke\s+Text text=""−1 mm""", bar);
            Assert.Matches(@"\[button\]\s+Stroke\s+Text text=""\+1 mm""", bar);

            // Record before any check is refused, and the notebook stays without a row.
            run.Input("click \"Action Bar/Button#6\"", "frames 2");
            // Button#6 records; with no check made, a popup explains the refusal.
            Assert.DoesNotContain("text=\"\"", run.Show("Result Popup/Text"));
            // No notebook row numbered 1 appears, so a refused record leaves the notebook
            // unchanged.
            Assert.DoesNotContain("Cell text=\"1\"", Plain(run.Show("Notebook")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeasureLabCalipersCheckOfAnUnsetReadingFaultsTheMainScale()
        {
            var run = MeasureLab(0);
            // Button#5 checks the reading, here with M and V both still 0.
            run.Input("click \"Action Bar/Button#5\"", "frames 2");
            // M = 0 against an open jaw: the note names M, not V, as the part that is off.
            string note = Plain(run.Show("Note Card/Note"));
            // With the jaws open, M is the scale that is off, so the note blames M and not V.
            Assert.Contains(" M ", note);
            Assert.DoesNotContain(" V ", note);
            // The formula is filled from the unset values: 0 + 0 × 0.1.
            Assert.Contains("= 0 + 0 × 0.1 = <b>0.0 mm</b>", Plain(run.Show("Formula/Formula")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // Clicks the same control n times.
        private static void Clicks(Run run, string name, int n)
        {
            // Clicks are sent one per Input call, with no frames between them.
            for (int i = 0; i < n; i++) run.Input("click \"" + name + "\"");
        }

        [Fact]
        public void MeasureLabCalipersAcceptTheReadingAtTheJawsAndTakeTheZeroErrorOffIt()
        {
            // showExtraSwitches shows the zero-error switch, and caliperZeroErrors sets the +0.3
            // mm offset used later.
            var run = Run.Start("--add", Measure, "--field", "MeasureLab.part=0",
                "--field", "MeasureLab.showExtraSwitches=true", "--field", "MeasureLab.caliperZeroErrors=0.3");
            // Open to the 150 mm end of the scale, then close 3 mm and 0.4 mm: the jaws stand 146.6 mm apart.
            Clicks(run, "Action Bar/Button#4", 100);
            Clicks(run, "Action Bar/Button", 3);
            // Button#2 closes by 0.1 mm, so four clicks take off 0.4.
            Clicks(run, "Action Bar/Button#2", 4);
            // M = 146 (+10 fifteen times, −1 four times), V = 6.
            Clicks(run, "Calipers Panel/Reading/Row/Button#4", 15);
            // 15 × 10 = 150, less 4 × 1, gives M = 146.
            Clicks(run, "Calipers Panel/Reading/Row/Button#2", 4);
            // Each click of Button#6 adds one vernier division: V = 6.
            Clicks(run, "Calipers Panel/Reading/Row/Button#6", 6);
            run.Input("click \"Action Bar/Button#5\"", "frames 2");
            // 146 + 6 × 0.1 = 146.6 matches the jaw gap, so the check accepts the reading.
            Assert.Contains("= 146 + 6 × 0.1 = <b>146.6 mm</b>", Plain(run.Show("Note Card/Note")));

            // A +0.3 mm zero error moves the scales to 146.9 mm; that reading is accepted and the error taken off it.
            run.Input("click \"Calipers Panel/Switch Row#2\"");
            // With the zero error on, the scales read 0.3 more, so V goes from 6 to 9.
            Clicks(run, "Calipers Panel/Reading/Row/Button#6", 3);
            run.Input("click \"Action Bar/Button#5\"", "frames 2");
            string note = Plain(run.Show("Note Card/Note"));
            Assert.Contains("= 146 + 9 × 0.1 = <b>146.9 mm</b>", note);
            // The corrected value takes the signed error off: 146.9 − 0.3 = 146.6.
            Assert.Contains("= 146.9 − (+0.3) = <b>146.6 mm</b>", note);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeasureLabScrewGaugeAcceptsTheReadingAtTheSpindleAndTakesANegativeZeroErrorOffIt()
        {
            // part 1 is the screw gauge, here with a negative zero error of −0.02 mm.
            var run = Run.Start("--add", Measure, "--field", "MeasureLab.part=1",
                "--field", "MeasureLab.showExtraSwitches=true", "--field", "MeasureLab.screwZeroErrors=-0.02");
            // Open by whole turns to the 22 mm stop, then close 3 divisions: the gap is 21.97 mm.
            Clicks(run, "Action Bar/Button#4", 20);
            // Each close click is one circular division of 0.01 mm: 22 − 0.03 = 21.97.
            Clicks(run, "Action Bar/Button#2", 3);
            // L = 21 (+5 four times, +1 once), C = 97 (+10 ten times stops at 99, then −1 twice).
            Clicks(run, "Screw Gauge Panel/Reading/Row/Button#4", 4);
            Clicks(run, "Screw Gauge Panel/Reading/Row/Button#3", 1);
            // The circular scale stops at 99 rather than wrapping, so ten clicks of +10 end at 99.
            Clicks(run, "Screw Gauge Panel/Reading/Row/Button#8", 10);
            Clicks(run, "Screw Gauge Panel/Reading/Row/Button#6", 2);
            run.Input("click \"Action Bar/Button#5\"", "frames 2");
            // The least count here is 0.01: 21 + 97 × 0.01 = 21.97.
            Assert.Contains("= 21 + 97 × 0.01 = <b>21.97 mm</b>", Plain(run.Show("Note Card/Note")));

            // A −0.02 mm zero error reads 21.95 mm on the scales; the true value is 21.97 mm again.
            run.Input("click \"Screw Gauge Panel/Switch Row#2\"");
            // The negative error lowers the reading by 2 divisions, from 97 to 95.
            Clicks(run, "Screw Gauge Panel/Reading/Row/Button#6", 2);
            run.Input("click \"Action Bar/Button#5\"", "frames 2");
            string note = Plain(run.Show("Note Card/Note"));
            Assert.Contains("= 21 + 95 × 0.01 = <b>21.95 mm</b>", note);
            Assert.Contains("−0.02 mm", note);
            // 21.95 − (−0.02) = 21.97, the same true gap as without the error.
            Assert.Contains("<b>21.97 mm</b>", note);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeasureLabScrewGaugeCheckOfAnUnsetReadingFaultsTheLinearScale()
        {
            var run = MeasureLab(1);
            // The check is made with L and C still unset.
            run.Input("click \"Action Bar/Button#5\"", "frames 2");
            // The note faults the linear scale L, the gauge's counterpart of the calipers' M.
            Assert.Contains(" L ", Plain(run.Show("Note Card/Note")));
            // The formula shows two decimals, matching the 0.01 least count.
            Assert.Contains("= L + C × LC = 0 + 0 × 0.01 = <b>0.00 mm</b>", Plain(run.Show("Formula/Formula")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeasureLabRulerRefusesACheckBeforeTheUncertaintyIsChosen()
        {
            var run = MeasureLab(2);
            // The ruler's badge shows the unit, cm, before anything is done.
            Assert.Contains(": cm ", Plain(run.Show("Badge/Text")));
            // Button#4 is the ruler's check; with no uncertainty chosen, a popup refuses it.
            run.Input("click \"Action Bar/Button#4\"", "frames 2");
            Assert.DoesNotContain("text=\"\"", run.Show("Result Popup/Text"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeasureLabPrefixesConvertBetweenAnyTwoPrefixes()
        {
            var run = MeasureLab(3);
            // Mode Card#2 opens the prefix converter, starting from 5 km.
            run.Input("click \"Mode Card#2\"", "frames 2");
            // The start is 5 km into mm: 5 × 10³ m = 5 × 10⁶ mm.
            Assert.Contains("5 km = 5 × 10<sup>3</sup> m = <b>5,000,000 mm</b>", Plain(run.Show("Conversion/Result")));

            // One more, and centi (the 9th of the 14 "to" prefixes, after 3 units and 14 "from"): 6 km = 600,000 cm.
            run.Input("click \"Prefix Mode/Reading/Row/Button#3\"", "click \"Prefix Mode/Choices/Choice Buttons/Button#26\"", "frames 2");
            // The start rises by one, and the choice picks centi: 6 × 10³ m = 600,000 cm.
            Assert.Contains("6 km = 6 × 10<sup>3</sup> m = <b>600,000 cm</b>", Plain(run.Show("Conversion/Result")));

            // The gram button converts grams.
            run.Input("click \"Prefix Mode/Choices/Choice Buttons/Button#2\"", "frames 2");
            // The chosen value and prefixes stay, and only the unit changes: 6 kg = 600,000 cg.
            Assert.Contains("6 kg = 6 × 10<sup>3</sup> g = <b>600,000 cg</b>", Plain(run.Show("Conversion/Result")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeasureLabTimelineStepsThroughItsEventsAndStopsAtTheLast()
        {
            var run = MeasureLab(4);
            // The badge opens on the year of the last event.
            Assert.Contains(": 2019 ", Plain(run.Show("Badge/Text")));
            // The first action button steps back one event.
            run.Input("click \"Action Bar/Button\"", "frames 2");
            Assert.Contains(": 2013 ", Plain(run.Show("Badge/Text")));
            // Two forward clicks end on the opening year again, and no step goes past the last
            // event.
            run.Input("click \"Action Bar/Button#2\"", "click \"Action Bar/Button#2\"", "frames 2");
            Assert.Contains(": 2019 ", Plain(run.Show("Badge/Text")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeasureLabGuessTakesOnePickAndRevealsTheAnswer()
        {
            // showPredictions turns on the guess cards, with no part set.
            var run = Run.Start("--add", Measure, "--field", "MeasureLab.showPredictions=true");
            // A wrong guess (10 divisions) locks the options and the reveal explains the vernier constant.
            run.Input("click \"Calipers Ask/Options/Button#2\"", "frames 2");
            // After one pick, no option button is left enabled.
            Assert.DoesNotMatch(@"\[button\]", run.Show("Calipers Ask/Options"));
            // The reveal gives the vernier constant as one main division minus one vernier
            // division: 1 − 0.9 = 0.1 mm.
            Assert.Contains("VC = 1 − 0.9 = <b>0.1 mm</b>", Plain(run.Show("Note Card/Note")));
            // The eyebrow shows this guess as 1/3.
            Assert.Contains(" · 1/3", Plain(run.Show("Calipers Ask/Eyebrow")));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
