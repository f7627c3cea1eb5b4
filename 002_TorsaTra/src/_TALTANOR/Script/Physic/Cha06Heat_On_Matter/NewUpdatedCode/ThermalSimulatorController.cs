/*
 * Drives the thermal expansion simulator by mapping the mode dropdown index to one of six
 * calculation strategies and writing user edits into the shared ThermalData. Each run lets the
 * active strategy calculate its unknown, then pushes all values back to the UI manager. It then
 * passes the strategy's formula text, result text and font size to the visualizer. Input events
 * only set a dirty flag, so several edits in one frame cause one recalculation in Update, while a
 * mode change recalculates at once.
 */
using System.Collections.Generic;
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class ThermalSimulatorController : MonoBehaviour
    {
        [SerializeField] private ThermalUIManager uiManager;
        [SerializeField] private ThermalVisualizer visualizer;
        public ThermalData data;
        
        /// <summary>
        /// Keys must match the dropdown's option order, because HandleModeChanged looks strategies
        /// up by the dropdown value.
        /// </summary>
        private Dictionary<int, ICalculationStrategy> _strategies;
        private ICalculationStrategy _currentStrategy;
        private bool _needsUpdate = false;

        private void OnEnable()
        {
            // OnEnable runs before Start, so data is back at its defaults before the first mode is
            // applied. Because data is an asset, other components sharing it also see the reset.
            data.ResetData();
        }

        private void Start()
        {
            // Strategies are built first because the initial HandleModeChanged call below looks
            // them up.
            InitializeStrategies();
            uiManager.Initialize();
            
            // 이벤트 구독
            uiManager.OnInputValueChanged += HandleInputChanged;
            uiManager.OnModeChanged += HandleModeChanged;
            
            // 초기 모드 실행
            HandleModeChanged(uiManager.modeDropdown.value);
        }

        private void InitializeStrategies()
        {
            _strategies = new Dictionary<int, ICalculationStrategy>
            {
                { 0, new FindL2Strategy() },
                { 1, new FindDLStrategy() },
                { 2, new FindL1Strategy() },
                { 3, new FindT2Strategy() },
                { 4, new FindT1Strategy() },
                { 5, new FindDTStrategy() }
            };
        }

        private void HandleModeChanged(int modeIndex)
        {
            // An index with no strategy is ignored, and the previous strategy stays active.
            if (_strategies.TryGetValue(modeIndex, out ICalculationStrategy strategy))
            {
                _currentStrategy = strategy;
                // Re-enabling every formula object first lets the new strategy hide only its own
                // three, so nothing stays hidden from the previous mode.
                uiManager.ResetFormulaObjects();
                _currentStrategy.UpdateUIState(uiManager);
                PerformSimulation();
            }
        }

        private void HandleInputChanged(string id, float value)
        {
            // Unknown ids match no case but still mark the data dirty.
            switch (id)
            {
                case "l1": 
                    data.L1 = value; 
                    break;
                case "l2": 
                    data.L2 = value; 
                    break;
                case "t1": 
                    data.T1 = value; 
                    break;
                case "t2": 
                    data.T2 = value; 
                    break;
                case "dl":
                    data.DL = value; 
                    break;
                case "dt": 
                    data.DT = value; 
                    break;
                case "alpha_coeff":
                    data.AlphaCoefficient = value;
                    break;
                case "alpha_exp":
                    // The exponent is truncated toward zero, so 2.9 becomes 2 and -4.7 becomes -4.
                    data.AlphaExponent = (int)value; 
                    break;
            }
            _needsUpdate = true; 
        }

        private void Update()
        {
            // 한 프레임 내에 여러 변수가 바뀔 수 있으므로 Update 끝에서 계산
            if (!_needsUpdate)
            {
                return;
            }
            _needsUpdate = false;
            PerformSimulation();
        }

        private void PerformSimulation()
        {
            // Until Start has chosen a mode there is no strategy, so nothing is calculated or
            // shown.
            if (_currentStrategy == null)
            {
                return;
            }

            // 공식에 따른 계산
            _currentStrategy.Calculate(data);

            // UI 텍스트 업데이트 (입력창 수치 동기화)
            uiManager.UpdateDisplayValues(data);

            // 시각화 및 수식 텍스트 업데이트
            if (visualizer != null)
            {
                // Calculate has already run, so the result string reads the value cached in this
                // run. The T2 slider is passed through for the microscope view.
                visualizer.UpdateVisuals(
                    data, 
                    _currentStrategy.GetFormulaString(data), 
                    _currentStrategy.GetResultString(data),
                    _currentStrategy.GetFontSize(),
                    uiManager.slider_T2
                );
            }
        }
    }
}
