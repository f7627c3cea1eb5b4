/*
 * Finds a timeline to drive for a section. FindOwn searches a section root's children, including
 * inactive ones, and skips any that sit under a target that ActiveTargets returns for a sub
 * section. Find takes the first match across a list of roots. Both prefer a PlayableDirector,
 * wrapped in PlayableDirectorTimelineSource, over any other ITimelineSource, and return null when
 * nothing qualifies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public static class TimelineSourceFinder
{
    /// <summary>
    /// Finds the timeline of a section root that does not belong to one of its sub sections.
    /// </summary>
    public static ITimelineSource FindOwn(GameObject sectionRoot, IReadOnlyList<SubSectionInfoHolder> subSections)
    {
        if (sectionRoot == null)
            return null;

        // All directors are tried before the second pass, so a director anywhere in the tree wins
        // over a custom source higher up.
        foreach (PlayableDirector director in sectionRoot.GetComponentsInChildren<PlayableDirector>(true))
        {
            if (!IsOwnedBySubSection(director.transform, subSections))
                return new PlayableDirectorTimelineSource(director);
        }

        foreach (ITimelineSource source in sectionRoot.GetComponentsInChildren<ITimelineSource>(true))
        {
            // IsChildOf also counts the target itself, so a component on a sub section's target
            // object is excluded too.
            if (source is Component component && !IsOwnedBySubSection(component.transform, subSections))
                return source;
        }

        return null;
    }

    private static bool IsOwnedBySubSection(Transform candidate, IReadOnlyList<SubSectionInfoHolder> subSections)
    {
        // subSections must not be null; null holders and null targets are skipped.
        foreach (SubSectionInfoHolder holder in subSections)
        {
            if (holder == null) continue;

            foreach (GameObject target in holder.ActiveTargets())
            {
                if (target != null && candidate.IsChildOf(target.transform))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// roots is enumerated twice, so it must be re-iterable; a later root holding a director wins
    /// over an earlier root holding only a custom source.
    /// </summary>
    public static ITimelineSource Find(IEnumerable<GameObject> roots)
    {
        foreach (GameObject root in roots)
        {
            if (root == null) continue;

            PlayableDirector director = root.GetComponentInChildren<PlayableDirector>(true);
            if (director != null)
                return new PlayableDirectorTimelineSource(director);
        }

        foreach (GameObject root in roots)
        {
            if (root == null) continue;

            ITimelineSource source = root.GetComponentInChildren<ITimelineSource>(true);
            if (source != null)
                return source;
        }

        return null;
    }
}
