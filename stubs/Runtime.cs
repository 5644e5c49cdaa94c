// Stand-in for the Unity engine: time, legacy input, logging, screen, application, cursor, IMGUI and random numbers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum KeyCode
    {
        None, Return, Escape, KeypadEnter, A, D, P, R, S,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftAlt, RightAlt, F1, F2, F4, F5, F6
    }

    // The legacy input manager; it reads the keys the host holds down.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
    }

    public static class Debug
    {
        public static Action<string> Logged = Console.WriteLine;
        public static void Log(object message) { Logged?.Invoke(message?.ToString()); }
    }

    public enum FullScreenMode { FullScreenWindow, Windowed }

    public struct Resolution { public int width, height; }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static bool fullScreen { get; internal set; }
        public static Resolution currentResolution { get; internal set; } = new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            // Unity applies a resolution change only after the current frame ends, but this stub
            // sets width, height and fullScreen at once.
            width = w; height = h; fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    public enum RuntimePlatform { WindowsPlayer }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool runInBackground { get; set; }
        public static bool isFocused { get; internal set; } = true;
        public static bool QuitRequested { get; internal set; }
        public static void Quit() { QuitRequested = true; }
    }

    public enum CursorLockMode { None }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Random
    {
        /// <summary>
        /// The stub always starts from seed 1, so runs repeat. Unity seeds its generator from an
        /// arbitrary value at startup.
        /// </summary>
        internal static System.Random source = new System.Random(1);
        internal static void InitState(int seed) { source = new System.Random(seed); }
        /// <summary>
        /// NextDouble never returns 1, so value here stays below 1. Unity's Random.value and float
        /// Range can return their upper bound.
        /// </summary>
        public static float value => (float)source.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : source.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public enum EventType { KeyDown, KeyUp, Repaint, Used }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public bool alt { get; internal set; }
        public void Use() { type = EventType.Used; }
    }

    public enum TextAnchor { MiddleCenter }
    public enum ScaleMode { StretchToFill }

    public sealed class GUIStyleState { public Color textColor = Color.black; }

    public sealed class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; fontSize = other.fontSize; normal = new GUIStyleState { textColor = other.normal.textColor }; }
    }

    public sealed class GUISkin { public GUIStyle label = new GUIStyle(); }

    // Records what is drawn, for the host to read back.
    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static readonly List<string> Labels = new List<string>();
        public static readonly List<Texture> Textures = new List<Texture>();
        /// <summary>
        /// Both Label overloads only record the text and ignore position and style, where Unity
        /// draws the label.
        /// </summary>
        public static void Label(Rect position, string text) { Labels.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Labels.Add(text); }
        public static void DrawTexture(Rect position, Texture image) { Textures.Add(image); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode mode) { Textures.Add(image); }
    }
}
