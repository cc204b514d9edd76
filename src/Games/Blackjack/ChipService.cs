/*
 * Moves chips between the wallet and the blackjack table. TrySpend debits a stake and Refund
 * returns one. Settle turns a seat's outcome into a payout through BlackjackRules.Payout, credits
 * it and maps it to the round result. Each path that changes the balance logs the new balance.
 */
using PeakCasino.Economy;
using PeakCasino.Games.Blackjack.Localization;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

internal static class ChipService
{
    /// <summary>Chips ausgeben - false (plus Toast) wenn das Guthaben nicht reicht.</summary>
    public static bool TrySpend(int amount, string what)
    {
        // A zero or negative amount counts as paid without touching the wallet, so the caller
        // proceeds as if the spend succeeded.
        if (amount <= 0) return true;
        if (Wallet.TrySpend(amount))
        {
            CasinoLog.Info($"[Blackjack/Chips] {what}: -{amount} Chips (jetzt {Wallet.Chips}).");
            return true;
        }
        // The toast and the log line run only when the wallet refuses the debit, and the log
        // records how short the balance was.
        Toast.Show(Loc.T("toast.poor", amount), 2.5f);
        CasinoLog.Info($"[Blackjack/Chips] {what}: {amount} Chips noetig, nur {Wallet.Chips} da.");
        return false;
    }

    public static void Refund(int amount, string why)
    {
        // Zero or negative refunds are ignored entirely, with no toast and no log line.
        if (amount <= 0) return;
        Wallet.AddChips(amount);
        Toast.Show(Loc.T("toast.refund", amount), 2.5f);
        CasinoLog.Info($"[Blackjack/Chips] {amount} Chips zurueck ({why}), jetzt {Wallet.Chips}.");
    }

    /// <summary>Auszahlung gutschreiben und das Rundenergebnis liefern.</summary>
    public static RoundOutcome Settle(SeatOutcome outcome, int stake, out int payout)
    {
        // The payout includes the stake. A 10-chip stake pays 20 on Win, 25 on Blackjack (10 + 30
        // / 2) and 10 on Push, while Bust, Lose and DealerBlackjack pay 0.
        payout = BlackjackRules.Payout(outcome, stake);
        // Bust and Lose both fall to the default and become RoundOutcome.Lose.
        RoundOutcome result = outcome switch
        {
            SeatOutcome.Blackjack => RoundOutcome.Blackjack,
            SeatOutcome.Win => RoundOutcome.Win,
            SeatOutcome.Push => RoundOutcome.Push,
            SeatOutcome.DealerBlackjack => RoundOutcome.DealerBlackjack,
            _ => RoundOutcome.Lose,
        };
        if (payout > 0)
        {
            // If crediting throws, the error is logged and the outcome is still returned, with no
            // toast and a payout of 0, since nothing was credited.
            try
            {
                Wallet.AddChips(payout);
            }
            catch (System.Exception e)
            {
                CasinoLog.Error($"[Blackjack/Chips] Auszahlung fehlgeschlagen: {e}");
                payout = 0;
                return result;
            }
            switch (result)
            {
                case RoundOutcome.Blackjack:
                    Toast.Show(Loc.T("toast.blackjack", payout), 3.5f);
                    break;
                case RoundOutcome.Win:
                    Toast.Show(Loc.T("toast.win", payout), 3.0f);
                    break;
                // Only Push reaches this default, because Lose and DealerBlackjack pay 0 and take
                // the else branch.
                default:
                    Toast.Show(Loc.T("toast.push", payout), 3.0f);
                    break;
            }
        }
        else
        {
            CasinoLog.Info($"[Blackjack/Chips] {outcome}: Einsatz {stake} verloren.");
            return result;
        }
        // The net part prints a sign on gains and losses. A Blackjack on a stake of 10 logs +15,
        // and a Push logs 0.
        CasinoLog.Info($"[Blackjack/Chips] {outcome}: Einsatz {stake}, ausgezahlt {payout} (netto {payout - stake:+0;-0;0}), jetzt {Wallet.Chips}.");
        return result;
    }
}
