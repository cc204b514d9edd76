/*
 * Places slot machines by building them through SlotMachineBuilder and replacing any machine
 * already registered under the same id. The first spawn also registers the Photon spin sync and
 * initializes localization, so both are in place once a machine exists. SpawnJackpot reuses Spawn
 * with the Gold tier and then flags the result as a jackpot machine.
 */
using PeakCasino.Games.Slots;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PeakCasino.Games.Slots
{
    /// <summary>Einstieg des Slots-Spiels: stellt Maschinen auf.</summary>
    public static class SlotsGame
    {
        private static bool _initialized;

        /// <summary>Baut eine Maschine; eine bereits vorhandene mit derselben Id wird ersetzt.</summary>
        public static GameObject Spawn(int id, int tier, Vector3 position, Quaternion rotation)
        {
            // Runs before building, so network sync and texts are set up even for the very first
            // machine.
            EnsureInitialized();
            MachineTier t = TierInfo.FromInt(tier);

            if (SlotMachine.Registry.TryGetValue(id, out SlotMachine existing)
                && existing != null)
            {
                CasinoLog.Warning($"[Slots] Maschine {id} stand schon - wird ersetzt.");
                // The old entry is removed from the registry right away, because Object.Destroy
                // only takes effect later in the frame.
                SlotMachine.Registry.Remove(id);
                Object.Destroy(existing.gameObject);
            }

            // Exceptions while building are logged and turned into a null result instead of
            // reaching the caller.
            try
            {
                SlotMachine m = SlotMachineBuilder.Build(id, t, position, rotation);
                if (m == null)
                {
                    return null;
                }
                CasinoLog.Debug($"[Slots] Maschine {id} ({t}) bei {position} aufgestellt.");
                return m.gameObject;
            }
            catch (System.Exception ex)
            {
                CasinoLog.Error($"[Slots] Maschine {id} ({t}) konnte nicht gebaut werden: {ex}");
                return null;
            }
        }

        /// <summary>Stellt eine Jackpot-Maschine der Stufe Gold auf.</summary>
        public static GameObject SpawnJackpot(int id, Vector3 position, Quaternion rotation)
        {
            // The jackpot machine is a normal Gold machine built through Spawn, so replacing an
            // existing id works the same way.
            GameObject go = Spawn(id, (int)MachineTier.Gold, position, rotation);
            if (go == null)
            {
                return null;
            }
            SlotMachine m = go.GetComponent<SlotMachine>();
            if (m != null)
            {
                m.IsJackpot = true;
                // Texts are refreshed after IsJackpot is set, so that they reflect the jackpot
                // flag.
                m.RefreshTexts();      // Texte neu setzen
            }
            return go;
        }

        /// <summary>Verdrahtet Synchronisation und Texte, sobald die erste Maschine gebaut wird.</summary>
        private static void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }
            // The flag is set before the calls, so a failed SlotNet.Register is not retried from
            // here on later spawns.
            _initialized = true;
            SlotNet.Register();
            PeakCasino.Games.Slots.Localization.Loc.Initialize();
        }
    }
}
