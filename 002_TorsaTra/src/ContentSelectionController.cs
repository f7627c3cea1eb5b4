/// <summary>
/// Which of a lab's contents is chosen (0, 1 or 2); WindowParticleController shows that content's window.
/// </summary>
public static class ContentSelectionController
{
    public static int selectedContent;
}
