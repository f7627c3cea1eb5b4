/*
 * Sets a Rigidbody's X velocity from the horizontal mouse movement while the left button is held,
 * and zeroes all velocity on release.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MouseDragVelocity : MonoBehaviour
{
	private Rigidbody rb;

	public float velocityMultiplier = 10f;

	private Vector3 lastMousePosition;

	private volatile bool isDragging;

	private void Start()
	{
		rb = GetComponent<Rigidbody>();
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			lastMousePosition = Input.mousePosition;
			isDragging = true;
		}
		// Checked after the press test, so a press and release in the same frame ends dragging at
		// once.
		if (Input.GetMouseButtonUp(0))
		{
			isDragging = false;
			rb.linearVelocity = Vector3.zero;
		}
		if (isDragging)
		{
			Vector3 mousePosition = Input.mousePosition;
			float x = (mousePosition - lastMousePosition).x;
			// A 50-pixel move in one frame with multiplier 10 and deltaTime 0.02 gives 10 units/s.
			// On the press frame the delta is zero.
			float num = x * velocityMultiplier * Time.deltaTime;
			rb.linearVelocity = new Vector3(num, rb.linearVelocity.y, rb.linearVelocity.z);
			lastMousePosition = mousePosition;
		}
	}
}
