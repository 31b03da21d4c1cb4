using UnityEngine;

namespace Taldatec.CoAdapt.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>Places the transform where the source is: same position, rotation and scale.</summary>
        public static void CopyTransform(this Transform transform, Transform source)
        {
            transform.position = source.position;
            transform.rotation = source.rotation;
            // Local scale is copied, not world scale, so sizes differ when the two parents are
            // scaled differently.
            transform.localScale = source.localScale;
        }

        /// <summary>Puts the transform back at its parent's origin, unrotated and unscaled.</summary>
        public static void ResetTransform(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
}
