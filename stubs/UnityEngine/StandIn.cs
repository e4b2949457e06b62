// Stand-in for the Unity engine: the host's side. Not part of Unity's API: the example host and the
// tests use it to step frames, move and click the pointer, press keys, reset between runs and read
// a text description of what is visible.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>Seconds per frame, scaled and unscaled alike.</summary>
        public const float FrameTime = 1f / 60f;
        public const ColorSpace ColorSpace = UnityEngine.ColorSpace.Linear;
        /// <summary>Builds a scene's objects after SceneManager.LoadScene cleared the previous one.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Exceptions thrown by messages and coroutines, which Unity logs and survives.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        private static readonly HashSet<KeyCode> PendingKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> FrameKeys = new HashSet<KeyCode>();
        private static bool s_PendingClick;
        internal static bool FrameClick;

        /// <summary>The pointer in screen pixels, origin at the bottom left.</summary>
        public static Vector2 Pointer { get; private set; } = new Vector2(-1f, -1f);

        public static void MovePointer(float x, float y) => Pointer = new Vector2(x, y);

        /// <summary>The pointer moves there and the left button is pressed and released in the next frame.</summary>
        public static void Click(float x, float y)
        {
            MovePointer(x, y);
            s_PendingClick = true;
        }

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) => PendingKeys.Add(key);

        public static void Step(int frames = 1)
        {
            for (int frame = 0; frame < frames; frame++) Engine.RunFrame();
        }

        internal static void BeginFrameInput()
        {
            FrameKeys.Clear();
            FrameKeys.UnionWith(PendingKeys);
            PendingKeys.Clear();
            FrameClick = s_PendingClick;
            s_PendingClick = false;
        }

        internal static void EndFrameInput()
        {
            FrameKeys.Clear();
            FrameClick = false;
        }

        /// <summary>Destroys every object without messages and clears input, time and state.</summary>
        public static void Reset()
        {
            Engine.Reset();
            EventSystems.EventSystem.current = null;
            PendingKeys.Clear();
            FrameKeys.Clear();
            s_PendingClick = FrameClick = false;
            Pointer = new Vector2(-1f, -1f);
            SceneBuilder = null;
            Exceptions.Clear();
        }

        /// <summary>What the screen shows: each drawn graphic, in draw order, and each playing sound.</summary>
        public static string Describe() => ScreenDescription.Build();
    }

    public static class Input
    {
        public static Vector3 mousePosition => StandIn.Pointer;
        public static bool GetKeyDown(KeyCode key) => StandIn.FrameKeys.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && StandIn.FrameClick;
    }

    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280,
        PageDown = 281,
        F5 = 286,
    }
}
