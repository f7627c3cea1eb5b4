/*
 * Drives the chapter's sub-section UI. When the sub-section handler announces a new set of
 * sub-buttons and panels, the manager stores them, waits briefly, strips old click listeners and
 * wires the buttons for the current section index. Each button can show a definition, switch to
 * one panel, or build an interactive calculator. Start and OnEnable subscribe to the handler's
 * event, removing first so at most one subscription exists, and OnDisable unsubscribes. Every
 * ConfigSection method reads its controller from contentSections at currentSectionIndex, so
 * AssignSubSectionFunctions must record that index before they run. The capacitor panels compute
 * parallel-plate capacitance and energy, series and parallel equivalents, and a mixed combination,
 * from sliders and typed values.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// A chapter manager that owns no scene logic of its own: it maps button clicks onto the section
/// controllers' text and methods and onto the shared UI widgets that the base class hands out.
/// </summary>
public class PhysSSCCh10UIDocManager : PhysSSCHSCChapterManager
{
    #region Variables

    [Header("References")]

[SerializeField] UIManagerSubSectionHandler uiManagerSubSectionHandler = null;

/// <summary>
/// Written by AssignSubSectionFunctions and read by every ConfigSection method to pick the content
/// section whose controller component it fetches.
/// </summary>
int currentSectionIndex = 0;

/// <summary>
/// Section controllers are fetched when a section is wired and read again inside the click lambdas,
/// so a click uses whatever component the last wiring found.
/// </summary>
private Sec1PointChargeController sec1PointChargeController;
private Sec2StaticElecDueFrictionController sec2StaticElecDueFrictionController;
private Sec2CoulombsLawController sec2CoulombsLawController;
private Sec3ElectricFieldController sec3ElectricFieldController;
private Sec4ElectricFieldLinesController sec4ElectricFieldLinesController;
private Sec5ElectricPotentialController sec5ElectricpotentialController;
private Sec6ElectricDipoleController sec6ElectricDipoleController;
private Sec7ConductorCapacitanceController sec7ConductorCapacitanceController;
private Sec12ConductorInsulatorandDielectricController sec12InsulatorandDielectricController;
private Sec9ElectricPotentialController sec9ElectricPotentialController;
private Sec14ElectricFluxController sec14ElectricFluxController;


/// <summary>
/// Start as empty lists so SetPanelsOff and the count check in AssignSubSectionFunctions work
/// before the first event; afterwards they refer to the handler's own lists rather than copies.
/// </summary>
List<Button> subButtons = new List<Button>();
List<GameObject> subPanels = new List<GameObject>();


/// <summary>
/// The series builder's capacitors in section 10, and the parallel builder's beside them. Each entry
/// is one capacitor value in the order it was added.
/// </summary>
[SerializeField]
List<decimal> capacitorValues = new List<decimal>(), parallelCapacitorValues = new List<decimal>();

    #endregion

    #region Protected Methods

/// <summary>
/// base.Start runs first so the base class is set up before any wiring reads its state.
/// </summary>
protected override void Start()
{
base.Start();

    if (uiManagerSubSectionHandler == null)
    {
        // Falls back to a scene search only when no reference was assigned; a second null check
        // follows because the search can also come back empty.
        uiManagerSubSectionHandler = FindAnyObjectByType<UIManagerSubSectionHandler>();
    }

    if (uiManagerSubSectionHandler == null) { return; }

    // At this point subButtons is normally still empty, so this mainly records the current section
    // index.
    AssignSubSectionFunctions(CurrentSectionIndex());

    // Unity calls OnEnable before Start, so an Inspector-assigned handler is already subscribed
    // here; removing first keeps one subscription and stops each event from wiring twice.
    uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
    uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
}
/// <summary>
/// Re-subscribes after a disable and enable cycle; the null check covers the first OnEnable, which
/// can run before Start has looked the handler up.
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
/// Unsubscribing while disabled keeps handler events from rewiring the buttons of an inactive
/// manager.
/// </summary>
private void OnDisable()
{
    uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
}

protected override void OnDestroy()
{ 
    base.OnDestroy();
}

/// <summary>
/// Receives the freshly built button and panel lists for a sub-section; the index passed on is read
/// now and decides which ConfigSection runs after the delay.
/// </summary>
private void UiManagerSubSectionHandler_OnSubSectionAdded(List<Button> subButtonList, List<GameObject> subPanelList)
{
    subButtons = subButtonList;
    subPanels = subPanelList;

    // Runs before the coroutine, so the right-hand info area is reset at once and not after the
    // wait.
    ResetUiInfoSectionRight();

    StartCoroutine(AssignSections(CurrentSectionIndex()));
}

/// <summary>
/// Does nothing when no sub-section handler was resolved; otherwise it sends an empty definition on
/// every section change.
/// </summary>
protected override void OnSectionChanged(int sectionIndex)
{
    if (uiManagerSubSectionHandler == null)
    {
        return;
    }

    SetDefinition("");
}
    #endregion

    #region Private Methods

    

/// <summary>
/// The switch uses the index captured when the coroutine started, while currentSectionIndex is read
/// again after the wait.
/// </summary>
IEnumerator AssignSections(int sectionIndex)
{
// The 0.1 second wait puts all wiring one short delay after the event that delivered the lists.
yield return new WaitForSeconds(0.1f);

    // Clearing comes before any ConfigSection adds listeners; without it a repeated event would
    // stack another handler on each button and run every action twice per click.
    AssignSubSectionFunctions(CurrentSectionIndex());

    // The perspective is reset to false for every section here; ConfigSection9b's first sub-button
    // is where true is passed.
    SetCameraPerspective(false);

    // All panels start hidden; ConfigSection8 and ConfigSection9 turn panel 0 back on right after
    // this.
    SetPanelsOff();

    // Cases are zero-based and offset by one from the method names, e.g. index 4 runs
    // ConfigSection5. Indexes 2 and 3, and anything above 9, match no case, so their buttons keep
    // no listeners after the clear above.
    switch (sectionIndex)
    {
        case 0:
            {
                // Index 0 is the only case that calls SetSectionContents before wiring.
                SetSectionContents(0);
                ConfigSection1();
                break;
            }
        case 1:
            {
                ConfigSection2();

                break;
            }
        case 4:
            {
                ConfigSection5();
                break;
            }
        case 5:
            {
                ConfigSection6();
                break;
            }
        case 6:
            {
                ConfigSection7();
                break;
            }
        case 7:
            {
                ConfigSection8();
                break;
            }
        case 8:
            {
                ConfigSection9();
                break;
            }
        case 9:
            {
                ConfigSection10();
                break;
            }
    }
}
/// <summary>
/// Records the index even when there are no buttons, so later ConfigSection calls still read the
/// right content section.
/// </summary>
private void AssignSubSectionFunctions(int sectionIndex)
{
    currentSectionIndex = sectionIndex;

    if (subButtons == null || subButtons.Count == 0) { return; }

    for (int i = 0; i < subButtons.Count; i++)
    {
        // RemoveAllListeners drops only listeners added from script with AddListener; listeners
        // set up in the Inspector stay in place.
        subButtons[i].onClick.RemoveAllListeners();
    }
}

    /// <summary>
    /// Needs at least seven sub-buttons and five sub-panels; buttons 2 to 6 each show panels 0 to 4
    /// in turn.
    /// </summary>
    private void ConfigSection1()
    {
        // If the content section lacks this component the lookup gives null, and the click lambdas
        // fail when a button is pressed rather than here.
        sec1PointChargeController = contentSections[currentSectionIndex].GetComponent<Sec1PointChargeController>();

        subButtons[0].onClick.AddListener(() => {

            // Hiding every panel first means at most one of this section's panels is visible after
            // any click.
            SetPanelsOff();
            SetDefinition(sec1PointChargeController.definition);

        });
        subButtons[1].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec1PointChargeController.pointChargeDefinition);

        }); 
        subButtons[2].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec1PointChargeController.positiveDef);
            subPanels[0].SetActive(true);

        });

        subButtons[3].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[1].SetActive(true);
        });

        subButtons[4].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[2].SetActive(true);
        });

        subButtons[5].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[3].SetActive(true);
        });

        subButtons[6].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec1PointChargeController.negativeDef);
            subPanels[4].SetActive(true);
        });
    }
    /// <summary>
    /// The single listener sets the definition without hiding panels, so AssignSections'
    /// SetPanelsOff is what leaves them hidden.
    /// </summary>
    private void ConfigSection2()
    {
        sec2StaticElecDueFrictionController = contentSections[currentSectionIndex].GetComponent<Sec2StaticElecDueFrictionController>();

        subButtons[0].onClick.AddListener(() => {

            SetDefinition(sec2StaticElecDueFrictionController.definition);
        });      
    }
    private void ConfigSection5()
    {
        sec2CoulombsLawController = contentSections[currentSectionIndex].GetComponent<Sec2CoulombsLawController>();
        // CalculationsAndUI runs once when the section is wired, not on a click; indexes 4, 5, 7
        // and 9 call it with their own solve type, registry formula and UI getter.
        CalculationsAndUI<ColuombsLawSolveType>(ColuombsLawSolveType.Coulomb_Force, GlobalFormulaRegistry.CalculateColumbsLaw, CoulombFormulaUI.Get);

        // Unlike the other buttons here, this one does not hide panels, so the definition appears
        // over whichever panel is open.
        subButtons[0].onClick.AddListener(() => {

            SetDefinition(sec2CoulombsLawController.definition);
        });

        subButtons[1].onClick.AddListener(() => {

            SetPanelsOff();
            subPanels[0].SetActive(true);
            // Buttons 1 to 3 pair with panels 0 to 2 and pass 1, 2 and 3 to the controller, so the
            // value sent always matches the button pressed.
            sec2CoulombsLawController.SetCurrentAttractionRepultionForce(1);
        });

        subButtons[2].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec2CoulombsLawController.positiveDef);
            subPanels[1].SetActive(true);
            sec2CoulombsLawController.SetCurrentAttractionRepultionForce(2);
        });

        subButtons[3].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec2CoulombsLawController.negativeDef);
            subPanels[2].SetActive(true);
            sec2CoulombsLawController.SetCurrentAttractionRepultionForce(3);
        });
    }
    /// <summary>
    /// Same pattern as index 4: button 1 opens panel 0 with no definition, and buttons 2 and 3 open
    /// panels 1 and 2 with the positive and negative texts.
    /// </summary>
    private void ConfigSection6()
    {
        sec3ElectricFieldController = contentSections[currentSectionIndex].GetComponent<Sec3ElectricFieldController>();
        
        CalculationsAndUI<ElectricFieldSolveType>( ElectricFieldSolveType.ElecField_ElectricField, GlobalFormulaRegistry.CalculateElectricField,ElectricFieldFormulaUI.Get);

        subButtons[0].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec3ElectricFieldController.definition);
        });

        subButtons[1].onClick.AddListener(() => {

            SetPanelsOff();
            subPanels[0].SetActive(true);

        });

        subButtons[2].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec3ElectricFieldController.positiveDef);
            subPanels[1].SetActive(true);

        });

        subButtons[3].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec3ElectricFieldController.negativeDef);
            subPanels[2].SetActive(true);
        });
    }
    /// <summary>
    /// Button i opens panel i minus 1 for buttons 1 to 5, so this section needs six sub-buttons and
    /// five sub-panels.
    /// </summary>
    private void ConfigSection7()
    {
        sec4ElectricFieldLinesController = contentSections[currentSectionIndex].GetComponent<Sec4ElectricFieldLinesController>();

        subButtons[0].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec4ElectricFieldLinesController.definition);
        });

        subButtons[1].onClick.AddListener(() => {

            SetPanelsOff();
            subPanels[0].SetActive(true);

        });

        subButtons[2].onClick.AddListener(() => {

            SetPanelsOff();
            subPanels[1].SetActive(true);
        });

        subButtons[3].onClick.AddListener(() => {

            SetPanelsOff();
            subPanels[2].SetActive(true);
        });
        subButtons[4].onClick.AddListener(() => {

            SetPanelsOff();
            subPanels[3].SetActive(true);
        });
        subButtons[5].onClick.AddListener(() => {

            SetPanelsOff();
            subPanels[4].SetActive(true);
        });
    }
    private void ConfigSection8()
    {
        sec5ElectricpotentialController = contentSections[currentSectionIndex].GetComponent<Sec5ElectricPotentialController>();

        CalculationsAndUI<ElecPotentialSolveType>(ElecPotentialSolveType.ElecPotential_Voltage, GlobalFormulaRegistry.CalculateElectricPotential, ElecPotentialFormulaUI.Get);


        // Panel 0 is shown when the section is wired rather than on a click, because
        // AssignSections has just hidden every panel.
        subPanels[0].gameObject.SetActive(true);

        // The label is set once at wiring, and every later click forwards straight to
        // SelectSurfaces on the controller.
        UIButtons postive_Negative_button = GetCurrentSectionUIButtons(1)[0];
        postive_Negative_button.SetButtonText("Switch Surface");
        postive_Negative_button.GetButton().onClick.AddListener(() =>
        {
            sec5ElectricpotentialController.EquipotentialSurface.SelectSurfaces();
        });       

        subButtons[0].onClick.AddListener(() => {

            SetDefinition(sec5ElectricpotentialController.equiPotentialSurfaceDef);

        });
    }
    /// <summary>
    /// Panel 0 is visible as soon as the section is wired, and the one button only swaps in the
    /// definition text.
    /// </summary>
    private void ConfigSection9()
    {
        sec9ElectricPotentialController = contentSections[currentSectionIndex].GetComponent<Sec9ElectricPotentialController>();

        subPanels[0].gameObject.SetActive(true);

        subButtons[0].onClick.AddListener(() => {

            SetDefinition(sec9ElectricPotentialController.definition);

        });
    }
    /// <summary>
    /// Buttons 3 to 6 each open one panel and then run a local builder that fetches that panel's
    /// widgets and attaches its listeners at click time.
    /// </summary>
    private void ConfigSection10()
    {
        sec7ConductorCapacitanceController = contentSections[currentSectionIndex].GetComponent<Sec7ConductorCapacitanceController>();
        // Shared by CreateObj's closures: CalculatePlatesAndVoltage writes them, and the switch
        // and discharge listeners read them when clicked, so Charge and Discharge get the values
        // from the last recalculation.
        float timeToCDc = 0f;
        float energy = 0f;

        CalculationsAndUI<CapacitanceSolveType>(CapacitanceSolveType.Capacitance_Capacitance, GlobalFormulaRegistry.CalculateCapacitance, CapacitanceFormulaUI.Get);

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

            // The builder runs on every click of this button, so slider ranges, labels and the
            // starting results are set again each time.
            CreateObj();
        });
        subButtons[4].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[1].gameObject.SetActive(true);
            SetDefinition(sec7ConductorCapacitanceController.defSeriesCapacitor);
            CreateObj2();
        });
        subButtons[5].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.defParallelCombination);
            subPanels[2].gameObject.SetActive(true);
            CreateObj3();
        });
        subButtons[6].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec7ConductorCapacitanceController.defEquivalantCapacitance);
            subPanels[3].gameObject.SetActive(true);
            CreateObj4();
        });


        // Builds the parallel-plate capacitor panel from two buttons, four sliders and four info
        // text fields fetched from the current section.
        void CreateObj()
        {
            List<UIButtons> uiButtons = GetCurrentSectionUIButtons(2);
            List<UISliders> uiSliders = GetCurrentSectionUISliders(4);
            List<UITMPTextGUIs> textFields = GetCurrentSectionInfoUITextFields(4);

            UIButtons switchButton = uiButtons[0];
            UIButtons dischargeButton = uiButtons[1];

            UISliders distanceSlider = uiSliders[0];
            UISliders areaSlider = uiSliders[1];
            UISliders voltageSlider = uiSliders[2];
            UISliders resistanceSlider = uiSliders[3];

            // Ranges: plate distance 0.5 to 1 mm, area 1 to 5 m², voltage 0.1 to 5 V, resistance 1
            // to 10 Ω; the units in the second label match what CalculatePlatesAndVoltage assumes.
            distanceSlider.SetSliderMinMaxValueNumType(0.5f, 1f, false);
            distanceSlider.SetSliderTexts("cv‡Zi `~iZ¡","(mm)" );

            areaSlider.SetSliderMinMaxValueNumType(1f, 5f, false);
            areaSlider.SetSliderTexts("cv‡Zi †ÿÎ ","(m²)");

            voltageSlider.SetSliderMinMaxValueNumType(0.1f, 5f, false);
            voltageSlider.SetSliderTexts("†fv‡ëR","(V)");

            resistanceSlider.SetSliderMinMaxValueNumType(1f, 10f, false);
            resistanceSlider.SetSliderTexts("†iva", "(Ω)");

            switchButton.SetButtonText("Swtich On");
            dischargeButton.SetButtonText("Discharge");
            // Discharge stays disabled until the switch is turned off, and turning it on disables
            // it again.
            dischargeButton.GetButton().interactable = false;

            // These start values come from the sliders as they stand when the panel is built, and
            // give the energy and timeToCDc that switching on passes to Charge before any slider
            // moves.
            float DVal = GetSliderValue(uiSliders[0]);
            float AVal = GetSliderValue(uiSliders[1]);
            float VVal = GetSliderValue(uiSliders[2]);
            float RVal = GetSliderValue(uiSliders[3]);
            CalculatePlatesAndVoltage(VVal, DVal, AVal, RVal);

            // Each slider listener first passes its value to the 3D controller, then recalculates
            // with only that one input replaced.
            distanceSlider.GetSlider().onValueChanged.AddListener((float a) =>
            {
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetPlateDistance(GetSliderValue(distanceSlider));
                // The assignment inside the argument list updates the captured DVal, so later
                // recalculations from the other sliders use the new distance.
                CalculatePlatesAndVoltage(VVal, DVal = GetSliderValue(distanceSlider), AVal, RVal);
                // The label shows one decimal place, e.g. a distance of 0.72 appears as "(0.7mm)".
                distanceSlider.SetSliderTexts("cv‡Zi `~iZ¡", $"({DVal:0.0}mm)");
            });

            areaSlider.GetSlider().onValueChanged.AddListener((float a) =>
            {
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetSurfaceScale(GetSliderValue(areaSlider));
                CalculatePlatesAndVoltage(VVal, DVal, AVal = GetSliderValue(areaSlider), RVal);
                areaSlider.SetSliderTexts("cv‡Zi †ÿÎ", $"({AVal:0.0}m²)");
            });

            voltageSlider.GetSlider().onValueChanged.AddListener((float a) =>
            {
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetVoltage(GetSliderValue(voltageSlider));
                CalculatePlatesAndVoltage(VVal = GetSliderValue(voltageSlider), DVal, AVal, RVal);
            });
            resistanceSlider.GetSlider().onValueChanged.AddListener((float a) =>
            {
                sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetResistor(GetSliderValue(resistanceSlider));
                CalculatePlatesAndVoltage(VVal, DVal, AVal, RVal = GetSliderValue(resistanceSlider));
            });

            // Field 0 holds the formula heading; CalculatePlatesAndVoltage writes it again on
            // every recalculation.
            textFields[0].SetTexts("C = EA/d");

            switchButton.GetButton().onClick.AddListener(() =>
            {
                // A true result from SetSwitchOnOff is handled as switched on; false is handled as
                // switched off.
                if (sec7ConductorCapacitanceController.ParallelPlateCapacitorController.SetSwitchOnOff())
                {
                    // energy and timeToCDc are read at click time, so they reflect the most recent
                    // slider values.
                    sec7ConductorCapacitanceController.ParallelPlateCapacitorController.Charge(energy, timeToCDc);
                    dischargeButton.GetButton().interactable = false;
                    switchButton.SetButtonText("Swtich Off");
                }
                else
                {
                    switchButton.SetButtonText("Swtich On");
                    dischargeButton.GetButton().interactable = true;
                    // The last off-switch's Discharge listener is replaced, so one click runs
                    // Discharge once however often the switch turned off.
                    dischargeButton.GetButton().onClick.RemoveAllListeners();
                    dischargeButton.GetButton().onClick.AddListener(() =>
                    {
                        // timeToCDc is read when Discharge is clicked, not when this listener was
                        // added, so slider moves made after switching off still count.
                        sec7ConductorCapacitanceController.ParallelPlateCapacitorController.Discharge(timeToCDc);
                    });
                }
            });

            // Example: d = 0.5 mm and A = 1 m² give C = 8.854e-12 × 1 / 5e-4 = 1.7708e-8 F, shown
            // as "17.71 nF"; with V = 5 the energy is 17.708 × 25 / 2 = 221.35 nJ; with R = 10 Ω
            // the time constant is 1.7708e-7 s.
            void CalculatePlatesAndVoltage(float vval, float dval, float aval, float rval)
            {
                // Vacuum permittivity in F/m, so C comes out in farads when the area is in m² and
                // the distance in metres.
                float epsilon = 8.854f * Mathf.Pow(10f,-12f);
                // The slider gives millimetres; multiplying by 10^-3 turns them into metres.
                float distance = dval * Mathf.Pow(10f,-3f);
                float C = (epsilon * aval) / distance;
                // Nanofarads are used for display and for energy; with V in volts, half of C in nF
                // times V² gives nanojoules.
                float Cinnf = C*(Mathf.Pow(10,9));

                textFields[0].SetTexts("C = EA/d");
                textFields[1].SetTexts($"C = {Cinnf:F2} nF" );
                // The assignment inside the interpolation also stores the energy in the shared
                // variable that the switch listener passes to Charge.
                textFields[2].SetTexts("Energy Stored,\nE = 1/2 CV² = " + $"{(energy = (Cinnf * vval * vval) / 2):F2}" + " nJ");
                // The RC time constant uses C in farads, not the nanofarad value, so timeToCDc is
                // in seconds for R in ohms.
                float timeConstant = rval * C;
                
                timeToCDc = timeConstant;
            }
        }

        // Series capacitor builder. Its values live in the capacitorValues field, so they persist
        // after the panel is rebuilt by another click.
        void CreateObj2()
        {
            List<UIButtons> uiButtons = GetCurrentSectionUIButtons(2);
            List<UISliders> uiSliders = GetCurrentSectionUISliders(0);
            List<UIInputFields> uiInputFields = GetCurrentSectionUIInputFields(1);
            List<UITMPTextGUIs> uiInfoTexts = GetCurrentSectionInfoUITextFields(4);

            // Get references to the UI elements
            UIButtons buttonAdd = uiButtons[0];
            UIButtons buttonRemove = uiButtons[1];
            UIInputFields addFarad = uiInputFields[0];
            UITMPTextGUIs formula = uiInfoTexts[0];
            UITMPTextGUIs calculations = uiInfoTexts[1];
            UITMPTextGUIs calculations2 = uiInfoTexts[2];


            // Holds the count that the series controller returns; it starts at 0 each time the
            // builder runs.
            float numberOfCapacitors = 0;

            // Setup UI labels
            addFarad.SetTitle("Add Farad");
            buttonAdd.SetButtonText("Add");
            buttonRemove.SetButtonText("Remove");

            // Add button add a capacitor and update entered farad
            buttonAdd.GetButton().onClick.AddListener(() =>
            {
                // The controller is changed first, and its returned count decides below whether
                // the typed value is kept.
                numberOfCapacitors = sec7ConductorCapacitanceController.SeriesCapacitorConnectionController.AddDiscardCapacitors(1);
                string input = addFarad.GetInputField().text;
                // An empty field counts as 0; Convert.ToDecimal parses using the current culture
                // and throws on non-numeric text before the list changes.
                decimal newVal = string.IsNullOrEmpty(input) ? 0m : Convert.ToDecimal(input);
                capacitorValues.Add(newVal);

                // Keeps the list in step with the controller: if the controller returns 3 while
                // the list has grown to 4, the new value is dropped and the display is not
                // redrawn.
                if (capacitorValues.Count == numberOfCapacitors)
                {
                    UpdateCalculations(capacitorValues.ToArray());
                    return;
                }
                capacitorValues.RemoveAt(capacitorValues.Count - 1);
            });

            // Removes only one capacitor and reupdate the entered farad in respect to the number of capacitors connected
            buttonRemove.GetButton().onClick.AddListener(() =>
            {
                // The controller is always asked to remove one, the list drops its last value only
                // when it has one, and the display is redrawn either way.
                numberOfCapacitors = sec7ConductorCapacitanceController.SeriesCapacitorConnectionController.AddDiscardCapacitors(-1);
                if (capacitorValues.Count > 0)
                {
                    capacitorValues.RemoveAt(capacitorValues.Count - 1);
                }

                UpdateCalculations(capacitorValues.ToArray());
            });

            // Function to calculate and update serial capacitor results
            void UpdateCalculations(decimal[] values)
            {
                // Shows the empty message when the controller reports none or the list is empty,
                // and blanks the calculation field.
                if (numberOfCapacitors == 0 || values.Length == 0)
                {
                    formula.SetTexts("No capacitors connected.");
                    calculations.SetTexts("");
                    return;
                }

                string formulaStr = "1/C = ";
                string calculationStr = "1/C = ";
                decimal totalInverse = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        formulaStr += " + ";
                        calculationStr += " + ";
                    }

                    formulaStr += $"1/C{i + 1}";
                    decimal val = values[i];
                    // A zero entry is shown as "1/0" and skipped in the sum, so it adds nothing to
                    // the inverse total.
                    calculationStr += val > 0 ? $"1/{val}" : "1/0";

                    if (val != 0)
                        totalInverse += 1m / val;
                }

                formula.SetTexts(formulaStr);

                // Final equivalent capacitance (Ceq)
                decimal ceq = totalInverse > 0 ? 1m / totalInverse : 0m;
                // If every entry is zero the inverse total stays 0, and Ceq is shown as 0 rather
                // than dividing by zero.
                calculations.SetTexts($"\n\n{calculationStr}\n\nCeq = {ceq:F4} uF");
            }
        }

        // Parallel capacitor builder; it mirrors CreateObj2 but drives the parallel connection
        // controller and sums values directly.
        void CreateObj3()
        {
            List<UIButtons> uiButtons = GetCurrentSectionUIButtons(2);
            List<UISliders> uiSliders = GetCurrentSectionUISliders(0);
            List<UIInputFields> uiInputFields = GetCurrentSectionUIInputFields(1);
            List<UITMPTextGUIs> uiInfoTexts = GetCurrentSectionInfoUITextFields(4);

            // Get references to the UI elements
            UIButtons buttonAdd = uiButtons[0];
            UIButtons buttonRemove = uiButtons[1];
            UIInputFields addFarad = uiInputFields[0];
            UITMPTextGUIs formula = uiInfoTexts[0];
            UITMPTextGUIs calculations = uiInfoTexts[1];
            UITMPTextGUIs calculations2 = uiInfoTexts[2];

            float numberOfCapacitors = 0;
            // This panel's own capacitors: the field of that name is the series builder's.
            List<decimal> capacitorValues = parallelCapacitorValues;

            // Setup UI labels
            addFarad.SetTitle("Add Farad");
            buttonAdd.SetButtonText("Add");
            buttonRemove.SetButtonText("Remove");

            // Add button add a capacitor and update entered farad
            buttonAdd.GetButton().onClick.AddListener(() =>
            {
                // Unlike the series builder, this one changes the parallel controller's count.
                numberOfCapacitors = sec7ConductorCapacitanceController.ParallelCapacitorConnectionController.AddDiscardCapacitors(1);
                string input = addFarad.GetInputField().text;
                decimal newVal = string.IsNullOrEmpty(input) ? 0m : Convert.ToDecimal(input);
                capacitorValues.Add(newVal);

                // Same guard as the series builder, against the parallel controller's count.
                if (capacitorValues.Count == numberOfCapacitors)
                {
                    UpdateCalculations(capacitorValues.ToArray());
                    return;
                }
                // Dropped when the controller's count and the list length disagree after the add,
                // as in the series builder.
                capacitorValues.RemoveAt(capacitorValues.Count - 1);
            });

            // Removes only one capacitor and reupdate the entered farad in respect to the number of capacitors connected
            buttonRemove.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitors = sec7ConductorCapacitanceController.ParallelCapacitorConnectionController.AddDiscardCapacitors(-1);
                if (capacitorValues.Count > 0)
                {
                    capacitorValues.RemoveAt(capacitorValues.Count - 1);
                }

                UpdateCalculations(capacitorValues.ToArray());
            });

            // Function to calculate and update Parallel capacitor results
            void UpdateCalculations(decimal[] values)
            {
                if (numberOfCapacitors == 0 || values.Length == 0)
                {
                    formula.SetTexts("No capacitors connected.");
                    calculations.SetTexts("");
                    return;
                }

                string formulaStr = "C = ";
                string calculationStr = "C = ";
                decimal totalInverse = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        formulaStr += " + ";
                        calculationStr += " + ";
                    }

                    formulaStr += $"C{i + 1}";
                    decimal val = values[i];
                    // Zero entries are shown as "0" and left out of the sum, which leaves the
                    // total unchanged.
                    calculationStr += val > 0 ? $"{val}" : "0";

                    if (val != 0)
                        totalInverse += val;
                }

                formula.SetTexts(formulaStr);

                // Final equivalent capacitance (Ceq)
                decimal ceq = totalInverse > 0 ? totalInverse : 0m;
                calculations.SetTexts($"\n\n{calculationStr}\n\nCeq = {ceq:F4} uF");
            }
        }
        // Mixed builder: a parallel group is summed first, and its total joins the series
        // capacitors as one more series element.
        void CreateObj4()
        {
            // This panel needs four buttons, unlike the two used by the series and parallel
            // builders.
            List<UIButtons> uiButtons = GetCurrentSectionUIButtons(4);
            List<UISliders> uiSliders = GetCurrentSectionUISliders(0);
            List<UIInputFields> uiInputFields = GetCurrentSectionUIInputFields(1);
            List<UITMPTextGUIs> uiInfoTexts = GetCurrentSectionInfoUITextFields(4);

            UIButtons buttonAddSeries = uiButtons[0];
            UIButtons buttonAddParallel = uiButtons[1];
            UIButtons buttonRemoveSeries = uiButtons[2];
            UIButtons buttonRemoveParallel = uiButtons[3];

            UIInputFields addFarad = uiInputFields[0];

            UITMPTextGUIs formula = uiInfoTexts[0];
            UITMPTextGUIs calculations = uiInfoTexts[1];
            UITMPTextGUIs calculations2 = uiInfoTexts[2];

            float numberOfCapacitorsSeries = 0;
            float numberOfCapacitorsParallel = 0;
            decimal currentEquivalent = 0;

            // Separate lists for series and parallel capacitors
            List<decimal> seriesCaps = new List<decimal>();
            List<decimal> parallelCaps = new List<decimal>();

            // Setup UI
            addFarad.SetTitle("Add Farad (uF)");
            buttonAddSeries.SetButtonText("Add Series");
            buttonAddParallel.SetButtonText("Add Parallel");
            buttonRemoveSeries.SetButtonText("Remove Series");
            buttonRemoveParallel.SetButtonText("Remove Parallel");

            // SERIES
            buttonAddSeries.GetButton().onClick.AddListener(() =>
            {
                // The second argument picks the branch: true for series here, false for the
                // parallel buttons below.
                numberOfCapacitorsSeries = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(1,true);
                string input = addFarad.GetInputField().text;
                decimal newVal = string.IsNullOrEmpty(input) ? 0m : Convert.ToDecimal(input);
                seriesCaps.Add(newVal);
                // Unlike the series and parallel builders, the value is kept without comparing the
                // list to the count the controller returns.
                UpdateCalculations();
            });

            buttonRemoveSeries.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitorsSeries = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(-1,true);
                // Removal on an empty list still asks the controller to remove one and still
                // redraws.
                if (seriesCaps.Count > 0) seriesCaps.RemoveAt(seriesCaps.Count - 1);
                UpdateCalculations();
            });

            // PARALLEL
            buttonAddParallel.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitorsParallel = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(1,false);
                string input = addFarad.GetInputField().text;
                decimal newVal = string.IsNullOrEmpty(input) ? 0m : Convert.ToDecimal(input);
                parallelCaps.Add(newVal);
                UpdateCalculations();
            });

            buttonRemoveParallel.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitorsParallel = sec7ConductorCapacitanceController.ParallelSeriesCombinationCapacitorController.AddDiscardCapacitors(-1,false);
                if (parallelCaps.Count > 0) parallelCaps.RemoveAt(parallelCaps.Count - 1);
                UpdateCalculations();
            });

            // COMBINED CALCULATION
            void UpdateCalculations()
            {
                // The empty message shows only when both lists are empty; currentEquivalent is
                // reset to 0 in that case.
                if (seriesCaps.Count == 0 && parallelCaps.Count == 0)
                {
                    formula.SetTexts("No capacitors connected.");
                    calculations.SetTexts("");
                    currentEquivalent = 0m;
                    return;
                }

                string formulaStr = $"Equivalent Capacitance:\n";
                string calcStr = "";
                decimal parallelEq = 0m;

                // Calculate parallel equivalent capacitance
                if (parallelCaps.Count > 0)
                {
                    formulaStr += $"Parallel: C = ";
                    for (int i = 0; i < parallelCaps.Count; i++)
                    {
                        if (i > 0) formulaStr += " + ";
                        formulaStr += $"C{i + 1}";
                        // calcStr is filled only from the parallel values; the series values
                        // appear only as C labels in formulaStr.
                        calcStr += $"{parallelCaps[i]}";
                        if (i < parallelCaps.Count - 1) calcStr += " + ";

                        parallelEq += parallelCaps[i];
                    }
                    formulaStr += $"\nCeq_parallel = {parallelEq:F4} µF\n\n";
                    calcStr += $" = {parallelEq:F4} µF\n\n";
                }

                // Build combined series list: parallelEq + seriesCaps
                List<decimal> seriesCalcList = new List<decimal>(seriesCaps);
                // The parallel total joins the series list only when positive, so with series
                // capacitors alone only their own values are used.
                if (parallelEq > 0)
                    seriesCalcList.Add(parallelEq);

                decimal totalInverse = 0m;

                if (seriesCalcList.Count > 0)
                {
                    formulaStr += $"Series: 1/C = ";
                    for (int i = 0; i < seriesCalcList.Count; i++)
                    {
                        if (i > 0) formulaStr += " + ";
                        // The C numbering covers the combined list, so the parallel total takes
                        // the last label, e.g. C2 in the example above.
                        formulaStr += $"1/C{i + 1}";

                        // Zero or negative entries add nothing to the inverse sum instead of
                        // dividing by zero.
                        totalInverse += seriesCalcList[i] > 0 ? (1m / seriesCalcList[i]) : 0m;
                    }
                }

                // Final capacitance
                decimal finalCapacitance = totalInverse > 0 ? (1m / totalInverse) : parallelEq;

                formulaStr += $"\nCeq_total = 1 / ({totalInverse:F6}) = {finalCapacitance:F4} µF";
                calculations.SetTexts(calcStr + $"\nFinal Ceq = {finalCapacitance:F4} µF");
                currentEquivalent = finalCapacitance;
                formula.SetTexts(formulaStr);
            }

        }
    }
    /// <summary>
    /// Wires the conductor, insulator and dielectric views: the first sub-button switches to the
    /// perspective camera and panel 0, the second to the other camera and panel 1.
    /// </summary>
    private void ConfigSection9b()
    {
        sec12InsulatorandDielectricController = contentSections[currentSectionIndex].GetComponent<Sec12ConductorInsulatorandDielectricController>();

        subButtons[0].onClick.AddListener(() => {
            SetCameraPerspective(true);
            SetPanelsOff();
            SetDefinition(sec12InsulatorandDielectricController.conductorNInsulatorDefinition);

            subPanels[0].SetActive(true);
            List<UIButtons> uiButtons = GetCurrentSectionUIButtons(1);


            UIButtons posNegButton = uiButtons[0];

            // The label starts as negative on every click of sub-button 0; each click of the
            // charge button then sets it from IsPositivelyCharged as read at that moment.
            posNegButton.SetButtonText("(-) Charged");
            posNegButton.GetButton().onClick.AddListener(() =>
            {
                if (sec12InsulatorandDielectricController.ConductorInsulatorController.IsPositivelyCharged())
                {
                    posNegButton.SetButtonText("(+) Charged");
                }
                else
                {
                    posNegButton.SetButtonText("(-) Charged");
                }
            });

        });

        subButtons[1].onClick.AddListener(() => {

            SetCameraPerspective(false);
            SetPanelsOff();
            SetDefinition(sec12InsulatorandDielectricController.dielctricDefinition);

            subPanels[1].SetActive(true);

            // The switch and discharge pair works like the parallel-plate panel, except that
            // Discharge takes no time value.
            List<UIButtons> uiButtons = GetCurrentSectionUIButtons(2);

            UIButtons switchButton = uiButtons[0];
            UIButtons dischargeButton = uiButtons[1];


            switchButton.SetButtonText("Swtich On");
            dischargeButton.SetButtonText("Discharge");
            dischargeButton.GetButton().interactable = false;

            switchButton.GetButton().onClick.AddListener(() => {

                // As in CreateObj, true is handled as switched on, which disables Discharge.
                if (sec12InsulatorandDielectricController.DielectricController.SetSwitchOnOff())
                {
                    dischargeButton.GetButton().interactable = false;
                    switchButton.SetButtonText("Swtich Off");
                }
                else
                {
                    switchButton.SetButtonText("Swtich On");
                    dischargeButton.GetButton().interactable = true;
                    // Replacing the listener means one Discharge click calls Discharge once,
                    // however often the switch was turned off.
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
    /// Electric flux section: buttons 1 to 3 rotate the surface and show a fixed statement, and
    /// button 4 rotates it to position 4 and builds the slider calculator.
    /// </summary>
    private void ConfigSection10b()
    {
        sec14ElectricFluxController = contentSections[currentSectionIndex].GetComponent<Sec14ElectricFluxController>();

        subButtons[0].onClick.AddListener(() => {

            SetPanelsOff();
            SetDefinition(sec14ElectricFluxController.definition);

        });


        subButtons[1].onClick.AddListener(() => {

            SetPanelsOff();

            sec14ElectricFluxController.SetSurfaceRotation(1);
            ElecFluxInput(1);

        });
        subButtons[2].onClick.AddListener(() => {

            SetPanelsOff();
            sec14ElectricFluxController.SetSurfaceRotation(2);
            ElecFluxInput(2);

        });
        subButtons[3].onClick.AddListener(() => {

            SetPanelsOff();
            sec14ElectricFluxController.SetSurfaceRotation(3);
            ElecFluxInput(3);

        });
        subButtons[4].onClick.AddListener(() => {

            SetPanelsOff();
            sec14ElectricFluxController.SetSurfaceRotation(4);
            ElecFluxCalculation();

        });


        // Only ids 1 to 3 change the text; any other id leaves the field as it was.
        void ElecFluxInput(int directionButtonID)
        {
            List<UITMPTextGUIs> textFields = GetCurrentSectionInfoUITextFields(1);

            switch (directionButtonID)
            {
                case 1:
                    textFields[0].SetTexts($"the electric flux is at its maximum value.");
                    break;
                case 2:
                    textFields[0].SetTexts($"the electric flux is changable");
                    break;
                case 3:
                    textFields[0].SetTexts($"the electric flux is zero");
                    break;
            }


        }
        // Builds the flux calculator from three sliders and three text fields: area 0 to 10 m²,
        // field 0 to 5 V/m, angle 0 to 180 degrees.
        void ElecFluxCalculation()
        {

            List<UISliders> sliders = GetCurrentSectionUISliders(3);
            List<UITMPTextGUIs> textFields = GetCurrentSectionInfoUITextFields(3);

            sliders[0].SetSliderMinMaxValueNumType(0f, 10f, false);
            sliders[0].SetSliderTexts("†ÿÎ", "A(m²)");

            sliders[1].SetSliderMinMaxValueNumType(0f, 5f, false);
            sliders[1].SetSliderTexts("ˆe`y¨wZK †ÿÎ ", "E(V/m)");

            sliders[2].SetSliderMinMaxValueNumType(0f, 180f, true);
            sliders[2].SetSliderTexts("†KvY", " θ°");


            // Starting values captured from the sliders; each listener below overwrites its own
            // one through the assignment inside the call.
            float AVal = GetSliderValue(sliders[0]);
            float EVal = GetSliderValue(sliders[1]);
            float angleVal = GetSliderValue(sliders[2]);

            sliders[0].GetSlider().onValueChanged.AddListener((float a) =>
            {
                sec14ElectricFluxController.SetSurfaceScale(GetSliderValue(sliders[0]));
                // Each slider first passes its value to the 3D controller, then redraws with that
                // one input replaced.
                ShowElecFluxCalculation(EVal, AVal = GetSliderValue(sliders[0]), angleVal);
            });

            sliders[1].GetSlider().onValueChanged.AddListener((float a) =>
            {
                sec14ElectricFluxController.SetElectricField(GetSliderValue(sliders[1]));
                ShowElecFluxCalculation(EVal = GetSliderValue(sliders[1]), AVal, angleVal);
            });

            sliders[2].GetSlider().onValueChanged.AddListener((float a) =>
            {
                sec14ElectricFluxController.SetSurfaceAngle(GetSliderValue(sliders[2]));
                ShowElecFluxCalculation(EVal, AVal, angleVal = GetSliderValue(sliders[2]));
            });

            // Example: E = 2, A = 3 and θ = 60 give cos θ = 0.5 and a flux of 2 × 3 × 0.5 = 3.0
            // Vm; θ = 180 gives -6.0 Vm.
            void ShowElecFluxCalculation(float eval, float aval, float angleval)
            {
                // The slider gives degrees, and Mathf.Cos needs radians.
                float costheta = Mathf.Cos(angleval * Mathf.Deg2Rad);
                Debug.Log(costheta);
                textFields[1].SetTexts($"  = {eval:0.0} x {aval:0.0} x cos {angleval}");
                textFields[2].SetTexts($"  = {eval * aval * costheta:0.0} Vm");
            }


            // Only the formula heading is written when the panel is built; fields 1 and 2 keep
            // their old text until a slider moves.
            textFields[0].SetTexts($"Φ = EAcosθ");
        }
    }

    /// <summary>
    /// Hides every panel in the current subPanels list; null entries, including destroyed Unity
    /// objects, which compare equal to null, are skipped.
    /// </summary>
    private void SetPanelsOff()
    {
        foreach (GameObject go in subPanels)
        {
            if (go != null)
            {
                go.gameObject.SetActive(false);
            }
        }
    }

    #endregion

}
