namespace PeakCasino
{
    /// <summary>Visible version and product name of the mod.</summary>
    internal static class BuildInfo
    {
        /// <summary>
        /// As const, these values are copied into every place that reads them.
        /// </summary>
        public const string Version = "1.0.0";
        public const string Label = "";
        public const string ProductName = "PEAK CASINO";
    }
}
