// Stand-in for the game Valheim: the in-game pause menu, the HUD (crosshairs, connection status)
// and the text dialog (which the game scene uses to ask for a server password).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    public static Menu instance { get; private set; }

    public Transform m_menuDialog;
    public RectTransform menuEntriesParent;
    public Button m_continueButton;
    public Button m_logoutButton;
    public Button m_quitButton;

    private PopupBase m_logoutPopup;

    internal static void ResetStatics() => instance = null;

    /// <summary>
    /// The menu object stays active so Update sees Escape; the dialog under it is what opens. The
    /// entries are stacked by a layout group, 48 high and 10 apart.
    /// </summary>
    internal static void Create(Transform parent)
    {
        RectTransform root = Gui.Stretch(parent, "Menu");
        root.gameObject.SetActive(false);
        RectTransform dialog = Gui.Rect(root, "MenuDialog", Gui.Centre, Vector2.zero, new Vector2(420f, 400f));
        Gui.AddImage(dialog, Gui.PanelColor);
        Gui.Text(dialog, "Header", "Menu", 36f, Gui.Top, new Vector2(0f, -20f), new Vector2(380f, 56f));
        RectTransform entries = Gui.Rect(dialog, "MenuEntries", Gui.Top, new Vector2(0f, -96f), new Vector2(300f, 280f));
        entries.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10f;
        Menu menu = root.gameObject.AddComponent<Menu>();
        menu.m_menuDialog = dialog;
        menu.menuEntriesParent = entries;
        menu.m_continueButton = Entry(entries, "Continue", "Continue", 0);
        menu.m_logoutButton = Entry(entries, "ExitToMenu", "Logout", 1);
        menu.m_quitButton = Entry(entries, "Quit", "Quit", 2);
        dialog.gameObject.SetActive(false);
        root.gameObject.SetActive(true);
    }

    // Placed where the layout group puts them, so they are right before its first pass.
    private static Button Entry(RectTransform parent, string name, string label, int index)
    {
        Button button = Gui.Button(parent, name, label, Gui.Top, new Vector2(0f, -index * 58f), new Vector2(300f, 48f));
        button.gameObject.AddComponent<LayoutElement>().preferredHeight = 48f;
        return button;
    }

    private void Awake()
    {
        instance = this;
        m_continueButton.onClick.AddListener(Hide);
        m_logoutButton.onClick.AddListener(OnLogout);
        // Quit would close the application, which the stand-in does not have.
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void Start()
    {
        m_menuDialog.gameObject.SetActive(false);
        UpdateNavigation();
    }

    public void Show()
    {
        m_menuDialog.gameObject.SetActive(true);
        UpdateNavigation();
        m_continueButton.Select();
    }

    public void Hide() => m_menuDialog.gameObject.SetActive(false);

    // Escape opens and closes the menu, unless a popup or a text entry has the keyboard.
    private void Update()
    {
        if (UnifiedPopup.IsVisible() || TextInput.IsVisible() || Console.IsVisible()) return;
        if (!ZInput.GetKeyDown(KeyCode.Escape)) return;
        if (m_menuDialog.gameObject.activeSelf) Hide();
        else Show();
    }

    public void UpdateNavigation() => Gui.LinkVertically(m_continueButton, m_logoutButton, m_quitButton);

    private void OnLogout()
    {
        m_logoutPopup = new YesNoPopup("Logout", "Are you sure you want to log out?", OnLogoutYes, OnLogoutNo);
        UnifiedPopup.Push(m_logoutPopup);
    }

    public void OnLogoutYes()
    {
        CloseLogoutPopup();
        if (Game.instance) Game.instance.Logout();
        Hide();
    }

    public void OnLogoutNo()
    {
        CloseLogoutPopup();
        m_logoutButton.Select();
    }

    // Only this menu's own question is closed; logging out can also be asked for without it.
    private void CloseLogoutPopup()
    {
        if (m_logoutPopup != null && UnifiedPopup.Top() == m_logoutPopup) UnifiedPopup.Pop();
        m_logoutPopup = null;
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance { get; private set; }

    public Image m_crosshair;
    public Image m_crosshairBow;

    [SerializeField] private TMP_Text m_statusText;

    internal static void ResetStatics() => instance = null;

    internal static void Create(Transform parent)
    {
        RectTransform root = Gui.Stretch(parent, "Hud");
        root.gameObject.SetActive(false);
        Hud hud = root.gameObject.AddComponent<Hud>();
        hud.m_crosshair = Gui.AddImage(Gui.Rect(root, "Crosshair", Gui.Centre, Vector2.zero, new Vector2(8f, 8f)), Color.white, false);
        hud.m_crosshairBow = Gui.AddImage(Gui.Rect(root, "CrosshairBow", Gui.Centre, Vector2.zero, new Vector2(32f, 32f)), Color.white, false);
        hud.m_crosshairBow.enabled = false;
        hud.m_statusText = Gui.Text(root, "Status", "", 24f, new Vector2(0f, 1f), new Vector2(24f, -24f),
            new Vector2(1200f, 40f), TextAlignmentOptions.TopLeft);
        root.gameObject.SetActive(true);
    }

    internal static void SetStatus(string text)
    {
        if (instance) instance.m_statusText.text = text;
    }

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update() => UpdateCrosshair();

    // The player holds no bow, so the plain crosshair shows.
    private void UpdateCrosshair()
    {
        m_crosshair.enabled = true;
        m_crosshairBow.enabled = false;
    }
}

/// <summary>
/// The game's text dialog. The stand-in cannot type into it, so it shows what is asked and offers
/// Cancel; while it is open the keyboard belongs to it.
/// </summary>
public class TextInput : MonoBehaviour
{
    private static TextInput instance;

    [SerializeField] private GameObject m_panel;
    [SerializeField] private TMP_Text m_topic;
    [SerializeField] private Button m_cancelButton;

    private Action m_onCancel;

    internal static void ResetStatics() => instance = null;

    internal static void Create(Transform parent)
    {
        RectTransform root = Gui.Stretch(parent, "TextInput");
        root.gameObject.SetActive(false);
        RectTransform panel = Gui.Stretch(root, "Dialog");
        Gui.AddImage(panel, Gui.CoverColor);
        RectTransform box = Gui.Rect(panel, "Panel", Gui.Centre, Vector2.zero, new Vector2(560f, 220f));
        Gui.AddImage(box, Gui.PanelColor);
        TextInput input = root.gameObject.AddComponent<TextInput>();
        input.m_panel = panel.gameObject;
        input.m_topic = Gui.Text(box, "Topic", "", 32f, Gui.Top, new Vector2(0f, -30f), new Vector2(520f, 60f));
        input.m_cancelButton = Gui.Button(box, "Cancel", "Cancel", Gui.Bottom, new Vector2(0f, 24f), new Vector2(200f, 48f));
        panel.gameObject.SetActive(false);
        root.gameObject.SetActive(true);
    }

    public static bool IsVisible() => instance && instance.m_panel.activeInHierarchy;

    internal static void RequestText(string topic, Action onCancel)
    {
        if (!instance) return;
        instance.m_topic.text = topic;
        instance.m_onCancel = onCancel;
        instance.m_panel.SetActive(true);
        instance.m_cancelButton.Select();
    }

    private void Awake()
    {
        instance = this;
        m_cancelButton.onClick.AddListener(OnCancel);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void OnCancel()
    {
        m_panel.SetActive(false);
        m_onCancel?.Invoke();
    }
}
