/*
 * Builds the gas-reactions info pane with its three-question flow, and runs the step guide: a card
 * listing up to five steps, pulsing halos and a floating tag that point at the controls the
 * learner should press next. Guide fills the card and decides whether guidance is muted. PointAll
 * then clears the previous highlights and marks new pills and panels, deferring itself to
 * StepGuide while Unity is rebuilding the canvas. StepGuide has to be called repeatedly: it
 * replays deferred pointing, scrolls list targets into view over a few calls, animates halos and
 * pills, and keeps the tag above its targets. BuildGuideCard creates the guide objects,
 * ClearGuideRefs empties their collections, and the last helpers read and reset the Hw tube state.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
public partial class AcidLab : MonoBehaviour
{
    // ---------------------------------------------------------------- Gas info -----

    void BuildGsInfo(Transform content)
    {
        // The pane is a vertical stack with 12 units of spacing; it is registered as pane 3 only
        // after every block and the question flow are built.
        var root = VBox(content, 12, "Gas Info");
        InfoHeader(root, "৯.৪ · Reactions of acids", AcidContent.PartTags[3], "এসিডে ধাতু ও কার্বনেট দিয়ে গ্যাস চিনি");
        var body = InfoBlock(root, "Body");
        InfoText(body, "সক্রিয় ধাতু (Mg, Zn, Fe) লঘু এসিডে বুদবুদ তুলে <b>হাইড্রোজেন</b> ছাড়ে। কার্বনেট বা বাইকার্বনেট এসিডে ফেনিয়ে <b>কার্বন ডাই-অক্সাইড</b> ছাড়ে। কপার এসিডের H<sup>+</sup> সরাতে পারে না, তাই বুদবুদ ওঠে না।", 16, CInk, "Body");
        var live = Block(root, "Live", "টেস্টটিউবে এখন");
        // The equation text starts empty, and the two meters are kept in fields so the live
        // experiment can fill them in later.
        _gsEqUi = InfoText(live, "", 15, CTeal, "Equation");
        _gsMGas = MakeMeter(live, "জমা গ্যাস", Hex("74c0fc"));
        _gsMLeft = MakeMeter(live, "বাকি কঠিন পদার্থ", Hex("ced4da"));
        var tests = Block(root, "Tests", "গ্যাস চেনার খাতা");
        // The header row's cells go to a local list that is never stored; only the five data rows
        // below are kept.
        List<TextMeshProUGUI> _g; GridRow(tests, new[] { "পদার্থ", "গ্যাস", "জ্বলন্ত কাঠি", "চুনের পানি" }, true, out _g);
        // Each data row takes the GsShort entry at the same index and starts with dashes in the
        // gas and both test columns; rows are appended to _gsRows in order, so a row's position
        // matches its GsShort index.
        for (int i = 0; i < 5; i++) { GridRow(tests, new[] { GsShort[i], "–", "–", "–" }, false, out var row); _gsRows.Add(row); }
        var how = Block(root, "How", "পরীক্ষার নিয়ম");
        InfoText(how, "<b>H<sub>2</sub> পরীক্ষা:</b> জ্বলন্ত কাঠি মুখে ধরলে \"পপ\" শব্দে জ্বলে ওঠে।\n<b>CO<sub>2</sub> পরীক্ষা:</b> গ্যাস চুনের পানিতে পাঠালে পানি দুধের মতো ঘোলা হয় (CaCO<sub>3</sub> তৈরি), আর জ্বলন্ত কাঠি নিভে যায়।", 15, CInk, "Body");
        Memo(root);
        // In each question, chk reads a flag set by the experiment and panel names the matching
        // choice pill. dock picks the button to highlight from _gsIn: the add button while nothing
        // is chosen (negative), otherwise the splint button in the first question; the lime-water
        // button for choices 3 or 4 in the second. The first option is correct in all three.
        _gsQ = NewFlow(_gsAsk, _gsMsg, "গ্যাসের তিনটি প্রশ্ন শেষ! অন্য ধাতু বা কার্বনেট নিয়ে আবার পরীক্ষা করুন।", GsUI, new[]
        {
            new Qs { q = "Mg ফিতা লঘু HCl-এ দিলে যে গ্যাস বের হয়, তার মুখে জ্বলন্ত কাঠি ধরলে কী হবে?", o = new[] { "পপ শব্দে জ্বলে উঠবে", "আগুন নিভে যাবে", "কিছুই হবে না" }, c = 0, how = "ম্যাগনেসিয়াম বেছে এসিডে দিন, বুদবুদ জমলে জ্বলন্ত কাঠি ধরুন।", chk = () => _gsPopped,
                dock = () => new[] { _gsIn < 0 ? _gsAdd : _gsSplintBtn }, panel = () => new[] { ChoiceAt(_gsPills, 0) },
                ex = "সক্রিয় ধাতু এসিডের H<sup>+</sup>-কে H<sub>2</sub>-তে পরিণত করে। হাইড্রোজেন বাতাসের অক্সিজেনের সাথে দ্রুত জ্বলে, তাই ছোট \"পপ\" শব্দ হয়।" },
            new Qs { q = "মার্বেল (CaCO<sub>3</sub>) থেকে বের হওয়া গ্যাস চুনের পানিতে চালালে কী দেখবেন?", o = new[] { "চুনের পানি ঘোলা হবে", "চুনের পানি লাল হবে", "কোনো পরিবর্তন নেই" }, c = 0, how = "মার্বেল বেছে এসিডে দিন, তারপর \"চুনের পানিতে গ্যাস চালান\" চাপুন।", chk = () => _gsMilky,
                dock = () => new[] { _gsIn is 3 or 4 ? _gsLime : _gsAdd }, panel = () => new[] { ChoiceAt(_gsPills, 3) },
                ex = "কার্বনেট এসিডে CO<sub>2</sub> দেয়। CO<sub>2</sub> চুনের পানির Ca(OH)<sub>2</sub>-এর সাথে অদ্রবণীয় সাদা CaCO<sub>3</sub> তৈরি করে, তাই পানি ঘোলা হয়।" },
            new Qs { q = "তামার টুকরো লঘু HCl-এ দিলে কী হবে?", o = new[] { "কোনো বুদবুদ উঠবে না", "জোরে H<sub>2</sub> বের হবে", "CO<sub>2</sub> বের হবে" }, c = 0, how = "তামা বেছে এসিডে দিন, কয়েক সেকেন্ড লক্ষ করুন।", chk = () => _gsCuQuiet,
                dock = () => new[] { _gsAdd }, panel = () => new[] { ChoiceAt(_gsPills, 2) },
                ex = "সক্রিয়তা সিরিজে তামা হাইড্রোজেনের নিচে। তাই তামা লঘু এসিড থেকে হাইড্রোজেন প্রতিস্থাপন করতে পারে না, কোনো গ্যাস হয় না।" },
        });
        _panes[3] = root.gameObject;
    }

    // ---------------------------------------------------------------- Guides ------

    void CloseGuide() { _gClosed = true; if (_gCard) _gCard.SetActive(false); _gMute = true; PointAll(null, null); }
    /// <summary>
    /// Empties the guide collections and drops the tag reference; the halo and tag objects
    /// themselves are not destroyed here.
    /// </summary>
    void ClearGuideRefs()
    {
        _gRows.Clear(); _gOn.Clear(); _gTargets.Clear(); _gTagTargets.Clear(); _gHalos.Clear();
        _gTag = null;
    }

    void BuildGuideCard(Transform content)
    {
        // The card is parented to _mid, not to the content argument. Layout and styling are
        // applied only when _fresh is set, but the fields and the click listener are wired on
        // every build.
        var card = Card(_mid, "Guide Card", Hex("141a3a", .96f), 12, new RectOffset(12, 12, 10, 12), 6);
        if (_fresh)
        {
            // Pinned 8 units in from the top-left corner and 340 wide; the ContentSizeFitter sets
            // the height, so the card grows with its rows.
            card.anchorMax = card.anchorMin = new Vector2(0, 1);
            card.pivot = new Vector2(0, 1);
            card.anchoredPosition = new Vector2(8, -8);
            card.sizeDelta = new Vector2(340, 0);
            Get<ContentSizeFitter>(card.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        _gCard = card.gameObject;

        var head = HBox(card, 8, TextAnchor.MiddleLeft, "Guide Head");
        _gTitle = Txt(head, "এখন কী করবেন", 17, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
        if (_fresh) Flex(_gTitle.gameObject, 1);
        var cb = UiRect("Close", head, true);
        var cbImg = Get<Image>(cb.gameObject);
        if (_fresh)
        {
            var le = Get<LayoutElement>(cb.gameObject);
            le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 32; le.flexibleWidth = 0;
            cbImg.sprite = Round;
            cbImg.color = new Color(1, 1, 1, 0.10f);
            // Two thin bars turned +45 and -45 degrees about the button centre draw the close
            // cross; they ignore layout and raycasts, so the button's own image takes the click.
            for (int i = 0; i < 2; i++)
            {
                var bar = UiRect(i == 0 ? "Bar A" : "Bar B", cb, true);
                var img = Get<Image>(bar.gameObject);
                bar.anchorMin = bar.anchorMax = bar.pivot = new Vector2(.5f, .5f);
                bar.sizeDelta = new Vector2(16, NtFifty);
                bar.anchoredPosition = Vector2.zero;
                bar.localRotation = Quaternion.Euler(0, 0, i == 0 ? 45 : -45);
                img.color = CInk; img.raycastTarget = false;
                Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
            }
        }
        var cbBtn = Get<Button>(cb.gameObject);
        if (_fresh)
        {
            cbBtn.targetGraphic = cbImg;
            var cbcol = cbBtn.colors;
            // Colour values above 1 with a multiplier of 3 brighten the faint white background
            // strongly on hover; navigation is off, so keyboard or gamepad focus never lands on
            // the button.
            cbcol.highlightedColor = new Color(2.5f, 2.5f, 2.5f);
            cbcol.colorMultiplier = 3f;
            cbBtn.colors = cbcol;
            cbBtn.navigation = new Navigation { mode = Navigation.Mode.None };
        }
        // This sits outside the _fresh check, so each call of BuildGuideCard registers CloseGuide
        // on the button again.
        cbBtn.onClick.AddListener(CloseGuide);

        // Five rows are made up front. Guide shows only as many as the step list has, so steps
        // past the fifth get no row.
        for (int i = 0; i < 5; i++)
        {
            var row = UiRect("Step", card, true);
            var rowImg = Get<Image>(row.gameObject);
            if (_fresh)
            {
                rowImg.sprite = Round; rowImg.type = Image.Type.Sliced; rowImg.pixelsPerUnitMultiplier = 32f / 9f;
                rowImg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(row.gameObject);
                hl.padding = new RectOffset(8, 8, 6, 6); hl.spacing = 10; hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var badge = Plain(row, "Number", CMuted, 28, 28, 14);
            // The badge number is 1-based and goes through AcidContent.Bn; it stretches over the
            // badge and ignores layout, so the 28x28 badge keeps its size.
            var numTxt = Txt(badge.transform, AcidContent.Bn(i + 1), 15, Hex("0b0f22"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (_fresh) { Stretch(numTxt.rectTransform); numTxt.textWrappingMode = TextWrappingModes.NoWrap; Get<LayoutElement>(numTxt.gameObject).ignoreLayout = true; }
            var body = Txt(row, "", 16, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            if (_fresh) { Flex(body.gameObject, 1); body.lineSpacing = 6; }
            _gRows.Add(new GuideRow { go = row.gameObject, bg = rowImg, badge = badge, num = numTxt, text = body });
        }

        // The tag hangs off _uiRoot rather than the card, so StepGuide can place it anywhere on
        // screen. Bottom-centre pivot and anchors make its position the point just under its
        // middle.
        _gTag = UiRect("Guide Tag", _uiRoot, false);
        var tg = Get<Image>(_gTag.gameObject);
        tg.sprite = Round; tg.type = Image.Type.Sliced; tg.pixelsPerUnitMultiplier = 32f / 14f;
        tg.color = CGold; tg.raycastTarget = false;
        _gTag.pivot = new Vector2(.5f, 0);
        _gTag.anchorMin = _gTag.anchorMax = new Vector2(.5f, 0);
        var tagHl = Get<HorizontalLayoutGroup>(_gTag.gameObject);
        tagHl.padding = new RectOffset(12, 12, 2, 4);
        tagHl.childControlWidth = tagHl.childControlHeight = true;
        tagHl.childForceExpandWidth = tagHl.childForceExpandHeight = false;
        tagHl.childAlignment = TextAnchor.MiddleCenter;
        // Height control is switched back off after the shared assignment, so the tag keeps the
        // fixed 30-unit height set below.
        tagHl.childControlHeight = false;
        var csf = Get<ContentSizeFitter>(_gTag.gameObject);
        csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        csf.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30);
        _gTagText = Txt(_gTag, "এখানে চাপুন", 15, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
        _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
        _gTagText.lineSpacing = 0;
        _gTagText.margin = Vector4.zero;
        _gTagText.alignment = TextAlignmentOptions.Midline;
        _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30);
        _gTag.gameObject.SetActive(false);
    }

    /// <summary>
    /// A null step list counts as empty. Steps before cur are recorded in _gDone by their text, so
    /// identical step strings in different guides share their done state.
    /// </summary>
    void Guide(string[] steps, int cur)
    {
        _gSteps = steps ?? new string[0]; _gCur = cur;
        for (int i = 0; i < cur && i < _gSteps.Length; i++) _gDone.Add(_gSteps[i]);
        bool finished = true; foreach (var s in _gSteps) finished &= _gDone.Contains(s);
        // Muted when the guide was closed, all steps are done, cur runs past the list, or the
        // current step was already seen; the cur >= length test comes first and keeps the index in
        // range.
        _gMute = _gClosed || finished || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
        if (_gCard) _gCard.SetActive(false);
        // The last step is marked done only after the mute test, so it is pointed at once. With
        // three steps and cur = 2, the first call is unmuted; a second call with cur = 2 finds
        // that step in _gDone and mutes.
        if (cur == _gSteps.Length - 1) _gDone.Add(_gSteps[cur]);

        for (int i = 0; i < _gRows.Count; i++)
        {
            var r = _gRows[i];
            bool on = i < _gSteps.Length;
            r.go.SetActive(on);
            if (!on) continue;
            SetText(r.text, _gSteps[i]);
            bool done = i < cur, now = i == cur;
            // The current row gets a solid highlight, done rows a 3% white wash and future rows a
            // clear background; badge and text colours follow the same three states.
            r.bg.color = now ? Hex("2e2463") : new Color(1, 1, 1, done ? .03f : 0);
            r.badge.color = done ? CGood : now ? CGold : Hex("343a66");
            r.num.color = (done || now) ? Hex("0b0f22") : CMuted;
            r.text.color = now ? Color.white : (done ? Fade(CGood, .85f) : CMuted);
            r.text.fontStyle = now ? FontStyles.Bold : FontStyles.Normal;
        }
        // The shown step number is capped at the list length; once cur reaches the end, the title
        // switches to the finished message.
        if (_gTitle) SetText(_gTitle, cur >= _gSteps.Length ? "সব ধাপ শেষ! আবার করে দেখতে পারেন" : "এখন কী করবেন · ধাপ " + AcidContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + AcidContent.Bn(_gSteps.Length));
    }

    void Point(params Pill[] dock) => PointAll(dock, null);
    void PointPanel(params RectTransform[] panel) => PointAll(null, panel);
    void PointAll(Pill[] dock, RectTransform[] panel)
    {
        // While the canvas is rebuilding, defer to StepGuide instead.
        if (UnityEngine.UI.CanvasUpdateRegistry.IsRebuildingLayout() || UnityEngine.UI.CanvasUpdateRegistry.IsRebuildingGraphics())
        { _gPending = true; _gPendDock = dock; _gPendPanel = panel; return; }
        // Everything marked by the previous call is undone first, so each call replaces the
        // highlighted set instead of adding to it.
        _gPending = false;
        foreach (var p in _gOn) if (p != null && p.button) { SetPillOn(p, false); p.button.transform.localScale = Vector3.one; }
        _gOn.Clear();
        foreach (var t in _gTargets) if (t)
        {
            t.localScale = Vector3.one;
            if (_gHalos.TryGetValue(t, out var old) && old) old.gameObject.SetActive(false);
            var oc = t.GetComponent<Canvas>(); if (oc) oc.overrideSorting = false;
        }
        _gTargets.Clear();
        // A muted guide still runs the reset above, so muting also clears old highlights.
        if (_gMute) { if (_gTag) _gTag.gameObject.SetActive(false); return; }
        // Pills whose button object is itself inactive are skipped and never become targets.
        if (dock != null)
            foreach (var p in dock)
                if (p != null && p.button && p.button.gameObject.activeSelf)
                { SetPillOn(p, true); _gOn.Add(p); AddTarget(p.button.transform as RectTransform); }
        if (panel != null)
            foreach (var t in panel) if (t) AddTarget(t);
        if (!_gTag) return;
        _gTagTargets.Clear();
        // Only targets outside any ScrollRect get the tag; list targets are scrolled into view by
        // StepGuide instead.
        foreach (var t in _gTargets) if (t && !t.GetComponentInParent<ScrollRect>()) _gTagTargets.Add(t);
        _gTag.gameObject.SetActive(_gTagTargets.Count > 0 && Application.isPlaying);
        _gTag.SetAsLastSibling();
        // Sorting order base + 41 draws the tag over the targets, which AddTarget raises to base +
        // 40.
        if (Application.isPlaying) { var cv = _gTag.GetComponent<Canvas>(); if (!cv) cv = _gTag.gameObject.AddComponent<Canvas>(); cv.overrideSorting = true; cv.sortingOrder = canvasSortingOrder + 41; }
        // The plural wording counts all targets, including list targets the tag does not cover.
        if (_gTagText) SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
    }

    void AddTarget(RectTransform t)
    {
        _gTargets.Add(t);
        // Reuse a still-registered halo instead of creating a second one.
        if (!_gHalos.TryGetValue(t, out var halo) || !halo)
        {
            var h = UiRect("Guide Halo", t, false);
            halo = Get<Image>(h.gameObject);
            h.anchorMin = Vector2.zero; h.anchorMax = Vector2.one; h.pivot = new Vector2(.5f, .5f);
            // The halo stretches over the target and reaches 8 units past each edge; as the last
            // sibling, it draws over the target's children.
            h.offsetMin = new Vector2(-8, -8); h.offsetMax = new Vector2(8, 8);
            Get<LayoutElement>(h.gameObject).ignoreLayout = true;
            halo.sprite = StrokeSprite(8); halo.type = Image.Type.Sliced; halo.pixelsPerUnitMultiplier = 2f;
            halo.color = CHalo; halo.raycastTarget = false;
            _gHalos[t] = halo;
        }
        halo.gameObject.SetActive(true);
        halo.transform.SetAsLastSibling();
        if (!Application.isPlaying) return;
        if (t.GetComponentInParent<ScrollRect>()) { _gScrollFrames = 4; return; }  // see StepGuide
        var canvas = t.GetComponent<Canvas>();
        // A nested Canvas with overrideSorting draws above the rest of the UI, and its own
        // GraphicRaycaster keeps the raised control clickable.
        if (!canvas) { canvas = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
        canvas.overrideSorting = true;
        canvas.sortingOrder = canvasSortingOrder + 40;
    }

    void ScrollTargetsIntoView()
    {
        // Gathers the vertical extent of the active targets in the first ScrollRect found,
        // measured in that list's viewport space.
        ScrollRect sr = null; RectTransform view = null;
        float lo = float.MaxValue, hi = float.MinValue;
        foreach (var t in _gTargets)
        {
            if (!t || !t.gameObject.activeInHierarchy) continue;
            var p = t.GetComponentInParent<ScrollRect>();
            if (!p || !p.content || !p.viewport) continue;
            if (sr && p != sr) continue;                                              // one list per frame (see StepGuide)
            sr = p; view = p.viewport;
            t.GetWorldCorners(GCorners);
            for (int i = 0; i < 4; i++)
            {
                float y = view.InverseTransformPoint(GCorners[i]).y;
                lo = Mathf.Min(lo, y); hi = Mathf.Max(hi, y);
            }
        }
        if (!sr) return;
        var rect = view.rect;
        float shift = 0;
        // A 26-unit margin is kept. Example: with a viewport from -400 to 0 and a target from -450
        // to -380, the bottom test asks for 76 and the top leaves room for 354, so the list moves
        // by 76; the Min keeps the top from being pushed out.
        if (hi + 26 > rect.yMax) shift = -(hi + 26 - rect.yMax);                      // item hangs above the viewport
        else if (lo - 26 < rect.yMin) shift = Mathf.Min(rect.yMin - (lo - 26), rect.yMax - (hi + 26));
        if (Mathf.Abs(shift) < .5f) return;                                           // everything visible already
        // Offsetting `content` by a delta is the same as dragging a touch across the list.
        var c = sr.content;
        float max = Mathf.Max(0, c.rect.height - rect.height);                        // a drag can't scroll past this
        // The clamp treats 0 as the top of the list and the content overhang as the farthest
        // point; zeroing velocity stops inertia from carrying the list past the new position.
        var pos = c.anchoredPosition; pos.y = Mathf.Clamp(pos.y + shift, 0, max); c.anchoredPosition = pos;
        sr.velocity = Vector2.zero;
    }

    void StepGuide()
    {
        // Replays a PointAll call that arrived during a canvas rebuild.
        if (_gPending) PointAll(_gPendDock, _gPendPanel);
        // One scroll per frame.
        if (_gScrollFrames > 0) { _gScrollFrames--; ScrollTargetsIntoView(); }
        var t = Time.unscaledTime;                                                    // pulses even while Time.timeScale = 0
        // pulse swings between 0 and 1 about every 1.14 seconds (2π / 5.5); halos go from 75% to
        // full opacity, and pills grow by up to 5%.
        float pulse = .5f + .5f * Mathf.Sin(t * 5.5f);
        foreach (var t2 in _gTargets)
            if (t2 && _gHalos.TryGetValue(t2, out var h) && h)
                h.color = new Color(CHalo.r, CHalo.g, CHalo.b, .75f + .25f * pulse);
        foreach (var p in _gOn)
            if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1 + .05f * pulse);
        if (!_gTag || !_gTag.gameObject.activeSelf) return;
        // The tag is hidden when its first target is gone or inactive.
        if (_gTagTargets.Count == 0 || !_gTagTargets[0] || !_gTagTargets[0].gameObject.activeInHierarchy)
        { _gTag.gameObject.SetActive(false); return; }
        var first = _gTagTargets[0];
        var c = GCorners; first.GetWorldCorners(c);
        var last = _gTagTargets[_gTagTargets.Count - 1] ? _gTagTargets[_gTagTargets.Count - 1] : first;
        var l = GCorners2; last.GetWorldCorners(l);
        // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right. The tag is
        // centred between the first target's left edge and the last target's right edge, at the
        // first target's top, and lifted 6 to 11 units scaled by the UI root.
        var wpos = new Vector3((c[1].x + l[2].x) * .5f, c[1].y, 0);
        float s = _uiRoot ? _uiRoot.lossyScale.y : 1;
        _gTag.position = wpos + Vector3.up * ((6 + 5 * pulse) * s);
    }

    // ---------------------------------------------------------------- HW: state ----

    HwTube HwCur => _hwT[_hwPick];

    /// <summary>
    /// A negative _hwShakeK means no shake is under way.
    /// </summary>
    bool HwBusy => _hwBoilStage != 0 || _hwShakeK >= 0;

    /// <summary>
    /// After this, HwCur yields null until the tube slots are filled again.
    /// </summary>
    void ClearHwRefs()
    {
        _hwRows.Clear(); _hwPills = null;
        _hwAsk = null; _hwSoapBtn = _hwShakeBtn = _hwBoilBtn = _hwSodaBtn = _hwFresh = null;
        _hwQ = null; _hwDrops = null; _hwFlame = null;
        for (int i = 0; i < 3; i++) _hwT[i] = null;
    }
}
}
