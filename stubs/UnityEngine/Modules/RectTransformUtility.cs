// Stand-in for UnityEngine.RectTransformUtility: plain geometry on the stored rects and the stand-in camera. Not Unity's code.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint;

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 origin = rect.position;
            Vector3 normal = rect.rotation * new Vector3(0f, 0f, 1f);
            worldPoint = Vector2.zero;
            if (Mathf.Abs(normal.z) < 1e-6f)
            {
                return false;
            }
            float z = origin.z - (normal.x * (screenPoint.x - origin.x) + normal.y * (screenPoint.y - origin.y)) / normal.z;
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, z);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Vector2[] quad = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                quad[i] = WorldToScreenPoint(cam, corners[i]);
            }
            return PolygonCollider2D.Contains(quad, screenPoint);
        }
    }
}
