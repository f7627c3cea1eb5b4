/*
 * Runs one MCQ exam. StartQuiz starts a coroutine that loads cached question records, refreshes
 * them from the provider when there are none or a check is due, then picks questions and creates
 * one item UI per question. Configure or ConfigureBoard set the filters beforehand: a board exam
 * keeps only rows from its chapter set and picks across them with PickBalanced, while any other
 * exam uses PickRandom. While running, Update counts elapsed time and, when timed, counts down.
 * SubmitQuiz runs when the clock reaches zero or the button is pressed, then grades, shows the
 * result, fills the Score component and raises QuizFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MCQQuiz
{
    /// <summary>
    /// Drives one MCQ exam inside the quiz prefab.
    ///
    /// Typical sequence: data downloads, <c>Configure(...)</c> picks questions for the subject,
    /// the learner answers, Submit shows the result and fires <see cref="QuizFinished"/>, and the
    /// integrating screen then reads <see cref="Score"/> (or the result delegates) and navigates.
    ///
    /// Timer: with <see cref="UseTimer"/> on, the clock is <see cref="SecondsPerQuestion"/> times
    /// the number of questions asked, so a long board exam gets a longer clock than a short
    /// chapter quiz.
    /// </summary>
    [RequireComponent(typeof(QuestionBankProvider), typeof(Score))]
    public class QuizManager : MonoBehaviour
    {
        [Tooltip("0 = all classes.")]
        [SerializeField] private int classId;
        [Tooltip("0 = all subjects.")]
        [SerializeField] private int subjectId;
        [Tooltip("0 = all chapters.")]
        [SerializeField] private int chapterId;
        [Tooltip("0 = different questions every run. Any other value repeats the same set (useful for testing).")]
        [SerializeField] private int randomSeed;

        /// <summary>
        /// numberOfQuestions is ignored while a board exam is configured; the board's own question
        /// count is used instead.
        /// </summary>
        [Header("Quiz Settings")]
        [Min(1)]
        [SerializeField] private int numberOfQuestions = 20;
        [SerializeField] private bool shuffleOptions = true;
        [Tooltip("Start an exam automatically when the prefab becomes active. Turn off to call StartQuiz() yourself.")]
        [SerializeField] private bool startOnEnable = true;

        /// <summary>
        /// Board exams are timed even with useTimer off. The clock uses the number of questions
        /// actually picked, so asking for 20 with only 12 available at 40 s gives 480 s.
        /// </summary>
        [Header("Timer")]
        [SerializeField] private bool useTimer = true;
        [Tooltip("The clock is this many seconds for every question asked, so a longer exam gets a longer clock.")]
        [Min(1)]
        [SerializeField] private float secondsPerQuestion = 40f;
        /// <summary>
        /// The comparison is &lt;=, so at exactly 30 s left the timer already shows the warning
        /// color.
        /// </summary>
        [Tooltip("Timer turns to the warning color below this many seconds.")]
        [SerializeField] private float warningSeconds = 30f;

        [Header("Fonts")]
        [Tooltip("Optional. If set, used for all quiz text instead of the fonts below.")]
        [SerializeField] private TMP_FontAsset fontAssetOverride;
        [Tooltip("Main font (Bengali). A TextMeshPro font is generated from it at runtime.")]
        [SerializeField] private Font primaryFont;
        [Tooltip("Used for characters the main font doesn't have (Latin, math symbols).")]
        [SerializeField] private Font[] fallbackFonts = new Font[0];

        [Header("Look")]
        [SerializeField] private QuizTheme theme = new QuizTheme();

        /// <summary>
        /// Most of these go through null checks or the SetActive helpers before use, so a prefab
        /// can leave some of them out.
        /// </summary>
        [Header("UI References (set by the prefab)")]
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private RectTransform questionContainer;
        [SerializeField] private QuestionItemUI questionItemPrefab;
        [SerializeField] private TMP_Text statusText;
        [SerializeField] private TMP_Text timerText;
        [SerializeField] private Button submitButton;
        [SerializeField] private GameObject resultPanel;
        [SerializeField] private TMP_Text scoreText;
        [SerializeField] private Button retryButton;
        [SerializeField] private GameObject messagePanel;
        [SerializeField] private TMP_Text messageText;
        [SerializeField] private Button messageRetryButton;

        private QuestionBankProvider provider;
        private Score score;
        /// <summary>
        /// Non-null means the next exam is a board exam; Configure clears it and ConfigureBoard
        /// replaces it.
        /// </summary>
        private BoardRules board;
        private TMP_FontAsset runtimeFont;
        private readonly List<QuestionItemUI> items = new List<QuestionItemUI>();
        private List<QuizQuestion> questions = new List<QuizQuestion>();
        /// <summary>
        /// timeRemaining only moves when the exam is timed, while timeElapsed grows on every
        /// running frame and becomes the result's time taken.
        /// </summary>
        private float timeRemaining;
        private float timeElapsed;
        /// <summary>
        /// running is true from a successful BuildQuiz until Submit or disable, and gates Update,
        /// SubmitQuiz and UpdateStatus.
        /// </summary>
        private bool running;
        /// <summary>
        /// preparing is true while StartQuizRoutine is loading and building, and it blocks a second
        /// StartQuiz from overlapping.
        /// </summary>
        private bool preparing;
        private bool timedOut;   // set only by the clock running out, never by Submit

        /// <summary>Board exams are always timed; other exams follow <see cref="UseTimer"/>.</summary>
        private bool Timed => board != null || useTimer;

        /// <summary>Fires after Submit with (correct, wrong, skipped, total). The same result is
        /// also kept in the <see cref="Score"/> component for polling.</summary>
        public event Action<int, int, int, int> QuizFinished;

        public bool IsRunning => running;
        public IReadOnlyList<QuizQuestion> Questions => questions;

        public int ClassId { get => classId; set => classId = value; }
        public int SubjectId { get => subjectId; set => subjectId = value; }
        public int ChapterId { get => chapterId; set => chapterId = value; }
        /// <summary>
        /// Clamped so 0 or a negative value still asks for one question.
        /// </summary>
        public int NumberOfQuestions { get => numberOfQuestions; set => numberOfQuestions = Mathf.Max(1, value); }
        public bool ShuffleOptions { get => shuffleOptions; set => shuffleOptions = value; }
        public bool UseTimer { get => useTimer; set => useTimer = value; }
        public float SecondsPerQuestion { get => secondsPerQuestion; set => secondsPerQuestion = Mathf.Max(1f, value); }

        /// <summary>
        /// Resolves the provider on demand, so this property works even when called before Awake
        /// has cached it.
        /// </summary>
        public QuestionBankProvider Bank => provider != null ? provider : (provider = GetComponent<QuestionBankProvider>());

        /// <summary>Result of the last submitted exam on this quiz. Cleared when an exam starts.</summary>
        public Score Score
        {
            get
            {
                // Reuses an existing Score on the object and adds one only if none exists, so
                // callers get a component even when the prefab has none.
                if (score == null && !TryGetComponent(out score)) score = gameObject.AddComponent<Score>();
                return score;
            }
        }

        /// <summary>
        /// Both URLs are stored on the provider; the quiz only forwards them.
        /// </summary>
        public string QuestionBankUrl { get => Bank.QuestionBankUrl; set => Bank.QuestionBankUrl = value; }
        public string LatestPointerUrl { get => Bank.LatestPointerUrl; set => Bank.LatestPointerUrl = value; }

        /// <summary>
        /// Set what the next exam covers. Values of 0 mean "all". An optional
        /// <paramref name="numberOfQuestions"/> overrides the inspector value; pass 0 to keep it.
        /// </summary>
        public void Configure(int classId, int subjectId, int chapterId, int numberOfQuestions = 0)
        {
            board = null;     // an explicit chapter choice replaces a board exam
            ClassId = classId;
            SubjectId = subjectId;
            ChapterId = chapterId;
            // A value of 0 or less keeps the current count.
            if (numberOfQuestions > 0) NumberOfQuestions = numberOfQuestions;
        }

        /// <summary>
        /// Configure a board exam: <paramref name="questions"/> questions are drawn from the named
        /// chapters, balanced across them.
        /// </summary>
        public void ConfigureBoard(int classId, int subjectId, IEnumerable<int> chapterIds, int questions)
        {
            ClassId = classId;
            SubjectId = subjectId;
            // Chapter 0 keeps Filter from narrowing to one chapter. The board's chapter set
            // narrows the rows later, in BuildQuiz.
            ChapterId = 0;
            // The count is clamped to at least 1. numberOfQuestions is left as it was, so a later
            // Configure still has it.
            board = new BoardRules(chapterIds, Mathf.Max(1, questions));
        }

        private void Awake()
        {
            provider = GetComponent<QuestionBankProvider>();
            EnsureEventSystem();

            // The listeners are added once here. Both retry buttons call StartQuiz, which ignores
            // clicks while an exam is preparing.
            if (submitButton != null) submitButton.onClick.AddListener(SubmitQuiz);
            if (retryButton != null) retryButton.onClick.AddListener(StartQuiz);
            if (messageRetryButton != null) messageRetryButton.onClick.AddListener(StartQuiz);

            // Resolved once per component, and QuizFonts shares one asset across quizzes that use
            // the same fonts. ApplyFont then covers every text already in the prefab, including
            // inactive ones.
            runtimeFont = QuizFonts.Resolve(fontAssetOverride, primaryFont, fallbackFonts);
            ApplyFont(transform);
        }

        private void OnEnable()
        {
            // OnDisable resets both flags, so each time the object is enabled with startOnEnable
            // on, a fresh exam starts.
            if (startOnEnable && !running && !preparing) StartQuiz();
        }

        private void OnDisable()
        {
            // Stopping the coroutines abandons any wait on Refresh. The flags are reset so the
            // next StartQuiz isn't blocked, and the items are destroyed so an interrupted exam is
            // not resumed.
            StopAllCoroutines();
            running = false;
            preparing = false;
            ClearItems();
            SetActive(resultPanel, false);
            SetActive(messagePanel, false);
        }

        /// <summary>Begin a fresh exam. Safe to call again to retake it.</summary>
        public void StartQuiz()
        {
            // Coroutines need an active, enabled object, hence these checks. A running exam does
            // not block this call, so calling it mid-exam throws away the current answers and
            // starts again.
            if (preparing || !enabled || !gameObject.activeInHierarchy) return;
            StartCoroutine(StartQuizRoutine());
        }

        private IEnumerator StartQuizRoutine()
        {
            preparing = true;
            // The Score is cleared first, so HasResult stays false for the whole new attempt.
            Score.Clear();
            timedOut = false;
            // running goes false before the old items are cleared, so Update and SubmitQuiz ignore
            // the old exam while data loads.
            running = false;
            ClearItems();
            SetActive(resultPanel, false);
            SetActive(submitButton, false);
            SetActive(timerText, false);

            // Cached data first, then a check if it's due.
            provider.TryLoadCached();
            // When cached data exists and no check is due, the quiz builds at once and shows no
            // message.
            if (!provider.HasData || provider.IsCheckDue)
            {
                ShowMessage(provider.HasData ? "Checking for new questions..." : "Downloading questions...", false);
                // The routine waits on Refresh. Status and progress callbacks keep rewriting the
                // message panel with its retry button hidden.
                yield return provider.Refresh(
                    status => ShowMessage(status, false),
                    (progress, bytes) => ShowMessage(ProgressLabel(progress, bytes), false),
                    false);
                // Only a total lack of data stops the exam: if the refresh fails but cached data
                // exists, the cached records are used.
                if (!provider.HasData)
                {
                    // A null provider error falls back to the generic text. The retry button is
                    // shown, and preparing is cleared so the retry can start a new attempt.
                    ShowMessage(provider.Error ?? "Could not load questions.", true);
                    preparing = false;
                    yield break;
                }
            }

            SetActive(messagePanel, false);
            BuildQuiz(provider.Records);
            preparing = false;
        }

        private void BuildQuiz(List<MCQRecord> all)
        {
            // Filter applies class, subject and chapter, with 0 meaning no filter for that field.
            List<MCQRecord> filtered = QuestionBank.Filter(all, classId, subjectId, chapterId);
            // Seed 0 uses a time-seeded Random. Any other seed replays the same picks and option
            // order for the same records.
            System.Random rng = randomSeed != 0 ? new System.Random(randomSeed) : new System.Random();
            int count = board != null ? board.questions : numberOfQuestions;

            // The board's HashSet gives quick lookups; chapters {3, 5} keep only rows whose
            // chapter_id is 3 or 5.
            if (board != null)
            {
                // Only rows from the exam's chapters count.
                filtered.RemoveAll(r => !board.chapters.Contains(r.chapter_id));
                questions = QuestionBank.PickBalanced(filtered, count, shuffleOptions, rng);
            }
            else
            {
                questions = QuestionBank.PickRandom(filtered, count, shuffleOptions, rng);
            }

            // With nothing to ask, the retry message is shown and running stays false, so no timer
            // runs and no Submit can happen.
            if (questions.Count == 0)
            {
                ShowMessage(theme.noQuestionsLabel, true);
                if (statusText != null) statusText.text = "";
                return;
            }
            // A shortfall only logs a warning; the exam goes ahead with the questions that were
            // found.
            if (questions.Count < count)
            {
                Debug.LogWarning($"[MCQ] Only {questions.Count} valid questions match the filters " +
                                 $"(asked for {count}).", this);
            }

            for (int i = 0; i < questions.Count; i++)
            {
                // Items are created after Awake's font pass, so each one gets ApplyFont. Passing
                // UpdateStatus to Bind lets every answer refresh the answered count.
                QuestionItemUI item = Instantiate(questionItemPrefab, questionContainer);
                item.name = "Question " + (i + 1);
                ApplyFont(item.transform);
                item.Bind(i + 1, questions[i], theme, UpdateStatus);
                items.Add(item);
            }

            // running is set only after every item exists, so the clock and Submit never see a
            // partly built list.
            running = true;
            timeElapsed = 0f;
            // For example, 15 questions at 40 s each give 600 s, shown as "10:00".
            timeRemaining = questions.Count * secondsPerQuestion;
            SetActive(submitButton, true);
            SetActive(timerText, Timed);
            UpdateStatus();
            UpdateTimerText();
            ScrollToTop();
        }

        private void Update()
        {
            if (!running) return;

            // Unscaled time keeps the clock running even when Time.timeScale is 0.
            timeElapsed += Time.unscaledDeltaTime;

            // Elapsed time is counted even for untimed exams, because the result reports it.
            if (!Timed) return;

            timeRemaining -= Time.unscaledDeltaTime;
            if (timeRemaining <= 0f)
            {
                timeRemaining = 0f;
                UpdateTimerText();
                // timedOut is set before SubmitQuiz so that Score records the exam as timed out.
                timedOut = true;
                SubmitQuiz();
                return;
            }
            UpdateTimerText();
        }

        /// <summary>Grade the attempt, show correct/wrong per question and fire the result event.</summary>
        public void SubmitQuiz()
        {
            // Clearing running first makes a second Submit, from the button or the clock, a no-op.
            if (!running) return;
            running = false;

            int correct = 0, wrong = 0, skipped = 0;
            foreach (QuizQuestion q in questions)
            {
                // An unanswered question counts as skipped before correctness is checked.
                if (!q.IsAnswered) skipped++;
                else if (q.IsCorrect) correct++;
                else wrong++;
            }

            foreach (QuestionItemUI item in items) item.ShowResult();

            int total = questions.Count;
            // For example, 13 correct out of 20 gives 65, shown as "(65%)" by the default format.
            float percent = total > 0 ? 100f * correct / total : 0f;

            if (scoreText != null)
            {
                // ToHtmlStringRGB drops alpha, which fits TMP's <color=#RRGGBB> rich-text tags.
                string hexC = ColorUtility.ToHtmlStringRGB(theme.optionCorrect);
                string hexW = ColorUtility.ToHtmlStringRGB(theme.optionWrong);
                string hexS = ColorUtility.ToHtmlStringRGB(theme.skippedColor);
                scoreText.text =
                    string.Format(theme.scoreFormat, correct, total, percent) + "\n" +
                    $"<color=#{hexC}>{theme.correctLabel}: {correct}</color>    " +
                    $"<color=#{hexW}>{theme.wrongLabel}: {wrong}</color>    " +
                    $"<color=#{hexS}>{theme.skippedLabel}: {skipped}</color>\n" +
                    $"<size=80%>Time: {FormatTime(timeElapsed)}</size>";
            }
            if (resultPanel != null)
            {
                resultPanel.SetActive(true);
                resultPanel.transform.SetAsFirstSibling();
            }

            SetActive(submitButton, false);
            if (statusText != null) statusText.text = string.Format(theme.scoreFormat, correct, total, percent);
            ScrollToTop();

            // Score.Set raises the Score's Submitted and AnySubmitted events before QuizFinished
            // fires on the next line.
            Score.Set(correct, wrong, skipped, total, timeElapsed, timedOut,
                      classId, subjectId, chapterId, board != null);
            QuizFinished?.Invoke(correct, wrong, skipped, total);
        }

        /// <summary>"Answered X / Y" — refreshed whenever any question changes.</summary>
        private void UpdateStatus()
        {
            // Once the exam is submitted, later toggles can't overwrite the score line in
            // statusText.
            if (!running || statusText == null) return;
            int answered = 0;
            foreach (QuizQuestion q in questions) if (q.IsAnswered) answered++;
            statusText.text = string.Format(theme.answeredFormat, answered, questions.Count);
        }

        private void UpdateTimerText()
        {
            if (timerText == null || !Timed) return;
            timerText.text = FormatTime(timeRemaining);
            timerText.color = timeRemaining <= warningSeconds ? theme.timerWarning : theme.timerNormal;
        }

        private void ShowMessage(string message, bool showRetry)
        {
            if (messagePanel != null)
            {
                messagePanel.SetActive(true);
                messagePanel.transform.SetAsFirstSibling();
            }
            if (messageText != null) messageText.text = message;
            SetActive(messageRetryButton, showRetry);
            // Error messages (those with retry) blank the status line, while progress messages are
            // copied into it.
            if (statusText != null) statusText.text = showRetry ? "" : message;
        }

        private static string ProgressLabel(float progress, ulong bytes)
        {
            // A percentage is shown only when progress is strictly between 0 and 1. Otherwise the
            // byte count is shown if known, so 3145728 bytes reads "3.0 MB".
            if (progress > 0f && progress < 1f) return $"Downloading questions... {progress * 100f:0}%";
            if (bytes > 0) return $"Downloading questions... {bytes / 1048576f:0.0} MB";
            return "Downloading questions...";
        }

        private static string FormatTime(float seconds)
        {
            // Rounding up keeps 0.2 s showing "00:01" until time is really gone; 125.3 s becomes
            // 126 s, shown as "02:06".
            int total = Mathf.CeilToInt(Mathf.Max(0f, seconds));
            return $"{total / 60:00}:{total % 60:00}";
        }

        private void ClearItems()
        {
            // The null check skips items whose objects were already destroyed elsewhere.
            foreach (QuestionItemUI item in items)
                if (item != null) Destroy(item.gameObject);
            items.Clear();
        }

        private void ApplyFont(Transform root)
        {
            if (runtimeFont == null) return;
            // Passing true includes inactive children, such as hidden panels.
            TMP_Text[] texts = root.GetComponentsInChildren<TMP_Text>(true);
            foreach (TMP_Text t in texts) t.font = runtimeFont;
        }

        private void ScrollToTop()
        {
            if (scrollRect == null) return;
            // Forcing the canvas update lays out newly added or changed content first, so setting
            // the position to 1 (the top) sticks.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 1f;
        }

        private static void SetActive(Component c, bool active) { if (c != null) c.gameObject.SetActive(active); }
        private static void SetActive(GameObject go, bool active) { if (go != null) go.SetActive(active); }

        // ------------------------------------------------------------------ input system

        /// <summary>
        /// The prefab also drops into screens that don't have an EventSystem. Without this
        /// every onClick/toggle listener is dead.
        /// </summary>
        private static void EnsureEventSystem()
        {
            if (FindFirstObjectByType<EventSystem>() != null) return;

            GameObject es = new GameObject("EventSystem", typeof(EventSystem));
            // New Input System module when the package is present, legacy module otherwise.
            Type newModule = Type.GetType("UnityEngine.InputSystem.UI.InputSystemUIInputModule, Unity.InputSystem");
            if (newModule != null) es.AddComponent(newModule);
#pragma warning disable CS0618
            else es.AddComponent<StandaloneInputModule>();
#pragma warning restore CS0618
        }

        /// <summary>The exam's chapter set: which rows count, and how many questions are asked.</summary>
        private sealed class BoardRules
        {
            /// <summary>
            /// The HashSet also drops duplicate chapter ids.
            /// </summary>
            public readonly HashSet<int> chapters;
            public readonly int questions;
            public BoardRules(IEnumerable<int> chapters, int questions)
            {
                this.chapters = new HashSet<int>(chapters);
                this.questions = questions;
            }
        }
    }
}
