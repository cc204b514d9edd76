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
        private float _pitch = 1f;
        private float _spatialBlend;
        private float _dopplerLevel = 1f;
        private float _spread;
        private readonly AnimationCurve[] _curves = new AnimationCurve[4];

        // Playback clock of Play(): _offset seconds into the clip at Time.time == _startedAt.
        private bool _playing;
        private float _startedAt;
        private float _offset;

        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float spatialBlend { get => _spatialBlend; set => _spatialBlend = Mathf.Clamp01(value); }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get => _dopplerLevel; set => _dopplerLevel = Mathf.Clamp(value, 0f, 5f); }
        public float spread { get => _spread; set => _spread = Mathf.Clamp(value, 0f, 360f); }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Whether the clip started by Play has not yet run out (or loops).</summary>
        private bool ClipRunning
            => _playing && clip != null && (loop || _offset + (Time.time - _startedAt) < clip.length);

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!ClipRunning) return _playing ? 0f : _offset;
                float position = _offset + (Time.time - _startedAt);
                return loop && clip.length > 0f ? position % clip.length : position;
            }
            set
            {
                _offset = clip != null ? Mathf.Clamp(value, 0f, clip.length) : Mathf.Max(0f, value);
                _startedAt = Time.time;
            }
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => _curves[(int)type] = curve;

        /// <summary>Starts the clip from the set time (from the start when it was already running).</summary>
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            if (ClipRunning) _offset = 0f;
            _playing = true;
            _startedAt = Time.time;
            Record(clip, volume);
        }

        public void Stop()
        {
            _playing = false;
            _offset = 0f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !isActiveAndEnabled) return;
            Record(clip, volume * volumeScale);
        }

        private void Record(AudioClip played, float effectiveVolume)
        {
            Audio.AudioMixerGroup group = outputAudioMixerGroup;
            Played.Add(new PlayedSound(played.name, effectiveVolume, gameObject.name, mute, group != null ? group.name : null));
        }
    }
}
