using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Part 14 (root P-R): the sections of the rotation chapter (PhysHscPart1Ch4UIDocManager), each from its tab.
    public class RootPRCh4Tests
    {
        // The chapter screen of its ten sections s0.. (named S0..), with the section controllers and fields that MORE adds.
        static Run Chapter(params string[] more)
        {
            const string manager = "PhysHscPart1Ch4UIDocManager";
            string sections = string.Join(",", Enumerable.Range(0, 10).Select(i => "s" + i)), names = string.Join(",", Enumerable.Range(0, 10).Select(i => "S" + i));
            var run = Run.Start(new[] { "--add", "Camera", "--field", "Camera.tag=MainCamera", "--field", "Camera.position=0,0,-10",
                // The chapter's PDF has not arrived: its API manager holds no PDF setup yet.
                "--add", "ChapterAPIManager", "--field", "ChapterAPIManager.pdfDynamicSetup=null", "--field", "BottomTabController.chapterAPIManager=ChapterAPIManager",
                "--field", manager + ".chapterAPIManager=ChapterAPIManager", "--add", "Script.Audio.AudioManager", "--add", "UIDocument", "--field", "UIDocument.sourceAsset=PhysChapter",
                "--add", "PhysSSCHSCChapterManager@UIDocument", "--field", "PhysSSCHSCChapterManager.m_SectionList=" + names,
                "--field", "PhysSSCHSCChapterManager.contentSections=" + sections, "--add", manager + "@UIDocument",
                "--field", manager + ".sectionNames=" + names, "--field", manager + ".contentSections=" + sections,
                "--field", manager + ".PhysSSCHSCChapterManager=null" }.Concat(more).Concat(new[] { "--add", "BottomTabController" }).ToArray());
            run.Input("frames 2");
            return run;
        }

        // An element of the chapter's view.
        static UnityEngine.UIElements.VisualElement Element(string name) =>
            Object.FindObjectsOfType<UnityEngine.UIElements.UIDocument>().Select(d => UnityEngine.UIElements.UQueryExtensions.Q(d.rootVisualElement, name)).First(e => e != null);

        // The bottom tab's button of section N (from 1), which loads that section's contents view.
        static string Tab(int n) => "click \"m_BottomPanelButtonPrefab(Clone)/m_Button#" + n + "\"";

        [Fact]
        public void FundamentalForcesSectionWorksOutNewtonsGravitationAsTheSecondMassMoves()
        {
            var run = Chapter("--add", "Animator@s0/weakNuclearForceGO/weakForce", "--add", "WeakNuclearForceController@s0/weakNuclearForceGO",
                "--add", "FundamentalForcesController@s0", "--field", "FundamentalForcesController.weakNuclearForceGO=weakNuclearForceGO",
                "--field", "FundamentalForcesController.weakNuclearForceController=weakNuclearForceGO", "--add", "M2Controller", "--field", "M2Controller.xMax=4",
                "--add", "LineRenderer@s0/gravitationalForceGO", "--add", "GravitationSectionController@s0/gravitationalForceGO",
                "--field", "GravitationSectionController.m2GO=M2Controller", "--field", "GravitationSectionController.distanceFactor=1");
            // F = G m1 m2 / r² = 1 x 10 x 20 / 2², from the fields as the gravitational force is chosen.
            run.Input("set GValue 1", "set rValue 2", "set m1Value 10", "set m2Value 20", "click gravitationalForceButton");
            Assert.Contains("FValue [field 50]", run.Show("UIDocument"));
            run.Input("set m1Value 5");
            Assert.Contains("FValue [field 25]", run.Show("UIDocument"));
            // The second mass dragged to its end, 4 from the first: the distance and the force follow.
            run.Input("drag M2Controller 2000 0");
            var view = run.Show("UIDocument");
            Assert.Contains("rValue [field 4]", view);
            Assert.Contains("FValue [field 6.25]", view);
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

        [Fact]
        public void AngularVelocitySectionShowsTheArcAsRadiusTimesAngle()
        {
            var run = Chapter(Rotation);
            run.Input(Tab(4));
            Assert.Contains("vLabel text=\"0.00 = 10.00 x 0.00\"", run.Show("UIDocument"));
            // A second at 1 m/s round a 5 m circle: θ = 0.2 rad, s = rθ = 1 m.
            run.Input("set vSlider 5", "click startCarButton", "frames 59");
            Assert.Contains("vLabel text=\"1.00 = 5.00 x 0.20\"", run.Show("UIDocument"));
            // Reset puts the radius back to 10 and the car to the start of its circle.
            run.Input("click resetButton");
            Assert.Contains("vLabel text=\"0.00 = 10.00 x 0.00\"", run.Show("UIDocument"));
            Assert.Contains("startCarButton [button] text=\"Start\"", run.Show("UIDocument"));
            Assert.Contains("carGO pos=(10.00, 0.00, 0.00)", run.Show("angularVelocityGO"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void AngularAccelerationSectionDividesTheChangeInSpeedByTheFrameTime()
        {
            var run = Chapter(Rotation);
            run.Input(Tab(4), "click angularAccelerationButton");
            // From 1 to 2 m/s in the first frame (1/60 s) on a 10 m circle: a = 60, ω from 0 to 0.2 rad/s so α = 12.
            run.Input("set ySlider 2", "click startCarButton");
            var view = run.Show("UIDocument");
            Assert.Contains("tLabel4 text=\"60.00 = 1.00 / 0.02\"", view);
            Assert.Contains("tLabel6 text=\"12.00 = 0.20 / 0.02\"", view);
            Assert.Contains("tLabel8 text=\"60.00 = 10.00 x 12.00\"", view);
            // At a steady speed the next frame has no acceleration.
            run.Input("frames 1");
            Assert.Contains("tLabel4 text=\"0.00 = 0.00 / 0.02\"", run.Show("UIDocument"));
            // Back to the angular velocity layout, its car shown again.
            run.Input("click angularVelocityButton");
            Assert.DoesNotContain("tLabel4", run.Show("UIDocument"));
            Assert.Contains("vLabel text=\"0.00 = 10.00 x 0.00\"", run.Show("UIDocument"));
            Assert.NotNull(GameObject.Find("angularVelocityGO"));
            Assert.Null(GameObject.Find("angularAccelerationGO"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MomentOfInertiaSectionWorksOutTheChosenBodysInertiaFromTheMass()
        {
            // Each body's scaler gives it a radius of 5 (half its scale of 1, times 10).
            var run = Chapter("--add", "MomentOfInertia1Controller@s4/moi1GO", "--add", "MomentOfInertia2Controller@s4/moi2GO",
                "--add", "MomentOfInertiaSectionController@s4", "--field", "MomentOfInertiaSectionController.moi1GO=moi1GO",
                "--field", "MomentOfInertiaSectionController.moi2GO=moi2GO", "--field", "MomentOfInertiaSectionController.momentOfInertia1Controller=moi1GO",
                "--field", "MomentOfInertiaSectionController.momentOfInertia2Controller=moi2GO", "--field", "MomentOfInertiaSectionController.moi2Definition=Annulus");
            // The first body opens: I = mR² = 3 x 5², its radius of gyration 5.
            run.Input(Tab(5), "set m1Value 3");
            Assert.Contains("iResultText text=\"= 75.00\"", run.Show("moi1GO"));
            Assert.Contains("rResultText text=\"= 5.00\"", run.Show("moi1GO"));
            // The second, of radii 5 and 5.5: I = ½ m (R1² + R2²) = 110.5 for 4 kg, k = √(I/m).
            run.Input("click moi2Button", "set m1Value 4");
            Assert.Contains("definitionLabel text=\"Annulus\"", run.Show("UIDocument"));
            Assert.Contains("iResultText text=\"= 110.50\"", run.Show("moi2GO"));
            Assert.Contains("rResultText text=\"= 5.26\"", run.Show("moi2GO"));
            Assert.Null(GameObject.Find("moi1GO"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void CentripetalForceSectionWorksOutMvSquaredOverRFromTheSliders()
        {
            var run = Chapter("--add", "LineRenderer", "--add", "GraphLine@LineRenderer", "--add", "LineRenderer/LineRenderer",
                "--add", "PhysicsCircle@LineRenderer/LineRenderer", "--add", "CentripetalAndCentrifugalForceController@s7",
                "--field", "CentripetalAndCentrifugalForceController.linePrefab=LineRenderer", "--field", "CentripetalAndCentrifugalForceController.circle=LineRenderer/LineRenderer");
            // Fc = m v² / r = 1200 x 1² / 10.
            run.Input(Tab(8));
            Assert.Contains("fcText text=\"Fc = 120.00\"", run.Show("s7"));
            // A 5 m circle at 2: 1200 x 4 / 5, shown once the car runs.
            run.Input("set vSlider 5", "set ySlider 2", "click startCarButton");
            Assert.Contains("fcText text=\"Fc = 960.00\"", run.Show("s7"));
            Assert.Contains("_fcText text=\"-Fc = -960.00\"", run.Show("s7"));
            Assert.Contains("startCarButton [button] text=\"Stop\"", run.Show("UIDocument"));
            run.Input("click startCarButton");
            Assert.Contains("startCarButton [button] text=\"Start\"", run.Show("UIDocument"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FundamentalForcesSectionDrawsUnlikeChargesTogetherAndLikeChargesApart()
        {
            var run = Chapter("--add", "MeshRenderer@s0/electromagneticForceGO/q1", "--add", "MoveTowards@s0/electromagneticForceGO/q1",
                "--field", "MoveTowards@s0/electromagneticForceGO/q1.position=-2,0,0", "--add", "MeshRenderer@s0/electromagneticForceGO/q2",
                "--add", "MoveTowards@s0/electromagneticForceGO/q2", "--field", "MoveTowards@s0/electromagneticForceGO/q2.position=2,0,0",
                "--add", "ElectromagneticForceController@s0/electromagneticForceGO", "--field", "ElectromagneticForceController.q1GO=q1",
                "--field", "ElectromagneticForceController.q2GO=q2", "--add", "FundamentalForcesController@s0",
                "--field", "FundamentalForcesController.electromagneticForceGO=electromagneticForceGO", "--field", "FundamentalForcesController.weakNuclearForceController=null");
            // q1 + and q2 -: a second at 1 unit a second brings each one unit towards the other.
            run.Input("click electromagneticForceButton", "click q2Negative", "click startButton", "frames 59");
            Assert.Contains("q1 pos=(-1.00, 0.00, 0.00)", run.Show("s0"));
            Assert.Contains("q2 pos=(1.00, 0.00, 0.00)", run.Show("s0"));
            Assert.Contains("emcText text=\"q2-\"", run.Show("q2"));
            Assert.Contains("startButton [button] text=\"Stop\"", run.Show("UIDocument"));
            // Both negative: they push apart.
            run.Input("click q1Negative", "frames 59");
            Assert.Contains("q1 pos=(-2.00, 0.00, 0.00)", run.Show("s0"));
            Assert.Contains("q2 pos=(2.00, 0.00, 0.00)", run.Show("s0"));
            // Stopped, they stay where they are.
            run.Input("click startButton", "frames 30");
            Assert.Contains("q1 pos=(-2.00, 0.00, 0.00)", run.Show("s0"));
            Assert.Contains("startButton [button] text=\"Start\"", run.Show("UIDocument"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ConservationOfMomentumSectionTakesTheMassesAndSpeedsAndRestoresThemOnReset()
        {
            var run = Chapter("--add", "Rigidbody@s2/m1GO", "--add", "Momentum@s2/m1GO", "--add", "Rigidbody@s2/m2GO", "--add", "Momentum@s2/m2GO",
                "--add", "ConservationOfMomentumController@s2", "--field", "ConservationOfMomentumController.momentum1=m1GO",
                "--field", "ConservationOfMomentumController.momentum2=m2GO", "--field", "ConservationOfMomentumController.m1GO=m1GO", "--field", "ConservationOfMomentumController.m2GO=m2GO");
            run.Input(Tab(3), "set m1Value 30", "set u1Value 6");
            Assert.Contains("m1Text text=\"m1=30kg\"", run.Show("s2"));
            Assert.Contains("u1Text text=\"u1=6.00m/s\"", run.Show("s2"));
            // The body's mass is a tenth of the shown one, and its push the speed along x.
            var body = GameObject.Find("m1GO");
            Assert.Equal(3f, body.GetComponent<Rigidbody>().mass);
            Assert.Equal(new Vector3(6, 0, 0), body.GetComponent<Momentum>().initialForce);
            // Stop pauses time; Start runs it again.
            run.Input("click startButton", "click startButton");
            Assert.Equal(0f, Time.timeScale);
            run.Input("click startButton");
            Assert.Equal(1f, Time.timeScale);
            run.Input("click resetButton");
            var view = run.Show("UIDocument");
            Assert.Contains("m1Value [field 10]", view);
            Assert.Contains("u1Value [field 4]", view);
            Assert.Contains("m1Text text=\"m1=10kg\"", view);
            Assert.Contains("u1Text text=\"u1=4.00m/s\"", view);
            Assert.Contains("startButton [button] text=\"Start\"", view);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void NewtonsLawsSectionFiresThePistolOnceAndHandsTheButtonToTheThirdLaw()
        {
            var run = Chapter("--add", "Rigidbody@s1/secondLawGO/pistol", "--add", "Rigidbody@s1/secondLawGO/bullet", "--add", "ParticleSystem@s1/secondLawGO/muzzleFlash",
                "--add", "NewtonsSecondLawController@s1/secondLawGO", "--field", "NewtonsSecondLawController.pistolGO=pistol", "--field", "NewtonsSecondLawController.bulletGO=bullet",
                "--field", "NewtonsSecondLawController.muzzleFlash=muzzleFlash", "--add", "Rigidbody@s1/thirdLawGO/car1", "--add", "ForceCar@s1/thirdLawGO/car1",
                "--add", "Rigidbody@s1/thirdLawGO/car2", "--add", "ForceCar@s1/thirdLawGO/car2", "--add", "NewtonsThirdLawController@s1/thirdLawGO",
                "--field", "NewtonsThirdLawController.car1=car1", "--field", "NewtonsThirdLawController.car2=car2", "--field", "NewtonsThirdLawController.car2InitPosition=3,0,0",
                "--add", "NewtonsLawOfMotionController@s1", "--field", "NewtonsLawOfMotionController.secondLawGO=secondLawGO", "--field", "NewtonsLawOfMotionController.thirdLawGO=thirdLawGO",
                "--field", "NewtonsLawOfMotionController.secondLawController=secondLawGO", "--field", "NewtonsLawOfMotionController.thirdLawController=thirdLawGO",
                "--field", "NewtonsLawOfMotionController.secondLaw=F=ma");
            run.Input(Tab(2), "click secondLawButton");
            // The scene's 2 kg pistol and 10 g bullet.
            var pistol = GameObject.Find("pistol").GetComponent<Rigidbody>();
            var bullet = GameObject.Find("bullet").GetComponent<Rigidbody>();
            pistol.mass = 2f;
            bullet.mass = 0.01f;
            Assert.Contains("startButton [button] text=\"Fire\"", run.Show("UIDocument"));
            Assert.Contains("definitionLabel text=\"F=ma\"", run.Show("UIDocument"));
            // Equal and opposite impulses of 10: the pistol recoils at 5 m/s, the bullet leaves at 1000 m/s.
            run.Input("click startButton");
            Assert.Equal(new Vector3(-5, 0, 0), pistol.linearVelocity);
            Assert.Equal(new Vector3(1000, 0, 0), bullet.linearVelocity);
            Assert.True(GameObject.Find("muzzleFlash").GetComponent<ParticleSystem>().isPlaying);
            // Fire stays off until Reset.
            Assert.Contains("startButton [button disabled] text=\"Fire\"", run.Show("UIDocument"));
            run.Input("click resetButton");
            Assert.Equal(RigidbodyConstraints.FreezeAll, pistol.constraints);
            // The third law takes the button over: its cars are put back, and the pistol fires no more.
            run.Input("click thirdLawButton", "click startButton");
            Assert.Equal(new Vector3(-5, 0, 0), pistol.linearVelocity);
            Assert.Contains("startButton [button disabled] text=\"Start\"", run.Show("UIDocument"));
            run.Input("click resetButton");
            Assert.Contains("car2 pos=(3.00, 0.00, 0.00)", run.Show("thirdLawGO"));
            Assert.Contains("startButton [button] text=\"Start\"", run.Show("UIDocument"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void FrictionSectionResetsOnlyTheShownDemo()
        {
            var run = Chapter("--add", "FrictionController@s9", "--field", "FrictionController.fluidFrictionDefinition=Drag");
            run.Input(Tab(10));
            // Static friction comes first, with nothing to reset.
            Assert.Equal(UnityEngine.UIElements.Visibility.Hidden, Element("resetButton").style.visibility.value);
            run.Input("click fluidFrictionButton");
            Assert.Contains("definitionLabel text=\"Drag\"", run.Show("UIDocument"));
            Assert.Equal(UnityEngine.UIElements.Visibility.Visible, Element("resetButton").style.visibility.value);
            // The boat and the trolley have moved; Reset puts back the boat, the one shown.
            var boat = GameObject.Find("boat").transform;
            var trolley = GameObject.Find("trolly").transform;
            boat.position = trolley.position = new Vector3(4, 0, 0);
            run.Input("click resetButton");
            Assert.Equal(Vector3.zero, boat.position);
            Assert.Equal(new Vector3(4, 0, 0), trolley.position);
            run.Input("click rollingFrictionButton", "click resetButton");
            Assert.Equal(Vector3.zero, trolley.position);
            run.Input("click staticFrictionButton");
            Assert.Equal(UnityEngine.UIElements.Visibility.Hidden, Element("resetButton").style.visibility.value);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void MomentOfInertiaSectionGivesEachOtherBodyItsOwnFormula()
        {
            // The bodies' scalers give R = 5 (2R = 10 for the sphere and the shell), the rods and plate sides 5.
            var run = Chapter("--add", "MomentOfInertiaSectionController@s4");
            run.Input(Tab(5));
            // Body, mass, I and radius of gyration: ½mR², ¼mR² + ml²/12, ml²/12, ⅖m(2R)², ⅔m(2R)², ½mR², m(a² + b²)/12.
            foreach (var (body, mass, i, k) in new[] { (3, 2, "25.00", "3.54"), (4, 3, "25.00", "2.89"), (5, 4, "8.33", "1.44"), (6, 5, "200.00", "6.32"),
                (7, 6, "400.00", "8.16"), (8, 7, "87.50", "3.54"), (9, 8, "33.33", "2.04") })
            {
                run.Input("click moi" + body + "Button", "set m1Value " + mass);
                var shown = run.Show("momentOfInertia" + body + "Controller");
                Assert.Contains("iResultText text=\"= " + i + "\"", shown);
                Assert.Contains("rResultText text=\"= " + k + "\"", shown);
            }
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
