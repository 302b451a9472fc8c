/*
 * In dev builds, writes error and exception log messages, plus text passed to Log, to a file in
 * the data folder. The static constructor sets the path and deletes any earlier file. Init, which
 * Unity runs on load, subscribes only when a path was set.
 */
using System;
using System.IO;
using UnityEngine;

public class ErrorLogger : MonoBehaviour
{
    private static string path;

    static ErrorLogger()
    {
        if (BuildManager.instance.devBuild)
        {
            ErrorLogger.path = Path.Combine(Application.dataPath, "miremex-log.txt");
            if (File.Exists(ErrorLogger.path))
            {
                File.Delete(ErrorLogger.path);
            }
        }
    }

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // A null path means this is not a dev build, so HandleLog is never registered and needs no
        // path check of its own.
        if (path == null)
        {
            return;
        }
        Application.logMessageReceived += HandleLog;
    }

    private static void HandleLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            // The trailing blank line separates entries.
            File.AppendAllText(path, $"{type}\n{condition}\n{stackTrace}\n\n");
        }
    }

    public static void Log(string s)
    {
        if (path == null)
        {
            return;
        }
        File.AppendAllText(path, $"{s}\n");
    }
}
