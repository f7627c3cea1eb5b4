using UnityEngine;

namespace Chemistry
{
    //To arrange the scale of the sprite
    public class electronControl : MonoBehaviour
    {
        Vector3 scale = new Vector3(0.6f, 0.6f, 0.6f);
        // Start is called before the first frame update
        void Start()
        {
            transform.localScale = scale;
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
