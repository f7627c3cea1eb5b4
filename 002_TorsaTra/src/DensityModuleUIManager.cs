/*
 * Drives the density module's UI. Slider and dropdown changes are pushed into the shape
 * calculator, and its resulting mass, volume and density are shown as text and passed to the
 * particle visualizer. OnShapeChanged sets the shape before recomputing, so slider visibility and
 * figures follow the dropdown. A separate quiz builds random density or mass problems, stores the
 * expected answer and checks typed input against it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DensityModuleUIManager : MonoBehaviour
{
    public ShapeVolumeCalculator shapeCalc;
    public AtomicVisualizer atomicVisualizer;

    [Header("UI Controls")]
    public TMP_Dropdown shapeDropdown;
    public Slider massSlider;
    public Slider dim1Slider;
    public Slider dim2Slider;
    public Slider dim3Slider;
    public TextMeshProUGUI realTimeMathText;

    [Header("SSC Math Challenge")]
    public TextMeshProUGUI problemText;
    public TMP_InputField answerInput;
    public TextMeshProUGUI feedbackText;
    
    /// <summary>
    /// Set by GenerateMathProblem and read by CheckAnswer, and kept unrounded; for example m = 12
    /// and v = 2.5 give 4.8.
    /// </summary>
    private float expectedAnswer;

    void Start()
    {
        // Setup listeners
        shapeDropdown.onValueChanged.AddListener((int val) => { OnShapeChanged(); });
        // Any slider recomputes from all four current slider values, not just the one that moved.
        massSlider.onValueChanged.AddListener((float val) => UpdateSimulation());
        dim1Slider.onValueChanged.AddListener((float val) => UpdateSimulation());
        dim2Slider.onValueChanged.AddListener((float val) => UpdateSimulation());
        dim3Slider.onValueChanged.AddListener((float val) => UpdateSimulation());

        OnShapeChanged();
        GenerateMathProblem();
    }

    void OnShapeChanged()
    {
        shapeCalc.SetShape(shapeDropdown.value);
        
        // Hide unnecessary dimension sliders based on shape
        bool isBlock = shapeCalc.currentShape == ShapeVolumeCalculator.Shape.RectangularBlock;
        bool isCylinder = shapeCalc.currentShape == ShapeVolumeCalculator.Shape.Cylinder;
        
        // Hidden sliders still pass their current values into UpdateDimensions.
        dim2Slider.gameObject.SetActive(isBlock || isCylinder);
        dim3Slider.gameObject.SetActive(isBlock);

        UpdateSimulation();
    }

    public void UpdateSimulation()
    {
        shapeCalc.UpdateDimensions(dim1Slider.value, dim2Slider.value, dim3Slider.value, massSlider.value);
        atomicVisualizer.UpdateMolecularView(shapeCalc.currentDensity);
        
        realTimeMathText.text = $"<b>Real-Time Data:</b>\n" +
                                $"Mass (m) = {shapeCalc.currentMass:F2} kg\n" +
                                $"Volume (V) = {shapeCalc.currentVolume:F4} m³\n" +
                                $"<color=#00FF00>Density (ρ) = {shapeCalc.currentDensity:F2} kg/m³</color>";
    }

    public void GenerateMathProblem()
    {
        // The integer overload excludes its upper bound, so only 0 or 1 comes back.
        int problemType = Random.Range(0, 2); // 0: Find Density, 1: Find Mass
        float m = Mathf.Round(Random.Range(2f, 50f));
        // Volume is rounded to two decimals, so 2.347 becomes 2.35.
        float v = Mathf.Round(Random.Range(1f, 5f) * 100f) / 100f;

        if (problemType == 0)
        {
            problemText.text = $"A solid block has a mass of {m} kg and a volume of {v} m³. What is its density? (kg/m³)";
            expectedAnswer = m / v;
        }
        else
        {
            float dens = Mathf.Round(Random.Range(500f, 8000f));
            problemText.text = $"A metallic sphere has a volume of {v} m³ and a density of {dens} kg/m³. What is its mass? (kg)";
            expectedAnswer = dens * v;
        }

        answerInput.text = "";
        feedbackText.text = "";
    }

    public void CheckAnswer()
    {
        // Text that fails to parse leaves the feedback unchanged.
        if (float.TryParse(answerInput.text, out float playerAnswer))
        {
            // Allow small margin of error for floating math
            if (Mathf.Abs(playerAnswer - expectedAnswer) <= 0.1f)
            {
                feedbackText.text = "<color=green>Correct! Excellent job.</color>";
                // After two seconds a new problem replaces this one and clears both the input and
                // the feedback.
                Invoke(nameof(GenerateMathProblem), 2f);
            }
            else
            {
                feedbackText.text = "<color=red>Incorrect. The formula is ρ = m / V.</color>";
            }
        }
    }
}
