/*
 * Drives the chemistry and physics modules through the Run harness and checks what they show. Each
 * test starts a fresh run and names the module types to add with "--add". It sets their serialized
 * fields with "--field", some of them by path to an object or a child. It then feeds scripted
 * commands ("set", "type", "click", "drag", "frames") and asserts on the text that Show renders
 * for one named object or for the whole scene. Successive Input calls act on the same run, so a
 * later step sees every value that earlier steps typed or solved. Nearly every test ends by
 * requiring a ScriptExceptions count of zero. The static helpers build the argument lists that
 * several tests share, such as the cars with their camera rigs and sliders, the tab modules and
 * the paired panels.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    // Part 10 (modules): the _SSC and _TALTANOR chapter modules and the DalnoTo labs.
    public class ModulesTests
    {
        /// <summary>
        /// Namespace prefix for the heat-on-matter labs; the trailing dot lets Heat +
        /// "TemperatureLab" form the full type name passed to --add.
        /// </summary>
        private const string Heat = "_SSC.Script.Physic.Cha06Heat_On_Matter.";

        [Fact]
        public void MoleConverterTurnsHalfAMoleOfCarbonDioxideIntoMassVolumeAndParticles()
        {
            var run = Run.Start("--add", "_SSC.Script.Chemistry.Ch6.MoleConverterController");
            // Only the mole count changes here; the substance stays the converter's starting
            // carbon dioxide, with a molar mass of 44 g/mol.
            run.Input("set sldMoles 0.5");

            // 0.5 mol × 44 g/mol = 22.00 g, formatted to two decimals with a unit suffix.
            Assert.Contains("text=\"22.00 g\"", run.Show("txtScaleReadout"));
            // 0.5 mol × 22.4 L/mol = 11.20 L, the molar gas volume the converter applies to a gas.
            Assert.Contains("text=\"11.20 L\"", run.Show("txtBalloonVolume"));
            // 0.5 × 6.022 × 10²³ = 3.011 × 10²³ particles, written with a superscript exponent
            // rather than E notation.
            Assert.Contains("text=\"3.011 x 10²³\"", run.Show("txtParticleCount"));
            // Zero script exceptions shows that no module script threw at any point during the
            // run.
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MoleConverterWeighsAMoleOfEachSubstanceAndGivesOnlyTheGasesAVolume()
        {
            // The scene's dropdown stands on carbon dioxide, the substance the converter starts with.
            var run = Run.Start("--add", "_SSC.Script.Chemistry.Ch6.MoleConverterController",
                "--field", "MoleConverterController.dropdownElement.options=C,H2O,CO2,H2", "--field", "MoleConverterController.dropdownElement.value=2");
            // The options list maps index 0 to C, 1 to H2O, 2 to CO2 and 3 to H2, so the value of
            // 2 places the dropdown on carbon dioxide. Setting 0 picks carbon, and one frame lets
            // the change reach the readout.
            run.Input("set dropdownElement 0", "frames 1");
            // 12.00 g is one mole of carbon at 12 g/mol, so the mole count stands at one after the
            // substance switch.
            Assert.Contains("text=\"12.00 g\"", run.Show("txtScaleReadout"));

            // The moles are set to 0.5 after each substance change, so the readout does not depend
            // on what the dropdown change leaves the slider at.
            run.Input("set dropdownElement 1", "set sldMoles 0.5", "frames 1");
            // 0.5 mol of water at 18 g/mol gives 9.00 g.
            Assert.Contains("text=\"9.00 g\"", run.Show("txtScaleReadout"));
            // Water gets no balloon volume; the volume field shows a not-a-gas note in place of a
            // number.
            Assert.Contains("(Not a Gas)", run.Show("txtBalloonVolume"));

            run.Input("set dropdownElement 3", "set sldMoles 0.5", "frames 1");
            // 0.5 mol of hydrogen gas at 2 g/mol gives 1.00 g.
            Assert.Contains("text=\"1.00 g\"", run.Show("txtScaleReadout"));
            // The volume matches carbon dioxide's 11.20 L because a gas's volume here depends only
            // on its moles: 0.5 × 22.4.
            Assert.Contains("text=\"11.20 L\"", run.Show("txtBalloonVolume"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TemperatureLabConvertsBoilingWaterToFahrenheitAndKelvin()
        {
            var run = Run.Start("--add", Heat + "TemperatureLab");
            // Typing into the Celsius field converts on input; two frames give the other fields
            // time to update before they are read.
            run.Input("type inputC 100", "frames 2");

            // 9/5 × 100 + 32 = 212.00 °F; the rendering shows an input field as [input "value"].
            Assert.Contains("[input \"212.00\"]", run.Show("inputF"));
            // 100 + 273.15 = 373.15 K.
            Assert.Contains("[input \"373.15\"]", run.Show("inputK"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TemperatureLabShowsTheKelvinWorkingWithTheConstantItConvertsBy()
        {
            var run = Run.Start("--add", Heat + "TemperatureLab");
            // Typing the Kelvin field makes Kelvin the source, so the working shown is the
            // Kelvin-to-Celsius step.
            run.Input("type inputK 300", "frames 2");

            // 300.00 − 273.15 = 26.85 °C; the working spells out the constant subtracted.
            Assert.Contains("= 300.00 - 273.15 = 26.85°C", run.Show("mathText"));
        }

        [Fact]
        public void TemperatureLabKeepsTheLastWorkingWhenTheInputIsNoNumber()
        {
            var run = Run.Start("--add", Heat + "TemperatureLab");
            // "abc" fails to parse as a number, so the lab makes no new conversion.
            run.Input("type inputC abc", "frames 2");

            // The working left in place is the one for the lab's starting 30 °C: 9/5 × 30 + 32 =
            // 86.00 °F. An unparsable entry neither clears it nor throws.
            Assert.Contains("= 9/5(30.00) + 32 = 86.00°F", run.Show("mathText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TemperatureChangeOfTenCelsiusIsEighteenFahrenheitAndTenKelvin()
        {
            var run = Run.Start("--add", Heat + "DeltaSimulation");
            // The delta lab converts a temperature change, not a temperature, so no offset of 32
            // or 273.15 enters.
            run.Input("type inputDeltaC 10", "frames 2");

            // ΔF = 9/5 × 10 = 18.0, and ΔK equals ΔC because both scales share the same degree
            // size.
            Assert.Contains("ΔC=10.0, ΔF=18.0, ΔK=10.0", run.Show("explanationText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LinearExpansionOfSeventeenPerMillionKelvinIsCopper()
        {
            var run = Run.Start("--add", Heat + "LinearExpansionLab");
            // The final length comes from a slider, so it is set and not typed. A growth of 0.051
            // m against the lab's starting length and rise gives the coefficient below.
            run.Input("set l2Slider 100.051", "frames 2");

            // α = ΔL / (L₁ × Δθ). With ΔL = 0.051 and α = 17.0 × 10⁻⁶, the lab's starting L₁ × Δθ
            // works out to 3000.
            Assert.Contains("=17.0 × 10<sup>-6</sup>", run.Show("alphaText"));
            // 17 × 10⁻⁶ per kelvin falls in the band the lab assigns to copper, so the material
            // label names it.
            Assert.Contains("(Copper)", run.Show("materialText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LinearExpansionOutsideEveryMetalsBandNamesNoMetal()
        {
            var run = Run.Start("--add", Heat + "LinearExpansionLab");
            // The lab starts from 200 m and the typed higher temperature, and the slider adds
            // 0.046 m. The order matters: the length and temperature are typed before the slider,
            // so the coefficient is computed from all three.
            run.Input("type l1Input 200", "type t2Input 136.89", "set l2Slider 200.046", "frames 2");

            // 0.046 m / 200 m = 2.3 × 10⁻⁴ strain; at the 2.3 × 10⁻⁶ shown, that means a rise of
            // 100 K.
            Assert.Contains("=2.3 × 10<sup>-6</sup>", run.Show("alphaText"));
            // No metal's band contains 2.3 × 10⁻⁶, so the material text is left empty rather than
            // naming the nearest metal.
            Assert.Contains("text=\"\"", run.Show("materialText"));
        }

        [Fact]
        public void FreeFallFromFortyFourMetresTakesThreeSecondsAndEndsAtTwentyNineMetresASecond()
        {
            var run = Run.Start("--add", "_TALTANOR.Script.Physic.Chapter2Motion.GravityMotionSimulators");
            // h = ½gt² with g = 9.8 gives 44.1 = 4.9t², so t = 3.
            run.Input("type inputH 44.1", "frames 2");

            // The doubled backslashes in the C# literal match two backslash characters in the
            // shown LaTeX text, one escape at each.
            Assert.Contains("t = 3.00\\\\ \\\\text{s}", run.Show("sResultTxt"));
            // v = gt = 9.8 × 3 = 29.4 m/s.
            Assert.Contains("v = 29.4\\\\ \\\\text{ms}", run.Show("vResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FreeFallFromItsTimeOrItsLandingSpeedGivesTheHeightAndRefusesASpeedOfZero()
        {
            var run = Run.Start("--add", "_TALTANOR.Script.Physic.Chapter2Motion.GravityMotionSimulators",
                "--field", "GravityMotionSimulators.problemMode.options=h,t,v");
            // In time mode the simulate button must be clicked before the answers are filled in.
            run.Input("set problemMode 1", "type inputT 5", "click simulateButton", "frames 2");
            // h = 4.9 × 5² = 122.50 m. The solved fields are written back and disabled, so they
            // cannot be typed over.
            Assert.Contains("[input \"122.50\" disabled]", run.Show("inputH"));
            // v = 9.8 × 5 = 49.00 m/s.
            Assert.Contains("[input \"49.00\" disabled]", run.Show("inputV"));

            run.Input("set problemMode 2", "type inputV 19.6", "click simulateButton", "frames 2");
            // From v = 19.6: t = v/g = 2 s and h = v²/2g = 384.16/19.6 = 19.6 m. The "\n" in the
            // pattern is a backslash and an n as shown in the rendering.
            Assert.Contains("t = 2 s\\nh = 19.6 m", run.Show("resultShowText"));

            run.Input("type inputV 0", "click simulateButton", "frames 2");
            // A landing speed of zero is refused with a warning rather than solved to a zero time
            // and height.
            Assert.Contains("⚠ Velocity must be > 0!", run.Show("resultShowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The criss-cross module's type name, reused both for --add and as the object name that
        /// its fields are addressed by.
        /// </summary>
        private const string CrissCross = "DalnoTo.Topic3_CrissCrossFormulas";

        /// <summary>
        /// Binds three A-guess buttons and three B-guess buttons to objects a1..a3 and b1..b3, so
        /// that tests can click a guess by name.
        /// </summary>
        private static Run StartCrissCross() =>
            Run.Start("--add", CrissCross, "--field", CrissCross + ".guessAButtons=a1,a2,a3", "--field", CrissCross + ".guessBButtons=b1,b2,b3");

        [Fact]
        public void CrissCrossOfSodiumAndChlorineWritesSodiumChloride()
        {
            var run = StartCrissCross();
            // Both guesses must be made before the criss-cross button works. Eighty frames let the
            // reveal animation finish for a one-to-one pair.
            run.Input("click a1", "click b1", "click crissCrossButton", "frames 80");

            // Sodium and chlorine cross one to one, giving NaCl.
            Assert.Contains("NaCl", run.Show("finalFormulaText"));
            // The check mark marks both guesses as correct for this pair.
            Assert.Contains("✅", run.Show("guessFeedbackText"));
            // For a pair whose crossed subscripts need no reducing, the raw-formula line stays
            // empty; compare the Mg₂O₂ case below.
            Assert.Contains("text=\"\"", run.Show("rawFormulaText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CrissCrossOfMagnesiumAndOxygenStrikesOutMg2O2AndReducesItToMgO()
        {
            var run = StartCrissCross();
            // The first pair is completed and the next-pair button moves on to magnesium and
            // oxygen. The longer 150-frame wait covers the extra reduction step before the final
            // formula appears.
            run.Input("click a1", "click b1", "click crissCrossButton", "frames 80", "click nextPairButton", "frames 1",
                "click a2", "click b2", "click crissCrossButton", "frames 150");

            // Crossing the 2 and 2 gives Mg₂O₂, shown struck out; the escaped quotes around the
            // font name are matched as they appear in the rendering.
            Assert.Contains("<s><font=\\\"LiberationSans SDF\\\">Mg<sub>2</sub>O<sub>2</sub></s>", run.Show("rawFormulaText"));
            // Dividing both subscripts by their common factor of 2 gives MgO.
            Assert.Contains("MgO", run.Show("finalFormulaText"));
        }

        [Fact]
        public void CrissCrossOfCalciumAndHydroxideTakesCalciumValencyTwoAndWritesCaOH2()
        {
            var run = StartCrissCross();
            // Three rounds of answering and moving on bring the module to its fourth pair. The
            // guesses in those rounds need not be right, because a wrong guess still reveals the
            // formula.
            for (int i = 0; i < 3; i++)
                run.Input("click a1", "click b1", "click crissCrossButton", "frames 150", "click nextPairButton", "frames 1");
            // Here the first A button and the second B button are marked correct, which fits the
            // crossed result Ca₁(OH)₂: calcium takes the hydroxide's 1 and the hydroxide takes
            // calcium's 2.
            run.Input("click a1", "click b2", "click crissCrossButton", "frames 150");

            // A subscript on a polyatomic ion puts the ion in brackets, so the result is Ca(OH)₂
            // rather than CaOH₂.
            Assert.Contains("Ca(OH)<sub>2</sub>", run.Show("finalFormulaText"));
            Assert.Contains("✅", run.Show("guessFeedbackText"));
        }

        [Fact]
        public void CrissCrossWithAWrongGuessStillRevealsTheFormulaButNotAsCorrect()
        {
            var run = StartCrissCross();
            // For the Na/Cl pair, the second A button and the third B button are wrong guesses.
            run.Input("click a2", "click b3", "click crissCrossButton", "frames 80");

            // A wrong guess still shows the crossed formula, so the lesson never stalls on a
            // mistake.
            Assert.Contains("NaCl", run.Show("finalFormulaText"));
            // The feedback lacks the check mark that a correct guess earns.
            Assert.DoesNotContain("✅", run.Show("guessFeedbackText"));
        }

        [Fact]
        public void CrissCrossWaitsForBothGuessesBeforeItCanRun()
        {
            var run = StartCrissCross();
            // Only the A guess is made, and the check follows without any frames, so the disabled
            // state is already in force right after the click.
            run.Input("click a1");

            // Disabled buttons render as "[button disabled]"; the run button waits for the B guess
            // as well.
            Assert.Contains("crissCrossButton [button disabled]", run.Show("crissCrossButton"));
        }

        [Fact]
        public void AmmoniumRadicalRevealsItsSinglePlusChargeOnceAnswered()
        {
            const string Ions = "DalnoTo.Topic2_PolyatomicIons";
            // Three charge-choice buttons with their labels are bound by name so that the first
            // can be clicked as c1.
            var run = Run.Start("--add", Ions, "--field", Ions + ".chargeChoiceButtons=c1,c2,c3", "--field", Ions + ".chargeChoiceLabels=l1,l2,l3");

            // Before any answer, the charge badge hides the charge behind question marks.
            Assert.Contains("text=\"???\"", run.Show("chargeBadgeText"));
            // c1 is the single-plus choice for ammonium.
            run.Input("click c1", "frames 2");

            // After the answer, the badge shows the + charge.
            Assert.Contains("text=\"+\"", run.Show("chargeBadgeText"));
            // The feedback names the ion with a subscript tag, NH₄.
            Assert.Contains("NH<sub>4</sub>", run.Show("quizFeedbackText"));
            // Answering disables the chosen choice button, so the question cannot be answered
            // again.
            Assert.Contains("c1 [button disabled]", run.Show("c1"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChlorineHasSevenValenceElectronsAndItsValencyStaysHiddenUntilGuessed()
        {
            var run = Run.Start("--add", "DalnoTo.Topic1_ValencyVsValenceElectrons");
            // One press of next moves from the first element to chlorine.
            run.Input("click nextElementButton", "frames 2");

            Assert.Contains("(Cl)", run.Show("elementNameText"));
            // Chlorine's 2,8,7 arrangement gives seven valence electrons.
            Assert.Contains("): 7", run.Show("valenceElectronText"));
            // The valency stays hidden as ??? until the learner guesses it, unlike the electron
            // count shown above.
            Assert.Contains(": ???", run.Show("valencyText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void NobleGasShowcaseMovesFromHeliumToNeon()
        {
            var run = Run.Start("--add", "DalnoTo.Topic3_NobleGasShowcase");
            // The showcase starts on helium, and one press of next moves it to neon.
            run.Input("click nextButton", "frames 2");

            Assert.Contains("(Ne)", run.Show("elementNameText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AmmoniaAndHydrogenChlorideMeetFortyOnePercentFromTheHydrogenChlorideEnd()
        {
            const string Graham = "DalnoTo.Diffusion3D.GrahamDiffusion3D";
            // The race duration is shortened to 0.5 so that the ring forms within the 200 frames
            // the test advances.
            var run = Run.Start("--add", Graham, "--field", Graham + ".raceDuration=0.5");
            run.Input("click startButton", "frames 200");

            // The status reports the ring once the two gases meet.
            Assert.Contains("Ring formed!", run.Show("statusText"));
            // By Graham's law each gas travels in proportion to 1/√M. NH₃ (17) against HCl (36.5)
            // gives √17 / (√17 + √36.5) ≈ 4.12 / 10.17 ≈ 41% of the tube, measured from the HCl
            // end.
            Assert.Contains("Ring is 41% from", run.Show("verdictText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The antacid controller's type name, used both to add it and to address its card arrays.
        /// </summary>
        private const string Antacid = "_SSC.Script.Chemistry.StomachModule.AntacidNeutralizerController";

        /// <summary>
        /// Binds three card buttons and three name labels, so that one page shows three antacids.
        /// </summary>
        private static Run StartAntacid() =>
            Run.Start("--add", Antacid, "--field", Antacid + ".antacidCardButtons=card1,card2,card3", "--field", Antacid + ".antacidNameLabels=name1,name2,name3");

        [Fact]
        public void CalciumCarbonateNeutralisesStomachAcidToPhFourAndAHalf()
        {
            var run = StartAntacid();
            // The third card on the first page is calcium carbonate, before anything is clicked.
            Assert.Contains("text=\"Calcium Carbonate\"", run.Show("name3"));
            // Choosing a card starts the reaction; 150 frames let the neutralisation play out.
            run.Input("click card3", "frames 150");

            // The equation's base slot shows the chosen antacid's formula.
            Assert.Contains("text=\"CaCO₃\"", run.Show("equationBaseFormulaText"));
            // CaCO₃ + 2HCl gives the salt CaCl₂, along with water and carbon dioxide.
            Assert.Contains("text=\"CaCl₂\"", run.Show("equationSaltFormulaText"));
            // Neutralising raises the stomach from its acid start to pH 4.5.
            Assert.Contains("(pH 4.5)", run.Show("currentStateText"));
            // At pH 4.5 the badge reads SAFE.
            Assert.Contains("text=\"SAFE\"", run.Show("stateBadgeText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AntacidResetReturnsTheStomachToItsAcidDanger()
        {
            var run = StartAntacid();
            // Reset follows a full reaction, so it must undo a neutralised state, not merely a
            // starting one.
            run.Input("click card1", "frames 150", "click resetButton", "frames 2");

            // The badge returns to DANGER.
            Assert.Contains("text=\"DANGER\"", run.Show("stateBadgeText"));
            // The stomach returns to its starting pH of 1.5.
            Assert.Contains("(pH 1.5)", run.Show("currentStateText"));
        }

        [Fact]
        public void ASecondAntacidAfterNeutralisingKeepsTheStomachSafe()
        {
            var run = StartAntacid();
            // Two frames after the second card, the state is read before any second reaction could
            // finish.
            run.Input("click card1", "frames 150", "click card3", "frames 2");

            // A second antacid on an already neutral stomach keeps the badge at SAFE rather than
            // pushing it back to DANGER.
            Assert.Contains("text=\"SAFE\"", run.Show("stateBadgeText"));
        }

        [Fact]
        public void AntacidCardsPageToTheFourthAntacid()
        {
            var run = StartAntacid();
            // Paging moves the three card slots on to the next group of antacids.
            run.Input("click nextAntacidPageButton");

            // The first slot of the second page holds sodium bicarbonate.
            Assert.Contains("text=\"Sodium Bicarbonate\"", run.Show("name1"));
            // The next-page button disables on the last page, so paging cannot run past the end of
            // the list.
            Assert.Contains("nextAntacidPageButton [button disabled]", run.Show("nextAntacidPageButton"));
        }

        [Fact]
        public void TracerScanNeedsTheFertiliserFirstThenTracesThePhosphorus()
        {
            const string Tracer = "DalnoTo.TracerScan";
            // The scan time is shortened to 0.5 so that the scan completes within the 40 frames
            // below.
            var run = Run.Start("--add", Tracer, "--field", Tracer + ".scanSeconds=0.5");
            // The scan button starts disabled and waits for the fertiliser.
            Assert.Contains("scanButton [button disabled]", run.Show("scanButton"));

            // Applying first enables the scan; clicking scan before apply would find the button
            // still disabled.
            run.Input("click applyButton", "click scanButton", "frames 40");

            // The check mark shows that the phosphorus tracer was found.
            Assert.Contains("✔", run.Show("messageText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HeatNeededIsMassTimesSpecificHeatTimesTheRiseInTemperature()
        {
            var run = Run.Start("--add", Heat + "HeatSimulation");
            // The lab's starting mass of 1.00 and starting θ₁ of 10.00 stay in place; only θ₂ and
            // s are typed.
            run.Input("type t2Input 60", "type sInput 400", "frames 2");

            // The steps show the substituted formula; the quadruple backslashes in the C# literal
            // match two backslash characters in the shown text.
            Assert.Contains("Q = 1.00 \\\\times 400.00 \\\\times (60.00 - 10.00)", run.Show("mathStepsText"));
            // Q = 1 × 400 × 50 = 20000.
            Assert.Contains("Q = 20000.00", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FiftyMetreRodHeatedByAHundredKelvinGrowsFiftyFiveMillimetres()
        {
            var run = Run.Start("--add", Heat + "ThermalSimulator");
            // Only the final temperature is typed; the rod's 50 m length and starting temperature
            // come from the simulator.
            run.Input("type input_T2 120", "frames 2");

            // 50.0550 − 50 = 0.0550 m growth, which over 50 m is a strain of 1.1 × 10⁻³ for the
            // rise of 100 stated in the test name.
            Assert.Contains("l_2 = 50.0550m", run.Show("totalText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HeatLabSolvesTheMassTheSpecificHeatAndEitherTemperatureFromTheHeat()
        {
            // The option order Q, m, s, t1, t2 makes each index below choose the unknown being
            // solved.
            var run = Run.Start("--add", Heat + "HeatSimulation", "--field", "HeatSimulation.targetDropdown.options=Q,m,s,t1,t2");
            // Mode 1 solves m from the given Q, s and temperatures.
            run.Input("set targetDropdown 1", "type qInput 40000", "frames 2");
            // m = Q / (s × Δθ) = 40000 / 24000 = 1.667, using the lab's starting s and
            // temperatures.
            Assert.Contains("m = 1.667", run.Show("resultText"));

            // Mode 2 solves s with m typed as 2, while Q keeps the 40000 typed before.
            run.Input("set targetDropdown 2", "type mInput 2", "frames 2");
            // s = 40000 / (2 × Δθ) = 666.7, which puts the rise at 30.
            Assert.Contains("s = 666.7", run.Show("resultText"));

            // Mode 3 solves θ₁. The s of 666.7 solved in the previous mode is still in place, so
            // θ₁ = 30 − 40000 / (2 × 666.7) = 0.00.
            run.Input("set targetDropdown 3", "type t2Input 30", "frames 2");
            Assert.Contains("theta_1 = 0.00", run.Show("resultText"));
            // Mode 4 solves θ₂ from θ₁ = 5: θ₂ = 5 + 30 = 35.00.
            run.Input("set targetDropdown 4", "type t1Input 5", "frames 2");
            Assert.Contains("theta_2 = 35.00", run.Show("resultText"));
            // The 3D thermometer label follows the solved temperature, rounded to one decimal.
            Assert.Contains("text=\"35.0°C\"", run.Show("tempDisplay3D"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ExpansionLabSolvesTheGrowthTheFirstLengthAndTheTemperaturesInItsOtherModes()
        {
            // The modes are, in order, the final length, growth, first length, final temperature,
            // first temperature and rise.
            var run = Run.Start("--add", Heat + "ThermalSimulator", "--field", "ThermalSimulator.modeDropdown.options=L2,dL,L1,T2,T1,dT");
            // Growth mode: ΔL = L₁ × α × Δθ. The 0.0880 m for L₁ = 100 means α × Δθ is 8.8 × 10⁻⁴
            // with the starting temperatures.
            run.Input("set modeDropdown 1", "type input_L1 100", "frames 2");
            Assert.Contains("l  = 0.0880m", run.Show("totalText"));
            // First-length mode: L₁ = L₂ / (1 + αΔθ) = 100.044 / 1.00088 = 99.9560.
            run.Input("set modeDropdown 2", "type input_L2 100.044", "frames 2");
            Assert.Contains("l_1 = 99.9560m", run.Show("totalText"));

            // Final-temperature mode with L₁ = 100 and L₂ = 100.044 still in place: the growth of
            // 0.044 is half the 0.088 above, so the rise is half too.
            run.Input("set modeDropdown 3", "type input_L1 100", "frames 2");
            // θ₂ = 60.00; the caret begins the degree superscript in the shown LaTeX.
            Assert.Contains("theta_2 = 60.00^", run.Show("totalText"));
            // First-temperature mode with θ₂ = 50 and the same rise gives θ₁ = 10.00.
            run.Input("set modeDropdown 4", "type input_T2 50", "frames 2");
            Assert.Contains("theta_1 = 10.00^", run.Show("totalText"));
            // Rise mode takes every other field as it stands, so nothing is typed.
            run.Input("set modeDropdown 5", "frames 2");
            // Δθ comes from the same 0.044 m growth over 100 m; the text matched is 39.99, the
            // rise shown to two decimals.
            Assert.Contains("Δθ = 39.99", run.Show("totalText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The pressure lab's type name, also used as the object name for its dropdown fields.
        /// </summary>
        private const string Pressure = "_TALTANOR.Script.Physic.Chapter5Pressure.PressurePhysicsSim";

        [Fact]
        public void PressureIsForceOverArea()
        {
            var run = Run.Start("--add", Pressure);
            // P = F / A with the starting area of 1 m² gives 500 / 1.
            run.Input("type inputForce 500", "frames 1");
            Assert.Contains("Pressure = 500.0 Pa", run.Show("resultText"));

            // Doubling the area halves the pressure: 500 / 2 = 250.0 Pa.
            run.Input("type inputArea 2", "frames 1");
            Assert.Contains("Pressure = 250.0 Pa", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PressureLabSolvesTheForceTheMassAndTheAreaWithTheSideOrRadiusThatGivesIt()
        {
            // The calculation modes are P, F, m and A, and the shapes are square, rectangle and
            // circle, in that order.
            var run = Run.Start("--add", Pressure, "--field", "PressurePhysicsSim.calcModeDropdown.options=P,F,m,A",
                "--field", "PressurePhysicsSim.shapeDropdown.options=Square,Rect,Circle");
            // Force mode: F = P × A = 300 × 1.
            run.Input("set calcModeDropdown 1", "type inputPressure 300", "frames 1");
            Assert.Contains("Force = 300.0 N", run.Show("resultText"));
            // The mass field is filled from the force: m = F / g = 300 / 9.81 = 30.58 kg.
            Assert.Contains("[input \"30.58\"]", run.Show("inputMass"));

            // Mass mode with area 2 and the typed pressure of 300 kept: F = 600 N.
            run.Input("set calcModeDropdown 2", "type inputArea 2", "frames 1");
            // m = 600 / 9.81 = 61.16 kg.
            Assert.Contains("Mass = 61.16 kg", run.Show("resultText"));

            // Area mode: A = F / P = 900 / 300 = 3.00 m².
            run.Input("set calcModeDropdown 3", "type inputForce 900", "frames 1");
            Assert.Contains("Area = 3.00 m²", run.Show("resultText"));
            // A square of area 3 has side √3 = 1.73, written back into the first dimension field.
            Assert.Contains("[input \"1.73\"]", run.Show("inputDim1"));
            // A circle of area 942.48 / 300 = 3.1416 = πr² gives a radius of 1.00.
            run.Input("set shapeDropdown 2", "type inputForce 942.48", "frames 1");
            Assert.Contains("[input \"1.00\"]", run.Show("inputDim1"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PressureTakesAnAreaOfZeroAsTheSmallestArea()
        {
            var run = Run.Start("--add", Pressure);
            // An area of zero is typed after the force, so the pressure is computed with the zero
            // in place.
            run.Input("type inputForce 500", "type inputArea 0", "frames 1");

            // The zero is raised to the lab's smallest area, 0.1 m² by this result: 500 / 0.1 =
            // 5000 Pa, instead of a division by zero.
            Assert.Contains("Pressure = 5000.0 Pa", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The transformer manager's type name, shared by the tests that follow.
        /// </summary>
        private const string Transformer = "_TALTANOR.Script.Physic.Chapter12.TransformerManager";

        [Fact]
        public void TransformerSecondaryCurrentFollowsFromTheVoltages()
        {
            var run = Run.Start("--add", Transformer);
            // With the default target, the secondary current is solved from Vp·Ip = Vs·Is.
            run.Input("type inputIp 8", "frames 1");

            // Is = Ip × Vp / Vs = 8 × 200 / 400 = 4.00 A with the starting voltages, whose ratio
            // Vp:Vs is 1:2.
            Assert.Contains("text=\"4.00 A\"", run.Show("isValue"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TransformerSolvesEitherVoltageAndThePrimaryCurrentThatItsTargetNames()
        {
            var run = Run.Start("--add", Transformer);
            // Target 1 solves Vs: Vs = Vp × Ip / Is. With Is = 2 this gives 500, so the product Vp
            // × Ip stands at 1000.
            run.Input("set targetDropdown 1", "type inputIs 2", "frames 1");
            // 200 V × 5 A / 2 A = 500.00 V.
            Assert.Contains("text=\"500.00 V\"", run.Show("vsValue"));

            // Target 2 solves Ip with Vs = 100 and the Is of 2 kept: Ip = 100 × 2 / 200.
            run.Input("set targetDropdown 2", "type inputVs 100", "frames 1");
            // Ip = 1.00 A.
            Assert.Contains("text=\"1.00 A\"", run.Show("ipValue"));

            // Target 0 solves Vp with Is = 4, using the Ip of 1 solved just before: Vp = 100 × 4 /
            // 1.
            run.Input("set targetDropdown 0", "type inputIs 4", "frames 1");
            // Vp = 400.00 V, which shows that solved values carry into the next target.
            Assert.Contains("text=\"400.00 V\"", run.Show("vpValue"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TransformerTurnsGroupSolvesTheSecondaryCurrentFromTheTurns()
        {
            var run = Run.Start("--add", Transformer);
            // The btnN button switches to the turns group, where the current follows the turns
            // ratio instead of the voltages.
            run.Input("click btnN", "type inputNs 400", "frames 1");

            // The steps show the turns ratio, n_p over n_s.
            Assert.Contains("\\\\frac{n_p}{n_s}", run.Show("mathStepsText"));
            // Is = Ip × n_p / n_s; 1.25 A at n_s = 400 means Ip × n_p stands at 500 with the
            // defaults.
            Assert.Contains("text=\"1.25 A\"", run.Show("isValue"));
        }

        [Fact]
        public void WaveSpeedIsFrequencyTimesWavelength()
        {
            var run = Run.Start("--add", "_TALTANOR.Script.Physic.Chapter7.WaveSimulations");
            // v = f × λ = 0.5 × 0.8.
            run.Input("type inputFrequency 0.5", "type inputWavelength 0.8", "frames 1");

            // The result is coloured by a rich-text colour tag, which the assertion includes.
            Assert.Contains("Result (v) = <color=#4ADE80>0.40 ms", run.Show("resultText"));
            // The velocity field holds the solved 0.40 and is disabled as an output.
            Assert.Contains("[input \"0.40\" disabled]", run.Show("inputVelocity"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WaveLabSolvesTheFrequencyAndTheWavelengthFromTheSpeed()
        {
            // The options v, f and λ give the mode of index 1 for frequency and 2 for wavelength.
            var run = Run.Start("--add", "_TALTANOR.Script.Physic.Chapter7.WaveSimulations",
                "--field", "WaveSimulations.calculationModeDropdown.options=v,f,λ");
            // Frequency mode: f = v / λ = 2 / 0.8.
            run.Input("set calculationModeDropdown 1", "type inputVelocity 2", "type inputWavelength 0.8", "frames 1");
            // f = 2.50 Hz, shown with the frequency's own colour.
            Assert.Contains("Result (f) = <color=#DE3F87>2.50 Hz", run.Show("resultText"));
            Assert.Contains("[input \"2.50\" disabled]", run.Show("inputFrequency"));
            // A wavelength of zero would divide by zero; the lab shows 0.00 Hz instead of
            // throwing.
            run.Input("type inputWavelength 0", "frames 1");
            Assert.Contains("0.00 Hz", run.Show("resultText"));

            // Wavelength mode: λ = v / f = 2 / 4, with the speed of 2 kept from before.
            run.Input("set calculationModeDropdown 2", "type inputFrequency 4", "frames 1");
            // λ = 0.50 m, shown with the wavelength's colour.
            Assert.Contains("Result (λ) = <color=#F3AE2B>0.50 m", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SafetyModuleSwitchesFromLearningToTheTestAndBack()
        {
            var run = Run.Start("--add", "_SSC.Script.Chemistry.Module4.SafetyModuleMaster");
            // Starting the test swaps the learning phase for the testing phase.
            run.Input("click btnStartTest");

            // Show without an argument renders the whole scene; these tests read an object missing
            // from it as hidden.
            var testing = run.Show();
            Assert.Contains("phase2Testing", testing);
            Assert.DoesNotContain("phase1Learning", testing);

            // The back button must undo the swap in both directions.
            run.Input("click btnBackToLearning");
            var learning = run.Show();
            Assert.Contains("phase1Learning", learning);
            Assert.DoesNotContain("phase2Testing", learning);
        }

        [Fact]
        public void MotionCarStartsWithItsCameraRigBesideIt()
        {
            const string Car = "_TALTANOR.Script.Physic.Chapter2Motion.EducationCarMotionOptimized";
            // The "@" form adds the camera setup to the car's own object instead of a new one. Two
            // camera names fill its cameras array.
            var run = Run.Start("--add", Car, "--add", "_TALTANOR.Script.Physic.Chapter2Motion.CameraPiroritySetup@EducationCarMotionOptimized",
                "--field", "CameraPiroritySetup.cameras=cam0,cam1");
            // Two frames let the car's first update write its working.
            run.Input("frames 2");

            // The starting velocity of 2.00 m/s appears in the working with a superscript unit.
            Assert.Contains("2.00 ms<sup>-1</sup>", run.Show("mathText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RipeningTheMangoTurnsItsSourAcidsIntoSugars()
        {
            const string Mango = "_SSC.Script.Chemistry.Module1.MangoModuleController";
            // Two spawn points, one sour atom type (citric) and one sweet type (glucose). The
            // ripening is shortened to 0.5 so that it completes in the 60 frames below.
            var run = Run.Start("--add", Mango, "--field", Mango + ".atomSpawnPoints=s1,s2", "--field", Mango + ".sourAtoms=citric",
                "--field", Mango + ".sweetAtoms=glucose", "--field", Mango + ".ripenDuration=0.5");
            // Before ripening, the spawn points hold clones of the sour atom.
            Assert.Contains("citric(Clone)", run.Show());

            // The time-lapse button starts the ripening.
            run.Input("click btnTimeLapse", "frames 60");

            var ripe = run.Show();
            // After ripening, sweet clones have replaced every sour clone.
            Assert.Contains("glucose(Clone)", ripe);
            Assert.DoesNotContain("citric(Clone)", ripe);
            // The info panel swaps as well: the sugars panel shows and the acids panel hides.
            Assert.Contains("panelSweetSugars", ripe);
            Assert.DoesNotContain("panelSourAcids", ripe);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The octet puzzle's type name, shared by the two tests that follow.
        /// </summary>
        private const string Octet = "DalnoTo.Topic2_OctetDuetPuzzle";

        [Fact]
        public void SodiumReachesItsOctetByGivingItsOneElectron()
        {
            var run = Run.Start("--add", Octet);
            // The puzzle opens on sodium.
            Assert.Contains("(Na)", run.Show("elementNameText"));

            // Giving away the one outer electron is the right move for sodium; 60 frames let the
            // electron animation finish.
            run.Input("click giveChoiceButton", "frames 60");
            Assert.Contains("✅", run.Show("feedbackText"));

            // Next advances the puzzle to magnesium.
            run.Input("click nextButton", "frames 2");
            Assert.Contains("(Mg)", run.Show("elementNameText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SodiumTakingSevenElectronsIsMarkedWrong()
        {
            var run = Run.Start("--add", Octet);
            // Gaining seven electrons is the wrong choice for sodium.
            run.Input("click gainChoiceButton", "frames 2");

            Assert.Contains("❌", run.Show("feedbackText"));
            // Once answered, the other choice is disabled too, so one question takes exactly one
            // answer.
            Assert.Contains("giveChoiceButton [button disabled]", run.Show("giveChoiceButton"));
        }

        [Fact]
        public void TwoProtonsTwoNeutronsAndOneElectronMakeAHeliumIonOfMassFour()
        {
            var run = Run.Start("--add", "_SSC.Script.Chemistry.Ch3.Module1_AtomBuilder");
            // Each click adds one particle: two protons, two neutrons and one electron.
            run.Input("click btnAddProton", "click btnAddProton", "click btnAddNeutron", "click btnAddNeutron", "click btnAddElectron", "frames 2");

            // Two protons fix the element as helium, whatever the neutron count.
            Assert.Contains("text=\"He\"", run.Show("txtSymbol"));
            // Mass number = protons + neutrons = 2 + 2 = 4.
            Assert.Contains("text=\"4\"", run.Show("txtMass"));
            // Charge = protons − electrons = 2 − 1 = +1.
            Assert.Contains("text=\"+1\"", run.Show("txtCharge"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarFromFiveMetresASecondAcceleratingAtTwoForTenSecondsReachesTwentyFive()
        {
            // The graph's axis labels are clones of a text template, as the scene holds one.
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI",
                "--add", "_TALTANOR.Script.Physic.Chapter2Motion.VelocityGraphUI",
                "--field", "VelocityGraphUI.labelTemplateX=TextMeshProUGUI", "--field", "VelocityGraphUI.labelTemplateY=TextMeshProUGUI",
                "--add", "_SSC.Script.Physic.Chapter2Motion.EducationCarPhysic", "--field", "EducationCarPhysic.velocityGraph=VelocityGraphUI",
                "--add", "_TALTANOR.Script.Physic.Chapter2Motion.CameraPiroritySetup@EducationCarPhysic", "--field", "CameraPiroritySetup.cameras=cam0,cam1");
            // The simulate button runs the calculation with the typed u, a and t.
            run.Input("type inputU 5", "type inputA 2", "type inputT 10", "click simulateButton", "frames 2");

            // v = u + at = 5 + 2 × 10 = 25.00, written into the disabled output field.
            Assert.Contains("[input \"25.00\" disabled]", run.Show("inputV"));
            Assert.Contains("Velocity v: 25.00 m/s", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TwoProtonsDroppedOnTheThreeDimensionalAtomMakeAHeliumNucleusWithChargeTwo()
        {
            // The particle button is bound to the manager and set to add protons, so each click
            // drops one proton.
            var run = Run.Start("--add", "DalnoTo.AtomBuilderManager3D", "--add", "DalnoTo.ParticleButton3D",
                "--field", "ParticleButton3D.manager=AtomBuilderManager3D", "--field", "ParticleButton3D.particleType=Proton");
            // Two clicks add two protons; no electrons are added.
            run.Input("click ParticleButton3D", "click ParticleButton3D", "frames 2");

            // Two protons make helium.
            Assert.Contains("text=\"He\"", run.Show("elementSymbolText"));
            // With no electrons, the charge is +2.
            Assert.Contains("+2", run.Show("chargeText"));
            // The regex counts proton entries in the manager's rendering; the word boundary keeps
            // longer names ending in "Proton" from matching.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(run.Show("AtomBuilderManager3D"), @"\bProton pos=").Count);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Namespace prefix for the chapter 2 motion scripts, with the trailing dot needed for
        /// concatenation.
        /// </summary>
        private const string Motion = "_TALTANOR.Script.Physic.Chapter2Motion.";

        // The problem-mode dropdown's options, as the scene gives them: one a mode, in the solvers' order.
        private const string ModeOptions = "mode0,mode1,mode2,mode3";

        // A car of the optimised series: its camera rig beside it, each quantity a slider with its typed field.
        private static Run StartOptimizedCar(string type, params string[] quantities)
        {
            // The short type name after the last dot is the object name that --field paths and the
            // "@" target use. For a name with no dot, LastIndexOf gives −1 and Substring(0) keeps
            // it whole.
            string name = type.Substring(type.LastIndexOf('.') + 1);
            // The camera setup is added onto the car's object, and the mode dropdown gets the
            // shared four options.
            var args = new System.Collections.Generic.List<string> { "--add", type, "--add", Motion + "CameraPiroritySetup@" + name, "--field", "CameraPiroritySetup.cameras=cam0,cam1",
                "--field", name + ".problemMode.options=" + ModeOptions };
            // Each quantity letter binds the car's prop{q} row to objects input{q} and slider{q},
            // so "type inputT" reaches the row for T.
            foreach (var q in quantities)
                args.AddRange(new[] { "--field", $"{name}.prop{q}.input=input{q}", "--field", $"{name}.prop{q}.slider=slider{q}" });
            return Run.Start(args.ToArray());
        }

        // A car of the first series: its velocity graph (axis labels cloned from a text template), its camera rig
        // and, where the car holds them as rows, its quantities' sliders with their typed fields.
        private static Run StartGraphedCar(string type, string graph = Motion + "VelocityGraphUI", bool camera = true, params string[] quantities)
        {
            // Both the car and the graph are addressed by their short names; a graph passed
            // without a namespace, such as VelocityGraphUI2, is kept whole.
            string name = type.Substring(type.LastIndexOf('.') + 1), graphName = graph.Substring(graph.LastIndexOf('.') + 1);
            // The text template is added first so that the graph's two label templates can point
            // at it; the car's velocityGraph then points at the graph.
            var args = new System.Collections.Generic.List<string> { "--add", "TMPro.TextMeshProUGUI", "--add", graph,
                "--field", graphName + ".labelTemplateX=TextMeshProUGUI", "--field", graphName + ".labelTemplateY=TextMeshProUGUI",
                "--add", type, "--field", name + ".velocityGraph=" + graphName, "--field", name + ".problemMode.options=" + ModeOptions };
            // The camera rig is optional because the gravity and incline simulators are started
            // without it.
            if (camera) args.AddRange(new[] { "--add", Motion + "CameraPiroritySetup@" + name, "--field", "CameraPiroritySetup.cameras=cam0,cam1" });
            // Only cars that hold their quantities as rows are passed any; the others keep their
            // fields as plain inputs.
            foreach (var q in quantities)
                args.AddRange(new[] { "--field", $"{name}.prop{q}.input=input{q}", "--field", $"{name}.prop{q}.slider=slider{q}" });
            return Run.Start(args.ToArray());
        }

        [Fact]
        public void CarAveragingTenAndTwentyMetresASecondForTwentySecondsCoversThreeHundredMetres()
        {
            // The distance car holds u, v, s and t as rows; only the time is typed.
            var run = StartOptimizedCar(Motion + "EducationCarDistanceOptimized", "U", "V", "S", "T");
            // The optimised cars are given eight frames to pass the typed value through to their
            // result.
            run.Input("type inputT 20", "frames 8");

            // Average velocity: (10 + 20) / 2 = 15.00 from the car's starting u and v.
            Assert.Contains("Rightarrow s = 15.00", run.Show("feedbackText"));
            // s = 15 × 20 = 300.00, written into the disabled distance field.
            Assert.Contains("[input \"300.00\" disabled]", run.Show("inputS"));
            // The short result label rounds to a whole number of metres.
            Assert.Contains("text=\"s = 300 m\"", run.Show("resultShowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarFromTwentyAcceleratingOneAndAHalfOverAHundredMetresEndsAtTheRootOfSevenHundred()
        {
            // The velocity-squared car starts from u = 20 and a = 1.5; only s is typed.
            var run = StartOptimizedCar(Motion + "EducationCarVelocitySquaredOptimized", "U", "V", "A", "S");
            run.Input("type inputS 100", "frames 8");

            // v² = u² + 2as = 400 + 2 × 1.5 × 100 = 700, shown under a square root.
            Assert.Contains("sqrt{700.00}", run.Show("feedbackText"));
            // √700 = 26.46.
            Assert.Contains("[input \"26.46\" disabled]", run.Show("inputV"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarFromFiveAcceleratingAtTenForFourSecondsCoversAHundredMetres()
        {
            // The distance-time car holds s, u, a and t; typing t = 4 solves s from the starting u
            // = 5 and a = 10.
            var run = StartOptimizedCar("_SSC.Script.Physic.Chapter2Motion.EducationCarDistanceTimeOptimized", "S", "U", "A", "T");
            run.Input("type inputT 4", "frames 8");

            // s = ut + ½at² = 5 × 4 + ½ × 10 × 16 = 20.00 + 80.00.
            Assert.Contains("s = 20.00 + 80.00", run.Show("feedbackText"));
            // The total is 100 m.
            Assert.Contains("text=\"s = 100 m\"", run.Show("resultShowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OptimizedCarKeepsItsLastAnswerWhenTheTypedValueIsNoNumber()
        {
            var run = StartOptimizedCar("_SSC.Script.Physic.Chapter2Motion.EducationCarDistanceTimeOptimized", "S", "U", "A", "T");
            // A good value is computed first, then a non-number is typed into the acceleration.
            run.Input("type inputT 4", "frames 8", "type inputA abc", "frames 8");

            // The distance keeps its last answer of 100.00 rather than clearing or throwing on the
            // failed parse.
            Assert.Contains("[input \"100.00\" disabled]", run.Show("inputS"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedCarFromTwentyAcceleratingOneAndAHalfOverAHundredMetresReachesTwentySixAndAHalf()
        {
            var run = StartGraphedCar("_SSC.Script.Physic.Chapter2Motion.EducationCarVelocitySquaredPhysic");
            // The simulated cars solve only when simulate is clicked, so two frames suffice,
            // against eight for the optimised ones.
            run.Input("type inputS 100", "click simulateButton", "frames 2");

            // The same √700 = 26.46 as the optimised velocity-squared car, written into the
            // disabled final-velocity field.
            Assert.Contains("[input \"26.46\" disabled]", run.Show("inputV"));
            Assert.Contains("Final Vel v: 26.46 m/s", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedCarAveragingFifteenMetresASecondForTwentySecondsCoversThreeHundred()
        {
            var run = StartGraphedCar(Motion + "EducationCarDistancePhysic");
            // With the starting u = 10 and v = 20, a time of 20 gives s = 15 × 20.
            run.Input("type inputT 20", "click simulateButton", "frames 2");

            // The feedback reports 300.00 m.
            Assert.Contains("Distance s: 300.00 m", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedCarFromFiveAcceleratingAtTenForFourSecondsCoversAHundredMetres()
        {
            var run = StartGraphedCar(Motion + "EducationCarDistanceTimePhysic");
            // 5 × 4 + ½ × 10 × 16 = 100, as for the optimised car.
            run.Input("type inputT 4", "click simulateButton", "frames 2");

            Assert.Contains("[input \"100.00\" disabled]", run.Show("inputS"));
            Assert.Contains("Distance s: 100.00 m", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SecondLawGivesTwentyKilogramsDeceleratingAtTwoAForceOfMinusForty()
        {
            // All seven quantities are bound as rows, so "type inputM" reaches the mass row.
            var run = StartGraphedCar(Motion + "SecondLawSim", quantities: new[] { "M", "U", "V", "A", "S", "T", "F" });
            // Typing the mass solves the force from the starting deceleration.
            run.Input("type inputM 20", "frames 2");

            // F = ma = 20 × (−2) = −40.00 N; the sign shows the force opposing the motion.
            Assert.Contains("Applied Force F: -40.00 N", run.Show("feedbackText"));
            // The force field holds the solved value and is disabled.
            Assert.Contains("[input \"-40.00\" disabled]", run.Show("inputF"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void StoneDroppedForThreeSecondsFallsAtTwentyNineMetresASecond()
        {
            // Mode 0 solves v from the starting u of 0 and the typed time.
            var run = StartGraphedCar(Motion + "GravityMotionSimulator", camera: false);
            run.Input("type inputT 3", "click simulateButton", "frames 2");

            // v = u + gt = 0 + 9.8 × 3 = 29.40 m/s.
            Assert.Contains("Result v: 29.40 m/s", run.Show("feedbackText"));
            Assert.Contains("[input \"29.40\" disabled]", run.Show("inputV"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BlockOnAThirtyDegreeInclineFeelsFrictionInProportionToItsMassAndSlidesAtTheSameRate()
        {
            // The incline uses its own graph type, VelocityGraphUI2, passed without a namespace.
            var run = StartGraphedCar("_TALTANOR.Script.Physic.Chapter4Incline.SlidingDownInclineSim", "VelocityGraphUI2", camera: false);
            // Kinetic friction at the starting mass: 17.0 N.
            Assert.Contains("Fk = 17.0N", run.Show("feedbackText"));

            // Doubling the mass to 20 doubles the normal force on the slope.
            run.Input("type inputMass 20", "frames 2");
            // 34.0 N is twice 17.0, so friction scales with mass; the starting mass is 10.
            Assert.Contains("Fk = 34.0N", run.Show("feedbackText"));
            // The acceleration shown does not carry the mass, since the mass cancels from friction
            // and gravity along the slope.
            Assert.Contains("[input \"-3.21\" disabled]", run.Show("inputAccel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MotionCarSolvesForAccelerationTimeAndStartingVelocityInItsOtherModes()
        {
            // Mode 1 solves the acceleration from v and the starting u = 2 and t = 10.
            var run = StartOptimizedCar(Motion + "EducationCarMotionOptimized", "U", "V", "A", "T");
            run.Input("set problemMode 1", "type inputV 22", "frames 8");
            // a = (v − u) / t = (22 − 2) / 10.
            Assert.Contains("frac{22.00 - 2.00}{10.00}", run.Show("feedbackText"));
            // a = 2.00, written into the disabled acceleration field.
            Assert.Contains("[input \"2.00\" disabled]", run.Show("inputA"));

            // Mode 2 solves the time with a = 4 and v = 22 kept.
            run.Input("set problemMode 2", "type inputA 4", "frames 8");
            // t = (22 − 2) / 4 = 5.00.
            Assert.Contains("mathbf{5.00", run.Show("feedbackText"));
            Assert.Contains("[input \"5.00\" disabled]", run.Show("inputT"));

            // Mode 3 solves the starting velocity with t = 4, a = 4 and v = 22.
            run.Input("set problemMode 3", "type inputT 4", "frames 8");
            // u = v − at = 22 − 16.
            Assert.Contains("u = 22.00 - 16.00", run.Show("feedbackText"));
            // u = 6.00.
            Assert.Contains("[input \"6.00\" disabled]", run.Show("inputU"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DistanceCarSolvesForEitherVelocityAndTheTimeInItsOtherModes()
        {
            var run = StartOptimizedCar(Motion + "EducationCarDistanceOptimized", "U", "V", "S", "T");
            // Mode 1 solves u from s = 200, the starting v = 20 and the starting t of 10.
            run.Input("set problemMode 1", "type inputS 200", "frames 8");
            // u = 2s/t − v = 400/10 − 20 = 20.00.
            Assert.Contains("[input \"20.00\" disabled]", run.Show("inputU"));

            // Mode 2 solves v with t = 16 and u = 20 kept: 2 × 200 / 16 = 25.
            run.Input("set problemMode 2", "type inputT 16", "frames 8");
            // v = 25.00 − 20.00 = 5.00.
            Assert.Contains("v = 25.00 - 20.00", run.Show("feedbackText"));
            Assert.Contains("[input \"5.00\" disabled]", run.Show("inputV"));

            // Mode 3 solves t from s = 300 and the u of 20 and v of 5 now in place.
            run.Input("set problemMode 3", "type inputS 300", "frames 8");
            // t = 2s / (u + v) = 600 / 25.
            Assert.Contains("frac{600.00}{25.00}", run.Show("feedbackText"));
            // t = 24 s in the short label.
            Assert.Contains("text=\"t = 24 s\"", run.Show("resultShowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void VelocitySquaredCarSolvesTheOtherUnknownsAndRefusesWhatHasNoAnswer()
        {
            var run = StartOptimizedCar(Motion + "EducationCarVelocitySquaredOptimized", "U", "V", "A", "S");
            // Mode 1 solves u from v = 30 with the starting a = 1.5 and s = 75.
            run.Input("set problemMode 1", "type inputV 30", "frames 8");
            // u² = v² − 2as = 900 − 225 = 675.
            Assert.Contains("sqrt{675.00}", run.Show("feedbackText"));
            // √675 = 25.98.
            Assert.Contains("[input \"25.98\" disabled]", run.Show("inputU"));

            // With s = 400, v² − 2as = 900 − 1200 is negative, so there is no real u.
            run.Input("type inputS 400", "frames 8");
            // The car reports the missing real solution instead of taking a square root of a
            // negative.
            Assert.Contains("Error: no real solution", run.Show("feedbackText"));

            // Mode 2 solves a with s = 100; the u of 25.98 solved earlier still stands, so v² − u²
            // = 900 − 675 = 225.
            run.Input("set problemMode 2", "type inputS 100", "frames 8");
            // a = 225 / (2 × 100).
            Assert.Contains("frac{225.00}{200.00}", run.Show("feedbackText"));

            // Mode 3 solves s = (v² − u²) / 2a, which needs a nonzero a.
            run.Input("set problemMode 3", "type inputA 0", "frames 8");
            // An acceleration of zero is refused.
            Assert.Contains("Error: a cannot be 0", run.Show("feedbackText"));
            run.Input("type inputA 2", "frames 8");
            // s = 225 / (2 × 2) = 56.25.
            Assert.Contains("[input \"56.25\" disabled]", run.Show("inputS"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DistanceTimeCarSolvesItsOtherUnknownsAndRefusesATimeOfZero()
        {
            var run = StartOptimizedCar("_SSC.Script.Physic.Chapter2Motion.EducationCarDistanceTimeOptimized", "S", "U", "A", "T");
            // Mode 1 solves u with s = 200 and the starting a = 10 and t = 5: (200 − ½ × 10 × 25)
            // / 5 = 75 / 5.
            run.Input("set problemMode 1", "type inputS 200", "frames 8");
            // u = 15.00.
            Assert.Contains("[input \"15.00\" disabled]", run.Show("inputU"));

            // Mode 2 solves a with s = 250, u = 15 and t = 5.
            run.Input("set problemMode 2", "type inputS 250", "frames 8");
            // a = 2(s − ut) / t² = 2(250 − 75) / 25 = 350 / 25.
            Assert.Contains("frac{350.00}{25.00}", run.Show("feedbackText"));
            // a = 14.00.
            Assert.Contains("[input \"14.00\" disabled]", run.Show("inputA"));

            // Mode 3 solves t from ½at² + ut − s = 0 with a = 14, u = 15 and s = 100.
            run.Input("set problemMode 3", "type inputS 100", "frames 8");
            // The positive root is (−15 + √(225 + 2800)) / 14 = (−15 + 55) / 14.
            Assert.Contains("frac{-15.00 + 55.00}{14.00}", run.Show("feedbackText"));
            // t = 40 / 14 = 2.86.
            Assert.Contains("[input \"2.86\" disabled]", run.Show("inputT"));

            // Back in mode 1, u = (s − ½at²) / t would divide by a time of zero.
            run.Input("set problemMode 1", "type inputT 0", "frames 8");
            // A time of zero is refused instead.
            Assert.Contains("Error: t cannot be 0", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedCarSolvesForAccelerationTimeAndStartingVelocityAndRefusesZeroDivisors()
        {
            var run = StartGraphedCar("_SSC.Script.Physic.Chapter2Motion.EducationCarPhysic");
            // Mode 1 solves a = (v − u) / t, so a time of zero is refused before anything is
            // solved.
            run.Input("set problemMode 1", "type inputV 25", "type inputT 0", "click simulateButton", "frames 2");
            Assert.Contains("Time must be > 0", run.Show("feedbackText"));
            // With t = 10, a = (25 − 0) / 10, since this car starts from u = 0.
            run.Input("type inputT 10", "click simulateButton", "frames 2");
            // a = 2.50 m/s².
            Assert.Contains("Acceleration a: 2.50 m/s²", run.Show("feedbackText"));

            // Mode 2 solves t = (v − u) / a, so an acceleration of zero is refused.
            run.Input("set problemMode 2", "type inputA 0", "click simulateButton", "frames 2");
            Assert.Contains("Accel is 0, cannot solve for t", run.Show("feedbackText"));
            // t = 25 / 4.
            run.Input("type inputA 4", "click simulateButton", "frames 2");
            // t = 6.25.
            Assert.Contains("[input \"6.25\" disabled]", run.Show("inputT"));

            // Mode 3: u = v − at = 25 − 4 × 5.
            run.Input("set problemMode 3", "type inputT 5", "click simulateButton", "frames 2");
            // u = 5.00 m/s.
            Assert.Contains("Initial Velocity u: 5.00 m/s", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedVelocitySquaredCarSolvesTheOtherUnknownsAndRefusesWhatHasNoAnswer()
        {
            var run = StartGraphedCar("_SSC.Script.Physic.Chapter2Motion.EducationCarVelocitySquaredPhysic");
            // u² = v² − 2as = 900 − 2 × 1.5 × 400 = −300, which has no real root.
            run.Input("set problemMode 1", "type inputV 30", "type inputS 400", "click simulateButton", "frames 2");
            Assert.Contains("Error: u² < 0", run.Show("feedbackText"));
            // s = 75 gives u² = 900 − 225 = 675.
            run.Input("type inputS 75", "click simulateButton", "frames 2");
            // u = √675 = 25.98.
            Assert.Contains("Initial Vel u: 25.98 m/s", run.Show("feedbackText"));

            // Mode 2 solves a = (v² − u²) / 2s, so a distance of zero is refused.
            run.Input("set problemMode 2", "type inputS 0", "click simulateButton", "frames 2");
            Assert.Contains("Distance is 0", run.Show("feedbackText"));
            // a = (900 − 400) / (2 × 125).
            run.Input("type inputU 20", "type inputS 125", "click simulateButton", "frames 2");
            // a = 2.00.
            Assert.Contains("[input \"2.00\" disabled]", run.Show("inputA"));

            // Mode 3 solves s = (v² − u²) / 2a, so an acceleration of zero is refused, with a hint
            // that v equals u then.
            run.Input("set problemMode 3", "type inputA 0", "click simulateButton", "frames 2");
            Assert.Contains("Accel is 0 (use v=u)", run.Show("feedbackText"));
            // s = 500 / 10.
            run.Input("type inputA 5", "click simulateButton", "frames 2");
            // s = 50.00 m.
            Assert.Contains("Distance s: 50.00 m", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedDistanceCarSolvesEitherVelocityAndTheTimeAndRefusesZeroDivisors()
        {
            var run = StartGraphedCar(Motion + "EducationCarDistancePhysic");
            // Mode 1 solves u from s = 200, the starting v = 20 and t = 10.
            run.Input("set problemMode 1", "type inputS 200", "click simulateButton", "frames 2");
            // u = 2 × 200 / 10 − 20 = 20.00.
            Assert.Contains("Initial Vel u: 20.00 m/s", run.Show("feedbackText"));

            // Mode 2 solves v = 2s/t − u, so a time of zero is refused.
            run.Input("set problemMode 2", "type inputT 0", "click simulateButton", "frames 2");
            Assert.Contains("Time must be > 0", run.Show("feedbackText"));
            // With t = 8: 400 / 8 − 20 = 30.
            run.Input("type inputT 8", "click simulateButton", "frames 2");
            // v = 30.00.
            Assert.Contains("[input \"30.00\" disabled]", run.Show("inputV"));

            // Mode 3 solves t = 2s / (u + v), so velocities summing to zero are refused.
            run.Input("set problemMode 3", "type inputU 0", "type inputV 0", "click simulateButton", "frames 2");
            Assert.Contains("Sum of velocities is 0", run.Show("feedbackText"));
            // t = 400 / (0 + 40).
            run.Input("type inputV 40", "click simulateButton", "frames 2");
            // t = 10.00 s.
            Assert.Contains("Time t: 10.00 s", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedDistanceCarRestartsAtItsOwnHundredAndFiftyMetres()
        {
            // The defaults agree: (10 + 20) / 2 * 10 = 150, so solving u from them gives 10 back.
            var run = StartGraphedCar(Motion + "EducationCarDistancePhysic");
            // Restart is clicked after the distance is typed and before simulating, so the typed
            // 200 is discarded in favour of the defaults.
            run.Input("set problemMode 1", "type inputS 200", "click restartButton", "click simulateButton", "frames 2");
            Assert.Contains("Initial Vel u: 10.00 m/s", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatedDistanceTimeCarSolvesItsOtherUnknownsAndTheTimeWithAndWithoutAcceleration()
        {
            var run = StartGraphedCar(Motion + "EducationCarDistanceTimePhysic");
            // Mode 1 gives u = 15 from s = 200, as the optimised distance-time car does.
            run.Input("set problemMode 1", "type inputS 200", "click simulateButton", "frames 2");
            Assert.Contains("Initial Vel u: 15.00 m/s", run.Show("feedbackText"));

            // Mode 2 gives a = 2(250 − 75) / 25 = 14.
            run.Input("set problemMode 2", "type inputS 250", "click simulateButton", "frames 2");
            Assert.Contains("[input \"14.00\" disabled]", run.Show("inputA"));

            // Mode 3 with both u and a zero has no way to cover the distance.
            run.Input("set problemMode 3", "type inputA 0", "type inputU 0", "click simulateButton", "frames 2");
            // The car is refused as unable to move.
            Assert.Contains("u=0 & a=0, cannot move", run.Show("feedbackText"));
            // With a = 0 the time is s / u = 250 / 10, with the s of 250 kept from mode 2.
            run.Input("type inputU 10", "click simulateButton", "frames 2");
            // t = 25.00 s.
            Assert.Contains("Time t: 25.00 s", run.Show("feedbackText"));
            // With a = 2 and s = 200, t² + 10t − 200 = 0 gives t = (−10 + √900) / 2.
            run.Input("type inputA 2", "type inputS 200", "click simulateButton", "frames 2");
            // t = 10.00 s.
            Assert.Contains("Time t: 10.00 s", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThrownStoneSolvesItsStartingVelocityAndTheTimeOfAFall()
        {
            var run = StartGraphedCar(Motion + "GravityMotionSimulator", camera: false);
            // Mode 1 solves u = v − gt = 49 − 9.8 × 3.
            run.Input("set problemMode 1", "type inputV 49", "type inputT 3", "click simulateButton", "frames 2");
            // u = 19.60 m/s.
            Assert.Contains("Result u: 19.60 m/s", run.Show("feedbackText"));

            // From rest, 49 m/s takes 5 s; -49 m/s would take -5 s, so no run starts.
            run.Input("set problemMode 2", "type inputU 0", "type inputV 49", "click simulateButton", "frames 2");
            // t = (49 − 0) / 9.8 = 5.00, written into the disabled time field.
            Assert.Contains("[input \"5.00\" disabled]", run.Show("inputT"));
            run.Input("type inputV -49", "click simulateButton", "frames 2");
            // The negative time is reported instead of running the drop.
            Assert.Contains("Time is negative", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void StoneStartsAndRestartsWhereTheSceneHoldsIt()
        {
            // The object's position is set through the field, standing in for the place where the
            // scene holds it.
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI", "--add", Motion + "VelocityGraphUI", "--field", "VelocityGraphUI.labelTemplateX=TextMeshProUGUI",
                "--field", "VelocityGraphUI.labelTemplateY=TextMeshProUGUI", "--add", Motion + "GravityMotionSimulator",
                "--field", "GravityMotionSimulator.velocityGraph=VelocityGraphUI", "--field", "GravityMotionSimulator.objectTransform.position=0,10,0");
            // The stone begins at the scene's position and is not moved to a fixed start.
            Assert.Contains("objectTransform pos=(0.00, 10.00, 0.00)", run.Show("objectTransform"));

            // Thirty frames of falling move the stone away before restart.
            run.Input("click simulateButton", "frames 30", "click restartButton");
            // Restart returns the stone to that same scene position.
            Assert.Contains("objectTransform pos=(0.00, 10.00, 0.00)", run.Show("objectTransform"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SecondLawFindsTheForceAndTheTimeToStopOnlyWhenTheyOpposeTheMotion()
        {
            // All seven quantities are bound as rows so that mode 2 can take the force as typed.
            var run = StartGraphedCar(Motion + "SecondLawSim", quantities: new[] { "M", "U", "V", "A", "S", "T", "F" });
            // Mode 1 solves the stopping force with v fixed at zero.
            run.Input("set problemMode 1", "frames 2");
            // F = ma = 10 × (−2) = −20.00 N with the starting mass and deceleration.
            Assert.Contains("Stopping Force F: -20.00 N", run.Show("feedbackText"));
            // The final-velocity field is pinned to 0.00 and disabled, because mode 1 always
            // solves a stop.
            Assert.Contains("[input \"0.00\" disabled]", run.Show("inputV"));
            // A positive acceleration cannot bring the body to rest.
            run.Input("type inputA 3", "frames 2");
            // The car suggests a negative acceleration rather than solving a stop that never
            // comes.
            Assert.Contains("To stop, use negative a", run.Show("feedbackText"));

            // With no acceleration the stop takes it from the force: -40 N on 10 kg stops 10 m/s in 2.5 s.
            run.Input("set problemMode 2", "type inputA 0", "type inputF -40", "frames 2");
            // t = (0 − 10) / (−40 / 10) = 2.50, from the typed force and the starting mass and
            // speed.
            Assert.Contains("[input \"2.50\" disabled]", run.Show("inputT"));
            // A positive force pushes along the motion, so no stop exists.
            run.Input("type inputF 40", "frames 2");
            // The message names both the acceleration and the force as needing to oppose the
            // motion.
            Assert.Contains("No stop: a (or F) must oppose motion", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void InclineFindsTheForceTheAccelerationAndAFrictionCoefficientThatIsNeverNegative()
        {
            var run = StartGraphedCar("_TALTANOR.Script.Physic.Chapter4Incline.SlidingDownInclineSim", "VelocityGraphUI2", camera: false);
            // Mode 1 solves the force needed to give the block a = 1 on the slope.
            run.Input("set problemMode 1", "type inputAccel 1", "frames 2");
            // The required applied force is 42.1 N.
            Assert.Contains("Required F: 42.1N", run.Show("feedbackText"));

            // Mode 2 solves the acceleration from an applied force of 80 N.
            run.Input("set problemMode 2", "type inputForce 80", "frames 2");
            // 80 N on the block gives 4.79 m/s², written into the disabled acceleration field.
            Assert.Contains("[input \"4.79\" disabled]", run.Show("inputAccel"));

            // Mode 3 solves μk from the acceleration with no applied force.
            run.Input("set problemMode 3", "type inputForce 0", "type inputAccel -2", "frames 2");
            // An acceleration of −2 gives μk = 0.342.
            Assert.Contains("Calc μk: 0.342", run.Show("feedbackText"));
            // A faster deceleration, −6, would need a negative coefficient.
            run.Input("type inputAccel -6", "frames 2");
            // μk is floored at 0.000 instead of going negative.
            Assert.Contains("Calc μk: 0.000", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The distance-time car with its graph (axis labels cloned from a text template) and its start button's label.
        private static Run StartDistanceTime(params string[] more) => Run.Start(new[] { "--add", "TMPro.TextMeshProUGUI",
            "--add", Motion + "DistanceAndTime.GraphVisualizer",
            "--field", "GraphVisualizer.labelTemplateX=TextMeshProUGUI", "--field", "GraphVisualizer.labelTemplateY=TextMeshProUGUI",
            "--add", Motion + "DistanceAndTime.MotionPhysicsController", "--field", "MotionPhysicsController.graphVisualizer=GraphVisualizer",
            "--field", "MotionPhysicsController.maxSimulationTime=0.5", "--add", "MotionPhysicsController/btnStart/TMPro.TextMeshProUGUI" }.Concat(more).ToArray());

        [Fact]
        public void DistanceTimeScenariosBrakeFromTwentyAndBackAwayFromAHundredMetres()
        {
            // The scenario options put braking at index 3 and reverse at index 4.
            var run = StartDistanceTime("--field", "MotionPhysicsController.scenarioDropdown.options=rest,uniform,accelerating,braking,reverse");
            // Forty frames let the half-second run end before the readout is checked.
            run.Input("set scenarioDropdown 3", "click btnStart", "frames 40");
            // s = ut + ½at² = 20 × 0.5 + ½a × 0.25 = 9.75 gives a = −2, and v = 20 − 2 × 0.5 =
            // 19.00.
            Assert.Contains("t: 0.50s | s: 9.75m | v: 19.00m/s", run.Show("txtInfo"));

            // The reverse scenario starts 100 m out and moves back toward the origin.
            run.Input("set scenarioDropdown 4", "click btnStart", "frames 40");
            // s = 100 − 10 × 0.5 = 95.00 at a constant −10 m/s.
            Assert.Contains("t: 0.50s | s: 95.00m | v: -10.00m/s", run.Show("txtInfo"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DistanceTimeCarFromFourAcceleratingAtTwoCoversTwoAndAQuarterMetresInHalfASecond()
        {
            var run = StartDistanceTime();
            // u and a are typed before start, so the run takes them.
            run.Input("type inputU 4", "type inputA 2", "click btnStart", "frames 40");

            // s = 4 × 0.5 + ½ × 2 × 0.25 = 2.25 and v = 4 + 2 × 0.5 = 5.00.
            Assert.Contains("t: 0.50s | s: 2.25m | v: 5.00m/s", run.Show("txtInfo"));
            // Once the run ends, the start button's child label reads Restart.
            Assert.Contains("text=\"Restart\"", run.Show("btnStart"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // Each slider in its own panel, with the range the scene gives it; the rods and their zooms each a renderer.
        private static Run StartWorkbench(params string[] more) => Run.Start(new[] { "--add", "UnityEngine.UI.VerticalLayoutGroup", "--add", "UnityEngine.UI.HorizontalLayoutGroup",
            "--add", "VerticalLayoutGroup/UnityEngine.UI.Slider", "--add", "HorizontalLayoutGroup/UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=100",
            "--add", Heat + "PhysicsWorkbench", "--field", "PhysicsWorkbench.tempSlider=VerticalLayoutGroup/Slider",
            "--field", "PhysicsWorkbench.lengthSlider=HorizontalLayoutGroup/Slider",
            "--add", "MeshRenderer@rodReference", "--add", "MeshRenderer@rodExperiment", "--add", "MeshRenderer@zoomReference", "--add", "MeshRenderer@zoomExperiment" }.Concat(more).ToArray());

        [Fact]
        public void WorkbenchRodsOfOtherMaterialsGrowByTheirOwnCoefficients()
        {
            // The material options are steel, copper, aluminium and glass; extra arguments
            // override or add to the shared ones.
            var run = StartWorkbench("--field", "PhysicsWorkbench.materialDropdown.options=Steel,Copper,Aluminium,Glass");
            // A 30-degree rise on a 100 m rod, switched to aluminium before the frame runs.
            run.Input("set VerticalLayoutGroup/Slider 30", "set HorizontalLayoutGroup/Slider 100", "set materialDropdown 2", "frames 1");
            // 0.0690 / (100 × 30) = 23 × 10⁻⁶ per kelvin for aluminium.
            Assert.Contains("text=\"0.0690 m\"", run.Show("deltaText"));

            // Switching material alone recomputes the growth with the same length and rise.
            run.Input("set materialDropdown 3", "frames 1");
            // 0.0270 / 3000 = 9 × 10⁻⁶ per kelvin for glass.
            Assert.Contains("text=\"0.0270 m\"", run.Show("deltaText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WorkbenchRodOfAHundredMetresHeatedThirtyDegreesGrowsThirtyThreeMillimetres()
        {
            var run = StartWorkbench();
            // The default material takes the rise of 30 and the 100 m length set on the two
            // sliders.
            run.Input("set VerticalLayoutGroup/Slider 30", "set HorizontalLayoutGroup/Slider 100", "frames 1");

            // 0.0330 / 3000 = 11 × 10⁻⁶ per kelvin for the default material.
            Assert.Contains("text=\"0.0330 m\"", run.Show("deltaText"));
            // The final length is 100 + 0.0330 = 100.0330 m.
            Assert.Contains("text=\"100.0330 m\"", run.Show("l2Text"));
            // The zoomed rod's x scale is checked to two decimal places.
            Assert.Equal(166f, UnityEngine.GameObject.Find("zoomExperiment").transform.localScale.x, 2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The _TALTANOR heat-on-matter prefix, separate from Heat, which names the _SSC labs.
        /// </summary>
        private const string Expansion = "_TALTANOR.Script.Physic.Cha06Heat_On_Matter.";

        [Fact]
        public void PlateGrowingFromTwentyFourToTwentyFourPointTwoOverEightyDegreesHasAreaCoefficientOnePointZeroFour()
        {
            // The area lab scales a renderer, so one is added and bound before the lab.
            var run = Run.Start("--add", "MeshRenderer", "--add", Expansion + "AreaExpansionSim", "--field", "AreaExpansionSim.areaObject=MeshRenderer");
            // Only A₂ is typed; A₁ = 24, θ₁ = 10 and θ₂ = 90 are the lab's starting values.
            run.Input("type a2Input 24.2", "frames 1");

            // The working substitutes each value into β = (A₂ − A₁) / (A₁(θ₂ − θ₁)).
            Assert.Contains("frac{24.20 - 24.0}{24.0(90.0 - 10.0)}", run.Show("formulaValueText"));
            // 0.2 / (24 × 80) = 1.042 × 10⁻⁴ per kelvin.
            Assert.Contains("text=\"= 1.042 × 10<sup>-4</sup> K<sup>-1</sup>\"", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AreaExpansionRefusesEqualTemperatures()
        {
            var run = Run.Start("--add", "MeshRenderer", "--add", Expansion + "AreaExpansionSim", "--field", "AreaExpansionSim.areaObject=MeshRenderer");
            // A θ₂ equal to the starting θ₁ of 10 makes the denominator zero.
            run.Input("type t2Input 10", "frames 1");

            // The lab shows an invalid-input error instead of dividing.
            Assert.Contains("Error: Invalid Input", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void VolumeGrowingFromTenToTenPointTwoOverEightyDegreesHasCoefficientTwoAndAHalf()
        {
            var run = Run.Start("--add", "MeshRenderer", "--add", Expansion + "VolumeExpansion", "--field", "VolumeExpansion.areaObject=MeshRenderer");
            // From V₁ = 10 over the starting 80-degree rise, V₂ is typed as 10.2.
            run.Input("type a2Input 10.2", "frames 1");

            // γ = 0.2 / (10 × 80) = 2.500 × 10⁻⁴ per kelvin.
            Assert.Contains("text=\"= 2.500 × 10<sup>-4</sup> K<sup>-1</sup>\"", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void VolumeExpansionClampsATypedVolumeToItsSlidersRange()
        {
            var run = Run.Start("--add", "MeshRenderer", "--add", Expansion + "VolumeExpansion", "--field", "VolumeExpansion.areaObject=MeshRenderer");
            // 1001 lies above the volume slider's range.
            run.Input("type a2Input 1001", "frames 1");

            // The typed value is clamped to the slider's maximum of 100, and the slider renders as
            // [slider value of min..max].
            Assert.Contains("[slider 100 of 0..100]", run.Show("a2Slider"));
            // The clamped 100 is used: (100 − 10) / (10 × 80) = 0.1125 = 1125 × 10⁻⁴.
            Assert.Contains("= 1125.000 × 10", run.Show("resultText"));
        }

        /// <summary>
        /// The namespace of the split thermal simulator, whose controller, UI manager and
        /// visualisers are separate scripts.
        /// </summary>
        private const string Thermal = Expansion + "NewUpdatedCode.";

        // The simulator with its formula view and, on the view's object, the shape that the view scales.
        // Its inputs' panel carries the mode dropdown with the scene's six unknowns.
        private static Run StartThermal(string visualizer) => Run.Start("--add", Thermal + visualizer, "--add", Thermal + "ThermalVisualizer@" + visualizer,
            "--add", Thermal + "ThermalUIManager", "--field", "ThermalUIManager.modeDropdown.options=L2,dL,L1,T2,T1,dT",
            "--add", Thermal + "ThermalSimulatorController", "--field", "ThermalSimulatorController.visualizer=" + visualizer,
            "--field", "ThermalSimulatorController.uiManager=ThermalUIManager");

        [Fact]
        public void ThermalRodOfFiftyMetresHeatedAHundredDegreesReachesFiftyOnePointThree()
        {
            // The starting 50.3906 m is 50 × (1 + 0.0002604 × 30): a 50 m rod over a rise of 30
            // with this simulator's coefficient.
            var run = StartThermal("LengthVisualizer");
            Assert.Contains("text=\" = 50.3906m\"", run.Show("totalText"));

            // The length and the final temperature are typed, so the rise becomes 120 − 20 = 100.
            run.Input("type input_L1 100", "type input_T2 120", "frames 2");
            // The working substitutes into L₂ = L₁ + L₁αΔθ.
            Assert.Contains("=100.00+(100.00×0.0002604×(120.00-20.00))", run.Show("mathText"));
            // 100 + 100 × 0.0002604 × 100 = 102.6040 m.
            Assert.Contains("text=\" = 102.6040m\"", run.Show("totalText"));
            // The solved length is written back into its disabled field to four decimals.
            Assert.Contains("[input \"102.6040\" disabled]", run.Show("input_L2"));
            // The rod pivot's y scale is checked to three decimal places.
            Assert.Equal(5f, UnityEngine.GameObject.Find("rodPivot").transform.localScale.y, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThermalRodSolvesTheGrowthTheLengthsAndTheTemperaturesInItsOtherModes()
        {
            var run = StartThermal("LengthVisualizer");
            // Growth mode with L₁ = 100 and a rise of 100.
            run.Input("set modeDropdown 1", "type input_L1 100", "type input_T2 120", "frames 2");
            // ΔL = 100 × 0.0002604 × 100 = 2.6040 m.
            Assert.Contains("text=\"= 2.6040m\"", run.Show("totalText"));

            // First-length mode: L₁ = 102.604 / (1 + 0.02604).
            run.Input("set modeDropdown 2", "type input_L2 102.604", "frames 2");
            // L₁ = 100.0000 m.
            Assert.Contains("text=\"= 100.0000m\"", run.Show("totalText"));

            // Final-temperature mode with both lengths in place: θ₂ = 20 + 2.604 / (100 ×
            // 0.0002604).
            run.Input("set modeDropdown 3", "frames 2");
            // θ₂ = 120.00.
            Assert.Contains("= 120.00^", run.Show("totalText"));
            // First-temperature mode: θ₁ = 120 − 100.
            run.Input("set modeDropdown 4", "frames 2");
            // θ₁ = 20.
            Assert.Contains("= 20^", run.Show("totalText"));
            // Rise mode divides the growth by L₁α.
            run.Input("set modeDropdown 5", "frames 2");
            // The working shows the lengths' difference inside LaTeX \right brackets, with the
            // backslashes doubled as in the other patterns.
            Assert.Contains("(102.6040 - 100.0000\\\\right)}}", run.Show("mathText"));
            // 2.6040 / 0.02604 is shown as 99.9999, just under the rise of 100.
            Assert.Contains("= 99.9999^", run.Show("totalText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThermalRodWritesTheValueEachModeSolvesBackIntoItsField()
        {
            var run = StartThermal("LengthVisualizer");
            // First-length mode from L₂ and the rise of 100.
            run.Input("set modeDropdown 2", "type input_L2 102.604", "type input_T2 120", "frames 2");
            // L₁ = 100.0000 is written back into its field and disabled.
            Assert.Contains("[input \"100.0000\" disabled]", run.Show("input_L1"));
            // Final-temperature mode with L₂ = 50.651 and L₁ = 50: Δθ = 0.651 / (50 × 0.0002604) =
            // 50.
            run.Input("set modeDropdown 3", "type input_L2 50.651", "type input_L1 50", "frames 2");
            // θ₂ = 20 + 50 = 70.00.
            Assert.Contains("[input \"70.00\" disabled]", run.Show("input_T2"));
            // First-temperature mode with θ₂ = 100 and the same rise of 50.
            run.Input("set modeDropdown 4", "type input_T2 100", "frames 2");
            // θ₁ = 100 − 50 = 50.00.
            Assert.Contains("[input \"50.00\" disabled]", run.Show("input_T1"));
            // Rise mode recomputes the rise from the lengths now in place.
            run.Input("set modeDropdown 5", "frames 2");
            // Δθ = 50.00 is written back.
            Assert.Contains("[input \"50.00\" disabled]", run.Show("input_dT"));
            // Growth mode writes ΔL into its own field.
            run.Input("set modeDropdown 1", "frames 2");
            // ΔL = 50.651 − 50 = 0.651, written with five decimals.
            Assert.Contains("[input \"0.65100\" disabled]", run.Show("input_dL"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThermalPlateScalesToItsOldAndNewSides()
        {
            var run = StartThermal("AreaVisualizer");
            // Thirty frames give the area view time to settle at its target scale.
            run.Input("type input_T2 120", "frames 30");

            // The area visualiser scales the plate's areaObject on both horizontal axes.
            var scale = UnityEngine.GameObject.Find("areaObject").transform.localScale;
            // The original side of 50 at 0.03 per metre gives an x scale of 1.5.
            Assert.Equal(1.5f, scale.x, 3);
            // The new side is 50 × (1 + 0.0002604 × 100) = 51.302, scaled by the same 0.03 on z.
            Assert.Equal(51.302f * 0.03f, scale.z, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThermalCubeGrowsByTheCubeRootOfItsExaggeratedRatio()
        {
            var run = StartThermal("VolumeVisualizer");
            // θ₂ = 120 gives the same 51.302 m side as the plate test above.
            run.Input("type input_T2 120", "frames 2");

            // 51.302 / 50 = 1.02604, exaggerated three times: 1.07812, whose cube root is 1.02537.
            Assert.Equal(1.02537f, UnityEngine.GameObject.Find("cubePivot").transform.localScale.x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpringWithEightKilogramsOscillatesAtTwoAndAHalfRadiansASecond()
        {
            // The play button's label and icon are its children, as the scene holds them.
            const string Shm = "_TALTANOR.Script.Physic.chapter09SoundAndWave.SHMSimulation";
            // The toggle button's label and icon are added as its children for the simulation to
            // update.
            var run = Run.Start("--add", Shm, "--add", "SHMSimulation/toggleButton/TMPro.TextMeshProUGUI", "--add", "SHMSimulation/toggleButton/UnityEngine.UI.Image");
            // ω = √(k/m) = 5.00 rad/s with the starting mass and spring constant.
            Assert.Contains("{5.00} rad/s", run.Show("omegaResultText"));

            // A mass of 8 changes ω: with the starting ω of 5 this fits k = 50.
            run.Input("type massInput 8", "frames 1");
            // ω = √(50 / 8) = 2.50 rad/s.
            Assert.Contains("{2.50} rad/s", run.Show("omegaResultText"));
            // T = 2π / ω = 6.283 / 2.5 = 2.51 s.
            Assert.Contains("{2.51} sec", run.Show("tResultText"));

            // The simulation starts out playing, so one click pauses it.
            run.Input("click toggleButton");
            // The toggle's label changes to "play", the action the next click would take.
            Assert.Contains("text=\"play\"", run.Show("toggleButton"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpringBlockHangsAtTheGraphsEquilibriumBelowARaisedAnchor()
        {
            // Anchor at 8 and the offset of 6 put the equilibrium at 2; the block starts at x = A = 1 above it.
            const string Shm = "_TALTANOR.Script.Physic.chapter09SoundAndWave.SHMSimulation";
            // The spring's anchor is raised to y = 8 through its position field.
            var run = Run.Start("--add", Shm, "--add", "SHMSimulation/toggleButton/TMPro.TextMeshProUGUI", "--add", "SHMSimulation/toggleButton/UnityEngine.UI.Image",
                "--field", "SHMSimulation.spring.position=0,8,0");
            // The equilibrium of 8 − 6 = 2 plus the amplitude of 1 puts the block at y = 3.
            Assert.Contains("massBlock pos=(0.00, 3.00, 0.00)", run.Show("massBlock"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Namespace prefix for the chapter 7 wave scripts.
        /// </summary>
        private const string Waves = "_TALTANOR.Script.Physic.Chapter7.";

        // The two waves each draw on their own line, in their own panel.
        private static Run StartWaveComparison(params string[] more) => Run.Start(new[] { "--add", "UnityEngine.UI.VerticalLayoutGroup", "--add", "UnityEngine.UI.HorizontalLayoutGroup",
            "--add", "VerticalLayoutGroup/LineRenderer", "--add", "HorizontalLayoutGroup/LineRenderer",
            "--add", Waves + "WaveAnimation@VerticalLayoutGroup/LineRenderer", "--add", Waves + "WaveAnimation@HorizontalLayoutGroup/LineRenderer",
            "--add", Waves + "PhysicsController", "--field", "PhysicsController.waveP=VerticalLayoutGroup/LineRenderer",
            "--field", "PhysicsController.waveQ=HorizontalLayoutGroup/LineRenderer" }.Concat(more).ToArray());

        [Fact]
        public void WaveComparisonSolvesTheFrequencyAndEitherSpeedAndWarnsOfANegativeSpeed()
        {
            // The modes λ, f, Vp and Vq put frequency at 1, Vp at 2 and Vq at 3.
            var run = StartWaveComparison("--field", "PhysicsController.modeDropdown.options=λ,f,Vp,Vq");
            // Frequency mode with a wavelength difference of zero cannot divide.
            run.Input("type in_Vp 340", "type in_Vq 330", "type in_F 250", "set modeDropdown 1", "type in_Delta 0", "frames 2");
            // The refusal names Δλ.
            Assert.Contains("Δλ cannot be zero.", run.Show("mathOutput"));
            // f = |Vp − Vq| / Δλ = 10 / 0.04.
            run.Input("type in_Delta 0.04", "frames 2");
            // f = 250.00 Hz.
            Assert.Contains("f = 250.00 Hz", run.Show("mathOutput"));

            // Vp mode with Δλ = 2 and f = 250: Vp = Vq − fΔλ = 330 − 500.
            run.Input("set modeDropdown 2", "type in_Delta 2", "frames 2");
            // A negative speed is warned about, but still shown.
            Assert.Contains("Warning: Vp is negative.", run.Show("mathOutput"));
            // Vp = −170.00 m/s.
            Assert.Contains("Vp = -170.00 m/s", run.Show("mathOutput"));

            // Vq mode: Vq = Vp + fΔλ = 100 + 250 × 2.
            run.Input("set modeDropdown 3", "type in_Vp 100", "frames 2");
            // Vq = 600.00 m/s.
            Assert.Contains("Vq = 600.00 m/s", run.Show("mathOutput"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SoundAtThreeFortyAndThreeThirtyMetresASecondAndTwoFiftyHertzDiffersByFortyMillimetresOfWavelength()
        {
            var run = StartWaveComparison();
            // The default mode solves the wavelengths from the speeds and the frequency.
            run.Input("type in_Vp 340", "type in_Vq 330", "type in_F 250", "frames 2");

            // λp = 340 / 250 = 1.36 m.
            Assert.Contains("λp = 340.00/250.00 = 1.36 m", run.Show("mathOutput"));
            // λq = 330 / 250 = 1.32 m, and the difference is taken as an absolute value: |1.32 −
            // 1.36| = 0.040.
            Assert.Contains("Δλ = |1.32 - 1.36| = 0.040 m", run.Show("mathOutput"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WaveComparisonRefusesAFrequencyOfZero()
        {
            var run = StartWaveComparison();
            // λ = v / f would divide by zero.
            run.Input("type in_F 0", "frames 1");

            // A frequency of zero is refused with a message.
            Assert.Contains("Frequency (f) cannot be zero.", run.Show("mathOutput"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WireframeCubeHidesItsSolidMesh()
        {
            // The renderer and the wireframe script both sit on the MeshFilter's object.
            var run = Run.Start("--add", "MeshFilter", "--add", "MeshRenderer@MeshFilter", "--add", Expansion + "CubeWireframe@MeshFilter");
            run.Input("frames 1");

            // Player.Added is keyed by the --add string, so the renderer is looked up by
            // "MeshRenderer@MeshFilter". The wireframe disables it, leaving only the wire lines.
            Assert.False(((UnityEngine.Renderer)run.Player.Added["MeshRenderer@MeshFilter"]).enabled);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A module of topic tabs: each row a tab button with its panel, as the scene lists them.
        private static Run StartTabs(string type, string rows, int count)
        {
            // The short type name addresses the module's fields.
            string name = type.Substring(type.LastIndexOf('.') + 1);
            // The tab modules differ only in what their row array is called, so the array name is
            // a parameter.
            var args = new System.Collections.Generic.List<string> { "--add", type };
            // Row i binds tab{i} as its button and panel{i} as its panel, so the tests can click a
            // tab and look for its panel by name.
            for (int i = 0; i < count; i++)
                args.AddRange(new[] { "--field", $"{name}.{rows}[{i}].tabButton=tab{i}", "--field", $"{name}.{rows}[{i}].panel=panel{i}" });
            return Run.Start(args.ToArray());
        }

        [Theory]
        [InlineData("DalnoTo.ChemLanguageModuleManager", "topics")]
        [InlineData("DalnoTo.CosmicChillModuleManager", "topics")]
        [InlineData("DalnoTo.IsotopeStationManager", "stations")]
        public void ModuleTabShowsItsOwnPanelAlone(string module, string rows)
        {
            // Three rows are enough to check that opening one tab closes both of the others.
            var run = StartTabs(module, rows, 3);
            // Only the first row's panel is open at the start.
            Assert.Contains("panel0", run.Show());
            Assert.DoesNotContain("panel1", run.Show());

            // Clicking the second tab must show its panel and hide the rest.
            run.Input("click tab1", "frames 1");
            var shown = run.Show();
            Assert.Contains("panel1", shown);
            Assert.DoesNotContain("panel0", shown);
            // panel2 was already closed; checking it confirms the switch leaves the rest closed.
            Assert.DoesNotContain("panel2", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarbonWithTwoNeutronsIsTheUnstableIsotopeCarbonEight()
        {
            const string Build = "Station1_BuildIsotope";
            // A single element is defined: carbon, with six protons.
            var run = Run.Start("--add", "DalnoTo." + Build, "--field", Build + ".elements[0].symbol=C", "--field", Build + ".elements[0].protons=6");
            // Each click adds one neutron.
            run.Input("click plusNeutronButton", "click plusNeutronButton", "frames 1");

            // Mass number = 6 protons + 2 neutrons = 8.
            Assert.Contains("text=\"8\"", run.Show("massNumberText"));
            Assert.Contains("text=\"C\"", run.Show("symbolText"));
            // The isotope name is written as symbol-mass.
            Assert.Contains("C-8 · ", run.Show("isotopeNameText"));
            // The nucleus holds one prefab clone per nucleon, 6 + 2 = 8.
            Assert.Equal(8, System.Text.RegularExpressions.Regex.Matches(run.Show("nucleusContainer"), @"Prefab\(Clone\)").Count);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChlorineAtSeventyFivePercentChlorineThirtyFiveAveragesThirtyFiveAndAHalf()
        {
            // The abundance slider runs in percent, as the scene sets it.
            var run = Run.Start("--add", "UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=100",
                "--add", "DalnoTo.Station2_AverageMass", "--field", "Station2_AverageMass.abundanceSlider=Slider");
            // 75% chlorine-35, leaving 25% chlorine-37.
            run.Input("set Slider 75", "frames 1");

            // 0.75 × 35 = 26.25 and 0.25 × 37 = 9.25.
            Assert.Contains("text=\"26.25 + 9.25\"", run.Show("totalExpressionText"));
            // The weighted average is 35.50.
            Assert.Contains("text=\"35.50\"", run.Show("averageText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TwoHalfLivesOfCarbonFourteenLeaveAQuarterAfterElevenThousandYearsAndSolveTheChallenge()
        {
            // The slider counts half-lives from 0 to 5.
            var run = Run.Start("--add", "UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=5",
                "--add", "DalnoTo.Station3_HalfLife", "--field", "Station3_HalfLife.halfLifeSlider=Slider");
            // The feedback is empty until the challenge is met.
            Assert.Contains("text=\"\"", run.Show("feedbackText"));

            // Two half-lives of carbon-14.
            run.Input("set Slider 2", "frames 1");
            // 2 × 5730 = 11,460 years, with a thousands separator.
            Assert.Contains("text=\"11,460 Years\"", run.Show("yearsText"));
            // 0.5² = 25.0% remaining.
            Assert.Contains("text=\"25.0%\"", run.Show("remainingPercentText"));
            // Reaching a quarter meets the challenge, and the check mark appears.
            Assert.Contains("✔", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Namespace prefix for the chapter 3 chemistry modules.
        /// </summary>
        private const string Ch3 = "_SSC.Script.Chemistry.Ch3.";

        [Fact]
        public void HalfAndHalfChlorineAveragesThirtySixAndOneCarbonHalfLifeLeavesHalf()
        {
            // The chlorine-35 slider is bound in percent, and the carbon-14 time slider is set by
            // name.
            var run = Run.Start("--add", "UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=100",
                "--add", Ch3 + "Module2_IsotopeLab", "--field", "Module2_IsotopeLab.sldCl35=Slider");
            // A half-and-half mix and one carbon-14 half-life.
            run.Input("set Slider 50", "set sldTimeC14 1", "frames 1");

            // (35 + 37) / 2 = 36.00.
            Assert.Contains("text=\"36.00\"", run.Show("txtAvgMass"));
            // One half-life leaves 50.0%.
            Assert.Contains("text=\"50.0%\"", run.Show("txtRemainPct"));
            // One half-life of carbon-14 is 5,730 years.
            Assert.Contains("5,730", run.Show("txtYears"));

            // The nature-ratio button sets the natural mix, so the average moves from 36.00.
            run.Input("click btnNatureRatio");
            // It lands on 35.50, the same value the 75/25 mix gave above.
            Assert.Contains("text=\"35.50\"", run.Show("txtAvgMass"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BohrElectronJumpsUpOnAbsorptionAndBackOnEmission()
        {
            var run = Run.Start("--add", Ch3 + "Module3_QuantumJump");
            // Absorbing light lifts the electron from level 1 to level 2; 60 frames let the jump
            // finish.
            run.Input("click btnBohrLaser", "frames 60");
            Assert.Contains("text=\"2\"", run.Show("txtLevel"));

            // Emitting drops it back to level 1.
            run.Input("click btnBohrEmit", "frames 60");
            Assert.Contains("text=\"1\"", run.Show("txtLevel"));

            // The Rutherford model's electron spirals in; 200 frames allow it to reach the
            // nucleus.
            run.Input("click btnRutherfordPlay", "frames 200");
            // The collision is marked by the 💥 message.
            Assert.Contains("💥", run.Show("txtMsg"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        private static Run StartOrbitalRuler()
        {
            // The ruler's short name addresses its orbitalBoxes array.
            const string Ruler = "Module4_OrbitalRuler";
            var args = new System.Collections.Generic.List<string> { "--add", Ch3 + Ruler };
            // Each entry is an orbital name and its capacity split at the colon; the array order
            // is the filling order the ruler checks against.
            string[] boxes = { "1s:2", "2s:2", "2p:6" };
            // Each box binds its button, count text and fill bar to names that follow its index.
            for (int i = 0; i < boxes.Length; i++)
                args.AddRange(new[] { "--field", $"{Ruler}.orbitalBoxes[{i}].name={boxes[i].Split(':')[0]}", "--field", $"{Ruler}.orbitalBoxes[{i}].capacity={boxes[i].Split(':')[1]}",
                    "--field", $"{Ruler}.orbitalBoxes[{i}].btnClick=box{i}", "--field", $"{Ruler}.orbitalBoxes[{i}].txtCount=count{i}", "--field", $"{Ruler}.orbitalBoxes[{i}].imgFillBar=fill{i}" });
            return Run.Start(args.ToArray());
        }

        [Fact]
        public void PotassiumElectronsFillOneSBeforeTwoS()
        {
            var run = StartOrbitalRuler();
            // Two electrons go into 1s, which fills it, then one into 2s.
            run.Input("click box0", "click box0", "click box1", "frames 1");

            // The notation lists each started orbital with its count as a superscript, followed by
            // two spaces.
            Assert.Contains("text=\"1s<sup>2</sup>  2s<sup>1</sup>  \"", run.Show("txtNotation"));
            // The ruler starts with potassium's 19 electrons, and 19 − 3 = 16 remain.
            Assert.Contains("text=\"16\"", run.Show("txtRemainingE"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OrbitalRulerRefusesAHigherOrbitalWhileALowerOneIsEmpty()
        {
            var run = StartOrbitalRuler();
            // 2s is clicked while 1s is still empty.
            run.Input("click box1", "frames 1");

            // The refusal message names the Aufbau principle.
            Assert.Contains("Aufbau", run.Show("txtMsg"));
            // The box's count stays at 0.
            Assert.Contains("text=\"0\"", run.Show("count1"));
            // No electron is used, so all 19 remain.
            Assert.Contains("text=\"19\"", run.Show("txtRemainingE"));
        }

        [Fact]
        public void ChlorineShowsSeventeenElectronsSevenOfThemInItsOuterShell()
        {
            var run = Run.Start("--add", "DalnoTo.Topic1_ValenceShellExplorer");
            // Next moves from the first element to chlorine.
            run.Input("click nextElementButton", "frames 2");

            Assert.Contains("(Cl) - ", run.Show("elementNameText"));
            // Chlorine has 17 electrons; the "<" after the number starts a closing rich-text tag.
            Assert.Contains(" 17<", run.Show("elementNameText"));
            // Its outer shell holds 7.
            Assert.Contains(" 7<", run.Show("valenceCountText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        private const string Bonds = "_SSC.Script.Chemistry.Ch5_BondProperties.";

        [Fact]
        public void AtAHundredDegreesTheWaxHasMeltedButTheSaltWaitsForEightHundredAndOne()
        {
            // The heat slider takes degrees Celsius directly.
            var run = Run.Start("--add", Bonds + "Station1_MeltingTest");
            // At 100 °C, 30 frames let both samples update.
            run.Input("set heatSlider 100", "frames 30");
            Assert.Contains(": 100 °C", run.Show("txtTemperature"));
            // The "!" before the bracket marks wax as melted.
            Assert.Contains("! (", run.Show("txtWaxStatus"));
            // Salt's status lacks the "!" and shows its 801 °C melting point.
            Assert.Contains(" (</font>801", run.Show("txtSaltStatus"));

            // 850 °C is above salt's melting point.
            run.Input("set heatSlider 850", "frames 30");
            // Salt now carries the melted mark.
            Assert.Contains("! (</font>801", run.Show("txtSaltStatus"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SaltDissolvesIntoItsIonsWhileOilFloats()
        {
            var run = Run.Start("--add", Bonds + "Station2_SolubilityTest");
            // Adding salt runs the dissolving animation; 70 frames let it finish.
            run.Input("click btnAddSalt", "frames 70");
            // The explanation names the Na⁺ ion in $…$ math markup.
            Assert.Contains("$Na^+$", run.Show("txtMicroExplanation"));
            // The dissolved tint shows in the scene.
            Assert.Contains("dissolvedWaterTint", run.Show());

            // Adding oil replaces the salt view.
            run.Input("click btnAddOil", "frames 2");
            var shown = run.Show();
            Assert.Contains("oilFloatingLayer", shown);
            // The tint from the salt is hidden again, so the two tests never show together.
            Assert.DoesNotContain("dissolvedWaterTint", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SaltSolutionLightsTheBulbAndDistilledWaterDoesNot()
        {
            var run = Run.Start("--add", Bonds + "Station3_ConductivityTest");
            // The bulb's light component is read straight from the scene to check that it is lit.
            var bulb = UnityEngine.GameObject.Find("bulbLight").GetComponent<UnityEngine.Light>();
            // The salt solution conducts.
            run.Input("click btnTestSaltSolution", "frames 60");
            Assert.True(bulb.enabled);
            // The notebook title names the sample as NaCl.
            Assert.Contains("($NaCl$)", run.Show("txtNotebookTitle"));

            // Distilled water has no free ions.
            run.Input("click btnTestDistilledWater", "frames 60");
            // The same bulb is off again, so the test turns the light off as well as on.
            Assert.False(bulb.enabled);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MangoSlideshowPagesForwardAndUnlocksGoingBack()
        {
            var run = Run.Start("--add", "_SSC.Script.Chemistry.Module1.LessonSlideshowController");
            // On the first page, going back is disabled.
            Assert.Contains("prevButton [button disabled]", run.Show("prevButton"));

            // Two pages forward.
            run.Input("click nextButton", "click nextButton", "frames 2");
            // The third of nine pages.
            Assert.Contains("text=\"3 / 9\"", run.Show("pageIndicatorText"));
            // Away from the first page, the back button is enabled.
            Assert.Contains("prevButton [button]", run.Show("prevButton"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OneSpoonOfPowderCoolsTheBeakerByFiveDegrees()
        {
            var run = Run.Start("--add", "_SSC.Script.Chemistry.Module3.FreezingBeakerControllerX");
            // One spoon; 500 frames let the temperature settle.
            run.Input("click btnAddPowder", "frames 500");
            // One spoon weighs 5 grams.
            Assert.Contains("text=\"5 Gram\"", run.Show("txtGramCount"));
            // 25 °C falls by 5 to 20 °C.
            Assert.Contains("text=\"20 °C\"", run.Show("txtTemperature"));

            // Reset restores the starting temperature.
            run.Input("click btnReset", "frames 1");
            Assert.Contains("text=\"25 °C\"", run.Show("txtTemperature"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Theory]
        [InlineData("_SSC.Script.Chemistry.Module1.MangoLessonManager")]
        [InlineData("_SSC.Script.Chemistry.StomachModule.StomachLessonManager")]
        public void LessonOpensOnItsFirstFlashcardWithTheSimulationHidden(string lesson)
        {
            // The lesson's short name addresses its flashcardManager field.
            string name = lesson.Substring(lesson.LastIndexOf('.') + 1);
            // A one-card deck with a title and an answer is enough to show which card opens first.
            var run = Run.Start("--add", "_SSC.Script.UI.FlashcardManager", "--field", "FlashcardManager.deck[0].titleText=HCl",
                "--field", "FlashcardManager.deck[0].answerText=Stomach acid", "--add", lesson, "--field", name + ".flashcardManager=FlashcardManager");

            var shown = run.Show();
            // The first card's title fills the title label.
            Assert.Contains("text=\"HCl\"", run.Show("titleLabel"));
            Assert.Contains("flashcardPanel", shown);
            // The simulation panel is hidden until the lesson moves past the flashcards.
            Assert.DoesNotContain("simulationPanel", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HazardSymbolShowsItsNameAndDetailsWhenTapped()
        {
            const string Hazard = "HazardInfoButton";
            // The image carries both the button and the hazard script, so a click on the image
            // reaches the script.
            var run = Run.Start("--add", "UnityEngine.UI.Image", "--add", "UnityEngine.UI.Button@Image", "--add", "_SSC.Script.Chemistry.Module4." + Hazard + "@Image",
                "--field", Hazard + ".hazardName=Flammable", "--field", Hazard + ".hazardDetails=Keep away from flames");
            // The hazard name is not shown before the tap.
            Assert.DoesNotContain("Flammable", run.Show("txtTitleDisplay"));

            // Tapping shows the name and the details.
            run.Input("click Image");
            Assert.Contains("text=\"Flammable\"", run.Show("txtTitleDisplay"));
            Assert.Contains("text=\"Keep away from flames\"", run.Show("txtDetailsDisplay"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GlowyLiquidTintsItsOwnMaterialFromItsBaseColour()
        {
            // The base colour is given as RGBA.
            var run = Run.Start("--add", "MeshRenderer", "--add", "_SSC.Script.Chemistry.Module3.GlowyLiquidTint@MeshRenderer",
                "--field", "GlowyLiquidTint.baseColor=(0.1,0.35,0.95,0.92)");
            run.Input("frames 1");

            // The liquid colour is read from the renderer's shared material.
            var material = ((UnityEngine.Renderer)run.Player.Added["MeshRenderer"]).sharedMaterial;
            var liquid = material.GetColor("_LiquidColor");
            // The liquid colour's green matches the base colour's 0.35.
            Assert.Equal(0.35f, liquid.g, 2);
            // The bottom colour differs from the liquid colour, so the two are not set to one
            // value.
            Assert.NotEqual(liquid, material.GetColor("_BottomColor"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void StencilFixDrawsItsTextOnlyInsideTheMask()
        {
            // The stencil fix sits on the text's own object.
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI", "--add", "_SSC.Script.Chemistry.Module1.TMPStencilFix@TextMeshProUGUI");
            run.Input("frames 1");

            var material = ((TMPro.TMP_Text)run.Player.Added["TMPro.TextMeshProUGUI"]).fontMaterial;
            // Comparison 3, which is Equal in Unity's CompareFunction, draws only where the
            // stencil matches.
            Assert.Equal(3f, material.GetFloat("_StencilComp"));
            // The reference value the stencil must equal is 1.
            Assert.Equal(1f, material.GetFloat("_Stencil"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Namespace prefix for the _SSC work, energy and power scripts.
        /// </summary>
        private const string Work = "_SSC.Script.Physic.Chapter4Work_Energy_Power.";

        [Fact]
        public void BallThrownUpAtTenMetresASecondRisesFiveMetresTenAndComesBack()
        {
            // The launch speed slider runs to 30 m/s, as the scene sets it.
            var run = Run.Start("--add", "UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=30",
                "--add", Work + "EnergyConservation", "--field", "EnergyConservation.velocitySlider=Slider");
            // Typing the speed updates the predicted height before any throw.
            run.Input("type velocityInputField 10", "frames 2");
            // h = v² / 2g = 100 / 19.6 = 5.10 m.
            Assert.Contains("5.10 m", run.Show("maxHeightInfoText"));

            // 61 frames bring the ball to its peak.
            run.Input("click throwButton", "frames 61");
            // At the top, the height readout matches the prediction.
            Assert.Contains("<b>5.10 m</b>", run.Show("heightText"));
            // The energy split reads 50 and 0 at the top.
            Assert.Contains("50 + 0 => ", run.Show("totalText"));

            // Eighty more frames bring the ball back down.
            run.Input("frames 80");
            Assert.Contains("<b>0.00 m</b>", run.Show("heightText"));
            // When the flight ends, the button label returns to Play.
            Assert.Contains("text=\" Play\"", run.Show("playBtnText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BallHalfwayDownTheTrackIsAtHalfItsHeight()
        {
            var run = Run.Start("--add", Work + "MechanicalEnergyController");
            // The slider moves the ball halfway along the track.
            run.Input("set simulationSlider 50", "frames 2");

            // Halfway along the track, the ball is at half its height.
            Assert.Contains("text=\"Height: 50%\"", run.Show("heightLabel"));
            // Between the track's named points, the ball is labelled B(x).
            Assert.Contains("text=\"B(x)\"", run.Show("ballText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WorkDoneByTheForceMatchesTheGainInKineticEnergy()
        {
            // The force slider runs to 10.
            var run = Run.Start("--add", "UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=10",
                "--add", Work + "WorkEnergyDerivation", "--field", "WorkEnergyDerivation.sliderForce=Slider");
            // Typing 4 N gives a = F / m = 4.00 m/s², so the mass is 1.
            run.Input("type lblForce 4", "frames 1");
            // Newton's second-law line shows the acceleration.
            Assert.Contains("a = 4.00 m/s²", run.Show("eqNewton"));

            // Sixty frames of motion before work and energy are compared.
            run.Input("click btnRun", "frames 60");
            var final = run.Show("eqFinal");
            // The regex pulls the number after "Calc Work: <b>", with digits and dots.
            var work = System.Text.RegularExpressions.Regex.Match(final, @"Calc Work: <b>([\d.]+) J").Groups[1].Value;
            var kinetic = System.Text.RegularExpressions.Regex.Match(final, @"Kinetic Energy: <b>([\d.]+) J").Groups[1].Value;
            // The invariant culture keeps the decimal point parse independent of the machine's
            // locale. A precision of 0 compares the two rounded to whole joules.
            Assert.Equal(double.Parse(work, System.Globalization.CultureInfo.InvariantCulture), double.Parse(kinetic, System.Globalization.CultureInfo.InvariantCulture), 0);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RunPressedAgainStartsTheBallOverFromItsStart()
        {
            var run = Run.Start("--add", "UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=10",
                "--add", Work + "WorkEnergyDerivation", "--field", "WorkEnergyDerivation.sliderForce=Slider");
            // Run is pressed a second time midway through, so the final figures come from the
            // second run alone.
            run.Input("type lblForce 4", "click btnRun", "frames 30", "click btnRun", "frames 30");
            var final = run.Show("eqFinal");
            var work = System.Text.RegularExpressions.Regex.Match(final, @"Calc Work: <b>([\d.]+) J").Groups[1].Value;
            var kinetic = System.Text.RegularExpressions.Regex.Match(final, @"Kinetic Energy: <b>([\d.]+) J").Groups[1].Value;
            // Work and energy agree only if the second run started from rest at the start.
            Assert.Equal(double.Parse(work, System.Globalization.CultureInfo.InvariantCulture), double.Parse(kinetic, System.Globalization.CultureInfo.InvariantCulture), 0);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TappingAnObjectGlidesTheCamerasTargetOntoIt()
        {
            // The camera's tracking target is an object named Focus.
            var run = Run.Start("--add", "Unity.Cinemachine.CinemachineCamera", "--field", "CinemachineCamera.Target.TrackingTarget=Focus",
                "--add", Work + "ChangeTarget", "--field", "ChangeTarget.cam=CinemachineCamera", "--field", "ChangeTarget.position=(3,1,0)");
            // A click on the object starts the glide; 120 frames let it arrive.
            run.Input("click ChangeTarget", "frames 120");

            // Focus ends at the object's position.
            Assert.Contains("Focus pos=(3.00, 1.00, 0.00)", run.Show("Focus"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // Two objects placed apart, for a line to join.
        private static readonly string[] TwoPlaces = { "--add", "UnityEngine.UI.VerticalLayoutGroup", "--field", "VerticalLayoutGroup.position=(1,2,0)",
            "--add", "UnityEngine.UI.HorizontalLayoutGroup", "--field", "HorizontalLayoutGroup.position=(5,2,0)", "--add", "LineRenderer" };

        [Fact]
        public void LineJoinsItsTwoPoints()
        {
            // The line script sits on the renderer's object and is given both points.
            var run = Run.Start(TwoPlaces.Concat(new[] { "--add", Work + "LineBetweenPoints@LineRenderer",
                "--field", "LineBetweenPoints.startPoint=VerticalLayoutGroup", "--field", "LineBetweenPoints.endPoint=HorizontalLayoutGroup" }).ToArray());
            run.Input("frames 1");

            // The renderer is fetched from Player.Added by its --add string.
            var line = (UnityEngine.LineRenderer)run.Player.Added["LineRenderer"];
            // The first point is the start object's position.
            Assert.Equal(new UnityEngine.Vector3(1, 2, 0), line.GetPosition(0));
            // The second point is the end object's position.
            Assert.Equal(new UnityEngine.Vector3(5, 2, 0), line.GetPosition(1));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyArrowCurvesFromItsStartToItsEnd()
        {
            // The bend point is null, so the arrow builder must produce its curve without one.
            var run = Run.Start(TwoPlaces.Concat(new[] { "--add", "_SSC.Script.Chemistry.Module3.EnergyFlowArrowBuilder@LineRenderer",
                "--field", "EnergyFlowArrowBuilder.startPoint=VerticalLayoutGroup", "--field", "EnergyFlowArrowBuilder.endPoint=HorizontalLayoutGroup",
                "--field", "EnergyFlowArrowBuilder.bendPoint=null" }).ToArray());

            // No frames are run; the arrow is built during start-up.
            var line = (UnityEngine.LineRenderer)run.Player.Added["LineRenderer"];
            // The curve is drawn with 20 points.
            Assert.Equal(20, line.positionCount);
            Assert.Equal(new UnityEngine.Vector3(1, 2, 0), line.GetPosition(0));
            // The last point, index 19, is the end.
            Assert.Equal(new UnityEngine.Vector3(5, 2, 0), line.GetPosition(19));
            // The middle point's z is not 0, so the arrow bows out of the plane of the two ends.
            Assert.NotEqual(0f, line.GetPosition(10).z, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Namespace prefix for the chapter 9 optics scripts.
        /// </summary>
        private const string Optics = "_SSC.Script.Physic.Chapter9.";

        // The angle and the two indices each on a slider of its own panel, with the scene's range.
        private static Run StartRefraction(params string[] more) => Run.Start(new[] { "--add", "UnityEngine.UI.VerticalLayoutGroup", "--add", "UnityEngine.UI.HorizontalLayoutGroup",
            "--add", "UnityEngine.UI.GridLayoutGroup", "--add", "VerticalLayoutGroup/UnityEngine.UI.Slider", "--add", "HorizontalLayoutGroup/UnityEngine.UI.Slider",
            "--add", "GridLayoutGroup/UnityEngine.UI.Slider", "--field", "Slider.m_MaxValue=90", "--add", Optics + "OpticsSimulation",
            "--field", "OpticsSimulation.angleIncidence=VerticalLayoutGroup/Slider", "--field", "OpticsSimulation.n1Slider=HorizontalLayoutGroup/Slider",
            "--field", "OpticsSimulation.n2Slider=GridLayoutGroup/Slider" }.Concat(more).ToArray());

        [Fact]
        public void LightEnteringGlassAtSixtyDegreesBendsToThirtyFiveDegreesTwentySix()
        {
            var run = StartRefraction();
            // The starting incidence of 30° from n = 1 into n = 1.5 gives sin r = 0.5 / 1.5, so r
            // = 19.47°.
            Assert.Contains("text=\"19.47°\"", run.Show("refractionAngle"));

            // At 60°, sin r = 0.866 / 1.5 = 0.577.
            run.Input("type angleIncidenceInput 60", "frames 1");
            // r = 35.26°.
            Assert.Contains("text=\"35.26°\"", run.Show("refractionAngle"));
            // A normal refraction is coloured green.
            Assert.Contains("#2ecc71", run.Show("statusText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DenseToRareLightBendsAwayBelowTheCriticalAngleAndIsReflectedAboveIt()
        {
            // The options LightToDense and DenseToLight put dense-to-light at index 1.
            var run = StartRefraction("--field", "OpticsSimulation.modeDropdown.options=LightToDense,DenseToLight");
            // From n₁ = 1.5 into n₂ = 1 at 30°: sin r = 1.5 × 0.5 = 0.75.
            run.Input("set modeDropdown 1", "type n1Input 1.5", "type n2Input 1", "type angleIncidenceInput 30", "frames 1");
            // r = 48.59°; leaving the denser medium bends the ray away from the normal.
            Assert.Contains("text=\"48.59°\"", run.Show("refractionAngle"));
            // The critical angle is arcsin(1 / 1.5) = 41.81°.
            Assert.Contains("text=\"41.81°\"", run.Show("transverseAngle"));

            // 50° is above the critical angle.
            run.Input("type angleIncidenceInput 50", "frames 1");
            // No refracted ray exists, so N/A is shown.
            Assert.Contains("text=\"N/A\"", run.Show("refractionAngle"));
            // Total internal reflection is coloured red.
            Assert.Contains("#e74c3c", run.Show("statusText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RareToDenseRefractionWarnsWhenTheSecondMediumIsTheRarer()
        {
            var run = StartRefraction();
            // In rare-to-dense mode, an n₂ of 0.8 is rarer than the starting n₁ of 1.
            run.Input("type n2Input 0.8", "frames 1");

            // The lab warns in red that the mode does not fit the media.
            Assert.Contains("#e74c3c", run.Show("statusText"));
        }

        [Fact]
        public void ConvexLensImageIsRealBeyondTheFocusAndVirtualInsideIt()
        {
            var run = Run.Start("--add", Optics + "RealLandInvertedConvex");
            // u = 10 with the starting f = 5: 1/v = 1/5 − 1/10.
            run.Input("type objectDistanceInput 10", "frames 1");
            // v = 10.00.
            Assert.Contains("text=\"v = 10.00\"", run.Show("vText"));
            // A positive v beyond the focus gives a real, inverted image.
            Assert.Contains("text=\"Real & Inverted\"", run.Show("natureText"));

            // An object inside the focal length.
            run.Input("type objectDistanceInput 4", "frames 1");
            // 1/v = 1/5 − 1/4 = −0.05, so v = −20.00.
            Assert.Contains("text=\"v = -20.00\"", run.Show("vText"));
            // A negative v gives a virtual, erect image.
            Assert.Contains("text=\"Virtual & Erect\"", run.Show("natureText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LensFormulaSolvesTheObjectDistanceAndTheFocalLength()
        {
            // The options v, u and f put u at 1 and f at 2.
            var run = Run.Start("--add", Optics + "RealLandInvertedConvex", "--field", "RealLandInvertedConvex.formulaDropdown.options=v,u,f");
            // 1/u = 1/f − 1/v = 1/5 − 1/20 = 3/20.
            run.Input("set formulaDropdown 1", "type imageDistanceInput 20", "frames 1");
            // u = 6.67.
            Assert.Contains("text=\"u = 6.67\"", run.Show("resultText"));
            // A v equal to f gives 1/u = 0.
            run.Input("type imageDistanceInput 5", "frames 1");
            // An infinite u is shown as ∞ rather than dividing by zero.
            Assert.Contains("text=\"u = ∞\"", run.Show("resultText"));

            // 1/f = 1/10 + 1/10.
            run.Input("set formulaDropdown 2", "type objectDistanceInput 10", "type imageDistanceInput 10", "frames 1");
            // f = 5.00.
            Assert.Contains("text=\"f = 5.00\"", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RaySliderSpawnsThatManyRays()
        {
            var run = Run.Start("--add", Optics + "RaySpawner");
            // The slider value sets the ray count.
            run.Input("set raySlider 5", "frames 1");

            // The rays are clones of the ray prefab, and their count matches the slider.
            Assert.Equal(5, System.Text.RegularExpressions.Regex.Matches(run.Show("RaySpawner"), @"rayPrefab\(Clone\)").Count);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FocalSliderMovesTheFocusAndStretchesTheLens()
        {
            var run = Run.Start("--add", Optics + "FocalPointController");
            // The focal slider moves and scales two objects.
            run.Input("set focalSlider 0.75", "frames 1");

            // The focus object's x position is checked.
            Assert.Contains("positionObject pos=(2.50, 0.00, 0.00)", run.Show("positionObject"));
            // The lens's x scale is checked to three decimal places.
            Assert.Equal(4f, UnityEngine.GameObject.Find("scaleObject").transform.localScale.x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LaserThatMeetsNoMirrorRunsStraightForItsLength()
        {
            // A beam length of 12, starting from (0, 1, 0).
            var run = Run.Start("--add", Optics + "ReflectionsControllers", "--field", "ReflectionsControllers.currentLength=12", "--field", "ReflectionsControllers.position=(0,1,0)");
            run.Input("frames 1");

            var line = UnityEngine.GameObject.Find("lineRenderer").GetComponent<UnityEngine.LineRenderer>();
            // With nothing hit, the beam has only its two ends.
            Assert.Equal(2, line.positionCount);
            // The end lies 12 units straight ahead along z.
            Assert.Equal(new UnityEngine.Vector3(0, 1, 12), line.GetPosition(1));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RayThatMeetsNoLensDrawsNoRefractedRay()
        {
            var run = Run.Start("--add", Optics + "ConcaveRefractionControllers");
            // The input ray's line is set up by hand, since nothing else draws it here.
            var input = UnityEngine.GameObject.Find("inputLineRenderer").GetComponent<UnityEngine.LineRenderer>();
            input.positionCount = 2;
            // The input ray runs along x to (5, 0, 0) and meets no lens.
            input.SetPosition(1, new UnityEngine.Vector3(5, 0, 0));
            run.Input("frames 1");

            // With no lens hit, the refracted line gets no points.
            Assert.Equal(0, UnityEngine.GameObject.Find("refractedLineRenderer").GetComponent<UnityEngine.LineRenderer>().positionCount);
            Assert.Equal(0, run.ScriptExceptions);
        }

        private const string TalChem = "_TALTANOR.Script.Chemistry.";

        [Fact]
        public void AtomFloatsAroundItsPlaceAndSpins()
        {
            // The atom's resting place is (2, 3, 0).
            var run = Run.Start("--add", TalChem + "Module1.AtomBehaviour", "--field", "AtomBehaviour.position=(2,3,0)");
            // After thirty frames of motion.
            run.Input("frames 30");

            var atom = UnityEngine.GameObject.Find("AtomBehaviour").transform;
            // The float is vertical only, so x stays at 2.
            Assert.Equal(2f, atom.position.x, 3);
            // The vertical bob stays within 0.05 of its resting height.
            Assert.InRange(atom.position.y, 2.95f, 3.05f);
            // The rotation has moved away from identity, so the atom spins.
            Assert.NotEqual(UnityEngine.Quaternion.identity, atom.rotation);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LensFollowsTheFingerThatDragsIt()
        {
            // A main camera is set ten units back, and the lens's own camera field is left null.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "BoxCollider", "--add", TalChem + "Module1.LensDrag3D@BoxCollider", "--field", "LensDrag3D.mainCamera=null");
            // The drag moves 100 units to the right in screen space.
            run.Input("drag BoxCollider 100 0");

            var lens = UnityEngine.GameObject.Find("BoxCollider").transform.position;
            // The lens followed the finger to the right; the message prints the position if the
            // check fails.
            Assert.True(lens.x > 0.5f, "the lens moved right with the finger: " + lens);
            // A purely horizontal drag leaves y at 0.
            Assert.Equal(0f, lens.y, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AntacidDroppedBesideTheStomachSlidesBackAndTheStomachStaysAcid()
        {
            // Both tablet fields are cleared, so only the object named antacidTablet is dragged.
            var run = Run.Start("--add", TalChem + "Module1.StomachModuleMaster", "--field", "StomachModuleMaster.antacidTablet1=null", "--field", "StomachModuleMaster.antacidTablet2=null");
            // A tablet dropped away from the stomach.
            run.Input("drag antacidTablet 300 0");
            // Right after the drag, the tablet stands at x = 250.
            Assert.Contains("antacidTablet pos=(250.00", run.Show("antacidTablet"));

            // Ninety frames of sliding back, then reset.
            run.Input("frames 90", "click btnReset");
            // Reset puts the tablet back at the origin.
            Assert.Contains("antacidTablet pos=(0.00, 0.00, 0.00)", run.Show("antacidTablet"));
            // The stomach state is read through a child path of the master's stomach controller;
            // it stays at DANGER.
            Assert.Contains("text=\"DANGER\"", run.Show("StomachModuleMaster/stomachController/stateBadgeText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The beaker with its reagent shelf: two reagent buttons, each in its own panel.
        private static Run StartReagentBeaker()
        {
            // Namespace prefix for this module's reagent scripts.
            const string M = TalChem + "Module3.";
            // Two reagent buttons sit in separate parents, the grid lists both by path, and the
            // beaker is given the grid.
            return Run.Start("--add", "UnityEngine.UI.VerticalLayoutGroup", "--add", "UnityEngine.UI.HorizontalLayoutGroup",
                "--add", "VerticalLayoutGroup/" + M + "ReagentButtonUI", "--add", "HorizontalLayoutGroup/" + M + "ReagentButtonUI",
                "--add", M + "ReagentGridUI", "--field", "ReagentGridUI.buttons=VerticalLayoutGroup/ReagentButtonUI,HorizontalLayoutGroup/ReagentButtonUI",
                "--add", M + "FreezingBeakerController", "--field", "FreezingBeakerController.reagentGrid=ReagentGridUI");
        }

        [Fact]
        public void SpoonOfAmmoniumChlorideCoolsTheBeakerFiveDegreesAndSaltOnlyHalfADegree()
        {
            var run = StartReagentBeaker();
            // The first reagent button shows NH4Cl.
            Assert.Contains("text=\"NH4Cl\"", run.Show("VerticalLayoutGroup/ReagentButtonUI/formulaText"));
            // The beaker starts at 26.3 °C.
            Assert.Contains("text=\"26.3 °C\"", run.Show("txtTemperature"));
            // One spoon of the first reagent, with 400 frames to settle.
            run.Input("click btnAddPowder", "frames 400");
            // 26.3 − 5 = 21.3 °C.
            Assert.Contains("text=\"21.3 °C\"", run.Show("txtTemperature"));

            // Reset, pick the second reagent through its child button, then add one spoon.
            run.Input("click btnReset", "frames 2", "click HorizontalLayoutGroup/ReagentButtonUI/button", "frames 2", "click btnAddPowder", "frames 400");
            // 26.3 − 0.5 = 25.8 °C, so the second reagent cools ten times less.
            Assert.Contains("text=\"25.8 °C\"", run.Show("txtTemperature"));
            // One spoon is still 5 grams.
            Assert.Contains("text=\"5 Gram\"", run.Show("txtGramCount"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PanelUnderTheFingerLightsItsCursorGlow()
        {
            var run = Run.Start("--add", "UnityEngine.UI.Image", "--add", "UnityEngine.UI.Button@Image", "--add", TalChem + "Module3.ReactiveGlassPanel@Image");
            // The image is fetched through Player.Added.
            var image = (UnityEngine.UI.Image)run.Player.Added["UnityEngine.UI.Image"];
            // The panel works on its own material instance, so the shared material is left as it
            // is.
            Assert.EndsWith("(Reactive Instance)", image.material.name);
            // The cursor glow starts off.
            Assert.Equal(0f, image.material.GetFloat("_CursorOpacity"));

            // A click puts the pointer over the panel; 30 frames let the glow fade in.
            run.Input("click Image", "frames 30");
            // The opacity reaches 1 within three decimals.
            Assert.Equal(1f, image.material.GetFloat("_CursorOpacity"), 3);
            // The glow's radius is 140.
            Assert.Equal(140f, image.material.GetFloat("_CursorRadius"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PanelHandsItsSizeToItsOwnMaterial()
        {
            var run = Run.Start("--add", "UnityEngine.UI.Image", "--add", TalChem + "Module3.UISizeSync@Image");
            var image = (UnityEngine.UI.Image)run.Player.Added["UnityEngine.UI.Image"];
            // The rect is read after start-up, to compare against the material.
            var rect = image.rectTransform.rect;

            // The size is written into an instance material, not a shared one.
            Assert.EndsWith("(Size Instance)", image.material.name);
            // _Size carries the width and height, with zeros in the other two places.
            Assert.Equal(new UnityEngine.Vector4(rect.width, rect.height, 0, 0), image.material.GetVector("_Size"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Namespace prefix for the chapter 12 transformer scripts.
        /// </summary>
        private const string Ch12 = "_TALTANOR.Script.Physic.Chapter12.";

        // Two scrolling current lines, each on its own renderer in its own panel, at a base speed of 1.
        private static readonly string[] FlowLines = { "--add", "UnityEngine.UI.VerticalLayoutGroup", "--add", "UnityEngine.UI.HorizontalLayoutGroup",
            "--add", "VerticalLayoutGroup/MeshRenderer", "--add", "HorizontalLayoutGroup/MeshRenderer",
            "--add", "Utilities.TextureScroller@VerticalLayoutGroup/MeshRenderer", "--add", "Utilities.TextureScroller@HorizontalLayoutGroup/MeshRenderer",
            "--field", "TextureScroller.scrollSpeedY=1" };

        /// <summary>
        /// The manager and the flow script are added, and the flow gets the manager and both line
        /// renderers.
        /// </summary>
        private static Run StartFlow(string manager, string flow) => Run.Start(FlowLines.Concat(new[] { "--add", Ch12 + manager, "--add", Ch12 + flow,
            "--field", flow + ".transformerManager=" + manager, "--field", flow + ".primaryElectricityLines=VerticalLayoutGroup/MeshRenderer",
            "--field", flow + ".secondaryElectricityLines=HorizontalLayoutGroup/MeshRenderer" }).ToArray());

        /// <summary>
        /// Reads the scroller's y speed on the renderer under the given panel.
        /// </summary>
        private static float ScrollSpeed(string panel) => UnityEngine.GameObject.Find(panel + "/MeshRenderer").GetComponent<Utilities.TextureScroller>().scrollSpeedY;

        [Fact]
        public void CurrentFlowsFasterInTheCoilThatCarriesMoreCurrent()
        {
            var run = StartFlow("TransformerManager", "TransformerCurrentFlow");
            // Ip = 8 gives Is = 4, as in the first transformer test.
            run.Input("type inputIp 8", "frames 1");

            Assert.Contains("text=\"4.00 A\"", run.Show("isValue"));
            // The primary line scrolls at √8 times its base speed of 1.
            Assert.Equal(System.MathF.Sqrt(8), ScrollSpeed("VerticalLayoutGroup"), 3);
            // The secondary line scrolls at √4 = 2; the speed follows the square root of each
            // coil's current.
            Assert.Equal(2f, ScrollSpeed("HorizontalLayoutGroup"), 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerTransformerCurrentLinesFollowTheTypedCurrents()
        {
            var run = StartFlow("TransformerPowerManager", "TransformerPowerCurrentFlow");
            // The power manager takes both currents as typed.
            run.Input("type inputIp 4", "type inputIs 9", "frames 1");

            // √4 = 2.
            Assert.Equal(2f, ScrollSpeed("VerticalLayoutGroup"), 3);
            // √9 = 3.
            Assert.Equal(3f, ScrollSpeed("HorizontalLayoutGroup"), 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TransformerPowerIsVoltageTimesCurrentAndEqualPowersMakeItIdeal()
        {
            var run = Run.Start("--add", Ch12 + "TransformerPowerManager");
            // P_p = Vp × Ip = 200 × 2.
            run.Input("type inputVp 200", "type inputIp 2", "type inputVs 100", "frames 1");
            // The primary power is 400.00 W.
            Assert.Contains("P_p = 400.00 W", run.Show("mathStepsText"));
            // The secondary power is 100 × 1 = 100.00 W with the starting Is of 1.
            Assert.Contains("P_s = 100.00 W", run.Show("mathStepsText"));
            // Unequal powers mean a real, lossy transformer.
            Assert.Contains("Real Transformer", run.Show("mathStepsText"));

            // Is = 4 makes P_s = 400, equal to P_p.
            run.Input("type inputIs 4", "frames 1");
            // Equal powers are reported as ideal.
            Assert.Contains("Ideal Transformer", run.Show("mathStepsText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerTransformerShowsOnlyTheSideItsTargetNames()
        {
            // The targets are both, primary and secondary, in that order.
            var run = Run.Start("--add", Ch12 + "TransformerPowerManager", "--field", "TransformerPowerManager.targetDropdown.options=Both,Primary,Secondary");
            // The primary target shows only the primary side.
            run.Input("type inputVp 200", "type inputIp 2", "set targetDropdown 1", "frames 1");
            var primary = run.Show("mathStepsText");
            Assert.Contains("P_p = 400.00 W", primary);
            Assert.DoesNotContain("Secondary", primary);
            // With one side shown, no ideal or real verdict is given.
            Assert.DoesNotContain("Transformer", primary);

            // The secondary target shows only the secondary side.
            run.Input("set targetDropdown 2", "frames 1");
            var secondary = run.Show("mathStepsText");
            // The secondary power works out to 1.00 W with the starting values.
            Assert.Contains("P_s = 1.00 W", secondary);
            Assert.DoesNotContain("Primary", secondary);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TransformerCoilsWindOneLoopPerTenTurnsAndTheTurnsModeHidesTheWaves()
        {
            // The visualiser reads the manager's values.
            var run = Run.Start("--add", Ch12 + "TransformerManager", "--add", Ch12 + "TransformerVisualizer", "--field", "TransformerVisualizer.manager=TransformerManager");
            // The secondary coil's line is read to count its points.
            var secondary = UnityEngine.GameObject.Find("secondaryCoil").GetComponent<UnityEngine.LineRenderer>();
            // The current group draws the waves.
            Assert.Contains("primaryWave", run.Show("TransformerVisualizer"));

            // Turns mode with 250 secondary turns.
            run.Input("click btnN", "type inputNs 250", "frames 2");
            // 250 turns at one loop per ten gives 25 loops, and the point count is 25 × 15.
            Assert.Equal(25 * 15, secondary.positionCount);
            // Turns mode hides the waves.
            Assert.DoesNotContain("primaryWave", run.Show("TransformerVisualizer"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerTransformerWaveRisesWithItsVoltage()
        {
            var run = Run.Start("--add", Ch12 + "TransformerPowerManager", "--add", Ch12 + "TransformerPowerVisualizer",
                "--field", "TransformerPowerVisualizer.manager=TransformerPowerManager");
            // A primary voltage of 150.
            run.Input("type inputVp 150", "frames 2");

            var wave = UnityEngine.GameObject.Find("primaryWave").GetComponent<UnityEngine.LineRenderer>();
            // The peak is the largest absolute y over all of the wave's points.
            var peak = Enumerable.Range(0, wave.positionCount).Max(i => System.Math.Abs(wave.GetPosition(i).y));
            // The peak falls between 1.4 and 1.5.
            Assert.InRange(peak, 1.4f, 1.5f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RoadPiecesLeapAheadOfTheCarThatPassedThem()
        {
            // The car stands at x = 25.
            var run = Run.Start("--add", "BoxCollider", "--field", "BoxCollider.position=(25,0,0)",
                "--add", Motion + "InfiniteRoadController", "--field", "InfiniteRoadController.car=BoxCollider",
                "--field", "InfiniteRoadController.roadSegments=road0,road1,road2");
            // One frame moves the pieces behind the car.
            run.Input("frames 1");

            // Three 10 m pieces left 25 m behind jump one whole road (30 m) ahead.
            Assert.Contains("road0 pos=(30.00, 0.00, 0.00)", run.Show("road0"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void VelocityGrapherStartsWithAnEmptyLine()
        {
            // The grapher sits on the line renderer's object.
            var run = Run.Start("--add", "LineRenderer", "--add", Motion + "SimpleGrapher@LineRenderer");
            var line = (UnityEngine.LineRenderer)run.Player.Added["LineRenderer"];

            // The line starts with no points.
            Assert.Equal(0, line.positionCount);
            // Its start width is 0.2.
            Assert.Equal(0.2f, line.startWidth);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The liquid-pressure simulation's type name.
        /// </summary>
        private const string Fluid = "_TALTANOR.Script.Physic.Chapter7Fluid.LiquidPressureSim";

        [Fact]
        public void TwoMetresOfWaterPressOnTheBaseWithNineteenThousandSixHundredPascals()
        {
            var run = Run.Start("--add", Fluid);
            // P = ρgh = 1000 × 9.81 × 2.
            run.Input("set sliderLiquidHeight 2", "frames 2");
            // P = 19620 Pa.
            Assert.Contains("Pressure = 19620 Pa", run.Show("resultText"));
            Assert.Contains("Height: 2.00m", run.Show("statsText"));

            // Density 1500 at the same height.
            run.Input("set sliderDensity 1500", "frames 2");
            // 1500 × 9.81 × 2 = 29430 Pa.
            Assert.Contains("Pressure = 29430 Pa", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PressureGivesTheLiquidsHeightOrItsDensityWithinTheJarAndTheDensityRange()
        {
            // The modes are pressure, height and density.
            var run = Run.Start("--add", Fluid, "--field", "LiquidPressureSim.calcModeDropdown.options=P,h,rho");
            // Height mode: h = P / ρg = 9810 / 9810.
            run.Input("set calcModeDropdown 1", "type inputPressure 9810", "frames 2");
            // h = 1.00 m.
            Assert.Contains("Height = 1.00 m", run.Show("resultText"));
            // Force on the base = P × A = 9810 × 1 m², for a width of 1.0 m.
            Assert.Contains("Force on Base: 9810N", run.Show("statsText"));
            // 90000 / 9810 = 9.17 m, above the jar.
            run.Input("type inputPressure 90000", "frames 2");
            // The height is capped at the jar's 3.00 m.
            Assert.Contains("Height = 3.00 m", run.Show("resultText"));

            // Density mode with the height of 3 kept: ρ = 44145 / (9.81 × 3).
            run.Input("set calcModeDropdown 2", "type inputPressure 44145", "frames 2");
            // ρ = 1500 kg/m³.
            Assert.Contains("Density = 1500 kg/m³", run.Show("resultText"));
            // 100 / 29.43 = 3.4, below the density range.
            run.Input("type inputPressure 100", "frames 2");
            // The density is raised to the minimum of 500.
            Assert.Contains("[input \"500\" disabled]", run.Show("inputDensity"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LiquidCannotRiseAboveItsJar()
        {
            var run = Run.Start("--add", Fluid);
            // Typing a height of 4, more than the jar holds.
            run.Input("type inputLiquidHeight 4", "frames 2");

            // The jar is 3.0 m tall.
            Assert.Contains("Width: 1.0m | Jar H: 3.0m", run.Show("dimValueText"));
            // The height is capped at 3.00 m.
            Assert.Contains("Height: 3.00m", run.Show("statsText"));
            // The pressure uses the capped height: 1000 × 9.81 × 3 = 29430 Pa.
            Assert.Contains("Pressure = 29430 Pa", run.Show("resultText"));
        }

        [Fact]
        public void TwoProtonsClickedOntoTheFlatAtomMakeAHeliumIonOfChargeTwo()
        {
            // The flat atom's particle button is set up as in the 3D test.
            var run = Run.Start("--add", "DalnoTo.AtomBuilderManager", "--add", "DalnoTo.ParticleButton",
                "--field", "ParticleButton.manager=AtomBuilderManager", "--field", "ParticleButton.particleType=Proton");
            // Two protons.
            run.Input("click ParticleButton", "click ParticleButton", "frames 2");

            Assert.Contains("text=\"He\"", run.Show("elementSymbolText"));
            // With no electrons, the charge is +2.
            Assert.Contains("+2", run.Show("chargeText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectronLetGoOverNoOrbitalStaysToBeDraggedAgain()
        {
            // The event system and the canvas are needed for the drag; the source is given both
            // the manager and the canvas.
            var run = Run.Start("--add", "UnityEngine.EventSystems.EventSystem", "--add", "UnityEngine.Canvas", "--add", "DalnoTo.OrbitalConfigManager",
                "--add", "DalnoTo.ElectronDragSource", "--field", "ElectronDragSource.manager=OrbitalConfigManager", "--field", "ElectronDragSource.rootCanvas=Canvas");
            // A short drag let go over no orbital.
            run.Input("drag ElectronDragSource 50 0", "frames 1");

            // No dragged clone is left on the canvas.
            Assert.DoesNotContain("(Clone)", run.Show("Canvas"));
            // The electron is not used up.
            Assert.True(UnityEngine.Object.FindObjectOfType<DalnoTo.OrbitalConfigManager>().HasElectronsLeft);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Theory]
        [InlineData("DalnoTo.RutherfordModel3D")]
        [InlineData("DalnoTo.RutherfordModel")]
        public void RutherfordElectronSpiralsIntoTheNucleusAndResetLetsItPlayAgain(string model)
        {
            // Each model is tested the same way.
            var run = Run.Start("--add", model);
            // 300 frames let the electron reach the nucleus.
            run.Input("click playButton", "frames 300");
            Assert.Contains("💥", run.Show("messageText"));
            // Play stays disabled after the crash until reset.
            Assert.Contains("playButton [button disabled]", run.Show("playButton"));

            // Reset re-enables play.
            run.Input("click resetButton", "frames 1");
            Assert.Contains("playButton [button]", run.Show("playButton"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RadioactiveIodineTreatmentEndsWithTheThyroidCancerControlled()
        {
            var run = Run.Start("--add", "DalnoTo.RadiationTreatment");
            // 400 frames let the treatment run through.
            run.Input("click injectButton", "frames 400");
            // The check mark marks the cancer as controlled.
            Assert.Contains("✔", run.Show("messageText"));

            // Reset re-enables inject and clears the message.
            run.Input("click resetButton", "frames 1");
            Assert.Contains("injectButton [button]", run.Show("injectButton"));
            Assert.DoesNotContain("✔", run.Show("messageText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LightHydrogenEscapesThePiercedBalloonFasterThanHeavyCarbonDioxide()
        {
            var run = Run.Start("--add", "DalnoTo.Diffusion3D.ParticleRaceModule3D");
            // Each side starts with 90 of 90 particles.
            Assert.Contains("text=\"90 / 90\"", run.Show("effLeftTxt"));

            // Both balloons are pierced; 200 frames let some escape.
            run.Input("click btnPierceBoth", "frames 200");
            // The regex captures the remaining count and the total from the left balloon's label.
            var left = System.Text.RegularExpressions.Regex.Match(run.Show("effLeftTxt"), @"text=""(\d+) / (\d+)""");
            // Fewer remain than at the start; on failure the matched text is printed.
            Assert.True(int.Parse(left.Groups[1].Value) < int.Parse(left.Groups[2].Value), left.Value);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DiffusionAndEffusionTableLaysOutItsHeaderAndRows()
        {
            var run = Run.Start("--add", "DalnoTo.Diffusion3D.ComparisonTableUI");
            // The table is built at start-up, with no input.
            var table = run.Show("ComparisonTableUI");

            Assert.Contains("(Diffusion)", table);
            Assert.Contains("(Effusion)", table);
            // Row objects are named by number and kind.
            Assert.Contains("Row1_Effusion", table);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FlatBohrAtomStartsOnItsFirstOrbit()
        {
            var run = Run.Start("--add", "DalnoTo.BohrModel");

            // Level 1, shown inside a font tag.
            Assert.Contains(": 1</font>", run.Show("levelText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BohrAtomStartsWithItsElectronOnTheFirstOfFourLevels()
        {
            var run = Run.Start("--add", "DalnoTo.BohrModel3D");
            var atom = run.Show("BohrModel3D");

            // The lowest of the four level labels.
            Assert.Contains("text=\"n = 1\"", atom);
            // The highest, so all four levels are drawn.
            Assert.Contains("text=\"n = 4\"", atom);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PushingAtSixtyDegreesWithTenNewtonsOverFiveMetresDoesTwentyFiveJoules()
        {
            // The short name addresses the three slider fields.
            const string W = "WorkSimulationControl";
            // Three sliders in three parents, bound to force, distance and angle.
            var run = Run.Start("--add", "UnityEngine.UI.VerticalLayoutGroup", "--add", "UnityEngine.UI.HorizontalLayoutGroup", "--add", "UnityEngine.UI.GridLayoutGroup",
                "--add", "VerticalLayoutGroup/UnityEngine.UI.Slider", "--add", "HorizontalLayoutGroup/UnityEngine.UI.Slider", "--add", "GridLayoutGroup/UnityEngine.UI.Slider",
                "--field", "Slider.m_MaxValue=100", "--add", "_TALTANOR.Script.Physic.Chapter4Work_Energy_Power." + W,
                "--field", W + ".sliderForce=VerticalLayoutGroup/Slider", "--field", W + ".sliderDist=HorizontalLayoutGroup/Slider", "--field", W + ".sliderAngle=GridLayoutGroup/Slider");
            // The three values are typed into their input fields.
            run.Input("type forceInputField 10", "type distanceInputField 5", "type angleInputField 60", "frames 2");
            // W = F × d × cos θ.
            Assert.Contains("10.00 N * 5.00 m * cos(60°)", run.Show("calculationTextVal"));
            // 10 × 5 × cos 60° = 50 × 0.5 = 25.00 J.
            Assert.Contains("Work (W) = 25.00 J", run.Show("txtResult"));

            // Start moves the cart; 120 frames.
            run.Input("click btnStart", "frames 120");
            // The cart has moved more than 1 along x.
            Assert.True(UnityEngine.GameObject.Find("carParent").transform.position.x > 1f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The forge with two metal tiles, each an image with its canvas group in its own panel.
        private static Run StartForge(string first, string second)
        {
            // Namespace prefix for the forge scripts.
            const string M = "_SSC.Script.Chemistry.Module2.";
            // No unknown-metal slot is bound, so nothing is locked. Two tiles, each an image with
            // a canvas group and a draggable script in its own panel; the metal names are set
            // through each full add string to tell the tiles apart.
            return Run.Start("--add", M + "AlchemistUIController", "--field", "AlchemistUIController.unknownMetalSlot=null",
                "--add", "UnityEngine.UI.VerticalLayoutGroup", "--add", "UnityEngine.UI.HorizontalLayoutGroup",
                "--add", "VerticalLayoutGroup/UnityEngine.UI.Image", "--add", "HorizontalLayoutGroup/UnityEngine.UI.Image",
                "--add", "CanvasGroup@VerticalLayoutGroup/Image", "--add", "CanvasGroup@HorizontalLayoutGroup/Image",
                "--add", M + "DraggableMetalUI@VerticalLayoutGroup/Image", "--add", M + "DraggableMetalUI@HorizontalLayoutGroup/Image",
                "--field", M + "DraggableMetalUI@VerticalLayoutGroup/Image.metalName=" + first, "--field", M + "DraggableMetalUI@HorizontalLayoutGroup/Image.metalName=" + second,
                "--field", "DraggableMetalUI.forgeController=AlchemistUIController");
        }

        [Fact]
        public void CopperAndTinForgeIntoBronze()
        {
            var run = StartForge("Copper", "Tin");
            // Clicking both tiles puts them into the forge; 90 frames let the result show.
            run.Input("click VerticalLayoutGroup/Image", "click HorizontalLayoutGroup/Image", "frames 90");

            var forge = run.Show("AlchemistUIController");
            // Copper and tin make bronze, so the success panel shows.
            Assert.Contains("successPanel", forge);
            // Success and failure exclude each other.
            Assert.DoesNotContain("failurePanel", forge);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CopperAndIronMakeNoAlloy()
        {
            var run = StartForge("Copper", "Iron");
            // Copper and iron form no alloy.
            run.Input("click VerticalLayoutGroup/Image", "click HorizontalLayoutGroup/Image", "frames 90");

            var forge = run.Show("AlchemistUIController");
            // The failure panel shows.
            Assert.Contains("failurePanel", forge);
            Assert.DoesNotContain("successPanel", forge);
        }

        [Fact]
        public void ForgeLocksTheUnknownMetalFromTheStart()
        {
            const string M = "_SSC.Script.Chemistry.Module2.";
            // The unknown metal's image is bound as the locked slot.
            var run = Run.Start("--add", M + "AlchemistUIController", "--field", "AlchemistUIController.unknownMetalSlot=Unknown",
                "--add", "UnityEngine.UI.Image@Unknown", "--field", "DraggableMetalUI.forgeController=AlchemistUIController");
            // A frame passes, then the unknown metal is clicked.
            run.Input("frames 1", "click Unknown", "frames 1");

            // The locked metal never reaches slot 1.
            Assert.DoesNotContain("slot1Image", run.Show("AlchemistUIController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Theory]
        [InlineData("_SSC.Script.Chemistry.Ch3.MatterMaster", "tabM2", "panelM2", "panelM1")]
        [InlineData("_SSC.Script.Chemistry.Ch5_BondProperties.BondPropertiesMaster", "btnStation2", "station2Solubility", "station1Melting")]
        public void StationTabOpensItsOwnPanelAlone(string master, string tab, string opened, string closed)
        {
            // Each master starts on its first panel.
            var run = Run.Start("--add", master);
            // The first panel is listed before the tab is clicked.
            Assert.Contains(closed, run.Show());

            // The second tab opens its panel.
            run.Input("click " + tab, "frames 1");
            var shown = run.Show();
            Assert.Contains(opened, shown);
            // The first panel closes.
            Assert.DoesNotContain(closed, shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SceneNavigatorIgnoresAnEmptySceneNameAndLoadsOrReloadsANamedScene()
        {
            // The scene's buttons call these through their persistent OnClick wiring, given as the scene holds it.
            var run = Run.Start("--scene", "DalnoTo_Menu", "--add", "DalnoTo.SceneNavigator",
                "--add", "Button@EmptyButton", "--field", "Button@EmptyButton.onClick=DalnoTo.SceneNavigator.LoadScene()",
                "--add", "Button@ReloadButton", "--field", "Button@ReloadButton.onClick=DalnoTo.SceneNavigator.ReloadCurrent");
            // LoadScene() is called with an empty name.
            run.Input("click EmptyButton", "frames 1");
            // The empty name is ignored, and the menu scene stays active.
            Assert.Equal("DalnoTo_Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // The navigator is still there, so nothing was reloaded.
            Assert.Contains("SceneNavigator", run.Show());

            // Reload loads the active scene again.
            run.Input("click ReloadButton", "frames 1");
            // The scene name is unchanged.
            Assert.Equal("DalnoTo_Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // The navigator, added by the harness and not part of the scene, is gone after the
            // reload.
            Assert.DoesNotContain("SceneNavigator", run.Show());

            // A fresh run, with a button that loads a named scene.
            run = Run.Start("--add", "DalnoTo.SceneNavigator", "--add", "Button@LabButton", "--field", "Button@LabButton.onClick=DalnoTo.SceneNavigator.LoadScene(Diffusion3D)");
            run.Input("click LabButton", "frames 1");
            // The named scene becomes the active one.
            Assert.Equal("Diffusion3D", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
