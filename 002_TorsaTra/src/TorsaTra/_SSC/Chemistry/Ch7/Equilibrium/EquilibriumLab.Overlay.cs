/*
 * Builds and drives the lesson's screen overlay: a title block, a flash box, a result popup, a
 * bottom action bar, a tip caption and a hint line, plus the card helpers used by the side panel.
 * BuildOverlay creates each element under _mid with UiRect. Layout, sprites and colours are set
 * only while _fresh is true, but strokes and text children are attached on every run. The result
 * popup and the tip share the bottom caption slot. ShowResult hides the tip, HideResult brings it
 * back through ShowTip(_tipText) once its fade ends, and ShowTip stays hidden while _resultT is
 * above zero. ActionButton registers pills in _actions, and ShowActions switches their visibility
 * as a set.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
	public partial class EquilibriumLab : MonoBehaviour
	{
		void BuildOverlay()
		{
			// With zero side offsets and a sizeDelta of -40, the block spans the top edge 6 units
			// down, with a 20 unit margin on each side.
			_titleBlock = UiRect("Title Block", _mid, true);
			if (_fresh) {
				_titleBlock.anchorMin = new Vector2(0, 1); _titleBlock.anchorMax = new Vector2(1, 1);
				_titleBlock.pivot = new Vector2(.5f, 1); _titleBlock.anchoredPosition = new Vector2(0, -6);
				_titleBlock.sizeDelta = new Vector2(-40, 0);
				var vb = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
				vb.spacing = 2; vb.childAlignment = TextAnchor.UpperCenter;
				vb.childControlWidth = vb.childControlHeight = true; vb.childForceExpandWidth = true; vb.childForceExpandHeight = false;
				// The vertical fitter makes the block as tall as the title and result lines need,
				// so showing the result line pushes nothing else.
				Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
			_titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold, TextAlignmentOptions.Top, "Title");
			_resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
			if (_fresh) _resultLine.lineSpacing = 10f;
			// The result line starts hidden.
			_resultLine.gameObject.SetActive(false);
			var flash = UiRect("Flash", _mid, true);
			bool ff = _fresh;
			var fb = Get<Image>(flash.gameObject);
			if (ff) {
				flash.anchorMin = flash.anchorMax = new Vector2(.5f, 1); flash.pivot = new Vector2(.5f, 1);
				flash.anchoredPosition = new Vector2(0, -topReserve - 10f);
				// Sliced corners follow the same 32 / radius rule that Card uses, here for a
				// radius of 14 (about 2.29).
				fb.sprite = Round; fb.type = Image.Type.Sliced; fb.pixelsPerUnitMultiplier = 32f / 14f;
				fb.color = Hex("0a0b1c", 0.9f); fb.raycastTarget = false;
				var fv = Get<VerticalLayoutGroup>(flash.gameObject);
				fv.padding = new RectOffset(22, 22, 12, 14); fv.childAlignment = TextAnchor.MiddleCenter;
				fv.childControlWidth = fv.childControlHeight = true; fv.childForceExpandWidth = fv.childForceExpandHeight = false;
				var fit = Get<ContentSizeFitter>(flash.gameObject); fit.horizontalFit = fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
			StrokeChild(flash, CAccent, 14f);
			_flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
			// NoWrap keeps the flash on one line, so the horizontal fitter widens the box to fit
			// the text.
			if (ff) _flash.textWrappingMode = TextWrappingModes.NoWrap;
			// The flash stays hidden, because ShowFlash only ever hides it.
			flash.gameObject.SetActive(false);
			_resultBox = UiRect("Result Popup", _mid, true);
			bool f = _fresh; _resultBg = Get<Image>(_resultBox.gameObject); _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
			if (f) {
				// Anchors at 8% and 92% with a zero sizeDelta make the width follow the parent.
				// The fitter sets the height, growing upward from CaptionY.
				_resultBox.anchorMin = new Vector2(.08f, 0); _resultBox.anchorMax = new Vector2(.92f, 0);
				_resultBox.pivot = new Vector2(.5f, 0); _resultBox.anchoredPosition = new Vector2(0, CaptionY);
				_resultBox.sizeDelta = Vector2.zero;
				_resultBg.sprite = Round; _resultBg.type = Image.Type.Sliced; _resultBg.pixelsPerUnitMultiplier = 32f / 14f;
				_resultBg.color = Hex("0a0b1c", 0.92f); _resultBg.raycastTarget = false;
				// Neither the background nor the group takes input, so buttons under the popup
				// stay clickable.
				_resultGroup.blocksRaycasts = false; _resultGroup.interactable = false;
				var rv = Get<VerticalLayoutGroup>(_resultBox.gameObject);
				rv.padding = new RectOffset(22, 22, 14, 16);
				rv.childControlWidth = rv.childControlHeight = true; rv.childForceExpandWidth = true; rv.childForceExpandHeight = false;
				Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
			_resultStroke = StrokeChild(_resultBox, CAccent, 14f);
			LowerCaption(_resultBox);
			_result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
			if (f) _result.lineSpacing = 12f;
			// Hidden until ShowResult gets a non-empty line.
			_resultBox.gameObject.SetActive(false);
			// the solid stage bar along the bottom of the viewport
			_actionBar = UiRect("Action Bar", _mid, true);
			if (_fresh) {
				_actionBar.anchorMin = new Vector2(.5f, 0); _actionBar.anchorMax = new Vector2(.5f, 0);
				// Centred 38 units above the bottom. The horizontal fitter then sizes the width to
				// the visible pills.
				_actionBar.pivot = new Vector2(.5f, 0); _actionBar.anchoredPosition = new Vector2(0, 38);
				_actionBar.sizeDelta = new Vector2(0, 74);
				var ab = Get<Image>(_actionBar.gameObject);
				ab.sprite = Round; ab.type = Image.Type.Sliced; ab.pixelsPerUnitMultiplier = 32f / 20f;
				// A raycast target, so taps in the gaps between pills land on the bar and not on
				// whatever lies behind it.
				ab.color = CStage; ab.raycastTarget = true; Depth(ab, 0);
				Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				var ah = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
				ah.padding = new RectOffset(10, 10, 8, 8); ah.spacing = 12;
				ah.childAlignment = TextAnchor.MiddleCenter; ah.childControlWidth = ah.childControlHeight = true;
				ah.childForceExpandWidth = ah.childForceExpandHeight = false;
			}
			StrokeChild(_actionBar, CRim, 20f);
			// Help: dark pill along the bottom, holding the coach line
			var tipRt = UiRect("Tip", _mid, true);
			bool ft = _fresh;
			var tipBg = Get<Image>(tipRt.gameObject);
			if (ft) {
				tipRt.anchorMin = new Vector2(0, 0); tipRt.anchorMax = new Vector2(1, 0);
				tipRt.pivot = new Vector2(.5f, 0); tipRt.anchoredPosition = new Vector2(0, CaptionY);
				// The sizeDelta of -48 on a full-width anchor leaves a 24 unit margin on each
				// side.
				tipRt.sizeDelta = new Vector2(-48, 0);
				tipBg.sprite = Round; tipBg.type = Image.Type.Sliced; tipBg.pixelsPerUnitMultiplier = 32f / 12f;
				tipBg.color = Hex("11162d", 0.94f); tipBg.raycastTarget = false;
				var tipV = Get<VerticalLayoutGroup>(tipRt.gameObject);
				tipV.padding = new RectOffset(16, 16, 10, 12);
				tipV.childControlWidth = tipV.childControlHeight = true; tipV.childForceExpandWidth = true; tipV.childForceExpandHeight = false;
				Get<ContentSizeFitter>(tipRt.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				Depth(tipBg, 1);
			}
			StrokeChild(tipRt, CRim, 12f);
			LowerCaption(tipRt);
			_tip = Txt(tipRt, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
			if (ft) _tip.lineSpacing = 14f;
			// Hidden until ShowTip gets text while no result is showing.
			tipRt.gameObject.SetActive(false);
			// coach hint: the one line of control words
			var hintRt = UiRect("Hint", _mid, true);
			bool fh = _fresh;
			_hint = Get<TextMeshProUGUI>(hintRt.gameObject);
			if (fh) {
				hintRt.anchorMin = new Vector2(0, 0); hintRt.anchorMax = new Vector2(1, 0);
				hintRt.pivot = new Vector2(.5f, 0); hintRt.anchoredPosition = new Vector2(0, 14);
				hintRt.sizeDelta = new Vector2(0, 30);
				// The Bangla font is applied only when one is assigned; otherwise the component
				// keeps its current font.
				if (banglaFont) _hint.font = banglaFont;
				_hint.fontSize = 17f; _hint.color = Fade(CStageInk, 0.6f); _hint.alignment = TextAlignmentOptions.Center;
				_hint.raycastTarget = false;
			}
		}
		/// <summary>
		/// The title, sub and time arguments are ignored, and each call just clears any flash.
		/// </summary>
		void ShowFlash(string title, string sub, float time)
		{
			// in-stage flash disabled: milestone feedback lives in the Help caption instead
			HideFlash();
		}
		/// <summary>
		/// Zeroes the flash timer and hides the Flash rect, which is the text's parent.
		/// </summary>
		void HideFlash() { _flashT = 0; if (_flash) _flash.transform.parent.gameObject.SetActive(false); }
		/// <summary>
		/// tone 2 picks CBad, tone 1 picks CGood, and any other value (0, 3, -1) falls back to
		/// CAccent. The stroke and background tint are set to match.
		/// </summary>
		void ShowResult(string s, int tone)
		{
			if (!_resultBox) return;
			// an empty line takes the pill away
			if (string.IsNullOrEmpty(s)) { HideResult(); return; }
			var c = tone == 2 ? CBad : tone == 1 ? CGood : CAccent;
			if (_resultStroke) _resultStroke.color = c;
			if (_resultBg)
				_resultBg.color = tone == 2 ? Hex("2a1418", 0.94f)
					: tone == 1 ? Hex("10261b", 0.94f) : Hex("0a0b1c", 0.92f);
			SetText(_result, s);
			// ShowTip checks _resultT <= 0, so the tip stays suppressed while this value is
			// positive.
			_resultT = resultSeconds;  // fixed dwell on each learning step
			// Read before activation, so a popup already on screen gets a punch instead of the
			// full entrance.
			bool wasOn = _resultBox.gameObject.activeSelf;
			_resultBox.gameObject.SetActive(true);
			if (_tip) _tip.transform.parent.gameObject.SetActive(false);   // one caption at a time
			// Outside play mode no tweens run, so the popup snaps to full size and opacity.
			if (!Application.isPlaying) { _resultBox.localScale = Vector3.one; if (_resultGroup) _resultGroup.alpha = 1; return; }
			// HideResult's delayed call is targeted at the box, so killing here also cancels a
			// pending deactivate and tip restore.
			_resultBox.DOKill(); if (_resultGroup) _resultGroup.DOKill();
			if (wasOn) {
				// already up: no slam, just settle it
				_resultBox.localScale = Vector3.one;
				// A punch of 6% over 0.35 s, with vibrato 6 and elasticity 0.6, marks new text in
				// a popup that was already shown.
				_resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
				if (_resultGroup) _resultGroup.alpha = 1;
				return;
			}
			// Scales from 0.6 to 1 over 0.45 s with an OutBack overshoot, while fading from 0 to 1
			// in 0.25 s.
			_resultBox.localScale = Vector3.one * 0.6f; _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
			if (_resultGroup) { _resultGroup.alpha = 0; _resultGroup.DOFade(1f, 0.25f); }
		}
		void HideResult()
		{
			// Zeroed first so that ShowTip, called further down, passes its _resultT check.
			_resultT = 0;
			if (!_resultBox) return;
			_resultBox.DOKill(); if (_resultGroup) _resultGroup.DOKill();
			// When not playing, or when the box is already inactive, it is hidden at once and the
			// tip comes back straight away.
			if (!Application.isPlaying || !_resultBox.gameObject.activeSelf) { _resultBox.gameObject.SetActive(false); ShowTip(_tipText); return; }
			// A local copy for the lambda. SetTarget(box) lets a later DOKill on the box cancel
			// this call.
			var box = _resultBox;
			box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
			if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
			// The 0.2 s delay matches the shrink and fade, so deactivation happens after the
			// animation ends.
			DOVirtual.DelayedCall(0.2f, () => {
				if (box) box.gameObject.SetActive(false);
				ShowTip(_tipText);   // the coaching caption comes back once the pill is gone
			}).SetTarget(box);
		}
		Pill ActionButton(string text, UnityEngine.Events.UnityAction onClick)
		{
			// Each pill is created hidden and unlit and kept in _actions, where ShowActions later
			// controls it.
			Pill p = MakePill(_actionBar, text, 1, onClick, 21);
			SizeButton(p, -1, 58); SetPillOn(p, false);
			if (p.button) p.button.gameObject.SetActive(false);
			_actions.Add(p);
			return p;
		}
		// only the listed pills survive this step; the rest leave the stage
		void ShowActions(params Pill[] list)
		{
			// Pills passed in list are shown and every other registered pill is hidden. An empty
			// list hides them all. Null or buttonless entries are skipped.
			foreach (var p in _actions) {
				if (p == null || !p.button) continue;
				p.button.gameObject.SetActive(System.Array.IndexOf(list, p) >= 0);
			}
		}
		// a caption still at the old 172 position is lowered to CaptionY;
		// once it has been moved elsewhere it is left alone
		static void LowerCaption(RectTransform rt)
		{
			// Approximately compares the y position, so a y of 172 becomes CaptionY, while a
			// caption at 14 or at CaptionY is left as it is.
			if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172f)) return;
			rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
		}
		void ShowTip(string s)
		{
			// The text is kept even when nothing is shown, so HideResult can restore it later.
			_tipText = s;
			if (!_tip) return;
			// Example: s = "Tap Heat" with _resultT = 2 stays hidden; with _resultT = 0 it is
			// shown. An empty s always hides the tip.
			bool show = !string.IsNullOrEmpty(s) && _resultT <= 0;
			_tip.transform.parent.gameObject.SetActive(show);
			if (show) SetText(_tip, s);
		}
		void ShowModeUI(int m)
		{
			// The loop covers index 0 only. m == 0 shows the first control root, pane and tab, and
			// any other m hides them.
			for (int i = 0; i < 1; i++) {
				if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
				if (_panes[i]) _panes[i].SetActive(i == m);
				if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
			}
			// 1 is the top of a vertical ScrollRect, so switching modes scrolls the side panel
			// back to the top.
			if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1;
		}
		/// <summary>
		/// Gradient, drop shadows and bevel rim shared with the atomic model lesson.
		/// kind 0 = surface, 1 = card, 2 = flat (one tight shadow, no bevel).
		/// </summary>
		void Depth(Image img, int kind)
		{
			if (!img) return;
			// Kind 2 gives 0.30 / 0.30, kind 0 gives 0.10 / 0.45, and any other kind gives 0.14 /
			// 0.34.
			AtomicGradient g = Get<AtomicGradient>(img.gameObject);
			g.topLight = kind == 2 ? 0.30f : kind == 0 ? 0.10f : 0.14f;
			g.bottomDark = kind == 2 ? 0.30f : kind == 0 ? 0.45f : 0.34f;
			// Shadows are added only when there are none yet, so repeated calls never stack them.
			// A later change of kind does not update them.
			if (!img.GetComponent<Shadow>()) {
				// one crisp contact shadow, plus a wide soft one for raised kinds
				var tight = img.gameObject.AddComponent<Shadow>();
				tight.effectColor = CDrop;
				tight.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
				if (kind != 2) {
					var soft = img.gameObject.AddComponent<Shadow>();
					soft.effectColor = Fade(CDrop, 0.45f);
					soft.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
				}
			}
			// Flat surfaces stop here with no bevel child.
			if (kind == 2) return;
			var rt = UiRect("Bevel", img.rectTransform, true);
			var bevel = Get<Image>(rt.gameObject);
			// The Bevel child is fetched on every call but styled only while _fresh.
			if (!_fresh) return;
			Stretch(rt, 0, 0, 0, 0);
			Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
			bevel.sprite = Bevel; bevel.type = Image.Type.Sliced;
			bevel.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
			bevel.color = kind == 0 ? new Color(1, 1, 1, .8f) : Color.white;
			bevel.raycastTarget = false;
			// Sibling index 0 draws the bevel before the other children, directly over the card's
			// own image.
			rt.SetSiblingIndex(0);
		}
		/// <summary>
		/// Builds a rounded card with corners scaled by 32 / radius (radius 12 gives about 2.67), a
		/// vertical layout, a card-depth style and a rim stroke.
		/// </summary>
		UnityEngine.RectTransform Card(Transform parent, string objName, Color color,
			float radius, RectOffset pad, float spacing)
		{
			var rt = UiRect(objName, parent, true);
			bool f = _fresh;
			var img = Get<Image>(rt.gameObject);
			if (f) {
				img.sprite = Round; img.type = Image.Type.Sliced;
				img.pixelsPerUnitMultiplier = 32f / radius; img.color = color;
				VLayout(rt, spacing, pad).childAlignment = TextAnchor.UpperLeft;
				Depth(img, 1);                  // light up top, settle lower, drop onto the board
			}
			// The rim stroke is applied on every call, even when _fresh is false.
			StrokeChild(rt, CRim, radius);
			return rt;
		}
		UnityEngine.RectTransform InfoCard(Transform parent, string title)
		{
			var card = Card(parent, "Info Card", CPanelCard, 12f,
				new RectOffset(14, 14, 12, 14), 8f);
			// The heading is added only for a non-empty title, so a null or empty title gives a
			// bare card.
			if (!string.IsNullOrEmpty(title))
				Txt(card, title, 16f, Fade(CStageInk, .65f), FontStyles.Bold,
					TextAlignmentOptions.TopLeft, "Heading");
			return card;
		}
		// the model-content surface for the info, formula and reaction tiles:
		// the control panel's card language, rounder and roomier
		UnityEngine.RectTransform InfoBlock(Transform parent, string objName)
		{
			// Takes the same path as Card, with CInfoCard, a radius of 14 and wider padding and
			// spacing.
			return Card(parent, objName, CInfoCard, 14f,
				new RectOffset(16, 16, 14, 16), 9f);
		}
		void Section(Transform parent, string title)
		{
			// Adds a bold heading line at 62% ink opacity inside parent.
			Txt(parent, title, 16f, Fade(CStageInk, .62f), FontStyles.Bold,
				TextAlignmentOptions.TopLeft, "Heading");
		}
		/// <summary>
		/// One control-list entry: title + tag pill + subtitle, the whole card one
		/// tap target whose glow marks the choice.
		/// </summary>
		EquilibriumLab.TabCard MakeTabCard(Transform parent, string title, string tag,
			string sub, UnityEngine.Events.UnityAction onClick)
		{
			var rt = UiRect("Tab Card", parent, true);
			bool fs = _fresh;
			var bg = Get<Image>(rt.gameObject);
			if (fs) {
				bg.sprite = Round; bg.type = Image.Type.Sliced;
				bg.pixelsPerUnitMultiplier = 32f / 14f; bg.color = CardIdle; Depth(bg, 1);
			}
			// The glow sits 1 unit inside the card and is outside the row layout, so it overlays
			// the card without taking a slot.
			var glowRt = UiRect("Glow", rt, true);
			bool fg = _fresh;
			var glow = Get<Image>(glowRt.gameObject);
			if (fg) {
				Stretch(glowRt, 1, 1, 1, 1); Get<LayoutElement>(glowRt.gameObject).ignoreLayout = true;
				glow.sprite = CardGlow; glow.type = Image.Type.Simple;
				glow.color = CAccent; glow.raycastTarget = false;
			}
			var stroke = StrokeChild(rt, CRim, 14f);
			if (fs) {
				var row = Get<HorizontalLayoutGroup>(rt.gameObject);
				row.padding = new RectOffset(14, 12, 11, 12); row.spacing = 10;
				row.childAlignment = TextAnchor.MiddleLeft;
				row.childControlWidth = row.childControlHeight = true;
				row.childForceExpandWidth = row.childForceExpandHeight = false;
			}
			RectTransform col = VBox(rt, 5f, "Text Column");
			// Flex gives the text column the spare width, leaving the chevron at its fixed 16 unit
			// width.
			if (_fresh) Flex(col.gameObject, 1f);
			RectTransform head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");
			var t = Txt(head, title, 19f, CInk, FontStyles.Bold,
				TextAlignmentOptions.MidlineLeft, "Title");
			if (_fresh) { t.textWrappingMode = TextWrappingModes.NoWrap; }
			RectTransform tagRt = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, .06f));
			var sv = Txt(col, sub, 16f, CMuted, FontStyles.Normal,
				TextAlignmentOptions.TopLeft, "Subtitle");
			// a thin chevron on the row's trailing edge makes each card read as a
			// destination rather than a fact
			var chev = Txt(rt, ">", 24f, CMuted, FontStyles.Bold,
				TextAlignmentOptions.Center, "Chevron");
			if (_fresh) {
				chev.textWrappingMode = TextWrappingModes.NoWrap;
				var cle = Get<LayoutElement>(chev.gameObject);
				cle.minWidth = cle.preferredWidth = 16f; cle.flexibleWidth = 0f;
			}
			var button = Get<Button>(rt.gameObject);
			if (fs) {
				button.targetGraphic = bg;
				var cb = button.colors;
				// Tint values above 1, together with a colorMultiplier of 1.4, brighten the card
				// on hover. The pressed tint darkens it.
				cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
				cb.pressedColor = new Color(.85f, .85f, .9f);
				cb.colorMultiplier = 1.4f; cb.fadeDuration = .15f;
				button.colors = cb;
				// With no navigation, keyboard or gamepad focus does not move between cards.
				button.navigation = new Navigation { mode = Navigation.Mode.None };
			}
			// Old listeners are cleared first, so rebuilding a card never leaves two handlers on
			// one tap.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(onClick);
			// the shared card press feedback
			Get<AtomicCardFX>(rt.gameObject);
			// The handles are bundled so SetTabOn can restyle the glow, stroke, tag and text
			// together.
			var card = new TabCard {
				bg = bg, stroke = stroke, glow = glow,
				tagBg = tagRt.GetComponent<Image>(),
				title = t, tag = tagRt.GetComponentInChildren<TextMeshProUGUI>(),
				sub = sv, chevron = chev
			};
			SetTabOn(card, false);     // idle until the learner chooses a card
			return card;
		}
	}
}
