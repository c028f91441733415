/*
 * Builds window parts out of the menu's own assets: shared colours, a wood panel background,
 * scrolling frames, layout stacks, text, buttons and input boxes copied from the menu. Skin asks
 * FindPanel for a background sprite, which is kept in static fields so later windows reuse it.
 * Each builder attaches to a parent RectTransform and sets a LayoutElement or layout group, so the
 * parent's layout group does the sizing. Scrolling makes the content column that Fit later
 * measures to size the frame. Input registers every copied field in Fields, which Typing polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SteamFriendsTab
{
    internal static class MenuUi
    {
        internal static readonly Color Orange = new Color(1f, 0.63f, 0.24f);
        internal static readonly Color Beige = new Color(0.95f, 0.86f, 0.65f);
        internal static readonly Color Green = new Color(0.56f, 0.82f, 0.31f);

        /// <summary>
        /// Every input field built by Input; Typing prunes destroyed ones before checking focus.
        /// </summary>
        internal static readonly HashSet<TMP_InputField> Fields =
            new HashSet<TMP_InputField>();

        /// <summary>
        /// Unscaled time of the last Typing read that found a focused field; -1 until one is found.
        /// </summary>
        private static float typedAt = -1f;

        /// <summary>
        /// False when the menu or its new-character panel is null; otherwise true while that panel
        /// is active in the hierarchy.
        /// </summary>
        internal static bool GameBusy(FejdStartup menu)
        {
            return menu != null && menu.m_newCharacterPanel != null && menu.m_newCharacterPanel.activeInHierarchy;
        }

        /// <summary>
        /// Stays true for 0.25 s of unscaled time after the last read that saw focus: focus seen at
        /// 10.0 s, then a read at 10.2 s still returns true and one at 10.3 s returns false.
        /// </summary>
        internal static bool Typing
        {
            get
            {
                // Destroyed Unity objects compare equal to null, so this drops fields that no
                // longer exist and keeps the set from growing.
                Fields.RemoveWhere(f => f == null);
                if (Fields.Any(f => f.isFocused))
                {
                    typedAt = Time.unscaledTime;
                    return true;
                }
                return typedAt >= 0f && Time.unscaledTime - typedAt < 0.25f;
            }
        }

        /// <summary>
        /// Any closing noparse tag inside the text, in any letter case, is removed first, and again
        /// until none is left (a removed one can join its neighbours into another), so the text
        /// cannot end the wrapper early and have the rest read as rich-text tags.
        /// </summary>
        internal static string Plain(string text)
        {
            string s = text ?? "", was;
            // Example: "</no</noparse>parse>" loses its inner tag on the first pass and the joined
            // remainder on the second; a third pass changes nothing and ends the loop. Null input
            // yields an empty wrapper.
            do { was = s; s = Regex.Replace(s, "</noparse>", "", RegexOptions.IgnoreCase); } while (s != was);
            return "<noparse>" + s + "</noparse>";
        }

        // The label TMP inside one of the menu's buttons.
        internal static TMP_Text Label(Button b)
        {
            // Inactive children are searched too; null when the button holds no TMP text.
            return b.GetComponentInChildren<TMP_Text>(true);
        }

        // --- the menu's own surfaces ------------------------------------------

        // The window background: the earliest listed wood panel sprite found
        // on the menu, on the settings prefab or among all loaded sprites.
        private static readonly string[] Panels = { "woodpanel_512x512", "woodpanel_settings", "woodpanel_password", "woodpanel_serverlist", "woodpanel_320x320" };
        /// <summary>
        /// Cached result of FindPanel, the sprite and the Image it came from; panelSource stays
        /// null when the sprite came from the loaded-sprite search.
        /// </summary>
        private static Image panelSource;
        private static Sprite panelSprite;

        /// <summary>
        /// Ranks each sprite by its index in Panels and keeps the lowest; best starts past the end,
        /// so the first listed name seen wins. Example: the menu yields "woodpanel_serverlist" (3),
        /// then the loaded sprites yield "woodpanel_512x512" (0), which replaces it and clears the
        /// source.
        /// </summary>
        private static void FindPanel(FejdStartup menu)
        {
            // With a sprite cached this returns at once; when none was found, every call searches
            // again.
            if (panelSprite != null)
                return;
            var best = Panels.Length;
            void Take(Sprite s, Image from)
            {
                if (s == null)
                    return;
                var i = Array.IndexOf(Panels, s.name);
                // Unlisted names and ranks no better than the current pick are ignored, so among
                // equal ranks the first seen is kept.
                if (i < 0 || i >= best)
                    return;
                best = i;
                panelSprite = s;
                panelSource = from;
            }
            foreach (var image in menu.GetComponentsInChildren<Image>(true))
                Take(image.sprite, image);
            if (menu.m_settingsPrefab != null)
                foreach (var image in menu.m_settingsPrefab.GetComponentsInChildren<Image>(true))
                    Take(image.sprite, image);
            // The loaded-sprite search runs only while the first listed name is still missing.
            if (best > 0)
                foreach (var sprite in Resources.FindObjectsOfTypeAll<Sprite>())
                    Take(sprite, null);
            // Keeps the source image only while it still shows the cached sprite, since Skin
            // copies its colour and material.
            if (panelSprite != null && panelSource != null && panelSource.sprite != panelSprite)
                panelSource = null;
            Plugin.Debug("menu: window background " + (panelSprite != null ? panelSprite.name : "(the character screen's)"));
        }

        /// <summary>
        /// Adds an Image to target. A found panel sprite is used sliced when it has borders, so its
        /// edges keep their size when stretched. Without one it copies the sprite, type and colour
        /// from the first of the menu's two panels that has a usable image, and failing that uses a
        /// flat translucent colour.
        /// </summary>
        internal static Image Skin(FejdStartup menu, GameObject target)
        {
            var image = target.AddComponent<Image>();
            FindPanel(menu);
            if (panelSprite != null)
            {
                image.sprite = panelSprite;
                image.type = panelSprite.border != Vector4.zero ? Image.Type.Sliced : Image.Type.Simple;
                if (panelSource != null)
                {
                    image.color = panelSource.color;
                    image.material = panelSource.material;
                }
                return image;
            }
            Image panel = null;
            foreach (var go in new[] { menu.m_selectCharacterPanel, menu.m_startGamePanel })
            {
                if (go == null)
                    continue;
                var own = go.GetComponent<Image>();
                // A panel's own Image wins when it has a sprite; otherwise the first child Image
                // with a sprite wider than 300 units, so narrower images are passed over.
                panel = own != null && own.sprite != null ? own
                    : go.GetComponentsInChildren<Image>(true).FirstOrDefault(i => i.sprite != null && i.rectTransform.rect.width > 300f);
                if (panel != null)
                    break;
            }
            if (panel != null)
            {
                image.sprite = panel.sprite;
                image.type = panel.type;
                image.color = panel.color;
            }
            else
            {
                image.color = new Color(0.13f, 0.1f, 0.07f, 0.94f);
            }
            return image;
        }

        // A clipping frame with a vertically scrolling content column.
        internal static RectTransform Scrolling(RectTransform frame, out ScrollRect scroll, int padding = 12)
        {
            frame.gameObject.AddComponent<RectMask2D>();
            var content = new GameObject("content", typeof(RectTransform)).transform as RectTransform;
            content.SetParent(frame, false);
            // Anchored across the top with its pivot at the top, so as the fitter grows the column
            // it extends downward from the frame's top edge.
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = new Vector2(1, 1);
            content.pivot = new Vector2(0.5f, 1);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;
            // AddComponent returns the group to set padding on; the next line fetches that same
            // component to set the rest.
            content.gameObject.AddComponent<VerticalLayoutGroup>().padding = new RectOffset(padding, padding, padding, padding);
            var list = content.GetComponent<VerticalLayoutGroup>();
            list.spacing = 6;
            list.childControlWidth = list.childControlHeight = true;
            list.childForceExpandWidth = true;
            list.childForceExpandHeight = false;
            // The fitter sets the column's height to the group's preferred height, which gives
            // ScrollRect its range to scroll.
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll = frame.gameObject.AddComponent<ScrollRect>();
            scroll.content = content;
            // The frame is its own viewport, clipped by the RectMask2D added above.
            scroll.viewport = frame;
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40;
            return content;
        }

        // Sizes the frame's height to its content, up to a share of the
        // screen, and scrolls whatever does not fit.
        internal static void Fit(RectTransform frame, RectTransform content, ScrollRect scroll, float share, float margin)
        {
            // Does nothing when content is null or the frame is inactive.
            if (content == null || !frame.gameObject.activeInHierarchy)
                return;
            var height = LayoutUtility.GetPreferredHeight(content);
            var canvas = frame.GetComponentInParent<Canvas>();
            var root = canvas != null ? (RectTransform)canvas.rootCanvas.transform : null;
            // Converts the root canvas height into the frame's local units through world scales,
            // then takes share of it less margin. Example: root 1080 at scale 1, frame scale 1,
            // share 0.7, margin 40 gives 716; with no canvas the limit is 600.
            var limit = root != null
                ? root.rect.height * root.lossyScale.y / Mathf.Max(0.0001f, frame.lossyScale.y) * share - margin
                : 600f;
            // The floor is 40, and the limit is never taken below 160. With limit 716, content
            // preferring 900 gets 716 and scrolls, and content preferring 20 gets 40.
            var wanted = Mathf.Clamp(height, 40f, Mathf.Max(160f, limit));
            // Writes only when the height changes by more than half a unit, so repeated calls with
            // the same content leave the frame alone.
            if (Mathf.Abs(frame.sizeDelta.y - wanted) > 0.5f)
                frame.sizeDelta = new Vector2(frame.sizeDelta.x, wanted);
            // Vertical scrolling turns on only when the content is over one unit taller than the
            // frame.
            scroll.vertical = height > wanted + 1f;
        }

        // --- the building blocks: each one lays out its own children ---------

        internal static RectTransform Box(RectTransform parent, string name)
        {
            // Children fill the full width but keep their preferred height, spaced 6 units apart.
            var box = new GameObject(name, typeof(RectTransform));
            box.transform.SetParent(parent, false);
            var group = box.AddComponent<VerticalLayoutGroup>();
            group.spacing = 6;
            group.childControlWidth = group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;
            return (RectTransform)box.transform;
        }

        /// <summary>
        /// Every cell has the given size and rows are filled left to right, so the number of
        /// children sets the number of rows.
        /// </summary>
        internal static RectTransform Grid(RectTransform parent, string name, Vector2 cell, int columns)
        {
            var box = new GameObject(name, typeof(RectTransform));
            box.transform.SetParent(parent, false);
            var grid = box.AddComponent<GridLayoutGroup>();
            grid.cellSize = cell;
            grid.spacing = new Vector2(6, 5);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = columns;
            return (RectTransform)box.transform;
        }

        /// <summary>
        /// Children split the width and fill the full height. Preferred and min height fix the
        /// row's height, and flexibleHeight 0 stops a parent stack from stretching it.
        /// </summary>
        internal static RectTransform Row(RectTransform parent, float height)
        {
            var row = new GameObject("row", typeof(RectTransform));
            row.transform.SetParent(parent, false);
            var group = row.AddComponent<HorizontalLayoutGroup>();
            group.spacing = 8;
            group.childControlWidth = group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = true;
            var sizing = row.AddComponent<LayoutElement>();
            sizing.preferredHeight = sizing.minHeight = height;
            sizing.flexibleHeight = 0;
            return (RectTransform)row.transform;
        }

        internal static TMP_Text Text(FejdStartup menu, RectTransform parent, string value, float size, Color color, TextAlignmentOptions align, float height)
        {
            var go = new GameObject("text", typeof(RectTransform));
            go.SetActive(false); // keep Awake away from the borrowed font until it is ours
            go.transform.SetParent(parent, false);
            var tmp = go.AddComponent<TextMeshProUGUI>();
            // adopt the menu's own font before anything asks for a metric
            if (menu.m_csName != null)
            {
                tmp.font = menu.m_csName.font;
                tmp.fontSharedMaterial = menu.m_csName.fontSharedMaterial;
            }
            go.SetActive(true);
            tmp.text = value;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.alignment = align;
            tmp.richText = true;
            tmp.raycastTarget = false;
            var sizing = go.AddComponent<LayoutElement>();
            // A height of 0 or less leaves the preferred height to the text's own measure.
            if (height > 0)
                sizing.preferredHeight = height;
            // Only text asked for in Orange takes the "title" colour from UiLook, and only when
            // that lookup is set and returns a colour with alpha above zero.
            if (color == Orange && UiLook.Color != null)
            {
                var look = UiLook.Color("title");
                if (look.a > 0)
                    tmp.color = look;
            }
            return tmp;
        }

        internal static Button Button(FejdStartup menu, RectTransform parent, string text, Action click, float height)
        {
            // Clones the menu's new-character button, or its start button when that field is null.
            var button = FriendsWindow.CloneButton(menu.m_csNewButton != null ? menu.m_csNewButton : menu.m_csStartButton, parent, "button", text);
            // fit the label inside the button, inset from its edges
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                var rt = label.rectTransform;
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.offsetMin = new Vector2(8, 1);
                rt.offsetMax = new Vector2(-8, -1);
                // Long labels shrink down to size 10 before the rest is cut off with an ellipsis.
                label.enableAutoSizing = true;
                label.fontSizeMin = 10;
                label.overflowMode = TextOverflowModes.Ellipsis;
            }
            if (click != null)
                button.onClick.AddListener(() => { try { click(); } catch (Exception e) { Plugin.Warn("menu: " + e); } });
            var sizing = button.gameObject.AddComponent<LayoutElement>();
            sizing.preferredHeight = height;
            sizing.minHeight = height;
            sizing.flexibleHeight = 0;
            return button;
        }

        // A copy of the character screen's name box.
        internal static TMP_InputField Input(FejdStartup menu, RectTransform parent, string hint, int limit, float height)
        {
            var original = menu.m_csNewCharacterName;
            // Returns null when the menu has no name box, so callers must handle a missing field.
            if (original == null)
                return null;
            var copy = UnityEngine.Object.Instantiate(original.gameObject, parent, false);
            copy.name = "input";
            // The copy is made active whatever the original's state was.
            copy.SetActive(true);
            FriendsWindow.Strip(copy);
            var field = copy.GetComponent<TMP_InputField>();
            FriendsWindow.Detach(field);
            field.text = "";
            field.characterLimit = limit;
            field.lineType = TMP_InputField.LineType.SingleLine;
            Fields.Add(field); // the mod's keys wait while it is being typed in
            if (field.placeholder is TMP_Text placeholder)
            {
                placeholder.text = hint;
                placeholder.gameObject.SetActive(true);
            }
            foreach (var label in copy.GetComponentsInChildren<TMP_Text>(true))
            {
                label.enableAutoSizing = true;
                label.fontSizeMin = 12;
                // Each label autosizes between 12 and its current size, capped at 22.
                label.fontSizeMax = Mathf.Min(label.fontSize, 22);
            }
            // Reuses a LayoutElement carried over from the copy, clearing ignoreLayout so the
            // parent stack places the field.
            var sizing = copy.GetComponent<LayoutElement>() ?? copy.AddComponent<LayoutElement>();
            sizing.ignoreLayout = false;
            sizing.preferredHeight = height;
            sizing.minHeight = height;
            sizing.flexibleHeight = 0;
            return field;
        }
    }
}
