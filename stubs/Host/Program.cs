// The start of the casino plug-in outside the game: a console program that plays the game and BepInEx
// (through GameWorld in stubs/), loads the plug-in, then reads one command a line from standard input
// and prints what a player would see. With --serve PORT it opens the room relay on 127.0.0.1:PORT and
// its player joins that room first (as master); with --join PORT it joins that room. Frames then run
// on the wall clock in the background and each command runs under GameWorld.FrameLock.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

string name = "Player";
bool remixed = false;
int relayPort = 0;
bool serve = false;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--name" && i + 1 < args.Length) name = args[++i];
    else if (args[i] == "--airport-remixed") remixed = true;
    else if ((args[i] == "--serve" || args[i] == "--join") && i + 1 < args.Length)
    {
        serve = args[i] == "--serve";
        relayPort = int.Parse(args[++i], CultureInfo.InvariantCulture);
    }
}

GameWorld.Boot(name, remixed, typeof(PeakCasino.Plugin).Assembly);
if (relayPort != 0) GameWorld.Share(relayPort, serve);
Console.WriteLine("Ready. Commands: scene, wait, goto, use, look, key, click, gui, texts, find, sounds, items, pickup, players, lang, die, revive, quit.");

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith('#')) continue;
    string rest = words.Length > 1 ? words[1].Trim() : "";
    // A shared room's frames run meanwhile; a wait lets them run, any other command holds them off.
    bool hold = words[0] != "wait";
    if (hold) Monitor.Enter(GameWorld.FrameLock);
    Console.WriteLine("> " + line.Trim());
    try
    {
        switch (words[0])
        {
            case "scene": GameWorld.LoadScene(rest); break;
            case "wait": GameWorld.Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
            case "goto":
                float[] xyz = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
                Console.WriteLine(xyz.Length == 3 && !xyz.Any(float.IsNaN)
                    ? GameWorld.Goto(new Vector3(xyz[0], xyz[1], xyz[2])) : GameWorld.Goto(rest));
                break;
            case "use": Console.WriteLine(GameWorld.Use(rest)); break;
            case "look": Console.WriteLine(GameWorld.Look(rest)); break;
            case "key": Console.WriteLine(GameWorld.Key(Enum.Parse<KeyCode>(rest, true))); break;
            case "click":
                string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                GameWorld.Click(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                break;
            case "gui": Print(GameWorld.Gui()); break;
            case "texts": Print(GameWorld.Texts()); break;
            case "find": Print(GameWorld.Find(rest)); break;
            case "sounds": Print(GameWorld.Sounds()); break;
            case "items": Print(GameWorld.Items()); break;
            case "pickup": Console.WriteLine(GameWorld.Pickup(rest)); break;
            case "players": Print(GameWorld.Players()); break;
            case "lang": GameWorld.Language(Enum.Parse<LocalizedText.Language>(rest, true)); break;
            case "die": GameWorld.Die(); break;
            case "revive": GameWorld.Revive(); break;
            case "quit": return;
            default: Console.WriteLine("Unknown command: " + words[0]); break;
        }
    }
    catch (Exception ex) when (ex is FormatException or ArgumentException or IndexOutOfRangeException)
    {
        Console.WriteLine("Bad command: " + ex.Message);
    }
    finally
    {
        if (hold) Monitor.Exit(GameWorld.FrameLock);
    }
}

static void Print(System.Collections.Generic.IEnumerable<string> lines)
{
    int n = 0;
    foreach (string l in lines) { Console.WriteLine("  " + l); n++; }
    if (n == 0) Console.WriteLine("  (none)");
}
