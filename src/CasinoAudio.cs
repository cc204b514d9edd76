/*
 * Routes the mod's sounds through the game's SFX mixer and builds its short effect clips in code,
 * with no audio files. SfxGroup looks for the mixer group lazily. It retries at most once every
 * five seconds until a group is found, then caches it. Source and PlayUi create AudioSources that
 * use that group, and Play assigns it late to a source created before it was found. Play scales
 * every one-shot by the configured SoundVolume. Each clip property synthesizes its samples through
 * Build on first access and reuses the same clip afterwards.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace PeakCasino
{
    public static class CasinoAudio
    {
        /// <summary>
        /// Cached SFX group; once it is non-null the getter returns it without searching again.
        /// </summary>
        private static AudioMixerGroup? _sfx;
        /// <summary>
        /// Unscaled time before which a null result is returned without a new search, so a paused
        /// timeScale of 0 cannot stall retries.
        /// </summary>
        private static float _nextSearch;

        /// <summary>The game's SFX mixer group, so casino sounds fade with the master volume.</summary>
        public static AudioMixerGroup? SfxGroup
        {
            get
            {
                if (_sfx != null || Time.unscaledTime < _nextSearch)
                {
                    return _sfx;
                }
                // The next search time is set before the search, so a search that throws also
                // waits five seconds before the next attempt.
                _nextSearch = Time.unscaledTime + 5f;
                try
                {
                    // First choice is the default group of a live SFX_Player in the scene.
                    SFX_Player? player = Object.FindFirstObjectByType<SFX_Player>();
                    if (player != null && player.defaultMixerGroup != null)
                    {
                        _sfx = player.defaultMixerGroup;
                    }
                    if (_sfx == null)
                    {
                        // Fallback path goes from the StaticReferences master group to its mixer,
                        // then to the first group whose path matches "SFX"; a null at any step
                        // leaves _sfx null.
                        AudioMixerGroup? master = Zorro.Core.SingletonAsset<StaticReferences>.Instance != null
                            ? Zorro.Core.SingletonAsset<StaticReferences>.Instance.masterMixerGroup : null;
                        AudioMixer? mixer = master != null ? master.audioMixer : null;
                        AudioMixerGroup[]? groups = mixer != null ? mixer.FindMatchingGroups("SFX") : null;
                        if (groups != null && groups.Length > 0)
                        {
                            _sfx = groups[0];
                        }
                    }
                    if (_sfx != null)
                    {
                        // This logs once, because a found group is cached and the getter returns
                        // early from then on.
                        CasinoLog.Info("[Audio] Ausgabe ueber Mixer-Gruppe '" + _sfx.name + "'.");
                    }
                }
                catch (System.Exception ex)
                {
                    CasinoLog.Warning("[Audio] Mixer-Suche fehlgeschlagen: " + ex.Message);
                }
                return _sfx;
            }
        }

        /// <summary>
        /// Adds a 3D source with logarithmic rolloff, full volume within 1.5 m and no Doppler
        /// shift; the group may still be null here, and Play fills it in later.
        /// </summary>
        public static AudioSource Source(GameObject host, float maxDistance)
        {
            AudioSource src = host.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.spatialBlend = 1f;
            src.rolloffMode = AudioRolloffMode.Logarithmic;
            src.minDistance = 1.5f;
            src.maxDistance = maxDistance;
            src.dopplerLevel = 0f;
            src.outputAudioMixerGroup = SfxGroup;
            return src;
        }

        public static void Play(AudioSource? source, AudioClip? clip, float volume = 1f, float pitch = 1f)
        {
            if (source == null || clip == null)
            {
                return;
            }
            // Late binding for sources created before the mixer group was found.
            if (source.outputAudioMixerGroup == null)
            {
                source.outputAudioMixerGroup = SfxGroup;
            }
            source.pitch = pitch;
            // Final gain is the call volume times the config value, e.g. 0.8 × 0.5 gives 0.4;
            // SoundVolume is bound between 0 and 2.
            source.PlayOneShot(clip, volume * Plugin.SoundVolume.Value);
        }

        // 2D source that survives scene changes; shops and NPCs don't have a stable 3D source.
        private static AudioSource? _ui;
        /// <summary>
        /// Creates one persistent 2D source on first use with spatialBlend 0, so it has no distance
        /// falloff. Its mixer group is left unset here for Play to assign. If the host object is
        /// destroyed, Unity's null check makes _ui read as null and a new host is created.
        /// </summary>
        public static void PlayUi(AudioClip? clip, float volume = 1f)
        {
            if (_ui == null)
            {
                GameObject host = new GameObject("PeakCasino_Audio");
                Object.DontDestroyOnLoad(host);
                _ui = host.AddComponent<AudioSource>();
                _ui.playOnAwake = false;
                _ui.spatialBlend = 0f;
            }
            Play(_ui, clip, volume);
        }

        // ----- Procedural clips: no asset files, nothing to lose in the bundle -----
        private static AudioClip? _tick, _win, _coin, _lose;

        /// <summary>
        /// 0.05 s clip: a 1800 Hz sine mixed half and half with noise under exp(-90t), which has
        /// fallen to about 0.011 by the end.
        /// </summary>
        public static AudioClip Tick => _tick ?? (_tick = Build("PeakCasino_Tick", 0.05f, (t, d) =>
        {
            // Dry plastic strike: high quick partials under a fast decay.
            float env = Mathf.Exp(-t * 90f);
            float s = (float)(System.Math.Sin(t * 2f * System.Math.PI * 1800d) * 0.5 + Noise(t) * 0.5);
            return s * env * 0.8f;
        }));

        public static AudioClip Win => _win ?? (_win = Build("PeakCasino_Win", 0.9f, (t, d) =>
        {
            // Three rising bell notes: C5 E5 G5.
            double[] notes = { 523.25, 659.25, 783.99 };
            // Picks the note by time slot, and local restarts the envelope for each note. For
            // example, t = 0.40 gives i = 2 and local = 0.04. The last note decays at 3.5 instead
            // of 9 so it rings through the remaining 0.54 s, while the sine phase uses absolute t.
            int i = t < 0.18f ? 0 : t < 0.36f ? 1 : 2;
            float local = t - (i * 0.18f);
            float env = Mathf.Exp(-local * (i == 2 ? 3.5f : 9f));
            double f = notes[i];
            double s = System.Math.Sin(t * 2f * System.Math.PI * f) * 0.6
                     + System.Math.Sin(t * 2f * System.Math.PI * f * 2d) * 0.2;
            return (float)s * env * 0.7f;
        }));

        public static AudioClip Coin => _coin ?? (_coin = Build("PeakCasino_Coin", 0.35f, (t, d) =>
        {
            // Two-part sparkle: a high ping, then a second one a third above.
            double s = System.Math.Sin(t * 2f * System.Math.PI * 2093d) * Mathf.Exp(-t * 18f);
            // The second ping starts at 0.07 s with its own time origin, so its envelope starts at
            // full strength.
            if (t > 0.07f)
            {
                s += System.Math.Sin((t - 0.07f) * 2f * System.Math.PI * 2637d) * Mathf.Exp(-(t - 0.07f) * 14f);
            }
            // Scaling by 0.45 keeps the sum of the two pings at or below 0.9 before Build clamps
            // it.
            return (float)s * 0.45f;
        }));

        public static AudioClip Lose => _lose ?? (_lose = Build("PeakCasino_Lose", 0.6f, (t, d) =>
        {
            // Falling, dull tone (busted / eliminated).
            float f = 330f - (t * 160f);
            // The frequency term falls from 330 at t = 0 to 234 at the 0.6 s end.
            float env = Mathf.Exp(-t * 4f);
            return (float)System.Math.Sin(t * 2f * System.Math.PI * f) * env * 0.5f;
        }));

        /// <summary>
        /// Maps Perlin output from about 0..1 to about -1..1; the same t always gives the same
        /// value, so rebuilt clips are identical.
        /// </summary>
        private static float Noise(float t)
        {
            // Deterministic pseudo-noise per sample; no System.Random state to share.
            return Mathf.PerlinNoise(t * 9000f, 0.37f) * 2f - 1f;
        }

        /// <summary>
        /// Renders a mono clip at 44.1 kHz with n = ceil(seconds × rate) samples, e.g. 0.05 s gives
        /// 2205. Each sample is computed from t = i / rate. The clip is created unstreamed, so the
        /// whole buffer is set at once.
        /// </summary>
        private static AudioClip Build(string name, float seconds, System.Func<float, float, float> sample)
        {
            const int rate = 44100;
            int n = Mathf.CeilToInt(seconds * rate);
            float[] data = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)rate;
                // Hard 20ms fade at the end so looping/short clips never pop.
                float tail = Mathf.Clamp01((seconds - t) / 0.02f);
                // The tail gain is 1 until the last 20 ms, then falls linearly; 10 ms before the
                // end it is 0.5. The result is clamped to the valid range of -1 to 1.
                data[i] = Mathf.Clamp(sample(t, seconds) * tail, -1f, 1f);
            }
            AudioClip clip = AudioClip.Create(name, n, 1, rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
