// Stand-in for UnityEngine.Input: reads what the host pressed. A key pressed by the host is down for
// one frame (GetKeyDown and GetKey), a held key stays down until released; axes keep the value set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        O = 111,
        P = 112,
        T = 116,
        KeypadEnter = 271,
        F1 = 282,
        RightAlt = 307,
        LeftAlt = 308
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> QueuedDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> QueuedUp = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> PressedOnce = new HashSet<KeyCode>();
        private static readonly HashSet<int> QueuedMouse = new HashSet<int>();
        private static readonly HashSet<int> MouseDown = new HashSet<int>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));

        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out float value) ? value : 0f;

        public static bool GetMouseButtonDown(int button) => MouseDown.Contains(button);

        /// <summary>Host side: the key goes down in the next frame and up in the frame after.</summary>
        public static void PressKey(KeyCode key)
        {
            QueuedDown.Add(key);
            PressedOnce.Add(key);
        }

        /// <summary>Host side: the key goes down in the next frame and stays down until ReleaseKey.</summary>
        public static void HoldKey(KeyCode key) => QueuedDown.Add(key);

        public static void ReleaseKey(KeyCode key) => QueuedUp.Add(key);

        /// <summary>Host side: the value GetAxis gives for that axis ("Horizontal", "Vertical").</summary>
        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;

        /// <summary>Host side: the mouse button is down in the next frame.</summary>
        public static void PressMouseButton(int button) => QueuedMouse.Add(button);

        private static KeyCode KeyFromName(string name)
        {
            if (!Enum.TryParse(name, true, out KeyCode key))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            return key;
        }

        internal static void BeginFrame()
        {
            foreach (KeyCode key in QueuedDown) Down.Add(key);
            Held.UnionWith(QueuedDown);
            Held.ExceptWith(QueuedUp);
            QueuedDown.Clear();
            QueuedUp.Clear();
            MouseDown.UnionWith(QueuedMouse);
            QueuedMouse.Clear();
        }

        internal static void EndFrame()
        {
            Down.Clear();
            MouseDown.Clear();
            foreach (KeyCode key in PressedOnce) QueuedUp.Add(key);
            PressedOnce.Clear();
        }

        internal static void Reset()
        {
            Held.Clear();
            Down.Clear();
            QueuedDown.Clear();
            QueuedUp.Clear();
            PressedOnce.Clear();
            QueuedMouse.Clear();
            MouseDown.Clear();
            Axes.Clear();
        }
    }
}
