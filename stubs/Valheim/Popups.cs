// Stand-in for the game's popups (UnifiedPopup, YesNoPopup, WarningPopup): a stack of popups, the
// top one shown as UI with its header, text and buttons.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class PopupBase
{
    public string header, text;
}

public class YesNoPopup : PopupBase
{
    public readonly Action yesCallback, noCallback;
    public YesNoPopup(string header, string text, Action yesCallback, Action noCallback, bool localizeText = true, bool localizeHeader = true)
    {
        this.header = header; this.text = text; this.yesCallback = yesCallback; this.noCallback = noCallback;
    }
}

public class WarningPopup : PopupBase
{
    public readonly Action okCallback;
    public WarningPopup(string header, string text, Action okCallback, bool localizeText = true)
    {
        this.header = header; this.text = text; this.okCallback = okCallback;
    }
}

public class UnifiedPopup : MonoBehaviour
{
    private static UnifiedPopup instance;
    private readonly Stack<PopupBase> popups = new Stack<PopupBase>();
    public GameObject m_popup;
    public TMP_Text m_header, m_text;
    public Button buttonLeft, buttonCenter, buttonRight;
    private TMP_Text buttonLeftText, buttonCenterText, buttonRightText;

    private void Awake()
    {
        instance = this;
        buttonLeftText = buttonLeft.GetComponentInChildren<TMP_Text>(true);
        buttonCenterText = buttonCenter.GetComponentInChildren<TMP_Text>(true);
        buttonRightText = buttonRight.GetComponentInChildren<TMP_Text>(true);
        buttonLeft.onClick.AddListener(() => Press(0));
        buttonCenter.onClick.AddListener(() => Press(1));
        buttonRight.onClick.AddListener(() => Press(2));
        m_popup.SetActive(false);
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsAvailable() => instance != null;
    public static bool IsVisible() => instance != null && instance.popups.Count > 0;

    public static void Push(PopupBase popup)
    {
        if (instance == null) return;
        instance.popups.Push(popup);
        instance.ShowTop();
    }

    public static void Pop()
    {
        if (instance == null || instance.popups.Count == 0) return;
        instance.popups.Pop();
        instance.ShowTop();
    }

    private void ShowTop()
    {
        if (popups.Count == 0) { m_popup.SetActive(false); return; }
        var top = popups.Peek();
        m_popup.SetActive(true);
        m_header.text = Localization.instance != null ? Localization.instance.Localize(top.header) : top.header;
        m_text.text = Localization.instance != null ? Localization.instance.Localize(top.text) : top.text;
        if (top is YesNoPopup yesNo) ShowYesNo(yesNo);
        else
        {
            buttonLeft.gameObject.SetActive(false);
            buttonRight.gameObject.SetActive(false);
            buttonCenter.gameObject.SetActive(true);
            buttonCenterText.text = Localization.instance != null ? Localization.instance.Localize("$menu_ok") : "OK";
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowYesNo(YesNoPopup popup)
    {
        buttonCenter.gameObject.SetActive(false);
        buttonLeft.gameObject.SetActive(true);
        buttonRight.gameObject.SetActive(true);
        buttonLeftText.text = Localization.instance != null ? Localization.instance.Localize("$menu_no") : "No";
        buttonRightText.text = Localization.instance != null ? Localization.instance.Localize("$menu_yes") : "Yes";
    }

    private void Press(int button)
    {
        if (popups.Count == 0) return;
        var top = popups.Peek();
        if (top is YesNoPopup yesNo) (button == 2 ? yesNo.yesCallback : yesNo.noCallback)?.Invoke();
        else if (top is WarningPopup warning) warning.okCallback?.Invoke();
    }
}
