// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Resources: files under <AppContext.BaseDirectory>/Assets/Resources/<path>.<any extension>.
// A TextAsset holds the file's text; a ScriptableObject is created and filled from the file's JSON (then OnEnable runs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((type, path), out var cached) && cached) return cached;
            string file = Find(path);
            if (file == null) return null;
            string text = File.ReadAllText(file);
            Object asset;
            // Any type that TextAsset can stand in for, Object included, gets the file as text,
            // whereas Unity returns the asset stored at the path. Any other type that is not a
            // concrete ScriptableObject gives null.
            if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(text);
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                asset = (Object)Cloner.New(type);
                Cloner.FillDefaults(asset);
                JsonUtility.FromJsonOverwrite(text, asset);
                EngineLoop.Send(asset, "Awake");
                EngineLoop.Send(asset, "OnEnable");
            }
            else return null;
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[(type, path)] = asset;
            return asset;
        }

        static string Find(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir) || name.Length == 0) return null;
            return Directory.EnumerateFiles(dir).Where(f => !f.EndsWith(".meta"))
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => EngineLoop.AllObjects(true).OfType<T>().Concat(loaded.Values.OfType<T>()).Where(o => o).Distinct().ToArray();
    }
}
