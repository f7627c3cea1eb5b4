/*
 * Simulates a box pushed across a floor by a compressed spring. While the box is dragged, the drag
 * component reports its x, and that distance to the spring sets the spring's horizontal scale. On
 * release the box is tweened along x over two seconds by ½·k·compression² / friction. Each frame
 * Update applies a pending reset, keeps the spring scaled to the moving box once started,
 * refreshes the labels and moves the arrow marker. Start must run first, because it records the
 * rest distance that all scaling and compression use.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class PotentialEnergyController : MonoBehaviour
{
    public GameObject box;
    public GameObject spring;
    public GameObject verticalLine;
    private float initDistance;

    [Range(1, 10)]
    public int boxMass = 1;
    [Range(1, 10)]
    public int springConstant = 1;
    public DragPositionControl dragPositionControl;
    [Range(0,10)]
    public int floorFriction;
    private float deformation;

    public Vector3 boxInitPosition;
    public volatile bool reset;
    bool frictionZero;
    public bool start;
    public Transform arrowPosition;
    public GameObject arrow;
    public TextMeshProUGUI fText;
    public TextMeshProUGUI kText;
    public TextMeshProUGUI meterText;
    public TextMeshPro mText;
    public LineRenderer lineRenderer;
    public SpriteRenderer arrowSprite;

    // Start is called before the first frame update
    void Start()
    {
        // Rest length, the horizontal gap from the vertical line to the spring; it is the divisor
        // for the spring scale and the uncompressed reference in GetDistance.
        initDistance = Mathf.Abs(verticalLine.transform.position.x - spring.transform.position.x);
        dragPositionControl.OnDrag += OnBoxDrag;
        dragPositionControl.OnDragRelease += OnBoxReleaseFromDrag;

        // Starting deformation at the rest length gives zero compression and a scale of 1 until
        // the box moves.
        deformation = initDistance;
    }

    void OnBoxReleaseFromDrag()
    {
        start = true;
        // With zero friction the method returns before the tween, so GetDistance is never called
        // with a zero divisor.
        frictionZero = (floorFriction == 0);
        if (frictionZero)
            return;
        
        box.transform.DOMoveX(box.transform.position.x + GetDistance(), 2);
    }

    void OnBoxDrag(Vector3 vector)
    {
        // The 0.5 is taken off the box x before measuring to the spring. Example: spring at x = 0
        // and box dragged to 3.5 gives a deformation of 3.
        deformation = Mathf.Abs(vector.x - 0.5f - spring.transform.position.x);
        UpdateSpring();
    }
    
    // Update is called once per frame
    void Update()
    {
        if (reset)
        {
            reset = false;
            ResetSimulation();
        }

        if (start)
        {
            // Same measurement as during a drag, but from the box's actual position while the
            // tween moves it.
            deformation = Mathf.Abs(box.transform.position.x - 0.5f - spring.transform.position.x);
            UpdateSpring();
        }

        UpdateInfo();

        UpdateArrow();
    }

    void UpdateArrow()
    {
        arrow.transform.position = new Vector3(arrowPosition.position.x, arrow.transform.position.y, arrow.transform.position.z);
        lineRenderer.SetPosition(1, arrow.transform.position);
        // Signed distance from the vertical line; a negative value flips the sprite to the other
        // side.
        float distance = arrow.transform.position.x - verticalLine.transform.position.x;
        meterText.text = $"{distance:F2}m";
        if (distance < 0)
        {
            arrowSprite.flipX = true;
        }
        else
        {
            arrowSprite.flipX = false;
        }
    }

    void UpdateInfo()
    {
        fText.text = $"f = {floorFriction}N";
        kText.text = $"k = {springConstant}N/m";
        mText.text = $"{boxMass} kg";
    }

    private void UpdateSpring()
    {
        // Deformation over the rest length, clamped to 0..1, so stretching past rest never makes
        // the spring longer. Example: rest 4 and deformation 3 give a scale of 0.75.
        spring.transform.localScale = new Vector3(Mathf.Clamp(deformation / initDistance, 0, 1), spring.transform.localScale.y, spring.transform.localScale.z);
    }

    void FixedUpdate()
    {
        if (frictionZero)
            return;
        
        
    }

    void ResetSimulation()
    {
        // Kills any running tween first so it cannot keep moving the box after its position is
        // restored.
        box.transform.DOKill();
        start = false;
        box.transform.position = boxInitPosition;
    }

    float GetDistance()
    {
        //x = ½ * C * ∆L² / f
        float compression = initDistance - deformation;
        // Example: k = 2, rest 4, deformation 3 gives compression 1, so with f = 1 the travel is
        // 0.5·2·1·1 / 1 = 1. Deformation beyond rest gives negative compression, but squaring
        // keeps the distance positive.
        return (0.5f * springConstant * compression * compression / floorFriction);
    }
    
}
