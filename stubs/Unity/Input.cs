// Stand-in for the Unity engine's input (UnityEngine.Input, KeyCode): the host says which keys are
// held or pressed and where the mouse is; a key goes down in the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse0, Mouse1,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> GoingDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Taps = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        // The host's side: a held key counts at once and goes down in the next frame; a pressed key
        // is down and held in the next frame only.
        public static void Hold(KeyCode key)
        {
            if (Held.Add(key)) GoingDown.Add(key);
        }

        public static void Release(KeyCode key)
        {
            Held.Remove(key);
            GoingDown.Remove(key);
        }

        public static void Press(KeyCode key)
        {
            GoingDown.Add(key);
            Taps.Add(key);
        }

        public static void ResetInputAxes()
        {
            Held.Clear();
            Down.Clear();
            GoingDown.Clear();
            Taps.Clear();
        }

        internal static void BeginFrame()
        {
            Down.UnionWith(GoingDown);
            Held.UnionWith(GoingDown);
            GoingDown.Clear();
        }

        internal static void EndFrame()
        {
            Down.Clear();
            Held.ExceptWith(Taps);
            Taps.Clear();
        }
    }
}
