namespace PeakCasino.Games.Slots
{
    /// <summary>
    /// Byte-based, so SlotNet can check a received byte with Enum.IsDefined.
    /// </summary>
    public enum SlotOutcome : byte
    {
        Blank, SmallWin, Win, BigWin, Jackpot, Heal, BuffStamina, BuffSpeed, BuffLowGravity,
        BuffBonusStamina, Curse, BigCurse, Poison, Drowsy, Blind, Chaos, Skeleton, Death
    }
}
