/*
 * Embeds a WebView2 browser over the Unity game window on Windows by creating a small popup window
 * owned by the Unity window and driving WebView2 through raw COM vtable calls. Open starts a chain
 * of asynchronous steps: environment creation, then OnEnvironmentCreated creating a controller on
 * the host window, then OnControllerCreated taking the web view, turning settings off, subscribing
 * to events, placing the host and navigating to the pending address. Native callbacks turn events
 * into "kind|arg" strings in a queue. PollEvent, called repeatedly, drains that queue one event
 * per call and keeps the host window over the game picture. Dispose stops and closes the browser
 * and silences every handler, so callbacks that arrive later do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using AOT;

/// <summary>The Win32 + WebView2 implementation, calling the COM vtables directly.
/// WebView2Loader.dll must ship with the game; if the runtime is missing the
/// page is reported as unavailable.</summary>
public sealed class WindowsWebView : IInAppWebView, IDisposable
{
    // --- COM plumbing ---------------------------------------------------

    static class Com
    {
        // Calls into a COM vtable by slot index.
        static T Fn<T>(IntPtr self, int slot) where T : Delegate =>
            Marshal.GetDelegateForFunctionPointer<T>(
                Marshal.ReadIntPtr(Marshal.ReadIntPtr(self), slot * IntPtr.Size));

        /// <summary>
        /// IUnknown's AddRef and Release sit at slots 1 and 2. Slot 0, QueryInterface, is never
        /// called through these helpers.
        /// </summary>
        public static void AddRef(IntPtr self) => Fn<RefFn>(self, 1)(self);
        public static void Release(IntPtr self) => Fn<RefFn>(self, 2)(self);

        /// <summary>
        /// Every helper returns the raw HRESULT unchanged. Callers that check it treat a negative
        /// value as failure.
        /// </summary>
        public static int Call(IntPtr self, int slot) => Fn<HrFn>(self, slot)(self);
        public static int PutInt(IntPtr self, int slot, int value) => Fn<IntFn>(self, slot)(self, value);
        public static int GetInt(IntPtr self, int slot, out int value) => Fn<OutIntFn>(self, slot)(self, out value);
        public static int GetPtr(IntPtr self, int slot, out IntPtr value) => Fn<OutPtrFn>(self, slot)(self, out value);
        public static int CallPtrPtr(IntPtr self, int slot, IntPtr a, IntPtr b) => Fn<PtrPtrFn>(self, slot)(self, a, b);
        public static int PutRect(IntPtr self, int slot, ref Native.RECT rect) => Fn<RectFn>(self, slot)(self, ref rect);

        public static int CallString(IntPtr self, int slot, string value) => Fn<StringFn>(self, slot)(self, value);
        public static int AddHandler(IntPtr self, int slot, IntPtr handler)
            => Fn<AddHandlerFn>(self, slot)(self, handler, out _);

        /// <summary>
        /// The getter hands back a CoTaskMem wide string. It is copied into a managed string and
        /// then freed. A null pointer gives null, and the HRESULT is passed through.
        /// </summary>
        public static int GetString(IntPtr self, int slot, out string value)
        {
            int result = GetPtr(self, slot, out IntPtr native);
            value = native != IntPtr.Zero ? Marshal.PtrToStringUni(native) : null;
            if (native != IntPtr.Zero) Marshal.FreeCoTaskMem(native);
            return result;
        }

        /// <summary>
        /// Each signature takes the interface pointer as its first argument, as COM methods expect,
        /// and uses the StdCall convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int HrFn(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate uint RefFn(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int IntFn(IntPtr self, int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int OutIntFn(IntPtr self, out int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int OutPtrFn(IntPtr self, out IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)] delegate int StringFn(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int PtrPtrFn(IntPtr self, IntPtr a, IntPtr b);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int RectFn(IntPtr self, ref Native.RECT rect);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int AddHandlerFn(IntPtr self, IntPtr handler, out long token);
    }

    /// <summary>A COM object whose IUnknown and Invoke are our delegates.
    /// The registration token is discarded.</summary>
    sealed class ComHandler
    {
        /// <summary>
        /// One vtable exists per callback shape. Each is built on first use and shared by every
        /// handler of that shape.
        /// </summary>
        static IntPtr _completedVtbl, _eventVtbl;
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int QueryFn(IntPtr self, IntPtr iid, IntPtr result);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate uint RefFn(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int CompletedFn(IntPtr self, int hr, IntPtr result);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int EventFn(IntPtr self, IntPtr sender, IntPtr args);

        /// <summary>
        /// Native code only passes back the object pointer. Callbacks use this map to find the
        /// managed instance, and the map also keeps that instance reachable while native references
        /// exist.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<IntPtr, ComHandler> Live = new System.Collections.Generic.Dictionary<IntPtr, ComHandler>();
        /// <summary>
        /// These delegates are held in static fields so the function pointers written into the
        /// vtables stay valid for the life of the process.
        /// </summary>
        static readonly QueryFn Query = QueryInterface;
        static readonly RefFn Add = AddRefImpl, Rel = ReleaseImpl;
        static readonly CompletedFn CompletedInvoke = InvokeCompleted;
        static readonly EventFn EventInvoke = InvokeEvent;

        public IntPtr Pointer { get; private set; }
        /// <summary>
        /// Starts at 1 for the creator's own reference, which ReleaseOwn drops.
        /// </summary>
        int _refs = 1;
        Action<int, IntPtr> _completed;
        Action<IntPtr, IntPtr> _event;

        public static ComHandler Completed(Action<int, IntPtr> callback)
        {
            return Create(ref _completedVtbl, Marshal.GetFunctionPointerForDelegate(CompletedInvoke),
                h => h._completed = callback);
        }

        public static ComHandler Event(Action<IntPtr, IntPtr> callback)
        {
            return Create(ref _eventVtbl, Marshal.GetFunctionPointerForDelegate(EventInvoke),
                h => h._event = callback);
        }

        /// <summary>
        /// The vtable layout is QueryInterface, AddRef, Release, then Invoke at slot 3, right after
        /// IUnknown's three methods. The object itself is one pointer-sized block holding the
        /// vtable address, so that block's address is its COM identity.
        /// </summary>
        static ComHandler Create(ref IntPtr vtbl, IntPtr invoke, Action<ComHandler> init)
        {
            if (vtbl == IntPtr.Zero)
            {
                vtbl = Marshal.AllocHGlobal(4 * IntPtr.Size);
                Marshal.WriteIntPtr(vtbl, 0, Marshal.GetFunctionPointerForDelegate(Query));
                Marshal.WriteIntPtr(vtbl, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(Add));
                Marshal.WriteIntPtr(vtbl, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(Rel));
                Marshal.WriteIntPtr(vtbl, 3 * IntPtr.Size, invoke);
            }
            var handler = new ComHandler { Pointer = Marshal.AllocHGlobal(IntPtr.Size) };
            Marshal.WriteIntPtr(handler.Pointer, vtbl);
            init(handler);
            Live[handler.Pointer] = handler;
            return handler;
        }

        /// <summary>Drops the callbacks, so events that arrive after dispose do nothing.</summary>
        public void Kill()
        {
            _completed = null;
            _event = null;
        }

        /// <summary>
        /// Example: after Create the count is 1. If WebView2 AddRefs the handler, the count becomes
        /// 2, and ReleaseOwn brings it to 1. The later native Release takes it to 0, which removes
        /// the handler from Live and frees the block.
        /// </summary>
        public void ReleaseOwn() => ReleaseImpl(Pointer);

        [MonoPInvokeCallback(typeof(QueryFn))]
        static int QueryInterface(IntPtr self, IntPtr iid, IntPtr result)
        {
            // Answers every interface id with the object itself, without checking the id. A null
            // out-pointer gets a negative failure HRESULT.
            if (result == IntPtr.Zero) return unchecked((int)0x80004003);
            Marshal.WriteIntPtr(result, self);
            AddRefImpl(self);
            return 0;
        }

        /// <summary>
        /// An unknown or already freed pointer is not counted and just reports 1.
        /// </summary>
        [MonoPInvokeCallback(typeof(RefFn))]
        static uint AddRefImpl(IntPtr self) => Live.TryGetValue(self, out var h) ? (uint)++h._refs : 1u;

        [MonoPInvokeCallback(typeof(RefFn))]
        static uint ReleaseImpl(IntPtr self)
        {
            // An unknown pointer reports 0. When the count reaches 0, the handler leaves Live, its
            // block is freed and Pointer is zeroed.
            if (!Live.TryGetValue(self, out var h)) return 0;
            if (--h._refs > 0) return (uint)h._refs;
            Live.Remove(self);
            Marshal.FreeHGlobal(self);
            h.Pointer = IntPtr.Zero;
            return 0;
        }

        [MonoPInvokeCallback(typeof(CompletedFn))]
        static int InvokeCompleted(IntPtr self, int hr, IntPtr result)
        {
            // Once the handler is killed its callback is null and `?.` skips it. Exceptions are
            // logged and never passed into native code. Both paths return 0.
            try { if (Live.TryGetValue(self, out var h)) h._completed?.Invoke(hr, result); }
            catch (Exception e) { Debug.LogException(e); }
            return 0;
        }

        [MonoPInvokeCallback(typeof(EventFn))]
        static int InvokeEvent(IntPtr self, IntPtr sender, IntPtr args)
        {
            try { if (Live.TryGetValue(self, out var h)) h._event?.Invoke(sender, args); }
            catch (Exception e) { Debug.LogException(e); }
            return 0;
        }
    }

    // --- Native ---------------------------------------------------------

    static class Native
    {
        /// <summary>
        /// Both loader functions need WebView2Loader to be found at run time. If it is missing, the
        /// first call throws, which IsSupported catches.
        /// </summary>
        [DllImport("WebView2Loader", CharSet = CharSet.Unicode)]
        public static extern int CreateCoreWebView2EnvironmentWithOptions(
            string browserExecutableFolder, string userDataFolder,
            IntPtr environmentOptions, IntPtr environmentCreatedHandler);

        /// <summary>
        /// The version string comes back as CoTaskMem memory, and the caller frees it.
        /// </summary>
        [DllImport("WebView2Loader", CharSet = CharSet.Unicode)]
        public static extern int GetAvailableCoreWebView2BrowserVersionString(
            string browserExecutableFolder, out IntPtr versionInfo);

        [DllImport("ole32")] public static extern int CoInitializeEx(IntPtr reserved, int coInit);

        [DllImport("user32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateWindowExW(int exStyle, string className, string windowName,
            int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32")] public static extern bool DestroyWindow(IntPtr hwnd);
        [DllImport("user32")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr after, int x, int y, int cx, int cy, uint flags);
        [DllImport("user32")] public static extern bool GetClientRect(IntPtr hwnd, out RECT rect);
        [DllImport("user32")] public static extern bool ClientToScreen(IntPtr hwnd, ref POINT point);
        [DllImport("user32")] public static extern bool IsIconic(IntPtr hwnd);
        [DllImport("user32")] public static extern bool IsWindowVisible(IntPtr hwnd);
        [DllImport("user32")] public static extern IntPtr GetActiveWindow();
        [DllImport("user32")] public static extern bool EnumThreadWindows(uint threadId, EnumWindowsProc callback, IntPtr lParam);
        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern int GetClassNameW(IntPtr hwnd, StringBuilder name, int max);
        [DllImport("kernel32")] public static extern uint GetCurrentThreadId();

        /// <summary>
        /// The callback returns true to keep enumerating and false to stop.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        public struct RECT { public int Left, Top, Right, Bottom; }
        public struct POINT { public int X, Y; }

        public const int
            WS_POPUP = unchecked((int)0x80000000),
            WS_CLIPCHILDREN = 0x02000000,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_NOACTIVATE = 0x08000000,
            COINIT_APARTMENTTHREADED = 2;

        public const uint
            SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010,
            SWP_SHOWWINDOW = 0x0040,
            SWP_HIDEWINDOW = 0x0080;
    }

    /// <summary>The WebView2 COM vtable slots (webview2.idl) this backend calls.</summary>
    static class Slot
    {
        /// <summary>
        /// Indices count IUnknown's three methods as 0 to 2, so each interface's first own method
        /// is 3. A wrong index calls a different method.
        /// </summary>
        public const int
            Environment_CreateController = 3,
            Controller_PutIsVisible = 4,
            Controller_PutBounds = 6,
            Controller_AddAcceleratorKeyPressed = 19,
            Controller_Close = 24,
            Controller_GetCoreWebView2 = 25,

            WebView_GetSettings = 3,
            WebView_GetSource = 4,
            WebView_Navigate = 5,
            WebView_AddNavigationCompleted = 15,
            WebView_AddProcessFailed = 25,
            WebView_Reload = 31,
            WebView_Stop = 43,
            WebView_AddNewWindowRequested = 44,
            WebView_AddContainsFullScreenElementChanged = 52,
            WebView_GetContainsFullScreenElement = 54,

            Settings_PutIsStatusBarEnabled = 10,
            Settings_PutAreDevToolsEnabled = 12,
            Settings_PutAreDefaultContextMenusEnabled = 14,
            Settings_PutIsZoomControlEnabled = 18,

            NavigationCompleted_GetIsSuccess = 3,
            NewWindow_GetUri = 3,
            NewWindow_PutHandled = 6,
            AcceleratorKey_GetKeyEventKind = 3,
            AcceleratorKey_GetVirtualKey = 4,
            AcceleratorKey_PutHandled = 8;
    }

    // --- Implementation -------------------------------------------------

    /// <summary>Whether a WebView2 runtime is installed.</summary>
    public static bool IsSupported
    {
        get
        {
            // The result is computed once and cached in _supported. A runtime counts as present
            // only when the call succeeds and returns a version string.
            if (!_supported.HasValue)
            {
                try
                {
                    int hr = Native.GetAvailableCoreWebView2BrowserVersionString(null, out IntPtr version);
                    _supported = hr >= 0 && version != IntPtr.Zero;
                    if (version != IntPtr.Zero) Marshal.FreeCoTaskMem(version);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[WindowsWebView] WebView2 is not available: " + e.Message);
                    _supported = false;
                }
            }
            return _supported.Value;
        }
    }
    static bool? _supported;

    readonly IntPtr _owner;   // the Unity window
    /// <summary>
    /// Created as a 1×1 window in the constructor and destroyed in Dispose.
    /// </summary>
    IntPtr _host;             // STATIC popup window WebView2 attaches to
    /// <summary>
    /// Both are owned references, released in Dispose. They stay zero until OnControllerCreated
    /// runs.
    /// </summary>
    IntPtr _controller, _webView;

    ComHandler _envHandler, _controllerHandler;
    readonly System.Collections.Generic.List<ComHandler> _eventHandlers = new System.Collections.Generic.List<ComHandler>();

    /// <summary>
    /// Holds "kind|arg" strings posted by the callbacks and read in PollEvent.
    /// </summary>
    readonly System.Collections.Generic.Queue<string> _events = new System.Collections.Generic.Queue<string>();

    /// <summary>
    /// Holds the address to load until a web view exists. NavigatePending clears it.
    /// </summary>
    string _pendingUrl;
    /// <summary>
    /// Given as fractions of the game picture; TargetRect scales it to pixels.
    /// </summary>
    Rect _frame;
    bool _blockPopups, _visible = true, _fullscreen;
    /// <summary>
    /// The last screen rectangle applied, so an unforced PlaceHost can skip unchanged positions.
    /// </summary>
    Native.RECT _lastHostRect;
    bool _disposed;

    public WindowsWebView()
    {
        // The owner must be known before the host is created, because the host is made as an owned
        // popup of it.
        _owner = FindUnityWindow();
        if (_owner == IntPtr.Zero)
            throw new InvalidOperationException("The Unity window was not found.");

        // It is a tool window that does not activate, so showing it should not take focus from the
        // game.
        _host = Native.CreateWindowExW(Native.WS_EX_TOOLWINDOW | Native.WS_EX_NOACTIVATE, "STATIC", "WellaLio",
            Native.WS_POPUP | Native.WS_CLIPCHILDREN, 0, 0, 1, 1, _owner, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        if (_host == IntPtr.Zero)
            throw new InvalidOperationException("Could not create the page window.");
    }

    /// <summary>
    /// If the view already exists, it navigates at once. While creation is under way, a new call
    /// only replaces the pending address, which OnControllerCreated will load.
    /// </summary>
    public void Open(string url, Rect frame, bool blockPopups)
    {
        _frame = frame;
        _blockPopups = blockPopups;
        _pendingUrl = url;
        PlaceHost(true);

        if (_webView != IntPtr.Zero) { NavigatePending(); return; }
        if (_envHandler != null) return;   // the creation is already under way

        // Its return value is ignored. The thread may already be initialized.
        Native.CoInitializeEx(IntPtr.Zero, Native.COINIT_APARTMENTTHREADED);
        // Browser profile data is kept under persistentDataPath in a WebView2 folder.
        string data = System.IO.Path.Combine(Application.persistentDataPath, "WebView2");
        _envHandler = ComHandler.Completed(OnEnvironmentCreated);
        int hr = Native.CreateCoreWebView2EnvironmentWithOptions(null, data, IntPtr.Zero, _envHandler.Pointer);
        // Drops the creator's reference. From here the handler lives as long as the references the
        // loader holds.
        _envHandler.ReleaseOwn();
        // This reports only a synchronous failure. Asynchronous failures arrive in
        // OnEnvironmentCreated.
        if (hr < 0) Unavailable($"CreateCoreWebView2Environment 0x{hr:X8}");
    }

    /// <summary>
    /// Unforced, so an unchanged rectangle makes no window call. SetVisible forces placement
    /// because visibility alone does not change the rectangle.
    /// </summary>
    public void SetFrame(Rect frame) { _frame = frame; PlaceHost(false); }

    public void SetVisible(bool visible) { _visible = visible; PlaceHost(true); }

    public void Reload()
    {
        // Does nothing until the view exists.
        if (_webView != IntPtr.Zero) Com.Call(_webView, Slot.WebView_Reload);
    }

    public void Pause(bool paused) { }

    public bool PollEvent(out InAppWebView.PageEvent pageEvent)
    {
        // Repositions the host on every poll, so it follows the Unity window while the caller
        // keeps polling.
        PlaceHost(false);
        pageEvent = default;
        if (_events.Count == 0) return false;
        string message = _events.Dequeue();
        // Splits at the first '|' only, so the argument may contain '|'. For example,
        // "finished|a|b" gives kind "finished" and argument "a|b", and "back" gives an empty
        // argument. An unknown kind maps to None but still returns true.
        int split = message.IndexOf('|');
        string kind = split < 0 ? message : message.Substring(0, split);
        string arg = split < 0 ? "" : message.Substring(split + 1);
        var k = kind switch
        {
            "finished" => InAppWebView.EventKind.Finished,
            "error" => InAppWebView.EventKind.Error,
            "back" => InAppWebView.EventKind.Back,
            "crashed" => InAppWebView.EventKind.Crashed,
            "unavailable" => InAppWebView.EventKind.Unavailable,
            _ => InAppWebView.EventKind.None,
        };
        pageEvent = new InAppWebView.PageEvent(k, arg);
        return true;
    }

    public void Dispose()
    {
        // Repeated calls do nothing. The view is stopped and the controller closed before their
        // references are released.
        if (_disposed) return;
        _disposed = true;
        if (_webView != IntPtr.Zero) { Com.Call(_webView, Slot.WebView_Stop); Com.Release(_webView); _webView = IntPtr.Zero; }
        if (_controller != IntPtr.Zero) { Com.Call(_controller, Slot.Controller_Close); Com.Release(_controller); _controller = IntPtr.Zero; }
        // Killing the handlers, together with the _disposed checks, makes any later callback a
        // no-op.
        _envHandler?.Kill();
        _controllerHandler?.Kill();
        foreach (var h in _eventHandlers) h.Kill();
        _eventHandlers.Clear();
        if (_host != IntPtr.Zero) { Native.DestroyWindow(_host); _host = IntPtr.Zero; }
    }

    void OnEnvironmentCreated(int hr, IntPtr environment)
    {
        if (_disposed) return;
        // The environment pointer is neither stored nor AddRef'd. It is used only inside this
        // callback to create a controller attached to _host.
        if (hr < 0 || environment == IntPtr.Zero) { Unavailable($"environment 0x{hr:X8}"); return; }
        _controllerHandler = ComHandler.Completed(OnControllerCreated);
        hr = Com.CallPtrPtr(environment, Slot.Environment_CreateController, _host, _controllerHandler.Pointer);
        _controllerHandler.ReleaseOwn();
        if (hr < 0) Unavailable($"CreateCoreWebView2Controller 0x{hr:X8}");
    }

    void OnControllerCreated(int hr, IntPtr controller)
    {
        if (_disposed) return;
        if (hr < 0 || controller == IntPtr.Zero) { Unavailable($"controller 0x{hr:X8}"); return; }
        // The controller arrives as a callback argument, so it is AddRef'd before being kept.
        Com.AddRef(controller);
        _controller = controller;
        // The getter's reference is kept as _webView and released in Dispose.
        Com.GetPtr(_controller, Slot.Controller_GetCoreWebView2, out _webView);

        // Turns off the status bar, developer tools, default context menus and zoom control, then
        // releases the settings object.
        if (Com.GetPtr(_webView, Slot.WebView_GetSettings, out IntPtr settings) >= 0 && settings != IntPtr.Zero)
        {
            Com.PutInt(settings, Slot.Settings_PutIsStatusBarEnabled, 0);
            Com.PutInt(settings, Slot.Settings_PutAreDevToolsEnabled, 0);
            Com.PutInt(settings, Slot.Settings_PutAreDefaultContextMenusEnabled, 0);
            Com.PutInt(settings, Slot.Settings_PutIsZoomControlEnabled, 0);
            Com.Release(settings);
        }

        // Handlers are attached before NavigatePending, so the first navigation's completion is
        // delivered.
        Subscribe(_webView, Slot.WebView_AddNavigationCompleted, OnNavigationCompleted);
        Subscribe(_webView, Slot.WebView_AddProcessFailed, (s, a) => Post("crashed"));
        Subscribe(_webView, Slot.WebView_AddNewWindowRequested, OnNewWindowRequested);
        Subscribe(_webView, Slot.WebView_AddContainsFullScreenElementChanged, OnFullScreenChanged);
        Subscribe(_controller, Slot.Controller_AddAcceleratorKeyPressed, OnAcceleratorKey);

        // Forced so the new controller receives bounds and visibility even if the host rectangle
        // is unchanged since Open.
        PlaceHost(true);
        NavigatePending();
    }

    void Subscribe(IntPtr source, int slot, Action<IntPtr, IntPtr> callback)
    {
        var handler = ComHandler.Event(callback);
        // Kept in the list so Dispose can kill it. The own reference is dropped once the source
        // has the handler.
        _eventHandlers.Add(handler);
        Com.AddHandler(source, slot, handler.Pointer);
        handler.ReleaseOwn();
    }

    void NavigatePending()
    {
        // Does nothing when no address is pending or the view does not exist yet.
        if (_pendingUrl == null || _webView == IntPtr.Zero) return;
        int hr = Com.CallString(_webView, Slot.WebView_Navigate, _pendingUrl);
        // The HRESULT is shown as eight hex digits. For example, hr = -1 posts "error|Navigate
        // 0xFFFFFFFF".
        if (hr < 0) Post($"error|Navigate 0x{hr:X8}");
        // Cleared even after a failure, so a failed address is not retried.
        _pendingUrl = null;
    }

    void OnNavigationCompleted(IntPtr sender, IntPtr args)
    {
        // A zero success flag posts an error. Otherwise the view's current source, not an argument
        // of the event, is reported.
        Com.GetInt(args, Slot.NavigationCompleted_GetIsSuccess, out int ok);
        if (ok == 0) { Post("error|navigation failed"); return; }
        Com.GetString(_webView, Slot.WebView_GetSource, out string url);
        // If the source read fails, url is null and the event reads "finished|".
        Post("finished|" + url);
    }

    void OnNewWindowRequested(IntPtr sender, IntPtr args)
    {
        // No new window is ever opened.
        Com.PutInt(args, Slot.NewWindow_PutHandled, 1);
        // When pop-ups are allowed, the address is navigated in this view. A failure here posts
        // nothing.
        if (_blockPopups) return;

        // Unless pop-ups are blocked, the requested address opens in this view.
        if (Com.GetString(args, Slot.NewWindow_GetUri, out string uri) >= 0 && !string.IsNullOrEmpty(uri))
            Com.CallString(_webView, Slot.WebView_Navigate, uri);
    }

    void OnFullScreenChanged(IntPtr sender, IntPtr args)
    {
        // The state is read from the web view rather than from the event arguments.
        Com.GetInt(_webView, Slot.WebView_GetContainsFullScreenElement, out int fs);
        _fullscreen = fs != 0;
        // Forced so the host switches between _frame and the whole client area right away.
        PlaceHost(true);   // full screen covers the whole game picture
    }

    void OnAcceleratorKey(IntPtr sender, IntPtr args)
    {
        Com.GetInt(args, Slot.AcceleratorKey_GetKeyEventKind, out int kind);
        Com.GetInt(args, Slot.AcceleratorKey_GetVirtualKey, out int key);
        // Only key event kind 0 with virtual key 0x1B is taken. In full screen it is left
        // unhandled for the page.
        if (kind != 0 || key != 0x1B || _fullscreen) return;   // Escape outside full screen means back
        Com.PutInt(args, Slot.AcceleratorKey_PutHandled, 1);
        Post("back");
    }

    void Unavailable(string reason)
    {
        Debug.LogWarning("[WindowsWebView] " + reason);
        Post("unavailable|" + reason);
    }

    /// <summary>
    /// Events posted after Dispose are dropped.
    /// </summary>
    void Post(string e) { if (!_disposed) _events.Enqueue(e); }

    Native.RECT TargetRect()
    {
        // Example: a client at (100, 50) sized 800×600 with frame (0.25, 0.5, 0.5, 0.25) gives
        // left 300, top 350, right 700, bottom 500. Y counts down from the top, and each side is
        // at least 1 pixel.
        Native.RECT client = GamePicture();
        int w = client.Right - client.Left, h = client.Bottom - client.Top;
        Rect r = _fullscreen ? new Rect(0, 0, 1, 1) : _frame;
        int x = client.Left + Mathf.RoundToInt(r.x * w);
        int y = client.Top + Mathf.RoundToInt(r.y * h);
        return new Native.RECT
        {
            Left = x,
            Top = y,
            Right = x + Mathf.Max(1, Mathf.RoundToInt(r.width * w)),
            Bottom = y + Mathf.Max(1, Mathf.RoundToInt(r.height * h)),
        };
    }

    Native.RECT GamePicture()
    {
        // The client rectangle starts at (0, 0). Converting that origin to screen coordinates
        // places the game picture on the screen without the window borders.
        Native.GetClientRect(_owner, out Native.RECT rect);
        var origin = new Native.POINT();
        Native.ClientToScreen(_owner, ref origin);
        return new Native.RECT
        {
            Left = origin.X,
            Top = origin.Y,
            Right = origin.X + rect.Right - rect.Left,
            Bottom = origin.Y + rect.Bottom - rect.Top,
        };
    }

    void PlaceHost(bool force)
    {
        if (_host == IntPtr.Zero) return;
        // Visibility is only applied when the rectangle changed or force is set.
        bool show = _visible && !Native.IsIconic(_owner);
        Native.RECT target = TargetRect();
        bool moved = force || !target.Equals(_lastHostRect);

        if (moved)
        {
            _lastHostRect = target;
            int width = target.Right - target.Left, height = target.Bottom - target.Top;
            // SWP_NOZORDER keeps the host's stacking order, and the same call shows or hides it.
            Native.SetWindowPos(_host, IntPtr.Zero, target.Left, target.Top, width, height,
                Native.SWP_NOZORDER | Native.SWP_NOACTIVATE | (show ? Native.SWP_SHOWWINDOW : Native.SWP_HIDEWINDOW));
            if (_controller != IntPtr.Zero)
            {
                // The renderer lives in its own window: controller bounds are relative to it.
                var rect = new Native.RECT { Left = 0, Top = 0, Right = width, Bottom = height };
                Com.PutRect(_controller, Slot.Controller_PutBounds, ref rect);
                // The controller's visibility mirrors the host's.
                Com.PutInt(_controller, Slot.Controller_PutIsVisible, show ? 1 : 0);
            }
        }
    }

    // --- Unity window lookup ----------------------------------------

    /// <summary>The visible Unity window owned by this thread; falls back to
    /// the active window.</summary>
    static readonly StringBuilder ClassName = new StringBuilder(64);
    /// <summary>
    /// A static delegate in a static field stays alive during enumeration and fits the static
    /// callback that MonoPInvokeCallback marks for AOT builds.
    /// </summary>
    private static readonly Native.EnumWindowsProc MatchUnityWindow = MatchUnityWindowImpl;

    static IntPtr FindUnityWindow()
    {
        // The callback is static and lParam is unused, so the result comes back through
        // _foundWindow, which is reset before each search.
        _foundWindow = IntPtr.Zero;
        Native.EnumThreadWindows(Native.GetCurrentThreadId(), MatchUnityWindow, IntPtr.Zero);
        // With no visible Unity-class window, it falls back to the active window. The constructor
        // throws if that is also zero.
        return _foundWindow == IntPtr.Zero ? Native.GetActiveWindow() : _foundWindow;
    }

    /// <summary>The window found by the enumeration callback.</summary>
    static IntPtr _foundWindow;

    [MonoPInvokeCallback(typeof(Native.EnumWindowsProc))]
    static bool MatchUnityWindowImpl(IntPtr hwnd, IntPtr _)
    {
        if (!Native.IsWindowVisible(hwnd)) return true;
        // The shared buffer is cleared for each window, and at most its capacity of characters is
        // read.
        ClassName.Clear();
        Native.GetClassNameW(hwnd, ClassName, ClassName.Capacity);
        string name = ClassName.ToString();
        if (name != "UnityWndClass" && name != "UnityContainerWndClass") return true;   // another one: keep looking
        _foundWindow = hwnd;
        return false;   // the first one is enough: stop enumerating
    }
}
