using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhysSSCCh11UIDocManager : PhysSSCHSCChapterManager
{
    [Header("References")]
    [SerializeField] Utilities.UIManagerSubSectionHandler uiManagerSubSectionHandler;

    // Keep track of the most recently entered section,
    // used to prevent List index out of bounds
    int currentSectionIndex = 0;

    // Cache section controllers to potentially allow easier to pass methods in future versions
    Sec1EffectofTemperatureonResistanceController sec1EffectofTemperatureonResistanceController = null;
    Sec3ElectricCurrentController sec3ElectricCurrentController = null;
    Sec4CircuitElectricCurrentController sec4CircuitElectricCurrentController = null;
    Sec5ElectricPowerController sec5ElectricPowerController = null;
    Sec8OhmsLawController sec8OhmsLawController = null;
    Sec10CombinationofResistorsController sec10CombinationofResistorsController = null;

    // Track actively loaded default buttons and corresponding panels in the UI
    List<Button> subButtons = new List<Button>();
    List<GameObject> subPanels = new List<GameObject>();

    protected override void Start()
    {
        base.Start();

        if (uiManagerSubSectionHandler == null)
        {
            uiManagerSubSectionHandler = FindAnyObjectByType<Utilities.UIManagerSubSectionHandler>();
        }

        if (uiManagerSubSectionHandler == null)
        {
            // Without a handler nothing is subscribed, and OnSectionChanged does nothing.
            return;
        }

        // At Start the sub button list is normally still empty, so this only caches the section
        // index.
        AssignSubSectionFunctions(CurrentSectionIndex());
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (uiManagerSubSectionHandler == null)
            return;

        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    private void OnDisable()
    {
        if (uiManagerSubSectionHandler != null)
        {
            uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        }
    }

    private void UiManagerSubSectionHandler_OnSubSectionAdded(List<Button> subButtonList, List<GameObject> subPanelList)
    {
        // The handler's lists are stored by reference, not copied.
        subButtons = subButtonList;
        subPanels = subPanelList;
        // The switch below uses the index captured here. The cached currentSectionIndex is read
        // again after the delay.
        StartCoroutine(AssignSections(CurrentSectionIndex()));
    }

    /// <summary>
    /// Use to change the current section to where <see cref="PhysSSCChapterManager.ActivateSection(int)"/>
    /// has been called
    /// </summary>
    /// <param name="sectionIndex"><inheritdoc/></param>
    protected override void OnSectionChanged(int sectionIndex)
    {
        if (uiManagerSubSectionHandler == null)
        {
            return;
        }

        // Clears the previous section's definition text on every section change.
        SetDefinition("");
    }

    /// <summary>
    /// Initialises each section to call events and listeners
    /// for the section methods and controllers
    /// Section functions are defined in their respective config methods
    /// </summary>
    /// <param name="sectionIndex"></param>
    /// <returns></returns>
    System.Collections.IEnumerator AssignSections(int sectionIndex)
    {
        // WaitForSeconds uses scaled time, so a time scale of 0 holds configuration back
        // indefinitely. The delay runs the setup after the sub-section handler's event has
        // returned.
        yield return new WaitForSeconds(0.1f);
        // All listeners on the sub buttons are removed before ConfigSectionN adds new ones.
        // Otherwise listeners from the previous section would still fire.
        AssignSubSectionFunctions(CurrentSectionIndex());
        SetCameraPerspective(false);
        SetPanelsOff();
        switch (sectionIndex)
        {
            // Only the first section calls SetSectionContents before its configuration.
            case 0:
                SetSectionContents(0);
                ConfigSection1();
                break;
            case 1:
                ConfigSection2();
                break;
            case 2:
                ConfigSection3();
                break;
            case 3:
                ConfigSection4();
                break;
            case 4:
                ConfigSection5();
                break;
            case 5:
                ConfigSection6();
                break;
        }
    }

    /// <summary>
    /// Cache the current section index
    /// Ensure no listeners are assigned on the subbuttons
    /// </summary>
    /// <param name="sectionIndex"></param>
    void AssignSubSectionFunctions(int sectionIndex)
    {
        currentSectionIndex = sectionIndex;
        if (subButtons == null || subButtons.Count == 0)
        {
            return;
        }

        foreach (var subButton in subButtons)
        {
            subButton.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Effect of temperature on resistivity
    /// Configures the UIButtons to allow the user to change between the resistance equations,
    /// For each version of the resistance equation, override the local prefab formula, that
    /// displays the current section's formula, and assign values to text field entries and the
    /// controller
    /// </summary>
    void ConfigSection1()
    {
        // GetComponent returns null when the section object lacks this controller, and the calls
        // below would then throw.
        sec1EffectofTemperatureonResistanceController = contentSections[currentSectionIndex].GetComponent<Sec1EffectofTemperatureonResistanceController>();
        sec1EffectofTemperatureonResistanceController.SetFormula();

        // Calculate and display the effect of temperature on resistivity formulas
        CalculationsAndUI<EffectOnResistance>(
            EffectOnResistance.Resistance,
            GlobalFormulaRegistry.CalculateEffectOnResistance,
            EffectOnResistanceFormulaUI.Get,
            OnSetControllerForResistivityTemp
        );

        // Input slots are ordered by the formula chosen, so the same slot index feeds different
        // setters from case to case.
        void OnSetControllerForResistivityTemp(EffectOnResistance formula, FormulaInput input, FormulaResult result)
        {
            switch (formula)
            {
                case EffectOnResistance.Resistance:
                case EffectOnResistance.ResistanceRadius:
                    sec1EffectofTemperatureonResistanceController.SetResistivity(input.Get(0));
                    sec1EffectofTemperatureonResistanceController.SetCableLength(input.Get(1));
                    sec1EffectofTemperatureonResistanceController.SetCableArea(input.Get(2));
                    break;

                case EffectOnResistance.Area:
                case EffectOnResistance.Radius:
                    sec1EffectofTemperatureonResistanceController.SetResistivity(input.Get(0));
                    sec1EffectofTemperatureonResistanceController.SetCableLength(input.Get(1));
                    sec1EffectofTemperatureonResistanceController.SetResistance(input.Get(2));
                    break;

                case EffectOnResistance.Length:
                    sec1EffectofTemperatureonResistanceController.SetResistance(input.Get(0));
                    sec1EffectofTemperatureonResistanceController.SetCableLength(input.Get(1));
                    sec1EffectofTemperatureonResistanceController.SetResistivity(input.Get(2));
                    break;

                case EffectOnResistance.Resistivity:
                    sec1EffectofTemperatureonResistanceController.SetResistivity(input.Get(0));
                    sec1EffectofTemperatureonResistanceController.SetCableLength(input.Get(1));
                    sec1EffectofTemperatureonResistanceController.SetCableArea(input.Get(2));
                    break;
            }
        }

        // Needs at least three sub buttons, or indexing throws ArgumentOutOfRangeException.
        subButtons[0].onClick.AddListener(() =>
        {
            sec1EffectofTemperatureonResistanceController.SetHeatsourceActive(false);
            SetDefinition(sec1EffectofTemperatureonResistanceController.resistanceDef);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            sec1EffectofTemperatureonResistanceController.SetHeatsourceActive(false);
            SetDefinition(sec1EffectofTemperatureonResistanceController.heatResestanceDef);
        });

        subButtons[2].onClick.AddListener(() =>
        {
        });
    }

    /// <summary>
    /// Configures the UIButtons to allow the user to change between the Ohm's Law 
    /// equations, for each equation, override the local prefab formula, that
    /// displays the current section's formula, and assign 
    /// values to text field entries and the controller
    /// </summary>
    void ConfigSection2()
    {
        sec8OhmsLawController = contentSections[currentSectionIndex].GetComponent<Sec8OhmsLawController>();
        // Panels are switched off again before the formula UI is built for this section.
        SetPanelsOff();

        CalculationsAndUI<OhmsLawFormula>(
            OhmsLawFormula.Voltage,
            GlobalFormulaRegistry.CalculateOhmsLaw,
            OhmsLawFormulaUI.Get,
            OnShowOhmsLaw
        );

        void OnShowOhmsLaw(OhmsLawFormula formula, FormulaInput input, FormulaResult result)
        {
            switch (formula)
            {
                case OhmsLawFormula.Resistance:
                    // Arg ( float voltage )
                    sec8OhmsLawController.SetVoltage(Mathf.InverseLerp(0.1f, 20, input.Get(0)));
                    break;

                case OhmsLawFormula.Current:
                    // Arg ( float voltage, float resistance )
                    sec8OhmsLawController.SetResistivity(input.Get(1));
                    sec8OhmsLawController.SetVoltage(Mathf.InverseLerp(0.1f, 20, input.Get(0)));
                    break;

                case OhmsLawFormula.Voltage:
                    // Arg ( float current, float resistance )
                    sec8OhmsLawController.SetResistivity(input.Get(1));
                    // Voltage is the unknown here, so the computed result drives the model rather
                    // than an input.
                    sec8OhmsLawController.SetVoltage(Mathf.InverseLerp(0.1f, 20, result.Value));
                    break;
            }
        }


        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec8OhmsLawController.definition);
        });
    }

    /// <summary>
    /// Configures the UIButtons and interactive prefab to allow the user to start/stop
    /// and change between the Electric currant equations, for each equation, override
    /// the local prefab formula, that displays the current section's formula, 
    /// and assign values to text field entries and the controller
    /// </summary>
    void ConfigSection3()
    {
        sec3ElectricCurrentController = contentSections[currentSectionIndex].GetComponent<Sec3ElectricCurrentController>();

        UIButtons startCurrentButton = GetCurrentSectionUIButtons(1)[0];
        startCurrentButton.SetButtonText("Start");
        // Old listeners are removed first, so re-entering the section does not stack click
        // handlers on this button.
        startCurrentButton.GetButton().onClick.RemoveAllListeners();
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            // The button text follows the returned state: false shows "Start" and true shows
            // "Stop".
            if (!sec3ElectricCurrentController.StartStopCurrent())
            {
                startCurrentButton.SetButtonText("Start");
                return;
            }
            startCurrentButton.SetButtonText("Stop");
        });

        CalculationsAndUI<ElectricCurrent>(
            ElectricCurrent.Current,
            GlobalFormulaRegistry.CalculateElectricCurrent,
            ElectricCurrentFormulaUI.Get,
            OnElectricCurrent
        );

        void OnElectricCurrent(ElectricCurrent formula, FormulaInput input, FormulaResult result)
        {
            switch (formula)
            {
                case ElectricCurrent.Current:
                    sec3ElectricCurrentController.SetCharge(input.Get(0));
                    sec3ElectricCurrentController.SetTimeOfAnimationPlay(input.Get(1));
                    break;

                case ElectricCurrent.Charge:
                    sec3ElectricCurrentController.SetCurrentFlow(input.Get(0));
                    sec3ElectricCurrentController.SetTimeOfAnimationPlay(input.Get(1));
                    break;

                case ElectricCurrent.Time:
                    sec3ElectricCurrentController.SetCharge(input.Get(0));
                    sec3ElectricCurrentController.SetCurrentFlow(input.Get(1));
                    break;
            }
        }
    }

    /// <summary>
    /// Configures the UIButtons and interactive prefab to allow the user to change
    /// between the Circuits Electric current equations, status is set to current
    /// branching, for each equation, override the local prefab formula, that
    /// displays the current section's formula, and assign values to
    /// text field entries and the controller
    /// </summary>
    void ConfigSection4()
    {
        sec4CircuitElectricCurrentController = contentSections[currentSectionIndex].GetComponent<Sec4CircuitElectricCurrentController>();

        CalculationsAndUI<CircuitElectricCurrentFormula>(
            CircuitElectricCurrentFormula.Current,
            GlobalFormulaRegistry.CalculateCircuitElectricCurrent,
            CircuitElectricCurrentFormulaUI.Get,
            OnCircuitElectricCurrent
        );

        void OnCircuitElectricCurrent(CircuitElectricCurrentFormula formula, FormulaInput input, FormulaResult result)
        {
            switch (formula)
            {
                case CircuitElectricCurrentFormula.Current:
                    // Rext_(unknown) = (V) / I, This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(0);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(input.Get(1), null, null, null, input.Get(2), input.Get(0), null);
                    break;

                case CircuitElectricCurrentFormula.EMF:
                    // emf (unknown) = V + ( I x r ), This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(0);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(input.Get(1), null, null, null, input.Get(2), null, input.Get(0));
                    break;

                case CircuitElectricCurrentFormula.Resistance:
                    // Rext (unknown) = V / I, This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(0);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(null, null, null, null, input.Get(2), input.Get(0), input.Get(1));
                    break;

                case CircuitElectricCurrentFormula.InternalResistance:
                    // r (unknown) = ( emf - V) / I, This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(0);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(input.Get(2), null, null, null, null, input.Get(0), input.Get(1));
                    break;

                case CircuitElectricCurrentFormula.Voltage:
                    // V (unknown)  = emf – I x r, This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(0);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(input.Get(1), null, null, null, null, null, input.Get(0));
                    break;

                case CircuitElectricCurrentFormula.InternalVoltage:
                    // V (unknown) = emf – I x r, This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(0);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(input.Get(1), null, null, null, null, null, input.Get(0));
                    break;

                case CircuitElectricCurrentFormula.EqualResistanceSeries:
                    // Rs (unknown) = R1 + R2 ..., This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(1);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(input.Get(0), input.Get(1), null, null, null, null, null);
                    break;

                case CircuitElectricCurrentFormula.EqualResistanceParallel:
                    // 1/Rp (unknown) = 1/R1 + 1/R2..., This the are the values used to set the controller
                    sec4CircuitElectricCurrentController.SetCurrentCicuitType(2);
                    sec4CircuitElectricCurrentController.SetResistorVoltageCurrentValue(null, null, input.Get(0), input.Get(1), null, null, null);
                    break;
            }
        }
    }

    /// <summary>
    /// Configures the UIButtons and interactive prefab to allow the user to change
    /// between the Electric power equations, status is set to current
    /// branching, for each equation, override the local prefab formula, that
    /// displays the current section's formula, and assign values to
    /// text field entries and the controller
    /// </summary>
    void ConfigSection5()
    {
        sec5ElectricPowerController = contentSections[currentSectionIndex].GetComponent<Sec5ElectricPowerController>();

        CalculationsAndUI<ElectricPowerControllerType>(
            ElectricPowerControllerType.WorkDone,
            GlobalFormulaRegistry.CalculateElectricPower,
            ElectricPowerFormulaUI.Get,
            OnElectricPower
        );

        void OnElectricPower(ElectricPowerControllerType formula, FormulaInput input, FormulaResult result)
        {

            switch (formula)
            {
                case ElectricPowerControllerType.WorkDone:
                    // W (unknown) = P x t, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(null, null, null, null, null, input.Get(0), null);
                    break;

                case ElectricPowerControllerType.WorkeDoneCurrent:
                    // W (unknown) = V x I x t, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(null, null, null, null, null, input.Get(0), input.Get(1));
                    break;

                case ElectricPowerControllerType.WorkDoneResistance:
                    // W (unknown) = P x R t, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(input.Get(1), null, null, null, null, null, input.Get(0));
                    break;

                case ElectricPowerControllerType.WorkeDoneVoltage:
                    // W (unknown) = V x I / R x t, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(input.Get(2), null, null, null, null, input.Get(0), null);
                    break;

                // This case and Power only set the circuit type and pass no values to the model.
                case ElectricPowerControllerType.WorkDonePower:
                    // W (unknown) = P x t
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    break;

                case ElectricPowerControllerType.Power:
                    // P (unknown) = W / t
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    break;

                case ElectricPowerControllerType.PowerCharge:
                    // P (unknown) = K / t, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(null, null, null, null, null, input.Get(0), null);
                    break;

                case ElectricPowerControllerType.PowerCurrent:
                    // P (unknown) = VI, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(null, null, null, null, null, input.Get(1), input.Get(0));

                    break;

                case ElectricPowerControllerType.PowerResistance:
                    // P (unknown) = VI = V²/R = I²R, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(input.Get(1), null, null, null, null, null, input.Get(0));
                    break;

                case ElectricPowerControllerType.PowerVoltage:
                    // P (unknown) = VI = V²/R = I²R, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(input.Get(1), null, null, null, null, input.Get(0), null);
                    break;

                case ElectricPowerControllerType.Current:
                    // I (unknown) = W /Vt, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(null, null, null, null, null, input.Get(1), null);
                    break;

                case ElectricPowerControllerType.Resistance:
                    // R (unknown) = Vt / W, This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(0);
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(null, null, null, null, null, input.Get(0), null);
                    break;

                case ElectricPowerControllerType.ResistanceSeries:
                    // Rs (unknown) = R1 + R2 ..., This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(1); // series
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(input.Get(0), input.Get(1), null, null, null, null, null);
                    break;

                case ElectricPowerControllerType.ResistanceParallel:
                    // 1/Rp (unknown) = 1/R1 + 1/R2..., This the are the values used to set the controller
                    sec5ElectricPowerController.SetCurrentCicuitType(2); // parallel
                    sec5ElectricPowerController.SetResistorVoltageCurrentValue(null, null, input.Get(0), input.Get(1), null, null, null);
                    break;
            }
        }
    }

    /// <summary>
    /// Configures the UIButtons and interactive prefab to allow the user to change
    /// between the Resistors in combinations equations, for each equation,
    /// override the local prefab formula, that, displays the current
    /// section's formula, and assign values to
    /// text field entries and the controller
    /// </summary>    
    void ConfigSection6()
    {
        sec10CombinationofResistorsController = contentSections[currentSectionIndex].GetComponent<Sec10CombinationofResistorsController>();

        /// Series add/discard resistors
        List<decimal> seriesResistorValues = new List<decimal>();

        // Parallel add/discard resistors
        List<decimal> parallelResistorValues = new List<decimal>();

        // parallel/series combination lists
        List<decimal> combinedSeriesResistorValues = new List<decimal>();
        List<decimal> combinedParallelResistorValues = new List<decimal>();

        // Button 0 hides all panels and blanks the formula, working and result fields.
        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec10CombinationofResistorsController.definition); // definition of combination of resistors
            List<UITMPTextGUIs> infofields = GetCurrentSectionInfoUITextFields(4);
            infofields[0].SetTexts(""); // formula
            infofields[1].SetTexts(""); // calculations
            infofields[2].SetTexts(""); // results
        });


        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec10CombinationofResistorsController.defSeriesResistor); // definition of series connection of resistors
            // Panel 0 is shown after SetPanelsOff, so only this panel stays visible.
            subPanels[0].gameObject.SetActive(true);

            // series add/discard resistors
            void InitialiseAddRemoveSeriesCap()
            {
                // Each click fetches the section's fields again and adds new listeners to the Add
                // and Remove buttons.
                List<UIInputFields> inputfields = GetCurrentSectionUIInputFields(1);
                List<UIButtons> uiButtons = GetCurrentSectionUIButtons(2);
                List<UITMPTextGUIs> infofields = GetCurrentSectionInfoUITextFields(3);

                UIButtons uiButtonAdd = uiButtons[0]; // get add button
                UIButtons uiButtonRemove = uiButtons[1]; // get remove button

                UIInputFields addFarad = inputfields[0]; // get the input field

                addFarad.SetTitle("Add Resistor");
                uiButtonAdd.SetButtonText("Add");
                uiButtonRemove.SetButtonText("Remove");

                UITMPTextGUIs formula = infofields[0];
                UITMPTextGUIs calculations = infofields[1];
                UITMPTextGUIs result = infofields[2];

                // Add button: add to controller, then add to list
                uiButtonAdd.GetButton().onClick.AddListener(() =>
                {
                    decimal newValue = ParseDecimal(addFarad.GetInputField().text);
                    float value = sec10CombinationofResistorsController.SeriesConnectionsOfResistors.AddDiscardCapacitors(1);

                    seriesResistorValues.Add(newValue);

                    // The controller reports how many resistors it holds after the add. If that
                    // count differs from the list's count, for example because the controller is
                    // already full and did not grow, the value just appended is dropped again.
                    // This keeps the list and the animated circuit at the same length.
                    if (seriesResistorValues.Count != value) // if duplicate value
                    {
                        seriesResistorValues.RemoveAt(seriesResistorValues.Count - 1); // Remove the item from the list if there's a duplicate
                        return;
                    }

                    UpdateEquivalentSeriesResistorUIs(seriesResistorValues.ToArray());
                });

                // Remove button: remove from controller, then remove from list if needed
                uiButtonRemove.GetButton().onClick.AddListener(() =>
                {
                    // The controller is told to remove one even when the list is empty. Only the
                    // list removal is guarded by the count check.
                    sec10CombinationofResistorsController.SeriesConnectionsOfResistors.AddDiscardCapacitors(-1); // remove from controller

                    if (seriesResistorValues.Count > 0)
                        seriesResistorValues.RemoveAt(seriesResistorValues.Count - 1);

                    UpdateEquivalentSeriesResistorUIs(seriesResistorValues.ToArray());
                });

                // Updates the ui for UpdateEquivalentSeriesResistorUIs
                void UpdateEquivalentSeriesResistorUIs(decimal[] values)
                {
                    // With no resistors there is nothing to sum, so zeros are shown and the
                    // working is cleared.
                    if (values.Length == 0)
                    {
                        formula.SetTexts(@"R_{s} = 0");
                        calculations.SetTexts("");
                        result.SetTexts(@"R_{s} = 0\,\Omega");
                        return;
                    }

                    string formulaStr = @"R_{s} = ";
                    string calcStr = @"R_{s} = ";

                    // This is a plain sum. Example: 2, 3 and 5 give 10.000. Skipping zeros does
                    // not change the total.
                    decimal seriesSum = 0m;
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (i > 0)
                        {
                            formulaStr += " + ";
                            calcStr += " + ";
                        }

                        formulaStr += $@"R_{{{i + 1}}}";
                        calcStr += values[i] > 0 ? $"{FormatValue(values[i])}" : "0";

                        if (values[i] != 0)
                        {
                            seriesSum += values[i];
                        }
                    }

                    formula.SetTexts(formulaStr);
                    calculations.SetTexts(calcStr + $@"

R_{{s}} = {FormatValue(seriesSum)}\,\Omega");
                    result.SetTexts($@"R_{{s}} = {FormatValue(seriesSum)}\,\Omega");
                }

                // Load in the default series caps values
                UpdateEquivalentSeriesResistorUIs(seriesResistorValues.ToArray());
            }

            InitialiseAddRemoveSeriesCap();
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec10CombinationofResistorsController.defParallelResistor); // definition of parallel connection of resistors
            subPanels[1].gameObject.SetActive(true);

            // Parallel add/discard resistors
            void InitialiseAddRemoveParallelCap()
            {
                List<UIButtons> uiButtons = GetCurrentSectionUIButtons(2);
                List<UIInputFields> inputfields = GetCurrentSectionUIInputFields(1);
                List<UITMPTextGUIs> infofields = GetCurrentSectionInfoUITextFields(3);

                UIButtons uiButtonAdd = uiButtons[0];
                UIButtons uiButtonRemove = uiButtons[1];

                UIInputFields addFarad = inputfields[0];
                addFarad.SetTitle("Add Resistance");

                uiButtonAdd.SetButtonText("Add");
                uiButtonRemove.SetButtonText("Remove");

                UITMPTextGUIs formula = infofields[0];
                UITMPTextGUIs calculations = infofields[1];
                UITMPTextGUIs result = infofields[2];

                // Add button: add to controller, then add to list
                uiButtonAdd.GetButton().onClick.AddListener(() =>
                {
                    // The text is parsed before the add is sent to the controller, so text that
                    // is not a number changes neither. The returned count decides below whether
                    // the new value is kept.
                    decimal newValue = ParseDecimal(addFarad.GetInputField().text);
                    float value = sec10CombinationofResistorsController.ParallelConnectionsOfResistors.AddDiscardCapacitors(1);

                    parallelResistorValues.Add(newValue);

                    // If the controller's count and the list's count disagree, the appended value
                    // is dropped so the two stay the same length.
                    if (parallelResistorValues.Count != value)
                    {
                        parallelResistorValues.RemoveAt(parallelResistorValues.Count - 1); // Remove the item from the list if there's a duplicate
                        return;
                    }

                    UpdateParallelResistorUIs(parallelResistorValues.ToArray());
                });

                // Remove button: remove from controller, then remove from list if needed
                uiButtonRemove.GetButton().onClick.AddListener(() =>
                {
                    // The controller is told to remove one even when the list is empty. Only the
                    // list removal is guarded by the count check.
                    sec10CombinationofResistorsController.ParallelConnectionsOfResistors.AddDiscardCapacitors(-1); // remove from controller

                    if (parallelResistorValues.Count > 0)
                        parallelResistorValues.RemoveAt(parallelResistorValues.Count - 1);

                    UpdateParallelResistorUIs(parallelResistorValues.ToArray());
                });

                void UpdateParallelResistorUIs(decimal[] values)
                {
                    // With no resistors there is nothing to sum, so zeros are shown and the
                    // working is cleared.
                    if (values.Length == 0)
                    {
                        formula.SetTexts(@"\frac{1}{R_{p}} = 0");
                        calculations.SetTexts("");
                        result.SetTexts(@"R_{p} = 0\,\Omega");
                        return;
                    }

                    string formulaStr = @"\frac{1}{R_{p}} = ";
                    string calcStr = @"\frac{1}{R_{p}} = ";

                    decimal parallelSum = 0m;
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (i > 0)
                        {
                            formulaStr += " + ";
                            calcStr += " + ";
                        }

                        formulaStr += $@"\frac{{1}}{{R_{{{i + 1}}}}}";
                        // This string is not verbatim, so "\\" produces a single backslash for
                        // TEXDraw. Values of zero or below are written as 1/0 in the working.
                        calcStr += values[i] > 0 ? $"\\frac{{1}}{{{FormatValue(values[i])}}}" : "\\frac{1}{0}";

                        if (values[i] != 0)
                        {
                            parallelSum += 1m / values[i];
                        }
                    }

                    // Zero entries are left out of the sum, and the guard prevents a division by
                    // zero when nothing was added. Example: 2 and 4 give 1/2 + 1/4 = 0.75, so the
                    // total is 1/0.75 = 1.333. Values at or below zero are written as 1/0 in the
                    // working, but only exact zeros are left out of the sum.
                    decimal totalResistance = parallelSum > 0 ? 1m / parallelSum : 0;

                    formula.SetTexts(formulaStr);
                    // This verbatim string keeps its real line breaks, so the working shows the
                    // summed reciprocal and the total on separate lines.
                    calculations.SetTexts(calcStr + $@"

\frac{{1}}{{R_{{p}}}} = {FormatValue(parallelSum)}

R_{{p}} = {FormatValue(totalResistance)}\,\Omega");
                    result.SetTexts($@"R_{{p}} = {FormatValue(totalResistance)}\,\Omega");
                }

                // Load in the default parallel caps values
                UpdateParallelResistorUIs(parallelResistorValues.ToArray());
            }

            InitialiseAddRemoveParallelCap();
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec10CombinationofResistorsController.defEquivalantResistance); // definition of equivalent resistor
            subPanels[2].gameObject.SetActive(true);

            // parallel/series combination 
            void InitialiseSeriesParallelCombination()
            {
                // Four buttons are expected, in the order add series, add parallel, remove series,
                // remove parallel.
                List<UIButtons> uiButtons = GetCurrentSectionUIButtons(4);
                List<UIInputFields> inputfields = GetCurrentSectionUIInputFields(1);
                List<UITMPTextGUIs> infofields = GetCurrentSectionInfoUITextFields(3);

                UIButtons uiButtonAddS = uiButtons[0];
                UIButtons uiButtonAddP = uiButtons[1];
                UIButtons uiButtonRemoveS = uiButtons[2];
                UIButtons uiButtonRemoveP = uiButtons[3];

                UIInputFields addFarad = inputfields[0];
                UITMPTextGUIs formula = infofields[0];
                UITMPTextGUIs calculations = infofields[1];
                UITMPTextGUIs result = infofields[2];

                addFarad.SetTitle("Add Resistance");

                uiButtonAddS.SetButtonText("Add Series");
                uiButtonAddP.SetButtonText("Add Parallel");
                uiButtonRemoveS.SetButtonText("Remove Series");
                uiButtonRemoveP.SetButtonText("Remove Parallel");

                // These alias the method-level lists. Values entered here survive switching away
                // and back to this panel while the section's listeners remain.
                var seriesCaps = combinedSeriesResistorValues; // track series capacitors
                var parallelCaps = combinedParallelResistorValues; // track parallel capacitors

                void UpdateComboResistorUIs()
                {
                    // With both sides empty there is nothing to sum, so zeros are shown.
                    if (seriesCaps.Count == 0 && parallelCaps.Count == 0)
                    {
                        formula.SetTexts(@"R_{eq} = 0");
                        calculations.SetTexts("");
                        result.SetTexts(@"R_{eq} = 0\,\Omega");
                        return;
                    }

                    // Calculate series sum
                    decimal seriesSum = 0m;
                    foreach (var cap in seriesCaps)
                    {
                        // Zero entries are left out of the series sum.
                        if (cap != 0) seriesSum += cap;
                    }

                    // Calculate parallel equivalent
                    decimal parallelSum = 0m;
                    foreach (var cap in parallelCaps)
                    {
                        if (cap != 0) parallelSum += 1m / cap;
                    }
                    // The parallel part is the reciprocal of the summed reciprocals, and zero
                    // entries are skipped. It stays 0 when nothing usable was added. Example:
                    // series 2 and 3 give 5, and parallel 6 and 3 give 1/6 + 1/3 = 0.5, so Rp = 2
                    // and Req = 7.000.
                    decimal parallelEquivalent = parallelSum > 0 ? 1m / parallelSum : 0;

                    // Calculate total equivalent
                    decimal totalResistance = seriesSum + parallelEquivalent;

                    // Build formula string
                    string formulaStr = "";
                    string calcStr = "";

                    if (seriesCaps.Count > 0)
                    {
                        string seriesFormula = "";
                        string seriesCalc = "";
                        for (int i = 0; i < seriesCaps.Count; i++)
                        {
                            if (i > 0)
                            {
                                seriesFormula += " + ";
                                seriesCalc += " + ";
                            }
                            seriesFormula += $@"R_{{{i + 1}}}";
                            seriesCalc += FormatValue(seriesCaps[i]);
                        }
                        formulaStr += $@"R_{{s}} = {seriesFormula}";
                        calcStr += $@"R_{{s}} = {seriesCalc} = {FormatValue(seriesSum)}\,\Omega";
                    }

                    if (parallelCaps.Count > 0)
                    {
                        string parallelFormula = "";
                        string parallelCalc = "";
                        for (int i = 0; i < parallelCaps.Count; i++)
                        {
                            if (i > 0)
                            {
                                parallelFormula += " + ";
                                parallelCalc += " + ";
                            }
                            parallelFormula += $@"\frac{{1}}{{R_{{{i + 1}}}}}";
                            parallelCalc += parallelCaps[i] > 0 ? $@"\frac{{1}}{{{FormatValue(parallelCaps[i])}}}" : @"\frac{1}{0}";
                        }
                        // A blank line separates the parallel block from the series block only
                        // when a series block was written.
                        if (!string.IsNullOrEmpty(formulaStr))
                        {
                            formulaStr += "\n\n";
                            calcStr += "\n\n";
                        }
                        formulaStr += $@"\frac{{1}}{{R_{{p}}}} = {parallelFormula}";
                        calcStr += $@"\frac{{1}}{{R_{{p}}}} = {parallelCalc}";
                        // In a verbatim string "\n" is a backslash followed by n, not a line
                        // break, unlike the "\n\n" strings above. What is shown depends on how
                        // TEXDraw reads it.
                        calcStr += $@"\nR_{{p}} = {FormatValue(parallelEquivalent)}\,\Omega";
                    }

                    // Add final equation
                    if (!string.IsNullOrEmpty(formulaStr))
                    {
                        formulaStr += "\n\n";
                    }

                    // The final line names only the parts that are present. The empty case has
                    // already returned, so the else branch always has at least one parallel
                    // resistor.
                    if (seriesCaps.Count > 0 && parallelCaps.Count > 0)
                    {
                        formulaStr += $@"R_{{eq}} = R_{{s}} + R_{{p}}";
                    }
                    else if (seriesCaps.Count > 0)
                    {
                        formulaStr += $@"R_{{eq}} = R_{{s}}";
                    }
                    else
                    {
                        formulaStr += $@"R_{{eq}} = R_{{p}}";
                    }

                    formula.SetTexts(formulaStr);
                    calculations.SetTexts(calcStr);
                    result.SetTexts($@"R_{{eq}} = {FormatValue(totalResistance)}\,\Omega");
                }

                uiButtonAddS.GetButton().onClick.AddListener(() =>
                {
                    // Each side holds at most three resistors. The check runs before the
                    // controller call, so the model and the list never exceed that.
                    if (seriesCaps.Count >= 3) return; // max reached
                    decimal newValue = ParseDecimal(addFarad.GetInputField().text);
                    sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(1, true);
                    seriesCaps.Add(newValue);
                    UpdateComboResistorUIs();
                });

                uiButtonRemoveS.GetButton().onClick.AddListener(() =>
                {
                    // Unlike the single-type panels, an empty side returns before the controller
                    // is called. The model and the list are only changed together.
                    if (seriesCaps.Count <= 0) return; // none to remove
                    sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(-1, true);
                    seriesCaps.RemoveAt(seriesCaps.Count - 1);
                    UpdateComboResistorUIs();
                });

                uiButtonAddP.GetButton().onClick.AddListener(() =>
                {
                    // The parallel side is capped at three, and the check runs before the
                    // controller is told to add.
                    if (parallelCaps.Count >= 3) return; // max reached
                    decimal newValue = ParseDecimal(addFarad.GetInputField().text);
                    sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(1, false);
                    parallelCaps.Add(newValue);
                    UpdateComboResistorUIs();
                });

                uiButtonRemoveP.GetButton().onClick.AddListener(() =>
                {
                    // An empty parallel side returns before the controller is called, so both stay
                    // unchanged.
                    if (parallelCaps.Count <= 0) return; // none to remove
                    sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(-1, false);
                    parallelCaps.RemoveAt(parallelCaps.Count - 1);
                    UpdateComboResistorUIs();
                });

                // Load in the default series/parallel caps values
                UpdateComboResistorUIs();
            }

            InitialiseSeriesParallelCombination();
        });
    }

    /// <summary>
    /// hides the sub panels for the active section
    /// </summary>
    void SetPanelsOff()
    {
        // Null entries are skipped, so a destroyed panel does not stop the others from being
        // hidden.
        foreach (GameObject subPanel in subPanels)
        {
            if (subPanel == null) continue;
            subPanel.gameObject.SetActive(false);
        }

        // Runs after the panels are hidden, so the right-hand info area is reset on every panel or
        // section switch.
        ResetUiInfoSectionRight();
    }

    /// <summary>
    /// Always three decimal places, for example 1.33333 becomes "1.333". The decimal separator
    /// follows the current culture.
    /// </summary>
    static string FormatValue(decimal v) => v.ToString("F3");

    /// <summary>
    /// converts multi-decimal string 
    /// </summary>
    static decimal ParseDecimal(string text)
    {
        // An empty field counts as 0, so pressing Add with no text adds a zero resistor.
        if (string.IsNullOrEmpty(text))
            return 0m;
        // Convert.ToDecimal parses with the current culture. It throws FormatException for
        // non-numeric text and OverflowException for values outside the decimal range.
        return System.Convert.ToDecimal(text);
    }
}
