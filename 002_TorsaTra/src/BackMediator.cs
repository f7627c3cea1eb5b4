using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The single place that decides what a back request does right now.
///
/// Screens, popups and panels register themselves as an
/// <see cref="IBackContext"/> with a priority (<see cref="Scene"/>,
/// <see cref="Overlay"/> or <see cref="Modal"/>). A back request asks the
/// topmost registered context to consume it; when nothing consumes it, the
/// default <see cref="Exit"/> action runs.
///
/// One request is handled at most once per frame, so several inputs that
/// publish the same press in one frame route it only once.
///
/// A request that would exit is ignored while the engine is already on its
/// way to the menu, and the guard clears when the next scene loads.
/// </summary>
public static class BackMediator
{
    /// <summary>
    /// Priority bands, spaced apart so further levels can fit between them.
    /// </summary>
    public const int Scene = 100;
    public const int Overlay = 200;
    public const int Modal = 300;

    /// <summary>
    /// The default action for a back that nothing consumed. Returns false for
    /// a request that should be ignored (no menu recorded when the scene was
    /// opened directly).
    /// </summary>
    public static Func<bool> Exit = ExitToMenu;

    static readonly List<IBackContext> Contexts = new List<IBackContext>();
    /// <summary>
    /// Dispatch walks a copy, because a context's back handler may register or unregister contexts
    /// while the walk runs.
    /// </summary>
    static readonly List<IBackContext> Snapshot = new List<IBackContext>();
    static bool _leaving;
    static int _lastFrame = -1;
    static int _handledFrame = -1;

    /// <summary>
    /// Runs before the first scene so the statics start clean even when domain reload is disabled
    /// in the editor.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
        Contexts.Clear();
        _lastFrame = -1;
        _handledFrame = -1;
        _leaving = false;
        Exit = ExitToMenu;
        // Removing first keeps repeated resets from adding the handler twice.
        SceneManager.sceneLoaded -= HandleSceneLoaded;
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    static void HandleSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
    {
        _leaving = false;
    }

    /// <summary>
    /// Registers a context. Higher priority sits closer to the top, and a
    /// context registered later with an equal priority sits above the older
    /// one (a popup opened on top of another popup of the same level).
    /// </summary>
    public static void Register(IBackContext context)
    {
        if (context == null || Contexts.Contains(context))
            return;

        int index = 0;
        // Stops at the first entry with a priority not above the new one, so an equal priority
        // goes in front of older entries.
        while (index < Contexts.Count && Contexts[index].BackPriority > context.BackPriority)
            index++;
        Contexts.Insert(index, context);
    }

    public static void Unregister(IBackContext context)
    {
        Contexts.Remove(context);
    }

    /// <summary>
    /// Offers a back request to the registered contexts, without the default
    /// exit. Once a request was handled in a frame, later calls in the same
    /// frame return true without doing anything.
    /// </summary>
    public static bool TryHandle()
    {
        // A request already handled this frame reports success so other back inputs in the same
        // frame do nothing.
        if (_handledFrame == Time.frameCount)
            return true;
        if (!Dispatch())
            return false;
        // The frame is marked only when a context consumed the request.
        _handledFrame = Time.frameCount;
        return true;
    }

    /// <summary>
    /// Handles one back request: topmost consuming context first, then the
    /// default exit. Returns whether the request was handled. Ignored while
    /// leaving for the menu, and answered at most once per frame while playing.
    /// </summary>
    public static bool Request()
    {
        if (_leaving)
            return false;

        if (Application.isPlaying)
        {
            // Outside play mode frameCount does not advance, so the once-per-frame guard is
            // skipped there.
            if (_lastFrame == Time.frameCount || _handledFrame == Time.frameCount)
                return false;
            _lastFrame = Time.frameCount;
        }

        // The default exit runs only when no context consumed the request.
        bool handled = Dispatch() || Exit();
        if (handled && Application.isPlaying)
            _handledFrame = Time.frameCount;
        return handled;
    }

    static bool Dispatch()
    {
        Snapshot.Clear();
        Snapshot.AddRange(Contexts);

        for (int i = 0; i < Snapshot.Count; i++)
        {
            IBackContext context = Snapshot[i];

            // Contexts are plain MonoBehaviours that may be destroyed without
            // unregistering; such a stale entry is dropped, not offered.
            if (context is UnityEngine.Object dead && dead == null)
            {
                Contexts.Remove(context);
                continue;
            }

            // Still registered now; an earlier consumer in this frame may
            // have closed it.
            if (Contexts.Contains(context) && context.TryBack())
                return true;
        }

        return false;
    }

    static bool ExitToMenu()
    {
        if (string.IsNullOrEmpty(MyBack.menuScene))
        {
            Debug.LogWarning("[BackMediator] No menu scene recorded (scene opened directly, not through a menu): nothing to go back to.");
            return false;
        }

        // Set before loading so a second request during the load cannot start another exit.
        _leaving = true;
        SceneManager.LoadScene(MyBack.menuScene);
        return true;
    }
}
