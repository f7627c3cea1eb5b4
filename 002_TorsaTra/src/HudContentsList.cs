/*
 * Builds one tappable row per non-empty section title of the chapter ChapterInfoManager reports,
 * and keeps the rows' highlight, lock state and card size in step with the tab controller.
 * HandleChapterReady rebuilds the list from pooled clones of the template, and HandleSectionSet
 * moves the highlight. Each LateUpdate shows the key only while a scroll arrow is active. While
 * the panel is open, it also syncs the lock, resizes the card, and centres the current row on the
 * frame the panel opens. A tap selects that section, aims the slider at it and closes the panel.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Utilities.TextRenderSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tab bar's overflow key and the contents list over the panel: every
/// heading of the opened chapter, numbered in Bangla digits, a tap reaching
/// that tab through the tab controller.
/// </summary>
[DisallowMultipleComponent]
public class HudContentsList : MonoBehaviour
{
    /// <summary>
    /// Grey level for locked rows; Shade turns it into an opaque colour.
    /// </summary>
    const float LockedShade = 0.55f;

    [Header("Tab bar")]
    public BottomTabController tabs;

    [Tooltip("The key is on only while one of these arrows is showing, that is while the tabs scroll.")]
    public GameObject leftArrow;
    public GameObject rightArrow;

    [Tooltip("The open card never reaches below the top of this rect.")]
    public RectTransform tabBar;

    [Header("Look (design units, baked)")]
    public float rowHeight = 56f;
    public float rowGap = 8f;
    [Tooltip("Card top to the first row.")] public float headHeight = 66f;

    public float bottomPad = 18f;
    [Tooltip("Free space kept between the card and the tab bar.")] public float bottomMargin = 14f;

    [Tooltip("Panel units per design unit.")]
    public float unit = 1f;

    public Color numberNormal = Color.white, numberOn = Color.white;
    public Color titleNormal = Color.white, titleOn = Color.white;

    [Header("Key and panel")]
    public GameObject key;
    public HudPanelKey keyPanel;
    public RectTransform panel;
    public RectTransform card;
    public ScrollRect scroll;
    public RectTransform content;

    [Tooltip("Inactive row the list is cloned from.")]
    public GameObject rowTemplate;

    public Sprite pillNormal;
    public Sprite pillOn;

    readonly List<Row> _rows = new List<Row>();
    readonly Vector3[] _corners = new Vector3[4];
    /// <summary>
    /// Starts at -1, so OnEnable applies a chapter that is already loaded, yet skips a rebuild when
    /// re-enabled with no newer chapter.
    /// </summary>
    int _appliedVersion = -1;
    /// <summary>
    /// Rows in use; _rows may hold more pooled rows, kept inactive, and only the first _shown are
    /// highlighted or searched.
    /// </summary>
    int _shown;
    /// <summary>
    /// A section index into the chapter's full list, not a row position, since empty titles get no
    /// row.
    /// </summary>
    int _current;
    bool _wasOpen;
    bool _locked;
    /// <summary>
    /// Heights Layout last clamped the scroll position for; -1 forces the next Layout to clamp.
    /// </summary>
    float _lastListHeight = -1f;
    float _lastViewHeight = -1f;

    void OnEnable()
    {
        ChapterInfoManager.OnChapterReady += HandleChapterReady;
        BottomTabController.OnSectionSet += HandleSectionSet;

        var data = ChapterInfoManager.Current;
        // Catches a chapter that became ready while this was disabled and not subscribed.
        if (data != null && data.Version > _appliedVersion) HandleChapterReady(data);
    }

    void OnDisable()
    {
        ChapterInfoManager.OnChapterReady -= HandleChapterReady;
        BottomTabController.OnSectionSet -= HandleSectionSet;
    }

    void HandleChapterReady(ChapterData data)
    {
        _appliedVersion = data.Version;
        // A new chapter highlights its first section until OnSectionSet reports another.
        _current = 0;
        Rebuild(data.Sections);
    }

    void HandleSectionSet(int index)
    {
        _current = index;
        Highlight();
        if (IsOpen) ScrollToCurrent();
    }

    bool IsOpen => panel != null && panel.gameObject.activeInHierarchy;

    static bool IsShowing(GameObject go) => go != null && go.activeInHierarchy;

    void Rebuild(List<string> sections)
    {
        _shown = 0;
        for (int i = 0; i < sections.Count; i++)
        {
            // Skipped titles get no number, so numbering stays consecutive: titles "A", "", "B"
            // give rows numbered 1 and 2 (in Bangla digits) for sections 0 and 2.
            if (string.IsNullOrEmpty(sections[i])) continue;

            var row = GetRow(_shown);
            row.section = i;
            row.number.text = MultiLangText.Process(BanglaDigits(_shown + 1));
            row.title.text = sections[i];
            // Rows stack downward one row plus a gap apart; with the defaults, row 2 sits at y =
            // -128.
            row.rect.anchoredPosition = new Vector2(0f, -_shown * (rowHeight + rowGap));
            row.root.SetActive(true);
            _shown++;
        }

        for (int i = _shown; i < _rows.Count; i++) _rows[i].root.SetActive(false);

        // Forces Layout to re-clamp the scroll position even when the new list is as tall as the
        // old one.
        _lastListHeight = -1f;
        Highlight();
        if (IsOpen) ScrollToCurrent();
    }

    Row GetRow(int position)
    {
        // Rows are reused by position; a clone is made only when a chapter has more headings than
        // any before.
        if (position < _rows.Count) return _rows[position];

        var row = new Row(Instantiate(rowTemplate, content));
        row.rect.sizeDelta = new Vector2(0f, rowHeight);

        // SyncLock only acts on a change, so a new row starts in the
        // current lock state.
        row.well.color = _locked ? Shade(LockedShade) : Color.white;
        row.button.interactable = !_locked;
        // The lambda reads row.section at tap time, so a reused row picks the section it was last
        // given.
        row.button.onClick.AddListener(() => Pick(row.section));
        _rows.Add(row);
        return row;
    }

    void Pick(int section)
    {
        if (tabs != null)
        {
            tabs.SelectSection(section);

            // The shelf starts easing at once, so take the slider's target
            // from the section rather than from where it is mid slide.
            if (tabBar != null && tabBar.TryGetComponent(out TabSliderController bat))
                bat.Reveal(tabs.SectionRect(section));
        }

        if (keyPanel != null) keyPanel.Close();
    }

    void Highlight()
    {
        for (int i = 0; i < _shown; i++)
        {
            var row = _rows[i];
            bool on = row.section == _current;
            row.pill.sprite = on ? pillOn : pillNormal;
            row.number.color = on ? numberOn : numberNormal;
            row.title.color = on ? titleOn : titleNormal;
        }
    }

    void LateUpdate()
    {
        // Active in hierarchy, so an arrow under a hidden parent does not count.
        bool overflow = IsShowing(leftArrow) || IsShowing(rightArrow);
        if (key != null && key.activeSelf != overflow) key.SetActive(overflow);

        bool open = IsOpen;
        if (open)
        {
            SyncLock();
            Layout();
            // Runs after Layout has sized the card that ScrollToCurrent reads, and only on the
            // opening frame, so later frames leave the user's scroll alone.
            if (!_wasOpen) ScrollToCurrent();
        }
        _wasOpen = open;
    }

    /// <summary>
    /// While the tabs are transitioning the rows are greyed out and can't be
    /// pressed.
    /// </summary>
    void SyncLock()
    {
        bool locked = tabs != null && tabs.IsTransitioning;
        if (locked == _locked) return;
        _locked = locked;

        var tint = locked ? Shade(LockedShade) : Color.white;
        foreach (var row in _rows)
        {
            row.button.interactable = !locked;
            row.well.color = tint;
        }
    }

    float ListHeight()
        => _shown == 0 ? 0f : _shown * rowHeight + (_shown - 1) * rowGap;

    /// <summary>
    /// The card grows with the rows, at least to two rows' height, and past
    /// that only as far as the room above the tab bar allows.
    /// </summary>
    void Layout()
    {
        float list = ListHeight();
        float fixedSize = headHeight + bottomPad;
        // Two rows (120 with the defaults), or the whole list if shorter, so a one-row list is not
        // padded.
        float min = Mathf.Min(list, 2f * rowHeight + rowGap);

        float max = list;
        if (tabBar != null && card.lossyScale.y > 1e-6f)
        {
            tabBar.GetWorldCorners(_corners);
            // The drop from the card's position to the tab bar's top edge, in card units via its
            // world scale, less the margin, head and pad, is the tallest view that fits.
            max = (card.position.y - _corners[1].y) / card.lossyScale.y
                  - bottomMargin - fixedSize;
        }

        // Example: 10 rows give a list of 632; with max 300 the view is 300 and scrolling turns
        // on. If max falls below min, Mathf.Max keeps the view at min.
        float view = Mathf.Clamp(list, min, Mathf.Max(min, max));
        float height = fixedSize + view;

        card.sizeDelta = new Vector2(card.sizeDelta.x, height);
        panel.sizeDelta = new Vector2(panel.sizeDelta.x, height * unit);
        content.sizeDelta = new Vector2(content.sizeDelta.x, list);
        // The half-unit margin keeps float error from enabling scrolling on a list that fits.
        scroll.vertical = list > view + 0.5f;

        // Clamp the scroll position only when the list or view height changes.
        if (Mathf.Approximately(list, _lastListHeight) && Mathf.Approximately(view, _lastViewHeight))
            return;

        _lastListHeight = list;
        _lastViewHeight = view;
        var p = content.anchoredPosition;
        // Content y grows as the list scrolls up; capping at list minus view keeps a shorter list
        // from showing space past its last row.
        p.y = Mathf.Clamp(p.y, 0f, Mathf.Max(0f, list - view));
        content.anchoredPosition = p;
    }

    void ScrollToCurrent()
    {
        int at = -1;
        for (int i = 0; i < _shown; i++) if (_rows[i].section == _current) at = i;
        if (at < 0) return;

        // Centre the current row in the viewport below the head.
        float viewport = card.sizeDelta.y - headHeight - bottomPad;
        // Example: row 4 with a 184 view gives 4 * 64 + 28 - 92 = 192, then clamped below.
        float target = at * (rowHeight + rowGap) + rowHeight * 0.5f - viewport * 0.5f;

        // Stop any inertia first, so it doesn't carry the list away from the
        // position set here.
        scroll.StopMovement();
        content.anchoredPosition = new Vector2(
            content.anchoredPosition.x,
            Mathf.Clamp(target, 0f, Mathf.Max(0f, ListHeight() - viewport)));
    }

    static Color Shade(float v) => new Color(v, v, v, 1f);

    static string BanglaDigits(int n)
    {
        string s = n.ToString(CultureInfo.InvariantCulture);
        var sb = new StringBuilder(s.Length);
        // Offsets each ASCII digit from U+09E6, the Bengali digit zero; n here is always at least
        // 1.
        foreach (char c in s) sb.Append((char)('\u09E6' + c - '0'));
        return sb.ToString();
    }

    sealed class Row
    {
        public readonly GameObject root;
        public readonly RectTransform rect;
        public readonly Image well;
        public readonly Button button;
        public readonly Image pill;
        public readonly TMPro.TMP_Text number;
        public readonly TMPro.TMP_Text title;
        public int section;

        public Row(GameObject root)
        {
            this.root = root;
            rect = (RectTransform)root.transform;
            well = root.GetComponent<Image>();
            button = root.GetComponent<Button>();
            // The template needs children named Pill (holding Number) and Title; a missing one
            // leaves Find returning null and the GetComponent call throwing.
            pill = root.transform.Find("Pill").GetComponent<Image>();
            number = pill.transform.Find("Number").GetComponent<TMPro.TMP_Text>();
            title = root.transform.Find("Title").GetComponent<TMPro.TMP_Text>();
        }
    }
}
