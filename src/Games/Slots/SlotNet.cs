/*
 * Replays slot spins across a Photon room. The spinning client sends the drawn outcome and its
 * three reel symbols as one reliable custom event to the other players. Each receiver looks up the
 * machine by id in SlotMachine.Registry and plays the same picture there, so no receiver draws its
 * own result. Register has to run before events can arrive, because it adds the single instance as
 * a Photon callback target.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace PeakCasino.Games.Slots
{
    /// <summary>
    /// Synchronisiert die Slots über Photon.
    ///
    /// Wer dreht, sendet die verloste Serie samt den drei Walzenständen an die anderen;
    /// diese spielen den Spin an derselben Maschine ohne Einsatz nach.
    /// </summary>
    public sealed class SlotNet : IOnEventCallback
    {
        /// <summary>
        /// OnEvent compares incoming event codes against this value and ignores every other code.
        /// </summary>
        public const byte EventCode = 183;
        /// <summary>
        /// Sent as the first payload element; OnEvent handles only this kind and logs any other.
        /// </summary>
        private const byte KindSpin = 1;

        private static SlotNet _instance;

        public static void Register()
        {
            // Calls after a successful registration do nothing, so the callback target is added
            // only once.
            if (_instance != null)
            {
                return;
            }
            _instance = new SlotNet();
            try
            {
                PhotonNetwork.AddCallbackTarget(_instance);
                CasinoLog.Info("[Slots.Net] Photon-Callback registriert.");
            }
            catch (Exception ex)
            {
                CasinoLog.Error($"[Slots.Net] Registrierung fehlgeschlagen: {ex.Message}");
                // Cleared on failure so that a later Register call can try again.
                _instance = null;
            }
        }

        /// <summary>
        /// Any exception from Photon is treated as not being in a room.
        /// </summary>
        private static bool InRoom { get { try { return PhotonNetwork.InRoom; } catch { return false; } } }

        /// <summary>Meldet einen Spin an die anderen. <paramref name="outcome"/> ist die bereits
        /// verloste Serie, <paramref name="symbols"/> sind die drei Walzenstände dazu.</summary>
        public static void SendSpin(int machineId, SlotOutcome outcome, SlotSymbol[] symbols, string spinnerName)
        {
            if (!InRoom)
            {
                return;
            }
            // A null symbols array or one with fewer than three entries throws inside this try,
            // which ends in a warning and sends nothing.
            try
            {
                // { Art, Maschinen-Id, Serie, Walze 1, Walze 2, Walze 3, Spieler }
                object[] payload = { KindSpin, machineId, (byte)outcome, (byte)symbols[0], (byte)symbols[1], (byte)symbols[2], spinnerName ?? "SCOUT" };
                // Others excludes the sending client itself. SendReliable asks Photon to deliver
                // the event rather than drop it.
                PhotonNetwork.RaiseEvent(EventCode, payload,
                    new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                    SendOptions.SendReliable);
            }
            catch (Exception ex)
            {
                CasinoLog.Warning($"[Slots.Net] Spin konnte nicht gesendet werden: {ex.Message}");
            }
        }

        public void OnEvent(EventData photonEvent)
        {
            if (photonEvent == null || photonEvent.Code != EventCode)
            {
                return;
            }
            try
            {
                // A payload that is not an object array, or is empty, is dropped without logging.
                if (!(photonEvent.CustomData is object[] data) || data.Length == 0)
                {
                    return;
                }
                // Convert.ToByte accepts any boxed numeric type; a value outside 0..255 throws and
                // is caught below.
                byte kind = Convert.ToByte(data[0]);
                if (kind == KindSpin)
                {
                    HandleSpin(data, photonEvent.Sender);
                }
                else
                {
                    CasinoLog.Debug($"[Slots.Net] Unbekannte Art {kind}.");
                }
            }
            catch (Exception ex)
            {
                // Malformed events are logged and dropped, so no exception leaves the Photon
                // callback.
                CasinoLog.Error($"[Slots.Net] Ereignis fehlerhaft: {ex}");
            }
        }

        private static void HandleSpin(object[] data, int sender)
        {
            // The payload needs all seven elements, in the same order SendSpin writes them.
            if (data.Length < 7)
            {
                return;
            }
            int id = Convert.ToInt32(data[1]);
            byte raw = Convert.ToByte(data[2]);
            // An outcome byte that matches no SlotOutcome value is dropped.
            if (!Enum.IsDefined(typeof(SlotOutcome), raw))
            {
                return;     // unbekannte Serie: nichts abspielen
            }
            var outcome = (SlotOutcome)raw;

            var symbols = new SlotSymbol[3];
            for (int i = 0; i < 3; i++)
            {
                byte rawSymbol = Convert.ToByte(data[3 + i]);
                // Symbol bytes of 9 or more are replaced with Lemon, matching the range
                // OutcomeTable.OtherThan draws from.
                symbols[i] = rawSymbol >= 9 ? SlotSymbol.Lemon : (SlotSymbol)rawSymbol;   // unbekanntes Symbol: Ersatzbild
            }

            // A missing or non-string name falls back to "SCOUT", the same default SendSpin uses.
            string name = data[6] as string ?? "SCOUT";

            // A spin for an id that has no machine here, or only a null entry, is logged and
            // skipped.
            if (!SlotMachine.Registry.TryGetValue(id, out SlotMachine machine) || machine == null)
            {
                CasinoLog.Warning($"[Slots.Net] Spin fuer unbekannte Maschine {id} (von Actor {sender}).");
                return;
            }
            CasinoLog.Debug($"[Slots.Net] Spin von Actor {sender} an Maschine {id}: {outcome}");
            // Plays the received outcome and symbols unchanged; nothing is drawn on this side.
            machine.PlaySpin(outcome, symbols, false, name);
        }
    }
}
