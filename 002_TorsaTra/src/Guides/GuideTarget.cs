using UnityEngine;

namespace Guides
{
    /// <summary>
    /// Names a piece of the UI so a step can point at it. Put one on any GameObject. Point this
    /// at the widget itself, not at a layout root it shares with siblings.
    ///
    /// A bare GameObject name works too, but several objects may share a name, so prefer this.
    /// Matching is exact: there is no wildcard.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Guides/Guide Target")]
    public class GuideTarget : MonoBehaviour
    {
        /// <summary>
        /// The id must equal the step's target name exactly, including case and spaces.
        /// </summary>
        [Tooltip("The targetName a tour step uses to point at this object, e.g. Input Slider.")]
        [SerializeField] private string targetId;

        /// <summary>The name a step refers to.</summary>
        public string Id => targetId;
    }
}
