/*
 * Animates two hydrogen objects moving together into a bond. OnEnable and Reset put them back at
 * their start points and hide bondText. bond() sets a flag, and from then on each frame moves both
 * objects toward their bonded points and shows bondText.
 */
using UnityEngine;

namespace Chemistry
{
    public class covalentBond : MonoBehaviour
    {
        public GameObject Hydrogen_Left;
        public GameObject Hydrogen_Right;
        public Transform bonded_Left;
        public Transform bonded_Right;
        public Transform start_Left;
        public Transform start_Right;
        public GameObject bondText;
        private bool doBond = false;
        private void OnEnable()
        {
            Reset();
        }

        // Update is called once per frame
        void Update()
        {
            if (doBond)
            {
                // Lerp with Time.deltaTime closes a fraction of the remaining gap each frame,
                // about 1.7% at 60 fps. The atoms therefore slow as they approach and only
                // approach their targets asymptotically.
                Hydrogen_Right.transform.position = Vector3.Lerp(Hydrogen_Right.transform.position, bonded_Right.position, Time.deltaTime);
                Hydrogen_Left.transform.position = Vector3.Lerp(Hydrogen_Left.transform.position, bonded_Left.position, Time.deltaTime);
                bondText.gameObject.SetActive(true);
            }
        }

        public void Reset()
        {
            Hydrogen_Right.transform.position = start_Right.position;
            Hydrogen_Left.transform.position = start_Left.position;
            bondText.gameObject.SetActive(false);
            doBond = false;
        }


        public void bond()
        {
            doBond = true;
        }
    }
}
