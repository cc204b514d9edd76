// Stand-in for Unity's UnityEngine.ParticleSystem and ParticleSystemRenderer (the game's engine); plain:
// nothing emits, and the start colour the plug-in sets is not kept (nothing reads it).

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public MainModule main => new MainModule();

        /// <summary>Starts the effect; nothing emits here.</summary>
        public void Play(bool withChildren)
        {
        }

        public struct MainModule
        {
            public MinMaxGradient startColor { get; set; }
        }

        /// <summary>A colour picked at random between two colours for each particle.</summary>
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color min, Color max)
            {
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
