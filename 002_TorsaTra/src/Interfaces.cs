/*
 * Declares interfaces that let callers depend on contracts rather than concrete classes across UI,
 * documents, a web view and physics values. Several follow a poll or try pattern, returning a bool
 * and passing results through out parameters. The web view and PDF interfaces extend IDisposable,
 * so whoever holds one is expected to call Dispose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IBackContext
{
    int BackPriority { get; }
    bool TryBack();
}

public interface IDimension
{
    Vector3 GetHeadPosition(Vector3 headPosition);
    Vector3 GetNadirPosition(Vector3 nadirPosition);
}

public interface IDirectionProvider
{
    Vector3 GetDirection();
}

public interface IFormatter
{
    string Format(float value);
    /// <summary>
    /// The nullable scientific flag allows a third state, null, beside true and false, and this
    /// overload also takes an explicit precision; the one-argument overload takes neither.
    /// </summary>
    string Format(float value, bool? scientific, int precision);
}

public interface IInAppWebView : IDisposable
{
    void Open(string url, Rect frame, bool blockPopups);
    void SetFrame(Rect frame);
    void SetVisible(bool visible);
    void Reload();
    void Pause(bool paused);
    /// <summary>
    /// The out parameter's type, PageEvent, is nested in the concrete InAppWebView class, so this
    /// interface depends on that class.
    /// </summary>
    bool PollEvent(out InAppWebView.PageEvent pageEvent);
}

public interface ILocalizationSource
{
    bool TryGet(string key, string language, out string text);
}

public interface IMagneticFieldSource
{
    Vector3 GetFieldAt(Vector3 position);
}

public interface IMomentOfInertia
{
    float GetMomentOfInertia();
    float GetRadiusOfGyration();
    void SetM(float m);
    event Action<float, float> OnRValueChange;
    void SetI(float moi);
    void SetROG(float rog);
}

public interface IPdfDocument : IDisposable
{
    bool IsOpenFinished { get; }
    string OpenError { get; }
    int PageCount { get; }
    void PollOpen();
    Vector2 GetPageSize(int index);
    /// <summary>
    /// RequestPage returns an int ticket; IsDone, TakeTexture and Cancel each take such a ticket,
    /// so a render is tracked by that number rather than by page index.
    /// </summary>
    int RequestPage(int pageIndex, int pixelWidth);
    bool IsDone(int ticket);
    Texture2D TakeTexture(int ticket, out string error);
    void Cancel(int ticket);
}

public interface IPoolable
{
    void SetPool(GenericGameObjectPool pool);
}

public interface ISubSectionButtonSource
{
    event Action<List<Transform>> OnButtonsShown;
    event Action<List<Transform>> OnButtonsHidden;
}

public interface ITimelineSource
{
    bool IsValid { get; }
    float Duration { get; }
    float CurrentTime { get; }
    bool IsPlaying { get; }
    void Play();
    void Pause();
    void Scrub(float time);
    event Action StateChanged;
}

public interface IUIElement
{
    void Initialize(UIRequestItem request);
    float GetValue();
    void SetValue(float value);
    void Bind(Action<float> callback);
    void SetActive(bool active);
}

public interface IWorkByVariableForce
{
    float Function(float x);
}
