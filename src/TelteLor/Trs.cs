/*
 * Caches translations by key and asks the helper only the first time a key is read. Clearing on a
 * locale change makes the next read fetch the new language. Setup must run before Get, or
 * _getHelper is still null.
 */
using System;
using System.Collections.Generic;
using StardewModdingAPI;
using StardewModdingAPI.Events;

namespace TelteLor;

/// <summary>
/// Translated texts, kept once read until the game's locale changes.
/// </summary>
internal static class Trs
{
    private static Func<ITranslationHelper> _getHelper;
    private static readonly Dictionary<string, string> _texts = new();

    public static void Setup(Func<ITranslationHelper> getHelper)
    {
        _getHelper = getHelper;
        _texts.Clear();
    }

    public static string Get(string key)
    {
        if (!_texts.TryGetValue(key, out var text))
        {
            text = _getHelper().Get(key).ToString();
            _texts[key] = text;
        }
        return text;
    }

    public static void OnLocalChange(object sender, LocaleChangedEventArgs e)
    {
        _texts.Clear();
    }
}
