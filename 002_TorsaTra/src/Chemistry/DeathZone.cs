using UnityEngine;
using UnityEngine.UIElements;

namespace Chemistry
{
    public class DeathZone : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        private void OnTriggerEnter(Collider other)
        {
            // Matches by name, so only instantiated clones of a prefab called exactly "Fish" are
            // affected.
            if(other.gameObject.name == "Fish(Clone)")
            {
                // Throws if that object has no FishController.
                other.GetComponent<FishController>().Dead();
            }
        }
    }
}
