using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

namespace SteamFriendsTab
{
    /// <summary>
    /// The team bar on the left edge of the hud - portrait, name, hp, stamina, eitr, distance,
    /// direction and biome of each teammate. Built in code from the game's own sprites and
    /// fonts, reading live state from Team and the party / friends lists.
    /// </summary>
    internal sealed class TeamBar : MonoBehaviour
    {
        const float Width = 300f, RowHeight = 62f, Portrait = 46f, Right = 78f;

        sealed class Row
        {
            public GameObject Go;
            public GameObject Line;
            public Image Avatar, Arrow, Host, Glow;
            public TMP_Text Name, Status, Distance, Biome;
            public RectTransform Health, Stamina, Eitr;
            public GameObject HealthBack, StaminaBack, EitrBack;
            public int ShownDistance = -1;
            // The biome lookup is the one expensive thing this bar does, so it runs once a second.
            public string ShownBiome;
            public string ShownStatus;
            public float NextBiome;
        }

        RectTransform root;
        TMP_Text title, count;
        readonly Dictionary<ulong, Row> rows = new Dictionary<ulong, Row>();
        GameObject header;
        Image panel;
        string shownCount;
        int seen = -1, seenFriends = -1, seenPortraits = -1;
        TMP_FontAsset font, titleFont;
        Sprite arrow, host;
        Sprite healthSprite, staminaSprite, eitrSprite;
        Color healthColor = new Color(0.8f, 0.15f, 0.12f);
        Color staminaColor = new Color(0.95f, 0.75f, 0.2f);
        Color eitrColor = new Color(0.55f, 0.45f, 0.95f);
        bool pieces;

        void Awake()
        {
            root = (RectTransform)transform;
            // Anchored on the left edge, a little above the middle.
            root.anchorMin = root.anchorMax = root.pivot = new Vector2(0f, 0.5f);
            root.anchoredPosition = new Vector2(16f, 40f);
            root.sizeDelta = new Vector2(Width, 10f);

            // The content owns the height; the rows are stacked and the panel grows with them.
            var layout = gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(14, 14, 10, 14);
            layout.spacing = 0f;
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            var fit = gameObject.AddComponent<ContentSizeFitter>();
            // The height follows the content. With three rows it is 10 + 28 + 3 × 62 + 14 = 238.
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The panel behind everything in the bar.
            panel = gameObject.AddComponent<Image>();
            // Nothing in the bar takes raycasts, so it never blocks clicks on the hud or the world
            // behind it.
            panel.raycastTarget = false;
            panel.enabled = false;
        }

        void Pieces()
        {
            if (pieces) return;
            // The flag is set before any lookup, so the search runs at most once. A sprite or font
            // not loaded by then stays null, and its fallback is kept for the life of the bar.
            pieces = true;
            // This returns every loaded sprite, inactive and unused ones included. It is a costly
            // call, which is why it is made only once.
            var everything = Resources.FindObjectsOfTypeAll<Sprite>();

            // The wood panel the vanilla windows are made of.
            var wood = everything.FirstOrDefault(s => s.name == "woodpanel_320x320" && s.border != Vector4.zero)
                    ?? everything.FirstOrDefault(s => s.name == "woodpanel_512x512" && s.border != Vector4.zero);
            var looks = InventoryGui.instance && InventoryGui.instance.m_player ? InventoryGui.instance.m_player.GetComponent<Image>() : null;
            if (looks != null && looks.sprite != null)
            {
                // Use the window's own wood: the same sprite, tiling and tint as the inventory.
                panel.sprite = looks.sprite;
                panel.type = looks.type;
                panel.material = looks.material;
                panel.color = looks.color;
            }
            else if (wood != null)
            {
                panel.sprite = wood;
                panel.type = Image.Type.Sliced;
                panel.color = new Color(0.4f, 0.34f, 0.29f, 0.95f);
            }
            else panel.color = new Color(0.13f, 0.1f, 0.07f, 0.92f);

            // The font of the other menus - the game builds them with Averia, an asset of its own.
            var fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            var hud = Hud.instance;
            var fallback = hud ? hud.GetComponentInChildren<TMP_Text>(true) : null;
            // The font the health number of the hud is drawn with, if there is one.
            font = hud && hud.m_healthText && hud.m_healthText.font
                ? hud.m_healthText.font
                : (fonts.FirstOrDefault(f => f.name.StartsWith("Averia") && f.name.Contains("Bold"))
                   ?? fonts.FirstOrDefault(f => f.name.StartsWith("Averia")) ?? fallback?.font);
            titleFont = font;

            if (hud != null)
            {
                // The sprite and the tint of each of the hud's own bars.
                Take(hud.m_healthBarFast, ref healthSprite, ref healthColor);
                Take(hud.m_staminaBar2Fast, ref staminaSprite, ref staminaColor);
                Take(hud.m_eitrBarFast, ref eitrSprite, ref eitrColor);
            }
            // The pin of the minimap points north, so it is turned by where we are looking.
            if (Minimap.instance && Minimap.instance.m_smallMarker)
                arrow = Minimap.instance.m_smallMarker.GetComponent<Image>()?.sprite;

            // The crown of the friends list marks the host - the same mark over the portrait.
            foreach (var entry in Resources.FindObjectsOfTypeAll<Valheim.UI.SessionPlayerListEntry>())
            {
                // The first list entry whose private host icon has a sprite wins. With none, host
                // stays null and rows are built without a crown.
                var icon = Traverse.Create(entry).Field("_hostIcon").GetValue<Image>();
                if (icon && icon.sprite) { host = icon.sprite; break; }
            }

            BuildHeader();
        }

        /// The sprite and the color of one of the hud's own bars.
        static void Take(GuiBar bar, ref Sprite sprite, ref Color color)
        {
            var image = bar && bar.m_bar ? bar.m_bar.GetComponent<Image>() : null;
            // A missing hud bar leaves the default sprite and color untouched.
            if (image == null) return;
            sprite = image.sprite;
            color = image.color;
        }

        void BuildHeader()
        {
            // One block above the rows and inside the panel - the team name and its size.
            // It is the first child of the panel.
            header = new GameObject("title", typeof(RectTransform));
            header.transform.SetParent(transform, false);
            header.transform.SetAsFirstSibling();
            header.AddComponent<LayoutElement>().preferredHeight = 28f;

            title = Text((RectTransform)header.transform, "title", titleFont, 18f, TextAlignmentOptions.Left, new Color(1f, 0.75f, 0.3f));
            // The title stops 70 short of the right edge, leaving room for the count.
            Stretch(title.rectTransform, new Vector2(4f, 0f), new Vector2(-70f, 0f));

            count = Text((RectTransform)header.transform, "count", titleFont, 17f, TextAlignmentOptions.Right, new Color(1f, 0.92f, 0.78f));
            Stretch(count.rectTransform, new Vector2(0f, 0f), new Vector2(-4f, 0f));
        }

        void Update()
        {
            bool wanted = Plugin.TeamBar.Value && Team.Shown;

            // The size is live, not set once - the setting can change while the bar is shown.
            float scale = Plugin.TeamScale.Value;
            // The small tolerance keeps the scale from being reassigned every frame when it has
            // not changed.
            if (Mathf.Abs(root.localScale.x - scale) > 0.001f)
                root.localScale = new Vector3(scale, scale, 1f);

            if (!wanted)
            {
                // Clearing only when something is shown stops a hidden bar from doing this work
                // every frame.
                if (rows.Count > 0 || panel.enabled) Clear();
                return;
            }

            // Pieces has to come before Sync. Make reads the font, bar sprites and crown sprite it
            // collects, and a row built earlier would keep the missing pieces.
            Pieces();
            panel.enabled = true;
            if (header != null && !header.activeSelf) header.SetActive(true);

            // Sync runs only when the team, the friends list or the portraits have changed.
            // Everything else below is refreshed every frame from live values.
            if (Team.Revision != seen || Friends.Revision != seenFriends || CharacterMenu.MemberRevision != seenPortraits)
                Sync();

            var me = Player.m_localPlayer;
            var cam = GameCamera.instance ? GameCamera.instance.transform : null;

            // Your own row first.
            if (rows.TryGetValue(Friends.Me.m_SteamID, out var mine))
            {
                Bars(mine, me.GetHealth(), me.GetMaxHealth(), me.GetStamina(), me.GetMaxStamina(), me.GetEitr(), me.GetMaxEitr());
                Place(mine, me.transform.position, Vector3.zero, cam, true);
                Status(mine, true);
            }

            // A mate with no row yet is skipped until the next Sync makes one.
            foreach (var m in Team.Mates)
            {
                if (!rows.TryGetValue(m.Id.m_SteamID, out var row)) continue;
                Bars(row, m.Health, m.MaxHealth, m.Stamina, m.MaxStamina, m.Eitr, m.MaxEitr);
                Place(row, m.Position, m.Position - me.transform.position, cam, false);
                // A teammate counts as here if their state was heard within 3 seconds, measured in
                // unscaled time so a paused game does not age it. Heard 2.5 s ago is here; 3.5 s
                // ago is lost.
                Status(row, Time.unscaledTime - m.Heard < 3f);
            }
        }

        void Bars(Row row, float health, float maxHealth, float stamina, float maxStamina, float eitr, float maxEitr)
        {
            Bar(row.Health, row.HealthBack, Plugin.TeamHealth.Value, health, maxHealth);
            Bar(row.Stamina, row.StaminaBack, Plugin.TeamStamina.Value, stamina, maxStamina);
            // With a maximum eitr of zero the eitr bar is hidden, so players without eitr show
            // only two bars.
            Bar(row.Eitr, row.EitrBack, Plugin.TeamEitr.Value && maxEitr > 0f, eitr, maxEitr);
        }

        void Place(Row row, Vector3 position, Vector3 to, Transform cam, bool own)
        {
            bool wanted = Plugin.TeamDistance.Value;
            if (row.Distance.gameObject.activeSelf != wanted) row.Distance.gameObject.SetActive(wanted);
            // Your own row always reads 0 m. For a teammate at an offset of (3, 0, 4) this is 5 m.
            int meters = own ? 0 : Mathf.RoundToInt(to.magnitude);
            // The text is rewritten only when the whole metre changes, so the text is not rebuilt
            // every frame.
            if (meters != row.ShownDistance) { row.ShownDistance = meters; row.Distance.text = meters + " m"; }

            bool pointing = Plugin.TeamDirection.Value && !own && cam != null;
            if (row.Arrow.gameObject.activeSelf != pointing) row.Arrow.gameObject.SetActive(pointing);
            if (pointing)
            {
                // Both vectors are flattened onto the ground, so camera pitch and height
                // differences do not tilt the angle.
                var flat = Vector3.ProjectOnPlane(cam.forward, Vector3.up);
                var toward = Vector3.ProjectOnPlane(to, Vector3.up);
                // A teammate under 0.1 m away horizontally (squared length 0.01) has no usable
                // direction, so the pin points straight up.
                float degrees = toward.sqrMagnitude < 0.01f ? 0f : Vector3.SignedAngle(flat, toward, Vector3.up);
                // The pin points up, so it is spun toward the teammate.
                row.Arrow.rectTransform.localEulerAngles = new Vector3(0f, 0f, -degrees);
            }

            // The biome by the world's own lookup, the same word the map shows. Both the string
            // and the check happen no more than once a second.
            if (Time.unscaledTime < row.NextBiome) return;
            // Each row keeps its own timer, so rows stay on their own one-second cycles.
            row.NextBiome = Time.unscaledTime + 1f;
            string name = "";
            // The key is built from the lowercased biome name, so Meadows becomes
            // "$biome_meadows". Any exception leaves the biome text empty.
            try { var world = WorldGenerator.instance; if (world != null) name = Localization.instance.Localize("$biome_" + world.GetBiome(position).ToString().ToLower()); }
            catch { name = ""; }
            if (name != row.ShownBiome) { row.ShownBiome = name; row.Biome.text = name; }
        }

        void Status(Row row, bool here)
        {
            string word = here ? Texts.Get(S.TeamHere) : Texts.Get(S.TeamLost);
            // The word is compared rather than the flag, so a language change shows up on the next
            // frame.
            if (word == row.ShownStatus) return;
            row.ShownStatus = word;
            row.Status.text = word;
            row.Status.color = here ? new Color(0.55f, 0.85f, 0.35f) : new Color(0.6f, 0.6f, 0.6f);
        }

        static void Bar(RectTransform fill, GameObject back, bool on, float value, float max)
        {
            if (back.activeSelf != on) back.SetActive(on);
            if (!on) return;
            // A maximum of zero or less shows an empty bar. Otherwise 30 of 120 gives 0.25, and
            // values above the maximum stay full.
            float ratio = max > 0f ? Mathf.Clamp01(value / max) : 0f;
            // The fill's right anchor is the ratio, so its width follows the value.
            if (Mathf.Abs(fill.anchorMax.x - ratio) > 0.002f) fill.anchorMax = new Vector2(ratio, 1f);
        }

        void Sync()
        {
            // The revisions are stored first, so a change that arrives while the rows are being
            // built is picked up by the next Sync.
            seen = Team.Revision;
            seenFriends = Friends.Revision;
            seenPortraits = CharacterMenu.MemberRevision;

            // You first, then the rest of the team.
            var me = Friends.Me;
            var members = new List<(ulong id, CSteamID steam, string character)>
            {
                (me.m_SteamID, me, Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerName() : null)
            };
            // Only your own team is "mate" - a stranger passing them in your party is not.
            foreach (var m in Team.Mates) members.Add((m.Id.m_SteamID, m.Id, m.Character));

            var wanted = new HashSet<ulong>();
            int index = 0;
            foreach (var (id, steam, character) in members)
            {
                wanted.Add(id);
                // Existing rows are reused, so the cached distance, biome and status of each row
                // survive a Sync.
                if (!rows.TryGetValue(id, out var row)) rows[id] = row = Make(id == me.m_SteamID);
                // Index 0 is kept by the header, which is made before any row.
                row.Go.transform.SetSiblingIndex(1 + index); // after the header
                row.Line.SetActive(index > 0);               // the divider, not above the first
                index++;

                // The Steam name is used when the setting asks for it or when no character name is
                // known.
                row.Name.text = Plugin.TeamSteamName.Value || string.IsNullOrEmpty(character)
                    ? Plugin.NameOf(steam)
                    : character;

                bool host = Party.Members.Any(m => m.Id == steam && m.Host);
                // Host is null on rows made while no crown sprite was found, and those rows show
                // no crown.
                if (row.Host && row.Host.gameObject.activeSelf != host) row.Host.gameObject.SetActive(host);

                // Your own portrait from your own profile, anyone else's from what they sent;
                // the Steam avatar when there is none.
                Sprite portrait = null;
                if (Plugin.TeamPortrait.Value)
                    portrait = id == me.m_SteamID
                        ? CharacterMenu.OwnPortrait(Game.instance ? Game.instance.GetPlayerProfile() : null)
                        : CharacterMenu.MemberPortrait(id);
                var face = portrait ?? Friends.Avatar(steam);
                // With no portrait and no avatar, the row keeps whatever sprite it had.
                if (face != null && row.Avatar.sprite != face) row.Avatar.sprite = face;
            }

            // Keys are collected first because the dictionary cannot be changed while it is being
            // enumerated.
            var gone = new List<ulong>();
            foreach (var old in rows)
                if (!wanted.Contains(old.Key)) gone.Add(old.Key);
            // Destroy takes effect at the end of the frame, but the row leaves the dictionary at
            // once.
            foreach (var id in gone) { Destroy(rows[id].Go); rows.Remove(id); }

            // The rows shown against the larger of the rows and the party.
            int total = Math.Max(rows.Count, Party.Members.Count);
            string now = rows.Count + "/" + total;
            if (now != shownCount) { shownCount = now; count.text = now; }

            // The title is written on every Sync, so it follows the language after the next
            // change.
            if (title) title.text = Texts.Get(S.TeamTitle);
        }

        void Clear()
        {
            foreach (var row in rows.Values) Destroy(row.Go);
            rows.Clear();
            // With -1 the revision check fails on the first frame the bar is wanted again, unless
            // a revision is itself -1, so the rows are rebuilt from scratch.
            seen = seenFriends = seenPortraits = -1;
            shownCount = null; // the next Sync writes it again over the new texts
            panel.enabled = false;
            if (header != null) header.SetActive(false);
        }

        /// <summary>
        /// One row, built once and updated in place.
        /// </summary>
        Row Make(bool own)
        {
            var row = new Row { Go = new GameObject(own ? "you" : "member", typeof(RectTransform)) };
            row.Go.transform.SetParent(transform, false);
            row.Go.AddComponent<LayoutElement>().preferredHeight = RowHeight;

            var r = (RectTransform)row.Go.transform;

            // The divider above the row - a thin gold line between this one and the previous.
            row.Line = new GameObject("line", typeof(RectTransform));
            row.Line.transform.SetParent(r, false);
            var divider = row.Line.AddComponent<Image>();
            divider.color = new Color(0.5f, 0.37f, 0.18f, 0.5f);
            divider.raycastTarget = false;
            var line = (RectTransform)row.Line.transform;
            line.anchorMin = new Vector2(0f, 1f); line.anchorMax = new Vector2(1f, 1f);
            line.pivot = new Vector2(0.5f, 1f);
            line.offsetMin = new Vector2(6f, -1f); line.offsetMax = new Vector2(-6f, 0f);
            // The row's own lit back, so your own row is visibly the one that is yours.
            if (own)
            {
                var lit = new GameObject("glow", typeof(RectTransform));
                lit.transform.SetParent(r, false);
                row.Glow = lit.AddComponent<Image>();
                row.Glow.color = new Color(1f, 0.7f, 0.25f, 0.08f);
                row.Glow.raycastTarget = false;
                var ring = lit.AddComponent<Outline>();
                ring.effectColor = new Color(0.85f, 0.6f, 0.22f, 0.45f);
                ring.effectDistance = new Vector2(1f, -1f);
                Stretch((RectTransform)lit.transform, new Vector2(0f, 3f), new Vector2(0f, -3f));
            }

            // The portrait, in its own dark frame.
            var frame = new GameObject("frame", typeof(RectTransform));
            frame.transform.SetParent(r, false);
            var back = frame.AddComponent<Image>();
            back.color = new Color(0.05f, 0.04f, 0.03f, 0.95f);
            back.raycastTarget = false;
            var frameRing = frame.AddComponent<Outline>();
            frameRing.effectColor = new Color(0.38f, 0.28f, 0.15f, 1f);
            frameRing.effectDistance = new Vector2(1.5f, -1.5f);
            var box = (RectTransform)frame.transform;
            box.pivot = new Vector2(0f, 0.5f); box.anchorMin = box.anchorMax = new Vector2(0f, 0.5f);
            box.anchoredPosition = new Vector2(4f, 0f);
            box.sizeDelta = new Vector2(50f, 50f);

            var face = new GameObject("portrait", typeof(RectTransform));
            face.transform.SetParent(frame.transform, false);
            row.Avatar = face.AddComponent<Image>();
            row.Avatar.raycastTarget = false;
            row.Avatar.preserveAspect = true;
            Stretch((RectTransform)face.transform, new Vector2(2f, 2f), new Vector2(-2f, -2f));
            // The frame ends at 4 + 50 = 54, so text and bars start 8 units clear of it.
            float left = RowHeight; // clear of the portrait frame
            // The crown before the name, the way the friends list marks the host. The sprite
            // comes from that list, so the mark is the game's own too.
            if (host != null)
            {
                var crown = new GameObject("host", typeof(RectTransform));
                crown.transform.SetParent(r, false);
                row.Host = crown.AddComponent<Image>();
                row.Host.sprite = host;
                row.Host.preserveAspect = true;
                row.Host.raycastTarget = false;
                var mark = (RectTransform)crown.transform;
                mark.pivot = new Vector2(0f, 1f); mark.anchorMin = mark.anchorMax = new Vector2(0f, 1f);
                mark.anchoredPosition = new Vector2(left, -6f);
                mark.sizeDelta = new Vector2(16f, 16f);
                // The crown starts hidden; Sync shows it only on the host's row.
                crown.SetActive(false);
            }

            row.Name = Text(r, "name", font, 15f, TextAlignmentOptions.Left, new Color(1f, 0.92f, 0.78f));
            var naming = row.Name.rectTransform;
            naming.anchorMin = new Vector2(0f, 1f); naming.anchorMax = new Vector2(1f, 1f); naming.pivot = new Vector2(0f, 1f);
            // Whenever a crown exists the name moves 20 right: 16 for the crown and 4 of gap.
            // Right (78) is kept free for the distance, arrow and biome block.
            naming.offsetMin = new Vector2(left + (host != null ? 20 : 0), -24f); naming.offsetMax = new Vector2(-Right, -4f);

            row.Status = Text(r, "status", font, 12f, TextAlignmentOptions.Left, new Color(0.55f, 0.85f, 0.35f));
            var status = row.Status.rectTransform;
            status.anchorMin = new Vector2(0f, 1f); status.anchorMax = new Vector2(1f, 1f); status.pivot = new Vector2(0f, 1f);
            status.offsetMin = new Vector2(left, -38f); status.offsetMax = new Vector2(-Right, -24f);

            // hp, then stamina, then eitr - the vanilla order - each as its own thin bar.
            row.Health = MakeBar(r, left, 0, healthSprite, healthColor, out row.HealthBack);
            row.Stamina = MakeBar(r, left, 1, staminaSprite, staminaColor, out row.StaminaBack);
            row.Eitr = MakeBar(r, left, 2, eitrSprite, eitrColor, out row.EitrBack);

            // The divider between the right block (distance, direction, biome) and the left one
            // (name, status, bars).
            var split = new GameObject("divider", typeof(RectTransform));
            split.transform.SetParent(r, false);
            var splitLine = split.AddComponent<Image>();
            splitLine.color = new Color(0.5f, 0.37f, 0.18f, 0.45f);
            splitLine.raycastTarget = false;
            var gap = (RectTransform)split.transform;
            gap.anchorMin = new Vector2(1f, 0f); gap.anchorMax = new Vector2(1f, 1f);
            gap.pivot = new Vector2(0.5f, 0.5f);
            // At -74 the divider sits inside the 78 units reserved on the right, just left of the
            // biome text.
            gap.anchoredPosition = new Vector2(-74f, 0f);
            gap.sizeDelta = new Vector2(1f, -18f);

            // The distance top right, the arrow beside it pointing at the teammate, and the
            // biome line under them.
            row.Distance = Text(r, "distance", font, 14f, TextAlignmentOptions.Left, new Color(1f, 0.92f, 0.78f));
            var distancing = row.Distance.rectTransform;
            distancing.pivot = new Vector2(1f, 1f); distancing.anchorMin = distancing.anchorMax = new Vector2(1f, 1f);
            distancing.anchoredPosition = new Vector2(-4f, -6f);
            distancing.sizeDelta = new Vector2(48f, 22f);

            var pin = new GameObject("arrow", typeof(RectTransform));
            pin.transform.SetParent(r, false);
            row.Arrow = pin.AddComponent<Image>();
            row.Arrow.raycastTarget = false;
            row.Arrow.sprite = arrow; // the minimap marker: the map pin, points north and is turned
            row.Arrow.preserveAspect = true;
            if (arrow == null) row.Arrow.color = new Color(1f, 0.86f, 0.6f); // a plain square if the pin is gone
            var marker = (RectTransform)pin.transform;
            marker.anchorMin = marker.anchorMax = new Vector2(1f, 1f);
            marker.pivot = new Vector2(0.5f, 0.5f);
            marker.anchoredPosition = new Vector2(-60f, -17f);
            marker.sizeDelta = new Vector2(16f, 16f);

            row.Biome = Text(r, "biome", font, 11f, TextAlignmentOptions.Left, new Color(0.75f, 0.85f, 0.55f));
            var biome = row.Biome.rectTransform;
            biome.pivot = new Vector2(1f, 1f); biome.anchorMin = biome.anchorMax = new Vector2(1f, 1f);
            biome.anchoredPosition = new Vector2(-4f, -32f);
            biome.sizeDelta = new Vector2(68f, 18f);

            return row;
        }

        /// <summary>
        /// One thin bar - a dark, outlined back and its fill, tinted and drawn with the hud's
        /// own sprite where there is one. The fill's width is set by the value.
        /// </summary>
        static RectTransform MakeBar(RectTransform row, float left, int index, Sprite sprite, Color color, out GameObject back)
        {
            back = new GameObject("bar" + index, typeof(RectTransform));
            back.transform.SetParent(row, false);
            var dark = back.AddComponent<Image>();
            dark.color = new Color(0f, 0f, 0f, 0.65f);
            dark.raycastTarget = false;
            var ring = back.AddComponent<Outline>();
            ring.effectColor = new Color(0.35f, 0.26f, 0.14f, 1f);
            ring.effectDistance = new Vector2(1f, -1f);
            var box = (RectTransform)back.transform;
            box.anchorMin = new Vector2(0f, 1f); box.anchorMax = new Vector2(1f, 1f); box.pivot = new Vector2(0f, 1f);
            // Each bar is 5 high with a 2 gap. The tops are at -40, -47 and -54, so the third bar
            // ends at -59, inside the 62-unit row.
            box.offsetMin = new Vector2(left, -40 - index * 7 - 5);
            // The bars end 6 short of the right block, at -84.
            box.offsetMax = new Vector2(-Right - 6, -40 - index * 7);

            var fill = new GameObject("fill", typeof(RectTransform));
            fill.transform.SetParent(box, false);
            var tint = fill.AddComponent<Image>();
            tint.raycastTarget = false;
            tint.color = color;
            if (sprite != null)
            {
                tint.sprite = sprite;
                // Only a sprite with a border can be sliced; a borderless one is drawn Simple.
                tint.type = sprite.border != Vector4.zero ? Image.Type.Sliced : Image.Type.Simple;
            }
            var up = (RectTransform)fill.transform;
            // Bar later moves anchorMax.x; the offsets stay zero so the fill spans exactly its
            // anchors.
            up.anchorMin = Vector2.zero; up.anchorMax = new Vector2(1f, 1f); // the width is set by the ratio
            up.offsetMin = up.offsetMax = Vector2.zero;
            return up;
        }

        static void Stretch(RectTransform r, Vector2 min, Vector2 max)
        {
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.pivot = new Vector2(0.5f, 0.5f);
            r.offsetMin = min; r.offsetMax = max;
        }

        TMP_Text Text(RectTransform parent, string name, TMP_FontAsset with, float size, TextAlignmentOptions align, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // The object is kept inactive so the text component's Awake and OnEnable run only at
            // activation, after font, size and style are set.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var text = go.AddComponent<TextMeshProUGUI>();
            if (with != null) text.font = with;
            text.fontSize = size;
            text.alignment = align;
            text.color = color;
            text.raycastTarget = false;
            // With rich text off, a name containing angle brackets is shown as written.
            text.richText = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            // A long name stays on one line and is cut with an ellipsis.
            text.overflowMode = TextOverflowModes.Ellipsis;
            go.SetActive(true); // empty - the next Sync or Update fills it
            return text;
        }
    }
}
