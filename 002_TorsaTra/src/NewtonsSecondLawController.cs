/*
 * Fires a pistol and bullet apart with equal and opposite impulses. Setting fire triggers one shot
 * on the next Update. ResetPosition freezes both bodies and returns them to their stored start
 * positions. Fire and ResetPosition depend on OnEnable having cached the Rigidbodies.
 */
using UnityEngine;

public class NewtonsSecondLawController : MonoBehaviour
{
	public GameObject pistolGO;

	public GameObject bulletGO;

	public GameObject muzzleFlash;

	public float bulletForce = 10f;

	private Rigidbody pistolRigidbody;

	private Rigidbody bulletRigidbody;

	public bool fire;

	public Vector3 pistolInitPosition;

	public Vector3 bulletInitPosition;

	private void OnEnable()
	{
		pistolRigidbody = pistolGO.GetComponent<Rigidbody>();
		bulletRigidbody = bulletGO.GetComponent<Rigidbody>();
	}

	private void Update()
	{
		if (fire)
		{
			Fire();
			// Cleared after firing so each set of the flag yields one shot.
			fire = false;
		}
	}

	public void Fire()
	{
		// Unity's Vector3 == is approximate, so this only fires when the pistol is at rest or
		// nearly so.
		if (pistolRigidbody.linearVelocity == Vector3.zero)
		{
			pistolRigidbody.constraints = RigidbodyConstraints.None;
			bulletRigidbody.constraints = RigidbodyConstraints.None;
			pistolRigidbody.AddForce(Vector3.left * bulletForce, ForceMode.Impulse);
			// Impulse changes velocity by force/mass. For a force of 10, a 1-unit pistol moves at
			// 10 and a 0.01-unit bullet at 1000, in opposite directions.
			bulletRigidbody.AddForce(Vector3.right * bulletForce, ForceMode.Impulse);
			muzzleFlash.GetComponent<ParticleSystem>().Play();
		}
	}

	public void ResetPosition()
	{
		pistolRigidbody.constraints = RigidbodyConstraints.FreezeAll;
		bulletRigidbody.constraints = RigidbodyConstraints.FreezeAll;
		pistolGO.transform.position = pistolInitPosition;
		bulletGO.transform.position = bulletInitPosition;
	}
}
