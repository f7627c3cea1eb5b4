/*
 * Splits the screen between an inertial camera and a second camera that trails a rotating disk
 * from a fixed world offset and looks at it each frame.
 */
using UnityEngine;

public class Phy2Ch8CameraManager : MonoBehaviour
{
    public Camera inertialCam;
    public Camera nonInertialCam;
    public Transform rotatingFrame;

    void Start()
    {
        // Split screen
        inertialCam.rect = new Rect(0f, 0f, 0.5f, 1f);
        nonInertialCam.rect = new Rect(0.5f, 0f, 0.5f, 1f);
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the disk has already moved this frame before the
    /// camera follows it.
    /// </summary>
    void LateUpdate()
    {
        // Keep non-inertial camera following disk
        nonInertialCam.transform.position = rotatingFrame.position + new Vector3(0, 8, -8);
        nonInertialCam.transform.LookAt(rotatingFrame);
    }
}
