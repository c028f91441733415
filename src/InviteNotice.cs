/*
 * Turns Steam lobby invites into in-game yes/no popups. Init registers a Steam callback, and
 * OnInvite marks each invite as a party or a game invite and queues it. Tick, called repeatedly,
 * shows one queued invite whenever no other popup is visible, so invites never stack. Every popup
 * made here goes into a shared set before it is pushed, so the Harmony postfix on ShowYesNo can
 * relabel only those buttons; closing one removes it from the set. Ask reuses the same popup path
 * for other questions.
 */
using System.Collections.Generic;

using Splatform;

using System;
using Steamworks;
using UnityEngine;
using HarmonyLib;
using TMPro;

namespace SteamFriendsTab;

internal static class InviteNotice
{
    private static Callback<LobbyInvite_t>? invited;

    /// <summary>
    /// The null check makes repeated Init calls register only one callback. Release disposes it, so
    /// a later Init registers a new one.
    /// </summary>
    internal static void Init() { if (invited is null) invited = Callback<LobbyInvite_t>.Create(OnInvite); }

    internal static void Release()
    {
        invited?.Dispose(); invited = null;
    }

    private static void OnInvite(LobbyInvite_t data)
    {
        try
        {
            var from = new CSteamID(data.m_ulSteamIDUser);
            var lobby = new CSteamID(data.m_ulSteamIDLobby);
            // An invite to the lobby Party already holds is ignored.
            if (lobby == Party.Lobby) return;

            // It counts as a party invite when the lobby has sf_party set to "1", or when the
            // sender's rich presence under the party key holds this lobby's id. Otherwise the
            // lobby data is requested, so a name may be known when the popup is shown.
            var party = SteamMatchmaking.GetLobbyData(lobby, "sf_party") == "1"
                || SteamFriends.GetFriendRichPresence(from, Presence.PartyKey) == lobby.m_SteamID.ToString();
            if (!party) SteamMatchmaking.RequestLobbyData(lobby);

            Plugin.Log($"invite from {from} to {(party ? "the party" : "a game")} {lobby}");
            waiting.Enqueue(new Pending { From = from, Lobby = lobby, Party = party });
        }
        catch (Exception e) { Plugin.Warn("invite: " + e.Message); }
    }

    internal static void ShowDemo(CSteamID from)
    {
        waiting.Enqueue(new Pending { From = from, Party = true, Demo = true });
    }

    internal static void Tick()
    {
        // Nothing is shown while popups are unavailable or one is already visible. At most one
        // invite is dequeued per call.
        if (waiting.Count == 0 || !UnifiedPopup.IsAvailable() || UnifiedPopup.IsVisible()) return;
        Show(waiting.Dequeue());
    }

    private sealed class Pending { internal CSteamID From; internal CSteamID Lobby; internal bool Party; internal bool Demo; }
    private static readonly Queue<Pending> waiting = new Queue<Pending>();
    private static readonly HashSet<YesNoPopup> ours = new HashSet<YesNoPopup>();

    private static void Show(Pending p)
    {
        string who = Plugin.NameOf(p.From);
        string text;
        // A party invite names only the sender. A game invite adds the lobby name when Steam has
        // one and otherwise uses the text without a name.
        if (p.Party) text = string.Format(Texts.Get(S.InviteParty), who);
        else
        {
            string name = SteamMatchmaking.GetLobbyData(p.Lobby, "name");
            text = string.IsNullOrEmpty(name) ? string.Format(Texts.Get(S.InviteGameNoName), who)
                                              : string.Format(Texts.Get(S.InviteGame), who, name);
        }

        // Declared before construction so the button lambdas can capture the popup they close.
        YesNoPopup popup = null!;
        popup = new YesNoPopup(Texts.Get(S.InviteTitle), text,
            () => { Close(popup); Accept(p); },
            () => { Close(popup); }, false, false);
        ours.Add(popup);          //  before Push, so the postfix knows it's ours
        UnifiedPopup.Push(popup);
        Chime.Play();
    }

    private static void Close(YesNoPopup popup)
    {
        ours.Remove(popup);
        UnifiedPopup.Pop();
    }

    internal static void Ask(string text, Action accept)
    {
        // Unlike invites, a question is not queued. With no popup window it is logged and dropped.
        if (!UnifiedPopup.IsAvailable()) { Plugin.Log("question not shown (no window now): " + text); return; }
        YesNoPopup popup = null!;
        popup = new YesNoPopup(Texts.Get(S.InviteTitle), text,
            () => { Close(popup); accept(); },
            () => { Close(popup); }, false, false);
        ours.Add(popup);          //  before Push, so the buttons keep their words
        UnifiedPopup.Push(popup);
    }

    private static void Accept(Pending p)
    {
        if (p.Demo) return;               //  a stand-in for the demo: nothing behind Accept
        // A party invite joins through Party by the raw lobby id. Any other invite uses the game's
        // lobby join queue, which is skipped when no matchmaking instance exists.
        if (p.Party) Party.Join(p.Lobby.m_SteamID);
        else ZSteamMatchmaking.instance?.QueueLobbyJoin(p.Lobby);
    }

    [HarmonyPatch(typeof(UnifiedPopup), "ShowYesNo")]
    private static class ButtonsPatch
    {
        private static void Postfix(UnifiedPopup __instance, YesNoPopup popup)
        {
            if (!ours.Contains(popup)) return;   //  anybody else's words stay anybody else's

            // The button labels are private fields of UnifiedPopup, read through reflection. A
            // label that comes back null is left as it is.
            var self = Traverse.Create(__instance);
            var accept = self.Field("buttonRightText").GetValue<TMP_Text>();
            var decline = self.Field("buttonLeftText").GetValue<TMP_Text>();
            if (accept != null) accept.text = Texts.Get(S.InviteAccept);
            if (decline != null) decline.text = Texts.Get(S.InviteDecline);
        }
    }
}
