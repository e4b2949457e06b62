// Stand-in for the game Valheim: the shared popup (a stack of popups shown one at a time, with a
// header, a body, two buttons and an optional full-screen cover) and the yes/no popup.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public delegate void PopupButtonCallback();

public abstract class PopupBase
{
    internal readonly string m_header;
    internal readonly string m_text;
    internal readonly bool m_showCover;

    protected PopupBase(string header, string text, bool showCover)
    {
        m_header = header ?? "";
        m_text = text ?? "";
        m_showCover = showCover;
    }
}

public class YesNoPopup : PopupBase
{
    internal readonly PopupButtonCallback m_yesCallback;
    internal readonly PopupButtonCallback m_noCallback;

    // The stand-in has no translation tables, so texts show as given whether or not they are
    // marked for localisation.
    public YesNoPopup(string header, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback,
        bool localizeText = true, bool showCover = false) : base(header, text, showCover)
    {
        m_yesCallback = yesCallback;
        m_noCallback = noCallback;
    }
}

public class UnifiedPopup : MonoBehaviour
{
    private static UnifiedPopup instance;

    private Stack<PopupBase> popupStack = new Stack<PopupBase>();

    [SerializeField] private GameObject m_visuals;
    [SerializeField] private GameObject fullScreenBackgroundCover;
    [SerializeField] private TMP_Text headerText;
    [SerializeField] private TMP_Text bodyText;
    [SerializeField] private Button buttonLeft;
    [SerializeField] private Button buttonRight;

    /// <summary>
    /// Builds the popup on an object that stays active; its "Visuals" child (cover and centre panel)
    /// is what shows and hides. Placed last under the canvas by the scene so it draws on top.
    /// </summary>
    internal static UnifiedPopup Create(Transform parent)
    {
        RectTransform root = Gui.Stretch(parent, "UnifiedPopup");
        root.gameObject.SetActive(false);
        RectTransform visuals = Gui.Stretch(root, "Visuals");
        RectTransform cover = Gui.Stretch(visuals, "BackgroundCover");
        Gui.AddImage(cover, Gui.CoverColor);
        RectTransform panel = Gui.Rect(visuals, "Panel", Gui.Centre, Vector2.zero, new Vector2(640f, 320f));
        Gui.AddImage(panel, Gui.PanelColor);
        UnifiedPopup popup = root.gameObject.AddComponent<UnifiedPopup>();
        popup.m_visuals = visuals.gameObject;
        popup.fullScreenBackgroundCover = cover.gameObject;
        popup.headerText = Gui.Text(panel, "Header", "", 36f, Gui.Top, new Vector2(0f, -24f), new Vector2(600f, 56f));
        popup.bodyText = Gui.Text(panel, "Body", "", 24f, Gui.Centre, new Vector2(0f, 20f), new Vector2(580f, 120f));
        popup.buttonLeft = Gui.Button(panel, "ButtonLeft", "No", Gui.Bottom, new Vector2(-150f, 24f), new Vector2(220f, 48f));
        popup.buttonRight = Gui.Button(panel, "ButtonRight", "Yes", Gui.Bottom, new Vector2(150f, 24f), new Vector2(220f, 48f));
        Gui.LinkHorizontally(popup.buttonLeft, popup.buttonRight);
        root.gameObject.SetActive(true);
        return popup;
    }

    internal static void ResetStatics() => instance = null;

    /// <summary>The popup on top of the stack, if any.</summary>
    internal static PopupBase Top() => IsVisible() ? instance.popupStack.Peek() : null;

    private void Awake()
    {
        instance = this;
        m_visuals.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // Popups do not outlive the popup object being switched off.
    private void OnDisable()
    {
        popupStack.Clear();
        m_visuals.SetActive(false);
    }

    public static void Push(PopupBase popup)
    {
        if (!instance || popup == null) return;
        instance.popupStack.Push(popup);
        instance.Show(popup);
    }

    /// <summary>Closes the top popup and shows the one under it, or hides when none is left.</summary>
    public static void Pop()
    {
        if (!instance || instance.popupStack.Count == 0) return;
        instance.popupStack.Pop();
        if (instance.popupStack.Count > 0) instance.Show(instance.popupStack.Peek());
        else instance.Hide();
    }

    public static bool IsVisible() => instance && instance.popupStack.Count > 0;

    public static bool IsAvailable() => instance;

    private void Show(PopupBase popup)
    {
        headerText.text = popup.m_header;
        bodyText.text = popup.m_text;
        buttonLeft.onClick.RemoveAllListeners();
        buttonRight.onClick.RemoveAllListeners();
        if (popup is YesNoPopup yesNo)
        {
            SetLabel(buttonRight, "Yes");
            SetLabel(buttonLeft, "No");
            buttonRight.onClick.AddListener(() => yesNo.m_yesCallback?.Invoke());
            buttonLeft.onClick.AddListener(() => yesNo.m_noCallback?.Invoke());
        }
        fullScreenBackgroundCover.SetActive(popup.m_showCover);
        m_visuals.SetActive(true);
        Gui.Select(buttonRight);
    }

    private void Hide() => m_visuals.SetActive(false);

    private static void SetLabel(Button button, string label)
    {
        TMP_Text text = button.GetComponentInChildren<TMP_Text>(true);
        if (text) text.text = label;
    }
}
