/*
 * Builds a character list window over the game's character select screen and keeps it in sync with
 * the game's own profile list and selection. Build creates the window once and leaves it inactive.
 * Each LateUpdate then decides whether the window is wanted, hides or restores the game's own
 * bars, and rebuilds rows only when the profile count changes. It also mirrors the game's selected
 * index, read and written through reflected private fields, and refreshes the remove buttons.
 * Portraits are rendered off-screen from a spawned player prefab, at most one per frame, and
 * cached in static dictionaries: profile textures by file name and source, party member sprites by
 * Steam ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SteamFriendsTab;

internal sealed class CharacterMenu : MonoBehaviour
{
    /// <summary>
    /// Pixel size of every rendered portrait; it also sets the camera aspect, 112/144 ≈ 0.78.
    /// </summary>
    private const int PortraitWidth = 112, PortraitHeight = 144;

    private FejdStartup menu;
    private RectTransform panel, list;
    private ScrollRect scroll;
    private Image background;
    private Button create, saves;
    /// <summary>
    /// What the list last displayed; -1 means nothing yet, so the first wanted LateUpdate always
    /// fills, marks and sizes the list.
    /// </summary>
    private int shownCount = -1, shownIndex = -1, shownRows = -1;
    /// <summary>
    /// rendering stops a second portrait coroutine from starting; shown mirrors the panel's active
    /// state so show/hide transitions run once.
    /// </summary>
    private bool rendering, shown;
    /// <summary>
    /// One entry per profile in the game's order, so entry i and the Choose(i) on its button refer
    /// to profile index i.
    /// </summary>
    private readonly List<(PlayerProfile profile, Button button, Image image, TMP_Text text)> entries = new();
    /// <summary>
    /// Game objects this class deactivated; HideBar(false) reactivates them and empties the list.
    /// </summary>
    private readonly List<GameObject> hiddenBar = new();
    /// <summary>
    /// Row pitch: a 92-pixel row button plus 6 of spacing, so n rows fill n*98-6 pixels with the
    /// trailing gap dropped.
    /// </summary>
    private const float Row = 98f;
    private LayoutElement view;

    /// <summary>
    /// Static, so rendered textures outlive row rebuilds and instances; nothing here ever removes
    /// an entry.
    /// </summary>
    private static readonly Dictionary<string, Texture2D> portraits = new();

    /// <summary>
    /// Harmony field refs that read and write FejdStartup's private fields by name.
    /// </summary>
    private static readonly AccessTools.FieldRef<FejdStartup, List<PlayerProfile>> profilesOf =
        AccessTools.FieldRefAccess<FejdStartup, List<PlayerProfile>>("m_profiles");
    private static readonly AccessTools.FieldRef<FejdStartup, int> indexOf =
        AccessTools.FieldRefAccess<FejdStartup, int>("m_profileIndex");
    internal static readonly AccessTools.FieldRef<FejdStartup, ServerJoinData> queuedOf =
        AccessTools.FieldRefAccess<FejdStartup, ServerJoinData>("m_queuedJoinServer");
    internal static readonly AccessTools.FieldRef<FejdStartup, bool> startingOf =
        AccessTools.FieldRefAccess<FejdStartup, bool>("m_startingWorld");

    internal void Build(FejdStartup owner, RectTransform root)
    {
        // The root is stretched to fill its parent; the window then sits 40 pixels in from the
        // top-right corner.
        menu = owner;
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.offsetMin = root.offsetMax = Vector2.zero;

        GameObject windowGo = new("window", typeof(RectTransform));
        windowGo.transform.SetParent(root, false);
        panel = windowGo.transform as RectTransform;
        // A top-right pivot makes the window grow down and to the left as its content-fitted
        // height changes.
        panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(1f, 1f);
        panel.anchoredPosition = new Vector2(-40f, -40f);
        panel.sizeDelta = new Vector2(300f, 200f);
        background = MenuUi.Skin(menu, windowGo);

        var layout = windowGo.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset(10, 10, 10, 10);
        layout.spacing = 6f;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;
        // The fitter replaces the 200-pixel height with the layout's preferred height.
        windowGo.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        MenuUi.Text(menu, panel, Texts.Get(S.Characters), 22f, MenuUi.Orange,
            TextAlignmentOptions.Center, 30f);

        GameObject viewport = new("characters", typeof(RectTransform));
        viewport.transform.SetParent(panel, false);
        viewport.AddComponent<RectMask2D>();
        // A transparent image gives the viewport a raycast target, so pointer events over empty
        // space still reach the scroll rect.
        viewport.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        view = viewport.AddComponent<LayoutElement>();
        // Starts at one row; FitList sets the real height each frame.
        view.preferredHeight = Row;
        list = MenuUi.Box(viewport.transform as RectTransform, "list");
        list.anchorMin = new Vector2(0f, 1f);
        list.anchorMax = new Vector2(1f, 1f);
        list.pivot = new Vector2(0.5f, 1f);
        list.anchoredPosition = Vector2.zero;
        list.sizeDelta = Vector2.zero;
        // The top pivot makes list.anchoredPosition.y the scroll offset from the top, which
        // ShowSelected sets directly.
        list.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        scroll = viewport.AddComponent<ScrollRect>();
        scroll.content = list;
        scroll.viewport = viewport.transform as RectTransform;
        scroll.horizontal = false;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        // Zero sensitivity turns off the scroll rect's own wheel scrolling; RowWheel is given the
        // scroll rect and the row height instead.
        scroll.scrollSensitivity = 0f;
        viewport.AddComponent<RowWheel>().Set(scroll, Row);

        create = MenuUi.Button(menu, panel, Texts.Get(S.NewCharacter), () => menu.OnCharacterNew(), 36f);
        // Uses the game's localized label when it can be found, otherwise an English fallback.
        saves = MenuUi.Button(menu, panel, GameButtonLabel(menu, "OnManageSaves") ?? "Manage saves",
            () => menu.OnManageSaves(1), 36f);
        UiLook.Created(panel);
        windowGo.SetActive(false);
    }

    /// <summary>
    /// A configured positive count wins. Otherwise the root canvas height is converted into the
    /// panel's units. Example: 1080 at equal scale gives 1080-350-140+6 = 596, floor(596/98) = 6,
    /// clamped to 5; 700 gives floor(216/98) = 2, raised to 3. With no canvas it returns 4.
    /// </summary>
    private int Rows()
    {
        int configured = Plugin.CharacterRows.Value;
        if (configured > 0) return configured;
        Canvas canvas = panel.GetComponentInParent<Canvas>();
        RectTransform window = canvas != null ? canvas.rootCanvas.transform as RectTransform : null;
        if (window == null) return 4;
        float height = window.rect.height * window.lossyScale.y
                       / Mathf.Max(0.0001f, panel.lossyScale.y);
        float space = height - 350f - 140f + 6f;
        return Mathf.Clamp(Mathf.FloorToInt(space / Row), 3, 5);
    }

    private void ShowSelected(int index)
    {
        // No selection, or all rows fit so nothing can scroll.
        if (index < 0 || !scroll.vertical) return;
        // Visible height in pixels; this local shadows the view field.
        float view = shownRows * Row - 6f;
        float top = index * Row, y = list.anchoredPosition.y;
        // Scrolls just enough to show the row. Example with 4 rows: view 386; index 5 has top 490
        // and bottom 582 > 386, so y becomes 196; index 1 then has top 98 < 196, so y becomes 98.
        if (top < y) y = top; else if (top + Row - 6f > y + view) y = top + Row - 6f - view;
        list.anchoredPosition = new Vector2(list.anchoredPosition.x, y);
    }

    private void FitList(int count)
    {
        int max = Rows();
        // At least one row tall even with no profiles, and never more than Rows() allows.
        int rows = Mathf.Max(1, Mathf.Min(count, max));
        if (rows != shownRows)
        {
            shownRows = rows;
            view.preferredHeight = rows * Row - 6f;
        }
        // Scrolling is enabled only when there are more profiles than visible rows.
        scroll.vertical = count > max;
    }

    // The game has no public handle on its own start/delete buttons. Their
    // label is still the language's, and found by the method they call.
    internal static string GameButtonLabel(FejdStartup menu, string method)
    {
        // Climbs from the start button's parent toward the select screen's parent, stopping before
        // it, and searches each level's buttons, inactive included. It returns the text of the
        // first button with a persistent listener calling the given method. Returns null when
        // nothing matches or that button has no text.
        Transform parentBar = menu.m_csStartButton != null ? menu.m_csStartButton.transform.parent : null;
        for (Transform level = parentBar; level != null && level != menu.m_characterSelectScreen.transform.parent;
             level = level.parent)
        {
            foreach (Button b in level.GetComponentsInChildren<Button>(true))
                for (int i = 0; i < b.onClick.GetPersistentEventCount(); i++)
                    if (b.onClick.GetPersistentMethodName(i) == method)
                        return b.GetComponentInChildren<TMP_Text>(true)?.text;
        }
        return null;
    }

    private void HideBar(bool hide)
    {
        // Restoring reactivates everything recorded and forgets it, so the next hide searches
        // again.
        if (!hide)
        {
            foreach (GameObject g in hiddenBar)
                if (g != null) g.SetActive(true);
            hiddenBar.Clear();
            return;
        }
        // Already recorded: deactivate again anything that has been reactivated since.
        if (hiddenBar.Count > 0)
        {
            foreach (GameObject g in hiddenBar) if (g != null && g.activeSelf) g.SetActive(false);
            return;
        }
        if (menu.m_csStartButton == null || menu.m_csRemoveButton == null) return;
        // Start, delete and their text belong to one row that may also own the
        // world name: then only their buttons are hidden.
        Transform row = menu.m_csStartButton.transform;
        // Finds the nearest ancestor of the start button that also contains the remove button.
        while (row != null && !menu.m_csRemoveButton.transform.IsChildOf(row))
            row = row.parent;
        // Gives up rather than hide the whole select screen or an unrelated branch.
        if (row == null || row == menu.m_characterSelectScreen.transform) return;
        if (menu.m_csName != null && menu.m_csName.transform.IsChildOf(row))
            hiddenBar.AddRange(row.GetComponentsInChildren<Button>(false)
                .Where(b => !b.transform.IsChildOf(transform)).Select(b => b.gameObject));
        else hiddenBar.Add(row.gameObject);
        foreach (GameObject g in hiddenBar) g.SetActive(false);
    }

    private bool Wanted()
    {
        // Never while the select screen is inactive or the new-character panel is open; otherwise
        // the configured mode decides.
        if (menu == null || !menu.m_characterSelectScreen.activeInHierarchy
            || menu.m_newCharacterPanel.activeInHierarchy) return false;
        switch (Plugin.CharacterList.Value)
        {
            case CharacterListMode.Always: return true;
            case CharacterListMode.Off: return false;
        }
        if (Party.InParty) return true;
        // Following a friend shows the panel without a lobby, and joining needs
        // a plain character to join as.
        return queuedOf.Invoke(menu).IsValid;
    }

    private void LateUpdate()
    {
        if (menu == null) return;
        try
        {
            // The game's start/delete bar is hidden only inside a party, whether or not the list
            // itself is shown.
            HideBar(Party.InParty && menu.m_characterSelectScreen.activeInHierarchy
                                  && !menu.m_newCharacterPanel.activeInHierarchy);
            bool want = Wanted();
            if (want != shown)
            {
                shown = want;
                panel.gameObject.SetActive(want);
                ShowBottom(!want);
            }
            if (!want) return;
            // Reapplied every frame while wanted, not only on the transition.
            ShowBottom(false);
            List<PlayerProfile> profiles = profilesOf.Invoke(menu);
            int index = indexOf.Invoke(menu);
            if (profiles == null) return;
            // Rows are rebuilt only when the profile count changes.
            if (profiles.Count != shownCount)
                Fill(profiles);
            FitList(profiles.Count);
            if (index != shownIndex)
            {
                shownIndex = index;
                Mark(index);
                ShowSelected(index);
            }
            UpdateRemoves(index);
            // Starts a portrait pass when any row still lacks a sprite and no pass is already
            // running.
            if (!rendering && entries.Exists(e => e.image.sprite == null))
                StartCoroutine(RenderPortraits());
            RenderMember();
        }
        catch (Exception e)
        {
            Plugin.Warn("characters: " + e.Message);
            shown = false;
            panel.gameObject.SetActive(false);
            ShowBottom(true);
            // Any error turns the list off for good and restores the game's buttons; disabling
            // also runs OnDisable, which unhides the bar.
            enabled = false;
        }
    }

    private void OnDisable()
    {
        // Bottom buttons are restored only if this window had hidden them.
        if (menu != null && shown) ShowBottom(true);
        shown = false;
        if (menu != null) HideBar(false);
    }

    private void ShowBottom(bool show)
    {
        // The left/right cycling buttons are hidden while the list is shown.
        if (menu.m_csLeftButton != null) menu.m_csLeftButton.gameObject.SetActive(show);
        if (menu.m_csRightButton != null) menu.m_csRightButton.gameObject.SetActive(show);
        // Our button takes the place of the game's "new character" one
        // entirely, so putting either back puts back both.
        if (menu.m_csNewButton != null && !show) menu.m_csNewButton.gameObject.SetActive(false);
        if (show && menu.m_csNewButton != null)
            menu.m_csNewButton.gameObject.SetActive(profilesOf.Invoke(menu)?.Count > 0);
    }

    private void Fill(List<PlayerProfile> profiles)
    {
        shownCount = profiles.Count;
        // Resetting shownIndex and removeState forces Mark, ShowSelected and UpdateRemoves to run
        // again for the new rows.
        shownIndex = -1;
        foreach (var e in entries) Destroy(e.button.gameObject);
        entries.Clear();
        removes.Clear();
        removeState = null;
        for (int i = 0; i < profiles.Count; i++)
        {
            PlayerProfile profile = profiles[i];
            // A per-iteration copy, so each click handler keeps its own index.
            int at = i;
            Button row = Button(list, "", 92f);
            TMP_Text text = row.GetComponentInChildren<TMP_Text>(true);
            if (text != null)
            {
                text.alignment = TextAlignmentOptions.MidlineLeft;
                text.richText = true;
                RectTransform label = text.rectTransform;
                label.anchorMin = Vector2.zero;
                label.anchorMax = Vector2.one;
                label.offsetMin = new Vector2(84f, 2f);
                label.offsetMax = new Vector2(-8f, -2f);
                string busy = BoundWorld(profile);
                // The name is wrapped in noparse with any closing noparse tag removed, so markup
                // in a name shows literally. A red "!" marks a character with a binding, and a
                // smaller second line names the storage source when cloud and local storage are
                // both supported.
                text.text = "<noparse>" + (profile.GetName() ?? "").Replace("</noparse>", "")
                            + "</noparse>" + (busy != null ? " <color=#ff4a3a><b>!</b></color>" : "")
                            + (FileHelpers.CloudAndLocalStorageSupported
                                ? "\n<size=72%><color=#d8c8a8>"
                                  + Localization.instance.Localize(FileHelpers.GetSourceString(profile.m_fileSource))
                                  + "</color></size>" : "");
                // The source icon sits 42 pixels in from the right, left of the remove button; the
                // label's right inset grows to 68 to clear it.
                Sprite icon = SourceIcon(profile.m_fileSource);
                if (icon != null)
                {
                    GameObject sourceGo = new("source", typeof(RectTransform));
                    sourceGo.transform.SetParent(row.transform, false);
                    Image image = sourceGo.AddComponent<Image>();
                    image.sprite = icon;
                    image.preserveAspect = true;
                    image.raycastTarget = false;
                    sourceGo.AddComponent<LayoutElement>().ignoreLayout = true;
                    RectTransform sourceRect = (RectTransform)sourceGo.transform;
                    sourceRect.pivot = sourceRect.anchorMin = sourceRect.anchorMax = new Vector2(1f, 0.5f);
                    sourceRect.anchoredPosition = new Vector2(-42f, 0f);
                    sourceRect.sizeDelta = new Vector2(22f, 22f);
                    label.offsetMax = new Vector2(-68f, -2f);
                }
                // The tooltip is added only when the row is bound and a tooltip prefab exists.
                if (busy != null && FriendsWindow.TooltipPrefab() != null)
                {
                    UITooltip tip = row.gameObject.AddComponent<UITooltip>();
                    tip.m_tooltipPrefab = FriendsWindow.TooltipPrefab();
                    tip.m_text = string.Format(Texts.Get(S.CharacterBusy), busy);
                }
            }
            GameObject portraitGo = new("portrait", typeof(RectTransform));
            portraitGo.transform.SetParent(row.transform, false);
            Image portrait = portraitGo.AddComponent<Image>();
            portrait.preserveAspect = true;
            portrait.raycastTarget = false;
            portraitGo.AddComponent<LayoutElement>().ignoreLayout = true;
            RectTransform r = (RectTransform)portraitGo.transform;
            r.pivot = r.anchorMin = r.anchorMax = new Vector2(0f, 0.5f);
            r.anchoredPosition = new Vector2(6f, 0f);
            // The portrait fills 6..72 of the row's left side, which is why the label starts at
            // 84.
            r.sizeDelta = new Vector2(66f, 84f);
            // A cached texture is used at once; otherwise the sprite stays null until
            // RenderPortraits fills it.
            if (portraits.TryGetValue(Key(profile), out Texture2D tex))
                portrait.sprite = Sprite.Create(tex,
                    new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            row.onClick.AddListener(() => Choose(at));
            removes.Add(RemoveButton(row, at, text));
            entries.Add((profile, row, portrait, text));
        }
    }

    private const float RemoveSize = 30f;

    /// <summary>
    /// Parallel to entries: remove button i belongs to row i.
    /// </summary>
    private readonly List<(Button button, UITooltip tooltip)> removes = new();

    private (Button button, UITooltip tooltip) RemoveButton(Button card, int at, TMP_Text label)
    {
        Button remove = FriendsWindow.CloneButton(
            menu.m_csNewButton != null ? menu.m_csNewButton : menu.m_csStartButton,
            card.transform, "remove", "×");
        remove.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        RectTransform rt = (RectTransform)remove.transform;
        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(1f, 0.5f);
        rt.anchoredPosition = new Vector2(-6f, 0f);
        rt.sizeDelta = new Vector2(RemoveSize, RemoveSize);
        // -6 - 30 - 6 = -42. A label that reaches closer than that to the right edge (default -8)
        // is pulled back to -42; the icon's -68 already clears it.
        if (label != null && label.rectTransform.offsetMax.x > -6f - RemoveSize - 6f)
            label.rectTransform.offsetMax = new Vector2(-42f, label.rectTransform.offsetMax.y);
        TMP_Text text = remove.GetComponentInChildren<TMP_Text>(true);
        if (text != null)
        {
            RectTransform tr = text.rectTransform;
            tr.anchorMin = Vector2.zero;
            tr.anchorMax = Vector2.one;
            tr.pivot = new Vector2(0.5f, 0.5f);
            tr.offsetMax = tr.offsetMin = Vector2.zero;
            text.enableAutoSizing = false;
            text.fontSize = 22f;
            text.alignment = TextAlignmentOptions.Center;
            text.overflowMode = TextOverflowModes.Overflow;
        }
        UITooltip tip = null;
        if (FriendsWindow.TooltipPrefab() != null)
        {
            tip = remove.gameObject.AddComponent<UITooltip>();
            tip.m_tooltipPrefab = FriendsWindow.TooltipPrefab();
            tip.m_text = Texts.Get(S.RemoveCharacter);
        }
        remove.onClick.AddListener(() => Remove(at));
        return (remove, tip);
    }

    private string RemoveBlocked(int i, int selected)
    {
        // Returns the reason removal is blocked, or null. All rows are blocked while joining,
        // loading or starting a world; in a real party only the selected character is.
        if (Party.Joining || WorldLoad.Active || startingOf.Invoke(menu)) return Texts.Get(S.RemoveBusy);
        if (Party.Real && i == selected) return Texts.Get(S.RemoveInParty);
        return null;
    }

    // OnCharacterRemove acts on the game's own selection, so ours is set to
    // match before it runs.
    private void Remove(int at)
    {
        // Checked again at click time, because the buttons were last updated in an earlier frame.
        if (RemoveBlocked(at, indexOf.Invoke(menu)) != null) return;
        Choose(at);
        menu.OnCharacterRemove();
    }

    /// <summary>
    /// Last applied (busy, selected, count); null forces the next UpdateRemoves to refresh every
    /// button.
    /// </summary>
    private (bool busy, int selected, int count)? removeState;

    private void UpdateRemoves(int selected)
    {
        // Outside a real party the selection folds to -1, so changing selection alone triggers no
        // refresh there.
        var state = (Party.Joining || WorldLoad.Active || startingOf.Invoke(menu),
                     Party.Real ? selected : -1, removes.Count);
        if (state.Equals(removeState)) return;
        removeState = state;
        for (int i = 0; i < removes.Count; i++)
        {
            string why = RemoveBlocked(i, selected);
            removes[i].button.interactable = why == null;
            TMP_Text text = removes[i].button.GetComponentInChildren<TMP_Text>(true);
            // Blocked buttons stay visible but dimmed to 40%, and their tooltip shows the reason.
            if (text != null) text.alpha = why == null ? 1f : 0.4f;
            if (removes[i].tooltip != null)
                removes[i].tooltip.m_text = why ?? Texts.Get(S.RemoveCharacter);
        }
    }

    private void Choose(int index)
    {
        var traverse = Traverse.Create(menu);
        // Sets the game's private selection, then calls its private UpdateCharacterList. The next
        // LateUpdate sees the new index and marks and scrolls to it.
        traverse.Field("m_profileIndex").SetValue(index);
        traverse.Method("UpdateCharacterList").GetValue();
    }

    private void Mark(int index)
    {
        // The selected row turns orange and the rest beige; an index of -1 leaves all rows beige.
        for (int i = 0; i < entries.Count; i++)
            if (entries[i].text != null)
                entries[i].text.color = i == index ? new Color(1f, 0.75f, 0.3f) : MenuUi.Beige;
    }

    private Sprite SourceIcon(FileHelpers.FileSource source)
    {
        // The sprite comes from the game's own file-source widget, from a child named for the
        // source kind; null when unsupported or not found.
        if (menu.m_csFileSource == null || !FileHelpers.CloudAndLocalStorageSupported) return null;
        string name = FileSourceHelper.IsCloud(source) ? "source_cloud"
                      : FileSourceHelper.IsLegacy(source) ? "source_legacy" : "source_local";
        Transform img = menu.m_csFileSource.transform.Find(name);
        Image image = img != null ? img.GetComponentInChildren<Image>(true) : null;
        return image != null ? image.sprite : null;
    }

    private Button Button(RectTransform parent, string text, float height)
    {
        // Clones the game's new-character button, or the start button when it is absent, at a
        // fixed height.
        Button source = menu.m_csNewButton != null ? menu.m_csNewButton : menu.m_csStartButton;
        Button button = FriendsWindow.CloneButton(source, parent, "button", text);
        LayoutElement layout = button.gameObject.AddComponent<LayoutElement>();
        layout.preferredHeight = height;
        layout.minHeight = height;
        return button;
    }

    private static string BoundWorld(PlayerProfile profile)
    {
        try
        {
            // Bindings are read only when a plugin with that GUID is loaded.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("local.valheim.adminmenu"))
                return null;
            string directory = Path.Combine(Path.Combine(Paths.ConfigPath, "AdminMenu.characters"), "bindings");
            string file = Path.Combine(directory, Sha(profile.GetFilename() ?? "") + ".bind");
            // Looks up the SHA-256 of the profile's file name first, then the player ID as 16
            // lowercase hex digits.
            if (!File.Exists(file)) file = Path.Combine(
                directory, "id-" + profile.GetPlayerID().ToString("x16") + ".bind");
            if (!File.Exists(file)) return null;
            byte[] raw = File.ReadAllBytes(file);
            // Returns "?" for a file too short to hold data past the 40-byte prefix, for an empty
            // name and for any error. It returns null only when no binding file exists.
            if (raw.Length <= 40) return "?";
            byte[] data = new byte[raw.Length - 40];
            Array.Copy(raw, 40, data, 0, data.Length);
            ZPackage package = new(data);
            package.ReadLong(); package.ReadLong();
            string name = package.ReadString();
            return string.IsNullOrEmpty(name) ? "?" : name;
        }
        catch { return "?"; }
    }

    private static string Sha(string text)
    {
        using SHA256 sha = SHA256.Create();
        // Lowercase hex SHA-256 of the UTF-8 text, 64 characters.
        return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)))
            .Replace("-", "").ToLowerInvariant();
    }
    /// <summary>
    /// The file source is part of the key, so the same file name in cloud and local storage gets
    /// separate portraits.
    /// </summary>
    private static string Key(PlayerProfile p) => p.GetFilename() + "|" + p.m_fileSource;

    // The portrait a member showed when last seen.
    internal static Sprite MemberPortrait(ulong id) =>
        memberPortraits.TryGetValue(id, out var entry) ? entry.sprite : null;

    // The character that is actually in game. The player list asks Steam, which can
    // still name the previous life until its next status push.
    internal static Sprite OwnPortrait(PlayerProfile profile)
    {
        // One sprite is reused until the profile's cached texture changes, so repeated calls don't
        // create new sprites.
        if (profile == null || !portraits.TryGetValue(Key(profile), out Texture2D texture) || texture == null) return null;
        if (texture != ownTexture)
        {
            ownTexture = texture;
            ownSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f));
        }
        return ownSprite;
    }
    private static Sprite ownSprite;
    private static Texture2D ownTexture;

    /// <summary>
    /// Incremented on every member portrait change, so readers can detect updates by comparing
    /// values.
    /// </summary>
    internal static int MemberRevision;
    /// <summary>
    /// Each sprite is stored with the look it was rendered from. A failed render stores null and is
    /// not retried until the look changes.
    /// </summary>
    private static readonly Dictionary<ulong, (string look, Sprite sprite)> memberPortraits = new();

    private void RenderMember()
    {
        // Renders at most one member per call, skipping self, members without a look and members
        // whose look is unchanged.
        if (!Party.Real) return;
        foreach (Party.Member member in Party.Members)
        {
            if (member.Id == Friends.Me || string.IsNullOrEmpty(member.Look)) continue;
            if (memberPortraits.TryGetValue(member.Id.m_SteamID, out var cached) && cached.look == member.Look)
                continue;
            string look = member.Look;
            Texture2D image = null;
            try { image = Render(player => PartyLook.Apply(player.GetComponent<VisEquipment>(), look)); }
            catch (Exception e) { Plugin.Debug("member portrait: " + e.Message); }
            Sprite sprite = image != null ? Sprite.Create(
                image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f)) : null;
            memberPortraits[member.Id.m_SteamID] = (look, sprite);
            MemberRevision++;
            return;
        }
    }

    private IEnumerator RenderPortraits()
    {
        rendering = true;
        // Iterates a copy, since Fill may rebuild entries while the coroutine is suspended.
        foreach (var entry in entries.ToList())
        {
            // Stops once the component is destroyed (Unity's null check) or the window is hidden.
            if (this == null || !shown) break;
            if (entry.image == null || entry.image.sprite != null) continue;
            if (!portraits.TryGetValue(Key(entry.profile), out Texture2D image))
            {
                try
                {
                    PlayerProfile profile = entry.profile;
                    image = Render(player => profile.LoadPlayerData(player));
                }
                catch (Exception e) { Plugin.Debug("portrait: " + e.Message); image = null; }
                if (image != null) portraits[Key(entry.profile)] = image;
            }
            if (image != null && entry.image != null)
                entry.image.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height),
                    new Vector2(0.5f, 0.5f));
            else if (entry.image != null) entry.image.enabled = false;
            // Yields after every row, so rendering is spread over frames.
            yield return null;
        }
        rendering = false;
    }

    // The portrait camera sees only layer 31 and renders only onto its own texture.
    private Texture2D Render(Action<Player> dress)
    {
        // Spawns the player prefab at the preview point with network view init turned off; the
        // flag is restored even if Instantiate throws. It removes the rigidbody, applies the dress
        // callback, then forces one visual and animator update so the pose and gear are current
        // before the render. The caller owns the returned texture.
        Transform stage = menu.m_characterPreviewPoint;
        GameObject actor = null, cameraObject = null;
        RenderTexture target = null;
        try
        {
            ZNetView.m_forceDisableInit = true;
            try { actor = Instantiate(menu.m_playerPrefab, stage.position, stage.rotation); }
            finally { ZNetView.m_forceDisableInit = false; }
            DestroyImmediate(actor.GetComponent<Rigidbody>());
            Player player = actor.GetComponent<Player>();
            dress(player);
            VisEquipment visual = actor.GetComponent<VisEquipment>();
            if (visual != null) Traverse.Create(visual).Method("UpdateVisuals").GetValue();
            foreach (Animator animator in actor.GetComponentsInChildren<Animator>())
            { animator.updateMode = AnimatorUpdateMode.Normal; animator.Update(0f); }
            // Every child moves to layer 31, the only layer the camera sees.
            foreach (Transform t in actor.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = 31;
            Transform head = Traverse.Create(player).Field("m_head").GetValue<Transform>();
            // Aims 45% of the way from the head, or 1.65 above the root, toward 1 unit above the
            // feet. Example: head at 1.65 gives a focus height of 1.3575.
            Vector3 focus = Vector3.Lerp(head != null ? head.position : actor.transform.position + Vector3.up * 1.65f,
                actor.transform.position + Vector3.up, 0.45f);
            cameraObject = new GameObject("SteamFriends portrait camera");
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.enabled = false;
            camera.cullingMask = 1 << 31;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = new Color(0.16f, 0.12f, 0.08f, 1f);
            camera.fieldOfView = 30f;
            camera.nearClipPlane = 0.05f;
            camera.farClipPlane = 10f;
            camera.aspect = (float)PortraitWidth / PortraitHeight;
            // The camera sits 1.9 units from the focus, in front of the actor and a quarter turned
            // to its right, and 0.1 higher.
            cameraObject.transform.position = focus + (actor.transform.forward + actor.transform.right * 0.25f)
                .normalized * 1.9f + Vector3.up * 0.10f;
            cameraObject.transform.LookAt(focus);
            target = RenderTexture.GetTemporary(PortraitWidth, PortraitHeight, 24);
            camera.targetTexture = target;
            camera.Render();
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = target;
            Texture2D portrait = new(PortraitWidth, PortraitHeight, TextureFormat.RGB24, false) { name = "SteamFriends portrait" };
            portrait.ReadPixels(new Rect(0, 0, PortraitWidth, PortraitHeight), 0, 0);
            portrait.Apply(false, false);
            // The previously active render texture is restored after the pixels are read.
            RenderTexture.active = previous;
            return portrait;
        }
        finally
        {
            // Runs on success and on error: the temporary texture is released and the camera and
            // actor are destroyed.
            if (target != null) RenderTexture.ReleaseTemporary(target);
            if (cameraObject != null) DestroyImmediate(cameraObject);
            if (actor != null) DestroyImmediate(actor);
        }
    }
}
