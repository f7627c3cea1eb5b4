/*
 * Holds the charging state plus the speed and scale that LithiumIonBatteryElectrons reads every
 * frame. It sets two TextureScrollers to scroll in opposite vertical directions, with the signs
 * swapped between doCharging and doDisCharging.
 */
using UnityEngine;

namespace Chemistry
{
    public class LithiumIonBatteryChargingControl : MonoBehaviour
    {

        public bool Charging;

        public float speed;

        public float scale;

        public TextureScroller TextureScrollerPos;
        public TextureScroller TextureScrollerNeg;

        // Start is called before the first frame update
        void Start()
        {
            // The scene starts in the discharging state, with Pos scrolling at -5 and Neg at 5.
            doDisCharging();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void doCharging()
        {
            Charging = true;
            TextureScrollerPos.scrollSpeedY = 5;
            TextureScrollerNeg.scrollSpeedY = -5;
        }

        public void doDisCharging()
        {
            Charging = false;
            TextureScrollerPos.scrollSpeedY = -5;
            TextureScrollerNeg.scrollSpeedY = 5;
        }
    }
}
