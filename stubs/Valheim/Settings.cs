// Stand-in for the game's settings tabs (Valheim.SettingsGui): Gameplay with its radial settings
// button, delete-account button, two toggles and the language line; Graphics with its vsync toggle.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valheim.SettingsGui
{
    public class GameplaySettings : MonoBehaviour
    {
        private Button m_radialSettingsButton, m_deleteAccount;
        private Toggle m_toggleRun, m_toggleAttackTowardsPlayerLookDir;
        private TMP_Text m_language;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize() => m_language.text = Localization.instance?.GetSelectedLanguage() ?? "English";
    }

    public class GraphicsSettings : MonoBehaviour
    {
        private Toggle m_vsyncToggle;
    }
}
