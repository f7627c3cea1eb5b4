/*
 * Holds a fixed set of tutorial lessons and pages through them on a UI panel. Start builds the
 * lesson array, hooks the next, previous and close buttons, and hides the panel, so nothing shows
 * until ShowTutorial opens it at the first lesson. NextLesson and PreviousLesson move a shared
 * index one step inside the array and call UpdateLesson. UpdateLesson copies that lesson's title
 * and text into the panel, sets the progress slider and enables only the buttons that can still
 * move. Navigation reads the lesson array, so Start must have run before any of these calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Interactive tutorial and education system
/// </summary>
public class TutorialSystem : MonoBehaviour
{
    /// <summary>
    /// Every UI field is null-checked before use, so any of them can be left unassigned; that piece
    /// of the display is then skipped while navigation still works.
    /// </summary>
    [Header("UI Elements")]
    public GameObject tutorialPanel;
    /// <summary>
    /// These receive the lesson strings unchanged, so the &lt;b&gt; and &lt;i&gt; tags inside them
    /// show as formatting only when the text component renders rich text.
    /// </summary>
    public TMP_Text tutorialTitleText;
    public TMP_Text tutorialContentText;
    public Button nextButton;
    public Button prevButton;
    public Button closeButton;
    /// <summary>
    /// Gets index divided by lesson count minus one: 0 on the first lesson and 1 on the last. With
    /// the ten lessons built here, index 3 gives 3 / 9 ≈ 0.33. Unity clamps a slider's value to its
    /// min and max, so a range other than 0 to 1 shows the bar out of step.
    /// </summary>
    public Slider progressSlider;

    [Header("References")]
    public UIController1 uiController;
    public LensModel lensModel;
    public RayTracer2D rayTracer;

    /// <summary>
    /// Stays null until InitializeLessons runs in Start. The index stays within 0 to Length − 1
    /// because ShowTutorial resets it to 0 and the step methods never move it past either end.
    /// </summary>
    private TutorialLesson[] lessons;
    private int currentLessonIndex = 0;

    /// <summary>
    /// Lessons are built before the listeners are attached. The panel is hidden without calling
    /// UpdateLesson, so the text fields keep their scene contents until ShowTutorial fills them.
    /// </summary>
    void Start()
    {
        InitializeLessons();
        SetupCallbacks();

        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(false);
        }
    }

    /// <summary>
    /// AddListener appends rather than replaces, so each button runs its handler once per click
    /// only because this method runs once, from Start.
    /// </summary>
    void SetupCallbacks()
    {
        if (nextButton != null)
            nextButton.onClick.AddListener(NextLesson);
        if (prevButton != null)
            prevButton.onClick.AddListener(PreviousLesson);
        if (closeButton != null)
            closeButton.onClick.AddListener(CloseTutorial);
    }

    void InitializeLessons()
    {
        // Ten lessons in display order: a welcome page, lessons 1 to 8 and a quick reference. The
        // verbatim @ strings keep their line breaks, which become the paragraph breaks in the
        // panel. None of them sets presetToLoad, so that field stays null.
        lessons = new TutorialLesson[]
        {
            new TutorialLesson
            {
                title = "Welcome to Lens Simulation",
                content = @"<b>Welcome!</b>

This interactive simulation demonstrates how light rays propagate through optical lenses using real physics.

<b>What you'll learn:</b>
• How lenses bend light (refraction)
• Focal points and lens power
• Total internal reflection
• Optical design principles

<b>Key Features:</b>
• Real-time ray tracing with Snell's law
• Adjustable lens parameters
• Step-through debugging mode
• Multiple preset configurations

Click 'Next' to begin the tutorial."
            },
            new TutorialLesson
            {
                title = "Lesson 1: Understanding Lenses",
                content = @"<b>Lens Fundamentals</b>

A lens is a curved piece of transparent material that bends (refracts) light rays.

<b>Key Parameters:</b>

<b>R₁ (First Radius):</b> Curvature of left surface
• R₁ > 0: Convex (curves away from object)
• R₁ < 0: Concave (curves toward object)

<b>R₂ (Second Radius):</b> Curvature of right surface
• Same sign convention as R₁

<b>d (Thickness):</b> Distance between surfaces at center

<b>n (Refractive Index):</b> How much the material slows light
• Air: n ≈ 1.0
• Water: n ≈ 1.33
• Glass: n ≈ 1.5
• Diamond: n ≈ 2.42

<b>Try it:</b> Adjust the R₁ slider and watch how the lens shape changes!"
            },
            new TutorialLesson
            {
                title = "Lesson 2: Focal Length",
                content = @"<b>Focal Length and Lens Power</b>

The <b>focal length (f)</b> is the distance from the lens to the point where parallel rays converge.

<b>Lensmaker's Equation:</b>
1/f = (n-1)(1/R₁ - 1/R₂)

For thick lenses:
1/f = (n-1)[1/R₁ - 1/R₂ + (n-1)d/(nR₁R₂)]

<b>Interpreting f:</b>
• f > 0: Converging lens (brings rays together)
• f < 0: Diverging lens (spreads rays apart)
• |f| smaller = stronger lens

<b>Lens Power (Diopters):</b>
P = 1/f (in meters)

Example: f = 0.5 m → P = 2 D (like reading glasses)

<b>Try it:</b> Enable 'Link f and R' and adjust the focal length slider to see R₂ change automatically!"
            },
            new TutorialLesson
            {
                title = "Lesson 3: Snell's Law",
                content = @"<b>How Light Bends: Snell's Law</b>

When light crosses from one material to another, it changes direction. This is called <b>refraction</b>.

<b>Snell's Law:</b>
n₁ sin(θ₁) = n₂ sin(θ₂)

Where:
• n₁, n₂ = refractive indices
• θ₁ = angle from normal (before)
• θ₂ = angle from normal (after)

<b>Rules:</b>
1. Going from low n → high n: ray bends <i>toward</i> normal
2. Going from high n → low n: ray bends <i>away</i> from normal
3. If perpendicular (θ = 0°): no bending

<b>Try it:</b> 
1. Open the Debug Panel
2. Select a ray
3. Watch the Snell's Law calculation for each surface intersection!"
            },
            new TutorialLesson
            {
                title = "Lesson 4: Total Internal Reflection",
                content = @"<b>Total Internal Reflection (TIR)</b>

When light tries to go from high n → low n at a steep angle, it can't escape - it reflects instead!

<b>Critical Angle:</b>
θc = arcsin(n₂/n₁)  [when n₁ > n₂]

If incident angle > θc: Total internal reflection occurs

<b>Example:</b>
Glass (n=1.5) → Air (n=1.0)
θc = arcsin(1.0/1.5) ≈ 41.8°

<b>Applications:</b>
• Fiber optic cables
• Binoculars and periscopes
• Diamond sparkle
• Mirages

<b>Try it:</b>
1. Select the 'TIR Demonstration' preset
2. Watch rays reflect inside the lens at steep angles
3. Red crosses mark TIR intersections"
            },
            new TutorialLesson
            {
                title = "Lesson 5: Using the Simulation",
                content = @"<b>Simulation Controls</b>

<b>Ray Parameters:</b>
• <b>Angle:</b> Direction rays enter (-89° to 89°)
• <b>Ray Count:</b> Number of parallel rays (1-51)
• <b>Spacing:</b> Distance between rays

<b>Lens Parameters:</b>
• <b>n:</b> Refractive index (1.0-3.0)
• <b>d:</b> Thickness (0.001-0.2 m)
• <b>R₁, R₂:</b> Radii (-2.0 to 2.0 m)
• <b>f:</b> Focal length (when linked)

<b>Presets:</b> Quick configurations
• Biconvex: Standard converging lens
• Biconcave: Diverging lens
• Plano-Convex: Flat + curved
• TIR Demo: Shows total internal reflection

<b>Step Mode:</b> Examine one ray at a time with detailed calculations"
            },
            new TutorialLesson
            {
                title = "Lesson 6: Debug Panel",
                content = @"<b>Understanding the Debug Panel</b>

The debug panel shows detailed ray tracing calculations for education and verification.

<b>Features:</b>

<b>1. Ray Selection:</b>
• Use slider or next/prev buttons
• Step through individual ray segments

<b>2. Snell's Law Calculations:</b>
• Shows n₁, n₂, θ₁, θ₂
• Full calculation steps
• TIR detection and critical angle

<b>3. Intersection Data:</b>
• Exact coordinates
• Surface normals
• Distances

<b>4. Formula Reference:</b>
• Quick lookup for equations
• Current lens parameters

<b>Try it:</b> Enable step mode and trace a single ray through the entire lens to see each refraction!"
            },
            new TutorialLesson
            {
                title = "Lesson 7: Advanced Features",
                content = @"<b>Advanced Usage</b>

<b>Thin vs Thick Lens:</b>
• Thin: Simplified formula, faster
• Thick: More accurate for d > f/10

<b>Principal Planes:</b>
For thick lenses, focal length is measured from principal planes (H and H'), not the lens center.

<b>Visualization:</b>
• Solid lines: Real ray paths
• Dashed lines: Virtual rays (extensions)
• Yellow crosses: Focal points
• Red crosses: TIR locations

<b>Color Schemes:</b>
• Scientific: Traditional physics colors
• High Contrast: Maximum visibility
• Colorblind: Accessible palette
• Monochrome: Grayscale

<b>Performance:</b>
• Low quality mode: Faster rendering
• Limit ray count for real-time feedback"
            },
            new TutorialLesson
            {
                title = "Lesson 8: Experiments to Try",
                content = @"<b>Suggested Experiments</b>

<b>1. Measure Focal Length:</b>
• Set angle = 0° (parallel rays)
• Note where rays converge
• Compare to calculated f

<b>2. Lens Power:</b>
• Create lenses with f = 0.5 m, 1.0 m, 2.0 m
• Compare how strongly they converge rays
• Calculate power in diopters

<b>3. Chromatic Aberration (Conceptual):</b>
• Real lenses: n varies with wavelength
• Blue light bends more than red
• This causes color fringes

<b>4. Asymmetric Lenses:</b>
• Set R₁ ≠ |R₂|
• Observe how this affects focal length
• Compare to symmetric design

<b>5. Find Critical Angle:</b>
• Use TIR preset
• Gradually increase angle
• Find angle where TIR begins"
            },
            new TutorialLesson
            {
                title = "Quick Reference",
                content = @"<b>Formula Quick Reference</b>

<b>Lensmaker (Thin):</b>
1/f = (n-1)(1/R₁ - 1/R₂)

<b>Lensmaker (Thick):</b>
1/f = (n-1)[1/R₁ - 1/R₂ + (n-1)d/(nR₁R₂)]

<b>Snell's Law:</b>
n₁ sin(θ₁) = n₂ sin(θ₂)

<b>Critical Angle:</b>
θc = arcsin(n₂/n₁)

<b>Lens Power:</b>
P [Diopters] = 1/f [meters]

<b>Sign Convention:</b>
• R > 0: Convex to left
• R < 0: Concave from left
• f > 0: Converging
• f < 0: Diverging

<b>Typical Values:</b>
• Glass: n ≈ 1.5
• Water: n ≈ 1.33
• Reading glasses: +1 to +3 D
• Eyeglasses: ±10 D typical"
            }
        };
    }

    /// <summary>
    /// Always restarts at the first lesson rather than resuming where the reader closed. With no
    /// panel assigned, the index and text are left as they were.
    /// </summary>
    public void ShowTutorial()
    {
        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(true);
            currentLessonIndex = 0;
            UpdateLesson();
        }
    }

    /// <summary>
    /// Only hides the panel. The index is kept, but ShowTutorial resets it to 0 anyway.
    /// </summary>
    public void CloseTutorial()
    {
        if (tutorialPanel != null)
        {
            tutorialPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing on the last lesson. With ten lessons the index stops at 9, and the UI is not
    /// refreshed when no step is taken.
    /// </summary>
    public void NextLesson()
    {
        if (currentLessonIndex < lessons.Length - 1)
        {
            currentLessonIndex++;
            UpdateLesson();
        }
    }

    /// <summary>
    /// Does nothing on the first lesson, so the index never goes below 0.
    /// </summary>
    public void PreviousLesson()
    {
        if (currentLessonIndex > 0)
        {
            currentLessonIndex--;
            UpdateLesson();
        }
    }

    /// <summary>
    /// Returns without touching any UI when the index is outside the array. That cannot happen
    /// through the step methods, so this only guards direct changes to the index.
    /// </summary>
    void UpdateLesson()
    {
        if (currentLessonIndex < 0 || currentLessonIndex >= lessons.Length)
            return;

        // TutorialLesson is a class, so this is a reference into the array. Only reads are made
        // through it here.
        TutorialLesson lesson = lessons[currentLessonIndex];

        // Update UI
        if (tutorialTitleText != null)
            tutorialTitleText.text = lesson.title;

        // The progress step below divides by lessons.Length − 1, so the list needs at least two
        // lessons. With a single lesson the division is 0 / 0, giving NaN.
        if (tutorialContentText != null)
            tutorialContentText.text = lesson.content;

        // Update progress
        if (progressSlider != null)
            progressSlider.value = (float)currentLessonIndex / (lessons.Length - 1);

        // Update buttons
        if (prevButton != null)
            prevButton.interactable = currentLessonIndex > 0;

        // Matches the guards in NextLesson and PreviousLesson: next is disabled at the last index
        // and previous at 0, so a button is clickable only when its step would move the index.
        if (nextButton != null)
            nextButton.interactable = currentLessonIndex < lessons.Length - 1;
    }
}

/// <summary>
/// Tutorial lesson data structure
/// </summary>
[System.Serializable]
public class TutorialLesson
{
    /// <summary>
    /// Plain serializable data with no behaviour. Every value is set when InitializeLessons builds
    /// the array.
    /// </summary>
    public string title;
    /// <summary>
    /// Only changes the inspector's editing box to 10 to 30 lines. It has no effect on lessons
    /// built in code.
    /// </summary>
    [TextArea(10, 30)]
    public string content;
    public string presetToLoad;
}
