// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Application: a standalone player (not the editor); Quit asks the engine loop to stop.
using System;
using System.Globalization;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        static string persistent;
        internal static string dataPathValue;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// A fixed string in this stub, where Unity returns the version set in the project's player
        /// settings.
        /// </summary>
        public static string version => "1.0";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        // The user's language as the system gives it (the UI culture, from LANG); English when it names none.
        public static SystemLanguage systemLanguage => Enum.TryParse(CultureInfo.GetCultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName, out SystemLanguage l) ? l : SystemLanguage.English;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static string persistentDataPath
        {
            get
            {
                // Unity picks a per-user folder; this stub uses a folder named PersistentData
                // beside the program's files, created on first read.
                if (persistent == null) SetPersistentDataPath(Path.Combine(AppContext.BaseDirectory, "PersistentData"));
                return persistent;
            }
        }
        internal static void SetPersistentDataPath(string path)
        {
            persistent = Path.GetFullPath(path).TrimEnd('/', '\\');
            Directory.CreateDirectory(persistent);
            PlayerPrefs.Unload();
        }
        public static string dataPath => dataPathValue ?? AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static void Quit() => EngineLoop.Quit = true;
        /// <summary>
        /// Only logs the address, where Unity's player opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }
}
