/*
 * English texts of the blackjack table. Loc uses them when English is selected and as the fallback
 * for any key missing from the German list.
 */
using System.Collections.Generic;

namespace PeakCasino.Games.Blackjack.Localization
{
    /// <summary>
    /// English texts of the blackjack table, schema <c>&lt;group&gt;.&lt;subject&gt;[.&lt;detail&gt;]</c>.
    /// Also the fallback for keys missing in another language.
    /// </summary>
    internal static class StringsEn
    {
        /// <summary>
        /// Builds a fresh dictionary; Loc keeps the one it gets from its static initializer. When a
        /// key is missing here as well, Loc.T logs a warning and returns the key itself. For
        /// example, "screen.turn" with the arguments "A" and 12 gives "A: CARDS=HIT  CHIPS=STAND
        /// SHOE=DOUBLE  12s". An argument index beyond those passed makes Loc return the
        /// unformatted template.
        /// </summary>
        public static Dictionary<string, string> Build()
        {
            // The indexer initializer lets a repeated key overwrite the earlier entry instead of
            // throwing, so duplicates go unnoticed. Placeholder numbers should match the German
            // entry for the same key, because callers pass one argument list for both languages.
            return new Dictionary<string, string>
            {
                ["table.name"] = "PEAK BLACKJACK",
                ["table.name.vip"] = "VIP BLACKJACK",
                // {0} value of one table chip
                ["table.chip"] = "CHIP = {0}",
                ["seat.name"] = "SEAT {0}",
                ["hand.name"] = "HAND OF {0}",
                ["hand.name.free"] = "HAND",
                ["shoe.name"] = "DEALING SHOE",
                ["dealer.name"] = "DEALER",

                ["interact.bet"] = "BET 1 CHIP ({0} CHIPS)",
                ["interact.bet.more"] = "ADD {0} CHIPS  (YOU: {1})",
                ["interact.bet.taken"] = "SEAT OF {0}",
                ["interact.bet.closed"] = "NO MORE BETS",
                ["interact.bet.limit"] = "BET LIMIT REACHED",
                ["interact.bet.poor"] = "NOT ENOUGH CHIPS ({0} NEEDED)",
                ["interact.bet.seats"] = "ONE SEAT PER PLAYER",
                ["interact.hit"] = "HIT  (YOU HAVE {0})",
                ["interact.stand"] = "STAND  (YOU HAVE {0})",
                ["interact.double"] = "DOUBLE DOWN  (+{0} CHIPS)",
                ["interact.wait"] = "NOT YOUR TURN",
                ["interact.hand.value"] = "{0}: {1}",
                ["interact.dealer.shows"] = "DEALER SHOWS {0}",
                ["interact.dealer.value"] = "DEALER {0}",

                ["screen.idle"] = "PLACE YOUR BETS",
                ["screen.betting"] = "BETS OPEN  {0}s",
                ["screen.dealing"] = "DEALING...",
                ["screen.turn"] = "{0}: CARDS=HIT  CHIPS=STAND  SHOE=DOUBLE  {1}s",
                ["screen.dealer"] = "DEALER DRAWS...",
                ["screen.dealer.value"] = "DEALER {0}",
                ["screen.dealer.bust"] = "DEALER BUSTS!",
                ["screen.dealer.blackjack"] = "DEALER BLACKJACK!",
                ["screen.nowinners"] = "THE HOUSE WINS",

                ["result.win"] = "{0} +{1} CHIPS",
                ["result.blackjack"] = "{0} BLACKJACK +{1} CHIPS",
                ["result.push"] = "{0} PUSH",
                ["result.lose"] = "{0} -{1} CHIPS",
                ["result.bust"] = "{0} BUST",

                ["value.blackjack"] = "BLACKJACK",
                ["value.bust"] = "BUST",

                ["toast.poor"] = "Not enough chips ({0} needed)",
                ["toast.refund"] = "{0} CHIPS RETURNED",
                ["toast.win"] = "WIN! +{0} CHIPS",
                ["toast.blackjack"] = "BLACKJACK! +{0} CHIPS",
                ["toast.push"] = "PUSH - {0} CHIPS BACK",
            };
        }
    }
}
