/*
 * Hooks the main menu's start to attach the party fire and the language watcher and to build the
 * party, friend picker and chat windows under the character select screen. MenuLanguage watches
 * Texts.Revision and, when it changes, destroys those windows by name and calls both build methods
 * again.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SteamFriendsTab;

// Adds the party's fire, the language watcher and the party windows to the
// main menu.
[HarmonyPatch(typeof(FejdStartup), "Start")]
internal static class MenuPatch
{
    private static void Postfix(FejdStartup __instance)
    {
        try
        {
            __instance.gameObject.AddComponent<PartyFire>().Init(__instance);
            __instance.gameObject.AddComponent<MenuLanguage>().Init(__instance);
            Build(__instance);
        }
        catch (System.Exception ex)
        {
            Plugin.Warn("party: the menu's panel was not added: " + ex);
        }
    }

    /// <summary>
    /// Kept apart from the postfix and guarded on its own so MenuLanguage can call it again; the
    /// object names must match MenuLanguage.Windows or a rebuild leaves the old windows in place.
    /// </summary>
    internal static void Build(FejdStartup menu)
    {
        try
        {
            Transform parent = menu.m_characterSelectScreen.transform;
            GameObject party = new("SteamFriends party", typeof(RectTransform));
            party.transform.SetParent(parent, false);
            party.AddComponent<PartyPanel>().Build(menu, (RectTransform)party.transform);
            GameObject picker = new("SteamFriends friend picker", typeof(RectTransform));
            picker.transform.SetParent(parent, false);
            picker.AddComponent<FriendPicker>().Build(menu, (RectTransform)picker.transform);
            GameObject chat = new("SteamFriends party chat", typeof(RectTransform));
            chat.transform.SetParent(parent, false);
            chat.AddComponent<PartyChatWindow>().Build(menu, (RectTransform)chat.transform);
        }
        catch (System.Exception ex)
        {
            Plugin.Warn("party: the menu's panel was not added: " + ex);
        }
    }
}

// The windows are built with their texts once; when the texts change, they
// are removed and built again in the new language.
internal sealed class MenuLanguage : MonoBehaviour
{
    // Built in MenuPatch and the character menu, so those are what to remove.
    private static readonly string[] Windows =
    {
        "SteamFriends party", "SteamFriends friend picker",
        "SteamFriends party chat", "SteamFriends characters",
    };

    private FejdStartup menu;
    /// <summary>
    /// The Texts.Revision the windows were last built for.
    /// </summary>
    private int seen;

    internal void Init(FejdStartup owner)
    {
        menu = owner;
        // Taken at start so the first frame does not rebuild windows that were just built.
        seen = Texts.Revision;
    }

    private void Update()
    {
        if (Texts.Revision == seen)
        {
            return;
        }
        // Stored before the rebuild, so a rebuild that throws is not retried every frame.
        seen = Texts.Revision;
        try
        {
            Transform parent = menu.m_characterSelectScreen.transform;
            foreach (Transform child in parent)
            {
                if (System.Array.IndexOf(Windows, child.name) >= 0)
                {
                    // Hidden at once, since Destroy only takes effect at the end of the frame;
                    // that delay also lets the loop keep walking the children.
                    child.gameObject.SetActive(false);
                    Object.Destroy(child.gameObject);
                }
            }
            MenuPatch.Build(menu);
            CharacterMenuPatch.Build(menu);
            Plugin.Debug("menu: windows rebuilt for the language " + Localization.instance?.GetSelectedLanguage());
        }
        catch (System.Exception ex)
        {
            Plugin.Warn("menu: windows not rebuilt: " + ex);
        }
    }
}
