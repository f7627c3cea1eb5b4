using UnityEngine;

/// How the on-screen keyboard key behaves.
public enum KeyboardMode
{
    /// <summary>
    /// These numbers are what Mode stores, and its clamp assumes Never is the highest.
    /// </summary>
    [InspectorName("Auto")]           Auto   = 0,
    [InspectorName("Always show")]    Always = 1,
    [InspectorName("Never show")]     Never  = 2,
}

/// The facts one decision is made from, and nothing else: no Unity objects,
/// no clocks, no files, so the policy is testable on its own.
public readonly struct KeyboardFacts
{
    public readonly bool WindowsPlayer;
    /// Touch or pen reached the window.
    public readonly bool TouchOrPen;
    /// A keyboard is on screen already.
    public readonly bool SoftKeyboardVisible;
    /// A usable external keyboard is reported.
    public readonly bool HardwareKeyboard;
    /// A key from a hardware keyboard, within HardwareKeyMemorySeconds.
    public readonly bool RecentHardwareKey;
    public readonly KeyboardMode Mode;

    public KeyboardFacts(bool windowsPlayer, bool touchOrPen, bool softKeyboardVisible,
                         bool hardwareKeyboard, bool recentHardwareKey, KeyboardMode mode)
    {
        WindowsPlayer = windowsPlayer;
        TouchOrPen = touchOrPen;
        SoftKeyboardVisible = softKeyboardVisible;
        HardwareKeyboard = hardwareKeyboard;
        RecentHardwareKey = recentHardwareKey;
        Mode = mode;
    }
}

public static class KeyboardPolicy
{
    /// <summary>
    /// Five minutes.
    /// </summary>
    public const double HardwareKeyMemorySeconds = 300d;

    private const string ModeKey = "keyboard.mode";

    /// Stored as one int in the player's preferences.
    public static KeyboardMode Mode
    {
        // A stored value outside the enum reads as the nearest end: 7 reads as Never and -1 as
        // Auto.
        get => (KeyboardMode)Mathf.Clamp(PlayerPrefs.GetInt(ModeKey, (int)KeyboardMode.Auto),
                                         0, (int)KeyboardMode.Never);
        set => PlayerPrefs.SetInt(ModeKey, (int)value);
    }

    /// Whether the software-keyboard key exists on this build at all.
    public static bool KeyAvailable(bool windows) => windows;

    /// Whether the key asks the OS to show its keyboard.
    /// Auto: only touch that has no hardware keyboard and has not just
    /// typed with one.
    public static bool ShouldOpen(in KeyboardFacts f, out string reason)
    {
        // Every path sets reason before it returns.
        if (!f.WindowsPlayer) { reason = "not a Windows build"; return false; }
        if (f.Mode == KeyboardMode.Never) { reason = "mode is Never"; return false; }
        // Checked before Always, so even Always never asks for a second keyboard.
        if (f.SoftKeyboardVisible) { reason = "a keyboard is already showing"; return false; }
        if (f.Mode == KeyboardMode.Always) { reason = "mode is Always"; return true; }

        // Auto.
        if (!f.TouchOrPen) { reason = "selected with a mouse or by script"; return false; }
        // A recent key counts even when no keyboard is reported now. Both of these checks only
        // refuse, so their order changes just the reason text.
        if (f.RecentHardwareKey) { reason = "a hardware key was typed lately"; return false; }
        if (f.HardwareKeyboard) { reason = "a usable hardware keyboard is present"; return false; }
        reason = "touch, with no sign of a hardware keyboard";
        return true;
    }
}
