// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer (the game's engine);
// plain, a renderer keeps its materials and shadow mode and has world bounds from its mesh; property
// blocks are taken and not kept. Nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }

        /// <summary>A copy of the array; assign one back to change the slots.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = (Material[])value.Clone();
        }

        /// <summary>The mesh the bounds come from; null when the renderer draws none.</summary>
        internal virtual Mesh BoundsMesh => null;

        /// <summary>World-space box around the mesh's bounds; a point at the position without a mesh.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                return mesh != null ? Collider.ToWorld(transform.localToWorldMatrix, mesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }

        /// <summary>Nothing is drawn, so the overrides are not kept.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
    }
}
