// Part of the plain Unity stand-in (see Objects.cs): scenes, input, time, the application, the
// machine, the camera, assets, audio and particles. No sound is played and nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next)
        {
            try
            {
                activeSceneChanged?.Invoke(previous, next);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static Scene GetActiveScene() => Engine.ActiveScene;

        // The scene is replaced at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Engine.RequestScene(sceneBuildIndex);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        readonly int frame = Time.frameCount;
        /// <summary>
        /// True on any frame after the one it was made in, whatever the state of the load; Unity
        /// ties it to the load's own progress.
        /// </summary>
        public bool isDone => Time.frameCount > frame;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Members number from 0 in the order listed, unlike Unity's KeyCode, whose values follow
        /// character codes, so a cast to int gives other numbers.
        /// </summary>
        None, Escape, Space, Return,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>True during the frame in which the key was pressed.</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static Vector3 mousePosition { get; internal set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static string dataPath { get; internal set; }
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath { get; internal set; }

        /// <summary>Quits at the end of the frame, after OnApplicationQuit.</summary>
        public static void Quit() => Engine.RequestQuit();
    }

    public static class Debug
    {
        static readonly object console = new object();

        public static void Log(object message)
        {
            lock (console)
                Console.WriteLine(message);
        }

        public static void LogException(Exception exception) => Log(exception);
    }

    /// <summary>This machine's real values; there is no renderer, so the graphics device is the null one.</summary>
    public static class SystemInfo
    {
        public static string operatingSystem => Field("/etc/os-release", "PRETTY_NAME=", Environment.OSVersion.ToString()).Trim('"') + " (" + Environment.OSVersion + ")";
        public static string processorType => Field("/proc/cpuinfo", "model name", "Unknown").TrimStart('\t', ' ', ':');
        public static string graphicsDeviceName => "Null Device";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int systemMemorySize => (int)(long.Parse(new string(Field("/proc/meminfo", "MemTotal:", "0").Where(char.IsDigit).ToArray())) / 1024);

        static string Field(string file, string prefix, string fallback)
        {
            string line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith(prefix)) : null;
            return line == null ? fallback : line.Substring(prefix.Length);
        }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        /// <summary>
        /// Does nothing; Unity would change the cursor's image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    /// <summary>
    /// A plain orthographic camera over a 1920x1080 screen: 100 pixels to a world unit, the
    /// camera's position at the screen's centre, screen z the distance in front of it.
    /// </summary>
    public class Camera : Behaviour
    {
        const float Width = 1920, Height = 1080, PixelsPerUnit = 100;

        /// <summary>
        /// Takes the first active object tagged MainCamera and its Camera component without
        /// checking that the camera is enabled, where Unity picks the first enabled camera with
        /// that tag.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x - Width / 2) / PixelsPerUnit, p.y + (position.y - Height / 2) / PixelsPerUnit, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3((position.x - p.x) * PixelsPerUnit + Width / 2, (position.y - p.y) * PixelsPerUnit + Height / 2, position.z - p.z);
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Canvas : Behaviour { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        public float startLifetime { get; set; } = 5;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets the flag, which stays on until Stop; no particles are made and, unlike a Unity
        /// system that does not loop, it never stops by itself.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// The channels and stream arguments are ignored and no sample data is kept; only the name
        /// and the length in seconds are set.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays nothing; it keeps what it would be playing, until when, and how often it started.</summary>
    public class AudioSource : Behaviour
    {
        float endTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public int playCount { get; private set; }
        public bool isPlaying => endTime > Time.time || (loop && endTime > 0);

        public void Play()
        {
            playCount++;
            endTime = Time.time + (clip == null ? 0 : clip.length);
        }

        public void PlayOneShot(AudioClip oneShot) => playCount++;

        public void Stop() => endTime = 0;
    }

    /// <summary>Loads local files only ("File://" URLs); the load is done when the constructor returns.</summary>
    public class WWW : IDisposable
    {
        readonly string path;

        public WWW(string url)
        {
            path = url.Substring(url.IndexOf("://", StringComparison.Ordinal) + 3);
            error = File.Exists(path) ? null : "Cannot open " + path;
        }

        public bool isDone => true;
        public string error { get; }

        // Reads the WAV file's header and the size of its data for the clip's length.
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.ReadBytes(12);
                int channels = 1, rate = 44100, bits = 16;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        reader.ReadInt16();
                        channels = reader.ReadInt16();
                        rate = reader.ReadInt32();
                        reader.ReadBytes(6);
                        bits = reader.ReadInt16();
                        reader.ReadBytes(size - 16);
                    }
                    else if (id == "data")
                    {
                        return AudioClip.Create(Path.GetFileNameWithoutExtension(path), size / (channels * bits / 8), channels, rate, stream);
                    }
                    else
                    {
                        reader.ReadBytes(size);
                    }
                }
            }
            return null;
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}

namespace UnityEngine.Audio
{
    /// <summary>Holds the values of its exposed parameters; SetFloat on any other name fails.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer(params string[] exposedParameters)
        {
            foreach (string parameter in exposedParameters)
                exposed[parameter] = 0;
        }

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name))
                return false;
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
