// Stand-in for Unity's keys (UnityEngine): a key "pressed" by the host counts as down for one frame.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, JoystickButton1 = 331 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Frame.IsDown(key);
    }
}
