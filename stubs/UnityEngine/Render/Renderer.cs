// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer (the game's engine);
// plain, a renderer keeps its materials, property blocks and shadow mode, so the host program can read
// what would be drawn, and has world bounds from its mesh. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        /// <summary>Blocks given by SetPropertyBlock, by material index (-1: the whole renderer).</summary>
        private Dictionary<int, MaterialPropertyBlock> _blocks = new Dictionary<int, MaterialPropertyBlock>();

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

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) { _blocks.Remove(materialIndex); return; }
            var copy = new MaterialPropertyBlock();
            properties.CopyTo(copy);
            _blocks[materialIndex] = copy;
        }

        internal override void OnCloned()
        {
            var blocks = new Dictionary<int, MaterialPropertyBlock>();
            foreach (KeyValuePair<int, MaterialPropertyBlock> p in _blocks)
            {
                var copy = new MaterialPropertyBlock();
                p.Value.CopyTo(copy);
                blocks[p.Key] = copy;
            }
            _blocks = blocks;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
    }
}
