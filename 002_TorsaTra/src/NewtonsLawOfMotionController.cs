/*
 * Shows one of three panels at a time, and returns to the first one each time this object is
 * enabled.
 */
using UnityEngine;

public class NewtonsLawOfMotionController : MonoBehaviour
{
	public GameObject firstLawGO;

	public GameObject secondLawGO;

	public GameObject thirdLawGO;

	public NewtonsSecondLawController secondLawController;

	public NewtonsThirdLawController thirdLawController;

	public string firstLaw;

	public string secondLaw;

	public string thirdLaw;

	private void OnEnable()
	{
		// Re-enabling this object always resets the view to the first panel.
		EnableFirstLaw();
	}

	public void EnableFirstLaw()
	{
		secondLawGO.SetActive(value: false);
		thirdLawGO.SetActive(value: false);
		// The other two panels are turned off first and the requested one last, so only one panel
		// is active at a time.
		firstLawGO.SetActive(value: true);
	}

	public void EnableSecondLaw()
	{
		firstLawGO.SetActive(value: false);
		thirdLawGO.SetActive(value: false);
		secondLawGO.SetActive(value: true);
	}

	public void EnableThirdLaw()
	{
		firstLawGO.SetActive(value: false);
		secondLawGO.SetActive(value: false);
		thirdLawGO.SetActive(value: true);
	}
}
