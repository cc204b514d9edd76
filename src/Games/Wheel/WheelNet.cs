/*
 * Shares wheel results with the other players through Photon event 186 and hands received ones to
 * FortuneWheel.RemoteSpin; Register adds one static listener the first time any wheel wakes.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace PeakCasino.Games.Wheel;

/// <summary>
/// Ergebnis eines Gluecksradspins an die Mitspieler im Raum (Eventcode 186).
/// </summary>
public sealed class WheelNet : IOnEventCallback
{
    public const byte EventCode = 186;
    private static WheelNet _instance;

    public static void Register()
    {
        if (_instance != null) return;
        _instance = new WheelNet();
        // On failure the instance is cleared, so a later Register tries again.
        try { PhotonNetwork.AddCallbackTarget(_instance); }
        catch (System.Exception ex) { CasinoLog.Error("[Wheel] Registrierung fehlgeschlagen: " + ex.Message); _instance = null; }
    }

    public static void SendSpin(int wheelId, int segment)
    {
        try
        {
            if (!PhotonNetwork.InRoom) return;
            // The payload order, wheel Id then segment, must match OnEvent; Others keeps the
            // sender from replaying its own spin.
            PhotonNetwork.RaiseEvent(EventCode, new object[] { wheelId, segment },
                new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
        }
        catch (System.Exception ex) { CasinoLog.Warning("[Wheel] Senden fehlgeschlagen: " + ex.Message); }
    }

    public void OnEvent(EventData photonEvent)
    {
        if (photonEvent.Code != EventCode) return;
        try
        {
            // Malformed payloads are dropped; wrong element types throw and are logged.
            if (!(photonEvent.CustomData is object[] data) || data.Length < 2) return;
            FortuneWheel.RemoteSpin((int)data[0], (int)data[1]);
        }
        catch (System.Exception ex) { CasinoLog.Error($"[Wheel] Ereignis fehlerhaft: {ex}"); }
    }
}
