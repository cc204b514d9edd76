// Stand-in for Unity's UnityEngine.UI.Graphic (the game's engine, its UI package): the base of drawn UI
// elements, here of TextMeshPro's texts. Plain, nothing is drawn.

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        /// <summary>The graphic's rectangle; the object keeps its plain Transform.</summary>
        public RectTransform rectTransform { get; } = new RectTransform();
    }
}
