/*
 * Wires two buttons so that each one shows its matching PDF viewer object and hides every other
 * one in the array.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PdfDynamics
{
    public class ScreenSizeController : MonoBehaviour
    {
        [SerializeField]
        private Button[] button;
        [SerializeField]
        private GameObject[] pdfViewerScreen;

        private void Start()
        {
            button[0].onClick.AddListener(()=> ToggleScreen(0));
            button[1].onClick.AddListener(()=> ToggleScreen(1));
        }

        private void ToggleScreen(int index)
        {
            for (var i = 0; i < pdfViewerScreen.Length; i++)
            {
                // An index with no matching entry turns every screen off.
                pdfViewerScreen[i].SetActive(i == index);
            }
        }
    }
}
