// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// one 1920x1080 display at 60 Hz that offers three fullscreen resolutions; currentResolution is the
// fullscreen one while in a fullscreen mode, else the desktop's. As Unity's player, it keeps its mode and size in
// PlayerPrefs under the player's keys ("Screenmanager ...") and a start takes them back.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        static readonly Resolution display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        static readonly Resolution[] modes = { new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 }, display };
        static Resolution current = display;
        static FullScreenMode mode = FullScreenMode.FullScreenWindow;
        const string ModeKey = "Screenmanager Fullscreen mode", WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height";

        public static int width { get; private set; } = display.width;
        public static int height { get; private set; } = display.height;
        public static Resolution currentResolution => fullScreen ? current : display;
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static FullScreenMode fullScreenMode { get => mode; set => PlayerPrefs.SetInt(ModeKey, (int)(mode = value)); }
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            if (width > 0 && height > 0) { Screen.width = width; Screen.height = height; }
            current = new Resolution { width = Screen.width, height = Screen.height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : 60 };
            fullScreenMode = fullscreenMode;
            PlayerPrefs.SetInt(WidthKey, Screen.width);
            PlayerPrefs.SetInt(HeightKey, Screen.height);
        }

        // A start: the mode and size the player kept, else the desktop's size in a borderless window.
        internal static void Load() => SetResolution(PlayerPrefs.GetInt(WidthKey, display.width), PlayerPrefs.GetInt(HeightKey, display.height),
            (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow), 0);
    }
}
