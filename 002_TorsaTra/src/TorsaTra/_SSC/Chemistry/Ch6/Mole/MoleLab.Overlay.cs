/*
 * Builds the overlay canvas and side panels for the lab, and drives the problem-solving topic's
 * screen. ProblemUI repaints the problem view from the shared fields _mpCat, _mpIdx, _mpPick,
 * _mpShown and _mpStampT. UpdateProblems animates the stamp and the chalk every frame, and
 * ProblemsGuide picks the next hint from the same state. Topics bundles each topic's builders and
 * callbacks into one table. BuildUI creates the canvas, the safe area and the model area first,
 * then the input panel, overlay, side panel and guide tag. Each builder writes its one-time layout
 * and style values only while _fresh is true.
 */
using System;
using System.Text;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        // ══════════════════════════════════════════════════════════════
        //  ২) সমস্যা সমাধান
        // ══════════════════════════════════════════════════════════════
        private void ProblemUI()
        {
            // solved compares the picked option index with the correct index. ProblemsBadge treats
            // a negative _mpPick as no pick, so no unpicked state can count as solved. allShown
            // turns true once every step has been revealed.
            var P = MpCur;
            bool solved = _mpPick == P.ok;
            bool allShown = _mpShown >= P.steps.Length;

            if (_mpCats != null)
                for (int i = 0; i < _mpCats.Count; i++) SetPillOn(_mpCats[i], i == _mpCat);
            // The counter shows the category name and a 1-based position in Bengali digits. For
            // example, _mpIdx 0 in a category of 5 problems renders as position 1 of 5.
            SetText(_mpCount, MoleContent.MCats[_mpCat] + " · সমস্যা " + MoleContent.Bn(_mpIdx + 1) + "/" + MoleContent.Bn(MoleContent.MProblems[_mpCat].Length));
            // Prev is disabled on the first problem and Next on the last. With 5 problems, Next is
            // disabled at _mpIdx 4.
            SetPillDisabled(_mpPrev, _mpIdx == 0);
            SetPillDisabled(_mpNext, _mpIdx >= MoleContent.MProblems[_mpCat].Length - 1);

            SetText(_mpQ, P.q);
            // The loop reads P.opts[i] for every option pill, so each problem needs at least as
            // many options as there are pills.
            if (_mpOpts != null)
                for (int i = 0; i < _mpOpts.Count; i++)
                {
                    SetPillText(_mpOpts[i], P.opts[i]);
                    // Each option is switched off first. After a correct pick, every wrong option
                    // is disabled. The picked option turns CRight or CWrong, and once the problem
                    // is solved the correct option is also green.
                    SetPillOn(_mpOpts[i], false);
                    SetPillDisabled(_mpOpts[i], solved && i != P.ok);
                    if (_mpPick == i) _mpOpts[i].fill.color = i == P.ok ? CRight : CWrong;
                    else if (solved && i == P.ok) _mpOpts[i].fill.color = CRight;
                }

            var sb = new StringBuilder();
            // Revealed steps are numbered from 1 and joined with <br>, with nothing after the last
            // one. With _mpShown = 2 this gives step 1, then <br>, then step 2.
            for (int i = 0; i < _mpShown; i++) sb.Append(MoleContent.Bn(i + 1)).Append(". ").Append(P.steps[i]).Append(i < _mpShown - 1 ? "<br>" : "");
            // With no steps revealed, a prompt to press the next-step button replaces the empty
            // list.
            SetText(_mpSteps, _mpShown == 0 ? "ধাপগুলো একে একে দেখতে \"পরের ধাপ\" চাপুন।" : sb.ToString());
            // Both the single-step and show-all buttons are disabled once nothing is left to
            // reveal.
            SetPillDisabled(_mpStep, allShown);
            SetPillDisabled(_mpAll, allShown);

            SetLabel(_mpGiven, "দেওয়া আছে: " + P.given, Hex("ffe066"));
            // Every board line is rewritten on each call. Lines beyond the revealed count, or
            // beyond this problem's step count, are cleared so text from a longer previous problem
            // does not remain.
            for (int i = 0; i < _mpLines.Count; i++)
                SetLabel(_mpLines[i], i < _mpShown && i < P.steps.Length ? MoleContent.Bn(i + 1) + ". " + P.steps[i] : "", Hex("f1f3f5"));
            // The answer appears on the board only after all steps are shown.
            SetLabel(_mpAnswer, allShown ? "উত্তর: " + P.answer : "", Hex("8ce99a"));

            // A negative _mpStampT means the stamp is idle. Setting it to 0 starts the stamp
            // animation in UpdateProblems, and the < 0 check keeps the celebration from firing
            // again on later repaints. Celebrate runs only in play mode.
            if (allShown && solved && _mpStampT < 0f)
            {
                _mpStampT = 0f;
                if (Application.isPlaying) Celebrate(new Vector3(2.55f, -1.25f, -0.3f));
            }

            SetLabel(_mpTitle, MoleContent.MCats[_mpCat], CLabel);
            // The tip shows the answer first, then step progress such as step 2 of 4, then the
            // bare question when no step is shown.
            ShowTip(allShown ? "<b>উত্তর:</b> " + P.answer : (_mpShown > 0 ? "ধাপ " + MoleContent.Bn(_mpShown) + " / " + MoleContent.Bn(P.steps.Length) + ": বোর্ডে নতুন লাইন যোগ হলো।" : "<b>সমস্যা:</b> " + P.q));
            UpdateBadge();
        }

        /// <summary>
        /// Runs every frame for the problems topic. The stamp timer advances by raw, and the chalk
        /// bob is driven by Time.time.
        /// </summary>
        private void UpdateProblems(float dt, float raw)
        {
            float t = Time.time;
            if (_mpStamp)
            {
                // The stamp is visible while _mpStampT is non-negative. SetActive is called only
                // when the state actually changes.
                bool show = _mpStampT >= 0f;
                if (_mpStamp.gameObject.activeSelf != show) _mpStamp.gameObject.SetActive(show);
                if (show)
                {
                    _mpStampT += raw;
                    // k ramps from 0 to 1 over 0.35 s, shrinking the stamp from 1.8x to 1x. A ±4%
                    // pulse then continues at 3 rad/s. At _mpStampT = 0.175, k is 0.5 and the base
                    // scale is 1.4.
                    float k = Mathf.Clamp01(_mpStampT / 0.35f);
                    _mpStamp.localScale = Vector3.one * Mathf.Lerp(1.8f, 1f, k) * (1f + 0.04f * Mathf.Sin(t * 3f));
                }
            }
            // Chalk pieces sit 0.5 apart, starting at x = -1.6. Mathf.Max clips negative wave
            // values, so pieces only lift above y = -1.97 and never sink below it.
            for (int i = 0; i < _mpChalk.Count; i++)
                _mpChalk[i].localPosition = new Vector3(-1.6f + i * 0.5f, -1.97f + Mathf.Max(0f, Wave(t, 1.3f, 0.02f, i)), -0.2f);
        }
        /// <summary>
        /// The badge text depends on the pick: correct means solved, any other non-negative pick
        /// asks for another try, and a negative pick asks for an answer.
        /// </summary>
        private string ProblemsBadge() { return MoleContent.MCats[_mpCat] + " · " + (_mpPick == MpCur.ok ? "সমাধান হয়েছে" : (_mpPick >= 0 ? "আবার চেষ্টা" : "উত্তর বাছুন")); }
        /// <summary>
        /// Hints follow a fixed order. First comes picking an answer, then revealing steps; once
        /// "m_step" is in _gDone the step hint id becomes "none". Next is the category hint until
        /// "m_cat" is done. Last is AskGuide, and if it returns false the hint is set to "none".
        /// </summary>
        private void ProblemsGuide()
        {
            var P = MpCur;
            if (_mpPick < 0) { Hint("m_pick", null, _mpOptCol); return; }
            if (_mpShown < P.steps.Length) { Hint(_gDone.Contains("m_step") ? "none" : "m_step", new[] { _mpStep }); return; }
            if (!_gDone.Contains("m_cat")) { Hint("m_cat", null, FlowOf(_mpCats)); return; }
            if (!AskGuide(_mpAsk)) Hint("none", null);
        }

        /// <summary>
        /// Builds a fresh array on each call, with one Topic per lab section and the problems topic
        /// first. Each entry carries its builders, reset, per-frame update, badge, title, guide and
        /// clear callbacks, plus a stage extent and a mote colour.
        /// </summary>
        private MoleLab.Topic[] Topics() {
            return new[] {
            new Topic { stage = BuildProblemsStage, controls = BuildProblemsControls, info = BuildProblemsInfo,
                reset = ResetProblems, update = UpdateProblems, badge = ProblemsBadge, title = () => _mpTitle,
                guide = ProblemsGuide, clear = ClearProblemRefs, extent = new Vector2(3.5f, 2.35f), mote = Hex("ffe066") },
            new Topic { stage = BuildMolesStage, controls = BuildMolesControls, info = BuildMolesInfo,
                reset = ResetMoles, update = UpdateMoles, badge = MolesBadge, title = () => _mcTitle,
                guide = MolesGuide, clear = ClearMolesRefs, extent = new Vector2(3.3f, 2.1f), mote = Hex("a5d8ff") },
            new Topic { stage = BuildMolarityStage, controls = BuildMolarityControls, info = BuildMolarityInfo,
                reset = ResetMolarity, update = UpdateMolarity, badge = MolarityBadge, title = () => _mlTitle,
                guide = MolarityGuide, clear = ClearMolarityRefs, extent = new Vector2(3.3f, 2.2f), mote = Hex("74c0fc") },
            new Topic { stage = BuildCompositionStage, controls = BuildCompositionControls, info = BuildCompositionInfo,
                reset = ResetComposition, update = UpdateComposition, badge = CompositionBadge, title = () => _cpTitle,
                guide = CompositionGuide, clear = ClearCompositionRefs, extent = new Vector2(3.5f, 2.1f), mote = Hex("ffc9c9") },
            new Topic { stage = BuildEquationStage, controls = BuildEquationControls, info = BuildEquationInfo,
                reset = ResetEquation, update = UpdateEquation, badge = EquationBadge, title = () => _eqTitle,
                guide = EquationGuide, clear = ClearEquationRefs, extent = new Vector2(3.8f, 2.25f), mote = Hex("8ce99a") },
            new Topic { stage = BuildLimitingStage, controls = BuildLimitingControls, info = BuildLimitingInfo,
                reset = ResetLimiting, update = UpdateLimiting, badge = LimitingBadge, title = () => _lrTitle,
                guide = LimitingGuide, clear = ClearLimitingRefs, extent = new Vector2(4.0f, 2.05f), mote = Hex("ffd43b") },
            new Topic { stage = BuildYieldStage, controls = BuildYieldControls, info = BuildYieldInfo,
                reset = ResetYield, update = UpdateYield, badge = YieldBadge, title = () => _ydTitle,
                guide = YieldGuide, clear = ClearYieldRefs, extent = new Vector2(3.8f, 2.05f), mote = Hex("ffa94d") },
            };
        }

        // ══════════════════════════════════════════════════════════════
        //  UI
        // ══════════════════════════════════════════════════════════════
        private Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        /// <summary>
        /// Sprites are cached through PersistSprite under a fixed key, so each texture is generated
        /// once per key.
        /// </summary>
        private Sprite Bevel { get { return PersistSprite("sprite_bevel", BevelTexture, 34f); } }
        private Sprite CardGlow { get { return PersistSprite("sprite_card_glow", CardGlowTexture, 0f); } }
        /// <summary>
        /// The cache key uses the multiplier times 100, rounded: 1.5 gives "sprite_stroke_150", and
        /// multipliers closer together than about 0.005 share one sprite. The stroke width is 1.5 ×
        /// mult capped at 12, so a multiplier of 8 or more draws the same 12-unit stroke.
        /// </summary>
        private Sprite StrokeSprite(float mult) { int m = Mathf.RoundToInt(mult * 100f); return PersistSprite("sprite_stroke_" + m, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f); }
        private Sprite IconSprite(int id) { return PersistSprite("sprite_icon_" + id, () => RadioactiveIcons.Paint(id, CInk, 96), 0f); }

        private void BuildUI()
        {
            // Each builder reads _fresh right after the UiRect call whose properties it guards.
            var rootGo = UiRect(UiName, transform);
            bool fresh = _fresh;
            _uiRoot = rootGo;
            var canvas = Get<Canvas>(rootGo.gameObject);
            var scaler = Get<CanvasScaler>(rootGo.gameObject);
            Get<GraphicRaycaster>(rootGo.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // The canvas scales against 1920×1080, and a match value of 0.5 weighs width and
                // height equally.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }
            var safe = UiRect("Safe Area", rootGo);
            // Insets the safe area from the screen edges by the panel margins.
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe);
            // Keeps the model area between the two side panels, inset by each panel's width plus
            // the gap.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            BuildInput(safe);
            // The overlay is built into _mid, so _mid has to be created before this call.
            BuildOverlay();
            BuildSide(safe);
            BuildGuideTag();
        }

        private void BuildInput(RectTransform safe)
        {
            var rect = UiRect("Input Panel", safe);
            bool fresh = _fresh;
            var rawImg = Get<Image>(rect.gameObject);
            if (fresh) {
                // Anchors the input panel to the left edge at full height, with a fixed width of
                // leftPanelWidth.
                rect.anchorMin = new Vector2(0f, 0f); rect.anchorMax = new Vector2(0f, 1f);
                rect.pivot = new Vector2(0f, 0.5f);
                rect.sizeDelta = new Vector2(leftPanelWidth, 0f);
                rect.anchoredPosition = Vector2.zero;
                rawImg.sprite = Round; rawImg.type = Image.Type.Sliced; rawImg.pixelsPerUnitMultiplier = 2f;
                rawImg.color = CStage;
                Depth(rawImg, 0);
            }
            // PlacePanel and the stroke run on every build, not only on a fresh one.
            Ch3Layout.PlacePanel(rect, 60f);
            StrokeChild(rect, Fade(CRim, 1.5f), 16f);

            // The scroll content receives the badge, a divider rule and then the topic controls,
            // in that order.
            var scrollViewRect = MakeScroll(rect, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            var badge = UiRect("Badge", scrollViewRect);
            bool f3 = _fresh;
            var badgeImg = Get<Image>(badge.gameObject);
            if (f3) {
                badgeImg.sprite = Round; badgeImg.type = Image.Type.Sliced; badgeImg.pixelsPerUnitMultiplier = 3.2f;
                badgeImg.color = new Color(1f, 1f, 1f, 0.06f);
                // The badge background ignores raycasts, so it never blocks clicks.
                badgeImg.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(badge.gameObject);
                h.padding = new RectOffset(12, 12, 6, 6); h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = true; h.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(scrollViewRect, new Color(1f, 1f, 1f, 0.1f), 1f);
            BuildControls(scrollViewRect);
        }

        private void BuildSide(RectTransform safe)
        {
            var rect = UiRect("Information Panel", safe);
            bool fresh = _fresh;
            var rawImg = Get<Image>(rect.gameObject);
            if (fresh) {
                // Mirrors the input panel on the right edge, using rightPanelWidth.
                rect.anchorMin = new Vector2(1f, 0f); rect.anchorMax = new Vector2(1f, 1f);
                rect.pivot = new Vector2(1f, 0.5f);
                rect.sizeDelta = new Vector2(rightPanelWidth, 0f);
                rect.anchoredPosition = Vector2.zero;
                rawImg.sprite = Round; rawImg.type = Image.Type.Sliced; rawImg.pixelsPerUnitMultiplier = 2f;
                rawImg.color = CStage;
                Depth(rawImg, 0);
            }
            Ch3Layout.PlacePanel(rect, -50f);
            StrokeChild(rect, Fade(CRim, 1.5f), 16f);
            var scrollViewRect = MakeScroll(rect, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(scrollViewRect);
        }

        private void BuildOverlay()
        {
            _titleBlock = UiRect("Title Block", _mid);
            if (_fresh) {
                // The title block spans the model area's top edge, 6 units down and inset 20 on
                // each side (a sizeDelta of -40). Its height comes from the content size fitter.
                _titleBlock.anchorMin = new Vector2(0f, 1f); _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                var v = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                v.spacing = 2f; v.childAlignment = TextAnchor.UpperCenter;
                v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = true; v.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, Hex("ffd6e2"), FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            _tagLine = Txt(_titleBlock, "", 20f, Hex("8ce99a"), FontStyles.Bold, TextAlignmentOptions.Top, "Tag");
            if (_fresh) _resultLine.lineSpacing = _tagLine.lineSpacing = 10f;
            // The result and tag lines start hidden and are shown only when something turns them
            // on.
            _resultLine.gameObject.SetActive(false);
            _tagLine.gameObject.SetActive(false);

            var flashRect = UiRect("Flash", _mid);
            bool f2 = _fresh;
            var fl = Get<Image>(flashRect.gameObject);
            if (f2) {
                flashRect.anchorMin = new Vector2(0.5f, 1f); flashRect.anchorMax = new Vector2(0.5f, 1f);
                flashRect.pivot = new Vector2(0.5f, 1f);
                flashRect.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                fl.sprite = Round; fl.type = Image.Type.Sliced; fl.pixelsPerUnitMultiplier = 32f / 14f;
                fl.color = Hex("0a0e1e", 0.9f);
                fl.raycastTarget = false;
                var v = Get<VerticalLayoutGroup>(flashRect.gameObject);
                v.padding = new RectOffset(22, 22, 12, 14); v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = v.childForceExpandHeight = false;
                var csf = Get<ContentSizeFitter>(flashRect.gameObject);
                csf.horizontalFit = csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flashRect, CAccent, 14f);
            _flash = Txt(flashRect, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (f2) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // The flash stays hidden until ShowFlash activates it.
            flashRect.gameObject.SetActive(false);

            var tipRect = UiRect("Tip", _mid);
            bool f4 = _fresh;
            var tp = Get<Image>(tipRect.gameObject);
            if (f4) {
                tipRect.anchorMin = new Vector2(0f, 0f); tipRect.anchorMax = new Vector2(1f, 0f);
                tipRect.pivot = new Vector2(0.5f, 0f);
                // The tip strip spans the bottom, sitting 48 units up and inset 24 on each side.
                // Its pivot is at the bottom edge, so longer text grows it upward.
                tipRect.anchoredPosition = new Vector2(0f, 48f);
                tipRect.sizeDelta = new Vector2(-48f, 0f);
                tp.sprite = Round; tp.type = Image.Type.Sliced; tp.pixelsPerUnitMultiplier = 32f / 12f;
                tp.color = Hex("0d1b3e", 0.72f);
                tp.raycastTarget = false;
                var v = Get<VerticalLayoutGroup>(tipRect.gameObject);
                v.padding = new RectOffset(16, 16, 10, 12);
                v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = true; v.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tipRect.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tipRect, Hex("4dabf7", 0.45f), 12f);
            _tip = Txt(tipRect, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (f4) _tip.lineSpacing = 14f;
            tipRect.gameObject.SetActive(false);

            var hintRect = UiRect("Hint", _mid);
            bool f5 = _fresh;
            _hint = Get<TextMeshProUGUI>(hintRect.gameObject);
            if (f5) {
                hintRect.anchorMin = new Vector2(0f, 0f); hintRect.anchorMax = new Vector2(1f, 0f);
                hintRect.pivot = new Vector2(0.5f, 0f);
                // The hint is a 30-unit strip 14 units above the bottom edge, below the tip box.
                hintRect.anchoredPosition = new Vector2(0f, 14f);
                hintRect.sizeDelta = new Vector2(0f, 30f);
                // The Bengali font is applied only when one is assigned; otherwise the component
                // keeps its current font.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f; _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        private void ShowFlash(string title, string sub, float time)
        {
            if (!_flash) return;
            // The title is drawn bold in pink. A non-empty sub goes on a second line at 80% size.
            string s = "<b><color=#F8A5C8>" + title + "</color></b>" + (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");
            SetText(_flash, s);
            _flash.transform.parent.gameObject.SetActive(true);
            // The duration is only stored in _flashT here. HideFlash zeroes it and hides the box.
            _flashT = time;
        }
        private void HideFlash() { _flashT = 0f; if (_flash) _flash.transform.parent.gameObject.SetActive(false); }
        /// <summary>
        /// A null or empty string hides the tip box and leaves its old text unchanged.
        /// </summary>
        private void ShowTip(string s) { if (!_tip) return; bool a = !string.IsNullOrEmpty(s); _tip.transform.parent.gameObject.SetActive(a); if (a) SetText(_tip, s); }

        /// <summary>
        /// Only the control root and info pane matching index m stay active. Tab cards are checked
        /// against their count because there may be fewer than TabCount.
        /// </summary>
        private void ShowModeUI(int m) {
            for (int i = 0; i < TabCount; i++) {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A vertical position of 1 scrolls the info panel back to the top whenever the mode
            // changes.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// kind 0 styles panels, kind 1 styles cards, and kind 2 gets an even gradient with a
        /// single short shadow and no bevel.
        /// </summary>
        private void Depth(Image img, int kind) {
            if (!img) return;
            var g = Get<AtomicGradient>(img.gameObject);
            g.topLight = kind == 2 ? 0.30f : (kind == 0 ? 0.1f : 0.14f);
            g.bottomDark = kind == 2 ? 0.30f : (kind == 0 ? 0.45f : 0.34f);
            // Shadows are added only when the image has none yet, so repeated builds do not stack
            // them. Kinds 0 and 1 get a second, softer shadow 10 or 7 units below.
            if (!img.GetComponent<Shadow>()) {
                var sh = img.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                sh.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
                if (kind != 2) {
                    var core = img.gameObject.AddComponent<Shadow>();
                    core.effectColor = Fade(CDrop, 0.45f);
                    core.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
                }
            }
            if (kind == 2) return;
            var bevelRect = UiRect("Bevel", img.rectTransform);
            var bevelImg = Get<Image>(bevelRect.gameObject);
            if (!_fresh) return;
            Stretch(bevelRect, 0, 0, 0, 0);
            Get<LayoutElement>(bevelRect.gameObject).ignoreLayout = true;
            // The bevel copies the parent's pixelsPerUnitMultiplier so its sliced corners line up
            // with the parent image.
            bevelImg.sprite = Bevel; bevelImg.type = Image.Type.Sliced; bevelImg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bevelImg.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bevelImg.raycastTarget = false;
            // Sibling index 0 puts the bevel first, so it renders behind the card's other
            // children. ignoreLayout keeps the card's layout group from placing it.
            bevelRect.SetSiblingIndex(0);
        }

        private RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing) {
            var rect = UiRect(objName, parent);
            bool fresh = _fresh;
            var img = Get<Image>(rect.gameObject);
            if (fresh) {
                // 32 / radius sets how large the sliced corners render: radius 16 gives 2, the
                // value the side panels use, and radius 12 gives about 2.67.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                var v = VLayout(rect, spacing, pad); v.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            // The rim stroke is applied on every build with the same radius as the fill.
            StrokeChild(rect, CRim, radius);
            return rect;
        }
        private RectTransform InfoCard(Transform parent, string title) {
            // The heading text is added only when a non-empty title is given.
            var card = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            if (!string.IsNullOrEmpty(title))
                Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }
        private RectTransform InfoBlock(Transform parent, string objName) {
            // Info blocks differ from info cards only in colour, radius, padding and spacing, and
            // have no heading.
            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
        }
    }
}
