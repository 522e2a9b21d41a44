// Stand-in for UnityEngine.VFX.VisualEffect and VisualEffectAsset: properties held by name, no particles. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffectAsset : Object
    {
    }

    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public VisualEffectAsset visualEffectAsset { get; set; }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Has is true only after a Set call of the same type with that name, unlike Unity, which
        /// checks the properties the asset exposes.
        /// </summary>
        private bool Has<T>(string name) => properties.TryGetValue(name, out object v) && v is T;
        public bool HasBool(string name) => Has<bool>(name);
        public bool HasFloat(string name) => Has<float>(name);
        public bool HasInt(string name) => Has<int>(name);
        public bool HasTexture(string name) => Has<Texture>(name);
        public bool HasVector3(string name) => Has<Vector3>(name);
        public bool HasVector4(string name) => Has<Vector4>(name);
        public void SetBool(string name, bool b) => properties[name] = b;
        public void SetFloat(string name, float f) => properties[name] = f;
        public void SetInt(string name, int i) => properties[name] = i;
        public void SetTexture(string name, Texture t) => properties[name] = t;
        public void SetVector2(string name, Vector2 v) => properties[name] = v;
        public void SetVector3(string name, Vector3 v) => properties[name] = v;
        public void SetVector4(string name, Vector4 v) => properties[name] = v;
    }
}
