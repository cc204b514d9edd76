using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Games;

/// <summary>
/// Hebt Interaction.instance.distance an, solange der Spieler nahe an
/// mindestens einem Tisch steht, und setzt danach genau den Altwert zurueck.
/// </summary>
internal static class InteractionRange
{
    /// <summary>
    /// Used when the wheel has never been extended; any larger current value is kept by Mathf.Max
    /// below.
    /// </summary>
    private const float Extended = 3.4f;
    private const float GameDefault = 2f;

    /// <summary>
    /// Set of table ids, so a table reporting "near" twice still counts once; the range stays
    /// extended while any id remains.
    /// </summary>
    private static readonly HashSet<int> NearTables = new HashSet<int>();
    private static float _original = -1f;
    private static bool _extended;

    /// <summary>Tische melden Eintritt und Austritt.</summary>
    public static void Report(int tableId, bool near)
    {
        if (near) NearTables.Add(tableId);
        else NearTables.Remove(tableId);
        Apply();
    }

    public static void Forget(int tableId)
    {
        if (NearTables.Remove(tableId)) Apply();
    }

    private static void Apply()
    {
        try
        {
            Interaction inst = Interaction.instance;
            // An extension ends with the instance it was made on (a scene change destroys it), so a
            // new instance starts from its own value; the next Report or Forget tries the switch again.
            if (inst == null) { _extended = false; return; }
            bool want = NearTables.Count > 0;
            // Acts only on a change of state, so _original is taken once per extension and never
            // overwritten with the extended value.
            if (want == _extended) return;
            if (want)
            {
                // Ein Wert ab 3.39 gilt als schon erweitert: dann den Spielstandard merken.
                _original = inst.distance < 3.39f ? inst.distance : GameDefault;
                inst.distance = Mathf.Max(inst.distance, Extended);
            }
            else if (_original > 0f)
            {
                inst.distance = _original;
            }
            _extended = want;
        }
        catch (System.Exception ex)
        {
            CasinoLog.Debug("[Range] " + ex.Message);
        }
    }
}
