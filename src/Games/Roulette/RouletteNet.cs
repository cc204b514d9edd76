/*
 * Relays roulette table actions between players as Photon events under one event code, each
 * payload an object array starting with an action kind and a table id. Send methods build these
 * arrays and raise them reliably, doing nothing outside a room; OnEvent, registered once through
 * Register, looks up the table in RouletteTable.Registry and dispatches by kind. Spin results and
 * patron bets and states are accepted only from the current MasterClient, and spin and
 * patron-state requests are addressed to the host, which acts on them only while it is the
 * authority. Player bets go to all other clients without a sender check.
 */
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

namespace PeakCasino.Games.Roulette;


/// <summary>
/// Multiplayer fuer den Tisch ueber Photon-Ereignisse. Der Host (MasterClient) ist die Autoritaet;
/// ohne Raum gilt der lokale Spieler als Autoritaet und es wird nichts gesendet.
///
/// Jedes Ereignis traegt {Art, Tisch-id, ...}; unbekannte Tische und Arten werden ignoriert.
/// </summary>
public sealed class RouletteNet : IOnEventCallback
{
    /// <summary>
    /// OnEvent drops every event with a different code, so other traffic on Photon events passes
    /// through untouched.
    /// </summary>
    public const byte EventCode = 184;

    /// <summary>
    /// Action kinds travel as the first payload element; sender and receiver rely on the same
    /// values.
    /// </summary>
    private const byte KindBet = 1;
    private const byte KindSpinRequest = 2;
    private const byte KindSpin = 3;
    private const byte KindPatronBet = 4;
    private const byte KindPatronState = 5;
    private const byte KindPatronStateRequest = 6;

    /// <summary>
    /// Non-null only after a successful registration.
    /// </summary>
    private static RouletteNet _instance;

    public static void Register()
    {
        // Repeated calls keep the existing callback target, so events are not delivered twice.
        if (_instance != null)
        {
            return;
        }

        _instance = new RouletteNet();
        try
        {
            PhotonNetwork.AddCallbackTarget(_instance);
            CasinoLog.Info("[Roulette/Net] Photon-Callback registriert.");
        }
        catch (System.Exception exception)
        {
            CasinoLog.Error($"[Roulette/Net] Registrierung fehlgeschlagen: {exception.Message}");
            // Cleared so that a later Register call tries again.
            _instance = null;
        }
    }

    public static bool IsAuthority
    {
        get
        {
            try
            {
                // Outside a room every client is its own authority; inside one only the
                // MasterClient is.
                return !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;
            }
            catch
            {
                return true; // ohne Netz ist der lokale Spieler die Autoritaet.
            }
        }
    }

    public static int LocalActor
    {
        get
        {
            try
            {
                return PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : 0;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>Photon-Nickname des lokalen Spielers, auf 14 Zeichen gekuerzt, sonst "SCOUT".</summary>
    public static string LocalName
    {
        get
        {
            try
            {
                var nick = PhotonNetwork.LocalPlayer?.NickName;
                if (!string.IsNullOrWhiteSpace(nick))
                {
                    // A 20-character nickname keeps its first 14 characters.
                    return nick.Length > 14 ? nick.Substring(0, 14) : nick;
                }
            }
            catch { }
            // Also used for an empty or whitespace nickname, a missing local player or a Photon
            // exception.
            return "SCOUT";
        }
    }

    /// <summary>Ob ein Ereignis vom aktuellen Host (MasterClient) stammt.</summary>
    private static bool FromMaster(int sender)
    {
        try
        {
            var master = PhotonNetwork.MasterClient;
            // Compared with the current MasterClient, so after a host change events from the
            // previous host are rejected.
            return master != null && master.ActorNumber == sender;
        }
        catch
        {
            return false;
        }
    }

    private static void Raise(object[] content, ReceiverGroup receivers)
    {
        Raise(content, new RaiseEventOptions { Receivers = receivers });
    }

    private static void Raise(object[] content, RaiseEventOptions options)
    {
        try
        {
            // Without a room nothing is sent and local play continues without network traffic.
            if (!PhotonNetwork.InRoom)
            {
                return;
            }

            PhotonNetwork.RaiseEvent(EventCode, content, options, SendOptions.SendReliable);
        }
        catch (System.Exception exception)
        {
            // content[0] is the action kind, identifying which message failed.
            CasinoLog.Warning($"[Roulette/Net] Senden fehlgeschlagen ({content[0]}): {exception.Message}");
        }
    }

    public static void SendBet(int tableId, byte key, int count, string name)
    {
        // A null name becomes "SCOUT", the same fallback the receiver uses.
        Raise(new object[] { KindBet, tableId, key, count, name ?? "SCOUT" }, ReceiverGroup.Others);
    }

    public static void SendSpinRequest(int tableId)
    {
        // Only the MasterClient receives the request.
        Raise(new object[] { KindSpinRequest, tableId }, ReceiverGroup.MasterClient);
    }

    public static void SendSpin(int tableId, int number)
    {
        Raise(new object[] { KindSpin, tableId, number }, ReceiverGroup.Others);
    }

    public static void SendPatronBet(int tableId, int index, byte key, int count)
    {
        Raise(new object[] { KindPatronBet, tableId, index, key, count }, ReceiverGroup.Others);
    }

    /// <summary>Verteilt den Stand eines Stuhls an alle anderen oder gezielt an einen Actor.</summary>
    public static void SendPatronState(int tableId, int index, bool playing, int toActor = 0)
    {
        var content = new object[] { KindPatronState, tableId, index, playing };
        // A positive actor number targets that single player, as when answering a late joiner; 0
        // broadcasts to all others.
        if (toActor > 0)
        {
            Raise(content, new RaiseEventOptions { TargetActors = new[] { toActor } });
        }
        else
        {
            Raise(content, ReceiverGroup.Others);
        }
    }

    /// <summary>Spaeterkommer fragt beim Host nach.</summary>
    public static void SendPatronStateRequest(int tableId)
    {
        Raise(new object[] { KindPatronStateRequest, tableId }, ReceiverGroup.MasterClient);
    }

    public void OnEvent(EventData photonEvent)
    {
        if (photonEvent == null || photonEvent.Code != EventCode)
        {
            return;
        }

        try
        {
            // Payloads that are not object arrays or lack kind and table id are ignored.
            var content = photonEvent.CustomData as object[];
            if (content == null || content.Length < 2)
            {
                return;
            }

            // Convert accepts whichever boxed numeric type the payload arrives as.
            var kind = System.Convert.ToByte(content[0]);
            int tableId = System.Convert.ToInt32(content[1]);
            RouletteTable table;
            // Events for tables not registered locally, for example not built yet, are logged and
            // dropped.
            if (!RouletteTable.Registry.TryGetValue(tableId, out table) || table == null)
            {
                CasinoLog.Debug($"[Roulette/Net] Ereignis {kind} fuer unbekannten Tisch {tableId} (von Actor {photonEvent.Sender}).");
                return;
            }

            switch (kind)
            {
                case KindBet: // {art, tisch, feld, menge, name}
                    if (content.Length < 5)
                    {
                        return;
                    }
                    // A missing or non-string name falls back to "SCOUT"; the actor number comes
                    // from Photon's sender field, not from the payload.
                    table.ApplyBet(photonEvent.Sender, content[4] as string ?? "SCOUT",
                                    System.Convert.ToByte(content[2]), System.Convert.ToInt32(content[3]));
                    break;

                case KindSpinRequest: // {art, tisch} - Bitte um einen Dreh beim Host
                    // Checked again on receipt, so a client that is not the authority ignores the
                    // request.
                    if (IsAuthority)
                    {
                        table.MasterSpin();
                    }
                    break;

                case KindSpin: // {art, tisch, zahl}
                    // Spin results are applied only when they come from the current host.
                    if (content.Length < 3 || !FromMaster(photonEvent.Sender))
                    {
                        return;
                    }
                    table.PlaySpin(System.Convert.ToInt32(content[2]));
                    break;

                case KindPatronBet: // {art, tisch, stuhl, feld, menge}
                    if (content.Length < 5 || !FromMaster(photonEvent.Sender))
                    {
                        return;
                    }
                    // When the table has no Patrons the event is dropped without a log entry.
                    table.Patrons?.ApplyBet(
                        System.Convert.ToInt32(content[2]),
                        System.Convert.ToByte(content[3]),
                        System.Convert.ToInt32(content[4]));
                    break;

                case KindPatronState: // {art, tisch, stuhl, spielt}
                    if (content.Length < 4 || !FromMaster(photonEvent.Sender))
                    {
                        return;
                    }
                    table.Patrons?.ApplyState(
                        System.Convert.ToInt32(content[2]),
                        System.Convert.ToBoolean(content[3]));
                    break;

                case KindPatronStateRequest:
                    if (IsAuthority)
                    {
                        // The requesting actor's number is passed on to SendStates.
                        table.Patrons?.SendStates(photonEvent.Sender);
                    }
                    break;

                default:
                    CasinoLog.Debug($"[Roulette/Net] Unbekannte Art {kind}.");
                    break;
            }
        }
        catch (System.Exception exception)
        {
            // The full exception, stack trace included, is logged; a malformed event ends here and
            // does not stop later events.
            CasinoLog.Error($"[Roulette/Net] Ereignis fehlerhaft: {exception}");
        }
    }
}
