using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the textbook page that belongs to the chapter's current section: the navigation calls
/// UpdatePageInfo with the section index whenever the section changes.
/// </summary>
public class PdfDynamicSetup : MonoBehaviour
{
    [Tooltip("The textbook's first page of each section, 1-based, in section order.")]
    [SerializeField] private List<int> sectionPages = new List<int>();

    public int CurrentPage { get; private set; } = 1;

    public void UpdatePageInfo(int sectionIndex)
    {
        // A section with no page listed (or no section, -1) opens the book on its first page.
        CurrentPage = sectionIndex >= 0 && sectionIndex < sectionPages.Count ? sectionPages[sectionIndex] : 1;
    }
}
