/*
 * Holds the lab's state as fields for each section: lists of scene objects, simulation numbers,
 * quiz picks and meters, plus inspector settings for the stage, background, result time and screen
 * layout. It also holds small helpers the other parts share. GridRow builds a styled table row and
 * returns its cells. ClearChildren empties a transform. Smooth, Rnd and RndV supply easing and
 * random values. MarkPills and MarkMulti repaint quiz buttons once an answer is revealed.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse {
/// Chapter 8: Energy Use.
public partial class EnergyUseLab : MonoBehaviour {
    readonly List<Fish> _acFish = new List<Fish>();
    readonly List<MeshRenderer> _acCrowns = new List<MeshRenderer>();
    readonly List<MeshRenderer> _acCloud = new List<MeshRenderer>();
    readonly List<Drop> _acDrops = new List<Drop>();
    readonly List<TextMeshPro> _acTags = new List<TextMeshPro>();
    readonly float[] _acTagU = { 0f, 0.33f, 0.66f };
    float _acE = 20f, _acLph = 7f, _acTree = 1f;
    /// <summary>
    /// One pick per question, -1 meaning none; -1 matches no pill index, so MarkPills paints
    /// nothing red for an unanswered question.
    /// </summary>
    readonly int[] _acRxPick = { -1, -1, -1, -1 };
    /// <summary>
    /// One done flag per question, the same count as _acRxPick.
    /// </summary>
    readonly bool[] _acRxDone = new bool[4];

    readonly List<Mol> _grCo2 = new List<Mol>();
    readonly List<float> _grWig = new List<float>();
    readonly List<Photon> _grPh = new List<Photon>();
    float _grPpm = 280f, _grTd = 14f, _grTrap = 0.45f, _grCapA = -1f;

    readonly List<Meter> _acMeters = new List<Meter>(), _grMeters = new List<Meter>();

    // ---------------------------------------------------------- CHEMICAL ENERGY
    readonly List<MeshRenderer> _ceEls = new List<MeshRenderer>(), _ceBIons = new List<MeshRenderer>();
    readonly List<CeIon> _ceCuI = new List<CeIon>(), _ceZnI = new List<CeIon>(), _ceMoving = new List<CeIon>();
    readonly List<float> _ceElS = new List<float>(), _ceBIonS = new List<float>();
    bool _ceBr = true;
    readonly List<Meter> _ceMeters = new List<Meter>();
    readonly List<MatchItem> _ceMatch = new List<MatchItem>();
    readonly List<Transform> _enStripes = new List<Transform>();
    readonly List<Meter> _enSankM = new List<Meter>();
    readonly List<Meter> _phMeters = new List<Meter>();
    readonly List<System.Collections.Generic.KeyValuePair<TMPro.TextMeshPro, Transform>> _letters = new List<System.Collections.Generic.KeyValuePair<TMPro.TextMeshPro, Transform>>();

    // PHOTOSYNTHESIS
    readonly List<PhFly> _phP = new List<PhFly>(), _phC = new List<PhFly>(), _phW = new List<PhFly>(), _phO = new List<PhFly>(), _phG = new List<PhFly>();
    readonly List<Transform> _phLeaves = new List<Transform>();
    readonly List<MeshRenderer> _phLeafR = new List<MeshRenderer>();
    readonly List<Vector3> _phRoots = new List<Vector3>();
    float _phLight = 70f, _phCo2 = 60f;
    bool _phWater = true;
    readonly List<List<Pill>> _phTbl = new List<List<Pill>>();
    /// <summary>
    /// Six picks start at -1 (no answer), handled as in _acRxPick.
    /// </summary>
    readonly int[] _phTblPick = { -1, -1, -1, -1, -1, -1 };

    readonly List<Spark> _sparks = new List<Spark>();
    readonly List<Piece> _confetti = new List<Piece>();
    readonly List<Mote> _motes = new List<Mote>();
    float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;
    readonly List<Puff> _puffs = new List<Puff>();

    // FUELS
    readonly Transform[] _fuHolders = new Transform[3];
    readonly List<MeshRenderer> _fuCoal = new List<MeshRenderer>();
    readonly List<Puff> _fuP = new List<Puff>();
    float _fuAir = 80f;
    string _fuLastKey = "";
    readonly List<Meter> _fuEm = new List<Meter>(), _fuHeat = new List<Meter>();
    readonly Dictionary<string, List<TextMeshProUGUI>> _fuRows = new Dictionary<string, List<TextMeshProUGUI>>();

  [Header("Stage")]
  [Range(0.3f, 2f)] public float stageScale = 1f;
  public Vector3 stageOffset = Vector3.zero;           // moves the whole scene
  public bool showStars = true;
  public bool showBackdrop = true;
  public bool addStageLights = true;
  [Range(0f, 4f)] public float lightIntensity = 1f;
  [Range(0f, 3f)] public float glowStrength = 1f;
  [Range(0.05f, 1.5f)] public float spinSpeed = .3f;
  [Tooltip("Camera always turns and zooms around this section's Target")] public bool orbitAroundTarget = true;
  [Header("Background")]
  public Color backgroundTop = new Color(0.16f, 0.13f, 0.38f, 1f);
  public Color backgroundBottom = new Color(0.01f, 0.012f, 0.05f, 1f);
  [Range(0f, 1.5f)] public float starBrightness = .45f;
  [Header("Result")]
  [Range(1f, 15f)] public float resultSeconds = 5f;

  // SCREEN — panel space, in UI pixels
  [Header("Screen")]
  public float panelTop = 128f, panelBottom = 128f, panelSide = 24f, panelGap = 16f;
  public float leftPanelWidth = 360f, rightPanelWidth = 400f;
  public float bottomReserve = 210f;
  public float topReserve = 120f;
  public int canvasSortingOrder = 5;

  float _fit = 1f;
  Quaternion _face = Quaternion.identity;
  float _hw = 4.4f, _hh = 3f;

  readonly List<FxLight> _fxLights = new List<FxLight>();

  readonly List<MeshRenderer> _subCrowns = new List<MeshRenderer>();
  readonly Dictionary<int, Mesh> _rocks = new Dictionary<int, Mesh>();

  readonly List<Pill> _actions = new List<Pill>();

  readonly List<TabCard> _tabCards = new List<TabCard>();

    readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
    /// <summary>
    /// Each array has four slots, so it holds one control root or pane per section.
    /// </summary>
    readonly GameObject[] _ctrlRoots = new GameObject[4];   // each section's control panel
    readonly GameObject[] _panes = new GameObject[4];
    string _tipText = "";
    readonly List<GuideRow> _gRows = new List<GuideRow>();
    readonly List<Pill> _gOn = new List<Pill>();
    readonly List<RectTransform> _gTargets = new List<RectTransform>();
    readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
    readonly List<RectTransform> _gTagTargets = new List<RectTransform>();
    /// <summary>
    /// Starts as an empty array rather than null, so code can read its Length before any steps are
    /// set.
    /// </summary>
    string[] _gSteps = new string[0];
    readonly HashSet<string> _gDone = new HashSet<string>();

  // STAGE
  readonly List<Object> _owned = new List<Object>();
  readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
  readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
  readonly List<Transform> _billboards = new List<Transform>();
  readonly List<StageLight> _lights = new List<StageLight>();

  readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();

  // one table row: a rounded strip with a cell per string
  void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list) {
    RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
    bool fresh = _fresh;
    Image bg = Get<Image>(row.gameObject);
    // Background and layout are only set while _fresh holds; otherwise the row keeps whatever
    // styling it already carries.
    if(fresh){
      bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 3.5555556f;
      // Header rows get a fully transparent background and body rows a faint white at 3% alpha, so
      // only body rows show a strip.
      bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, .03f);
      bg.raycastTarget = false;
      var h = Get<HorizontalLayoutGroup>(row.gameObject);
      h.padding = new RectOffset(6, 6, 6, 6); h.spacing = 4f; h.childAlignment = TextAnchor.MiddleLeft;
      // The layout sizes the cells itself and stretches them across the row's width, but leaves
      // their heights unforced.
      h.childControlWidth = h.childControlHeight = true;
      h.childForceExpandWidth = true; h.childForceExpandHeight = false;
    }
    list = new List<TextMeshProUGUI>();
    for(int i = 0; i < cells.Length; i++){
      // Header cells are 13pt, muted and bold. In body rows, the first cell is 15pt, white and
      // bold and the rest are 14pt in CStageInk. For example, a body row {"Coal", "high"} gives a
      // bold white 15pt cell followed by a plain 14pt one.
      TextMeshProUGUI cell = Txt(row, cells[i], header ? 13f : i == 0 ? 15f : 14f,
        header ? CMuted : i == 0 ? Color.white : CStageInk,
        header || i == 0 ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.Midline, "Cell");
      // The first column passes weight 1.4 to Flex and the others pass 1, so the label column gets
      // a larger share.
      if(_fresh){ cell.lineSpacing = 0f; Flex(cell.gameObject, i == 0 ? 1.4f : 1f); }
      list.Add(cell);
    }
  }

  static void ClearChildren(Transform t) {
    // A null or destroyed transform has nothing to clear.
    if(!t) return;
    var kids = new List<GameObject>();
    // Children are copied into a list first, so iteration over the transform finishes before any
    // child is deactivated or passed to Zap.
    foreach(Transform c in t) kids.Add(c.gameObject);
    foreach(GameObject g in kids){ g.SetActive(false); Zap(g); }
  }

  /// <summary>
  /// Quadratic ease-in-out: 0.25 gives 2·0.0625 = 0.125, 0.5 gives 0.5 from either branch, and 0.75
  /// gives 1 − 0.5²·0.5 = 0.875.
  /// </summary>
  static float Smooth(float t) => t < .5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * .5f;
  /// <summary>
  /// Unity's float Random.Range can return either bound.
  /// </summary>
  static float Rnd(float a, float b) => Random.Range(a, b);
  /// <summary>
  /// Each axis is drawn separately, so the offset lands in a cube, not along a diagonal.
  /// </summary>
  static Vector3 RndV(float a, float b) => new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b));

  // single-answer quiz: lock the pills and paint the right one green, a wrong pick red
  void MarkPills(List<Pill> pills, bool revealed, int right, int picked) {
    if(pills == null) return;
    for(int i = 0; i < pills.Count; i++){
      SetPillOn(pills[i], false);
      // Before reveal no pill is disabled. After it, only the right pill and the picked pill stay
      // enabled.
      SetPillDisabled(pills[i], revealed && i != right && i != picked);
      if(pills[i].button) pills[i].button.interactable = !revealed;
      // Colours change only on reveal; this method does not repaint fills while the quiz is still
      // open.
      if(!revealed) continue;
      if(i == right) pills[i].fill.color = Hex("2f9e44", 1f);
      else if(i == picked) pills[i].fill.color = Hex("6b2027", 1f);
    }
  }

  // multi-answer quiz: right ones green, wrong picks red, the rest faded
  void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed, ICollection<int> right) {
    if(pills == null) return;
    for(int i = 0; i < pills.Count; i++){
      bool on = chosen.Contains(i);
      // The chosen highlight shows only before reveal, so after it the fill colour alone carries
      // the result.
      SetPillOn(pills[i], on && !revealed);
      SetPillDisabled(pills[i], false);
      if(pills[i].button) pills[i].button.interactable = !revealed;
      if(!revealed) continue;
      // Example: chosen {0,1} and right {1,2} make 0 red, 1 and 2 green, and 3 faded. A right
      // answer turns green even if it was not chosen.
      if(right.Contains(i)) pills[i].fill.color = Hex("2f9e44", 1f);
      else if(on) pills[i].fill.color = Hex("6b2027", 1f);
      else pills[i].group.alpha = .4f;
    }
  }

  /// <summary>
  /// Wraps text in a TextMeshPro rich-text colour tag, so it only shows in a colour when rich text
  /// is on.
  /// </summary>
  static string Q(string s) => "<color=#A9CFC9>" + s + "</color>";

  // A labelled bar: fill is scaled by SetMeter, value shows its reading.
  class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }

  // A rounded button with its fill, outline and label; style picks its colours.
  class Pill { public Button button; public Image fill, stroke; public TextMeshProUGUI label; public CanvasGroup group; public int style; }
}
}
