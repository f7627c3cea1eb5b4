/*
 * Drives the chapter 7 and 8 chemistry labs through a scripted run and checks the text each lab
 * then shows. Each test starts a Run with "--add" naming the lab type. Labs with several parts
 * also get a "--field" that picks the part. The test then feeds clicks, slider settings and frame
 * advances through Input and reads rendered text back with Show. Small regex helpers pull numbers
 * out of that text, where decimal points and some signs sit inside font tags whose inner quotes
 * are backslash-escaped. Bangla words are compared only after MultiLangText.Process, and most
 * tests end by requiring ScriptExceptions to be zero.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Utilities.TextRenderSystem;
using Xunit;

namespace Tests
{
    // Part 7 (chem-7-8): the equilibrium, reaction, power, electrolysis, chemical-energy and
    // energy-use labs, each part driven as a person would.
    public class Chem78Tests
    {
        /// <summary>
        /// Passed after "--add" to place the equilibrium lab in the run; EquilibriumWith addresses
        /// this lab's fields by the short class name rather than this full name.
        /// </summary>
        private const string Equilibrium = "TorsaTra._SSC.Chemistry.Ch7.Equilibrium.EquilibriumLab";
        private const string EnergyUse = "TorsaTra._SSC.Chemistry.Ch8.EnergyUse.EnergyUseLab";

        private const string Electro = "TorsaTra._SSC.Chemistry.Ch8.Electrolysis.ElectroLab";

        /// <summary>
        /// Builds "--field &lt;type&gt;.part=&lt;n&gt;", so part 2 becomes Electro + ".part=2";
        /// PowerPart, EnergyUsePart, ReactionPart and EnergyPart follow the same pattern for their
        /// labs.
        /// </summary>
        private static Run ElectroPart(int part) => Run.Start("--add", Electro, "--field", Electro + ".part=" + part);

        // The whole numbers that a block's meters show, in order.
        private static int[] Meters(string block) =>
            Regex.Matches(block, "Value text=\"(\\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        private const string Power = "TorsaTra._SSC.Chemistry.Ch8.ChemNuclear.PowerLab";

        private static Run PowerPart(int part) => Run.Start("--add", Power, "--field", Power + ".part=" + part);

        private static Run EnergyUsePart(int part) => Run.Start("--add", EnergyUse, "--field", EnergyUse + ".part=" + part);

        // A meter's value as the lab prints it: digits with the decimal point in its own font tag.
        private static float Value(string meter, int n)
        {
            // Only the n-th match is used, so n=1 reads a block's second meter, and an index past
            // the last match throws. The optional group takes one digit after a font-tagged point,
            // as in Value text="1<font=\"LiberationSans SDF\">.</font>5, which gives 1.5.
            var m = Regex.Matches(meter, "Value text=\"(\\d+)(?:<font=\\\\\"LiberationSans SDF\\\\\">\\.</font>(\\d))?")[n];
            // A missing fraction becomes ".0", so Value text="100 reads 100.0. The invariant
            // culture keeps '.' as the separator on any machine locale.
            return float.Parse(m.Groups[1].Value + "." + (m.Groups[2].Success ? m.Groups[2].Value : "0"), System.Globalization.CultureInfo.InvariantCulture);
        }

        // The lab shows its Bangla through the app's font conversion; a word is found in that form.
        private static string Shown(string word) => MultiLangText.Process(word);

        /// <summary>
        /// Reads only the first value in the text and only its leading digits, so a shown 37.5
        /// gives 37; callers compare it with 0 or a range such as 1 to 99.
        /// </summary>
        private static int Percent(string meter) => int.Parse(Regex.Match(meter, "Value text=\"(\\d+)").Groups[1].Value);

        [Fact]
        public void EquilibriumLabRightPredictionIsPraisedAndTheReactionMakesProduct()
        {
            // With no fields set, the lab starts in its default reaction and the first meter must
            // read 0 before any prediction.
            var run = Run.Start("--add", Equilibrium);
            Assert.Equal(0, Percent(run.Show("Meter")));

            // The second option is the prediction this test treats as right; 60 frames give the
            // reaction time to move the meter.
            run.Input("click \"Options/Button#2\"", "frames 60");

            Assert.Contains(Shown("ঠিক"), run.Show("Note"));
            // Strictly between 0 and 100 means the meter has moved but sits at neither end.
            Assert.InRange(Percent(run.Show("Meter")), 1, 99);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumLabWrongPredictionIsNotPraised()
        {
            var run = Run.Start("--add", Equilibrium);

            // The first option is the wrong prediction here; two frames are enough for the note to
            // update.
            run.Input("click \"Options/Button\"", "frames 2");

            string note = run.Show("Note");
            Assert.Contains(Shown("দেখা"), note);
            // The note must hold its other word and must not hold the word the right-prediction
            // test looks for.
            Assert.DoesNotContain(Shown("ঠিক"), note);
        }

        [Fact]
        public void EquilibriumLabRefusesAChangeBeforeEquilibrium()
        {
            var run = Run.Start("--add", Equilibrium);
            run.Input("click \"Options/Button#2\"", "frames 2");

            // The first action-bar button is pressed only two frames after predicting, before the
            // reaction can settle, so the note must carry the lab's refusal word.
            run.Input("click \"Action Bar/Button\"", "frames 2");

            Assert.Contains(Shown("পৌঁছাতে"), run.Show("Note"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumLabHeatingAnExothermicEquilibriumShiftsItLeftInTheNotebook()
        {
            var run = Run.Start("--add", Equilibrium);
            // Picks the third reaction and predicts with the second option; 300 frames let it
            // settle before any change is applied.
            run.Input("click \"Choice Buttons/Button#3\"", "click \"Options/Button#2\"", "frames 300");

            // heat, predict "left", then let the simulation settle and judge
            run.Input("click \"Action Bar/Button\"", "frames 2", "click \"Options/Button#2\"", "frames 240");

            string book = run.Show("Lab Notebook");
            Assert.Contains("Row", book);
            // The word is matched as a whole cell's text, so it cannot pass as part of a longer
            // cell.
            Assert.Contains("Cell text=\"" + Shown("বামে") + "\"", book);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumLabFreeModeNo2PressureFallsAsN2O4Forms()
        {
            var run = Run.Start("--add", Equilibrium);
            // The second mode card switches to free mode and the third choice selects the NO2
            // reaction. After two frames the badge must already show 25 and the meter label must
            // name N2O4.
            run.Input("click \"Mode Card#2\"", "click \"Choice Buttons/Button#3\"", "frames 2");
            Assert.Contains("25", run.Show("Badge"));
            Assert.Contains("N<sub>2</sub>O<sub>4</sub>-", run.Show("Meter"));

            run.Input("frames 60");

            // 2NO2 -> N2O4 halves the moles that form, so the pressure drops below its 1 atm start.
            Assert.Matches(">0<font=\\\\\"LiberationSans SDF\\\\\">\\.</font>\\d", run.Show("Badge"));
            Assert.InRange(Percent(run.Show("Meter")), 1, 99);
        }

        [Fact]
        public void EquilibriumLabFreeModeTemperatureSliderSetsTheLabsTemperature()
        {
            var run = Run.Start("--add", Equilibrium);
            run.Input("click \"Mode Card#2\"", "frames 2");

            // The slider is addressed by its Bangla label as it stands; the value must reach both
            // the badge and the free-control readout.
            run.Input("set তাপমাত্রা 520", "frames 2");

            Assert.Contains("520", run.Show("Badge"));
            Assert.Contains("Value text=\"520", run.Show("Free Controls"));
        }

        // The lab's inspector values a scene sets: start reaction, free mode, simulation speed.
        private static Run EquilibriumWith(params string[] fields) =>
            Run.Start(new[] { "--add", Equilibrium }.Concat(fields.SelectMany(f => new[] { "--field", "EquilibriumLab." + f })).ToArray());

        [Fact]
        public void EquilibriumLabPressureDoesNotShiftHydrogenIodideAndNormalPressureCannotBeReleased()
        {
            // startReaction=1 and simulationSpeed=3 are set before the run starts, and the 240
            // frames after the prediction let the reaction settle.
            var run = EquilibriumWith("startReaction=1", "simulationSpeed=3");
            run.Input("click \"Options/Button#2\"", "frames 240");

            // The fourth action button is pressed while the pressure is still normal; the note
            // must then carry its word for that state.
            run.Input("click \"Action Bar/Button#4\"", "frames 1");
            Assert.Contains(Shown("স্বাভাবিক"), run.Show("Note"));

            // raise the pressure, predict "no shift": two moles of gas stand on each side
            run.Input("click \"Action Bar/Button#3\"", "frames 1", "click \"Options/Button#3\"", "frames 240");
            Assert.Contains(Shown("ঠিক"), run.Show("Note"));
            Assert.Contains("Cell text=\"" + Shown("সরেনি") + "\"", run.Show("Lab Notebook"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumLabCatalystLeavesTheAmmoniaShareUnchanged()
        {
            // Free mode at speed 3 lets the right prediction settle within 200 frames, so the
            // meter read next is the share before the catalyst.
            var run = EquilibriumWith("startInFreeMode=true", "simulationSpeed=3");
            run.Input("click \"Options/Button#2\"", "frames 200");
            Assert.Contains(Shown("ঠিক"), run.Show("Note"));
            int before = Percent(run.Show("Meter"));

            // Clicking the switch row turns the catalyst on; after 150 frames the first meter may
            // differ from before by at most one point either way.
            run.Input("click \"Switch Row\"", "frames 150");

            Assert.Contains(Shown("চালু"), run.Show("Switch Row"));
            Assert.InRange(Percent(run.Show("Meter")), before - 1, before + 1);
            // at 450 °C the share stays under the Haber challenge's 50 %, which is still to do
            Assert.Contains(Shown("বাকি"), run.Show("Challenge Card"));
        }

        [Fact]
        public void EquilibriumLabColdHighPressureWithCatalystWinsTheHaberChallenge()
        {
            var run = EquilibriumWith("startInFreeMode=true");
            // The right prediction and the catalyst switch come with no frames between them.
            run.Input("click \"Options/Button#2\"", "click \"Switch Row\"");

            // The pressure slider goes to 100 and the temperature slider to 350, and 300 frames
            // let the share settle.
            run.Input("set \"চাপ (পিস্টন)\" 100", "set তাপমাত্রা 350", "frames 300");

            // The title must carry the win word, and the challenge card must lose the word that
            // marked it open.
            Assert.Contains(Shown("জিতলেন"), run.Show("Title"));
            Assert.DoesNotContain(Shown("বাকি"), run.Show("Challenge Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumLabFreeModeRefusesReactantPastTheVesselAndResetRestoresIt()
        {
            var run = EquilibriumWith("startInFreeMode=true");
            run.Input("click \"Options/Button#2\"");

            // Eight presses of the first action button in a row, then one frame, push reactant
            // past the vessel. The note must refuse, and the badge must not show 200.
            run.Input(Enumerable.Repeat("click \"Action Bar/Button\"", 8).Append("frames 1").ToArray());
            Assert.Contains(Shown("জায়গা"), run.Show("Note"));
            Assert.DoesNotContain(">200<", run.Show("Badge"));

            // The third action button resets the lab. ">200<" needs the tag ends on both sides, so
            // a shown 1200 would not match.
            run.Input("click \"Action Bar/Button#3\"", "frames 1");
            Assert.Contains(">200<", run.Show("Badge"));
        }

        [Fact]
        public void EquilibriumLabPauseHoldsTheReaction()
        {
            var run = Run.Start("--add", Equilibrium);
            // Pausing before the prediction keeps the first meter at 0 for 60 frames; unpausing
            // for another 60 must move it into 1..99.
            run.Input("click \"Pause Button\"", "click \"Options/Button#2\"", "frames 60");
            Assert.Equal(0, Percent(run.Show("Meter")));

            run.Input("click \"Pause Button\"", "frames 60");

            Assert.InRange(Percent(run.Show("Meter")), 1, 99);
        }
    
        [Fact]
        public void EnergyUseCellSwitchedOnMovesCopperFromZincToTheCopperRodAndLightsTheBulb()
        {
            // Part 0 runs the zinc-copper cell; the first action button switches it on.
            var run = EnergyUsePart(0);

            run.Input("click \"Action Bar/Button\"", "frames 60");

            // Meters 0, 1 and 3 are checked and meter 2 is skipped. Each rod is judged against 20,
            // and the block text is the failure message.
            string meters = run.Show("Meters");
            Assert.True(Value(meters, 0) < 20f, meters);   // the Zn rod dissolves
            Assert.True(Value(meters, 1) > 20f, meters);   // Cu plates onto the copper rod
            Assert.Equal(100f, Value(meters, 3));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyUseCellWithoutSaltBridgeLightsNothing()
        {
            var run = EnergyUsePart(0);
            run.Input("click \"Action Bar/Button\"", "frames 10");

            // The second action button takes the salt bridge away after ten frames of running; 30
            // frames later the fourth meter must be exactly 0.
            run.Input("click \"Action Bar/Button#2\"", "frames 30");

            Assert.Equal(0f, Value(run.Show("Meters"), 3));
        }

        [Fact]
        public void EnergyUseEngineTakesFuelInSteps()
        {
            var run = EnergyUsePart(1);
            // At the start the action bar must render a disabled button.
            Assert.Contains("[button disabled]", run.Show("Action Bar"));   // nothing to take away yet

            // Two presses of the second action button must leave 40 shown between tag ends in the
            // badge.
            run.Input("click \"Action Bar/Button#2\"", "click \"Action Bar/Button#2\"", "frames 30");

            Assert.Contains(">40<", run.Show("Badge"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyUseFuelWithLittleAirGivesCarbonMonoxideAndCoalAnswersTheSmokeQuestions()
        {
            var run = EnergyUsePart(2);

            // With the air at 10 the tip must show the CO equation; at 90, no "2CO" may remain.
            run.Input("set \"Air Input/Slider\" 10", "frames 20");

            Assert.Contains("2CO + 4H<sub>2</sub>O", run.Show("Tip"));
            run.Input("set \"Air Input/Slider\" 90", "frames 20");
            Assert.DoesNotContain("2CO", run.Show("Tip"));

            // Question 1 is answered with the air shut; 2 and 3 ask for coal, the third fuel, where their hint points.
            run.Input("click \"Ask Card/Options/Button\"", "set \"Air Input/Slider\" 10", "frames 2", "set \"Air Input/Slider\" 90", "frames 240");
            // The third option answers the next question, and the third choice button picks coal;
            // after 150 frames the notebook must list SO2 and NOx.
            run.Input("click \"Ask Card/Options/Button#3\"", "click \"Choice Buttons/Button#3\"", "frames 150");
            Assert.Contains("SO<sub>2</sub>, NO<sub>x</sub>", run.Show("Notebook"));
            run.Input("frames 240", "click \"Ask Card/Options/Button\"", "click \"Action Bar/Button#3\"", "frames 300");
            // Tags are stripped from the eyebrow first, so " · 4/4" is compared as plain text.
            Assert.Contains(" · 4/4", Regex.Replace(run.Show("Ask Card/Eyebrow"), "<[^>]*>", ""));
        }

        [Fact]
        public void EnergyUseAcidRainReactionRunsAndJudgesThePrediction()
        {
            var run = EnergyUsePart(3);
            // In part 3 the second mode card selects this reaction. The first option predicts, and
            // the first action button runs it for 200 frames.
            run.Input("click \"Mode Card#2\"", "frames 2");

            run.Input("click \"Options/Button\"", "click \"Action Bar/Button\"", "frames 200");

            Assert.Contains(Shown("ঠিক"), run.Show("Note"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyUseGreenhouseMoreCo2WarmsTheEarth()
        {
            var run = EnergyUsePart(3);
            // The third mode card opens the greenhouse view; after 60 frames the tip's temperature
            // is the baseline that the second action button must raise.
            run.Input("click \"Mode Card#3\"", "frames 60");
            float before = Temperature(run.Show("Tip"));

            run.Input("click \"Action Bar/Button#2\"", "frames 60");

            Assert.True(Temperature(run.Show("Tip")) > before);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectroLabCopperWireLightsTheBulbBrightAndFillsTheJournal()
        {
            var run = ElectroPart(0);

            // The first answer is given, then the first action button runs the circuit for 110
            // frames before the note and journal are read.
            run.Input("click \"Ask Card/Options/Button\"", "frames 2", "click \"Action Bar/Button\"", "frames 110");

            Assert.Contains(Shown("ঠিক"), run.Show("Note Card"));
            string journal = run.Show("Journal");
            Assert.Contains(Shown("উজ্জ্বল"), journal);
            Assert.Contains(Shown("ইলেকট্রনীয়"), journal);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectroLabWrongConductivityGuessIsNotPraised()
        {
            var run = ElectroPart(0);

            // With the third answer, the note must carry its mismatch word and not the
            // right-answer word.
            run.Input("click \"Ask Card/Options/Button#3\"", "frames 2", "click \"Action Bar/Button\"", "frames 110");

            string note = run.Show("Note Card");
            Assert.Contains(Shown("মেলেনি"), note);
            Assert.DoesNotContain(Shown("ঠিক"), note);
        }

        [Fact]
        public void ElectroLabMoltenSaltDischargesSodiumAndChlorineInStep()
        {
            // Part 1 runs the molten salt for 200 frames. The block's meters are read in the order
            // Cl2, Na, electrons.
            var run = ElectroPart(1);

            run.Input("click \"Action Bar/Button\"", "frames 200");

            int[] m = Meters(run.Show("Molten Blocks"));
            int cl2 = m[0], na = m[1], electrons = m[2];
            // Every discharge sends one electron round; the chlorine atoms discharged stay within
            // two of the sodium atoms, and each Cl2 counted took two of them.
            int chlorineAtoms = electrons - na;
            Assert.True(na > 0 && cl2 > 0);
            Assert.InRange(chlorineAtoms, na - 2, na + 2);
            Assert.True(2 * cl2 <= chlorineAtoms);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectroLabPureWaterBarelyConductsAndMakesNoGas()
        {
            var run = ElectroPart(2);

            run.Input("click \"Action Bar/Button\"", "frames 150");

            // With pure water, both gas meters, first and second, must stay at 0 after 150 frames.
            int[] m = Meters(run.Show("Water Blocks/Gas"));
            Assert.Equal(0, m[0]);
            Assert.Equal(0, m[1]);
        }

        [Fact]
        public void ElectroLabRoundLeftMidRaceTakesItsGuessAgainOnReturn()
        {
            var run = ElectroPart(2);

            // The second mode card starts a round and the second answer is given. The examples
            // switch away and back, and the same answer is given again; after 400 frames the note
            // must carry the right-answer word.
            run.Input("frames 2", "click \"Water Panel/Mode Row/Mode Card#2\"", "frames 2",
                "click \"Water Panel/Ask Card/Options/Button#2\"", "frames 10", "click \"Examples/Button#2\"", "frames 2",
                "click \"Examples/Button#1\"", "frames 2", "click \"Water Panel/Ask Card/Options/Button#2\"", "frames 400");

            Assert.Contains(Shown("ঠিক"), run.Show("Water Panel/Note Card"));
        }

        [Fact]
        public void ElectroLabAcidifiedWaterGivesMoreHydrogenThanOxygen()
        {
            var run = ElectroPart(2);

            // With the slider at 10 and 400 frames of running, the gas meters come O2 first, then
            // H2.
            run.Input("set \"Water Inputs/Slider\" 10", "click \"Action Bar/Button\"", "frames 400");

            int[] m = Meters(run.Show("Water Blocks/Gas"));
            int o2 = m[0], h2 = m[1];
            Assert.True(o2 > 0);
            Assert.True(h2 > o2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectroLabDiluteBrineGivesTwoHydrogenForEachOxygen()
        {
            var run = ElectroPart(1);

            // In part 1 the second mode card selects brine. The slider goes to 0, and 900 frames
            // let enough gas build up to compare.
            run.Input("frames 2", "click \"Salt Panel/Mode Row/Mode Card#2\"", "frames 2", "set \"Brine Inputs/Slider\" 0",
                "click \"Action Bar/Button\"", "frames 900");

            // The tip counts H2, Cl2 and O2: four OH- discharges (four electrons) make one O2, two H+ one H2.
            int[] gas = Regex.Matches(run.Show("Tip"), "</font>(\\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            int h2 = gas[0], o2 = gas[2];
            Assert.True(o2 > 1);
            // The tolerance is three either side of twice the oxygen count, so o2 = 5 allows h2
            // from 7 to 13.
            Assert.InRange(h2, 2 * o2 - 3, 2 * o2 + 3);
        }

        [Fact]
        public void ElectroLabSpoonAsCathodeIsPlatedFromTheSilverPlate()
        {
            var run = ElectroPart(3);

            // The second action button is pressed before the first one starts the run. After 200
            // frames, meter 0 must be below 100, meter 1 above 0, and meter 2 exactly 100.
            run.Input("click \"Action Bar/Button#2\"", "click \"Action Bar/Button\"", "frames 200");

            int[] m = Meters(run.Show("Plating Meters"));
            Assert.True(m[0] < 100);
            Assert.True(m[1] > 0);
            Assert.Equal(100, m[2]);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectroLabSpoonOnThePlusTerminalIsNotPlated()
        {
            var run = ElectroPart(3);

            // The second choice button moves the spoon to the plus terminal first, so the spoon's
            // meter (index 1) must stay 0.
            run.Input("click \"Choice Buttons/Button#2\"", "click \"Action Bar/Button#2\"", "click \"Action Bar/Button\"", "frames 200");

            Assert.Equal(0, Meters(run.Show("Plating Meters"))[1]);
        }

        [Fact]
        public void PowerLabZincCopperCellGivesOnePointOneVoltAndMovesCopper()
        {
            var run = PowerPart(0);

            // The first option answers the anode question; the cell then runs for 120 frames.
            run.Input("click \"Anode Ask/Options/Button\"", "frames 2", "click \"Action Bar/Button\"", "frames 120");

            Assert.Contains(Shown("ঠিক"), run.Show("Note"));
            string info = run.Show("Galvanic Info");
            // With precision 2, both values are rounded to two decimals before comparing, so a
            // shown 1.1 passes. Meters 1 and 2 must fall below and rise above 100.
            Assert.Equal(1.1f, Value(info, 0), 2);
            Assert.True(Value(info, 1) < 100f);
            Assert.True(Value(info, 2) > 100f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerLabGalvanicCellGivesNoVoltageBeforeTheAnodeIsGuessed()
        {
            var run = PowerPart(0);

            run.Input("click \"Action Bar/Button\"", "frames 60");

            // Split keeps the text between the first and second "Meter", which must hold no digit
            // value. Without any "Meter" in the text, the index throws.
            Assert.DoesNotMatch("Value text=\"\\d", run.Show("Galvanic Info").Split("Meter")[1]);
        }

        [Fact]
        public void PowerLabDryCellSwitchedOnSpendsZincAndManganeseDioxide()
        {
            var run = PowerPart(1);

            run.Input("click \"Action Bar/Button\"", "frames 120");

            string meters = run.Show("Meters");
            // The first meter must round to 1.5; meters 1 and 2 must both fall below 100.
            Assert.Equal(1.5f, Value(meters, 0), 2);
            Assert.True(Value(meters, 1) < 100f);
            Assert.True(Value(meters, 2) < 100f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerLabFuelCellStopsWhenTheAirIsShut()
        {
            var run = PowerPart(2);
            run.Input("frames 60");
            // After 60 frames the fuel cell must already show a first meter above 0.
            Assert.True(Percent(run.Show("Fuel Meters")) > 0);

            // The first action button shuts the air; 90 frames later the first meter must read
            // exactly 0.
            run.Input("click \"Action Bar/Button\"", "frames 90");

            Assert.Equal(0, Percent(run.Show("Fuel Meters")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerLabGlucoseMeterCountsEveryElectronOfItsMolecules()
        {
            var run = PowerPart(2);

            // The second card in the applications panel's mode row is chosen, the slider goes to
            // 120, and the first action button runs it for 900 frames.
            run.Input("frames 2", "click \"Applications Panel/Mode Row/Mode Card#2\"", "frames 2",
                "set \"Glucose Controls/Slider\" 120", "click \"Action Bar/Button\"", "frames 900");

            // 120 mg/dL drops three glucose molecules on the strip, and each gives two electrons.
            Assert.Matches("Row\\s+Cell text=\"120\"\\s+Cell text=\"6\"", run.Show("Readings"));
        }

        [Fact]
        public void PowerLabSlowNeutronMakesUraniumUnstable()
        {
            var run = PowerPart(3);

            // After 150 frames the fission text must name U-236.
            run.Input("click \"Action Bar/Button\"", "frames 150");

            Assert.Contains("U-236", run.Show("Fission"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerLabLedCellStepsPourTheSolutionThenDipTheZincStrip()
        {
            var run = PowerPart(4);

            // The first choice is given 115 frames, then the second choice comes. The note must
            // carry the anode word and not the order word, which the next test gets by reversing
            // the steps.
            run.Input("click \"Choice Buttons/Button\"", "frames 115", "click \"Choice Buttons/Button#2\"", "frames 80");

            string note = run.Show("Note Card");
            Assert.Contains(Shown("অ্যানোড"), note);
            Assert.DoesNotContain(Shown("ক্রম"), note);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerLabLedCellRefusesTheZincStripBeforeTheSolution()
        {
            var run = PowerPart(4);

            run.Input("click \"Choice Buttons/Button#2\"", "frames 2");

            Assert.Contains(Shown("ক্রম"), run.Show("Note Card"));
        }

        // The mean temperature that the greenhouse tip prints after its word for temperature.
        private static float Temperature(string tip)
        {
            // Searching from the converted word skips any numbers printed earlier in the tip. If
            // the word is absent, IndexOf gives -1 and Substring throws.
            int at = tip.IndexOf(Shown("তাপমাত্রা"));
            // One digit is needed after the tagged point: 14<font=\"LiberationSans SDF\">.</font>8
            // reads as 14.8.
            var m = Regex.Match(tip.Substring(at), "(\\d+)<font=\\\\\"LiberationSans SDF\\\\\">\\.</font>(\\d)");
            return float.Parse(m.Groups[1].Value + "." + m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // The reaction lab's six parts: change, direction and heat, redox, types, life, rate.
        private const string Reaction = "TorsaTra._SSC.Chemistry.Ch7.Reaction.ReactionLab";
        private static Run ReactionPart(int part) => Run.Start("--add", Reaction, "--field", Reaction + ".part=" + part);

        // The count at the end of a shown text, such as a legend item's or a tube's gas label.
        private static int Count(string shown, string name)
        {
            // Only the first line that contains the name is used, so a name must be chosen that no
            // earlier line holds; First throws if no line does.
            var line = shown.Split('\n').First(l => l.Contains(name));
            // The digits must sit just before a closing quote, optionally with a font-tagged %
            // between. For example, 35<font=\"LiberationSans SDF\">%</font>" gives 35.
            return int.Parse(Regex.Match(line, "(\\d+)(<font=\\\\\"LiberationSans SDF\\\\\">%</font>)?\"").Groups[1].Value);
        }

        [Fact]
        public void ReactionLabHeatedIceBecomesSteamAsAPhysicalChange()
        {
            var run = ReactionPart(0);

            // The first answer is given, then the temperature slider is set to 110 and five frames
            // are run.
            run.Input("click \"Ask Card/Options/Button\"", "frames 2", "set \"Temperature/Slider\" 110", "frames 5");

            Assert.Contains(Shown("বাষ্প"), run.Show("Title Block"));
            string note = run.Show("Note Card");
            Assert.Contains(Shown("ভৌত"), note);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabBurningMethaneMakesNewSubstancesWithTheSameAtoms()
        {
            var run = ReactionPart(0);

            // The second mode card switches the scene; the first answer and the first action
            // button then run the burn for 200 frames.
            run.Input("click \"Mode Row/Mode Card#2\"", "frames 2", "click \"Ask Card/Options/Button\"", "click \"Action Bar/Button\"", "frames 200");

            Assert.Contains(Shown("নতুন"), run.Show("Note Card"));
            // The last cell is the oxygen atoms after the burn: four, as before it.
            string lastCell = run.Show("Atom Count").Split('\n').Last(l => l.Contains("Cell text"));
            Assert.Equal(4, Count(lastCell, "Cell"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabWrongChangeGuessIsNotPraised()
        {
            var run = ReactionPart(0);

            run.Input("click \"Ask Card/Options/Button#2\"", "frames 2");

            string note = run.Show("Note Card");
            Assert.Contains(Shown("দেখা"), note);
            Assert.DoesNotContain(Shown("ঠিক"), note);
        }

        [Fact]
        public void ReactionLabClosedBoxKeepsAllThreeGasesOfAReversibleReaction()
        {
            var run = ReactionPart(1);

            // The second answer is given and the box runs for 120 frames. Both HI and H2 counts
            // must lie within 1..19, so neither gas has run out.
            run.Input("click \"Ask Card/Options/Button#2\"", "frames 120");

            Assert.Contains(Shown("ঠিক"), run.Show("Note Card"));
            string legend = run.Show("Legend");
            Assert.InRange(Count(legend, "HI"), 1, 19);
            Assert.InRange(Count(legend, "H<sub>2</sub>"), 1, 19);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabSodiumGivesItsElectronToChlorine()
        {
            var run = ReactionPart(2);

            // The first answer is given, then the first action button runs for 90 frames before
            // the note is read.
            run.Input("click \"Ask Card/Options/Button\"", "click \"Action Bar/Button\"", "frames 90");

            Assert.Contains(Shown("সম্পূর্ণ"), run.Show("Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabRightProductOfTheSynthesisIsPraised()
        {
            var run = ReactionPart(3);

            run.Input("click \"Ask Card/Options/Button\"", "frames 2");

            Assert.Contains(Shown("ঠিক"), run.Show("Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabBareIronRustsAfterTwentyDays()
        {
            var run = ReactionPart(4);

            // Four presses of the first action button with no frames between them must bring the
            // title to 20.
            run.Input("click \"Action Bar/Button\"", "click \"Action Bar/Button\"", "click \"Action Bar/Button\"", "click \"Action Bar/Button\"", "frames 2");

            Assert.Contains("20", run.Show("Title Block"));
            Assert.Contains(Shown("মরিচা"), run.Show("Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabVinegarInHotWaterMakesGasFaster()
        {
            var run = ReactionPart(5);

            run.Input("click \"Action Bar/Button\"", "click \"Action Bar/Button#2\"", "frames 60");

            // The gas labels of tubes 2 and 4 are compared, and the message prints both values on
            // failure.
            int cold = Count(run.Show("Tube 2"), "Gas text"), hot = Count(run.Show("Tube 4"), "Gas text");
            Assert.InRange(cold, 1, 99);
            Assert.True(hot > 2 * cold, $"hot {hot}% against cold {cold}%");
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabHotParticlesCollide()
        {
            var run = ReactionPart(5);

            // The second mode card is chosen and the temperature slider is set to 95; after 90
            // frames the first meter value must be above 0.
            run.Input("click \"Mode Row/Mode Card#2\"", "frames 2", "set \"Temperature/Slider\" 95", "frames 90");

            Assert.True(Count(run.Show("Meter"), "Value") > 0);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The chemical-energy lab's four parts (bond and state energy, energy conversion and
        // units, exo/endothermic reactions, the bond-energy calculation).
        private const string Energy = "TorsaTra._SSC.Chemistry.Ch8.Energy.ChemEnergyLab";

        private static Run EnergyPart(int part) => Run.Start("--add", Energy, "--field", Energy + ".part=" + part);

        // A number as the lab prints it between font tags.
        private static string Num(string digits) => "</font>" + digits + "<font";

        /// <summary>
        /// Every step through the bond list presses this same first action-bar button.
        /// </summary>
        private const string NextBond = "click \"Action Bar/Button\"";

        [Fact]
        public void ChemEnergyLabHydrogenAndChlorineBondsGiveMinus185()
        {
            var run = EnergyPart(3);

            // H2 + Cl2 -> 2HCl: H-H is the second option, Cl-Cl and H-Cl the first; the second
            // H-Cl is already known and forms at once.
            run.Input("click \"Choice Buttons/Button#1\"", NextBond, "click \"Options/Button#2\"", NextBond, "click \"Options/Button#1\"",
                NextBond, "click \"Options/Button#1\"", NextBond, "click \"Options/Button#1\"");

            string badge = run.Show("Badge");
            // Num wraps the digits in tag ends so 679 must stand alone; 864 is matched as the end
            // of the attribute.
            Assert.Contains(Num("679"), badge);
            Assert.Contains("</font>864\"", badge);
            string note = run.Show("Note Card");
            Assert.Contains(Shown("ঠিক"), note);
            Assert.Contains("</font>185<font=\\\"LiberationSans SDF\\\"> kJ/mol", note);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChemEnergyLabBothCountingMethodsGiveTheSameDeltaH()
        {
            var run = EnergyPart(3);

            // CH4 + Cl2 -> CH3Cl + HCl keeps three C-H bonds: the first method breaks one C-H and
            // Cl-Cl and forms C-Cl and H-Cl; the second breaks and forms every bond.
            run.Input("click \"Choice Buttons/Button#3\"", NextBond, "click \"Options/Button#2\"", NextBond, "click \"Options/Button#1\"",
                NextBond, "click \"Options/Button#2\"", NextBond, "click \"Options/Button#1\"", "click \"Options/Button#1\"");
            string first = run.Show("Badge");
            Assert.Contains(Num("657"), first);
            Assert.Contains("</font>771\"", first);

            // The second mode card switches to the count of every bond; ten steps come before the
            // first option is given.
            run.Input("click \"Mode Card#2\"", NextBond, NextBond, NextBond, NextBond, NextBond,
                NextBond, NextBond, NextBond, NextBond, NextBond, "click \"Options/Button#1\"");
            string second = run.Show("Badge");
            Assert.Contains(Num("1899"), second);
            Assert.Contains("</font>2013\"", second);
            Assert.Contains("</font>114<font=\\\"LiberationSans SDF\\\"> kJ/mol", run.Show("Note Card"));
        }

        [Fact]
        public void ChemEnergyLabWrongBondEnergyIsRefusedAndNotCounted()
        {
            var run = EnergyPart(3);

            // C-H (414) of methane is the second option; the first (151) is wrong.
            run.Input(NextBond, "click \"Options/Button#1\"");

            Assert.Contains(Shown("হয়নি"), run.Show("Note Card"));
            Assert.Contains("B<sub>1</sub> " + Num("0"), run.Show("Badge"));
        }

        [Fact]
        public void ChemEnergyLabTripleBondBreaksOnlyAt946()
        {
            var run = EnergyPart(0);

            // The sixth option is chosen. At 900 the log must not show 946 as a whole number; at
            // 1000 both the note and the log must.
            run.Input("click \"Options/Button#6\"", "set \"Energy Input/Slider\" 900", "frames 2");
            Assert.DoesNotContain(Num("946"), run.Show("Bond Log"));

            run.Input("set \"Energy Input/Slider\" 1000", "frames 2");
            Assert.Contains(Num("946"), run.Show("Note Card"));
            Assert.Contains("946", run.Show("Bond Log"));
        }

        [Fact]
        public void ChemEnergyLabAt40DegreesOxygenIsGasWaterLiquidIodineAndSaltSolid()
        {
            var run = EnergyPart(0);

            // The second mode card and the first option are chosen, and the temperature slider is
            // set to 420. Each State text must equal its converted word exactly, prefixed by the
            // state's name.
            run.Input("click \"Mode Card#2\"", "click \"Options/Button#1\"", "set \"Temperature Input/Slider\" 420", "frames 2");

            Assert.Contains("State 0 text=\"" + Shown("গ্যাস") + "\"", run.Show("State 0"));
            Assert.Contains("State 1 text=\"" + Shown("তরল") + "\"", run.Show("State 1"));
            Assert.Contains("State 2 text=\"" + Shown("কঠিন") + "\"", run.Show("State 2"));
            Assert.Contains("State 3 text=\"" + Shown("কঠিন") + "\"", run.Show("State 3"));
        }

        [Fact]
        public void ChemEnergyLabCalorieAndJoulesWarmTheWater()
        {
            var run = EnergyPart(1);

            // One calorie and ten joules on one gram of water at 20 °C: 14.18 J, 3.39 cal, 23.39 °C.
            run.Input("click \"Mode Card#2\"", "click \"Options/Button#2\"", "click \"Action Bar/Button#1\"", "click \"Action Bar/Button#3\"", "frames 2");

            string readout = run.Show("Readout");
            Assert.Contains("14<font=\\\"LiberationSans SDF\\\">.</font>18", readout);
            Assert.Contains("23<font=\\\"LiberationSans SDF\\\">.</font>39", readout);
        }

        [Fact]
        public void ChemEnergyLabEightMolesOfNitricOxideTakeIn1440Kj()
        {
            var run = EnergyPart(2);

            // The third and ninth choice buttons are chosen and the second option is given; the
            // first action button then runs the reaction for 240 frames.
            run.Input("click \"Choice Buttons/Button#3\"", "click \"Choice Buttons/Button#9\"", "click \"Options/Button#2\"",
                "click \"Action Bar/Button\"", "frames 240");

            // The '+' must come right before the tag that precedes 1440, and the thermometer
            // reading must begin with 1 followed by a font tag.
            Assert.Contains("+</font>1440", run.Show("Total"));
            Assert.Contains("Reading text=\"1<font", run.Show("Thermometer"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
