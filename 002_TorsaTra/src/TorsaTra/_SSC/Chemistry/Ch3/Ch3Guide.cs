/*
 * Runs a step-by-step tutorial overlay on a Unity UI. Each step either surrounds its target
 * RectTransforms with pulsing halos and a gold label tag with an arrow, or places the tag over the
 * content area when it has no targets. Tick is called every frame and advances a step when its
 * done predicate returns true, when a hooked Button, Slider or Toggle fires, or after an off-UI
 * tap on a target-less step. It also skips a step whose targets stay hidden too long. Completion
 * is saved in PlayerPrefs, so outside the editor a finished guide starts finished. The visual
 * objects are created lazily and removed by Dispose.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3
{
    /// <summary>
    /// অধ্যায়-৩ ইন্টারঅ্যাক্টিভ গাইড — ধাপে ধাপে হাইলাইট আর ইশারা দেখায়।
    /// কাজ শেষ হলেই পরের ধাপ আপনাআপনি আসে।
    /// ধাপ <see cref="Step.targets"/> দিলে সেই জিনিসগুলোই হাইলাইট হয়; না দিলে ইশারা contentArea-তে থাকে।
    /// </summary>
    public sealed class Ch3Guide
    {
        /// <summary>
        /// The targets and done delegates are evaluated lazily on each scan or tick, so they can
        /// find objects created after the guide. An exception from either counts as "no targets" or
        /// "not done". A null targets makes the step target-less, which enables tap-to-advance.
        /// </summary>
        public sealed class Step { public string text; public Func<RectTransform[]> targets; public Func<bool> done; }
        public static Step Ui(string text, Func<RectTransform[]> targets, Func<bool> done = null)
            => new Step { text = text, targets = targets, done = done };
        /// <summary>
        /// Builds a target-less step; it ends on its done predicate or an off-UI press-and-release.
        /// </summary>
        public static Step Model(string text, Func<bool> done = null) => new Step { text = text, done = done };

        /// <summary>
        /// Keys take the form prefix + lab + "." + part; for example, lab "Acids" with part 2 gives
        /// "Ch3Guide.Acids.2".
        /// </summary>
        const string PrefPrefix = "Ch3Guide.";

        static readonly Color CGold   = new Color32(255, 212,  59, 255);
        static readonly Color CHalo   = new Color32(255, 159,  26, 255);
        static readonly Color CTagInk = new Color32( 43,  29,   0, 255);

        readonly string _key;
        readonly RectTransform _root;      // overlay root
        readonly RectTransform _area;      // contentArea — fallback placement
        readonly TMP_FontAsset _font;
        /// <summary>
        /// Turns raw tag text into what TMP displays; it is identity when none is given.
        /// </summary>
        readonly Func<string, string> _process;
        /// <summary>
        /// The tag's own Canvas sorts at this value plus 50.
        /// </summary>
        readonly int _order;
        readonly Step[] _steps;

        int _cur;
        bool _finished;
        bool _tapped;
        bool _pointerDown;
        float _hidden;           // সব টার্গেট লুকানো থাকলে সময় জমে — একটু পেরোলে পরের ধাপে যাই
        float _wait;             // একটা ধাপ কেটে-নেওয়ার পর পরেরটা আসার আগের বিরতি
        float _byeT;             // শেষ ঘোষণা কত সময় থাকবে

        /// <summary>
        /// _now holds the targets found this tick, and _shown holds the targets currently
        /// decorated. Show compares the two by index to decide whether to rebuild.
        /// </summary>
        readonly List<RectTransform> _now = new List<RectTransform>();
        readonly List<RectTransform> _shown = new List<RectTransform>();
        /// <summary>
        /// Halos are cached per target and only hidden between steps, so revisiting a target reuses
        /// its halo.
        /// </summary>
        readonly Dictionary<RectTransform, Image> _halos = new Dictionary<RectTransform, Image>();
        /// <summary>
        /// Each entry removes one listener added by Hook; ClearVisual runs and clears them.
        /// </summary>
        readonly List<Action> _unhook = new List<Action>();
        /// <summary>
        /// This is the step whose visuals are in _shown; -1 forces the next Show to rebuild.
        /// </summary>
        int _shownStep = -1;
        /// <summary>
        /// Limits ScrollIntoView to once per step, so the user can scroll away afterwards.
        /// </summary>
        bool _scrolled;
        RectTransform _tag;      // ইশারার ফ্ল্যাগ
        RectTransform _arrow;
        Image _tagImg;
        TextMeshProUGUI _tagText;
        /// <summary>
        /// While this countdown is positive and the shown targets are still active, the targets
        /// delegate is not re-run; a scan happens at most every 0.25 s.
        /// </summary>
        float _scanT;
        /// <summary>
        /// Holds the last unprocessed text passed to SetTag, so an unchanged label skips
        /// re-measuring.
        /// </summary>
        string _tagRaw;
        /// <summary>
        /// These are reused four-corner buffers, so the per-frame placement and scroll math
        /// allocates nothing.
        /// </summary>
        readonly Vector3[] _c1 = new Vector3[4];
        readonly Vector3[] _c2 = new Vector3[4];

        public Ch3Guide(string lab, int part, RectTransform uiRoot, RectTransform area, TMP_FontAsset font,
                        Func<string, string> process, int sortingOrder, Step[] steps)
        {
            _key = PrefPrefix + lab + "." + part;
            _root = uiRoot;
            _area = area;
            _font = font;
            _process = process ?? (s => s);
            _order = sortingOrder;
            _steps = steps ?? new Step[0];
            // An empty step list finishes at once. In a build, a saved key also finishes it, while
            // the editor always replays the guide.
            _finished = _steps.Length == 0 || (!Application.isEditor && PlayerPrefs.GetInt(_key, 0) == 1);
            // Delays the first step by 0.6 s of unscaled time.
            _wait = 0.6f;
        }

        /// <summary>
        /// Deletes the keys for parts 0 to parts-1; a part index at or above parts is left saved.
        /// </summary>
        public static void ResetAll(string lab, int parts)
        {
            for (int i = 0; i < parts; i++) PlayerPrefs.DeleteKey(PrefPrefix + lab + "." + i);
        }

        /// <summary>প্রতি ফ্রেমে। Update থেকে না, LateUpdate-এ — লেআউট/স্ক্রল পজিশন settle হয়ে গেছে তখন।</summary>
        public void Tick()
        {
            // Nothing advances while the overlay root is missing or inactive, so the timers pause
            // with it.
            if (!Application.isPlaying || !_root || !_root.gameObject.activeInHierarchy) return;
            if (_finished) { TickBye(); return; }
            // This runs even during a wait so press state stays current, but a release during a
            // wait does not count as a tap.
            TrackPointer();
            if (_wait > 0)
            {
                _wait -= Time.unscaledDeltaTime;
                // Visuals stay cleared for the whole pause, which gives the layout time to settle
                // before highlighting.
                ClearVisual();
                return;
            }

            // একই ফ্রেমে একাধিক ধাপ পেরোতে পারে
            for (int guard = 0; guard < _steps.Length + 1 && _cur < _steps.Length; guard++)
            {
                var s = _steps[_cur];
                // A completed step goes through Next(true), which sets the StepGap pause, so the
                // frame ends there.
                if (_tapped || SafeDone(s)) { Next(true); if (_finished || _wait > 0) return; continue; }

                // A target-less step falls through to Show with an empty _now, which places the
                // tag on the area.
                if (s.targets == null) break; // খেয়াল করার ধাপ — ধরতে হবে না

                // খোঁজা খরচ: শেষ বার যা ছিল ঠিক সেগুলোই এখনও অ্যাক্টিভ আর একই ধাপ — আবার খুঁজব না
                _scanT -= Time.unscaledDeltaTime;
                // Fast path: same step, the timer is not expired, and every shown target is still
                // alive and active.
                if (_scanT > 0 && _shownStep == _cur && ShownStillActive())
                {
                    _now.Clear();
                    _now.AddRange(_shown);
                }
                else
                {
                    _scanT = 0.25f;
                    Collect(s);
                }
                // A visible target resets the hidden timer; the hidden time must be continuous to
                // cause a skip.
                if (_now.Count > 0) { _hidden = 0; break; }

                _hidden += Time.unscaledDeltaTime;
                // Targets must stay absent for 1.5 s of accumulated unscaled time, about 90 frames
                // at 60 fps, before the step is skipped.
                if (_hidden < HideSkip) { ClearVisual(); return; } // কোনো টার্গেট দেখা যাচ্ছে না — ছুটে যাব না
                // A skipped step adds no pause, so the loop evaluates the next step in this same
                // frame.
                Next(false);
                if (_finished || _wait > 0) return;
            }
            // Reached when the loop ran past the last step without Next having finished.
            if (_cur >= _steps.Length) { Finish(); return; }

            Show(_steps[_cur]);
            // Animate runs after Show because Show resets the tag position each frame and the bob
            // is added on top.
            Animate();
        }

        public void Dispose()
        {
            // ClearVisual detaches listeners and resets scales. The arrow and text are children of
            // the tag and go with it. The static sprites stay shared.
            ClearVisual();
            foreach (var h in _halos.Values) if (h) Kill(h.gameObject);
            _halos.Clear();
            if (_tag) Kill(_tag.gameObject);
            _tag = null;
        }

        const float HideSkip = 1.5f;   // টার্গেট এত সময় দেখা না গেলে ধাপটা ছেড়ে যাব
        const float StepGap = 0.45f;   // একটা ধাপ শেষ হওয়ার পর পরেরটার আগে বিরতি

        static bool SafeDone(Step s)
        {
            if (s.done == null) return false;
            try { return s.done(); } catch (Exception) { return false; }
        }

        /// <summary>
        /// An empty list returns false, so a step with nothing shown always rescans.
        /// </summary>
        bool ShownStillActive()
        {
            if (_shown.Count == 0) return false;
            foreach (var t in _shown)
                if (!t || !t.gameObject.activeInHierarchy) return false;
            return true;
        }

        /// <summary>
        /// Keeps only live, active, distinct targets in delegate order. Order matters because Show
        /// compares by index and ScrollIntoView uses the first entry.
        /// </summary>
        void Collect(Step s)
        {
            _now.Clear();
            RectTransform[] found = null;
            try { found = s.targets(); } catch (Exception) { }
            if (found == null) return;
            foreach (var t in found)
                if (t && t.gameObject.activeInHierarchy && !_now.Contains(t)) _now.Add(t);
        }

        /// <summary>পরের ধাপ। used=true মানে ধাপটা শেষ হয়েছে — তখন একটু বিরতি।</summary>
        void Next(bool used)
        {
            ClearVisual();
            _cur++;
            _now.Clear();
            _tapped = false;
            _hidden = 0;
            _scrolled = false;
            _shownStep = -1;
            _scanT = 0;
            if (used) _wait = StepGap; // লেআউট settle-এর জন্য একটু নিশ্বাস
            // Running past the last step saves completion, whether that step was completed or
            // skipped.
            if (_cur >= _steps.Length) Finish();
        }

        /// <summary>
        /// The guard makes repeat calls harmless. The key is saved immediately, and _byeT starts a
        /// 3 s farewell.
        /// </summary>
        void Finish()
        {
            if (_finished) return;
            _finished = true;
            ClearVisual();
            PlayerPrefs.SetInt(_key, 1);
            PlayerPrefs.Save();
            _byeT = 3f;
        }

        /// <summary>
        /// Shows the farewell tag on the area every frame until _byeT runs out, then hides the tag
        /// once. Afterwards nothing happens.
        /// </summary>
        void TickBye()
        {
            if (_byeT <= 0) return;
            _byeT -= Time.unscaledDeltaTime;
            if (_byeT <= 0) { if (_tag) _tag.gameObject.SetActive(false); return; }
            EnsureTag();
            SetTag("দারুণ! সব ধাপ শেষ। এবার নিজের মতো করে ঘুরে দেখুন");
            PlaceOnArea();
        }

        // ─────────────────── টার্গেট খোঁজার সাহায্যকারী ───────────

        /// <summary>নিজে থেকে ওপরের দিকে (parent ধরে) নাম মিলিয়ে খোঁজে।</summary>
        public static RectTransform Up(Transform t, string name)
        {
            for (Transform c = t; c; c = c.parent)
                if (c.name == name) return c as RectTransform;
            return null;
        }

        /// <summary>নাম মিলিয়ে সব অ্যাক্টিভ বাচ্চা।</summary>
        public static RectTransform[] Named(Transform root, string name)
        {
            var list = new List<RectTransform>();
            if (root)
                foreach (var t in root.GetComponentsInChildren<RectTransform>(false))
                    if (t.name == name) list.Add(t);
            return list.ToArray();
        }

        /// <summary>ভাইবোনদের মধ্যে offset দূরের জিনিস; না থাকলে null।</summary>
        public static RectTransform Sibling(Transform t, int offset)
        {
            if (!t || !t.parent) return null;
            int i = t.GetSiblingIndex() + offset;
            if (i < 0 || i >= t.parent.childCount) return null;
            return t.parent.GetChild(i) as RectTransform;
        }

        /// <summary>
        /// Both helpers return null for a missing or destroyed component.
        /// </summary>
        public static RectTransform Rt(Component c) => c ? c.transform as RectTransform : null;
        public static RectTransform ParentOf(Component c) => c ? c.transform.parent as RectTransform : null;

        // ──────────────────── ভেতরের ব্যাপার ────────────────────

        /// <summary>বাংলা অঙ্ক (০১২৩…)।</summary>
        public static string Bn(int n)
        {
            var cs = n.ToString().ToCharArray();
            for (int i = 0; i < cs.Length; i++) if (cs[i] >= '0' && cs[i] <= '9') cs[i] = (char)('০' + (cs[i] - '0'));
            return new string(cs);
        }

        /// <summary>
        /// Rebuilds halos, listeners and label only when the step or the ordered target list
        /// changed; otherwise it just re-places the tag, because targets may have moved.
        /// </summary>
        void Show(Step s)
        {
            EnsureTag();
            bool same = _shownStep == _cur && _shown.Count == _now.Count;
            if (same) for (int i = 0; i < _now.Count && same; i++) same = _shown[i] == _now[i];
            if (!same)
            {
                ClearVisual();
                _shownStep = _cur;
                _shown.AddRange(_now);
                foreach (var t in _shown)
                {
                    // Halo also moves a cached halo to last sibling, so it draws above the
                    // target's other children.
                    Halo(t).gameObject.SetActive(true);
                    Hook(t);
                }
                // The label is built from the current step; the tag is reused.
                SetTag(Label(s));
            }
            if (!_scrolled && _shown.Count > 0)
            {
                _scrolled = true;
                ScrollIntoView(_shown[0]);
            }
            // ClearVisual may have hidden the tag during a wait or rebuild.
            if (_tag && !_tag.gameObject.activeSelf) _tag.gameObject.SetActive(true);
            if (_shown.Count > 0) PlaceOnTargets();
            else PlaceOnArea();
        }

        /// <summary>
        /// Numbers the step one-based in Bengali digits; for example, _cur 0 of 5 steps reads as
        /// step 1 of 5.
        /// </summary>
        string Label(Step s) => "ধাপ " + Bn(_cur + 1) + "/" + Bn(_steps.Length) + " · " + s.text;

        /// <summary>
        /// p swings between 0 and 1 at 5.5 rad/s, a period of about 1.14 s. Halo alpha runs 0.65 to
        /// 1.0, and Button targets scale up to 1.04.
        /// </summary>
        void Animate()
        {
            float p = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
            foreach (var t in _shown)
            {
                if (!t) continue;
                if (_halos.TryGetValue(t, out var h) && h)
                    h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.65f + 0.35f * p);
                if (t.GetComponent<Button>()) t.localScale = Vector3.one * (1f + 0.04f * p);
            }
            if (_tag && _tag.gameObject.activeSelf)
                _tag.position += Vector3.up * (p * 4f * Scale);
        }

        /// <summary>
        /// Halos are hidden, not destroyed. Button scale returns to exactly one. The tag stays
        /// visible only during the farewell.
        /// </summary>
        void ClearVisual()
        {
            foreach (var a in _unhook) a();
            _unhook.Clear();
            foreach (var t in _shown)
            {
                if (!t) continue;
                if (t.GetComponent<Button>()) t.localScale = Vector3.one;
                if (_halos.TryGetValue(t, out var h) && h) h.gameObject.SetActive(false);
            }
            _shown.Clear();
            _shownStep = -1;
            if (_tag && _byeT <= 0) _tag.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the active Selectables under the target or, if none, the nearest Selectable
        /// ancestor; only Button, Slider and Toggle are hooked.
        /// </summary>
        void Hook(RectTransform t)
        {
            var sels = new List<Selectable>(t.GetComponentsInChildren<Selectable>(false));
            if (sels.Count == 0)
            {
                var up = t.GetComponentInParent<Selectable>(); // নিজেই বাটন, label/icon টার্গেট হলে
                if (up) sels.Add(up);
            }
            // The captured step index makes a late event from an earlier step harmless in Tapped.
            int step = _cur;
            foreach (var s in sels)
            {
                if (s is Button b)
                {
                    UnityAction a = () => Tapped(step);
                    b.onClick.AddListener(a);
                    _unhook.Add(() => { if (b) b.onClick.RemoveListener(a); });
                }
                else if (s is Slider sl)
                {
                    UnityAction<float> a = _ => Tapped(step);
                    sl.onValueChanged.AddListener(a);
                    _unhook.Add(() => { if (sl) sl.onValueChanged.RemoveListener(a); });
                }
                else if (s is Toggle tg)
                {
                    UnityAction<bool> a = _ => Tapped(step);
                    tg.onValueChanged.AddListener(a);
                    _unhook.Add(() => { if (tg) tg.onValueChanged.RemoveListener(a); });
                }
            }
        }

        /// <summary>
        /// Sets a flag that the next Tick consumes, rather than advancing inside the UI callback.
        /// </summary>
        void Tapped(int step) { if (step == _cur && !_finished) _tapped = true; }

        /// <summary>টার্গেট ছাড়া ধাপ: UI-এর বাইরে চাপ দিয়ে ছাড়লে ধাপটা শেষ ধরা হয়।
        /// UI-এর ওপর চাপ শুরু হলে গোনা হয় না।</summary>
        void TrackPointer()
        {
            // Only target-less steps listen for raw pointer taps.
            if (_cur >= _steps.Length || _steps[_cur].targets != null) return;
            var p = Pointer.current;
            if (p == null) return;
            // A press that starts over UI is recorded as not armed, so its release is ignored.
            if (p.press.wasPressedThisFrame) _pointerDown = !OverUI();
            if (p.press.wasReleasedThisFrame && _pointerDown)
            {
                _pointerDown = false;
                if (_wait <= 0) _tapped = true;
            }
        }

        /// <summary>
        /// The plain check covers mouse; touch needs the primary touch id to be passed explicitly.
        /// </summary>
        static bool OverUI()
        {
            var es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            var ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        // ──────────────────── overlay (guide-নিজের Canvas) ────────────────────

        float Scale => _root ? _root.lossyScale.y : 1f;

        /// <summary>
        /// The halo is a child stretched 7 units beyond each edge of the target. ignoreLayout keeps
        /// layout groups from moving it, and raycastTarget false lets clicks pass through.
        /// </summary>
        Image Halo(RectTransform t)
        {
            if (_halos.TryGetValue(t, out var h) && h) { h.transform.SetAsLastSibling(); return h; }

            var go = new GameObject("Guide Halo", typeof(RectTransform), typeof(Image), typeof(LayoutElement)) { hideFlags = HideFlags.DontSave, layer = t.gameObject.layer };
            var r = (RectTransform)go.transform;
            r.SetParent(t, false); // layout ভুল পথে যাবে না — ignoreLayout
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.pivot = new Vector2(0.5f, 0.5f);
            r.offsetMin = new Vector2(-7, -7);
            r.offsetMax = new Vector2(7, 7);
            var le = go.GetComponent<LayoutElement>(); le.ignoreLayout = true;

            var img = go.GetComponent<Image>();
            img.sprite = StrokeSprite;
            img.type = Image.Type.Sliced;
            img.color = CHalo;
            img.raycastTarget = false;
            _halos[t] = img;
            return img;
        }

        /// <summary>
        /// Built once under root: a rounded gold flag with its own overriding Canvas, a 16-unit
        /// square rotated 45° as the arrow, and a bold TMP label padded 14 by 6. It starts inactive
        /// until Show or PlaceOnArea enables it.
        /// </summary>
        void EnsureTag()
        {
            if (_tag) return;
            _tagRaw = null;
            var go = new GameObject("Guide Tag", typeof(RectTransform), typeof(Image)) { hideFlags = HideFlags.DontSave, layer = _root.gameObject.layer };
            _tag = (RectTransform)go.transform;
            _tag.SetParent(_root, false);
            _tag.anchorMin = _tag.anchorMax = new Vector2(0.5f, 0.5f);
            _tag.pivot = new Vector2(0.5f, 0f);
            _tagImg = go.GetComponent<Image>();
            _tagImg.sprite = RoundSprite;
            _tagImg.type = Image.Type.Sliced;
            _tagImg.color = CGold;
            _tagImg.raycastTarget = false;
            var cv = go.AddComponent<Canvas>(); // 3D-র ওপর দেখাতে
            cv.overrideSorting = true;
            cv.sortingOrder = _order + 50;

            var ao = new GameObject("Arrow", typeof(RectTransform), typeof(Image)) { hideFlags = HideFlags.DontSave, layer = go.layer };
            _arrow = (RectTransform)ao.transform;
            _arrow.SetParent(_tag, false);
            _arrow.anchorMin = _arrow.anchorMax = new Vector2(0.5f, 0f);
            _arrow.pivot = new Vector2(0.5f, 0.5f);
            _arrow.sizeDelta = new Vector2(16, 16);
            _arrow.localRotation = Quaternion.Euler(0, 0, 45);
            var ai = ao.GetComponent<Image>();
            ai.color = CGold;
            ai.raycastTarget = false;
            _arrow.SetAsFirstSibling(); // পেছনে, ফ্ল্যাগের ভেতর থেকে উঁকি দেবে

            var to = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)) { hideFlags = HideFlags.DontSave, layer = go.layer };
            var tr = (RectTransform)to.transform;
            tr.SetParent(_tag, false);
            tr.anchorMin = Vector2.zero;
            tr.anchorMax = Vector2.one;
            tr.offsetMin = new Vector2(14, 6);
            tr.offsetMax = new Vector2(-14, -6);
            _tagText = to.GetComponent<TextMeshProUGUI>();
            if (_font) _tagText.font = _font;
            _tagText.fontSize = 22;
            _tagText.fontStyle = FontStyles.Bold;
            _tagText.color = CTagInk;
            _tagText.alignment = TextAlignmentOptions.Center;
            _tagText.richText = true;
            _tagText.raycastTarget = false;
            _tagText.margin = Vector4.zero;

            _tag.gameObject.SetActive(false);
        }

        /// <summary>
        /// Measures the text on one line first; wider than 330 it wraps at 330. Size adds 28
        /// horizontally and 14 vertically, with at least 38 in height. For example, text measuring
        /// 200 by 24 gives 228 by 38.
        /// </summary>
        void SetTag(string raw)
        {
            if (!_tagText || raw == _tagRaw) return;
            _tagRaw = raw;
            _tagText.text = _process(raw);
            _tagText.textWrappingMode = TextWrappingModes.NoWrap;
            var one = _tagText.GetPreferredValues(_tagText.text);
            float w = one.x, h = one.y;
            if (w > 330f) // খুব চওড়া হলে কয়েক লাইনে ভেঙে দেখাই
            {
                _tagText.textWrappingMode = TextWrappingModes.Normal;
                var wrapped = _tagText.GetPreferredValues(_tagText.text, 330f, 0);
                w = 330f;
                h = wrapped.y;
            }
            _tag.sizeDelta = new Vector2(w + 28f, Mathf.Max(38f, h + 14f));
        }

        /// <summary>
        /// Takes the bounding box of all shown targets in root space and puts the tag 16 units
        /// above it, or below it if it would come within 6 of the top. x is clamped to keep the tag
        /// 8 from the sides.
        /// </summary>
        void PlaceOnTargets()
        {
            if (!_tag || _shown.Count == 0) return;
            float minX = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue, minY = float.MaxValue;
            foreach (var t in _shown)
            {
                if (!t) continue;
                t.GetWorldCorners(_c1);
                for (int i = 0; i < 4; i++)
                {
                    var lp = _root.InverseTransformPoint(_c1[i]);
                    minX = Mathf.Min(minX, lp.x); maxX = Mathf.Max(maxX, lp.x);
                    maxY = Mathf.Max(maxY, lp.y); minY = Mathf.Min(minY, lp.y);
                }
            }
            var rr = _root.rect;
            var sz = _tag.sizeDelta;
            float gap = 16f;
            // For example, with root top 500, box top 460 and tag height 38, 460 + 16 + 38 = 514
            // exceeds 494, so the tag goes below.
            bool below = maxY + gap + sz.y > rr.yMax - 6f;
            float x = Mathf.Clamp((minX + maxX) * 0.5f, rr.xMin + sz.x * 0.5f + 8f, rr.xMax - sz.x * 0.5f - 8f);
            _tag.pivot = new Vector2(0.5f, below ? 1f : 0f);
            _tag.localPosition = new Vector3(x, below ? minY - gap : maxY + gap, 0f);
            if (_arrow)
            {
                _arrow.gameObject.SetActive(true);
                _arrow.anchorMin = _arrow.anchorMax = new Vector2(0.5f, below ? 1f : 0f);
                // The arrow points at the box centre but stays 16 units inside the tag's edges
                // when x was clamped.
                float ax = Mathf.Clamp((minX + maxX) * 0.5f - x, -sz.x * 0.5f + 16f, sz.x * 0.5f - 16f);
                _arrow.anchoredPosition = new Vector2(ax, 0f);
            }
            _tag.SetAsLastSibling();
        }

        /// <summary>contentArea-এর খালি জায়গার উপর দিকে; না পেলে contentArea-এর উপর দিকে, area না থাকলে root-এর উপরে।</summary>
        void PlaceOnArea()
        {
            if (!_tag) return;
            if (!_tag.gameObject.activeSelf) _tag.gameObject.SetActive(true);
            var rr = _root.rect;
            float x = 0f, y = rr.yMax - 160f;
            if (_area)
            {
                if (Ch3Layout.FreeRect(_area, out var fr))
                {
                    // খালি জায়গার উপরের দিক
                    var a = _root.InverseTransformPoint(new Vector3(fr.xMin, fr.yMax, 0));
                    // The corners of the rect from Ch3Layout.FreeRect are passed in as world-space
                    // points.
                    var b = _root.InverseTransformPoint(new Vector3(fr.xMax, fr.yMax, 0));
                    x = (a.x + b.x) * 0.5f;
                    y = a.y - 110f;
                }
                else
                {
                    _area.GetWorldCorners(_c2);
                    // World corners 1 and 2 are top-left and top-right, so this places the tag 110
                    // below the area's top edge.
                    var p0 = _root.InverseTransformPoint(_c2[1]);
                    var p1 = _root.InverseTransformPoint(_c2[2]);
                    x = (p0.x + p1.x) * 0.5f;
                    y = p0.y - 110f;
                }
            }
            _tag.pivot = new Vector2(0.5f, 1f);
            _tag.localPosition = new Vector3(x, y, 0f);
            if (_arrow) _arrow.gameObject.SetActive(false);
            _tag.SetAsLastSibling();
        }

        /// <summary>
        /// Works only inside a ScrollRect with a viewport and content. The canvas update first
        /// makes the corners current.
        /// </summary>
        void ScrollIntoView(RectTransform t)
        {
            var sr = t.GetComponentInParent<ScrollRect>();
            if (!sr || !sr.viewport || !sr.content) return;
            Canvas.ForceUpdateCanvases();
            sr.viewport.GetWorldCorners(_c1);
            t.GetWorldCorners(_c2);
            float pad = 70f * Scale;
            float dy = 0f;
            // dy is negative when the target's padded top is above the viewport top, which moves
            // the content down; the bottom check moves it up.
            if (_c2[1].y + pad > _c1[1].y) dy = _c1[1].y - (_c2[1].y + pad);
            else if (_c2[0].y - pad < _c1[0].y) dy = _c1[0].y - (_c2[0].y - pad);
            if (Mathf.Approximately(dy, 0f)) return;
            sr.StopMovement();
            var p = sr.content.position;
            sr.content.position = new Vector3(p.x, p.y + dy, p.z);
            // Re-clamping the normalised position keeps the manual move from leaving the content
            // past its ends.
            sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition);
        }

        static void Kill(GameObject go)
        {
            if (!go) return;
            // Destroy is deferred and only works in play mode, so edit mode needs
            // DestroyImmediate.
            if (Application.isPlaying) UnityEngine.Object.Destroy(go);
            else UnityEngine.Object.DestroyImmediate(go);
        }

        /// <summary>
        /// These sprites are shared by every guide and rebuilt if destroyed.
        /// </summary>
        static Sprite _round, _stroke;

        static Sprite RoundSprite
        {
            get { if (!_round) _round = MakeSprite(48, 16, 0); return _round; }
        }

        static Sprite StrokeSprite
        {
            get { if (!_stroke) _stroke = MakeSprite(48, 16, 4); return _stroke; }
        }

        /// <summary>9-slice-এর গোল কোণার সাদা ছবি। stroke=0 মানে ভরা।</summary>
        static Sprite MakeSprite(int size, int radius, float stroke)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.DontSave };
            tex.wrapMode = TextureWrapMode.Clamp;
            var px = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float cx = Mathf.Clamp(x + 0.5f, radius, size - radius);
                    float cy = Mathf.Clamp(y + 0.5f, radius, size - radius);
                    float s = radius - Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                    float a = Mathf.Clamp01(s + 0.5f);
                    if (stroke > 0) a *= Mathf.Clamp01(stroke - s + 0.5f);
                    px[y * size + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 255f));
                }
            tex.SetPixels32(px);
            // No mipmaps, and the CPU-side pixel copy is released after upload.
            tex.Apply(false, true);
            // A border of radius + 1 keeps the rounded corners unstretched when sliced.
            float b = radius + 1f;
            var sp = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(b, b, b, b));
            sp.hideFlags = HideFlags.DontSave;
            return sp;
        }
    }
}
