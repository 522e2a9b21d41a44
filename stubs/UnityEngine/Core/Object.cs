// Stand-in for UnityEngine.Object: a plain stand-in, not Unity's code.
// Live objects are kept by instance id; Destroy takes effect at the end of the frame, after which the object is == null.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        internal static readonly SortedDictionary<int, Object> Live = new SortedDictionary<int, Object>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<(Object obj, double time)> delayedDestroy = new List<(Object, double)>();
        private string objectName = "";
        internal bool destroyed;

        public Object()
        {
            InstanceId = ++nextId;
            Live[InstanceId] = this;
        }

        internal int InstanceId { get; }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        /// <summary>
        /// The base name getter and setter make no destroyed check, unlike Unity, which throws when
        /// the name of a destroyed object is read or set.
        /// </summary>
        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value;

        public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => InstanceId;

        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        internal static Object FindById(int id) => Live.TryGetValue(id, out Object o) ? o : null;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);

        private static Object Clone(Object original, Transform parent)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            UnitySerialization.Copy copy = new UnitySerialization.Copy();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object clone = (Object)UnitySerialization.New(original.GetType());
                copy.Map[original] = clone;
                UnitySerialization.CopyFields(original, clone, original.GetType(), copy, 0);
                copy.Finish();
                clone.name = original.name + "(Clone)";
                (clone as ScriptableObject)?.Wake();
                return clone;
            }
            GameObject root = GameObject.CloneTree(source, copy);
            foreach (KeyValuePair<Object, Object> pair in copy.Map.Where(p => p.Key is Component).ToList())
            {
                UnitySerialization.CopyFields(pair.Key, pair.Value, pair.Key.GetType(), copy, 0);
            }
            copy.Finish();
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.Reparent(parent, false);
            }
            root.RefreshTree();
            return copy.Map[original];
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (t > 0f)
            {
                delayedDestroy.Add((obj, Time.ScaledNow + t));
            }
            else if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void ProcessDestroys()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (delayedDestroy[i].time <= Time.ScaledNow)
                {
                    pendingDestroy.Add(delayedDestroy[i].obj);
                    delayedDestroy.RemoveAt(i);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!IsNull(o))
            {
                o.DestroyObject();
            }
        }

        internal virtual void DestroyObject() => MarkDestroyed();

        internal void MarkDestroyed()
        {
            destroyed = true;
            Live.Remove(InstanceId);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.SceneHandle = SceneManager.DontDestroyHandle;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => Found<T>(findObjectsInactive).FirstOrDefault();

        /// <summary>
        /// sortMode is ignored; results always follow the ascending instance ids of the sorted Live
        /// map, which meets InstanceID sorting and is also an allowed order for None.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => Found<T>(FindObjectsInactive.Exclude).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Found<T>(findObjectsInactive).ToArray();

        private static IEnumerable<T> Found<T>(FindObjectsInactive inactive) where T : Object
        {
            bool include = inactive == FindObjectsInactive.Include;
            foreach (T o in Live.Values.OfType<T>().ToList())
            {
                GameObject go = o as GameObject ?? (o as Component)?.gameObject;
                if (o is Component && go == null || go != null && !include && !go.activeInHierarchy)
                {
                    continue;
                }
                yield return o;
            }
        }
    }
}
