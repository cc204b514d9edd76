/*
 * Maps the game's active language onto one of two mod string tables and hands out translated text.
 * The first read of Current runs EnsureHooked, which reads the game language once and subscribes
 * to the game's language-change event. When that event fires, or Refresh is called, the language
 * is read again. LanguageChanged is raised only if the mapped language actually changed, so
 * existing tables can relabel. T looks a key up in the active table, falls back to the English
 * table and then to the key itself. Its params overload fills placeholders with invariant-culture
 * formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PeakCasino.Games.Roulette.Localization
{
    /// <summary>
    /// Zentraler Übersetzer des Mods. Wählt die Sprache anhand der aktiven Spielsprache.
    /// </summary>
    internal static class Loc
    {
        /// <summary>
        /// Both tables are built once, during static initialisation. English doubles as the
        /// fallback table for keys that are missing in German.
        /// </summary>
        private static readonly Dictionary<string, string> English = StringsEn.Build();
        private static readonly Dictionary<string, string> German = StringsDe.Build();

        /// <summary>
        /// Stays English until ReadGameLanguage runs on first access.
        /// </summary>
        private static ModLanguage _current = ModLanguage.English;
        /// <summary>
        /// Set before subscribing, so the hook is tried only once per process. If the subscription
        /// throws, it is logged and never retried, and later language changes then only apply
        /// through Refresh.
        /// </summary>
        private static bool _hooked;

        /// <summary>Ausgelöst nach einem Sprachwechsel, damit bestehende Tische neu labeln können.</summary>
        public static event Action LanguageChanged;

        public static ModLanguage Current
        {
            get
            {
                // Lazy hook: whichever caller touches Current first also triggers the initial read
                // of the game language.
                EnsureHooked();
                return _current;
            }
        }

        /// <summary>
        /// Einmalige Registrierung am Spiel-Sprachwechsel. Wird beim ersten Zugriff aufgerufen.
        /// </summary>
        private static void EnsureHooked()
        {
            if (_hooked) return;
            // Set first, so any later path through EnsureHooked, including OnGameLanguageChanged,
            // returns at once instead of subscribing a second time.
            _hooked = true;
            ReadGameLanguage();
            try
            {
                LocalizedText.OnLangugageChanged += OnGameLanguageChanged;
            }
            catch (Exception ex)
            {
                CasinoLog.Warning($"[Roulette/Loc] Sprachwechsel-Ereignis nicht erreichbar: {ex.Message}");
            }
        }

        /// <summary>Initialisierung beim Mod-Start; registriert die Sprache und meldet sie.</summary>
        internal static void Initialize()
        {
            EnsureHooked();
            CasinoLog.Info($"[Roulette/Loc] Sprache: {_current}");
        }

        /// <summary>Erzwingt ein Neu-Einlesen der Spielsprache.</summary>
        internal static void Refresh() => OnGameLanguageChanged();

        private static void OnGameLanguageChanged()
        {
            // If Refresh is the very first call, EnsureHooked has already read the language, so
            // old equals the new value and no event is raised.
            EnsureHooked();
            ModLanguage old = _current;
            ReadGameLanguage();
            // Every game language other than German maps to English, so switching between two
            // non-German languages raises nothing.
            if (old == _current) return;
            CasinoLog.Info($"[Roulette/Loc] Sprache gewechselt: {old} -> {_current}");
            try
            {
                // A throwing subscriber is logged rather than passed into the game's event.
                // Handlers after it in the multicast list are not called for this change.
                LanguageChanged?.Invoke();
            }
            catch (Exception ex)
            {
                CasinoLog.Error($"[Roulette/Loc] Fehler beim Sprachwechsel: {ex}");
            }
        }

        private static void ReadGameLanguage()
        {
            LocalizedText.Language gameLang;
            // If the game's language can't be read, English is assumed.
            try { gameLang = LocalizedText.CURRENT_LANGUAGE; }
            catch { gameLang = LocalizedText.Language.English; }
            _current = gameLang == LocalizedText.Language.German ? ModLanguage.German : ModLanguage.English;
        }

        /// <summary>Liefert die Übersetzung zum Schlüssel, Fallback Englisch, sonst der Schlüssel.</summary>
        public static string T(string key)
        {
            // A null key returns an empty string without a warning.
            if (key == null) return string.Empty;
            Dictionary<string, string> table = Current == ModLanguage.German ? German : English;
            if (table.TryGetValue(key, out string text)) return text;
            if (English.TryGetValue(key, out string fallback)) return fallback;
            // Logged on every lookup, and the raw key is shown in place of the text.
            CasinoLog.Warning($"[Roulette/Loc] Unbekannter Schluessel '{key}'");
            return key;
        }

        public static string T(string key, params object[] args)
        {
            string template = T(key);
            try
            {
                // Invariant culture keeps number formatting independent of the system locale.
                // Example: T("toast.poor", 50) in English gives "Not enough chips (50 needed)".
                return string.Format(CultureInfo.InvariantCulture, template, args);
            }
            catch (FormatException)
            {
                // Thrown when an index exceeds args, e.g. "interact.bet.more" (which needs {0} to
                // {2}) called with two values. The raw template, braces included, is returned.
                CasinoLog.Warning($"[Roulette/Loc] Platzhalter passen nicht zu '{key}': {template}");
                return template;
            }
        }
    }
}
