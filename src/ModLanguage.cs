namespace PeakCasino
{
    /// <summary>Languages the mod's texts come in.</summary>
    public enum ModLanguage { English, German }
}
