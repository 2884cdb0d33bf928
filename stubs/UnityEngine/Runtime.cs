// Stand-in for UnityEngine's runtime services: Time, Random, Debug, Application, Resources, TextAsset,
// Screen, Cursor, QualitySettings and the inspector attributes. Time is virtual (fixed frame step); Random is seedable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public static class Time {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        static float frameDelta;
        static float levelLoadTime;
        internal static bool inFixedStep;
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }

        internal static void BeginFrame() {
            frameCount++;
            unscaledDeltaTime = Engine.FrameTime;
            frameDelta = Engine.FrameTime * timeScale;
            time += frameDelta;
            unscaledTime += unscaledDeltaTime;
        }
        internal static void LevelLoaded() { levelLoadTime = time; }
        internal static void Reset() {
            time = unscaledTime = frameDelta = levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = Engine.FrameTime;
        }
    }

    public static class Random {
        static System.Random rng = new System.Random(0);
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static float value { get { return (float)rng.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (max - min) * value; }
    }

    public static class Debug {
        // Every line the game logs goes here; the host prints it, a test may read it.
        public static Action<string> Output = Console.WriteLine;
        public static void Log(object message) { Output(Convert.ToString(message)); }
        public static void LogWarning(object message) { Output("Warning: " + message); }
        public static void LogError(object message) { Output("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception ex) {
            string trace = string.Join(" | ", (ex.StackTrace ?? "").Split('\n').Take(3).Select(l => l.Trim()));
            Output("Exception: " + ex.GetType().Name + ": " + ex.Message + " | " + trace);
        }
    }

    public static class Application {
        static string userDir = Path.Combine(Directory.GetCurrentDirectory(), "user");
        public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath {
            get { Directory.CreateDirectory(userDir); return userDir; }
            set { userDir = value; }
        }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isEditor { get { return false; } }
        public static void Quit() {
            Debug.Output("Application.Quit");
            Engine.Quit();
        }
    }

    public class TextAsset : Object {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    // Text assets are files under Root (src/Resources, copied beside the program); other assets are what the host registered.
    public static class Resources {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) { registered[path] = asset; }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type) {
            Object asset;
            if (registered.TryGetValue(path, out asset) && asset != null && type.IsInstanceOfType(asset)) return asset;
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }
    }

    public struct Resolution {
        public int width, height, refreshRate;
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static void SetResolution(int w, int h, bool full) {
            width = w;
            height = h;
            fullScreen = full;
        }
    }

    public static class Cursor {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings {
        public static string[] names { get; } = { "Low", "Medium", "High", "Ultra" };
        static int level = 2;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int antiAliasing { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type[] Types;
        public RequireComponent(Type type) { Types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { Types = new[] { type, type2 }; }
    }
}

namespace UnityEngine.Networking {
    // UNet's channel attribute; the game tags its controller with it, nothing reads it.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkSettingsAttribute : System.Attribute {
        public int channel;
    }
}
