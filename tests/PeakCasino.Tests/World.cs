using System;
using System.IO;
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

        /// <summary>Loads the Airport and waits until the casino is built.</summary>
        public static string Airport()
        {
            Boot();
            return Capture(() =>
            {
                GameWorld.LoadScene("Title");
                GameWorld.LoadScene("Airport");
                GameWorld.Wait(35f);
            });
        }
    }
}
