// Stand-in for UnityEngine.ScriptableObject (Unity is not available here): data assets, made by the Launcher from Assets/.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = type.Name;
            return asset;
        }
    }
}
