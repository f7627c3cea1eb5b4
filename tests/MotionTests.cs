using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Part 2 (motion): 001's distance-time simulator and the motion, force and mirror labs.
    public class MotionTests
    {
        const string Simulator = "PhysicsSim.SimulationController";

        [Fact]
        public void SimulatorAppliesTheThreeSegmentsTotalsTheJourneyAndPlaysIt()
        {
            var run = Run.Start("--add", Simulator);
            // Each segment's reference values stand in the fields: OA 0→15 in 6 s, AB 15→15 in 4 s, BC 15→0 in 6 s.
            run.Input("click buttonApply");
            Assert.Contains("a = 2.5 ms<sup>-2</sup>   |   s = 45 m", run.Show("resultOA"));
            Assert.Contains("Phase AB", run.Show("hintText"));

            run.Input("click buttonApply", "click buttonApply");
            Assert.Contains("a = 0 ms<sup>-2</sup>   |   s = 60 m", run.Show("resultAB"));
            Assert.Contains("a = -2.5 ms<sup>-2</sup>   |   s = 45 m", run.Show("resultBC"));
            Assert.Contains("text=\"150 m\"", run.Show("totalDistText"));
            Assert.Contains("buttonPlay [button]", run.Show("buttonPlay"));
            // The question table holds the journey's (t, v) columns, two a segment, running on from t = 0.
            var table = string.Join(" ", Regex.Matches(run.Show("questionTable"), "text=\"([^\"]*)\"").Select(m => m.Groups[1].Value).Skip(1));
            Assert.Equal("সময়\\nt(s) 0 3 6 8 10 13 16 বেগ\\nv(ms<sup>-1</sup>) 0 7.5 15 15 15 7.5 0", table);

            run.Input("click buttonPlay", "frames 20");
            Assert.Contains("text=\"Acceleration\"", run.Show("telePhase"));
            Assert.DoesNotContain("Distance = 0.0 m", run.Show("teleDist"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SimulatorRejectsAZeroTimeAndABrokenContinuationAndKeepsTheEarlierResult()
        {
            var run = Run.Start("--add", Simulator);
            run.Input("type inputT 0", "click buttonApply");
            Assert.Contains("Warning: Time (t) must be > 0", run.Show("messageText"));
            Assert.Contains("Awaiting input...", run.Show("resultOA"));

            run.Input("type inputT 6", "click buttonApply", "type inputU 10", "click buttonApply");
            Assert.Contains("Warning: Continuation: AB", run.Show("messageText"));
            Assert.Contains("s = 45 m", run.Show("resultOA"));
            Assert.Contains("Awaiting input...", run.Show("resultAB"));
        }

        [Fact]
        public void SimulatorAsksForTheEarlierSegmentsInContinuousModeButNotInSingleMode()
        {
            var run = Run.Start("--add", Simulator);
            run.Input("set segmentDropdown BC", "click buttonApply");
            Assert.Contains("Warning: Before OA", run.Show("messageText"));

            run.Input("set modeDropdown Single", "set segmentDropdown BC", "click buttonApply");
            Assert.Contains("a = -2.5 ms<sup>-2</sup>   |   s = 45 m", run.Show("resultBC"));
            Assert.Contains("text=\"45 m\"", run.Show("totalDistText"));
            Assert.Contains("Single mode: only segment BC", run.Show("hintText"));
            Assert.EndsWith(" 0 3 6 বেগ\\nv(ms<sup>-1</sup>) 15 7.5 0",
                string.Join(" ", Regex.Matches(run.Show("questionTable"), "text=\"([^\"]*)\"").Select(m => m.Groups[1].Value)));
        }

        [Fact]
        public void PressureLabWorksOutForceAreaAndPressureForEachShape()
        {
            var run = Run.Start("--add", "PhysicsSim.PressureSim");
            Assert.Contains("P = F ÷ A = 49 ÷ 0.01 = 4,900 Pa", run.Show("stepsText"));

            run.Input("set shapeDropdown 1");
            Assert.Contains("A = L × B = 0.15 × 0.1 = 0.015 m²", run.Show("stepsText"));
            Assert.Contains("text=\"3,267 Pa\"", run.Show("pressureText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PowerConceptShowsTheWorkAndEachMotorsPower()
        {
            var run = Run.Start("--add", "PhysicsSim.PowerConceptController");
            Assert.Contains("W = mgh = 490 × 8 = <b>3920 J</b>", run.Show("derivationText"));
            Assert.Contains("text=\"P = 392 W\"", run.Show("motor2PowerText"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            [Fact]
        public void EnergyLabFindsTheHeightWhereOneEnergyIsNTimesTheOther()
        {
            var run = Run.Start("--add", "PhysicsLab.Energy.EnergySimulationController");
            Assert.Contains("text=\"x = 33.33 m\"", run.Show("targetHeightText"));

            run.Input("set heightSlider 90", "set multiplierSlider 3");
            Assert.Contains("text=\"x = 3h / (3 + 1)\"", run.Show("formulaText"));
            Assert.Contains("text=\"x = 67.5 m\"", run.Show("targetHeightText"));

            run.Input("click ekEqualsNTimesEpButton");
            Assert.Contains("text=\"Ek = 3 × Ep\"", run.Show("conditionText"));
            Assert.Contains("text=\"x = 22.5 m\"", run.Show("targetHeightText"));

            run.Input("type heightInput abc");
            Assert.Contains("[input \"90 m\"]", run.Show("heightInput"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MirrorLabLocatesTheImageForConcaveAndConvexMirrors()
        {
            var run = Run.Start("--add", "MirrorSim.MirrorUIBindings");
            Assert.Contains("u = 2 m   |   v = 2 m   |   m = -1x   |   Real Image, Inverted, Same size", run.Show("objectReadoutText"));

            run.Input("set objectDistanceSlider 0.5", "frames 10");
            Assert.Contains("v = -1 m   |   m = 2x   |   Virtual Image, Upright, Enlarged", run.Show("objectReadoutText"));

            run.Input("set mirrorTypeDropdown Convex", "frames 10");
            Assert.Contains("Convex Mirror   |   R = -2 m   |   f = -1 m", run.Show("mirrorReadoutText"));
            Assert.Contains("v = -0.333 m   |   m = 0.667x   |   Virtual Image, Upright, Diminished", run.Show("objectReadoutText"));

            run.Input("type radiusInput 4", "frames 10");
            Assert.Contains("Concave Mirror   |   R = 4 m   |   f = 2 m", run.Show("mirrorReadoutText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BulletLabWorksOutTheDecelerationAndFiresThroughTheBlock()
        {
            var run = Run.Start("--add", "BulletLab.BulletLab", "--field", "BulletLab.BulletLab.fireFallbackDelay=0");
            run.Input("set presetDropdown 1");
            Assert.Contains("a = -23438 ms<sup>-2</sup>", run.Show("answerText"));
            Assert.Contains("= 1.333 cm", run.Show("answerText"));

            run.Input("click playButton", "frames 20");
            Assert.DoesNotContain("t = 0.00 s", run.Show("readT"));
            Assert.DoesNotContain("text=\"0.00 cm\"", run.Show("readDepth"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            [Fact]
        public void NumberSystemConverterShowsBinaryOctalAndHexAndTakesNoNegatives()
        {
            var run = Run.Start("--add", "Phys.HSC_Part2.CH10.NumberSystemVisualizer");
            run.Input("type decimalInput 45", "click convertButton");
            Assert.Contains("text=\"101101\"", run.Show("binaryText"));
            Assert.Contains("text=\"55\"", run.Show("octalText"));
            Assert.Contains("text=\"2D\"", run.Show("hexText"));

            run.Input("type decimalInput -3", "click convertButton");
            Assert.Contains("text=\"0\"", run.Show("binaryText"));
            Assert.Contains("[input \"0\"]", run.Show("decimalInput"));
        }

        [Fact]
        public void AmplifierMultipliesTheInputAndSaturatesAtItsCap()
        {
            var run = Run.Start("--add", "Phys.HSC_Part2.CH10.WaveAmplifierBySlider");
            run.Input("set inputSlider 0.5");
            Assert.Contains("text=\"Input Volume 0.15\"", run.Show("inputVolumeText"));
            Assert.Contains("text=\"Output Volume 0.80\"", run.Show("outputVolumeText"));

            run.Input("set inputSlider 1");
            Assert.Contains("text=\"Output Volume 1.00\"", run.Show("outputVolumeText"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
