// Stand-in for UnityEngine.Screen and FullScreenMode: held values of a simulated 1920x1080 display, not Unity's code.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }
}
