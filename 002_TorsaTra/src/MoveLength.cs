/*
 * Lets the object be dragged along X with the mouse, within [minLengthX, maxLengthX], and reports
 * each new X.
 */
using System;
using UnityEngine;

public class MoveLength : MonoBehaviour
{
	private Camera mainCamera;

	public float minLengthX;

	public float maxLengthX;

	public event Action<float> OnXPositionChange;

	private void Start()
	{
		mainCamera = Camera.main;
	}

	private void OnMouseDrag()
	{
		Vector3 position = Input.mousePosition;
		// Uses the object's depth from the camera, so the converted point lies at the object's
		// distance rather than at the camera.
		position.z = mainCamera.WorldToScreenPoint(base.transform.position).z;
		position = mainCamera.ScreenToWorldPoint(position);
		base.transform.position = new Vector3(Mathf.Clamp(position.x, minLengthX, maxLengthX), base.transform.position.y, base.transform.position.z);
		// Reports the clamped position, not the raw mouse X.
		this.OnXPositionChange?.Invoke(base.transform.position.x);
	}
}
