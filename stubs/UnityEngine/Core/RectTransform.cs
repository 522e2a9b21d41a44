// Stand-in for UnityEngine.RectTransform: a plain stand-in, not Unity's code.
// Centred anchors and pivot: the anchored position is the local position's x and y; the rect is centred on the pivot
// and as large as sizeDelta. Stored values, no layout.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 size = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => size;
            set => size = value;
        }

        public Rect rect => new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y);

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        internal void CopyRect(RectTransform source) => size = source.size;
    }
}
