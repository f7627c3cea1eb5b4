using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Moves the object at a constant speed along each ticked local axis; ticking several axes adds
    /// their motions into a diagonal.
    /// </summary>
    public class ComponentMover : MonoBehaviour
    {
        public float speed;
        public bool x, y, z;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (x)
            {
                // Translate defaults to Space.Self, so these axes follow the object's own
                // rotation.
                this.transform.Translate(Vector3.right * speed * Time.deltaTime);
            }
            if (y)
            {
                this.transform.Translate(Vector3.up * speed * Time.deltaTime);
            }
            if (z)
            {
                this.transform.Translate(Vector3.forward * speed * Time.deltaTime);
            }
        }
    }

}
