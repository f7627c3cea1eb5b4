/*
 * Holds one chapter's name, section names, optional nav button and text colours, and textbook
 * address. A null colour means no override was given; ChapterInfoManager passes null when its
 * default-colour switches are on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChapterData
{
    public string ChapterName { get; }
    public List<string> Sections { get; }
    /// <summary>
    /// Version starts at 0. ChapterInfoManager increments it before each OnChapterReady, so the
    /// first published chapter has version 1.
    /// </summary>
    public int Version { get; internal set; }

    public Color? ActiveColor { get; }
    public Color? InactiveColor { get; }
    public Color? InteractableColor { get; }

    public Color? TextActiveColor { get; }
    public Color? TextInactiveColor { get; }

    public string TextbookUrl { get; }

    public ChapterData(
        string chapterName,
        List<string> sections,
        Color? activeColor = null,
        Color? inactiveColor = null,
        Color? interactableColor = null,
        Color? textActiveColor = null,
        Color? textInactiveColor = null,
        string textbookUrl = null)
    {
        ChapterName = chapterName;
        TextbookUrl = textbookUrl;
        // The list reference is stored as given, so later in-place changes to the caller's list
        // (ChapterInfoManager refills m_SectionsList on re-enable) show through here.
        Sections = sections;

        ActiveColor = activeColor;
        InactiveColor = inactiveColor;
        InteractableColor = interactableColor;
        TextActiveColor = textActiveColor;
        TextInactiveColor = textInactiveColor;
    }
}
