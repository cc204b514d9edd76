/*
 * Moves chips between the local wallet and the table. PayChip charges one chip's value and shows a
 * toast when the wallet is short. Settle uses ReturnedTableChips to total the local player's bets
 * for the spun number, pays any return into the wallet and grades the outcome. ReturnedTableChips
 * counts in table chips and is also called per seat actor for the patron reactions.
 */
using System.Collections.Generic;
using PeakCasino.Economy;
using PeakCasino.Games.Roulette.Localization;

namespace PeakCasino.Games.Roulette
{
    /* Bank: Chips fuer den Tisch bezahlen und Gewinne auszahlen. */
    public static class RoulettePayout
    {
        // Zieht den Chipwert aus der Brieftasche ab. False, wenn zu wenig Chips da sind.
        public static bool PayChip(int chipValue)
        {
            if (Wallet.TrySpend(chipValue))
            {
                CasinoLog.Debug($"[Roulette/Payout] Tisch-Chip bezahlt: -{chipValue} Chips (jetzt {Wallet.Chips}).");
                return true;
            }
            Toast.Show(Loc.T("toast.poor", chipValue), 2.5f);
            CasinoLog.Info($"[Roulette/Payout] Zu wenig Chips: {chipValue} noetig, {Wallet.Chips} da.");
            return false;
        }

        // Zurueck im Tisch-Massstab (Gewinn plus Einsatz); staked = gesetzte Tischchips, bestPayout = hoechste Trefferquote.
        public static int ReturnedTableChips(IReadOnlyList<RouletteTable.BetEntry> bets, int actor, int number, out int staked, out int bestPayout)
        {
            staked = 0;
            bestPayout = 0;
            int returned = 0;
            foreach (var b in bets)
            {
                if (b.Actor != actor) continue;
                staked += b.Chips;
                if (!RouletteRules.Wins(b.Key, number)) continue;
                int p = RouletteRules.Payout(b.Key);
                // A winning bet returns its payout plus its stake: 2 chips on red give 2 * (1 + 1)
                // = 4.
                returned += b.Chips * (p + 1);
                bestPayout = System.Math.Max(bestPayout, p);
            }
            return returned;
        }

        // Ergebnis: +/- netChips fuer Anzeige, paidChips wirklich an die Brieftasche
        // (Ausgang nach der hoechsten getroffenen Quote).
        public static RoundOutcome Settle(IReadOnlyList<RouletteTable.BetEntry> bets, int number, int chipValue,
            out int netChips, out int paidChips)
        {
            netChips = 0;
            paidChips = 0;
            int returned = ReturnedTableChips(bets, RouletteNet.LocalActor, number, out int staked, out int bestPayout);
            if (staked == 0) return RoundOutcome.NotPlaying;
            // With chipValue 10, 3 table chips staked and 4 returned, the wallet gets 40 and the
            // shown net is +10.
            paidChips = returned * chipValue;
            netChips = (returned - staked) * chipValue;
            // A loss adds nothing to the wallet; netChips is then minus the stake times chipValue.
            if (paidChips <= 0)
            {
                CasinoLog.Info($"[Roulette/Payout] {number}: verloren ({staked * chipValue} Chips Einsatz).");
                return RoundOutcome.Lose;
            }
            Wallet.AddChips(paidChips);
            Toast.Show(Loc.T("toast.win", paidChips), 2.5f);
            CasinoLog.Info($"[Roulette/Payout] {number}: +{paidChips} Chips ausgezahlt (Einsatz {staked * chipValue}, netto {netChips:+0;-0;0}, jetzt {Wallet.Chips}).");
            // The grade follows the best hit, not the net: 1 (even chance) gives Win, 2 (dozen or
            // column) BigWin, and 35 (straight number) Jackpot.
            return bestPayout < 35 ? (bestPayout < 2 ? RoundOutcome.Win : RoundOutcome.BigWin) : RoundOutcome.Jackpot;
        }
    }
}
