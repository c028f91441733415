using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Valheim.SettingsGui;
using Valheim.UI;
namespace SteamFriendsTab;

// The Party page. Built once inside the browser panel, shown while the tab is open.
internal sealed class PartyPanel : MonoBehaviour {
  FejdStartup menu;
  RectTransform panel, content;
  ScrollRect scroll;
  Image background;
  GameObject partyArea, friendsToggle, emotesSection;
  Button create, ready, start, joinHost, leave;
  // The game's own settings toggle, cloned for the party-in-the-world switch.
  Toggle team;
  GameObject teamRow;
  TMP_Text role, members, waiting;
  float nextClock;
  string lastError;
  int seen = -1;
  CanvasGroup group;

  internal void Build(FejdStartup owner, RectTransform root) {
    menu = owner;
    panel = root;
    // Anchored to the left middle, 40 px in; the height is set later by MenuUi.Fit each frame.
    panel.anchorMin = panel.anchorMax = new Vector2(0, 0.5f);
    panel.pivot = new Vector2(0, 0.5f);
    panel.anchoredPosition = new Vector2(40, 0);
    panel.sizeDelta = new Vector2(400, 120);
    background = MenuUi.Skin(menu, panel.gameObject);

    content = MenuUi.Scrolling(panel, out scroll, 14);
    Section("create", () =>
      create = MenuUi.Button(menu, content, Texts.Get(S.PartyCreate), Party.Create, 42));

    partyArea = MenuUi.Box(content, "party").gameObject;
    var area = (RectTransform)partyArea.transform;
    Section("title", () =>
      role = MenuUi.Text(menu, area, "", 24, MenuUi.Orange, TextAlignmentOptions.Center, 34));
    Section("members", () => {
      members = MenuUi.Text(menu, area, "", 19, MenuUi.Beige,
        TextAlignmentOptions.TopLeft, 0);
      waiting = MenuUi.Text(menu, area, "", 17, MenuUi.Beige,
        TextAlignmentOptions.TopLeft, 0);
    });
    Section("ready", () =>
      ready = MenuUi.Button(menu, area, Texts.Get(S.PartyReady),
        () => Party.SetReady(!Party.Ready), 42));
    Section("friends", () =>
      friendsToggle = MenuUi.Button(menu, area, Texts.Get(S.PartyCallFriend),
        FriendPicker.Toggle, 36).gameObject);
    // The switch is the plugin's own setting (Plugin.TeamInWorld), shown the way SettingsGui shows its toggles.
    Section("team", () => BuildTeam(area));
    Section("emotes", () => {
      emotesSection = MenuUi.Grid(area, "emotes", new Vector2(118, 32), 3).gameObject;
      MenuUi.Button(menu, area, Texts.Get(S.PartyEmotes),
        () => emotesSection.SetActive(!emotesSection.activeSelf), 36)
        .transform.SetSiblingIndex(emotesSection.transform.GetSiblingIndex());
      BuildEmotes((RectTransform)emotesSection.transform);
      emotesSection.SetActive(false);
    });
    Section("start", () =>
      start = MenuUi.Button(menu, area, Texts.Get(S.PartyStart), StartGame, 46));
    Section("join", () =>
      joinHost = MenuUi.Button(menu, area, Texts.Get(S.PartyJoinHost), Party.JoinHost, 44));
    Section("leave", () =>
      leave = MenuUi.Button(menu, area, Texts.Get(S.PartyLeave), Party.LeaveOrBack, 36));

    UiLook.Created(panel);
    Refresh();
  }

  void BuildTeam(RectTransform area) {
    // SettingsGui's toggles, taken off the game's own prefab with its own handler left
    // behind (which would flip that other field from this row's clicks).
    var gfx = menu.m_settingsPrefab != null
      ? menu.m_settingsPrefab.GetComponentInChildren<GraphicsSettings>(true) : null;
    var original = gfx != null ? Traverse.Create(gfx).Field("m_vsyncToggle").GetValue<Toggle>() : null;
    if (original == null) return; // the field name moved in a new game version — no row, no crash

    teamRow = new GameObject("team", typeof(RectTransform));
    teamRow.transform.SetParent(area, false);
    teamRow.AddComponent<LayoutElement>().preferredHeight = 34;
    teamRow.AddComponent<Image>().color = new Color(0, 0, 0, 0);

    var copy = UnityEngine.Object.Instantiate(original.gameObject, teamRow.transform, false);
    copy.name = "SteamFriends party in the world";
    FriendsWindow.Strip(copy);
    // SettingsGui's handlers would write its own settings from here and would flip this
    // toggle back. The components go now.
    foreach (var s in copy.GetComponentsInChildren<MonoBehaviour>(true))
      if (s != null && s.GetType().Namespace == "Valheim.SettingsGui")
        UnityEngine.Object.DestroyImmediate(s);
    // The clone's own labels go; the row gets its own words below.
    foreach (var t in copy.GetComponentsInChildren<TMP_Text>(true)) t.gameObject.SetActive(false);
    copy.SetActive(true);
    // The layout leaves the clone alone; its rect is sized by hand below, from what the
    // toggle's own graphics measure.
    var keep = copy.GetComponent<LayoutElement>();
    if (keep != null) keep.ignoreLayout = true;
    team = copy.GetComponent<Toggle>();
    // The clone starts with the prefab's own list of listeners; they are replaced.
    team.onValueChanged = new Toggle.ToggleEvent();
    // The value is set before the listener is added, so loading the saved setting never writes it
    // back.
    team.SetIsOnWithoutNotify(Plugin.TeamInWorld.Value);
    team.onValueChanged.AddListener(v => {
      if (Party.IsHost || Demo.On) Plugin.TeamInWorld.Value = v;
    });
    // The box and the check mark are resized together: the box fills the toggle's rect,
    // the mark keeps its share of it.
    var box = team.targetGraphic != null ? team.targetGraphic.rectTransform : null;
    var mark = team.graphic != null ? team.graphic.rectTransform : null;
    var side = box != null ? Mathf.Max(box.rect.width, box.rect.height) : 0;
    // Example: a 40×40 box with a 24×24 mark gives side 40 and share 0.6; height clamps to 30, so
    // the mark becomes 18×18. With no mark, or no box, share is 0.5.
    var share = mark != null && side > 0 ? Mathf.Clamp(Mathf.Max(mark.rect.width, mark.rect.height) / side, 0.3f, 1f) : 0.5f;
    var height = side > 0 ? Mathf.Clamp(side, 22, 30) : 26;
    var rt = (RectTransform)copy.transform;
    rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 0.5f);
    rt.anchoredPosition = new Vector2(6, 0);
    rt.sizeDelta = new Vector2(height, height);
    // The check keeps a rect from being parented under itself when the toggle's own rect is its
    // graphic.
    if (box != null && box != rt) { box.SetParent(rt, false); box.anchorMin = Vector2.zero;
      box.anchorMax = Vector2.one; box.pivot = new Vector2(0.5f, 0.5f); box.offsetMin = box.offsetMax = Vector2.zero; }
    if (mark != null && mark != box && mark != rt) { mark.SetParent(box != null ? box : rt, false);
      mark.anchorMin = mark.anchorMax = mark.pivot = new Vector2(0.5f, 0.5f);
      mark.anchoredPosition = Vector2.zero; mark.sizeDelta = new Vector2(height * share, height * share); }
    // The whole row is the toggle too: the words beside the box click it as well.
    {
      var words = MenuUi.Text(menu, (RectTransform)teamRow.transform, Texts.Get(S.TeamInWorld),
        19, MenuUi.Beige, TextAlignmentOptions.MidlineLeft, 34);
      var r = words.rectTransform;
      r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
      r.pivot = new Vector2(0.5f, 0.5f);
      r.offsetMin = new Vector2(height + 16, 0); r.offsetMax = Vector2.zero;
      // The words let clicks through to the row's Button below them.
      words.raycastTarget = false;
    }
    var row = teamRow.AddComponent<Button>();
    row.transition = Selectable.Transition.None;
    // Non-hosts can't flip the switch through the words, since their toggle is not interactable.
    row.onClick.AddListener(() => { if (team.interactable) team.isOn = !team.isOn; });
    if (FriendsWindow.TooltipPrefab() != null) {
      var tip = teamRow.AddComponent<UITooltip>();
      tip.m_tooltipPrefab = FriendsWindow.TooltipPrefab();
      tip.m_text = Texts.Get(S.TeamInWorldTip);
    }
  }

  static void Section(string name, Action build) {
    // A part that throws stays null and the rest still build, which is why RefreshParts checks
    // each field for null.
    try { build(); } catch (Exception e) { Plugin.Warn($"party panel: the '{name}' part was not built: {e}"); }
  }

  void Update() {
    var busy = MenuUi.GameBusy(menu);
    // Added on the first frame rather than in Build, which also covers a panel whose Build failed
    // partway.
    if (group == null) group = panel.gameObject.AddComponent<CanvasGroup>();
    // Writes happen only when the group disagrees with the state: busy while still blocking
    // clicks, or free while not blocking. A fresh CanvasGroup blocks clicks, so an idle menu
    // leaves it as it is.
    if (busy == group.blocksRaycasts) {
      group.alpha = busy ? 0 : 1;
      group.blocksRaycasts = !busy;
      group.interactable = !busy;
    }
    if (busy) return;
    // Escape leaves the page solo, the way its own Back button does, unless a popup,
    // a dialog or text input has it.
    if (Party.Solo && ZInput.GetKeyDown(KeyCode.Escape, true) && !MenuUi.Typing
        && !UnifiedPopup.IsVisible() && (menu.m_removeCharacterDialog == null || !menu.m_removeCharacterDialog.activeInHierarchy)
        && (menu.m_manageSavesMenu == null || !menu.m_manageSavesMenu.IsVisible())) {
      Party.LeaveOrBack();
      return;
    }
    // While the host's world is loading, refresh once a second so the wait reaches the
    // screen on its own.
    if (Party.HostLoad.Active && Time.unscaledTime >= nextClock) {
      nextClock = Time.unscaledTime + 1f;
      // -1 is the value the field starts with, so the revision check below refreshes this frame.
      seen = -1;
    }
    if (Party.Revision != seen) Refresh();
    MenuUi.Fit(panel, content, scroll, 1f, 80f);
  }

  void Refresh() {
    seen = Party.Revision; // one bad piece must not loop the whole panel back at this every frame
    try { RefreshParts(); } catch (Exception e) {
      // The same failure repeating every revision is logged once; only a new message is logged
      // again.
      if (e.Message != lastError) { lastError = e.Message; Plugin.Warn("party panel: " + e); }
    }
  }

  void RefreshParts() {
    var inParty = Party.InParty;
    var host = Party.IsHost;

    if (create != null) {
      create.gameObject.SetActive(!inParty);
      // While the table cannot be announced there is no lobby to send a ticket to.
      create.interactable = !Party.Busy && Friends.Ready;
    }
    background.enabled = inParty;
    partyArea.SetActive(inParty);
    if (!inParty) return;

    if (role != null) role.text = host ? Texts.Get(S.RoleHost)
      : string.Format(Texts.Get(S.RoleMember), MenuUi.Plain(Party.HostName));
    if (members != null) members.text = string.Join("\n", Party.Members.Select(m =>
      (m.Host ? "<color=#ffbf3f>" + MenuUi.Plain(m.Name) + " (" + Texts.Get(S.PartyHost) + ")</color>" : MenuUi.Plain(m.Name))
      + (!m.Host && m.Ready ? "  <color=#8fd14f>" + Texts.Get(S.PartyReady) + "</color>" : "")));

    // Example: host A, B not ready, C ready gives "waiting for B". With everyone ready and more
    // than one member it shows all ready; a host alone sees nothing.
    var missing = NotReady();
    var wait = missing.Count > 0
      ? "<color=#ffbf3f>" + string.Format(Texts.Get(S.PartyWaitingFor), string.Join(", ", missing.Select(MenuUi.Plain))) + "</color>"
      : (Party.Members.Count > 1 ? "<color=#8fd14f>" + Texts.Get(S.PartyAllReady) + "</color>" : "");

    // The host is still getting the world ready — said where it is, so the member
    // does not read the quiet as broken.
    if (!host && Party.HostLoad.Active && string.IsNullOrEmpty(Party.Connect))
      wait += (wait.Length > 0 ? "\n" : "") + "<color=#ffbf3f>" +
        string.Format(Texts.Get(S.PartyHostStarting), WorldLoad.Describe(Party.HostLoad)) + "</color>";

    // A member has to pick a character and say so before the host starts.
    if (!host && !Party.Ready)
      wait += (wait.Length > 0 ? "\n" : "") + "<color=#d8c8a8>" +
        Texts.Get(S.PartyChooseAndReady) + "</color>";
    if (waiting != null) { waiting.text = wait; waiting.gameObject.SetActive(wait.Length > 0); }

    if (ready != null) {
      ready.gameObject.SetActive(!host);
      MenuUi.Label(ready).color = Party.Ready ? MenuUi.Green : MenuUi.Beige;
    }
    if (friendsToggle != null) friendsToggle.SetActive(host);
    if (teamRow != null) teamRow.SetActive(Party.Real || Party.Solo || Demo.On);
    if (team != null) {
      // In a party everyone sees the host's choice; outside one it is the player's own setting.
      team.SetIsOnWithoutNotify(Party.Real ? Party.Team : Plugin.TeamInWorld.Value);
      // Only the host may change it.
      team.interactable = host || Demo.On;
    }
    if (start != null) start.gameObject.SetActive(host);
    if (joinHost != null) {
      joinHost.gameObject.SetActive(!host);
      var can = !string.IsNullOrEmpty(Party.Connect);
      // Kept off while a join is under way, so it cannot be started twice.
      joinHost.interactable = can && !Party.Joining;
      MenuUi.Label(joinHost).text =
        can ? Texts.Get(S.PartyJoinHost) : Texts.Get(S.PartyWaiting);
    }
    if (leave != null)
      MenuUi.Label(leave).text =
        Party.Real || Demo.On ? Texts.Get(S.PartyLeave) : BackLabel();
  }

  // The game's own emote list, with Valheim's icons and localised names where it has them.
  void BuildEmotes(RectTransform box) {
    var mappings = Resources.FindObjectsOfTypeAll<EmoteMappings>().FirstOrDefault();
    foreach (Emotes emote in Enum.GetValues(typeof(Emotes))) {
      if (emote == Emotes.None) continue;
      var name = emote.ToString();
      Sprite icon = null;
      try {
        var map = mappings != null ? mappings.GetMapping(emote) : default;
        icon = map.Sprite;
        if (!string.IsNullOrEmpty(map.LocaString)) {
          var said = Localization.instance.Localize("$" + map.LocaString);
          // A result starting with "[" is taken as an untranslated key, and the enum name stays.
          if (!string.IsNullOrEmpty(said) && !said.StartsWith("[")) name = said;
        }
      } catch { name = emote.ToString(); }

      // The command comes from the enum name, not the shown name, so it is the same in every
      // language.
      var cmd = emote.ToString().ToLowerInvariant();
      var button = MenuUi.Button(menu, box, name, () => Party.SetEmote(cmd), 32);
      var label = MenuUi.Label(button);
      // Room for the icon; shrink only when the name still will not fit the button.
      if (label != null) {
        // Names show literally, without their angle brackets read as tags.
        label.richText = false;
        label.enableAutoSizing = true; label.fontSizeMin = 9; label.fontSizeMax = 16;
        label.overflowMode = TextOverflowModes.Overflow; label.textWrappingMode = TextWrappingModes.NoWrap;
        label.alignment = icon != null ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.Center;
        var rt = label.rectTransform;
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(.5f, .5f);
        // The icon sits at x 5 and is 22 wide, ending at 27; the text starts at 30.
        rt.offsetMin = new Vector2(icon != null ? 30 : 4, 1); rt.offsetMax = new Vector2(-4, -1);
      }
      if (icon == null) continue;
      var spriteGo = new GameObject("icon", typeof(RectTransform));
      spriteGo.transform.SetParent(button.transform, false);
      var image = spriteGo.AddComponent<Image>();
      image.sprite = icon; image.preserveAspect = true; image.raycastTarget = false;
      // Beside the words in a free slot — the box, the words and their size stay Valheim's own.
      spriteGo.AddComponent<LayoutElement>().ignoreLayout = true;
      var spriteRt = (RectTransform)spriteGo.transform;
      spriteRt.anchorMin = spriteRt.anchorMax = spriteRt.pivot = new Vector2(0f, 0.5f);
      spriteRt.anchoredPosition = new Vector2(5, 0); spriteRt.sizeDelta = new Vector2(22, 22);
    }
  }

  static List<string> NotReady() =>
    Party.Members.Where(m => !m.Host && !m.Ready).Select(m => m.Name).ToList();

  // Back's own words, taken from the game's back button.
  string backLabel;
  /// <summary>
  /// Looked up once and kept for the rest of the panel's life.
  /// </summary>
  string BackLabel() => backLabel ?? (backLabel = CharacterMenu.GameButtonLabel(menu, "OnSelelectCharacterBack")
    ?? Localization.instance.Localize("$menu_back"));

  void StartGame() {
    var missing = NotReady();
    // Without a popup available the host starts at once without being asked.
    if (missing.Count > 0 && UnifiedPopup.IsAvailable())
      UnifiedPopup.Push(new YesNoPopup(Texts.Get(S.PartyTitle),
        string.Format(Texts.Get(S.PartyStartAnyway), string.Join(", ", missing.Select(MenuUi.Plain))),
        () => { UnifiedPopup.Pop(); Party.HostChooseWorld(); }, UnifiedPopup.Pop, false, false));
    else
      Party.HostChooseWorld();
  }
}

// A window for the party page: what is said in the party, and a line to say something.
internal sealed class PartyChatWindow : MonoBehaviour {
  FejdStartup menu;
  RectTransform frame;
  TMP_Text lines;
  TMP_InputField input;
  int seen = -1;

  internal void Build(FejdStartup owner, RectTransform root) {
    menu = owner;
    root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one;
    root.offsetMin = root.offsetMax = Vector2.zero; // fills the browser under the tab bar

    var go = new GameObject("window", typeof(RectTransform));
    go.transform.SetParent(root, false);
    frame = (RectTransform)go.transform;
    frame.anchorMin = frame.anchorMax = new Vector2(1, 0);
    frame.pivot = new Vector2(1, 0);
    frame.anchoredPosition = new Vector2(-40, 40);
    frame.sizeDelta = new Vector2(420, 230);
    MenuUi.Skin(menu, frame.gameObject);
    var stack = frame.gameObject.AddComponent<VerticalLayoutGroup>();
    stack.padding = new RectOffset(12, 12, 10, 10); stack.spacing = 6;
    stack.childControlWidth = stack.childControlHeight = true;
    stack.childForceExpandWidth = true; stack.childForceExpandHeight = false;

    lines = MenuUi.Text(menu, frame, "", 17, MenuUi.Beige, TextAlignmentOptions.BottomLeft, 0);
    lines.textWrappingMode = TextWrappingModes.Normal;
    lines.overflowMode = TextOverflowModes.Truncate;
    lines.GetComponent<LayoutElement>().flexibleHeight = 1;

    var row = MenuUi.Row(frame, 38);
    row.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = false;
    input = MenuUi.Input(menu, row, Texts.Get(S.PartyChat), 200, 38);
    if (input != null) {
      input.GetComponent<LayoutElement>().flexibleWidth = 1;
      input.onSubmit.AddListener(_ => SendNow());
    }
    MenuUi.Button(menu, row, Texts.Get(S.Send), SendNow, 38)
      .GetComponent<LayoutElement>().preferredWidth = 110;

    UiLook.Created(frame);
    go.SetActive(false);
  }

  void SendNow() {
    if (input == null) return;
    Party.Say(input.text);
    // Focus goes back to the line so the player can keep typing.
    input.text = "";
    input.ActivateInputField();
  }

  void Update() {
    var show = Party.InParty && !MenuUi.GameBusy(menu);
    // A change of visibility forces a redraw, so text missed while hidden appears when the window
    // comes back.
    if (frame.gameObject.activeSelf != show) { frame.gameObject.SetActive(show); seen = -1; }
    if (Party.Revision == seen) return;
    seen = Party.Revision;
    // The revision is recorded even while hidden; showing again resets it above.
    if (!show || lines == null) return;

    // Only the last 8 lines show: with 20 lines it skips 12, and with 3 it skips none.
    lines.text = string.Join("\n", Party.Chat.Skip(Math.Max(0, Party.Chat.Count - 8))
      .Select(c => "<color=#ffbf3f>" + MenuUi.Plain(c.From) + ":</color> " + MenuUi.Plain(c.Text)));
  }
}
