/*
 * Turns the label to match the main camera's rotation every frame after movement, so it always
 * faces the screen squarely.
 */
using UnityEngine;

public class LabelBillboardFacing : MonoBehaviour
{
    Camera _mainCam;

    void Start()
    {
        _mainCam = Camera.main;
    }

    void LateUpdate()
    {
        LookAtCam();
    }

    void LookAtCam()
    {
        if (!_mainCam)
        {
            _mainCam = Camera.main;
        }

        if (!_mainCam)
        {
            return;
        }

        transform.rotation = _mainCam.transform.rotation;
    }
}
