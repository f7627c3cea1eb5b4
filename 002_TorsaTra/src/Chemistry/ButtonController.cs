/*
 * Switches between three display modes, each a public method used as a button handler. Each mode
 * shows only its own entry of buttons (index 0, 1 or 2) and sets the four entries of modelObject
 * in a fixed on/off pattern. The property and electron modes also reset every tile of
 * periodicTableManager to black through HighlightElement. The compound mode leaves the tiles as
 * they are. modelObject needs at least four entries.
 */
using UnityEngine;

namespace Chemistry
{
    public class ButtonController : MonoBehaviour
    {
        [SerializeField] GameObject[] buttons;
        [SerializeField] GameObject[] modelObject;
        public PeriodicManager periodicTableManager;


        public void PropertyButton()
        {
            SetActiveButton(0);
            modelObject[0].SetActive(true);
            modelObject[1].SetActive(true);
            modelObject[2].SetActive(false);
            modelObject[3].SetActive(false);
            foreach (var tile in periodicTableManager.elements)
            {
                periodicTableManager.HighlightElement(tile, Color.black, Color.black);
            }

        }
        public void ElectronButton()
        {
            SetActiveButton(1);
            modelObject[0].SetActive(false);
            modelObject[1].SetActive(true);
            modelObject[2].SetActive(false);
            modelObject[3].SetActive(false);

            foreach (var tile in periodicTableManager.elements)
            {
                periodicTableManager.HighlightElement(tile, Color.black, Color.black);
            }

        }
        public void CompoundButton()
        {
            SetActiveButton(2);
            modelObject[0].SetActive(false);
            modelObject[1].SetActive(false);
            modelObject[2].SetActive(true);
            modelObject[3].SetActive(true);
        }
        
        /// <summary>
        /// Only the entry at index stays active. An index outside the array hides every button.
        /// </summary>
        void SetActiveButton(int index)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].SetActive(i == index);
            }
        }
    }
}
