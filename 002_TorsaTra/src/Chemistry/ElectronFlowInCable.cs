using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Loops a particle along a cable: it moves along local -X and snaps back to its start position
    /// after passing endX; startX is not read.
    /// </summary>
    public class ElectronFlowInCable : MonoBehaviour
    {

        public float speed;

        public float startX;

        public float endX;

        public Vector3 ogPos;

        // Start is called before the first frame update
        void Start()
        {
            ogPos = this.transform.localPosition;
        }

        // Update is called once per frame
        void Update()
        {
            this.transform.Translate(Vector3.left * Time.deltaTime * speed, Space.Self);

            if (this.transform.localPosition.x < endX)
            {
                // ogPos is captured in Start, so the object's placement at scene start defines the
                // loop's start point.
                this.transform.localPosition = ogPos;
            }
        }
    }
}
