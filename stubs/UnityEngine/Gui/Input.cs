// Stand-in for Unity's UnityEngine.Input, KeyCode, Cursor, CursorLockMode and Screen (the game's engine);
// plain: a key the host program presses is down for one frame, the screen is 1920 x 1080.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        Mouse0 = 323,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        /// <summary>True during the frame after the host program pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

        /// <summary>True while the key is held: the frame after the host program pressed it.</summary>
        public static bool GetKey(KeyCode key) => Pressed.Contains(key);

        /// <summary>
        /// Presses a key (host-facing). Pressed between frames, it is down for the whole next
        /// frame; EndFrame releases it.
        /// </summary>
        public static void Press(KeyCode key) => Pressed.Add(key);

        /// <summary>Called by the frame loop at the very end of a frame.</summary>
        internal static void EndFrame() => Pressed.Clear();
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
