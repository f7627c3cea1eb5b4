/*
 * Activates one of three objects and deactivates the other two, based on an index from 1 to 3.
 */
using UnityEngine;

public class Switcher : MonoBehaviour
{
    public GameObject Scene1;
    public GameObject Scene2;
    public GameObject Scene3;

    public void swicth(int scene)
    {
        // Any value other than 1, 2 or 3 matches no case and changes nothing.
        switch (scene)
        {
            case 1:
                Scene1.SetActive(true);
                Scene2.SetActive(false);
                Scene3.SetActive(false);

                break;
            case 2:
                Scene1.SetActive(false);
                Scene2.SetActive(true);
                Scene3.SetActive(false);

                break;
            case 3:
                Scene1.SetActive(false);
                Scene2.SetActive(false);
                Scene3.SetActive(true);

                break;
        }
    }
}
