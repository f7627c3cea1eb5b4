/*
 * Builds shared UI pieces in code: two procedural RGBA textures drawn from a rounded-rectangle
 * distance field, a fixed-size helper for pill buttons, a rounded slider and a minus/value/plus
 * stepper row. The control builders create each child through UiRect and then read _fresh right
 * away. Layout, sprite and colour setup runs only when that flag is true, so calling a builder
 * again keeps the settings it already has. MakeStepper reuses SizeButton to give both of its pills
 * a fixed size.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    // ---------- UI building helpers: simulator (widgets, slider) ----------

    public partial class FossilLab
    {
        // ---------- REUSABLE CONTROLS: shared building pieces ----------

        private static Texture2D BevelTexture()
        {
            // Signed distance to a rounded box with half-extents hw-32 (2 px) and corner radius
            // 32. This makes a 68 px square that is nearly a circle with short flat sides. d is
            // negative inside the shape and positive outside it.
            const int n = 68;
            float hw = n / 2f;
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear; tex.name = "IsoBevel";
            var px = new Color[n * n];
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
            {
                float dx = Mathf.Abs(x + 0.5f - hw) - (hw - 32f), dy = Mathf.Abs(y + 0.5f - hw) - (hw - 32f);
                float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - 32f;
                // platform is an antialiased inside mask that fades over about one pixel at the
                // edge. depth is how far a pixel lies inside the rim, and the tint decays with it.
                float platform = Mathf.Clamp01(0.5f - d);
                float depth = Mathf.Max(0f, -d);
                // Highlight on the upper half, a soft cool shade on the lower half.
                float side = Mathf.Clamp((y + 0.5f - hw) / 32f, -1f, 1f);
                Color tint;
                // Worked example: pixel (33, 67) at the top edge gives dy=31.5 and d=-0.5, so
                // platform=1, depth=0.5 and side=1. The highlight alpha is
                // 0.34·e^(-0.14)+0.08·e^(-0.04) ≈ 0.37. At the centre the depth is 33.5, so the
                // tint is almost transparent.
                if (side > 0f)
                {
                    float a = 0.34f * Mathf.Exp(-depth / 3.5f) + 0.08f * Mathf.Exp(-depth / 14f);
                    tint = new Color(1f, 1f, 1f, a * Mathf.SmoothStep(0f, 1f, side) * platform);
                }
                else
                {
                    float a = 0.40f * Mathf.Exp(-depth / 5f);
                    tint = new Color(0f, 0.01f, 0.05f, a * Mathf.SmoothStep(0f, 1f, -side) * platform);
                }
                px[y * n + x] = tint;
            }
            // Apply(false, false) uploads the pixels without mipmaps and leaves the texture
            // readable.
            tex.SetPixels(px); tex.Apply(false, false); return tex;
        }

        private static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear; tex.name = "IsoCardGlow";
            var px = new Color[w * h];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
            {
                // Half-extents 114×18 plus radius 14 equal exactly 128×32, so the rounded mask
                // fills the whole 256×64 texture. Only its corners are cut away with a 14 px
                // radius.
                float dx = Mathf.Abs(x + 0.5f - 128f) - 114f, dy = Mathf.Abs(y + 0.5f - 32f) - 18f;
                float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) + Mathf.Min(Mathf.Max(dx, dy), 0f) - 14f;
                float mask = Mathf.Clamp01(0.5f - d);
                // Examples: x=0 gives bloom 1, x≈128 gives 0.5^1.6 ≈ 0.33, and x=255 gives 0. Peak
                // alpha is therefore 0.32 at the left edge.
                float bloom = Mathf.Pow(1f - x / (w - 1f), 1.6f);      // strongest at the left edge
                px[y * w + x] = new Color(1f, 1f, 1f, mask * bloom * 0.32f);
            }
            tex.SetPixels(px); tex.Apply(false, false); return tex;
        }

        /// <summary>
        /// Sets min and preferred size to the same values so the layout can neither shrink nor
        /// widen the button. flexibleWidth 0 stops it from taking spare row width. Returns quietly
        /// when the pill or its button is missing.
        /// </summary>
        private static void SizeButton(Pill p, float w, float h)
        {
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }

        // A thin translucent rail with a coloured fill and a round white thumb.
        private Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityAction<float> onChange)
        {
            // f is copied at once because every later UiRect call sets _fresh for its own child.
            // The slider's own settings at the end depend on whether the root was new.
            var root = UiRect(objName, parent, true);
            bool f = _fresh;
            if (f) { var le = Get<LayoutElement>(root.gameObject); le.minHeight = le.preferredHeight = 40f; }

            var bg = UiRect("Background", root, true);
            bool bgFresh = _fresh;
            var bgImg = Get<Image>(bg.gameObject);
            if (bgFresh)
            {
                bg.anchorMin = new Vector2(0f, 0.5f); bg.anchorMax = new Vector2(1f, 0.5f); bg.pivot = new Vector2(0.5f, 0.5f);
                bg.sizeDelta = new Vector2(0f, 12f); bg.anchoredPosition = Vector2.zero;
                bgImg.sprite = Round; bgImg.type = Image.Type.Sliced; bgImg.pixelsPerUnitMultiplier = 16f / 3f;
                bgImg.color = new Color(1f, 1f, 1f, 0.12f);
            }

            var fillArea = UiRect("Fill Area", root, true);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0f, 0.5f); fillArea.anchorMax = new Vector2(1f, 0.5f); fillArea.pivot = new Vector2(0.5f, 0.5f);
                // The fill area spans the full width minus 14 px, shifted 7 px left, so it runs
                // from the left edge to 14 px short of the right edge.
                fillArea.sizeDelta = new Vector2(-14f, 12f); fillArea.anchoredPosition = new Vector2(-7f, 0f);
            }
            var fill_ = UiRect("Fill", fillArea, true);
            bool fillFresh = _fresh;
            var fillImg = Get<Image>(fill_.gameObject);
            if (fillFresh)
            {
                // The extra 14 px width leaves a rounded stub of fill under the thumb even at the
                // minimum value.
                fill_.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced; fillImg.pixelsPerUnitMultiplier = 16f / 3f;
                fillImg.color = fill; fillImg.raycastTarget = false;
            }

            var slideArea = UiRect("Handle Slide Area", root, true);
            if (_fresh) Stretch(slideArea, 14f, 0f, 14f, 0f);
            var handle = UiRect("Handle", slideArea, true);
            bool hFresh = _fresh;
            var handleImg = Get<Image>(handle.gameObject);
            if (hFresh)
            {
                // The 28 px width is twice the 14 px slide-area inset, so the thumb centre can
                // reach both rail ends. A height delta of 0 makes the thumb as tall as the slide
                // area.
                handle.sizeDelta = new Vector2(28f, 0f);
                handleImg.sprite = Round; handleImg.color = Color.white;
                var hs = handleImg.gameObject.AddComponent<Shadow>(); hs.effectColor = CDrop; hs.effectDistance = new Vector2(0f, -2f);
            }
            if (hFresh) StrokeChild(handle, fill, 14f);

            var slider = Get<Slider>(root.gameObject);
            if (f)
            {
                slider.fillRect = fill_; slider.handleRect = handle; slider.targetGraphic = handleImg;
                slider.direction = Slider.Direction.LeftToRight;
                // wholeNumbers snaps every value to an integer, so onChange only ever receives
                // whole steps between min and max.
                slider.minValue = min; slider.maxValue = max; slider.wholeNumbers = true;
                // Navigation is turned off, so keyboard and gamepad focus never move onto the
                // slider.
                slider.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        /// <summary>
        /// Builds a horizontal card containing a fixed 54×50 minus pill, a flexible centred
        /// label/value column and a plus pill. dec and inc are wired straight to the pills.
        /// </summary>
        private Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc)
        {
            var row = UiRect("Stepper", parent, true);
            bool sf = _fresh;
            var rowImg = Get<Image>(row.gameObject);
            if (sf)
            {
                rowImg.sprite = Round; rowImg.type = Image.Type.Sliced; rowImg.pixelsPerUnitMultiplier = 8f / 3f;
                rowImg.color = CPanelCard;
                var rowL = Get<HorizontalLayoutGroup>(row.gameObject);
                rowL.padding = new RectOffset(8, 8, 8, 8); rowL.spacing = 8f; rowL.childAlignment = TextAnchor.MiddleCenter;
                rowL.childControlWidth = rowL.childControlHeight = true; rowL.childForceExpandWidth = rowL.childForceExpandHeight = false;
                Depth(rowImg, 1);
            }
            StrokeChild(row, CRim, 12f);

            var minus = MakePill(row, "−", 1, dec, 26f);
            SizeButton(minus, 54f, 50f);

            // Flex on the middle column lets it take the width left between the two fixed-size
            // buttons.
            var col = VBox(row, 0f, "Value Column");
            if (_fresh) { Flex(col.gameObject, 1f); col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter; }
            var lb = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) lb.lineSpacing = 0f;
            var val = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) val.lineSpacing = 0f;

            var plus = MakePill(row, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);

            // The value text starts at "0". The caller owns the returned Stepper and must write
            // the current number into value itself.
            return new Stepper { value = val, minus = minus, plus = plus };
        }
    }
}
