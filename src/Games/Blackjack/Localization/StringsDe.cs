/*
 * German texts for the blackjack table, keyed exactly like the English list so that Loc.T can look
 * up either one and fall back to the English text for any key missing here.
 */
using System.Collections.Generic;

namespace PeakCasino.Games.Blackjack.Localization
{
    /// <summary>
    /// Deutsche Texte des Blackjack-Tischs.
    /// </summary>
    internal static class StringsDe
    {
        /// <summary>
        /// Builds a new dictionary on each call; Loc calls it once, in its static field
        /// initializer. Placeholders such as {0} and {1} are filled later by Loc.T(key, args) with
        /// string.Format and the invariant culture. For example, "interact.bet.more" with the
        /// arguments 3 and 5 gives "+3 CHIPS  (DU: 5)". If fewer arguments are passed than a text
        /// has placeholders, Loc returns the raw text with its braces.
        /// </summary>
        public static Dictionary<string, string> Build()
        {
            // Entries use the indexer form, so a key written twice does not throw: the later value
            // silently replaces the earlier one. A key spelled differently from its English twin
            // is never found here, so the English text is shown instead.
            return new Dictionary<string, string>
            {
                ["table.name"] = "PEAK BLACKJACK",
                ["table.name.vip"] = "VIP BLACKJACK",
                // {0} Wert eines Einsatzchips
                ["table.chip"] = "CHIP = {0}",
                ["seat.name"] = "PLATZ {0}",
                ["hand.name"] = "HAND VON {0}",
                ["hand.name.free"] = "HAND",
                ["shoe.name"] = "KARTENSCHLITTEN",
                ["dealer.name"] = "DEALER",

                ["interact.bet"] = "1 CHIP SETZEN ({0} CHIPS)",
                ["interact.bet.more"] = "+{0} CHIPS  (DU: {1})",
                ["interact.bet.taken"] = "PLATZ VON {0}",
                ["interact.bet.closed"] = "NICHTS GEHT MEHR",
                ["interact.bet.limit"] = "EINSATZLIMIT ERREICHT",
                ["interact.bet.poor"] = "ZU WENIG CHIPS ({0} NOETIG)",
                ["interact.bet.seats"] = "EIN PLATZ JE SPIELER",
                ["interact.hit"] = "KARTE  (DU HAST {0})",
                ["interact.stand"] = "HALTEN  (DU HAST {0})",
                ["interact.double"] = "VERDOPPELN  (+{0} CHIPS)",
                ["interact.wait"] = "NICHT DEIN ZUG",
                ["interact.hand.value"] = "{0}: {1}",
                ["interact.dealer.shows"] = "DEALER ZEIGT {0}",
                ["interact.dealer.value"] = "DEALER {0}",

                ["screen.idle"] = "MACHT EURE EINSAETZE",
                ["screen.betting"] = "EINSAETZE OFFEN  {0}s",
                ["screen.dealing"] = "KARTEN KOMMEN...",
                ["screen.turn"] = "{0}: KARTEN=ZIEHEN  CHIPS=HALTEN  SCHLITTEN=VERDOPPELN  {1}s",
                ["screen.dealer"] = "DEALER ZIEHT...",
                ["screen.dealer.value"] = "DEALER {0}",
                ["screen.dealer.bust"] = "DEALER UEBERKAUFT!",
                ["screen.dealer.blackjack"] = "DEALER BLACKJACK!",
                ["screen.nowinners"] = "DIE BANK GEWINNT",

                ["result.win"] = "{0} +{1} CHIPS",
                ["result.blackjack"] = "{0} BLACKJACK +{1} CHIPS",
                ["result.push"] = "{0} UNENTSCHIEDEN",
                ["result.lose"] = "{0} -{1} CHIPS",
                ["result.bust"] = "{0} UEBERKAUFT",

                ["value.blackjack"] = "BLACKJACK",
                ["value.bust"] = "UEBERKAUFT",

                ["toast.poor"] = "Zu wenig Chips ({0} noetig)",
                ["toast.refund"] = "{0} CHIPS ZURUECK",
                ["toast.win"] = "GEWONNEN! +{0} CHIPS",
                ["toast.blackjack"] = "BLACKJACK! +{0} CHIPS",
                ["toast.push"] = "UNENTSCHIEDEN - {0} CHIPS ZURUECK",
            };
        }
    }
}
