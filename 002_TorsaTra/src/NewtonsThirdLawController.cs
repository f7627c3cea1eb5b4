/*
 * Sets two cars facing opposite ways and applies force to both once. StartCar sets a flag that
 * Update consumes on its next frame. Enabling this object runs ResetCars.
 */
using UnityEngine;

public class NewtonsThirdLawController : MonoBehaviour
{
	public ForceCar car1;

	public ForceCar car2;

	public bool start;

	public float initForce = 3000f;

	public Vector3 car1InitPosition;

	public Vector3 car2InitPosition;

	private void OnEnable()
	{
		ResetCars();
	}

	private void Update()
	{
		if (start)
		{
			ApplyForce();
			start = false;
		}
	}

	public void StartCar()
	{
		start = true;
	}

	public void ApplyForce()
	{
		car1.ApplyForce();
		car2.ApplyForce();
	}

	public void ResetCars()
	{
		car1.gameObject.transform.position = car1InitPosition;
		car2.gameObject.transform.position = car2InitPosition;
		car1.gameObject.transform.rotation = new Quaternion(0f, 0f, 0f, 1f);
		// The quaternion (0, 1, 0, 0) is a 180° turn about Y, so car2 faces opposite to car1.
		car2.gameObject.transform.rotation = new Quaternion(0f, 1f, 0f, 0f);
		// Both cars get the same force, so their pushes are equal in size.
		car1.force = (car2.force = initForce);
	}
}
