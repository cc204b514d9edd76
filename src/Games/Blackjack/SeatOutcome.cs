namespace PeakCasino.Games.Blackjack
{
    /// <summary>
    /// None is the default of a seat that has not been settled.
    /// </summary>
    public enum SeatOutcome { None, Win, Lose, Push, Bust, Blackjack, DealerBlackjack }
}
