// Stand-in for Unity's UnityEngine.RectTransform (the game's engine): the rectangle of a UI or text object,
// which the plug-in only sizes. Plain, not a Transform here (nothing reads it as one); nothing is laid out.

namespace UnityEngine
{
    public sealed class RectTransform
    {
        public Vector2 sizeDelta { get; set; }
    }
}
