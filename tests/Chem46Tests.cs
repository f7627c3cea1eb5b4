using Xunit;

namespace Tests
{
    // Part 6 (chem-4-6): the chapter 5 valency lab, one topic a job (part 0 to 3).
    // Its texts pass through the app's Bengali font encoding, so asserts read the formula,
    // digits and markup that stay plain.
    public class Chem46Tests
    {
        static Run Valency(int part) => Run.Start("--add", "TorsaTra._SSC.Chemistry.Ch5.Valency.ValencyLab",
            "--field", "ValencyLab.part=" + part);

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

        [Fact]
        public void AWrongCountForChlorineRevealsSeven()
        {
            var run = Valency(0);
            run.Input("frames 2", "click \"Element Buttons/Button#17\"", "click \"Count Buttons/Button#8\"", "frames 1");

            Assert.Contains(" </font>7|</b>", run.Show("Valence Panel"));
        }

        [Fact]
        public void ValencyQuestionWaitsForTheShellAnswer()
        {
            var run = Valency(0);
            run.Input("frames 2");
            string before = run.Show("Valence Panel");

            run.Input("click \"Valency Buttons/Button#2\"", "frames 1");

            Assert.Equal(before, run.Show("Valence Panel"));
        }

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

        [Fact]
        public void AWrongValencyGuessAttachesNoPartner()
        {
            var run = Valency(1);
            run.Input("frames 2", "click \"Answer Buttons/Button#2\"", "click \"Ask Card/Button\"", "frames 30");

            Assert.DoesNotContain("Cl 1", run.Show("Hand Model"));
            Assert.Contains(">?</font>", run.Show("Valency Meters"));
        }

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

        [Fact]
        public void CarbonIsPairedOnlyWithOxide()
        {
            var run = Valency(3);
            run.Input("frames 2", "click \"Positive Buttons/Button#12\"", "frames 1");

            Assert.Contains("= CO</font>", run.Show("Preview"));
        }
    }
}
