// Stand-in for Unity's UnityEngine.RectTransform (the game's engine): the transform of a UI or text object,
// with the size of its rectangle. Plain, nothing is laid out.

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }
}
