/*
 * Adds Steam social features to the game: notices when friends come online or into Valheim,
 * reports of who was played with, Steam pictures in the session list, chat with Steam friends, and
 * a shared view of party members in the same world. Party members find each other through a routed
 * RPC that is registered when the game starts. Each member sends its own state once a second, and
 * each receiver keeps a mate entry with a map pin until that member stops sending. FriendChat and
 * Team each bump a Revision counter on visible changes, so readers can compare it to notice
 * updates. The Tick methods throttle themselves by unscaled time, so they can be called often.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;
using Splatform;
using Steamworks;
using Valheim.UI;
namespace SteamFriendsTab
{
// Notices about friends coming online or into Valheim, and Steam being told who was played with.
static class Social
{
	/// <summary>
	/// The flags hold the friend's state before the change. Coming into Valheim takes precedence
	/// over coming online, so only one notice is shown: a friend going from offline straight into
	/// Valheim gets only the FriendInValheim text.
	/// </summary>
	public static void FriendChanged(Friend f, bool wasOnline, bool wasInValheim)
	{
		if (!Plugin.NotifyFriends.Value)
			return;
		if (!wasInValheim && f.InValheim)
			Show(string.Format(Texts.Get(S.FriendInValheim), f.Name));
		else if (!wasOnline && !f.Offline)
			Show(string.Format(Texts.Get(S.FriendOnline), f.Name));
	}

	public static void Show(string text)
	{
		// Outside a world, or before the local player exists, the notice is dropped rather than
		// queued.
		if (MessageHud.instance != null && Player.m_localPlayer != null)
			MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, text, 0, null, false, true);
	}

	/// <summary>
	/// Unscaled time, so pausing or a changed time scale does not stretch the 30 second wait.
	/// </summary>
	static float nextPlayed;

	// Every 30 seconds in a world, Steam is told once of each other player here that they were played with.
	public static void Tick()
	{
		if (Time.unscaledTime < nextPlayed || ZNet.instance == null || Player.m_localPlayer == null)
			return;
		nextPlayed = Time.unscaledTime + 30f;
		Invites.Refresh(false);
		var me = Friends.Me.m_SteamID;
		foreach (var id in Invites.Here)
			if (id != me && playedWith.Add(id))
			{
				SteamFriends.SetPlayedWith(new CSteamID(id));
				Plugin.Debug($"played with {id}");
			}
	}
	/// <summary>
	/// Only ever added to, so each id is reported to Steam at most once while the process runs.
	/// </summary>
	static readonly HashSet<ulong> playedWith = new();

	// A Steam player's row in the session list gets their picture from Steam.
	[HarmonyPatch(typeof(SessionPlayerListEntry), nameof(SessionPlayerListEntry.SetValues))]
	static class AvatarPatch
	{
		static void Postfix(SessionPlayerListEntry __instance, PlatformUserID user)
		{
			// Only valid Steam ids with a nonzero number go on, so rows from other platforms keep
			// their default picture.
			if (!Friends.Ready || !user.IsValid || user.m_platform.ToString() != "Steam" ||
				!user.TryParseAsUInt64(out var steam) || steam == 0)
				return;
			// Run on the row itself, so Unity stops the coroutine if the row is destroyed.
			__instance.StartCoroutine(Later(__instance, new CSteamID(steam)));
		}

		// Steam may not have the picture yet, so it is asked for a few times, and put in only
		// while the row still shows the placeholder picture.
		static IEnumerator Later(SessionPlayerListEntry entry, CSteamID id)
		{
			// At most six tries, half a second apart in real time, so the wait is about three
			// seconds in all.
			for (int tried = 0; tried < 6 && entry != null; tried++)
			{
				yield return new WaitForSecondsRealtime(0.5f);
				// If the row has been given another picture in the meantime, it is left as it is.
				if (entry == null || entry.GamerPic == null || entry.GamerPic.sprite !=
					entry.OtherPlatformPlayerPic)
					yield break;
				var picture = Friends.Avatar(id);
				if (picture != null)
				{
					entry.GamerPic.sprite = picture;
					yield break;
				}
			}
		}

	}
}

// While text is being typed in the menu, gamepad presses are not taken as buttons.
[HarmonyPatch(typeof(UIGamePad), nameof(UIGamePad.ButtonPressed))]
static class TypingPatch
{
	/// <summary>
	/// Returning false skips the original method, and __result false makes every button query
	/// answer "not pressed".
	/// </summary>
	static bool Prefix(ref bool __result)
	{
		if (!MenuUi.Typing)
			return true;
		__result = false;
		return false;
	}
}

// Messages written to and heard from Steam friends while in the game.
static class FriendChat
{
	/// <summary>
	/// Mine marks a line the local player sent.
	/// </summary>
	public sealed class Line { public bool Mine; public string Text; }
	/// <summary>
	/// Keyed by the friend's Steam id, and capped at 60 lines per friend by Add.
	/// </summary>
	public static readonly Dictionary<ulong, List<Line>> History = new();
	/// <summary>
	/// Count of received lines per friend not yet read. Read removes the entry outright.
	/// </summary>
	public static readonly Dictionary<ulong, int> Unread = new();
	public static int Revision;
	/// <summary>
	/// Steam id of the friend who last wrote, or who was last written to with "f", and used by "r".
	/// Zero means nobody.
	/// </summary>
	static ulong last;

	/// <summary>
	/// Holds the callback so it keeps firing. Null means messages are not being listened for.
	/// </summary>
	static Callback<GameConnectedFriendChatMsg_t> received;

	public static void Init()
	{
		// Calling Init again does nothing, and nothing is set up while the in-game chat option is
		// off.
		if (received != null || !Plugin.InGameChat.Value)
			return;
		// Steam only delivers GameConnectedFriendChatMsg_t once listening is turned on.
		SteamFriends.SetListenForFriendsMessages(true);
		received = Callback<GameConnectedFriendChatMsg_t>.Create(OnMessage);
	}

	public static void Release()
	{
		// Nulled after disposing, so a later Init can register again.
		received?.Dispose();
		received = null;
	}

	static void OnMessage(GameConnectedFriendChatMsg_t data)
	{
		try
		{
			// Up to 4096 bytes of the message are read. Other entry types, such as typing notices,
			// and empty texts are dropped.
			SteamFriends.GetFriendMessage(data.m_steamIDUser, data.m_iMessageID, out var text,
				4096, out var type);
			if (type != EChatEntryType.k_EChatEntryTypeChatMsg || string.IsNullOrEmpty(text))
				return;
			var steam = data.m_steamIDUser.m_SteamID;
			Add(steam, new Line { Text = text });
			Unread[steam] = Unread.TryGetValue(steam, out var was) ? was + 1 : 1;
			last = steam;
			var name = Plugin.NameOf(data.m_steamIDUser);
			// The message goes to the game chat as a whisper and also to the top-left notice.
			if (Chat.instance != null)
				Chat.instance.AddString("[Steam] " + name, text, Talker.Type.Whisper, false);
			Social.Show(name + ": " + text);
		}
		catch (Exception e) { Plugin.Warn("friend chat: " + e.Message); }
	}

	public static bool Send(CSteamID to, string text)
	{
		// Null counts as empty, and whitespace-only text is refused.
		text = (text ?? "").Trim();
		if (text.Length == 0 || !Friends.Ready)
			return false;
		// Demo ids never reach Steam. The line is recorded as if it had been sent.
		if (Demo.Is(to))
		{
			Add(to.m_SteamID, new Line { Mine = true, Text = text });
			return true;
		}
		// The line goes into the history only when Steam accepts it.
		var sent = SteamFriends.ReplyToFriendMessage(to, text);
		if (sent)
			Add(to.m_SteamID, new Line { Mine = true, Text = text });
		Plugin.Debug($"friend chat to {to}: {(sent ? "sent" : "failed")}");
		return sent;
	}

	public static void Read(ulong id)
	{
		// Revision moves only when there was something unread.
		if (Unread.Remove(id))
			Revision++;
	}

	public static void Add(ulong id, Line line)
	{
		if (!History.TryGetValue(id, out var to))
			History[id] = to = new List<Line>();
		to.Add(line);
		// When a 61st line is added, the oldest is dropped, so 60 remain.
		if (to.Count > 60)
			to.RemoveAt(0);
		Revision++;
	}

	// Two console commands: "f" writes to a friend by name, "r" answers the last one.
	[HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
	static class Commands
	{
		/// <summary>
		/// Makes sure the commands are created only on the first call.
		/// </summary>
		static bool added;
		static void Postfix()
		{
			if (added)
				return;
			added = true;
			new Terminal.ConsoleCommand("f", Texts.Get(S.ChatCommands), args =>
			{
				var line = (args.ArgsAll ?? "").Trim();
				// The friend whose name starts the line, the longest such name first
				var to = Friends.Load().Where(f => line.StartsWith(f.Name + " ",
					StringComparison.CurrentCultureIgnoreCase)).OrderByDescending(f => f.Name.Length).FirstOrDefault();
				if (to == null)
				{
					args.Context?.AddString(Texts.Get(S.ChatCommands));
					return;
				}
				var text = line.Substring(to.Name.Length).Trim();
				if (Send(to.Id, text))
				{
					// The reply target changes only when the send succeeded.
					last = to.Id.m_SteamID;
					args.Context?.AddString($"[Steam] {Texts.Get(S.You)} → {to.Name}: {text}");
				}
			});
			new Terminal.ConsoleCommand("r", Texts.Get(S.ChatCommands), args =>
			{
				var text = (args.ArgsAll ?? "").Trim();
				if (last == 0 || text.Length == 0)
				{
					args.Context?.AddString(Texts.Get(S.ChatCommands));
					return;
				}
				var to = new CSteamID(last);
				if (Send(to, text))
					args.Context?.AddString($"[Steam] {Texts.Get(S.You)} → {Plugin.NameOf(to)}: {text}");
			});
		}
	}
}

// Party members in the same world share their position, health, stamina and eitr.
static class Team
{
	/// <summary>
	/// Peer is the sender's network user id, Heard is the unscaled time of its last state, and Pin
	/// is its map pin or null.
	/// </summary>
	public sealed class Mate
	{
		public CSteamID Id;
		public long Peer;
		public string Character;
		public Vector3 Position;
		public float Health, MaxHealth;
		public float Stamina, MaxStamina;
		public float Eitr, MaxEitr;
		public float Heard;
		public Minimap.PinData Pin;
	}

	const string Rpc = "SteamFriends_Team";
	/// <summary>
	/// States that start with a different format byte are ignored by OnState.
	/// </summary>
	const byte Format = 1;
	static readonly Dictionary<ulong, Mate> mates = new();
	/// <summary>
	/// Snapshot of the player list from the last send. ShownByGame reads it too.
	/// </summary>
	static readonly List<ZNet.PlayerInfo> players = new();
	/// <summary>
	/// The Minimap's private flag. It is set whenever a pin moves or is renamed, so the map redraws
	/// its pins.
	/// </summary>
	static readonly AccessTools.FieldRef<Minimap, bool> pinsDirty = AccessTools.FieldRefAccess<Minimap, bool>("m_pinUpdateRequired");
	static float nextSend;
	public static int Revision;

	public static bool Active
	{
		get
		{
			return Party.Team && ZNet.instance != null && Player.m_localPlayer != null &&
				ZRoutedRpc.instance != null;
		}
	}

	public static bool DemoActive
	{
		get
		{
			return !Party.Real && Demo.On && Plugin.TeamInWorld.Value &&
				ZNet.instance != null && Player.m_localPlayer != null;
		}
	}

	public static bool Shown { get { return Active || DemoActive; } }
	public static IEnumerable<Mate> Mates { get { return mates.Values; } }

	/// <summary>
	/// The demo path updates every frame and skips the one-second throttle. When the party is not
	/// active, all mates and their pins are cleared.
	/// </summary>
	public static void Tick()
	{
		if (DemoActive)
		{
			StandIns();
			return;
		}
		if (Time.unscaledTime < nextSend)
			return;
		nextSend = Time.unscaledTime + 1f;
		if (!Active)
		{
			Clear();
			return;
		}
		try
		{
			var me = Player.m_localPlayer;
			players.Clear();
			players.AddRange(ZNet.instance.GetPlayerList());
			ZPackage pkg = null;
			foreach (var info in players)
			{
				var peer = info.m_characterID.UserID;
				if (peer == 0 || peer == ZNet.GetUID() || !InParty(info, out _))
					continue;
				// Built only once a party peer is found, and the same package goes to every such
				// peer. The write order must match the reads in OnState.
				if (pkg == null)
				{
					pkg = new ZPackage();
					pkg.Write(Format);
					pkg.Write((long)Party.Lobby.m_SteamID);
					pkg.Write(me.transform.position);
					pkg.Write(me.GetHealth());
					pkg.Write(me.GetMaxHealth());
					pkg.Write(me.GetStamina());
					pkg.Write(me.GetMaxStamina());
					pkg.Write(me.GetEitr());
					pkg.Write(me.GetMaxEitr());
					pkg.Write(me.GetPlayerName() ?? "");
				}
				ZRoutedRpc.instance.InvokeRoutedRPC(peer, Rpc, pkg);
			}
			List<ulong> gone = null;
			// A mate not heard from for over 5 seconds, about five missed sends, is removed.
			foreach (var kv in mates)
				if (Time.unscaledTime - kv.Value.Heard > 5f)
					(gone ??= new List<ulong>()).Add(kv.Key);
			if (gone != null)
				foreach (var id in gone)
					Remove(id);
		}
		catch (Exception e)
		{
			Plugin.Warn("party in the world: " + e.Message);
			// After a failure, the next try waits 10 seconds instead of 1.
			nextSend = Time.unscaledTime + 10f;
		}
	}

	// Demo members circling the player, with bars that rise and fall.
	static void StandIns()
	{
		var me = Player.m_localPlayer;
		var now = Time.time;
		float Wave(float speed, float phase)
		{
			// Ranges from 0.1 to 1.0.
			return 0.55f + 0.45f * Mathf.Sin(now * speed + phase);
		}
		var ids = Demo.Ids;
		for (int i = 0; i < ids.Count; i++)
		{
			var id = ids[i];
			if (!mates.TryGetValue(id.m_SteamID, out var m))
			{
				mates[id.m_SteamID] = m = new Mate { Id = id };
				Revision++;
			}
			// Member 0 circles at 20 units, member 1 at 50, and member 2 at 80.
			var orbit = 20f + i * 30f;
			var around = now * (0.05f + 0.02f * i) + i * 1.3f;
			m.Position = me.transform.position + new Vector3(Mathf.Cos(around), 0, Mathf.Sin(around)) * orbit;
			m.MaxHealth = 100 + 25 * i;
			m.Health = m.MaxHealth * Wave(0.3f, i);
			m.MaxStamina = 100;
			m.Stamina = 100 * Wave(0.8f, i * 2);
			// Odd-numbered members have no eitr bar.
			m.MaxEitr = i % 2 == 0 ? 60 : 0;
			m.Eitr = m.MaxEitr * Wave(0.5f, i);
			m.Heard = Time.unscaledTime;
			// With the snapshot empty, ShownByGame finds no player, so demo members always get
			// pins.
			players.Clear();
			Pin(m);
		}
		// Demo members no longer listed are taken off.
		List<ulong> gone = null;
		foreach (var id in mates.Keys)
			if (!ids.Any(x => x.m_SteamID == id))
				(gone ??= new List<ulong>()).Add(id);
		if (gone != null)
			foreach (var id in gone)
				Remove(id);
	}

	/// <summary>
	/// True only for a Steam player whose id is in Party.Members. The id is filled in for any Steam
	/// player, member or not.
	/// </summary>
	static bool InParty(ZNet.PlayerInfo info, out CSteamID id)
	{
		id = CSteamID.Nil;
		var u = info.m_userInfo.m_id;
		if (!u.IsValid || u.m_platform.ToString() != "Steam" ||
			!u.TryParseAsUInt64(out var ulId) || ulId == 0)
			return false;
		id = new CSteamID(ulId);
		foreach (var m in Party.Members)
			if (m.Id.m_SteamID == ulId)
				return true;
		return false;
	}

	static void OnState(long sender, ZPackage pkg)
	{
		try
		{
			if (!Active || pkg.ReadByte() != Format)
				return;
			// Only states sent for this party's own lobby.
			if (pkg.ReadLong() != (long)Party.Lobby.m_SteamID)
				return;
			CSteamID id = CSteamID.Nil;
			bool found = false;
			// The sender is matched to a Steam id through the player list, not the package, so a
			// peer can only update its own entry.
			foreach (var info in ZNet.instance.GetPlayerList())
				if (info.m_characterID.UserID == sender)
				{
					found = InParty(info, out id);
					break;
				}
			if (!found)
				return;
			if (!mates.TryGetValue(id.m_SteamID, out var m))
			{
				mates[id.m_SteamID] = m = new Mate { Id = id };
				Revision++;
			}
			m.Peer = sender;
			m.Position = pkg.ReadVector3();
			m.Health = pkg.ReadSingle();
			m.MaxHealth = pkg.ReadSingle();
			m.Stamina = pkg.ReadSingle();
			m.MaxStamina = pkg.ReadSingle();
			m.Eitr = pkg.ReadSingle();
			m.MaxEitr = pkg.ReadSingle();
			var character = pkg.ReadString();
			// Revision moves only for a new mate or a changed character name, not for position or
			// bar changes.
			if (character != m.Character)
			{
				m.Character = character;
				Revision++;
			}
			m.Heard = Time.unscaledTime;
			Pin(m);
		}
		catch (Exception e) { Plugin.Debug("party in the world: a state not read: " + e.Message); }
	}

	// A map pin for each mate, unless the game already shows that player on the map.
	static void Pin(Mate mate)
	{
		var map = Minimap.instance;
		// The pin is removed when there is no map, when the map option is off, or when the game
		// already shows that player's position.
		if (map == null || !Plugin.TeamMap.Value || ShownByGame(mate.Peer))
		{
			RemovePin(mate);
			return;
		}
		if (mate.Pin == null)
			mate.Pin = map.AddPin(mate.Position, Minimap.PinType.Player, Name(mate), false, false);
		if (mate.Pin.m_pos != mate.Position)
		{
			mate.Pin.m_pos = mate.Position;
			pinsDirty(map) = true;
		}
		var shown = Name(mate);
		if (mate.Pin.m_name != shown)
		{
			mate.Pin.m_name = shown;
			pinsDirty(map) = true;
		}
	}

	/// <summary>
	/// Uses the snapshot from the last send. A peer not in it counts as not shown.
	/// </summary>
	static bool ShownByGame(long peer)
	{
		foreach (var info in players)
			if (info.m_characterID.UserID == peer)
				return info.m_publicPosition;
		return false;
	}

	// The character's name, or the Steam name when that is chosen or no character name is known.
	public static string Name(Mate mate)
	{
		// With the Steam-name option off and a character name known, the character name is used.
		// Otherwise the Steam name is.
		if (!Plugin.TeamSteamName.Value && !string.IsNullOrEmpty(mate.Character))
			return mate.Character;
		return Plugin.NameOf(mate.Id);
	}

	static void RemovePin(Mate mate)
	{
		if (mate.Pin != null && Minimap.instance != null)
			Minimap.instance.RemovePin(mate.Pin);
		mate.Pin = null;
	}

	static void Remove(ulong id)
	{
		if (mates.TryGetValue(id, out var m))
			RemovePin(m);
		// Revision is bumped even when the id was not present.
		mates.Remove(id);
		Revision++;
	}

	static void Clear()
	{
		// Returning early when empty keeps repeated inactive ticks from changing Revision.
		if (mates.Count == 0)
			return;
		foreach (var m in mates.Values)
			RemovePin(m);
		mates.Clear();
		Revision++;
	}

	[HarmonyPatch(typeof(Game), "Start")]
	static class RegisterPatch
	{
		static void Postfix()
		{
			try
			{
				// Registered at each game start. Mates left from an earlier world are then
				// dropped.
				ZRoutedRpc.instance?.Register<ZPackage>(Rpc, OnState);
			}
			catch (Exception e) { Plugin.Warn("party in the world: " + e.Message); }
			mates.Clear();
		}
	}
}

// The party bar is put under the HUD's root.
[HarmonyPatch(typeof(Hud), nameof(Hud.Awake))]
static class TeamBarPatch
{
	static void Postfix(Hud __instance)
	{
		try
		{
			if (__instance.m_rootObject == null)
				return;
			// Placed under the HUD root, so the bar is hidden and shown together with the rest of
			// the HUD.
			var go = new GameObject("SteamFriends party bar", typeof(RectTransform));
			go.transform.SetParent(__instance.m_rootObject.transform, false);
			go.AddComponent<TeamBar>();
		}
		catch (Exception e) { Plugin.Warn("party bar: " + e.Message); }
	}
}
}
