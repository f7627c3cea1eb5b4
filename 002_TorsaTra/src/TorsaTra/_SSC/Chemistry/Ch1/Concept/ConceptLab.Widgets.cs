/*
 * Builds the lab's reusable UI widgets out of RectTransforms, Images, layout groups and text. Each
 * builder creates an object with UiRect and reads _fresh into a local straight away. Sprite,
 * layout and button styling is applied only inside those fresh branches, while text, click
 * listeners and the returned handle are produced on every call. The handles (Pill, SwitchRow,
 * TabCard, PauseButton) keep the graphics that the static setters later recolour, so selection and
 * on/off state change without rebuilding anything. Pause buttons are also kept in _pauseBtns, and
 * all of them share the single _paused flag.
 */
using System;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
  public partial class ConceptLab : MonoBehaviour
  {
    /// <summary>
    /// Recolours a tab card for the selected or idle state. bg is the only required part: a null
    /// card or a missing bg does nothing, and every other piece is skipped when absent.
    /// </summary>
    static void SetTabOn(TabCard c, bool on)
    {
      if (c == null || !c.bg) return;
      c.bg.color = on ? CardActive : CardIdle;
      if (c.stroke) c.stroke.color = on ? CAccent : CRim;
      if (c.glow) c.glow.enabled = on;
      if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
      if (c.tag) c.tag.color = on ? CAccent : CMuted;
      if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, .18f) : new Color(1, 1, 1, .06f);
      if (c.title) c.title.color = on ? Color.white : CInk;
    }

    // ---- styling primitives ----
    RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
    {
      var t = UiRect("Tag", parent);
      // Captured right after UiRect because _fresh is read again for later objects such as the
      // label. The local keeps this object's own answer for the branch at the end.
      bool fresh = _fresh;
      var img = Get<Image>(t.gameObject);
      if (fresh)
      {
        img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 3.2f; img.color = bg; img.raycastTarget = false;
        var h = Get<HorizontalLayoutGroup>(t.gameObject);
        h.childAlignment = TextAnchor.MiddleCenter; h.padding = new RectOffset(9, 9, 2, 2);
        h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
        // flexibleWidth 0 keeps the tag at its text width beside a flexing sibling. The height of
        // 26 equals the 22-high label plus 2 + 2 vertical padding.
        var tle = Get<LayoutElement>(t.gameObject); tle.flexibleWidth = 0; tle.preferredHeight = tle.minHeight = 26f;
      }
      var lab = Txt(t, text, 14, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
      if (fresh) { lab.textWrappingMode = TextWrappingModes.NoWrap; lab.lineSpacing = 0; var le = Get<LayoutElement>(lab.gameObject); le.preferredHeight = le.minHeight = 22f; }
      return t;
    }

    // ---- mode selector ----
    RectTransform ModeRow(Transform parent)
    {
      var row = HBox(parent, 8, TextAnchor.UpperLeft, "Mode Row");
      // Force-expanding both axes lets the mode cards share the row width equally and match each
      // other's height.
      if (_fresh) { var rh = row.GetComponent<HorizontalLayoutGroup>(); rh.childForceExpandWidth = true; rh.childForceExpandHeight = true; }
      return row;
    }
    /// <summary>
    /// Builds a selectable mode card with an optional icon above the label; a negative icon skips
    /// the icon child. It is returned as a Pill with style 3, which SetPillOn handles in its
    /// default branch (CardActive/CardIdle).
    /// </summary>
    Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
    {
      var t = UiRect("Mode Card", parent);
      bool fresh = _fresh;
      var img = Get<Image>(t.gameObject);
      if (fresh)
      {
        // 8/3 equals 32/12, which pairs with the 12 passed to StrokeChild below. The same 32/x
        // pairing appears elsewhere: 3.2 with 10 in MakePill, and 32/13 with the 26-high track.
        img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 8f / 3f; Flex(t.gameObject);
        var v = Get<VerticalLayoutGroup>(t.gameObject); v.padding = new RectOffset(8, 8, 12, 12); v.spacing = 6; v.childAlignment = TextAnchor.MiddleCenter; v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = true; v.childForceExpandHeight = false;
        Depth(img, 1);
      }
      var stroke = StrokeChild(t, CRim, 12);
      if (icon >= 0)
      {
        var iconRect = UiRect("Icon", t);
        bool f2 = _fresh;
        var iconImg = Get<Image>(iconRect.gameObject);
        if (f2) { var le = Get<LayoutElement>(iconRect.gameObject); le.preferredHeight = le.minHeight = 34f; iconImg.sprite = IconSprite(icon); iconImg.preserveAspect = true; iconImg.raycastTarget = false; }
      }
      var label = Txt(t, text, 17, CInk, FontStyles.Bold, TextAlignmentOptions.Center);
      var b = Get<Button>(t.gameObject);
      if (fresh)
      {
        b.targetGraphic = img;
        // Unity multiplies the tint by colorMultiplier, so a highlight comes to about 1.1 × 1.3 ≈
        // 1.43 and a press to 0.85 × 1.3 ≈ 1.1 of the base colour, with a 0.15 s fade.
        var c = b.colors; c.highlightedColor = new Color(1.1f, 1.1f, 1.15f); c.pressedColor = new Color(0.85f, 0.85f, 0.9f); c.colorMultiplier = 1.3f; c.fadeDuration = .15f; b.colors = c;
        // Navigation off stops keyboard or gamepad navigation from moving selection onto the card.
        b.navigation = new Navigation { mode = Navigation.Mode.None };
      }
      // The listener is added on every call, outside the fresh branch.
      b.onClick.AddListener(onClick);
      Get<AtomicCardFX>(t.gameObject);
      var p = new Pill { button = b, fill = img, stroke = stroke, label = label, group = Get<CanvasGroup>(t.gameObject), style = 3 };
      // Starts unselected, so the card shows idle colours until a caller selects it.
      SetPillOn(p, false);
      return p;
    }

    /// <summary>
    /// Generic pill button. style picks the corner value, the padding and the colour set SetPillOn
    /// uses: styles 0 and 1 have their own colours, and others share the card colours. A null
    /// onClick gives a button with no listener.
    /// </summary>
    Pill MakePill(Transform parent, string text, int style, UnityEngine.Events.UnityAction onClick, float size = 16f)
    {
      var t = UiRect("Button", parent);
      bool fresh = _fresh;
      var img = Get<Image>(t.gameObject);
      // wp is the corner value. For style 0 it grows with the font size: size 16 gives (20 + 18) ×
      // 0.5 = 19 and a multiplier of 32/19 ≈ 1.68. Other styles use 10, which gives 3.2.
      float wp = style == 0 ? (size * 1.25f + 18f) * .5f : 10;
      if (fresh) { img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / wp; if (style == 1) Depth(img, 2); }
      var stroke = StrokeChild(t, CLine, wp);
      if (fresh)
      {
        var h = Get<HorizontalLayoutGroup>(t.gameObject);
        // Style 0 has fixed padding. Other styles use 12 on both sides.
        h.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
        h.childAlignment = TextAnchor.MiddleCenter;
        h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
      }
      var label = Txt(t, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center);
      // NoWrap keeps the pill on one line, so the layout sizes it to the label's full width.
      if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
      var b = Get<Button>(t.gameObject);
      if (fresh)
      {
        b.targetGraphic = img;
        // A white disabledColor leaves the fill tint unchanged; SetPillDisabled dims the pill
        // through CanvasGroup alpha instead.
        var c = b.colors; c.highlightedColor = new Color(.92f, .92f, .95f); c.pressedColor = new Color(.78f, .78f, .82f); c.disabledColor = Color.white; c.fadeDuration = .08f; b.colors = c;
        b.navigation = new Navigation { mode = Navigation.Mode.None };
      }
      if (onClick != null) b.onClick.AddListener(onClick);
      Get<AtomicCardFX>(t.gameObject);
      var p = new Pill { button = b, fill = img, stroke = stroke, label = label, group = Get<CanvasGroup>(t.gameObject), style = style };
      SetPillOn(p, false); return p;
    }

    // Selected-state colours per style.
    static void SetPillOn(Pill p, bool on)
    {
      // A null pill, or one without a fill, is ignored.
      if (p == null || !p.fill) return;
      switch (p.style)
      {
        case 0:
          p.fill.color = on ? CAccent : CCard; p.stroke.color = on ? CAccent : CLine; p.label.color = on ? Color.white : CInk; break;
        case 1:
          p.fill.color = on ? CAccent : CPanelCard; p.stroke.color = on ? CAccent : CRim; p.label.color = on ? Color.white : CStageInk; break;
        default:
          p.fill.color = on ? CardActive : CardIdle; p.stroke.color = on ? CAccent : CRim; p.label.color = on ? Color.white : CInk; break;
      }
    }
    static void SetPillText(Pill p, string text) { if (p != null && p.label) p.label.text = P(text); }
    /// <summary>
    /// Disabling both blocks clicks and fades the whole pill, label and stroke included, to 40%
    /// through its CanvasGroup.
    /// </summary>
    static void SetPillDisabled(Pill p, bool disabled) { if (p == null || !p.button) return; p.button.interactable = !disabled; p.group.alpha = disabled ? 0.4f : 1f; }

    // Control-bar "pause" button — label + drawn pause/play glyph, swaps on toggle.
    void Pause(Transform parent)
    {
      var t = UiRect("Pause Button", parent);
      bool fresh = _fresh;
      var img = Get<Image>(t.gameObject);
      if (fresh)
      {
        img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 8f / 3f; img.color = CPause;
        var h = Get<HorizontalLayoutGroup>(t.gameObject);
        h.padding = new RectOffset(14, 14, 11, 11); h.spacing = 10; h.childAlignment = TextAnchor.MiddleCenter;
        h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
        Depth(img, 1);
      }
      StrokeChild(t, CRim, 12);
      // glyph
      var iconRect = UiRect("Icon", t);
      bool f2 = _fresh;
      var iconImg = Get<Image>(iconRect.gameObject);
      // The icon gets a fixed 20×20 box but no sprite here. UpdatePauseUI assigns the sprite, so
      // it has to run after the buttons are built for the glyph to appear.
      if (f2) { var le = Get<LayoutElement>(iconRect.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f; iconImg.preserveAspect = true; iconImg.raycastTarget = false; }
      var label = Txt(t, "থামান", 19, CInk, FontStyles.Bold, TextAlignmentOptions.Midline);
      if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
      var b = Get<Button>(t.gameObject);
      if (fresh)
      {
        b.targetGraphic = img;
        var c = b.colors; c.highlightedColor = new Color(1.12f, 1.12f, 1.15f); c.colorMultiplier = 1.3f; c.fadeDuration = .12f; b.colors = c;
        b.navigation = new Navigation { mode = Navigation.Mode.None };
      }
      // Every pause button flips the same _paused flag. Registering it in _pauseBtns lets
      // UpdatePauseUI keep all of them in step.
      b.onClick.AddListener(TogglePause);
      Get<AtomicCardFX>(t.gameObject);
      _pauseBtns.Add(new PauseButton { icon = iconImg, label = label });
    }
    void TogglePause() { _paused = !_paused; UpdatePauseUI(); }
    /// <summary>
    /// Shows the opposite action. When paused, each button gets the play glyph and the label
    /// "চালান" (run); when running, it gets the pause glyph and "থামান" (pause). Sprites come
    /// through PersistSprite by name, with a lambda that paints the glyph.
    /// </summary>
    void UpdatePauseUI()
    {
      var pause = PersistSprite("sprite_icon_pause", () => RadioactiveIcons.Paint(10, Color.white, 96));
      var play = PersistSprite("sprite_icon_play", () => RadioactiveIcons.Paint(11, Color.white, 96));
      foreach (var b in _pauseBtns)
      {
        if (b.icon) b.icon.sprite = _paused ? play : pause;
        if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
      }
    }

    // On/off switch row: label, state text and a switch down the right
    SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
    {
      var row = UiRect("Switch Row", parent);
      bool fresh = _fresh;
      var img = Get<Image>(row.gameObject);
      if (fresh)
      {
        img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 8f / 3f; img.color = CPanelCard;
        var h = Get<HorizontalLayoutGroup>(row.gameObject);
        h.padding = new RectOffset(14, 12, 10, 10); h.spacing = 10; h.childAlignment = TextAnchor.MiddleLeft;
        h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
        Depth(img, 1);
      }
      StrokeChild(row, CRim, 12);
      var label = Txt(row, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
      // The label flexes to fill the free width, which pushes the state text and the switch to the
      // right edge.
      if (_fresh) Flex(label.gameObject);
      var state = Txt(row, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
      if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;
      // Switch: a small pill "track" with a knob that slides left ↔ right.
      var track = UiRect("Track", row);
      bool ff = _fresh;
      var tImg = Get<Image>(track.gameObject);
      if (ff)
      {
        var le = Get<LayoutElement>(track.gameObject);
        le.preferredWidth = le.minWidth = 46f; le.preferredHeight = le.minHeight = 26f;
        // 13 is half of the 26 px track height, so the track's ends come out fully rounded.
        tImg.sprite = Round; tImg.type = Image.Type.Sliced; tImg.pixelsPerUnitMultiplier = 32f / 13f; tImg.raycastTarget = false;
      }
      var knob = UiRect("Knob", track);
      bool fk = _fresh;
      var kImg = Get<Image>(knob.gameObject);
      if (fk)
      {
        // Anchored to the track's left middle, so the anchoredPosition.x set in SetSwitch is
        // measured from the left edge.
        knob.anchorMin = knob.anchorMax = new Vector2(0, .5f); knob.pivot = new Vector2(.5f, .5f);
        knob.sizeDelta = new Vector2(20f, 20f);
        kImg.sprite = Round; kImg.color = Color.white; kImg.raycastTarget = false;
      }
      // The whole row is the button. The track and knob have raycastTarget off, so they don't
      // catch clicks meant for the row.
      var b = Get<Button>(row.gameObject);
      if (fresh) { b.targetGraphic = img; b.navigation = new Navigation { mode = Navigation.Mode.None }; }
      b.onClick.AddListener(onClick);
      var sw = new SwitchRow { track = tImg, knob = knob, state = state };
      // Starts off; callers change it with SetSwitch.
      SetSwitch(sw, false);
      return sw;
    }
    static void SetSwitch(SwitchRow s, bool on)
    {
      if (s == null || !s.track) return;
      s.track.color = on ? Hex("2fbf71") : Hex("3a3f55");                                  // green when on
      // With a 46-wide track and a 20-wide knob, centre x 13 spans 3–23 and 33 spans 23–43. That
      // leaves 3 px at each end, matching the 3 px above and below inside the 26-high track.
      if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);              // slide knob
      if (s.state) { s.state.text = P(on ? "চালু" : "বন্ধ"); s.state.color = on ? Hex("2fbf71") : CMuted; }
    }

    // Info-panel content rows.
    TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
    {
      // Returns the value text rather than the row, so callers can rewrite the value in place.
      var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Info Row");
      var dotRect = UiRect("Dot", row);
      bool fresh = _fresh;
      var dotImg = Get<Image>(dotRect.gameObject);
      // A fully transparent dot colour gives the dot size 0, so the row effectively starts with
      // the label, though the 8 px spacing still applies.
      if (fresh) { var le = Get<LayoutElement>(dotRect.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0 ? 12 : 0; dotImg.sprite = Round; dotImg.color = dot; dotImg.raycastTarget = false; }
      var lab = Txt(row, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
      if (_fresh) Flex(lab.gameObject);
      var val = Txt(row, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
      if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
      return val;
    }
    void InfoHeader(Transform parent, string eyebrow, string tag, string title)
    {
      var col = UiRect("Info Header", parent);
      // Only a fresh header gets the vertical layout, and childAlignment is set on the group it
      // returns.
      if (_fresh) VLayout(col, 6, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
      var top = HBox(col, 8, TextAnchor.MiddleLeft, "Top");
      var eb = Txt(top, eyebrow, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
      // The eyebrow flexes so the tag sits at the right end of the top line.
      if (_fresh) Flex(eb.gameObject);
      SmallTag(top, tag, CMuted, new Color(1, 1, 1, .07f));
      var tt = Txt(col, title, 27, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
      if (_fresh) tt.lineSpacing = 18;
    }
    /// <summary>
    /// Adds one card per item, in order: a numbered badge followed by wrapping text, with numbering
    /// starting at 1 through i + 1. An empty array adds nothing.
    /// </summary>
    void PointCards(Transform parent, string[] items)
    {
      for (int i = 0; i < items.Length; i++)
      {
        var t = UiRect("Point Card", parent);
        // Read inside the loop so each card uses the value from its own UiRect.
        bool fresh = _fresh;
        var bg = Get<Image>(t.gameObject);
        if (fresh)
        {
          bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 8f / 3f; bg.color = CInfoCard;
          var h = Get<HorizontalLayoutGroup>(t.gameObject);
          h.padding = new RectOffset(12, 14, 12, 12); h.spacing = 12; h.childAlignment = TextAnchor.UpperLeft;
          h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
          Depth(bg, 1);
        }
        StrokeChild(t, CRim, 12);
        // numbered badge — a teal circle with the number
        var badge = UiRect("Number", t);
        bool fb = _fresh;
        var numBg = Get<Image>(badge.gameObject);
        if (fb) { var le = Get<LayoutElement>(badge.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30; numBg.sprite = Round; numBg.color = CTeal; numBg.raycastTarget = false; Depth(numBg, 2); }
        var num = Txt(badge, ConceptContent.Bn(i + 1), 17, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center);
        // The number stretches over the 30 px badge and is centred in it.
        if (fb) { Stretch(num.rectTransform); num.textWrappingMode = TextWrappingModes.NoWrap; }
        var lt = Txt(t, items[i], 19, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft);
        // Flex lets the text take the width left over after the badge, the spacing and the
        // padding.
        if (_fresh) { Flex(lt.gameObject); lt.lineSpacing = 18; }
      }
    }
  }
}
