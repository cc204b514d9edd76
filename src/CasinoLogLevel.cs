/*
 * Log severity levels, ordered from errors to the most verbose debug output.
 */
namespace PeakCasino
{
    public enum CasinoLogLevel { Error = 0, Warning = 1, Info = 2, Debug = 3 }
}
