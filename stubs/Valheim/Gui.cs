// Stand-in for the game Valheim: the helpers that build its menus in code (the game has them in
// scene files), and the one font every text uses.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal static class Gui
{
    internal static readonly Color PanelColor = new Color(0.09f, 0.08f, 0.07f, 0.94f);
    internal static readonly Color ButtonColor = new Color(0.32f, 0.24f, 0.16f, 1f);
    internal static readonly Color CoverColor = new Color(0f, 0f, 0f, 0.7f);
    internal static readonly Vector2 Centre = new Vector2(0.5f, 0.5f);
    internal static readonly Vector2 Top = new Vector2(0.5f, 1f);
    internal static readonly Vector2 Bottom = new Vector2(0.5f, 0f);

    private static TMP_FontAsset s_font;

    /// <summary>
    /// The shared font. Its material's shader declares the properties a TextMeshPro distance-field
    /// material has, so styling code that asks HasProperty gets the answers it would in the game.
    /// </summary>
    internal static TMP_FontAsset Font
    {
        get
        {
            // Created on first use; a host reset destroys it, and it is made again.
            if (!s_font)
            {
                var shader = new Shader("TextMeshPro/Distance Field", "_FaceColor", "_FaceDilate",
                    "_OutlineColor", "_OutlineWidth", "_OutlineSoftness", "_UnderlayColor",
                    "_UnderlayOffsetX", "_UnderlayOffsetY", "_UnderlayDilate", "_UnderlaySoftness");
                s_font = new TMP_FontAsset { name = "MenuSerif SDF" };
                s_font.material = new Material(shader) { name = "MenuSerif SDF Material" };
            }
            return s_font;
        }
    }

    internal static void ResetStatics() => s_font = null;

    /// <summary>A root screen-space-overlay canvas and the scene's EventSystem.</summary>
    internal static Canvas RootCanvas(string name, int sortingOrder = 0)
    {
        var root = new GameObject(name, typeof(RectTransform), typeof(Canvas));
        Canvas canvas = root.GetComponent<Canvas>();
        canvas.sortingOrder = sortingOrder;
        return canvas;
    }

    internal static void AddEventSystem() => new GameObject("EventSystem", typeof(EventSystem));

    /// <summary>A child rectangle placed by one anchor point (used as its pivot too).</summary>
    internal static RectTransform Rect(Transform parent, string name, Vector2 anchor, Vector2 position, Vector2 size)
    {
        var owner = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)owner.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    /// <summary>A child rectangle covering its parent.</summary>
    internal static RectTransform Stretch(Transform parent, string name)
    {
        RectTransform rect = Rect(parent, name, Centre, Vector2.zero, Vector2.zero);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        return rect;
    }

    internal static Image AddImage(RectTransform rect, Color color, bool raycastTarget = true)
    {
        Image image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = raycastTarget;
        return image;
    }

    /// <summary>A text filling the given rectangle; texts take no clicks so the buttons under them do.</summary>
    internal static TextMeshProUGUI AddText(RectTransform rect, string text, float size,
        TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        TextMeshProUGUI label = rect.gameObject.AddComponent<TextMeshProUGUI>();
        label.font = Font;
        label.fontSharedMaterial = Font.material;
        label.fontSize = size;
        label.alignment = alignment;
        label.color = Color.white;
        label.raycastTarget = false;
        label.text = text;
        return label;
    }

    internal static TextMeshProUGUI Text(Transform parent, string name, string text, float size,
        Vector2 anchor, Vector2 position, Vector2 area, TextAlignmentOptions alignment = TextAlignmentOptions.Center) =>
        AddText(Rect(parent, name, anchor, position, area), text, size, alignment);

    /// <summary>A button as the game's menus have them: an Image, the Button, and a child label.</summary>
    internal static Button Button(Transform parent, string name, string label, Vector2 anchor, Vector2 position, Vector2 size)
    {
        RectTransform rect = Rect(parent, name, anchor, position, size);
        Image image = AddImage(rect, ButtonColor);
        Button button = rect.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        AddText(Stretch(rect, "Text"), label, 24f);
        return button;
    }

    /// <summary>Explicit up/down links between neighbours, without wrapping at the ends.</summary>
    internal static void LinkVertically(params Button[] buttons)
    {
        for (int index = 0; index < buttons.Length; index++)
        {
            Navigation navigation = buttons[index].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = index > 0 ? buttons[index - 1] : null;
            navigation.selectOnDown = index < buttons.Length - 1 ? buttons[index + 1] : null;
            buttons[index].navigation = navigation;
        }
    }

    /// <summary>Explicit left/right links between two buttons side by side.</summary>
    internal static void LinkHorizontally(Button left, Button right)
    {
        Navigation navigation = left.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnRight = right;
        left.navigation = navigation;
        navigation = right.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnLeft = left;
        right.navigation = navigation;
    }

    internal static void Select(Selectable selectable)
    {
        if (selectable && EventSystem.current) EventSystem.current.SetSelectedGameObject(selectable.gameObject);
    }
}
