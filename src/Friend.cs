/*
 * Holds one friend's Steam state, game, lobby and shared details for the tab, and derives Offline,
 * Idle and a sort Rank from them.
 */
using HarmonyLib;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SteamFriendsTab;

// A Steam friend as the tab shows it.
internal sealed class Friend
{
  internal CSteamID Id;
  internal EPersonaState State;
  internal bool InValheim;
  internal bool InOtherGame;
  internal uint AppId;
  internal CSteamID Lobby = CSteamID.Nil;
  internal string LobbyName;
  internal string LobbyVersion;
  internal bool LobbyPassword;
  internal string WorldShared;
  internal string ServerShared;
  internal string ConnectShared;
  internal string Name = "";
  internal WorldLoad.Info Loading;

  internal bool Offline => State is EPersonaState.k_EPersonaStateOffline or EPersonaState.k_EPersonaStateInvisible;
  internal bool Idle => State is EPersonaState.k_EPersonaStateAway or EPersonaState.k_EPersonaStateBusy or
    EPersonaState.k_EPersonaStateSnooze;
  /// <summary>
  /// 0 in Valheim, 1 in another game or plainly online, 2 away, busy or snoozing, 3 offline or
  /// invisible.
  /// </summary>
  internal int Rank => InValheim ? 0 : InOtherGame ? 1 : (Offline || Idle) ? (Idle ? 2 : 3) : 1;
}
