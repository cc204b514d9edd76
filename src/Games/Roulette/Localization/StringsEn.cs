/*
 * English string table, and also the fallback for any key that is missing from the German table.
 */
using System.Collections.Generic;

namespace PeakCasino.Games.Roulette.Localization
{
    internal static class StringsEn
    {
        /// <summary>
        /// A new dictionary is built on each call, and Loc calls it once. This table holds the same
        /// keys and placeholder indices as the German one. Because it is the last lookup before Loc
        /// returns the raw key, a key missing here shows up as the key itself in English, and in
        /// German too when the German entry is also missing.
        /// </summary>
        public static Dictionary<string, string> Build() => new Dictionary<string, string>
        {
            // Spielfeld
            ["table.name"] = "PEAK ROULETTE",
            ["table.name.vip"] = "VIP ROULETTE",

            ["bet.red"] = "RED",
            ["bet.black"] = "BLACK",
            ["bet.even"] = "EVEN",
            ["bet.odd"] = "ODD",
            ["bet.low"] = "1-18",
            ["bet.high"] = "19-36",
            ["bet.dozen1"] = "1ST 12",
            ["bet.dozen2"] = "2ND 12",
            ["bet.dozen3"] = "3RD 12",
            ["bet.column1"] = "COLUMN 1-4-7",
            ["bet.column2"] = "COLUMN 2-5-8",
            ["bet.column3"] = "COLUMN 3-6-9",
            ["bet.zero"] = "ZERO",

            // Interaktion
            ["interact.bet"] = "BET {0} CHIPS  (PAYS {1}:1)",
            ["interact.bet.more"] = "ADD {0} CHIPS  (YOU: {1}, PAYS {2}:1)",
            ["interact.bet.closed"] = "NO MORE BETS",
            ["interact.bet.limit"] = "BET LIMIT REACHED",
            ["interact.bet.chips"] = "NOT ENOUGH CHIPS",
            ["interact.spin"] = "SPIN THE WHEEL",
            ["interact.spin.nobets"] = "PLACE A BET FIRST",
            ["interact.spin.busy"] = "SPINNING...",
            ["wheel.name"] = "ROULETTE WHEEL",

            // Anzeige
            ["screen.idle"] = "PLACE YOUR BETS - CHIP = {0}",
            ["screen.betting"] = "BETS OPEN  {0}s - CHIP = {1}",
            ["screen.spinning"] = "NO MORE BETS",
            ["screen.result"] = "{0} {1}",
            ["screen.result.zero"] = "ZERO - THE HOUSE WINS",
            ["screen.result.zero.hit"] = "ZERO!",
            ["screen.winners"] = "WINNERS: {0}",
            ["screen.nowinners"] = "NO WINNERS",
            ["screen.chips"] = "+{0} CHIPS",

            ["color.red"] = "RED",
            ["color.black"] = "BLACK",
            ["color.green"] = "GREEN",

            // Meldungen
            ["toast.poor"] = "Not enough chips ({0} needed)",
            ["toast.win"] = "+{0} CHIPS",
        };
    }
}
