using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Shows and hides the Windows on-screen keyboard (osk.exe) and reports whether it is up.
///
/// It also reads what Windows itself reports about attached keyboards — whether one is present and
/// whether it is usable — so callers can tell whether the player has a hardware keyboard to type on.
/// </summary>
public static class WindowsKeyboard
{
    /// <summary>
    /// Window class name used to find the osk.exe window.
    /// </summary>
    private const string WindowClass = "OSKMainClass";

    private const uint WmClose = 0x0010;

    private const int SmTabletPc = 86;
    /// <summary>
    /// GetSystemMetrics index for convertible slate mode, which reads 0 while the device is in
    /// slate posture.
    /// </summary>
    private const int SmConvertibleSlateMode = 8195;

    private const uint RidiDeviceName = 0x20000007;
    private const uint RidiDeviceInfo = 0x2000000B;
    private const uint RimTypeKeyboard = 1;
    /// <summary>
    /// Size in bytes of the RID_DEVICE_INFO buffer, which must also be written into its first field
    /// before the call.
    /// </summary>
    private const int DeviceInfoSize = 32;

    /// <summary>
    /// Devices reporting fewer keys than this are not counted as keyboards one can type on.
    /// </summary>
    private const int MinKeys = 50;

    /// <summary>
    /// Device path fragments of pseudo-keyboards (Remote Desktop, virtual machines, terminal services).
    /// </summary>
    private static readonly string[] VirtualMarkers = { "RDP_KBD", "ROOT#", "TERMINPUT", "VMBUS" };

    /// <summary>
    /// How long after launching we treat osk.exe as up before trusting the window list, since its window
    /// may not exist yet.
    /// </summary>
    private const double LaunchGraceSeconds = 2.0;

    private static double _launchedAt = double.NegativeInfinity;
    private static bool _openedByUs;
    private static bool _loggedFailure;

    /// <summary>
    /// Whether this build consults Windows at all: the Windows player and editor.
    /// </summary>
    public static bool IsSupported => Application.platform == RuntimePlatform.WindowsPlayer ||
                                      Application.platform == RuntimePlatform.WindowsEditor;

    /// <summary>
    /// A plain-text account of what Windows reports, for the diagnostics dump.
    /// </summary>
    public static string Describe()
    {
        var report = new StringBuilder();
        report.AppendLine($"Slate mode (tablet posture): {IsSlateMode()}");

        var keyboards = ListKeyboards();
        report.AppendLine($"Keyboards Windows lists: {keyboards.Count}");
        foreach (var keyboard in keyboards)
        {
            report.AppendLine($"  keys={keyboard.Keys} virtual={keyboard.Virtual}  {keyboard.Name}");
        }

        report.Append($"Usable hardware keyboard: {HasUsableHardwareKeyboard()}");

        return report.ToString();
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowW(string className, string windowName);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr window);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr window);

    [DllImport("user32.dll")]
    private static extern bool PostMessageW(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetRawInputDeviceList([Out] RawInputDeviceListEntry[] list, ref uint count, uint entrySize);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetRawInputDeviceInfoW(IntPtr device, uint command, IntPtr data, ref uint size);

    /// <summary>
    /// Whether the overlay is currently on screen.
    /// </summary>
    public static bool IsVisible()
    {
        // Within two seconds of launching it counts as visible, so a second Show does not start
        // another osk.exe before the window has appeared.
        if (Time.realtimeSinceStartupAsDouble - _launchedAt < LaunchGraceSeconds)
        {
            return true;
        }

        var window = FindWindowW(WindowClass, null);
        // A minimised keyboard counts as not visible.
        return window != IntPtr.Zero && IsWindowVisible(window) && !IsIconic(window);
    }

    /// <summary>
    /// Brings the keyboard up if it is not already. Returns whether it is up afterwards.
    ///
    /// `auto` says the caller raised it on its own (a field gaining focus) rather than at the player's
    /// request; only such a keyboard is taken down again by HideIfOpenedByUs.
    /// </summary>
    public static bool Show(bool auto)
    {
        if (!IsSupported)
        {
            return false;
        }

        // Already up, whether opened by us or by the player; _openedByUs stays as it was, so a
        // keyboard the player opened is never marked as ours here.
        if (IsVisible())
        {
            return true;
        }

        try
        {
            Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Warns only once per session so repeated focus changes do not flood the log.
            if (!_loggedFailure)
            {
                _loggedFailure = true;
                Debug.LogWarning($"[WindowsKeyboard] Could not start osk.exe: {ex.Message}");
            }
            return false;
        }

        _launchedAt = Time.realtimeSinceStartupAsDouble;
        // Only an automatic show marks the keyboard as ours; Toggle passes false.
        _openedByUs = auto;

        return true;
    }

    /// <summary>
    /// Closes it — ours or not, the player asked.
    /// </summary>
    public static void Close()
    {
        // Resetting the launch time ends the grace period, so IsVisible trusts the window list at
        // once.
        _openedByUs = false;
        _launchedAt = double.NegativeInfinity;

        var window = FindWindowW(WindowClass, null);
        if (window != IntPtr.Zero)
        {
            // PostMessage does not wait for osk.exe to handle the close.
            PostMessageW(window, WmClose, IntPtr.Zero, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Puts the keyboard away, but only if one of our own automatic shows raised it: a player who opened
    /// it themselves keeps it across fields.
    /// </summary>
    public static void HideIfOpenedByUs()
    {
        if (_openedByUs)
        {
            Close();
        }
    }

    /// <summary>
    /// Toggles it, for a player who asks. Always marked as the player's, so nothing takes it back down.
    /// </summary>
    public static void Toggle()
    {
        if (IsVisible())
        {
            Close();
        }
        else
        {
            // Opened as the player's own, so HideIfOpenedByUs leaves it up across fields.
            Show(false);
        }
    }

    /// <summary>
    /// Whether Windows reports tablet hardware that is in slate mode, in which case no listed keyboard
    /// counts as usable.
    /// </summary>
    public static bool IsSlateMode()
    {
        // Slate only when Windows reports tablet hardware and the convertible metric reads 0; a
        // desktop without tablet support is never in slate mode.
        return GetSystemMetrics(SmTabletPc) != 0 && GetSystemMetrics(SmConvertibleSlateMode) == 0;
    }

    /// <summary>
    /// Whether Windows lists at least one keyboard that is not a pseudo-keyboard and has enough keys.
    /// Never true in slate mode.
    /// </summary>
    public static bool HasUsableHardwareKeyboard()
    {
        if (IsSlateMode())
        {
            return false;
        }

        foreach (var keyboard in ListKeyboards())
        {
            // Both tests must pass: a device path carrying a virtual marker never counts, and
            // neither does one whose key count could not be read, since it stays 0.
            if (!keyboard.Virtual && keyboard.Keys >= MinKeys)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One entry per keyboard device Windows reports, with its device path and key count.
    /// </summary>
    public static List<KeyboardInfo> ListKeyboards()
    {
        var keyboards = new List<KeyboardInfo>();

        try
        {
            uint count = 0;
            uint entrySize = (uint)Marshal.SizeOf<RawInputDeviceListEntry>();
            // First call with a null list only asks for the count; a failure or an empty list
            // yields no keyboards.
            if (GetRawInputDeviceList(null, ref count, entrySize) != 0 || count == 0)
            {
                return keyboards;
            }

            var devices = new RawInputDeviceListEntry[(int)count];
            // The count can change between the two calls; uint.MaxValue (-1) means failure,
            // otherwise it is how many entries were filled.
            uint listed = GetRawInputDeviceList(devices, ref count, entrySize);
            if (listed == uint.MaxValue)
            {
                return keyboards;
            }

            for (int i = 0; i < listed; i++)
            {
                if (devices[i].Type == RimTypeKeyboard)
                {
                    keyboards.Add(ReadKeyboard(devices[i].Device));
                }
            }
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            // No user32 on this platform.
        }

        return keyboards;
    }

    private static KeyboardInfo ReadKeyboard(IntPtr device)
    {
        string path = ReadDeviceName(device);

        int keys = 0;
        IntPtr data = Marshal.AllocHGlobal(DeviceInfoSize);
        try
        {
            // Windows requires the structure's own size in its first field before it fills the
            // rest.
            Marshal.WriteInt32(data, 0, DeviceInfoSize);

            uint size = DeviceInfoSize;
            if (GetRawInputDeviceInfoW(device, RidiDeviceInfo, data, ref size) != uint.MaxValue)
            {
                // Offset 28 in RID_DEVICE_INFO is the keyboard's total key count; on failure keys
                // stays 0.
                keys = Marshal.ReadInt32(data, 28);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(data);
        }

        return new KeyboardInfo(path, keys, IsVirtualPath(path));
    }

    private static string ReadDeviceName(IntPtr device)
    {
        uint size = 0;
        // With a null buffer this call only reports the name length, in characters.
        GetRawInputDeviceInfoW(device, RidiDeviceName, IntPtr.Zero, ref size);
        if (size == 0)
        {
            return string.Empty;
        }

        // The size is in characters, so it is doubled to get bytes for UTF-16.
        var data = Marshal.AllocHGlobal((int)size * 2);
        try
        {
            return GetRawInputDeviceInfoW(device, RidiDeviceName, data, ref size) == uint.MaxValue
                ? string.Empty
                : Marshal.PtrToStringUni(data);
        }
        finally
        {
            Marshal.FreeHGlobal(data);
        }
    }

    private static bool IsVirtualPath(string path)
    {
        foreach (var marker in VirtualMarkers)
        {
            // Case is ignored because device paths vary in case.
            if (path.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sequential layout matches the native RAWINPUTDEVICELIST, whose size is passed as entrySize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct RawInputDeviceListEntry
    {
        public IntPtr Device;
        public uint Type;
    }

    /// <summary>
    /// A keyboard device as Windows reports it: its device path, key count, and whether it is a
    /// pseudo-keyboard.
    /// </summary>
    public readonly struct KeyboardInfo
    {
        public readonly string Name;
        public readonly int Keys;
        public readonly bool Virtual;

        public KeyboardInfo(string name, int keys, bool isVirtual)
        {
            Name = name;
            Keys = keys;
            Virtual = isVirtual;
        }
    }
}
