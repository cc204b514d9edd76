/*
 * Synthesizes the roulette table's sound effects in code and routes audio sources into the game's
 * effects mixer group so the game's volume sliders apply to them. Each clip property renders its
 * waveform on first access through Build, which samples a generator at 44100 Hz, scales it down to
 * a peak of 0.85 if needed and caches the mono clip in a static field. The generators combine sine
 * partials, the sawtooth helper, the shared xorshift noise and the Env envelope. The mixer group
 * lookup is cached once found and otherwise retried at most every 5 seconds of unscaled time,
 * while Volume and AttractVolume supply clamped config gains.
 */
using UnityEngine;
using UnityEngine.Audio;
using Zorro.Core;

namespace PeakCasino.Games.Roulette;

/// <summary>
/// Klaenge des Tisches, im Code erzeugt, und ihre Anbindung an die Mixergruppen des Spiels,
/// damit die Lautstaerkeregler greifen.
///
/// Findet die Suche keine Mixergruppe, spielen die Quellen trotzdem, nur ohne dass die
/// Spielregler sie bremsen (Config: Audio.Volume).
/// </summary>
public static class RouletteAudio
{
    /// <summary>
    /// Sample rate of every generated clip; a clip of s seconds holds (int)(s * 44100) samples, so
    /// the 0.16 s chip has 7056.
    /// </summary>
    private const int Rate = 44100;

    /// <summary>
    /// A full turn in radians, so Sin(Tau * f * t) completes f cycles per second.
    /// </summary>
    private const float Tau = 2f * Mathf.PI;

    /// <summary>
    /// Set once any strategy finds a group and never cleared afterwards.
    /// </summary>
    private static AudioMixerGroup _sfxGroup;
    /// <summary>
    /// Unscaled time before which SfxGroup skips a new search; unscaled time keeps the retry moving
    /// even with a timeScale of 0.
    /// </summary>
    private static float _nextSearch;

    /// <summary>
    /// Lazily rendered clips; each stays null until its property is first read.
    /// </summary>
    private static AudioClip _chip, _roll, _drop, _win, _jackpot, _lose, _coin, _attract, _tick;

    /// <summary>
    /// State of the xorshift noise generator; it must stay nonzero because xorshift maps zero to
    /// zero. It is shared by all clips, so the noise inside a clip depends on which clips were
    /// rendered before it.
    /// </summary>
    private static uint _noiseState = 2654435769u;

    /// <summary>Die Mixergruppe fuer Effekte; gesucht hoechstens alle 5 Sekunden.</summary>
    public static AudioMixerGroup SfxGroup
    {
        get
        {
            // Once found, the group is returned on every call without searching again.
            if (_sfxGroup != null)
            {
                return _sfxGroup;
            }
            // Between searches callers get null, so Route reports false and sources play unrouted
            // until the next attempt.
            if (Time.unscaledTime < _nextSearch)
            {
                return null;
            }
            // Set before searching so a failing or throwing search also waits; a miss at 10.0 s
            // allows the next try at 15.0 s.
            _nextSearch = Time.unscaledTime + 5f;

            try
            {
                // Der Weg des Spiels selbst: SFX_Player kennt die Mixergruppe, aus der es spielt.
                var player = Object.FindFirstObjectByType<SFX_Player>();
                if (player != null && player.defaultMixerGroup != null)
                {
                    _sfxGroup = player.defaultMixerGroup;
                }

                // Mixer used by the later fallbacks: the found group's own mixer, or the master
                // mixer from StaticReferences, which may be null.
                var mixer = _sfxGroup != null ? _sfxGroup.audioMixer : MasterMixer;

                if (_sfxGroup == null && mixer != null)
                {
                    _sfxGroup = FindSfx(mixer);
                }

                // Sonst alle geladenen Gruppen, deren Mixer ein SFXVolume hat: bevorzugt "SFX",
                // danach eine Gruppe mit "sfx" im Namen.
                if (_sfxGroup == null)
                {
                    AudioMixerGroup sfx = null;
                    // Scans every loaded group, not only those in the active scene.
                    foreach (var group in Resources.FindObjectsOfTypeAll<AudioMixerGroup>())
                    {
                        if (group == null || group.audioMixer == null)
                        {
                            continue;
                        }
                        // GetFloat returns true only when the mixer exposes a parameter with that
                        // name, so groups of mixers without SFXVolume are skipped.
                        if (!group.audioMixer.GetFloat("SFXVolume", out _))
                        {
                            continue;
                        }

                        // An exact, case-insensitive "SFX" name ends the scan at once.
                        if (string.Equals(group.name, "SFX", System.StringComparison.OrdinalIgnoreCase))
                        {
                            _sfxGroup = group;
                            break;
                        }
                        // Otherwise the first group whose name contains "sfx" is remembered as a
                        // runner-up.
                        if (sfx == null && group.name.IndexOf("sfx", System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            sfx = group;
                        }
                        // If no mixer was known yet, the first qualifying group's mixer becomes
                        // the one whose master group is tried below.
                        if (mixer == null)
                        {
                            mixer = group.audioMixer;
                        }
                    }
                    // The runner-up is used only when no exact "SFX" group turned up.
                    if (_sfxGroup == null) _sfxGroup = sfx;
                }

                // Letzter Ausweg: die Master-Gruppe des gefundenen Mixers.
                if (_sfxGroup == null && mixer != null)
                {
                    // FindMatchingGroups returns the groups matching the path "Master"; the first
                    // one is used.
                    var master = mixer.FindMatchingGroups("Master");
                    if (master != null && master.Length > 0)
                    {
                        _sfxGroup = master[0];
                    }
                }

                if (_sfxGroup != null)
                {
                    // Logged only after a search, since later reads return the cached group before
                    // reaching this point.
                    CasinoLog.Info($"[Roulette/Audio] Ausgabe ueber Mixer-Gruppe '{_sfxGroup.name}' ({_sfxGroup.audioMixer.name}) - folgt Master- und SFX-Regler.");
                }
                else
                {
                    CasinoLog.Warning("[Roulette/Audio] Keine Mixergruppe gefunden - Lautstaerke folgt den Spielreglern nicht (Config: Audio.Volume).");
                }
            }
            catch (System.Exception exception)
            {
                // Any exception ends the search; a group found before the exception is still
                // cached and returned.
                CasinoLog.Warning($"[Roulette/Audio] Mixer-Suche fehlgeschlagen: {exception.Message}");
            }

            return _sfxGroup;
        }
    }

    /// <summary>Der Master-Mixer des Spiels aus den StaticReferences.</summary>
    private static AudioMixer MasterMixer
    {
        get
        {
            try
            {
                // A missing singleton instance or master group yields null instead of an
                // exception.
                var root = SingletonAsset<StaticReferences>.Instance != null
                    ? SingletonAsset<StaticReferences>.Instance.masterMixerGroup
                    : null;
                return root != null ? root.audioMixer : null;
            }
            catch (System.Exception exception)
            {
                // Logged at debug level only, because SfxGroup still has further fallbacks.
                CasinoLog.Debug($"[Roulette/Audio] StaticReferences nicht lesbar: {exception.Message}");
                return null;
            }
        }
    }

    /// <summary>Sucht die SFX-Gruppe in einem Mixer, der ein SFXVolume hat.</summary>
    private static AudioMixerGroup FindSfx(AudioMixer mixer)
    {
        // Mixers without an exposed SFXVolume are rejected, matching the check in the scan.
        if (mixer == null || !mixer.GetFloat("SFXVolume", out _))
        {
            return null;
        }

        // Tried in this order; the first spelling that matches any group wins.
        string[] roots = { "SFX", "Sfx", "sfx" };
        foreach (var root in roots)
        {
            var groups = mixer.FindMatchingGroups(root);
            if (groups != null && groups.Length > 0)
            {
                return groups[0];
            }
        }
        return null;
    }

    /// <summary>Verkabelt eine Quelle mit der Effektgruppe. Liefert false, wenn keine Gruppe bekannt ist.</summary>
    public static bool Route(AudioSource source)
    {
        if (source == null)
        {
            return false;
        }

        // May start a search, subject to the 5-second throttle.
        var group = SfxGroup;
        if (group == null)
        {
            // The source's current output group is left unchanged when no group is known.
            return false;
        }

        source.outputAudioMixerGroup = group;
        return true;
    }

    /// <summary>Eigene Lautstaerke aus der Config (0..2).</summary>
    public static float Volume => Plugin.SoundVolume != null
        ? Mathf.Clamp(Plugin.SoundVolume.Value, 0f, 2f)
        : 1f;

    /// <summary>Gesamt plus eigener Regler fuer die Lockmelodie (Config Audio.AttractVolume).</summary>
    public static float AttractVolume => Volume * (Plugin.AttractVolume != null
        ? Mathf.Clamp(Plugin.AttractVolume.Value, 0f, 2f)
        : 1f);

    /// <summary>Kurzes Klicken eines Chips.</summary>
    public static AudioClip Chip
    {
        get
        {
            var clip = _chip;
            if (clip == null)
            {
                // A 2900 Hz tone held 10 ms then decaying at rate 60, plus a noise burst that
                // starts decaying after 4 ms at rate 120 for a sharp attack.
                clip = Build("PeakCasino_Roulette_Chip", 0.16f, (t, duration) =>
                    Mathf.Sin(Tau * 2900f * t) * Env(t, 0f, 0.01f, 60f) * 0.7f
                    + Noise(t) * Env(t, 0f, 0.004f, 120f) * 0.5f);
                _chip = clip;
            }
            return clip;
        }
    }

    /// <summary>Rollgeraeusch der Kugel.</summary>
    public static AudioClip Roll
    {
        get
        {
            var clip = _roll;
            if (clip == null)
            {
                // Two hum sines at 240 and 361 Hz plus noise, scaled by a wobble swinging between
                // 0.6 and 1.0 3.3 times a second; there is no envelope, so the clip starts and
                // ends at full level.
                clip = Build("PeakCasino_Roulette_Roll", 1.2f, (t, duration) =>
                {
                    var hum = Mathf.Sin(Tau * 240f * t) * 0.1f + Mathf.Sin(Tau * 361f * t) * 0.06f;
                    var rumble = Noise(t) * 0.22f;
                    var wobble = 0.8f + 0.2f * Mathf.Sin(Tau * 3.3f * t);
                    return (hum + rumble) * wobble;
                });
                _roll = clip;
            }
            return clip;
        }
    }

    /// <summary>Tick der Kugel an einem Steg.</summary>
    public static AudioClip Tick
    {
        get
        {
            var clip = _tick;
            if (clip == null)
            {
                // 1800 Hz held 5 ms then decaying at rate 140; at 20 ms the level is exp(-0.015 *
                // 140), about 0.12.
                clip = Build("PeakCasino_Roulette_Tick", 0.08f, (t, duration) =>
                    Mathf.Sin(Tau * 1800f * t) * Env(t, 0f, 0.005f, 140f) * 0.8f);
                _tick = clip;
            }
            return clip;
        }
    }

    /// <summary>Springende Kugel, die im Fach landet.</summary>
    public static AudioClip Drop
    {
        get
        {
            var clip = _drop;
            if (clip == null)
            {
                clip = Build("PeakCasino_Roulette_Drop", 0.55f, (t, duration) =>
                {
                    var sample = 0f;
                    for (var bounce = 0; bounce < 6; bounce++)
                    {
                        // Bounce delays grow quadratically, 0, 12, 48, 108, 192 and 300 ms for
                        // bounces 0 to 5, so the gaps widen while pitch drops 120 Hz and gain 0.05
                        // per bounce.
                        var delay = bounce * bounce * 0.012f;
                        var local = t - delay;
                        // A bounce adds nothing before its own start time.
                        if (local >= 0f)
                        {
                            sample += Mathf.Sin(Tau * (1500f - bounce * 120f) * local)
                                * Env(local, 0f, 0.004f, 150f) * (0.5f - bounce * 0.05f);
                        }
                    }

                    // The landing thud begins at 300 ms, together with the last bounce, and adds a
                    // short noise burst.
                    var landing = t - 0.3f;
                    if (landing >= 0f)
                    {
                        sample += Mathf.Sin(Tau * 420f * landing) * Env(landing, 0f, 0.03f, 40f) * 0.9f
                            + Noise(t) * Env(landing, 0f, 0.01f, 90f) * 0.3f;
                    }
                    return sample;
                });
                _drop = clip;
            }
            return clip;
        }
    }

    /// <summary>Aufsteigendes Arpeggio bei einem Gewinn.</summary>
    public static AudioClip Win
    {
        get
        {
            var clip = _win;
            if (clip == null)
            {
                // Four notes of 0.17 s each; Arpeggio keeps the last note sounding from 0.51 s to
                // the end of the 0.95 s clip.
                clip = Build("PeakCasino_Roulette_Win", 0.95f, (t, duration) =>
                    Arpeggio(t, new[] { 523.25f, 659.25f, 783.99f, 1046.5f }, 0.17f, 0.9f));
                _win = clip;
            }
            return clip;
        }
    }

    /// <summary>Langes Arpeggio mit anschliessendem Akkord fuer einen grossen Gewinn.</summary>
    public static AudioClip Jackpot
    {
        get
        {
            var clip = _jackpot;
            if (clip == null)
            {
                clip = Build("PeakCasino_Roulette_Jackpot", 2.4f, (t, duration) =>
                {
                    // First 1.1 s: seven notes of 0.11 s, so the last note starts at 0.66 s and
                    // rings until the chord takes over.
                    if (t < 1.1f)
                    {
                        return Arpeggio(t, new[] { 523.25f, 659.25f, 783.99f, 1046.5f, 1318.5f, 1568f, 2093f }, 0.11f, 0.9f);
                    }

                    var local = t - 1.1f;
                    // Three sines averaged by the division below, so the chord stays within 1
                    // before the 2 percent, 6 Hz vibrato.
                    var chord = Mathf.Sin(Tau * 1046.5f * local) + Mathf.Sin(Tau * 1318.5f * local) + Mathf.Sin(Tau * 1568f * local);
                    var vibrato = 1f + 0.02f * Mathf.Sin(Tau * 6f * local);
                    // Fades in over 20 ms and holds 1.2 s; only 0.08 s of decay fits in the 2.4 s
                    // clip, ending near exp(-0.176), about 0.84.
                    return chord / 3f * vibrato * Env(local, 0.02f, 1.2f, 2.2f) * 0.8f;
                });
                _jackpot = clip;
            }
            return clip;
        }
    }

    /// <summary>Abfallender Saegezahn bei einem Verlust.</summary>
    public static AudioClip Lose
    {
        get
        {
            var clip = _lose;
            if (clip == null)
            {
                // Frequency falls linearly from 170 to 85 Hz over the clip, e.g. 127.5 Hz at 0.35
                // s, under a 10 ms attack, 0.6 s hold and decay rate 3.
                clip = Build("PeakCasino_Roulette_Lose", 0.7f, (t, duration) =>
                    Saw(Mathf.Lerp(170f, 85f, t / duration), t) * Env(t, 0.01f, 0.6f, 3f) * 0.45f);
                _lose = clip;
            }
            return clip;
        }
    }

    /// <summary>Zwei helle Muenzklaenge bei der Auszahlung.</summary>
    public static AudioClip Coin
    {
        get
        {
            var clip = _coin;
            if (clip == null)
            {
                clip = Build("PeakCasino_Roulette_Coin", 0.5f, (t, duration) =>
                {
                    // Time restarts at 0.22 s, so the second strike cuts the first one's tail and
                    // repeats it for the remaining 0.28 s.
                    var local = t < 0.22f ? t : t - 0.22f;
                    return (Mathf.Sin(Tau * 2350f * local) + 0.6f * Mathf.Sin(Tau * 3520f * local))
                        * Env(local, 0f, 0.2f, 22f) * 0.5f;
                });
                _coin = clip;
            }
            return clip;
        }
    }

    /// <summary>Lockmelodie des Tisches mit Bass und zwei Glockenschlaegen.</summary>
    public static AudioClip Attract
    {
        get
        {
            var clip = _attract;
            if (clip == null)
            {
                // The first read renders the whole clip, here 6 * 44100 = 264600 generator calls.
                clip = Build("PeakCasino_Roulette_Attract", 6f, (t, duration) =>
                {
                    float[] notes =
                    {
                        659.25f, 783.99f, 987.77f, 1318.5f, 987.77f, 783.99f, 659.25f, 587.33f,
                        698.46f, 880f, 1046.5f, 1396.9f, 1046.5f, 880f, 698.46f, 523.25f,
                    };
                    var sample = 0f;

                    // Sixteen melody notes of 0.17 s cover t below 2.72 s; beyond that the index
                    // reaches 16 and the melody falls silent. At t = 1.0 the index is 5.
                    var index = (int)(t / 0.17f);
                    if (index < notes.Length)
                    {
                        var local = t - index * 0.17f;
                        var note = notes[index];
                        var wave = Mathf.Sin(Tau * note * local)
                            + 0.4f * Mathf.Sin(Tau * note * 2f * local)
                            + 0.12f * Mathf.Sin(Tau * note * 4f * local);
                        sample += wave / 1.5f * Env(local, 0.004f, 0.03f, 9f) * 0.5f;
                    }

                    // The bass replays the same notes at half frequency, one octave lower, from
                    // 3.2 s to 5.92 s, ending inside the 6 s clip.
                    var bassTime = t - 3.2f;
                    if (bassTime >= 0f)
                    {
                        var bassIndex = (int)(bassTime / 0.17f);
                        if (bassIndex < notes.Length)
                        {
                            var local = bassTime - bassIndex * 0.17f;
                            var note = notes[bassIndex] * 0.5f;
                            sample += Mathf.Sin(Tau * note * local) * Env(local, 0.005f, 0.05f, 10f) * 0.28f;
                        }
                    }

                    // Bell strikes at 2.9 s and 5.8 s, each limited to 0.25 s.
                    foreach (var bellStart in new[] { 2.9f, 5.8f })
                    {
                        var local = t - bellStart;
                        if (local >= 0f && local < 0.25f)
                        {
                            sample += (Mathf.Sin(Tau * 2350f * local) + 0.5f * Mathf.Sin(Tau * 3520f * local))
                                * Env(local, 0f, 0.05f, 24f) * 0.22f;
                        }
                    }
                    return sample;
                });
                _attract = clip;
            }
            return clip;
        }
    }

    /// <summary>Huellkurve: linearer Anstieg, Halten, dann exponentielles Abklingen.</summary>
    private static float Env(float t, float attack, float hold, float decayRate)
    {
        // Negative time yields silence, which lets callers pass time relative to a delayed start.
        if (t < 0f)
        {
            return 0f;
        }
        // Linear ramp; with attack 0 this branch is never taken, so there is no division by zero.
        // Attack 0.004 at t = 0.002 gives 0.5.
        if (t < attack)
        {
            return t / attack;
        }

        // After attack plus hold the level falls as exp(-decayRate * elapsed); attack 0.005, hold
        // 0.02, rate 12 at t = 0.1 gives exp(-0.9), about 0.41.
        var decayTime = t - attack - hold;
        if (decayTime <= 0f)
        {
            return 1f;
        }
        return Mathf.Exp(-decayTime * decayRate);
    }

    private static float Saw(float freq, float t)
    {
        // Fractional part of the cycle count, mapped to -1..1; freq 100 at t = 0.0125 gives phase
        // 0.25 and output -0.5.
        var phase = freq * t % 1f;
        return 2f * phase - 1f;
    }

    /// <summary>Xorshift-Rauschen im Bereich -1..1.</summary>
    private static float Noise(float t)
    {
        // Each call advances the shared 32-bit state with shifts 13, 17 and 5; the time argument
        // is unused, so the output depends only on how many values were drawn before.
        _noiseState ^= _noiseState << 13;
        _noiseState ^= _noiseState >> 17;
        _noiseState ^= _noiseState << 5;
        // Dividing by uint.MaxValue maps the state to 0..1, then to -1..1.
        return _noiseState / (float)uint.MaxValue * 2f - 1f;
    }

    /// <summary>Spielt die Noten nacheinander; die letzte klingt laenger aus.</summary>
    private static float Arpeggio(float t, float[] notes, float noteLength, float gain)
    {
        // Elapsed time picks the note, clamped to the last one; noteLength 0.17 at t = 0.9 gives
        // 5, clamped to 3 for four notes, with local time 0.39 s.
        var index = Mathf.Min(notes.Length - 1, (int)(t / noteLength));
        var local = t - index * noteLength;
        var note = notes[index];
        // Fundamental plus second and third harmonics whose weights sum to 1.5, so dividing by 1.5
        // keeps the wave within 1.
        var wave = Mathf.Sin(Tau * note * local)
            + 0.35f * Mathf.Sin(Tau * note * 2f * local)
            + 0.15f * Mathf.Sin(Tau * note * 3f * local);
        // The last note holds 0.5 s before decaying, the others only 20 ms, so the final note
        // rings out.
        var hold = index == notes.Length - 1 ? 0.5f : 0.02f;
        return wave / 1.5f * Env(local, 0.005f, hold, 12f) * gain;
    }

    /// <summary>Erzeugt einen Mono-Clip aus einem Generator (Zeit, Dauer) und normalisiert ihn.</summary>
    private static AudioClip Build(string name, float seconds, System.Func<float, float, float> generator)
    {
        // Fractional samples are truncated.
        var sampleCount = (int)(seconds * Rate);
        var samples = new float[sampleCount];
        // Starting at 0.001 avoids dividing by zero for a silent generator.
        var peak = 0.001f;
        for (var i = 0; i < sampleCount; i++)
        {
            var time = i / (float)Rate;
            var value = generator(time, seconds);
            samples[i] = value;
            peak = Mathf.Max(peak, Mathf.Abs(value));
        }

        // Only attenuates: peak 1.7 gives gain 0.5 and a new peak of 0.85, while peak 0.5 gives
        // min(1, 1.7) = 1 and stays unchanged.
        var gain = Mathf.Min(1f, 0.85f / peak);
        for (var i = 0; i < sampleCount; i++)
        {
            samples[i] = Mathf.Clamp(samples[i] * gain, -1f, 1f);
        }

        // One channel and not streamed, so SetData fills the whole buffer at once.
        var clip = AudioClip.Create(name, sampleCount, 1, Rate, false);
        clip.SetData(samples, 0);
        return clip;
    }
}
