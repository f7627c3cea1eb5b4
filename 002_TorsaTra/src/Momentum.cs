/*
 * Pushes a Rigidbody with a constant force each physics step while started is set. On touching an
 * object tagged "Momentum", that force is replaced by the current velocity and OnCollide(true) is
 * raised; OnCollide(false) is raised on separation. StartSim and Stop switch the body between
 * moving along X only and fully frozen.
 */
using System;
using UnityEngine;

public class Momentum : MonoBehaviour
{
	private Rigidbody rb;

	public Vector3 initialForce;

	public Vector3 currentForce;

	public volatile bool started;

	public event Action<bool> OnCollide;

	private void Awake()
	{
		rb = GetComponent<Rigidbody>();
	}

	private void Start()
	{
		currentForce = initialForce;
	}

	private void FixedUpdate()
	{
		if (started)
		{
			rb.AddForce(currentForce);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.CompareTag("Momentum"))
		{
			// From here on, FixedUpdate pushes along the post-collision velocity vector instead of
			// the initial force.
			currentForce = rb.linearVelocity;
			this.OnCollide?.Invoke(obj: true);
		}
	}

	private void OnCollisionExit(Collision collision)
	{
		if (collision.gameObject.CompareTag("Momentum"))
		{
			this.OnCollide?.Invoke(obj: false);
		}
	}

	public void SetMass(float mass)
	{
		rb.mass = mass;
	}

	public void Stop()
	{
		rb.constraints = RigidbodyConstraints.FreezeAll;
	}

	public void StartSim()
	{
		// Skips everything if Awake has not yet cached the Rigidbody.
		if (!(rb == null))
		{
			rb.constraints = RigidbodyConstraints.None;
			// The Z freeze is added to the Y freeze, so both stay in
			// effect.
			rb.constraints = RigidbodyConstraints.FreezePositionY;
			rb.constraints |= RigidbodyConstraints.FreezePositionZ;
			// Restores the starting force so a restarted run ignores any force taken from an
			// earlier collision.
			currentForce = initialForce;
		}
	}
}
