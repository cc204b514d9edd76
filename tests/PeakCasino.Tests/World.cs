using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace PeakCasino.Tests
{
    /// <summary>
    /// The game's stand-in is one static world: it boots once, and each test captures what the
    /// plug-in logs while it acts.
    /// </summary>
    internal static class World
    {
        public static string BootLog { get; private set; }

        public static void Boot()
        {
            if (BootLog != null) return;
            BootLog = Capture(() => GameWorld.Boot("Tester", false, typeof(Plugin).Assembly));
        }

        /// <summary>Runs the action and returns what it printed.</summary>
        public static string Capture(Action action)
        {
            TextWriter old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(old); }
            return writer.ToString();
        }

        /// <summary>Loads the Airport in English and waits until the casino is built.</summary>
        public static string Airport()
        {
            Boot();
            GameWorld.Language(LocalizedText.Language.English);
            return Capture(() =>
            {
                GameWorld.LoadScene("Title");
                GameWorld.LoadScene("Airport");
                GameWorld.Wait(35f);
            });
        }

        /// <summary>The plug-in's own entry of that setting (Bind hands back the bound entry).</summary>
        public static ConfigEntry<T> Setting<T>(string section, string key, T fallback)
            => UnityEngine.Object.FindFirstObjectByType<Plugin>().Config.Bind(section, key, fallback, "");

        /// <summary>Runs frames until the condition holds or the simulated seconds are over.</summary>
        public static bool WaitUntil(Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds; t += Engine.Step)
            {
                if (done()) return true;
                Engine.Frame();
            }
            return done();
        }
    }
}
