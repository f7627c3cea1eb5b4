/*
 * Drives a set of Unity components through a scripted player and checks what they do. Each test
 * starts a Run whose --add and --field arguments build scene objects and set their fields. It then
 * feeds Input commands such as frames, click, drag, set, type and key. Assertions read the text
 * Show returns for an object, component state reached through Added, GameObject.Find or
 * reflection, and the ScriptExceptions count. Helpers build the shared setups, and the static
 * field off is read by the string overload of Chapter, so a test that sets it has to put it back.
 */
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using BIO_CHA_3;
using Script.NewInputSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Part 11 (root-a-c): the chapter framework (navigation bar, chapter data, section sequence).
    public class RootACTests
    {
        /// <summary>
        /// Builds a ChapterInfoManager named Heart whose m_SectionList is the given comma-separated
        /// list, followed by a BottomTabController for the bar tests to render. Empty entries stay
        /// in the list as written: "Intro,,Valves" still names three slots, the middle one blank,
        /// which the empty-section test relies on.
        /// </summary>
        static Run Bar(string sections) => Run.Start("--add", "ChapterInfoManager",
            "--field", "ChapterInfoManager.ChapterName=Heart", "--field", "ChapterInfoManager.m_SectionList=" + sections,
            "--add", "BottomTabController");

        /// <summary>
        /// Writes a field by reflection on the runtime type of target, whether public or not.
        /// GetField returns null for a misspelled or renamed field, so SetValue then throws and the
        /// test fails at setup instead of running with a field left at its default. Private fields
        /// declared on a base class are not found by these flags.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, value);

        // As a chapter scene holds it: the chapter with one SectionManager a section (each showing
        // its own model), and a biology sequence that switches them.
        // As a chapter scene holds it: the chapter with one SectionManager a section (each showing
        // its own model; the first with two sub-sections), a biology sequence that switches them
        // and, with subSectionPanel, the sub-section panel with its row prefab.
        static Run Chapter(bool subSectionPanel = false)
        {
            // With the sub-section panel, SectionUIInteraction is added too, with its definition
            // scroll and text given as paths under a Definition object. Without the panel, only
            // the bottom bar exists next to the hand-built chapter.
            var run = subSectionPanel ? Run.Start("--add", "BottomTabController", "--add", "SectionUIInteraction",
                    "--field", "SectionUIInteraction.definitionScroll=Definition/definitionScroll",
                    "--field", "SectionUIInteraction.definitionText=Definition/definitionText")
                : Run.Start("--add", "BottomTabController");
            if (subSectionPanel)
            {
                // The row template the panel clones once per sub-section: an Image, a Button and a
                // child TextMeshProUGUI label for the name. It is kept inactive so the template
                // itself does not sit among the rows; the tests click its copies as Row(Clone)#n.
                var row = new GameObject("Row", typeof(RectTransform));
                row.SetActive(false);
                row.AddComponent<UnityEngine.UI.Image>();
                row.AddComponent<UnityEngine.UI.Button>();
                new GameObject("Label", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(row.transform, false);
                // buttonPrefab is written with the row's Transform, not its GameObject, so the
                // value has to match the field's type for SetValue to accept it.
                Set(Object.FindFirstObjectByType<SectionUIInteraction>(), "buttonPrefab", row.transform);
            }
            // The chapter stays inactive while its sections, models and sub-section holders are
            // attached. Unity delays Awake and OnEnable of components on an inactive object, so
            // the chapter's components first run when it is activated further down, with
            // everything already in place.
            var chapter = new GameObject("Chapter");
            chapter.SetActive(false);
            var info = chapter.AddComponent<ChapterInfoManager>();
            Set(info, "useMigrationMediator", true);
            Set(info, "ChapterName", "Heart");
            // Two sections in this order, each a child of the chapter. Intro comes first, so it is
            // the section the chapter opens on, as TheChapterOpensOnItsFirstSection checks by
            // finding Intro Model and not Pump Model.
            foreach (var name in new[] { "Intro", "Pump" })
            {
                // Each section's model is a separate root object named after the section, such as
                // "Intro Model". The tests look for that name in the full Show output to tell
                // whether the section's model is visible.
                var model = new GameObject(name + " Model");
                model.AddComponent<CameraPanner>();
                var sectionObject = new GameObject(name);
                sectionObject.transform.SetParent(chapter.transform, false);
                var section = sectionObject.AddComponent<SectionManager>();
                section.sectionName = name;
                // The section's m_Transforms holds just its own model, so switching sections shows
                // one model and hides the other.
                section.m_Transforms = new List<Transform> { model.transform };
                // Only Intro gets sub-sections: Atria first, then Ventricles, each a
                // SubSectionInfoHolder child of the section with its name and definition. The
                // panel tests expect the rows in this order, with the first one's definition
                // shown.
                if (name == "Intro")
                    foreach (var (part, definition) in new[] { ("Atria", "Upper chambers"), ("Ventricles", "Lower chambers") })
                    {
                        var holderObject = new GameObject(part);
                        holderObject.transform.SetParent(section.transform, false);
                        var holder = holderObject.AddComponent<SubSectionInfoHolder>();
                        holder.subSectionName = part;
                        holder.definition = definition;
                    }
            }
            // The sequence is built inactive and given the chapter's ChapterInfoManager before it
            // is switched on, so the reference is already set when its own Awake and OnEnable run.
            var sequence = new GameObject("Sequence");
            sequence.SetActive(false);
            Set(sequence.AddComponent<BiologySequenceController>(), "chapterInfoManager", info);
            // The chapter is activated before the sequence, so the chapter's Awake and OnEnable
            // have run by the time the sequence that switches its sections is enabled.
            chapter.SetActive(true);
            sequence.SetActive(true);
            // Forty frames is also how long the switching test waits after a click before the bar
            // is unlocked again, so the chapter and its first section have settled before any test
            // looks.
            run.Input("frames 40");
            return run;
        }

        [Fact]
        public void TheFirstSectionListsItsSubSectionsAndShowsTheFirst()
        {
            var run = Chapter(subSectionPanel: true);

            // The panel's text passes through the app's font wrapping, so names and definitions
            // are matched with their closing font tag. For example, ">Intro</font>" is the section
            // title.
            string panel = run.Show("SectionUIInteraction");
            Assert.Contains(">Intro</font>", panel);
            // [\s\S]* matches across line breaks where "." would stop, so this checks only that
            // Atria's row comes somewhere before Ventricles' in the dump.
            Assert.Matches(">Atria</font>[\\s\\S]*>Ventricles</font>", panel);
            Assert.Contains(">Upper chambers</font>", panel);
            // Inside the chapter only the first sub-section is shown: Atria is present and
            // Ventricles is hidden, so it is missing from Show.
            string chapter = run.Show("Chapter");
            Assert.Contains("Atria", chapter);
            Assert.DoesNotContain("Ventricles", chapter);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ASubSectionRowSwitchesTheSubSectionAndItsDefinition()
        {
            var run = Chapter(subSectionPanel: true);

            // The #n suffix picks the nth object with that name, counting from 1. Row(Clone)#2 is
            // therefore the Ventricles row, and Tab(3) further down opens section s2.
            run.Input("click \"Row(Clone)#2\"", "frames 40");

            // Switching the sub-section also replaces the definition text: Lower chambers is
            // Ventricles' definition from the chapter setup.
            Assert.Contains(">Lower chambers</font>", run.Show("SectionUIInteraction"));
            string chapter = run.Show("Chapter");
            Assert.Contains("Ventricles", chapter);
            Assert.DoesNotContain("Atria", chapter);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBarShowsTheChapterAndOneButtonASection()
        {
            var run = Bar("Intro,Pump,Valves");

            // The bar shows the chapter name in its title field and one button label per section,
            // checked in list order by the [\s\S]* pattern.
            string bar = run.Show("BottomTabController");
            Assert.Contains("chapterTitleTextField text=\"Heart\"", bar);
            Assert.Matches("m_Text text=\"Intro\"[\\s\\S]*m_Text text=\"Pump\"[\\s\\S]*m_Text text=\"Valves\"", bar);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AnEmptySectionNameKeepsItsSlotButHidesItsButton()
        {
            var run = Bar("Intro,,Valves");

            string bar = run.Show("BottomTabController");
            // Show leaves hidden objects out, as the other tests rely on. Exactly two button
            // clones in the dump therefore means Intro and Valves are visible and the blank middle
            // entry's button is not. The next line confirms that the slot after the blank one
            // still carries Valves.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(bar, "m_BottomPanelButtonPrefab\\(Clone\\)").Count);
            Assert.Contains("m_Text text=\"Valves\"", bar);
        }

        [Fact]
        public void TheChapterOpensOnItsFirstSection()
        {
            var run = Chapter();

            string all = run.Show();
            Assert.Contains("Intro Model", all);
            // Only the first section's model is visible at start; Pump Model stays hidden until
            // its button is pressed.
            Assert.DoesNotContain("Pump Model", all);
            // The names pass through the app's text processing, which wraps them in its font.
            Assert.Contains(">Pump</font>", run.Show("BottomTabController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ASectionButtonSwitchesTheSectionAndLocksTheBarForTheFade()
        {
            var run = Chapter();

            // Button #2 is Pump's. The bar is checked right after the click with no frames in
            // between, so the buttons must be disabled at the moment the switch starts.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)/m_Button#2\"");
            Assert.Contains("[button disabled]", run.Show("BottomTabController"));

            // After 40 frames the switch has finished: Pump's model is shown, Intro's is hidden,
            // and the bar's buttons are enabled again.
            run.Input("frames 40");
            string all = run.Show();
            Assert.Contains("Pump Model", all);
            Assert.DoesNotContain("Intro Model", all);
            Assert.DoesNotContain("[button disabled]", run.Show("BottomTabController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheSectionAlreadyShownIgnoresItsButton()
        {
            var run = Chapter();

            // Clicking the section already on screen starts nothing: the bar never locks and Intro
            // stays.
            run.Input("click \"m_BottomPanelButtonPrefab(Clone)/m_Button#1\"");

            Assert.DoesNotContain("[button disabled]", run.Show("BottomTabController"));
            Assert.Contains("Intro Model", run.Show());
        }

        [Fact]
        public void TheAtomTimelineShowsOneModelAtATimeAndStopsAtItsEnds()
        {
            // Three models give slider indexes 0 to 2, starting at the first.
            var run = Run.Start("--add", "Pelsatix.AtomModelSwitcher", "--field", "AtomModelSwitcher.models=Dalton,Bohr,Modern");
            run.Input("frames 2");
            Assert.Contains("slider [slider 0 of 0..2]", run.Show("AtomModelSwitcher"));

            // Three next clicks from index 0 would reach 3. The slider ends at 2, so the switcher
            // holds at its last model.
            run.Input("click nextButton", "click nextButton", "click nextButton", "frames 2");

            string shown = run.Show("AtomModelSwitcher");
            Assert.Contains("slider [slider 2 of 0..2]", shown);
            // The spaces around each name match the object's own entry. For example, "  Bohr "
            // cannot match the title text "Bohr: Quantized Orbits", which is followed by a colon.
            Assert.Contains("  Modern ", shown);
            Assert.DoesNotContain("  Dalton ", shown);
            Assert.DoesNotContain("  Bohr ", shown);
            Assert.Contains("titleText text=\"Bohr: Quantized Orbits\"", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBallRidesTheWaveAtItsSpeed()
        {
            var run = Run.Start("--add", "BallFollowWave");
            // Twenty frames plus the frame the start ran gives the 21 frames the assertion below
            // counts.
            run.Input("frames 20");

            // 21 frames of 1/60 s at 2 units a second: x = 0.70, on the wave's crest offset by 0.5.
            Assert.Contains("BallFollowWave pos=(0.70, 1.37, 0.00)", run.Show("BallFollowWave"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAnimationSliderFollowsTheAnimationUntilPaused()
        {
            var run = Run.Start("--add", "BIO_CHA_2.AnimationSliderControl");
            run.Input("frames 30");
            // Matching on the prefix "slider [slider 0.50" compares the value only to its first
            // two decimals and ignores the rest of the slider text.
            Assert.Contains("slider [slider 0.50", run.Show("AnimationSliderControl"));

            // After the toggle, 30 more frames leave the slider at the same value: while paused it
            // stops following the animation, and the button shows its play image.
            run.Input("click toggleButton", "frames 30");

            string shown = run.Show("AnimationSliderControl");
            Assert.Contains("slider [slider 0.50", shown);
            Assert.Contains("playImage", shown);
            Assert.DoesNotContain("pauseImage", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Passes when the two vectors are within 1e-3 of each other; the message prints both so a
        /// failure shows the actual vector.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");

        /// <summary>
        /// Looks up a component the run added, by the key used in --add or by the type's short
        /// name. Namespaced or placed additions such as "Pelsatix.ThomsonModel" or
        /// "BallLauncher@Rigidbody" need the key passed, because typeof(T).Name drops the
        /// namespace. A wrong key throws KeyNotFoundException, and a wrong T throws
        /// InvalidCastException.
        /// </summary>
        static T Added<T>(Run run, string key = null) where T : Component => (T)run.Player.Added[key ?? typeof(T).Name];

        [Fact]
        public void TheArrowCircleTurnsAboutZAtItsSpeed()
        {
            // Twenty-nine frames plus the start's frame give the 30 frames counted below. The last
            // argument of Assert.Equal rounds both values to one decimal place.
            var run = Run.Start("--add", "ArrowCircleRotation", "--field", "ArrowCircleRotation.rotationSpeed=60");
            run.Input("frames 29");

            // 30 frames of 1/60 s at 60 degrees a second.
            Assert.Equal(30f, Added<ArrowCircleRotation>(run).transform.eulerAngles.z, 1);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAtomTurnsAboutTheWorldUpUntilAutoRotateIsOff()
        {
            var run = Run.Start("--add", "AtomAutoRotate", "--field", "AtomAutoRotate.rotationSpeed=60");
            run.Input("frames 29");
            var atom = Added<AtomAutoRotate>(run);
            Assert.Equal(30f, atom.transform.eulerAngles.y, 1);

            // With auto-rotate off, another 30 frames leave the angle at 30 degrees, so the
            // rotation stopped and did not reset.
            atom.SetAutoRotate(false);
            run.Input("frames 30");
            Assert.Equal(30f, atom.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void TheCo2LabelShowsItsFormula()
        {
            var run = Run.Start("--add", "BIO_CHA_2.DisplayCO2");
            // No frames are run: the formula is already in the label once the component has
            // started.
            Assert.Contains("textMeshProUI text=\"CO₂\"", run.Show("DisplayCO2"));
        }

        [Fact]
        public void TheLabelsTurnToTheCinemachineCamera()
        {
            // The Cinemachine camera sits at (3,0,0) and the label at the origin. Turning to face
            // it therefore leaves the label's forward along +x, which is Vector3.right.
            var run = Run.Start("--add", "Unity.Cinemachine.CinemachineCamera", "--field", "CinemachineCamera.position=(3,0,0)",
                "--add", "CameraAlignment", "--field", "CameraAlignment.cinemachineCamera=CinemachineCamera");
            run.Input("frames 2");

            Near(Vector3.right, Added<CameraAlignment>(run).transform.forward);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBondPointsAtItsAtom()
        {
            var run = Run.Start("--add", "BondDirection", "--field", "BondDirection.lookTransform=Atom");
            // The Atom object comes from the run's setup and is moved straight up after the start.
            // One frame later the bond at the origin points along +y.
            GameObject.Find("Atom").transform.position = new Vector3(0, 5, 0);
            run.Input("frames 1");

            Near(Vector3.up, Added<BondDirection>(run).transform.forward);
        }

        [Fact]
        public void TheLaunchedBallStartsAtItsVelocityTurnedWithIt()
        {
            var run = Run.Start("--add", "Rigidbody", "--field", "Rigidbody.position=(0,0,0)",
                "--add", "BallLauncher@Rigidbody", "--field", "BallLauncher.launchVelocity=(3,0,0)");
            // The ball object is unrotated, so turning launchVelocity by its rotation leaves
            // (3,0,0) unchanged. The velocity is checked with no frames run, so it is set at
            // start.
            var ball = Added<BallLauncher>(run, "BallLauncher@Rigidbody");
            Assert.Equal(new Vector3(3, 0, 0), ball.GetComponent<Rigidbody>().linearVelocity);
        }

        [Fact]
        public void SpaceSpawnsABallAtTheSpawnPointWithItsVelocity()
        {
            var run = Run.Start("--add", "Rigidbody", "--add", "BallSpawner", "--field", "BallSpawner.ballPrefab=Rigidbody",
                "--field", "BallSpawner.spawnPoint=Spawn");
            GameObject.Find("Spawn").transform.position = new Vector3(1, 2, 0);
            // Two frames with no key pressed must not spawn anything; balls only come from the
            // Space key.
            run.Input("frames 2");
            Assert.DoesNotContain("Rigidbody(Clone)", run.Show());

            run.Input("key Space", "frames 1");

            // The clone appears at the spawn point moved to (1,2,0). Its (3,0,0) velocity is the
            // spawner's own default, since no field sets it.
            Assert.Contains("Rigidbody(Clone) pos=(1.00, 2.00, 0.00)", run.Show());
            Assert.Equal(new Vector3(3, 0, 0), GameObject.Find("Rigidbody(Clone)").GetComponent<Rigidbody>().linearVelocity);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void SpacePushesTheBodyRoundItsCentreNotForwardEachFrame()
        {
            var run = Run.Start("--add", "Rigidbody", "--add", "CircularMotion@Rigidbody", "--field", "CircularMotion.forceMagnitude=4",
                "--field", "CircularMotion.centerPoint.position=0,0,5");
            // The centre lies at (0,0,5), straight along +z from the body at the origin. A direct
            // kick of the force magnitude towards it would read (0,0,4), which the assertion rules
            // out.
            run.Input("key Space");

            // The push is a force over the physics steps (which the stand-in does not integrate), not a kick of 4 a frame.
            Assert.NotEqual(new Vector3(0, 0, 4), Added<CircularMotion>(run, "CircularMotion@Rigidbody").GetComponent<Rigidbody>().linearVelocity);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheClassSelectorStoresItsClassId()
        {
            // PlayerPrefs persist between tests, so they are cleared first; otherwise a ClassId
            // left by another test could satisfy the check. The value is stored as the string "9"
            // during start, with no frames run.
            PlayerPrefs.DeleteAll();
            var run = Run.Start("--add", "ClassIDSelector", "--field", "ClassIDSelector.ClassId=9");
            Assert.Equal("9", PlayerPrefs.GetString("ClassId"));
        }

        [Fact]
        public void TheArrowLooksAtTheTargetItIsGiven()
        {
            var run = Run.Start("--add", "ArrowAligners", "--field", "ArrowAligners.arrow=Arrow");
            var target = new GameObject("Target").transform;
            target.position = new Vector3(0, 0, -4);
            // The target is at (0,0,-4), straight behind the arrow at the origin, so looking at it
            // turns the arrow's forward to Vector3.back.
            Added<ArrowAligners>(run).LookAt(target);

            Near(Vector3.back, GameObject.Find("Arrow").transform.forward);
            // A null target is passed as well, and the exception count below must stay 0.
            Added<ArrowAligners>(run).LookAt(null);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheSkyScrollsDownAndWrapsToItsStart()
        {
            var run = Run.Start("--add", "BackgroundSky", "--field", "BackgroundSky.moveSpeed=60",
                "--field", "BackgroundSky.reinstiantePosition=-20", "--field", "BackgroundSky.initialPosition=(0,5,0)");
            // At 60 units a second each 1/60 s frame moves the sky down 1 unit. Ten frames (nine
            // plus the start's) take it from 0 to -10.
            run.Input("frames 9");
            Assert.Contains("BackgroundSky pos=(0.00, -10.00, 0.00)", run.Show("BackgroundSky"));

            // Ten more frames reach -20, the wrap point, and the sky is put back at its initial
            // position (0,5,0).
            run.Input("frames 10");
            Assert.Contains("BackgroundSky pos=(0.00, 5.00, 0.00)", run.Show("BackgroundSky"));
        }

        [Fact]
        public void ResetPutsEarthAndSkyBack()
        {
            var run = Run.Start("--add", "ConstantSpeedLinearMotion", "--field", "ConstantSpeedLinearMotion.earthPositionInit=(1,2,3)",
                "--field", "ConstantSpeedLinearMotion.skyPositionInit=(0,9,0)");
            var motion = Added<ConstantSpeedLinearMotion>(run);
            GameObject.Find("earth").transform.position = new Vector3(7, 7, 7);
            // Setting reset is picked up on the next frame, which puts earth and sky back at their
            // initial positions and clears the flag so the reset does not repeat.
            motion.reset = true;
            run.Input("frames 1");

            Assert.False(motion.reset);
            Assert.Contains("earth pos=(1.00, 2.00, 3.00)", run.Show("ConstantSpeedLinearMotion"));
            Assert.Contains("sky pos=(0.00, 9.00, 0.00)", run.Show("ConstantSpeedLinearMotion"));
        }

        [Fact]
        public void AColourButtonSetsThePenColour()
        {
            var run = Run.Start("--add", "Drawing.ColorManager", "--field", "ColorManager.colorButtons=Red,Blue",
                "--field", "ColorManager.buttonColors=#FF0000,#0000FF");
            // "#0000FF" parses to exactly (0,0,1,1), which equals Color.blue, so the pen colour
            // can be compared without a tolerance.
            run.Input("click Blue");

            Assert.Equal(Color.blue, Object.FindFirstObjectByType<Drawing.DrawingCanvas>().drawColor);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ABrushButtonSetsThePenSizeAtLeastOne()
        {
            var run = Run.Start("--add", "Drawing.PenSizeController", "--field", "PenSizeController.brashButtons=Fine,Thick,None",
                "--field", "PenSizeController.brashSizes=4,20,0");
            var canvas = Object.FindFirstObjectByType<Drawing.DrawingCanvas>();
            // The Thick button carries 20, so the canvas brush takes that size as given.
            run.Input("click Thick");
            Assert.Equal(20, canvas.brushSize);

            // None carries 0. The canvas brush reads 1, so any size below one is raised to one.
            run.Input("click None");
            Assert.Equal(1, canvas.brushSize);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheItemsShowOnlyWhileTheirCameraIsLive()
        {
            var run = Run.Start("--add", "BIO_CHA_2.UIItemActivator", "--field", "UIItemActivator.itemObject=Label");
            run.Input("frames 1");
            // No Cinemachine camera is live at first, so the item is hidden.
            Assert.DoesNotContain("Label", run.Show("UIItemActivator"));

            // Priority is a struct in this Cinemachine version; assigning 100 goes through its
            // conversion from int and makes this camera the live one, so the item shows on the
            // next frame.
            Object.FindFirstObjectByType<Unity.Cinemachine.CinemachineCamera>().Priority = 100;
            run.Input("frames 1");
            Assert.Contains("Label", run.Show("UIItemActivator"));
        }

        [Fact]
        public void TheCircleIsDrawnWithItsSegmentsAtItsRadius()
        {
            var run = Run.Start("--add", "CircleDraw", "--field", "CircleDraw.radius=2", "--field", "CircleDraw.segments=4");
            var line = Added<CircleDraw>(run).GetComponent<LineRenderer>();

            // Four segments give five points because the last repeats the first to close the loop.
            Assert.Equal(5, line.positionCount);
            // The points go round in the XZ plane: the first at (radius,0,0) = (2,0,0) and the
            // next a quarter turn on at (0,0,2). That point is compared by distance to four places
            // because cos 90° is not exactly 0 in float.
            Assert.Equal(new Vector3(2, 0, 0), line.GetPosition(0));
            Assert.Equal(0f, Vector3.Distance(new Vector3(0, 0, 2), line.GetPosition(1)), 4);
        }

        [Fact]
        public void TheBloodCellColourFollowsItsPlaceOnThePath()
        {
            var run = Run.Start("--add", "BloodCellColorChange", "--field", "BloodCellColorChange.splineAnimates=Cell",
                "--field", "BloodCellColorChange.bloodCellRenderers=CellBody");
            run.Input("frames 29");

            // Half way along the path: between the second colour (green) and the third (blue).
            var colour = GameObject.Find("CellBody").GetComponent<Renderer>().material.color;
            // Red is exactly 0 because the colour at this point is a blend of green and blue only,
            // and neither has any red.
            Assert.Equal(0f, colour.r);
            Assert.True(colour.g > 0.3f && colour.b > 0.3f, colour.ToString());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DraggingTheBallMovesItAlongXOnly()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "BoxCollider", "--field", "BoxCollider.position=(0,1,0)", "--add", "AngryBall@BoxCollider");
            // The drag moves the pointer 200 pixels right and 300 up. The ball's x moves but y
            // stays exactly 1, so the vertical part of the drag is discarded.
            run.Input("drag BoxCollider 200 300");

            var ball = GameObject.Find("BoxCollider").transform.position;
            Assert.True(ball.x > 0.5f, ball.ToString());
            Assert.Equal(1f, ball.y);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAnimationSpeedFollowsHowFastTheObjectMoves()
        {
            var run = Run.Start("--add", "AnimationSpeedFromMovement", "--field", "AnimationSpeedFromMovement.smoothing=0");
            var mover = Added<AnimationSpeedFromMovement>(run);
            for (int i = 1; i <= 3; i++) { mover.transform.position = new Vector3(0.05f * i, 0, 0); run.Input("frames 1"); }
            // 0.05 units a frame of 1/60 s: 3 units a second.
            Assert.Equal(3f, mover.GetComponent<Animator>().speed, 2);

            // A jump of 5 units within one 1/60 s frame is 300 units a second. The speed reads 10,
            // so the animator's speed is held at a maximum of 10.
            mover.transform.position += new Vector3(5, 0, 0);
            run.Input("frames 1");
            Assert.Equal(10f, mover.GetComponent<Animator>().speed, 2);
        }

        // Each figure of the atom-model timeline builds its own parts once, on its first enable.
        [Theory]
        [InlineData("Pelsatix.DaltonModel", 1, "Dalton: Solid Sphere", 0f, 0f)]
        [InlineData("Pelsatix.DemocritusModel", 18, "Democritus: Atomos (idea)", 0f, 1.25f)]
        [InlineData("Pelsatix.ThomsonModel", 13, "Thomson: Plum Pudding", 0f, 0.95f)]
        [InlineData("Pelsatix.RutherfordModel", 7, "Rutherford: Nuclear Model", 2.2f, 2.2f)]
        [InlineData("Pelsatix.BohrModel", 13, "Bohr: Quantized Orbits", 1.4f, 2.4f)]
        [InlineData("Pelsatix.ModernModel", 82, "Modern Model", 0f, 1.2f)]
        [InlineData("Pelsatix.QuantumModel", 69, "Quantum Model", 0f, 1.15f)]
        public void EachAtomModelBuildsItsParts(string type, int parts, string title, float innerElectron, float outer)
        {
            // parts is the number of MeshFilter children once built, outer the largest allowed
            // distance from the origin, and innerElectron the smallest distance for parts named
            // e_. Dalton's single part must lie at the origin, since both bounds are 0.
            var run = Run.Start("--add", type);
            run.Input("frames 2");

            // The model is cast to the shared AtomModelBase to read its title, so every row of the
            // theory is checked the same way.
            var model = (Pelsatix.AtomModelBase)run.Player.Added[type];
            Assert.Equal(title, model.title);
            var spheres = model.GetComponentsInChildren<MeshFilter>();
            Assert.Equal(parts, spheres.Length);
            foreach (var sphere in spheres)
            {
                float distance = sphere.transform.position.magnitude;
                Assert.True(distance <= outer + 1e-3f, sphere.name + " at " + distance);
                if (sphere.name.StartsWith("e_")) Assert.True(distance >= innerElectron - 1e-3f, sphere.name + " at " + distance);
            }
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AnAtomModelHidesItsPartsWhenOffAndBuildsThemOnce()
        {
            var run = Run.Start("--add", "Pelsatix.ThomsonModel");
            var model = Added<Pelsatix.ThomsonModel>(run, "Pelsatix.ThomsonModel");
            // Disabled before any frame runs, the model's parts drop out of the Show output.
            model.enabled = false;
            run.Input("frames 1");
            Assert.DoesNotContain("PositiveSphere", run.Show("ThomsonModel"));

            // Enabled again, the parts come back and there are still 13 MeshFilters, the same
            // count as in the theory. Re-enabling therefore reuses the parts built on the first
            // enable instead of adding a second set.
            model.enabled = true;
            run.Input("frames 1");
            Assert.Contains("PositiveSphere", run.Show("ThomsonModel"));
            Assert.Equal(13, model.GetComponentsInChildren<MeshFilter>().Length);
        }

        [Fact]
        public void ThePresetsSetTheElementAndFormItsCommonIon()
        {
            var run = Run.Start("--add", "Atom3DController", "--field", "Atom3DController.transferDuration=0.05",
                "--add", "AtomPreset", "--field", "AtomPreset.atom=Atom3DController");
            var preset = Added<AtomPreset>(run);
            var atom = Added<Atom3DController>(run);

            // Magnesium sets the element with a full shell of electrons, so the symbol has no
            // charge until FormIon runs.
            preset.Magnesium();
            run.Input("frames 2");
            Assert.Equal("Mg", atom.GetIonSymbol());
            // FormIon moves electrons one transfer at a time. Thirty frames (0.5 s) leave room for
            // the two losses of 0.05 s each that make Mg2+.
            preset.FormIon();
            run.Input("frames 30");
            Assert.Equal("Mg2+", atom.GetIonSymbol());

            // Chlorine's common ion gains one electron, so the same call gives Cl-.
            preset.Chlorine();
            preset.FormIon();
            run.Input("frames 30");
            Assert.Equal("Cl-", atom.GetIonSymbol());

            // ResetAtom is checked with no frames between, so the neutral symbol returns at once.
            preset.ResetAtom();
            Assert.Equal("Cl", atom.GetIonSymbol());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TwoLossesAtOnceTakeTheLastElectronOnlyOnce()
        {
            var run = Run.Start("--add", "Atom3DController", "--field", "Atom3DController.transferDuration=0.05");
            var atom = Added<Atom3DController>(run);
            atom.SetElement(1, "Hydrogen", "H");
            run.Input("frames 2");

            // Two losses are queued before any frame runs, while hydrogen has only one electron.
            // The count ends at 0 rather than -1, so the second loss finds nothing left and is
            // dropped.
            atom.LoseElectron();
            atom.LoseElectron();
            run.Input("frames 30");
            Assert.Equal(0, atom.electronCount);
            Assert.Equal("H+", atom.GetIonSymbol());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAutoclaveCountsUpToItsTargets()
        {
            var run = Run.Start("--add", "AutoClaveMachine", "--field", "AutoClaveMachine.duration=0.2");
            Added<AutoClaveMachine>(run).StartSignals();
            // Twenty frames are a third of a second, past the 0.2 s duration, so every readout
            // reaches its target value.
            run.Input("frames 20");

            string shown = run.Show("AutoClaveMachine");
            Assert.Contains("timeText text=\"20 min\"", shown);
            Assert.Contains("tempText text=\"121 °C\"", shown);
            Assert.Contains("pressureText text=\"15 psi\"", shown);

            // IntitalValueSet clears the time readout to an empty string.
            Added<AutoClaveMachine>(run).IntitalValueSet();
            Assert.Contains("timeText text=\"\"", run.Show("AutoClaveMachine"));
        }

        [Fact]
        public void TheLogicGatesFollowAAndB()
        {
            var run = Run.Start("--add", "BooleanVisualizer", "--field", "BooleanVisualizer.notA=NotA1,NotA2");
            var gates = Added<BooleanVisualizer>(run);
            // A and B start at 0, so toggling A gives A=1 and B=0. NOT A is 0 on each of its
            // labels (NotA2 is the second), AND is 0, OR is 1, and NOT(A AND B) is 1.
            gates.ToggleA();
            string shown = run.Show("BooleanVisualizer");
            Assert.Contains("AValue text=\"1\"", shown);
            Assert.Contains("NotA2 text=\"0\"", shown);
            Assert.Contains("andAB text=\"0\"", shown);
            Assert.Contains("orAB text=\"1\"", shown);
            Assert.Contains("demorgan1 text=\"1\"", shown);

            // With B also 1, AND is 1, so both De Morgan forms, NOT(A AND B) and NOT A OR NOT B,
            // are 0. B's toggle turns pure green.
            gates.ToggleB();
            shown = run.Show("BooleanVisualizer");
            Assert.Contains("andAB text=\"1\"", shown);
            Assert.Contains("demorgan1 text=\"0\"", shown);
            Assert.Contains("demorgan2 text=\"0\"", shown);
            Assert.Equal(new Color(0, 1, 0), GameObject.Find("toggleB").GetComponent<UnityEngine.UI.Image>().color);
        }

        [Fact]
        public void TheBootRouterOpensTheLoadingSceneWithoutADeepLink()
        {
            var run = Run.Start("--add", "BootRouter");
            run.Input("frames 1");
            // With no deep link, one frame is enough for the router to load the loading scene.
            Assert.Equal("LoadingScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheRenderScaleStaysFullOnDesktopAndIsRestoredAfter()
        {
            var urp = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>();
            urp.renderScale = 0.8f;
            var run = Run.Start();
            // The pipeline asset is installed after the run starts and before the component is
            // added. Its Awake then finds the asset and raises the 0.8 scale to full on desktop.
            UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline = urp;
            var go = new GameObject("Scale");
            go.AddComponent<AdaptiveRenderScale>();
            Assert.Equal(1f, urp.renderScale);

            // Object.Destroy takes effect at the end of the frame, so a frame must run before the
            // original 0.8 is restored.
            Object.Destroy(go);
            run.Input("frames 1");
            Assert.Equal(0.8f, urp.renderScale);
            // The default pipeline is a global setting, so it is cleared for the tests that
            // follow.
            UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline = null;
        }

        [Fact]
        public void TheAccelerationArrowFollowsMinusOmegaSquaredACos()
        {
            var run = Run.Start("--add", "AccelerationOscillation");
            run.Input("frames 29");

            // t = 0.5 s, a = 1, w = 1.4: acceleration -1.96 cos(0.7) = -1.50, across -1.96 sin(0.7) = -1.26.
            string shown = run.Show("AccelerationOscillation");
            Assert.Contains("positionGO pos=(0.00, -1.50, 0.00)", shown);
            Assert.Contains("arrow pos=(-1.26, -1.50, 0.00)", shown);

            // SetAmplitude takes effect on the next frame, scaling both terms; the next check
            // shows the vertical one at half size.
            Added<AccelerationOscillation>(run).SetAmplitude(0.5f);
            run.Input("frames 1");
            // Half the amplitude a frame later: -0.98 cos(1.4 x 31/60).
            Assert.Contains("positionGO pos=(0.00, -0.73, 0.00)", run.Show("AccelerationOscillation"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheObjectShowsOnlyOnceItsDateHasPassed()
        {
            // Internet time is off, so the component compares against the local clock. A target
            // long past shows the object after two frames.
            var run = Run.Start("--add", "ActivateAfterDateTimeAP", "--field", "ActivateAfterDateTimeAP.tryUseInternetTime=false",
                "--field", "ActivateAfterDateTimeAP.targetDateTime=2001-01-01 00:00:00");
            run.Input("frames 2");
            Assert.Contains("objectToActivate", run.Show("ActivateAfterDateTimeAP"));

            // A second run with a target far in the future leaves the object hidden.
            run = Run.Start("--add", "ActivateAfterDateTimeAP", "--field", "ActivateAfterDateTimeAP.tryUseInternetTime=false",
                "--field", "ActivateAfterDateTimeAP.targetDateTime=2999-01-01 00:00:00");
            run.Input("frames 2");
            Assert.DoesNotContain("objectToActivate", run.Show("ActivateAfterDateTimeAP"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AMiswrittenDateIsRefused()
        {
            // A date in a format the component cannot parse is logged as invalid and counted as
            // one script exception, and the object is never shown.
            var run = Run.Start("--add", "ActivateAfterDateTimeAP", "--field", "ActivateAfterDateTimeAP.tryUseInternetTime=false",
                "--field", "ActivateAfterDateTimeAP.targetDateTime=1 March 2026");
            Assert.Contains("Invalid targetDateTime", run.Output);
            run.Input("frames 2");   // the object stays hidden
            Assert.DoesNotContain("objectToActivate", run.Show("ActivateAfterDateTimeAP"));
            Assert.Equal(1, run.ScriptExceptions);
        }

        [Fact]
        public void DraggingAnArrowBodyTellsItsArrow()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "Arrow", "--add", "Arrow/ArrowBodyCollider");
            var arrow = Added<Arrow>(run);
            var selected = new List<bool>();
            int drags = 0;
            // OnSelected records the selection state in order, OnDragBody counts drag frames, and
            // OnSetOffset must report an offset near zero because the drag starts on the body's
            // centre.
            arrow.OnSelected += selected.Add;
            arrow.OnDragBody += () => drags++;
            arrow.OnSetOffset += offset => Assert.True(offset.magnitude < 1e-3f, offset.ToString());

            // A drag is played over five frames, so it fires one OnDragBody each frame, selects on
            // press and deselects on release.
            run.Input("drag ArrowBodyCollider 40 0");

            Assert.Equal(new[] { true, false }, selected);
            Assert.Equal(5, drags);
            // The shared selection flag the camera orbit reads is cleared again once the drag
            // ends, so the camera is free to orbit.
            Assert.False(PhysicsCameraOrbitController.isVectorSelected);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheArrowIndicatorSpansItsPointsAndSizesWithDistance()
        {
            var run = Run.Start("--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)",
                "--add", "MeshRenderer", "--add", "LineRenderer", "--add", "ArrowIndicator@LineRenderer", "--field", "ArrowIndicator.arrowHead=MeshRenderer");
            // endPoint is created by the indicator's setup and moved to (0,2,0). One frame later
            // the line's second point and the arrow head follow it.
            GameObject.Find("endPoint").transform.position = new Vector3(0, 2, 0);
            run.Input("frames 1");

            var line = GameObject.Find("LineRenderer").GetComponent<LineRenderer>();
            Assert.Equal(new Vector3(0, 2, 0), line.GetPosition(1));
            Assert.Equal(new Vector3(0, 2, 0), GameObject.Find("MeshRenderer").transform.position);
            // 10 units away with a 60 degree view: 10 tan 30 x 0.1 x 0.1 wide.
            Assert.Equal(0.0577f, line.startWidth, 4);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAtomKeepsItsSpeedWhateverItsDirection()
        {
            var run = Run.Start("--add", "Rigidbody", "--add", "AtomControllerUp@Rigidbody", "--field", "AtomControllerUp.speed=20");
            var body = GameObject.Find("Rigidbody").GetComponent<Rigidbody>();
            // The speed is 20 right after start, whatever direction it was launched in.
            Assert.Equal(20f, body.linearVelocity.magnitude, 3);

            // The body is given a slow downward velocity. One frame later it is rescaled to 20
            // along the same direction, (0,-20,0).
            body.linearVelocity = new Vector3(0, -1, 0);
            run.Input("frames 1");
            Near(new Vector3(0, -20, 0), body.linearVelocity);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Shared arguments for a camera tagged MainCamera at (0,0,-10), so Camera.main resolves in
        /// the tests that need it. Each test copies the array into a new list, so the shared array
        /// itself is never changed.
        /// </summary>
        static readonly string[] MainCamera = { "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=(0,0,-10)" };

        [Fact]
        public void TheSoundSliderAndKeySetTheAppsSound()
        {
            // Cleared so that no saved volume or mute state from an earlier test decides the
            // slider's starting value.
            PlayerPrefs.DeleteAll();
            var run = Run.Start("--add", "Script.Audio.AudioManager", "--add", "AudioUIController");
            run.Input("set slider 0.3");
            Assert.Contains("slider [slider 0.3 of 0..1]", run.Show("AudioUIController"));
            Assert.Equal(0.3f, Script.Audio.AudioManager.Instance.SfxVolume, 3);

            // The sound key silences everything and brings the level back without moving the slider by hand.
            run.Input("click soundToggleButton");
            Assert.Contains("slider [slider 0 of 0..1]", run.Show("AudioUIController"));
            Assert.False(Script.Audio.AudioManager.Instance.IsSoundOn);
            run.Input("click soundToggleButton");
            Assert.Contains("slider [slider 0.3 of 0..1]", run.Show("AudioUIController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheSceneAudioLoaderStartsItsMusic()
        {
            var run = Run.Start("--add", "Script.Audio.AudioManager");
            var config = ScriptableObject.CreateInstance<AudioConfig>();
            // A one-second mono clip at 44100 Hz: 44100 samples, one channel.
            config.bgm = AudioClip.Create("Theme", 44100, 1, 44100, false);
            // The loader object is inactive while its config is assigned, so its Awake and
            // OnEnable first run with the config already set.
            var go = new GameObject("Loader");
            go.SetActive(false);
            go.AddComponent<AudioLoader>().audioConfig = config;
            go.SetActive(true);
            run.Input("frames 1");

            var music = GameObject.Find("bgmSource").GetComponent<AudioSource>();
            // Same checks that the music source plays the config's clip object itself.
            Assert.Same(config.bgm, music.clip);
            Assert.True(music.isPlaying);
        }

        [Fact]
        public void TheBurnerBendsTheStripAndTurnsTheNeedle()
        {
            var run = Run.Start("--add", "BimetallicThermometerController");
            // The burner only needs a collider and the Burner tag. SendMessage calls the trigger
            // handler directly, so no physics step has to bring the two together.
            var burner = new GameObject("Burner") { tag = "Burner" }.AddComponent<BoxCollider>();
            var tick = GameObject.Find("tick").transform;
            GameObject.Find("bimetallicThermometer").SendMessage("OnTriggerEnter", burner);
            run.Input("frames 30");
            Assert.True(Added<BimetallicThermometerController>(run).onHeat);
            // At 0.2 degrees every 0.1 s, the 30 frames (0.5 s) of heating give about 1 degree,
            // inside the 0.5 to 2 window.
            float hot = tick.localEulerAngles.y;
            Assert.True(hot > 0.5f && hot < 2f, hot.ToString());

            GameObject.Find("bimetallicThermometer").SendMessage("OnTriggerExit", burner);
            run.Input("frames 30");
            // This reads the quaternion's y component, not an angle. Below 0.01 means a turn of
            // under 2·asin(0.01), about 1.15 degrees, so the needle has come back close to 0.
            Assert.True(tick.localRotation.y < 0.01f, tick.localRotation.ToString());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheNeedleStopsAtItsMaximumAndTurnsAgainWhenReheated()
        {
            var run = Run.Start("--add", "BimetallicThermometerController", "--field", "BimetallicThermometerController.maxTickRotation=1");
            var burner = new GameObject("Burner") { tag = "Burner" }.AddComponent<BoxCollider>();
            var tick = GameObject.Find("tick").transform;
            var strip = GameObject.Find("bimetallicThermometer");
            strip.SendMessage("OnTriggerEnter", burner);
            // 0.2 degrees every 0.1 s would give 4 degrees in two seconds; the needle stops just past 1.
            run.Input("frames 120");
            Assert.True(tick.localEulerAngles.y < 1.5f, tick.localEulerAngles.y.ToString());

            // Cooled back (just below 0) and heated again, it turns again.
            strip.SendMessage("OnTriggerExit", burner);
            run.Input("frames 60");
            strip.SendMessage("OnTriggerEnter", burner);
            run.Input("frames 30");
            // Mathf.DeltaAngle maps 359.x to a small negative number, so a value above 0.3 means
            // the needle really turned forward again rather than sitting just below 0.
            Assert.True(Mathf.DeltaAngle(0f, tick.localEulerAngles.y) > 0.3f, tick.localEulerAngles.y.ToString());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheSectionsCameraTakesTheHighestPriority()
        {
            var run = Run.Start("--add", "CameraController", "--field", "CameraController.m_CinemachineVirtualCameras=Wide,Close");
            var close = GameObject.Find("Close").GetComponent<Unity.Cinemachine.CinemachineCamera>();
            // The chosen camera gets priority 100 and the other 10, so Cinemachine blends to the
            // chosen one. CurrentCam records it.
            Added<CameraController>(run).SetCamera(close);

            Assert.Equal(100, close.Priority.Value);
            Assert.Equal(10, GameObject.Find("Wide").GetComponent<Unity.Cinemachine.CinemachineCamera>().Priority.Value);
            Assert.Same(close, Added<CameraController>(run).CurrentCam);
        }

        [Fact]
        public void ACachedVideoPlaysFromTheDevice()
        {
            // A file with the same name as the last part of videoURL is put in persistentDataPath
            // first, so the player finds it cached. The finally block deletes it whether the test
            // passes or fails.
            var cached = System.IO.Path.Combine(Application.persistentDataPath, "rootac-lesson.mp4");
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllBytes(cached, new byte[] { 1, 2, 3 });
            try
            {
                var run = Run.Start("--add", "CachVideoPlayer", "--field", "CachVideoPlayer.videoURL=https://videos.example/rootac-lesson.mp4");
                run.Input("frames 3");

                var video = GameObject.Find("videoPlayer").GetComponent<UnityEngine.Video.VideoPlayer>();
                Assert.Equal("file:///" + cached, video.url);
                Assert.True(video.isPlaying);
                Assert.Equal(0, run.ScriptExceptions);
            }
            finally { System.IO.File.Delete(cached); }
        }

        [Fact]
        public void TheCarTiltsBackWhileMovingAndKicksForwardWhenItStops()
        {
            var run = Run.Start("--add", "CarBodyTiltOnMove");
            var body = GameObject.Find("carBody").transform;
            run.Input("click btnStart", "frames 20");
            Assert.True(Added<CarBodyTiltOnMove>(run).isSimulating);
            // localEulerAngles wraps negative angles to just under 360. A value between 357 and
            // 359.5 is a backward tilt of 0.5 to 3 degrees while the car moves.
            Assert.True(body.localEulerAngles.x > 357f && body.localEulerAngles.x < 359.5f, body.localEulerAngles.ToString());

            // Clearing the simulator's flag directly stands for the car stopping. Within six
            // frames the body swings past level to a forward tilt.
            Added<CarBodyTiltOnMove>(run).simulator._isSimulating = false;
            run.Input("frames 6");
            Assert.True(body.localEulerAngles.x > 0.2f && body.localEulerAngles.x < 3f, body.localEulerAngles.ToString());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheDropdownShowsTheItemsOfTheChosenEntry()
        {
            // Each itemHandler entry ties a dropdown index to the object it shows: index 0 is
            // LungModel and index 1 is HeartModel.
            var run = Run.Start("--add", "BIO_CHA_2.DropdownBehavior", "--field", "DropdownBehavior.data=Lungs,Heart",
                "--field", "DropdownBehavior.itemHandler[0].dropDownIndex=0", "--field", "DropdownBehavior.itemHandler[0].itemObject=LungModel",
                "--field", "DropdownBehavior.itemHandler[1].dropDownIndex=1", "--field", "DropdownBehavior.itemHandler[1].itemObject=HeartModel");
            string shown = run.Show("DropdownBehavior");
            Assert.Contains("[dropdown 0 \"Lungs\"]", shown);
            Assert.Contains("LungModel", shown);
            Assert.DoesNotContain("HeartModel", shown);

            // The dropdown is set by its option text. Choosing Heart shows HeartModel and hides
            // the other entry's object.
            run.Input("set dropdown Heart");
            shown = run.Show("DropdownBehavior");
            Assert.Contains("HeartModel", shown);
            Assert.DoesNotContain("LungModel", shown);
        }

        [Fact]
        public void DraggingWithTheLeftButtonOrbitsTheCameraWithinItsLimits()
        {
            var run = Run.Start("--add", "UnityEngine.EventSystems.EventSystem", "--add", "CameraOrbit");
            // The third drag number is the mouse button: 0 is left, 1 right and 2 middle.
            run.Input("drag CameraOrbit 40 0 0");
            // 40 pixels is 4 on the Mouse X axis, at 5 degrees each: 20 degrees round the target, 10 away.
            Assert.Contains("virtualCamera pos=(-3.42, 0.00, -9.40)", run.Show("CameraOrbit"));

            // Another 200 pixels would add 100 degrees, for 120 in all. The camera stops at 45,
            // where 10 sin 45° = 7.07 on both axes, so that is the orbit's limit.
            run.Input("drag CameraOrbit 200 0 0");
            Assert.Contains("virtualCamera pos=(-7.07, 0.00, -7.07)", run.Show("CameraOrbit"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void OnlyTheRightButtonOrbitsTheOtherCameraRig()
        {
            var run = Run.Start("--add", "UnityEngine.EventSystems.EventSystem", "--add", "CameraOrbits");
            run.Input("drag CameraOrbits 40 0 0");
            // A left-button drag leaves this rig where it started, 10 back at (0,0,-10).
            Assert.Contains("virtualCamera pos=(0.00, 0.00, -10.00)", run.Show("CameraOrbits"));

            // The same 40 pixels with the right button orbit 20 degrees, the same result
            // CameraOrbit gives for the left button.
            run.Input("drag CameraOrbits 40 0 1");
            Assert.Contains("virtualCamera pos=(-3.42, 0.00, -9.40)", run.Show("CameraOrbits"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ThePointerOrbitsTheCameraAroundItsTarget()
        {
            var run = Run.Start("--add", "BoxCollider", "--add", "CameraOrbitAroundTarget", "--field", "CameraOrbitAroundTarget.target=BoxCollider");
            run.Input("drag BoxCollider 20 0 0");

            // 4 pixels a frame at 120 degrees a second, five frames: 40 degrees, 5 away.
            Assert.Contains("CameraOrbitAroundTarget pos=(-3.21, 0.00, -3.83)", run.Show("CameraOrbitAroundTarget"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheMiddleButtonPansTheCameraAgainstTheMouseWithinItsRange()
        {
            var run = Run.Start("--add", "UnityEngine.EventSystems.EventSystem", "--add", "Unity.Cinemachine.CinemachineCamera",
                "--add", "CameraPan@CinemachineCamera", "--field", "CameraPan.panRange=(5,5)");
            // A 100-pixel drag to the right moves the camera 1 unit to the left, 0.01 a pixel
            // against the mouse.
            run.Input("drag CinemachineCamera 100 0 2");
            Assert.Contains("CinemachineCamera pos=(-1.00, 0.00, 0.00)", run.Show("CinemachineCamera"));

            // Dragging down 900 pixels would raise it 9 units. It stops at y = 5, the panRange
            // limit.
            run.Input("drag CinemachineCamera 0 -900 2");
            Assert.Contains("CinemachineCamera pos=(-1.00, 5.00, 0.00)", run.Show("CinemachineCamera"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheMiddleButtonDragsTheVirtualCameraWithinItsClamp()
        {
            var run = Run.Start("--add", "Unity.Cinemachine.CinemachineVirtualCamera",
                "--add", "CinemachineVirtualCameraDrags@CinemachineVirtualCamera", "--field", "CinemachineVirtualCameraDrags.clampY=(-1,1)");
            run.Input("drag CinemachineVirtualCamera 100 -120 2");

            // 100 pixels at 1 a second over frames of 1/60 s, against the mouse; y held at the clamp.
            Assert.Contains("CinemachineVirtualCamera pos=(-1.67, 1.00, 0.00)", run.Show("CinemachineVirtualCamera"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheClothFollowsTheFingerAndHandsTheRodTipToItsShader()
        {
            var args = new List<string>(MainCamera) { "--add", "ClothInteractionController" };
            var run = Run.Start(args.ToArray());
            run.Input("drag ClothInteractionController 100 50 0");

            var cloth = Added<ClothInteractionController>(run);
            var camera = Camera.main;
            // The expected point is the cloth's screen position moved by the drag's (100,50)
            // pixels and turned back into the world at the same depth. The cloth therefore follows
            // the finger in the plane it started in.
            Near(camera.ScreenToWorldPoint(camera.WorldToScreenPoint(Vector3.zero) + new Vector3(100, 50, 0)), cloth.transform.position);
            // The material's _RodPos holds the rod tip's world position, converted to a Vector4
            // with w = 0, the form GetVector returns.
            Assert.Equal((Vector4)cloth.rodTip.position, cloth.clothMaterial.GetVector("_RodPos"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Makes a path root with one child marker per point, in the order given. The root stays at
        /// the origin, so each marker's world position is the point passed in.
        /// </summary>
        static Transform PathOf(string name, params Vector3[] points)
        {
            var root = new GameObject(name).transform;
            foreach (var point in points)
            {
                var marker = new GameObject(name + " point").transform;
                marker.SetParent(root, false);
                marker.position = point;
            }
            return root;
        }

        /// <summary>
        /// A single unparented transform placed at a world point, used as a valve or limit marker
        /// on a route.
        /// </summary>
        static Transform Marker(string name, Vector3 at)
        {
            var marker = new GameObject(name).transform;
            marker.position = at;
            return marker;
        }

        [Fact]
        public void TheHeartsCellsFillTheRouteAndQueueAtTheValves()
        {
            var run = Run.Start("--add", "Biology.Heart.CardiacCycleDriver");
            var heart = Added<Biology.Heart.CardiacCycleDriver>(run, "Biology.Heart.CardiacCycleDriver").gameObject;
            // The heart is switched off while HeartBloodFlow is added and given its routes and
            // particles. Its Awake and OnEnable then run only when the object is reactivated with
            // everything set.
            heart.SetActive(false);
            var route = new Biology.Heart.BloodRoute();
            Set(route, "cellCount", 24);
            // One route of 24 cells: a vein into the origin; a trunk down to the apex at y = -1
            // and back up to (0.3,0); an artery up from there. The atrioventricular valve sits on
            // the way down at y = -0.3, and the semilunar valve on the way up at y = -0.2.
            Set(route, "inlets", new[] { PathOf("Vein", new Vector3(-1, 0, 0), new Vector3(0, 0, 0)) });
            Set(route, "trunk", PathOf("Trunk", new Vector3(0, 0, 0), new Vector3(0, -0.5f, 0), new Vector3(0, -1, 0), new Vector3(0.3f, -0.5f, 0), new Vector3(0.3f, 0, 0)));
            Set(route, "outlets", new[] { PathOf("Artery", new Vector3(0.3f, 0, 0), new Vector3(0.3f, 1, 0)) });
            Set(route, "atrioventricularValve", Marker("AV valve", new Vector3(0, -0.3f, 0)));
            Set(route, "ventricularFillLimit", Marker("Apex", new Vector3(0, -1, 0)));
            Set(route, "semilunarValve", Marker("Semilunar valve", new Vector3(0.3f, -0.2f, 0)));
            var flow = heart.AddComponent<Biology.Heart.HeartBloodFlow>();
            var cells = new GameObject("Cells").AddComponent<ParticleSystem>();
            Set(flow, "routes", new[] { route });
            Set(flow, "cellParticles", cells);
            heart.SetActive(true);
            run.Input("frames 5");

            Assert.True(flow.enabled);
            // Every cell of the route has a particle, and each is counted in exactly one of the
            // five regions, so the counts add up to 24.
            Assert.Equal(24, cells.particleCount);
            var count = flow.CountCells(0);
            Assert.Equal(24, count.Veins + count.Atrium + count.VentricleInflow + count.VentricleOutflow + count.Artery);
            // Within five frames some cells are already in the atrium and some in the artery, so
            // the cells are spread along the route rather than bunched at its start.
            Assert.True(count.Atrium > 0 && count.Artery > 0, $"{count.Veins} {count.Atrium} {count.VentricleInflow} {count.VentricleOutflow} {count.Artery}");
            // Route index 1 does not exist because only one route is set, and the count comes back
            // all zero.
            Assert.Equal(default, flow.CountCells(1));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AHeartWithNoCellParticlesSwitchesItselfOff()
        {
            var run = Run.Start("--add", "Biology.Heart.CardiacCycleDriver");
            var heart = Added<Biology.Heart.CardiacCycleDriver>(run, "Biology.Heart.CardiacCycleDriver").gameObject;
            // The object is active, so AddComponent runs Awake and OnEnable at once. With no cell
            // ParticleSystem the flow disables itself and logs why, before any frame.
            var flow = heart.AddComponent<Biology.Heart.HeartBloodFlow>();
            Assert.False(flow.enabled);
            Assert.Contains("no cell ParticleSystem", run.Output);
        }

        [Fact]
        public void TheArchimedesLabWeighsTheObjectInAirAndInTheFluid()
        {
            var run = Run.Start("--add", "MeshRenderer", "--add", "SpriteRenderer", "--add", "SkinnedMeshRenderer", "--add", "ArchimedesSim",
                "--field", "ArchimedesSim.tankWater=MeshRenderer", "--field", "ArchimedesSim.displacementWater=SkinnedMeshRenderer",
                "--field", "ArchimedesSim.physicsObject=SpriteRenderer");
            // Wood (1900 kg/m³), 1 m³, in water (1000 kg/m³), not yet lowered in.
            Assert.Contains("Avmj IRb: 18639.0 wbDUb", run.Show("txtWeightAir"));
            Assert.Contains("cøeZv: 0.0 wbDUb", run.Show("txtBuoyantForce"));

            // Half submerged displaces 0.5 m³ of water: 1000 × 0.5 × 9.81 = 4905 N of buoyancy,
            // leaving 18639 - 4905 = 13734 N apparent weight.
            run.Input("set sliderSubmersion 0.5");
            Assert.Contains("cøeZv: 4905.0 wbDUb", run.Show("txtBuoyantForce"));
            Assert.Contains("AvcvZ IRb: 13734.0 wbDUb", run.Show("txtWeightApparent"));
            // Half under: the 1 m cube's centre on the surface, 1 m above the tank's floor.
            Assert.Contains("SpriteRenderer pos=(0.00, 1.00, 0.00)", run.Show());

            // The scene's dropdowns carry no options here, so three are added to each before they
            // are set by name.
            GameObject.Find("fluidTypeDropdown").GetComponent<TMPro.TMP_Dropdown>().AddOptions(new List<string> { "Water", "Oil", "Syrup" });
            GameObject.Find("objMatDropdown").GetComponent<TMPro.TMP_Dropdown>().AddOptions(new List<string> { "Wood", "Foam", "Gold" });
            run.Input("set fluidTypeDropdown Syrup", "type inputObjVolume 2");
            // Syrup (1400 kg/m³), 2 m³ half in: 1400 x 1 x 9.81.
            Assert.Contains("cøeZv: 13734.0 wbDUb", run.Show("txtBuoyantForce"));
            Assert.Contains("[input \"1400.0\"]", run.Show("inputFluidDensity"));

            // Foam lighter than the syrup it displaces: no tension, the apparent weight held at 0.
            run.Input("set objMatDropdown Foam", "set sliderSubmersion 1");
            Assert.Contains("AvcvZ IRb: 0.0 wbDUb", run.Show("txtWeightApparent"));
            Assert.Equal(0, GameObject.Find("arrowTension").GetComponent<LineRenderer>().positionCount);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ANonNumberTypedIntoTheLabIsIgnored()
        {
            var run = Run.Start("--add", "MeshRenderer", "--add", "SpriteRenderer", "--add", "SkinnedMeshRenderer", "--add", "ArchimedesSim",
                "--field", "ArchimedesSim.tankWater=MeshRenderer", "--field", "ArchimedesSim.displacementWater=SkinnedMeshRenderer",
                "--field", "ArchimedesSim.physicsObject=SpriteRenderer");
            // "abc" does not parse as a number, so the volume stays at 1 m³ and the weight in air
            // stays 18639.
            run.Input("type inputObjVolume abc");
            Assert.Contains("Avmj IRb: 18639.0 wbDUb", run.Show("txtWeightAir"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TappingAHeartPartGrowsItsModelAndLightsIt()
        {
            var run = Run.Start("--add", "Biology.BIOF_CHA_02.ObjectToggleManager",
                "--field", "ObjectToggleManager.targetObjects=Lung,Heart", "--field", "ObjectToggleManager.clickableRenderers=LungMesh,HeartMesh",
                "--field", "ObjectToggleManager.textInfoGameObject=LungInfo,HeartInfo");
            // The first part, Lung, starts selected: its info shows and the Heart model is hidden.
            // The spaces around "  Heart " keep the match off HeartMesh and HeartInfo.
            string shown = run.Show("ObjectToggleManager");
            Assert.DoesNotContain("  Heart ", shown);
            Assert.Contains("LungInfo", shown);

            Biology.BIOF_CHA_02.ObjectToggleManager.Instance.ToggleObject(1);
            // Seventy frames let the Heart model grow to its full scale of one and light its mesh
            // with cyan at 2.5 times emission.
            run.Input("frames 70");
            shown = run.Show("ObjectToggleManager");
            Assert.Contains("  Heart ", shown);
            Assert.Contains("HeartInfo", shown);
            Assert.DoesNotContain("LungInfo", shown);
            Assert.Equal(Vector3.one, GameObject.Find("Heart").transform.localScale);
            var glow = GameObject.Find("HeartMesh").GetComponent<Renderer>().material;
            Assert.Equal(Color.cyan * 2.5f, glow.GetColor("_EmissionColor"));

            // The same part again only takes its glow away.
            Biology.BIOF_CHA_02.ObjectToggleManager.Instance.ToggleObject(1);
            Assert.Equal(Color.black, glow.GetColor("_EmissionColor"));
            Assert.Contains("  Heart ", run.Show("ObjectToggleManager"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheSequenceShowsItsObjectsInTurnAndPauses()
        {
            var run = Run.Start("--add", "BIO_CHA_2.SequentialObjectDisplayer", "--field", "SequentialObjectDisplayer.objectsToDisplay=First,Second",
                "--field", "SequentialObjectDisplayer.transitionDuration=0.1", "--field", "SequentialObjectDisplayer.defaultDelay=0.3",
                "--field", "SequentialObjectDisplayer.loopSequence=false");
            Assert.DoesNotContain("First", run.Show("SequentialObjectDisplayer"));

            // A second's lead-in, then the first object fades in.
            run.Input("frames 70");
            string shown = run.Show("SequentialObjectDisplayer");
            Assert.Contains("First", shown);
            Assert.DoesNotContain("Second", shown);
            Assert.Equal(1f, GameObject.Find("First").GetComponent<CanvasGroup>().alpha);

            // Paused for 30 frames, the sequence stands still and the second object does not
            // appear.
            run.Input("click pauseResumeButton", "frames 30");
            Assert.DoesNotContain("Second", run.Show("SequentialObjectDisplayer"));

            // Once resumed, 30 more frames (0.5 s) carry it past the first object's 0.3 s delay to
            // the second.
            run.Input("click pauseResumeButton", "frames 30");
            shown = run.Show("SequentialObjectDisplayer");
            Assert.Contains("Second", shown);
            Assert.DoesNotContain("First", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheSequenceSkipsAnEmptySlotAndGoesOn()
        {
            var run = Run.Start("--add", "BIO_CHA_2.SequentialObjectDisplayer", "--field", "SequentialObjectDisplayer.objectsToDisplay=First,Gap,Second",
                "--field", "SequentialObjectDisplayer.transitionDuration=0.1", "--field", "SequentialObjectDisplayer.defaultDelay=0.3",
                "--field", "SequentialObjectDisplayer.loopSequence=false");
            // The middle slot left unassigned; a second's lead-in, the first for 0.4 s, then on past it to the second.
            Added<BIO_CHA_2.SequentialObjectDisplayer>(run, "BIO_CHA_2.SequentialObjectDisplayer").objectsToDisplay[1] = null;
            run.Input("frames 120");
            string shown = run.Show("SequentialObjectDisplayer");
            Assert.Contains("Second", shown);
            Assert.DoesNotContain("First", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheEnvironmentLightsTheSceneAndGivesTheLightingBack()
        {
            var run = Run.Start("--add", "EnvironmentSystem.EnvironmentController");
            var controller = Added<EnvironmentSystem.EnvironmentController>(run, "EnvironmentSystem.EnvironmentController");
            // The controller is disabled so its private profile can be filled before the lighting
            // is applied. Enabling it below applies the profile at once, with no frame needed.
            controller.enabled = false;
            var environment = (EnvironmentSystem.EnvironmentProfile)typeof(EnvironmentSystem.EnvironmentController)
                .GetField("profile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            environment.lighting = ScriptableObject.CreateInstance<EnvironmentSystem.LightingProfile>();
            environment.lighting.sunColor = Color.yellow;
            environment.lighting.sunIntensity = 2f;
            environment.atmosphere = ScriptableObject.CreateInstance<EnvironmentSystem.AtmosphereProfile>();
            environment.atmosphere.enableSimpleFog = true;
            var sun = GameObject.Find("sunLight").GetComponent<Light>();
            // The sun and fog are set to known values first, so disabling the controller can be
            // checked to give back exactly these.
            sun.color = Color.white;
            RenderSettings.fog = false;

            controller.enabled = true;
            Assert.Equal(Color.yellow, sun.color);
            Assert.Equal(2f, sun.intensity);
            Assert.True(RenderSettings.fog);

            controller.enabled = false;
            Assert.Equal(Color.white, sun.color);
            Assert.False(RenderSettings.fog);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AHitWobblesOnlyTheSoftBodyMaterials()
        {
            var run = Run.Start("--add", "SoftBodyFX.SoftBodyImpulse", "--field", "SoftBodyImpulse._renderers=Jelly,Plate",
                "--field", "SoftBodyImpulse._defaultStrength=0.4");
            var jelly = GameObject.Find("Jelly").GetComponent<Renderer>();
            // Only Jelly gets a material with the soft-body shader. Plate keeps its own, so the
            // hit must leave it alone.
            jelly.sharedMaterial = new Material(Shader.Find(SoftBodyFX.SoftBodyMaterialUtility.ShaderName));
            var impulse = Added<SoftBodyFX.SoftBodyImpulse>(run, "SoftBodyFX.SoftBodyImpulse");
            // Three frames run before the hit, so the impulse time is later than 0 and the time
            // check below compares a real value.
            run.Input("frames 3");
            impulse.Hit(Vector3.zero);

            var block = new MaterialPropertyBlock();
            jelly.GetPropertyBlock(block);
            Assert.Equal(0.4f, block.GetFloat(SoftBodyFX.SoftBodyIds.ImpulseStrength));
            // The hit time is written as Time.timeSinceLevelLoad, the same clock the shader can
            // compare against, and the direction points up, the way the hit pushes.
            Assert.Equal(Time.timeSinceLevelLoad, block.GetFloat(SoftBodyFX.SoftBodyIds.ImpulseTime));
            Assert.Equal((Vector4)Vector3.up, block.GetVector(SoftBodyFX.SoftBodyIds.ImpulseDir));
            GameObject.Find("Plate").GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(0f, block.GetFloat(SoftBodyFX.SoftBodyIds.ImpulseStrength));

            // Disabling the component clears Jelly's impulse strength back to 0.
            impulse.enabled = false;
            jelly.GetPropertyBlock(block);
            Assert.Equal(0f, block.GetFloat(SoftBodyFX.SoftBodyIds.ImpulseStrength));
        }

        [Fact]
        public void DraggingTheViewPansTheBiologyCameraWithinItsBounds()
        {
            var run = Run.Start("--add", "BIO_CHA_2.DragZoomBehavior", "--field", "DragZoomBehavior.minX=-0.5");
            run.Input("drag DragZoomBehavior 300 -300 0");

            // 300 pixels at 0.1 a second over frames of 1/60 s, against the pointer; x held at its bound.
            Assert.Contains("virtualCamera pos=(-0.50, 0.50, 0.00)", run.Show("DragZoomBehavior"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheCarBodyPitchesAsTheCarSpeedsUpAndShakesOnDemand()
        {
            var run = Run.Start("--add", "BoxCollider", "--add", "BoxCollider/CarBodyTilt");
            var car = GameObject.Find("BoxCollider").transform;
            var body = Added<CarBodyTilt>(run, "BoxCollider/CarBodyTilt").transform;
            // z = 0.002 i² per frame gives a speed growing by 0.004 units a frame each frame, an
            // acceleration of 0.004 × 60² = 14.4 units/s². The body pitches back against that.
            for (int i = 1; i <= 20; i++) { car.position = new Vector3(0, 0, 0.002f * i * i); run.Input("frames 1"); }

            // DeltaAngle turns an angle like 359 into -1, so the pitch can be range-checked as a
            // signed number.
            float pitch = Mathf.DeltaAngle(0, body.localEulerAngles.x);
            Assert.True(pitch < -0.5f && pitch >= -8f, pitch.ToString());
            // Without a shake the body stays at its local origin; SetShake(1) moves it off on the
            // next frame.
            Assert.Equal(Vector3.zero, body.localPosition);

            body.GetComponent<CarBodyTilt>().SetShake(1f);
            run.Input("frames 1");
            Assert.NotEqual(Vector3.zero, body.localPosition);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheVideoSliderSpansTheClipAndSeeksIt()
        {
            var run = Run.Start("--add", "Biology.BIOF_CHA_02.VideoPlayerUI");
            var panel = new GameObject("Lesson", typeof(RectTransform));
            // The panel is inactive while the player, controller, slider and UI are wired, so
            // their Awake and OnEnable see the links. The slider's listener forwards value changes
            // to the UI.
            panel.SetActive(false);
            var video = panel.AddComponent<UnityEngine.Video.VideoPlayer>();
            video.clip = new UnityEngine.Video.VideoClip { length = 120 };
            var control = panel.AddComponent<Biology.BIOF_CHA_02.VideoPlayerController>();
            control.videoPlayer = video;
            var slider = new GameObject("Seek", typeof(RectTransform)).AddComponent<UnityEngine.UI.Slider>();
            slider.transform.SetParent(panel.transform, false);
            var ui = panel.AddComponent<Biology.BIOF_CHA_02.VideoPlayerUI>();
            ui.videoSlider = slider;
            ui.videoControl = control;
            slider.onValueChanged.AddListener(_ => ui.OnSliderValueChanged());
            panel.SetActive(true);
            run.Input("frames 3");
            // The clip length of 120 s becomes the slider's maximum.
            Assert.Contains("[slider 0 of 0..120]", run.Show("Seek"));

            // Setting the slider to 30 seeks the controller to 30 s through OnSliderValueChanged.
            run.Input("set Seek 30");
            Assert.Equal(30f, control.GetVideoPosition(), 1);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheFishPairRunsThroughTheSpawningPhasesAndReleasesGametes()
        {
            var run = Run.Start("--add", "BoxCollider");
            var pair = new GameObject("Pair");
            // The director expects children named Female and Male under its parent, each holding
            // an animated body.
            foreach (var fish in new[] { "Female", "Male" })
            {
                var pivot = new GameObject(fish).transform;
                pivot.SetParent(pair.transform, false);
                new GameObject(fish + " body").AddComponent<Animator>().transform.SetParent(pivot, false);
            }
            var directorObject = new GameObject("Director");
            // The director is added while its object is inactive, next to a GameteSimulation, and
            // becomes active once both are in place.
            directorObject.SetActive(false);
            directorObject.transform.SetParent(pair.transform, false);
            directorObject.AddComponent<BIO_CHA_2.Spawning.GameteSimulation>();
            var director = directorObject.AddComponent<BIO_CHA_2.Spawning.RuiSpawningDirector>();
            directorObject.SetActive(true);
            run.Input("frames 2");
            Assert.Equal(BIO_CHA_2.Spawning.SpawningPhase.Approach, director.Phase);
            var female = pair.transform.Find("Female").localPosition;

            // Eleven seconds of the 20 s cycle, as the frames would advance it.
            for (int i = 0; i < 110; i++) director.Advance(0.1f);
            Assert.Equal(BIO_CHA_2.Spawning.SpawningPhase.Spawn, director.Phase);
            Assert.NotEqual(female, pair.transform.Find("Female").localPosition);
            // Two more seconds (13 s in) release both eggs and sperm.
            for (int i = 0; i < 20; i++) director.Advance(0.1f);
            Assert.True(director.Gametes.EggsReleased > 0 && director.Gametes.SpermReleased > 0,
                director.Gametes.EggsReleased + " eggs, " + director.Gametes.SpermReleased + " sperm");

            // At the end of the cycle it starts over.
            for (int i = 0; i < 80; i++) director.Advance(0.1f);
            Assert.Equal(BIO_CHA_2.Spawning.SpawningPhase.Approach, director.Phase);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ASpawningDirectorWithoutItsFishWarnsAndStaysStill()
        {
            var run = Run.Start("--add", "BIO_CHA_2.Spawning.RuiSpawningDirector");
            // Without the two fish the director logs a warning and stays still, with no exception.
            Assert.Contains("could not find 'Female' and 'Male'", run.Output);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheCurvedArrowBendsFromItsStartToItsTarget()
        {
            var run = Run.Start("--add", "LineRenderer", "--add", "CurvedArrowDynamicSystem@LineRenderer");
            var arrow = Added<CurvedArrowDynamicSystem>(run, "CurvedArrowDynamicSystem@LineRenderer");
            // The start is the arrow at the origin, the end the target at (4,0,0), and one bend
            // point halfway carved 1 unit off that line.
            arrow.target.position = new Vector3(4, 0, 0);
            arrow.bendPoints.Add(new CurvedArrowDynamicSystem.BendPoint { position = 0.5f, carve = 1f });
            run.Input("frames 1");

            var line = arrow.GetComponent<LineRenderer>();
            Near(Vector3.zero, line.GetPosition(0));
            Near(new Vector3(4, 0, 0), line.GetPosition(line.positionCount - 1));
            // The curve passes through its bend point, carved 1 off the chord half way along.
            float farthest = 0f;
            // The largest distance of any curve point from the x axis is the carve. It reads 1 to
            // one decimal, so the curve goes out to the bend point and no farther.
            for (int i = 0; i < line.positionCount; i++)
                farthest = Mathf.Max(farthest, new Vector2(line.GetPosition(i).y, line.GetPosition(i).z).magnitude);
            Assert.Equal(1f, farthest, 1);
            Near(new Vector3(4, 0, 0), arrow.arrowHead3D.position);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBeakerShowsIceMeltingThenSteam()
        {
            var run = Run.Start("--add", "LatentHeatController", "--field", "LatentHeatController.isHeating=false",
                "--field", "LatentHeatController.tempChangeRate=400", "--field", "LatentHeatController.phaseChangeDuration=0.5",
                "--add", "BeakerVisualsManager", "--field", "BeakerVisualsManager.heatController=LatentHeatController");
            // Before heating there is only ice, so the water mesh is hidden.
            Assert.DoesNotContain("waterMesh", run.Show("BeakerVisualsManager"));

            run.Input("click btnToggleHeater", "frames 10");
            Assert.Contains("State: Melting", run.Show("txtState"));
            // While melting, the ice shrinks in x as the water grows in y, and the two always add
            // up to 1.
            float ice = GameObject.Find("iceCubesGroup").transform.localScale.x, water = GameObject.Find("waterMesh").transform.localScale.y;
            Assert.True(ice > 0f && water > 0f, ice + " " + water);
            Assert.Equal(1f, ice + water, 3);

            // Eighty more frames finish the 0.5 s melt. At 400 degrees a second the water then
            // heats through boiling to the gas stage: the ice is gone, the water is down to 0.2,
            // steam plays and the boiling bubbles have stopped.
            run.Input("frames 80");
            Assert.Contains("State: HeatingGas", run.Show("txtState"));
            Assert.DoesNotContain("iceCubesGroup", run.Show("BeakerVisualsManager"));
            Assert.Equal(0.2f, GameObject.Find("waterMesh").transform.localScale.y, 3);
            Assert.True(GameObject.Find("steamEffect").GetComponent<ParticleSystem>().isPlaying);
            Assert.False(GameObject.Find("boilingBubbles").GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheFirstHeaterPressAfterStartOrResetTurnsTheBurnerOn()
        {
            var run = Run.Start("--add", "LatentHeatController", "--field", "LatentHeatController.tempChangeRate=400");
            // With the default isHeating, the first press after start turns the burner on and
            // melting begins.
            run.Input("click btnToggleHeater", "frames 10");
            Assert.Contains("State: Melting", run.Show("txtState"));

            // Reset sets the heater back to its starting state, so the next single press turns the
            // burner on again instead of off.
            run.Input("click btnReset", "click btnToggleHeater", "frames 10");
            Assert.Contains("State: Melting", run.Show("txtState"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAtomTimelineStepsThroughItsErasWithinItsEnds()
        {
            var run = Run.Start("--add", "Pelsatix.AtomTimelineController");
            // Previous at the first era stays there, on Democritus.
            run.Input("click prevButton");
            Assert.Contains("titleText text=\"Democritus: Atomos (idea)\"", run.Show("AtomTimelineController"));

            run.Input("click nextButton", "click nextButton", "click nextButton");
            string shown = run.Show("AtomTimelineController");
            Assert.Contains("titleText text=\"Rutherford: Nuclear Model\"", shown);
            // Rutherford's model builds six electrons under electronsParent.
            Assert.Equal(6, System.Text.RegularExpressions.Regex.Matches(run.Show("electronsParent"), "Electron_").Count);

            // At the last index, 6 of 0..6, next stays on the Modern Model, so seven eras in all
            // and no step past the end.
            run.Input("set eraSlider 6", "click nextButton");
            Assert.Contains("titleText text=\"Modern Model\"", run.Show("AtomTimelineController"));
            Assert.Contains("[slider 6 of 0..6]", run.Show("eraSlider"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBindingEnergyLabGetsTheElementsOnceLoaded()
        {
            var run = Run.Start("--add", "Chemistry.ElementDataLoader", "--add", "BindingEnergy");
            var loader = Object.FindFirstObjectByType<Chemistry.ElementDataLoader>();
            List<Chemistry.PropertiesData> received = null;
            Added<BindingEnergy>(run).OnElementsDataLoad += list => received = list;
            // A single element is put in the loader's list and a load is triggered by hand.
            loader.elements.Add(new Chemistry.PropertiesData { Name = "Helium", ProtonNumber = 2, NeutronNumber = 2 });

            loader.ManualDataLoadInvoker();
            // Same checks that the lab is handed the loader's own list object.
            Assert.Same(loader.elements, received);

            // Once off, the lab no longer listens.
            received = null;
            // Disabling the lab unsubscribes it, so a second load leaves received at null.
            Added<BindingEnergy>(run).enabled = false;
            loader.ManualDataLoadInvoker();
            Assert.Null(received);
        }

        [Fact]
        public void AnAnimationEventRunsTheScenesTask()
        {
            var run = Run.Start("--add", "AnimEventHandler");
            int runs = 0;
            // The UnityEvent is read from the private m_Task field so a listener can count how
            // many times PerformEvent fires it.
            var task = (UnityEngine.Events.UnityEvent)typeof(AnimEventHandler)
                .GetField("m_Task", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Added<AnimEventHandler>(run));
            task.AddListener(() => runs++);

            Added<AnimEventHandler>(run).PerformEvent();
            Assert.Equal(1, runs);
        }

        [Fact]
        public void TheBohrLabShowsEachOrbitsEnergyAndDropsTheElectron()
        {
            var run = Run.Start("--add", "BohrsAtomModel", "--field", "BohrsAtomModel.energyLevels=-13.6,-3.4,-1.51,-0.85,-0.54",
                "--add", "BohrsAtomModelController", "--field", "BohrsAtomModelController.bohrsAtomModel=BohrsAtomModel");
            // The first level, -13.6 eV, is shown at start.
            Assert.Contains("energyLevelValue text=\"-13.60eV\"", run.Show("BohrsAtomModelController"));
            // The scene's slider runs over the five orbits and its dropdown lists the transitions.
            GameObject.Find("energyLevelSlider").GetComponent<UnityEngine.UI.Slider>().maxValue = 5;
            GameObject.Find("transitionDropdown").GetComponent<TMPro.TMP_Dropdown>().AddOptions(new List<string> { "2-1", "3-1", "4-1" });

            run.Input("set energyLevelSlider 3");
            string shown = run.Show("BohrsAtomModelController");
            Assert.Contains("energyLevelValue text=\"-1.51eV\"", shown);
            Assert.Contains("orbitLabelValue text=\"n = 3\"", shown);
            // r = n² x 0.53.
            Assert.Contains("electron pos=(4.77, 0.00, 0.00)", run.Show("BohrsAtomModel"));

            // The transition is chosen by option text, 3-1. After RunElectronTransition, 70 frames
            // carry the drop from n = 3 to n = 1.
            run.Input("set transitionDropdown 3-1");
            Added<BohrsAtomModelController>(run).RunElectronTransition();
            run.Input("frames 70");
            // Dropped to n = 1 and orbiting there at r = 0.53.
            Assert.Equal(0.53f, GameObject.Find("electron").transform.position.magnitude, 2);
            Assert.Contains("nValue text=\"n = 1\"", run.Show("BohrsAtomModel"));
            Assert.Contains("energyLevelValue text=\"-13.60eV\"", run.Show("BohrsAtomModelController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DraggingTheCelsiusColumnRaisesTheTemperature()
        {
            var run = Run.Start("--add", "CelsiusScale");
            var scale = Added<CelsiusScale>(run);
            // A column at scale 1 of 2 reads half of 373 degrees above absolute zero.
            Assert.Equal(-86.5f, scale.temperature, 2);
            float reported = float.NaN;
            scale.OnTemperatureUpdate += t => reported = t;

            // Dragging up 100 pixels adds 10 degrees, -76.5 °C, and fires OnTemperatureUpdate with
            // the same value.
            run.Input("drag CelsiusScale 0 100");
            Assert.Equal(-76.5f, scale.temperature, 2);
            Assert.Equal(scale.temperature, reported);
            // -76.5 + 273 = 196.5 degrees above absolute zero. Over the 373-degree span that is a
            // column height of 196.5 × 2 / 373 on a scale of 2.
            Assert.Equal(196.5f * 2f / 373f, GameObject.Find("scale").transform.localScale.y, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AClickableObjectReportsItsClick()
        {
            var run = Run.Start("--add", "Clickable");
            int clicks = 0;
            Added<Clickable>(run).OnClickedEvent += () => clicks++;
            // Each click fires OnClickedEvent once, so two clicks count 2.
            run.Input("click Clickable", "click Clickable");
            Assert.Equal(2, clicks);
        }

        [Fact]
        public void TheLabPanelsSwitchBetweenModelAndIllustration()
        {
            var run = Run.Start("--add", "CapillarityController", "--add", "CentreOfGravityController");
            // The two views exclude each other: showing the illustration hides the model, and
            // showing the model hides the illustration.
            Added<CapillarityController>(run).ShowIllustration();
            string shown = run.Show("CapillarityController");
            Assert.Contains("illustrationG0", shown);
            Assert.DoesNotContain("modelGO", shown);
            Added<CapillarityController>(run).ShowModel();
            Assert.DoesNotContain("illustrationG0", run.Show("CapillarityController"));

            // Showing the varkendro contents hides vorkendroGO.
            Added<CentreOfGravityController>(run).ShowVarkendroContents();
            shown = run.Show("CentreOfGravityController");
            Assert.Contains("varkendroGO", shown);
            Assert.DoesNotContain("vorkendroGO", shown);
        }

        [Fact]
        public void TheForceButtonsSetTheCarsForce()
        {
            var run = Run.Start("--add", "ConservativeNonconservativeForceController");
            var controller = Added<ConservativeNonconservativeForceController>(run);
            // Each button sets a fixed force on the car: 50 for non-conservative, 110 for
            // conservative.
            controller.SetNonconservativeForce();
            Assert.Equal(50f, controller.conservativeForceCar.force);
            controller.SetConservativeForce();
            Assert.Equal(110f, controller.conservativeForceCar.force);
        }

        [Fact]
        public void TheMolecularViewPacksDenserMatter()
        {
            var run = Run.Start("--add", "AtomicVisualizer");
            var view = Added<AtomicVisualizer>(run);
            var particles = GameObject.Find("molecularParticleSystem").GetComponent<ParticleSystem>();
            view.UpdateMolecularView(19300f);
            // The emission rate scales with density against 20000: 19300/20000 × 5000 = 4825
            // particles a second. Matter this dense is drawn gold.
            Assert.Equal(19300f / 20000f * 5000f, particles.emission.rateOverTime.constant, 1);
            Assert.Equal(new Color(1f, 0.8f, 0f, 1f), particles.main.startColor.color);

            // Light matter at 500 kg/m³ is drawn pale blue at 0.8 alpha.
            view.UpdateMolecularView(500f);
            Assert.Equal(new Color(0.5f, 0.8f, 1f, 0.8f), particles.main.startColor.color);
        }

        [Fact]
        public void TheCoilsCurrentScrollsWithTheInducedEmfAndIgnoresNoise()
        {
            var run = Run.Start("--add", "CoilCurrentVisual", "--field", "CoilCurrentVisual.smoothness=60");
            var coil = Added<CoilCurrentVisual>(run);
            var scroller = Object.FindFirstObjectByType<Utilities.TextureScroller>();
            coil.OnInduction(-0.5f);
            // One frame at full smoothness reaches the target: -0.5 x 15.
            Assert.Equal(-7.5f, scroller.scrollSpeedY, 3);
            // An emf of 0.01 would scroll at 0.15 by the same ×15 rule. It reads 0, so values that
            // small are dropped as noise.
            coil.OnInduction(0.01f);
            Assert.Equal(0f, scroller.scrollSpeedY, 3);
        }

        [Fact]
        public void TheEnvironmentPlacesItsContextObjectsAndSetsThemFloating()
        {
            var run = Run.Start("--add", "EnvironmentSystem.EnvironmentController");
            var controller = Added<EnvironmentSystem.EnvironmentController>(run, "EnvironmentSystem.EnvironmentController");
            // As in the lighting test, the controller is paused while its private spawner and
            // profile are filled. The spawn volume sits 20 units along z.
            controller.enabled = false;
            var volume = new GameObject("Meadow").AddComponent<EnvironmentSystem.SpawnVolume>();
            volume.transform.position = new Vector3(0, 0, 20);
            var spawner = typeof(EnvironmentSystem.EnvironmentController).GetField("spawner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            Set(spawner, "spawnVolumes", new List<EnvironmentSystem.SpawnVolume> { volume });
            var environment = (EnvironmentSystem.EnvironmentProfile)typeof(EnvironmentSystem.EnvironmentController)
                .GetField("profile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            environment.contextObjects = ScriptableObject.CreateInstance<EnvironmentSystem.ContextObjectProfile>();
            var rock = new GameObject("Rock");
            rock.SetActive(false);
            environment.contextObjects.entries.Add(new EnvironmentSystem.ContextObjectEntry
            {
                prefab = rock, count = 3, movementProfile = ScriptableObject.CreateInstance<EnvironmentSystem.MovementProfile>(),
            });

            controller.enabled = true;
            var rocks = controller.GetComponentsInChildren<EnvironmentSystem.FloatingMovement>(true);
            // The entry's count of 3 makes three copies, each given a FloatingMovement and placed
            // within 5 units of the volume's centre in x and z.
            Assert.Equal(3, rocks.Length);
            foreach (var placed in rocks)
                Assert.True(Mathf.Abs(placed.transform.position.z - 20f) <= 5f && Mathf.Abs(placed.transform.position.x) <= 5f, placed.transform.position.ToString());

            // Disabling the controller removes what it placed. Object.Destroy takes effect at the
            // end of the frame, so a frame runs before checking.
            controller.enabled = false;
            run.Input("frames 1");
            Assert.Empty(controller.GetComponentsInChildren<EnvironmentSystem.FloatingMovement>(true));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheGasAtomsStartDiagonallyAtTheirSpeed()
        {
            var run = Run.Start("--add", "Rigidbody", "--add", "AtomController@Rigidbody", "--field", "AtomController.speed=20");
            var body = GameObject.Find("Rigidbody").GetComponent<Rigidbody>();
            // After a physics step the speed is held at speed.
            run.Input("frames 1");
            Assert.Equal(20f, body.linearVelocity.magnitude, 3);
            // The start direction is the (1,-1,1) diagonal, held at the speed of 20.
            Near(new Vector3(1, -1, 1).normalized, body.linearVelocity.normalized);
        }

        [Fact]
        public void AWiderCylinderTurnsSlowerWithItsAngularMomentumKept()
        {
            var run = Run.Start("--add", "AngularMomentumController");
            var lab = Added<AngularMomentumController>(run);
            float omega = 0f, force = 0f;
            lab.OnAngularMomentumChange += (w, fc) => { omega = w; force = fc; };

            lab.SetCylinderRadius(2.5f);
            // I = ½ 100 2.5² + 50 5² = 1562.5; ω = 2500 / I; Fc = m r ω².
            Assert.Equal(1.6f, omega, 3);
            Assert.Equal(640f, force, 1);
            Assert.Equal(16f, lab.pollRoll.rollSpeed, 2);

            // At r = 5, I = ½ × 100 × 25 + 50 × 25 = 2500, so ω = 2500 / 2500 = 1.
            lab.SetCylinderRadius(5f);
            Assert.Equal(1f, omega, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheCarnotCycleDrawsItsFourStrokesInTurn()
        {
            var args = new List<string> { "--add", "CarnotCycleController" };
            // Every delay is cut to 0.02 s and each stroke gets two points, so the whole cycle
            // fits in 30 frames.
            foreach (var field in new[] { "step1PointsTraverseDelay", "step2PointsTraverseDelay", "step3PointsTraverseDelay", "step4PointsTraverseDelay", "point2Delay", "point3Delay", "point4Delay" })
                args.AddRange(new[] { "--field", "CarnotCycleController." + field + "=0.02" });
            for (int step = 1; step <= 4; step++)
                args.AddRange(new[] { "--field", $"CarnotCycleController.step{step}Points=S{step}a,S{step}b" });
            var run = Run.Start(args.ToArray());
            var cycle = Added<CarnotCycleController>(run);
            var phases = new List<CarnotCycleController.Phase>();
            cycle.OnPhaseChange += phases.Add;
            Assert.DoesNotContain("arrow1GO", run.Show("CarnotCycleController"));

            cycle.StartSimulation();
            run.Input("frames 30");
            // OnPhaseChange fires once per stroke, in order from One to Four.
            Assert.Equal(new[] { CarnotCycleController.Phase.One, CarnotCycleController.Phase.Two, CarnotCycleController.Phase.Three, CarnotCycleController.Phase.Four }, phases);
            Assert.Contains("arrow4GO", run.Show("CarnotCycleController"));
            // The third stroke's line holds its two points S3a and S3b.
            Assert.Equal(2, cycle.step3LineRenderer.positionCount);

            // Reset empties the stroke lines and hides the arrows again.
            cycle.ResetSimulation();
            Assert.Equal(0, cycle.step3LineRenderer.positionCount);
            Assert.DoesNotContain("arrow4GO", run.Show("CarnotCycleController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheGasCurvesFollowTheChosenGamma()
        {
            var run = Run.Start("--add", "AdiabaticVsIsothermalCurve", "--field", "AdiabaticVsIsothermalCurve.steps=2",
                "--field", "AdiabaticVsIsothermalCurve.drawDelay=0.01");
            GameObject.Find("gammaSelectDropdown").GetComponent<TMPro.TMP_Dropdown>().AddOptions(new List<string> { "Monoatomic", "Diatomic", "Triatomic" });
            // Diatomic is chosen by option text and shows γ = 1.40.
            run.Input("set gammaSelectDropdown Diatomic");
            Assert.Contains("gammaText text=\"γ = 1.40\"", run.Show("AdiabaticVsIsothermalCurve"));

            var curves = Added<AdiabaticVsIsothermalCurve>(run);
            curves.StartAdiabaticCurveDrawing();
            curves.StartIsothermalDrawing();
            run.Input("frames 5");
            // p = 10 / V^1.4 and p = 10 / V at V = 1, 5.5, 10.
            Assert.Equal(3, curves.adiobaticLineRenderer.positionCount);
            Near(new Vector3(10f, 10f / Mathf.Pow(10f, 1.4f), 0), curves.adiobaticLineRenderer.GetPosition(2));
            Near(new Vector3(5.5f, 10f / 5.5f, 0), curves.isothermalLineRenderer.GetPosition(1));

            // The reset flag is handled on the next frame. It clears the curves and returns γ to
            // 1.67, the first option's value.
            curves.reset = true;
            run.Input("frames 1");
            Assert.Equal(0, curves.adiobaticLineRenderer.positionCount);
            Assert.Contains("gammaText text=\"γ = 1.67\"", run.Show("AdiabaticVsIsothermalCurve"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void BringingTheChargedRodNearPullsTheElectrons()
        {
            // ObjectDragController's camera is set to null so that it has no camera of its own.
            var args = new List<string>(MainCamera) { "--add", "BoxCollider", "--field", "BoxCollider.position=(4,0,0)",
                "--add", "Utilities.ObjectDragController@BoxCollider", "--field", "ObjectDragController.mainCamera=null",
                "--add", "ConductorInsulatorController", "--field", "ConductorInsulatorController.conductedMaterial=BoxCollider" };
            var run = Run.Start(args.ToArray());
            // The rod starts 4 units out and is dragged 280 pixels towards the conductor.
            run.Input("drag BoxCollider -280 0 0");

            float distance = GameObject.Find("BoxCollider").transform.position.magnitude;
            Assert.True(distance < 3.5f && distance > 0.5f, distance.ToString());
            // InverseLerp gives 0 at 4.5 units or more and 1 at 0.5 or less. The conductor's
            // influence and the insulator's eccentricity (at 0.2 of it) follow this nearness.
            float near = Mathf.InverseLerp(4.5f, 0.5f, distance);
            object Field(string holder, string name) => typeof(ElectronBehaviorController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(GameObject.Find(holder).GetComponent<ElectronBehaviorController>());
            Assert.Equal(near, (float)Field("conductorElectronBehaviorController", "chargeInfluenceStrength"), 3);
            Assert.Equal(0.2f * near, (float)Field("insulatorElectronBehaviorController", "eccentricity"), 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AnOpenPipeHasANodeAtItsMouthAndAClosedOneAnAntinode()
        {
            var run = Run.Start("--add", "AirColulmResonance", "--field", "AirColulmResonance.waveSpeed=1");
            run.Input("frames 9");
            var pipe = Added<AirColulmResonance>(run);
            // The summed wave is drawn with 200 points.
            Assert.Equal(200, pipe.lineSum.positionCount);
            // Two opposite waves of amplitude 1 summed at half weight cancel at x = 0.
            Assert.Equal(0f, pipe.lineSum.GetPosition(0).y, 4);

            pipe.SetColulmType(PipeType.ClosedOpen);
            run.Input("frames 1");
            // With the reflection inverted they add: -sin(2π t / λ), t = 11/60 s, λ = 2.
            Assert.Equal(-Mathf.Sin(Mathf.PI * 11f / 60f), pipe.lineSum.GetPosition(0).y, 3);
            // The last of the 200 points is at x = 5, so the pipe spans 0 to 5.
            Assert.Equal(5f, pipe.lineSum.GetPosition(199).x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheMomentumLabTakesNewMassesAndSpeedsAndResets()
        {
            var run = Run.Start("--add", "ConservationOfMomentumController");
            var lab = Added<ConservationOfMomentumController>(run);
            // The scene's two carts carry their rigidbodies.
            foreach (var cart in new[] { "Cart1", "Cart2" })
            {
                // The carts are made after the start and each gets a Momentum, so the lab is
                // handed its two carts directly.
                var body = new GameObject(cart, typeof(Rigidbody));
                if (cart == "Cart1") lab.momentum1 = body.AddComponent<Momentum>(); else lab.momentum2 = body.AddComponent<Momentum>();
            }
            // Setting m1 to 20 shows 20 kg, but the rigidbody takes 2, a tenth of the shown mass.
            // u1 of 3 becomes an initial force of (3,0,0) along x.
            lab.SetM1(20f);
            lab.SetU1(3f);
            string shown = run.Show("ConservationOfMomentumController");
            Assert.Contains("m1Text text=\"m1=20kg\"", shown);
            Assert.Contains("u1Text text=\"u1=3.00m/s\"", shown);
            Assert.Equal(new Vector3(3, 0, 0), lab.momentum1.initialForce);
            Assert.Equal(2f, lab.momentum1.GetComponent<Rigidbody>().mass);

            lab.StartSimulation();
            // Pausing stops time by setting timeScale to 0, checked after a frame.
            lab.Pause();
            run.Input("frames 1");
            Assert.Equal(0f, Time.timeScale);

            // Reset puts the labels back to their defaults, 10 kg and 4 m/s.
            lab.ResetSimulation();
            run.Input("frames 1");
            shown = run.Show("ConservationOfMomentumController");
            Assert.Contains("m1Text text=\"m1=10kg\"", shown);
            Assert.Contains("u1Text text=\"u1=4.00m/s\"", shown);
            // Starting again lets time run.
            lab.StartSimulation();
            run.Input("frames 1");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheMomentumLabRunsOnWhenAPauseIsResumed()
        {
            var run = Run.Start("--add", "Rigidbody@Cart1", "--add", "Momentum@Cart1", "--add", "Rigidbody@Cart2", "--add", "Momentum@Cart2",
                "--add", "ConservationOfMomentumController", "--field", "ConservationOfMomentumController.momentum1=Cart1",
                "--field", "ConservationOfMomentumController.momentum2=Cart2");
            var lab = Added<ConservationOfMomentumController>(run);
            lab.StartSimulation();
            lab.Pause();
            run.Input("frames 1");
            // Resume sets timeScale back to 1 after the pause.
            lab.Resume();
            run.Input("frames 1");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAcLabGivesTheMeanRmsAndPowerOfEachWave()
        {
            var run = Run.Start("--add", "ACMeanRMSPloss");
            var ac = Added<ACMeanRMSPloss>(run);
            run.Input("frames 1");
            // Sine of peak 10: mean over a half period 20/π, rms 10/√2, power rms² x 5 Ω.
            var (mean, rms, power) = ac.GetMeanRMSPowerValue();
            // For a peak of 10: the half-period mean is 20/π ≈ 6.37, the rms 7.07, and the power
            // 7.07² × 5 = 250.
            Assert.Equal(20f / Mathf.PI, mean, 1);
            Assert.Equal(10f / Mathf.Sqrt(2f), rms, 1);
            Assert.Equal(250f, power, 0);

            // Wave type 1 has mean and rms both 10. At 2 Ω the power is 10² × 2 = 200, and the
            // wave is drawn with 300 points.
            ac.SetWaveType(1);
            ac.SetResistanceValue(2f);
            run.Input("frames 1");
            (mean, rms, power) = ac.GetMeanRMSPowerValue();
            Assert.Equal(10f, mean, 1);
            Assert.Equal(10f, rms, 1);
            Assert.Equal(200f, power, 0);
            Assert.Equal(300, ac.GetComponent<LineRenderer>().positionCount);
        }

        [Fact]
        public void TheAlphaSourceKeepsHalfItsPoolInFlight()
        {
            var run = Run.Start("--add", "AlphaEmitter", "--field", "AlphaEmitter.MaxParticle=4", "--field", "AlphaEmitter.lifeTime=0.2");
            int most = 0;
            // The count is sampled every five frames and the highest one kept, so a short peak is
            // not missed.
            for (int i = 0; i < 12; i++)
            {
                run.Input("frames 5");
                int flying = System.Text.RegularExpressions.Regex.Matches(run.Show("AlphaEmitter"), "alphaPrefab\\(Clone\\)").Count;
                most = Mathf.Max(most, flying);
            }
            // One every 0.1 s, each gone after 0.2 s: never more than half of the four.
            Assert.Equal(2, most);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DraggingTheViscositySlabShowsItsVelocityAndResetPutsItBack()
        {
            var args = new List<string>(MainCamera) { "--add", "Rigidbody", "--add", "Dragger@Rigidbody", "--add", "SlidingBody@Rigidbody",
                "--add", "CoefficientOfViscosityController", "--field", "CoefficientOfViscosityController.slidingBody=Rigidbody",
                "--field", "CoefficientOfViscosityController.slidingBodyOriPos=(0,0,0)" };
            var run = Run.Start(args.ToArray());
            // The main camera is added as a perspective camera, so being orthographic here means
            // the controller switched it.
            Assert.True(Camera.main.orthographic);
            var velocities = new List<float>();
            Added<CoefficientOfViscosityController>(run).OnShowVelocity += velocities.Add;

            run.Input("drag Rigidbody 100 0");
            var slab = GameObject.Find("Rigidbody").transform;
            Assert.True(slab.position.x > 0.5f, slab.position.ToString());
            // Dragged rightwards: the slab moves right and its velocity is shown.
            Assert.Contains(velocities, v => v > 0f);

            // Resetting puts the slab back at its original local position (0,0,0).
            Added<CoefficientOfViscosityController>(run).ResetDragObj();
            Assert.Equal(Vector3.zero, slab.localPosition);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// Calls a method by name, public or not, and returns its result boxed. GetMethod returns
        /// null for an unknown name, so the call then throws, and an overloaded name throws an
        /// ambiguous-match error.
        /// </summary>
        static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

        [Fact]
        public void TheCarGoesRoundTheCircleWithItsCentripetalForceShown()
        {
            var run = Run.Start("--add", "LineRenderer", "--add", "GraphLine@LineRenderer", "--add", "LineRenderer/LineRenderer",
                "--add", "PhysicsCircle@LineRenderer/LineRenderer", "--add", "CentripetalAndCentrifugalForceController",
                "--field", "CentripetalAndCentrifugalForceController.linePrefab=LineRenderer",
                "--field", "CentripetalAndCentrifugalForceController.circle=LineRenderer/LineRenderer");
            // Fc = m v² / r = 1200 x 1² / 10.
            Assert.Contains("fcText text=\"Fc = 120.00\"", run.Show("CentripetalAndCentrifugalForceController"));

            var lab = Added<CentripetalAndCentrifugalForceController>(run);
            // SetVelocity and StartSimulation are reached by reflection.
            Call(lab, "SetVelocity", 2f);
            Call(lab, "StartSimulation");
            run.Input("frames 30");
            // 30 frames at 2 rad/s round a 10 m circle: angle 1 rad.
            Near(new Vector3(10f * Mathf.Cos(1f), 0, 10f * Mathf.Sin(1f)), lab.carGO.transform.position);
            // Fc = 1200 × 2² / 10 = 480 at the new speed.
            Assert.Contains("fcText text=\"Fc = 480.00\"", run.Show("CentripetalAndCentrifugalForceController"));

            // Reset puts the car back at angle 0, (10,0,0).
            lab.ResetSimulation();
            Assert.Contains("carGO pos=(10.00, 0.00, 0.00)", run.Show("CentripetalAndCentrifugalForceController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AComptonHitScattersThePhotonAtItsAngleAndKicksTheElectronForward()
        {
            var run = Run.Start("--add", "Rigidbody", "--add", "ComptonController", "--field", "ComptonController.scatteringAngleDegrees=90",
                "--field", "ComptonController.ejectedElectronPrefab=Rigidbody");
            // The hit is at (0,1,0) along +x, with no third argument.
            Added<ComptonController>(run).HandleScattering(Vector3.right, new Vector3(0, 1, 0), null);
            run.Input("frames 1");

            var photon = GameObject.Find("scatteredPhotonPrefab(Clone)").transform;
            Assert.Equal(90f, Vector3.Angle(Vector3.right, photon.forward), 2);
            Near(new Vector3(0, 1, 0), photon.position);
            // The electron takes the momentum the photon lost: forward along the beam, away from the photon's side.
            var electron = GameObject.Find("Rigidbody(Clone)").GetComponent<Rigidbody>().linearVelocity;
            // The electron's velocity has a positive part along the beam and a negative one along
            // the photon's new direction, so it recoils forward and to the other side.
            Assert.True(Vector3.Dot(electron, Vector3.right) > 0f && Vector3.Dot(electron, photon.forward) < 0f, electron.ToString());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ABlockDraggedIntoTheWaterFeelsItsSubmergedVolume()
        {
            var args = new List<string>(MainCamera) { "--add", "BuoyancyObject", "--field", "BuoyancyObject.density=800" };
            var run = Run.Start(args.ToArray());
            var block = Added<BuoyancyObject>(run);
            // A side of 0.5 gives 0.125 m³, so 800 × 0.125 = 100 kg.
            block.UpdateSize(0.5f);
            // 800 kg/m³ x 0.5³ m³.
            Assert.Contains("weightLabel text=\"100.0kg\"", run.Show("BuoyancyObject"));
            // The water surface is set at y = 0 and the block lifted above it, to (1,2,0), before
            // the drag.
            block.SetWaterLevel(0f);
            block.transform.position = new Vector3(1, 2, 0);

            run.Input("drag BuoyancyObject 150 -200");
            var at = block.transform.position;
            Assert.Equal(1f, at.x);
            // Dragging down brings the block to within its half size (0.25) of the surface, so it
            // is partly under. x stays at 1, and the drag has ended.
            Assert.True(at.y < 0.25f && at.y > -0.25f, at.ToString());
            Assert.False(block.isBeingDragged);
            run.Input("frames 2");
            // Partly under: the square face times the depth below the surface.
            Assert.Equal(0.25f * (0.25f - at.y), block.currentSubmergedVol, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // The environment of a scene with one context-object entry of three rocks moving the given way.
        static EnvironmentSystem.EnvironmentController Environment(Run run, EnvironmentSystem.MovementBehaviorType behaviour)
        {
            // Pauses the controller, fills its private spawner and profile, and enables it. The
            // three rocks are placed before returning.
            var controller = Added<EnvironmentSystem.EnvironmentController>(run, "EnvironmentSystem.EnvironmentController");
            controller.enabled = false;
            var volume = new GameObject("Meadow").AddComponent<EnvironmentSystem.SpawnVolume>();
            volume.transform.position = new Vector3(0, 0, 20);
            var spawner = typeof(EnvironmentSystem.EnvironmentController).GetField("spawner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            Set(spawner, "spawnVolumes", new List<EnvironmentSystem.SpawnVolume> { volume });
            var environment = (EnvironmentSystem.EnvironmentProfile)typeof(EnvironmentSystem.EnvironmentController)
                .GetField("profile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            environment.contextObjects = ScriptableObject.CreateInstance<EnvironmentSystem.ContextObjectProfile>();
            // Each rock has a MeshRenderer, so the test can find the three copies and read their
            // property blocks.
            var rock = new GameObject("Rock", typeof(MeshRenderer));
            rock.SetActive(false);
            var movement = ScriptableObject.CreateInstance<EnvironmentSystem.MovementProfile>();
            movement.behaviorType = behaviour;
            environment.contextObjects.entries.Add(new EnvironmentSystem.ContextObjectEntry { prefab = rock, count = 3, movementProfile = movement });
            controller.enabled = true;
            return controller;
        }

        [Theory]
        [InlineData(EnvironmentSystem.MovementBehaviorType.Drift)]
        [InlineData(EnvironmentSystem.MovementBehaviorType.Orbit)]
        [InlineData(EnvironmentSystem.MovementBehaviorType.PlantSway)]
        public void EachContextObjectMovesItsOwnWay(EnvironmentSystem.MovementBehaviorType behaviour)
        {
            var run = Run.Start("--add", "EnvironmentSystem.EnvironmentController");
            var controller = Environment(run, behaviour);
            // The copies are found by their MeshRenderer; inactive ones are included so a copy
            // that is off still counts.
            var rocks = controller.GetComponentsInChildren<MeshRenderer>(true);
            Assert.Equal(3, rocks.Length);
            // Each rock's starting local position is stored so its movement can be measured after
            // 20 frames.
            var start = System.Array.ConvertAll(rocks, r => r.transform.localPosition);
            run.Input("frames 20");

            for (int i = 0; i < rocks.Length; i++)
            {
                var now = rocks[i].transform.localPosition;
                var moved = now - start[i];
                switch (behaviour)
                {
                    case EnvironmentSystem.MovementBehaviorType.Drift:
                        // Wanders on the ground within its 1 m radius.
                        Assert.Equal(0f, moved.y, 4);
                        Assert.True(new Vector2(moved.x, moved.z).magnitude <= 2f, moved.ToString());
                        break;
                    case EnvironmentSystem.MovementBehaviorType.Orbit:
                        // Circles its starting point 2 m away, facing along its path.
                        Assert.NotNull(rocks[i].GetComponent<EnvironmentSystem.OrbitMovement>());
                        Assert.True(new Vector2(moved.x, moved.z).magnitude <= 4f, moved.ToString());
                        break;
                    default:
                        // Plants stay put; their shader sways them.
                        Assert.Equal(Vector3.zero, moved);
                        var block = new MaterialPropertyBlock();
                        rocks[i].GetPropertyBlock(block);
                        Assert.Equal(0.15f, block.GetFloat("_SwayAmount"), 4);
                        break;
                }
            }
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheClinicalThermometerRisesOnTheBurnerToItsTopAndFallsBack()
        {
            var run = Run.Start("--add", "ClinicalThermometer");
            var burner = new GameObject("Burner") { tag = "Burner" }.AddComponent<BoxCollider>();
            GameObject.Find("thermometer").SendMessage("OnTriggerEnter", burner);
            run.Input("frames 70");
            // 0.1 a tenth of a second from 1, held below its 1.45 top.
            Assert.Equal(1.4f, Added<ClinicalThermometer>(run).thermometer.scale.transform.localScale.x, 3);
            // The model thermometer's scale follows the same value.
            Assert.Equal(1.4f, Added<ClinicalThermometer>(run).modelThermometer.scale.transform.localScale.x, 3);

            GameObject.Find("thermometer").SendMessage("OnTriggerExit", burner);
            // Off the burner, 70 frames let it fall back to 1.
            run.Input("frames 70");
            Assert.Equal(1f, Added<ClinicalThermometer>(run).thermometer.scale.transform.localScale.x, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheCovalentBondPlaysItsAnimationAndResets()
        {
            var run = Run.Start("--add", "Animator", "--add", "CovalentBondController@Animator");
            var bond = Added<CovalentBondController>(run, "CovalentBondController@Animator");
            bond.StartSimulation();
            // A second Animator playing the same state name gives the expected fullPathHash
            // without writing the hash by hand.
            var reference = new GameObject("Reference").AddComponent<Animator>();
            reference.Play("CovalentBond");
            int playing = reference.GetCurrentAnimatorStateInfo(0).fullPathHash;
            Assert.Equal(playing, bond.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash);
            // Reset leaves the bond's Animator in a different state.
            bond.ResetSimulation();
            Assert.NotEqual(playing, bond.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBoatCrossesAtItsGroundVelocityAndHeadsAlongIt()
        {
            var run = Run.Start("--add", "Boat");
            var boat = Added<Boat>(run);
            float spent = 0f;
            boat.OnTimeSpent += t => spent = t;
            boat.groundVelocity = new Vector2(3, 4);
            boat.UpdateHeadingFromVelocity();
            // The boat moves only after started is set. Thirty frames are 0.5 s at (3,4): (1.5,2),
            // and OnTimeSpent reports 0.5.
            boat.started = true;
            run.Input("frames 30");

            Assert.Contains("Boat pos=(1.50, 2.00, 0.00)", run.Show("Boat"));
            Assert.Equal(0.5f, spent, 3);
            // The heading is the angle of (3,4), atan2(4,3), about 53.13 degrees.
            Assert.Equal(Mathf.Atan2(4, 3) * Mathf.Rad2Deg, boat.GetRotation(), 2);

            // With horizontalOnly set, the next 0.5 s adds just the x part, 1.5, so y stays 2.
            boat.horizontalOnly = true;
            run.Input("frames 30");
            Assert.Contains("Boat pos=(3.00, 2.00, 0.00)", run.Show("Boat"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheFissionButtonSplitsTheUraniumIntoFragmentsNeutronsAndAGammaRay()
        {
            var run = Run.Start("--add", "NuclearFissionController", "--field", "NuclearFissionController.uraniumNuclei=U235",
                "--add", "ChainReactionController", "--field", "ChainReactionController.fissionController=NuclearFissionController");
            Assert.Contains("U235", run.Show("NuclearFissionController"));

            // Twenty frames after the press, U235 is gone and has split into two fragments, at
            // least two neutrons and one gamma ray.
            run.Input("click fissionButton", "frames 20");
            string all = run.Show();
            Assert.DoesNotContain("U235", all);
            int Count(string what) => System.Text.RegularExpressions.Regex.Matches(all, what + "\\(Clone\\)").Count;
            Assert.Equal(2, Count("fissionNucleusPrefab"));
            Assert.True(Count("nutronTransform") >= 2, all);
            Assert.Equal(1, Count("gammaTransform"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBeatToneIsMixedAtItsGainAndLevel()
        {
            var run = Run.Start("--add", "BeatFormation");
            var beat = Added<BeatFormation>(run);
            beat.SetFrequency(250f);
            // A second of stereo samples, as the audio thread asks for them.
            var data = new float[AudioSettings.outputSampleRate * 2];
            Call(beat, "OnAudioFilterRead", data, 2);

            // One tone of gain 0.1 on both sides: rms 0.1/√2, about -23 dB.
            Assert.Equal(20f * Mathf.Log10(0.1f / Mathf.Sqrt(2f)), beat.decibelLevel, 1);
            // Both channels of a frame carry the same sample, and each stays within the 0.1 gain.
            Assert.Equal(data[0], data[1]);
            Assert.True(Mathf.Abs(data[2]) > 0f && Mathf.Abs(data[2]) <= 0.1f);
        }

        [Fact]
        public void TheUntunedToneSwellsFromQuietToFullEveryTwoSeconds()
        {
            var run = Run.Start("--add", "AudibleSoundController");
            Added<AudibleSoundController>(run).SetWaveForUnTuned();
            string shown = run.Show("AudibleSoundController");
            Assert.Contains("sumWave", shown);
            Assert.DoesNotContain("blueWave", shown);
            // Sixty frames are 1 s, so the volume is 0.02 × 50^(1/2) = 0.02 × √50 ≈ 0.141.
            run.Input("frames 60");

            // 0.02 x 50^(t/2) at t = 1 s.
            Assert.Equal(0.02f * Mathf.Sqrt(50f), GameObject.Find("beatFormation").GetComponent<AudioSource>().volume, 2);
            // The tuned setting shows the blue wave as well.
            Added<AudibleSoundController>(run).SetWaveForTuned();
            Assert.Contains("blueWave", run.Show("AudibleSoundController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DraggingOrbitsTheLabCameraSmoothlyRoundItsTarget()
        {
            var args = new List<string>(MainCamera) { "--add", "CameraOrbitController" };
            var run = Run.Start(args.ToArray());
            // The drag plays over five frames and another 120 frames let the smoothing settle on
            // its final angle.
            run.Input("drag CameraOrbitController 40 0 0", "frames 120");

            // Five frames of 0.8 on the Mouse X axis at 5 x 10 a second: 10/3 degrees round the target, 10 away.
            var orbit = Added<CameraOrbitController>(run);
            var camera = orbit.virtualCamera.transform;
            float angle = 10f / 3f * Mathf.Deg2Rad;
            Near(new Vector3(-10f * Mathf.Sin(angle), 0, -10f * Mathf.Cos(angle)), camera.position);
            Near((orbit.target.position - camera.position).normalized, camera.forward);
            // The controller sets the main camera to clear with a solid colour.
            Assert.Equal(CameraClearFlags.SolidColor, Camera.main.clearFlags);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheComptonPhotonScattersAtItsAngleWithTheComptonShiftAndRecoil()
        {
            var args = new List<string>(MainCamera) { "--add", "ComptonEffectSimulator", "--add", "LineRenderer@Photon",
                "--add", "PhotonWaveCompton@Photon", "--add", "MeshRenderer@Electron", "--add", "ComptonElectron@Electron",
                "--field", "ComptonEffectSimulator.photonWavePrefab=Photon", "--field", "ComptonEffectSimulator.electronPrefab=Electron",
                "--field", "ComptonEffectSimulator.startDelay=0", "--field", "ComptonEffectSimulator.scatteringAngle=60" };
            var run = Run.Start(args.ToArray());
            // 150 frames are 2.5 s, enough for the photon to reach the electron and scatter.
            run.Input("frames 150");

            // 5 units at 2 a second: the photon reaches the electron after about 2.25 s and scatters at 60 degrees.
            Assert.Contains("Angle Text text=\"φ = 60.0°\"", run.Show("Angle Indicator"));
            var simulator = Added<ComptonEffectSimulator>(run).transform;
            var scattered = simulator.Find("Scattered Photon").localPosition;
            // y/x of the scattered photon's position is the tangent of its 60-degree angle.
            Assert.Equal(Mathf.Tan(60f * Mathf.Deg2Rad), scattered.y / scattered.x, 2);
            // 100 keV at 60 degrees: E' = 100 / (1 + 100/511 x 0.5) = 91.09 keV; the electron takes
            // the momentum left, (100 - E' cos 60, -E' sin 60).
            float after = 100f / (1f + 100f / 511f * 0.5f);
            Transform electron = null;
            // The simulator may hold a template and an instance both named Electron. The one that
            // has moved off its local origin is the recoiling one.
            foreach (Transform child in simulator)
                if (child.name == "Electron" && child.gameObject.GetComponent<ComptonElectron>() != null && child.localPosition != Vector3.zero)
                    electron = child;
            Assert.NotNull(electron);
            Assert.Equal((100f - after * 0.5f) / (-after * Mathf.Sin(60f * Mathf.Deg2Rad)), electron.localPosition.x / electron.localPosition.y, 2);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheBilliardBoardsCueFollowsTheMouseAndAResetMakesAFreshBoard()
        {
            var args = new List<string>(MainCamera) { "--add", "CueController@Board/Cue", "--add", "BilliardController",
                "--field", "BilliardController.bilardoPrefab=Board" };
            var run = Run.Start(args.ToArray());
            // The cue is dragged 50 pixels to the right.
            run.Input("drag \"Board(Clone)/Cue\" 50 0");

            // 50 pixels to the right pull the cue back along its forward axis at 5 units a pixel-second.
            var cue = GameObject.Find("Board(Clone)/Cue").transform;
            Near(new Vector3(0, 0, -50f * 5f / 60f), cue.position);
            // The reset flag is handled on a frame. With Multiline, ^ matches at each line start,
            // and exactly one match shows that the old board was replaced, not joined by a second.
            Added<BilliardController>(run).reset = true;
            run.Input("frames 2");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.Show(), "^Board\\(Clone\\)", System.Text.RegularExpressions.RegexOptions.Multiline));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheAppleFallsFromTheDropHeightLandsAndPlayStartsItAgain()
        {
            // orbitView and appleView are set to null and the sliders' maxima raised so the drop
            // height can be set up to 10000.
            var run = Run.Start("--add", "GravityLabManager", "--field", "GravityLabManager.orbitView=null", "--field", "GravityLabManager.appleView=null",
                "--field", "GravityLabManager.MSlider.maxValue=100", "--field", "GravityLabManager.RSlider.maxValue=100",
                "--field", "GravityLabManager.hSlider.maxValue=10000", "--add", "PhysicsSim.LabModeUIController",
                "--field", "PhysicsSim.LabModeUIController.lab=GravityLabManager", "--add", "AppleFallView", "--field", "AppleFallView.lab=GravityLabManager");
            var lab = Added<GravityLabManager>(run);
            var view = Added<AppleFallView>(run);
            // The apple view is linked after the start; gravity mode then places the apple at its
            // drop height.
            lab.appleView = view;
            run.Input("click gravityModeBtn");

            // h = 3000 km of 6400 gives a drop of 4.5 x 3000/6400 above the surface at -1.2.
            float top = -1.2f + 4.5f * 3000f / 6400f;
            Assert.Equal(top, view.apple.position.y, 3);
            run.Input("click playBtn", "frames 5");
            // Five frames into play the apple has left its start but not yet landed at -1.05.
            Assert.InRange(view.apple.position.y, -1.05f, top - 0.1f);
            // Thirty more frames land it on the surface at -1.05 and stop play.
            run.Input("frames 30");
            Assert.True(view.Landed);
            Assert.False(lab.playing);
            Assert.Equal(-1.05f, view.apple.position.y, 3);

            // Play again puts the apple back near the top and clears Landed.
            run.Input("click playBtn");
            Assert.False(view.Landed);
            Assert.True(lab.playing);
            Assert.InRange(view.apple.position.y, top - 0.1f, top);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheTrainLabsCamerasFollowTheTrainsAndItsBallsDrawGravityAndThePseudoForce()
        {
            var run = Run.Start("--add", "Rigidbody@LeftTrain", "--add", "TrainController@LeftTrain", "--add", "Rigidbody@RightTrain",
                "--add", "TrainController@RightTrain", "--field", "TrainController@RightTrain.trainType=NonInertial",
                "--add", "Rigidbody@LeftTrain/LeftBall", "--add", "BallController2@LeftTrain/LeftBall",
                "--add", "Rigidbody@RightTrain/RightBall", "--add", "BallController2@RightTrain/RightBall", "--add", "CameraControllers2",
                "--add", "SimulationController2", "--field", "SimulationController2.leftTrain=LeftTrain", "--field", "SimulationController2.rightTrain=RightTrain",
                "--field", "SimulationController2.leftBall=LeftBall", "--field", "SimulationController2.rightBall=RightBall",
                "--field", "SimulationController2.cameraController=CameraControllers2");
            var simulation = Added<SimulationController2>(run);
            // Each train is given three labels so it has somewhere to write its readings.
            foreach (var train in new[] { simulation.leftTrain, simulation.rightTrain })
                train.SetLabels(new UnityEngine.UIElements.Label(), new UnityEngine.UIElements.Label(), new UnityEngine.UIElements.Label());
            simulation.StartSimulationAndDropBalls();
            // Sixty frames (1 s) let the cameras close on the trains and the trains move past z =
            // 4.
            run.Input("frames 60");

            // Each outside camera closes on its train from 10 back, pitched 30 degrees, and 5 up.
            var cameras = simulation.cameraController;
            // 5 + 10 sin 30° = 10 up and -10 cos 30° ≈ -8.66 back.
            var offset = new Vector3(0, 5f + 10f * Mathf.Sin(30f * Mathf.Deg2Rad), -10f * Mathf.Cos(30f * Mathf.Deg2Rad));
            var camera = cameras.leftExternalCamera.transform;
            Assert.Equal(offset.y, camera.position.y, 1);
            Assert.InRange(camera.position.z - simulation.leftTrain.transform.position.z, offset.z - 1.5f, offset.z);
            Near((simulation.leftTrain.transform.position - camera.position).normalized, camera.forward);
            Assert.True(simulation.leftTrain.transform.position.z > 4f);
            // From the ball, gravity m g x 0.1 down; in the accelerating train, the pseudo-force -m a x 0.1 along the ball's forward axis.
            var gravity = simulation.rightBall.transform.Find("GravityVector").GetComponent<LineRenderer>();
            var pseudo = simulation.rightBall.transform.Find("PseudoForceVector").GetComponent<LineRenderer>();
            Near(simulation.rightBall.transform.position, gravity.GetPosition(0));
            Near(Physics.gravity * 0.1f, gravity.GetPosition(1) - gravity.GetPosition(0));
            Near(new Vector3(0, 0, -0.2f), pseudo.GetPosition(1) - pseudo.GetPosition(0));
            // The left train is inertial, so its ball draws no pseudo-force vector.
            Assert.Equal(0, simulation.leftBall.transform.Find("PseudoForceVector").GetComponent<LineRenderer>().positionCount);

            // The inside view turns on the inside cameras and off the outside ones. Hiding the
            // force vectors empties the gravity line.
            simulation.SetCameraView(true);
            simulation.SetForceVectorsVisibility(false);
            Assert.True(cameras.leftInternalCamera.gameObject.activeSelf);
            Assert.False(cameras.rightExternalCamera.gameObject.activeSelf);
            Assert.Equal(0, gravity.positionCount);
            Assert.Equal(0, run.ScriptExceptions);
        }

        // A chapter screen (PhysChapter view) of COUNT sections s0.. under MANAGER, with what MORE adds, as RootPRTests
        // starts one; Tab(n) clicks the nth section's button.
        static Run Chapter(string manager, int count, params string[] more)
        {
            // count 3 gives the sections "s0,s1,s2" and the names "S0,S1,S2". The names feed the
            // section lists, the sections the content lists.
            string sections = string.Join(",", System.Linq.Enumerable.Range(0, count).Select(i => "s" + i)), names = sections.ToUpperInvariant();
            var args = new List<string>(MainCamera) { "--add", "ChapterAPIManager", "--field", "ChapterAPIManager.pdfDynamicSetup=null",
                "--field", "BottomTabController.chapterAPIManager=ChapterAPIManager", "--field", manager + ".chapterAPIManager=ChapterAPIManager",
                "--add", "Script.Audio.AudioManager", "--add", "UIDocument", "--field", "UIDocument.sourceAsset=PhysChapter",
                "--add", "PhysSSCHSCChapterManager@UIDocument", "--field", "PhysSSCHSCChapterManager.m_SectionList=" + names,
                "--field", "PhysSSCHSCChapterManager.contentSections=" + sections, "--add", manager + "@UIDocument",
                "--field", manager + ".sectionNames=" + names, "--field", manager + ".contentSections=" + sections,
                "--field", manager + ".PhysSSCHSCChapterManager=null" };
            // The caller's extra parts come before BottomTabController, which is added last.
            args.AddRange(more);
            args.AddRange(new[] { "--add", "BottomTabController" });
            var run = Run.Start(args.ToArray());
            // A sub-section the scene holds switched off.
            foreach (var name in off)
                Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.name == name).gameObject.SetActive(false);
            run.Input("frames 2");
            return run;
        }

        /// <summary>
        /// Names of objects for the string Chapter overload to switch off after starting. It is
        /// shared across tests, so a test that sets it restores it in a finally block.
        /// </summary>
        static string[] off = new string[0];

        /// <summary>
        /// n counts from 1: Tab(1) is s0, and Tab(3) opens s2.
        /// </summary>
        static string Tab(int n) => "click \"m_BottomPanelButtonPrefab(Clone)/m_Button#" + n + "\"";

        [Fact]
        public void TheBondingSectionShowsOneBondAtATimeAndLeavesThePeriodicTable()
        {
            var run = Chapter("PhysHscPart1Ch7UIDocManager", 14, "--add", "BondingSectionController@s2",
                "--field", "BondingSectionController.periodicTableSceneName=PeriodicTable", "--field", "BondingSectionController.metallicBondDefinition=Metal",
                "--field", "BondingSectionController.ionicBondController=null", "--field", "BondingSectionController.covalentBondController=null");
            // Opening s2 loads the PeriodicTable scene and sets the main camera's field of view to
            // 61.
            run.Input(Tab(3));
            Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("PeriodicTable").isLoaded);
            Assert.Equal(61f, Camera.main.fieldOfView);

            // The metallic bond shows its own object and hides the ionic one. It also shows its
            // definition, makes the camera orthographic and unloads the periodic table.
            run.Input("click metallicBondButton", "frames 2");
            string section = run.Show("s2");
            Assert.Contains("metallicBondGO", section);
            Assert.DoesNotContain("ionicBondGO", section);
            Assert.Contains("definitionLabel text=\"Metal\"", run.Show("UIDocument"));
            Assert.True(Camera.main.orthographic);
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("PeriodicTable").isLoaded);

            // The ionic bond swaps the objects back and returns the camera to perspective.
            run.Input("click ionicBondButton");
            Assert.Contains("ionicBondGO", run.Show("s2"));
            Assert.DoesNotContain("metallicBondGO", run.Show("s2"));
            Assert.False(Camera.main.orthographic);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheCollisionSectionsOneButtonStartsPausesAndResumesItsTimeline()
        {
            var run = Chapter("PhysHscPart1Ch4UIDocManager", 10, "--add", "CollisionController@s8",
                "--field", "CollisionController.impulseOfForceDefinition=Impulse");
            // Tab(9) opens s8; one button starts the timeline and then reads Pause.
            run.Input(Tab(9), "click startCarButton");
            var director = Object.FindFirstObjectByType<CollisionController>().director;
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, director.state);
            Assert.Contains("startCarButton [button] text=\"Pause\"", run.Show("UIDocument"));

            // The same button pauses, then resumes, switching its label each time.
            run.Input("click startCarButton");
            Assert.Equal(UnityEngine.Playables.PlayState.Paused, director.state);
            Assert.Contains("startCarButton [button] text=\"Resume\"", run.Show("UIDocument"));
            run.Input("click startCarButton");
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, director.state);

            // Reset rewinds and stops; the button offers Start again.
            run.Input("click resetButton", "click impulseOfForceButton");
            Assert.Equal(UnityEngine.Playables.PlayState.Paused, director.state);
            Assert.Equal(0d, director.time);
            var view = run.Show("UIDocument");
            Assert.Contains("startCarButton [button] text=\"Start\"", view);
            Assert.Contains("definitionLabel text=\"Impulse\"", view);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheDrawingToolButtonsShowOneToolAndASecondClickHidesIt()
        {
            var run = Run.Start("--add", "Drawing.ToggleSystem", "--field", "Drawing.ToggleSystem.buttons=B0,B1",
                "--field", "Drawing.ToggleSystem.gameObjects=Pen,Eraser");
            Assert.DoesNotContain("Pen", run.Show("ToggleSystem"));

            // Clicking B1 then B0 shows only the pen, since each button shows its own tool and
            // hides the others.
            run.Input("click B1", "click B0");
            string shown = run.Show("ToggleSystem");
            Assert.Contains("Pen", shown);
            Assert.DoesNotContain("Eraser", shown);
            // Clicking the same button again hides its tool.
            run.Input("click B0");
            Assert.DoesNotContain("Pen", run.Show("ToggleSystem"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheWavefrontSectionsSlidersAndStopButtonReachTheWaveShader()
        {
            var run = Chapter("PhysHSCPart2Ch7UIDocManager", 12, "--add", "Sec4WaveandWavefrontController@s3");
            // Tab(4) opens s3. The sliders set the shader's amplitude and ring start, and the wave
            // already runs at speed 2.
            run.Input(Tab(4), "set variableSliderR2 1.5", "set variableSliderR 0.4", "frames 1");
            var material = Object.FindFirstObjectByType<CircularWaveController>().waveMaterial;
            Assert.Equal(1.5f, material.GetFloat("_Amplitude"));
            Assert.Equal(0.4f, material.GetFloat("_RingStart"));
            Assert.Equal(2f, material.GetFloat("_Speed"));

            // The wave runs as the section opens: its button stops it, and the shader's speed drops to 0.
            run.Input("click startButton", "frames 1");
            Assert.Equal(0f, material.GetFloat("_Speed"));
            Assert.Contains("startButton [button] text=\"Start\"", run.Show("UIDocument"));
            run.Input("click startButton", "frames 1");
            Assert.Equal(2f, material.GetFloat("_Speed"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ALaunchedAlphaParticleRisesAtItsSpeedAndVanishesAtItsHeight()
        {
            var run = Run.Start("--add", "AlphaParticle", "--field", "AlphaParticle.started=true", "--field", "AlphaParticle.moveSpeed=3");
            var particle = Added<AlphaParticle>(run);
            // Sixty frames at 3 units a second raise it about 3 units.
            run.Input("frames 60");
            Assert.InRange(particle.transform.position.y, 2.9f, 3.1f);

            // Past y = 6 it is put away.
            run.Input("frames 62");
            Assert.False(particle.gameObject.activeSelf);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AtomsVibrateAndJitterWithinTheirBoundsAboutTheirPlace()
        {
            var run = Run.Start("--add", "AtomVibration", "--field", "AtomVibration.position=1,1,0", "--add", "Pelsatix.QuantumJitter");
            var atom = Added<AtomVibration>(run).transform;
            var electron = Object.FindFirstObjectByType<Pelsatix.QuantumJitter>().transform;
            var seen = new HashSet<Vector3>();
            for (int i = 0; i < 10; i++)
            {
                run.Input("frames 3");
                // 0.01 at most on each axis about (1, 1, 0); the electron stays within its radius 1.2.
                var offset = atom.localPosition - new Vector3(1, 1, 0);
                Assert.True(Mathf.Abs(offset.x) <= 0.01f && Mathf.Abs(offset.y) <= 0.01f && Mathf.Abs(offset.z) <= 0.01f, offset.ToString());
                Assert.InRange(electron.localPosition.magnitude, 0f, 1.2f);
                // Ten samples collecting more than five distinct electron positions show that the
                // jitter really moves it.
                seen.Add(electron.localPosition);
            }
            Assert.True(seen.Count > 5);
            Assert.Equal(0, run.ScriptExceptions);
        }

        /// <summary>
        /// A localized text whose only language entry is "bn", holding the given words.
        /// </summary>
        static ComparisonData.LocalizedText Text(string bangla)
        {
            var text = new ComparisonData.LocalizedText();
            text.texts.Add(new Utilities.Localization.LocalizationTable.LanguageText { language = "bn", text = bangla });
            return text;
        }

        [Fact]
        public void TheCompareButtonOpensTheComparisonTableAndMovesAsideForTheTimeline()
        {
            var run = Run.Start("--add", "ComparisonUI");
            var comparison = ScriptableObject.CreateInstance<ComparisonData>();
            Set(comparison, "title", Text("Cells"));
            var types = new List<ComparisonData.TypeColumn> { new ComparisonData.TypeColumn { name = Text("Plant") }, new ComparisonData.TypeColumn { name = Text("Animal") } };
            Set(comparison, "types", types);
            var row = new ComparisonData.Row { criterion = Text("Wall") };
            row.cells.Add(Text("Yes"));
            row.cells.Add(Text("No"));
            Set(comparison, "rows", new List<ComparisonData.Row> { row });
            var ui = Added<ComparisonUI>(run);
            var button = Player.UnityPlayer.Find("buttonRoot");

            // The row prefabs hold a cell a type, as the scene's do.
            foreach (var view in Object.FindObjectsByType<ComparisonRowView>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                var cell = view.transform.Find("criterionCell").gameObject;
                Set(view, "typeCells", new[] { Object.Instantiate(cell, view.transform).GetComponent<ComparisonCellView>(),
                    Object.Instantiate(cell, view.transform).GetComponent<ComparisonCellView>() });
            }
            // The second entry of the bound array is null.
            ui.Bind(new[] { comparison, null });
            run.Input("frames 20");
            // Bound with the timeline hidden, the button sits in timelineSlot; showing the
            // timeline moves it to cornerSlot.
            Assert.Equal("timelineSlot", button.transform.parent.name);
            ui.SetTimelineShown(true);
            Assert.Equal("cornerSlot", button.transform.parent.name);

            // Compare opens the popup with the table's title, type names, criterion and cells, and
            // fades the button group to 0.
            run.Input("click compareButton", "frames 20");
            string popup = run.Show("popup");
            Assert.Contains("Cells", popup);
            Assert.Contains("Plant", popup);
            Assert.Contains("Wall", popup);
            Assert.Contains("Yes", popup);
            Assert.Equal(0f, Player.UnityPlayer.Find("buttonGroup").GetComponent<CanvasGroup>().alpha);

            // Close hides the popup and brings the buttons back to full opacity.
            run.Input("click closeButton", "frames 20");
            Assert.False(Player.UnityPlayer.Find("ComparisonUI").GetComponentInChildren<ComparisonPopupView>(true).gameObject.activeSelf);
            Assert.Equal(1f, Player.UnityPlayer.Find("buttonGroup").GetComponent<CanvasGroup>().alpha);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AnArrowTakesItsTwoInspectorMaterialsBodyThenHead()
        {
            var run = Run.Start("--add", "ArrowController", "--field", "ArrowController.useMaterialsFromInspector=true",
                "--field", "ArrowController.localMaterials=Red,Blue");
            // The first material goes to the body and the second to the head.
            Assert.Equal("Red", Player.UnityPlayer.Find("meshFilterBody").GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.Equal("Blue", Player.UnityPlayer.Find("meshFilterHead").GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void DraggingAnArrowsHandleReportsThePointerOnTheArrowsPlaneAndHoldsTheCamera()
        {
            var args = new List<string>(MainCamera) { "--add", "ArrowCollider", "--field", "ArrowCollider.position=(1,2,0)" };
            var run = Run.Start(args.ToArray());
            var handle = Added<ArrowCollider>(run);
            var points = new List<Vector3>();
            var selected = new List<bool>();
            handle.OnUpdatePosition += points.Add;
            // The shared selection flag is checked inside each event, so it must already match
            // when OnSelected fires.
            handle.OnSelected += on => { selected.Add(on); Assert.Equal(on, PhysicsCameraOrbitController.isVectorSelected); };

            // The drag plays over five frames, one position update each, with selection on press
            // and off on release.
            run.Input("drag ArrowCollider 100 0");

            Assert.Equal(new[] { true, false }, selected);
            Assert.Equal(5, points.Count);
            // The pointer starts on the handle and moves right at the handle's depth.
            var seen = Camera.main.WorldToScreenPoint(points[4]) - Camera.main.WorldToScreenPoint(new Vector3(1, 2, 0));
            Assert.Equal(100f, seen.x, 1);
            Assert.Equal(0f, seen.y, 1);
            Assert.Equal(0f, points[4].z, 3);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheIsobarLabsAtomDrawsItsNucleusAndSpinsItsCappedElectrons()
        {
            var run = Run.Start("--add", "IsobarDemoController");
            // Option 17 of the dropdown is Argon-40.
            run.Input("set referenceDropdown 17");
            var atom = Added<IsobarDemoController>(run).referenceAtom;

            // Argon-40: 18 protons and 22 neutrons in the nucleus, 18 electrons (the cap) round it.
            Assert.Equal(40, atom.nucleusRoot.childCount);
            Assert.Equal(18, atom.orbitRoot.childCount);
            var first = atom.orbitRoot.GetChild(0);
            // The first electron orbits at radius 1.25.
            Assert.Equal(1.25f, first.localPosition.magnitude, 3);
            float before = Mathf.Atan2(first.localPosition.z, first.localPosition.x) * Mathf.Rad2Deg;
            run.Input("frames 60");
            // 30 degrees a second.
            float after = Mathf.Atan2(first.localPosition.z, first.localPosition.x) * Mathf.Rad2Deg;
            // Sixty frames are 1 s at 30 degrees a second. DeltaAngle handles the case where the
            // angle crosses ±180.
            Assert.Equal(30f, Mathf.DeltaAngle(before, after), 0);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheMoleculePostulatesSectionBringsItsGasAndPausesTimeUntilItCloses()
        {
            var run = Run.Start("--add", "BasicPostulatesOfMolecules", "--field", "BasicPostulatesOfMolecules.gasPropertiesPrefab=Gas");
            var section = Added<BasicPostulatesOfMolecules>(run);
            // The gas prefab is placed as soon as the section starts.
            Assert.Contains("Gas(Clone)", run.Show());

            // Pausing sets timeScale to 0.
            section.PauseSimulation();
            Assert.Equal(0f, Time.timeScale);
            // Closing the section takes its gas away and lets time run again.
            section.gameObject.SetActive(false);
            run.Input("frames 1");
            Assert.Equal(1f, Time.timeScale);
            Assert.DoesNotContain("Gas(Clone)", run.Show());
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheEnergySectionShowsOneDemoAtATimeWithItsCamera()
        {
            var run = Chapter("PhysHscPart1Ch5UIDocManager", 10, "--add", "ConservationLawOfEnergy@s7",
                "--field", "ConservationLawOfEnergy.statement=Energy is conserved", "--field", "ConservationLawOfEnergy.projectedObjectController=null",
                "--field", "ConservationLawOfEnergy.simpleHarmonicMotion=null", "--field", "ConservationLawOfEnergy.singleHorizontalSpring=null",
                "--field", "ConservationLawOfEnergy.simplePendulumController=null");
            // Tab(8) opens s7. The harmonic demo shows alone, with an orthographic camera.
            run.Input(Tab(8), "click harmoniObjectButton");
            var section = run.Show("s7");
            Assert.Contains("simpleHarmoniMotionGO", section);
            Assert.DoesNotContain("projectObjectGO", section);
            Assert.DoesNotContain("simplePendulumGO", section);
            Assert.True(Camera.main.orthographic);

            // The projected-object demo switches the camera back to perspective, and the
            // definition button shows the statement.
            run.Input("click projectedObjectButton", "click definitionButton");
            section = run.Show("s7");
            Assert.Contains("projectObjectGO", section);
            Assert.DoesNotContain("simpleHarmoniMotionGO", section);
            Assert.False(Camera.main.orthographic);
            Assert.Contains("definitionLabel text=\"Energy is conserved\"", run.Show("UIDocument"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheXRayBeamButtonLightsTheAnodeGraduallyAndDimsItAgain()
        {
            // The chapter opens on its first section, the trains.
            var run = Chapter("PhysHSCPart2Ch8UIDocManager", 16, "--add", "Rigidbody", "--add", "TrainController@Rigidbody",
                "--add", "Sec1InertialandNonInertialFramesController@s0", "--field", "Sec1InertialandNonInertialFramesController.trainController=Rigidbody",
                "--add", "MeshRenderer@Anode", "--add", "AnodeImpactGlow@Anode",
                "--add", "Sec13XRayRadiationController@s12", "--field", "Sec13XRayRadiationController.anodeImpactGlow=Anode",
                "--field", "Sec13XRayRadiationController.particleSystems=Beam");
            // Tab(13) opens s12; starting the beam shows it and lights the anode.
            run.Input(Tab(13), "click startButton", "frames 59");
            var glow = Player.UnityPlayer.Find("Anode").GetComponent<Renderer>().material;

            // Half a second's fade each second: after one second the emission is half way to white x 3.
            Color emission = glow.GetColor("_EmissionColor");
            Assert.Equal(1.5f, emission.r, 1);
            Assert.True(glow.IsKeywordEnabled("_EMISSION"));
            Assert.Contains("startButton [button] text=\"Stop Beam\"", run.Show("UIDocument"));
            Assert.Contains("Beam", run.Show("s12"));

            // Stopping the beam dims the anode to 0 over 120 frames and hides the beam.
            run.Input("click startButton", "frames 120");
            Assert.Equal(0f, glow.GetColor("_EmissionColor").r, 3);
            Assert.DoesNotContain("Beam", run.Show("s12"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheChapterSceneLoaderWiresOnlyAsManyButtonsAsTheBookHasChaptersAndLoadsTheClickedOne()
        {
            // A one-chapter book with chapter id 7 and the Waves scene is made the current menu
            // selection before the run starts.
            var subject = ScriptableObject.CreateInstance<SubjectMenuDataContainerSO>();
            subject.chapters.Add(new MenuSceneChapterInfo { chapterTitle = "Waves", chapterName = "Waves", chapterId = new ChapterId(7),
                sceneReference = new UnityEngine.AddressableAssets.AssetReference("Waves") });
            ChapterMenuSelection.Set(subject);
            var run = Run.Start("--add", "MenuSceneChapterInfoHolder", "--add", "AddressableAndroidSceneManager",
                "--add", "UnityEngine.UI.Button@One", "--add", "UnityEngine.UI.Button@Two");
            run.Input("frames 2");
            var loader = Added<AddressableAndroidSceneManager>(run);
            var one = Player.UnityPlayer.Find("One").GetComponent<UnityEngine.UI.Button>();
            var two = Player.UnityPlayer.Find("Two").GetComponent<UnityEngine.UI.Button>();

            // Two buttons for a one-chapter book: refused, nothing wired.
            loader.InitializeChapterButtons(new List<UnityEngine.UI.Button> { one, two });
            Assert.Empty(loader.buttonList);
            loader.InitializeChapterButtons(new List<UnityEngine.UI.Button> { one });
            Assert.Single(loader.buttonList);

            run.Input("click One");
            // The scene loads asynchronously, so frames are run five at a time, up to 100, until
            // Waves is active.
            for (int i = 0; i < 20 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Waves"; i++) run.Input("frames 5");
            Assert.Equal("Waves", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // The clicked chapter's id, 7, is saved.
            Assert.Equal(7, UserPreferences.GetChapterId());
            Assert.Equal(0, run.ScriptExceptions);
            // The menu selection is static, so it is cleared for the tests that follow.
            ChapterMenuSelection.Set(null);
        }

        [Fact]
        public void TheAngularFrequencySubSectionCountsSecondsUntilItsStopButton()
        {
            const string w = "WaveAndEnergyController", a = "AngularFrequencySimDefination";
            // The Angular sub-section starts switched off, as in the scene. off is reset in
            // finally even if setup throws.
            off = new[] { "Angular" };
            Run run;
            try
            {
                // Both definition and subSection lists put Angular at index 7.
                run = Chapter("PhysHscPart1Ch9UIDocManager", 16, "--add", "SuperPositionofWaves", "--add", a + "@s1/Angular",
                    "--field", a + "@s1/Angular.superPositionofWaves=SuperPositionofWaves", "--add", w + "@s1",
                    "--field", w + ".oscilationTImeSimDefinition=null", "--field", w + ".frequencySimDefinition=null", "--field", w + ".subPhaseSimDefinition=null",
                    "--field", w + ".subWaveVelocitySimDefinition=null", "--field", w + ".angularFrequencySimDefination=Angular",
                    "--field", w + ".definition=d0,d1,d2,d3,d4,d5,d6,Angular frequency,d8", "--field", w + ".subSection=u0,u1,u2,u3,u4,u5,u6,Angular,u8");
            }
            finally { off = new string[0]; }
            // Tab(2) opens s1. About 2 s of frames after the button shows 2 on the whole-second
            // time label.
            run.Input(Tab(2), "click angularFrequencyButton", "frames 119");

            // Its marker rides the red wave's first point; the time label shows whole seconds.
            var view = run.Show("UIDocument");
            Assert.Contains("definitionLabel text=\"Angular frequency\"", view);
            Assert.Contains("otValue text=\"2\"", view);
            Assert.Contains("pointTransformPrefab(Clone)", run.Show("SuperPositionofWaves"));
            // After stop, another 2 s leaves the label at 2: the count has stopped and the wave's
            // speed is 0.
            run.Input("click ssButton", "frames 120");
            view = run.Show("UIDocument");
            Assert.Contains("otValue text=\"2\"", view);
            Assert.Contains("ssButton [button] text=\"Start\"", view);
            Assert.Equal(0f, Added<SuperPositionofWaves>(run).waveSpeedR);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void TheCircleTurnsAboutZAtItsSpeed()
        {
            var run = Run.Start("--add", "CircleRotation", "--field", "CircleRotation.rotationSpeed=45");
            run.Input("frames 59");
            // 45 degrees a second, one second (the start ran the first frame).
            Assert.Equal(45f, Added<CircleRotation>(run).transform.eulerAngles.z, 1);
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
