// Stand-in for the XInputDotNet plug-in (XInputDotNetPure). A script names the namespace in a using
// directive and calls nothing of it; no gamepad is read here.
namespace XInputDotNetPure
{
    public enum PlayerIndex { One, Two, Three, Four }
}
