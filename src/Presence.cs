using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Steamworks;
using UnityEngine;

namespace SteamFriendsTab;

// Own status for the friends list: which world we are in and which server, as rich presence - only when the setting is on, cleared otherwise.
internal static class Presence
{
    /// <summary>
    /// Rich presence keys published on our Steam account. "connect" is Steam's key behind the Join
    /// action in the friends list, so renaming any of these changes what friends see.
    /// </summary>
    internal const string WorldKey = "steamfriends_world";
    internal const string ServerKey = "steamfriends_server";
    internal const string ConnectKey = "connect";
    internal const string PartyKey = "steamfriends_party";
    // Steam's own rich presence keys for grouping players.
    internal const string GroupKey = "steam_player_group", GroupSizeKey = "steam_player_group_size";

    /// <summary>
    /// The values last sent to Steam. Each publish compares against them and sends only the keys
    /// that differ.
    /// </summary>
    static string? world, server, connect, party, group, groupSize, loading;
    static float next;
    /// <summary>
    /// False until the first publish, which sends every key, empty ones included, so every key
    /// starts out set by this session.
    /// </summary>
    static bool written;

    // Cheap unless it is time to publish again: every 5s, and only what changed.
    internal static void Tick()
    {
        // Uses unscaled time, so pausing or a changed time scale doesn't stall publishing.
        // Changed() sets next to 0 to force the next tick.
        if (!Friends.Ready || Time.unscaledTime < next) return;
        next = Time.unscaledTime + 5f;

        string? world = null, server = null, connect = null;
        // With sharing off, or outside a world with a local player, world, server and connect stay
        // null, which clears them at Steam.
        if (Plugin.ShareWorld.Value && ZNet.instance != null && Player.m_localPlayer != null)
        {
            Invites.Refresh();
            // The world name is published only when we host. As a client, only the server and
            // connect line are.
            if (ZNet.instance.IsServer()) world = ZNet.instance.GetWorldName();
            server = Invites.ServerName;
            connect = Invites.ConnectLineOrNull;
        }
        // Out of a world, a real party announces its own connect line.
        string? party = Party.Real ? Party.Lobby.m_SteamID.ToString() : null;
        if (party != null && (ZNet.instance == null || Player.m_localPlayer == null))
            connect = Party.ConnectLine;
        // Steam's group: the party's lobby out of a world, the world's lobby in a multiplayer one.
        string? group = null, groupSize = null;
        // This checks only ZNet.instance, so while a world loads but the player isn't spawned yet,
        // the party's connect line is published without its group. "p" and "w" keep party and
        // world groups apart even for the same lobby number: lobby 123 gives "p123" or "w123".
        if (party != null && ZNet.instance == null)
        {
            group = "p" + party;
            groupSize = Party.Members.Count.ToString();
        }
        else if (ZNet.instance != null && Player.m_localPlayer != null && !ZNet.IsSinglePlayer)
        {
            Invites.Refresh();
            if (Invites.Lobby.IsValid())
            {
                group = "w" + Invites.Lobby.m_SteamID.ToString();
                // The group size is the world's player count, not the party's.
                groupSize = ZNet.instance.GetPlayerList().Count.ToString();
            }
        }
        string? loading = WorldLoad.Presence;
        // If nothing changed since the last publish, no Steam call is made.
        if (written && world == Presence.world && server == Presence.server && connect == Presence.connect && party == Presence.party && group == Presence.group && groupSize == Presence.groupSize && loading == Presence.loading) return;
        // Each key is sent only when it differs, or on the first publish. A null value goes as an
        // empty string, which removes the key.
        if (!written || loading != Presence.loading) SteamFriends.SetRichPresence("steamfriends_loading", loading ?? "");
        if (!written || group != Presence.group) SteamFriends.SetRichPresence(GroupKey, group ?? "");
        if (!written || groupSize != Presence.groupSize) SteamFriends.SetRichPresence(GroupSizeKey, groupSize ?? "");
        if (!written || party != Presence.party) SteamFriends.SetRichPresence(PartyKey, party ?? "");
        if (!written || world != Presence.world) SteamFriends.SetRichPresence(WorldKey, world ?? "");
        if (!written || server != Presence.server) SteamFriends.SetRichPresence(ServerKey, server ?? "");
        if (!written || connect != Presence.connect) SteamFriends.SetRichPresence(ConnectKey, connect ?? "");
        // Stored only after sending. The class name is needed because the locals shadow the static
        // fields.
        Presence.world = world; Presence.server = server; Presence.connect = connect; Presence.party = party; Presence.group = group; Presence.groupSize = groupSize; Presence.loading = loading; written = true;
        Plugin.Debug($"own status for friends: world '{world}', server '{server}', connect '{connect}'");
    }

    // The toggle changed: publish right away.
    internal static void Changed() => next = 0f;
}

// The game's own gameplay settings get a Steam friends button next to the radial settings button: the party bar's settings in a page like the game's own, with a back button.
[HarmonyPatch(typeof(Valheim.SettingsGui.GameplaySettings), "Initialize")]
static class SettingsPage
{
    /// <summary>
    /// These names let a rebuilt window find the button and page already added, so running
    /// Initialize again adds no second button.
    /// </summary>
    const string ButtonName = "SteamFriends settings button", PageName = "SteamFriends settings page";

    static readonly HarmonyLib.AccessTools.FieldRef<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Button?> radialOf = HarmonyLib.AccessTools.FieldRefAccess<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Button?>("m_radialSettingsButton");
    static readonly HarmonyLib.AccessTools.FieldRef<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Button?> deleteOf = HarmonyLib.AccessTools.FieldRefAccess<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Button?>("m_deleteAccount");
    static readonly HarmonyLib.AccessTools.FieldRef<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Toggle?> runOf = HarmonyLib.AccessTools.FieldRefAccess<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Toggle?>("m_toggleRun");
    static readonly HarmonyLib.AccessTools.FieldRef<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Toggle?> lookOf = HarmonyLib.AccessTools.FieldRefAccess<Valheim.SettingsGui.GameplaySettings, UnityEngine.UI.Toggle?>("m_toggleAttackTowardsPlayerLookDir");
    static readonly HarmonyLib.AccessTools.FieldRef<Valheim.SettingsGui.GameplaySettings, TMPro.TMP_Text?> languageOf = HarmonyLib.AccessTools.FieldRefAccess<Valheim.SettingsGui.GameplaySettings, TMPro.TMP_Text?>("m_language");

    static readonly List<GameObject> hidden = new();

    static void Postfix(Valheim.SettingsGui.GameplaySettings __instance)
    {
        try
        {
            var tab = __instance.transform;
            var existing = tab.Find(PageName);
            if (existing != null) { Close(tab, existing.gameObject); UnityEngine.Object.DestroyImmediate(existing.gameObject); }     // the window was rebuilt: its settings may have changed since, so the next click builds the page anew

            var template = radialOf(__instance);
            var row = runOf(__instance);
            // Without the radial button or the run toggle there is nothing to copy or place by. A
            // button already present means this window is done.
            if (template == null || row == null || template.transform.parent.Find(ButtonName) != null) return;

            var button = FriendsWindow.CloneButton(template, template.transform.parent, ButtonName, Texts.Get(S.SettingsButton));
            // Without a layout group the clone is placed by hand, one pitch after the radial button (PlaceNext).
            if (template.transform.parent.GetComponent<UnityEngine.UI.LayoutGroup>() == null)
            {
                var delete = deleteOf(__instance);
                // The pitch is taken from the delete button to the radial button. Without the
                // delete button, PlaceNext falls back to the radial button's width.
                button.gameObject.AddComponent<PlaceNext>().Set(template.transform, delete != null ? delete.transform : null);
            }
            button.onClick.AddListener(() =>
            {
                var page = tab.Find(PageName)?.gameObject;
                // The page is built on first click, not in Initialize. The canvas is laid out
                // first so the positions copied from the game's controls are final.
                if (page == null) { Canvas.ForceUpdateCanvases(); page = Build(__instance, template, row); }
                Open(tab, page);
            });
        }
        catch (Exception e) { Plugin.Warn($"settings page: {e}"); }
    }

    // The page: a back button where the language setting is, then the party bar's toggles.
    static GameObject Build(Valheim.SettingsGui.GameplaySettings gameplay, UnityEngine.UI.Button template, UnityEngine.UI.Toggle row)
    {
        var tab = gameplay.transform;
        var page = new GameObject(PageName, typeof(UnityEngine.RectTransform));
        page.transform.SetParent(tab, false);
        var rect = (UnityEngine.RectTransform)page.transform;
        rect.anchorMin = UnityEngine.Vector2.zero; rect.anchorMax = UnityEngine.Vector2.one; rect.offsetMin = rect.offsetMax = UnityEngine.Vector2.zero;
        page.AddComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;      // the tab container's layout must not resize the page

        var back = FriendsWindow.CloneButton(template, page.transform, "back", Localization.instance.Localize("$menu_back"));
        var language = languageOf(gameplay);
        // Without the language text, the back button goes 60 units above the run toggle.
        back.transform.position = language != null ? language.transform.position : row.transform.position + Vector3.up * 60f;
        back.onClick.AddListener(() => Close(tab, page));

        // The toggles start at the run toggle's place, one step apart as the game's own toggles.
        var look = lookOf(gameplay);
        // The i-th toggle sits at the run toggle plus i steps. With the default step of 50 units
        // down, the ninth and last toggle is 400 below.
        var step = look != null ? look.transform.position - row.transform.position : Vector3.down * 50f;
        var font = language != null ? language.font : null;
        int i = 0;
        foreach (var (s, entry) in new[] { (S.TeamBar, Plugin.TeamBar), (S.TeamHealth, Plugin.TeamHealth), (S.TeamStamina, Plugin.TeamStamina), (S.TeamEitr, Plugin.TeamEitr), (S.TeamSteamName, Plugin.TeamSteamName), (S.TeamPortrait, Plugin.TeamPortrait), (S.TeamDirection, Plugin.TeamDirection), (S.TeamDistance, Plugin.TeamDistance), (S.TeamMap, Plugin.TeamMap) })
            Tick(page.transform, row, row.transform.position + step * i++, Texts.Get(s), entry, font);

        // Built hidden; Open shows it and hides the rest.
        page.SetActive(false);
        return page;
    }

    static void Tick(Transform page, UnityEngine.UI.Toggle template, Vector3 position, string text, BepInEx.Configuration.ConfigEntry<bool> setting, TMPro.TMP_FontAsset? font)
    {
        var clone = UnityEngine.Object.Instantiate(template.gameObject, page, false);
        clone.name = $"SteamFriends {text}";
        FriendsWindow.Strip(clone);
        // The clone is a copy of the game's toggle: drop the game's settings scripts, give the toggle its own handler, and a label if it has none.
        foreach (var mono in clone.GetComponentsInChildren<MonoBehaviour>(true))
            if (mono != null && mono.GetType().Namespace == "Valheim.SettingsGui") UnityEngine.Object.DestroyImmediate(mono);
        clone.SetActive(true);
        clone.transform.position = position;
        var toggle = clone.GetComponent<UnityEngine.UI.Toggle>();
        // A fresh event drops the listeners copied with the clone. The value is set before the
        // listener is added, so opening the page doesn't write the setting back.
        toggle.onValueChanged = new UnityEngine.UI.Toggle.ToggleEvent();
        toggle.SetIsOnWithoutNotify(setting.Value);
        // Writing Value raises SettingChanged, so the portrait and name toggles raise
        // Team.Revision as set up in Awake.
        toggle.onValueChanged.AddListener(v => setting.Value = v);

        var label = clone.GetComponentInChildren<TMPro.TMP_Text>(true);
        if (label == null)
        {
            var go = new GameObject("label", typeof(UnityEngine.RectTransform));
            // Built while inactive so the text component is set up before it is enabled.
            go.SetActive(false);
            go.transform.SetParent(clone.transform, false);
            label = go.AddComponent<TMPro.TextMeshProUGUI>();
            if (font != null) label.font = font;
            label.fontSize = 20;
            label.color = new Color(1f, 0.75f, 0.3f);
            label.alignment = TMPro.TextAlignmentOptions.MidlineRight;
            var r = (UnityEngine.RectTransform)go.transform;
            // Anchored at the toggle's left middle with a right pivot, so the right-aligned label
            // ends 14 units left of the toggle.
            r.anchorMin = r.anchorMax = new Vector2(0f, 0.5f); r.pivot = new Vector2(1f, 0.5f);
            r.anchoredPosition = new Vector2(-14, 0); r.sizeDelta = new Vector2(420, 40);
            go.SetActive(true);
        }
        label.text = text;
    }

    static void Open(Transform tab, GameObject page)     // the tab's other children are hidden while the page is open
    {
        // Only children active right now are recorded, so Close shows exactly those again and
        // leaves the ones the game had hidden.
        hidden.Clear();
        foreach (Transform child in tab)
            if (child.gameObject != page && child.gameObject.activeSelf) { hidden.Add(child.gameObject); child.gameObject.SetActive(false); }
        page.SetActive(true);
    }

    static void Close(Transform tab, GameObject page)
    {
        page.SetActive(false);
        // Children destroyed in the meantime are skipped.
        foreach (var child in hidden) if (child != null) child.SetActive(true);
        hidden.Clear();
    }
}

// Places a button that isn't in a layout group one pitch after another one: the distance from the button before that, or its width, once laid out.
internal sealed class PlaceNext : MonoBehaviour
{
    Transform? next, before;
    int frames;

    internal void Set(Transform to, Transform? from) { next = to; before = from; }

    /// <summary>
    /// LateUpdate runs after the frame's layout, so positions and sizes are current.
    /// </summary>
    void LateUpdate()
    {
        // The button it follows is gone, so there is nothing to place.
        if (next == null) { Destroy(this); return; }
        var pitch = before != null ? next.position - before.position : Vector3.zero;
        // A pitch under one unit means no usable neighbour. The pitch then becomes 1.1 widths to
        // the right in world units: a width of 200 at scale 1 gives 220.
        if (pitch.sqrMagnitude < 1f)
        {
            var rect = next as RectTransform;
            pitch = new Vector3((rect != null ? rect.rect.width * rect.lossyScale.x : 0f) * 1.1f, 0, 0);
        }
        // After the 30th frame it is placed with whatever pitch it has.
        if (pitch.sqrMagnitude < 1f && ++frames < 30) return;     // not laid out yet: try again for up to 30 frames
        transform.position = next.position + pitch;
        // Placed once only; later layout changes don't move it again.
        Destroy(this);
    }
}
