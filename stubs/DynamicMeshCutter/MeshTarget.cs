// Stand-in for DynamicMeshCutter's MeshTarget (an Asset Store library not served here): marks an object whose
// MeshFilter mesh may be cut, and says how its parts are made.
using UnityEngine;

namespace DynamicMeshCutter
{
    public class MeshTarget : MonoBehaviour
    {
        /// <summary>Per side of the cut (0 the side the plane normal points to, 1 the other): give the part a MeshCollider.</summary>
        public bool[] CreateMeshCollider = new bool[2];
        /// <summary>Per side: a rigid body for the part; this stand-in has no dynamics, so it is kept, not acted on.</summary>
        public bool[] CreateRigidbody = new bool[2];
        /// <summary>Each side is split further into its connected pieces.</summary>
        public bool SeparateMeshes;
        /// <summary>Each part's pivot is moved to the centre of its bounds (vertices shifted to match); otherwise the
        /// parts keep the target's pivot.</summary>
        public bool ApplyTranslation;
        /// <summary>The object copied for each part (the target itself or one of its parents); the target when empty.</summary>
        public GameObject GameobjectRoot;
    }
}
