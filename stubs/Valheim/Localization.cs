// Stand-in for the game's localization (Localization): a table of words a language, "$word" tokens
// replaced in a text, and the texts registered to follow a language change.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;

public class Localization
{
    private static Localization m_instance;
    public static Localization instance => m_instance;

    private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>
    {
        ["English"] = new Dictionary<string, string>
        {
            ["menu_back"] = "Back", ["menu_ok"] = "OK", ["menu_yes"] = "Yes", ["menu_no"] = "No",
            ["menu_joindifferentserver"] = "Join another server", ["menu_logoutprompt"] = "Log out of this world?",
            ["menu_source_local"] = "Local", ["menu_source_cloud"] = "Steam cloud", ["menu_source_legacy"] = "Legacy",
            ["biome_meadows"] = "Meadows", ["biome_blackforest"] = "Black Forest", ["biome_swamp"] = "Swamp", ["biome_mountain"] = "Mountain",
            ["biome_plains"] = "Plains", ["biome_mistlands"] = "Mistlands", ["biome_ocean"] = "Ocean",
        },
        ["Russian"] = new Dictionary<string, string>
        {
            ["menu_back"] = "Назад", ["menu_ok"] = "ОК", ["menu_yes"] = "Да", ["menu_no"] = "Нет",
            ["menu_source_local"] = "Локально", ["biome_meadows"] = "Луга",
        },
    };

    private string m_language = "English";
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private readonly Dictionary<TMP_Text, string> textMeshStrings = new Dictionary<TMP_Text, string>();

    public static void Initialize()
    {
        m_instance = new Localization();
        m_instance.SetupLanguage("English");
    }

    public string GetSelectedLanguage() => m_language;

    // The language's words, English where it has none.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        foreach (var kv in tables["English"]) m_translations[kv.Key] = kv.Value;
        if (tables.TryGetValue(language, out var words)) foreach (var kv in words) m_translations[kv.Key] = kv.Value;
        return true;
    }

    // The registered texts take their words in the language now set.
    public void ReLocalizeAll()
    {
        foreach (var kv in new List<KeyValuePair<TMP_Text, string>>(textMeshStrings))
            if (kv.Key != null) kv.Key.text = Localize(kv.Value);
    }

    public void AddWord(string key, string value) => m_translations[key] = value;

    public string Localize(string text) => Regex.Replace(text ?? "", @"\$([A-Za-z0-9_]+)",
        m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : "[" + m.Groups[1].Value + "]");
}
