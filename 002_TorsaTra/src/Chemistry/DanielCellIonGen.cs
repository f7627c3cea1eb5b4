/*
 * Spawns ion and electron prefabs at fixed points and counts electrons that return into this
 * object's trigger. Start launches two electrons one second apart. Each arriving electron is put
 * back at the electron spawn point on route index 1. Every second arrival makes Update spawn one
 * ion of each of the four kinds. After arrivals and batches, SetMoleculeInMagnet and the four
 * moleculeLimit components are asked to Check.
 */
using System.Collections;
using UnityEngine;

namespace Chemistry
{
    public class DanielCellIonGen : MonoBehaviour
    {
        public Transform Zn_Ion_Gen_Point;

        public Transform Cu_Ion_Gen_Point;

        public Transform Na_Ion_Gen_Point;

        public Transform Cl_Ion_Gen_Point;

        public Transform Electron_Gen_Point;

        public Transform ElectronRoute;

        public GameObject Zn_Ion;

        public GameObject Cu_Ion;

        public GameObject Na_Ion;

        public GameObject Cl_Ion;

        public GameObject Electron;

        /// <summary>
        /// Arrivals since the last ion batch; Update clears it once it passes 1.
        /// </summary>
        int ElectronCount = 0;

        public SetMoleculeInMagnet SetMoleculeInMagnet;

        public moleculeLimit ZnMoleculeLimit;

        public moleculeLimit CuMoleculeLimit;

        public moleculeLimit NaMoleculeLimit;

        public moleculeLimit ClMoleculeLimit;

        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(FirstElectronGen());
        }

        // Update is called once per frame
        void Update()
        {
            // Two arrivals make one batch: counts 1 then 2 trigger the four Gen calls, then the
            // count returns to 0.
            if (ElectronCount > 1)
            {
                GenZn();
                GenCu();
                GenNa();
                GenCl();

                ElectronCount = 0;

                SetMoleculeInMagnet.Check();
            }
        }

        public void GenZn()
        {
            GameObject GenIon;
            GenIon = Instantiate(Zn_Ion, Zn_Ion_Gen_Point.position, Zn_Ion_Gen_Point.rotation);
            GenIon.transform.parent = Zn_Ion_Gen_Point;
        }

        public void GenCu()
        {
            GameObject GenIon;
            GenIon = Instantiate(Cu_Ion, Cu_Ion_Gen_Point.position, Cu_Ion_Gen_Point.rotation);
            GenIon.transform.parent = Cu_Ion_Gen_Point;
        }

        public void GenNa()
        {
            GameObject GenIon;
            GenIon = Instantiate(Na_Ion, Na_Ion_Gen_Point.position, Na_Ion_Gen_Point.rotation);
            GenIon.transform.parent = Na_Ion_Gen_Point;
        }

        public void GenCl()
        {
            GameObject GenIon;
            GenIon = Instantiate(Cl_Ion, Cl_Ion_Gen_Point.position, Cl_Ion_Gen_Point.rotation);
            GenIon.transform.parent = Cl_Ion_Gen_Point;
        }

        public void GenElectron()
        {
            GameObject GenIon;
            GenIon = Instantiate(Electron, Electron_Gen_Point.position, Electron_Gen_Point.rotation);
            GenIon.transform.parent = Electron_Gen_Point;
            // Instantiate runs Awake immediately but defers Start, so the route assigned here is
            // in place before the electron's Start collects its waypoints.
            GenIon.GetComponent<DanielCellElectronControl>().ElectronRoute = ElectronRoute;
        }

        /// <summary>
        /// Seeds the scene: one electron at once, then a second electron plus a Zn and a Cl ion
        /// after one second.
        /// </summary>
        IEnumerator FirstElectronGen()
        {
            GenElectron();
            yield return new WaitForSeconds(1f);
            GenElectron();
            GenZn();
            GenCl();
        }

        private void OnTriggerEnter(Collider collision)
        {
            if (collision.gameObject.tag == "Electron")
            {
                DanielCellElectronControl DCEC;
                DCEC = collision.gameObject.GetComponent<DanielCellElectronControl>();
                // Resetting to index 1 skips index 0, which is ElectronRoute's own transform
                // because GetComponentsInChildren includes the parent.
                collision.transform.position = Electron_Gen_Point.position;
                DCEC.RouteNumber = 1;
                ElectronCount += 1;
                SetMoleculeInMagnet.Check();
                ZnMoleculeLimit.Check();
                CuMoleculeLimit.Check();
                NaMoleculeLimit.Check();
                ClMoleculeLimit.Check();
            }
        }
    }
}
