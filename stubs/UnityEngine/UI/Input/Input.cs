// Stand-in for the legacy UnityEngine.Input: a plain stand-in, not Unity's code. Keys are only what the host feeds;
// there is no mouse, so its position and scroll stay zero.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

        static Input()
        {
            PlayerLoop.FrameEnded += EndFrame;
        }

        // Stand-in only: the host presses a key for the next frame; it is released at the frame after.
        public static void PressForOneFrame(KeyCode key)
        {
            s_Up.Remove(key);
            s_Down.Add(key);
        }

        private static void EndFrame()
        {
            s_Up.Clear();
            s_Up.UnionWith(s_Down);
            s_Down.Clear();
        }

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetKey(KeyCode key) => s_Down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static Vector3 mousePosition { get; }

        public static Vector2 mouseScrollDelta { get; }
    }
}
