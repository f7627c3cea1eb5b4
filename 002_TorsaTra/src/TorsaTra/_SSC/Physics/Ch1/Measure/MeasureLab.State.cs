/*
 * Holds the inspector settings and runtime state of a measurement lab with slide calipers, a screw
 * gauge, a ruler with parallax and SI prefixes, and the helpers that build and drive its on-screen
 * interface. ShowResult, HideResult and ShowTip share _resultT and _tipText: while a result is
 * counting down the tip bar stays hidden, and hiding the result brings the kept tip text back.
 * Action buttons are registered once through ActionButton into _actions, and ShowActions later
 * toggles them as a set. The card and tag builders apply sprites, layout and shading only when
 * _fresh is set, but they reapply strokes, labels and click listeners on every call.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    // The lab's inspector settings, state and UI helpers.
    public partial class MeasureLab
    {
        #region Inspector settings
        /// <summary>
        /// Pixel sizes of the side panels and the margins around them; BuildPanelActions takes its
        /// grid cell width from leftPanelWidth.
        /// </summary>
        [Header("Layout")]
        public float leftPanelWidth = 360f, rightPanelWidth = 400f, panelGap = 16f, panelSide = 24f;
        public float panelTop = 128f, panelBottom = 128f, topReserve = 130f, bottomReserve = 170f;
        public int canvasSortingOrder = 5;
        [Tooltip("The action buttons sit in the input panel instead of a bar under the model")]
        public bool actionsInPanel = true;
        public Vector3 stageOffset = Vector3.zero;
        public float stageScale = 1f;
        public bool orbitAroundTarget = true;

        [Header("Look")]
        public Color backgroundTop = new Color(0.043f, 0.063f, 0.125f, 1f);
        public Color backgroundBottom = new Color(0.027f, 0.043f, 0.086f, 1f);
        public bool showBackdrop = true;
        public float starBrightness = 0.75f;
        public bool tuneSceneLight = true;
        public Color ambientSky = new Color(0.6f, 0.63f, 0.68f, 1f);
        public Color ambientEquator = new Color(0.37f, 0.38f, 0.4f, 1f);
        public Color ambientGround = new Color(0.17f, 0.15f, 0.14f, 1f);
        public float reflectionStrength = 0.75f;
        public bool reflectionProbe = true;
        public bool addStageLights = true;
        public float lightIntensity = 1f;
        public bool softTopLight = true, backRimLight = true;
        public float glowStrength = 1.6f;
        public float spinSpeed = 0.25f;
        public Color tableColor = new Color(0.55f, 0.36f, 0.2f, 1f);
        public float tableGlow = 0.25f;
        public Color steelColor = new Color(0.8f, 0.82f, 0.85f, 1f);
        public Color engraveColor = new Color(0.08f, 0.08f, 0.09f, 1f);
        public Color hintColor = new Color(0.32f, 0.81f, 0.4f, 0.9f);
        public bool liteOnMobile = true;
        public int mobileFrameRate = 60;

        [Header("Instruments")]
        [Tooltip("Largest opening of the slide calipers, mm (its scale reads 0-150 mm)")]
        public float caliperMaxOpen = 150f;
        /// <summary>
        /// When this array is empty the lab falls back to a 0.3 mm zero error, as the tooltip says.
        /// </summary>
        [Tooltip("Zero errors drawn for the calipers, mm; empty uses 0.3 mm")]
        public float[] caliperZeroErrors;
        [Tooltip("Zero errors drawn for the screw gauge, mm; empty uses 0.04 mm")]
        public float[] screwZeroErrors;
        public bool strictCaliperGrab = true;
        public float strictGrabPad = 40f;
        [Tooltip("Screw gauge turn per pixel of drag, mm")]
        public float screwDragMmPerPixel = 0.01f;
        [Tooltip("Ratchet closing speed, mm per second")]
        public float ratchetSpeed = 0.5f;
        [Tooltip("Sideways eye angle of a parallax reading, degrees")]
        public float parallaxAngle = 30f;
        public float rulerTilt = 0f;
        public bool showToolFacts = true;
        public bool showMagnifier = true;
        public int magnifierResolution = 512;
        public Vector2 magnifierSize = new Vector2(320f, 180f);
        public float magnifierZoom = 4f;
        public float timelineAutoSeconds = 3f;
        public bool instrumentSounds = true;
        [Range(0f, 1f)] public float clickVolume = 0.6f;
        #endregion

        #region Built state
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly Dictionary<int, Mesh> _rocks = new Dictionary<int, Mesh>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<FxLight> _fxLights = new List<FxLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        readonly List<Pill> _actions = new List<Pill>();
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Mote> _motes = new List<Mote>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Puff> _puffs = new List<Puff>();
        readonly List<ECell> _cells = new List<ECell>();
        readonly List<Transform> _dragHandles = new List<Transform>();
        /// <summary>One slot a part (Part is 0..4): its control card and its information pane.</summary>
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount], _panes = new GameObject[TabCount];
        float _cfGravity, _cfTerminal, _cfFlutter;
        Quaternion _face = Quaternion.identity;
        float _fit = 1f, _hw = 1f, _hh = 1f;
        bool _magOn = true;

        // Guide card
        string[] _gSteps = new string[0];
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>(), _gTagTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();

        // Slide calipers (lengths in tenths of a mm)
        readonly Transform[] _caObjs = new Transform[4];
        /// <summary>
        /// The three box dimensions start at -1, like the tip-state fields below.
        /// </summary>
        readonly int[] _caBox = { -1, -1, -1 };
        /// <summary>
        /// Lengths here are stored as whole tenths of a millimetre, so a 12.3 mm reading is kept as
        /// 123.
        /// </summary>
        int _caL, _caW, _caH, _caCoin, _caBall, _caPencil, _caJ10, _caTipState = -1;
        float _caShown;
        bool _caHint = true;
        readonly List<string[]> _caLog = new List<string[]>();

        // Screw gauge (lengths in hundredths of a mm)
        readonly Transform[] _sgObjs = new Transform[4];
        /// <summary>
        /// One size per screw-gauge object slot, matching the four entries of _sgObjs, in
        /// hundredths of a millimetre, so 2.45 mm is stored as 245.
        /// </summary>
        readonly int[] _sgSize = new int[4];
        int _sgG100, _sgTipState = -1;
        float _sgShown;
        bool _sgHint = true;
        readonly List<string[]> _sgLog = new List<string[]>();
        readonly List<int> _sgWireReads = new List<int>();

        // Ruler and parallax (lengths in tenths of a division)
        int _ruStart, _ruLen10, _ruEyeI = 1, _ruUnc = -1, _ruTipState = -1;
        float _ruShown;
        readonly List<string[]> _ruLog = new List<string[]>();

        // SI units and prefixes
        int _siFrom = 3, _siTo = 9, _siValue = 5, _siLadderI;
        readonly Transform[] _siStep = new Transform[14];
        readonly Transform[] _siWedge = new Transform[7], _siWedgePick = new Transform[7];
        readonly List<Transform> _siRung = new List<Transform>(), _siBead = new List<Transform>();
        readonly List<TextMeshPro> _siRungTag = new List<TextMeshPro>(), _siBeadYear = new List<TextMeshPro>();
        readonly GameObject[] _siModeRoots = new GameObject[4], _siInfoRoots = new GameObject[4];
        readonly HashSet<int> _siSeen = new HashSet<int>();
        #endregion

        /// <summary>
        /// The four vectors are alternate corners of a cube, normalised, so they are the vertices
        /// of a regular tetrahedron centred on the origin. A new array is built on each call, so a
        /// caller may change it freely.
        /// </summary>
        static Vector3[] ProTetra() => new[] { new Vector3(1f, 1f, 1f).normalized, new Vector3(-1f, -1f, 1f).normalized,
            new Vector3(-1f, 1f, -1f).normalized, new Vector3(1f, -1f, -1f).normalized };

        /// <summary>The key spot and the soft lights follow the stage scale; the soft ones only while their switches are on.</summary>
        void StepKeySpot(float world)
        {
            // The key spot and the table light are passed true and so are never switched off here,
            // while the top and rim lights follow their inspector switches. The key spot keeps its
            // current colour, or white if it does not exist yet.
            StepSoftLight(_keySpot, KeySpotPos, true, 1f, _keySpot ? _keySpot.color : Color.white, world);
            StepSoftLight(_topSoft, TopSoftPos, softTopLight, 0.5f, Color.white, world);
            StepSoftLight(_backRim, BackRimPos, backRimLight, 0.4f, Hex("dce6ff"), world);
            StepSoftLight(_tableLight, TableLightPos, true, 0.3f, Hex("fff2df"), world);
        }

        #region Overlay: result, flash, tip, actions
        /// <summary>
        /// ShowResult resets _resultT to this many seconds on every call, and HideResult sets it
        /// back to zero.
        /// </summary>
        const float ResultSeconds = 5f;

        /// <summary>tone 1 good, 2 bad, else the accent; the tip line hides while a result shows.</summary>
        void ShowResult(string s, int tone)
        {
            // Without a result box nothing happens; a null or empty message hides the result
            // instead, which also restores the tip.
            if (!_resultBox) return;
            if (string.IsNullOrEmpty(s)) { HideResult(); return; }
            Color c = tone == 1 ? CGood : tone == 2 ? CBad : CAccent;
            if (_resultStroke) _resultStroke.color = c;
            // Each tone gets its own dark, nearly opaque background tint, which matches the stroke
            // colour picked above.
            if (_resultBg) _resultBg.color = tone == 1 ? Hex("10261b", 0.94f) : tone == 2 ? Hex("2a1418", 0.94f) : Hex("0a1120", 0.92f);
            SetText(_result, s);
            _resultT = ResultSeconds;
            // Read before the box is activated, so a second result arriving while one shows gets a
            // small punch rather than the full pop-in.
            bool wasShown = _resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);
            // The tip bar is hidden here, and ShowTip also checks _resultT, so the tip cannot
            // reappear until the result is hidden.
            if (_tip) _tip.transform.parent.gameObject.SetActive(false);
            // Outside play mode tweens are skipped and the box is shown at full size and full
            // opacity straight away.
            if (!Application.isPlaying) { _resultBox.localScale = Vector3.one; if (_resultGroup) _resultGroup.alpha = 1f; return; }
            // Running tweens are killed first so the new scale and fade do not fight an earlier
            // animation.
            _resultBox.DOKill();
            if (_resultGroup) _resultGroup.DOKill();
            _resultBox.localScale = wasShown ? Vector3.one : Vector3.one * 0.6f;
            if (wasShown) _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
            else _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
            // Only a newly shown box fades in from zero over 0.25 s; one that is already visible
            // stays fully opaque.
            if (_resultGroup) { _resultGroup.alpha = wasShown ? 1f : 0f; if (!wasShown) _resultGroup.DOFade(1f, 0.25f); }
        }

        void HideResult()
        {
            // Cleared before ShowTip runs, because ShowTip refuses to show the tip while _resultT
            // is above zero.
            _resultT = 0f;
            if (!_resultBox) return;
            _resultBox.DOKill();
            if (_resultGroup) _resultGroup.DOKill();
            _resultBox.gameObject.SetActive(false);
            // Reapplies the tip text that was kept while the result covered it.
            ShowTip(_tipText);
        }

        void HideFlash()
        {
            _flashT = 0f;
            // The flash label's parent object is what gets hidden, so its background disappears
            // along with the text.
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        string _tipText = "";

        /// <summary>The text is kept while hidden, so HideResult brings it back; empty hides the tip.</summary>
        void ShowTip(string s)
        {
            // Null is stored as an empty string, so the Length test below works and an empty tip
            // simply hides the bar.
            _tipText = s ?? "";
            if (!_tip) return;
            // The tip shows only when the bar is enabled, the text is not empty and no result is
            // counting down.
            bool show = showTipBar && _tipText.Length > 0 && _resultT <= 0f;
            _tip.transform.parent.gameObject.SetActive(show);
            if (show) SetText(_tip, _tipText);
        }

        /// <summary>Moves a caption that still sits at the older height 172 down to CaptionY.</summary>
        static void LowerCaption(RectTransform rt)
        {
            // A null transform, or a caption at any height other than 172, is left as it is; the x
            // position is kept.
            if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172f)) return;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
        }

        /// <summary>Action buttons start hidden; ShowActions shows the ones a part needs.</summary>
        Pill ActionButton(string text, UnityAction onClick)
        {
            // Every button is registered in _actions and starts inactive and unselected, so it
            // stays hidden until a ShowActions call lists it.
            Pill p = MakePill(_actionBar, text, 1, onClick, 21f);
            SizeButton(p, -1f, 58f);
            SetPillOn(p, false);
            if (p.button) p.button.gameObject.SetActive(false);
            _actions.Add(p);
            return p;
        }

        void ShowActions(params Pill[] list)
        {
            // Each registered button is shown only if it appears in the list, so calling this with
            // no arguments hides them all, and pills not made by ActionButton are ignored.
            foreach (Pill p in _actions)
                if (p != null && p.button) p.button.gameObject.SetActive(Array.IndexOf(list, p) >= 0);
        }

        /// <summary>The floating bar under the model; it widens to fit the buttons that show.</summary>
        void BuildActionBar()
        {
            // Anchored at bottom centre, 38 px above the bottom of its parent and 74 px tall; the
            // ContentSizeFitter sets its width from the buttons that are active. The stroke is
            // added even when the bar is not fresh.
            _actionBar = UiRect("Action Bar", _mid, transient: true);
            if (_fresh)
            {
                _actionBar.anchorMin = _actionBar.anchorMax = _actionBar.pivot = new Vector2(0.5f, 0f);
                _actionBar.anchoredPosition = new Vector2(0f, 38f);
                _actionBar.sizeDelta = new Vector2(0f, 74f);
                var bg = Get<Image>(_actionBar.gameObject);
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 1.6f;
                bg.color = CStage; bg.raycastTarget = true;
                Depth(bg, 0);
                Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                var h = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
                h.padding = new RectOffset(10, 10, 8, 8); h.spacing = 12f; h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            StrokeChild(_actionBar, CRim, 20f);
        }

        /// <summary>The actions in a grid at the foot of the input panel; the scroll viewport ends above them.</summary>
        void BuildPanelActions(RectTransform panel, RectTransform viewport)
        {
            _actionBar = UiRect("Action Bar", panel, transient: true);
            if (!_fresh) return;
            // Reserves room for three rows of the two-column grid, plus the gaps between rows and
            // padding at the top and bottom.
            const float height = 3 * ActionCell + 2 * ActionGap + 2 * ActionPad;
            _actionBar.anchorMin = new Vector2(0f, 0f); _actionBar.anchorMax = new Vector2(1f, 0f);
            _actionBar.pivot = new Vector2(0.5f, 0f);
            _actionBar.anchoredPosition = Vector2.zero; _actionBar.sizeDelta = new Vector2(0f, height);
            var g = Get<GridLayoutGroup>(_actionBar.gameObject);
            g.padding = new RectOffset((int)ActionPad, (int)ActionPad, (int)ActionPad, (int)ActionPad);
            g.spacing = new Vector2(ActionGap, ActionGap);
            // Each cell is half of what is left after padding on both sides and the one gap
            // between the two columns.
            g.cellSize = new Vector2((leftPanelWidth - 2 * ActionPad - ActionGap) / 2f, ActionCell);
            g.constraint = GridLayoutGroup.Constraint.FixedColumnCount; g.constraintCount = 2;
            g.childAlignment = TextAnchor.LowerCenter;
            // Raises the bottom of the scroll viewport by the grid height so scrolled content ends
            // above the buttons. The early return on a build that is not fresh keeps this height
            // from being added a second time.
            if (viewport) viewport.offsetMin = new Vector2(viewport.offsetMin.x, viewport.offsetMin.y + height);
        }

        /// <summary>Shows only the chosen part's control card and information pane.</summary>
        void ShowModeUI(int m)
        {
            // Only index m is activated, so an index outside 0..TabCount-1 hides every card and
            // pane. The side scroll then jumps back to the top.
            for (int i = 0; i < TabCount; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
            }
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }
        #endregion

        #region Cards and tags
        /// <summary>Gradient shading and drop shadows: kind 0 deepest, 1 medium, 2 flat with no bevel.</summary>
        void Depth(Image img, int kind)
        {
            if (!img) return;
            var g = Get<AtomicGradient>(img.gameObject);
            // Kind 2 gets 0.3 for both values, kind 0 gets 0.1 and 0.45, and any other kind is
            // treated as medium with 0.14 and 0.34.
            g.topLight = kind == 2 ? 0.3f : kind == 0 ? 0.1f : 0.14f;
            g.bottomDark = kind == 2 ? 0.3f : kind == 0 ? 0.45f : 0.34f;
            // Shadows are added only if the image has none yet, so repeated calls do not stack
            // them, and a later call with another kind leaves the first shadows unchanged.
            if (!img.GetComponent<Shadow>())
            {
                var s1 = img.gameObject.AddComponent<Shadow>();
                // Kind 2 gets one shadow 2 px down; the other kinds also get a fainter second
                // shadow, 10 px down for kind 0 and 7 px for kind 1.
                s1.effectColor = CDrop; s1.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
                if (kind != 2)
                {
                    var s2 = img.gameObject.AddComponent<Shadow>();
                    s2.effectColor = Fade(CDrop, 0.45f); s2.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
                }
            }
            if (kind == 2) return;
            // The bevel child is created for kinds 0 and 1 on every call, but it is set up only on
            // a fresh build.
            RectTransform rt = UiRect("Bevel", img.rectTransform);
            Image bv = Get<Image>(rt.gameObject);
            if (!_fresh) return;
            Stretch(rt);
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // Copying the parent's pixels-per-unit multiplier makes the bevel's sliced corners
            // match the card's corner radius.
            bv.sprite = Bevel; bv.type = Image.Type.Sliced; bv.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bv.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white; bv.raycastTarget = false;
            // As the first sibling it draws above the card image but behind the card's other
            // children.
            rt.SetSiblingIndex(0);
        }

        RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
        {
            RectTransform rt = UiRect(objName, parent);
            bool fresh = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                // The multiplier scales the rounded sprite's corners to the radius; a radius of 14
                // gives 32/14, about 2.29. The radius must be above zero.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                VLayout(rt, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            // The stroke is applied on every call, fresh or not, using the same corner radius.
            StrokeChild(rt, CRim, radius);
            return rt;
        }

        /// <summary>
        /// An information card with fixed padding, 14 px corners and 9 px spacing between rows.
        /// </summary>
        RectTransform InfoBlock(Transform parent, string objName) => Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);

        void Section(Transform parent, string title) =>
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");

        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform rt = UiRect("Tag", parent);
            bool fresh = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                // A fixed 10 px corner radius on the shared rounded sprite.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / 10f;
                img.color = bg; img.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter; h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                var le = Get<LayoutElement>(rt.gameObject);
                // A tag keeps a fixed 26 px height, and zero flexible width stops it from
                // stretching across its row.
                le.flexibleWidth = 0f; le.preferredHeight = le.minHeight = 26f;
            }
            TextMeshProUGUI t = Txt(rt, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            // No wrapping keeps the tag text on a single line, so the tag widens to fit it.
            if (fresh) t.textWrappingMode = TextWrappingModes.NoWrap;
            return rt;
        }

        RectTransform ModeRow(Transform parent)
        {
            RectTransform rt = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var h = rt.GetComponent<HorizontalLayoutGroup>();
                // Forcing expansion gives each mode card in the row an equal share of its width
                // and the full height of the row.
                h.childForceExpandWidth = true; h.childForceExpandHeight = true;
            }
            return rt;
        }

        /// <summary>A negative icon gives a card with text only.</summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform rt = UiRect("Mode Card", parent);
            bool fresh = _fresh;
            Image bg = Get<Image>(rt.gameObject);
            if (fresh)
            {
                // Gives the card corners of the rounded sprite scaled by 160/60.
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 160f / 60f;
                Flex(rt.gameObject);
                var v = Get<VerticalLayoutGroup>(rt.gameObject);
                v.padding = new RectOffset(8, 8, 12, 12); v.spacing = 6f; v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = true; v.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            Image stroke = StrokeChild(rt, CRim, 12f);
            // The icon row is added only for a non-negative icon index, and its sprite is set only
            // on a fresh build.
            if (icon >= 0)
            {
                RectTransform ig = UiRect("Icon", rt);
                Image im = Get<Image>(ig.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(ig.gameObject);
                    le.preferredHeight = le.minHeight = 34f;
                    im.sprite = IconSprite(icon); im.preserveAspect = true; im.raycastTarget = false;
                }
            }
            TextMeshProUGUI lbl = Txt(rt, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            Button btn = Get<Button>(rt.gameObject);
            if (fresh) { btn.targetGraphic = bg; btn.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // Old listeners are cleared before the new one is added, so rebuilding the card never
            // fires a click twice.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);
            // The card is wrapped as a Pill with style 3 and starts unselected, so the same
            // selection helpers can highlight it like other pills.
            Pill p = new Pill { button = btn, fill = bg, stroke = stroke, label = lbl, group = Get<CanvasGroup>(rt.gameObject), style = 3 };
            SetPillOn(p, false);
            return p;
        }
        #endregion
    }
}
