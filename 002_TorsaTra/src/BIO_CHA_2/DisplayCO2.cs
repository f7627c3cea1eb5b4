/*
 * Writes the carbon dioxide formula, with a subscript two character, into the assigned TextMeshPro
 * label when the component starts.
 */
using UnityEngine;
using TMPro;

namespace BIO_CHA_2
{
    public class DisplayCO2 : MonoBehaviour
    {
        public TextMeshProUGUI textMeshProUI;

        void Start()
        {
            string content = "CO₂";
            textMeshProUI.text = content;
        }
    }
}
