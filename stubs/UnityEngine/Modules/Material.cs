// Stand-in for UnityEngine.Material: shader properties held by name, nothing is rendered. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
    }
}
