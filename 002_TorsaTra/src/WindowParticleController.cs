/*
 * Each frame, shows one of three window objects according to
 * ContentSelectionController.selectedContent and hides the other two.
 */
using UnityEngine;

public class WindowParticleController : MonoBehaviour
{
    public GameObject window1;
    public GameObject window2;
    public GameObject window3;

    void Update()
    {
        // Values other than 0, 1 or 2 match no case and leave the windows as they are.
        switch (ContentSelectionController.selectedContent)
        {
            case 0:
                window1.SetActive(true);
                window2.SetActive(false);
                window3.SetActive(false);
                break;
            case 1:
                window1.SetActive(false);
                window2.SetActive(true);
                window3.SetActive(false);
                break;
            case 2:
                window1.SetActive(false);
                window2.SetActive(false);
                window3.SetActive(true);
                break;
        }
    }
}
