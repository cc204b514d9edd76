// Stand-in for Unity's UnityEngine.Audio.AudioMixer and AudioMixerGroup (the game's engine); plain, a mixer
// keeps its groups and the values of its exposed parameters. Nothing is mixed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public sealed class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> _exposed = new Dictionary<string, float>();

        private AudioMixer() { }

        /// <summary>
        /// Makes a mixer as the game ships it (host-facing). groupPaths are slash paths from the root
        /// group, parents before children, e.g. "Master", "Master/SFX"; exposed maps each exposed
        /// parameter to its start value.
        /// </summary>
        public static AudioMixer Create(string name, IEnumerable<string> groupPaths, IDictionary<string, float> exposed)
        {
            AudioMixer mixer = new AudioMixer { name = name };
            foreach (string path in groupPaths)
                mixer._groups.Add(new AudioMixerGroup(mixer, path));
            foreach (KeyValuePair<string, float> p in exposed)
                mixer._exposed[p.Key] = p.Value;
            return mixer;
        }

        /// <summary>The groups whose path contains subPath (case-sensitive), in hierarchy order.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in _groups)
                if (group != null && group.Path.Contains(subPath ?? "", StringComparison.Ordinal))
                    found.Add(group);
            return found.ToArray();
        }

        /// <summary>False when the mixer exposes no parameter of that name.</summary>
        public bool GetFloat(string name, out float value) => _exposed.TryGetValue(name, out value);
    }

    public sealed class AudioMixerGroup : Object
    {
        /// <summary>Slash path from the mixer's root group, e.g. "Master/SFX".</summary>
        internal readonly string Path;

        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            Path = path;
            int slash = path.LastIndexOf('/');
            name = slash >= 0 ? path.Substring(slash + 1) : path;
        }

        public AudioMixer audioMixer { get; }
    }
}
