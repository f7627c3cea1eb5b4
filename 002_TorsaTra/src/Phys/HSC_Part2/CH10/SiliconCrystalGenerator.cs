/*
 * Builds a pure silicon diamond-cubic lattice under this object. GenerateDiamondLattice clears the
 * old children and computes eight positions per unit cell. It then instantiates an atom at each
 * position and joins every pair closer than the nearest-neighbour limit with a bond prefab. Atoms
 * are named by index, so atoms[i] and positions[i] stay in step. The lattice is built in Start,
 * and OnSliderValueChanged or the context menu rebuilds it with the current settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Phys.HSC_Part2.CH10
{
    public class SiliconCrystalGenerator : MonoBehaviour
    {
        [Header("Prefabs / Settings")]
        public GameObject atomPrefab;
        public GameObject bondPrefab;
        
        [Header("Lattice Parameters")]
        [Range(1f, 3f)]
        public float latticeConstant = 1.6f;
        public int cellsX = 3;
        public int cellsY = 3;
        public int cellsZ = 3;
        public float atomScale = 0.28f;
        public float bondThickness = 0.06f;
        public float neighborTolerance = 1.1f;

        private List<Vector3> positions = new List<Vector3>();
        private List<GameObject> atoms = new List<GameObject>();
        private static readonly Vector3[] fccPoints = new Vector3[]
        {
            new Vector3(0f, 0f, 0f),
            new Vector3(0f, 0.5f, 0.5f),
            new Vector3(0.5f, 0f, 0.5f),
            new Vector3(0.5f, 0.5f, 0f)
        };
        private float lastLatticeValue;
        private void Start()
        {
            GenerateDiamondLattice();
            lastLatticeValue = latticeConstant;
        }
        /// <summary>
        /// Rebuilds the whole lattice from scratch at the new spacing; nothing from the previous
        /// build is reused.
        /// </summary>
        private void OnSliderValueChanged(float newValue)
        {
            latticeConstant = newValue;
            GenerateDiamondLattice();
        }
        
        [ContextMenu("Regenerate")]
        public void GenerateDiamondLattice()
        {
            ClearChildren();
            positions.Clear();
            atoms.Clear();

            // Shifting each face-centred site by a quarter of the cube diagonal supplies the
            // second atom of each pair; by default, 3×3×3 cells give 27 × 8 = 216 atoms.
            Vector3 basisOffset = new Vector3(0.25f, 0.25f, 0.25f);
            for (int x = 0; x < cellsX; x++)
            {
                for (int y = 0; y < cellsY; y++)
                {
                    for (int z = 0; z < cellsZ; z++)
                    {
                        Vector3 cellOrigin = new Vector3(x, y, z) * latticeConstant;
                        foreach (var p in fccPoints)
                        {
                            Vector3 atomPos = cellOrigin + Vector3.Scale(p, Vector3.one * latticeConstant);
                            positions.Add(atomPos);
                            Vector3 atomPos2 = cellOrigin + Vector3.Scale(p + basisOffset, Vector3.one * latticeConstant);
                            positions.Add(atomPos2);
                        }
                    }
                }
            }

            for (int i = 0; i < positions.Count; i++)
            {
                GameObject atom = Instantiate(atomPrefab, positions[i], Quaternion.identity, transform);
                atom.transform.localScale = Vector3.one * atomScale;
                atom.name = "Si_" + i;
                atoms.Add(atom);
            }

            // Bonds reach only nearest neighbours, a·√3/4 apart (0.693 at a = 1.6), with 10% slack
            // up to 0.762; next-nearest pairs at a/√2 ≈ 1.13 get no bond. The pair test is
            // quadratic, about 23,000 checks for 216 atoms.
            float bondLimit = latticeConstant * Mathf.Sqrt(3f) / 4f * neighborTolerance;
            for (int i = 0; i < positions.Count; i++)
            {
                for (int j = i + 1; j < positions.Count; j++)
                {
                    float dist = Vector3.Distance(positions[i], positions[j]);
                    if (dist <= bondLimit && dist > 0.001f)
                        CreateBond(atoms[i].transform.position, atoms[j].transform.position);
                }
            }
        }

        private void CreateBond(Vector3 start, Vector3 end)
        {
            Vector3 center = (start + end) * 0.5f;
            Vector3 diff = end - start;
            float dist = diff.magnitude;

            // The Y scale is half the atom distance, so after the rotation a bond mesh two units
            // tall along local up exactly bridges the two centres.
            GameObject bond = Instantiate(bondPrefab, center, Quaternion.identity, transform);
            float halfHeight = dist / 2f; 
            bond.transform.localScale = new Vector3(bondThickness, halfHeight, bondThickness);
            bond.transform.rotation = Quaternion.FromToRotation(Vector3.up, diff.normalized);
        }
        
        private void ClearChildren()
        {
            // Taking a snapshot of the children before destroying them keeps the loop stable;
            // DestroyImmediate covers the editor context-menu rebuild, where Destroy cannot be
            // used.
            foreach (var child in transform.Cast<Transform>().ToList())
            {
                if (Application.isPlaying) Destroy(child.gameObject);
                else DestroyImmediate(child.gameObject);
            }
        }
        
    }
}
