using Xunit;

namespace Tests
{
    // Part 4 (taltanor-labs): the second series of chapter labs, under TorsaTra/_TALTANOR.
    public class TaltanorLabsTests
    {
        private const string Physics = "TorsaTra._TALTANOR.Scripts.Physics.";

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

        [Fact]
        public void TrainWithNoAccelerationIsRefusedBeforeTheRun()
        {
            var run = Run.Start("--add", Physics + "Chapter2.TrainBusCatchUp");
            run.Input("type trainInputA 0", "click simulateButton", "frames 3");

            Assert.Contains("Train acceleration must be > 0!", run.Show("catchUpLabel"));
            Assert.Contains("pos=(-8.00, 1.00", run.Show("trainTransform"));
        }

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

        [Fact]
        public void FallingBallKeepsItsTotalEnergy()
        {
            const string E = "EnergyConservationFalling";
            var run = Run.Start("--add", Physics + "Chapter4." + E,
                "--field", E + ".inputM=groupM/inputM", "--field", E + ".sliderM=groupM/sliderM",
                "--field", E + ".inputH=groupH/inputH", "--field", E + ".sliderH=groupH/sliderH",
                "--field", E + ".inputX=groupX/inputX", "--field", E + ".sliderX=groupX/sliderX");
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
            var args = new System.Collections.Generic.List<string> { "--add", Physics + "Chapter4." + W };
            foreach (var p in new[] { "M", "U", "V", "S", "T", "Vconst" })
                args.AddRange(new[] { "--field", $"{W}.input{p}=row{p}/input{p}", "--field", $"{W}.slider{p}=row{p}/slider{p}" });
            var run = Run.Start(args.ToArray());
            run.Input("type inputM 2", "type inputS 10", "click simulateButton", "frames 60");

            Assert.Contains("boxed{W = 16.0", run.Show("eq2ResultTxt"));
            Assert.Contains("F = 1.6 N", run.Show("forceLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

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

        [Fact]
        public void ForceTypedBelowTheRangeIsClampedToItsFloor()
        {
            var run = Run.Start("--add", Physics + "Chapter5.New_Code.PressureSimulator");
            run.Input("type forceInput 20", "click squareButton", "frames 2");

            Assert.Contains("forceInput [input \"100\"]", run.Show("forceInput"));
            Assert.Contains("[slider 100 of 100..2000]", run.Show("forceSlider"));
        }
    }
}
