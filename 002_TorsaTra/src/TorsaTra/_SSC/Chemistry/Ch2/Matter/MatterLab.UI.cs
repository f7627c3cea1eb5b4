/*
 * Builds and rebuilds the lab's screen-space canvas: a left input panel, a right information
 * panel, and an overlay in the model area between them that holds the headline, a timed flash
 * callout, a tip box and a hint line. Every builder follows one pattern. It fetches or creates a
 * node with UiRect or Get, copies _fresh into a local at once, and applies layout and styling only
 * when that flag is set, so an existing hierarchy keeps its edited values on a rebuild. Topics()
 * wires each of the five demonstrations to its build, reset, update and guide delegates.
 * ShowModeUI then switches the controls, pane and tab for the chosen index.
 */
using TMPro;

using UnityEngine;

using UnityEngine.Events;

using UnityEngine.SceneManagement;

using UnityEngine.UI;



namespace TorsaTra._SSC.Chemistry.Ch2.Matter {
    public partial class MatterLab : MonoBehaviour

    {

        /// <summary>
        /// Picks one hint by priority. The heat hint, keyed by "s_fire" plus _sbKind, comes first
        /// while heating is off and SubProgress is under 0.7. Next comes the pick hint, while a
        /// result is noted and "s_pick" is not yet in _gDone. Otherwise the question guide runs,
        /// and "none" is shown only when AskGuide returns false.
        /// </summary>
        void SublimeGuide()

        {

            // The heat hint is anchored to the parent rect of the fire control's track when both
            // exist; otherwise it gets a null anchor.
            if (!_sbOn && SubProgress < 0.7f) Hint("s_fire" + _sbKind, null, _sbFire != null && _sbFire.track ? _sbFire.track.transform.parent as RectTransform : null);

            else if (_sbNoted && !_gDone.Contains("s_pick")) Hint("s_pick", null, FlowOf(_sbPills));

            else if (!AskGuide(_sbAsk)) Hint("none");

        }



        /// <summary>
        /// Each call builds a new five-entry table. Each entry bundles one demonstration's
        /// delegates, its title getter, an extent vector and a mote colour, so adding a topic means
        /// adding one entry here. The diffusion entry takes its x extent from TubeHalf instead of a
        /// literal.
        /// </summary>
        Topic[] Topics() => new[]

        {

            new Topic { stage = BuildParticlesStage, controls = BuildParticlesControls, info = BuildParticlesInfo, reset = ResetParticles,

                update = UpdateParticles, badge = ParticlesBadge, title = () => _ptTitle, guide = ParticlesGuide, clear = ClearParticlesRefs,

                extent = new Vector2(3f, 3.1f), mote = Hex("a5d8ff") },

            new Topic { stage = BuildCottonStage, controls = BuildCottonControls, info = BuildCottonInfo, reset = ResetCotton,

                update = UpdateCotton, badge = CottonBadge, title = () => _ctTitle, guide = CottonGuide, clear = ClearCottonRefs,

                extent = new Vector2(3.9f, 2.1f), mote = Hex("c0eb75") },

            new Topic { stage = BuildSpreadStage, controls = BuildSpreadControls, info = BuildSpreadInfo, reset = ResetSpread,

                update = UpdateSpread, badge = SpreadBadge, title = () => _dfTitle, guide = SpreadGuide, clear = ClearSpreadRefs,

                extent = new Vector2(TubeHalf, 2.6f), mote = Hex("ffd43b") },

            new Topic { stage = BuildLatentStage, controls = BuildLatentControls, info = BuildLatentInfo, reset = ResetLatent,

                update = UpdateLatent, badge = LatentBadge, title = () => _lhTitle, guide = LatentGuide, clear = ClearLatentRefs,

                extent = new Vector2(3.8f, 3f), mote = Hex("ffc078") },

            new Topic { stage = BuildSublimeStage, controls = BuildSublimeControls, info = BuildSublimeInfo, reset = ResetSublime,

                update = UpdateSublime, badge = SublimeBadge, title = () => _sbTitle, guide = SublimeGuide, clear = ClearSublimeRefs,

                extent = new Vector2(2.6f, 3.1f), mote = Hex("e5dbff") },

        };



        // ------------------------------------------------------------------

        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32), 34f);

        /// <summary>
        /// Every sprite here goes through PersistSprite under a fixed string key with a texture
        /// factory, so the key rather than the call site decides sharing.
        /// </summary>
        Sprite Bevel => PersistSprite("sprite_bevel", BevelTexture, 34f);

        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture);

        /// <summary>
        /// Caches one stroke sprite per multiplier rounded to hundredths.
        /// </summary>
        Sprite StrokeSprite(float mult)

        {

            // For example, mult 1.5 gives key 150 and a stroke width of min(12, 2.25) = 2.25. Mult
            // 10 caps the width at 12. Multipliers that round to the same hundredth share one
            // sprite.
            int key = Mathf.RoundToInt(mult * 100f);

            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);

        }

        /// <summary>
        /// Icons come from the Ch3 painter, in ink colour at size 96, and are cached per id.
        /// </summary>
        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id, () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96));



        // ------------------------------------------------------------------

        void BuildUI()

        {

            // This is the canvas root under this component. fresh is copied before any other
            // UiRect call, because those calls are followed by their own reads of _fresh.
            RectTransform root = UiRect(UiName, transform);

            bool fresh = _fresh;

            _uiRoot = root;



            // Get is used for all three components, so they are ensured on every build, while
            // their settings below are written only on a fresh root.
            Canvas canvas = Get<Canvas>(root.gameObject);

            CanvasScaler scaler = Get<CanvasScaler>(root.gameObject);

            Get<GraphicRaycaster>(root.gameObject);

            if (fresh)

            {

                canvas.renderMode = RenderMode.ScreenSpaceOverlay;

                canvas.sortingOrder = canvasSortingOrder;

                // Scales against 1920x1080, and a match of 0.5 weights width and height equally
                // when the aspect ratio differs.
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;

                scaler.referenceResolution = new Vector2(1920, 1080);

                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;

                scaler.matchWidthOrHeight = 0.5f;

            }



            // Insets all content from the screen edges by the panel margins. This _fresh read
            // refers to the Safe Area node just fetched.
            RectTransform safe = UiRect("Safe Area", root);

            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);



            // model viewport - the reserved middle between the two panels

            _mid = UiRect("Model Area", safe);

            // Horizontal insets equal each panel's width plus the gap, so the model area never
            // sits under either panel.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);



            // BuildOverlay parents its nodes to _mid, so _mid must be assigned before this
            // sequence runs.
            BuildInput(safe);

            BuildOverlay();

            BuildSide(safe);

            BuildGuideTag();

        }



        /// <summary>
        /// Left panel: anchored to the left edge at full height with a fixed width. The panel,
        /// frame and scroll are built first, then a mode badge, a divider and the mode controls
        /// inside the scroll content.
        /// </summary>
        void BuildInput(RectTransform safe)

        {

            RectTransform panel = UiRect("Input Panel", safe);

            bool fresh = _fresh;

            Image image = Get<Image>(panel.gameObject);

            if (fresh)

            {

                panel.anchorMin = new Vector2(0f, 0f);

                panel.anchorMax = new Vector2(0f, 1f);

                panel.pivot = new Vector2(0f, 0.5f);

                panel.sizeDelta = new Vector2(leftPanelWidth, 0f);

                panel.anchoredPosition = Vector2.zero;

                // The 32 px round sprite is sliced. A multiplier of 2 gives the panel corners half
                // the size they would have at 1.
                image.sprite = Round;

                image.type = Image.Type.Sliced;

                image.pixelsPerUnitMultiplier = 2f;

                image.color = CStage;

                // Kind 0 is the panel look: the weakest top light, the deepest bottom shade and
                // the longest soft shadow.
                Depth(image, 0);

            }


            // Runs on every build, outside the fresh guard, and this panel passes 60 while the
            // right panel passes -50.
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.PlacePanel(panel, 60f);

            StrokeChild(panel, Fade(CRim, 1.5f));



            // The returned rect is the scroll content that every later element of the panel is
            // parented to. The scroll rect itself goes into _inputScroll.
            RectTransform content = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);



            // the mode badge

            RectTransform badge = UiRect("Badge", content);

            bool freshBadge = _fresh;

            Image badgeImage = Get<Image>(badge.gameObject);

            // Styled only when the badge node itself was fresh, independent of the panel's flag.
            if (freshBadge)

            {

                badgeImage.sprite = Round;

                badgeImage.type = Image.Type.Sliced;

                badgeImage.pixelsPerUnitMultiplier = 3.2f;

                badgeImage.color = new Color(1f, 1f, 1f, 0.06f);

                badgeImage.raycastTarget = false;

                HorizontalLayoutGroup bl = Get<HorizontalLayoutGroup>(badge.gameObject);

                bl.padding = new RectOffset(12, 12, 6, 6);

                bl.childAlignment = TextAnchor.MiddleLeft;

                bl.childControlWidth = bl.childControlHeight = true;

                bl.childForceExpandWidth = true;

                bl.childForceExpandHeight = false;

                Get<LayoutElement>(badge.gameObject).minHeight = 40f;

            }

            // The badge text starts empty and is filled elsewhere through _badge.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");



            Rule(content, new Color(1f, 1f, 1f, 0.10f), 1f);



            BuildControls(content);   // fills whichever control object the mode selects

        }



        /// <summary>
        /// Mirror of BuildInput at the right edge: pivot x = 1 keeps the panel flush to the right
        /// while its width comes from rightPanelWidth.
        /// </summary>
        void BuildSide(RectTransform safe)

        {

            RectTransform panel = UiRect("Information Panel", safe);

            bool fresh = _fresh;

            Image image = Get<Image>(panel.gameObject);

            if (fresh)

            {

                panel.anchorMin = new Vector2(1f, 0f);

                panel.anchorMax = new Vector2(1f, 1f);

                panel.pivot = new Vector2(1f, 0.5f);

                panel.sizeDelta = new Vector2(rightPanelWidth, 0f);

                panel.anchoredPosition = Vector2.zero;

                image.sprite = Round;

                image.type = Image.Type.Sliced;

                image.pixelsPerUnitMultiplier = 2f;

                image.color = CStage;

                Depth(image, 0);

            }


            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.PlacePanel(panel, -50f);

            StrokeChild(panel, Fade(CRim, 1.5f));



            // _sideScroll is the scroll that ShowModeUI later resets to the top.
            RectTransform content = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);



            BuildInfo(content);

        }



        /// <summary>
        /// Builds four overlay layers inside the model area: the title block at the top, the flash
        /// callout under it, the tip box near the bottom and the hint line at the very bottom.
        /// Every layer except the title line starts hidden.
        /// </summary>
        void BuildOverlay()

        {

            // headline

            _titleBlock = UiRect("Title Block", _mid);

            if (_fresh)

            {

                _titleBlock.anchorMin = new Vector2(0f, 1f);

                _titleBlock.anchorMax = new Vector2(1f, 1f);

                _titleBlock.pivot = new Vector2(0.5f, 1f);

                // sizeDelta.x = -40 with a stretched anchor leaves a 20 unit margin on each side.
                // The content size fitter then sets the height from the stacked lines.
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);

                _titleBlock.sizeDelta = new Vector2(-40f, 0f);

                VerticalLayoutGroup vb = Get<VerticalLayoutGroup>(_titleBlock.gameObject);

                vb.spacing = 2f;

                vb.childAlignment = TextAnchor.UpperCenter;

                vb.childControlWidth = vb.childControlHeight = true;

                vb.childForceExpandWidth = true;

                vb.childForceExpandHeight = false;

                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            }

            _titleLine = Txt(_titleBlock, "", 34f, Hex("ffd6e2"), FontStyles.Bold, TextAlignmentOptions.Top, "Title");

            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");

            _tagLine = Txt(_titleBlock, "", 20f, Hex("8ce99a"), FontStyles.Bold, TextAlignmentOptions.Top, "Tag");

            // Line spacing is set only on a fresh title block, so edited spacing survives a
            // rebuild.
            if (_fresh) _resultLine.lineSpacing = _tagLine.lineSpacing = 10f;

            // The result and tag lines are hidden here on every build, whether or not the block
            // was fresh.
            _resultLine.gameObject.SetActive(false);

            _tagLine.gameObject.SetActive(false);



            // one-line narration - a demonstration callout, not a second headline

            RectTransform flash = UiRect("Flash", _mid);

            bool freshFlash = _fresh;

            Image flashImage = Get<Image>(flash.gameObject);

            if (freshFlash)

            {

                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f);

                flash.pivot = new Vector2(0.5f, 1f);

                // Sits 10 units below the reserved top band, so the callout never overlaps the
                // headline area.
                flash.anchoredPosition = new Vector2(0f, -topReserve - 10f);

                flashImage.sprite = Round;

                flashImage.type = Image.Type.Sliced;

                // 32 / 14 gives corners matching a 14 unit radius, the same radius passed to
                // StrokeChild below.
                flashImage.pixelsPerUnitMultiplier = 32f / 14f;

                flashImage.color = Hex("0a0e1e", 0.9f);

                flashImage.raycastTarget = false;

                VerticalLayoutGroup vf = Get<VerticalLayoutGroup>(flash.gameObject);

                vf.padding = new RectOffset(22, 22, 12, 14);

                vf.childAlignment = TextAnchor.MiddleCenter;

                vf.childControlWidth = vf.childControlHeight = true;

                vf.childForceExpandWidth = vf.childForceExpandHeight = false;

                // Both axes fit the preferred size, so the box shrinks and grows around its text.
                // With no wrapping, long text widens the box.
                ContentSizeFitter ff = Get<ContentSizeFitter>(flash.gameObject);

                ff.horizontalFit = ff.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            }

            StrokeChild(flash, CAccent, 14f);

            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");

            if (freshFlash) _flash.textWrappingMode = TextWrappingModes.NoWrap;

            // The callout is hidden until ShowFlash activates it.
            flash.gameObject.SetActive(false);



            // the beats-and-tips stack

            RectTransform tip = UiRect("Tip", _mid);

            bool freshTip = _fresh;

            Image tipImage = Get<Image>(tip.gameObject);

            if (freshTip)

            {

                tip.anchorMin = new Vector2(0f, 0f);

                tip.anchorMax = new Vector2(1f, 0f);

                tip.pivot = new Vector2(0.5f, 0f);

                tip.anchoredPosition = new Vector2(0f, 48f);

                // Stretched across the bottom with a 24 unit margin on each side, 48 units above
                // the hint line's zone. Its height comes from the fitter.
                tip.sizeDelta = new Vector2(-48f, 0f);

                tipImage.sprite = Round;

                tipImage.type = Image.Type.Sliced;

                tipImage.pixelsPerUnitMultiplier = 32f / 12f;

                tipImage.color = Hex("0d1b3e", 0.72f);

                tipImage.raycastTarget = false;

                VerticalLayoutGroup vt = Get<VerticalLayoutGroup>(tip.gameObject);

                vt.padding = new RectOffset(16, 16, 10, 12);

                vt.childControlWidth = vt.childControlHeight = true;

                vt.childForceExpandWidth = true;

                vt.childForceExpandHeight = false;

                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            }

            StrokeChild(tip, Hex("4dabf7", 0.45f), 12f);

            _tip = Txt(tip, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");

            if (freshTip) _tip.lineSpacing = 14f;

            tip.gameObject.SetActive(false);



            // the single hint line

            RectTransform hintRt = UiRect("Hint", _mid);

            bool freshHint = _fresh;

            // The hint is a bare text component without a background, and it ignores raycasts so
            // it never blocks clicks on the model.
            _hint = Get<TextMeshProUGUI>(hintRt.gameObject);

            if (freshHint)

            {

                hintRt.anchorMin = new Vector2(0f, 0f);

                hintRt.anchorMax = new Vector2(1f, 0f);

                hintRt.pivot = new Vector2(0.5f, 0f);

                hintRt.anchoredPosition = new Vector2(0f, 14f);

                hintRt.sizeDelta = new Vector2(0f, 30f);

                // The Bangla font is applied only when it is assigned; otherwise the component
                // keeps its current font.
                if (banglaFont != null) _hint.font = banglaFont;

                _hint.fontSize = 17f;

                _hint.color = Fade(CStageInk, 0.6f);

                _hint.alignment = TextAlignmentOptions.Center;

                _hint.raycastTarget = false;

            }

        }



        /// <summary>
        /// Shows the callout with the title in bold pink, plus an optional subtitle on a second
        /// line at 80% size. _flashT stores the given time for whatever reads it later.
        /// </summary>
        void ShowFlash(string title, string sub, float time)

        {

            // Before BuildOverlay has run there is no flash text, so the call does nothing.
            if (_flash == null) return;

            string emph = "<b><color=#F8A5C8>" + title + "</color></b>" + (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");

            SetText(_flash, emph);

            // The callout box is the text's parent, so activating the parent shows the background
            // and stroke together with the text.
            _flash.transform.parent.gameObject.SetActive(true);

            _flashT = time;

        }

        void HideFlash()

        {

            // _flashT is cleared even when the flash text is missing.
            _flashT = 0f;

            if (_flash != null) _flash.transform.parent.gameObject.SetActive(false);

        }



        /// <summary>
        /// A null or empty string hides the tip box and leaves its old text in place. Any other
        /// string shows the box with that text.
        /// </summary>
        void ShowTip(string s)

        {

            if (_tip == null) return;

            bool hasTip = !string.IsNullOrEmpty(s);

            _tip.transform.parent.gameObject.SetActive(hasTip);

            if (hasTip) SetText(_tip, s);

        }



        /// <summary>Mode select: only the active mode's controls, pane and tab are shown as on.</summary>

        void ShowModeUI(int m)

        {

            // Tab index i controls slot i of each list. An m outside 0..TabCount-1 turns every
            // slot off. Missing roots or panes are skipped, and tab cards exist only up to
            // _tabCards.Count.
            for (int i = 0; i < TabCount; i++)

            {

                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);

                if (_panes[i]) _panes[i].SetActive(i == m);

                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);

            }

            // 1 is the top of a vertical scroll, so every mode switch opens the information pane
            // at its start.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;

        }



        // =====================================================================

        //  UI helpers - panels, cards and tabs shared by the whole lab.

        // =====================================================================

        void Depth(Image img, int kind)

        {

            if (img == null) return;

            TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicGradient grad = Get<TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicGradient>(img.gameObject);

            grad.topLight = kind == 2 ? 0.30f : (kind == 0 ? 0.10f : 0.14f);

            grad.bottomDark = kind == 2 ? 0.30f : (kind == 0 ? 0.45f : 0.34f);

            // Shadows are added only when the image has no Shadow yet, so repeated calls do not
            // stack them. Kind 2 gets a crisp shadow at -2; kinds 0 and 1 get one at -3 plus a
            // soft shadow at -10 or -7.
            if (img.GetComponent<Shadow>() == null)

            {

                Shadow crisp = img.gameObject.AddComponent<Shadow>();

                crisp.effectColor = CDrop;

                crisp.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);

                if (kind != 2)

                {

                    Shadow soft = img.gameObject.AddComponent<Shadow>();

                    soft.effectColor = Fade(CDrop, 0.45f);

                    soft.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);

                }

            }

            if (kind == 2) return;

            // The bevel node is fetched even on a rebuild, but it is styled only when that node
            // itself was fresh.
            RectTransform b = UiRect("Bevel", img.rectTransform);

            Image bi = Get<Image>(b.gameObject);

            if (!_fresh) return;

            Stretch(b, 0f, 0f, 0f, 0f);

            Get<LayoutElement>(b.gameObject).ignoreLayout = true;

            bi.sprite = Bevel;

            bi.type = Image.Type.Sliced;

            // It copies the parent's multiplier so the bevel's sliced corners line up with the
            // parent's rounded corners.
            bi.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;

            bi.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;

            bi.raycastTarget = false;

            // Index 0 makes the bevel draw before the other children, so it shades the card
            // without covering its content. ignoreLayout keeps it out of the layout group.
            b.SetSiblingIndex(0);

        }



        /// <summary>
        /// Makes a rounded card with a vertical layout. The radius sets both the corner multiplier
        /// (radius 12 gives 32 / 12 ≈ 2.67) and the stroke radius, and the stroke is re-applied on
        /// every call.
        /// </summary>
        RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)

        {

            RectTransform rt = UiRect(objName, parent);

            bool fresh = _fresh;

            Image image = Get<Image>(rt.gameObject);

            if (fresh)

            {

                image.sprite = Round;

                image.type = Image.Type.Sliced;

                image.pixelsPerUnitMultiplier = 32f / radius;

                image.color = color;

                VerticalLayoutGroup vl = VLayout(rt, spacing, pad);

                vl.childAlignment = TextAnchor.UpperLeft;

                Depth(image, 1);

            }

            StrokeChild(rt, CRim, radius);

            return rt;

        }



        RectTransform InfoCard(Transform parent, string title)

        {

            RectTransform c = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);

            // A null or empty title gives a card with no heading row.
            if (!string.IsNullOrEmpty(title)) Txt(c, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");

            return c;

        }



        // The value panels a student reads a number from - brighter and with

        // more padding than the heading cards.

        RectTransform InfoBlock(Transform parent, string objName)

        {

            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);

        }



        void Section(Transform parent, string title)

        {

            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");

        }



        /// <summary>
        /// Builds one tab as a button row: a background, a glow layer, a stroke, a flexible text
        /// column with title, tag pill and subtitle, and a fixed 16 unit chevron. It returns the
        /// parts in a TabCard so SetTabOn can restyle them.
        /// </summary>
        TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)

        {

            RectTransform rt = UiRect("Tab Card", parent);

            bool fresh = _fresh;

            Image bg = Get<Image>(rt.gameObject);

            if (fresh)

            {

                bg.sprite = Round;

                bg.type = Image.Type.Sliced;

                bg.pixelsPerUnitMultiplier = 32f / 14f;

                bg.color = CardIdle;

                Depth(bg, 1);

            }



            RectTransform glowRt = UiRect("Glow", rt);

            bool freshGlow = _fresh;

            Image glow = Get<Image>(glowRt.gameObject);

            if (freshGlow)

            {

                // A 1 unit inset on every side keeps the glow inside the card's edge. ignoreLayout
                // keeps it out of the horizontal layout.
                Stretch(glowRt, 1f, 1f, 1f, 1f);

                Get<LayoutElement>(glowRt.gameObject).ignoreLayout = true;

                glow.sprite = CardGlow;

                glow.type = Image.Type.Simple;

                glow.color = CAccent;

                glow.raycastTarget = false;

            }

            Image stroke = StrokeChild(rt, CRim, 14f);



            // This uses the card's own fresh flag captured earlier, since the glow and stroke
            // calls come between.
            if (fresh)

            {

                HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(rt.gameObject);

                hl.padding = new RectOffset(14, 12, 11, 12);

                hl.spacing = 10f;

                hl.childAlignment = TextAnchor.MiddleLeft;

                hl.childControlWidth = hl.childControlHeight = true;

                hl.childForceExpandWidth = hl.childForceExpandHeight = false;

            }



            RectTransform text = VBox(rt, 5f, "Text Column");

            // The text column takes the flexible width, which pushes the chevron to the right
            // edge.
            if (_fresh) Flex(text.gameObject, 1f);



            RectTransform head = HBox(text, 8f, TextAnchor.MiddleLeft, "Head");

            TextMeshProUGUI titleText = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");

            if (_fresh) titleText.textWrappingMode = TextWrappingModes.NoWrap;



            RectTransform pill = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));

            TextMeshProUGUI subText = Txt(text, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");



            TextMeshProUGUI chevron = Txt(rt, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");

            if (_fresh)

            {

                chevron.textWrappingMode = TextWrappingModes.NoWrap;

                LayoutElement ch = Get<LayoutElement>(chevron.gameObject);

                ch.minWidth = ch.preferredWidth = 16f;

                ch.flexibleWidth = 0f;

            }



            Button b = Get<Button>(rt.gameObject);

            if (fresh)

            {

                // The tint targets only the background. The colour multiplier of 1.4 scales the
                // block's tints when they are applied.
                b.targetGraphic = bg;

                ColorBlock cb = b.colors;

                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);

                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);

                cb.colorMultiplier = 1.4f;

                cb.fadeDuration = 0.15f;

                b.colors = cb;

                // With navigation off, keyboard or gamepad focus never moves between tabs.
                b.navigation = new Navigation { mode = Navigation.Mode.None };

            }

            // The listener is added on every build, unlike the fresh-guarded styling above.
            b.onClick.AddListener(onClick);

            Get<TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicCardFX>(rt.gameObject);



            TabCard card = new TabCard { bg = bg, stroke = stroke, glow = glow, tagBg = pill.GetComponent<Image>(),

                title = titleText, tag = pill.GetComponentInChildren<TextMeshProUGUI>(), sub = subText, chevron = chevron };

            // Every card starts in the off state, and ShowModeUI later turns on the active one.
            SetTabOn(card, false);

            return card;

        }

    }

}
