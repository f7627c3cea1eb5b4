/*
 * Moves an object along its local x between -0.35 and 0.35, leftward while the linked control
 * reports Charging and rightward otherwise. When it passes an edge, it wraps to the opposite end.
 * Speed and a uniform scale are copied from the control every frame, so changes there take effect
 * at once.
 */
using UnityEngine;

namespace Chemistry
{
    public class LithiumIonBatteryElectrons : MonoBehaviour
    {
        public bool isCharging;

        public LithiumIonBatteryChargingControl LithiumIonBatteryChargingControl;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            isCharging = LithiumIonBatteryChargingControl.Charging;
            this.transform.localScale = new Vector3(LithiumIonBatteryChargingControl.scale, LithiumIonBatteryChargingControl.scale, LithiumIonBatteryChargingControl.scale);

            if (isCharging)
            {
                Charging();
            }
            else
            {
                DisCharging();
            }
        }

        void Charging()
        {
            this.transform.Translate(Vector3.left * Time.deltaTime * LithiumIonBatteryChargingControl.speed);

            // Once x drops below the edge, say to -0.36, the object jumps to 0.35 with y and z
            // kept, so it re-enters from the far side.
            if (this.transform.localPosition.x < -0.35f)
            {
                this.transform.localPosition = new Vector3(0.35f, this.transform.localPosition.y, this.transform.localPosition.z);
            }
        }

        void DisCharging()
        {
            this.transform.Translate(Vector3.right * Time.deltaTime * LithiumIonBatteryChargingControl.speed);

            // Mirror of the charging wrap: passing 0.35 moves the object back to -0.35.
            if (this.transform.localPosition.x > 0.35f)
            {
                this.transform.localPosition = new Vector3(-0.35f, this.transform.localPosition.y, this.transform.localPosition.z);
            }
        }
    }
}
