using System;

/// <summary>
/// Lifecycle signals for the label set: <see cref="SectionChanging"/> fires
/// while the outgoing models and their labels still exist, and
/// <see cref="SectionReady"/> fires once the incoming ones are in place.
/// </summary>
public static class LabelSectionEvents
{
    /// <summary>
    /// Subscribers must unsubscribe themselves; these static events outlive scenes.
    /// </summary>
    public static event Action SectionChanging;
    public static event Action SectionReady;

    public static void NotifySectionChanging() => SectionChanging?.Invoke();
    public static void NotifySectionReady() => SectionReady?.Invoke();
}
