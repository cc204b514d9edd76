/*
 * Maps the game's current language to German or English and returns mod text for a key from the
 * matching table. The first read of Current, or a call to Initialize, reads the game's setting
 * once and subscribes to its language-change event. After that, each game change or Refresh reads
 * the setting again and raises LanguageChanged only when the German/English result changed. T
 * looks a key up in the active table, then in English, and finally returns the key itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PeakCasino.Localization
{
    /// <summary>
    /// Mod text in the game's own language setting: German when the game
    /// runs in German, English otherwise. Keys missing from the German table
    /// fall back to English.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Raised only when the mapped German/English value changes, never for a game switch
        /// between two languages that both map to English.
        /// </summary>
        public static event Action LanguageChanged;

        private static readonly Dictionary<string, string> English = StringsEn.Build();
        private static readonly Dictionary<string, string> German = StringsDe.Build();

        private static ModLanguage _current = ModLanguage.English;
        /// <summary>
        /// Set before the subscription attempt, so a failed subscription is not retried and the
        /// ReadGameLanguage call inside EnsureHooked cannot recurse.
        /// </summary>
        private static bool _hooked;

        public static ModLanguage Current
        {
            get { EnsureHooked(); return _current; }
        }

        private static void EnsureHooked()
        {
            if (_hooked) return;
            _hooked = true;
            ReadGameLanguage();
            try { LocalizedText.OnLangugageChanged += OnGameLanguageChanged; }
            catch (Exception ex) { CasinoLog.Warning("[Loc] Sprachwechsel-Ereignis nicht erreichbar: " + ex.Message); }
        }

        internal static void Initialize()
        {
            EnsureHooked();
            CasinoLog.Info($"[Loc] Sprache: {_current}");
        }

        /// <summary>
        /// Re-reads the game's language and raises LanguageChanged when it
        /// differs from the current one.
        /// </summary>
        internal static void Refresh() => OnGameLanguageChanged();

        private static void OnGameLanguageChanged()
        {
            // Hooks on first use if the game event fires or Refresh is called before anything has
            // read Current.
            EnsureHooked();
            var before = _current;
            ReadGameLanguage();
            if (before == _current) return;
            CasinoLog.Info($"[Loc] Sprache gewechselt: {before} -> {_current}");
            // Exceptions from listeners are logged here so that one broken listener does not
            // propagate into the game's language event.
            try { LanguageChanged?.Invoke(); }
            catch (Exception ex) { CasinoLog.Error($"[Loc] Fehler beim Sprachwechsel: {ex}"); }
        }

        private static void ReadGameLanguage()
        {
            LocalizedText.Language lang;
            // If the game's value cannot be read, the mod falls back to English.
            try { lang = LocalizedText.CURRENT_LANGUAGE; }
            catch { lang = LocalizedText.Language.English; }
            // Every language other than German maps to English.
            _current = lang == LocalizedText.Language.German ? ModLanguage.German : ModLanguage.English;
        }

        public static string T(string key)
        {
            if (key == null) return string.Empty;
            // Reading Current here also triggers the lazy hook on the first lookup.
            if ((Current == ModLanguage.German ? German : English).TryGetValue(key, out var text))
                return text;
            if (English.TryGetValue(key, out text)) return text;
            CasinoLog.Warning("[Loc] Unbekannter Schluessel '" + key + "'");
            // Returning the key keeps a missing entry visible on screen instead of showing an
            // empty label.
            return key;
        }

        public static string T(string key, params object[] args)
        {
            var text = T(key);
            // The invariant culture keeps number formatting the same in both languages, for
            // example 1.5 rather than 1,5.
            try { return string.Format(CultureInfo.InvariantCulture, text, args); }
            catch (FormatException)
            {
                CasinoLog.Warning("[Loc] Platzhalter passen nicht zu '" + key + "': " + text);
                // When the placeholders do not match the arguments, the unformatted text is
                // returned instead of throwing.
                return text;
            }
        }
    }
}
