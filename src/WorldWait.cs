using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

namespace SteamFriendsTab
{
    // The friends tab's Wait: a friend's world is starting, and I join it once it is open.
    internal static class WorldWait
    {
        private static readonly HashSet<ulong> waiting = new HashSet<ulong>();
        private static float next;

        internal static bool Is(Friend f) => waiting.Contains(f.Id.m_SteamID);

        internal static void Toggle(Friend f)
        {
            if (!waiting.Remove(f.Id.m_SteamID)) waiting.Add(f.Id.m_SteamID);
            Plugin.Log($"wait for {f.Name}'s world: {Is(f)}");
        }

        // Friends calls this after reading a friend again: the world I wait for has opened, or its
        // start is over without it. The wait ends either way.
        internal static void Check(Friend f)
        {
            if (!Is(f) || f.Loading.Active) return;
            waiting.Remove(f.Id.m_SteamID);
            if (Invites.CanJoin(f, out _) != Invites.JoinState.Enabled)
            {
                Notice(string.Format(Texts.Get(S.WorldCancelled), f.Name), false, S.SteamFriends);
                return;
            }
            if (Plugin.AutoJoin.Value)
            {
                Notice(string.Format(Texts.Get(S.WorldJoining), f.Name), true, S.SteamFriends);
                Invites.Join(f);
                return;
            }
            Chime.Play();
            InviteNotice.Ask(string.Format(Texts.Get(S.WorldReady), f.Name), () => Invites.Join(f));
        }

        // The game's warning popup where one can show, else the line at the top left in a world.
        internal static void Notice(string text, bool chime, S title)
        {
            Plugin.Log("notice: " + text);
            if (chime) Chime.Play();
            if (UnifiedPopup.IsAvailable()) UnifiedPopup.Push(new WarningPopup(Texts.Get(title), text, UnifiedPopup.Pop, false));
            else Social.Show(text);
        }

        // Once a second the waited friends are read again, so a wait ends even when Steam tells
        // nothing.
        internal static void Tick()
        {
            if (waiting.Count == 0 || Time.unscaledTime < next) return;
            next = Time.unscaledTime + 1f;
            var ids = waiting.Select(id => new CSteamID(id)).ToList();
            Friends.Reread(ids);
            foreach (var id in ids)
            {
                var f = Friends.Find(id.m_SteamID);
                if (f == null) waiting.Remove(id.m_SteamID);
                else Check(f);
            }
        }
    }
}
