/*
 * Builds one scene per test and checks what the scene's scripts do to it. Each test calls
 * Run.Start with "--add" and "--field" arguments, where "Type@path" names the object a component
 * goes on. It then drives the scene with run.Input commands such as set, type, click, hold, drag,
 * key and frames. Results are read back from run.Show text, from components found through Unity's
 * object lookup, or from run.Player.Added. Position turns the shown "pos=(x, y, z)" into floats
 * for the tests that check places. The read-only GraphLabels and MainCamera arrays are argument
 * lists that several tests concatenate into their own.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Part 13 (root I-O): the stand-alone simulations of the root files I* to O*.
    public class RootIOTests
    {
        /// <summary>
        /// Takes the first "pos=(x, y, z)" triple in a component's shown text and returns its three
        /// numbers in order, so a test can compare a place with a float array or index one axis.
        /// </summary>
        static float[] Position(string shown)
        {
            // The character class takes only minus signs, digits and dots, and the pattern wants a
            // comma and exactly one space between parts. A value in exponent form or with other
            // spacing does not match.
            var m = Regex.Match(shown, @"pos=\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
            // Groups 1 to 3 are the three captures, and the invariant culture keeps '.' as the
            // decimal point whatever the machine's locale. If nothing matched, the groups are
            // empty and float.Parse throws a FormatException, which fails the calling test. For
            // example, "pos=(4.95, 2, 0)" gives {4.95, 2, 0}.
            return new[] { 1, 2, 3 }.Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The asserts fit A on with B off after the first click (AND 0, XOR 1, NOT A 0) and both
        /// inputs on after the second (AND 1, XNOR 1, NOR 0). The label texts must match exactly,
        /// including the padding spaces after the gate names.
        /// </summary>
        [Fact]
        public void LogicGatesFollowTheTwoInputs()
        {
            var run = Run.Start("--add", "LogicGateVisualizer");
            run.Input("click inputA");
            Assert.Contains("text=\"AND  = 0\"", run.Show("andText"));
            Assert.Contains("text=\"XOR  = 1\"", run.Show("xorText"));
            Assert.Contains("text=\"NOT A = 0\"", run.Show("notText"));

            run.Input("click inputB");
            Assert.Contains("text=\"AND  = 1\"", run.Show("andText"));
            Assert.Contains("text=\"XNOR = 1\"", run.Show("xnorText"));
            Assert.Contains("text=\"NOR  = 0\"", run.Show("norText"));
            // The run's ScriptExceptions count must stay zero, so a handler that threw along the
            // way fails the test even when every label came out right.
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Pressure is ρ g h with the starting density of 1000 and g = 9.81, so 1000 × 9.81 × 2 =
        /// 19620 Pa. With the cylinder, width 2 gives r = 1 and A = π ≈ 3.1416 m². The typed
        /// density gives P = 1200 × 9.81 × 2 = 23544 Pa, and F = P A = 23544 × 3.14159 ≈ 73965.66
        /// N.
        /// </summary>
        [Fact]
        public void LiquidPressureLabWorksOutPressureAreaAndForce()
        {
            var run = Run.Start("--add", "LiquidPressure");
            run.Input("set sliderLiquidHeight 2");
            // These are verbatim strings, so each TeX command in the expected text carries two
            // backslashes, and the shown panel text must carry both.
            Assert.Contains(@"P = 1000 \\times 9.81 \\times 2", run.Show("texPanelPart2"));
            Assert.Contains(@"P = 19620 \\text{ Pa}", run.Show("texPanelPart2"));

            // A cylinder 2 m across: A = π r², with the typed density.
            run.Input("click btnCyl", "set sliderWidth 2", "type inputDensity 1200");
            Assert.Contains(@"A = 3.1416 \\text{ m}^2", run.Show("texPanelPart1"));
            Assert.Contains(@"F = 73965.66 \\text{ N}", run.Show("texPanelPart2"));
            // The 3D label rounds the same area to two decimals. Because this is an ordinary
            // string, "\\n" asks for a backslash followed by n in the shown text.
            Assert.Contains("text=\"Area (A)\\n3.14 m²\"", run.Show("area3DText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LiquidPressureKeepsTheLiquidInsideTheJarAndIgnoresText()
        {
            var run = Run.Start("--add", "LiquidPressure");
            // 9 m is clamped to the slider's 5 m, then to the 3 m jar.
            run.Input("type inputLiquidHeight 9");
            // At the 3 m jar height the pressure is 1000 × 9.81 × 3 = 29430 Pa, not the 49050 Pa
            // that 5 m would give.
            Assert.Contains(@"P = 29430 \\text{ Pa}", run.Show("texPanelPart2"));
            // The slider still reports its own 5 m maximum, so the slider value and the liquid
            // height used for the pressure differ here.
            Assert.Contains("[slider 5 of 0..5]", run.Show("sliderLiquidHeight"));

            // Text that is not a number changes nothing, so the pressure stays at the 29430 Pa
            // from the clamped height.
            run.Input("type inputLiquidHeight abc");
            Assert.Contains(@"P = 29430 \\text{ Pa}", run.Show("texPanelPart2"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LiquidPressureSim1SolvesWhenTheSlidersMove()
        {
            // The dropdown's options are P, h and rho in that order, so index 1 solves for height
            // and index 2 for density. The EventTrigger on btnDrain sends PointerDown and
            // PointerUp to the two drain handlers, so "hold" presses the button and later releases
            // it.
            var run = Run.Start("--add", "LiquidPressureSim1", "--field", "LiquidPressureSim1.calcModeDropdown.options=P,h,rho", "--add", "EventTrigger@btnDrain",
                "--field", "EventTrigger@btnDrain.triggers[0].eventID=PointerDown", "--field", "EventTrigger@btnDrain.triggers[0].callback=LiquidPressureSim1.OnDrainPointerDown",
                "--field", "EventTrigger@btnDrain.triggers[1].eventID=PointerUp", "--field", "EventTrigger@btnDrain.triggers[1].callback=LiquidPressureSim1.OnDrainPointerUp");
            run.Input("set sliderDensity 1200", "set sliderLiquidHeight 2");
            // 1200 × 9.81 × 2 = 23544 Pa, and the stats line writes the height with two decimals.
            Assert.Contains("text=\"Pressure = 23544 Pa\"", run.Show("resultText"));
            Assert.Contains("Density: 1200 | Height: 2.00m", run.Show("statsText"));

            // Holding the drain button half a second lowers the liquid 0.4 m, at 0.8 m/s.
            run.Input("hold btnDrain 0.5");
            // At 1.60 m, 1200 × 9.81 × 1.6 = 18835.2, which is shown as whole pascals. The height
            // field is rewritten with the drained height.
            Assert.Contains("text=\"Pressure = 18835 Pa\"", run.Show("resultText"));
            Assert.Contains("[input \"1.60\"]", run.Show("inputLiquidHeight"));

            // A typed height past the 3 m jar fills it to the brim.
            run.Input("type inputLiquidHeight 7");
            // At the 3 m brim, 1200 × 9.81 × 3 = 35316 Pa.
            Assert.Contains("text=\"Pressure = 35316 Pa\"", run.Show("resultText"));

            // Solving for density, then for height, from the 35316 Pa: a new height or density re-solves the other.
            run.Input("set calcModeDropdown 2", "set sliderLiquidHeight 2");
            // With the pressure held at 35316 Pa and a height of 2 m, ρ = 35316 / (9.81 × 2) =
            // 1800 kg/m³.
            Assert.Contains("text=\"Density = 1800 kg/m³\"", run.Show("resultText"));
            run.Input("set calcModeDropdown 1", "set sliderDensity 2000");
            // With a density of 2000, h = 35316 / (9.81 × 2000) = 1.80 m.
            Assert.Contains("text=\"Height = 1.80 m\"", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// In this lab the jar's height slider caps the liquid slider. The 2 m of liquid is above
        /// the new 1.5 m limit, so it drops to 1.5 m, and 1200 × 9.81 × 1.5 = 17658 Pa.
        /// </summary>
        [Fact]
        public void LiquidPressureSim2SolvesAndFollowsTheJarHeight()
        {
            var run = Run.Start("--add", "LiquidPressureSim2");
            run.Input("set sliderDensity 1200", "set sliderLiquidHeight 2");
            Assert.Contains("text=\"Pressure = 23544 Pa\"", run.Show("resultText"));

            // Lowering the jar to 1.5 m lowers the liquid slider's limit and the liquid with it.
            run.Input("set sliderHeight 1.5");
            Assert.Contains("[slider 1.5 of 0..1.5]", run.Show("sliderLiquidHeight"));
            Assert.Contains("text=\"Pressure = 17658 Pa\"", run.Show("resultText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Area is π r². A radius of 0.5 gives 0.785 m², shown to one decimal as 0.8. The radius of
        /// 9 is held at 2, giving 4π ≈ 12.566 m², shown as 12.6.
        /// </summary>
        [Fact]
        public void PascalPressAreasFollowTheTypedRadii()
        {
            var run = Run.Start("--add", "InteractivePascalSim");
            run.Input("type inputR1 0.5", "frames 1");
            Assert.Contains("Area1: 0.8m²", run.Show("txtInfoLeft"));

            // Past the 2 m maximum the radius is clamped; text that is no number gets the slider's value back.
            run.Input("type inputR2 9", "frames 1");
            Assert.Contains("[input \"2.0\"]", run.Show("inputR2"));
            Assert.Contains("Area2: 12.6m²", run.Show("txtInfoRight"));
            run.Input("type inputMass1 heavy");
            // "heavy" is not a number, so the field is rewritten with the mass slider's current
            // value of 100.
            Assert.Contains("[input \"100\"]", run.Show("inputMass1"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// 50 °C lies between the 0 and 100 boundaries, so the state is Liquid. At 1/60 s a frame,
        /// 40 frames is about 0.67 s, enough for the half-second glide. It ends at 115, which is
        /// inside the slider's −25 to 125 range and in the gas band.
        /// </summary>
        [Fact]
        public void MoleculeStatesFollowTheTemperature()
        {
            var run = Run.Start("--add", "MoleculeStateSim");
            run.Input("set tempSlider 50");
            Assert.Contains("text=\"Liquid\"", run.Show("stateText"));
            Assert.Contains("text=\"50°C\"", run.Show("tempText"));

            // The button glides to the gas temperature over half a second.
            run.Input("click btnGas", "frames 40");
            Assert.Contains("text=\"Gas\"", run.Show("stateText"));
            Assert.Contains("[slider 115 of -25..125]", run.Show("tempSlider"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The boundaries are inclusive on their upper side. −1 is Solid, 0 already counts as
        /// Liquid, 99 is still Liquid and 100 already counts as Gas.
        /// </summary>
        [Fact]
        public void MoleculePhaseChangesAtZeroAndAHundredDegrees()
        {
            var run = Run.Start("--add", "MoleculeStateSim");
            run.Input("set tempSlider -1");
            Assert.Contains("text=\"Solid\"", run.Show("stateText"));
            run.Input("set tempSlider 0");
            Assert.Contains("text=\"Liquid\"", run.Show("stateText"));
            run.Input("set tempSlider 99");
            Assert.Contains("text=\"Liquid\"", run.Show("stateText"));
            run.Input("set tempSlider 100");
            Assert.Contains("text=\"Gas\"", run.Show("stateText"));
        }

        /// <summary>
        /// Both stones are launched at 300 at 30°, and nine frames pass before the check. For the
        /// space stone, y / x equals tan 30° ≈ 0.577 to two decimals, so its path is a straight
        /// line from its start at the origin. The ground stone has the same x to one decimal but a
        /// lower y, because only it is pulled down.
        /// </summary>
        [Fact]
        public void InertiaSpaceStoneKeepsItsLineWhileTheGroundStoneFalls()
        {
            var run = Run.Start("--add", "Inertia");
            run.Input("set speedSlider 300", "set angleSlider 30", "click playButton", "frames 9");

            var space = Position(run.Show("spaceStone"));
            var ground = Position(run.Show("groundStone"));
            // Straight along the launch angle, and the same horizontal speed for both.
            Assert.Equal(System.MathF.Tan(30 * System.MathF.PI / 180), space[1] / space[0], 2);
            Assert.Equal(space[0], ground[0], 1);
            Assert.True(ground[1] < space[1]);

            // The ground stone stops 30 units above its 100-unit panel's bottom edge; the space
            // stone leaves the panel on the right and comes back in on the left, still climbing.
            run.Input("frames 60");
            // After 60 more frames the ground stone rests at y = −20. That is −50, the bottom of a
            // panel centred on zero, plus the 30 units above it.
            Assert.Equal(-20f, Position(run.Show("groundStone"))[1], 2);
            space = Position(run.Show("spaceStone"));
            // A small x together with a y above 100 means the space stone wrapped sideways but
            // kept rising.
            Assert.True(space[0] < 50f && space[1] > 100f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// The countdown starts at 10 s. After play, 60 frames (about one second) bring it to 9 s,
        /// and the timeline slider has moved off 0.
        /// </summary>
        [Fact]
        public void OxidationTimelineCountsDownWhilePlaying()
        {
            var run = Run.Start("--add", "OxidationReductionSimulation");
            Assert.Contains("text=\"10s\"", run.Show("countdownText"));
            run.Input("click playButton", "frames 60");
            Assert.Contains("text=\"9s\"", run.Show("countdownText"));
            Assert.DoesNotContain("[slider 0 of", run.Show("timelineSlider"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// f = R / 2, so 0.5 / 2 = 0.25 cm. The two lines of the math text are joined by an escaped
        /// newline in the expected string.
        /// </summary>
        [Fact]
        public void CurvedMirrorFocusIsHalfTheRadius()
        {
            var run = Run.Start("--add", "Module3_Curvature");
            run.Input("set sliderRadius 0.5");
            Assert.Contains("text=\"Radius (R) = 0.5cm\\nFocus (f) = R / 2 = 0.25cm\"", run.Show("mathText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThrownBallKineticEnergyFollowsTheTypedMass()
        {
            // Each input and slider sits in its row, which the lab hides with it.
            var args = new System.Collections.Generic.List<string> { "--add", "KineticEnergyLab" };
            // The letters in "MUVTH" each name a row. Every lab field is pointed at the input and
            // slider that sit under rowX in the scene.
            foreach (var x in "MUVTH")
                args.AddRange(new[] { "--field", $"KineticEnergyLab.input{x}=row{x}/input{x}", "--field", $"KineticEnergyLab.slider{x}=row{x}/slider{x}" });
            var run = Run.Start(args.ToArray());
            // The starting energy is 1536.64 J. That equals ½ m v² with m = 2 and v = 39.2, since
            // 39.2² = 1536.64.
            Assert.Contains("{1536.64}", run.Show("eq1ResultTxt"));

            run.Input("type inputM 4", "click simulateButton", "frames 160");
            // A mass of 4 doubles the energy: ½ × 4 × 39.2² = 3073.28 J. The velocity label still
            // reads 39.2, so only the mass changed.
            Assert.Contains("{3073.28}", run.Show("eq1ResultTxt"));
            Assert.Contains("text=\"E_k = 3073.28 J\"", run.Show("ekLabel"));
            Assert.Contains("text=\"v = 39.2 m/s\"", run.Show("velocityLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Both buttons act on one shared visibility for both labels. The first click hides nameTag
        /// and unitTag together, and the submenu's click brings them back. Show() with no name
        /// returns the whole scene's text.
        /// </summary>
        [Fact]
        public void LabelButtonsHideAndShowTheLabelsTogether()
        {
            var run = Run.Start("--add", "LabelButtonController", "--field", "LabelButtonController.labels=nameTag,unitTag");
            Assert.Contains("nameTag", run.Show());

            run.Input("click labelButton");
            Assert.DoesNotContain("nameTag", run.Show());
            Assert.DoesNotContain("unitTag", run.Show());

            // The submenu's button shares the toggle.
            run.Input("click subMenuLabelBtn");
            Assert.Contains("unitTag", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OpticsLabOpensOnItsFirstTopicAlone()
        {
            // Of the four module roots given, only the first is on at the start, and the welcome
            // text names topic 1. The curvature root is not checked.
            var run = Run.Start("--add", "OpticsManager", "--field", "OpticsManager.moduleRoots=shadows,reflection,curvature,rays");
            var shown = run.Show();
            Assert.Contains("shadows", shown);
            Assert.DoesNotContain("reflection", shown);
            Assert.DoesNotContain("rays", shown);
            Assert.Contains("text=\"Topic 1: Rectilinear Propagation (Shadows)\"", run.Show("welcomeText"));
        }

        /// <summary>
        /// Isobars share the mass number A, and N = A − Z. Cl-40 has 40 − 17 = 23 neutrons and K-40
        /// has 40 − 19 = 21. The reference sits at slider 1 of 0..2, between those two.
        /// </summary>
        [Fact]
        public void IsobarsShareTheReferencesMassNumber()
        {
            var run = Run.Start("--add", "IsobarDemoController");
            run.Input("set referenceDropdown 17");
            Assert.Contains("A = 40", run.Show("fixedALabel"));
            Assert.Contains("[slider 1 of 0..2]", run.Show("isobarSlider"));

            run.Input("set isobarSlider 0");
            Assert.Contains("text=\"Isobar: Cl-40   (Z=17, N=23)\"", run.Show("simulationLabel"));
            run.Input("set isobarSlider 2");
            Assert.Contains("text=\"Isobar: K-40   (Z=19, N=21)\"", run.Show("simulationLabel"));

            // Hydrogen-1 has no isobar in the band: the slider holds one choice, itself.
            run.Input("set referenceDropdown 0");
            // With no other choice, the slider's range shrinks to the single index 0 and the label
            // shows the reference itself.
            Assert.Contains("[slider 0 of 0..0]", run.Show("isobarSlider"));
            Assert.Contains("Isobar: H-1", run.Show("simulationLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Isotones share N = 22, and the slider steps Z up by one from 16. Index 0 is Z = 16 with
        /// A = 16 + 22 = 38. Index 5 is Z = 21 with A = 21 + 22 = 43.
        /// </summary>
        [Fact]
        public void IsotonesShareTheReferencesNeutronCount()
        {
            var run = Run.Start("--add", "IsotoneDemoController");
            run.Input("set referenceDropdown 17");
            Assert.Contains("N = 22", run.Show("fixedNLabel"));

            run.Input("set isotoneSlider 0");
            Assert.Contains("text=\"Isotone: S-38   (Z=16, N=22)\"", run.Show("simulationLabel"));
            run.Input("set isotoneSlider 5");
            Assert.Contains("text=\"Isotone: Sc-43   (Z=21, N=22)\"", run.Show("simulationLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void InclineHoldsTheBlockWhileFrictionCanMatchTheSlope()
        {
            var run = Run.Start("--add", "InclineStaticSim");
            run.Input("type inputMass 10", "type inputAngle 30", "type inputMu 0.5");
            // R = m g cos 30° = 10 × 9.81 × 0.866 ≈ 84.96, shown as 85.0. Fs(max) = μ R = 0.5 ×
            // 84.96 ≈ 42.48, shown as 42.5.
            Assert.Contains("text=\"R = mg cos(30°) = 85.0N\"", run.Show("formulaText"));
            Assert.Contains("R: 85.0N | Fs(max): 42.5N", run.Show("liveStatsText"));
            // tan 30° = 0.577 is past μ = 0.5, and short of μ = 0.6.
            Assert.Contains("Status: SLIPPING!", run.Show("feedbackText"));
            run.Input("type inputMu 0.6");
            Assert.Contains("Status: STABLE", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    

        // --- Neuron: the submenu shows one subsection at a time and replays the timeline ---

        [Fact]
        public void NeuronSubmenuShowsOneSubsectionAtATime()
        {
            // NuronSubSections sits on the director's object and gets the submenu and subsections
            // n1 and n2, which appear under the director. A click on b2 or b1 shows its own
            // subsection and hides the other one. A name missing from the director's shown text is
            // taken to mean that subsection is hidden.
            var run = Run.Start("--add", "Submenu", "--field", "Submenu.m_Buttons=b1,b2",
                "--add", "UnityEngine.Playables.PlayableDirector", "--add", "NuronSubSections@PlayableDirector",
                "--field", "NuronSubSections.m_Submenu=Submenu", "--field", "NuronSubSections.m_SubsectionsTransforms=n1,n2");
            run.Input("click b2");
            Assert.DoesNotContain("n1", run.Show("PlayableDirector"));
            run.Input("click b1");
            Assert.Contains("n1", run.Show("PlayableDirector"));
            Assert.DoesNotContain("n2", run.Show("PlayableDirector"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Motion item: a click swaps its two objects and turns the camera to perspective ---

        [Fact]
        public void MotionItemClickSwapsItsObjectsAndLeavesOrthographic()
        {
            // The item runs with no uiManager. The test then makes its own MainCamera-tagged
            // camera and sets it to orthographic, so a single click can be seen to switch it.
            var run = Run.Start("--add", "MotionItem", "--field", "MotionItem.uiManager=null");
            var camera = new UnityEngine.GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<UnityEngine.Camera>();
            camera.orthographic = true;
            run.Input("click MotionItem");
            Assert.False(camera.orthographic);
            // The click turns the two named children the other way round: itemToActivate appears
            // and itemToDeactivate is gone.
            Assert.Contains("itemToActivate", run.Show("MotionItem"));
            Assert.DoesNotContain("itemToDeactivate", run.Show("MotionItem"));
        }

        // --- Label toggles: the handler registered at start hides and shows a label with its arrows ---

        [Fact]
        public void LabelToggleRequestsHideAndShowTheLabel()
        {
            var run = Run.Start("--add", "LabelArrowIndicator");
            var label = UnityEngine.GameObject.Find("LabelArrowIndicator");
            // The toggle request is sent straight through LabelToggleEvents with the label's own
            // object. Hiding is checked at once, while showing is only checked after two frames
            // have passed.
            LabelToggleEvents.RequestToggle(label, false);
            Assert.False(label.activeSelf);
            LabelToggleEvents.RequestToggle(label, true);
            run.Input("frames 2");
            Assert.True(label.activeSelf);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Material transparency: the section's renderers fade out over a second and back in to opaque ---

        [Fact]
        public void MaterialTransparencyFadesTheRenderersOutAndBackIn()
        {
            var run = Run.Start("--add", "MatarialTransparentController", "--field", "MatarialTransparentController.m_MeshRenders=body");
            var fader = UnityEngine.Object.FindObjectOfType<MatarialTransparentController>();
            // The fade is checked on the first material of body's renderer, which is the renderer
            // given in m_MeshRenders.
            var material = UnityEngine.GameObject.Find("body").GetComponent<UnityEngine.Renderer>().materials[0];

            // As the section's buttons call it.
            fader.DeactivatedMeshRenderer();
            run.Input("frames 70");
            // 70 frames is about 1.17 s, past the one-second fade. Alpha is 0 and the render queue
            // is 3000, Unity's Transparent queue.
            Assert.Equal(0f, material.color.a, 3);
            Assert.Equal(3000, material.renderQueue);

            fader.ActivatedMeshRenderer();
            run.Input("frames 70");
            Assert.Equal(1f, material.color.a, 3);
            // After the fade back in, alpha is 1 and the queue is 2000, Unity's opaque Geometry
            // queue.
            Assert.Equal(2000, material.renderQueue);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The optics modules: the scene gives each ray line its three points.
        [Fact]
        public void ShadowOfTheObstacleGrowsOnTheWallAsTheRaysFromTheTorchSay()
        {
            // The obstacle is centred at y = 1 and scaled to 2 high, so it spans y 0 to 2 between
            // the light at x = −5 and the wall at x = 5.
            var run = Run.Start("--add", "Module1_Shadows", "--field", "Module1_Shadows.rayTop.positionCount=3", "--field", "Module1_Shadows.rayBottom.positionCount=3",
                "--field", "Module1_Shadows.lightSource.position=-5,0,0", "--field", "Module1_Shadows.obstacle.position=0,1,0",
                "--field", "Module1_Shadows.obstacle.localScale=1,2,1", "--field", "Module1_Shadows.screenWall.position=5,0,0");
            run.Input("frames 1");
            // Rays from (-5,0) past (0,0) and (0,2) reach the wall at y 0 and 4: the shadow sits at 2, 4 high.
            Assert.Equal(new[] { 4.95f, 2f, 0f }, Position(run.Show("shadowSprite")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ReflectionShowsEqualAnglesForTheSliderAngle()
        {
            // The raised maxValue of 80 keeps the 35° angle inside the slider's range. Incidence
            // and reflection are both written to one decimal.
            var run = Run.Start("--add", "Module2_Reflection", "--field", "Module2_Reflection.laserLine.positionCount=3", "--field", "Module2_Reflection.angleSlider.maxValue=80");
            run.Input("set angleSlider 35");
            Assert.Contains("Angle i = 35.0°\\nAngle r = 35.0°", run.Show("angleText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RayDiagramSolvesTheMirrorEquationForConcaveAndConvexMirrors()
        {
            // The mirror type options are Concave and Convex, and the later "set mirrorType
            // Convex" picks Convex by its name. With f = 2 and u = 6, 1/v = 1/2 − 1/6 = 1/3, so
            // |v| = 3. The real image in front is shown as −3.00.
            var run = Run.Start("--add", "Module4_RayDiagram", "--field", "Module4_RayDiagram.rayParallel.positionCount=3", "--field", "Module4_RayDiagram.rayFocus.positionCount=3",
                "--field", "Module4_RayDiagram.rayCenter.positionCount=3", "--field", "Module4_RayDiagram.mirrorType.options=Concave,Convex");
            run.Input("set sliderFocalLen 2", "set sliderObjectDist 6");
            Assert.Contains("v = -3.00 cm", run.Show("formulaDisplay"));
            Assert.Contains("Real & Inverted, Diminished", run.Show("propertiesText"));
            // The image arrow stands at x = −3 and reaches y = −0.5, matching a magnification of
            // −v/u = −0.5: half size and upside down.
            Assert.Equal(new[] { -3f, -0.5f, 0f }, Position(run.Show("imageArrow")));

            // Inside the focus of a concave mirror: a virtual, magnified image behind it.
            run.Input("set sliderObjectDist 1.5");
            // With u = 1.5, 1/v = 1/2 − 1/1.5 = −1/6, so |v| = 6. The virtual image behind the
            // mirror is shown with a plus sign, magnified 6 / 1.5 = 4 times.
            Assert.Contains("v = 6.00 cm", run.Show("formulaDisplay"));
            Assert.Contains("Virtual & Erect, Magnified", run.Show("propertiesText"));

            run.Input("set mirrorType Convex", "set sliderObjectDist 6");
            // A convex mirror has f = −2, so 1/v = −1/2 − 1/6 = −2/3 and |v| = 1.5. The image is
            // virtual and 1.5 / 6 = 0.25 of the object's size.
            Assert.Contains("v = 1.50 cm", run.Show("formulaDisplay"));
            Assert.Contains("Virtual & Erect, Diminished", run.Show("propertiesText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MercuryThermometerCarriesADraggedCelsiusReadingToTheOtherScales()
        {
            var run = Run.Start("--add", "MercuryThermometerController");
            var celsius = UnityEngine.Object.FindObjectOfType<CelsiusScale>();
            // The column's unit height reads 373 / 2 - 273 = -86.5 °C; 100 pixels up add 10 degrees.
            run.Input("drag celsiusScale 0 100");
            Assert.Equal(-76.5f, celsius.temperature, 3);
            // Kelvin = Celsius + 273 = −76.5 + 273 = 196.5. Fahrenheit = −76.5 × 9/5 + 32 = −137.7
            // + 32 = −105.7.
            Assert.Equal(196.5f, UnityEngine.Object.FindObjectOfType<KelvinScale>().temperature, 3);
            Assert.Equal(-105.7f, UnityEngine.Object.FindObjectOfType<FahrenheitScale>().temperature, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LorentzForceBendsPositiveAndNegativeChargesOppositeWays()
        {
            // The lab runs once per charge sign. sign is the side of the x axis the path should
            // bend to: v along +x crossed with B along +z points to −y. A positive charge
            // therefore curves below the axis and a negative one above it.
            foreach (var (charge, sign) in new[] { ("Positive", -1), ("Negative", 1) })
            {
                var run = Run.Start("--add", "LorentzForceSimulator", "--field", "LorentzForceSimulator.chargeType=" + charge);
                run.Input("frames 20");
                var simulator = UnityEngine.Object.FindObjectOfType<LorentzForceSimulator>();
                // v = 4 along x in B = 2 along z, q = 2: a force of 16 across the path, a circle of radius m v / (q B) = 1.
                Assert.Equal(16f, simulator.forceMagnitude, 2);
                // The radius of 1 follows from r = m v / (q B) with m = 1, v = 4, q = 2 and B = 2,
                // so 1 × 4 / (2 × 2) = 1.
                Assert.Equal(1f, simulator.currentLarmorRadius, 3);
                var p = Position(run.Show("particle"));
                Assert.Equal(sign, System.Math.Sign(p[1]));
                // This is the particle's distance from (0, sign), the centre of a radius-1 circle
                // through the origin on the bent side. For a positive charge, sign is −1 and the
                // term is p[1] + 1, measured from (0, −1).
                Assert.Equal(1f, (float)System.Math.Sqrt(p[0] * p[0] + (p[1] + sign * -1f) * (p[1] + sign * -1f)), 1);
                Assert.Equal(0, run.ScriptExceptions);
            }
        }

        [Fact]
        public void ScrewTurnsAndRisesWithTheMouseAndStopsAtItsLowestHeight()
        {
            var run = Run.Start("--add", "MouseScrewController");
            var screw = UnityEngine.Object.FindObjectOfType<MouseScrewController>().transform;
            // Five frames of 20 pixels: 60° a frame at 180°/unit, a pitch of 0.01 a turn.
            run.Input("drag MouseScrewController 100 0");
            // Five frames of 60° give 300° about y. The rise is 300 / 360 of a turn × 0.01 = 0.05
            // / 6 ≈ 0.00833.
            Assert.Equal(300f, screw.localEulerAngles.y, 1);
            Assert.Equal(0.05f / 6f, screw.localPosition.y, 4);
            // Turned back further than it rose, it stays at the bottom of its thread.
            run.Input("drag MouseScrewController -300 0");
            // At 3° a pixel, −300 px is −900°, three times the 300° the screw was turned up. The
            // height would go below zero, so it stays at 0.
            Assert.Equal(0f, screw.localPosition.y, 4);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The friction labs draw their velocity graph from label templates that carry a text, as the scene's do.
        static readonly string[] GraphLabels = { "--add", "TMPro.TextMeshProUGUI@labelTemplateY", "--add", "TMPro.TextMeshProUGUI@labelTemplateX" };

        [Fact]
        public void KineticFrictionLabSolvesForAccelerationAndForTheCoefficient()
        {
            // The mode options are a, F, m, mu and fk, so index 3 solves for μk. The graph label
            // templates are added after the lab's own arguments.
            var run = Run.Start(new[] { "--add", "KineticFrictionSim", "--field", "KineticFrictionSim.problemMode.options=a,F,m,mu,fk" }.Concat(GraphLabels).ToArray());
            // a = (F - μk m g) / m = (100 - 0.5 × 10 × 9.81) / 10.
            run.Input("set sliderMass 10", "set sliderForce 100", "set sliderMuK 0.5", "click simulateButton", "frames 30");
            // (100 − 0.5 × 10 × 9.81) / 10 = (100 − 49.05) / 10 = 5.095, which the two-decimal
            // text shows as 5.09.
            Assert.Contains("text=\"Calculated a: 5.09 m/s²\"", run.Show("feedbackText"));
            // fk = μk m g = 0.5 × 10 × 9.81 = 49.05 N, the amount taken off the 100 N pull.
            Assert.Contains("Kinetic Friction (fk): 49.05 N", run.Show("frictionStatsText"));
            Assert.Contains("labelTemplateY(Clone) text=\"31\"", run.Show("graphContainer"));
            // An emptied mass field keeps its 10 kg, as its own handler does.
            run.Input("type inputMass", "click simulateButton", "frames 30");
            Assert.Contains("text=\"Calculated a: 5.09 m/s²\"", run.Show("feedbackText"));
            // A pull weaker than the 49.05 N of friction leaves the block at rest.
            run.Input("set sliderForce 20", "click simulateButton", "frames 30");
            Assert.Contains("text=\"Calculated a: 0.00 m/s²\"", run.Show("feedbackText"));
            Assert.Equal(0f, Position(run.Show("objectTransform"))[0]);
            // The pull goes back to 100 N before μk is solved, because μk = (F − m a) / (m g) uses
            // it: (100 − 10 × 5.095) / (10 × 9.81) = 49.05 / 98.1 = 0.500.
            run.Input("set sliderForce 100");

            // Back from that acceleration the coefficient is 0.5 again; a steep, strong pull lifts the block off the floor.
            run.Input("set problemMode 3", "set sliderAccel 5.095");
            Assert.Contains("text=\"Calc μk: 0.500\"", run.Show("feedbackText"));
            // At 60° the 200 N pull has an upward part of 200 × sin 60° ≈ 173.2 N, more than m g =
            // 98.1 N. That leaves no normal force, so the lab reports the block as flying.
            run.Input("set sliderAngle 60", "set sliderForce 200");
            Assert.Contains("text=\"Flying / No Normal Force\"", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void NewtonLabHoldsTheBlockUntilThePullBeatsStaticFriction()
        {
            var run = Run.Start(new[] { "--add", "NewtonianMechanicsSim" }.Concat(GraphLabels).ToArray());
            // μs m g = 0.5 × 10 × 9.81 = 49.05 N: 40 N leaves it at rest, 100 N gives (100 - 49.05) / 10.
            run.Input("set sliderMass 10", "set sliderMu 0.5", "set sliderForce 40");
            Assert.Contains("text=\"0.00 m/s²\"", run.Show("feedbackValueEN"));
            // A pull of −100 N acts the other way. The acceleration is shown without a sign, as
            // 5.09 m/s², the same size as for +100 N.
            run.Input("set sliderForce -100");
            Assert.Contains("text=\"5.09 m/s²\"", run.Show("feedbackValueEN"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void NewtonLabStartsASecondRunFromRestAndTimeZero()
        {
            var run = Run.Start(new[] { "--add", "NewtonianMechanicsSim" }.Concat(GraphLabels).ToArray());
            run.Input("set sliderMass 10", "set sliderMu 0.5", "set sliderForce 100", "click simulateButton", "frames 60");
            // 60 frames bring the clock to 1.0 s.
            Assert.Contains("text=\"1.0 s\"", run.Show("liveTimeValueEN"));
            // Simulate again without Restart: the clock and the block start over.
            run.Input("click simulateButton");
            Assert.Contains("text=\"0.0 s\"", run.Show("liveTimeValueEN"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MomentumLabSolvesForMomentumAndRefusesWhatHasNoSolution()
        {
            // The camera priority component sits on the MomentumSim object with cam0 and cam1. The
            // mode options are p, m, s and t, so index 1 solves for mass and index 3 for time.
            var args = new List<string> { "--add", "MomentumSim", "--add", "_TALTANOR.Script.Physic.Chapter2Motion.CameraPiroritySetup@MomentumSim",
                "--field", "CameraPiroritySetup.cameras=cam0,cam1", "--field", "MomentumSim.problemMode.options=p,m,s,t" };
            args.AddRange(GraphLabels);
            // Each quantity's row holds a slider and a field, as the scene's panel does.
            foreach (var q in "MUASTP")
                args.AddRange(new[] { "--field", $"MomentumSim.prop{q}.slider=slider{q}", "--field", $"MomentumSim.prop{q}.input=input{q}" });
            var run = Run.Start(args.ToArray());
            // p = m (u + a t) = 4 × (0 + 3 × 5).
            run.Input("set sliderM 4", "set sliderA 3");
            // The asserted 60 fits a starting speed of 0 and a time of 5 s for the other rows.
            Assert.Contains("text=\"Momentum p: 60.00 kg·m/s\"", run.Show("feedbackText"));
            // Mass from momentum needs a speed; time from distance needs a real root.
            run.Input("set problemMode 1", "set sliderA 0");
            // In mass mode m = p / v, and with a = 0 the speed v = u + a t is 0 + 0 = 0, so the
            // division has no answer.
            Assert.Contains("text=\"No solution: v = 0\"", run.Show("feedbackText"));
            run.Input("set problemMode 3", "set sliderA -2", "set sliderS 500");
            // In time mode s = u t + ½ a t² with u = 0, a = −2 and s = 500 gives t² = −500. The
            // discriminant u² + 2 a s = −2000 is below zero, so there is no real root.
            Assert.Contains("text=\"No real time solution\"", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void NumberLineLabelsEachStepOfItsRange()
        {
            // The prefab gets a RectTransform and a TextMeshProUGUI, so its clones under the
            // canvas carry a text. A limit of 4 with a step of 2 gives −4, −2, 0, 2 and 4, both
            // ends included.
            var run = Run.Start("--add", "NumberLineController", "--add", "RectTransform@textmeshProPrefab", "--add", "TMPro.TextMeshProUGUI@textmeshProPrefab",
                "--field", "NumberLineController.numberLineLimit=4", "--field", "NumberLineController.step=2");
            // The pattern captures each clone's whole-number text in the order the canvas lists
            // them, and the order is checked too.
            var labels = Regex.Matches(run.Show("canvas"), "textmeshProPrefab\\(Clone\\) text=\"(-?\\d+)\"").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "-4", "-2", "0", "2", "4" }, labels);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OrbitingBodyIsKickedAcrossTheLineToItsCentre()
        {
            var run = Run.Start("--add", "OrbitWithInitialForce", "--add", "Rigidbody@OrbitWithInitialForce", "--field", "OrbitWithInitialForce.position=0,0,5", "--field", "OrbitWithInitialForce.centerPoint.position=0,0,0");
            run.Input("frames 1");
            var body = UnityEngine.Object.FindObjectOfType<UnityEngine.Rigidbody>();
            // The body is at z = 5 with the centre at the origin, so the line to the centre runs
            // along z. The kick of 10 is along −x, across that line, with nothing along z.
            Assert.Equal(-10f, body.linearVelocity.x, 3);
            Assert.Equal(0f, body.linearVelocity.z, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GridZoomScalesTheCameraWithinItsLimits()
        {
            var run = Run.Start("--add", "CinemachineCamera", "--add", "InfiniteZoomGrids");
            var camera = UnityEngine.Object.FindObjectOfType<Unity.Cinemachine.CinemachineCamera>();
            // The lens starts at 10: zoom 1.2 shows 10 / 1.2, and zoom stops at 2.
            run.Input("click zoomInButton", "click zoomInButton");
            // Two clicks reach a zoom of 1.2, which fits steps of 0.1 from 1.
            Assert.Equal(10f / 1.2f, camera.Lens.OrthographicSize, 3);
            for (int i = 0; i < 12; i++) run.Input("click zoomInButton");
            // Fourteen clicks in total would give a zoom of 2.4, but it is held at 2, so the size
            // is 10 / 2 = 5.
            Assert.Equal(5f, camera.Lens.OrthographicSize, 3);
            run.Input("click resetButton");
            Assert.Equal(10f, camera.Lens.OrthographicSize, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LabelsHideAndShowFromTheKeyTheButtonAndTheMenuButtonThroughOneChannel()
        {
            // The section's label group and all three senders use the same channel name, "Labels",
            // and two arrow indicators sit under Group. The key hides both labels, the click on
            // "button" brings them back, and the click on "labelButton" hides them again.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera",
                "--add", "LabelArrowIndicator@Group/Heart/Arrow", "--add", "LabelArrowIndicator@Group/Lung/Arrow",
                "--add", "SectionLabelGroup@Group", "--field", "SectionLabelGroup@Group.channel=Labels",
                "--add", "LabelVisibilityKeyTrigger", "--field", "LabelVisibilityKeyTrigger.channel=Labels",
                "--add", "LabelToggleButton", "--field", "LabelToggleButton.channel=Labels",
                "--add", "LegacyLabelButtonBridge", "--field", "LegacyLabelButtonBridge.channel=Labels");
            Assert.Contains("Lung", run.Show("Group"));
            run.Input("key L", "frames 2");
            Assert.DoesNotContain("Heart", run.Show("Group"));
            Assert.DoesNotContain("Lung", run.Show("Group"));
            run.Input("click button", "frames 40");
            Assert.Contains("Heart", run.Show("Group"));
            run.Input("click labelButton", "frames 2");
            Assert.DoesNotContain("Heart", run.Show("Group"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        static readonly string[] MainCamera = { "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10" };

        [Fact]
        public void TorchFollowsTheMouseInItsPlaneAndStaysOnTheStage()
        {
            // The torch starts in the plane z = 2, and the shared MainCamera arguments put the
            // camera at z = −10 in front of it.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "MovableTorch", "--field", "MovableTorch.position=0,0,2" }).ToArray());
            run.Input("drag MovableTorch 100 0");
            var p = Position(run.Show("MovableTorch"));
            Assert.True(p[0] > 0.5f);
            // The drag moves the torch along x only. y and z stay at 0 and 2, so the mouse is
            // mapped onto the torch's own plane.
            Assert.Equal(new[] { 0f, 2f }, new[] { p[1], p[2] });
            run.Input("drag MovableTorch 5000 5000");
            // A drag far past the stage is held at x = 10 and y = 5, keeping z at 2.
            Assert.Equal(new[] { 10f, 5f, 2f }, Position(run.Show("MovableTorch")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ZoomSliderSetsTheOrthographicSizeBetweenItsLimits()
        {
            var run = Run.Start("--add", "OrthoCameraZoom");
            run.Input("set zoomSlider 0.5");
            var camera = UnityEngine.Object.FindObjectOfType<UnityEngine.Camera>();
            Assert.True(camera.orthographic);
            // The slider values 0.5 → 12.5 and 1 → 20 fit a straight map of 5 + 15 × value. The
            // camera is orthographic.
            Assert.Equal(12.5f, camera.orthographicSize, 3);
            run.Input("set zoomSlider 1");
            Assert.Equal(20f, camera.orthographicSize, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IronNearTheMagnetSnapsToItsEndAndTakesTheOppositePoleWhileFarIronStays()
        {
            // The magnet's ends are at x = −0.5 and +0.5. The loop below adds the Nail at 0.8,
            // with ends at 0.7 and 0.9, and Far at −1.2, with ends at −1.3 and −1.1.
            var args = new List<string> { "--add", "MagneticInduction@Magnet", "--field", "MagneticInduction@Magnet.magneticType=Magnet",
                "--field", "MagneticInduction@Magnet.endA.localPosition=-0.5,0,0", "--field", "MagneticInduction@Magnet.endB.localPosition=0.5,0,0" };
            foreach (var (iron, x) in new[] { ("Nail", "0.8"), ("Far", "-1.2") })
                args.AddRange(new[] { "--add", "MagneticInduction@" + iron, "--field", $"MagneticInduction@{iron}.position={x},0,0",
                    "--field", $"MagneticInduction@{iron}.endA.localPosition=-0.1,0,0", "--field", $"MagneticInduction@{iron}.endB.localPosition=0.1,0,0" });
            var run = Run.Start(args.ToArray());
            run.Input("frames 5");
            // The nail's end 0.2 from the magnet's south end is pulled onto it and becomes a north pole.
            Assert.Equal(new[] { 0.5f, 0f, 0f }, Position(run.Show("Nail/endA")));
            // run.Player.Added is keyed by the same "Type@path" text used in the "--add" argument.
            var nail = (MagneticInduction)run.Player.Added["MagneticInduction@Nail"];
            Assert.Equal(MagneticInduction.Pole.North, nail.GetPoleA());
            Assert.Equal(MagneticInduction.Pole.South, nail.GetPoleB());
            // Far's nearest end at −1.1 is 0.6 from the magnet's endA at −0.5, and it does not
            // move. So the reach lies between 0.2 and 0.6.
            Assert.Equal(new[] { -1.2f, 0f, 0f }, Position(run.Show("Far")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IronNearTheMagnetsNorthEndSnapsToItAndTakesASouthPole()
        {
            var run = Run.Start("--add", "MagneticInduction@Magnet", "--field", "MagneticInduction@Magnet.magneticType=Magnet",
                "--field", "MagneticInduction@Magnet.endA.localPosition=-0.5,0,0", "--field", "MagneticInduction@Magnet.endB.localPosition=0.5,0,0",
                "--add", "MagneticInduction@Pin", "--field", "MagneticInduction@Pin.position=-0.8,0,0",
                "--field", "MagneticInduction@Pin.endA.localPosition=-0.1,0,0", "--field", "MagneticInduction@Pin.endB.localPosition=0.1,0,0");
            run.Input("frames 5");
            // The pin at −0.8 has its endB at −0.7, which is 0.2 from the magnet's endA at −0.5.
            // That end snaps onto −0.5 and becomes a south pole, opposite the magnet's north end.
            Assert.Equal(new[] { -0.5f, 0f, 0f }, Position(run.Show("Pin/endB")));
            Assert.Equal(MagneticInduction.Pole.South, ((MagneticInduction)run.Player.Added["MagneticInduction@Pin"]).GetPoleB());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IronInsideTheMagnetsReachIsMagnetisedByTheInverseSquareAndIronOutsideIsNot()
        {
            var run = Run.Start("--add", "MagneticEntity@Magnet", "--field", "MagneticEntity@Magnet.isPermanentMagnet=true",
                "--add", "MagneticEntity@Near", "--field", "MagneticEntity@Near.position=2,0,0",
                "--add", "MagneticEntity@Away", "--field", "MagneticEntity@Away.position=8,0,0");
            run.Input("frames 2");
            // Half of 50 / 2²; the field points back at the magnet.
            var near = (MagneticEntity)run.Player.Added["MagneticEntity@Near"];
            // 50 / 2² = 12.5, and half of that is 6.25. Away, at a distance of 8, gets no
            // strength.
            Assert.Equal(6.25f, near.GetCurrentStrength(), 3);
            // The direction is (0 − 2, 0, 0) normalised to (−1, 0, 0), pointing from Near back to
            // the magnet at the origin.
            Assert.Equal(-1f, near.currentFieldDirection.x, 3);
            Assert.Equal(0f, ((MagneticEntity)run.Player.Added["MagneticEntity@Away"]).GetCurrentStrength());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TwoTouchingIronPiecesNearTheMagnetKeepTheMagnetsInducedStrength()
        {
            var run = Run.Start("--add", "MagneticEntity@Magnet", "--field", "MagneticEntity@Magnet.isPermanentMagnet=true",
                "--add", "MagneticEntity@Near", "--field", "MagneticEntity@Near.position=2,0,0",
                "--add", "MagneticEntity@Touching", "--field", "MagneticEntity@Touching.position=2.2,0,0");
            run.Input("frames 30");
            // Only the magnet induces: half of 50 / 2², not fed back and forth between the pieces.
            Assert.Equal(6.25f, ((MagneticEntity)run.Player.Added["MagneticEntity@Near"]).GetCurrentStrength(), 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectronPathJoinsTheOrbitalsInMadelungOrder()
        {
            var args = new List<string>();
            // Orbitals placed out of order, one named in capitals; a child that is no orbital is left out.
            foreach (var (orbital, x) in new[] { ("3d", 3), ("4s", 4), ("2P", 2), ("1s", 1), ("Nucleus", 9) })
                args.AddRange(new[] { "--add", $"TextMesh@Atom/{orbital}", "--field", $"TextMesh@Atom/{orbital}.position={x},0,0" });
            // In Madelung order, orbitals sort by n + l and then by n: 1s (1), 2p (3), 4s (4), 3d
            // (5). Their x positions therefore come out as 1, 2, 4, 3. "2P" is matched despite the
            // capital, and the Nucleus child is not part of the path.
            args.AddRange(new[] { "--add", "MadelungElectronPath@Atom", "--field", "MadelungElectronPath@Atom.drawSpeed=0.02" });
            var run = Run.Start(args.ToArray());
            run.Input("frames 12");
            var line = UnityEngine.Object.FindObjectOfType<UnityEngine.LineRenderer>();
            Assert.Equal(4, line.positionCount);
            Assert.Equal(new[] { 1f, 2f, 4f, 3f }, Enumerable.Range(0, 4).Select(i => line.GetPosition(i).x));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MagnifierFollowsTheDragAndStaysOnTheScreen()
        {
            var run = Run.Start("--add", "RectTransform@Lens", "--add", "MagnifierUI@Lens");
            run.Input("drag Lens 100 50");
            Assert.Equal(new[] { 100f, 50f, 0f }, Position(run.Show("Lens")));
            run.Input("drag Lens -5000 99999");
            // An extreme drag is held at x = 0 on the left and at y = 1080 at the top.
            Assert.Equal(new[] { 0f, 1080f, 0f }, Position(run.Show("Lens")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IdealGasButtonsReleaseGasAndHoldAQuantityConstant()
        {
            // The lab's handles, gas properties and heavy gas item are wired as named fields. The
            // IdealGasController gets the gas properties, the volume handle and the temperature
            // controller.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "DragPositionControl@pump", "--add", "PumpHandle@pump",
                "--add", "DragPositionControl@tempGrip", "--add", "TemperatureController", "--field", "TemperatureController.tempControl=tempGrip",
                "--add", "DragPositionControl@grip", "--add", "VolumeHandle", "--field", "VolumeHandle.handle=grip", "--field", "VolumeHandle.positionControl=grip",
                "--add", "UnityEngine.Rigidbody2D@heavyGas", "--add", "UnityEngine.CircleCollider2D@heavyGas", "--add", "GasItem@heavyGas",
                "--add", "GasProperties", "--field", "GasProperties.heavyGasItem=heavyGas", "--field", "GasProperties.gasHandle=pump",
                "--field", "GasProperties.temperatureController=TemperatureController", "--field", "GasProperties.volumeHandle=VolumeHandle",
                "--field", "GasProperties.volumeRightSidePosition.position=10,0,0",
                "--add", "IdealGasController", "--field", "IdealGasController.gasProperties=GasProperties", "--field", "IdealGasController.volumeHandle=VolumeHandle",
                "--field", "IdealGasController.temperatureHandle=TemperatureController");
            var lab = (IdealGasController)run.Player.Added["IdealGasController"];
            run.Input("frames 2");
            var molecules = UnityEngine.GameObject.Find("moleculesParent").transform;
            int before = molecules.childCount;
            // The lab's buttons, as the scene wires them; each release adds its count.
            lab.IncrementHeavyGasBy50();
            lab.IncrementHeavyGasBy1();
            run.Input("frames 1");
            // The child count under moleculesParent goes up by 50 + 1 = 51, one child per released
            // molecule.
            Assert.Equal(before + 51, molecules.childCount);
            lab.SetVolumeConstant();
            run.Input("frames 1");
            // When volume is held constant the VolumeHandle leaves the shown scene, and it returns
            // once nothing is held constant.
            Assert.DoesNotContain("VolumeHandle", run.Show());
            lab.SetNothingConstant();
            run.Input("frames 1");
            Assert.Contains("VolumeHandle", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void KineticEnergyHistogramShowsTheGasKindsItsButtonsTurnOn()
        {
            var args = new List<string> { "--add", "DragPositionControl@pump", "--add", "PumpHandle@pump",
                "--add", "DragPositionControl@tempGrip", "--add", "TemperatureController", "--field", "TemperatureController.tempControl=tempGrip",
                "--add", "DragPositionControl@grip", "--add", "VolumeHandle", "--field", "VolumeHandle.handle=grip", "--field", "VolumeHandle.positionControl=grip",
                "--add", "UnityEngine.Rigidbody2D@heavyGas", "--add", "UnityEngine.CircleCollider2D@heavyGas", "--add", "GasItem@heavyGas",
                "--add", "GasProperties", "--field", "GasProperties.heavyGasItem=heavyGas", "--field", "GasProperties.gasHandle=pump",
                "--field", "GasProperties.temperatureController=TemperatureController", "--field", "GasProperties.volumeHandle=VolumeHandle" };
            // Three bars a histogram, each drawn by its own sprite, as the scene's graph holds them.
            foreach (var bars in new[] { "total", "heavy", "light" })
                for (int b = 0; b < 3; b++)
                    args.AddRange(new[] { "--add", $"SpriteRenderer@{bars}{b}", "--add", $"GraphBar@{bars}{b}",
                        "--field", $"GraphBar@{bars}{b}.outlineGO={bars}{b}", "--field", $"GraphBar@{bars}{b}.fillGO={bars}{b}" });
            // There are nine bars, three per histogram: total, heavy and light. updateDelay is
            // 0.05 s, so six frames at 1/60 s (0.1 s) cover at least one refresh.
            args.AddRange(new[] { "--add", "KineticEnergyGraphController", "--field", "KineticEnergyGraphController.totalBars=total0,total1,total2",
                "--field", "KineticEnergyGraphController.heavyParticleBars=heavy0,heavy1,heavy2", "--field", "KineticEnergyGraphController.lightParticleBars=light0,light1,light2",
                "--field", "KineticEnergyGraphController.updateDelay=0.05" });
            var run = Run.Start(args.ToArray());
            UnityEngine.Object.FindObjectOfType<GasProperties>().ReleaseGasByCount(19);
            run.Input("frames 6");
            // No particle is moved here, so all 19 sit in the lowest energy bin (KE 0 counts as bin 2): hidden until shown.
            Assert.Equal(0f, UnityEngine.GameObject.Find("heavy2").transform.localScale.y);
            run.Input("click heavyParticleKEShowButton", "frames 6");
            // The 0.19 fits 19 particles at 0.01 each, once the heavy histogram is turned on.
            Assert.Equal(0.19f, UnityEngine.GameObject.Find("heavy2").transform.localScale.y, 3);
            Assert.Equal(0f, UnityEngine.GameObject.Find("total2").transform.localScale.y);
            run.Input("click lightParticleKEShowButton", "frames 6");
            // The total bar stays at 0 with only the heavy histogram on. It takes the 0.19 only
            // once the light histogram is on as well.
            Assert.Equal(0.19f, UnityEngine.GameObject.Find("total2").transform.localScale.y, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TypedFieldsSendTheirNumberAndSkipWhatIsNoNumber()
        {
            var run = Run.Start("--add", "InputFieldDataChangeController", "--field", "InputFieldDataChangeController.inputFieldBindings[0].field=massField");
            var heard = new List<float>();
            // The scene's listener on the row's event.
            var rows = (InputFieldDataChangeController.FieldBinding[])typeof(InputFieldDataChangeController)
                .GetField("inputFieldBindings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(run.Player.Added["InputFieldDataChangeController"]);
            rows[0].onFloatChanged.AddListener(heard.Add);
            run.Input("type massField 2.5", "type massField abc", "type massField 1,25");
            // Distinct removes repeats in first-seen order, so the event may fire more than once
            // per typed value. "abc" adds nothing, and "1,25" is read as 1.25.
            Assert.Equal(new[] { 2.5f, 1.25f }, heard.Distinct());
            Assert.Contains("could not parse float from 'abc'", run.Output);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void NonContactThermometerReadsTheHotBodyOnlyInPosition()
        {
            var run = Run.Start("--add", "NonContactThermometerController", "--add", "DragPositionControl@nonContactThermometer");
            var meter = UnityEngine.GameObject.Find("nonContactThermometer");
            var spot = new UnityEngine.GameObject("Spot") { tag = "MeterInPosition" }.AddComponent<UnityEngine.BoxCollider>();
            // The meter's collider meets the spot, as physics would report it.
            meter.SendMessage("OnTriggerEnter", spot);
            Assert.Contains("text=\"80°\"", run.Show("temperatureResultText"));
            Assert.Contains("backgroundImage", run.Show("NonContactThermometerController"));
            meter.SendMessage("OnTriggerExit", spot);
            Assert.Contains("text=\"20°\"", run.Show("temperatureResultText"));
            Assert.DoesNotContain("backgroundImage", run.Show("NonContactThermometerController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The scenes' moving pieces, a second of frames each.
        [Fact]
        public void SpinnerTurnsAtItsSpeedOnlyWhileAllowed()
        {
            // At a speed of 30, about one second of frames turns the spinner 30° about z.
            // Precision 0 compares the angles rounded to whole degrees.
            var run = Run.Start("--add", "JustRotate", "--field", "JustRotate.speed=30");
            run.Input("frames 59");
            var spinner = UnityEngine.Object.FindObjectOfType<JustRotate>();
            Assert.Equal(30f, spinner.transform.eulerAngles.z, 0);
            spinner.canRotate = false;
            run.Input("frames 30");
            // With canRotate off, 30 more frames leave the angle where it was.
            Assert.Equal(30f, spinner.transform.eulerAngles.z, 0);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void RotatorTurnsEachOfItsObjects()
        {
            var run = Run.Start("--add", "ObjectRotate", "--field", "ObjectRotate.objectsToRotate=a,b");
            run.Input("frames 59");
            // Both listed objects turn the same 100° about y in the same second.
            Assert.Equal(100f, UnityEngine.GameObject.Find("a").transform.eulerAngles.y, 0);
            Assert.Equal(100f, UnityEngine.GameObject.Find("b").transform.eulerAngles.y, 0);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PingPongMoverGoesOutAndComesBack()
        {
            var run = Run.Start("--add", "LocalPingPongMove", "--field", "LocalPingPongMove.moveSpeed=2");
            // Out to (2, 1) in half a second, back home after a second.
            run.Input("frames 29");
            Assert.Equal(new[] { 2f, 1f, 0f }, Position(run.Show("LocalPingPongMove")));
            run.Input("frames 30");
            Assert.Equal(new[] { 0f, 0f, 0f }, Position(run.Show("LocalPingPongMove")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SkyDriftsLeftAndStartsOverPastItsEnd()
        {
            var run = Run.Start("--add", "MoveSkyLeft", "--field", "MoveSkyLeft.moveSpeed=-30", "--field", "MoveSkyLeft.initialPosition=(5,0,0)");
            run.Input("frames 29");
            // At −30 a second from the origin, half a second gives −15.
            Assert.Equal(-15f, Position(run.Show("MoveSkyLeft"))[0], 1);
            run.Input("frames 30");
            // Another half second would reach −30. An x above −25 shows the sky was put back at
            // its initialPosition of 5 and drifted on from there.
            Assert.True(Position(run.Show("MoveSkyLeft"))[0] > -25f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PendulumRunnerRelaunchesTheBallFromItsStartEveryDelay()
        {
            var run = Run.Start("--add", "Rigidbody@ball", "--add", "TrailRenderer@ball",
                "--add", "NonsimpleHarmonicMotion", "--field", "NonsimpleHarmonicMotion.ball=ball", "--field", "NonsimpleHarmonicMotion.ballInitPosition.position=0,3,0",
                "--add", "NonSimpleHarmonicMotionRunner", "--field", "NonSimpleHarmonicMotionRunner.nonsimpleHarmonicMotion=NonsimpleHarmonicMotion",
                "--field", "NonSimpleHarmonicMotionRunner.restartDelay=0.5");
            var ball = UnityEngine.GameObject.Find("ball");
            // The ball is moved away first, so finding it back at (0, 3, 0) shows the runner put
            // it there.
            ball.transform.position = new UnityEngine.Vector3(5, 0, 0);
            run.Input("frames 31");
            // Put back at the start, then launched with an impulse of 5 along its right in the same frame.
            Assert.Equal(new[] { 0f, 3f, 0f }, Position(run.Show("ball")));
            // 31 frames is just past the 0.5 s restartDelay. An impulse of 5 on a Rigidbody of the
            // default unit mass gives Δv = 5 along x, and the body is no longer kinematic.
            Assert.Equal(5f, ball.GetComponent<UnityEngine.Rigidbody>().linearVelocity.x, 3);
            Assert.False(ball.GetComponent<UnityEngine.Rigidbody>().isKinematic);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void LongitudinalWaveDrawsItsPointsAlongTheLine()
        {
            var run = Run.Start("--add", "LineRenderer@Wave", "--add", "LongitudinalWaveEdge@Wave", "--field", "LongitudinalWaveEdge@Wave.pointCount=5",
                "--field", "LongitudinalWaveEdge@Wave.springIndices=0,4");
            run.Input("frames 1");
            var line = UnityEngine.GameObject.Find("Wave").GetComponent<UnityEngine.LineRenderer>();
            var wave = (LongitudinalWaveEdge)run.Player.Added["LongitudinalWaveEdge@Wave"];
            // Five points 1.25 apart along the 5-long wave, each pushed along x by at most the 0.5 amplitude.
            Assert.Equal(5, line.positionCount);
            // Five points along a 5-long wave are spaced 5 / (5 − 1) = 1.25 apart. Each may sit up
            // to the 0.5 amplitude either side of its rest x.
            for (int p = 0; p < 5; p++) Assert.InRange(line.GetPosition(p).x, p * 1.25f - 0.5f, p * 1.25f + 0.5f);
            // The two spring indices, 0 and 4, give two attachment positions.
            Assert.Equal(2, wave.SpringAttachmentWorldPositions.Count);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FusionCoreStartsWithItsAmbientParticles()
        {
            var run = Run.Start("--add", "NuclearFusionController", "--field", "NuclearFusionController.continuous=false",
                "--field", "NuclearFusionController.ambientProtons=5", "--field", "NuclearFusionController.ambientElectrons=3");
            run.Input("frames 2");
            var bodies = UnityEngine.Object.FindObjectsOfType<NuclearFusionController.ParticleBody>();
            // The five ambient protons drift; the first chain brings two more for its head-on pair.
            Assert.Equal(7, bodies.Count(b => b.Kind == NuclearFusionController.Kind.Proton));
            Assert.Equal(3, bodies.Count(b => b.Kind == NuclearFusionController.Kind.Electron));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BodyOutsideTheSphereIsPutBackOnItsSurface()
        {
            var run = Run.Start("--add", "SphereCollider@Centre", "--add", "KeepInsideSphere", "--field", "KeepInsideSphere.position=0,8,6", "--field", "KeepInsideSphere.sphereCenter=Centre");
            run.Input("frames 1");
            // (0, 8, 6) lies 10 from the centre at the origin. Scaled onto the surface it becomes
            // (0, 4, 3), length 5, keeping the direction.
            Assert.Equal(new[] { 0f, 4f, 3f }, Position(run.Show("KeepInsideSphere")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void PassengerFeelsTheTrainsAccelerationBackwards()
        {
            var run = Run.Start("--add", "Rigidbody@Passenger", "--add", "NonInertialForceSimulator@Passenger",
                "--field", "NonInertialForceSimulator@Passenger.trainRb=Train");
            // A first frame passes before the train's velocity is set, and the jump in velocity is
            // then measured over the next fixed step.
            run.Input("frames 1");
            var train = UnityEngine.GameObject.Find("Train").GetComponent<UnityEngine.Rigidbody>();
            var passenger = UnityEngine.GameObject.Find("Passenger").GetComponent<UnityEngine.Rigidbody>();
            // The train speeds up by 0.1 in one fixed step of 0.02 s: 5 m/s², so the unit mass is pushed back by 5 N,
            // drawn a tenth as long.
            train.linearVelocity = new UnityEngine.Vector3(0.1f, 0, 0);
            run.Input("frames 1");
            var line = UnityEngine.GameObject.Find("Passenger").GetComponent<UnityEngine.LineRenderer>();
            // The drawn force runs from the line's first point to its second, −0.5 along x: 5 N
            // backwards at a tenth of its length.
            Assert.Equal(-0.5f, line.GetPosition(1).x - line.GetPosition(0).x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IndicatorLinesJoinTheirEndsAndWidenWithTheCamerasDistance()
        {
            // The flat line's end is at (3, 0, 0). The 3D line's end is at (0, 2, 0), with its
            // camera 10 away at z = −10.
            var run = Run.Start("--add", "LineRenderer@Flat", "--add", "LineRenderIndecator@Flat", "--field", "LineRenderIndecator@Flat.endPoint.position=3,0,0",
                "--add", "Linerender3d", "--field", "Linerender3d.endPoint.position=0,2,0", "--field", "Linerender3d.mainCamera.position=0,0,-10");
            run.Input("frames 1");
            var flat = UnityEngine.GameObject.Find("Flat").GetComponent<UnityEngine.LineRenderer>();
            Assert.Equal(3f, flat.GetPosition(1).x);
            var line = UnityEngine.GameObject.Find("Linerender3d").GetComponent<UnityEngine.LineRenderer>();
            Assert.Equal(2f, line.GetPosition(1).y);
            // 0.05 wide at a tenth of the 10 to the camera.
            Assert.Equal(0.05f, line.startWidth, 4);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ScrollerMovesTheTextureAndWrapsAtItsRange()
        {
            var run = Run.Start("--add", "MeshRenderer@Belt", "--add", "MaterialScrollers", "--field", "MaterialScrollers.m_TargetRenderer=Belt",
                "--field", "MaterialScrollers.m_ScrollSpeed=1.5");
            run.Input("frames 30");
            var offset = UnityEngine.GameObject.Find("Belt").GetComponent<UnityEngine.Renderer>().material.mainTextureOffset.x;
            // 1.5 a second for half a second is 0.75; past 1 it starts over.
            Assert.InRange(offset, 0.7f, 0.8f);
            run.Input("frames 30");
            Assert.InRange(UnityEngine.GameObject.Find("Belt").GetComponent<UnityEngine.Renderer>().material.mainTextureOffset.x, 0.45f, 0.55f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MoverSpreadsItsObjectsAroundTheTargetAndGrowsThem()
        {
            var run = Run.Start("--add", "ObjectMover", "--field", "ObjectMover.objectsToMove=a,b,c", "--field", "ObjectMover.moveDuration=0.5",
                "--field", "ObjectMover.target.position=4,0,0");
            // 40 frames is about 0.67 s, past the 0.5 s moveDuration, so the move is finished
            // before the checks.
            run.Input("frames 40");
            foreach (var name in new[] { "a", "b", "c" })
            {
                var moved = UnityEngine.GameObject.Find(name).transform;
                // Each lands 2 to 5 from the target in its plane, at the largest scale.
                Assert.InRange(UnityEngine.Vector3.Distance(moved.position, new UnityEngine.Vector3(4, 0, 0)), 2f, 5f);
                Assert.Equal(0f, moved.position.z);
                Assert.Equal(2f, moved.localScale.x);
            }
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MotionSectionOpensWithItsSubsectionsClosed()
        {
            var run = Run.Start("--add", "MotionSectionController");
            // Neither subsection name appears in the controller's shown text right after start.
            Assert.DoesNotContain("nonPeriodicMotionSection", run.Show("MotionSectionController"));
            Assert.DoesNotContain("nonSimpleHarmonicMotionSection", run.Show("MotionSectionController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FieldPlaneFacesAlongTheFieldAtItsSize()
        {
            var run = Run.Start("--add", "MagneticFieldPlane", "--field", "MagneticFieldPlane.magneticField=1,0,0", "--field", "MagneticFieldPlane.planeSize=4");
            run.Input("frames 1");
            var plane = UnityEngine.Object.FindObjectOfType<MagneticFieldPlane>().transform;
            // The plane's forward vector equals the field's direction (1, 0, 0). Its scale is
            // planeSize on x and y and 1 on z.
            Assert.Equal(1f, plane.forward.x, 4);
            Assert.Equal(new UnityEngine.Vector3(4, 4, 1), plane.localScale);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ImagesFadeOutAndBackInFromNothing()
        {
            var run = Run.Start("--add", "ImageTransparentController", "--field", "ImageTransparentController.m_Graphics=picture",
                "--field", "ImageTransparentController.m_Duration=0.25",
                "--add", "Button@FadeOutButton", "--field", "Button@FadeOutButton.onClick=ImageTransparentController.FadeOut",
                "--add", "Button@FadeInButton", "--field", "Button@FadeInButton.onClick=ImageTransparentController.FadeIn");
            var picture = UnityEngine.GameObject.Find("picture").GetComponent<UnityEngine.UI.Graphic>();
            // The fades, as the scene's buttons call them.
            run.Input("click FadeOutButton", "frames 19");
            Assert.Equal(0f, picture.color.a, 3);
            run.Input("click FadeInButton", "frames 4");
            // Four frames of the fade in is about 0.067 s, roughly a quarter of the fade. So alpha
            // has started up from 0 but is not yet near 1.
            Assert.InRange(picture.color.a, 0.05f, 0.6f);
            run.Input("frames 20");
            Assert.Equal(1f, picture.color.a, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A scene's renderer is drawn with the default material, whose Standard shader has a main colour.
        [Fact]
        public void MeshFadesInWhenShownAndOutToAHiddenScale()
        {
            var run = Run.Start("--add", "MeshRenderer@Model", "--add", "MeshFadeEffect@Model",
                "--add", "Button@CloseButton", "--field", "Button@CloseButton.onClick=MeshFadeEffect.FadeOutAndHide");
            var model = UnityEngine.GameObject.Find("Model");
            var material = model.GetComponent<UnityEngine.Renderer>().material;
            // The renderer's material is already in the transparent queue, 3000, before any frame
            // runs.
            Assert.Equal(3000, material.renderQueue);
            run.Input("frames 15");
            // After 15 frames (0.25 s) alpha is near 0.5, and after 35 it is fully 1. That fits a
            // fade in of about half a second.
            Assert.InRange(material.color.a, 0.4f, 0.6f);
            run.Input("frames 20");
            Assert.Equal(1f, material.color.a, 3);

            // The scene's close button.
            run.Input("click CloseButton", "frames 34");
            Assert.Equal(0f, material.color.a, 3);
            // The close button fades the model to 0 and then sets its scale to zero instead of
            // turning it off.
            Assert.Equal(UnityEngine.Vector3.zero, model.transform.localScale);

            // Shown again: its scale comes back and it fades in from transparent.
            model.SetActive(false);
            model.SetActive(true);
            // Turning the object off and on again restores a unit scale at once and drops alpha
            // near 0, so it fades in again.
            Assert.Equal(UnityEngine.Vector3.one, model.transform.localScale);
            Assert.InRange(material.color.a, 0f, 0.05f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void IntermolecularMoleculesComeFromOnePoolHoweverOftenTheSectionIsShown()
        {
            var run = Run.Start("--add", "IntermolecularForcesController", "--field", "IntermolecularForcesController.moleculeCount=20");
            var lab = (IntermolecularForcesController)run.Player.Added["IntermolecularForcesController"];
            var atoms = UnityEngine.GameObject.Find("atomParentTransform").transform;
            // Of the pool under atomParentTransform, only the 20 requested molecules are active.
            Assert.Equal(20, atoms.Cast<UnityEngine.Transform>().Count(t => t.gameObject.activeSelf));

            // Hidden and shown again, the section reuses its pool of 1000 molecules.
            lab.gameObject.SetActive(false);
            lab.gameObject.SetActive(true);
            run.Input("frames 1");
            // After hiding and showing the section, the pool still holds 1000 children and 20 are
            // active, so no new molecules were made.
            Assert.Equal(1000, atoms.childCount);
            Assert.Equal(20, atoms.Cast<UnityEngine.Transform>().Count(t => t.gameObject.activeSelf));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MeshFadeWithoutScaleHidingDeactivatesTheObject()
        {
            var run = Run.Start("--add", "MeshRenderer@Model", "--add", "MeshFadeEffect@Model", "--field", "MeshFadeEffect@Model.useScaleHide=false",
                "--field", "MeshFadeEffect@Model.fadeDuration=0");
            var model = UnityEngine.GameObject.Find("Model");
            // With scale hiding off and a zero duration, one frame is enough: the object is turned
            // off at alpha 0.
            model.GetComponent<MeshFadeEffect>().FadeOutAndHide();
            run.Input("frames 1");
            Assert.False(model.activeSelf);
            Assert.Equal(0f, model.GetComponent<UnityEngine.Renderer>().material.color.a, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // Every tenth of 21 points along a 10 m wave: springs at x = 0 and 5, from the ground to the wave.
        [Fact]
        public void SpringsStretchFromTheGroundToTheWave()
        {
            // 21 points along 10 m are 0.5 apart, so point 10 sits at x = 5. ZigZagSpring_1 is the
            // spring there, and no third spring exists.
            var run = Run.Start("--add", "LineSpringVisualizer", "--field", "LineSpringVisualizer.wave.pointCount=21",
                "--field", "LineSpringVisualizer.springEveryNPoints=10", "--field", "LineSpringVisualizer.groundY=-2");
            run.Input("frames 3");
            Assert.Contains("ZigZagSpring_1", run.Show("LineSpringVisualizer"));
            Assert.DoesNotContain("ZigZagSpring_2", run.Show("LineSpringVisualizer"));
            var spring = UnityEngine.GameObject.Find("ZigZagSpring_1").GetComponent<UnityEngine.LineRenderer>();
            var wave = UnityEngine.GameObject.Find("wave").GetComponent<UnityEngine.LineRenderer>();
            // The spring's point 0 is on the ground at (5, −2, 0).
            Assert.Equal(new UnityEngine.Vector3(5f, -2f, 0f), spring.GetPosition(0));
            // The spring's top is the wave's own point 10, the ends are not bent and the middle zigzags.
            Assert.Equal(wave.GetPosition(10).y, spring.GetPosition(11).y, 4);
            Assert.Equal(5f, spring.GetPosition(11).x, 4);
            Assert.NotEqual(5f, spring.GetPosition(5).x, 2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The HUD box sits between the facing edges of the two bars, under the higher one.
        [Fact]
        public void MathBoxCentresBetweenTheHudBars()
        {
            var run = Run.Start("--add", "Canvas", "--add", "RectTransform@Canvas/Band", "--add", "MathShowBand@Canvas/Band",
                "--add", "RectTransform@Canvas/LeftBar", "--add", "HudBarEdge@Canvas/LeftBar",
                "--add", "RectTransform@Canvas/RightBar", "--add", "HudBarEdge@Canvas/RightBar", "--field", "HudBarEdge@Canvas/RightBar._isRight=true");
            var band = (UnityEngine.RectTransform)UnityEngine.GameObject.Find("Band").transform;
            var right = UnityEngine.GameObject.Find("RightBar").transform;
            // The bars' facing edges sit 50 in from their centres: −500 + 50 = −450 and 300 − 50 =
            // 250. The top is the higher bar's 100 + 50.
            UnityEngine.GameObject.Find("LeftBar").transform.localPosition = new UnityEngine.Vector3(-500, 0, 0);
            right.localPosition = new UnityEngine.Vector3(300, 100, 0);
            var label = UnityEngine.GameObject.Find("_label").GetComponent<TMPro.TMP_Text>();
            label.text = "F = ma\na = F / m";
            run.Input("frames 1");
            // The bars face at -450 and 250: centre -100, top 150 less 18; the gap of 700 is wider than the box.
            var top = band.localPosition;
            Assert.Equal(-100f, top.x, 3);
            Assert.Equal(132f, top.y, 3);
            // The width is capped at 640 inside the 700 gap. The height is the label's preferred
            // height plus 26.
            Assert.Equal(640f, band.rect.width, 3);
            Assert.Equal(label.GetPreferredValues(label.text).y + 26f, band.rect.height, 3);

            // Bars 300 apart: the box narrows to the gap less its margins.
            right.localPosition = new UnityEngine.Vector3(-100, 100, 0);
            run.Input("frames 1");
            Assert.Equal(268f, band.rect.width, 3);
            Assert.Equal(-300f, band.localPosition.x, 3);

            // Overlapping bars give no band: the box stays where it was.
            right.localPosition = new UnityEngine.Vector3(-520, 100, 0);
            run.Input("frames 1");
            Assert.Equal(-300f, band.localPosition.x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MirrorHandsItsCameraViewToItsOwnMaterial()
        {
            var run = Run.Start("--add", "MeshRenderer@Mirror", "--add", "MirrorReflection@Mirror", "--field", "MirrorReflection@Mirror.targetRenderer=Mirror");
            run.Input("frames 1");
            var mirror = UnityEngine.GameObject.Find("Mirror").GetComponent<UnityEngine.Renderer>().sharedMaterial;
            // The renderer now holds its own material instance, with the reflection texture and
            // view-projection properties set on it.
            Assert.EndsWith("(Instance)", mirror.name);
            Assert.True(mirror.HasProperty("_ReflectionTex"));
            Assert.True(mirror.HasProperty("_ReflectionVP"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MirrorWithoutACameraLeavesItsMaterialAlone()
        {
            var run = Run.Start("--add", "MeshRenderer@Mirror", "--add", "MirrorReflection@Mirror", "--field", "MirrorReflection@Mirror.targetRenderer=Mirror",
                "--field", "MirrorReflection@Mirror.reflectionCamera=null");
            run.Input("frames 1");
            // With no reflection camera, the shared material never receives the reflection texture
            // property.
            Assert.False(UnityEngine.GameObject.Find("Mirror").GetComponent<UnityEngine.Renderer>().sharedMaterial.HasProperty("_ReflectionTex"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The body takes the mouse's sideways travel as speed while the button is held, and stops when it is let go.
        [Fact]
        public void DraggedBodyMovesWithTheMouseAndStopsOnRelease()
        {
            var run = Run.Start("--add", "MouseDragVelocity");
            var body = UnityEngine.Object.FindObjectOfType<UnityEngine.Rigidbody>();
            body.linearVelocity = new UnityEngine.Vector3(0, -1, 0);
            // The pointer is placed, Mouse0 is pressed and held, and one frame passes before the
            // move. That frame sets the starting mouse position.
            UnityStandIn.InputState.Place(new UnityEngine.Vector3(100, 100, 0));
            UnityStandIn.Engine.PressKey(UnityEngine.KeyCode.Mouse0);
            UnityStandIn.InputState.Hold(UnityEngine.KeyCode.Mouse0);
            run.Input("frames 1");
            // The pointer moves 30 px right and 20 px up. Only the 30 px feeds the speed, so y
            // keeps its −1.
            UnityStandIn.InputState.PointerPosition = new UnityEngine.Vector3(130, 120, 0);
            run.Input("frames 1");
            // 30 px · 10 · 1/60 s, the fall kept.
            Assert.Equal(5f, body.linearVelocity.x, 3);
            Assert.Equal(-1f, body.linearVelocity.y, 3);
            UnityStandIn.InputState.Release(UnityEngine.KeyCode.Mouse0);
            run.Input("frames 1");
            // Releasing the button zeroes the whole velocity, including the fall.
            Assert.Equal(UnityEngine.Vector3.zero, body.linearVelocity);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AlignedObjectFollowsTheMouseAndSlidesBackAtItsFloor()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "MoveAligned", "--field", "MoveAligned.position=0,1,0");
            run.Input("drag MoveAligned 200 0");
            var moved = Position(run.Show("MoveAligned"));
            // A 200 px drag moves the object to the right while it keeps its height of 1 and stays
            // at z = 0.
            Assert.True(moved[0] > 0.5f);
            Assert.Equal(1f, moved[1], 2);
            Assert.Equal(0f, moved[2], 2);

            // Far down the table (z 20 and on) at its floor it slides back toward the camera.
            var aligned = UnityEngine.GameObject.Find("MoveAligned").transform;
            // The object is put at z = 25, past 20, and below its floor at y = 0.5.
            aligned.position = new UnityEngine.Vector3(0, 0.5f, 25);
            run.Input("frames 60");
            // In 60 frames (about a second) it is raised to the floor at y = 1 and slides one unit
            // back toward the camera, from 25 to 24.
            Assert.Equal(new[] { 0f, 1f, 24f }, Position(run.Show("MoveAligned")));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // As the scene that sets a domain's magnetisation calls it.
        [Fact]
        public void DomainArrowPointsAlongItsMagnetisationAndGrowsRedWithStrength()
        {
            var run = Run.Start("--add", "MeshRenderer@Arrow", "--add", "MagneticDomainArrow@Arrow",
                "--field", "MagneticDomainArrow@Arrow.magnetization=1,0,0", "--field", "MagneticDomainArrow@Arrow.strength=0.5");
            var arrow = UnityEngine.Object.FindObjectOfType<MagneticDomainArrow>();
            arrow.UpdateVisual();
            Assert.Equal(1f, arrow.transform.forward.x, 4);
            // The length is 0.15 + 0.45 × strength, so 0.15 + 0.225 = 0.375 at a strength of 0.5.
            // The colour is grey moved halfway toward red.
            Assert.Equal(0.375f, arrow.transform.localScale.z, 4);
            Assert.Equal(UnityEngine.Color.Lerp(UnityEngine.Color.gray, UnityEngine.Color.red, 0.5f), arrow.GetComponentInChildren<UnityEngine.Renderer>().material.color);

            // A vanished magnetisation keeps the last direction.
            arrow.magnetization = UnityEngine.Vector3.zero;
            arrow.strength = 0f;
            arrow.UpdateVisual();
            Assert.Equal(1f, arrow.transform.forward.x, 4);
            // At zero strength the length drops to the 0.15 base, and the forward vector keeps its
            // last +x.
            Assert.Equal(0.15f, arrow.transform.localScale.z, 4);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // As the scene's number event calls it: each number gets its own view, drawn on the object's mesh.
        [Fact]
        public void NumberLineNumberShowsItsNumberInANewView()
        {
            var run = Run.Start("--add", "MeshRenderer@Number", "--add", "NumberLineNumber@Number");
            var number = UnityEngine.Object.FindObjectOfType<NumberLineNumber>();
            number.SetNumber("7");
            run.Input("frames 1");
            Assert.Contains("(Label) text=\"7\"", run.Show("Number"));
            var material = number.GetComponent<UnityEngine.Renderer>().sharedMaterial;
            // The material uses the URP Lit shader in the transparent queue. Its main texture is
            // the very render texture the first view draws into, named after the number.
            Assert.Equal("Universal Render Pipeline/Lit", material.shader.name);
            Assert.Equal(3000, material.renderQueue);
            var view = number.GetComponent<UnityEngine.UIElements.UIDocument>();
            Assert.Equal("Render Texture 7", view.panelSettings.targetTexture?.name);
            Assert.Same(view.panelSettings.targetTexture, material.mainTexture);

            number.SetNumber("-3");
            run.Input("frames 1");
            var views = number.GetComponents<UnityEngine.UIElements.UIDocument>();
            // The second SetNumber adds a second UIDocument instead of reusing the first, and the
            // newer one shows "−3".
            Assert.Equal(2, views.Length);
            Assert.Equal("-3", UnityEngine.UIElements.UQueryExtensions.Q<UnityEngine.UIElements.Label>(views[1].rootVisualElement).text);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A bar magnet's pole magnetises a piece of iron within its range, more strongly the nearer it is.
        [Fact]
        public void MagnetPoleMagnetisesIronWithinItsRange()
        {
            var run = Run.Start("--add", "Rigidbody@Magnet", "--add", "MagneticPole@Magnet/North", "--field", "MagneticPole@Magnet/North.isPermanent=true",
                "--add", "Rigidbody@Iron", "--add", "MagneticPole@Iron/End", "--field", "MagneticPole@Iron/End.type=South");
            var iron = UnityEngine.GameObject.Find("Iron").transform;
            var end = UnityEngine.GameObject.Find("End").GetComponent<MagneticPole>();
            iron.position = new UnityEngine.Vector3(2, 0, 0);
            run.Input("frames 2");
            // 10 / (2 + 1) · 0.8
            Assert.Equal(2.6667f, end.GetCurrentStrength(), 3);
            Assert.Equal(5f, iron.GetComponent<UnityEngine.Rigidbody>().linearDamping);
            Assert.Equal(10f, UnityEngine.GameObject.Find("North").GetComponent<MagneticPole>().GetCurrentStrength());

            iron.position = new UnityEngine.Vector3(6, 0, 0);
            run.Input("frames 2");
            // At x = 6 the iron is out of the pole's range, and its end's strength drops to 0.
            Assert.Equal(0f, end.GetCurrentStrength());
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A magnet holds still and magnetised; a piece of iron that the scene holds on it lets go when the magnet is pulled away.
        [Fact]
        public void IronLetsGoOfAMagnetPulledAway()
        {
            var run = Run.Start("--add", "MagneticLink@Magnet", "--field", "MagneticLink@Magnet.type=Magnet",
                "--add", "MeshRenderer@Iron", "--add", "MagneticLink@Iron", "--field", "MagneticLink@Iron.isAttached=true", "--field", "MagneticLink@Iron.isMagnetized=true",
                "--field", "MagneticLink@Iron.magnetizedBy=Magnet", "--field", "MagneticLink@Iron.magnetisedMat=plain,magnetised");
            var magnet = UnityEngine.GameObject.Find("Magnet");
            var iron = UnityEngine.GameObject.Find("Iron").GetComponent<MagneticLink>();
            // From the start the magnet counts as magnetised and its body is kinematic, so it
            // holds still.
            Assert.True(magnet.GetComponent<MagneticLink>().isMagnetized);
            Assert.True(magnet.GetComponent<UnityEngine.Rigidbody>().isKinematic);

            magnet.transform.position = new UnityEngine.Vector3(0.5f, 0, 0);
            run.Input("frames 2");
            Assert.True(iron.isAttached);
            // At 0.5 away the iron stays attached. At 1 it lets go, loses its magnetisation, falls
            // under gravity and goes back to "plain", the first of its two materials.
            magnet.transform.position = new UnityEngine.Vector3(1f, 0, 0);
            run.Input("frames 2");
            Assert.False(iron.isAttached);
            Assert.False(iron.isMagnetized);
            Assert.True(iron.GetComponent<UnityEngine.Rigidbody>().useGravity);
            Assert.Equal("plain", iron.GetComponent<UnityEngine.Renderer>().sharedMaterial.name);
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
