// Stand-in for UnityEngine rendering (materials, textures, renderers, particles, animators); saved images are blank PNGs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
    public class Material : Object {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal Renderer owner;

        public Material() { }
        public Material(Material source) {
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string property, Color value) { values[property] = value; }
        public Color GetColor(string property) { object v; return values.TryGetValue(property, out v) ? (Color)v : Color.white; }
        public void SetFloat(string property, float value) { values[property] = value; }
        public float GetFloat(string property) { object v; return values.TryGetValue(property, out v) ? (float)v : 0f; }
        public void SetTextureOffset(string property, Vector2 offset) { values[property + "_ST"] = offset; }
    }

    // Like Unity, reading material/materials gives this renderer its own copies; sharedMaterial is the one assigned.
    public class Renderer : Component {
        public bool enabled = true;
        Material[] assigned = new Material[1];

        public Material sharedMaterial { get { return assigned[0]; } set { assigned[0] = value; } }
        public Material material { get { return materials[0]; } set { assigned[0] = value; } }
        public Material[] materials {
            get {
                for (int i = 0; i < assigned.Length; i++) {
                    if (assigned[i] != null && assigned[i].owner != this) assigned[i] = new Material(assigned[i]) { owner = this };
                }
                return (Material[])assigned.Clone();
            }
            set { assigned = (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer {
    }

    public class SpriteRenderer : Renderer {
        public Color color = Color.white;
    }

    public class Mesh : Object {
    }

    public class MeshFilter : Component {
        public Mesh mesh;
    }

    public class Sprite : Object {
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode;
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
        }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public byte[] EncodeToPNG() { return Png.Blank(width, height); }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active;
        public int antiAliasing = 1;
        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
        }
    }

    // A video plays for its audio clip's length (unscaled time) unless it loops.
    public class MovieTexture : Texture {
        public AudioClip audioClip;
        public bool loop;
        bool playing;
        float startTime;
        public bool isPlaying {
            get { return playing && (loop || Time.unscaledTime - startTime < (audioClip == null ? 0f : audioClip.length)); }
        }
        public void Play() {
            playing = true;
            startTime = Time.unscaledTime;
        }
        public void Stop() { playing = false; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component {
        public struct MinMaxCurve {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }

        public struct EmissionModule {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public MinMaxCurve rate { get { return system.rate; } set { system.rate = value; } }
        }

        public bool playOnAwake = true;
        public float startLifetime = 5f;
        bool emissionEnabled = true;
        MinMaxCurve rate = new MinMaxCurve(10f);
        [NonSerialized] bool playing;

        public bool isPlaying { get { return playing; } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public void Play() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
            foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) p.playing = false;
        }
        public void Clear() { }
        public void Simulate(float t) { }
    }

    // Records the triggers it was given, in order.
    public class Animator : Behaviour {
        [NonSerialized] public readonly List<string> Triggers = new List<string>();
        public bool isInitialized { get { return isActiveAndEnabled; } }
        public void SetTrigger(string name) { Triggers.Add(name); }
    }

    public static class Gizmos {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class ScreenCapture {
        public static void CaptureScreenshot(string filename, int superSize) {
            File.WriteAllBytes(filename, Png.Blank(Screen.width * Mathf.Max(1, superSize), Screen.height * Mathf.Max(1, superSize)));
        }
    }

    // A transparent RGBA PNG of the given size.
    static class Png {
        static readonly uint[] crcTable = new uint[256];
        static Png() {
            for (uint n = 0; n < 256; n++) {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                crcTable[n] = c;
            }
        }

        internal static byte[] Blank(int width, int height) {
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.SmallestSize, true)) {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteInt(header, (uint)width);
            WriteInt(header, (uint)height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data) {
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            WriteInt(s, (uint)data.Length);
            s.Write(body, 0, body.Length);
            WriteInt(s, crc ^ 0xFFFFFFFF);
        }

        static void WriteInt(Stream s, uint v) {
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
        }
    }
}
