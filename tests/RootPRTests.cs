/*
 * Drives the lab, chapter and scene components through the Run harness. Each fact starts a run
 * whose --add and --field arguments place components on named objects and set their fields. It
 * then feeds input commands (type, set, click, drag, frames) and asserts on the text Run.Show
 * renders for an object, or on transforms, materials and fields it reads directly. Builder methods
 * assemble the long argument lists that a UI Toolkit or uGUI chapter needs, so each fact only
 * appends its own section controller and the fields that controller reads. Most facts end by
 * requiring Run.ScriptExceptions to be zero, so a handler that threw still fails the fact even
 * when the visible texts came out right. Reflection and SendMessage reach private fields and Unity
 * callbacks that the arguments cannot set or raise.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Part 14 (root P-R): the pressure labs, the resonance forks and the root simulations P to R.
    public class RootPRTests
    {
        // The scene's dropdown options, which the scene file held.
        static void Options(string dropdown, params string[] texts) =>
            GameObject.Find(dropdown).GetComponent<TMP_Dropdown>().options.AddRange(texts.Select(t => new TMP_Dropdown.OptionData(t)));

        /// <summary>
        /// The weight is not typed by the test: the lab derives it from the mass with g = 9.81 and
        /// writes it back into the force input. The pressure is then that weight over the square's
        /// area, so every later number depends on the mass typed first.
        /// </summary>
        [Fact]
        public void PressureLabDividesTheWeightByTheSquaresArea()
        {
            // No field is set, so the lab runs on its defaults; the first pressure equals the
            // weight, which pins the starting side at 1 m (area 1 m²).
            var run = Run.Start("--add", "PressureSim");
            // 20 kg weighs 196.2 N; on a 1 m side that is 196.2 Pa, on a 2 m side a quarter of it.
            run.Input("type inputMass 20");
            // Contains is used rather than Equal, so the label may carry more text around the
            // formatted value; only the two-decimal "196.20 Pa" part is fixed.
            Assert.Contains("Pressure (P) = 196.20 Pa", run.Show("feedbackText"));
            // The force field is written by the lab, not the test, so its text proves the
            // mass-to-weight step ran; Show renders an input's current text inside [input "..."].
            Assert.Contains("[input \"196.20\"]", run.Show("inputForce"));

            // Two frames pass before the area and formula labels are read, so the fact does not
            // require them to change within the slider's own callback.
            run.Input("set sliderDim1 2", "frames 2");
            // A 2 m side gives 2 × 2 = 4 m², printed with two decimals and the squared-metre sign.
            Assert.Contains("Area: 4.00 m²", run.Show("areaTextDisplay"));
            // The formula line spells out each operand: 196.20 / 4.00 = 49.05, so both the force
            // carried over from the mass and the new area must be in place.
            Assert.Contains("P = F / A = 196.20 / 4.00 = 49.05 Pa", run.Show("formulaText"));
            // The gauge shows the same 49.05 Pa rounded to a whole number, so its text is "49 Pa"
            // while the feedback keeps two decimals.
            Assert.Contains("text=\"49 Pa\"", run.Show("gaugeText"));
            // Every later fact repeats this check: the run's count of script exceptions must stay
            // zero, so an exception in any handler fails the fact even if the asserted texts came
            // out right.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// One lab solves for whichever quantity the mode dropdown names, and the shape dropdown
        /// decides how an area becomes the dimension fields. A zero pressure must yield a message,
        /// not a result.
        /// </summary>
        [Fact]
        public void PressureLabSolvesTheAreaAndTheForceAndRefusesAZeroPressure()
        {
            // The same lab as the first fact, started fresh, so its force begins at the default
            // value rather than the 196.2 N the other fact typed.
            var run = Run.Start("--add", "PressureSim");
            // The dropdowns' options are added by the Options helper before any "set" by option
            // text; without them the mode and shape dropdowns would hold no "Find Area" or
            // "Circle" option to choose.
            Options("calcModeDropdown", "Find P", "Find F", "Find Area");
            Options("shapeDropdown", "Square", "Rectangle", "Circle");

            // Find Area: 98.1 N on 50 Pa needs 1.962 m², a square of side √1.962.
            run.Input("set calcModeDropdown Find Area", "type inputPressure 50");
            // A = F / P = 98.1 / 50 = 1.962, printed 1.96 m²; for this to hold, the lab's starting
            // force must be 98.1 N, half the 196.2 N of the mass typed in the first fact.
            Assert.Contains("Area (A) = 1.96 m²", run.Show("feedbackText"));
            // With the square shape the side is √1.962 ≈ 1.4007, written back into the first
            // dimension field rounded to 1.40.
            Assert.Contains("[input \"1.40\"]", run.Show("inputDim1"));
            // A circle of the same area has radius √(A/π).
            run.Input("set shapeDropdown Circle", "type inputPressure 50");
            // The pressure is typed again after the shape changes so the area is recomputed for a
            // circle: r = √(1.962 / π) = √0.6245 ≈ 0.790, shown as 0.79.
            Assert.Contains("[input \"0.79\"]", run.Show("inputDim1"));

            // A pressure of zero cannot divide the force; the lab must catch this case before
            // dividing.
            run.Input("type inputPressure 0");
            // Instead of an area the feedback carries a refusal message, and the final exception
            // count shows the zero was handled, not thrown.
            Assert.Contains("Pressure is too small to calculate area.", run.Show("feedbackText"));

            // Find Force: 100 Pa on the circle of radius 0.79 m.
            run.Input("set calcModeDropdown Find F", "type inputPressure 100");
            // F = P × π r²: with r at the shown 0.79, 100 × π × 0.6241 = 196.07, while with the
            // unrounded area 100 × 1.962 = 196.2; the pattern 19d.dd accepts either, so the fact
            // does not fix how many digits of r the lab keeps.
            Assert.Matches(@"Force \(F\) = 19\d\.\d\d N", run.Show("feedbackText"));
            // The refusal above and the mode switch both ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The second pressure lab takes the same mass-to-weight path but reports the force on a
        /// slider rather than an input field.
        /// </summary>
        [Fact]
        public void SecondPressureLabFollowsTheMassIntoForceAndPressure()
        {
            // PressureSim3 starts on its defaults, with the same 1 m² starting area the first lab
            // has, so 20 kg again gives 196.20 Pa.
            var run = Run.Start("--add", "PressureSim3");
            // Typing a mass drives both the force slider and the pressure feedback from one
            // handler.
            run.Input("type inputMass 20");
            // 20 × 9.81 / 1 m² = 196.20 Pa, the same result the first lab gave.
            Assert.Contains("Pressure (P) = 196.20 Pa", run.Show("feedbackText"));
            // Show renders a slider as [slider value ...]; matching only the start lets the range
            // that follows be anything.
            Assert.Contains("[slider 196.2", run.Show("sliderForce"));
            // An unparsed entry is ignored until it parses.
            run.Input("type inputMass -");
            // A lone "-" does not parse as a number, so the handler keeps the last good mass and
            // the feedback still shows 196.20 Pa.
            Assert.Contains("Pressure (P) = 196.20 Pa", run.Show("feedbackText"));
            // An entry that does not parse must not raise an exception either.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The visibility button toggles the password field's content type between hidden and plain
        /// text.
        /// </summary>
        [Fact]
        public void PasswordButtonShowsAndHidesThePassword()
        {
            // Only the component is added; the password field and the button are objects it works
            // with.
            var run = Run.Start("--add", "PasswordShowHide");
            // The fact reads the TMP_InputField's contentType directly, since a hidden password's
            // rendered text would not show the mode.
            var password = GameObject.Find("password").GetComponent<TMP_InputField>();

            // The field starts as a password field, so the first click must switch it to Standard
            // and show the text.
            run.Input("click passwordVisibilityBtn");
            // Standard is the plain-text type that TMP_InputField displays as typed.
            Assert.Equal(TMP_InputField.ContentType.Standard, password.contentType);
            // A second click brings Password back, proving the button toggles rather than always
            // setting one state.
            run.Input("click passwordVisibilityBtn");
            // Password masks the characters again.
            Assert.Equal(TMP_InputField.ContentType.Password, password.contentType);
        }

        /// <summary>
        /// The slider value is multiplied by 100 to give the target's rotation in degrees.
        /// </summary>
        [Fact]
        public void RotationSliderTurnsTheTargetAHundredDegreesAUnit()
        {
            // The component alone is added; the slider and the target are objects it uses.
            var run = Run.Start("--add", "RotateWithSlider");
            // 0.5 × 100 = 50°.
            run.Input("set rotationSlider 0.5");
            // The target's local rotation is read directly from its transform.
            var target = GameObject.Find("target").transform;
            // Measuring the angle between world up and the rotated up vector checks the size of
            // the turn without depending on how Unity splits the rotation into Euler angles; two
            // decimals of precision allow float rounding.
            Assert.Equal(50f, Vector3.Angle(Vector3.up, target.localRotation * Vector3.up), 2);
        }

        /// <summary>
        /// A struck fork sets an equal fork resonating: the detector waits its delay and then
        /// starts the listening fork only if the two frequencies match.
        /// </summary>
        [Fact]
        public void StruckForkSetsAnEqualForkNearbyResonatingAfterTheDelay()
        {
            // The detector listens to the two forks that the controller shows, as the scene joins them.
            var run = Run.Start("--add", "UnityEngine.Animator", "--add", "ResonanceDetector", "--add", "ResonanceController",
                "--field", "ResonanceController.hitAnimator=Animator", "--field", "ResonanceController.listenAnimator=Animator",
                "--field", "ResonanceDetector.delayBeforeResonance=0.1",
                "--field", "ResonanceController.resonanceDetector=ResonanceDetector",
                "--field", "ResonanceController.hitFork=sourceFork",
                "--field", "ResonanceController.listeningFork=listeningFork", "--add", "ClickToStrike@sourceFork");
            // Player.Added maps a component type name to the instance the run created, so the fact
            // can call the controller's methods and read its forks.
            var controller = (ResonanceController)run.Player.Added["ResonanceController"];
            // One frame lets the controller fill in the forks' labels before anything is struck.
            run.Input("frames 1");
            // The struck fork's label reads "256 Hz" with a space, while the listening fork's
            // label elsewhere reads "512Hz" without one, so the two labels are matched by their
            // own formats.
            Assert.Contains("text=\"256 Hz\"", run.Show("hitForkText"));

            // Clicking the source fork strikes it through ClickToStrike; twelve frames comfortably
            // cover the 0.1 s delay set for the detector.
            run.Input("click sourceFork", "frames 12");
            // The struck fork vibrates from the click itself.
            Assert.True(controller.HitTuningFork.IsVibrating());
            // The listening fork vibrates too: both forks are 256 Hz, so the detector set it going
            // after its delay.
            Assert.True(controller.ListeningTuningFork.IsVibrating());
            // The strike and the delayed resonance ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The same rig as the resonance fact, with the listening fork retuned so the frequencies
        /// differ.
        /// </summary>
        [Fact]
        public void ForksOfDifferentFrequenciesDoNotResonate()
        {
            // The arguments match the resonance fact exactly, so only the frequency change below
            // separates the two outcomes.
            var run = Run.Start("--add", "UnityEngine.Animator", "--add", "ResonanceDetector", "--add", "ResonanceController",
                "--field", "ResonanceController.hitAnimator=Animator", "--field", "ResonanceController.listenAnimator=Animator",
                "--field", "ResonanceDetector.delayBeforeResonance=0.1",
                "--field", "ResonanceController.resonanceDetector=ResonanceDetector",
                "--field", "ResonanceController.hitFork=sourceFork",
                "--field", "ResonanceController.listeningFork=listeningFork", "--add", "ClickToStrike@sourceFork");
            // The controller is fetched by type name to call SetListeningFrequency and read the
            // forks.
            var controller = (ResonanceController)run.Player.Added["ResonanceController"];
            // One frame for the controller to set up before the listening fork is retuned.
            run.Input("frames 1");
            // 512 Hz is double the source's 256 Hz, an octave apart, so the frequencies no longer
            // match.
            controller.SetListeningFrequency(512);
            // The listening fork's label follows the new frequency at once, without a space before
            // Hz.
            Assert.Contains("text=\"512Hz\"", run.Show("listeningForkText"));

            // The strike and the twelve frames are the same as in the matching case.
            run.Input("click sourceFork", "frames 12");
            // The struck fork still vibrates.
            Assert.True(controller.HitTuningFork.IsVibrating());
            // The listening fork stays still because 512 ≠ 256, so the detector did not start it.
            Assert.False(controller.ListeningTuningFork.IsVibrating());
        }

        /// <summary>
        /// The decay curve holds one point per sample over 30 s, starting at the full amount;
        /// animated, it grows from two points as time passes.
        /// </summary>
        [Fact]
        public void DecayGraphHalvesTheAmountEachHalfLifeAndDrawsTheCurveOverTime()
        {
            // 31 samples over 30 s: one a second, so sample 5 sits at one half-life of 5 s.
            var run = Run.Start("--add", "RadioactiveDecayGraph", "--field", "RadioactiveDecayGraph.samples=31",
                "--field", "RadioactiveDecayGraph.animate=false");
            // One frame lets the graph build; with animate off the whole curve is drawn at once.
            run.Input("frames 1");
            // The graph creates a DecayCurve object whose LineRenderer holds the sampled points.
            var curve = GameObject.Find("DecayCurve").GetComponent<LineRenderer>();
            // positionCount equals the samples field, 31, so each sample is one point.
            Assert.Equal(31, curve.positionCount);
            // The curve starts at a height of 5, the full amount at time zero.
            Assert.Equal(5f, curve.GetPosition(0).y, 3);
            // Sample 5 is one half-life in: 5 × ½ = 2.5.
            Assert.Equal(2.5f, curve.GetPosition(5).y, 3);
            // Sample 10 is two half-lives: 5 × ¼ = 1.25.
            Assert.Equal(1.25f, curve.GetPosition(10).y, 3);
            // The label's object name and its text both keep a trailing space, so the exact "100%
            // " string is matched.
            Assert.Contains("text=\"100% \"", run.Show("Label_100% "));

            // Animated, the curve shows the share of the 30 s that has passed, never fewer than two points.
            run = Run.Start("--add", "RadioactiveDecayGraph", "--field", "RadioactiveDecayGraph.samples=31",
                "--field", "RadioactiveDecayGraph.animationSpeed=10");
            // A fresh run replaces the first; animate is left at its default, so the curve is
            // animated.
            run.Input("frames 1");
            // The curve is looked up again because the new run built a new DecayCurve.
            curve = GameObject.Find("DecayCurve").GetComponent<LineRenderer>();
            // After one frame hardly any time has passed, yet the curve already has two points,
            // the least it ever draws.
            Assert.Equal(2, curve.positionCount);
            // Thirty more frames pass before counting again.
            run.Input("frames 30");
            // About 31 frames ≈ 0.52 s, times speed 10 ≈ 5.2 s of the 30 s, roughly 17 % of 31
            // samples ≈ 5 points; the range 4..6 allows for frame timing.
            Assert.InRange(curve.positionCount, 4, 6);
            // Both runs built and animated the curve without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// An arrow goes round a circle whose radius is the amplitude, while a marker takes only
        /// the arrow's height, as in the projection of circular motion onto a line.
        /// </summary>
        [Fact]
        public void OscillationArrowGoesRoundTheCircleOfTheAmplitudeAndTheMarkerFollowsItsHeight()
        {
            // The component creates or finds its arrow and marker objects; no fields are set, so
            // the amplitude is its default.
            var run = Run.Start("--add", "PositionOscillation");
            // Twenty frames move the arrow partway round its circle.
            run.Input("frames 20");
            // The arrow's world position is read after the frames.
            var arrow = GameObject.Find("arrow").transform.position;
            // The marker object's world position is read the same way.
            var marker = GameObject.Find("positionGO").transform.position;
            // The arrow stays on a circle of radius 1 about the origin, the default amplitude.
            Assert.Equal(1f, arrow.magnitude, 3);
            // The marker copies only the arrow's height, so their y values agree to four places.
            Assert.Equal(arrow.y, marker.y, 4);
            // A positive x and y below 1 show the arrow has left the top of its circle and lies on
            // the right half.
            Assert.True(arrow.x > 0f && arrow.y < 1f);
            // The motion ran for twenty frames without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each purity fact builds the VanishingActModule afresh with no fields set, so its own
        /// defaults and its tabs decide what is shown.
        /// </summary>
        static Run PurityLab() => Run.Start("--add", "VanishingActModule");

        /// <summary>
        /// Heating only acts on the purity scene while its tab is open; from another tab the heat
        /// button changes nothing there.
        /// </summary>
        [Fact]
        public void PurityLabHeatsBothSamplesOnlyWhileItsTabIsOpen()
        {
            // The module opens on its own first tab, not the purity one.
            var run = PurityLab();
            // Heat-both is clicked and 30 frames pass while the purity tab is still closed.
            run.Input("click btnHeatBoth", "frames 30");
            // The module opens on the sublimation tab: the purity scene is switched off and reads nothing.
            Assert.Contains("readoutA text=\"\"", run.Show("readoutA"));

            // 9 °C a second: about 4.5 °C in half a second, both samples still solid and no onset yet.
            run.Input("click tabPurity", "click btnHeatBoth", "frames 30");
            // 25 °C plus 9 °C a second for about half a second gives 29.5 °C, so the readout may
            // round to 29 or 30; "—" stands where no melting onset has been reached, and the text
            // keeps two spaces after the colon.
            Assert.Matches(@"Sample A:  (29|30)°C · solid   \(Melting started at —\)", run.Show("readoutA"));
            // Sample B is heated together with A, so it reads the same 29 or 30 °C and is still
            // solid.
            Assert.Matches(@"Sample B:  (29|30)°C · solid", run.Show("readoutB"));
            // Reset puts both samples back to their starting state.
            run.Input("click btnReset");
            // 25 °C is the temperature both samples start from, the base the heating above added
            // to.
            Assert.Contains("Sample A:  25°C", run.Show("readoutA"));
            // Switching tabs, heating and resetting ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The purity report passes only with both a pick and a reason; only the impure sample with
        /// the melting-range reason is correct.
        /// </summary>
        [Fact]
        public void PurityReportNeedsThePickAndTheReasonAndPassesOnlyTheImpureSampleWithTheRangeReason()
        {
            // A fresh module, so no pick or reason is left over from another fact.
            var run = PurityLab();
            // The expected feedback texts come from the module's own Strings table under the "en:"
            // keys; Trim strips any surrounding double quotes so the text can be found inside the
            // rendered label.
            string correct = VanishingActModule.Strings["en:correct"].Trim('"'), wrong = VanishingActModule.Strings["en:wrong"].Trim('"');
            // Sample A is picked but no reason, and the report is checked.
            run.Input("click tabPurity", "click btnPickA", "click btnCheckReport");
            // With no reason the feedback stays empty, so checking requires both a pick and a
            // reason before it judges anything.
            Assert.Contains("text=\"\"", run.Show("txtFeedback"));

            // Report applies the given clicks, presses Check and returns the feedback text, so
            // each call is judged on the selections it just made.
            string Report(params string[] clicks) { run.Input(clicks); run.Input("click btnCheckReport"); return run.Show("txtFeedback"); }
            // One sample of the two is the impure one: exactly one pick passes with the range reason.
            var a = Report("click btnPickA", "click btnWhyRange");
            // The same reason with sample B instead.
            var b = Report("click btnPickB", "click btnWhyRange");
            // Exclusive or requires exactly one pick to pass, so the fact does not depend on which
            // sample the module made impure.
            Assert.True(a.Contains(correct) ^ b.Contains(correct));
            // The sharp-melting reason fails whichever sample is picked.
            Assert.Contains(wrong, Report("click btnPickA", "click btnWhySharp"));
            // The sharp-melting reason fails with sample B as well, so that reason never passes.
            Assert.Contains(wrong, Report("click btnPickB", "click btnWhySharp"));
        }
    

        // --- Quantum section: a submenu click pops that transform out and sets the others back ---

        [Fact]
        public void QuantumSubmenuPopsTheClickedTransform()
        {
            // The submenu's buttons b1, b2 map by index to the scale controller's transforms t1,
            // t2; the quantum controller on the same object listens to the submenu and forwards
            // the clicked index.
            var run = Run.Start("--add", "Submenu", "--field", "Submenu.m_Buttons=b1,b2",
                "--add", "SectionScaleController", "--field", "SectionScaleController.m_Transforms=t1,t2",
                "--add", "QuantumSubsectionController@SectionScaleController", "--field", "QuantumSubsectionController.m_Submenu=Submenu");
            // Clicking the second button selects index 1.
            run.Input("click b2");
            // The clicked transform is scaled up to 1.2.
            Assert.Equal(1.2f, GameObject.Find("t2").transform.localScale.x, 3);
            // Clicking the first button moves the selection to index 0.
            run.Input("click b1");
            // t1 now pops to 1.2.
            Assert.Equal(1.2f, GameObject.Find("t1").transform.localScale.x, 3);
            // t2 goes back to 1, so only the last clicked transform stays enlarged.
            Assert.Equal(1f, GameObject.Find("t2").transform.localScale.x, 3);
            // Both clicks ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The respiratory submenu shows or hides the subsection whose index matches the clicked
        /// button.
        /// </summary>
        [Fact]
        public void RespiratorySubmenuTogglesTheClickedSubsection()
        {
            // m_Submenu links the controller to the buttons; m_SubsectionsTransforms lists r1, r2
            // in button order.
            var run = Run.Start("--add", "Submenu", "--field", "Submenu.m_Buttons=b1,b2", "--add", "ResporetorySubMenu",
                "--field", "ResporetorySubMenu.m_Submenu=Submenu", "--field", "ResporetorySubMenu.m_SubsectionsTransforms=r1,r2");
            // The first button acts on r1.
            run.Input("click b1");
            // The fact reads r1's absence from the controller's rendered hierarchy as r1 being
            // hidden.
            Assert.DoesNotContain("r1", run.Show("ResporetorySubMenu"));
            // r2 is untouched by the first button and still appears.
            Assert.Contains("r2", run.Show("ResporetorySubMenu"));
            // The toggle ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Physics sequence: a section button shows that section's objects, hides the last and names its camera ---

        [Fact]
        public void PhysicsSequenceSwitchesToTheChosenSection()
        {
            // The chapter names two sections, so the bottom tab builds two buttons numbered #1 and
            // #2.
            var run = Run.Start("--add", "ChapterInfoManager", "--field", "ChapterInfoManager.ChapterName=Waves",
                "--field", "ChapterInfoManager.m_SectionList=Intro,Sound", "--add", "BottomTabController");
            // The sequence with its two sections, as the chapter scene holds it.
            var intro = new GameObject("Intro Model");
            // A second model object for the Sound section.
            var sound = new GameObject("Sound Model");
            // The sequence controller gets its own object so it can be kept inactive while set up.
            var sequenceObject = new GameObject("Sequence");
            // Kept inactive so the controller's start-up code does not run before its private
            // section list is filled.
            sequenceObject.SetActive(false);
            // Adding the component to an inactive object does not wake it yet.
            var sequence = sequenceObject.AddComponent<PhysicsSequenceController>();
            // m_SectionData is private, so reflection fetches the list instance itself and the
            // fact adds to it in place.
            var sections = (System.Collections.Generic.List<PhysicsSectionData>)typeof(PhysicsSequenceController)
                .GetField("m_SectionData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(sequence);
            // The Intro section uses camera index 0 and shows the Intro model.
            sections.Add(new PhysicsSectionData { m_CameraIndex = 0, m_Transforms = new() { intro.transform } });
            // The Sound section uses camera index 3; the two indices differ, so the event's
            // argument tells which section was chosen.
            sections.Add(new PhysicsSectionData { m_CameraIndex = 3, m_Transforms = new() { sound.transform } });
            // -1 means no section change has been reported yet.
            int camera = -1;
            // The handler records the camera index the event reports.
            System.Action<int> changed = index => camera = index;
            // OnSectionChanged is a static event, so the handler would outlive this fact unless
            // removed.
            SequenceController.OnSectionChanged += changed;
            // The finally block below removes the handler even when an assertion fails.
            try
            {
                // Activating the object now lets the controller start with both sections already
                // in its list.
                sequenceObject.SetActive(true);
                // The second tab's button is clicked and 40 frames let the section switch finish.
                run.Input("click \"m_BottomPanelButtonPrefab(Clone)/m_Button#2\"", "frames 40");
                // The Sound section's camera index, 3, was reported.
                Assert.Equal(3, camera);
                // Back to the first tab; two frames are enough for this switch.
                run.Input("click \"m_BottomPanelButtonPrefab(Clone)/m_Button#1\"", "frames 2");
                // The Intro section's camera index, 0, was reported.
                Assert.Equal(0, camera);
                // The chosen section's model is shown.
                Assert.True(intro.activeSelf);
                // The section left behind has its model hidden.
                Assert.False(sound.activeSelf);
                // Both switches ran without an exception.
                Assert.Equal(0, run.ScriptExceptions);
            }
            finally { SequenceController.OnSectionChanged -= changed; }
        }

        // --- Chapter screens (UI Toolkit): the chapter's document, its section list and bottom tab, as its scene holds them ---

        // A chapter screen of COUNT sections s0.. (named S0..), with the section controllers and fields that MORE adds.
        [Fact]
        public void ThePhysicsOrbitCameraStopsWhenTheButtonIsLetGoOverASelectedVector()
        {
            // A main camera ten units back and the orbit controller, whose virtualCamera transform
            // the fact watches for motion.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)", "--add", "PhysicsCameraOrbitController");
            // The controller is fetched by type name to reach its virtualCamera.
            var camera = ((PhysicsCameraOrbitController)run.Player.Added["PhysicsCameraOrbitController"]).virtualCamera.transform;
            // Two frames let the controller set up before the mouse goes down.
            run.Input("frames 2");
            // The left button goes down, the start of a drag.
            UnityStandIn.Engine.PressKey(KeyCode.Mouse0);
            // The button is held for the frames that follow.
            UnityStandIn.InputState.Hold(KeyCode.Mouse0);
            // One frame with the button held, so the controller sees a drag in progress.
            run.Input("frames 1");
            // A vector is picked up during the drag and the button is let go over it.
            PhysicsCameraOrbitController.isVectorSelected = true;
            // The button is released while the static flag says a vector is selected.
            UnityStandIn.InputState.Release(KeyCode.Mouse0);
            // One frame for the controller to see the release.
            run.Input("frames 1");
            // isVectorSelected is static; clearing it keeps the flag from leaking into later
            // frames and other facts.
            PhysicsCameraOrbitController.isVectorSelected = false;

            // The camera's position after the release is the baseline.
            var before = camera.position;
            // The pointer moves 100 pixels to the right.
            UnityStandIn.InputState.PointerPosition += new Vector3(100, 0);
            // Sixty frames in which a still-running orbit would move the camera.
            run.Input("frames 60");
            // The camera has not moved, so the release over a selected vector ended the orbit.
            Assert.Equal(before, camera.position);
            // The press, the release and the moves ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// MANAGER is the chapter's own document manager, added on the UIDocument beside
        /// PhysSSCHSCChapterManager; both receive the same section objects and titles, and the PDF
        /// setup is null. MORE's arguments come before BottomTabController, which is always added
        /// last.
        /// </summary>
        static Run Chapter(string manager, int count, params string[] more)
        {
            // For count 3, sections is "s0,s1,s2" (the section objects) and names is "S0,S1,S2"
            // (the titles the tabs show).
            string sections = string.Join(",", Enumerable.Range(0, count).Select(i => "s" + i)), names = string.Join(",", Enumerable.Range(0, count).Select(i => "S" + i));
            var run = Run.Start(new[] { "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                // The chapter's PDF has not arrived: its API manager holds no PDF setup yet.
                "--add", "ChapterAPIManager", "--field", "ChapterAPIManager.pdfDynamicSetup=null", "--field", "BottomTabController.chapterAPIManager=ChapterAPIManager",
                "--field", manager + ".chapterAPIManager=ChapterAPIManager", "--add", "Script.Audio.AudioManager", "--add", "UIDocument", "--field", "UIDocument.sourceAsset=PhysChapter",
                "--add", "PhysSSCHSCChapterManager@UIDocument", "--field", "PhysSSCHSCChapterManager.m_SectionList=" + names,
                "--field", "PhysSSCHSCChapterManager.contentSections=" + sections, "--add", manager + "@UIDocument",
                "--field", manager + ".sectionNames=" + names, "--field", manager + ".contentSections=" + sections,
                "--field", manager + ".PhysSSCHSCChapterManager=null" }.Concat(more).Concat(new[] { "--add", "BottomTabController" }).ToArray());
            // Two frames let the managers build their views before the caller clicks anything.
            run.Input("frames 2");
            // The run is returned already showing the chapter's first section.
            return run;
        }

        // The rotation chapter (PhysHscPart1Ch4UIDocManager) of its ten sections.
        static Run RotationChapter(params string[] more) => Chapter("PhysHscPart1Ch4UIDocManager", 10, more);

        // A uGUI chapter (the chapter's own section manager) of COUNT sections s0.., whose first section's subsection
        // buttons (Button(Clone)#N) are NAMES and its panels PANELS, with the section controllers and fields that MORE adds.
        static Run UguiChapter(string manager, int count, string names, string panels, params string[] more)
        {
            // As in Chapter: section objects s0.. and titles S0.. for count sections.
            string sections = string.Join(",", Enumerable.Range(0, count).Select(i => "s" + i)), titles = string.Join(",", Enumerable.Range(0, count).Select(i => "S" + i));
            var run = Run.Start(new[] { "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "ChapterAPIManager", "--field", "ChapterAPIManager.pdfDynamicSetup=null", "--field", "BottomTabController.chapterAPIManager=ChapterAPIManager",
                "--add", "Script.Audio.AudioManager", "--add", "UIInteractions.UIInteractionController",
                "--field", "UIInteractionController.definitionTextField=definitionPanel/definitionText", "--add", "FormulaSelectorInfoController",
                "--add", manager, "--field", manager + ".m_SectionList=" + titles, "--field", manager + ".contentSections=" + sections,
                "--field", manager + ".sectionUIInteraction=null", "--field", manager + ".uiManagerSubSectionHandler=null",
                // The subsection bar builds its buttons from the scene's button prefab.
                "--add", "Button", "--add", "Utilities.UIManagerSubSectionHandler", "--field", "UIManagerSubSectionHandler.UseUIManagerSubSections=true",
                "--field", "UIManagerSubSectionHandler.sectionButtonListSource=null", "--field", "UIManagerSubSectionHandler.sectionListSource=null",
                "--field", "UIManagerSubSectionHandler.subSectionButton=Button", "--field", "UIManagerSubSectionHandler.subSectionInfos[0].subSectionNames=" + names,
                "--field", "UIManagerSubSectionHandler.subSectionInfos[0].subSectionPanels=" + panels }
                // The tab bar's button prefab carries its Button on its own object, where the subsection bar looks for it.
                .Concat(more).Concat(new[] { "--add", "Button@BottomTabController/m_BottomPanelButtonPrefab", "--add", "BottomPanelButton@BottomTabController/m_BottomPanelButtonPrefab",
                    "--field", "BottomPanelButton.m_Button=m_BottomPanelButtonPrefab", "--add", "BottomTabController@BottomTabController",
                    "--field", "BottomTabController.m_BottomPanelButtonPrefab=m_BottomPanelButtonPrefab" }).ToArray());
            // Three frames before returning, one more than the UI Toolkit chapter waits.
            run.Input("frames 3");
            // The run is returned with the subsection bar and tab bar built.
            return run;
        }

        // An element of the chapter's view.
        static UnityEngine.UIElements.VisualElement Element(string name) =>
            Object.FindObjectsOfType<UnityEngine.UIElements.UIDocument>().Select(d => UnityEngine.UIElements.UQueryExtensions.Q(d.rootVisualElement, name)).First(e => e != null);

        // The bottom tab's button of section N (from 1), which loads that section's contents view.
        static string Tab(int n) => "click \"m_BottomPanelButtonPrefab(Clone)/m_Button#" + n + "\"";

        /// <summary>
        /// Picking a reaction shows its definition and its object inside the section.
        /// </summary>
        [Fact]
        public void NuclearChapterShowsTheChosenReactionAndItsDefinition()
        {
            // Tab 11 opens section index 10, where NuclearReactionController sits; fissionDef and
            // fusionDef are the texts the definition label shows.
            var run = Chapter("PhysHSCPart2Ch9UIDocManager", 13, "--add", "NuclearReactionController@s10",
                "--field", "NuclearReactionController.fissionDef=Fission", "--field", "NuclearReactionController.fusionDef=Fusion");
            // The binding-energy button shows the fusion definition.
            run.Input(Tab(11), "click bindingEnergyDef");
            // The definition label lives in the UI document, so the document's text is searched.
            Assert.Contains("definitionLabel text=\"Fusion\"", run.Show("UIDocument"));
            // The fusion object inside s10 is now shown.
            Assert.Contains("fusionTransform", run.Show("s10"));
            // The mass-defect button switches the section to the other reaction.
            run.Input("click massDefectDef");
            // The label now carries the fission text.
            Assert.Contains("definitionLabel text=\"Fission\"", run.Show("UIDocument"));
            // fusionTransform is hidden again, so only one reaction is shown at a time.
            Assert.DoesNotContain("fusionTransform", run.Show("s10"));
            // Both switches ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// One button starts, pauses and resumes the refrigerator, and Reset returns it to its
        /// unstarted label.
        /// </summary>
        [Fact]
        public void ThermodynamicsChapterStartsPausesAndResetsTheRefrigerator()
        {
            // Tab 13 opens s12, where the refrigerator controller sits.
            var run = Chapter("PhysHSCPart2Ch1UIDocManager", 14, "--add", "RefrigeratorController@s12");
            // The first press of startButton starts the machine.
            run.Input(Tab(13), "click startButton");
            // While running, the button offers Pause.
            Assert.Contains("startButton [button] text=\"Pause\"", run.Show("UIDocument"));
            // renderImageGO, the refrigerator's picture, appears inside s12 once it runs.
            Assert.Contains("renderImageGO", run.Show("s12"));
            // The second press pauses.
            run.Input("click startButton");
            // Paused, the button offers Resume rather than Start.
            Assert.Contains("startButton [button] text=\"Resume\"", run.Show("UIDocument"));
            // Reset stops everything.
            run.Input("click resetButton");
            // After Reset the button offers Start again, as before the first press.
            Assert.Contains("startButton [button] text=\"Start\"", run.Show("UIDocument"));
            // The cycle ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The slider runs from 110 down to 80, and the arc's angle follows it.
        /// </summary>
        [Fact]
        public void OpticsChapterTurnsSnellsLawArcWithinTheSlidersReversedRange()
        {
            // Tab 6 opens s5, where the Snell's-law controller sits.
            var run = Chapter("PhysHSCPart2Ch6UIDocManager", 19, "--add", "Sec6SnellOrIbnSahlIsLawController@s5");
            // The section is opened before any slider is set.
            run.Input(Tab(6));
            // Show prints the value, then the low..high as the slider holds them: it starts at 110
            // with 110 as its low end and 80 as its high end.
            Assert.Contains("variableSliderR [slider 110 of 110..80]", run.Show("UIDocument"));
            // 100 lies within the range.
            run.Input("set variableSliderR 100");
            // At 100 the arc's y angle is 260°; together with 280° at 80 below, both fit y = 360 −
            // value.
            Assert.Equal(260f, GameObject.Find("arcTransform").transform.localEulerAngles.y, 2);
            // Past the range's end the slider stays at 80.
            run.Input("set variableSliderR 30");
            // 30 is beyond the 80 end, so the slider clamps to 80 and the arc reaches 360 − 80 =
            // 280°; the one-degree window allows for Euler-angle rounding.
            Assert.InRange(GameObject.Find("arcTransform").transform.localEulerAngles.y, 279f, 281f);
            // The clamped value raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The electromagnetic wave section runs as it opens; its toggles show or hide the fields,
        /// and its button stops and starts the wave.
        /// </summary>
        [Fact]
        public void LightWavesChapterOpensOnTheWaveAndTogglesItsFields()
        {
            // EMWaveObjs lists the wave, the electric field, the magnetic field and the arrows, in
            // that order.
            var run = Chapter("PhysHSCPart2Ch7UIDocManager", 12, "--add", "Sec1ElectromagneticWaveController@s0",
                "--field", "Sec1ElectromagneticWaveController.EMWaveObjs=emWave,electricField,magneticField,arrows");
            // The wave runs as the section opens, so its button offers to stop it.
            Assert.Contains("startButton [button] text=\"Stop\"", run.Show("UIDocument"));
            // Toggle 2 switched on and then off leaves the electric field hidden; the button then
            // stops the wave.
            run.Input("set variableToggle2 true", "set variableToggle2 false", "click startButton");
            // The electric field is gone from s0's rendered hierarchy.
            Assert.DoesNotContain("electricField", run.Show("s0"));
            // The magnetic field is untouched by toggle 2 and still shown.
            Assert.Contains("magneticField", run.Show("s0"));
            // Stopped, the button offers Start.
            Assert.Contains("startButton [button] text=\"Start\"", run.Show("UIDocument"));
            // The toggles and the button ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// One button runs the train at a constant speed, the other accelerates it, and the labels
        /// follow each.
        /// </summary>
        [Fact]
        public void RelativityChapterShowsTheTrainsSpeedInEachFrameOfReference()
        {
            // The train is a Rigidbody carrying TrainController; the frames controller in s0 is
            // given that object.
            var run = Chapter("PhysHSCPart2Ch8UIDocManager", 16, "--add", "Rigidbody", "--add", "TrainController@Rigidbody",
                "--add", "Sec1InertialandNonInertialFramesController@s0", "--field", "Sec1InertialandNonInertialFramesController.trainController=Rigidbody");
            // The inertial frame runs at its constant 5 units a second.
            run.Input("click variable1DefButton", "frames 5");
            // The whole document's text is read once and searched for several labels.
            var view = run.Show("UIDocument");
            // 5 is padded to two digits before the point and two after, so it shows as "05.00".
            Assert.Contains("speedValue text=\"05.00\"", view);
            // With no acceleration the braking label reads Const Speed.
            Assert.Contains("breakingValue text=\"Const Speed\"", view);
            // The non-inertial train speeds up at 2 units a second².
            run.Input("click variable2DefButton", "frames 5");
            // The view is read again after the second button and five frames.
            view = run.Show("UIDocument");
            // The acceleration shows as the whole number 2, with no decimals.
            Assert.Contains("accValue text=\"2\"", view);
            // Accelerating, the label reads Speeding.
            Assert.Contains("breakingValue text=\"Speeding\"", view);
            // Both modes ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The section works out R = pV / (nT) from its four float fields each time one changes.
        /// </summary>
        [Fact]
        public void GasChapterWorksOutTheGasConstantFromTheFields()
        {
            // Tab 4 opens s3, where MagnitudeOfGasConstant sits.
            var run = Chapter("PhysHscPart1Ch10UIDocManager", 15, "--add", "MagnitudeOfGasConstant@s3");
            // At the view's starting values (a mole at STP) R = pV / nT = 8.3138.
            run.Input(Tab(4));
            // The result has four decimals after a leading " = ".
            Assert.Contains("resultLabel text=\" = 8.3138\"", run.Show("UIDocument"));
            // Setting n to 2 recomputes at once.
            run.Input("set nFloatField 2");
            // R is inversely proportional to n: 8.3138 / 2 = 4.1569.
            Assert.Contains("resultLabel text=\" = 4.1569\"", run.Show("UIDocument"));
            // A temperature of zero is not checked: R comes out infinite.
            run.Input("set tFloatField 0");
            // A float division by zero yields positive infinity, which the label prints as
            // "Infinity".
            Assert.Contains("resultLabel text=\" = Infinity\"", run.Show("UIDocument"));
            // The infinite result raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The pause button toggles Unity's global time scale.
        /// </summary>
        [Fact]
        public void GasChapterPausesAndResumesThePerfectGasSection()
        {
            // Tab 9 opens s8, where ExpressionForPerfectGasController sits.
            var run = Chapter("PhysHscPart1Ch10UIDocManager", 15, "--add", "ExpressionForPerfectGasController@s8");
            // The section is opened before the button is pressed.
            run.Input(Tab(9));
            // The first press pauses.
            run.Input("click pauseButton");
            // Time.timeScale is global: 0 freezes time everywhere.
            Assert.Equal(0f, Time.timeScale);
            // The second press resumes.
            run.Input("click pauseButton");
            // The fact ends with the time scale back at 1, so later facts do not start frozen.
            Assert.Equal(1f, Time.timeScale);
            // Pausing and resuming ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The boat equation gives the heading for the shortest path and the time for the fastest
        /// crossing.
        /// </summary>
        [Fact]
        public void BoatCrossesStraightOverInMinimumDistanceAndInWidthOverBoatSpeedInMinimumTime()
        {
            // The Boat sits on the Rigidbody object and the equation controller gets that object
            // and a 20 m river.
            var run = Run.Start("--add", "Script.Audio.AudioManager", "--add", "Rigidbody", "--add", "Boat@Rigidbody", "--add", "PhysCh2BoatEquationController",
                "--field", "PhysCh2BoatEquationController.boatGO=Rigidbody", "--field", "PhysCh2BoatEquationController.riverWidth=20");
            // The controller is fetched by type name so its setters can be called directly.
            var boat = (PhysCh2BoatEquationController)run.Player.Added["PhysCh2BoatEquationController"];
            // Boat speed 4 m/s in still water.
            boat.SetBoatSpeed(4);
            // Current 2 m/s.
            boat.SetCurrentSpeed(2);
            // Heading upstream at acos(-vr/vb) = 120 degrees cancels the drift.
            boat.SetMode(BoatMode.MinimumDistance);
            // At 120° the boat's downstream part is 4 × cos 120° = −2, cancelling the current's
            // +2, so the net x velocity is zero.
            Assert.Equal(0f, boat.netVelocity.x, 3);
            // Heading straight across, the boat crosses 20 m at 4 m/s in 5 s.
            boat.SetMode(BoatMode.MinimumTime);
            // crossingTime is read after StartBoat, so starting the boat is what sets it.
            boat.StartBoat();
            // 20 / 4 = 5 s, independent of the 2 m/s current.
            Assert.Equal(5f, boat.crossingTime, 3);
            // The setters and the start raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The umbrella tilts against the rain as it is seen by the walker: the wind minus the
        /// walker's speed gives the sideways part.
        /// </summary>
        [Fact]
        public void VectorChapterTiltsTheUmbrellaAgainstTheRainRelativeToTheWalker()
        {
            // Tab 7 opens s6; the rain controller is the object the rain equation drives.
            var run = Chapter("PhysHscPart1Ch2UIDocManager", 16, "--add", "CircleRotation", "--add", "RainController",
                "--add", "PhysCh2RainEquationController@s6", "--field", "PhysCh2RainEquationController.rainGO=RainController");
            // Rain 30 m/s and wind 10 m/s on a walker standing still: tan φ = 10 / 30.
            run.Input(Tab(7));
            // atan(10 / 30) = 18.43°.
            Assert.Contains("alphaAngleValue text=\"18.43°\"", run.Show("UIDocument"));
            // Walking at 5 m/s with the wind leaves 5 m/s across: tan φ = 5 / 30, the rain at √(5² + 30²).
            run.Input("set personSpeedSlider 5");
            // The view is read once for both labels.
            var view = run.Show("UIDocument");
            // The walker's 5 m/s with the wind leaves 10 − 5 = 5 m/s across: atan(5 / 30) = 9.46°.
            Assert.Contains("alphaAngleValue text=\"9.46°\"", view);
            // √(5² + 30²) = √925 = 30.41 m/s.
            Assert.Contains("rainSpeedValue text=\"30.41 m/s\"", view);
            // Both readings ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The reciprocal vector's head lies at the component-wise reciprocal of A's head, in the
        /// same plane.
        /// </summary>
        [Fact]
        public void VectorChaptersReciprocalArrowStaysInThePlaneOfA()
        {
            // The arrow prefab, kept in a hidden section as a prefab asset is kept out of the scene.
            var run = Chapter("PhysHscPart1Ch2UIDocManager", 16, "--add", "CircleRotation",
                "--add", "MeshRenderer@s15/vectorPrefab/arrowPrefab/bodyT", "--add", "MeshRenderer@s15/vectorPrefab/arrowPrefab/headT",
                "--add", "Arrow@s15/vectorPrefab/arrowPrefab", "--field", "Arrow.bodyT=bodyT", "--field", "Arrow.headT=headT",
                "--field", "Arrow.bodyMaterials=bodyMaterial", "--field", "Arrow.headMaterials=headMaterial",
                "--add", "ArrowCollider@s15/vectorPrefab/headGO", "--add", "ArrowCollider@s15/vectorPrefab/nadirGO", "--add", "PhysicsVector@s15/vectorPrefab",
                "--field", "PhysicsVector.arrowPrefab=arrowPrefab", "--field", "PhysicsVector.headGO=headGO", "--field", "PhysicsVector.nadirGO=nadirGO",
                "--add", "PhysCh2VectorDefinitionsController@s0", "--field", "PhysCh2VectorDefinitionsController.vectorDefinitions=" + string.Join(",", Enumerable.Range(1, 16).Select(i => "D" + i)),
                "--field", "PhysCh2VectorDefinitionsController.physicsVectorPrefab=vectorPrefab");
            // A's head at (2, 3, 0): the reciprocal's head at (1/2, 1/3, 0).
            run.Input("click def14Button");
            // Every PhysicsVector's head is collected, so the expected heads are looked for among
            // them rather than by index.
            var heads = Object.FindObjectsOfType<PhysicsVector>().Select(v => v.headGO.transform.position).ToList();
            // A's head at (2, 3, 0).
            Assert.Contains(heads, h => Vector3.Distance(h, new Vector3(2, 3, 0)) < 0.01f);
            // The reciprocal's head at (1/2, 1/3, 0); the 0.01 tolerance covers float error in
            // 1/3.
            Assert.Contains(heads, h => Vector3.Distance(h, new Vector3(0.5f, 1 / 3f, 0)) < 0.01f);
            // Building both vectors raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The motion chapter opens on its first section with both definitions shown; each button
        /// toggles its own definition's visibility.
        /// </summary>
        [Fact]
        public void MotionChapterOpensOnDistanceAndDisplacementAndShowsOrHidesEachDefinition()
        {
            // Section1Controller gets the two definition texts the labels show.
            var run = Chapter("PhysHscPart1Ch3UIDocManager", 11, "--add", "Section1Controller@s0",
                "--field", "Section1Controller.displacementDefinition=Shortest", "--field", "Section1Controller.distanceDefinition=Path");
            // No tab is clicked: the chapter opens on s0 with the displacement definition already
            // filled in.
            Assert.Contains("displacementDefLabel text=\"Shortest\"", run.Show("UIDocument"));
            // The distance definition is filled in too.
            Assert.Contains("distanceDefLabel text=\"Path\"", run.Show("UIDocument"));
            // The displacement button toggles its own definition.
            run.Input("click displacementButton");
            // Visibility is read from the element's inline style through Element, not from the
            // rendered text.
            Assert.Equal(UnityEngine.UIElements.Visibility.Hidden, Element("displacementDefLabel").style.visibility.value);
            // The distance definition is left visible, so each button acts only on its own label.
            Assert.Equal(UnityEngine.UIElements.Visibility.Visible, Element("distanceDefLabel").style.visibility.value);
            // A second click on the same button.
            run.Input("click displacementButton");
            // The displacement definition is visible again, so the button toggles rather than only
            // hiding.
            Assert.Equal(UnityEngine.UIElements.Visibility.Visible, Element("displacementDefLabel").style.visibility.value);
            // The toggles ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Reset places the car with a step of no time, and the angular velocity must still read 0.
        /// </summary>
        [Fact]
        public void CircularMotionResetShowsNoAngularVelocity()
        {
            // Section1Controller is added for s0 as the other motion facts add it;
            // Section9Controller in s8 gets a line prefab and a PhysicsCircle to run the car on.
            var run = Chapter("PhysHscPart1Ch3UIDocManager", 11, "--add", "Section1Controller@s0", "--add", "Utilities.ObjectRotatorAuto", "--add", "LineRenderer", "--add", "GraphLine@LineRenderer",
                "--add", "LineRenderer@circles/c", "--add", "PhysicsCircle@circles/c", "--add", "Section9Controller@s8", "--field", "Section9Controller.linePrefab=LineRenderer", "--field", "Section9Controller.circle=circles/c");
            // Reset places the car with a step of no time: the angular velocity shown is 0, not 0/0.
            run.Input(Tab(9), "click startCarButton", "frames 30", "click resetButton");
            Assert.Contains("text=\" \u03C9 = 0 rad/s\"", run.Show("UIDocument"));
            // Starting, running and resetting the car raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RotationChapterKeepsTheAngularMomentumAsThePersonMovesOnTheTurntable()
        {
            // Only the angular momentum controller is added, on s5.
            var run = RotationChapter("--add", "AngularMomentumController@s5");
            // L = 2500 over I = ½·100·5² + 50·5² = 2500: ω = 1, F = mrω² = 250.
            run.Input(Tab(6));
            // 2500 / 2500 = 1.00.
            Assert.Contains("wValue text=\"1.00\"", run.Show("UIDocument"));
            // 50 × 5 × 1² = 250.00.
            Assert.Contains("fValue text=\"250.00\"", run.Show("UIDocument"));
            // A 200 kg person: I = 6250, ω = 0.4, F = 200·5·0.16.
            run.Input("set massOfPersonSlider 200");
            Assert.Contains("wValue text=\"0.40\"", run.Show("UIDocument"));
            // 200 × 5 × 0.4² = 160.00.
            Assert.Contains("fValue text=\"160.00\"", run.Show("UIDocument"));
            // At the axis only the cylinder turns: ω = 2 and no force is needed.
            run.Input("set radiusOfPersonSlider 0");
            // At r = 0 only the cylinder's 1250 remains: 2500 / 1250 = 2.00.
            Assert.Contains("wValue text=\"2.00\"", run.Show("UIDocument"));
            // With r = 0 the force m r ω² is zero whatever ω is.
            Assert.Contains("fValue text=\"0.00\"", run.Show("UIDocument"));
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Efficiency is the useful power over the total power, as a percentage, recomputed when a
        /// field changes.
        /// </summary>
        [Fact]
        public void WorkChapterWorksOutTheEfficiencyFromItsFields()
        {
            // The first section's work scene is not built here (its box, person and inputs), so only what follows is counted.
            var run = Chapter("PhysHscPart1Ch5UIDocManager", 11, "--add", "WorkController@s0", "--add", "EfficiencyController@s9");
            // Setting up s0 without its scene objects may throw, so the count is taken now and the
            // end compares against it rather than zero.
            int before = run.ScriptExceptions;
            // 40 W useful out of 50 W put in.
            run.Input(Tab(10));
            // 40 / 50 = 0.8, printed 80.00% from the fields' starting values.
            Assert.Contains("efficiencyResult text=\"80.00%\"", run.Show("UIDocument"));
            // The total power field is raised to 80.
            run.Input("set totalPowerInputField 80");
            // The useful power stays 40: 40 / 80 = 50.00%.
            Assert.Contains("efficiencyResult text=\"50.00%\"", run.Show("UIDocument"));
            // No input power is not checked: the efficiency comes out infinite.
            run.Input("set totalPowerInputField 0");
            // 40 / 0 gives positive infinity, printed "Infinity" before the percent sign.
            Assert.Contains("efficiencyResult text=\"Infinity%\"", run.Show("UIDocument"));
            // Nothing after the count was taken raised an exception.
            Assert.Equal(before, run.ScriptExceptions);
        }

        /// <summary>
        /// The gravitation section works out F = G m1 m2 / r² from its fields.
        /// </summary>
        [Fact]
        public void GravitationChapterWorksOutNewtonsForceFromTheMassesAndDistance()
        {
            // Tab 2 opens s1, whose controller moves the M2Controller object and draws a line.
            var run = Chapter("PhysHscPart1Ch6UIDocManager", 7, "--add", "LineRenderer@s1", "--add", "M2Controller",
                "--add", "GravitationSectionController@s1", "--field", "GravitationSectionController.m2GO=M2Controller");
            // F = G·m1·m2 / r² with the view's starting values (G = 6.67, unit masses a unit apart).
            run.Input(Tab(2));
            // 6.67 × 1 × 1 / 1² = 6.67.
            Assert.Contains("FValue [field 6.67]", run.Show("UIDocument"));
            // m1 tripled.
            run.Input("set m1Value 3");
            // 6.67 × 3 = 20.01.
            Assert.Contains("FValue [field 20.01]", run.Show("UIDocument"));
            // A zero distance is not checked: the force comes out infinite.
            run.Input("set rValue 0");
            // Dividing by r² = 0 gives positive infinity.
            Assert.Contains("FValue [field Infinity]", run.Show("UIDocument"));
            // The infinite force raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The flow label names laminar, transitional or turbulent flow from the Reynolds number
        /// the slider sets.
        /// </summary>
        [Fact]
        public void FluidsChapterNamesTheFlowFromTheReynoldsNumber()
        {
            // The three flow names are passed in order through flowTypeText.
            var run = Chapter("PhysHscPart1Ch7UIDocManager", 14, "--add", "FlowOfFluidsController@s7",
                "--field", "FlowOfFluidsController.flowTypeText=Laminar,Transitional,Turbulent");
            // Tab 8 opens s7.
            run.Input(Tab(8));
            // At the slider's starting number the flow is the first name, Laminar.
            Assert.Contains("flowLabel text=\"Laminar\"", run.Show("s7"));
            // 3000 lies within the slider's range.
            run.Input("set xSlider 3000");
            // The number is shown with two decimals.
            Assert.Contains("reValue text=\"3000.00\"", run.Show("UIDocument"));
            // 3000 falls in the middle band.
            Assert.Contains("flowLabel text=\"Transitional\"", run.Show("s7"));
            // Past the slider's end the number stays at 6000: turbulent.
            run.Input("set xSlider 9000");
            // 9000 is beyond the slider's 6000 end, so the value clamps to 6000.
            Assert.Contains("reValue text=\"6000.00\"", run.Show("UIDocument"));
            // 6000 is in the top band.
            Assert.Contains("flowLabel text=\"Turbulent\"", run.Show("s7"));
            // The clamped value raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A mass on a vertical spring hangs m g / k below the spring's rest; it swings to twice
        /// that.
        /// </summary>
        [Fact]
        public void OscillationChapterStretchesTheVerticalSpringByMgOverK()
        {
            // Tab 8 opens s7, where OscillationOfVerticalSpring sits.
            var run = Chapter("PhysHscPart1Ch8UIDocManager", 14, "--add", "OscillationOfVerticalSpring@s7");
            // The lowest point hangs twice m·g/k below the spring's rest: 2·5·9.81/50 = 1.96.
            run.Input(Tab(8), "set gSlider 50", "frames 1");
            // With the starting 5 kg mass, 2 × 5 × 9.81 / 50 = 1.962 below the rest, shown as
            // -1.96; the slider named gSlider is the one that set k here.
            Assert.Contains("lowPoint pos=(0.00, -1.96, 0.00)", run.Show("s7"));
            // The spring label confirms that gSlider's value went into k.
            Assert.Contains("kText text=\"k = 50\"", run.Show("s7"));
            // The equilibrium, midway, is the static stretch m·g/k: 15·9.81/50 = 2.94.
            run.Input("set ySlider 15", "frames 1");
            // ySlider changes the mass in this section: 2 × 15 × 9.81 / 50 = 5.886 → -5.89.
            Assert.Contains("lowPoint pos=(0.00, -5.89, 0.00)", run.Show("s7"));
            // The equilibrium sits at half the lowest point, 15 × 9.81 / 50 = 2.943 → -2.94.
            Assert.Contains("systemEquilibrium pos=(0.00, -2.94, 0.00)", run.Show("s7"));
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The sound section sounds a tuned fork and, on request, its octave or an untuned fork on
        /// the right side.
        /// </summary>
        [Fact]
        public void SoundChapterSoundsTheTunedForkAndItsOctave()
        {
            // Tab 15 opens s14, where the harmonics controller sits.
            var run = Chapter("PhysHscPart1Ch9UIDocManager", 16, "--add", "HarmonicsandMusicalScaleController@s14");
            // The tuned fork sounds 256 Hz on both sides.
            run.Input(Tab(15));
            // The view is read once for three labels.
            var view = run.Show("UIDocument");
            // The left frequency field starts at 256.
            Assert.Contains("frequencyFieldL [field 256]", view);
            // The base frequency label shows the same 256.
            Assert.Contains("bfValue text=\"256\"", view);
            // No right-hand fork sounds yet, so its label reads 0.
            Assert.Contains("rfValue text=\"0\"", view);
            // Its octave joins at 512 Hz; the untuned fork at 300 Hz.
            run.Input("click eighthButton");
            // The octave is double the base: 2 × 256 = 512.
            Assert.Contains("rfValue text=\"512\"", run.Show("UIDocument"));
            // The untuned fork replaces the octave on the right.
            run.Input("click untunedButton");
            // The untuned fork is 300 Hz, no simple ratio to 256.
            Assert.Contains("rfValue text=\"300\"", run.Show("UIDocument"));
            // Switching the forks raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The physics menu's button loads the scene named by menuScene.
        /// </summary>
        [Fact]
        public void PhysicsMenuButtonGoesBackToTheMenuScene()
        {
            // The menu is a UI document whose asset provides MenuBtn.
            var run = Run.Start("--add", "UIDocument", "--field", "UIDocument.sourceAsset=PhysicMenu",
                "--add", "PhysicMenuManager@UIDocument", "--field", "PhysicMenuManager.menuScene=MenuScene");
            // Two frames let the scene load finish.
            run.Input("click MenuBtn", "frames 2");
            // The active scene is now the one named in menuScene.
            Assert.Equal("MenuScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // Loading the scene raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each subsection button shows its own definition, and the positive charge's button shows
        /// its own panel alone.
        /// </summary>
        [Fact]
        public void ElectrostaticsChapterShowsEachSubsectionsDefinitionAndPanel()
        {
            // Seven subsection buttons a..g and five panels p1..p5 for the first section; the
            // point charge controller provides the definitions.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "Sec1PointChargeController.pointChargeDefinition=PointCharge", "--field", "Sec1PointChargeController.positiveDef=Positive");
            // The section opens with no definition shown.
            Assert.DoesNotContain("definitionPanel", run.Show("UIInteractionController"));
            // The second subsection button shows the point-charge definition.
            run.Input("click \"Button(Clone)#2\"");
            // The definition text is read from the panel the interaction controller creates.
            Assert.Contains("definitionText text=\"PointCharge\"", run.Show("definitionPanel"));
            // The positive charge's subsection shows its own panel alone.
            run.Input("click \"Button(Clone)#3\"");
            // The third button shows the positive charge's definition.
            Assert.Contains("definitionText text=\"Positive\"", run.Show("definitionPanel"));
            // p1 appears, so button 3 shows the first panel and panels are not indexed by button
            // number.
            Assert.Contains("p1", run.Show("UIManagerSubSectionHandler"));
            // The other panels stay hidden.
            Assert.DoesNotContain("p2", run.Show("UIManagerSubSectionHandler"));
            // The subsection clicks raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// R = ρ L / A, shown as a ratio and as a result, from three sliders that here are ρ, L and
        /// A in that order.
        /// </summary>
        [Fact]
        public void CurrentChapterWorksOutTheWiresResistanceFromItsSliders()
        {
            // The current chapter has four subsection buttons and no panels; the wire's texture
            // scroller is given to the section.
            var run = UguiChapter("PhysHSCPart2Ch3UIDocManager", 13, "a,b,c,d", "", "--add", "Utilities.TextureScroller",
                "--add", "Sec1EffectofTemperatureonResistanceController@s0", "--field", "Sec1EffectofTemperatureonResistanceController.resistiveCable=TextureScroller");
            // The temperature coefficient's button, before any slider moves, shows the wire at its starting 2 Ωcm, 0.1 cm and 0.2 cm², at 0 °C.
            run.Input("click \"Button(Clone)#3\"");
            // 2 × 0.1 / 0.2 = 1.00 Ω at the starting values, in the third pooled text.
            Assert.Contains("tmpText text=\"R= 1.00 Ω(ohms)\"", run.Show("uiTMPGUIs_Pooled_2"));
            // R = ρL/A: 5 Ωcm over 0.5 cm of a 0.2 cm² wire.
            run.Input("set uiSliders_Pooled_0/slider 5", "set uiSliders_Pooled_1/slider 0.5");
            // The ratio text shows L/A with two decimals: 0.50 / 0.20.
            Assert.Contains("tmpText text=\"R = 5.00 (0.50/0.20)\"", run.Show("uiTMPGUIs_Pooled_1"));
            // 5 × 0.5 / 0.2 = 12.50 Ω.
            Assert.Contains("tmpText text=\"R= 12.50 Ω(ohms)\"", run.Show("uiTMPGUIs_Pooled_2"));
            // The area slider stops at its 1 cm² end.
            run.Input("set uiSliders_Pooled_2/slider 4");
            // 4 is beyond the area slider's 1 cm² end, so A clamps to 1: 5 × 0.5 / 1 = 2.50 Ω.
            Assert.Contains("tmpText text=\"R= 2.50 Ω(ohms)\"", run.Show("uiTMPGUIs_Pooled_2"));
            // The clamped value raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The current chapter, whose first section (the wire's resistance) opens with it, with the section at INDEX (of SUBSECTIONS) that MORE adds, opened.
        static Run CurrentChapterSection(int index, string subsections, params string[] more)
        {
            // subSectionInfos[index].subSectionNames gives the section at index its subsection
            // buttons.
            var run = UguiChapter("PhysHSCPart2Ch3UIDocManager", 13, "a,b,c,d", "", new[] { "--add", "Utilities.TextureScroller",
                "--add", "Sec1EffectofTemperatureonResistanceController@s0", "--field", "Sec1EffectofTemperatureonResistanceController.resistiveCable=TextureScroller",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[" + index + "].subSectionNames=" + subsections }.Concat(more).ToArray());
            // Ten frames for the first section's delayed set-up, then tab index + 1 (tabs count
            // from 1) and ten more frames for the section to open.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#" + (index + 1) + "\"", "frames 10");
            // The run is returned with the chosen section open.
            return run;
        }

        /// <summary>
        /// One button starts and stops the hammer by setting its Animator's speed to 1 or 0.
        /// </summary>
        [Fact]
        public void MechanicalEquivalentSectionStartsAndStopsTheHammer()
        {
            // Section 2 is opened with five subsection names and a Hammer object carrying the
            // Animator.
            var run = CurrentChapterSection(2, "a,b,c,d,e", "--add", "Animator@Hammer", "--add", "Sec3MechanicalEquivalentofHeatController@s2",
                "--field", "Sec3MechanicalEquivalentofHeatController.hammer=Hammer");
            // The Animator is read directly to check its speed.
            var hammer = GameObject.Find("Hammer").GetComponent<Animator>();
            // Before any click the hammer is still.
            Assert.Equal(0f, hammer.speed);
            // The first press starts the hammer.
            run.Input("click uiButtons_Pooled_0/button");
            // The button's label is matched exactly as the section writes it.
            Assert.Contains("buttonText text=\"Stop Hammerring\"", run.Show("uiButtons_Pooled_0"));
            // Speed 1 plays the animation at its normal rate.
            Assert.Equal(1f, hammer.speed);
            // The second press stops it.
            run.Input("click uiButtons_Pooled_0/button");
            // The label turns back.
            Assert.Contains("buttonText text=\"Start Hammerring\"", run.Show("uiButtons_Pooled_0"));
            // Speed 0 freezes the animation where it is.
            Assert.Equal(0f, hammer.speed);
            // Both presses raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The loop direction sets the signs of the loop equation and the direction the wire's
        /// texture scrolls.
        /// </summary>
        [Fact]
        public void KirchhoffsSecondLawTurnsItsSignsAndTheCurrentWithTheLoop()
        {
            // Section 10 gets three subsection buttons and two panels; the wire scrolls at 2,
            // which the controller keeps or negates.
            var run = CurrentChapterSection(10, "def,first,second", "--field", "UIManagerSubSectionHandler.subSectionInfos[10].subSectionPanels=k1,k2",
                "--add", "Utilities.TextureScroller@Wire", "--field", "Utilities.TextureScroller@Wire.scrollSpeedY=2",
                "--add", "Sec11KirchhoffsLawsController@s10", "--field", "Sec11KirchhoffsLawsController.wireElectrics=Wire");
            // The second-law subsection is opened and the loop set clockwise.
            run.Input("click \"Button(Clone)#3\"", "set uiDropdowns_Pooled_0/dropdown Clockwise");
            // Clockwise, E is positive and each IR drop negative.
            Assert.Contains("tmpText text=\"Or, \\n +E-IR<sub>1</sub>-IR<sub>2</sub>-IR<sub>3</sub>\"", run.Show("uiContentSections"));
            // The scroll speed is negated to −2.
            Assert.Equal(-2f, GameObject.Find("Wire").GetComponent<Utilities.TextureScroller>().scrollSpeedY);
            // Anti-clockwise reverses the loop.
            run.Input("set uiDropdowns_Pooled_0/dropdown Anti-Clockwise");
            // Every sign flips.
            Assert.Contains("tmpText text=\"Or, \\n -E+IR<sub>1</sub>+IR<sub>2</sub>+IR<sub>3</sub>\"", run.Show("uiContentSections"));
            // The scroll speed returns to +2.
            Assert.Equal(2f, GameObject.Find("Wire").GetComponent<Utilities.TextureScroller>().scrollSpeedY);
            // Opened again on a clockwise loop, the dropdown still shows it, so anti-clockwise turns the current back.
            run.Input("set uiDropdowns_Pooled_0/dropdown Clockwise", "click \"Button(Clone)#3\"", "set uiDropdowns_Pooled_0/dropdown Anti-Clockwise");
            // +2 again, so the change to anti-clockwise after reopening reached the controller.
            Assert.Equal(2f, GameObject.Find("Wire").GetComponent<Utilities.TextureScroller>().scrollSpeedY);
            // The direction changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Heat is H = (V² / R) t, from three sliders that here are V, R and t in order.
        /// </summary>
        [Fact]
        public void HeatSectionComputesVSquaredOverRTimesT()
        {
            // Section 3 has one subsection, def.
            var run = CurrentChapterSection(3, "def", "--add", "Sec4HeatProducedbyElectricCurrentController@s3");
            // 4 V across 2 Ω for 3 s: H = (V²/R)t = 24 J.
            run.Input("click \"Button(Clone)\"", "set uiSliders_Pooled_0/slider 4", "set uiSliders_Pooled_1/slider 2", "set uiSliders_Pooled_2/slider 3");
            // The content sections' text is read once.
            var view = run.Show("uiContentSections");
            // The formula line shows each operand with two decimals.
            Assert.Contains("tmpText text=\"H = (4.00²/2.00) * 3.00\"", view);
            // 4² / 2 × 3 = 16 / 2 × 3 = 24.00 J.
            Assert.Contains("tmpText text=\"H= 24.00 J(Joules)\"", view);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The current flows until the slider passes the fuse's limit; then the fuse blows and the
        /// current is switched off.
        /// </summary>
        [Fact]
        public void SafetyFuseBlowsAtTenMilliamperes()
        {
            // fuseStatusSigns lists the intact sign, then the broken one.
            var run = CurrentChapterSection(4, "def", "--add", "MeshRenderer@FuseWire", "--add", "Sec5SafetyFuseController@s4",
                "--field", "Sec5SafetyFuseController.fuseWire=FuseWire", "--field", "Sec5SafetyFuseController.fuseStatusSigns=intact,broken");
            // The first press starts the current.
            run.Input("click uiButtons_Pooled_0/button");
            // Running, the button offers to stop it.
            Assert.Contains("buttonText text=\"Stop Current\"", run.Show("uiButtons_Pooled_0"));
            // 5 mA flows; 12 mA blows the fuse and the current is off again.
            run.Input("set uiSliders_Pooled_0/slider 5");
            // 5 mA is under the limit, so the current keeps flowing.
            Assert.Contains("buttonText text=\"Stop Current\"", run.Show("uiButtons_Pooled_0"));
            // The broken sign is not shown yet.
            Assert.DoesNotContain("broken", run.Show("s4"));
            // 12 mA is over the 10 mA limit.
            run.Input("set uiSliders_Pooled_0/slider 12");
            // The button offers Start again: the current was switched off by the fuse, not by the
            // user.
            Assert.Contains("buttonText text=\"Start Current\"", run.Show("uiButtons_Pooled_0"));
            // blownFuseWire is shown in place of the wire.
            Assert.Contains("blownFuseWire", run.Show("s4"));
            // The intact sign is hidden.
            Assert.DoesNotContain("intact", run.Show("s4"));
            // GameObject.Find returns null for an inactive or destroyed object, and Unity's
            // implicit bool turns that into false.
            Assert.False(GameObject.Find("FuseWire"));
            // Blowing the fuse raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Drift velocity is Vd = μ V / L with a fixed mobility μ = 0.0032.
        /// </summary>
        [Fact]
        public void DriftVelocitySectionComputesMuVOverL()
        {
            // Section 6 has one subsection.
            var run = CurrentChapterSection(6, "def", "--add", "Sec7DriftVelocityController@s6");
            // 8 V over 2 m: Vd = 0.0032 × 4 = 0.0128 m/s.
            run.Input("set uiSliders_Pooled_0/slider 8", "set uiSliders_Pooled_1/slider 2");
            Assert.Contains("tmpText text=\"Vd\u200B = 0.0128 m/s\"", run.Show("uiContentSections"));
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Ohm's law gives I = V / R in milliamperes; here slider 0 is R and slider 1 is V, the
        /// reverse of the formula's order.
        /// </summary>
        [Fact]
        public void OhmsLawSectionDividesTheVoltageByTheResistanceInMilliamperes()
        {
            // The cable's texture scroller is the one the section moves.
            var run = CurrentChapterSection(7, "def", "--add", "Utilities.TextureScroller@Cable", "--add", "Sec8OhmsLawController@s7", "--field", "Sec8OhmsLawController.resistiveCable=Cable");
            // 5 V across 250 Ω: I = 20 mA.
            run.Input("set uiSliders_Pooled_0/slider 250", "set uiSliders_Pooled_1/slider 5");
            // The content sections' text is read once.
            var view = run.Show("uiContentSections");
            // The formula line shows 5.00 / 250.00.
            Assert.Contains("tmpText text=\"I = 5.00 / 250.00\"", view);
            // 5 / 250 = 0.02 A = 20.00 mA.
            Assert.Contains("tmpText text=\"I= 20.00 mA(Amp)\"", view);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The resistance R = ρ L / A is raised with the heat by R (1 + α ΔT), with α = 0.01; the
        /// temperature slider is usable only while the heat is on.
        /// </summary>
        [Fact]
        public void ConductivitySectionRaisesTheResistanceWithTheHeat()
        {
            // Section 8 gets six subsection buttons; the cable's texture scroller is passed in.
            var run = CurrentChapterSection(8, "a,b,c,d,e,f", "--add", "Utilities.TextureScroller@Cable", "--add", "Sec9ResistanceandConductivityController@s8",
                "--field", "Sec9ResistanceandConductivityController.resistiveCable=Cable");
            // The heat's button, before any slider moves, shows the wire at its starting 2 Ωcm, 0.1 cm and 0.2 cm², at 0 °C; the first button turns the heat off again.
            run.Input("click \"Button(Clone)#2\"");
            // 2 × 0.1 / 0.2 = 1.00 Ω at the starting values.
            Assert.Contains("tmpText text=\"R= 1.00 Ω(ohms)\"", run.Show("uiContentSections"));
            // The first subsection button turns the heat off again.
            run.Input("click \"Button(Clone)#1\"");
            // 4 Ωcm over 0.5 cm of a 0.25 cm² wire: 8 Ω; heated by 50 °C at α = 0.01: 8 × 1.5 = 12 Ω.
            run.Input("set uiSliders_Pooled_0/slider 4", "set uiSliders_Pooled_1/slider 0.5", "set uiSliders_Pooled_2/slider 0.25");
            // 4 × 0.5 / 0.25 = 8.00 Ω.
            Assert.Contains("tmpText text=\"R= 8.00 Ω(ohms)\"", run.Show("uiContentSections"));
            // With the heat off, the temperature slider is not interactable.
            Assert.False(GameObject.Find("uiSliders_Pooled_3").GetComponentInChildren<UnityEngine.UI.Slider>().interactable);
            // The heat's button makes the temperature slider usable; 50 °C is set.
            run.Input("click \"Button(Clone)#2\"", "set uiSliders_Pooled_3/slider 50");
            // 8 × (1 + 0.01 × 50) = 12.00 Ω.
            Assert.Contains("tmpText text=\"R= 12.00 Ω(ohms)\"", run.Show("uiContentSections"));
            // The heat switches raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Balancing the bridge moves R to P S / Q, after which no current crosses the
        /// galvanometer.
        /// </summary>
        [Fact]
        public void WheatstoneBridgeBalancesRToPSOverQ()
        {
            // Section 11 has one subsection.
            var run = CurrentChapterSection(11, "def", "--add", "Sec12WheatstoneBridgeController@s11");
            // Slider order is P, Q, R, S; R starts away from balance at 7.
            run.Input("set uiSliders_Pooled_0/slider 10", "set uiSliders_Pooled_1/slider 20", "set uiSliders_Pooled_2/slider 7", "set uiSliders_Pooled_3/slider 40");
            // Balanced, R = PS/Q = 10 × 40 / 20 = 20 Ω and no current crosses the galvanometer.
            run.Input("click uiButtons_Pooled_1/button", "frames 100");
            // Over 100 frames the balance moves R's slider from 7 to 10 × 40 / 20 = 20, within its
            // 1..100 range.
            Assert.Contains("[slider 20 of 1..100]", run.Show("uiSliders_Pooled_2"));
            // The unit label shows the whole number after three spaces.
            Assert.Contains("unitText text=\"   20 Ω(R)\"", run.Show("uiSliders_Pooled_2"));
            // Balancing raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The current splits between the shunt and the galvanometer in inverse proportion to their
        /// resistances; a warning shows when the galvanometer's share passes 0.1 mA.
        /// </summary>
        [Fact]
        public void ShuntSectionSplitsTheCurrentAndWarnsWhenTheGalvanometerTakesTooMuch()
        {
            // Section 12 has one subsection.
            var run = CurrentChapterSection(12, "def", "--add", "Sec13ShuntController@s12");
            // 1 mA through a 5 Ω shunt beside the 100 Ω galvanometer: 5/105 of it, 0.048 mA, goes through the galvanometer.
            run.Input("click uiButtons_Pooled_0/button", "set uiSliders_Pooled_0/slider 5");
            // The current is running.
            Assert.Contains("buttonText text=\"Stop Current\"", run.Show("uiButtons_Pooled_0"));
            // Ig = I S / (S + G) = 1 × 5 / 105 = 0.0476 → 0.048 mA.
            Assert.Contains("currentIgalv text=\"I<sub>g</sub>=0.048 mA\"", run.Show("s12"));
            // Is = 1 − 0.0476 = 0.952 mA.
            Assert.Contains("currentIshunt text=\"I<sub>s</sub>=0.952 mA\"", run.Show("s12"));
            // 0.048 mA is under the 0.1 mA limit.
            Assert.DoesNotContain("warningSign", run.Show("s12"));
            // A 20 Ω shunt leaves 0.167 mA, past the galvanometer's 0.1 mA.
            run.Input("set uiSliders_Pooled_0/slider 20");
            // 1 × 20 / 120 = 0.167 mA passes the limit, so the warning shows.
            Assert.Contains("warningSign", run.Show("s12"));
            // The shunt changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Oersted's button cycles the current off, on, reversed and off again, and the arrow's
        /// polarity follows.
        /// </summary>
        [Fact]
        public void MagnetismChapterCyclesOerstedsCurrentOffLeftRight()
        {
            // Two charges, two spawner polarities and two arrow polarities are given; only the
            // arrow's first entry is checked.
            var run = UguiChapter("PhysHSCPart2Ch4UIDocManager", 21, "a", "", "--add", "ForceFieldSpawner", "--field", "ForceFieldSpawner.isPositiveCharge=true,false",
                "--add", "ForceFieldArrow", "--field", "ForceFieldArrow.chargePolarity=true,false", "--add", "Sec1OerstedExperimentController@s0",
                "--field", "Sec1OerstedExperimentController.chargeTransformsLocla=c1,c2", "--field", "Sec1OerstedExperimentController.forceFieldSpawner=ForceFieldSpawner",
                "--field", "Sec1OerstedExperimentController.forceFieldArrow=ForceFieldArrow", "--field", "Sec1OerstedExperimentController.definition=Oersted");
            // The current starts off.
            Assert.Contains("buttonText text=\"Switch On\"", run.Show("uiButtons_Pooled_0"));
            // The first press switches it on.
            run.Input("click uiButtons_Pooled_0/button");
            // On, the button offers to switch the direction.
            Assert.Contains("buttonText text=\"Switch Direction\"", run.Show("uiButtons_Pooled_0"));
            // The arrow's first polarity is true: current one way.
            Assert.True(GameObject.Find("ForceFieldArrow").GetComponent<ForceFieldArrow>().chargePolarity[0]);
            // The second press reverses the current.
            run.Input("click uiButtons_Pooled_0/button");
            // Reversed, the button offers to switch off.
            Assert.Contains("buttonText text=\"Switch Off\"", run.Show("uiButtons_Pooled_0"));
            // The polarity is now false.
            Assert.False(GameObject.Find("ForceFieldArrow").GetComponent<ForceFieldArrow>().chargePolarity[0]);
            // The third press switches off; the first subsection button then asks for the
            // definition.
            run.Input("click uiButtons_Pooled_0/button", "click \"Button(Clone)\"");
            // Off again, the cycle is back where it started.
            Assert.Contains("buttonText text=\"Switch On\"", run.Show("uiButtons_Pooled_0"));
            // The definition is the one given in the definition field.
            Assert.Contains("definitionText text=\"Oersted\"", run.Show("definitionPanel"));
            // The cycle raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A charge moves straight along the magnetic field and on a circle across it, as the
        /// Lorentz force q v × B says.
        /// </summary>
        [Fact]
        public void MagnetismChaptersChargeCirclesTheFieldUnlessItMovesAlongIt()
        {
            // Section 0 keeps its Oersted controller; section 1 gets one subsection and the
            // magnetic field controller.
            var run = UguiChapter("PhysHSCPart2Ch4UIDocManager", 21, "a", "", "--add", "ForceFieldSpawner", "--add", "ForceFieldArrow", "--add", "Sec1OerstedExperimentController@s0",
                "--field", "Sec1OerstedExperimentController.forceFieldSpawner=ForceFieldSpawner", "--field", "Sec1OerstedExperimentController.forceFieldArrow=ForceFieldArrow",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[1].subSectionNames=def", "--add", "Sec2MagneticFieldController@s1");
            // Ten frames for the first section's set-up, tab 2 to open s1, ten more for it to
            // build.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#2\"", "frames 10");
            // LorentzParticle is created by the section, so it is found in the scene and its
            // particle transform followed.
            var particle = Object.FindObjectOfType<LorentzParticle>().particle;
            // Charge 1 at 3 m/s against a 2 T field: no force, a straight line back along the field.
            run.Input("set uiSliders_Pooled_0/slider 1", "set uiSliders_Pooled_1/slider 3", "set uiSliders_Pooled_2/slider 2", "set uiSliders_Pooled_3/slider 180", "frames 10");
            // Along the field, v × B = 0, so the particle keeps x = 0.
            Assert.Equal(0f, particle.localPosition.x, 4);
            // At 180° it moves back along the field, towards negative z.
            Assert.True(particle.localPosition.z < -0.5f);
            // Across the field it turns on a circle of radius mv/qB = 1.5 m about (0, -1.5, 0).
            run.Input("set uiSliders_Pooled_3/slider 90", "frames 10");
            // Across the field the particle is pushed sideways to positive x.
            Assert.True(particle.localPosition.x > 0.5f);
            // It stays 1.5 from the circle's centre; a precision of one decimal allows the stepped
            // motion to stray slightly.
            Assert.Equal(1.5f, Vector3.Distance(particle.localPosition, new Vector3(0, -1.5f, 0)), 1);
            // The field changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Coulomb's law F = k q1 q2 / r² from four sliders that here are k, q1, q2 and r.
        /// </summary>
        [Fact]
        public void CoulombSectionComputesTheForceBetweenTheCharges()
        {
            // Section 4 gets four subsection buttons and three panels; tab 5 opens it.
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[4].subSectionNames=a,b,c,d", "--field", "UIManagerSubSectionHandler.subSectionInfos[4].subSectionPanels=v1,v2,v3",
                "--add", "Sec2CoulombsLawController@s4");
            // Ten frames for the first section's set-up, tab 5, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#5\"", "frames 10");
            // k 9, q1 2 C, q2 3 C, 2 m apart: F = 9 × 2 × 3 / 2² = 13.5 N.
            run.Input("set uiSliders_Pooled_0/slider 9", "set uiSliders_Pooled_1/slider 2", "set uiSliders_Pooled_2/slider 3", "set uiSliders_Pooled_3/slider 2");
            // The content sections' text is read once.
            var view = run.Show("uiContentSections");
            // The formula is TeX; the rendered text carries each backslash doubled, so the
            // verbatim string matches \\frac and \\times.
            Assert.Contains(@"F = \\frac{9.00 \\times 2.00 \\times 3.00}{2.00^2}", view);
            // 9 × 2 × 3 / 4 = 13.50 N, with TeX's thin space before the unit.
            Assert.Contains(@"F = 13.50\\,N", view);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The section solves for whichever quantity the formula selector names, reusing its pooled
        /// sliders with new meanings for each formula.
        /// </summary>
        [Fact]
        public void ElectricFieldSectionSolvesForTheUnknownTheFormulaSelectorNames()
        {
            // Section 5 gets four subsection buttons and three panels, and the electric field
            // controller.
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionNames=a,b,c,d", "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionPanels=v1,v2,v3",
                "--add", "Sec3ElectricFieldController@s5");
            // The section's formulas, as its scene lists them: the field, then the charge a field holds up against its weight.
            var option = typeof(Utilities.UI.FormulaDropdownOption<ElectricFieldSolveType>);
            // formulaGroups is a private field of the generic Formula base, so reflection writes
            // the group of three options in; FindObjectOfType(true) includes the inactive s5.
            typeof(TelriRix.UI.Formula<ElectricFieldSolveType>).GetField("formulaGroups", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(Object.FindObjectOfType<Sec3ElectricFieldController>(true), new Utilities.UI.DropdownFormulaGroup<ElectricFieldSolveType> { options = new[] {
                    new Utilities.UI.FormulaDropdownOption<ElectricFieldSolveType> { selectionText = "E", formulaId = ElectricFieldSolveType.ElecField_ElectricField, FormulaSets = new[] { "E = F/q" } },
                    new Utilities.UI.FormulaDropdownOption<ElectricFieldSolveType> { selectionText = "q", formulaId = ElectricFieldSolveType.ElecField_Charge, FormulaSets = new[] { "q = mg/E" } },
                    new Utilities.UI.FormulaDropdownOption<ElectricFieldSolveType> { selectionText = "x", formulaId = ElectricFieldSolveType.ElecField_ForceOpposite, FormulaSets = new[] { "x = a√q1/(√q2 − √q1)" } } } });
            // Ten frames, tab 6 to open s5, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#6\"", "frames 10");
            // 6 N on 2 C: E = 3 N/C.
            run.Input("set uiSliders_Pooled_0/slider 6", "set uiSliders_Pooled_1/slider 2");
            // E = F / q = 6 / 2 = 3.00 N/C.
            Assert.Contains(@"E = 3.00\\,N/C", run.Show("uiContentSections"));
            // The selector's second formula asks for the mass, g and the field instead: 2 kg × 9.8 / 4 N/C = 4.9 C.
            Assert.Contains("[dropdown 0 \"E\"]", run.Show("formulaSelectionDropdown"));
            // Option 1, q = mg/E: slider 0 is now the mass and slider 2 the field.
            run.Input("set formulaSelectionDropdown 1", "set uiSliders_Pooled_0/slider 2", "set uiSliders_Pooled_2/slider 4");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // 2 × 9.8 over 4 in TeX.
            Assert.Contains(@"q = \\frac{2.00 \\times 9.80}{4.00}", view);
            // 19.6 / 4 = 4.90 C.
            Assert.Contains(@"q = 4.90\\,C", view);
            // The formula text from the option's FormulaSets is shown.
            Assert.Contains("texDrawText text=\"q = mg/E\"", view);
            // The neutral point of two opposite charges opens at 1 m, 1 C and 4 C: x = 1·√1 / (√4 − √1) = 1 m.
            run.Input("set formulaSelectionDropdown 2");
            // 1 × √1 / (√4 − √1) = 1 / (2 − 1) = 1.00 m.
            Assert.Contains(@"x = 1.00\\,m", run.Show("uiContentSections"));
            // All three formulas ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
            // The chapter closed and opened again: its section's formula reaches the new chapter alone, not the closed one's sliders.
            run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionNames=a,b,c,d", "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionPanels=v1,v2,v3",
                "--add", "Sec3ElectricFieldController@s5", "--field", "Sec3ElectricFieldController.formulaGroups.options[0].formulaId=ElecField_ElectricField");
            // The same inputs as before, in the new run: ten frames, tab 6, ten frames, then 6 and
            // 2.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#6\"", "frames 10", "set uiSliders_Pooled_0/slider 6", "set uiSliders_Pooled_1/slider 2");
            // The new run's sliders drive E to 3.00 as in the first run.
            Assert.Contains(@"E = 3.00\\,N/C", run.Show("uiContentSections"));
            // Reopening raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// V = W / q, and a button that shows one equipotential surface at a time, in turn.
        /// </summary>
        [Fact]
        public void PotentialSectionDividesTheWorkByTheChargeAndSwitchesTheSurface()
        {
            // Section 7 gets one subsection and one panel; the surfaces are a sphere then a plane.
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[7].subSectionNames=def", "--field", "UIManagerSubSectionHandler.subSectionInfos[7].subSectionPanels=e1",
                "--add", "EquipotentialSurface", "--field", "EquipotentialSurface.equipotentialSurfaces=sphere,plane",
                "--add", "Sec5ElectricPotentialController@s7", "--field", "Sec5ElectricPotentialController.equipotentialSurface=EquipotentialSurface");
            // Ten frames, tab 8, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#8\"", "frames 10");
            // 10 J to bring 4 C: V = W/q = 2.5 V.
            run.Input("set uiSliders_Pooled_0/slider 10", "set uiSliders_Pooled_1/slider 4");
            // 10 / 4 = 2.50 V.
            Assert.Contains(@"V = 2.50\\,V", run.Show("uiContentSections"));
            // The switch shows one surface at a time, in turn.
            run.Input("click uiButtons_Pooled_0/button");
            // The first press shows the sphere.
            Assert.Contains("sphere", run.Show("EquipotentialSurface"));
            // The plane is hidden.
            Assert.DoesNotContain("plane", run.Show("EquipotentialSurface"));
            // The second press moves to the next surface.
            run.Input("click uiButtons_Pooled_0/button");
            // The plane is shown.
            Assert.Contains("plane", run.Show("EquipotentialSurface"));
            // The sphere is hidden, so one surface shows at a time.
            Assert.DoesNotContain("sphere", run.Show("EquipotentialSurface"));
            // The switches raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// C = ε0 A / d and the stored energy ½ C V², with the plates' controller driving the
        /// picture.
        /// </summary>
        [Fact]
        public void SecondaryParallelPlateSectionComputesCapacitanceAndStoredEnergy()
        {
            // S names the section controller and P adds the plates controller on an object called
            // Plates.
            const string S = "Sec7ConductorCapacitanceController", P = "ParallelPlateCapacitorController@Plates";
            // The arrow prefab has its own controller, up to three arrows are drawn, and the
            // plates have top and bottom surfaces; the other circuit controllers are null.
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionNames=a,b,c,d,e,f,g", "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionPanels=q1,q2,q3,q4",
                "--add", "ArrowController@ArrowPrefab", "--add", P, "--field", P + ".arrowPrefab=ArrowPrefab", "--field", P + ".maxArrows=3",
                "--field", P + ".arrowMaterials=m1,m2", "--field", P + ".surfaces=top,bottom",
                "--add", S + "@s9", "--field", S + ".parallelPlateCapacitorController=Plates", "--field", S + ".seriesCapacitorConnectionController=null",
                "--field", S + ".parallelCapacitorConnectionController=null", "--field", S + ".parallelSeriesCombinationCapacitorController=null");
            // Ten frames, tab 10 to open s9, ten frames, then the fourth subsection button for the
            // parallel plates.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#10\"", "frames 10", "click \"Button(Clone)#4\"");
            // Before any slider moves, its 1 m² plates 1 mm apart at 0.1 V hold ½CV² = ½ × 8.85 nF × 0.01 V² = 0.04 nJ.
            Assert.Contains("E = 1/2 CV² = 0.04 nJ", run.Show("uiContentSections"));
            // 4 m² plates 1 mm apart: C = ε0·A/d = 35.42 nF; at 3 V they hold ½CV² = 159.37 nJ.
            run.Input("set uiSliders_Pooled_0/slider 1", "set uiSliders_Pooled_1/slider 4", "set uiSliders_Pooled_2/slider 3");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // 8.854 × 10⁻¹² × 4 / 0.001 = 3.542 × 10⁻⁸ F = 35.42 nF.
            Assert.Contains("tmpText text=\"C = 35.42 nF\"", view);
            // ½ × 35.42 nF × 3² = 159.37 nJ.
            Assert.Contains("E = 1/2 CV² = 159.37 nJ", view);
            // The first button switches the plates on.
            run.Input("click uiButtons_Pooled_0/button");
            // The button's label is matched as the section writes it.
            Assert.Contains("buttonText text=\"Swtich Off\"", run.Show("uiButtons_Pooled_0"));
            // The plate changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The potential difference section shows its own definition on its first subsection
        /// button.
        /// </summary>
        [Fact]
        public void PotentialDifferenceSectionShowsItsOwnDefinitionOpenedFirst()
        {
            // Section 8 gets one subsection and one panel; the controller's definition is
            // "Difference".
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[8].subSectionNames=def", "--field", "UIManagerSubSectionHandler.subSectionInfos[8].subSectionPanels=e1",
                "--add", "Sec9ElectricPotentialController@s8", "--field", "Sec9ElectricPotentialController.definition=Difference");
            // Ten frames, tab 9, ten frames, then the only subsection button.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#9\"", "frames 10", "click \"Button(Clone)\"");
            // The panel shows the section's own definition text.
            Assert.Contains("definitionText text=\"Difference\"", run.Show("definitionPanel"));
            // Showing the definition raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Q = C V from two sliders that here are C and V.
        /// </summary>
        [Fact]
        public void CapacitanceSectionMultipliesTheCapacitanceByTheVoltage()
        {
            // Section 9 gets seven subsection buttons and four panels; every circuit controller is
            // null.
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionNames=a,b,c,d,e,f,g", "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionPanels=q1,q2,q3,q4",
                "--add", "Sec7ConductorCapacitanceController@s9", "--field", "Sec7ConductorCapacitanceController.parallelPlateCapacitorController=null",
                "--field", "Sec7ConductorCapacitanceController.seriesCapacitorConnectionController=null", "--field", "Sec7ConductorCapacitanceController.parallelCapacitorConnectionController=null",
                "--field", "Sec7ConductorCapacitanceController.parallelSeriesCombinationCapacitorController=null");
            // Ten frames, tab 10, ten frames.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#10\"", "frames 10");
            // 2 F at 5 V holds Q = CV = 10 C.
            run.Input("set uiSliders_Pooled_0/slider 2", "set uiSliders_Pooled_1/slider 5");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The product in TeX with each operand to two decimals.
            Assert.Contains(@"Q = 2.00 \\times 5.00", view);
            // 2 × 5 = 10.00 C.
            Assert.Contains(@"Q = 10.00\\,C", view);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// In the secondary chapter's section Ohm's law opens solving for the voltage, V = I R.
        /// </summary>
        [Fact]
        public void OhmsLawSectionMultipliesTheCurrentByTheResistance()
        {
            // Section 1 gets two subsection buttons; both sections share the chapter's texture
            // scroller.
            var run = UguiChapter("PhysSSCCh11UIDocManager", 6, "a,b,c,d", "", "--add", "Utilities.TextureScroller",
                "--add", "Sec1EffectofTemperatureonResistanceController@s0", "--field", "Sec1EffectofTemperatureonResistanceController.resistiveCable=TextureScroller",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[1].subSectionNames=a,b", "--add", "Sec8OhmsLawController@s1", "--field", "Sec8OhmsLawController.resistiveCable=TextureScroller");
            // The section opens solving for the voltage: 1.5 A through 100 Ω gives 150 V.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#2\"", "frames 10", "set uiSliders_Pooled_0/slider 1.5", "set uiSliders_Pooled_1/slider 100");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // Here slider 0 is the current and slider 1 the resistance.
            Assert.Contains(@"V = 1.50 \\times 100.00", view);
            // 1.5 × 100 = 150.00 V.
            Assert.Contains(@"V = 150.00\\,V", view);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The secondary current chapter, whose first section (the wire's resistance) opens with it, with the sections that MORE adds.
        static Run SecondaryCurrentChapter(params string[] more) => UguiChapter("PhysSSCCh11UIDocManager", 6, "a,b,c,d", "", new[] { "--add", "Utilities.TextureScroller",
            "--add", "Sec1EffectofTemperatureonResistanceController@s0", "--field", "Sec1EffectofTemperatureonResistanceController.resistiveCable=TextureScroller" }.Concat(more).ToArray());

        /// <summary>
        /// R = ρ L / A on the secondary current chapter's first section, which opens with the
        /// chapter.
        /// </summary>
        [Fact]
        public void SecondaryResistanceSectionComputesRhoLOverA()
        {
            // No extra arguments: the first section is all this fact uses.
            var run = SecondaryCurrentChapter();
            // 4 Ωm over 0.9 m of a 0.3 m² wire: R = 12 Ω.
            run.Input("frames 10", "set uiSliders_Pooled_0/slider 4", "set uiSliders_Pooled_1/slider 0.9", "set uiSliders_Pooled_2/slider 0.3");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // 4 × 0.9 over 0.3 in TeX.
            Assert.Contains(@"R = \\frac{4.00 \\times 0.90}{0.30}", view);
            // 3.6 / 0.3 = 12.00 Ω, with \\Omega for the unit.
            Assert.Contains(@"R = 12.00\\,\\Omega", view);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// I = Q / t, and a button that starts and stops the flow of charge.
        /// </summary>
        [Fact]
        public void ElectricCurrentSectionDividesTheChargeByTheTimeAndStartsTheFlow()
        {
            // Section 2 gets one subsection and the current controller.
            var run = SecondaryCurrentChapter("--field", "UIManagerSubSectionHandler.subSectionInfos[2].subSectionNames=a", "--add", "Sec3ElectricCurrentController@s2");
            // Ten frames, tab 3, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#3\"", "frames 10");
            // 100 C in 40 s: I = 2.5 A.
            run.Input("set uiSliders_Pooled_0/slider 100", "set uiSliders_Pooled_1/slider 40");
            // 100 / 40 = 2.50 A.
            Assert.Contains(@"I = 2.50\\,A", run.Show("uiContentSections"));
            // The first press starts the flow.
            run.Input("click uiButtons_Pooled_0/button");
            // Running, the button offers Stop.
            Assert.Contains("buttonText text=\"Stop\"", run.Show("uiButtons_Pooled_0"));
            // Five frames of flow, then the button is pressed again.
            run.Input("frames 5", "click uiButtons_Pooled_0/button");
            // Stopped, the button offers Start.
            Assert.Contains("buttonText text=\"Start\"", run.Show("uiButtons_Pooled_0"));
            // Starting and stopping raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// I = E / (R + r), with the cell's own resistance added to the circuit's.
        /// </summary>
        [Fact]
        public void CircuitCurrentSectionDividesTheEmfByTheWholeResistance()
        {
            // Section 3 gets one subsection and the circuit current controller.
            var run = SecondaryCurrentChapter("--field", "UIManagerSubSectionHandler.subSectionInfos[3].subSectionNames=a", "--add", "Sec4CircuitElectricCurrentController@s3");
            // Ten frames, tab 4, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#4\"", "frames 10");
            // 12 V across 5 Ω with 1 Ω inside the cell: I = 12 / 6 = 2 A.
            run.Input("set uiSliders_Pooled_0/slider 12", "set uiSliders_Pooled_1/slider 5", "set uiSliders_Pooled_2/slider 1");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The formula shows E over R + r with two decimals each.
            Assert.Contains(@"I = \\frac{12.00}{5.00 + 1.00}", view);
            // 12 / (5 + 1) = 2.00 A.
            Assert.Contains(@"I = 2.00\\,A", view);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// W = V Q from two sliders that here are V and Q.
        /// </summary>
        [Fact]
        public void ElectricPowerSectionMultipliesTheVoltageByTheCharge()
        {
            // Section 4 gets one subsection and its controller.
            var run = SecondaryCurrentChapter("--field", "UIManagerSubSectionHandler.subSectionInfos[4].subSectionNames=a", "--add", "Sec5ElectricPowerController@s4");
            // Ten frames, tab 5, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#5\"", "frames 10");
            // 5 V moving 3 C: W = VQ = 15 J.
            run.Input("set uiSliders_Pooled_0/slider 5", "set uiSliders_Pooled_1/slider 3");
            // 5 × 3 = 15.00 J.
            Assert.Contains(@"W = 15.00\\,J", run.Show("uiContentSections"));
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Joule heating H = I² R t, shown on the section's second subsection.
        /// </summary>
        [Fact]
        public void JouleHeatingSectionComputesTheHeatFromCurrentResistanceAndTime()
        {
            // Section 1 gets two subsection buttons and the Joule heating controller.
            var run = UguiChapter("PhysHSCPart2Ch3UIDocManager", 13, "a,b,c,d", "", "--add", "Utilities.TextureScroller",
                "--add", "Sec1EffectofTemperatureonResistanceController@s0", "--field", "Sec1EffectofTemperatureonResistanceController.resistiveCable=TextureScroller",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[1].subSectionNames=a,b", "--add", "Sec2JoulesHeatingEffectController@s1");
            // Ten frames, tab 2, ten frames, the second subsection, then I, R and t on the three
            // sliders.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#2\"", "frames 10", "click \"Button(Clone)#2\"",
                // The second subsection hides the heater and shows the heat's sliders.
                "set uiSliders_Pooled_0/slider 2", "set uiSliders_Pooled_1/slider 3", "set uiSliders_Pooled_2/slider 5");
            // 2 A through 3 Ω for 5 s: H = I²Rt = 60 J.
            var view = run.Show("uiContentSections");
            // The formula shows 2.00² * (3.00*5.00).
            Assert.Contains("tmpText text=\"H = 2.00² * (3.00*5.00)\"", view);
            // 4 × 15 = 60.00 J.
            Assert.Contains("tmpText text=\"H= 60.00 J(Joules)\"", view);
            // The clicks and slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The induction chapter's first section shows its definition only once its button is
        /// clicked.
        /// </summary>
        [Fact]
        public void InductionChapterOpensOnItsDefinitionButton()
        {
            // The magnet and the coil, each dragged by the hand.
            var run = UguiChapter("PhysHSCPart2Ch5UIDocManager", 9, "a", "", "--add", "Utilities.ObjectDragController", "--add", "Utilities.TextureScroller",
                "--add", "Utilities.ObjectDragController@TextureScroller", "--add", "Sec1ElectromagneticInductionController@s0",
                "--field", "Sec1ElectromagneticInductionController.coil=TextureScroller", "--field", "Sec1ElectromagneticInductionController.magnet=ObjectDragController",
                "--field", "Sec1ElectromagneticInductionController.textureScrollerCoil=TextureScroller", "--field", "Sec1ElectromagneticInductionController.definition=Induction");
            // No definition panel exists until one is requested.
            Assert.DoesNotContain("definitionPanel", run.Show("UIInteractionController"));
            // The only subsection button.
            run.Input("click \"Button(Clone)\"");
            // The panel shows the text given in the definition field.
            Assert.Contains("definitionText text=\"Induction\"", run.Show("definitionPanel"));
            // Showing the definition raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The flux section turns a surface to θ and computes Φ = B A cos θ.
        /// </summary>
        [Fact]
        public void InductionChaptersFluxSectionTurnsTheSurfaceAndComputesBACosTheta()
        {
            // Section 1 gets one subsection and section 2 five, named def and r1 to r4.
            var run = UguiChapter("PhysHSCPart2Ch5UIDocManager", 9, "a", "", "--field", "UIManagerSubSectionHandler.subSectionInfos[1].subSectionNames=a",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[2].subSectionNames=def,r1,r2,r3,r4",
                "--add", "Sec3MagneticFluxController@s2", "--field", "Sec3MagneticFluxController.definition=Flux");
            // The third tab opens the flux section with its five subsection buttons.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#3\"", "frames 3");
            // Exactly five subsection buttons exist, so the first section's button was removed
            // when the tab changed.
            Assert.Equal(5, Object.FindObjectsOfType<UnityEngine.UI.Button>().Count(b => b.name == "Button(Clone)"));
            // The surface is a child of the controller's object named surface.
            var surface = Object.FindObjectOfType<Sec3MagneticFluxController>().transform.Find("surface");
            // The third button opens the changeable-flux case.
            run.Input("click \"Button(Clone)#3\"");
            // The case's text is shown.
            Assert.Contains("tmpText text=\"the magnetic flux is changable\"", run.Show("uiContentSections"));
            // The surface is turned to 45° about z.
            Assert.Equal(45f, surface.localEulerAngles.z, 3);
            // The free case: B 2 Wb/m², A 3 m², θ 60° gives 2 × 3 × cos 60° = 3 Wb.
            run.Input("click \"Button(Clone)#5\"", "set uiSliders_Pooled_0/slider 3", "set uiSliders_Pooled_1/slider 2", "set uiSliders_Pooled_2/slider 60");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The slider order here is A, then B, then θ, but the formula shows B first: 2.0 x 3.0
            // x cos 60.
            Assert.Contains("tmpText text=\"  = 2.0 x 3.0 x cos 60\"", view);
            // 2 × 3 × 0.5 = 3.0 Wb.
            Assert.Contains("tmpText text=\"  = 3.0 Wb\"", view);
            // The surface follows θ.
            Assert.Equal(60f, surface.localEulerAngles.z, 3);
            // Its y scale is A / 10 = 0.3.
            Assert.Equal(0.3f, surface.localScale.y, 3);
            // The cases and slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The unknown dropdown decides which ratio may be used: solving for Vs rules out the
        /// voltage ratio.
        /// </summary>
        [Fact]
        public void TransformerSectionSolvesTheSecondaryVoltageFromTheCurrentRatio()
        {
            // Section 6 gets one subsection and the transformer controller.
            var run = UguiChapter("PhysHSCPart2Ch5UIDocManager", 9, "a", "", "--field", "UIManagerSubSectionHandler.subSectionInfos[6].subSectionNames=def",
                "--add", "Sec7TransformerController@s6");
            // Solving for Vs rules out the voltage ratio: the ratio moves to Current and asks for both currents.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#7\"", "frames 3", "set uiDropdowns_Pooled_0/dropdown 2");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The ratio dropdown has been moved to Current.
            Assert.Contains("[dropdown 1 \"Current\"]", view);
            // The prompt asks for both currents.
            Assert.Contains("tmpText text=\"Provide Ip and Is\"", view);
            // Choosing the voltage ratio anyway is turned back.
            run.Input("set uiDropdowns_Pooled_1/dropdown 0");
            // Setting the voltage ratio is undone and Current stays.
            Assert.Contains("[dropdown 1 \"Current\"]", run.Show("uiDropdowns_Pooled_1"));
            // Vp 240 V with Is/Ip = 20/1: Vs = 12 V and the secondary's power 12 × 20 = 240 W.
            run.Input("set uiSliders_Pooled_0/slider 240", "set uiSliders_Pooled_1/slider 20", "set uiSliders_Pooled_2/slider 1");
            // The view is read again.
            view = run.Show("uiContentSections");
            // Vs = Vp × Ip / Is = 240 × 1 / 20 = 12.00 V; here slider 1 is Is and slider 2 Ip.
            Assert.Contains("V<sub>p</sub> = 240.00 V , V<sub>s</sub> = 12.00 V", view);
            // 12 × 20 = 240.00 W, the same as the primary's 240 × 1.
            Assert.Contains("tmpText text=\"P = 240.00 W\"", view);
            // The dropdown changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The averages are worked out from the samples of the wave the section draws, not from
        /// closed formulas.
        /// </summary>
        [Fact]
        public void AlternatingCurrentSectionAveragesTheWaveItDraws()
        {
            // Section 8 gets one subsection and the average-value controller.
            var run = UguiChapter("PhysHSCPart2Ch5UIDocManager", 9, "a", "", "--field", "UIManagerSubSectionHandler.subSectionInfos[8].subSectionNames=def",
                "--add", "Sec9AverageValueofAlternatingCurrentController@s8");
            // A sine of peak 20 A through 10 Ω: mean 2·20/π, rms 20/√2 and 200 A² × 10 Ω, read from the wave's samples.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#9\"", "frames 3", "set uiSliders_Pooled_0/slider 20", "set uiSliders_Pooled_1/slider 10", "frames 40");
            // 2 × 20 / π = 12.73; 20 / √2 = 14.14; 14.14² × 10 = 2000.00 W.
            Assert.Contains("I<sub>avg</sub>=12.73 A\\nI<sub>rms</sub>=14.14 A\\nP<sub>ac</sub>=2000.00 W", run.Show("uiTMPGUIs_Pooled_2"));
            // A square wave is at its peak all the time: both averages are the peak and the power doubles.
            run.Input("set uiDropdowns_Pooled_0/dropdown Square", "frames 40");
            // A square wave has |i| = 20 all the time, so the mean and the rms are both 20, and P
            // = 400 × 10 = 4000.00 W.
            Assert.Contains("I<sub>avg</sub>=20.00 A\\nI<sub>rms</sub>=20.00 A\\nP<sub>ac</sub>=4000.00 W", run.Show("uiTMPGUIs_Pooled_2"));
            // The wave changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The HSC chapter's parallel plates: capacitance, energy, the plates' gap and a switch
        /// that disables discharging while on.
        /// </summary>
        [Fact]
        public void ParallelPlateSectionComputesCapacitanceAndStoredEnergy()
        {
            // S names the section controller and P adds the plates controller on Plates.
            const string S = "Sec7ConductorCapacitanceController", P = "ParallelPlateCapacitorController@Plates";
            // Section 7 gets seven subsection buttons and four panels; the plates get three arrows
            // and two surfaces.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[7].subSectionNames=a,b,c,d,e,f,g", "--field", "UIManagerSubSectionHandler.subSectionInfos[7].subSectionPanels=q1,q2,q3,q4",
                // The plates, with their pool of field arrows.
                "--add", "ArrowController@ArrowPrefab", "--add", P, "--field", P + ".arrowPrefab=ArrowPrefab", "--field", P + ".maxArrows=3",
                "--field", P + ".arrowMaterials=m1,m2", "--field", P + ".surfaces=top,bottom",
                "--add", S + "@s7", "--field", S + ".defParallelPlateCapacitor=Plates", "--field", S + ".parallelPlateCapacitorController=Plates",
                "--field", S + ".seriesCapacitorConnectionController=null", "--field", S + ".parallelCapacitorConnectionController=null",
                "--field", S + ".parallelSeriesCombinationCapacitorController=null");
            // Tab 8 opens s7, and the fourth subsection button shows the parallel plates.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#8\"", "frames 3", "click \"Button(Clone)#4\"");
            // The definition text comes from defParallelPlateCapacitor.
            Assert.Contains("definitionText text=\"Plates\"", run.Show("definitionPanel"));
            // Before any slider moves, its 1 m² plates 0.5 mm apart at 0.1 V hold ½CV² = ½ × 17.71 nF × 0.01 V² = 0.09 nJ.
            Assert.Contains("E = 1/2 CV² = 0.09 nJ", run.Show("uiContentSections"));
            // 2 m² plates 0.5 mm apart: C = ε0·A/d = 35.42 nF; at 2 V they hold ½CV² = 70.83 nJ.
            run.Input("set uiSliders_Pooled_0/slider 0.5", "set uiSliders_Pooled_1/slider 2", "set uiSliders_Pooled_2/slider 2", "set uiSliders_Pooled_3/slider 10");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // 8.854 × 10⁻¹² × 2 / 0.0005 = 35.42 nF; slider 0 is the gap in mm and slider 1 the
            // area.
            Assert.Contains("tmpText text=\"C = 35.42 nF\"", view);
            // ½ × 35.42 nF × 2² = 70.83 nJ.
            Assert.Contains("E = 1/2 CV² = 70.83 nJ", view);
            // The plates' own label shows the voltage to one decimal.
            Assert.Contains("voltageText text=\"Voltage: 2.0 V\"", run.Show("Plates"));
            // Twice the gap halves the capacitance and moves the plates apart.
            run.Input("set uiSliders_Pooled_0/slider 1");
            // 8.854 × 10⁻¹² × 2 / 0.001 = 17.71 nF.
            Assert.Contains("tmpText text=\"C = 17.71 nF\"", run.Show("uiContentSections"));
            // The top plate moves to y = 0.15 with the wider gap.
            Assert.Contains("top pos=(0.00, 0.15, 0.00)", run.Show("Plates"));
            // The switch charges them; discharging waits until it is off again.
            run.Input("click uiButtons_Pooled_0/button");
            // On, the button offers to switch off.
            Assert.Contains("buttonText text=\"Swtich Off\"", run.Show("uiButtons_Pooled_0"));
            // The discharge button is disabled while the switch is on.
            Assert.Contains("[button disabled]", run.Show("uiButtons_Pooled_1"));
            // Switched off and opened again, the panel's sliders start afresh with none of the last panel's handlers, and its switch works.
            run.Input("click uiButtons_Pooled_0/button", "click \"Button(Clone)#4\"", "click uiButtons_Pooled_0/button");
            // The reopened panel's switch still turns the plates on, so it acts once per press.
            Assert.Contains("buttonText text=\"Swtich Off\"", run.Show("uiButtons_Pooled_0"));
            // The switches and reopening raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Unlike charges move together and like ones apart, at moveSpeed, and each case first puts
        /// the other pair back.
        /// </summary>
        [Fact]
        public void CoulombSectionPullsUnlikeChargesTogetherAndPushesLikeOnesApart()
        {
            // S names the section controller.
            const string S = "Sec2CoulombsLawController";
            // Section 1 gets four subsection buttons and three panels; the attraction pair and the
            // repulsion pair are placed as the fact's comments say.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[1].subSectionNames=def,attract,positive,negative",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[1].subSectionPanels=v1,v2,v3",
                // The scene's charges: an unlike pair 2 m apart and a like pair 1 m apart.
                "--add", "SphereCollider@Minus", "--field", "SphereCollider@Minus.position=-1,0,0", "--add", "SphereCollider@Plus", "--field", "SphereCollider@Plus.position=1,0,0",
                "--add", "SphereCollider@Left", "--field", "SphereCollider@Left.position=-0.5,2,0", "--add", "SphereCollider@Right", "--field", "SphereCollider@Right.position=0.5,2,0",
                "--add", S + "@s1", "--field", S + ".attraction=Minus,Plus", "--field", S + ".repultionPos=Right,Left", "--field", S + ".moveSpeed=10");
            // Tab 2 opens s1, the attraction subsection is chosen and 20 frames run at speed 10.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#2\"", "frames 3", "click \"Button(Clone)#2\"", "frames 20");
            // Place reads an object's world position by name.
            Vector3 Place(string name) => GameObject.Find(name).transform.position;
            // The unlike pair meets in the middle.
            Assert.True(Vector3.Distance(Place("Minus"), Place("Plus")) <= 0.1f);
            // Both charges move equally, so their midpoint stays at 0.
            Assert.Equal(0f, (Place("Minus").x + Place("Plus").x) / 2, 3);
            // The like pair moves apart by 2 m more; the unlike pair is put back first.
            run.Input("click \"Button(Clone)#3\"", "frames 20");
            // Minus is back at its starting x = −1.
            Assert.Equal(-1f, Place("Minus").x, 3);
            // From 1 m apart to at least 3 m apart.
            Assert.True(Place("Right").x - Place("Left").x >= 3f);
            // The like pair also moves symmetrically, keeping its midpoint at 0.
            Assert.Equal(0f, (Place("Left").x + Place("Right").x) / 2, 3);
            // Both cases raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The equipotential subsection states that no work is done and switches the surface on
        /// demand.
        /// </summary>
        [Fact]
        public void EquipotentialSubsectionSwitchesTheSurfaceWithNoWorkDone()
        {
            // Section 4 gets two subsection buttons and two panels; the surfaces are a sphere then
            // a plane.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[4].subSectionNames=potential,equipotential",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[4].subSectionPanels=e1,e2",
                "--add", "EquipotentialSurface", "--field", "EquipotentialSurface.equipotentialSurfaces=sphere,plane",
                "--add", "Sec5ElectricPotentialController@s4", "--field", "Sec5ElectricPotentialController.equipotentialSurface=EquipotentialSurface");
            // Tab 5 opens s4, and the second subsection button shows the equipotential case.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#5\"", "frames 3", "click \"Button(Clone)#2\"");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The no-work text.
            Assert.Contains("tmpText text=\"No Work Done\"", view);
            // ΔV = 0 along the surface.
            Assert.Contains("tmpText text=\"ΔV = 0\"", view);
            // The button shows the next surface.
            run.Input("click uiButtons_Pooled_0/button");
            // The sphere is shown first.
            Assert.Contains("sphere", run.Show("EquipotentialSurface"));
            // The plane is hidden.
            Assert.DoesNotContain("plane", run.Show("EquipotentialSurface"));
            // The switch raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The reset button puts each charge back where the section found it.
        /// </summary>
        [Fact]
        public void FieldIntensitySectionPutsTheDraggedChargesBack()
        {
            // Section 5 has one subsection; Probe is placed at (2, 1, 0).
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionNames=def",
                "--add", "SphereCollider@Probe", "--field", "SphereCollider@Probe.position=2,1,0",
                "--add", "Sec13ElectricFieldIntensity@s5", "--field", "Sec13ElectricFieldIntensity.charges=Probe");
            // Tab 6 opens s5.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#6\"", "frames 3");
            // The section's button is labelled for resetting.
            Assert.Contains("buttonText text=\"Reset Position\"", run.Show("uiButtons_Pooled_0"));
            // Probe's transform is kept to move it and read it back.
            var probe = GameObject.Find("Probe").transform;
            // Setting the position directly stands for a drag.
            probe.position = new Vector3(-3, 0, 0);
            // The reset is pressed.
            run.Input("click uiButtons_Pooled_0/button");
            // Probe is back at exactly (2, 1, 0).
            Assert.Equal(new Vector3(2, 1, 0), probe.position);
            // The reset raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The sensors read the field and potential of the dipole with k = 1 and charges ±1; the
        /// field is the magnitude of the sum, the potential the signed sum.
        /// </summary>
        [Fact]
        public void DipoleSectionReadsTheFieldAndPotentialAtItsSensor()
        {
            // S names the section controller and F the field line spawner.
            const string S = "Sec6ElectricDipoleController", F = "ForceFieldLineSpawner";
            // Section 6 gets three subsection buttons; the spawner draws one line per charge for
            // plus and minus.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[6].subSectionNames=def,field,potential",
                "--add", "LineRenderer@Line", "--add", F, "--field", F + ".linePrefab=Line", "--field", F + ".linesPerCharge=1", "--field", F + ".charges=plus,minus", "--field", F + ".chargePolarity=true,false",
                "--add", S + "@s6", "--field", S + ".forceFieldLineSpawner=" + F, "--field", S + ".efDef=Field");
            // Tab 7 opens s6.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#7\"", "frames 3");
            // +1 at x = -1 and -1 at x = 1; the sensor 3 and 1 units from them, at x = 2.
            GameObject.Find("plus").transform.position = new Vector3(-1, 0, 0);
            // The negative charge at x = 1.
            GameObject.Find("minus").transform.position = new Vector3(1, 0, 0);
            // Both sensors at x = 2, 3 from plus and 1 from minus.
            GameObject.Find("electricFieldSensor").transform.position = GameObject.Find("voltageSensor").transform.position = new Vector3(2, 0, 0);
            // The field subsection reads the sensors where they now are.
            run.Input("click \"Button(Clone)#2\"");
            // The definition text comes from efDef.
            Assert.Contains("definitionText text=\"Field\"", run.Show("definitionPanel"));
            // |1/3² - 1/1²| = 0.89 and 1/3 - 1/1 = -0.67.
            var view = run.Show("uiContentSections");
            // |1/9 − 1/1| = 0.889 → 0.89; the label carries no space between its name and the
            // value.
            Assert.Contains("tmpText text=\" Electric Field Intensity0.89 N/C\"", view);
            // 1/3 − 1/1 = −0.667 → −0.67.
            Assert.Contains("tmpText text=\" Electric Potential -0.67 V\"", view);
            // The voltage sensor is hidden while the field subsection shows.
            Assert.DoesNotContain("voltageSensor", run.Show("s6"));
            // Reading the sensors raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
            // Closing the chapter lets go of the handler it gave the hand's static drag event.
            Run.Start("--add", "Camera");
            // OnDragging is a static delegate, so its invocation list is searched for a target of
            // the chapter manager's type; a null event gives an empty array.
            Assert.DoesNotContain(Utilities.ObjectDragController.OnDragging?.GetInvocationList() ?? new System.Delegate[0], d => d.Target is PhysHSCPart2Ch2UIDocManager);
        }

        /// <summary>
        /// The electric flux section turns a surface to θ and computes Φ = E A cos θ.
        /// </summary>
        [Fact]
        public void ElectricFluxSectionTurnsTheSurfaceAndComputesEACosTheta()
        {
            // Section 9 gets five subsection buttons, def and r1 to r4.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionNames=def,r1,r2,r3,r4", "--add", "Sec14ElectricFluxController@s9");
            // Tab 10 opens s9, and the fourth subsection button opens the zero-flux case.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#10\"", "frames 3", "click \"Button(Clone)#4\"");
            // The zero-flux text is shown.
            Assert.Contains("tmpText text=\"the electric flux is zero\"", run.Show("uiContentSections"));
            // The surface is a child named surface of the controller's object.
            var surface = Object.FindObjectOfType<Sec14ElectricFluxController>().transform.Find("surface");
            // At 90° the surface is parallel to the field.
            Assert.Equal(90f, surface.localEulerAngles.z, 3);
            // A 4 m² surface in a 2 V/m field at 60°: 2 × 4 × cos 60° = 4 Vm.
            run.Input("click \"Button(Clone)#5\"", "set uiSliders_Pooled_0/slider 4", "set uiSliders_Pooled_1/slider 2", "set uiSliders_Pooled_2/slider 60");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // Slider order A, E, θ; the formula shows E first: 2.0 x 4.0 x cos 60.
            Assert.Contains("tmpText text=\"  = 2.0 x 4.0 x cos 60\"", view);
            // 2 × 4 × 0.5 = 4.0 Vm.
            Assert.Contains("tmpText text=\"  = 4.0 Vm\"", view);
            // The surface follows θ.
            Assert.Equal(60f, surface.localEulerAngles.z, 3);
            // Its y scale is A / 10 = 0.4.
            Assert.Equal(0.4f, surface.localScale.y, 3);
            // The cases and slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Switching on stretches the dielectric and parts its charges over the animation; off, it
        /// may be discharged back.
        /// </summary>
        [Fact]
        public void DielectricSectionStretchesTheSlabAndSeparatesTheChargesUntilDischarged()
        {
            // D names the dielectric controller.
            const string D = "DielectricController";
            // Section 8 gets two subsection buttons and two panels; the plate glows through its
            // emission and the animation lasts 0.5 s.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[8].subSectionNames=conductor,dielectric",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[8].subSectionPanels=c1,c2",
                // The capacitor: a glowing plate, the dielectric slab between, a charge on each face.
                "--add", "MeshRenderer@Plate", "--add", "Chemistry.EmissionPingPong@Plate", "--add", D, "--field", D + ".surfaces=Plate", "--field", D + ".dielectricMaterials=slab",
                "--field", D + ".positiveCharges=plus", "--field", D + ".negativeCharges=minus", "--field", D + ".animationDuration=0.5",
                "--add", "Sec12ConductorInsulatorandDielectricController@s8", "--field", "Sec12ConductorInsulatorandDielectricController.conductorInsulatorController=null",
                "--field", "Sec12ConductorInsulatorandDielectricController.dielectricController=" + D, "--field", "Sec12ConductorInsulatorandDielectricController.dielctricDefinition=Dielectric");
            // Tab 9 opens s8, and the second subsection button shows the dielectric.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#9\"", "frames 3", "click \"Button(Clone)#2\"");
            // The definition text comes from dielctricDefinition.
            Assert.Contains("definitionText text=\"Dielectric\"", run.Show("definitionPanel"));
            // Discharging is disabled until the plates have been switched on and off.
            Assert.Contains("[button disabled]", run.Show("uiButtons_Pooled_1"));
            // Part finds a child of the dielectric controller by its path.
            Transform Part(string name) => GameObject.Find(D + "/" + name).transform;
            // Switched on, the slab grows to 1.5 and the charges part by 0.2 each way.
            run.Input("click uiButtons_Pooled_0/button", "frames 40");
            // On, the button offers to switch off.
            Assert.Contains("buttonText text=\"Swtich Off\"", run.Show("uiButtons_Pooled_0"));
            // Forty frames cover the 0.5 s animation, so the slab has reached its full scale.
            Assert.Equal(1.5f, Part("slab").localScale.y, 3);
            // The positive charge moves up by 0.2.
            Assert.Equal(0.2f, Part("plus").localPosition.y, 3);
            // The negative charge moves down by 0.2.
            Assert.Equal(-0.2f, Part("minus").localPosition.y, 3);
            // Off, it may be discharged: all goes back.
            run.Input("click uiButtons_Pooled_0/button", "frames 40", "click uiButtons_Pooled_1/button", "frames 40");
            // Off, the button offers to switch on.
            Assert.Contains("buttonText text=\"Swtich On\"", run.Show("uiButtons_Pooled_0"));
            // Discharged, the slab is back to scale 1.
            Assert.Equal(1f, Part("slab").localScale.y, 3);
            // The positive charge is back at 0.
            Assert.Equal(0f, Part("plus").localPosition.y, 3);
            // The switches and discharge raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // Ch2's Gauss's law section, opened: its two Gaussian surfaces, each dragged by the hand and each with a point charge q in it
        // (their meshes left blank), and the simulator of the law's uses.
        static Run GaussSection()
        {
            // Section 10 gets two subsection buttons; each surface gets one arrow, no procedural
            // sampling and one charge q of value 0, and the law's uses are Rod and Sphere.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[10].subSectionNames=surface,simulator",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[10].subSectionPanels=g1,g2", "--add", "GaussSimulator",
                "--add", "MeshFilter@Cube", "--field", "MeshFilter@Cube.sharedMesh=cube", "--add", "Utilities.ObjectDragController@Cube", "--add", "GaussSurfaceVisualizer@Cube",
                "--add", "MeshFilter@Sphere", "--field", "MeshFilter@Sphere.sharedMesh=sphere", "--add", "Utilities.ObjectDragController@Sphere", "--add", "GaussSurfaceVisualizer@Sphere",
                "--field", "GaussSurfaceVisualizer@Cube.allowProceduralSampling=false", "--field", "GaussSurfaceVisualizer@Sphere.allowProceduralSampling=false",
                "--field", "GaussSurfaceVisualizer@Cube.maxArrowCount=1", "--field", "GaussSurfaceVisualizer@Sphere.maxArrowCount=1",
                "--field", "GaussSurfaceVisualizer@Cube.charges=q", "--field", "GaussSurfaceVisualizer@Sphere.charges=q",
                "--field", "GaussSurfaceVisualizer@Cube.chargeValues=0", "--field", "GaussSurfaceVisualizer@Sphere.chargeValues=0",
                "--field", "Sec15GaussLawController.cubeGauss=Cube", "--field", "Sec15GaussLawController.sphereGauss=Sphere",
                "--add", "Sec15GaussLawController@s10", "--field", "Sec15GaussLawController.gaussSimulator=GaussSimulator",
                "--field", "Sec15GaussLawController.gaussLawUsage=Rod,Sphere");
            // Tab 11 opens s10.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#11\"", "frames 3");
            // The run is returned with the Gauss section open.
            return run;
        }

        /// <summary>
        /// The flux through a closed surface is the enclosed charge over ε0, and zero when the
        /// charge is outside.
        /// </summary>
        [Fact]
        public void GaussSurfaceCarriesTheEnclosedChargeOverEpsilonZero()
        {
            // The section is opened by the builder.
            var run = GaussSection();
            // The cube's surface: the 2 m cube about its centre.
            var cube = GameObject.Find("Cube").GetComponent<MeshFilter>().sharedMesh;
            // Eight corners at ±1: bit 0 gives x, bit 1 gives y and bit 2 gives z, so i = 5 is (1,
            // −1, 1).
            cube.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)).ToArray();
            // Twelve triangles, two per face of the cube, index the corners above.
            cube.triangles = new[] { 1, 3, 7, 1, 7, 5, 0, 2, 6, 0, 6, 4, 2, 3, 7, 2, 7, 6, 0, 1, 5, 0, 5, 4, 4, 5, 7, 4, 7, 6, 0, 1, 3, 0, 3, 2 };
            // The cube's charge q is a child named q.
            var charge = GameObject.Find("Cube/q").transform;
            // (0, 0.1, 0.2) lies inside the ±1 cube.
            charge.position = new Vector3(0, 0.1f, 0.2f);
            // 5 C (three quarters along -10..10) inside the cube, the surface shown: Φ = q/ε0 = 5.647e11 N·m²/C.
            run.Input("click \"Button(Clone)#1\"", "set uiSliders_Pooled_0/slider 0.75");
            // The slider at 0.75 of −10..10 is 5.0 C.
            Assert.Contains("unitText text=\"(C) 5.0\"", run.Show("uiSliders_Pooled_0"));
            // 5 / 8.854 × 10⁻¹² = 5.647 × 10¹¹, printed with three decimals and a three-digit
            // exponent.
            Assert.Contains("tmpText text=\"Φ = 5.647e+011 N·m²/C\"", run.Show("uiContentSections"));
            // Outside it, no flux.
            charge.position = new Vector3(3, 0, 0);
            // The slider moves to 1 to force a recompute with the charge now outside.
            run.Input("set uiSliders_Pooled_0/slider 1");
            // Outside the surface the flux is zero.
            Assert.Contains("tmpText text=\"Φ = 0.000e+000 N·m²/C\"", run.Show("uiContentSections"));
            // Hidden, as the sphere's button hides it, the cube can't be dragged. (The button itself isn't clicked here: its
            // drag handler is a local function that stays on the static drag event after the chapter closes.)
            var surface = GameObject.Find("Cube");
            // The cube's object is switched off as the sphere's button would.
            surface.SetActive(false);
            // The drag controller's own enabled flag is false, so switching its object off also
            // turns the component off.
            Assert.False(surface.GetComponent<Utilities.ObjectDragController>().enabled);
            // Hiding the cube raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The simulator shows the field and flux of the chosen use of the law, with that use's
        /// definition.
        /// </summary>
        [Fact]
        public void GaussSimulatorShowsTheChosenScenariosFieldAndFlux()
        {
            // The section is opened by the builder.
            var run = GaussSection();
            // The second subsection opens the simulator.
            run.Input("click \"Button(Clone)#2\"");
            // Its first use, Rod, is defined first.
            Assert.Contains("definitionText text=\"Rod\"", run.Show("definitionPanel"));
            // A charged sphere of 25 µC (three quarters along -50..50), read on its 3 m surface:
            // E = kq/r² = 2.5e4 N/C and the flux q/ε0 = 2.82e6; the labels read the simulator's last frame.
            run.Input("set uiDropdowns_Pooled_0/dropdown 1", "set uiSliders_Pooled_0/slider 0.75", "frames 2", "set uiSliders_Pooled_2/slider 0.5");
            // Dropdown 1 is the second use, Sphere.
            Assert.Contains("definitionText text=\"Sphere\"", run.Show("definitionPanel"));
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The sphere's field formula.
            Assert.Contains("E = q/(4πεr²)", view);
            // 8.99 × 10⁹ × 25 × 10⁻⁶ / 3² = 2.5 × 10⁴ N/C.
            Assert.Contains("Intensity > E = 2.5e^4 N/C", view);
            // 25 × 10⁻⁶ / 8.854 × 10⁻¹² = 2.82 × 10⁶.
            Assert.Contains("Flux > E = 2.82e^6 N·m²/C", view);
            // The simulator's changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The chapter's capacitor circuits, as its scene wires them: three capacitors in series with their lines and joints, three in
        // parallel (its two rails run through all eight joints) and the combined circuit of a series and a parallel capacitor; with the
        // capacitance section on SECTION holding them.
        static string[] CapacitorCircuits(string section, params string[] more)
        {
            // S, C, B and P name the section, series, combination and parallel controllers.
            const string S = "Sec7ConductorCapacitanceController", C = "SeriesCapacitorConnectionController", B = "ParallelSeriesCombinationCapacitorController",
                P = "ParallelCapacitorConnectionController";
            // listOfObjectsToRenderFrom lists the points each line passes, so the parallel rails
            // revisit joints j6 and j7 to branch. The back-references to the section are null on
            // each controller and set to SECTION only after the section controller has been added.
            return new[] { "--add", C, "--field", C + ".capacitors=c1,c2,c3", "--field", C + ".points=p0,p1,p2,p3,p4,p5", "--field", C + ".capacitorLines=l1,l2,l3,l4",
                "--field", C + ".capacitorLines[0].listOfObjectsToRenderFrom=p0,p3", "--field", C + ".capacitorLines[1].listOfObjectsToRenderFrom=p0,p1",
                "--field", C + ".capacitorLines[2].listOfObjectsToRenderFrom=p1,p4", "--field", C + ".capacitorLines[3].listOfObjectsToRenderFrom=p2,p5",
                "--field", C + ".sec7ConductorCapacitanceController=null",
                "--add", P, "--field", P + ".capacitors=pc1,pc2,pc3", "--field", P + ".points=j0,j1,j2,j3,j4,j5,j6,j7", "--field", P + ".capacitorLines=rail1,rail2",
                "--field", P + ".capacitorLines[0].listOfObjectsToRenderFrom=j0,j3,j6,j4,j6,j5,j6,j0", "--field", P + ".capacitorLines[1].listOfObjectsToRenderFrom=j0,j7,j1,j7,j2,j7,j1,j0",
                "--field", P + ".sec7ConductorCapacitanceController=null",
                "--add", "CapacitorsController@cs", "--field", "CapacitorsController@cs.capacitorLeftLeg=left", "--field", "CapacitorsController@cs.capacitorRightLeg=right",
                "--add", "CapacitorsController@cp", "--field", "CapacitorsController@cp.capacitorLeftLeg=left", "--field", "CapacitorsController@cp.capacitorRightLeg=right",
                "--add", B, "--field", B + ".capacitorsSeries=cs", "--field", B + ".capacitorsParallel=cp", "--field", B + ".points=t0,t1", "--field", B + ".capacitorLines=m1,m2,m3,m4",
                "--field", B + ".capacitorLines[0].listOfObjectsToRenderFrom=t0,t1", "--field", B + ".capacitorLines[1].listOfObjectsToRenderFrom=t0,t1,t0,t1",
                "--field", B + ".capacitorLines[2].listOfObjectsToRenderFrom=t0,t1", "--field", B + ".capacitorLines[3].listOfObjectsToRenderFrom=t0,t1",
                "--field", B + ".sec7ConductorCapacitanceController=null",
                "--add", S + "@" + section, "--field", S + ".parallelPlateCapacitorController=null", "--field", S + ".parallelCapacitorConnectionController=" + P,
                "--field", S + ".seriesCapacitorConnectionController=" + C, "--field", S + ".parallelSeriesCombinationCapacitorController=" + B,
                "--field", S + ".seriesCapacitorConnectionController.sec7ConductorCapacitanceController=" + section,
                "--field", S + ".parallelCapacitorConnectionController.sec7ConductorCapacitanceController=" + section,
                "--field", S + ".parallelSeriesCombinationCapacitorController.sec7ConductorCapacitanceController=" + section }.Concat(more).ToArray();
        }

        // Takes the scene's three series capacitors out, adds 2 µF and 2 µF in series, in the parallel panel (its own three out) 4 µF, in series
        // 4 µF more, then in the combination 4 µF in parallel and 3 µF in series.
        static void CombineCapacitors(Run run)
        {
            // Subsection 5 opens the series panel; three presses of button 1 remove the scene's
            // three capacitors.
            run.Input("click \"Button(Clone)#5\"", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button");
            // With none left the panel reports so.
            Assert.Contains("tmpText text=\"No capacitors connected.\"", run.Show("uiContentSections"));
            // 1/C = 1/2 + 1/2, C = 1 µF.
            run.Input("type uiInputFields_Pooled_0/inputField 2", "click uiButtons_Pooled_0/button", "type uiInputFields_Pooled_0/inputField 2", "click uiButtons_Pooled_0/button");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The series formula's heading.
            Assert.Contains("tmpText text=\"1/C = 1/C1 + 1/C2\"", view);
            // 1/2 + 1/2 = 1, so Ceq = 1.0000 µF with four decimals.
            Assert.Contains(@"1/C = 1/2 + 1/2\n\nCeq = 1.0000 uF", view);
            // The second capacitor is shown in the circuit.
            Assert.Contains("c2", run.Show("SeriesCapacitorConnectionController"));
            // The third is not, so the circuit shows one capacitor per entry.
            Assert.DoesNotContain("c3", run.Show("SeriesCapacitorConnectionController"));
            // Each panel computes from its own capacitors: the parallel panel's 4 µF alone gives C = 4 µF, and the series panel's third
            // 4 µF gives 1/C = 1/2 + 1/2 + 1/4, C = 0.8 µF.
            run.Input("click \"Button(Clone)#6\"", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button",
                "type uiInputFields_Pooled_0/inputField 4", "click uiButtons_Pooled_0/button");
            // The parallel panel sums its own capacitors: 4 alone is 4.0000 µF.
            Assert.Contains(@"\n\nC = 4\n\nCeq = 4.0000 uF", run.Show("uiContentSections"));
            // Only one parallel capacitor is shown.
            Assert.DoesNotContain("pc2", run.Show("ParallelCapacitorConnectionController"));
            // Back in the series panel a 4 µF capacitor is added.
            run.Input("click \"Button(Clone)#5\"", "type uiInputFields_Pooled_0/inputField 4", "click uiButtons_Pooled_0/button");
            // 1/2 + 1/2 + 1/4 = 1.25, so C = 0.8000 µF, from the series panel's own three.
            Assert.Contains(@"1/C = 1/2 + 1/2 + 1/4\n\nCeq = 0.8000 uF", run.Show("uiContentSections"));
            // The parallel 4 µF in series with 3 µF: 1/(1/3 + 1/4) = 1.7143 µF.
            run.Input("click \"Button(Clone)#7\"", "click uiButtons_Pooled_2/button", "click uiButtons_Pooled_3/button",
                "type uiInputFields_Pooled_0/inputField 4", "click uiButtons_Pooled_1/button", "type uiInputFields_Pooled_0/inputField 3", "click uiButtons_Pooled_0/button");
            // The view is read once.
            view = run.Show("uiContentSections");
            // The series step of the combination.
            Assert.Contains("Series: 1/C = 1/C1 + 1/C2", view);
            // 12/7 = 1.7143 µF.
            Assert.Contains("Final Ceq = 1.7143 µF", view);
            // All three panels ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The HSC chapter's capacitance section, with the scene's three circuits wired in.
        /// </summary>
        [Fact]
        public void CapacitanceSectionCombinesTheCapacitorsItIsGivenInSeriesAndInParallel()
        {
            // The circuits are wired to s7, and section 7 gets seven subsection buttons and four
            // panels.
            var run = UguiChapter("PhysHSCPart2Ch2UIDocManager", 11, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", CapacitorCircuits("s7",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[7].subSectionNames=a,b,c,d,e,f,g", "--field", "UIManagerSubSectionHandler.subSectionInfos[7].subSectionPanels=q1,q2,q3,q4"));
            // Tab 8 opens s7.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)#8\"", "frames 3");
            // The series, parallel and combined panels are exercised as CombineCapacitors
            // describes.
            CombineCapacitors(run);
            // Text that is not a number adds no capacitor, to the sum or to the circuit (its FormatException ends the handler).
            run.Input("click \"Button(Clone)#6\"", "type uiInputFields_Pooled_0/inputField abc", "click uiButtons_Pooled_0/button");
            // The parallel circuit still shows only its one capacitor; the exception count is not
            // checked afterwards since the parse throws.
            Assert.DoesNotContain("pc2", run.Show("ParallelCapacitorConnectionController"));
        }

        /// <summary>
        /// The secondary chapter's capacitance section gives the same results as the HSC one.
        /// </summary>
        [Fact]
        public void SecondaryCapacitanceSectionCombinesTheCapacitorsItIsGivenInSeriesAndInParallel()
        {
            // The circuits are wired to s9, and section 9 gets seven subsection buttons and four
            // panels.
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", CapacitorCircuits("s9", "--add", "Sec1PointChargeController@s0",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionNames=a,b,c,d,e,f,g", "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionPanels=q1,q2,q3,q4"));
            // Ten frames, tab 10, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#10\"", "frames 10");
            // The same three panels as in the HSC chapter.
            CombineCapacitors(run);
        }

        /// <summary>
        /// The secondary electricity chapter's fourth subsection shows the negative charge's
        /// definition and panel.
        /// </summary>
        [Fact]
        public void SecondaryElectricityChapterShowsAChargesDefinitionAndPanel()
        {
            // The point charge controller is given a negative definition.
            var run = UguiChapter("PhysSSCCh10UIDocManager", 10, "a,b,c,d,e,f,g", "p1,p2,p3,p4,p5", "--add", "Sec1PointChargeController@s0",
                "--field", "Sec1PointChargeController.negativeDef=Negative");
            // The subsection buttons are wired a tenth of a second after they appear.
            run.Input("frames 10", "click \"Button(Clone)#4\"");
            // The negative definition is shown.
            Assert.Contains("definitionText text=\"Negative\"", run.Show("definitionPanel"));
            // p2 shows.
            Assert.Contains("p2", run.Show("UIManagerSubSectionHandler"));
            // p1 is hidden, so only one panel is shown.
            Assert.DoesNotContain("p1", run.Show("UIManagerSubSectionHandler"));
            // The subsection click raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The first subsection shows the resistance definition with the heat source hidden.
        /// </summary>
        [Fact]
        public void SecondaryCurrentChapterShowsTheResistanceDefinitionWithTheHeatOff()
        {
            // The resistance controller's definition is "Resistance".
            var run = UguiChapter("PhysSSCCh11UIDocManager", 6, "a,b,c,d", "", "--add", "Utilities.TextureScroller",
                "--add", "Sec1EffectofTemperatureonResistanceController@s0", "--field", "Sec1EffectofTemperatureonResistanceController.resistiveCable=TextureScroller",
                "--field", "Sec1EffectofTemperatureonResistanceController.resistanceDef=Resistance");
            // Ten frames, then the first subsection button.
            run.Input("frames 10", "click \"Button(Clone)#1\"");
            // The definition is shown.
            Assert.Contains("definitionText text=\"Resistance\"", run.Show("definitionPanel"));
            // The heat source is absent from s0.
            Assert.DoesNotContain("heatSource", run.Show("s0"));
            // The click raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The chapter's resistor circuits, as its scene wires them: three resistors in series (its lines and their joints), three in parallel
        // (its two rails run through all eight joints) and the combined one of a series and a parallel resistor; with the combination
        // section on SECTION holding them.
        static string[] ResistorCircuits(string section, params string[] more)
        {
            // S, R, P and B name the combination, series, parallel and series-parallel
            // controllers.
            const string S = "Sec10CombinationofResistorsController", R = "SeriesConnectionsOfResistors", P = "ParallelConnectionsOfResistors",
                B = "ParallelSeriesCombinationResistorController";
            // The same layout as the capacitor circuits; CapacitorsController is reused as the leg
            // holder of the combined circuit's two resistors.
            return new[] { "--add", R, "--field", R + ".resistors=r1,r2,r3", "--field", R + ".points=p0,p1,p2,p3,p4,p5", "--field", R + ".resistorLines=l1,l2,l3,l4",
                "--field", R + ".resistorLines[0].listOfObjectsToRenderFrom=p0,p3", "--field", R + ".resistorLines[1].listOfObjectsToRenderFrom=p0,p1",
                "--field", R + ".resistorLines[2].listOfObjectsToRenderFrom=p1,p4", "--field", R + ".resistorLines[3].listOfObjectsToRenderFrom=p2,p5",
                "--field", R + ".sec10CombinationofResistorsController=null",
                "--add", P, "--field", P + ".resistors=pr1,pr2,pr3", "--field", P + ".points=j0,j1,j2,j3,j4,j5,j6,j7", "--field", P + ".resistorLines=rail1,rail2",
                "--field", P + ".resistorLines[0].listOfObjectsToRenderFrom=j0,j3,j6,j4,j6,j5,j6,j0", "--field", P + ".resistorLines[1].listOfObjectsToRenderFrom=j0,j7,j1,j7,j2,j7,j1,j0",
                "--field", P + ".sec10CombinationofResistorsController=null",
                "--add", "CapacitorsController@rs", "--field", "CapacitorsController@rs.capacitorLeftLeg=left", "--field", "CapacitorsController@rs.capacitorRightLeg=right",
                "--add", "CapacitorsController@rp", "--field", "CapacitorsController@rp.capacitorLeftLeg=left", "--field", "CapacitorsController@rp.capacitorRightLeg=right",
                "--add", B, "--field", B + ".resistorsSeries=rs", "--field", B + ".resistorParallel=rp", "--field", B + ".points=t0,t1", "--field", B + ".resistorLines=m1,m2,m3,m4",
                "--field", B + ".resistorLines[0].listOfObjectsToRenderFrom=t0,t1", "--field", B + ".resistorLines[1].listOfObjectsToRenderFrom=t0,t1,t0,t1",
                "--field", B + ".resistorLines[2].listOfObjectsToRenderFrom=t0,t1", "--field", B + ".resistorLines[3].listOfObjectsToRenderFrom=t0,t1",
                "--field", B + ".sec10CombinationofResistorsController=null",
                "--add", S + "@" + section, "--field", S + ".seriesConnectionsOfResistors=" + R, "--field", S + ".parallelConnectionsOfResistors=" + P,
                "--field", S + ".parallelSeriesCombinationResistorController=" + B, "--field", S + ".seriesConnectionsOfResistors.sec10CombinationofResistorsController=" + section,
                "--field", S + ".parallelConnectionsOfResistors.sec10CombinationofResistorsController=" + section,
                "--field", S + ".parallelSeriesCombinationResistorController.sec10CombinationofResistorsController=" + section }.Concat(more).ToArray();
        }

        // In the combined panel: 2 Ω in series with 3 Ω and 6 Ω in parallel, Req = 2 + 2 = 4 Ω.
        static void CombineResistors(Run run)
        {
            // Subsection 4 opens the combined panel; 2 goes in series through button 0, and 3 and
            // 6 in parallel through button 1.
            run.Input("click \"Button(Clone)#4\"", "type uiInputFields_Pooled_0/inputField 2", "click uiButtons_Pooled_0/button", "type uiInputFields_Pooled_0/inputField 3",
                "click uiButtons_Pooled_1/button", "type uiInputFields_Pooled_0/inputField 6", "click uiButtons_Pooled_1/button");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // 1/(1/3 + 1/6) = 2.000 Ω.
            Assert.Contains(@"R_{p} = 2.000\\,\\Omega", view);
            // 2 + 2 = 4.000 Ω.
            Assert.Contains(@"R_{eq} = 4.000\\,\\Omega", view);
            // Taking the series resistor out leaves the parallel pair.
            run.Input("click uiButtons_Pooled_2/button");
            // Only the parallel 2 Ω remains.
            Assert.Contains(@"R_{eq} = 2.000\\,\\Omega", run.Show("uiContentSections"));
            // The panel ran without an exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The series panel adds the resistances it is given and shows one resistor per entry.
        /// </summary>
        [Fact]
        public void SeriesResistorsPanelAddsTheResistancesItIsGiven()
        {
            // The secondary current chapter with the circuits wired to s5; section 5 gets four
            // subsection buttons, three panels and a series definition.
            var run = SecondaryCurrentChapter(ResistorCircuits("s5", "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionNames=a,b,c,d",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionPanels=q1,q2,q3", "--field", "Sec10CombinationofResistorsController.defSeriesResistor=Series"));
            // The first section is set up a tenth of a second after it opens.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#6\"", "frames 10", "click \"Button(Clone)#2\"");
            // The series definition is shown.
            Assert.Contains("definitionText text=\"Series\"", run.Show("definitionPanel"));
            // The scene's three resistors are taken out first (once more than there are, which the list ignores).
            run.Input("click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button");
            // The circuit shows none of its resistors.
            Assert.DoesNotContain("r1", run.Show("SeriesConnectionsOfResistors"));
            // 2 Ω and 4 Ω in series: Rs = 6 Ω.
            run.Input("type uiInputFields_Pooled_0/inputField 2", "click uiButtons_Pooled_0/button", "type uiInputFields_Pooled_0/inputField 4", "click uiButtons_Pooled_0/button");
            // 2 + 4 = 6.000 Ω.
            Assert.Contains(@"R_{s} = 6.000\\,\\Omega", run.Show("uiContentSections"));
            // The second resistor is shown.
            Assert.Contains("r2", run.Show("SeriesConnectionsOfResistors"));
            // The entries raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
            // Text that is not a number adds no resistor, to the sum or to the circuit (its FormatException ends the handler).
            run.Input("type uiInputFields_Pooled_0/inputField abc", "click uiButtons_Pooled_0/button");
            // The third resistor is still not shown.
            Assert.DoesNotContain("r3", run.Show("SeriesConnectionsOfResistors"));
        }

        /// <summary>
        /// The parallel panel adds the reciprocals of the resistances it is given.
        /// </summary>
        [Fact]
        public void ParallelResistorsPanelAddsTheReciprocalsOfTheResistancesItIsGiven()
        {
            // Section 5 is wired to the circuits, with a parallel definition.
            var run = SecondaryCurrentChapter(ResistorCircuits("s5", "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionNames=a,b,c,d",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionPanels=q1,q2,q3", "--field", "Sec10CombinationofResistorsController.defParallelResistor=Parallel"));
            // Ten frames, tab 6, ten frames, then the parallel subsection.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#6\"", "frames 10", "click \"Button(Clone)#3\"");
            // The parallel definition is shown.
            Assert.Contains("definitionText text=\"Parallel\"", run.Show("definitionPanel"));
            // The scene's three resistors are taken out first.
            run.Input("click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button");
            // With no resistors the panel shows 0 Ω, not the reciprocal of zero.
            Assert.Contains(@"R_{p} = 0\\,\\Omega", run.Show("uiContentSections"));
            // 3 Ω and 6 Ω in parallel: 1/Rp = 1/3 + 1/6 = 0.5, Rp = 2 Ω.
            run.Input("type uiInputFields_Pooled_0/inputField 3", "click uiButtons_Pooled_0/button", "type uiInputFields_Pooled_0/inputField 6", "click uiButtons_Pooled_0/button");
            // The view is read once.
            var view = run.Show("uiContentSections");
            // The reciprocal sum is shown term by term, then 0.500.
            Assert.Contains(@"\\frac{1}{R_{p}} = \\frac{1}{3.000} + \\frac{1}{6.000}\n\n\\frac{1}{R_{p}} = 0.500", view);
            // 1 / 0.5 = 2.000 Ω.
            Assert.Contains(@"R_{p} = 2.000\\,\\Omega", view);
            // The second resistor is shown.
            Assert.Contains("pr2", run.Show("ParallelConnectionsOfResistors"));
            // The third is not.
            Assert.DoesNotContain("pr3", run.Show("ParallelConnectionsOfResistors"));
            // The entries raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The secondary chapter's combined panel.
        /// </summary>
        [Fact]
        public void CombinedResistorsPanelAddsTheSeriesResistanceToTheParallelOnes()
        {
            // Section 5 is wired to the circuits with four subsection buttons and three panels.
            var run = SecondaryCurrentChapter(ResistorCircuits("s5", "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionNames=a,b,c,d",
                "--field", "UIManagerSubSectionHandler.subSectionInfos[5].subSectionPanels=q1,q2,q3"));
            // Ten frames, tab 6, ten more.
            run.Input("frames 10", "click \"m_BottomPanelButtonPrefab(Clone)#6\"", "frames 10");
            // CombineResistors checks the series-plus-parallel result and its removal.
            CombineResistors(run);
        }

        /// <summary>
        /// The HSC current chapter's combined panel gives the same results.
        /// </summary>
        [Fact]
        public void CurrentChaptersCombinedResistorsPanelAddsTheSeriesResistanceToTheParallelOnes()
        {
            // Section 9 of the current chapter has four subsection buttons and three panels, with
            // the circuits wired to s9.
            CombineResistors(CurrentChapterSection(9, "def,series,parallel,combined", ResistorCircuits("s9", "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionPanels=q1,q2,q3")));
        }

        /// <summary>
        /// Each panel of the HSC combination section drives only its own circuit.
        /// </summary>
        [Fact]
        public void CurrentChaptersCombinationSectionAddsResistorsInSeriesAndInParallel()
        {
            // Section 9 wired to the circuits, as above.
            var run = CurrentChapterSection(9, "def,series,parallel,combined", ResistorCircuits("s9", "--field", "UIManagerSubSectionHandler.subSectionInfos[9].subSectionPanels=q1,q2,q3"));
            // The series panel, on the scene's series circuit: its three resistors are taken out first; then 2 Ω + 4 Ω = 6 Ω.
            run.Input("click \"Button(Clone)#2\"", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button",
                "type uiInputFields_Pooled_0/inputField 2", "click uiButtons_Pooled_0/button", "type uiInputFields_Pooled_0/inputField 4", "click uiButtons_Pooled_0/button");
            // 2 + 4 = 6.000 Ω.
            Assert.Contains(@"R_{s} = 6.000\\,\\Omega", run.Show("uiContentSections"));
            // The series circuit shows its second resistor.
            Assert.Contains("r2", run.Show("SeriesConnectionsOfResistors"));
            // The third is hidden.
            Assert.DoesNotContain("r3", run.Show("SeriesConnectionsOfResistors"));
            // The parallel circuit is untouched and still shows its third resistor.
            Assert.Contains("pr3", run.Show("ParallelConnectionsOfResistors"));
            // The parallel panel, on the parallel circuit: 3 Ω and 6 Ω give 2 Ω.
            run.Input("click \"Button(Clone)#3\"", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button", "click uiButtons_Pooled_1/button",
                "type uiInputFields_Pooled_0/inputField 3", "click uiButtons_Pooled_0/button", "type uiInputFields_Pooled_0/inputField 6", "click uiButtons_Pooled_0/button");
            // 1/(1/3 + 1/6) = 2.000 Ω.
            Assert.Contains(@"R_{p} = 2.000\\,\\Omega", run.Show("uiContentSections"));
            // The parallel circuit shows two resistors.
            Assert.Contains("pr2", run.Show("ParallelConnectionsOfResistors"));
            // Its third is hidden now.
            Assert.DoesNotContain("pr3", run.Show("ParallelConnectionsOfResistors"));
            // The entries raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
            // Text that is no number adds no resistor, to the sum or to the circuit (its FormatException ends the handler).
            run.Input("type uiInputFields_Pooled_0/inputField abc", "click uiButtons_Pooled_0/button");
            // The parallel circuit still shows two.
            Assert.DoesNotContain("pr3", run.Show("ParallelConnectionsOfResistors"));
        }

        // --- The periodic table's element list ---

        [Fact]
        public void PeriodicTablesHundredAndEighteenthElementIsANobleGasBesideRadon()
        {
            // 118 element tiles e0..e117 and a state filter that colours the tiles of one group.
            var run = Run.Start("--add", "PeriodicManager", "--field", "PeriodicManager.buttons=" + string.Join(",", Enumerable.Range(0, 118).Select(i => "e" + i)),
                "--add", "StateFilter", "--field", "StateFilter.periodicTableManager=PeriodicManager");
            // The manager holds the tiles.
            var manager = Object.FindObjectOfType<PeriodicManager>();
            // Each tile gets a SpriteRenderer for the filter to colour.
            foreach (var b in manager.buttons) b.AddComponent<SpriteRenderer>();
            // Tiles 75..117 are the elements of those numbers, 0..73 tungsten (74) down to hydrogen: tile 74 is the 118th, beside radon (86).
            Object.FindObjectOfType<StateFilter>().OnNobleGasesClicked();
            // Gray marks a tile the filter picks; tile 74 is among them.
            Assert.Equal(Color.gray, manager.buttons[74].GetComponent<SpriteRenderer>().color);
            // Tile 86 is gray as well.
            Assert.Equal(Color.gray, manager.buttons[86].GetComponent<SpriteRenderer>().color);
            // The filter raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Cameras steered with the right and middle mouse buttons ---

        static readonly string[] MainCamera = { "--add", "EventSystem", "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10" };

        /// <summary>
        /// The middle button pans the camera opposite the drag, at 0.01 units a pixel, and stops
        /// within panRange of the start.
        /// </summary>
        [Fact]
        public void MiddleDragPansTheCameraAgainstTheHandWithinItsRange()
        {
            // MainCamera adds an event system and a main camera; the pan controller sits on the
            // Cinemachine camera with a range of 3 on each axis.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "Unity.Cinemachine.CinemachineCamera", "--add", "PanController@CinemachineCamera",
                "--field", "PanController@CinemachineCamera.panRange=3,3" }).ToArray());
            // 100 by 50 pixels at 0.01 a pixel; the right button pans nothing.
            run.Input("drag CinemachineCamera 100 50 2", "drag CinemachineCamera 100 50 1");
            // 100 × 0.01 = 1 and 50 × 0.01 = 0.5, both against the drag.
            Assert.Contains("CinemachineCamera pos=(-1.00, -0.50, 0.00)", run.Show("CinemachineCamera"));
            // Far past the range the camera stops at 3 units from where it began.
            run.Input("drag CinemachineCamera -900 0 2");
            // −900 × 0.01 against the drag is +9 from −1; x stops at 3 and y stays.
            Assert.Contains("CinemachineCamera pos=(3.00, -0.50, 0.00)", run.Show("CinemachineCamera"));
            // The drags raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The middle button moves the position composer's offset opposite the drag at 0.005 a
        /// pixel, with each axis clamped to its own limit.
        /// </summary>
        [Fact]
        public void MiddleDragMovesTheComposersOffsetClampedPerAxis()
        {
            // The composer sits on the Cinemachine camera that the paning controller is given.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "Unity.Cinemachine.CinemachineCamera", "--add", "Unity.Cinemachine.CinemachinePositionComposer@CinemachineCamera",
                "--add", "PaningController", "--field", "PaningController.cameraCinemachine=CinemachineCamera" }).ToArray());
            // The composer's TargetOffset is read directly.
            var composer = GameObject.Find("CinemachineCamera").GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            // 100 by 50 pixels at 0.005 a pixel, against the hand.
            run.Input("drag CinemachineCamera 100 50 2");
            // 100 × 0.005 = 0.5, against the drag.
            Assert.Equal(-0.5f, composer.TargetOffset.x, 3);
            // 50 × 0.005 = 0.25, against the drag.
            Assert.Equal(-0.25f, composer.TargetOffset.y, 3);
            // Up by 400 pixels would be -2.25: y stops at its own limit -1, x stays.
            run.Input("drag CinemachineCamera 0 400 2");
            // x is not changed by a purely vertical drag.
            Assert.Equal(-0.5f, composer.TargetOffset.x, 3);
            // −0.25 − 2 = −2.25 is clamped to −1.
            Assert.Equal(-1f, composer.TargetOffset.y, 3);
            // The drags raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The right button turns the rotation composer's offset at 0.1 a pixel, with y inverted.
        /// </summary>
        [Fact]
        public void RightDragTurnsTheAimOffsetWithTheVerticalInverted()
        {
            // The rotation controller sits on the main camera and is given the Cinemachine camera.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "Unity.Cinemachine.CinemachineCamera", "--add", "Unity.Cinemachine.CinemachineRotationComposer@CinemachineCamera",
                "--add", "RotationController@Camera", "--field", "RotationController@Camera.camera=CinemachineCamera" }).ToArray());
            // The composer's TargetOffset is read directly.
            var composer = GameObject.Find("CinemachineCamera").GetComponent<Unity.Cinemachine.CinemachineRotationComposer>();
            // 100 by 50 pixels at 0.1 a pixel; the middle button turns nothing.
            run.Input("drag CinemachineCamera 100 50 1", "drag CinemachineCamera 100 50 2");
            // 100 × 0.1 = 10.
            Assert.Equal(10f, composer.TargetOffset.x, 3);
            // 50 × 0.1 = 5, inverted.
            Assert.Equal(-5f, composer.TargetOffset.y, 3);
            // The drags raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A body's velocity in the chosen frame is its own velocity minus the frame's.
        /// </summary>
        [Fact]
        public void EachBodysVelocityIsReadFromTheChosenFrame()
        {
            // The train runs at 3 m/s; the passenger's body stands still on the ground.
            var run = Run.Start("--add", "ReferenceFrameManager", "--field", "ReferenceFrameManager.trainRb.linearVelocity=3,0,0",
                "--add", "RelativeMotionVisualizer@trainRb", "--add", "Rigidbody@Passenger", "--add", "RelativeMotionVisualizer@Passenger",
                "--field", "ReferenceFrameManager.activeFrame=Train");
            // One frame for the visualizers to log.
            run.Input("frames 1");
            // Seen from the train, the train stands still and the ground body goes back at 3 m/s.
            Assert.Contains("trainRb velocity in Train frame: (0.00, 0.00, 0.00)", run.Output);
            // 0 − 3 = −3 along x.
            Assert.Contains("Passenger velocity in Train frame: (-3.00, 0.00, 0.00)", run.Output);
            // The frame change raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Scene pieces that move by themselves or follow the hand ---

        [Fact]
        public void PulledObjectFollowsThePointer()
        {
            // The main camera sits ten units in front of the plane the object moves in.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10", "--add", "PullControl");
            // A 100 px drag to the right.
            run.Input("drag PullControl 100 0");
            // 100 px maps to 1.07 units at that distance.
            Assert.Contains("PullControl pos=(1.07, 0.00, 0.00)", run.Show("PullControl"));
            // The drag raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The river texture moves at riverSpeed and wraps to x = 10 after passing x = −10.
        /// </summary>
        [Fact]
        public void RiverTextureScrollsAndWrapsBackPastItsLeftEdge()
        {
            // 6 units a second from x = -8: past -10 after a third of a second, it starts again at 10.
            var run = Run.Start("--add", "RiverTextureScrolls", "--field", "RiverTextureScrolls.riverSpeed=-6", "--field", "RiverTextureScrolls.position=-8,0,0");
            // Sixty frames, about a second at 6 units a second.
            run.Input("frames 60");
            // Without the wrap x would reach −8 − 6 = −14.
            Assert.Contains("RiverTextureScrolls pos=(5.90, 0.00, 0.00)", run.Show("RiverTextureScrolls"));
        }

        /// <summary>
        /// The satellite circles the earth at rotationSpeed degrees a second, facing it, while the
        /// earth turns about z.
        /// </summary>
        [Fact]
        public void SatelliteCirclesTheTurningEarth()
        {
            // The satellite starts at (5, 0, 0) and circles the RotateEarth object.
            var run = Run.Start("--add", "RotateEarth", "--add", "RotateSatellite", "--field", "RotateSatellite.targetObject=RotateEarth",
                "--field", "RotateSatellite.rotationSpeed=90", "--field", "RotateSatellite.position=5,0,0");
            // A quarter turn in a second (the start's frame and 59 more), facing the earth; the earth turns 10° a second.
            run.Input("frames 59");
            // The satellite's world position is read.
            var satellite = GameObject.Find("RotateSatellite").transform.position;
            // In Unity's left-handed axes a +90° turn about y takes +x to −z.
            Assert.Equal(0f, satellite.x, 2);
            // Still 5 from the centre.
            Assert.Equal(-5f, satellite.z, 2);
            // Facing the centre from (0, 0, −5) means facing +z.
            Assert.Equal(1f, GameObject.Find("RotateSatellite").transform.forward.z, 2);
            // −10° about z reads as 350° in eulerAngles.
            Assert.Equal(350f, GameObject.Find("RotateEarth").transform.eulerAngles.z, 0);
        }

        /// <summary>
        /// The atom slider sets the graph's scale labels and the decay slider sets the model's
        /// probability.
        /// </summary>
        [Fact]
        public void DecayControlsSetTheAtomScaleAndTheDecayProbability()
        {
            // A whole-number slider up to 10000 and eleven range labels range0..range10.
            var run = Run.Start("--add", "TextMeshPro", "--add", "Slider", "--field", "Slider.m_MaxValue=10000", "--field", "Slider.m_WholeNumbers=true",
                "--add", "RadioactiveDecayGraph2", "--field", "RadioactiveDecayGraph2.gridLabelPrefab=TextMeshPro",
                "--field", "RadioactiveDecayGraph2.atomRangeTexts=" + string.Join(",", Enumerable.Range(0, 11).Select(i => "range" + i)),
                "--add", "RadioactiveDecayUIController@RadioactiveDecayGraph2", "--field", "RadioactiveDecayUIController.initialAtomsSlider=Slider");
            // 5000 atoms: the scale climbs in steps of 500 up to 5000.
            run.Input("set Slider 5000");
            // The graph's text is read once.
            var graph = run.Show("RadioactiveDecayGraph2");
            // The slider value is copied to its label.
            Assert.Contains("initialAtomsSliderValue text=\"5000\"", graph);
            // Label i shows i × count / 10: 1 × 500.
            Assert.Contains("range1 text=\"500\"", graph);
            // The top label shows the count itself.
            Assert.Contains("range10 text=\"5000\"", graph);
            // Under 500 atoms the scale still tops at the count, as the curve does.
            run.Input("set Slider 400");
            // 10 × 400 / 10 = 400.
            Assert.Contains("range10 text=\"400\"", run.Show("RadioactiveDecayGraph2"));
            // The decay probability slider.
            run.Input("set decayProbabilitySlider 0.25");
            // Shown with three decimals.
            Assert.Contains("decayProbabilitySliderValue text=\"0.250\"", run.Show("RadioactiveDecayGraph2"));
            // The value reached the decay model.
            Assert.Equal(0.25f, GameObject.Find("RadioactiveDecayGraph2").GetComponent<RadioactiveDecayGraph2>().radioactiveDecay.decayProbability, 3);
            // The slider changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Pausing and resuming the decay keeps the drawn nucleons in step with the atoms that
        /// remain.
        /// </summary>
        [Fact]
        public void ResumedDecayKeepsOnlyTheNucleonsThatRemain()
        {
            // Start and Pause buttons call the graph's StartSimulation and PauseSimulation.
            var run = Run.Start("--add", "TextMeshPro", "--add", "Slider", "--field", "Slider.m_MaxValue=10000", "--field", "Slider.m_WholeNumbers=true",
                "--add", "RadioactiveDecayGraph2", "--field", "RadioactiveDecayGraph2.gridLabelPrefab=TextMeshPro",
                "--field", "RadioactiveDecayGraph2.atomRangeTexts=" + string.Join(",", Enumerable.Range(0, 11).Select(i => "range" + i)),
                "--add", "RadioactiveDecayUIController@RadioactiveDecayGraph2", "--field", "RadioactiveDecayUIController.initialAtomsSlider=Slider",
                "--add", "Button@Start", "--field", "Button@Start.onClick=RadioactiveDecayGraph2.StartSimulation",
                "--add", "Button@Pause", "--field", "Button@Pause.onClick=RadioactiveDecayGraph2.PauseSimulation");
            // 100 atoms, a half-life of 1 s: paused after 2 s and resumed for 2 s more, 1 atom is left, and so is 1 nucleon.
            run.Input("set Slider 100", "set halfLifeSlider 1", "set decayProbabilitySlider 1", "click Start", "frames 120",
                "click Pause", "frames 5", "click Start", "frames 120");
            // The graph's text is read once.
            var graph = run.Show("RadioactiveDecayGraph2");
            // One atom is left.
            Assert.Contains("remainingAtomsText text=\"1\"", graph);
            // Exactly one cloned nucleon remains in the rendered hierarchy.
            Assert.Single(graph.Split('\n'), line => line.Contains("prefab(Clone)"));
            // Resuming raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A drag turns each target about the vertical at ten degrees per pixel per second.
        /// </summary>
        [Fact]
        public void DraggingTheHandTurnsTheTargetsAboutTheVertical()
        {
            // RotateOnDrag and RotateOnDrags each turn their own target, cube and cube2.
            var run = Run.Start("--add", "EventSystem", "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "PullControl", "--add", "RotateOnDrag", "--field", "RotateOnDrag.m_TargetObjects=cube",
                "--add", "RotateOnDrags", "--field", "RotateOnDrags.m_TargetObjects=cube2");
            // The hand moves 100 px right while held, at 10° a pixel a second: 100 · 10 / 60 = 16.67° for each target.
            run.Input("drag PullControl 100 0", "frames 1");
            // The cube's y angle after the drag and one frame.
            float turned = GameObject.Find("cube").transform.eulerAngles.y;
            // 100 × 10 / 60 = 16.67°.
            Assert.Equal(16.67f, turned, 1);
            // cube2 turns by the same amount.
            Assert.Equal(turned, GameObject.Find("cube2").transform.eulerAngles.y, 3);
            // The drag raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The ball's energies: KE from its speed, PE from its height, TE their sum.
        /// </summary>
        [Fact]
        public void ProjectedBallReadsItsEnergyFromItsHeight()
        {
            // The ball of 1 kg held 2 m up and at rest: PE = m·g·h = 19.62, no KE.
            var run = Run.Start("--add", "Rigidbody", "--add", "ProjectedObject@Rigidbody", "--field", "ProjectedObject.position=0,2,0",
                "--add", "ProjectedObjectController", "--field", "ProjectedObjectController.ball=Rigidbody");
            // One frame for the controller to read the ball.
            run.Input("frames 1");
            // The controller's text is read once.
            var readout = run.Show("ProjectedObjectController");
            // At rest, KE = 0.
            Assert.Contains("keText text=\"0.000\"", readout);
            // 1 × 9.81 × 2 = 19.620, three decimals.
            Assert.Contains("peText text=\"19.620\"", readout);
            // 0 + 19.62 = 19.620.
            Assert.Contains("teText text=\"19.620\"", readout);
            // The reading raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A compressed spring launches the box, which slides ½ k x² / f on; reset brings it back
        /// for good.
        /// </summary>
        [Fact]
        public void BoxLetGoOffTheCompressedSpringSlidesHalfKCompressionSquaredOverFrictionAndResetStopsIt()
        {
            // The spring rests 4 long (its end at the line x = 4); k = 1 N/m, f = 1 N.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "DragPositionControl@Box", "--field", "DragPositionControl.position=4.5,0,0", "--field", "DragPositionControl.dragAxis=1,0,0",
                "--field", "DragPositionControl.dragOffsetMax=10,0,0", "--add", "MeshFilter@VLine", "--field", "MeshFilter.position=4,0,0",
                "--add", "PotentialEnergyController", "--field", "PotentialEnergyController.springConstant=1", "--field", "PotentialEnergyController.floorFriction=1",
                "--field", "PotentialEnergyController.boxInitPosition=4.5,0,0", "--field", "PotentialEnergyController.verticalLine=VLine",
                "--field", "PotentialEnergyController.box=Box", "--field", "PotentialEnergyController.dragPositionControl=Box");
            // Let go at x = 1.29, the spring 0.79 long: 3.21 compressed, the box slides ½·1·3.21²/1 = 5.14 on to x = 6.44.
            run.Input("frames 2", "drag Box -300 0", "frames 150");
            // 1.29 + 3.21² / 2 = 1.29 + 5.15 = 6.44.
            Assert.Contains("Box pos=(6.44, 0.00, 0.00)", run.Show("Box"));
            // Reset while it slides puts the box back for good.
            run.Input("drag Box -300 0", "frames 30");
            ((PotentialEnergyController)run.Player.Added["PotentialEnergyController"]).reset = true;
            // 150 frames in which a still-running slide would move the box.
            run.Input("frames 150");
            // The box stays at its starting x = 4.5.
            Assert.Contains("Box pos=(4.50, 0.00, 0.00)", run.Show("Box"));
            // The slides and reset raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The spawner fires photons at its rate, each moving at its speed along z.
        /// </summary>
        [Fact]
        public void PhotonSpawnerFiresPhotonsAtItsRateAndSpeed()
        {
            // The photon prefab is the PhotonController object itself.
            var run = Run.Start("--add", "PhotonController", "--add", "PhotonSpawner", "--field", "PhotonSpawner.photonPrefab=PhotonController");
            // Two a second at 5 units a second: after a second the first has flown half a second, the second just left.
            run.Input("frames 59");
            // Clones are filtered by name so the prefab, also a PhotonController, is left out, and
            // sorted so the farthest comes first.
            var photons = Object.FindObjectsOfType<PhotonController>().Where(p => p.name == "PhotonController(Clone)").OrderByDescending(p => p.transform.position.z).ToList();
            // Two photons have been fired.
            Assert.Equal(2, photons.Count);
            // The first has flown 0.5 s × 5 = 2.5.
            Assert.Equal(2.5f, photons[0].transform.position.z, 1);
            // Each photon is given speed 5.
            Assert.Equal(5f, photons[1].speed);
            // The spawning raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The timeline plays only while the object holding PlayTimeline is active.
        /// </summary>
        [Fact]
        public void TimelinePlaysWhileItsObjectIsShown()
        {
            // The director is the one the player component plays.
            var run = Run.Start("--add", "PlayableDirector", "--add", "PlayTimeline", "--field", "PlayTimeline.director=PlayableDirector");
            // The director's state is read directly.
            var director = GameObject.Find("PlayableDirector").GetComponent<UnityEngine.Playables.PlayableDirector>();
            // It plays as soon as the run starts.
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, director.state);
            // Switching the object off.
            GameObject.Find("PlayTimeline").SetActive(false);
            // The timeline is no longer playing.
            Assert.NotEqual(UnityEngine.Playables.PlayState.Playing, director.state);
            // Stopping raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The pseudo-force arrow points outward, m ω² r long at 1/100 scale.
        /// </summary>
        [Fact]
        public void PseudoForceArrowPointsOutwardFromTheRotatingFrame()
        {
            // A 1 kg body 2 m from the axis of a frame turning 90° a second: centrifugal m·ω²·r = 4.93 N outward, drawn at 1/100.
            var run = Run.Start("--add", "RotatingFrame", "--field", "RotatingFrame.rotationSpeed=90", "--add", "LineRenderer", "--add", "Rigidbody",
                "--add", "PseudoForceVisualizer@Rigidbody", "--field", "PseudoForceVisualizer.position=2,0,0",
                "--field", "PseudoForceVisualizer.rotatingFrame=RotatingFrame", "--field", "PseudoForceVisualizer.centrifugalArrow=LineRenderer");
            // Two frames for the arrow to be drawn.
            run.Input("frames 2");
            // The arrow's line is read directly.
            var arrow = GameObject.Find("LineRenderer").GetComponent<LineRenderer>();
            // It starts at the body, x = 2.
            Assert.Equal(2f, arrow.GetPosition(0).x, 3);
            // ω = π/2: 1 × 2.467 × 2 = 4.93 N, drawn 0.0493 long along +x.
            Assert.Equal(2f + 0.0493f, arrow.GetPosition(1).x, 3);
            // Drawing the arrow raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Both move each frame with no input.
        /// </summary>
        [Fact]
        public void RotatorsAndTheBreathingSpineRunByThemselves()
        {
            // Rotated turns 50° a second about x; the pressure lab's spine stretches towards 1.2 over 2 s and back.
            var run = Run.Start("--add", "Rotated", "--add", "PressureController");
            // Fifty-nine frames plus the start make one second.
            run.Input("frames 59");
            // 50° about x.
            Assert.Equal(50f, GameObject.Find("Rotated").transform.eulerAngles.x, 0);
            // Half of the 2 s stretch: 1 + 0.2 / 2 = 1.1.
            Assert.Equal(1.1f, GameObject.Find("spine").transform.localScale.z, 1);
            // The motion raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The inertial camera takes the left half of the screen and the second camera the right,
        /// placed 8 above and 8 behind the rotating frame.
        /// </summary>
        [Fact]
        public void InertialAndRotatingCamerasSplitTheScreenAndTheSecondFollowsTheFrame()
        {
            // The manager is given the inertial camera; the second camera and the frame are its
            // own.
            var run = Run.Start("--add", "Camera", "--add", "Phy2Ch8CameraManager", "--field", "Phy2Ch8CameraManager.inertialCam=Camera",
                "--field", "Phy2Ch8CameraManager.position=3,0,0");
            // One frame for the manager to place the cameras.
            run.Input("frames 1");
            // The left half: (0, 0, 0.5, 1).
            Assert.Equal(new Rect(0f, 0f, 0.5f, 1f), GameObject.Find("Camera").GetComponent<Camera>().rect);
            // The second camera is found by name.
            var second = GameObject.Find("nonInertialCam").GetComponent<Camera>();
            // The right half: (0.5, 0, 0.5, 1).
            Assert.Equal(new Rect(0.5f, 0f, 0.5f, 1f), second.rect);
            // 8 above and 8 behind the rotating frame, looking at it.
            Assert.Equal(GameObject.Find("rotatingFrame").transform.position + new Vector3(0, 8, -8), second.transform.position);
            // Placing the cameras raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each lab writes its settings into its material's shader properties.
        /// </summary>
        [Fact]
        public void ShaderDrivenLabsHandTheirSettingsToTheirMaterials()
        {
            // The polarizer's second angle is 45 and the rod's heat 0.7.
            var run = Run.Start("--add", "MeshRenderer", "--add", "PolarizationSimulator@MeshRenderer", "--field", "PolarizationSimulator.polarizer2Angle=45",
                "--add", "RodHeatController_Legacy_Shader", "--field", "RodHeatController_Legacy_Shader.heatAmount=0.7");
            // One frame for both to write their materials.
            run.Input("frames 1");
            // The polarizer's material.
            var polarizer = GameObject.Find("MeshRenderer").GetComponent<PolarizationSimulator>().material;
            // _Polarizer2Angle holds the 45.
            Assert.Equal(45f, polarizer.GetFloat("_Polarizer2Angle"));
            // _NumPolarizers is 3, a count the fact does not set.
            Assert.Equal(3, polarizer.GetInt("_NumPolarizers"));
            // The rod object's material.
            var rod = GameObject.Find("rod").GetComponent<Renderer>().material;
            // _HeatAmount holds the 0.7.
            Assert.Equal(0.7f, rod.GetFloat("_HeatAmount"));
            // The heat runs along +x.
            Assert.Equal(new Vector4(1, 0, 0, 0), rod.GetVector("_HeatDirection"));
            // Writing the materials raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The particle waits, then runs at its speed, turning as it goes, in the xy plane.
        /// </summary>
        [Fact]
        public void RepellingParticleHeadsOffEveryTwoSecondsAtItsSpeed()
        {
            // It waits out its first 2 s without moving, then runs off at 5 units a second, turning as it goes, in the plane.
            var run = Run.Start("--add", "RepulsionMovement");
            // 110 frames, under 2 s.
            run.Input("frames 110");
            // Still at the origin.
            Assert.Equal(Vector3.zero, GameObject.Find("RepulsionMovement").transform.position);
            // 69 more frames, about a second of running.
            run.Input("frames 69");
            // The particle's position is read.
            var place = GameObject.Find("RepulsionMovement").transform.position;
            // At most 5 units in a second, at least 1 since it turns.
            Assert.InRange(place.magnitude, 1f, 5.01f);
            // z stays 0: the motion is in the plane.
            Assert.Equal(0f, place.z, 3);
            // The motion raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The viscosity is read from the speed of the dragged layer.
        /// </summary>
        [Fact]
        public void FluidsChapterReadsTheViscosityFromTheDraggedLayer()
        {
            // Tab 11 opens s10; the dragged body is the Dragger object.
            var run = Chapter("PhysHscPart1Ch7UIDocManager", 14, "--add", "Dragger", "--add", "SlidingBody@Dragger",
                "--add", "CoefficientOfViscosityController@s10", "--field", "CoefficientOfViscosityController.slidingBody=Dragger");
            // Dragged 12 px a frame: 0.2 units a second; the coefficient is v / 3.2.
            run.Input(Tab(11), "drag Dragger 60 0");
            // The view is read once.
            var view = run.Show("UIDocument");
            // The layer's speed, 0.20.
            Assert.Contains("dvValue text=\"0.20\"", view);
            // 0.2 / 3.2 = 0.0625 → 0.06.
            Assert.Contains("cValue text=\"0.06\"", view);
            // The layer has moved.
            Assert.NotEqual(0f, GameObject.Find("Dragger").transform.localPosition.x);
            // Reset is pressed.
            run.Input("click resetButton");
            // Back to the origin.
            Assert.Equal(Vector3.zero, GameObject.Find("Dragger").transform.localPosition);
            // The drag and reset raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Choosing the shown tab again keeps the section as it is; another tab replaces it.
        /// </summary>
        [Fact]
        public void ChapterKeepsTheShownSectionWhenItsTabIsChosenAgain()
        {
            // Tab 11 opens s10 with a fusion definition.
            var run = Chapter("PhysHSCPart2Ch9UIDocManager", 13, "--add", "NuclearReactionController@s10", "--field", "NuclearReactionController.fusionDef=Fusion");
            // The definition is shown.
            run.Input(Tab(11), "click bindingEnergyDef");
            // The same tab again reloads nothing: the definition stays.
            run.Input(Tab(11));
            // The definition survived the repeated tab.
            Assert.Contains("definitionLabel text=\"Fusion\"", run.Show("UIDocument"));
            // Another tab loads its own contents in place of these.
            run.Input(Tab(12));
            // Tab 12's contents appear.
            Assert.Contains("chainReactionDef [button]", run.Show("UIDocument"));
            // Tab 11's contents are gone.
            Assert.DoesNotContain("bindingEnergyDef", run.Show("UIDocument"));
            // The tab changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Without the uGUI tab bar, the chapter builds its own navigation list.
        /// </summary>
        [Fact]
        public void ChapterWithoutTheBottomTabBuildsItsOwnNavigationAndOpensTheFirstSection()
        {
            // useUGUI off and the chapter named Light.
            var run = Chapter("PhysHSCPart2Ch7UIDocManager", 12, "--field", "PhysHSCPart2Ch7UIDocManager.useUGUI=false",
                "--field", "PhysHSCPart2Ch7UIDocManager.ChapterName=Light", "--add", "Sec1ElectromagneticWaveController@s0",
                "--field", "Sec1ElectromagneticWaveController.EMWaveObjs=emWave,electricField,magneticField,arrows");
            // The view is read once.
            var view = run.Show("UIDocument");
            // The chapter name is shown.
            Assert.Contains("chapterName text=\"Light\"", view);
            // Twelve navigation buttons, one per section.
            Assert.Equal(12, ((UnityEngine.UIElements.ScrollView)Element("navScrollView")).contentContainer.Children().Count());
            // The last is titled S11.
            Assert.Contains("(Button) [button] text=\"S11\"", view);
            // The first section opened with its wave running.
            Assert.Contains("startButton [button] text=\"Stop\"", view);
            // The navigation raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- The rotation chapter (PhysHscPart1Ch4UIDocManager): its ten sections, each from its tab ---

        [Fact]
        public void FundamentalForcesSectionWorksOutNewtonsGravitationAsTheSecondMassMoves()
        {
            // F = G m1 m2 / r² from the fields, with distanceFactor 1 and the second mass allowed
            // up to x = 4.
            var run = RotationChapter("--add", "Animator@s0/weakNuclearForceGO/weakForce", "--add", "WeakNuclearForceController@s0/weakNuclearForceGO",
                "--add", "FundamentalForcesController@s0", "--field", "FundamentalForcesController.weakNuclearForceGO=weakNuclearForceGO",
                "--field", "FundamentalForcesController.weakNuclearForceController=weakNuclearForceGO", "--add", "M2Controller", "--field", "M2Controller.xMax=4",
                "--add", "LineRenderer@s0/gravitationalForceGO", "--add", "GravitationSectionController@s0/gravitationalForceGO",
                "--field", "GravitationSectionController.m2GO=M2Controller", "--field", "GravitationSectionController.distanceFactor=1");
            // F = G m1 m2 / r² = 1 x 10 x 20 / 2², from the fields as the gravitational force is chosen.
            run.Input("set GValue 1", "set rValue 2", "set m1Value 10", "set m2Value 20", "click gravitationalForceButton");
            // 1 × 10 × 20 / 2² = 50.
            Assert.Contains("FValue [field 50]", run.Show("UIDocument"));
            // m1 halved.
            run.Input("set m1Value 5");
            // 1 × 5 × 20 / 4 = 25.
            Assert.Contains("FValue [field 25]", run.Show("UIDocument"));
            // The second mass dragged to its end, 4 from the first: the distance and the force follow.
            run.Input("drag M2Controller 2000 0");
            // The view is read once.
            var view = run.Show("UIDocument");
            // The drag stops at xMax, 4 from the first mass.
            Assert.Contains("rValue [field 4]", view);
            // 1 × 5 × 20 / 16 = 6.25.
            Assert.Contains("FValue [field 6.25]", view);
            // The fields and drag raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The rotational motion section: the car's circles (velocity and acceleration layouts) and the line prefab.
        static readonly string[] Rotation = { "--add", "LineRenderer", "--add", "GraphLine@LineRenderer",
            "--add", "LineRenderer@circles/velocity", "--add", "PhysicsCircle@circles/velocity", "--add", "LineRenderer@circles/acceleration", "--add", "PhysicsCircle@circles/acceleration",
            "--add", "Section10Controller@s3/angularVelocityGO", "--field", "Section10Controller.linePrefab=LineRenderer", "--field", "Section10Controller.circle=circles/velocity",
            "--add", "Section11Controller@s3/angularAccelerationGO", "--field", "Section11Controller.linePrefab=LineRenderer", "--field", "Section11Controller.circle=circles/acceleration",
            "--add", "RotationalMotionController@s3", "--field", "RotationalMotionController.angularVelocityController=angularVelocityGO",
            "--field", "RotationalMotionController.angularAccelerationController=angularAccelerationGO", "--field", "RotationalMotionController.angularVelocityGO=angularVelocityGO",
            "--field", "RotationalMotionController.angularAccelerationGO=angularAccelerationGO" };

        /// <summary>
        /// The angular velocity layout shows s = r θ as the car runs.
        /// </summary>
        [Fact]
        public void AngularVelocitySectionShowsTheArcAsRadiusTimesAngle()
        {
            // Rotation adds both layouts to s3.
            var run = RotationChapter(Rotation);
            // Tab 4 opens s3.
            run.Input(Tab(4));
            // At rest, 0 = 10 × 0.
            Assert.Contains("vLabel text=\"0.00 = 10.00 x 0.00\"", run.Show("UIDocument"));
            // A second at 1 m/s round a 5 m circle: θ = 0.2 rad, s = rθ = 1 m.
            run.Input("set vSlider 5", "click startCarButton", "frames 59");
            // 5 × 0.2 = 1.00.
            Assert.Contains("vLabel text=\"1.00 = 5.00 x 0.20\"", run.Show("UIDocument"));
            // Reset puts the radius back to 10 and the car to the start of its circle.
            run.Input("click resetButton");
            // Back to 10 × 0.
            Assert.Contains("vLabel text=\"0.00 = 10.00 x 0.00\"", run.Show("UIDocument"));
            // Reset stops the car.
            Assert.Contains("startCarButton [button] text=\"Start\"", run.Show("UIDocument"));
            // The car is at (10, 0, 0), the start of a radius-10 circle.
            Assert.Contains("carGO pos=(10.00, 0.00, 0.00)", run.Show("angularVelocityGO"));
            // Running and resetting raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The angular acceleration layout divides each frame's change by the frame time.
        /// </summary>
        [Fact]
        public void AngularAccelerationSectionDividesTheChangeInSpeedByTheFrameTime()
        {
            // The same rig as the angular velocity fact.
            var run = RotationChapter(Rotation);
            // The acceleration layout is chosen.
            run.Input(Tab(4), "click angularAccelerationButton");
            // From 1 to 2 m/s in the first frame (1/60 s) on a 10 m circle: a = 60, ω from 0 to 0.2 rad/s so α = 12.
            run.Input("set ySlider 2", "click startCarButton");
            // The view is read once.
            var view = run.Show("UIDocument");
            // 0.02 is 1/60 rounded, while the quotient uses the unrounded 1/60: 1 / (1/60) = 60.
            Assert.Contains("tLabel4 text=\"60.00 = 1.00 / 0.02\"", view);
            // 0.2 / (1/60) = 12.
            Assert.Contains("tLabel6 text=\"12.00 = 0.20 / 0.02\"", view);
            Assert.Contains("tLabel8 text=\"60.00 = 10.00 x 12.00\"", view);
            // At a steady speed the next frame has no acceleration.
            run.Input("frames 1");
            // The speed stays 2, so the change is 0.
            Assert.Contains("tLabel4 text=\"0.00 = 0.00 / 0.02\"", run.Show("UIDocument"));
            // Back to the angular velocity layout, its car shown again.
            run.Input("click angularVelocityButton");
            // The acceleration labels are gone.
            Assert.DoesNotContain("tLabel4", run.Show("UIDocument"));
            // The velocity layout is back, at rest.
            Assert.Contains("vLabel text=\"0.00 = 10.00 x 0.00\"", run.Show("UIDocument"));
            // Its object is shown.
            Assert.NotNull(GameObject.Find("angularVelocityGO"));
            // The acceleration object is hidden.
            Assert.Null(GameObject.Find("angularAccelerationGO"));
            // The layout changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each body's inertia comes from the mass and the radius its scaler gives it.
        /// </summary>
        [Fact]
        public void MomentOfInertiaSectionWorksOutTheChosenBodysInertiaFromTheMass()
        {
            // Each body's scaler gives it a radius of 5 (half its scale of 1, times 10).
            var run = RotationChapter("--add", "MomentOfInertia1Controller@s4/moi1GO", "--add", "MomentOfInertia2Controller@s4/moi2GO",
                "--add", "MomentOfInertiaSectionController@s4", "--field", "MomentOfInertiaSectionController.moi1GO=moi1GO",
                "--field", "MomentOfInertiaSectionController.moi2GO=moi2GO", "--field", "MomentOfInertiaSectionController.momentOfInertia1Controller=moi1GO",
                "--field", "MomentOfInertiaSectionController.momentOfInertia2Controller=moi2GO", "--field", "MomentOfInertiaSectionController.moi2Definition=Annulus");
            // The first body opens: I = mR² = 3 x 5², its radius of gyration 5.
            run.Input(Tab(5), "set m1Value 3");
            // 3 × 5² = 75.00.
            Assert.Contains("iResultText text=\"= 75.00\"", run.Show("moi1GO"));
            // √(75 / 3) = 5.00.
            Assert.Contains("rResultText text=\"= 5.00\"", run.Show("moi1GO"));
            // The second, of radii 5 and 5.5: I = ½ m (R1² + R2²) = 110.5 for 4 kg, k = √(I/m).
            run.Input("click moi2Button", "set m1Value 4");
            // The definition is the annulus text.
            Assert.Contains("definitionLabel text=\"Annulus\"", run.Show("UIDocument"));
            // ½ × 4 × (25 + 30.25) = 110.50.
            Assert.Contains("iResultText text=\"= 110.50\"", run.Show("moi2GO"));
            // √(110.5 / 4) = 5.26.
            Assert.Contains("rResultText text=\"= 5.26\"", run.Show("moi2GO"));
            // The first body is hidden.
            Assert.Null(GameObject.Find("moi1GO"));
            // Switching bodies raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The centripetal force m v² / r, with the centrifugal reaction shown against it.
        /// </summary>
        [Fact]
        public void CentripetalForceSectionWorksOutMvSquaredOverRFromTheSliders()
        {
            // The car runs on a PhysicsCircle under a line renderer.
            var run = RotationChapter("--add", "LineRenderer", "--add", "GraphLine@LineRenderer", "--add", "LineRenderer/LineRenderer",
                "--add", "PhysicsCircle@LineRenderer/LineRenderer", "--add", "CentripetalAndCentrifugalForceController@s7",
                "--field", "CentripetalAndCentrifugalForceController.linePrefab=LineRenderer", "--field", "CentripetalAndCentrifugalForceController.circle=LineRenderer/LineRenderer");
            // Fc = m v² / r = 1200 x 1² / 10.
            run.Input(Tab(8));
            // 1200 × 1 / 10 = 120.00.
            Assert.Contains("fcText text=\"Fc = 120.00\"", run.Show("s7"));
            // A 5 m circle at 2: 1200 x 4 / 5, shown once the car runs.
            run.Input("set vSlider 5", "set ySlider 2", "click startCarButton");
            // 1200 × 4 / 5 = 960.00.
            Assert.Contains("fcText text=\"Fc = 960.00\"", run.Show("s7"));
            // The reaction is equal and opposite.
            Assert.Contains("_fcText text=\"-Fc = -960.00\"", run.Show("s7"));
            // Running, the button offers Stop.
            Assert.Contains("startCarButton [button] text=\"Stop\"", run.Show("UIDocument"));
            // The car is stopped.
            run.Input("click startCarButton");
            // The button offers Start again.
            Assert.Contains("startCarButton [button] text=\"Start\"", run.Show("UIDocument"));
            // The car changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Unlike charges move together and like ones apart, one unit a second, until stopped.
        /// </summary>
        [Fact]
        public void FundamentalForcesSectionDrawsUnlikeChargesTogetherAndLikeChargesApart()
        {
            // q1 and q2 start at ±2 and move under ElectromagneticForceController.
            var run = RotationChapter("--add", "MeshRenderer@s0/electromagneticForceGO/q1", "--add", "MoveTowards@s0/electromagneticForceGO/q1",
                "--field", "MoveTowards@s0/electromagneticForceGO/q1.position=-2,0,0", "--add", "MeshRenderer@s0/electromagneticForceGO/q2",
                "--add", "MoveTowards@s0/electromagneticForceGO/q2", "--field", "MoveTowards@s0/electromagneticForceGO/q2.position=2,0,0",
                "--add", "ElectromagneticForceController@s0/electromagneticForceGO", "--field", "ElectromagneticForceController.q1GO=q1",
                "--field", "ElectromagneticForceController.q2GO=q2", "--add", "FundamentalForcesController@s0",
                "--field", "FundamentalForcesController.electromagneticForceGO=electromagneticForceGO", "--field", "FundamentalForcesController.weakNuclearForceController=null");
            // q1 + and q2 -: a second at 1 unit a second brings each one unit towards the other.
            run.Input("click electromagneticForceButton", "click q2Negative", "click startButton", "frames 59");
            // One unit towards the other.
            Assert.Contains("q1 pos=(-1.00, 0.00, 0.00)", run.Show("s0"));
            // And from the other side.
            Assert.Contains("q2 pos=(1.00, 0.00, 0.00)", run.Show("s0"));
            // q2's label shows the negative charge.
            Assert.Contains("emcText text=\"q2-\"", run.Show("q2"));
            // Running, the button offers Stop.
            Assert.Contains("startButton [button] text=\"Stop\"", run.Show("UIDocument"));
            // Both negative: they push apart.
            run.Input("click q1Negative", "frames 59");
            // Like charges push back out.
            Assert.Contains("q1 pos=(-2.00, 0.00, 0.00)", run.Show("s0"));
            // To x = 2.
            Assert.Contains("q2 pos=(2.00, 0.00, 0.00)", run.Show("s0"));
            // Stopped, they stay where they are.
            run.Input("click startButton", "frames 30");
            // Stopped, they stay.
            Assert.Contains("q1 pos=(-2.00, 0.00, 0.00)", run.Show("s0"));
            // The button offers Start.
            Assert.Contains("startButton [button] text=\"Start\"", run.Show("UIDocument"));
            // The charges' motion raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The fields set the bodies' masses and pushes; Reset restores the fields and labels.
        /// </summary>
        [Fact]
        public void ConservationOfMomentumSectionTakesTheMassesAndSpeedsAndRestoresThemOnReset()
        {
            // Each body is a Rigidbody with Momentum; the controller gets both.
            var run = RotationChapter("--add", "Rigidbody@s2/m1GO", "--add", "Momentum@s2/m1GO", "--add", "Rigidbody@s2/m2GO", "--add", "Momentum@s2/m2GO",
                "--add", "ConservationOfMomentumController@s2", "--field", "ConservationOfMomentumController.momentum1=m1GO",
                "--field", "ConservationOfMomentumController.momentum2=m2GO", "--field", "ConservationOfMomentumController.m1GO=m1GO", "--field", "ConservationOfMomentumController.m2GO=m2GO");
            // Tab 3 opens s2, and the first mass and speed are set.
            run.Input(Tab(3), "set m1Value 30", "set u1Value 6");
            // The mass label follows.
            Assert.Contains("m1Text text=\"m1=30kg\"", run.Show("s2"));
            // The speed label follows.
            Assert.Contains("u1Text text=\"u1=6.00m/s\"", run.Show("s2"));
            // The body's mass is a tenth of the shown one, and its push the speed along x.
            var body = GameObject.Find("m1GO");
            // The body's mass is a tenth of the field: 30 / 10 = 3.
            Assert.Equal(3f, body.GetComponent<Rigidbody>().mass);
            // The push is the speed along x.
            Assert.Equal(new Vector3(6, 0, 0), body.GetComponent<Momentum>().initialForce);
            // Stop pauses time; Start runs it again.
            run.Input("click startButton", "click startButton");
            // Time is stopped.
            Assert.Equal(0f, Time.timeScale);
            run.Input("click startButton");
            // Time runs again.
            Assert.Equal(1f, Time.timeScale);
            // Reset is pressed.
            run.Input("click resetButton");
            // The view is read once.
            var view = run.Show("UIDocument");
            // The mass field is back to 10.
            Assert.Contains("m1Value [field 10]", view);
            // The speed field is back to 4.
            Assert.Contains("u1Value [field 4]", view);
            // The mass label follows.
            Assert.Contains("m1Text text=\"m1=10kg\"", view);
            // The speed label follows.
            Assert.Contains("u1Text text=\"u1=4.00m/s\"", view);
            // The button offers Start.
            Assert.Contains("startButton [button] text=\"Start\"", view);
            // The fields and reset raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The pistol fires once; Reset re-freezes it, and the third law then takes the start
        /// button over.
        /// </summary>
        [Fact]
        public void NewtonsLawsSectionFiresThePistolOnceAndHandsTheButtonToTheThirdLaw()
        {
            // The second law's pistol, bullet and muzzle flash, and the third law's two cars with
            // car2's start at (3, 0, 0).
            var run = RotationChapter("--add", "Rigidbody@s1/secondLawGO/pistol", "--add", "Rigidbody@s1/secondLawGO/bullet", "--add", "ParticleSystem@s1/secondLawGO/muzzleFlash",
                "--add", "NewtonsSecondLawController@s1/secondLawGO", "--field", "NewtonsSecondLawController.pistolGO=pistol", "--field", "NewtonsSecondLawController.bulletGO=bullet",
                "--field", "NewtonsSecondLawController.muzzleFlash=muzzleFlash", "--add", "Rigidbody@s1/thirdLawGO/car1", "--add", "ForceCar@s1/thirdLawGO/car1",
                "--add", "Rigidbody@s1/thirdLawGO/car2", "--add", "ForceCar@s1/thirdLawGO/car2", "--add", "NewtonsThirdLawController@s1/thirdLawGO",
                "--field", "NewtonsThirdLawController.car1=car1", "--field", "NewtonsThirdLawController.car2=car2", "--field", "NewtonsThirdLawController.car2InitPosition=3,0,0",
                "--add", "NewtonsLawOfMotionController@s1", "--field", "NewtonsLawOfMotionController.secondLawGO=secondLawGO", "--field", "NewtonsLawOfMotionController.thirdLawGO=thirdLawGO",
                "--field", "NewtonsLawOfMotionController.secondLawController=secondLawGO", "--field", "NewtonsLawOfMotionController.thirdLawController=thirdLawGO",
                "--field", "NewtonsLawOfMotionController.secondLaw=F=ma");
            // Tab 2 opens s1 on the second law.
            run.Input(Tab(2), "click secondLawButton");
            // The scene's 2 kg pistol and 10 g bullet.
            var pistol = GameObject.Find("pistol").GetComponent<Rigidbody>();
            // The bullet's body.
            var bullet = GameObject.Find("bullet").GetComponent<Rigidbody>();
            // A 2 kg pistol.
            pistol.mass = 2f;
            // A 10 g bullet.
            bullet.mass = 0.01f;
            // The button offers Fire.
            Assert.Contains("startButton [button] text=\"Fire\"", run.Show("UIDocument"));
            // The definition is the second law's text.
            Assert.Contains("definitionLabel text=\"F=ma\"", run.Show("UIDocument"));
            // Equal and opposite impulses of 10: the pistol recoils at 5 m/s, the bullet leaves at 1000 m/s.
            run.Input("click startButton");
            // 10 / 2 = 5 back.
            Assert.Equal(new Vector3(-5, 0, 0), pistol.linearVelocity);
            // 10 / 0.01 = 1000 forward.
            Assert.Equal(new Vector3(1000, 0, 0), bullet.linearVelocity);
            // The flash plays.
            Assert.True(GameObject.Find("muzzleFlash").GetComponent<ParticleSystem>().isPlaying);
            // Fire stays off until Reset.
            Assert.Contains("startButton [button disabled] text=\"Fire\"", run.Show("UIDocument"));
            // Reset is pressed.
            run.Input("click resetButton");
            // The pistol is frozen again.
            Assert.Equal(RigidbodyConstraints.FreezeAll, pistol.constraints);
            // The third law takes the button over: its cars are put back, and the pistol fires no more.
            run.Input("click thirdLawButton", "click startButton");
            // The pistol keeps its old velocity, so it did not fire again.
            Assert.Equal(new Vector3(-5, 0, 0), pistol.linearVelocity);
            // The button is disabled for the third law.
            Assert.Contains("startButton [button disabled] text=\"Start\"", run.Show("UIDocument"));
            // Reset is pressed.
            run.Input("click resetButton");
            // car2 is back at x = 3.
            Assert.Contains("car2 pos=(3.00, 0.00, 0.00)", run.Show("thirdLawGO"));
            // The button offers Start again.
            Assert.Contains("startButton [button] text=\"Start\"", run.Show("UIDocument"));
            // The two laws raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Reset acts only on the demo that is shown, and is hidden for static friction.
        /// </summary>
        [Fact]
        public void FrictionSectionResetsOnlyTheShownDemo()
        {
            // The fluid-friction definition is "Drag".
            var run = RotationChapter("--add", "FrictionController@s9", "--field", "FrictionController.fluidFrictionDefinition=Drag");
            // Tab 10 opens s9.
            run.Input(Tab(10));
            // Static friction comes first, with nothing to reset.
            Assert.Equal(UnityEngine.UIElements.Visibility.Hidden, Element("resetButton").style.visibility.value);
            // Fluid friction is chosen.
            run.Input("click fluidFrictionButton");
            // Its definition is shown.
            Assert.Contains("definitionLabel text=\"Drag\"", run.Show("UIDocument"));
            // Reset becomes visible.
            Assert.Equal(UnityEngine.UIElements.Visibility.Visible, Element("resetButton").style.visibility.value);
            // The boat and the trolley have moved; Reset puts back the boat, the one shown.
            var boat = GameObject.Find("boat").transform;
            // The trolley's transform.
            var trolley = GameObject.Find("trolly").transform;
            // Both are moved to (4, 0, 0).
            boat.position = trolley.position = new Vector3(4, 0, 0);
            // Reset with fluid friction shown.
            run.Input("click resetButton");
            // The boat is back at the origin.
            Assert.Equal(Vector3.zero, boat.position);
            // The trolley is untouched.
            Assert.Equal(new Vector3(4, 0, 0), trolley.position);
            // Rolling friction, then Reset.
            run.Input("click rollingFrictionButton", "click resetButton");
            // The trolley is back.
            Assert.Equal(Vector3.zero, trolley.position);
            // Static friction again.
            run.Input("click staticFrictionButton");
            // Reset is hidden again.
            Assert.Equal(UnityEngine.UIElements.Visibility.Hidden, Element("resetButton").style.visibility.value);
            // The switches raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each other body has its own formula for I, and k = √(I / m).
        /// </summary>
        [Fact]
        public void MomentOfInertiaSectionGivesEachOtherBodyItsOwnFormula()
        {
            // The bodies' scalers give R = 5 (2R = 10 for the sphere and the shell), the rods and plate sides 5.
            var run = RotationChapter("--add", "MomentOfInertiaSectionController@s4");
            // Tab 5 opens s4.
            run.Input(Tab(5));
            // Body, mass, I and radius of gyration: ½mR², ¼mR² + ml²/12, ml²/12, ⅖m(2R)², ⅔m(2R)², ½mR², m(a² + b²)/12.
            foreach (var (body, mass, i, k) in new[] { (3, 2, "25.00", "3.54"), (4, 3, "25.00", "2.89"), (5, 4, "8.33", "1.44"), (6, 5, "200.00", "6.32"),
                (7, 6, "400.00", "8.16"), (8, 7, "87.50", "3.54"), (9, 8, "33.33", "2.04") })
            {
                // Each body's button, then its mass.
                run.Input("click moi" + body + "Button", "set m1Value " + mass);
                // Each body's controller's text is read.
                var shown = run.Show("momentOfInertia" + body + "Controller");
                // e.g. body 6: ⅖ × 5 × 10² = 200.00.
                Assert.Contains("iResultText text=\"= " + i + "\"", shown);
                // e.g. body 6: √(200 / 5) = 6.32.
                Assert.Contains("rResultText text=\"= " + k + "\"", shown);
            }
            // All seven bodies raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- The root simulations' last pieces ---

        [Fact]
        public void AverageSpeedBoardShowsTheGasAveragesTheSpeedGraphWorksOut()
        {
            // The pump, temperature and volume grips are each a DragPositionControl; the speed
            // graph updates every 0.1 s, and the board shows averages over each gas's particles.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "DragPositionControl@pump", "--field", "DragPositionControl@pump.dragOffsetMax=0,2,0", "--field", "DragPositionControl@pump.position=0,2,0",
                "--add", "PumpHandle@pump", "--field", "PumpHandle@pump.pumpPercentThreshold=0.5",
                "--add", "DragPositionControl@tempGrip", "--add", "TemperatureController", "--field", "TemperatureController.tempControl=tempGrip",
                "--add", "DragPositionControl@grip", "--add", "VolumeHandle", "--field", "VolumeHandle.handle=grip", "--field", "VolumeHandle.positionControl=grip",
                "--add", "UnityEngine.Rigidbody2D@heavyGas", "--add", "UnityEngine.CircleCollider2D@heavyGas", "--add", "GasItem@heavyGas",
                "--add", "GasProperties", "--field", "GasProperties.heavyGasItem=heavyGas", "--field", "GasProperties.gasHandle=pump",
                "--field", "GasProperties.temperatureController=TemperatureController", "--field", "GasProperties.volumeHandle=VolumeHandle",
                "--add", "SpeedGraphController", "--field", "SpeedGraphController.updateDelay=0.1", "--add", "ParticlesAverageSpeedController");
            // An empty box averages nothing over no particles.
            run.Input("frames 8");
            // 0 / 0 over no particles is NaN, printed as "NaN".
            Assert.Contains("heavyParticlesAvgText text=\"NaNms<sup>-1</sup>\"", run.Show("ParticlesAverageSpeedController"));
            // A pump stroke lets heavy gas in, at rest here (no physics pushes it): 0 over 46; still no light gas.
            run.Input("frames 14", "drag pump 0 -2000", "frames 8");
            // The board's text is read once.
            var board = run.Show("ParticlesAverageSpeedController");
            // Heavy particles at rest average 0.00.
            Assert.Contains("heavyParticlesAvgText text=\"0.00ms<sup>-1</sup>\"", board);
            // No light particles still gives NaN.
            Assert.Contains("lightParticlesAvgText text=\"NaNms<sup>-1</sup>\"", board);
            // Averaging raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The photon swings at its speed and takes the spectrum's colour; the energy curve is a
        /// Gaussian peaked at 3 E.
        /// </summary>
        [Fact]
        public void PhotonViewSwingsThePhotonAndColoursItWithTheSpectrumsWavelength()
        {
            // The spectrum starts at 450 nm, the photon swings at speed 2 and the graph has 8
            // points.
            var run = Run.Start("--add", "MeshRenderer@photon", "--add", "PhotonEnergyView", "--field", "PhotonEnergyView.photon=photon",
                "--field", "PhotonEnergyView.spectrum.startLambda=450", "--field", "PhotonEnergyView.photonSpeed=2", "--field", "PhotonEnergyView.graphPoints=8");
            // The photon object.
            var photon = GameObject.Find("photon");
            // 450 nm: no red, a fifth of the way from blue to cyan.
            run.Input("frames 29");
            // The 450 nm colour.
            Assert.Equal(new Color(0f, 0.2f, 1f), photon.GetComponent<Renderer>().material.color);
            // x = 5·sin(2t) after 30 frames (t = 0.5 s).
            Assert.Equal(5f * Mathf.Sin(1f), photon.transform.localPosition.x, 3);
            // The energy graph's line.
            var graph = GameObject.Find("energyGraph").GetComponent<LineRenderer>();
            // Eight points.
            Assert.Equal(8, graph.positionCount);
            // 450 nm carries 1239.84 / 450 = 2.755 eV: the curve peaks at 3 × 2.755 in its middle; its 4th of 8 points is 5/7 left of it.
            float u = -5f + 30f / 7f;
            // The points run from −5 to 5 in steps of 10 / 7.
            Assert.Equal(-5f, graph.GetPosition(0).x);
            // 3 × 2.755 × exp(−u² / 2) at point 3.
            Assert.Equal(3f * 1239.84f / 450f * Mathf.Exp(-0.5f * u * u), graph.GetPosition(3).y, 2);
            // The graph takes the photon's colour.
            Assert.Equal(new Color(0f, 0.2f, 1f), graph.startColor);

            // A press on the bar at 620 nm (its raycast, which the stand-in can't make), then one that a hidden view ignores.
            var spectrum = GameObject.Find("spectrum").GetComponent<SpectrumBarController>();
            // 620 nm is set on the spectrum.
            spectrum.SetWavelength(620);
            // The photon's green follows.
            Assert.Equal(25f / 65f, photon.GetComponent<Renderer>().material.color.g, 4);
            // The view is hidden.
            GameObject.Find("PhotonEnergyView").SetActive(false);
            // 450 nm is set while hidden.
            spectrum.SetWavelength(450);
            // The graph keeps the 620 nm green, so the hidden view ignored it.
            Assert.Equal(25f / 65f, graph.startColor.g, 4);
            // The changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The weight's potential energy is m g h with g = 9.8, recomputed when the mass changes
        /// even at rest.
        /// </summary>
        [Fact]
        public void HangingWeightShowsItsPotentialEnergyAlsoForAMassChangedAtRest()
        {
            // PhysicsLabController on its defaults.
            var run = Run.Start("--add", "PhysicsLabController");
            // The height is set to 1.5, and 200 frames let the weight ease there.
            run.Input("set heightSlider 1.5", "frames 200");
            // The starting mass is 1 kg: 1 × 9.8 × 1.499 = 14.69.
            Assert.Contains("text=\"Potential Energy = 14.69J\"", run.Show("infoText"));
            // 20 kg × 9.8 × the eased height (just under 1.5 m), with the weight already at rest.
            run.Input("set massSlider 20", "frames 1");
            // 20 × 9.8 × 1.4991 = 293.82.
            Assert.Contains("text=\"Potential Energy = 293.82J\"", run.Show("infoText"));
            // The changes raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The photon flies at 2 units a second and loses energy at the electron by the Compton
        /// relation.
        /// </summary>
        [Fact]
        public void PhotonFliesOnAndLosesComptonEnergyAtAnElectron()
        {
            // The electron is a trigger with the Electron tag.
            var run = Run.Start("--add", "MeshRenderer@photon", "--add", "PhotonScript@photon",
                "--add", "Rigidbody@electron", "--add", "BoxCollider@electron", "--add", "ElectronScript@electron", "--field", "ElectronScript@electron.tag=Electron");
            // The photon object.
            var photon = GameObject.Find("photon");
            // 2 units a second to the right, at full energy (blue).
            run.Input("frames 29");
            // 2 × 0.5 = 1.
            Assert.Equal(1f, photon.transform.position.x, 3);
            // Blue at full energy.
            Assert.Equal(Color.blue, photon.GetComponent<Renderer>().material.color);

            // The electron's trigger, as physics would report it: 100 keV at 45° leaves 100 / (1 + (100/511)(1 − cos 45°)) keV.
            photon.SendMessage("OnTriggerEnter", GameObject.Find("electron").GetComponent<Collider>());
            // The energy ratio after scattering at 45°, with 511 keV for the electron's rest
            // energy.
            float ratio = 1f / (1f + 100f / 511f * (1f - Mathf.Cos(Mathf.PI / 4)));
            // Blue is the ratio.
            Assert.Equal(ratio, photon.GetComponent<Renderer>().material.color.b, 4);
            // Red is the rest.
            Assert.Equal(1f - ratio, photon.GetComponent<Renderer>().material.color.r, 4);
            // Six frames after the scattering.
            run.Input("frames 6");
            // z = x − 1: the photon now flies at 45° from the hit at x = 1.
            Assert.Equal(photon.transform.position.x - 1f, photon.transform.position.z, 3);
            // The electron recoils along +x.
            Assert.True(GameObject.Find("electron").GetComponent<Rigidbody>().linearVelocity.x > 0);
            // The scattering raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }
            /// <summary>
            /// The indicator shows from the delayed play until the timeline stops.
            /// </summary>
            [Fact]
        public void TimelineControllerShowsItsIndicatorFromTheDelayedPlayUntilTheTimelineStops()
        {
            // delay 0.5; the play button calls TriggerPlayback.
            var run = Run.Start("--add", "PlayableDirectorController", "--field", "PlayableDirectorController.delay=0.5",
                "--add", "Button@PlayButton", "--field", "Button@PlayButton.onClick=PlayableDirectorController.TriggerPlayback");
            // The controller is fetched by type name.
            var controller = (PlayableDirectorController)run.Player.Added["PlayableDirectorController"];
            // The director is the controller's own.
            var director = controller.playableDirector;
            // One frame before the play.
            run.Input("frames 1");
            // The indicator is off before playing.
            Assert.False(controller.playIndicator.activeSelf);
            // The scene's play button; the timeline starts half a second later.
            run.Input("click PlayButton", "frames 19");
            // 20 frames, about 0.33 s: not yet playing.
            Assert.Equal(UnityEngine.Playables.PlayState.Paused, director.state);
            // 15 more, about 0.58 s in all.
            run.Input("frames 15");
            // Now playing.
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, director.state);
            // The indicator is on.
            Assert.True(controller.playIndicator.activeSelf);
            // The director is stopped directly.
            director.Stop();
            // The indicator goes off, so the controller follows the stop.
            Assert.False(controller.playIndicator.activeSelf);

            // A scene that left the director unassigned is told so.
            var unassigned = Run.Start("--add", "PlayableDirectorController", "--field", "PlayableDirectorController.playableDirector=null");
            // One frame for the check.
            unassigned.Input("frames 1");
            // The message appears in the run's output.
            Assert.Contains("Please assign the PlayableDirector and playIndicator in the Inspector.", unassigned.Output);
        }

        /// <summary>
        /// The arrows' lengths follow the launch speed's components, and the angle arc fills by the
        /// angle.
        /// </summary>
        [Fact]
        public void ProjectileArrowsFollowTheLaunchSpeedAndAngle()
        {
            // The projectile section on s6, its ball, graph, arrows and arc.
            var run = Chapter("PhysHscPart1Ch3UIDocManager", 11, "--add", "Section1Controller@s0",
                "--add", "Rigidbody@ball", "--add", "ProjectileBall@ball", "--add", "LineRenderer@graph", "--add", "ProjectileMotionGraph1Controller@graph",
                "--field", "ProjectileMotionGraph1Controller.ballPrefab=ball", "--add", "Section7Controller@s6", "--field", "Section7Controller.graph1ControllerGO=graph",
                "--field", "Section7Controller.projectileMotionGraph1Controller=graph", "--add", "Arrow@vXY", "--add", "Arrow@vX", "--add", "Arrow@vY", "--add", "Image@arc",
                "--add", "ProjectileVectorComponents", "--field", "ProjectileVectorComponents.parent=s6", "--field", "ProjectileVectorComponents.controller=graph",
                "--field", "ProjectileVectorComponents.vXY=vXY", "--field", "ProjectileVectorComponents.vX=vX", "--field", "ProjectileVectorComponents.vY=vY",
                "--field", "ProjectileVectorComponents.angleImage=arc");
            // 8 m/s at 60°: Vx = 4, Vy = 6.93; each body stretches to its speed and its head sits at 0.2 × that length.
            run.Input(Tab(7), "set vSlider 8", "set angleSlider 60");
            // Vx = 8 cos 60° = 4; its head at 0.2 × 4 = 0.8.
            Assert.Contains("head pos=(0.00, 0.00, 0.80)", run.Show("vX"));
            // Vy = 8 sin 60° = 6.93; its head at 1.39.
            Assert.Contains("head pos=(0.00, 0.00, 1.39)", run.Show("vY"));
            // The whole arrow is pitched up by 60°: its head at 1.6 along that direction.
            Assert.Contains("head pos=(0.00, 1.39, 0.80)", run.Show("vXY"));
            // The arc image.
            var arc = GameObject.Find("arc").GetComponent<UnityEngine.UI.Image>();
            // 60 / 90 / 4 = 0.1667 of the circle.
            Assert.Equal(60f / 90f / 4, arc.fillAmount, 4);
            // The arc is 200 by 200.
            Assert.Equal(new Vector2(200, 200), arc.rectTransform.sizeDelta);
            // Started, time moves on 0.1 s a frame: five frames later X = Vx t = 4 × 0.5.
            run.Input("click startCarButton", "frames 4");
            // 4 × 0.5 = 2.00.
            Assert.Contains("xInfoLabel text=\"X = 2.00m\"", run.Show("UIDocument"));
            // With g = 1 the ball is still up when time stops at the slider's 10 s, and stays where it is.
            run.Input("set gSlider 1", "frames 100");
            // 4 × 10 = 40.00.
            Assert.Contains("xInfoLabel text=\"X = 40.00m\"", run.Show("UIDocument"));
            // 6.928 × 10 − ½ × 1 × 10² = 19.28.
            Assert.Contains("yInfoLabel text=\"Y = 19.28m\"", run.Show("UIDocument"));
            // The flight raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Beta decay turns a neutron into a proton: Z rises by one and A stays.
        /// </summary>
        [Fact]
        public void BetaDecayTurnsANeutronOfTheNucleusIntoAProton()
        {
            // The argument list is built up in pieces.
            var args = new System.Collections.Generic.List<string>();
            // Each nucleon carries the vibration and squash the controller sets.
            foreach (var n in new[] { "proton", "neutron" })
                args.AddRange(new[] { "--add", "SphereVibration@" + n, "--add", "SquashAndStretch@" + n, "--add", "GenericGameObjectPool@" + n + "Pool", "--field", "GenericGameObjectPool@" + n + "Pool.prefab=" + n });
            // The generator takes nucleons from the two pools; the element loader's table is given
            // through its fields.
            args.AddRange(new[] { "--add", "NucleusGenerator@Nucleus", "--field", "NucleusGenerator.protonObjectPool=protonPool", "--field", "NucleusGenerator.neutronObjectPool=neutronPool",
                "--add", "Chemistry.ElementDataLoader", "--field", "ElementDataLoader.csvUrl=http://127.0.0.1:9/none" });
            // Uranium 92/146, thorium 90/144, neptunium 93/144.
            var elements = new[] { ("Uranium", 92, 146), ("Thorium", 90, 144), ("Neptunium", 93, 144) };
            // Each element is written into the loader's list.
            for (int i = 0; i < elements.Length; i++)
                args.AddRange(new[] { "--field", $"ElementDataLoader.elements[{i}].Name={elements[i].Item1}", "--field", $"ElementDataLoader.elements[{i}].ProtonNumber={elements[i].Item2}",
                    "--field", $"ElementDataLoader.elements[{i}].NeutronNumber={elements[i].Item3}" });
            // Uranium is the default element; the button calls BetaDecay.
            args.AddRange(new[] { "--add", "NaturalRadioactivity", "--field", "NaturalRadioactivity.defaultElement=Uranium", "--add", "RadioactivityController",
                "--field", "RadioactivityController.naturalRadioactivity=NaturalRadioactivity", "--field", "RadioactivityController.nucleusGenerator=Nucleus",
                "--add", "Button@BetaButton", "--field", "Button@BetaButton.onClick=RadioactivityController.BetaDecay" });
            // The run is started with the assembled list.
            var run = Run.Start(args.ToArray());
            // The nucleus generator.
            var nucleus = Object.FindObjectOfType<NucleusGenerator>();
            // 92 + 146 = 238 nucleons.
            Assert.Equal(238, nucleus.GetNucleons().Count);
            // Uranium-238 emits a beta particle: Z 92 to 93, A stays 238.
            run.Input("click BetaButton");
            // The controller's text is read once.
            var shown = run.Show("RadioactivityController");
            // Z = 93 is neptunium.
            Assert.Contains("elementTitleText text=\"Neptunium\"", shown);
            // 93 protons.
            Assert.Contains("elementProtonsText text=\"93\"", shown);
            // Still 238 nucleons.
            Assert.Equal(238, nucleus.GetNucleons().Count);
            // The decay raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each ray flies at its own speed and stops only at an absorber it cannot pass.
        /// </summary>
        [Fact]
        public void RaysFlyAtTheirOwnSpeedAndStopOnlyAtTheAbsorbersTheyCannotPass()
        {
            // Ray templates under Templates, a pool for each, and buttons that call the decay
            // methods.
            var run = Run.Start("--add", "RadioactiveRay@Templates/alphaRay", "--field", "RadioactiveRay@Templates/alphaRay.rayType=Alpha",
                "--add", "RadioactiveRay@Templates/gammaRay", "--field", "RadioactiveRay@Templates/gammaRay.rayType=Gamma",
                "--add", "GenericGameObjectPool@alphaPool", "--field", "GenericGameObjectPool@alphaPool.prefab=alphaRay",
                "--add", "GenericGameObjectPool@gammaPool", "--field", "GenericGameObjectPool@gammaPool.prefab=gammaRay",
                "--add", "TypesOfRadioActiveRay", "--field", "TypesOfRadioActiveRay.alphaPool=alphaPool", "--field", "TypesOfRadioActiveRay.gammaPool=gammaPool",
                "--add", "Button@AlphaButton", "--field", "Button@AlphaButton.onClick=TypesOfRadioActiveRay.AlphaDecay",
                "--add", "Button@GammaButton", "--field", "Button@GammaButton.onClick=TypesOfRadioActiveRay.GammaDecay");
            // The templates are switched off so only the pooled rays move.
            GameObject.Find("Templates").SetActive(false);
            // The scene's alpha and gamma buttons: each ray leaves the emission point along its forward axis.
            run.Input("click AlphaButton", "click GammaButton", "frames 4");
            // The alpha ray is the pool's first child.
            var alpha = GameObject.Find("alphaPool").transform.GetChild(0).gameObject;
            // The gamma ray likewise.
            var gamma = GameObject.Find("gammaPool").transform.GetChild(0).gameObject;
            // Alpha moves 10 units a second, straight on.
            Assert.Equal(new Vector3(0, 0, 1), alpha.transform.position);
            // Gamma is past 1.6: faster than alpha.
            Assert.True(gamma.transform.position.z > 1.6f);

            // Paper in their way, as physics would report it: it stops the alpha ray (back to its pool) and not the gamma ray.
            var paper = new GameObject("Paper").AddComponent<BoxCollider>();
            // Paper.
            paper.gameObject.AddComponent<AbsorberBlock>().materialType = AbsorberMaterial.Paper;
            // Alpha hits the paper.
            alpha.SendMessage("OnTriggerEnter", paper);
            // Gamma hits the paper.
            gamma.SendMessage("OnTriggerEnter", paper);
            // Alpha is back in its pool, switched off.
            Assert.False(alpha.activeSelf);
            // Gamma passes.
            Assert.True(gamma.activeSelf);
            // Lead.
            var lead = new GameObject("Lead").AddComponent<BoxCollider>();
            // The lead block's material.
            lead.gameObject.AddComponent<AbsorberBlock>().materialType = AbsorberMaterial.Lead;
            // Gamma hits the lead.
            gamma.SendMessage("OnTriggerEnter", lead);
            // Gamma is stopped.
            Assert.False(gamma.activeSelf);
            // The rays raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The calculator works out the crossing from its fields each time OnValidate runs.
        /// </summary>
        [Fact]
        public void RiverCrossingWorksOutTheCrossingFromTheInspectorsValues()
        {
            // Aimed 120° from downstream.
            var run = Run.Start("--add", "RiverCrossingCalculator", "--field", "RiverCrossingCalculator.angleDegrees=120");
            // The component, by type name.
            var calculator = run.Player.Added["RiverCrossingCalculator"];
            // Result reads a private float by name.
            float Result(string name) => (float)typeof(RiverCrossingCalculator).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(calculator);
            // The editor validates the values it loads: 5 m/s aimed 120° from downstream on a 2 m/s river 100 m wide.
            calculator.SendMessage("OnValidate");
            // 5 × sin 120° = 4.33.
            Assert.Equal(5f * Mathf.Sin(120 * Mathf.Deg2Rad), Result("effectiveAcrossSpeed"), 4);
            // 2 + 5 × cos 120° = 2 − 2.5 = −0.5.
            Assert.Equal(-0.5f, Result("downstreamSpeed"), 4);
            // 100 / 4.33 = 23.09 s.
            Assert.Equal(100f / Result("effectiveAcrossSpeed"), Result("crossingTime"), 4);
            // −0.5 × 23.09 = −11.55 m.
            Assert.Equal(-0.5f * Result("crossingTime"), Result("driftDistance"), 3);
            // √(0.25 + 18.75) = √19 = 4.36.
            Assert.Equal(Mathf.Sqrt(0.25f + 18.75f), Result("resultantSpeed"), 4);
            // Aimed along the bank the boat never crosses.
            ((RiverCrossingCalculator)calculator).angleDegrees = 0;
            // Recomputed at 0°.
            calculator.SendMessage("OnValidate");
            // Across speed 0: 100 / 0 = +∞.
            Assert.Equal(float.PositiveInfinity, Result("crossingTime"));
            // 7 × ∞ = +∞.
            Assert.Equal(float.PositiveInfinity, Result("driftDistance"));
            // The recomputation raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Each hit heats the rod, up to ten hits; it stretches only while the hammer runs.
        /// </summary>
        [Fact]
        public void HammeredRodHeatsWithEachHitAndStretchesOnlyWhileHammering()
        {
            // Section 2 with its hammer, plus the rod's heat controller, its base rod and overlay.
            var run = CurrentChapterSection(2, "a,b,c,d,e", "--add", "Animator@Hammer", "--add", "Sec3MechanicalEquivalentofHeatController@s2",
                "--field", "Sec3MechanicalEquivalentofHeatController.hammer=Hammer", "--add", "MeshRenderer@rod", "--add", "MeshRenderer@overlay",
                "--add", "RodHeatController", "--field", "RodHeatController.parentController=s2", "--field", "RodHeatController.baseRod=rod",
                "--field", "RodHeatController.heatOverlay=overlay");
            // The heat controller, by type name.
            var rod = (RodHeatController)run.Player.Added["RodHeatController"];
            // The overlay's transform.
            var overlay = GameObject.Find("overlay").transform;
            // Four hits of ten (the hammer animation's events) heat it to 0.4; not hammering, it keeps its shape.
            for (int i = 0; i < 4; i++) rod.TriggerHit();
            run.Input("frames 1");
            // Not hammering, the overlay keeps its shape.
            Assert.Equal(Vector3.one, overlay.localScale);
            // The rod's colour has moved part of the way from cold to red-hot.
            Assert.Equal(Color.Lerp(rod.coldColor, rod.redHot, 0.1f), GameObject.Find("rod").GetComponent<Renderer>().material.color);
            // Hammering: x grows by 0.4 × 0.4, y shrinks by 0.12 of that, and it shifts by half the growth.
            run.Input("click uiButtons_Pooled_0/button");
            // 1 + 0.4 × 0.4 = 1.16.
            Assert.Equal(1.16f, overlay.localScale.x, 4);
            // 1 − 0.16 × 0.12 = 0.9808.
            Assert.Equal(1f - 0.16f * 0.12f, overlay.localScale.y, 4);
            // 0.16 / 2 = 0.08.
            Assert.Equal(0.08f, overlay.localPosition.x, 4);
            // Past ten hits the heat stays at its maximum.
            for (int i = 0; i < 8; i++) rod.TriggerHit();
            // One frame to apply the heat.
            run.Input("frames 1");
            // 1 + 1 × 0.4 = 1.4.
            Assert.Equal(1.4f, overlay.localScale.x, 4);
            // The hits and hammering raised no exception.
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
