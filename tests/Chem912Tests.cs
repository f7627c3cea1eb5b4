/*
 * Drives each chemistry lab scene through a Run harness started with one topic selected, feeds it
 * scripted input such as slider sets, clicks and frame waits, and then reads back the shown text
 * of named objects. The tests assert on readings, button states, object counts and table cells.
 * The helpers strip markup or pick table cells so the assertions can match plain values. Every
 * test ends by requiring zero script exceptions, so a lab that shows the right text but throws
 * during the run still fails. Each test starts its own Run, and the inputs within a test act in
 * order on the same scene.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Part 8 (chem-9-12): the code-built chapter labs; each topic (the `part` field) is a job.
    public class Chem912Tests
    {
        /// <summary>
        /// These four full type names are passed to --add. Lab also takes the field owner from each
        /// name's last dotted segment, so renaming a lab class means changing both here.
        /// </summary>
        private const string Life = "TorsaTra._SSC.Chemistry.Ch12.Life.LifeLab";
        private const string Mineral = "TorsaTra._SSC.Chemistry.Ch10.Minerals.MineralLab";
        private const string Fossil = "TorsaTra._SSC.Chemistry.Ch11.Fossils.FossilLab";
        private const string Acid = "TorsaTra._SSC.Chemistry.Ch9.AcidBase.AcidLab";

        /// <summary>
        /// Adds the lab type and sets its part field, which picks the topic. For Life and part 2
        /// the arguments are --add, the full name, --field and LifeLab.part=2.
        /// </summary>
        private static Run Lab(string type, int part) =>
            Run.Start("--add", type, "--field", type.Split('.').Last() + ".part=" + part);

        // A text as shown, less its rich-text tags.
        private static string Plain(string shown) => Regex.Replace(shown, "<[^>]*>", "");

        // The texts of a table's cells, headers first, in the order shown; font tags dropped.
        private static string[] Cells(string shown) =>
            shown.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Cell text="))
                .Select(l => Regex.Replace(l, "</?font[^>]*>", "")).ToArray();

        /// <summary>
        /// Counts shown lines whose trimmed text starts with the name plus a space, so "Crystal "
        /// matches but "Crystals" does not. Leading spaces are trimmed, so a line counts at any
        /// nesting depth.
        /// </summary>
        private static int Count(string shown, string name) =>
            shown.Split('\n').Count(l => l.TrimStart().StartsWith(name + " "));

        [Fact]
        public void SaltBedDriesOverTheDaysAndIsHarvestedOnlyWhenDry()
        {
            var run = Lab(Life, 0);

            // Four days on the slider and a click leave the bed at 60% with no heap. The reading
            // goes through Plain so that tags inside the value don't break the match.
            run.Input("set \"Salt Box/Slider\" 4", "click \"Salt Box/Button\"");
            Assert.Contains(": 60%", Plain(run.Show("Kitchen Panel/Reading")));
            Assert.DoesNotContain("Salt Heap", run.Show("Salt Bed"));

            // At twelve days, a click and two frames for the scene to update, the reading drops to
            // 0% and the heap appears. No line under the bed may start with Crystal.
            run.Input("set \"Salt Box/Slider\" 12", "click \"Salt Box/Button\"", "frames 2");
            Assert.Contains(": 0%", Plain(run.Show("Kitchen Panel/Reading")));
            Assert.Contains("Salt Heap", run.Show("Salt Bed"));
            Assert.Equal(0, Count(run.Show("Salt Bed"), "Crystal"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PickleWithoutVinegarGrowsMoldAfterTheFourthDay()
        {
            var run = Lab(Life, 1);

            // One frame after each slider change lets the jars refresh. At day 4 no Mold is shown;
            // at day 14 exactly eleven are.
            run.Input("set \"Jar Box/Slider\" 4", "frames 1");
            Assert.Equal(0, Count(run.Show("Pickle Jars"), "Mold"));

            run.Input("set \"Jar Box/Slider\" 14", "frames 1");
            Assert.Equal(11, Count(run.Show("Pickle Jars"), "Mold"));
            // The expected text has no closing quote, so this only checks that the day label's
            // text begins with 14.
            Assert.StartsWith("Day Label text=\"14", run.Show("Day Label"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SoapMakingStepsForwardOneStepAClick()
        {
            var run = Lab(Life, 2);

            // Two clicks from the start move the badge to step 2 of 5 and put a 3 in the button's
            // text.
            run.Input("click \"Soap Panel/Button\"", "click \"Soap Panel/Button\"");

            Assert.Contains(" 2/5", Plain(run.Show("Input Panel/Viewport/Content/Badge")));
            Assert.Contains("3", Plain(run.Show("Soap Panel/Button")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CleaningRubIsOpenOnlyAfterTheCleanerIsAdded()
        {
            var run = Lab(Life, 3);
            // [\s\S]* spans line breaks, so the pattern needs the first Button under Clean Actions
            // enabled and a later Button disabled. After one click the expected states swap.
            Assert.Matches(@"Clean Actions\s+Button \[button\][\s\S]*Button \[button disabled\]", run.Show("Clean Actions"));

            run.Input("click \"Clean Actions/Button\"");

            Assert.Matches(@"Clean Actions\s+Button \[button disabled\][\s\S]*Button \[button\]", run.Show("Clean Actions"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BleachIsAppliedOnceUntilAnotherCleanerIsPicked()
        {
            var run = Lab(Life, 4);

            // Three frames give the click time to take effect before the button is read as
            // disabled.
            run.Input("click \"Bleach Panel/Button\"", "frames 3");

            Assert.StartsWith("Button [button disabled]", run.Show("Bleach Panel/Button"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LimeRaisesAcidSoilPhAndStopsAtTen()
        {
            var run = Lab(Life, 5);

            // Three additions read pH 6.3, and eight more must stop at 10. The trailing space in
            // "pH 10 " keeps a value such as 10.2 from matching.
            run.Input("click \"Add Buttons/Button\"", "click \"Add Buttons/Button\"", "click \"Add Buttons/Button\"");
            Assert.Contains("pH 6.3", Plain(run.Show("Agri Panel/Reading/Values")));

            run.Input(Enumerable.Repeat("click \"Add Buttons/Button\"", 8).ToArray());
            Assert.Contains("pH 10 ", Plain(run.Show("Agri Panel/Reading/Values")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OreSortingCountsARightAnswer()
        {
            var run = Lab(Mineral, 0);

            run.Input("click \"Decide Buttons/Button\"");

            // One decision counts as one right answer out of six.
            Assert.Contains(": 1 / 6", Plain(run.Show("Ores Panel")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ConcentrationStepLocksUntilItHasRun()
        {
            var run = Lab(Mineral, 1);

            run.Input("click \"Concentrate Actions/Button\"");

            // The button must already be disabled right after the click, with no frames waited.
            Assert.Matches(@"Concentrate Actions\s+Button \[button disabled\]", run.Show("Concentrate Actions"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ExtractionMethodIsJudgedForTheMetal()
        {
            var run = Lab(Mineral, 2);

            run.Input("click \"Method Buttons/Button\"");

            // The expected half-equation contains a Unicode arrow, so the text must match that
            // character exactly.
            Assert.Contains("2Al3+ + 6e- → 2Al", Plain(run.Show("Reactivity Panel")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CryoliteLowersTheMeltAndPowerOverASolidMixMakesNoAluminium()
        {
            var run = Lab(Mineral, 3);
            // Before any switch the melt reads 2050°C. Ten powered frames must give Al: 0% and a
            // non-empty note, and the Aluminium Box switch then brings the reading to 900°C.
            Assert.Contains("2050°C", Plain(run.Show("Electro Panel/Reading")));

            run.Input("click \"Electro Panel/Switch Row\"", "frames 10");
            Assert.Contains("Al: 0%", Plain(run.Show("Electro Panel/Reading")));
            Assert.NotEqual("Note text=\"\"", run.Show("Electro Panel/Note Card/Note").Trim());

            run.Input("click \"Aluminium Box/Switch Row\"");
            Assert.Contains("900°C", Plain(run.Show("Electro Panel/Reading")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AlloyShareSplitsTheHundredPercent()
        {
            var run = Lab(Mineral, 4);

            // A slider value of 30 gives zinc 30% and copper the other 70%, so the two shares add
            // up to 100.
            run.Input("set \"Alloys Panel/Slider\" 30");

            var read = Plain(run.Show("Alloys Panel/Reading"));
            Assert.Contains("(Cu): 70%", read);
            Assert.Contains("(Zn): 30%", read);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MakeAgainCastsTheAlloyOnceMore()
        {
            var run = Lab(Mineral, 4);
            // Three hundred frames let the first cast finish and re-enable the button. A second
            // click followed by only thirty frames must find it disabled again.
            run.Input("click \"Alloys Panel/Button\"", "frames 300");
            Assert.Contains("Button [button]", run.Show("Alloys Panel/Button"));

            run.Input("click \"Alloys Panel/Button\"", "frames 30");

            Assert.Contains("Button [button disabled]", run.Show("Alloys Panel/Button"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AfterAWeekOnlyTheTubeWithAirAndWaterRusts()
        {
            var run = Lab(Mineral, 5);

            // Seven days and two frames. The note must hold a 4 with a space on each side, so 14
            // or 40 cannot match.
            run.Input("set \"Corrosion Panel/Slider\" 7", "frames 2");

            Assert.Matches(@" 4 ", Plain(run.Show("Corrosion Panel/Note Card/Note")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ContactProcessConvertsBestAtFourHundredFifty()
        {
            var run = Lab(Mineral, 6);

            // At 300 the reading names SO3 at 30%; at 450 it must reach 98%.
            run.Input("set \"Plant Box/Slider\" 300");
            Assert.Contains("SO3", Plain(run.Show("Sulfur Panel/Reading")));
            Assert.Contains(": 30%", Plain(run.Show("Sulfur Panel/Reading")));

            run.Input("set \"Plant Box/Slider\" 450");
            Assert.Contains(": 98%", Plain(run.Show("Sulfur Panel/Reading")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FossilFormationTimeFollowsTheSlider()
        {
            var run = Lab(Fossil, 0);

            // The value must start with 150 followed by a space, so 1500 would not pass.
            run.Input("set \"Formation Panel/Slider\" 150", "frames 2");

            Assert.Contains("Value text=\"150 ", Plain(run.Show("Formation Panel")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DistillationFractionShowsItsBoilingRangeAndCarbons()
        {
            var run = Lab(Fossil, 1);

            // The first fraction must show a 0-20°C boiling range and a 1-4 carbon span.
            run.Input("click \"Fraction Buttons/Button\"");

            var read = Plain(run.Show("Distill Panel"));
            Assert.Contains(": 0-20°C", read);
            Assert.Contains(": 1-4", read);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AlkaneFormulaIsWorkedOutFromTheCarbonCount()
        {
            var run = Lab(Fossil, 2);

            // The first series button gives n = 1, so H = 2·1 + 2 = 4 and the formula is CH4. The
            // first Stepper button must then be disabled.
            run.Input("click \"Series Buttons/Button\"");

            var read = Plain(run.Show("Hydrocarbon Panel/Reading"));
            Assert.Contains("CnH2n+2", read);
            Assert.Contains("H = 2n + 2 = 4", read);
            Assert.Contains("CH4", read);
            Assert.StartsWith("Button [button disabled]", run.Show("Stepper/Button"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GasIsPassedThroughBromineWaterOnce()
        {
            var run = Lab(Fossil, 3);

            // A gas is picked before the Gas Box button is clicked, and after that one pass the
            // button must be disabled.
            run.Input("click \"Gas Buttons/Button\"", "click \"Gas Box/Button\"");

            Assert.StartsWith("Button [button disabled]", run.Show("Gas Box/Button"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FunctionalGroupReactionRunsOnce()
        {
            var run = Lab(Fossil, 4);

            run.Input("click \"Groups Actions/Button\"");

            Assert.StartsWith("Button [button disabled]", run.Show("Groups Actions/Button"));
            Assert.Contains("CH2=CH2 + H2O → CH3-CH2OH", Plain(run.Show("Groups Panel")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PolymerisationRefusesAtRoomTemperature()
        {
            var run = Lab(Fossil, 5);

            // The slider is set to 1000 before the click. The note must contain both that pressure
            // in atm and a 200°C figure.
            run.Input("set \"Polymer Panel/Slider\" 1000", "click \"Polymer Panel/Button\"", "frames 3");

            var note = Plain(run.Show("Polymer Panel/Note Card/Note"));
            Assert.Contains("1000 atm", note);
            Assert.Contains("200°C", note);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // Acid lab (part 9): indicators, pH, titration, gases, hard water, safe water.

        [Fact]
        public void BlueLitmusTurnsRedInLemonJuiceAndMarksItAnAcid()
        {
            var run = Lab(Acid, 0);

            // Two hundred frames let the test finish. Index 3+2 treats the table as three cells a
            // row: 3 skips the header row and 2 picks the third column of the first row.
            run.Input("click \"Action Bar/Button\"", "frames 200");

            Assert.Contains("#FF8787", Cells(run.Show("Notebook"))[3 + 2]);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IndicatorVerdictsFollowTheColourChanges()
        {
            var run = Lab(Acid, 0);

            // Soap water with phenolphthalein turns pink: a base.
            run.Input("click \"Choice Buttons/Button#4\"", "click \"Choice Buttons/Button#8\"",
                "click \"Action Bar/Button\"", "frames 200");
            // 3 + 3*3 + 2 is the third column of the fourth row.
            Assert.Contains("#74C0FC", Cells(run.Show("Notebook"))[3 + 3 * 3 + 2]);

            // Pure water: red litmus alone proves nothing; both litmus papers unchanged make it neutral.
            run.Input("click \"Choice Buttons/Button#3\"", "click \"Choice Buttons/Button#7\"",
                "click \"Action Bar/Button\"", "frames 200");
            // After red litmus alone, the third row's verdict cell holds only ?. Testing with
            // Button#6 as well must turn that cell #8CE99A.
            Assert.Equal("Cell text=\"?\"", Cells(run.Show("Notebook"))[3 + 3 * 2 + 2]);
            run.Input("click \"Choice Buttons/Button#6\"", "click \"Action Bar/Button\"", "frames 200");
            Assert.Contains("#8CE99A", Cells(run.Show("Notebook"))[3 + 3 * 2 + 2]);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void StrongAcidLightsTheBulbMoreThanTheWeakAcid()
        {
            var run = Lab(Acid, 0);

            // Ten frames let the mode switch settle before the action. The panel must then show
            // both 100% and 16%.
            run.Input("click \"Mode Card#2\"", "frames 10", "click \"Action Bar/Button\"", "frames 120");

            string info = Plain(run.Show("Information Panel"));
            Assert.Contains("Value text=\"100%\"", info);
            Assert.Contains("Value text=\"16%\"", info);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PhMeterReadsTheStrongAcidAndTheStrongBase()
        {
            var run = Lab(Acid, 1);

            // After Plain, the reading must start with 1.00 and its closing quote, so a value like
            // 1.001 fails. In the four-column Readings table, index 4+2 is the first row's third
            // cell.
            run.Input("click \"pH Ask/Options/Button\"", "click \"Action Bar/Button\"", "frames 140");
            Assert.StartsWith("Reading text=\"1.00\"", Plain(run.Show("Reading")));
            Assert.Equal("Cell text=\"1.00\"", Cells(run.Show("Readings"))[4 + 2]);

            // Diluted and measured again, HCl answers question 1; NaOH, the same way, answers question 2.
            run.Input("click \"Action Bar/Button#3\"", "frames 300", "click \"Action Bar/Button\"", "frames 140", "frames 240");
            run.Input("click \"pH Ask/Options/Button\"", "click \"Choice Buttons/Button#3\"", "frames 5", "click \"Action Bar/Button\"", "frames 140");
            Assert.StartsWith("Reading text=\"13.00\"", Plain(run.Show("Reading")));
            run.Input("click \"Action Bar/Button#3\"", "frames 300", "click \"Action Bar/Button\"", "frames 140", "frames 240");
            Assert.Contains(" · 3/3", Plain(run.Show("pH Ask/Eyebrow")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OneMillilitreOfBaseNeutralisesATenthOfTheAcid()
        {
            var run = Lab(Acid, 2);

            // The two meters are joined into one string, so the test does not depend on which
            // meter shows each value.
            run.Input("click \"Action Bar/Button#2\"", "frames 150");

            string meters = Plain(run.Show("Meter")) + Plain(run.Show("Meter#2"));
            Assert.Contains("Value text=\"1.90 mmol\"", meters);
            Assert.Contains("Value text=\"1.04\"", meters);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MetalsGiveHydrogenCarbonatesCarbonDioxideAndCopperNoGas()
        {
            var run = Lab(Acid, 3);

            run.Input("click \"Action Bar/Button\"", "frames 20");
            // Cells strips only font tags, so the gas cell is compared with its sub markup. With
            // four columns, 4+1 is the second cell of the first row, 4+4*3+1 of the fourth row and
            // 4+4*2+1 of the third.
            Assert.Equal("Cell text=\"H<sub>2</sub>\"", Cells(run.Show("Tests"))[4 + 1]);

            run.Input("click \"Action Bar/Button#4\"", "click \"Choice Buttons/Button#4\"", "click \"Action Bar/Button\"", "frames 20");
            Assert.Equal("Cell text=\"CO<sub>2</sub>\"", Cells(run.Show("Tests"))[4 + 4 * 3 + 1]);

            run.Input("click \"Action Bar/Button#4\"", "click \"Choice Buttons/Button#3\"", "click \"Action Bar/Button\"", "frames 20");
            string copper = Cells(run.Show("Tests"))[4 + 4 * 2 + 1];
            Assert.DoesNotContain("<sub>2</sub>", copper);
            // The copper row must hold an entry other than the dash, but no subscripted gas
            // formula.
            Assert.NotEqual("Cell text=\"–\"", copper);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SoapLathersInSoftWaterAndMakesScumInHardWater()
        {
            var run = Lab(Acid, 4);

            // Shaking before any soap is refused: nothing is recorded.
            run.Input("click \"Action Bar/Button#2\"", "frames 5");
            // Finding no cell with a color tag shows that no coloured result was recorded for the
            // refused shake.
            Assert.DoesNotContain(Cells(run.Show("Results")), c => c.Contains("color="));

            run.Input("click \"Action Bar/Button\"", "frames 40", "click \"Action Bar/Button#2\"", "frames 90");
            // 4+4+1 is the second cell of the second row; 4+1 below is the same column in the
            // first row.
            Assert.Contains("#ADB5BD", Cells(run.Show("Results"))[4 + 4 + 1]);

            run.Input("click \"Choice Buttons/Button\"", "click \"Action Bar/Button\"", "frames 40",
                "click \"Action Bar/Button#2\"", "frames 90");
            Assert.Contains("#8CE99A", Cells(run.Show("Results"))[4 + 1]);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TubeWellWaterReadsItsPhAndTdsAndBoilingKeepsTheArsenic()
        {
            var run = Lab(Acid, 5);

            run.Input("click \"Choice Buttons/Button\"", "click \"Action Bar/Button#4\"", "frames 150",
                "click \"Action Bar/Button#2\"", "frames 220");
            // Results has five columns here. 5+2 is the first row's third cell, kept with its
            // color tag, and 5+1 below is its second cell, holding pH and TDS in one text.
            Assert.Equal("Cell text=\"<color=#FF8787>0.21</color>\"", Cells(run.Show("Results"))[5 + 2]);

            run.Input("click \"Action Bar/Button\"", "frames 150");
            Assert.Equal("Cell text=\"7.2 / 420\"", Cells(run.Show("Results"))[5 + 1]);
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
