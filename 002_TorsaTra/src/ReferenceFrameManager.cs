/*
 * Holds which body, ground or train, serves as the reference frame, and exposes it through a
 * static Instance; Awake sets Instance, so the last instance to wake wins.
 */
using UnityEngine;

public class ReferenceFrameManager : MonoBehaviour
{
    public static ReferenceFrameManager Instance;

    public enum FrameType { Ground, Train }
    public FrameType activeFrame = FrameType.Ground;

    [Header("Frame Objects")]
    public Rigidbody groundRb;
    public Rigidbody trainRb;

    void Awake()
    {
        Instance = this;
    }

    public Rigidbody GetActiveFrameRb()
    {
        return activeFrame == FrameType.Ground ? groundRb : trainRb;
    }

    public void SwitchFrame(int frameIndex)
    {
        // 0 selects Ground and 1 selects Train; any other int gives an unnamed value, which
        // GetActiveFrameRb treats as the train.
        activeFrame = (FrameType)frameIndex;
        Debug.Log("Switched frame to: " + activeFrame.ToString());
    }
}
