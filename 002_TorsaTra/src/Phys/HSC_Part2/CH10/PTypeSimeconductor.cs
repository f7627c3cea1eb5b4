/*
 * Builds a diamond-cubic lattice of atom prefabs under this object, dopes a random share of the
 * atoms, and joins near neighbours with bond prefabs. GenerateDiamondLattice clears the old
 * children and fills the positions list. It then instantiates one atom per position in the same
 * order, so atoms[i] matches positions[i], and tests every pair against a distance limit before
 * calling CreateBond. Doped atoms get swapped child materials and a ring child at a random offset,
 * and their bonds are coloured halfway between siColor and bColor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Phys.HSC_Part2.CH10
{
    public class PTypeSimeconductor : MonoBehaviour
    {
        [Header("Prefabs")]
        public GameObject atomPrefab;
        public GameObject bondPrefab;
        public GameObject ringPrefab;
        [SerializeField]
        private Material atomChildrenMat;
        [SerializeField]
        private Material atomChildrenMaterials;
        
        [Header("Lattice Parameters")]
        [Range(1f, 3f)]
        public float latticeConstant = 1.6f;
        public int cellsX = 3;
        public int cellsY = 3;
        public int cellsZ = 3;
        public float atomScale = 0.28f;
        public float bondThickness = 0.06f;
        public float neighborTolerance = 1.1f;

        [Header("Doping Settings")]
        [Range(0, 100)]
        public int dopingPercentage = 5;
        public Color siColor = new Color(0.2f, 0.6f, 1f, 0.8f);
        public Color bColor = new Color(1f, 0.2f, 0.2f, 0.8f);

        [Header("Ring Settings")]
        [Range(0, 2f)]
        public float ringDistance = .5f;
        [Range(0.5f, 3)]
        public float ringScaleMultiplier = 1.5f;

        /// <summary>
        /// Kept in the same order as atoms, so one index addresses both lists; both are cleared at
        /// the start of every rebuild.
        /// </summary>
        private List<Vector3> positions = new List<Vector3>();
        private List<GameObject> atoms = new List<GameObject>();
        private float lastLatticeValue;
        private Renderer _atomRenderChildren;
        private Renderer _atomsRendererChildren;
        private void Start()
        {
            GenerateDiamondLattice();
            lastLatticeValue = latticeConstant;
        }

        /// <summary>
        /// Face-centred cubic sites, given as fractions of the cube edge. Each one is paired with a
        /// second site shifted by basisOffset, which gives eight atoms per cell.
        /// </summary>
        private static readonly Vector3[] fccPoints = new Vector3[]
        {
            new Vector3(0f,0f,0f),
            new Vector3(0f,0.5f,0.5f),
            new Vector3(0.5f,0f,0.5f),
            new Vector3(0.5f,0.5f,0f)
        };
        private static readonly Vector3 basisOffset = new Vector3(0.25f, 0.25f, 0.25f);

        [ContextMenu("Regenerate")]
        public void GenerateDiamondLattice()
        {
            ClearChildren();
            positions.Clear();
            atoms.Clear();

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

            // With the defaults, 3×3×3 cells × 8 gives 216 positions, and 5% of that is 10.8,
            // which rounds to 11 doped atoms.
            int atomCountToDope = Mathf.RoundToInt(positions.Count * (dopingPercentage / 100f));
            // Sorting the indices by a random key shuffles them, so Take yields that many distinct
            // indices; at 100% every atom is doped.
            List<int> dopedIndices = Enumerable.Range(0, positions.Count)
                                              .OrderBy(x => Random.value)
                                              .Take(atomCountToDope)
                                              .ToList();

            for (int i = 0; i < positions.Count; i++)
            {
                bool isDoped = dopedIndices.Contains(i);
                
                GameObject atom = Instantiate(atomPrefab, positions[i], Quaternion.identity, transform);
                atom.transform.localScale = Vector3.one * atomScale;
                atoms.Add(atom);

                // The first renderer in the atom hierarchy and the renderer on its first child are
                // the two that receive the doped materials below.
                _atomRenderChildren = atom.GetComponentInChildren<Renderer>();
                _atomsRendererChildren = _atomRenderChildren.transform.GetChild(0).GetComponent<Renderer>();
                
                if (isDoped && ringPrefab != null)
                {
                    if (_atomRenderChildren != null && _atomsRendererChildren != null)
                    {
                        _atomRenderChildren.material = atomChildrenMat;
                        _atomsRendererChildren.material = atomChildrenMaterials;
                    }
                    Vector3 randomDir = Random.onUnitSphere;
                    Vector3 ringPos = atom.transform.position + randomDir * ringDistance;
                    // The ring is placed in world space and then parented to the atom, so its
                    // local scale is multiplied by the atom's: with the defaults, 0.28 × 0.28 ×
                    // 1.5 ≈ 0.12 in world units.
                    GameObject hole = Instantiate(ringPrefab, ringPos, Quaternion.identity, atom.transform);
                    hole.transform.localScale = Vector3.one * atomScale * ringScaleMultiplier;
                    
                    Renderer rend = hole.GetComponent<Renderer>();
                    if (rend != null)
                    {
                        rend.material.color =  Color.Lerp(Color.yellow, Color.red, 0.5f);
                    }
                }
            }

            // Nearest neighbours in diamond are a·√3/4 apart; with a = 1.6 that is 0.693, and the
            // 1.1 tolerance lifts the limit to 0.762, while next-nearest pairs at a/√2 ≈ 1.13 stay
            // excluded.
            float bondLimit = latticeConstant * Mathf.Sqrt(3f) / 4f * neighborTolerance;

            for (int i = 0; i < positions.Count; i++)
            {
                // Starting j at i + 1 visits each pair once, so no bond is built twice; the 0.001
                // floor skips any coincident pair.
                for (int j = i + 1; j < positions.Count; j++)
                {
                    float dist = Vector3.Distance(positions[i], positions[j]);
                    if (dist <= bondLimit && dist > 0.001f)
                    {
                        Color bondColor = siColor;
                        if (dopedIndices.Contains(i) || dopedIndices.Contains(j))
                        {
                            bondColor = Color.Lerp(siColor, bColor, 0.5f); 
                        }
                        CreateBond(atoms[i].transform.position, atoms[j].transform.position, bondColor);
                    }
                }
            }
        }

        private void CreateBond(Vector3 start, Vector3 end, Color color)
        {
            // The bond sits at the midpoint and its local up axis is turned onto the start-to-end
            // direction; the Y scale is half the length, so a prefab two units tall along up spans
            // exactly end to end.
            Vector3 center = (start + end) * 0.5f;
            Vector3 diff = end - start;
            float dist = diff.magnitude;

            GameObject bond = Instantiate(bondPrefab, center, Quaternion.identity, transform);
            float halfHeight = dist / 2f;
            bond.transform.localScale = new Vector3(bondThickness, halfHeight, bondThickness);
            bond.transform.rotation = Quaternion.FromToRotation(Vector3.up, diff.normalized);
            
            Renderer rend = bond.GetComponent<Renderer>();
            if (rend != null)
            {
                rend.material.color = color;
            }
        }

        private void ClearChildren()
        {
            // The children are copied to a list first so that destroying them does not disturb the
            // enumeration. Destroy only works in play mode, so a context-menu rebuild in the
            // editor uses DestroyImmediate instead.
            foreach (var child in transform.Cast<Transform>().ToList())
            {
                if (Application.isPlaying) Destroy(child.gameObject);
                else DestroyImmediate(child.gameObject);
            }
        }
    }
}
