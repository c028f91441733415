/*
 * A Harmony postfix on FejdStartup.Start adds a child object with a CharacterMenu component under
 * the character select screen.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace SteamFriendsTab
{
    [HarmonyPatch(typeof(FejdStartup), "Start")]
    internal static class CharacterMenuPatch
    {
        private static void Postfix(FejdStartup __instance)
        {
            Build(__instance);
        }

        internal static void Build(FejdStartup menu)
        {
            try
            {
                GameObject root = new GameObject("SteamFriends characters", typeof(RectTransform));
                // Passing false keeps the new object's local layout instead of preserving its
                // world position.
                root.transform.SetParent(menu.m_characterSelectScreen.transform, false);
                root.AddComponent<CharacterMenu>().Build(menu, (RectTransform)root.transform);
            }
            catch(Exception e)
            {
                // A failure only logs a warning, so the start screen still loads without the added
                // menu.
                Plugin.Warn("characters: the menu was not added: " + e);
            }
        }
    }
}
