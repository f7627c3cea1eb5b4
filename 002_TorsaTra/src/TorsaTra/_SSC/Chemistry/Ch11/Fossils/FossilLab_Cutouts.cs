/*
 * Runs two teaching stages and the guided-hint system of a partial MonoBehaviour. In the
 * functional-group stage, FgBuild turns the selected reaction's FossilContent indices into
 * reactant and product ball-and-stick models, and GroupsGo starts the _fgT timer. UpdateGroups
 * then advances that timer every frame; once it passes 1.2 s, the reaction is marked done and the
 * litmus test unlocks. For hints, Done records a key and calls RefreshGuide, and Hint clears old
 * highlights before adding a halo and a front canvas for each new target. StepGuide pulses those
 * halos and moves the floating tag each frame. In the hydrocarbon stage, the series index _hcS and
 * carbon count _hcCount fix the hydrogen count, the built model and the condensed formula.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Image = UnityEngine.UI.Image;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils {

    public partial class FossilLab : MonoBehaviour
    {
        // ============================================================ GROUPS
        // A reaction turns the left molecule into the right one; the new
        // functional group is marked with a glowing halo.
        void ClearGroupsRefs() { _fgRoot = _fgLeft = _fgRight = _fgHalo = _fgLitmus = null; _fgLitmusR = null; _fgTitle = _fgArrow = _fgLeftL = _fgRightL = null; _fgRx = null; _fgGo = _fgTest = null; _fgRead = _fgMsg = null; _fgAsk = null; }

        /// <summary>
        /// Creates only the fixed 3D parts of the stage; the two molecules come later from FgBuild.
        /// _result3D is also assigned by BuildHydrocarbonStage, so whichever stage is built last
        /// owns it.
        /// </summary>
        void BuildGroupsStage()
        {
            _fgRoot = Node("Functional Group Model", _view).transform;
            // Only the x position of the arrow changes after this; UpdateGroups sways it each
            // frame.
            _fgArrow = Tag3D(_fgRoot, "→", new Vector3(0, 0.1f, 0), Hex("ffe066"), 5f, "Arrow");
            _fgLeftL = Tag3D(_fgRoot, "", new Vector3(-2.1f, -1.35f, 0), CInk, 2.2f, "Left Name");
            _fgRightL = Tag3D(_fgRoot, "", new Vector3(2.1f, -1.35f, 0), CInk, 2.2f, "Right Name");
            // Stays hidden until reaction progress passes 0.9; UpdateGroups recomputes its
            // position every frame from _fgGroup.
            _fgHalo = Glow(_fgRoot, Hex("ffd43b", 0.75f), 1.8f, "Group Halo", false);
            // Litmus strip hangs at the side; it turns red only for ethanoic
            // acid (the one reactant that is an acid in solution).
            _fgLitmusR = Box(_fgRoot, "Litmus Strip", new Vector3(3.4f, -0.2f, 0), new Vector3(0.18f, 1.4f, 0.03f), Hex("4dabf7"));
            // The transform is kept for showing and hiding the strip, and the renderer for tinting
            // it.
            _fgLitmus = _fgLitmusR.transform;
            _fgTitle = Label(_fgRoot, "", CLabel, 3.4f, "Name Label", false);
            _fgTitle.transform.localPosition = new Vector3(0, 2f, 0);
            _result3D = ResultLabel(_fgRoot, 1.6f, 9f);
        }

        /// <summary>
        /// Removes the old models before checking _fgRoot, so switching reactions never leaves a
        /// stale pair behind.
        /// </summary>
        void FgBuild()
        {
            Wipe(ref _fgLeft);
            Wipe(ref _fgRight);
            if (_fgRoot == null) return;
            List<SAtom> a = new(); List<SBond> b = new();
            // The same atom and bond lists serve both molecules. Only the product's group position
            // is kept, in _fgGroup, because the halo is placed by it.
            FgMolecule(FossilContent.GFrom[_fgSel], a, b, out Vector3 gl);
            _fgLeft = BallStick(_fgRoot, "Reactant", a, b, 0.95f, new Vector3(-2.1f, 0.15f, 0));
            FgMolecule(FossilContent.GTo[_fgSel], a, b, out _fgGroup);
            // The product sits at x = 2.1 with scale 0.95. UpdateGroups uses the same base point
            // and factor to place the halo.
            _fgRight = BallStick(_fgRoot, "Product", a, b, 0.95f, new Vector3(2.1f, 0.15f, 0));
        }

        void BuildGroupsControls(Transform content)
        {
            RectTransform p = VBox(content, 10, "Groups Panel");
            Section(p, "বিক্রিয়া বেছে নিন");
            // Each reaction pill records the "g_rx" guide key, selects its reaction and restarts
            // the animation from the beginning.
            _fgRx = PillFlow(p, "Reaction Buttons", FossilContent.GRxn.Length, 1, 15, delegate(int i)
            { Done("g_rx"); _fgSel = i; GroupsRestart(); });
            for (int i = 0; i < FossilContent.GRxn.Length; i++) SetPillText(_fgRx[i], FossilContent.GRxn[i]);
            RectTransform r = HBox(p, 8, TextAnchor.MiddleLeft, "Groups Actions");
            _fgGo = MakePill(r, "বিক্রিয়া ঘটান", 0, GroupsGo, 16);
            _fgTest = MakePill(r, "নীল লিটমাস দিন", 1, GroupsLitmus, 15);
            RectTransform a = Card(p, "Reading", CPanelCard, 12, new RectOffset(12, 12, PmCount, 12), 6);
            SectionHeader(a, "সমীকরণ", "");
            _fgRead = InfoText(a, "", 16, CInk, "Values");
            NoteCard(p, out _fgMsg);
            _fgAsk = MakeAsk(p, "Groups Ask", FossilContent.GQuiz);
            Pause(p);
            // Registers this panel as the control root for the current Part.
            _ctrlRoots[Part] = p.gameObject;
        }

        void BuildGroupsInfo(Transform content)
        {
            RectTransform p = VBox(content, 12, "Groups Info");
            InfoHeader(p, "কার্যকরী মূলক", FossilContent.PartTags[4], "হাইড্রোকার্বন থেকে নতুন যৌগ");
            RectTransform a = InfoBlock(p, "Intro");
            InfoText(a, "হাইড্রোকার্বনে একটি বিশেষ পরমাণুগুচ্ছ বা <b>কার্যকরী মূলক</b> যোগ হলে নতুন ধর্মের যৌগ তৈরি হয়: <b>-OH</b> থাকলে অ্যালকোহল, <b>-CHO</b> থাকলে অ্যালডিহাইড, <b>-COOH</b> থাকলে জৈব এসিড বা ফ্যাটি এসিড। পেট্রোলিয়াম থেকে পাওয়া হাইড্রোকার্বন থেকেই এগুলো তৈরি করা যায়।", 16, CInk);
            Table(p, "Uses Table", "অ্যালকোহল, অ্যালডিহাইড ও এসিডের ব্যবহার", FossilContent.GHead, FossilContent.GRows);
            PointCards(p, FossilContent.GPoints);
            ExampleCards(p, FossilContent.GExamples);
            _panes[Part] = p.gameObject;
        }

        /// <summary>
        /// Clears the quiz and every completion flag, then returns to reaction 0 in its not-started
        /// state.
        /// </summary>
        void ResetGroups() { AskReset(_fgAsk); for (int i = 0; i < _fgDone.Length; i++) _fgDone[i] = false; _fgSel = 0; GroupsRestart(); }

        void GroupsRestart()
        {
            // A value of -1 means not started. Resetting both timers enables Go again and disables
            // the litmus button.
            _fgT = -1; _fgLitT = -1;
            Note(_fgMsg, ""); FgBuild(); GroupsUI();
        }

        void GroupsGo()
        {
            // Go works once per reaction until the next restart. Setting _fgT to 0 is what makes
            // UpdateGroups start advancing it.
            if (_fgT >= 0) return;
            Done("g_go");
            _fgT = 0;
            GroupsUI();
        }

        // Blue litmus turns red ONLY with an acid that dissociates in
        // solution — that is the specific point the chapter makes.
        void GroupsLitmus()
        {
            // Litmus is allowed only after the reaction has finished (1.2 s) and only once.
            // UpdateGroups animates the colour from _fgLitT.
            if (_fgLitT >= 0 || _fgT < 1.2f) return;
            Done("g_litmus");
            _fgLitT = 0;
            // Product index 4 is the only case that gives the red-litmus message. Any other
            // product gets a message that names the molecule.
            bool a = FossilContent.GTo[_fgSel] == 4;
            Note(_fgMsg, a ? "<b>নীল লিটমাস লাল হলো!</b> ইথানয়িক এসিড দুর্বল এসিড, জলীয় দ্রবণে সামান্য আয়নিত হয়ে H<sup>+</sup> দেয়।" : "লিটমাসের রং বদলায়নি; " + FossilContent.GMol[FossilContent.GTo[_fgSel]] + " এসিড নয়।", a ? 1 : 0);
            GroupsUI();
        }

        void GroupsUI()
        {
            // Reactions already finished, other than the selected one, keep a CRight fill to show
            // progress.
            if (_fgRx != null)
                for (int i = 0; i < _fgRx.Count; i++) { SetPillOn(_fgRx[i], i == _fgSel); if (_fgDone[i] && i != _fgSel) _fgRx[i].fill.color = CRight; }
            // a means the reaction has completed. Until then the product label shows a muted "?"
            // and the equation omits the new-group line.
            bool a = _fgT >= 1.2f;
            SetPillDisabled(_fgGo, _fgT >= 0); SetPillDisabled(_fgTest, !a || _fgLitT >= 0);
            int x = FossilContent.GFrom[_fgSel], y = FossilContent.GTo[_fgSel];
            SetText(_fgRead, FossilContent.GRxnEq[_fgSel] + (a ? "<br>নতুন কার্যকরী মূলক: <b>" + FossilContent.GGroup[_fgSel] + "</b>" : ""));
            SetLabel(_fgTitle, FossilContent.GMol[x] + " থেকে " + FossilContent.GMol[y], CLabel);
            SetLabel(_fgLeftL, FossilContent.GMol[x] + "<br><size=80%>" + FossilContent.GMolF[x] + "</size>", CInk);
            SetLabel(_fgRightL, a ? FossilContent.GMol[y] + "<br><size=80%>" + FossilContent.GMolF[y] + "</size>" : "?", a ? Hex("ffe066") : CMuted);
            ShowTip(a ? "হলুদ আভা দেখাচ্ছে নতুন কার্যকরী মূলক: " + FossilContent.GGroup[_fgSel] : "\"বিক্রিয়া ঘটান\" চাপলে ডানের অণু তৈরি হবে।");
            UpdateBadge();
        }

        /// <summary>
        /// _fgT advances only while dt &gt; 0, so a zero dt freezes the reaction. The wobble still
        /// runs, because it uses Time.time.
        /// </summary>
        void UpdateGroups(float dt, float raw)
        {
            float t = Time.time;
            if (_fgT >= 0 && dt > 0)
            {
                float prev = _fgT;
                _fgT += dt;
                // Fires only on the frame that crosses 1.2. For example, prev 1.18 plus dt 0.03
                // gives 1.21 and triggers; on the next frame prev is already 1.21, so it does not
                // fire again.
                if (prev < 1.2f && _fgT >= 1.2f)
                {
                    if (!_fgDone[_fgSel])
                    {
                        _fgDone[_fgSel] = true;
                        // Because of the flag guard, the finale plays only when the last
                        // unfinished reaction completes for the first time.
                        bool all = true; foreach (bool d in _fgDone) all &= d;
                        if (all) { ShowFlash("পুরো শিকল সম্পন্ন!", "হাইড্রোকার্বন থেকে অ্যালকোহল, অ্যালডিহাইড, এসিড, লবণ", 2.6f); Celebrate(new Vector3(2.1f, 0, 0)); }
                    }
                    Note(_fgMsg, "<b>" + FossilContent.GMol[FossilContent.GTo[_fgSel]] + " তৈরি হলো।</b> " + FossilContent.GRxnEq[_fgSel], 1);
                    GroupsUI();
                }
            }
            // s is smoothed progress from 0 to 1. For example, _fgT = 0.6 gives a clamp of 0.5,
            // and SmoothStep returns 0.5; any _fgT of 1.2 or more gives 1.
            float s = _fgT < 0 ? 0 : Mathf.SmoothStep(0, 1, Mathf.Clamp01(_fgT / 1.2f));
            // The reactant shrinks from scale 0.95 to 0.7125 (0.95 × 0.75) as s goes from 0 to 1.
            if (_fgLeft != null) { _fgLeft.localScale = Vector3.one * 0.95f * Mathf.Lerp(1f, 0.75f, s); _fgLeft.localRotation = Quaternion.Euler(0, Wave(t, 0.5f, 20), 0); }
            // The product stays hidden until s passes 0.01. The 0.01 scale floor avoids a zero
            // scale.
            if (_fgRight != null) { _fgRight.gameObject.SetActive(s > 0.01f); _fgRight.localScale = Vector3.one * 0.95f * Mathf.Max(0.01f, s); _fgRight.localRotation = Quaternion.Euler(0, Wave(t, 0.5f, 20, 1), 0); }
            if (_fgArrow != null) _fgArrow.transform.localPosition = new Vector3(Wave(t, 2f, 0.08f), 0.1f, 0);
            if (_fgHalo != null)
            {
                _fgHalo.gameObject.SetActive(s > 0.9f);
                // Product base point, plus the group offset scaled by the model's 0.95, plus a
                // -0.3 z shift. The scale then pulses between 1.15 and 1.45.
                _fgHalo.localPosition = new Vector3(2.1f, 0.15f, 0) + _fgGroup * 0.95f + new Vector3(0, 0, -0.3f);
                _fgHalo.localScale = Vector3.one * (1.3f + 0.15f * Mathf.Sin(t * 3f));
            }
            // Blue litmus strip: appears after an acid, then turns red.
            if (_fgLitmus != null)
            {
                // The strip appears only when the product is index 4 and the reaction is nearly
                // complete.
                bool acid = FossilContent.GTo[_fgSel] == 4;
                _fgLitmus.gameObject.SetActive(acid && s > 0.9f);
                // The litmus timer advances here, not in GroupsLitmus. The colour fades from blue
                // to red over 1.5 s; for example, _fgLitT = 0.75 gives k = 0.5, halfway.
                if (_fgLitT >= 0) _fgLitT += dt;
                float k = _fgLitT < 0 ? 0 : Mathf.Clamp01(_fgLitT / 1.5f);
                Tint(_fgLitmusR, Color.Lerp(Hex("4dabf7"), Hex("ff6b6b"), k), Color.black);
            }
        }

        string GroupsBadge()
        {
            // Counts completed reactions and converts the count with FossilContent.Bn. The
            // denominator is a fixed string.
            int d = 0; foreach (bool x in _fgDone) if (x) d++;
            return FossilContent.GRxn[_fgSel] + " · " + FossilContent.Bn(d) + "/৪";
        }

        void GroupsGuide()
        {
            // Points at Go while the reaction has not started. After the first Go, the key becomes
            // the starred "g_go2*", so the recorded "g_go" key no longer hides this hint.
            if (_fgT < 0) { Hint(_gDone.Contains("g_go") ? "g_go2*" : "g_go", new[] { _fgGo }); return; }
            // Starred keys are never passed to Done in this code, so these hints stay until the
            // state that causes them changes.
            if (_fgT >= 1.2f && FossilContent.GTo[_fgSel] == 4 && _fgLitT < 0) { Hint("g_litmus*", new[] { _fgTest }); return; }
            if (_fgT >= 1.2f)
            {
                // Points to the first unfinished reaction pill. When all are finished, the quiz
                // guide gets its turn, and if it has nothing to show, the hint is cleared.
                for (int i = 0; i < _fgDone.Length; i++)
                    if (!_fgDone[i]) { Hint("g_next*", new[] { _fgRx[i] }); return; }
                if (!AskGuide(_fgAsk)) Hint("none", null);
            }
            else Hint("none", null);
        }

        // ---------------- GUIDED LEARNING DRIVER -------------------------
        // Pulse a gold halo around exactly the control(s) to use, float a
        // tag above them, and drop the hint once its key is marked done.
        // RefreshGuide() recomputes the whole guidance state from the
        // current sim state.
        void ClearGuideRefs()
        {
            // Drops only cached references and lists; the halo and canvas objects themselves are
            // not destroyed here.
            _gOn.Clear(); _gTargets.Clear(); _gHalos.Clear(); _gFront.Clear();
            _gTag = null; _gTagText = null;
        }

        // Container of a pill row or of a stepper's buttons.
        static RectTransform FlowOf(List<Pill> pills)
        {
            // Returns null for a null or empty list, or when the first pill has no button.
            // Otherwise it returns that button's parent.
            if (pills == null || pills.Count == 0 || pills[0].button == null) return null;
            return pills[0].button.transform.parent as RectTransform;
        }
        /// <summary>
        /// The check on s.minus.button uses Unity's implicit bool, so a destroyed button also
        /// yields null.
        /// </summary>
        static RectTransform RowOf(Stepper s) => s == null || s.minus == null || !s.minus.button ? null : s.minus.button.transform.parent as RectTransform;

        /// <summary>
        /// Pivot and anchors sit at the bottom centre, so StepGuide's position is the point just
        /// under the tag. The width fits the text, and the height is fixed at 30.
        /// </summary>
        void BuildGuideTag()
        {
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            Image img = Get<Image>(_gTag.gameObject);
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = 2.2857144f;
            img.color = CGold;
            img.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0);
            HorizontalLayoutGroup hg = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            hg.padding = new RectOffset(12, 12, 2, 4);
            hg.childControlWidth = true;
            hg.childControlHeight = false;
            hg.childForceExpandWidth = hg.childForceExpandHeight = false;
            hg.childAlignment = TextAnchor.MiddleCenter;
            ContentSizeFitter fit = Get<ContentSizeFitter>(_gTag.gameObject);
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            // Wrapping disabled and a fixed line height keep the label on
            // one line at a constant height.
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            // Own canvas so the tag floats above every overlay too.
            Canvas c = Get<Canvas>(_gTag.gameObject);
            c.overrideSorting = true;
            // One above the +30 used for highlighted targets in AddTarget, so the tag draws over
            // them.
            c.sortingOrder = canvasSortingOrder + 31;
            // Stays hidden until Hint finds at least one target.
            _gTag.gameObject.SetActive(false);
        }

        void Done(string key) { _gDone.Add(key); RefreshGuide(); }

        /// <summary>
        /// Does nothing until BuildGuideTag has run, so Done is safe to call while the UI is still
        /// being built.
        /// </summary>
        void RefreshGuide() { if (_gTag == null) return; TopicGuide(); }

        // Highlight the given pills/controls after clearing the previous
        // highlights; a key that is already done just hides the tag.
        void Hint(string key, Pill[] pills = null, params RectTransform[] rects)
        {
            // Revert previous pill scaling; remove previous highlights.
            foreach (Pill p in _gOn)
            {
                // Undoes the pulse scaling that StepGuide applied to each previously highlighted
                // pill.
                if (p == null || p.button == null) continue;
                SetPillOn(p, false);
                p.button.transform.localScale = Vector3.one;
            }
            _gOn.Clear();
            foreach (RectTransform t in _gTargets)
            {
                if (t == null) continue;
                if (t.GetComponent<Button>() != null) t.localScale = Vector3.one;
                if (_gHalos.TryGetValue(t, out Image h) && h != null) h.gameObject.SetActive(false);
                // Halos and canvases are kept in dictionaries for reuse. Only their visibility and
                // sorting override are switched off here.
                if (_gFront.TryGetValue(t, out Canvas cv) && cv != null) cv.overrideSorting = false;
            }
            _gTargets.Clear();

            // A completed key, or edit mode, leaves everything cleared and hides the tag.
            if (_gDone.Contains(key) || !Application.isPlaying)
            {
                if (_gTag != null) _gTag.gameObject.SetActive(false);
                return;
            }

            if (pills != null)
                foreach (Pill p in pills)
                {
                    // Inactive pills are skipped, so a hint for a hidden panel shows no tag.
                    if (p == null || p.button == null || !p.button.gameObject.activeInHierarchy) continue;
                    SetPillOn(p, true);
                    _gOn.Add(p);
                    AddTarget((RectTransform)p.button.transform);
                }
            if (rects != null)
                foreach (RectTransform r in rects)
                    if (r != null && r.gameObject.activeInHierarchy) AddTarget(r);

            if (_gTag == null) return;
            _gTag.gameObject.SetActive(_gTargets.Count > 0);
            _gTag.SetAsLastSibling();
            if (_gTargets.Count > 0) ScrollIntoView(_gTargets[0]);
            // Uses the plural text when there is more than one target, or a rect-only call with an
            // unstarred key. For example, one rect, no pills and key "x" gives the plural text,
            // while key "x*" gives the singular.
            bool multi = _gTargets.Count > 1 || (rects != null && rects.Length > 0 && pills == null && !key.EndsWith("*"));
            if (_gTagText != null) SetText(_gTagText, multi ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            // Each target gets one halo, created on first use and reused after that.
            if (!_gHalos.TryGetValue(t, out Image halo) || halo == null)
            {
                // Rounded inner-stroke ring sized just outside the control;
                // ignoreLayout so a layout Group doesn't get this child.
                RectTransform hr = UiRect("Guide Halo", t, false);
                halo = Get<Image>(hr.gameObject);
                hr.anchorMin = Vector2.zero;
                hr.anchorMax = Vector2.one;
                hr.pivot = new Vector2(0.5f, 0.5f);
                // Stretched to the parent and pushed 7 px outward on every side.
                hr.offsetMin = new Vector2(-7, -7);
                hr.offsetMax = new Vector2(7, 7);
                Get<LayoutElement>(hr.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(4f);
                halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            halo.transform.SetAsLastSibling();

            if (!_gFront.TryGetValue(t, out Canvas c) || c == null)
            {
                c = t.GetComponent<Canvas>();
                // A GraphicRaycaster is added alongside a new Canvas so the control still receives
                // clicks while its sorting is overridden.
                if (c == null) { c = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
                _gFront[t] = c;
            }
            c.overrideSorting = true;
            // Lifts the target above ordinary UI, but keeps it below the tag at +31.
            c.sortingOrder = canvasSortingOrder + 30;
        }

        // Inside the scrollable panels the target can be outside the
        // visible area — keep it in view with a small scroll.
        // Only the panel's own ScrollRect is moved, never the page.
        void ScrollIntoView(RectTransform t)
        {
            ScrollRect sr = t.GetComponentInParent<ScrollRect>();
            if (sr == null || sr.viewport == null || sr.content == null) return;
            // Forces a layout pass so the world corners reflect the current layout.
            Canvas.ForceUpdateCanvases();
            sr.viewport.GetWorldCorners(_gc1); // 0 bl,1 tl,2 tr,3 br
            t.GetWorldCorners(_gc2);
            float m = 46f * (_uiRoot != null ? _uiRoot.lossyScale.y : 1f); // reserve room for the floating tag above
            // up is how far the target's top plus margin m rises above the viewport top; down does
            // the same for the bottom. Example: viewport top 500, target top 480, m 46 gives up 26
            // and dy -26, which leaves the target top 46 below the viewport top.
            float up = _gc2[1].y + m - _gc1[1].y, down = _gc1[0].y - (_gc2[0].y - m);
            float dy = up > 0 ? -up : (down > 0 ? down : 0);
            if (Mathf.Approximately(dy, 0)) return;
            sr.StopMovement();
            Vector3 p = sr.content.position;
            sr.content.position = new Vector3(p.x, p.y + dy, p.z);
            // Reassigns the normalised position clamped to 0..1, which pulls the content back into
            // its scroll range if the shift overshot.
            sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition);
        }

        // Per frame: animate the halos/pulse and track the FIRST target so
        // the tag moves with it when the layout or scroll changes.
        void StepGuide()
        {
            if (_gTargets.Count == 0) return;
            // Uses unscaled time, so the pulse keeps running while the simulation's time scale is
            // zero.
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
            foreach (RectTransform t in _gTargets)
                if (t != null && _gHalos.TryGetValue(t, out Image h) && h != null)
                    h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.7f + 0.3f * pulse);
            foreach (Pill p in _gOn)
                if (p != null && p.button != null) p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);

            if (_gTag == null) return;
            RectTransform first = _gTargets[0];
            // The tag follows only the first target and hides whenever that target is inactive.
            if (first == null || !first.gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return;
            }
            if (!_gTag.gameObject.activeSelf) _gTag.gameObject.SetActive(true);
            RectTransform last = (_gTargets[_gTargets.Count - 1] != null) ? _gTargets[_gTargets.Count - 1] : first;
            first.GetWorldCorners(_gc1);
            last.GetWorldCorners(_gc2);
            // Centres the tag across the span from the first target's top-left corner to the last
            // target's top-right corner.
            float cx = (_gc1[1].x + _gc2[2].x) * 0.5f; // top-left .. top-right span
            float topY = _gc1[1].y;
            float scale = _uiRoot != null ? _uiRoot.lossyScale.y : 1f;
            // Raises the tag 6 to 11 units above the top, scaled by the UI root.
            _gTag.position = new Vector3(cx, topY, 0) + Vector3.up * ((6f + 5f * pulse) * scale);
        }

        // ============================================================ HYDROCARBON
        // ONE general model. The learner picks a homologous series and the
        // number of atoms; the 3D structure is BUILT from that choice (rule:
        // alkanes/alkenes/alkynes share the formula C_nH_{2n+2-2e}, so n and
        // the series fix the structure and the molecular formula).
        int HcMin => _hcS == 0 ? 1 : 2;                       // need a bond
        /// <summary>
        /// Alkane gives 2n+2, alkene 2n and alkyne 2n-2. For example, n = 3 with series 1 gives 6,
        /// which is C3H6.
        /// </summary>
        int HcH => _hcS == 0 ? 2 * _hcCount + 2 : _hcS == 1 ? 2 * _hcCount : 2 * _hcCount - 2;

        void ClearHydrocarbonRefs() { _hcRoot = _hcMol = null; _hcTitle = _hcFormula = _hcState = null; _hcSeries = null; _hcN = null; _hcRead = _hcMsg = null; _hcAsk = null; }

        /// <summary>
        /// Mirrors BuildGroupsStage. The molecule itself is created by HcBuild, and the legend orbs
        /// take their colours from ElColor.
        /// </summary>
        void BuildHydrocarbonStage()
        {
            _hcRoot = Node("Hydrocarbon Model", _view).transform;
            _hcFormula = Tag3D(_hcRoot, "", new Vector3(0, -1.55f, 0), Hex("ffe066"), 3f, "Formula Label");
            _hcState = Tag3D(_hcRoot, "", new Vector3(0, -2f, 0), CMuted, 1.9f, "State Label");
            Transform lg = Node("Legend", _hcRoot, false).transform;
            lg.localPosition = new Vector3(-3.2f, 1.5f, 0);
            Orb(lg, "C Key", Vector3.zero, 0.15f, ElColor("C"));
            Tag3D(lg, "কার্বন", new Vector3(0.55f, 0, 0), CInk, 1.6f, "C Key Label");
            Orb(lg, "H Key", new Vector3(0, -0.45f, 0), 0.11f, ElColor("H"));
            Tag3D(lg, "হাইড্রোজেন", new Vector3(0.7f, -0.45f, 0), CInk, 1.6f, "H Key Label");
            _hcTitle = Label(_hcRoot, "", CLabel, 3.4f, "Name Label", false);
            _hcTitle.transform.localPosition = new Vector3(0, 2f, 0);
            _result3D = ResultLabel(_hcRoot, 1.65f, 9f);
        }

        void HcBuild()
        {
            Wipe(ref _hcMol);
            if (_hcRoot == null) return;
            // The series is passed as _hcS + 1. This fills _hcAtoms and _hcBonds, which Condensed
            // reads, so HcBuild must run before any formula is shown.
            Hydrocarbon(_hcCount, _hcS + 1, _hcAtoms, _hcBonds);
            // The chain grows wider with every carbon; shrink the model
            // uniformly so longer chains still fit.
            float chainW = (_hcCount - 1) * 1.05f + 1.9f;
            // n = 4 gives a width of 3 × 1.05 + 1.9 = 5.05, and 6.4 / 5.05 ≈ 1.27 is capped to
            // 1.25. n = 6 gives 7.15, so the scale is about 0.895.
            float fit = Mathf.Min(1.25f, 6.4f / chainW);
            _hcMol = BallStick(_hcRoot, "Molecule", _hcAtoms, _hcBonds, fit, new Vector3(0, 0.15f, 0));
        }

        // CnH...: count each carbon's H's from the bond list.
        string Condensed()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _hcCount; i++)
            {
                int hCount = 0;
                // H atoms bonded to carbon i: find bonds (i, b) with b >= carbon-count
                foreach (SBond b in _hcBonds) if (b.a == i && b.b >= _hcCount) hCount++;
                sb.Append("C");
                if (hCount > 0) sb.Append("H").Append(hCount > 1 ? hCount.ToString() : "");
                // Only the first C–C bond shows the series symbol. For example, series 1 with n =
                // 3 and H counts 2, 1, 3 gives CH2=CH-CH3.
                if (i < _hcCount - 1) sb.Append(i == 0 ? (_hcS == 0 ? "-" : _hcS == 1 ? "=" : "≡") : "-");
            }
            return FossilContent.F(sb.ToString());
        }

        void BuildHydrocarbonControls(Transform content)
        {
            RectTransform p = VBox(content, 10, "Hydrocarbon Panel");
            Section(p, "শ্রেণি বেছে নিন");
            _hcSeries = PillFlow(p, "Series Buttons", 3, 1, 16, delegate(int i)
            { Done("h_series"); _hcS = i; _hcCount = Mathf.Max(HcMin, _hcCount); HcBuild(); HydrocarbonUI(); });
            for (int i = 0; i < 3; i++) SetPillText(_hcSeries[i], FossilContent.HSeries[i]);
            // Minus and plus request one carbon fewer or one more; HcSetN receives the requested
            // value.
            _hcN = MakeStepper(p, "কার্বন সংখ্যা (n)", delegate { HcSetN(_hcCount - 1); }, delegate { HcSetN(_hcCount + 1); });
            RectTransform a = Card(p, "Reading", CPanelCard, 12, new RectOffset(12, 12, PmCount, 12), 6);
            SectionHeader(a, "সংকেত বের করি", "");
            _hcRead = InfoText(a, "", 16, CInk, "Values");
            NoteCard(p, out _hcMsg);
            _hcAsk = MakeAsk(p, "Hydrocarbon Ask", FossilContent.HQuiz);
            Pause(p);
            _ctrlRoots[Part] = p.gameObject;
        }
    }
}
