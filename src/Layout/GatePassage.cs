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
        private readonly List<Collider> _left = new List<Collider>();

        /// <summary>
        /// Makes the passage for the airport collider: a floor slab under the zone and a wall at
        /// each end of it, so a player whose collision with the airport is ignored still stands
        /// on something and cannot leave the passage sideways into the airport's walls.
        /// </summary>
        public static GatePassage Create(Collider airport)
        {
            var go = new GameObject("CasinoGatePassage") { layer = airport.gameObject.layer };
            var passage = go.AddComponent<GatePassage>();
            passage._airport = airport;
            Vector3 min = Zone.min, max = Zone.max;
            passage.Box("Floor", new Vector3(min.x, min.y, min.z), new Vector3(max.x, 0f, max.z));
            passage.Box("WallWest", new Vector3(min.x - 0.4f, 0f, min.z), new Vector3(min.x, max.y, max.z));
            passage.Box("WallEast", new Vector3(max.x, 0f, min.z), new Vector3(max.x + 0.4f, max.y, max.z));
            passage._parts.AddRange(go.GetComponentsInChildren<Collider>(true));
            CasinoLog.Info($"[Gate] Durchgang ueber '{airport.name}' aufgebaut.");
            return passage;
        }

        /// <summary>
        /// Every physics step: colliders inside the zone ignore the airport; one that has left the
        /// zone gets its collision with the airport back.
        /// </summary>
        private void FixedUpdate()
        {
            if (_airport == null) return;
            _now.Clear();
            int n = Physics.OverlapBoxNonAlloc(Zone.center, Zone.extents, _hits);
            for (int i = 0; i < n; i++)
            {
                Collider c = _hits[i];
                if (c == null || c == _airport || _parts.Contains(c)) continue;
                _now.Add(c);
                if (_ignored.Add(c)) Physics.IgnoreCollision(c, _airport, true);
            }
            _left.Clear();
            foreach (Collider c in _ignored)
                if (!_now.Contains(c)) _left.Add(c);
            foreach (Collider c in _left)
            {
                _ignored.Remove(c);
                if (c != null) Physics.IgnoreCollision(c, _airport, false);
            }
        }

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
