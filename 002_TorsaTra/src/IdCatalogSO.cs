/*
 * Holds an editable asset list of chapter entries tagged by subject, and lazily yields the entries
 * that match a given subject id in list order.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Catalog/Id Catalog", fileName = "IdCatalog")]
public class IdCatalogSO : ScriptableObject
{
    public List<ChapterCatalogEntry> chapters = new List<ChapterCatalogEntry>();

    public IEnumerable<ChapterCatalogEntry> ChaptersFor(int subjectId)
    {
        foreach (ChapterCatalogEntry entry in chapters)
        {
            if (entry.subjectId == subjectId)
            {
                yield return entry;
            }
        }
    }
}

[System.Serializable]
public class ChapterCatalogEntry
{
    public int id;

    public int subjectId;

    public int serial;

    public string chapterName;

    /// <summary>
    /// ChaptersFor does not check this flag, so removed entries are still yielded.
    /// </summary>
    public bool isRemoved;
}
