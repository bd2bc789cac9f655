// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase (Unity engine, not available here): keys and mouse set by the host, no touch device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        LeftCommand = 310
    }

    public enum TouchPhase
    {
        Began = 0,
        Ended = 3
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> m_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> m_HeldLastFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> m_Pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> m_FrameHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> m_FrameDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// The touch count is fixed at zero and the touches array is always empty, whereas Unity
        /// reports the device's live touches.
        /// </summary>
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];

        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index), "There is no touch device.");

        public static bool GetKey(KeyCode key) => m_FrameHeld.Contains(key);

        public static bool GetKeyDown(KeyCode key) => m_FrameDown.Contains(key);

        public static void Press(params KeyCode[] keys) => m_Pressed.UnionWith(keys);

        public static void Hold(KeyCode key, bool held)
        {
            if (held)
            {
                m_Held.Add(key);
                m_FrameHeld.Add(key);
            }
            else
            {
                m_Held.Remove(key);
                m_FrameHeld.Remove(key);
            }
        }

        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        internal static void BeginFrame()
        {
            m_FrameDown.Clear();
            m_FrameDown.UnionWith(m_Pressed);
            m_FrameDown.UnionWith(m_Held);
            m_FrameDown.ExceptWith(m_HeldLastFrame);
            m_FrameDown.UnionWith(m_Pressed);
            m_FrameHeld.Clear();
            m_FrameHeld.UnionWith(m_Held);
            m_FrameHeld.UnionWith(m_Pressed);
            m_Pressed.Clear();
        }

        // A key pressed for one frame still reads as held until the next frame begins, so that the host's
        // pointer events between frames see it (Ctrl+click)
        internal static void EndFrame()
        {
            m_HeldLastFrame.Clear();
            m_HeldLastFrame.UnionWith(m_Held);
            m_FrameDown.Clear();
        }

        internal static void Clear()
        {
            foreach (HashSet<KeyCode> keys in new[] { m_Held, m_HeldLastFrame, m_Pressed, m_FrameHeld, m_FrameDown })
            {
                keys.Clear();
            }
            mousePosition = Vector3.zero;
        }
    }
}
