using System;
using UnityEngine;

namespace MCQQuiz
{
    /// <summary>
    /// Result of an exam. Functionally this is a score record — correct / wrong / skipped plus
    /// the exam's filters — that the quiz fills on every Submit, so a screen can ask
    /// "how did they do" without creating another component.
    ///
    /// Where it lives:
    /// - As a component on the quiz prefab instance that ran the exam — <see cref="QuizManager"/>
    ///   found through <c>GetComponent</c>, a reference, or <see cref="QuizManager.Score"/>; the
    ///   component order inside the prefab does not matter, the component is created on demand.
    /// - Process-wide: <see cref="AnySubmitted"/> fires for every quiz.
    ///
    /// Read <see cref="Submitted"/> on Submit and/or poll <see cref="HasResult"/>, then show the line.
    /// </summary>
    [DisallowMultipleComponent]
    public class Score : MonoBehaviour
    {
        [Header("Result (filled in on Submit)")]
        [Tooltip("True after the current exam was submitted; false while an exam is running or before any exam.")]
        public bool HasResult;
        public int Correct;
        public int Wrong;
        [Tooltip("Questions left unanswered.")]
        public int Skipped;
        [Tooltip("Correct + Wrong.")]
        public int Answered;
        [Tooltip("Number of questions in the exam.")]
        public int Total;
        [Tooltip("Correct answers as a percentage of Total (0–100).")]
        public float Percent;

        [Header("Time")]
        [Tooltip("Seconds from the exam start to submit.")]
        public float TimeTakenSeconds;
        [Tooltip("True if the exam ended because the timer ran out.")]
        public bool TimedOut;

        [Header("Exam filters (0 = all)")]
        public int ClassId;
        public int SubjectId;
        public int ChapterId;
        [Tooltip("True for a board-style exam (a whole book), false for a chapter exam.")]
        public bool Board;

        /// <summary>Fires on this quiz's Submit, for every exam (chapter or board).</summary>
        public event Action<Score> Submitted;

        /// <summary>Fires on Submit of any quiz in the process — the easiest integration point for dynamic screens.</summary>
        public static event Action<Score> AnySubmitted;

        /// <summary>
        /// Also resets the filters and the Board flag, so a screen polling during a new exam sees
        /// no stale values.
        /// </summary>
        internal void Clear()
        {
            HasResult = false;
            Correct = Wrong = Skipped = Answered = Total = 0;
            Percent = 0f;
            TimeTakenSeconds = 0f;
            TimedOut = false;
            ClassId = SubjectId = ChapterId = 0;
            Board = false;
        }

        internal void Set(int correct, int wrong, int skipped, int total,
                          float timeTakenSeconds, bool timedOut,
                          int classId, int subjectId, int chapterId, bool board)
        {
            Correct = correct;
            Wrong = wrong;
            Skipped = skipped;
            // Derived from the counts, so Answered + Skipped always equals Total when the quiz
            // passes consistent counts.
            Answered = correct + wrong;
            Total = total;
            // Computed the same way as in QuizManager. Example: 7 correct out of 20 gives 35.
            Percent = total > 0 ? 100f * correct / total : 0f;
            TimeTakenSeconds = timeTakenSeconds;
            TimedOut = timedOut;
            ClassId = classId;
            SubjectId = subjectId;
            ChapterId = chapterId;
            Board = board;
            // HasResult is set last, after every field is written, so a reader that sees it true
            // finds a complete record.
            HasResult = true;

            // The per-instance event fires before the static one. The static event holds its
            // subscribers until they unsubscribe, so destroyed screens must remove their handlers.
            Submitted?.Invoke(this);
            AnySubmitted?.Invoke(this);
        }
    }
}
