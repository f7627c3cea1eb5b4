/*
 * Passes the element loader's static data-loaded signal on as an instance event that hands
 * subscribers the loader's element list. The loader is looked up in OnEnable, just before
 * subscribing.
 */
using Chemistry;
using System;
using System.Buffers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

public class BindingEnergy : MonoBehaviour
{
    ElementDataLoader elementDataLoader;
    public event Action<List<PropertiesData>> OnElementsDataLoad;
    private void OnEnable()
    {
        elementDataLoader = FindFirstObjectByType<ElementDataLoader>();
        ElementDataLoader.OnDataLoaded += OnPeriodicTableDataLoad;
    }

    private void OnPeriodicTableDataLoad()
    {
        OnElementsDataLoad?.Invoke(elementDataLoader.elements);
    }
    private void OnDisable()
    {
        ElementDataLoader.OnDataLoaded -= OnPeriodicTableDataLoad;
    }
}
