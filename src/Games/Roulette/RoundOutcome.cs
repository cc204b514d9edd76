namespace PeakCasino.Games.Roulette
{
    /// <summary>The local player's result of a roulette round.</summary>
    public enum RoundOutcome { NotPlaying, Lose, Win, BigWin, Jackpot }
}
