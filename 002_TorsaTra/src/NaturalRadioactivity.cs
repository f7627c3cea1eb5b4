/*
 * Tracks one nucleus through successive decays. Once element data loads, it picks defaultElement
 * by name and builds that nucleus. Each decay then shifts the proton and neutron counts, looks up
 * the new element by proton number, announces it with the new radius and rebuilds the nucleus. The
 * neutron count is kept in currentNeutrons rather than read from the element record.
 */
using Chemistry;
using System;
using UnityEngine;

public class NaturalRadioactivity : MonoBehaviour
{
    ElementDataLoader elementDataLoader;
    NucleusGenerator nucleusGenerator;
    [SerializeField] string defaultElement;
    PropertiesData currentElement;
    int currentNeutrons;
    public Action<PropertiesData,float> OnRadioactivity;

    private void OnEnable()
    {
        elementDataLoader = FindFirstObjectByType<ElementDataLoader>();
        nucleusGenerator = FindFirstObjectByType<NucleusGenerator>();
        ElementDataLoader.OnDataLoaded += OnPeriodicTableDataLoad;
    }

    private void OnPeriodicTableDataLoad()
    {

        // defaultElement must equal a loaded element's Name; otherwise Find returns null and the
        // next line throws.
        currentElement = elementDataLoader.elements.Find(e => e.Name == defaultElement);
        currentNeutrons = currentElement.NeutronNumber;
        float r = GetNucleusRadius(currentElement.ProtonNumber + currentElement.NeutronNumber);
        // The radius in metres is scaled to femtometres and padded by 2 to size the nucleus; A=238
        // gives about 7.44 + 2 = 9.44.
        nucleusGenerator.GenerateNucleus(currentElement.ProtonNumber, currentElement.NeutronNumber, r * 1e+15f +  2f);
        OnRadioactivity?.Invoke(currentElement, r);

    }
    public void AlphaDecay()
    {
        // Alpha emission removes two protons and two neutrons: Z 92, N 146 becomes Z 90, N 144, so
        // A falls from 238 to 234.
        int newProtons = currentElement.ProtonNumber - 2;
        int newNeutrons = currentNeutrons - 2;
        float r = GetNucleusRadius(newProtons + newNeutrons);
        currentElement = elementDataLoader.elements.Find(e => Mathf.Approximately(e.ProtonNumber, newProtons));
        currentNeutrons = newNeutrons;
        // Listeners get the new element before the old nucleus is destroyed. If no element has
        // that proton number, they receive null.
        OnRadioactivity?.Invoke(currentElement, r);
        nucleusGenerator.DestroyNucleus();
        nucleusGenerator.GenerateNucleus(newProtons, newNeutrons, r * 1e+15f + 2f);
    }
    public void BetaDecay()
    {
        // Beta emission turns a neutron into a proton, so Z rises by 1 and A stays.
        int newProtons = currentElement.ProtonNumber + 1;
        int newNeutrons = currentNeutrons - 1;
        float r = GetNucleusRadius(newProtons + newNeutrons);
        currentElement = elementDataLoader.elements.Find(e => Mathf.Approximately(e.ProtonNumber, newProtons));
        currentNeutrons = newNeutrons;
        OnRadioactivity?.Invoke(currentElement, r);
        nucleusGenerator.DestroyNucleus();
        nucleusGenerator.GenerateNucleus(newProtons, newNeutrons, r * 1e+15f + 2f);
    }

    private float GetNucleusRadius(int A, float r0 = 1.2e-15f)
    {
        return r0 * Mathf.Pow(A, 1f / 3f);
    }

    private void OnDisable()
    {
        ElementDataLoader.OnDataLoaded -= OnPeriodicTableDataLoad;
    }
    private void OnDestroy()
    {
        ElementDataLoader.OnDataLoaded -= OnPeriodicTableDataLoad;
    }

    public bool HasMoreThanOneProton()
    {
        if (currentElement == null)
            return false;
        else
            return currentElement.ProtonNumber > 1;
    }

}
