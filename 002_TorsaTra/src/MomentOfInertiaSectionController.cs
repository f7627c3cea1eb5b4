/*
 * Switches among nine panels so that one is shown at a time. Each ShowMoiN call deactivates the
 * other eight GameObjects and then activates panel N. Activating an inactive object makes Unity
 * run OnEnable on its enabled components. The MomentOfInertia controllers use that moment to
 * subscribe to their scalers. The controller and definition fields pair one of each with each
 * panel by number.
 */
using UnityEngine;

public class MomentOfInertiaSectionController : MonoBehaviour
{
	/// <summary>
	/// Panel roots; each must be assigned, because a Show call that reaches a missing one throws
	/// and skips the calls after it.
	/// </summary>
	public GameObject moi1GO;

	public GameObject moi2GO;

	public GameObject moi3GO;

	public GameObject moi4GO;

	public GameObject moi5GO;

	public GameObject moi6GO;

	public GameObject moi7GO;

	public GameObject moi8GO;

	public GameObject moi9GO;

	/// <summary>
	/// One controller per panel, matched by the number in the name.
	/// </summary>
	public MomentOfInertia1Controller momentOfInertia1Controller;

	public MomentOfInertia2Controller momentOfInertia2Controller;

	public MomentOfInertia3Controller momentOfInertia3Controller;

	public MomentOfInertia4Controller momentOfInertia4Controller;

	public MomentOfInertia5Controller momentOfInertia5Controller;

	public MomentOfInertia6Controller momentOfInertia6Controller;

	public MomentOfInertia7Controller momentOfInertia7Controller;

	public MomentOfInertia8Controller momentOfInertia8Controller;

	public MomentOfInertia9Controller momentOfInertia9Controller;

	/// <summary>
	/// One text per panel, matched by number; this class only holds it.
	/// </summary>
	public string moi1Definition;

	public string moi2Definition;

	public string moi3Definition;

	public string moi4Definition;

	public string moi5Definition;

	public string moi6Definition;

	public string moi7Definition;

	public string moi8Definition;

	public string moi9Definition;

	/// <summary>
	/// The chosen panel is switched on last, after all the others are off. If the nine fields
	/// reference distinct objects, exactly one panel is active on return.
	/// </summary>
	public void ShowMoi1()
	{
		moi8GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi1GO.SetActive(value: true);
	}

	/// <summary>
	/// The order in which the other panels are turned off differs from method to method; each
	/// method still ends with only its own panel switched on.
	/// </summary>
	public void ShowMoi2()
	{
		moi8GO.SetActive(value: false);
		moi1GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi2GO.SetActive(value: true);
	}

	/// <summary>
	/// Same pattern: clear the other eight, then show panel 3.
	/// </summary>
	public void ShowMoi3()
	{
		moi1GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi8GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi3GO.SetActive(value: true);
	}

	/// <summary>
	/// Same pattern for panel 4; panel 8 is turned off before panel 5 here.
	/// </summary>
	public void ShowMoi4()
	{
		moi1GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi8GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi4GO.SetActive(value: true);
	}

	/// <summary>
	/// Same pattern for panel 5.
	/// </summary>
	public void ShowMoi5()
	{
		moi1GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi8GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi5GO.SetActive(value: true);
	}

	/// <summary>
	/// Same pattern for panel 6.
	/// </summary>
	public void ShowMoi6()
	{
		moi1GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi8GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi6GO.SetActive(value: true);
	}

	/// <summary>
	/// Same pattern for panel 7.
	/// </summary>
	public void ShowMoi7()
	{
		moi1GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi8GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi7GO.SetActive(value: true);
	}

	/// <summary>
	/// Same pattern for panel 8; its own field is the one left out of the list.
	/// </summary>
	public void ShowMoi8()
	{
		moi1GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi9GO.SetActive(value: false);
		moi8GO.SetActive(value: true);
	}

	/// <summary>
	/// Same pattern for panel 9, which is activated after all eight others are cleared.
	/// </summary>
	public void ShowMoi9()
	{
		moi1GO.SetActive(value: false);
		moi2GO.SetActive(value: false);
		moi3GO.SetActive(value: false);
		moi4GO.SetActive(value: false);
		moi5GO.SetActive(value: false);
		moi6GO.SetActive(value: false);
		moi7GO.SetActive(value: false);
		moi8GO.SetActive(value: false);
		moi9GO.SetActive(value: true);
	}
}
