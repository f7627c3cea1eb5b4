/*
 * Spawns one prefab per MetalData entry at its spawn point, as a child of that point, each time
 * this object is enabled. Each instance is given a DraggableMetal3D carrying the entry's name.
 * Awake sizes currentMetals to match metalsToSpawn, and each slot keeps the last instance so it
 * can be destroyed before the next spawn.
 */
using UnityEngine;

namespace _SSC.Script.Chemistry.Module2
{
    public class MetalSpawner : MonoBehaviour
    {
        [System.Serializable]
        public struct MetalData
        {
            public string name; // ex: Zn, Cu
            public GameObject prefab;
            public Transform spawnPoint;
        }

        public MetalData[] metalsToSpawn;
        private GameObject[] currentMetals;

        void Awake()
        {
            currentMetals = new GameObject[metalsToSpawn.Length];
        }

        void OnEnable()
        {
            SpawnAllMetals();
        }

        public void SpawnAllMetals()
        {
            for (int i = 0; i < metalsToSpawn.Length; i++)
            {
                if (currentMetals[i] != null) Destroy(currentMetals[i]);

                // Entries missing a prefab or a spawn point are skipped, and their slot is not
                // refilled.
                if (metalsToSpawn[i].prefab && metalsToSpawn[i].spawnPoint)
                {
                    GameObject newMetal = Instantiate(
                        metalsToSpawn[i].prefab,
                        metalsToSpawn[i].spawnPoint.position,
                        Quaternion.identity,
                        metalsToSpawn[i].spawnPoint
                    );

                    DraggableMetal3D dm = newMetal.GetComponent<DraggableMetal3D>();
                    // The component is added when the prefab lacks it, so every instance can take
                    // a name.
                    if (dm == null) dm = newMetal.AddComponent<DraggableMetal3D>();

                    dm.metalName = metalsToSpawn[i].name;
                    currentMetals[i] = newMetal;
                }
            }
        }
    }
}
