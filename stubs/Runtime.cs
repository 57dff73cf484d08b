/*
 * Stand-in for the Unity engine's runtime services (UnityEngine is not available here): Time, Input,
 * Application (ExternalCall to the page, LoadLevel), Debug, PlayerPrefs (kept for the process),
 * AnimationCurve, and WWW with its AssetBundle. The stand-in's bundle is a text file: its first line
 * names the object, each other line names a component type to add to it, optionally followed by
 * field=value pairs, e.g. "InventoryAsset sticksTo=Wall userCanMove=false".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        internal static int frameCount;
    }

    public enum KeyCode { End = 279, PageUp = 280, PageDown = 281 }

    public static class Input
    {
        /// <summary>Set by the host, in pixels from the bottom left.</summary>
        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) { return Host.mouseButtons.Contains(button); }
        public static bool GetKey(KeyCode key) { return Host.keys.Contains(key); }
    }

    public static class Application
    {
        /// <summary>Set by the host to the level it built.</summary>
        public static int loadedLevel { get; set; }

        /// <summary>Prints and keeps the call as the page gets it.</summary>
        public static void ExternalCall(string functionName, params object[] args)
        {
            string call = functionName + "(" + string.Join(", ", args.Select(Format)) + ")";
            Host.PageCalls.Add(call);
            Console.WriteLine("page: " + call);
        }

        private static string Format(object arg)
        {
            if (arg is string s) return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
            return Convert.ToString(arg, CultureInfo.InvariantCulture);
        }

        public static void LoadLevel(int index) { Load(index.ToString(CultureInfo.InvariantCulture)); }
        public static void LoadLevel(string name) { Load(name); }

        private static void Load(string level)
        {
            // Unity replaces the running scene with the requested level. This stub only records
            // and prints the request, so the current objects keep running.
            Host.LevelRequests.Add(level);
            Console.WriteLine("LoadLevel(" + level + ")");
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// The context is ignored here; Unity uses it to point at that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }

        private static void Write(string kind, object message)
        {
            string line = kind + ": " + message;
            Host.Log.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        private static T Get<T>(string key, T defaultValue) { return prefs.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }

        public static void SetString(string key, string value) { prefs[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { prefs[key] = value; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static void DeleteAll() { prefs.Clear(); }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_keys;

        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set { m_keys = value.OrderBy(k => k.time).ToArray(); }
        }

        /// <summary>Linear between keys, held past the first and the last.</summary>
        public float Evaluate(float time)
        {
            if (m_keys.Length == 0) return 0;
            if (time <= m_keys[0].time) return m_keys[0].value;
            for (int i = 1; i < m_keys.Length; i++)
            {
                if (time <= m_keys[i].time)
                {
                    Keyframe a = m_keys[i - 1], b = m_keys[i];
                    // Unity blends between keys along a cubic shaped by each key's tangents, so
                    // its values between keys can differ from this straight line. Here keys (0, 0)
                    // and (1, 1) give 0.25 at time 0.25.
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
                }
            }
            return m_keys[m_keys.Length - 1].value;
        }
    }

    /// <summary>Downloads an http(s) URL, or reads a file:// URL from disk, in the background; a relative URL is read against Host.PageUrl.</summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task task;
        private byte[] m_bytes;
        private volatile float m_progress;
        private AssetBundle m_bundle;

        public WWW(string url)
        {
            this.url = url;
            task = Task.Run(() => Download(url));
        }

        public string url { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        public float progress { get { return isDone ? 1f : m_progress; } }
        /// <summary>Null on success.</summary>
        public string error { get { return isDone && task.IsFaulted ? task.Exception.InnerException.Message : null; } }
        public byte[] bytes { get { return isDone && !task.IsFaulted ? m_bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public AssetBundle assetBundle { get { return m_bundle ?? (m_bundle = error == null && isDone ? new AssetBundle(text) : null); } }

        private async Task Download(string url)
        {
            Stream stream;
            long length;
            Uri uri = new Uri(Host.PageUrl, url);
            if (uri.IsFile)
            {
                FileStream file = File.OpenRead(uri.LocalPath);
                stream = file;
                length = file.Length;
            }
            else
            {
                HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    throw new IOException((int)response.StatusCode + " " + response.ReasonPhrase);
                }
                stream = await response.Content.ReadAsStreamAsync();
                length = response.Content.Headers.ContentLength ?? -1;
            }
            using (stream)
            {
                MemoryStream read = new MemoryStream();
                byte[] buffer = new byte[8192];
                int n;
                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    read.Write(buffer, 0, n);
                    if (length > 0) m_progress = (float)read.Length / length;
                }
                m_bytes = read.ToArray();
            }
        }
    }

    public class AssetBundle : Object
    {
        internal AssetBundle(string text)
        {
            string[] lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            GameObject go = new GameObject(lines.Length > 0 ? lines[0] : "Asset", false);
            foreach (string line in lines.Skip(1))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(parts[0]) ?? a.GetType("UnityEngine." + parts[0]))
                    .FirstOrDefault(t => t != null && typeof(Component).IsAssignableFrom(t));
                if (type == null)
                {
                    Debug.LogError("Asset bundle: no component type " + parts[0]);
                    continue;
                }
                Component c = go.AddComponent(type);
                foreach (string pair in parts.Skip(1))
                {
                    int eq = pair.IndexOf('=');
                    FieldInfo f = type.GetField(pair.Substring(0, Math.Max(eq, 0)), BindingFlags.Instance | BindingFlags.Public);
                    if (f == null)
                    {
                        Debug.LogError("Asset bundle: no field " + pair + " on " + parts[0]);
                        continue;
                    }
                    string value = pair.Substring(eq + 1);
                    f.SetValue(c, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, value) : f.FieldType == typeof(Vector3) ? Vector3Of(value) : Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
                }
            }
            mainAsset = go;
        }

        /// <summary>A Vector3 field's value, written x,y,z.</summary>
        private static Vector3 Vector3Of(string value)
        {
            float[] xyz = value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        public Object mainAsset { get; private set; }
    }
}
