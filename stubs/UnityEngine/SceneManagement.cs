// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Scenes are built by builders the host registers with EngineLoop.RegisterScene; loads happen at the end of a frame.
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public float progress => isDone ? 1f : 0.9f;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName;
    }

    public static class SceneManager
    {
        internal static Scene active;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => EngineLoop.RequestLoad(sceneName, null);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineLoop.RequestLoad(sceneName, op);
            return op;
        }
        internal static void Changed(Scene previous, Scene next) => activeSceneChanged?.Invoke(previous, next);
    }
}
