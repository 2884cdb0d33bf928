// Stand-in for UnityEngine.SceneManagement: a scene is a builder the host registered under its name; loading one
// destroys the scene's objects, runs the builder and raises sceneLoaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        public string name { get; internal set; }
    }

    public static class SceneManager {
        // The host's scenes, by name, in build order.
        public static readonly List<KeyValuePair<string, Action>> Builders = new List<KeyValuePair<string, Action>>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        static Scene active;
        static string pending;
        static AsyncOperation pendingOp;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            pending = sceneName;
            pendingOp = null;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            pending = sceneName;
            pendingOp = new AsyncOperation();
            return pendingOp;
        }

        // Loads at once (the host's first scene); LoadScene itself takes effect at the start of the next frame.
        public static void LoadNow(string sceneName) {
            int index = Builders.FindIndex(b => b.Key == sceneName);
            if (index < 0) {
                Debug.Output("Scene '" + sceneName + "' is not part of this program: the run ends here.");
                Engine.DestroyScene();
                Engine.Quit();
                return;
            }
            Debug.Output("Scene loaded: " + sceneName);
            Engine.DestroyScene();
            active = new Scene { name = sceneName };
            Time.LevelLoaded();
            Engine.BeginBuild();
            try {
                Builders[index].Value();
            } finally {
                Engine.EndBuild();
            }
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void ProcessPending() {
            if (pending == null) return;
            string name = pending;
            AsyncOperation op = pendingOp;
            pending = null;
            pendingOp = null;
            LoadNow(name);
            if (op != null) op.Complete();
        }

        internal static void Reset() {
            pending = null;
            pendingOp = null;
            sceneLoaded = null;
            active = default(Scene);
        }
    }
}
