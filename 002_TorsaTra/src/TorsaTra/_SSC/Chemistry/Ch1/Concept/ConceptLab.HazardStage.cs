/*
 * Drives the pulsing guidance overlay and builds the chemical-hazard stage, both 3D and UI. Hint
 * clears the previous highlight, then marks new targets through AddTarget. AddTarget creates halo
 * images and sorting canvases when first needed and caches them in _gHalos and _gFront. Repeated
 * StepGuide calls animate the halos, the pills and the floating tag over the targets held in
 * _gTargets and _gOn. The hazard signs are painted pixel by pixel: Pictogram combines
 * signed-distance shapes, and PaintHazard turns those distances into soft-edged colour inside a
 * red-bordered diamond. BuildHazardStage, MakeSignButton and BuildHazardControls assemble the
 * shelf, the main bottle and the sign-picking buttons that call HazardPick.
 */
using System;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
  public partial class ConceptLab : MonoBehaviour
  {
    // ------------------------------------------------------------------
    // Guidance overlay
    // ------------------------------------------------------------------
    // Highlights what to press next with pulsing rings, slightly enlarged
    // pills and a tag above the targets.

    void RefreshGuide()
    {
      // When no tag has been built, no guidance is refreshed at all.
      if (!_gTag) return;

      TopicGuide();
    }

    void Hint(string key, Pill[] pills = null, params RectTransform[] rects)
    {
      // Undo the previous hint first. StepGuide leaves pills scaled up to 1.05, so their scale is
      // reset along with their on state.
      foreach (var p in _gOn)
        if (p != null && p.button != null)
        {
          SetPillOn(p, false);
          p.button.transform.localScale = Vector3.one;
        }
      _gOn.Clear();

      // Halos and canvases stay cached in the dictionaries for reuse. They are only hidden, and
      // overrideSorting is released so the target returns to its normal draw order.
      foreach (var t in _gTargets)
        if (t)
        {
          if (t.GetComponent<Button>()) t.localScale = Vector3.one;
          if (_gHalos.TryGetValue(t, out var h) && h) h.gameObject.SetActive(false);
          if (_gFront.TryGetValue(t, out var fc) && fc) fc.overrideSorting = false;
        }
      _gTargets.Clear();

      // The old highlight is always cleared before this check. A key already in _gDone, or running
      // outside play mode, then just hides the tag.
      if (_gDone.Contains(key) || !Application.isPlaying)
      {
        if (_gTag) _gTag.gameObject.SetActive(false);
        return;
      }

      // Only controls active in the hierarchy become targets, so no halo is placed on a hidden
      // button.
      if (pills != null)
        foreach (var p in pills)
          if (p != null && p.button != null && p.button.gameObject.activeInHierarchy)
          {
            SetPillOn(p, true);
            _gOn.Add(p);
            AddTarget((RectTransform) p.button.transform);
          }
      if (rects != null)
        foreach (var rc in rects)
          if (rc && rc.gameObject.activeInHierarchy) AddTarget(rc);

      // The tag shows only when at least one target was added. Moving it to the last sibling draws
      // it above its siblings.
      if (!_gTag) return;
      _gTag.gameObject.SetActive(_gTargets.Count > 0);
      _gTag.SetAsLastSibling();
      if (_gTargets.Count > 0) ScrollIntoView(_gTargets[0]);
      // The plural prompt is used with several targets. It is also used when only rects were
      // passed and the key has no trailing "*". For example, Hint("x", null, a) with one rect
      // still gets the plural prompt, while "x*" gets the singular one.
      var pickFromMany = _gTargets.Count > 1 || (rects != null && rects.Length > 0 && pills == null && !key.EndsWith("*"));
      if (_gTagText) SetText(_gTagText, pickFromMany ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
    }

    void AddTarget(RectTransform t)
    {
      // A halo is recreated if it was never made or has been destroyed. Stretched anchors with
      // offsets of 7 give a ring 7 units outside the target's edges, and ignoreLayout keeps any
      // layout group from moving it.
      _gTargets.Add(t);
      if (!_gHalos.TryGetValue(t, out var h) || !h)
      {
        var halo = UiRect("Guide Halo", t, false);
        h = Get<Image>(halo.gameObject);
        halo.anchorMin = Vector2.zero;
        halo.anchorMax = Vector2.one;
        halo.pivot = new Vector2(0.5f, 0.5f);
        halo.offsetMin = new Vector2(-7f, -7f);
        halo.offsetMax = new Vector2(7f, 7f);
        Get<LayoutElement>(halo.gameObject).ignoreLayout = true;
        h.sprite = StrokeSprite(4f);
        h.type = Image.Type.Sliced;
        h.pixelsPerUnitMultiplier = 2f;
        h.color = CHalo;
        h.raycastTarget = false;
        _gHalos[t] = h;
      }
      // Putting the halo last among the target's children draws it over the target's other
      // content.
      h.gameObject.SetActive(true);
      h.transform.SetAsLastSibling();

      // A Canvas with overrideSorting lifts the target 30 above canvasSortingOrder. If a new
      // Canvas has to be added, a GraphicRaycaster comes with it so the target still receives
      // clicks on its own canvas.
      if (!_gFront.TryGetValue(t, out var fc) || !fc)
      {
        fc = t.GetComponent<Canvas>();
        if (!fc)
        {
          fc = t.gameObject.AddComponent<Canvas>();
          t.gameObject.AddComponent<GraphicRaycaster>();
        }
        _gFront[t] = fc;
      }
      fc.overrideSorting = true;
      fc.sortingOrder = canvasSortingOrder + 30;
    }

    void ScrollIntoView(RectTransform t)
    {
      // Corners come back bottom-left, top-left, top-right, bottom-right, so index 1 is a top edge
      // and index 0 a bottom edge. ForceUpdateCanvases makes them reflect the current layout.
      var sr = t.GetComponentInParent<ScrollRect>();
      if (!sr || !sr.viewport || !sr.content) return;
      Canvas.ForceUpdateCanvases();
      sr.viewport.GetWorldCorners(_gc1);
      t.GetWorldCorners(_gc2);
      // The 46-unit margin is scaled by the root's lossy scale to world space. For example, with
      // viewport top 500, target top 480 and pad 46, delta is 500 - 526 = -26, so the content
      // moves down 26.
      var pad = 46f * (_uiRoot ? _uiRoot.lossyScale.y : 1f);
      float delta = 0f;
      if (_gc2[1].y + pad > _gc1[1].y) delta = _gc1[1].y - (_gc2[1].y + pad);
      else if (_gc2[0].y - pad < _gc1[0].y) delta = _gc1[0].y - (_gc2[0].y - pad);
      if (Mathf.Approximately(delta, 0f)) return;
      // StopMovement drops scroll inertia so the shift is not carried on by leftover velocity.
      // Writing back the clamped normalized position keeps the content inside its scroll range.
      sr.StopMovement();
      var cp = sr.content.position;
      sr.content.position = new Vector3(cp.x, cp.y + delta, cp.z);
      sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition);
    }

    void StepGuide()
    {
      if (_gTargets.Count == 0) return;
      // The pulse runs from 0 to 1 with a period of about 1.14 s of unscaled time, so it keeps
      // going when timeScale is 0. Halo alpha runs from 0.7 to 1.0 and pill scale from 1.0 to
      // 1.05.
      var pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
      foreach (var t in _gTargets)
        if (t && _gHalos.TryGetValue(t, out var h) && h)
          h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.7f + 0.3f * pulse);
      foreach (var p in _gOn)
        if (p != null && p.button != null)
          p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);

      if (!_gTag) return;
      var first = _gTargets[0];
      // When the first target disappears, the tag hides. It comes back on a later call once the
      // target is active again.
      if (!first || !first.gameObject.activeInHierarchy) { _gTag.gameObject.SetActive(false); return; }
      if (!_gTag.gameObject.activeSelf) _gTag.gameObject.SetActive(true);
      // A destroyed last target falls back to first. The tag is centred between first's top-left
      // and last's top-right corners and bobs 6 to 11 scaled units above first's top.
      var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : first;
      first.GetWorldCorners(_gc1);
      last.GetWorldCorners(_gc2);
      var mid = new Vector3((_gc1[1].x + _gc2[2].x) * 0.5f, _gc1[1].y, 0f); // Over the top target
      var s = _uiRoot ? _uiRoot.lossyScale.y : 1f;
      _gTag.position = mid + Vector3.up * ((6f + 5f * pulse) * s);
    }

    // ------------------------------------------------------------------
    // Chemicals - 3D view
    // ------------------------------------------------------------------

    void ClearHazardRefs()
    {
      // Only references are dropped and the lists emptied; the objects themselves are not
      // destroyed here.
      _hzRoot = _hzBottle = null;
      _hzLiquid = _hzSignR = _hzSlotR = null;
      _hzTitle = _hzName = null;
      _hzShelf.Clear();
      _hzButtons.Clear();
      _hzGrid = null; _hzMsg = null; _hzNext = null;
    }

    // The safety signs, painted once at a fixed size.
    Sprite HazardSprite(int id) => PersistSprite("sprite_hazard_" + id, () => PaintHazard(id, 160), 0f);
    /// <summary>
    /// The material reuses the cached sprite's texture, so the 3D signs show the same 160-pixel
    /// painting as the UI icons.
    /// </summary>
    Material HazardMat(int id) => Unlit("hazard_" + id, Color.white, false, HazardSprite(id).texture, true);

    // ------------------------------------------------------------------
    // Hazard diamonds (GHS): a square on its corner with a red border,
    // a white field and a black pictogram.
    // ------------------------------------------------------------------

    // Signed distances (negative = inside) for the pictograms.
    static float SdCircle(Vector2 p, Vector2 c, float r) => (p - c).magnitude - r;
    /// <summary>
    /// h is the clamped projection of p onto ab, giving the nearest point on the segment, and
    /// subtracting r makes a capsule. For a=(0,0), b=(1,0), p=(2,1): h clamps to 1, so the result
    /// is √2 - r.
    /// </summary>
    static float SdSeg(Vector2 p, Vector2 a, Vector2 b, float r)
    {
      var pa = p - a; var ba = b - a;
      var h = Mathf.Clamp01(Vector2.Dot(pa, ba) / Vector2.Dot(ba, ba));
      return (pa - ba * h).magnitude - r;
    }
    /// <summary>
    /// The positive parts of d measure distance outside the box, and the larger negative component
    /// measures depth inside. For c=0, half=(1,1), p=(0.5,0): d=(-0.5,-1), giving 0 + (-0.5).
    /// </summary>
    static float SdBox(Vector2 p, Vector2 c, Vector2 half)
    {
      var d = new Vector2(Mathf.Abs(p.x - c.x) - half.x, Mathf.Abs(p.y - c.y) - half.y);
      return new Vector2(Mathf.Max(d.x, 0f), Mathf.Max(d.y, 0f)).magnitude + Mathf.Min(Mathf.Max(d.x, d.y), 0f);
    }
    static float SdTri(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
      float Cross(Vector2 u, Vector2 v) => u.x * v.y - u.y * v.x;
      // w normalises the winding, so the inside test holds whichever order the vertices are given.
      // The magnitude is the nearest-edge distance, negated inside.
      var w = Mathf.Sign(Cross(b - a, c - a));
      var inside = w * Cross(b - a, p - a) >= 0 && w * Cross(c - b, p - b) >= 0 && w * Cross(a - c, p - c) >= 0;
      var e = Mathf.Min(SdSeg(p, a, b, 0f), Mathf.Min(SdSeg(p, b, c, 0f), SdSeg(p, c, a, 0f)));
      return inside ? -e : e;
    }
    // A rounded flame is a circle merged with two triangles pointing up.
    static float Flame(Vector2 p, Vector2 o, float k)
    {
      // Min of distances is a union of shapes; o moves the flame and k scales it.
      var a = SdCircle(p, o + new Vector2(0f, -0.08f) * k, 0.17f * k);
      var b = SdTri(p, o + new Vector2(-0.17f, -0.07f) * k, o + new Vector2(0.17f, -0.07f) * k, o + new Vector2(0.03f, 0.36f) * k);
      var c = SdTri(p, o + new Vector2(0.02f, -0.02f) * k, o + new Vector2(0.17f, -0.05f) * k, o + new Vector2(0.2f, 0.18f) * k);
      return Mathf.Min(a, Mathf.Min(b, c));
    }
    /// Signed distance to each safety pictogram, in unit-square units:
    /// 0 burst, 1 flame, 2 flame over circle, 3 skull + bones, 4 corrosion,
    /// 5 radiation, 6 health hazard (chest star), 7 exclamation,
    /// other: environmental damage (tree + fish).
    static float Pictogram(int id, Vector2 p)
    {
      // Across all cases, Min adds a shape and Max with a negated distance cuts one out. The
      // starting 9 is far outside, though every case assigns d.
      var d = 9f;
      switch (id)
      {
        case 0: // Burst with flying pieces
          d = SdCircle(p, new Vector2(-0.08f, -0.14f), 0.17f);
          for (int i = 0; i < 7; i++) // Rays around it
          {
            // Seven rays spaced 360/7 degrees apart, starting at 20°, radiate from (0.05, 0).
            // Odd-numbered rays reach 0.35 instead of 0.3.
            var ang = Mathf.Deg2Rad * (20f + i * (360f / 7f));
            var dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            d = Mathf.Min(d, SdSeg(p, new Vector2(0.05f, 0f) + dir * 0.16f, new Vector2(0.05f, 0f) + dir * (0.3f + 0.05f * (i % 2)), 0.028f));
          }
          d = Mathf.Min(d, SdCircle(p, new Vector2(-0.3f, 0.12f), 0.045f));  // Pieces
          d = Mathf.Min(d, SdCircle(p, new Vector2(0.32f, -0.2f), 0.04f));
          break;
        case 1: // Flammable: flame
          d = Mathf.Min(Flame(p, new Vector2(0f, -0.02f), 1f),
                        SdSeg(p, new Vector2(-0.28f, -0.36f), new Vector2(0.28f, -0.36f), 0.035f));
          break;
        case 2: // Oxidiser: flame over a circle
          // Taking the absolute distance and subtracting 0.045 turns the disc into a ring 0.09
          // thick.
          d = Mathf.Abs(SdCircle(p, new Vector2(0f, -0.2f), 0.14f)) - 0.045f;
          d = Mathf.Min(d, Flame(p, new Vector2(0f, 0.12f), 0.7f));
          d = Mathf.Min(d, SdSeg(p, new Vector2(-0.28f, -0.42f), new Vector2(0.28f, -0.42f), 0.03f));
          break;
        case 3: // Toxic: skull and crossbones
          d = Mathf.Min(SdCircle(p, new Vector2(0f, 0.14f), 0.19f),
                        SdBox(p, new Vector2(0f, -0.04f), new Vector2(0.11f, 0.08f)));
          d = Mathf.Max(d, -SdCircle(p, new Vector2(-0.075f, 0.13f), 0.055f));   // Eye holes
          d = Mathf.Max(d, -SdCircle(p, new Vector2(0.075f, 0.13f), 0.055f));
          d = Mathf.Max(d, -SdTri(p, new Vector2(-0.03f, 0.03f), new Vector2(0.03f, 0.03f), new Vector2(0f, 0.08f)));
          d = Mathf.Min(d, SdSeg(p, new Vector2(-0.3f, -0.4f), new Vector2(0.3f, -0.16f), 0.035f)); // Crossed bones
          d = Mathf.Min(d, SdSeg(p, new Vector2(-0.3f, -0.16f), new Vector2(0.3f, -0.4f), 0.035f));
          // Two dots at each end of each bone give the knobbed ends.
          foreach (var dot in new[] { new Vector2(-0.31f, -0.43f), new Vector2(-0.33f, -0.37f), new Vector2(0.31f, -0.43f), new Vector2(0.33f, -0.37f),
                                    new Vector2(-0.31f, -0.13f), new Vector2(-0.33f, -0.19f), new Vector2(0.31f, -0.13f), new Vector2(0.33f, -0.19f) })
            d = Mathf.Min(d, SdCircle(p, dot, 0.035f));
          break;
        case 4: // Corrosion: two tubes dripping onto surfaces being eaten
          d = SdSeg(p, new Vector2(-0.3f, 0.36f), new Vector2(-0.12f, 0.2f), 0.045f);   // Tubes...
          d = Mathf.Min(d, SdSeg(p, new Vector2(0.3f, 0.36f), new Vector2(0.12f, 0.2f), 0.045f));
          d = Mathf.Min(d, SdCircle(p, new Vector2(-0.12f, 0.06f), 0.035f));            // ...and drops
          d = Mathf.Min(d, SdCircle(p, new Vector2(0.12f, 0.06f), 0.035f));
          d = Mathf.Min(d, SdBox(p, new Vector2(-0.2f, -0.2f), new Vector2(0.15f, 0.06f)));
          d = Mathf.Min(d, SdBox(p, new Vector2(0.2f, -0.2f), new Vector2(0.15f, 0.06f)));
          d = Mathf.Max(d, -SdCircle(p, new Vector2(-0.12f, -0.15f), 0.05f));           // Holes eaten in them
          d = Mathf.Max(d, -SdCircle(p, new Vector2(0.12f, -0.15f), 0.05f));
          d = Mathf.Min(d, SdSeg(p, new Vector2(-0.34f, -0.38f), new Vector2(0.34f, -0.38f), 0.03f)); // Ground
          break;
        case 5: // Radioactive: trefoil
          d = SdCircle(p, Vector2.zero, 0.065f);
          // Each blade is the ring between radii 0.11 and 0.34, limited to within 30° of 90°, 210°
          // or 330°. The angular excess in radians times the radius approximates the arc distance
          // to the blade edge.
          var rr = p.magnitude;
          var ao = Mathf.Atan2(p.y, p.x) * Mathf.Rad2Deg;
          for (int b = 0; b < 3; b++)
          {
            var da = Mathf.Abs(Mathf.DeltaAngle(ao, 90f + b * 120f));
            var blade = Mathf.Max(Mathf.Max(0.11f - rr, rr - 0.34f), (da - 30f) * Mathf.Deg2Rad * rr);
            d = Mathf.Min(d, blade);
          }
          break;
        case 6: // Health hazard: head + torso with a star cut into the chest
          d = Mathf.Min(SdCircle(p, new Vector2(0f, 0.27f), 0.09f),
                        SdBox(p, new Vector2(0f, -0.08f), new Vector2(0.19f, 0.22f)) - 0.03f);
          // Four segments at 0°, 45°, 90° and 135° through (0, -0.06), each spanning both
          // directions, cut an eight-pointed star out of the torso.
          for (int b = 0; b < 4; b++)
          {
            var ang = Mathf.Deg2Rad * (b * 45f);
            var dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 0.11f;
            d = Mathf.Max(d, -SdSeg(p, new Vector2(0f, -0.06f) - dir, new Vector2(0f, -0.06f) + dir, 0.022f));
          }
          break;
        case 7: // Harmful: exclamation mark
          d = Mathf.Min(SdSeg(p, new Vector2(0f, 0.3f), new Vector2(0f, -0.06f), 0.065f),
                        SdCircle(p, new Vector2(0f, -0.24f), 0.065f));
          break;
        default: // Environmental damage: bare tree and fish
          d = SdSeg(p, new Vector2(-0.16f, -0.38f), new Vector2(-0.16f, 0.3f), 0.03f);
          d = Mathf.Min(d, SdSeg(p, new Vector2(-0.16f, 0.05f), new Vector2(-0.34f, 0.22f), 0.022f));
          d = Mathf.Min(d, SdSeg(p, new Vector2(-0.16f, 0.15f), new Vector2(0.02f, 0.32f), 0.022f));
          d = Mathf.Min(d, SdSeg(p, new Vector2(-0.34f, -0.38f), new Vector2(0.34f, -0.38f), 0.025f));
          // Scaling the coordinates makes a 0.16 by 0.07 ellipse for the fish body. Multiplying by
          // 0.07 brings the result roughly back to distance units, and the triangle is the tail.
          var c = new Vector2((p.x - 0.14f) / 0.16f, (p.y + 0.24f) / 0.07f);
          d = Mathf.Min(d, (c.magnitude - 1f) * 0.07f);
          d = Mathf.Min(d, SdTri(p, new Vector2(0.28f, -0.24f), new Vector2(0.38f, -0.16f), new Vector2(0.38f, -0.32f)));
          break;
      }
      return d;
    }
    static Texture2D PaintHazard(int id, int size)
    {
      var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "Hazard " + id };
      tex.wrapMode = TextureWrapMode.Clamp;
      tex.filterMode = FilterMode.Bilinear;
      var pix = new Color32[size * size];
      var aa = 2.5f / size; // Edge softness
      var red = new Color(0.86f, 0.1f, 0.12f, 1f);
      for (int py = 0; py < size; py++)
        for (int px = 0; px < size; px++)
        {
          // Pixel centres map to [-1,1]; at size 160, px=0 gives -0.99375. Rows fill bottom-up as
          // SetPixels32 expects, so +y in uv points up in the image.
          var uv = new Vector2((px + 0.5f) / size * 2f - 1f, (py + 0.5f) / size * 2f - 1f);
          // Rotated square is the canonical diamond
          var sdDiamond = (Mathf.Abs(uv.x) + Mathf.Abs(uv.y) - 0.97f) * 0.7071f;
          // Coverage ramps linearly across one aa width centred on the edge; at size 160, aa ≈
          // 0.0156 uv.
          var cov = Mathf.Clamp01(0.5f - sdDiamond / aa);
          var sdInner = (Mathf.Abs(uv.x) + Mathf.Abs(uv.y) - 0.8f) * 0.7071f; // White field inside the red border
          var inner = Mathf.Clamp01(0.5f - sdInner / aa);
          // Sampling at uv*1.08 draws the pictogram about 1/1.08 smaller. Multiplying ink by inner
          // keeps it off the red border.
          var sdPict = Pictogram(id, uv * 1.08f);
          var ink = Mathf.Clamp01(0.5f - sdPict / aa) * inner;
          var col = Color.Lerp(red, Color.white, inner);
          col = Color.Lerp(col, new Color(0.07f, 0.07f, 0.08f, 1f), ink);
          col.a = cov;
          pix[py * size + px] = col;
        }
      tex.SetPixels32(pix);
      // No mipmaps, and the pixels stay readable after upload.
      tex.Apply(false, false);
      return tex;
    }

    void BuildHazardStage()
    {
      _hzRoot = Node("Hazard Model", _view, true).transform;
      Box(_hzRoot, "Shelf Back", new Vector3(0f, 0.6f, 1.2f), new Vector3(7.2f, 4f, 0.12f), Hex("1b2a55"));
      for (int i = 0; i < 3; i++) // Shelves
        Box(_hzRoot, "Shelf " + (i + 1), new Vector3(0f, 1.8f - i * 1.25f, 0.8f), new Vector3(7f, 0.08f, 0.8f), Hex("7fa6ff"), Hex("7fa6ff") * 0.15f);
      for (int i = 0; i < ConceptContent.Bottles.Length; i++) // Bottles, three per shelf
      {
        var h = Node("Shelf Bottle " + (i + 1), _hzRoot, false).transform;
        // Columns sit at x = -2.8, -2.05 and -1.3, and each group of three drops one shelf (1.25).
        // For example, i=4 lands at (-2.05, 0.59).
        h.localPosition = new Vector3(-2.8f + i % 3 * 0.75f + i / 3 % 2 * 0f, 1.84f - i / 3 * 1.25f, 0.8f);
        Part3D(h, "Glass", BottleMesh, GlassMat, Vector3.zero, new Vector3(0.45f, 0.8f, 0.45f), CGlassTint);
        Part3D(h, "Liquid", CylMesh, LiquidMat, new Vector3(0f, 0.25f, 0f), new Vector3(0.38f, 0.45f, 0.38f), Hex(ConceptContent.Bottles[i].color, 0.65f));
        var sign = Part3D(h, "Sign", QuadMesh, HazardMat(ConceptContent.Bottles[i].sign), new Vector3(0f, 0.32f, -0.3f), Vector3.one * 0.34f, Color.white);
        _billboards.Add(sign.transform);
        // Shelf bottles start hidden. Their transform and sign are kept in _hzShelf, and each sign
        // is registered in _billboards.
        h.gameObject.SetActive(false);
        _hzShelf.Add(new Shelved { t = h, sign = sign });
      }
      _hzBottle = Node("Bottle", _hzRoot, false).transform;
      Part3D(_hzBottle, "Glass", BottleMesh, GlassMat, Vector3.zero, new Vector3(1.5f, 2.6f, 1.5f), CGlassTint);
      _hzLiquid = Part3D(_hzBottle, "Liquid", CylMesh, LiquidMat, new Vector3(0f, 0.75f, 0f), new Vector3(1.32f, 1.45f, 1.32f), Hex("ffd43b", 0.6f));
      Cyl(_hzBottle, "Cap", new Vector3(0f, 2.62f, 0f), 0.32f, 0.26f, Hex("343a40"));
      // The card, glow slot and sign sit at z = -0.8, -0.82 and -0.84, so they are layered rather
      // than sharing one depth.
      var card = Part3D(_hzBottle, "Label Card", QuadMesh, Unlit("hazard_card", Color.white, false, null, false), new Vector3(0f, 1.05f, -0.8f), new Vector3(1.4f, 1.55f, 1f), Hex("f8f9fa"));
      _billboards.Add(card.transform);
      _hzSlotR = Part3D(_hzBottle, "Sign Slot", QuadMesh, Unlit("hazard_slot", Color.white, true, GlowTex, true), new Vector3(0f, 1.2f, -0.82f), Vector3.one * 0.95f, Hex("ffd43b", 0.35f));
      _billboards.Add(_hzSlotR.transform);
      // The sign starts with sign 0's material; _hzSignR keeps the renderer so its sign can be
      // changed.
      _hzSignR = Part3D(_hzBottle, "Sign", QuadMesh, HazardMat(0), new Vector3(0f, 1.2f, -0.84f), Vector3.one * 0.85f, Color.white);
      _billboards.Add(_hzSignR.transform);
      // The chemical label and the title begin empty.
      _hzName = Label(_hzBottle, "", Hex("1b2a55"), 2.2f, "Chemical Label", false);
      _hzName.transform.localPosition = new Vector3(0f, 0.45f, -0.86f);
      _hzTitle = Label(_hzRoot, "", CLabel, 3.4f, "Name Label", false);
      _hzTitle.transform.localPosition = new Vector3(0f, 3.1f, 0f);
      _result3D = ResultLabel(_hzRoot, 2.7f, 9f);
    }

    SignButton MakeSignButton(Transform parent, int id)
    {
      var t = UiRect("Sign " + (id + 1), parent, true);
      var bg = Get<Image>(t.gameObject);
      // Styling and layout are written only when _fresh is set. The sprite, label text and click
      // listener are applied on every call.
      if (_fresh)
      {
        bg.sprite = Round;
        bg.type = Image.Type.Sliced;
        // 384/144 ≈ 2.67 scales the sliced corners of the Round sprite.
        bg.pixelsPerUnitMultiplier = 384f / 144f;
        bg.color = CPanelCard;
        var vl = Get<VerticalLayoutGroup>(t.gameObject);
        vl.padding = new RectOffset(6, 6, 8, 6);
        vl.spacing = 2f;
        vl.childAlignment = TextAnchor.UpperCenter;
        vl.childControlWidth = vl.childControlHeight = true;
        vl.childForceExpandWidth = true;
        vl.childForceExpandHeight = false;
        var le = Get<LayoutElement>(t.gameObject);
        le.preferredWidth = le.minWidth = 96f;
      }
      StrokeChild(t, CRim, 12f);
      var ic = UiRect("Icon", t, true);
      var icon = Get<Image>(ic.gameObject);
      if (_fresh)
      {
        var le = Get<LayoutElement>(ic.gameObject);
        le.preferredHeight = le.minHeight = 58f;
        icon.preserveAspect = true;
        icon.raycastTarget = false;
      }
      icon.sprite = HazardSprite(id);
      var label = Txt(t, ConceptContent.Sign[id], 13f, CInk, FontStyles.Bold, TextAlignmentOptions.Top, "Text");
      if (_fresh) label.lineSpacing = 0f;  // keep the style's line leading
      var b = Get<Button>(t.gameObject);
      if (_fresh)
      {
        b.targetGraphic = bg;
        b.navigation = new Navigation { mode = Navigation.Mode.None };
        var cols = b.colors;
        // A highlight tint above 1 together with colorMultiplier 1.3 brightens the card beyond its
        // base colour on hover.
        cols.highlightedColor = new Color(1.15f, 1.15f, 1.2f);
        cols.colorMultiplier = 1.3f;
        b.colors = cols;
      }
      // The lambda captures this call's id, so each button reports its own sign index to
      // HazardPick.
      b.onClick.AddListener(() => HazardPick(id));
      return new SignButton { button = b, bg = bg, icon = icon, label = label };
    }

    void BuildHazardControls(Transform content)
    {
      var body = VBox(content, 10f, "Hazard Panel");
      Section(body, "বোতলের জন্য সঠিক চিহ্ন বাছুন");
      _hzGrid = Flow(body, 8f, 8f, "Sign Buttons");
      // Button order follows ConceptContent.Sign, so a button's index is also its sprite id.
      for (int i = 0; i < ConceptContent.Sign.Length; i++)
        _hzButtons.Add(MakeSignButton(_hzGrid, i));
      NoteCard(body, out _hzMsg);
      _hzNext = MakePill(body, "পরের বোতল →", 0, HazardNext, 17f);
      Pause(body);
      // The finished panel is registered in _ctrlRoots under Part.
      _ctrlRoots[Part] = body.gameObject;
    }
  }
}
