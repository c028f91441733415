// Stand-in for the game's characters (Player, VisEquipment, PlayerProfile, FileHelpers): a player
// with health, stamina and eitr and a look that VisEquipment keeps as plain fields. The characters
// come from a data file, one a line: NAME | SOURCE | MODEL | SKIN r,g,b | HAIR r,g,b | HAIR ITEM |
// BEARD ITEM | CHEST ITEM | LEGS ITEM (SOURCE: Local, Cloud or Legacy; an item "-" is none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();
    public string m_name = "";
    public float m_health = 100, m_maxHealth = 100, m_stamina = 75, m_maxStamina = 100, m_eitr, m_maxEitr;
    private Transform m_head;

    private void Awake() { m_head = transform.Find("Visual/Armature/Head"); s_players.Add(this); }
    private void OnDestroy() { s_players.Remove(this); if (m_localPlayer == this) m_localPlayer = null; }

    public string GetPlayerName() => m_name;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
}

public class VisEquipment : MonoBehaviour
{
    private Vector3 m_skinColor = Vector3.one, m_hairColor = Vector3.one;
    private int m_modelIndex, m_hairItem, m_beardItem, m_rightItem, m_rightItemQuality, m_leftItem, m_leftItemVariant, m_leftItemQuality;
    private int m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_shoulderItemVariant, m_shoulderItemQuality, m_utilityItem;
    private int m_leftBackItem, m_leftBackItemVariant, m_leftBackItemQuality, m_rightBackItem, m_rightBackItemQuality;
    private string m_trinketItem = "";
    // How often the visuals were brought up to date.
    public int m_visualUpdates;

    public void SetModel(int index) => m_modelIndex = index;
    public void SetSkinColor(Vector3 color) => m_skinColor = color;
    public void SetHairColor(Vector3 color) => m_hairColor = color;
    public void SetHairItem(int hash) => m_hairItem = hash;
    public void SetBeardItem(int hash) => m_beardItem = hash;
    public void SetRightItem(int hash, int quality) { m_rightItem = hash; m_rightItemQuality = quality; }
    public void SetLeftItem(int hash, int variant, int quality) { m_leftItem = hash; m_leftItemVariant = variant; m_leftItemQuality = quality; }
    public void SetChestItem(int hash) => m_chestItem = hash;
    public void SetLegItem(int hash) => m_legItem = hash;
    public void SetHelmetItem(int hash) => m_helmetItem = hash;
    public void SetShoulderItem(int hash, int variant, int quality) { m_shoulderItem = hash; m_shoulderItemVariant = variant; m_shoulderItemQuality = quality; }
    public void SetUtilityItem(int hash) => m_utilityItem = hash;
    public void SetLeftBackItem(int hash, int variant, int quality) { m_leftBackItem = hash; m_leftBackItemVariant = variant; m_leftBackItemQuality = quality; }
    public void SetRightBackItem(int hash, int quality) { m_rightBackItem = hash; m_rightBackItemQuality = quality; }
    public void SetTrinketItem(string name) => m_trinketItem = name ?? "";
    /// <summary>
    /// This only counts calls, unlike the game, where it rebuilds the character's models and items
    /// from the fields above.
    /// </summary>
    private void UpdateVisuals() => m_visualUpdates++;
}

public static class FileHelpers
{
    public enum FileSource { Local, Cloud, Legacy }
    public static bool CloudAndLocalStorageSupported = true;
    public static string GetSourceString(FileSource source) => "$menu_source_" + source.ToString().ToLowerInvariant();
}

public static class FileSourceHelper
{
    public static bool IsCloud(FileHelpers.FileSource source) => source == FileHelpers.FileSource.Cloud;
    public static bool IsLegacy(FileHelpers.FileSource source) => source == FileHelpers.FileSource.Legacy;
}

public class PlayerProfile
{
    public FileHelpers.FileSource m_fileSource;
    private readonly string m_filename, m_playerName;
    private readonly long m_playerID;
    private readonly int m_model;
    private readonly Vector3 m_skin, m_hair;
    private readonly string[] m_items;

    public PlayerProfile(string name, FileHelpers.FileSource source, int model, Vector3 skin, Vector3 hair, params string[] items)
    {
        m_playerName = name;
        m_filename = name.ToLowerInvariant().Replace(' ', '_');
        m_fileSource = source;
        m_playerID = (long)(uint)name.GetStableHashCode() << 8 | (long)source;
        m_model = model; m_skin = skin; m_hair = hair; m_items = items;
    }

    public string GetName() => m_playerName;
    public string GetFilename() => m_filename;
    public long GetPlayerID() => m_playerID;

    // Dresses the player as the character is saved.
    public void LoadPlayerData(Player player)
    {
        // Only the name and look are set here; the game's LoadPlayerData also restores inventory,
        // skills and other saved data.
        player.m_name = m_playerName;
        var vis = player.GetComponent<VisEquipment>();
        if (vis == null) return;
        int Item(int i) => i < m_items.Length && m_items[i] != "-" ? m_items[i].GetStableHashCode() : 0;
        vis.SetModel(m_model);
        vis.SetSkinColor(m_skin);
        vis.SetHairColor(m_hair);
        vis.SetHairItem(Item(0));
        vis.SetBeardItem(Item(1));
        vis.SetChestItem(Item(2));
        vis.SetLegItem(Item(3));
    }

    public static List<PlayerProfile> Load(string path)
    {
        var list = new List<PlayerProfile>();
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            var p = line.Split('|').Select(x => x.Trim()).ToArray();
            Vector3 V(string s) { var c = s.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray(); return new Vector3(c[0], c[1], c[2]); }
            list.Add(new PlayerProfile(p[0], (FileHelpers.FileSource)Enum.Parse(typeof(FileHelpers.FileSource), p[1]), int.Parse(p[2]), V(p[3]), V(p[4]), p.Skip(5).ToArray()));
        }
        return list;
    }
}

public static class StringExtensionMethods
{
    // The same number for the same text in every run.
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            // This is a single pass of hash * 33 xor each char, so the numbers differ from the
            // game's own stable hash for the same text. For example, "a" gives 5381 * 33 = 177573,
            // and 177573 ^ 97 = 177604.
            int hash = 5381;
            foreach (char c in text) hash = hash * 33 ^ c;
            return hash;
        }
    }
}
