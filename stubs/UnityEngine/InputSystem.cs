// A stand-in for Unity's Input System as the game uses it: a PlayerInput that delivers actions to its
// object's components as messages ("Send Messages"), each with an InputValue.
using System.Linq;
using System.Reflection;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;
        public InputValue(object value) { this.value = value; }
        public bool isPressed => value is bool b ? b : value is float f && f >= 0.5f;
        public T Get<T>() => (T)value;
    }

    public class PlayerInput : Component
    {
        /// <summary>
        /// The host's part: calls On{action} on every component of this object, with the value where
        /// the method takes one. False when no component has such a method.
        /// </summary>
        public bool SendAction(string action, object value)
        {
            bool received = false;
            foreach (Component c in gameObject.components.ToArray())
            {
                MethodInfo m = c.GetType().GetMethod("On" + action, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null || c == null) continue;
                Engine.Invoke(m, c, m.GetParameters().Length == 1 ? new object[] { new InputValue(value) } : null);
                received = true;
            }
            return received;
        }
    }
}
