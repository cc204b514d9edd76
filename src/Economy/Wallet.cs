using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace PeakCasino.Economy
{
    /// <summary>
    /// The two in-run currencies. Stored as Photon player custom properties so the hall's
    /// leaderboard can show the chips of everyone in the room. The local values are
    /// re-read whenever the room changes.
    /// </summary>
    public static class Wallet
    {
        public const string CoinsKey = "pcas.coins";
        public const string ChipsKey = "pcas.chips";

        /// <summary>Chips per coin when exchanging.</summary>
        public const int ChipsPerCoin = 10;

        static int _coins;
        static int _chips;
        static string _room;

        public static event Action Changed;

        /// <summary>
        /// Every read checks for a room change first, so values from another room are never
        /// returned.
        /// </summary>
        public static int Coins { get { Sync(); return _coins; } }
        public static int Chips { get { Sync(); return _chips; } }

        /// <summary>Re-read from the player properties whenever the room changes.</summary>
        static void Sync()
        {
            string room = null;
            try
            {
                if (PhotonNetwork.InRoom) room = PhotonNetwork.CurrentRoom.Name;
            }
            catch { room = null; }
            // In the same room, the cache stays in use and the properties aren't re-read.
            if (room == _room) return;
            _room = room;
            _coins = ReadProperty(CoinsKey);
            _chips = ReadProperty(ChipsKey);
            CasinoLog.Info($"[Wallet] Neue Lobby ({room ?? "offline"}): {_coins} Muenzen, {_chips} Chips.");
        }

        static int ReadProperty(string key)
        {
            try
            {
                // Offline, the wallet starts at 0 and is kept only locally.
                if (!PhotonNetwork.InRoom) return 0;
                // Missing or non-int values count as 0.
                return PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue(key, out object v) && v is int i ? i : 0;
            }
            catch { return 0; }
        }

        /// <summary>Chips of ANY player (for the leaderboard). Own wallet read locally.</summary>
        public static int ChipsOf(Photon.Realtime.Player player)
        {
            try
            {
                // The own row comes from the local cache rather than the mirrored property.
                if (player.IsLocal) return Chips;
                return player.CustomProperties.TryGetValue(ChipsKey, out object v) && v is int i ? i : 0;
            }
            catch { return 0; }
        }

        static void Write(int coins, int chips)
        {
            Sync();
            // Both balances are clamped at 0, so AddChips with a large negative amount empties the
            // balance rather than overdrawing it.
            _coins = Math.Max(0, coins);
            _chips = Math.Max(0, chips);
            try
            {
                if (PhotonNetwork.InRoom)
                    PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable
                    {
                        [CoinsKey] = _coins,
                        [ChipsKey] = _chips
                    });
            }
            catch (Exception e)
            {
                CasinoLog.Warning("[Wallet] Spiegeln nach Photon fehlgeschlagen: " + e.Message);
            }
            // A failing subscriber is logged and doesn't break the caller.
            try { Changed?.Invoke(); } catch (Exception e) { CasinoLog.Error($"[Wallet] {e}"); }
        }

        public static void AddCoins(int amount)
        {
            Write(Coins + amount, Chips);
            CasinoLog.Info($"[Wallet] +{amount} Muenze(n) -> {_coins} Muenzen, {_chips} Chips");
        }

        /// <summary>Cash out: all coins -> chips at the x10 rate. Returns chips gained.</summary>
        public static int ExchangeAllCoins()
        {
            int coins = Coins;
            if (coins <= 0) return 0;
            // 7 coins become 70 chips, and the coin balance goes to 0.
            int chips = coins * ChipsPerCoin;
            Write(0, Chips + chips);
            CasinoLog.Info($"[Wallet] {coins} Muenzen -> {chips} Chips (jetzt {_chips})");
            return chips;
        }

        public static void AddChips(int amount)
        {
            Write(Coins, Chips + amount);
        }

        public static bool TrySpend(int amount)
        {
            // Negative amounts are refused. Spending the exact balance is allowed and leaves 0.
            if (amount < 0 || Chips < amount) return false;
            Write(Coins, Chips - amount);
            return true;
        }
    }
}
