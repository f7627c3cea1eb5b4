/*
 * Drives the sub-section buttons and side panels of one physics chapter. When the sub-section
 * handler reports new button and panel lists, the manager stores them, strips every click
 * listener, and wires fresh listeners for whichever of eleven sections is current. Each section's
 * listeners read texts from, and call methods on, that section's controller component, which is
 * fetched from contentSections by the stored section index. Many listeners fetch the shared info
 * area's buttons, sliders, dropdowns and text fields and compute the shown values locally, such as
 * capacitance, stored energy, series and parallel equivalents, and electric flux.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Utilities;
using static UI.UIManager;

public class PhysHSCPart2Ch2UIDocManager : PhysSSCHSCChapterManager
{
    [Header("References")]
    [SerializeField] private UIManagerSubSectionHandler uiManagerSubSectionHandler;

    /// <summary>
    /// Index of the section whose controller the ConfigSection methods fetch from contentSections.
    /// Only AssignSubSectionFunctions writes it, so that method must run before any ConfigSection
    /// call.
    /// </summary>
    private int currentSectionIndex;

    /// <summary>
    /// Section controllers, each set at the top of its ConfigSection method and read by the
    /// closures that method adds. The number in a type name does not match the section index: index
    /// 5 uses Sec13ElectricFieldIntensity and index 6 uses Sec6ElectricDipoleController.
    /// </summary>
    private Sec1PointChargeController sec1PointChargeController;
    private Sec2CoulombsLawController sec2CoulombsLawController;
    private Sec3ElectricFieldController sec3ElectricFieldController;
    private Sec4ElectricFieldLinesController sec4ElectricFieldLinesController;
    private Sec5ElectricPotentialController sec5ElectricpotentialController;
    private Sec6ElectricDipoleController sec6ElectricDipoleController;
    private Sec7ConductorCapacitanceController sec7ConductorCapacitanceController;
    private Sec12ConductorInsulatorandDielectricController sec12InsulatorandDielectricController;
    private Sec13ElectricFieldIntensity sec13ElectricFieldIntensity;
    private Sec14ElectricFluxController sec14ElectricFluxController;
    private Sec15GaussLawController sec15GaussLawController;

    /// <summary>
    /// These start empty rather than null, so SetPanelsOff and AssignSubSectionFunctions can run
    /// before the handler first reports its lists. After that they refer to the list objects the
    /// handler passed in.
    /// </summary>
    private List<Button> subButtons = new List<Button>();
    private List<GameObject> subPanels = new List<GameObject>();

    protected override void Start()
    {
        base.Start();

        // Unity calls OnEnable before Start. When the handler was not assigned in the Inspector,
        // OnEnable returned early, so the event subscription happens here after the lookup.
        if (uiManagerSubSectionHandler == null)
        {
            uiManagerSubSectionHandler = FindAnyObjectByType<UIManagerSubSectionHandler>();
        }

        // Records the current section index; if button lists were already delivered, their click
        // listeners are also removed.
        AssignSubSectionFunctions(CurrentSectionIndex());

        // Removing before adding keeps a single subscription even when OnEnable already added this
        // handler, because removing a delegate that was never added does nothing.
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // On a later enable the handler found earlier is reused; while none is known yet, Start
        // does the subscription instead.
        if (uiManagerSubSectionHandler == null)
            return;

        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    private void OnDisable()
    {
        // Unsubscribes so a disabled manager does not rewire buttons when new sub-sections are
        // reported.
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        // The dipole's handler joined a static event: it leaves with the chapter, or a later drag runs it on this destroyed screen.
        Utilities.ObjectDragController.OnDragging -= UpdateDipole;
    }

    /// <summary>
    /// Runs each time the handler reports a new set of sub-section buttons and panels. The lists
    /// replace the stored ones before AssignSections reads them by index, so the ConfigSection
    /// methods index into the newest lists.
    /// </summary>
    private void UiManagerSubSectionHandler_OnSubSectionAdded(List<Button> subButtonList, List<GameObject> subPanelList)
    {
        this.subButtons = subButtonList;
        this.subPanels = subPanelList;

        AssignSections(CurrentSectionIndex());
    }

    /// <summary>
    /// Does nothing until a handler is known; otherwise only the definition text is reset here, and
    /// the button wiring is left to UiManagerSubSectionHandler_OnSubSectionAdded.
    /// </summary>
    protected override void OnSectionChanged(int sectionIndex)
    {
        if (uiManagerSubSectionHandler == null) return;
        SetDefinition("");
    }

    /// <summary>
    /// Rebuilds the wiring for one section: it clears old listeners, turns the camera perspective
    /// off, hides every sub-panel, then hands off to the matching ConfigSection method. Index n
    /// runs ConfigSection(n+1), so index 0 runs ConfigSection1 and index 10 runs ConfigSection11;
    /// any other index leaves the buttons with no listeners.
    /// </summary>
    private void AssignSections(int sectionIndex)
    {
        // The caller also passes CurrentSectionIndex(), so the stored index and the switch value
        // agree.
        AssignSubSectionFunctions(CurrentSectionIndex());

        // Every section starts with the perspective off; only the first button of section index 8
        // turns it on.
        SetCameraPerspective(false);

        SetPanelsOff();

        switch (sectionIndex)
        {
            default:
                break;
            case 0:
                // Only the first section calls SetSectionContents here, with index 0, before its
                // buttons are wired.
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
            case 6:
                ConfigSection7();
                break;
            case 7:
                ConfigSection8();
                break;
            case 8:
                ConfigSection9();
                break;
            case 9:
                ConfigSection10();
                break;
            case 10:
                ConfigSection11();
                break;
        }
    }

    /// <summary>
    /// Stores the index and removes every click listener from each sub-button, so the ConfigSection
    /// method that follows starts from buttons without an earlier section's handlers. A null or
    /// empty list only stores the index.
    /// </summary>
    private void AssignSubSectionFunctions(int sectionIndex)
    {
        currentSectionIndex = sectionIndex;

        if (subButtons == null || subButtons.Count == 0) return;

        for (int i = 0; i < subButtons.Count; i++)
        {
            subButtons[i].onClick.RemoveAllListeners();
        }
    }

    #region Sections

    /// <summary>
    /// Section index 0. The first two buttons only show definition texts; buttons 2 to 6 each also
    /// open the panel at the button index minus 2, so button 4 opens subPanels[2]. At least seven
    /// buttons are needed, or wiring throws ArgumentOutOfRangeException.
    /// </summary>
    private void ConfigSection1()
    {
        sec1PointChargeController = contentSections[currentSectionIndex].GetComponent<Sec1PointChargeController>();

        subButtons[0].onClick.AddListener(() =>
        {
            // Each handler hides all panels first, so only the panel this click opens stays
            // visible among the sub-panels.
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.pointChargeDefinition);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.positiveDef);
            subPanels[0].SetActive(true);
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[1].SetActive(true);
        });

        subButtons[4].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[2].SetActive(true);
        });

        subButtons[5].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[3].SetActive(true);
        });

        subButtons[6].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[4].SetActive(true);
        });
    }

    /// <summary>
    /// Section index 1. Buttons 1 to 3 each open one panel and pass their own number, 1 to 3, to
    /// SetCurrentAttractionRepultionForce; button 1 sets no definition.
    /// </summary>
    private void ConfigSection2()
    {
        sec2CoulombsLawController = contentSections[currentSectionIndex].GetComponent<Sec2CoulombsLawController>();

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec2CoulombsLawController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[0].SetActive(true);
            sec2CoulombsLawController.SetCurrentAttractionRepultionForce(1);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec2CoulombsLawController.positiveDef);
            subPanels[1].SetActive(true);
            sec2CoulombsLawController.SetCurrentAttractionRepultionForce(2);
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec2CoulombsLawController.negativeDef);
            subPanels[2].SetActive(true);
            sec2CoulombsLawController.SetCurrentAttractionRepultionForce(3);
        });
    }

    /// <summary>
    /// Section index 2. This follows the same layout as index 1 but makes no controller call;
    /// button 1 opens subPanels[0] without setting a definition.
    /// </summary>
    private void ConfigSection3()
    {
        sec3ElectricFieldController = contentSections[currentSectionIndex].GetComponent<Sec3ElectricFieldController>();

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec3ElectricFieldController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[0].SetActive(true);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec3ElectricFieldController.positiveDef);
            subPanels[1].SetActive(true);
        }); 

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec3ElectricFieldController.negativeDef);
            subPanels[2].SetActive(true);
        });
    }

    /// <summary>
    /// Section index 3. Button 0 shows the definition, and buttons 1 to 5 open subPanels[0] to
    /// subPanels[4] in order without text.
    /// </summary>
    private void ConfigSection4()
    {
        sec4ElectricFieldLinesController = contentSections[currentSectionIndex].GetComponent<Sec4ElectricFieldLinesController>();

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec4ElectricFieldLinesController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[0].SetActive(true);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[1].SetActive(true);
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[2].SetActive(true);
        });

        subButtons[4].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[3].SetActive(true);
        });

        subButtons[5].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[4].SetActive(true);
        });
    }

    /// <summary>
    /// Section index 4. Button 0 shows the definition with subPanels[0]; button 1 opens the
    /// equipotential panel and fills the info area with two fixed texts and one button that calls
    /// SelectSurfaces.
    /// </summary>
    private void ConfigSection5()
    {
        sec5ElectricpotentialController = contentSections[currentSectionIndex].GetComponent<Sec5ElectricPotentialController>();

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec5ElectricpotentialController.definition);
            subPanels[0].gameObject.SetActive(true);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec5ElectricpotentialController.equiPotentialSurfaceDef);
            subPanels[1].gameObject.SetActive(true);

            // Only element 0 of the buttons and elements 0 and 1 of the text fields are used
            // below.
            var uiButtons = GetCurrentSectionUIButtons(1);
            var uiInfoDisplays = GetCurrentSectionInfoUITextFields(2);

            var uiInfoDisplay = uiInfoDisplays[0];
            var uiInfoDisplay1 = uiInfoDisplays[1];

            uiInfoDisplay.SetTexts("No Work Done");
            uiInfoDisplay1.SetTexts("ΔV = 0");

            var uiButton = uiButtons[0];

            uiButton.SetButtonText("Switch Surface");

            uiButton.GetButton().onClick.AddListener(() =>
            {
                sec5ElectricpotentialController.EquipotentialSurface.SelectSurfaces();
            });
            
        });
    }

    /// <summary>
    /// Section index 5, backed by Sec13ElectricFieldIntensity. The Reset Position button is set up
    /// when the section is wired, not on a sub-button click, so it works before any sub-button is
    /// pressed.
    /// </summary>
    private void ConfigSection6()
    {
        sec13ElectricFieldIntensity = contentSections[currentSectionIndex].GetComponent<Sec13ElectricFieldIntensity>();

        var uiButtons = GetCurrentSectionUIButtons(1);

        var uiButton = uiButtons[0];
        uiButton.SetButtonText("Reset Position");

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec13ElectricFieldIntensity.definition);
        });

        uiButton.GetButton().onClick.AddListener(() =>
        {
            sec13ElectricFieldIntensity.ResetPosition();
        });
    }

    /// <summary>
    /// Section index 6. Buttons 1 and 2 show either the field sensor or the voltage sensor, fill
    /// the readout at once through UpdateDipole, and then subscribe it to the static drag event so
    /// the readings follow each drag.
    /// </summary>
    private void ConfigSection7()
    {
        sec6ElectricDipoleController = contentSections[currentSectionIndex].GetComponent<Sec6ElectricDipoleController>();
        // Drops a subscription left from an earlier wiring of this section before the buttons can
        // add new ones.
        Utilities.ObjectDragController.OnDragging -= UpdateDipole;

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec6ElectricDipoleController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();

            SetDefinition(sec6ElectricDipoleController.efDef);

            // Only one sensor is active at a time, while UpdateDipole still writes both readings
            // to the info fields.
            sec6ElectricDipoleController.electricFieldSensor.gameObject.SetActive(true);
            sec6ElectricDipoleController.voltageSensor.gameObject.SetActive(false);
            UpdateDipole();

            Utilities.ObjectDragController.OnDragging += UpdateDipole;
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();

            SetDefinition(sec6ElectricDipoleController.potentialDef);

            sec6ElectricDipoleController.electricFieldSensor.gameObject.SetActive(false);
            sec6ElectricDipoleController.voltageSensor.gameObject.SetActive(true);
            UpdateDipole();

            Utilities.ObjectDragController.OnDragging += UpdateDipole;
        });
    }

    /// <summary>
    /// Section index 7, capacitors. Buttons 0 to 2 only show definitions. Button 3 runs the
    /// parallel-plate panel, button 4 the series panel, button 5 the parallel panel, and button 6
    /// the mixed series and parallel panel.
    /// </summary>
    private void ConfigSection8()
    {
        sec7ConductorCapacitanceController = contentSections[currentSectionIndex].GetComponent<Sec7ConductorCapacitanceController>();

        // Shared by the parallel-plate closures: UpdateInfo writes both, the switch passes both to
        // Charge, and the discharge button passes timeToCDc to Discharge. They start at 0 and are
        // set by the first UpdateInfo call when button 3 is clicked.
        float timeToCDc = 0;
        float energy = 0;

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.defCapacitor);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.defCapacitance);
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.defParallelPlateCapacitor);
            subPanels[0].gameObject.SetActive(true);

            #region Panels

            var uiButtons = GetCurrentSectionUIButtons(2);
            var uiSliders = GetCurrentSectionUISliders(4);
            var textFields = GetCurrentSectionInfoUITextFields(4);

            var switchButton = uiButtons[0];
            var dischargeButton = uiButtons[1];
            var distanceSlider = uiSliders[0];
            var areaSlider = uiSliders[1];
            var voltageSlider = uiSliders[2];
            var resistanceSlider = uiSliders[3];

            // Sets each slider's range and label; the distance slider is in millimetres, which
            // UpdateInfo converts to metres.
            distanceSlider.SetSliderMinMaxValueNumType(0.5f, 1.0f, false);
            distanceSlider.SetSliderTexts("ইলেক্ট্রোড দূরত্ব", "(mm)");

            areaSlider.SetSliderMinMaxValueNumType(1f, 5f, false);
            areaSlider.SetSliderTexts("ইলেক্ট্রোড এলাকা ", "(m²)");

            voltageSlider.SetSliderMinMaxValueNumType(0.1f, 5.0f, false);
            voltageSlider.SetSliderTexts("ভোল্টেজ", "(V)");

            resistanceSlider.SetSliderMinMaxValueNumType(1, 10, false);
            resistanceSlider.SetSliderTexts("প্রতিরোধ", "(Ω)");

            switchButton.SetButtonText("Swtich On");
            dischargeButton.SetButtonText("Discharge");
            // Discharge stays unavailable until the switch has been turned off once.
            dischargeButton.GetButton().interactable = false;

            // These start values are captured by the slider closures. Each slider updates only its
            // own variable, so UpdateInfo always receives the latest value of all four sliders. The
            // first call gives the energy and timeToCDc that switching on passes to Charge before
            // any slider moves.
            var dVal = GetSliderValue(uiSliders[0], false);
            var aVal = GetSliderValue(uiSliders[1], false);
            var vVal = GetSliderValue(uiSliders[2], false);
            var rVal = GetSliderValue(uiSliders[3], false);
            UpdateInfo(vVal, dVal, aVal, rVal);

            distanceSlider.GetSlider().onValueChanged.AddListener((a) =>
            {
                // Each slider first forwards its value to the capacitor model, then recomputes the
                // readout with that value written into its captured variable.
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetPlateDistance(GetSliderValue(distanceSlider, false));

                UpdateInfo(vVal, dVal = GetSliderValue(distanceSlider, false), aVal, rVal);

                // Only the distance and area labels show the live value, with one decimal, so a
                // distance of 0.73 reads (0.7mm).
                distanceSlider.SetSliderTexts("ইলেক্ট্রোড দূরত্ব", string.Format("({0:0.0}mm)", dVal));
            });

            areaSlider.GetSlider().onValueChanged.AddListener((a) =>
            {
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetSurfaceScale(GetSliderValue(areaSlider, false));

                UpdateInfo(vVal, dVal, aVal = GetSliderValue(areaSlider, false), rVal);

                areaSlider.SetSliderTexts("ইলেক্ট্রোড এলাকা", string.Format("({0:0.0}m²)", aVal));
            });

            voltageSlider.GetSlider().onValueChanged.AddListener((a) =>
            {
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetVoltage(GetSliderValue(voltageSlider, false));

                UpdateInfo(vVal = GetSliderValue(voltageSlider, false), dVal, aVal, rVal);
            });

            resistanceSlider.GetSlider().onValueChanged.AddListener((a) =>
            {
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetResistor(GetSliderValue(resistanceSlider, false));

                UpdateInfo(vVal, dVal, aVal, rVal = GetSliderValue(resistanceSlider, false));
            });

            textFields[0].SetTexts("C = EA/d");

            switchButton.GetButton().onClick.AddListener(() =>
            {
                // The flag returned by SetSwitchOnOff picks the branch. On true, Charge gets the
                // energy and timeToCDc from the latest UpdateInfo call and Discharge is locked; on
                // false, Discharge is unlocked.
                var onOff = sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetSwitchOnOff();

                if (onOff)
                {
                    sec7ConductorCapacitanceController.ParallelPlateCapacitorController.Charge(energy, timeToCDc);

                    dischargeButton.GetButton().interactable = false;
                    switchButton.SetButtonText("Swtich Off");
                }
                else
                {
                    switchButton.SetButtonText("Swtich On");

                    dischargeButton.GetButton().interactable = true;
                    // The last switch-off's listener replaces the one before, so repeated on/off
                    // cycles leave a single Discharge on the button.
                    dischargeButton.GetButton().onClick.RemoveAllListeners();
                    dischargeButton.GetButton().onClick.AddListener(() =>
                    {
                        sec7ConductorCapacitanceController.ParallelPlateCapacitorController.Discharge(timeToCDc);
                    });
                }
            });

            // Computes C = ε0·A/d with d converted from millimetres to metres, shows C in
            // nanofarads and ½CV² in nanojoules, and keeps R·C. For d = 0.5, A = 1, V = 2, R = 10:
            // C = 8.854e-12 / 5e-4 ≈ 1.771e-8 F, shown as 17.71 nF; energy = 17.708 × 4 / 2 ≈
            // 35.42 nJ; timeToCDc ≈ 1.77e-7.
            void UpdateInfo(float vval, float dval, float aval, float rval)
            {
                float VacuumPermittivity = 8.854f * Mathf.Pow(10, -12);

                float dNewValue = dval * Mathf.Pow(10, -3);
                float dValue = VacuumPermittivity * aval;
                float C = dValue / dNewValue;

                float CInNF = C * 1e9f;

                textFields[0].SetTexts("C = EA/d");
                textFields[1].SetTexts(string.Format("C = {0:F2} nF", CInNF));
                // The assignment inside the format call is what updates the shared energy value
                // that the switch passes to Charge.
                textFields[2].SetTexts(string.Format("Energy Stored,\nE = 1/2 CV² = {0:F2} nJ", energy = ((CInNF * vval * vval) / 2)));

                // This uses C in farads, not the nanofarad value, so timeToCDc is R·C with R in
                // ohms.
                float timeConstant = rval * C;
                timeToCDc = timeConstant;
            }

            #endregion Panels
        });

        // Series panel. Each Add appends the typed value and each Remove drops the last one, while
        // numberOfCapacitors keeps the count the model returns.
        subButtons[4].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[1].gameObject.SetActive(true);

            SetDefinition(sec7ConductorCapacitanceController.defSeriesCapacitor);

            #region Panels

            var uiButtons = GetCurrentSectionUIButtons(2);
            var uiSliders = GetCurrentSectionUISliders(0);
            var uiInputFields = GetCurrentSectionUIInputFields(1);
            var textFields = GetCurrentSectionInfoUITextFields(4);

            var addButton = uiButtons[0];
            var removeButton = uiButtons[1];

            var addFarad = uiInputFields[0];

            var formula = textFields[0];
            var calculations = textFields[1];
            var equivalantCapacitance = textFields[2];

            float numberOfCapacitors = 0;

            addFarad.SetTitle("Add Farad");
            addButton.SetButtonText("Add");
            removeButton.SetButtonText("Remove");

            addButton.GetButton().onClick.AddListener(() =>
            {
                string val = addFarad.GetInputField().text;
                // Empty text counts as 0. Other text goes through Convert.ToDecimal with the
                // current culture, which throws FormatException on text it cannot read, before
                // anything is added.
                decimal decVal = string.IsNullOrEmpty(val) ? 0m : Convert.ToDecimal(val);

                // The model is asked to add one capacitor and returns its count. If that count
                // differs from the list length after the append, the value is removed again and
                // the display is left as it was, so the list never runs ahead of the model.
                numberOfCapacitors = sec7ConductorCapacitanceController.SeriesCapacitorConnectionController.AddDiscardCapacitors(1);
                capacitorValues.Add(decVal);

                if (capacitorValues.Count != numberOfCapacitors)
                {
                    capacitorValues.RemoveAt(capacitorValues.Count - 1);
                    return;
                }

                UpdateinfoDisplay(capacitorValues.ToArray());
            });

            removeButton.GetButton().onClick.AddListener(() =>
            {
                // Remove always asks the model to drop one, but trims the list only when it has
                // entries, so Remove on an empty list leaves it empty.
                numberOfCapacitors = sec7ConductorCapacitanceController.SeriesCapacitorConnectionController.AddDiscardCapacitors(-1);

                if (capacitorValues.Count > 0)
                {
                    capacitorValues.RemoveAt(capacitorValues.Count - 1);
                }

                UpdateinfoDisplay(capacitorValues.ToArray());
            });

            // Builds 1/C = 1/C1 + 1/C2 … and the substituted values, sums the reciprocals of the
            // non-zero values and shows Ceq = 1/sum. For values 2 and 4: sum = 0.5 + 0.25 = 0.75,
            // so Ceq = 1.3333 uF. A zero value is written as 1/0 and left out of the sum; a sum
            // that is not positive shows Ceq = 0.
            void UpdateinfoDisplay(decimal[] values)
            {
                // Either a model count of zero or an empty list shows the empty message and clears
                // the calculation text.
                if (numberOfCapacitors == 0 || values.Length == 0)
                {
                    formula.SetTexts("No capacitors connected.");
                    calculations.SetTexts("");
                    return;
                }

                string formulaText = "1/C = ";
                string calculationString = "1/C = ";
                decimal sum = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        formulaText += " + ";
                        calculationString += " + ";
                    }
                    formulaText += $"1/C{i + 1}";
                    decimal capValue = values[i];
                    calculationString += capValue > 0 ? $"1/{capValue}" : "1/0";

                    if (capValue != 0)
                    {
                        sum += 1m / capValue;
                    }
                }

                formula.SetTexts(formulaText);

                decimal equivalent = sum > 0 ? 1m / sum : 0;
                calculations.SetTexts($"\n\n{calculationString}\n\nCeq = {equivalent:F4} uF");
            }

            #endregion Panels
        });

        // Parallel panel. It uses the same add and remove flow as the series panel, against the
        // parallel connection model and its own list.
        subButtons[5].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.defParallelCombination);
            subPanels[2].gameObject.SetActive(true);

            #region Panels

            var uiButtons = GetCurrentSectionUIButtons(2);
            var uiSliders = GetCurrentSectionUISliders(0);
            var uiInputFields = GetCurrentSectionUIInputFields(1);
            var textFields = GetCurrentSectionInfoUITextFields(4);

            var addButton = uiButtons[0];
            var removeButton = uiButtons[1];

            var addFarad = uiInputFields[0];

            var formula = textFields[0];
            var calculations = textFields[1];
            var equivalantCapacitance = textFields[2];

            float numberOfCapacitors = 0;
            // This panel's own capacitors: the field of that name is the series panel's.
            var capacitorValues = parallelCapacitorValues;

            addFarad.SetTitle("Add Farad");
            addButton.SetButtonText("Add");
            removeButton.SetButtonText("Remove");

            addButton.GetButton().onClick.AddListener(() =>
            {
                string val = addFarad.GetInputField().text;
                decimal decVal = string.IsNullOrEmpty(val) ? 0m : Convert.ToDecimal(val);

                numberOfCapacitors = sec7ConductorCapacitanceController.ParallelCapacitorConnectionController.AddDiscardCapacitors(1);
                capacitorValues.Add(decVal);

                if (capacitorValues.Count != numberOfCapacitors)
                {
                    capacitorValues.RemoveAt(capacitorValues.Count - 1);
                    return;
                }

                UpdateinfoDisplay(capacitorValues.ToArray());
            });

            removeButton.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitors = sec7ConductorCapacitanceController.ParallelCapacitorConnectionController.AddDiscardCapacitors(-1);

                if (capacitorValues.Count > 0)
                {
                    capacitorValues.RemoveAt(capacitorValues.Count - 1);
                }

                UpdateinfoDisplay(capacitorValues.ToArray());
            });

            // Builds C = C1 + C2 … and sums the non-zero values directly, so values 2 and 4 give
            // Ceq = 6.0000 uF; a sum that is not positive is shown as 0.
            void UpdateinfoDisplay(decimal[] values)
            {
                if (numberOfCapacitors == 0 || values.Length == 0)
                {
                    formula.SetTexts("No capacitors connected.");
                    calculations.SetTexts("");
                    return;
                }

                string formulaText = "C = ";
                string calculationString = "C = ";
                decimal sum = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        formulaText += " + ";
                        calculationString += " + ";
                    }

                    formulaText += $"C{i + 1}";
                    decimal capValue = values[i];
                    calculationString += capValue > 0 ? $"{capValue}" : "0";

                    if (capValue != 0)
                    {
                        sum += capValue;
                    }
                }

                formula.SetTexts(formulaText);
                decimal equivalent = sum > 0 ? sum : 0;
                calculations.SetTexts($"\n\n{calculationString}\n\nCeq = {equivalent:F4} uF");
            }

            #endregion
        });

        // Mixed panel. Separate buttons add and remove series and parallel capacitors; the two
        // lists and the last result are locals captured by the closures below.
        subButtons[6].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.defEquivalantCapacitance);
            subPanels[3].gameObject.SetActive(true);

            #region Panels

            var uiButtons = GetCurrentSectionUIButtons(4);
            var uiSliders = GetCurrentSectionUISliders(0);
            var uiInputFields = GetCurrentSectionUIInputFields(1);
            var textFields = GetCurrentSectionInfoUITextFields(4);

            var addSeriesButton = uiButtons[0];
            var addParallelButton = uiButtons[1];
            var removeSeriesButton = uiButtons[2];
            var removeParallelButton = uiButtons[3];

            var addFarad = uiInputFields[0];

            var formula = textFields[0];
            var calculations = textFields[1];
            var equivalantCapacitance = textFields[2];

            float numberOfCapacitorsSeries = 0;
            List<decimal> seriesCaps = new List<decimal>();

            float numberOfCapacitorsParallel = 0;
            List<decimal> parallelCaps = new List<decimal>();

            decimal currentEquivalent = 0;

            addFarad.SetTitle("Add Farad (uF)");
            addSeriesButton.SetButtonText("Add Series");
            addParallelButton.SetButtonText("Add Parallel");
            removeSeriesButton.SetButtonText("Remove Series");
            removeParallelButton.SetButtonText("Remove Parallel");

            // Add listeners for series addition
            addSeriesButton.GetButton().onClick.AddListener(() =>
            {
                string val = addFarad.GetInputField().text;
                decimal decVal = string.IsNullOrEmpty(val) ? 0m : Convert.ToDecimal(val);
                // The second argument picks the group, true for series and false for parallel; the
                // returned count is stored and the value appended.
                numberOfCapacitorsSeries = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(1, true);
                seriesCaps.Add(decVal);
                UpdateInfoDisplay();
            });

            // Add listeners for series removal
            removeSeriesButton.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitorsSeries = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(-1, true);
                if (seriesCaps.Count > 0)
                    seriesCaps.RemoveAt(seriesCaps.Count - 1);
                UpdateInfoDisplay();
            });

            // Add listeners for parallel addition
            addParallelButton.GetButton().onClick.AddListener(() =>
            {
                string val = addFarad.GetInputField().text;
                decimal decVal = string.IsNullOrEmpty(val) ? 0m : Convert.ToDecimal(val);
                numberOfCapacitorsParallel = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(1, false);
                parallelCaps.Add(decVal);
                UpdateInfoDisplay();
            });

            // Add listeners for parallel removal
            removeParallelButton.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitorsParallel = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(-1, false);
                if (parallelCaps.Count > 0)
                    parallelCaps.RemoveAt(parallelCaps.Count - 1);
                UpdateInfoDisplay();
            });

            // Treats all parallel capacitors as one block whose sum joins the series capacitors,
            // then takes the reciprocal of the summed reciprocals. For series [2] and parallel [1,
            // 3]: the block is 4, the series list is [2, 4], the reciprocal sum is 0.75, and the
            // total is 1.3333 µF. With only parallel [1, 3], the list is [4] and the total is 4.
            void UpdateInfoDisplay()
            {
                if (seriesCaps.Count == 0 && parallelCaps.Count == 0)
                {
                    formula.SetTexts("No capacitors connected.");
                    calculations.SetTexts("");
                    currentEquivalent = 0;
                    return;
                }

                string formulaText = "Equivalent Capacitance:\n";
                string calculationString = "";
                decimal parallelEq = 0;
                decimal seriesEq = 0;

                // First compute the parallel combination
                if (parallelCaps.Count > 0)
                {
                    formulaText += "Parallel: C = ";
                    for (int i = 0; i < parallelCaps.Count; i++)
                    {
                        if (i > 0)
                        {
                            formulaText += " + ";
                        }
                        formulaText += $"C{i + 1}";
                        calculationString += $"{parallelCaps[i]}";
                        if (i < parallelCaps.Count - 1)
                        {
                            calculationString += " + ";
                        }
                        parallelEq += parallelCaps[i];
                    }
                    formulaText += $"\nCeq_parallel = {parallelEq:F4} µF\n\n";
                    calculationString += $" = {parallelEq:F4} µF\n\n";
                }

                // Then compute the series combination: includes parallel equivalent (if any) and individual series
                List<decimal> seriesList = new List<decimal>(seriesCaps);
                // The parallel block joins the series list only when it is positive, so an empty
                // or all-zero parallel group adds no term.
                if (parallelEq > 0)
                {
                    seriesList.Add(parallelEq);
                }

                if (seriesList.Count > 0)
                {
                    formulaText += "Series: 1/C = ";
                    for (int i = 0; i < seriesList.Count; i++)
                    {
                        if (i > 0)
                        {
                            formulaText += " + ";
                        }
                        formulaText += $"1/C{i + 1}";
                        // Values at or below zero add nothing to the reciprocal sum.
                        if (seriesList[i] > 0)
                            seriesEq += 1m / seriesList[i];
                        else
                            seriesEq += 0;
                    }
                }

                // When no series term is positive, seriesEq stays 0 and the total falls back to
                // the parallel sum, which is 0 when that group is empty or all zero.
                decimal finalEq = seriesEq > 0 ? (1m / seriesEq) : parallelEq;
                formulaText += $"\nCeq_total = 1 / ({seriesEq:F6}) = {finalEq:F4} µF";
                calculations.SetTexts(calculationString + $"\nFinal Ceq = {finalEq:F4} µF");
                // currentEquivalent keeps the last total; within this file it is only written,
                // never read.
                currentEquivalent = finalEq;
                formula.SetTexts(formulaText);
            }

            #endregion
        });
    }

    /// <summary>
    /// The series panel's capacitors of ConfigSection8, and the parallel panel's beside them; each is
    /// only trimmed by its panel's Remove button.
    /// </summary>
    [SerializeField] private List<decimal> capacitorValues = new List<decimal>(), parallelCapacitorValues = new List<decimal>();

    /// <summary>
    /// Section index 8. Button 0 turns the camera perspective on and sets up the charge button of
    /// the conductor-insulator panel; button 1 turns it off and sets up the dielectric panel's
    /// switch and discharge buttons.
    /// </summary>
    private void ConfigSection9()
    {
        sec12InsulatorandDielectricController = contentSections[currentSectionIndex].GetComponent<Sec12ConductorInsulatorandDielectricController>();

        subButtons[0].onClick.AddListener(() =>
        {
            SetCameraPerspective(true);
            SetPanelsOff();
            SetDefinition(sec12InsulatorandDielectricController.conductorNInsulatorDefinition);
            subPanels[0].SetActive(true);

            var uiButtons = GetCurrentSectionUIButtons(1);

            var posNegButton = uiButtons[0];

            posNegButton.SetButtonText("(-) Charged");

            // The label follows whatever IsPositivelyCharged reports at the time of the click.
            posNegButton.GetButton().onClick.AddListener(() =>
            {
                if (sec12InsulatorandDielectricController.ConductorInsulatorController.IsPositivelyCharged())
                    posNegButton.SetButtonText("(+) Charged");
                else
                    posNegButton.SetButtonText("(-) Charged");
            });
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetCameraPerspective(false);
            SetPanelsOff();
            SetDefinition(sec12InsulatorandDielectricController.dielctricDefinition);
            subPanels[1].SetActive(true);

            var uiButtons = GetCurrentSectionUIButtons(2);

            var switchButton = uiButtons[0];
            var dischargeButton = uiButtons[1];

            switchButton.SetButtonText("Swtich On");
            dischargeButton.SetButtonText("Discharge");
            dischargeButton.GetButton().interactable = false;

            switchButton.GetButton().onClick.AddListener(() =>
            {
                // Same switch layout as the parallel-plate panel: a true result locks Discharge,
                // and a false result unlocks it with a single listener that calls Discharge.
                if (sec12InsulatorandDielectricController.DielectricController.SetSwitchOnOff())
                {
                    dischargeButton.GetButton().interactable = false;
                    switchButton.SetButtonText("Swtich Off");
                }
                else
                {
                    switchButton.SetButtonText("Swtich On");

                    dischargeButton.GetButton().interactable = true;
                    dischargeButton.GetButton().onClick.RemoveAllListeners();
                    dischargeButton.GetButton().onClick.AddListener(() =>
                    {
                        sec12InsulatorandDielectricController.DielectricController.Discharge();
                    });
                }
            });
        });
    }

    /// <summary>
    /// Section index 9, electric flux. Buttons 1 to 3 set surface rotations 1 to 3 and show the
    /// matching flux message; button 4 sets rotation 4 and opens the slider calculation.
    /// </summary>
    private void ConfigSection10()
    {
        sec14ElectricFluxController = contentSections[currentSectionIndex].GetComponent<Sec14ElectricFluxController>();

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec14ElectricFluxController.definition);
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();

            sec14ElectricFluxController.SetSurfaceRotation(1);

            CheckDirectionEf(1);
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            sec14ElectricFluxController.SetSurfaceRotation(2);

            CheckDirectionEf(2);
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();

            sec14ElectricFluxController.SetSurfaceRotation(3);

            CheckDirectionEf(3);
        });

        subButtons[4].onClick.AddListener(() =>
        {
            SetPanelsOff();

            sec14ElectricFluxController.SetSurfaceRotation(4);

            Ef_Ch2Sec012Mathmatic();
        });
    }

    /// <summary>
    /// Section index 10, Gauss's law. Button 0 opens the Gauss-surface panel and button 1 opens the
    /// simulator, whose definition starts at gaussLawUsage[0] until the scenario dropdown changes
    /// it.
    /// </summary>
    private void ConfigSection11()
    {
        sec15GaussLawController = contentSections[currentSectionIndex].GetComponent<Sec15GaussLawController>();

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[0].gameObject.SetActive(true);
            SetDefinition(sec15GaussLawController.definition);
            
            GaussSurface_Ch2Sec012Mathmatic();
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[1].gameObject.SetActive(true);

            SetDefinition(sec15GaussLawController.gaussLawUsage[0]);

            GaussSimulator_Ch2Sec012Mathmatic();
        });
    }

    #endregion

    #region Sec - 13
    /// <summary>
    /// Writes the dipole's sensor readings into two text fields: the first element of the returned
    /// pair as the field in N/C and the second as the potential in V, both to two decimals.
    /// GetSensorReadings is called once for each field.
    /// </summary>
    private void UpdateDipole()
    {
        var uiInfoDisplays = GetCurrentSectionInfoUITextFields(2);

        var uiInfoDisplay = uiInfoDisplays[0];
        var uiInfoDisplay1 = uiInfoDisplays[1];

        uiInfoDisplay.SetTexts(string.Format(" Electric Field Intensity{0:F2} N/C", sec6ElectricDipoleController.GetSensorReadings().Item1));
        uiInfoDisplay1.SetTexts(string.Format(" Electric Potential {0:F2} V", sec6ElectricDipoleController.GetSensorReadings().Item2));
    }
    #endregion

    #region Sec - 15
    /// <summary>
    /// Fills the first info field with the flux message for rotations 1 to 3; any other ID leaves
    /// the field as it is.
    /// </summary>
    private void CheckDirectionEf(int directionButtonID)
    {
        var uiInfoDisplay = GetCurrentSectionInfoUITextFields(1)[0];

        switch (directionButtonID)
        {
            case 1:
                uiInfoDisplay.SetTexts("the electric flux is at its maximum value.");
                break;

            case 2:
                uiInfoDisplay.SetTexts("the electric flux is changable");
                break;

            case 3:
                uiInfoDisplay.SetTexts("the electric flux is zero");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets up the area (0 to 10), field (0 to 5) and angle (0 to 180 degrees) sliders and the Φ =
    /// EAcosθ readout. The three values start from the sliders' current values; each listener
    /// updates only its own value before recomputing, so the result uses the latest of all three.
    /// </summary>
    private void Ef_Ch2Sec012Mathmatic()
    {
        var sliders = GetCurrentSectionUISliders(3);
        var textFields = GetCurrentSectionInfoUITextFields(3);

        sliders[0].SetSliderMinMaxValueNumType(0f, 10f, false);
        sliders[0].SetSliderTexts("ক্ষেত্রফল", "A(m²)");

        sliders[1].SetSliderMinMaxValueNumType(0f, 5, false);
        sliders[1].SetSliderTexts("বিদ্যুৎ ক্ষেত্র ", "E(V/m)");

        sliders[2].SetSliderMinMaxValueNumType(0f, 180f, true);
        sliders[2].SetSliderTexts("কোণ", " θ°");

        float AVal = GetSliderValue(sliders[0], false);
        float EVal = GetSliderValue(sliders[1], false);
        float angleVal = GetSliderValue(sliders[2], false);

        sliders[0].GetSlider().onValueChanged.AddListener((a) =>
        {
            // Each listener also passes its value to the flux controller, so the scene matches the
            // numbers shown.
            sec14ElectricFluxController.SetSurfaceScale(GetSliderValue(sliders[0], false));

            FluxCalculate(EVal, AVal = GetSliderValue(sliders[0], false), angleVal);
        });

        sliders[1].GetSlider().onValueChanged.AddListener((a) =>
        {
            sec14ElectricFluxController.SetElectricField(GetSliderValue(sliders[1], false));

            FluxCalculate(EVal = GetSliderValue(sliders[1], false), AVal, angleVal);
        });

        sliders[2].GetSlider().onValueChanged.AddListener((a) =>
        {
            sec14ElectricFluxController.SetSurfaceAngle(GetSliderValue(sliders[2], false));

            FluxCalculate(EVal, AVal, angleVal = GetSliderValue(sliders[2], false));
        });

        // Converts the angle to radians for Mathf.Cos and shows E·A·cosθ. For E = 2, A = 5 and θ =
        // 60: cos = 0.5, giving '= 2.0 x 5.0 x cos 60' and '= 5.0 Vm'. At 90 degrees the result is
        // near zero, and past it the result turns negative.
        void FluxCalculate(float eval, float aval, float angleval)
        {
            float angleInRadians = angleval * Mathf.Deg2Rad;

            float result = Mathf.Cos(angleInRadians);

            Debug.Log(result);

            textFields[1].SetTexts(string.Format("  = {0:0.0} x {1:0.0} x cos {2}", eval, aval, angleval));
            textFields[2].SetTexts(string.Format("  = {0:0.0} Vm", eval * aval * result));
        }

        textFields[0].SetTexts("Φ = EAcosθ");
    }

    #endregion

    #region Sec - 16
    /// <summary>
    /// Sets up the Gauss-surface panel. Sphere and Cube each activate one surface and subscribe the
    /// flux readout to the drag event. The charge slider maps its value to a charge and passes it
    /// to whichever surface is active.
    /// </summary>
    private void GaussSurface_Ch2Sec012Mathmatic()
    {
        var uiButtons = GetCurrentSectionUIButtons(2);
        var uiInfoDisplay = GetCurrentSectionInfoUITextFields(2);
        var slider = GetCurrentSectionUISliders(1);

        var sphere = uiButtons[0];
        var cube = uiButtons[1];

        sphere.SetButtonText("Sphere");
        cube.SetButtonText("Cube");

        var formulaTextField = uiInfoDisplay[0];
        var answerText = uiInfoDisplay[1];

        var chargeSlider = slider[0];

        // Before any change the label shows the raw slider value; after a change it shows the
        // mapped charge.
        chargeSlider.SetSliderTexts("চার্জের", string.Format("(c) {0:0.0}", GetSliderValue(chargeSlider, false)));

        formulaTextField.SetTexts("Φ = EAcosθ");

        sphere.GetButton().onClick.AddListener(() =>
        {
            sec15GaussLawController.sphereGauss.gameObject.SetActive(true);
            sec15GaussLawController.cubeGauss.gameObject.SetActive(false);

            // Removing first means repeated clicks on Sphere and Cube share one subscription of
            // this OnDragUpdate.
            ObjectDragController.OnDragging -= OnDragUpdate;
            ObjectDragController.OnDragging += OnDragUpdate;
        });

        cube.GetButton().onClick.AddListener(() =>
        {
            sec15GaussLawController.sphereGauss.gameObject.SetActive(false);
            sec15GaussLawController.cubeGauss.gameObject.SetActive(true);

            ObjectDragController.OnDragging -= OnDragUpdate;
            ObjectDragController.OnDragging += OnDragUpdate;
        });

        chargeSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            // InverseLerp clamps the slider value to 0..1 and Lerp maps it to −10..10, so 0 gives
            // −10, 0.5 gives 0 and 0.75 gives 5.
            float newCharge = Mathf.Lerp(-10, 10, Mathf.InverseLerp(0, 1, GetSliderValue(chargeSlider, false)));

            chargeSlider.SetSliderTexts("চার্জের", string.Format("(C) {0:0.0}", newCharge));

            // The charge goes to the sphere only when it is the active surface; in every other
            // case it goes to the cube.
            if (sec15GaussLawController.ActiveGaussSurfae == sec15GaussLawController.sphereGauss.transform)
            {
                sec15GaussLawController.sphereGauss.UpdateCharegeValue(newCharge);
            }
            else
            {
                sec15GaussLawController.cubeGauss.UpdateCharegeValue(newCharge);
            }

            // Refreshes the flux readout at once instead of waiting for the next drag.
            OnDragUpdate();
        });

        void OnDragUpdate()
        {
            float fluxValue = sec15GaussLawController.GetfluxValue;
            // The e3 format gives three decimals and a three-digit exponent, so 1234.5 shows as
            // 1.235e+003.
            answerText.SetTexts(string.Format("Φ = {0:e3} N·m²/C", fluxValue));
        }
    }

    /// <summary>
    /// Sets up the Gauss simulator. Three sliders map to charge (−50..50), radius (0.5..12) and
    /// density (0.1..10); each passes its value to the simulator and then refreshes the intensity
    /// and flux texts. A dropdown built from the Scenario enum names picks the scenario, the
    /// definition and the formula.
    /// </summary>
    private void GaussSimulator_Ch2Sec012Mathmatic()
    {
        var sliders = GetCurrentSectionUISliders(3);
        var chargeSlider = sliders[0];
        var radiusSlider = sliders[1];
        var densitySlider = sliders[2];

        var useScenario = GetCurrentSectionUIDropdowns(1)[0];

        var infoTexts = GetCurrentSectionInfoUITextFields(3);

        var formula = infoTexts[0];
        var electricIntensity = infoTexts[1];
        var electricFlux = infoTexts[2];

        chargeSlider.SetSliderTexts("চার্জের", string.Format("(C) {0:0.0}", GetSliderValue(chargeSlider, false)));
        radiusSlider.SetSliderTexts("ব্যাসার্ধ", string.Format("(m) {0:0.0}", GetSliderValue(radiusSlider, false)));
        densitySlider.SetSliderTexts("ঘনত্বর", string.Format("(C/m²) {0:0.0}", GetSliderValue(densitySlider, false)));

        formula.SetTexts("E = Q / 4πεr²");

        chargeSlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            float chargeValue = Mathf.Lerp(-50, 50, Mathf.InverseLerp(0, 1, GetSliderValue(chargeSlider, false)));

            sec15GaussLawController.GaussSimulator.SetCharge(chargeValue);

            chargeSlider.SetSliderTexts("চার্জের", string.Format("(C) {0:0.0}", chargeValue));

            UpdateInfo();
        });

        radiusSlider.GetSlider().onValueChanged.AddListener((a) => 
        { 
            // Same clamp-and-map pattern as the charge slider: a slider value of 0.2 gives a
            // radius of 0.5 + 0.2 × 11.5 = 2.8 m.
            float rasiusValue = Mathf.Lerp(0.5f, 12, Mathf.InverseLerp(0f, 1f, GetSliderValue(radiusSlider, false)));

            sec15GaussLawController.GaussSimulator.SetRadius(rasiusValue);

            radiusSlider.SetSliderTexts("ব্যাসার্ধ", string.Format("(m) {0:0.0}", rasiusValue));

            UpdateInfo();
        });

        densitySlider.GetSlider().onValueChanged.AddListener((a) =>
        {
            float densityValue = Mathf.Lerp(0.1f, 10f, Mathf.InverseLerp(0f, 1f, GetSliderValue(densitySlider, false)));

            sec15GaussLawController.GaussSimulator.SetDensity(densityValue);

            densitySlider.SetSliderTexts("ঘনত্বর", string.Format("(C/m²) {0:0.0}", densityValue));

            UpdateInfo();
        });

        void UpdateInfo()
        {
            // GetIntensityAndFlux is called twice, once for each element of the pair.
            float intensityValue = sec15GaussLawController.GaussSimulator.GetIntensityAndFlux().Item1;
            float fluxValue = sec15GaussLawController.GaussSimulator.GetIntensityAndFlux().Item2;

            electricIntensity.SetTexts("Intensity > E = " + ScientificNotation(intensityValue) + " N/C");
            electricFlux.SetTexts("Flux > E = " + ScientificNotation(fluxValue) + " N·m²/C");
        }

        // The options are the Scenario names in the order Enum.GetNames returns them. Option
        // position n is passed as the scenario and also indexes gaussLawUsage, so that array needs
        // an entry for every option.
        List<string> options = new List<string>(System.Enum.GetNames(typeof(GaussSimulator.Scenario)));

        // Clearing first keeps the options from stacking when this panel is set up again.
        useScenario.GetTMP_Dropdown().ClearOptions();
        useScenario.GetTMP_Dropdown().AddOptions(options);

        useScenario.GetTMP_Dropdown().onValueChanged.AddListener((int value) =>
        {
            int position = useScenario.GetTMP_Dropdown().value;

            sec15GaussLawController.GaussSimulator.SetCurrentScenario(position);
            SetDefinition(sec15GaussLawController.gaussLawUsage[position]);

            // Positions 0 to 5 each get a fixed formula; any other position keeps the previous
            // one.
            switch (useScenario.GetTMP_Dropdown().value)
            {
                default:
                    break;

                case 0:
                    formula.SetTexts("E = λ/(2πεr)");
                    break;

                case 1:
                    formula.SetTexts("E = q/(4πεr²)");
                    break;

                case 2:
                    formula.SetTexts("E = 0");
                    break;

                case 3:
                    formula.SetTexts("E = qr/(4πεR³)");
                    break;

                case 4:
                    formula.SetTexts("E = σ/(2ε)");
                    break;

                case 5:
                    formula.SetTexts("E = σ/ε");
                    break;
            }
        });
    }

    /// <summary>
    /// Formats a value as mantissa e^exponent, rounding the mantissa to sigFigures significant
    /// figures; zero returns "0", since Log10 of 0 is negative infinity. For 12345: exponent 4,
    /// mantissa 1.2345, scaled by 100 and rounded to 123, giving 1.23e^4. For −0.005 the exponent
    /// −3 comes from the absolute value, giving -5e^-3.
    /// </summary>
    internal static string ScientificNotation(float value, int sigFigures = 3)
    {
        if (value == 0f)
        {
            return "0";
        }

        int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)));
        double mantissa = value / Math.Pow(10d, exponent);
        double scale = Math.Pow(10d, sigFigures - 1);
        // Math.Round with no mode rounds midpoints to the even neighbour.
        mantissa = Math.Round(mantissa * scale) / scale;

        return string.Format("{0}e^{1}", mantissa, exponent);
    }
    #endregion

    /// <summary>
    /// Hides every non-null sub-panel, then resets the right-hand info area through
    /// ResetUiInfoSectionRight. Sub-button handlers call this before showing their own panel, and
    /// AssignSections calls it before wiring a section.
    /// </summary>
    private void SetPanelsOff()
    {
        foreach (var item in subPanels)
        {
            if (item != null)
            {
                item.gameObject.SetActive(false);
            }
        }

        ResetUiInfoSectionRight();
    }
}
