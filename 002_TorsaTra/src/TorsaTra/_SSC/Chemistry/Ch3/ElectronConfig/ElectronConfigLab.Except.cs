/*
 * Runs the lab's exception section, where the learner picks chromium or copper, and can carry that
 * choice into the 3D atom section. The two builders fill slot 3 of `_ctrlRoots` and `_panes`: one
 * builds the control column and the electron-count card, the other builds the explanation pane.
 * ExceptTo3D stores the chosen number in `_jumpZ` and switches the bottom tab. ApplyJump later
 * reads `_jumpZ` once Part is 0. It shows the element just below the chosen one, then queues the
 * step up to it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    public partial class ElectronConfigLab
    {
        // jump to the 3D atom section, carrying the chosen exception element along
        private void ExceptTo3D()
        {
            // FindObjectsInactive.Include lets an inactive controller still be found; the bottom
            // tab lookup below uses the default, which skips inactive objects.
            var controller = Object
                .FindFirstObjectByType<ChemistrySequenceController>(FindObjectsInactive.Include);

            var bottomTab = Object.FindFirstObjectByType<BottomTabController>();

            // The private section list is read by reflection through its field name, so a rename
            // makes GetField return null and the method quietly does nothing.
            var sectionField = typeof(ChemistrySequenceController).GetField(
                "m_SectionData",
                BindingFlags.NonPublic | BindingFlags.Instance);

            if (controller == null || bottomTab == null || sectionField == null)
                return;

            // A field holding any other type gives null through `as`, and the loop bound below
            // then treats it as zero sections.
            var sections = sectionField.GetValue(controller) as List<ChemistrySectionData>;

            for (int i = 0; i < (sections != null ? sections.Count : 0); i++)
            {
                var t = sections[i].m_Transforms;

                // Sections with no transforms are skipped; the first one whose first transform
                // PartOf maps to 0 is taken as the target.
                if (t == null || t.Count == 0 || PartOf(t[0]) != 0)
                    continue;

                // The value is stored before SelectSection, so whatever runs on the section change
                // can already read it.
                _jumpZ = _exZ;
                bottomTab.SelectSection(i);
                return;
            }
        }

        // on the atom section, start one element below the jumped-to one and queue the step up
        private void ApplyJump()
        {
            // Acts only on part 0 and only when a positive element number is waiting.
            if (Part != 0 || _jumpZ <= 0)
                return;

            int z = _jumpZ;
            // Cleared first so the same jump is applied once.
            _jumpZ = 0;

            // For copper (29) this shows 28 now and queues 29 in `_pendingZ` with `_pendingT` set
            // to 0.9.
            SetZ(z - 1);
            _pendingZ = z;
            _pendingT = 0.9f;
        }

        // ---------- part 3: the section's controls and exception info

        private void BuildExceptControls(Transform content)
        {
            var box = VBox(content, 10f, "Exception Panel");
            Section(box, "মৌল বেছে নিন");

            var row = ModeRow(box);

            // Cleared before refilling so a rebuild does not double the list; the guide highlights
            // the row of `_exBtns[0]`.
            _exBtns.Clear();
            _exBtns.Add(ModeCard(row, "ক্রোমিয়াম Cr (24)", 16, () => SetExZ(24)));
            _exBtns.Add(ModeCard(row, "কপার Cu (29)", 17, () => SetExZ(29)));

            // The guide finds the 3D pill as the next sibling of this pill, so these two pills
            // must stay adjacent and in this order.
            _exMoveBtn = MakePill(box, "ইলেকট্রনটি সরিয়ে দেখান", 0, ExMove, 18f);
            SetPillOn(_exMoveBtn, true);
            MakePill(box, "3D পরমাণুতে দেখুন", 1, ExceptTo3D, 17f);

            Pause(box);

            var card = InfoCard(box, "ইলেকট্রনের হিসাব");
            _cD = InfoRow(card, LCol[2], "3d-তে ইলেকট্রন", "", Hex("ffc078"));
            _cS = InfoRow(card, LCol[0], "4s-এ ইলেকট্রন", "", Hex("8cc8ff"));
            Rule(card, new Color(1f, 1f, 1f, 0.08f));
            _cState = InfoRow(card, Color.clear, "<b>অবস্থা</b>", "", CGood);

            _ctrlRoots[3] = box.gameObject;
        }

        private void BuildExceptInfo(Transform content)
        {
            var box = VBox(content, 12f, "Exception Info");

            InfoHeader(box, "নিয়মের ব্যতিক্রম", "ব্যতিক্রম",
                "ইলেকট্রন বিন্যাসের সাধারণ নিয়মের কিছু ব্যতিক্রম");

            var compare = InfoBlock(box, "Compare Card");
            SectionHeader(compare, "বিন্যাস মিলিয়ে দেখুন", "");
            _exRule = InfoText(compare, "", 19f, CInk, "Rule");
            _exReal = InfoText(compare, "", 19f, CInk, "Real");

            var note = Card(box, "Note Card", CAccentSoft, 12f,
                new RectOffset(14, 14, 12, 14), 6f);
            _exMsg = InfoText(note, "", 18f, CInk, "Note");

            PointCards(box, ElectronConfigContent.ExceptPoints);
            ExampleCards(box, ElectronConfigContent.ExceptExamples);

            var act = InfoBlock(box, "Activity Card");
            SectionHeader(act, "একক কাজ · নিজে করুন", "হাতে-কলমে");
            InfoText(act, "Cu(29)-এর বিন্যাস নিয়ম অনুযায়ী 1s² 2s² 2p⁶ 3s² 3p⁶ 3d⁹ 4s² হওয়ার কথা, কিন্তু আসলে হয় 1s² 2s² 2p⁶ 3s² 3p⁶ 3d¹⁰ 4s¹। কারণ ব্যাখ্যা করুন।",
                18f, CInk, "Text");
            // The lambda reads `_exAnsGo` at click time, so assigning it a few lines further down
            // is enough.
            MakePill(act, "উত্তর মিলিয়ে দেখুন", 1,
                () => { if (_exAnsGo) _exAnsGo.SetActive(!_exAnsGo.activeSelf); }, 17f);
            _exAns = InfoText(act, "3d⁹-এ মাত্র একটি ইলেকট্রনের ঘাটতি। 4s থেকে একটি ইলেকট্রন 3d-তে এলে 3d অরবিটাল সম্পূর্ণ পূর্ণ (3d¹⁰) হয়। সম্পূর্ণ পূর্ণ d অরবিটাল বেশি সুস্থিত, তাই কপারের বিন্যাস 3d¹⁰ 4s¹।", 18f, CGood, "Answer");
            _exAnsGo = _exAns.gameObject;

            _panes[3] = box.gameObject;
        }
    }
}
