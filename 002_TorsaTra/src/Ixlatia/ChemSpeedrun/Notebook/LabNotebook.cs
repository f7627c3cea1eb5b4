using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Ixlatia.ChemSpeedrun.Build;
using Ixlatia.ChemSpeedrun.Chem;
using Ixlatia.ChemSpeedrun.Localization;

namespace Ixlatia.ChemSpeedrun.Notebook
{
    /// <summary>
    /// The lab notebook — the persistent right-hand panel on which the learner's
    /// working is written, in the manner of an examination script.
    /// </summary>
    /// <remarks>
    /// SELF-CONTAINED ON PURPOSE. It builds its own backdrop, header, entry feed and
    /// progress bar from <c>UiForge</c>, so it works without authored art. The
    /// serialised fields exist to point it at a nicer hierarchy when one is
    /// available — leave them empty and it generates one.
    ///
    /// It holds no lesson logic. A phase tells it "derived these, here is what they
    /// say"; the words, the colours and the timing all live here and in the theme.
    /// </remarks>
    public class LabNotebook : MonoBehaviour
    {
        // ------------------------------------------------------------------ theme

        [Header("Theme")]
        [SerializeField] NotebookTheme theme;

        // ------------------------------------------------- generated hierarchy
        [Header("Overrides — leave empty to generate")]
        [SerializeField] Image      panelBackground;
        [SerializeField] TMP_Text notebookTitle;

        [SerializeField] TMP_Text phaseTitle;
        [SerializeField] TMP_Text phaseSubtitle;
        [SerializeField] Image    progressFill;
        [SerializeField] TMP_Text progressLabel;

        [SerializeField] ScrollRect          scroll;
        [SerializeField] RectTransform       contentRoot;      // entries are parented here

        [SerializeField] GameObject          promptRoot;
        [SerializeField] TMP_Text          promptLabel;
        [SerializeField] Image               promptAccent;

        [Tooltip("Optional custom entry prefab. Leave empty and entries are built in code.")]
        [SerializeField] NotebookEntryView   entryPrefab;

        [Header("Generation")]
        [Tooltip("Anchor the generated panel to the right edge of the canvas.")]
        [SerializeField] bool  anchorRight = true;
        [SerializeField] float panelWidth  = 480f;
        [SerializeField] float panelMargin = 24f;

        SpawnScope _scope;
        UiForge    _ui;

        // ------------------------------------------------------------- runtime state

        readonly Dictionary<string, NotebookEntryView>         _dataRows = new Dictionary<string, NotebookEntryView>();
        readonly List<NotebookEntryView>                       _entries  = new List<NotebookEntryView>();
        readonly Queue<NotebookEntryView>                      _revealQueue = new Queue<NotebookEntryView>();
        Coroutine _revealPump;
        bool      _built;
        Coroutine _flashRoutine;
        bool      _flashing;
        string    _flashPrevious;
        bool      _flashWasActive;

        public NotebookTheme Theme => theme;

        public void ApplyTheme(NotebookTheme t)
        {
            theme = t;
            if (_built) ApplyChrome();
        }

        // ============================================================ lifecycle

        void OnEnable()  => EnsureBuilt();

        void OnDisable()
        {
            // Everything generated is dropped here, and _built is cleared. The next OnEnable
            // therefore rebuilds from scratch rather than reusing destroyed objects.
            StopAllCoroutines();
            _revealPump = null;
            _flashRoutine = null;
            _flashing = false;
            _revealQueue.Clear();
            _entries.Clear();
            _dataRows.Clear();

            // Everything we generated is torn down deterministically.
            if (_scope != null) _scope.DestroyAll();
            _scope = null;
            _ui    = null;
            _built = false;
        }

        // ============================================================ build

        /// <summary>
        /// Idempotent. Safe to call from any module's Setup() before its first write,
        /// which is the intended pattern — the notebook does not have to exist in the
        /// scene ahead of time.
        /// </summary>
        public void EnsureBuilt()
        {
            // Repeat calls return here, so every writing method can call this freely.
            if (_built) return;

            if (theme == null)
            {
                Debug.LogError("[LabNotebook] No NotebookTheme assigned — nothing can be styled. "
                             + "Create one via Create > ChemSpeedrun > Notebook Theme.");
                // Without a theme nothing is built and _built stays false. Every later call logs
                // again and retries.
                return;
            }

            _scope = new SpawnScope("__NotebookUI", transform);
            _ui    = new UiForge(_scope, theme);
            // The flag is set before BuildPanel, so the writes inside the build cannot re-enter
            // EnsureBuilt.
            _built = true;

            // Only generate the chrome when nothing was pre-wired in the inspector.
            if (contentRoot == null)
                BuildPanel();

            ApplyChrome();
        }

        void BuildPanel()
        {
            var panel = GetComponent<RectTransform>();
            if (panel == null)
            {
                Debug.LogError("[LabNotebook] Must sit on a RectTransform under a Canvas.");
                return;
            }

            // The notebook is a vertical strip pinned to the right edge.
            if (anchorRight)
            {
                panel.anchorMin = new Vector2(1, 0);
                panel.anchorMax = new Vector2(1, 1);
                panel.pivot     = new Vector2(1, 0.5f);
                // Worked example: with width 480 and margin 24, the panel spans from 504 to 24
                // units left of the right edge and sits 24 units in from the top and bottom.
                panel.offsetMin = new Vector2(-panelWidth - panelMargin, panelMargin);
                panel.offsetMax = new Vector2(-panelMargin, -panelMargin);
            }

            // Background plate, with a one-pixel stroke ring around it.
            var root = _scope.Root.gameObject.AddComponent<RectTransform>();
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero;
            root.offsetMax = Vector2.zero;

            var stroke = _ui.Panel9("Stroke", root, theme.panelStroke);
            // The stroke plate extends 1 unit past the root on every side. The background, created
            // after it, draws on top, leaving only a 1-unit ring visible.
            stroke.rectTransform.offsetMin = new Vector2(-1, -1);
            stroke.rectTransform.offsetMax = new Vector2( 1,  1);

            panelBackground = _ui.Panel9("Background", root, theme.panelFill);

            // ---- Header band ------------------------------------------------
            var header = _ui.Rect("Header", root, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, -132f), Vector2.zero);
            _ui.Panel9("HeaderFill", header, theme.panelHeaderFill);

            notebookTitle = _ui.Label("Title", header, ChemLoc.T("nb.title"), 15f,
                                      theme.inkMuted, TMPro.TextAlignmentOptions.TopLeft);
            Place(notebookTitle, 24, -18, -24, -38);
            notebookTitle.characterSpacing = 6;

            phaseTitle = _ui.Label("PhaseTitle", header, "", theme.sizePhaseHeading,
                                   theme.accent, TextAlignmentOptions.TopLeft);
            Place(phaseTitle, 24, -42, -24, -80);
            phaseTitle.fontStyle = TMPro.FontStyles.Bold;

            phaseSubtitle = _ui.Label("PhaseSubtitle", header, "", theme.sizeObjective,
                                      theme.inkSecondary, TextAlignmentOptions.TopLeft);
            Place(phaseSubtitle, 24, -82, -24, -114);

            // ---- Progress ---------------------------------------------------
            var track = _ui.Rect("ProgressTrack", header,
                new Vector2(0, 0), new Vector2(1, 0), new Vector2(24, 10), new Vector2(-84, 13));
            var trackImg = track.gameObject.AddComponent<Image>();
            trackImg.sprite = _ui.Pill;
            trackImg.type   = Image.Type.Sliced;
            trackImg.color  = theme.panelStroke;
            trackImg.raycastTarget = false;

            var fillRt = _ui.Rect("Fill", track, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            progressFill = fillRt.gameObject.AddComponent<Image>();
            progressFill.sprite     = _ui.Pill;
            // The fill must be of type Filled for fillAmount to drive its width; a sliced image
            // ignores it.
            progressFill.type       = Image.Type.Filled;
            progressFill.fillMethod = Image.FillMethod.Horizontal;
            progressFill.fillAmount = 0f;
            progressFill.color      = theme.accent;
            progressFill.raycastTarget = false;

            progressLabel = _ui.Label("ProgressLabel", header, BnNum.Digits("0%"), 14f,
                                      theme.inkMuted, TextAlignmentOptions.MidlineRight, wrap: true);
            Place(progressLabel, -76, 4, -24, 22, fromBottom: true);

            // ---- The feed ---------------------------------------------------
            var feed = _ui.Rect("Feed", root, Vector2.zero, Vector2.one, new Vector2(0, 76), new Vector2(0, -132));

            RectTransform content;
            scroll = _ui.ScrollFeed("Scroll", feed, out content, theme.lineSpacing);
            // contentRoot is assigned here, which is what lets Spawn create entries at all.
            contentRoot = content;

            // ---- Prompt strip -----------------------------------------------
            var strip = _ui.Rect("PromptStrip", root, new Vector2(0, 0), new Vector2(1, 0),
                                 Vector2.zero, new Vector2(0, 76));
            _ui.Panel9("PromptFill", strip, theme.panelHeaderFill);

            var rail = _ui.Rect("Accent", strip, new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, 10), new Vector2(3, -10));
            promptAccent = rail.gameObject.AddComponent<Image>();
            promptAccent.sprite = _ui.Solid;
            promptAccent.color  = theme.accentWarm;
            promptAccent.raycastTarget = false;

            promptLabel = _ui.Label("PromptLabel", strip, "", 21f,
                                    theme.inkPrimary, TextAlignmentOptions.MidlineLeft, wrap: false);
            var promptRt = promptLabel.rectTransform;
            promptRt.anchorMin = Vector2.zero;
            promptRt.anchorMax = Vector2.one;
            promptRt.offsetMin = new Vector2(18, 8);
            promptRt.offsetMax = new Vector2(-18, -8);

            promptRoot = strip.gameObject;
            // The strip stays hidden until SetPrompt is called.
            promptRoot.SetActive(false);
        }

        /// <summary>
        /// Offsets are measured from the top edge, so top and bottom are usually negative. For
        /// example, top −18 and bottom −38 give a 20-unit-tall line starting 18 down.
        /// </summary>
        static void Place(TMP_Text label, float left, float top, float right, float bottom, bool fromBottom = false)
        {
            var rt = label.rectTransform;
            if (fromBottom)
            {
                // Pinned to the bottom edge — used for the right-aligned progress figure.
                rt.anchorMin = new Vector2(1, 0);
                rt.anchorMax = new Vector2(1, 0);
                rt.offsetMin = new Vector2(left, top);
                rt.offsetMax = new Vector2(right, bottom);
                return;
            }
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(1, 1);
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(right, top);
        }

        /// <summary>
        /// Reconciles the generated chrome with the current theme. Colours and fonts
        /// only — the hierarchy itself is not rebuilt.
        /// </summary>
        void ApplyChrome()
        {
            if (theme == null) return;

            if (panelBackground != null) panelBackground.color = theme.panelFill;
            if (notebookTitle != null)
            {
                notebookTitle.text  = ChemLoc.T("nb.title");
                notebookTitle.color = theme.inkMuted;
                if (theme.banglaFont != null) notebookTitle.font = theme.banglaFont;
            }
            if (progressFill != null) progressFill.color = theme.accent;
            if (promptAccent != null) promptAccent.color = theme.accentWarm;
            if (promptLabel != null && theme.banglaFont != null) promptLabel.font = theme.banglaFont;
        }

        // ============================================================ writing API

        /// <summary>A new phase begins: repaint the title block and open a new section.</summary>
        public void WritePhaseHeader(string title, string subtitle = null)
        {
            EnsureBuilt();
            if (phaseTitle != null)
            {
                phaseTitle.text  = title;
                phaseTitle.color = theme.accent;
                if (theme.banglaFont != null) phaseTitle.font = theme.banglaFont;
            }
            if (phaseSubtitle != null)
            {
                // An empty or null subtitle hides the line instead of leaving a blank gap.
                phaseSubtitle.gameObject.SetActive(!string.IsNullOrEmpty(subtitle));
                phaseSubtitle.text  = subtitle ?? "";
                phaseSubtitle.color = theme.inkSecondary;
                if (theme.banglaFont != null) phaseSubtitle.font = theme.banglaFont;
            }

            // The title goes both in the fixed header and into the feed, so the scrolled working
            // keeps its section headings.
            WriteDivider();
            Write(title, EntryStyle.PhaseHeading);
            if (!string.IsNullOrEmpty(subtitle))
                Write(subtitle, EntryStyle.Objective);
        }

        /// <summary>Writes one paragraph of working. Returns the view so callers can address it later.</summary>
        public NotebookEntryView Write(string text, EntryStyle style = EntryStyle.Body, string id = null)
        {
            var view = Spawn();
            // Spawn returns null when the notebook could not be built, and the write is dropped.
            if (view == null) return null;
            view.BindText(theme, style, text, id);
            Enqueue(view);
            return view;
        }

        /// <summary>Writes text held in the locale table.</summary>
        public NotebookEntryView WriteKey(string locKey, EntryStyle style = EntryStyle.Body)
            => Write(ChemLoc.T(locKey), style);

        /// <summary>
        /// Writes a rendered expression — a balanced equation or a molar-mass sum. It
        /// is typeset at the theme's math size, which is what makes it read as
        /// "working" rather than prose.
        /// </summary>
        public NotebookEntryView WriteMath(string latex, string id = null)
        {
            var view = Spawn();
            if (view == null) return null;
            view.BindMath(theme, latex, id);
            Enqueue(view);
            return view;
        }

        /// <summary>
        /// Writes the molar-mass sum as one line of working: the formula, then each
        /// term typeset.
        /// </summary>
        public NotebookEntryView WriteMolarMassWorking(MolecularFormula formula)
        {
            return WriteMath(formula.Tex + " : " + formula.MolarMassWorkingTex());
        }

        /// <summary>The phase's drawn conclusion — the "therefore" of the working.</summary>
        public void WriteConclusion(string text)
            => Write(text, EntryStyle.Conclusion);

        public void WriteResult(string text)
            => Write(text, EntryStyle.Result);

        public void WriteReference(string text)
            => Write(text, EntryStyle.Reference);

        /// <summary>A ruled line between two pieces of working.</summary>
        public void WriteDivider()
        {
            // No divider is written before the first entry, so a fresh notebook never opens with a
            // rule.
            if (_entries.Count > 0)
                Write(null, EntryStyle.Divider);
        }

        /// <summary>
        /// Writes — or updates, if the id already has a row — a data row: "Mass of empty tube = 122.37 g".
        /// </summary>
        public void SetData(string id, string label, string value, string unit = "")
        {
            EnsureBuilt();
            // A row whose view was destroyed falls through here and is written again as a new row.
            if (_dataRows.TryGetValue(id, out var existing) && existing != null)
            {
                existing.UpdateValue(value, flash: true);
                return;
            }

            var view = Spawn();
            if (view == null) return;
            view.BindData(theme, label, value, unit, id);
            _dataRows[id] = view;
            Enqueue(view);
        }

        /// <summary>Convenience: a locale-aware decimal data row.</summary>
        public void SetData(string id, string label, float value, int decimals, string unit = "")
            => SetData(id, label, BnNum.Fixed(value, decimals), unit);

        public void RemoveData(string id)
        {
            if (!_dataRows.TryGetValue(id, out var view)) return;
            _dataRows.Remove(id);
            if (view != null)
            {
                // Any queued reveal for this view is left in the queue; the pump skips it once it
                // is destroyed.
                _entries.Remove(view);
                Destroy(view.gameObject);
            }
        }

        // ---------------------------------------------------- prompt

        /// <summary>Shows a prompt in the strip beneath the feed.</summary>
        public void SetPrompt(string text)
        {
            EnsureBuilt();
            if (promptRoot != null) promptRoot.SetActive(true);
            if (promptLabel != null)
            {
                promptLabel.text  = text;
                promptLabel.color = theme.inkPrimary;
            }
        }

        public void ClearPrompt()
        {
            if (promptRoot != null) promptRoot.SetActive(false);
        }

        /// <summary>Shows a prompt, then restores whatever was there before.</summary>
        public void FlashPrompt(string text, float seconds = 1.6f)
        {
            // Coroutines cannot start on an inactive object, so the flash is silently skipped.
            if (!isActiveAndEnabled) return;
            if (_flashRoutine != null) StopCoroutine(_flashRoutine);
            _flashRoutine = StartCoroutine(FlashPromptRoutine(text, seconds));
        }

        IEnumerator FlashPromptRoutine(string text, float seconds)
        {
            // The old text and visibility are captured before SetPrompt overwrites them.
            if (!_flashing)
            {
                _flashPrevious  = promptLabel != null ? promptLabel.text : null;
                _flashWasActive = promptRoot != null && promptRoot.activeSelf;
                _flashing = true;
            }
            string previous = _flashPrevious;
            bool wasActive  = _flashWasActive;
            SetPrompt(text);

            // A flashed prompt draws the eye — the rail is tinted in the danger hue.
            if (promptAccent != null) promptAccent.color = theme.danger;

            yield return new WaitForSeconds(seconds);

            _flashing = false;
            _flashRoutine = null;
            if (promptAccent != null) promptAccent.color = theme.accentWarm;
            // The previous prompt is restored only if the strip was showing when the flash began.
            if (previous != null & wasActive) SetPrompt(previous);
            else                              ClearPrompt();
        }

        // ============================================================ progress & clear

        public void SetProgress(float normalised)
        {
            EnsureBuilt();
            // The fill is clamped to 0..1.
            if (progressFill != null) progressFill.fillAmount = Mathf.Clamp01(normalised);
            if (progressLabel != null)
                progressLabel.text = BnNum.Digits(Mathf.RoundToInt(normalised * 100f) + "%");
        }

        /// <summary>Clears the whole notebook — used when a new module begins.</summary>
        public void Clear()
        {
            for (int i = 0; i < _entries.Count; i++)
                if (_entries[i] != null) Destroy(_entries[i].gameObject);

            _entries.Clear();
            _dataRows.Clear();
            _revealQueue.Clear();

            if (phaseTitle != null)    phaseTitle.text    = "";
            if (phaseSubtitle != null) phaseSubtitle.text = "";
            SetProgress(0f);
            ClearPrompt();
        }

        // ============================================================ internals

        NotebookEntryView Spawn()
        {
            EnsureBuilt();
            if (contentRoot == null) return null;

            NotebookEntryView view = entryPrefab != null
                ? Instantiate(entryPrefab, contentRoot)
                : NotebookEntryView.Build(_ui, contentRoot, theme);

            // Each entry is kept last among its siblings, so feed order always matches write
            // order.
            view.transform.SetAsLastSibling();
            _entries.Add(view);
            return view;
        }

        void Enqueue(NotebookEntryView view)
        {
            _revealQueue.Enqueue(view);
            // Only one pump runs at a time. Entries queued while inactive wait until a later
            // Enqueue runs while the notebook is active.
            if (_revealPump == null && isActiveAndEnabled)
                _revealPump = StartCoroutine(RevealPump());
        }

        /// <summary>
        /// One entry reveals at a time, top to bottom — it reads as a person writing,
        /// and several SetData calls landing in the same frame cannot turn into a
        /// wall of text popping in at once.
        /// </summary>
        IEnumerator RevealPump()
        {
            while (_revealQueue.Count > 0)
            {
                var view = _revealQueue.Dequeue();
                // Entries destroyed while queued compare equal to null under Unity's equality and
                // are skipped.
                if (view == null) continue;

                yield return view.Reveal(theme.entryFadeDuration, theme.typeSpeed);
                // Scrolling happens after each reveal, so the newest line is in view as it
                // finishes.
                ScrollToBottom();
            }
            // The handle is cleared so the next Enqueue can start a fresh pump.
            _revealPump = null;
        }

        void ScrollToBottom()
        {
            if (scroll == null || contentRoot == null) return;
            // Rebuild the layout first — a ContentSizeFitter recalculates at the end of
            // the frame, so without this the scroll happens a frame too early.
            Canvas.ForceUpdateCanvases();
            // ForceUpdateCanvases alone does not resize the content; the immediate rebuild does.
            // Without it, the scroll position would be based on the old height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);
            scroll.verticalNormalizedPosition = 0f;
        }
    }
}
