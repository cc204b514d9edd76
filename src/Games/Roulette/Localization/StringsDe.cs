/*
 * German string table that Loc reads once at static initialisation. Keys must match the English
 * table's. A key missing here falls back to the English text in Loc.T, and an extra key is never
 * reached from English.
 */
using System.Collections.Generic;

namespace PeakCasino.Games.Roulette.Localization
{
    internal static class StringsDe
    {
        /// <summary>
        /// Builds a new dictionary on every call. The {n} placeholders are positional and filled by
        /// Loc.T(key, args), so both languages must use the same indices for the same values. For
        /// example, interact.bet.more takes the added chips as {0}, the player's stake as {1} and
        /// the payout as {2}. Duplicate keys in this initializer go through the indexer, so the
        /// later entry overwrites the earlier one without an error.
        /// </summary>
        public static Dictionary<string, string> Build() => new Dictionary<string, string>
        {
            // Spielfeld
            ["table.name"] = "PEAK ROULETTE",
            ["table.name.vip"] = "VIP ROULETTE",

            ["bet.red"] = "ROT",
            ["bet.black"] = "SCHWARZ",
            ["bet.even"] = "GERADE",
            ["bet.odd"] = "UNGERADE",
            ["bet.low"] = "1-18",
            ["bet.high"] = "19-36",
            ["bet.dozen1"] = "1. DUTZEND",
            ["bet.dozen2"] = "2. DUTZEND",
            ["bet.dozen3"] = "3. DUTZEND",
            ["bet.column1"] = "KOLONNE 1-4-7",
            ["bet.column2"] = "KOLONNE 2-5-8",
            ["bet.column3"] = "KOLONNE 3-6-9",
            ["bet.zero"] = "ZERO",

            // Interaktion
            ["interact.bet"] = "{0} CHIPS SETZEN  (ZAHLT {1}:1)",
            ["interact.bet.more"] = "+{0} CHIPS  (DU: {1}, ZAHLT {2}:1)",
            ["interact.bet.closed"] = "NICHTS GEHT MEHR",
            ["interact.bet.limit"] = "EINSATZLIMIT ERREICHT",
            ["interact.bet.chips"] = "ZU WENIG CHIPS",
            ["interact.spin"] = "RAD DREHEN",
            ["interact.spin.nobets"] = "ERST SETZEN",
            ["interact.spin.busy"] = "DREHT...",
            ["wheel.name"] = "ROULETTE-RAD",

            // Anzeige
            ["screen.idle"] = "MACHT EURE EINSAETZE - CHIP = {0}",
            ["screen.betting"] = "EINSAETZE OFFEN  {0}s - CHIP = {1}",
            ["screen.spinning"] = "NICHTS GEHT MEHR",
            ["screen.result"] = "{0} {1}",
            ["screen.result.zero"] = "ZERO - DIE BANK GEWINNT",
            ["screen.result.zero.hit"] = "ZERO!",
            ["screen.winners"] = "GEWINNER: {0}",
            ["screen.nowinners"] = "KEINE GEWINNER",
            ["screen.chips"] = "+{0} CHIPS",

            ["color.red"] = "ROT",
            ["color.black"] = "SCHWARZ",
            ["color.green"] = "GRUEN",

            // Meldungen
            ["toast.poor"] = "Zu wenig Chips ({0} noetig)",
            ["toast.win"] = "+{0} CHIPS",
        };
    }
}
