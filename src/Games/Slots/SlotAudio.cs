using UnityEngine;
using UnityEngine.Audio;

namespace PeakCasino.Games.Slots;

/// <summary>
/// The slot machine's own sound kit - all synthesised at runtime and cached per clip.
/// </summary>
public static class SlotAudio
{
    private const int Rate = 44100;

    /// <summary>The game's volume, read live so tuning it takes effect mid-session.</summary>
    public static float Volume => Plugin.SoundVolume != null
        ? Mathf.Clamp(Plugin.SoundVolume.Value, 0f, 2f)
        : 1f;

    /// <summary>The attract loop's own (lower) level.</summary>
    public static float AttractVolume => Volume *
        (Plugin.AttractVolume != null ? Mathf.Clamp(Plugin.AttractVolume.Value, 0f, 2f) : 1f);

    // ---- Mixer routing ----------------------------------------------------

    private static AudioMixerGroup _sfxGroup;
    private static float _nextSearch;

    /// <summary>
    /// The mixer group slot sound is routed through so it rides the game's volume: the
    /// game's own SFX if a live SFX_Player exists, else the master mixer's SFX-named
    /// group, else any group in the scene exposing SFXVolume, else the mixer's Master
    /// group. Re-searched (every 5s) until something is found, then cached; null (sound
    /// plays un-routed) only if nothing offers one.
    /// </summary>
    public static AudioMixerGroup SfxGroup
    {
        get
        {
            // The != here is Unity's overloaded comparison, so a cached group that has since been
            // destroyed counts as null and the search resumes.
            if (_sfxGroup != null) return _sfxGroup;
            // Between searches this returns null, so sound plays un-routed until a search
            // succeeds; a search runs at most once every 5 seconds.
            if (Time.unscaledTime < _nextSearch) return null;
            // Advanced before searching, so a search that throws also waits 5 seconds before the
            // next try.
            _nextSearch = Time.unscaledTime + 5f;

            try
            {
                // The game's own SFX output, when a player exists yet (scene-bound, so
                // not worth caching until the scene has settled).
                var player = Object.FindFirstObjectByType<SFX_Player>();
                if (player != null && player.defaultMixerGroup != null)
                    _sfxGroup = player.defaultMixerGroup;

                // Searching the player's own mixer first keeps the fallbacks on the same mixer the
                // game's SFX uses.
                var mixer = _sfxGroup != null ? _sfxGroup.audioMixer : MasterMixer;
                if (_sfxGroup == null && mixer != null)
                    _sfxGroup = FindSfx(mixer);

                // Any live group that exposes SFXVolume.
                if (_sfxGroup == null)
                {
                    AudioMixerGroup named = null;
                    foreach (var g in Resources.FindObjectsOfTypeAll<AudioMixerGroup>())
                    {
                        if (g == null || g.audioMixer == null) continue;
                        // Only groups on a mixer that exposes SFXVolume qualify, so the group
                        // found follows the game's SFX slider.
                        if (!g.audioMixer.GetFloat("SFXVolume", out _)) continue;
                        // An exact "SFX" name wins and ends the scan; otherwise the first group
                        // whose name contains "sfx" is kept as the fallback.
                        if (string.Equals(g.name, "SFX", System.StringComparison.OrdinalIgnoreCase))
                        {
                            _sfxGroup = g;
                            break;
                        }
                        if (named == null && g.name.IndexOf("sfx", System.StringComparison.OrdinalIgnoreCase) >= 0)
                            named = g;
                        // Remembers the first qualifying mixer so the Master fallback below still
                        // has a mixer when no SFX-named group exists.
                        if (mixer is null) mixer = g.audioMixer;
                    }

                    if (_sfxGroup == null) _sfxGroup = named;
                }

                if (_sfxGroup == null && mixer != null)
                {
                    var groups = mixer.FindMatchingGroups("Master");
                    if (groups is { Length: > 0 }) _sfxGroup = groups[0];
                }

                if (_sfxGroup != null)
                    CasinoLog.Info($"[Slots.Audio] Ausgabe ueber Mixer-Gruppe '{_sfxGroup.name}' ({_sfxGroup.audioMixer.name}) - folgt Master- und SFX-Regler.");
                else
                    CasinoLog.Warning("[Slots.Audio] Keine Mixergruppe gefunden - Lautstaerke folgt den Spielreglern nicht (Config: Audio.Volume).");
            }
            catch (System.Exception ex)
            {
                // Logs and returns whatever was assigned before the failure; the next try comes
                // once the 5-second wait has passed.
                CasinoLog.Warning($"[Slots.Audio] Mixer-Suche fehlgeschlagen: {ex.Message}");
            }
            return _sfxGroup;
        }
    }

    private static AudioMixer MasterMixer
    {
        get
        {
            try
            {
                // Inside the try because reading the singleton can throw before its asset is
                // available; a failure here only means no master mixer.
                var group = Zorro.Core.SingletonAsset<StaticReferences>.Instance != null
                    ? Zorro.Core.SingletonAsset<StaticReferences>.Instance.masterMixerGroup
                    : null;
                return group != null ? group.audioMixer : null;
            }
            catch (System.Exception ex)
            {
                CasinoLog.Debug($"[Slots.Audio] StaticReferences nicht lesbar: {ex.Message}");
                return null;
            }
        }
    }

    private static AudioMixerGroup FindSfx(AudioMixer mixer)
    {
        // A mixer without SFXVolume is rejected outright; the three spellings cover the usual
        // casings of the group name.
        if (mixer == null || !mixer.GetFloat("SFXVolume", out _)) return null;
        foreach (var name in new[] { "SFX", "Sfx", "sfx" })
        {
            var found = mixer.FindMatchingGroups(name);
            if (found is { Length: > 0 }) return found[0];
        }

        return null;
    }

    /// <summary>Route a casino source through the game's SFX mixer group; false if none found.</summary>
    public static bool Route(AudioSource source)
    {
        if (source == null) return false;
        var group = SfxGroup;
        // Leaves the source's existing output untouched when no group is known.
        if (group == null) return false;
        source.outputAudioMixerGroup = group;
        return true;
    }

    // ---- Clips --------------------------------------------------------------

    private static AudioClip _lever;
    private static AudioClip _spin;
    private static AudioClip _stop;
    private static AudioClip _win;
    private static AudioClip _jackpot;
    private static AudioClip _lose;
    private static AudioClip _curse;
    private static AudioClip _coin;
    private static AudioClip _death;
    private static AudioClip _attract;

    public static AudioClip Lever => _lever ?? (_lever = Build("PeakCasinoSlots_Lever", 0.30f, (t, d) =>
    {
        // Handle thunk: a release click followed by the recoil snap.
        float thunk = Noise(t) * Env(t, 0f, 0.015f, 30f) * 0.6f
                      + Mathf.Sin(2f * Mathf.PI * 130f * t) * Env(t, 0.01f, 0.12f, 14f) * 0.7f;
        return thunk;
    }));

    public static AudioClip Spin => _spin ?? (_spin = Build("PeakCasinoSlots_Spin", 1.10f, (t, d) =>
    {
        // Reel-stepper clatter over a faint mechanical rumble.
        float cycle = t % 0.055f;
        // Restarts every 0.055 s, giving 20 clacks over the 1.10 s clip.
        float clack = Mathf.Sin(2f * Mathf.PI * 1900f * cycle) * Mathf.Exp(-cycle * 260f);
        float rumble = Mathf.Sin(2f * Mathf.PI * 70f * t) * 0.08f;
        return clack * 0.45f + rumble;
    }));

    public static AudioClip Stop => _stop ?? (_stop = Build("PeakCasinoSlots_Stop", 0.22f, (t, d) =>
    {
        // A reel settling: one firm mech-clunk.
        float clunk = Mathf.Sin(2f * Mathf.PI * 180f * t) * Env(t, 0f, 0.14f, 18f) * 0.8f
                      + Noise(t) * Env(t, 0f, 0.010f, 60f) * 0.4f;
        return clunk;
    }));

    public static AudioClip Win => _win ?? (_win = Build("PeakCasinoSlots_Win", 0.95f, (t, d) =>
    {
        // A bright rising arpeggio (C5-E5-G5-C6) with fast decay per note.
        return Arpeggio(t, new[] { 523.25f, 659.25f, 783.99f, 1046.50f }, 0.17f, 0.90f);
    }));

    public static AudioClip Jackpot => _jackpot ?? (_jackpot = Build("PeakCasinoSlots_Jackpot", 2.40f, (t, d) =>
    {
        // Seven 0.11 s notes; the top note starts at 0.66 s and rings until the chord takes over
        // at 1.10 s.
        if (t < 1.10f) return Arpeggio(t, new[] { 523.25f, 659.25f, 783.99f, 1046.50f, 1318.5f, 1568f, 2093f }, 0.11f, 0.9f);
        // A held major chord with a slight shimmer.
        float tt = t - 1.10f;
        float cascade = Mathf.Sin(2f * Mathf.PI * 1046.5f * tt) + Mathf.Sin(2f * Mathf.PI * 1318.5f * tt)
                        + Mathf.Sin(2f * Mathf.PI * 1568f * tt);
        float shimmer = 1f + 0.020f * Mathf.Sin(2f * Mathf.PI * 6f * tt);
        return cascade / 3f * shimmer * Env(tt, 0.02f, 1.2f, 2.2f) * 0.8f;
    }));

    public static AudioClip Lose => _lose ?? (_lose = Build("PeakCasinoSlots_Lose", 0.7f, (t, d) =>
    {
        // A soft, short downward glide.
        return Saw(Mathf.Lerp(170f, 85f, t / d), t) * Env(t, 0.010f, 0.60f, 3.0f) * 0.45f;
    }));

    public static AudioClip Curse => _curse ?? (_curse = Build("PeakCasinoSlots_Curse", 1.4f, (t, d) =>
    {
        // A detuned, downward growl with a wobbling edge. Short (1.4s).
        float f = Mathf.Lerp(240f, 95f, t / d);
        float a = Mathf.Sin(2f * Mathf.PI * f * t);
        float b = Mathf.Sin(2f * Mathf.PI * (f * 1.06f) * t); // detuned partner
        float wobble = 0.6f + 0.4f * Mathf.Sin(2f * Mathf.PI * 9f * t);
        return (a + b) * 0.5f * wobble * Env(t, 0.05f, 1.2f, 1.8f) * 0.7f;
    }));

    public static AudioClip Coin => _coin ?? (_coin = Build("PeakCasinoSlots_Coin", 0.5f, (t, d) =>
    {
        // Two coin ticks.
        float tick = t < 0.22f ? t : t - 0.22f;
        return (Mathf.Sin(2f * Mathf.PI * 2350f * tick) + 0.6f * Mathf.Sin(2f * Mathf.PI * 3520f * tick))
               * Env(tick, 0f, 0.20f, 22f) * 0.5f;
    }));

    public static AudioClip Death => _death ?? (_death = Build("PeakCasinoSlots_Death", 1.8f, (t, d) =>
    {
        // A low falling saw glide with noise, then a tail into silence.
        float s = Saw(Mathf.Lerp(110f, 40f, t / d), t) * 0.5f + Noise(t) * 0.15f;
        return s * Env(t, 0.05f, 1.5f, 1.5f) * 0.8f;
    }));

    public static AudioClip Attract => _attract ?? (_attract = Build("PeakCasinoSlots_Attract", 6f, (t, d) =>
    {
        // A 16th-note chiptune loop - quiet, looped.
        float[] notes = { 523.25f, 659.25f, 783.99f, 1046.50f, 1318.5f, 1046.50f, 783.99f, 659.25f,
                          587.33f, 698.46f, 880f, 1174.7f, 1318.5f, 1046.50f, 783.99f, 523.25f };
        float note = 0f;
        // Sixteen notes at 0.16 s span 2.56 s, so from 2.56 s to 6 s only the echo, ticks and hat
        // sound.
        int idx = (int)(t / 0.16f);
        if (idx < notes.Length)
        {
            float tt = t - idx * 0.16f;
            float f = notes[idx];
            float tone = Mathf.Sin(2f * Mathf.PI * f * tt) + 0.4f * Mathf.Sin(2f * Mathf.PI * f * 2f * tt)
                         + 0.12f * Mathf.Sin(2f * Mathf.PI * f * 4f * tt);
            note = tone / 1.5f * Env(tt, 0.004f, 0.03f, 9f) * 0.55f;
        }
        // A softer echo of each note a bar later.
        float shifted = t - 3f;
        if (shifted >= 0f)
        {
            int idx2 = (int)(shifted / 0.16f);
            if (idx2 < notes.Length)
            {
                float tt = shifted - idx2 * 0.16f;
                float f = notes[idx2] * 2f;
                note += Mathf.Sin(2f * Mathf.PI * f * tt) * Env(tt, 0.003f, 0.02f, 14f) * 0.22f;
            }
        }
        // Two high coin ticks in the mix.
        foreach (float ct in new[] { 2.7f, 5.75f })
        {
            float tick = t - ct;
            // The 5.75 s tick lasts 0.25 s and so ends exactly at the end of the 6 s clip.
            if (tick < 0f || tick >= 0.25f) continue;
            note += (Mathf.Sin(2f * Mathf.PI * 2350f * tick) + 0.5f * Mathf.Sin(2f * Mathf.PI * 3520f * tick))
                    * Env(tick, 0f, 0.05f, 24f) * 0.25f;
        }
        // A tiny hat tick.
        float step = t % 0.09f;
        note += Mathf.Sin(2f * Mathf.PI * 1500f * step) * Mathf.Exp(-step * 300f) * 0.06f;
        return note;
    }));

    // ---- Synthesis helpers ---------------------------------------------------

    private static float Env(float t, float attack, float hold, float decayRate)
    {
        if (t < 0f) return 0f;
        // When attack is 0 this branch never runs for t >= 0, so there is no division by zero.
        if (t < attack) return t / attack;
        // Ramps linearly up to 1, holds for `hold` seconds, then decays as exp(-after*decayRate);
        // for example, Env(0.23, 0.01, 0.12, 14) = exp(-1.4) ≈ 0.25.
        float after = t - attack - hold;
        return after > 0f ? Mathf.Exp(-after * decayRate) : 1f;
    }

    private static float Saw(float freq, float t)
    {
        float p = freq * t % 1f; // 0..1 phase
        return 2f * p - 1f;
    }

    /// <summary>
    /// xorshift state must be nonzero, otherwise every later value would stay 0.
    /// </summary>
    private static uint _noiseState = 0x9E3779B9;

    /// <summary>
    /// Ignores t; the state is shared, so the noise a clip gets depends on the order in which clips
    /// are built.
    /// </summary>
    private static float Noise(float t)
    {
        _noiseState ^= _noiseState << 13;
        _noiseState ^= _noiseState >> 17;
        _noiseState ^= _noiseState << 5;
        return _noiseState / (float)uint.MaxValue * 2f - 1f;
    }

    private static float Arpeggio(float t, float[] notes, float noteLength, float gain)
    {
        // Clamped so that time past the sequence keeps sounding the last note; Win's four 0.17 s
        // notes put the last one at 0.51 s.
        int idx = Mathf.Min(notes.Length - 1, (int)(t / noteLength));
        float tt = t - idx * noteLength;
        float f = notes[idx];
        float tone = Mathf.Sin(2f * Mathf.PI * f * tt) + 0.35f * Mathf.Sin(2f * Mathf.PI * f * 2f * tt)
                     + 0.15f * Mathf.Sin(2f * Mathf.PI * f * 3f * tt);
        // Only the last note holds for 0.5 s before decaying; the other notes fall off after 0.02
        // s.
        float decay = idx == notes.Length - 1 ? 0.5f : 0.02f; // last note decays out
        return tone / 1.5f * Env(tt, 0.005f, decay, 12f) * gain;
    }

    private static AudioClip Build(string name, float seconds, System.Func<float, float, float> generator)
    {
        // Mono, with the whole clip held in memory; for example, 1.10 s at 44100 Hz gives 48510
        // samples.
        int samples = (int)(seconds * Rate);
        var data = new float[samples];

        // Starting above zero keeps the division below finite for an all-silent clip.
        float peak = 0.001f;

        for (int i = 0; i < samples; i++)
        {
            float t = i / (float)Rate;
            float s = generator(t, seconds);
            data[i] = s;
            peak = Mathf.Max(peak, Mathf.Abs(s));
        }

        // Normalise so % gain values behave consistently across clips.
        float scale = Mathf.Min(1f, 0.85f / peak);

        for (int i = 0; i < samples; i++)
            data[i] = Mathf.Clamp(data[i] * scale, -1f, 1f);

        var clip = AudioClip.Create(name, samples, 1, Rate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
