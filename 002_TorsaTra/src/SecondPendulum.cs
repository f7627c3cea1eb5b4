using DG.Tweening;
using UnityEngine;

/// <summary>
/// Swings the anchor, and with it the bob, between -angle and +angle indefinitely.
/// </summary>
public class SecondPendulum : MonoBehaviour
{
    public float angle = -4;
    public GameObject bob;
    public Transform anchor;
    public LineRenderer lineRenderer;
    public string definition;
    
    private void Start()
    {
        //attach bob as child and set anchor rotation.
        bob.transform.parent = anchor;
        // Starts at -angle; the tween adds 2·angle, so it swings from -angle to +angle.
        anchor.localRotation = Quaternion.Euler(0, 0, -angle);
        // A loop count of -1 means infinite; Yoyo with InOutSine gives a smooth back-and-forth
        // every second.
        anchor.DORotate(new Vector3(0, 0, angle * 2),1f, RotateMode.WorldAxisAdd).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    // Update is called once per frame
    void Update()
    {

        lineRenderer.SetPosition(0, anchor.position);
        lineRenderer.SetPosition(1, bob.transform.position);
    }
}
