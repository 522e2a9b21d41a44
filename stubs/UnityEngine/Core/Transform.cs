// Stand-in for UnityEngine.Transform: a plain stand-in, not Unity's code.
// Stored local values; world values composed through the parents (translate, rotate, scale). No layout.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform parentTransform;
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => Children.Count;

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotationValue.eulerAngles;
            set => localRotationValue = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        internal Vector3 lossyScale => parentTransform == null ? localScaleValue : Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 up => rotation * Vector3.up;

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 s = lossyScale;
            Vector3 p = Quaternion.Inverse(rotation) * (position - this.position);
            return new Vector3(Divide(p.x, s.x), Divide(p.y, s.y), Divide(p.z, s.z));
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        private static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            localRotationValue = localRotation;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform t = parent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make a Transform a child of itself or of its own children.");
                    return;
                }
            }
            bool was = gameObject.activeInHierarchy;
            Reparent(parent, worldPositionStays);
            if (was != gameObject.activeInHierarchy)
            {
                gameObject.RefreshTree();
            }
        }

        internal void Reparent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            if (parentTransform != null)
            {
                gameObject.SceneHandle = root.gameObject.SceneHandle;
                parentTransform.Children.Remove(this);
            }
            parentTransform = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScaleValue = new Vector3(Divide(s.x, ps.x), Divide(s.y, ps.y), Divide(s.z, ps.z));
            }
        }

        public Transform GetChild(int index) => Children[index];

        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                return;
            }
            List<Transform> siblings = parentTransform.Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        internal Transform CopyFrom(Transform source)
        {
            Transform target = source is RectTransform ? ToRect() : this;
            target.localPositionValue = source.localPositionValue;
            target.localRotationValue = source.localRotationValue;
            target.localScaleValue = source.localScaleValue;
            (target as RectTransform)?.CopyRect((RectTransform)source);
            return target;
        }

        internal RectTransform ToRect()
        {
            if (this is RectTransform rect)
            {
                return rect;
            }
            rect = new RectTransform { Owner = Owner, localPositionValue = localPositionValue };
            rect.localRotationValue = localRotationValue;
            rect.localScaleValue = localScaleValue;
            rect.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                parentTransform.Children[parentTransform.Children.IndexOf(this)] = rect;
            }
            rect.Children.AddRange(Children);
            foreach (Transform child in Children)
            {
                child.parentTransform = rect;
            }
            Owner.Components[0] = rect;
            MarkDestroyed();
            return rect;
        }
    }
}
