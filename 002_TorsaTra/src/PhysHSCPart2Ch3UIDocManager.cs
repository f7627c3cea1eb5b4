/*
 * Drives the interactive panels of a chapter with thirteen numbered sections. A sub-section
 * handler delivers the current sub buttons and sub panels through an event; the handler stores
 * them, clears the buttons' runtime listeners, and runs the configuration method chosen by the
 * current section index. Each configuration method fetches its section's sliders, buttons, input
 * fields and text fields from the base class, then wires listeners as local closures over shared
 * local variables, so a value set by one listener is read by the others. The closures compute a
 * quantity such as resistance, Joule heat, drift velocity, current, equivalent resistance, bridge
 * galvanometer current or shunt current. They write the formula, calculation and result text and
 * pass values to that section's controller component. The sub-button and sub-panel lists and
 * currentSectionIndex are shared by all methods, and currentSectionIndex must be set before a
 * configuration method indexes contentSections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Uses contentSections, CurrentSectionIndex, SetDefinition, SetCameraPerspective, GetSliderValue
/// and the GetCurrentSection… lookups from the base class; Start and OnEnable call the base first,
/// so its setup runs before this class subscribes to the handler.
/// </summary>
public class PhysHSCPart2Ch3UIDocManager : PhysSSCHSCChapterManager
{
    [Header("References")]
    [SerializeField] private Utilities.UIManagerSubSectionHandler uiManagerSubSectionHandler;

    /// <summary>
    /// Written by AssignSubSectionFunctions and read by every ConfigSection method to pick its
    /// component from contentSections, so AssignSections sets it before running the switch.
    /// </summary>
    int currentSectionIndex;
    /// <summary>
    /// Replaced by the lists the handler's event passes in, so this holds the same List instance as
    /// the handler rather than a copy; the ConfigSection methods index it directly (up to
    /// subButtons[5]), and an index past its count throws ArgumentOutOfRangeException.
    /// </summary>
    private List<Button> subButtons = new List<Button>();
    /// <summary>
    /// Also replaced by the event's list; entries may be null, which SetPanelsOff skips, while
    /// ConfigSection10 and ConfigSection11 index entries 0 to 2 without a null check.
    /// </summary>
    private List<GameObject> subPanels = new List<GameObject>();

    /// <summary>
    /// Each controller field is filled by its ConfigSection method through GetComponent and read
    /// later by the closures when a slider moves or a button is clicked.
    /// </summary>
    private Sec1EffectofTemperatureonResistanceController sec1EffectofTemperatureonResistanceController;
    private Sec2JoulesHeatingEffectController sec2JoulesHeatingEffectController;
    private Sec3MechanicalEquivalentofHeatController sec3MechanicalEquivalentofHeatController;
    private Sec4HeatProducedbyElectricCurrentController sec4HeatProducedbyElectricCurrentController;
    private Sec5SafetyFuseController sec5SafetyFuseController;
    private Sec7DriftVelocityController sec7DriftVelocityController;
    private Sec8OhmsLawController sec8OhmsLawController;
    private Sec9ResistanceandConductivityController sec9ResistanceandConductivityController;
    private Sec10CombinationofResistorsController sec10CombinationofResistorsController;
    private Sec11KirchhoffsLawsController sec11KirchhoffsLawsController;
    private Sec12WheatstoneBridgeController sec12WheatstoneBridgeController;
    private Sec13ShuntController sec13ShuntController;

    [SerializeField] List<decimal> capacitorValues = new List<decimal>();

    /// <summary>
    /// Startup order: base setup, find the handler, record the section index, then subscribe; the
    /// first real configuration happens only when the handler raises OnSubSectionAdded.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (uiManagerSubSectionHandler == null)
        {
            // Fallback lookup for a scene without a serialized reference; FindAnyObjectByType
            // returns null when no such object exists.
            uiManagerSubSectionHandler = FindAnyObjectByType<Utilities.UIManagerSubSectionHandler>();
        }
        if (uiManagerSubSectionHandler == null)
        {
            return;
        }
        // At this point subButtons is still the empty list unless the event already fired, so this
        // call mostly just records the index.
        AssignSubSectionFunctions(CurrentSectionIndex());
        // Removing first keeps a single subscription even if OnEnable already subscribed through a
        // serialized reference; removing a handler that is not attached does nothing.
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;

    }
    /// <summary>
    /// Handles re-enabling: on the very first enable the reference may still be null, because
    /// Start's scene lookup has not yet run, and Start then subscribes instead.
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
    /// Unsubscribes so a disabled manager does not rebuild its section when the handler adds
    /// sub-sections.
    /// </summary>
    private void OnDisable()
    {
        if (uiManagerSubSectionHandler == null)
        {
            return;
        }
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
    }
    /// <summary>
    /// The only place that triggers AssignSections, so the section's controls are rebuilt each time
    /// the handler raises this event with fresh button and panel lists.
    /// </summary>
    private void UiManagerSubSectionHandler_OnSubSectionAdded(List<Button> subButtonList, List<GameObject> subPanelList)
    {
        subButtons = subButtonList;
        subPanels = subPanelList;
        // The section to build comes from the base class's current index, not from the event's
        // arguments.
        AssignSections(CurrentSectionIndex());
    }
    /// <summary>
    /// Clears the definition text only; the controls of the new section are wired later by the
    /// sub-section event, not here.
    /// </summary>
    protected override void OnSectionChanged(int sectionIndex)
    {
        if (uiManagerSubSectionHandler == null)
        {
            return;
        }
        SetDefinition("");
    }

    /// <summary>
    /// Order matters: listeners are cleared and the index stored first, so the ConfigSection method
    /// adds to clean sub buttons and reads the right contentSections entry; the camera and panels
    /// are reset before the section configures itself. An index outside 0 to 12 leaves the section
    /// reset with nothing wired.
    /// </summary>
    private void AssignSections(int sectionIndex)
    {
        AssignSubSectionFunctions(CurrentSectionIndex());
        SetCameraPerspective(false);
        SetPanelsOff();
        switch (sectionIndex)
        {

            case 0://Effect of Temperature on Resistance

                // Section 0 is the only case that calls SetSectionContents before its
                // configuration.
                SetSectionContents(0);

                ConfigSection1();
                break;
            /////////////////////////////////////////////////////
            case 1://Joule's Heating Effect

                ConfigSection2();
                break;

            /////////////////////////////////////////////////////
            case 2://Mechanical Equivalent of Heat

                ConfigSection3();
                break;

            /////////////////////////////////////////////////////
            case 3://Heat Produced by Electric Current
                ConfigSection4();
                break;

            /////////////////////////////////////////////////////
            case 4://Safety Fuse
                ConfigSection5();
                break;

            /////////////////////////////////////////////////////
            case 5://Human Conductivity
                ConfigSection6();
                break;

            /////////////////////////////////////////////////////
            case 6://Drift Velocity
                ConfigSection7();
                break;

            /////////////////////////////////////////////////////
            case 7://Ohms Law
                ConfigSection8();
                break;


            /////////////////////////////////////////////////////
            case 8://Resistance and Conductivity
                ConfigSection9();
                break;
            /////////////////////////////////////////////////////
            case 9: //Combination of Resistors
                ConfigSection10();
                break;
            case 10://Kirchhoff's Laws
                ConfigSection11();
                break;

            ///////////////////////////////////////////////////////////
            case 11: //Wheatstone Bridge
                ConfigSection12();
                break;
            case 12://Shunt
                ConfigSection13();
                break;
        }

    }

    /// <summary>
    /// Stores the index even when there are no buttons, then strips the listeners added by the
    /// previous section's configuration. UnityEvent.RemoveAllListeners affects runtime listeners
    /// only, not ones set in the Inspector.
    /// </summary>
    private void AssignSubSectionFunctions(int sectionIndex)
    {
        currentSectionIndex = sectionIndex;
        if (subButtons == null || subButtons.Count == 0)
        {
            return;
        }
        for (int i = 0; i < subButtons.Count; i++)
        {
            subButtons[i].onClick.RemoveAllListeners();
        }
    }
    /// <summary>
    /// Resistance panel: R = ρL/A, and when the controller's heat source is on, R = Rbase(1 + αT)
    /// with α = 0.01. For example, ρ = 5, L = 0.5, A = 0.25 gives Rbase = 10; at T = 50 that
    /// becomes 10 × 1.5 = 15. The sliders, fields and values are locals that the listener closures
    /// capture by reference.
    /// </summary>
    private void ConfigSection1()
    {
        sec1EffectofTemperatureonResistanceController = contentSections[currentSectionIndex].GetComponent<Sec1EffectofTemperatureonResistanceController>();


        // Indexed 0 to 3 below, in the order resistivity, length, area, temperature, so the
        // section must supply at least four sliders.
        List<UISliders> sliders = GetCurrentSectionUISliders(4);
        // Field 0 holds the formula, 1 the substituted values and 2 the result.
        List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(3);

        UITMPTextGUIs formulaHeatProduceField = uiTextFields[0];
        UITMPTextGUIs calculationField = uiTextFields[1];
        UITMPTextGUIs resultField = uiTextFields[2];

        UISliders resistivitySlider = sliders[0];
        UISliders lenghtSlider = sliders[1];
        UISliders areaSlider = sliders[2];
        UISliders heatSlider = sliders[3];

        //resistivity Args
        string resistivityText = "Av‡cwÿK †iva";
        //Length text
        string lengthText = "ˆ`N¨©";
        //Area Text
        string areaText = "†ÿÎdj";
        //heat text
        string heatText = "ZvcgvÎv";

        //Formulas
        formulaHeatProduceField.SetTexts("R=ρ(L/A)");

        // With ρ in 2 to 10, L in 0.1 to 1 and A in 0.2 to 1, the area never reaches zero, so ρL/A
        // stays finite, with a largest base value of 10 × 1 / 0.2 = 50.
        resistivitySlider.SetSliderMinMaxValueNumType(2, 10, false);
        resistivitySlider.SetSliderTexts(resistivityText, $"Ωcm");

        lenghtSlider.SetSliderMinMaxValueNumType(0.1f, 1, false);
        lenghtSlider.SetSliderTexts(lengthText, "cm)");

        areaSlider.SetSliderMinMaxValueNumType(0.2f, 1, false);
        areaSlider.SetSliderTexts(areaText, $" cm²");

        heatSlider.SetSliderMinMaxValueNumType(0, 100, false);
        heatSlider.SetSliderTexts(heatText, $" °C");
        // The temperature slider stays locked until sub button 2 turns the heat source on.
        heatSlider.GetSlider().interactable = false;

        //Variables to Update
        float resistivityVal = GetSliderValue(resistivitySlider);
        // These starting values are what the formulas use until the matching slider fires its
        // listener.
        float lengthVal = GetSliderValue(lenghtSlider);
        float areaVal = GetSliderValue(areaSlider);

        // heatVal is updated only by UpdateHeat, so UpdateResistance uses the last temperature
        // picked under sub button 2, or the starting slider value.
        float heatVal = GetSliderValue(heatSlider);

        // Computed once here so sub button 2 has a base value even before any geometry slider
        // moves.
        float Rbase = resistivityVal * lengthVal / areaVal;
        float Rtotal = 0;

        float alpha = 0.01f;

        // The panel starts with heating off, which matches the locked temperature slider.
        sec1EffectofTemperatureonResistanceController.SetHeatsourceActive(false);

        // The event argument is ignored and the value is read again through GetSliderValue, so the
        // displayed and computed value is whatever that method returns for the slider.
        void ResistivityValueChanged(float _)
        {
            resistivityVal = GetSliderValue(resistivitySlider);
            sec1EffectofTemperatureonResistanceController.SetResistivity(resistivityVal);
            resistivitySlider.SetSliderTexts(resistivityText, $"  {resistivityVal:F2} Ωcm(ρ)");
            // Recomputes R after the controller has its new value, so the text matches the visual.
            UpdateResistance();
        }

        void LengthValueChanged(float _)
        {
            lengthVal = GetSliderValue(lenghtSlider);
            sec1EffectofTemperatureonResistanceController.SetCableLength(lengthVal);
            lenghtSlider.SetSliderTexts(lengthText, $"   {lengthVal:F2} cm(L)");
            UpdateResistance();
        }

        void AreaValueChanged(float _)
        {
            areaVal = GetSliderValue(areaSlider);
            sec1EffectofTemperatureonResistanceController.SetCableArea(areaVal);
            areaSlider.SetSliderTexts(areaText, $"   {areaVal:F2} cm²(A)");
            UpdateResistance();
        }

        // Shared by the three geometry listeners; it refreshes Rbase, which UpdateHeat reads, and
        // it applies the temperature factor only while the controller reports its heat source as
        // active.
        void UpdateResistance()
        {
            Rbase = resistivityVal * lengthVal / areaVal;

            if (sec1EffectofTemperatureonResistanceController.IsHeatActive())
            {
                Rtotal = Rbase * (1 + alpha * heatVal);
            }
            else
            {
                Rtotal = Rbase;
            }
            // The calculation line shows only ρ(L/A); with heating on, the result line also
            // includes the (1 + αT) factor.
            calculationField.SetTexts($"R = {resistivityVal:F2} ({lengthVal:F2}/{areaVal:F2})");
            resultField.SetTexts($"R= {Rtotal:F2} Ω(ohms)");
        }

        // The sliders' value labels change from the unit-only text to the formatted value only
        // after their first change.
        resistivitySlider.GetSlider().onValueChanged.AddListener(ResistivityValueChanged);
        lenghtSlider.GetSlider().onValueChanged.AddListener(LengthValueChanged);
        areaSlider.GetSlider().onValueChanged.AddListener(AreaValueChanged);

        /////Sub Buttons///////////
        // Resistance (heating off)
        subButtons[0].onClick.AddListener(() =>
        {
            // Turns heating off and locks the temperature slider; the result keeps its last text
            // until a geometry slider moves.
            sec1EffectofTemperatureonResistanceController.SetHeatsourceActive(false);
            SetDefinition(sec1EffectofTemperatureonResistanceController.resistanceDef);
            heatSlider.GetSlider().interactable = false;

        });

        // Heat resistance
        subButtons[1].onClick.AddListener(() =>
        {
            // Behaves like sub button 0 for the heat state and differs only in the definition
            // shown.
            sec1EffectofTemperatureonResistanceController.SetHeatsourceActive(false);
            SetDefinition(sec1EffectofTemperatureonResistanceController.heatResestanceDef);
            heatSlider.GetSlider().interactable = false;
        });

        // Temperature coefficient 
        subButtons[2].onClick.AddListener(() =>
        {
            // Enables the heat source and the temperature slider, then shows R at the current
            // temperature immediately.
            sec1EffectofTemperatureonResistanceController.SetHeatsourceActive(true);
            heatSlider.GetSlider().interactable = true;

            // Uses the Rbase from the last geometry change (or the starting sliders), so a
            // temperature change scales the latest ρL/A without recomputing it.
            void UpdateHeat(float _)
            {
                heatVal = GetSliderValue(heatSlider);
                heatSlider.SetSliderTexts(heatText, $" {heatVal:F2} °C");
                Rtotal = Rbase * (1 + alpha * heatVal); // heat factor
                resultField.SetTexts($"R= {Rtotal:F2} Ω(ohms)");
                sec1EffectofTemperatureonResistanceController.SetTemperature(heatVal);
            }

            // Clearing first leaves exactly one UpdateHeat on the temperature slider, because each
            // click creates a new closure delegate and would otherwise stack another listener.
            heatSlider.GetSlider().onValueChanged.RemoveAllListeners();
            heatSlider.GetSlider().onValueChanged.AddListener(UpdateHeat);

            // For example, Rbase = 10 with the starting heatVal = 0 shows R = 10.00 until the
            // temperature slider moves.
            Rtotal = Rbase * (1 + alpha * heatVal);
            resultField.SetTexts($"R= {Rtotal:F2} Ω(ohms)");
        });
    }

    /// <summary>
    /// Joule heating panel with two modes: sub button 0 shows the controller's objects and a live
    /// temperature readout fed by its OnTempChanged event, and sub button 1 hides them, stops the
    /// readout and sets up current, resistance and time sliders computing H = I²Rt.
    /// </summary>
    private void ConfigSection2()
    {
        sec2JoulesHeatingEffectController = contentSections[currentSectionIndex].GetComponent<Sec2JoulesHeatingEffectController>();
        List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(1);
        UITMPTextGUIs temperatureRise = uiTextFields[0];

        // The delegate's target is this call's closure object, so the unsubscribe in
        // ResetTemperature and in sub button 1 matches only a handler added during this same
        // ConfigSection2 call.
        void OnTempChanged(float temp)
        {
            temperatureRise.SetTexts($"Temperature = {temp:F2}°C");
        }

        // Reset temperature display and subscribe to temperature updates
        void ResetTemperature()
        {
            GetCurrentSectionInfoUITextFields(1)[0].SetTexts($"Temperature = 0°C");
            // The remove-then-add pair keeps one subscription when sub button 0 is clicked
            // repeatedly.
            sec2JoulesHeatingEffectController.OnTempChanged -= OnTempChanged; // prevent double subscription
            sec2JoulesHeatingEffectController.OnTempChanged += OnTempChanged;
        }

        // Subscribes right away, so the temperature readout works before any sub button is
        // clicked.
        ResetTemperature();

        subButtons[0].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec2JoulesHeatingEffectController.definition);
            // Shows the controller's objects for this mode and restarts the readout at 0°C.
            sec2JoulesHeatingEffectController.SetRespectiveGOActiveInactive(true);
            ResetTemperature();
        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec2JoulesHeatingEffectController.definition);
            // Hides the controller's objects for the slider mode and stops the temperature event
            // from writing into the info text while the formula fields are shown.
            sec2JoulesHeatingEffectController.SetRespectiveGOActiveInactive(false);
            // Unsubscribe from temperature updates
            sec2JoulesHeatingEffectController.OnTempChanged -= OnTempChanged;
            // The sliders and fields are fetched and configured on each click of sub button 1,
            // with the current, resistance and time sliders all set to the range 1 to 10.
            List<UISliders> sliders = GetCurrentSectionUISliders(3);
            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(3);

            UITMPTextGUIs formulaHeatProduceField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
            UITMPTextGUIs resultField = uiTextFields[2];
            UISliders currentSlider = sliders[0];
          UISliders resistanceSlider = sliders[1];
          UISliders timeSlider = sliders[2];

            formulaHeatProduceField.SetTexts("H = I²Rt");

            currentSlider.SetSliderMinMaxValueNumType(1, 10, false);
            currentSlider.SetSliderTexts("cÖevwnZ Kv‡i›U", $" A");

            resistanceSlider.SetSliderMinMaxValueNumType(1, 10, false);
            resistanceSlider.SetSliderTexts("†iva", $" Ω");

            timeSlider.SetSliderMinMaxValueNumType(1, 10, false);
            timeSlider.SetSliderTexts("mgq", $" s");

            float currentVal = GetSliderValue(currentSlider);
            float resistanceVal = GetSliderValue(resistanceSlider);
            float timeVal = GetSliderValue(timeSlider);
          float Rtotal = 0;

            // Only the vertical and horizontal axis labels are set at first; each slider listener
            // then sets a title naming the variable being changed.
            sec2JoulesHeatingEffectController.GraphController.SetGraphTexts(null, "H", null, "I²",null);

            void SliderValueChanged(float t)
            {
                currentVal = GetSliderValue(currentSlider);

                // Maps the 1 to 10 slider range onto 0 to 1 for the line renderer, so 5.5 gives
                // 0.5; Mathf.InverseLerp clamps values outside the range.
                sec2JoulesHeatingEffectController.MultiplePointsLineRenderar.SetProgress(Mathf.InverseLerp(1, 10, currentVal));

                currentSlider.SetSliderTexts("cÖevwnZ Kv‡i›U", $"  {currentVal:F2} A");



                sec2JoulesHeatingEffectController.GraphController.SetGraphTexts("H vs I²", "H", null, "I²", null);
                // The current slider passes false to SetPoints while the resistance and time
                // sliders pass true.
                sec2JoulesHeatingEffectController.SetPoints(false);

                Calculation();
            }

            void ResistanceValueChanged(float t)
            {
                resistanceVal = GetSliderValue(resistanceSlider);
                resistanceSlider.SetSliderTexts("†iva", $"   {resistanceVal:F2} Ω");

                sec2JoulesHeatingEffectController.MultiplePointsLineRenderar.SetProgress(Mathf.InverseLerp(1, 10, resistanceVal));

                sec2JoulesHeatingEffectController.GraphController.SetGraphTexts("H vs R", "H", null, "R", null);
                Calculation();
                sec2JoulesHeatingEffectController.SetPoints(true);
            }

            void TimeValueChanged(float t)
            {

                timeVal = GetSliderValue(timeSlider);
                sec2JoulesHeatingEffectController.MultiplePointsLineRenderar.SetProgress(Mathf.InverseLerp(1, 10, timeVal));
                timeSlider.SetSliderTexts("mgq", $"   {timeVal:F2} s");
                sec2JoulesHeatingEffectController.GraphController.SetGraphTexts("H vs T", "H", null, "T", null);
                Calculation();
                sec2JoulesHeatingEffectController.SetPoints(true);
            }

            // Rtotal holds the heat here. For example, I = 2, R = 3, t = 4 gives 2 × 2 × 3 × 4 =
            // 48 J.
            void Calculation()
            {
                Rtotal = currentVal * currentVal * resistanceVal * timeVal;
                formulaHeatProduceField.SetTexts($"H = I²Rt");
                calculationField.SetTexts($"H = {currentVal:F2}² * ({resistanceVal:F2}*{timeVal:F2})");

                resultField.SetTexts($"H= {Rtotal:F2} J(Joules)");
            }

            currentSlider.GetSlider().onValueChanged.AddListener(SliderValueChanged);
            resistanceSlider.GetSlider().onValueChanged.AddListener(ResistanceValueChanged);
            timeSlider.GetSlider().onValueChanged.AddListener(TimeValueChanged);

        });
    }
        

    /// <summary>
    /// Mechanical equivalent of heat: one button toggles the controller's hammering, and sub
    /// buttons 0 to 4 show definitions, so the section needs at least five sub buttons.
    /// </summary>
    private void ConfigSection3()
    {
        sec3MechanicalEquivalentofHeatController = contentSections[currentSectionIndex].GetComponent<Sec3MechanicalEquivalentofHeatController>();

        List<UIButtons> buttons = GetCurrentSectionUIButtons(1);
        UIButtons startCurrentButton = buttons[0];
        startCurrentButton.SetButtonText("Start Hammerring");
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {

            // StartStopCurrent toggles the controller and returns true when it is now running, so
            // the label offers the opposite action.
            if (!sec3MechanicalEquivalentofHeatController.StartStopCurrent())
            {
                startCurrentButton.SetButtonText("Start Hammerring");

            }
            else
            {
                startCurrentButton.SetButtonText("Stop Hammerring");
            }
        });

        subButtons[0].onClick.AddListener(() => SetDefinition(sec3MechanicalEquivalentofHeatController.definition));
        subButtons[1].onClick.AddListener(() => SetDefinition(sec3MechanicalEquivalentofHeatController.heatDef));
        subButtons[2].onClick.AddListener(() => SetDefinition(sec3MechanicalEquivalentofHeatController.joulDef));
        subButtons[3].onClick.AddListener(() => SetDefinition(sec3MechanicalEquivalentofHeatController.caloryDef));
        subButtons[4].onClick.AddListener(() => SetDefinition(sec3MechanicalEquivalentofHeatController.specificHeatDef));
    }

    /// <summary>
    /// Heat from voltage: sub button 0 hides the controller's objects and builds the slider view
    /// through voltage(), which computes H = (V²/R)t; nothing is wired to the sliders until that
    /// click.
    /// </summary>
    private void ConfigSection4()
    {
        sec4HeatProducedbyElectricCurrentController = contentSections[currentSectionIndex].GetComponent<Sec4HeatProducedbyElectricCurrentController>();

        // Field 0 is fetched here under the name deginitionField; voltage() fetches three fields
        // and overwrites field 0 with the formula.
        List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(1);
        UITMPTextGUIs deginitionField = uiTextFields[0];
        //////Sub Buttons
        subButtons[0].onClick.AddListener(() =>
        {
            
            SetPanelsOff();
            SetDefinition(sec4HeatProducedbyElectricCurrentController.definition);
            sec4HeatProducedbyElectricCurrentController.SetRespectiveGOActiveInactive(false);
            voltage();
        });

        void voltage()
        {
            // Runs on each click of sub button 0 and fetches fresh references, because the
            // closures below capture the lists of this call.
            List<UISliders> sliders = GetCurrentSectionUISliders(3);
            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(3);

            UITMPTextGUIs formulaHeatProduceField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
            UITMPTextGUIs resultField = uiTextFields[2];
            UISliders voltageSlider = sliders[0];
            UISliders resistanceSlider = sliders[1];
            UISliders timeSlider = sliders[2];


            formulaHeatProduceField.SetTexts($"H = (V²/R)t");


            // The resistance slider's minimum of 1 keeps V²/R from dividing by zero.
            voltageSlider.SetSliderMinMaxValueNumType(1, 10, false);
            voltageSlider.SetSliderTexts($"†fv‡ëR", $" V");

            resistanceSlider.SetSliderMinMaxValueNumType(1, 10, false);
            resistanceSlider.SetSliderTexts($"†iva", $" Ω");

            timeSlider.SetSliderMinMaxValueNumType(1, 10, false);
            timeSlider.SetSliderTexts($"mgq", $" s");

            float voltage = GetSliderValue(voltageSlider);
            float resistanceVal = GetSliderValue(resistanceSlider);
            float timeVal = GetSliderValue(timeSlider);
            float Rtotal = 0;

            sec4HeatProducedbyElectricCurrentController.GraphController.SetGraphTexts(null, "H", null, "V²", null);

            void SliderValueChanged(float t)
            {
                voltage = GetSliderValue(voltageSlider);

                // Maps voltage 1 to 10 onto 0 to 1 for the line renderer, so V = 10 gives 1.
                sec4HeatProducedbyElectricCurrentController.MultiplePointsLineRenderar.SetProgress(Mathf.InverseLerp(1, 10, voltage));

                voltageSlider.SetSliderTexts("†fv‡ëR", $"  {voltage:F2} V");


                sec4HeatProducedbyElectricCurrentController.GraphController.SetGraphTexts("H vs V²", "H", null, "V²", null);
                sec4HeatProducedbyElectricCurrentController.SetPoints(false);

                Calculation();
            }

            void ResistanceValueChanged(float t)
            {
                resistanceVal = GetSliderValue(resistanceSlider);
                resistanceSlider.SetSliderTexts("†iva", $"   {resistanceVal:F2} Ω");

                sec4HeatProducedbyElectricCurrentController.MultiplePointsLineRenderar.SetProgress(Mathf.InverseLerp(1, 10, resistanceVal));

                sec4HeatProducedbyElectricCurrentController.GraphController.SetGraphTexts("H vs R", "H", null, "R", null);
                Calculation();
                sec4HeatProducedbyElectricCurrentController.SetPoints(true);
            }

            void TimeValueChanged(float t)
            {

                timeVal = GetSliderValue(timeSlider);
                sec4HeatProducedbyElectricCurrentController.MultiplePointsLineRenderar.SetProgress(Mathf.InverseLerp(1, 10, timeVal));
                timeSlider.SetSliderTexts("mgq", $"   {timeVal:F2} s");
                sec4HeatProducedbyElectricCurrentController.GraphController.SetGraphTexts("H vs T", "H", null, "T", null);
                Calculation();
                sec4HeatProducedbyElectricCurrentController.SetPoints(true);


            }

            // Rtotal holds the heat here. For example, V = 4, R = 2, t = 3 gives (16 / 2) × 3 = 24
            // J.
            void Calculation()
            {
                Rtotal = (voltage * voltage / resistanceVal) * timeVal;

                formulaHeatProduceField.SetTexts($"H = (V²/R)t");
                calculationField.SetTexts($"H = ({voltage:F2}²/{resistanceVal:F2}) * {timeVal:F2}");

                resultField.SetTexts($"H= {Rtotal:F2} J(Joules)");
            }

            voltageSlider.GetSlider().onValueChanged.AddListener(SliderValueChanged);
            resistanceSlider.GetSlider().onValueChanged.AddListener(ResistanceValueChanged);
            timeSlider.GetSlider().onValueChanged.AddListener(TimeValueChanged);
        }
    }

    /// <summary>
    /// Safety fuse: one current slider from 0.1 to 15 mA drives the controller's electric flow
    /// effects, and a button starts and stops the current.
    /// </summary>
    private void ConfigSection5()
    {
        sec5SafetyFuseController = contentSections[currentSectionIndex].GetComponent<Sec5SafetyFuseController>();

        SetPanelsOff();



        List<UISliders> sliders = GetCurrentSectionUISliders(1);

        List<UIButtons> buttons = GetCurrentSectionUIButtons(1);
        UIButtons startCurrentButton = buttons[0];

        UISliders currentSlider = sliders[0];

        string sliderText = "Zwor gvÎv";

        currentSlider.SetSliderMinMaxValueNumType(0.1f, 15, false);
        currentSlider.SetSliderTexts(sliderText, $"mA");

        // The value is set before the listener is added, so this assignment does not run the
        // listener.
        currentSlider.GetSlider().value = 0.1f;
        float currentAmpere = GetSliderValue(currentSlider);
        startCurrentButton.SetButtonText("Start Current");

        // Every change, including values of 10 and above, is passed to the controller; from 10
        // upward the button label also returns to "Start Current".
        currentSlider.GetSlider().onValueChanged.AddListener((float a) =>
        {
            currentAmpere = GetSliderValue(currentSlider);
            currentSlider.SetSliderTexts(sliderText, $"  {currentAmpere:F2} mA");
            sec5SafetyFuseController.SetElectricFlowEffects(currentAmpere);

            if (currentAmpere >= 10)
            {
                startCurrentButton.SetButtonText("Start Current");
            }
        });
        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            // When StartStopCurrent returns true the current is running, so the label becomes
            // "Stop Current" and the slider is made interactable.
            if (!sec5SafetyFuseController.StartStopCurrent())
            {
                startCurrentButton.SetButtonText("Start Current");
            }
            else
            {
                startCurrentButton.SetButtonText("Stop Current");
                currentSlider.GetSlider().interactable=true;
            }
        });


        subButtons[0].onClick.AddListener(() =>
        {
            
            SetDefinition(sec5SafetyFuseController.definition);
        });

    }

    private void ConfigSection6()
    {

    }

    /// <summary>
    /// Drift velocity: Vd = μ(V/L) with μ = 0.0032. Voltage and length sliders (1 to 10) update the
    /// text, and sub button 0 shows the definition.
    /// </summary>
    private void ConfigSection7()
    {
        sec7DriftVelocityController = contentSections[currentSectionIndex].GetComponent<Sec7DriftVelocityController>();

        SetPanelsOff();


        List<UISliders> sliders = GetCurrentSectionUISliders(2);
        List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(3);

        // The first section button gets the "Start" label, but no click listener is added to it
        // here.
        UIButtons startCurrentButton = GetCurrentSectionUIButtons(1)[0];

        UITMPTextGUIs formulaheatValueField = uiTextFields[0];
        UITMPTextGUIs calculationField = uiTextFields[1];
        UITMPTextGUIs resultField = uiTextFields[2];

        UISliders voltageSlider = sliders[0];
        UISliders lengthSlider = sliders[1];  // Wire length slider 

        startCurrentButton.SetButtonText("Start");

        formulaheatValueField.SetTexts("Vd\u200B=μ(V/L)");

        voltageSlider.SetSliderMinMaxValueNumType(1, 10, false);
        voltageSlider.SetSliderTexts("†fv‡ëR", $"V");

        lengthSlider.SetSliderMinMaxValueNumType(1, 10, false);
        lengthSlider.SetSliderTexts("ˆ`N¨©", $"m");


        float voltageVal = GetSliderValue(voltageSlider);
        float lengthVal = GetSliderValue(lengthSlider);
        // Because μ is small, the text uses four decimals: V = 5, L = 2 gives 0.0032 × 2.5 =
        // 0.0080 m/s, and V = 1, L = 10 shows as 0.0003.
        float u = 0.0032f;
        float Rtotal = 0;

        void SliderValueChanged(float _)
        {
            voltageVal = GetSliderValue(voltageSlider);
            voltageSlider.SetSliderTexts("†fv‡ëR", $"  {voltageVal:F2} V");
            UpdateDisplay();
        }

        void LengthValueChanged(float _)
        {
            lengthVal = GetSliderValue(lengthSlider);
            lengthSlider.SetSliderTexts("ˆ`N¨©", $"  {lengthVal:F2} m");
            UpdateDisplay();
        }

        // The length slider's minimum of 1 keeps V/L finite; Rtotal holds the velocity here, not a
        // resistance.
        void UpdateDisplay()
        {

            Rtotal = u * (voltageVal / lengthVal);

            formulaheatValueField.SetTexts("Vd\u200B=μ(V/L)");
            calculationField.SetTexts($"Vd\u200B = {u:F4}(m²/V.s) * ({voltageVal:F2} (v) / {lengthVal:F2}(m))");
            resultField.SetTexts($"Vd\u200B = {Rtotal:F4} m/s");
        }

        voltageSlider.GetSlider().onValueChanged.AddListener(SliderValueChanged);
        lengthSlider.GetSlider().onValueChanged.AddListener(LengthValueChanged);


        ////Sub buttons
        //0 index subbutton
        subButtons[0].onClick.AddListener(() =>
        {

            SetDefinition(sec7DriftVelocityController.definition);
        });
    }

    /// <summary>
    /// Ohm's law: I = V/R with resistance from 10 to 1000 Ω and voltage from 0.1 to 20 V, shown in
    /// milliamperes. For example, V = 5 and R = 100 gives 0.05 A, shown as 50.00 mA.
    /// </summary>
    private void ConfigSection8()
    {
        sec8OhmsLawController = contentSections[currentSectionIndex].GetComponent<Sec8OhmsLawController>();

        SetPanelsOff();

        List<UISliders> sliders = GetCurrentSectionUISliders(2);
        // Four fields are requested, but only the first three are used.
        List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(4);

        UITMPTextGUIs formulaheatValueField = uiTextFields[0];
        UITMPTextGUIs calculationField = uiTextFields[1];
        UITMPTextGUIs resultField = uiTextFields[2];

        UISliders resistivitySlider = sliders[0];
        UISliders voltageSlider = sliders[1];        // Voltage Value slider

        formulaheatValueField.SetTexts("I=V/R");

        // === Resistance Slider ===
        resistivitySlider.SetSliderMinMaxValueNumType(10f, 1000f, false);
        resistivitySlider.SetSliderTexts("†iva", $"Ω");

        // === Voltage Slider ===
        voltageSlider.SetSliderMinMaxValueNumType(0.1f, 20f, false);
        voltageSlider.SetSliderTexts("†fv‡ëR", $"V)");


        float resistivityVal = GetSliderValue(resistivitySlider);
        float voltageVal = GetSliderValue(voltageSlider);
        float Itotal = 0;
        void SliderValueChanged(float _)
        {
            resistivityVal = GetSliderValue(resistivitySlider);
            sec8OhmsLawController.SetResistivity(resistivityVal);
            resistivitySlider.SetSliderTexts("†iva", $"  {resistivityVal:F2} Ω");
            UpdateDisplay();
        }

        void VoltageValueChanged(float _)
        {
            voltageVal = GetSliderValue(voltageSlider);

            // The controller receives voltage normalized to 0 to 1 over 0.1 to 20 V (10.05 V gives
            // 0.5), while the text uses the raw volts.
            sec8OhmsLawController.SetVoltage(Mathf.InverseLerp(0.1f, 20, voltageVal));

            voltageSlider.SetSliderTexts("†fv‡ëR", $"   {voltageVal:F2} V");
            UpdateDisplay();
        }

        void UpdateDisplay()
        {
            Itotal = voltageVal / resistivityVal;
            formulaheatValueField.SetTexts($"I=V/R");
            calculationField.SetTexts($"I = {voltageVal:F2} / {resistivityVal:F2}");
            // Ranges from 0.1 / 1000 = 0.0001 A (0.10 mA) up to 20 / 10 = 2 A (2000.00 mA).
            float convert = Itotal * 1000;
            resultField.SetTexts($"I= {convert:F2} mA(Amp)");

        }

        resistivitySlider.GetSlider().onValueChanged.AddListener(SliderValueChanged);
        voltageSlider.GetSlider().onValueChanged.AddListener(VoltageValueChanged);


        //0 index subbutton
        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec8OhmsLawController.definition);
        });
    }

    /// <summary>
    /// Same resistance model as ConfigSection1 (R = ρL/A, times 1 + αT with α = 0.01 when heating
    /// is on). Here sub button 1 enables the temperature slider, and sub buttons 2 to 5 show
    /// further definitions, so six sub buttons are needed.
    /// </summary>
    private void ConfigSection9()
    {
        sec9ResistanceandConductivityController = contentSections[currentSectionIndex].GetComponent<Sec9ResistanceandConductivityController>();

        List<UISliders> sliders = GetCurrentSectionUISliders(4);
        // Four fields are requested, but only indices 0 to 2 are written.
        List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(4);

        UITMPTextGUIs formulaHeatProduceField = uiTextFields[0];
        UITMPTextGUIs calculationField = uiTextFields[1];
        UITMPTextGUIs resultField = uiTextFields[2];

        UISliders resistivitySlider = sliders[0];
        UISliders lenghtSlider = sliders[1];
        UISliders areaSlider = sliders[2];
        UISliders heatSlider = sliders[3];



        formulaHeatProduceField.SetTexts("R=ρ(L/A)");

        resistivitySlider.SetSliderMinMaxValueNumType(2, 10, false);
        resistivitySlider.SetSliderTexts("Av‡cwÿK †iva", $"Ωcm");

        lenghtSlider.SetSliderMinMaxValueNumType(0.1f, 1, false);
        lenghtSlider.SetSliderTexts("ˆ`N¨©", "cm)");

        areaSlider.SetSliderMinMaxValueNumType(0.2f, 1, false);
        areaSlider.SetSliderTexts("†ÿÎdj", $" cm²");

        heatSlider.SetSliderMinMaxValueNumType(0, 100, false);
        heatSlider.SetSliderTexts("ZvcgvÎv", $" °C");
        heatSlider.GetSlider().interactable = false;

        float resistivityVal = GetSliderValue(resistivitySlider);
        float lengthVal = GetSliderValue(lenghtSlider);
        float areaVal = GetSliderValue(areaSlider);
        // The starting temperature is used by the heated formula until UpdateHeat reads the
        // slider.
        float heatVal = GetSliderValue(heatSlider);

        float Rbase = resistivityVal * lengthVal / areaVal;
        float Rtotal = 0;

        float alpha = 0.01f;

        sec9ResistanceandConductivityController.SetHeatsourceActive(false);

        void ResistivityValueChanged(float _)
        {
            resistivityVal = GetSliderValue(resistivitySlider);
            sec9ResistanceandConductivityController.SetResistivity(resistivityVal);
            resistivitySlider.SetSliderTexts("Av‡cwÿK †iva", $"  {resistivityVal:F2} Ωcm(ρ)");
            UpdateResistance();
        }

        void LengthValueChanged(float _)
        {
            lengthVal = GetSliderValue(lenghtSlider);
            sec9ResistanceandConductivityController.SetCableLength(lengthVal);
            lenghtSlider.SetSliderTexts("ˆ`N¨©", $"   {lengthVal:F2} cm(L)");
            UpdateResistance();
        }

        void AreaValueChanged(float _)
        {
            areaVal = GetSliderValue(areaSlider);
            sec9ResistanceandConductivityController.SetCableArea(areaVal);
            areaSlider.SetSliderTexts("†ÿÎdj", $"   {areaVal:F2} cm²(A)");
            UpdateResistance();
        }

        // The ternary applies the temperature factor only while the controller reports heating on;
        // with ρ = 4, L = 1, A = 0.5 and T = 20, that is 8 × 1.2 = 9.6.
        void UpdateResistance()
        {
            Rbase = resistivityVal * lengthVal / areaVal;

            Rtotal = sec9ResistanceandConductivityController.IsHeatActive()
                ? Rbase * (1 + alpha * heatVal)
                : Rbase;
            formulaHeatProduceField.SetTexts("R=ρ(L/A)");
            calculationField.SetTexts($"R = {resistivityVal:F2} ({lengthVal:F2}/{areaVal:F2})");
            resultField.SetTexts($"R= {Rtotal:F2} Ω(ohms)");
        }

        resistivitySlider.GetSlider().onValueChanged.AddListener(ResistivityValueChanged);
        lenghtSlider.GetSlider().onValueChanged.AddListener(LengthValueChanged);
        areaSlider.GetSlider().onValueChanged.AddListener(AreaValueChanged);

        /////Sub Buttons///////////
        // Resistance (heating off)
        subButtons[0].onClick.AddListener(() =>
        {
            sec9ResistanceandConductivityController.SetHeatsourceActive(false);
            SetDefinition(sec9ResistanceandConductivityController.resistanceDef);
            heatSlider.GetSlider().interactable = false;

        });

        // Heat resistance
        subButtons[1].onClick.AddListener(() =>
        {
            // Turns heating on and shows R at the last temperature right away, as sub button 2
            // does in ConfigSection1.
            sec9ResistanceandConductivityController.SetHeatsourceActive(true);
            heatSlider.GetSlider().interactable = true;

            void UpdateHeat(float _)
            {
                heatVal = GetSliderValue(heatSlider);
                heatSlider.SetSliderTexts("ZvcgvÎv", $" {heatVal:F2} °C");
                Rtotal = Rbase * (1 + alpha * heatVal); // heat factor
                resultField.SetTexts($"R= {Rtotal:F2} Ω(ohms)");
                sec9ResistanceandConductivityController.SetTemperature(heatVal);
            }

            // Clearing first keeps a single UpdateHeat listener when this sub button is clicked
            // again.
            heatSlider.GetSlider().onValueChanged.RemoveAllListeners();
            heatSlider.GetSlider().onValueChanged.AddListener(UpdateHeat);

            Rtotal = Rbase * (1 + alpha * heatVal);
            resultField.SetTexts($"R= {Rtotal:F2} Ω(ohms)");
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetDefinition(sec9ResistanceandConductivityController.ohmDef);

        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetDefinition(sec9ResistanceandConductivityController.simenseDef);

        });

        subButtons[4].onClick.AddListener(() =>
        {
            SetDefinition(sec9ResistanceandConductivityController.resistivityDef);

        });

        subButtons[5].onClick.AddListener(() =>
        {
            SetDefinition(sec9ResistanceandConductivityController.conductanceDef);

        });
    }


    /// <summary>
    /// Combination of resistors: three sub-panels, each with add and remove buttons, keep resistor
    /// values in lists and show their formula in LaTeX notation. The four lists are created once
    /// per call of this method and captured by the closures, so entered values survive switching
    /// between sub buttons.
    /// </summary>
    private void ConfigSection10()
    {
        sec10CombinationofResistorsController = contentSections[currentSectionIndex].GetComponent<Sec10CombinationofResistorsController>();


        List<decimal> seriesResistorValues = new List<decimal>();
        List<decimal> parallelResistorValues = new List<decimal>();
        List<decimal> combinedSeriesResistorValues = new List<decimal>();
        List<decimal> combinedParallelResistorValues = new List<decimal>();
        //////Sub Buttons
        subButtons[0].onClick.AddListener(() =>
        {
            // Sub button 0 hides every sub panel and blanks the formula, calculation and result
            // fields.
            SetPanelsOff();
            SetDefinition(sec10CombinationofResistorsController.definition);


            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(4);

            UITMPTextGUIs formulaField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
            UITMPTextGUIs resultField = uiTextFields[2];

            formulaField.SetTexts("");
            calculationField.SetTexts("");
            resultField.SetTexts("");

        });

        // Each mode sub button hides all panels first, then shows its own panel, so only one panel
        // is visible at a time.
        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[0].gameObject.SetActive(true);
            SetDefinition(sec10CombinationofResistorsController.defSeriesResistor);
            ParallelResistorConnections();
        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec10CombinationofResistorsController.defParallelResistor);
            subPanels[1].gameObject.SetActive(true);
            SeriesResistorConnections();
        });

        subButtons[3].onClick.AddListener(() =>
        {
            SetPanelsOff();
            SetDefinition(sec10CombinationofResistorsController.defEquivalantResistance);
            subPanels[2].gameObject.SetActive(true);
            CombinedSeriesParallelResistorConnections();
        });

       
        // Panel 0's view: values in parallelResistorValues are added as a plain sum, shown as R_s,
        // with the circuit count kept by the controller's SeriesConnectionsOfResistors.
        void ParallelResistorConnections()
        {
            List<UIInputFields> inputFields = GetCurrentSectionUIInputFields(1);
            List<UIButtons> buttons = GetCurrentSectionUIButtons(2);
            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(3);

            UIInputFields addFarad = inputFields[0];
            UIButtons addButton = buttons[0];
            UIButtons discardButton = buttons[1];

            UITMPTextGUIs formulaField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
            UITMPTextGUIs resultField = uiTextFields[2];
            float numberOfCapacitors;

            addFarad.SetTitle("Add Resistance");

            addButton.SetButtonText("Add");
            discardButton.SetButtonText("Remove");

            // Each click of sub button 1 adds another listener to these buttons, because the
            // sub-panel controls are fetched again on every click.
            addButton.GetButton().onClick.AddListener(() =>
            { 
                string newValueStr = addFarad.GetInputField().text;
                // An empty field counts as 0. Convert.ToDecimal uses the current culture and
                // throws FormatException for text it cannot parse, before the circuit changes.
                decimal newValue = string.IsNullOrEmpty(newValueStr) ? 0m : Convert.ToDecimal(newValueStr);

                // The controller is asked to add one resistor and returns its resulting count,
                // which is compared with the list below.
                numberOfCapacitors = sec10CombinationofResistorsController.SeriesConnectionsOfResistors.AddDiscardCapacitors(1);

                parallelResistorValues.Add(newValue);
                // Keeps the list in step with the controller: if the controller's count did not
                // grow to match (for example, because it is at its limit), the value just added is
                // removed and the text is not redrawn.
                if (parallelResistorValues.Count != numberOfCapacitors)
                {
                    parallelResistorValues.RemoveAt(parallelResistorValues.Count - 1);
                }
                else
                {
                    UpdateSeries(parallelResistorValues.ToArray());
                }
               
               
            });


            discardButton.GetButton().onClick.AddListener(() =>
            {

                // The controller is asked to remove one even when the list is already empty; the
                // list is trimmed only when it has entries, and the text is always redrawn.
                numberOfCapacitors = sec10CombinationofResistorsController.SeriesConnectionsOfResistors.AddDiscardCapacitors(-1);
                if (parallelResistorValues.Count > 0)
                {
                    parallelResistorValues.RemoveAt(parallelResistorValues.Count - 1);
                }
                UpdateSeries(parallelResistorValues.ToArray());
            });

            // Builds the formula R_1 + R_2 + … and the substituted values in LaTeX, then the sum.
            // For example, 2 and 3.5 give "2.000 + 3.500" and R_s = 5.500. An empty array shows 0
            // in every field.
            void UpdateSeries(decimal[] values)
            {
                if (values.Length == 0)
                {
                    formulaField.SetTexts("R_{s} = 0");
                    calculationField.SetTexts("");
                    resultField.SetTexts("R_{s} = 0\\,\\Omega");
                    return;
                }

                string formula = "R_{s} = ";
                string calculation = "R_{s} = ";

                decimal sum = 0m;

                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        formula += " + ";
                        calculation += " + ";
                    }

                    formula += $"R_{{{i + 1}}}";

                    decimal value = values[i];
                    // A zero or negative entry is displayed as "0", while only exact zeros are
                    // left out of the sum below.
                    calculation += (value > 0 ? $"{value.ToString("F3")}" : "0");

                    if (value != 0)
                        sum += value;
                }

                formulaField.SetTexts(formula);
                // ToString("F3") follows the current culture, so the decimal separator may be a
                // comma.
                calculationField.SetTexts(calculation + $"\r\n\r\n            R_{{s}} = {sum.ToString("F3")}\\,\\Omega");
                resultField.SetTexts($"R_{{s}} = {sum.ToString("F3")}\\,\\Omega");

            }

            UpdateSeries(parallelResistorValues.ToArray());
        }

        // Panel 1's view: values in seriesResistorValues are combined as reciprocals, shown as
        // 1/R_p, with the count kept by the controller's ParallelConnectionsOfResistors; add and
        // remove follow the same keep-in-step rule as the panel above.
        void SeriesResistorConnections()
        {
            List<UIButtons> buttons = GetCurrentSectionUIButtons(2);
            List<UIInputFields> inputFields = GetCurrentSectionUIInputFields(1);
            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(3);

            UIButtons addButton = buttons[0];
            UIButtons discardButton = buttons[1];

            UIInputFields addFarad = inputFields[0];
            UITMPTextGUIs formulaField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
            UITMPTextGUIs resultField = uiTextFields[2];
            float numberOfCapacitors;

            addFarad.SetTitle("Add Resistor");

            addButton.SetButtonText("Add");
            discardButton.SetButtonText("Remove");

            addButton.GetButton().onClick.AddListener(() =>
            {
                string newValueStr = addFarad.GetInputField().text;
                decimal newValue = string.IsNullOrEmpty(newValueStr) ? 0m : Convert.ToDecimal(newValueStr);
                numberOfCapacitors = sec10CombinationofResistorsController.ParallelConnectionsOfResistors.AddDiscardCapacitors(1);

                seriesResistorValues.Add(newValue);
                if (seriesResistorValues.Count != numberOfCapacitors)
                {
                    seriesResistorValues.RemoveAt(seriesResistorValues.Count - 1);
                }
                else
                {
                    UpdateSeries(seriesResistorValues.ToArray());
                }
            });

            discardButton.GetButton().onClick.AddListener(() =>
            {
                numberOfCapacitors = sec10CombinationofResistorsController.ParallelConnectionsOfResistors.AddDiscardCapacitors(-1);

                if (seriesResistorValues.Count > 0)
                {
                    seriesResistorValues.RemoveAt(seriesResistorValues.Count - 1);
                }
                UpdateSeries(seriesResistorValues.ToArray());
            });

            // For 2 and 2 the reciprocal sum is 0.5 + 0.5 = 1 and R_p = 1.000. A zero entry is
            // shown as 1/0 but skipped, so a list of only zeros leaves the reciprocal sum at 0 and
            // R_p at 0.000.
            void UpdateSeries(decimal[] values)
            {
                if (values.Length == 0)
                {
                    formulaField.SetTexts("\\frac{1}{R_{p}} = 0");
                    calculationField.SetTexts("");
                    resultField.SetTexts("R_{s} = 0\\,\\Omega");
                    return;
                }

                string formula = "\\frac{1}{R_{p}} = ";
                string calculation = "\\frac{1}{R_{p}} = ";
                decimal sumReciprocal = 0m;

                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        formula += " + ";
                        calculation += " + ";
                    }

                    formula += $"\\frac{{1}}{{R_{{{i + 1}}}}}";

                    decimal value = values[i];
                    calculation += (value > 0 ? $"\\frac{{1}}{{{value.ToString("F3")}}}" : "\\frac{1}{0}");

                    // Decimal division keeps 28 to 29 significant digits, so 1/3 adds 0.3333…
                    // rather than an exact third; the F3 text rounds this away.
                    if (value != 0)
                        sumReciprocal += 1 / value;
                }

                decimal sum = 0m;
                // Only a positive reciprocal sum is inverted; otherwise R_p stays 0, which also
                // avoids dividing by zero.
                if (sumReciprocal > 0)
                    sum = 1 / sumReciprocal;

                formulaField.SetTexts(formula);
                calculationField.SetTexts(calculation + $"\r\n\r\n                \\frac{{1}}{{R_{{p}}}} = {sumReciprocal.ToString("F3")}\r\n\r\n                R_{{p}} = {sum.ToString("F3")}\\,\\Omega");
                resultField.SetTexts($"R_{{p}} = {sum.ToString("F3")}\\,\\Omega");
            }

            UpdateSeries(seriesResistorValues.ToArray());
        }


        // Panel 2's view: up to three series and three parallel resistors, with R_eq = ΣR_series +
        // 1/Σ(1/R_parallel). For example, series 2 and 3 with parallel 6 and 3 gives 5 + 1/(1/6 +
        // 1/3) = 5 + 2 = 7. Unlike the other panels, the local list changes whether or not the
        // controller's count matches.
        void CombinedSeriesParallelResistorConnections()
        {
            List<UIButtons> buttons = GetCurrentSectionUIButtons(4);
            List<UIInputFields> inputFields = GetCurrentSectionUIInputFields(1);
            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(3);

            UIButtons addSeriesButton = buttons[0];
            UIButtons addParallelButton = buttons[1];
            UIButtons removeSeriesButton = buttons[2];
            UIButtons removeParallelButton = buttons[3];

            UIInputFields addFarad = inputFields[0];
            UITMPTextGUIs formulaField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
            UITMPTextGUIs resultField = uiTextFields[2];

            float numberOfCapacitorsSeries;
            float numberOfCapacitorsParallel;

            addFarad.SetTitle("Add Resistance");
            addSeriesButton.SetButtonText("Add Series");
            addParallelButton.SetButtonText("Add Parallel");
            removeSeriesButton.SetButtonText("Remove Series");
            removeParallelButton.SetButtonText("Remove Parallel");

            numberOfCapacitorsSeries = combinedSeriesResistorValues.Count;
            numberOfCapacitorsParallel = combinedParallelResistorValues.Count;

            decimal currentEquivalent = 0m;
            // These aliases point at the lists captured by ConfigSection10, so values added here
            // stay when the panel is reopened.
            List<decimal> seriesCaps = combinedSeriesResistorValues;
            List<decimal> parallelCaps = combinedParallelResistorValues;




            addSeriesButton.GetButton().onClick.AddListener(() =>
            {
                // The limit of three is checked locally before the controller is asked to add, so
                // a fourth click changes nothing.
                if (seriesCaps.Count >= 3)
                    return;
                string newValueStr = addFarad.GetInputField().text;
                decimal newValue = string.IsNullOrEmpty(newValueStr) ? 0m : Convert.ToDecimal(newValueStr);
                numberOfCapacitorsSeries = sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(1, true);
                seriesCaps.Add(newValue);
                UpdateSeries();
            });
            removeSeriesButton.GetButton().onClick.AddListener(() =>
            {
                // Removing from an empty list returns before the controller is called.
                if (seriesCaps.Count <= 0) return;
                numberOfCapacitorsSeries = sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(-1, true);
                seriesCaps.RemoveAt(seriesCaps.Count - 1);
                UpdateSeries();
            });

            addParallelButton.GetButton().onClick.AddListener(() =>
            {
                if (parallelCaps.Count >= 3)
                    return;
                string newValueStr = addFarad.GetInputField().text;
                decimal newValue = string.IsNullOrEmpty(newValueStr) ? 0m : Convert.ToDecimal(newValueStr);
                numberOfCapacitorsParallel = sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(1, false);
                parallelCaps.Add(newValue);
                UpdateSeries();
            });
            removeParallelButton.GetButton().onClick.AddListener(() =>
            {
                if (parallelCaps.Count <= 0) return;
                numberOfCapacitorsParallel = sec10CombinationofResistorsController.ParallelSeriesCombinationResistorController.AddDiscardCapacitors(-1, false);
                parallelCaps.RemoveAt(parallelCaps.Count - 1);
                UpdateSeries();
            });

            // Draws the current state immediately; C# allows calling a local function before its
            // declaration in the same block.
            UpdateSeries();

            // Computes the totals first, then builds the text in blocks: series sum, then parallel
            // reciprocals, then a final line choosing R_s + R_p, R_s or R_p by which lists have
            // entries.
            void UpdateSeries()
            {
                if (seriesCaps.Count == 0 && parallelCaps.Count == 0)
                {
                    formulaField.SetTexts("R_{eq} = 0");
                    calculationField.SetTexts("");
                    resultField.SetTexts("R_{eq} = 0\\,\\Omega");
                    currentEquivalent = 0m;
                    return;
                }

                decimal sumSeries = 0m;
                for (int i = 0; i < seriesCaps.Count; i++)
                {
                    if (seriesCaps[i] != 0)
                        sumSeries += seriesCaps[i];
                }

                decimal parallelReciprocal = 0m;
                for (int i = 0; i < parallelCaps.Count; i++)
                {
                    if (parallelCaps[i] != 0)
                        parallelReciprocal += 1 / parallelCaps[i];
                }

                decimal parallelCapacitance = 0m;
                // With no usable parallel values the parallel part counts as 0, so series-only
                // input gives R_eq = R_s.
                if (parallelReciprocal > 0)
                    parallelCapacitance = 1 / parallelReciprocal;

                decimal combinedTotal = sumSeries + parallelCapacitance;
                currentEquivalent = combinedTotal;

                string formulaStr = "";
                string calcStr = "";

                if (seriesCaps.Count > 0)
                {
                    string seriesFormula = "";
                    string seriesCalc = "";

                    for (int i = 0; i < seriesCaps.Count; i++)
                    {
                        if (i > 0) { seriesFormula += " + "; seriesCalc += " + "; }
                        seriesFormula += $"R_{{{i + 1}}}";
                        seriesCalc += $"{seriesCaps[i].ToString("F3")}";
                    }

                    formulaStr += "R_{s} = " + seriesFormula;
                    calcStr += "R_{s} = " + seriesCalc + $" = {sumSeries.ToString("F3")}\\,\\Omega";
                }

                if (parallelCaps.Count > 0)
                {
                    string parallelFormula = "";
                    string parallelCalc = "";

                    for (int i = 0; i < parallelCaps.Count; i++)
                    {
                        if (i > 0) { parallelFormula += " + "; parallelCalc += " + "; }
                        parallelFormula += $"\\frac{{1}}{{R_{{{i + 1}}}}}";
                        parallelCalc += (parallelCaps[i] > 0 ? $"\\frac{{1}}{{{parallelCaps[i].ToString("F3")}}}" : "\\frac{1}{0}");
                    }

                    // The blank lines separate the parallel block from a series block that came
                    // before it.
                    if (!string.IsNullOrEmpty(formulaStr)) formulaStr += "\n\n";
                    if (!string.IsNullOrEmpty(calcStr)) calcStr += "\n\n";

                    formulaStr += "\\frac{1}{R_{p}} = " + parallelFormula;
                    calcStr += "\\frac{1}{R_{p}} = " + parallelCalc;
                    calcStr += $"\\nR_{{p}} = {parallelCapacitance.ToString("F3")}\\,\\Omega";
                }

                if (!string.IsNullOrEmpty(formulaStr)) formulaStr += "\n\n";

                if (seriesCaps.Count > 0 && parallelCaps.Count > 0)
                    formulaStr += "R_{eq} = R_{s} + R_{p}";
                else if (seriesCaps.Count > 0)
                    formulaStr += "R_{eq} = R_{s}";
                else if (parallelCaps.Count > 0)
                    formulaStr += "R_{eq} = R_{p}";

                formulaField.SetTexts(formulaStr);
                calculationField.SetTexts(calcStr);
                resultField.SetTexts($"R_{{eq}} = {combinedTotal.ToString("F3")}\\,\\Omega");
            }
        }

    }

    /// <summary>
    /// Kirchhoff's laws: sub button 1 shows the current law with fixed text on panel 0, and sub
    /// button 2 shows the voltage law on panel 1 with a loop-direction dropdown that flips the
    /// signs in the calculation text.
    /// </summary>
    private void ConfigSection11()
    {
        sec11KirchhoffsLawsController = contentSections[currentSectionIndex].GetComponent<Sec11KirchhoffsLawsController>();

        subButtons[0].onClick.AddListener(() =>
        {
      

            SetDefinition(sec11KirchhoffsLawsController.definition);

        });

        subButtons[1].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[0].gameObject.SetActive(true);
            SetDefinition(sec11KirchhoffsLawsController.firstLawKCL);



            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(4);
            UITMPTextGUIs formulaField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
             UITMPTextGUIs resultField = uiTextFields[2];
            

            // The text uses TextMeshPro <sub> rich-text tags for the subscripts.
            formulaField.SetTexts("I<sub>1</sub>+I<sub>2</sub>+I<sub>3</sub>-I<sub>4</sub>-I<sub>5</sub> =0");
            calculationField.SetTexts("Or, \n I<sub>1</sub>+I<sub>2</sub>+I<sub>3</sub>=I<sub>4</sub>+I<sub>5</sub>");

        });

        subButtons[2].onClick.AddListener(() =>
        {
            SetPanelsOff();
            subPanels[1].gameObject.SetActive(true);
            SetDefinition(sec11KirchhoffsLawsController.secondLawKVL);



            List<UITMPTextGUIs> uiTextFields = GetCurrentSectionInfoUITextFields(4);
           
            List<UIDropdowns> dropdowns = GetCurrentSectionUIDropdowns(1);



            UITMPTextGUIs formulaField = uiTextFields[0];
            UITMPTextGUIs calculationField = uiTextFields[1];
            UITMPTextGUIs resultField = uiTextFields[2];

            UIDropdowns loopDirection = dropdowns[0];

            


            formulaField.SetTexts("ΣE+ΣIR=0");
            calculationField.SetTexts("Or, \n E+IR<sub>1</sub>+IR<sub>2</sub>+IR<sub>3</sub>");


            List<string> optionsLoopDirection = new List<string>();
            optionsLoopDirection.Clear();
            optionsLoopDirection.Add("Anti-Clockwise");
            optionsLoopDirection.Add("Clockwise");

            // ClearOptions puts the value back to 0, while the wires keep the direction last
            // picked, so the dropdown is given that direction back without turning them.
            int shownDirection = loopDirection.GetTMP_Dropdown().value;
            loopDirection.GetTMP_Dropdown().ClearOptions();
            loopDirection.GetTMP_Dropdown().AddOptions(optionsLoopDirection);
            loopDirection.GetTMP_Dropdown().SetValueWithoutNotify(shownDirection);

            // The listener reads the dropdown's value instead of its argument. Option 0
            // (Anti-Clockwise) gives "-E+IR₁+IR₂+IR₃" and option 1 gives "+E-IR₁-IR₂-IR₃"; the
            // result line is the same for both. SetElectricityDir is called on every change
            // without the chosen value.
            loopDirection.GetTMP_Dropdown().onValueChanged.AddListener((int _) =>
            {
                sec11KirchhoffsLawsController.SetElectricityDir();
                string firstSignVariable = "";
                string secondSignVariable = "";
                if (loopDirection.GetTMP_Dropdown().value == 0)
                {
                    firstSignVariable = "-";
                    secondSignVariable = "+";
                }
                else
                {
                    firstSignVariable = "+";
                    secondSignVariable = "-";
                }
                calculationField.SetTexts("Or, \n " + firstSignVariable + "E" + secondSignVariable + "IR<sub>1</sub>" + secondSignVariable + "IR<sub>2</sub>" + secondSignVariable + "IR<sub>3</sub>");
                resultField.SetTexts("Or, \n E = IR<sub>1</sub>+IR<sub>2</sub>+IR<sub>3</sub>");
            });
                

        });


    }

    /// <summary>
    /// Wheatstone bridge: four resistor sliders (1 to 100 Ω) set P, Q, R and S; each change
    /// recomputes the galvanometer current from the two branch midpoint voltages and animates the
    /// needle. The balance button eases R to P·S/Q over 1.5 seconds.
    /// </summary>
    private void ConfigSection12()
    {
        sec12WheatstoneBridgeController = contentSections[currentSectionIndex].GetComponent<Sec12WheatstoneBridgeController>();

        List<UISliders> sliders = GetCurrentSectionUISliders(4);
        List<UIButtons> buttons = GetCurrentSectionUIButtons(2);

        UIButtons startCurrentButton = buttons[0];
        UIButtons balanceBridgeButton = buttons[1];

        UISliders resistorPSlider = sliders[0];
        UISliders resistorQSlider = sliders[1];
        UISliders resistorRSlider = sliders[2];
        UISliders resistorSSlider = sliders[3];

        string resistanceText = "†iva";

        resistorPSlider.SetSliderMinMaxValueNumType(1, 100, true);
        resistorPSlider.SetSliderTexts(resistanceText, "Ω(P)");

        resistorQSlider.SetSliderMinMaxValueNumType(1, 100, true);
        resistorQSlider.SetSliderTexts(resistanceText, "Ω(Q)");

        resistorRSlider.SetSliderMinMaxValueNumType(1, 100, true);
        resistorRSlider.SetSliderTexts(resistanceText, " Ω(R)");

        resistorSSlider.SetSliderMinMaxValueNumType(1, 100, true);
        resistorSSlider.SetSliderTexts(resistanceText, " Ω(S)");

        startCurrentButton.SetButtonText("Start Current");
        balanceBridgeButton.SetButtonText("Balance Bridge");

        // These hold each slider's latest value for its label; the calculations read the sliders
        // again directly.
        float resistanceP = GetSliderValue(resistorPSlider);
        float resistanceQ = GetSliderValue(resistorQSlider);
        float resistanceR = GetSliderValue(resistorRSlider);
        float resistanceS = GetSliderValue(resistorSSlider);

        resistorPSlider.GetSlider().onValueChanged.AddListener((float _) =>
        {
            resistanceP = GetSliderValue(resistorPSlider);
            resistorPSlider.SetSliderTexts(resistanceText, $"  {resistanceP} Ω(P)");
            sec12WheatstoneBridgeController.SetResistorValues(p: resistanceP);
            CalculateAndUpdateVisuals();
        });

        resistorQSlider.GetSlider().onValueChanged.AddListener((float _) =>
        {
            resistanceQ = GetSliderValue(resistorQSlider);
            resistorQSlider.SetSliderTexts(resistanceText, $"   {resistanceQ} Ω(Q)");
            sec12WheatstoneBridgeController.SetResistorValues(q: resistanceQ);
            CalculateAndUpdateVisuals();
        });

        resistorRSlider.GetSlider().onValueChanged.AddListener((float _) =>
        {
            resistanceR = GetSliderValue(resistorRSlider);
            resistorRSlider.SetSliderTexts(resistanceText, $"   {resistanceR} Ω(R)");
            sec12WheatstoneBridgeController.SetResistorValues(r: resistanceR);
            CalculateAndUpdateVisuals();
        });

        resistorSSlider.GetSlider().onValueChanged.AddListener((float _) =>
        {
            resistanceS = GetSliderValue(resistorSSlider);
            resistorSSlider.SetSliderTexts(resistanceText, $"   {resistanceS} Ω(S)");
            sec12WheatstoneBridgeController.SetResistorValues(s: resistanceS);
            CalculateAndUpdateVisuals();
        });

        // Each branch is a voltage divider: V_a = Vb − Vb·P/(P+R) and V_b = Vb − Vb·Q/(Q+S), and
        // IG = (V_a − V_b)/Rg. For example, Vb = 10 with P = R = 10 gives V_a = 5, and Q = 20, S =
        // 10 gives V_b ≈ 3.333, so IG ≈ 1.667/Rg. IG is 0 when R/P = S/Q.
        void CalculateAndUpdateVisuals()
        {
            float R1 = GetSliderValue(resistorPSlider);
            float R2 = GetSliderValue(resistorQSlider);
            float R3 = GetSliderValue(resistorRSlider);
            float R4 = GetSliderValue(resistorSSlider);

            float Vbattery = sec12WheatstoneBridgeController.batteryVoltage;
            float Rg = sec12WheatstoneBridgeController.galvanometerResistance;

            // Left branch (P-R)
            float Iab = Vbattery / (R1 + R3);
            float V_a = Vbattery - Iab * R1;

            // Right branch (Q-S)
            float Iaa = Vbattery / (R2 + R4);
            float V_b = Vbattery - Iaa * R2;

            float IG = (V_a - V_b) / Rg;
            sec12WheatstoneBridgeController.SetIgG(IG);
            // A new needle coroutine starts on this component for each change; the balance
            // button's StopAllCoroutines also stops these.
            StartCoroutine(sec12WheatstoneBridgeController.AnimateGalvanometerNeedle(IG));
        }

        // Keeps P, Q and S fixed and eases only R from its current value to the balancing value,
        // redrawing the sliders, controller and needle each frame, then sets the exact final
        // values and a zero needle reading.
        IEnumerator BalanceBridgeCoroutine(float duration)
        {
            int targetP = Mathf.RoundToInt(GetSliderValue(resistorPSlider));
            int targetQ = Mathf.RoundToInt(GetSliderValue(resistorQSlider));
            int targetR = Mathf.RoundToInt(GetSliderValue(resistorRSlider));
            int targetS = Mathf.RoundToInt(GetSliderValue(resistorSSlider));

            float minR = resistorPSlider.GetSlider().minValue;
            float maxR = resistorPSlider.GetSlider().maxValue;
            float minQ = resistorQSlider.GetSlider().minValue;
            float maxQ = resistorQSlider.GetSlider().maxValue;
            float minS = resistorRSlider.GetSlider().minValue;
            float maxS = resistorRSlider.GetSlider().maxValue;
            float minS2 = resistorSSlider.GetSlider().minValue;
            float maxS2 = resistorSSlider.GetSlider().maxValue;




            // Balance needs R = P·S/Q. For example, P = 20, Q = 40, S = 30 gives round(600/40) =
            // 15; with Q = 0 the current R is kept.
            int correctedS = targetQ != 0 ? Mathf.RoundToInt((targetP * targetS) / (float)targetQ) : targetR;
            // Clamped to the R slider's range, which here is read into minS and maxS.
            correctedS = Mathf.Clamp(correctedS, (int)minS, (int)maxS);

            int startP = targetP;
            int startQ = targetQ;
            int startR = targetR;
            int startS = targetS;

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // SmoothStep eases the 0-to-1 progress, so R moves slowly at the start and end of
                // the duration.
                float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);

                // Lerping from a value to itself keeps P and Q constant; R is the only
                // interpolated value.
                int currentP = Mathf.RoundToInt(Mathf.Lerp(startP, startP, t));
                int currentQ = Mathf.RoundToInt(Mathf.Lerp(startQ, startQ, t));
                int currentR = Mathf.RoundToInt(Mathf.Lerp(startR, correctedS, t));
                int currentS2 = startS;

                // Setting a slider's value raises its onValueChanged when the value changes, so
                // the slider listeners above also run during the animation.
                resistorPSlider.GetSlider().value = currentP;
                resistorPSlider.SetSliderTexts(resistanceText, $"   {currentP} Ω(P)");

                resistorQSlider.GetSlider().value = currentQ;
                resistorQSlider.SetSliderTexts(resistanceText, $"   {currentQ} Ω(Q)");

                resistorRSlider.GetSlider().value = currentR;
                resistorRSlider.SetSliderTexts(resistanceText, $"   {currentR} Ω(R)");

                resistorSSlider.GetSlider().value = currentS2;
                resistorSSlider.SetSliderTexts(resistanceText, $"   {currentS2} Ω(S)");

                sec12WheatstoneBridgeController.SetResistorValues(currentP, currentQ, currentR, currentS2);

                float Vbattery = sec12WheatstoneBridgeController.batteryVoltage;
                float Rg = sec12WheatstoneBridgeController.galvanometerResistance;

                float Iab = Vbattery / (currentP + currentR);
                float V_a = Vbattery - Iab * currentP;

                float Iaa = Vbattery / (currentQ + currentS2);
                float V_b = Vbattery - Iaa * currentQ;

                float IG = (V_a - V_b) / Rg;
                sec12WheatstoneBridgeController.SetIgG(IG);
                StartCoroutine(sec12WheatstoneBridgeController.AnimateGalvanometerNeedle(IG));

                // Yielding null resumes on the next frame, so the loop runs once per frame until
                // the duration has passed.
                yield return null;
            }

            // Final snap to exact balanced values
            resistorPSlider.GetSlider().value = targetP;
            resistorQSlider.GetSlider().value = targetQ;
            resistorRSlider.GetSlider().value = correctedS;
            resistorSSlider.GetSlider().value = targetS;

            resistorPSlider.SetSliderTexts(resistanceText, $"   {targetP} Ω(P)");
            resistorQSlider.SetSliderTexts(resistanceText, $"   {targetQ} Ω(Q)");
            resistorRSlider.SetSliderTexts(resistanceText, $"   {correctedS} Ω(R)");
            resistorSSlider.SetSliderTexts(resistanceText, $"   {targetS} Ω(S)");

            sec12WheatstoneBridgeController.SetResistorValues(targetP, targetQ, correctedS, targetS);
            sec12WheatstoneBridgeController.SetIgG(0);
            StartCoroutine(sec12WheatstoneBridgeController.AnimateGalvanometerNeedle(0));
        }

        subButtons[0].onClick.AddListener(() =>
        {
            
            SetDefinition(sec12WheatstoneBridgeController.definition);
        });

        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            if (!sec12WheatstoneBridgeController.StartStopCurrent())
            {
                startCurrentButton.SetButtonText("Start Current");
            }
            else
            {
                startCurrentButton.SetButtonText("Stop Current");
            }
        });

        balanceBridgeButton.GetButton().onClick.AddListener(() =>
        {
            // Stops any balance run in progress and any needle coroutines on this component, so
            // two runs never fight over the sliders.
            StopAllCoroutines();
            StartCoroutine(BalanceBridgeCoroutine(1.5f));
        });
    }

    /// <summary>
    /// Shunt panel: a shunt slider (1 to 20 Ω) splits a fixed 1 A total current against a 100 Ω
    /// galvanometer, updates the controller's readouts, sets a warning above 0.1 and animates the
    /// needle. The start button toggles the current and recalculates when it starts.
    /// </summary>
    private void ConfigSection13()
    {
        sec13ShuntController = contentSections[currentSectionIndex].GetComponent<Sec13ShuntController>();

        List<UISliders> sliders = GetCurrentSectionUISliders(1);
        List<UIButtons> buttons = GetCurrentSectionUIButtons(1);

        UIButtons startCurrentButton = buttons[0];

        UISliders shuntSlider = sliders[0];

        string sliderText = "kv‡›Ui †iva";

        shuntSlider.SetSliderMinMaxValueNumType(1, 20, true);
        shuntSlider.SetSliderTexts(sliderText, "Ω(S)");

        startCurrentButton.SetButtonText("Start Current");

        float shuntResistance = GetSliderValue(shuntSlider);

        float totalCurrent = 1;
        float galvanometerMaxCurrent = 0.1f;

        shuntSlider.GetSlider().onValueChanged.AddListener((float _) =>
        {
            shuntResistance = GetSliderValue(shuntSlider);
            shuntSlider.SetSliderTexts(sliderText, $"  {shuntResistance} Ω(S)");

            CalculateAndUpdateVisuals();
        });

        void CalculateAndUpdateVisuals()
        {
            float galvanometerResistance = 100;
            // Per this formula, S = 10 gives 10/110 ≈ 0.0909 A here and 0.9091 A for the other
            // value; S = 20 gives 20/120 ≈ 0.1667.
            float currentThroughShunt = totalCurrent * (shuntResistance / (shuntResistance + galvanometerResistance));
            float currentThroughGalvanometer = totalCurrent - currentThroughShunt;

            sec13ShuntController.SetHUDTextValues(currentThroughShunt, currentThroughGalvanometer);

            float convertCurrent = currentThroughShunt;

            // The threshold is passed when S/(S + 100) > 0.1, which means S > 11.11; so slider
            // values 1 to 11 clear the warning and 12 to 20 set it.
            if (convertCurrent > galvanometerMaxCurrent)
            {
                sec13ShuntController.SetWarning(true);
            }
            else
            {
                sec13ShuntController.SetWarning(false);
            }

            // Stopping all coroutines on this component first leaves a single needle animation
            // running after rapid slider moves.
            StopAllCoroutines();
            StartCoroutine(sec13ShuntController.AnimateGalvanometerNeedle(convertCurrent));
        }

        subButtons[0].onClick.AddListener(() =>
        {
            SetDefinition(sec13ShuntController.definition);
        });

        startCurrentButton.GetButton().onClick.AddListener(() =>
        {
            if (!sec13ShuntController.StartStopCurrent())
            {
                startCurrentButton.SetButtonText("Start Current");
            }
            else
            {
                startCurrentButton.SetButtonText("Stop Current");
                // The readouts are refreshed when the current starts, even if the slider has not
                // moved.
                CalculateAndUpdateVisuals();
            }
        });
    }



    /// <summary>
    /// Hides every non-null sub panel, then resets the right-hand info fields through the base
    /// class. Callers that show one panel call this first and activate their panel afterward,
    /// because reversing the order would hide it again.
    /// </summary>
    void SetPanelsOff()
    {
        foreach (GameObject item in subPanels)
        {
            if(item!=null)
            {
                item.gameObject.SetActive(false);
            }
        }
        ResetUiInfoSectionRight();
    }
}
