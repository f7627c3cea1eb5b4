/*
 * Builds the lab's overlay UI: a right-hand information panel with a scroll view, then the title
 * block, flash popup, result popup, action bar, tip card and hint strip on the stage. Each element
 * is obtained as a named child through UiRect and Get, and its anchors, sprites and colours are
 * applied only when _fresh is set, while text, strokes and caption lowering run on every build.
 * The result popup and tip card share the caption anchor: ShowResult hides the tip, and HideResult
 * restores it through ShowTip using the last tip text, which stays hidden while _resultT is
 * positive. Action buttons join _actions when built, and ShowActions picks which of them are
 * visible.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
	public partial class EnergyUseLab : MonoBehaviour
	{
		// ---------- panes and popups ----------
		private void BuildSide(RectTransform safe)
		{
			var panel = UiRect("Information Panel", safe, true);
			var bg = Get<Image>(panel.gameObject);
			// Right-edge anchors with pivot x = 1 pin the panel to the right side at full height
			// and rightPanelWidth wide; Ch3Layout placement and the stroke below run whether or
			// not the panel is fresh.
			if (_fresh)
			{
				panel.anchorMin = new Vector2(1f, 0f);
				panel.anchorMax = new Vector2(1f, 1f);
				panel.pivot = new Vector2(1f, 0.5f);
				panel.sizeDelta = new Vector2(rightPanelWidth, 0f);
				panel.anchoredPosition = Vector2.zero;
				bg.sprite = Round;
				bg.type = Image.Type.Sliced;
				bg.pixelsPerUnitMultiplier = 2f;
				bg.color = CStage;
				Depth(bg, 0);
			}
			Ch3Layout.PlacePanel(panel, -50f);
			StrokeChild(panel, Fade(CRim, 1.5f), 16f);

			// The scroll rect is kept in _sideScroll so ShowModeUI can scroll it back to the top;
			// BuildInfo fills the returned content.
			var content = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
			BuildInfo(content);
		}

		private void BuildOverlay()
		{
			// Title block, mounted on the top edge of the stage.
			_titleBlock = UiRect("Title Block", _mid, true);
			if (_fresh)
			{
				// Stretching across the stage with sizeDelta.x = -40 leaves 20 px free on each
				// side, and the fitter sizes the height to the visible title and result lines.
				_titleBlock.anchorMin = new Vector2(0f, 1f);
				_titleBlock.anchorMax = new Vector2(1f, 1f);
				_titleBlock.pivot = new Vector2(0.5f, 1f);
				_titleBlock.anchoredPosition = new Vector2(0, -6f);
				_titleBlock.sizeDelta = new Vector2(-40f, 0f);
				var tl = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
				tl.spacing = 2f;
				tl.childAlignment = TextAnchor.UpperCenter;
				tl.childControlWidth = tl.childControlHeight = true;
				tl.childForceExpandWidth = true;
				tl.childForceExpandHeight = false;
				Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
			_titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold,
				TextAlignmentOptions.Capline, "Title");
			_resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold,
				TextAlignmentOptions.Capline, "Result");
			if (_fresh) _resultLine.lineSpacing = 10f;
			_resultLine.gameObject.SetActive(false);

			// Small flash popup.
			var flashRt = UiRect("Flash", _mid, true);
			// flashNew saves _fresh as it stood after the Flash rect was obtained, and the NoWrap
			// check further down reads this saved value rather than _fresh after StrokeChild and
			// Txt have run.
			var flashNew = _fresh;
			var flashBg = Get<Image>(flashRt.gameObject);
			if (flashNew)
			{
				flashRt.anchorMin = flashRt.anchorMax = new Vector2(0.5f, 1f);
				flashRt.pivot = new Vector2(0.5f, 1f);
				flashRt.anchoredPosition = new Vector2(0, -topReserve - 10f);
				flashBg.sprite = Round;
				flashBg.type = Image.Type.Sliced;
				// 32 / 14 follows the same 32 / radius rule Card uses, so the sliced corners match
				// the 14 px stroke radius.
				flashBg.pixelsPerUnitMultiplier = 32f / 14f;
				flashBg.color = Hex("0a0b1c", 0.9f);
				flashBg.raycastTarget = false;
				var fpad = Get<VerticalLayoutGroup>(flashRt.gameObject);
				fpad.padding = new RectOffset(22, 22, 12, 14);
				fpad.childAlignment = TextAnchor.MiddleCenter;
				fpad.childControlWidth = fpad.childControlHeight = true;
				fpad.childForceExpandWidth = fpad.childForceExpandHeight = false;
				var ff = Get<ContentSizeFitter>(flashRt.gameObject);
				ff.horizontalFit = ff.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
			StrokeChild(flashRt, CAccent, 14f);
			_flash = Txt(flashRt, "", 22f, CInk, FontStyles.Normal,
				TextAlignmentOptions.Midline, "Text");
			if (flashNew) _flash.textWrappingMode = TextWrappingModes.NoWrap;
			// _flash's parent is this rect, which is what HideFlash switches off.
			flashRt.gameObject.SetActive(false);

			// Result popup, placed on the caption anchor.
			_resultBox = UiRect("Result Popup", _mid, true);
			var resultNew = _fresh;
			_resultBg = Get<Image>(_resultBox.gameObject);
			// The CanvasGroup lets ShowResult and HideResult fade the whole popup, text and stroke
			// together.
			_resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
			if (resultNew)
			{
				// Spans 8% to 92% of the stage width and grows upward from CaptionY as the text
				// gets longer.
				_resultBox.anchorMin = new Vector2(0.08f, 0f);
				_resultBox.anchorMax = new Vector2(0.92f, 0f);
				_resultBox.pivot = new Vector2(0.5f, 0f);
				_resultBox.anchoredPosition = new Vector2(0, CaptionY);
				_resultBox.sizeDelta = Vector2.zero;
				_resultBg.sprite = Round;
				_resultBg.type = Image.Type.Sliced;
				_resultBg.pixelsPerUnitMultiplier = 32f / 14f;
				_resultBg.color = Hex("0a0b1c", 0.92f);
				_resultBg.raycastTarget = false;
				// With raycasts off, the popup never catches clicks meant for the action bar or
				// the stage beneath it.
				_resultGroup.blocksRaycasts = false;
				_resultGroup.interactable = false;
				var rpad = Get<VerticalLayoutGroup>(_resultBox.gameObject);
				rpad.padding = new RectOffset(22, 22, 14, 16);
				rpad.childControlWidth = rpad.childControlHeight = true;
				rpad.childForceExpandWidth = true;
				rpad.childForceExpandHeight = false;
				Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
			// The stroke is kept so ShowResult can recolour it for each tone.
			_resultStroke = StrokeChild(_resultBox, CAccent, 14f);
			LowerCaption(_resultBox);
			_result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal,
				TextAlignmentOptions.Capline, "Text");
			if (resultNew) _result.lineSpacing = 12f;
			_resultBox.gameObject.SetActive(false);

			// Action bar — just inside the stage bottom.
			_actionBar = UiRect("Action Bar", _mid, true);
			if (_fresh)
			{
				// Bottom-centre anchor 38 px up with a fixed 74 px height; its width comes from
				// the fitter, so the bar widens and narrows with the buttons that are active.
				_actionBar.anchorMin = new Vector2(0.5f, 0f);
				_actionBar.anchorMax = new Vector2(0.5f, 0f);
				_actionBar.pivot = new Vector2(0.5f, 0f);
				_actionBar.anchoredPosition = new Vector2(0, 38f);
				_actionBar.sizeDelta = new Vector2(0f, 74f);
				var actBg = Get<Image>(_actionBar.gameObject);
				actBg.sprite = Round;
				actBg.type = Image.Type.Sliced;
				actBg.pixelsPerUnitMultiplier = 1.6f;
				actBg.color = CStage;
				// Unlike the popups, the bar background takes raycasts, so clicks between its
				// buttons stop here.
				actBg.raycastTarget = true;
				Depth(actBg, 0);
				Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				var abox = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
				abox.padding = new RectOffset(10, 10, 8, 8);
				abox.spacing = 12f;
				abox.childAlignment = TextAnchor.MiddleCenter;
				abox.childControlWidth = abox.childControlHeight = true;
				abox.childForceExpandWidth = abox.childForceExpandHeight = false;
			}
			StrokeChild(_actionBar, CRim, 20f);

			// Tip card, on the same caption anchor.
			var tipRt = UiRect("Tip", _mid, true);
			var tipNew = _fresh;
			var tipBg = Get<Image>(tipRt.gameObject);
			if (tipNew)
			{
				tipRt.anchorMin = new Vector2(0f, 0f);
				tipRt.anchorMax = new Vector2(1f, 0f);
				tipRt.pivot = new Vector2(0.5f, 0f);
				tipRt.anchoredPosition = new Vector2(0f, CaptionY);
				// Full stage width minus 48 px, which leaves 24 px on each side.
				tipRt.sizeDelta = new Vector2(-48f, 0f);
				tipBg.sprite = Round;
				tipBg.type = Image.Type.Sliced;
				tipBg.pixelsPerUnitMultiplier = 32f / 12f;
				tipBg.color = Hex("11162d", 0.94f);
				tipBg.raycastTarget = false;
				var tpad = Get<VerticalLayoutGroup>(tipRt.gameObject);
				tpad.padding = new RectOffset(16, 16, 10, 12);
				tpad.childControlWidth = tpad.childControlHeight = true;
				tpad.childForceExpandWidth = true;
				tpad.childForceExpandHeight = false;
				Get<ContentSizeFitter>(tipRt.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				Depth(tipBg, 1);
			}
			StrokeChild(tipRt, CRim, 12f);
			LowerCaption(tipRt);
			_tip = Txt(tipRt, "", 19f, CInk, FontStyles.Normal,
				TextAlignmentOptions.Capline, "Text");
			if (tipNew) _tip.lineSpacing = 14f;
			tipRt.gameObject.SetActive(false);

			// Measure-hint strip — under the action bar, bottom edge of the stage.
			var hintRt = UiRect("Hint", _mid, true);
			var hintNew = _fresh;
			// The hint has no card: the text component sits on the rect itself, a 30 px strip 14
			// px above the bottom, below the action bar's 38 px offset.
			_hint = Get<TextMeshProUGUI>(hintRt.gameObject);
			if (hintNew)
			{
				hintRt.anchorMin = new Vector2(0f, 0f);
				hintRt.anchorMax = new Vector2(1f, 0f);
				hintRt.pivot = new Vector2(0.5f, 0f);
				hintRt.anchoredPosition = new Vector2(0, 14f);
				hintRt.sizeDelta = new Vector2(0f, 30f);
				if (banglaFont) _hint.font = banglaFont;
				_hint.fontSize = 17f;
				_hint.color = Fade(CStageInk, 0.6f);
				_hint.alignment = TextAlignmentOptions.Midline;
				_hint.raycastTarget = false;
			}
		}

		private void ShowFlash(string title, string sub, float time)
		{
			HideFlash();
		}

		private void HideFlash()
		{
			// Clearing _flashT resets the flash timer, and the text's parent is the Flash card
			// that gets deactivated.
			_flashT = 0f;
			if (_flash) _flash.transform.parent.gameObject.SetActive(false);
		}

		private void ShowResult(string s, int tone)
		{
			if (!_resultBox) return;
			if (string.IsNullOrEmpty(s)) { HideResult(); return; }
			// Tone 2 gives the bad stroke and a reddish background, tone 1 the good ones, and any
			// other value the accent stroke and the default background.
			Color stroke = tone == 2 ? CBad : tone == 1 ? CGood : CAccent;
			if (_resultStroke) _resultStroke.color = stroke;
			if (_resultBg) _resultBg.color = tone == 2 ? Hex("2a1418", 0.94f)
				: tone == 1 ? Hex("10261b", 0.94f)
				: Hex("0a0b1c", 0.92f);
			SetText(_result, s);
			// _resultT starts the result countdown, and ShowTip keeps the tip hidden while it is
			// above zero.
			_resultT = resultSeconds;
			bool wasActive = _resultBox.gameObject.activeSelf;
			_resultBox.gameObject.SetActive(true);
			// The tip shares the caption anchor, so it is hidden while a result shows.
			if (_tip) _tip.transform.parent.gameObject.SetActive(false);
			// Outside play mode no tweens run, so the final scale and alpha are set directly.
			if (!Application.isPlaying)
			{
				_resultBox.localScale = Vector3.one;
				if (_resultGroup) _resultGroup.alpha = 1f;
				return;
			}
			// Killing the box's tweens also cancels a pending HideResult delayed call, since that
			// call is targeted at the box, so an in-flight hide cannot switch off the new result.
			_resultBox.DOKill();
			if (_resultGroup) _resultGroup.DOKill();
			// An already visible popup gets a 6% punch over 0.35 s to mark the new text; a hidden
			// one grows from 0.6 to 1 with OutBack over 0.45 s while fading in over 0.25 s.
			if (wasActive)
			{
				_resultBox.localScale = Vector3.one;
				_resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
				if (_resultGroup) _resultGroup.alpha = 1f;
				return;
			}
			_resultBox.localScale = Vector3.one * 0.6f;
			_resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
			if (_resultGroup)
			{
				_resultGroup.alpha = 0f;
				_resultGroup.DOFade(1f, 0.25f);
			}
		}

		private void HideResult()
		{
			// _resultT is zeroed first so the ShowTip call at the end is allowed to bring the tip
			// back.
			_resultT = 0f;
			if (!_resultBox) return;
			_resultBox.DOKill();
			if (_resultGroup) _resultGroup.DOKill();
			// In edit mode, or when the popup is already hidden, it is switched off at once with
			// no animation.
			if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
			{
				_resultBox.gameObject.SetActive(false);
				ShowTip(_tipText);
				return;
			}
			var box = _resultBox;
			box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
			if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
			// The 0.2 s delay matches the shrink and fade, and the box is tested again because it
			// may be destroyed by then; SetTarget lets DOKill on the box cancel this call.
			DOVirtual.DelayedCall(0.2f, () =>
			{
				if (box) box.gameObject.SetActive(false);
				ShowTip(_tipText);
			}).SetTarget(box);
		}

		private Pill ActionButton(string text, UnityAction onClick)
		{
			var p = MakePill(_actionBar, text, 1, onClick, 21f);
			// A 58 px height fits the 74 px bar exactly once its 8 px top and bottom padding are
			// taken off.
			SizeButton(p, -1f, 58f);
			SetPillOn(p, false);
			// New buttons start hidden and switched off; only ShowActions makes them visible.
			if (p.button) p.button.gameObject.SetActive(false);
			_actions.Add(p);
			return p;
		}

		private void ShowActions(params Pill[] list)
		{
			// Every registered button is shown only if it appears in list, so calling with no
			// arguments hides them all; null entries and entries without a button are skipped.
			foreach (var a in _actions)
			{
				if (a == null || !a.button) continue;
				a.button.gameObject.SetActive(System.Array.IndexOf(list, a) >= 0);
			}
		}

		/// <summary>Moves an element from the legacy caption slot onto the caption anchor;
		/// any other position is left as it is.</summary>
		private static void LowerCaption(RectTransform rt)
		{
			// Mathf.Approximately allows for float error when comparing against the 172 slot.
			if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172f)) return;
			rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
		}

		private void ShowTip(string s)
		{
			// The text is stored even when there is no tip card, so HideResult can restore it
			// later.
			_tipText = s;
			if (!_tip) return;
			// Text is only set when the card is shown, so a suppressed tip keeps its old text
			// until it reappears.
			bool show = !string.IsNullOrEmpty(s) && _resultT <= 0f;
			_tip.transform.parent.gameObject.SetActive(show);   // Tip/ card wrapper
			if (show) SetText(_tip, s);
		}

		private void ShowModeUI(int m)
		{
			// Modes 0 to 3 each have a control root, a pane and a tab; any m outside that range
			// hides all of them, and tabs beyond _tabCards.Count are skipped.
			for (int i = 0; i < 4; i++)
			{
				if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
				if (_panes[i]) _panes[i].SetActive(i == m);
				if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
			}
			// A normalized position of 1 is the top of the vertical scroll.
			if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
		}

		private void Depth(Image img, int kind)
		{
			if (!img) return;
			var g = Get<AtomicGradient>(img.gameObject);
			// Kind 0 gives top light 0.10 and bottom dark 0.45, kind 2 gives 0.30 and 0.30, and
			// any other kind gives 0.14 and 0.34.
			g.topLight = kind == 2 ? 0.30f : kind == 0 ? 0.10f : 0.14f;
			g.bottomDark = kind == 2 ? 0.30f : kind == 0 ? 0.45f : 0.34f;
			// Shadows are added only when none exist, so repeated builds do not stack them. Kind 2
			// gets only a 2 px near shadow; other kinds add a faded far shadow, 10 px for kind 0
			// and 7 px otherwise.
			if (!img.GetComponent<Shadow>())
			{
				var near = img.gameObject.AddComponent<Shadow>();
				near.effectColor = CDrop;
				near.effectDistance = kind == 2 ? new Vector2(0, -2f) : new Vector2(0, -3f);
				if (kind != 2)
				{
					var far = img.gameObject.AddComponent<Shadow>();
					far.effectColor = Fade(CDrop, 0.45f);
					far.effectDistance = kind == 0 ? new Vector2(0, -10f) : new Vector2(0, -7f);
				}
			}
			// Kind 2 stays flat, with no bevel layer.
			if (kind == 2) return;
			var rt = UiRect("Bevel", img.rectTransform, true);
			var layer = Get<Image>(rt.gameObject);
			if (!_fresh) return;
			Stretch(rt, 0, 0, 0, 0);
			// ignoreLayout keeps the card's layout group from placing the bevel, which instead
			// stretches over the whole image.
			Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
			layer.sprite = Bevel;
			layer.type = Image.Type.Sliced;
			// Copying the parent's multiplier makes the bevel's sliced corners match the
			// background's.
			layer.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
			layer.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
			layer.raycastTarget = false;
			// Sibling index 0 draws the bevel before the other children, behind the text and
			// stroke.
			rt.SetSiblingIndex(0);
		}

		private RectTransform Card(Transform parent, string objName, Color color, float radius,
			RectOffset pad, float spacing)
		{
			var rt = UiRect(objName, parent, true);
			bool fresh = _fresh;
			var bg = Get<Image>(rt.gameObject);
			if (fresh)
			{
				bg.sprite = Round;
				bg.type = Image.Type.Sliced;
				// Corner scale is 32 / radius, so radius 12 gives about 2.67 and radius 14 about
				// 2.29.
				bg.pixelsPerUnitMultiplier = 32f / radius;
				bg.color = color;
				var box = VLayout(rt, spacing, pad);
				box.childAlignment = TextAnchor.UpperLeft;
				Depth(bg, 1);
			}
			StrokeChild(rt, CRim, radius);
			return rt;
		}

		private RectTransform InfoCard(Transform parent, string title)
		{
			var card = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
			// The heading is added only for a non-empty title, in ink faded to 65%.
			if (!string.IsNullOrEmpty(title))
				Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold,
					TextAlignmentOptions.CaplineLeft, "Heading");
			return card;
		}

		private RectTransform InfoBlock(Transform parent, string objName)
		{
			// A card with a larger radius and more padding than InfoCard, in the CInfoCard colour
			// and with no heading.
			return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
		}

		private void Section(Transform parent, string title)
		{
			// Writes a heading straight into parent with no card around it, at 62% ink alpha.
			Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold,
				TextAlignmentOptions.CaplineLeft, "Heading");
		}
	}
}
