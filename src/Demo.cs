using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Steamworks;
using UnityEngine;

namespace SteamFriendsTab;

// Stand-in party of friends taken from the friends list, so the tab can be looked
// at without waiting for strangers to accept. Shares nothing with the game and sends nothing.
internal static class Demo
{
  // Steam IDs of the stand-ins, local and contained: nothing here reaches the network
  private static readonly List<CSteamID> ids = new();
  /// <summary>
  /// The value is the emote name, a bar and a running counter, for example "cheer|4", so the same
  /// emote picked twice in a row still gives a new value.
  /// </summary>
  private static readonly Dictionary<ulong, string> emotes = new();
  /// <summary>
  /// Both lists hold the exact objects added to Party.Chat and FriendChat, so Apply can remove them
  /// by reference and leave other lines alone.
  /// </summary>
  private static readonly List<Party.Message> partyLines = new();
  private static readonly List<FriendChat.Line> chatLines = new();

  private static readonly string[] played = { "wave", "cheer", "laugh", "thumbsup", "toast", "flex", "bow", "headbang" };
  // made-up world names shown on the stand-ins
  private static readonly string[] worlds = { "Fjordheim", "Ashvale", "Mistholm", "Frostgard", "Ironwood" };
  /// <summary>
  /// Used only by Random, together with the chests, legs and capes names, which are hashed with
  /// GetStableHashCode before being set.
  /// </summary>
  private static readonly Vector3[] hairColours =
  {
    new Vector3(0.9f, 0.75f, 0.5f), new Vector3(0.45f, 0.3f, 0.2f),
    new Vector3(0.25f, 0.18f, 0.12f), new Vector3(0.7f, 0.35f, 0.2f), new Vector3(0.6f, 0.6f, 0.6f)
  };
  private static readonly string[] chests = { "ArmorLeatherChest", "ArmorBronzeChest", "ArmorRootChest", "ArmorWolfChest", "ArmorTrollLeatherChest" };
  private static readonly string[] legs = { "ArmorLeatherLegs", "ArmorBronzeLegs", "ArmorRootLegs", "ArmorWolfLegs", "ArmorTrollLeatherLegs" };
  private static readonly string[] capes = { "CapeDeerHide", "CapeTrollHide", "CapeWolf", "CapeLinen" };

  internal static IReadOnlyList<CSteamID> Ids => ids;
  internal static bool On => Plugin.DemoParty != null && Plugin.DemoParty.Value > 0 &&
                             Friends.Ready && !dismissed;
  /// <summary>
  /// With no DemoRole setting, the local player is treated as host.
  /// </summary>
  internal static bool Hosting => Plugin.DemoRole == null || Plugin.DemoRole.Value == Role.Host;

  // Hidden until the settings change what they show or the game restarts
  private static bool dismissed;

  /// <summary>
  /// Gives false whenever On is false, even while ids still holds entries from the last Apply.
  /// </summary>
  internal static bool Is(CSteamID id) => On && ids.Contains(id);

  internal static void Changed() => dismissed = false;

  internal static void Dismiss()
  {
    dismissed = true;
    Plugin.Log("demo: the stand-in party is hidden until DemoParty changes");
  }

  internal enum Role { Host, Member }

  /// <summary>
  /// Count last passed to Apply; 0 when nothing is shown, including when Pick found no friends.
  /// </summary>
  private static int shown;
  private static Role shownRole;
  private static bool allReady;
  private static float nextEmote;
  private static int emoteCount;

  // Rebuilds the stand-ins when the asked-for count or role changes
  internal static void Tick()
  {
    // Apply is skipped while both the count and the role match what is shown.
    int wanted = On ? Plugin.DemoParty.Value : 0;
    Role role = Hosting ? Role.Host : Role.Member;
    if (wanted != shown || wanted > 0 && role != shownRole) Apply(wanted, role);
    // Past this point ids has at least one entry, since Apply sets shown to 0 when it picked none.
    if (shown == 0) return;

    if (Plugin.DemoInviteKey.Value.IsDown()) InviteNotice.ShowDemo(ids[0]);
    if (Plugin.DemoOnlineKey.Value.IsDown()) Social.Show(string.Format(Texts.Get(S.FriendInValheim), Plugin.NameOf(ids[ids.Count - 1])));
    if (Plugin.DemoReadyKey.Value.IsDown())
    {
      allReady = !allReady;
      Party.Refresh();
    }

    // Every five to nine seconds a random stand-in plays an emote
    if (FejdStartup.instance == null || Party.Real || Time.unscaledTime < nextEmote) return;
    // The float overload of Random.Range includes both ends, so the gap is 5 to 9 seconds.
    nextEmote = Time.unscaledTime + UnityEngine.Random.Range(5f, 9f);
    emotes[ids[UnityEngine.Random.Range(0, ids.Count)].m_SteamID] =
      played[UnityEngine.Random.Range(0, played.Length)] + "|" + ++emoteCount;
    Party.Refresh();
  }

  private static void Apply(int count, Role role)
  {
    List<CSteamID> before = ids.ToList();
    ids.Clear();
    emotes.Clear();

    Party.Chat.RemoveAll(m => partyLines.Contains(m));
    partyLines.Clear();
    // A line is stored under one friend's history, so each history list is searched for it.
    foreach (FriendChat.Line l in chatLines)
      foreach (List<FriendChat.Line> history in FriendChat.History.Values)
        history.Remove(l);
    chatLines.Clear();

    foreach (CSteamID id in before)
    {
      FriendChat.Unread.Remove(id.m_SteamID);
      Invites.Invited.Remove(id.m_SteamID);
    }

    shown = count;
    shownRole = role;
    allReady = false;

    if (count > 0)
    {
      // Pick can return fewer than count, or none when there are no valid friends.
      ids.AddRange(Pick(count));
      if (ids.Count == 0)
      {
        shown = 0;
        Plugin.Warn("demo: no Steam friends to stand in");
      }
    }
    if (ids.Count > 0)
    {
      foreach (CSteamID id in ids) Plugin.NameOf(id);

      // a few lines of party chat and a direct chat with one unread message
      CSteamID first = ids[0], second = ids[Math.Min(1, ids.Count - 1)];
      Say(first, "The fire is warm, come sit down!");
      Say(second, "Bringing the mead.");
      Say(first, "Ready when you are.");
      Write(first, false, "Are you on tonight?");
      Write(first, true, "Yes! Making a party at the fire.");
      Write(first, false, "Coming, give me a minute.");
      // The seeded direct chat gets one unread message, and Revision is raised so readers of
      // FriendChat see the change.
      FriendChat.Unread[first.m_SteamID] = 1;
      ++FriendChat.Revision;
      Plugin.Log($"demo: {ids.Count} stand-in friends, you are the {role}; nothing is sent to them");
    }
    else if (before.Count > 0)
    {
      // Party chat is cleared only when turning off and Party.Real is false.
      if (!Party.Real) Party.Chat.Clear();
      Plugin.Log("demo: off");
    }
    // Passes both those leaving and those joining, so every affected friend is read again.
    Friends.Reread(before.Concat(ids));
    Party.Refresh();
  }

  private static void Say(CSteamID from, string text)
  {
    var m = new Party.Message { From = Plugin.NameOf(from), Text = text };
    partyLines.Add(m);
    Party.Chat.Add(m);
  }

  private static void Write(CSteamID with, bool mine, string text)
  {
    var line = new FriendChat.Line { Mine = mine, Text = text };
    chatLines.Add(line);
    FriendChat.Add(with.m_SteamID, line);
  }

  // Prefer the ones that are online, then the rest, offline last, up to the asked-for count
  private static List<CSteamID> Pick(int count)
  {
    var all = new List<KeyValuePair<CSteamID, int>>();
    // Only immediate friends are counted.
    int total = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
    for (int i = 0; i < total; ++i)
    {
      CSteamID id = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
      if (!id.IsValid()) continue;
      EPersonaState state = SteamFriends.GetFriendPersonaState(id);
      // Rank 0 for online, 2 for offline or invisible, 1 for every other state such as away or
      // busy.
      int rank = state == EPersonaState.k_EPersonaStateOffline ||
                 state == EPersonaState.k_EPersonaStateInvisible
                   ? 2
                   : state == EPersonaState.k_EPersonaStateOnline ? 0 : 1;
      all.Add(new KeyValuePair<CSteamID, int>(id, rank));
    }
    // OrderBy is stable, so within a rank Steam's list order is kept; with count 2 and friends
    // offline A, away B, online C, the result is C then B.
    return all.OrderBy(p => p.Value).Take(count).Select(p => p.Key).ToList();
  }

  internal static void Fill(List<Party.Member> members)
  {
    CSteamID me = Friends.Me;
    bool host = Hosting;
    if (!host && ids.Count > 0) members.Add(Stand(0, true));
    members.Add(new Party.Member
    {
      Id = me, Name = Plugin.NameOf(me), Look = Party.OwnLook,
      Ready = Party.Ready, Host = host
    });
    for (int i = host ? 0 : 1; i < ids.Count; ++i) members.Add(Stand(i, false));
  }

  private static Party.Member Stand(int i, bool host)
  {
    CSteamID id = ids[i];
    emotes.TryGetValue(id.m_SteamID, out string emote);
    return new Party.Member
    {
      Id = id, Name = Plugin.NameOf(id), Host = host, Look = "demo:" + i, Emote = emote,
      Ready = !host && (allReady || i < ids.Count - 1)
    };
  }

  // A stand-in shows as online and in the game, in one of the made-up worlds
  internal static void Dress(Friend f)
  {
    int i = Is(f.Id) ? ids.IndexOf(f.Id) : -1;
    // Real friends, and every friend while the demo is off, are left untouched.
    if (i < 0) return;
    f.State = EPersonaState.k_EPersonaStateOnline;
    f.InValheim = true;
    f.InOtherGame = false;
    f.AppId = Friends.ValheimAppId;
    f.Lobby = CSteamID.Nil;
    f.LobbyName = f.LobbyVersion = null;
    f.LobbyPassword = false;
    f.WorldShared = worlds[i % worlds.Length];
    f.ServerShared = null;
    f.ConnectShared = "+connect_lobby 0";
  }

  // Dresses a stand-in model. Nothing on disk or in Steam is changed:
  //   demo:N  the Nth profile other than the selected one, else a made-up look seeded by N
  internal static bool Dress(GameObject go, string look)
  {
    // False lets the caller dress the model its own way; any demo look gives true, even when
    // dressing fails.
    if (look == null || !look.StartsWith("demo:")) return false;
    int index;
    // A look that does not parse leaves index 0.
    int.TryParse(look.Substring(5), out index);

    try
    {
      FejdStartup menu = FejdStartup.instance;
      Traverse owner = menu != null ? Traverse.Create(menu) : null;
      // Harmony's Traverse reads the menu's profile list and selected index by field name.
      List<PlayerProfile> profiles = owner?.Field("m_profiles").GetValue<List<PlayerProfile>>();
      int selected = owner != null ? owner.Field("m_profileIndex").GetValue<int>() : -1;
      // k is the position in the full list, so only the selected profile and null entries are
      // dropped.
      List<PlayerProfile> others = profiles?.Where((p, k) => p != null && k != selected).ToList();
      var vis = go.GetComponent<VisEquipment>();
      // An index inside the other profiles loads that profile onto the Player; otherwise a seeded
      // made-up look is set on VisEquipment.
      if (others != null && index < others.Count) others[index].LoadPlayerData(go.GetComponent<Player>());
      else if (vis != null) Random(vis, index);
      // UpdateVisuals is invoked so the new equipment and colours are shown.
      if (vis != null) Traverse.Create(vis).Method("UpdateVisuals").GetValue();
    }
    catch (Exception e) { Plugin.Warn("demo look: " + e.Message); }
    return true;
  }

  private static void Random(VisEquipment vis, int i)
  {
    // The seed depends only on the index, so the same index gets the same look each time; index 0
    // seeds 7919, index 2 seeds 23757.
    var r = new System.Random(7919 * (i + 1));
    bool man = r.Next(2) == 0;
    vis.SetModel(man ? 0 : 1);
    // Skin colour is a random point between white and (0.55, 0.45, 0.4).
    vis.SetSkinColor(Vector3.Lerp(Vector3.one, new Vector3(0.55f, 0.45f, 0.4f), (float) r.NextDouble()));
    vis.SetHairColor(hairColours[r.Next(hairColours.Length)]);
    // Next's upper bound is exclusive: hair is Hair1 to Hair14, beards Beard1 to Beard11, and
    // model 1 gets no beard.
    vis.SetHairItem(("Hair" + r.Next(1, 15)).GetStableHashCode());
    vis.SetBeardItem(man ? ("Beard" + r.Next(1, 12)).GetStableHashCode() : 0);
    vis.SetChestItem(chests[r.Next(chests.Length)].GetStableHashCode());
    vis.SetLegItem(legs[r.Next(legs.Length)].GetStableHashCode());
    vis.SetShoulderItem(capes[r.Next(capes.Length)].GetStableHashCode(), 0, 1);
  }
}
