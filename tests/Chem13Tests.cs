/*
 * Drives the code-built chemistry labs of chapters 1 to 3 through Run. Each test starts one lab
 * type with its part field set, feeds it clicks, slider settings and frame counts, and checks the
 * text that Show gives for named objects. The labs wrap Latin digits and punctuation in a font tag
 * while Bangla text stays outside it, so most expected strings are spliced around the Latin
 * constant. Most tests also require that no script threw, via ScriptExceptions.
 */
using Xunit;

namespace Tests
{
    // Part 5 (chem-1-3): the code-built chemistry labs of chapters 1-3, one job a topic (`part`).
    public class Chem13Tests
    {
        /// <summary>
        /// The font tag that opens a Latin run, with its quotes appearing as backslash-quote in the
        /// text Show gives, which is why the literal is escaped twice.
        /// </summary>
        private const string Latin = "<font=\\\"LiberationSans SDF\\\">";

        /// <summary>
        /// Adds the lab type and sets its part field, which chooses the topic the lab builds. The
        /// field is addressed by the full type name.
        /// </summary>
        private static Run Lab(string type, int part) =>
            Run.Start("--add", type, "--field", type + ".part=" + part);

        /// <summary>
        /// The chapter one concept lab; the tests below use parts 0 to 5.
        /// </summary>
        private static Run Concept(int part) => Lab("TorsaTra._SSC.Chemistry.Ch1.Concept.ConceptLab", part);

        // "a/b" as the labs print it: Bangla text with the Latin slash in its own font.
        private static string Of(int a, int b) => a + Latin + "/</font>" + b;

        [Fact]
        public void MangoRipensADayWhenTheDaysRunByThemselves()
        {
            var run = Concept(0);
            run.Input("click \"Mango Panel/Switch Row\"", "frames 160");

            // Unlike the Of form, this badge puts spaces around the slash, so the expected text is
            // spelled out; it reads 1 of 8 after the switch row has run for 160 frames.
            Assert.Contains("1" + Latin + " / </font>8", run.Show("Badge"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AnAntacidTabletRaisesTheStomachPh()
        {
            var run = Concept(1);
            // The pH starts at 1.0, with the decimal point in its own Latin run; one tablet and
            // 120 frames later the same card must read 2.0.
            Assert.Contains("pH </font>1" + Latin + ".</font>0", run.Show("pH Card"));

            run.Input("click \"Antacid Actions/Button\"", "frames 120");

            Assert.Contains("pH </font>2" + Latin + ".</font>0", run.Show("pH Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheFurnaceHeatsTheChosenMetal()
        {
            var run = Concept(2);
            // The slider is set after the metal is chosen, and the title block joins the slider's
            // 1200 °C with the chosen metal's symbol, Cu.
            run.Input("click \"Metal Buttons/Button\"", "set \"Alchemy Panel/Slider\" 1200");

            Assert.Contains("1200" + Latin + "°C · Cu</font>", run.Show("Title Block"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ACastAlloyLeavesNoMoltenPoolInTheCrucible()
        {
            var run = Concept(2);
            // Two metal buttons pick the alloy's parts, 200 frames at 1200 °C melt them, and the
            // casting action gets 120 more frames to finish.
            run.Input("click \"Metal Buttons/Button#1\"", "click \"Metal Buttons/Button#2\"", "set \"Alchemy Panel/Slider\" 1200",
                "frames 200", "click \"Alchemy Actions/Button\"", "frames 120");

            // Show with no name gives the whole stage, so the ingot's presence and the pool's
            // absence are checked across every object.
            var stage = run.Show();
            Assert.Contains("Ingot pos=", stage);
            Assert.DoesNotContain("Molten Pool", stage);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ResearchMovesToItsNextStep()
        {
            var run = Concept(3);
            // The research steps start at 1 of 6, and a single click on the step card's button
            // must move the badge to 2 of 6.
            Assert.Contains(Of(1, 6), run.Show("Badge"));

            run.Input("click \"Step Card/Button\"");

            Assert.Contains(Of(2, 6), run.Show("Badge"));
        }

        [Fact]
        public void EachSafetyItemWornCountsTowardsReadiness()
        {
            var run = Concept(4);
            // One worn item counts as 1 of the 5 on the ready card.
            run.Input("click \"Safety Panel/Switch Row\"");

            Assert.Contains(Of(1, 5), run.Show("Ready Card"));
        }

        [Fact]
        public void TheHazardSignOfABottleIsJudged()
        {
            // "হয়নি" (not right) for the explosive sign on petrol, "ঠিক" (right) for the flammable one.
            var wrong = Concept(5);
            // Each sign is clicked on a run of its own, so the wrong and the right answer do not
            // share any state.
            wrong.Input("click \"Sign 1\"");
            Assert.Contains("<b>nqwb|</b>", wrong.Show("Note Card"));

            var right = Concept(5);
            right.Input("click \"Sign 2\"");
            Assert.Contains("<b>wVK" + Latin + "!</b>", right.Show("Note Card"));
            // A right judgement also moves the badge to 1 of 9.
            Assert.Contains(Of(1, 9), right.Show("Badge"));
        }
            /// <summary>
            /// The chapter three atomic-model lab; the tests below use parts 0 to 3.
            /// </summary>
            private static Run Atomic(int part) => Lab("TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicModelLab", part);

        [Fact]
        public void TheSolarComparisonRenamesNucleusAndElectron()
        {
            var run = Atomic(0);
            // The second mode card switches the view to the solar comparison, which renames both
            // labels.
            run.Input("click \"Mode Row/Mode Card#2\"");

            // "সূর্য" (sun) and "গ্রহ" (planet).
            Assert.Contains("text=\"m~h©\"", run.Show("Nucleus Label"));
            Assert.Contains("text=\"MÖn\"", run.Show("Electron Label"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AReleasedElectronSpiralsInwards()
        {
            var run = Atomic(1);
            // The info card starts at 100 %; after the electron is released and 90 frames pass,
            // that reading must have changed.
            Assert.Contains("100" + Latin + "%</font>", run.Show("Info Card"));

            run.Input("click \"Mode Card\"", "frames 90");

            Assert.DoesNotContain("100" + Latin + "%</font>", run.Show("Info Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AnAbsorbedPhotonLiftsTheElectronToTheChosenShell()
        {
            var run = Atomic(2);
            // The second button asks for shell n = 2. After 130 frames the card shows the L shell
            // and E = −3.40, which matches −13.6 / n² = −13.6 / 4.
            run.Input("click \"Buttons/Button#2\"", "frames 130");

            Assert.Contains("n = </font>2" + Latin + " (L) · E = -</font>3" + Latin + ".</font>40", run.Show("Info Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AShellAskedForMidJumpIsIgnored()
        {
            var run = Atomic(2);
            // The third button is pressed while the jump to n = 2 is still running, so the card
            // must still end on n = 2 (L) rather than n = 3.
            run.Input("click \"Buttons/Button#2\"", "click \"Buttons/Button#3\"", "frames 130");

            Assert.Contains("n = </font>2" + Latin + " (L)", run.Show("Info Card"));
        }

        [Fact]
        public void TheMultiElectronViewShowsHelium()
        {
            var run = Atomic(3);
            // The second mode card switches to the multi-electron view.
            run.Input("click \"Mode Card#2\"");

            // "হিলিয়াম · ২টি ইলেকট্রন"
            Assert.Contains("wnwjqvg" + Latin + " · </font>2wU", run.Show("Badge"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            /// <summary>
            /// The chapter three element-symbol lab; the tests below use parts 0 to 4.
            /// </summary>
            private static Run Elements(int part) => Lab("TorsaTra._SSC.Chemistry.Ch3.ElementSymbols.ElementsLab", part);

        [Fact]
        public void BreakingWaterJudgesTheCompoundGuessRight()
        {
            var run = Elements(0);
            // Substance button #4 picks water, the second guess button gives the compound guess,
            // and the action button breaks the water to judge the guess.
            run.Input("click \"Substances/Button#4\"", "click \"Guess Buttons/Button#2\"", "click \"Actions/Button\"");

            // "উত্তরটি সঠিক হয়েছে!" (the answer is right)
            Assert.Contains("mwVK" + Latin + " </font>n‡q‡Q", run.Show("Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BreakingWaterJudgesTheElementGuessWrong()
        {
            var run = Elements(0);
            // Same water, but the first guess button gives the element guess, which the note card
            // must judge wrong.
            run.Input("click \"Substances/Button#4\"", "click \"Guess Buttons/Button\"", "click \"Actions/Button\"");

            // "উত্তরটি সঠিক হয়নি।" (the answer is not right)
            Assert.Contains("mwVK" + Latin + " </font>nqwb|", run.Show("Note Card"));
        }

        [Fact]
        public void JoiningTwoHydrogensAndAnOxygenAsksAboutWater()
        {
            var run = Elements(1);
            // Pair button #4 joins two hydrogens and one oxygen, and the join controls then ask
            // about water.
            run.Input("click \"Pairs/Button#4\"");

            // "দুটি হাইড্রোজেন (H) আর একটি অক্সিজেন (O)"
            Assert.Contains("`ywU" + Latin + " </font>nvB‡Wªv‡Rb" + Latin + " (H) </font>", run.Show("Join Controls"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PickingAnElementShowsItsName()
        {
            var run = Elements(2);
            // The English name appears inside the Latin font tag.
            run.Input("click \"Elements a/Button\"");

            Assert.Contains(Latin + "Hydrogen</font>", run.Show("English"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PickingAMoleculeReadsItsFormula()
        {
            var run = Elements(3);
            // The formula floats on an object named Formula over the stage, so the check runs on
            // the whole stage.
            run.Input("click \"Molecules/Button#5\"");

            // The floating formula over the stage.
            Assert.Contains("Formula text=\"" + Latin + "HCl</font>\" pos=", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AProtonMoreMakesHydrogenHelium()
        {
            var run = Elements(4);
            // One added proton turns H into He. The arrow between them is set in the math font,
            // and the expected text ends at a closing colour tag.
            run.Input("click \"Stepper/Button#2\"");

            Assert.Contains(": H </font><font=\\\"MathFont\\\">→</font>" + Latin + " He</color>", run.Show("Flash"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            /// <summary>
            /// The chapter two matter lab; the tests below use parts 0 to 4.
            /// </summary>
            private static Run Matter(int part) => Lab("TorsaTra._SSC.Chemistry.Ch2.Matter.MatterLab", part);

        [Fact]
        public void WarmedWaterIsLiquid()
        {
            var run = Matter(0);
            // At 50 °C the badge joins substance, state and temperature with middle dots, each dot
            // starting a Latin run.
            run.Input("set \"Particles Panel/Slider\" 50");

            // "পানি · তরল · 50°C"
            Assert.Contains("cvwb" + Latin + " · </font>Zij" + Latin + " · </font>50", run.Show("Badge"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheRingFormsNearTheHydrogenChlorideEnd()
        {
            var run = Matter(1);
            // Guess button #3 names the end where the ring should form. The action places the
            // cotton, and 240 frames let the gases meet before the guess is judged.
            run.Input("click \"Guess Buttons/Button#3\"", "click \"Cotton Actions/Button\"", "frames 240");

            // "অনুমান ঠিক!" (the guess is right)
            Assert.Contains("<b>Abygvb" + Latin + " </font>wVK" + Latin + "!</b>", run.Show("Cotton Panel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HydrogenMixesThroughTheBoxOnceThePartitionLifts()
        {
            var run = Matter(2);
            // Before the partition lifts, the mix card reads 0 %.
            Assert.Contains("Value text=\"0" + Latin + "%</font>\"", run.Show("Mix Card"));

            // The first gas button chooses hydrogen and the spread action lifts the partition; 150
            // frames must take the reading off 0 %.
            run.Input("click \"Gas Buttons/Button\"", "click \"Spread Actions/Button\"", "frames 150");

            Assert.DoesNotContain("Value text=\"0" + Latin + "%</font>\"", run.Show("Mix Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheLighterGasLeavesItsBalloonFaster()
        {
            var run = Matter(2);
            run.Input("click \"Mode Buttons/Button#2\"", "click \"Spread Actions/Button\"", "frames 100");

            // Each balloon's remaining amount is the first run of digits in a Value text, so
            // exactly two matches are expected, balloon A first.
            var values = System.Text.RegularExpressions.Regex.Matches(run.Show("Balloon Card"), @"Value text=""(\d+)");
            Assert.Equal(2, values.Count);
            // Balloon A holds helium (4), balloon B oxygen (32): helium has less left.
            Assert.True(int.Parse(values[0].Groups[1].Value) < int.Parse(values[1].Groups[1].Value));
        }

        [Fact]
        public void TheBurnerWarmsTheIceToItsMeltingPoint()
        {
            var run = Matter(3);
            // With the burner on for 60 frames, the badge must read 0.0 °C, the melting point of
            // ice.
            run.Input("click \"Latent Panel/Switch Row\"", "frames 60");

            Assert.Contains("· </font>0" + Latin + ".</font>0" + Latin + "°C</font>", run.Show("Badge"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBurnerHeatsTheChosenSolid()
        {
            var run = Matter(4);
            // The sublimation card starts at 0 %, and 60 frames of the burner must take it off
            // zero.
            Assert.Contains("Value text=\"0" + Latin + "%</font>\"", run.Show("Sublime Card"));

            run.Input("click \"Sublime Panel/Switch Row\"", "frames 60");

            Assert.DoesNotContain("Value text=\"0" + Latin + "%</font>\"", run.Show("Sublime Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

            /// <summary>
            /// The chapter three isotope lab; the tests below use parts 0 to 3.
            /// </summary>
            private static Run Isotope(int part) => Lab("TorsaTra._SSC.Chemistry.Ch3.Isotope.IsotopeLab", part);

        [Fact]
        public void ANeutronMoreMakesCarbonThirteen()
        {
            var run = Isotope(0);
            // Element button #6 picks carbon with six protons, and stepper button #2 adds a
            // neutron, giving 6 + 7 = 13 as the mass number.
            run.Input("click \"Element Buttons/Button#6\"", "click \"Stepper/Button#2\"");

            // "কার্বন-১৩ · প্রোটন ৬, নিউট্রন ৭"
            Assert.Contains("Kve©b" + Latin + "-</font>13" + Latin + " · </font>", run.Show("Badge"));
            Assert.Contains("</font>wbDUªb" + Latin + " </font>7", run.Show("Badge"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarbonFourteenIsOnlyARadioactiveTraceInNature()
        {
            var run = Isotope(0);
            // Natural-isotope button #3 picks carbon-14. The notation shows mass number 14, and
            // the status reads radioactive instead of a percentage.
            run.Input("click \"Element Buttons/Button#6\"", "click \"Natural Isotopes/Button#3\"");

            Assert.Contains("Mass Number text=\"" + Latin + "14</font>\"", run.Show("Notation"));
            // "(তেজস্ক্রিয়)" (radioactive), not an abundance in percent.
            Assert.Contains("(</font>‡ZRw¯Œq" + Latin + ")</font>", run.Show("Status"));
        }

        [Fact]
        public void TheNeutronStepperStopsAtHydrogensLightestIsotope()
        {
            var run = Isotope(0);
            // The first stepper button removes a neutron from hydrogen. The neutron count reaches
            // 0 and that button turns disabled, since no lighter isotope exists.
            run.Input("click \"Stepper/Button\"");

            Assert.Contains("Button [button disabled]", run.Show("Stepper"));
            Assert.Contains("</font>wbDUªb" + Latin + " </font>0", run.Show("Badge"));
        }

        [Fact]
        public void ChlorinesIsotopesStandSideBySide()
        {
            var run = Isotope(0);
            // The second mode card opens the comparison and compare button #3 picks chlorine; its
            // isotopes 35 and 37 show as 17 protons with 17 + 18 and 17 + 20 neutrons.
            run.Input("click \"Mode Row/Mode Card#2\"", "click \"Compare Controls/Button#3\"");

            var compare = run.Show("Compare");
            Assert.Contains("p </font>17" + Latin + " · n </font>18", compare);
            Assert.Contains("p </font>17" + Latin + " · n </font>20", compare);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AluminiumBalancesTwentySevenUnitWeights()
        {
            var run = Isotope(1);
            // Going by their names, each guessFive press raises the guess by five and each
            // fiveWeights press adds five weights. Five of each make 25, and the two Button#2
            // presses bring the pan to 27, the count the badge must show.
            const string guessFive = "click \"Predict Card/Mode Row/Button#2\"", fiveWeights = "click \"Balance Panel/Mode Row/Button#3\"";
            run.Input(guessFive, guessFive, guessFive, guessFive, guessFive, "click \"Predict Card/Button\"",
                fiveWeights, fiveWeights, fiveWeights, fiveWeights, fiveWeights,
                "click \"Balance Panel/Mode Row/Button#2\"", "click \"Balance Panel/Mode Row/Button#2\"");

            // "ভারসাম্য" (balanced) at 27 weights.
            Assert.Contains("Value text=\"fvimvg¨\"", run.Show("Info Card"));
            Assert.Contains("27wU", run.Show("Badge"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WeightsWaitForAGuessAndTooManyTipTheBeam()
        {
            var run = Isotope(1);
            // Weights added before a guess is confirmed are not placed, so the badge stays at 0.
            run.Input("click \"Atom Buttons/Button\"", "click \"Balance Panel/Mode Row/Button#3\"");
            Assert.Contains("0wU", run.Show("Badge"));

            // Hydrogen is about one unit: five weights are too many, "ডান দিক ভারী" (the right is heavier).
            run.Input("click \"Predict Card/Button\"", "click \"Balance Panel/Mode Row/Button#3\"");
            Assert.Contains("Value text=\"Wvb" + Latin + " </font>w`K" + Latin + " </font>fvix\"", run.Show("Info Card"));
        }

        [Fact]
        public void BoronsAverageMassComesFromItsTwoIsotopes()
        {
            var run = Isotope(2);
            // The panel opens on chlorine at 35.5, and button #2 switches to boron at 10.8. At 50
            // % the average of boron-10 and boron-11 is (10 + 11) / 2 = 10.5.
            Assert.Contains(Latin + "35.5</font>", run.Show("Info Card"));

            run.Input("click \"Average Panel/Element Buttons/Button#2\"");
            Assert.Contains(Latin + "10.8</font>", run.Show("Info Card"));

            run.Input("set \"Percent Slider\" 50");
            Assert.Contains(Latin + "10.5</font>", run.Show("Info Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CarbonAndTwoOxygensWeighFortyFourAndMeetTheChallenge()
        {
            var run = Isotope(3);
            // The first molecule-panel button starts the challenge. Carbon and two oxygens weigh
            // 12 + 2 × 16 = 44, which meets the challenge and scores one.
            run.Input("click \"Molecule Panel/Button\"", "click \"Atom C\"", "click \"Atom O\"", "click \"Atom O\"");

            Assert.Contains(Latin + " = 44</font>", run.Show("Badge"));
            // "পেরেছেন ১টি" (one solved)
            Assert.Contains("‡c‡i‡Qb" + Latin + " </font>1wU", run.Show("Challenge Card/Score"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThreeHydrogensAreNoMolecule()
        {
            var run = Isotope(3);
            // Three hydrogens show a count of 3 in the formula line.
            run.Input("click \"Molecule Panel/Button\"", "click \"Atom H\"", "click \"Atom H\"", "click \"Atom H\"");

            // "অণু নয়" (not a molecule): the valences don't pair up.
            Assert.Contains("  ·  3  ·  </font>AYy" + Latin + " </font>bq", run.Show("Molecule Model/Formula"));
        }

            /// <summary>
            /// The chapter three electron-configuration lab; the tests below use parts 0 to 3.
            /// </summary>
            private static Run ElectronConfig(int part) => Lab("TorsaTra._SSC.Chemistry.Ch3.ElectronConfig.ElectronConfigLab", part);

        [Fact]
        public void SodiumsLastElectronGoesToThreeS()
        {
            var run = ElectronConfig(0);
            // Sodium's first ten electrons fill 1s² 2s² 2p⁶ (2 + 2 + 6), so the eleventh goes to
            // 3s. The 2p exponent sits outside both checked fragments.
            run.Input("click \"Tile Na\"");

            var config = run.Show("Configuration");
            Assert.Contains("Na(11)", config);
            Assert.Contains(" 1s² 2s² 2p</font>", config);
            Assert.Contains(" 3s¹</font>", config);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheNShellHoldsThirtyTwoElectrons()
        {
            var run = ElectronConfig(1);
            // Mode card #4 picks the N shell, n = 4. It has n² = 16 orbitals and holds 2n² = 32
            // electrons, the two values the card must show.
            run.Input("click \"Mode Row/Mode Card#4\"");

            var card = run.Show("Subshell Panel/Info Card");
            Assert.Contains("Value text=\"16wU\"", card);
            Assert.Contains("Value text=\"32wU\"", card);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FourSFillsBeforeFourFByNPlusL()
        {
            var run = ElectronConfig(2);
            // Stepper button #2 brings up the 4s and 4f pair. 4s has n + l = 4 + 0 = 4, below 4f's
            // 7, so 4s is the one coloured as filling first.
            run.Input("click \"Stepper/Button#2\"");

            var result = run.Show("Result");
            Assert.Contains("4f: n + l = 4 + 3 = 7", result);
            Assert.Contains("<color=#F06AA8><b>4s</b></color>", result);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PlayingTheChartNamesOneSFirst()
        {
            var run = ElectronConfig(2);
            // Playing the chart names 1s first, with n + l = 1 + 0; two frames are enough for the
            // first cell.
            run.Input("click \"Order Panel/Mode Row/Mode Card#1\"", "frames 2");

            Assert.Contains("1s: n + l = 1 + 0 = 1", run.Show("Cell Info"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChromiumMovesAFourSElectronToHalfFillThreeD()
        {
            var run = ElectronConfig(3);
            // For chromium, the action moves one 4s electron into 3d. After 75 frames the card
            // shows 3d with 5 and 4s with 1.
            run.Input("click \"Exception Panel/Button\"", "frames 75");

            var card = run.Show("Exception Panel/Info Card");
            Assert.Contains("Value text=\"5wU\"", card);
            Assert.Contains("Value text=\"1wU\"", card);
            Assert.Equal(0, run.ScriptExceptions);
        }
            /// <summary>
            /// The chapter three radioactivity lab; the tests below use parts 0 to 4.
            /// </summary>
            private static Run Radioactive(int part) => Lab("TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveLab", part);

        [Fact]
        public void PaperStopsAlphaAsGuessed()
        {
            var run = Radioactive(0);
            // The first ray, wall and guess buttons pick alpha, paper and the guess that paper
            // stops it; 120 frames let the ray reach the wall.
            run.Input("click \"Ray Buttons/Button\"", "click \"Wall Buttons/Button\"", "click \"Guess Buttons/Button\"", "frames 120");

            // "সঠিক অনুমান!" (the guess is right)
            Assert.Contains("<b>wVK" + Latin + " </font>Abygvb", run.Show("Info Card/Note Card"));
            // The paper glows where the alpha hit it, in the alpha ray's orange (#ff9f43).
            var block = new UnityEngine.MaterialPropertyBlock();
            // The glow colour is read from the Wall Hit renderer's property block. Its green
            // channel is compared to 0x9f / 255 ≈ 0.624 to three decimals.
            UnityEngine.GameObject.Find("Wall Hit").GetComponent<UnityEngine.MeshRenderer>().GetPropertyBlock(block);
            Assert.Equal(0x9f / 255f, block.GetColor("_BaseColor").g, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IodineGoesToTheThyroid()
        {
            var run = Radioactive(1);
            // Tab card #2 opens the medical tab, and zone button #2 is the answer the note card
            // must accept.
            run.Input("click \"Tab Card#2\"", "click \"Zone Buttons/Button#2\"");

            Assert.Contains("<b>wVK" + Latin + " </font>Abygvb", run.Show("Medical Panel/Note Card"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AWrongOrganIsCorrected()
        {
            var run = Radioactive(1);
            // The first zone button is a wrong organ, and the note names the right one.
            run.Input("click \"Tab Card#2\"", "click \"Zone Buttons/Button\"");

            // "হয়নি, সঠিক উত্তর: থাইরয়েড (গলা)"
            Assert.Contains("<b>nqwb" + Latin + ", </font>mwVK", run.Show("Medical Panel/Note Card"));
        }

        [Fact]
        public void TaggedPhosphorusReachesTheLeaf()
        {
            // Probing the leaf on an untagged run reads 12 after 20 frames. On a second run, the
            // phosphorus is tagged and given 60 frames to spread, and the same probe must then
            // read above 30.
            const string leaf = "click \"Probe Buttons/Button#3\"";
            var untagged = Radioactive(2);
            untagged.Input(leaf, "frames 20");
            Assert.Contains("Reading text=\"" + Latin + "12</font>\"", untagged.Show("Counter Display"));

            var run = Radioactive(2);
            run.Input("click \"Agriculture Panel/Button\"", "click \"Time Row/Button\"", "frames 60", leaf, "frames 20");

            // The reading's digits are the first number between a closing angle bracket and the
            // next opening one, that is, inside the font run.
            var reading = System.Text.RegularExpressions.Regex.Match(run.Show("Counter Display"), @"Reading text="".*?>(\d+)<");
            Assert.True(int.Parse(reading.Groups[1].Value) > 30);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ANeutronEntersTheUraniumNucleus()
        {
            var run = Radioactive(3);
            // After the neutron is fired and 90 frames pass, the tip reports that it entered, and
            // the fire button turns disabled.
            run.Input("click \"Fission Controls/Button\"", "frames 90");

            // "নিউট্রন ঢুকে পড়ল" (the neutron got in)
            Assert.Contains("wbDUªb" + Latin + " </font>Xy‡K", run.Show("Tip"));
            Assert.Contains("Button [button disabled]", run.Show("Fission Controls"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DistanceAndLeadCutTheDose()
        {
            var run = Radioactive(4);
            // At distance 4 the meter must read 25 %, and switching the lead shield on brings it
            // down to 2 %.
            run.Input("set \"Info Card/Slider\" 4");
            Assert.Contains("Value text=\"25" + Latin + "%</font>\"", run.Show("Meter"));

            run.Input("click \"Info Card/Switch Row\"");
            Assert.Contains("Value text=\"2" + Latin + "%</font>\"", run.Show("Meter"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
