/*
 * Resolves slot-machine display strings by key from a German or an English table, following the
 * game's current language. The hook into the game's language-change event is set up lazily on
 * first use of Current, Initialize or Refresh. Any game language other than German maps to
 * English. When a re-read finds a different language, LanguageChanged is raised so listeners can
 * redraw. T looks a key up in the active table, then in English, then returns the key itself; the
 * overload with arguments fills placeholders using invariant-culture formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PeakCasino.Games.Slots.Localization
{
    /// <summary>Slot-Maschinen-Sprache: nur Anzeigetexte, keine Position tragend.</summary>
    public static class Loc
    {
        /// <summary>
        /// Both tables are built once when the class is first touched, before any hook runs.
        /// </summary>
        static readonly Dictionary<string, string> English = StringsEn.Build();
        static readonly Dictionary<string, string> German = StringsDe.Build();

        static ModLanguage _current = ModLanguage.English;
        static bool _hooked;

        /// <summary>
        /// Raised only when a re-read yields a different language, not on every game event.
        /// </summary>
        public static event Action LanguageChanged;

        public static ModLanguage Current
        {
            get { EnsureHooked(); return _current; }
        }

        // Kontrollierter Initialisierungspunkt statt Static Constructor, idempotent geschuetzt durch _hooked.
        static void EnsureHooked()
        {
            if (_hooked) return;
            // The flag is set before reading and subscribing, so a failed subscription is logged
            // once and is not retried on later calls.
            _hooked = true;
            ReadGameLanguage();
            try
            {
                // If the event cannot be reached, the language read once above stays in use, and
                // Refresh becomes the only way to update it.
                LocalizedText.OnLangugageChanged += OnGameLanguageChanged;
            }
            catch (Exception e)
            {
                CasinoLog.Warning($"[Slots.Loc] Sprachwechsel-Ereignis nicht erreichbar: {e.Message}");
            }
        }

        /// <summary>Display texts are not position-critical. A change simply fires <see cref="LanguageChanged"/>.</summary>
        internal static void Initialize()
        {
            EnsureHooked();
            CasinoLog.Info($"[Slots.Loc] Sprache: {_current}");
        }

        /// <summary>Manueller Re-Read nach dem Spawn; setzt auch den Sprachwechsel-Hook.</summary>
        internal static void Refresh()
        {
            // Uses the same path as the game event, so LanguageChanged also fires here if the
            // language differs from the stored one.
            OnGameLanguageChanged();
        }

        static void OnGameLanguageChanged()
        {
            // On the very first call this reads the language inside EnsureHooked, so the
            // comparison below sees no change and nothing is raised.
            EnsureHooked();
            var previous = _current;
            ReadGameLanguage();
            if (previous == _current) return;
            CasinoLog.Info($"[Slots.Loc] Sprache gewechselt: {previous} -> {_current}");
            // A handler that throws stops the remaining handlers in the invocation list; the
            // exception is logged instead of reaching the game's event.
            try { LanguageChanged?.Invoke(); }
            catch (Exception e) { CasinoLog.Error($"[Slots.Loc] Fehler beim Sprachwechsel: {e}"); }
        }

        static void ReadGameLanguage()
        {
            LocalizedText.Language lang;
            // If the game's language field cannot be read, English is assumed.
            try { lang = LocalizedText.CURRENT_LANGUAGE; }
            catch { lang = LocalizedText.Language.English; }
            // Ausser German behandeln wir alles als English (Fallback)
            _current = lang == LocalizedText.Language.German ? ModLanguage.German : ModLanguage.English;
        }

        /// <summary>String holen; unbekannter Schluessel → der Schluessel selbst (auffaellig, nie leer).</summary>
        public static string T(string key)
        {
            // A null key yields an empty string instead of throwing in the dictionary lookup.
            if (key == null) return string.Empty;
            var table = Current == ModLanguage.German ? German : English;
            // Example: a key present only in the English table still shows its English text while
            // German is active.
            return table.TryGetValue(key, out var value) ? value : FallbackOrKey(key);
        }

        static string FallbackOrKey(string key)
        {
            if (English.TryGetValue(key, out var en)) return en;
            CasinoLog.Warning($"[Slots.Loc] Unbekannter Schluessel '{key}'");
            // Each miss logs a warning again, since unknown keys are not remembered.
            return key;
        }

        public static string T(string key, params object[] args)
        {
            string pattern = T(key);
            // Invariant culture keeps chip counts formatted the same regardless of system locale.
            // A pattern that references more placeholders than the args supplied, or that has a
            // malformed brace, throws FormatException, and the raw pattern is shown.
            try { return string.Format(CultureInfo.InvariantCulture, pattern, args); }
            catch (FormatException)
            {
                CasinoLog.Warning($"[Slots.Loc] Platzhalter passen nicht zu '{key}': {pattern}");
                return pattern;
            }
        }
    }

    /// <summary>
    /// German display texts, holding the same key set as StringsEn; some entries, such as the tier
    /// names, use the English words.
    /// </summary>
    internal static class StringsDe
    {
        /// <summary>
        /// Returns a new dictionary on each call; Loc calls it once.
        /// </summary>
        public static Dictionary<string, string> Build() => new Dictionary<string, string>
        {
            ["tier.rusty"] = "RUSTY SLOTS",
            ["tier.bronze"] = "BRONZE SLOTS",
            ["tier.silver"] = "SILVER SLOTS",
            ["tier.gold"] = "GOLDEN SLOTS",
            ["tier.jackpot"] = "JACKPOT",
            ["tier.diamond"] = "DIAMOND SLOTS",

            ["interact.spin"] = "DREHEN  ({0} CHIPS)",
            ["interact.poor"] = "DREHEN  ({0} CHIPS) - ZU WENIG CHIPS",
            ["interact.busy"] = "DREHT...",
            ["interact.cooldown"] = "KUEHLT AB",

            ["screen.idle"] = "ZIEH DEN HEBEL",
            ["screen.price"] = "{0} CHIPS PRO DREH\nJACKPOT {1} CHIPS",
            ["screen.price.jackpot"] = "{0} CHIPS PRO DREH\nTOPF {1} CHIPS",
            ["screen.spinning"] = "VIEL GLUECK, {0}",

            ["result.blank"] = "NIETE. NOCHMAL!",
            ["result.smallwin"] = "KLEINER GEWINN",
            ["result.win"] = "GEWONNEN!",
            ["result.bigwin"] = "GROSSER GEWINN!",
            ["result.jackpot"] = "JACKPOT!!!",
            ["result.hearts"] = "HERZEN!",
            ["result.stars"] = "STERNEN-BONUS!",
            ["result.twostars"] = "ZWEI STERNE",
            ["result.curse"] = "TOTENKOEPFE! KEIN GEWINN",
            ["result.bigcurse"] = "DREI TOTENKOEPFE!",
            ["result.poison"] = "PECH GEHABT",
            ["result.drowsy"] = "MUEDE WALZEN...",
            ["result.blind"] = "KNAPP DANEBEN!",
            ["result.chaos"] = "CHAOS! KEIN GEWINN",
            ["result.skeleton"] = "KNOCHEN! KEIN GEWINN",
            ["result.death"] = "DIE BANK GEWINNT",
            ["result.payout"] = "{0}\n+{1} CHIPS",

            ["toast.win"] = "+{0} CHIPS",
            ["toast.jackpot"] = "JACKPOT! +{0} CHIPS",
            ["toast.poor"] = "Zu wenig Chips ({0} noetig)",
        };
    }

    /// <summary>
    /// English texts; Loc also uses this table as the fallback for keys missing from the German
    /// one.
    /// </summary>
    internal static class StringsEn
    {
        public static Dictionary<string, string> Build() => new Dictionary<string, string>
        {
            ["tier.rusty"] = "RUSTY SLOTS",
            ["tier.bronze"] = "BRONZE SLOTS",
            ["tier.silver"] = "SILVER SLOTS",
            ["tier.gold"] = "GOLDEN SLOTS",
            ["tier.jackpot"] = "JACKPOT",
            ["tier.diamond"] = "DIAMOND SLOTS",

            ["interact.spin"] = "SPIN  ({0} CHIPS)",
            ["interact.poor"] = "SPIN  ({0} CHIPS) - NOT ENOUGH CHIPS",
            ["interact.busy"] = "SPINNING...",
            ["interact.cooldown"] = "COOLING DOWN",

            ["screen.idle"] = "PULL THE LEVER",
            ["screen.price"] = "{0} CHIPS PER SPIN\nJACKPOT {1} CHIPS",
            ["screen.price.jackpot"] = "{0} CHIPS PER SPIN\nPOT {1} CHIPS",
            ["screen.spinning"] = "GOOD LUCK, {0}",

            ["result.blank"] = "NOTHING. TRY AGAIN!",
            ["result.smallwin"] = "SMALL WIN",
            ["result.win"] = "WINNER!",
            ["result.bigwin"] = "BIG WIN!",
            ["result.jackpot"] = "JACKPOT!!!",
            ["result.hearts"] = "HEARTS!",
            ["result.stars"] = "STAR BONUS!",
            ["result.twostars"] = "TWO STARS",
            ["result.curse"] = "SKULLS! NO WIN",
            ["result.bigcurse"] = "TRIPLE SKULL!",
            ["result.poison"] = "BAD LUCK",
            ["result.drowsy"] = "SLEEPY REELS...",
            ["result.blind"] = "SO CLOSE!",
            ["result.chaos"] = "CHAOS! NO WIN",
            ["result.skeleton"] = "BONES! NO WIN",
            ["result.death"] = "THE HOUSE WINS",
            ["result.payout"] = "{0}\n+{1} CHIPS",

            ["toast.win"] = "+{0} CHIPS",
            ["toast.jackpot"] = "JACKPOT! +{0} CHIPS",
            ["toast.poor"] = "Not enough chips ({0} needed)",
        };
    }
}
