using Xunit;

namespace Tests
{
    // Part 3 (ssc-physics): the SSC physics chapter labs.
    public class SscPhysicsTests
    {
        private const string Ns = "TorsaTra._SSC.Scripts.Physics.";

        // --- Chapter 2: motion ---

        [Fact]
        public void TwoBusesCatchUpSolvesTheMeetingTimeAndDistance()
        {
            var run = Run.Start("--add", Ns + "Chapter2.TwoBusesCatchUp");
            run.Input("type bus1InputU 4", "type bus2InputU 12", "click simulateButton", "frames 5");

            // t = 2(u2 - u1) / (a1 - a2) = 2 × 8 / 1; S = u1 t + ½ a1 t² = 64 + 384.
            Assert.Contains(@"t = 16.00", run.Show("eq1ResultTxt"));
            Assert.Contains(@"S = 448.0", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TwoBusesCatchUpRefusesASlowerSecondBus()
        {
            var run = Run.Start("--add", Ns + "Chapter2.TwoBusesCatchUp");
            run.Input("type bus1InputU 12", "type bus2InputU 4", "click simulateButton", "frames 5");

            Assert.DoesNotContain("text=\"\"", run.Show("catchUpLabel"));
            Assert.Contains("t = 0.0 s", run.Show("timeLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarTruckOvertakeFindsBothMeetings()
        {
            var run = Run.Start("--add", Ns + "Chapter2.CarTruckOvertake");
            run.Input("type carInputV 20", "type truckInputA 2", "type truckInputD 50", "click simulateButton", "frames 5");

            // 20t = 50 + t²: t = 10 ∓ √50.
            Assert.Contains(@"t_1 = 2.93", run.Show("eq2ResultTxt"));
            Assert.Contains(@"S_1 = 58.6", run.Show("eq2ResultTxt"));
            Assert.Contains(@"t_2 = 17.07", run.Show("eq3ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TigerDeerCatchUpSolvesTheQuadratic()
        {
            var run = Run.Start("--add", Ns + "Chapter2.TigerDeerCatchUp");
            run.Input("type tigerInputA 4", "type deerInputV 10", "type deerInputD 12", "click simulateButton", "frames 5");

            // t = (V + √(V² + 2ad)) / a = (10 + 14) / 4; S = ½at².
            Assert.Contains(@"t = 6.00", run.Show("eq1ResultTxt"));
            Assert.Contains(@"S = 72.0", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void UpwardMovingSolvesVelocityAndHeightFromUAndT()
        {
            var run = Run.Start("--add", Ns + "Chapter2.UpwardMoving");
            run.Input("type inputU 19.6", "type inputT 1", "click simulateButton", "frames 5");

            Assert.Contains("v = 9.8 ms<sup>-1</sup>\\nh = 14.7 m", run.Show("resultShowText"));
            Assert.Contains("[input \"9.80\" disabled]", run.Show("inputV"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void UpwardProjectileGivesPeakHeightAndFlightTime()
        {
            var run = Run.Start("--add", Ns + "Chapter2.UpwardProjectile");
            run.Input("type inputU 19.6", "click simulateButton", "frames 5");

            Assert.Contains("H = 19.6 m\\nT = 4 s\\nt<sub>max</sub> = 2 s", run.Show("resultShowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Chapter 4: work and energy ---

        [Fact]
        public void EnergyConservationUpwardsStartsWithAllEnergyKinetic()
        {
            var run = Run.Start("--add", Ns + "Chapter4.EnergyConservationUpwards",
                "--field", "EnergyConservationUpwards.inputX=groupX/inputX", "--field", "EnergyConservationUpwards.sliderX=groupX/sliderX");
            run.Input("type inputM 2", "type inputU 10", "click playButton", "frames 5");

            Assert.Contains(@"E_k = 100.00", run.Show("eq2ResultTxt"));
            Assert.Contains(@"E = 100.00", run.Show("totalEnergy"));
            Assert.DoesNotContain("inputX", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyRatioFallingFindsTheHeightWherePotentialIsNTimesKinetic()
        {
            var run = Run.Start("--add", Ns + "Chapter4.EnergyRatioFalling");
            run.Input("type inputM 2", "type inputH 100", "type inputN 3", "click playButton", "frames 5");

            Assert.Contains("x = 75", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnergyRatioUpwardsFindsTheHeightFromTheLaunchSpeed()
        {
            var run = Run.Start("--add", Ns + "Chapter4.EnergyRatioUpwards");
            run.Input("type inputM 2", "type inputU 20", "type inputN 3", "click playButton", "frames 5");

            // x = n u² / (2g(n + 1)) = 3 × 400 / 78.4.
            Assert.Contains(@"x = 15.306", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void KineticEnergyUpwardsUsesTheSpeedAtTheMeasuredPoint()
        {
            var run = Run.Start("--add", Ns + "Chapter4.KineticEnergyUpwards",
                "--field", "KineticEnergyUpwards.inputT=gT/inputT", "--field", "KineticEnergyUpwards.sliderT=gT/sliderT",
                "--field", "KineticEnergyUpwards.inputH=gH/inputH", "--field", "KineticEnergyUpwards.sliderH=gH/sliderH");
            run.Input("type inputM 2", "type inputU 20", "click simulateButton", "frames 5");

            // Mode 0 keeps v = 19.6: Ek = ½ × 2 × 19.6².
            Assert.Contains(@"E_k = 384.16", run.Show("eq1ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PotentialEnergyUpwardsGivesTheHeightAndEnergyAfterT()
        {
            var run = Run.Start("--add", Ns + "Chapter4.PotentialEnergyUpwards",
                "--field", "PotentialEnergyUpwards.inputV=gV/inputV", "--field", "PotentialEnergyUpwards.sliderV=gV/sliderV",
                "--field", "PotentialEnergyUpwards.inputH=gH/inputH", "--field", "PotentialEnergyUpwards.sliderH=gH/sliderH");
            run.Input("type inputM 2", "type inputU 40", "type inputT 2", "click simulateButton", "frames 5");

            // h = ut − ½gt² = 80 − 19.6; Ep = mgh.
            Assert.Contains(@"h = 60.4", run.Show("eq1ResultTxt"));
            Assert.Contains(@"E_p = 1183.84", run.Show("eq2ResultTxt"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
