/*
 * Colours a row of step circles to show progress.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry
{
    public class StepProgressUI : MonoBehaviour
    {
        public Image[] stepCircles;

        public Color activeColor =
            new Color(
                0.2f,
                0.8f,
                1f
            );

        public Color inactiveColor =
            new Color(
                0.3f,
                0.35f,
                0.45f
            );

        /// <summary>
        /// Every circle with an index up to step is active. Step 0 lights one circle, step 2 lights
        /// three, and a negative step lights none.
        /// </summary>
        public void SetStep(int step)
        {
            for (int i = 0; i < stepCircles.Length; i++)
            {
                stepCircles[i].color =
                    i <= step ? activeColor
                    : inactiveColor;
            }
        }
    }
}
