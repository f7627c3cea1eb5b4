using Xunit;

namespace Tests
{
    // Part 10 (modules): the _SSC and _TALTANOR chapter modules and the DalnoTo labs.
    public class ModulesTests
    {
        private const string Heat = "_SSC.Script.Physic.Cha06Heat_On_Matter.";

        [Fact]
        public void MoleConverterTurnsHalfAMoleOfCarbonDioxideIntoMassVolumeAndParticles()
        {
            var run = Run.Start("--add", "_SSC.Script.Chemistry.Ch6.MoleConverterController");
            run.Input("set sldMoles 0.5");

            Assert.Contains("text=\"22.00 g\"", run.Show("txtScaleReadout"));
            Assert.Contains("text=\"11.20 L\"", run.Show("txtBalloonVolume"));
            Assert.Contains("text=\"3.011 x 10²³\"", run.Show("txtParticleCount"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TemperatureLabConvertsBoilingWaterToFahrenheitAndKelvin()
        {
            var run = Run.Start("--add", Heat + "TemperatureLab");
            run.Input("type inputC 100", "frames 2");

            Assert.Contains("[input \"212.00\"]", run.Show("inputF"));
            Assert.Contains("[input \"373.15\"]", run.Show("inputK"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TemperatureLabKeepsTheLastWorkingWhenTheInputIsNoNumber()
        {
            var run = Run.Start("--add", Heat + "TemperatureLab");
            run.Input("type inputC abc", "frames 2");

            Assert.Contains("= 9/5(30.00) + 32 = 86.00°F", run.Show("mathText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TemperatureChangeOfTenCelsiusIsEighteenFahrenheitAndTenKelvin()
        {
            var run = Run.Start("--add", Heat + "DeltaSimulation");
            run.Input("type inputDeltaC 10", "frames 2");

            Assert.Contains("ΔC=10.0, ΔF=18.0, ΔK=10.0", run.Show("explanationText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LinearExpansionOfSeventeenPerMillionKelvinIsCopper()
        {
            var run = Run.Start("--add", Heat + "LinearExpansionLab");
            run.Input("set l2Slider 100.051", "frames 2");

            Assert.Contains("=17.0 × 10<sup>-6</sup>", run.Show("alphaText"));
            Assert.Contains("(Copper)", run.Show("materialText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LinearExpansionOutsideEveryMetalsBandNamesNoMetal()
        {
            var run = Run.Start("--add", Heat + "LinearExpansionLab");
            run.Input("type l1Input 200", "type t2Input 136.89", "set l2Slider 200.046", "frames 2");

            Assert.Contains("=2.3 × 10<sup>-6</sup>", run.Show("alphaText"));
            Assert.Contains("text=\"\"", run.Show("materialText"));
        }

        [Fact]
        public void FreeFallFromFortyFourMetresTakesThreeSecondsAndEndsAtTwentyNineMetresASecond()
        {
            var run = Run.Start("--add", "_TALTANOR.Script.Physic.Chapter2Motion.GravityMotionSimulators");
            run.Input("type inputH 44.1", "frames 2");

            Assert.Contains("t = 3.00\\\\ \\\\text{s}", run.Show("sResultTxt"));
            Assert.Contains("v = 29.4\\\\ \\\\text{ms}", run.Show("vResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
