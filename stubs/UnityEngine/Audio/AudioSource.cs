// Stand-in for Unity's UnityEngine.AudioSource (the game's engine); plain, records what would play so the
// host program can list it. Nothing sounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>One Play or PlayOneShot as the engine would have sounded it.</summary>
        public readonly struct PlayedSound
        {
            public readonly string Clip;
            /// <summary>volume, times volumeScale for a one-shot.</summary>
            public readonly float Volume;
            /// <summary>Name of the source's GameObject.</summary>
            public readonly string Source;
            public readonly bool Muted;
            /// <summary>Name of the output mixer group, null when none.</summary>
            public readonly string MixerGroup;

            public PlayedSound(string clip, float volume, string source, bool muted, string mixerGroup)
            {
                Clip = clip;
                Volume = volume;
                Source = source;
                Muted = muted;
                MixerGroup = mixerGroup;
            }

            public override string ToString()
                => $"{Clip} vol={Volume:0.###} at {Source}{(MixerGroup != null ? " -> " + MixerGroup : "")}{(Muted ? " (muted)" : "")}";
        }

        /// <summary>Every sound started since the host last drained the list (host-facing).</summary>
        public static readonly List<PlayedSound> Played = new List<PlayedSound>();

        /// <summary>Returns the sounds started since the last call and empties the list (host-facing).</summary>
        public static PlayedSound[] TakePlayed()
        {
            PlayedSound[] all = Played.ToArray();
            Played.Clear();
            return all;
        }

        private float _volume = 1f;

        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }

        /// <summary>Started by Play and not stopped since (nothing sounds, so no clip runs out).</summary>
        public bool isPlaying { get; private set; }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            isPlaying = true;
            Record(clip, volume);
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !isActiveAndEnabled) return;
            Record(clip, volume * volumeScale);
        }

        private void Record(AudioClip played, float effectiveVolume) => Played.Add(Sounding(played, effectiveVolume, gameObject.name));

        /// <summary>The clip as this source sounds it at that volume, under the given source name (host-facing).</summary>
        public PlayedSound Sounding(AudioClip played, float effectiveVolume, string source)
        {
            Audio.AudioMixerGroup group = outputAudioMixerGroup;
            return new PlayedSound(played.name, effectiveVolume, source, mute, group != null ? group.name : null);
        }
    }
}
