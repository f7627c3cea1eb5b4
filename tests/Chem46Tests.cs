/*
 * End-to-end tests for five chemistry labs: valency, ions and bonding from chapter 5, the mole
 * from chapter 6 and the periodic table from chapter 4. Each test builds a Run through a small
 * helper that names the lab type and sets its part field. It then feeds the run a script of
 * frames, click, set and type commands, where buttons are addressed by path and a #n index, and
 * the first script of every test opens with 'frames 2'. Asserts read the text Show returns for a
 * named object path and match formulas, digits, colour tags and sub and sup markup, or compare
 * readings taken before and after an action. Most tests end by checking that ScriptExceptions is
 * 0.
 */
using Xunit;

namespace Tests
{
    // Part 6 (chem-4-6): the chapter 5 valency lab, one topic a job (part 0 to 3).
    // Its texts pass through the app's Bengali font encoding, so asserts read the formula,
    // digits and markup that stay plain.
    public class Chem46Tests
    {
        /// <summary>
        /// Passes the lab type with --add and sets its part field with --field, so a run opens
        /// straight on the chosen topic.
        /// </summary>
        static Run Valency(int part) => Run.Start("--add", "TorsaTra._SSC.Chemistry.Ch5.Valency.ValencyLab",
            "--field", "ValencyLab.part=" + part);

        /// <summary>
        /// Potassium's shells hold 2, 8, 8, 1, so its M shell shows 8; after one count click and
        /// one valency click the panel must show that 8 and the bold encoded note text exactly
        /// twice.
        /// </summary>
        [Fact]
        public void ValenceElectronsOfPotassiumAreOneAndItsValencyOne()
        {
            var run = Valency(0);
            run.Input("frames 2", "click \"Count Buttons/Button#1\"", "click \"Valency Buttons/Button#2\"", "frames 1");

            var panel = run.Show("Valence Panel");
            Assert.Contains(", M </font>8", panel);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(panel, "Note text=\"<b>wVK").Count);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Chlorine's shells are 2, 8, 7, so choosing the eighth count button is wrong and the
        /// panel must then show the 7 in bold.
        /// </summary>
        [Fact]
        public void AWrongCountForChlorineRevealsSeven()
        {
            var run = Valency(0);
            run.Input("frames 2", "click \"Element Buttons/Button#17\"", "click \"Count Buttons/Button#8\"", "frames 1");

            Assert.Contains(" </font>7|</b>", run.Show("Valence Panel"));
        }

        /// <summary>
        /// A valency click made before the shell count is answered must leave the panel text
        /// exactly as it was read after start-up.
        /// </summary>
        [Fact]
        public void ValencyQuestionWaitsForTheShellAnswer()
        {
            var run = Valency(0);
            run.Input("frames 2");
            string before = run.Show("Valence Panel");

            run.Input("click \"Valency Buttons/Button#2\"", "frames 1");

            Assert.Equal(before, run.Show("Valence Panel"));
        }

        /// <summary>
        /// Iron has three hands here, and FeCl2 uses two of them, one for each Cl, so the meters
        /// must read 3, 2 and 1 in that order; the two Ask Card clicks and 60 frames come before
        /// the second answer.
        /// </summary>
        [Fact]
        public void IronTwoChlorideUsesTwoOfThreeHandsLeavingOneLatent()
        {
            var run = Valency(1);
            run.Input("frames 2", "click \"Answer Buttons/Button#3\"", "click \"Ask Card/Button\"", "click \"Ask Card/Button\"",
                "frames 60", "click \"Answer Buttons/Button#2\"", "frames 1");

            string model = run.Show("Hand Model");
            Assert.Contains("Hand 3", model);
            Assert.Contains("Cl 2", model);
            string meters = run.Show("Valency Meters");
            Assert.Matches("Value text=\"3\"[\\s\\S]*Value text=\"2\"[\\s\\S]*Value text=\"1\"", meters);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Per the test name, the second answer is a wrong guess, so no Cl joins the model and the
        /// meter keeps a question mark.
        /// </summary>
        [Fact]
        public void AWrongValencyGuessAttachesNoPartner()
        {
            var run = Valency(1);
            run.Input("frames 2", "click \"Answer Buttons/Button#2\"", "click \"Ask Card/Button\"", "frames 30");

            Assert.DoesNotContain("Cl 1", run.Show("Hand Model"));
            Assert.Contains(">?</font>", run.Show("Valency Meters"));
        }

        /// <summary>
        /// Sulfate (SO4) has valency 2 and ammonium (NH4) has 1; the first answer gives the encoded
        /// note, and after the first radical button the note shows a bold 1.
        /// </summary>
        [Fact]
        public void SulfateHasValencyTwoAndAmmoniumOne()
        {
            var run = Valency(2);
            run.Input("frames 2", "click \"Answer Buttons/Button#2\"", "frames 1");
            Assert.Contains("Note text=\"<b>wVK", run.Show("Note Card"));

            run.Input("click \"Radical Buttons/Button#1\"", "click \"Answer Buttons/Button#3\"", "frames 1");
            Assert.Contains(" </font>1|</b>", run.Show("Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Al has valency 3 and SO4 has 2, so crossing gives Al2(SO4)3, with 2 × 3 = 3 × 2 = 6 on
        /// each side. The first check shows Al's count of 1 and a × 3 factor in the note. One press
        /// of the second stepper button and two of the fourth then raise the counts to 2 and 3.
        /// </summary>
        [Fact]
        public void AluminiumSulfateIsBuiltByCrossingValencies()
        {
            var run = Valency(3);
            run.Input("frames 2", "click \"Build Mode/Mode Row/Button\"", "frames 1");
            string note = run.Show("Build Mode/Note Card");
            Assert.Contains(" Al: </font>1", note);
            Assert.Contains(" × </font>3", note);

            run.Input("click \"Stepper/Button#2\"", "click \"Stepper/Button#4\"", "click \"Stepper/Button#4\"",
                "click \"Build Mode/Mode Row/Button\"", "frames 1");
            Assert.Contains("= Al<sub>2</sub>(SO<sub>4</sub>)<sub>3</sub>", run.Show("Preview"));
            Assert.Contains("! Al<sub>2</sub>(SO<sub>4</sub>)<sub>3</sub></b>", run.Show("Build Mode/Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Mg and O both have valency 2, so counts of 2 and 2 balance (2 × 2 = 4 on each side) but
        /// share a factor of 2. The preview shows Mg2O2, the note shows the total 4, and the
        /// encoded note text is absent.
        /// </summary>
        [Fact]
        public void BalancedButUnreducedCountsAskToDivideByTheCommonFactor()
        {
            var run = Valency(3);
            run.Input("frames 2", "click \"Positive Buttons/Button#6\"", "click \"Negative Buttons/Button#5\"",
                "click \"Stepper/Button#2\"", "click \"Stepper/Button#4\"", "click \"Build Mode/Mode Row/Button\"", "frames 1");

            Assert.Contains("= Mg<sub>2</sub>O<sub>2</sub>", run.Show("Preview"));
            string note = run.Show("Build Mode/Note Card");
            Assert.Contains(" = </font>4", note);
            Assert.DoesNotContain("<b>wVK", note);
        }

        /// <summary>
        /// Choosing the twelfth positive button must give a CO preview with no subscript.
        /// </summary>
        [Fact]
        public void CarbonIsPairedOnlyWithOxide()
        {
            var run = Valency(3);
            run.Input("frames 2", "click \"Positive Buttons/Button#12\"", "frames 1");

            Assert.Contains("= CO</font>", run.Show("Preview"));
        }

        /// <summary>
        /// With hydrogen, oxide and the counts untouched, the preview is HO: it shows the picked
        /// counts as they stand and is not corrected to H2O.
        /// </summary>
        [Fact]
        public void HydrogenAndOxidePreviewThePickedCountsNotWater()
        {
            var run = Valency(3);
            run.Input("frames 2", "click \"Positive Buttons/Button#1\"", "click \"Negative Buttons/Button#5\"", "frames 1");

            Assert.Contains("= HO</font>", run.Show("Preview"));
        }

        // The mole lab (chapter 6): one topic a part, 0 to 6.
        static Run Mole(int part) => Run.Start("--add", "TorsaTra._SSC.Chemistry.Ch6.Mole.MoleLab",
            "--field", "MoleLab.part=" + part);

        // A shown text without its font tags.
        static string Plain(string shown) => System.Text.RegularExpressions.Regex.Replace(shown, "<font=[^>]*>|</font>", "");

        [Fact]
        public void MolesProblemChecksThePickAndShowsTheSteps()
        {
            var run = Mole(0);
            run.Input("frames 2", "click \"Problem Card/Answers/Button#2\"", "frames 1");
            Assert.Contains("<b>‡g‡jwb|</b>", run.Show("Problems Panel/Note Card"));

            run.Input("click \"Problem Card/Answers/Button#1\"", "click \"Solution Actions/Button#2\"", "frames 1");
            Assert.Contains("<b>mwVK", run.Show("Problems Panel/Note Card"));
            Assert.Contains("3. n = 36 / 18 = 2", Plain(run.Show("Step Line 3")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// With the slider at 2 and the sixth substance, whose molar mass is 44, the readout gives
        /// 2 × 44 = 88 and 44.8, which is 2 × 22.4 L, the molar gas volume at STP.
        /// </summary>
        [Fact]
        public void MoleConceptGivesMassParticlesAndGasVolume()
        {
            var run = Mole(1);
            run.Input("frames 2", "set Slider 2", "click \"Substance Buttons/Button#6\"", "frames 1");

            string readout = Plain(run.Show("Mole Readout"));
            Assert.Contains("2 × 44 = <b>88", readout);
            Assert.Contains("1.205 × 10<sup>24</sup>", readout);
            Assert.Contains("<b>44.8", readout);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// NaOH's molar mass is 40 (23 + 16 + 1), so 1 g gives n = 1 / 40 = 0.025 mol, the quarter
        /// of a tenth in the name.
        /// </summary>
        [Fact]
        public void OneGramOfSodiumHydroxideIsAQuarterOfATenthMole()
        {
            var run = Mole(2);
            run.Input("frames 2", "click \"Stepper/Button#2\"", "click \"Molarity Actions/Button#1\"", "frames 1");

            Assert.Contains("n = 1 / 40 = <b>0.025", Plain(run.Show("Molarity Panel")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Water's molar mass is 18, so hydrogen's 2 × 1 = 2 is 2 / 18 = 11.11% of it; the second
        /// composition answer must then give CH in the result.
        /// </summary>
        [Fact]
        public void WaterIsElevenPercentHydrogenByMass()
        {
            var run = Mole(3);
            run.Input("frames 2", "click \"Sample Buttons/Button#1\"", "frames 1");
            Assert.Contains("H: 2 × 1 = 2", Plain(run.Show("Composition Card")));
            Assert.Contains("<b>11.11%</b>", Plain(run.Show("Composition Card")));

            run.Input("click \"Composition Ask/Answers/Button#2\"", "frames 1");
            Assert.Contains(": <b>CH</b>", Plain(run.Show("Result")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// With every coefficient at 1, H2 + O2 → H2O has oxygen at 2 against 1, so a 1 appears in
        /// #ff8a80. Raising the first and third coefficients gives 2H2 + O2 → 2H2O, with 4 H and 2
        /// O on each side. The table then shows 4 in #8ce99a and no #ff8a80 at all.
        /// </summary>
        [Fact]
        public void CoefficientsTwoOneTwoBalanceWaterFormation()
        {
            var run = Mole(4);
            run.Input("frames 2");
            Assert.Contains("<color=#ff8a80>1</color>", run.Show("Atom Table"));

            run.Input("click \"Coefficient 1/Stepper/Button#2\"", "click \"Coefficient 3/Stepper/Button#2\"", "frames 1");
            string table = run.Show("Atom Table");
            Assert.DoesNotContain("ff8a80", table);
            Assert.Contains("<color=#8ce99a>4</color>", table);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// In 2H2 + O2 → 2H2O, 4 of H2 over its coefficient 2 is 2 and 3 of O2 over 1 is 3. The
        /// smaller ratio makes H2 limiting, so 2 of O2 is used and 3 − 2 = 1 is left, shown on
        /// Label B after 140 frames.
        /// </summary>
        [Fact]
        public void HydrogenRunsOutFirstAndOxygenIsLeft()
        {
            var run = Mole(5);
            run.Input("frames 2", "click \"Guess Buttons/Button#1\"", "click \"Limiting Actions/Button#1\"", "frames 140");

            Assert.Contains("H<sub>2</sub> = 4 / 2 = 2 · O<sub>2</sub> = 3 / 1 = 3", Plain(run.Show("Limiting Panel")));
            Assert.Contains("<b>Abygvb wVK!</b>", Plain(run.Show("Limiting Panel/Note Card")));
            Assert.Contains("O<sub>2</sub>: 1", Plain(run.Show("Label B")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A 20 g sample gives 20 × 56 / 100 = 11.2 g of CaO, where 56 and 100 are the molar masses
        /// of CaO and CaCO3; the yield answer then shows (15 / 20) × 100 = 75%.
        /// </summary>
        [Fact]
        public void TheoreticalLimeFollowsTheSampleAndTheYieldAnswerIsChecked()
        {
            var run = Mole(6);
            run.Input("frames 2", "set \"Yield Panel/Slider\" 20", "frames 1");
            Assert.Contains("CaO = 20 × 56 / 100 = 11.2", Plain(run.Show("Reading")));

            run.Input("click \"Yield Ask/Answers/Button#1\"", "frames 1");
            Assert.Contains("(15 / 20) × 100 = 75%", Plain(run.Show("Result")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The chapter 5 ions lab: formulas, octet, noble gases, bonding and ions (part 0 to 4).
        static Run Ions(int part) => Run.Start("--add", "TorsaTra._SSC.Chemistry.Ch5.Ions.IonsLab",
            "--field", "IonsLab.part=" + part);

        /// <summary>
        /// Starting from one of each, as the name's counts imply, two presses of the second stepper
        /// button and seven of the fourth reach 3 C and 8 H. The action then shows C3H8 and its
        /// carbon chain.
        /// </summary>
        [Fact]
        public void CountingThreeCarbonsAndEightHydrogensUnlocksPropanesFormulas()
        {
            var run = Ions(0);
            var input = new System.Collections.Generic.List<string> { "frames 2" };
            for (int i = 0; i < 2; i++) input.Add("click \"Stepper/Button#2\"");
            for (int i = 0; i < 7; i++) input.Add("click \"Stepper/Button#4\"");
            input.Add("click \"Action Bar/Button#2\"");
            input.Add("frames 1");
            run.Input(input.ToArray());

            string f = run.Show("Two Formulas");
            Assert.Contains("C<sub>3</sub>H<sub>8</sub>", f);
            Assert.Contains("H - C - C - C - H", f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A single press leaves a wrong count, so no subscript appears in the formula card.
        /// </summary>
        [Fact]
        public void AWrongCountLeavesTheFormulasHidden()
        {
            var run = Ions(0);
            run.Input("frames 2", "click \"Stepper/Button#2\"", "click \"Action Bar/Button#2\"", "frames 1");

            Assert.DoesNotContain("<sub>", run.Show("Two Formulas"));
        }

        /// <summary>
        /// In CH4, carbon shares four pairs, giving 8 electrons, and each hydrogen shares one pair,
        /// giving 2; the regex wants those two cells straight after the formula.
        /// </summary>
        [Fact]
        public void JoiningMethaneGivesCarbonEightAndEachHydrogenTwo()
        {
            var run = Ions(1);
            run.Input("frames 2", "click \"Answer Buttons/Button#4\"", "click \"Action Bar/Button\"", "frames 90");

            Assert.Matches("CH<sub>4</sub></font>\"\\s+Cell text=\"8\"\\s+Cell text=\"2\"", run.Show("Octet Table"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Beryllium in BeCl2 shares only two pairs, so it ends with 4 electrons while each
        /// chlorine reaches 8.
        /// </summary>
        [Fact]
        public void BerylliumChlorideEndsWithFourAroundBeryllium()
        {
            var run = Ions(1);
            run.Input("frames 2", "click \"Molecule Buttons/Button#5\"", "click \"Action Bar/Button\"", "frames 90");

            Assert.Matches("BeCl<sub>2</sub></font>\"\\s+Cell text=\"4\"\\s+Cell text=\"8\"", run.Show("Octet Table"));
        }

        /// <summary>
        /// Two separate runs are used: picking the first, third and fifth choices gives the encoded
        /// note, and picking only the second does not.
        /// </summary>
        [Fact]
        public void PickingHeliumNeonAndArgonAsStableIsRight()
        {
            var run = Ions(2);
            run.Input("frames 2", "click \"Choice Buttons/Button#1\"", "click \"Choice Buttons/Button#3\"",
                "click \"Choice Buttons/Button#5\"", "click \"Ask Card/Button\"", "frames 1");
            string right = run.Show("Noble Panel/Note Card");

            var wrong = Ions(2);
            wrong.Input("frames 2", "click \"Choice Buttons/Button#2\"", "click \"Ask Card/Button\"", "frames 1");

            Assert.Contains("<b>wVK", right);
            Assert.DoesNotContain("<b>wVK", wrong.Show("Noble Panel/Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The regex takes the number between 'slider' and 'of' in the shown text; after 30 frames
        /// it must be below 734.
        /// </summary>
        [Fact]
        public void ReleasedHydrogenAtomsMoveInFromTheFarEnd()
        {
            var run = Ions(3);
            run.Input("frames 2", "click \"Answer Buttons/Button#2\"", "click \"Action Bar/Button\"", "frames 30");

            var slider = System.Text.RegularExpressions.Regex.Match(run.Show("Distance Card/Slider"), "slider (\\d+) of");
            Assert.True(int.Parse(slider.Groups[1].Value) < 734);
            Assert.Contains("<b>wVK", run.Show("Bond Panel/Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Sodium has 11 electrons, so giving one away leaves 10 in the count card, and Na+ is
        /// listed among the made ions.
        /// </summary>
        [Fact]
        public void SodiumGivingOneElectronBecomesTheSodiumCation()
        {
            var run = Ions(4);
            run.Input("frames 2", "click \"Answer Buttons/Button#1\"", "click \"Action Bar/Button#1\"", "frames 90");

            Assert.Contains("Value text=\"10\"", run.Show("Count Card"));
            Assert.Contains("Na<sup>+</sup>", run.Show("Made Ions"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The chapter 5 bonding lab: ionic, covalent, properties, metallic, virtual lab (part 0 to 4).
        static Run Bonding(int part) => Run.Start("--add", "TorsaTra._SSC.Chemistry.Ch5.Bonding.BondingLab",
            "--field", "BondingLab.part=" + part);

        /// <summary>
        /// After the second answer and 70 frames, the equations show Na+ and the note, with font
        /// tags stripped, names NaCl in bold.
        /// </summary>
        [Fact]
        public void SodiumSendsItsElectronToChlorineAndTheEquationIsWritten()
        {
            var run = Bonding(0);
            run.Input("frames 2", "click \"Answer Buttons/Button#2\"", "click \"Action Bar/Button#1\"", "frames 70");

            Assert.Contains("Na<sup>+</sup>", run.Show("Equations"));
            Assert.Contains("<b>NaCl ", Plain(run.Show("Ionic Panel/Note Card")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// With two shared pairs N≡N is absent; after a third pair, row 5 of the bond table holds a
        /// cell of 3 and N≡N.
        /// </summary>
        [Fact]
        public void NitrogenIsFullOnlyWithThreeSharedPairs()
        {
            var run = Bonding(1);
            run.Input("frames 2", "click \"Molecule Buttons/Button#5\"", "click \"Action Bar/Button#2\"", "frames 70");
            Assert.DoesNotContain("N≡N", Plain(run.Show("Bond Table")));

            run.Input("click \"Action Bar/Button#3\"", "frames 70");

            Assert.Matches("Cell text=\"3\"", run.Show("Bond Table/Row#5"));
            Assert.Contains("N≡N", Plain(run.Show("Bond Table/Row#5")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// With the default molecule and the two-pair action, the model shows no Count text and the
        /// note mentions 2.
        /// </summary>
        [Fact]
        public void HydrogenCannotShareTwoPairs()
        {
            var run = Bonding(1);
            run.Input("frames 2", "click \"Action Bar/Button#2\"", "frames 70");

            Assert.DoesNotContain("Count", run.Show("Covalent Model"));
            Assert.Contains("2", Plain(run.Show("Covalent Panel/Note Card")));
        }

        /// <summary>
        /// Naphthalene melts at 80°C and NaCl at 801°C, so at 500 row 1 holds only the 80, and at
        /// 850 the 801 appears as well.
        /// </summary>
        [Fact]
        public void NaphthaleneMeltsAtEightyAndSaltAtEightHundredOne()
        {
            var run = Bonding(2);
            run.Input("frames 2", "set \"Temperature Card/Slider\" 500", "frames 1");
            string half = Plain(run.Show("Results/Row#1"));

            run.Input("set \"Temperature Card/Slider\" 850", "frames 1");

            Assert.Contains("80°C", half);
            Assert.DoesNotContain("801", half);
            Assert.Contains("801°C", Plain(run.Show("Results/Row#1")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The third mode card followed by the first action must put the encoded text in row 3.
        /// </summary>
        [Fact]
        public void SolidSaltLeavesTheBulbDark()
        {
            var run = Bonding(2);
            run.Input("frames 2", "click \"Mode Card#3\"", "click \"Action Bar/Button#1\"", "frames 90");

            Assert.Contains("KwVb", run.Show("Results/Row#3"));
        }

        /// <summary>
        /// After 100 frames the encoded text is in info row 2 but not in info row 1.
        /// </summary>
        [Fact]
        public void BatteryCurrentIsMarkedAfterTheElectronsRun()
        {
            var run = Bonding(3);
            run.Input("frames 2", "click \"Answer Buttons/Button#2\"", "click \"Action Bar/Button#1\"", "frames 100");

            Assert.DoesNotContain("evwK", run.Show("Check Card/Info Row#1"));
            Assert.Contains("evwK", run.Show("Check Card/Info Row#2"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Three actions, each followed by its wait, must leave both the #FFD43B and the #8CE99A
        /// colour tags in row 1 of the notebook.
        /// </summary>
        [Fact]
        public void DissolvedSaltLightsTheBulbAndIsJudgedIonic()
        {
            var run = Bonding(4);
            run.Input("frames 2", "click \"Action Bar/Button#1\"", "frames 300", "click \"Action Bar/Button#2\"", "frames 150",
                "click \"Action Bar/Button#3\"", "frames 1");

            string row = run.Show("Lab Notebook/Row#1");
            Assert.Contains("<color=#FFD43B>", row);
            Assert.Contains("<color=#8CE99A>", row);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The chapter 4 periodic-table lab: history, table, configuration, trends, groups, CO2 lab,
        // flame test, formulae, detective (part 0 to 8).
        static Run Table(int part) => Run.Start("--add", "TorsaTra._SSC.Chemistry.Ch4.Periodic.TableLab",
            "--field", "TableLab.part=" + part);

        /// <summary>
        /// The second history choice lays out the triad around Br and shows its mass as ?, the
        /// value to be found; Plain strips font tags before that check.
        /// </summary>
        [Fact]
        public void DobereinerTriadsAreLaidOutWithTheMiddleMassToFind()
        {
            var run = Table(0);
            run.Input("frames 2", "click \"History Panel/Choices/Choice Buttons/Button#2\"", "frames 2");

            string model = run.Show("History Model");
            Assert.Contains("Triad Br", model);
            Assert.Contains("Mass text=\"?\"", Plain(model));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// After the guess and 5 frames no encoded note appears; it appears only after the action
        /// and 200 frames.
        /// </summary>
        [Fact]
        public void NewlandsGuessIsCheckedOnlyOnceTheOctavesPlay()
        {
            var run = Table(0);
            run.Input("frames 2", "click \"History Panel/Choices/Choice Buttons/Button#3\"", "click \"History Ask/Options/Button#1\"", "frames 5");
            Assert.DoesNotContain("<b>wVK", run.Show("History Panel/Note Card"));

            run.Input("click \"Action Bar/Button#1\"", "frames 200");

            Assert.Contains("<b>wVK", run.Show("History Panel/Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Typing Fe into Search fills the detail with the English name Iron, 1538 °C and 126 pm,
        /// read with font tags stripped.
        /// </summary>
        [Fact]
        public void SearchingIronShowsItsDataInTheDetail()
        {
            var run = Table(1);
            run.Input("frames 2", "type Search Fe", "frames 2");

            string detail = Plain(run.Show("Detail"));
            Assert.Contains("English text=\"Iron\"", detail);
            Assert.Contains("1538 °C", detail);
            Assert.Contains("126 pm", detail);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Chlorine, with atomic number 17, is 1s2 2s2 2p6 3s2 3p5. Its outer shell is the third,
        /// so it is in period 3, and its 2 + 5 outer electrons put it in group 10 + 7 = 17.
        /// </summary>
        [Fact]
        public void ChlorineIsPeriodThreeGroupSeventeen()
        {
            var run = Table(2);
            run.Input("frames 2", "set \"Configuration Panel/Slider\" 17", "click \"Periods/Button#3\"", "click \"Groups/Button#17\"",
                "click \"Action Bar/Button#4\"", "frames 1");

            Assert.Contains("<b>wVK", run.Show("Configuration Panel/Note Card"));
            Assert.Contains("3p<sup>5</sup>", Plain(run.Show("Configuration Info/Configuration")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Period 2 together with group 1 must not give the encoded note.
        /// </summary>
        [Fact]
        public void AWrongPeriodIsNotAccepted()
        {
            var run = Table(2);
            run.Input("frames 2", "click \"Periods/Button#2\"", "click \"Groups/Button#1\"", "click \"Action Bar/Button#4\"", "frames 1");

            Assert.DoesNotContain("<b>wVK", run.Show("Configuration Panel/Note Card"));
        }

        /// <summary>
        /// The trend caption starts in pm and switches to kJ/mol after the second choice.
        /// </summary>
        [Fact]
        public void IonisationEnergyIsShownInKilojoulesPerMole()
        {
            var run = Table(3);
            run.Input("frames 2");
            Assert.Contains(" pm", Plain(run.Show("Trends Info/Caption")));

            run.Input("click \"Trends Panel/Choices/Choice Buttons/Button#2\"", "frames 1");

            Assert.Contains("kJ/mol", Plain(run.Show("Trends Info/Caption")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// 120 frames after the third action, the note differs from the first reading (both with
        /// tags stripped) and contains K-.
        /// </summary>
        [Fact]
        public void PotassiumDroppedInWaterIsNoted()
        {
            var run = Table(4);
            run.Input("frames 2");
            string before = run.Show("Groups Panel/Note Card");

            run.Input("click \"Action Bar/Button#3\"", "frames 120");

            string after = Plain(run.Show("Groups Panel/Note Card"));
            Assert.NotEqual(Plain(before), after);
            Assert.Contains("K-", after);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The first action button's label moves from a step 1 naming CaCO3 to a step 2 text.
        /// </summary>
        [Fact]
        public void TheCarbonDioxideSetupMovesToStepTwo()
        {
            var run = Table(5);
            run.Input("frames 2");
            Assert.Contains("1: CaCO<sub>3</sub>", Plain(run.Show("Action Bar/Button#1")));

            run.Input("click \"Action Bar/Button#1\"", "frames 30");

            string next = Plain(run.Show("Action Bar/Button#1"));
            Assert.DoesNotContain("CaCO<sub>3</sub>", next);
            Assert.Contains("2: ", next);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// With NaCl picked, both actions leave the #ffb000 colour tag in notebook row 2 and no
        /// colour tag in row 1.
        /// </summary>
        [Fact]
        public void SodiumChlorideBurnsGoldenYellowInTheNotebook()
        {
            var run = Table(6);
            run.Input("frames 2", "click \"Flame Panel/Choices/Choice Buttons/Button#2\"", "frames 1");
            Assert.Contains("<b>NaCl</b>", Plain(run.Show("Flame Info/Caption")));

            run.Input("click \"Action Bar/Button#2\"", "frames 150", "click \"Action Bar/Button#3\"", "frames 150");

            Assert.Contains("<color=#ffb000>", run.Show("Notebook/Row#2"));
            Assert.DoesNotContain("<color=#", run.Show("Notebook/Row#1"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Mg gives two electrons and each Cl takes one, so the made formula is MgCl2, and the note
        /// must hold the encoded text.
        /// </summary>
        [Fact]
        public void MagnesiumAndChlorineMakeMagnesiumChloride()
        {
            var run = Table(7);
            run.Input("frames 2", "click \"Formula Ask/Options/Button#2\"", "click \"Action Bar/Button#1\"", "frames 400");

            Assert.Contains("MgCl<sub>2</sub>", Plain(run.Show("Made")));
            Assert.Contains("<b>wVK", run.Show("Formula Panel/Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The clue list has no #FFD43B 2 at first, and a single action click adds it.
        /// </summary>
        [Fact]
        public void AskingForAnotherClueRevealsTheSecond()
        {
            var run = Table(8);
            run.Input("frames 2");
            Assert.DoesNotContain("#FFD43B>2", run.Show("Detective Panel/Clues/Clues"));

            run.Input("click \"Action Bar/Button#1\"", "frames 1");

            Assert.Contains("#FFD43B>2", run.Show("Detective Panel/Clues/Clues"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
