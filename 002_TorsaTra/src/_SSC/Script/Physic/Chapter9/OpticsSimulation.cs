/*
 * Simulates a light ray crossing a horizontal boundary at the origin, with the normal along the Y
 * axis. It draws the incident ray, the refracted or reflected ray, and an arc marking the angle of
 * incidence. A dropdown picks whether the ray enters from the top medium or the bottom one, and
 * three sliders set the angle and the two refractive indices. Each slider echoes its value into a
 * paired input field and reruns UpdateSimulation, and each input field feeds back into its slider
 * at the end of an edit. ResetValueSetup restores the defaults on enable and again at the end of
 * Start.
 */
namespace _SSC.Script.Physic.Chapter9
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class OpticsSimulation : MonoBehaviour
    {
        /// <summary>
        /// UpdateSimulation casts the dropdown index directly to this enum: index 0 is
        /// LightToDense, 1 is DenseToLight, and any other index falls through to the DenseToLight
        /// branch.
        /// </summary>
        private enum Mode
        {
            LightToDense,
            DenseToLight,
        }

        [Header("UI Controls")] public TMP_Dropdown modeDropdown;
        public Slider angleIncidence;
        public Slider n1Slider;
        public Slider n2Slider;

        [Header("UI Controls (Input Fields)")] public TMP_InputField angleIncidenceInput;
        public TMP_InputField n1Input;
        public TMP_InputField n2Input;

        [Header("Text Displays")] public TextMeshProUGUI transverseAngle;
        public TextMeshProUGUI refractionAngle;
        public TextMeshProUGUI statusText;
        public TextMeshProUGUI mathEquation;

        /// <summary>
        /// These are the panels for each mode. ToggleSystem shows only the entry whose index
        /// matches the mode, 0 for LightToDense and 1 for DenseToLight.
        /// </summary>
        public GameObject[] modeObjects;

        [Header("Rays")] public LineRenderer incidentLine;
        public LineRenderer resultLine;

        [Header("Angle Arc")] public LineRenderer angleArc;
        public float rayLength = 5f;
        public int arcSegments = 40;
        public float arcRadius = 1.2f;

        /// <summary>
        /// ResetValueSetup applies these values to the sliders and, formatted, to the input fields.
        /// </summary>
        private float _defultAngle = 30f;
        private float _defultn1 = 1f;
        private float _defultn2 = 1.5f;

        private void OnEnable()
        {
            // On the first enable, OnEnable runs before Start, so the listeners are not attached
            // yet and only the explicit UpdateSimulation inside ResetValueSetup redraws. On later
            // enables the listeners also fire.
            ResetValueSetup();
        }

        private void Start()
        {
            modeDropdown.onValueChanged.AddListener((_ => UpdateSimulation()));

            // Each slider writes its value back to its input field (the angle to one decimal, the
            // indices to two) before redrawing, so field and slider stay in step while the slider
            // is dragged.
            angleIncidence.onValueChanged.AddListener((val =>
            {
                angleIncidenceInput.text = val.ToString("F1");
                UpdateSimulation();
            }));
            n1Slider.onValueChanged.AddListener((val =>
            {
                n1Input.text = val.ToString("F2");
                UpdateSimulation();
            }));
            n2Slider.onValueChanged.AddListener((val =>
            {
                n2Input.text = val.ToString("F2");
                UpdateSimulation();
            }));

            angleIncidenceInput.onEndEdit.AddListener((val => SyncSlider(val, angleIncidence)));
            n1Input.onEndEdit.AddListener((val => SyncSlider(val, n1Slider)));
            n2Input.onEndEdit.AddListener((val => SyncSlider(val, n2Slider)));

            UpdateSimulation();
            // This runs after the listeners are attached, so changing the slider values here also
            // fires them, which refreshes the input fields and redraws.
            ResetValueSetup();
        }

        /// <summary>
        /// Parsed text is clamped to the slider's range and set without firing the slider's
        /// listener, so the field keeps the text as typed. Text that does not parse leaves the
        /// slider alone. In both cases the simulation is redrawn from the current slider values.
        /// </summary>
        private void SyncSlider(string text, Slider slider)
        {
            if (float.TryParse(text, out var val))
            {
                val = Mathf.Clamp(val, slider.minValue, slider.maxValue);
                slider.SetValueWithoutNotify(val);
            }

            UpdateSimulation();
        }

        /// <summary>
        /// All inputs are read from the sliders, not from the fields, so every redraw reflects the
        /// slider state. The boundary point is the origin, and rays are drawn in the XY plane.
        /// </summary>
        private void UpdateSimulation()
        {
            var angleDeg = angleIncidence.value;
            var n1 = n1Slider.value;
            var n2 = n2Slider.value;
            var angleRad = angleDeg * Mathf.Deg2Rad;
            var center = Vector3.zero;

            var currentMode = (Mode)modeDropdown.value;
            // Both branches draw the result ray with exactly two points, so the count is fixed
            // before the switch.
            resultLine.positionCount = 2;
            switch (currentMode)
            {
                case Mode.LightToDense:
                {
                    ToggleSystem(0);
                    // When n1 >= n2 only the message changes; the ray is still computed and drawn
                    // with the given indices.
                    if (n1 >= n2)
                    {
                        statusText.text = "<color=#e74c3c>mZK©Zv: nvjKv ‡_‡K Nb gva¨‡gi Rb¨ N2 Gi gvb N1 ‡_‡K ‡ewk n‡Z n‡e!Ae¯’v: nvjKv → Nb";
                    }
                    else
                    {
                        statusText.text = "<color=#2ecc71>Ae¯’v: nvjKv → Nb</color>";
                    }

                    // The incident ray starts above the boundary, left of the normal, at angle i
                    // from +Y. For 30° and rayLength 5 the start is about (-2.5, 4.33, 0).
                    Vector3 inDir = new Vector3(
                        -Mathf.Sin(angleRad) * rayLength,
                        Mathf.Cos(angleRad) * rayLength,
                        0
                    );
                    incidentLine.SetPosition(0, inDir);
                    incidentLine.SetPosition(1, center);

                    // Standard Snell's Law
                    var sinR = (n1 / n2) * Mathf.Sin(angleRad);
                    // Applies Snell's law n1 sin i = n2 sin r. With n1 = 1, n2 = 1.5 and i = 30°,
                    // sinR = 0.333 and r ≈ 19.47°. The clamp keeps Asin defined when n1 > n2
                    // pushes sinR above 1.
                    var refAngleRad = Mathf.Asin(Mathf.Clamp(sinR, -1f, 1f));
                    var refAngleDeg = refAngleRad * Mathf.Rad2Deg;

                    // The refracted ray leaves below the boundary, on the right of the normal.
                    var outDir = new Vector3(
                        Mathf.Sin(refAngleRad) * rayLength,
                        -Mathf.Cos(refAngleRad) * rayLength,
                        0
                    );
                    DrawResultRay(center, outDir, Color.green);

                    DrawAngleArc(angleDeg, false);
                    // No critical angle is shown for this direction.
                    transverseAngle.text = "N/A";
                    refractionAngle.text = refAngleDeg.ToString("F2") + "°";
                    return;
                }
                case Mode.DenseToLight:
                default:
                {
                    ToggleSystem(1);
                    if (n2 >= n1)
                    {
                        statusText.text = "<color=#e74c3c>mZK©Zv: Nb ‡_‡K nvjKv gva¨‡gi Rb¨ N1 Gi gvb N2 ‡_‡K ‡ewk n‡Z n‡e</color>";
                    }
                    else
                    {
                        statusText.text = "<color=#2ecc71>Ae¯’v: Nb → nvjKv gva¨g</color>";
                    }

                    // Here the incident ray comes from below the boundary, so its Y is negated
                    // compared with the other mode.
                    Vector3 inDir = new Vector3(
                        -Mathf.Sin(angleRad) * rayLength,
                        -Mathf.Cos(angleRad) * rayLength,
                        0
                    );
                    incidentLine.SetPosition(0, inDir);
                    incidentLine.SetPosition(1, center);

                    // Dense to Light logic
                    if (n1 > n2)
                    {
                        // The critical angle is asin(n2/n1); for n1 = 1.5 and n2 = 1 it is about
                        // 41.81°.
                        var critAngleRad = Mathf.Asin(n2 / n1);
                        var critAngleDeg = critAngleRad * Mathf.Rad2Deg;
                        transverseAngle.text = critAngleDeg.ToString("F2") + "°";

                        // With the same indices and i = 30°, sinR = 0.75 and r ≈ 48.59°. At i =
                        // 45°, sinR ≈ 1.06, so the reflection branch is taken.
                        var sinR = (n1 / n2) * Mathf.Sin(angleRad);

                        if (sinR <= 1f)
                        {
                            sinR = Mathf.Clamp(sinR, -1f, 1f);
                            var refAngleRad = Mathf.Asin(sinR);
                            var refAngleDeg = refAngleRad * Mathf.Rad2Deg;

                            // Draw refracted line only
                            var outDir = new Vector3(
                                Mathf.Sin(refAngleRad) * rayLength,
                                Mathf.Cos(refAngleRad) * rayLength,
                                0
                            );

                            // The refracted ray turns yellow when the incidence is within half a
                            // degree of the critical angle, where the ray grazes the boundary.
                            var rayColor = Mathf.Abs(angleDeg - critAngleDeg) < 0.5f ? Color.yellow : Color.green;
                            DrawResultRay(center, outDir, rayColor);

                            DrawAngleArc(angleDeg, true);
                            refractionAngle.text = refAngleDeg.ToString("F2") + "°";
                        }
                        else
                        {
                            // Total internal reflection
                            // Draw reflected ray
                            var reflDir = new Vector3(
                                Mathf.Sin(angleRad) * rayLength,
                                -Mathf.Cos(angleRad) * rayLength,
                                0
                            );
                            // The reflected ray mirrors the incident ray across the normal, stays
                            // below the boundary and is drawn in red.
                            DrawResultRay(center, reflDir, Color.red);

                            DrawAngleArc(angleDeg, true);
                            refractionAngle.text = "N/A";
                            statusText.text = "<color=#e74c3c>Ae¯’v: c~Y© Af¨š—ixY cÖwZdjb</color>";
                        }

                        return;
                    }

                    // This point is reached when n1 <= n2. No critical angle exists, so the field
                    // shows N/A and the ray is refracted upward the same way as in the branch
                    // above.
                    transverseAngle.text = "N/A";

                    // Fallback: mathematically it shouldn't go out here but just in case
                    var sinRFallback = Mathf.Asin(Mathf.Clamp((n1 / n2) * Mathf.Sin(angleRad), -1f, 1f));
                    var refDegFallback = sinRFallback * Mathf.Rad2Deg;
                    var outDirFallback = new Vector3(
                        Mathf.Sin(sinRFallback) * rayLength,
                        Mathf.Cos(sinRFallback) * rayLength,
                        0
                    );
                    DrawResultRay(center, outDirFallback, Color.green);
                    DrawAngleArc(angleDeg, true);
                    refractionAngle.text = refDegFallback.ToString("F2") + "°";
                    statusText.text = "<color=#2ecc71>Ae¯’v: cÖwZmiY  </color>";
                    break;
                }
            }
        }

        /// <summary>
        /// Start is the origin in every call, so end is both the far point and the ray's offset
        /// from the boundary.
        /// </summary>
        private void DrawResultRay(Vector3 start, Vector3 end, Color color)
        {
            resultLine.startColor = color;
            resultLine.endColor = color;
            resultLine.SetPosition(0, start);
            resultLine.SetPosition(1, end);
        }

        /// <summary>
        /// An activeIndex outside the array leaves every entry inactive.
        /// </summary>
        private void ToggleSystem(int activeIndex)
        {
            for (var i = 0; i < modeObjects.Length; i++)
            {
                modeObjects[i].SetActive(i == activeIndex);
            }
        }

        // Draws an arc from vertical axis to the incident ray
        private void DrawAngleArc(float angleDeg, bool fromBottom)
        {
            // arcSegments + 1 points cover both ends of the arc; arcSegments must be above zero
            // because t divides by it.
            angleArc.positionCount = arcSegments + 1;

            // Start angle: -90 (pointing down) or +90 (pointing up)
            var startDeg = fromBottom ? -90f : 90f;
            // The angle between the normal and the ray
            var finalAngle = fromBottom ? (-90f - angleDeg) : (90f + angleDeg);

            // Interpolates the polar angle from the normal to the ray. Above the boundary, 30°
            // runs from 90° to 120°, ending along (-0.5, 0.87), the incident direction; from the
            // bottom it runs from -90° to -120°.
            for (var i = 0; i <= arcSegments; i++)
            {
                var t = (float)i / arcSegments;
                var currentAngleDeg = Mathf.Lerp(startDeg, finalAngle, t);
                var currentAngleRad = currentAngleDeg * Mathf.Deg2Rad;

                var x = Mathf.Cos(currentAngleRad) * arcRadius;
                var y = Mathf.Sin(currentAngleRad) * arcRadius;
                angleArc.SetPosition(i, new Vector3(x, y, 0));
            }

            angleArc.startColor = Color.black;
            angleArc.endColor = Color.black;
        }

        /// <summary>
        /// Setting the dropdown and slider values fires their listeners once those are attached.
        /// The closing UpdateSimulation redraws even when none of the values changed.
        /// </summary>
        private void ResetValueSetup()
        {
            modeDropdown.value = 0;
            angleIncidence.value = _defultAngle;
            n1Slider.value = _defultn1;
            n2Slider.value = _defultn2;
            angleIncidenceInput.text = _defultAngle.ToString("F1");
            n1Input.text = _defultn1.ToString("F2");
            n2Input.text = _defultn2.ToString("F2");
            UpdateSimulation();
        }
    }
}
