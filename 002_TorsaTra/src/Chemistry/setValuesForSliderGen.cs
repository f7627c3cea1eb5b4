using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Hands a value array to a SliderGen and calls Gen after a short delay, swapping which panel
    /// is visible first.
    /// </summary>
    public class setValuesForSliderGen : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public void setValues()
        {
            background_Pan.SetActive(true);
            othe_Pan.SetActive(false);
            // The values must be assigned before Gen runs, and the delay below ensures that order.
            SliderGen.values = values;
            //Start the coroutine
            StartCoroutine(mySliderGen());
        }

        //Set the coroutine
        IEnumerator mySliderGen()
        {
            // Gives the panels switched on and off above half a second before generation starts.
            yield return new WaitForSeconds(0.5f);
            SliderGen.Gen();
        }

        public int[] values;

        public SliderGen SliderGen;

        public GameObject background_Pan;

        public GameObject othe_Pan;
    }
}
