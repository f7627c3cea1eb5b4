using UnityEngine;

namespace Chemistry
{
    public class DestroyInSeconds : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            // Timer is read once at Start; changing it later has no effect.
            Destroy(gameObject, timer);
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public float timer;
    }
}
