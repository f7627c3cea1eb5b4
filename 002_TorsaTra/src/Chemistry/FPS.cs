/*
 * Shows a smoothed frame rate: the averaged frame time moves 10% toward each new frame time and is
 * displayed as its rounded-up reciprocal.
 */
using TMPro;
using UnityEngine;

namespace Chemistry
{
    public class FPS : MonoBehaviour
    {

        public TMP_Text myFPS;
        private float deltaTime = 0.0f;

        void Start()
        {

        }

        void Update()
        {
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
            float fps = 1.0f / deltaTime;
            myFPS.text = "FPS: " + Mathf.Ceil(fps).ToString();
        }
    }

}
