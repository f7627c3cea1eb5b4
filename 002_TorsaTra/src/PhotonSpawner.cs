/*
 * Instantiates a photon at the spawn point every 1 / fireRate seconds and gives it photonSpeed
 * when it carries a PhotonController.
 */
using UnityEngine;

public class PhotonSpawner : MonoBehaviour
{
    public GameObject photonPrefab;
    public float fireRate = 2f; 
    public float photonSpeed = 5f;
    public Transform spawnPoint;

    private float timer;

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= 1f / fireRate)
        {
            // Resetting to zero drops any leftover time; fireRate 2 fires every 0.5 s, and
            // fireRate 0 never fires.
            timer = 0;
            var photonObj = Instantiate(photonPrefab, spawnPoint.position, spawnPoint.rotation);
            PhotonController photon = photonObj.GetComponent<PhotonController>();
            if (photon != null)
            {
                photon.speed = photonSpeed;
            }
        }
    }
}
