// Stand-in for Unity's Input System package: actions bound to a control path (for example
// "<XRController>{LeftHand}/primaryButton"), whose values the device stand-in sets; an enabled
// action is performed when its control is pressed.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        static readonly List<InputAction> actions = new List<InputAction>();
        object value;

        public InputAction(string name = null, string binding = null)
        {
            this.binding = binding;
            actions.Add(this);
        }

        public string binding { get; private set; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        public T ReadValue<T>() where T : struct
        {
            return value is T v ? v : default(T);
        }

        // Stand-in only: the control at that path takes a value (a float for a button, trigger
        // or grip, a Vector2 for a stick); a button or trigger going over 0.5 performs the
        // enabled actions bound to it.
        public static void Feed(string path, object value)
        {
            foreach (InputAction action in actions.ToArray())
            {
                if (action.binding != path)
                    continue;
                bool pressed = value is float f && f > 0.5f && !(action.value is float old && old > 0.5f);
                action.value = value;
                if (pressed && action.enabled)
                    action.performed?.Invoke(default(CallbackContext));
            }
        }

        public struct CallbackContext
        {
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    [Serializable]
    public struct InputActionProperty
    {
        public InputActionProperty(InputAction action)
        {
            this.action = action;
        }

        public InputAction action { get; private set; }
    }
}
