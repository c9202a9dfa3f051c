// Stand-in for Unity's Input System (UnityEngine.InputSystem): keyboard and mouse state that the
// host drives frame by frame, and named actions bound to those controls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Escape, Backspace, LeftShift, RightShift, LeftCtrl, LeftAlt,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class ButtonControl
    {
        int downFrame = int.MaxValue, lastFrame = -1;
        public bool isPressed { get { return Time.frameCount >= downFrame && Time.frameCount <= lastFrame; } }
        public bool wasPressedThisFrame { get { return Time.frameCount == downFrame; } }
        /// <summary>Host input: down on the next frame, up after it (a press) or when released.</summary>
        public void Press(bool hold)
        {
            downFrame = Time.frameCount + 1;
            lastFrame = hold ? int.MaxValue : downFrame;
        }
        public void Release() { lastFrame = Time.frameCount; }
    }
    public class KeyControl : ButtonControl { }

    public class Keyboard
    {
        public static Keyboard current { get; set; }
        readonly Dictionary<Key, KeyControl> keys = Enum.GetValues(typeof(Key)).Cast<Key>().ToDictionary(k => k, k => new KeyControl());
        public KeyControl this[Key k] { get { return keys[k]; } }
        public KeyControl wKey { get { return keys[Key.W]; } }
        public KeyControl aKey { get { return keys[Key.A]; } }
        public KeyControl sKey { get { return keys[Key.S]; } }
        public KeyControl dKey { get { return keys[Key.D]; } }
        public KeyControl leftShiftKey { get { return keys[Key.LeftShift]; } }
    }

    public class Mouse
    {
        public static Mouse current { get; set; }
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class InputAction
    {
        public string name;
        internal Func<ButtonControl[]> controls;
        public InputAction(string name, Func<ButtonControl[]> controls) { this.name = name; this.controls = controls; }
        public bool WasPressedThisFrame() { return controls().Any(c => c.wasPressedThisFrame); }
        public bool IsPressed() { return controls().Any(c => c.isPressed); }
        // a 2D composite: up, down, left, right
        public T ReadValue<T>()
        {
            // The value is always a Vector2 built from the first four controls, taken as up, down,
            // left and right, so any T other than Vector2 fails the cast; the Input System reads
            // whatever value type the action's bound controls produce.
            var c = controls();
            object v = new Vector2((c[3].isPressed ? 1f : 0f) - (c[2].isPressed ? 1f : 0f), (c[0].isPressed ? 1f : 0f) - (c[1].isPressed ? 1f : 0f));
            return (T)v;
        }
    }

    public class InputActionAsset
    {
        public readonly List<InputAction> actions = new List<InputAction>();
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound)
        {
            // Matches action names only, ignoring case; the Input System also finds an action by
            // its ID or by a map/action path.
            var a = actions.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException("No action " + actionNameOrId);
            return a;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
    }

    public static class InputSystem
    {
        /// <summary>The project-wide actions; the game has none, so this stays null.</summary>
        public static InputActionAsset actions { get; set; }
    }
}
