/*
 * Serializable holder for the two sprites put on the SSC and HSC buttons.
 */
using UnityEngine;

namespace Script.MenuSceneLoad
{
    [System.Serializable]
    public class CourseSelectionData
    {
        [Header("Visual Data")]
        public Sprite sscCourseSprite;
        public Sprite hscCourseSprite;
    }
}
