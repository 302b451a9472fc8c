// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// one display with a single resolution, 1920x1080 at 60 Hz.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        static readonly Resolution display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; private set; } = display.width;
        public static int height { get; private set; } = display.height;
        public static Resolution currentResolution => display;
        public static Resolution[] resolutions => new[] { display };
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            if (width > 0 && height > 0) { Screen.width = width; Screen.height = height; }
            fullScreenMode = fullscreenMode;
        }
    }
}
