/// <summary>
/// Base for subsection groups: an initialisation hook plus fade-out and fade-in durations in
/// seconds.
/// </summary>
public abstract class SubSectionData
{
    public abstract void SubSectionInitData();

    public float DeactivationTime = 2f;
    public float ActivationTime = 0.5f;
}
