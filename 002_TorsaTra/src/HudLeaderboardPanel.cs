/*
 * Shows a leaderboard drawer that reads per-role state from the static Leaderboard, chooses one of
 * five pages and fills a pool of cloned rows plus a separate pinned row for the viewer. LateUpdate
 * compares the board's status and the shared Version counter with the last values seen, calls
 * Redraw only when either changed, and re-requests boards older than sixty seconds. Redraw sets
 * _page, _entryCount and _showMe, which Layout reads to size the card, body, pinned slot and
 * scroll content. KeepOnScreen then slides the assembly inside the canvas. The tabs and the help
 * button only change _role or _explain and redraw.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Leaderboards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using TextRenderSystem = Utilities.TextRenderSystem;

/// <summary>
/// The leaderboard drawer: Student/Teacher tabs, a scrolling table with a pinned own row,
/// and loading, empty, failed and explainer pages.
/// The card's height follows the row count up to visibleRows and never exceeds the room below
/// the top bar. The card is kept on screen, and the caret stays under the key it hangs from.
/// Sizes are in design units; unit converts them to panel units.
/// </summary>
[DisallowMultipleComponent]
public class HudLeaderboardPanel : MonoBehaviour
{
    [Header("Card")]
    public RectTransform panel;                 // drawer assembly, moved so the card stays on screen
    public RectTransform card;                   // the rounded card
    public RectTransform caret;                  // Title > Caret
    [Tooltip("The key the panel hangs from: the card is kept on screen and the caret stays under the key.")]
    public RectTransform key;                     // the panel's trigger button
    [Tooltip("Page area between the tabs and the pinned row; the pages are children of it.")]
    public RectTransform body;
    public RectTransform meSlot;                  // bottom inset that pins the own row

    [Header("Header")]
    public Button helpButton;                    // own trigger: toggles the explainer page
    public Image helpFace;
    public GameObject samplePill;                 // shown while the board holds sample data

    [Header("Tabs")]
    public Button studentTab;
    public Button teacherTab;
    public Image studentFace;                    // the active tab is a paper fill, the inactive one clear
    public Image teacherFace;
    public TMP_Text studentLabel;
    public TMP_Text teacherLabel;
    [Tooltip("The backend has a student board only. Off: the Teacher tab is hidden and the Student tab centred. Turn on once a teacher board exists.")]
    public bool showTeacherTab;

    [Header("Pages")]
    public ScrollRect scroll;                    // Pages > Rows Viewport, anchored to the body
    public RectTransform content;                 // rows, each positioned absolutely
    [Tooltip("Inactive row the table is cloned from.")]
    public GameObject rowTemplate;
    public GameObject loadingPage;
    public GameObject emptyPage;
    public GameObject failedPage;
    public GameObject explainerPage;
    public Button retryButton;

    public Sprite tabOn;                         // paper fill behind the active tab
    public Sprite pillNormal;                    // rank pill without a medal, and the help button's face
    public Sprite pillOn;                        // help button face, help toggled on
    public Sprite wellNormal;                    // row well
    public Sprite wellMe;                        // the well's sibling for your own row

    [Header("Look (design units, baked)")]
    public float rowHeight = 46f;
    public float rowGap = 6f;
    [Tooltip("Card top to the page area.")]
    public float headHeight = 110f;
    public float bottomPad = 18f;
    public float sidePad = 18f;
    [Tooltip("Gap between the table and the pinned row.")]
    public float meGap = 12f;
    [Tooltip("Rows shown before the table scrolls; also the height of the other pages.")]
    public int visibleRows = 5;
    [Tooltip("Room kept free above the card for the top bar.")]
    public float topMargin = 130f;
    public float edgeMargin = 16f;
    [Tooltip("Panel units per design unit.")]
    public float unit = 1f;
    public Sprite[] medals = new Sprite[3];       // rank pills for the top ranks
    public Color medalInk = Color.black;
    public Color rankInk = Color.white;
    public Color nameColor = Color.white;
    public Color pointsColor = Color.white;
    public Color meInk = Color.white;
    public Color tabInkOn = Color.white;
    public Color tabInkOff = Color.gray;
    public Color flameTint = Color.white;
    public Color starTint = Color.white;

    const string YouKey = "hud.lb.you";

    /// <summary>
    /// Pool of row clones under content. It only grows; rows past _entryCount are deactivated
    /// rather than destroyed, so a later, longer board reuses them.
    /// </summary>
    readonly List<Row> _rows = new List<Row>();
    Row _meRow;
    LeaderboardRole _role;
    bool _explain;                               // the help button's toggle
    Page _page;
    int _entryCount;
    bool _showMe;
    readonly Vector3[] _corners = new Vector3[4];
    readonly Vector3[] _cardCorners = new Vector3[4];
    /// <summary>
    /// Starts at -1 so it cannot match a real Version before the first Redraw stores one.
    /// </summary>
    int _version = -1;
    LeaderboardStatus _status;

    void Awake()
    {
        studentTab.onClick.AddListener(() => SetRole(LeaderboardRole.Student));
        teacherTab.onClick.AddListener(() => SetRole(LeaderboardRole.Teacher));
        helpButton.onClick.AddListener(() => { _explain = !_explain; Redraw(); });
        // Retry passes force so a request is made even though a failed state is already held for
        // this role.
        retryButton.onClick.AddListener(() => Leaderboard.Request(_role, force: true));
        if (!showTeacherTab)
        {
            HideTeacherTab();
        }
        // The own row is a clone stretched over meSlot, so Layout sizes it only by sizing meSlot.
        _meRow = new Row(Instantiate(rowTemplate, meSlot));
        _meRow.rect.anchorMin = Vector2.zero;
        _meRow.rect.anchorMax = Vector2.one;
        _meRow.rect.offsetMin = _meRow.rect.offsetMax = Vector2.zero;
    }

    void OnEnable()
    {
        Loc.OnTextChanged += Redraw;
        // With the Teacher tab off, the role is always Student. Otherwise the last picked tab is
        // used, falling back to the viewer's role. The explainer starts closed on every enable.
        _role = showTeacherTab ? Leaderboard.PickedTab ?? Leaderboard.ViewerRole : LeaderboardRole.Student;
        _explain = false;
        Leaderboard.Request(_role, force: false);
        Redraw();
    }

    void OnDisable()
    {
        // Unsubscribes so a language change does not redraw the panel while it is disabled.
        Loc.OnTextChanged -= Redraw;
    }

    void HideTeacherTab()
    {
        teacherTab.gameObject.SetActive(false);
        var rt = (RectTransform)studentTab.transform;
        rt.anchoredPosition = new Vector2(0f, rt.anchoredPosition.y);
    }

    void SetRole(LeaderboardRole role)
    {
        // Clicking the active tab does nothing, unless the explainer is open, in which case the
        // click closes it and returns to that tab's page.
        if (role == _role && !_explain)
        {
            return;
        }
        _role = role;
        Leaderboard.PickedTab = role;
        _explain = false;
        // Scrolls back to the top so the new board starts at its first row.
        content.anchoredPosition = Vector2.zero;
        Leaderboard.Request(role, force: false);
        Redraw();
    }

    void LateUpdate()
    {
        var state = Leaderboard.GetState(_role);
        // Version is shared by both roles, so a change to the other role's board also triggers a
        // redraw here.
        if (state.status != _status || Leaderboard.Version != _version)
        {
            Redraw();
        }
        // Uses unscaled time, so a paused game still ages the board. A Ready board older than 60 s
        // is re-requested without force.
        if (state.status == LeaderboardStatus.Ready && Time.unscaledTime - state.receivedAt > 60f)
        {
            Leaderboard.Request(_role, force: false);
        }
        // Runs every frame, not just after Redraw, so canvas resizes and key movement are
        // followed.
        Layout();
        KeepOnScreen();
    }

    void Redraw()
    {
        var state = Leaderboard.GetState(_role);
        _version = Leaderboard.Version;
        _status = state.status;
        var board = state.board;

        SetTab(studentFace, studentLabel, _role == LeaderboardRole.Student);
        SetTab(teacherFace, teacherLabel, _role == LeaderboardRole.Teacher);
        helpFace.sprite = _explain ? pillOn : pillNormal;
        samplePill.SetActive(board != null && board.isSample);

        // A board with no entries but a pinned own row still shows the table, holding only the
        // pinned row.
        bool showsTable = board != null && (board.entries.Count > 0 || board.HasPinnedMe);
        // The explainer wins over everything. With no board, a Failed status shows the failed page
        // and any other status shows loading. A board that exists is shown even when the status is
        // Failed, e.g. three held entries give Table.
        _page =
            _explain ? Page.Explainer :
            board == null ? (state.status == LeaderboardStatus.Failed ? Page.Failed : Page.Loading) :
            showsTable ? Page.Table : Page.Empty;

        loadingPage.SetActive(_page == Page.Loading);
        emptyPage.SetActive(_page == Page.Empty);
        failedPage.SetActive(_page == Page.Failed);
        explainerPage.SetActive(_page == Page.Explainer);
        scroll.gameObject.SetActive(_page == Page.Table);

        _entryCount = 0;
        _showMe = false;
        if (_page == Page.Table)
        {
            // Null entries are skipped and take no row, so rows stay contiguous and _entryCount
            // can be less than entries.Count.
            foreach (var entry in board.entries)
            {
                if (entry != null)
                {
                    Fill(GetRow(_entryCount++), entry);
                }
            }
            _showMe = board.HasPinnedMe;
            if (_showMe)
            {
                Fill(_meRow, board.me);
            }
        }
        for (int i = _entryCount; i < _rows.Count; i++)
        {
            _rows[i].root.SetActive(false);
        }
        meSlot.gameObject.SetActive(_showMe);
        Layout();
    }

    void SetTab(Image face, TMP_Text label, bool on)
    {
        face.sprite = on ? tabOn : null;
        // The inactive tab gets no sprite and a fully transparent colour, leaving only its label
        // in tabInkOff.
        face.color = on ? Color.white : new Color(1f, 1f, 1f, 0f);
        label.color = on ? tabInkOn : tabInkOff;
    }

    Row GetRow(int position)
    {
        if (position < _rows.Count)
        {
            return _rows[position];
        }
        var row = new Row(Instantiate(rowTemplate, content));
        _rows.Add(row);
        return row;
    }

    void Fill(Row row, LeaderboardEntry entry)
    {
        // Only other players ranked 1 to medals.Length get a medal; e.g. rank 2 with three medals
        // uses medals[1]. Your own row keeps the plain pill even at rank 1. An empty medal slot
        // also falls back to pillNormal and rankInk.
        Sprite medallion = !entry.isMe && entry.rank >= 1 && entry.rank <= medals.Length ? medals[entry.rank - 1] : null;
        var ink = entry.isMe ? meInk : nameColor;

        row.well.sprite = entry.isMe ? wellMe : wellNormal;
        row.pill.sprite = medallion != null ? medallion : pillNormal;
        row.rank.text = Digits(entry.rank);
        row.rank.color = medallion != null ? medalInk : rankInk;

        row.title.text = RowName(entry);
        row.title.color = ink;

        // The streak group is hidden for zero or negative streaks; the value is written either
        // way.
        row.streak.SetActive(entry.streak > 0);
        row.streakValue.text = Digits(entry.streak);
        row.streakValue.color = ink;
        row.streakIcon.color = flameTint;

        row.points.text = Digits(entry.points);
        row.points.color = entry.isMe ? meInk : pointsColor;
        row.pointsIcon.color = starTint;

        row.root.SetActive(true);
    }

    static string RowName(LeaderboardEntry entry)
    {
        // Blank names show a dash. Other names are trimmed and passed through
        // MultiLangText.Process. Your own row gets the localized YouKey text in brackets, with the
        // processed literal used as the fallback.
        var name = string.IsNullOrWhiteSpace(entry.name) ? "—" : TextRenderSystem.MultiLangText.Process(entry.name.Trim());
        return entry.isMe ? name + " (" + Loc.Resolve(YouKey, TextRenderSystem.MultiLangText.Process("আপনি")) + ")" : name;
    }

    void Layout()
    {
        // Worked numbers with the defaults: 5 visible rows give 5*46 + 4*6 = 254. Three entries
        // give scrollRows 3*46 + 2*6 = 150.
        float visualRows = visibleRows * rowHeight + (visibleRows - 1) * rowGap;
        float scrollRows = _entryCount == 0 ? 0f : _entryCount * rowHeight + (_entryCount - 1) * rowGap;
        float meVisual = _showMe ? meGap + rowHeight : 0f;

        // Page height: the table's own height up to visibleRows, and no more than fits between
        // the top margin and the card's bottom, but never less than two rows.
        float room = visualRows;
        // A table page shrinks to its own rows; every other page takes the full visibleRows
        // height.
        if (_page == Page.Table)
        {
            room = Mathf.Min(scrollRows, visualRows);
        }
        var parentCanvas = card.GetComponentInParent<Canvas>();
        if (parentCanvas != null && card.lossyScale.y > 1e-6f)
        {
            ((RectTransform)parentCanvas.rootCanvas.transform).GetWorldCorners(_corners);
            // Distance from the card's pivot up to the root canvas top, in card units, minus the
            // top bar, head, bottom pad and pinned row. This is how much page height still fits.
            float slack = (_corners[1].y - card.position.y) / card.lossyScale.y - topMargin - headHeight - bottomPad - meVisual;
            // The two-row floor applies only to the screen limit. With the defaults and one entry,
            // room = min(46, max(slack, 98)) = 46, so a short table still stays short.
            room = Mathf.Min(room, Mathf.Max(slack, 2f * rowHeight + rowGap));
        }

        // The card is sized in design units; the panel gets the same height times unit.
        card.sizeDelta = new Vector2(card.sizeDelta.x, headHeight + room + meVisual + bottomPad);
        panel.sizeDelta = new Vector2(panel.sizeDelta.x, card.sizeDelta.y * unit);

        // The body runs from just under the head down to the pinned row, or to bottomPad when no
        // row is pinned. meSlot is one row tall, sitting on bottomPad.
        body.offsetMin = new Vector2(sidePad, bottomPad + meVisual);
        body.offsetMax = new Vector2(-sidePad, -headHeight);
        meSlot.offsetMin = new Vector2(sidePad, bottomPad);
        meSlot.offsetMax = new Vector2(-sidePad, bottomPad + rowHeight);

        for (int i = 0; i < _entryCount; i++)
        {
            // Rows stack down from the content top; e.g. i = 2 gives y = -2*(46+6) = -104.
            _rows[i].rect.anchoredPosition = new Vector2(0f, -i * (rowHeight + rowGap));
        }
        content.sizeDelta = new Vector2(0f, scrollRows);
        // Scrolling turns on only when the rows exceed the page by more than half a unit; e.g. 8
        // rows (410) against 254.
        scroll.vertical = scrollRows > room + 0.5f;
        var pos = content.anchoredPosition;
        // Clamps the offset to [0, scrollRows - room], so a board that shrank does not leave the
        // view past its last row.
        pos.y = Mathf.Clamp(pos.y, 0f, Mathf.Max(0f, scrollRows - room));
        content.anchoredPosition = pos;
    }

    /// <summary>
    /// Slides the panel assembly sideways so the card stays on screen and the caret still
    /// points at the key. The right edge is checked first.
    /// </summary>
    void KeepOnScreen()
    {
        var canvas = card.GetComponentInParent<Canvas>();
        if (canvas == null || key == null)
        {
            return;
        }
        // Resets x to 0 before measuring, so each frame's shift starts from the unshifted spot
        // instead of adding to the last one.
        var at = panel.anchoredPosition;
        at.x = 0f;
        panel.anchoredPosition = at;
        var canvasRect = (RectTransform)canvas.rootCanvas.transform;
        canvasRect.GetWorldCorners(_corners);
        card.GetWorldCorners(_cardCorners);

        // An overflow past the edge margin is moved back inside it.
        float margin = edgeMargin * card.lossyScale.x;
        float shift = 0f;
        // Compared in world space. When the card is wider than the canvas, the right edge is fixed
        // and the left may still overflow.
        if (_cardCorners[2].x > _corners[2].x - margin)
        {
            shift = _corners[2].x - margin - _cardCorners[2].x;
        }
        else if (_cardCorners[0].x < _corners[0].x + margin)
        {
            shift = _corners[0].x + margin - _cardCorners[0].x;
        }
        var parentRect = panel.parent;
        // The world-space shift is converted to the panel parent's local space before it is
        // applied as an anchored position.
        at.x = parentRect.InverseTransformVector(new Vector3(shift, 0f, 0f)).x;
        panel.anchoredPosition = at;

        // The caret stays under the key.
        var ca = caret.anchoredPosition;
        // Moves the caret by the opposite amount, scaled into card units, so its position on
        // screen stays fixed under the key while the card slides.
        ca.x = -at.x / Mathf.Max(card.localScale.x, 1e-6f);
        caret.anchoredPosition = ca;
    }

    static string Digits(int n)
    {
        var latin = n.ToString(CultureInfo.InvariantCulture);
        // Languages other than "bn" keep invariant Latin digits.
        if (Loc.CurrentLanguage != "bn")
        {
            return TextRenderSystem.MultiLangText.Process(latin);
        }
        var sb = new StringBuilder(latin.Length);
        // Each Latin digit is offset from '0' onto the Bengali digit block; e.g. 42 becomes U+09EA
        // U+09E8.
        foreach (char c in latin)
        {
            // Bengali digits start at U+09E6.
            sb.Append((char)('\u09e6' + (c - '0')));
        }
        return TextRenderSystem.MultiLangText.Process(sb.ToString());
    }

    /// <summary>
    /// Caches a row's parts by fixed child names: Pill/Number, Name, Streak and Points with Icon
    /// and Value. A template missing any of these makes Find return null, and the constructor
    /// throws.
    /// </summary>
    sealed class Row
    {
        public readonly GameObject root;
        public readonly RectTransform rect;
        public readonly Image well;
        public readonly Image pill;
        public readonly TMP_Text rank;
        public readonly TMP_Text title;
        public readonly GameObject streak;
        public readonly TMP_Text streakValue;
        public readonly Image streakIcon;
        public readonly Image pointsIcon;
        public readonly TMP_Text points;

        public Row(GameObject root)
        {
            this.root = root;
            rect = (RectTransform)root.transform;
            well = root.GetComponent<Image>();
            pill = root.transform.Find("Pill").GetComponent<Image>();
            rank = pill.transform.Find("Number").GetComponent<TMP_Text>();
            title = root.transform.Find("Name").GetComponent<TMP_Text>();
            var streakNode = root.transform.Find("Streak");
            streak = streakNode.gameObject;
            streakIcon = streakNode.Find("Icon").GetComponent<Image>();
            streakValue = streakNode.Find("Value").GetComponent<TMP_Text>();
            var pointsNode = root.transform.Find("Points");
            pointsIcon = pointsNode.Find("Icon").GetComponent<Image>();
            points = pointsNode.Find("Value").GetComponent<TMP_Text>();
        }
    }

    /// <summary>
    /// Redraw activates exactly one page object for the current value; Table maps to the scroll
    /// view.
    /// </summary>
    enum Page
    {
        Loading,
        Table,
        Empty,
        Failed,
        Explainer,
    }
}
