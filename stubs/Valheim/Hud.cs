// Stand-in for the game's screens in a world and its small UI parts (Hud, GuiBar, Minimap,
// MessageHud, Chat, InventoryGui, Menu, TextInput, GameCamera, UITooltip, UIGamePad, ZInput,
// Localize, TabHandler, Emotes, EmoteMappings, ManageSavesMenu): they keep what is shown in them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public TMP_Text m_healthText;
    public GuiBar m_healthBarFast, m_staminaBar2Fast, m_eitrBarFast;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
}

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea }
    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save, m_checked;
    }

    public static Minimap instance;
    public RectTransform m_smallMarker;
    public readonly List<PinData> m_pins = new List<PinData>();
    private bool m_pinUpdateRequired;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        var pin = new PinData { m_pos = pos, m_type = type, m_name = name, m_save = save, m_checked = isChecked };
        m_pins.Add(pin);
        m_pinUpdateRequired = true;
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
        m_pinUpdateRequired = true;
    }

    // What the map would draw next: it takes the flag.
    public bool TakeUpdate()
    {
        bool was = m_pinUpdateRequired;
        m_pinUpdateRequired = false;
        return was;
    }

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    /// <summary>
    /// Only the text is kept and printed to the console; the type, amount, icon and both flags are
    /// ignored, where the game shows the message on its HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool notifyInBackground = false, bool insertOnTop = false)
    {
        m_messages.Add(text);
        Console.WriteLine($"[{type}] {text}");
    }

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public static class Talker
{
    public enum Type { Whisper, Normal, Shout, Ping }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public readonly List<string> m_lines = new List<string>();

    /// <summary>
    /// The type and timestamp arguments are ignored here, and the line is only kept and printed,
    /// where the game adds it to its chat window.
    /// </summary>
    public void AddString(string user, string text, Talker.Type type, bool timestamp = false)
    {
        var line = $"{user}: {text}";
        m_lines.Add(line);
        Console.WriteLine("[Chat] " + line);
    }

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Button m_tabCraft;
    public RectTransform m_player;
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_settingsPrefab;
    public Action m_logout;
    /// <summary>
    /// This stub only calls whatever m_logout holds, and does nothing when it is null, unlike the
    /// game, which logs the player out of the world.
    /// </summary>
    public void OnLogoutYes() => m_logout?.Invoke();
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public TMP_InputField m_inputField;
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
}

public class UITooltip : MonoBehaviour
{
    public string m_text = "";
    public GameObject m_tooltipPrefab;
    /// <summary>
    /// Empty in this stub, unlike the game, where it hides the tooltip being shown.
    /// </summary>
    public static void HideTooltip() { }
}

public class UIGamePad : MonoBehaviour
{
    public KeyCode m_zinputKey;
    public GameObject m_hint;

    // The pad's button pressed this frame.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ButtonPressed() => ZInput.GetKeyDown(m_zinputKey, true);

    // A press of the pad's button clicks the button it sits on.
    private void Update() { if (ButtonPressed()) GetComponent<Button>()?.OnPointerClick(null); }
}

public static class ZInput
{
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
}

public class Localize : MonoBehaviour { }

public class TabHandler : MonoBehaviour
{
    [Serializable]
    public class Tab
    {
        public Button m_button;
    }
    public List<Tab> m_tabs = new List<Tab>();
}

public enum Emotes { None, Wave, Sit, Challenge, Cheer, NoNoNo, ThumbsUp, Point, BlowKiss, Bow, Cower, Cry, Despair, Flex, ComeHere, Headbang, Kneel, Laugh, Roar, Shrug, Dance, Toast, Rest }

public class EmoteMappings : UnityEngine.Object
{
    public struct EmoteMapping
    {
        public Emotes Emote;
        public Sprite Sprite;
        public string LocaString;
    }
    public readonly List<EmoteMapping> m_mappings = new List<EmoteMapping>();
    public EmoteMapping GetMapping(Emotes emote) => m_mappings.FirstOrDefault(m => m.Emote == emote);
}

public class ManageSavesMenu : MonoBehaviour
{
    public bool IsVisible() => gameObject.activeInHierarchy;
}

namespace GUIFramework
{
    // The game's own input field.
    public class GuiInputField : TMP_InputField { }
}
