/*
 * Drives the pulsing "press here" guidance: Hint undoes the previous highlight, then rings the
 * given pills and rects with halos, lifts each above the UI with its own sorting canvas and shows
 * a floating tag. StepGuide animates that state each frame by pulsing halo alpha and pill scale
 * and keeping the tag over the targets. The shared state is _gOn (highlighted pills), _gTargets
 * (highlighted rects), the cached _gHalos and _gFront per target, and _gDone, the finished keys.
 * Done adds a key and re-runs the topic's guide, which is skipped until BuildGuideTag has created
 * the tag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
  // The guidance overlay (tag, halos, enlarged pills) that the lab's topics call.
  public partial class MatterLab
  {
    // ------------------------------------------------------------------
    // Guidance overlay
    // ------------------------------------------------------------------
    // Highlights what to press next with pulsing rings, slightly enlarged
    // pills and a tag above the targets.

    void RefreshGuide()
    {
      // With no tag built yet, no guidance runs at all, so BuildGuideTag must run before any topic
      // guide can show hints.
      if (!_gTag) return;

      TopicGuide();
    }

    void Hint(string key, Pill[] pills = null, params RectTransform[] rects)
    {
      // Every call first undoes the previous hint, so only the targets of the latest Hint stay
      // highlighted.
      foreach (var p in _gOn)
        if (p != null && p.button != null)
        {
          SetPillOn(p, false);
          p.button.transform.localScale = Vector3.one;
        }
      _gOn.Clear();

      foreach (var t in _gTargets)
        if (t)
        {
          // Only rects that carry a Button have their scale reset, because only pills are scaled
          // by the pulse.
          if (t.GetComponent<Button>()) t.localScale = Vector3.one;
          if (_gHalos.TryGetValue(t, out var h) && h) h.gameObject.SetActive(false);
          // The Canvas itself stays on the target and is reused later; turning the override off
          // returns the target to its parent's draw order.
          if (_gFront.TryGetValue(t, out var fc) && fc) fc.overrideSorting = false;
        }
      _gTargets.Clear();

      // A finished key, or a call outside play mode, leaves everything cleared and hides the tag.
      if (_gDone.Contains(key) || !Application.isPlaying)
      {
        if (_gTag) _gTag.gameObject.SetActive(false);
        return;
      }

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

      if (!_gTag) return;
      _gTag.gameObject.SetActive(_gTargets.Count > 0);
      _gTag.SetAsLastSibling();
      if (_gTargets.Count > 0) ScrollIntoView(_gTargets[0]);
      // The many-targets prompt is used for two or more targets, or for rects passed without pills
      // unless the key ends in "*". For example, key "a" with one rect gives the many prompt,
      // while "a*" gives the single one.
      var pickFromMany = _gTargets.Count > 1 || (rects != null && rects.Length > 0 && pills == null && !key.EndsWith("*"));
      if (_gTagText) SetText(_gTagText, pickFromMany ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
    }

    void AddTarget(RectTransform t)
    {
      _gTargets.Add(t);
      // One halo is made per target and cached; the "!h" check rebuilds it if the Image was
      // destroyed.
      if (!_gHalos.TryGetValue(t, out var h) || !h)
      {
        var halo = UiRect("Guide Halo", t, false);
        h = Get<Image>(halo.gameObject);
        halo.anchorMin = Vector2.zero;
        halo.anchorMax = Vector2.one;
        halo.pivot = new Vector2(0.5f, 0.5f);
        // The halo stretches over the target and reaches 7 units past every edge.
        halo.offsetMin = new Vector2(-7f, -7f);
        halo.offsetMax = new Vector2(7f, 7f);
        // This keeps a layout group on the target from placing the halo as a child item.
        Get<LayoutElement>(halo.gameObject).ignoreLayout = true;
        h.sprite = StrokeSprite(4f);
        h.type = Image.Type.Sliced;
        h.pixelsPerUnitMultiplier = 2f;
        h.color = CHalo;
        h.raycastTarget = false;
        _gHalos[t] = h;
      }
      h.gameObject.SetActive(true);
      h.transform.SetAsLastSibling();

      if (!_gFront.TryGetValue(t, out var fc) || !fc)
      {
        // An existing Canvas is reused. A newly added one also gets a GraphicRaycaster so the
        // raised button still takes clicks.
        fc = t.GetComponent<Canvas>();
        if (!fc)
        {
          fc = t.gameObject.AddComponent<Canvas>();
          t.gameObject.AddComponent<GraphicRaycaster>();
        }
        _gFront[t] = fc;
      }
      fc.overrideSorting = true;
      // Raised targets draw at 30 above the base order, one below the tag at 31.
      fc.sortingOrder = canvasSortingOrder + 30;
    }

    void ScrollIntoView(RectTransform t)
    {
      var sr = t.GetComponentInParent<ScrollRect>();
      if (!sr || !sr.viewport || !sr.content) return;
      // Forces layout so the world corners read below are current.
      Canvas.ForceUpdateCanvases();
      sr.viewport.GetWorldCorners(_gc1);
      t.GetWorldCorners(_gc2);
      var pad = 46f * (_uiRoot ? _uiRoot.lossyScale.y : 1f);
      float delta = 0f;
      // Corner 1 is top-left and corner 0 is bottom-left. For example, with the viewport top at
      // 500, target top at 480 and pad 46, 526 > 500 gives delta -26, so the content moves down
      // 26.
      if (_gc2[1].y + pad > _gc1[1].y) delta = _gc1[1].y - (_gc2[1].y + pad);
      else if (_gc2[0].y - pad < _gc1[0].y) delta = _gc1[0].y - (_gc2[0].y - pad);
      if (Mathf.Approximately(delta, 0f)) return;
      sr.StopMovement();
      var cp = sr.content.position;
      sr.content.position = new Vector3(cp.x, cp.y + delta, cp.z);
      sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition);
    }

    void StepGuide()
    {
      if (_gTargets.Count == 0) return;
      // pulse swings between 0 and 1 about every 1.14 seconds of unscaled time (2π / 5.5).
      var pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
      foreach (var t in _gTargets)
        if (t && _gHalos.TryGetValue(t, out var h) && h)
          h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.7f + 0.3f * pulse);
      foreach (var p in _gOn)
        if (p != null && p.button != null)
          p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);

      if (!_gTag) return;
      var first = _gTargets[0];
      // While the first target is hidden the tag hides, and it reappears on a later frame once the
      // target is active.
      if (!first || !first.gameObject.activeInHierarchy) { _gTag.gameObject.SetActive(false); return; }
      if (!_gTag.gameObject.activeSelf) _gTag.gameObject.SetActive(true);
      var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : first;
      first.GetWorldCorners(_gc1);
      last.GetWorldCorners(_gc2);
      // x is halfway between the first target's top-left and the last target's top-right, so a row
      // of targets is centred.
      var mid = new Vector3((_gc1[1].x + _gc2[2].x) * 0.5f, _gc1[1].y, 0f); // Over the top target
      var s = _uiRoot ? _uiRoot.lossyScale.y : 1f;
      // The tag bobs between 6 and 11 units above, scaled by the UI root.
      _gTag.position = mid + Vector3.up * ((6f + 5f * pulse) * s);
    }

    // ------------------------------------------------------------------
    // Chemicals - 3D view
    // ------------------------------------------------------------------

    // Floating guidance tag; canvasSortingOrder+31 sits on top of everything.
    void BuildGuideTag(){
      // The bottom-centre pivot makes the tag's position set by StepGuide the tag's bottom edge.
      _gTag = UiRect("Guide Tag", _uiRoot, false);
      var bg = Get<Image>(_gTag.gameObject); bg.sprite = Round; bg.type = Image.Type.Sliced;
      bg.pixelsPerUnitMultiplier = 4f/1.75f; bg.color = CGold; bg.raycastTarget = false;
      _gTag.pivot = new Vector2(0.5f, 0f); _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
      var layout = Get<HorizontalLayoutGroup>(_gTag.gameObject);
      layout.padding = new RectOffset(12, 12, 2, 4);
      layout.childControlWidth = true; layout.childControlHeight = false;
      layout.childForceExpandWidth = layout.childForceExpandHeight = false;
      layout.childAlignment = TextAnchor.MiddleCenter;
      var fit = Get<ContentSizeFitter>(_gTag.gameObject);
      // Width follows the text and the height stays fixed at 30.
      fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
      fit.verticalFit   = ContentSizeFitter.FitMode.Unconstrained;
      _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30);
      _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
      _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
      _gTagText.lineSpacing = 0f;
      _gTagText.margin = Vector4.zero;
      _gTagText.alignment = TextAlignmentOptions.Midline;
      _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30);
      var tagC = Get<Canvas>(_gTag.gameObject);
      tagC.overrideSorting = true; tagC.sortingOrder = canvasSortingOrder + 31;
      _gTag.gameObject.SetActive(false);
    }
    /// <summary>
    /// Once a key is marked done, the topic guide's next Hint for that key clears everything and
    /// shows nothing.
    /// </summary>
    void Done(string key){ _gDone.Add(key); RefreshGuide(); }
  }
}
