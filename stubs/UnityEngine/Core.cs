// Stand-in for the engine's small services: Debug, Application, Screen, Random, Resources, LayerMask,
// AnimationCurve, Gradient and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{

    public static class Debug
    {
        public static void Log(object message) => Runtime.Output(message == null ? "Null" : message.ToString());
        public static void Log(object message, Object context) => Log(message);
        /// <summary>
        /// Warnings and errors print through Log exactly like plain messages, unlike Unity, which
        /// marks them with their own log type.
        /// </summary>
        public static void LogWarning(object message) => Log(message);
        public static void LogWarning(object message, Object context) => Log(message);
        public static void LogError(object message) => Log(message);
        public static void LogError(object message, Object context) => Log(message);
        public static void LogException(Exception e) => Runtime.Output(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        public static void Assert(bool condition, string message = null) { if (!condition) Log("Assertion failed" + (message == null ? "" : ": " + message)); }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Where the game keeps its files: a folder under the player's home.</summary>
        public static string persistentDataPath
        {
            // Here the path is built from HOME (or the user profile) and productName, and the
            // folder is created on every read. Unity's player path is chosen per platform and also
            // includes the company name.
            get
            {
                string home = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string path = Path.Combine(home, ".local", "share", productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string productName { get; set; } = "ArcheryDefence";
    }

    public static class Screen
    {
        /// <summary>
        /// Settable fixed values, unlike Unity, where width and height are read-only and report the
        /// real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Random
    {
        static System.Random s_random = new System.Random();
        public static void InitState(int seed) { s_random = new System.Random(seed); }
        public static float value => (float)s_random.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);
        public static float Range(float min, float max) => min + (float)s_random.NextDouble() * (max - min);
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        /// <summary>What the start registers, by the path the game loads it with.</summary>
        public static void Register(string path, Object asset) { s_assets[path] = asset; }
        internal static void Clear() => s_assets.Clear();
        /// <summary>
        /// Only paths given to Register load; unlike Unity, nothing is read from Resources folders.
        /// </summary>
        public static T Load<T>(string path) where T : Object => s_assets.TryGetValue(path, out Object o) ? o as T : null;
        public static Object Load(string path) => s_assets.TryGetValue(path, out Object o) ? o : null;
    }

    [Serializable]
    public struct LayerMask
    {
        static string[] s_names = new string[32];
        [SerializeField] int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        /// <summary>The project's layer names, index = layer; the start loads them from the assets.</summary>
        public static void SetLayerNames(string[] names) { s_names = new string[32]; Array.Copy(names, s_names, Math.Min(32, names.Length)); }
        public static int NameToLayer(string layerName) { for (int i = 0; i < 32; i++) if (!string.IsNullOrEmpty(s_names[i]) && s_names[i] == layerName) return i; return -1; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0; outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    /// <summary>Keys with tangents, evaluated as Hermite segments and clamped outside its keys.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public int length => keys.Length;
        public Keyframe this[int i] => keys[i];
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = t1 == t0 ? 0 : (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (t >= last.time) return last.value;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                Keyframe a = keys[i], b = keys[i + 1];
                if (t > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0) return b.value;
                float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return last.value;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend, Fixed }

    /// <summary>Colour and alpha keys blended linearly (or held, in Fixed mode).</summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode;
        public Color Evaluate(float t)
        {
            bool step = mode == GradientMode.Fixed;
            Color c = Sample(colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, Color.Lerp, step, t, Color.white);
            c.a = Sample(alphaKeys.Length, i => alphaKeys[i].time, i => alphaKeys[i].alpha, Mathf.Lerp, step, t, 1f);
            return c;
        }

        /// <summary>The keys' value at t: held past the ends, blended between keys or, in Fixed mode, the next key's.</summary>
        static T Sample<T>(int count, Func<int, float> time, Func<int, T> value, Func<T, T, float, T> lerp, bool step, float t, T none)
        {
            if (count == 0) return none;
            if (t <= time(0)) return value(0);
            for (int i = 0; i < count - 1; i++)
            {
                if (t <= time(i + 1)) return step ? value(i + 1) : lerp(value(i), value(i + 1), Mathf.InverseLerp(time(i), time(i + 1), t));
            }
            return value(count - 1);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class ColorUsageAttribute : Attribute { public ColorUsageAttribute(bool showAlpha) { } public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class GradientUsageAttribute : Attribute { public GradientUsageAttribute(bool hdr) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class InspectorNameAttribute : Attribute { public InspectorNameAttribute(string displayName) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
}
