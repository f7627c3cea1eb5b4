/*
 * Dims periodic-table tiles that fail a chosen criterion and keeps the physical-state filter in
 * step with the temperature slider. Each button handler sets the solid, liquid and gas flags,
 * calls resetFilter to restore every tile and whiten the images in AllButtons, then runs one
 * FilterElementsBy pass. That pass walks periodicTableManager.elements and passes black to
 * HighlightElement for a match and gray for the rest. Only the three state handlers leave a flag
 * set. FixedUpdate watches the slider and, through checkState, reruns the state pass when it moves
 * and tints the three state buttons green or white.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Chemistry
{
    public class Filter : MonoBehaviour
    {
        /// <summary>
        /// Supplies the element list, the temperature slider and the tile buttons; every method
        /// dereferences it, so it must be assigned before the first FixedUpdate.
        /// </summary>
        public PeriodicManager periodicTableManager;

        public Color HighlightColor;
        public Color ignoreColor;
        public Color DefaultColor;

        /// <summary>
        /// Marks which state filter is active; the handlers below set at most one of them, and
        /// checkState reapplies whichever is true when the temperature changes.
        /// </summary>
        public bool solid;
        public bool liquid;
        public bool gas;

        public Image solidButton;
        public Image liquidButton;
        public Image gasButton;
        /// <summary>
        /// resetFilter and TotalResetFilter turn every image in this array white; checkState then
        /// recolours the three state buttons.
        /// </summary>
        public Image[] AllButtons;
        /// <summary>
        /// Slider value at the last state refresh. It starts at 0 and is written only by
        /// checkState, and only while a state flag is set.
        /// </summary>
        private float myTemperature;

        /// <summary>
        /// Runs once per physics step. With no state flag set, myTemperature never catches up with
        /// the slider, so checkState runs on each step and only recolours the three state buttons.
        /// </summary>
        private void FixedUpdate()
        {
            if(myTemperature != periodicTableManager.temperatureSlider.value)
            {
                checkState();
            }
        }

        /// <summary>
        /// Chalcogens are group 16: oxygen, sulfur, selenium, tellurium, polonium and livermorium.
        /// No element field names that group, so they are found by their tiles in the manager's
        /// buttons. Like the other group filters it clears the state flags.
        /// </summary>
        public void OnChalcogenButtonClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            // These numbers are positions in periodicTableManager.buttons, not element fields;
            // FilterElementsByButton looks up each element's tile button there.
            FilterElementsByButton(66, 58, 40, 22, 84, 116);
        }

        public void OnSolidButtonClicked()
        {
            // Setting the flag is what lets checkState reapply this filter after the slider moves;
            // the liquid and gas handlers differ only in the flag and the state string.
            solid = true;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsByState("solid");
        }

        public void OnLiquidButtonClicked()
        {
            solid = false;
            liquid = true;
            gas = false;

            resetFilter();
            FilterElementsByState("liquid");
        }

        public void OnGasButtonClicked()
        {
            solid = false;
            liquid = false;
            gas = true;

            resetFilter();
            FilterElementsByState("gas");

        }

        /// <summary>
        /// This handler, OnNonMetalClicked and OnMetalloidsClicked match Element.group; the other
        /// named-group handlers match Element.specificGroup. All of them use exact, case-sensitive
        /// string equality.
        /// </summary>
        public void OnMetalsClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsByGroup("Metal");
        }

        public void OnNonMetalClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsByGroup("NonMetal");
        }

        public void OnAlkaiMetalsClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("AlkaliMetals");
        }

        public void OnAlkaiEarthMetalsClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("AlkalineEarthMetals");
        }

        public void OnLanthanideClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("Lanthanides");
        }

        public void OnActinoidsClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("Actinides");
        }

        public void OnTransitionMetalClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("TransitionMetals");
        }

        public void OnPostTransitionMetalClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("PostTransitionMetals");
        }

        public void OnNobleGasesClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("NobleGases");
        }

        public void OnReactiveNonmetalsClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificGroup("ReactiveNonmetals");
        }

        public void OnMetalloidsClicked()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsByGroup("Metalloid");
        }

        /// <summary>
        /// The block handlers compare Element.block with a single capital letter; any element whose
        /// block string differs in case or spacing is grayed.
        /// </summary>
        public void SBlock()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificBlock("S");
        }

        public void PBlock()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificBlock("P");
        }

        public void DBlock()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificBlock("D");
        }

        public void FBlock()
        {
            solid = false;
            liquid = false;
            gas = false;

            resetFilter();
            FilterElementsBySpecificBlock("F");
        }

        /// <summary>
        /// The tints come after resetFilter, which whitens every image in AllButtons, so the active
        /// state button ends up green even though the reset cleared it.
        /// </summary>
        private void checkState()
        {
            if (solid || liquid || gas)
            {
                resetFilter();

                // Each pass recolours every tile, so if more than one flag is true the last pass
                // run decides the result: gas over liquid over solid.
                if (solid)
                {
                    FilterElementsByState("solid");
                }

                if (liquid)
                {
                    FilterElementsByState("liquid");
                }

                if (gas)
                {
                    FilterElementsByState("gas");
                }

                // This is the only place the temperature is recorded, so FixedUpdate stops calling
                // checkState once an active state filter has caught up with the slider.
                myTemperature = periodicTableManager.temperatureSlider.value;
            }

            if (solid)
            {
                solidButton.color = Color.green;
            }
            else
            {
                solidButton.color = Color.white;
            }

            if (liquid)
            {
                liquidButton.color = Color.green;
            }
            else
            {
                liquidButton.color = Color.white;
            }

            if (gas)
            {
                gasButton.color = Color.green;
            }
            else
            {
                gasButton.color = Color.white;
            }
        }

        private void FilterElementsByState(string state)
        {
            // The slider is read once, so every element is judged at the same temperature.
            // Element.GetState must return exactly "solid", "liquid" or "gas" to match.
            float temp = periodicTableManager.temperatureSlider.value;
            foreach (Element element in periodicTableManager.elements)
            {
                // Black as the first colour shows a match and gray a non-match; every filter pass
                // uses this same pair.
                if (element.GetState(temp) == state)
                {
                    periodicTableManager.HighlightElement(element, Color.black, Color.black);
                }

                else
                {
                    periodicTableManager.HighlightElement(element, Color.gray, Color.black);
                }
            }
        }

        private void FilterElementsByGroup(string group)
        {
            foreach (Element element in periodicTableManager.elements)
            {
                if (element.group == group)
                {
                    periodicTableManager.HighlightElement(element, Color.black, Color.black);
                }
                else
                {
                    periodicTableManager.HighlightElement(element, Color.gray, Color.black);
                }
            }
        }

        private void FilterElementsBySpecificGroup(string specificGroup)
        {
            foreach (Element element in periodicTableManager.elements)
            {
                if (element.specificGroup == specificGroup)
                {
                    periodicTableManager.HighlightElement(element, Color.black, Color.black);
                }
                else
                {
                    periodicTableManager.HighlightElement(element, Color.gray, Color.black);
                }
            }
        }

        private void FilterElementsBySpecificBlock(string block)
        {
            foreach (Element element in periodicTableManager.elements)
            {
                if (element.block == block)
                {
                    periodicTableManager.HighlightElement(element, Color.black, Color.black);
                }
                else
                {
                    periodicTableManager.HighlightElement(element, Color.gray, Color.black);
                }
            }
        }

        private void FilterElementsByButton(params int[] buttonIndices)
        {
            foreach (Element element in periodicTableManager.elements)
            {
                // The inner IndexOf finds the element's tile among the manager's buttons and gives
                // -1 when the tile is not there. None of the indices passed by
                // OnChalcogenButtonClicked is -1, so such an element is grayed. A tile at position
                // 58, for example, is highlighted.
                if (System.Array.IndexOf(buttonIndices, System.Array.IndexOf(periodicTableManager.buttons, element.elementButton)) >= 0)
                {
                    periodicTableManager.HighlightElement(element, Color.black, Color.black);
                }
                else
                {
                    periodicTableManager.HighlightElement(element, Color.gray, Color.black);
                }
            }
        }

        /// <summary>
        /// Restores every tile and whitens the buttons but keeps the state flags, so a later
        /// checkState can reapply the state filter.
        /// </summary>
        public void resetFilter()
        {
            foreach (Element element in periodicTableManager.elements)
            {
                periodicTableManager.HighlightElement(element, Color.black, Color.black);
            }

            foreach(Image img in AllButtons)
            {
                img.color = Color.white; 
            }
        }

        /// <summary>
        /// Does the same restoring as resetFilter and also clears the state flags, which stops
        /// checkState from reapplying a state filter when the slider moves.
        /// </summary>
        public void TotalResetFilter()
        {
            solid = false;
            liquid = false;
            gas = false;
            foreach (Element element in periodicTableManager.elements)
            {
                periodicTableManager.HighlightElement(element, Color.black, Color.black);
            }

            foreach (Image img in AllButtons)
            {
                img.color = Color.white;
            }
        }
    }

}
