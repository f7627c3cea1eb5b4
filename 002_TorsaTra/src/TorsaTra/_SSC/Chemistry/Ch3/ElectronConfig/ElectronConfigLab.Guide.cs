/*
 * Supplies the first-time guide for the lab, with one list of steps for each Part. GuideTick makes
 * nothing in edit mode or before the UI root exists. On its first play-mode tick it builds a
 * Ch3Guide from the steps for the current Part, then ticks that guide on every call. DropGuide
 * disposes the guide, so the next tick builds a fresh one from whatever Part is then current. Each
 * step's target is a lambda over the static helpers below. The helpers return null or an empty
 * array when the widget is missing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    // first-time guide: one list of steps per section
    public partial class ElectronConfigLab
    {
        private void GuideTick()
        {
            if (!Application.isPlaying || !_uiRoot)
                return;

            // The step list is fixed when the guide is built, so a change of Part only shows new
            // steps after DropGuide.
            if (_guide == null)
                _guide = new Ch3Guide("ElectronConfig", Part, _uiRoot, _mid, banglaFont,
                    P, canvasSortingOrder, GuideSteps());

            _guide.Tick();
        }

        private void DropGuide()
        {
            // Null-conditional, so calling it twice or before any tick is harmless.
            _guide?.Dispose();
            _guide = null;
        }

        private Ch3Guide.Step[] GuideSteps()
        {
            switch (Part)
            {
                case 0:
                    return new[]
                    {
                        Ch3Guide.Ui("ছক থেকে একটি মৌল বেছে নিন", () => T(
                            _tiles.Count > 0 && _tiles[0].bg ? Ch3Guide.ParentOf(_tiles[0].bg) : null)),
                        Ch3Guide.Model("3D-তে দেখুন কোন কক্ষপথে কয়টি ইলেকট্রন বসেছে, আঙুল দিয়ে ঘুরিয়ে দেখুন"),
                        Ch3Guide.Ui("\"নিজে নিজে ভরুক\" চালু করে ইলেকট্রন ভরা দেখুন", () => T(GSwitch(_tAuto))),
                        Ch3Guide.Ui("এবার রহস্য মৌল বা নিজে বসানো চেষ্টা করুন", () => T(
                            GParent(_atomModes.Count > 0 ? _atomModes[0] : null))),
                    };

                case 1:
                    return new[]
                    {
                        Ch3Guide.Ui("একটি শক্তিস্তর বেছে নিন", () => GFlows(_nBtns)),
                        Ch3Guide.Model("আঙুল দিয়ে ঘুরিয়ে অরবিটালের আকার দেখুন"),
                    };

                case 2:
                    return new[]
                    {
                        Ch3Guide.Ui("তীর ধরে ইলেকট্রন ঢোকার ক্রম দেখুন", () => T(GB(_chPlayBtn))),
                        Ch3Guide.Ui("এবার নিজে ক্রম বানান", () => T(GB(_chGameBtn)), () => _chGame),
                        Ch3Guide.Model("3D ছকে যে অরবিটালে সবার আগে ইলেকট্রন ঢোকে, সেটিতে চাপুন",
                            () => _chI > 0),
                        Ch3Guide.Ui("< / > চেপে দুটি অরবিটাল মিলিয়ে দেখুন", () =>
                            _ctrlRoots[2] ? Ch3Guide.Named(_ctrlRoots[2].transform, "Stepper") : null),
                    };

                // Default covers part 3, the exception section, and any other Part value.
                default:
                    return new[]
                    {
                        Ch3Guide.Ui("ক্রোমিয়াম বা কপার বেছে নিন", () => T(
                            GParent(_exBtns.Count > 0 ? _exBtns[0] : null))),
                        Ch3Guide.Ui("ইলেকট্রনটি সরিয়ে দেখুন", () => T(GB(_exMoveBtn))),
                        Ch3Guide.Ui("এবার 3D পরমাণুতে দেখুন", () => T(Ch3Guide.Sibling(GB(_exMoveBtn), 1))),
                    };
            }
        }

        // ---- guide target helpers

        private static RectTransform[] T(params RectTransform[] r) { return r; }

        /// <summary>
        /// Null when the pill or its button is missing or destroyed (Unity's bool check).
        /// </summary>
        private static RectTransform GB(Pill p)
        {
            return p == null || !p.button ? null : (RectTransform)p.button.transform;
        }

        /// <summary>
        /// Returns the button's parent, i.e. the row or card holding it, cast with `as` so a
        /// non-RectTransform parent gives null.
        /// </summary>
        private static RectTransform GParent(Pill p)
        {
            return p == null || !p.button ? null : p.button.transform.parent as RectTransform;
        }

        /// <summary>
        /// Collects the parent of each pill, dropping nulls and duplicates so a row shared by
        /// several buttons appears once; a null list gives an empty array.
        /// </summary>
        private static RectTransform[] GFlows(List<Pill> l)
        {
            var list = new List<RectTransform>();
            if (l != null)
                foreach (var p in l)
                {
                    var r = GParent(p);
                    if (r && !list.Contains(r)) list.Add(r);
                }
            return list.ToArray();
        }

        /// <summary>
        /// Hands the track to Ch3Guide.Up with the name "Switch Row"; null when the switch or its
        /// track is absent.
        /// </summary>
        private static RectTransform GSwitch(SwitchRow s)
        {
            return s == null || !s.track ? null : Ch3Guide.Up(s.track.transform, "Switch Row");
        }
    }
}
