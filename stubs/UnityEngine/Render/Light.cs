// Stand-in for Unity's UnityEngine.Light (the game's engine); plain, keeps colour and intensity, which
// the plug-in reads back to pulse its lights. Nothing lights.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
