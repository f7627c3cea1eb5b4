using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Skins the bottom strip's section buttons into the theme's floating pills.
//
// The strip code (BottomTabController, BottomPanelButton) owns each slot's
// Image, so instead of drawing into it a child of the button is parked first
// in its hierarchy, and the layout skips it (ignoreLayout). Each button is
// converted once. The active button is read from the controller and written
// as each key's forceOn, so the shared HudSkinKey logic handles press,
// release, drop and glow.
[DisallowMultipleComponent]
public class HudSkinSectionBar : MonoBehaviour
{
    public BottomTabController controller;

    //   normal  face for slots off the current section
    //   hover   face for the pointer over one
    //   on      face for the current section's slot
    //   drop    slip behind every pill
    //   soft    the soft rimless shadow
    //   glow    the active pill's halo
    public Sprite normalSprite, hoverSprite, onSprite, dropSprite, softSprite, glowSprite;

    public Color dropColor    = Color.black;
    public Color onDropColor  = Color.black;
    public Color shadowColor  = new Color(0, 0, 0, 0.35f);
    public Color glowColor    = new Color(0.25f, 0.84f, 0.86f, 0.28f);
    public Color inkColor     = Color.white;
    public Color onInkColor   = Color.white;

    // Pill size in design pixels, scaled to the screen by Design().
    public float pillHeight = 48f;
    public float padX       = 22f;
    public float minWidth   = 120f;
    public float glowBlur   = 12f;      // px the glow's halo extends beyond a pill

    public float hoverLift  = 1.0f;     // px raised on hover
    public float pressDrop  = 2f;       // px left down when pressed
    public float pixelsPerUnit = 3f;

    /// <summary>
    /// These are private fields of the strip classes, read by name. If one is renamed, the lookup
    /// returns null. The null checks then treat no button as current, text as missing, or the hit
    /// area as untouched.
    /// </summary>
    static readonly FieldInfo CurrentField = typeof(BottomTabController)
        .GetField("_currentButton", BindingFlags.Instance | BindingFlags.NonPublic);

    static readonly FieldInfo TextField  = typeof(BottomPanelButton)
        .GetField("m_Text", BindingFlags.Instance | BindingFlags.NonPublic);

    static readonly FieldInfo ImageField = typeof(BottomPanelButton)
        .GetField("m_Image", BindingFlags.Instance | BindingFlags.NonPublic);

    // Factor that turns design pixels (1440x860) into the transform's local units.
    float Design(Transform t)
    {
        float lossy = Mathf.Abs(t.lossyScale.y);
        // The smaller ratio keeps the pills inside the screen. For example, 2880x1080 gives min(2,
        // 1.256) = 1.256.
        float screen = Mathf.Min(Screen.width / 1440f, Screen.height / 860f);
        // Dividing by lossyScale cancels the parents' scaling. A zero scale falls back to 1 so the
        // division never blows up.
        return lossy > 1e-6f ? screen / lossy : 1f;
    }

    void LateUpdate()
    {
        BottomPanelButton current = controller && CurrentField != null
            ? CurrentField.GetValue(controller) as BottomPanelButton : null;

        foreach (BottomPanelButton button in GetComponentsInChildren<BottomPanelButton>(true))
        {
            // Inactive buttons are neither built nor resized until they are shown.
            if (!button.gameObject.activeInHierarchy) continue;

            HudSkinKey key = button.GetComponent<HudSkinKey>();
            // The HudSkinKey left by Build marks a button as already converted, so each one is
            // built only once.
            if (!key) key = Build(button);
            if (!key) continue;

            // Written every frame, so a change of section moves the "on" face with no event from
            // the controller.
            key.forceOn = button == current;

            TMP_Text text = TextField?.GetValue(button) as TMP_Text;
            float scale = Design(button.transform);
            float textWidth = text ? text.preferredWidth : 0f;
            // The text's preferredWidth is already in local units, so only the design constants
            // are scaled. For example, with scale 1.5, padX 22 and text 100, the width is max(180,
            // 166) = 180.
            float width = Mathf.Max(minWidth * scale, textWidth + padX * 2f * scale);
            float height = pillHeight * scale;

            LayoutElement le = button.GetComponent<LayoutElement>();
            if (!le) le = button.gameObject.AddComponent<LayoutElement>();
            // Writes happen only on change, so the layout is not rebuilt every frame.
            if (!Mathf.Approximately(le.preferredWidth, width)) le.preferredWidth = le.minWidth = width;
            if (!Mathf.Approximately(le.preferredHeight, height)) le.preferredHeight = le.minHeight = height;

            RectTransform root = (RectTransform)key.lift.parent;
            // The pill root is sized in design pixels and then scaled by localScale. Dividing the
            // width by scale undoes the scaling applied earlier.
            Vector2 size = new Vector2(width / scale, pillHeight);
            if (root.sizeDelta != size)
            {
                root.sizeDelta = size;
                foreach (RectTransform part in root)
                {
                    // The soft shadow gets 16px and the glow twice its blur, so their halos extend
                    // past the face on every side.
                    float grow = part.name == "Soft" ? 16f : part.name == "Glow" ? glowBlur * 2f : 0f;
                    part.sizeDelta = size + new Vector2(grow, grow);
                    foreach (RectTransform child in part)
                        if (child.name == "Face") child.sizeDelta = size;
                }
            }
            if (!Mathf.Approximately(root.localScale.x, scale)) root.localScale = Vector3.one * scale;

            if (text)
            {
                Color ink = key.forceOn ? onInkColor : inkColor;
                if (text.color != ink) text.color = ink;
            }
        }
    }

    Image Part(string partName, Transform parent, Sprite sprite, Color color)
    {
        var go = new GameObject(partName, typeof(RectTransform)) { layer = parent.gameObject.layer };
        go.transform.SetParent(parent, false);
        Image img = go.AddComponent<Image>();
        img.sprite = sprite;
        // Sliced only when the sprite has borders. A borderless sprite sliced would just stretch.
        img.type = sprite && sprite.border.sqrMagnitude > 0f ? Image.Type.Sliced : Image.Type.Simple;
        img.pixelsPerUnitMultiplier = pixelsPerUnit;
        img.color = color;
        // Decorations must not take clicks; hits go to the button's own Image.
        img.raycastTarget = false;
        return img;
    }

    HudSkinKey Build(BottomPanelButton button)
    {
        // The button's own Image stays as an invisible hit area.
        Image own = ImageField?.GetValue(button) as Image;
        if (own)
        {
            own.sprite = null;
            // Fully transparent but still enabled and raycastable, so clicks still land on the
            // button. KeepImageClear tells the strip code not to repaint it.
            own.color = new Color(1f, 1f, 1f, 0f);
            own.enabled = true;
            own.raycastTarget = true;
        }
        button.KeepImageClear = true;

        foreach (Shadow s in button.GetComponentsInChildren<Shadow>(true)) s.enabled = false;
        // Matched by type name, so no reference to that type is needed; its pop effect would fight
        // the lift animation.
        foreach (MonoBehaviour m in button.GetComponents<MonoBehaviour>())
            if (m && m.GetType().Name == "ButtonClickPop") m.enabled = false;

        var root = new GameObject("SkinKey", typeof(RectTransform));
        root.layer = button.gameObject.layer;
        var rootRect = (RectTransform)root.transform;
        rootRect.SetParent(button.transform, false);
        // First sibling draws behind the label. ignoreLayout keeps the strip's layout group from
        // sizing or placing it.
        rootRect.SetAsFirstSibling();
        root.AddComponent<LayoutElement>().ignoreLayout = true;

        // Creation order is drawing order: soft shadow, glow, drop, then the face on top.
        Image soft = Part("Soft", rootRect, softSprite, shadowColor);
        soft.rectTransform.anchoredPosition = new Vector2(0f, -5f);
        Image glow = Part("Glow", rootRect, glowSprite, glowColor);
        glow.gameObject.SetActive(false);
        Image drop = Part("Drop", rootRect, dropSprite, dropColor);
        drop.rectTransform.anchoredPosition = new Vector2(0f, -3f);

        var lift = (RectTransform)new GameObject("Lift", typeof(RectTransform)) { layer = root.layer }.transform;
        lift.SetParent(rootRect, false);
        Image face = Part("Face", lift, normalSprite, Color.white);

        HudSkinKey key = button.gameObject.AddComponent<HudSkinKey>();
        key.face = face;
        key.drop = drop;
        key.lift = lift;
        key.soft = soft.rectTransform;
        key.glow = glow.gameObject;
        key.normalSprite = normalSprite;
        key.hoverSprite = hoverSprite;
        key.onSprite = onSprite;
        key.dropColor = dropColor;
        key.onDropColor = onDropColor;
        // Empty ink array: the label colour is set by LateUpdate, not by the key.
        key.ink = new Graphic[0];
        key.hoverLift = hoverLift;
        key.pressDrop = pressDrop;
        return key;
    }
}
