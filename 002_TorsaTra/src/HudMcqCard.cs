/*
 * Restyles the quiz row that QuestionItemUI fills in, working from the labels that component
 * writes. The first LateUpdate that finds a question binds once: it moves the text from the hidden
 * source label to the shown label, splits off any leading number, and sets line spacing for the
 * question and its options. After that, each LateUpdate keeps the feedback pill's visibility
 * matched to the feedback text. It also folds the language count, the selection and the result
 * into one state number, and repaints the badges and result line only when that number changes.
 * OnEnable clears the cached state, so a card that is enabled again repaints.
 */
using System;
using MCQQuiz;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD look of a quiz question: it takes the question from QuestionItemUI's hidden label,
/// shows it with its number split off, and paints the answer badges and the result line.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(QuestionItemUI))]
public sealed class HudMcqCard : MonoBehaviour
{
    /// <summary>The badge of one numbered answer, its colours fixed by the card.</summary>
    [Serializable]
    public struct Badge
    {
        public Image face;
        public TMP_Text letter;
        public Image mark;
    }

    /// <summary>The text key of each badge's letter, in badge order.</summary>
    private static readonly string[] LetterKeys = { "hud.mcq.opt.a", "hud.mcq.opt.b",
        "hud.mcq.opt.c", "hud.mcq.opt.d" };

    /// <summary>Each badge's Bangla ক খ গ ঘ, in badge order.</summary>
    private static readonly string[] LetterBangla = { "ক", "খ", "গ", "ঘ" };

    [Header("Question")]
    public TMP_Text number;

    [Tooltip("Where the question is shown.")]
    public TMP_Text question;

    [Tooltip("The label QuestionItemUI writes the raw Unicode question into. It stays off: the font has no glyphs for it.")]
    public TMP_Text questionSource;

    public Sprite checkIcon;

    public Sprite crossIcon;

    [Header("Answers")]
    [Tooltip("The four answer labels QuestionItemUI writes into; only their line spacing is set here.")]
    public TMP_Text[] optionLabels = new TMP_Text[4];

    public Badge[] badges = new Badge[4];

    public Color badgeIdle = Color.white;

    public Color badgeSelected = Color.white;

    public Color badgeCorrect = Color.green;

    public Color badgeWrong = Color.red;

    public Color inkIdle = Color.white;

    public Color inkSelected = Color.white;

    public Color inkCorrect = Color.black;

    public Color inkWrong = Color.black;

    [Header("Result line")]
    [Tooltip("The feedback text QuestionItemUI shows after Submit.")]
    public TMP_Text feedback;

    [Tooltip("The pill around it; it is shown exactly while the feedback text is.")]
    public GameObject feedbackPill;

    private QuestionItemUI _item;
    private string _number = "";
    private bool _bound;
    /// <summary>
    /// -1 forces a repaint on the next LateUpdate, because a selectedIndex of -1 or more never
    /// makes the computed state negative.
    /// </summary>
    private int _state = -1;
    /// <summary>
    /// Counts text-change events from Loc, so a language switch changes the state number and the
    /// badge letters and result text are resolved again.
    /// </summary>
    private int _language;

    private void Awake()
    {
        _item = GetComponent<QuestionItemUI>();
    }

    private void OnEnable()
    {
        Loc.OnTextChanged += OnLanguage;
        _state = -1;
    }

    private void OnDisable()
    {
        Loc.OnTextChanged -= OnLanguage;
    }

    private void OnLanguage()
    {
        _language++;
    }

    private void LateUpdate()
    {
        QuizQuestion q = _item.Question;
        if (q == null)
        {
            return;
        }

        if (!_bound)
        {
            Bind();
        }

        // The card has no submitted flag of its own; the feedback text being active is taken to
        // mean the result is showing.
        bool result = feedback.gameObject.activeSelf;
        if (feedbackPill.activeSelf != result)
        {
            feedbackPill.SetActive(result);
        }

        // Each part has its own range: with language 1, selectedIndex 2 and the result shown, the
        // state is 16 + 6 + 1 = 23. A selectedIndex from -1 to 6 keeps the lower parts below 16.
        int state = _language * 16 + (q.selectedIndex + 1) * 2 + (result ? 1 : 0);
        if (state != _state)
        {
            _state = state;
            Refresh(q, result);
        }
    }

    /// <summary>Splits the number off the question, shows the rest and sets the line spacing.</summary>
    private void Bind()
    {
        // Set before reading, so binding runs only once per card lifetime, on the first frame a
        // question exists. Later edits to questionSource are not picked up.
        _bound = true;
        string shown = questionSource.text;
        // The number is split off only when ". " sits at index 1 to 3 and everything before it is
        // a digit. "12. Name the…" gives _number "12" and shows "Name the…", while "Q1. …" is kept
        // whole.
        int split = shown.IndexOf(". ", StringComparison.Ordinal);
        if (split > 0 && split <= 3 && IsDigits(shown, split))
        {
            _number = shown.Substring(0, split);
            shown = shown.Substring(split + 2);
        }

        // Tabs become spaces and each line loses a trailing carriage return before it goes through
        // HudMcqText.Plain one line at a time. The lines are then joined again with plain
        // newlines.
        string[] lines = shown.Replace('\t', ' ').Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            lines[i] = HudMcqText.Plain(lines[i].TrimEnd('\r'));
        }

        question.text = string.Join("\n", lines);
        // Spacing is measured on the unconverted text, not on the Plain output.
        question.lineSpacing = HudMcqText.LineSpacing(shown);
        string[] placed = _item.Question.options;
        // Bounded by both arrays, so spare labels or options beyond the shorter length are left
        // alone.
        for (int i = 0; i < optionLabels.Length && i < placed.Length; i++)
        {
            optionLabels[i].lineSpacing = HudMcqText.LineSpacing(placed[i]);
        }
    }

    /// <summary>Repaints the badges and the result line for the question's current state.</summary>
    private void Refresh(QuizQuestion q, bool result)
    {
        number.text = HudMcqText.Digits(_number);
        for (int i = 0; i < badges.Length; i++)
        {
            Badge badge = badges[i];
            // After the result shows, the correct answer gets a check and a wrong pick gets a
            // cross; before that, only the pick is highlighted. With correctIndex 1 and
            // selectedIndex 3, badge 1 is correct, badge 3 is wrong, and badges 0 and 2 stay idle.
            bool correct = result && i == q.correctIndex;
            bool wrong = result && i == q.selectedIndex && i != q.correctIndex;
            bool selected = !result && i == q.selectedIndex;
            bool mark = correct || wrong;
            badge.mark.gameObject.SetActive(mark);
            badge.letter.gameObject.SetActive(!mark);
            badge.mark.sprite = correct ? checkIcon : crossIcon;
            // Resolved on every repaint so the letters follow a language change.
            badge.letter.text = HudMcqText.Resolve(LetterKeys[i], LetterBangla[i]);
            badge.face.color = correct ? badgeCorrect : wrong ? badgeWrong : selected ? badgeSelected : badgeIdle;
            Color ink = correct ? inkCorrect : wrong ? inkWrong : selected ? inkSelected : inkIdle;
            badge.letter.color = ink;
            badge.mark.color = ink;
        }

        // Before submission the feedback text is left as QuestionItemUI set it.
        if (!result)
        {
            return;
        }

        // No answer shows the skipped text; otherwise IsCorrect chooses between the correct and
        // wrong texts.
        feedback.text = !q.IsAnswered ? HudMcqText.Resolve("hud.mcq.skipped", "উত্তর দেওয়া হয়নি")
            : q.IsCorrect ? HudMcqText.Resolve("hud.mcq.correct", "সঠিক") : HudMcqText.Resolve("hud.mcq.wrong", "ভুল");
    }

    /// <summary>
    /// Checks only the first count characters for ASCII 0–9. Bind passes the index where ". " was
    /// found, so count never exceeds the text length.
    /// </summary>
    private static bool IsDigits(string text, int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (text[i] < '0' || text[i] > '9')
            {
                return false;
            }
        }

        return true;
    }
}
