// Stand-in for UnityEngine.Component: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject Owner;

        public GameObject gameObject => Owner;

        public Transform transform => Owner?.transform;

        internal override string GetName() => Owner?.name;

        internal override void SetName(string value) => Owner.name = value;

        public T GetComponent<T>() => Owner.GetComponent<T>();

        public T[] GetComponents<T>() => Owner.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => Owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => Owner.GetComponentInParent<T>(includeInactive);

        internal override void DestroyObject()
        {
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            Owner?.Components.Remove(this);
            MarkDestroyed();
        }
    }
}
