/*
 * Records where quiz questions came from, and defines a read-only book catalog contract for the
 * picker.
 */
using System.Collections.Generic;

namespace MCQQuiz
{
    public enum QuestionSource
    {
        None,
        Cache,
        Downloaded,
        BundledFallback,
    }
}

namespace MCQQuiz.Picker
{
    public interface IMcqCatalogSource
    {
        IReadOnlyList<McqBook> Books { get; }
    }
}
