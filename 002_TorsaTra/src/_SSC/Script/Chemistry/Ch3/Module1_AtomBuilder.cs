/*
 * Builds an atom on screen from button clicks. Proton and neutron clicks add scattered particles
 * to the nucleus, and electron clicks add a particle to the next shell with room. Every change
 * calls RefreshUI, which shows the element named by the proton count, the mass, the charge and
 * which orbit rings hold electrons. Update turns a shared angle each frame and places every
 * electron on its shell's circle. All methods share the counters p, n and e, the particle lists
 * and the shell capacities. ResetBuilder clears them, and Start also calls it to set the first
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch3
{
    public class Module1_AtomBuilder : MonoBehaviour
    {
        public MatterMaster master;

        [Header("--- UI References ---")]
        public Button btnAddProton;
        public Button btnAddNeutron;
        public Button btnAddElectron;
        public Button btnReset;
        
        public TextMeshProUGUI txtSymbol;
        public TextMeshProUGUI txtEnName;
        public TextMeshProUGUI txtBnName;
        public TextMeshProUGUI txtPCount;
        public TextMeshProUGUI txtNCount;
        public TextMeshProUGUI txtECount;
        public TextMeshProUGUI txtMass;
        public TextMeshProUGUI txtCharge;
        public Image imgMassFill;

        [Header("--- Canvas Visuals ---")]
        public RectTransform nucleusContainer;
        public RectTransform electronContainer;
        public RectTransform[] orbitRings; // K, L, M, N
        
        [Header("--- Particle Prefabs (UI Images) ---")]
        public GameObject protonPrefab;   // Red
        public GameObject neutronPrefab;  // Blue
        public GameObject electronPrefab; // Yellow, moving particle

        // Internal State
        private int p = 0, n = 0, e = 0;
        /// <summary>
        /// The capacities 2, 8, 8 and 2 add up to 20, which matches the electron cap in the
        /// add-electron handler. GetElectronShellIndex and RefreshUI both walk this array in order.
        /// </summary>
        private int[] shellCapacities = { 2, 8, 8, 2 }; // K, L, M, N shell capacities (up to Calcium)
        
        // Settings for orbital animation
        [Header("--- Orbital Settings ---")]
        public float baseOrbitRadius = 60f;
        public float orbitSpacing = 40f;
        public float rotationSpeed = 45f; // Degrees per second

        /// <summary>
        /// Grows without limit in Update and is set to zero only by ResetBuilder. Electron
        /// positions are recomputed from it every frame.
        /// </summary>
        private float currentRotationAngle = 0f;
        private List<GameObject> activeNucleusParticles = new List<GameObject>();
        /// <summary>
        /// Holds one list per shell. Start creates as many lists as shellCapacities has entries, so
        /// AddElectron can index this by shell number.
        /// </summary>
        private List<List<RectTransform>> electronsByShell = new List<List<RectTransform>>();

        // Periodic table list of first 20 elements (Bengali & English)
        private string[] elementsEn = { 
            "No Element", "Hydrogen", "Helium", "Lithium", "Beryllium", "Boron", "Carbon", "Nitrogen", "Oxygen", "Fluorine",
            "Neon", "Sodium", "Magnesium", "Aluminium", "Silicon", "Phosphorus", "Sulfur", "Chlorine", "Argon", "Potassium", "Calcium"
        };
        /// <summary>
        /// The index is the proton count, and entry 0 stands for no protons. All three name arrays
        /// hold 21 entries, so RefreshUI can use one index for each.
        /// </summary>
        private string[] elementsBn = { 
            "†Kv‡bv †gŠj bq", "nvB‡Wªv‡Rb", "wnwjqvg", "wjw_qvg", "†ewiwjqvg", "†evib", "Kve©b", "bvB‡Uªv‡Rb", "Aw·‡Rb", "†d¬vwib",
            "wbqb", "†mvwWqvg", "g¨vM‡bwmqvg", "A¨vjywgwbqvg", "wmwjKb", "dmdivm", "mvjdvi", "†K¬vwib", "AvM©b", "cUvwkqvg", "K¨vjwmqvg"
        };
        private string[] elementsSym = { 
            "?", "H", "He", "Li", "Be", "B", "C", "N", "O", "F",
            "Ne", "Na", "Mg", "Al", "Si", "P", "S", "Cl", "Ar", "K", "Ca"
        };

        private void Start()
        {
            // Pre-fill shell capacity setup
            for (int i = 0; i < shellCapacities.Length; i++)
            {
                // Must run before ResetBuilder and before any electron is added, because both go
                // through or index these lists.
                electronsByShell.Add(new List<RectTransform>());
            }

            // Button Handlers
            btnAddProton.onClick.AddListener(() => {
                p++;
                AddNucleusParticle(protonPrefab);
                if (master) master.PlaySFX(master.sfxPop);
                RefreshUI();
            });

            btnAddNeutron.onClick.AddListener(() => {
                n++;
                AddNucleusParticle(neutronPrefab);
                if (master) master.PlaySFX(master.sfxPop);
                RefreshUI();
            });

            btnAddElectron.onClick.AddListener(() => {
                // The counter is raised before AddElectron, so AddElectron sees the new total. For
                // example, the third electron gives e = 3, which lands in the L shell.
                if (e >= 20) return; // Cap at Calcium for our visualization shells
                e++;
                AddElectron();
                if (master) master.PlaySFX(master.sfxPlace);
                RefreshUI();
            });

            btnReset.onClick.AddListener(ResetBuilder);

            // Runs the same reset as the button, so the error clip also plays once at startup when
            // a master is set.
            ResetBuilder();
        }

        private void Update()
        {
            // Smoothly rotate orbital paths
            currentRotationAngle += rotationSpeed * Time.deltaTime;
            UpdateElectronPositions();
        }

        private void AddNucleusParticle(GameObject prefab)
        {
            if (prefab == null) return;
            GameObject instance = Instantiate(prefab, nucleusContainer);
            // Slight random scatter within nucleus center
            instance.GetComponent<RectTransform>().anchoredPosition = Random.insideUnitCircle * 15f;
            activeNucleusParticles.Add(instance);
        }

        private void AddElectron()
        {
            if (electronPrefab == null) return;

            // Determine target shell index
            int shellIndex = GetElectronShellIndex(e);
            if (shellIndex >= shellCapacities.Length) return; // Safe bound check

            // The electron is parented to electronContainer, not to a ring. Its position comes
            // only from UpdateElectronPositions on the next frame.
            GameObject instance = Instantiate(electronPrefab, electronContainer);
            RectTransform rt = instance.GetComponent<RectTransform>();
            electronsByShell[shellIndex].Add(rt);
        }

        private void UpdateElectronPositions()
        {
            for (int s = 0; s < electronsByShell.Count; s++)
            {
                List<RectTransform> shellElectrons = electronsByShell[s];
                int count = shellElectrons.Count;
                if (count == 0) continue;

                // Calculate radius for this shell
                float radius = baseOrbitRadius + s * orbitSpacing;
                // Electrons in a shell are spread evenly. For example, four L electrons sit 90
                // degrees apart.
                float angleStep = 360f / count;

                // Outer shells rotate slightly slower for dynamic flavor
                float shellRotationOffset = currentRotationAngle / (s + 1);

                for (int i = 0; i < count; i++)
                {
                    float angleRad = (i * angleStep + shellRotationOffset) * Mathf.Deg2Rad;
                    
                    float x = Mathf.Cos(angleRad) * radius;
                    float y = Mathf.Sin(angleRad) * radius;

                    shellElectrons[i].anchoredPosition = new Vector2(x, y);
                }
            }
        }

        // Returns index into electronsByShell (0 = K, 1 = L, 2 = M, 3 = N)
        private int GetElectronShellIndex(int electronCount)
        {
            int remaining = electronCount;
            for (int s = 0; s < shellCapacities.Length; s++)
            {
                if (remaining <= shellCapacities[s])
                {
                    return s;
                }
                remaining -= shellCapacities[s];
            }
            return shellCapacities.Length - 1;
        }

        private void RefreshUI()
        {
            // Clamping keeps more than 20 protons at Calcium (index 20) instead of reading past
            // the arrays.
            int index = Mathf.Min(p, elementsSym.Length - 1);
            
            if (txtSymbol) txtSymbol.text = (p == 0) ? "?" : elementsSym[index];
            if (txtEnName) txtEnName.text = elementsEn[index];
            if (txtBnName) txtBnName.text = elementsBn[index];

            if (txtPCount) txtPCount.text = p.ToString();
            if (txtNCount) txtNCount.text = n.ToString();
            if (txtECount) txtECount.text = e.ToString();

            int mass = p + n;
            if (txtMass) txtMass.text = mass.ToString();
            // The bar is full at mass 40, so a mass of 20 fills half of it.
            if (imgMassFill) imgMassFill.fillAmount = Mathf.Clamp01(mass / 40f);

            // Charge is protons minus electrons, shown with a plus sign when positive. For
            // example, three protons and two electrons show +1 in red. Only zero turns the text
            // green.
            int charge = p - e;
            if (txtCharge)
            {
                txtCharge.text = (charge > 0) ? "+" + charge : charge.ToString();
                txtCharge.color = (charge == 0) ? new Color(0.2f, 0.8f, 0.4f) : new Color(1f, 0.3f, 0.4f);
            }

            // Toggle orbit ring visibility based on filled electrons
            int remainingElectrons = e;
            for (int s = 0; s < orbitRings.Length; s++)
            {
                if (orbitRings[s] == null) continue;
                int shellCap = shellCapacities[s];
                int fill = Mathf.Min(remainingElectrons, shellCap);
                
                orbitRings[s].gameObject.SetActive(fill > 0);
                remainingElectrons -= fill;
            }
        }

        private void ResetBuilder()
        {
            p = 0;
            n = 0;
            e = 0;
            currentRotationAngle = 0f;

            // Objects are destroyed and the lists cleared so that later counts and shell indices
            // start from empty. Null entries are skipped in case an object was already destroyed.
            foreach (var obj in activeNucleusParticles)
            {
                if (obj != null) Destroy(obj);
            }
            activeNucleusParticles.Clear();

            foreach (var shell in electronsByShell)
            {
                foreach (var obj in shell)
                {
                    if (obj != null) Destroy(obj.gameObject);
                }
                shell.Clear();
            }

            RefreshUI();
            if (master) master.PlaySFX(master.sfxError);
        }
    }
}
