/*
 * Builds and describes the nucleus of a chosen element. Element records come from
 * ElementDataLoader: when its static OnDataLoaded event fires, the record matching protonCount is
 * picked, and after that the slider makes the choice. Each selection rebuilds the nucleon model
 * through the child NucleusGenerator and refreshes the text fields. Radius, volume and density are
 * computed from r = r0·A^(1/3).
 */
using System;
using Chemistry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ElementSymbols))]
public class StructureOfTheNucleus : MonoBehaviour
{
    [SerializeField] float nuclearRadius = 2f;
    NucleusGenerator nucleusGenerator;
    ElementDataLoader elementDataLoader;
    [SerializeField] Slider protonCountSlider;
    [SerializeField] TextMeshProUGUI protonCountText;
    [SerializeField] TextMeshProUGUI symbolText;
    [SerializeField] TextMeshProUGUI aText;
    [SerializeField] TextMeshProUGUI zText;
    [SerializeField] TextMeshProUGUI radiusText;
    [SerializeField] TextMeshProUGUI densityText;
    [SerializeField] TextMeshProUGUI volumeText;

    /// <summary>
    /// The starting proton number, read only when the element data finishes loading.
    /// </summary>
    [SerializeField, Range(1f, 118f)] int protonCount = 1;
    PropertiesData currentElement;

    [SerializeField] GameObject electronCloud;
    [SerializeField] float electronCloudRadius = 20f;

    ElementSymbols elementSymbols;

    void OnEnable()
    {
        // SetNucleusAxis passes this transform to every NucleusGenerator in the scene, inactive
        // ones included, not just the child found here.
        nucleusGenerator = GetComponentInChildren<NucleusGenerator>();
        SetNucleusAxis(this.transform);
        elementDataLoader = FindFirstObjectByType<ElementDataLoader>();
        // A static event keeps its subscribers regardless of this object's state, so OnDisable
        // must remove this handler.
        ElementDataLoader.OnDataLoaded += OnLoadElementsData;
        electronCloud.transform.localScale = Vector3.one * electronCloudRadius;
        protonCountSlider.onValueChanged.AddListener(OnProtonCountUpdate);
        elementSymbols = GetComponent<ElementSymbols>();
        // Has no effect until an element has been chosen, because currentElement starts null.
        UpdateInfo();
    }

    public static void SetNucleusAxis(Transform transform)
    {
        NucleusGenerator[] nucleusGenerators = FindObjectsByType<NucleusGenerator>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var nucleusGenerator in nucleusGenerators)
        {
            nucleusGenerator.SetAxis(transform);
        }
    }

    void OnProtonCountUpdate(float v)
    {
        // The slider value is truncated, so 6.9 selects proton number 6; Find returns the first
        // record with that proton number.
        int protons = (int)v;
        currentElement = elementDataLoader.elements.Find(e => e.ProtonNumber == protons);
        // The old nucleus is destroyed before the new one is generated, so the new nucleons
        // replace the old ones.
        nucleusGenerator.DestroyNucleus();
        UpdateNucleusStructure();
        UpdateInfo();
    }

    void UpdateInfo()
    {
        if (currentElement != null)
        {
            // Symbols are indexed from 0, so hydrogen with 1 proton reads entry 0; a negative
            // index reads entry 1 instead.
            var protonIdx = currentElement.ProtonNumber - 1;
            protonCountText.text = string.Format("{0}", currentElement.ProtonNumber);
            symbolText.text = elementSymbols.symbols[protonIdx < 0 ? 1 : protonIdx] ?? "";
            aText.text = string.Format("{0:F2}", currentElement.AtomicMass);
            zText.text = string.Format("{0}", currentElement.AtomicNumber);
            // Here A is taken from AtomicMass; for 12.01 the radius is about 1.2e-15 × 2.29 ≈
            // 2.7e-15 m.
            radiusText.text = string.Format("{0:E1}", GetNucleusRadius(currentElement.AtomicMass)); // in meters
            densityText.text = string.Format("{0:E1}", GetNucleusDensity()); // in kg/m^3
            volumeText.text = string.Format("{0:E1}", GetNucleusVolume()); // in m^3
        }
    }

    void OnLoadElementsData()
    {
        currentElement = elementDataLoader.elements.Find(e => e.ProtonNumber == protonCount);
        UpdateNucleusStructure();
        UpdateInfo();
    }

    void UpdateNucleusStructure()
    {
        // Here A is the integer mass number Z + N. Multiplying the radius in metres by 1e15 gives
        // femtometres, used as the generator's radius: about 2.75 for carbon-12. The added r is
        // about 1e-15, far below any visible effect.
        var r = GetNucleusRadius(currentElement.ProtonNumber + currentElement.NeutronNumber);
        nucleusGenerator.GenerateNucleus(currentElement.ProtonNumber, currentElement.NeutronNumber, r * 1e15f + r);
    }

    void OnDisable()
    {
        ElementDataLoader.OnDataLoaded -= OnLoadElementsData;
        protonCountSlider.onValueChanged.RemoveListener(OnProtonCountUpdate);
        var nList = nucleusGenerator.GetNucleons();
        foreach (var obj in nList)
        {
            obj.transform.position = Vector3.zero;
            obj.transform.localScale = Vector3.one;
        }
        nucleusGenerator.DestroyNucleus();
    }

    // r = r0 * A^(1/3), raidus of nucleus, R0 = 1.2 * 10^-15 m
    float GetNucleusRadius(float massNumber, float r0 = 1.2e-15f)
    {
        return r0 * Mathf.Pow(massNumber, 1f / 3f); // r = r0 * A^(1/3) // in meters
    }

    float GetNucleusDensity()
    {
        // Divides the fixed numerator by 4πr³, with r taken from the atomic mass.
        float volume = 4f * Mathf.PI * Mathf.Pow(GetNucleusRadius(currentElement.AtomicMass), 3f);
        return 5.01e-27f / volume;
    }

    float GetNucleusVolume()
    {
        var r = GetNucleusRadius(currentElement.AtomicMass);
        // Sphere volume 4/3·πr³; for r ≈ 2.75e-15 m this is about 8.7e-44 m³.
        return 4f * Mathf.PI * r * r * r / 3f; // in m^3
    }

}
