/*
 * Declares the show and hide event contract that SubSectionAnimator listens to, plus a
 * serializable record of a section's name, sub-section names and panels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utilities {
    public interface ISubSectionButtonSource {
        event System.Action<List<Transform>> OnButtonsShown;
        event System.Action<List<Transform>> OnButtonsHidden;
    }

    [System.Serializable]
    public class SubSectionInfo {
        public string sectionName;
        public List<string> subSectionNames = new List<string>();
        public List<GameObject> subSectionPanels = new List<GameObject>();
    }
}
