/// <summary>
/// The page events that an in-app web view (IInAppWebView) hands back from PollEvent.
/// </summary>
public static class InAppWebView
{
    public enum EventKind { None, Finished, Error, Back, Crashed, Unavailable }

    public readonly struct PageEvent
    {
        public readonly EventKind Kind;
        public readonly string Argument;

        public PageEvent(EventKind kind, string argument)
        {
            Kind = kind;
            Argument = argument;
        }
    }
}
