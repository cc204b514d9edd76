namespace PeakCasino.Games.Slots
{
    /// <summary>
    /// Machine tiers from 0 to 4; TierInfo clamps to this range and casts through byte.
    /// </summary>
    public enum MachineTier : byte { Rusty = 0, Bronze = 1, Silver = 2, Gold = 3, Diamond = 4 }
}
