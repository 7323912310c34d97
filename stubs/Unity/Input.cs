// Stand-in for Unity's input, cursor and screen (not the real engine): the host presses keys for the current frame and sets the scroll delta; the cursor and screen size are plain state.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum CursorLockMode { None, Locked, Confined }

    public class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), next = new HashSet<KeyCode>(); // Engine.BeginFrame makes next the frame's keys
        public static Vector2 mouseScrollDelta { get; set; }
        public static void Press(KeyCode key) => next.Add(key); // stand-in: key goes down in the frame the host runs next
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        internal static void ResetState() { pressed.Clear(); next.Clear(); mouseScrollDelta = Vector2.zero; }
    }

    public class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        internal static void ResetState() { lockState = CursorLockMode.None; visible = true; }
    }

    public sealed class Screen
    {
        public static int width { get; set; } = 1920; // setters: stand-in (the host picks the resolution)
        public static int height { get; set; } = 1080;
        internal static void ResetState() { width = 1920; height = 1080; }
    }
}
