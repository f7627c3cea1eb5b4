/*
 * Animates two UI stones launched with the same speed and angle from the sliders. One keeps that
 * velocity and wraps across its panel. The other loses vertical speed at a constant rate until it
 * lands on a floor 30 units above its panel's bottom. Play resets both stones and starts them.
 * Update moves them each frame, drops trail dots behind them, and then applies the wrap or floor
 * rule. Positions are anchoredPosition values in each stone's parent panel, and those panels are
 * captured in Start, so Start must run before Play.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class Inertia : MonoBehaviour
{
    [Header("Slider ও Button")]
    public Slider speedSlider;
    public Slider angleSlider;
    public Button playButton;
    public Button resetButton;

    [Header(" UI Image prefab")]
    public Image trailDotPrefab;


    // সমীকরণ মেলাতেই এগুলো UI এর speedSlider / angleSlider এ বাঁধা।

    public float minSpeed = 150f;
    public float maxSpeed = 600f;
    public float minAngle = 10f;
    public float maxAngle = 80f;

    [Header("gravity (real নয়)")]
    public float gravity = 500f;

    public float dotSpacing = 14f;


    /// <summary>
    /// Every trail dot spawned by LeaveDot; ResetDemo destroys them and clears the list.
    /// </summary>
    private readonly List<GameObject> _dots = new List<GameObject>();

    private Vector2 _spaceStart;
    private Vector2 _groundStart;
    private Vector2 _spaceVel;
    private Vector2 _groundVel;
    private bool _spaceMoving;
    private bool _groundMoving;
    private RectTransform _spacePanel;
    private RectTransform _groundPanel;
    /// <summary>
    /// Position of the last dot placed for each stone; a new dot appears only once the stone is
    /// dotSpacing away from it.
    /// </summary>
    private Vector2 _lastSpaceDot;
    private Vector2 _lastGroundDot;

    public RectTransform spaceStone;   // space (straight-line)
    public RectTransform groundStone;  // ground (projectile)

    void Start()
    {
        // A slider value below the minimum is replaced by the midpoint, e.g. (150 + 600) × 0.5 =
        // 375.
        if (speedSlider != null) { speedSlider.minValue = minSpeed; speedSlider.maxValue = maxSpeed; if (speedSlider.value < minSpeed) speedSlider.value = (minSpeed + maxSpeed) * 0.5f; }
        if (angleSlider != null) { angleSlider.minValue = minAngle; angleSlider.maxValue = maxAngle; if (angleSlider.value < minAngle) angleSlider.value = 38f; }

        // Start positions and parent panels are read once here; ResetDemo returns the stones to
        // these positions.
        if (spaceStone != null) { _spaceStart = spaceStone.anchoredPosition; _spacePanel = spaceStone.parent as RectTransform; }
        if (groundStone != null) { _groundStart = groundStone.anchoredPosition; _groundPanel = groundStone.parent as RectTransform; }

        if (playButton != null) playButton.onClick.AddListener(Play);
        if (resetButton != null) resetButton.onClick.AddListener(ResetDemo);
    }



    //speedSlider এর value (magnitude)  angleSlider direction
    public void Play()
    {
        // Resetting first clears the previous trail and restarts both stones from their start
        // positions.
        ResetDemo();

        float magnitude = speedSlider != null ? speedSlider.value : 350f;
        float deg = angleSlider != null ? angleSlider.value : 38f;
        float th = deg * Mathf.Deg2Rad;

        // direction amplitude/magnitude আলাদা
        Vector2 v = new Vector2(Mathf.Cos(th), Mathf.Sin(th)) * magnitude;

        // Both stones share the launch velocity; for 350 at 38° it is about (275.8, 215.5).
        _spaceVel = v;     
        _groundVel = v;

        // Seeding the last-dot positions with the start means the first dot appears only after the
        // stone has moved dotSpacing.
        _lastSpaceDot = _spaceStart;
        _lastGroundDot = _groundStart;

        _spaceMoving = true;
        _groundMoving = true;
    }

    void ResetDemo()
    {
        _spaceMoving = false;
        _groundMoving = false;

        if (spaceStone != null) spaceStone.anchoredPosition = _spaceStart;
        if (groundStone != null) groundStone.anchoredPosition = _groundStart;

        foreach (var d in _dots) if (d != null) Destroy(d);
        _dots.Clear();
    }

    void Update()
    {
        float dt = Time.deltaTime;

        if (_spaceMoving && spaceStone != null)
        {
            spaceStone.anchoredPosition += _spaceVel * dt;
            LeaveDot(spaceStone, _spacePanel, ref _lastSpaceDot, new Color(0.7f, 0.8f, 1f));
            WrapHorizontally(spaceStone, _spacePanel);
        }

        if (_groundMoving && groundStone != null)
        {
            // Velocity is lowered before the move; with vy 215.5 and gravity 500 the stone would
            // return to launch height after about 0.86 s.
            _groundVel.y -= gravity * dt;
            groundStone.anchoredPosition += _groundVel * dt;
            LeaveDot(groundStone, _groundPanel, ref _lastGroundDot, new Color(0.9f, 0.55f, 0.15f));
            StopAtGround(groundStone, _groundPanel);
        }
    }

    void WrapHorizontally(RectTransform stone, RectTransform panel)
    {
        if (panel == null) return;
        float halfW = panel.rect.width * 0.5f;
        Vector2 p = stone.anchoredPosition;
        // Only the right edge is checked, which matches rightward motion for angles between 10°
        // and 80°; past halfWidth + 20 the stone reappears 20 beyond the left edge.
        if (p.x > halfW + 20f)
        {
            p.x = -halfW - 20f;
            stone.anchoredPosition = p;
            // Moving the space stone's last-dot record to the new position keeps LeaveDot from
            // dropping a dot at the left edge right after the jump.
            _lastSpaceDot = p;
        }
    }

    void StopAtGround(RectTransform stone, RectTransform panel)
    {
        if (panel == null) return;
        // The floor sits 30 units above the panel's bottom edge; landing clamps y there and stops
        // further ground updates.
        float groundY = -panel.rect.height * 0.5f + 30f;
        Vector2 p = stone.anchoredPosition;
        if (p.y <= groundY)
        {
            p.y = groundY;
            stone.anchoredPosition = p;
            _groundVel = Vector2.zero;
            _groundMoving = false;
        }
    }

    void LeaveDot(RectTransform stone, RectTransform panel, ref Vector2 last, Color c)
    {
        if (trailDotPrefab == null || panel == null) return;
        // Spacing dots by distance rather than by frame keeps trail density the same at any frame
        // rate.
        if (Vector2.Distance(stone.anchoredPosition, last) < dotSpacing) return;

        Image d = Instantiate(trailDotPrefab, panel);
        d.rectTransform.anchoredPosition = stone.anchoredPosition;
        d.color = c;
        // Making the dot the first sibling draws it behind the stones and the other panel
        // children.
        d.transform.SetAsFirstSibling();

        _dots.Add(d.gameObject);
        last = stone.anchoredPosition;
    }
}
