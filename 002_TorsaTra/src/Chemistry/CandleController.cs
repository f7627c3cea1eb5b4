using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Spawns a copy of the candle template as a child every five seconds; the first copy appears
    /// on the first frame.
    /// </summary>
    public class CandleController : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            //Countdown timer
            if(myTimer <= 0)
            {
                //Set the clone
                GameObject clone = Instantiate(candle,candle.transform.position, candle.transform.rotation);
                // After reparenting, the template's local values are copied so each clone sits
                // where the template sits under its parent.
                clone.transform.parent = transform;
                clone.transform.localScale = candle.transform.localScale;
                clone.transform.localPosition = candle.transform.localPosition;
                clone.transform.localRotation = candle.transform.localRotation;
                // Activated explicitly, so the template can stay inactive in the scene.
                clone.SetActive(true);
                myTimer = 5;
            }
            else
            {
                myTimer -= Time.deltaTime;
            }
        }

        public GameObject candle;

        private float myTimer;
    }
}
