/*
 * Fills an element's display fields from ElementDataLoader's list by matching AtomicNumber, and
 * fills them again whenever AtomicNumber changes. While enabled it listens to the static
 * OnDataLoaded event and copies the matching record when data arrives. Update also compares
 * AtomicNumber with the last value it handled and repeats the same lookup on a change, so editing
 * the number at runtime reloads the fields. Neither path sets Sprite. With no loader the fields
 * stay unchanged; with no match the old values stay and a warning is logged.
 */
using UnityEngine;

namespace Chemistry
{
    public class ElementProperties : MonoBehaviour
    {
        [Header("Set Atomic Number")]
        public int AtomicNumber;

        [Header("Auto-Filled Fields")]
        public string Name;
        public float MassNumber;
        public int ElectronNumber;
        public int ProtonNumber;
        public int NeutronNumber;
        public string Group;
        public string StandardState; // "gas", "liquid", "solid"
        public string Block;
        public float MeltingPointCelsius;
        public float boilingPointCelsius;
        public float EnergyLevel;
        public float ElectroNegativity_KJperMol;
        public float ElectronAffinity_KJperMol;
        public float IonizationEnergy_KJperMol;
        public float AtomicRadius;
        public string SpecificGroup;
        public Sprite Sprite;

        /// <summary>
        /// The last AtomicNumber that Update has processed. It starts at 0, so any nonzero
        /// AtomicNumber triggers a lookup on the first frame.
        /// </summary>
        int AtomicNumberChecker;


        private void OnEnable()
        {
            // Paired with the removal in OnDisable so that the static event never calls a disabled
            // or destroyed component.
            ElementDataLoader.OnDataLoaded += OnCSVReady;
        }

        private void OnDisable()
        {
            ElementDataLoader.OnDataLoaded -= OnCSVReady;
        }

        private void OnCSVReady()
        {
            // The loader is looked up again on every call rather than cached.
            var loader = FindObjectOfType<ElementDataLoader>();
            if (loader == null) return;


            // AtomicNumber is a float in PropertiesData. Mathf.Approximately compares with a tiny
            // tolerance, so 26 matches 26.0. Find returns the first match, or null.
            var match = loader.elements.Find(e =>
                Mathf.Approximately(e.AtomicNumber, AtomicNumber)
            );

            if (match != null)
            {
                Name = match.Name;
                // The loader's AtomicMass column feeds MassNumber.
                MassNumber = match.AtomicMass;
                ElectronNumber = match.ElectronNumber;
                ProtonNumber = match.ProtonNumber;
                NeutronNumber = match.NeutronNumber;
                Group = match.Group;
                StandardState = match.StandardState;
                Block = match.Block;
                MeltingPointCelsius = match.MeltingPointCelsius;
                boilingPointCelsius = match.boilingPointCelsius;
                EnergyLevel = match.EnergyLevel;
                ElectroNegativity_KJperMol = match.ElectroNegativity_KJperMol;
                ElectronAffinity_KJperMol = match.ElectronAffinity_KJperMol;
                IonizationEnergy_KJperMol = match.IonizationEnergy_KJperMol;
                AtomicRadius = match.AtomicRadius;
                SpecificGroup = match.SpecificGroup;

                Debug.Log($"Element loaded: {Name}");
            }
            else
            {
                Debug.LogWarning($"Element not found for atomic number: {AtomicNumber}");
            }
    }

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            if (AtomicNumberChecker != AtomicNumber)
            {
                var loader = FindObjectOfType<ElementDataLoader>();
                // Returning before AtomicNumberChecker is updated means the lookup is tried again
                // every frame until a loader exists.
                if (loader == null) return;


                // Before the download finishes the list is empty, so this logs one warning and
                // marks the number as handled. OnCSVReady fills the fields once the data arrives.
                var match = loader.elements.Find(e =>
                    Mathf.Approximately(e.AtomicNumber, AtomicNumber)
                );

                if (match != null)
                {
                    Name = match.Name;
                    MassNumber = match.AtomicMass;
                    ElectronNumber = match.ElectronNumber;
                    ProtonNumber = match.ProtonNumber;
                    NeutronNumber = match.NeutronNumber;
                    Group = match.Group;
                    StandardState = match.StandardState;
                    Block = match.Block;
                    MeltingPointCelsius = match.MeltingPointCelsius;
                    boilingPointCelsius = match.boilingPointCelsius;
                    EnergyLevel = match.EnergyLevel;
                    ElectroNegativity_KJperMol = match.ElectroNegativity_KJperMol;
                    ElectronAffinity_KJperMol = match.ElectronAffinity_KJperMol;
                    IonizationEnergy_KJperMol = match.IonizationEnergy_KJperMol;
                    AtomicRadius = match.AtomicRadius;
                    SpecificGroup = match.SpecificGroup;

                    Debug.Log($"Element loaded: {Name}");
                }
                else
                {
                    Debug.LogWarning($"Element not found for atomic number: {AtomicNumber}");
                }
                // The number is marked as handled whether or not a match was found, so a missing
                // element warns only once per change.
                AtomicNumberChecker = AtomicNumber;
            }
        }
    }
}
