/*
 * Runs a four-station chemistry lab screen by wiring Unity UI buttons, sliders and dropdowns to a
 * separate visuals component and writing explanatory text for whichever station is active.
 * OnEnable registers the UI listeners and the visuals' events, then applies the starting station
 * without animation. After that, station changes, sample choices and experiment buttons are
 * forwarded to the visuals. The visuals report back through three events: a busy flag that locks
 * the controls, a progress value for the progress slider, and a completion notice that writes the
 * result text. The currentStation field is the shared state that every text lookup and sample
 * choice reads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utilities.TextRenderSystem;

namespace WellaLio.Chemistry
{
    public class BondPropertiesLabController : MonoBehaviour
    {
        /// <summary>
        /// Optional reference: every call into it is guarded by a null check, so without it the
        /// panels and text still switch but nothing is animated or simulated.
        /// </summary>
        [Header("Simulation Visuals")]
        [SerializeField] private BondPropertiesLabVisuals visuals;

        [Header("Starting Station")]
        [SerializeField] private BondPropertyStation startingStation = BondPropertyStation.Thermal;

        /// <summary>
        /// The station whose panel, texts and sample are active. It must be set before ApplyStation
        /// runs, because ApplySelectedSample reads this field and not ApplyStation's parameter.
        /// </summary>
        private BondPropertyStation currentStation;

        [Header("Station UI Panels")]
        [SerializeField] private GameObject thermalPanel;

        [SerializeField] private GameObject solubilityPanel;

        [SerializeField] private GameObject conductivityPanel;

        [SerializeField] private GameObject crystalPanel;

        [Header("Station Buttons")]
        [SerializeField] private Button thermalStationButton;

        [SerializeField] private Button solubilityStationButton;

        [SerializeField] private Button conductivityStationButton;

        [SerializeField] private Button crystalStationButton;

        [Header("Navigation")]
        [SerializeField] private Button previousStationButton;

        [SerializeField] private Button nextStationButton;

        [SerializeField] private Button resetStationButton;

        [Header("Thermal Station")]
        [SerializeField] private Slider thermalEnergySlider;

        [SerializeField] private TMP_Text thermalLevelText;

        [Header("Solubility Station")]
        [Tooltip("Dropdown order: NaCl, CH3OH, CH4, Glucose")]
        [SerializeField] private TMP_Dropdown solubilityDropdown;

        [SerializeField] private Button dissolveButton;

        [Header("Conductivity Station")]
        [Tooltip("Dropdown order: NaCl solution, Sugar solution, CaCl2 solution, HCl solution")]
        [SerializeField] private TMP_Dropdown conductivityDropdown;

        [SerializeField] private Button conductivityTestButton;

        [Header("Crystal Station")]
        [Tooltip("Dropdown order: NaCl, Sugar")]
        [SerializeField] private TMP_Dropdown crystalDropdown;

        [SerializeField] private Button crystallizeButton;

        [Header("General Information")]
        [SerializeField] private TMP_Text sectionTitleText;

        [SerializeField] private TMP_Text stationTitleText;

        [SerializeField] private TMP_Text conceptText;

        [SerializeField] private TMP_Text instructionText;

        [SerializeField] private TMP_Text observationText;

        [SerializeField] private TMP_Text ahaText;

        [Header("Experiment Progress")]
        [SerializeField] private Slider experimentProgressSlider;

        /// <summary>
        /// Listeners are attached before the station is applied, so progress or busy events raised
        /// while the first station is being shown are already handled.
        /// </summary>
        private void OnEnable()
        {
            RegisterUI();
            SubscribeVisualEvents();

            currentStation = startingStation;
            ApplyStation(currentStation, animate: false);
            RefreshAllText();
        }

        /// <summary>
        /// Mirrors OnEnable so that a disabled controller receives no clicks or visual events. The
        /// current station is kept, but the next OnEnable replaces it with startingStation.
        /// </summary>
        private void OnDisable()
        {
            UnregisterUI();
            UnsubscribeVisualEvents();
        }

        private void RegisterUI()
        {
            AddButton(thermalStationButton, SelectThermalStation);
            AddButton(solubilityStationButton, SelectSolubilityStation);
            AddButton(conductivityStationButton, SelectConductivityStation);
            AddButton(crystalStationButton, SelectCrystalStation);

            AddButton(previousStationButton, PreviousStation);
            AddButton(nextStationButton, NextStation);
            AddButton(resetStationButton, ResetCurrentStation);

            AddButton(dissolveButton, RunSolubilityExperiment);
            AddButton(conductivityTestButton, RunConductivityExperiment);
            AddButton(crystallizeButton, RunCrystalExperiment);

            // Removing before adding leaves exactly one copy of the handler, even if RegisterUI
            // runs twice without UnregisterUI in between.
            if (thermalEnergySlider != null)
            {
                thermalEnergySlider.onValueChanged.RemoveListener(OnThermalEnergyChanged);
                thermalEnergySlider.onValueChanged.AddListener(OnThermalEnergyChanged);
            }

            if (solubilityDropdown != null)
            {
                solubilityDropdown.onValueChanged.RemoveListener(OnSolubilitySampleChanged);
                solubilityDropdown.onValueChanged.AddListener(OnSolubilitySampleChanged);
            }

            if (conductivityDropdown != null)
            {
                conductivityDropdown.onValueChanged.RemoveListener(OnConductivitySampleChanged);
                conductivityDropdown.onValueChanged.AddListener(OnConductivitySampleChanged);
            }

            if (crystalDropdown != null)
            {
                crystalDropdown.onValueChanged.RemoveListener(OnCrystalSampleChanged);
                crystalDropdown.onValueChanged.AddListener(OnCrystalSampleChanged);
            }
        }

        private void UnregisterUI()
        {
            RemoveButton(thermalStationButton, SelectThermalStation);
            RemoveButton(solubilityStationButton, SelectSolubilityStation);
            RemoveButton(conductivityStationButton, SelectConductivityStation);
            RemoveButton(crystalStationButton, SelectCrystalStation);

            RemoveButton(previousStationButton, PreviousStation);
            RemoveButton(nextStationButton, NextStation);
            RemoveButton(resetStationButton, ResetCurrentStation);

            RemoveButton(dissolveButton, RunSolubilityExperiment);
            RemoveButton(conductivityTestButton, RunConductivityExperiment);
            RemoveButton(crystallizeButton, RunCrystalExperiment);

            if (thermalEnergySlider != null)
            {
                thermalEnergySlider.onValueChanged.RemoveListener(OnThermalEnergyChanged);
            }

            if (solubilityDropdown != null)
            {
                solubilityDropdown.onValueChanged.RemoveListener(OnSolubilitySampleChanged);
            }

            if (conductivityDropdown != null)
            {
                conductivityDropdown.onValueChanged.RemoveListener(OnConductivitySampleChanged);
            }

            if (crystalDropdown != null)
            {
                crystalDropdown.onValueChanged.RemoveListener(OnCrystalSampleChanged);
            }
        }

        /// <summary>
        /// Skips unassigned buttons. The remove-then-add pair keeps the handler registered once,
        /// because a method-group delegate for the same target and method compares equal to the one
        /// already added.
        /// </summary>
        private void AddButton(Button button, UnityEngine.Events.UnityAction callback)
        {
            if (button == null)
            {
                return;
            }

            button.onClick.RemoveListener(callback);
            button.onClick.AddListener(callback);
        }

        /// <summary>
        /// Null-tolerant counterpart of AddButton. Removing a listener that was never added has no
        /// effect.
        /// </summary>
        private void RemoveButton(Button button, UnityEngine.Events.UnityAction callback)
        {
            if (button == null)
            {
                return;
            }

            button.onClick.RemoveListener(callback);
        }

        /// <summary>
        /// These are C# events, so this method is paired with UnsubscribeVisualEvents in OnDisable;
        /// otherwise the visuals would keep calling into a disabled controller.
        /// </summary>
        private void SubscribeVisualEvents()
        {
            if (visuals == null)
            {
                return;
            }

            visuals.BusyChanged += OnBusyChanged;
            visuals.ProgressChanged += OnExperimentProgress;
            visuals.ExperimentCompleted += OnExperimentCompleted;
        }

        private void UnsubscribeVisualEvents()
        {
            if (visuals == null)
            {
                return;
            }

            visuals.BusyChanged -= OnBusyChanged;
            visuals.ProgressChanged -= OnExperimentProgress;
            visuals.ExperimentCompleted -= OnExperimentCompleted;
        }

        public void SelectThermalStation()
        {
            SelectStation(BondPropertyStation.Thermal);
        }

        public void SelectSolubilityStation()
        {
            SelectStation(BondPropertyStation.Solubility);
        }

        public void SelectConductivityStation()
        {
            SelectStation(BondPropertyStation.Conductivity);
        }

        public void SelectCrystalStation()
        {
            SelectStation(BondPropertyStation.Crystal);
        }

        /// <summary>
        /// Selecting the station that is already current does nothing, so there is no re-animation
        /// and the text and progress slider keep their state. Otherwise the panels, visuals, sample
        /// and every text block are refreshed.
        /// </summary>
        public void SelectStation(BondPropertyStation station)
        {
            if (station == currentStation)
            {
                return;
            }

            currentStation = station;
            ApplyStation(station, animate: true);
            RefreshAllText();
        }

        /// <summary>
        /// Treats the station as an index from 0 to 3 and clamps out-of-range input. For example, 5
        /// becomes 3 and -1 becomes 0 before the cast to BondPropertyStation.
        /// </summary>
        public void SelectStation(int index)
        {
            index = Mathf.Clamp(index, 0, 3);
            SelectStation((BondPropertyStation)index);
        }

        public void PreviousStation()
        {
            // Stops at the first station instead of wrapping. At index 0 this gives max(0, -1) =
            // 0, which equals the current station, so SelectStation returns without doing
            // anything.
            int index = Mathf.Max(0, (int)currentStation - 1);
            SelectStation(index);
        }

        public void NextStation()
        {
            // Stops at index 3 in the same way. At the last station min(3, 4) = 3, so the click
            // has no effect.
            int index = Mathf.Min(3, (int)currentStation + 1);
            SelectStation(index);
        }

        /// <summary>
        /// Exactly one panel ends up active, and the others are hidden. The visuals are told to
        /// show the station, then receive the station's current sample or thermal level, so they
        /// match the UI.
        /// </summary>
        private void ApplyStation(BondPropertyStation station, bool animate)
        {
            SetPanel(thermalPanel, station == BondPropertyStation.Thermal);
            SetPanel(solubilityPanel, station == BondPropertyStation.Solubility);
            SetPanel(conductivityPanel, station == BondPropertyStation.Conductivity);
            SetPanel(crystalPanel, station == BondPropertyStation.Crystal);

            if (visuals != null)
            {
                visuals.ShowStation(station, animate);
            }

            ApplySelectedSample();

            if (experimentProgressSlider != null)
            {
                // SetValueWithoutNotify clears the bar for the new station without firing the
                // slider's value-changed event.
                experimentProgressSlider.SetValueWithoutNotify(0f);
            }
        }

        private void SetPanel(GameObject panel, bool value)
        {
            if (panel != null)
            {
                panel.SetActive(value);
            }
        }

        /// <summary>
        /// Clamps to 0..1 even if the slider's range is wider. The visuals and the level text then
        /// receive the same clamped value.
        /// </summary>
        private void OnThermalEnergyChanged(float value)
        {
            value = Mathf.Clamp01(value);

            if (visuals != null)
            {
                visuals.SetThermalLevel(value);
            }

            UpdateThermalText(value);
        }

        /// <summary>
        /// Maps the value to one of three level words using the same cut-offs as
        /// GetThermalObservation. The lower bounds are inclusive: 0.29 falls in the first band,
        /// 0.30 and 0.69 in the middle band, and 0.70 or more in the top band.
        /// </summary>
        private void UpdateThermalText(float value)
        {
            string level;
            if (value < 0.30f)
            {
                level = "কম";
            }
            else if (value < 0.70f)
            {
                level = "মাঝারি";
            }
            else
            {
                level = "উচ্চ";
            }

            // This writes both the level label and the shared observation text, so it replaces any
            // earlier observation.
            SetBn(thermalLevelText, "তাপীয় শক্তি: " + level);
            SetBn(observationText, GetThermalObservation(value));
        }

        /// <summary>
        /// Each band returns a fixed observation string. The thresholds 0.30 and 0.70 must stay in
        /// step with those in UpdateThermalText, or the label and the observation will disagree.
        /// </summary>
        private string GetThermalObservation(float value)
        {
            if (value < 0.30f)
            {
                return "দুই নমুনার কণাই কম্পিত হচ্ছে। আয়নিক নমুনায় আয়নগুলো এখনও শক্ত জালকে আবদ্ধ রয়েছে।";
            }

            if (value < 0.70f)
            {
                return "সমযোজী আণবিক নমুনার পৃথক অণুগুলো একে অপরের থেকে দ্রুত দূরে সরে যাচ্ছে, কিন্তু আয়নিক জালক এখনও তুলনামূলকভাবে অক্ষত।";
            }

            return "এখন তাপীয় শক্তি এত বেশি হয়েছে যে আয়নিক জালকের শক্তিশালী তড়িৎস্থির আকর্ষণও অতিক্রম হতে শুরু করেছে।";
        }

        /// <summary>
        /// The index is clamped to 0..3 before the cast, so an extra dropdown entry is treated as
        /// the last sample. Without visuals, neither the sample nor the text changes.
        /// </summary>
        private void OnSolubilitySampleChanged(int index)
        {
            if (visuals == null)
            {
                return;
            }

            visuals.SetSolubilitySample((SolubilitySample)Mathf.Clamp(index, 0, 3));
            SetBn(observationText, "নমুনাটি পানিতে যোগ করে কণাগুলোর আচরণ পর্যবেক্ষণ করো।");
        }

        /// <summary>
        /// Starts the run in the visuals and at once writes an "observe" prompt. The result text
        /// arrives later through OnExperimentCompleted.
        /// </summary>
        public void RunSolubilityExperiment()
        {
            if (visuals == null)
            {
                return;
            }

            visuals.RunSolubilityExperiment();
            SetBn(observationText, "পানির আংশিক ধনাত্মক ও ঋণাত্মক প্রান্তের সঙ্গে দ্রবের কণাগুলোর পারস্পরিক ক্রিয়া লক্ষ্য করো।");
        }

        /// <summary>
        /// Same pattern as the solubility handler: the index is clamped to 0..3, cast to
        /// ConductivitySample, and the observation is replaced with a prompt.
        /// </summary>
        private void OnConductivitySampleChanged(int index)
        {
            if (visuals == null)
            {
                return;
            }

            visuals.SetConductivitySample((ConductivitySample)Mathf.Clamp(index, 0, 3));
            SetBn(observationText, "Circuit চালু করে দেখো দ্রবণে চলনশীল charged particle আছে কি না।");
        }

        /// <summary>
        /// The visuals drive the run. Completion is reported through the ExperimentCompleted event,
        /// which writes the sample-specific result.
        /// </summary>
        public void RunConductivityExperiment()
        {
            if (visuals == null)
            {
                return;
            }

            visuals.RunConductivityExperiment();
            SetBn(observationText, "Bulb এবং দ্রবণের কণাগুলোর গতি একই সঙ্গে পর্যবেক্ষণ করো।");
        }

        /// <summary>
        /// Clamps to 0..1 because the crystal station has two samples. For example, index 2 is
        /// treated as 1.
        /// </summary>
        private void OnCrystalSampleChanged(int index)
        {
            if (visuals == null)
            {
                return;
            }

            visuals.SetCrystalSample((CrystalSample)Mathf.Clamp(index, 0, 1));
            SetBn(observationText, "দ্রবণে ছড়িয়ে থাকা কণাগুলো কীভাবে ordered structure তৈরি করে তা পর্যবেক্ষণ করো।");
        }

        /// <summary>
        /// The prompt written here stays until OnExperimentCompleted replaces it with the result
        /// for the chosen crystal sample.
        /// </summary>
        public void RunCrystalExperiment()
        {
            if (visuals == null)
            {
                return;
            }

            visuals.RunCrystallization();
            SetBn(observationText, "দ্রাবক কমার সঙ্গে সঙ্গে প্রথমে কেন্দ্রের দিকে nucleation এবং পরে ordered crystal growth লক্ষ্য করো।");
        }

        /// <summary>
        /// Resets the visuals first, then the controller's own state. Only the thermal station has
        /// a control to reset; the dropdown selections of the other stations are kept.
        /// </summary>
        public void ResetCurrentStation()
        {
            if (visuals != null)
            {
                visuals.ResetCurrentStation();
            }

            if (currentStation == BondPropertyStation.Thermal && thermalEnergySlider != null)
            {
                // SetValueWithoutNotify does not fire OnThermalEnergyChanged, so the visuals are
                // not sent a thermal level here and the text is updated directly instead.
                thermalEnergySlider.SetValueWithoutNotify(0f);
                UpdateThermalText(0f);
            }

            // For the thermal station this writes the thermal text a second time, reading the
            // slider's new value of 0. For the other stations it restores the generic prompt in
            // the observation text.
            RefreshAllText();
        }

        /// <summary>
        /// Pushes the current control values into the visuals for the active station only. Missing
        /// controls fall back to 0, which is the first sample or the lowest thermal level.
        /// </summary>
        private void ApplySelectedSample()
        {
            if (visuals == null)
            {
                return;
            }

            switch (currentStation)
            {
                case BondPropertyStation.Thermal:
                    float thermal = thermalEnergySlider != null ? thermalEnergySlider.value : 0f;
                    visuals.SetThermalLevel(thermal);
                    break;

                case BondPropertyStation.Solubility:
                    // Unlike OnSolubilitySampleChanged, this does not clamp the index, so the
                    // dropdown and enum orders are relied on directly.
                    visuals.SetSolubilitySample((SolubilitySample)(solubilityDropdown != null ? solubilityDropdown.value : 0));
                    break;

                case BondPropertyStation.Conductivity:
                    visuals.SetConductivitySample((ConductivitySample)(conductivityDropdown != null ? conductivityDropdown.value : 0));
                    break;

                case BondPropertyStation.Crystal:
                    visuals.SetCrystalSample((CrystalSample)(crystalDropdown != null ? crystalDropdown.value : 0));
                    break;
            }
        }

        /// <summary>
        /// Locks or unlocks every button and the thermal slider together while the visuals report
        /// busy. The three dropdowns are left as they are.
        /// </summary>
        private void OnBusyChanged(bool busy)
        {
            SetInteractable(thermalStationButton, !busy);
            SetInteractable(solubilityStationButton, !busy);
            SetInteractable(conductivityStationButton, !busy);
            SetInteractable(crystalStationButton, !busy);

            SetInteractable(previousStationButton, !busy);
            SetInteractable(nextStationButton, !busy);
            SetInteractable(resetStationButton, !busy);

            SetInteractable(dissolveButton, !busy);
            SetInteractable(conductivityTestButton, !busy);
            SetInteractable(crystallizeButton, !busy);

            if (thermalEnergySlider != null)
            {
                thermalEnergySlider.interactable = !busy;
            }
        }

        /// <summary>
        /// Clamps the reported value to 0..1 before showing it. For example, 1.2 is shown as a full
        /// bar.
        /// </summary>
        private void OnExperimentProgress(float value)
        {
            if (experimentProgressSlider == null)
            {
                return;
            }

            experimentProgressSlider.value = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Completion events for any station other than the current one are ignored, so a finished
        /// run cannot write its result over another station's text.
        /// </summary>
        private void OnExperimentCompleted(BondPropertyStation station)
        {
            if (station != currentStation)
            {
                return;
            }

            SetBn(observationText, GetCompletedObservation(station));
        }

        /// <summary>
        /// Rewrites all the general text blocks for currentStation. The section title is the same
        /// for every station.
        /// </summary>
        private void RefreshAllText()
        {
            SetBn(sectionTitleText, "৫.১২ আয়নিক ও সমযোজী যৌগের বৈশিষ্ট্য");
            SetBn(stationTitleText, GetStationTitle());
            SetBn(conceptText, GetConceptText());
            SetBn(instructionText, GetInstructionText());
            SetBn(ahaText, GetAhaText());

            // Only the thermal station has a live observation, derived from the slider value. The
            // other stations show a generic prompt until an experiment completes.
            switch (currentStation)
            {
                case BondPropertyStation.Thermal:
                    float thermal = thermalEnergySlider != null ? thermalEnergySlider.value : 0f;
                    UpdateThermalText(thermal);
                    break;

                default:
                    SetBn(observationText, "পরীক্ষাটি চালিয়ে পর্যবেক্ষণ করো।");
                    break;
            }
        }

        /// <summary>
        /// The default branch covers the crystal station and any value outside the four named
        /// stations. The same layout is used in GetConceptText, GetInstructionText and GetAhaText.
        /// </summary>
        private string GetStationTitle()
        {
            switch (currentStation)
            {
                case BondPropertyStation.Thermal:
                    return "পরীক্ষা ১ - গলনাঙ্ক ও স্ফুটনাঙ্ক";

                case BondPropertyStation.Solubility:
                    return "পরীক্ষা ২ - দ্রাব্যতা";

                case BondPropertyStation.Conductivity:
                    return "পরীক্ষা ৩ - বিদ্যুৎ পরিবাহিতা";

                default:
                    return "পরীক্ষা ৪ - কেলাস গঠন";
            }
        }

        private string GetConceptText()
        {
            switch (currentStation)
            {
                case BondPropertyStation.Thermal:
                    return "আয়নিক যৌগে বিপরীত আধানযুক্ত আয়নগুলোর মধ্যে শক্তিশালী তড়িৎস্থির আকর্ষণ থাকে। আণবিক সমযোজী পদার্থে পৃথক অণুগুলোর মধ্যকার আকর্ষণ তুলনামূলকভাবে দুর্বল।";

                case BondPropertyStation.Solubility:
                    return "পানি একটি পোলার সমযোজী দ্রাবক। পানির আংশিক ধনাত্মক ও ঋণাত্মক প্রান্ত আয়ন বা পোলার কণার সঙ্গে আকর্ষণ সৃষ্টি করতে পারে।";

                case BondPropertyStation.Conductivity:
                    return "বিদ্যুৎ পরিবহনের জন্য দ্রবণে চলনশীল charged particle প্রয়োজন। শুধু কোনো পদার্থ পানিতে দ্রবীভূত হওয়াই যথেষ্ট নয়।";

                default:
                    return "দ্রাবক কমে গেলে বা দ্রবণ ঠান্ডা হলে দ্রবীভূত কণাগুলো ordered arrangement তৈরি করে কেলাস গঠন করতে পারে।";
            }
        }

        private string GetInstructionText()
        {
            switch (currentStation)
            {
                case BondPropertyStation.Thermal:
                    return "Thermal Energy slider ধীরে ধীরে বাড়াও এবং আয়নিক lattice ও পৃথক covalent molecule-এর আচরণ তুলনা করো।";

                case BondPropertyStation.Solubility:
                    return "একটি sample নির্বাচন করে পানিতে যোগ করো। কণা ছড়িয়ে যায়, ion-এ ভেঙে যায়, নাকি cluster অবস্থায় থাকে তা লক্ষ্য করো।";

                case BondPropertyStation.Conductivity:
                    return "একটি aqueous solution নির্বাচন করে circuit চালু করো। Bulb-এর পাশাপাশি positive ও negative charge carrier-এর directed motion দেখো।";

                default:
                    return "NaCl অথবা sugar নির্বাচন করে crystallization শুরু করো। Random particle থেকে ordered crystal তৈরি হওয়া পর্যবেক্ষণ করো।";
            }
        }

        private string GetAhaText()
        {
            switch (currentStation)
            {
                case BondPropertyStation.Thermal:
                    return "মূল উপলব্ধি: শক্তিশালী particle-particle attraction অতিক্রম করতে বেশি thermal energy প্রয়োজন।";

                case BondPropertyStation.Solubility:
                    return "মূল উপলব্ধি: ionic/covalent নামের পাশাপাশি polarity এবং solvent-particle attraction দ্রাব্যতা নির্ধারণ করে।";

                case BondPropertyStation.Conductivity:
                    return "মূল উপলব্ধি: দ্রবণ বিদ্যুৎ পরিবহন করে তখনই, যখন সেখানে চলনশীল charged particle থাকে।";

                default:
                    return "মূল উপলব্ধি: crystal মানেই ionic নয়; ionic lattice এবং molecular crystal উভয়ই ordered solid তৈরি করতে পারে।";
            }
        }

        /// <summary>
        /// Chooses the result text by the station that completed. The thermal station has no
        /// separate result, so it reuses the observation for the slider's current value.
        /// </summary>
        private string GetCompletedObservation(BondPropertyStation station)
        {
            switch (station)
            {
                case BondPropertyStation.Solubility:
                    return GetSolubilityResult();

                case BondPropertyStation.Conductivity:
                    return GetConductivityResult();

                case BondPropertyStation.Crystal:
                    return GetCrystalResult();

                default:
                    return GetThermalObservation(thermalEnergySlider != null ? thermalEnergySlider.value : 0f);
            }
        }

        /// <summary>
        /// Reads the dropdown's value at completion time rather than the sample sent when the run
        /// started. The default branch covers the fourth sample and any higher index.
        /// </summary>
        private string GetSolubilityResult()
        {
            SolubilitySample sample = (SolubilitySample)(solubilityDropdown != null ? solubilityDropdown.value : 0);

            switch (sample)
            {
                case SolubilitySample.SodiumChloride:
                    return "NaCl জালক ভেঙে Na⁺ ও Cl⁻ আয়ন পানির মধ্যে পৃথকভাবে ছড়িয়ে গেছে। পানির dipole আয়নগুলোর চারপাশে orient হয়েছে।";

                case SolubilitySample.Methanol:
                    return "পোলার CH₃OH অণু পানির পোলার অণুর সঙ্গে আকর্ষণ তৈরি করে দ্রবণে ছড়িয়ে গেছে।";

                case SolubilitySample.Methane:
                    return "CH₄ nonpolar হওয়ায় পানির সঙ্গে পর্যাপ্ত আকর্ষণ তৈরি হয়নি; molecule-গুলো cluster হিসেবেই থেকে গেছে।";

                default:
                    return "Glucose দ্রবণে neutral molecule হিসেবেই ছড়িয়ে গেছে; দ্রবীভূত হলেও এটি ion-এ বিভক্ত হয়নি।";
            }
        }

        /// <summary>
        /// Uses the same lookup as GetSolubilityResult: the dropdown value is read now, and any
        /// index past the third named sample gets the final text.
        /// </summary>
        private string GetConductivityResult()
        {
            ConductivitySample sample = (ConductivitySample)(conductivityDropdown != null ? conductivityDropdown.value : 0);

            switch (sample)
            {
                case ConductivitySample.SodiumChlorideSolution:
                    return "Na⁺ ও Cl⁻ বিপরীত electrode-এর দিকে directed motion করেছে এবং bulb জ্বলেছে।";

                case ConductivitySample.SugarSolution:
                    return "Sugar molecule পানিতে থাকলেও neutral; কোনো directed charge carrier নেই, তাই bulb জ্বলেনি।";

                case ConductivitySample.CalciumChlorideSolution:
                    return "Ca²⁺ ও Cl⁻ আয়ন দ্রবণে চলনশীল হওয়ায় current flow হয়েছে।";

                default:
                    return "HCl পানিতে H⁺ ও Cl⁻ আয়ন তৈরি করায় দ্রবণ বিদ্যুৎ পরিবহন করেছে।";
            }
        }

        /// <summary>
        /// Compares only against 0. An index of 0 gives the first text, and every other index gives
        /// the second.
        /// </summary>
        private string GetCrystalResult()
        {
            int index = crystalDropdown != null ? crystalDropdown.value : 0;

            if (index == 0)
            {
                return "Na⁺ ও Cl⁻ alternating ordered lattice তৈরি করেছে।";
            }

            return "Neutral sugar molecule-গুলো ordered molecular crystal তৈরি করেছে। তাই crystal হওয়া শুধু ionic compound-এর বৈশিষ্ট্য নয়।";
        }

        /// <summary>
        /// Does nothing when no text field is assigned. Otherwise every string passes through
        /// MultiLangText.Process before it is shown.
        /// </summary>
        private void SetBn(TMP_Text target, string value)
        {
            if (target == null)
            {
                return;
            }

            target.text = MultiLangText.Process(value);
        }

        /// <summary>
        /// Null-tolerant helper so that unassigned buttons can be passed in the busy toggling
        /// without extra checks.
        /// </summary>
        private void SetInteractable(Button button, bool value)
        {
            if (button != null)
            {
                button.interactable = value;
            }
        }
    }
}
