using System;
using System.Collections;
using System.Collections.Generic;
using PeakCasino.Economy;
using UnityEngine;

namespace PeakCasino.Games.Slots
{
    /// <summary>
    /// Ein Spielautomat im Lobby: interagieren, kurz ziehen, dann läuft die Walze an.
    /// Der Einsatz wird sofort abgebucht, der Gewinn ausgezahlt, sobald die Walzen stehen -
    /// spätestens aber, sobald die Maschine verlassen wird.
    /// </summary>
    public class SlotMachine : MonoBehaviour, IInteractibleConstant, IInteractible
    {
        public int Id;
        public MachineTier Tier;
        public bool IsJackpot;

        /// <summary>Nächste Auffrischung der Pott-Anzeige.</summary>
        float _nextPotRefresh;

        public Transform[] Reels;               // 3 Walzen
        public Transform LeverPivot;
        public Renderer[] Lights;                // Lichterkette
        public Material LightOff, LightOn, LightBright;
        public TMPro.TMP_Text TitleText, MessageText, PriceText;
        public AudioSource Audio, LoopAudio;
        public AudioSource AmbientAudio;         // Lockmelodie zwischen den Drehs (leerer Clip = still)
        const float AmbientVolume = 0.10f;       // relativ zum Kanal
        const float SpinVolume    = 0.30f;       // relativ zum Kanal: Walze leise
        const float OneShotVolume = 0.5f;

        bool _audioRouted;

        public Renderer[] HoverRenderers;       // alle Rendercomponenten der Maschine
        public Color HoverGlow;
        float _cooldownUntil;
        float _messageUntil;
        float _lightClock;
        int _lightMode;     // 0 Standard, 1 Gewinn (tanzen), 2 Unheil (zucken), 3 aus
        float _marqueeLightBase = 1.5f;
        MaterialPropertyBlock _hoverBlock;
        bool _hovered;

        float _leverTarget = LeverIdleAngle;   // idle leicht kippend
        float _leverAngle = LeverIdleAngle;
        public const float LeverIdleAngle = -12f;
        public const float LeverPulledAngle = 72f;

        readonly float[] _reelAngles = new float[3];

        [Header("Effekte (Prefab-Firework am Gehäuse)")]
        public ParticleSystem FxCoins;      // Gewinne: Münzen vom Gehäuse
        public ParticleSystem FxSparkle;    // Funken, Farbe je Ausgang
        public ParticleSystem FxCurse;      // Unheil
        public ParticleSystem FxCoinRain;   // Jackpot: Münzregen
        public ParticleSystem FxConfetti;   // Jackpot und Großgewinn: Konfetti-Burst überm Gehäuse
        public ParticleSystem FxRays;       // Jackpot: goldene Rays
        public ParticleSystem FxLose;       // Niete
        public ParticleSystem FxLeverSpark; // gelbe Zündung beim Ziehen
        public ParticleSystem[] FxReelStop; // Effekt beim Stopp je Walze
        public Light MarqueeLight;          // Licht über dem Gehäuse
        readonly static Color CurseLight = new Color(0.6f, 0.15f, 0.9f);
        Color _marqueeLightColor = Color.white;

        /// <summary>Einsatz: der Jackpot-Automat kostet fest 20 Chips, sonst je nach Stufe.</summary>
        public int Price => IsJackpot ? JackpotPot.SpinPrice : TierInfo.Price(Tier);

        /// <summary>Auszahlung der Maschine für ein Ergebnis. Der Jackpot-Automat zahlt beim Jackpot den Pott,
        /// sonst die Silber-Multiplikatoren auf seinen Einsatz.</summary>
        public int PayoutFor(SlotOutcome outcome)
        {
            // Normal tiers use their table. The jackpot machine pays the live pot on Jackpot and
            // the Silver multiplier on its 20-chip stake for everything else, so a multiplier of 3
            // would pay 60.
            if (!IsJackpot) return OutcomeTable.Payout(Tier, outcome);
            if (outcome == SlotOutcome.Jackpot) return JackpotPot.Current;
            return Price * OutcomeTable.Multiplier(MachineTier.Silver, outcome);
        }

        /// <summary>Der Titel auf dem Bildschirm.</summary>
        string DisplayName => IsJackpot ? Games.Slots.Localization.Loc.T("tier.jackpot") : Games.Slots.Localization.Loc.T(TierInfo.NameKey(Tier));

        public void Initialize()
        {
            // The registry is keyed by Id, so a later machine with the same Id replaces this
            // entry.
            Registry[Id] = this;
            _hoverBlock = new MaterialPropertyBlock();
            for (int i = 0; i < 3; i++)
            {
                // zufällige Ausgangsstellung, damit nicht alle Automaten im Gleichschritt stehen
                _reelAngles[i] = AngleForSymbol((SlotSymbol)(byte)UnityEngine.Random.Range(0, 9));
                ApplyReelAngle(i);
            }
            RefreshTexts();
            Localization.Loc.LanguageChanged += RefreshTexts;

            // Lockmelodie nur auf jeder vierten Maschine, mit zufälligem Startpunkt,
            // damit die Maschinen nicht im Gleichschritt spielen.
            if (AmbientAudio != null && Id % 4 != 0)
            {
                // The source is disabled and dropped, so Update and audio routing skip it through
                // their null checks.
                AmbientAudio.enabled = false;   // statt eines leeren Clips abgestellt
                AmbientAudio = null;
            }
            if (AmbientAudio != null)
            {
                try
                {
                    AmbientAudio.clip = SlotAudio.Attract;
                    // A random start offset between 0 and 5.9 s keeps the machines out of phase.
                    AmbientAudio.time = UnityEngine.Random.Range(0f, 5.9f);
                    AmbientAudio.Play();
                }
                catch (Exception e) { CasinoLog.Debug("[Slots.Audio] Lockmelodie: " + e.Message); }
            }

            // Marquee-Licht merkt sich Grundhelligkeit und Farbe
            if (MarqueeLight != null) { _marqueeLightBase = MarqueeLight.intensity; _marqueeLightColor = MarqueeLight.color; }
        }

        /// <summary>Funken mit eigenem Farbverlauf abspielen.</summary>
        void PlaySparkle(Color a, Color b)
        {
            if (FxSparkle == null) return;
            // Fehler beim Umfärben nur protokollieren, damit der Dreh weiterläuft.
            try
            {
                var main = FxSparkle.main;
                main.startColor = new ParticleSystem.MinMaxGradient(a, b);
            }
            catch (Exception e) { CasinoLog.Debug("[Slots.Fx] Sparkle-Farbe: " + e.Message); }
            PlayFx(FxSparkle);  // mit allen Unterprefabs
        }

        /// <summary>Effekt samt Unter-Systemen abspielen; Fehler werden nur protokolliert.</summary>
        void PlayFx(ParticleSystem fx)
        {
            if (fx == null) return;
            try { fx.Play(true); }      // true = Unterprefabs mit
            catch (Exception e) { CasinoLog.Debug("[Slots.Fx] " + fx.name + ": " + e.Message); }
        }

        // Abspielmuster je Outcome
        void PlayOutcomeFx(SlotOutcome outcome)
        {
            switch (outcome)
            {
                case SlotOutcome.Jackpot: PlayFx(FxCoins); PlayFx(FxCoinRain); PlayFx(FxConfetti); PlayFx(FxRays); PlaySparkle(new Color(1f, 0.95f, 0.6f), new Color(1f, 0.7f, 0.2f)); break;
                case SlotOutcome.BigWin: PlayFx(FxCoins); PlayFx(FxConfetti); break;
                case SlotOutcome.SmallWin: case SlotOutcome.Win: PlayFx(FxCoins); break;
                case SlotOutcome.Blank: PlayFx(FxLose); break;
                case SlotOutcome.Heal: PlaySparkle(new Color(0.5f, 1f, 0.5f), new Color(0.2f, 0.9f, 0.4f)); break;
                case SlotOutcome.BuffStamina: case SlotOutcome.BuffBonusStamina: PlaySparkle(new Color(1f, 0.95f, 0.5f), new Color(1f, 0.75f, 0.2f)); break;
                case SlotOutcome.BuffSpeed: PlaySparkle(new Color(0.6f, 0.95f, 1f), new Color(0.2f, 0.7f, 1f)); break;
                case SlotOutcome.BuffLowGravity: PlaySparkle(new Color(0.9f, 0.7f, 1f), new Color(0.7f, 0.4f, 1f)); break;
                case SlotOutcome.Curse: case SlotOutcome.BigCurse: case SlotOutcome.Poison: case SlotOutcome.Drowsy:
                case SlotOutcome.Blind: case SlotOutcome.Chaos: case SlotOutcome.Skeleton: case SlotOutcome.Death:
                    PlayFx(FxCurse); break;
            }
        }

        void OnDestroy()
        {
            // A win still pending because the machine went away mid-spin is paid here. A finished
            // spin has already cleared it, so nothing is paid twice.
            PayPending("Maschine entfernt");
            // Unsubscribe so the language event no longer calls into a destroyed machine.
            Localization.Loc.LanguageChanged -= RefreshTexts;
            // Remove only if the entry is still this instance, so a replacement with the same Id
            // stays registered.
            if (Registry.TryGetValue(Id, out var me) && me == this) Registry.Remove(Id);
        }

        /// <summary>An den Titel-, Preis- und Ruhetext der Maschine gebundene Texte neu setzen.</summary>
        public void RefreshTexts()
        {
            if (TitleText != null) TitleText.text = DisplayName;
            // For normal tiers the price line shows the stake and what a jackpot would pay.
            if (PriceText != null) PriceText.text = IsJackpot
                ? Games.Slots.Localization.Loc.T("screen.price.jackpot", Price, JackpotPot.Current)
                : Games.Slots.Localization.Loc.T("screen.price", Price, PayoutFor(SlotOutcome.Jackpot));
            // The idle text is set only when no result message is still showing.
            if (State == MachineState.Idle && UnityEngine.Time.time >= _messageUntil && MessageText != null)
                MessageText.text = Games.Slots.Localization.Loc.T("screen.idle");
        }

        void Update()
        {
            // Hebel federt zurück in die Ausgangslage
            _leverAngle = Mathf.Lerp(_leverAngle, _leverTarget, Time.deltaTime * 12f);
            if (LeverPivot != null)
                LeverPivot.localRotation = Quaternion.Euler(_leverAngle, 0f, 0f);

            UpdateLights();

            // Audio an die Lautstärke des Spielers binden
            if (!_audioRouted && SlotAudio.SfxGroup != null)
            {
                SlotAudio.Route(Audio);
                SlotAudio.Route(LoopAudio);
                SlotAudio.Route(AmbientAudio);
                _audioRouted = true;
            }
            if (AmbientAudio != null)
            {
                float target = State == MachineState.Idle && _messageUntil <= 0f
                    ? AmbientVolume * SlotAudio.AttractVolume : 0f;
                // weich fahren statt ruckartig
                AmbientAudio.volume = UnityEngine.Mathf.MoveTowards(AmbientAudio.volume, target, Time.deltaTime * 0.5f);
            }

            // Pott-Anzeige des Jackpot-Automaten jede Sekunde auffrischen
            if (IsJackpot && Time.time >= _nextPotRefresh)
            {
                // The pot display is refreshed at most once per second rather than every frame.
                _nextPotRefresh = Time.time + 1f;
                if (PriceText != null)
                    PriceText.text = Games.Slots.Localization.Loc.T("screen.price.jackpot", Price, JackpotPot.Current);
            }

            if (State == MachineState.Cooldown && Time.time >= _cooldownUntil)
                State = MachineState.Idle;

            // Once the result message expires, the lights and text return to idle.
            if (State == MachineState.Idle && _messageUntil > 0 && Time.time >= _messageUntil)
            {
                _messageUntil = 0f;
                _lightMode = 0;
                if (MessageText != null) MessageText.text = Games.Slots.Localization.Loc.T("screen.idle");
            }
        }

        void UpdateLights()
        {
            // Without lamps the marquee light is not animated either.
            if (Lights == null || Lights.Length == 0) return;
            _lightClock += Time.deltaTime;

            // Marquee-Licht folgt dem Lichtmodus
            if (MarqueeLight != null)
            {
                // Intensity factors are: win 1.6 to 2.4, curse about 0.6 to 1.1, dark 0.2, idle
                // 0.92 to 1.08.
                float k = _lightMode == 1 ? 1.6f + 0.8f * Mathf.Abs(Mathf.Sin(_lightClock * 12f))
                        : _lightMode == 2 ? 0.6f + 0.5f * Mathf.PerlinNoise(_lightClock * 9f, 0.3f)
                        : _lightMode == 3 ? 0.2f
                        : 1f + 0.08f * Mathf.Sin(_lightClock * 3f);  // sonst: leichtes Atmen
                MarqueeLight.intensity = _marqueeLightBase * k;
                MarqueeLight.color = _lightMode == 1
                    ? Color.Lerp(_marqueeLightColor, Color.white, 0.5f + 0.5f * Mathf.Sin(_lightClock * 12f))
                    : _lightMode == 2
                        ? Color.Lerp(_marqueeLightColor, CurseLight, 0.6f + 0.4f * Mathf.PerlinNoise(_lightClock * 7f, 0.7f))
                        : _marqueeLightColor;
            }

            if (_lightMode == 1)      // alle Lampen im Takt
            {
                // This toggles eight times per second, so each state lasts 0.125 s.
                bool on = Mathf.FloorToInt(_lightClock * 8f) % 2 == 0;
                foreach (var l in Lights) l.sharedMaterial = on ? LightBright : LightOff;
                return;
            }
            if (_lightMode == 2)      // Zucklicht: scheinbar zufällige Muster
            {
                int frame = Mathf.FloorToInt(_lightClock * 14f);
                for (int i = 0; i < Lights.Length; i++)
                {
                    // The pattern changes 14 times per second and lights about three of every
                    // seven lamps.
                    bool on = ((frame * 31 + i * 17) % 7) < 3;
                    Lights[i].sharedMaterial = on ? LightOn : LightOff;
                }
                return;
            }
            if (_lightMode == 3)      // dunkel
            {
                foreach (var l in Lights) l.sharedMaterial = LightOff;
                return;
            }

            // Lauflicht
            float speed = State == MachineState.Spinning ? 18f : 5f;
            int offset = Mathf.FloorToInt(_lightClock * speed);
            for (int i = 0; i < Lights.Length; i++)
                Lights[i].sharedMaterial = ((i + offset) % 3 == 0) ? LightOn : LightOff;
        }

        /// <summary>Drehwinkel, bei dem genau dieses Symbol vorne im Fenster steht.</summary>
        static float AngleForSymbol(SlotSymbol symbol)
        {
            // Nine symbols share 40 degrees each, and the symbol's middle is aligned with the
            // window. Symbol 0 gives pos 340 and angle Repeat(-250, 360) = 110. Symbol 8 gives pos
            // 20 and angle 70.
            float step = 360f / 9f;
            float pos = 360f - ((byte)symbol + 0.5f) * step;
            return Mathf.Repeat(90f - pos, 360f);
        }

        /// <summary>Walze auf ihren aktuellen Winkel stellen (Drehung um die X-Achse).</summary>
        void ApplyReelAngle(int i)
        {
            if (Reels == null || Reels[i] == null) return;
            Reels[i].localRotation = Quaternion.Euler(_reelAngles[i], 0f, 0f);
        }

        void BeginLocalSpin(Character interactor)
        {
            int price = Price;
            // The stake is taken before the roll. Without enough chips there is no roll, no
            // network message and no state change.
            if (!Wallet.TrySpend(price))
            {
                Toast.Show(Games.Slots.Localization.Loc.T("toast.poor", price), 2.5f);
                CasinoLog.Debug($"[Slots.Spin] Maschine {Id}: zu wenig Chips ({Wallet.Chips}/{price}).");
                return;
            }

            // The seed mixes tick count, machine Id and realtime milliseconds, so machines rolling
            // in the same tick differ. The multiplication wraps on overflow in C#'s default
            // unchecked context.
            var rng = new System.Random(Environment.TickCount * 397 ^ Id ^ (int)(Time.realtimeSinceStartup * 1000f));
            SlotOutcome outcome = OutcomeTable.Roll(Tier, rng);
            SlotSymbol[] symbols = OutcomeTable.SymbolsFor(outcome, rng);
            string player = SafeLocalName();

            CasinoLog.Info($"[Slots.Spin] Maschine {Id} ({Tier}): {outcome} [{symbols[0]}, {symbols[1]}, {symbols[2]}] von {player}, " +
                           $"Einsatz {price}, Gewinn {PayoutFor(outcome)} Chips");
            // Other clients are told first, then the same outcome and symbols play locally. This
            // keeps every client on one result.
            SlotNet.SendSpin(Id, outcome, symbols, player);
            PlaySpin(outcome, symbols, true, player);   // Einsatz ist schon abgebucht
        }

        static string SafeLocalName()
        {
            try
            {
                var name = Photon.Pun.PhotonNetwork.LocalPlayer?.NickName;
                // Names are cut to 16 characters. A blank name or a Photon error falls back to
                // "SCOUT".
                if (!string.IsNullOrWhiteSpace(name)) return name.Length > 16 ? name.Substring(0, 16) : name;
            }
            catch { }
            return "SCOUT";
        }

        /// <summary>Wer die Walzen zuletzt angeworfen hat (eigenen oder Fremden), für den Maschinennamen über dem Gehäuse.</summary>
        public string LastSpinner { get; private set; }

        /// <summary>Einsatz des letzten Drehs.</summary>
        public int LastPrice => Price;

        /// <summary>Gewinn des letzten Drehs.</summary>
        public int LastPayout { get; private set; }

        /// <summary>Dreht die Maschine für einen NPC. Gibt false, wenn sie gerade besetzt ist.</summary>
        public bool TryNpcSpin(string npcName)
        {
            // NPC spins only start on an idle machine. They charge no chips and, with localSpinner
            // false, pay nobody.
            if (State != MachineState.Idle) return false;
            var rng = new System.Random(Environment.TickCount * 7919 ^ Id);
            SlotOutcome outcome = OutcomeTable.Roll(Tier, rng);
            SlotSymbol[] symbols = OutcomeTable.SymbolsFor(outcome, rng);
            SlotNet.SendSpin(Id, outcome, symbols, npcName);
            PlaySpin(outcome, symbols, false, npcName);
            return true;
        }

        /// <summary>Walzen drehen und das gezogene Ergebnis auflösen.</summary>
        public void PlaySpin(SlotOutcome outcome, SlotSymbol[] symbols, bool localSpinner, string spinnerName)
        {
            // A symbol array shorter than three is ignored entirely. State, last spinner and
            // payout stay unchanged.
            if (symbols == null || symbols.Length < 3) return;

            LastSpinner = spinnerName;
            LastPayout = PayoutFor(outcome);

            if (State == MachineState.Spinning)
            {
                // eingehende Drehs ersetzen den laufenden - aber einen lokalen Dreh nie lautlos wegwerfen
                if (_spin != null) StopCoroutine(_spin);
                if (LoopAudio != null) { LoopAudio.Stop(); LoopAudio.pitch = 1f; }
                // Pay any win still pending from a replaced local spin before the new pending
                // values are written below. Otherwise that earlier win would be overwritten and
                // lost.
                PayPending("Dreh ersetzt");
                CasinoLog.Debug($"[Slots.Spin] Maschine {Id}: laufender Dreh wurde durch einen neuen ersetzt.");
            }
            // Only a spin this client paid for records a pending win. Remote and NPC spins play
            // the same reels here but never pay this client.
            if (localSpinner)
            {
                _pendingOutcome = outcome;
                _pendingPayout = PayoutFor(outcome);
            }

            // This is called for every spin that reaches this point on the jackpot machine, local,
            // remote or NPC.
            if (IsJackpot) JackpotPot.Record(outcome);
            _spin = StartCoroutine(SpinRoutine(outcome, symbols, localSpinner, spinnerName));
        }

        /// <summary>Hebel ziehen, Walzen drehen und das Ergebnis zeigen; beim lokalen Dreh danach auszahlen.</summary>
        IEnumerator SpinRoutine(SlotOutcome outcome, SlotSymbol[] symbols, bool localSpinner, string spinnerName)
        {
            State = MachineState.Spinning;
            _lightMode = 0;
            // MaxValue keeps RefreshTexts from writing the idle text over the spin message, and it
            // keeps the attract melody silent until the result timer below replaces it.
            _messageUntil = float.MaxValue;
            if (MessageText != null) MessageText.text = Games.Slots.Localization.Loc.T("screen.spinning", spinnerName.ToUpperInvariant());

            // Hebel reißen, dann Walzen laufen lassen
            _leverTarget = LeverPulledAngle;
            Play(SlotAudio.Lever, 1f);
            PlayFx(FxLeverSpark);
            // The lever is held pulled for 0.35 s, then Update springs it back.
            yield return new WaitForSeconds(0.35f);
            _leverTarget = LeverIdleAngle;

            if (LoopAudio != null)
            {
                LoopAudio.clip = SlotAudio.Spin;
                LoopAudio.volume = SpinVolume * SlotAudio.Volume;
                LoopAudio.Play();
            }

            // Jede Walze dreht mehrere Umdrehungen und rastet exakt auf ihrem Endsymbol ein
            float[] start = new float[3], total = new float[3], duration = new float[3];
            for (int i = 0; i < 3; i++)
            {
                start[i] = _reelAngles[i];
                float target = AngleForSymbol(symbols[i]);
                // Delta is the forward distance in [0, 360). The whole turns are added on top, so
                // the reel always spins forward. For example, start 110 and target 70 give delta
                // 320, and the left reel sweeps 320 + 4*360 = 1760 degrees, ending at Repeat(1870,
                // 360) = 70.
                float delta = Mathf.Repeat(target - start[i], 360f);
                // Extra turns are 4, 6 and 8 for reels 0, 1 and 2, so later reels spin farther as
                // well as longer.
                total[i] = delta + 360f * (4 + i * 2);
                // Durations are 1.6, 2.3 and 3.0 s. The loop runs until the last one ends.
                duration[i] = 1.6f + i * 0.7f;   // links zuerst, rechts zuletzt
            }

            bool[] stopped = new bool[3];
            float t = 0f;
            while (t < duration[2])
            {
                t += Time.deltaTime;
                for (int i = 0; i < 3; i++)
                {
                    float p = Mathf.Clamp01(t / duration[i]);
                    // Ease-out cubic: fast start and soft landing. At p = 0.5 the reel has covered
                    // 87.5% of its sweep.
                    float ease = 1f - Mathf.Pow(1f - p, 3f);
                    float bounce = p < 1f ? Mathf.Sin(p * Mathf.PI) * 0f : 0f;
                    _reelAngles[i] = Mathf.Repeat(start[i] + total[i] * ease + bounce, 360f);
                    ApplyReelAngle(i);

                    if (!stopped[i] && p >= 1f)
                    {
                        stopped[i] = true;
                        Play(SlotAudio.Stop, 0.9f);
                        if (FxReelStop != null && i < FxReelStop.Length) PlayFx(FxReelStop[i]);
                        // The third stop ends the loop sound. The earlier stops lower its pitch to
                        // 0.88, then 0.76.
                        if (LoopAudio != null && i == 2) LoopAudio.Stop();
                        else if (LoopAudio != null) LoopAudio.pitch = 1f - 0.12f * (i + 1);   // Klang sinkt je Walze
                    }
                }
                yield return null;
            }

            // Snap to the exact symbol angle so the final pose does not depend on float rounding
            // over the large sweep.
            for (int i = 0; i < 3; i++)
            {
                _reelAngles[i] = AngleForSymbol(symbols[i]);
                ApplyReelAngle(i);
            }
            if (LoopAudio != null) { LoopAudio.Stop(); LoopAudio.pitch = 1f; }
            yield return new WaitForSeconds(0.35f);

            string msg = Games.Slots.Localization.Loc.T(OutcomeTable.MessageKey(outcome));
            // The payout worked out when the spin began: on the jackpot machine PayoutFor(Jackpot)
            // would now read the pot already reset to its seed.
            int prize = LastPayout;
            if (MessageText != null)
                MessageText.text = prize > 0 ? Games.Slots.Localization.Loc.T("result.payout", msg, prize) : msg;
            PlayResultSound(outcome);
            PlayOutcomeFx(outcome);
            // Jackpot forces the dancing lights regardless of how IsGood classifies it.
            _lightMode = OutcomeTable.IsGood(outcome) ? 1 : OutcomeTable.IsBad(outcome) ? 2 : 0;
            if (outcome == SlotOutcome.Jackpot) _lightMode = 1;

            // Chips arrive only once the result is on screen. If the machine is destroyed first,
            // OnDestroy pays instead.
            if (localSpinner) PayPending(null);   // erst jetzt, Sichtbarkeit geht vor

            // Cooldown lasts 2.5 s, and the result message and lights last 7 s. Ambient audio
            // resumes only after the 7 s.
            State = MachineState.Cooldown;
            _cooldownUntil = Time.time + CooldownSeconds;
            _messageUntil = Time.time + MessageHoldSeconds;
            _spin = null;
        }

        /// <summary>Klang je Ausgang:
        /// Jackpot -> Fanfare, großer Gewinn -> Win+Coin, kleiner Gewinn -> Coin,
        /// Heilung/Buff -> Win, Tod -> Death, Fluch/Unheil -> Curse, sonst -> Lose.</summary>
        void PlayResultSound(SlotOutcome outcome)
        {
            switch (outcome)
            {
                case SlotOutcome.Jackpot: Play(SlotAudio.Jackpot, 1f); break;
                case SlotOutcome.Win: case SlotOutcome.BigWin: Play(SlotAudio.Win, 1f); Play(SlotAudio.Coin, 0.8f); break;
                case SlotOutcome.SmallWin: Play(SlotAudio.Coin, 1f); break;
                case SlotOutcome.Heal: case SlotOutcome.BuffStamina: case SlotOutcome.BuffSpeed:
                case SlotOutcome.BuffLowGravity: case SlotOutcome.BuffBonusStamina:
                    Play(SlotAudio.Win, 0.8f); break;
                case SlotOutcome.Death: Play(SlotAudio.Death, 1f); break;
                case SlotOutcome.Curse: case SlotOutcome.BigCurse: case SlotOutcome.Poison: case SlotOutcome.Drowsy:
                case SlotOutcome.Blind: case SlotOutcome.Chaos: case SlotOutcome.Skeleton:
                    Play(SlotAudio.Curse, 1f); break;
                default: Play(SlotAudio.Lose, 1f); break;
            }
        }

        /// <summary>Den vorgemerkten Gewinn jetzt auszahlen und den Spieler kurz informieren.</summary>
        void PayPending(string reason)
        {
            int payout = _pendingPayout;
            SlotOutcome outcome = _pendingOutcome;
            // Pending is cleared before paying, so a second call pays nothing. This covers
            // OnDestroy after a finished spin and a replaced spin. A failed payment is logged and
            // not retried.
            _pendingPayout = 0;
            // Zero or negative payouts end here with no chips and no toast.
            if (payout <= 0) return;

            try
            {
                Wallet.AddChips(payout);
                bool jackpot = outcome == SlotOutcome.Jackpot;
                Toast.Show(jackpot ? Games.Slots.Localization.Loc.T("toast.jackpot", payout) : Games.Slots.Localization.Loc.T("toast.win", payout), jackpot ? 5f : 2.5f);
                CasinoLog.Info($"[Slots.Spin] Maschine {Id}: +{payout} Chips ({outcome})" + (reason != null ? $" - {reason}" : "") + ".");
            }
            catch (Exception e)
            {
                CasinoLog.Error($"[Slots.Spin] Auszahlung von {payout} Chips fehlgeschlagen: {e}");
            }
        }

        void Play(AudioClip clip, float volume = 1f)
        {
            if (Audio == null || clip == null) return;
            // One-shots are halved and scaled by the player's volume. A stop click at 0.9 plays at
            // 0.45 times that volume.
            Audio.PlayOneShot(clip, volume * OneShotVolume * SlotAudio.Volume);
        }

        /// <summary>Anbieten, solange der Automat frei steht und der lokale Spieler handlungsfähig ist.</summary>
        public bool IsInteractible(Character interactor)
        {
            // Only the local, living, conscious player is offered the lever, and only while the
            // machine is idle.
            if (interactor == null || !interactor.IsLocal) return false;
            if (State != MachineState.Idle) return false;
            if (interactor.data == null || interactor.data.dead || interactor.data.fullyPassedOut) return false;
            return true;
        }

        public void Interact(Character interactor) { /* wird nicht benutzt - Halten wird unten behandelt */ }

        /// <summary>Button-Highlight: minimal heller als der normale Emissionswert.</summary>
        public void HoverEnter() => SetHover(true);
        public void HoverExit()  => SetHover(false);

        void SetHover(bool on)
        {
            // Nothing happens if the hover state is unchanged. The block is created lazily because
            // hover can come before Initialize.
            if (_hovered == on || HoverRenderers == null) return;
            _hovered = on;
            if (_hoverBlock == null) _hoverBlock = new MaterialPropertyBlock();
            _hoverBlock.SetColor("_EmissionColor", on ? HoverGlow * 0.35f : Color.black);
            _hoverBlock.SetFloat("_Interactable", on ? 1f : 0f);
            foreach (var r in HoverRenderers)
                if (r != null) r.SetPropertyBlock(_hoverBlock);
        }

        // --- Interaktion: Hebel ziehen, dann Dreh starten --------------------

        public Vector3 Center() => transform.TransformPoint(new Vector3(0f, 1.3f, 0.2f));

        // --- IInteractibleConstant
        public Transform GetTransform() { return transform; }

        public string GetInteractionText()
        {
            if (State == MachineState.Spinning) return Games.Slots.Localization.Loc.T("interact.busy");
            if (State == MachineState.Cooldown) return Games.Slots.Localization.Loc.T("interact.cooldown");
            int price = Price;
            if (Wallet.Chips >= price)
                return Games.Slots.Localization.Loc.T("interact.spin", price);
            return Games.Slots.Localization.Loc.T("interact.poor", price);
        }

        public string GetName() { return DisplayName; }

        /// <summary>Der Dreh startet erst nach der Haltezeit (Interact_CastFinished).</summary>
        public bool IsConstantlyInteractable(Character interactor) { return IsInteractible(interactor); }

        public float GetInteractTime(Character interactor) { return CastSeconds; }

        /// <summary>
        /// State is checked again because a remote spin can arrive during the 0.7 s hold.
        /// </summary>
        public void Interact_CastFinished(Character interactor)
        {
            if (interactor == null || !interactor.IsLocal) return;
            if (State != MachineState.Idle) return;
            BeginLocalSpin(interactor);
        }

        public void CancelCast(Character interactor) { /* noop */ }

        /// <summary>Loslassen bricht nur den Cast ab; kein Einsatz wird ausgelöst.</summary>
        public void ReleaseInteract(Character interactor) { /* noop */ }

        // --- Dreh ------------------------------------------------------------

        public enum MachineState { Idle, Spinning, Cooldown }

        public static readonly Dictionary<int, SlotMachine> Registry = new Dictionary<int, SlotMachine>();

        public MachineState State { get; private set; }
        public bool holdOnFinish => false;
        Coroutine _spin;
        int _pendingPayout;
        SlotOutcome _pendingOutcome;

        const float CastSeconds = 0.7f;
        const float CooldownSeconds = 2.5f;
        const float MessageHoldSeconds = 7f;
    }
}
