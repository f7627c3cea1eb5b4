/*
 * Moves the object at a constant rate in its local moveDirection while started, and shows a label
 * made of a name followed by "+" or "-".
 */
using TMPro;
using UnityEngine;

public class MoveTowards : MonoBehaviour
{
	public volatile bool chargedPositive = true;

	[SerializeField]
	private TextMeshPro emcText;

	public Vector3 moveDirection = Vector3.right;

	public float moveSpeed = 1f;

	private bool isStarted;

	private void Update()
	{
		if (isStarted)
		{
			// Translate defaults to local space, so the motion follows the object's own rotation.
			base.transform.Translate(moveDirection * moveSpeed * Time.deltaTime);
		}
	}

	public void SetCurrentText(bool emcStatus, string eName)
	{
		emcText.text = eName + (emcStatus ? "+" : "-");
	}

	public void SetStatus(bool status)
	{
		isStarted = status;
	}
}
