// Stand-in for the game Valheim: the title screen (FejdStartup) with its menu, changelog, settings,
// character selection, loading screen and connection errors, and the frontend scene ("start").
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// In this stub the title screen is built in code by BuildScene, with placeholder sprites and plain
/// panels, whereas in the game it comes ready-made from the start scene.
/// </summary>
public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance { get; private set; }

    /// <summary>The password the client sends when a server asks for one; empty when none was entered.</summary>
    public static string ServerPassword { get; private set; } = "";

    public GameObject m_mainMenu;
    public GameObject m_menuList;
    public Button[] m_menuButtons;
    public Button m_menuSelectedButton;
    public GameObject m_moddedText;
    public GameObject m_changeLog;
    public GameObject m_loading;
    public GameObject m_settingsPopup;
    public Animator m_menuAnimator;

    [SerializeField] private Button m_startGameButton;
    [SerializeField] private Button m_changelogButton;
    [SerializeField] private Button m_settingsButton;
    [SerializeField] private Button m_exitButton;
    [SerializeField] private Button m_changelogCloseButton;
    [SerializeField] private Button m_settingsCloseButton;
    [SerializeField] private GameObject m_characterSelectScreen;
    [SerializeField] private TMP_Text m_characterName;
    [SerializeField] private Button m_characterStartButton;
    [SerializeField] private Button m_characterBackButton;
    [SerializeField] private GameObject m_connectionFailedPanel;
    [SerializeField] private TMP_Text m_connectionFailedError;
    [SerializeField] private Button m_connectionFailedOkButton;

    private List<PlayerProfile> m_profiles = new List<PlayerProfile>();
    private int m_profileIndex;
    private ServerJoinData m_queuedJoinServer = ServerJoinData.None;
    private ServerJoinData m_joinServer = ServerJoinData.None;

    internal static void ResetStatics()
    {
        instance = null;
        ServerPassword = "";
    }

    // ---- The scene ----

    /// <summary>The frontend scene: the canvas "GUI" with its EventSystem, the popup, and the title screen.</summary>
    internal static void BuildScene()
    {
        Canvas canvas = Gui.RootCanvas("GUI");
        Gui.AddEventSystem();
        // The popup is awake before the title screen, as the game's menus find it ready.
        UnifiedPopup popup = UnifiedPopup.Create(canvas.transform);
        Create(canvas.transform);
        popup.transform.SetAsLastSibling();
    }

    /// <summary>Builds the title screen inactive, fills its fields, then activates it so Awake runs.</summary>
    private static void Create(Transform parent)
    {
        RectTransform root = Gui.Stretch(parent, "Frontend");
        root.gameObject.SetActive(false);
        FejdStartup startup = root.gameObject.AddComponent<FejdStartup>();
        startup.m_menuAnimator = root.gameObject.AddComponent<Animator>();

        // Main menu: the game's logo and its subtitle near the top, the buttons around the centre.
        RectTransform mainMenu = Gui.Stretch(root, "MainMenu");
        startup.m_mainMenu = mainMenu.gameObject;
        Image logo = Gui.AddImage(Gui.Rect(mainMenu, "Logo", Gui.Top, new Vector2(0f, -60f), new Vector2(700f, 200f)), Color.white, false);
        logo.sprite = NamedSprite("valheim_logo", 700, 200);
        Image subtitle = Gui.AddImage(Gui.Rect(mainMenu, "LogoSubtitle", Gui.Top, new Vector2(0f, -270f), new Vector2(400f, 40f)), Color.white, false);
        subtitle.sprite = NamedSprite("logo_subtitle", 400, 40);

        // No layout group: the buttons are placed one by one, 56 apart, around the screen centre.
        RectTransform menuList = Gui.Rect(mainMenu, "MenuList", Gui.Centre, Vector2.zero, new Vector2(280f, 216f));
        startup.m_menuList = menuList.gameObject;
        var size = new Vector2(280f, 48f);
        startup.m_startGameButton = Gui.Button(menuList, "StartGame", "Start Game", Gui.Centre, new Vector2(0f, 84f), size);
        startup.m_changelogButton = Gui.Button(menuList, "ShowChangelog", "Show Changelog", Gui.Centre, new Vector2(0f, 28f), size);
        startup.m_settingsButton = Gui.Button(menuList, "Settings", "Settings", Gui.Centre, new Vector2(0f, -28f), size);
        startup.m_exitButton = Gui.Button(menuList, "Exit", "Exit", Gui.Centre, new Vector2(0f, -84f), size);
        startup.m_menuButtons = new[] { startup.m_startGameButton, startup.m_changelogButton, startup.m_settingsButton, startup.m_exitButton };

        startup.m_moddedText = Gui.Text(mainMenu, "ModdedText", "You are playing a modded game", 24f,
            Vector2.zero, new Vector2(24f, 24f), new Vector2(600f, 40f), TextAlignmentOptions.BottomLeft).gameObject;
        startup.m_moddedText.SetActive(false);

        // Changelog: a panel on the right that leaves the menu usable.
        RectTransform changeLog = Gui.Rect(root, "ChangeLog", new Vector2(1f, 0.5f), new Vector2(-80f, 0f), new Vector2(600f, 640f));
        Gui.AddImage(changeLog, Gui.PanelColor);
        RectTransform changeLogText = Gui.Stretch(changeLog, "Text");
        changeLogText.offsetMin = new Vector2(24f, 90f);
        changeLogText.offsetMax = new Vector2(-24f, -24f);
        ChangeLog changeLogComponent = changeLog.gameObject.AddComponent<ChangeLog>();
        changeLogComponent.m_textField = Gui.AddText(changeLogText, "", 22f, TextAlignmentOptions.TopLeft);
        startup.m_changelogCloseButton = Gui.Button(changeLog, "Close", "Close", Gui.Bottom, new Vector2(0f, 24f), new Vector2(200f, 44f));
        startup.m_changeLog = changeLog.gameObject;
        changeLog.gameObject.SetActive(false);

        // Settings: a window over a full-screen blocker.
        RectTransform settings = Blocker(root, "SettingsPopup");
        RectTransform settingsPanel = Gui.Rect(settings, "Panel", Gui.Centre, Vector2.zero, new Vector2(560f, 360f));
        Gui.AddImage(settingsPanel, Gui.PanelColor);
        Gui.Text(settingsPanel, "Header", "Settings", 36f, Gui.Top, new Vector2(0f, -24f), new Vector2(520f, 56f));
        startup.m_settingsCloseButton = Gui.Button(settingsPanel, "Close", "Close", Gui.Bottom, new Vector2(0f, 24f), new Vector2(200f, 44f));
        startup.m_settingsPopup = settings.gameObject;

        // Character selection: the chosen character, Back and Start.
        RectTransform characters = Blocker(root, "CharacterSelection");
        RectTransform charactersPanel = Gui.Rect(characters, "Panel", Gui.Centre, Vector2.zero, new Vector2(600f, 300f));
        Gui.AddImage(charactersPanel, Gui.PanelColor);
        startup.m_characterName = Gui.Text(charactersPanel, "CharacterName", "", 32f, Gui.Top, new Vector2(0f, -60f), new Vector2(560f, 60f));
        startup.m_characterBackButton = Gui.Button(charactersPanel, "Back", "Back", Gui.Bottom, new Vector2(-120f, 24f), new Vector2(200f, 48f));
        startup.m_characterStartButton = Gui.Button(charactersPanel, "Start", "Start", Gui.Bottom, new Vector2(120f, 24f), new Vector2(200f, 48f));
        Gui.LinkHorizontally(startup.m_characterBackButton, startup.m_characterStartButton);
        startup.m_characterSelectScreen = characters.gameObject;

        // Connection error: the reason and OK.
        RectTransform failed = Blocker(root, "ConnectionFailed");
        RectTransform failedPanel = Gui.Rect(failed, "Panel", Gui.Centre, Vector2.zero, new Vector2(560f, 240f));
        Gui.AddImage(failedPanel, Gui.PanelColor);
        startup.m_connectionFailedError = Gui.Text(failedPanel, "Error", "", 30f, Gui.Top, new Vector2(0f, -40f), new Vector2(520f, 80f));
        startup.m_connectionFailedOkButton = Gui.Button(failedPanel, "Ok", "OK", Gui.Bottom, new Vector2(0f, 24f), new Vector2(180f, 48f));
        startup.m_connectionFailedPanel = failed.gameObject;

        // Loading: covers everything while the game scene is prepared.
        RectTransform loading = Gui.Stretch(root, "Loading");
        Gui.AddImage(loading, Color.black);
        Gui.Text(loading, "Text", "Loading...", 40f, Gui.Centre, Vector2.zero, new Vector2(600f, 60f));
        startup.m_loading = loading.gameObject;
        loading.gameObject.SetActive(false);

        root.gameObject.SetActive(true);
    }

    private static RectTransform Blocker(Transform parent, string name)
    {
        RectTransform blocker = Gui.Stretch(parent, name);
        Gui.AddImage(blocker, Gui.CoverColor);
        blocker.gameObject.SetActive(false);
        return blocker;
    }

    private static Sprite NamedSprite(string name, int width, int height)
    {
        var texture = new Texture2D(width, height) { name = name };
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // ---- The title screen ----

    private void Awake()
    {
        instance = this;
        SetupGui();
    }

    private void SetupGui()
    {
        m_startGameButton.onClick.AddListener(ShowCharacterSelection);
        m_changelogButton.onClick.AddListener(() => m_changeLog.SetActive(true));
        m_settingsButton.onClick.AddListener(() => m_settingsPopup.SetActive(true));
        // Exit would close the application, which the stand-in does not have.
        m_changelogCloseButton.onClick.AddListener(() => m_changeLog.SetActive(false));
        m_settingsCloseButton.onClick.AddListener(() => m_settingsPopup.SetActive(false));
        m_characterStartButton.onClick.AddListener(OnCharacterStart);
        m_characterBackButton.onClick.AddListener(OnSelelectCharacterBack);
        m_connectionFailedOkButton.onClick.AddListener(OnConnectionFailedOk);
        Gui.LinkVertically(m_menuButtons);

        // Characters come from the fixed list the stub holds, not from saved profiles read from
        // storage as in the game, so the character selection shows only what that list contains.
        m_profiles = new List<PlayerProfile>(ValheimStandIn.Characters);
        string last = PlatformPrefs.GetString("profile", "");
        m_profileIndex = Mathf.Max(0, m_profiles.FindIndex(profile => profile.GetFilename() == last));
        UpdateCharacterList();

        m_mainMenu.SetActive(true);
        m_menuList.SetActive(true);
        m_changeLog.SetActive(false);
        m_settingsPopup.SetActive(false);
        m_characterSelectScreen.SetActive(false);
        m_connectionFailedPanel.SetActive(false);
        m_loading.SetActive(false);
    }

    private void Start()
    {
        // Mods are loaded, so the game says so.
        m_moddedText.SetActive(true);
        // A session that ended in an error reports it on the way back here.
        ZNet.ConnectionStatus status = ZNet.GetConnectionStatus();
        if (ZNet.IsError(status)) ShowConnectError(status);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (ZSteamMatchmaking.instance != null && ZSteamMatchmaking.instance.GetJoinHost(out ServerJoinData joinData))
            ProceedJoinRequest(joinData);
        UpdateKeyboard();
    }

    /// <summary>
    /// Escape closes what is open over the menu. The EventSystem moves the selection along the
    /// buttons' navigation and Return presses them; here an arrow key only picks the first button
    /// when nothing is selected yet.
    /// </summary>
    private void UpdateKeyboard()
    {
        if (ZInput.GetKeyDown(KeyCode.Escape))
        {
            if (m_changeLog.activeSelf) m_changeLog.SetActive(false);
            else if (m_settingsPopup.activeSelf) m_settingsPopup.SetActive(false);
            else if (m_characterSelectScreen.activeSelf) OnSelelectCharacterBack();
            return;
        }
        bool arrow = ZInput.GetKeyDown(KeyCode.UpArrow) || ZInput.GetKeyDown(KeyCode.DownArrow) ||
                     ZInput.GetKeyDown(KeyCode.LeftArrow) || ZInput.GetKeyDown(KeyCode.RightArrow);
        EventSystem events = EventSystem.current;
        if (!arrow || !events || !m_menuList.activeInHierarchy || m_settingsPopup.activeSelf || UnifiedPopup.IsVisible()) return;
        GameObject selected = events.currentSelectedGameObject;
        if (selected && selected.activeInHierarchy) return;
        foreach (Button button in m_menuButtons)
        {
            if (!button || !button.gameObject.activeInHierarchy || !button.IsInteractable()) continue;
            m_menuSelectedButton = button;
            button.Select();
            return;
        }
    }

    private void ShowCharacterSelection()
    {
        m_changeLog.SetActive(false);
        m_settingsPopup.SetActive(false);
        m_mainMenu.SetActive(false);
        m_characterSelectScreen.SetActive(true);
        UpdateCharacterList();
        m_characterStartButton.Select();
    }

    /// <summary>A join request (invite, command line, matchmaking queue): pick a character for it.</summary>
    public void ProceedJoinRequest(ServerJoinData joinData)
    {
        m_queuedJoinServer = joinData;
        ShowCharacterSelection();
    }

    private void UpdateCharacterList()
    {
        m_profileIndex = m_profiles.Count == 0 ? 0 : Mathf.Clamp(m_profileIndex, 0, m_profiles.Count - 1);
        m_characterName.text = m_profiles.Count == 0 ? "No characters" : "Character: " + m_profiles[m_profileIndex].GetName();
        m_characterStartButton.interactable = m_profiles.Count > 0;
    }

    public void OnCharacterStart()
    {
        if (m_profiles.Count == 0) return;
        PlayerProfile profile = m_profiles[m_profileIndex];
        PlatformPrefs.SetString("profile", profile.GetFilename());
        Game.SetProfile(profile);
        // Without a server to join the game would open the world list, which the stand-in has not.
        if (!m_queuedJoinServer.IsValid) return;
        SetServerToJoin(m_queuedJoinServer);
        m_queuedJoinServer = ServerJoinData.None;
        JoinServer();
    }

    public void JoinServer()
    {
        m_characterSelectScreen.SetActive(false);
        m_loading.SetActive(true);
        Invoke("LoadMainSceneIfBackendSelected", 0.1f);
    }

    /// <summary>Leaves for the game scene when the server answers at its address, else reports the failure.</summary>
    private void LoadMainSceneIfBackendSelected()
    {
        ServerJoinDataDedicated target = m_joinServer.Dedicated;
        // This stub fails the join here, before any scene change, when no server it knows of
        // answers at the host and port; the game instead leaves for the main scene and connects
        // from there.
        if (!m_joinServer.IsValid || ValheimStandIn.FindServer(target.m_host, target.m_port) == null)
        {
            ShowConnectError(ZNet.ConnectionStatus.ErrorConnectFailed);
            return;
        }
        ZNet.SetServerTarget(target);
        SceneManager.LoadScene("main");
    }

    public void ShowConnectError(ZNet.ConnectionStatus statusOverride)
    {
        m_loading.SetActive(false);
        m_connectionFailedError.text = ErrorText(statusOverride);
        m_connectionFailedPanel.SetActive(true);
        m_connectionFailedOkButton.Select();
        ZNet.ResetConnectionStatus();
    }

    private static string ErrorText(ZNet.ConnectionStatus status)
    {
        switch (status)
        {
            case ZNet.ConnectionStatus.ErrorVersion: return "Incompatible version";
            case ZNet.ConnectionStatus.ErrorDisconnected: return "Disconnected";
            case ZNet.ConnectionStatus.ErrorConnectFailed: return "Failed to connect";
            case ZNet.ConnectionStatus.ErrorPassword: return "Incorrect password";
            case ZNet.ConnectionStatus.ErrorAlreadyConnected: return "Already connected";
            case ZNet.ConnectionStatus.ErrorBanned: return "You are banned";
            case ZNet.ConnectionStatus.ErrorFull: return "Server is full";
            default: return status.ToString();
        }
    }

    private void OnConnectionFailedOk()
    {
        m_connectionFailedPanel.SetActive(false);
        // A failed join leaves no menu up; the player lands back on the main menu.
        if (!m_characterSelectScreen.activeSelf) m_mainMenu.SetActive(true);
    }

    public void OnSelelectCharacterBack()
    {
        m_queuedJoinServer = ServerJoinData.None;
        m_characterSelectScreen.SetActive(false);
        m_mainMenu.SetActive(true);
    }

    public ServerJoinData GetServerToJoin() => m_joinServer;

    public void SetServerToJoin(ServerJoinData serverJoinData) => m_joinServer = serverJoinData;
}

public class ChangeLog : MonoBehaviour
{
    private const string PlatformText =
        "Patch notes\n\n" +
        "Stand-in build\n" +
        "* The title screen, the character selection and joining a dedicated server by address\n" +
        "* The pause menu and the console\n";

    [SerializeField] internal TMP_Text m_textField;

    private void Start() => m_textField.text = GetPlatformText();

    public string GetPlatformText() => PlatformText;
}
