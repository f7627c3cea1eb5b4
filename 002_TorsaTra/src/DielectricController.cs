using Chemistry;

using System.Collections;

using UnityEngine;

/// <summary>
/// Drives a switch-triggered charge/discharge animation: the dielectric is stretched on Y while
/// positive charges rise and negative charges sink, then everything eases back on discharge.
/// </summary>
public class DielectricController : MonoBehaviour
{
    [SerializeField] private Transform[] surfaces;           // Acts like Plate A and others
    [SerializeField] private Transform[] dielectricMaterials; // Dielectric material to scale on Y
    [SerializeField] private Transform[] positiveCharges;     // Charges to move upward
    [SerializeField] private Transform[] negativeCharges;     // Charges to move downward

    private Vector3 switchOriPosition;

    [Header("Object References")]
	  [SerializeField] private Transform switchCable;
	  [SerializeField] private Transform switchCableConnector;

    [Header("Animation Settings")]
    [SerializeField] private float animationDuration = 2f;
    [SerializeField] private float dielectricTargetScaleY = 1.5f;
    [SerializeField] private float chargeMoveOffset = 0.2f; // How far charges move from initial position

    private bool isSwitchOn = false;
    private Coroutine animationRoutine = null;

    // To store initial values to animate from and back to
    private Vector3[] initialDielectricScales;
    private Vector3[] initialPosChargePositions;
    private Vector3[] initialNegChargePositions;

    /// <summary>
    /// Initial scales and positions are captured once here, so both animations measure their
    /// targets from these rest values and repeated toggles cannot drift.
    /// </summary>
    void Start()
    {
        switchOriPosition = switchCable.position;

        // Store initial material scales
        initialDielectricScales = new Vector3[dielectricMaterials.Length];
        for (int i = 0; i < dielectricMaterials.Length; i++)
        {
            initialDielectricScales[i] = dielectricMaterials[i].localScale;
        }

        // Store initial positive charge positions
        initialPosChargePositions = new Vector3[positiveCharges.Length];
        for (int i = 0; i < positiveCharges.Length; i++)
        {
            initialPosChargePositions[i] = positiveCharges[i].localPosition;
        }

        // Store initial negative charge positions
        initialNegChargePositions = new Vector3[negativeCharges.Length];
        for (int i = 0; i < negativeCharges.Length; i++)
        {
            initialNegChargePositions[i] = negativeCharges[i].localPosition;
        }
    }

	/// <summary>
	/// Toggles the switch and returns the new state; the cable moves to the connector when turning
	/// on and back to its captured spot when turning off.
	/// </summary>
	public bool SetSwitchOnOff()
	{
		// Reads isSwitchOn before it is flipped, so the old state picks the destination.
		switchCable.position = isSwitchOn ? switchOriPosition : switchCableConnector.position;

		isSwitchOn = !isSwitchOn;

        // Every surface must carry an EmissionPingPong, since GetComponent is used without a
        // check.
        foreach (Transform s in surfaces)
	    {
            EmissionPingPong epp = s.GetComponent<EmissionPingPong>();
	        epp.enabled = true;
            epp.minIntensity = 0.5f;
            epp.maxIntensity = 2f;
            epp.speed = 0.5f;
	    }

        // Stop any running animation
        if (animationRoutine != null) StopCoroutine(animationRoutine);
        // Always animates toward the polarised state, even when this call turned the switch off;
        // only Discharge animates back to rest.
        animationRoutine = StartCoroutine(AnimateDielectricAndCharges(true));

        return isSwitchOn;
	}

	/// <summary>
	/// Zeroing intensity and speed leaves the ping-pong component enabled but flat.
	/// </summary>
	public void Discharge()
	{
        foreach (Transform s in surfaces)
        {
            EmissionPingPong epp = s.GetComponent<EmissionPingPong>();
            epp.minIntensity = 0f;
            epp.maxIntensity = 0f;
            epp.speed = 0f;
        }

        // Stop any running animation
        if (animationRoutine != null) StopCoroutine(animationRoutine);
        animationRoutine = StartCoroutine(AnimateDielectricAndCharges(false));
    }

    /// <summary>
    /// Animates dielectric scaling and charge movements.
    /// </summary>
    /// <param name="turnOn">True to apply polarization, false to reset.</param>
    private IEnumerator AnimateDielectricAndCharges(bool turnOn)
    {
        // Start values are read from the current transforms, not the rest values, so an
        // interrupted animation continues smoothly from mid-way.
        float elapsed = 0f;

        // Start and end values for the dielectric scale on Y
        float startScaleY = dielectricMaterials[0].localScale.y;
        // Only element 0 supplies the start and rest Y scale, and that one value is applied to
        // every dielectric, so they should share a rest scale.
        float endScaleY = turnOn ? dielectricTargetScaleY : initialDielectricScales[0].y;

        // Prepare positive charge target positions
        Vector3[] posStart = new Vector3[positiveCharges.Length];
        Vector3[] posEnd = new Vector3[positiveCharges.Length];
        for (int i = 0; i < positiveCharges.Length; i++)
        {
            posStart[i] = positiveCharges[i].localPosition;

			// Move up if turning on, else return to initial position
			posEnd[i] = turnOn ? initialPosChargePositions[i] + Vector3.up * chargeMoveOffset : initialPosChargePositions[i];
        }

        // Prepare negative charge target positions
        Vector3[] negStart = new Vector3[negativeCharges.Length];
        Vector3[] negEnd = new Vector3[negativeCharges.Length];
        for (int i = 0; i < negativeCharges.Length; i++)
        {
            negStart[i] = negativeCharges[i].localPosition;

			// Move down if turning on, else return to initial position
			negEnd[i] = turnOn ? initialNegChargePositions[i] + Vector3.down * chargeMoveOffset : initialNegChargePositions[i];
        }

        while (elapsed < animationDuration)
        {
            // t stays below 1 inside the loop; with animationDuration 2 and a 0.5 s frame, t steps
            // 0, 0.25, 0.5, 0.75, then the snap below sets the end values.
            float t = elapsed / animationDuration;

            // Scale dielectric material(s) on Y axis
            float scaleY = Mathf.Lerp(startScaleY, endScaleY, t);
            foreach (Transform dielectric in dielectricMaterials)
            {
                Vector3 s = dielectric.localScale;
                s.y = scaleY;
                dielectric.localScale = s;
            }

            // Lerp positive charges positions
            for (int i = 0; i < positiveCharges.Length; i++)
            {
                positiveCharges[i].localPosition = Vector3.Lerp(posStart[i], posEnd[i], t);
            }

            // Lerp negative charges positions
            for (int i = 0; i < negativeCharges.Length; i++)
            {
                negativeCharges[i].localPosition = Vector3.Lerp(negStart[i], negEnd[i], t);
            }

            // Time is added after the frame is drawn, so the first frame always shows t = 0.
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Final snap to target values to avoid float precision issues
        foreach (Transform dielectric in dielectricMaterials)
        {
            Vector3 s = dielectric.localScale;
            s.y = endScaleY;
            dielectric.localScale = s;
        }

        for (int i = 0; i < positiveCharges.Length; i++)
        {
            positiveCharges[i].localPosition = posEnd[i];
        }

        for (int i = 0; i < negativeCharges.Length; i++)
        {
            negativeCharges[i].localPosition = negEnd[i];
        }
    }
}
