/*
 * A window for the party host to invite friends from the character select screen. Build makes it
 * once and leaves it hidden; Toggle opens or closes it through the static Current. Fill rebuilds
 * the rows: friends not in the party, filtered by the search text, sorted by Rank then name, at
 * most 80. Refresh only updates avatar, status text and dimming, and Update calls it when
 * Friends.Revision changes or five seconds pass, closing the window as soon as the local player is
 * no longer a host on that screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valheim.UI;
using Object = UnityEngine.Object;

namespace SteamFriendsTab;

// Friends to invite from the character select menu, those in the game first.
internal sealed class FriendPicker : MonoBehaviour
{
  /// <summary>
  /// Set by the last Build; Toggle does nothing before any Build.
  /// </summary>
  internal static FriendPicker Current;

  private FejdStartup menu;
  private RectTransform window;
  private RectTransform list;
  private TMP_InputField search;
  private Sprite noAvatar;
  private float nextFill;
  private readonly List<Row> rows = new();

  private sealed class Row
  {
    internal Friend F;
    internal GameObject Go;
    internal Image Avatar;
    internal TMP_Text Text;
    internal Button Invite;
  }

  internal void Build(FejdStartup owner, RectTransform root)
  {
    menu = owner;
    Current = this;
    root.anchorMin = Vector2.zero;
    root.anchorMax = Vector2.one;
    // The root is stretched over its whole parent.
    root.offsetMin = root.offsetMax = Vector2.zero;

    var windowGo = new GameObject("window", typeof(RectTransform));
    windowGo.transform.SetParent(root, false);
    window = (RectTransform) windowGo.transform;
    window.anchorMin = window.anchorMax = window.pivot = new Vector2(0.5f, 0.5f);
    window.anchoredPosition = Vector2.zero;
    window.sizeDelta = new Vector2(560f, 640f);
    MenuUi.Skin(menu, windowGo);
    var column = windowGo.AddComponent<VerticalLayoutGroup>();
    column.padding = new RectOffset(16, 16, 14, 14);
    column.spacing = 8f;
    column.childControlWidth = column.childControlHeight = true;
    column.childForceExpandWidth = true;
    column.childForceExpandHeight = false;

    RectTransform header = MenuUi.Row(window, 34f);
    HorizontalLayoutGroup headerBar = header.GetComponent<HorizontalLayoutGroup>();
    headerBar.childForceExpandWidth = false;
    headerBar.childForceExpandHeight = false;
    headerBar.childAlignment = TextAnchor.MiddleLeft;
    MenuUi.Text(menu, header, Texts.Get(S.PartyCallFriend), 24f, MenuUi.Orange,
      TextAlignmentOptions.Left, 34f).GetComponent<LayoutElement>().flexibleWidth = 1f;
    Button x = MenuUi.Button(menu, header, "×", Close, 30f);
    LayoutElement xBox = x.GetComponent<LayoutElement>();
    xBox.preferredWidth = xBox.minWidth = 30f;
    xBox.flexibleWidth = xBox.flexibleHeight = 0;
    TMP_Text xLabel = MenuUi.Label(x);
    if (xLabel != null)
    {
      xLabel.rectTransform.offsetMin = xLabel.rectTransform.offsetMax = Vector2.zero;
      xLabel.enableAutoSizing = false;
      xLabel.fontSize = 22f;
    }

    search = MenuUi.Input(menu, window, Texts.Get(S.PartySearch), 40, 40f);
    // Each change of the search text rebuilds every row.
    if (search != null) search.onValueChanged.AddListener(_ => Fill());

    var frame = new GameObject("list frame", typeof(RectTransform));
    frame.transform.SetParent(window, false);
    frame.AddComponent<LayoutElement>().flexibleHeight = 1f;
    frame.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.25f);
    list = MenuUi.Scrolling((RectTransform) frame.transform, out _, 6);

    Button steam = MenuUi.Button(menu, window, Texts.Get(S.PartyInviteSteam), Party.InviteWindow, 38f);
    // The overlay check is made once, when the window is built.
    steam.interactable = Invites.OverlayAvailable;

    // The fallback avatar comes from any loaded SessionPlayerListEntry and may stay null, in which
    // case Refresh hides the image.
    noAvatar = Resources.FindObjectsOfTypeAll<SessionPlayerListEntry>().Select(e => e.OtherPlatformPlayerPic)
      .FirstOrDefault(s => s != null);

    UiLook.Created(window);
    windowGo.SetActive(false);
  }

  internal static void Toggle()
  {
    if (Current == null) return;
    if (Current.window.gameObject.activeSelf) Current.Close();
    else Current.Open();
  }

  private void Open()
  {
    window.gameObject.SetActive(true);
    if (search != null) search.text = "";
    Fill();
  }

  private void Close() => window.gameObject.SetActive(false);

  private void Update()
  {
    if (!window.gameObject.activeSelf) return;
    // Closes when the player leaves the party, stops being host, leaves character select or
    // MenuUi.GameBusy reports true.
    if (!Party.InParty || !Party.IsHost || !menu.m_characterSelectScreen.activeInHierarchy ||
        MenuUi.GameBusy(menu))
    {
      Close();
      return;
    }
    if (Friends.Revision != seen || Time.unscaledTime >= nextFill) Refresh();
  }

  // Rebuilt when the window opens or the filter changes
  private void Fill()
  {
    foreach (Row r in rows) Object.Destroy(r.Go);
    rows.Clear();

    // Friends already in the party get no row.
    var inParty = new HashSet<ulong>(Party.Members.Select(m => m.Id.m_SteamID));
    string query = search != null ? search.text.Trim() : "";
    IEnumerable<Friend> shown = Friends.Load()
      .Where(f => !inParty.Contains(f.Id.m_SteamID) &&
                  (query.Length == 0 || f.Name.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0))
      .OrderBy(f => f.Rank)
      .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
      .Take(80);
    foreach (Friend f in shown) rows.Add(MakeRow(f));
    Refresh();
  }

  private Row MakeRow(Friend f)
  {
    var go = new GameObject("friend", typeof(RectTransform));
    go.transform.SetParent(list, false);
    var box = go.AddComponent<HorizontalLayoutGroup>();
    box.spacing = 10f;
    box.padding = new RectOffset(4, 4, 3, 3);
    box.childControlWidth = box.childControlHeight = true;
    box.childForceExpandWidth = false;
    box.childForceExpandHeight = false;
    box.childAlignment = TextAnchor.MiddleLeft;
    go.AddComponent<LayoutElement>().preferredHeight = 54f;

    var avatarGo = new GameObject("avatar", typeof(RectTransform));
    avatarGo.transform.SetParent(go.transform, false);
    var avatar = avatarGo.AddComponent<Image>();
    avatar.preserveAspect = true;
    avatar.raycastTarget = false;
    LayoutElement avatarBox = avatarGo.AddComponent<LayoutElement>();
    avatarBox.preferredWidth = avatarBox.minWidth = 46f;
    avatarBox.preferredHeight = avatarBox.minHeight = 46f;

    TMP_Text label = MenuUi.Text(menu, (RectTransform) go.transform, "", 18f, MenuUi.Beige,
      TextAlignmentOptions.MidlineLeft, 48f);
    label.textWrappingMode = TextWrappingModes.NoWrap;
    label.overflowMode = TextOverflowModes.Ellipsis;
    label.GetComponent<LayoutElement>().flexibleWidth = 1f;

    var row = new Row { F = f, Go = go, Avatar = avatar, Text = label };
    row.Invite = MenuUi.Button(menu, (RectTransform) go.transform, Texts.Get(S.Invite), () =>
    {
      // When Invite fails the button stays as it is; after a success it stays disabled until Fill
      // rebuilds the row.
      if (!Party.Invite(f.Id)) return;
      row.Invite.interactable = false;
      MenuUi.Label(row.Invite).text = Texts.Get(S.Invited);
    }, 40f);
    LayoutElement inviteBox = row.Invite.GetComponent<LayoutElement>();
    inviteBox.preferredWidth = inviteBox.minWidth = 150f;
    return row;
  }

  /// <summary>
  /// Starts at -1 so it differs from Friends.Revision until the first Refresh.
  /// </summary>
  private int seen = -1;

  private void Refresh()
  {
    seen = Friends.Revision;
    // Update refreshes at least every five seconds even without a new revision.
    nextFill = Time.unscaledTime + 5f;
    foreach (Row r in rows)
    {
      Friend f = r.F;
      r.Avatar.sprite = Friends.Avatar(f) ?? noAvatar;
      r.Avatar.enabled = r.Avatar.sprite != null;
      // The state on a smaller line under the name
      r.Text.text = MenuUi.Plain(f.Name) + "\n<size=80%>" +
        FriendsWindow.Status(f, false) + "</size>";
      // The CanvasGroup is added on the first Refresh and reused after that.
      CanvasGroup dims = r.Go.GetComponent<CanvasGroup>() ?? r.Go.AddComponent<CanvasGroup>();
      dims.alpha = f.Offline ? 0.55f : 1f;
    }
  }
}
