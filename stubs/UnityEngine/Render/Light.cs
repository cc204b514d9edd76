// Stand-in for Unity's UnityEngine.Light (the game's engine); plain, keeps colour and intensity so the
// host program can read what would shine. Nothing lights.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
