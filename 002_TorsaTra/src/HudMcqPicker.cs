/*
 * Builds an McqSelection from either a catalogue supplied by a host or the menu's class data,
 * fills the book and chapter dropdowns from it, and passes the chosen ids to HudMcqPanel. The
 * selection is created on the first enable, or rebuilt by Refresh and SetCatalog; both carry over
 * the current book and chapter, or else the ids saved in PlayerPrefs when an exam last started.
 * Listeners are added on enable and removed on disable, and the picker registers with BackMediator
 * so a back press closes it. Every language change resolves the texts again and refills the
 * dropdowns so the names follow.
 */
using System;
using System.Collections.Generic;
using MCQQuiz;
using MCQQuiz.Picker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks a book and chapter from a catalogue and opens the MCQ page for them, either as a
/// chapter exam or as a board exam over the whole book. The last choice is remembered.
/// </summary>
[DisallowMultipleComponent]
public sealed class HudMcqPicker : MonoBehaviour, IBackContext
{
    /// <summary>
    /// The subject is saved by both kinds of start; the chapter only by a chapter exam.
    /// </summary>
    private const string SubjectKey = "HudMcqPicker.Subject";
    private const string ChapterKey = "HudMcqPicker.Chapter";
    /// <summary>
    /// The static label that gets the current exam size appended.
    /// </summary>
    private const string StartLabelKey = "hud.mcq.picker.start";

    /// <summary>The data this menu's class, book and chapter names are read from.</summary>
    [Header("Data")]
    [Tooltip("The class data the books and chapters are read from. Unused when a host calls SetCatalog.")]
    public AllClassesMenuDataSO classData;

    [Header("Exam page")]
    [Tooltip("The MCQ page Start opens: the one nested in this prefab, or any other in the scene.")]
    public HudMcqPanel panel;

    [Header("Pick")]
    public TMP_Dropdown bookDropdown;
    public TMP_Dropdown chapterDropdown;
    public Button startKey;

    [Tooltip("Shown instead of the Start key when there is nothing to choose from.")]
    public GameObject emptyNote;

    [Header("Board exam")]
    [Tooltip("The board exam section, shown with the Start key.")]
    public GameObject boardGroup;

    [Tooltip("One key per exam size: the board marks are the question count, so 25 and 30.")]
    public BoardKey[] boardKeys = Array.Empty<BoardKey>();

    [Header("Static texts")]
    public HudMcqPanel.Label[] labels = Array.Empty<HudMcqPanel.Label>();

    [Serializable]
    public struct BoardKey
    {
        public Button key;

        public TMP_Text label;

        [Min(1)]
        public int questions;
    }

    private IMcqCatalogSource _hostSource;
    /// <summary>
    /// Passed into each new McqSelection to filter which books and chapters are offered.
    /// </summary>
    private Func<McqBook, McqChapter, bool> _allow;
    private McqSelection _selection;
    private readonly List<TMP_Dropdown.OptionData> _bookOptions = new List<TMP_Dropdown.OptionData>();
    private readonly List<TMP_Dropdown.OptionData> _chapterOptions = new List<TMP_Dropdown.OptionData>();

    public int BackPriority => 200;

    /// <summary>
    /// Always handles the back press by closing the picker and reports it as consumed.
    /// </summary>
    public bool TryBack()
    {
        Close();
        return true;
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>Points the picker at the catalogue of a host other than the menu.</summary>
    /// <param name="source">Its catalogue. Null reads the menu's class data.</param>
    /// <param name="allow">Which books and chapters are offered; null offers them all.</param>
    public void SetCatalog(
        IMcqCatalogSource source,
        Func<McqBook, McqChapter, bool> allow = null)
    {
        _hostSource = source;
        _allow = allow;
        Refresh();
    }

    /// <summary>
    /// Rebuilds the selection from the catalogue and tries to keep the current or remembered
    /// book and chapter.
    /// </summary>
    public void Refresh()
    {
        // Prefers the live selection and falls back to the saved ids; PlayerPrefs.GetInt gives 0
        // for a missing key.
        int subjectId = _selection?.Book?.subjectId ?? PlayerPrefs.GetInt(SubjectKey);
        int chapterId = _selection?.Chapter?.id ?? PlayerPrefs.GetInt(ChapterKey);
        _selection = new McqSelection(
            _hostSource ?? new ClassDataCatalogSource(classData), _allow);
        _selection.TrySelect(subjectId, chapterId);
        ShowChoices();
    }

    private void OnEnable()
    {
        BackMediator.Register(this);
        Loc.OnTextChanged += ShowTexts;
        bookDropdown.onValueChanged.AddListener(OnBook);
        chapterDropdown.onValueChanged.AddListener(OnChapter);
        startKey.onClick.AddListener(StartExam);
        foreach (BoardKey key in boardKeys)
        {
            // The closure captures this copy, so each key starts a board exam with its own
            // question count.
            BoardKey size = key;
            if (size.key != null)
            {
                size.key.onClick.AddListener(() => StartBoard(size));
            }
        }

        // The selection is built only once, on the first enable; later enables keep it and its
        // choice.
        if (_selection == null)
        {
            Refresh();
        }

        ShowTexts();
    }

    private void OnDisable()
    {
        BackMediator.Unregister(this);
        Loc.OnTextChanged -= ShowTexts;
        bookDropdown.onValueChanged.RemoveListener(OnBook);
        chapterDropdown.onValueChanged.RemoveListener(OnChapter);
        startKey.onClick.RemoveListener(StartExam);
        foreach (BoardKey key in boardKeys)
        {
            if (key.key != null)
            {
                // The lambdas added in OnEnable cannot be removed by reference, so every listener
                // on these keys is cleared, including any added elsewhere.
                key.key.onClick.RemoveAllListeners();
            }
        }
    }

    private void OnBook(int index)
    {
        // The chapter list depends on the book, so it is refilled after every book change.
        _selection.SelectBook(index);
        FillChapters();
    }

    private void OnChapter(int index)
    {
        _selection.SelectChapter(index);
    }

    private void StartExam()
    {
        McqBook book = _selection.Book;
        McqChapter chapter = _selection.Chapter;
        // A start needs a book, a chapter and a panel; otherwise nothing is saved or opened.
        if (book == null || chapter == null || !HasPage())
        {
            return;
        }

        PlayerPrefs.SetInt(SubjectKey, book.subjectId);
        PlayerPrefs.SetInt(ChapterKey, chapter.id);
        panel.Open(book.classId, book.subjectId, chapter.id);
    }

    private void StartBoard(BoardKey preset)
    {
        McqBook book = _selection?.Book;
        if (book == null || !HasPage())
        {
            return;
        }

        // The board exam spans every chapter in the selection's current list, which the allow
        // filter has already narrowed.
        var chapterIds = new List<int>(_selection.Chapters.Count);
        foreach (McqChapter chapter in _selection.Chapters)
        {
            chapterIds.Add(chapter.id);
        }

        PlayerPrefs.SetInt(SubjectKey, book.subjectId);
        panel.OpenBoard(book.classId, book.subjectId, chapterIds, preset.questions);
    }

    private bool HasPage()
    {
        if (panel != null)
        {
            return true;
        }

        Debug.LogWarning("HudMcqPicker: no MCQ page to open. Assign Panel.", this);
        return false;
    }

    private void ShowTexts()
    {
        // With no panel or quiz the time per question is 0, so board sizes show only the question
        // count.
        QuizManager quiz = panel != null ? panel.quiz : null;
        float secondsEach = quiz != null ? quiz.SecondsPerQuestion : 0f;
        foreach (HudMcqPanel.Label label in labels)
        {
            if (label.text == null)
            {
                continue;
            }

            label.text.text = HudMcqText.Resolve(label.key, label.bangla);
            if (label.key == StartLabelKey && quiz != null)
            {
                // An untimed quiz passes 0, so the Start label shows no minutes.
                ShowStartSize(label.text, quiz.NumberOfQuestions, quiz.UseTimer ? secondsEach : 0f);
            }
        }

        foreach (BoardKey key in boardKeys)
        {
            if (key.label != null)
            {
                key.label.text = SizeText(key.questions, secondsEach);
            }
        }

        // Refills the dropdowns so book and chapter names switch language too.
        if (_selection != null)
        {
            ShowChoices();
        }
    }

    /// <summary>"25 questions" for an untimed exam, with "· 8 minutes" after it when timed.</summary>
    private static string SizeText(int questions, float secondsEach)
    {
        // The minutes part is HudMcqText.Clock of the total seconds: for example, 25 questions at
        // 20 seconds each pass 500.
        string text = HudMcqText.Digits(questions) + HudMcqText.Plain(" ")
            + HudMcqText.Resolve("hud.mcq.picker.board.questions", "প্রশ্ন");
        if (secondsEach > 0f)
        {
            text += HudMcqText.Plain(" · ") + HudMcqText.Clock(questions * secondsEach)
                + HudMcqText.Plain(" ")
                + HudMcqText.Resolve("hud.mcq.picker.board.minutes", "মিনিট");
        }

        return text;
    }

    /// <summary>
    /// Appends the exam size to the Start label. The first time, the label is set to one line
    /// and auto-sized between sixty percent of its font size and its full font size.
    /// </summary>
    private static void ShowStartSize(TMP_Text label, int questions, float secondsEach)
    {
        // ShowTexts has just reset the label through Resolve, so the size is appended once and
        // never doubled.
        label.text = label.text + HudMcqText.Plain(" · ") + SizeText(questions, secondsEach);
        // Auto-sizing being on acts as the done flag, so a label already set to auto-size in the
        // inspector keeps its own limits.
        if (label.enableAutoSizing)
        {
            return;
        }

        // A 40-point label ends up auto-sizing between 24 and 40.
        label.fontSizeMax = label.fontSize;
        label.fontSizeMin = label.fontSize * 0.6f;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        label.enableAutoSizing = true;
    }

    /// <summary>Fills both dropdowns and decides whether there is anything to start.</summary>
    private void ShowChoices()
    {
        bool bangla = Loc.CurrentLanguage == "bn";
        _bookOptions.Clear();
        foreach (McqBook book in _selection.Books)
        {
            _bookOptions.Add(new TMP_Dropdown.OptionData(HudMcqText.Plain(book.Name(bangla))));
        }

        bookDropdown.options = _bookOptions;
        // An index below 0, meaning nothing is selected, is shown as the first entry.
        bookDropdown.SetValueWithoutNotify(Mathf.Max(0, _selection.BookIndex));
        SetLineSpacing(bookDropdown, bangla);
        SetLineSpacing(chapterDropdown, bangla);
        FillChapters();
        // IsComplete alone decides whether the dropdowns can be used and whether Start and the
        // board keys or the empty note are shown.
        bool complete = _selection.IsComplete;
        bookDropdown.interactable = chapterDropdown.interactable = complete;
        startKey.gameObject.SetActive(complete);
        if (boardGroup != null)
        {
            boardGroup.SetActive(complete);
        }

        if (emptyNote != null)
        {
            emptyNote.SetActive(!complete);
        }
    }

    /// <summary>
    /// Bangla gets extra line spacing in the dropdown's caption and its list items.
    /// </summary>
    private static void SetLineSpacing(TMP_Dropdown dropdown, bool bangla)
    {
        // Bangla lines get 40 extra spacing; other languages use the default 0.
        float spacing = bangla ? 40f : 0f;
        dropdown.captionText.lineSpacing = spacing;
        dropdown.itemText.lineSpacing = spacing;
    }

    private void FillChapters()
    {
        bool bangla = Loc.CurrentLanguage == "bn";
        _chapterOptions.Clear();
        foreach (McqChapter chapter in _selection.Chapters)
        {
            _chapterOptions.Add(new TMP_Dropdown.OptionData(HudMcqText.Plain(chapter.Name(bangla))));
        }

        chapterDropdown.options = _chapterOptions;
        // As with books, a missing chapter index shows the first entry without firing OnChapter.
        chapterDropdown.SetValueWithoutNotify(Mathf.Max(0, _selection.ChapterIndex));
    }
}
