/*
 * Resolves localized text by key from a list of registered sources. It tries the current language
 * first, then the fallback language, then the caller's default string. Found text goes through the
 * renderer registered for its language, or through MultiLangText.Process when that language has
 * none. Changing the language, or adding or removing a source, raises OnTextChanged so listeners
 * can resolve their text again. Registering a renderer raises nothing.
 */
using System;
using System.Collections.Generic;
using Utilities.TextRenderSystem;

public static class Loc
{
    public const string English = "en";
    public const string Bangla = "bn";
    public const string SourceLanguage = Bangla;

    private static readonly List<ILocalizationSource> _sources = new List<ILocalizationSource>();
    private static readonly Dictionary<string, Func<string, string>> _renderers = new Dictionary<string, Func<string, string>>();

    public static string CurrentLanguage { get; private set; } = Bangla;
    public static string FallbackLanguage { get; set; } = English;

    public static event Action OnTextChanged;

    public static void SetLanguage(string language)
    {
        // Passing an empty language, or the language already set, changes nothing and fires no
        // event.
        if (string.IsNullOrEmpty(language) || language == CurrentLanguage)
            return;

        CurrentLanguage = language;
        OnTextChanged?.Invoke();
    }

    public static string Resolve(string key, string fallback)
    {
        if (string.IsNullOrEmpty(key))
            return fallback;

        string text;
        if (TryLookup(key, CurrentLanguage, out text))
            return Render(CurrentLanguage, text);

        // The fallback lookup is skipped when the current language is the source language or is
        // already the fallback. For example, with Bangla current and English as fallback, a
        // missing key returns the caller's fallback string rather than English text.
        if (CurrentLanguage != SourceLanguage && CurrentLanguage != FallbackLanguage && TryLookup(key, FallbackLanguage, out text))
            return Render(FallbackLanguage, text);

        return fallback;
    }

    public static void RegisterSource(ILocalizationSource source)
    {
        if (source == null || _sources.Contains(source))
            return;

        _sources.Add(source);
        OnTextChanged?.Invoke();
    }

    public static void UnregisterSource(ILocalizationSource source)
    {
        if (_sources.Remove(source))
            OnTextChanged?.Invoke();
    }

    /// <summary>
    /// A null renderer removes the language's entry, so Render goes back to MultiLangText.Process;
    /// a new registration replaces the earlier one.
    /// </summary>
    public static void RegisterRenderer(string language, Func<string, string> renderer)
    {
        if (string.IsNullOrEmpty(language))
            return;

        if (renderer == null)
        {
            _renderers.Remove(language);
            return;
        }

        _renderers[language] = renderer;
    }

    private static string Render(string language, string text)
    {
        Func<string, string> renderer;
        if (!_renderers.TryGetValue(language, out renderer))
            return MultiLangText.Process(text);

        return renderer(text);
    }

    /// <summary>
    /// Sources are searched in registration order and the first non-empty hit wins; an empty string
    /// from a source counts as a miss.
    /// </summary>
    private static bool TryLookup(string key, string language, out string text)
    {
        foreach (ILocalizationSource source in _sources)
        {
            if (source != null && source.TryGet(key, language, out text) && !string.IsNullOrEmpty(text))
                return true;
        }

        text = null;
        return false;
    }
}
