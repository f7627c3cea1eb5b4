using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The HUD panel skin: the fonts, sprites, colours and sizes HUD chrome is drawn with - the
/// capsule for the bar and cards, round and pill keys in normal/hover/pressed states, wells,
/// progress tracks and fills, and white icons tinted by code.
/// </summary>
[Serializable]
public sealed class HudPanelSkin
{
  [Header("Fonts")]
  [Tooltip("The HUD caption font (Bijoy ANSI). Bangla text goes through MultiLangText like the rest of the HUD.")]
  public TMP_FontAsset banglaFont;
  [Tooltip("Numbers and Latin text: the HUD's Play-Bold.")]
  public TMP_FontAsset latinFont;

  [Header("Bar and cards (Hud_Capsule70)")]
  public Sprite capsule;

  [Header("Round keys (Hud_Key48_*)")]
  public Sprite keyNormal;
  public Sprite keyHover;
  public Sprite keyPressed;

  [Header("Pill key (Hud_Deck44P_*)")]
  public Sprite pillNormal;
  public Sprite pillHover;
  public Sprite pillPressed;

  [Header("Wells, tracks and fills")]
  [Tooltip("Inset well behind the page number (Hud_Well72).")]
  public Sprite well;
  [Tooltip("Rounded solid used for the scrollbar (Hud_Solid44_R22).")]
  public Sprite solid;
  public Sprite progressTrack;
  public Sprite progressFill;

  [Header("Icons (white, tinted by code)")]
  public Sprite backIcon;
  public Sprite closeIcon;
  public Sprite textbookIcon;
  public Sprite handnoteIcon;
  public Sprite videoIcon;

  [Header("Colors (HudSkinTheme)")]
  // Page: nearly black.
  public Color backdrop = new Color32(0x08, 0x16, 0x24, 245);
  // Headline / Bangla title: soft cool cyan-white.
  public Color ink = HudSkinTheme.Hex("#E3F3F5");
  // Body copy dims toward the interface teal.
  public Color mutedInk = HudSkinTheme.Hex("#93B4BD");
  public Color accent = HudSkinTheme.Hex("#3FD6DC");
  // Mint - open / safe state, and the bar's "Now" state.
  public Color brand = HudSkinTheme.Hex("#6FF0D6");
  // Peach - destructive / exit feels.
  public Color warning = HudSkinTheme.Hex("#FFB79A");
  // Deep brand-tinted progress-track base (unfilled state).
  public Color track = HudSkinTheme.Hex("#061C26");

  /// <summary>
  /// These values are in design pixels at the reference resolution, not in screen pixels.
  /// </summary>
  [Header("Sizes (design px, reference 1440 x 860 like the HUD)")]
  public float margin = 24f;
  public float barHeight = 70f;     // Hud_Capsule70 ratio - the whole bar and each card
  public float keySize = 48f;       // Hud_Key48_* round keys
  public float pillHeight = 44f;    // Hud_Deck44P_* pill key height
  public float iconSize = 22f;      // inlined glyphs
  public float captionSize = 22f;
  public float titleSize = 26f;
  public float numberSize = 20f;
  public float scrollbarWidth = 8f;  // the scrollbar's track is Hud_Solid44_R22, tinted
}
