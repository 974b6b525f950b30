// Stand-in for the Unity engine (UnityEngine): behaviours and coroutines, values, pictures, time,
// screen, cursor and keyboard, written from what src/ and the host call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        // Runs to the first yield now; EngineLoop.RunFrame resumes it each frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(routine);
            if (co.Step()) coroutines.Add(co);
            return co;
        }
    }

    public class Coroutine
    {
        private readonly IEnumerator routine;
        private float resumeAt;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        // Resumes when due; false once the routine has ended.
        internal bool Step()
        {
            if (Time.time < resumeAt) return true;
            if (!routine.MoveNext()) return false;
            // Only WaitForSeconds delays the routine here. Any other yielded value, including a
            // nested Coroutine or IEnumerator, resumes it on the next step, unlike Unity, which
            // waits for a nested routine to finish.
            if (routine.Current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    // Holds its pixels row by row from the bottom; nothing is uploaded, so Apply only counts.
    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int appliedCount { get; private set; }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                System.Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void Apply() => appliedCount++;
    }

    public class Sprite : Object
    {
        public Sprite(Texture2D texture, Rect textureRect)
        {
            this.texture = texture;
            this.textureRect = textureRect;
        }

        public Texture2D texture { get; }
        public Rect textureRect { get; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1920 by 1080 in this stub, unlike Unity, which reports the actual
        /// window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode
    {
        None, Return, Escape, Space, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    // Keys pressed by EngineLoop.Press are down, and held, for the next frame only.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKey(KeyCode key) => pressed.Contains(key);
    }
}
