using System;
using ExitGames.Client.Photon;
using PeakCasino.Net;
using Photon.Pun;
using Photon.Realtime;

namespace PeakCasino.Games.Slots;

/// <summary>
/// Der gemeinsame Topf aller Automaten. Lebt in den Raumeigenschaften, damit
/// jeder Automat weiterzaehlt, was ein anderer angesammelt hat.
/// </summary>
public static class JackpotPot
{
    public const string RoomKey = "pcas.pot";

    public const int SpinPrice = 20;

    /// <summary>Was ein Jackpot leer zurueckbleibt.</summary>
    public const int Seed = 250;

    /// <summary>Was ein verlorener Durchgang beisteuert.</summary>
    public const int Contribution = 2;

    /// <summary>Obergrenze des Topfes.</summary>
    public const int Cap = Seed * 10;

    public static int Current
    {
        get
        {
            try
            {
                if (!PhotonNetwork.InRoom) return _offline;
                // A room without the key reads as Seed.
                return (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(RoomKey, out var v) && v is int i)
                    ? i : Seed;
            }
            catch { return _offline; }
        }
    }

    // Nur der Host schreibt den Topf.
    public static void Record(SlotOutcome outcome)
    {
        // Other clients only read the value through the room properties.
        if (!CasinoNet.IsAuthority) return;

        // Ein Jackpot setzt den Topf zurueck, sonst waechst er bis zum Deckel.
        int next = outcome == SlotOutcome.Jackpot
            ? Seed
            : Math.Min(Cap, Current + Contribution);

        try
        {
            if (PhotonNetwork.InRoom)
                PhotonNetwork.CurrentRoom.SetCustomProperties(
                    new Hashtable { [RoomKey] = next }, null, null);
            else
                _offline = next;          // Einzelspiel: den Topf wenigstens mitzaehlen
        }
        catch (Exception ex)
        {
            CasinoLog.Warning("[Jackpot] Topf nicht gespeichert: " + ex.Message);
            // Current still reads the room property while in a room; _offline is used only outside
            // one.
            _offline = next;
        }

        if (outcome == SlotOutcome.Jackpot)
            CasinoLog.Info($"[Jackpot] Ausgezahlt, Topf beginnt wieder bei {Seed}.");
    }
    private static int _offline = Seed;
}
