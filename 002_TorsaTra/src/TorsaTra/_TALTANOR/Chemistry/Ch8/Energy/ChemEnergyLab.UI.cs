/*
 * Builds the Unity interface for a chemistry energy lab: the source section's controls and info
 * pane, a screen-space canvas with a left input card and a right info card, and an overlay holding
 * the title, result popup, action bar, tip card and hint. BuildUI makes the canvas and safe area,
 * then runs BuildOverlay, BuildInput (which hands its scroll content to BuildControls) and
 * BuildSide (which hands its scroll content to BuildInfo). Layout and styling are applied only
 * while _fresh is set; later passes just look the objects up again and refresh the references.
 * ShowResult and HideResult share the result box, its _resultT timer and the tip card. Showing a
 * result hides the tip, and hiding it brings the tip back with _tipText.
 */
namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    using System;

    using DG.Tweening;

    using TorsaTra._SSC.Chemistry.Ch3;
    using TorsaTra._SSC.Chemistry.Ch3.Radioactive;

    using TMPro;

    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.InputSystem.UI;
    using UnityEngine.UI;

    using Object = UnityEngine.Object;

    using Image  = UnityEngine.UI.Image;
    using Slider = UnityEngine.UI.Slider;
    public partial class ChemEnergyLab
    {
        // ================================================================
        // ==> Controls
        // ================================================================
        void BuildSrcControls(Transform content)
        {
            // Root column for the source controls, spaced 10 apart; at the end it is stored in
            // slot 0 of _ctrlRoots.
            var box = VBox(content, 10f, "Source Panel");
            // Two mode labels; picking one calls SetSrMode.
            _srModes = Modes(box,
                new[] { "বন্ধন শক্তি: ছিঁড়ে দেখুন", "আন্তঃআণবিক শক্তি" },
                SetSrMode);

            // The pill labels are the keys of SrBonds, in the same order, so pill position and
            // bond index line up.
            var keys = new string[SrBonds.Length];
            for (var i = 0; i < keys.Length; i++) keys[i] = SrBonds[i].key;
            // The container of the bond pills comes back through _srBondBox.
            _srBondPills = Choices(box, "বন্ধন বাছুন", keys, 18f, SrLoadBond, out _srBondBox);

            _srEnergyBox = VBox(box, 6f, "Energy Input");
            // The energy slider runs from 0 to 1000 and passes its value straight to SrSetEnergy.
            _srEgText = SliderRow(_srEnergyBox, "দেওয়া শক্তি", out _srEgSlider,
                0f, 1000f, CPink, v => SrSetEnergy(v));

            _srTempBox = VBox(box, 6f, "Temperature Input");
            // The raw 0 to 1000 slider value goes through SrMap before SrSetTemp, so slider
            // position and temperature are not the same number.
            _srTempText = SliderRow(_srTempBox, "তাপমাত্রা", out _srTempSlider,
                0f, 1000f, Hex("ff922b", 1f), v => SrSetTemp(SrMap(v)));

            _srAsk = MakeAsk(box, "Ask Card", 6, SrPick);

            NoteCard(box, out _srMsg);
            Pause(box);

            // Adds 50 to the current _srEg, so repeated presses build up: from 120, two presses
            // ask for 220.
            _srAdd = ActionButton("+৫০ kJ শক্তি দিন", () => SrSetEnergy(_srEg + 50f));
            // Reloads the current bond index _srBi.
            _srRejoin = ActionButton("আবার জোড়া লাগান", () => SrLoadBond(_srBi));
            // Jumps the temperature to the next melting or boiling threshold that SrNextTemp
            // finds.
            _srHeat = ActionButton("তাপ বাড়ান", () => SrSetTemp(SrNextTemp()));
            // The gas list and its counter are both cleared before the temperature drops to -273.
            _srCool = ActionButton("ঠান্ডা করুন", () => { _srGas.Clear(); _srGasCount = 0; SrSetTemp(-273f); });

            // Registered as control root 0 so it sits alongside the other sections' control roots.
            _ctrlRoots[0] = box.gameObject;
        }

        /// <summary>Next substance boundary (mp / bp) to walk the temperature up to.</summary>
        float SrNextTemp()
        {
            // 1500 is both the ceiling and the answer when no threshold lies above the current
            // temperature.
            var best = 1500f;
            foreach (var s in SrSubs)
            {
                // A threshold is mp or bp plus 5, and it counts only if it is more than 0.5 above
                // _srTemp. At _srTemp 0 with mp 0 and bp 100, the result is 5; at _srTemp 5 that
                // threshold is no longer ahead, so 105 wins.
                if (s.mp + 5f > _srTemp + 0.5f) best = Mathf.Min(best, s.mp + 5f);
                if (s.bp + 5f > _srTemp + 0.5f) best = Mathf.Min(best, s.bp + 5f);
            }
            return best;
        }

        // ================================================================
        // ==> Info
        // ================================================================
        void BuildSrcInfo(Transform content)
        {
            // Root column for the source info pane; at the end it is stored in slot 0 of _panes.
            var box = VBox(content, 12f, "Source Info");

            // The part tag comes from EnergyContent.PartTags index 0, which matches this section's
            // slot 0.
            InfoHeader(box, "৮.১.১ · রাসায়নিক শক্তির উৎস", EnergyContent.PartTags[0], "শক্তি লুকিয়ে আছে বন্ধনে আর অণুর টানে");

            var intro = InfoBlock(box, "Intro");
            // The intro text object is kept in _srBody so it can be changed later.
            _srBody = InfoText(intro,
                "<b>বন্ধন শক্তি:</b> একটি পরমাণু আরেকটির সাথে যে আকর্ষণে যুক্ত থাকে। NaCl-এ আয়নিক, CO<sub>2</sub>-তে সমযোজী, লোহায় ধাতব বন্ধন। বন্ধন ভাঙতে ঠিক ততটুকু শক্তি দিতে হয়, যতটুকু বন্ধন শক্তি।",
                18f, CInk, "Body");

            // Log block that holds one meter per bond.
            _srLogBox = Block(box, "Bond Log", "আপনার খাতা: কোন বন্ধনে কত লাগল (kJ/mol)");
            // Cleared first so a rebuild does not pile new meters on top of old ones; meter i
            // belongs to SrBonds[i].
            _srMeters.Clear();
            for (var i = 0; i < SrBonds.Length; i++) _srMeters.Add(MakeMeter(_srLogBox, SrBonds[i].key, CPink));
            // Called only after every meter exists, so the log display has all its targets.
            SrLogUI();

            _srTableBox = Block(box, "Order Table", "ক্রম মিলিয়ে দেখুন");
            // Header row; the returned row object is thrown away because only the data rows are
            // kept.
            GridRow(_srTableBox, new[] { "পদার্থ", "কণা", "গলনাঙ্ক", "স্ফুটনাঙ্ক", "অবস্থা" }, true, out _);
            // Cleared for the same reason as the meters; row i matches SrSubs[i].
            _srRows.Clear();
            foreach (var s in SrSubs)
            {
                // The particle column shows the molecule label when sp is set and a coloured ion
                // label when it is null. The last column starts empty and is left for later
                // updates through _srRows.
                GridRow(_srTableBox, new[] { s.name, s.sp != null ? "অণু" : "<color=#ffa94d>আয়ন</color>", Deg(s.mp), Deg(s.bp), "" }, false, out var row);
                _srRows.Add(row);
            }

            // The warning block is kept in _srWarnBox so it can be shown or hidden apart from the
            // rest.
            _srWarnBox = Block(box, "NaCl Note", "সতর্কতা");
            InfoText(_srWarnBox,
                "<b>NaCl অণু দিয়ে তৈরি নয়।</b> এটি Na<sup>+</sup> আর Cl<sup>−</sup> আয়নের জালক, আয়নগুলো <b>আয়নিক বন্ধনে</b> বাঁধা। এখানে শুধু <b>তুলনার জন্য</b> রাখা: আয়নিক বন্ধন যেকোনো আন্তঃআণবিক টানের চেয়ে অনেক শক্তিশালী, তাই গলাতে ৮০১°C লাগে।",
                16f, CInk, "Body");

            var next = Block(box, "Next Question", "পরের প্রশ্ন");
            InfoText(next, "এই লুকানো শক্তি বেরিয়ে এলে কী রূপ নেয়? আর শক্তি মাপি কোন এককে? \"রূপান্তর ও একক\" অংশে দেখুন।", 17f, CMuted, "Body");

            // Registered as info pane 0, matching control root 0.
            _panes[0] = box.gameObject;
        }

        // ================================================================
        // ==> UI
        // ================================================================

        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f);
        /// <summary>
        /// Each sprite is requested from PersistSprite by a fixed name with a texture factory;
        /// Round uses a 32 rounded texture with no stroke, and these three all feed the cards
        /// below.
        /// </summary>
        Sprite Bevel => PersistSprite("sprite_bevel", BevelTexture, 34f);
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0f);

        /// <summary>A rounded ring whose stroke scales with the multiple.</summary>
        Sprite StrokeSprite(float mult)
        {
            // The key comes from the multiple times 100, rounded: 1.5 gives "sprite_stroke_150".
            // Multiples closer than 0.005 get the same key.
            var key = "sprite_stroke_" + Mathf.RoundToInt(mult * 100f);
            // Stroke width is 1.5 times the multiple, capped at 12: a multiple of 2 gives 3, and a
            // multiple of 10 gives 12 rather than 15.
            return PersistSprite(key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }

        /// <summary>
        /// One icon sprite per id, painted by RadioactiveIcons in CInk at 96.
        /// </summary>
        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id,
            () => RadioactiveIcons.Paint(id, CInk, 96), 0f);

        void BuildUI()
        {
            // The root rect carries the canvas. Later steps read _fresh directly, and that is the
            // same flag copied into fresh here.
            var sim = UiRect(UiName, transform, true);
            var fresh = _fresh;
            _uiRoot = sim;

            var canvas = Get<Canvas>(sim.gameObject);
            var scaler = Get<CanvasScaler>(sim.gameObject);
            // The return value is dropped; the call is made only for what Get does to the root
            // object.
            Get<GraphicRaycaster>(sim.gameObject);

            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Scales against a 1920 by 1080 reference, and a match of 0.5 gives width and
                // height equal weight.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }

            // The Safe Area is inset so the panels never reach the screen edge.
            var safe = UiRect("Safe Area", sim, true);
            // Insets the safe area from the screen edges by the side, bottom and top panel
            // margins.
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);

            _mid = UiRect("Model Area", safe, true);
            // The model area is pushed in by each side panel's width plus the gap, so it sits in
            // the free space between the two cards.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            // The overlay goes first because it creates _actionBar, and ActionButton puts its
            // pills there.
            BuildOverlay();
            BuildInput(safe);
            BuildSide(safe);
        }

        /// <summary>Left card: the controls, in a scroll.</summary>
        void BuildInput(RectTransform safe)
        {
            var panel = UiRect("Input Panel", safe, true);
            var img = Get<Image>(panel.gameObject);
            if (_fresh)
            {
                // Pinned to the left edge and stretched to full height, with the pivot on the left
                // so sizeDelta.x is exactly leftPanelWidth.
                panel.anchorMin = new Vector2(0f, 0f);
                panel.anchorMax = new Vector2(0f, 1f);
                panel.pivot = new Vector2(0f, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }

            // PlacePanel gets 60 here and -50 for the right card, so the two cards get different
            // offsets.
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            // The scroll's content rect takes the badge, the divider and then the controls.
            var content = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            var badge = UiRect("Badge", content, true);
            var badgeImg = Get<Image>(badge.gameObject);
            if (_fresh)
            {
                badgeImg.sprite = Round;
                badgeImg.type = Image.Type.Sliced;
                badgeImg.pixelsPerUnitMultiplier = 3.2f;
                badgeImg.color = new Color(1f, 1f, 1f, 0.06f);
                badgeImg.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(badge.gameObject);
                h.padding = new RectOffset(12, 12, 6, 6);
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            // The badge text starts empty and is filled in later through _badge.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Text");

            Rule(content, new Color(1f, 1f, 1f, 0.10f), 1f);

            // Controls go in after the badge and the divider, so they appear below them in the
            // scroll.
            BuildControls(content);
        }

        /// <summary>Right card: the information, in a scroll.</summary>
        void BuildSide(RectTransform safe)
        {
            var panel = UiRect("Information Panel", safe, true);
            var img = Get<Image>(panel.gameObject);
            if (_fresh)
            {
                // Mirrors the input card: pinned to the right edge, with the pivot on the right.
                panel.anchorMin = new Vector2(1f, 0f);
                panel.anchorMax = new Vector2(1f, 1f);
                panel.pivot = new Vector2(1f, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }

            Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            var info = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            // BuildInfo fills the scroll content with the info panes.
            BuildInfo(info);
        }

        /// <summary>Overlay: title, the transient action banner, the long result, a toast.</summary>
        void BuildOverlay()
        {
            _titleBlock = UiRect("Title Block", _mid, true);
            if (_fresh)
            {
                // Spans the top of the model area; sizeDelta -40 trims 20 from each side, and the
                // fitter sets the height.
                _titleBlock.anchorMin = new Vector2(0f, 1f);
                _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                var v = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                v.spacing = 2f;
                v.childAlignment = TextAnchor.UpperCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold,
                TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold,
                TextAlignmentOptions.Top, "Result");
            if (_fresh) _resultLine.lineSpacing = 10f;
            // The result line starts hidden until something sets it.
            _resultLine.gameObject.SetActive(false);

            // Transient action banner, hanging from the top centre of the playground.
            var flash = UiRect("Flash", _mid, true);
            var fi = Get<Image>(flash.gameObject);
            if (_fresh)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f);
                flash.pivot = new Vector2(0.5f, 1f);
                // Hangs 10 below the reserved top strip, so it clears the title.
                flash.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                fi.sprite = Round;
                fi.type = Image.Type.Sliced;
                fi.pixelsPerUnitMultiplier = 16f / 7f;
                fi.color = Hex("0a0b1c", 0.9f);
                fi.raycastTarget = false;
                var v = Get<VerticalLayoutGroup>(flash.gameObject);
                v.padding = new RectOffset(22, 22, 12, 14);
                v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = v.childForceExpandHeight = false;
                var fitter = Get<ContentSizeFitter>(flash.gameObject);
                fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            // With wrapping off, the preferred-size fitter makes the banner grow sideways with its
            // text.
            if (_fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            flash.gameObject.SetActive(false);

            // Longer result, shown after a completed step above the bottom edge.
            _resultBox = UiRect("Result Popup", _mid, true);
            _resultBg = Get<Image>(_resultBox.gameObject);
            _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            if (_fresh)
            {
                // Spans the middle 84% of the width and sits at CaptionY, which is the same height
                // as the tip card.
                _resultBox.anchorMin = new Vector2(0.08f, 0f);
                _resultBox.anchorMax = new Vector2(0.92f, 0f);
                _resultBox.pivot = new Vector2(0.5f, 0f);
                _resultBox.anchoredPosition = new Vector2(0f, CaptionY);
                _resultBox.sizeDelta = Vector2.zero;
                _resultBg.sprite = Round;
                _resultBg.type = Image.Type.Sliced;
                _resultBg.pixelsPerUnitMultiplier = 16f / 7f;
                _resultBg.color = Hex("0a0b1c", 0.92f);
                _resultBg.raycastTarget = false;
                // The popup does not block or take input, so clicks reach whatever lies beneath
                // it.
                _resultGroup.blocksRaycasts = false;
                _resultGroup.interactable = false;
                var v = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                v.padding = new RectOffset(22, 22, 14, 16);
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            // The stroke is kept so ShowResult can recolour it for each tone.
            _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
            LowerCaption(_resultBox);
            _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (_fresh) _result.lineSpacing = 12f;
            _resultBox.gameObject.SetActive(false);

            // Toolbar of action pills, centred along the bottom.
            _actionBar = UiRect("Action Bar", _mid, true);
            if (_fresh)
            {
                _actionBar.anchorMin = new Vector2(0.5f, 0f);
                _actionBar.anchorMax = new Vector2(0.5f, 0f);
                _actionBar.pivot = new Vector2(0.5f, 0f);
                // Sits 38 above the bottom edge and is 74 tall; the horizontal fitter sets its
                // width from the pills.
                _actionBar.anchoredPosition = new Vector2(0f, 38f);
                _actionBar.sizeDelta = new Vector2(0f, 74f);
                var img = Get<Image>(_actionBar.gameObject);
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 1.6f;
                img.color = CStage;
                img.raycastTarget = true;
                Depth(img, 0);
                Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                var h = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
                h.padding = new RectOffset(10, 10, 8, 8);
                h.spacing = 12f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            StrokeChild(_actionBar, CRim, 20f);

            // Per-step teaching card along the bottom.
            var tip = UiRect("Tip", _mid, true);
            var ti = Get<Image>(tip.gameObject);
            if (_fresh)
            {
                tip.anchorMin = new Vector2(0f, 0f);
                tip.anchorMax = new Vector2(1f, 0f);
                tip.pivot = new Vector2(0.5f, 0f);
                // Shares CaptionY with the result popup, which is why ShowResult hides the tip and
                // HideResult brings it back.
                tip.anchoredPosition = new Vector2(0f, CaptionY);
                tip.sizeDelta = new Vector2(-48f, 0f);
                ti.sprite = Round;
                ti.type = Image.Type.Sliced;
                ti.pixelsPerUnitMultiplier = 8f / 3f;
                ti.color = Hex("11162d", 0.94f);
                ti.raycastTarget = false;
                var v = Get<VerticalLayoutGroup>(tip.gameObject);
                v.padding = new RectOffset(16, 16, 10, 12);
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                // Depth 1 here, while the cards use 0.
                Depth(ti, 1);
            }
            StrokeChild(tip, CRim, 12f);
            LowerCaption(tip);
            _tip = Txt(tip, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (_fresh) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            // Bottom hint, centred along the bottom edge.
            var hint = UiRect("Hint", _mid, true);
            // The hint is a text component placed right on its rect instead of a child made by
            // Txt.
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (_fresh)
            {
                hint.anchorMin = new Vector2(0f, 0f);
                hint.anchorMax = new Vector2(1f, 0f);
                hint.pivot = new Vector2(0.5f, 0f);
                hint.anchoredPosition = new Vector2(0f, 14f);
                hint.sizeDelta = new Vector2(0f, 30f);
                // A font is set only when banglaFont is assigned; otherwise the component keeps
                // its default.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f;
                _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        /// <summary>The action banner stays muted: showing it only hides it.</summary>
        void ShowFlash(string title, string sub, float time)
        {
            HideFlash();
        }

        void HideFlash()
        {
            // Resets the banner timer; the banner rect is the parent of the text, so that parent
            // is what gets hidden.
            _flashT = 0f;
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Enlarged result card. Tone: 0 = guidance, 1 = achievement,
        /// 2 = reminder.
        /// </summary>
        void ShowResult(string s, int tone)
        {
            // Does nothing before the overlay exists. Empty or null text goes to HideResult
            // instead.
            if (!_resultBox) return;
            if (string.IsNullOrEmpty(s)) { HideResult(); return; }

            Color accent;
            // Tone 1 gives the good colour and tone 2 the bad colour. Any other value, including
            // 0, falls back to the accent colour and dark background.
            switch (tone)
            {
                case 1: accent = CGood; break;
                case 2: accent = CBad; break;
                default: accent = CAccent; break;
            }
            if (_resultStroke) _resultStroke.color = accent;
            if (_resultBg) _resultBg.color = tone == 1 ? Hex("10261b", 0.94f)
                                            : tone == 2 ? Hex("2a1418", 0.94f)
                                            : Hex("0a0b1c", 0.92f);

            SetText(_result, s);
            // Starts the countdown from resultSeconds on every call, so fresh text resets the
            // timer.
            _resultT = resultSeconds;

            // Checked before activation; otherwise the box would always look as if it were already
            // open.
            var freshOpen = !_resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);
            // The tip sits in the same spot, so it is hidden while a result is shown.
            if (_tip) _tip.transform.parent.gameObject.SetActive(false);

            // Outside play mode no tweens run, so scale and alpha are set to their final values at
            // once.
            if (!Application.isPlaying)
            {
                _resultBox.localScale = Vector3.one;
                if (_resultGroup) _resultGroup.alpha = 1f;
                return;
            }

            // A box that is already open only punches; a fresh one scales and fades in.
            _resultBox.DOKill();
            if (_resultGroup) _resultGroup.DOKill();
            if (!freshOpen)
            {
                _resultBox.localScale = Vector3.one;
                // An open box snaps back to scale 1 and punches by 6%, so repeated results bump it
                // without fading.
                _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
                if (_resultGroup) _resultGroup.alpha = 1f;
                return;
            }
            // A new box grows from 0.6 to 1 with an overshoot while fading in over 0.25 seconds.
            _resultBox.localScale = Vector3.one * 0.6f;
            _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
            if (_resultGroup)
            {
                _resultGroup.alpha = 0f;
                _resultGroup.DOFade(1f, 0.25f);
            }
        }

        void HideResult()
        {
            // The timer is cleared even when there is no box, so the countdown stops either way.
            _resultT = 0f;
            if (!_resultBox) return;
            _resultBox.DOKill();
            if (_resultGroup) _resultGroup.DOKill();

            // In edit mode, or when the box is already hidden, it is deactivated at once and the
            // tip comes back.
            if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
            {
                _resultBox.gameObject.SetActive(false);
                ShowTip(_tipText);
                return;
            }

            // The box is captured so the delayed callback can check that it still exists.
            var box = _resultBox;
            _resultBox.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
            if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
            // The 0.2-second delay matches the shrink and fade. SetTarget ties the call to the
            // box, so a DOKill from ShowResult inside that window cancels it and the box stays
            // open.
            DOVirtual.DelayedCall(0.2f, () =>
            {
                if (box) box.gameObject.SetActive(false);
                ShowTip(_tipText);
            }).SetTarget(box);
        }

        // ==> Action bar pills (self-sized, centred)

        Pill ActionButton(string text, UnityAction onClick)
        {
            // Each pill is parented to _actionBar, so the overlay must already exist.
            var p = MakePill(_actionBar, text, 1, onClick, 21f);
            SizeButton(p, -1f, 58f);
            SetPillOn(p, false);
            // Pills start hidden and unlit, so other code has to show the ones each mode needs.
            if (p.button) p.button.gameObject.SetActive(false);
            // Recorded in _actions, where every action pill can be reached later.
            _actions.Add(p);
            return p;
        }
    }
}
