// Stand-in for UnityEngine.Renderer and LineRenderer: held values, nothing is drawn. Not Unity's code.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = Array.Empty<Vector3>();

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; }

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }
}
