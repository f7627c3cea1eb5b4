/*
 * Draws a Bohr-style atom in UI: a nucleus, one ring per shell, and electrons spaced evenly on
 * each ring. Each shell's electrons sit under their own group object, which UIRotator spins.
 * Update copies the atomic number from properties when it is assigned and rebuilds only when that
 * number differs from the one last drawn. GenerateAtom clears canvasRoot and takes ring spacing
 * from AtomicRadius when it is nonzero. It then asks GetShellCount how many rings to draw and
 * DistributeElectrons how many electrons each ring holds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Chemistry
{
    public class UIAtomGenerator : MonoBehaviour
    {
        [Header("Atom Settings")]
        public ElementProperties properties;
        /// <summary>
        /// Range limits only the inspector; when properties is set, Update overwrites this value
        /// every frame.
        /// </summary>
        [Range(1, 118)] public int electronCount = 1;
        public float shellSpacing = 30f;
        public float rotationSpeed = 50f;

        [Header("UI Prefabs")]
        public RectTransform canvasRoot;
        public Image nucleusPrefab;
        public Image electronPrefab;
        public Image shellPrefab;

        /// <summary>
        /// This starts at 0, so the first Update with an electron count of 1 or more draws the
        /// atom.
        /// </summary>
        private int atomicNumber;
        private RectTransform rectTransform;
        private readonly List<GameObject> shellGroups = new List<GameObject>();

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        void Update()
        {
           
            if (properties != null)
            {
                electronCount = properties.AtomicNumber;
            }
            realTimeChange();
        }

        private void realTimeChange()
        {
            if (atomicNumber != electronCount)
            {
                GenerateAtom();
                atomicNumber = electronCount;
            }
        }

        void GenerateAtom()
        {
            if(properties != null && properties.AtomicRadius != 0)
            {
                // For example, a radius of 150 gives a spacing of 15.
                shellSpacing = properties.AtomicRadius / 10;
            }

            // Clear previous atom visuals
            foreach (Transform child in canvasRoot)
                Destroy(child.gameObject);

            // Destroyed children linger until the end of the frame, so the old groups are dropped
            // from the list now, and the new objects sit beside them for that frame.
            shellGroups.Clear();

            // Nucleus
            Image nucleus = Instantiate(nucleusPrefab, canvasRoot);
            nucleus.gameObject.SetActive(true);
            nucleus.name = "Nucleus";
            nucleus.rectTransform.anchoredPosition = Vector2.zero;

            // For 19 electrons this gives 4 shells and the counts {2, 8, 8, 1}.
            int shellCount = GetShellCount(electronCount);
            int[] electronsPerShell = DistributeElectrons(electronCount, shellCount);
            // Shell i has radius shellSpacing × (i + 1); with a spacing of 30, the rings are 60,
            // 120, 180 units wide.
            float currentRadius = shellSpacing;

            for (int i = 0; i < shellCount; i++)
            {
                int electronsInShell = electronsPerShell[i];

                Image shell = Instantiate(shellPrefab, canvasRoot);
                shell.gameObject.SetActive(true);
                shell.transform.parent = canvasRoot.transform;
                shell.name = $"Shell_{i + 1}";
                shell.rectTransform.sizeDelta = new Vector2(currentRadius * 2f, currentRadius * 2f);
                shell.rectTransform.anchoredPosition = Vector2.zero;

                // ElectronGroup
                GameObject electronGroup = new GameObject($"ElectronGroup_{i + 1}", typeof(RectTransform));
                electronGroup.transform.SetParent(canvasRoot);
                RectTransform groupRT = electronGroup.GetComponent<RectTransform>();
                groupRT.sizeDelta = Vector2.zero;
                groupRT.anchoredPosition = Vector2.zero;
                groupRT.localScale = Vector3.one;
                shellGroups.Add(electronGroup);

                for (int j = 0; j < electronsInShell; j++)
                {
                    // Eight electrons are placed 45° apart, with the first on the positive x axis.
                    float angle = (360f / electronsInShell) * j * Mathf.Deg2Rad;
                    Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * currentRadius;

                    Image electron = Instantiate(electronPrefab, groupRT);
                    electron.gameObject.SetActive(true);
                    electron.name = $"Electron_{j + 1}";
                    electron.rectTransform.anchoredPosition = offset;
                }
                

                
                UIRotator rotator = electronGroup.AddComponent<UIRotator>();
                // With a rotationSpeed of 50, shells 1, 2 and 3 turn at 50, 25 and about 16.7
                // degrees per second.
                rotator.speed = rotationSpeed / (i + 1); // Decreasing speed for outer shells

                currentRadius += shellSpacing;
            }
        }

        int GetShellCount(int electrons)
        {
            // 36 still gives 4 shells, 37 gives 5, and anything above 86 gives 7.
            if (electrons <= 2) return 1;
            if (electrons <= 10) return 2;
            if (electrons <= 18) return 3;
            if (electrons <= 36) return 4;
            if (electrons <= 54) return 5;
            if (electrons <= 86) return 6;
            return 7;
        }

        /// <summary>
        /// Fills the subshells in aufbau order (1s 2s 2p 3s 3p 4s 3d 4p ...), each counted in its
        /// shell. For 11: {2, 8, 1}; for 19: {2, 8, 8, 1}; for 35: {2, 8, 18, 7}. For 118 the shells
        /// hold 2, 8, 18, 32, 32, 18 and 8, so nothing is left over.
        /// </summary>
        int[] DistributeElectrons(int totalElectrons, int shellCount)
        {
            int[] subshellShell = { 1, 2, 2, 3, 3, 4, 3, 4, 5, 4, 5, 6, 4, 5, 6, 7, 5, 6, 7 };
            int[] subshellMax = { 2, 2, 6, 2, 6, 2, 10, 6, 2, 10, 6, 2, 14, 10, 6, 2, 14, 10, 6 };
            int[] shells = new int[shellCount];
            int remaining = totalElectrons;

            for (int i = 0; i < subshellMax.Length && remaining > 0; i++)
            {
                int count = Mathf.Min(remaining, subshellMax[i]);
                // GetShellCount's limits fall exactly where 1s or a p subshell completes, so for
                // counts up to 118 this index never exceeds shellCount.
                shells[subshellShell[i] - 1] += count;
                remaining -= count;
            }
            return shells;
        }
    }

    
}
