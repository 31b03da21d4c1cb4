// Stand-in for UnityEngine's MeshFilter, Renderer and MeshRenderer (Unity is not available here): they hold
// their meshes and materials; nothing is drawn. The colliders are in Physics/Colliders.cs.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;
        // The copy that reading mesh made; a copy of this filter shares its mesh until it reads mesh itself.
        [System.NonSerialized] private Mesh _ownMesh;

        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }

        /// <summary>As in Unity, the first read of mesh gives this filter its own copy of a shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (_mesh == null || _mesh != _ownMesh)
                {
                    _mesh = _ownMesh = _mesh == null ? new Mesh() : Instantiate(_mesh);
                }
                return _mesh;
            }
            set => _mesh = _ownMesh = value;
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        // The copy that reading material made; a copy of this renderer shares its material until it reads material itself.
        [System.NonSerialized] private Material _ownMaterial;

        /// <summary>As in Unity, the first read of material gives this renderer its own copy of a shared material.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial != _ownMaterial)
                {
                    sharedMaterial = _ownMaterial = new Material(sharedMaterial);
                }
                return sharedMaterial;
            }
            set => sharedMaterial = _ownMaterial = value;
        }
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }
}
