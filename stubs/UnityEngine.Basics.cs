// Stand-in for the Unity engine API (Debug, Time, Random, Mathf, vectors, Color, PlayerPrefs, SceneManager),
// written from the game's callers, not from Unity's source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static TextWriter Writer = Console.Error;
        public static readonly List<string> Lines = new List<string>();

        public static void Log(object message) => Write("[log] ", message);
        public static void LogWarning(object message) => Write("[warning] ", message);
        public static void LogError(object message) => Write("[error] ", message);

        private static void Write(string prefix, object message)
        {
            string line = prefix + message;
            lock (Lines)
            {
                Lines.Add(line);
                Writer?.WriteLine(line);
            }
        }
    }

    // Set by Engine.Frame: a virtual clock, nothing sleeps.
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        /// <summary>
        /// NextDouble stays below 1, so value reaches 1 only through float rounding, whereas
        /// Unity's Random.value can return 1.
        /// </summary>
        public static float value => (float)random.NextDouble();

        // max excluded; min == max gives min; min > max gives a number in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return random.Next(minInclusive, maxExclusive);
            if (minInclusive > maxExclusive) return random.Next(maxExclusive + 1, minInclusive + 1);
            return minInclusive;
        }

        /// <summary>
        /// Likewise, max is reached only through float rounding, while Unity's float Range includes
        /// max.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static int Abs(int value) => Math.Abs(value);
        // Halves round to the even number.
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    public static class ColorUtility
    {
        // "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Only seven- or nine-character strings starting with # pass here. Unity also accepts
            // the short #RGB and #RGBA forms and colour names such as red.
            if (htmlString == null || !htmlString.StartsWith("#") || (htmlString.Length != 7 && htmlString.Length != 9)) return false;
            var parts = new float[] { 1, 1, 1, 1 };
            for (int i = 0; i < (htmlString.Length - 1) / 2; i++)
            {
                if (!byte.TryParse(htmlString.Substring(1 + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte part)) return false;
                parts[i] = part / 255f;
            }
            color = new Color(parts[0], parts[1], parts[2], parts[3]);
            return true;
        }
    }

    // In memory only; Engine.Reset clears it.
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out string s) ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        internal static void Clear() => values.Clear();
    }

}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Destroys the current scene's objects (not prefabs, not DontDestroyOnLoad ones) at once, then calls Engine.SceneLoader.
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
