// Stand-in for Unity's UnityEngine.AudioClip (the game's engine); plain, keeps its samples in memory.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data = Array.Empty<float>();

        private AudioClip() { }

        /// <summary>Sample frames per channel.</summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Length in seconds.</summary>
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels],
            };
        }

        /// <summary>Writes interleaved samples starting at the sample frame offsetSamples, wrapping round the clip.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && i < _data.Length; i++)
                _data[(start + i) % _data.Length] = data[i];
            return true;
        }

        /// <summary>Reads interleaved samples starting at the sample frame offsetSamples, wrapping round the clip.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++)
                data[i] = _data[(start + i) % _data.Length];
            return true;
        }

        protected internal override Object CloneObject()
        {
            AudioClip copy = (AudioClip)base.CloneObject();
            copy._data = (float[])_data.Clone();
            return copy;
        }
    }
}
