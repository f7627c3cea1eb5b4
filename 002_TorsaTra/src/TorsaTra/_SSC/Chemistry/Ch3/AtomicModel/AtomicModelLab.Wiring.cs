/*
 * Builds the lab's interface and stage entirely from code, attaches itself to scene objects, and
 * drives the per-frame loop. MakePill, Txt, StrokeChild, MakeScroll and the box helpers each
 * create a node through UiRect, read _fresh straight after it, and style the node only when that
 * flag is set; otherwise they just look up its components. Hook and Attach add the component to
 * any object that has a "Target" child and whose name is listed in PartObjects. OnEnable syncs the
 * part, builds once through EnsureBuilt, then resets. Update advances the current mode with
 * clamped, paused and speed-scaled time before ApplyStage poses the view.
 */
using System;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    public partial class AtomicModelLab : MonoBehaviour
    {
        /// <summary>
        /// A soft capsule of light across the tile, brightest at its left end and fading out toward the right: the
        /// glow laid behind the cards.
        /// </summary>
        static Texture2D CardGlowTexture(
)
        {
            // The tile is 256 by 64 pixels, so cr is 128 and cyy is 32 and the capsule fills the
            // whole tile.
            const int w = 256, h = 64;
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "AtomCardGlow"
            };
            var px = new Color[w * h];
            float cr = w * 0.5f, cyy = h * 0.5f;
            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                // Signed distance to a capsule (a stadium): within the flat side band it is the vertical distance
                // from the middle line; off it, it is the distance to the nearer round end.
                float band = Mathf.Abs(x + 0.5f - cr) - (cr - 14f);
                float up = Mathf.Abs(y + 0.5f - cyy) - 18f;
                float dist = Mathf.Sqrt(Mathf.Max(band, 0f) * Mathf.Max(band, 0f) + Mathf.Max(up, 0f) * Mathf.Max(up, 0f)) + Mathf.Min(Mathf.Max(band, up), 0f) - 14f;
                // A one-pixel soft edge: dist of -0.5 or less gives full alpha, and dist of +0.5
                // or more gives none.
                float a = Mathf.Clamp01(0.5f - dist);                      // closed capsule edge
                // Worked: x=0 gives 1, x=255 gives 0, and the middle column gives about 0.5^1.6,
                // roughly 0.33.
                float fade = Mathf.Pow(1f - x / (float)(w - 1), 1.6f);     // dies toward the right end of the tile
                // Colour stays white so the Image tint decides the hue; the peak alpha is 0.32.
                px[y * w + x] = new Color(1f, 1f, 1f, a * fade * 0.32f);
            }
            t.SetPixels(px);
            // No mipmaps are built, and the pixels stay readable on the CPU.
            t.Apply(false, false);
            return t;
        }

        // -- one physical control ------------------------------------------------------------------------------------

        /// <summary>
        /// The one physical control used for every button in the lab: a rounded fill, a stroke border, and a label.
        /// </summary>
        Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            // Style 2 pills are named "Option"; every other style is named "Button".
            var pos = UiRect(style == 2 ? "Option" : "Button", parent);
            // The flag is copied here because StrokeChild and Txt call UiRect again below, and
            // their reads of _fresh concern their own nodes.
            bool fresh = _fresh;
            _optionFresh = fresh;
            var fill = Get<Image>(pos.gameObject);
            // The corner radius follows the text size on the large button and stays at 8 on every other one.
            float border = style == 0 ? (size * 1.25f + 18f) * 0.5f : 8f;
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                // The slice scale is the inverse of the radius: text size 20 gives border
                // (25+18)/2 = 21.5 and a multiplier near 1.49, while the fixed radius 8 gives 4.
                fill.pixelsPerUnitMultiplier = 32f / border;
            }
            // The stroke is made with the same radius as the fill, so its corners follow the
            // fill's corners.
            var stroke = StrokeChild(pos, CLine, border);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(pos.gameObject);
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 7, 8);
                hl.childAlignment = TextAnchor.MiddleCenter;
                // Children take their preferred size without stretching, so the label decides the
                // pill's size plus padding.
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var label = Txt(pos, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            // The large button may wrap onto more lines; every other button keeps to one line.
            if (fresh)
            {
                label.textWrappingMode = style == 0 ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
            }
            var button = Get<Button>(pos.gameObject);
            if (fresh)
            {
                // Tints multiply the fill colour set by SetPillOn, so white leaves it as it is.
                // Disabled stays white because SetPillDisabled dims the whole pill through its
                // CanvasGroup instead.
                button.targetGraphic = fill;
                var cb = button.colors;
                cb.normalColor = Color.white;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                cb.selectedColor = Color.white;
                cb.disabledColor = Color.white;
                cb.fadeDuration = 0.08f;
                button.colors = cb;
                // With navigation off, keyboard or pad focus never jumps between pills.
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // A null onClick leaves the button with no handler from here.
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            var pill = new Pill { button = button, fill = fill, stroke = stroke, label = label,
                                  group = Get<CanvasGroup>(pos.gameObject), style = style };
            if (fresh)
            {
                // Only a new pill gets the off skin; a pill found in place keeps the colours it
                // already has.
                SetPillOn(pill, false);
            }
            _optionFresh = fresh;
            return pill;
        }

        /// <summary>
        /// Re-skins the pill for its on or off state: fill, keyline and label colours are chosen by the pill's style.
        /// </summary>
        static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill)
            {
                return;
            }
            // Style 0 is the solid accent button, 1 is the pink pill on the dark stage, and 3 is a
            // card; any other style, 2 included, gets the near-transparent fill.
            switch (p.style)
            {
                case 0:
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1:
                    p.fill.color = on ? Hex("f06aa8") : new Color(1f, 1f, 1f, 0.07f);
                    p.stroke.color = on ? Hex("f06aa8") : new Color(1f, 1f, 1f, 0.18f);
                    p.label.color = on ? Hex("1a0b14") : CStageInk;
                    break;
                case 3:
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
                default:
                    p.fill.color = new Color(1f, 1f, 1f, 0.001f);    // invisible but still raycast-able
                    p.stroke.color = CLine;
                    p.label.color = CInk;
                    break;
            }
        }

        static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label)
            {
                return;
            }

            // The text goes through P before display, the same as in Txt and SetText.
            p.label.text = P(text);
        }

        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button)
            {
                return;
            }

            p.button.interactable = !disabled;
            // Dimming the CanvasGroup fades fill, stroke and label together at 0.4; it is the
            // pill's only disabled cue.
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        static void SetText(TMP_Text t, string s)
        {
            if (t)
            {
                t.text = P(s);
            }
        }

        // -- widget factories ----------------------------------------------------------------------------------------

        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c, FontStyles style = FontStyles.Normal,
                            TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            var ret = UiRect(objName, parent);
            bool fresh = _fresh;
            var t = Get<TextMeshProUGUI>(ret.gameObject);
            // A node found in place returns untouched, so s, size and colour are ignored for it.
            if (!fresh)
            {
                return t;
            }

            // When no font was resolved, the component keeps its own default font.
            if (banglaFont)
            {
                t.font = banglaFont;
            }

            // Ch3Layout.TextSize works out the size from the parent, not from size alone.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            // New texts are collected so EnsureBuilt can run its one-time UpscaleSaved pass over
            // them; EnsureBuilt then clears the list.
            _sizedTexts.Add(t);
            t.color = c; t.fontStyle = style; t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            // Labels take no raycasts, so a click on a pill's text still reaches its Button.
            t.raycastTarget = false;
            t.lineSpacing = 6f;
            t.text = P(s);
            return t;
        }

        /// <summary>
        /// The keyline itself is a stretched child, not a layout sibling, so toggling or recolouring the border
        /// can never disturb the height the button is laid out to.
        /// </summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var ret = UiRect("Stroke", parent);
            bool fresh = _fresh;
            var st = Get<Image>(ret.gameObject);
            if (!fresh)
            {
                return st;
            }

            // Zero insets make the stroke cover its parent exactly.
            Stretch(ret, 0f, 0f, 0f, 0f);
            // The keyline ignores layout, so it never changes the size of the button above it.
            Get<LayoutElement>(ret.gameObject).ignoreLayout = true;
            // The border keeps its own thickness at any size the panel renders it at.
            float ppm = 32f / radius;
            // Worked: radius 8 gives 4, the same multiplier MakePill uses for its fill, so fill
            // and keyline corners agree.
            st.sprite = StrokeSprite(ppm);
            st.type = Image.Type.Sliced;
            st.pixelsPerUnitMultiplier = ppm;
            st.color = c;
            st.raycastTarget = false;
            return st;
        }

        void Rule(Transform parent, Color c, float height = 1f)
        {
            var go = UiRect("Rule", parent);
            bool fresh = _fresh;
            var le = Get<LayoutElement>(go.gameObject);
            var im = Get<Image>(go.gameObject);
            if (!fresh)
            {
                return;
            }

            // Equal min and preferred heights keep the rule at exactly this height in a column.
            le.minHeight = le.preferredHeight = height;
            im.color = c; im.raycastTarget = false;
        }

        RectTransform MakeScroll(RectTransform host, out ScrollRect sr,
                                 RectOffset pad, float spacing)
        {
            // This check runs before Get<ScrollRect> below, so it tells whether the scroll view is
            // new.
            bool fresh = !host.GetComponent<ScrollRect>();
            if (!host.GetComponent<Graphic>())
            {
                var img = host.gameObject.AddComponent<Image>();
                img.color = new Color(0f, 0f, 0f, 0f); // invisible but raycast-able, so the wheel works anywhere in the panel
            }
            sr = Get<ScrollRect>(host.gameObject);
            var viewport = UiRect("Viewport", host);
            // The viewport's own flag, read before the Content node replaces _fresh.
            bool freshV = _fresh;
            var mask = Get<RectMask2D>(viewport.gameObject);
            if (freshV)
            {
                Stretch(viewport, 0f, 0f, 0f, 0f);
            }
            var content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Content is pinned to the top edge and stretched across, with a top pivot, so it
                // grows downward from the top.
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(0.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                var fit = Get<ContentSizeFitter>(content.gameObject);
                // The content's height follows its rows, which sets how far the list can scroll.
                fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            if (fresh)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Elastic;
                // The wheel steps one line, and the glide runs under it so the list moves like a phone's.
                sr.scrollSensitivity = 40f;
                sr.inertia = true;
            }

            // Viewport and content are rebound on every call, even when the ScrollRect settings
            // are left alone.
            sr.viewport = viewport;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => Make(objName, parent, true, keep).transform as RectTransform;

        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 0.5f);
            // The offsets are insets: r and t are negated, so Stretch(rt, 10, 0, 10, 0) leaves a
            // 10-unit margin on the left and on the right.
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w = 1f)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            // A preferred width of zero means the width comes only from this element's share of
            // the spare room.
            le.preferredWidth = 0f;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing;
            v.padding = pad;
            // Rows fill the column's width and keep their own preferred height.
            v.childControlWidth = v.childControlHeight = true;
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
            return v;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var ret = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                VLayout(ret, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            }
            // Leaves _fresh showing whether this box is new, for a caller that reads it next.
            _fresh = fresh;
            return ret;
        }

        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var ret = UiRect(objName, parent);
            bool fresh = _fresh;
            var hl = Get<HorizontalLayoutGroup>(ret.gameObject);
            if (fresh)
            {
                hl.spacing = spacing;
                hl.childAlignment = align;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = false;
                hl.childForceExpandHeight = false;
            }
            _fresh = fresh;
            return ret;
        }

        static Texture2D RoundTexture(int r, float stroke)
        {
            // Worked: r=16 gives a 36-pixel tile. s/2-r is always 2, so a rounded square of corner
            // radius r with a 4-pixel flat middle fills the tile, ready for slicing.
            int s = r * 2 + 4;
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "AtomRound"
            };
            var px = new Color[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    // dx and dy are this pixel's distance past that 2-pixel inner square on each
                    // axis; d below is the signed distance to the rounded edge.
                    var dx = Mathf.Abs(x + 0.5f - s * 0.5f) - (s * 0.5f - r);
                    var dy = Mathf.Abs(y + 0.5f - s * 0.5f) - (s * 0.5f - r);
                    var d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                          + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    var a = Mathf.Clamp01(0.5f - d);                                    // outer edge of the stadium
                    if (stroke > 0f)
                    {
                        // Worked with stroke 2: at d = -1 the factor is clamp(1.5) = 1 and the
                        // pixel stays; at d = -3 it is clamp(-0.5) = 0 and the pixel is cleared,
                        // leaving a ring about stroke pixels wide.
                        a *= Mathf.Clamp01(0.5f + d + stroke);                          // cut the interior back off
                    }
                    px[y * s + x] = new Color(1f, 1f, 1f, a);
                }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }

        /// <summary>
        /// A small arrow head pointing right, its edges smoothed by sampling each pixel sixteen times.
        /// </summary>
        static Texture2D TriangleTexture()
        {
            const int n = 32;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "AtomArrow"
            };
            var px = new Color[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    int hits = 0;
                    for (int k = 0; k < 16; k++)
                    {
                        // The sixteen samples sit on a 4 by 4 grid inside the pixel, at quarter
                        // steps offset by an eighth.
                        float u = (x + (k % 4 + 0.5f) / 4f) / n;
                        float v = (y + (k / 4 + 0.5f) / 4f) / n;
                        // The triangle's base spans the full height at u=0 and narrows to a point
                        // at u=1, v=0.5. The middle-left pixel (x=0, y=16) scores 16 of 16 hits
                        // and is opaque.
                        if (Mathf.Abs((v - 0.5f) * 2f) <= 1f - u)
                        {
                            hits++;
                        }
                    }
                    // Coverage becomes alpha in sixteenths.
                    px[y * n + x] = new Color(1f, 1f, 1f, hits / 16f);
                }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }

        // -- scene wiring --------------------------------------------------------------------------------------------

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Removing before adding keeps one subscription if Hook runs more than once.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // sceneLoaded does not fire for scenes already open when Hook runs, so those are
            // walked here.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Attach(SceneManager.GetSceneAt(i));
            }
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Attach(scene);
        }

        // -- life cycle ----------------------------------------------------------------------------------------------

        public static int PartOf(Transform t)
        {
            // Gives -1 for a null transform or one with no "Target" child; otherwise the name's
            // index in PartObjects, which is also -1 when the name is not listed.
            if (!t || !t.Find("Target"))
            {
                return -1;
            }

            return Array.IndexOf(PartObjects, t.name);
        }

        static void Attach(Scene scene)
        {
            // An unloaded scene has no root objects to walk.
            if (!scene.isLoaded)
            {
                return;
            }
            foreach (GameObject g in scene.GetRootGameObjects())
            {
                // Inactive children are included, so the lab is added to disabled parts too.
                foreach (Transform t in g.GetComponentsInChildren<Transform>(true))
                {
                    int part = PartOf(t);
                    // An object that already has the component is skipped, so a second Attach adds
                    // no duplicate.
                    if (part >= 0 && !t.GetComponent<AtomicModelLab>())
                    {
                        t.gameObject.AddComponent<AtomicModelLab>().part = part;
                    }
                }
            }
        }

        /// <summary>
        /// The journey this component teaches. The inspector value is only a default; the owning object's
        /// name always wins, so a lab bolted onto the wrong object heals itself.
        /// </summary>
        int Part => Mathf.Clamp(part, 0, 3);
        
        void SyncPart()
        {
            // The part is overwritten only when the owner's name matches an entry; otherwise the
            // inspector value stays.
            var owner = PartOf(transform);
            if (owner >= 0)
            {
                part = owner;
            }
        }

        void Awake()
        {
            // In edit mode the camera setup is skipped.
            if (!Application.isPlaying)
            {
                return;
            }
            var pan = GetComponent<CameraPanner>();
            if (pan && orbitAroundTarget)
            {
                // Left-drag then turns the view about the screen centre, which is the atom's middle.
                pan.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
            }
        }
        
        /// <summary>
        /// The cached camera is used while it is active and enabled; otherwise Camera.main is
        /// fetched and cached.
        /// </summary>
        Camera Cam => _cam && _cam.isActiveAndEnabled ? _cam : (_cam = Camera.main);
        
        /// <summary>
        /// SyncPart runs first because the build branches on Part, and ResetAll runs last because
        /// it touches the built widgets.
        /// </summary>
        void OnEnable()
        {
            SyncPart();
            EnsureBuilt();
            ResetAll();
        }
        
        void DeferredEnable()
        {
            // Runs only in edit mode, and only when this component still exists and is active.
            if (!this || !isActiveAndEnabled || Application.isPlaying)
            {
                return;
            }

            SyncPart();
            EnsureBuilt();
            ResetAll();
        }

        
        void OnDestroy()
        {
            // Zap picks Destroy or DestroyImmediate to match the play state.
            foreach (UnityEngine.Object o in _owned)
            {
                if (o) Zap(o);
            }
            _owned.Clear();
            _built = false;
        }

        void EnsureBuilt()
        {
            // If the stage or view has been destroyed, the whole build is cleared and redone, even
            // when _built is still true.
            if (_built && _stage && _view)
            {
                return;
            }
            ClearBuilt();
            // The font is resolved before BuildUI, since Txt applies banglaFont to every new
            // label.
            ResolveFont();
            BuildKit();
            _sceneChanged = false;
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            // The upscale runs once per component: textVersion is raised to 1, and the change is
            // flagged in _sceneChanged.
            if (textVersion < 1)
            {
                Ch3Layout.UpscaleSaved(_uiRoot, _sizedTexts);
                textVersion = 1;
                _sceneChanged = true;
            }
            _sizedTexts.Clear();
            _built = true;
        }

        void ClearBuilt()
        {
            DropGuide();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                // In edit mode, destroying a parent earlier in this loop destroys its children
                // too, so later entries can already be gone.
                if (!t)
                {
                    continue;
                }
                // Only built nodes marked DontSave are removed; this object and any unmarked
                // children stay.
                if (t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                {
                    Zap(t.gameObject);
                }
            }
            foreach (UnityEngine.Object o in _owned)
            {
                if (o) Zap(o);
            }
            _owned.Clear();
            // Each cache is emptied so nothing still points at destroyed objects during the
            // rebuild.
            _assets.Clear();
            _occ.Clear();
            _billboards.Clear();
            _frontLabels.Clear();
            _orbits.Clear();
            _fallPhotons.Clear();
            _emitted.Clear();
            _tabs.Clear();
            _levelBtns.Clear();
            _quizCards.Clear();
            _specLabels.Clear();
            _lights.Clear();
            _eOrb.Clear();
            _outPhoton = _inPhoton = _dsOut = _dsIn = null;
            _tabCards.Clear();
            _pauseBtns.Clear();
            _speedRows.Clear();
            _dBtns.Clear();
            _fsLabels.Clear();
            _widths.Clear();
            _shellRings.Clear();
            _shellLabels.Clear();
        }

        static void Zap(UnityEngine.Object o)
        {
            if (!o)
            {
                return;
            }
            // Destroy is deferred to the end of the frame and is not allowed outside play mode, so
            // edit mode uses DestroyImmediate.
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(o);
                return;
            }
            UnityEngine.Object.DestroyImmediate(o);
        }

        void Update()
        {
            if (!_built)
            {
                return;
            }
            // In edit mode no simulation runs; the stage is just posed at once.
            if (!Application.isPlaying)
            {
                ApplyStage(0f, true);
                return;
            }
            GuideTick();
            // A long frame is capped, so a 0.2-second hitch advances only 0.05 seconds.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            // Simulation time stops when paused and is scaled by _speed. ApplyStage still gets the
            // real dt below, so the view keeps easing while paused.
            float adt = _paused ? 0f : dt * _speed;
            // Any mode other than Ruth, Fall or Limit falls through to the Bohr update.
            if (_mode == Mode.Ruth)
            {
                UpdateRuth(adt);
            }
            else if (_mode == Mode.Fall)
            {
                UpdateFall(adt);
            }
            else if (_mode == Mode.Limit)
            {
                UpdateLimit(adt);
            }
            else
            {
                UpdateBohr(adt);
            }
            ApplyStage(dt, false);
        }

        void LateUpdate()
        {
            if (!_built)
            {
                return;
            }
            if (Application.isPlaying)
            {
                Ch3Layout.KeepCaptions(_mid);
            }
            // These run after Update, so labels are placed and turned to the camera after this
            // frame's motion.
            PlaceShellLabels();
            FaceCamera();
        }

        void ResolveFont()
        {
            // A font set in the inspector is never replaced.
            if (banglaFont)
            {
                return;
            }
            TMP_FontAsset fallback = null;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (!f || !f.name.Contains("ANSI"))
                {
                    continue;
                }
                // The first font whose name holds "ANSI", "Alinur" and "V2" wins. Otherwise the
                // first "ANSI" font found is used, and without one, the TMP default.
                if (f.name.Contains("Alinur") && f.name.Contains("V2"))
                {
                    banglaFont = f;
                    return;
                }
                if (!fallback)
                {
                    fallback = f;
                }
            }
            banglaFont = fallback ? fallback : TMP_Settings.defaultFontAsset;
        }

        // -- reset ---------------------------------------------------------------------------------------------------

        void ResetAll()
        {
            ResetModels();
            // The part number is cast straight to Mode, so parts 0 to 3 open the modes with those
            // values.
            SetMode((Mode)Part, true);
        }

        void ResetModels()
        {
            CloseQuiz();
            _ruthPaused = false;
            _paused = false;
            UpdatePauseUI();
            SetSpeed(1f);
            _trailsOn = true;
            SetSwitch(_tTrail, true);
            _ruthT = 0f;
            SetPillText(_rPause, "থামাও");
            // Each part resets only its own model, matching the builder BuildStage picked for it.
            switch (Part)
            {
                case 0: SetSolar(false); break;
                case 1: ResetFall(); break;
                case 2: ResetBohr(); break;
                default: ResetLimit(); break;
            }
            // Spin and nucleus rotations go back to rest so a reset starts from the same pose.
            if (_spin)
            {
                _spin.localRotation = Quaternion.identity;
            }
            if (_nucleus)
            {
                _nucleus.localRotation = Quaternion.identity;
            }
            ShowTrail(_ce, true);
            ShowTrail(_dSe, true);
        }

        // -- stage ---------------------------------------------------------------------------------------------------

        void BuildStage()
        {
            var target = transform.Find("Target");
            // The stage hangs under the "Target" child when one exists, or else under this object.
            _stage = Node(StageName, target ? target : transform).transform;
            _view = Node("View", _stage).transform;
            _spin = Node("Spin", _view).transform;
            // Only the Rutherford group sits under Spin; Collapse and Bohr hang straight from
            // View, so spinning does not turn them.
            _groupA = Node("Rutherford", _spin).transform;
            _groupB = Node("Collapse", _view).transform;
            _groupC = Node("Bohr", _view).transform;
            if (showStars)
            {
                BuildStars();
            }
            if (addStageLights)
            {
                AddLight("Key Light", new Vector3(8f, 12f, 10f), Color.white, 1.1f);     // above-right key
                AddLight("Rim Light", new Vector3(-10f, -6f, -8f), Hex("88aaff"), 0.5f);
                AddLight("Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8d6"), 0.35f);
            }
            switch (Part)
            {
                case 0: BuildRuth(); break;
                case 1: BuildFall(); break;
                case 2: BuildBohr(); break;
                default: BuildLimit(); break;
            }
        }

        /// <summary>
        /// Eases the view's tilt and zoom toward their goals and poses <see cref="_view"/> under the stage.
        /// </summary>
        void ApplyStage(float dt, bool snap)
        {
            if (!_stage || !_view)
            {
                return;
            }
            // Exponential easing that does not depend on frame rate: at 60 fps dt is about 0.0167
            // and k is about 0.11 per frame, while snap sets k to 1 and jumps straight to the
            // goals.
            float k = snap ? 1f : 1f - Mathf.Exp(-dt * 7f);

            _tilt = Mathf.Lerp(_tilt, _tiltGoal, k);
            _zoom = Mathf.Lerp(_zoom, _zoomGoal, k);

            if (Application.isPlaying)
            {
                Ch3Layout.CenterOnArea(this, _mid);
            }

            var cam = Cam;
            if (snap)
            {
                _fitFrames = 4; // while the layout, safe area and font size settle after a build
            }
            // Fitting runs only in the frames counted down after a snap.
            if (cam && _fitFrames > 0)
            {
                _fitFrames--;
                FitToFreeArea(cam);
            }

            // Worked: _fit 1, stageScale 0.6 and _zoom 1 give a scale of 1; doubling stageScale
            // doubles the view.
            float s = _fit * (stageScale / 0.6f) * _zoom;
            var rot = _stage.rotation;
            _view.localPosition = stageOffset;
            _view.localScale = Vector3.one * s;
            // The view's world scale is passed on, so lights and line widths scale with the view.
            float world = s * _stage.lossyScale.x;
            UpdateLights(world);
            UpdateWidths(world);

            var axis = rot * Vector3.right;
            if (tiltTowardCamera && cam)
            {
                var side = cam.transform.right;
                side.y = 0f;
                // A camera whose right vector has almost no horizontal part keeps the stage's own
                // right axis.
                if (side.sqrMagnitude > 1e-4f)
                {
                    axis = side.normalized;
                }
            }
            // The view tilts by the tilt goal less the camera's pitch, about the chosen horizontal
            // axis, on top of the stage's rotation.
            _view.rotation = Quaternion.AngleAxis(-(_tilt - _camPitch), axis) * rot;
        }
    }
}
