/*
 * Runs one roulette table: it takes chip bets from the local player and through ApplyBet, counts
 * down a betting window, animates a spin to a given number, settles and shows the winners, then
 * clears the table for the next round. State moves from Idle to Betting on the first accepted bet,
 * to Spinning when SpinRoutine starts, to Result after settlement, and back to Idle. Bets are only
 * accepted in Idle and Betting. The authority client draws the number in MasterSpin, sends it with
 * RouletteNet.SendSpin and plays it through PlaySpin, and settlement is computed locally from that
 * number and the bet list. Update drives the idle wheel, the countdown and automatic spin, the
 * lamps, patron ticks, audio routing and the range report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PeakCasino.Economy;
using PeakCasino.Games.Roulette.Localization;
using TMPro;
using UnityEngine;

namespace PeakCasino.Games.Roulette
{
    /// <summary>
    /// Initialize has to be called after the builder has wired the scene fields, because it
    /// registers the table, creates Patrons and captures the marquee light's base values.
    /// </summary>
    public class RouletteTable : MonoBehaviour
    {
        public enum TableState { Idle, Betting, Spinning, Result }

        /// <summary>
        /// The ball starts each spin at this local offset on BallPivot: this radius along the local
        /// x axis, at this height.
        /// </summary>
        private const float BallTrackRadius = 0.385f;
        private const float BallTrackHeight = 0.1655f;
        /// <summary>
        /// Total ball animation time: 5.46 s on the track, and the remaining 1.54 s for the drop
        /// into the pocket.
        /// </summary>
        private const float SpinSeconds = 7f;
        /// <summary>
        /// Length of the Result phase: 2.5 s with the number shown, then 4.5 s with the winners
        /// line, before the table resets.
        /// </summary>
        private const float ResultSeconds = 7f;
        /// <summary>
        /// Lower bound for the betting window, and also the shortest time left after any new bet.
        /// </summary>
        public const float MinSecondsAfterBet = 5f;
        /// <summary>
        /// These volumes are multiplied by RouletteAudio.Volume, or by AttractVolume for the
        /// ambient melody.
        /// </summary>
        private const float AmbientVolume = 0.1f;
        private const float OneShotVolume = 0.5f;
        private const float LoopVolume = 0.35f;

        /// <summary>
        /// Tables by Id. Initialize overwrites the entry, and OnDestroy removes it only if it still
        /// points to this table, so a newer table with the same Id stays registered.
        /// </summary>
        public static readonly Dictionary<int, RouletteTable> Registry =
            new Dictionary<int, RouletteTable>();

        /// <summary>
        /// One entry per actor and key. Chips counts the bets, while ChipObjects holds the spawned
        /// visuals and can be shorter if a chip could not be spawned.
        /// </summary>
        public sealed class BetEntry
        {
            public int Actor;
            public string Name;
            /// <summary>
            /// Index below RouletteRules.KeyCount that is also the lookup key in Anchors; the spin
            /// code treats key 0 as a bet on zero and uses the winning number cast to byte as its
            /// anchor key.
            /// </summary>
            public byte Key;
            public int Chips;
            public readonly List<GameObject> ChipObjects = new List<GameObject>();
        }

        /// <summary>
        /// Id ties the table to Registry, network messages and InteractionRange; Tier picks the
        /// chip value and, from 4 up, the VIP title.
        /// </summary>
        public int Id;
        public int Tier;

        // --- Szene (Builder verdrahtet) --------------------------------
        public Transform WheelPivot;
        public Transform BallPivot;
        public Transform Ball;
        public Transform Dolly;
        public GameObject ChipPrefab;
        public Material ChipMaterial;
        public Renderer[] Lights;
        public Material LightOff;
        public Material LightOn;
        public Material LightBright;
        public TMP_Text TitleText;
        public TMP_Text MessageText;
        public AudioSource Audio;
        public AudioSource LoopAudio;
        public AudioSource AmbientAudio;
        public Light MarqueeLight;
        /// <summary>
        /// Bet key to the transform where chips for that key stack; also used to place Dolly on the
        /// winning number.
        /// </summary>
        public Dictionary<byte, Transform> Anchors = new Dictionary<byte, Transform>();

        // --- Zustand ---------------------------------------------------
        public TableState State { get; private set; }
        public int Round { get; private set; }
        public int LastNumber { get; private set; } = -1;
        public RoulettePatronPlay Patrons { get; private set; }

        /// <summary>
        /// Kept in the order of each actor's first bet on each key; cleared only by ClearBets at
        /// the end of a round.
        /// </summary>
        private readonly List<BetEntry> _bets = new List<BetEntry>();
        /// <summary>
        /// One material instance per actor, reused for all of that actor's chips.
        /// </summary>
        private readonly Dictionary<int, Material> _chipMaterials =
            new Dictionary<int, Material>();
        /// <summary>
        /// Time.time at which betting closes and the authority spins.
        /// </summary>
        private float _betsCloseAt;

        public IReadOnlyList<BetEntry> Bets => _bets;
        public bool HasBets => _bets.Count > 0;

        /// <summary>Solange noch Einsätze angenommen werden (auch für NPCs).</summary>
        public bool BetsOpen => State == TableState.Idle || State == TableState.Betting;
        /// <summary>Verbleibende Sekunden, bis die Kugel rollt (0 wenn nicht Betting).</summary>
        public float BetsCloseIn => State == TableState.Betting
            ? Mathf.Max(0f, _betsCloseAt - Time.time) : 0f;

        /// <summary>
        /// Value of one chip at this tier; bets are counted in chips and multiplied by this for
        /// payment and display.
        /// </summary>
        public int ChipValue => Stakes.TableChip(Tier);

        public void Initialize()
        {
            // Registers under Id, replacing any earlier table with the same Id.
            Registry[Id] = this;
            Patrons = new RoulettePatronPlay(this);
            RefreshTexts();
            // Matched by the unsubscribe in OnDestroy.
            Loc.LanguageChanged += RefreshTexts;

            if (MarqueeLight != null)
            {
                // Base intensity and colour that UpdateLights scales and tints every frame.
                _marqueeLightBase = MarqueeLight.intensity;
                _marqueeLightColor = MarqueeLight.color;
            }
            if (AmbientAudio != null)
            {
                try
                {
                    AmbientAudio.clip = RouletteAudio.Attract;
                    // Starts the melody at a random point within the first 5.9 seconds, so tables
                    // initialized together do not play in step.
                    AmbientAudio.time = UnityEngine.Random.Range(0f, 5.9f);
                    AmbientAudio.Play();
                }
                catch (Exception e) { CasinoLog.Debug("[Roulette/Audio] Lockmelodie: " + e.Message); }
            }
            // Idle wheel speed in degrees per second; Update eases back to this value outside a
            // spin.
            _wheelSpeed = 12f;
        }

        private void OnDestroy()
        {
            InteractionRange.Forget(Id);
            Loc.LanguageChanged -= RefreshTexts;
            if (Registry.TryGetValue(Id, out var reg) && reg == this) Registry.Remove(Id);
        }

        public void RefreshTexts()
        {
            if (TitleText != null)
                TitleText.text = Loc.T(Tier >= 4 ? "table.name.vip" : "table.name");
            // Only the idle text is refreshed here; during the other states the message keeps
            // whatever the round last set.
            if (State == TableState.Idle && MessageText != null)
                MessageText.text = IdleText();
        }

        private string IdleText() => Loc.T("screen.idle", ChipValue);

        // =====================================================================
        // Einsätze
        // =====================================================================
        public int ChipsOf(int actor)
        {
            // Total chips of one actor across all keys, used for the per-round limit.
            int sum = 0;
            foreach (BetEntry b in _bets) if (b.Actor == actor) sum += b.Chips;
            return sum;
        }

        public int ChipsOf(int actor, byte key)
        {
            // Returns the first match, which is the full count because there is one entry per
            // actor and key.
            foreach (BetEntry b in _bets) if (b.Actor == actor && b.Key == key) return b.Chips;
            return 0;
        }

        /// <summary>Der lokale Spieler darf gerade noch Einsätze wagen.</summary>
        public bool CanLocalBet(out string reasonKey)
        {
            // Checked in order: betting closed, round limit reached, too few chips; the first
            // failing check sets the reason key.
            reasonKey = null;
            if (!BetsOpen) { reasonKey = "interact.bet.closed"; return false; }

            // Falls back to 20 chips per round when the setting is missing; with >=, an actor
            // holding 19 chips may place one more, at 20 none.
            int maxPerRound = Plugin.MaxChipsPerRound != null ? Plugin.MaxChipsPerRound.Value : 20;
            if (ChipsOf(RouletteNet.LocalActor) >= maxPerRound) { reasonKey = "interact.bet.limit"; return false; }
            // Example: with ChipValue 50 and 40 chips in the wallet, the bet is refused with
            // "interact.bet.chips".
            if (Wallet.Chips < ChipValue) { reasonKey = "interact.bet.chips"; return false; }
            return true;
        }

        public void LocalBet(byte key)
        {
            if (!CanLocalBet(out string reason))
            {
                // Only the lack of chips shows a toast; a closed table or the round limit fails
                // silently.
                if (reason == "interact.bet.chips")
                    Toast.Show(Loc.T("toast.poor", ChipValue), 2.5f);
                return;
            }
            // Erst bezahlen, dann teilen.
            if (!RoulettePayout.PayChip(ChipValue))
            {
                CasinoLog.Info("[Roulette/Bet] Chip nicht bezahlt - kein Einsatz.");
                return;
            }
            string name = RouletteNet.LocalName;
            // The bet is sent with a count of 1 and then applied here directly with the same
            // actor, name and key.
            RouletteNet.SendBet(Id, key, 1, name);
            ApplyBet(RouletteNet.LocalActor, name, key, 1);
        }

        /// <summary>Einsatz annehmen - lokal und aus dem Netz gemeinsam.</summary>
        public void ApplyBet(int actor, string name, byte key, int count)
        {
            // Shared entry point for bets; anything arriving outside Idle or Betting is logged and
            // dropped.
            if (!BetsOpen)
            {
                CasinoLog.Debug(
                    $"[Roulette/Bet] Einsatz von {name} auf {key} waehrend {State} ignoriert.");
                return;
            }
            // Unknown keys and non-positive counts are dropped without a log.
            if (key >= RouletteRules.KeyCount || count <= 0) return;

            BetEntry entry = null;
            foreach (BetEntry b in _bets)
                if (b.Actor == actor && b.Key == key) { entry = b; break; }
            // The name is stored only when the entry is created; later bets from the same actor do
            // not update it.
            if (entry == null)
            {
                entry = new BetEntry { Actor = actor, Name = name, Key = key };
                _bets.Add(entry);
            }
            // One chip object is spawned per chip, so count 3 adds three stacked chips.
            for (int i = 0; i < count; i++)
            {
                entry.Chips++;
                SpawnChip(entry);
            }
            Play(RouletteAudio.Chip, 0.8f);

            // The first bet of a round opens betting for max(5, configured) seconds, 15 if
            // unconfigured; a configured 3 still gives 5 seconds.
            if (State == TableState.Idle)
            {
                State = TableState.Betting;
                float configured = Plugin.BettingSeconds != null ? Plugin.BettingSeconds.Value : 15f;
                _betsCloseAt = Time.time + Mathf.Max(MinSecondsAfterBet, configured);
                _lastShownSeconds = -1;
            }
            else if (_betsCloseAt - Time.time < MinSecondsAfterBet)
            {
                // Jeder neue Chip hält die Wette mindestens 5 Sekunden offen.
                _betsCloseAt = Time.time + MinSecondsAfterBet;
            }
            CasinoLog.Debug($"[Roulette/Bet] {name} (Actor {actor}) hat {entry.Chips} Chip(s) auf {RouletteRules.AnchorName(key)}.");
        }

        /// <summary>
        /// Does nothing without a prefab or an anchor for the key, while the bet itself still
        /// counts.
        /// </summary>
        private void SpawnChip(BetEntry entry)
        {
            if (ChipPrefab == null || !Anchors.TryGetValue(entry.Key, out Transform anchor) || anchor == null)
                return;

            // Counts the spawned chips of every actor on this key, so all bets on one field form
            // one pile; the new chip is not yet counted.
            int sameOnKey = 0;
            foreach (BetEntry b in _bets)
                if (b.Key == entry.Key) sameOnKey += b.ChipObjects.Count;

            try
            {
                GameObject chip = Instantiate(ChipPrefab, anchor);
                chip.name = $"Chip_{entry.Actor}";
                // Säuberlich gestapelt, leichte Drehversätze.
                chip.transform.localPosition = new Vector3(0f, sameOnKey * 0.0046f, 0f);
                // Turns each level a further 23 degrees and adds 41 degrees per actor number, so
                // the stack does not look uniform.
                chip.transform.localRotation = Quaternion.Euler(0f, sameOnKey * 23f + entry.Actor * 41f, 0f);
                SetLayerRecursive(chip.transform, gameObject.layer);
                Material mat = ChipMaterialFor(entry.Actor);
                foreach (Renderer r in chip.GetComponentsInChildren<Renderer>())
                {
                    // Only renderers whose shared material name starts with "M_Chip" get the
                    // actor's colour; other parts keep theirs.
                    if (r.sharedMaterial != null && r.sharedMaterial.name.StartsWith("M_Chip", StringComparison.Ordinal))
                        r.sharedMaterial = mat;
                    // Collider raus.
                    Collider col = r.GetComponent<Collider>();
                    // Colliders are removed so the chips do not take part in physics or raycasts.
                    if (col != null) Destroy(col);
                }
                entry.ChipObjects.Add(chip);
            }
            catch (Exception e)
            {
                CasinoLog.Warning("[Roulette/Bet] Chip konnte nicht gesetzt werden: " + e.Message);
            }
        }

        private Material ChipMaterialFor(int actor)
        {
            // Cached per actor; a destroyed material reads as null and is rebuilt.
            if (_chipMaterials.TryGetValue(actor, out Material mat) && mat != null) return mat;
            // Copies ChipMaterial if set, otherwise creates a Universal Render Pipeline Lit
            // material, and colours it for the actor.
            mat = ChipMaterial != null
                ? new Material(ChipMaterial)
                : new Material(Shader.Find("Universal Render Pipeline/Lit"));
            mat.SetColor("_BaseColor", RouletteRules.ChipColor(actor));
            _chipMaterials[actor] = mat;
            return mat;
        }

        private void ClearBets()
        {
            // Destroys every chip object before emptying the list, so no chips remain on the
            // cloth.
            foreach (BetEntry b in _bets)
                foreach (GameObject go in b.ChipObjects)
                    if (go != null) Destroy(go);
            _bets.Clear();
        }

        private static void SetLayerRecursive(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i), layer);
        }

        // =====================================================================
        // Autoritativer Dreh - Ergebnis + Abrechnung auf jedem Client
        // =====================================================================
        public void RequestSpin()
        {
            // Only meaningful while betting: the authority spins directly, and any other client
            // asks for a spin over the network.
            if (State != TableState.Betting) return;
            if (RouletteNet.IsAuthority) { MasterSpin(); return; }
            RouletteNet.SendSpinRequest(Id);
        }

        public void MasterSpin()
        {
            if (State != TableState.Betting) return;
            // Seed built from the tick count, the table Id and the real time since startup in
            // milliseconds.
            int seed = Environment.TickCount * 397 ^ Id ^ (int)(Time.realtimeSinceStartup * 1000f);
            var rng = new System.Random(seed);
            // Upper bound is exclusive, so the result is 0 to 36.
            int number = rng.Next(0, 37);
            CasinoLog.Info($"[Roulette/Spin] Tisch {Id}: {number} ({RouletteRules.ColorName(number)}), {_bets.Count} Einsaetze.");
            // Sends the number first, then plays it locally.
            RouletteNet.SendSpin(Id, number);
            PlaySpin(number);
        }

        public void PlaySpin(int number)
        {
            // Numbers outside 0 to 36 are ignored.
            if (number < 0 || number > 36) return;
            // A second number during a running spin is ignored; otherwise any earlier coroutine is
            // stopped before the new one starts.
            if (State == TableState.Spinning)
            {
                CasinoLog.Debug($"[Roulette/Spin] Tisch {Id}: Dreh laeuft schon, {number} ignoriert.");
                return;
            }
            if (_spin != null) StopCoroutine(_spin);
            _spin = StartCoroutine(SpinRoutine(number));
        }

        // Zwei Phasen synchron zum Ton:
        //  0-5.46s: Kugel auf der Außenbahn, wird langsamer, Ticks werden dichter.
        //  5.46-7.0s: Fall in die Zieltasche mit leichtem Prell.
        //  danach 0.4s Pause, dann Ergebnis und Abrechnung.
        private IEnumerator SpinRoutine(int number)
        {
            // Setting Spinning closes betting straight away, because StartCoroutine runs up to the
            // first yield immediately.
            State = TableState.Spinning;
            _lightMode = 0;
            if (MessageText != null) MessageText.text = Loc.T("screen.spinning");

            if (Ball != null && BallPivot != null)
            {
                // The ball may still sit in last round's pocket, so it is moved back onto the
                // pivot and the track first.
                Ball.SetParent(BallPivot, false);
                Ball.localPosition = new Vector3(BallTrackRadius, BallTrackHeight, 0f);
                Ball.localRotation = Quaternion.identity;
            }
            if (LoopAudio != null)
            {
                LoopAudio.clip = RouletteAudio.Roll;
                LoopAudio.pitch = 1.3f;
                LoopAudio.volume = LoopVolume * RouletteAudio.Volume;
                LoopAudio.Play();
            }
            // If the pocket Pocket_{number} is not found, the drop phase is skipped and the ball
            // stays where the track phase left it.
            Transform pocket = WheelPivot != null
                ? WheelPivot.Find($"Pocket_{number}") : null;

            float t = 0f;
            float trackPhase = 5.46f;
            float dropPhase = SpinSeconds - trackPhase;
            // First tick comes at 55% of the track phase, about 3.0 s.
            float nextTick = trackPhase * 0.55f;
            float ballAngle = 0f;
            while (t < trackPhase)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / trackPhase);
                // The wheel slows linearly from 200 to 60 degrees per second.
                _wheelSpeed = Mathf.Lerp(200f, 60f, u);
                // The ball turns the opposite way, from 620 to 90 degrees per second; using u
                // squared keeps it fast early and slows it late, at u 0.5 it is about 487.
                float ballSpeed = Mathf.Lerp(-620f, -90f, u * u);
                ballAngle += ballSpeed * Time.deltaTime;
                if (BallPivot != null) BallPivot.localRotation = Quaternion.Euler(0f, ballAngle, 0f);
                // Ton synchron zur Bewegung: Tonhöhe und Lautstärke sinken.
                if (LoopAudio != null)
                {
                    LoopAudio.pitch = Mathf.Lerp(1.3f, 0.7f, u);
                    LoopAudio.volume = Mathf.Lerp(LoopVolume, LoopVolume * 0.6f, u) * RouletteAudio.Volume;
                }

                if (t >= nextTick)
                {
                    Play(RouletteAudio.Tick, Mathf.Lerp(0.3f, 0.8f, u));
                    // The gap between ticks shrinks from 0.18 to 0.06 s; at u 0.55 it is about
                    // 0.114 s.
                    nextTick = t + Mathf.Lerp(0.18f, 0.06f, u);
                }
                yield return null;
            }

            // Fallphase: die Kugel wandert von der Bahn in die Zieltasche.
            if (LoopAudio != null) LoopAudio.Stop();
            // The drop starts from the ball's world position at the end of the track phase.
            Vector3 startWorld = Ball != null ? Ball.position : Vector3.zero;
            t = 0f;
            while (t < dropPhase && Ball != null && pocket != null)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / dropPhase);
                _wheelSpeed = Mathf.Lerp(60f, 40f, u);
                // Ease-out curve: at u 0.5 the ball has covered 75% of the way.
                float ease = 1f - (1f - u) * (1f - u);

                Vector3 planar = Vector3.Lerp(startWorld, pocket.position, ease);
                // A 0.03 arc plus a small bounce of |sin(14u)| times 0.006; both terms are scaled
                // by (1 - u), so they reach zero at u 1 and the ball ends exactly on the pocket.
                planar += Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.03f * (1f - u)
                        // Prell beim Eintritt, klingt bis zur Ruhe in der Tasche ab.
                        + Vector3.up * Mathf.Abs(Mathf.Sin(u * 14f)) * 0.006f * (1f - u);
                Ball.position = planar;
                yield return null;
            }

            // Ball im Pocket verankern.
            if (Ball != null && pocket != null)
            {
                // Parenting to the pocket makes the ball turn with the wheel until the next spin.
                Ball.SetParent(pocket, false);
                Ball.localPosition = Vector3.zero;
            }
            LastNumber = number;
            Play(RouletteAudio.Drop, 1f);
            if (FxBallDrop != null && pocket != null)
            {
                FxBallDrop.transform.position = pocket.position;
                PlayFx(FxBallDrop);
            }
            // Dolly goes on top of the winning field's chip pile, 0.0046 per spawned chip as in
            // SpawnChip; with 3 chips it sits 0.0138 above the anchor.
            if (Dolly != null && Anchors.TryGetValue((byte)number, out Transform anchor) && anchor != null)
                Dolly.position = anchor.position + Vector3.up * 0.0046f * CountChipsOn((byte)number);
            yield return new WaitForSeconds(0.4f);

            // Null ohne Einsatz darauf: das Haus gewinnt.
            bool anyZeroBet = false;
            foreach (BetEntry b in _bets) if (b.Key == 0) anyZeroBet = true;
            // True only when zero hits, at least one bet exists and none is on key 0; passed to
            // PlayOutcome as houseWins.
            bool zeroLosesOnly = number == 0 && !anyZeroBet && _bets.Count > 0;

            if (MessageText != null)
                MessageText.text = number == 0
                    ? Loc.T(anyZeroBet ? "screen.result.zero.hit" : "screen.result.zero")
                    : Loc.T("screen.result", number, RouletteRules.ColorName(number));

            // Abrechnung lokal - deterministisch aus (Ergebnis, Einsaetzen).
            int net = 0, chipsBack = 0;
            RoundOutcome outcome;
            try
            {
                // If settlement throws, the outcome falls back to NotPlaying, so the round still
                // plays out and resets.
                outcome = RoulettePayout.Settle(_bets, number, ChipValue, out net, out chipsBack);
            }
            catch (Exception e)
            {
                CasinoLog.Error($"[Roulette/Spin] Abrechnung fehlgeschlagen: {e}");
                outcome = RoundOutcome.NotPlaying;
            }
            CasinoLog.Info($"[Roulette/Spin] Tisch {Id}: lokal {outcome} (+{chipsBack} Chips, netto {net:+0;-0;0}).");
            PlayOutcome(outcome, zeroLosesOnly);
            // Runs on this table's coroutine runner, alongside the rest of the result phase.
            if (Patrons != null) StartCoroutine(Patrons.React(number));

            // Result keeps BetsOpen false until the reset, so bets arriving now are dropped.
            State = TableState.Result;
            yield return new WaitForSeconds(2.5f);
            if (MessageText != null) MessageText.text = WinnersLine(number);
            yield return new WaitForSeconds(ResultSeconds - 2.5f);

            // Bets are cleared only here, after the winners line has been computed from them.
            ClearBets();
            Round++;
            _lightMode = 0;
            State = TableState.Idle;
            if (MessageText != null) MessageText.text = IdleText();
            _spin = null;
        }

        /// <summary>
        /// Counts spawned chip objects rather than Chips, so the Dolly height matches the visible
        /// pile.
        /// </summary>
        private int CountChipsOn(byte key)
        {
            int n = 0;
            foreach (BetEntry b in _bets) if (b.Key == key) n += b.ChipObjects.Count;
            return n;
        }

        /// <summary>
        /// For each actor, adds Chips times (payout + 1) for each winning key, which is the stake
        /// plus the win; 2 chips on a key that pays 35 give 72, shown multiplied by ChipValue.
        /// Actors with nothing are left out, and each name comes from that actor's last entry in
        /// the list.
        /// </summary>
        private string WinnersLine(int number)
        {
            var winnings = new Dictionary<int, int>();
            var names = new Dictionary<int, string>();
            foreach (BetEntry b in _bets)
            {
                names[b.Actor] = b.Name;
                winnings.TryGetValue(b.Actor, out int cur);
                if (RouletteRules.Wins(b.Key, number))
                    cur += b.Chips * (RouletteRules.Payout(b.Key) + 1);
                winnings[b.Actor] = cur;
            }
            var sb = new StringBuilder();
            foreach (KeyValuePair<int, int> kv in winnings)
            {
                if (kv.Value <= 0) continue;
                if (sb.Length > 0) sb.Append("   ");
                sb.Append(names[kv.Key].ToUpperInvariant()).Append(' ')
                  .Append(Loc.T("screen.chips", kv.Value * ChipValue));
            }
            return sb.Length == 0 ? Loc.T("screen.nowinners") : Loc.T("screen.winners", sb.ToString());
        }

        /// <summary>
        /// Picks sound, particles and light mode; the light mode stays set until the end of the
        /// round.
        /// </summary>
        private void PlayOutcome(RoundOutcome outcome, bool houseWins)
        {
            switch (outcome)
            {
                case RoundOutcome.Jackpot:
                    Play(RouletteAudio.Jackpot, 1f);
                    PlayFx(FxCoins); PlayFx(FxConfetti); PlayFx(FxRays);
                    PlaySparkle(new Color(1f, 0.95f, 0.6f), new Color(1f, 0.7f, 0.2f));
                    _lightMode = 1;
                    break;
                case RoundOutcome.BigWin:
                    Play(RouletteAudio.Win, 1f); Play(RouletteAudio.Coin, 0.8f);
                    PlayFx(FxCoins); PlayFx(FxConfetti);
                    _lightMode = 1;
                    break;
                case RoundOutcome.Win:
                    Play(RouletteAudio.Win, 0.9f);
                    PlayFx(FxCoins);
                    _lightMode = 1;
                    break;
                case RoundOutcome.Lose:
                    Play(RouletteAudio.Lose, 0.8f); PlayFx(FxLose);
                    // On a loss the lamps flicker only when zero took all the bets.
                    if (houseWins) _lightMode = 2;
                    break;
                default:
                    // The default case covers NotPlaying and any other outcome: the house-win
                    // sound when zero took everything, otherwise a soft coin sound.
                    if (houseWins)
                    {
                        Play(RouletteAudio.Lose, 0.5f);
                        _lightMode = 2;
                    }
                    else Play(RouletteAudio.Coin, 0.5f);
                    break;
            }
        }

        // =====================================================================
        // Lauftakt
        // =====================================================================
        private void Update()
        {
            // Rad dreht immer, außerhalb des Drehs im Ruhetempo.
            if (State != TableState.Spinning)
                _wheelSpeed = Mathf.MoveTowards(_wheelSpeed, 12f, Time.deltaTime * 12f);
            // The wheel turns every frame; outside a spin its speed moves toward 12 degrees per
            // second at 12 per second, and during a spin SpinRoutine sets it.
            if (WheelPivot != null)
                WheelPivot.Rotate(0f, _wheelSpeed * Time.deltaTime, 0f, Space.Self);

            // Wette geschlossen -> die Kugel rollt automatisch.
            if (State == TableState.Betting)
            {
                float until = Mathf.Max(0f, _betsCloseAt - Time.time);
                // Rounded up, so 4.2 seconds left shows as 5; the text is rewritten only when that
                // number changes.
                int sec = Mathf.CeilToInt(until);
                if (sec != _lastShownSeconds && MessageText != null)
                {
                    _lastShownSeconds = sec;
                    MessageText.text = Loc.T("screen.betting", sec, ChipValue);
                }
                // Only the authority spins when time runs out; other clients stay in Betting at 0
                // until a spin reaches them.
                if (until <= 0f && RouletteNet.IsAuthority) MasterSpin();
            }
            UpdateLights();
            try { Patrons?.Tick(); }
            catch (Exception e) { CasinoLog.Warning($"[Roulette/Npc] Tisch {Id}: {e.Message}"); }
            // Routing is tried every frame until SfxGroup exists, then done once.
            if (!_audioRouted && RouletteAudio.SfxGroup != null)
            {
                RouletteAudio.Route(Audio);
                RouletteAudio.Route(LoopAudio);
                RouletteAudio.Route(AmbientAudio);
                _audioRouted = true;
            }

            Transform cam = MainCamera.instance != null ? MainCamera.instance.transform : null;
            if (cam != null)
            {
                Vector3 measure = transform.TransformPoint(new Vector3(0f, 0.8f, 0f));
                // 20.25 is 4.5 squared, so the table reports in range within 4.5 units of a point
                // 0.8 above its origin.
                InteractionRange.Report(Id, (cam.position - measure).sqrMagnitude < 20.25f);
            }

            // Lockmelodie: nur im Leerlauf hörbar, sanft ein- und ausgeblendet.
            if (AmbientAudio != null)
            {
                // The melody fades toward its level while idle and toward silence otherwise, at
                // 0.5 volume per second.
                float target = State == TableState.Idle
                    ? AmbientVolume * RouletteAudio.AttractVolume : 0f;
                AmbientAudio.volume = Mathf.MoveTowards(AmbientAudio.volume, target,
                    Time.deltaTime * 0.5f);
            }
        }

        /// <summary>
        /// Starts at -1 so the first Betting frame always writes the countdown.
        /// </summary>
        private int _lastShownSeconds = -1;

        private bool _audioRouted;

        // --- marquee lights ---------------------- lichtorgel
        private float _lightClock;
        /// <summary>
        /// Light mode read by UpdateLights: 0 wave, 1 win blinking, 2 house-win flicker, 3 dark.
        /// </summary>
        private int _lightMode; // 0 wave, 1 jackpot, 2 flicker, 3 off
        private float _wheelSpeed;
        private Coroutine _spin;

        /// <summary>
        /// Animates the marquee light and the lamp renderers from _lightClock and _lightMode;
        /// returns early without lamps, which also leaves the marquee light untouched.
        /// </summary>
        private void UpdateLights()
        {
            if (Lights == null || Lights.Length == 0) return;
            _lightClock += Time.deltaTime;

            // The marquee light follows the current mode.
            if (MarqueeLight != null)
            {
                // Multipliers on the base intensity: mode 1 from 1.6 to 2.4, mode 2 from 0.6 to
                // 1.1, mode 3 fixed 0.2, otherwise 0.92 to 1.08.
                float pulse = _lightMode switch
                {
                    1 => 1.6f + 0.8f * Mathf.Abs(Mathf.Sin(_lightClock * 12f)),
                    2 => 0.6f + 0.5f * Mathf.PerlinNoise(_lightClock * 9f, 0.3f),
                    3 => 0.2f,
                    _ => 1f + 0.08f * Mathf.Sin(_lightClock * 3f),
                };
                MarqueeLight.intensity = _marqueeLightBase * pulse;
                MarqueeLight.color = _lightMode switch
                {
                    1 => Color.Lerp(_marqueeLightColor, Color.white,
                        0.5f + 0.5f * Mathf.Sin(_lightClock * 12f)),
                    2 => Color.Lerp(_marqueeLightColor, ZeroLight,
                        0.6f + 0.4f * Mathf.PerlinNoise(_lightClock * 7f, 0.7f)),
                    _ => _marqueeLightColor,
                };
            }

            switch (_lightMode)
            {
                case 1: // jackpot / win: every lamp blinks
                    // Toggles eight times per second, so all lamps blink four times a second.
                    bool on = Mathf.FloorToInt(_lightClock * 8f) % 2 == 0;
                    foreach (Renderer r in Lights) r.sharedMaterial = on ? LightBright : LightOff;
                    break;
                case 2: // flicker: the house wins
                    int walk = Mathf.FloorToInt(_lightClock * 14f);
                    for (int i = 0; i < Lights.Length; i++)
                    {
                        // A pattern that steps 14 times per second: at step 0, lamp 0 gives 0 and
                        // is lit, while lamp 1 gives 17 mod 7 = 3 and stays off.
                        bool lit = ((walk * 31 + i * 17) % 7) < 3;
                        Lights[i].sharedMaterial = lit ? LightOn : LightOff;
                    }
                    break;
                case 3: // dark
                    foreach (Renderer r in Lights) r.sharedMaterial = LightOff;
                    break;
                default: // wave chase, faster while spinning, calm when idle
                    // Every third lamp is lit, and the pattern moves 18, 9 or 5 steps per second
                    // for spinning, betting or idle.
                    float speed = State == TableState.Spinning ? 18f
                        : State == TableState.Betting ? 9f : 5f;
                    int step = Mathf.FloorToInt(_lightClock * speed);
                    for (int i = 0; i < Lights.Length; i++)
                        Lights[i].sharedMaterial = ((i + step) % 3 == 0) ? LightOn : LightOff;
                    break;
            }
        }

        /// <summary>
        /// Default base values, replaced in Initialize when a marquee light is wired.
        /// </summary>
        private Color _marqueeLightColor = Color.white;
        private float _marqueeLightBase = 1.2f;
        /// <summary>
        /// Green tint mixed into the marquee light while the house-win flicker runs.
        /// </summary>
        private static readonly Color ZeroLight = new Color(0.2f, 0.9f, 0.35f);

        // =====================================================================
        // Übergänge
        // =====================================================================
        private void Play(AudioClip clip, float volume = 1f)
        {
            // Final volume is the given volume times 0.5 times RouletteAudio.Volume, so Play(Drop,
            // 1) plays at half the global level.
            if (Audio == null || clip == null) return;
            Audio.PlayOneShot(clip, volume * OneShotVolume * RouletteAudio.Volume);
        }

        private void PlayFx(ParticleSystem fx)
        {
            if (fx == null) return;
            // Plays the system with its children; a missing effect is skipped and a failure is
            // only logged.
            try { fx.Play(true); }
            catch (Exception e) { CasinoLog.Debug($"[Roulette/Fx] {fx.name}: {e.Message}"); }
        }

        private void PlaySparkle(Color a, Color b)
        {
            if (FxSparkle == null) return;
            try
            {
                // Sparkles get a random start colour between the two given colours before playing.
                ParticleSystem.MainModule main = FxSparkle.main;
                main.startColor = new ParticleSystem.MinMaxGradient(a, b);
            }
            catch (Exception e) { CasinoLog.Debug("[Roulette/Fx] Sparkle-Farbe: " + e.Message); }
            PlayFx(FxSparkle);
        }

        // --- vfx refs (builder wires) ------------------ effekte
        public Renderer[] HoverRenderers;
        public Color HoverGlow;
        /// <summary>
        /// Effect systems placed by the builder; each may be null, and PlayFx and PlaySparkle then
        /// skip it.
        /// </summary>
        public ParticleSystem FxCoins, FxLose, FxBallDrop, FxConfetti, FxRays, FxSparkle;
    }
}
