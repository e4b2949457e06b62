/*
 * A pause-menu entry is cloned from the logout button, and clicking it opens the server page. It
 * shows only when the entry action is enabled, the page can open and CurrentServer does not hide
 * it for the server currently joined. One static button belongs to one Menu instance. Menu Start
 * and Show rebuild or refresh it, and the game's navigation update re-links it between the quit or
 * logout button above and the continue button below. The button is disabled while a quick join is
 * in progress.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    static class PauseJoinButton
    {
        internal static void Refresh(Menu menu)
        {
            if (!menu || !menu.menuEntriesParent || !menu.m_logoutButton) return;
            ServerTarget target;
            // The target from CanOpen is the one ShouldHide checks against the current server.
            bool entry = PresentationSettings.PauseEntryAction.Value != ServerClickAction.Disabled
                && ServerPage.CanOpen(out target, true)
                && !CurrentServer.ShouldHide(target, PresentationSettings.HideOnCurrentServer.Value);
            // A different Menu means the stored clone belongs to an old menu, so it is destroyed
            // before a new one is made.
            if (_menu != menu) Destroy();

            if (!_button && entry)
            {
                _menu = menu;
                _button = UnityEngine.Object.Instantiate(menu.m_logoutButton, menu.menuEntriesParent, false);
                _button.name = "ScrubbedTitleScreen_Server";
                // Replacing onClick drops the logout listeners copied with the clone.
                _button.onClick = new Button.ButtonClickedEvent();
                _button.onClick.AddListener(ConfirmSwitch);
                _button.transform.SetAsLastSibling();
                TMP_Text proto = _button.GetComponentInChildren<TMP_Text>(true);
                // The prototype's font size, or 18 as a fallback, becomes the upper bound for
                // auto-sizing.
                _fontSize = proto ? proto.fontSize : 18f;
                if (!_button.GetComponent<LayoutElement>())
                {
                    LayoutElement layout = _button.gameObject.AddComponent<LayoutElement>();
                    RectTransform protoRect = menu.m_logoutButton.GetComponent<RectTransform>();
                    // The row height copies the logout button, or 30 when it has no RectTransform,
                    // so the layout gives the entry the same height.
                    layout.preferredHeight = layout.minHeight = protoRect ? protoRect.rect.height : 30f;
                    layout.flexibleHeight = 0f;
                }
            }
            if (!_button) return;

            _button.gameObject.SetActive(entry);
            _button.interactable = QuickJoin.Attempt == null;
            TMP_Text text = _button.GetComponentInChildren<TMP_Text>(true);
            if (text && entry)
            {
                text.text = QuickJoin.PageName;
                text.richText = false;
                text.enableAutoSizing = true;
                // Long page names shrink down to 65% of the base size, which is 11.7 for an
                // 18-point font.
                text.fontSizeMin = _fontSize * 0.65f;
                text.fontSizeMax = _fontSize;
                text.fontSize = _fontSize;
                text.color = Color.white;
                text.raycastTarget = true;
            }

            // The rebuild applies the new or hidden entry to the list at once instead of on a
            // later layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(menu.menuEntriesParent);
            Navigation(menu);
        }

        static void ConfirmSwitch() => ServerPage.FromPause(_menu);

        internal static void Navigation(Menu menu)
        {
            if (_menu != menu || !_button) return;
            // The quit button is the neighbour above when it is visible, and otherwise the logout
            // button is.
            Button focusNeighbor = menu.m_quitButton && menu.m_quitButton.gameObject.activeSelf ? menu.m_quitButton : menu.m_logoutButton;
            Button continueButton = menu.m_continueButton;
            bool active = _button.gameObject.activeSelf;
            UnityEngine.UI.Navigation navigation = _button.navigation;
            navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            navigation.selectOnUp = focusNeighbor;
            navigation.selectOnDown = continueButton;
            _button.navigation = navigation;
            navigation = focusNeighbor.navigation;
            // While the entry is hidden, the neighbour links straight to continue so navigation
            // skips it.
            navigation.selectOnDown = active ? _button : continueButton;
            focusNeighbor.navigation = navigation;
            navigation = continueButton.navigation;
            navigation.selectOnUp = active ? _button : focusNeighbor;
            continueButton.navigation = navigation;
        }

        /// <summary>
        /// Gives keyboard and gamepad focus back to the entry when its page closes, as the game's
        /// own popups on this menu hand it back to their button.
        /// </summary>
        internal static void Select(Menu menu)
        {
            if (_menu == menu && _button && _button.gameObject.activeInHierarchy) _button.Select();
        }

        internal static void Destroy()
        {
            // Clearing both statics lets the next Refresh build a new clone.
            if (_button) UnityEngine.Object.Destroy(_button.gameObject);
            _button = null;
            _menu = null;
        }

        static Button _button;
        static Menu _menu;
        static float _fontSize;
    }

    [HarmonyPatch(typeof(Menu), nameof(Menu.Start))]
    static class MenuStartPatch
    {
        static void Postfix(Menu __instance) => PauseJoinButton.Refresh(__instance);
    }
    [HarmonyPatch(typeof(Menu), nameof(Menu.Show))]
    static class MenuShowPatch
    {
        /// <summary>
        /// The crosshair change applied here is undone in the Menu.Hide prefix through
        /// CrosshairVisibility.Restore.
        /// </summary>
        static void Postfix(Menu __instance) { PauseJoinButton.Refresh(__instance); CrosshairVisibility.Apply(Hud.instance); }
    }
    [HarmonyPatch(typeof(Menu), nameof(Menu.UpdateNavigation))]
    static class MenuNavigationPatch
    {
        /// <summary>
        /// Running after the game's own navigation update keeps the entry's links in place.
        /// </summary>
        static void Postfix(Menu __instance) => PauseJoinButton.Navigation(__instance);
    }
}
