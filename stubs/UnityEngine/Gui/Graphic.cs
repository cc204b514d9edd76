// Stand-in for Unity's UnityEngine.UI.Graphic (the game's engine, its UI package): the base of drawn UI
// elements, here of TextMeshPro's texts. Plain, nothing is drawn.

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        /// <summary>
        /// As in the engine, a graphic's object has a RectTransform in place of its Transform: the
        /// first call puts one in, with the same local position, rotation, scale, parent and children
        /// (the object moves to the end of its parent's children).
        /// </summary>
        public RectTransform rectTransform
        {
            get
            {
                if (transform is RectTransform rect) return rect;
                GameObject go = gameObject;
                Transform old = go.transform;
                rect = new RectTransform();
                rect.Attach(go);
                rect.CopyLocal(old);
                foreach (Transform child in old)
                {
                    child.Detach();
                    child.AttachTo(rect);
                }
                Transform parent = old.parent;
                if (parent != null)
                {
                    old.Detach();
                    rect.AttachTo(parent);
                }
                go.Components[0] = rect;
                old.DestroyNow();
                return rect;
            }
        }
    }
}
