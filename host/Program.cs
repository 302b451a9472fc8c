// The start: plays the part of Unity's player for this game. It registers a builder for each scene the
// code loads, loads the first one and runs the engine loop.
//   dotnet run --project host -- [--keys FILE] [--frames N] [--data DIR] [--scene NAME]
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string keys = null, data = null, scene = "Loader";
            int frames = int.MaxValue;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--keys": keys = args[i + 1]; break;
                    case "--frames": frames = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--scene": scene = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            Start(scene, data, keys);
            int ran = EngineLoop.Run(frames);
            EngineLoop.Shutdown();
            Console.WriteLine("Stopped after " + ran + " frames" + (EngineLoop.Quit ? " (quit)" : ""));
            return 0;
        }

        static bool started;

        // Registers the scenes, points the persistent data folder, feeds the keys and loads the first scene.
        public static void Start(string scene = "Loader", string data = null, string keys = null)
        {
            if (data != null) EngineLoop.PersistentDataPath = System.IO.Path.GetFullPath(data);
            if (keys != null) EngineLoop.LoadKeys(keys);
            if (!started)
            {
                started = true;
                Scenes.Register();
                SceneManager.activeSceneChanged += (prev, next) => Debug.Log("Scene loaded: " + next.name);
            }
            EngineLoop.Start(scene);
        }
    }
}
