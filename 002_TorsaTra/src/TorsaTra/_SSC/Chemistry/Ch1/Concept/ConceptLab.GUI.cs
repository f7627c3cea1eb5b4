/*
 * Builds the chemistry concept lab's screen-space interface and the helpers that style it: a left
 * input column, a right information column, and a middle model area carrying the title, a timed
 * flash, a tip bubble and a bottom hint. Topics pairs each of six lab stages with the delegates
 * that build, reset, update and describe it. Element setup follows one pattern throughout: UiRect
 * finds or creates a child, `_fresh` is read at once, and one-time styling runs only when it is
 * set. Show and hide calls then reuse the stored references `_flash`, `_tip`, `_ctrlRoots`,
 * `_panes` and `_tabCards`.
 */
using TorsaTra;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab
    {
        #region Setup

        /// <summary>
        /// Returns a new array of six stage descriptions on every call, in a fixed order; the stage
        /// index used elsewhere is the position in this array. Each entry bundles its build, reset,
        /// update, badge, title, guide and clear delegates with an `extent` size and a `mote`
        /// colour, and only the third entry sets `tilt`.
        /// </summary>
        private Topic[] Topics()
        {
            // Title entries are lambdas rather than stored strings, so they read the `_..Title`
            // fields when invoked, not when the array is built.
            return new Topic[]
            {
                new Topic
                {
                    stage = BuildMangoStage,
                    controls = BuildMangoControls,
                    info = BuildMangoInfo,
                    reset = ResetMango,
                    update = UpdateMango,
                    badge = MangoBadge,
                    title = () => _mgTitle,
                    guide = MangoGuide,
                    clear = ClearMangoRefs,
                    extent = new Vector2(3.4f, 3.2f),
                    mote = Hex("b2f2bb")
                },
                new Topic
                {
                    stage = BuildAntacidStage,
                    controls = BuildAntacidControls,
                    info = BuildAntacidInfo,
                    reset = ResetAntacid,
                    update = UpdateAntacid,
                    badge = AntacidBadge,
                    title = () => _anTitle,
                    guide = AntacidGuide,
                    clear = ClearAntacidRefs,
                    extent = new Vector2(3.2f, 3.0f),
                    mote = Hex("ffc9c9")
                },
                new Topic
                {
                    stage = BuildAlchemyStage,
                    controls = BuildAlchemyControls,
                    info = BuildAlchemyInfo,
                    reset = ResetAlchemy,
                    update = UpdateAlchemy,
                    badge = AlchemyBadge,
                    title = () => _alTitle,
                    guide = AlchemyGuide,
                    clear = ClearAlchemyRefs,
                    extent = new Vector2(4.1f, 3.0f),
                    tilt = 1.2f,
                    mote = Hex("ffd8a8")
                },
                new Topic
                {
                    stage = BuildResearchStage,
                    controls = BuildResearchControls,
                    info = BuildResearchInfo,
                    reset = ResetResearch,
                    update = UpdateResearch,
                    badge = ResearchBadge,
                    title = () => _rsTitle,
                    guide = ResearchGuide,
                    clear = ClearResearchRefs,
                    extent = new Vector2(3.9f, 2.6f),
                    mote = Hex("a5d8ff")
                },
                new Topic
                {
                    stage = BuildSafetyStage,
                    controls = BuildSafetyControls,
                    info = BuildSafetyInfo,
                    reset = ResetSafety,
                    update = UpdateSafety,
                    badge = SafetyBadge,
                    title = () => _sfTitle,
                    guide = SafetyGuide,
                    clear = ClearSafetyRefs,
                    extent = new Vector2(3.9f, 2.7f),
                    mote = Hex("b2f2bb")
                },
                new Topic
                {
                    stage = BuildHazardStage,
                    controls = BuildHazardControls,
                    info = BuildHazardInfo,
                    reset = ResetHazard,
                    update = UpdateHazard,
                    badge = HazardBadge,
                    title = () => _hzTitle,
                    guide = HazardGuide,
                    clear = ClearHazardRefs,
                    extent = new Vector2(3.8f, 3.0f),
                    mote = Hex("ffc9c9")
                }
            };
        }

        /// <summary>
        /// Cached sprites are looked up by key through PersistSprite, so the texture factory runs
        /// only when that key has no sprite yet.
        /// </summary>
        private Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        private Sprite Bevel { get { return PersistSprite("sprite_bevel", BevelTexture, 34f); } }
        private Sprite CardGlow { get { return PersistSprite("sprite_card_glow", CardGlowTexture, 0f); } }
        /// <summary>
        /// Stroke width scales with `mult` and is capped at 12; for example, mult 1.5 gives 2.25
        /// and mult 10 gives 12.
        /// </summary>
        private Sprite StrokeSprite(float mult)
        {
            // The cache key is the multiplier in hundredths, so mult 1.5 maps to
            // "sprite_stroke_150", and any two multipliers that round to the same hundredth share
            // one sprite.
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key,
                () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        /// <summary>
        /// Icon sprites are cached per id and painted at 96 px in the ink colour by the
        /// radioactive-chapter icon painter.
        /// </summary>
        private Sprite IconSprite(int id)
        {
            return PersistSprite("sprite_icon_" + id,
                () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        /// <summary>
        /// Builds the whole canvas hierarchy in a fixed order: the safe area and `_mid` must exist
        /// before BuildOverlay, which parents all its elements to `_mid`.
        /// </summary>
        private void BuildUI()
        {
            RectTransform root = UiRect(UiName, transform, true);
            // `_fresh` is copied right after UiRect so the canvas setup below depends on whether
            // the root itself was just created.
            bool first = _fresh;
            _uiRoot = root;
            // Get is called on every build, not only the first, so later builds still reach
            // existing components without adding duplicates.
            Canvas canvas = Get<Canvas>(root.gameObject);
            CanvasScaler scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (first)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                // Scales against a 1920x1080 layout, and a match of 0.5 weighs width and height
                // equally when the screen aspect differs.
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }
            RectTransform safe = UiRect("Safe Area", root, true);
            // The safe area is inset from the screen edges by the panel margins.
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area leaves room for both side columns plus a gap on each side, so the 3D
            // stage shows between the two panels.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            BuildInput(safe);
            BuildOverlay();
            BuildSide(safe);
            BuildGuideTag();
        }

        // Left column: stage badge + the active stage's controls.
        private void BuildInput(RectTransform safe)
        {
            RectTransform inputPanel = UiRect("Input Panel", safe, true);
            bool first = _fresh;
            Image inputImage = Get<Image>(inputPanel.gameObject);
            if (first)
            {
                inputPanel.anchorMin = new Vector2(0f, 0f);
                inputPanel.anchorMax = new Vector2(0f, 1f);
                inputPanel.pivot = new Vector2(0f, 0.5f);
                inputPanel.sizeDelta = new Vector2(leftPanelWidth, 0f);
                inputPanel.anchoredPosition = Vector2.zero;
                inputImage.sprite = Round;
                inputImage.type = Image.Type.Sliced;
                inputImage.pixelsPerUnitMultiplier = 2f;
                inputImage.color = CStage;
                // Kind 0 is the panel look: soft top light, heavy bottom dark and two drop
                // shadows; the sliced multiplier is set first because Depth copies it to the
                // bevel.
                Depth(inputImage, 0);
            }
            // Runs on every build, outside the one-time block.
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.PlacePanel(inputPanel, 60f);
            StrokeChild(inputPanel, Fade(CRim, 1.5f), 16f);
            // MakeScroll stores the ScrollRect in `_inputScroll` and returns the padded content
            // rect that the children below go into.
            RectTransform inputPad = MakeScroll(inputPanel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            RectTransform badge = UiRect("Badge", inputPad, true);
            bool fb = _fresh;
            Image badgeImage = Get<Image>(badge.gameObject);
            if (fb)
            {
                badgeImage.sprite = Round;
                badgeImage.type = Image.Type.Sliced;
                // The multiplier follows the same 32 / radius rule as Card, here for a 10 px
                // corner.
                badgeImage.pixelsPerUnitMultiplier = 32f / 10f;
                badgeImage.color = new Color(1f, 1f, 1f, 0.06f);
                badgeImage.raycastTarget = false;
                HorizontalLayoutGroup bl = Get<HorizontalLayoutGroup>(badge.gameObject);
                bl.padding = new RectOffset(11, 11, 6, 6);
                bl.childAlignment = TextAnchor.MiddleLeft;
                bl.childControlWidth = bl.childControlHeight = true;
                bl.childForceExpandWidth = true;
                bl.childForceExpandHeight = false;
                // A 40 px minimum keeps the badge row from collapsing while its text is still
                // empty.
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            // The badge label starts empty; the reference kept in `_badge` is what gets updated
            // later.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal,
                TextAlignmentOptions.Left, "Text");
            Rule(inputPad, new Color(1f, 1f, 1f, 0.10f));

            BuildControls(inputPad);
        }

        // Right column: the active stage's information.
        private void BuildSide(RectTransform safe)
        {
            RectTransform infoPanel = UiRect("Information Panel", safe, true);
            bool first = _fresh;
            Image infoImage = Get<Image>(infoPanel.gameObject);
            if (first)
            {
                infoPanel.anchorMin = new Vector2(1f, 0f);
                infoPanel.anchorMax = new Vector2(1f, 1f);
                infoPanel.pivot = new Vector2(1f, 0.5f);
                infoPanel.sizeDelta = new Vector2(rightPanelWidth, 0f);
                infoPanel.anchoredPosition = Vector2.zero;
                infoImage.sprite = Round;
                infoImage.type = Image.Type.Sliced;
                infoImage.pixelsPerUnitMultiplier = 2f;
                infoImage.color = CStage;
                Depth(infoImage, 0);
            }
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.PlacePanel(infoPanel, -50f);
            StrokeChild(infoPanel, Fade(CRim, 1.5f), 16f);
            // The information scroll view is kept in `_sideScroll` so that ShowModeUI can reset it
            // to the top.
            RectTransform sidePad = MakeScroll(infoPanel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(sidePad);
        }

        /// <summary>
        /// Adds four overlays to `_mid`: a top title block, a flash card, a tip bubble and a bottom
        /// hint, with all but the title lines starting hidden.
        /// </summary>
        private void BuildOverlay()
        {
            _titleBlock = UiRect("Title Block", _mid, true);
            if (_fresh)
            {
                _titleBlock.anchorMin = new Vector2(0f, 1f);
                _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                // Stretches across the model area's width with 20 px free on each side; the
                // ContentSizeFitter below sets the height from the text lines.
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                v.spacing = 2f;
                v.childAlignment = TextAnchor.UpperCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, Hex("ffd6e2"), FontStyles.Bold,
                TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold,
                TextAlignmentOptions.Top, "Result");
            _tagLine = Txt(_titleBlock, "", 20f, Hex("8ce99a"), FontStyles.Bold,
                TextAlignmentOptions.Top, "Tag");
            if (_fresh) _resultLine.lineSpacing = _tagLine.lineSpacing = 10f;
            // The result and tag lines are hidden on every build, not only the first, so a rebuild
            // starts with just the title showing.
            _resultLine.gameObject.SetActive(false);
            _tagLine.gameObject.SetActive(false);

            // Fleeting result / celebration – fades by itself.
            RectTransform flash = UiRect("Flash", _mid, true);
            // Each overlay captures its own `_fresh` right after its UiRect, because the Get,
            // StrokeChild and Txt calls that follow run before the later checks.
            bool ff = _fresh;
            Image flashImage = Get<Image>(flash.gameObject);
            if (ff)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f);
                flash.pivot = new Vector2(0.5f, 1f);
                // Hangs below the top reserve plus 10 px, so the flash appears under the title
                // area rather than over it.
                flash.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                flashImage.sprite = Round;
                flashImage.type = Image.Type.Sliced;
                flashImage.pixelsPerUnitMultiplier = 32f / 14f;
                flashImage.color = Hex("0a0e1e", 0.9f);
                flashImage.raycastTarget = false;
                VerticalLayoutGroup fv = Get<VerticalLayoutGroup>(flash.gameObject);
                fv.padding = new RectOffset(22, 22, 11, 14);
                fv.childAlignment = TextAnchor.MiddleCenter;
                fv.childControlWidth = fv.childControlHeight = true;
                fv.childForceExpandWidth = fv.childForceExpandHeight = false;
                ContentSizeFitter cfc = Get<ContentSizeFitter>(flash.gameObject);
                // Fits both axes to its content; with wrapping off, the card widens to the longest
                // line.
                cfc.horizontalFit = cfc.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal,
                TextAlignmentOptions.Center, "Text");
            if (ff) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            flash.gameObject.SetActive(false);

            // Dismissable hint bubble.
            RectTransform tip = UiRect("Tip", _mid, true);
            bool ft = _fresh;
            Image tipImage = Get<Image>(tip.gameObject);
            if (ft)
            {
                tip.anchorMin = new Vector2(0f, 0f);
                tip.anchorMax = new Vector2(1f, 0f);
                tip.pivot = new Vector2(0.5f, 0f);
                // Sits 48 px above the model area's bottom, which keeps it above the 30 px hint
                // placed at 14 px.
                tip.anchoredPosition = new Vector2(0f, 48f);
                tip.sizeDelta = new Vector2(-48f, 0f);
                tipImage.sprite = Round;
                tipImage.type = Image.Type.Sliced;
                tipImage.pixelsPerUnitMultiplier = 32f / 12f;
                tipImage.color = Hex("0d1b3e", 0.72f);
                tipImage.raycastTarget = false;
                VerticalLayoutGroup tv = Get<VerticalLayoutGroup>(tip.gameObject);
                tv.padding = new RectOffset(16, 16, 10, 11);
                tv.childControlWidth = tv.childControlHeight = true;
                tv.childForceExpandWidth = true;
                tv.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tip, Hex("4dabf7", 0.45f), 12f);
            _tip = Txt(tip, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (ft) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            // Quiet bottom hint – the learning tip.
            RectTransform hint = UiRect("Hint", _mid, true);
            bool fh = _fresh;
            // The hint is a bare text component on its own rect rather than a Txt child, so it has
            // no background or layout group.
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (fh)
            {
                hint.anchorMin = new Vector2(0f, 0f);
                hint.anchorMax = new Vector2(1f, 0f);
                hint.pivot = new Vector2(0.5f, 0f);
                hint.anchoredPosition = new Vector2(0f, 14f);
                hint.sizeDelta = new Vector2(0f, 30f);
                // The font is replaced only when a font asset is assigned.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f;
                _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        #endregion

        #region UI plumbing

        // Auto-hide flash.
        private void ShowFlash(string title, string sub, float time = 2.6f)
        {
            // Before BuildOverlay has run there is no text to fill, so the call does nothing.
            if (!_flash) return;
            string html = "<b><color=#F8A5C8>" + title + "</color></b>";
            if (!string.IsNullOrEmpty(sub)) html += "\n<size=80%>" + sub + "</size>";
            SetText(_flash, html);
            _flash.transform.parent.gameObject.SetActive(true);
            _flashT = time;
        }

        private void HideFlash()
        {
            _flashT = 0f;
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// A null or empty string hides the bubble. The text is only written when showing, so a
        /// hidden bubble keeps its last message.
        /// </summary>
        private void ShowTip(string s)
        {
            if (!_tip) return;
            bool show = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(show);
            if (show) SetText(_tip, s);
        }

        // Show the panel belonging to the active stage, collapse the rest.
        private void ShowModeUI(int m)
        {
            for (int i = 0; i < TabCount; i++)
            {
                // Null entries are skipped, and the `_tabCards.Count` check allows fewer tab cards
                // than TabCount.
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A normalized position of 1 is the top of a ScrollRect, so each newly shown pane
            // opens scrolled to its start.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        // Floating-card depth: a gradient, drop shadows and a bevel
        // highlight on the card edge.
        private void Depth(UnityEngine.UI.Image img, int kind)
        {
            // Kind picks the look: 0 gives gradient 0.1/0.45, shadows at -3 and -10 and an 80 %
            // bevel; 2 gives 0.30/0.30, one shadow at -2 and no bevel; any other value, such as
            // the 1 used by cards, gives 0.14/0.34, shadows at -3 and -7 and a full-white bevel.
            if (!img) return;
            TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicGradient g =
                Get<TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicGradient>(img.gameObject);
            // Gradient strengths are reassigned on every call, so calling again with a different
            // kind changes the gradient.
            g.topLight = kind == 2 ? 0.30f : (kind == 0 ? 0.1f : 0.14f);
            g.bottomDark = kind == 2 ? 0.30f : (kind == 0 ? 0.45f : 0.34f);
            // Shadows are added only when the image has none yet, so repeated calls don't stack
            // them; the shadow pair therefore keeps the kind from the first call.
            if (!img.GetComponent<Shadow>())
            {
                Shadow sh = img.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                sh.effectDistance = (kind == 2) ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
                if (kind != 2)
                {
                    Shadow sh2 = img.gameObject.AddComponent<Shadow>();
                    sh2.effectColor = Fade(CDrop, 0.45f);
                    sh2.effectDistance = (kind == 0)
                        ? new Vector2(0f, -10f)
                        : new Vector2(0f, -7f);
                }
            }
            if (kind == 2) return; // no bevel for this kind
            RectTransform br = UiRect("Bevel", img.rectTransform, true);
            Image bv = Get<Image>(br.gameObject);
            // Styling stops here when the bevel child already existed, so an existing bevel keeps
            // its first settings.
            if (!_fresh) return;
            Stretch(br, 0f, 0f, 0f, 0f);
            // The bevel is excluded from layout, so it overlays the card without taking a slot in
            // its layout group.
            Get<LayoutElement>(br.gameObject).ignoreLayout = true;
            bv.sprite = Bevel;
            bv.type = Image.Type.Sliced;
            // The bevel is sliced with the parent's multiplier, so its corners match only if the
            // caller set that multiplier before calling Depth.
            bv.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bv.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bv.raycastTarget = false;
            // As the first child, the bevel draws just above the card background and below all of
            // its content.
            br.SetSiblingIndex(0);
        }

        /// <summary>
        /// Makes a rounded card with a vertical layout, card-style depth and a rim stroke; `radius`
        /// sets both the corner scale (32 / radius, so 16 gives 2) and the stroke.
        /// </summary>
        private RectTransform Card(Transform parent, string objName, Color color,
            float radius, RectOffset pad, float spacing)
        {
            RectTransform card = UiRect(objName, parent, true);
            bool f = _fresh;
            Image image = Get<Image>(card.gameObject);
            if (f)
            {
                image.sprite = Round;
                image.type = Image.Type.Sliced;
                image.pixelsPerUnitMultiplier = 32f / radius;
                image.color = color;
                VerticalLayoutGroup v = VLayout(card, spacing, pad);
                v.childAlignment = TextAnchor.UpperLeft;
                Depth(image, 1);
            }
            // The stroke is applied on every call, while the fill, layout and depth are set only
            // when the card is new.
            StrokeChild(card, CRim, radius);
            return card;
        }

        // Flat result cards use the panel-card tint.
        private RectTransform InfoCard(Transform parent, string title)
        {
            // Info cards use a 12 px radius, and a heading is added only when a non-empty title is
            // given.
            RectTransform card = Card(parent, "Info Card", CPanelCard, 12f,
                new RectOffset(14, 14, 11, 14), 8f);
            if (!string.IsNullOrEmpty(title))
            {
                Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold,
                    TextAlignmentOptions.TopLeft, "Heading");
            }
            return card;
        }

        // Blocks use the info-card tint.
        private RectTransform InfoBlock(Transform parent, string objName)
        {
            // Blocks are slightly larger, at a 14 px radius with wider padding and spacing than
            // InfoCard.
            return Card(parent, objName, CInfoCard, 14f,
                new RectOffset(16, 16, 14, 16), 9f);
        }

        private void Section(Transform parent, string title)
        {
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Heading");
        }

        // One tappable topic card.
        private TabCard MakeTabCard(Transform parent, string title, string tag,
            string sub, UnityEngine.Events.UnityAction onClick)
        {
            RectTransform root = UiRect("Tab Card", parent, true);
            bool f = _fresh;
            Image bg = Get<Image>(root.gameObject);
            if (f)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / 14f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }
            RectTransform gr = UiRect("Glow", root, true);
            bool fg = _fresh;
            Image glow = Get<Image>(gr.gameObject);
            if (fg)
            {
                // The glow is inset 1 px on every side and kept out of the row layout, so it lies
                // behind the content.
                Stretch(gr, 1f, 1f, 1f, 1f);
                Get<LayoutElement>(gr.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                glow.raycastTarget = false;
            }
            Image stroke = StrokeChild(root, CRim, 14f);
            if (f)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(root.gameObject);
                h.padding = new RectOffset(14, 11, 11, 11);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            RectTransform col = VBox(root, 5f, "Text Column");
            // A flexible width of 1 lets the text column take all the space the chevron doesn't
            // use.
            if (_fresh) Flex(col.gameObject, 1f);
            RectTransform head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI t = Txt(head, title, 19f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Left, "Title");
            // The title doesn't wrap, so a long title stays on one line.
            if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform tagP = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            TextMeshProUGUI s = Txt(col, sub, 16f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, "Subtitle");
            TextMeshProUGUI chev = Txt(root, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement cv = Get<LayoutElement>(chev.gameObject);
                cv.minWidth = cv.preferredWidth = 16f;
                cv.flexibleWidth = 0f;
            }
            Button b = Get<Button>(root.gameObject);
            if (f)
            {
                b.targetGraphic = bg;
                ColorBlock abc = b.colors;
                // Button tints are multiplied by `colorMultiplier`, so the highlighted tint of
                // about 1.12 becomes about 1.57 and brightens the card, while the pressed tint of
                // 0.85 becomes about 1.19.
                abc.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                abc.pressedColor = new Color(0.85f, 0.85f, 0.90f);
                abc.colorMultiplier = 1.4f;
                abc.fadeDuration = 0.15f;
                b.colors = abc;
                // Navigation is turned off, so keyboard or gamepad input can't move focus between
                // cards.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every call, including calls that reuse an existing card.
            b.onClick.AddListener(onClick);
            Get<TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicCardFX>(root.gameObject);
            TabCard tc = new TabCard
            {
                bg = bg,
                stroke = stroke,
                glow = glow,
                tagBg = tagP.GetComponent<Image>(),
                title = t,
                tag = tagP.GetComponentInChildren<TextMeshProUGUI>(),
                sub = s,
                chevron = chev
            };
            // Every card starts in the off style; ShowModeUI switches on the one for the active
            // stage.
            SetTabOn(tc, false);
            return tc;
        }
        #endregion
    }
}
