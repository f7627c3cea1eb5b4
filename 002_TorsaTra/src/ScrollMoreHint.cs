using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hints that a grid in a ScrollRect has more rows below what fits. It never changes the grid's cell size, column count
/// or the content's width. The parts are:
///
/// - A peek of the next row, by tightening the grid's top padding and row gap, never below their floors. Opt-out, one
///   Inspector field.
/// - A footer tab, shown while there is more to scroll. At the bottom of the list it scrolls back to the top; anywhere
///   else it scrolls to the next row.
/// - Dots, a vertical layout group plus a content size fitter, one per row, with a marker that follows the scroll
///   position. Tapping a dot scrolls to its row.
/// - The tab's chevron swells up and back down, repeating while the tab shows, and turns up at the end of the list.
///   The tab itself is never moved or scaled.
/// - The geometry is read from the grid (cell size, gap, padding, columns) and the content (its width), so it does not
///   depend on the screen size. The first look happens a frame after the component is enabled, once the rows are laid out.
///
/// Scroll positions are driven through _scroll.verticalNormalizedPosition; a value moved since our last write belongs to
/// someone else (a drag, a bounce, another script), so the tween stops rather than fights it.
///
/// The hint does nothing on a grid whose rows fit: the tab and the dots only show where there is more to scroll to.
/// </summary>
[DisallowMultipleComponent]
public sealed class ScrollMoreHint : MonoBehaviour
{
    const float TakeoverEpsilon = 0.002f;

    [Serializable]
    public class Settings
    {
        [Header("Peek of the next row")]
        [Tooltip("How much of the second row shows above the footer at the top of the list, in canvas pixels. The grid tightens its top padding and row gap to reach it, never below the two floors under this. 0 leaves the layout as authored. A list that already shows more than this is left alone.")]
        [Min(0f)] public float peekPixels = 56f;
        [Tooltip("Floor for the gap between rows when tightening.")]
        [Min(0f)] public float minRowGap = 16f;
        [Tooltip("Floor for the space above the first row when tightening.")]
        [Min(0f)] public float minTopPadding = 20f;

        [Header("Row dots")]
        [Tooltip("Hide the dot track while it overlaps the cards' columns. Where it overlaps is up to where you put it on the prefab. Off: it shows whenever there is more below, wherever it is.")]
        public bool hideDotsOverCards = true;

        [Header("Motion")]
        [Tooltip("How big the footer tab's chevron swells to catch the eye (1 = no swell). It is the only thing that animates; the tab is never moved or scaled. It repeats for as long as the tab is shown.")]
        [Min(1f)] public float chevronSwell = 1.25f;
        [Tooltip("Seconds the chevron takes to swell, and the same again to shrink back.")]
        [Min(0.05f)] public float chevronSwellSeconds = 0.6f;
        [Tooltip("Seconds the chevron takes to turn up at the end of the list and back.")]
        [Min(0.05f)] public float turnSeconds = 0.25f;
        [Tooltip("Seconds a tab or dot tap takes to scroll to its row.")]
        [Min(0.05f)] public float scrollSeconds = 0.4f;
    }

    [SerializeField] Settings settings = new();

    [Header("Authored on the prefab")]
    [Tooltip("The footer tab. Its object is deactivated while there is nothing to scroll.")]
    [SerializeField] Button tab;
    [SerializeField] RectTransform chevron;
    [Tooltip("The dot track: a vertical layout group with a content size fitter. Place it anywhere; its height follows the rows. Its object is deactivated while there is nothing to scroll.")]
    [SerializeField] VerticalLayoutGroup track;
    [Tooltip("The marker that slides along the track. Anchor it to the track's centre; only its Y is driven.")]
    [SerializeField] RectTransform fill;
    [Tooltip("The first row's dot. Its height is the row height; more rows are copies of it.")]
    [SerializeField] Button rowDot;

    ScrollRect _scroll;
    GridLayoutGroup _grid;
    RectTransform _content;
    RectTransform _track;

    float _origPadTop;
    float _origGap;
    float _slotHeight;
    int _columns = 1;
    int _rows;

    float _cell;
    float _gap;
    float _padTop;
    /// <summary>
    /// Grows to the row count and is never shrunk; only the first _rows entries are current.
    /// </summary>
    float[] _snap = new float[4];
    float _maxOffset;
    float _lastDriven;
    bool _chevronUp;

    // The dots, one per row; the first is the authored rowDot, the rest are copies of it.
    readonly List<RectTransform> _slots = new List<RectTransform>();

    // The row count the dots were last laid out for.
    int _laidRows;

    // Set on enable, so the first look waits until LateUpdate, when the rows have been built and laid out.
    bool _lookPending;

    DG.Tweening.Tween _chevronTurn;
    DG.Tweening.Tween _chevronSwell;
    DG.Tweening.Tween _scrollTween;

    RectTransform View => _scroll.viewport != null ? _scroll.viewport : (RectTransform)_scroll.transform;

    void Awake()
    {
        if (tab == null || chevron == null || track == null || fill == null || rowDot == null)
        {
            Debug.LogError($"[ScrollMoreHint] A reference is not assigned on '{name}'.", this);
            enabled = false;
            return;
        }
        _scroll = GetComponentInParent<ScrollRect>(true);
        if (_scroll == null || _scroll.content == null || !_scroll.content.TryGetComponent(out _grid))
        {
            Debug.LogWarning($"[ScrollMoreHint] '{name}' is not under a ScrollRect whose content has a GridLayoutGroup, so there are no rows to hint at.", this);
            enabled = false;
            return;
        }
        _content = _scroll.content;
        _track = (RectTransform)track.transform;
        _origPadTop = _grid.padding.top;
        _origGap = _grid.spacing.y;
        // Read once from the authored dot. FillY assumes every copy has this height.
        _slotHeight = ((RectTransform)rowDot.transform).sizeDelta.y;
        tab.onClick.AddListener(OnTabClicked);
        // Registers the authored dot as row 0, so _slots is never empty after Awake.
        AddSlot();
    }

    void OnEnable()
    {
        if (_scroll == null)
            return;   // a setup problem, reported in Awake
        // Whether anything is below is measured in LateUpdate, once the rows have laid out.
        tab.gameObject.SetActive(false);
        track.gameObject.SetActive(false);
        // Removing first keeps an enable/disable cycle from adding the listener twice.
        _scroll.onValueChanged.RemoveListener(OnScrolled);
        _scroll.onValueChanged.AddListener(OnScrolled);
        _lookPending = true;
    }

    void LateUpdate()
    {
        if (!_lookPending)
            return;
        _lookPending = false;
        // Without this, ReadGeometry can run before the grid has sized its content, and the rows
        // and _maxOffset come out wrong.
        Canvas.ForceUpdateCanvases();   // lay out the rows just built, so ReadGeometry never reads a height of 0
        // OnScrolled does not use its argument, so default is enough.
        OnScrolled(default);
    }

    void OnDisable()
    {
        if (_scroll == null)
            return;
        _scroll.onValueChanged.RemoveListener(OnScrolled);
        StopTweens();
    }

    /// <summary>
    /// Reacts to the scroll value, which every path that moves the content fires: a finger drag, the dot taps, the
    /// tab's step, and any other script setting verticalNormalizedPosition.
    /// </summary>
    void OnScrolled(Vector2 unused)
    {
        if (!ReadGeometry())
            return;
        float offset = _content.anchoredPosition.y;
        UpdateTab(offset);
        UpdateDots(offset);
    }

    /// <summary>
    /// True once the viewport has a height. Counts the active rows, tightens the grid for the peek, then reads the cell
    /// height, gap and padding to work out how far the content can scroll and where each row starts.
    /// </summary>
    bool ReadGeometry()
    {
        float viewHeight = View.rect.height;
        if (viewHeight <= 1f)
            return false;
        int active = 0;
        for (int i = 0; i < _content.childCount; i++)
            if (_content.GetChild(i).gameObject.activeSelf)
                active++;
        _columns = Columns();
        // Ceiling division: 7 active cards in 3 columns make 3 rows. No active cards make 0 rows,
        // and then the tab and dots stay hidden.
        _rows = (active + _columns - 1) / _columns;
        // Has to run before the cell, gap and padding are read below, so the offsets are measured
        // under the tightened layout.
        Tighten(viewHeight);
        _cell = _grid.cellSize.y;
        _gap = _grid.spacing.y;
        _padTop = _grid.padding.top;
        // The content's full height under the tightened values. For 3 rows of 200 with a gap of
        // 20, padTop 20 and bottom padding 20, that is 20 + 600 + 40 + 20 = 680.
        float footprint = _padTop + _rows * _cell + Mathf.Max(0, _rows - 1) * _gap + _grid.padding.bottom;
        _maxOffset = Mathf.Max(0f, footprint - viewHeight);
        if (_snap.Length < _rows)
            Array.Resize(ref _snap, _rows);
        for (var row = 0; row < _rows; row++)
            _snap[row] = Mathf.Min(row * (_cell + _gap), _maxOffset);
        return true;
    }

    /// <summary>The grid's column count: its own Constrained value, or the flexible layout's (content width plus the
    /// spacing, divided by one cell plus the spacing).</summary>
    int Columns()
    {
        if (_grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            return Mathf.Max(1, _grid.constraintCount);
        float usable = _content.rect.width - _grid.padding.horizontal + _grid.spacing.x;
        return Mathf.Max(1, Mathf.FloorToInt(usable / (_grid.cellSize.x + _grid.spacing.x)));
    }

    /// <summary>
    /// Brings the top padding and row gap down from their authored values for the peek, never below the two floors. A
    /// list that already shows more than the wanted peek keeps its authored values. Writes only what changed.
    /// </summary>
    void Tighten(float viewHeight)
    {
        // Always starts from the values captured in Awake, not the current grid, so tightening
        // again on every scroll tick never compounds.
        float padTop = _origPadTop;
        float gap = _origGap;
        if (_rows > 1 && settings.peekPixels > 0f)
        {
            // How much of the second row is missing from the peek with the authored padding and gap.
            float shortfall = settings.peekPixels - (viewHeight - (padTop + _grid.cellSize.y + gap));
            float padRoom = Mathf.Max(0f, padTop - settings.minTopPadding);
            float gapRoom = Mathf.Max(0f, gap - settings.minRowGap);
            float room = padRoom + gapRoom;
            if (shortfall > 0f && room > 0f)
            {
                // Both values give up the same fraction of their spare room. With a padRoom of 20,
                // a gapRoom of 24 and a shortfall of 36, the scale is about 0.82: the padding
                // drops about 16 and the gap about 20. The scale is capped at 1, so neither value
                // goes below its floor.
                float scale = Mathf.Min(1f, shortfall / room);
                padTop -= padRoom * scale;
                gap -= gapRoom * scale;
            }
        }
        // The padding is an int, so it is rounded. The gap is rounded too, so both stay on whole
        // pixels.
        var top = Mathf.RoundToInt(padTop);
        // Only assigning on a change keeps the grid from marking its layout dirty on every scroll
        // tick.
        if (_grid.padding.top != top)
        {
            RectOffset pad = _grid.padding;
            _grid.padding = new RectOffset(pad.left, pad.right, top, pad.bottom);
        }
        gap = Mathf.Round(gap);
        if (!Mathf.Approximately(_grid.spacing.y, gap))
            _grid.spacing = new Vector2(_grid.spacing.x, gap);
    }

    /// <summary>Shows the tab while anything is below, turns its chevron up at the end of the list, and keeps the chevron
    /// swelling while the tab shows.</summary>
    void UpdateTab(float offset)
    {
        bool below = _maxOffset > 1f;
        SetShown(tab.gameObject, below);
        bool atBottom = offset >= _maxOffset - 1f;
        SetChevronUp(below && atBottom);
        SetChevronSwell(below);
    }

    /// <summary>SetActive only when the value changes.</summary>
    static void SetShown(GameObject target, bool shown)
    {
        if (target.activeSelf != shown)
            target.SetActive(shown);
    }

    /// <summary>Turns the chevron only when the target state changes, so each scroll tick doesn't restart the same
    /// turn tween.</summary>
    void SetChevronUp(bool up)
    {
        if (_chevronUp == up)
            return;
        _chevronUp = up;
        _chevronTurn?.Kill();
        _chevronTurn = chevron.DOLocalRotate(new Vector3(0f, 0f, up ? 180f : 0f), settings.turnSeconds)
            .SetEase(Ease.OutCubic)
            .SetUpdate(true)
            .SetLink(gameObject);
    }

    /// <summary>Starts or kills the looping swell tween to match whether the tab is shown.</summary>
    void SetChevronSwell(bool on)
    {
        on &= settings.chevronSwell > 1f;   // no swell asked for
        // A null _chevronSwell means no swell is running, so this returns when the state already
        // matches.
        if (on == (_chevronSwell != null))
            return;
        if (on)
        {
            _chevronSwell = chevron.DOScale(settings.chevronSwell, settings.chevronSwellSeconds)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true)
                .SetLink(gameObject);
        }
        else
        {
            _chevronSwell.Kill();
            _chevronSwell = null;
            // The looping tween never finishes on its own, so the scale must be reset by hand.
            chevron.localScale = Vector3.one;   // the swell was cut off mid-scale: land back on 1
        }
    }

    /// <summary>
    /// At the end of the list: back to the top. Anywhere else: to the next row's start, or to the end if no row
    /// starts further down.
    /// </summary>
    void OnTabClicked()
    {
        float offset = _content.anchoredPosition.y;
        // The 1-pixel tolerance lets a position a hair short of the end still count as the bottom.
        if (offset >= _maxOffset - 1f)
        {
            ScrollTo(0f);
            return;
        }
        for (var row = 0; row < _rows; row++)
        {
            // Takes the first snap more than a pixel below the current offset, so a tap while
            // sitting on a row's start moves on to the next row.
            if (_snap[row] > offset + 1f)
            {
                ScrollTo(_snap[row]);
                return;
            }
        }
        // No snap is further down, so it scrolls to the end instead.
        ScrollTo(_maxOffset);
    }

    void UpdateDots(float offset)
    {
        // The dots need at least two rows and something to scroll.
        bool shown = _rows > 1 && _maxOffset > 1f && !(settings.hideDotsOverCards && TrackOverCards());
        SetShown(track.gameObject, shown);
        if (!shown)
            return;
        // Relaying out only when the row count changes keeps SetActive and rebuilds off the
        // per-tick path.
        if (_laidRows != _rows)
        {
            LayoutDots();
            _laidRows = _rows;
        }
        fill.anchoredPosition = new Vector2(fill.anchoredPosition.x, FillY(FillRow(offset)));
    }

    // Scratch buffer for GetWorldCorners, shared by both rects in TrackOverCards.
    static readonly Vector3[] Corners = new Vector3[4];

    /// <summary>Whether the track's horizontal extent overlaps the content's, both measured in the viewport's space.</summary>
    bool TrackOverCards()
    {
        // Both rects are measured in the viewport's space, so the comparison holds whatever their
        // parents and scales are.
        Transform content = View;
        _track.GetWorldCorners(Corners);
        var trackLeft = content.InverseTransformPoint(Corners[0]).x;
        var trackRight = content.InverseTransformPoint(Corners[2]).x;
        _content.GetWorldCorners(Corners);
        var contentLeft = content.InverseTransformPoint(Corners[0]).x;
        var contentRight = content.InverseTransformPoint(Corners[2]).x;
        return trackRight > contentLeft && trackLeft < contentRight;
    }

    /// <summary>One active dot per row: missing dots are added, and dots beyond the row count are deactivated rather
    /// than destroyed, so a list that grows and shrinks reuses them.</summary>
    void LayoutDots()
    {
        bool added = false;
        for (var row = 0; row < _slots.Count || row < _rows; row++)
        {
            if (row >= _slots.Count)
            {
                AddSlot();
                added = true;
            }
            _slots[row].gameObject.SetActive(row < _rows);
        }

        if (added)
            fill.SetAsLastSibling();   // past every slot, so the fill still draws over them all

        LayoutRebuilder.MarkLayoutForRebuild(_track);
    }

    /// <summary>
    /// Adds a dot for the next row; the first is the authored rowDot. A tap scrolls to where its row begins (clamped to
    /// the last row).
    /// </summary>
    void AddSlot()
    {
        var row = _slots.Count;
        Button slot = row == 0 ? rowDot : Instantiate(rowDot, _track);
        slot.name = $"Row {row + 1}";
        // row is captured per dot. It is clamped at tap time, because a dot can outlive a shrink
        // in the row count.
        slot.onClick.AddListener(() => ScrollTo(_snap[Mathf.Min(row, _rows - 1)]));
        _slots.Add((RectTransform)slot.transform);
    }

    /// <summary>
    /// Where the fill sits along the rows, as a fractional row index: the row the offset has passed, plus how far it is
    /// towards the next row's start. Past the last row's start it stays clamped to the last row.
    /// </summary>
    float FillRow(float offset)
    {
        for (var row = 1; row < _rows; row++)
        {
            float rowBottom = _snap[row - 1];
            float rowTop = _snap[row];
            // The last row never continues, so an offset past every snap still returns a value.
            if (offset > rowTop && row < _rows - 1)
                continue;   // past it, and a later row exists: the next one's turn
            // rowTop can equal rowBottom where the snaps are clamped at _maxOffset. The fraction
            // then counts as 1 to avoid dividing by zero.
            return row - 1 + (rowTop > rowBottom ? Mathf.Clamp01((offset - rowBottom) / (rowTop - rowBottom)) : 1f);
        }
        // Fewer than two rows: the fill sits on the first dot.
        return 0f;
    }

    /// <summary>
    /// The fill's anchored Y for the value FillRow returns, with the track anchored to its centre: the track's height
    /// comes from its padding, one dot per row and the spacing between them, and the result is the centre of dot `row`,
    /// interpolated for a fractional one.
    /// </summary>
    float FillY(float row)
    {
        RectOffset pad = track.padding;
        float count = _rows;
        // Half the track's height, minus the distance from the top to the centre of the dot. For a
        // fractional row this slides linearly between dots.
        return (pad.top + pad.bottom + count * _slotHeight + (count - 1) * track.spacing) * 0.5f - pad.top - (row + 0.5f) * _slotHeight - row * track.spacing;
    }

    // Eases the scroll position to the given content offset.
    void ScrollTo(float targetOffset)
    {
        if (_maxOffset <= 1f)
            return;
        // Kill-then-create rather than retargeting the running tween.
        _scrollTween?.Kill();
        // Clears any leftover inertia, which would otherwise move the position between ticks and
        // trip the takeover check.
        _scroll.StopMovement();
        var from = _scroll.verticalNormalizedPosition;
        // verticalNormalizedPosition is 1 at the top, so the offset is inverted. An offset of 250
        // with a _maxOffset of 500 gives 0.5.
        var to = 1f - Mathf.Clamp01(targetOffset / _maxOffset);
        _lastDriven = from;   // the takeover check's baseline for the first DriveScroll tick
        _scrollTween = DOVirtual.Float(from, to, settings.scrollSeconds, DriveScroll)
            .SetEase(Ease.InOutCubic)
            .SetUpdate(true)
            .SetLink(gameObject)
            .OnKill(() => _scrollTween = null);
    }

    void DriveScroll(float value)
    {
        // Stops when the scroll position is no longer where the last tick left it: a drag or another script has
        // taken it over.
        if (Mathf.Abs(_scroll.verticalNormalizedPosition - _lastDriven) > TakeoverEpsilon)
        {
            _scrollTween?.Kill();
            return;
        }
        _scroll.verticalNormalizedPosition = value;
        _lastDriven = _scroll.verticalNormalizedPosition;   // read back, as the ScrollRect may adjust what was written
    }

    void StopTweens()
    {
        _chevronTurn?.Kill();
        _chevronSwell?.Kill();
        _scrollTween?.Kill();
        _chevronTurn = _chevronSwell = null;
        _scrollTween = null;
        chevron.localScale = Vector3.one;
        // Leaves the chevron at rest in the pose _chevronUp records, so SetChevronUp's early
        // return stays consistent after enable.
        chevron.localRotation = Quaternion.Euler(0f, 0f, _chevronUp ? 180f : 0f); // land on the pose _chevronUp says, since the turn tween was cut off
    }
}
