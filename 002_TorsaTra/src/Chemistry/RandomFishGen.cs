/*
 * Spawns a fish clone as a child of this object once per second, at a random local x between -0.2
 * and 0.2 and a fixed height. It passes GetCloseTo on to the clone's FishController.
 */
using UnityEngine;

namespace Chemistry
{
    public class RandomFishGen : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            if(myTimer <= 0)
            {
                xPos = Random.Range(-0.2f, 0.2f);
                yPos = Random.Range(-0.0056f, -0.0218f);
                GameObject clone = Instantiate(fish, transform.position, transform.rotation);
                clone.transform.parent = transform;
                clone.transform.localPosition = new Vector3(xPos,0.008f,0);
                clone.GetComponent<FishController>().getCloseTo = GetCloseTo;
                // The timer starts at 0, so the first fish appears on the first frame.
                myTimer = 1;
            }
            else
            {
                myTimer -= Time.deltaTime;
            }
        }

        private float xPos;
        private float yPos;
        private float myTimer;

        public GameObject fish;

        public float GetCloseTo;
    }
}
