/*
 * Drives the UI for a chapter of nine interactive sections. Each section is backed by a scene
 * controller taken from the current content section object. When the sub-section handler reports
 * new sub-buttons and panels, AssignSections clears the listeners on every sub-button, hides the
 * panels and calls the matching ConfigSectionN. That method fetches the section's controller and
 * wires buttons, sliders and dropdowns to it. The flux section computes Φ = BAcosθ, the
 * transformer section solves one unknown value from a chosen ratio, and the AC section polls mean,
 * RMS and power values from its controller.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PhysHSCPart2Ch5UIDocManager : PhysSSCHSCChapterManager {
    [Header("References")]
    [SerializeField] private Utilities.UIManagerSubSectionHandler uiManagerSubSectionHandler;

    /// <summary>
    /// Replaced wholesale by the lists the sub-section handler passes in; the ConfigSection methods
    /// index into them directly, so they must hold at least as many entries as each section uses
    /// (up to five buttons for the flux section).
    /// </summary>
    private List<Button> subButtons = new List<Button>();
    private List<GameObject> subPanels = new List<GameObject>();
    [SerializeField] private List<decimal> capacitorValues = new List<decimal>();


    /// <summary>
    /// Set by AssignSubSectionFunctions before any ConfigSection runs, and used by each of them to
    /// pick the content section whose controller is fetched.
    /// </summary>
    private int currentSectionIndex;
    private Sec1ElectromagneticInductionController sec1ElectromagneticInductionController;
    private Sec3MagneticFluxController sec3MagneticFluxController;
    private Sec4FaradaysLawofElectromagneticInductionController sec4FaradaysLawofElectromagneticInductionController;
    private Sec5SelfInductionController sec5SelfInductionController;
    private Sec6MutualInductionController sec6MutualInductionController;
    private Sec7TransformerController sec7TransformerController;
    private Sec8AlternatingCurrentGenerationController sec8AlternatingCurrentGenerationController;
    private Sec9AverageValueofAlternatingCurrentController sec9AverageValueofAlternatingCurrentController;

    /// <summary>
    /// Shared by the transformer section's local functions and dropdown listeners, so the current
    /// selection survives between callbacks.
    /// </summary>
    private Target currentTarget = Target.None;
    private RatioSource ratioSource = RatioSource.Voltage;
    /// <summary>
    /// The order of these members must match the option order added to the two transformer
    /// dropdowns, because the dropdown index is cast straight to the enum (index 0 "Determine
    /// Value?" becomes None, index 1 becomes Vp, and so on).
    /// </summary>
    private enum Target { None, Vp, Vs, Ip, Is }
    private enum RatioSource { Voltage, Current, Turns }

    protected override void Start() {
        base.Start();

        // Falls back to a scene search when nothing was assigned in the inspector; without a
        // handler no sections are ever configured.
        if (uiManagerSubSectionHandler == null) { uiManagerSubSectionHandler = FindAnyObjectByType<Utilities.UIManagerSubSectionHandler>(); }

        if (uiManagerSubSectionHandler == null) { return; }

        // Clears any listeners already on the stored sub-buttons; the lists are usually still
        // empty here, so the real wiring happens when the handler raises OnSubSectionAdded.
        AssignSubSectionFunctions(CurrentSectionIndex());

        // Unsubscribing first keeps the handler from being attached twice, since OnEnable also
        // subscribes and runs before Start whenever the reference is already assigned.
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }
    protected override void OnEnable() {
        base.OnEnable();
        // The reference may still be null here when it is only found later by the search in Start,
        // which then performs the subscription.
        if (uiManagerSubSectionHandler == null)
            return;

        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
        uiManagerSubSectionHandler.OnSubSectionAdded += UiManagerSubSectionHandler_OnSubSectionAdded;
    }

    private void OnDisable() {
        if (uiManagerSubSectionHandler == null) { return; }
        uiManagerSubSectionHandler.OnSubSectionAdded -= UiManagerSubSectionHandler_OnSubSectionAdded;
    }
    /// <summary>
    /// Every time the handler adds sub-sections, the new button and panel lists are adopted and the
    /// current section is rebuilt from scratch.
    /// </summary>
    private void UiManagerSubSectionHandler_OnSubSectionAdded(List<Button> subButtonList, List<GameObject> subPanelList) {
        subButtons = subButtonList;
        subPanels = subPanelList;
        AssignSections(CurrentSectionIndex());
    }
    protected override void OnSectionChanged(int sectionIndex) {
        if (uiManagerSubSectionHandler == null) { return; }

        // Clears the definition text so a definition from the previous section does not stay on
        // screen.
        SetDefinition("");
    }
    private void AssignSections(int sectionIndex) {
        // Removing all sub-button listeners before the switch stops handlers from a previous
        // section firing alongside the new ones.
        AssignSubSectionFunctions(CurrentSectionIndex());
        SetCameraPerspective(false);
        SetPanelsOff();
        // Section indices 0 to 8 map to ConfigSection1 to ConfigSection9; any other index leaves
        // the buttons without listeners and the panels hidden.
        switch (sectionIndex) {
            case 0: SetSectionContents(0); ConfigSection1(); break;
            case 1: ConfigSection2(); break;
            case 2: ConfigSection3(); break;
            case 3: ConfigSection4(); break;
            case 4: ConfigSection5(); break;
            case 5: ConfigSection6(); break;
            case 6: ConfigSection7(); break;
            case 7: ConfigSection8(); break;
            case 8: ConfigSection9(); break;
            default: break;
        }
    }
    private void AssignSubSectionFunctions(int sectionIndex) {
        currentSectionIndex = sectionIndex;
        // currentSectionIndex is stored before this early return, so the ConfigSection methods
        // still find the right content section even when there are no buttons to clear.
        if (subButtons == null || subButtons.Count == 0) {
            return;
        }

        for (int i = 0; i < subButtons.Count; i++) {
            subButtons[i].onClick.RemoveAllListeners();
        }
    }

    private void ConfigSection1() {
        sec1ElectromagneticInductionController = contentSections[currentSectionIndex].GetComponent<Sec1ElectromagneticInductionController>();
        subButtons[0].onClick.AddListener(() => SetDefinition(sec1ElectromagneticInductionController.definition));
    }
    private void ConfigSection2() {
        sec1ElectromagneticInductionController = contentSections[currentSectionIndex].GetComponent<Sec1ElectromagneticInductionController>();
        subButtons[0].onClick.AddListener(() => SetDefinition(sec1ElectromagneticInductionController.definition));
    }
    private void ConfigSection3() {
        sec3MagneticFluxController = contentSections[currentSectionIndex].GetComponent<Sec3MagneticFluxController>();

        subButtons[0].onClick.AddListener(() => { SetPanelsOff(); SetDefinition(sec3MagneticFluxController.definition); });
        // Buttons 1 to 3 rotate the surface to a preset orientation and show the matching flux
        // description, while button 4 switches to the free slider mode that computes the flux
        // value.
        subButtons[1].onClick.AddListener(() => { SetPanelsOff(); sec3MagneticFluxController.SetSurfaceRotation(1); SetMagneticFluxDataDisplayInfo(1); });
        subButtons[2].onClick.AddListener(() => { SetPanelsOff(); sec3MagneticFluxController.SetSurfaceRotation(2); SetMagneticFluxDataDisplayInfo(2); });
        subButtons[3].onClick.AddListener(() => { SetPanelsOff(); sec3MagneticFluxController.SetSurfaceRotation(3); SetMagneticFluxDataDisplayInfo(3); });
        subButtons[4].onClick.AddListener(() => { SetPanelsOff(); sec3MagneticFluxController.SetSurfaceRotation(4); SetMEtricFluxSlidersFnc(); });
    }
    private void ConfigSection4() {
        sec4FaradaysLawofElectromagneticInductionController = contentSections[currentSectionIndex].GetComponent<Sec4FaradaysLawofElectromagneticInductionController>();

        // The slider listeners are attached once per configuration and refer to the controller
        // fetched above.
        SetFaradayEMFFnc();
        subButtons[0].onClick.AddListener(() => SetDefinition(sec4FaradaysLawofElectromagneticInductionController.definition));

        void SetFaradayEMFFnc() {
            List<UISliders> sliders = GetCurrentSectionUISliders(2);
            UISliders rotationSlider = sliders[0];
            UISliders reciprocatingSlider = sliders[1];

            // The first slider spans 0 to 7 and the second 0 to 500; each listener passes only its
            // own slider's value and null in the other position of SetRockRotationSpeed.
            rotationSlider.SetSliderMinMaxValueNumType(0, 7, false);
            rotationSlider.SetSliderTexts("Pz¤^‡Ki cvi¯úwiK MwZ", "");
            reciprocatingSlider.SetSliderMinMaxValueNumType(0, 500, false);
            reciprocatingSlider.SetSliderTexts("Pz¤^‡Ki N~Y©b", "");
            float rotaionVal = GetSliderValue(rotationSlider, false);
            float rockVal = GetSliderValue(reciprocatingSlider, false);
            rotationSlider.GetSlider().onValueChanged.AddListener((a) => {
                rotaionVal = GetSliderValue(rotationSlider, false);
                sec4FaradaysLawofElectromagneticInductionController.FaradaysLawMagnet.SetRockRotationSpeed(rotaionVal, null);
            });

            reciprocatingSlider.GetSlider().onValueChanged.AddListener((a) => {
                rockVal = GetSliderValue(reciprocatingSlider, false);
                sec4FaradaysLawofElectromagneticInductionController.FaradaysLawMagnet.SetRockRotationSpeed(null, rockVal);
            });
        }
    }
    private void ConfigSection5() {
        sec5SelfInductionController = contentSections[currentSectionIndex].GetComponent<Sec5SelfInductionController>();

        // Hides the sub-panels and resets the right info area before the start button is
        // relabelled, so every entry into the section begins in the stopped label state.
        SetPanelsOff();
        List<UIButtons> buttons = GetCurrentSectionUIButtons(1);
        UIButtons startCurrentButton = buttons[0];
        startCurrentButton.SetButtonText("Start Current");

        // StartStopCurrent returns the new running state, and the label follows it: true shows
        // "Stop Current" and false shows "Start Current".
        startCurrentButton.GetButton().onClick.AddListener(() => {
            if (!sec5SelfInductionController.StartStopCurrent()) {
                startCurrentButton.SetButtonText("Start Current");
            } else { startCurrentButton.SetButtonText("Stop Current"); }
        });

        subButtons[0].onClick.AddListener(() => SetDefinition(sec5SelfInductionController.definition));
    }
    private void ConfigSection6() {
        sec6MutualInductionController = contentSections[currentSectionIndex].GetComponent<Sec6MutualInductionController>();

        SetPanelsOff();
        List<UIButtons> buttons = GetCurrentSectionUIButtons(1);
        UIButtons startCurrentButton = buttons[0];
        startCurrentButton.SetButtonText("Start Current");

        startCurrentButton.GetButton().onClick.AddListener(() => {
            if (!sec6MutualInductionController.StartStopCurrent()) {
                startCurrentButton.SetButtonText("Start Current");
            } else { startCurrentButton.SetButtonText("Stop Current"); }
        });

        subButtons[0].onClick.AddListener(() => SetDefinition(sec6MutualInductionController.definition));
    }
    private void ConfigSection7() {
        sec7TransformerController = contentSections[currentSectionIndex].GetComponent<Sec7TransformerController>();

        SetPanelsOff();

        // Title texts for the slider rows; the target slider uses the voltage or current title,
        // and the ratio sliders use the title of the chosen ratio source.
        string currentText = "Zwor cÖevn";
        string voltageText = "†fv‡ëR";
        string turnText = "c¨vuP msL¨v";

        List<UIButtons> buttons = GetCurrentSectionUIButtons(1);
        List<UITMPTextGUIs> textFields = GetCurrentSectionInfoUITextFields(4);
        List<UIDropdowns> uIDropdowns = GetCurrentSectionUIDropdowns(2);
        List<UISliders> sliders = GetCurrentSectionUISliders(3);
        UIButtons startCurrentButton = buttons[0];

        UITMPTextGUIs resultText = textFields[0]; 
        UITMPTextGUIs calculationText = textFields[1];
        UITMPTextGUIs resultPowerText = textFields[2];

        resultText.SetTexts(
            "V<sub>p</sub>/V<sub>s</sub> = N<sub>p</sub>/N<sub>s</sub> = I<sub>s</sub>/I<sub>p</sub>\n" +
            "P = V × I"
        );

        // Working values captured by the local functions below; only the values named by the
        // current target and ratio source are written by the sliders, and the rest stay at zero.
        float Vp = 0f;
        float Vs = 0f;
        float Ip = 0f;
        float Is = 0f;

        float Np = 0f;
        float Ns = 0f;


        // Option order must match the Target enum, because the selected index is cast directly to
        // Target.
        TMP_Dropdown dd = uIDropdowns[0].GetTMP_Dropdown();
        dd.ClearOptions();
        dd.AddOptions(new List<string> {
            "Determine Value?",
            "V<sub>p</sub>",
            "V<sub>s</sub>",
            "I<sub>p</sub>",
            "I<sub>s</sub>"
        });

        TMP_Dropdown ratioDD = uIDropdowns[1].GetTMP_Dropdown();
        ratioDD.ClearOptions();
        ratioDD.AddOptions(new List<string> {
            "Voltage",
            "Current",
            "Turns"
        });

        // After a target change, the ratio dropdown is re-dimmed and forced onto an allowed source
        // without firing its own listener. Example: with the ratio on Voltage and Vp chosen as the
        // target, Voltage is disallowed, so the first allowed value in enum order, Current, is
        // selected.
        dd.onValueChanged.AddListener(i => {
            currentTarget = (Target)i;
            UpdateDropdownInteractivity();
            if (!IsRatioAllowed(ratioSource)) {
                ratioSource = GetFirstAllowedRatio();
                ratioDD.SetValueWithoutNotify((int)ratioSource);
            }
            SetupSlidersForSelection();
            RecalculateTransformer();
        });

        // A disallowed choice is rejected by silently putting the dropdown back on the previous
        // source, because dimmed options can still be clicked.
        ratioDD.onValueChanged.AddListener(i => {
            RatioSource rs = (RatioSource)i;
            if (!IsRatioAllowed(rs)) {
                ratioDD.SetValueWithoutNotify((int)ratioSource);
                return;
            }
            ratioSource = rs;
            SetupSlidersForSelection();
            RecalculateTransformer();
        });

        startCurrentButton.SetButtonText("Start Current");

        startCurrentButton.GetButton().onClick.AddListener(() => {
            if (!sec7TransformerController.StartStopCurrent()) {
                startCurrentButton.SetButtonText("Start Current");
            } else { startCurrentButton.SetButtonText("Stop Current"); }
        });

        subButtons[0].onClick.AddListener(() => SetDefinition(sec7TransformerController.definition));

        // The target quantity cannot also be a ratio input, so the ratio of the same kind is
        // dimmed to 35% alpha; Turns is never dimmed.
        void UpdateDropdownInteractivity() {
            for (int i = 0; i < ratioDD.options.Count; i++) {
                ratioDD.options[i].color = UnityEngine.Color.white;
            }

            bool allowVoltageRatio = currentTarget != Target.Vp && currentTarget != Target.Vs;
            bool allowCurrentRatio = currentTarget != Target.Ip && currentTarget != Target.Is;

            SetDropdownTextAlpha(RatioSource.Voltage, allowVoltageRatio);
            SetDropdownTextAlpha(RatioSource.Current, allowCurrentRatio);
            SetDropdownTextAlpha(RatioSource.Turns, true);
        }
        void SetDropdownTextAlpha(RatioSource rs, bool allowed) {
            int index = (int)rs;
            ratioDD.options[index].color = allowed ? UnityEngine.Color.white : new UnityEngine.Color(1f, 1f, 1f, 0.35f);
        }
        // Voltage is refused when the target is Vp or Vs, and Current when it is Ip or Is; Turns
        // is always allowed.
        bool IsRatioAllowed(RatioSource rs) {
            if (rs == RatioSource.Voltage && (currentTarget == Target.Vp || currentTarget == Target.Vs))
                return false;

            if (rs == RatioSource.Current && (currentTarget == Target.Ip || currentTarget == Target.Is))
                return false;

            return true;
        }
        RatioSource GetFirstAllowedRatio() {
            foreach (RatioSource rs in System.Enum.GetValues(typeof(RatioSource))) {
                if (IsRatioAllowed(rs)) {
                    return rs;
                }
            }
            // Never reached in practice, because Turns always passes IsRatioAllowed.
            return RatioSource.Turns;
        }
        void SetupSlidersForSelection() {
            // Old listeners are removed first so that each slider drives only the quantity
            // belonging to the new selection.
            foreach (UISliders s in sliders) {
                s.GetSlider().onValueChanged.RemoveAllListeners();
            }

            // Zeroing every value keeps inputs from the previous selection out of the calculation
            // until the sliders move again.
            Vp = Vs = Ip = Is = Np = Ns = 0f;

            // With no target chosen, the sliders are left without listeners.
            if (currentTarget == Target.None) { return; }

            // Slider 0 supplies the known value on the same side as the target, so a Vs target is
            // fed by Vp and an Ip target by Is.
            switch (currentTarget) {
                case Target.Vs: SetUpSlider(sliders[0], voltageText, "V<sub>p</sub> (V)"); break;
                case Target.Vp: SetUpSlider(sliders[0], voltageText, "V<sub>s</sub> (V)"); break;
                case Target.Ip: SetUpSlider(sliders[0], currentText, "I<sub>s</sub> (A)"); break;
                case Target.Is: SetUpSlider(sliders[0], currentText, "I<sub>p</sub> (A)"); break;
            }

            switch (ratioSource) {
                case RatioSource.Voltage:
                    SetUpSlider(sliders[1], voltageText, "V<sub>p</sub> (V)");
                    SetUpSlider(sliders[2], voltageText, "V<sub>s</sub> (V)");
                    break;
                case RatioSource.Current:
                    SetUpSlider(sliders[1], currentText, "I<sub>s</sub> (A)");
                    SetUpSlider(sliders[2], currentText, "I<sub>p</sub> (A)");
                    break;
                case RatioSource.Turns:
                    SetUpSlider(sliders[1], turnText, "N<sub>p</sub>");
                    SetUpSlider(sliders[2], turnText, "N<sub>s</sub>");
                    break;
            }

            sliders[0].GetSlider().onValueChanged.AddListener((v) => { ApplyFirst(v); RecalculateTransformer(); });
            sliders[1].GetSlider().onValueChanged.AddListener((v) => { ApplyRatioFirst(v); RecalculateTransformer(); });
            sliders[2].GetSlider().onValueChanged.AddListener((v) => { ApplyRatioSecond(v); RecalculateTransformer(); });
        }
        // Every transformer slider uses the same range of 0 to 2000.
        static void SetUpSlider(UISliders s, string title, string unit) {
            s.SetSliderMinMaxValueNumType(0f, 2000f, true);
            s.SetSliderTexts(title, unit);
        }
        // Writes slider 0's value into the known counterpart of the target, mirroring the labels
        // set in SetupSlidersForSelection.
        void ApplyFirst(float v) {
            switch (currentTarget) {
                case Target.Vs: Vp = v; break;
                case Target.Vp: Vs = v; break;
                case Target.Ip: Is = v; break;
                case Target.Is: Ip = v; break;
            }
        }
        // For the Current source, slider 1 holds Is and slider 2 holds Ip, matching the Is/Ip
        // ratio used in RecalculateTransformer.
        void ApplyRatioFirst(float v) {
            switch (ratioSource) {
                case RatioSource.Voltage: Vp = v; break;
                case RatioSource.Current: Is = v; break;
                case RatioSource.Turns: Np = v; break;
            }
        }
        void ApplyRatioSecond(float v) {
            switch (ratioSource) {
                case RatioSource.Voltage: Vs = v; break;
                case RatioSource.Current: Ip = v; break;
                case RatioSource.Turns: Ns = v; break;
            }
        }
        // Stops with a prompt until both ratio inputs are positive, which also prevents a division
        // by zero. Example with the Turns source: Np = 100 and Ns = 50 give a ratio of 2, then a
        // Vs target with Vp = 220 yields Vs = 220 / 2 = 110.
        void RecalculateTransformer() {
            float ratio;

            switch (ratioSource) {
                case RatioSource.Voltage:
                    if (Vp <= 0 || Vs <= 0) {
                        resultPowerText.SetTexts("Provide Vp and Vs");
                        return;
                    }
                    ratio = Vp / Vs;
                    break;

                case RatioSource.Current:
                    if (Ip <= 0 || Is <= 0) {
                        resultPowerText.SetTexts("Provide Ip and Is");
                        return;
                    }
                    // The current ratio is inverted (Is/Ip) because, in an ideal transformer,
                    // current scales opposite to voltage, so the same ratio value serves all three
                    // sources.
                    ratio = Is / Ip;
                    break;

                case RatioSource.Turns:
                    if (Np <= 0 || Ns <= 0) {
                        resultPowerText.SetTexts("Provide Np and Ns");
                        return;
                    }
                    ratio = Np / Ns;
                    break;
                default: return;
            }

            // Overwrites only the target with the solved value; the other quantities keep the
            // values the sliders set.
            switch (currentTarget) {
                case Target.Vs: Vs = Vp / ratio; break;
                case Target.Vp: Vp = Vs * ratio; break;
                case Target.Ip: Ip = Is / ratio; break;
                case Target.Is: Is = Ip * ratio; break;
            }

            calculationText.SetTexts(
                $"V<sub>p</sub> = {Vp:F2} V , V<sub>s</sub> = {Vs:F2} V\n" +
                $"I<sub>p</sub> = {Ip:F2} A , I<sub>s</sub> = {Is:F2} A\n" +
                $"N<sub>p</sub> = {Np:F0} , N<sub>s</sub> = {Ns:F0}");

            // Power is taken on the secondary side. Example: Vs = 110 and Is = 4 show P = 440.00
            // W, and if either value is zero or missing a prompt is shown instead.
            if (Vs > 0 && Is > 0) { resultPowerText.SetTexts($"P = {Vs * Is:F2} W"); } else { resultPowerText.SetTexts("Power requires both V<sub>s</sub> and I<sub>s</sub>"); }
        }
    }
    private void ConfigSection8() {
        sec8AlternatingCurrentGenerationController = contentSections[currentSectionIndex].GetComponent<Sec8AlternatingCurrentGenerationController>();

        SetPanelsOff();
        List<UIButtons> buttons = GetCurrentSectionUIButtons(1);
        UIButtons startCurrentButton = buttons[0];
        startCurrentButton.SetButtonText("Start Current");

        startCurrentButton.GetButton().onClick.AddListener(() => {
            if (!sec8AlternatingCurrentGenerationController.StartStopCurrent()) {
                startCurrentButton.SetButtonText("Start Current");
            } else { startCurrentButton.SetButtonText("Stop Current"); }
        });

        subButtons[0].onClick.AddListener(() => SetDefinition(sec8AlternatingCurrentGenerationController.definition));
    }
    private void ConfigSection9() {
        sec9AverageValueofAlternatingCurrentController = contentSections[currentSectionIndex].GetComponent<Sec9AverageValueofAlternatingCurrentController>();

        List<UISliders> sliders = GetCurrentSectionUISliders(2);
        List<UITMPTextGUIs> textFields = GetCurrentSectionInfoUITextFields(4);
        List<UIDropdowns> dropdowns = GetCurrentSectionUIDropdowns(1);
        UIDropdowns waveType = dropdowns[0];
        // Options are built from the WaveType names, so the selected dropdown index lines up with
        // the enum order that SetWaveType receives.
        List<string> types = new List<string>(System.Enum.GetNames(typeof(WaveType)));
        waveType.GetTMP_Dropdown().ClearOptions();
        waveType.GetTMP_Dropdown().AddOptions(types);

        UITMPTextGUIs resultText = textFields[0];
        UITMPTextGUIs calculationText = textFields[1];
        UITMPTextGUIs resultPowerText = textFields[2];
        UISliders currentSlider = sliders[0];
        UISliders resistanceSlider = sliders[1];

        resultText.SetTexts(
            "Mean Val(Half Cycle), I<sub>avg</sub>=2I<sub>max</sub>/π" + "\n" +
            "RMS, I<sub>rms</sub>=I<sub>max</sub>/√2" + "\n" +
            "Power Loss, P<sub>ac</sub>=I²<sub>max</sub>R");

        // Peak current spans 0.1 to 300 A and resistance 0.1 to 50 Ω, so both inputs stay above
        // zero.
        currentSlider.SetSliderMinMaxValueNumType(0.1f, 300, false);
        currentSlider.SetSliderTexts("m‡e©v”P cÖevwnZ we`y¨r", "A");

        resistanceSlider.SetSliderMinMaxValueNumType(0.1f, 50, false);
        resistanceSlider.SetSliderTexts("mvwK©‡Ui †iva", "Ω");

        float currentFlowVal = GetSliderValue(currentSlider, false);
        float resistanceVal = GetSliderValue(resistanceSlider, false);

        // Each change relabels the slider with its value, pushes it to the controller and starts a
        // refresh coroutine; rapid changes can leave several of these running at once.
        currentSlider.GetSlider().onValueChanged.AddListener((a) => {
            currentFlowVal = GetSliderValue(currentSlider, false);
            currentSlider.SetSliderTexts("m‡e©v”P cÖevwnZ we`y¨r", $"  {currentFlowVal:F2} A");
            sec9AverageValueofAlternatingCurrentController.ACMeanRMSPloss.SetPeakValue(currentFlowVal);
            StartCoroutine(UpdateACElectricData());
        });
        resistanceSlider.GetSlider().onValueChanged.AddListener((a) => {
            resistanceVal = GetSliderValue(resistanceSlider, false);
            resistanceSlider.SetSliderTexts("mvwK©‡Ui †iva", $"   {resistanceVal:F2} Ω");
            sec9AverageValueofAlternatingCurrentController.ACMeanRMSPloss.SetResistanceValue(resistanceVal);
            StartCoroutine(UpdateACElectricData());
        });
        waveType.GetTMP_Dropdown().onValueChanged.AddListener((a) => {
            // Reads the dropdown's current value rather than the callback argument; both give the
            // selected index.
            int value = waveType.GetTMP_Dropdown().value;
            sec9AverageValueofAlternatingCurrentController.ACMeanRMSPloss.SetWaveType(value);
            StartCoroutine(UpdateACElectricData());
        });
        subButtons[0].onClick.AddListener(() => SetDefinition(sec9AverageValueofAlternatingCurrentController.definition));

        // The formula text is written at once from the slider values, then the results are read
        // back from the controller five times at 0.1 s intervals, so the displayed values follow
        // the controller over about half a second.
        IEnumerator UpdateACElectricData() {
            calculationText.SetTexts($"I<sub>avg</sub>=2{currentFlowVal:F2}<sub>max</sub>/3.14159 A" + "\n" +
                $"I<sub>rms</sub>={currentFlowVal:F2}/√2 A" + "\n" +
                $"P<sub>ac</sub>={currentFlowVal:F2}² * {resistanceVal:F2} W");
            for (int i = 0; i < 5; i++) {
                yield return new WaitForSeconds(0.1f);
                (float avgCurrent, float rmsCurrent, float pacPower) = sec9AverageValueofAlternatingCurrentController.ACMeanRMSPloss.GetMeanRMSPowerValue();
                resultPowerText.SetTexts($"I<sub>avg</sub>={avgCurrent:F2} A" + "\n" +
                    $"I<sub>rms</sub>={rmsCurrent:F2} A" + "\n" +
                    $"P<sub>ac</sub>={pacPower:F2} W");
            }
        }
    }

    /// <summary>
    /// Null panel entries are skipped; the right-hand info area is reset after the panels are
    /// hidden.
    /// </summary>
    private void SetPanelsOff() {
        for (int i = 0; i < subPanels.Count; i++) {
            GameObject panel = subPanels[i];
            if (panel != null) { panel.gameObject.SetActive(false); }
        }
        ResetUiInfoSectionRight();
    }
    /// <summary>
    /// Only IDs 1 to 3 change the text; any other ID leaves the previous text in place.
    /// </summary>
    private void SetMagneticFluxDataDisplayInfo(int directionButtonID) {
        UITMPTextGUIs directionText = GetCurrentSectionInfoUITextFields(1)[0];
        switch (directionButtonID) {
            case 1: directionText.SetTexts("the magnetic flux is at its maximum value."); break;
            case 2: directionText.SetTexts("the magnetic flux is changable"); break;
            case 3: directionText.SetTexts("the magnetic flux is zero"); break;
            default: break;
        }
    }
    /// <summary>
    /// Each click of sub-button 4 runs this again and adds another set of listeners to the same
    /// three sliders.
    /// </summary>
    private void SetMEtricFluxSlidersFnc() {
        List<UISliders> sliders = GetCurrentSectionUISliders(3);
        List<UITMPTextGUIs> textFields = GetCurrentSectionInfoUITextFields(3);
        sliders[0].SetSliderMinMaxValueNumType(0, 10, false);
        sliders[0].SetSliderTexts("†ÿÎ", "A(m²)");
        sliders[1].SetSliderMinMaxValueNumType(0, 5, false);
        sliders[1].SetSliderTexts("†PŠ¤^K †ÿÎ", "B(Wb/m²)");
        sliders[2].SetSliderMinMaxValueNumType(0, 180, true);
        sliders[2].SetSliderTexts("†KvY", " θ°");

        // These locals are updated by the assignment expressions inside the listener calls, so
        // each callback recomputes with the latest value of all three sliders.
        float AVal = GetSliderValue(sliders[0], false);
        float EVal = GetSliderValue(sliders[1], false);
        float angleVal = GetSliderValue(sliders[2], false);
        sliders[0].GetSlider().onValueChanged.AddListener((a) => {
            sec3MagneticFluxController.SetSurfaceScale(GetSliderValue(sliders[0], false));
            UpdateMetricFluxValues(EVal, AVal = GetSliderValue(sliders[0], false), angleVal);
        });
        sliders[1].GetSlider().onValueChanged.AddListener((a) => {
            sec3MagneticFluxController.SetElectricField(GetSliderValue(sliders[1], false));
            UpdateMetricFluxValues(EVal = GetSliderValue(sliders[1], false), AVal, angleVal);
        });
        sliders[2].GetSlider().onValueChanged.AddListener((a) => {
            sec3MagneticFluxController.SetSurfaceAngle(GetSliderValue(sliders[2], false));
            UpdateMetricFluxValues(EVal, AVal, angleVal = GetSliderValue(sliders[2], false));
        });

        textFields[0].SetTexts("Φ = BAcosθ");

        // Converts degrees to radians before taking the cosine. Example: B = 2, A = 3 and θ = 60
        // give cos = 0.5, shown as "= 2.0 x 3.0 x cos 60" and "= 3.0 Wb".
        void UpdateMetricFluxValues(float eval, float aval, float angleval) {
            float value = Mathf.Cos(angleval * Mathf.Deg2Rad);
            Debug.Log(value); 
            textFields[1].SetTexts($"  = {eval:0.0} x {aval:0.0} x cos {angleval}");
            textFields[2].SetTexts($"  = {(eval * aval * value):0.0} Wb");
        }
    }
}
