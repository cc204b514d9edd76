using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Layout
{
    /// <summary>
    /// Ersatz-Durchgang am Flughafen-Gitter: Collider in der Zone werden gegenüber dem
    /// Flughafen-Collider ignoriert; beim Zerstören wird das zurückgenommen.
    /// </summary>
    public sealed class GatePassage : MonoBehaviour
    {
        /// <summary>
        /// World-space box given by its min and max corners, not by center and size.
        /// </summary>
        private static readonly Bounds Zone = MakeBounds(new Vector3(-14.2f, -1f, 121f), new Vector3(1.4f, 5f, 124.8f));

        private Collider _airport;
        private readonly List<Collider> _parts = new List<Collider>();
        /// <summary>
        /// Fixed buffer of 256 entries, allocated once per component.
        /// </summary>
        private readonly Collider[] _hits = new Collider[256];
        private readonly HashSet<Collider> _ignored = new HashSet<Collider>();
        private readonly HashSet<Collider> _now = new HashSet<Collider>();

        private static Bounds MakeBounds(Vector3 min, Vector3 max)
        {
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }

        /// <summary>
        /// Parented with worldPositionStays false, then the position is set in world space.
        /// BoxCollider.size is local, so it only matches the box when the parent is unscaled.
        /// Example: min (0,0,0) and max (2,4,1) give center (1,2,0.5) and size (2,4,1).
        /// </summary>
        private void Box(string name, Vector3 min, Vector3 max)
        {
            var go = new GameObject(name) { layer = gameObject.layer };
            go.transform.SetParent(transform, false);
            go.transform.position = (min + max) * 0.5f;
            go.AddComponent<BoxCollider>().size = max - min;
        }

        /// <summary>
        /// Restores every collision pair still recorded; colliders destroyed in the meantime are
        /// skipped. Without the airport collider there is nothing to restore.
        /// </summary>
        private void OnDestroy()
        {
            if (_airport == null) return;
            foreach (Collider c in _ignored)
                if (c != null) Physics.IgnoreCollision(c, _airport, false);
            _ignored.Clear();
        }
    }
}
