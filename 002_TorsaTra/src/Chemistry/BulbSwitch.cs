/*
 * Eases a light, a switch lever and a dust object each frame toward the state held in LightOn.
 * OnMouseUp toggles that flag, lightOn only sets it, and IsLightOn reads it back.
 */
using UnityEngine;

namespace Chemistry
{
    public class BulbSwitch : MonoBehaviour
    {
        private bool LightOn;

        public float Brightness = 0.1f;

        public Transform SwitchOnAngle;

        public Transform SwitchOffAngle;

        public Transform mySwitch;

        public Light Light;

        public GameObject Dust;

        // Update is called once per frame
        void Update()
        {
            if (LightOn)
            {
                // Mathf.Lerp clamps t to 1, so a factor of deltaTime*100 reaches 1 on any frame
                // longer than 10 ms and the light jumps almost straight to Brightness. Switching
                // off uses factor 20 and fades over several frames.
                Light.intensity = Mathf.Lerp(Light.intensity, Brightness, Time.deltaTime * 100);
                mySwitch.localRotation = Quaternion.Lerp(mySwitch.localRotation, SwitchOnAngle.localRotation, Time.deltaTime * 10);
                // The dust object's active state is reassigned every frame, so it always mirrors
                // LightOn.
                Dust.SetActive(true);
            }
            else
            {
                Light.intensity = Mathf.Lerp(Light.intensity, 0, Time.deltaTime * 20);
                mySwitch.localRotation = Quaternion.Lerp(mySwitch.localRotation, SwitchOffAngle.localRotation, Time.deltaTime * 10);
                Dust.SetActive(false);
            }
        }
        void OnMouseUp()
        {
            if (LightOn)
            {
                LightOn = false;
            }
            else
            {
                LightOn = true;
            }
        }
        /// <summary>
        /// Unlike a click, this can only switch the light on; calling it twice leaves it on.
        /// </summary>
        public void lightOn()
        {
            LightOn = true;
        }

        public bool IsLightOn
        {
            get
            {
                return LightOn;
            }
        }
    }
}
