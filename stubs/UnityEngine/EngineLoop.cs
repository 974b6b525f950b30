// Stand-in for the Unity engine's player loop, which the host drives: frames, key presses, clicks
// on the GUI, the text of the last OnGUI pass, and a cleared scene.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameSeconds = 0.02f;

        // The text of the last OnGUI pass, a line a row.
        public static IReadOnlyList<string> LastGUI { get; private set; } = new List<string>();

        // One frame: Time.time moves on, then Update, coroutines and OnGUI on every live behaviour.
        public static void RunFrame()
        {
            Time.time += FrameSeconds;
            var live = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
            foreach (var b in live) b.Send("Update");
            foreach (var b in live) b.coroutines.RemoveAll(co => !co.Step());
            GUILayout.lines = new List<string>();
            foreach (var b in live) b.Send("OnGUI");
            LastGUI = GUILayout.lines;
            Input.pressed.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < System.Math.Round(seconds / FrameSeconds); i++) RunFrame();
        }

        // The keys are down together during the next frame.
        public static void Press(params KeyCode[] keys) => Input.pressed.UnionWith(keys);

        // Clicks the button with that text (in the row holding word, when given) during one frame;
        // false when no such button was drawn.
        public static bool Click(string text, string word = null)
        {
            GUILayout.clickText = text;
            GUILayout.clickWord = word;
            RunFrame();
            bool taken = GUILayout.clickText == null;
            GUILayout.clickText = null;
            return taken;
        }

        // Destroys every object and starts time again, as a fresh start of the game.
        public static void Clear()
        {
            foreach (var go in Object.s_objects.Where(go => go.transform.parent == null).ToList()) Object.Destroy(go);
            Time.time = 0f;
            LastGUI = new List<string>();
        }
    }
}
