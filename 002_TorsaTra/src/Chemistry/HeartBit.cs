/*
 * Pulses a sibling RotateAxisSpeed. Every 3 seconds its speed jumps toward -10, then it eases back
 * toward -30 at 5 × frame time per frame.
 */
using UnityEngine;

namespace Chemistry
{
    public class HeartBit : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            RotateAxisSpeed = GetComponent<RotateAxisSpeed>();
        }

        // Update is called once per frame
        void Update()
        {
            if(myBit < 0)
            {
                myBit = 3;
                // Lerp clamps its factor to 1, so any frame longer than about 3.3 ms sets the
                // speed to exactly -10.
                RotateAxisSpeed.speed = Mathf.Lerp(RotateAxisSpeed.speed,-10,Time.deltaTime * 300);
            }
            else
            {
                myBit -= Time.deltaTime;
                RotateAxisSpeed.speed = Mathf.Lerp(RotateAxisSpeed.speed,-30,Time.deltaTime * 5);
            }
        }

        private float myBit;

        private RotateAxisSpeed RotateAxisSpeed;
    }
}
