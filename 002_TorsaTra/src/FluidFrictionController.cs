using UnityEngine;

public class FluidFrictionController : MonoBehaviour
{
    [SerializeField]
	private Transform boat;

    private Vector3 initialBoatPosition;

    void Start()
    {
        // Store the initial position of the boat at the start of the simulation
        initialBoatPosition = boat.position;
    }

	public void ResetBoatPosition()
	{
		boat.position = initialBoatPosition;
	}
}
