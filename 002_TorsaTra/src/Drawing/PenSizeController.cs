using UnityEngine;
using UnityEngine.UI;

namespace Drawing
{
    public class PenSizeController : MonoBehaviour
    {
        public DrawingCanvas drawingCanvas;
        public Button[] brashButtons;
        public int[] brashSizes; // pixel radius (DrawingCanvas.SetSize clamps to >= 1)

        // Start is called before the first frame update
        void Start()
        {
            for (int i = 0; i < brashButtons.Length; i++)
            {
                // This is a per-iteration copy for the closure. Capturing i itself would give
                // every button the final value of i.
                int index = i;
                brashButtons[i].onClick.AddListener(() =>
                {
                    drawingCanvas.SetSize(brashSizes[index]);
                });
            }
        }
    }
}
