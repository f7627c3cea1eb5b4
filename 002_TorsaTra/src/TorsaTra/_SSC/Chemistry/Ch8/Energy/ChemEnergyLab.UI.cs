/*
 * Builds and restyles the lab's uGUI controls: cards, tab cards, small tags, mode cards, pills and
 * pause buttons, plus the helpers that show or hide them. Each builder calls UiRect for its root
 * and does one-time setup (sprites, layout groups, button colours) only when _fresh is true
 * afterwards, while references, stroke children and click listeners are bound on every call.
 * Builders return handle objects (TabCard, Pill) or register PauseButton entries, and later state
 * changes go through the static Set* methods, which only recolour, relabel or toggle those
 * handles. Depth adds the shared gradient, shadow and bevel look to a background image.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
	public partial class ChemEnergyLab
	{
		// -------------------------------------------------------------- actions
		// Shows exactly the given action cards and hides the rest.
		void ShowActions(params Pill[] list)
		{
			// An empty list hides every card, because IndexOf returns -1 for each entry; null
			// entries and entries without a button are skipped.
			foreach (var b in _actions)
			{
				if (b == null || !b.button) continue;
				b.button.gameObject.SetActive(System.Array.IndexOf(list, b) >= 0);
			}
		}

		// Moves a caption that sits at the stock 172 down to CaptionY.
		static void LowerCaption(RectTransform rt)
		{
			// Only a caption still at exactly 172 (within float tolerance) moves, so a second call
			// on an already lowered caption leaves it where it is.
			if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172f)) return;
			rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
		}

		void ShowTip(string s)
		{
			// The text is kept in _tipText even when _tip is missing or hidden.
			_tipText = s;
			if (!_tip) return;
			// The tip stays hidden while _resultT is positive, and for null or empty text; the
			// parent object is toggled, so the tip's container hides along with it.
			bool show = !string.IsNullOrEmpty(s) && _resultT <= 0f;
			_tip.transform.parent.gameObject.SetActive(show);
			if (show) SetText(_tip, s);
		}

		void ShowModeUI(int m)
		{
			// One panel of buttons is live at a time.
			for (int i = 0; i < 4; i++)
			{
				// Any m outside 0..3 switches every root, pane and tab off; _tabCards may hold
				// fewer than four entries, so it is bounds-checked while the arrays are not.
				if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
				if (_panes[i]) _panes[i].SetActive(i == m);
				if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
			}
			// Scroll the side column back to the top.
			if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
		}

		// Colour-ramp depth (AtomicGradient, vertical): light on top, dark at the bottom.
		// Kind: 0 = action pill (strong), 1 = card (soft), 2 = flat panel (one shadow, no bevel).
		void Depth(Image img, int kind)
		{
			if (!img) return;
			// Worked values: kind 0 gets 0.10 top and 0.45 bottom, kind 1 gets 0.14 and 0.34, kind
			// 2 gets a flat 0.3 and 0.3.
			Get<AtomicGradient>(img.gameObject).topLight = kind == 2 ? 0.3f : (kind == 0 ? 0.10f : 0.14f);
			Get<AtomicGradient>(img.gameObject).bottomDark = kind == 2 ? 0.3f : (kind == 0 ? 0.45f : 0.34f);
			// Two-level stacked shadow wherever the owner didn't supply its own:
			// contact shadow (tight) + ambient shadow (wide, faint).
			if (!img.GetComponent<Shadow>())
			{
				// Because the check above looks for any Shadow, a second Depth call on the same
				// image adds no extra shadows.
				var contact = img.gameObject.AddComponent<Shadow>();
				contact.effectColor = CDrop;
				contact.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
				if (kind != 2)
				{
					var ambient = img.gameObject.AddComponent<Shadow>();
					ambient.effectColor = Fade(CDrop, 0.45f);
					ambient.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
				}
			}
			if (kind == 2) return;

			// Bevel overlay: 9-sliced, stretched over the card, placed as the first child.
			var bevelRt = UiRect("Bevel", img.rectTransform, true);
			var bevel = Get<Image>(bevelRt.gameObject);
			if (!_fresh) return;
			Stretch(bevelRt, 0f, 0f, 0f, 0f);
			Get<LayoutElement>(bevelRt.gameObject).ignoreLayout = true;
			bevel.sprite = Bevel;
			bevel.type = Image.Type.Sliced;
			bevel.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
			bevel.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
			bevel.raycastTarget = false;
			// As the first child it is drawn before the card's other children, so text and icons
			// stay on top of the bevel.
			bevelRt.SetSiblingIndex(0);
		}

		// ------------------------------------------------------------------ panel
		RectTransform Card(
			Transform parent,
			string objName,
			Color color,
			float radius,
			RectOffset pad,
			float spacing)
		{
			var rt = UiRect(objName, parent, true);
			// Kept in a local: calls below such as Depth create child objects of their own, after
			// which _fresh is re-read for those children.
			bool fresh = _fresh;
			var img = Get<Image>(rt.gameObject);
			if (fresh)
			{
				img.sprite = Round;
				img.type = Image.Type.Sliced;
				// A larger radius gives a smaller multiplier, which draws the sliced corners
				// bigger; radius 12 gives 32/12 ≈ 2.67, radius 16 gives 2.
				img.pixelsPerUnitMultiplier = 32f / radius;
				img.color = color;
				VLayout(rt, spacing, pad).childAlignment = TextAnchor.UpperLeft;
				Depth(img, 1);
			}
			// The stroke is bound on every call, not only on first build, so the outline tracks
			// the given colour and radius.
			StrokeChild(rt, CRim, radius);
			return rt;
		}

		// Soft information card for panel-level readouts.
		RectTransform InfoCard(Transform parent, string title)
		{
			// Padding is left, right, top, bottom: 14, 14, 12, 14.
			var rt = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
			if (!string.IsNullOrEmpty(title))
				Txt(rt, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold,
					TextAlignmentOptions.TopLeft, "Heading");
			return rt;
		}

		RectTransform InfoBlock(Transform parent, string objName)
		{
			// Slightly rounder (radius 14) and roomier than InfoCard, filled with CInfoCard
			// instead of CPanelCard, and without a heading.
			return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
		}

		void Section(Transform parent, string title)
		{
			Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold,
				TextAlignmentOptions.TopLeft, "Heading");
		}

		// A tall navigation card in the panel header row.
		TabCard MakeTabCard(Transform parent, string title, string tag, string sub,
			UnityAction onClick)
		{
			var rt = UiRect("Tab Card", parent, true);
			bool fresh = _fresh;
			var bg = Get<Image>(rt.gameObject);
			if (fresh)
			{
				bg.sprite = Round;
				bg.type = Image.Type.Sliced;
				bg.pixelsPerUnitMultiplier = 32f / 14f;
				bg.color = CardIdle;
				Depth(bg, 1);
			}

			// Soft glow (shown only when active).
			var glowRt = UiRect("Glow", rt, true);
			// Read again after the Glow UiRect, since the outer flag belongs to the card root.
			bool freshGlow = _fresh;
			var glow = Get<Image>(glowRt.gameObject);
			if (freshGlow)
			{
				// Inset by 1 on each side from the card edges; it is hidden until SetTabOn turns
				// it on.
				Stretch(glowRt, 1f, 1f, 1f, 1f);
				Get<LayoutElement>(glowRt.gameObject).ignoreLayout = true;
				glow.sprite = CardGlow;
				glow.type = Image.Type.Simple;
				glow.color = CAccent;
				glow.raycastTarget = false;
			}
			var stroke = StrokeChild(rt, CRim, 14f);

			if (fresh)
			{
				var row = Get<HorizontalLayoutGroup>(rt.gameObject);
				row.padding = new RectOffset(14, 12, 11, 12);
				row.spacing = 10f;
				row.childAlignment = TextAnchor.MiddleLeft;
				// The row sizes its children itself without forcing expansion, so the text column
				// (flex 1) takes the spare width and the chevron stays at its fixed 16.
				row.childControlWidth = row.childControlHeight = true;
				row.childForceExpandWidth = row.childForceExpandHeight = false;
			}

			var textCol = VBox(rt, 5f, "Text Column");
			if (_fresh) Flex(textCol.gameObject, 1f);

			var head = HBox(textCol, 8f, TextAnchor.MiddleLeft, "Head");
			var titleTxt = Txt(head, title, 19f, CInk, FontStyles.Bold,
				TextAlignmentOptions.MidlineLeft, "Title");
			if (_fresh) ((TMP_Text)titleTxt).textWrappingMode = TextWrappingModes.NoWrap;
			// The idle tag fill passed here is the same as SetTabOn's off state, so the first
			// SetTabOn(false) changes nothing visible.
			var tagBg = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
			var subTxt = Txt(textCol, sub, 16f, CMuted, FontStyles.Normal,
				TextAlignmentOptions.TopLeft, "Subtitle");

			// Right side: '>' chevron.
			var chevron = Txt(rt, ">", 24f, CMuted, FontStyles.Bold,
				TextAlignmentOptions.Center, "Chevron");
			if (_fresh)
			{
				((TMP_Text)chevron).textWrappingMode = TextWrappingModes.NoWrap;
				var le = Get<LayoutElement>(chevron.gameObject);
				le.minWidth = le.preferredWidth = 16f;
				le.flexibleWidth = 0f;
			}

			var b = Get<Button>(rt.gameObject);
			if (fresh)
			{
				b.targetGraphic = bg;
				var col = b.colors;
				// Channels above 1 combine with colorMultiplier 1.4 to brighten the idle fill on
				// hover instead of tinting it.
				col.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
				col.pressedColor = new Color(0.85f, 0.85f, 0.9f);
				col.colorMultiplier = 1.4f;
				col.fadeDuration = 0.15f;
				b.colors = col;
				b.navigation = new Navigation { mode = Navigation.Mode.None };
			}
			// The listener is added on every call, including calls on an object that already
			// existed. Earlier handlers are cleared first, so repeated builds keep one.
			b.onClick.RemoveAllListeners();
			b.onClick.AddListener(onClick);
			// Get is used for its side effect of making sure the component exists; the return
			// value is not needed.
			Get<AtomicCardFX>(rt.gameObject);

			var tc = new TabCard {
				bg = bg, stroke = stroke, glow = glow,
				tagBg = ((Component)tagBg).GetComponent<Image>(),
				title = titleTxt, tag = ((Component)tagBg).GetComponentInChildren<TextMeshProUGUI>(),
				sub = subTxt, chevron = chevron
			};
			// Starts every new handle in the off state so colours match whatever state the caller
			// applies later.
			SetTabOn(tc, false);
			return tc;
		}

		// Tab card active state: active fill, accent border, glow and chevron.
		static void SetTabOn(TabCard c, bool on)
		{
			// Each part is null-checked on its own, so a handle missing a glow or tag still
			// recolours the rest; a missing bg skips everything.
			if (c == null || !c.bg) return;
			c.bg.color = on ? CardActive : CardIdle;
			if (c.stroke) c.stroke.color = on ? CAccent : CRim;
			if (c.glow) c.glow.enabled = on;
			if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
			if (c.tag) c.tag.color = on ? CAccent : CMuted;
			if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
			if (c.title) c.title.color = on ? UnityEngine.Color.white : CInk;
		}

		// Tiny pill (swatch / formula chip) holding one text.
		RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
		{
			var rt = UiRect("Tag", parent, true);
			bool fresh = _fresh;
			var img = Get<Image>(rt.gameObject);
			if (fresh)
			{
				img.sprite = Round;
				img.type = Image.Type.Sliced;
				img.pixelsPerUnitMultiplier = 32f / 10f;
				img.color = bg;
				img.raycastTarget = false;
				var row = Get<HorizontalLayoutGroup>(rt.gameObject);
				row.childAlignment = TextAnchor.MiddleCenter;
				row.padding = new RectOffset(9, 9, 2, 2);
				row.childControlWidth = row.childControlHeight = true;
				row.childForceExpandWidth = row.childForceExpandHeight = false;
				var le = Get<LayoutElement>(rt.gameObject);
				le.flexibleWidth = 0f;
				// 26 = 22 for the text plus 2 + 2 vertical padding, so the pill height stays fixed
				// regardless of font metrics.
				le.preferredHeight = le.minHeight = 26f;
			}
			var t = Txt(rt, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
			if (fresh)
			{
				((TMP_Text)t).textWrappingMode = TextWrappingModes.NoWrap;
				((TMP_Text)t).lineSpacing = 0f;
				var le = Get<LayoutElement>(t.gameObject);
				le.preferredHeight = le.minHeight = 22f;
			}
			return rt;
		}

		// Equal-width row that fills the panel width.
		RectTransform ModeRow(Transform parent)
		{
			var rt = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
			if (_fresh)
			{
				var hl = rt.GetComponent<HorizontalLayoutGroup>();
				// Forced expansion splits the row width equally among children, which ModeCard's
				// flex 1 also relies on.
				hl.childForceExpandWidth = true;
				hl.childForceExpandHeight = true;
			}
			return rt;
		}

		// Big rounded mode choice: an optional icon above a label.
		Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
		{
			var rt = UiRect("Mode Card", parent, true);
			bool fresh = _fresh;
			var bg = Get<Image>(rt.gameObject);
			if (fresh)
			{
				bg.sprite = Round;
				bg.type = Image.Type.Sliced;
				bg.pixelsPerUnitMultiplier = 32f / 12f;
				Flex(rt.gameObject, 1f);
				var col = Get<VerticalLayoutGroup>(rt.gameObject);
				col.padding = new RectOffset(8, 8, 12, 12);
				col.spacing = 6f;
				col.childAlignment = TextAnchor.MiddleCenter;
				col.childControlWidth = col.childControlHeight = true;
				col.childForceExpandWidth = true;
				col.childForceExpandHeight = false;
				Depth(bg, 1);
			}
			var stroke = StrokeChild(rt, CRim, 12f);

			// A negative icon index builds a text-only card.
			if (icon >= 0)
			{
				var ic = UiRect("Icon", rt, true);
				bool freshIc = _fresh;
				var img = Get<Image>(ic.gameObject);
				if (freshIc)
				{
					var le = Get<LayoutElement>(ic.gameObject);
					le.preferredHeight = le.minHeight = 34f;
					img.sprite = IconSprite(icon);
					img.preserveAspect = true;
					img.raycastTarget = false;
				}
			}
			TextMeshProUGUI label = Txt(rt, text, 17f, CInk, FontStyles.Bold,
				TextAlignmentOptions.Center, "Text");
			var btn = Get<Button>(rt.gameObject);
			if (fresh)
			{
				btn.targetGraphic = bg;
				var col = btn.colors;
				col.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
				col.pressedColor = new Color(0.85f, 0.85f, 0.9f);
				col.colorMultiplier = 1.3f;
				col.fadeDuration = 0.15f;
				btn.colors = col;
				btn.navigation = new Navigation { mode = Navigation.Mode.None };
			}
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(onClick);
			Get<AtomicCardFX>(rt.gameObject);
			var p = new Pill {
				button = btn, fill = bg, stroke = stroke, label = label,
				group = Get<CanvasGroup>(rt.gameObject), style = 3
			};
			SetPillOn(p, false);
			return p;
		}

		// `size` drives the font; a style-0 pill's corner radius follows it.
		Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
		{
			var rt = UiRect("Button", parent, true);
			bool fresh = _fresh;
			var bg = Get<Image>(rt.gameObject);
			// For style 0 the radius is about half the pill's height; size 18 gives (22.5 + 18) ×
			// 0.5 = 20.25 and a multiplier of 32 / 20.25 ≈ 1.58. Every other style uses a fixed
			// 10.
			float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
			if (fresh)
			{
				bg.sprite = Round;
				bg.type = Image.Type.Sliced;
				bg.pixelsPerUnitMultiplier = 32f / radius;
				// Style 1 gets the flat look (gradient and one shadow, no bevel); other styles
				// stay plain.
				if (style == 1) Depth(bg, 2);
			}
			var stroke = StrokeChild(rt, CLine, radius);

			if (fresh)
			{
				var row = Get<HorizontalLayoutGroup>(rt.gameObject);
				row.padding = style == 0
					? new RectOffset(16, 16, 9, 10)
					: new RectOffset(12, 12, 8, 9);
				row.childAlignment = TextAnchor.MiddleCenter;
				row.childControlWidth = row.childControlHeight = true;
				row.childForceExpandWidth = row.childForceExpandHeight = false;
			}

			TextMeshProUGUI label = Txt(rt, text, size, CInk, FontStyles.Bold,
				TextAlignmentOptions.Center, "Text");
			if (fresh) ((TMP_Text)label).textWrappingMode = TextWrappingModes.NoWrap;

			var btn = Get<Button>(rt.gameObject);
			if (fresh)
			{
				btn.targetGraphic = bg;
				var col = btn.colors;
				col.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
				col.pressedColor = new Color(0.78f, 0.78f, 0.82f);
				// A white disabled colour keeps the fill unchanged; SetPillDisabled fades the
				// whole pill through the CanvasGroup alpha.
				col.disabledColor = UnityEngine.Color.white;
				col.fadeDuration = 0.08f;
				btn.colors = col;
				btn.navigation = new Navigation { mode = Navigation.Mode.None };
			}
			btn.onClick.RemoveAllListeners();
			// A null onClick still clears earlier handlers, leaving a button with no click action.
			if (onClick != null) btn.onClick.AddListener(onClick);
			Get<AtomicCardFX>(rt.gameObject);

			var p = new Pill {
				button = btn, fill = bg, stroke = stroke, label = label,
				group = Get<CanvasGroup>(rt.gameObject), style = style
			};
			SetPillOn(p, false);
			return p;
		}

		// --------- state -> colours
		static void SetPillOn(Pill p, bool on)
		{
			// Style 0 uses the plain card and line colours, style 1 the panel colours, and every
			// other style the card colours used by mode cards.
			if (p == null || !p.fill) return;
			if (p.style == 0)
			{
				p.fill.color = on ? CAccent : CCard;
				p.stroke.color = on ? CAccent : CLine;
				p.label.color = on ? UnityEngine.Color.white : CInk;
			}
			else if (p.style == 1)
			{
				p.fill.color = on ? CAccent : CPanelCard;
				p.stroke.color = on ? CAccent : CRim;
				p.label.color = on ? UnityEngine.Color.white : CStageInk;
			}
			else
			{
				p.fill.color = on ? CardActive : CardIdle;
				p.stroke.color = on ? CAccent : CRim;
				p.label.color = on ? UnityEngine.Color.white : CInk;
			}
		}

		static void SetPillText(Pill p, string text)
		{
			if (p == null || !p.label) return;
			p.label.text = P(text);
		}

		static void SetPillDisabled(Pill p, bool disabled)
		{
			if (p == null || !p.button) return;
			p.button.interactable = !disabled;
			// 0.4 alpha dims the label, fill and stroke together, because the CanvasGroup covers
			// all of them.
			p.group.alpha = disabled ? 0.4f : 1f;
		}

		// Rounded pause / resume control.
		void Pause(Transform parent)
		{
			var rt = UiRect("Pause Button", parent, true);
			bool fresh = _fresh;
			var bg = Get<Image>(rt.gameObject);
			if (fresh)
			{
				bg.sprite = Round;
				bg.type = Image.Type.Sliced;
				bg.pixelsPerUnitMultiplier = 32f / 12f;
				bg.color = CPause;
				var row = Get<HorizontalLayoutGroup>(rt.gameObject);
				row.padding = new RectOffset(14, 14, 11, 11);
				row.spacing = 10f;
				row.childAlignment = TextAnchor.MiddleCenter;
				row.childControlWidth = row.childControlHeight = true;
				row.childForceExpandWidth = row.childForceExpandHeight = false;
				Depth(bg, 1);
			}
			StrokeChild(rt, CRim, 12f);

			var ic = UiRect("Icon", rt, true);
			bool freshIc = _fresh;
			var img = Get<Image>(ic.gameObject);
			// The icon gets no sprite here; it stays blank until UpdatePauseUI assigns one, so
			// that call has to follow the build.
			if (freshIc)
			{
				var le = Get<LayoutElement>(ic.gameObject);
				le.preferredHeight = le.minHeight = le.preferredWidth = le.minWidth = 20f;
				img.preserveAspect = true;
				img.raycastTarget = false;
			}
			// The starting label is the same one UpdatePauseUI shows while not paused.
			var txt = Txt(rt, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
			if (_fresh) ((TMP_Text)txt).textWrappingMode = TextWrappingModes.NoWrap;

			var btn = Get<Button>(rt.gameObject);
			if (fresh)
			{
				btn.targetGraphic = bg;
				var col = btn.colors;
				col.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
				col.colorMultiplier = 1.3f;
				col.fadeDuration = 0.12f;
				btn.colors = col;
				btn.navigation = new Navigation { mode = Navigation.Mode.None };
			}
			// RemoveListener followed by AddListener leaves a single TogglePause handler even when
			// the same button is built again.
			btn.onClick.RemoveListener(TogglePause);
			btn.onClick.AddListener(TogglePause);
			Get<AtomicCardFX>(rt.gameObject);
			// Every pause button built is kept in the list so that UpdatePauseUI can update them
			// all together.
			_pauseBtns.Add(new PauseButton { icon = img, label = txt });
		}

		void TogglePause()
		{
			// Flips the shared flag first, then repaints all pause buttons from it.
			_paused = !_paused;
			UpdatePauseUI();
		}

		void UpdatePauseUI()
		{
			// Pause / play glyphs, painted once and persisted.
			var glPause = PersistSprite("sprite_icon_pause", () =>
				TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(10, UnityEngine.Color.white, 96), 0f);
			var glPlay = PersistSprite("sprite_icon_play", () =>
				TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(11, UnityEngine.Color.white, 96), 0f);
			foreach (var b in _pauseBtns)
			{
				// While paused the play glyph and its label are shown, and while running the pause
				// glyph; missing icons or labels are skipped one at a time.
				if (b.icon) b.icon.sprite = _paused ? glPlay : glPause;
				if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
			}
		}
	}
}
