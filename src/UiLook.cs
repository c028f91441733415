using System;
using UnityEngine;

namespace SteamFriendsTab
{
    // The windows' look hook: every window the plugin builds is handed to Created, and a theme may
    // set Color to give a role ("title") its colour.
    public static class UiLook
    {
        public static Func<string, Color> Color;
        public static event Action<RectTransform> Built;

        internal static void Created(RectTransform window) => Built?.Invoke(window);
    }
}
