// Stand-in for UnityEngine.Input (legacy) and the parts of UnityEngine.InputSystem src/ uses, fed from the host's simulated input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only six keys exist here, unlike Unity's KeyCode, which covers the whole keyboard and more.
    /// </summary>
    public enum KeyCode { C = 99, P = 112, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly bool[] Buttons = new bool[3];
        internal static readonly bool[] ButtonsDown = new bool[3];
        internal static readonly bool[] ButtonsUp = new bool[3];
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static Touch[] Touches = new Touch[0];
        internal static Vector3 Mouse;
        internal static Vector2 Scroll;
        internal static bool OverUI;

        public static bool simulateMouseWithTouches { get; set; } = true;

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetMouseButton(int button) => Buttons[button];
        public static bool GetMouseButtonDown(int button) => ButtonsDown[button];
        public static bool GetMouseButtonUp(int button) => ButtonsUp[button];
        public static Vector3 mousePosition => Mouse;
        public static Vector2 mouseScrollDelta => Scroll;
        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis not defined in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static int touchCount => Touches.Length;
        public static Touch GetTouch(int index) => Touches[index];

        internal static void EndFrame()
        {
            Down.Clear();
            Array.Clear(ButtonsDown, 0, 3);
            Array.Clear(ButtonsUp, 0, 3);
            Scroll = Vector2.zero;
            Touches = new Touch[0];
        }

        internal static void Reset()
        {
            EndFrame();
            Held.Clear();
            Array.Clear(Buttons, 0, 3);
            Axes.Clear();
            Mouse = Vector3.zero;
            OverUI = false;
            simulateMouseWithTouches = true;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputAction : IDisposable
    {
        private static readonly List<InputAction> _all = new List<InputAction>();
        internal static readonly List<string> Pressed = new List<string>();

        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        internal readonly string Binding;

        /// <summary>
        /// Raised only by FireQueued, for enabled actions whose binding string equals a queued path
        /// exactly; unlike the Input System, no control path is resolved and there are no started
        /// or canceled events.
        /// </summary>
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            Binding = binding;
            _all.Add(this);
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public void Dispose()
        {
            enabled = false;
            _all.Remove(this);
        }

        internal static void FireQueued()
        {
            foreach (string path in Pressed.ToList())
            {
                foreach (var action in _all.Where(a => a.enabled && a.Binding == path).ToList())
                    action.performed?.Invoke(new CallbackContext { action = action });
            }
            Pressed.Clear();
        }

        internal static void Reset()
        {
            _all.Clear();
            Pressed.Clear();
        }
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputAction _action = null;

        public InputAction action => _action;
    }

    public sealed class ButtonControl
    {
        private readonly Func<bool> _pressed;

        internal ButtonControl(Func<bool> pressed) { _pressed = pressed; }

        public bool wasPressedThisFrame => _pressed();
    }

    public sealed class Vector2Control
    {
        private readonly Func<Vector2> _read;

        internal Vector2Control(Func<Vector2> read) { _read = read; }

        public Vector2 ReadValue() => _read();
    }

    public sealed class Mouse
    {
        /// <summary>
        /// This is always an instance here, unlike the Input System, where Mouse.current is null
        /// when no mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl(() => Input.ButtonsDown[0]);
        public Vector2Control position { get; } = new Vector2Control(() => Input.Mouse);
    }

    public sealed class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl(() => Input.Touches.Length > 0 && Input.Touches[0].phase == TouchPhase.Began);
        public Vector2Control position { get; } = new Vector2Control(() => Input.Touches.Length > 0 ? Input.Touches[0].position : Vector2.zero);
    }

    public sealed class Touchscreen
    {
        public static Touchscreen current { get; } = new Touchscreen();

        public TouchControl primaryTouch { get; } = new TouchControl();
    }
}
