using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab : MonoBehaviour
    {
        #region ports

        // ------------------------------------------------------------------
        // Port helpers
        // ------------------------------------------------------------------

        // tone: 0 = neutral, 1 = good, 2 = bad
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var bg = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (bg) bg.color = tone == 2 ? Hex("3a1c1c", 1f) : tone == 1 ? Hex("17301f", 1f) : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim;
        }

        void Note(TextMeshProUGUI t, string s, int tone)
        {
            if (!t) return;
            bool show = !string.IsNullOrEmpty(s);
            // Assumes the text sits under a backing panel. The panel is hidden whenever the
            // message is empty or null.
            t.transform.parent.gameObject.SetActive(show);
            SetText(t, s);
            ToneNote(t, tone);
            // Neutral notes clear the result line, so only good or bad outcomes reach it.
            ResultTo3D(show && tone != 0 ? s : "", tone);
            if (show && tone != 0) ShowResult(s, tone);
        }

        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var label = Label(parent, "", CGood, 2.3f, "Result Label", false);
            label.transform.localPosition = new Vector3(0f, y, 0f);
            label.textWrappingMode = TextWrappingModes.Normal;
            label.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            label.alignment = TextAlignmentOptions.Center;
            label.gameObject.SetActive(false);
            return label;
        }

        void ResultTo3D(string s, int tone)
        {
            if (_result3D) _result3D.gameObject.SetActive(false);
            if (!_resultLine) return;
            // only the first sentence goes on the result line
            string line = s;
            int end = line.IndexOfAny(new[] { '।', '!' });
            // The sentence is cut only when its end mark falls inside the text. A mark at position
            // 0 or at the very end leaves the whole string.
            if (end > 0 && end < line.Length - 1) line = line.Substring(0, end + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(line));
            if (string.IsNullOrEmpty(line)) return;
            SetText(_resultLine, line);
            _resultLine.color = tone == 1 ? Hex("8ce99a", 1f) : Hex("ff8a80", 1f);
        }

        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var row = HBox(parent, 10, TextAnchor.MiddleLeft, "Meter");
            var name = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) { var le = Get<LayoutElement>(name.gameObject); le.minWidth = le.preferredWidth = 122f; name.textWrappingMode = TextWrappingModes.Normal; }
            var bar = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh) Flex(bar.gameObject, 1f);
            // _fresh is read into a local right after the rect is made, so the flag reflects this
            // object's creation rather than a later call's.
            var fillRt = UiRect("Fill", bar.transform, true); bool ff = _fresh;
            var fillImg = Get<Image>(fillRt.gameObject);
            if (ff)
            {
                // The fill stretches over the whole bar. SetMeter then shrinks only anchorMax.x to
                // show the fraction.
                fillRt.anchorMin = Vector2.zero; fillRt.anchorMax = new Vector2(1f, 1f); fillRt.offsetMin = fillRt.offsetMax = Vector2.zero;
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced; fillImg.pixelsPerUnitMultiplier = 4.571429f; fillImg.color = fill; fillImg.raycastTarget = false;
            }
            var value = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) { var le = Get<LayoutElement>(value.gameObject); le.minWidth = le.preferredWidth = 54f; value.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Meter { fill = fillRt, fillImg = fillImg, value = value };
        }

        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            // Near-zero fills are hidden, because a sliced rounded sprite squeezed to almost no
            // width would still draw its end caps.
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }

        /// <summary>
        /// The value is clamped before rounding, so the label always reads between 0 and 100.
        /// </summary>
        static string BnPct(float f) { return EnergyContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%"; }

        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityAction<float> change)
        {
            var head = HBox(parent, 8, TextAnchor.MiddleLeft, "Slider Head");
            var name = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(name.gameObject, 1f);
            var value = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) value.textWrappingMode = TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return value;
        }

        RectTransform Block(Transform parent, string objName, string title)
        {
            var block = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(block, title, "");
            return block;
        }

        #endregion // ports

        // slides
        // ------------------------------------------------------------------
        #region slides

        void ButtonState(Pill p, bool on, bool disabled) { SetPillOn(p, on); SetPillDisabled(p, disabled); }

        #endregion // slides

        //  The guide — a numbered card of steps plus a tag that floats over the control to use next.
        // ------------------------------------------------------------------
        #region guide

        void CloseGuide()
        {
            // Closing is permanent for this guide: _gClosed keeps every later Guide call muted.
            _gClosed = true;
            if (_gCard) _gCard.SetActive(false);
            _gMute   = true;
            PointAll(null, null);
        }

        /// <summary>
        /// Run when the UI is rebuilt, so that no cached row, halo or target points at destroyed
        /// objects.
        /// </summary>
        void ClearGuideRefs() { _gRows.Clear(); _gOn.Clear(); _gTargets.Clear(); _gTagTargets.Clear(); _gHalos.Clear(); _gTag = null; }

        void BuildGuideCard(Transform content)
        {
            var card = Card(_mid, "Guide Card", Hex("141a3a", 0.96f), 12, new RectOffset(12, 12, 10, 12), 6);
            if (_fresh)
            {
                // top-LEFT, at a fixed width so the steps wrap; its height is its content.
                card.anchorMin = card.anchorMax = new Vector2(0f, 1f);
                card.pivot = new Vector2(0f, 1f);
                card.anchoredPosition = new Vector2(8f, -8f);
                card.sizeDelta = new Vector2(340f, 0f);
                Get<ContentSizeFitter>(card.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _gCard = card.gameObject;
            var head = HBox(card, 8, TextAnchor.MiddleLeft, "Guide Head");
            _gTitle = Txt(head, "এখন কী করবেন", 17, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(_gTitle.gameObject, 1f);

            // A DRAWN close control, not the text ✕ — that particular character isn't in every font
            // and read as a tofu box here. Two diagonal bars in a button, like every close control.
            var close = UiRect("Close", head, true); bool fc = _fresh;
            var cx = Get<Image>(close.gameObject);
            if (fc)
            {
                var le0 = Get<LayoutElement>(close.gameObject); le0.minWidth = le0.preferredWidth = le0.minHeight = le0.preferredHeight = 32; le0.flexibleWidth = 0; cx.sprite = Round; cx.color = new Color(1f, 1f, 1f, 0.10f);
                for (int k = 0; k < 2; k++)
                {
                    var bar = UiRect(k == 0 ? "Bar A" : "Bar B", close, true);
                    var gl = Get<Image>(bar.gameObject);
                    bar.anchorMin = bar.anchorMax = new Vector2(.5f, .5f); bar.pivot = new Vector2(.5f, .5f); bar.sizeDelta = new Vector2(16f, 2.6f); bar.anchoredPosition = Vector2.zero; bar.localRotation = Quaternion.Euler(0f, 0f, k == 0 ? 45f : -45f); gl.color = CInk; gl.raycastTarget = false; Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                }
            }
            var closeBtn = Get<Button>(close.gameObject); bool fcb = _fresh;
            // Navigation is off so keyboard or pad focus never lands on the close button and
            // leaves it looking highlighted.
            if (fcb) { closeBtn.targetGraphic = cx; var cb = closeBtn.colors; cb.highlightedColor = new Color(2.5f, 2.5f, 2.5f); cb.colorMultiplier = 3f; closeBtn.colors = cb; closeBtn.navigation = new Navigation { mode = Navigation.Mode.None }; }
            closeBtn.onClick.AddListener(CloseGuide);

            // Exactly five rows exist. Guide shows only as many as there are steps, so steps
            // beyond the fifth are never listed.
            for (int i = 0; i < 5; i++)
            {
                // the step number is a circle IN the row, left of the text — "a step" is a thing
                // you can point at. ancor a padded HORIZONTAL row: centring children in the row's
                // middle stranded a fixed badge on its own line, well above its text.
                var row = UiRect("Step", card, true); bool fr = _fresh;
                var bg = Get<Image>(row.gameObject);
                if (fr)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 20f / 5.625f; bg.raycastTarget = false;
                    var l = Get<HorizontalLayoutGroup>(row.gameObject);
                    l.padding = new RectOffset(8, 8, 6, 6); l.spacing = 10; l.childAlignment = TextAnchor.MiddleLeft; l.childControlWidth = l.childControlHeight = true; l.childForceExpandWidth = l.childForceExpandHeight = false;
                }

                var badge = Plain(row, "Number", CMuted, 28f, 28f, 14f);
                // The digit is stretched over the whole badge and kept out of layout, so it sits centred in its circle.
                var num = Txt(badge.transform, EnergyContent.Bn(i + 1), 15f, Hex("0b0f22", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh) { Stretch(num.rectTransform, 0f, 0f, 0f, 0f); num.textWrappingMode = TextWrappingModes.NoWrap; Get<LayoutElement>(num.gameObject).ignoreLayout = true; }
                var text = Txt(row, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh) { Flex(text.gameObject, 1f); text.lineSpacing = 6f; }
                _gRows.Add(new GuideRow { go = row.gameObject, bg = bg, badge = badge, num = num, text = text });
            }

            // the one thing to do right now, floating over the pill it points to
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var gt = Get<Image>(_gTag.gameObject);
            gt.sprite = Round; gt.type = Image.Type.Sliced; gt.pixelsPerUnitMultiplier = 2.2857144f; gt.color = CGold; gt.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
            var tl = Get<HorizontalLayoutGroup>(_gTag.gameObject); tl.padding = new RectOffset(12, 12, 2, 4); tl.childControlWidth = tl.childControlHeight = true; tl.childForceExpandWidth = tl.childForceExpandHeight = false; tl.childAlignment = TextAnchor.MiddleCenter;
            // Height is left to the fixed 30 set below. Letting the layout control it let the text
            // resize away from the badge.
            tl.childControlHeight = false; // the text grows this HEIGHT — the badge stayed fixed, and the words ended up outside it
            var tsz = Get<ContentSizeFitter>(_gTag.gameObject);
            tsz.horizontalFit = ContentSizeFitter.FitMode.PreferredSize; tsz.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            // no extra line spacing or inset margin in the tag's height
            _gTagText.lineSpacing = 0; _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            _gTag.gameObject.SetActive(false);
        }

        // Each row's text is rewritten in place, and only the row being worked on is highlighted.

        void Guide(string[] steps, int cur)
        {
            _gSteps = steps ?? new string[0]; _gCur = cur;
            // record every step BEFORE this one as done — so stepping back in the game level tray
            // leaves the finished guidance quiet too, rather than re-opening it over a completed level
            for (int i = 0; i < cur && i < _gSteps.Length; i++) _gDone.Add(_gSteps[i]);
            bool allDone = true;
            // An empty step list leaves allDone true, so an empty guide is always muted.
            foreach (var s in _gSteps) allDone &= _gDone.Contains(s);
            // muted for good once the whole guidance has been covered, not per-frame — a level can
            // pass through "cur >= length" several times while the player works through it
            _gMute = _gClosed || allDone || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            // the card itself stays hidden
            if (_gCard) _gCard.SetActive(false);
            // This step is the last one the level teaches: the player will FINISH it in the middle of
            // this very step, so count it covered NOW.
            if (cur == _gSteps.Length - 1) _gDone.Add(_gSteps[cur]);

            for (int i = 0; i < _gRows.Count; i++)
            {
                var r = _gRows[i];
                bool used = i < _gSteps.Length;
                r.go.SetActive(used);
                if (!used) continue;
                SetText(r.text, _gSteps[i]);

                bool isDone  = i < cur, isCur = i == cur;
                r.bg.color   = isCur ? Hex("2e2463", 1f) : new Color(1f, 1f, 1f, isDone ? 0.03f : 0f);
                r.badge.color = isDone ? CGood : isCur ? CGold : Hex("343a66", 1f);
                r.num.color   = isDone || isCur ? Hex("0b0f22", 1f) : CMuted;
                r.text.color  = isCur ? Color.white : isDone ? Fade(CGood, 0.85f) : CMuted;
                r.text.fontStyle = isCur ? FontStyles.Bold : FontStyles.Normal;
            }
            // The step number is capped at the step count, so the counter never reads past its
            // total.
            if (_gTitle) SetText(_gTitle, cur >= _gSteps.Length ? "সব ধাপ শেষ! আবার করে দেখতে পারেন"
                                     : "এখন কী করবেন · ধাপ " + EnergyContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + EnergyContent.Bn(_gSteps.Length));
        }

        /// <summary>
        /// Aim the pulse at whatever the current step needs. Any number of controls — several
        /// sliders may all need to move, or there may be two sensible ways to go. Cleared when
        /// nothing applies, so a step that needs no control leaves none lit.
        ///
        /// Pills whose button is inactive are skipped, so nothing points at a control that isn't there.
        /// </summary>
        void Point(params Pill[] dock) { PointAll(dock, null); }
        void PointPanel(params RectTransform[] panel) { PointAll(null, panel); }
        /// <summary>
        /// Clears the old highlight before lighting the new one, so each call replaces the set
        /// rather than adding to it. With null for both arrays it only clears, which is how
        /// CloseGuide darkens everything. A call made during a canvas rebuild is stored whole, and
        /// a later stored request replaces an earlier one.
        /// </summary>
        void PointAll(Pill[] dock, RectTransform[] panel)
        {
            // Canvases must not be added or re-sorted while a layout or graphics rebuild is running:
            // remember the request and finish it once the rebuild has passed.
            if (UnityEngine.UI.CanvasUpdateRegistry.IsRebuildingLayout() || UnityEngine.UI.CanvasUpdateRegistry.IsRebuildingGraphics())
            { _gPending = true; _gPendDock = dock; _gPendPanel = panel; return; }
            _gPending = false;

            foreach (var p in _gOn)
                if (p != null && p.button) { SetPillOn(p, false); p.button.transform.localScale = Vector3.one; }
            _gOn.Clear();
            // revert every highlighted target. The halos are REUSED per target (see AddTarget), so
            // deactivate rather than destroy — a re-Point must not pay to rebuild them all.
            foreach (var t in _gTargets)
                if (t)
                {
                    t.localScale = Vector3.one;
                    // A halo is hidden here only if its target is still alive. A destroyed target
                    // drops out, and its dictionary entry is replaced when AddTarget sees the dead
                    // halo.
                    if (_gHalos.TryGetValue(t, out var stale) && stale) stale.gameObject.SetActive(false);
                    var c = t.GetComponent<Canvas>(); if (c) c.overrideSorting = false;
                }
            _gTargets.Clear();
            if (_gMute)
            {                                        // muted → go quiet
                if (_gTag) _gTag.gameObject.SetActive(false);
                return;
            }

            if (dock != null)
                foreach (var p in dock)
                    if (p != null && p.button && p.button.gameObject.activeSelf)
                    { SetPillOn(p, true); _gOn.Add(p); AddTarget((RectTransform)p.button.transform); }
            if (panel != null)
                foreach (var r in panel) if (r) AddTarget(r);

            if (!_gTag) return;
            _gTagTargets.Clear();
            // Only targets outside a ScrollRect get the floating tag. A tag over scrolled content
            // would not follow it or be clipped with it.
            foreach (var t in _gTargets) if (t && !t.GetComponentInParent<ScrollRect>()) _gTagTargets.Add(t);
            _gTag.gameObject.SetActive(_gTagTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            // and above the canvases WE lifted around it, which themselves start above the base canvas
            if (Application.isPlaying)
            {
                var tc = _gTag.GetComponent<Canvas>();
                if (!tc) tc = _gTag.gameObject.AddComponent<Canvas>();
                // The tag sits one order above the lifted targets (+40), so it draws over the
                // controls it points at.
                tc.overrideSorting = true; tc.sortingOrder = canvasSortingOrder + 41;
            }
            if (_gTagText) SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            // Reuse the target's halo across pointer refreshes rather than rebuilding it each time.
            if (!_gHalos.TryGetValue(t, out var halo) || !halo)
            {
                var hrt = UiRect("Guide Halo", t, false);
                halo = Get<Image>(hrt.gameObject);
                hrt.anchorMin = Vector2.zero; hrt.anchorMax = Vector2.one; hrt.pivot = new Vector2(.5f, .5f);
                hrt.offsetMin = new Vector2(-8f, -8f); hrt.offsetMax = new Vector2(8f, 8f);
                Get<LayoutElement>(hrt.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8f); halo.type = Image.Type.Sliced; halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // The halo is moved last so it draws over the target's own children.
            halo.transform.SetAsLastSibling();
            if (!Application.isPlaying) return;
            // Targets inside a ScrollRect get no Canvas of their own. Overriding sorting there
            // would lift them above the viewport mask. Instead they are scrolled into view over
            // the next four StepGuide frames.
            if (t.GetComponentInParent<ScrollRect>()) { _gScrollFrames = 4; return; }
            var node = t.GetComponent<Canvas>();
            // A Canvas that overrides sorting stops receiving clicks through the parent's
            // raycaster, so a GraphicRaycaster goes with it to keep the control pressable.
            if (!node) { node = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
            node.overrideSorting = true; node.sortingOrder = canvasSortingOrder + 40;   // above everything else, so the highlight actually shows
        }

        void ScrollTargetsIntoView()
        {
            ScrollRect scroll = null; RectTransform view = null; float lowest = float.MaxValue, highest = float.MinValue;
            foreach (var t in _gTargets)
            {
                if (!t || !t.gameObject.activeInHierarchy) continue;
                var s = t.GetComponentInParent<ScrollRect>();
                if (!s || !s.content || !s.viewport) continue;
                // Targets under a second ScrollRect are ignored. Only the first panel found is
                // scrolled.
                if (scroll && s != scroll) continue; // the guide should own at most one panel
                scroll = s; view = s.viewport; t.GetWorldCorners(GCorners);
                for (int i = 0; i < 4; i++) { float y = view.InverseTransformPoint(GCorners[i]).y; lowest = Mathf.Min(lowest, y); highest = Mathf.Max(highest, y); }
            }
            if (!scroll) return;
            const float pad = 26f; var r = view.rect; float delta = 0f;
            // Example: viewport yMax 200, highest corner at 190 gives delta = -(190+26-200) = -16.
            // If the top edge is clear but the bottom is not, the upward move is capped so the top
            // edge stays inside the padded view.
            if (highest + pad > r.yMax) delta = -(highest + pad - r.yMax);
            else if (lowest - pad < r.yMin) delta = Mathf.Min(r.yMin - (lowest - pad), r.yMax - (highest + pad));
            // Shifts under half a unit are skipped, so a target already in view leaves the scroll
            // position and velocity alone.
            if (Mathf.Abs(delta) < 0.5f) return;
            var content = scroll.content;
            // Content scrolls only between 0 and its overflow height. Content shorter than the
            // viewport gives maxPos 0 and cannot move.
            float maxPos = Mathf.Max(0f, content.rect.height - r.height);
            var pos = content.anchoredPosition; pos.y = Mathf.Clamp(pos.y + delta, 0f, maxPos); content.anchoredPosition = pos;
            scroll.velocity = Vector2.zero;
        }

        void StepGuide()
        {
            // a deferred pointer request is finished here, without waiting for the next refresh
            if (_gPending) PointAll(_gPendDock, _gPendPanel);
            // Scrolling is retried over several frames, since layout may not have settled on the
            // first.
            if (_gScrollFrames > 0) { _gScrollFrames--; ScrollTargetsIntoView(); }
            float t = Time.unscaledTime;
            // The pulse runs from 0 to 1 at about 0.9 cycles a second. It uses unscaled time so it
            // keeps moving while the game is paused.
            float pulse = 0.5f + 0.5f * Mathf.Sin(t * 5.5f);
            foreach (var rt in _gTargets)
                if (rt && _gHalos.TryGetValue(rt, out var halo) && halo)
                    halo.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.75f + 0.25f * pulse);
            foreach (var p in _gOn)
                if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);
            if (!_gTag || !_gTag.gameObject.activeSelf) return;

            // Several valid pills form one row. Aim at the middle between the first and last
            // pill: readable outside one button and still obviously belonging to the whole choice.
            if (_gTagTargets.Count == 0 || !_gTagTargets[0] || !_gTagTargets[0].gameObject.activeInHierarchy)
            { _gTag.gameObject.SetActive(false); return; }
            var first = _gTagTargets[0];
            var fc = GCorners; first.GetWorldCorners(fc);
            var last = _gTagTargets[_gTagTargets.Count - 1] ? _gTagTargets[_gTagTargets.Count - 1] : first;
            var lc = GCorners2; last.GetWorldCorners(lc);
            // The tag's bottom-centre pivot is placed at the midpoint between the first pill's
            // top-left corner and the last pill's top-right corner, at the first pill's top edge.
            var target = new Vector3((fc[1].x + lc[2].x) * .5f, fc[1].y, 0f);
            float k = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            // The lift bobs between 6 and 11 canvas units with the pulse. It is scaled by the
            // root's world scale so the gap holds at any canvas scale.
            _gTag.position = target + Vector3.up * ((6f + 5f * pulse) * k);
        }
        #endregion // guide
    }
}
