using UnityEngine;

public class DropSpawner : MonoBehaviour
{
    public GameObject Prefab;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    private void Start()
    {
        StartCoroutine(Spawn());
    }

    private System.Collections.IEnumerator Spawn()
    {
        // Spawns one instance every 3 seconds at this position until the GameObject is deactivated
        // or destroyed.
        while (true)
        {
            Instantiate(Prefab, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(3);
        }
    }
}
