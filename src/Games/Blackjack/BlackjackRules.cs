using System;
using System.Collections.Generic;
using PeakCasino.Games.Blackjack.Localization;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

// =====================================================================
//  Reine Blackjack-Regeln
// =====================================================================

/// <summary>Reine Regeln: Deck, Kartenwerte, Ergebnis &amp; Auszahlung.</summary>
public static class BlackjackRules
{
    public const int Seats = 5;
    public const int Decks = 6;

    // --- Einzelkarte (Kodierung 0..51: Farbe*13 + Rang) ---

    /// <summary>0=Ass, 1..8 = 2..9, 9..12 = Zehn/Bild (10).</summary>
    public static int Rank(byte card) => card % 13;
    /// <summary>0 Kreuz, 1 Karo, 2 Herz, 3 Pik. Nur Optik - im Spiel zaehlt nur der Rang.</summary>
    public static int Suit(byte card) => card / 13;

    /// <summary>Blackjack-Wert der Karte: Ass=11, Bild=10, sonst Rang+1.</summary>
    public static int Value(byte card)
    {
        int r = Rank(card);
        if (r == 0) return 11;
        return r < 9 ? r + 1 : 10;
    }

    // --- Hand ---

    /// <summary>Handwert mit Ass-Abwertung; <paramref name="soft"/> = ein Ass zaehlt noch als 11.</summary>
    public static int HandValue(IReadOnlyList<byte> cards, out bool soft)
    {
        int total = 0;
        int aces = 0;
        foreach (byte c in cards)
        {
            total += Value(c);
            if (Rank(c) == 0) aces++;
        }
        // Aces start at 11 and drop to 1 one at a time, only while the hand is over 21. Example:
        // A, A, 9 is 31; one ace drops to give 21 and the other still counts 11, so soft is true.
        while (total > 21 && aces > 0)
        {
            total -= 10;
            aces--;
        }
        soft = aces > 0;
        return total;
    }

    public static int HandValue(IReadOnlyList<byte> cards) => HandValue(cards, out _);

    /// <summary>Natuerliches Blackjack: zwei Karten, 21.</summary>
    public static bool IsBlackjack(IReadOnlyList<byte> cards) => cards.Count == 2 && HandValue(cards) == 21;

    public static bool IsBust(IReadOnlyList<byte> cards) => HandValue(cards) > 21;

    /// <summary>Handlabel: "Blackjack" / "5/15" (soft) / "Bust" / "16".</summary>
    public static string ValueText(IReadOnlyList<byte> cards)
    {
        if (cards == null || cards.Count == 0) return "-";
        if (IsBlackjack(cards)) return Loc.T("value.blackjack");
        int total = HandValue(cards, out bool soft);
        if (total > 21) return Loc.T("value.bust");
        // A soft total under 21 is shown both ways, e.g. A+6 gives "7/17". A soft 21 shows just
        // "21".
        return soft && total < 21 ? $"{total - 10}/{total}" : total.ToString();
    }

    /// <summary>Sechs gemischte Decks (312 Karten) per Seed - gleicher Seed, gleiche Reihenfolge.</summary>
    public static byte[] Shoe(int seed)
    {
        var shoe = new byte[Decks * 52];
        for (int d = 0; d < Decks; d++)
            for (int c = 0; c < 52; c++)
                shoe[d * 52 + c] = (byte)c;

        // Fisher-Yates
        var rng = new System.Random(seed);
        // Fisher-Yates from the back. Next(i + 1) excludes its bound, so j covers 0..i, including
        // i itself.
        for (int i = shoe.Length - 1; i > 0; i--)
        {
            int j = rng.Next(i + 1);
            (shoe[i], shoe[j]) = (shoe[j], shoe[i]);
        }
        return shoe;
    }

    // --- Ausgang & Auszahlung ---

    /// <summary>Ergebnis einer Spielerhand gegen die Dealerhand.</summary>
    public static SeatOutcome Outcome(IReadOnlyList<byte> player, IReadOnlyList<byte> dealer)
    {
        // Order matters. A busted player loses even if the dealer busts too, and a dealer
        // blackjack beats any three-card 21.
        if (IsBust(player)) return SeatOutcome.Bust;
        bool pBj = IsBlackjack(player);
        bool dBj = IsBlackjack(dealer);
        if (dBj) return pBj ? SeatOutcome.Push : SeatOutcome.DealerBlackjack;
        if (pBj) return SeatOutcome.Blackjack;
        int p = HandValue(player);
        int d = HandValue(dealer);
        if (d > 21) return SeatOutcome.Win;
        return p > d ? SeatOutcome.Win : p < d ? SeatOutcome.Lose : SeatOutcome.Push;
    }

    /// <summary>Gesamtauszahlung (Einsatz zurueck + Gewinn); Blackjack zahlt 3:2.</summary>
    public static int Payout(SeatOutcome outcome, int stake)
    {
        if (stake <= 0) return 0;
        // Integer math truncates the 3:2 win: stake 10 pays 25, stake 5 pays 5 + 7 = 12. Bust,
        // Lose and DealerBlackjack return nothing.
        return outcome switch
        {
            SeatOutcome.Win => stake * 2,
            SeatOutcome.Blackjack => stake + stake * 3 / 2,
            SeatOutcome.Push => stake,
            _ => 0,
        };
    }

    // --- Jetons ---

    /// <summary>
    /// Jeton-Farbe fuer einen Spieler - deterministisch, damit alle Clients denselben Chip zeigen.
    /// Nur zur Orientierung auf dem Tisch (wer hat welchen Einsatz gesetzt), ohne Spielbedeutung.
    /// </summary>
    public static Color ChipColor(int actorNumber)
    {
        // Rot, blau, gruen, schwarz, gelb, lila, orange, tuerkis.
        Color[] palette =
        {
            new Color(0.85f, 0.12f, 0.12f),
            new Color(0.15f, 0.35f, 0.85f),
            new Color(0.15f, 0.60f, 0.22f),
            new Color(0.10f, 0.10f, 0.12f),
            new Color(0.95f, 0.75f, 0.20f),
            new Color(0.60f, 0.20f, 0.75f),
            new Color(0.95f, 0.50f, 0.15f),
            new Color(0.20f, 0.75f, 0.80f),
        };
        // Negative actor numbers are folded first, and the extra + Length % Length keeps the index
        // within 0..7. Example: actor 10 and actor -10 both get index 2 (green).
        int index = ((actorNumber < 0 ? -actorNumber : actorNumber) % palette.Length + palette.Length) % palette.Length;
        return palette[index];
    }
}
