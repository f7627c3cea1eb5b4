/*
 * Eases the middle and bottom colours of a sibling LiquidFillController_3 toward the end colours
 * while its fill level is above threshold, and snaps them back at or below it. Start must capture
 * the starting colours before Update or Reset use them. Reset also restores the top colour, which
 * this class never changes itself.
 */
using UnityEngine;

namespace Chemistry
{
    public class Bottom_Middle_Color : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            LiquidFillController_3 = GetComponent<LiquidFillController_3>();
            Top_startColor = LiquidFillController_3.topColor;
            Middle_startColor = LiquidFillController_3.middleColor;
            Bottom_startColor = LiquidFillController_3.bottomColor;
        }

        // Update is called once per frame
        void Update()
        {
            if(LiquidFillController_3.fillLevel > threshold)
            {
                // Each frame closes 0.2 × unscaled frame time of the remaining gap, about 0.33%
                // per frame at 60 fps, so the colour approaches but never exactly reaches the end
                // colour. It keeps easing even when Time.timeScale is zero.
                LiquidFillController_3.middleColor = Color.Lerp(LiquidFillController_3.middleColor, MIddle_endColor, Time.unscaledDeltaTime * 0.2f);
                LiquidFillController_3.bottomColor = Color.Lerp(LiquidFillController_3.bottomColor, Bottom_endColor, Time.unscaledDeltaTime * 0.2f);
            }
            else
            {
                // At or below the threshold they stay at the starting colours.
                LiquidFillController_3.middleColor = Middle_startColor;
                LiquidFillController_3.bottomColor = Bottom_startColor;
            }
        }

        public void Reset()
        {
            LiquidFillController_3.topColor = Top_startColor;
            LiquidFillController_3.middleColor = Middle_startColor;
            LiquidFillController_3.bottomColor = Bottom_startColor;
        }

        private LiquidFillController_3 LiquidFillController_3;

        public Color MIddle_endColor;

        public Color Bottom_endColor;

        private Color Top_startColor;

        private Color Middle_startColor;

        private Color Bottom_startColor;

        public float threshold = 0.5f;
    }
}
