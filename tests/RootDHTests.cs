/*
 * Each fact starts one lab component, or a small group of them, through Run.Start with argument
 * pairs: "--add" places a component, optionally on a named object after "@", and "--field" wires a
 * field to an object path, a list or a value. Run.Input then drives the lab with commands such as
 * type, set, click, key, drag and frames. Results are read back through Run.Show text, the added
 * component's public fields, or scene objects found by name. The helpers StartOnCanvas,
 * StartFreeFall, StartFieldCharge and the MainCamera prefix build the argument lists that several
 * facts share. Almost every fact ends by requiring ScriptExceptions to be zero, so a lab that
 * throws in any frame fails even when its output matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Part 12 (root-d-h): the stand-alone simulations of the root files D* to H*.
    public class RootDHTests
    {
        // The job with its UI references on a separate Canvas, as a scene holds them, so a lab that
        // clears its own children keeps its controls.
        private static Run StartOnCanvas(string type, params string[] uiFields)
        {
            // The Canvas is added before the lab so that the "Canvas/{f}" paths below have a
            // parent to resolve under. Each UI field name doubles as the child's name: for
            // example, "timeSlider" wires HalfLifeManager.timeSlider to Canvas/timeSlider.
            var args = new List<string> { "--add", "UnityEngine.Canvas", "--add", type };
            // Each field adds a "--field" flag and its "Type.field=Canvas/field" value, so six
            // fields add twelve strings after the four fixed ones.
            foreach (var f in uiFields) args.AddRange(new[] { "--field", $"{type}.{f}=Canvas/{f}" });
            // The list is flattened into the params array that Run.Start expects; the order is
            // kept, so the Canvas is always added before the lab.
            return Run.Start(args.ToArray());
        }

        /// <summary>
        /// The entry is looked up by typeof(T).Name, the short name without its namespace, and cast
        /// straight to T. A fact can therefore reach the live component to read fields that
        /// Run.Show does not print.
        /// </summary>
        private static T Added<T>(Run run) where T : Component => (T)run.Player.Added[typeof(T).Name];

        // --- Half-life ---

        [Fact]
        public void HalfLifeShowsTheRemainingFractionAfterTwoHalfLives()
        {
            // All six UI references sit on the Canvas; the two input fields are typed into, and
            // the sliders and texts are read back.
            var run = StartOnCanvas("HalfLifeManager", "timeSlider", "halfLifeSlider", "statsText", "logicText", "timeInputField", "halfLifeInputField");
            // A half-life of 10 and a time of 20 give n = 20 / 10 = 2 half-lives, so the remaining
            // fraction is 0.5² = 0.25. The half-life is typed first, so the time of 20 already
            // falls inside an axis of 5 × 10 = 50.
            run.Input("type halfLifeInputField 10", "type timeInputField 20");

            Assert.Contains("= <b>2.00</b> (number of half-lives)", run.Show("logicText"));
            // The fraction is printed to four decimals and the percentage to two: 0.2500 becomes
            // 25.00%.
            Assert.Contains("<b>0.2500</b> fraction or <b>25.00%</b>", run.Show("logicText"));
            // The 900 atoms are the starting count N₀; the two typed values do not change it.
            Assert.Contains("Total atoms (N₀): <b>900</b>", run.Show("statsText"));
            // This closing check means that no script threw during startup or input, not only that
            // the texts matched.
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HalfLifeInputsAreClampedOrPutBack()
        {
            var run = StartOnCanvas("HalfLifeManager", "timeSlider", "halfLifeSlider", "statsText", "logicText", "timeInputField", "halfLifeInputField");
            // The three inputs are applied in order: a valid time of 30, unparseable text for the
            // time, and then a half-life above the maximum.
            run.Input("type timeInputField 30", "type timeInputField abc", "type halfLifeInputField 5000");

            // Unreadable text puts the slider's value back; a half-life past the maximum is clamped, and
            // the time axis then covers five half-lives.
            Assert.Contains("[input \"30.0\"]", run.Show("timeInputField"));
            // Clamped to 2000, the half-life stretches the time axis to 5 × 2000 = 10000, which
            // the next assertion reads as the slider's range.
            Assert.Contains("[input \"2000.0\"]", run.Show("halfLifeInputField"));
            // The time keeps the 30 typed first, because the rejected "abc" never replaced it.
            Assert.Contains("[slider 30 of 0..10000]", run.Show("timeSlider"));

            // A shorter half-life shrinks the time axis to its floor of 20 and pulls the time down with it.
            run.Input("set halfLifeSlider 2");
            // A half-life of 2 would give an axis of 5 × 2 = 10, which is below the floor, so the
            // maximum becomes 20. The earlier time of 30 no longer fits and is lowered to 20.
            Assert.Contains("[slider 20 of 0..20]", run.Show("timeSlider"));
            // The chained updates between the two sliders and the time axis must not throw.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- De Broglie orbitals ---

        [Fact]
        public void DeBroglieOrbitGrowsWithTheQuantumNumber()
        {
            // The simulation needs no wired fields; it builds its own objects, which Run.Show
            // later lists.
            var run = Run.Start("--add", "DeBroglieSimulation");
            // Two Up presses take the quantum number from 1 to 3, and Space unfolds the orbit so
            // that its LineRenderer appears.
            run.Input("key UpArrow", "key UpArrow", "key Space");

            // The component is read directly because quantumNumber is a public field that the
            // shown text does not print.
            var sim = Added<DeBroglieSimulation>(run);
            // Worked example: 1 + 2 = 3, which confirms that each Up press adds exactly one.
            Assert.Equal(3, sim.quantumNumber);
            // Unfolded, the orbit of radius 2 × 3² is a line one circumference long.
            var line = sim.GetComponentsInChildren<LineRenderer>().Single();
            Assert.Equal("UnfoldedOrbital", line.name);
            // An orbit of radius 18 has a circumference of 2π × 18 = 36π. Laid out as a line
            // centred on zero, its first point is at x = −18π ≈ −56.55, checked to three decimals.
            Assert.Equal(-Mathf.PI * 18f, line.GetPosition(0).x, 3);
            // The unfolded line also appears in the scene listing, not only as a component.
            Assert.Contains("UnfoldedOrbital", run.Show());

            // Three Up presses take the number from 3 to 6, and five Down presses take it back to
            // 6 − 5 = 1.
            run.Input("key UpArrow", "key UpArrow", "key UpArrow", "key DownArrow", "key DownArrow", "key DownArrow", "key DownArrow", "key DownArrow");
            // The fact expects 1 after this sequence, so every key press was counted.
            Assert.Equal(1, sim.quantumNumber);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Thermodynamic relations ---

        [Fact]
        public void AdiabaticPressureVolumeCurveIsDrawnUpToTheChosenVolume()
        {
            const string X = "DifferentRelationsBetweenThermodynamicVariables";
            // The volume slider sits under vGroup and the pressure slider under pGroup, so the
            // later check can tell which group is hidden.
            var run = Run.Start("--add", X, "--field", X + ".vSlider=vGroup/vSlider", "--field", X + ".pSlider=pGroup/pSlider");
            // A Unity Slider defaults to the range 0..1, so without this wider range the later
            // "set vSlider 2" would be clamped to 1.
            GameObject.Find("vSlider").GetComponent<Slider>().maxValue = 10;
            // A volume of 2 draws the adiabatic curve from V = 1 up to V = 2.
            run.Input("set vSlider 2");

            // p = 10 / V^1.4 from V = 1 in steps of 0.1.
            var line = Added<DifferentRelationsBetweenThermodynamicVariables>(run).lineRenderer;
            // Steps of 0.1 from 1 to 2 give 11 points, or 10 if float accumulation stops just
            // short of 2, so either count is accepted.
            Assert.InRange(line.positionCount, 10, 11);
            // At V = 1, p = 10 / 1^1.4 = 10.
            Assert.Equal(10f, line.GetPosition(0).y, 3);
            // Point 5 lies at V = 1 + 5 × 0.1 = 1.5, so p = 10 / 1.5^1.4 ≈ 5.665.
            Assert.Equal(10f / Mathf.Pow(1.5f, 1.4f), line.GetPosition(5).y, 3);
            // The constantText label shows the isothermal hint "T = constant" in this mode.
            Assert.Contains("constantText text=\"T = constant\"", run.Show());
            // The pressure group is hidden, so it is missing from the scene listing.
            Assert.DoesNotContain("pGroup", run.Show());

            // A volume of 0.5 is below the curve's start at V = 1, so no point is drawn at all.
            run.Input("set vSlider 0.5");
            // Zero positions, not a leftover curve, shows that the line is cleared when the range
            // is empty.
            Assert.Equal(0, line.positionCount);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Escape velocity ---

        [Fact]
        public void EscapeVelocityLaunchPastTheThresholdStopsTheBody()
        {
            // The controller creates its own launch body, input field, button and velocity text,
            // and the fact finds them by name.
            var run = Run.Start("--add", "EscapeVelocityController");
            // The Rigidbody is kept so its isKinematic flag can be watched across both launches.
            var body = GameObject.Find("m_LaunchObjectRB").GetComponent<Rigidbody>();
            // "fast" is not a number; after the click and 70 frames the body has not been stopped.
            run.Input("type m_Input fast", "click m_Button", "frames 70");
            // isKinematic stays false, so the unreadable launch did not take the escape path.
            Assert.False(body.isKinematic);

            // From 600 on, the body escapes: after a second it is held where it is.
            run.Input("type m_Input 700", "click m_Button", "frames 70");
            // 70 frames run past one second at 60 frames a second, so the escaped body has been
            // frozen by making it kinematic.
            Assert.True(body.isKinematic);
            // Once the body is held, the displayed speed drops to 0.00 rather than keeping the
            // launch speed.
            Assert.Contains("Velocity: 0.00", run.Show("m_VelocityText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FirstEquationOfMotionLogsTheStartingSpeed()
        {
            // Only the slider named v0Slider is used; the controller builds it on its own.
            var run = Run.Start("--add", "Equation1OfMotionUIController");
            // Run.Input returns the text logged during the input, and setting the slider must log
            // its new value 0.5. No exception check follows here.
            Assert.Contains("[Log] 0.5", run.Input("set v0Slider 0.5"));
        }
            // --- Free fall: kinetic and potential energy ---

        private static Run StartFreeFall(string type, params string[] rows)
        {
            // The lab comes first, then two field pairs per row: for example, row "M" wires inputM
            // to groupM/inputM and sliderM to groupM/sliderM.
            var args = new List<string> { "--add", type };
            // Each input sits with its slider in a row that the modes show and hide.
            foreach (var x in rows) args.AddRange(new[] { "--field", $"{type}.input{x}=group{x}/input{x}", "--field", $"{type}.slider{x}=group{x}/slider{x}" });
            // The rows given decide which inputs exist, so the potential-energy lab is started
            // without the X row.
            return Run.Start(args.ToArray());
        }

        [Fact]
        public void FreeFallKineticEnergyFollowsTheChosenSpeed()
        {
            // Five rows are wired: mass, height, time, speed and horizontal distance.
            var run = StartFreeFall("FreeFallingKineticEnergy", "M", "H", "T", "V", "X");
            // E_k = ½ × 4 × 10² = 200 J.
            run.Input("type inputM 4", "type inputV 10");

            // The verbatim string keeps the doubled backslashes, and the fact matches them exactly
            // as Run.Show prints the LaTeX result.
            Assert.Contains(@"E_k = 200\\ \\text{J}", run.Show("eq1ResultTxt"));
            // The target marker's label repeats the chosen speed with its unit.
            Assert.Contains("v = 10 m/s", run.Show("targetMarkerLabel"));

            // 130 frames are about 2.2 s of play, so the HUD clock must have left its starting "0
            // s".
            run.Input("click playButton", "frames 130");
            Assert.DoesNotContain("text=\"0 s\"", run.Show("hudTimeLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FreeFallKineticEnergyModesTakeTimeOrClampTheSpeed()
        {
            // The same five rows are used as in the previous fact, so sliderV and the mode groups
            // exist.
            var run = StartFreeFall("FreeFallingKineticEnergy", "M", "H", "T", "V", "X");
            // A speed past the ground-impact speed √(2gh) = 44.27 m/s is held there.
            run.Input("type inputM 1", "type inputV 100");
            // The slider's maximum and its value both become the impact speed, so the clamp is
            // applied to the range as well as to the value.
            Assert.Contains("[slider 44.27189 of 0..44.27189]", run.Show("sliderV"));

            // The dropdown is created with no options, so five are added here; otherwise "set
            // modeDropdown 1" would have no entry 1.
            var modes = GameObject.Find("modeDropdown").GetComponent<TMPro.TMP_Dropdown>();
            modes.AddOptions(new List<string> { "v", "t", "h/2", "x", "ground" });
            // Index 1 is "t", the time mode: the time row is shown and the speed row is hidden.
            run.Input("set modeDropdown 1");
            Assert.Contains("groupT", run.Show());
            Assert.DoesNotContain("groupV", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FreeFallPotentialEnergyIsMassTimesGTimesHeight()
        {
            // The potential-energy lab has no horizontal distance row, so X is left out.
            var run = StartFreeFall("FreeFallingPotentialEnergy", "M", "H", "T", "V");
            // E_p = 3 × 9.8 × 50 = 1470 J, so the lab uses g = 9.8 here.
            run.Input("type inputM 3", "type inputH 50");

            Assert.Contains(@"E_p = 1470\\ \\text{J}", run.Show("eq1ResultTxt"));
            // The label at the top of the drop shows the typed height.
            Assert.Contains("h = 50 m", run.Show("topHeightLabel"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Gas particles' graphs ---

        [Fact]
        public void GasParticleGraphsShowAndHideFromTheirWorldButtons()
        {
            // At the start the speed graph object is hidden, so it does not appear in the scene
            // listing.
            var run = Run.Start("--add", "GasParticlesEnergyController");
            Assert.DoesNotContain("speedGraphGO", run.Show());

            // One click on the speed button shows its graph. Two clicks on the average-speed
            // button turn that area on and then off again.
            run.Input("click speedGraphShowButton", "click averageSpeedShowButton", "click averageSpeedShowButton");
            var lab = Added<GasParticlesEnergyController>(run);
            // The flags on the component follow the clicks: true after one click, false after two.
            Assert.True(lab.showSpeedGraph);
            Assert.False(lab.showAverageSpeed);
            // The visible objects match the flags: the speed graph is listed and the average-speed
            // area is not.
            Assert.Contains("speedGraphGO", run.Show());
            Assert.DoesNotContain("averageSpeedAreaGO", run.Show());
            // The speed button's icon swaps to the hide sprite while its graph is shown;
            // Assert.Same checks that it is the same Sprite instance, not just an equal one. The
            // field name iconRenederer is used as it stands.
            Assert.Same(lab.hideGraphButtonSprite, lab.speedGraphShowButton.iconRenederer.sprite);
            Assert.Equal(0, run.ScriptExceptions);
        }
            // --- Density of shapes ---

        [Fact]
        public void DensityOfABlockIsItsMassOverItsVolume()
        {
            // The UI manager builds its own sliders, texts and shape dropdown, and the fact finds
            // them by name.
            var run = Run.Start("--add", "DensityModuleUIManager");
            // A block of mass 0.5 kg with three sides of 0.5 m.
            run.Input("set massSlider 0.5", "set dim1Slider 0.5", "set dim2Slider 0.5", "set dim3Slider 0.5");

            // V = 0.5³ = 0.125 m³, printed to four decimals.
            Assert.Contains("Volume (V) = 0.1250 m³", run.Show("realTimeMathText"));
            // ρ = 0.5 / 0.125 = 4.00 kg/m³.
            Assert.Contains("Density (ρ) = 4.00 kg/m³", run.Show("realTimeMathText"));
            // The problem text is regenerated with the values; the fact only checks that it is
            // filled in.
            Assert.Contains("A ", run.Show("problemText"));

            // A sphere takes its radius alone: the other two sliders are hidden.
            GameObject.Find("shapeDropdown").GetComponent<TMPro.TMP_Dropdown>().AddOptions(new List<string> { "Block", "Cylinder", "Sphere" });
            // Index 2 is "Sphere", picked after the three options were added above.
            run.Input("set shapeDropdown 2");
            // The second and third dimension sliders drop out of the listing once the sphere is
            // chosen.
            Assert.DoesNotContain("dim2Slider", run.Show());
            // With dim1 as the radius of 0.5, V = 4/3 × π × 0.125 ≈ 0.5236. The expected text is
            // formatted with the same F4 format as the lab's text.
            Assert.Contains($"Volume (V) = {4f / 3f * Mathf.PI * 0.125f:F4} m³", run.Show("realTimeMathText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Gravitational acceleration topics ---

        [Fact]
        public void GravitationalAccelerationTopicsStepOnEachClickAndWrap()
        {
            // The actions list names three topic objects, and each click moves one step along it.
            var run = Run.Start("--add", "GravitationalAcceleration11", "--field", "GravitationalAcceleration11.actions=topic0,topic1,topic2");
            // The click goes to the lab's own object, which acts as its button.
            run.Input("click GravitationalAcceleration11");
            // The second topic keeps the first beside it.
            Assert.Contains("topic0", run.Show());
            Assert.Contains("topic1", run.Show());

            // On the next click the second topic is replaced by the third.
            run.Input("click GravitationalAcceleration11");
            Assert.DoesNotContain("topic1", run.Show());
            Assert.Contains("topic2", run.Show());

            // A third click wraps from the last topic back to the first.
            run.Input("click GravitationalAcceleration11");
            Assert.Contains("topic0", run.Show());
            Assert.DoesNotContain("topic2", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }
            // --- DNA replication ---

        [Fact]
        public void DnaReplicationPairsEachBaseWithItsComplement()
        {
            // A bare MeshRenderer serves as the nucleotide prefab. Four base pairs with no build
            // delay and a short connector grow time let the whole helix finish within the 60
            // frames below.
            var run = Run.Start("--add", "UnityEngine.MeshRenderer", "--add", "DNAReplication", "--field", "DNAReplication.nucleotidePrefab=MeshRenderer",
                "--field", "DNAReplication.basePairs=4", "--field", "DNAReplication.buildDelay=0", "--field", "DNAReplication.connectorGrowTime=0.05");
            run.Input("frames 60");

            var dna = Added<DNAReplication>(run);
            // Each base is identified by the name of its shared material, one of baseA, baseT,
            // baseC or baseG.
            var bases = dna.GetComponentsInChildren<MeshRenderer>().Select(r => r.sharedMaterial.name).ToList();
            // Four pairs give 4 × 2 = 8 nucleotides.
            Assert.Equal(8, bases.Count);
            // Strand A is laid first, then strand B from the top down, each with the complementary base.
            var pairs = new Dictionary<string, string> { ["baseA"] = "baseT", ["baseT"] = "baseA", ["baseC"] = "baseG", ["baseG"] = "baseC" };
            // Strand B is laid from the top down, so base i pairs with base 7 − i: 0 with 7, 1
            // with 6, 2 with 5 and 3 with 4. Each pair must be complementary.
            for (int i = 0; i < 4; i++) Assert.Equal(pairs[bases[i]], bases[7 - i]);
            // The StrandB backbone line has one point per base pair, so 4.
            Assert.Equal(4, dna.transform.Find("StrandB").GetComponent<LineRenderer>().positionCount);
            Assert.Equal(0, run.ScriptExceptions);
        }
            // --- Height of a mountain from a pendulum ---

        [Fact]
        public void MountainHeightFollowsTheDropInThePendulumsG()
        {
            // The lab builds its pendulum and texts on its own, and the fact reads them by name.
            var run = Run.Start("--add", "DeterminationOfHeightOfAMountain");
            // Two frames let the lab compute g' from the pendulum's starting place.
            run.Input("frames 2");
            // At the start g' is the surface g less one band: the pendulum starts one band above the foot.
            Assert.Contains("(g') = 9.80ms", run.Show("DeterminationOfHeightOfAMountain/gText"));

            // Carried up to the top band, as a drag would: g' = 9.81 - 0.03.
            GameObject.Find("simplePendulum").transform.position = new Vector3(0, 8, 0);
            run.Input("frames 2");
            // The top band gives g' = 9.81 − 0.03 = 9.78.
            float g = 9.81f - 0.03f;
            // The gText object is found by its path under the lab, so any other object with the
            // same name is not matched.
            Assert.Contains($"(g') = {g:F2}ms", run.Show("DeterminationOfHeightOfAMountain/gText"));
            // h = (√(g / g') − 1) × R with R = 6.378 × 10⁶ m. At g' = 9.78 that is about (1.0015 −
            // 1) × 6.378 × 10⁶ ≈ 9.8 km.
            Assert.Contains($"(h) = {(Mathf.Sqrt(9.81f / g) - 1) * 6.378e+6f:F2}m", run.Show("hText"));
            Assert.Equal(0, run.ScriptExceptions);
        }
            // --- Magnetic dipoles ---

        [Fact]
        public void DipolesTurnAlongTheFieldAndItsOppositeSetAgainstIt()
        {
            // The field manager and uniform field drive three visualisers: a grid wired to the
            // paramagnet's magnetisation, and a pair grid with one up dipole and one down dipole.
            var run = Run.Start("--add", "MagneticFieldManager", "--add", "UniformMagneticField",
                "--add", "MagneticMaterial", "--field", "MagneticMaterial.type=Paramagnetic", "--field", "MagneticMaterial.susceptibility=300",
                "--add", "DipoleGridVisualizer", "--field", "DipoleGridVisualizer.material=MagneticMaterial", "--field", "DipoleGridVisualizer.dipoles=d0",
                "--add", "DipolePairGridVisualizer", "--field", "DipolePairGridVisualizer.upDipoles=up0", "--field", "DipolePairGridVisualizer.downDipoles=down0");
            // 90 frames, or 1.5 s, give the dipoles time to turn toward their targets.
            run.Input("frames 90");

            // A paramagnet at 300 K in a unit field along x: M = (300 / 300) H.
            Assert.Equal(1f, Added<MagneticMaterial>(run).magnetization.x, 3);
            // A dot product above 0.99 leaves d0 within about 8° of +x, because it turns toward
            // the field rather than snapping to it.
            Assert.True(Vector3.Dot(GameObject.Find("d0").transform.forward, Vector3.right) > 0.99f);
            // The pair dipoles are set exactly: the up one lies along the field.
            Assert.Equal(1f, Vector3.Dot(GameObject.Find("up0").transform.forward, Vector3.right), 3);
            // The down dipole is exactly opposite, with a dot product of −1.
            Assert.Equal(-1f, Vector3.Dot(GameObject.Find("down0").transform.forward, Vector3.right), 3);

            // Switched off, the field leaves the dipoles as they stand.
            Added<UniformMagneticField>(run).fieldOn = false;
            run.Input("frames 5");
            // With no field, the magnetisation is exactly the zero vector.
            Assert.Equal(Vector3.zero, Added<MagneticMaterial>(run).magnetization);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DiamagnetArrowsPointAgainstTheBarMagnetsField()
        {
            // The bar magnet supplies the field, and the diamagnetic response drives a single
            // arrow named arrow0. The magnet's poles and the material's renderer are found by name
            // below.
            var run = Run.Start("--add", "BarMagnetField",
                "--add", "MagneticMaterialResponse", "--field", "MagneticMaterialResponse.materialType=Diamagnetic", "--field", "MagneticMaterialResponse.magnet=BarMagnetField",
                "--add", "DipoleArrowVisualizer", "--field", "DipoleArrowVisualizer.material=MagneticMaterialResponse", "--field", "DipoleArrowVisualizer.arrows=arrow0");
            // The north pole to the left of the arrows, the south pole far to the right: the field runs along +x.
            GameObject.Find("northPole").transform.position = new Vector3(-1, 0, 0);
            GameObject.Find("southPole").transform.position = new Vector3(50, 0, 0);
            // The material's renderer has its material, as in the scene.
            GameObject.Find("rend").GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // 90 frames let the arrow turn to its final direction.
            run.Input("frames 90");

            // A diamagnet responds against the field, so the arrow points within about 8° of −x.
            Assert.True(Vector3.Dot(GameObject.Find("arrow0").transform.forward, Vector3.left) > 0.99f);
            Assert.Equal(0, run.ScriptExceptions);
        }
            // --- Ideal gas: pump, heater and volume handle ---

        [Fact]
        public void IdealGasPressureFollowsTheParticlesTemperatureAndWidth()
        {
            // Three drag controls drive the pump, the temperature grip and the volume wall. The
            // pump moves down from y = 2 and releases gas at half a stroke. The temperature grip
            // runs from −1 to 1 between its cool and hot ends. The wall moves along x from −10 to
            // +5, and the gas box's right side is at x = 10.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "DragPositionControl@pump", "--field", "DragPositionControl@pump.dragOffsetMax=0,2,0", "--field", "DragPositionControl@pump.position=0,2,0",
                "--add", "PumpHandle@pump", "--field", "PumpHandle@pump.pumpPercentThreshold=0.5",
                "--add", "DragPositionControl@tempGrip", "--field", "DragPositionControl@tempGrip.dragOffsetMin=0,-1,0", "--field", "DragPositionControl@tempGrip.dragOffsetMax=0,1,0",
                "--add", "TemperatureController", "--field", "TemperatureController.tempControl=tempGrip", "--field", "TemperatureController.hotPosition.position=0,1,0", "--field", "TemperatureController.coolPosition.position=0,-1,0",
                "--add", "DragPositionControl@grip", "--field", "DragPositionControl@grip.dragAxis=1,0,0", "--field", "DragPositionControl@grip.dragOffsetMin=-10,0,0", "--field", "DragPositionControl@grip.dragOffsetMax=5,0,0",
                "--add", "VolumeHandle", "--field", "VolumeHandle.handle=grip", "--field", "VolumeHandle.positionControl=grip",
                "--add", "UnityEngine.Rigidbody2D@heavyGas", "--add", "UnityEngine.CircleCollider2D@heavyGas", "--add", "GasItem@heavyGas",
                "--add", "GasProperties", "--field", "GasProperties.heavyGasItem=heavyGas", "--field", "GasProperties.gasHandle=pump",
                "--field", "GasProperties.temperatureController=TemperatureController", "--field", "GasProperties.volumeHandle=VolumeHandle", "--field", "GasProperties.volumeRightSidePosition.position=10,0,0");
            // A full stroke just before the pump's check releases 46 particles: P = nRT / 10w = 46 × 8.31 × 300 / 100.
            run.Input("frames 22", "drag pump 0 -2000", "frames 3");
            // The released particles are parented under moleculesParent, so counting its children
            // counts them.
            Assert.Equal(46, GameObject.Find("moleculesParent").transform.childCount);
            // 46 × 8.31 × 300 / 100 = 1146.78, which is shown as 1146: the whole number is cut
            // off, not rounded.
            Assert.Contains("text=\"1146Nm<sup>-2\"", run.Show("pressureText"));

            // Held at the hot end for five frames the gas warms by 1 K a frame.
            run.Input("drag tempGrip 0 2000");
            // Five frames at the hot end, at 1 K a frame, take 300 K to 305 K.
            Assert.Contains("text=\"305K\"", run.Show("temperatureText"));
            // 46 × 8.31 × 305 / 100 = 1165.89, shown as 1165.
            Assert.Contains("text=\"1165Nm<sup>-2\"", run.Show("pressureText"));

            // Cooled back, then the wall pulled out to twice the width: the pressure halves.
            run.Input("frames 40", "drag tempGrip 0 -2000", "drag grip -2000 0", "frames 2");
            Assert.Contains("text=\"300K\"", run.Show("temperatureText"));
            // 46 × 8.31 × 300 / 200 = 573.39, shown as 573, half the earlier pressure.
            Assert.Contains("text=\"573Nm<sup>-2\"", run.Show("pressureText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Density and buoyancy tank ---

        [Fact]
        public void DensityTankBlocksKeepTheirDensityAsSizeOrMassChange()
        {
            const string D = "DensitySimManager";
            // The block prefab carries a Rigidbody, a MeshRenderer and a BuoyancyObject. The water
            // object is scaled to a depth of 2. Material 0 is wood at 600 kg/m³; material 1 is
            // "Custom", whose density comes from a slider.
            var run = Run.Start("--add", "UnityEngine.Rigidbody@block", "--add", "UnityEngine.MeshRenderer@block", "--add", "BuoyancyObject@block",
                "--add", D, "--field", D + ".blockPrefab=block", "--field", D + ".waterObj.localScale=1,2,1",
                "--field", D + ".availableMaterials[0].materialName=Wood", "--field", D + ".availableMaterials[0].density=600",
                "--field", D + ".availableMaterials[1].materialName=Custom");
            // Turning on the first toggle spawns block 1, and three frames let it settle under
            // water.
            run.Input("set toggle1 true", "frames 3");
            // A wood cube of 0.5 m: 600 × 0.125 = 75 kg, all of it under water in a tank of 20 m² × 2 m.
            Assert.Contains("[slider 75 of 1..1000]", run.Show("sliderMass1"));
            // The tank holds 20 × 2 = 40 m³, or 40000 L. The submerged 0.125 m³ block adds 125 L,
            // for 40125 L.
            Assert.Contains("text=\"40125 L\"", run.Show("textWaterVolume"));

            // At a size of 1 m the wood block weighs 600 × 1³ = 600 kg.
            run.Input("set sliderSize1 1");
            Assert.Contains("[slider 600 of 1..1000]", run.Show("sliderMass1"));
            // Setting the mass instead solves for the size: (1000 / 600)^(1/3) ≈ 1.186 m, within
            // the size range 0.5..2.5.
            run.Input("set sliderMass1 1000");
            // The expected text uses the same float cube root, so it matches the printed digits
            // exactly.
            Assert.Contains($"[slider {Mathf.Pow(1000f / 600f, 1f / 3f)} of 0.5..2.5]", run.Show("sliderSize1"));

            // The second block of a custom density of 2000 sits two thirds along the gauge.
            run.Input("set dropdown2 1", "set sliderCustomDensity2 2000", "set toggle2 true", "frames 2");
            Assert.Contains("[slider 250 of 1..1000]", run.Show("sliderMass2"));
            Assert.Contains("text=\"2000\"", run.Show("gaugeText2"));
            // Choosing the custom material shows the density panel for block 2.
            Assert.Contains("customPanel2", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Force at an angle on a rough floor ---

        [Fact]
        public void ForceAtAngleAcceleratesPastFrictionAndSolvesForTheUnknown()
        {
            const string F = "ForceAtAngleSim";
            // Six modes are given by name, so "set problemMode Force" and the others can pick them
            // by their text.
            var run = Run.Start("--add", F, "--field", F + ".problemMode.options=Free,Mu,Force,Mass,Angle,Static",
                "--add", "TMPro.TextMeshProUGUI@labelTemplateY", "--add", "TMPro.TextMeshProUGUI@labelTemplateX");
            // 5 kg pushed with 40 N level (angle 0) on μ = 0.5; 58 frames, about 0.97 s, is shown
            // as "t: 1.0s".
            run.Input("type inputMass 5", "type inputForce 40", "type inputAngle 0", "type inputMu 0.5", "click simulateButton", "frames 58");
            // a = (40 - 0.5 × 5 × 9.81) / 5.
            Assert.Contains("Max Friction: 24.5N", run.Show("frictionStatsText"));
            // a = (40 − 24.525) / 5 = 3.095 m/s², shown as 3.09.
            Assert.Contains("t: 1.0s | a: 3.09 m/s²", run.Show("liveStatsText"));

            // The required force for 10 kg is μmg; too weak a force has no angle that moves the block.
            run.Input("set problemMode Force", "type inputMass 10");
            // In Force mode the force is the unknown: 0.5 × 10 × 9.81 = 49.05 N. The field is
            // filled in and disabled so it can't be typed into.
            Assert.Contains("[input \"49.05\" disabled]", run.Show("inputForce"));
            run.Input("set problemMode Angle", "type inputForce 5");
            // With only 5 N for a 10 kg block on μ = 0.5, the Angle mode reports that no angle
            // works instead of printing a number.
            Assert.Contains("Impossible (Force too weak)", run.Show("feedbackText"));
            run.Input("set problemMode Static", "type inputForce 30");
            // In Static mode 30 N is under the 49.05 N limit, so static friction equals the push.
            Assert.Contains("Fs: 30.00N (Limit: 49.05N)", run.Show("feedbackText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ForceAtAngleBlockComesToRestWhenThePushDropsBelowFriction()
        {
            const string F = "ForceAtAngleSim";
            var run = Run.Start("--add", F, "--field", F + ".problemMode.options=Free,Mu,Force,Mass,Angle,Static",
                "--add", "TMPro.TextMeshProUGUI@labelTemplateY", "--add", "TMPro.TextMeshProUGUI@labelTemplateX");
            // The same start as the previous fact, with 60 frames of sliding before the push is
            // lowered.
            run.Input("type inputMass 5", "type inputForce 40", "type inputAngle 0", "type inputMu 0.5", "click simulateButton", "frames 60");
            // 2 N is under the 24.5 N limit: the block slows to a stop and stays there.
            run.Input("type inputForce 2", "frames 240");
            // The reading stays at exactly 0.00 rather than flipping sign, so the block does not
            // slide backward once at rest.
            Assert.Contains("| a: 0.00 m/s²", run.Show("liveStatsText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- A charge let go in another charge's field ---

        private static Run StartFieldCharge(bool polarity) => Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
            "--add", "ForceFieldLineSpawner", "--field", "ForceFieldLineSpawner.charges=plus", "--field", "ForceFieldLineSpawner.chargePolarity=true", "--add", "UnityEngine.LineRenderer@linePrefab",
            "--add", "UnityEngine.BoxCollider@q", "--add", "UnityEngine.Rigidbody@q", "--add", "Utilities.ObjectDragController@q", "--field", "Utilities.ObjectDragController@q.mainCamera=Camera",
            "--add", "FieldForceMotionController@q", "--field", "FieldForceMotionController@q.fieldSpawner=ForceFieldLineSpawner", "--field", "FieldForceMotionController@q.myPolarity=" + polarity);

        [Fact]
        public void ChargeDraggedOffIsPulledByAnOppositeChargeAndPushedByALikeOne()
        {
            // StartFieldCharge puts a positive source charge named "plus" at the spawner. It also
            // adds a draggable test charge q whose polarity is the argument, where false makes it
            // opposite to the source.
            var run = StartFieldCharge(false);
            // Twelve lines leave the positive charge.
            Assert.Equal(12, GameObject.Find("ForceFieldLineSpawner").GetComponentsInChildren<LineRenderer>().Length - 1);
            // A 100-pixel drag to the right carries q off the source, and three frames let the
            // field force act.
            run.Input("drag q 100 0", "frames 3");
            var q = GameObject.Find("q");
            Assert.True(q.transform.position.x > 0.1f);
            // The opposite charge is pulled back toward the source, so its x velocity is negative.
            Assert.True(q.GetComponent<Rigidbody>().linearVelocity.x < 0);

            // A second, fresh run with a like charge replaces the first.
            run = StartFieldCharge(true);
            run.Input("drag q 100 0", "frames 3");
            // A like charge is pushed away, so its x velocity is positive.
            Assert.True(GameObject.Find("q").GetComponent<Rigidbody>().linearVelocity.x > 0);
            // This check covers only the second run; the first run's exception count was not
            // checked before it was replaced.
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Gauss's law simulator ---

        [Fact]
        public void SolidSphereArrowsOutsideTheDrawnSphereFallOffAsAPointCharge()
        {
            // The solid-sphere scenario uses a radius of 8 and up to 200 arrows; two frames later
            // the arrows exist.
            var run = Run.Start("--add", "GaussSimulator", "--field", "GaussSimulator.scenario=SolidSphereInside", "--field", "GaussSimulator.radius=8",
                "--field", "GaussSimulator.maxArrows=200");
            run.Input("frames 2");
            // Every arrow stands outside the drawn 2.5 m sphere, where the 5 µC it holds gives E = kq/r².
            var arrows = Object.FindObjectsOfType<ArrowData>();
            Assert.NotEmpty(arrows);
            foreach (var arrow in arrows)
                Assert.Equal(1f, arrow.fieldMagnitude * arrow.transform.localPosition.sqrMagnitude / (8.987742e9f * 5e-6f), 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Gravitational field intensity between two masses ---

        [Fact]
        public void FieldIntensityDistanceFollowsTheDraggedMass()
        {
            const string G = "GravitationalFieldIntensityController";
            // m2 starts at x = 2 with a right bound at x = 3. Both distance lines are given two
            // points, one at each end.
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                "--add", "M2Controller@m2", "--field", "M2Controller@m2.position=2,0,0", "--field", "M2Controller@m2.xMax=3",
                "--add", G, "--field", G + ".m2GO=m2", "--field", G + ".rLineRenderer.positionCount=2", "--field", G + ".vLineRenderer.positionCount=2");
            // At x = 2 the distance reads 2000.00 km, so each scene unit is shown as 1000 km.
            Assert.Contains("r = 2000.00km", run.Show("rText"));

            // Dragged right past its bound, m2 stops at x = 3; the r label sits midway, the V line end below m2.
            run.Input("drag m2 400 0");
            // The r label sits at x = 3 / 2 = 1.5, raised 0.2 above the line.
            Assert.Contains("r = 3000.00km\" pos=(1.50, 0.20, 0.00)", run.Show("rText"));
            // V = G / r² = 6.6743e-11 / 3000², far below two decimals, reads in scientific notation.
            Assert.Contains("V = 7.42E-018", run.Show("vText"));
            // The V line's end is exactly at x = 3, 0.5 below m2.
            Assert.Equal(new Vector3(3, -0.5f, 0), Added<GravitationalFieldIntensityController>(run).vLineRenderer.GetPosition(1));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Gravity picked from a list ---

        [Fact]
        public void GravityDropdownReadsTheValueInBracketsOrZero()
        {
            // The options carry their gravity in brackets; "Space" has none.
            var run = Run.Start("--add", "GravityDropdownTMP", "--field", "GravityDropdownTMP.dropdown.options=Earth (9.81),Moon (1.62),Space");
            // A mass of 10 and option 1, "Moon (1.62)".
            run.Input("set massSlider 10", "set dropdown 1");
            // The calculation shows the mass and the parsed gravity, each to two decimals.
            Assert.Contains("10.00 kg * 1.62 m/s<sup>2</sup>", run.Show("calculationText"));

            // An option with no number in brackets leaves no gravity.
            run.Input("set dropdown Space");
            // With no bracketed number, gravity falls back to 0.00 instead of keeping the Moon's
            // value.
            Assert.Contains("10.00 kg * 0.00 m/s<sup>2</sup>", run.Show("calculationText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Energy levels of Bohr's atom ---

        [Fact]
        public void EnergyLevelsShowTheChosenOrbitsEnergyRadiusAndSpeed()
        {
            // Five energy levels in eV, a slider from 1 to 5, and eight transitions named
            // "upper-lower". The energy-level controller shares an object with the atom
            // controller.
            var run = Run.Start("--add", "BohrsAtomModel", "--field", "BohrsAtomModel.energyLevels=-13.6,-3.4,-1.51,-0.85,-0.54",
                "--add", "BohrsAtomModelController", "--field", "BohrsAtomModelController.bohrsAtomModel=BohrsAtomModel",
                "--field", "BohrsAtomModelController.energyLevelSlider.minValue=1", "--field", "BohrsAtomModelController.energyLevelSlider.maxValue=5",
                "--field", "BohrsAtomModelController.transitionDropdown.options=2-1,3-1,4-1,3-2,4-2,5-2,4-3,5-3",
                "--add", "EnergyLevelsController@BohrsAtomModelController");
            // Level 3 selects the third entry, −1.51 eV.
            run.Input("set energyLevelSlider 3");
            // r = 3² × 0.53; v = e / √(4π ε₀ m r).
            Assert.Contains("radiusValue text=\"4.77\"", run.Show());
            Assert.Contains("energyLevelValue text=\"-1.51\"", run.Show());
            // The expected speed is computed with the same constants and the .NET "E2" format, so
            // the strings match.
            Assert.Contains($"velocityValue text=\"{1.6e-19f / Mathf.Sqrt(4 * Mathf.PI * 8.85e-12f * 9.1e-31f * 4.77f):E2}\"", run.Show());

            // The transition from 4 to 3 starts the electron on the fourth orbit.
            run.Input("set transitionDropdown 4-3");
            Assert.Contains("energyLevelValue text=\"-0.85\"", run.Show());
            // 4² × 0.53 = 8.48, and the energy is the fourth entry, −0.85.
            Assert.Contains("radiusValue text=\"8.48\"", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- A full oscillation marked on a wave ---

        [Fact]
        public void FullOscillationMarksTwoPeaksOneWaveApart()
        {
            // The edge moves at speed 4; from the first peak at π/8 s, the next comes one period
            // of π/2 s later, at about 1.96 s.
            var run = Run.Start("--add", "TransverseWaveEdge", "--field", "TransverseWaveEdge.speed=4", "--add", "FullOscilationSimDefinition");
            // The first peak (t = π/8 s) gets a bar; the next, one period on, a second bar and the label.
            run.Input("frames 30");
            // The parentheses are escaped in the pattern so that "(Clone)" is matched literally.
            Assert.Single(Regex.Matches(run.Show("FullOscilationSimDefinition"), @"ver_Bar\(Clone\)"));
            Assert.DoesNotContain("text3D(Clone)", run.Show("FullOscilationSimDefinition"));
            // 130 frames in all, about 2.17 s, pass the second peak as well.
            run.Input("frames 100");
            Assert.Equal(2, Regex.Matches(run.Show("FullOscilationSimDefinition"), @"ver_Bar\(Clone\)").Count);
            Assert.Contains("text3D(Clone)", run.Show("FullOscilationSimDefinition"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Electric potential map ---

        [Fact]
        public void PotentialMapIsRedByAPositiveChargeAndBlueByANegativeOne()
        {
            // The positive charge is at (−1.5, −1.5) and the negative one at (1.5, 1.5), on an 8 ×
            // 8 map whose signs are +1 and −1.
            var run = Run.Start("--add", "UnityEngine.BoxCollider@plus", "--field", "UnityEngine.BoxCollider@plus.position=-1.5,-1.5,0",
                "--add", "UnityEngine.BoxCollider@minus", "--field", "UnityEngine.BoxCollider@minus.position=1.5,1.5,0",
                "--add", "ForceFieldLineSpawner", "--field", "ForceFieldLineSpawner.charges=plus,minus", "--field", "ForceFieldLineSpawner.chargePolarity=true,false", "--add", "UnityEngine.LineRenderer@linePrefab",
                "--add", "UnityEngine.MeshRenderer@map", "--add", "ElectricPotentialMapCPU@map", "--field", "ElectricPotentialMapCPU@map.fieldSpawner=ForceFieldLineSpawner",
                "--field", "ElectricPotentialMapCPU@map.resolution=8", "--field", "ElectricPotentialMapCPU@map.chargeSigns=1,-1");
            // Two frames let the map be computed before its pixels are read.
            run.Input("frames 2");

            // Texel (1, 1) lies by the positive charge, texel (6, 6) by the negative one (the blank material
            // has no texture slot, so the map is read where the lab keeps it).
            var map = (Texture2D)typeof(ElectricPotentialMapCPU).GetField("mapTex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameObject.Find("map").GetComponent<ElectricPotentialMapCPU>());
            // Red high and blue low near the positive charge.
            Assert.True(map.GetPixel(1, 1).r > 0.5f && map.GetPixel(1, 1).b < 0.1f);
            // The opposite near the negative charge: blue high and red low.
            Assert.True(map.GetPixel(6, 6).b > 0.5f && map.GetPixel(6, 6).r < 0.1f);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Gravity toward a dragged Earth ---

        private static readonly string[] MainCamera = { "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10" };

        [Fact]
        public void GravityPointsFromTheSecondSphereToTheDraggedEarth()
        {
            // The Earth starts at (0, 2, 0), so gravity points along +y toward it.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "EarthController@earth", "--field", "EarthController@earth.position=0,2,0",
                "--add", "GravitationalFieldController", "--field", "GravitationalFieldController.sphere1GO=earth" }).ToArray());
            // normalized(0, 2, 0) × 9.81 = (0, 9.81, 0).
            Assert.Equal(new Vector3(0, 9.81f, 0), Physics.gravity);

            // A 200-pixel drag to the right moves the Earth off the vertical axis.
            run.Input("drag earth 200 0");
            var earth = GameObject.Find("earth").transform.position;
            Assert.True(earth.x > 1);
            // Gravity keeps a magnitude of 9.81 and follows the Earth's direction from the origin.
            Assert.Equal(earth.normalized * 9.81f, Physics.gravity);
            // The field object is kept at the Earth's position.
            Assert.Equal(earth, GameObject.Find("gravitationalField").transform.position);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- A spring pulled by hand ---

        [Fact]
        public void SpringStretchesToTheHandThatPullsIt()
        {
            // The hand starts at y = −1 and serves as the spring's bottom end.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "HandPushController@hand", "--field", "HandPushController@hand.position=0,-1,0",
                "--add", "ElasticityController", "--field", "ElasticityController.springBottomGO=hand" }).ToArray());
            run.Input("frames 1");
            // The spring's y scale equals the distance to the hand: −(−1) = 1.
            Assert.Equal(1f, Added<ElasticityController>(run).transform.localScale.y, 3);

            // Dragged 200 pixels down, the hand goes below y = −2 and the spring stretches to
            // reach it.
            run.Input("drag hand 0 -200", "frames 1");
            float hand = GameObject.Find("hand").transform.position.y;
            Assert.True(hand < -2);
            // The scale is the negated hand height, so it stays positive.
            Assert.Equal(-hand, Added<ElasticityController>(run).transform.localScale.y, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- A damped wave drawn once the pulled mass is let go ---

        [Fact]
        public void DampedWaveStartsWhenThePulledMassIsReleased()
        {
            // The mass has a Rigidbody and a vertical pull controller, and the wave component
            // draws through a LineRenderer on its own object.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "UnityEngine.Rigidbody@mass", "--add", "ObjectPullControllerY@mass", "--add", "DeformSineWave" }).ToArray());
            var line = Added<DeformSineWave>(run).GetComponent<LineRenderer>();
            run.Input("frames 10");
            // Before any release, the wave's line stays disabled.
            Assert.False(line.enabled);

            // Released, the wave restarts: 2 units/s at a point each 0.1 unit, the height decaying as e^(-0.1 t).
            run.Input("drag mass 0 -100", "frames 30");
            // After the drag is released, the line is turned on.
            Assert.True(line.enabled);
            // In 0.5 s the wave travels 2 × 0.5 = 1 unit, which gives about ten points 0.1 apart.
            Assert.InRange(line.positionCount, 9, 11);
            // The front point can be no higher than e^(−0.04), the envelope after 0.4 s.
            Assert.True(Mathf.Abs(line.GetPosition(line.positionCount - 1).y) <= Mathf.Exp(-0.1f * 0.4f));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- The DNA helix and its camera ---

        [Fact]
        public void HelixCameraTurnsAroundTheHelixWithTheArrowKeys()
        {
            // The camera starts 10 units in front of the helix on −z.
            var run = Run.Start("--add", "DnaHelixGenerator", "--add", "Camera", "--field", "Camera.position=0,0,-10", "--add", "DBCameraController@Camera");
            // Three Left presses and one Right press leave a net turn of two frames.
            run.Input("key LeftArrow", "key LeftArrow", "key LeftArrow", "key RightArrow");
            // Two frames' net turn at 20°/s about the vertical axis, at the same distance.
            var camera = GameObject.Find("Camera").transform.position;
            // Orbiting keeps the camera 10 units from the centre.
            Assert.Equal(10f, camera.magnitude, 3);
            // −10 × sin(2 × 20 / 60°) = −10 × sin(0.667°) ≈ −0.116.
            Assert.Equal(-10f * Mathf.Sin(2 * 20f / 60f * Mathf.Deg2Rad), camera.x, 3);

            // The strands stand opposite each other around the axis.
            var helix = Added<DnaHelixGenerator>(run);
            // Each strand is drawn with 100 points.
            Assert.Equal(100, helix.strand1.positionCount);
            // At point 7 the strands mirror each other in x across the axis.
            Assert.Equal(-helix.strand1.GetPosition(7).x, helix.strand2.GetPosition(7).x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FerrimagnetPairsSetTheirSmallerHalfAgainstTheField()
        {
            // Here the poles are given as separate transforms, placed so that the field runs along
            // +x at the arrows.
            var run = Run.Start("--add", "UnityEngine.Transform@northPole", "--field", "UnityEngine.Transform@northPole.position=-1,0,0",
                "--add", "UnityEngine.Transform@southPole", "--field", "UnityEngine.Transform@southPole.position=50,0,0",
                "--add", "BarMagnetField", "--field", "BarMagnetField.northPole=northPole", "--field", "BarMagnetField.southPole=southPole",
                "--add", "MagneticMaterialResponse", "--field", "MagneticMaterialResponse.materialType=Ferrimagnetic", "--field", "MagneticMaterialResponse.magnet=BarMagnetField",
                "--add", "DipolePairVisualizer", "--field", "DipolePairVisualizer.material=MagneticMaterialResponse", "--field", "DipolePairVisualizer.upArrows=up0", "--field", "DipolePairVisualizer.downArrows=down0");
            // Two frames are enough, because the pair arrows are set directly rather than turned
            // over time.
            run.Input("frames 2");

            // The field runs along +x from the north pole: the larger arrow along it, the smaller against it.
            var up = GameObject.Find("up0").transform;
            var down = GameObject.Find("down0").transform;
            Assert.Equal(1f, Vector3.Dot(up.forward, Vector3.right), 3);
            Assert.Equal(-1f, Vector3.Dot(down.forward, Vector3.right), 3);
            // The smaller half of the ferrimagnetic pair is scaled to 0.6 on every axis.
            Assert.Equal(Vector3.one * 0.6f, down.localScale);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Small helpers of the labs' scenes ---

        [Fact]
        public void WobblingArrowTurnsTowardTheFieldOfTheCharge()
        {
            // The charge sits at the origin and the field arrow at (0, 2, 0). The wobble rotator
            // takes its direction from that arrow.
            var run = Run.Start("--add", "UnityEngine.BoxCollider@plus",
                "--add", "ForceFieldArrow", "--field", "ForceFieldArrow.charges=plus", "--field", "ForceFieldArrow.chargePolarity=true", "--field", "ForceFieldArrow.position=0,2,0",
                "--add", "DirectionalWobbleRotator", "--field", "DirectionalWobbleRotator.directionSource=ForceFieldArrow");
            var arrow = Added<DirectionalWobbleRotator>(run).transform;
            // The starting angle from +y is the baseline that the later swing is measured against.
            float before = Vector3.Angle(arrow.forward, Vector3.up);
            run.Input("frames 60");

            // The field arrow points straight away from the charge; the wobbling one has swung toward it.
            Assert.Equal(Vector3.up, Added<ForceFieldArrow>(run).GetDirection());
            // After one second the wobbling arrow has closed more than 10° of the gap.
            Assert.True(Vector3.Angle(arrow.forward, Vector3.up) < before - 10);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DragRotateTurnsTheModelWithinItsLimits()
        {
            // The camera prefix is added because the drag needs a main camera.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "DragRotate" }).ToArray());
            run.Input("drag DragRotate 30 0");
            // Each frame turns −Δx × 20 × 1/60 degrees about y: 30 pixels give −10°.
            Assert.Equal(350f, Added<DragRotate>(run).transform.localEulerAngles.y, 2);

            // A 300-pixel drag would turn the model 100°, so the 25° reading is the limit on the x
            // axis.
            run.Input("drag DragRotate 0 -300");
            Assert.Equal(25f, Added<DragRotate>(run).transform.localEulerAngles.x, 2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DropSpawnerLetsADropFallEveryThreeSeconds()
        {
            // The spawner is placed at (0, 5, 0), where its drops appear.
            var run = Run.Start("--add", "DropSpawner", "--field", "DropSpawner.position=0,5,0");
            // 185 frames are just over three seconds.
            run.Input("frames 185");
            // Two clones still at the spawn point means one drop at the start and a second after
            // three seconds.
            Assert.Equal(2, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == "Prefab(Clone)" && t.position == new Vector3(0, 5, 0)));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DynamicLineJoinsItsTwoMovingEnds()
        {
            // With lineRenderer null, the line is taken from the lab's own object, as the
            // GetComponent below reads it.
            var run = Run.Start("--add", "DynamicLineRender", "--field", "DynamicLineRender.lineRenderer=null",
                "--add", "DisableToggleObjectBasedOnReferences", "--field", "DisableToggleObjectBasedOnReferences.targetObject=panel");
            // The end point is moved directly, and one frame lets the line follow it.
            GameObject.Find("endPoint").transform.position = new Vector3(3, 4, 0);
            run.Input("frames 1");
            var line = Added<DynamicLineRender>(run).GetComponent<LineRenderer>();
            Assert.Equal(new Vector3(3, 4, 0), line.GetPosition(1));
            // The start stays at the lab's own position, the origin.
            Assert.Equal(Vector3.zero, line.GetPosition(0));

            // The panel is hidden while the helper stands, and shown again once it is switched off.
            Assert.DoesNotContain("panel", run.Show());
            // Disabling the component is enough to show the panel, with no frame run in between.
            Added<DisableToggleObjectBasedOnReferences>(run).enabled = false;
            Assert.Contains("panel", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ShaderPotentialMapHandsTheChargesPlacesAndSignsToItsMaterial()
        {
            // The charges are at (−2.5, 0) and (2.5, 2.5), with signs +1 and −1, on a panel that
            // spans 5 units centred on the origin.
            var run = Run.Start("--add", "UnityEngine.BoxCollider@plus", "--field", "UnityEngine.BoxCollider@plus.position=-2.5,0,0",
                "--add", "UnityEngine.BoxCollider@minus", "--field", "UnityEngine.BoxCollider@minus.position=2.5,2.5,0",
                "--add", "ForceFieldLineSpawner", "--field", "ForceFieldLineSpawner.charges=plus,minus", "--field", "ForceFieldLineSpawner.chargePolarity=true,false",
                "--add", "UnityEngine.LineRenderer@linePrefab", "--add", "UnityEngine.MeshRenderer@panel", "--add", "ElectricPotentialMap@panel", "--field", "ElectricPotentialMap@panel.fieldSpawner=ForceFieldLineSpawner",
                "--field", "ElectricPotentialMap@panel.chargeSigns=1,-1");
            run.Input("frames 1");
            var material = GameObject.Find("panel").GetComponent<Renderer>().material;
            // The material is told how many charges to read, 2.
            Assert.Equal(2f, material.GetFloat("_ChargeCount"));
            // Each charge is a texel: its place across the 5-unit panel, and its sign in blue.
            var charges = (Texture2D)typeof(ElectricPotentialMap).GetField("chargeTex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameObject.Find("panel").GetComponent<ElectricPotentialMap>());
            // The positive charge: x = −2.5 maps to 0, y = 0 maps to 128 (half of 255, rounded),
            // and sign +1 maps to 255 in blue.
            Assert.Equal(new Color32(0, 128, 255, 255), (Color32)charges.GetPixel(0, 0));
            // The negative charge: x and y of 2.5 both map to 255, and sign −1 maps to 0 in blue.
            Assert.Equal(new Color32(255, 255, 0, 255), (Color32)charges.GetPixel(1, 0));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FollowersKeepTheirOffsetAndTheBeamReachesTheMass()
        {
            // The follower starts at (1, 2, 0), offset from the mass at the origin, and does not
            // follow y. The beam ends on the mass, and the two FPS counters report the frame rate.
            var run = Run.Start("--add", "UnityEngine.SphereCollider@mass", "--add", "FollowWithOffsets", "--field", "FollowWithOffsets.target=mass",
                "--field", "FollowWithOffsets.position=1,2,0", "--field", "FollowWithOffsets.followY=false",
                "--add", "EnergyVisualizer", "--field", "EnergyVisualizer.massObject=mass", "--add", "FPSCount", "--add", "FPSDISPLAY");
            // The mass is moved directly to (5, 5, 5).
            GameObject.Find("mass").transform.position = new Vector3(5, 5, 5);
            run.Input("frames 60");
            // x = 5 + 1 = 6 and z = 5 + 0 = 5, while y keeps its own 2.
            Assert.Equal(new Vector3(6, 2, 5), Added<FollowWithOffsets>(run).transform.position);
            Assert.Equal(new Vector3(5, 5, 5), Added<EnergyVisualizer>(run).energyBeam.GetPosition(1));
            // One second at 60 frames a second reads 60 or 61, depending on how the counter's
            // window lines up.
            Assert.Matches("^6[01] FPS$", Added<FPSCount>(run).fpsText.text);
            Assert.Matches("^FPS: 6[01]$", Added<FPSDISPLAY>(run).fpsText.text);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FieldArrowTurnsWhenTheChargeIsDraggedPastIt()
        {
            // The positive charge at the origin is draggable, and the arrow sits at (1, 0, 0).
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "UnityEngine.BoxCollider@plus", "--add", "Utilities.ObjectDragController@plus", "--field", "Utilities.ObjectDragController@plus.mainCamera=Camera",
                "--add", "FroceArrowPoint", "--field", "FroceArrowPoint.charges=plus", "--field", "FroceArrowPoint.position=1,0,0" }).ToArray());
            run.Input("frames 1");
            var arrow = Added<FroceArrowPoint>(run);
            // At first the field at the arrow points away from the charge, along +x.
            Assert.Equal(Vector3.right, arrow.CurrentFieldDirection);

            // 800 pixels carry the charge past x = 1, and 30 frames let it settle.
            run.Input("drag plus 800 0", "frames 30");
            Assert.True(GameObject.Find("plus").transform.position.x > 1);
            // With the charge now to the arrow's right, the field there points along −x.
            Assert.Equal(Vector3.left, arrow.CurrentFieldDirection);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GridsLayTheirBubblesAndDashes()
        {
            // The bubble grid lays 16 clones, one of them at (4.5, 4.5, 0). The dashed grid uses
            // xMax = 2.
            var run = Run.Start("--add", "GridPositionMover", "--add", "HyphenedGrid", "--field", "HyphenedGrid.xMax=2");
            Assert.Equal(16, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == "gridObject(Clone)"));
            Assert.NotNull(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).FirstOrDefault(t => t.name == "gridObject(Clone)" && t.position == new Vector3(4.5f, 4.5f, 0)));
            // Three vertical dashes from x = 0 to 2 zig-zagging, then three rows from y = 1 down to -1, each starting where the last ended.
            var line = Added<HyphenedGrid>(run).lineRenderer;
            // Three vertical dashes and three rows at two points each make 12 points.
            Assert.Equal(12, line.positionCount);
            // Point 2 starts the second dash at (1, 1, 0).
            Assert.Equal(new Vector3(1, 1, 0), line.GetPosition(2));
            // Point 8 is on the rows and passes through the origin.
            Assert.Equal(new Vector3(0, 0, 0), line.GetPosition(8));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- The lens scene built in code ---

        [Fact]
        public void LensSceneSetupBuildsAConvergingOrDivergingLens()
        {
            // The scene builder needs a main camera, which it turns orthographic.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "ExampleSceneSetup" }).ToArray());
            run.Input("frames 2");
            // A thin lens of n = 1.5 and radii ±0.5: f = 1 / ((n − 1)(1/R1 − 1/R2)) = 0.5.
            var lens = GameObject.Find("OpticalLens").GetComponent<LensModel>();
            // 1 / ((1.5 − 1) × (1/0.5 + 1/0.5)) = 1 / (0.5 × 4) = 0.5.
            Assert.Equal(0.5f, lens.FocalLength, 3);
            Assert.True(Camera.main.orthographic);
            // The chosen preset is printed to the run's output.
            Assert.Contains("preset: BasicConvergingLens", run.Output);

            // A second run with the diverging preset, this time with no camera prefix.
            run = Run.Start("--add", "ExampleSceneSetup", "--field", "ExampleSceneSetup.preset=StrongDivergingLens");
            run.Input("frames 2");
            // A diverging lens has a negative focal length.
            Assert.True(GameObject.Find("OpticalLens").GetComponent<LensModel>().FocalLength < 0);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Daughter strands emitted as the fork scrolls ---

        [Fact]
        public void DaughterPairsAreEmittedEachSpacingOfScrolledStrand()
        {
            // The emitter has three pooled pairs and no Okazaki pool.
            var run = Run.Start("--add", "ReplicationConveyor", "--add", "DaughterPairEmitter", "--field", "DaughterPairEmitter.m_Conveyor=ReplicationConveyor",
                "--field", "DaughterPairEmitter.m_Pool=pair0,pair1,pair2", "--field", "DaughterPairEmitter.m_OkazakiPool=null");
            // includeInactive is true, so the pairs not yet emitted are found as well.
            var pool = GameObject.Find("DaughterPairEmitter").GetComponentsInChildren<ScrollingPair>(true);
            // The fork scrolls 0.3 a second and a pair leaves each 0.12: the first at once, the second 0.4 s on.
            run.Input("frames 20");
            Assert.Equal(new[] { true, false, false }, pool.Select(p => p.IsActive));
            // 30 frames, or 0.5 s, pass the 0.4 s mark for the second pair.
            run.Input("frames 10");
            Assert.Equal(new[] { true, true, false }, pool.Select(p => p.IsActive));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void HeatingGraphLabelsItsAxesFromItsRange()
        {
            // The plotter is placed under the Canvas, with axes of 60 s and 100 °C.
            var run = Run.Start("--add", "UnityEngine.Canvas", "--add", "Canvas/GraphPlotter", "--field", "GraphPlotter.maxTime=60", "--field", "GraphPlotter.maxTemp=100");
            var labels = run.Show("GraphPlotter");
            // The time axis is labelled at its half and its end.
            Assert.Contains("lbl text=\"30s\"", labels);
            Assert.Contains("lbl text=\"60s\"", labels);
            Assert.Contains("lbl text=\"100°C\"", labels);
            // No label goes past the 100 °C maximum.
            Assert.DoesNotContain("120°C", labels);
            // A "Melting" marker is also among the plotter's children.
            Assert.Contains("Melting", labels);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Newton's law of gravitation ---

        [Fact]
        public void GravitationalForceFollowsTheMassesAndTheInverseSquareOfDistance()
        {
            const string G = "GravityLabManager";
            // The slider ranges are widened for the masses, the distance and the heights. The
            // orbit, apple and graph views are left null.
            var run = Run.Start("--add", G, "--field", G + ".m1Slider.maxValue=1000", "--field", G + ".m2Slider.maxValue=1000",
                "--field", G + ".dSlider.minValue=1", "--field", G + ".dSlider.maxValue=20", "--field", G + ".MSlider.maxValue=100", "--field", G + ".RSlider.maxValue=100",
                "--field", G + ".hSlider.maxValue=20000", "--field", G + ".orbitView=null", "--field", G + ".appleView=null", "--field", G + ".graphView=null");
            // 6.673 × 10⁻¹¹ × 100 × 200 / 6² ≈ 3.707 × 10⁻⁸ N, the default masses and distance.
            Assert.Contains("F = <b>3.707×10⁻⁸ N</b>", run.Show("workText"));

            // Twice the distance, a quarter of the force; unreadable text keeps the mass.
            run.Input("type dInput 12", "type m1Input abc");
            // 3.707 × 10⁻⁸ / 4 ≈ 9.268 × 10⁻⁹ N.
            Assert.Contains("text=\"9.268×10⁻⁹ N\"", run.Show("bigValue"));
            Assert.Contains("[input \"100\"]", run.Show("m1Input"));
            // Setting the slider for m2 updates the worked formula shown in workText.
            run.Input("set m2Slider 400");
            Assert.Contains("(6.673×10⁻¹¹ × 100 × 400) / 12²", run.Show("workText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GravitySimComputesTheForceBetweenDraggedBodiesAndGAtAHeight()
        {
            // The objects mode is the default; the planet mode is picked later by its name.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "GravitySim", "--field", "GravitySim.modeDropdown.options=Objects,Planet" }).ToArray());
            // Two bodies of radius 0.35 can't come closer than 0.72 m between centres.
            Assert.Contains("d (center-to-center) = 0.72 m", run.Show("objectResultText"));

            // The typed m1 and distance recompute the force, shown in E notation.
            run.Input("type m1Input 1000", "type dInput 2");
            Assert.Contains("F = 1.669E-7 N", run.Show("objectResultText"));
            // Dragged away, the body sets the distance.
            run.Input("drag body2 200 0");
            // The expected distance is read from the bodies' x positions after the drag.
            float d = GameObject.Find("body2").transform.position.x - GameObject.Find("body1").transform.position.x;
            Assert.Contains($"d (center-to-center) = {d:F2} m", run.Show("objectResultText"));

            // One Earth radius up, g falls to a quarter.
            run.Input("set modeDropdown Planet", "type heightInput 6371000");
            // (R / 2R)² = 0.25, so g = 2.4550 m/s² is a quarter of the surface value.
            Assert.Contains("g = 2.4550 m/s²  (g/g₀ = 0.250)", run.Show("planetResultText"));
            // The objects mode's UI is hidden in planet mode.
            Assert.DoesNotContain("objectModeUIRoot", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Heat engine efficiency ---

        [Fact]
        public void HeatEngineEfficiencyIsOneLessTheRatioOfHeats()
        {
            // The lab builds its two input fields and the result text on its own.
            var run = Run.Start("--add", "HeatEngineEfficiency");
            run.Input("type q1InputField 1000", "type q2InputField 600");
            // 1 − 600 / 1000 = 0.40, shown as 40.00.
            Assert.Contains("text=\"40.00\"", run.Show("result"));
            // Unreadable text for Q₂ replaces the number with an error message.
            run.Input("type q2InputField lots");
            Assert.Contains("Invalid Input for Q<sub>2</sub>", run.Show("result"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- The Fahrenheit thermometer ---

        [Fact]
        public void FahrenheitThermometerRisesAsItIsDraggedUp()
        {
            // The scale is dragged with a main camera, which the prefix adds.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "FahrenheitScale" }).ToArray());
            var scale = Added<FahrenheitScale>(run);
            // A column at scale 1 of 2 stands at 671 / 2 − 459 °F.
            Assert.Equal(-123.5f, scale.temperature, 2);
            // A 100-pixel drag up raises the reading by 10 °F.
            run.Input("drag FahrenheitScale 0 100", "frames 1");
            Assert.Equal(-113.5f, scale.temperature, 2);
            // The column's y scale is (T + 459) × 2 / 671 = 345.5 × 2 / 671 ≈ 1.030.
            Assert.Equal((-113.5f + 459) * 2 / 671f, scale.scale.transform.localScale.y, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- g from a simple pendulum carried up ---

        [Fact]
        public void PendulumCarriedUpFindsASmallerGAndALongerPeriod()
        {
            // The draggable pendulum is wired to the lab that reads its height.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "Dragger@pendulum",
                "--add", "DeterminationOfGBySimplePendulum", "--field", "DeterminationOfGBySimplePendulum.simplePendulum=pendulum" }).ToArray());
            // At the start one band (of 12.25 / 3) above the foot: g = 9.81 − 0.01.
            Assert.Contains("(g) = 9.80", run.Show("gText"));

            // A 400-pixel drag lifts the pendulum across at least one band.
            run.Input("drag pendulum 0 400");
            float y = GameObject.Find("pendulum").transform.position.y;
            // The band is floor((y + 4.25) / (12.25 / 3)), and each band takes 0.01 off 9.81.
            float g = 9.81f - 0.01f * Mathf.Floor((y + 4.25f) / (12.25f / 3));
            Assert.Contains($"(g) = {g:F2}", run.Show("gText"));
            // T = 2π / √g, the period of a 1 m pendulum.
            Assert.Contains($"(T) = {2 * Mathf.PI / Mathf.Sqrt(g):F4}", run.Show("TText"));
            // g must have moved off 9.80, so the drag crossed a band.
            Assert.NotEqual(9.80f, g, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GoldFoilIsLaidAsAGridAndTheEarthSinksSteadily()
        {
            // A 2 × 3 foil, the Earth's descent, and the demo scene's controller.
            var run = Run.Start("--add", "GoldFoilGenerator", "--field", "GoldFoilGenerator.rows=2", "--field", "GoldFoilGenerator.cols=3",
                "--add", "EarthMoveDown", "--add", "DemoSceneController");
            run.Input("frames 60");
            // Six nuclei centred on the foil, 0.8 apart.
            var nuclei = Added<GoldFoilGenerator>(run).GetComponentsInChildren<Transform>().Where(t => t.name == "nucleusPrefab(Clone)").Select(t => t.localPosition).ToList();
            Assert.Equal(6, nuclei.Count);
            // The columns sit at −0.8, 0 and 0.8, and the rows at −0.4 and 0.4.
            Assert.Contains(new Vector3(-0.8f, -0.4f, 0), nuclei);
            Assert.Contains(new Vector3(0.8f, 0.4f, 0), nuclei);
            // 0.2 units a second.
            Assert.InRange(Added<EarthMoveDown>(run).transform.position.y, -0.22f, -0.19f);
            // The demo scene starts with its close button hidden.
            Assert.DoesNotContain("closeBtn", run.Show("DemoSceneController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void EquipartitionAtomsGoToTheirPlacesThenStartOver()
        {
            // The target place is at (1, 0, 0), and the atom is found below by its name.
            var run = Run.Start("--add", "UnityEngine.BoxCollider@place0", "--field", "UnityEngine.BoxCollider@place0.position=1,0,0",
                "--add", "EquipartitionController", "--field", "EquipartitionController.atomTransform=atom0", "--field", "EquipartitionController.targetTransform=place0");
            var atom = GameObject.Find("atom0").transform;
            // At 5 units a second the atom reaches its place in about twelve frames and waits there.
            run.Input("frames 20");
            // 1 / 5 = 0.2 s, or 12 frames, so after 20 frames the atom waits within 0.1 of its
            // place.
            Assert.True(Vector3.Distance(atom.position, new Vector3(1, 0, 0)) < 0.1f);
            // After a second beside it, every atom goes back to the start.
            bool restarted = false;
            // Single frames are stepped, up to 70, until the atom is back near x = 0, and the loop
            // stops early once it is.
            for (int i = 0; i < 70 && !restarted; i++) { run.Input("frames 1"); restarted = atom.position.x < 0.2f; }
            Assert.True(restarted);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ElectronBeamIsSteeredToTheAnodeAndNarrowsNearIt()
        {
            // The anode target is 3 units up.
            var run = Run.Start("--add", "ElectronBeamFocuser", "--field", "ElectronBeamFocuser.anodeTarget.position=0,3,0");
            // Electrons that the gun's particle system sends out.
            var beam = Added<ElectronBeamFocuser>(run).GetComponent<ParticleSystem>();
            // Three electrons are emitted directly, rather than waiting for the system's own
            // emission.
            beam.Emit(3);
            run.Input("frames 1");

            var electrons = new ParticleSystem.Particle[3];
            // GetParticles returns the number copied, so all 3 must still be alive.
            Assert.Equal(3, beam.GetParticles(electrons));
            // 3 units away (past 2), each heads for the anode at 10 units/s with the smallest size.
            Assert.All(electrons, e => Assert.Equal(new Vector3(0, 10, 0), e.velocity));
            // The smallest size, 0.02, because each electron is farther than 2 units away.
            Assert.All(electrons, e => Assert.Equal(0.02f, e.startSize, 4));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SceneButtonDownloadsAndOpensItsAddressableScene()
        {
            // Two buttons with asset paths used as their addressable scene keys.
            var run = Run.Start("--add", "ExampleTest", "--field", "ExampleTest.buttonList=b0,b1",
                "--field", "ExampleTest.sceneList[0].m_AssetGUID=Assets/Scenes/Lab1.unity", "--field", "ExampleTest.sceneList[1].m_AssetGUID=Assets/Scenes/Lab2.unity");
            // Clicking b1 loads the second scene within five frames.
            run.Input("click b1", "frames 5");
            Assert.Equal("Lab2", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CompoundDataIsReplacedByTheJsonTheWebServes()
        {
            // The files are served from a fixed folder under the temp path.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "root-dh-files");
            System.IO.Directory.CreateDirectory(dir);
            // Two elements: Na with two compounds and C with one.
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "compounds.json"),
                "{\"elements\":[{\"elementSymbol\":\"Na\",\"compounds\":[\"NaCl\",\"NaOH\"]},{\"elementSymbol\":\"C\",\"compounds\":[\"CO2\"]}]}");
            // The server is disposed at the end of the method through using.
            using var api = ApiServer.Api.Start(0, dir);
            // The lab reads its web base from this variable, and the finally block clears it so
            // that later facts do not see it.
            System.Environment.SetEnvironmentVariable("UNITY_WEB_BASE", api.Url);
            try
            {
                var run = Run.Start("--add", "GoogleDriveManager");
                // Up to 100 steps of 3 frames wait for the lab to log "has been updated".
                for (int i = 0; i < 100 && !run.Output.Contains("has been updated"); i++) run.Input("frames 3");
                var data = Added<GoogleDriveManager>(run).elementCompoundData;
                // The element order follows the JSON.
                Assert.Equal(new[] { "Na", "C" }, data.elements.Select(e => e.elementSymbol));
                Assert.Equal(new[] { "NaCl", "NaOH" }, data.elements[0].compounds);
                Assert.Equal(0, run.ScriptExceptions);
            }
            finally { System.Environment.SetEnvironmentVariable("UNITY_WEB_BASE", null); }
        }

        [Fact]
        public void DiffusionButtonsAddGasOnItsSideWithinTheLabsLimits()
        {
            // The lab's buttons, as the scene wires them: 150 and 50 fit the box's 200, 1 more does not.
            var calls = new[] { "IncreaseBlueParticle(150)", "IncreaseBlueParticle(50)", "IncreaseBlueParticle(1)", "UpdateBlueParticleTemperature(200)",
                "UpdateBlueParticleTemperature(10)", "UpdateBlueParticleMass(4)", "UpdateBlueParticleMass(1)" };
            // Each button's onClick is wired to one call with its argument, so clicking button i
            // runs calls[i].
            var run = Run.Start(new[] { "--add", "UnityEngine.Rigidbody2D@blueGas", "--add", "UnityEngine.CircleCollider2D@blueGas", "--add", "GasItem@blueGas",
                "--add", "DiffusionController", "--field", "DiffusionController.blueGasItem=blueGas" }
                .Concat(calls.SelectMany((c, i) => new[] { "--add", "Button@button" + i, "--field", $"Button@button{i}.onClick=DiffusionController.{c}" })).ToArray());
            var lab = Added<DiffusionController>(run);
            run.Input("click button0", "click button1", "click button2", "frames 1");
            // Clones are told apart from the template GasItem by name.
            var clones = Object.FindObjectsOfType<GasItem>().Where(g => g.name == "blueGas(Clone)").ToList();
            Assert.Equal(200, clones.Count);
            // The blue gas is spawned in the left part of the box, between x = −9 and −1.
            Assert.All(clones, g => Assert.InRange(g.transform.position.x, -9f, -1f));
            // Each particle is scaled to 0.025.
            Assert.Equal(0.025f, clones[0].transform.localScale.x, 4);
            // Temperature and mass stay inside 50..500 K and 4..32.
            run.Input("click button3", "click button4", "click button5", "click button6");
            // The fact expects the upper bounds, 500 K and 32, after these four clicks.
            Assert.Equal(500, lab.blueParticleTemperature);
            Assert.Equal(32, lab.blueParticleMass);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DiffusionLoweringTheGasTakesItsParticlesOutOfTheBox()
        {
            // Two buttons: add 50, then remove 30.
            var calls = new[] { "IncreaseBlueParticle(50)", "DecreaseBlueParticle(30)" };
            var run = Run.Start(new[] { "--add", "UnityEngine.Rigidbody2D@blueGas", "--add", "UnityEngine.CircleCollider2D@blueGas", "--add", "GasItem@blueGas",
                "--add", "DiffusionController", "--field", "DiffusionController.blueGasItem=blueGas" }
                .Concat(calls.SelectMany((c, i) => new[] { "--add", "Button@button" + i, "--field", $"Button@button{i}.onClick=DiffusionController.{c}" })).ToArray());
            run.Input("click button0", "click button1", "frames 1");
            // 50 − 30 = 20 clones remain after one frame.
            Assert.Equal(20, Object.FindObjectsOfType<GasItem>().Count(g => g.name == "blueGas(Clone)"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Latitude and effective gravity ---

        [Fact]
        public void DragInQuadrantShowsTheEquatorsEffectiveGravityBeforeAnyDrag()
        {
            // Its drag begins on a physics raycast onto itself, which the stand-in never hits.
            var run = Run.Start(MainCamera.Concat(new[] { "--add", "DragInQuadrant", "--field", "DragInQuadrant.position=3,3,-1" }).ToArray());
            // Two frames let the texts be written with the starting latitude.
            run.Input("frames 2");
            // g' = 9.8 (1 − ω²R / 9.8) at λ = 0.
            Assert.Contains("text=\"λ = 0\"", run.Show("m_LambdaText"));
            // At the equator, 9.8 less the rotation term of about 0.03 gives 9.77.
            Assert.Contains("text=\"g' = 9.77\"", run.Show("m_gPrimeText"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        // --- Thermometers on the burner (the trigger is delivered as the physics engine would) ---

        [Fact]
        public void ElectricThermometerCountsUpOnTheBurnerAndBackDownOffIt()
        {
            // A range of 1 to 1 with a step of 0.5 keeps the count short. The scroller's speed
            // shows whether the probe is heating.
            var run = Run.Start("--add", "MeshRenderer@scroller", "--add", "Chemistry.TextureScroller@scroller",
                "--add", "ElectricThermometerController", "--field", "ElectricThermometerController.textureScroller=scroller",
                "--field", "ElectricThermometerController.minValue=1", "--field", "ElectricThermometerController.maxValue=1",
                "--field", "ElectricThermometerController.valueUpdateStep=0.5");
            var probe = GameObject.Find("electricThermometer");
            var scroller = GameObject.Find("scroller").GetComponent<Chemistry.TextureScroller>();
            // Only a collider tagged Burner heats it.
            probe.SendMessage("OnTriggerEnter", new GameObject("Hand").AddComponent<BoxCollider>());
            run.Input("frames 10");
            // The text stays empty, so no counting began.
            Assert.Contains("textMeshPro text=\"\"", run.Show("textMeshPro"));

            var burner = new GameObject("Burner") { tag = "Burner" }.AddComponent<BoxCollider>();
            // The Burner-tagged collider starts the count.
            probe.SendMessage("OnTriggerEnter", burner);
            run.Input("frames 30");
            // 0 → 0.5 → 1 → 1.5: the check comes before each step, so it ends one step past the top.
            Assert.Contains("text=\"01.50\"", run.Show("textMeshPro"));
            // While heating, the scroller runs at 10.
            Assert.Equal(10f, scroller.scrollSpeedY);

            // Leaving the burner starts the count back down.
            probe.SendMessage("OnTriggerExit", burner);
            run.Input("frames 30");
            // 1.5 → 1.0 → 0.5 mirrors the climb, ending one step below the minimum of 1.
            Assert.Contains("text=\"00.50\"", run.Show("textMeshPro"));
            // Off the burner the scroller slows to 5.
            Assert.Equal(5f, scroller.scrollSpeedY);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void GasThermometerTriggersItsAnimationAndResetsItWhenReopened()
        {
            // The lab builds its probe and animator, and the fact finds them by name.
            var run = Run.Start("--add", "GasThermometerController");
            var probe = GameObject.Find("gasThermometer");
            var anim = GameObject.Find("anim").GetComponent<Animator>();
            var burner = new GameObject("Burner") { tag = "Burner" }.AddComponent<BoxCollider>();
            probe.SendMessage("OnTriggerEnter", burner);
            probe.SendMessage("OnTriggerExit", burner);
            // Entering and leaving set the HeatEnter and HeatExit flags on the animator.
            Assert.True(anim.GetBool("HeatEnter"));
            Assert.True(anim.GetBool("HeatExit"));

            var lab = Added<GasThermometerController>(run).gameObject;
            // Turning the object off and back on runs its disable and enable handlers in that
            // order.
            lab.SetActive(false);
            lab.SetActive(true);
            // Reopened, the lab clears HeatEnter, so the animation starts over.
            Assert.False(anim.GetBool("HeatEnter"));
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
