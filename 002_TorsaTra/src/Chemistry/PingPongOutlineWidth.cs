using QuickOutline;
using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Pulses the Quick Outline width between min and max in a triangle wave.
    /// </summary>
    public class PingPongOutlineWidth : MonoBehaviour
    {
        float value;

        public float min = 1;

        public float max = 5;

        public float speed = 1;

        public Outline Outline;

        // Start is called before the first frame update
        void Start()
        {
            // Overwrites any inspector reference with the Outline on this same object, so it must
            // have one.
            Outline = this.GetComponent<Outline>();
        }

        // Update is called once per frame
        void Update()
        {
            // PingPong over the range (max - min), shifted by min. With the defaults and speed 1,
            // the width goes 1 to 5 and back every 8 seconds.
            value = Mathf.PingPong(Time.time * speed, max - min) + min;

            Outline.OutlineWidth = value;

        }
    }

}
