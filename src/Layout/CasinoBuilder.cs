/*
 * Builds the casino when the Airport scene loads. OnSceneLoaded starts one of two coroutines that
 * wait for the airport geometry and then call Build. Build instantiates the layout's pieces under
 * one root, adds carpets, coin spots, games and NPCs, and finally attaches the animator and audio
 * gate. An exception during a build is logged, not rethrown.
 */
using System.Collections;
using PeakCasino.Economy;
using PeakCasino.Games;
using PeakCasino.Games.Wheel;
using PeakCasino.Npcs;
using UnityEngine;

namespace PeakCasino.Layout;

/// <summary>Baut das Casino in die Flughafen-Szene.</summary>
public static class CasinoBuilder
{
    private const string RootName = "PeakCasino";

    /// <summary>Wurzelobjekt der Airport-Remixed-Map.</summary>
    private const string AirportRemixedRoot = "Airport Remixed";

    public static void OnSceneLoaded(string scene)
    {
        if (scene != "Airport")
        {
            return;
        }
        // Runs on the plugin instance because a static class cannot start coroutines itself.
        Plugin.Instance.StartCoroutine(Plugin.AirportRemixed ? BuildWhenReady() : BuildVanilla());
    }

    /// <summary>Vanilla-Flughafen: Layout gegen das unveränderte Mesh.</summary>
    private static IEnumerator BuildVanilla()
    {
        // Polls up to 60 times at 0.5 s intervals, about 30 s, and builds afterwards even if the
        // mesh never appears.
        for (int i = 0; i < 60 && GameObject.Find("Map/BL_Airport/Main Meshes/Airport") == null; i++)
        {
            yield return new WaitForSeconds(0.5f);
        }
        yield return new WaitForSeconds(1f);
        try
        {
            VanillaGate.Open();
            Build("Vanilla");
        }
        catch (System.Exception e)
        {
            CasinoLog.Error($"[Builder] Aufbau fehlgeschlagen: {e}");
        }
    }

    /// <summary>Airport Remixed baut sein Terminal erst zur Laufzeit; wir warten, bis es Kinder hat.</summary>
    private static IEnumerator BuildWhenReady()
    {
        GameObject? ar = null;
        // Find runs before each wait. The loop stops once the root has a child or after 60 tries,
        // and a root that is found but still childless then is built against without the warning.
        for (int i = 0; i < 60 && (ar == null || ar.transform.childCount == 0); i++)
        {
            ar = GameObject.Find(AirportRemixedRoot);
            yield return new WaitForSeconds(0.5f);
        }
        if (ar == null)
        {
            CasinoLog.Warning("[Builder] Airport Remixed meldet sich nicht - baue trotzdem.");
        }
        yield return new WaitForSeconds(1f);
        try
        {
            Build("AirportRemixed");
        }
        catch (System.Exception e)
        {
            CasinoLog.Error($"[Builder] Aufbau fehlgeschlagen: {e}");
        }
    }

    private static void Build(string layoutName)
    {
        // GameObject.Find only sees active objects, so this guard catches an existing root while
        // it is active.
        if (GameObject.Find(RootName) != null)
        {
            return;   // steht schon
        }
        CasinoLayoutData? layout = CasinoLayoutData.Load(layoutName);
        if (layout == null)
        {
            return;
        }

        var root = new GameObject(RootName);
        int pieces = 0;
        // A set, so each missing prefab name appears once in the warning, however many pieces use
        // it.
        var missingPieces = new System.Collections.Generic.HashSet<string>();

        foreach (CasinoLayoutData.PieceData piece in layout.Pieces)
        {
            GameObject? source = CasinoBundle.Get(piece.Prefab);
            if (source == null)
            {
                missingPieces.Add(piece.Prefab);
                continue;
            }
            GameObject go = Object.Instantiate(source, root.transform);
            // Replaces Unity's "(Clone)" suffix with the bare prefab name, which Dress and
            // CasinoAnimator match on.
            go.name = piece.Prefab;
            go.transform.position = piece.Pos;
            go.transform.rotation = Quaternion.Euler(0f, piece.Yaw, 0f);
            go.transform.localScale = piece.Scale;
            Dress(go, piece.Prefab);
            pieces++;
        }

        if (missingPieces.Count > 0)
        {
            CasinoLog.Warning("[Builder] Prefabs fehlen im Bundle: " + string.Join(", ", missingPieces));
        }

        foreach (CasinoLayoutData.CarpetData carpet in layout.Carpets)
        {
            CarpetSurface.Create(root.transform, carpet);
        }

        CoinField.Create(root.transform, layout.Coins);

        // Spiele bei JEDEM Aufbau von neuem aufsammeln - bei einem Weltwechsel kommt die Szene
        // neu, Referenzen aus der letzten Runde sind tot
        GameRegistry.Clear();
        var games = new GameObject("Games");
        games.transform.SetParent(root.transform, false);
        for (int i = 0; i < layout.Games.Count; i++)
        {
            CasinoLayoutData.GameData g = layout.Games[i];
            GameRegistry.Spawn(g.Game, g.Tier, g.Pos, g.Yaw, i, games.transform);
        }

        NpcDirector.Populate(root.transform, layout);

        // Added last, so the children they search for already exist.
        root.AddComponent<CasinoAnimator>();
        var gate = root.AddComponent<CasinoAudioGate>();
        gate.Zone = layout.AudioZone;
        CasinoLog.Info(
            $"[Builder] Casino '{layoutName}' steht: {pieces} Teile, {layout.Coins.Count} Muenz-Spots, {games.transform.childCount}/{layout.Games.Count} Spiele.");
    }

    /// <summary>Logik an die Layout-Teile hängen, anhand des Prefab-Namens.</summary>
    private static void Dress(GameObject go, string prefab)
    {
        // Prefab names without a case get no extra behaviour, and both leaderboard prefabs share
        // one display.
        switch (prefab)
        {
            case "CashierCage":
                go.AddComponent<Cashier>();
                break;
            case "WheelOfFortune":
                go.AddComponent<FortuneWheel>();
                break;
            case "JackpotBoard":
                JackpotBoardDisplay.Attach(go);
                break;
            case "Leaderboard":
            case "LeaderboardStand":
                LeaderboardDisplay.Attach(go);
                break;
        }
    }
}
