using PeakCasino.Games.Roulette.Localization;
using UnityEngine;

namespace PeakCasino.Games.Roulette;


/// <summary>
/// Fassade des Tisches - alles, was Katalog und Plugin brauchen.
/// </summary>
public static class RouletteGame
{
    private static bool _initialized;

    /// <summary>
    /// Baut einen Tisch und liefert das Wurzelobjekt. Beim ersten Aufruf werden Lokalisierung und
    /// Netzwerk eingerichtet. Ein vorhandener Tisch mit derselben id wird ersetzt.
    /// </summary>
    public static GameObject Spawn(int id, int tier, Vector3 position, Quaternion rotation)
    {
        // Localization and networking are set up once. Later spawns only refresh the texts.
        if (!_initialized)
        {
            _initialized = true;
            Loc.Initialize();
            RouletteNet.Register();
        }
        else
        {
            Loc.Refresh();
        }

        if (RouletteTable.Registry.TryGetValue(id, out var old) && old != null)
        {
            // Neuaufruf mit derselben id: den alten Tisch ersetzen statt einen zweiten daneben zu stellen.
            CasinoLog.Warning($"[Roulette] Tisch {id} steht schon - der alte wird ersetzt.");
            // Destroy is deferred to the end of the frame, so the old table still exists while the
            // new one is built.
            Object.Destroy(old.gameObject);
        }

        var table = TableBuilder.Build(id, tier, position, rotation);
        CasinoLog.Info($"[Roulette] Tisch {id} aufgebaut (Stufe {table.Tier}, Chip = {table.ChipValue}) bei {position}.");

        return table.gameObject;
    }
}
