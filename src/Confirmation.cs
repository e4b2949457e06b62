/*
 * Restyles the confirmation popup's singleton instance when Apply runs. It enlarges the header
 * text by 15 percent, gives the full-screen cover a CanvasGroup, passes the cover to
 * ConfirmationPresentation and ServerPageControls, and fades the cover in. Static fields keep
 * every original value (font sizes, cover alpha, whether the CanvasGroup was added here) so
 * Restore can undo each change. Harmony prefixes on the popup's Show, Hide and OnDisable call
 * Restore with that popup, so the styling is removed before the popup changes state. Refresh and
 * RefreshStage re-run the helpers only while a styled popup and cover are held.
 */
using HarmonyLib;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class SwitchConfirmation
    {
        /// <summary>
        /// Private popup fields read by reflection; if any lookup fails, Apply does nothing.
        /// </summary>
        private static readonly FieldInfo Instance = AccessTools.Field(typeof(UnifiedPopup), "instance");
        private static readonly FieldInfo Header = AccessTools.Field(typeof(UnifiedPopup), "headerText");
        private static readonly FieldInfo Cover = AccessTools.Field(typeof(UnifiedPopup), "fullScreenBackgroundCover");
        /// <summary>
        /// State of the one popup styled now; Restore resets it to null or false.
        /// </summary>
        private static UnifiedPopup _popup;
        private static TMP_Text _header;
        private static CanvasGroup _cover;
        private static Coroutine _fade;
        private static float _fontSize;
        private static float _fontMin;
        private static float _fontMax;
        private static float _alpha;
        private static bool _addedGroup;

        internal static void Apply()
        {
            if (Instance == null || Header == null || Cover == null)
            {
                return;
            }
            // The instance field is static, so it is read with a null target.
            var popup = Instance.GetValue(null) as UnifiedPopup;
            if (!popup)
            {
                return;
            }
            // Undo any earlier styling before capturing originals; otherwise a second Apply would
            // record enlarged sizes and compound them, e.g. 30 becoming 34.5 and then 39.675.
            Restore();
            _popup = popup;
            _header = Header.GetValue(popup) as TMP_Text;
            if (_header)
            {
                _fontSize = _header.fontSize;
                _fontMin = _header.fontSizeMin;
                _fontMax = _header.fontSizeMax;
                _header.fontSize = _fontSize * 1.15F;
                _header.fontSizeMin = _fontMin * 1.15F;
                _header.fontSizeMax = _fontMax * 1.15F;
            }
            // Without a cover the header stays enlarged and _cover stays null, so Refresh is
            // skipped but Restore still resets the font sizes.
            var cover = Cover.GetValue(popup) as GameObject;
            if (!cover)
            {
                return;
            }
            _cover = cover.GetComponent<CanvasGroup>();
            // Remembers whether the CanvasGroup was created here, so Restore destroys only a
            // component it added.
            _addedGroup = !_cover;
            if (_addedGroup)
            {
                _cover = cover.AddComponent<CanvasGroup>();
            }
            // Captured before the helpers run, so Restore returns the cover's own alpha.
            _alpha = _cover.alpha;
            ConfirmationPresentation.Apply(cover);
            ServerPageControls.Apply(popup, cover);
            // Zeroed after the helpers have built their content, so everything starts hidden and
            // FadeIn reveals it together.
            _cover.alpha = 0.0F;
            _fade = popup.StartCoroutine(FadeIn());
            // If no coroutine was started, the cover is shown at once instead of staying
            // invisible.
            if (_fade == null && _cover)
            {
                _cover.alpha = 1F;
            }
        }

        /// <summary>
        /// Forced audio reload still happens when controls are not rebuilt, through RefreshAudio
        /// alone.
        /// </summary>
        internal static void Refresh(bool forceReloadAudio = false, bool refreshContent = true, bool refreshTips = true, bool refreshControls = true)
        {
            if (_popup && _cover)
            {
                ConfirmationPresentation.Refresh(_cover.gameObject, refreshContent, refreshTips);
                if (refreshControls)
                {
                    ServerPageControls.Apply(_popup, _cover.gameObject, forceReloadAudio);
                }
                else if (forceReloadAudio)
                {
                    ServerPageControls.RefreshAudio(true);
                }
            }
        }

        internal static void RefreshStage()
        {
            if (_popup && _cover)
            {
                ServerPageControls.Apply(_popup, _cover.gameObject, false);
            }
        }

        /// <summary>
        /// Uses unscaled time, so the quarter-second fade also runs while the time scale is zero;
        /// it ends at full alpha and clears _fade so Restore does not stop a finished coroutine.
        /// </summary>
        private static System.Collections.IEnumerator FadeIn()
        {
            float elapsed = 0.0F;
            while (_cover && elapsed < 0.25F)
            {
                yield return null;
                elapsed += Time.unscaledDeltaTime;
                if (_cover)
                {
                    _cover.alpha = PresentationMath.PageFadeOpacity(elapsed, 0.25F);
                }
            }
            if (_cover)
            {
                _cover.alpha = 1.0F;
            }
            _fade = null;
        }

        /// <summary>
        /// Called with no argument it always undoes; with a popup it acts only when that popup is
        /// the styled one, so events on other popups leave the styling alone.
        /// </summary>
        internal static void Restore(UnifiedPopup popup = null)
        {
            if (popup && popup != _popup)
            {
                return;
            }
            if (_popup && _fade != null)
            {
                _popup.StopCoroutine(_fade);
            }
            _fade = null;
            ServerPageControls.Restore();
            ConfirmationPresentation.Clear();
            if (_header)
            {
                _header.fontSize = _fontSize;
                _header.fontSizeMin = _fontMin;
                _header.fontSizeMax = _fontMax;
            }
            if (_cover)
            {
                _cover.alpha = _alpha;
                if (_addedGroup)
                {
                    UnityEngine.Object.Destroy(_cover);
                }
            }
            _popup = null;
            _header = null;
            _cover = null;
            _addedGroup = false;
        }
    }

    [HarmonyPatch(typeof(UnifiedPopup), "Show")]
    internal static class PopupShowPatch
    {
        private static void Prefix(UnifiedPopup __instance)
        {
            ServerPage.Suspended();
            SwitchConfirmation.Restore(__instance);
        }

        /// <summary>
        /// Harmony binds this parameter by name to Show's argument of the same name.
        /// </summary>
        private static void Postfix(PopupBase popup)
        {
            ServerPage.Shown(popup);
        }
    }

    [HarmonyPatch(typeof(UnifiedPopup), "Hide")]
    internal static class PopupHidePatch
    {
        private static void Prefix(UnifiedPopup __instance)
        {
            ServerPage.Suspended();
            SwitchConfirmation.Restore(__instance);
        }
    }

    [HarmonyPatch(typeof(UnifiedPopup), "OnDisable")]
    internal static class PopupDisabledPatch
    {
        private static void Prefix(UnifiedPopup __instance)
        {
            ServerPage.Disabled();
            SwitchConfirmation.Restore(__instance);
        }
    }
}
