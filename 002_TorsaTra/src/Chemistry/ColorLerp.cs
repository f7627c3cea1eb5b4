/*
 * Eases the top colour of a sibling LiquidFillController_3 toward endColor while its fill level is
 * above a fixed 0.5. At or below that level, it resets the colour to the one captured in Start.
 */
using UnityEngine;

namespace Chemistry
{
    public class ColorLerp : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            LiquidFillController_3 = GetComponent<LiquidFillController_3>();
            startColor = LiquidFillController_3.topColor;
        }

        // Update is called once per frame
        void Update()
        {
            if(LiquidFillController_3.fillLevel > 0.5f)
            {
                // The factor uses unscaled time, so the easing continues while the game is paused.
                LiquidFillController_3.topColor = Color.Lerp(LiquidFillController_3.topColor, endColor, Time.unscaledDeltaTime * 0.2f);
            }
            else
            {
                LiquidFillController_3.topColor = startColor;
            }
        }
        private LiquidFillController_3 LiquidFillController_3;

        public Color endColor;

        private Color startColor;
    }
}
