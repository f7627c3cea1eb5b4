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
        static Run Bar(string sections) => Run.Start("--add", "ChapterInfoManager",
            "--field", "ChapterInfoManager.ChapterName=Heart", "--field", "ChapterInfoManager.m_SectionList=" + sections,
            "--add", "BottomTabController");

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
            var run = subSectionPanel ? Run.Start("--add", "BottomTabController", "--add", "SectionUIInteraction",
                    "--field", "SectionUIInteraction.definitionScroll=Definition/definitionScroll",
                    "--field", "SectionUIInteraction.definitionText=Definition/definitionText")
                : Run.Start("--add", "BottomTabController");
            if (subSectionPanel)
            {
                var row = new GameObject("Row", typeof(RectTransform));
                row.SetActive(false);
                row.AddComponent<UnityEngine.UI.Image>();
                row.AddComponent<UnityEngine.UI.Button>();
                new GameObject("Label", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(row.transform, false);
                Set(Object.FindFirstObjectByType<SectionUIInteraction>(), "buttonPrefab", row.transform);
            }
            var chapter = new GameObject("Chapter");
            chapter.SetActive(false);
            var info = chapter.AddComponent<ChapterInfoManager>();
            Set(info, "useMigrationMediator", true);
            Set(info, "ChapterName", "Heart");
            foreach (var name in new[] { "Intro", "Pump" })
            {
                var model = new GameObject(name + " Model");
                model.AddComponent<CameraPanner>();
                var sectionObject = new GameObject(name);
                sectionObject.transform.SetParent(chapter.transform, false);
                var section = sectionObject.AddComponent<SectionManager>();
                section.sectionName = name;
                section.m_Transforms = new List<Transform> { model.transform };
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
            var sequence = new GameObject("Sequence");
            sequence.SetActive(false);
            Set(sequence.AddComponent<BiologySequenceController>(), "chapterInfoManager", info);
            chapter.SetActive(true);
            sequence.SetActive(true);
            run.Input("frames 40");
            return run;
        }

        [Fact]
        public void TheFirstSectionListsItsSubSectionsAndShowsTheFirst()
        {
            var run = Chapter(subSectionPanel: true);

            string panel = run.Show("SectionUIInteraction");
            Assert.Contains(">Intro</font>", panel);
            Assert.Matches(">Atria</font>[\\s\\S]*>Ventricles</font>", panel);
            Assert.Contains(">Upper chambers</font>", panel);
            string chapter = run.Show("Chapter");
            Assert.Contains("Atria", chapter);
            Assert.DoesNotContain("Ventricles", chapter);
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ASubSectionRowSwitchesTheSubSectionAndItsDefinition()
        {
            var run = Chapter(subSectionPanel: true);

            run.Input("click \"Row(Clone)#2\"", "frames 40");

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
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(bar, "m_BottomPanelButtonPrefab\\(Clone\\)").Count);
            Assert.Contains("m_Text text=\"Valves\"", bar);
        }

        [Fact]
        public void TheChapterOpensOnItsFirstSection()
        {
            var run = Chapter();

            string all = run.Show();
            Assert.Contains("Intro Model", all);
            Assert.DoesNotContain("Pump Model", all);
            // The names pass through the app's text processing, which wraps them in its font.
            Assert.Contains(">Pump</font>", run.Show("BottomTabController"));
            Assert.Equal(0, run.ScriptExceptions);
        }

        [Fact]
        public void ASectionButtonSwitchesTheSectionAndLocksTheBarForTheFade()
        {
            var run = Chapter();

            run.Input("click \"m_BottomPanelButtonPrefab(Clone)/m_Button#2\"");
            Assert.Contains("[button disabled]", run.Show("BottomTabController"));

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

            run.Input("click \"m_BottomPanelButtonPrefab(Clone)/m_Button#1\"");

            Assert.DoesNotContain("[button disabled]", run.Show("BottomTabController"));
            Assert.Contains("Intro Model", run.Show());
        }

        [Fact]
        public void TheAtomTimelineShowsOneModelAtATimeAndStopsAtItsEnds()
        {
            var run = Run.Start("--add", "Pelsatix.AtomModelSwitcher", "--field", "AtomModelSwitcher.models=Dalton,Bohr,Modern");
            run.Input("frames 2");
            Assert.Contains("slider [slider 0 of 0..2]", run.Show("AtomModelSwitcher"));

            run.Input("click nextButton", "click nextButton", "click nextButton", "frames 2");

            string shown = run.Show("AtomModelSwitcher");
            Assert.Contains("slider [slider 2 of 0..2]", shown);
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
            Assert.Contains("slider [slider 0.50", run.Show("AnimationSliderControl"));

            run.Input("click toggleButton", "frames 30");

            string shown = run.Show("AnimationSliderControl");
            Assert.Contains("slider [slider 0.50", shown);
            Assert.Contains("playImage", shown);
            Assert.DoesNotContain("pauseImage", shown);
            Assert.Equal(0, run.ScriptExceptions);
        }
    }
}
