namespace PeakCasino.Games.Slots
{
    /// <summary>
    /// Reel symbols 0 to 8, in the order SlotTextures draws them.
    /// </summary>
    public enum SlotSymbol : byte { Cherry, Lemon, Bell, Bar, Seven, Star, Heart, Skull, Diamond }
}
