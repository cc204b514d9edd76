namespace PeakCasino.Games.Blackjack
{
    /// <summary>The local player's result of a blackjack round.</summary>
    public enum RoundOutcome { NotPlaying, Lose, Win, Push, Blackjack, DealerBlackjack }
}
