// Stand-in for UnityEngine.Camera (Unity is not available here): nothing is rendered; it keeps its settings and
// does the projection maths between the world and the screen (pixels, origin at the bottom left).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? _aspect;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllObjects())
                {
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy)
                    {
                        foreach (Camera camera in go.GetComponents<Camera>())
                        {
                            if (camera.enabled)
                            {
                                return camera;
                            }
                        }
                    }
                }
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Width over height of the target, unless set.</summary>
        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        /// <summary>Half the view's height at distance 1 (perspective) or in units (orthographic).</summary>
        private float HalfHeight => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>The ray from the near plane through the pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0f));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            float x = (pos.x * 2f - 1f) * HalfHeight * aspect, y = (pos.y * 2f - 1f) * HalfHeight;
            Quaternion rotation = transform.rotation;
            if (orthographic)
            {
                return new Ray(transform.position + rotation * new Vector3(x, y, nearClipPlane), rotation * Vector3.forward);
            }
            var local = new Vector3(x, y, 1f);
            return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local);
        }

        /// <summary>Pixel x, y of the world point, and z its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float scale = orthographic ? 1f : local.z;
            return new Vector3((local.x / (scale * HalfHeight * aspect) + 1f) * 0.5f, (local.y / (scale * HalfHeight) + 1f) * 0.5f, local.z);
        }
    }
}
