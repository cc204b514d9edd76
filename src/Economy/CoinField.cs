/*
 * Manages the hall's coin spots: shows them, detects pickups by the local player, and keeps all
 * clients in step. The authority client decides who gets a coin. It starts respawn timers and
 * broadcasts the full availability array whenever it changes. Other clients hide a coin as soon as
 * they touch it and send a claim. The master answers with Take, a state broadcast and a grant to
 * the claimer, or, if the coin is already gone, with state for that one player only. ApplyState
 * copies received state and clears respawn timers, so a client that later becomes the authority
 * starts fresh timers.
 */
using System;
using System.Collections.Generic;
using PeakCasino.Layout;
using PeakCasino.Net;
using UnityEngine;
using Zorro.Core;
using Random = UnityEngine.Random;

namespace PeakCasino.Economy
{
    /// <summary>
    /// Die Muenzfelder der Halle. Jede Muenze ist im ganzen Raum nur einmal vorhanden
    /// und hat einen festen Wert; der Master vergibt sie.
    /// Eine gesammelte Muenze erscheint nach einer Weile an derselben Stelle wieder.
    /// </summary>
    public sealed class CoinField : MonoBehaviour
    {
        /// <summary>
        /// Set in Setup. OnDestroy clears it only while it still points to this field, so a newer
        /// field is not unregistered by an older one.
        /// </summary>
        public static CoinField Instance { get; private set; }

        /// <summary>
        /// Horizontal pickup distance. The vertical tolerance of 2.2 units is checked separately in
        /// TryCollect.
        /// </summary>
        const float PickupRadius = 1.1f;
        const float RespawnMin = 6f;
        const float RespawnMax = 14f;

        /// <summary>
        /// Spot positions, values and visuals are parallel lists with one entry per spot. The
        /// arrays below use the same index.
        /// </summary>
        readonly List<Vector3> _spots = new List<Vector3>();
        readonly List<int> _values = new List<int>();
        readonly List<GameObject> _visuals = new List<GameObject>();
        bool[] _available = new bool[0];
        float[] _respawnAt = new float[0];
        /// <summary>
        /// Time of this client's last claim for each spot, used to send at most one claim per
        /// second.
        /// </summary>
        float[] _claimedAt = new float[0];

        public static CoinField Create(Transform parent, IReadOnlyList<CasinoLayoutData.CoinData> spots)
        {
            var go = new GameObject("CoinField");
            go.transform.SetParent(parent, false);
            var field = go.AddComponent<CoinField>();
            field.Setup(spots);
            return field;
        }

        void Setup(IReadOnlyList<CasinoLayoutData.CoinData> spots)
        {
            Instance = this;
            foreach (CasinoLayoutData.CoinData spot in spots)
            {
                _spots.Add(spot.Pos);
                _values.Add(spot.Value);
            }
            _available = new bool[_spots.Count];
            _respawnAt = new float[_spots.Count];
            _claimedAt = new float[_spots.Count];

            for (int i = 0; i < _spots.Count; i++)
            {
                // Modell aus dem Bundle, sonst eine flache Scheibe
                GameObject visual;
                // Looks for the spot's own model kind first, then a generic coin pickup, then
                // falls back to a primitive.
                GameObject prefab = CasinoBundle.Get(spots[i].Kind) ?? CasinoBundle.Get("CoinPickup");
                if (prefab != null)
                    visual = Instantiate(prefab, _spots[i], Quaternion.Euler(0f, i * 37f, 0f), transform);
                else
                {
                    visual = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    // The collider is removed so the disc does not block movement. Pickup is by
                    // distance only.
                    Destroy(visual.GetComponent<Collider>());
                    visual.transform.SetParent(transform, false);
                    visual.transform.position = _spots[i] + Vector3.up * 0.01f;
                    // A thin disc 0.12 wide, raised 0.01 above the spot to keep it from sinking
                    // into the floor.
                    visual.transform.localScale = new Vector3(0.12f, 0.006f, 0.12f);
                }
                visual.name = "Coin_" + i;
                _visuals.Add(visual);

                // vor der ersten Abstimmung zeigt niemand eine Muenze an, die
                // vielleicht schon weg ist - die naechste Synchronisation
                // haelt es fest
                _available[i] = PeakCasino.Net.CasinoNet.IsAuthority;
                visual.SetActive(_available[i]);
            }

            // Non-authority clients start with every coin hidden and ask for the real state.
            if (!PeakCasino.Net.CasinoNet.IsAuthority)
                PeakCasino.Net.CasinoNet.RequestCoinState();
            CasinoLog.Info($"[Coins] {_spots.Count} Spots (" +
                           $"{(PeakCasino.Net.CasinoNet.IsAuthority ? "vergebe selbst" : "frage den Master")}).");
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        void Update()
        {
            bool authority = CasinoNet.IsAuthority;

            if (authority)
            {
                // der Master laesst Muenzen wieder erscheinen
                RespawnDue();
            }

            TryCollect(authority);
        }

        /// <summary>
        /// Trace: after ApplyState a taken coin has _respawnAt = 0. Time.time &lt; 0 fails, so the
        /// first pass sets a timer of 6 to 14 seconds. Once that time has passed, the coin becomes
        /// available again.
        /// </summary>
        void RespawnDue()
        {
            bool changed = false;
            for (int i = 0; i < _spots.Count; i++)
            {
                if (_available[i] || Time.time < _respawnAt[i]) continue;
                if (_respawnAt[i] <= 0f)
                {
                    // Wartezeit noch nicht gestartet - jetzt beginnen
                    _respawnAt[i] = Time.time + Random.Range(RespawnMin, RespawnMax);
                    continue;
                }
                SetAvailable(i, true);
                changed = true;
            }
            // The whole array is sent once per frame, and only if at least one coin reappeared.
            if (changed) CasinoNet.SendCoinState(_available);
        }

        void TryCollect(bool authority)
        {
            Character me = Character.localCharacter;
            if (me == null || me.data == null || me.data.dead) return;

            Vector3 pos = me.Center;
            for (int i = 0; i < _spots.Count; i++)
            {
                if (!_available[i]) continue;
                Vector3 coin = _spots[i];
                // Coins more than 2.2 units above or below the player's centre are ignored, so
                // floors at other heights do not pick them up.
                if (Mathf.Abs(pos.y - coin.y) > 2.2f) continue;
                Vector2 d = new Vector2(pos.x - coin.x, pos.z - coin.z);
                // Squared distances are compared. A horizontal offset of 1.0 gives 1.0, which is
                // within 1.21, so the coin is collected.
                if (d.sqrMagnitude > PickupRadius * PickupRadius) continue;

                if (authority)
                {
                    Take(i);                          // eigene Muenzen sofort quittieren
                    CasinoNet.SendCoinState(_available);
                    Grant(_values[i]);
                }
                else if (Time.time - _claimedAt[i] > 1f)
                {
                    _claimedAt[i] = Time.time;
                    // The coin is hidden locally right away. If the master refuses, the state it
                    // sends back decides what this client shows.
                    SetAvailable(i, false);           // direkt entfernen, den Master fragen
                    CasinoNet.ClaimCoin(i);
                }
            }
        }

        void Take(int i)
        {
            SetAvailable(i, false);
            // The respawn timer starts immediately, so RespawnDue will not start it a second time.
            _respawnAt[i] = Time.time + Random.Range(RespawnMin, RespawnMax);
        }

        static void Grant(int value)
        {
            // The coin value goes into Wallet, which also mirrors it to the player's network
            // properties.
            Wallet.AddCoins(value);
            CasinoAudio.PlayUi(CasinoAudio.Coin, 0.8f);
            Toast.Show(Localization.Loc.T("toast.coin", value, Wallet.Coins));
        }

        void SetAvailable(int i, bool on)
        {
            _available[i] = on;
            if (_visuals[i] != null) _visuals[i].SetActive(on);
        }

        /// <summary>Master: ein Spieler will eine Muenze.</summary>
        public void HandleClaim(int spot, int actor)
        {
            // Out-of-range spots are ignored. For a coin that is already gone, only the claimer
            // gets the current state, and no coins are granted.
            if (spot < 0 || spot >= _spots.Count) return;
            if (!_available[spot])
            {
                CasinoNet.SendCoinState(_available, actor);
                return;
            }
            Take(spot);
            CasinoNet.SendCoinState(_available);
            // Everyone is told the coin is gone before the claimer gets its value.
            CasinoNet.GrantCoin(spot, actor);
        }

        /// <summary>Der wirklich Einsammelnde legt die Muenze hinein.</summary>
        public void ReceiveGrant(int spot)
        {
            // An out-of-range spot index is still paid out, at a value of 1 coin.
            Grant(spot >= 0 && spot < _values.Count ? _values[spot] : 1);
        }

        public void ApplyState(bool[] available)
        {
            if (available == null) return;
            // Stops at the shorter array, so a state with a different spot count never indexes out
            // of range.
            for (int i = 0; i < _spots.Count && i < available.Length; i++)
            {
                if (_available[i] == available[i]) continue;
                SetAvailable(i, available[i]);
                if (!available[i]) _respawnAt[i] = 0f;   // die Wartezeit beginnt erst beim Master
            }
        }

        /// <summary>
        /// Sends the full availability array to the given actor only.
        /// </summary>
        public void SendStateTo(int actor)
        {
            CasinoNet.SendCoinState(_available, actor);
        }
    }
}
