/*
 * Player choices in a blackjack hand, stored as byte values.
 */
namespace PeakCasino.Games.Blackjack
{
    public enum PlayerAction : byte { Hit = 0, Stand = 1, Double = 2 }
}
