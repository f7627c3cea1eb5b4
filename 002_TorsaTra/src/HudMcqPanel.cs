/*
 * Shows a QuizManager-run exam and mirrors its state each LateUpdate. It toggles the answering and
 * result groups, copies the hidden timer label, counts answered questions and rewords the message
 * page from the hidden message label and the Retry key. Open or OpenBoard configures the quiz and
 * activates the panel; enabling subscribes to the back mediator, language changes and score
 * submission, and disabling unsubscribes. Cached raw values skip rewrites on unchanged frames, and
 * enabling or a language change clears them so everything is rewritten in the current language.
 */
using System;
using System.Collections.Generic;
using MCQQuiz;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The quiz, in the game's own voice: Kahoot-style numbered options, a draining timer, a result the learner can read.
/// The page is laid out and written here; QuizManager still does the work - it loads the bank, draws the cards, keeps the score
/// and the timer. We listen, and read its own labels for the moments we do not watch directly.</summary>
[DisallowMultipleComponent]
public sealed class HudMcqPanel : MonoBehaviour, IBackContext
{
    [Header("Quiz")]
    public QuizManager quiz;

    [Header("Header")]
    public TMP_Text classChip;
    public TMP_Text subjectChip;
    public TMP_Text idsChip;

    [Tooltip("Timer, answered count and Submit: shown while an exam runs.")]
    public GameObject answeringGroup;
    [Tooltip("Time taken and score: shown after Submit.")]
    public GameObject resultGroup;

    public GameObject timerWell;
    [Tooltip("QuizManager's timer label, kept hidden; its clock is shown through timerShown.")]
    public TMP_Text timerSource;
    public TMP_Text timerShown;
    public TMP_Text answeredText;
    public Image answeredBar;
    public TMP_Text takenText;
    public TMP_Text scoreText;

    [Header("Result card")]
    public Image ring;
    public TMP_Text percentText;
    public TMP_Text summaryText;
    public TMP_Text correctChip;
    public TMP_Text wrongChip;
    public TMP_Text skippedChip;

    [Header("Message page")]
    public GameObject messagePage;
    [Tooltip("QuizManager's message label, kept hidden; the page words the state itself.")]
    public TMP_Text messageSource;
    public TMP_Text headline;
    public TMP_Text detail;
    public GameObject barRoot;
    public Image bar;
    [Tooltip("The Retry key QuizManager shows for a failed load and an empty result.")]
    public GameObject retryKey;

    [Header("Static texts")]
    public Label[] labels = Array.Empty<Label>();

    [Serializable]
    public struct Label
    {
        public TMP_Text text;
        public string key;
        [TextArea] public string bangla;
    }

    private int _classId;
    private int _subjectId;
    private int _chapterId;
    /// <summary>
    /// -1 marks the cache as empty, so the first comparison after a reset fails and the text is
    /// rewritten.
    /// </summary>
    private int _answered = -1, _total = -1;
    private string _timerRaw;
    private string _messageRaw;
    private int _messageState = -1;
    private int _language;
    /// <summary>
    /// _language counts change events and _shownLanguage is the count last applied; -1 forces an
    /// apply on the first LateUpdate after enable.
    /// </summary>
    private int _shownLanguage = -1;

    public int BackPriority => 300;

    public bool TryBack()
    {
        Close();
        return true;
    }

    /// <summary>Opens on the current exam and selection; nothing reloads while it is already up.</summary>
    public void Open()
    {
        bool found = HudMcqIds.TryGet(out int classId, out int subjectId, out int chapterId);
        // When no chapter is found, -1 is passed, and the ids chip stays hidden because it shows
        // only for ids above zero.
        Open(classId, subjectId, found ? chapterId : -1);
    }

    public void Open(int classId, int subjectId, int chapterId)
    {
        // An already active panel keeps its running exam: the quiz is not reconfigured.
        if (gameObject.activeSelf) return;
        _classId = classId;
        _subjectId = subjectId;
        _chapterId = chapterId;
        quiz.Configure(classId, subjectId, chapterId, 0);
        gameObject.SetActive(true);
    }

    /// <summary>A board exam draw over several chapters with the requested number of questions. Same panel, same send, same result.</summary>
    public void OpenBoard(int classId, int subjectId, IEnumerable<int> chapterIds, int questions)
    {
        if (gameObject.activeSelf) return;
        _classId = classId;
        _subjectId = subjectId;
        // Chapter 0 marks a board draw: the ids chip hides, and an empty result is worded for the
        // book rather than a chapter.
        _chapterId = 0;
        quiz.ConfigureBoard(classId, subjectId, chapterIds, questions);
        gameObject.SetActive(true);
    }

    public void Close() { gameObject.SetActive(false); }

    private void OnEnable()
    {
        BackMediator.Register(this);
        Loc.OnTextChanged += OnLanguage;
        quiz.Score.Submitted += ShowResult;
        _timerRaw = null;
        _answered = _total = -1;
        _messageState = -1;
        _shownLanguage = -1;
    }

    private void OnDisable()
    {
        BackMediator.Unregister(this);
        Loc.OnTextChanged -= OnLanguage;
        if (quiz != null) quiz.Score.Submitted -= ShowResult;
    }

    /// <summary>
    /// This only counts the change; the text is rewritten in LateUpdate, so several changes in one
    /// frame cost one apply.
    /// </summary>
    private void OnLanguage() { _language++; }

    private void LateUpdate()
    {
        // Applied before the timer, count and message are shown, so their caches, cleared by
        // ApplyLanguage, are refilled in the new language in this same frame.
        if (_shownLanguage != _language)
        {
            _shownLanguage = _language;
            ApplyLanguage();
        }

        Score score = quiz.Score;
        answeringGroup.SetActive(quiz.IsRunning);
        resultGroup.SetActive(score.HasResult);

        if (quiz.IsRunning)
        {
            ShowTimer();
            ShowAnswered();
        }

        // The message page is read only while it is shown; this panel never toggles it.
        if (messagePage.activeSelf) ShowMessage();
    }

    private void ApplyLanguage()
    {
        foreach (Label l in labels)
            if (l.text != null) l.text.text = HudMcqText.Resolve(l.key, l.bangla);

        classChip.gameObject.SetActive(_classId > 0);
        subjectChip.gameObject.SetActive(_subjectId > 0);
        idsChip.gameObject.SetActive(_chapterId > 0);
        classChip.text = HudMcqText.Resolve("hud.mcq.class." + _classId, "");
        subjectChip.text = HudMcqText.Resolve("hud.mcq.subject." + _subjectId, "");
        // Reads as class · subject · chapter, e.g. 6 · 3 · 2, in Bangla digits when the language
        // is Bangla.
        idsChip.text = HudMcqText.Digits(_classId) + HudMcqText.Plain(" · ") + HudMcqText.Digits(_subjectId) + HudMcqText.Plain(" · ") + HudMcqText.Digits(_chapterId);

        _timerRaw = null;
        _answered = _total = -1;
        _messageState = -1;
        // A result already on screen is rewritten in the new language; otherwise ShowResult runs
        // only on Submitted.
        if (quiz.Score.HasResult) ShowResult(quiz.Score);
    }

    private void ShowTimer()
    {
        // The hidden timer label being active is taken as the sign that a timer runs, and the
        // visible well follows it.
        bool running = timerSource.gameObject.activeSelf;
        if (timerWell.activeSelf != running) timerWell.SetActive(running);
        if (!running) return;

        string raw = timerSource.text;
        if (raw != _timerRaw)
        {
            _timerRaw = raw;
            timerShown.text = HudMcqText.Digits(raw);
        }

        // The colour is copied too, so any colour QuizManager gives its label reaches the visible
        // clock.
        if (timerShown.color != timerSource.color) timerShown.color = timerSource.color;
    }

    private void ShowAnswered()
    {
        int answered = 0;
        IReadOnlyList<QuizQuestion> questions = quiz.Questions;
        for (int i = 0; i < questions.Count; i++)
            if (questions[i].IsAnswered) answered++;
        // Rewrites only when the count or the total has changed since the last write.
        if (answered == _answered && questions.Count == _total) return;
        _answered = answered;
        _total = questions.Count;

        answeredText.text = HudMcqText.Resolve("hud.mcq.answered", "উত্তর দেওয়া হয়েছে") + HudMcqText.Plain(" ") + HudMcqText.Digits(answered) + HudMcqText.Plain(" / ") + HudMcqText.Digits(_total);
        // 3 of 10 answered fills 0.3; with no questions the bar is empty instead of dividing by
        // zero.
        answeredBar.fillAmount = _total > 0 ? (float)answered / _total : 0;
    }

    private void ShowResult(Score score)
    {
        // With 7 correct of 9 and Percent 77.78, the card reads 78% and 7 / 9 (78%), and the ring
        // fills 0.7778; Clamp01 keeps a percent outside 0 to 100 from over-filling it.
        int percent = Mathf.RoundToInt(score.Percent);
        string of = HudMcqText.Digits(score.Correct) + HudMcqText.Plain(" / ") + HudMcqText.Digits(score.Total) + HudMcqText.Plain(" (") + HudMcqText.Digits(percent) + HudMcqText.Plain("%)");
        string scoreLine = HudMcqText.Resolve("hud.mcq.score", "স্কোর") + HudMcqText.Plain(": ");
        ring.fillAmount = Mathf.Clamp01(score.Percent / 100f);
        percentText.text = HudMcqText.Digits(percent) + HudMcqText.Plain("%");
        summaryText.text = scoreLine + of;
        scoreText.text = scoreLine + of;
        takenText.text = HudMcqText.Resolve("hud.mcq.time", "সময়") + HudMcqText.Plain(" ") + HudMcqText.Clock(score.TimeTakenSeconds);
        correctChip.text = HudMcqText.Resolve("hud.mcq.correct", "সঠিক") + HudMcqText.Plain(": ") + HudMcqText.Digits(score.Correct);
        wrongChip.text = HudMcqText.Resolve("hud.mcq.wrong", "ভুল") + HudMcqText.Plain(": ") + HudMcqText.Digits(score.Wrong);
        skippedChip.text = HudMcqText.Resolve("hud.mcq.skipped", "উত্তর দেওয়া হয়নি") + HudMcqText.Plain(": ") + HudMcqText.Digits(score.Skipped);
    }

    private void ShowMessage()
    {
        string raw = messageSource.text;
        bool hasRetry = retryKey.activeSelf;
        bool loaded = quiz.Bank.HasData;
        // Bit 1 is the Retry key shown and bit 2 a loaded bank; the text is reworded when either
        // the raw message or these bits change.
        int state = (hasRetry ? 1 : 0) | (loaded ? 2 : 0);
        if (raw == _messageRaw && state == _messageState) return;
        _messageRaw = raw;
        _messageState = state;

        // Without Retry the quiz is taken to be loading; with Retry, a loaded bank means the draw
        // came back empty and an unloaded one means the load failed.
        if (!hasRetry)
        {
            // Loading: the source carries the percentage; the page words the headline around it.
            int percent = ParsePercent(raw);
            headline.text = HudMcqText.Resolve("hud.mcq.loading", "প্রশ্ন নামানো হচ্ছে…") + (percent >= 0 ? HudMcqText.Plain(" ") + HudMcqText.Digits(percent) + HudMcqText.Plain("%") : "");
            detail.text = "";
            barRoot.SetActive(percent >= 0);
            if (percent >= 0) bar.fillAmount = percent / 100f;
            return;
        }

        if (loaded)
        {
            bool book = _chapterId == 0;
            headline.text = book ? HudMcqText.Resolve("hud.mcq.empty.book", "এই বইয়ের প্রশ্ন এখনো নেই") : HudMcqText.Resolve("hud.mcq.empty", "এই অধ্যায়ের প্রশ্ন এখনো নেই");
            detail.text = book ? HudMcqText.Resolve("hud.mcq.empty.book.hint", "অন্য বই চেষ্টা করুন।") : HudMcqText.Resolve("hud.mcq.empty.hint", "অন্য অধ্যায় চেষ্টা করুন।");
            barRoot.SetActive(false);
            return;
        }

        headline.text = HudMcqText.Resolve("hud.mcq.failed", "প্রশ্ন আনা যায়নি");
        // The failure detail is QuizManager's own message text, only processed, with no digit
        // swap.
        detail.text = HudMcqText.Plain(raw);
        barRoot.SetActive(false);
    }

    private static int ParsePercent(string message)
    {
        // Reads the digits just before the last percent sign: in "Loading 45%" end is 10, start
        // walks back to 8, and 45 is parsed.
        int end = message.LastIndexOf('%');
        // No percent sign, or one at index 0 with nothing before it, means there is no number.
        if (end <= 0) return -1;
        int start = end;
        while (start > 0 && message[start - 1] >= '0' && message[start - 1] <= '9') start--;
        // No digits leave an empty span that fails to parse, giving -1; a value like 150 is
        // clamped to 100.
        return int.TryParse(message.AsSpan(start, end - start), out int percent) ? Mathf.Clamp(percent, 0, 100) : -1;
    }
}
