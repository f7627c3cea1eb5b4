using System;
namespace MCQQuiz
{
    // Metadata for one cached question download.
    [Serializable]
    internal class QuestionCacheMeta
    {
        public string fileName;
        public string url;                    // where it was downloaded from
        /// <summary>
        /// DateTime ticks: units of 100 ns since 0001-01-01 UTC.
        /// </summary>
        public long downloadedUtcTicks;       // download time, in UTC ticks
        public int questionCount;
    }
}
