// Stand-in for what a person does at the game: the host's console commands (registered by the
// game's console, Terminal) that read the screen as text, click, type, press keys, open the
// player list and the settings, log out, switch the language, and let the Steam stand-in's other
// users act.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class HostCommands
{
    static void Add(string name, string help, Action<string, Terminal> run) =>
        new Terminal.ConsoleCommand(name, help, args => run(args.ArgsAll ?? "", args.Context));

    public static void Register()
    {
        Add("screen", "every active text, button, toggle and field, then the map's pins", (_, t) => t.AddString(Screen()));
        Add("frames", "frames N: runs N frames", (a, _) => Frame.Run(int.TryParse(a, out var n) ? n : 1));
        Add("wait", "wait SECONDS", (a, _) => Frame.Run((int)Math.Ceiling(float.Parse(a, System.Globalization.CultureInfo.InvariantCulture) / Frame.Step)));
        Add("click", "click TEXT: the first active button or toggle whose label or name holds TEXT", (a, t) => t.AddString(Click(a)));
        Add("type", "type HINT = TEXT", (a, t) =>
        {
            int eq = a.IndexOf('=');
            var field = eq < 0 ? null : FindField(a.Substring(0, eq).Trim());
            if (field == null) { t.AddString("no such field"); return; }
            field.ActivateInputField();
            field.text = a.Substring(eq + 1).Trim();
        });
        Add("submit", "submit HINT", (a, t) =>
        {
            var field = FindField(a.Trim());
            if (field == null) t.AddString("no such field"); else field.Submit();
        });
        Add("key", "key KEY: pressed for the next frame", (a, t) =>
        {
            if (Enum.TryParse(a.Trim(), true, out KeyCode key)) Frame.Pressed.Add(key); else t.AddString("no such key");
        });
        Add("players", "the player list", (_, t) => { if (Scenes.OpenPlayerList() == null) t.AddString("not in a world"); });
        Add("settings", "Settings, Gameplay", (_, t) => { if (Scenes.OpenSettings() == null) t.AddString("no settings here"); });
        Add("menu", "log out to the main menu", (_, t) => { if (Menu.instance != null) Menu.instance.OnLogoutYes(); else t.AddString("not in a world"); });
        Add("language", "language NAME", (a, _) => { Localization.instance.SetupLanguage(a.Trim()); Localization.instance.ReLocalizeAll(); });
        Add("player", "player FRIEND join|leave: a Steam friend's character in my world", (a, t) => t.AddString(Player(a)));
        Add("steam", "steam FRIEND EVENT ARGS: state S, game APP, lobby [k=v ...], presence KEY VALUE, message TEXT, party, invite, join, leave, member KEY VALUE, say TEXT, request [LINE]", (a, t) => t.AddString(Steam(a)));
    }

    // ---- reading the screen ----

    static IEnumerable<GameObject> Shown()
    {
        var roots = Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.transform.parent == null && g.activeInHierarchy).ToList();
        // An open popup comes first.
        foreach (var popup in Resources.FindObjectsOfTypeAll<UnifiedPopup>().Where(p => p.m_popup != null && p.m_popup.activeInHierarchy))
            foreach (var go in Walk(popup.m_popup)) yield return go;
        foreach (var root in roots)
            foreach (var go in Walk(root)) yield return go;
    }

    static IEnumerable<GameObject> Walk(GameObject go)
    {
        if (!go.activeInHierarchy || go.GetComponents<CanvasGroup>().Any(g => g.alpha <= 0f)) yield break;
        if (go.GetComponent<UnifiedPopup>() != null) yield break;
        yield return go;
        foreach (Transform child in go.transform)
            foreach (var g in Walk(child.gameObject)) yield return g;
    }

    static string Plain(string text)
    {
        text = Regex.Replace(text ?? "", "<noparse>(.*?)</noparse>", m => m.Groups[1].Value.Replace("<", "\u2039"), RegexOptions.Singleline | RegexOptions.IgnoreCase);
        return Regex.Replace(text, "<[^>]*>", "").Replace("\u2039", "<").Trim();
    }

    // A control's label: its first text that no control inside it owns.
    static TMP_Text LabelOf(GameObject go) => go.GetComponentsInChildren<TMP_Text>(false)
        .FirstOrDefault(t => t.enabled && t.GetComponentInParent<Selectable>(true)?.gameObject == go && !(go.GetComponent<TMP_InputField>()?.placeholder == t));

    static string Screen()
    {
        var lines = new List<string>();
        var used = new HashSet<TMP_Text>();
        foreach (var go in Shown())
        {
            if (go.GetComponent<TMP_InputField>() is TMP_InputField field && field.enabled)
            {
                var hint = field.placeholder as TMP_Text;
                if (hint != null) used.Add(hint);
                if (field.textComponent != null) used.Add(field.textComponent);
                lines.Add($"<{Plain(hint?.text)}: {field.text}>");
            }
            else if (go.GetComponent<Toggle>() is Toggle toggle && toggle.enabled)
            {
                var label = LabelOf(go);
                if (label != null) used.Add(label);
                lines.Add((toggle.isOn ? "[x] " : "[ ] ") + Plain(label?.text ?? go.name) + (toggle.IsInteractable() ? "" : " (off)"));
            }
            else if (go.GetComponent<Button>() is Button button && button.enabled)
            {
                var label = LabelOf(go);
                if (label != null) used.Add(label);
                var tip = go.GetComponent<UITooltip>()?.m_text;
                lines.Add("[" + Plain(label?.text ?? go.name) + "]" + (button.IsInteractable() ? "" : " (off)") + (string.IsNullOrEmpty(tip) ? "" : $" (tip: {Plain(tip)})"));
            }
            if (go.GetComponent<Valheim.UI.SessionPlayerListEntry>() is { GamerPic: Image pic } && pic.sprite != null) lines.Add("picture: " + pic.sprite.name);
            if (go.GetComponent<Player>() != null && go.GetComponentInChildren<Animator>() is Animator anim && (anim.bools.ContainsValue(true) || anim.triggers.Count > 0))
                lines.Add($"animation of {Plain(go.GetComponentInChildren<TMP_Text>()?.text ?? go.name).Split('\n')[0]}: " + string.Join(", ", anim.bools.Where(b => b.Value).Select(b => b.Key).Concat(anim.triggers)));
            foreach (var text in go.GetComponents<TMP_Text>())
                if (text.enabled && !used.Contains(text) && Plain(text.text).Length > 0) lines.Add(Plain(text.text).Replace("\n", "\n  "));
        }
        if (Minimap.instance != null)
            foreach (var pin in Minimap.instance.m_pins) lines.Add($"pin: {pin.m_name} ({pin.m_pos.x:0}, {pin.m_pos.z:0})");
        return string.Join("\n", lines);
    }

    // ---- acting ----

    static string Click(string text)
    {
        text = text.Trim();
        var found = Shown().Select(go => (go, control: (Selectable)go.GetComponent<Button>() ?? go.GetComponent<Toggle>()))
            .Where(x => x.control != null && x.control.enabled)
            .Select(x => (x.go, x.control, label: Plain(LabelOf(x.go)?.text ?? "")))
            .Where(x => x.label.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || x.go.name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
            .OrderBy(x => string.Equals(x.label, text, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .FirstOrDefault();
        if (found.go == null) return "nothing to click: " + text;
        if (!found.control.IsInteractable()) return "not clickable now: " + found.label;
        // The click takes the focus from any field being typed in.
        foreach (var field in Resources.FindObjectsOfTypeAll<TMP_InputField>()) field.DeactivateInputField();
        // The null event data works only with the stub's button, which never reads it; Unity's
        // button reads the pressed pointer button from it.
        if (found.control is Button b) b.OnPointerClick(null);
        else if (found.control is Toggle t) t.isOn = !t.isOn;
        return "clicked: " + (found.label.Length > 0 ? found.label : found.go.name);
    }

    static TMP_InputField FindField(string hint) => Shown().Select(go => go.GetComponent<TMP_InputField>())
        .FirstOrDefault(f => f != null && (Plain((f.placeholder as TMP_Text)?.text).IndexOf(hint, StringComparison.OrdinalIgnoreCase) >= 0
                                          || f.gameObject.name.IndexOf(hint, StringComparison.OrdinalIgnoreCase) >= 0));

    static string Player(string args)
    {
        var words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2 || ZNet.instance == null) return "usage: player FRIEND join|leave (in a world)";
        var friend = SteamHost.Friend(string.Join(" ", words.Take(words.Length - 1)));
        if (friend == null) return "no such friend";
        var list = ZNet.instance.GetPlayerList();
        var id = friend.Id.m_SteamID.ToString();
        if (words[^1] == "leave") return list.RemoveAll(p => p.m_userInfo.m_id.m_userID == id) > 0 ? friend.Name + " left the world" : "not here";
        if (list.Any(p => p.m_userInfo.m_id.m_userID == id)) return "already here";
        var info = Scenes.Join(friend.Name, friend.Id.m_SteamID, "", new Vector3(10 + 25 * list.Count, 0, 20 + 35 * list.Count));
        return $"{friend.Name} joined the world (peer {info.m_characterID.UserID})";
    }

    static string Steam(string args)
    {
        var words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        // The friend's name may have spaces: the longest name that starts the line.
        var friend = SteamHost.Friends.Where(f => args.StartsWith(f.Name + " ", StringComparison.OrdinalIgnoreCase)).OrderByDescending(f => f.Name.Length).FirstOrDefault()
            ?? (words.Count > 0 ? SteamHost.Friend(words[0]) : null);
        if (friend == null) return "no such friend";
        // A line's first word and the rest.
        (string head, string tail) Cut(string line) { int space = line.IndexOf(' '); return space < 0 ? (line, "") : (line.Substring(0, space), line.Substring(space + 1)); }
        var (what, more) = Cut(args.Substring(args.StartsWith(friend.Name + " ", StringComparison.OrdinalIgnoreCase) ? friend.Name.Length : words[0].Length).Trim());
        what = what.ToLowerInvariant();
        more = more.Trim();
        var (key, value) = Cut(more);
        // The lobby we are both in (a party), else theirs, else one they are in.
        var lobby = SteamHost.Lobbies.Values.LastOrDefault(l => l.Members.Contains(friend.Id) && l.Members.Contains(SteamHost.Me.Id))?.Id
            ?? (friend.Lobby.IsValid() ? friend.Lobby : SteamHost.Lobbies.Values.FirstOrDefault(l => l.Members.Contains(friend.Id))?.Id ?? CSteamID.Nil);
        switch (what)
        {
            case "state": SteamHost.SetState(friend, SteamHost.ParseState(more)); break;
            case "game": SteamHost.SetGame(friend, uint.Parse(more), CSteamID.Nil); break;
            case "lobby":
                var pairs = more.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(kv => kv.Split('=', 2)).Select(kv => (kv[0], kv.Length > 1 ? kv[1].Replace('_', ' ') : "")).ToArray();
                var made = SteamHost.OwnLobby(friend, pairs);
                SteamHost.SetGame(friend, SteamManager.APP_ID, made.Id);
                return $"{friend.Name}'s lobby {made.Id}";
            case "presence": SteamHost.SetPresence(friend, key, value); break;
            case "message": SteamHost.Message(friend, more); break;
            case "party":
                var party = SteamHost.OwnLobby(friend, ("sf_party", "1"), ("sf_version", "0.12.1"), ("sf_team", "1"));
                SteamHost.SetPresence(friend, "steamfriends_party", party.Id.ToString());
                return $"{friend.Name}'s party {party.Id}";
            case "invite":
                if (!lobby.IsValid()) return "no lobby: steam FRIEND party first";
                SteamHost.InviteMe(friend, lobby);
                break;
            case "join":
                if (!SteamHost.Me.Lobby.IsValid() || !SteamHost.Enter(friend, SteamHost.Me.Lobby)) return "no lobby of mine to join";
                break;
            case "leave": if (lobby.IsValid()) SteamHost.Leave(friend.Id, lobby); break;
            case "member": SteamHost.SetMemberData(friend, lobby, key, value); break;
            case "data": SteamHost.SetLobbyData(friend.Id, lobby, key, value); break;
            case "say": SteamHost.Say(friend.Id, lobby, System.Text.Encoding.UTF8.GetBytes(more)); break;
            case "request":
                if (more.Length > 0) SteamHost.AskToJoin(friend, more); else SteamHost.AskToJoinLobby(friend, lobby);
                break;
            default: return "unknown event: " + what;
        }
        return $"steam: {friend.Name} {what} {more}".TrimEnd();
    }
}
