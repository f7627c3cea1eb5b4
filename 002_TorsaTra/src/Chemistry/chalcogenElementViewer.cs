using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Any Fire1 press hides the panel, including the same click that opened it through buttonOn.
    /// </summary>
    public class chalcogenElementViewer : MonoBehaviour
    {
        public GameObject Chalcogen;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetButtonDown("Fire1"))
            {
                Chalcogen.SetActive(false);
            }
        }

        public void buttonOn()
        {
            Chalcogen.SetActive(true);
        }
    }
}
