/*
 * Animates a battery display by easing four parts toward on or off positions every frame: the
 * cover, a single cell, a light setup and a generator setup. The public methods only set the four
 * flags, and SetUpUpdate, run from Update, moves each part according to them. The methods also
 * overwrite each other's flags. SingleCellOn shows the light and hides the generator, while
 * CellChargingOn opens the cover, shows the generator and hides the light.
 */
using UnityEngine;

namespace Chemistry
{
    public class LeadAcidBattery : MonoBehaviour
    {
        public GameObject cover;

        public Transform coverOpenPos;

        public Transform coverClosePos;

        bool coveroff;

        public GameObject singleCell;

        public Transform singleCellOnPos;

        public Transform singleCellOffPos;

        bool singleCellOn;

        public GameObject lightSetup;

        public Transform lightSetupOnPos;

        public Transform lightSetupOffPos;

        bool lightSetupOn;

        public GameObject genSetup;

        public Transform genSetupOn;

        public Transform genSetupOff;

        public bool genSetOn;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            SetUpUpdate();
        }

        public void coverOpen()
        {
            coveroff = true;
        }

        /// <summary>
        /// Closing the cover also retracts the cell, the generator setup and the light setup, so
        /// nothing is left out while the cover slides shut.
        /// </summary>
        public void coverClose()
        {
            coveroff = false;

            SingleCellOff();
            CellChargingOff();
            lightSetupOn = false;
        }

        public void SingleCellOn()
        {
            singleCellOn = true;

            lightSetupOn = true;

            genSetOn = false;
        }

        public void SingleCellOff()
        {
            singleCellOn = false;
        }

        /// <summary>
        /// Order matters here. SingleCellOn sets lightSetupOn true and genSetOn false, and the
        /// lines below override both, leaving the cell out, the cover open, the generator shown and
        /// the light hidden.
        /// </summary>
        public void CellChargingOn()
        {
            SingleCellOn();

            coverOpen();

            genSetOn = true;

            lightSetupOn = false;
        }

        public void CellChargingOff()
        {
            genSetOn = false;
        }

        void SetUpUpdate()
        {
            // Lerp by deltaTime closes a fraction of the remaining gap each frame, about 1.6% at
            // 60 fps, so parts ease in, slow near the target and never land on it exactly.
            if (coveroff)
            { cover.transform.position = Vector3.Lerp(cover.transform.position, coverOpenPos.position, Time.deltaTime); }
            else
            { cover.transform.position = Vector3.Lerp(cover.transform.position, coverClosePos.position, Time.deltaTime); }

            if (singleCellOn)
            { singleCell.transform.position = Vector3.Lerp(singleCell.transform.position, singleCellOnPos.transform.position, Time.deltaTime); }
            else { singleCell.transform.position = Vector3.Lerp(singleCell.transform.position, singleCellOffPos.transform.position, Time.deltaTime); }

            if (lightSetupOn)
            { lightSetup.transform.position = Vector3.Lerp(lightSetup.transform.position, lightSetupOnPos.transform.position, Time.deltaTime); }
            else { lightSetup.transform.position = Vector3.Lerp(lightSetup.transform.position, lightSetupOffPos.transform.position, Time.deltaTime); }

            if (genSetOn)
            { genSetup.transform.position = Vector3.Lerp(genSetup.transform.position, genSetupOn.transform.position, Time.deltaTime); }
            else { genSetup.transform.position = Vector3.Lerp(genSetup.transform.position, genSetupOff.transform.position, Time.deltaTime); }
        }
    }
}
