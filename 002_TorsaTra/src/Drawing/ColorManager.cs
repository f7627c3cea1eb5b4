/*
 * Wires each color button to set the canvas draw color from buttonColors at the same index, so
 * buttonColors needs at least as many entries as colorButtons.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Drawing
{
    public class ColorManager : MonoBehaviour
    {
        public DrawingCanvas drawingCanvas;
        public Button[] colorButtons;
        public Color[] buttonColors;

        void Start()
        {
            for (int i = 0; i < colorButtons.Length; i++)
            {
                int index = i; // Local copy for closure
                colorButtons[i].onClick.AddListener(() => drawingCanvas.SetDrawColor(buttonColors[index]));
            }
        }
    }
}
