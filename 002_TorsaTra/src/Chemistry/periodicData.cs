/*
 * Shows the name of the element held in a sibling ElementProperties. It also shows one of that
 * element's values, chosen by the static DataPreviewer.periodicNatureSection string, and refreshes
 * both every frame. Each display method writes the value with its unit when it is positive and
 * "Unknown" otherwise, so a stored zero or negative value reads as unknown. For any other section
 * string, the info text keeps its last content.
 */
using TMPro;
using UnityEngine;

namespace Chemistry
{
    public class periodicData : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            // This replaces any properties reference assigned in the Inspector with the sibling
            // component.
            properties = GetComponent<ElementProperties>();
        }

        // Update is called once per frame
        void Update()
        {
            Name.text = properties.Name;
            // The comparisons are exact and case-sensitive; for example, "Size" matches no branch.
            if(DataPreviewer.periodicNatureSection == "size")
            {
                size();
            }
            else if(DataPreviewer.periodicNatureSection == "ionization")
            {
                Ionization();
            }
            else if(DataPreviewer.periodicNatureSection == "ElectronAffinity")
            {
                ElectronAffinity();
            }
            else if(DataPreviewer.periodicNatureSection == "ElectroNegativity")
            {
                ElectroNegativity();
            }
        }

         void size()
        {
            if(properties.AtomicRadius > 0)
            {
                info.text = "Atomic Radius: " + properties.AtomicRadius.ToString() + " (pm)";
                return;
            }
            info.text = "Atomic Radius: Unknown";
        }

        void Ionization()
        {
            if(properties.IonizationEnergy_KJperMol > 0)
            {
                info.text = "Ionization: " + properties.IonizationEnergy_KJperMol.ToString() + " (KJ/mol)";
                return;
            }
            info.text = "Ionization: Unknown";
            
        }

        void ElectronAffinity()
        {
            if(properties.ElectronAffinity_KJperMol > 0)
            {
                info.text = "Electron Affinity: " + properties.ElectronAffinity_KJperMol.ToString() + " (KJ/mol)";
                return;
            }
            info.text = "Electron Affinity: Unknown";

            
        }

        void ElectroNegativity()
        {
            if(properties.ElectroNegativity_KJperMol > 0)
            {
                // The newline puts the scale label on its own line.
                info.text = "Electronegativity: " + properties.ElectroNegativity_KJperMol.ToString() + " \n(Pauling scale)";
                return;
            }
            info.text = "Electronegativity: Unknown";

            
        }

        public ElementProperties properties;

        public TextMeshProUGUI Name;
        public TextMeshProUGUI info;
    }
}
