/*
 * Hides the HUD crosshair graphics while the server page is active or the menu dialog is showing,
 * recording each graphic's enabled state the first time. The UpdateCrosshair patch restores those
 * states before vanilla runs and hides them again afterwards.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class CrosshairVisibility
    {
        private static readonly System.Reflection.FieldInfo Crosshair = AccessTools.Field(typeof(Hud), "m_crosshair");
        private static readonly System.Reflection.FieldInfo Bow = AccessTools.Field(typeof(Hud), "m_crosshairBow");
        private static readonly Dictionary<Graphic, bool> Original = new Dictionary<Graphic, bool>();
        internal static void Apply(Hud hud)
        {
            Menu menu = Menu.instance;
            // Also returns when neither condition holds; the prefix has already restored the
            // graphics.
            if (!hud || (!ServerPage.Active && (!menu || !menu.m_menuDialog || !menu.m_menuDialog.gameObject.activeInHierarchy))) return;
            Hide(Crosshair?.GetValue(hud) as Graphic); Hide(Bow?.GetValue(hud) as Graphic);
        }
        private static void Hide(Graphic graphic)
        {
            if (!graphic) return;
            // Only the first state is stored, so repeated hides never record false as the
            // original.
            if (!Original.ContainsKey(graphic)) Original[graphic] = graphic.enabled;
            graphic.enabled = false;
        }
        internal static void Restore()
        {
            foreach (var pair in Original) if (pair.Key) pair.Key.enabled = pair.Value;
            Original.Clear();
        }
    }
    [HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
    internal static class CrosshairMenuPatch
    {
        private static void Prefix() { CrosshairVisibility.Restore(); }
        private static void Postfix(Hud __instance) { CrosshairVisibility.Apply(__instance); }
    }
}
