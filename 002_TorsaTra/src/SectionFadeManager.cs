using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Single entry point for fading out and in the active chapter's diorama scene. Owns all
/// chapter fade tween state so callers can trigger a fade without holding a tween reference.
/// </summary>
public class SectionFadeManager : MonoBehaviour
{
    [SerializeField] private float m_DefaultFadeOut = 0.4f;
    [SerializeField] private float m_DefaultFadeIn = 0.5f;

    private float _currentAlpha;
    private Tween _tween;
    private readonly List<LineRenderer> _lineRenderers = new();
    private readonly List<(Color start, Color end)> _lineOriginalColors = new();

    /// <summary>The currently active fade manager instance (set when this component enables).</summary>
    public static SectionFadeManager Active { get; private set; }

    /// <summary>
    /// The most recently enabled instance becomes Active; disabling an older one leaves it in
    /// place.
    /// </summary>
    private void OnEnable() => Active = this;

    private void OnDisable()
    {
        if (Active == this)
        {
            Active = null;
        }
    }

    private void OnDestroy()
    {
        _tween?.Kill();
        // Switches the overlay off and puts line colours back so no white-out or faded lines
        // outlive this manager.
        SetAll(false, 0f);
        RestoreLineRenderers();
    }

    /// <summary>Fades out the given transforms via the overlay fade system (no-op callback if not set up).</summary>
    public static void SafeFadeOut(List<Transform> transforms, float duration, Action onComplete = null)
    {
        if (Active != null)
        {
            Active.FadeOut(transforms, duration, onComplete);
        }
        else
        {
            // Without a manager the callback still runs at once, so sequences waiting on it keep
            // going.
            onComplete?.Invoke();
        }
    }

    /// <summary>Fades in the given transforms via the overlay fade system (no-op callback if not set up).</summary>
    public static void SafeFadeIn(List<Transform> transforms, float duration, Action onComplete = null)
    {
        if (Active != null)
        {
            Active.FadeIn(transforms, duration, onComplete);
        }
        else
        {
            onComplete?.Invoke();
        }
    }

    /// <summary>Fades the whole overlay out without target switching (no-op callback if not set up).</summary>
    public static void SafeFadeOut(float duration = -1f, Action onComplete = null)
    {
        if (Active != null)
        {
            Active.FadeOut(duration, onComplete);
        }
        else
        {
            onComplete?.Invoke();
        }
    }

    /// <summary>Fades the whole overlay back in without target switching (no-op callback if not set up).</summary>
    public static void SafeFadeIn(float duration = -1f, Action onComplete = null)
    {
        if (Active != null)
        {
            Active.FadeIn(duration, onComplete);
        }
        else
        {
            onComplete?.Invoke();
        }
    }

    /// <summary>Fades out: overlay goes to full whiteout while the given targets' line renderers fade with it.</summary>
    public void FadeOut(List<Transform> transforms, float duration = -1f, Action onComplete = null)
    {
        SetupLineRenderers(transforms);
        BeginFade(1f, duration < 0f ? m_DefaultFadeOut : duration, onComplete);
    }

    /// <summary>Fades in with a fresh target set — clears previous targets and re-applies line renderer fading.</summary>
    public void FadeIn(List<Transform> transforms, float duration = -1f, Action onComplete = null)
    {
        // Already clear: the overlay is left alone and the callback runs at once, and the new
        // targets are not taken up.
        if (_currentAlpha < 0.01f && (_tween == null || !_tween.IsActive()))
        {
            onComplete?.Invoke();
            return;
        }

        // Targets are swapped before the tween starts, so the new lines begin at the current
        // overlay alpha rather than full colour.
        SetupLineRenderers(transforms);
        BeginFade(0f, duration < 0f ? m_DefaultFadeIn : duration, onComplete);
    }

    public void FadeOut(float duration = -1f, Action onComplete = null)
    {
        BeginFade(1f, duration < 0f ? m_DefaultFadeOut : duration, onComplete);
    }

    /// <summary>Fades in: overlay goes from current alpha back to 0; overlay deactivated when done.</summary>
    public void FadeIn(float duration = -1f, Action onComplete = null)
    {
        if (_currentAlpha < 0.01f && (_tween == null || !_tween.IsActive()))
        {
            onComplete?.Invoke();
            return;
        }

        BeginFade(0f, duration < 0f ? m_DefaultFadeIn : duration, onComplete);
    }

    private void SetupLineRenderers(List<Transform> transforms)
    {
        // Earlier targets get their colours back before the new set is recorded, so no line stays
        // faded.
        RestoreLineRenderers();

        foreach (Transform target in transforms)
        {
            if (target == null) continue;
            
            LineRenderer[] renderers = target.GetComponentsInChildren<LineRenderer>(true);
            foreach (LineRenderer lr in renderers)
            {
                _lineRenderers.Add(lr);
                // Colours are recorded as they are now; a line still faded from elsewhere keeps
                // that fade as its "original".
                _lineOriginalColors.Add((lr.startColor, lr.endColor));
            }
        }

        // New lines match the current overlay level straight away instead of flashing in at full
        // colour.
        ApplyLineAlpha(_currentAlpha);
    }

    private void ApplyLineAlpha(float overlayAlpha)
    {
        // Line alpha is the inverse of overlay alpha. Example: overlay 0.75 with original line
        // alpha 0.8 gives 0.8 × 0.25 = 0.2.
        float inv = 1f - overlayAlpha;
        for (int i = 0; i < _lineRenderers.Count; i++)
        {
            if (_lineRenderers[i] == null) continue;
            Color start = _lineOriginalColors[i].start;
            start.a *= inv;
            Color end = _lineOriginalColors[i].end;
            end.a *= inv;
            _lineRenderers[i].startColor = start;
            _lineRenderers[i].endColor = end;
        }
    }

    private void RestoreLineRenderers()
    {
        for (int i = 0; i < _lineRenderers.Count; i++)
        {
            if (_lineRenderers[i] == null) continue;
            _lineRenderers[i].startColor = _lineOriginalColors[i].start;
            _lineRenderers[i].endColor = _lineOriginalColors[i].end;
        }

        _lineRenderers.Clear();
        _lineOriginalColors.Clear();
    }

    private void SetAll(bool isActive, float alpha)
    {
        var all = SectionOverlayFadeFeature.AllInstances;
        // Walks backward so destroyed instances can be removed from the shared list without
        // skipping entries.
        for (int i = all.Count - 1; i >= 0; i--)
        {
            if (all[i] == null) { all.RemoveAt(i); continue; }
            all[i].IsActive = isActive;
            all[i].Alpha = alpha;
        }
    }

    /// <summary>Tweens the overlay alpha and applies it to all feature instances and tracked line renderers.</summary>
    private void BeginFade(float to, float duration, Action onComplete)
    {
        // Without an overlay nothing can fade, so the callback runs at once instead of leaving the
        // caller waiting.
        if (SectionOverlayFadeFeature.AllInstances.Count == 0)
        {
            Debug.LogWarning("[SectionFadeManager] No SectionOverlayFadeFeature found. " +
                             "Add SectionOverlayCameraRig to the main camera and assign the overlay renderer.");
            onComplete?.Invoke();
            return;
        }

        // Killing the old tween drops its OnComplete, so a callback given to an interrupted fade
        // never runs.
        _tween?.Kill();
        // The overlay is turned on at the current alpha before tweening, so a fade-in can restart
        // from mid-fade.
        SetAll(true, _currentAlpha);
        _tween = DOTween.To(() => _currentAlpha, v =>
        {
            _currentAlpha = v;
            SetAll(true, v);
            ApplyLineAlpha(v);
        }, to, duration)
            .SetEase(Ease.InOutSine)
            .OnComplete(() =>
            {
                // Only a finished fade to zero turns the overlay off and restores lines; a fade
                // out keeps them white-faded.
                if (Mathf.Approximately(to, 0f))
                {
                    SetAll(false, 0f);
                    RestoreLineRenderers();
                }

                onComplete?.Invoke();
            });
    }
}
