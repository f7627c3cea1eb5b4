/*
 * Builds the polymer tab, the per-tab topic table, shared cached sprites and the canvas layout for
 * FossilLab. The polymer demo is a three-phase state machine in _pmPhase (0 idle, 1 forming, 2
 * formed). PolymerGo moves it from 0 to 1 only when PmOk holds, and UpdatePolymer advances it to 2
 * after three seconds while animating monomers into a zigzag chain. PolymerUI, PolymerBadge and
 * PolymerGuide all read the chosen monomer FossilContent.Monomers[_pmSel] and the phase to refresh
 * labels, the badge and hints. BuildUI creates the overlay canvas, a safe area, a central model
 * area between the left input panel and right information panel, and the floating title, flash,
 * tip and hint elements; most layout values are written only while _fresh is true, otherwise
 * existing component settings are kept.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab : MonoBehaviour
    {
        // ---------- tab: Polymer ----------
        void BuildPolymerInfo(Transform content)
        {
            var blk = VBox(content, 12f, "Polymer Info");
            // The header uses PartTags[5], matching the polymer entry's position as the sixth
            // element (index 5) of the Topics array.
            InfoHeader(blk, "পলিমারকরণ", FossilContent.PartTags[5], "ছোট অণু জুড়ে বিশাল শিকল");
            var intro = InfoBlock(blk, "Intro");
            InfoText(intro, "যে বিক্রিয়ায় অনেকগুলো ছোট অণু পরস্পর যুক্ত হয়ে বৃহৎ অণু গঠন করে তাকে <b>পলিমারকরণ</b> বলে। ছোট অণুগুলো <b>মনোমার</b>, বৃহৎ অণু <b>পলিমার</b>। মনোমার সরাসরি যুক্ত হলে <b>সংযোজন পলিমার</b> (পলিথিন, পিভিসি); পানির মতো ছোট অণু বের হয়ে যুক্ত হলে <b>ঘনীভবন পলিমার</b> (নাইলন ৬:৬)।", 18f, CInk, "Body");
            Table(blk, "Polymer Table", "টেবিল ১১.০৩: পলিমার, ধর্ম ও ব্যবহার", FossilContent.PHead, FossilContent.PRows, 1.1f);
            PointCards(blk, FossilContent.PPoints);
            ExampleCards(blk, FossilContent.PExamples);
            // Registering the block under _panes[Part] lets ShowModeUI show or hide this info pane
            // together with its tab.
            _panes[Part] = blk.gameObject;
        }

        void ResetPolymer()
        {
            AskReset(_pmAsk);
            // Restores the first monomer, 1 atm and 25°C; the sliders are updated with
            // SetValueWithoutNotify so their change callbacks do not fire during the reset.
            _pmSel = 0; _pmP = 1f; _pmTemp = 25f;
            if (_pmPS) _pmPS.SetValueWithoutNotify(_pmP);
            if (_pmTS) _pmTS.SetValueWithoutNotify(_pmTemp);
            // PmBuild runs before PolymerRestart so the phase and UI refresh operate on the
            // rebuilt scene objects.
            PmBuild();
            PolymerRestart();
        }

        void PolymerRestart()
        {
            // Dropping back to phase 0 with zero elapsed time makes UpdatePolymer place every
            // monomer at its home position with full jiggle.
            _pmPhase = 0; _pmT = 0f;
            Note(_pmMsg, "", 0);
            PolymerUI();
        }

        void PolymerGo()
        {
            // Only an idle demo can start; repeated presses during forming or after completion are
            // ignored.
            if (_pmPhase != 0) return;
            // The "p_go" step is recorded before the condition check, so a failed attempt still
            // counts as pressing the button.
            Done("p_go");
            var m = FossilContent.Monomers[_pmSel];
            // When PmOk is false the phase stays 0 and a warning note quotes the monomer's
            // required condition, so the user can adjust the sliders and press again.
            if (!PmOk) { Note(_pmMsg, "<b>বিক্রিয়া হচ্ছে না।</b> " + m.name + " পলিমারকরণের শর্ত: " + m.cond + "। চাপ ও তাপমাত্রা ঠিক করুন।", 2); return; }
            _pmPhase = 1; _pmT = 0f;
            PolymerUI();
        }

        void PolymerUI()
        {
            var m = FossilContent.Monomers[_pmSel];
            // Highlights only the pill whose index equals _pmSel, keeping the picker in step with
            // the selected monomer.
            if (_pmPick != null) for (int i = 0; i < _pmPick.Count; i++) SetPillOn(_pmPick[i], i == _pmSel);
            SetText(_pmPT, FossilContent.Bn(Mathf.RoundToInt(_pmP)) + " atm");
            SetText(_pmTT, FossilContent.Bn(Mathf.RoundToInt(_pmTemp)) + "°C");
            // The start pill is disabled whenever the phase is not 0, mirroring the early return
            // in PolymerGo.
            SetPillDisabled(_pmGo, _pmPhase != 0);
            // The gauge text turns the good colour only when the current pressure and temperature
            // satisfy PmOk.
            SetLabel(_pmGauge, FossilContent.Bn(Mathf.RoundToInt(_pmP)) + " atm · " + FossilContent.Bn(Mathf.RoundToInt(_pmTemp)) + "°C", PmOk ? CGood : Hex("ffd8a8"));
            // Polymer name, formula, properties and uses are appended only in phase 2, so before
            // completion the readout shows just the monomer and its condition.
            SetText(_pmRead, "মনোমার: <b>" + m.name + "</b> " + m.f + "<br>শর্ত: " + m.cond + (_pmPhase == 2 ? "<br>পলিমার: <b>" + m.polymer + "</b> " + m.polyF + "<br>ধর্ম: " + m.prop + "<br>ব্যবহার: " + m.use : ""));
            SetLabel(_pmTitle, _pmPhase == 2 ? m.polymer + " " + m.polyF : "n " + m.f + " → ?", CLabel);
            // Exactly three product objects are checked, and only the one at the selected index is
            // shown, and only once the polymer is formed.
            for (int i = 0; i < 3; i++) if (_pmGoods[i]) _pmGoods[i].gameObject.SetActive(_pmPhase == 2 && i == _pmSel);
            ShowTip(_pmPhase == 0 ? "চাপ ও তাপমাত্রা ঠিক মানে আনুন, তারপর পলিমারকরণ শুরু করুন।" : _pmPhase == 1 ? "দ্বিবন্ধন খুলে মনোমারগুলো একে অপরের সাথে জুড়ছে…" : "হাজার হাজার মনোমার জুড়ে একটি পলিমার অণু।");
            UpdateBadge();
        }

        void UpdatePolymer(float dt, float raw)
        {
            // Time.time drives the jiggle waves so they keep moving even when dt is zero.
            float t = Time.time;
            if (_pmPhase == 1 && dt > 0f)
            {
                _pmT += dt;
                // Forming lasts three seconds of accumulated dt; on crossing that the phase
                // becomes 2 and the note, flash banner and celebration fire once, since phase 1 is
                // no longer true on later frames.
                if (_pmT >= 3f)
                {
                    _pmPhase = 2;
                    var m = FossilContent.Monomers[_pmSel];
                    Note(_pmMsg, "<b>" + m.polymer + " তৈরি!</b> " + m.cond + " অবস্থায় " + m.name + " অণুগুলো দ্বিবন্ধন খুলে লম্বা শিকল গঠন করেছে। এটি সংযোজন পলিমারকরণ।", 1);
                    ShowFlash(m.polymer, "সংযোজন পলিমার", 2.4f);
                    Celebrate(new Vector3(-0.4f, 0f, 0f));
                    PolymerUI();
                }
            }
            // form runs 0 to 1: 0 when idle, 1 when done, and during forming a smoothstep of
            // elapsed/3, e.g. _pmT = 1.5 gives 0.5.
            float form = _pmPhase == 0 ? 0f : _pmPhase == 2 ? 1f : Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_pmT / 3f));
            // When conditions are not met the jiggle amplitude is scaled to 40 percent, so
            // monomers visibly calm down.
            float cd = PmOk ? 1f : 0.4f;
            for (int i = 0; i < _pmMono.Count; i++)
            {
                Transform mo = _pmMono[i];
                if (!mo) continue;
                // Target chain slots step 0.62 in x from -2.9 and alternate ±0.18 in y around
                // 0.05; i = 0 sits at (-2.9, 0.23), i = 1 at (-2.28, -0.13), giving a zigzag.
                Vector3 chain = new Vector3(-2.9f + i * 0.62f, 0.05f + (i % 2 == 0 ? 0.18f : -0.18f), 0f);
                // Each monomer gets its own frequency and phase from its index; multiplying by (1
                // - form) fades the jiggle to zero as the chain completes.
                Vector3 jiggle = new Vector3(Wave(t, 3f + i, 0.06f * cd, i), Wave(t, 2.5f + i, 0.06f * cd, i * 2f), 0f) * (1f - form);
                mo.localPosition = Vector3.Lerp(_pmHome[i], chain, form) + jiggle;
                // Rotation blends from a scattered i*37 degrees toward an alternating ±20 degree
                // tilt that follows the zigzag.
                mo.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(i * 37f, i % 2 == 0 ? -20f : 20f, form));
            }
            for (int i = 0; i < _pmLinks.Count; i++)
            {
                Transform lk = _pmLinks[i];
                if (!lk) continue;
                // Bonds appear one after another as form passes 0.6 + 0.03*i (link 0 at 0.6, link
                // 5 at 0.75), and a link needs a following monomer to connect to.
                bool on = form > 0.6f + i * 0.03f && i + 1 < _pmMono.Count;
                lk.gameObject.SetActive(on);
                if (on)
                {
                    var a = _pmMono[i].localPosition; var b = _pmMono[i + 1].localPosition;
                    lk.localPosition = (a + b) * 0.5f;
                    // Each bond sits midway between neighbours and stretches with their distance:
                    // for slots 0 and 1 the distance is about 0.717, giving a y scale of about
                    // 0.32.
                    lk.localScale = new Vector3(0.08f, (b - a).magnitude * 0.45f, 0.08f);
                    // FromToRotation turns the bond's local up axis onto the direction from one
                    // monomer to the next.
                    lk.localRotation = Quaternion.FromToRotation(Vector3.up, (b - a).normalized);
                }
            }
        }

        string PolymerBadge()
        {
            // Shows the monomer name plus the polymer name once formed, otherwise whether the
            // current pressure and temperature meet the condition.
            return FossilContent.Monomers[_pmSel].name + (_pmPhase == 2 ? " · " + FossilContent.Monomers[_pmSel].polymer : PmOk ? " · শর্ত ঠিক" : " · শর্ত মেলেনি");
        }

        void PolymerGuide()
        {
            // Hints are chosen by priority: unmet conditions first, pointing at both sliders (null
            // when a slider is missing), with a second variant once "p_cond" has already been
            // recorded in _gDone.
            if (_pmPhase == 0 && !PmOk) { Hint(_gDone.Contains("p_cond") ? "p_cond2" : "p_cond", null, _pmPS ? (RectTransform)_pmPS.transform : null, _pmTS ? (RectTransform)_pmTS.transform : null); return; }
            if (_pmPhase == 0) { Hint("p_go*", new[] { _pmGo }); return; }
            // After completion the user is first steered to the monomer picker until "p_pick" is
            // recorded, then to the question block.
            if (_pmPhase == 2 && !_gDone.Contains("p_pick")) { Hint("p_pick", null, FlowOf(_pmPick)); return; }
            if (_pmPhase == 2 && !AskGuide(_pmAsk)) { Hint("none"); return; }
            Hint("none");
        }

        // ---------- topics ----------
        Topic[] Topics()
        {
            // Each entry binds one tab's build, reset, per-frame update, badge, title, guide and
            // cleanup callbacks plus stage framing values; the array order defines the tab index.
            return new[]
            {
                new Topic { stage = BuildFormationStage, controls = BuildFormationControls, info = BuildFormationInfo, reset = ResetFormation, update = UpdateFormation, badge = FormationBadge, title = () => _ffTitle, guide = FormationGuide, clear = ClearFormationRefs, extent = new Vector2(3.4f, 2.2f), tilt = 1.3f, mote = Hex("ffd8a8") },
                new Topic { stage = BuildDistillStage, controls = BuildDistillControls, info = BuildDistillInfo, reset = ResetDistill, update = UpdateDistill, badge = DistillBadge, title = () => _fdTitle, guide = DistillGuide, clear = ClearDistillRefs, extent = new Vector2(3.6f, 2.4f), tilt = 1.3f, mote = Hex("ffc078") },
                new Topic { stage = BuildHydrocarbonStage, controls = BuildHydrocarbonControls, info = BuildHydrocarbonInfo, reset = ResetHydrocarbon, update = UpdateHydrocarbon, badge = HydrocarbonBadge, title = () => _hcTitle, guide = HydrocarbonGuide, clear = ClearHydrocarbonRefs, extent = new Vector2(3.6f, 2.2f), tilt = 1.3f, mote = Hex("a5d8ff") },
                new Topic { stage = BuildUnsatStage, controls = BuildUnsatControls, info = BuildUnsatInfo, reset = ResetUnsat, update = UpdateUnsat, badge = UnsatBadge, title = () => _usTitle, guide = UnsatGuide, clear = ClearUnsatRefs, extent = new Vector2(3.6f, 2.2f), tilt = 1.3f, mote = Hex("ffa8a8") },
                new Topic { stage = BuildGroupsStage, controls = BuildGroupsControls, info = BuildGroupsInfo, reset = ResetGroups, update = UpdateGroups, badge = GroupsBadge, title = () => _fgTitle, guide = GroupsGuide, clear = ClearGroupsRefs, extent = new Vector2(3.8f, 1.9f), tilt = 1.3f, mote = Hex("ffe066") },
                new Topic { stage = BuildPolymerStage, controls = BuildPolymerControls, info = BuildPolymerInfo, reset = ResetPolymer, update = UpdatePolymer, badge = PolymerBadge, title = () => _pmTitle, guide = PolymerGuide, clear = ClearPolymerRefs, extent = new Vector2(3.9f, 2.2f), tilt = 1.3f, mote = Hex("d0bfff") }
            };
        }

        // ---------- shared art (persisted sprites) ----------
        Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        /// <summary>
        /// Sprites are cached through PersistSprite by name, so each texture is generated at most
        /// once per key.
        /// </summary>
        Sprite Bevel { get { return PersistSprite("sprite_bevel", BevelTexture, 34f); } }
        Sprite CardGlow { get { return PersistSprite("sprite_card_glow", CardGlowTexture, 0f); } }

        Sprite StrokeSprite(float mult)
        {
            // The cache key uses the multiplier in hundredths, e.g. 1.5 gives "sprite_stroke_150",
            // and the border width is 1.5 times the multiplier but capped at 12 (1.5 gives 2.25,
            // 10 gives 12).
            int k = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + k, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }

        Sprite IconSprite(int id)
        {
            // Icons are cached per id and painted at 96 pixels in the ink colour.
            return PersistSprite("sprite_icon_" + id, () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        // ---------- UI build ----------
        void BuildUI()
        {
            var go = UiRect(UiName, transform, true);
            // The local keeps the value of _fresh seen just after the root is created, before the
            // child UI below is built.
            bool fresh = _fresh;
            _uiRoot = go;
            var canvas = Get<Canvas>(go.gameObject);
            var scaler = Get<CanvasScaler>(go.gameObject);
            Get<GraphicRaycaster>(go.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Scaling against 1920x1080 with a match of 0.5 weighs screen width and height
                // equally when resizing the UI.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }
            var safe = UiRect("Safe Area", go, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area is inset by each side panel's width plus the gap, so it fills the
            // space between the input and information panels.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0, rightPanelWidth + panelGap, 0);
            BuildInput(safe);
            BuildOverlay();
            BuildSide(safe);
            BuildGuideTag();
        }

        void BuildInput(RectTransform safe)
        {
            var panel = UiRect("Input Panel", safe, true);
            bool fresh = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (fresh)
            {
                // Anchored to the left edge at full height with a fixed width of leftPanelWidth.
                panel.anchorMin = new Vector2(0f, 0f); panel.anchorMax = new Vector2(0f, 1f); panel.pivot = new Vector2(0f, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0f); panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f; img.color = CStage;
                Depth(img, 0);
            }
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            var content = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);
            var badge = UiRect("Badge", content, true);
            bool bf = _fresh;
            var bimg = Get<Image>(badge.gameObject);
            if (bf)
            {
                bimg.sprite = Round; bimg.type = Image.Type.Sliced; bimg.pixelsPerUnitMultiplier = 3.2f; bimg.color = new Color(1f, 1f, 1f, 0.06f); bimg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.padding = new RectOffset(12, 12, 6, 6); hl.childAlignment = TextAnchor.MiddleLeft; hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            // The badge text is created outside the fresh branch so the _badge reference is set on
            // every build.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(content, new Color(1f, 1f, 1f, 0.10f), 1f);
            BuildControls(content);
        }

        void BuildSide(RectTransform safe)
        {
            var panel = UiRect("Information Panel", safe, true);
            bool fresh = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (fresh)
            {
                // Mirrors the input panel but anchored to the right edge with rightPanelWidth.
                panel.anchorMin = new Vector2(1f, 0f); panel.anchorMax = new Vector2(1f, 1f); panel.pivot = new Vector2(1f, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0f); panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f; img.color = CStage;
                Depth(img, 0);
            }
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            // The scroll rect is kept in _sideScroll so ShowModeUI can reset it to the top on tab
            // changes.
            var content = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(content);
        }

        void BuildOverlay()
        {
            // title block — pinned to the top of the model area
            _titleBlock = UiRect("Title Block", _mid, true);
            if (_fresh)
            {
                _titleBlock.anchorMin = new Vector2(0f, 1f); _titleBlock.anchorMax = new Vector2(1f, 1f); _titleBlock.pivot = new Vector2(0.5f, 1f);
                // Spans the model area's width minus 40 units and sits 6 units below its top edge;
                // the size fitter sets its height from the stacked lines.
                _titleBlock.anchoredPosition = new Vector2(0f, -6f); _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                var stack = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                stack.spacing = 2f; stack.childAlignment = TextAnchor.UpperCenter; stack.childControlWidth = stack.childControlHeight = true; stack.childForceExpandWidth = true; stack.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, Hex("ffd6e2"), FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            _tagLine = Txt(_titleBlock, "", 20f, Hex("8ce99a"), FontStyles.Bold, TextAlignmentOptions.Top, "Tag");
            if (_fresh) _resultLine.lineSpacing = _tagLine.lineSpacing = 10f;
            // Result and tag lines start hidden and are shown only when something enables them.
            _resultLine.gameObject.SetActive(false); _tagLine.gameObject.SetActive(false);

            // flash banner — centred near the top of the model area
            var flash = UiRect("Flash", _mid, true);
            bool fl = _fresh;
            var fimg = Get<Image>(flash.gameObject);
            if (fl)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f); flash.pivot = new Vector2(0.5f, 1f);
                // Placed below topReserve plus 10 units so the banner clears the title block.
                flash.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                // raycastTarget is off so the banner never swallows clicks meant for the scene or
                // panels.
                fimg.sprite = Round; fimg.type = Image.Type.Sliced; fimg.pixelsPerUnitMultiplier = 16f / 7f; fimg.color = Hex("0a0e1e", 0.9f); fimg.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(flash.gameObject);
                vl.padding = new RectOffset(22, 22, 12, 14); vl.childAlignment = TextAnchor.MiddleCenter; vl.childControlWidth = vl.childControlHeight = true; vl.childForceExpandWidth = vl.childForceExpandHeight = false;
                var cs = Get<ContentSizeFitter>(flash.gameObject); cs.horizontalFit = cs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            // With wrapping off and the preferred-size fitter, the banner widens to fit the text
            // instead of breaking lines.
            if (fl) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // The banner stays hidden until ShowFlash activates it.
            flash.gameObject.SetActive(false);

            // speech tip — floating bubble pinned low inside the model area
            var tip = UiRect("Tip", _mid, true);
            bool tl = _fresh;
            var timg = Get<Image>(tip.gameObject);
            if (tl)
            {
                tip.anchorMin = new Vector2(0f, 0f); tip.anchorMax = new Vector2(1f, 0f); tip.pivot = new Vector2(0.5f, 0f);
                // Floats 48 units above the bottom, 48 units narrower than the model area, with
                // height from its content.
                tip.anchoredPosition = new Vector2(0f, 48f); tip.sizeDelta = new Vector2(-48f, 0f);
                timg.sprite = Round; timg.type = Image.Type.Sliced; timg.pixelsPerUnitMultiplier = 8f / 3f; timg.color = Hex("0d1b3e", 0.72f); timg.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(tip.gameObject);
                vl.padding = new RectOffset(16, 16, PmCount, 12); vl.childControlWidth = vl.childControlHeight = true; vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tip, Hex("4dabf7", 0.45f), 12f);
            _tip = Txt(tip, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (tl) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            // hint strip — pinned to the bottom of the model area
            var hint = UiRect("Hint", _mid, true);
            bool hl = _fresh;
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (hl)
            {
                hint.anchorMin = new Vector2(0f, 0f); hint.anchorMax = new Vector2(1f, 0f); hint.pivot = new Vector2(0.5f, 0f);
                hint.anchoredPosition = new Vector2(0f, 14f); hint.sizeDelta = new Vector2(0f, 30f);
                // The Bangla font is assigned only when one is set; otherwise the component keeps
                // its default font.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f;
                _hint.color = Fade(CStageInk, 0.6f); _hint.alignment = TextAlignmentOptions.Center; _hint.raycastTarget = false;
            }
        }

        void ShowFlash(string title, string sub, float time)
        {
            if (!_flash) return;
            // The title is bold in a fixed colour; a non-empty subtitle is added on a new line at
            // 80 percent size, while null or empty leaves just the title.
            string body = "<b><color=#F8A5C8>" + title + "</color></b>" + (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");
            SetText(_flash, body);
            _flash.transform.parent.gameObject.SetActive(true);
            // _flashT holds the display time for the banner; HideFlash zeroes it along with hiding
            // the box.
            _flashT = time;
        }

        void HideFlash()
        {
            _flashT = 0f;
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        void ShowTip(string s)
        {
            if (!_tip) return;
            // A null or empty string hides the tip bubble instead of showing an empty box.
            bool on = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(on);
            if (on) SetText(_tip, s);
        }

        void ShowModeUI(int m)
        {
            // Every tab index is visited so exactly the chosen tab's controls, info pane and tab
            // card are switched on and all others off; missing entries are skipped.
            for (int i = 0; i < TabCount; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A normalized position of 1 scrolls a ScrollRect to its top.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f; // new tab → read from the top
        }
    }
}
