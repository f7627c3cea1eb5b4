/*
 * Spawns ion and electron prefabs for an electrochemical cell scene and recycles electrons that
 * reach this object's trigger. Start spawns one electron, then after one second a second electron
 * plus a Zn and a Cl ion. Each electron entering the trigger is moved back to the electron spawn
 * point with RouteNumber set to 1 and counted, and each of the four moleculeLimit objects prunes
 * its children. After two arrivals, Update spawns one of each of the four ions and resets the
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Chemistry
{
    public class ZnElectrodeIonGen : MonoBehaviour
    {
        public Transform Zn_Ion_Gen_Point;
        public Transform H_Ion_Gen_Point;
        public Transform Na_Ion_Gen_Point;
        public Transform Cl_Ion_Gen_Point;
        public Transform Electron_Gen_Point;

        public Transform ElectronRoute;

        public GameObject Zn_Ion;
        public GameObject H_Ion;
        public GameObject Na_Ion;
        public GameObject Cl_Ion;
        public GameObject Electron;

        private int ElectronCount = 0;

        public moleculeLimit ZnMoleculeLimit;
        public moleculeLimit HMoleculeLimit;
        public moleculeLimit NaMoleculeLimit;
        public moleculeLimit ClMoleculeLimit;


        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            StartCoroutine(FirstElectronGen());
        }

        // Update is called once per frame
        void Update()
        {
            // "> 1" means two arrivals. Even if three arrive before Update runs, only one batch
            // spawns, because the count resets to 0.
            if (ElectronCount > 1)
            {
                GenZn();
                GenH();
                GenNa();
                GenCl();
                ElectronCount = 0;
            }
        }

        public void GenZn()
        {
            GameObject Zn = Instantiate(Zn_Ion, Zn_Ion_Gen_Point.position, Zn_Ion_Gen_Point.rotation);
            // Each spawned ion becomes a child of its spawn point, so it moves with that point and
            // stays grouped under it.
            Zn.transform.parent = Zn_Ion_Gen_Point;
        }
        public void GenH()
        {
            GameObject H = Instantiate(H_Ion, H_Ion_Gen_Point.position, H_Ion_Gen_Point.rotation);
            H.transform.parent = H_Ion_Gen_Point;
        }
        public void GenNa()
        {
            GameObject Na = Instantiate(Na_Ion, Na_Ion_Gen_Point.position, Na_Ion_Gen_Point.rotation);
            Na.transform.parent = Na_Ion_Gen_Point;
        }
        public void GenCl()
        {
            GameObject Cl = Instantiate(Cl_Ion, Cl_Ion_Gen_Point.position, Cl_Ion_Gen_Point.rotation);
            Cl.transform.parent = Cl_Ion_Gen_Point;
        }
        public void GenElectron()
        {
            GameObject electron = Instantiate(Electron, Electron_Gen_Point.position, Electron_Gen_Point.rotation);
            electron.transform.parent = Electron_Gen_Point;
            // The electron prefab must carry a DanielCellElectronControl, because its
            // ElectronRoute is assigned right after spawning.
            electron.GetComponent<DanielCellElectronControl>().ElectronRoute = ElectronRoute;
        }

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
                DanielCellElectronControl electron = collision.gameObject.GetComponent<DanielCellElectronControl>();

                // The electron is moved back to the spawn point instead of being destroyed and
                // spawned again.
                collision.transform.position = Electron_Gen_Point.position;
                electron.RouteNumber = 1;
                ElectronCount++;
                // Each Check destroys one descendant of its object when that object's hierarchy
                // holds more than 30 active transforms, counting itself. So each arrival removes
                // at most one object per limit.
                ZnMoleculeLimit.Check();
                HMoleculeLimit.Check();
                NaMoleculeLimit.Check();
                ClMoleculeLimit.Check();
            }
        }
    }
}
