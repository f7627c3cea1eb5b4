using UnityEngine;
using TMPro;

/// <summary>
/// Manages optical modules interactions and transitions between different optical topics.
/// </summary>
public class OpticsManager : MonoBehaviour
{
    [Header("--- Modules ---")]
    public GameObject[] moduleRoots;

    [Header("--- UI ---")]
    public TMP_Dropdown topicDropdown;
    public TextMeshProUGUI welcomeText;

    /// <summary>
    /// Initializes the optics configurations on game startup.
    /// </summary>
    void Start()
    {
        // Register listener for topic selection changes
        topicDropdown.onValueChanged.AddListener(SwitchModule);
        // Calling this directly puts the scene in the state for index 0 without waiting for a
        // dropdown change.
        SwitchModule(0);
    }

    /// <summary>
    /// Switches the currently active optical module based on dropdown index selection.
    /// </summary>
    /// <param name="index">The index of the chosen optical module.</param>
    void SwitchModule(int index)
    {
        // Close all optical modules
        foreach(var m in moduleRoots) 
        {
            // Null entries are skipped here, but line 975 would throw if the chosen entry is null.
            if(m) m.SetActive(false);
        }
        
        // Validate module array boundaries to prevent index out-of-bounds exceptions
        if (index >= 0 && index < moduleRoots.Length)
        {
            moduleRoots[index].SetActive(true);
            // This title array has four entries; a fifth module index would throw here.
            UpdateWelcomeText(index);
        }
    }

    /// <summary>
    /// Updates the display welcome title to match the selected optics topic module.
    /// </summary>
    void UpdateWelcomeText(int idx)
    {
        string[] titles = { 
            "Topic 1: Rectilinear Propagation (Shadows)", 
            "Topic 2: Laws of Reflection", 
            "Topic 3: Spherical Mirrors (f = R/2)",
            "Topic 4: Ray Diagrams & Mirror Formula"
        };
        if (welcomeText) welcomeText.text = titles[idx];
    }
}
