public abstract class SectionData
{
    /// <summary>
    /// Time in seconds to wait before deactivating the section.
    /// </summary>
    public float DeactivationTime = 2f;

    /// <summary>
    /// Time in seconds to wait after deactivation before activating the section.
    /// </summary>
    public float ActivationTime = 0.5f;

    /// <summary>
    /// Each section type collects whatever components it needs from its own transforms.
    /// </summary>
    public abstract void InitData();
}
