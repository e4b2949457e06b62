/*
 * Adds a title-menu entry that opens the server page by cloning the first active menu button. It
 * appears only when the click setting is not Disabled, no title artwork is shown and the server
 * page can open. Refresh builds the clone once per menu, relabels it and joins it to the menu
 * navigation through TitleImageNavigation, and Destroy undoes both. TitlePageEntryVisibility hides
 * the clone whenever the title menu is not visible and locks it during a join attempt.
 */
using HarmonyLib;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class TitlePageButton
    {
        private static readonly FieldInfo Buttons =
            AccessTools.Field(typeof(FejdStartup), "m_menuButtons");

        private static Button _button;
        private static FejdStartup _startup;

        internal static void Refresh(FejdStartup startup, bool hasArtwork)
        {
            bool enabled = startup && startup.m_mainMenu && !hasArtwork &&
                PresentationSettings.TitleClickAction.Value != ServerClickAction.Disabled &&
                ServerPage.CanOpen(out ServerTarget _, false);
            // A different menu or a disabled entry drops the old clone, so it never outlives its
            // menu.
            if (_startup != startup || !enabled)
            {
                Destroy();
            }
            if (!enabled)
            {
                return;
            }

            if (!_button)
            {
                Button[] buttons = Buttons?.GetValue(startup) as Button[];
                Button[] active = buttons?.Where(b => b && b.gameObject.activeSelf).ToArray();
                if (active == null || active.Length == 0)
                {
                    return;
                }

                Button source = active[0];
                _button = Object.Instantiate(source, source.transform.parent, false);
                _startup = startup;
                _button.name = "ScrubbedTitleScreen_PageEntry";
                // A fresh click event drops the listeners copied from the source button.
                _button.onClick = new Button.ButtonClickedEvent();
                _button.onClick.AddListener(ServerPage.FromTitle);
                // Giving the clone the source's sibling index places it just before the source.
                _button.transform.SetSiblingIndex(source.transform.GetSiblingIndex());
                // Without a layout group, the clone is moved up by the source's height (at least
                // 30) plus 8; for example a button 40 high moves up 48.
                if (!source.transform.parent.GetComponent<LayoutGroup>() &&
                    _button.transform is RectTransform clone &&
                    source.transform is RectTransform original)
                {
                    clone.anchoredPosition = original.anchoredPosition +
                        new Vector2(0f, Mathf.Max(30f, original.rect.height) + 8f);
                }
                _button.gameObject.AddComponent<PageButtonFocus>().Configure(_button, false);
                _button.gameObject.AddComponent<TitlePageEntryVisibility>().Configure(_button);
            }

            TMP_Text label = _button.GetComponentInChildren<TMP_Text>(true);
            if (label)
            {
                label.text = QuickJoin.PageName;
                label.richText = false;
            }
            // Attach leaves out a button that cannot be used, so the entry is joined to the
            // navigation first and then locked while a join attempt is in progress.
            _button.interactable = true;
            TitleImageNavigation.Attach(startup, _button);
            _button.interactable = QuickJoin.Attempt == null;
        }

        internal static void Destroy()
        {
            if (_button)
            {
                TitleImageNavigation.Restore();
                // Deactivated first, because Object.Destroy only takes effect at the end of the
                // frame.
                _button.gameObject.SetActive(false);
                Object.Destroy(_button.gameObject);
            }
            _button = null;
            _startup = null;
        }
    }

    internal sealed class TitlePageEntryVisibility : MonoBehaviour
    {
        private Button _button;
        private CanvasGroup _group;

        internal void Configure(Button button)
        {
            _button = button;
            // Reuses a CanvasGroup already on the object.
            _group = gameObject.GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
        }

        /// <summary>
        /// Applied every frame: while the title menu is hidden the entry is invisible, ignores
        /// raycasts and cannot be pressed.
        /// </summary>
        private void LateUpdate()
        {
            bool visible = MenuInputs.TitleVisible(FejdStartup.instance);
            _group.alpha = visible ? 1f : 0f;
            _group.blocksRaycasts = visible;
            if (_button)
            {
                _button.interactable = visible && QuickJoin.Attempt == null;
            }
        }
    }
}
