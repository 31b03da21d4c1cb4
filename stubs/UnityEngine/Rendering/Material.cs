// Stand-in for UnityEngine.Material, Shader and Texture (Unity is not available here): there is no renderer,
// so they only keep the values the game sets.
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
        private static readonly Dictionary<string, float> _globalFloats = new Dictionary<string, float>();

        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
        public static void SetGlobalFloat(string name, float value) => _globalFloats[name] = value;
        public static void SetGlobalInt(string name, int value) => _globalFloats[name] = value;
        public static float GetGlobalFloat(string name) => _globalFloats.TryGetValue(name, out float v) ? v : 0f;
        public static void EnableKeyword(string keyword) => _globalFloats[keyword] = 1f;
        public static void DisableKeyword(string keyword) => _globalFloats[keyword] = 0f;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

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
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        private T Get<T>(string name) => _properties.TryGetValue(name, out object v) && v is T t ? t : default;

        public bool HasProperty(string name) => _properties.ContainsKey(name);
        public void SetFloat(string name, float value) => _properties[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInt(string name, int value) => _properties[name] = (float)value;
        public int GetInt(string name) => (int)Get<float>(name);
        public void SetColor(string name, Color value) => _properties[name] = value;
        public Color GetColor(string name) => _properties.ContainsKey(name) ? Get<Color>(name) : Color.white;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        internal override Object CloneObject() => new Material(this) { name = name + "(Clone)" };
    }
}
