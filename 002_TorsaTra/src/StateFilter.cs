/*
 * Turns the periodic-table filter buttons into highlight passes over PeriodicManager's records.
 * Each public handler picks a criterion (state at the slider temperature, broad group, finer group
 * or block letter), and a loop calls HighlightElement on every record: gray/black for a match,
 * black/black otherwise. Because HighlightElement toggles, pressing the same filter twice clears
 * its highlight, and pressing a different filter resets every non-match to black.
 */
using UnityEngine;
using UnityEngine.UI;

public class StateFilter : MonoBehaviour
{
    public PeriodicManager periodicTableManager;

    public void OnSolidButtonClicked()
    {
        FilterElementsByState("solid");
    }

    public void OnLiquidButtonClicked()
    {
        FilterElementsByState("liquid");
    }

    public void OnGasButtonClicked()
    {
        FilterElementsByState("gas");
    }

    //GROUPS
    public void OnMetalsClicked()
    {
        // Matches group "Metal" only; records with group "Metalloid" are left out because the
        // comparison is exact.
        FilterElementsByGroup("Metal");
    }

    public void OnNonMetalClicked()
    {
        FilterElementsByGroup("NonMetal");
    }

    public void OnAlkaiMetalsClicked()
    {
        FilterElementsBySpecificGroup("AlkaliMetals");
    }

    public void OnAlkaiEarthMetalsClicked()
    {
        FilterElementsBySpecificGroup("AlkalineEarthMetals");
    }

    public void OnLanthanideClicked()
    {
        FilterElementsBySpecificGroup("Lanthanides");
    }
    
    public void OnActinoidsClicked()
    {
        FilterElementsBySpecificGroup("Actinides");
    }

    public void OnTransitionMetalClicked()
    {
        FilterElementsBySpecificGroup("TransitionMetals");
    }

    public void OnPostTransitionMetalClicked()
    {
        FilterElementsBySpecificGroup("PostTransitionMetals");
    }

    public void OnNobleGasesClicked()
    {
        FilterElementsBySpecificGroup("NobleGases");
    }

    public void OnReactiveNonmetalsClicked()
    {
        FilterElementsBySpecificGroup("ReactiveNonmetals");
    }

    public void OnMetalloidsClicked()
    {
        // Uses the broad group "Metalloid", not the specificGroup "Metalloids" that the same
        // records also carry.
        FilterElementsByGroup("Metalloid");
    }

    //BLOCKS
    public void SBlock()
    {
        FilterElementsBySpecificBlock("S");
    }

    public void PBlock()
    {
        FilterElementsBySpecificBlock("P");
    }

    public void DBlock()
    {
        FilterElementsBySpecificBlock("D");
    }

    public void FBlock()
    {
        FilterElementsBySpecificBlock("F");
    }

    void FilterElementsByState(string state)
    {
        // The temperature is read once per click, so records are judged at the slider value at
        // that moment and do not update if the slider moves later.
        float temperature = periodicTableManager.temperatureSlider.value;
        foreach (var element in periodicTableManager.elements)
        {
            // GetState returns "solid", "liquid" or "gas", and that string is matched here
            // exactly.
            if (element.GetState(temperature) == state)
            {
                periodicTableManager.HighlightElement(element, Color.gray, Color.black); // Highlight in gray
            }
            else
            {
                // Passing black as both colours always leaves the sprite black, whichever branch
                // HighlightElement takes.
                periodicTableManager.HighlightElement(element, Color.black, Color.black); // Default color
            }
        }
    }

    void FilterElementsByGroup(string group)
    {
        // An empty list, e.g. when Start skipped filling because of too few buttons, turns every
        // filter into a no-op.
        foreach (var element in periodicTableManager.elements)
        {
            if (element.group == group)
            {
                periodicTableManager.HighlightElement(element, Color.gray, Color.black); // Highlight in gray
            }
            else
            {
                periodicTableManager.HighlightElement(element, Color.black, Color.black); // Default color
            }
        }
    }

    void FilterElementsBySpecificGroup(string specificGroup)
    {
        foreach (var element in periodicTableManager.elements)
        {
            if (element.specificGroup == specificGroup)
            {
                periodicTableManager.HighlightElement(element, Color.gray, Color.black); // Highlight in gray
            }
            else
            {
                periodicTableManager.HighlightElement(element, Color.black, Color.black); // Default color
            }
        }
    }
    void FilterElementsBySpecificBlock(string block)
    {
        foreach (var element in periodicTableManager.elements)
        {
            if (element.block == block)
            {
                periodicTableManager.HighlightElement(element, Color.gray, Color.black); // Highlight in gray
            }
            else
            {
                periodicTableManager.HighlightElement(element, Color.black, Color.black); // Default color
            }
        }
    }
}
