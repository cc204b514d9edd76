namespace PeakCasino.Games;

/// <summary>Einsaetze und Preise der Spiele.</summary>
public static class Stakes
{
    /// <summary>Rad: Preis eines Spins in Chips.</summary>
    public const int WheelSpin = 20;

    /// <summary>Automat: Auszahlungsquote 0.92.</summary>
    public const float SlotReturnToPlayer = 0.92f;

    /// <summary>Preis eines Automaten-Drehs je Tier: 5 / 10 / 25 / 50 / 100.</summary>
    public static int SlotSpin(int tier)
    {
        switch (tier)
        {
            case 0: return 5;
            case 1: return 10;
            case 2: return 25;
            case 3: return 50;
            // Tier 4 and every other value, negative ones too, cost 100.
            default: return 100;
        }
    }

    /// <summary>Wert eines Tischchips je Tier: 1 / 2 / 5 / 10 / 50.</summary>
    public static int TableChip(int tier)
    {
        switch (tier)
        {
            case 0: return 1;
            case 1: return 2;
            case 2: return 5;
            case 3: return 10;
            // Tier 4 and every out-of-range tier give a chip worth 50.
            default: return 50;
        }
    }
}
