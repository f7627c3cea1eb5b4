using UnityEngine;

namespace Chemistry
{
    public class UnCoverCable : MonoBehaviour
    {
        public Transform Cover;
        public Light Light;

        public bool myOpen;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (myOpen)
            {
                // Lerp by a fraction of deltaTime eases the cover toward 0.01 up; it approaches
                // the target without ever quite reaching it.
                Cover.localPosition = Vector3.Lerp(Cover.localPosition, new Vector3(0f, 0.01f, 0f), Time.deltaTime * 0.5f);
                // The factor of 1000 makes t exceed 1 at normal frame times, so intensity snaps
                // almost at once instead of fading.
                Light.intensity = Mathf.Lerp(Light.intensity, 0.001f, Time.deltaTime * 1000f);
            }
            else
            {
                // Closing eases back to the origin twice as fast as opening.
                Cover.localPosition = Vector3.Lerp(Cover.localPosition, new Vector3(0f, 0f, 0f), Time.deltaTime);
                Light.intensity = Mathf.Lerp(Light.intensity, 0f, Time.deltaTime * 1000f);
            }
        }

        public void openUp()
        {
            myOpen = true;
        }

        public void closeDown()
        {
            myOpen = false;
        }



    }
}
