/*
 * Runs the title screen scrubber after the start menu's SetupGui and after its Start, both at last
 * priority. Start also tells QuickJoin that the frontend is ready.
 */
using HarmonyLib;

namespace AlbeRel.ScrubbedTitleScreen
{
    [HarmonyPatch(typeof(FejdStartup), "SetupGui")]
    internal static class FejdStartupSetupGuiPatch
    {
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(FejdStartup __instance) { TitleScreenScrubber.Apply(__instance); }
    }
    [HarmonyPatch(typeof(FejdStartup), "Start")]
    internal static class FejdStartupStartPatch
    {
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(FejdStartup __instance) { TitleScreenScrubber.Apply(__instance); QuickJoin.FrontendReady(); }
    }
}
