using System;
using System.Collections.Generic;
using System.Globalization;

namespace PeakCasino.Games.Blackjack.Localization
{
    /// <summary>
    /// Folgt dem Sprachwechsel des Spiels und gibt Text in der aktuellen Sprache zurueck.
    /// Fremder Schluessel ergibt den Schluessel selbst; fehlt er in der gewaehlten Sprache,
    /// wird die englische Liste genutzt.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Both tables are built once, when this type is first used.
        /// </summary>
        private static readonly Dictionary<string, string> English = StringsEn.Build();
        private static readonly Dictionary<string, string> German = StringsDe.Build();

        /// <summary>
        /// English is used until the game's language has been read.
        /// </summary>
        private static ModLanguage _current = ModLanguage.English;
        private static bool _hooked;

        /// <summary>Sprache, die als naechstes nachgeschlagen wird.</summary>
        public static ModLanguage Current
        {
            get
            {
                EnsureHooked();
                return _current;
            }
        }

        /// <summary>Wird nach jedem tatsaechlichen Sprachwechsel ausgeloest.</summary>
        public static event Action LanguageChanged;

        /// <summary>
        /// Hakt sich einmalig in den Sprachwechsel des Spiels ein und liest die aktuelle Sprache.
        /// </summary>
        private static void EnsureHooked()
        {
            if (_hooked)
            {
                return;
            }
            // This is set before anything else, which stops the call from OnGameLanguageChanged
            // from recursing. A failed subscription is logged and never retried.
            _hooked = true;
            ReadGameLanguage();
            try
            {
                LocalizedText.OnLangugageChanged += OnGameLanguageChanged;
            }
            catch (Exception e)
            {
                CasinoLog.Warning($"[Blackjack/Loc] Sprachwechsel-Ereignis nicht erreichbar: {e.Message}");
            }
        }

        /// <summary>
        /// Liest die Sprache beim Laden ein und protokolliert sie.
        /// </summary>
        internal static void Initialize()
        {
            EnsureHooked();
            CasinoLog.Info($"[Blackjack/Loc] Sprache: {_current}");
        }

        /// <summary>Von Hand nachgezogen, fuer den seltenen Fall ohne Ereignis.</summary>
        internal static void Refresh()
        {
            OnGameLanguageChanged();
        }

        private static void OnGameLanguageChanged()
        {
            EnsureHooked();
            var previous = _current;
            ReadGameLanguage();
            if (previous == _current)
            {
                return;
            }
            CasinoLog.Info($"[Blackjack/Loc] Sprache gewechselt: {previous} -> {_current}");
            try
            {
                // If a subscriber throws, the remaining subscribers are skipped. The error is
                // logged here and does not reach the game.
                LanguageChanged?.Invoke();
            }
            catch (Exception e)
            {
                CasinoLog.Error($"[Blackjack/Loc] Fehler beim Sprachwechsel: {e}");
            }
        }

        /// <summary>
        /// Deutsch, wenn das Spiel auf Deutsch steht, sonst Englisch.
        /// </summary>
        private static void ReadGameLanguage()
        {
            try
            {
                // Any game language other than German, or a failed read, gives English.
                _current = LocalizedText.CURRENT_LANGUAGE == LocalizedText.Language.German
                    ? ModLanguage.German
                    : ModLanguage.English;
            }
            catch
            {
                _current = ModLanguage.English;
            }
        }

        /// <summary>
        /// Der Text zum Schluessel der aktuellen Sprache, sonst der englische Text, sonst der
        /// Schluessel selbst.
        /// </summary>
        public static string T(string key)
        {
            if (key == null)
            {
                // A null key returns an empty string and logs no warning.
                return string.Empty;
            }
            if ((Current == ModLanguage.German ? German : English).TryGetValue(key, out var text))
            {
                return text;
            }
            if (English.TryGetValue(key, out text))
            {
                return text;
            }
            // An unknown key is logged on every call and shown as-is.
            CasinoLog.Warning($"[Blackjack/Loc] Unbekannter Schluessel '{key}'");
            return key;
        }

        public static string T(string key, params object[] args)
        {
            var template = T(key);
            try
            {
                // Invariant culture keeps numbers the same in both languages. For example, 1234.5
                // stays "1234.5" and does not become "1234,5". Extra arguments are ignored.
                return string.Format(CultureInfo.InvariantCulture, template, args);
            }
            catch (FormatException)
            {
                // Zu wenige Argumente fuer die Platzhalter: dann die Vorlage selbst.
                CasinoLog.Warning($"[Blackjack/Loc] Platzhalter passen nicht zu '{key}': {template}");
                return template;
            }
        }
    }
}
