// Stand-in for Unity's UnityEngine.ParticleSystem and ParticleSystemRenderer (the game's engine); plain:
// keeps its start colour, nothing emits.

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white, Color.white);

        public MainModule main => new MainModule(this);

        /// <summary>Starts the effect; nothing emits here.</summary>
        public void Play(bool withChildren)
        {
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
