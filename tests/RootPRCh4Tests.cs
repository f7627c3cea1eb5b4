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
    }
}
