/// <summary>
/// Maps the saved subject to the class number the MCQ catalogue uses: subjects 31 to 36 to
/// class 24 and subjects 37 to 39 to class 26.
/// </summary>
public static class HudMcqIds
{
    private const int Hsc = 24;
    private const int Ssc = 26;

    /// <summary>True with the saved subject and chapter when an MCQ page can be shown for them.</summary>
    public static bool TryGet(out int classId, out int subjectId, out int chapterId)
    {
        chapterId = UserPreferences.GetChapterId();
        subjectId = UserPreferences.GetBookId();
        classId = ClassOf(subjectId);
        // This returns true only for a positive chapter and a subject inside one of the ranges
        // below. Otherwise the outputs are still set but should not be used.
        return chapterId > 0 && classId > 0;
    }

    /// <summary>The bank's class for a subject, or 0 for a subject the bank does not cover.</summary>
    public static int ClassOf(int subjectId)
    {
        // Both ranges are inclusive. Subjects 30 and 40 map to 0.
        if (subjectId >= 31 && subjectId <= 36)
        {
            return Hsc;
        }

        if (subjectId >= 37 && subjectId <= 39)
        {
            return Ssc;
        }

        return 0;
    }
}
