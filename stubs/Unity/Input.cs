// Stand-in for Unity's keys and screen (UnityEngine): a key "pressed" by the host counts as down for
// one frame; the screen is 1920 x 1080.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, JoystickButton1 = 331 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Frame.IsDown(key);
        public static bool GetKey(KeyCode key) => Frame.IsDown(key);
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        public static string version = "0.0.0";
    }
}
