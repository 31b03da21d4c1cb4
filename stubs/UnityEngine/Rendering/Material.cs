// Stand-in for UnityEngine.Material, Shader and Texture (Unity is not available here): there is no renderer,
// so a material only keeps the values the game sets, and the shaders' global values change nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Unity's Find gives null for an unknown name; this stub always makes a new shader,
        /// whatever the name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static void SetGlobalFloat(string name, float value)
        {
        }

        public static void SetGlobalInt(string name, int value)
        {
        }

        public static void EnableKeyword(string keyword)
        {
        }

        public static void DisableKeyword(string keyword)
        {
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _properties = new Dictionary<string, object>(source._properties);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// Only the type that was set reads back here: after SetVector, GetColor gives clear,
        /// whereas Unity shares colour and vector properties.
        /// </summary>
        private T Get<T>(string name) => _properties.TryGetValue(name, out object v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => _properties[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInt(string name, int value) => _properties[name] = (float)value;
        public void SetColor(string name, Color value) => _properties[name] = value;
        public Color GetColor(string name) => _properties.ContainsKey(name) ? Get<Color>(name) : Color.white;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(name);

        internal override Object CloneObject() => new Material(this) { name = name + "(Clone)" };
    }
}
