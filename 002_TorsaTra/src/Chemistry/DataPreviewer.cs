/*
 * Mirrors one ElementProperties component into a panel of TextMeshPro labels and an image, and
 * records which periodic-trend topic was picked. Update copies every field again each frame, so
 * the panel follows properties as soon as its values change, for example after the data loader
 * fills them. properties and every label reference must be assigned, or Update throws each frame.
 * Each of the four topic methods writes a fixed key into the static periodicNatureSection and then
 * activates atomicInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Chemistry
{
    public class DataPreviewer : MonoBehaviour
    {
        public ElementProperties properties;
        
        public TextMeshProUGUI Name;
        public TextMeshProUGUI MassNumber;
        public TextMeshProUGUI ElectronNumber;
        public TextMeshProUGUI ProtonNumber;
        public TextMeshProUGUI NeutronNumber;
        public TextMeshProUGUI Group;
        public TextMeshProUGUI StandardState;
        public TextMeshProUGUI Block;
        public TextMeshProUGUI MeltingPointCelsius;
        public TextMeshProUGUI boilingPointCelsius;
        public TextMeshProUGUI EnergyLevel;
        public TextMeshProUGUI ElectroNegativity_KJperMol;
        public TextMeshProUGUI ElectronAffinity_KJperMol;
        public TextMeshProUGUI IonizationEnergy_KJperMol;
        public TextMeshProUGUI AtomicRadius;
        public TextMeshProUGUI SpecificGroup;
        public Image ElementImage;
        /// <summary>
        /// Static, so one value is shared by all instances and can be read without a reference. It
        /// holds one of the four literal keys set below and stays null until one of those methods
        /// runs.
        /// </summary>
        public static string periodicNatureSection;

        public GameObject atomicInfo;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // There is no change check: every value is formatted and assigned again on every
            // frame.
            Name.text = properties.Name;
            MassNumber.text = properties.MassNumber.ToString();
            ElectronNumber.text = properties.ElectronNumber.ToString();
            ProtonNumber.text = properties.ProtonNumber.ToString();
            NeutronNumber.text = properties.NeutronNumber.ToString();
            Group.text = properties.Group.ToString();
            StandardState.text = properties.StandardState.ToString();
            Block.text = properties.Block.ToString();
            MeltingPointCelsius.text = properties.MeltingPointCelsius.ToString();
            boilingPointCelsius.text = properties.boilingPointCelsius.ToString();
            EnergyLevel.text = properties.EnergyLevel.ToString();
            ElectroNegativity_KJperMol.text = properties.ElectroNegativity_KJperMol.ToString();
            ElectronAffinity_KJperMol.text = properties.ElectronAffinity_KJperMol.ToString();
            IonizationEnergy_KJperMol.text = properties.IonizationEnergy_KJperMol.ToString();
            AtomicRadius.text = properties.AtomicRadius.ToString();
            SpecificGroup.text = properties.SpecificGroup.ToString();
            // The CSV loading does not set Sprite, so the image shows whatever sprite was assigned
            // in the inspector.
            ElementImage.sprite = properties.Sprite;
        }
        
        public void Size()
        {
            // The key is written before SetActive, because activating atomicInfo runs the enable
            // callbacks of its components at once.
            periodicNatureSection = "size";
            atomicInfo.SetActive(true);

        }

        public void ionization()
        {
            periodicNatureSection = "ionization";
            atomicInfo.SetActive(true);
        }

        public void ElectronAffinity()
        {
            // The keys are compared as exact strings and mix casing ("size" and "ionization"
            // against "ElectronAffinity"), so any reader must match each spelling exactly.
            periodicNatureSection = "ElectronAffinity";
            atomicInfo.SetActive(true);

        }

        public void ElectroNegativity()
        {
            periodicNatureSection = "ElectroNegativity";
            atomicInfo.SetActive(true);

        }
    }
}
