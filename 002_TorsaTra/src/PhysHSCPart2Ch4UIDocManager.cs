/*
 * Connects each chapter section's UI controls (sub-section buttons, sliders, toggles, a dropdown
 * and info texts) to that section's simulation controller component in a Unity chapter manager.
 * When the sub-section handler raises OnSubSectionAdded with new button and panel lists, the lists
 * are stored, old sub-button listeners are removed and panels are hidden. A switch on the current
 * section index then runs one ConfigSection method. Each ConfigSection method fetches its
 * controller from contentSections at currentSectionIndex, sets labels and ranges, and adds
 * listeners that forward user input to that controller and write results back to text fields.
 * currentSectionIndex, the sub-button list and the cached controller fields are the state these
 * calls share.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhysHSCPart2Ch4UIDocManager : PhysSSCHSCChapterManager
{
    /// <summary>
    /// Handler that supplies the sub-section button and panel lists. If it is left unassigned,
    /// Start searches the scene for one, and without it none of the event wiring below happens.
    /// </summary>
    [Header("References")]
    [SerializeField] private Utilities.UIManagerSubSectionHandler uiManagerSubSectionHandler;

    /// <summary>
    /// Sub-section buttons of the active section. The list starts empty and is replaced by the one
    /// passed to OnSubSectionAdded. ConfigSection methods index into it directly, so each needs at
    /// least as many entries as the highest index it uses (six in section 17), or the List indexer
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    List<Button> subButtons = new List<Button>();
    /// <summary>
    /// Panels hidden by SetPanelsOff; replaced together with subButtons by the event handler.
    /// </summary>
    List<GameObject> subPanels = new List<GameObject>();
    /// <summary>
    /// Index of the section being configured. AssignSubSectionFunctions sets it, and every
    /// ConfigSection method uses it to pick the contentSections entry whose controller component is
    /// fetched.
    /// </summary>
    private int currentSectionIndex;

    /// <summary>
    /// Controller caches, one per section. Each is filled by GetComponent in its ConfigSection
    /// method, and the listeners registered there read the field when they fire, so a later
    /// configuration of the same section makes them use the newly fetched component.
    /// </summary>
    Sec1OerstedExperimentController sec1OerstedExperimentController;
    Sec2MagneticFieldController sec2MagneticFieldController;
    Sec3MagnitudeDirectionEMFController sec3MagnitudeDirectionEMFController;
    Sec4BiotSavartLawController sec4BiotSavartLawController;
    Sec5ApplicationofBiotSavartLawController sec5ApplicationofBiotSavartLawController;
    Sec6AmperesLawController sec6AmperesLawController;
    Sec7LorentzForceController sec7LorentzForceController;
    Sec8HallEffectController sec8HallEffectController;
    Sec9ForceonConductorinEMFController sec9ForceonConductorinEMFController;
    Sec10TorqueonSmallCurrentLoopinMFController sec10TorqueonSmallCurrentLoopinMFController;
    Sec11MagneticFieldOrbitalMotionElectronController sec11MagneticFieldOrbitalMotionElectronController;
    Sec12ElectronSpinandMagneticFieldController sec12ElectronSpinandMagneticFieldController;
    Sec14MagneticInductionController sec14MagneticInductionController;
    Sec15ElectromagneticInductionController sec15ElectromagneticInductionController;
    Sec16ElementsOfEarthsMagneticFieldController sec16ElementsOfEarthsMagneticFieldController;
    Sec17ClassificationofMagneticMaterialsController sec17ClassificationofMagneticMaterialsController;
    Sec18MagneticDomainController sec18MagneticDomainController;
    Sec19HysteresisLoopController sec19HysteresisGraphController;
    Sec20ElectromagnetController sec20ElectromagnetController;
    Sec21PermanentMagnetController sec21PermanentMagnetController;

    /// <summary>
    /// Runs base start-up, resolves the handler, records the section index, then subscribes. Unity
    /// calls OnEnable before Start, so on a first enable with no serialized handler OnEnable
    /// returns early, and this is where the subscription first happens.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (uiManagerSubSectionHandler == null)
        {
            // Fallback lookup when nothing was assigned in the Inspector.
            uiManagerSubSectionHandler = FindAnyObjectByType<Utilities.UIManagerSubSectionHandler>();
        }

        // Without a handler there is nothing to subscribe to, and the component leaves all UI
        // untouched.
        if (uiManagerSubSectionHandler == null)
        {
            return;
        }

        // While subButtons is still the initial empty list, as it is before any OnSubSectionAdded
        // event, this only records the section index and returns before removing any listeners.
        AssignSubSectionFunctions(CurrentSectionIndex());
        // Removing before adding keeps a single subscription even when OnEnable already
        // subscribed. Removing a handler that is not attached does nothing for a C# event.
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    /// <summary>
    /// Subscribes again on each enable so a re-enabled component hears OnSubSectionAdded. The
    /// remove-then-add pair prevents the handler from running twice per event.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        if (uiManagerSubSectionHandler == null)
            return;

        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    /// <summary>
    /// Unsubscribes so a disabled component does not rebuild section UI when the handler adds
    /// sub-sections.
    /// </summary>
    void OnDisable()
    {
        if (uiManagerSubSectionHandler == null)
            return;

        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    /// <summary>
    /// Event entry point: stores the incoming lists and rebuilds the current section's UI. The
    /// lists are kept as references, so later changes the sender makes to those same list objects
    /// are seen here.
    /// </summary>
    private void UiManagerSubSectionHandler_OnSubSectionAdded(List<Button> subButtonList, List<GameObject> subPanelList)
    {
        subButtons = subButtonList;
        subPanels = subPanelList;

        AssignSections(CurrentSectionIndex());
    }

    /// <summary>
    /// Section-change hook from the base class. When a handler exists it only calls SetDefinition
    /// with an empty string. Wiring for the new section happens in AssignSections, which runs only
    /// from OnSubSectionAdded.
    /// </summary>
    protected override void OnSectionChanged(int sectionIndex)
    {
        if (uiManagerSubSectionHandler == null)
            return;

        SetDefinition("");
    }

    private void AssignSections(int sectionIndex)
    {
        // Order matters: this must run first because it sets currentSectionIndex, which every
        // ConfigSection method reads, and it strips old sub-button listeners so the ones added
        // below do not pile up on a previous section's.
        AssignSubSectionFunctions(CurrentSectionIndex());
        SetCameraPerspective(false);
        // Hides every sub-panel and resets the right info area before section setup, so sections
        // that never call SetPanelsOff themselves (such as 15) still start with panels off.
        SetPanelsOff();
        // Section index n runs ConfigSection(n+1); for example, index 4 runs ConfigSection5. Index
        // 0 also calls SetSectionContents(0) first. An index with no case, such as 12, gets only
        // the shared steps above.
        switch (sectionIndex)
        {
            case 0: SetSectionContents(0); ConfigSection1(); break;
            case 1: ConfigSection2(); break;
            case 2: ConfigSection3(); break;
            case 3: ConfigSection4(); break;
            case 4: ConfigSection5(); break;
            case 5: ConfigSection6(); break;
            case 6: ConfigSection7(); break;
            case 7: ConfigSection8(); break;
            case 8: ConfigSection9(); break;
            case 9: ConfigSection10(); break;
            case 10: ConfigSection11(); break;
            case 11: ConfigSection12(); break;

            case 13: ConfigSection14(); break;
            case 14: ConfigSection15(); break;
            case 15: ConfigSection16(); break;
            case 16: ConfigSection17(); break;
            case 17: ConfigSection18(); break;
            case 18: ConfigSection19(); break;
            case 19: ConfigSection20(); break;
            case 20: ConfigSection21(); break;
        }
    }

    /// <summary>
    /// Records the section index and removes every listener from each sub-button. Only sub-button
    /// listeners are cleared here; listeners that ConfigSection methods add to sliders, toggles,
    /// the dropdown and section buttons are left as they are.
    /// </summary>
    private void AssignSubSectionFunctions(int sectionIndex)
    {
        currentSectionIndex = sectionIndex;

        // Null or empty list: nothing to clear, but the index is already stored above.
        if (subButtons == null || subButtons.Count == 0)
        {
            return;
        }

        for (int i = 0; i < subButtons.Count; i++)
        {
            subButtons[i].onClick.RemoveAllListeners();
        }
    }

    #region UIBUTTONS_ASSIGNMENTS
    /// <summary>
    /// Oersted experiment: one cycling current button plus the heading sub-button that shows the
    /// definition.
    /// </summary>
    private void ConfigSection1()
    {
        // The component must be on that section object. GetComponent returns null otherwise, and
        // the listeners below would throw NullReferenceException when invoked.
        sec1OerstedExperimentController = contentSections[currentSectionIndex].GetComponent<Sec1OerstedExperimentController>();

        List<UIButtons> uiButtonsSection1 = GetCurrentSectionUIButtons(1);

        UIButtons startCurrentButton = uiButtonsSection1[0];
        // Initial label matches state 0 of the cycle handled below.
        startCurrentButton.SetButtonText("Switch On");

        //Button 1 
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            // StartStopCurrent returns the new state and the label follows it: 0 gives "Switch
            // On", 1 "Switch Direction", 2 "Switch Off". Any other return value leaves the label
            // unchanged.
            switch (sec1OerstedExperimentController.StartStopCurrent())
            {
                case 0: startCurrentButton.SetButtonText("Switch On"); break;
                case 1: startCurrentButton.SetButtonText("Switch Direction"); break;
                case 2: startCurrentButton.SetButtonText("Switch Off"); break;
            }
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec1OerstedExperimentController.definition);
        });
    }

    /// <summary>
    /// Moving charge in a field: four sliders feed the controller's LorentzParticle, and one button
    /// resets it.
    /// </summary>
    private void ConfigSection2()
    {
        sec2MagneticFieldController = contentSections[currentSectionIndex].GetComponent<Sec2MagneticFieldController>();
        List<UIButtons> uiButtonsSection2 = GetCurrentSectionUIButtons(1);
        List<UISliders> uiSliderSection2 = GetCurrentSectionUISliders(4);

        string chargeText = "Zwor cÖevn";
        string velocityText = "cixÿv Kiv `~iZ¡";

        string magneticFieldText = "cixÿv Kiv `~iZ¡";
        string angleText = "cixÿv Kiv `~iZ¡";

        // Slider roles come from their position in the returned list: 0 charge, 1 velocity, 2
        // field, 3 angle.
        UISliders chargeSlider = uiSliderSection2[0];
        UISliders velocitySlider = uiSliderSection2[1];

        UISliders magneticFieldSlider = uiSliderSection2[2];
        UISliders angleSlider = uiSliderSection2[3];

        // Ranges: charge −2 to 2, velocity 0 to 5, field 0 to 3, angle 0 to 180. Labels use one
        // decimal, so a slider value of 1.27 is shown as 1.3.
        chargeSlider.SetSliderMinMaxValueNumType(-2, 2);
        chargeSlider.SetSliderTexts(chargeText, $"{GetSliderValue(chargeSlider):0.0} I(A)");

        velocitySlider.SetSliderMinMaxValueNumType(0, 5);
        velocitySlider.SetSliderTexts(velocityText, $"{GetSliderValue(velocitySlider):0.0} r(m) ");

        magneticFieldSlider.SetSliderMinMaxValueNumType(0, 3);
        magneticFieldSlider.SetSliderTexts(magneticFieldText, $"{GetSliderValue(magneticFieldSlider):0.0} I(A)");

        angleSlider.SetSliderMinMaxValueNumType(0, 180);
        angleSlider.SetSliderTexts(angleText, $"{GetSliderValue(angleSlider):0.0} r(m) ");

        //set start values
        float charge = GetSliderValue(chargeSlider);
        float velocity = GetSliderValue(velocitySlider);

        float currentVal = GetSliderValue(chargeSlider);
        float radiusVal = GetSliderValue(velocitySlider);

        // Each slider passes only its own quantity to SetValues as a named argument, then rewrites
        // its label from the slider's current value.
        chargeSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec2MagneticFieldController.LorentzParticle.SetValues(chargeVal: GetSliderValue(chargeSlider));
            chargeSlider.SetSliderTexts(chargeText, $"{GetSliderValue(chargeSlider):0.0} I(A)");
        });

        velocitySlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec2MagneticFieldController.LorentzParticle.SetValues(velocityVal: GetSliderValue(velocitySlider));
            velocitySlider.SetSliderTexts(velocityText, $"{GetSliderValue(velocitySlider):0.0} r(m) ");
        });

        magneticFieldSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec2MagneticFieldController.LorentzParticle.SetValues(magneticFieldVal: GetSliderValue(magneticFieldSlider));
            magneticFieldSlider.SetSliderTexts(magneticFieldText, $"{GetSliderValue(magneticFieldSlider):0.0} I(A)");
        });

        angleSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec2MagneticFieldController.LorentzParticle.SetValues(thetaVal: GetSliderValue(angleSlider));
            angleSlider.SetSliderTexts(angleText, $"{GetSliderValue(angleSlider):0.0} r(m) ");
        });

        UIButtons chargeVelocityButton = uiButtonsSection2[0];
        // The single section button is labelled Reset and calls ResetSimulation on the particle.
        chargeVelocityButton.SetButtonText("Reset");

        chargeVelocityButton.GetButton().onClick.AddListener(() =>
        {
            sec2MagneticFieldController.LorentzParticle.ResetSimulation();
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec2MagneticFieldController.definition);
        });
    }

    /// <summary>
    /// Two sub-buttons switch between the two hand-rule explanations. Each one hides panels, shows
    /// its definition and sets the direction calculation type to 0 or 1 respectively.
    /// </summary>
    private void ConfigSection3()
    {
        sec3MagnitudeDirectionEMFController = contentSections[currentSectionIndex].GetComponent<Sec3MagnitudeDirectionEMFController>();

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec3MagnitudeDirectionEMFController.flemmingHandRuleDef);
            sec3MagnitudeDirectionEMFController.SetDirectionCalculationType(0);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec3MagnitudeDirectionEMFController.maxwellCorkHandRuleDef);
            sec3MagnitudeDirectionEMFController.SetDirectionCalculationType(1);
        });
    }

    /// <summary>
    /// Biot–Savart section: a static formula in the first info field. Sub-button 0 shows the
    /// definition, and sub-buttons 1 to 3 select curved, straight or round-loop wire, so at least
    /// four sub-buttons are needed.
    /// </summary>
    private void ConfigSection4()
    {
        sec4BiotSavartLawController = contentSections[currentSectionIndex].GetComponent<Sec4BiotSavartLawController>();
        List<UITMPTextGUIs> uiInfoContentSection4 = GetCurrentSectionInfoUITextFields(1);

        uiInfoContentSection4[0].SetTexts("dB = (μ<sub>0</sub>/4π) * (I dL × r̂ ) / r²");

        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec4BiotSavartLawController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            sec4BiotSavartLawController.SetWireType(BiotSavartLawWireType.CurvedWire);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            sec4BiotSavartLawController.SetWireType(BiotSavartLawWireType.StraightWire);
        });

        subButtons[3].onClick.AddListener(() =>
        {
            sec4BiotSavartLawController.SetWireType(BiotSavartLawWireType.RoundLoopWire);
        });
    }

    /// <summary>
    /// Applications section: starts in the straight-wire state, shows both field formulas, and
    /// hands the second info field to the controller through SetTextField.
    /// </summary>
    private void ConfigSection5()
    {
        sec5ApplicationofBiotSavartLawController = contentSections[currentSectionIndex].GetComponent<Sec5ApplicationofBiotSavartLawController>();
        SetPanelsOff();

        List<UITMPTextGUIs> uiInfoContentSection5 = GetCurrentSectionInfoUITextFields(2);
        UITMPTextGUIs outputInfoText = uiInfoContentSection5[0];
        UITMPTextGUIs simulationInfoText = uiInfoContentSection5[1];
        List<UIButtons> uiButtonsSection5 = GetCurrentSectionUIButtons(1);

        outputInfoText.SetTexts("B = (μ<sub>0</sub> I) / (2πr) (Straight Wire)\nB = (μ<sub>0</sub> I) / (2r) (Circular Loop)");

        UIButtons startCurrentButton = uiButtonsSection5[0];
        // The wire type lives on two objects: the controller takes the int of a
        // BiotSavartLawWireType, and its UsageOfBiotSavatLaw takes a WireType. The sub-button
        // listeners below update both together so they stay in step.
        sec5ApplicationofBiotSavartLawController.SetWireType((int)BiotSavartLawWireType.StraightWire);
        sec5ApplicationofBiotSavartLawController.UsageOfBiotSavatLaw.SetWireType(WireType.Straight);
        sec5ApplicationofBiotSavartLawController.SetTextField(simulationInfoText);
        startCurrentButton.SetButtonText("Switch On");

        subButtons[0].onClick.AddListener(() =>
        {
            sec5ApplicationofBiotSavartLawController.SetWireType((int)BiotSavartLawWireType.StraightWire);
            sec5ApplicationofBiotSavartLawController.UsageOfBiotSavatLaw.SetWireType(WireType.Straight);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            sec5ApplicationofBiotSavartLawController.SetWireType((int)BiotSavartLawWireType.RoundLoopWire);
            sec5ApplicationofBiotSavartLawController.UsageOfBiotSavatLaw.SetWireType(WireType.Circular);
        });

        //start and stop current flow
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            // Same 0/1/2 label cycle as section 1, driven by this controller's StartStopCurrent.
            switch (sec5ApplicationofBiotSavartLawController.StartStopCurrent())
            {
                case 0: startCurrentButton.SetButtonText("Switch On"); break;
                case 1: startCurrentButton.SetButtonText("Switch Direction"); break;
                case 2: startCurrentButton.SetButtonText("Switch Off"); break;
            }
        });
        #endregion
    }

    /// <summary>
    /// Ampère's law section: current and radius sliders update the controller and recompute B for
    /// the result field.
    /// </summary>
    private void ConfigSection6()
    {
        sec6AmperesLawController = contentSections[currentSectionIndex].GetComponent<Sec6AmperesLawController>();
        SetPanelsOff();

        List<UITMPTextGUIs> uiInfoContentSection6 = GetCurrentSectionInfoUITextFields(2);
        UITMPTextGUIs outputInfoText = uiInfoContentSection6[0];
        // Info field 0 holds the static formula and field 1 the computed result.
        UITMPTextGUIs resultTextField = uiInfoContentSection6[1];
        List<UISliders> uiSliderSection6 = GetCurrentSectionUISliders(2);
        UISliders currentFlowSlider = uiSliderSection6[0];
        UISliders radiusSlider = uiSliderSection6[1];

        string currentText = "Zwor cÖevn";
        string radiusText = "cixÿv Kiv `~iZ¡";

        outputInfoText.SetTexts("B = (μ<sub>0</sub> I) / (2πr)");
        // The result reads 0 μT until a slider moves, because Calculate runs only from the slider
        // listeners.
        resultTextField.SetTexts("Magnetic Field (B) = 0 μT");

        // Current runs 1 to 20 and radius 1 to 30. The radius minimum of 1 keeps Calculate's
        // divisor above zero for values in that range.
        currentFlowSlider.SetSliderMinMaxValueNumType(1, 20);
        currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");

        radiusSlider.SetSliderMinMaxValueNumType(1, 30);
        radiusSlider.SetSliderTexts(radiusText, $"{GetSliderValue(radiusSlider):0.0} r(m) ");

        //set start values

        float currentVal = GetSliderValue(currentFlowSlider);
        // currentVal and radiusVal are captured by both listeners and by Calculate. Each listener
        // assigns its slider value inside the call argument, so Calculate always sees the newest
        // pair.
        float radiusVal = GetSliderValue(radiusSlider);

        currentFlowSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec6AmperesLawController.SetCurrentFlow(currentVal = GetSliderValue(currentFlowSlider));
            currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");
            Calculate();
        });

        radiusSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec6AmperesLawController.SetMagneticpointCalculationPoint(radiusVal = GetSliderValue(radiusSlider));
            radiusSlider.SetSliderTexts(radiusText, $"{GetSliderValue(radiusSlider):0.0} r(m) ");
            Calculate();
        });

        void Calculate()
        {
            // B = μ0·I/(2πr) with μ0 = 1.25663706e-6, then converted to microtesla with three
            // decimals. Example: I = 10, r = 2 gives 1.25663706e-5 / 12.566 ≈ 1e-6 T, shown as
            // 1.000 μT.
            float B = 1.25663706e-6f * currentVal / (2f * Mathf.PI * radiusVal);
            resultTextField.SetTexts($"Magnetic Field (B) = {B * 1e6f:F3} μT");
        }

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec6AmperesLawController.definition);
        });
    }

    /// <summary>
    /// Lorentz force section: same slider order, ranges, label formats and Reset button as section
    /// 2, but forwarding to this section's LorentzParticle.
    /// </summary>
    private void ConfigSection7()
    {
        sec7LorentzForceController = contentSections[currentSectionIndex].GetComponent<Sec7LorentzForceController>();
        List<UIButtons> uiButtonsSection7 = GetCurrentSectionUIButtons(1);
        List<UISliders> uiSliderSection7 = GetCurrentSectionUISliders(4);

        string chargeText = "Zwor cÖevn";
        string velocityText = "cixÿv Kiv `~iZ¡";

        string magneticFieldText = "cixÿv Kiv `~iZ¡";
        string angleText = "cixÿv Kiv `~iZ¡";

        UISliders chargeSlider = uiSliderSection7[0];
        UISliders velocitySlider = uiSliderSection7[1];

        UISliders magneticFieldSlider = uiSliderSection7[2];
        UISliders angleSlider = uiSliderSection7[3];

        chargeSlider.SetSliderMinMaxValueNumType(-2, 2);
        chargeSlider.SetSliderTexts(chargeText, $"{GetSliderValue(chargeSlider):0.0} I(A)");

        velocitySlider.SetSliderMinMaxValueNumType(0, 5);
        velocitySlider.SetSliderTexts(velocityText, $"{GetSliderValue(velocitySlider):0.0} r(m) ");

        magneticFieldSlider.SetSliderMinMaxValueNumType(0, 3);
        magneticFieldSlider.SetSliderTexts(magneticFieldText, $"{GetSliderValue(magneticFieldSlider):0.0} I(A)");

        angleSlider.SetSliderMinMaxValueNumType(0, 180);
        angleSlider.SetSliderTexts(angleText, $"{GetSliderValue(angleSlider):0.0} r(m) ");

        //set start values
        float charge = GetSliderValue(chargeSlider);
        float velocity = GetSliderValue(velocitySlider);

        float currentVal = GetSliderValue(chargeSlider);
        float radiusVal = GetSliderValue(velocitySlider);

        chargeSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec7LorentzForceController.LorentzParticle.SetValues(chargeVal: GetSliderValue(chargeSlider));
            chargeSlider.SetSliderTexts(chargeText, $"{GetSliderValue(chargeSlider):0.0} I(A)");
        });

        velocitySlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec7LorentzForceController.LorentzParticle.SetValues(velocityVal: GetSliderValue(velocitySlider));
            velocitySlider.SetSliderTexts(velocityText, $"{GetSliderValue(velocitySlider):0.0} r(m) ");
        });

        magneticFieldSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec7LorentzForceController.LorentzParticle.SetValues(magneticFieldVal: GetSliderValue(magneticFieldSlider));
            magneticFieldSlider.SetSliderTexts(magneticFieldText, $"{GetSliderValue(magneticFieldSlider):0.0} I(A)");
        });

        angleSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec7LorentzForceController.LorentzParticle.SetValues(thetaVal: GetSliderValue(angleSlider));
            angleSlider.SetSliderTexts(angleText, $"{GetSliderValue(angleSlider):0.0} r(m) ");
        });

        UIButtons chargeVelocityButton = uiButtonsSection7[0];
        chargeVelocityButton.SetButtonText("Reset");

        chargeVelocityButton.GetButton().onClick.AddListener(() =>
        {
            sec7LorentzForceController.LorentzParticle.ResetSimulation();
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec7LorentzForceController.definition);
        });
    }

    /// <summary>
    /// Hall effect section: one toggle labelled Magnet forwards its on/off state to SetWobble.
    /// </summary>
    private void ConfigSection8()
    {
        sec8HallEffectController = contentSections[currentSectionIndex].GetComponent<Sec8HallEffectController>();
        SetPanelsOff();

        List<UITogglers> uiTogglerSection8 = GetCurrentSectionUItogglers(1);

        UITogglers wobbleToggler = uiTogglerSection8[0];
        // The toggle's starting isOn state is not changed here, so SetWobble first runs on a later
        // user change.
        wobbleToggler.SetTogglerText("Magnet");

        wobbleToggler.GetToggler().onValueChanged.AddListener(isOn =>
        {
            sec8HallEffectController.SetWobble(isOn);
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec8HallEffectController.definition);
        });
    }

    /// <summary>
    /// Force on a conductor: the same cycling current button as section 1, driven by this
    /// controller.
    /// </summary>
    private void ConfigSection9()
    {
        sec9ForceonConductorinEMFController = contentSections[currentSectionIndex].GetComponent<Sec9ForceonConductorinEMFController>();
        SetPanelsOff();

        List<UIButtons> uiButtonsSection9 = GetCurrentSectionUIButtons(1);

        UIButtons startCurrentButton = uiButtonsSection9[0];
        startCurrentButton.SetButtonText("Switch On");

        //Button 1 
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            switch (sec9ForceonConductorinEMFController.StartStopCurrent())
            {
                case 0: startCurrentButton.SetButtonText("Switch On"); break;
                case 1: startCurrentButton.SetButtonText("Switch Direction"); break;
                case 2: startCurrentButton.SetButtonText("Switch Off"); break;
            }
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec9ForceonConductorinEMFController.definition);
        });
    }

    /// <summary>
    /// Torque on a loop: two sliders, each 0 to 10. The first sends current to SetCurrentFlow and
    /// the second sends its value to SetMagneticFieldStrength; each label is refreshed after its
    /// call.
    /// </summary>
    private void ConfigSection10()
    {
        sec10TorqueonSmallCurrentLoopinMFController = contentSections[currentSectionIndex].GetComponent<Sec10TorqueonSmallCurrentLoopinMFController>();
        SetPanelsOff();

        List<UISliders> uiSliderSection10 = GetCurrentSectionUISliders(2);

        string currentText = "Zwor cÖevn";
        string radiusText = "cixÿv Kiv `~iZ¡";

        UISliders currentFlowSlider = uiSliderSection10[0];
        UISliders magneticFieldSlider = uiSliderSection10[1];

        currentFlowSlider.SetSliderMinMaxValueNumType(0, 10);
        currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");

        magneticFieldSlider.SetSliderMinMaxValueNumType(0, 10);
        magneticFieldSlider.SetSliderTexts(radiusText, $"{GetSliderValue(magneticFieldSlider):0.0} r(m) ");

        //set start values

        float currentVal = GetSliderValue(currentFlowSlider);
        float radiusVal = GetSliderValue(magneticFieldSlider);

        currentFlowSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec10TorqueonSmallCurrentLoopinMFController.SetCurrentFlow(currentVal = GetSliderValue(currentFlowSlider));
            currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");
        });

        magneticFieldSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec10TorqueonSmallCurrentLoopinMFController.SetMagneticFieldStrength(radiusVal = GetSliderValue(magneticFieldSlider));
            magneticFieldSlider.SetSliderTexts(radiusText, $"{GetSliderValue(magneticFieldSlider):0.0} r(m) ");
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec10TorqueonSmallCurrentLoopinMFController.definition);
        });
    }

    /// <summary>
    /// Orbital motion: the first slider (30 to 200) drives SetElectronSpeed and the second (0 to
    /// 10) drives SetMagneticpointCalculationPoint.
    /// </summary>
    private void ConfigSection11()
    {
        sec11MagneticFieldOrbitalMotionElectronController = contentSections[currentSectionIndex].GetComponent<Sec11MagneticFieldOrbitalMotionElectronController>();
        SetPanelsOff();

        List<UISliders> uiSliderSection10 = GetCurrentSectionUISliders(2);

        string currentText = "Zwor cÖevn";
        string radiusText = "cixÿv Kiv `~iZ¡";

        UISliders currentFlowSlider = uiSliderSection10[0];
        UISliders radiusSlider = uiSliderSection10[1];

        currentFlowSlider.SetSliderMinMaxValueNumType(30, 200);
        currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");

        radiusSlider.SetSliderMinMaxValueNumType(0, 10);
        radiusSlider.SetSliderTexts(radiusText, $"{GetSliderValue(radiusSlider):0.0} r(m) ");

        //set start values

        float currentVal = GetSliderValue(currentFlowSlider);
        float radiusVal = GetSliderValue(radiusSlider);

        currentFlowSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec11MagneticFieldOrbitalMotionElectronController.SetElectronSpeed(currentVal = GetSliderValue(currentFlowSlider));
            currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");
        });

        radiusSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec11MagneticFieldOrbitalMotionElectronController.SetMagneticpointCalculationPoint(radiusVal = GetSliderValue(radiusSlider));
            radiusSlider.SetSliderTexts(radiusText, $"{GetSliderValue(radiusSlider):0.0} r(m) ");
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec11MagneticFieldOrbitalMotionElectronController.definition);
        });
    }

    /// <summary>
    /// Electron spin: same slider layout and ranges as section 11, forwarding to this section's
    /// controller.
    /// </summary>
    private void ConfigSection12()
    {
        sec12ElectronSpinandMagneticFieldController = contentSections[currentSectionIndex].GetComponent<Sec12ElectronSpinandMagneticFieldController>();
        SetPanelsOff();

        List<UISliders> uiSliderSection10 = GetCurrentSectionUISliders(2);

        string currentText = "Zwor cÖevn";
        string radiusText = "cixÿv Kiv `~iZ¡";

        UISliders currentFlowSlider = uiSliderSection10[0];
        UISliders radiusSlider = uiSliderSection10[1];

        currentFlowSlider.SetSliderMinMaxValueNumType(30, 200);
        currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");

        radiusSlider.SetSliderMinMaxValueNumType(0, 10);
        radiusSlider.SetSliderTexts(radiusText, $"{GetSliderValue(radiusSlider):0.0} r(m) ");

        //set start values

        float currentVal = GetSliderValue(currentFlowSlider);
        float radiusVal = GetSliderValue(radiusSlider);

        currentFlowSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec12ElectronSpinandMagneticFieldController.SetElectronSpeed(currentVal = GetSliderValue(currentFlowSlider));
            currentFlowSlider.SetSliderTexts(currentText, $"{GetSliderValue(currentFlowSlider):0.0} I(A)");
        });

        radiusSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            sec12ElectronSpinandMagneticFieldController.SetMagneticpointCalculationPoint(radiusVal = GetSliderValue(radiusSlider));
            radiusSlider.SetSliderTexts(radiusText, $"{GetSliderValue(radiusSlider):0.0} r(m) ");
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec12ElectronSpinandMagneticFieldController.definition);
        });
    }
    /// <summary>
    /// Magnetic induction: one button labelled Reset calls ResetFerroMagnetPositions on the
    /// controller.
    /// </summary>
    private void ConfigSection14()
    {
        sec14MagneticInductionController = contentSections[currentSectionIndex].GetComponent<Sec14MagneticInductionController>();
        SetPanelsOff();

        List<UIButtons> uiButtonsSection14 = GetCurrentSectionUIButtons(1);

        UIButtons startCurrentButton = uiButtonsSection14[0];
        startCurrentButton.SetButtonText("Reset");

        //Button 1 
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            sec14MagneticInductionController.ResetFerroMagnetPositions();
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec14MagneticInductionController.definition);
        });
    }

    /// <summary>
    /// Only the heading sub-button is wired. Panels were already hidden by AssignSections before
    /// this runs.
    /// </summary>
    private void ConfigSection15()
    {
        sec15ElectromagneticInductionController = contentSections[currentSectionIndex].GetComponent<Sec15ElectromagneticInductionController>();

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec15ElectromagneticInductionController.definition);
        });
    }
    /// <summary>
    /// Earth's field section: each of five sliders pushes one value into
    /// EarthMagneticFieldOnSphere.SetSliderValues, whose returned result carries H_uT, Z_uT and B
    /// for the result field. Sub-buttons 0 to 3 show four different definitions.
    /// </summary>
    private void ConfigSection16()
    {
        sec16ElementsOfEarthsMagneticFieldController = contentSections[currentSectionIndex].GetComponent<Sec16ElementsOfEarthsMagneticFieldController>();
        SetPanelsOff();

        List<UITMPTextGUIs> uiInfoContentSection16 = GetCurrentSectionInfoUITextFields(2);
        UITMPTextGUIs outputInfoText = uiInfoContentSection16[0];
        UITMPTextGUIs resultTextField = uiInfoContentSection16[1];
        List<UISliders> uiSliderSection16 = GetCurrentSectionUISliders(5);

        string latitudeText = "Aÿvsk";
        string longitudeText = "`ªvwNgvsk";

        string declinationText = "wePz¨wZ";
        string inclinationText = "webwZ";

        string magneticFieldText = "Pz¤^K †ÿÎ";

        // Slider roles by position: 0 latitude, 1 longitude, 2 declination, 3 inclination, 4 total
        // field.
        UISliders latitdeSlider = uiSliderSection16[0];
        UISliders longitudeSlider = uiSliderSection16[1];
        UISliders declinationSlider = uiSliderSection16[2];
        UISliders inclinationSlider = uiSliderSection16[3];
        UISliders mfSlider = uiSliderSection16[4];

        // This formula text is static. The numbers shown in the result field come from the
        // controller's returned results, not from this text.
        outputInfoText.SetTexts("H = B × cos(I) µT\r\nZ = B × sin(I) µT\r\nB = √(H² + Z²) µT\r\n");

        // Ranges: latitude −90 to 90, longitude −180 to 180, declination 0 to 300, inclination
        // −180 to 180, field 20 to 100 μT.
        latitdeSlider.SetSliderMinMaxValueNumType(-90, 90);
        latitdeSlider.SetSliderTexts(latitudeText, $"{GetSliderValue(latitdeSlider):0.0} I(A)");

        longitudeSlider.SetSliderMinMaxValueNumType(-180, 180);
        longitudeSlider.SetSliderTexts(longitudeText, $"{GetSliderValue(longitudeSlider):0.0} r(m) ");

        declinationSlider.SetSliderMinMaxValueNumType(0, 300);
        declinationSlider.SetSliderTexts(declinationText, $"{GetSliderValue(declinationSlider):0.0}°");

        inclinationSlider.SetSliderMinMaxValueNumType(-180, 180);
        inclinationSlider.SetSliderTexts(inclinationText, $"{GetSliderValue(inclinationSlider):0.0}°");

        mfSlider.SetSliderMinMaxValueNumType(20, 100);
        mfSlider.SetSliderTexts(magneticFieldText, $"{GetSliderValue(mfSlider):0.0} μT");

        //set start values

        float latitdeVal = GetSliderValue(latitdeSlider);
        float longitudeVal = GetSliderValue(longitudeSlider);
        float declinationVal = GetSliderValue(declinationSlider);
        float inclinationVal = GetSliderValue(inclinationSlider);
        float magneticFieldVal = GetSliderValue(mfSlider);

        // An initial call fills results before any slider moves. The result field, however, is
        // written only by UpdateResultsValue, which only the listeners call.
        var results = sec16ElementsOfEarthsMagneticFieldController.EarthMagneticFieldOnSphere
            .SetSliderValues(latitudeVal: GetSliderValue(latitdeSlider));

        // Each listener replaces the shared captured results with its latest return value and then
        // redraws, so the text shows the outcome of the most recent SetSliderValues call.
        latitdeSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            results = sec16ElementsOfEarthsMagneticFieldController.EarthMagneticFieldOnSphere
            .SetSliderValues(latitudeVal: GetSliderValue(latitdeSlider));
            latitdeSlider.SetSliderTexts(latitudeText, $"{GetSliderValue(latitdeSlider):0.0} I(A)");
            UpdateResultsValue();
        });

        longitudeSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            results = sec16ElementsOfEarthsMagneticFieldController.EarthMagneticFieldOnSphere
           .SetSliderValues(longitudeVal: GetSliderValue(longitudeSlider));
            longitudeSlider.SetSliderTexts(longitudeText, $"{GetSliderValue(longitudeSlider):0.0} r(m) ");
            UpdateResultsValue();
        });

        declinationSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            results = sec16ElementsOfEarthsMagneticFieldController.EarthMagneticFieldOnSphere
           .SetSliderValues(declinationVal: GetSliderValue(declinationSlider));
            declinationSlider.SetSliderTexts(declinationText, $"{GetSliderValue(declinationSlider):0.0}°");
            UpdateResultsValue();
        });

        inclinationSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            results = sec16ElementsOfEarthsMagneticFieldController.EarthMagneticFieldOnSphere
           .SetSliderValues(inclinationVal: GetSliderValue(inclinationSlider));
            inclinationSlider.SetSliderTexts(inclinationText, $"{GetSliderValue(inclinationSlider):0.0}°");
            UpdateResultsValue();
        });

        mfSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            results = sec16ElementsOfEarthsMagneticFieldController.EarthMagneticFieldOnSphere
           .SetSliderValues(mfVal: GetSliderValue(mfSlider));
            mfSlider.SetSliderTexts(magneticFieldText, $"{GetSliderValue(mfSlider):0.0} μT");
            UpdateResultsValue();
        });

        void UpdateResultsValue()
        {
            // Three lines with three decimals each; for example, an H_uT of 25 is shown as 25.000
            // µT.
            resultTextField.SetTexts($"H = {results.H_uT:F3} µT\r\nZ = {results.Z_uT:F3} µT\r\nB = {results.B:F3} µT");
        }

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec16ElementsOfEarthsMagneticFieldController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetDefinition(sec16ElementsOfEarthsMagneticFieldController.declinationDef);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetDefinition(sec16ElementsOfEarthsMagneticFieldController.inclinationDef);
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetDefinition(sec16ElementsOfEarthsMagneticFieldController.horizontalComponantDef);
        });
    }

    /// <summary>
    /// Material classification: a dropdown lists the SimpleMagneticType names and sets materialType
    /// on MagneticMaterialResponse. Sub-buttons 0 to 5 show six definitions, so six sub-buttons are
    /// required.
    /// </summary>
    private void ConfigSection17()
    {
        sec17ClassificationofMagneticMaterialsController = contentSections[currentSectionIndex].GetComponent<Sec17ClassificationofMagneticMaterialsController>();
        SetPanelsOff();

        List<UIDropdowns> uiDropdownSection17 = GetCurrentSectionUIDropdowns(1);

        UIDropdowns useScenario = uiDropdownSection17[0];

        // Enum.GetNames returns names ordered by underlying value, so dropdown index i is the i-th
        // value. The cast in the listener maps back to that member only when the enum values run
        // 0, 1, 2 and so on.
        List<string> scenarios = new List<string>(System.Enum.GetNames(typeof(SimpleMagneticType)));

        // Clearing first keeps the options from repeating if this section is configured again.
        useScenario.GetTMP_Dropdown().ClearOptions();
        useScenario.GetTMP_Dropdown().AddOptions(scenarios);

        useScenario.GetTMP_Dropdown().onValueChanged.AddListener((a) =>
        {
            // Reads the selected index from the dropdown itself; it equals the value passed to the
            // listener.
            int val = useScenario.GetTMP_Dropdown().value;
            sec17ClassificationofMagneticMaterialsController.MagneticMaterialResponse.materialType = (SimpleMagneticType)val;
        });

        //Hearding Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec17ClassificationofMagneticMaterialsController.definition);
        });

        //Hearding Text
        subButtons[1].onClick.AddListener(() =>
        {
            SetDefinition(sec17ClassificationofMagneticMaterialsController.diaDef);
        });

        //Hearding Text
        subButtons[2].onClick.AddListener(() =>
        {
            SetDefinition(sec17ClassificationofMagneticMaterialsController.paraDef);
        });

        //Hearding Text
        subButtons[3].onClick.AddListener(() =>
        {
            SetDefinition(sec17ClassificationofMagneticMaterialsController.ferroDef);
        });

        //Hearding Text
        subButtons[4].onClick.AddListener(() =>
        {
            SetDefinition(sec17ClassificationofMagneticMaterialsController.antiFerroDef);
        });

        //Hearding Text
        subButtons[5].onClick.AddListener(() =>
        {
            SetDefinition(sec17ClassificationofMagneticMaterialsController.ferriDef);
        });
    }

    /// <summary>
    /// Magnetic domain section: the Magnet toggle is made interactable and forwards its state to
    /// SetMagnet.
    /// </summary>
    private void ConfigSection18()
    {
        sec18MagneticDomainController = contentSections[currentSectionIndex].GetComponent<Sec18MagneticDomainController>();
        SetPanelsOff();

        List<UITogglers> uiTogglerSection18 = GetCurrentSectionUItogglers(1);
        UITogglers wobbleToggler = uiTogglerSection18[0];

        wobbleToggler.SetTogglerText("Magnet");
        wobbleToggler.GetToggler().interactable = true;

        wobbleToggler.GetToggler().onValueChanged.AddListener(isOn =>
        {
            sec18MagneticDomainController.SetMagnet(isOn);
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec18MagneticDomainController.definition);
        });
    }

    /// <summary>
    /// Hysteresis section: one vacuum toggle forwards its state to SetBvH.
    /// </summary>
    private void ConfigSection19()
    {
        sec19HysteresisGraphController = contentSections[currentSectionIndex].GetComponent<Sec19HysteresisLoopController>();
        SetPanelsOff();

        List<UITogglers> uiTogglerSection19 = GetCurrentSectionUItogglers(1);
        UITogglers vacuumToggler = uiTogglerSection19[0];

        vacuumToggler.SetTogglerText("BvH (Vacuum)");
        // isOn is set before the listener is added, so this reset does not reach SetBvH, and the
        // controller's state is not changed by this line.
        vacuumToggler.GetToggler().isOn = false;

        vacuumToggler.GetToggler().onValueChanged.AddListener(isOn =>
        {
            sec19HysteresisGraphController.SetBvH(isOn);
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec19HysteresisGraphController.definition);
        });
    }

    /// <summary>
    /// Electromagnet: one button switches power type. The initial label is "AC Power".
    /// </summary>
    private void ConfigSection20()
    {
        sec20ElectromagnetController = contentSections[currentSectionIndex].GetComponent<Sec20ElectromagnetController>();

        #region SIMULATION_DIRECTION_HSC

        List<UIButtons> uiButtonsSection20 = GetCurrentSectionUIButtons(1);

        UIButtons startCurrentButton = uiButtonsSection20[0];
        startCurrentButton.SetButtonText("AC Power");

        //Button 1 
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            // SetPowerType returns a bool: true relabels the button "DC Power", and false falls
            // through to "AC Power".
            if (sec20ElectromagnetController.SetPowerType())
            {
                startCurrentButton.SetButtonText("DC Power");
                return;
            }

            startCurrentButton.SetButtonText("AC Power");
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec20ElectromagnetController.definition);
        });
        #endregion
    }

    /// <summary>
    /// Permanent magnet: two toggles forward their state to ShowFieldLines and ShowForceDirection.
    /// Neither toggle's starting state is changed here.
    /// </summary>
    private void ConfigSection21()
    {
        sec21PermanentMagnetController = contentSections[currentSectionIndex].GetComponent<Sec21PermanentMagnetController>();

        List<UITogglers> uiTogglerSection21 = GetCurrentSectionUItogglers(2);
        UITogglers showLinesToggler = uiTogglerSection21[0];
        UITogglers showForceToggler = uiTogglerSection21[1];

        showLinesToggler.SetTogglerText("Magnetic Field Lines");
        showForceToggler.SetTogglerText("Magnetic Field");

        showLinesToggler.GetToggler().onValueChanged.AddListener(isOn =>
        {
            sec21PermanentMagnetController.ShowFieldLines(isOn);
        });


        showForceToggler.GetToggler().onValueChanged.AddListener(isOn =>
        {
            sec21PermanentMagnetController.ShowForceDirection(isOn);
        });

        //Heading Text
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec21PermanentMagnetController.definition);
        });
    }
    /// <summary>
    /// Deactivates every non-null panel in subPanels, then calls ResetUiInfoSectionRight. With the
    /// initial empty list only the reset runs.
    /// </summary>
    private void SetPanelsOff()
    {
        foreach (var panel in subPanels)
        {
            if (panel != null)
            {
                // gameObject on a GameObject returns the object itself, so this deactivates the
                // panel directly.
                panel.gameObject.SetActive(false);
            }
        }

        ResetUiInfoSectionRight();
    }
}
