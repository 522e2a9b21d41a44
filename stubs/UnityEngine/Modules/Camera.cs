// Stand-in for UnityEngine.Camera: renders nothing; world units are screen pixels (an identity projection). Not Unity's code.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera camera = Object.FindFirstObjectByType<Camera>();
                return camera != null ? camera : new GameObject("Main Camera").AddComponent<Camera>();
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }
}
