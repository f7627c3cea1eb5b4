/*
 * Runs a chapter of interactive physics sections and wires each section's UI to its scene
 * controller. A section index arrives from the chapter manager's onSectionChanged event or from
 * start-up. SetASection maps it through sectionNames to one of ten ConfigSection methods. Each of
 * those sets the camera, awaits loading a layout from the Ch4 folder, then connects that layout's
 * buttons, sliders and fields to the controller found on the matching contentSections entry. The
 * wiring uses closures over local UI elements and local values. The text on a start button
 * ("Start", "Stop", "Pause", "Resume") doubles as the state that decides what its next click does.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Script.Audio;
using UnityEngine;
using UnityEngine.UIElements;

public class PhysHscPart1Ch4UIDocManager : ChapterUIDocManagerParent
{
	/// <summary>
	/// Folder prefix joined to every layout name; for example FILE_PATH + "PhysPart1Ch4Torque"
	/// gives "Ch4/PhysPart1Ch4Torque".
	/// </summary>
	private const string FILE_PATH = "Ch4/";

	/// <summary>
	/// Chooses the start-up path in Start. When true, a coroutine waits one frame and opens the
	/// manager's initial section. When false, section index 0 is configured directly.
	/// </summary>
	[SerializeField] private bool useUGUI = true;

	/// <summary>
	/// Each controller field is assigned only inside its section's Enable method, from
	/// contentSections[n - 1] for section n, so it stays null until that section has been
	/// configured at least once.
	/// </summary>
	private FundamentalForcesController fundamentalForcesController;
	private NewtonsLawOfMotionController newtonsLawOfMotionController;
	private ConservationOfMomentumController conservationOfMomentumController;
	private RotationalMotionController rotationalMotionController;
	private MomentOfInertiaSectionController momentOfInertiaSectionController;
	private AngularMomentumController angularMomentumController;
	private TorqueSectionController torqueSectionController;
	private CentripetalAndCentrifugalForceController centripetalAndCentrifugalForceController;
	private CollisionController collisionController;
	private FrictionController frictionController;

	private bool isStartButtonSubscribed = false;
	private bool isResetButtonSubscribed = false;

	/// <summary>
	/// Source of section-change events. It must be resolved before OnEnable, because OnEnable
	/// subscribes to it with no null check.
	/// </summary>
	[SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;

	private void Awake()
	{
		// Find PhysSSCHSCChapterManager if it's not assigned
		if (PhysSSCHSCChapterManager == null)
		{
			// Awake runs before OnEnable, so this fallback lookup on the same GameObject is done
			// before the subscription in OnEnable uses the reference.
			PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
		}
	}

	/// <summary>
	/// Paired with OnDisable, so the handler is attached only while this component is enabled.
	/// </summary>
	private void OnEnable()
	{
		// Subscribe to onSectionChanged event
		PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
	}

	/// <summary>
	/// Forwards the index through SetASection_ByIndex, so out-of-range indices from the manager are
	/// ignored rather than thrown on.
	/// </summary>
	private void OnSectionChanged(int sectionIndex)
	{
		SetASection_ByIndex(sectionIndex);
	}

	/// <summary>
	/// Picks one of two start-up paths. Both call InitAChapter before configuring any section.
	/// </summary>
	protected void Start()
	{
		if (useUGUI)
		{
			StartCoroutine(Start_UGUI());
		}
		else
		{
			Start_UIToolkit();
		}
	}

	/// <summary>
	/// Configures section 1 straight from index 0, without the sectionNames lookup that
	/// SetASection_ByIndex performs, and reports page 0.
	/// </summary>
	private void Start_UIToolkit()
	{
		InitAChapter();
		ConfigSection1(0);
		_pdfDynamicSetup?.UpdatePageInfo(0);
	}

	/// <summary>
	/// Start-up path that uses the manager's initial index rather than always 0.
	/// </summary>
	private IEnumerator Start_UGUI()
	{
		// Waits one frame before initializing, so the chapter is set up only after the first frame
		// has passed.
		yield return null;
		InitAChapter();
		SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
		// Stops every coroutine running on this component, this one included, once the initial
		// section has been chosen.
		this.StopAllCoroutines();
	}

	/// <summary>
	/// Rejects indices outside sectionNames. With ten names, index 10 or -1 returns without doing
	/// anything; index 9 opens the tenth section.
	/// </summary>
	private void SetASection_ByIndex(int buttonIndex)
	{
		if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
		{
			return;
		}
		SetASection(sectionNames[buttonIndex]);
	}

	private void OnDisable()
	{
		// Unsubscribe from the event when the script is disabled
		PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
	}

	/// <summary>
	/// Turns a section name back into its position in sectionNames and dispatches on it. An unknown
	/// name gives -1: nothing is configured, but -1 is still passed to UpdatePageInfo. The Config
	/// methods are async and not awaited here, so UpdatePageInfo runs as soon as the chosen method
	/// reaches its first await on the layout load.
	/// </summary>
	protected override void SetASection(string buttonName)
	{
		int buttonIndex = sectionNames.IndexOf(buttonName);
		switch (buttonIndex)
		{
			case 0:
				ConfigSection1(buttonIndex);
				break;
			case 1:
				ConfigSection2(buttonIndex);
				break;
			case 2:
				ConfigSection3(buttonIndex);
				break;
			case 3:
				ConfigSection4(buttonIndex);
				break;
			case 4:
				ConfigSection5(buttonIndex);
				break;
			case 5:
				ConfigSection6(buttonIndex);
				break;
			case 6:
				ConfigSection7(buttonIndex);
				break;
			case 7:
				ConfigSection8(buttonIndex);
				break;
			case 8:
				ConfigSection9(buttonIndex);
				break;
			case 9:
				ConfigSection10(buttonIndex);
				break;
			default:
				break;
		}
		_pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
	}

	/// <summary>
	/// All ConfigSection methods share one order: camera first, then the awaited layout load, then
	/// SetSectionContents, then the Enable method. The Enable methods query root and
	/// contentSections, so they run only after the load has finished.
	/// </summary>
	async Task ConfigSection7(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4Torque");

		SetSectionContents(buttonIndex);
		EnableSection7UI();
	}

	/// <summary>
	/// Torque section: each of the two buttons toggles the shared definition label, fills it with
	/// that topic's text and tells the controller which demo to show.
	/// </summary>
	void EnableSection7UI()
	{
		torqueSectionController = contentSections[6].GetComponent<TorqueSectionController>();

		var definitionLabel = root.Q<Label>("definitionLabel");
		var torqueButton = root.Q<Button>("torqueButton");
		var coupleButton = root.Q<Button>("coupleButton");
		
		torqueButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = torqueSectionController.torqueDefinition;
			torqueSectionController.ShowTorque();
		};
		coupleButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = torqueSectionController.coupleDefinition;
			torqueSectionController.ShowCouple();
		};
	}

	async Task ConfigSection10(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4Friction");

		SetSectionContents(buttonIndex);
		EnableSection10UI();
	}

	/// <summary>
	/// Friction section: four buttons each pick one friction demo, and a single reset button acts
	/// on whichever demo the controller reports as current.
	/// </summary>
	void EnableSection10UI()
	{
		frictionController = contentSections[9].GetComponent<FrictionController>();

		var definitionLabel = root.Q<Label>("definitionLabel");
		var startButton = root.Q<Button>("startCarButton");
		var resetButton = root.Q<Button>("resetButton");
		var staticFrictionButton = root.Q<Button>("staticFrictionButton");
		var slidingFrictionButton = root.Q<Button>("slidingFrictionButton");
		var rollingFrictionButton = root.Q<Button>("rollingFrictionButton");
		var fluidFrictionButton = root.Q<Button>("fluidFrictionButton");

		// Reset starts hidden and is shown only by the sliding, rolling and fluid buttons. Static
		// friction hides it, which matches the reset switch below, where STATIC does nothing.
		resetButton.style.visibility = Visibility.Hidden;

		// The ocean ambience is turned off on entry. Only the fluid friction button turns it on,
		// and every other friction button turns it off again.
		AudioManager.Instance.AmbientBGMSet(SoundType.Ocean, false);


		staticFrictionButton.clicked += () =>
		{
			startButton.style.visibility = Visibility.Hidden;
			resetButton.style.visibility = Visibility.Hidden;
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = frictionController.staticFrictionDefinition;
			frictionController.ShowStaticFriction();
			AudioManager.Instance.AmbientBGMSet(SoundType.Ocean, false);
		};
		slidingFrictionButton.clicked += () =>
		{
			resetButton.style.visibility = Visibility.Visible;
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = frictionController.slidingFrictionDefinition;
			frictionController.ShowSlidingFriction();
			AudioManager.Instance.AmbientBGMSet(SoundType.Ocean, false);
		};
		rollingFrictionButton.clicked += () =>
		{
			resetButton.style.visibility = Visibility.Visible;
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = frictionController.rollingFrictionDefinition;
			frictionController.ShowRollingFriction();
			AudioManager.Instance.AmbientBGMSet(SoundType.Ocean, false);
		};
		fluidFrictionButton.clicked += () =>
		{
			resetButton.style.visibility = Visibility.Visible;
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = frictionController.fluidFrictionDefinition;
			frictionController.ShowFluidFriction();
			AudioManager.Instance.AmbientBGMSet(SoundType.Ocean, true);
		};
		// The switch reads the controller's currentState at click time. If the user has switched
		// demos, reset acts on the newly shown one, e.g. FLUID resets the boat position.
		resetButton.clicked += () =>
		{
			switch (frictionController.currentState)
			{
				case FrictionController.State.STATIC:
					break;
				case FrictionController.State.SLIDING:
					frictionController.SlidingFrictionController.ResetStaticFrictionObjPosition();
					break;
				case FrictionController.State.ROLLING:
					frictionController.RollingFrictionController.ResetTrollyPosition();
					break;
				case FrictionController.State.FLUID:
					frictionController.FluidFrictionController.ResetBoatPosition();
					break;
			}
		};
	}

	async Task ConfigSection9(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4Collision");

		SetSectionContents(buttonIndex);
		EnableSection9UI();
	}

	/// <summary>
	/// Collision section: the start button runs the timeline through a label-driven cycle, and two
	/// buttons show definitions.
	/// </summary>
	void EnableSection9UI()
	{
		collisionController = contentSections[8].GetComponent<CollisionController>();

		var definitionLabel = root.Q<Label>("definitionLabel");
		var startButton = root.Q<Button>("startCarButton");
		var resetButton = root.Q<Button>("resetButton");
		var impulsiveForceButton = root.Q<Button>("impulsiveForceButton");
		var impulseOfForceButton = root.Q<Button>("impulseOfForceButton");


        // The label sets the next action: "Start" starts the timeline and becomes "Pause"; "Pause"
        // pauses and becomes "Resume"; "Resume" resumes and goes back to "Pause". Any other text
        // does nothing.
        startButton.clicked += () =>
		{
			if (startButton.text == "Start")
            {
				collisionController.StartTimeline();
				startButton.text = "Pause";

			}else if (startButton.text == "Pause")
            {
				collisionController.PauseTimeline();
				startButton.text = "Resume";
			}
			else if (startButton.text == "Resume")
			{
				collisionController.ResumeTimeline();
				startButton.text = "Pause";
			}
		};

		// Puts the label back to "Start" before resetting the timeline, so the next click starts
		// the timeline from the beginning.
		resetButton.clicked += () =>
		{
			startButton.text = "Start";
			collisionController.ResetTimeline();		
		};
		
		impulsiveForceButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = collisionController.impulsiveForceDefinition;
		};

		impulseOfForceButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = collisionController.impulseOfForceDefinition;
		};
	}

	async Task ConfigSection8(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4CentripetalAndCentrifugalForce");

		SetSectionContents(buttonIndex);
		EnableSection8UI();
	}

	/// <summary>
	/// Centripetal/centrifugal section. The element named vSlider drives the circle radius and the
	/// element named ySlider drives the velocity. The start button toggles between "Start" and
	/// "Stop".
	/// </summary>
	void EnableSection8UI()
	{
		centripetalAndCentrifugalForceController = contentSections[7].GetComponent<CentripetalAndCentrifugalForceController>();

		var definitionLabel = root.Q<Label>("definitionLabel");
		var centripetalForceButton = root.Q<Button>("centripetalForceButton");
		var centrifugalForceButton = root.Q<Button>("centrifugalForceButton");
		var startButton = root.Q<Button>("startCarButton");
		var resetButton = root.Q<Button>("resetButton");
		var radiusSlider = root.Q<Slider>("vSlider");
		var velocitySlider = root.Q<Slider>("ySlider");

        // Each slider change is forwarded straight to the controller. Nothing is sent until the
        // user first moves a slider.
        radiusSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            var radius = evt.newValue;
            centripetalAndCentrifugalForceController.SetCircleRadius(radius, 0f);
        });

        velocitySlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var velocity = evt.newValue;
			centripetalAndCentrifugalForceController.SetVelocity(velocity);
		});

		startButton.clicked += () =>
		{
			if (startButton.text == "Start")
            {
				centripetalAndCentrifugalForceController.StartSimulation();
				startButton.text = "Stop";
            }
			else if (startButton.text == "Stop")
            {
				centripetalAndCentrifugalForceController.StopSimulation();
				startButton.text = "Start";
			}
		};

		resetButton.clicked += () =>
		{
			centripetalAndCentrifugalForceController.ResetSimulation();
		};
		centripetalForceButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = centripetalAndCentrifugalForceController.centripetalForceDefinition;
		};

		centrifugalForceButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = centripetalAndCentrifugalForceController.centrifugalForceDefinition;
		};
	}

	async Task ConfigSection6(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4AngularMomentum");

		SetSectionContents(buttonIndex);
		EnableSection6UI();
	}

	/// <summary>
	/// Angular momentum section: four sliders set the cylinder's and the person's radius and mass,
	/// and the controller reports results back through OnAngularMomentumChange into two labels.
	/// </summary>
	void EnableSection6UI()
	{
		angularMomentumController = contentSections[5].GetComponent<AngularMomentumController>();

		var definitionLabel = root.Q<Label>("definitionLabel");
		var definitionButton = root.Q<Button>("definitionButton");
		var startButton = root.Q<Button>("startButton");
		var resetButton = root.Q<Button>("resetButton");

		var radiusOfCylinderSlider = root.Q<Slider>("radiusOfCylinderSlider");
		var radiusOfPersonSlider = root.Q<Slider>("radiusOfPersonSlider");
		var massOfPersonSlider = root.Q<Slider>("massOfPersonSlider");
		var massOfCylinderSlider = root.Q<Slider>("massOfCylinderSlider");
		var wValue = root.Q<Label>("wValue");
		var fValue = root.Q<Label>("fValue");
		
		radiusOfCylinderSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			// Caps the person's radius slider at the cylinder's radius. For example, a cylinder
			// radius of 3 limits the person slider's maximum to 3.
			radiusOfPersonSlider.highValue = newValue;
			angularMomentumController.SetCylinderRadius(newValue);
		});
		radiusOfPersonSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			angularMomentumController.SetObjectPathRadius(newValue);
		});

		massOfCylinderSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			angularMomentumController.SetCylinderMass(newValue);
		});
		massOfPersonSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			angularMomentumController.SetObjectMass(newValue);
		});

		// Results are shown to two decimals; for example w = 3.14159 displays as "3.14".
		angularMomentumController.OnAngularMomentumChange += (w, f) =>
		{
			wValue.text = string.Format("{0:F2}", w);
			fValue.text = string.Format("{0:F2}", f);
		};

		startButton.clicked += () =>
		{
			if (startButton.text == "Start")
            {
				angularMomentumController.StartSimulation();
				startButton.text = "Stop";
            }
			else if (startButton.text == "Stop")
            {
				angularMomentumController.StopSimulation();
				startButton.text = "Start";
			}
		};

		definitionButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = angularMomentumController.amDef;
		};

		resetButton.clicked += () =>
		{
			angularMomentumController.ResetAngularMomentumObjects();
		};
		// Pushes the person slider's starting value once, because the change callback above fires
		// only when the value changes.
		angularMomentumController.SetObjectPathRadius(radiusOfPersonSlider.value);
	}

	async Task ConfigSection5(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4MomentOfInertia");

		SetSectionContents(buttonIndex);
		EnableSection5UI();
	}

	/// <summary>
	/// Moment-of-inertia section: nine buttons follow one pattern. Each toggles the definition,
	/// sets that shape's text, shows the shape and hands its IMomentOfInertia controller to
	/// SetControls.
	/// </summary>
	void EnableSection5UI()
	{
		momentOfInertiaSectionController = contentSections[4].GetComponent<MomentOfInertiaSectionController>();

		var moi1Button = root.Q<Button>("moi1Button");
		var moi2Button = root.Q<Button>("moi2Button");
		var moi3Button = root.Q<Button>("moi3Button");
		var moi4Button = root.Q<Button>("moi4Button");
		var moi5Button = root.Q<Button>("moi5Button");
		var moi6Button = root.Q<Button>("moi6Button");
		var moi7Button = root.Q<Button>("moi7Button");
		var moi8Button = root.Q<Button>("moi8Button");
		var moi9Button = root.Q<Button>("moi9Button");
		var definitionLabel = root.Q<Label>("definitionLabel");

		// The label is made visible on entry, and the first shape's controls and definition are
		// applied below. The section therefore opens already showing shape 1 before any button is
		// pressed.
		definitionLabel.style.visibility = Visibility.Visible;
		moi1Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi1Definition;
			momentOfInertiaSectionController.ShowMoi1();
			SetControls(momentOfInertiaSectionController.momentOfInertia1Controller);
		};

		moi2Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi2Definition;
			momentOfInertiaSectionController.ShowMoi2();
			SetControls(momentOfInertiaSectionController.momentOfInertia2Controller);
		};

		moi3Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi3Definition;
			momentOfInertiaSectionController.ShowMoi3();
			SetControls(momentOfInertiaSectionController.momentOfInertia3Controller);
		};

		moi4Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi4Definition;
			momentOfInertiaSectionController.ShowMoi4();
			SetControls(momentOfInertiaSectionController.momentOfInertia4Controller);
		};

		moi5Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi5Definition;
			momentOfInertiaSectionController.ShowMoi5();
			SetControls(momentOfInertiaSectionController.momentOfInertia5Controller);
		};

		moi6Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi6Definition;
			momentOfInertiaSectionController.ShowMoi6();
			SetControls(momentOfInertiaSectionController.momentOfInertia6Controller);
		};

		moi7Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi7Definition;
			momentOfInertiaSectionController.ShowMoi7();
			SetControls(momentOfInertiaSectionController.momentOfInertia7Controller);
		};

		moi8Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi8Definition;
			momentOfInertiaSectionController.ShowMoi8();
			SetControls(momentOfInertiaSectionController.momentOfInertia8Controller);
		};

		moi9Button.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = momentOfInertiaSectionController.moi9Definition;
			momentOfInertiaSectionController.ShowMoi9();
			SetControls(momentOfInertiaSectionController.momentOfInertia9Controller);
		};
		SetControls(momentOfInertiaSectionController.momentOfInertia1Controller);
		definitionLabel.text = momentOfInertiaSectionController.moi1Definition;
	}

	/// <summary>
	/// Connects the shared "m1Value" mass field to the given shape. A new mass is set on the shape,
	/// and then its radius of gyration is recomputed from the shape itself. OnRValueChange feeds
	/// the shape's new values back into SetI and SetROG. The field lookup assumes the loaded layout
	/// contains a FloatField named "m1Value".
	/// </summary>
	void SetControls(IMomentOfInertia moi)
	{
		var massField = root.Q<FloatField>("m1Value");
		massField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            var newValue = evt.newValue;
			if (moi != null)
            {
				moi.SetM(newValue);
				moi.SetROG(moi.GetRadiusOfGyration());
			}
		});

		// Precondition: moi must be non-null here. Unlike the field callback above, this line
		// dereferences it without a check.
		moi.OnRValueChange += (m, r) =>
        {
			moi.SetI(m);
			moi.SetROG(r);
		};
	}

	async Task ConfigSection3(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4ConservationOfMomentum");

		SetSectionContents(buttonIndex);
		EnableSection3UI();
	}

	/// <summary>
	/// Conservation-of-momentum section: four float fields feed the masses m1, m2 and velocities
	/// u1, u2 to the controller, and the start button drives a pause flag.
	/// </summary>
	void EnableSection3UI()
	{
		conservationOfMomentumController = contentSections[2].GetComponent<ConservationOfMomentumController>();

		var definitionButton = root.Q<Button>("definitionButton");
		var startButton = root.Q<Button>("startButton");
		var resetButton = root.Q<Button>("resetButton");
		var definitionLabel = root.Q<Label>("definitionLabel");
		var m1Value = root.Q<FloatField>("m1Value");
		var m2Value = root.Q<FloatField>("m2Value");
		var u1Value = root.Q<FloatField>("u1Value");
		var u2Value = root.Q<FloatField>("u2Value");

		definitionButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = conservationOfMomentumController.definition;
		};
		m1Value.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			conservationOfMomentumController.SetM1(newValue);
		});

		m2Value.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			conservationOfMomentumController.SetM2(newValue);
		});

		u1Value.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			conservationOfMomentumController.SetU1(newValue);
		});

		u2Value.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			conservationOfMomentumController.SetU2(newValue);
		});

		// The first "Start" calls Init and marks the controller as started. A later "Start" only
		// clears pause. "Stop" sets pause. Trace: Start (Init) → Stop (pause) → Start (unpause
		// without re-running Init).
		startButton.clicked += () =>
		{
			if (startButton.text == "Start" && !conservationOfMomentumController.started)
			{
				conservationOfMomentumController.Init();
				conservationOfMomentumController.started = true;
				startButton.text = "Stop";
			}
			else if (startButton.text == "Start")
			{
				startButton.text = "Stop";
				conservationOfMomentumController.pause = false;
			}
			else if (startButton.text == "Stop")
            {
				startButton.text = "Start";
				conservationOfMomentumController.pause = true;
			}
		};

		// Restores the defaults m1 = m2 = 10, u1 = 4 and u2 = 2. Assigning .value raises a
		// ChangeEvent when the value differs, so the field callbacks above forward these defaults
		// to the controller.
		resetButton.clicked += () =>
		{
			startButton.text = "Start";
			conservationOfMomentumController.ResetSimulation();
			m1Value.value = m2Value.value = 10f;
			u1Value.value = 4f;
			u2Value.value = 2f;

		};
	}

	/// <summary>
	/// Angular velocity layout for section 4. It switches to the angular acceleration layout
	/// through that layout's button, and the angular acceleration layout switches back.
	/// </summary>
	async Task ConfigSection4(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "ContentsAreaRootCh3Sec10ForCh4");

		SetSectionContents(buttonIndex);
		EnableSection4UI();
	}

	/// <summary>
	/// Second layout for section 4. Unlike the other Config methods it does not call
	/// SetSectionContents; its Enable method reuses contentSections[3] from section 4.
	/// </summary>
	async Task ConfigSection4_2(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "ContentsAreaRootCh3Sec11ForCh4");

		EnableSection4_2UI();
	}

	/// <summary>
	/// Angular acceleration variant: the same radius/velocity sliders and Start/Stop toggle as
	/// EnableSection4UI, plus three event-driven labels for a, alpha and a = r·alpha.
	/// </summary>
	void EnableSection4_2UI()
	{
		// Two-decimal equation templates. For example, sRThetaFormula with (12.5, 5, 2.5) gives
		// "12.50 = 5.00 x 2.50", and wFormula with (2, 6, 3) gives "2.00 = 6.00 / 3.00".
		string sRThetaFormula = "{0:0.00} = {1:0.00} x {2:0.00}";
		string wFormula = "{0:0.00} = {1:0.00} / {2:0.00}";

		rotationalMotionController = contentSections[3].GetComponent<RotationalMotionController>();
		// Switches the shared rotational controller to angular-acceleration mode before any of its
		// angularAccelerationController events are subscribed below.
		rotationalMotionController.EnableAngularAcceleration();

		var rSlider = root.Q<Slider>("vSlider");
		var vSlider = root.Q<Slider>("ySlider");

		var startButton = root.Q<Button>("startCarButton");
		var resetButton = root.Q<Button>("resetButton");
		var sRThetaResult = root.Q<Label>("vLabel");
		var tValue = root.Q<Label>("yLabel");
		var t_Label = root.Q<Label>("tLabel2");

		var aResult = root.Q<Label>("tLabel4");
		var alphaResult = root.Q<Label>("tLabel6");
		var aRAlphaResult = root.Q<Label>("tLabel8");

		var definitionLabel = root.Q<Label>("definitionLabel");
		// Radians
		float sValue = 0f;
		// Magnitude
		float rValue = rSlider.value;
		// Radians
		float thetaValue = 0f;

		// Only rValue is updated by this callback. sValue and thetaValue stay 0, so with r = 10
		// the label reads "0.00 = 10.00 x 0.00" until the controller raises OnUpdateS.
		rSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{	
			rValue = evt.newValue;
			rotationalMotionController.angularAccelerationController.SetCircleRadius(rValue, thetaValue);
			sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
		});
		vSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			rotationalMotionController.angularAccelerationController.SetVelocity(newValue);
		});

		// Any label other than "Start" counts as running, so a click stops the simulation and
		// restores "Start".
		startButton.clicked += () =>
		{
			if(startButton.text == "Start")
            {
				rotationalMotionController.angularAccelerationController.StartSimulation();
				startButton.text = "Stop";
            }
			else
            {
				rotationalMotionController.angularAccelerationController.StopSimulation();
				startButton.text = "Start";
			}
		};

		// Restores the slider defaults r = 10 and v = 1, returns the label to "Start" and resets
		// the simulation.
		resetButton.clicked += () =>
		{
			rSlider.value = 10;
			vSlider.value = 1;

			startButton.text = "Start";
			rotationalMotionController.angularAccelerationController.ResetSimulation();
			sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
		};

		// The arc length is computed here from the controller's values. For example, r = 10 and
		// theta = 1.5 give "15.00 = 10.00 x 1.50".
		rotationalMotionController.angularAccelerationController.OnUpdateS += (r, theta) =>
        {
			// S = θ x r; where θ is in radians and r is the radius
			sRThetaResult.text = string.Format(sRThetaFormula, theta * r, r, theta);
		};

		// Shown with the division template, ordered as the controller's first value = second /
		// third.
		rotationalMotionController.angularAccelerationController.OnUpdateA += (a, v, t) =>
        {
			aResult.text = string.Format(wFormula, a, v, t);
		};

		rotationalMotionController.angularAccelerationController.OnUpdateAlpha += (a, v, t) =>
		{
			alphaResult.text = string.Format(wFormula, a, v, t);
		};
		// Uses the multiplication template, so (a, v, t) is shown as a = v x t.
		rotationalMotionController.angularAccelerationController.OnUpdateARAlpha += (a, v, t) =>
        {
			aRAlphaResult.text = string.Format(sRThetaFormula, a, v, t);
		};
		// Calculate the value based on the current r
		sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);

		var angularVelocityButton = root.Q<Button>("angularVelocityButton");
		var angularAccelerationButton = root.Q<Button>("angularAccelerationButton");
		// Reloads the angular velocity layout as section index 3, which replaces this layout and
		// re-runs its wiring.
		angularVelocityButton.clicked += () =>
		{
			ConfigSection4(3);
		};
		angularAccelerationButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = rotationalMotionController.angularAccelerationDefinition;
		};
	}

	/// <summary>
	/// Angular velocity variant of section 4. It mirrors EnableSection4_2UI but drives
	/// angularVelocityController and only updates the arc-length label.
	/// </summary>
	void EnableSection4UI()
	{
		string sRThetaFormula = "{0:0.00} = {1:0.00} x {2:0.00}";

		rotationalMotionController = contentSections[3].GetComponent<RotationalMotionController>();
		// Switches the shared rotational controller to angular-velocity mode before its events are
		// subscribed below.
		rotationalMotionController.EnableAngularVelocity();

		var rSlider = root.Q<Slider>("vSlider");
		var vSlider = root.Q<Slider>("ySlider");

		var startButton = root.Q<Button>("startCarButton");
		var resetButton = root.Q<Button>("resetButton");
		var sRThetaResult = root.Q<Label>("vLabel");
		var tValue = root.Q<Label>("yLabel");
		var t_Label = root.Q<Label>("tLabel2");

		var definitionLabel = root.Q<Label>("definitionLabel");

		// Radians
		float sValue = 0f;
		// Magnitude
		float rValue = rSlider.value;
		// Radians
		float thetaValue = 0f;

		// Only rValue changes in this callback; sValue and thetaValue remain 0 in the label it
		// writes.
		rSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			rValue = evt.newValue;
			rotationalMotionController.angularVelocityController.SetCircleRadius(rValue, thetaValue);
			sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
		});
		vSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			rotationalMotionController.angularVelocityController.SetVelocity(newValue);
		});

		startButton.clicked += () =>
		{
			if (startButton.text == "Start")
			{
				rotationalMotionController.angularVelocityController.StartSimulation();
				startButton.text = "Stop";
			}
			else
			{
				rotationalMotionController.angularVelocityController.StopSimulation();
				startButton.text = "Start";
			}
		};

		resetButton.clicked += () =>
		{
			rSlider.value = 10;
			vSlider.value = 1;

			startButton.text = "Start";
			rotationalMotionController.angularVelocityController.ResetSimulation();
			sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
		};

		// Live update from the controller: s = theta × r. For example, r = 4 and theta = 0.5 give
		// "2.00 = 4.00 x 0.50".
		rotationalMotionController.angularVelocityController.OnUpdateS += (r, theta) =>
		{
			// S = θ x r; where θ is in radians and r is the radius
			sRThetaResult.text = string.Format(sRThetaFormula, theta * r, r, theta);
		};
		// Calculate the value based on the current r
		sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);

		var angularVelocitytButton = root.Q<Button>("angularVelocitytButton");
		var angularAccelerationButton = root.Q<Button>("angularAccelerationButton");
		angularVelocitytButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = rotationalMotionController.angularVelocityDefinition;
		};
		// Loads the angular acceleration layout in place of this one, still as section index 3.
		angularAccelerationButton.clicked += () =>
		{
			ConfigSection4_2(3);
		};
	}

	async Task ConfigSection2(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4NewtonsLawOfMotion");

		SetSectionContents(buttonIndex);
		EnableSection2UI();
	}

	/// <summary>
	/// Newton's laws section: one start button and one reset button are shared by three laws, and
	/// each law button swaps which local handlers are attached to them.
	/// </summary>
	void EnableSection2UI()
	{
		newtonsLawOfMotionController = contentSections[1].GetComponent<NewtonsLawOfMotionController>();

		var firstLawButton = root.Q<Button>("firstLawButton");
		var secondLawButton = root.Q<Button>("secondLawButton");
		var thirdLawButton = root.Q<Button>("thirdLawButton");

		var definitionLabel = root.Q<Label>("definitionLabel");
		var startButton = root.Q<Button>("startButton");
		var resetButton = root.Q<Button>("resetButton");

		// The first law removes all four local handlers, so start and reset carry none of them
		// while the first law is shown, and it re-enables the start button.
		firstLawButton.clicked += () => 
		{ 
			startButton.style.visibility = Visibility.Visible;
			resetButton.style.visibility = Visibility.Visible;
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = newtonsLawOfMotionController.firstLaw;
			newtonsLawOfMotionController.EnableFirstLaw();
			startButton.text = "Start";
			startButton.enabledSelf = true;
			// Removing a handler that is not attached does nothing. Delegates made from the same
			// local function compare equal, so each removal detaches a copy added earlier.
			startButton.clicked -= SubscribeSecondLaw;
			startButton.clicked -= UnSubscribeSecondLaw;
			resetButton.clicked -= SubscribeResetSecondLaw;
			resetButton.clicked -= UnSubscribeResetSecondLaw;
		};

		secondLawButton.clicked += () => 
		{
			startButton.text = "Fire";
			startButton.style.visibility = Visibility.Visible;
			resetButton.style.visibility = Visibility.Visible;
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = newtonsLawOfMotionController.secondLaw;
			newtonsLawOfMotionController.EnableSecondLaw();
			startButton.clicked -= UnSubscribeSecondLaw;
			startButton.clicked -= SubscribeSecondLaw;
			// Remove-then-add keeps exactly one copy attached, however many times this law button
			// is pressed, and the paired removals detach the third-law handlers.
			startButton.clicked += SubscribeSecondLaw;
			resetButton.clicked -= UnSubscribeResetSecondLaw;
			resetButton.clicked -= SubscribeResetSecondLaw;
			resetButton.clicked += SubscribeResetSecondLaw;
		};

		thirdLawButton.clicked += () => 
		{ 
			startButton.text = "Start";
			startButton.style.visibility = Visibility.Visible;
			resetButton.style.visibility = Visibility.Visible;
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = newtonsLawOfMotionController.thirdLaw;
			newtonsLawOfMotionController.EnableThirdLaw();
			startButton.clicked -= SubscribeSecondLaw;
			startButton.clicked -= UnSubscribeSecondLaw;
			// Mirror of the second-law case: only the third-law start and reset handlers stay
			// attached.
			startButton.clicked += UnSubscribeSecondLaw;
			resetButton.clicked -= SubscribeResetSecondLaw;
			resetButton.clicked -= UnSubscribeResetSecondLaw;
			resetButton.clicked += UnSubscribeResetSecondLaw;
		};

		// Fires the second-law demo and disables start, so it can fire only once until reset
		// re-enables it.
		void SubscribeSecondLaw()
		{
			newtonsLawOfMotionController.secondLawController.Fire();
			startButton.enabledSelf = false;
		}

		void SubscribeResetSecondLaw()
        {
			startButton.enabledSelf = true;
			newtonsLawOfMotionController.secondLawController.ResetPosition();
        }

		// Applies the third-law force and disables start until the matching reset runs.
		void UnSubscribeSecondLaw()
        {
			newtonsLawOfMotionController.thirdLawController.ApplyForce();
			startButton.enabledSelf = false;
		}

		// Re-enables start and puts the third-law cars back.
		void UnSubscribeResetSecondLaw()
        {
			startButton.enabledSelf = true;
			newtonsLawOfMotionController.thirdLawController.ResetCars();
		}
	}

	async Task ConfigSection1(int buttonIndex)
	{
		SetMainCameraToPerspective();
		await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch4FundamentalForces");

		SetSectionContents(buttonIndex);
		EnableSection1UI();
	}

	/// <summary>
	/// Fundamental forces section: four buttons each show one force and switch the visibility of
	/// the input area, the info area, the button area and the two charge toggle groups to suit it.
	/// </summary>
	void EnableSection1UI()
	{
		fundamentalForcesController = contentSections[0].GetComponent<FundamentalForcesController>();

		var definitionLabel = root.Q<Label>("definitionLabel");
		var gravitationalForceButton = root.Q<Button>("gravitationalForceButton");
		var electromagneticForceButton = root.Q<Button>("electromagneticForceButton");
		var strongNuclearForceButton = root.Q<Button>("strongNuclearForceButton");
		var weakNuclearForceButton = root.Q<Button>("weakNuclearForceButton");
		var subsectionInputArea = root.Q<VisualElement>("subsectionInputArea");
		subsectionInputArea.style.visibility = Visibility.Visible;

		var section1InfoArea = root.Q<VisualElement>("section1InfoArea");
		var buttonArea = root.Q<VisualElement>("buttonArea");

		var q1ToggleButtonGroup = root.Q<ToggleButtonGroup>("q1ButtonGroup");
		var q2ToggleButtonGroup = root.Q<ToggleButtonGroup>("q2ButtonGroup");
		// The charge toggle groups stay hidden until the electromagnetic button shows them.
		q1ToggleButtonGroup.style.visibility = Visibility.Hidden;
		q2ToggleButtonGroup.style.visibility = Visibility.Hidden;

		// Gravity shows the input area with the mass, distance and force fields and hides the
		// charge toggles and button area. Each click re-runs ConfigGravitationForceUI.
		gravitationalForceButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = fundamentalForcesController.gravitationalForceDefinition;
			buttonArea.style.visibility = Visibility.Hidden;
			section1InfoArea.style.visibility = Visibility.Hidden;
			fundamentalForcesController.ShowGravitationalForce();
			subsectionInputArea.style.visibility = Visibility.Visible;

			q1ToggleButtonGroup.style.visibility = Visibility.Hidden;
			q2ToggleButtonGroup.style.visibility = Visibility.Hidden;

			ConfigGravitationForceUI();
		};
		
		// Electromagnetic shows the info area and hides the input area. The charge toggles are
		// made visible inside ConfigElectromagneticForceUI.
		electromagneticForceButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = fundamentalForcesController.electromagneticForceDefinition;
			buttonArea.style.visibility = Visibility.Hidden;
			subsectionInputArea.style.visibility = Visibility.Hidden;
			fundamentalForcesController.ShowElectromagneticForce();
			section1InfoArea.style.visibility = Visibility.Visible;
			// InputArea fields
			ConfigElectromagneticForceUI(q1ToggleButtonGroup, q2ToggleButtonGroup);
		};

		strongNuclearForceButton.clicked += () =>
		{
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = fundamentalForcesController.strongNuclearForceDefinition;
			buttonArea.style.visibility = Visibility.Hidden;
			subsectionInputArea.style.visibility = Visibility.Hidden;
			section1InfoArea.style.visibility = Visibility.Hidden;
			q1ToggleButtonGroup.style.visibility = Visibility.Hidden;
			q2ToggleButtonGroup.style.visibility = Visibility.Hidden;
			fundamentalForcesController.ShowStrongNuclearForce();

		};

		// Weak nuclear is the only force that shows the button area, where the start and reset
		// buttons drive its animation.
		weakNuclearForceButton.clicked += () =>
        {
			ShowHideDefinition(definitionLabel);
			definitionLabel.text = fundamentalForcesController.weakNuclearForceDefinition;
			buttonArea.style.visibility = Visibility.Visible;
			subsectionInputArea.style.visibility = Visibility.Hidden;
			section1InfoArea.style.visibility = Visibility.Hidden;
			q1ToggleButtonGroup.style.visibility = Visibility.Hidden;
			q2ToggleButtonGroup.style.visibility = Visibility.Hidden;
			fundamentalForcesController.ShowWeakNuclearForce();
			ConfigWeakNuclearForceUI();
		};
	}

	/// <summary>
	/// Connects the start and reset buttons to the weak nuclear animation's play and reset calls.
	/// </summary>
	private void ConfigWeakNuclearForceUI()
    {
		var startButton = root.Q<Button>("startButton");
		var resetButton = root.Q<Button>("resetButton");

		startButton.clicked += () =>
        {
			fundamentalForcesController.weakNuclearForceController.PlayAnimation();
		};
		resetButton.clicked += () =>
        {
			fundamentalForcesController.weakNuclearForceController.ResetAnimation();
		};
    }

	/// <summary>
	/// Holds the last electromagnetic start handler, so the next setup can detach it before
	/// attaching a new one. This keeps a single such handler on the start button.
	/// </summary>
	System.Action electromagneticStartHandler;

	private void ConfigElectromagneticForceUI(ToggleButtonGroup q1ToggleButtonGroup, ToggleButtonGroup q2ToggleButtonGroup)
    {
		var electromagneticForceController = (ElectromagneticForceController)fundamentalForcesController.gameObject.GetComponentInChildren<ElectromagneticForceController>();

		q1ToggleButtonGroup.style.visibility = Visibility.Visible;
		q2ToggleButtonGroup.style.visibility = Visibility.Visible;

		// Selects the first option in q1 and the second in q2, so the two lists {true, false} and
		// {false, true} mean each group opens with a different button active. No change events are
		// raised.
		q1ToggleButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool> { true, false }));
		q2ToggleButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool> { false, true }));

		// Input 
		var startButton = root.Q<Button>("startButton");
		var resetButton = root.Q<Button>("resetButton");

		if (electromagneticStartHandler != null) startButton.clicked -= electromagneticStartHandler;
		// The simulation call depends on the label at click time, and the label flips afterwards.
		// For example, "Start" starts the simulation and becomes "Stop".
		electromagneticStartHandler = () =>
		{
			if (startButton.text == "Start")
            {
				electromagneticForceController.StartSimulation();
			}
			else if(startButton.text == "Stop")
            {
				electromagneticForceController.StopSimulation();
			}
			startButton.text = startButton.text == "Start" ? "Stop" : "Start";
		};
		startButton.clicked += electromagneticStartHandler;
		resetButton.clicked += () =>
        {
			startButton.text = "Start";
			electromagneticForceController.ResetSimulation();
        };

		// Every Button child of each group gets a click handler, and that handler reads the
		// button's own text to set the charge.
		foreach (var visualElement in q1ToggleButtonGroup.Children())
        {
			if (visualElement is Button toggle)
			{
				toggle.clicked += () =>
                {
					OnQ1ChargeChange(electromagneticForceController, toggle);

				};
			}
		}
		foreach (var visualElement in q2ToggleButtonGroup.Children())
		{
			if (visualElement is Button toggle)
			{
				toggle.clicked += () =>
				{
					OnQ2ChargeChange(electromagneticForceController, toggle);

				};
			}
		}
	}

	/// <summary>
	/// "+" sets q2 positive and "-" sets it negative; any other text changes nothing.
	/// </summary>
	private void OnQ2ChargeChange(ElectromagneticForceController electromagneticForceController, Button toggle)
    {
		if (toggle.text == "+")
        {
			electromagneticForceController.SetQ2Charge(true);
		}else if(toggle.text == "-")
        {
			electromagneticForceController.SetQ2Charge(false);
		}
	}

	/// <summary>
	/// Same mapping for q1: "+" means positive, "-" means negative, and other text is ignored.
	/// </summary>
	private void OnQ1ChargeChange(ElectromagneticForceController electromagneticForceController, Button toggle)
	{
		if (toggle.text == "+")
		{
			electromagneticForceController.SetQ1Charge(true);
		}
		else if (toggle.text == "-")
		{
			electromagneticForceController.SetQ1Charge(false);
		}
	}

	/// <summary>
	/// Gravity calculator. The field values are copied into local variables and captured by the
	/// callbacks. A change to m1, m2 or r, or a distance report from the scene, updates its
	/// variable and recomputes F. The G value is read once here and not tracked afterwards.
	/// </summary>
	private void ConfigGravitationForceUI()
    {
		var gravitationSectionController = (GravitationSectionController)fundamentalForcesController.gameObject.GetComponentInChildren<GravitationSectionController>();
		// Input 
		var massField1 = root.Q<FloatField>("m1Value");
		var massField2 = root.Q<FloatField>("m2Value");
		var rField = root.Q<FloatField>("rValue");
		var gField = root.Q<FloatField>("GValue");
		var fField = root.Q<FloatField>("FValue");
		float m1 = massField1.value;
		float m2 = massField2.value;
		float radius = rField.value;
		float g = gField.value;
		float f = fField.value;

		massField1.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			m1 = newValue;
			// Rounds to two decimals by formatting and reparsing. For example, 6.6749 becomes
			// "6.67" and then 6.67f. Both steps use the current culture, so the decimal separator
			// stays consistent.
			fField.value = float.Parse(CalculateGravitationalForce(m1, m2, radius, g).ToString("F2"));
		});
		massField2.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			m2 = newValue;
			fField.value = float.Parse(CalculateGravitationalForce(m1, m2, radius, g).ToString("F2"));
		});
		rField.RegisterCallback<ChangeEvent<float>>((evt) =>
		{
			var newValue = evt.newValue;
			radius = newValue;
			fField.value = float.Parse(CalculateGravitationalForce(m1, m2, radius, g).ToString("F2"));
		});
		// The scene reports a new distance. It is written to the r field rounded to two decimals,
		// while the unrounded value is used for this F.
		gravitationSectionController.OnUpdateDistance += (v) =>
		{
			radius = v;
			rField.value = float.Parse(v.ToString("F2"));
			fField.value = float.Parse(CalculateGravitationalForce(m1, m2, radius, g).ToString("F2"));
		};

		fField.value = float.Parse(CalculateGravitationalForce(m1, m2, radius, g).ToString("F2"));
	}

	/// <summary>
	/// Newton's law of gravitation, F = G·m1·m2 / r². For example, g = 1, m1 = 2, m2 = 3 and r = 2
	/// give 6 / 4 = 1.5. With r = 0, float division gives infinity, or NaN if the numerator is also
	/// 0.
	/// </summary>
	private float CalculateGravitationalForce(float m1, float m2, float r, float g)
    {
		return g * m1 * m2 / (r * r);
    }
}
