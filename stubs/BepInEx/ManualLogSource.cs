// Stand-in for BepInEx's BepInEx.Logging.ManualLogSource (the game's plug-in loader); writes
// "[Level:Source] message" lines to standard output.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogError(object data) => Write("Error", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogInfo(object data) => Write("Info", data);

        private void Write(string level, object data)
        {
            Console.Out.WriteLine("[" + level + ":" + _sourceName + "] " + data);
        }
    }
}
