/*
 * Drives the chapter labs end to end through Run. Each test starts a run from --add arguments that
 * place components and --field arguments that set their members, then sends Input commands that
 * type, click, set a dropdown or let a number of frames pass. It then checks the text that Show
 * returns for named objects. The physics cases work their expected strings out of the typed
 * values. The chemistry and chapter 11 cases reach a lab by its part number or by clicking scene
 * objects and popups. Most tests end by requiring ScriptExceptions to be zero, so a lab that
 * throws while it runs fails even when its text matches.
 */
using Xunit;

namespace Tests
{
    // Part 4 (taltanor-labs): the second series of chapter labs, under TorsaTra/_TALTANOR.
    public class TaltanorLabsTests
    {
        /// <summary>
        /// Namespace prefix shared by the chapter 2 and chapter 4 labs; a test appends the chapter
        /// and class, as in Physics + "Chapter2.TrainBusCatchUp".
        /// </summary>
        private const string Physics = "TorsaTra._TALTANOR.Scripts.Physics.";

        /// <summary>
        /// Bus at constant v, train from rest at a: they meet when vt = ½at², so t = 2v/a = 10 / 50
        /// = 0.20 s, after the bus covers 5 × 0.20 = 1.0 m, with the train then at 50 × 0.20 = 10
        /// m/s.
        /// </summary>
        [Fact]
        public void TrainCatchesTheBusAtTwiceVOverA()
        {
            var run = Run.Start("--add", Physics + "Chapter2.TrainBusCatchUp");
            run.Input("type busInputV 5", "type trainInputA 50", "click simulateButton", "frames 20");

            Assert.Contains("boxed{t = 0.20", run.Show("eq1ResultTxt"));
            Assert.Contains("Time  =  0.20 s\\nDistance =  1.0 m", run.Show("catchUpLabel"));
            Assert.Contains("v = 10.0 ms", run.Show("trainVelocityLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The graph card and the label prefab that it clones for tick labels are placed by hand,
        /// and the lab's velocityGraph field is pointed at the card. The expected ticks are odd
        /// multiples of the step, so they need their decimal places to read right.
        /// </summary>
        [Fact]
        public void TheCatchUpGraphLabelsHalfStepTicksWithTheirDecimals()
        {
            var run = Run.Start("--add", "UnityEngine.Canvas", "--add", "Canvas/PhysicsSim.DistanceTimeGraphCard",
                "--add", "TMPro.TextMeshProUGUI@Canvas/DistanceTimeGraphCard/labelPrefab", "--add", Physics + "Chapter2.TrainBusCatchUp",
                "--field", Physics + "Chapter2.TrainBusCatchUp.velocityGraph=DistanceTimeGraphCard");
            // They meet at 14 s, so the time axis steps by 2.5 s; at 1.4 s it steps by 0.25 s.
            run.Input("type busInputV 7", "type trainInputA 1", "click simulateButton", "frames 5");
            Assert.Matches("text=\"2.5\"[\\s\\S]*text=\"7.5\"[\\s\\S]*text=\"17.5\"", run.Show("DistanceTimeGraphCard"));
            // Only the acceleration changes; the bus speed of 7 typed earlier is kept, so the
            // meeting time falls to 2 × 7 / 10 = 1.4 s.
            run.Input("type trainInputA 10", "click simulateButton", "frames 5");
            Assert.Matches("text=\"0.25\"[\\s\\S]*text=\"0.75\"", run.Show("DistanceTimeGraphCard"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// With a = 0 the train never catches up, so the lab must write the refusal and leave the
        /// train where it was, at (-8, 1).
        /// </summary>
        [Fact]
        public void TrainWithNoAccelerationIsRefusedBeforeTheRun()
        {
            var run = Run.Start("--add", Physics + "Chapter2.TrainBusCatchUp");
            run.Input("type trainInputA 0", "click simulateButton", "frames 3");

            Assert.Contains("Train acceleration must be > 0!", run.Show("catchUpLabel"));
            Assert.Contains("pos=(-8.00, 1.00", run.Show("trainTransform"));
        }

        /// <summary>
        /// Phase 1 from rest: V = 2 × 5 = 10 m/s and S₁ = ½ × 2 × 5² = 25 m. Phase 2 cruises 10 ×
        /// 10 = 100 m. Phase 3 slows to rest over 4 s, so S₃ = 10 × 4 / 2 = 20 m, and the total is
        /// 145 m.
        /// </summary>
        [Fact]
        public void ThreePhaseJourneyAddsTheThreeDistances()
        {
            var run = Run.Start("--add", Physics + "Chapter2.ThreePhaseMotion");
            run.Input("type p1InputA 2", "type p1InputT 5", "type p2InputT 10", "type p3InputT 4", "click simulateButton", "frames 3");

            Assert.Contains("V = 10.0", run.Show("eq1ResultTxt"));
            Assert.Contains("S_3 = 20.0", run.Show("eq3ResultTxt"));
            Assert.Contains("boxed{S = 145.0", run.Show("eqTotalResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each phase lasts 1 s with a = 2, so the cruise speed is 2 m/s. After 90 frames the car
        /// is expected to be in the middle phase at that speed.
        /// </summary>
        [Fact]
        public void CarCruisesInTheMiddlePhaseAndStopsAtTheEnd()
        {
            var run = Run.Start("--add", Physics + "Chapter2.ThreePhaseMotion");
            run.Input("type p1InputA 2", "type p1InputT 1", "type p2InputT 1", "type p3InputT 1", "click simulateButton", "frames 90");
            Assert.Contains("v = 2.0 ms", run.Show("velocityLabel"));

            // Further frames carry the run past the end of the third phase, where the lab must
            // stop the car rather than keep moving it.
            run.Input("frames 100");

            // 1 + 2 + 1 m in 3 s, and at rest.
            Assert.Contains("S = 4 m", run.Show("phaseLabel"));
            Assert.Contains("t = 3.0 s", run.Show("timeLabel"));
            Assert.Contains("v = 0.0 ms", run.Show("velocityLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The scene keeps each input and slider under its own group object, so every lab field is
        /// pointed at groupX/inputX or groupX/sliderX by --field.
        /// </summary>
        [Fact]
        public void FallingBallKeepsItsTotalEnergy()
        {
            const string E = "EnergyConservationFalling";
            var run = Run.Start("--add", Physics + "Chapter4." + E,
                "--field", E + ".inputM=groupM/inputM", "--field", E + ".sliderM=groupM/sliderM",
                "--field", E + ".inputH=groupH/inputH", "--field", E + ".sliderH=groupH/sliderH",
                "--field", E + ".inputX=groupX/inputX", "--field", E + ".sliderX=groupX/sliderX");
            // With m = 2 and h = 20, E_p at the top is 2 × 9.8 × 20 = 392 J. After 140 frames of
            // fall, the total and the result must still read 392 J.
            run.Input("type inputM 2", "type inputH 20", "click playButton", "frames 140");

            Assert.Contains("E_p = 392.00", run.Show("eq1ResultTxt"));
            Assert.Contains("E = 392.00 J", run.Show("totalLabel"));
            Assert.Contains("E = 392.00 J", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WorkIsMassTimesAccelerationTimesDistance()
        {
            const string W = "WorkEnergyPower";
            // Six control rows, each with an input and a slider under row{p}, are wired the same
            // way, so the argument list is built in a loop.
            var args = new System.Collections.Generic.List<string> { "--add", Physics + "Chapter4." + W };
            foreach (var p in new[] { "M", "U", "V", "S", "T", "Vconst" })
                args.AddRange(new[] { "--field", $"{W}.input{p}=row{p}/input{p}", "--field", $"{W}.slider{p}=row{p}/slider{p}" });
            var run = Run.Start(args.ToArray());
            run.Input("type inputM 2", "type inputS 10", "click simulateButton", "frames 60");

            // W = F S = 1.6 × 10 = 16 J. With m = 2 this means the lab's other defaults give an
            // acceleration of 0.8 m/s².
            Assert.Contains("boxed{W = 16.0", run.Show("eq2ResultTxt"));
            Assert.Contains("F = 1.6 N", run.Show("forceLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The scene's mode dropdown with its options, which the lab's own dropdown field points at.
        private static string[] Chapter4Lab(string lab, int modes, params string[] rows)
        {
            // m_Options gets the indices 0 to modes − 1 joined by commas, so 6 modes gives
            // "0,1,2,3,4,5". A "set TMP_Dropdown n" input can then pick mode n. With no rows, only
            // the dropdown and the lab are added.
            var args = new System.Collections.Generic.List<string> { "--add", "TMPro.TMP_Dropdown",
                "--field", "TMP_Dropdown.m_Options=" + string.Join(",", System.Linq.Enumerable.Range(0, modes)),
                "--add", Physics + "Chapter4." + lab, "--field", lab + ".modeDropdown=TMP_Dropdown" };
            foreach (var r in rows)
                args.AddRange(new[] { "--field", $"{lab}.input{r}=row{r}/input{r}", "--field", $"{lab}.slider{r}=row{r}/slider{r}" });
            return args.ToArray();
        }

        /// <summary>
        /// The expected figures fit a 1 kg ball dropped from 60 m. The total is 1 × 9.8 × 60 = 588
        /// J, and after falling 40 m it sits 20 m up, so E_p = 9.8 × 20 = 196 J, a third of the
        /// total.
        /// </summary>
        [Fact]
        public void BallThatHasFallenFortyOfSixtyMetresKeepsAThirdAsPotentialEnergy()
        {
            var run = Run.Start(Chapter4Lab("EnergyConservationFalling", 6, "M", "H", "X"));
            run.Input("set TMP_Dropdown 3", "click playButton", "frames 140");

            Assert.Contains("E_p = 196.00", run.Show("eq1ResultTxt"));
            Assert.Contains("E = 588.00 J", run.Show("resultLabel"));

            // A fall longer than the height ends on the ground.
            run.Input("type inputX 100", "frames 1");
            // The remaining height is floored at zero, so a 100 m fall from 60 m leaves E_p at 0
            // and not negative.
            Assert.Contains("E_p = 0.00", run.Show("eq1ResultTxt"));

            // The other modes' heights: after 1 s (60 − 4.9 m), at 19.6 m/s (60 − 19.6 m), 10 m up.
            run.Input("set TMP_Dropdown 1", "frames 1");
            // 1 s of fall drops ½ × 9.8 × 1² = 4.9 m, so E_p = 9.8 × 55.1 = 539.98 J.
            Assert.Contains("E_p = 539.98", run.Show("eq1ResultTxt"));
            run.Input("set TMP_Dropdown 2", "frames 1");
            // Reaching 19.6 m/s takes v²/2g = 19.6 m of fall, so E_p = 9.8 × 40.4 = 395.92 J.
            Assert.Contains("E_p = 395.92", run.Show("eq1ResultTxt"));
            run.Input("set TMP_Dropdown 4", "frames 1");
            // 10 m up gives E_p = 9.8 × 10 = 98 J.
            Assert.Contains("E_p = 98.00", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Mode 3 with mass 2 kg, a steady 1 m/s and 5 s.
        /// </summary>
        [Fact]
        public void LiftAtSteadySpeedWorksAgainstTheWeight()
        {
            var run = Run.Start(Chapter4Lab("WorkEnergyPower", 4, "M", "U", "V", "S", "T", "Vconst"));
            run.Input("set TMP_Dropdown 3", "type inputM 2", "type inputVconst 1", "type inputT 5", "click simulateButton", "frames 60");

            // F = mg = 19.6 N over S = Vt = 5 m.
            Assert.Contains("boxed{W = 98.0", run.Show("eq2ResultTxt"));
            Assert.Contains("F = 19.6 N", run.Show("forceLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A zero mass must put the warning in the explanation and leave the result empty instead
        /// of printing a work of zero.
        /// </summary>
        [Fact]
        public void WorkHasNoSolutionWithoutMassOrWithoutAGainInSpeed()
        {
            var run = Run.Start(Chapter4Lab("WorkEnergyPower", 4, "M", "U", "V", "S", "T", "Vconst"));
            run.Input("type inputM 0", "click simulateButton", "frames 30");
            Assert.Contains("মান ঠিক করো", run.Show("eq1ExplanationTxt"));
            Assert.Contains("resultLabel text=\"\"", run.Show("resultLabel"));

            // Mode 1 with a final speed of 5 below an initial 10 is the no gain case. The force
            // label must then stay empty, and the same warning must show.
            run.Input("type inputM 2", "set TMP_Dropdown 1", "type inputU 10", "type inputV 5", "frames 2");
            Assert.Contains("মান ঠিক করো", run.Show("eq1ExplanationTxt"));
            Assert.Contains("forceLabel text=\"\"", run.Show("forceLabel"));
        }

        /// <summary>
        /// The rectangle's area is 20 × 5 = 100, so 200 N over it gives 2.0 Pa.
        /// </summary>
        [Fact]
        public void PressureIsForceOverTheChosenShapesArea()
        {
            var run = Run.Start("--add", Physics + "Chapter5.New_Code.PressureSimulator");
            run.Input("type forceInput 200", "click rectButton", "frames 3");

            var info = run.Show("infoText");
            Assert.Contains("A = 20 * 5 = <b>100</b>", info);
            Assert.Contains("P = 2.0 Pa", info);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A single click on allButton must list all three shapes. 200 / 25 = 8.0 and 200 / 12.56 =
        /// 15.92, shown as 15.9. Font tags are stripped first because the values sit inside them.
        /// </summary>
        [Fact]
        public void OneForceOnAllThreeShapesGivesThreePressures()
        {
            var run = Run.Start("--add", Physics + "Chapter5.New_Code.PressureSimulator");
            run.Input("type forceInput 200", "click allButton", "frames 3");

            var info = Plain(run.Show("infoText"));
            Assert.Contains("P = 200 / 100 = <b>2.0 Pa", info);
            Assert.Contains("P = 200 / 25 = <b>8.0 Pa", info);
            Assert.Contains("P = 200 / 12.56 = <b>15.9 Pa", info);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The force range is 100 to 2000 N, so a typed 20 must be raised to 100 in both the input
        /// field and the slider.
        /// </summary>
        [Fact]
        public void ForceTypedBelowTheRangeIsClampedToItsFloor()
        {
            var run = Run.Start("--add", Physics + "Chapter5.New_Code.PressureSimulator");
            run.Input("type forceInput 20", "click squareButton", "frames 2");

            Assert.Contains("forceInput [input \"100\"]", run.Show("forceInput"));
            Assert.Contains("[slider 100 of 100..2000]", run.Show("forceSlider"));
        }

        // The chemistry labs are partial classes whose other pieces live under _SSC; these tests go through the
        // paths that this part's own files compute.
        private const string Chem = "TorsaTra._SSC.Chemistry.";

        /// <summary>
        /// The --field target takes the class name after the last dot, so Lab("Ch6.Mole.MoleLab",
        /// 3) sets MoleLab.part=3. The part picks the lesson the lab opens.
        /// </summary>
        private static Run Lab(string type, int part) => Run.Start("--add", Chem + type, "--field", type.Substring(type.LastIndexOf('.') + 1) + ".part=" + part);

        // A shown text without its font tags.
        private static string Plain(string shown) => System.Text.RegularExpressions.Regex.Replace(shown, "<font=[^>]*>|</font>", "");

        /// <summary>
        /// Mode button 3 opens the molecular formula view. Pressing the multiplier row's button
        /// checks the chosen n against the molar mass.
        /// </summary>
        [Fact]
        public void MolecularFormulaMultiplierIsCheckedAgainstTheMolarMass()
        {
            var run = Lab("Ch6.Mole.MoleLab", 3);
            run.Input("frames 2", "click \"Mode Buttons/Button#3\"", "click \"Multiplier Row/Button\"", "frames 1");
            // Glucose: CH2O weighs 30, the compound 180, so n = 1 is refused with both masses.
            Assert.Contains("fi 30, wKš‘ jvM‡e 180", Plain(run.Show("Composition Panel/Note Card")));

            // Five presses of the stepper's second button take n from 1 to 6, and 6 × 30 = 180
            // matches the compound.
            for (int i = 0; i < 5; i++) run.Input("click \"Stepper/Button#2\"");
            run.Input("click \"Multiplier Row/Button\"", "frames 1");

            Assert.Contains("(CH<sub>2</sub>O)<sub>6</sub> = <b>C<sub>6</sub>H<sub>12</sub>O<sub>6</sub></b>", Plain(run.Show("Composition Panel/Note Card")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Part 8 is the detective game. The action bar's second button skips to the next mystery,
        /// and its third starts a new game, whose count must go back to the first of 14.
        /// </summary>
        [Fact]
        public void DetectiveSkipMovesOnAndANewGameStartsFromTheFirstMystery()
        {
            var run = Lab("Ch4.Periodic.TableLab", 8);
            run.Input("frames 2", "click \"Action Bar/Button#2\"", "frames 1");
            Assert.Contains("inm¨ 2/14", Plain(run.Show("Detective Panel/Clues/Head")));

            run.Input("click \"Action Bar/Button#3\"", "frames 1");

            Assert.Contains("inm¨ 1/14", Plain(run.Show("Detective Panel/Clues/Head")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The run is started by hand so that a camera tagged MainCamera, placed in front of the
        /// table, is in the scene for the tile clicks.
        /// </summary>
        [Fact]
        public void DetectiveWrongTileIsDescribedAndTheRightOneOnTheFirstClueEarnsThreeStars()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,3,-10)",
                "--add", Chem + "Ch4.Periodic.TableLab", "--field", "TableLab.part=8");
            // The first mystery is sodium; potassium is in period 4.
            run.Input("frames 3", "click \"Tile K\"", "frames 1");
            Assert.Contains("(K)</b>: ch©vq 4, MÖæc 1", Plain(run.Show("Detective Panel/Note Card")));

            // Naming sodium after the wrong tile must still count as a first clue answer, worth
            // three stars.
            run.Input("click \"Tile Na\"", "frames 1");
            Assert.Contains("(Na), +3 Zviv", Plain(run.Show("Detective Panel/Note Card")));
            Assert.Contains("‡gvU Zviv 3", Plain(run.Show("Detective Panel/Clues/Head")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Part 2, mode card 2 is the oxidation number balance. The third action button weighs the
        /// pans for the current x.
        /// </summary>
        [Fact]
        public void SulfurInSulfuricAcidBalancesAtPlusSix()
        {
            var run = Lab("Ch7.Reaction.ReactionLab", 2);
            run.Input("frames 2", "click \"Mode Row/Mode Card#2\"", "click \"Action Bar/Button#3\"");
            // H: +1 × 2 on the left pan, O: 2 × 4 on the right, so x must rise.
            Assert.Contains("ev‡g 2, Wv‡b 8| Wvb w`K fvix", Plain(run.Show("Redox Panel/Note Card")));

            // Six presses of the second action button raise x to +6. H's +2 and S's +6 on the left
            // then equal O's 8 on the right, so the pans balance.
            for (int i = 0; i < 6; i++) run.Input("click \"Action Bar/Button#2\"");
            run.Input("click \"Action Bar/Button#3\"", "frames 1");

            Assert.Contains("S = x = +6", Plain(run.Show("Title Block/Title")));
            Assert.Contains("<b>wVK!</b>", Plain(run.Show("Redox Panel/Note Card")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The first send is refused because the prediction question has not been answered yet.
        /// </summary>
        [Fact]
        public void NoElectronIsSentBeforeThePredictionOrAfterTheLastOne()
        {
            var run = Lab("Ch7.Reaction.ReactionLab", 2);
            run.Input("frames 2", "click \"Action Bar/Button\"", "frames 1");
            Assert.Contains("Av‡M evg c¨v‡b‡ji cÖ‡kœi DËi w`b", Plain(run.Show("Redox Panel/Note Card")));

            // Sodium has one electron to give.
            run.Input("click \"Ask Card/Options/Button\"", "click \"Action Bar/Button\"", "frames 90", "click \"Action Bar/Button\"", "frames 1");
            Assert.Contains("Na-Gi ‡`Iqvi g‡Zv Avi B‡jKUªb ‡bB", Plain(run.Show("Redox Panel/Note Card")));
        }

        /// <summary>
        /// Mode card 2 with the first option picked. Each press of the first action button heats
        /// until 5 °C past the next boundary.
        /// </summary>
        [Fact]
        public void HeatingStopsFiveDegreesPastEachMeltingAndBoilingPoint()
        {
            var run = Lab("Ch8.Energy.ChemEnergyLab", 0);
            run.Input("click \"Mode Card#2\"", "click \"Options/Button#1\"", "click \"Action Bar/Button#1\"", "frames 1");
            // From −273 °C the first boundary is oxygen's melting point, −218 °C, then its boiling point, −183 °C.
            Assert.Contains("−213°C", Plain(run.Show("Temperature Input/Slider Head/Value")));

            // −183 + 5 = −178 °C, the stop just past boiling.
            run.Input("click \"Action Bar/Button#1\"", "frames 1");
            Assert.Contains("−178°C", Plain(run.Show("Temperature Input/Slider Head/Value")));

            // The second action button resets the temperature to −273 °C.
            run.Input("click \"Action Bar/Button#2\"", "frames 1");
            Assert.Contains("−273°C", Plain(run.Show("Temperature Input/Slider Head/Value")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RulerReadFromEitherSideNamesTheParallaxError()
        {
            // Part 2 is the ruler reading lesson. Each press of the third action button moves the
            // eye to one side, first the right and then the left, so each note names the matching
            // error.
            var run = Run.Start("--add", "TorsaTra._SSC.Physics.Ch1.Measure.MeasureLab", "--field", "MeasureLab.part=2");
            // The eye starts over the mark; from the right the end seems to sit on a left mark (less), from the left on a right one (more).
            run.Input("click \"Action Bar/Button#3\"", "frames 1");
            Assert.Contains("cvV Kg Av‡m", Plain(run.Show("Scale Panel/Note Card")));

            run.Input("click \"Action Bar/Button#3\"", "frames 1");
            Assert.Contains("cvV ‡ewk Av‡m", Plain(run.Show("Scale Panel/Note Card")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElementsLabPartPastTheLastOpensTheParticleLesson()
        {
            var run = Lab("Ch3.ElementSymbols.ElementsLab", 9);
            run.Input("frames 2");

            Assert.DoesNotContain("no active object", run.Show("Particle Panel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Only a MeshFilter on the Target is added and no lab is added. The stage and symbol model
        /// must still appear under that Target.
        /// </summary>
        [Fact]
        public void ElementsLabAttachesItselfToALessonObjectWithATarget()
        {
            // The scene's lesson object, named as the lab's parts are, with the Target its stage hangs under.
            var run = Run.Start("--add", "UnityEngine.MeshFilter@Symbol of an element/Target");
            run.Input("frames 2");

            var stage = run.Show("Symbol of an element/Target");
            Assert.Contains("Elements Stage", stage);
            Assert.Contains("Symbol Model", stage);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// At start the guide halo marks the anode question. Once it is answered, the halo must
        /// leave the question and mark the first action button, with the guide tag shown.
        /// </summary>
        [Fact]
        public void PowerLabGuideMovesFromTheGuessToTheWireOnceTheAnodeIsGuessed()
        {
            var run = Lab("Ch8.ChemNuclear.PowerLab", 0);
            run.Input("frames 2");
            Assert.Contains("Guide Halo", run.Show("Anode Ask"));
            Assert.DoesNotContain("Guide Halo", run.Show("Action Bar"));

            run.Input("click \"Anode Ask/Options/Button\"", "frames 2");

            Assert.DoesNotContain("Guide Halo", run.Show("Anode Ask"));
            Assert.Contains("Guide Halo", run.Show("Action Bar/Button#1"));
            Assert.DoesNotContain("no active object", run.Show("Guide Tag"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A chapter 11 lab's control rows, as its scene holds them: one slider row in a layout group, cloned per control.
        private static Run Chapter11LabWithRows(string lab) => Run.Start("--add", "UnityEngine.UI.VerticalLayoutGroup",
            "--add", "VerticalLayoutGroup/UnityEngine.UI.Slider", "--add", "TMPro.TMP_InputField@Slider",
            "--add", "TorsaTra._SSC.Scripts.Physics.Chapter11." + lab + "@VerticalLayoutGroup");

        /// <summary>
        /// The rows must be moved into a scrolling viewport and stay active there.
        /// </summary>
        [Fact]
        public void ResistorRowsScrollAndATypedResistanceSetsTheDrop()
        {
            var run = Chapter11LabWithRows("ResistorLab");
            run.Input("frames 2");
            Assert.DoesNotContain("no active object", run.Show("RowsViewport/RowsContent/Slider"));

            // Typing 4 in the row's input sets R_AB from its default 2 to 4. The slider must
            // follow, within its 1 to 50 range.
            run.Input("type Slider 4", "frames 2");

            // 6 V over 4 + 4 + 6 Ω: 0.4286 A, so AB drops 1.714 V.
            Assert.Contains(@"V_{AB} = IR_{AB} = 0.4286 \\times 4 = 1.714", run.Show("eq1ExplanationTxt"));
            Assert.Contains("[slider 4 of 1..50] [input \"4\"]", run.Show("Slider"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BatteryPressedOnTheBenchTakesATypedAndASteppedVoltage()
        {
            // The scene's camera and the canvas the lab's controls sit on, where its value popup opens.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,3,-10)",
                "--add", "UnityEngine.Canvas", "--add", "Canvas/TorsaTra._SSC.Scripts.Physics.Chapter11.ResistorLab");
            // Clicking the battery body opens a value popup on the canvas, and typing 12 in it
            // sets the supply voltage.
            run.Input("frames 3", "click BatteryBody", "type \"LabValuePopup/Row/Value\" 12", "frames 2");
            // 12 V over 2 + 4 + 6 Ω: 1 A, so AB drops 2 V.
            Assert.Contains(@"\\boxed{V_{AB} = 2\\ \\text{V}}", run.Show("eq1ResultTxt"));

            // Plus steps the voltage to 13 V. The current is 13 / 12 = 1.083 A, so AB drops 1.083
            // × 2 = 2.167 V.
            run.Input("click \"LabValuePopup/Row/Plus\"", "frames 2");
            Assert.Contains("Value [input \"13\"]", run.Show("LabValuePopup/Row"));
            Assert.Contains("V_{AB} = 2.167", run.Show("eq1ResultTxt"));

            // Closing the popup must remove it, so asking Show for it throws.
            run.Input("click \"LabValuePopup/Close\"");
            Assert.ThrowsAny<System.Exception>(() => run.Show("LabValuePopup"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void JockeyPressedOnTheWireTakesAVoltageCurrentReading()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,3,-10)",
                "--add", "TorsaTra._SSC.Scripts.Physics.Chapter11.ResistivityLab");
            // Clicking the jockey tip takes one reading at the jockey's starting position on the
            // wire.
            run.Input("frames 3", "click JockeyTip", "frames 2");

            // At 50 cm the meters read 0.52 V and 0.2 A.
            Assert.Contains(@"L = 50\\ \\text{cm}: R = \\frac{0.52}{0.2} = 2.6", run.Show("eq1ExplanationTxt"));
            Assert.Contains("V–I cvV = 1 wU", Plain(run.Show("panelInfoTxt")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SupplyVoltageTypedAtTheBoardIsKeptInItsRange()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,3,-10)",
                "--add", "UnityEngine.Canvas", "--add", "Canvas/TorsaTra._SSC.Scripts.Physics.Chapter11.EnergyLab");
            // Clicking the board opens the popup for the supply voltage.
            run.Input("frames 3", "click Board", "type \"LabValuePopup/Row/Value\" 120", "frames 2");
            // A 60 W bulb on 120 V: R = 120² / 60.
            Assert.Contains(@"\\boxed{R = 240\\ \\Omega}", run.Show("eq1ResultTxt"));

            // A typed 100 is below the 110 V floor and is raised to it, so R = 110² / 60 = 12100 /
            // 60 = 201.67 Ω.
            run.Input("type \"LabValuePopup/Row/Value\" 100", "frames 2");
            Assert.Contains("Value [input \"110\"]", run.Show("LabValuePopup/Row/Value"));
            Assert.Contains(@"\\boxed{R = 201.67\\ \\Omega}", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WireLengthFollowsFromItsResistanceAndResistivity()
        {
            var run = Run.Start("--add", "TorsaTra._SSC.Scripts.Physics.Chapter11.ResistivityLab");
            // Mode 1 solves for length. 300 frames let the run finish before the result is read.
            run.Input("set modeDropdown 1", "click playButton", "frames 300");

            // L = AR/ρ = π (2 × 10⁻⁴)² × 100 / 10⁻⁶.
            Assert.Contains(@"\\boxed{L = 12.57\\ \\text{m}}", run.Show("eq1ResultTxt"));
            // π × 4 × 10⁻⁸ × 100 / 10⁻⁶ = 4π ≈ 12.566 m, shown as 12.57.
            Assert.Contains("12.57 m", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
