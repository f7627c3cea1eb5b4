using System.Text.RegularExpressions;
using Utilities.TextRenderSystem;
using Xunit;

namespace Tests
{
    // Part 7 (chem-7-8): the equilibrium lab (Le Chatelier), driven as a person would.
    public class Chem78Tests
    {
        private const string Equilibrium = "TorsaTra._SSC.Chemistry.Ch7.Equilibrium.EquilibriumLab";

        // The lab shows its Bangla through the app's font conversion; a word is found in that form.
        private static string Shown(string word) => MultiLangText.Process(word);

        private static int Percent(string meter) => int.Parse(Regex.Match(meter, "Value text=\"(\\d+)").Groups[1].Value);

        [Fact]
        public void EquilibriumLabRightPredictionIsPraisedAndTheReactionMakesProduct()
        {
            var run = Run.Start("--add", Equilibrium);
            Assert.Equal(0, Percent(run.Show("Meter")));

            run.Input("click \"Options/Button#2\"", "frames 60");

            Assert.Contains(Shown("ঠিক"), run.Show("Note"));
            Assert.InRange(Percent(run.Show("Meter")), 1, 99);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumLabWrongPredictionIsNotPraised()
        {
            var run = Run.Start("--add", Equilibrium);

            run.Input("click \"Options/Button\"", "frames 2");

            string note = run.Show("Note");
            Assert.Contains(Shown("দেখা"), note);
            Assert.DoesNotContain(Shown("ঠিক"), note);
        }

        [Fact]
        public void EquilibriumLabRefusesAChangeBeforeEquilibrium()
        {
            var run = Run.Start("--add", Equilibrium);
            run.Input("click \"Options/Button#2\"", "frames 2");

            run.Input("click \"Action Bar/Button\"", "frames 2");

            Assert.Contains(Shown("পৌঁছাতে"), run.Show("Note"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumLabFreeModeNo2PressureFallsAsN2O4Forms()
        {
            var run = Run.Start("--add", Equilibrium);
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

            run.Input("set তাপমাত্রা 520", "frames 2");

            Assert.Contains("520", run.Show("Badge"));
            Assert.Contains("Value text=\"520", run.Show("Free Controls"));
        }
    }
}
