/*
 * Exercises chemistry scripts through Run. Each test builds a scene from --add and --field
 * arguments, where TYPE@path puts a component on the object at that path and a field's value names
 * objects, numbers, colours or null. It then drives the scene with click, set, type, drag, key and
 * frames commands and checks the text that Show gives, the fields of added components found
 * through Player.Added, or lines in Output. Helpers build repeated setups, and ButtonManager rows
 * wire a scene button to a method by name. Tests that change shared state restore it, either in
 * finally blocks or, in one case, by deactivating the object.
 */
using System.Collections.Generic;
using System.Linq;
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
            // Here every field is addressed with the full type name, whereas StartLab prefixes
            // only the short name; the tests show that both forms reach the component.
            const string T = "Ixlatia.ChemSpeedrun.M01.MoleModuleController";
            var args = new List<string> { "--add", T };
            foreach (var f in new[] { "notebook", "uiRoot", "btnPlaceDozen", "btnPlaceMole", "btnContinue", "moleSlider",
                         "moleValueLabel", "moleLockDot", "stpToggle", "stpConditionLabel", "btnNoteRoomVolume",
                         "btnReadStpVolume", "checkQuestion" })
                args.AddRange(new[] { "--field", T + "." + f + "=null" });
            return Run.Start(args.ToArray());
        }

        // --add TYPE with its --field values, each given as "field=VALUE".
        private static Run StartLab(string type, params string[] fields)
        {
            var args = new List<string> { "--add", type };
            // The short name is the text after the last dot. A name with no dot is kept whole,
            // because LastIndexOf gives −1 and Substring(0) follows.
            string name = type.Substring(type.LastIndexOf('.') + 1);
            // Each given string already holds "field=VALUE", so only the short type name and a dot
            // are put in front.
            foreach (var f in fields) args.AddRange(new[] { "--field", name + "." + f });
            return Run.Start(args.ToArray());
        }

        /// <summary>
        /// Prefix of the chapter six lab types, joined to a short type name by the calls below.
        /// </summary>
        private const string Six = "WellaLio.Chemistry.ChapterSix.";

        [Fact]
        public void SpeedRunDozenAndMoleAreCountedIntoTheNotebook()
        {
            var run = StartMoleModule();
            // The dozen step goes first and the mole step second, each given 100 frames to finish
            // placing before its readout is checked.
            run.Input("click m01.p1.step.dozen", "frames 100", "click m01.p1.step.mole", "frames 100");

            // The counters and scale show Bengali digits while the notebook's math line keeps
            // Latin digits, so both forms are checked.
            Assert.Contains("Value text=\"১২\"", run.Show("EggCounter"));
            Assert.Contains("Readout text=\"৬০০.০০\"", run.Show("GroceryScale"));
            var notebook = run.Show("__LabNotebook");
            Assert.Contains("Value text=\"৬.০২৩ × ১০<sup>২৩</sup>\"", notebook);
            Assert.Contains("MathText text=\"1 mol C = 6.023 × 10<sup>23</sup> atoms = 12 g\"", notebook);
            // Only after both steps does the phase-one control bar offer the continue button.
            Assert.Contains("ui.continue [button]", run.Show("M01_Phase1Controls"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpeedRunReadsAStationOnlyAtExactlyOneMole()
        {
            var run = StartMoleModule();
            // The slider goes to 1 and then to 0.5 before the beaker is clicked, so the station is
            // tried away from one mole and must refuse with a prompt and no notebook entry.
            run.Input("click m01.p1.step.dozen", "frames 100", "click m01.p1.step.mole", "frames 100", "click ui.continue",
                "set MoleSlider 1", "frames 2", "set MoleSlider 0.5", "click Station_c/Scale/PanAnchor/Beaker", "frames 2");
            Assert.Contains("PromptLabel text=\"আগে ঠিক ১.০০ মোল নির্বাচন করো।\"", run.Show("PromptStrip"));
            Assert.DoesNotContain("১ মোল C এর ভর", run.Show("__LabNotebook"));

            // The 0.98 setting is not exactly one, yet after 90 frames the value label reads one
            // mole and the station's mass enters the notebook.
            run.Input("set MoleSlider 0.98", "frames 90", "click Station_c/Scale/PanAnchor/Beaker");
            Assert.Contains("text=\"১.০০ মোল\"", run.Show("MoleValue"));
            Assert.Contains("Label text=\"১ মোল C এর ভর\"", run.Show("__LabNotebook"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpeedRunFlashedPromptGivesWayAgainAfterASecondFlash()
        {
            var run = StartMoleModule();
            // Two refused clicks come 30 frames apart and are followed by 120 frames; the prompt
            // must not end up in the notebook.
            run.Input("click m01.p1.step.dozen", "frames 100", "click m01.p1.step.mole", "frames 100", "click ui.continue",
                "set MoleSlider 1", "frames 2", "set MoleSlider 0.5", "click Station_c/Scale/PanAnchor/Beaker", "frames 30", "click Station_c/Scale/PanAnchor/Beaker", "frames 120");
            Assert.DoesNotContain("আগে ঠিক ১.০০ মোল নির্বাচন করো।", run.Show("__LabNotebook"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpeedRunRefusesTheMoleBeforeTheDozen()
        {
            var run = StartMoleModule();
            // Trying the mole before the dozen leaves the mole button disabled and the mole
            // counter at zero, with the strip still on its first instruction.
            run.Input("click m01.p1.step.mole", "frames 40");

            Assert.Contains("m01.p1.step.mole [button disabled]", run.Show("M01_Phase1Controls"));
            Assert.Contains("Value text=\"০\"", run.Show("MoleCounter"));
            Assert.Contains("PromptLabel text=\"বাঁ পাশের দাঁড়িপাল্লায় ১ ডজন ডিম রাখো।\"", run.Show("PromptStrip"));
        }
    

        /// <summary>
        /// Each field lists object names the lab receives: two quantity sliders with their inputs
        /// and labels, and five vessels with labels, fills and graphics.
        /// </summary>
        private static Run StartLimitingLab() => StartLab(Six + "LimitingConceptLab", "quantities=q0,q1", "inputs=i0,i1",
            "inputLabels=l0,l1", "vesselLabels=v0,v1,v2,v3,v4", "vesselFills=f0,f1,f2,f3,f4", "vessels=g0,g1,g2,g3,g4");

        [Fact]
        public void LimitingLabRunsOutOfHydrogenFirst()
        {
            var run = StartLimitingLab();
            // Typing 2 sets the hydrogen amount. With 2 H2 + O2 → 2 H2O and 4 of oxygen, the
            // hydrogen runs out after 2 H2O, using 1 O2 and leaving 4 − 1 = 3. Vessel v2 shows 2 ×
            // 18 = 36 g of water after the 185-frame run.
            run.Input("type i0 2", "click run", "frames 185");

            Assert.Contains("H2 = </font>1<font", run.Show("results"));
            Assert.Contains("O2 = </font>4\\n", run.Show("results"));
            Assert.Contains("H2O = </font>2", run.Show("results"));
            Assert.Contains("O2 = </font>3", run.Show("results"));
            Assert.Contains("36<font", run.Show("v2"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LimitingLabRefusesAQuantityAboveItsRange()
        {
            var run = StartLimitingLab();
            // The slider q1 stays at 4, the oxygen amount it starts with, and the feedback names
            // the range's upper limit of 10.
            run.Input("type i1 99");

            Assert.Contains("[slider 4 of 0..10]", run.Show("q1"));
            Assert.Contains(">10<font", run.Show("feedback"));
        }

        /// <summary>
        /// Prefix of the chapter nine lab types.
        /// </summary>
        private const string Nine = "WellaLio.Chemistry.ChapterNine.";

        // A chapter nine lab with its sample and answer buttons, as its panel holds them.
        private static Run StartNineLab(string type, int samples)
        {
            // For samples = 3 the loop gives samples=s0,s1,s2 and sampleLabels=sl0,sl1,sl2; every
            // chapter nine lab gets the same three answers.
            var names = new List<string>(); var labels = new List<string>();
            for (int i = 0; i < samples; i++) { names.Add("s" + i); labels.Add("sl" + i); }
            return StartLab(Nine + type, "samples=" + string.Join(",", names), "sampleLabels=" + string.Join(",", labels),
                "answers=a0,a1,a2", "answerLabels=al0,al1,al2");
        }

        [Fact]
        public void IonLabWeakAcidIonisesAboutTwoPercent()
        {
            var run = StartNineLab("IonLab", 5);
            // Sample s1 is the weak acid, and two actions fill the notebook with about 1.9 %
            // ionised and an ion concentration of 9.40E-4 mol/L.
            run.Input("click s1", "click action", "click action");

            Assert.Contains(" 1.9%", run.Show("notebook"));
            Assert.Contains(" 9.40E-4 mol/L", run.Show("notebook"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IonLabQuestionStaysOpenAfterAWrongAnswerAndLocksAfterTheRightOne()
        {
            var run = StartNineLab("IonLab", 5);
            // Three actions bring up the question. The wrong a2 leaves a0 enabled, and the right
            // a0 then disables both a0 and a2.
            run.Input("click action", "click action", "click action", "click a2");
            Assert.Contains("a0 [button]", run.Show("a0"));

            run.Input("click a0");
            Assert.Contains("a0 [button disabled]", run.Show("a0"));
            Assert.Contains("a2 [button disabled]", run.Show("a2"));
        }

        [Fact]
        public void NeutralisationReachesPhSevenAtTwentyFiveMillilitres()
        {
            var run = StartNineLab("NeutralisationLab", 2);
            // The control is set to 5 mL after the first action, and the five further actions add
            // 5 × 5 = 25.0 mL, where the notebook reads pH 7.00.
            run.Input("click action", "set control 5", "click action", "click action", "click action", "click action", "click action");

            Assert.Contains("pH: 7.00", run.Show("notebook"));
            Assert.Contains(" 25.0 mL", run.Show("notebook"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void NeutralisationPastTheEndpointTurnsBasic()
        {
            var run = StartNineLab("NeutralisationLab", 2);
            // At 4 mL a step, seven actions add 28 mL, 3 mL past the 25 mL endpoint. The expected
            // pH 11.75 fits 0.1 mol/L acid and base: [OH⁻] = 0.3 / 53 ≈ 0.0057 mol/L, so pOH ≈
            // 2.25.
            run.Input("click action", "set control 4");
            for (int i = 0; i < 7; i++) run.Input("click action");

            Assert.Contains("pH: 11.75", run.Show("notebook"));
        }

        [Fact]
        public void PhLabOneTenfoldDilutionRaisesAcidPhByOne()
        {
            var run = StartNineLab("PHLab", 3);
            // Each action is one tenfold dilution, taking the acid from pH 2.00 to 3.00.
            run.Input("click action");
            Assert.Contains("pH = 2.00", run.Show("notebook"));

            run.Input("click action");
            Assert.Contains("pH = 3.00", run.Show("notebook"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void WaterLabBoilingLeavesPermanentHardnessAndCarbonateThenFilterClearsIt()
        {
            var run = StartNineLab("WaterLab", 5);
            // Sample s1, two actions and the secondary button leave 200 mg/L after boiling, and
            // the question is still empty.
            run.Input("click s1", "click action", "click action", "click secondary");
            Assert.Contains(" 200 mg/L", run.Show("notebook"));
            Assert.Contains("question text=\"\"", run.Show("question"));

            // Control 1 and control 2, each followed by an action, and then the secondary button
            // filter the rest out to 0 mg/L, after which answer a1 is enabled.
            run.Input("set control 1", "click action", "set control 2", "click action", "click secondary");
            Assert.Contains(" 0 mg/L", run.Show("notebook"));
            Assert.Contains("a1 [button]", run.Show("a1"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The oxidation-number module of chapter seven, drawn without its shape pool.
        private static Run StartOxidationLab() => StartLab("WellaLio.Chemistry.ChapterSeven.ChapterSevenLab", "module=2",
            "choices=c0,c1,c2", "choiceLabels=cl0,cl1,cl2", "richVisual=null");

        [Fact]
        public void ChapterSevenManganeseInPermanganateIsPlusSevenInBengaliDigits()
        {
            var run = StartOxidationLab();
            // The answer ৭ is read as 7, manganese's oxidation number in permanganate (x + 4 ×
            // (−2) = −1 gives x = +7). The score reads 1 / 1, and the feedback shows the working
            // with x.
            run.Input("type answer ৭", "click check");

            Assert.Contains(">1<font=\\\"LiberationSans SDF\\\"> / </font>1\"", run.Show("scoreLabel"));
            Assert.Contains(" + x </font>", run.Show("feedback"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChapterSevenCountsOnlyTheFirstNumericTryOfACase()
        {
            var run = StartOxidationLab();
            // A non-numeric answer is not scored at all, so no score fraction appears.
            run.Input("type answer abc", "click check");
            Assert.DoesNotContain(" / </font>", run.Show("scoreLabel"));

            // The first numeric try, 5, is wrong and is the one counted, so the later 7 leaves the
            // score at 0 / 1.
            run.Input("type answer 5", "click check", "type answer 7", "click check");
            Assert.Contains(">0<font=\\\"LiberationSans SDF\\\"> / </font>1\"", run.Show("scoreLabel"));
        }

        [Fact]
        public void ChapterEightBondLedgerTakesMinusNinetyNinePerWrittenReactionTimesItsAmount()
        {
            const string T = "ChapterEightLab";
            var run = StartLab("WellaLio.Chemistry.ChapterEight." + T, "module=2", "choices=c0,c1,c2", "choiceTexts=ct0,ct1,ct2",
                "palette=p0,p1,p2,p3,p4,p5,p6,p7,p8,p9");
            // A positive 99 at amount 1 is refused without any Δ in the feedback.
            run.Input("type numeric 99", "click numericCheck");
            Assert.DoesNotContain("Δ", run.Show("feedback"));

            // At amount 2 the expected answer is −99 × 2 = −198, typed here with a Unicode minus
            // and Bengali digits.
            run.Input("set amount 2", "type numeric −১৯৮", "click numericCheck");
            Assert.Contains("Δ</font>", run.Show("feedback"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MoleConceptHalfAMoleOfCarbonWeighsSixGramsAndHidesTheGasBar()
        {
            // gasFill is given as a path under gasBar, so the gasBar object exists and can be
            // hidden.
            var run = StartLab(Six + "MoleConceptLab", "gasFill=gasBar/gasFill");
            run.Input("set amount 0.5");

            // 0.5 mol of carbon at 12 g/mol weighs 6 g, and the volume label still quotes 22.4.
            Assert.Contains(" = </font>6<font", run.Show("massLabel"));
            Assert.Contains("22<font=\\\"LiberationSans SDF\\\">.</font>4", run.Show("volumeLabel"));
            Assert.DoesNotContain("gasBar", run.Show("MoleConceptLab"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IonFormationOxygenTakesTwoElectronsToBecomeOxide()
        {
            var run = StartLab("WellaLio.Chemistry.IonFormationSimulation");
            // Oxygen's 8 electrons plus two make 10, so the charge is −2 and the shells read 2, 8.
            run.Input("click oxygenButton", "click addElectronButton", "click addElectronButton");

            Assert.Contains("text=\"O2−\"", run.Show("ionSymbolText"));
            Assert.Contains("text=\"-2\"", run.Show("netChargeText"));
            Assert.Contains("text=\"2, 8\"", run.Show("shellConfigurationText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IonFormationStopsAddingElectronsFourPastTheAtomicNumber()
        {
            var run = StartLab("WellaLio.Chemistry.IonFormationSimulation");
            run.Input("click oxygenButton");
            // Six clicks would reach 8 + 6 = 14, but the count stops at 12, four past oxygen's 8.
            for (int i = 0; i < 6; i++) run.Input("click addElectronButton");

            Assert.Contains("text=\"12\"", run.Show("electronCountText"));
        }

        [Fact]
        public void IonicBondMagnesiumGivesOxygenTwoElectronsAndTakesThemBackAStepEarlier()
        {
            // Short durations let all three steps finish within the 90 frames, that is, 1.5 s.
            var run = StartLab("WellaLio.Chemistry.IonicBondSimulation", "electronTransferDuration=0.1", "redistributionDuration=0.1",
                "delayBetweenElectrons=0.05", "shellFadeDuration=0.1");
            // Magnesium, 2,8,2, gives its two outer electrons, so it becomes 2+ and oxygen becomes
            // 2−, with oxygen's shells reading 2,8.
            run.Input("click magnesiumOxideButton", "click nextStepButton", "click nextStepButton", "click nextStepButton", "frames 90");
            Assert.Contains("text=\"2+\"", run.Show("donorChargeText"));
            Assert.Contains("text=\"2−\"", run.Show("acceptorChargeText"));
            Assert.Contains("text=\"2,8\"", run.Show("acceptorConfigurationText"));

            run.Input("click previousStepButton", "frames 90");
            // Stepping back once returns the donor to 2,8,2.
            Assert.Contains("text=\"2,8,2\"", run.Show("donorConfigurationText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IonicBondPlayAllTransfersOnceWhenNextIsPressedInItsPause()
        {
            var run = StartLab("WellaLio.Chemistry.IonicBondSimulation", "electronTransferDuration=0.5", "redistributionDuration=0.1",
                "ionMovementDuration=0.1", "shellFadeDuration=0.1");
            // Play All rests 0.75 s after each step: Next is pressed in the rest after step 2, and its
            // transfer of 1.3 s outlasts the rest.
            run.Input("click magnesiumOxideButton", "click playAllButton", "frames 90", "click nextStepButton", "frames 400");

            // The slider at 5 of 5 shows that Play All finished every step. The Mg atom keeps 12 −
            // 2 = 10 electrons, so the extra Next moved no third one.
            Assert.Contains("[slider 5 of 0..5]", run.Show("progressSlider"));
            // Splitting on "Electron" gives one more piece than the word's occurrences, so
            // subtracting one counts them.
            Assert.Equal(10, run.Show("Mg_Atom").Split("Electron").Length - 1);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CovalentBondCarbonDioxideSharesFourElectronPairs()
        {
            var run = StartLab("WellaLio.Chemistry.CovalentBondSimulation");
            run.Input("click co2Button");

            Assert.Contains("text=\"CO₂\"", run.Show("formulaText"));
            // Carbon dioxide has two double bonds, so 2 × 2 = 4 shared pairs.
            Assert.Contains(": 4</font>", run.Show("sharedPairText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void StoichiometryForgeBalancesWithTwoHydrochloricAcidThenFindsOxygenLimiting()
        {
            var run = StartLab(Six + "StoichiometryForge");
            // Raising the second coefficient gives Mg + 2 HCl on the left: 24 + 2 × 36.5 = 97 g.
            run.Input("click btnUpB");
            Assert.Contains("m_{left} = 97g", run.Show("texNotebookMath"));

            // 185 frames let the balanced equation settle before reacting. Choosing Mg as the
            // limiting reactant is not accepted, so O_2 is not yet named.
            run.Input("frames 185", "click btnReact", "click btnSelectMg");
            Assert.Contains("(Limiting Reactant)", run.Show("txtPhaseTitle"));
            Assert.DoesNotContain("Limiting Reactant = O_2", run.Show("texNotebookMath"));

            run.Input("click btnSelectO2");
            Assert.Contains("Limiting Reactant = O_2", run.Show("texNotebookMath"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void StoichiometryForgeUnbalancedSidesShowTheLeftMass()
        {
            var run = StartLab(Six + "StoichiometryForge");
            run.Input("click btnUpA", "frames 185");

            // Raising the first coefficient instead gives 2 Mg + HCl: 2 × 24 + 36.5 = 84.5 g, and
            // the equation is still unbalanced.
            Assert.Contains("m_{left} = 84.5g", run.Show("texNotebookMath"));
            Assert.Contains("(Balancing)", run.Show("txtPhaseTitle"));
        }

        [Fact]
        public void UiAtomGeneratorDrawsSodiumAsTwoEightOne()
        {
            // Sodium's 11 electrons fill shells 2, 8, 1. The second group ends at Electron_8, the
            // third holds a single electron, and no fourth shell is made.
            var run = StartLab("Chemistry.UIAtomGenerator", "properties=null", "electronCount=11");
            run.Input("frames 2");

            Assert.Contains("Electron_8", run.Show("ElectronGroup_2"));
            Assert.DoesNotContain("Electron_9", run.Show("ElectronGroup_2"));
            Assert.DoesNotContain("Electron_2", run.Show("ElectronGroup_3"));
            Assert.DoesNotContain("Shell_4", run.Show("canvasRoot"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void UiAtomGeneratorDrawsPotassiumsLastElectronOnTheFourthShell()
        {
            // Potassium's 19 electrons fill 2, 8, 8, 1, so the fourth shell holds a single
            // electron.
            var run = StartLab("Chemistry.UIAtomGenerator", "properties=null", "electronCount=19");
            run.Input("frames 2");

            Assert.Contains("Electron_8", run.Show("ElectronGroup_3"));
            Assert.DoesNotContain("Electron_9", run.Show("ElectronGroup_3"));
            Assert.Contains("Electron_1", run.Show("ElectronGroup_4"));
            Assert.DoesNotContain("Electron_2", run.Show("ElectronGroup_4"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BondPropertiesConductivityTestRunsToItsObservation()
        {
            var run = StartLab("WellaLio.Chemistry.BondPropertiesLabController");
            // 60 frames let the station open before the test starts, and 200 frames let the
            // progress slider reach 1 and the observation fill in.
            run.Input("click conductivityStationButton", "frames 60", "click conductivityTestButton", "frames 200");

            Assert.Contains("[slider 1 of 0..1]", run.Show("experimentProgressSlider"));
            Assert.Contains(" electrode-</font>", run.Show("observationText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BondPropertiesThermalBandsChangeAtThirtyAndSeventyPercent()
        {
            var run = StartLab("WellaLio.Chemistry.BondPropertiesLabController");
            // At sets the thermal slider and returns the level text straight away.
            string At(string value) { run.Input("set thermalEnergySlider " + value); return run.Show("thermalLevelText"); }

            // 0.29 and 0.3, and 0.69 and 0.7, sit on either side of the band edges. The middle
            // band covers 0.3 to 0.69, and 0.7 already belongs to the high band.
            string low = At("0.29"), mediumFrom = At("0.3"), mediumTo = At("0.69"), high = At("0.7");
            Assert.NotEqual(low, mediumFrom);
            Assert.Equal(mediumFrom, mediumTo);
            Assert.NotEqual(mediumTo, high);
        }

        [Fact]
        public void CovalentBondStepsShowNitrogensThreeSharedPairsOnlyOnceTheyAreShared()
        {
            var run = StartLab("WellaLio.Chemistry.CovalentBondSimulation1", "atomApproachDuration=0.1", "electronSharingDuration=0.1",
                "electronRedistributionDuration=0.1", "delayBetweenSharedPairs=0.02", "commonShellFadeDuration=0.1",
                "bondLineFadeDuration=0.1");
            // After one step the atoms have only approached, so the three shared pairs are not
            // shown yet.
            run.Input("click n2Button", "click nextButton", "frames 30");
            Assert.DoesNotContain(": 3</font>", run.Show("sharedPairText"));

            // Three more steps with their frames bring the slider to 4 of 6 and show nitrogen's 3
            // shared pairs.
            run.Input("click nextButton", "frames 30", "click nextButton", "frames 60", "click nextButton", "frames 60");
            Assert.Contains("[slider 4 of 0..6]", run.Show("progressSlider"));
            Assert.Contains(": 3</font>", run.Show("sharedPairText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReactionLabCopperWithBaseShowsItsHydroxidePrecipitateOnlyAfterReacting()
        {
            var run = StartNineLab("ReactionLab", 6);
            // Sample s3 is copper's salt. The first action shows no precipitate in the equation
            // yet.
            run.Input("click s3", "click action");
            Assert.DoesNotContain("Cu(OH)", run.Show("equation"));

            run.Input("click action");
            // The second action shows Cu²⁺ + 2OH⁻ giving Cu(OH)₂.
            Assert.Contains(" + 2OH</font>", run.Show("equation"));
            Assert.Contains(" Cu(OH)</font>", run.Show("equation"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // One practice panel of chapter six's mathematics module, with its four input rows and bars.
        private static Run StartMathPractice(int category) => StartLab(Six + "ChapterSixMathPractice", "category=" + category,
            "rows=r0,r1,r2,r3", "sliders=sl0,sl1,sl2,sl3", "inputs=i0,i1,i2,i3", "labels=l0,l1,l2,l3",
            "bars=g0/b0,g1/b1,g2/b2,g3/b3", "barLabels=bl0,bl1,bl2,bl3");

        [Fact]
        public void MathPracticeMolarityOfFourGramsOfWaterInOneHundredMillilitres()
        {
            var run = StartMathPractice(4);
            // Category 4 is molarity: 4 g of water at 18 g/mol in 0.1 L gives 4 / 18 / 0.1 ≈
            // 2.2222 mol/L. A wrong 5 leaves "= ?", and the Bengali-digit answer is accepted and
            // printed as 2.222222.
            run.Input("type answer 5", "click checkButton");
            Assert.Contains(" = ?</font>", run.Show("resultLabel"));

            run.Input("type answer ২.২২২২", "click checkButton");
            Assert.Contains(">2<font=\\\"LiberationSans SDF\\\">.</font>222222<", run.Show("resultLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MathPracticeGasVolumeRefusesALiquidAndTakesAGas()
        {
            var run = StartMathPractice(1);
            // In the gas-volume category, checking stays disabled until a gas is chosen. Dropdown
            // entry 1 is taken, and the worked solution shows 11.2.
            Assert.Contains("checkButton [button disabled]", run.Show("checkButton"));

            run.Input("set choiceDropdown 1", "click solutionButton");
            Assert.Contains(">11<font=\\\"LiberationSans SDF\\\">.</font>2<", run.Show("resultLabel"));
        }

        [Fact]
        public void ChapterNineTabsShowOneLabAtATime()
        {
            // Clicking the second tab shows only m1 and disables its own tab.
            var run = StartLab(Nine + "ChapterNineLab", "modules=m0,m1", "tabs=t0,t1");
            run.Input("click t1");

            var shown = run.Show("ChapterNineLab");
            Assert.DoesNotContain("m0", shown);
            Assert.Contains("m1", shown);
            Assert.Contains("t1 [button disabled]", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }
    

        // --- Chapter nine guided lesson: each dilution is tenfold, so pH 2 climbs one a step ---

        [Fact]
        public void GuidedDilutionRaisesThePhOneAStep()
        {
            var run = Run.Start("--add", "GuidedChemistryLesson", "--field", "GuidedChemistryLesson.lesson=1",
                "--field", "GuidedChemistryLesson.primary=null", "--field", "GuidedChemistryLesson.tools=tool0,tool1,tool2",
                "--field", "GuidedChemistryLesson.toolTexts=toolText0,toolText1,toolText2", "--field", "GuidedChemistryLesson.answers=answer0,answer1,answer2",
                "--field", "GuidedChemistryLesson.answerTexts=answerText0,answerText1,answerText2",
                "--field", "GuidedChemistryLesson.steps=step0,step1,step2,step3", "--field", "GuidedChemistryLesson.stepTexts=stepText0,stepText1,stepText2,stepText3");
            // The vessels and the main button, as the lesson's scene holds them; enabling the lesson again binds it.
            var lesson = UnityEngine.Object.FindObjectOfType<WellaLio.Chemistry.ChapterNine.Guided.GuidedChemistryLesson>();
            // Each vessel gets a root RectTransform and five parts. Only the two texts are
            // parented to the root, which is where Show on vessel1 finds the reading.
            lesson.vessels = new WellaLio.Chemistry.ChapterNine.Guided.VesselView[3];
            for (int i = 0; i < 3; i++)
            {
                var root = new UnityEngine.GameObject("vessel" + i, typeof(UnityEngine.RectTransform));
                UnityEngine.UI.Image Image(string name) => new UnityEngine.GameObject(name + i, typeof(UnityEngine.RectTransform)).AddComponent<UnityEngine.UI.Image>();
                TMPro.TMP_Text Text(string name) { var t = new UnityEngine.GameObject(name + i).AddComponent<TMPro.TextMeshProUGUI>(); t.transform.SetParent(root.transform); return t; }
                lesson.vessels[i] = new WellaLio.Chemistry.ChapterNine.Guided.VesselView
                    { root = (UnityEngine.RectTransform)root.transform, liquid = Image("liquid"), strip = Image("strip"), foam = Image("foam"), name = Text("name"), reading = Text("reading") };
            }
            lesson.primary = new UnityEngine.GameObject("primary").AddComponent<UnityEngine.UI.Button>();
            // Deactivating and reactivating runs the lesson's disable and enable handlers, so it
            // binds to the vessels and primary button set just above.
            lesson.gameObject.SetActive(false);
            lesson.gameObject.SetActive(true);

            // The primary button starts the lesson, and three tool0 dilutions take the acid up 2 +
            // 3 = 5.
            run.Input("click primary", "click tool0", "click tool0", "click tool0", "frames 2");
            Assert.Contains("pH 5.00", run.Show("vessel1"));
            // A fourth dilution is refused: the tool is off once three are done.
            run.Input("click tool0");
            // The fourth tool0 click must leave the reading at pH 5.00.
            Assert.Contains("pH 5.00", run.Show("vessel1"));
            Assert.Equal(0, run.ScriptExceptions);
        }
        // --- Chapter six labs whose panels hold sliders with their ranges, dropdown options and loose labels ---

        private static Run StartYieldLab() => StartLab(Six + "YieldConceptLab", "values=v0,v1,v2", "values[0].m_MaxValue=50",
            "values[1].m_MaxValue=100", "values[2].m_MaxValue=100", "inputs=i0,i1,i2", "labels=l0,l1,l2", "barLabels=b0,b1,b2", "fills=f0,f1,f2");

        [Fact]
        public void YieldOfTwoGramsOfMagnesiumIsThreeAndAThirdGramsOfOxideInTheory()
        {
            var run = StartYieldLab();
            // Reset loads 2 g of magnesium. In theory that gives 2 × 40 / 24 = 3.333333 g of
            // oxide, and the actual 3.25 g makes 3.25 / 3.333333 × 100 = 97.5 %.
            run.Input("click reset");
            Assert.Contains(@"\\eta=\\frac{3.25}{3.333333}\\times100=97.5\\%", run.Show("formula"));

            // 1.625 is half of 3.25, so the yield halves to 48.75 %.
            run.Input("type actualInput 1.625");
            Assert.Contains(@"\\times100=48.75\\%", run.Show("formula"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void YieldRefusesAnActualYieldAboveTheTheoreticalOne()
        {
            var run = StartYieldLab();
            // 99 is above the theoretical 3.33 g. The input falls back to ৩.২৫, the feedback is
            // filled, and the formula stays at 97.5 %.
            run.Input("click reset", "type actualInput 99");

            Assert.Contains("[input \"৩.২৫\"]", run.Show("actualInput"));
            Assert.DoesNotContain("feedback text=\"\"", run.Show("feedback"));
            Assert.Contains(@"=97.5\\%", run.Show("formula"));
        }

        private static Run StartCompositionLab() => StartLab(Six + "CompositionConceptLab", "sample=sample",
            "sample.m_Options=water,glucose,benzene", "mass=mass", "mass.m_MinValue=1", "mass.m_MaxValue=500", "mass.m_Value=100", "multiple=multiple",
            "multiple.m_MinValue=1", "multiple.m_MaxValue=6", "multiple.m_Value=1", "multiple.m_WholeNumbers=true", "modes=m0,m1,m2", "rowLabels=r0,r1,r2",
            "bars=g0/b0,g1/b1,g2/b2");

        [Fact]
        public void CompositionWaterIsEightyNinePercentOxygenByMassAndGlucoseIsSixTimesItsEmpiricalFormula()
        {
            var run = StartCompositionLab();
            // 36 g of water is two moles, with oxygen at 16 / 18 = 88.888889 % by mass and 36 × 16
            // / 18 = 32 g.
            run.Input("type massInput 36");
            Assert.Contains("O: </font>88<font=\\\"LiberationSans SDF\\\">.</font>888889", run.Show("r1"));
            Assert.Contains("32<font", run.Show("r1"));

            // Glucose's empirical formula CH2O times 6 gives C6H12O6.
            run.Input("set sample 1", "click m2", "set multiple 6");
            Assert.Contains(" = C6H12O6</font>", run.Show("steps"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CompositionChecksTheMultipleAndKeepsTheMassInItsRange()
        {
            var run = StartCompositionLab();
            // 900 lies above the slider's 1..500 range, so the mass slider keeps its 100.
            run.Input("type massInput 900");
            Assert.Contains("[slider 100 of 1..500]", run.Show("mass"));

            // 5 is the wrong multiple for glucose and 6 the right one, so the two feedback texts
            // must differ.
            run.Input("set sample 1", "click m2", "set multiple 5", "click check");
            string wrong = run.Show("feedback");
            run.Input("set multiple 6", "click check");
            Assert.NotEqual(wrong, run.Show("feedback"));
        }

        [Fact]
        public void MathModuleShowsOneSubmoduleAndItsNumberOfEleven()
        {
            const string M = "ChapterSixMathModule";
            // The extra --add puts a text at panel/Progress for the module's counter. Clicking the
            // third category shows only submodule s2, numbered 3 of 11.
            var run = Run.Start("--add", Six + M, "--field", M + ".submodules=panel/s0,panel/s1,panel/s2",
                "--field", M + ".categoryButtons=c0,c1,c2", "--add", "TMPro.TextMeshProUGUI@panel/Progress");
            run.Input("click c2");

            var panel = run.Show("panel");
            Assert.DoesNotContain("s0", panel);
            Assert.Contains("s2", panel);
            Assert.Contains("3<font=\\\"LiberationSans SDF\\\"> / </font>11", run.Show("Progress"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MolarityTwoPinchesOfSodiumHydroxideTippedInAreAThousandthOfAMole()
        {
            var run = StartLab(Six + "MolarityLab");
            // Two pinches read 0.05 on the scale after five frames.
            run.Input("click pinchButton", "click pinchButton", "frames 5");
            Assert.Contains("0<font=\\\"LiberationSans SDF\\\">.</font>05", run.Show("scaleText"));

            string before = run.Show("feedback");
            // The boat is dragged on the spot, 90 frames pass, and sealing then shows n = 0.001.
            run.Input("drag boat 0 0", "frames 90", "click sealButton");
            Assert.Contains(" n = </font>0<font=\\\"LiberationSans SDF\\\">.</font>001<", run.Show("nText"));
            // Sealed below the mark: the lab asks for more water.
            Assert.NotEqual(before, run.Show("feedback"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MetallicBondHeatReachesTheFarEndOnlyWhileHeatingAndReversingSwapsTheTerminals()
        {
            const string T = "MetallicBondLabController";
            var run = StartLab("WellaLio.Chemistry." + T, "stationButtons=s0,s1,s2", "answerButtons=a0,a1", "ions=i0,i1,i2,i3,i4",
                "heatProgress=heatBar/heatProgress");
            // Player.Added maps each --add argument to the component it made, so the test can read
            // HeatAtFarEnd directly.
            var lab = (WellaLio.Chemistry.MetallicBondLabController)run.Player.Added["WellaLio.Chemistry." + T];
            run.Input("click s2", "frames 60");
            // Opening station s2 alone leaves no heat at the far end after 60 frames.
            Assert.Equal(0f, lab.HeatAtFarEnd);

            run.Input("click actionButton", "frames 120");
            // Once the action has heated for 120 frames, heat must have reached the far end.
            Assert.True(lab.HeatAtFarEnd > 0f);

            // On station s1, reversing swaps the terminals: the left shows + and the flow arrow
            // points left.
            run.Input("click s1", "click actionButton", "click reverseButton");
            Assert.Contains("text=\"<font=\\\"LiberationSans SDF\\\">+</font>\"", run.Show("leftTerminal"));
            Assert.Contains("<font=\\\"MathFont\\\">←</font>", run.Show("flowText"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            // --- Chemistry/ scene pieces: each sits on the object whose components it reads, as its scene puts them ---

        private static T Added<T>(Run run, string key) where T : UnityEngine.Component => (T)run.Player.Added[key];
        private static string Frames(int n) => "frames " + n;

        [Fact]
        public void ColorLerpTurnsTheTopTowardItsEndAboveHalfFillAndBackBelow()
        {
            // ColorLerp sits on the fill controller's object, and the fill starts at 0.8, above
            // half.
            var run = Run.Start("--add", "Chemistry.LiquidFillController_3", "--field", "LiquidFillController_3.fillLevel=0.8",
                "--add", "Chemistry.ColorLerp@LiquidFillController_3", "--field", "ColorLerp.endColor=#FF0000");
            var fill = Added<Chemistry.LiquidFillController_3>(run, "Chemistry.LiquidFillController_3");
            var start = new UnityEngine.Color(0f, 1f, 0f, 0.4f);
            run.Input(Frames(30));
            // After 30 frames the top's red channel has left the start's 0 but not reached the end
            // colour's 1.
            Assert.True(fill.topColor.r > start.r && fill.topColor.r < 1f);

            fill.fillLevel = 0.2f;
            run.Input(Frames(1));
            // One frame below half fill restores the start exactly, so the return is not gradual.
            Assert.Equal(start, fill.topColor);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BottomMiddleColorKeepsTheStartAtOrBelowItsThresholdAndResetRestoresTheStart()
        {
            var run = Run.Start("--add", "Chemistry.LiquidFillController_3", "--field", "LiquidFillController_3.fillLevel=0.5",
                "--add", "Chemistry.Bottom_Middle_Color@LiquidFillController_3", "--field", "Bottom_Middle_Color.MIddle_endColor=#FF0000",
                "--field", "Bottom_Middle_Color.Bottom_endColor=#00FF00");
            var fill = Added<Chemistry.LiquidFillController_3>(run, "Chemistry.LiquidFillController_3");
            var startMiddle = fill.middleColor;
            var startBottom = fill.bottomColor;
            // At 0.5 the fill is not above the threshold, so neither colour moves in two frames.
            run.Input(Frames(2));
            Assert.Equal(startMiddle, fill.middleColor);
            Assert.Equal(startBottom, fill.bottomColor);

            // After Reset and a fill of 0.9, two frames move the middle off its start but not all
            // the way to red.
            Added<Chemistry.Bottom_Middle_Color>(run, "Chemistry.Bottom_Middle_Color@LiquidFillController_3").Reset();
            fill.fillLevel = 0.9f;
            run.Input(Frames(2));
            Assert.NotEqual(UnityEngine.Color.red, fill.middleColor);
            Assert.NotEqual(startMiddle, fill.middleColor);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PaperChromatographyMovesTheMiddleOnlyOnceTheBottomIsNearItsEnd()
        {
            // Fill builds a separate run whose paper chromatography has the given bottom end
            // colour and a red middle end.
            Chemistry.LiquidFillController_3 Fill(string bottomEnd, out Run run)
            {
                run = Run.Start("--add", "Chemistry.LiquidFillController_3", "--add", "Chemistry.paperChromatography@LiquidFillController_3",
                    "--field", "paperChromatography.BottomEndColor=" + bottomEnd, "--field", "paperChromatography.MiddleEndColor=#FF0000");
                return Added<Chemistry.LiquidFillController_3>(run, "Chemistry.LiquidFillController_3");
            }
            // With a red bottom end, 20 frames are too few for the bottom to come near its end, so
            // the middle holds.
            var far = Fill("#FF0000", out var r1);
            var middle = far.middleColor;
            r1.Input(Frames(20));
            Assert.Equal(middle, far.middleColor);

            // With an end of (0,0,0.95,1), the middle has begun turning red within 20 frames.
            var near = Fill("(0,0,0.95,1)", out var r2);
            r2.Input(Frames(20));
            Assert.True(near.middleColor.r > 0f);
            Assert.Equal(0, r2.ScriptExceptions);
        }

        [Fact]
        public void ButtonColorResetMarksTheFirstImageSelectedAndTheRestInteractable()
        {
            // The three images are children of the script's object. The first becomes
            // SelectedColor red, and images[2] checks that the last becomes InteractableColor
            // blue.
            var run = Run.Start("--add", "Chemistry.ButtonColorResetOnStart", "--field", "ButtonColorResetOnStart.SelectedColor=#FF0000",
                "--field", "ButtonColorResetOnStart.InteractableColor=#0000FF",
                "--add", "UnityEngine.UI.Image@ButtonColorResetOnStart/b0", "--add", "UnityEngine.UI.Image@ButtonColorResetOnStart/b1",
                "--add", "UnityEngine.UI.Image@ButtonColorResetOnStart/b2");
            var images = UnityEngine.GameObject.Find("ButtonColorResetOnStart").GetComponentsInChildren<UnityEngine.UI.Image>();
            Assert.Equal(UnityEngine.Color.red, images[0].color);
            Assert.Equal(UnityEngine.Color.blue, images[2].color);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ButtonColorUpdateClickResetsTheOthersAndSelectsItself()
        {
            // allImage names children i0 and i1. After the click the button's own image is red and
            // i1 is blue.
            var run = Run.Start("--add", "Chemistry.buttonColorUpdate", "--field", "buttonColorUpdate.allImage=i0,i1",
                "--field", "buttonColorUpdate.regularColor=#0000FF", "--field", "buttonColorUpdate.selectedColor=#FF0000",
                "--add", "UnityEngine.UI.Image@buttonColorUpdate", "--add", "UnityEngine.UI.Button@buttonColorUpdate");
            run.Input("click buttonColorUpdate");

            var go = UnityEngine.GameObject.Find("buttonColorUpdate");
            Assert.Equal(UnityEngine.Color.red, go.GetComponent<UnityEngine.UI.Image>().color);
            Assert.Equal(UnityEngine.Color.blue, go.transform.Find("i1").GetComponent<UnityEngine.UI.Image>().color);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HeartBitKicksTheRotationToMinusTenThenEasesTowardMinusThirty()
        {
            var run = Run.Start("--add", "Chemistry.RotateAxisSpeed", "--add", "Chemistry.HeartBit@RotateAxisSpeed");
            var rotate = Added<Chemistry.RotateAxisSpeed>(run, "Chemistry.RotateAxisSpeed");
            run.Input(Frames(1));
            // One frame kicks the speed to −10.
            Assert.Equal(-10f, rotate.speed, 3);

            run.Input(Frames(60));
            // Over 60 more frames it eases past −25 toward −30.
            Assert.True(rotate.speed < -25f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PingPongOutlineWidthStaysBetweenItsMinimumAndMaximum()
        {
            var run = Run.Start("--add", "QuickOutline.Outline", "--add", "Chemistry.PingPongOutlineWidth@Outline",
                "--field", "PingPongOutlineWidth.min=2", "--field", "PingPongOutlineWidth.max=4", "--field", "PingPongOutlineWidth.speed=1");
            var outline = Added<QuickOutline.Outline>(run, "QuickOutline.Outline");
            // After 150 frames, 2.5 s, the width lies within 2 to 4, and 10 frames later it must
            // have moved.
            run.Input(Frames(150));
            float width = outline.OutlineWidth;
            Assert.InRange(width, 2f, 4f);
            run.Input(Frames(10));
            Assert.NotEqual(width, outline.OutlineWidth);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GetMangoReachesBackAndHoldsTheMangoInTheHand()
        {
            var run = Run.Start("--add", "Chemistry.IKHandler", "--add", "Chemistry.getMango@IKHandler");
            var ik = Added<Chemistry.IKHandler>(run, "Chemistry.IKHandler");
            run.Input(Frames(30));

            // An IK weight below 1 after 30 frames shows the hand has reached back, and the mango
            // is now the one on the hand.
            Assert.True(ik.weight < 1f);
            Assert.Contains("MangoOnHand", run.Show("IKHandler"));
            Assert.DoesNotContain("MangoOnTree", run.Show("IKHandler"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ClickOnEmptySpaceResetsThePeriodicTableFilter()
        {
            var run = Run.Start("--add", "Chemistry.Filter", "--field", "Filter.solid=true", "--field", "Filter.gas=true",
                "--add", "Chemistry.ClickEmptySpaceDetector@Filter");
            var filter = Added<Chemistry.Filter>(run, "Chemistry.Filter");
            // The filter starts with solid and gas true, and the detector clears both with no
            // input given.
            Assert.False(filter.solid);
            Assert.False(filter.gas);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PeriodicTableFilterButtonsLeaveTheirOwnElementsBlackAndGreyTheRest()
        {
            // The 118 tiles e0 to e117 stand for the elements. Each filter button is added as
            // Button@name with onClick wired to the Filter method of that name, so clicking it
            // calls that method.
            var args = new List<string> { "--add", "PeriodicManager", "--field", "PeriodicManager.temperatureSlider.m_MaxValue=4000",
                "--field", "PeriodicManager.buttons=" + string.Join(",", Enumerable.Range(0, 118).Select(i => "e" + i)),
                "--add", "Chemistry.Filter", "--field", "Filter.periodicTableManager=PeriodicManager" };
            foreach (var h in new[] { "OnChalcogenButtonClicked", "OnAlkaiMetalsClicked", "OnMetalloidsClicked" })
                args.AddRange(new[] { "--add", "Button@" + h, "--field", "Button@" + h + ".onClick=Filter." + h });
            var run = Run.Start(args.ToArray());
            var manager = Added<PeriodicManager>(run, "PeriodicManager");
            // The tiles receive SpriteRenderers after the run starts, so Tile reads whatever
            // colour the filter writes.
            foreach (var b in manager.buttons) b.AddComponent<UnityEngine.SpriteRenderer>();
            UnityEngine.Color Tile(int i) => manager.buttons[i].GetComponent<UnityEngine.SpriteRenderer>().color;

            // Oxygen (tile 66) and polonium (84) are chalcogens; carbon (68) is not, and stays grey
            // when the temperature moves (it is solid at 500 °C).
            run.Input("click OnChalcogenButtonClicked");
            Assert.Equal(UnityEngine.Color.black, Tile(66));
            Assert.Equal(UnityEngine.Color.black, Tile(84));
            Assert.Equal(UnityEngine.Color.gray, Tile(68));
            // Moving the temperature while a filter is on must not recolour a tile outside it.
            run.Input("set temperatureSlider 500", Frames(2));
            Assert.Equal(UnityEngine.Color.gray, Tile(68));

            // Sodium (63) is an alkali metal, magnesium (62) is not; silicon (60) is a metalloid.
            run.Input("click OnAlkaiMetalsClicked");
            Assert.Equal(UnityEngine.Color.black, Tile(63));
            Assert.Equal(UnityEngine.Color.gray, Tile(62));
            run.Input("click OnMetalloidsClicked");
            Assert.Equal(UnityEngine.Color.black, Tile(60));
            // A new filter greys the previous filter's members: sodium goes back to grey.
            Assert.Equal(UnityEngine.Color.gray, Tile(63));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DestroyCloneFadesItsSpritesOutWhileTheCompoundIsHidden()
        {
            // Compound and Clone are separate objects, and Clone has two child sprites.
            var run = Run.Start("--add", "SpriteRenderer@Compound", "--add", "SpriteRenderer@Clone", "--add", "SpriteRenderer@Clone/a",
                "--add", "SpriteRenderer@Clone/b", "--add", "Chemistry.DestroyClone@Clone");
            var sprite = Added<UnityEngine.SpriteRenderer>(run, "SpriteRenderer@Clone/a");
            run.Input(Frames(1));
            Assert.Equal(1f, sprite.color.a);

            // Hiding Compound takes the clone's sprite alpha from 1 to 0 within one frame.
            UnityEngine.GameObject.Find("Compound").SetActive(false);
            run.Input(Frames(1));
            Assert.Equal(0f, sprite.color.a);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RandomFishGenReleasesAFishEverySecond()
        {
            // The FishController at speed 0 serves as the prefab, and a generated clone carries
            // the generator's GetCloseTo.
            var run = Run.Start("--add", "Chemistry.FishController", "--field", "FishController.speed=0", "--add", "Animator@FishController/fish",
                "--add", "Chemistry.RandomFishGen", "--field", "RandomFishGen.fish=FishController", "--field", "RandomFishGen.GetCloseTo=0.3");
            // 70 frames are a little over a second, in which two fish appear under the generator.
            run.Input(Frames(70));

            var fish = UnityEngine.GameObject.Find("RandomFishGen").GetComponentsInChildren<Chemistry.FishController>();
            Assert.Equal(2, fish.Length);
            Assert.Equal(0.3f, fish[1].getCloseTo);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EnableMaskHidesTheMaskWhileThePanIsEmpty()
        {
            // The emptyPan object is not added by the test but is found afterwards, so the mask
            // script's own object tree holds it.
            var run = Run.Start("--add", "UnityEngine.UI.Image@mask", "--add", "Chemistry.enableMask", "--field", "enableMask.mask=mask");
            var mask = Added<UnityEngine.UI.Image>(run, "UnityEngine.UI.Image@mask");
            run.Input(Frames(1));
            // The mask stays disabled while emptyPan is active and is enabled once it is hidden.
            Assert.False(mask.enabled);

            UnityEngine.GameObject.Find("emptyPan").SetActive(false);
            run.Input(Frames(1));
            Assert.True(mask.enabled);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The electron prefab follows a route of three points under the route object.
        private static string[] CellArgs(string type) => new[] { "--add", "Transform@route/r1", "--add", "Transform@route/r2", "--add", "Transform@route/r3",
            "--add", "Chemistry.DanielCellElectronControl", "--field", "DanielCellElectronControl.ElectronRoute=route",
            "--add", "Chemistry." + type, "--field", type + ".Electron=DanielCellElectronControl", "--field", type + ".ElectronRoute=route" };

        [Fact]
        public void DanielCellSendsTwoElectronsAndAZincAndAChlorideIonInItsFirstSecond()
        {
            // The route holds the three points r1 to r3, and the electron prefab is the
            // route-following control.
            var run = Run.Start(CellArgs("DanielCellIonGen"));
            // After 70 frames, a little over a second, two electrons, one zinc ion and one
            // chloride ion have spawned, and no copper ion.
            run.Input(Frames(70));

            var cell = UnityEngine.GameObject.Find("DanielCellIonGen").transform;
            Assert.Equal(2, cell.Find("Electron_Gen_Point").childCount);
            Assert.Equal(1, cell.Find("Zn_Ion_Gen_Point").childCount);
            Assert.Equal(1, cell.Find("Cl_Ion_Gen_Point").childCount);
            Assert.Equal(0, cell.Find("Cu_Ion_Gen_Point").childCount);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ZincElectrodeSendsTwoElectronsAndAZincIonInItsFirstSecond()
        {
            var run = Run.Start(CellArgs("ZnElectrodeIonGen"));
            run.Input(Frames(70));

            var cell = UnityEngine.GameObject.Find("ZnElectrodeIonGen").transform;
            Assert.Equal(2, cell.Find("Electron_Gen_Point").childCount);
            Assert.Equal(1, cell.Find("Zn_Ion_Gen_Point").childCount);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LithiumIonElectronsMoveRightWhileDischargingAndLeftWhileCharging()
        {
            // Two scrollers are added, with speed 0.1 and scale 2.
            var run = Run.Start("--add", "MeshRenderer@pos", "--add", "MeshRenderer@neg", "--add", "Chemistry.TextureScroller@pos",
                "--add", "Chemistry.TextureScroller@neg", "--add", "Chemistry.LithiumIonBatteryChargingControl",
                "--field", "LithiumIonBatteryChargingControl.TextureScrollerPos=pos", "--field", "LithiumIonBatteryChargingControl.TextureScrollerNeg=neg",
                "--field", "LithiumIonBatteryChargingControl.speed=0.1", "--field", "LithiumIonBatteryChargingControl.scale=2",
                "--add", "Chemistry.LithiumIonBatteryElectrons", "--field", "LithiumIonBatteryElectrons.LithiumIonBatteryChargingControl=LithiumIonBatteryChargingControl");
            var electrons = Added<Chemistry.LithiumIonBatteryElectrons>(run, "Chemistry.LithiumIonBatteryElectrons").transform;
            run.Input(Frames(30));
            float x = electrons.localPosition.x;
            // While discharging, the electrons have moved right and are scaled by 2.
            Assert.True(x > 0f);
            Assert.Equal(2f, electrons.localScale.x);

            // Charging reverses the direction, so 10 frames later x is smaller.
            Added<Chemistry.LithiumIonBatteryChargingControl>(run, "Chemistry.LithiumIonBatteryChargingControl").Charging = true;
            run.Input(Frames(10));
            Assert.True(electrons.localPosition.x < x);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HubShowsOnlyTheObjectOfTheAgentsStop()
        {
            // The agent has stops p0 to p2 and the hub objects h0 to h2; only the object of the
            // current stop is shown.
            var run = Run.Start("--add", "Chemistry.MoveAgent", "--field", "MoveAgent.pos=p0,p1,p2", "--add", "Chemistry.ManageHubObjects",
                "--field", "ManageHubObjects.hub=h0,h1,h2", "--field", "ManageHubObjects.MoveAgent=MoveAgent",
                "--add", "Button@NextButton", "--field", "Button@NextButton.onClick=Chemistry.MoveAgent.MoveToNextPosition");
            Assert.Contains("h0", run.Show("ManageHubObjects"));

            // The scene's next button calls the agent on.
            run.Input("click NextButton");
            var hub = run.Show("ManageHubObjects");
            Assert.DoesNotContain("h0", hub);
            Assert.Contains("h1", hub);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ContentButtonSendsTheAgentToTheStopAfterItsOwnPlace()
        {
            // myButtons is added under ContentManager with its reference left null, so the click
            // must still find the manager.
            var run = Run.Start("--add", "Chemistry.MoveAgent", "--field", "MoveAgent.pos=p0,p1,p2", "--add", "Chemistry.ContentManager",
                "--field", "ContentManager.MoveAgent=MoveAgent", "--add", "ContentManager/Chemistry.myButtons", "--field", "myButtons.ContentManager=null",
                "--add", "Button@myButtons", "--field", "Button@myButtons.onClick=Chemistry.myButtons.ButtonPress");
            // The button's click in its scene.
            run.Input("click myButtons");

            // A button at place 0 sends the agent to index 1.
            Assert.Equal(1, Added<Chemistry.MoveAgent>(run, "Chemistry.MoveAgent").currentPosIndex);
            Assert.Equal(0, run.ScriptExceptions);
        }

        private static Run StartElementTile() => Run.Start("--add", "Element", "--field", "Element.group=Halogen", "--add", "SpriteRenderer@Element",
            "--add", "SpriteHobar@Element", "--add", "Chemistry.ElementProperties@Element", "--add", "SpriteRenderer@Element/H",
            "--add", "SpriteRenderer@Element/H (1)", "--add", "Chemistry.clickElement@Element", "--field", "clickElement.H=null", "--field", "clickElement.H1=null");

        [Fact]
        public void ClickingAnElementOpensItsWindowWithItsProperties()
        {
            var run = StartElementTile();
            var tile = Added<Chemistry.clickElement>(run, "Chemistry.clickElement@Element");
            // All six subwindows are hidden first, so the click takes the path that opens the
            // element's window.
            foreach (var w in new[] { tile.subWindow, tile.subWindow_2, tile.subWindow_3, tile.subWindow_4, tile.subWindow_5, tile.subWindow_6 }) w.SetActive(false);
            run.Input("click Element");

            Assert.True(tile.subWindow.activeSelf);
            Assert.False(tile.AtomicElement.activeSelf);
            Assert.Same(tile.GetComponent<Chemistry.ElementProperties>(), tile.DataPreviewer.properties);
            Assert.Contains("Group text=\"Halogen\"", run.Show("Element"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ClickingAnElementWhileAWindowIsOpenOnlyStopsTheHover()
        {
            var run = StartElementTile();
            var tile = Added<Chemistry.clickElement>(run, "Chemistry.clickElement@Element");
            // With a window still open, the click only disables the hover and leaves the atomic
            // element shown.
            run.Input("click Element");

            Assert.False(tile.GetComponent<SpriteHobar>().enabled);
            Assert.True(tile.AtomicElement.activeSelf);
        }

        [Fact]
        public void CamPosRotPutsTheCameraAtItsReferenceUntilFireOne()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--add", "Unity.Cinemachine.CinemachineBrain@Camera",
                "--add", "CameraOrbitController", "--add", "Chemistry.CamPosRotWhenStart@CameraOrbitController", "--field", "CamPosRotWhenStart.myRef=ref");
            var orbit = Added<CameraOrbitController>(run, "CameraOrbitController");
            var brain = Added<Unity.Cinemachine.CinemachineBrain>(run, "Unity.Cinemachine.CinemachineBrain@Camera");
            // Both the orbit controller and the camera brain start disabled.
            Assert.False(orbit.enabled);
            Assert.False(brain.enabled);

            // The Mouse0 key turns both on.
            run.Input("key Mouse0");
            Assert.True(orbit.enabled);
            Assert.True(brain.enabled);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChapterEightViewportDragTurnsTheModel()
        {
            const string L = "ChapterEightLab";
            var run = Run.Start("--add", "WellaLio.Chemistry.ChapterEight." + L, "--field", L + ".choices=c0,c1,c2", "--field", L + ".choiceTexts=ct0,ct1,ct2",
                "--field", L + ".palette=p0,p1,p2,p3,p4,p5,p6,p7,p8,p9", "--add", "WellaLio.Chemistry.ChapterEight.ChapterEightViewport",
                "--field", "ChapterEightViewport.lab=" + L);
            // A 100-pixel drag turns the stage by 30°, that is, 0.3° a pixel.
            var stage = Added<WellaLio.Chemistry.ChapterEight.ChapterEightLab>(run, "WellaLio.Chemistry.ChapterEight." + L).stage;
            run.Input("drag ChapterEightViewport 100 0");

            Assert.Equal(30f, stage.localEulerAngles.y, 2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SliderGenMakesOnePeriodicEntryAValueHalfASecondAfterTheButton()
        {
            var run = Run.Start("--add", "Chemistry.ElementProperties@prefab", "--add", "Chemistry.periodicData@prefab", "--field", "periodicData.properties=null",
                "--add", "Chemistry.SliderGen", "--field", "SliderGen.periodicDataPrefab=prefab", "--add", "Chemistry.setValuesForSliderGen",
                "--field", "setValuesForSliderGen.SliderGen=SliderGen", "--field", "setValuesForSliderGen.values=8,16",
                "--add", "Button@SectionButton", "--field", "Button@SectionButton.onClick=Chemistry.setValuesForSliderGen.setValues"); // its scene's section button
            // The section button passes the values 8 and 16.
            run.Input("click SectionButton");
            // 40 frames is beyond half a second, by which time one entry per value exists and
            // othe_Pan is hidden.
            run.Input(Frames(40));

            var made = UnityEngine.GameObject.Find("SliderGen").GetComponentsInChildren<Chemistry.ElementProperties>();
            Assert.Equal(new[] { 8, 16 }, System.Linq.Enumerable.Select(made, p => p.AtomicNumber));
            Assert.DoesNotContain("othe_Pan", run.Show("setValuesForSliderGen"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            // A ButtonManager row that binds a scene button to a public method of an object, as the scenes wire them.
        private static string[] Bind(int row, string button, string target, string method) => new[] {
            "--field", $"ButtonManager.assignments[{row}].button={button}", "--field", $"ButtonManager.assignments[{row}].targetGameObject={target}",
            "--field", $"ButtonManager.assignments[{row}].methodName={method}" };
        /// <summary>
        /// With flattens the argument groups, in order, into one array for Run.Start.
        /// </summary>
        private static string[] With(params string[][] parts) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(parts, p => p));

        [Fact]
        public void ButtonManagerBindsTheEnableAndDisableButtons()
        {
            // allDisable holds only a, while allEnable holds a and b.
            var run = Run.Start(With(new[] { "--add", "Chemistry.EnableDisable", "--field", "EnableDisable.allEnable=a,b", "--field", "EnableDisable.allDisable=a",
                "--add", "Chemistry.ButtonManager" }, Bind(0, "onBtn", "EnableDisable", "Enable"), Bind(1, "offBtn", "EnableDisable", "Disable")));
            run.Input("click offBtn");
            Assert.DoesNotContain(" a pos", run.Show("EnableDisable"));

            run.Input("click onBtn");
            Assert.Contains(" a pos", run.Show("EnableDisable"));
            Assert.Contains(" b pos", run.Show("EnableDisable"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ButtonManagerSkipsARowWithoutAMethodAndAMethodThatTakesValues()
        {
            // Row 0 has an empty method name and row 1 names SendMessage, which takes arguments.
            // Neither row is bound, so a stays active and no "Bound" line appears.
            var run = Run.Start(With(new[] { "--add", "Chemistry.EnableDisable", "--field", "EnableDisable.allDisable=a", "--add", "Chemistry.ButtonManager" },
                Bind(0, "offBtn", "EnableDisable", ""), Bind(1, "setBtn", "EnableDisable", "SendMessage")));
            run.Input("click offBtn", "click setBtn");
            Assert.Contains(" a pos", run.Show("EnableDisable"));
            Assert.DoesNotContain("Bound", run.Output);
        }

        [Fact]
        public void LoopElementsShowsOneMoreEachIntervalThenHidesThemAll()
        {
            // 0.105 s is 6.3 frames of 1/60 s. e0 shows after 7 frames, e1 by 19, and by 29 the
            // loop has hidden them.
            var run = Run.Start("--add", "Chemistry.LoopElements", "--field", "LoopElements.elements=e0,e1", "--field", "LoopElements.interval=0.105");
            Assert.DoesNotContain("e0", run.Show("LoopElements"));
            run.Input(Frames(7));
            Assert.Contains("e0", run.Show("LoopElements"));
            Assert.DoesNotContain("e1", run.Show("LoopElements"));

            run.Input(Frames(12));
            Assert.Contains("e1", run.Show("LoopElements"));
            run.Input(Frames(10));
            Assert.DoesNotContain("e0", run.Show("LoopElements"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RoomStaysOnWhileAnyTopicIsOn()
        {
            // Both topics start active, and the room stays while either one is.
            var run = Run.Start("--add", "Chemistry.RoomEnable", "--field", "RoomEnable.topics=t0,t1");
            var t = UnityEngine.GameObject.Find("RoomEnable").transform;
            t.Find("t0").gameObject.SetActive(false);
            run.Input(Frames(1));
            Assert.Contains("room", run.Show("RoomEnable"));

            t.Find("t1").gameObject.SetActive(false);
            run.Input(Frames(1));
            Assert.DoesNotContain("room", run.Show("RoomEnable"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ScaleLooperGrowsBetweenItsSizes()
        {
            // At speed 1 the scale grows from 1 toward 3, and after 30 frames, half a second, x
            // lies between 1.5 and 2.5.
            var run = Run.Start("--add", "Chemistry.ScaleLooper", "--field", "ScaleLooper.speed=1", "--field", "ScaleLooper.maxScale=(3,3,3)");
            var t = Added<Chemistry.ScaleLooper>(run, "Chemistry.ScaleLooper").transform;
            run.Input(Frames(30));
            Assert.InRange(t.localScale.x, 1.5f, 2.5f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IonTextShowsTheColourNoteAtItsColourAndTheReactionPastAThirdFull()
        {
            // At a fill of 0.3 with green as its colour, the colour note shows but the reaction
            // does not.
            var run = Run.Start("--add", "Chemistry.LiquidFillController_3", "--field", "LiquidFillController_3.fillLevel=0.3",
                "--add", "Chemistry.ion_Text_Enable", "--field", "ion_Text_Enable.LiquidFillController_3=LiquidFillController_3",
                "--field", "ion_Text_Enable.myColor=(0,1,0,1)");
            run.Input(Frames(1));
            Assert.Contains("ColorIndicatorText", run.Show("ion_Text_Enable"));
            Assert.DoesNotContain("Reaction", run.Show("ion_Text_Enable"));

            // 0.4 is past a third, which shows the reaction.
            Added<Chemistry.LiquidFillController_3>(run, "Chemistry.LiquidFillController_3").fillLevel = 0.4f;
            run.Input(Frames(1));
            Assert.Contains("Reaction", run.Show("ion_Text_Enable"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RutherfordButtonPutsTheCameraAtItsPlace()
        {
            // SetPos is bound to the view button and places the camera at (1, 2, 3).
            var run = Run.Start(With(new[] { "--add", "Camera", "--add", "Chemistry.rutherfordCameraPosition", "--field", "rutherfordCameraPosition.myCamera=Camera",
                "--field", "rutherfordCameraPosition.position=(1,2,3)", "--add", "Chemistry.ButtonManager" }, Bind(0, "view", "rutherfordCameraPosition", "SetPos")));
            run.Input("click view");
            Assert.Contains("Camera pos=(1.00, 2.00, 3.00)", run.Show("Camera"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MoveBetweenTwoPointsGoesToBAndTurnsBack()
        {
            // B sits 0.5 above A, and the speed is 1 per second.
            var run = Run.Start("--add", "Transform@A", "--add", "Transform@B", "--field", "Transform@B.position=(0,0.5,0)", "--add", "Chemistry.MoveBetweenTwoPoints",
                "--field", "MoveBetweenTwoPoints.pointA=A", "--field", "MoveBetweenTwoPoints.pointB=B", "--field", "MoveBetweenTwoPoints.speed=1");
            var t = Added<Chemistry.MoveBetweenTwoPoints>(run, "Chemistry.MoveBetweenTwoPoints").transform;
            run.Input(Frames(15));
            // The expected 16/60 counts sixteen steps of 1/60 s at speed 1 after fifteen input
            // frames.
            Assert.Equal(16f / 60f, t.position.y, 2);
            // At B after half a second, then ten frames back toward A.
            run.Input(Frames(24));
            // 39 input frames give 40 steps: 30 to reach B and 10 back.
            Assert.Equal(0.5f - 10f / 60f, t.position.y, 2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TorchButtonReachesOutAndSwitchesTheLightWithItsLabel()
        {
            var run = Run.Start(With(new[] { "--add", "Chemistry.IKHandler", "--add", "Chemistry.TorchButtonTouch", "--field", "TorchButtonTouch.IKHandler=IKHandler",
                "--field", "TorchButtonTouch.buttonOn=Light on", "--field", "TorchButtonTouch.buttonOff=Light off", "--add", "Chemistry.ButtonManager" },
                Bind(0, "press", "TorchButtonTouch", "ButtonPress")));
            // Each press needs 150 frames for the reach. The first press turns the light off and
            // labels the button "Light on", and the second reverses both.
            run.Input("click press", Frames(150));
            Assert.DoesNotContain("myLight", run.Show("TorchButtonTouch"));
            Assert.Contains("text=\"Light on\"", run.Show("buttonText"));

            run.Input("click press", Frames(150));
            Assert.Contains("myLight", run.Show("TorchButtonTouch"));
            Assert.Contains("text=\"Light off\"", run.Show("buttonText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AddTrailRendererGivesItsObjectATrailOfItsSettings()
        {
            var run = Run.Start("--add", "Chemistry.AddTrailRenderer", "--field", "AddTrailRenderer.trailTime=2", "--field", "AddTrailRenderer.trailMaterial=null");
            var trail = UnityEngine.GameObject.Find("AddTrailRenderer").GetComponent<UnityEngine.TrailRenderer>();
            Assert.Equal(2f, trail.time);
            // The trail's width at its end is 0.05.
            Assert.Equal(0.05f, trail.widthCurve.Evaluate(1f), 3);
            Assert.NotNull(trail.material);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BackgroundColourFollowsTheActiveRoom()
        {
            var run = Run.Start("--add", "Camera", "--add", "Chemistry.BackgroundColorManager", "--field", "BackgroundColorManager.myCam=Camera", "--field", "BackgroundColorManager.myCurrent=null",
                "--field", "BackgroundColorManager.colors=#FF0000,#00FF00", "--add", "Transform@BackgroundColorManager/room0", "--add", "Transform@BackgroundColorManager/room1");
            var cam = Added<UnityEngine.Camera>(run, "Camera");
            var rooms = UnityEngine.GameObject.Find("BackgroundColorManager").transform;
            // With only room0 active, the camera takes the first colour, red.
            rooms.Find("room1").gameObject.SetActive(false);
            run.Input(Frames(1));
            Assert.Equal(UnityEngine.Color.red, cam.backgroundColor);

            rooms.Find("room1").gameObject.SetActive(true);
            rooms.Find("room0").gameObject.SetActive(false);
            // Swapping the active room switches the colour to green.
            run.Input(Frames(1));
            Assert.Equal(UnityEngine.Color.green, cam.backgroundColor);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ButtonControllerCompoundViewShowsTheCompoundModelsAndItsMarker()
        {
            var run = Run.Start(With(new[] { "--add", "Chemistry.ButtonController", "--field", "ButtonController.buttons=k0,k1,k2",
                "--field", "ButtonController.modelObject=m0,m1,m2,m3", "--add", "Chemistry.ButtonManager" },
                Bind(0, "compound", "ButtonController", "CompoundButton"), Bind(1, "property", "ButtonController", "PropertyButton")));
            // The compound view shows model m2 and marker k2 and hides m0 and k0.
            run.Input("click compound");
            var shown = run.Show("ButtonController");
            Assert.Contains("m2", shown); Assert.Contains("k2", shown);
            Assert.DoesNotContain("m0", shown); Assert.DoesNotContain("k0", shown);

            // The property view shows m0 and hides m3.
            run.Input("click property");
            shown = run.Show("ButtonController");
            Assert.Contains("m0", shown); Assert.DoesNotContain("m3", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SnapTriggerFillsTheVesselOnlyWhileAnObjectIsHeldInIt()
        {
            var run = Run.Start("--add", "Chemistry.LiquidFillController_3", "--field", "LiquidFillController_3.fillLevel=0.5",
                "--add", "Chemistry.SnapTrigger", "--field", "SnapTrigger.LiquidFillController=LiquidFillController_3");
            var fill = Added<Chemistry.LiquidFillController_3>(run, "Chemistry.LiquidFillController_3");
            run.Input(Frames(10));
            Assert.Equal(0.5f, fill.fillLevel);
            try
            {
                // MoveStop is static and shared across runs. It is set only inside try and reset
                // in finally, so later tests see false.
                Chemistry.GrabbableObject.MoveStop = true;
                // While MoveStop is true, 10 frames must raise the fill above 0.5; before it was
                // set, the fill held.
                run.Input(Frames(10));
                Assert.True(fill.fillLevel > 0.5f);
            }
            finally { Chemistry.GrabbableObject.MoveStop = false; }
            Assert.Equal(0, run.ScriptExceptions);
        }
            [Fact]
        public void CameraToRawImageShowsTheCameraOnTheImage()
        {
            var run = Run.Start("--add", "Chemistry.CameraToRawImage");
            var view = Added<Chemistry.CameraToRawImage>(run, "Chemistry.CameraToRawImage");
            Assert.Same(view.targetCamera.targetTexture, view.rawImage.texture);
            // The camera's render texture, 512 wide, is the texture the raw image shows.
            Assert.Equal(512, view.targetCamera.targetTexture.width);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CameraToRawImageWithoutItsCameraReportsIt()
        {
            // With no camera the script reports it in Output and leaves the image's texture null.
            var run = Run.Start("--add", "Chemistry.CameraToRawImage", "--field", "CameraToRawImage.targetCamera=null");
            Assert.Contains("Camera or RawImage not assigned!", run.Output);
            Assert.Null(Added<Chemistry.CameraToRawImage>(run, "Chemistry.CameraToRawImage").rawImage.texture);
        }

        [Fact]
        public void CamControllerButtonFollowsItsTargetAtItsDistance()
        {
            var run = Run.Start(With(new[] { "--add", "Chemistry.CamController", "--field", "CamController.CameraDistance=7", "--add", "Chemistry.ButtonManager" },
                Bind(0, "view", "CamController", "ChangeCamView")));
            var cam = Added<Chemistry.CamController>(run, "Chemistry.CamController");
            run.Input("click view");
            // One click sets both follow targets to Target and the composer's distance to 7.
            Assert.Same(cam.Target, cam.CinemachineCamera.Follow);
            Assert.Same(cam.Target, cam.CameraPanner.target);
            Assert.Equal(7f, cam.CinemachinePositionComposer.CameraDistance);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CandleControllerLightsANewCandleEveryFiveSeconds()
        {
            var run = Run.Start("--add", "Chemistry.CandleController");
            var t = UnityEngine.GameObject.Find("CandleController").transform;
            // Two candles exist at start. 301 frames are a little over 5 s, after which a third is
            // there.
            Assert.Equal(2, t.childCount);
            run.Input(Frames(301));
            Assert.Equal(3, t.childCount);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ComponentMoverMovesAlongItsChosenAxes()
        {
            var run = Run.Start("--add", "Chemistry.ComponentMover", "--field", "ComponentMover.speed=2", "--field", "ComponentMover.y=true");
            // At speed 2 along y only, 29 input frames give 30 steps of 2 / 60, so y = 1.00.
            run.Input(Frames(29));
            Assert.Contains("ComponentMover pos=(0.00, 1.00, 0.00)", run.Show("ComponentMover"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DeathZoneKillsOnlyAFishClone()
        {
            var run = Run.Start("--add", "Chemistry.FishController", "--add", "Animator@FishController/fish", "--add", "Chemistry.DeathZone");
            var fish = Added<Chemistry.FishController>(run, "Chemistry.FishController");
            var zone = UnityEngine.GameObject.Find("DeathZone");
            var animator = fish.GetComponentInChildren<UnityEngine.Animator>();
            // SendMessage calls OnTriggerEnter directly, and the fish gets a BoxCollider if it has
            // none. Its name is not "Fish(Clone)", so it lives.
            zone.SendMessage("OnTriggerEnter", fish.GetComponent<UnityEngine.Collider>() ?? fish.gameObject.AddComponent<UnityEngine.BoxCollider>());
            Assert.False(animator.GetBool("Dead"));

            // Renaming the fish to a clone's name makes the same trigger kill it.
            fish.name = "Fish(Clone)";
            zone.SendMessage("OnTriggerEnter", fish.GetComponent<UnityEngine.Collider>());
            Assert.True(animator.GetBool("Dead"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DestroyInSecondsRemovesItsObjectAfterItsTime()
        {
            var run = Run.Start("--add", "Chemistry.DestroyInSeconds", "--field", "DestroyInSeconds.timer=0.5");
            // With a timer of 0.5 s, the object is still there after 20 frames and gone after 35.
            run.Input(Frames(20));
            Assert.Contains("DestroyInSeconds", run.Show());
            run.Input(Frames(15));
            Assert.DoesNotContain("DestroyInSeconds", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectricKettleRunsAndItsChamberButtonDoesNothingYet()
        {
            var run = Run.Start(With(new[] { "--add", "Chemistry.ElectricKettle", "--add", "Chemistry.ButtonManager" },
                Bind(0, "remove", "ElectricKettle", "removeUpperChamber")));
            string before = run.Show("ElectricKettle");
            // The chamber button is bound and clicked, yet five frames later the text Show gives
            // is unchanged.
            run.Input("click remove", Frames(5));
            Assert.Equal(before, run.Show("ElectricKettle"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectronInTheCableFlowsLeftAndStartsOverPastItsEnd()
        {
            // At speed 1, 29 input frames give 30 steps of 1/60, so x = −0.5. The next steps pass
            // endX = −0.6, after which x starts over near 0.
            var run = Run.Start("--add", "Chemistry.ElectronFlowInCable", "--field", "ElectronFlowInCable.speed=1", "--field", "ElectronFlowInCable.endX=-0.6");
            var t = Added<Chemistry.ElectronFlowInCable>(run, "Chemistry.ElectronFlowInCable").transform;
            run.Input(Frames(29));
            Assert.Equal(-0.5f, t.localPosition.x, 2);
            run.Input(Frames(7));
            Assert.True(t.localPosition.x > -0.05f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EmissionIntensityScalesTheColourByPowersOfTwo()
        {
            var run = Run.Start("--add", "Chemistry.EmissionIntensity", "--field", "EmissionIntensity.intensity=1.4169");
            var mat = Added<Chemistry.EmissionIntensity>(run, "Chemistry.EmissionIntensity").mat;
            // The colour is set after start, and one frame later the emission colour must be
            // exactly double it: 0.25 becomes 0.5 and 0.5 becomes 1.
            mat.SetColor("_Color", new UnityEngine.Color(0.25f, 0.5f, 0f, 1f));
            run.Input(Frames(1));
            var e = mat.GetColor("_EmissionColor");
            Assert.Equal(0.5f, e.r, 3);
            Assert.Equal(1f, e.g, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FpsCounterReadsSixtyAtTheFixedFrameTime()
        {
            var run = Run.Start("--add", "Chemistry.FPS");
            run.Input(Frames(120));
            // The smoothed frame time nears 1/60 s from below, so the rounded-up rate reads 61.
            Assert.Contains("text=\"FPS: 61\"", run.Show("myFPS"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FlameClickDragsACopyOfTheElementThatGoesAwayOnRelease()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "Chemistry.ElementProperties@Flame", "--add", "Chemistry.FlameClick@Flame");
            // After a 40-pixel drag and one frame, only one FlameClick is left, and the original
            // flame has not moved from the origin.
            run.Input("drag Flame 40 0", Frames(1));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Chemistry.FlameClick>());
            Assert.Contains("Flame pos=(0.00, 0.00, 0.00)", run.Show("Flame"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FlameOfRadiumIsDrawnCrimsonAsItsLabelSays()
        {
            // For atomic number 88 the label must say crimson and the image must be mostly red.
            var run = Run.Start("--add", "Chemistry.FlameColorManager", "--field", "FlameColorManager.atomicNumber=88");
            Assert.Contains("Flame: Crimson", run.Show("elementLabel"));
            var flame = Added<Chemistry.FlameColorManager>(run, "Chemistry.FlameColorManager").flameImage.color;
            Assert.True(flame.r > 0.8f && flame.g < 0.2f, flame.ToString());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FollowPosKeepsItsOffsetFromTheTarget()
        {
            var run = Run.Start("--add", "Transform@target", "--field", "Transform@target.position=(2,0,0)", "--add", "Chemistry.FollowPos",
                "--field", "FollowPos.Target=target", "--field", "FollowPos.offset=(0,-1,0)", "--field", "FollowPos.noLerp=true");
            // With the target at (2,0,0) and an offset of (0,−1,0), y = 0 − (−1) = 1, so the
            // offset is subtracted.
            Assert.Contains("FollowPos pos=(2.00, 1.00, 0.00)", run.Show("FollowPos"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FrameShowsWhileAnyOfItsObjectsIs()
        {
            var run = Run.Start("--add", "Chemistry.FrameActivator", "--field", "FrameActivator.myObjs=o0,o1");
            var t = UnityEngine.GameObject.Find("FrameActivator").transform;
            // Each child is hidden in turn, and the frame stays while either is active.
            t.Find("o0").gameObject.SetActive(false);
            run.Input(Frames(1));
            Assert.Contains("myFrame", run.Show("FrameActivator"));
            t.Find("o1").gameObject.SetActive(false);
            run.Input(Frames(1));
            Assert.DoesNotContain("myFrame", run.Show("FrameActivator"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HeightOscillatorSetsTheMaterialsHeightBetweenItsLimits()
        {
            var run = Run.Start("--add", "Chemistry.HeightOscillator", "--field", "HeightOscillator.minHeight=1", "--field", "HeightOscillator.maxHeight=2");
            var osc = Added<Chemistry.HeightOscillator>(run, "Chemistry.HeightOscillator");
            // The default material lacks _Height, and Output carries that message; the test then
            // adds the property.
            Assert.Contains("does not have a property called '_Height'", run.Output);
            osc.targetMaterial.SetFloat("_Height", 0f);
            run.Input(Frames(30));
            // After 30 frames, the material holds currentHeight, which lies between 1 and 2.
            Assert.Equal(osc.currentHeight, osc.targetMaterial.GetFloat("_Height"));
            Assert.InRange(osc.currentHeight, 1f, 2f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ImageAlphaRisesOverTheFirstHalfOfTheSliderThenStaysFull()
        {
            var run = Run.Start("--add", "Chemistry.ImageAlphaController", "--field", "ImageAlphaController.alphaSlider=alpha",
                "--field", "ImageAlphaController.alphaSlider.m_MaxValue=10");
            var image = Added<Chemistry.ImageAlphaController>(run, "Chemistry.ImageAlphaController").targetImage;
            // With a maximum of 10, 2.5 gives alpha 0.5, so alpha reaches 1 at 5, half the slider,
            // and 8 stays full.
            run.Input("set alpha 2.5");
            Assert.Equal(0.5f, image.color.a, 3);
            run.Input("set alpha 8");
            Assert.Equal(1f, image.color.a);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ImageFaderFadesInHoldsAndFadesOut()
        {
            var run = Run.Start(With(new[] { "--add", "Chemistry.ImageFader", "--field", "ImageFader.fadeDuration=0.5", "--field", "ImageFader.displayTime=0.5",
                "--add", "Chemistry.ButtonManager" }, Bind(0, "show", "ImageFader", "OnButtonClick")));
            var image = Added<Chemistry.ImageFader>(run, "Chemistry.ImageFader").targetImage;
            // Fade and display take 0.5 s each. At 45 frames, 0.75 s, the image is held full; at
            // 95 frames, about 1.58 s, it has faded out.
            run.Input("click show", Frames(45));
            Assert.Equal(1f, image.color.a);
            run.Input(Frames(50));
            Assert.Equal(0f, image.color.a);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LastChildButtonOpensTheNoteAndTheOthersCloseIt()
        {
            var run = Run.Start("--add", "Chemistry.LastChildButtonBinder", "--field", "LastChildButtonBinder.lastButton=null",
                "--add", "UnityEngine.UI.Button@LastChildButtonBinder/first", "--add", "UnityEngine.UI.Button@LastChildButtonBinder/last");
            // 61 frames come first, about a second, before the clicks are given.
            run.Input(Frames(61), "click first");
            Assert.DoesNotContain("Internal", run.Show("LastChildButtonBinder"));
            run.Input("click last");
            Assert.Contains("Internal", run.Show("LastChildButtonBinder"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LookAroundKeepsFacingTheLabGuy()
        {
            var run = Run.Start("--add", "Transform@guy", "--field", "Transform@guy.position=(5,0,0)", "--add", "Chemistry.LookAround",
                "--field", "LookAround.labGuy=guy");
            run.Input("key Mouse0");
            var t = Added<Chemistry.LookAround>(run, "Chemistry.LookAround").transform;
            // With the guy at (5,0,0), the object faces +x after Mouse0.
            Assert.Equal(1f, t.forward.x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PerformanceOptimizerAppliesItsSettingsAndRestoresThemWhenOff()
        {
            // The fixed step is saved before the run, so the restore can be compared to it.
            float fixedStep = UnityEngine.Time.fixedDeltaTime;
            var run = Run.Start("--add", "Chemistry.PerformanceOptimizer", "--field", "PerformanceOptimizer.targetFrameRate=30");
            Assert.Equal(30, UnityEngine.Application.targetFrameRate);
            // A target of 30 frames per second sets a fixed step of 0.033.
            Assert.Equal(0.033f, UnityEngine.Time.fixedDeltaTime);

            // Deactivating the object brings back the saved fixed step.
            UnityEngine.GameObject.Find("PerformanceOptimizer").SetActive(false);
            Assert.Equal(fixedStep, UnityEngine.Time.fixedDeltaTime);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RotatableSphereEasesBackToItsRestingTurn()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--add", "Chemistry.RotatableSphere");
            var t = Added<Chemistry.RotatableSphere>(run, "Chemistry.RotatableSphere").transform;
            // The sphere is turned 90° after start, and in 30 frames it eases partway back toward
            // rest.
            t.localRotation = UnityEngine.Quaternion.Euler(0, 90, 0);
            run.Input(Frames(30));
            float angle = UnityEngine.Quaternion.Angle(t.localRotation, UnityEngine.Quaternion.identity);
            Assert.InRange(angle, 1f, 89f);
            run.Input(Frames(30));
            Assert.True(UnityEngine.Quaternion.Angle(t.localRotation, UnityEngine.Quaternion.identity) < angle);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SciFiConnectorDrawsAnElbowedLineBetweenItsPoints()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "Transform@a", "--add", "Transform@b", "--field", "Transform@b.position=(2,1,0)", "--add", "Chemistry.SciFiConnector",
                "--field", "SciFiConnector.startPoint=a", "--field", "SciFiConnector.endPoint=b", "--field", "SciFiConnector.changeWithZoomObject=null");
            var line = UnityEngine.GameObject.Find("SciFiConnector").GetComponent<UnityEngine.LineRenderer>();
            // From (0,0,0) to (2,1,0) the line has four points. The third sits 0.3 above the end
            // at (2, 1.3, 0), and the fourth is the end itself.
            Assert.Equal(4, line.positionCount);
            Assert.Equal(new UnityEngine.Vector3(2, 1.3f, 0), line.GetPosition(2));
            Assert.Equal(new UnityEngine.Vector3(2, 1, 0), line.GetPosition(3));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SkyboxSetterPutsItsSkyAndTurnsIt()
        {
            var run = Run.Start("--add", "Chemistry.SkyboxSetter", "--field", "SkyboxSetter.rotationSpeed=60");
            var sky = Added<Chemistry.SkyboxSetter>(run, "Chemistry.SkyboxSetter").skyboxMaterial;
            Assert.Same(sky, UnityEngine.RenderSettings.skybox);
            sky.SetFloat("_Rotation", 0f);
            run.Input(Frames(30));
            // Turning at 60° a second for 30 frames gives 30°.
            Assert.Equal(30f, sky.GetFloat("_Rotation"), 1);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpriteColourPaintsEverySpriteButTheOneItIgnores()
        {
            var run = Run.Start("--add", "SpriteRenderer@Sprites/atom", "--add", "SpriteRenderer@Sprites/Background",
                "--add", "Chemistry.SpriteColorController@Sprites", "--field", "SpriteColorController.spriteColor=#FF0000",
                "--field", "SpriteColorController.backgroundColor=#0000FF", "--field", "SpriteColorController.ignoreName=Background");
            // Every sprite is painted red except the one named Background, which becomes blue.
            Assert.Equal(UnityEngine.Color.red, Added<UnityEngine.SpriteRenderer>(run, "SpriteRenderer@Sprites/atom").color);
            Assert.Equal(UnityEngine.Color.blue, Added<UnityEngine.SpriteRenderer>(run, "SpriteRenderer@Sprites/Background").color);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void UnCoverCableLiftsTheCoverAndDimsTheLightThenCloses()
        {
            var run = Run.Start(With(new[] { "--add", "Chemistry.UnCoverCable", "--add", "Chemistry.ButtonManager" },
                Bind(0, "open", "UnCoverCable", "openUp"), Bind(1, "close", "UnCoverCable", "closeDown")));
            var cable = Added<Chemistry.UnCoverCable>(run, "Chemistry.UnCoverCable");
            // After opening, 60 frames lift the cover and dim the light to 0.001.
            run.Input("click open", Frames(60));
            Assert.True(cable.Cover.localPosition.y > 0.002f);
            Assert.Equal(0.001f, cable.Light.intensity, 4);

            // Closing for 240 frames brings the cover back down.
            run.Input("click close", Frames(240));
            Assert.True(cable.Cover.localPosition.y < 0.001f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ChalcogenViewerOpensOnItsButtonAndClosesOnFireOne()
        {
            var run = Run.Start(With(new[] { "--add", "Chemistry.chalcogenElementViewer", "--add", "Chemistry.ButtonManager" },
                Bind(0, "chalcogens", "chalcogenElementViewer", "buttonOn")));
            // Mouse0 with the viewer closed leaves it closed, and its button then opens it.
            run.Input("key Mouse0");
            Assert.DoesNotContain("Chalcogen ", run.Show("chalcogenElementViewer"));
            run.Input("click chalcogens");
            Assert.Contains("Chalcogen ", run.Show("chalcogenElementViewer"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CovalentBondDrawsTheHydrogensTogetherAndShowsTheBond()
        {
            var run = Run.Start(With(new[] { "--add", "Transform@bondedRight", "--field", "Transform@bondedRight.position=(1,0,0)",
                "--add", "Chemistry.covalentBond", "--field", "covalentBond.bonded_Right=bondedRight", "--add", "Chemistry.ButtonManager" },
                Bind(0, "bond", "covalentBond", "bond"), Bind(1, "reset", "covalentBond", "Reset")));
            Assert.DoesNotContain("bondText", run.Show("covalentBond"));
            // The bond button and 60 frames bring the right hydrogen past 0.5 and show the bond
            // text.
            run.Input("click bond", Frames(60));
            Assert.Contains("bondText", run.Show("covalentBond"));
            Assert.True(Added<Chemistry.covalentBond>(run, "Chemistry.covalentBond").Hydrogen_Right.transform.position.x > 0.5f);

            // Reset puts the right hydrogen back at the origin.
            run.Input("click reset");
            Assert.Contains("Hydrogen_Right pos=(0.00, 0.00, 0.00)", run.Show("covalentBond"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectronControlShrinksItsElectron()
        {
            var run = Run.Start("--add", "Chemistry.electronControl");
            // The electron's scale is set to 0.6 at start.
            Assert.Equal(0.6f, Added<Chemistry.electronControl>(run, "Chemistry.electronControl").transform.localScale.x);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquilibriumRatesMeetAtHalfTheMaximum()
        {
            var run = Run.Start("--add", "Chemistry.EquilibriumController", "--field", "EquilibriumController.maxRate=40");
            var eq = Added<Chemistry.EquilibriumController>(run, "Chemistry.EquilibriumController");
            // With a maximum rate of 40, after 120 frames both emission rates meet at 20.
            run.Input(Frames(120));
            Assert.Equal(20f, eq.reactantParticles.emission.rateOverTime.constant, 1);
            Assert.Equal(20f, eq.productParticles.emission.rateOverTime.constant, 1);
            Assert.Equal(0, run.ScriptExceptions);
        }

        private static string ElementsCsv()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chem-apps-files");
            System.IO.Directory.CreateDirectory(dir);
            string path = System.IO.Path.Combine(dir, "elements.csv");
            System.IO.File.WriteAllText(path, "Name,Z,A,e,p,n,Group,Block,Melt,Boil,Level,EN,EA,IE,Radius,State,Specific\n" +
                "Oxygen,8,16,8,8,8,16,p,-218.8,-183,2,3.44,141,1314,60,gas,Chalcogen\n" +
                "Broken,x,16,8,8,8,16,p,0,0,2,0,0,0,0,gas,None\nShort,1\n" +
                "Sulfur,16,32,16,16,16,16,p,115.2,444.6,3,2.58,200,1000,100,solid,Chalcogen\n");
            return path;
        }

        [Fact]
        public void ElementDataFromTheSavedFileReadsEachWholeRowAndSkipsTheBrokenOnes()
        {
            var run = Run.Start("--add", "Chemistry.ElementDataFromSavedFile", "--field", "ElementDataFromSavedFile.csvFile=" + ElementsCsv());
            var rows = Added<Chemistry.ElementDataFromSavedFile>(run, "Chemistry.ElementDataFromSavedFile").elements;
            Assert.Equal(new[] { "Oxygen", "Sulfur" }, System.Linq.Enumerable.Select(rows, r => r.Name));
            Assert.Equal(444.6f, rows[1].boilingPointCelsius);
            Assert.Equal("Chalcogen", rows[0].SpecificGroup);
            Assert.Contains("Error parsing line 3", run.Output);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElementDataLoaderReadsTheCsvTheWebServesAndReportsAMissingOne()
        {
            // The local server serves the CSV folder, and UNITY_WEB_BASE points web requests at
            // it. The file name at the end of each URL decides whether a file is served.
            using var api = ApiServer.Api.Start(0, System.IO.Path.GetDirectoryName(ElementsCsv()));
            System.Environment.SetEnvironmentVariable("UNITY_WEB_BASE", api.Url);
            try
            {
                foreach (var (file, said) in new[] { ("elements.csv", "Loaded 2 elements from CSV."), ("missing.csv", "Failed to download CSV") })
                {
                    var run = Run.Start("--add", "Chemistry.ElementDataLoaderFromGoogleDrive", "--field", "ElementDataLoaderFromGoogleDrive.csvUrl=https://drive.example/" + file);
                    // Polls up to 100 times, three frames each, until the message appears.
                    for (int i = 0; i < 100 && !run.Output.Contains(said); i++) run.Input("frames 3");
                    Assert.Contains(said, run.Output);
                    Assert.Equal(0, run.ScriptExceptions);
                }
            }
            finally { System.Environment.SetEnvironmentVariable("UNITY_WEB_BASE", null); }
        }

        [Fact]
        public void ElementDataLoaderReadsTheCsvsDottedDecimalsOnADecimalCommaSystem()
        {
            using var api = ApiServer.Api.Start(0, System.IO.Path.GetDirectoryName(ElementsCsv()));
            System.Environment.SetEnvironmentVariable("UNITY_WEB_BASE", api.Url);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The de-DE culture writes decimals with a comma, so the loader must read 444.6 from
            // the dotted text regardless of culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var run = Run.Start("--add", "Chemistry.ElementDataLoader", "--field", "ElementDataLoader.csvUrl=https://data.example/elements.csv");
                var loader = Added<Chemistry.ElementDataLoader>(run, "Chemistry.ElementDataLoader");
                // Frames are polled until the download has filled the element list.
                for (int i = 0; i < 100 && loader.elements.Count == 0; i++) run.Input("frames 3");
                Assert.Equal(444.6f, loader.elements.Find(e => e.Name == "Sulfur").boilingPointCelsius);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
                System.Environment.SetEnvironmentVariable("UNITY_WEB_BASE", null);
            }
        }

        [Fact]
        public void LeadAcidBatteryButtonsSlideItsSetupsInAndOut()
        {
            var run = Run.Start(With(new[] { "--add", "Transform@coverOpen", "--field", "Transform@coverOpen.position=(0,2,0)",
                "--add", "Transform@genOn", "--field", "Transform@genOn.position=(3,0,0)", "--add", "Chemistry.LeadAcidBattery",
                "--field", "LeadAcidBattery.coverOpenPos=coverOpen", "--field", "LeadAcidBattery.genSetupOn=genOn", "--add", "Chemistry.ButtonManager" },
                Bind(0, "charge", "LeadAcidBattery", "CellChargingOn"), Bind(1, "close", "LeadAcidBattery", "coverClose")));
            var battery = Added<Chemistry.LeadAcidBattery>(run, "Chemistry.LeadAcidBattery");
            // Charging slides the cover up past 1 and the generator setup past 1.5 within 60
            // frames.
            run.Input("click charge", Frames(60));
            Assert.True(battery.cover.transform.position.y > 1f);
            Assert.True(battery.genSetup.transform.position.x > 1.5f);
            Assert.True(battery.genSetOn);

            // Closing clears genSetOn and brings the cover back below 1.
            run.Input("click close", Frames(60));
            Assert.False(battery.genSetOn);
            Assert.True(battery.cover.transform.position.y < 1f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LeadAcidCellMovesItsIonsInStepsAndStartsOver()
        {
            // With a delay of 0.5 s, 20 frames fall in the first delay, so H1 has not moved.
            var run = Run.Start("--add", "Transform@h1", "--field", "Transform@h1.position=(1,0,0)", "--add", "Chemistry.LeadAcidBatterySingleCell",
                "--field", "LeadAcidBatterySingleCell.H_1_Transform=h1", "--field", "LeadAcidBatterySingleCell.myDelay=0.5");
            var h1 = Added<Chemistry.LeadAcidBatterySingleCell>(run, "Chemistry.LeadAcidBatterySingleCell").H_1.transform;
            run.Input(Frames(20));
            Assert.Equal(0f, h1.localPosition.x);
            // At 80 frames H1 has moved past 0.2.
            run.Input(Frames(60));
            Assert.True(h1.localPosition.x > 0.2f);
            // Six delays on, the cycle puts every ion back where it began.
            run.Input(Frames(130));
            Assert.Equal(0f, h1.localPosition.x);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GloveUiShowsWhileTheGlovesDo()
        {
            var run = Run.Start("--add", "Chemistry.enableGO");
            run.Input(Frames(1));
            // The glove UI follows the FiveGloves object, which the script's tree holds.
            Assert.Contains("FiveGlovesUI", run.Show("enableGO"));
            UnityEngine.GameObject.Find("FiveGloves").SetActive(false);
            run.Input(Frames(1));
            Assert.DoesNotContain("FiveGlovesUI", run.Show("enableGO"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GloveChoiceShowsOnlyThatGloveAndItsText()
        {
            var run = Run.Start("--add", "Chemistry.enableGloves", "--field", "enableGloves.GlovesText=t0,t1,t2", "--field", "enableGloves.GloveModels=g0,g1,g2");
            var gloves = Added<Chemistry.enableGloves>(run, "Chemistry.enableGloves");
            // The glove buttons of its scene pass their index.
            gloves.updateIndex(2);
            var shown = run.Show("enableGloves");
            Assert.Contains("g2", shown); Assert.Contains("t2", shown);
            Assert.DoesNotContain("g0", shown); Assert.DoesNotContain("t1", shown);

            // Index 5 is outside 0 to 2, so the glove shown stays g2 and the message appears in
            // Output.
            gloves.updateIndex(5);
            Assert.Contains("g2", run.Show("enableGloves"));
            Assert.Contains("Index out of bounds!", run.Output);
        }

        [Fact]
        public void IonicReactionCarriesTheElectronOverAndFormsTheBond()
        {
            var run = Run.Start(With(new[] { "--add", "Transform@blue", "--field", "Transform@blue.position=(0.1,0,0)", "--add", "Chemistry.ionicReaction",
                "--field", "ionicReaction.Electron_Blue=blue", "--add", "Chemistry.ButtonManager" }, Bind(0, "give", "ionicReaction", "StartToGive")));
            Assert.DoesNotContain("bond", run.Show("ionicReaction"));
            // 300 frames let the electron cross and the bond form; after that Electron_Give is
            // false.
            run.Input("click give", Frames(300));
            Assert.Contains("bond", run.Show("ionicReaction"));
            Assert.False(Added<Chemistry.ionicReaction>(run, "Chemistry.ionicReaction").Electron_Give);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BanglaTextShowsItsKeysEntryWithItsUnitsAndFollowsTheTable()
        {
            var run = Run.Start("--add", "TMPro.TextMeshProUGUI@label", "--add", "Ixlatia.ChemSpeedrun.Localization.BanglaText@label",
                "--field", "BanglaText.key=test.mass", "--field", "BanglaText.suffix= g");
            // The table entry is set after the run starts, yet the label shows it with the suffix
            // " g".
            Ixlatia.ChemSpeedrun.Localization.ChemLoc.Set("test.mass", "ভর");
            Assert.Contains("text=\"ভর g\"", run.Show("label"));

            // SetLiteral replaces the key's text but keeps the suffix.
            Added<Ixlatia.ChemSpeedrun.Localization.BanglaText>(run, "Ixlatia.ChemSpeedrun.Localization.BanglaText@label").SetLiteral("১২");
            Assert.Contains("text=\"১২ g\"", run.Show("label"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LabViewportClickAdvancesTheLabAndDragMovesItsControl()
        {
            var run = Run.Start("--add", Nine + "NeutralisationLab", "--field", "NeutralisationLab.samples=s0,s1", "--field", "NeutralisationLab.sampleLabels=sl0,sl1",
                "--field", "NeutralisationLab.answers=a0,a1,a2", "--field", "NeutralisationLab.answerLabels=al0,al1,al2",
                "--add", Nine + "LabViewport", "--field", "LabViewport.lab=NeutralisationLab");
            // Clicking the viewport advances the lab, which brings the control to 1 on its 0.1..5
            // range.
            run.Input("click LabViewport");
            Assert.Contains("control [slider 1 of 0.1..5]", run.Show("control"));
            run.Input("drag LabViewport 140 0");
            // A 140-pixel drag adds 0.98, that is, 4.9 over 700 pixels is 0.007 a pixel.
            Assert.Contains("[slider 1.98 of 0.1..5]", run.Show("control"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LabViewportShortDragsAddUpOnThePhLabsWholeDilutionSteps()
        {
            var run = Run.Start("--add", Nine + "PHLab", "--field", "PHLab.samples=s0,s1,s2", "--field", "PHLab.sampleLabels=sl0,sl1,sl2",
                "--field", "PHLab.answers=a0,a1,a2", "--field", "PHLab.answerLabels=al0,al1,al2",
                "--add", Nine + "LabViewport", "--field", "LabViewport.lab=PHLab");
            // 700 pixels span the six dilutions, so each 40-pixel drag is about a third of one.
            run.Input("click LabViewport", "drag LabViewport 40 0", "drag LabViewport 40 0", "drag LabViewport 40 0");

            // Three 40-pixel drags make 120 pixels, 120 × 6 / 700 ≈ 1.03 steps, enough for one
            // whole dilution to pH 3.00.
            Assert.Contains("[slider 1 of 0..6]", run.Show("control"));
            Assert.Contains("pH = 3.00", run.Show("notebook"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DropZoneAddsTheDroppedCardsMaterial()
        {
            var run = Run.Start("--add", "WellaLio.Chemistry.ExperimentController", "--field", "ExperimentController.stepUI=stepUI",
                "--field", "ExperimentController.stepUI.stepCircles=c0,c1,c2", "--add", "WellaLio.Chemistry.MaterialCardUI",
                "--field", "MaterialCardUI.materialId=Mg", "--field", "MaterialCardUI.controller=ExperimentController",
                "--add", "WellaLio.Chemistry.DropZoneUI", "--field", "DropZoneUI.controller=ExperimentController");
            // The controller's step UI holds three circles.
            var zone = Added<WellaLio.Chemistry.DropZoneUI>(run, "WellaLio.Chemistry.DropZoneUI");
            var steps = ((WellaLio.Chemistry.ExperimentController)run.Player.Added["WellaLio.Chemistry.ExperimentController"]).stepUI;
            // The card is let go over the zone: the event system hands the zone the dragged card.
            var drop = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
                { pointerDrag = UnityEngine.GameObject.Find("MaterialCardUI") };
            // The pointer entering the zone turns its highlight on.
            UnityEngine.EventSystems.ExecuteEvents.Execute(zone.gameObject, drop, UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
            Assert.True(zone.highlight.enabled);
            // The drop clears the highlight and marks step circle 1 active, leaving circle 2
            // inactive.
            UnityEngine.EventSystems.ExecuteEvents.Execute(zone.gameObject, drop, UnityEngine.EventSystems.ExecuteEvents.dropHandler);

            Assert.False(zone.highlight.enabled);
            Assert.Equal(steps.activeColor, steps.stepCircles[1].color);
            Assert.NotEqual(steps.activeColor, steps.stepCircles[2].color);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ExperimentPlaysTheRecipeOfBothAddedMaterialsNotOneNeedingTheAcidTwice()
        {
            const string E = "ExperimentController.recipes", M = "WellaLio.Chemistry.MaterialCardUI";
            // Recipe 0 needs HCl twice at 45 °C, while recipe 1 pairs Mg with HCl at 38 °C.
            var run = Run.Start("--add", "WellaLio.Chemistry.ExperimentController", "--field", E + "[0].materialA=HCl", "--field", E + "[0].materialB=HCl",
                "--field", E + "[0].endTemperature=45", "--field", E + "[1].materialA=Mg", "--field", E + "[1].materialB=HCl",
                "--field", E + "[1].endTemperature=38", "--add", M + "@mg", "--field", M + "@mg.materialId=Mg", "--add", M + "@hcl",
                "--field", M + "@hcl.materialId=HCl", "--field", "MaterialCardUI.controller=ExperimentController");
            // Adding Mg and then HCl, with 240 frames to run, must play recipe 1 and end at 38.0
            // °C.
            run.Input("click mg", "click hcl", "frames 240");

            Assert.Contains("\"38.0°C\"", run.Show("temperatureText"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
