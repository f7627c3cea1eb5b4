/*
 * Holds inspector references to three kettle parts, the inner setup, lower base and upper chamber.
 * It also holds an open-position and a closed-position Transform for each part, and exposes
 * removeUpperChamber as a public method.
 */
using UnityEngine;

namespace Chemistry
{
    public class ElectricKettle : MonoBehaviour
    {
        public GameObject innerSetup;

        public GameObject lowerBase;

        public GameObject upperChamber;

        public Transform innerSetupTransformOpenPos;

        public Transform lowerBaseTransformOpenPos;

        public Transform upperChamberTransformOpenPos;

        public Transform innerSetupTransformClosedPos;

        public Transform lowerBaseTransformClosedPos;

        public Transform upperChamberTransformClosedPos;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void removeUpperChamber()
        {
        }
    }
}
