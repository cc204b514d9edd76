// Stand-in for Unity's UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider
// and Physics (the game's engine); plain, colliders have real world bounds, queries test them, ignored
// collision pairs are recorded. Nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The collider's box in its own transform's space.</summary>
        internal virtual Bounds LocalBounds => default;

        /// <summary>World-space box; empty when the collider is disabled or its object inactive.</summary>
        public Bounds bounds => enabled && gameObject.activeInHierarchy ? ToWorld(transform.localToWorldMatrix, LocalBounds) : default;

        /// <summary>The axis-aligned box around a local box's eight corners, moved by m.</summary>
        internal static Bounds ToWorld(Matrix4x4 m, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            var world = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            return world;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * (2f * radius));
    }

    /// <summary>Upright along the local y axis.</summary>
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Bounds LocalBounds => new Bounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius));
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : default;
    }

    public static class Physics
    {
        public const int AllLayers = -1;

        /// <summary>Pairs told to ignore each other, by instance ids (lower first).</summary>
        private static readonly HashSet<(int, int)> Ignored = new HashSet<(int, int)>();

        private static (int, int) Pair(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) Ignored.Add(Pair(collider1, collider2));
            else Ignored.Remove(Pair(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => Ignored.Contains(Pair(collider1, collider2));

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results)
            => OverlapBoxNonAlloc(center, halfExtents, results, Quaternion.identity, AllLayers);

        /// <summary>
        /// Every enabled collider of an active object in the world, on a layer of the mask, whose world
        /// bounds meet the box's world bounds; fills results up to its length and returns the count.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask)
        {
            Bounds query = Collider.ToWorld(Matrix4x4.TRS(center, orientation, Vector3.one), new Bounds(Vector3.zero, halfExtents * 2f));
            int n = 0;
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.InstanceID))
            {
                if (n >= results.Length) break;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.bounds.Intersects(query)) results[n++] = c;
            }
            return n;
        }
    }
}
