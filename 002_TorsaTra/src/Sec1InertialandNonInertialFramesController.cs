/*
 * Sets the camera background to cameraBG in Start and on SetBGColor. It keeps the colour the
 * camera had at Start and puts it back when this component is disabled, if the camera still
 * exists.
 */
using UnityEngine;

public class Sec1InertialandNonInertialFramesController : MonoBehaviour
{
    public string definition;

    public string defInertialFrame;

    public string defNonInertialFrame;

    public TrainController trainController;


    public Color cameraBG;
    public Camera cameraFG;
    private Color ogColor;

    void Start()
    {
        ogColor = cameraFG.backgroundColor;
        cameraFG.backgroundColor = cameraBG;
    }

    public void SetBGColor()
    {
        cameraFG.backgroundColor = cameraBG;
    }

    private void OnDisable()
    {
        if (cameraFG != null)
        {
            cameraFG.backgroundColor = ogColor;
        }
    }
}
