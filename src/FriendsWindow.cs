/*
 * Adds a Steam friends page to the game's session player list by cloning parts of the game's own
 * UI, and swaps between the two pages with a pair of tabs. Build runs once per window. It reads
 * the list's private fields by reflection and adds strips for the tabs, the search and the ticks,
 * either as layout-group children or as boxes cut from the top of the list. It also clones the
 * scroll view and prepares an inactive card template whose parts are remembered as child paths.
 * The first time the friends tab is selected, the Load coroutine starts and makes one row per
 * friend from that template. After that, Update refreshes statuses and buttons once a second and
 * refills, sorts and filters rows when the friends revision changes, while a chat pane built on
 * first use covers the list while it is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using BepInEx.Configuration;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valheim;
using Valheim.SettingsGui;
using Valheim.UI;
using GUIFramework;

namespace SteamFriendsTab
{
  /// <summary>
  /// The second page of the session player list.  It is built from the game's own window: the list's
  /// scroll view, its scrollbar and its own player card are cloned.  The tab buttons come from the
  /// settings screen, the ticks from its vsync toggle, and the search and chat fields from the game's
  /// text input.
  /// </summary>
  internal sealed class FriendsWindow : MonoBehaviour
  {
    /// <summary>
    /// Heights and spacing in the parent's local units; Gap separates strips, tabs, ticks and the
    /// quick-action buttons alike.
    /// </summary>
    const float TabHeight = 46f;
    const float SearchHeight = 42f;
    const float ShareHeight = 36f;
    const float Gap = 8f;

    /// <summary>
    /// The objects Select switches on and off for each page; the chat pane joins friendsPage when
    /// it is built, but Select keeps it off unless a chat is open.
    /// </summary>
    readonly List<GameObject> playersPage = [];
    readonly List<GameObject> friendsPage = [];
    /// <summary>
    /// Index 0 is the players tab and index 1 the friends tab, matching the index Select and
    /// Plugin.LastTab use.
    /// </summary>
    readonly Button[] tabs = new Button[2];

    /// <summary>
    /// friendsScroll is the cloned scroll view; friendsBar is set only when the original scrollbar
    /// sits outside the scroll view and had to be cloned separately.
    /// </summary>
    ScrollRect friendsScroll;
    RectTransform friendsBar;

    TMP_InputField search;
    Button overlay;
    TMP_Text empty;

    /// <summary>One card in the game's own card style, copied once from a card the game made.</summary>
    GameObject rowTemplate;
    /// <summary>
    /// Paths of the template's parts relative to its root, used by Find to reach the same parts in
    /// every clone; a path is null when the part was missing and empty when it is the root itself.
    /// </summary>
    string avatarPath, namePath, statusPath, cardPath, invitePath, joinPath, writePath, actionsPath;

    /// <summary>
    /// Fallback picture taken from the game's card, used when a friend has no avatar.
    /// </summary>
    Sprite noAvatar;
    /// <summary>
    /// Rows keyed by Steam ID; Load only makes a row for an ID not yet present, so each ID has at
    /// most one row.
    /// </summary>
    readonly Dictionary<ulong, Row> rows = [];
    List<Friend> friends = [];
    /// <summary>
    /// loading is true while the Load coroutine runs; loaded gates Update, and Update clears it on
    /// an exception, so the next selection of the friends tab runs Load again and adds rows only
    /// for new IDs.
    /// </summary>
    bool loading;
    bool loaded;
    /// <summary>
    /// The revisions last applied; Update compares them with the current ones to tell when rows or
    /// the chat need refilling.
    /// </summary>
    int seenRevision = -1;
    int seenChat = -1;
    /// <summary>
    /// Unscaled-time thresholds that limit friend changes to one pass per half second and button
    /// refreshes to one per second.
    /// </summary>
    float nextApply;
    float nextButtons;

    /// <summary>
    /// Shared by all windows and built once, so every tooltip uses the same object that survives
    /// scene loads.
    /// </summary>
    static GameObject tooltipPrefab;
    static readonly Color Orange = new Color(1f, 0.63f, 0.24f);

    /// <summary>
    /// The quick actions always fit inside the card; the name gives up its space first and gets back
    /// what it does not use.
    /// </summary>
    const float ButtonMax = 150f;
    /// <summary>
    /// With ActionsRight the buttons keep a 16-unit inset from the card's right edge, and each
    /// button's width is clamped between ButtonMin and ButtonMax by FitRow.
    /// </summary>
    const float ButtonMin = 84f;
    const float NameMin = 150f;
    const float ActionsRight = 16f;

    GameObject chatPane;
    TMP_Text chatTitle;
    TMP_Text chatLines;
    TMP_InputField chatInput;
    Friend chatWith;

    /// <summary>
    /// The parts of one cloned card, found through the template paths; any of them may be null when
    /// the template lacked that part.
    /// </summary>
    sealed class Row
    {
      internal Friend F;
      internal GameObject Go;
      internal Image Avatar;
      internal TMP_Text Name, Status, InviteLabel;
      internal Button Invite, Join, Write;
      internal RectTransform Actions;
      internal UITooltip Tip, JoinTip;
      internal TMP_Text JoinLabel, WriteLabel;
      internal CanvasGroup Group;
      /// <summary>
      /// Unscaled time until which the invite label reads "not sent" after a failed invite.
      /// </summary>
      internal float FailedUntil;
      /// <summary>
      /// Starts below any real margin (margins are at least 0), so the first FitRow that gets a
      /// width always writes the margin.
      /// </summary>
      internal float TextMargin = -1f;
    }

    /// <summary>
    /// Builds the tab on a player list's window.
    /// </summary>
    internal void Build(SessionPlayerList list)
    {
      // Traverse reads the list's private fields by name; if any of the three is missing, the
      // window is left without a friends tab.
      var window = Traverse.Create(list);
      var scroll = window.Field("_scrollRect").GetValue<ScrollRect>();
      var back = window.Field("_backButton").GetValue<Button>();
      var own = window.Field("_ownPlayer").GetValue<SessionPlayerListEntry>();
      if (scroll == null || back == null || own == null)
      {
        Plugin.Warn("player list: the window is not as expected (the game changed?): no friends tab");
        return;
      }

      // The full layout tree is logged only when debug logging is on.
      if (Plugin.DebugLog.Value) Plugin.Log("player list layout:\n" + Dump(list.transform, ""));
      var parent = (RectTransform)scroll.transform.parent;
      var listRect = (RectTransform)scroll.transform;
      // Only a scrollbar outside the scroll view is handled on its own; one inside it moves and is
      // cloned with the scroll view.
      var scrollbar = scroll.verticalScrollbar != null
                      && !scroll.verticalScrollbar.transform.IsChildOf(scroll.transform)
          ? (RectTransform)scroll.verticalScrollbar.transform : null;
      var group = parent.GetComponent<LayoutGroup>();
      var listElement = scroll.GetComponent<LayoutElement>();
      // layout is true when the parent has an enabled layout group that the list takes part in;
      // then new strips are inserted as siblings for the group to stack, otherwise they are placed
      // by hand and the list's top is cut down to make room.
      var layout = group != null && group.enabled && (listElement == null || !listElement.ignoreLayout);

      // The extra strips go inside the layout group as layout children, or over the window as
      // rectangles in its local coordinates.
      var before = LocalRect(listRect, parent);
      // Centred half the tab height below the list's old top edge, so the strip's top meets it.
      var tabsRow = layout ? LayoutRow(parent, "SteamFriends tabs", TabHeight, scroll.transform.GetSiblingIndex())
          : Box("SteamFriends tabs", parent, new Vector2(before.center.x, before.yMax - TabHeight / 2f),
                new Vector2(before.width, TabHeight));
      // In manual mode the list and its scrollbar lose the tab height plus a gap from their top,
      // e.g. 46 + 8 = 54 units, so the strip and the list do not overlap.
      if (!layout)
      {
        ShrinkTop(listRect, TabHeight + Gap);
        if (scrollbar != null) ShrinkTop(scrollbar, TabHeight + Gap);
      }

      // The players page is the game's own list and its outside scrollbar; the tab strip stays
      // visible on both pages.
      playersPage.Add(scroll.gameObject);
      if (scrollbar != null)
        playersPage.Add(scrollbar.gameObject);

      // The friends list is a copy of the game's scroll view with its rows removed.
      friendsScroll = Instantiate(scroll.gameObject, parent, false).GetComponent<ScrollRect>();
      friendsScroll.gameObject.name = "SteamFriends list";
      // The clone sits just after the original, so in layout mode it takes the same slot while the
      // original is hidden, since the group skips inactive children.
      friendsScroll.transform.SetSiblingIndex(scroll.transform.GetSiblingIndex() + 1);
      var content = friendsScroll.content;
      // Destroying from the last child down keeps the remaining indices valid while childCount
      // shrinks immediately.
      for (int i = content.childCount - 1; i >= 0; i--)
        DestroyImmediate(content.GetChild(i).gameObject);

      friendsPage.Add(friendsScroll.gameObject);
      if (scrollbar != null)
      {
        // The original bar was already shortened for the tabs before this copy was made, so the
        // copy only needs the further search-strip cut below.
        var barCopy = Instantiate(scrollbar.gameObject, scrollbar.transform.parent, false);
        barCopy.name = "SteamFriends scrollbar";
        friendsScroll.verticalScrollbar = barCopy.GetComponent<Scrollbar>();
        friendsPage.Add(barCopy);
        friendsBar = (RectTransform)barCopy.transform;
        // The same cut the friends list gets on the next lines, which keeps the bar's top level
        // with the list.
        if (!layout) ShrinkTop(friendsBar, SearchHeight + Gap);
      }

      var friendsRect = (RectTransform)friendsScroll.transform;
      // Measured on the clone, which already carries the tab cut, so the search strip starts right
      // below the tabs.
      var areaRect = LocalRect(friendsRect, parent);
      // Inserting at the list's sibling index pushes the list one place down, so the search row
      // comes before it in the group.
      var searchRow = layout ? LayoutRow(parent, "SteamFriends search", SearchHeight,
                                         friendsScroll.transform.GetSiblingIndex())
          : Box("SteamFriends search", parent, new Vector2(areaRect.center.x, areaRect.yMax - SearchHeight / 2f),
                new Vector2(areaRect.width, SearchHeight));
      if (!layout) ShrinkTop(friendsRect, SearchHeight + Gap);
      friendsPage.Add(searchRow.gameObject);
      Plugin.Debug($"friends tab: built into {(layout ? "the window's layout group" : "strips over the list")}, " +
                   $"list {areaRect}");
      // The search field is built before the ticks, so the ticks strip can be measured below it.
      BuildSearch(searchRow, back);

      // The two setting ticks, copied from the game's own toggle, in a strip below the search.
      Toggle templateTick = SettingsToggle();
      if (templateTick != null)
      {
        // Measured again after the search cut, so the ticks strip starts directly below the search
        // strip.
        var listRectTick = LocalRect(friendsRect, parent);

        // Inserted at the list's current index, which is after the search row, so the order in the
        // group is search, ticks, list.
        var shareRow = layout ? LayoutRow(parent, "SteamFriends share", ShareHeight,
                                          friendsScroll.transform.GetSiblingIndex())
            : Box("SteamFriends share", parent, new Vector2(listRectTick.center.x,
                   listRectTick.yMax - ShareHeight / 2f),
                  new Vector2(listRectTick.width, ShareHeight));
        if (!layout)
        {
          ShrinkTop(friendsRect, ShareHeight + Gap);
          if (friendsBar != null)
            ShrinkTop(friendsBar, ShareHeight + Gap);
        }
        friendsPage.Add(shareRow.gameObject);

        // The two ticks share the strip, one on its left half and one on its right half.
        BuildTick(shareRow, templateTick, S.ShareWorld, Plugin.ShareWorld, 0f, 0.5f);
        BuildTick(shareRow, templateTick, S.NotifyFriends, Plugin.NotifyFriends, 0.5f, 1f);
      }

      // The tab buttons: the settings screen's tab, or the back button when there is none.
      Button template = TabTemplate();
      if (template == null) template = back;
      tabs[0] = Tab(tabsRow, template, Texts.Get(S.Players), 0);
      tabs[1] = Tab(tabsRow, template, Texts.Get(S.SteamFriends), 1);
      // Called after both labels are set, because the tab widths come from the labels' preferred
      // sizes.
      PlaceTabs();

      BuildRowTemplate(own, back);

      // The window's header text is used as the font style for the empty message.
      var title = window.Field("_headerText").GetValue<TextMeshProUGUI>();
      Texts.Relabel(title);
      // The empty message lives inside the scroll content, so it scrolls with the rows, and Sort
      // moves it after them.
      empty = Text(content, "SteamFriends empty", title, 22f);
      empty.gameObject.AddComponent<LayoutElement>().preferredHeight = 60f;
      empty.gameObject.SetActive(false);
      // Restores the last tab without writing the setting back; the clamp keeps an out-of-range
      // stored value on one of the two tabs.
      Select(Mathf.Clamp(Plugin.LastTab.Value, 0, 1), remember: false);

      UiLook.Created((RectTransform)list.transform);
    }

    /// <summary>
    /// Looks for the first tab button of the settings screen, including inactive children, and
    /// otherwise the inventory's craft tab; the result can be null.
    /// </summary>
    static Button TabTemplate()
    {
      if (Menu.instance && Menu.instance.m_settingsPrefab)
      {
        var handler = Menu.instance.m_settingsPrefab.GetComponentInChildren<TabHandler>(true);
        var button = handler != null ? handler.m_tabs.Select(t => t.m_button).FirstOrDefault(b => b != null) : null;
        if (button != null) return button;
      }

      return InventoryGui.instance ? InventoryGui.instance.m_tabCraft : null;
    }

    /// <summary>
    /// The clone gets a fresh click event, so clicking it only selects this page, and every text
    /// under it gets the label without wrapping.
    /// </summary>
    Button Tab(RectTransform strip, Button template, string label, int index)
    {
      var go = Instantiate(template.gameObject, strip, false);
      go.name = "SteamFriends tab " + index;
      Strip(go);
      go.SetActive(true);

      var button = go.GetComponent<Button>();
      button.onClick = new Button.ButtonClickedEvent();
      button.onClick.AddListener(() => Select(index, remember: true));
      foreach (var text in go.GetComponentsInChildren<TMP_Text>(true))
      {
        text.text = label;
        text.textWrappingMode = TextWrappingModes.NoWrap;
      }
      // The tabs are laid out by hand in PlaceTabs below.
      var layout = go.GetComponent<LayoutElement>();
      if (layout != null) layout.ignoreLayout = true;
      return button;
    }

    /// <summary>
    /// Each tab is as wide as its own label wants, kept together in the middle of the strip.
    /// </summary>
    void PlaceTabs()
    {
      // Each tab is at least 190 wide, and otherwise its label width plus 56; a missing label
      // counts as 150 wide.
      var widths = tabs.Select(b =>
      {
        var text = b.GetComponentInChildren<TMP_Text>(true);
        return Mathf.Max(190f, (text != null ? text.GetPreferredValues().x : 150f) + 56f);
      }).ToArray();

      // Starts half the total width left of the strip's centre, with one Gap for the two tabs. For
      // example, labels 120 and 160 give widths 190 and 216, x starts at -207, the centres are
      // -112 and 99, and the right edge lands at 207.
      var x = -(widths.Sum() + Gap) / 2f;
      for (int i = 0; i < tabs.Length; i++)
      {
        var r = (RectTransform)tabs[i].transform;
        r.pivot = r.anchorMax = r.anchorMin = new Vector2(0.5f, 0.5f);
        r.sizeDelta = new Vector2(widths[i], TabHeight);
        r.anchoredPosition = new Vector2(x + widths[i] / 2f, 0f);
        x += widths[i] + Gap;
      }
    }

    /// <summary>
    /// Selecting a tab makes that tab non-interactive, shows its "Selected" child when there is
    /// one, and shows that page's objects.
    /// </summary>
    void Select(int index, bool remember)
    {
      for (int i = 0; i < tabs.Length; i++)
      {
        tabs[i].interactable = i != index;
        var mark = tabs[i].transform.Find("Selected");
        if (mark != null) mark.gameObject.SetActive(i == index);
      }

      foreach (var go in playersPage) go.SetActive(index == 0);
      foreach (var go in friendsPage)
        go.SetActive(index == 1 && go != chatPane);

      if (index == 1 && chatWith != null) ShowChat(true);
      if (remember) Plugin.LastTab.Value = index;
      // The friends are loaded only on the first visit to the friends tab, or again after Update
      // gave up on an exception.
      if (index == 1 && !loaded && !loading)
        StartCoroutine(Load());
    }

    void BuildSearch(RectTransform row, Button back)
    {
      float overlayWidth = 0f;
      // The overlay button is added only when the Steam overlay is available; it is pinned to the
      // row's right edge at full height and 300 wide.
      if (Invites.OverlayAvailable)
      {
        overlay = CloneButton(back, row, "SteamFriends overlay", Texts.Get(S.InviteWindow));
        overlay.onClick.AddListener(Invites.OpenOverlay);
        var r = (RectTransform)overlay.transform;
        r.anchorMin = new Vector2(1f, 0f);
        r.anchorMax = new Vector2(1f, 1f);
        r.pivot = new Vector2(1f, 0.5f);
        r.anchoredPosition = Vector2.zero;
        r.sizeDelta = new Vector2(overlayWidth = 300f, 0f);
      }

      var source = TextInput.instance ? TextInput.instance.m_inputField : null;
      // Without the game's text input there is no search field; search stays null and Filter then
      // treats the query as empty.
      if (source == null) return;

      var field = Instantiate(source.gameObject, row, false);
      field.name = "SteamFriends search field";
      field.SetActive(true);
      Strip(field);
      search = field.GetComponent<TMP_InputField>();
      // Gives the cloned field new, empty events, so none of the listeners copied from the game's
      // own field fire when this one is used.
      Detach(search);
      MenuUi.Fields.Add(search);
      search.text = "";
      search.characterLimit = 40;
      search.lineType = TMP_InputField.LineType.SingleLine;

      if (search.placeholder is TMP_Text placeholder)
      {
        placeholder.text = Texts.Get(S.Search);
        placeholder.gameObject.SetActive(true);
      }

      // Every keystroke refilters the rows already made.
      search.onValueChanged.AddListener(_ => Filter());
      var fieldRect = (RectTransform)field.transform;
      fieldRect.anchorMin = Vector2.zero;
      fieldRect.anchorMax = Vector2.one;
      fieldRect.pivot = new Vector2(0f, 0.5f);
      // Left of the overlay button when there is one.
      fieldRect.offsetMin = Vector2.zero;
      // The field stretches over the row, and its right edge is pulled in by the overlay width
      // plus a gap, e.g. -308 with the overlay and 0 without it.
      fieldRect.offsetMax = new Vector2(overlayWidth > 0f ? -(overlayWidth + Gap) : 0f, 0f);
    }

    /// <summary>
    /// Returns the graphics settings' vsync toggle from the settings prefab, or null if the menu,
    /// the prefab or the screen is missing.
    /// </summary>
    static Toggle SettingsToggle()
    {
      if (Menu.instance == null || Menu.instance.m_settingsPrefab == null) return null;
      var screen = Menu.instance.m_settingsPrefab.GetComponentInChildren<GraphicsSettings>(true);
      return screen != null ? Traverse.Create(screen).Field("m_vsyncToggle").GetValue<Toggle>() : null;
    }

    /// <summary>
    /// One checkbox with its text, copied from the game's own toggle without the settings scripts on it.
    /// Box and text share the strip and the label never grows past it.
    /// </summary>
    void BuildTick(RectTransform row, Toggle template, S text, ConfigEntry<bool> setting, float from, float to)
    {
      var copy = Instantiate(template.gameObject, row, false);
      copy.name = "SteamFriends tick " + text;
      Strip(copy);
      // Scripts from the settings GUI namespace are destroyed, so the copy no longer behaves as
      // the settings screen's own control.
      foreach (var script in copy.GetComponentsInChildren<MonoBehaviour>(true))
        if (script != null && script.GetType().Namespace == "Valheim.SettingsGui") DestroyImmediate(script);

      copy.SetActive(true);
      var toggle = copy.GetComponent<Toggle>();

      toggle.onValueChanged = new Toggle.ToggleEvent();
      // The config value is applied without raising the event, so building the tick does not write
      // the setting; every later change writes it.
      toggle.SetIsOnWithoutNotify(setting.Value);
      toggle.onValueChanged.AddListener(v => setting.Value = v);

      // The label is the child named "Label" if there is one, and otherwise the first text under
      // the toggle.
      var label = copy.transform.Find("Label")?.GetComponent<TMP_Text>() ?? copy.GetComponentInChildren<TMP_Text>(true);
      if (label != null)
      {
        label.text = Texts.Get(text);
        label.textWrappingMode = TextWrappingModes.NoWrap;
        label.enableAutoSizing = true;
        label.fontSizeMin = 10f;
        // Auto-sizing shrinks the label down to 10 before ellipsis cuts it, and never grows it
        // beyond the larger of 14 and its original size.
        label.fontSizeMax = Mathf.Max(14f, label.fontSize);
        label.overflowMode = TextOverflowModes.Ellipsis;
      }

      // The box sits at the right end of the strip and the text takes the rest.
      var target = toggle.targetGraphic != null ? toggle.targetGraphic.rectTransform : null;
      // The box and text are rearranged only when both are direct children of the toggle, since
      // otherwise their rectangles are not relative to the strip cell.
      if (target != null && target.parent == copy.transform && label != null && label.transform.parent == copy.transform)
      {
        // The box is square, at least 24, and as large as its larger original side.
        var side = Mathf.Max(new[] { target.rect.width, target.rect.height, 24f });

        target.pivot = target.anchorMax = target.anchorMin = new Vector2(1f, 0.5f);
        target.anchoredPosition = Vector2.zero;
        target.sizeDelta = new Vector2(side, side);

        var textRect = label.rectTransform;
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.pivot = new Vector2(0.5f, 0.5f);
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = new Vector2(-(side + Gap), 0f);
        // The text is right-aligned, so it ends next to the box and leaves the gap on the box's
        // left.
        label.alignment = TextAlignmentOptions.MidlineRight;
      }

      var layout = copy.GetComponent<LayoutElement>();
      if (layout != null) layout.ignoreLayout = true;

      var r = (RectTransform)copy.transform;
      r.anchorMin = new Vector2(from, 0f);
      r.anchorMax = new Vector2(to, 1f);
      r.pivot = new Vector2(0.5f, 0.5f);
      // Each half gives up Gap/2 on the side facing the middle: the left tick's right edge moves
      // in 4 and the right tick's left edge moves in 4, leaving 8 between them.
      r.offsetMin = new Vector2(from > 0f ? Gap / 2f : 0f, 0f);
      r.offsetMax = new Vector2(to < 1f ? -Gap / 2f : 0f, 0f);
    }

    /// <summary>
    /// The card template of the friends page, copied once from the player's own card: its report,
    /// mute, block and kick parts are hidden and a strip of join, invite and write buttons is added.
    /// </summary>
    void BuildRowTemplate(SessionPlayerListEntry own, Button back)
    {
      // Kept inactive so the template's scripts do not run.
      var store = new GameObject("SteamFriends templates", typeof(RectTransform));
      store.transform.SetParent(transform, false);
      store.SetActive(false);

      // The copy sits under an inactive parent, so it stays inactive in the hierarchy until
      // MakeRow clones it into the list.
      var go = Instantiate(own.gameObject, store.transform, false);
      go.name = "SteamFriends friend";
      var entry = go.GetComponent<SessionPlayerListEntry>();
      var t = Traverse.Create(entry);

      // All private fields are read before the entry script is destroyed below, since Traverse
      // needs that script.
      var avatar = t.Field("_gamerpic").GetValue<Image>();
      var gamertag = t.Field("_gamertagText").GetValue<TMP_Text>();
      var character = t.Field("_characterNameText").GetValue<TMP_Text>();
      var platform = t.Field("_platformUserIdText").GetValue<TMP_Text>();
      var card = t.Field("_button").GetValue<Button>();
      noAvatar = t.Field("otherPlatformPlayerPic").GetValue<Sprite>();
      var selection = t.Field("_selection").GetValue<Image>();
      if (selection != null) selection.enabled = false;

      // Each named field may hold a component or a game object; both are hidden, except when it is
      // the card root itself, since hiding the root would hide the whole card.
      foreach (var name in new[]
               {
                 "_hostIcon", "_outline", "_viewPlayerCard", "_focusPoint", "_reportButton", "_reportButtonImage",
                 "_muteButton", "_muteButtonImage", "_blockButton", "_blockButtonImage", "_kickButton", "_kickButtonImage",
                 "m_platformIdentifier"
               })
      {
        var leftover = t.Field(name).GetValue();
        var part = leftover is Component component ? component.gameObject : leftover as GameObject;
        if (part != null && part != go) part.SetActive(false);
      }

      if (platform != null) platform.gameObject.SetActive(false);

      // Without its script the copy is no longer driven as a player entry; its visuals stay.
      DestroyImmediate(entry);

      Strip(go);

      if (card != null) card.onClick = new Button.ButtonClickedEvent();
      // Friend names are shown literally, while the second line takes the rich-text status strings
      // Status builds.
      if (gamertag != null) gamertag.richText = false;
      if (character != null) character.richText = true;

      foreach (var name in new[] { gamertag, character })
      {
        if (name == null) continue;
        name.textWrappingMode = TextWrappingModes.NoWrap;
        name.overflowMode = TextOverflowModes.Ellipsis;
      }

      // The quick actions: a strip at the card's right, out of the card's own layout.
      var actions = new GameObject("SteamFriends actions", typeof(RectTransform));
      // ignoreLayout keeps the strip out of the card's own layout, so it can be pinned to the
      // card's right side.
      actions.transform.SetParent(go.transform, false);
      actions.AddComponent<LayoutElement>().ignoreLayout = true;
      var actionsRect = (RectTransform)actions.transform;
      actionsRect.pivot = actionsRect.anchorMin = actionsRect.anchorMax = new Vector2(1f, 0.5f);
      // FitRow keeps the same ActionsRight. The 500 width is only a start; FitRow sets the real one.
      actionsRect.anchoredPosition = new Vector2(-ActionsRight, 0f);
      actionsRect.sizeDelta = new Vector2(500f, SearchHeight);
      var spacing = actions.AddComponent<HorizontalLayoutGroup>();
      spacing.childAlignment = TextAnchor.MiddleRight;
      spacing.spacing = 8f;
      // The strip's layout sizes each button from its LayoutElement, and FitRow rewrites those
      // preferred widths.
      spacing.childControlWidth = spacing.childControlHeight = true;
      spacing.childForceExpandWidth = spacing.childForceExpandHeight = false;

      // The buttons are added left to right as join, invite and write, and the strip's right
      // alignment packs them against the card's right inset.
      var join = CloneButton(back, actions.transform, "join", Texts.Get(S.Join));
      var joinSize = join.gameObject.AddComponent<LayoutElement>();
      joinSize.preferredWidth = 168f;
      joinSize.preferredHeight = SearchHeight;
      join.gameObject.AddComponent<UITooltip>().m_tooltipPrefab = TooltipPrefab();

      var invite = CloneButton(back, actions.transform, "invite", Texts.Get(S.Invite));
      var inviteSize = invite.gameObject.AddComponent<LayoutElement>();
      inviteSize.preferredWidth = ButtonMax;
      inviteSize.preferredHeight = SearchHeight;
      invite.gameObject.AddComponent<UITooltip>().m_tooltipPrefab = TooltipPrefab();

      var write = CloneButton(back, actions.transform, "write", Texts.Get(S.Write));
      var writeSize = write.gameObject.AddComponent<LayoutElement>();
      writeSize.preferredWidth = ButtonMax;
      writeSize.preferredHeight = SearchHeight;
      // The write button follows the in-game chat setting from the start; Buttons keeps it in step
      // afterwards.
      write.gameObject.SetActive(Plugin.InGameChat.Value);

      // Paths are recorded relative to the template root, so MakeRow can find the same parts in
      // each clone by name.
      avatarPath = PathOf(avatar, go);
      namePath = PathOf(gamertag, go);
      statusPath = PathOf(character, go);
      cardPath = PathOf(card, go);
      invitePath = PathOf(invite, go);
      joinPath = PathOf(join, go);
      writePath = PathOf(write, go);
      actionsPath = PathOf(actions.transform, go);
      rowTemplate = go;
    }

    /// <summary>
    /// Loads the friends and makes a row for each, twenty rows per frame.
    /// </summary>
    IEnumerator Load()
    {
      loading = true;

      // The friends are loaded, Changed is cleared and the current revision is recorded, so Update
      // does not reapply changes already covered by this fresh load.
      Invites.Refresh(true);
      friends = Friends.Load();
      Friends.Changed.Clear();
      seenRevision = Friends.Revision;
      // The list is sorted now only to make the rows in rank order; their sibling order is set
      // once all rows exist.
      Sort(apply: false);

      var content = friendsScroll.content;
      for (int i = 0; i < friends.Count; i++)
      {
        var friend = friends[i];
        if (!rows.ContainsKey(friend.Id.m_SteamID))
        {
          var row = MakeRow(friend, content);
          rows[friend.Id.m_SteamID] = row;
          Fill(row);
          // After the friend at index 19, 39 and so on gets a new row, the rows so far are
          // filtered and the coroutine yields a frame, which spreads large lists over several
          // frames.
          if (i % 20 == 19) { Filter(); yield return null; }
        }
      }

      // loading is cleared before the final Filter, so the empty message may appear now that
      // nothing more is coming.
      loading = false;
      loaded = true;
      Sort(apply: true);
      Filter();
      Plugin.Debug($"friends tab: {friends.Count} friends, {friends.Count(f => f.InValheim)} in Valheim; " +
                   $"invite: {(Invites.CanInvite ? "yes" : Invites.Why)}");
    }

    /// <summary>
    /// Clones the template under the scroll content and binds its parts through the recorded paths;
    /// the CanvasGroup lets Fill dim offline friends as a whole.
    /// </summary>
    Row MakeRow(Friend f, Transform content)
    {
      var go = Instantiate(rowTemplate, content, false);
      go.name = "friend " + f.Id.m_SteamID;
      go.SetActive(true);

      var row = new Row { F = f, Go = go, Group = go.AddComponent<CanvasGroup>() };
      row.Avatar = Find<Image>(go, avatarPath);
      row.Name = Find<TMP_Text>(go, namePath);
      row.Status = Find<TMP_Text>(go, statusPath);
      row.Invite = Find<Button>(go, invitePath);
      row.Join = Find<Button>(go, joinPath);
      row.InviteLabel = row.Invite != null ? row.Invite.GetComponentInChildren<TMP_Text>(true) : null;
      row.Tip = row.Invite != null ? row.Invite.GetComponent<UITooltip>() : null;
      row.JoinLabel = row.Join != null ? row.Join.GetComponentInChildren<TMP_Text>(true) : null;
      row.JoinTip = row.Join != null ? row.Join.GetComponent<UITooltip>() : null;

      var card = Find<Button>(go, cardPath);
      if (card != null)
        card.onClick.AddListener(() =>
        {
          // Clicking the card opens the friend's Steam profile in the overlay, but only when the
          // overlay is available.
          if (Invites.OverlayAvailable) Steamworks.SteamFriends.ActivateGameOverlayToUser("steamid", f.Id);
        });

      row.Invite?.onClick.AddListener(() =>
      {
        // A failed invite sets a 4-second window in which the label reads "not sent"; Buttons then
        // redraws the row at once.
        if (!Invites.Invite(f)) row.FailedUntil = Time.unscaledTime + 4f;
        Buttons(row);
      });

      // While the friend's world is starting the button waits for it; otherwise it joins directly.
      row.Join?.onClick.AddListener(() =>
      {
        if (row.F.Loading.Active)
        {
          WorldWait.Toggle(row.F);
          Buttons(row);
          return;
        }

        Invites.Join(row.F);
      });

      // The write button and actions strip are looked up the same way; a null path leaves them
      // null, and FitRow and Buttons skip them.
      row.Write = Find<Button>(go, writePath);
      row.Actions = Find<RectTransform>(go, actionsPath);
      row.WriteLabel = row.Write != null ? row.Write.GetComponentInChildren<TMP_Text>(true) : null;
      row.Write?.onClick.AddListener(() => OpenChat(f));
      return row;
    }

    /// <summary>
    /// Fills a row's name, status and picture.
    /// </summary>
    void Fill(Row row)
    {
      var f = row.F;
      if (row.Name != null) row.Name.text = f.Name;
      if (row.Status != null) row.Status.text = Status(f);
      // Offline friends are drawn at 55% opacity, and Buttons then sets which actions show.
      if (row.Avatar != null) row.Avatar.sprite = Friends.Avatar(f) ?? noAvatar;

      row.Group.alpha = f.Offline ? 0.55f : 1f;
      Buttons(row);
    }

    /// <summary>
    /// Whether a friend is in the session this window belongs to.
    /// </summary>
    bool Here(Friend f) => (Invites.Here.Contains(f.Id.m_SteamID))
                      || (f.Lobby.IsValid() && f.Lobby == Invites.Lobby);

    /// <summary>
    /// What a friend's row says, as rich text.
    /// </summary>
    internal static string Status(Friend f, bool here)
    {
      // The checks run from most to least specific: in this game, world starting, in Valheim, in
      // another game, then persona state.
      if (here) return "<color=#ffbf3f>" + Texts.Get(S.InThisGame) + "</color>";

      if (f.Loading.Active)
      {
        var suffix = WorldLoad.Describe(f.Loading);
        return f.Loading.World != null
            ? $"<color=#ffbf3f>{string.Format(Texts.Get(S.WorldStarting), Plain(f.Loading.World))}</color>" +
              $"<color=#d8c8a8> · {suffix}</color>"
            : $"<color=#ffbf3f>{Texts.Get(S.WorldStartingNoName)}</color>" +
              $"<color=#d8c8a8> · {suffix}</color>";
      }

      if (f.InValheim)
      {
        // The first non-null of lobby, server and world name is shown; without one, a valid lobby
        // shows the open-game text, and otherwise no suffix is added.
        var game = f.LobbyName ?? f.ServerShared ?? f.WorldShared;
        var name = game != null ? " · «" + Plain(game) + "»" : f.Lobby.IsValid() ? " · " + Texts.Get(S.OpenGame) : "";
        return "<color=#ffbf3f>" + Texts.Get(S.InValheim) + "</color>"
               + (name.Length > 0 ? "<color=#d8c8a8>" + name + "</color>" : "");
      }

      if (f.InOtherGame)
      {
        var name = AppNames.Get(f.AppId);
        return "<color=#a3cf06>" + (name != null ? string.Format(Texts.Get(S.Playing), Plain(name))
                                                 : Texts.Get(S.InAnotherGame)) + "</color>";
      }

      // Offline and invisible both read as offline, away and snooze both read as away, and any
      // other state reads as online.
      return f.State switch
      {
        EPersonaState.k_EPersonaStateOffline or EPersonaState.k_EPersonaStateInvisible => "<color=#8a8a8a>" + Texts.Get(S.Offline) + "</color>",
        EPersonaState.k_EPersonaStateAway or EPersonaState.k_EPersonaStateSnooze => "<color=#5a9fb8>" + Texts.Get(S.Away) + "</color>",
        EPersonaState.k_EPersonaStateBusy => "<color=#5a9fb8>" + Texts.Get(S.Busy) + "</color>",
        _ => "<color=#6dcff6>" + Texts.Get(S.Online) + "</color>"
      };
    }

    string Status(Friend f) => Status(f, Here(f));

    /// <summary>
    /// Text shown as it is, without rich text tags of its own.
    /// </summary>
    static string Plain(string text) => MenuUi.Plain(text);

    /// <summary>
    /// Shows invite and write only while they can be used, and join also when it can't, with the reason.
    /// </summary>
    void Buttons(Row row)
    {
      var f = row.F;
      bool here = Here(f);

      if (row.Invite != null)
      {
        // Invite shows only for a friend who is not here, is not offline, and only while invites
        // are possible at all.
        row.Invite.gameObject.SetActive(!here && !f.Offline && Invites.CanInvite);
        if (row.InviteLabel != null)
          row.InviteLabel.text = Time.unscaledTime < row.FailedUntil ? Texts.Get(S.NotSent)
                                 : Invites.Invited.Contains(f.Id.m_SteamID) ? Texts.Get(S.Invited)
                                 : Texts.Get(S.Invite);
        if (row.Tip != null) row.Tip.m_text = "";
      }

      var unread = FriendChat.Unread.TryGetValue(f.Id.m_SteamID, out var pending);
      // Write also shows for an offline friend who has unread messages, so those can still be
      // opened; the label then adds the count, e.g. "(3)".
      if (row.Write != null) row.Write.gameObject.SetActive(Plugin.InGameChat.Value && (!f.Offline || unread));
      if (row.WriteLabel != null)
        row.WriteLabel.text = Texts.Get(S.Write) + (unread ? " (" + pending + ")" : "");

      if (row.Join != null)
      {
        var state = Invites.CanJoin(f, out var reason);
        // While the friend's world is starting, the button turns into wait or stop waiting and
        // stays usable, even when CanJoin would hide or disable joining; the tooltip then carries
        // no reason.
        var waiting = f.Loading.Active && !f.Offline;
        row.Join.gameObject.SetActive(waiting || state != Invites.JoinState.Hidden);
        row.Join.interactable = waiting || state == Invites.JoinState.Enabled;
        if (row.JoinLabel != null)
          row.JoinLabel.text = waiting ? Texts.Get(WorldWait.Is(f) ? S.StopWaiting : S.Wait) : Texts.Get(S.Join);
        if (row.JoinTip != null) row.JoinTip.m_text = waiting ? "" : reason ?? "";
      }

      // Visibility may have changed above, so the widths are split again.
      FitRow(row);
    }

    /// <summary>
    /// Splits a card's width between the quick actions and the friend's name: the buttons always fit
    /// inside the card (up to their own maximum each), and the name's right margin keeps it clear of
    /// them.  Measured in the card's local coordinates.
    /// </summary>
    void FitRow(Row row)
    {
      // A card not laid out yet has no width; the call returns without touching TextMargin, so a
      // later refresh does the work.
      if (row.Actions == null) return;
      var card = (RectTransform)row.Go.transform;
      if (card.rect.width <= 0f) return;

      var leftRect = row.Name != null ? row.Name.rectTransform
                     : row.Status != null ? row.Status.rectTransform : null;
      // left is the x of the name's bottom-left corner (or the status's, when there is no name) in
      // card coordinates.
      var left = leftRect != null ? TextEdge(card, leftRect, 0) : 0f;

      int buttons = 0;
      foreach (Transform button in row.Actions) if (button.gameObject.activeSelf) buttons++;

      // The room for buttons runs from the name's left edge to the right inset, minus NameMin kept
      // for the name and one Gap between each pair of buttons. For example, xMax 350 and left -250
      // with two buttons give 350 - 16 + 250 - 150 - 8 = 426, which is 213 per button before
      // clamping to 150.
      var space = card.rect.xMax - ActionsRight - left - NameMin - Gap * Mathf.Max(0, buttons - 1);
      var width = buttons > 0 ? Mathf.Clamp(space / buttons, ButtonMin, ButtonMax) : 0f;
      foreach (Transform button in row.Actions)
      {
        var element = button.GetComponent<LayoutElement>();
        // The 0.5 threshold avoids rewriting an unchanged width, which would mark the layout dirty
        // on every once-a-second refresh.
        if (element != null && button.gameObject.activeSelf && Mathf.Abs(element.preferredWidth - width) > 0.5f)
          element.preferredWidth = width;
      }

      // With two 150-wide buttons the strip is 308 wide, and its left edge lands at 350 - 16 - 308
      // = 26.
      var actionWidth = buttons > 0 ? width * buttons + Gap * (buttons - 1) : 0f;
      if (Mathf.Abs(row.Actions.sizeDelta.x - actionWidth) > 0.5f)
        row.Actions.sizeDelta = new Vector2(actionWidth, row.Actions.sizeDelta.y);

      var edge = card.rect.xMax - ActionsRight - actionWidth;
      var margin = 0f;
      foreach (var text in new[] { row.Name, row.Status })
      {
        if (text == null) continue;
        // The margin is how far the text's right corner reaches past the point one Gap left of the
        // buttons, or past the right inset when there are no buttons. A name ending at 300 with
        // the edge at 26 needs 300 - 18 = 282.
        margin = Mathf.Max(margin, TextEdge(card, text.rectTransform, 2) - (buttons > 0 ? edge - Gap : card.rect.xMax - ActionsRight));
      }
      margin = Mathf.Max(0f, margin);

      // The margin is rewritten only when it moved by at least half a unit since the last write.
      if (Mathf.Abs(margin - row.TextMargin) < 0.5f) return;

      row.TextMargin = margin;
      foreach (var text in new[] { row.Name, row.Status })
      {
        if (text == null) continue;
        var padding = text.margin;
        padding.z = margin;
        // Only the right margin (z) changes, and it is applied to both name and status, so both
        // lines stop short of the buttons.
        text.margin = padding;
      }
    }

    /// <summary>
    /// The horizontal position of a rectangle's corner in its card's coordinates, with Unity's corner
    /// order (0 bottom left, 1 top left, 2 top right, 3 bottom right).
    /// </summary>
    static float TextEdge(RectTransform card, RectTransform text, int corner)
    {
      // One static array is reused for the corners to avoid allocating on every call, so the
      // result is read before the next call.
      text.GetWorldCorners(corners);
      return card.InverseTransformPoint(corners[corner]).x;
    }

    static readonly Vector3[] corners = new Vector3[4];

    /// <summary>
    /// By rank, then by name.
    /// </summary>
    void Sort(bool apply)
    {
      // Lower rank first; within the same rank names compare case-insensitively in the current
      // culture.
      friends.Sort((a, b) => a.Rank == b.Rank ? string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase)
                                              : a.Rank.CompareTo(b.Rank));
      if (!apply) return;

      // Friends without a row are skipped without using a slot, so the rows take indices 0, 1, 2
      // and so on in sorted order.
      int slot = 0;
      foreach (var f in friends)
        if (rows.TryGetValue(f.Id.m_SteamID, out var row))
          row.Go.transform.SetSiblingIndex(slot++);
      // The empty message is kept after all rows.
      if (empty) empty.transform.SetAsLastSibling();
    }

    void Filter()
    {
      var text = search ? search.text.Trim() : "";
      int shown = 0;
      foreach (var row in rows.Values)
      {
        var f = row.F;
        // Without a search, offline friends show only when the setting asks for them.
        var match = text.Length > 0 ? f.Name.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0 : (Plugin.ShowOffline.Value || !f.Offline);
        // SetActive is called only on a real change, to avoid rebuilding the layout needlessly.
        if (row.Go.activeSelf != match) row.Go.SetActive(match);
        if (match) shown++;
      }

      if (empty == null) return;
      // The message shows only when no row matches and loading is over; its text tells an empty
      // friends list from a search with no hits.
      var visible = shown == 0 && !loading;
      empty.gameObject.SetActive(visible);
      if (visible) empty.text = friends.Count == 0 ? Texts.Get(S.NoFriends) : Texts.Get(S.NoOneFound);
    }

    void Update()
    {
      // Nothing runs until the first load has finished, or after an exception has cleared loaded.
      if (!loaded) return;

      try
      {
        // The chat is refilled only while its pane is visible; a hidden pane catches up when
        // OpenChat fills it.
        if (FriendChat.Revision != seenChat && chatPane != null && chatPane.activeSelf)
          FillChat();

        // Once a second: invite state and the rows' status and buttons.
        if (Time.unscaledTime >= nextButtons)
        {
          nextButtons = Time.unscaledTime + 1f;
          Invites.Refresh(false);
          foreach (var row in rows.Values)
          {
            if (row.Status != null) row.Status.text = Status(row.F);
            Buttons(row);
          }
        }

        // Changes are applied at most every half second, however often the revision moves, and
        // only rows in Friends.Changed are refilled before the whole list is sorted and filtered.
        if (Friends.Revision != seenRevision && Time.unscaledTime >= nextApply)
        {
          // Changed friends get their rows refilled, then the list is sorted and filtered again.
          seenRevision = Friends.Revision;
          nextApply = Time.unscaledTime + 0.5f;

          foreach (var id in Friends.Changed)
            if (rows.TryGetValue(id, out var row))
              Fill(row);
          Friends.Changed.Clear();

          Sort(apply: true);
          Filter();
        }
      }
      catch (Exception e) { Plugin.Warn("friends tab: " + e); loaded = false; }
    }

    void OnDestroy()
    {
      // Hides a tooltip that may have been shown over this window's buttons, so it does not stay
      // on screen once the window is gone.
      UITooltip.HideTooltip();
    }

    void OpenChat(Friend f)
    {
      try
      {
        // The pane is built on first use; if building left it null, nothing opens.
        if (chatPane == null) BuildChat();
        if (chatPane == null) return;

        chatWith = f;
        // Marks the conversation read, shows the pane instead of the list, fills it, then clears
        // and focuses the input so typing can start at once.
        FriendChat.Read(f.Id.m_SteamID);
        ShowChat(true);
        FillChat();
        if (chatInput != null)
        {
          chatInput.text = "";
          chatInput.Select();
          chatInput.ActivateInputField();
        }
      }
      catch (Exception e) { Plugin.Warn("friend chat: " + e); }
    }

    /// <summary>
    /// The chat pane takes the friends list's place while it is open.
    /// </summary>
    void ShowChat(bool open)
    {
      if (chatPane != null) chatPane.SetActive(open);
      if (friendsScroll != null) friendsScroll.gameObject.SetActive(!open);
      if (friendsBar != null) friendsBar.gameObject.SetActive(!open);
      // Closing forgets the friend, so a later Select does not reopen the chat.
      if (!open) chatWith = null;
    }

    /// <summary>
    /// The chat pane: a title with a close button, the last lines and an input field, over the
    /// friends list's rectangle.
    /// </summary>
    void BuildChat()
    {
      // The pane copies the list's anchors, pivot, position and size, so it covers the same
      // rectangle, and comes right after it among the siblings.
      var listRect = (RectTransform)friendsScroll.transform;
      var pane = new GameObject("SteamFriends chat", typeof(RectTransform));
      pane.transform.SetParent(listRect.parent, false);
      var paneRect = (RectTransform)pane.transform;
      paneRect.anchorMin = listRect.anchorMin;
      paneRect.anchorMax = listRect.anchorMax;
      paneRect.pivot = listRect.pivot;
      paneRect.anchoredPosition = listRect.anchoredPosition;
      paneRect.sizeDelta = listRect.sizeDelta;
      pane.transform.SetSiblingIndex(listRect.GetSiblingIndex() + 1);
      pane.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.35f);
      // A vertical stack: a 40-high header, the lines taking all spare height, and the input at a
      // fixed height.
      var column = pane.AddComponent<VerticalLayoutGroup>();
      column.padding = new RectOffset(12, 12, 10, 10);
      column.spacing = 8f;
      column.childControlWidth = column.childControlHeight = true;
      column.childForceExpandWidth = true;
      column.childForceExpandHeight = false;

      var head = new GameObject("head", typeof(RectTransform));
      head.transform.SetParent(pane.transform, false);
      var headRow = head.AddComponent<HorizontalLayoutGroup>();
      headRow.spacing = 8f;
      headRow.childControlWidth = headRow.childControlHeight = true;
      headRow.childForceExpandWidth = false;
      headRow.childForceExpandHeight = true;
      head.AddComponent<LayoutElement>().preferredHeight = 40f;
      // The empty message serves as font style; Text copes with a null style by keeping its
      // default font.
      chatTitle = Text(head.transform, "SteamFriends chat title", empty, 24f);
      chatTitle.alignment = TextAlignmentOptions.Left;
      chatTitle.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;

      // The close button is cloned from the back button of the SessionPlayerList on this same
      // object; without a back button there is no close button.
      var back = Traverse.Create(GetComponent<SessionPlayerList>()).Field("_backButton").GetValue<Button>();
      if (back != null)
      {
        var close = CloneButton(back, head.transform, "close", "×");
        close.gameObject.AddComponent<LayoutElement>().preferredWidth = 48f;
        close.onClick.AddListener(() => ShowChat(false));
      }

      chatLines = Text(pane.transform, "SteamFriends chat lines", empty, 19f);
      // Lines are anchored at the bottom, so the newest stay in view, and lines that do not fit
      // are cut off at the top.
      chatLines.alignment = TextAlignmentOptions.BottomLeft;
      chatLines.color = MenuUi.Beige;
      chatLines.textWrappingMode = TextWrappingModes.Normal;
      chatLines.overflowMode = TextOverflowModes.Truncate;
      chatLines.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;

      var source = TextInput.instance ? TextInput.instance.m_inputField : null;
      if (source != null)
      {
        var field = Instantiate(source.gameObject, pane.transform, false);
        field.name = "SteamFriends chat input";
        field.SetActive(true);
        Strip(field);
        chatInput = field.GetComponent<TMP_InputField>();
        // Copied events are replaced, as with the search field, before this pane's own submit
        // listener is added.
        Detach(chatInput);
        MenuUi.Fields.Add(chatInput);
        chatInput.text = "";
        chatInput.characterLimit = 300;
        chatInput.lineType = TMP_InputField.LineType.SingleLine;

        if (chatInput.placeholder is TMP_Text placeholder)
        {
          placeholder.text = Texts.Get(S.PartyChat);
          placeholder.gameObject.SetActive(true);
        }

        var element = field.GetComponent<LayoutElement>() ?? field.AddComponent<LayoutElement>();
        // ignoreLayout is cleared in case the source field carried it, so the input takes part in
        // the pane's stack.
        element.ignoreLayout = false;
        element.preferredHeight = SearchHeight;
        element.minHeight = SearchHeight;
        chatInput.onSubmit.AddListener(text =>
        {
          // The text is cleared only when sending succeeds, so a failed message stays for another
          // try; the field is refocused either way.
          if (chatWith != null && FriendChat.Send(chatWith.Id, text)) chatInput.text = "";
          chatInput.ActivateInputField();
        });
      }

      chatPane = pane;
      // Registered in the friends page so tab switches hide it; it starts hidden until ShowChat
      // opens it.
      friendsPage.Add(pane);
      pane.SetActive(false);
      UiLook.Created(paneRect);
    }

    /// <summary>
    /// The title and the last thirty lines of the conversation.
    /// </summary>
    void FillChat()
    {
      if (chatPane == null || chatWith == null) return;
      // The revision is recorded first, so Update's check stays quiet until something new arrives.
      seenChat = FriendChat.Revision;

      chatTitle.text = string.Format(Texts.Get(S.ChatWith), Plain(chatWith.Name));
      FriendChat.History.TryGetValue(chatWith.Id.m_SteamID, out var lines);
      // Only the last 30 lines are shown; with 45 lines, the first 15 are skipped. Both the
      // friend's name and each message pass through Plain before they go into the rich text.
      chatLines.text = lines == null ? "" : string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 30)).Select(l =>
          (l.Mine ? "<color=#8fd14f>" + Texts.Get(S.You) + ":</color> "
                  : "<color=#ffbf3f>" + Plain(chatWith.Name) + ":</color> ") + Plain(l.Text)));
      // The shown conversation counts as read.
      FriendChat.Read(chatWith.Id.m_SteamID);
    }

    /// <summary>
    /// A copy of a button with a new label and no listeners.
    /// </summary>
    internal static Button CloneButton(Button template, Transform parent, string name, string label)
    {
      // The click event is replaced and navigation set to automatic; every text gets the label,
      // auto-sized from 12 up to the larger of 14 and its own size.
      var go = Instantiate(template.gameObject, parent, false);
      go.name = name;
      Strip(go);
      go.SetActive(true);

      var button = go.GetComponent<Button>();
      button.onClick = new Button.ButtonClickedEvent();
      button.navigation = new Navigation { mode = Navigation.Mode.Automatic };
      foreach (var text in go.GetComponentsInChildren<TMP_Text>(true))
      {
        text.text = label;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.enableAutoSizing = true;
        text.fontSizeMin = 12f;
        text.fontSizeMax = Mathf.Max(14f, text.fontSize);
      }

      var layout = go.GetComponent<LayoutElement>();
      // The template's LayoutElement is removed so the caller decides the size; the row template
      // adds its own.
      if (layout != null) DestroyImmediate(layout);
      return button;
    }

    /// <summary>
    /// Removes the gamepad hints, localization and tab handling a copied part brings along.
    /// </summary>
    internal static void Strip(GameObject go)
    {
      foreach (var pad in go.GetComponentsInChildren<UIGamePad>(true))
      {
        // The hint object is hidden before its component is destroyed, since destroying the
        // component alone leaves the object as it was.
        if (pad.m_hint != null) pad.m_hint.SetActive(false);
        DestroyImmediate(pad);
      }

      foreach (var localize in go.GetComponentsInChildren<Localize>(true))
        DestroyImmediate(localize);

      foreach (var handler in go.GetComponentsInChildren<TabHandler>(true))
        DestroyImmediate(handler);
    }

    /// <summary>
    /// Gives every event of a copied component a fresh, empty instance.
    /// </summary>
    internal static void Detach(Component component)
    {
      // Walks from the concrete type up to, but not including, MonoBehaviour, and reads declared
      // fields at each level, so private event fields of base classes are reached too.
      for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
      {
        foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance
                                             | BindingFlags.Public | BindingFlags.NonPublic))
        {
          // Only fields of a UnityEventBase type that has a parameterless constructor are
          // replaced; the rest keep their copied values.
          if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType)
              && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
            field.SetValue(component, Activator.CreateInstance(field.FieldType));
        }
      }
    }

    static TMP_Text Text(Transform parent, string name, TMP_Text style, float size)
    {
      // The object is parented while inactive and activated after the font is set.
      var go = new GameObject(name, typeof(RectTransform));
      go.SetActive(false);
      go.transform.SetParent(parent, false);
      var text = go.AddComponent<TextMeshProUGUI>();
      if (style != null)
      {
        text.font = style.font;
        text.fontSharedMaterial = style.fontSharedMaterial;
      }

      go.SetActive(true);
      text.fontSize = size;
      text.color = Orange;
      // A theme colour replaces the orange only when UiLook provides one with non-zero alpha;
      // default(Color) has alpha 0, so without a theme the text stays orange.
      var themed = UiLook.Color != null ? UiLook.Color("title") : default(Color);
      if (themed.a > 0f) text.color = themed;
      text.alignment = TextAlignmentOptions.Center;
      // The text does not catch clicks, so it does not block the controls beneath it.
      text.raycastTarget = false;
      return text;
    }

    internal static GameObject TooltipPrefab()
    {
      // Built on first use and then shared.
      if (tooltipPrefab == null) tooltipPrefab = OwnTooltip();
      return tooltipPrefab;
    }

    /// <summary>
    /// A tooltip in the game's wood panel look, with the game's font.
    /// </summary>
    static GameObject OwnTooltip()
    {
      // The root stays inactive and survives scene loads, so it can serve as a prefab for every
      // tooltip.
      var root = new GameObject("SteamFriends tooltip", typeof(RectTransform));
      root.SetActive(false);
      DontDestroyOnLoad(root);

      var bg = new GameObject("bg", typeof(RectTransform));
      bg.transform.SetParent(root.transform, false);
      var image = bg.AddComponent<Image>();
      image.raycastTarget = false;

      // Prefers a named wood panel sprite with borders, so it can be sliced; otherwise a dark fill
      // with an outline stands in.
      var sprites = Resources.FindObjectsOfTypeAll<Sprite>();
      var panel = sprites.FirstOrDefault(s => s.name == "woodpanel_320x320" && s.border != Vector4.zero)
                  ?? sprites.FirstOrDefault(s => s.name == "woodpanel_512x512" && s.border != Vector4.zero);
      if (panel != null)
      {
        image.sprite = panel;
        image.type = Image.Type.Sliced;
      }
      else
      {
        image.color = new Color(0.13f, 0.1f, 0.07f, 0.96f);
        var outline = bg.AddComponent<Outline>();
        outline.effectColor = new Color(0.62f, 0.46f, 0.2f, 1f);
        outline.effectDistance = new Vector2(2f, -2f);
      }

      var bgRect = (RectTransform)bg.transform;
      // The panel hangs from the root's top-left, offset 18 right and 18 down, and the fitter
      // sizes it to its padded text.
      bgRect.pivot = bgRect.anchorMax = bgRect.anchorMin = new Vector2(0f, 1f);
      bgRect.anchoredPosition = new Vector2(18f, -18f);
      var column = bg.AddComponent<VerticalLayoutGroup>();
      column.padding = new RectOffset(16, 16, 12, 12);
      column.childControlWidth = column.childControlHeight = true;
      column.childForceExpandWidth = column.childForceExpandHeight = false;
      var fitter = bg.AddComponent<ContentSizeFitter>();
      fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

      var label = new GameObject("Text", typeof(RectTransform));
      label.transform.SetParent(bg.transform, false);
      var text = label.AddComponent<TextMeshProUGUI>();
      // The font is chosen by name among loaded font assets, falling back to the font of any
      // loaded text, and skipping those named "Liberation" in both cases.
      var font = Resources.FindObjectsOfTypeAll<TMP_FontAsset>()
                     .FirstOrDefault(f => f.name.StartsWith("Averia") && !f.name.Contains("Liberation"));
      if (font == null)
        font = Resources.FindObjectsOfTypeAll<TMP_Text>().Select(t => t.font)
                        .FirstOrDefault(f => f != null && !f.name.Contains("Liberation"));
      if (font != null) text.font = font;
      text.fontSize = 17f;
      text.color = new Color(1f, 0.92f, 0.78f);
      text.alignment = TextAlignmentOptions.TopLeft;
      text.raycastTarget = false;
      text.textWrappingMode = TextWrappingModes.Normal;
      // Text wraps at a preferred width of 360, which bounds the tooltip's width.
      label.AddComponent<LayoutElement>().preferredWidth = 360f;
      return root;
    }

    /// <summary>
    /// A free rectangle centred on a point of its parent's local coordinates.
    /// </summary>
    static RectTransform Box(string name, RectTransform parent, Vector2 center, Vector2 size)
    {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent, false);
      var r = (RectTransform)go.transform;
      r.pivot = r.anchorMax = r.anchorMin = new Vector2(0.5f, 0.5f);
      r.sizeDelta = size;
      // Anchors sit at the parent's centre, so the position is taken relative to the rect's
      // centre. For example, a wanted centre of (0, 100) in a parent whose rect centre is (0, -20)
      // gives (0, 120).
      r.anchoredPosition = center - parent.rect.center;
      return r;
    }

    /// <summary>
    /// A child of a layout group with a fixed height.
    /// </summary>
    static RectTransform LayoutRow(RectTransform parent, string name, float height, int index)
    {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent, false);
      go.transform.SetSiblingIndex(index);
      var element = go.AddComponent<LayoutElement>();
      // Fixed min and preferred height with no flexible height, so the group neither squeezes nor
      // stretches the row.
      element.minHeight = element.preferredHeight = height;
      element.flexibleHeight = 0f;
      return (RectTransform)go.transform;
    }

    /// <summary>
    /// A rectangle's area in another rectangle's local coordinates.
    /// </summary>
    static Rect LocalRect(RectTransform r, RectTransform parent)
    {
      var worldCorners = new Vector3[4];
      r.GetWorldCorners(worldCorners);
      // Corners 0 and 2 are the bottom-left and top-right, which become the rect's min and max in
      // the parent's space.
      Vector2 min = parent.InverseTransformPoint(worldCorners[0]);
      Vector2 max = parent.InverseTransformPoint(worldCorners[2]);
      return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    static void ShrinkTop(RectTransform r, float pixels)
    {
      // Lowers only the top edge, so the rectangle loses that much height and keeps its bottom.
      r.offsetMax -= new Vector2(0f, pixels);
    }

    /// <summary>
    /// A component's path below a root, for finding the same part in a copy.
    /// </summary>
    static string PathOf(Component c, GameObject root)
    {
      if (c == null) return null;
      var names = new List<string>();
      // The root's own name is left out, so the path works from any clone; a component on the root
      // itself gives an empty path.
      for (var t = c.transform; t != null && t != root.transform; t = t.parent)
        names.Insert(0, t.name);
      return string.Join("/", names);
    }

    static T Find<T>(GameObject root, string path) where T : Component
    {
      if (path == null) return null;
      // An empty path means the root itself; any other path goes through Transform.Find, which
      // returns the first child matching each name.
      var t = path.Length == 0 ? root.transform : root.transform.Find(path);
      return t != null ? t.GetComponent<T>() : null;
    }

    /// <summary>
    /// Each line shows the name, "(off)" when inactive, the rect values and the component types,
    /// with children indented two spaces per level.
    /// </summary>
    static string Dump(Transform t, string indent)
    {
      var r = t as RectTransform;
      var line = indent + t.name + (t.gameObject.activeSelf ? "" : " (off)")
                 + (r != null ? $" [{r.anchorMin}-{r.anchorMax} pos {r.anchoredPosition} size {r.sizeDelta} rect {r.rect.size}]" : "")
                 + " " + string.Join(",", t.GetComponents<Component>()
                                           .Where(c => c != null && !(c is Transform))
                                           .Select(c => c.GetType().Name))
                 + "\n";
      for (int i = 0; i < t.childCount; i++)
        line += Dump(t.GetChild(i), indent + "  ");
      return line;
    }
  }
}
