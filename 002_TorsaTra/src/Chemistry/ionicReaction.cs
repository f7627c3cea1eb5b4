/*
 * Animates an electron passing from a metal to a non-metal. Reset, also run on enable, puts the
 * red electron at Electron_Red_OG_pos and shows it, hides the blue electron, the marker and bond,
 * and enables both animators. StartToGive sets Electron_Give. Each frame after that eases the red
 * electron toward the blue one while the animators are stopped. Once the two are within 0.01
 * units, the flag clears, the red electron hides, and the blue electron, the marker and bond
 * appear.
 */
using UnityEngine;

namespace Chemistry
{
    public class ionicReaction : MonoBehaviour
    {
        public GameObject Electron_Red;
        public GameObject Electron_Blue;
        public GameObject Electron_Red_OG_pos;
        public bool Electron_Give = false;

        public Animator metal;
        public Animator nonMetal;
        public GameObject bond;
        private void OnEnable()
        {
            Reset();
        }

        // Update is called once per frame
        void Update()
        {
            if (Electron_Give)
            {
                GiveElectron();

                metal.enabled = false;
                nonMetal.enabled = false;

                Electron_Blue.SetActive(false);
                Electron_Red.SetActive(true);
                Electron_Red_OG_pos.SetActive(false);

                metal.enabled = false;
                nonMetal.enabled = false;
            }

            else
            {
                // While idle, the red electron is pinned to the marker every frame, so moving it
                // elsewhere has no effect until StartToGive.
                Electron_Red.transform.position = Electron_Red_OG_pos.transform.position;
                metal.enabled = true;
                nonMetal.enabled = true;

            }

            // This check runs in both branches. Lerp only closes part of the gap each frame, so
            // reaching this 0.01 threshold is what ends the transfer.
            if (Vector3.Distance(Electron_Red.transform.position, Electron_Blue.transform.position) < 0.01f)
            {
                Electron_Give = false;
                Electron_Blue.SetActive(true);
                Electron_Red.SetActive(false);
                Electron_Red_OG_pos.SetActive(true);
                bond.SetActive(true);
            }

        }

        void GiveElectron()
        {
            Electron_Red.transform.position = Vector3.Lerp(Electron_Red.transform.position, Electron_Blue.transform.position, Time.deltaTime);
        }

        public void StartToGive()
        {
            Electron_Give = true;
        }

        public void Reset()
        {
            Electron_Red.transform.position = Electron_Red_OG_pos.transform.position;
            metal.enabled = true;
            nonMetal.enabled = true;
            Electron_Give = false;
            Electron_Give = false;
            Electron_Blue.SetActive(false);
            Electron_Red.SetActive(true);
            Electron_Red_OG_pos.SetActive(false);
            bond.SetActive(false);


        }


    }
}
