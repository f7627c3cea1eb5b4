/*
 * Demonstrates work as W = F·d·cosθ with a car pulled by a force at an angle. Force, distance and
 * angle each come from a slider paired with a text field and land in three private fields that the
 * other methods read. Update rewrites the formula texts and, while running, moves the car.
 * LateUpdate then redraws the force arrow, its horizontal component, the angle arc and the finish
 * line, and scales the rocket with the force. The start button returns the car to its recorded
 * position and drives it rightward until it reaches the distance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;

namespace _TALTANOR.Script.Physic.Chapter4Work_Energy_Power
{
    public class WorkSimulationControl : MonoBehaviour
    {
        [Header("Main Objects")]
        public Transform carParent; 
        public Transform finishLine;
        public Transform[] carWheels; 
        [FormerlySerializedAs("Rocket")] public Transform rocket;

        [Header("Vector: Force (Red)")]
        public Transform forcePivot; 
        public LineRenderer forceLine;
        public Transform forceHead;

        [Header("Vector: Component (Green)")]
        public Transform comPivot;
        public LineRenderer compLine;
        public Transform compHead;

        [Header("Angle Arc")]
        public LineRenderer arcLine; 

        [Header("UI Controls")]
        public Slider sliderForce;
        public Slider sliderDist;
        public Slider sliderAngle;
        public Button btnStart;
        public Button btnReset;

        [Header("Input system")]
        public TMP_InputField forceInputField;
        public TMP_InputField distanceInputField;
        public TMP_InputField angleInputField;

        [Header("UI Text Display")]
        public TMP_Text calculationTextVal;
        public TMP_Text txtResult;

        [Header("Labels")]
        [FormerlySerializedAs("forceDirectionText")] public TextMeshProUGUI forceDirectionText;
        public TextMeshProUGUI angleText;
        public TextMeshProUGUI distanceText;
        public TextMeshProUGUI cosThetaText;

        // Internal
        private float _force, _distance, _angle;
        public bool _isSimulating = false;
        private Vector3 _initialCarPos;
        public float wheelRadius = 0.35f; 
        /// <summary>
        /// Rocket scale captured in Start and passed on every LateUpdate as the base for
        /// force-based scaling.
        /// </summary>
        private Vector3 _baseScale;

        void Awake()
        {
            // Runs before Start, so the scene position is recorded here before the car is reset to
            // it; the slider writes that follow fire their handlers, which write the
            // input field texts.
            _initialCarPos = carParent.position;
            ResetSimulation();
        }

        void Start()
        {
            // Captured after Awake has already reset the car, so this is the same position that
            // was set in the scene.
            _initialCarPos = carParent.position;
            btnStart.onClick.AddListener(StartSimulation);
            btnReset.onClick.AddListener(ResetSimulation);
            
            forceLine.useWorldSpace = true;
            compLine.useWorldSpace = true;
            arcLine.useWorldSpace = true;
            _baseScale = rocket.localScale;
            // The three handler calls at its end are what first copy the slider values set by
            // Awake into the fields and texts, since no listener existed when Awake wrote them.
            SetupInputListeners();
        }

        void SetupInputListeners()
        {
            // 1. FORCE
            sliderForce.onValueChanged.AddListener(OnForceSliderChanged);
            // Fields apply only when editing ends, so partial typing never moves the slider.
            forceInputField.onEndEdit.AddListener(OnForceInputChanged);

            // 2. DISTANCE
            sliderDist.onValueChanged.AddListener(OnDistSliderChanged);
            distanceInputField.onEndEdit.AddListener(OnDistInputChanged);

            // 3. ANGLE
            sliderAngle.onValueChanged.AddListener(OnAngleSliderChanged);
            angleInputField.onEndEdit.AddListener(OnAngleInputChanged);

            // Initialize Display
            OnForceSliderChanged(sliderForce.value);
            OnDistSliderChanged(sliderDist.value);
            OnAngleSliderChanged(sliderAngle.value);
        }

        // --- INPUT HANDLERS ---
        void OnForceSliderChanged(float val) 
        { 
            _force = val; 
            forceInputField.text = _force.ToString("F1"); // 1 decimal
        }

        void OnForceInputChanged(string text)
        {
            // Unparsable text is ignored and left as typed. A parsed value is clamped to the
            // slider range, and setting the slider fires OnForceSliderChanged, which writes the
            // same text.
            if (float.TryParse(text, out float val))
            {
                val = Mathf.Clamp(val, sliderForce.minValue, sliderForce.maxValue);
                _force = val;
                sliderForce.value = _force; 
                forceInputField.text = _force.ToString("F1");
            }
        }

        void OnDistSliderChanged(float val) 
        { 
            _distance = val; 
            distanceInputField.text = _distance.ToString("F1");
        }

        void OnDistInputChanged(string text)
        {
            if (float.TryParse(text, out float val))
            {
                val = Mathf.Clamp(val, sliderDist.minValue, sliderDist.maxValue);
                _distance = val;
                sliderDist.value = _distance; 
                distanceInputField.text = _distance.ToString("F1");
            }
        }

        void OnAngleSliderChanged(float val) 
        { 
            _angle = val; 
            // The stored angle keeps any fraction from the slider; only the text is rounded.
            angleInputField.text = _angle.ToString("F0"); // Angle usually looks better as Integer
        }

        void OnAngleInputChanged(string text)
        {
            if (float.TryParse(text, out float val))
            {
                val = Mathf.Clamp(val, sliderAngle.minValue, sliderAngle.maxValue);
                _angle = val;
                sliderAngle.value = _angle;
                angleInputField.text = _angle.ToString("F0");
            }
        }

        void Update()
        {
            UpdateUIText();
            if (_isSimulating) MoveCar();
        }

        void LateUpdate()
        {
            UpdateVisuals();
            
            ScaleUtils.LerpScaleByForce(rocket, _baseScale, _force, 90f, 4.5f, 10f);
        }

        void UpdateVisuals()
        {
            float angleRad = _angle * Mathf.Deg2Rad;
            // The red arrow has a fixed length of 2 whatever the force; only its direction follows
            // the angle, rotated about Z from +X.
            float forceLen = 2.0f; 
            Vector3 dir = Quaternion.Euler(0, 0, _angle) * Vector3.right; 

            // 1. Force Vector
            Vector3 fStart = forcePivot.position;
            Vector3 fEnd = fStart + (dir * forceLen);
            
            forceLine.SetPosition(0, fStart);
            forceLine.SetPosition(1, fEnd);
            forceHead.position = fEnd;
            // The head is turned to the angle minus 90, so at 0° it matches the component head's
            // fixed -90.
            forceHead.rotation = Quaternion.Euler(0, 0, _angle - 90);

            // 2. Component Vector
            if(_angle >= 89.9f) 
            {
                compLine.gameObject.SetActive(false);
                compHead.gameObject.SetActive(false);
                cosThetaText.gameObject.SetActive(false);
            }
            else
            {
                compLine.gameObject.SetActive(true);
                compHead.gameObject.SetActive(true);
                cosThetaText.gameObject.SetActive(true);

                // The component is the arrow's projection on X: at 30° it is 2·cos30° ≈ 1.73 long.
                // At 89.9° and above the whole group is hidden instead.
                float compLen = forceLen * Mathf.Cos(angleRad);
                Vector3 cStart = comPivot.position;
                Vector3 cEnd = cStart + (Vector3.right * compLen);

                compLine.SetPosition(0, cStart);
                compLine.SetPosition(1, cEnd);
                compHead.position = cEnd;
                compHead.rotation = Quaternion.Euler(0, 0, -90);
            }

            // 3. Angle Arc
            DrawArc(_angle);

            // 4. Finish Line
            finishLine.position = new Vector3(_distance, finishLine.position.y, finishLine.position.z);
        }

        void DrawArc(float ang)
        {
            // Below 5° the arc is hidden.
            if (ang < 5f) { arcLine.enabled = false; return; }
            arcLine.enabled = true;
            
            Vector3 center = forcePivot.position;
            int segments = 20;
            arcLine.positionCount = segments;
            
            for(int i=0; i<segments; i++)
            {
                // Dividing by segments - 1 makes t run from 0 to 1 inclusive, so the 20 points
                // span exactly 0 to ang degrees on a radius of 1.3 around the force pivot.
                float t = (float)i / (segments - 1);
                float currentAngle = t * ang * Mathf.Deg2Rad;
                float x = Mathf.Cos(currentAngle) * 1.3f; // Radius
                float y = Mathf.Sin(currentAngle) * 1.3f;
                arcLine.SetPosition(i, center + new Vector3(x, y, 0));
            }
        }

        void MoveCar()
        {
            // No horizontal component at 90 degrees
            if(_angle >= 89.9f) { _isSimulating = false; return; }

            // Move X
            if (carParent.position.x < _distance)
            {
                // Speed is force/5 units per second with no cosθ factor, so 10 N moves 2 units/s.
                // The check uses world X, the same axis the finish line is placed on, and the run
                // ends on the first frame at or past the distance.
                carParent.Translate(Vector3.right * _force/5 * Time.deltaTime);
            }
            else
            {
                _isSimulating = false;
            }
            // Rotate Wheels locally around their axis
            RotateWheelsLocal(_force/5);
        }

        void RotateWheelsLocal(float angleDelta)
        {
            // Wheels turn force/5 degrees about local X each frame, not scaled by frame time, and
            // still turn on the frame the car stops.
            Quaternion deltaRot = Quaternion.Euler(angleDelta, 0, 0);
            foreach (var w in carWheels)
            {
                if (w) w.localRotation = w.localRotation * deltaRot; 
            }
        }

        void UpdateUIText()
        {
            // 1. Calculation Breakdown: F * d * cos(θ)
            calculationTextVal.text = $"{_force:F2} N * {_distance:F2} m * cos({_angle:F0}°)";

            // 2. Result
            float angleRad = _angle * Mathf.Deg2Rad;
            // With the reset defaults: 10 × 10 × cos30° = 86.60 J.
            float res = _force * _distance * Mathf.Cos(angleRad);
            txtResult.text = $"Work (W) = {res:F2} J";

            // 3. Labels
            forceDirectionText.text = $"F={_force:F2} N";
            angleText.text = $"{_angle:F0}°";
            distanceText.text = $"s={_distance:F2} m";
            cosThetaText.text = "F cosθ";
        }

        void StartSimulation() 
        { 
            // Reset car to start position before starting
            carParent.position = _initialCarPos;
            // The car is moved back first, so starting after a finished run begins from the
            // recorded position rather than from the finish.
            _isSimulating = true; 
        }

        void ResetSimulation() 
        { 
            _isSimulating = false; 
            carParent.position = _initialCarPos; 
            // After Start these writes fire the slider handlers, which update the fields and
            // texts; a slider already at the target value fires nothing.
            sliderForce.value = 10f;
            sliderDist.value = 10f;
            sliderAngle.value = 30f;
        }
    }
}
