using System.Collections.Generic;
using Xunit;

namespace Tests
{
    // Part 9 (chemistry-apps): element data and bond simulations, the chemistry chapter labs and the
    // chemistry speed-run game.
    public class ChemistryAppsTests
    {
        // The speed-run module as its scene holds it: everything but the camera left empty, so it
        // generates its notebook, controls and check question.
        private static Run StartMoleModule()
        {
            const string T = "Ixlatia.ChemSpeedrun.M01.MoleModuleController";
            var args = new List<string> { "--add", T };
            foreach (var f in new[] { "notebook", "uiRoot", "btnPlaceDozen", "btnPlaceMole", "btnContinue", "moleSlider",
                         "moleValueLabel", "moleLockDot", "stpToggle", "stpConditionLabel", "btnNoteRoomVolume",
                         "btnReadStpVolume", "checkQuestion" })
                args.AddRange(new[] { "--field", T + "." + f + "=null" });
            return Run.Start(args.ToArray());
        }

        [Fact]
        public void SpeedRunDozenAndMoleAreCountedIntoTheNotebook()
        {
            var run = StartMoleModule();
            run.Input("click m01.p1.step.dozen", "frames 100", "click m01.p1.step.mole", "frames 100");

            Assert.Contains("Value text=\"১২\"", run.Show("EggCounter"));
            Assert.Contains("Readout text=\"৬০০.০০\"", run.Show("GroceryScale"));
            var notebook = run.Show("__LabNotebook");
            Assert.Contains("Value text=\"৬.০২৩ × ১০<sup>২৩</sup>\"", notebook);
            Assert.Contains("MathText text=\"1 mol C = 6.023 × 10<sup>23</sup> atoms = 12 g\"", notebook);
            Assert.Contains("ui.continue [button]", run.Show("M01_Phase1Controls"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpeedRunRefusesTheMoleBeforeTheDozen()
        {
            var run = StartMoleModule();
            run.Input("click m01.p1.step.mole", "frames 40");

            Assert.Contains("m01.p1.step.mole [button disabled]", run.Show("M01_Phase1Controls"));
            Assert.Contains("Value text=\"০\"", run.Show("MoleCounter"));
            Assert.Contains("PromptLabel text=\"বাঁ পাশের দাঁড়িপাল্লায় ১ ডজন ডিম রাখো।\"", run.Show("PromptStrip"));
        }
    }
}
