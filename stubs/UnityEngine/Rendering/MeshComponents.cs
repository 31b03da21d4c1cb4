// Stand-in for UnityEngine's MeshFilter, Renderer and MeshRenderer (Unity is not available here): they hold
// their meshes, materials and bounds; nothing is drawn. The colliders are in Physics/Colliders.cs.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }

        /// <summary>As in Unity, reading mesh gives this filter its own copy of a shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = new Mesh();
                }
                return _mesh;
            }
            set => _mesh = value;
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        public virtual Bounds bounds
        {
            get
            {
                Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
                return m == null ? new Bounds(transform.position, Vector3.zero) : BoundsUtility.ToWorld(m.bounds, transform);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    internal static class BoundsUtility
    {
        /// <summary>The world-space box around a local box under a transform.</summary>
        public static Bounds ToWorld(Bounds local, Transform transform)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                result.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            }
            return result;
        }
    }
}
