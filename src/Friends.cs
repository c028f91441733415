using System;
using System.Collections.Generic;
using HarmonyLib;
using Steamworks;
using UnityEngine;

namespace SteamFriendsTab
{
    /// Source of Steam friends data, and nothing else: it answers questions. The callbacks are registered
    /// only once Valheim's own client Steam stack is up, and are closed in the patch that runs
    /// before Valheim's own shutdown, so they are released while Steam's handle is still alive.
    internal static class Friends
    {
        internal const uint ValheimAppId = 892970;

        private static Callback<PersonaStateChange_t> personaChanged;
        private static Callback<AvatarImageLoaded_t> avatarLoaded;
        private static Callback<GameRichPresenceJoinRequested_t> joinRequested;
        private static Callback<LobbyDataUpdate_t> lobbyData;
        private static Callback<FriendRichPresenceUpdate_t> richPresence;

        private static readonly HashSet<ulong> lobbyRequested = new HashSet<ulong>();
        private static readonly HashSet<ulong> presenceRequested = new HashSet<ulong>();
        private static readonly Dictionary<ulong, Friend> byId = new Dictionary<ulong, Friend>();
        private static readonly Dictionary<int, Sprite> sprites = new Dictionary<int, Sprite>();
        private static readonly HashSet<ulong> requested = new HashSet<ulong>();
        internal static readonly HashSet<ulong> Changed = new HashSet<ulong>();

        internal static bool Ready => SteamManager.Initialized && personaChanged != null;
        internal static Friend Find(ulong id) => byId.TryGetValue(id, out var f) ? f : null;

        /// <summary>The friends population grew or had one of its entries changed: the tab's window rebuilds.</summary>
        internal static int Revision;

        private static bool closed;
        private static CSteamID me = CSteamID.Nil;

        internal static CSteamID Me
        {
            get
            {
                // The ID is cached once it is valid. Before Steam initialises, Nil is returned and
                // the lookup is tried again on the next call.
                if (!me.IsValid() && SteamManager.Initialized) me = SteamUser.GetSteamID();
                return me;
            }
        }

        internal static void Tick()
        {
            // Registration happens at most once. It waits for Steam to initialise and stops for
            // good once closed is set.
            if (closed || personaChanged != null || !SteamManager.Initialized) return;
            personaChanged = Callback<PersonaStateChange_t>.Create(OnPersonaChanged);
            avatarLoaded = Callback<AvatarImageLoaded_t>.Create(OnAvatarLoaded);
            joinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(Invites.OnJoinRequested);
            lobbyData = Callback<LobbyDataUpdate_t>.Create(OnLobbyData);
            richPresence = Callback<FriendRichPresenceUpdate_t>.Create(OnRichPresence);
            Party.Init();
            FriendChat.Init();
            Load();
            Plugin.Debug("Steam callbacks registered");
        }

        /// The friends list, fully read. The immediate-friends flag returns only accepted friends:
        /// pending requests ride a separate flag.
        internal static List<Friend> Load()
        {
            var friends = new List<Friend>();
            // Before the callbacks are registered this returns an empty list without touching
            // Steam.
            if (!Ready) return friends;
            int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < count; i++)
            {
                var id = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                // Invalid IDs are skipped, so the returned list can be shorter than count.
                if (!id.IsValid()) continue;
                // The same Friend instance is kept per Steam ID across loads. Entries are never
                // removed from byId, so references held elsewhere stay current.
                if (!byId.TryGetValue(id.m_SteamID, out var f)) byId[id.m_SteamID] = f = new Friend { Id = id };
                Read(f);
                friends.Add(f);
            }
            return friends;
        }

        private static void Read(Friend f)
        {
            f.Name = Plugin.NameOf(f.Id);
            f.State = SteamFriends.GetFriendPersonaState(f.Id);
            // Game, lobby and report fields are reset on every read so that a friend who left a
            // game or lobby keeps no stale values.
            f.InValheim = f.InOtherGame = false;
            f.Lobby = CSteamID.Nil;
            f.AppId = 0;
            if (SteamFriends.GetFriendGamePlayed(f.Id, out var info) && info.m_gameID.IsValid())
            {
                uint app = info.m_gameID.AppID().m_AppId;
                f.AppId = app;
                // SteamManager.APP_ID also counts as Valheim, so a friend running the game under
                // that ID is shown as well.
                f.InValheim = app == ValheimAppId || app == SteamManager.APP_ID;
                f.InOtherGame = !f.InValheim;
                if (f.InValheim && info.m_steamIDLobby.IsValid()) f.Lobby = info.m_steamIDLobby;
            }
            // The room's own data says what it is: its name, version and whether it has a password.
            f.LobbyName = null;
            f.LobbyVersion = null;
            f.LobbyPassword = false;
            if (f.Lobby.IsValid())
            {
                string name = SteamMatchmaking.GetLobbyData(f.Lobby, "name");
                if (!string.IsNullOrEmpty(name))
                {
                    f.LobbyName = name;
                    f.LobbyVersion = SteamMatchmaking.GetLobbyData(f.Lobby, "version");
                    f.LobbyPassword = SteamMatchmaking.GetLobbyData(f.Lobby, "password") == "1";
                }
                else if (lobbyRequested.Add(f.Lobby.m_SteamID))
                    // Not synced until asked: requested once.
                    SteamMatchmaking.RequestLobbyData(f.Lobby);
            }
            f.WorldShared = f.ServerShared = f.ConnectShared = null;
            f.Loading = default;
            if (f.InValheim)
            {
                // The report arrives piecewise and a friend who set none has nothing to
                // report: requested once.
                if (presenceRequested.Add(f.Id.m_SteamID)) SteamFriends.RequestFriendRichPresence(f.Id);
                f.WorldShared = Shared(f, Presence.WorldKey);
                f.ServerShared = Shared(f, Presence.ServerKey);
                f.ConnectShared = Shared(f, Presence.ConnectKey);
                f.Loading = WorldLoad.Parse(SteamFriends.GetFriendRichPresence(f.Id, "steamfriends_loading"));
            }
            Demo.Dress(f);
        }

        internal static void Reread(IEnumerable<CSteamID> ids)
        {
            foreach (var id in ids)
                if (byId.TryGetValue(id.m_SteamID, out var f))
                {
                    Read(f);
                    Changed.Add(id.m_SteamID);
                    // Revision is bumped once for each friend re-read, so callers only need to
                    // compare it with the value they last saw.
                    Revision++;
                }
        }

        private static string Shared(Friend f, string key)
        {
            string v = SteamFriends.GetFriendRichPresence(f.Id, key);
            // An empty value becomes null, so callers test only for null.
            return string.IsNullOrEmpty(v) ? null : v;
        }

        /// A lobby's data arrived: every friend in that lobby is read again.
        private static void OnLobbyData(LobbyDataUpdate_t data)
        {
            foreach (var f in byId.Values)
                if (f.Lobby.m_SteamID == data.m_ulSteamIDLobby)
                {
                    Read(f);
                    Changed.Add(f.Id.m_SteamID);
                    Revision++;
                    // Re-checked after the read so that WorldWait sees the fresh lobby and loading
                    // values.
                    WorldWait.Check(f);
                }
        }

        /// A friend's own report, including the steamfriends_loading value, is also what tells us
        /// they have reached the playable world: the join request waits on it.
        private static void OnRichPresence(FriendRichPresenceUpdate_t data)
        {
            if (!byId.TryGetValue(data.m_steamIDFriend.m_SteamID, out var f)) return;
            Read(f);
            Changed.Add(f.Id.m_SteamID);
            Revision++;
            WorldWait.Check(f);
        }

        /// The client learning a game's name after the report changes what the rows show
        /// without any friend's state moving: a new population.
        internal static void AppNameArrived(uint app)
        {
            foreach (var f in byId.Values)
                if (f.AppId == app)
                {
                    Changed.Add(f.Id.m_SteamID);
                    Revision++;
                }
        }

        private static void OnPersonaChanged(PersonaStateChange_t data)
        {
            if (!byId.TryGetValue(data.m_ulSteamID, out var f)) return;
            // Both values are captured before Read overwrites the friend, so Social.FriendChanged
            // can compare the previous state with the new one.
            bool wasOnline = !f.Offline, wasInValheim = f.InValheim;
            Read(f);
            Changed.Add(data.m_ulSteamID);
            Revision++;
            Social.FriendChanged(f, wasOnline, wasInValheim);
            WorldWait.Check(f);
        }

        private static void OnAvatarLoaded(AvatarImageLoaded_t data)
        {
            if (!byId.ContainsKey(data.m_steamID.m_SteamID)) return;
            // Nothing is read here. The next Avatar call picks up the new handle and builds the
            // sprite.
            Changed.Add(data.m_steamID.m_SteamID);
            Revision++;
        }

        internal static Sprite Avatar(Friend f) => Avatar(f.Id);

        /// The player's medium avatar as a sprite, cached by the handle the client interface
        /// hands back. A friend whose avatar has not arrived is asked for and gets one on
        /// AvatarImageLoaded; the caller keeps the placeholder until then.
        internal static Sprite Avatar(CSteamID id)
        {
            int handle = SteamFriends.GetMediumFriendAvatar(id);
            if (handle == -1) return null;
            if (handle == 0)
            {
                if (requested.Add(id.m_SteamID)) SteamFriends.RequestUserInformation(id, false);
                return null;
            }
            if (sprites.TryGetValue(handle, out var sprite)) return sprite;
            if (!SteamUtils.GetImageSize(handle, out uint w, out uint h) || w == 0 || h == 0) return null;
            // Steam's RGBA comes top-down; a texture's rows run bottom-up.
            var pixels = new byte[(int)(w * h) * 4];
            if (!SteamUtils.GetImageRGBA(handle, pixels, pixels.Length)) return null;
            var flipped = new byte[pixels.Length];
            int stride = (int)w * 4;
            for (int row = 0; row < h; row++)
                Buffer.BlockCopy(pixels, row * stride, flipped, ((int)h - 1 - row) * stride, stride);
            var texture = new Texture2D((int)w, (int)h, TextureFormat.RGBA32, false) { name = "SteamFriends avatar", wrapMode = TextureWrapMode.Clamp };
            texture.LoadRawTextureData(flipped);
            // No mipmaps are built, and the CPU copy is released, leaving the texture unreadable
            // from script afterwards.
            texture.Apply(false, true);
            sprite = Sprite.Create(texture, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = texture.name;
            // The cache is keyed by image handle rather than by Steam ID, so friends who share a
            // handle share one sprite.
            sprites[handle] = sprite;
            return sprite;
        }

        /// Callbacks first: they are released before Valheim's OnDestroy shuts Steam's API down.
        [HarmonyPatch(typeof(SteamManager), "OnDestroy")]
        private static class ShutdownPatch
        {
            private static void Prefix(SteamManager __instance)
            {
                // Only the live SteamManager releases the hooks. Destroying any other instance
                // leaves the callbacks registered.
                if (__instance != SteamManager.instance) return;
                // This is set before disposing so that a later Tick never registers the callbacks
                // again after shutdown has begun.
                closed = true;
                try
                {
                    personaChanged?.Dispose(); avatarLoaded?.Dispose(); joinRequested?.Dispose(); lobbyData?.Dispose(); richPresence?.Dispose();
                    // Nulling personaChanged also makes Ready false, so Load returns an empty list
                    // and the tab is not added again.
                    personaChanged = null; avatarLoaded = null; joinRequested = null; lobbyData = null; richPresence = null;
                    Party.Release();
                    FriendChat.Release();
                    Plugin.Debug("Steam callbacks released before Steam's shutdown");
                }
                catch (Exception e) { Plugin.Warn($"releasing Steam callbacks: {e.Message}"); }
            }
        }
    }

    /// The tab is appended to Valheim's player list (see FriendsWindow): no standalone
    /// key or button, the game's own panel is the window.
    [HarmonyPatch(typeof(Valheim.UI.SessionPlayerList), "Start")]
    internal static class PlayerListPatch
    {
        private static void Postfix(Valheim.UI.SessionPlayerList __instance)
        {
            // The tab is only added to the non-historical list, and only once the Steam callbacks
            // are up. A failure is logged and the game's list still works.
            if (__instance.LoadHistoricalList || !Friends.Ready) return;
            try { __instance.gameObject.AddComponent<FriendsWindow>().Build(__instance); }
            catch (Exception e) { Plugin.Warn($"player list: the friends tab was not added: {e}"); }
        }
    }
}
