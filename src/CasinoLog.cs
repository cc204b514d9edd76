/*
 * Sends mod messages to the BepInEx logger with a common prefix and drops those above the
 * configured level. Debug messages are written at BepInEx Info level.
 */
using System.Runtime.CompilerServices;

namespace PeakCasino
{
    /// <summary>
    /// All mod logging goes through here. Prefixed and level-gated to the configured LogLevel.
    /// </summary>
    internal static class CasinoLog
    {
        private const string Prefix = "[PeakCasino] ";

        public static void Error(string message)   { if (Enabled(CasinoLogLevel.Error)) Plugin.Log.LogError(Prefix + message); }
        public static void Warning(string message) { if (Enabled(CasinoLogLevel.Warning)) Plugin.Log.LogWarning(Prefix + message); }
        public static void Info(string message)    { if (Enabled(CasinoLogLevel.Info)) Plugin.Log.LogInfo(Prefix + message); }
        public static void Debug(string message)   { if (Enabled(CasinoLogLevel.Debug)) Plugin.Log.LogInfo(Prefix + message); }

        /// <summary>
        /// Returns false until Plugin.Log is assigned, so messages before Awake are dropped. It
        /// assumes Info when config is not yet bound. A message passes when its level value is not
        /// greater than the configured one.
        /// </summary>
        private static bool Enabled(CasinoLogLevel level)
        {
            if (Plugin.Log == null)
            {
                return false;
            }
            CasinoLogLevel configured = Plugin.LogLevel != null ? Plugin.LogLevel.Value : CasinoLogLevel.Info;
            return level <= configured;
        }
    }
}
