// Stand-in for the game's main menu (FejdStartup): the character screen (the characters, the
// preview, Start / New / Delete / arrows / Manage saves / Back), the new-character panel, the
// remove dialog, the world screen with its world, "Start server" and password, the camera, and the
// start of a world, hosted or joined, over several frames.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class World
{
    public string m_name;
    public World(string name) { m_name = name; }
}

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;

    public GameObject m_mainMenu, m_characterSelectScreen, m_selectCharacterPanel, m_newCharacterPanel, m_startGamePanel;
    public GameObject m_removeCharacterDialog, m_settingsPrefab, m_playerPrefab, m_mainCamera, m_csFileSource;
    public Button m_csStartButton, m_csNewButton, m_csRemoveButton, m_csLeftButton, m_csRightButton;
    public TMP_Text m_csName, m_worldName;
    public TMP_InputField m_csNewCharacterName, m_serverPassword;
    public Toggle m_openServerToggle;
    public ManageSavesMenu m_manageSavesMenu;
    public Transform m_characterPreviewPoint, m_cameraMarkerCharacter;
    public List<World> m_worlds = new List<World>();

    /// <summary>
    /// Profiles come only through SetProfiles in this stub; the game reads them from the saved
    /// character files.
    /// </summary>
    private List<PlayerProfile> m_profiles = new List<PlayerProfile>();
    private int m_profileIndex;
    private ServerJoinData m_queuedJoinServer;
    private bool m_startingWorld;
    private GameObject m_playerInstance;
    private Vector3 camSpeed, camRotSpeed;
    private World m_world;
    private static string ServerPassword { get; set; }

    public void SetProfiles(List<PlayerProfile> profiles) => m_profiles = profiles;
    public PlayerProfile SelectedProfile => m_profileIndex >= 0 && m_profileIndex < m_profiles.Count ? m_profiles[m_profileIndex] : null;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_world = m_worlds.Count > 0 ? m_worlds[0] : null;
        ShowCharacterSelection();
    }

    private void Update()
    {
        var join = ZSteamMatchmaking.instance != null ? ZSteamMatchmaking.instance.TakeJoin() : ServerJoinData.None;
        if (join.IsValid && !m_startingWorld)
        {
            m_queuedJoinServer = join;
            ShowCharacterSelection();
        }
        UpdateCamera(Time.deltaTime);
    }

    private void ShowCharacterSelection()
    {
        m_mainMenu.SetActive(false);
        m_startGamePanel.SetActive(false);
        m_characterSelectScreen.SetActive(true);
        UpdateCharacterList();
    }

    public void OnStartGame() => ShowCharacterSelection();

    private void UpdateCharacterList()
    {
        if (m_profileIndex >= m_profiles.Count) m_profileIndex = m_profiles.Count - 1;
        if (m_profileIndex < 0 && m_profiles.Count > 0) m_profileIndex = 0;
        var profile = SelectedProfile;
        m_csName.text = profile != null ? profile.GetName() : "";
        m_csRemoveButton.gameObject.SetActive(profile != null);
        m_csStartButton.gameObject.SetActive(profile != null);
        m_csLeftButton.interactable = m_profileIndex > 0;
        m_csRightButton.interactable = m_profileIndex < m_profiles.Count - 1;
        SetupCharacterPreview(profile);
    }

    // The chosen character stands at the preview point.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupCharacterPreview(PlayerProfile profile)
    {
        if (m_playerInstance != null) DestroyImmediate(m_playerInstance);
        m_playerInstance = null;
        if (profile == null) return;
        ZNetView.m_forceDisableInit = true;
        try { m_playerInstance = Instantiate(m_playerPrefab, m_characterPreviewPoint.position, m_characterPreviewPoint.rotation); }
        finally { ZNetView.m_forceDisableInit = false; }
        m_playerInstance.SetActive(true);
        profile.LoadPlayerData(m_playerInstance.GetComponent<Player>());
    }

    public void OnCharacterLeft() { if (m_profileIndex > 0) { m_profileIndex--; UpdateCharacterList(); } }
    public void OnCharacterRight() { if (m_profileIndex < m_profiles.Count - 1) { m_profileIndex++; UpdateCharacterList(); } }

    public void OnCharacterNew()
    {
        m_newCharacterPanel.SetActive(true);
        m_csNewCharacterName.text = "";
    }

    public void OnNewCharacterDone()
    {
        var name = m_csNewCharacterName.text.Trim();
        if (name.Length < 3) return;
        // The new profile lives only in this list; the game also writes a new character to disk.
        m_profiles.Add(new PlayerProfile(name, FileHelpers.FileSource.Local, 0, Vector3.one, Vector3.one));
        m_profileIndex = m_profiles.Count - 1;
        m_newCharacterPanel.SetActive(false);
        UpdateCharacterList();
    }

    public void OnNewCharacterCancel() => m_newCharacterPanel.SetActive(false);

    public void OnCharacterRemove()
    {
        if (SelectedProfile != null) m_removeCharacterDialog.SetActive(true);
    }

    public void OnButtonRemoveCharacterYes()
    {
        if (SelectedProfile != null)
        {
            Debug.Log("character removed: " + SelectedProfile.GetName());
            // Only the list entry goes; the game also deletes the character's save file.
            m_profiles.RemoveAt(m_profileIndex);
        }
        m_removeCharacterDialog.SetActive(false);
        UpdateCharacterList();
    }

    public void OnButtonRemoveCharacterNo() => m_removeCharacterDialog.SetActive(false);

    public void OnManageSaves(int index) => m_manageSavesMenu.gameObject.SetActive(true);
    public void OnManageSavesClose() => m_manageSavesMenu.gameObject.SetActive(false);

    public void OnSelelectCharacterBack()
    {
        m_queuedJoinServer = ServerJoinData.None;
        m_characterSelectScreen.SetActive(false);
        m_mainMenu.SetActive(true);
    }

    // Start on the character screen: a queued join starts it, else the world screen.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCharacterStart()
    {
        if (SelectedProfile == null || m_startingWorld) return;
        if (m_queuedJoinServer.IsValid)
        {
            m_startingWorld = true;
            StartCoroutine(Load(m_queuedJoinServer));
            return;
        }
        m_characterSelectScreen.SetActive(false);
        m_startGamePanel.SetActive(true);
        RefreshWorldSelection();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshWorldSelection()
    {
        if (m_world == null && m_worlds.Count > 0) m_world = m_worlds[0];
        m_worldName.text = m_world != null ? m_world.m_name : "";
    }

    public void OnWorldSelectBack()
    {
        m_startGamePanel.SetActive(false);
        m_characterSelectScreen.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnWorldStart()
    {
        if (m_world == null || m_startingWorld) return;
        ServerPassword = m_serverPassword.text;
        m_startingWorld = true;
        StartCoroutine(Load(ServerJoinData.None));
    }

    // A few frames of loading, then the world: hosted, or the queued one joined.
    private IEnumerator Load(ServerJoinData join)
    {
        // Five empty frames stand in for loading; the game loads its main scene instead.
        for (int i = 0; i < 5; i++) yield return null;
        Scenes.EnterWorld(SelectedProfile, join, m_world?.m_name, m_openServerToggle.isOn, ServerPassword);
    }

    // The camera moves toward the character marker.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCamera(float dt)
    {
        if (m_mainCamera == null || m_cameraMarkerCharacter == null) return;
        var cam = m_mainCamera.transform;
        cam.position = Vector3.SmoothDamp(cam.position, m_cameraMarkerCharacter.position, ref camSpeed, 1.5f, 1000f, dt);
        var forward = Vector3.SmoothDamp(cam.forward, m_cameraMarkerCharacter.forward, ref camRotSpeed, 1.5f, 1000f, dt);
        if (forward.sqrMagnitude > 1e-6f) cam.rotation = Quaternion.LookRotation(forward.normalized);
    }
}
