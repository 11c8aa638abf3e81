// Stand-in for the game engine (Unity's UnityEngine): time, input, cameras and raycasts, renderers, textures, sound (silent), GUI, log, application and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Return, Escape, Tab, LeftShift, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, C, E, F, Q, T, V, X, Z, F1, F5, Mouse0, Mouse1, Mouse2 }
    public enum CursorLockMode { None, Locked }
    public enum TextureFormat { RGB24, RGBA32 }
    public enum FilterMode { Point, Bilinear }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1;

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    // Keys and mouse buttons are held or not as the host sets them; down and up are the changes since the last frame.
    // Axes and the scroll wheel are this frame's movement and go back to zero after it.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>(), nextAxes = new Dictionary<string, float>();
        static Vector2 nextScroll;
        public static Vector2 mouseScrollDelta { get; private set; }

        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
        public static void SetAxis(string axisName, float value) { nextAxes[axisName] = value; }
        public static void SetScroll(float y) { nextScroll = new Vector2(0, y); }

        internal static void NextFrame()
        {
            before = now;
            now = new HashSet<KeyCode>(held);
            axes.Clear();
            foreach (var a in nextAxes) axes[a.Key] = a.Value;
            nextAxes.Clear();
            mouseScrollDelta = nextScroll;
            nextScroll = new Vector2(0, 0);
        }

        public static bool GetKey(KeyCode key) { return now.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return now.Contains(key) && !before.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !now.Contains(key) && before.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0; }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Vector2 textureCoord;
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }

    public class Collider : Component { public bool enabled = true; }
    public class MeshCollider : Collider { }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float fieldOfView = 60;

        // A ray from the camera through a point of its view (0..1 on each axis; 0.5, 0.5 is straight ahead).
        public Ray ViewportPointToRay(Vector3 p)
        {
            // Uses the vertical field of view for both axes, as if the view were square; Unity
            // scales the horizontal extent by the camera's aspect ratio.
            float h = (float)Math.Tan(fieldOfView * Math.PI / 360) * 2;
            // The ray starts at the camera's position; Unity's ray starts on the near clip plane.
            return new Ray(transform.position, transform.rotation * new Vector3((p.x - 0.5f) * h, (p.y - 0.5f) * h, 1));
        }
    }

    public static class Physics
    {
        // Every enabled collider is a 1x1 quad in its object's local XY plane, scaled by the transform; texture coordinates run 0..1 across it.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default(RaycastHit);
            bool found = false;
            foreach (GameObject o in Engine.objects)
            {
                if (!o.activeInHierarchy || (layerMask & 1 << o.layer) == 0) continue;
                foreach (Collider c in o.components.OfType<Collider>().Where(x => x.enabled))
                {
                    Quaternion inv = Quaternion.Inverse(o.transform.rotation);
                    Vector3 s = o.transform.lossyScale, lo = inv * (ray.origin - o.transform.position), ld = inv * ray.direction;
                    lo = new Vector3(lo.x / s.x, lo.y / s.y, lo.z / s.z);
                    ld = new Vector3(ld.x / s.x, ld.y / s.y, ld.z / s.z);
                    if (ld.z == 0) continue;
                    float d = -lo.z / ld.z;
                    Vector3 p = lo + ld * d;
                    if (d < 0 || d > maxDistance || Math.Abs(p.x) > 0.5f || Math.Abs(p.y) > 0.5f) continue;
                    maxDistance = d;
                    found = true;
                    hit = new RaycastHit { collider = c, distance = d, point = ray.origin + ray.direction * d, textureCoord = new Vector2(p.x + 0.5f, p.y + 0.5f) };
                }
            }
            return found;
        }
    }

    public class Material { public Texture mainTexture; }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }

    // No sound device is rebuilt: a source keeps its clip and plays nothing.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class GUI
    {
        public static int depth;
        // What the labels drew this frame, for the host to read.
        public static readonly List<string> Labels = new List<string>();
        public static void Label(Rect position, string text) { Labels.Add(text); }
    }

    public static class Debug
    {
        // The player's name, which the host sets so the players' lines can be told apart.
        public static string Prefix = "";
        public static void Log(object message) { Console.WriteLine(Prefix + message); }
    }

    public static class Application
    {
        /// <summary>
        /// A writable field set to the working directory at start; in Unity this is a read-only
        /// data folder for the application.
        /// </summary>
        public static string persistentDataPath = Directory.GetCurrentDirectory();
        public static string version = "1.0";
        public static int loadedLevel { get { return Engine.loadedLevel; } }
        public static void LoadLevel(int index) { Engine.RequestLevel(index); }
        public static void LoadLevel(string name) { Engine.RequestLevel(name); }
    }

    // Kept as KEY=value lines in the file PlayerPrefs.txt under persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { string v; return Values.TryGetValue(key, out v) ? int.Parse(v) : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        /// <summary>
        /// Only Save writes the file; Unity also writes PlayerPrefs to disk when the application
        /// quits.
        /// </summary>
        public static void Save() { File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value)); }
    }

    public class Texture : Object
    {
        public FilterMode filterMode;
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
    }

    // Real pixels, row 0 at the bottom as in the engine; PNG through StbImageWriteSharp and StbImageSharp.
    public class Texture2D : Texture
    {
        int w, h;
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// format and mipChain are ignored: pixels are always kept as Color32 with the alpha they
        /// are given.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            w = width;
            h = height;
            pixels = new Color32[w * h];
        }

        public override int width { get { return w; } }
        public override int height { get { return h; } }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
        /// <summary>
        /// Always clamps coordinates outside the texture; Unity clamps or repeats them according to
        /// the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)]; }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        /// <summary>
        /// Does nothing, because the pixel array is the only store; Unity uploads the pixels to the
        /// GPU here.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[w * h * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                int at = ((h - 1 - i / w) * w + i % w) * 4;
                data[at] = c.r; data[at + 1] = c.g; data[at + 2] = c.b; data[at + 3] = c.a;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        // Takes the size of the image; false, with the texture unchanged, when the bytes are no image.
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch { return false; }
            w = img.Width;
            h = img.Height;
            pixels = new Color32[w * h];
            for (int i = 0; i < pixels.Length; i++)
            {
                int at = ((h - 1 - i / w) * w + i % w) * 4;
                pixels[i] = new Color32(img.Data[at], img.Data[at + 1], img.Data[at + 2], img.Data[at + 3]);
            }
            return true;
        }
    }
}
