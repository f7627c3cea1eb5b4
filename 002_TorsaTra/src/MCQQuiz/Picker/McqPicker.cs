using System;
using System.Collections.Generic;
using UnityEngine;

namespace MCQQuiz.Picker
{
    /// <summary>A chapter as the picker sees it. The id is what quizzes and the API key on.</summary>
    public sealed class McqChapter
    {
        public int id;
        public string nameEn;
        public string nameBn;
        public bool locked;

        /// <summary>
        /// Uses Bengali only when requested and non-empty; otherwise English, falling back to
        /// Bengali when English is empty.
        /// </summary>
        public string Name(bool bangla) =>
            bangla && !string.IsNullOrEmpty(nameBn) ? nameBn
                                                     : string.IsNullOrEmpty(nameEn) ? nameBn : nameEn;
    }

    /// <summary>A book (subject) as the picker sees it.</summary>
    public sealed class McqBook
    {
        public int classId;
        public int subjectId;
        public string nameEn;
        public string nameBn;
        public readonly List<McqChapter> chapters = new List<McqChapter>();

        public string Name(bool bangla) =>
            bangla && !string.IsNullOrEmpty(nameBn) ? nameBn
                                                     : string.IsNullOrEmpty(nameEn) ? nameBn : nameEn;
    }

    /// <summary>
    /// The framework's native source: the project's own class data.
    /// Classes whose id isn't numeric (e.g. "9-10") have no question-bank counterpart and are skipped.
    /// </summary>
    public sealed class ClassDataCatalogSource : IMcqCatalogSource
    {
        private readonly List<McqBook> _books = new List<McqBook>();
        public IReadOnlyList<McqBook> Books => _books;

        public ClassDataCatalogSource(AllClassesMenuDataSO data)
        {
            if (data == null) return;
            foreach (ClassSO klass in data.classes)
            {
                // A non-numeric class id fails TryParse, so that class is skipped.
                if (klass == null || !int.TryParse(klass.classId, out int classId)) continue;
                foreach (BookSO book in klass.books)
                {
                    if (book == null || !book.isShownOnList || (int)book.subjectId == 0) continue;
                    if (book.subjectMenuDataContainerSO == null) continue;

                    McqBook b = new McqBook
                    {
                        classId = classId,
                        subjectId = (int)book.subjectId,
                        nameEn = book.displayNameEnglish,
                        nameBn = book.displayNameBangla,
                    };
                    foreach (MenuSceneChapterInfo ch in book.subjectMenuDataContainerSO.chapters)
                    {
                        // Chapters with non-positive ids are dropped because quizzes treat 0 as
                        // "all chapters".
                        if (ch == null || !ch.IsListed || ch.chapterId.Value <= 0) continue;
                        b.chapters.Add(new McqChapter { id = ch.chapterId.Value, nameEn = ch.chapterTitle, nameBn = ch.chapterName, locked = ch.isLocked });
                    }
                    // Books with no listed chapters are left out so the picker never offers an
                    // empty book.
                    if (b.chapters.Count > 0) _books.Add(b);
                }
            }
        }
    }

    /// <summary>
    /// The picker's working state: which book is selected, which chapter is selected within it.
    /// Frontends (dropdowns, row-pickers, sliders) all read and drive THIS instead of holding
    /// their own copy of the selection — so swapping the chooser is a rendering decision and
    /// selection semantics live once. With the default filter, locked chapters never appear
    /// here and can never be selected. NOT serializable: rebuilding it with whatever the player
    /// currently has unlocked is the point.
    /// </summary>
    public sealed class McqSelection
    {
        private readonly List<McqBook> _books = new List<McqBook>();
        private readonly List<McqChapter> _chapters = new List<McqChapter>();
        private readonly Func<McqBook, McqChapter, bool> _allow;

        public IReadOnlyList<McqBook> Books => _books;
        public IReadOnlyList<McqChapter> Chapters => _chapters;
        public int BookIndex { get; private set; } = -1;
        public int ChapterIndex { get; private set; } = -1;

        public McqBook Book => BookIndex >= 0 ? _books[BookIndex] : null;
        public McqChapter Chapter => ChapterIndex >= 0 ? _chapters[ChapterIndex] : null;

        /// <summary>True once a book and a chapter are both selected — i.e. Start has something to use.</summary>
        public bool IsComplete => Chapter != null;

        /// <param name="allow">Chapter filter. Null = unlocked chapters only.</param>
        public McqSelection(IMcqCatalogSource source, Func<McqBook, McqChapter, bool> allow = null)
        {
            // Default filter: only unlocked chapters are offered.
            _allow = allow ?? ((_, ch) => !ch.locked);
            foreach (McqBook b in source.Books)
            {
                // A book is kept only if at least one chapter passes the filter, so selecting any
                // kept book yields a chapter.
                if (b.chapters.Exists(ch => _allow(b, ch))) _books.Add(b);
            }
            SelectBook(0);
        }

        public void SelectBook(int index)
        {
            // An out-of-range index clears the selection (-1) instead of throwing.
            BookIndex = index >= 0 && index < _books.Count ? index : -1;
            _chapters.Clear();
            if (Book != null)
                foreach (McqChapter ch in Book.chapters) if (_allow(Book, ch)) _chapters.Add(ch);
            // A new book always selects its first allowed chapter, so IsComplete holds whenever a
            // book is selected.
            ChapterIndex = _chapters.Count > 0 ? 0 : -1;
        }

        public void SelectChapter(int index) =>
            ChapterIndex = index >= 0 && index < _chapters.Count ? index : -1;

        /// <summary>Selects the book+chapter with the given game ids. Returns false — and goes
        /// back to the previous book — if that chapter isn't one the player can currently play.</summary>
        public bool TrySelect(int subjectId, int chapterId)
        {
            // Matches on subjectId only; when two classes share a subject id, the first book in
            // the list wins.
            int bi = _books.FindIndex(b => b.subjectId == subjectId);
            if (bi < 0) return false;
            int previousBook = BookIndex;
            SelectBook(bi);
            int ci = _chapters.FindIndex(c => c.id == chapterId);
            // Restoring the previous book resets the chapter to that book's first chapter, not the
            // chapter that was selected before.
            if (ci < 0) { SelectBook(previousBook); return false; }
            SelectChapter(ci);
            return true;
        }
    }
}
