// Stand-in for Unity's UnityEngine.ParticleSystem and ParticleSystemRenderer (the game's engine); plain,
// records each effect played with its start colour so the host program can list them. Nothing emits.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>One effect as the engine would have started it.</summary>
        public readonly struct PlayedEffect
        {
            /// <summary>Name of the effect's GameObject.</summary>
            public readonly string Effect;
            /// <summary>Name of the root object it belongs to.</summary>
            public readonly string Root;
            public readonly MinMaxGradient StartColor;

            public PlayedEffect(string effect, string root, MinMaxGradient startColor)
            {
                Effect = effect;
                Root = root;
                StartColor = startColor;
            }

            public override string ToString() => $"{Effect} at {Root} colour {StartColor.colorMin} - {StartColor.colorMax}";
        }

        /// <summary>Every effect started since the host last drained the list (host-facing).</summary>
        public static readonly List<PlayedEffect> Played = new List<PlayedEffect>();

        /// <summary>Returns the effects started since the last call and empties the list (host-facing).</summary>
        public static PlayedEffect[] TakePlayed()
        {
            PlayedEffect[] all = Played.ToArray();
            Played.Clear();
            return all;
        }

        private MinMaxGradient _startColor = new MinMaxGradient(Color.white, Color.white);

        public MainModule main => new MainModule(this);

        /// <summary>Starts this system and, with withChildren, every one below it; inactive ones stay still.</summary>
        public void Play(bool withChildren)
        {
            ParticleSystem[] systems = withChildren ? GetComponentsInChildren<ParticleSystem>() : gameObject.activeInHierarchy ? new[] { this } : new ParticleSystem[0];
            foreach (ParticleSystem ps in systems)
                Played.Add(new PlayedEffect(ps.name, ps.transform.root.name, ps._startColor));
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        /// <summary>A colour picked at random between two colours for each particle.</summary>
        public struct MinMaxGradient
        {
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
