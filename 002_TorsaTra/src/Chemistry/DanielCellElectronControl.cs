using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Moves an electron through the children of ElectronRoute at 0.1 units per second.
    /// </summary>
    public class DanielCellElectronControl : MonoBehaviour
    {
        public Transform ElectronRoute;
        public Transform[] myRoute;
        public int RouteNumber = 0;

        // Start is called before the first frame update
        void Start()
        {
            // GetComponentsInChildren includes ElectronRoute's own transform at index 0, so route
            // points start at index 1.
            myRoute = ElectronRoute.GetComponentsInChildren<Transform>();
        }

        // Update is called once per frame
        void Update()
        {
            // Advances only up to index 3, so a route needs at least three child points; after
            // that the electron rests on point 3.
            if (Vector3.Distance(transform.position, myRoute[RouteNumber].position) < 0.001f && RouteNumber < 3)
            { RouteNumber++; return; }

            transform.position = Vector3.MoveTowards(transform.position, myRoute[RouteNumber].position, Time.deltaTime * 0.1f);
        }
    }
}
