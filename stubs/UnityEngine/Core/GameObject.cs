// Stand-in for UnityEngine.GameObject: a plain stand-in, not Unity's code.
// Every GameObject has a Transform (first component); a root belongs to the scene that was active when it was made.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal int SceneHandle = SceneManager.ActiveHandle;
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)Components[0];

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                RefreshTree();
            }
        }

        internal void RefreshTree()
        {
            foreach (MonoBehaviour behaviour in Components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Refresh();
            }
            foreach (Transform child in transform.Children.ToList())
            {
                if (child.gameObject.active)
                {
                    child.gameObject.RefreshTree();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                return componentType == typeof(RectTransform) ? transform.ToRect() : transform;
            }
            // No [RequireComponent] types are added and no [DisallowMultipleComponent] check is
            // made, though Unity's AddComponent does both.
            Component component = (Component)UnitySerialization.New(componentType);
            UnitySerialization.FillNulls(component, 0);
            Attach(component);
            (component as MonoBehaviour)?.Refresh();
            return component;
        }

        internal void Attach(Component component)
        {
            component.Owner = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.All.Add(behaviour);
            }
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        // The object it is called on is always searched; inactive children only with includeInactive.
        private IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            // Unity also skips the object itself when it is inactive and includeInactive is false.
            return Components.OfType<T>().Concat(transform.Children
                .Where(c => includeInactive || c.gameObject.activeInHierarchy)
                .SelectMany(c => c.gameObject.InChildren<T>(includeInactive)));
        }

        internal static GameObject CloneTree(GameObject source, UnitySerialization.Copy copy)
        {
            GameObject clone = new GameObject(source.name) { active = source.active };
            copy.Map[source] = clone;
            foreach (Component component in source.Components)
            {
                if (component is Transform t)
                {
                    copy.Map[t] = clone.transform.CopyFrom(t);
                    continue;
                }
                Component c = (Component)UnitySerialization.New(component.GetType());
                if (c is Behaviour b)
                {
                    b.EnabledFlag = ((Behaviour)component).EnabledFlag;
                }
                clone.Attach(c);
                copy.Map[component] = c;
            }
            foreach (Transform child in source.transform.Children)
            {
                CloneTree(child.gameObject, copy).transform.Reparent(clone.transform, false);
            }
            return clone;
        }

        internal override void DestroyObject()
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(tree);
            List<MonoBehaviour> behaviours = tree.SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours)
            {
                b.Disable();
            }
            foreach (MonoBehaviour b in behaviours)
            {
                b.SendDestroy();
            }
            transform.Reparent(null, false);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.Components)
                {
                    c.MarkDestroyed();
                }
                g.MarkDestroyed();
            }
        }

        private void Collect(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in transform.Children)
            {
                child.gameObject.Collect(tree);
            }
        }
    }
}
