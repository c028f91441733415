using System;
using HarmonyLib;
using UnityEngine;

namespace SteamFriendsTab
{
    // A world start, this game's own as read from the game each frame, and a friend's as their
    // steamfriends_loading line tells it.
    internal static class WorldLoad
    {
        internal enum Phase { Loading, Generating, Opening }

        internal struct Info
        {
            internal bool Active;
            // The world's name; null when not known.
            internal string World;
            internal Phase Phase;
            // How far the location generation has got, 0 to 100.
            internal int Percent;
        }

        // A start of this game's own world is under way: from the world screen's Start until the
        // player stands in the world (and an open server's lobby exists).
        private static bool started;
        private static Info own;
        private static string line;

        internal static bool Active => own.Active;

        // The line for Steam rich presence: friends see it only with ShareWorld on.
        internal static string Presence => own.Active && Plugin.ShareWorld.Value ? line : null;

        // The phases as the line names them.
        private static readonly string[] words = { "loading", "generating", "opening" };

        // "phase|percent|world": the world comes last, so a '|' in its name survives.
        private static string Line(Info info) =>
            info.Active ? words[(int)info.Phase] + "|" + info.Percent + "|" + (info.World ?? "") : null;

        internal static Info Parse(string text)
        {
            var parts = (text ?? "").Split(new[] { '|' }, 3);
            int phase = Array.IndexOf(words, parts[0]);
            if (parts.Length < 3 || phase < 0 || !int.TryParse(parts[1], out int percent)) return default;
            return new Info { Active = true, Phase = (Phase)phase, Percent = percent, World = parts[2].Length > 0 ? parts[2] : null };
        }

        internal static string Describe(Info info)
        {
            switch (info.Phase)
            {
                case Phase.Generating: return string.Format(Texts.Get(S.WorldGenerating), info.Percent);
                case Phase.Opening: return Texts.Get(S.WorldOpening);
                default: return Texts.Get(S.WorldLoading);
            }
        }

        internal static void Tick()
        {
            var menu = FejdStartup.instance;
            bool fromMenu = menu != null && CharacterMenu.startingOf(menu);
            if (fromMenu) started = true;
            // Back on the menu with the start no longer under way: cancelled.
            if (started && ZNet.instance == null && menu != null && !fromMenu) started = false;

            var info = default(Info);
            if (started)
            {
                info.Active = true;
                info.World = ZNet.instance != null ? ZNet.instance.GetWorldName()
                    : menu == null ? own.World
                    // A queued join's world is known only once ZNet has its name.
                    : CharacterMenu.queuedOf(menu).IsValid ? null
                    : Traverse.Create(menu).Field("m_world").Field("m_name").GetValue<string>();
                var zones = ZoneSystem.instance;
                if (ZNet.instance == null) info.Phase = Phase.Loading;
                else if (zones != null && zones.m_locationProgress < 1f)
                {
                    info.Phase = Phase.Generating;
                    info.Percent = Mathf.Clamp((int)(zones.m_locationProgress * 100f), 0, 99);
                }
                else if (Player.m_localPlayer == null) info.Phase = Phase.Loading;
                else if (ZNet.instance.IsServer() && ZNet.IsOpenServer() && !Invites.OwnLobby().IsValid()) info.Phase = Phase.Opening;
                else { started = false; info = default; }
            }
            own = info;
            var now = Line(info);
            if (now == line) return;
            line = now;
            Plugin.Debug("world start: " + (line ?? "over"));
            // Only an active line: Party.HostTick clears it once the way in is written.
            if (Party.Real && Party.IsHost && line != null) Party.HostStarting(line);
            SteamFriendsTab.Presence.Changed();
        }
    }
}
