// Stand-in for the game's session player list (Valheim.UI.SessionPlayerList and its entries) and
// the platform's user ids (Splatform): the list shows my own card and one card a player in the world.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Splatform
{
    public struct Platform
    {
        private readonly string m_name;
        public Platform(string name) { m_name = name; }
        public static Platform Steam => new Platform("Steam");
        public override string ToString() => m_name ?? "None";
    }

    public struct PlatformUserID
    {
        public Platform m_platform;
        public string m_userID;
        public PlatformUserID(Platform platform, string id) { m_platform = platform; m_userID = id; }
        public bool IsValid => !string.IsNullOrEmpty(m_userID);
        public bool TryParseAsUInt64(out ulong id) => ulong.TryParse(m_userID, out id);
        public override string ToString() => m_platform + "_" + m_userID;
    }
}

namespace Valheim.UI
{
    public class SessionPlayerList : MonoBehaviour
    {
        private ScrollRect _scrollRect;
        private Button _backButton;
        private SessionPlayerListEntry _ownPlayer;
        private TextMeshProUGUI _headerText;
        public bool LoadHistoricalList { get; set; }

        // Back closes the list.
        public void OnBack() => Destroy(gameObject);

        // My own card, then a card a player in the world.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start()
        {
            var net = ZNet.instance;
            if (net == null) return;
            foreach (var info in net.GetPlayerList())
            {
                bool own = info.m_characterID.UserID == ZNet.GetUID();
                var entry = own ? _ownPlayer : Instantiate(_ownPlayer.gameObject, _scrollRect.content, false).GetComponent<SessionPlayerListEntry>();
                if (!own) entry.gameObject.name = "player " + info.m_name;
                entry.SetValues(info.m_name, info.m_userInfo.m_id, info.m_host == "host");
            }
        }
    }

    public class SessionPlayerListEntry : MonoBehaviour
    {
        private Image _gamerpic, _selection, _hostIcon;
        private TMP_Text _gamertagText, _characterNameText, _platformUserIdText;
        private Button _button;
        private Sprite otherPlatformPlayerPic;

        public Image GamerPic => _gamerpic;
        public Sprite OtherPlatformPlayerPic => otherPlatformPlayerPic;

        // The player's card: their name, the platform's id, the placeholder picture until the
        // platform gives one.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValues(string characterName, Splatform.PlatformUserID user, bool isHost)
        {
            _characterNameText.text = characterName;
            _gamertagText.text = Steamworks.SteamFriends.GetFriendPersonaName(new Steamworks.CSteamID(user.TryParseAsUInt64(out var id) ? id : 0));
            _platformUserIdText.text = user.ToString();
            _gamerpic.sprite = otherPlatformPlayerPic;
            _hostIcon.gameObject.SetActive(isHost);
        }
    }
}
