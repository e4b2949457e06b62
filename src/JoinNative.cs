/*
 * Reflection bridge to private FejdStartup and ZSteamMatchmaking members. It reads and clears
 * queued join requests, sets the server password, selects a character profile and backs the start
 * menu out of a join. Matches compares dedicated host and port, and CurrentServer and
 * JoinRequestPatch reuse it. JoinRequestPatch cancels a pending quick join when another server is
 * requested and reports every processed request to QuickJoin.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class JoinNative
    {
        private static readonly FieldInfo QueuedServer = AccessTools.Field(typeof(FejdStartup), "m_queuedJoinServer");
        private static readonly FieldInfo RequestedServer = AccessTools.Field(typeof(ZSteamMatchmaking), "m_joinData");
        private static readonly MethodInfo SetPassword = AccessTools.PropertySetter(typeof(FejdStartup), "ServerPassword");
        private static readonly FieldInfo Profiles = AccessTools.Field(typeof(FejdStartup), "m_profiles");
        private static readonly FieldInfo ProfileIndex = AccessTools.Field(typeof(FejdStartup), "m_profileIndex");
        private static readonly MethodInfo UpdateCharacters = AccessTools.Method(typeof(FejdStartup), "UpdateCharacterList");
        private static readonly FieldInfo MenuAnimator = AccessTools.Field(typeof(FejdStartup), "m_menuAnimator");

        /// <summary>
        /// True only when every member lookup resolved. Validate turns false into an exception, and
        /// ClearRequest returns early on it.
        /// </summary>
        internal static bool Available => QueuedServer != null && RequestedServer != null && SetPassword != null &&
            Profiles != null && ProfileIndex != null && UpdateCharacters != null && MenuAnimator != null;
        internal static void Validate()
        {
            if (!Available)
                throw new MissingMemberException("Valheim's queued-join/password API changed.");
        }

        /// <summary>
        /// Only dedicated data can match; the host is compared case-insensitively, so "MyHost"
        /// equals "myhost" on the same port.
        /// </summary>
        internal static bool Matches(ServerJoinData data, ServerTarget server) =>
            server is not null && data.m_type == ServerJoinDataType.Dedicated && data.Dedicated.m_port == server.Port &&
            string.Equals(data.Dedicated.m_host, server.Host, StringComparison.OrdinalIgnoreCase);
        internal static ServerJoinData Queued(FejdStartup startup) => (ServerJoinData)QueuedServer.GetValue(startup);
        /// <summary>
        /// The setter belongs to a static property, so it is invoked with no target.
        /// </summary>
        internal static void Password(string value) => SetPassword.Invoke(null, new object[] { value });

        internal static bool SelectMostRecentCharacter(FejdStartup startup)
        {
            string filename = PlatformPrefs.GetString("profile", "");
            // Returns false when no profile filename is stored or the profile field is not a List
            // of PlayerProfile.
            if (string.IsNullOrEmpty(filename) || Profiles.GetValue(startup) is not System.Collections.Generic.List<PlayerProfile> profiles) return false;
            for (int index = 0; index < profiles.Count; index++)
            {
                if (profiles[index].GetFilename() != filename) continue;
                ProfileIndex.SetValue(startup, index);
                // The list is refreshed after the index changes so the menu shows the newly
                // selected profile.
                UpdateCharacters.Invoke(startup, null);
                return true;
            }
            return false;
        }

        internal static bool SelectCurrentCharacter(FejdStartup startup, JoinAttempt attempt)
        {
            // Player ID, filename and file source must all match, so a same-named profile from
            // another source is not chosen.
            if (attempt.CharacterFilename is null || Profiles.GetValue(startup) is not System.Collections.Generic.List<PlayerProfile> profiles) return false;
            for (int index = 0; index < profiles.Count; index++)
            {
                var profile = profiles[index];
                if (profile.GetPlayerID() != attempt.CharacterId || profile.GetFilename() != attempt.CharacterFilename ||
                    profile.m_fileSource.ToString() != attempt.CharacterSource) continue;
                ProfileIndex.SetValue(startup, index);
                UpdateCharacters.Invoke(startup, null);
                return true;
            }
            return false;
        }
        // Clear only the selected target's queued request when wrapped code returns without a join packet.
        internal static void ClearRequest(ServerTarget server)
        {
            if (!Available) return;
            // Each stored request is cleared only when it targets this server, so a request for
            // another server stays queued.
            if (ZSteamMatchmaking.instance is { } matching && Matches((ServerJoinData)RequestedServer.GetValue(matching), server))
                RequestedServer.SetValue(matching, ServerJoinData.None);
            var startup = FejdStartup.instance;
            if (startup && Matches(Queued(startup), server))
                QueuedServer.SetValue(startup, ServerJoinData.None);
        }
        // Vanilla ProceedJoinRequest finalizes its server-list UI through inactive canvases.
        // Reuse its upstream failed-join recovery and replay the completed title fade-in.
        internal static void ReturnToMenu(FejdStartup startup)
        {
            // Cancels any pending scene load before hiding the loading screen and leaving
            // character selection.
            startup.CancelInvoke("LoadMainSceneIfBackendSelected");
            if (startup.m_loading) startup.m_loading.SetActive(false);
            startup.SetServerToJoin(ServerJoinData.None);
            startup.OnSelelectCharacterBack();
            if (MenuAnimator.GetValue(startup) is Animator animator && animator)
            {
                // FadeOut is reset first so a pending fade-out cannot fire after FadeIn.
                animator.ResetTrigger("FadeOut");
                animator.SetTrigger("FadeIn");
            }
        }
    }

    // A join request for any other server cancels the pending quick join;
    // the postfix reports each processed request.
    [HarmonyPatch(typeof(FejdStartup), "ProceedJoinRequest")]
    internal static class JoinRequestPatch
    {
        private static void Prefix(ServerJoinData joinData)
        {
            // Runs before vanilla handles the request, so the quick join is cancelled as soon as a
            // different server is requested.
            if (QuickJoin.Attempt is not null && !JoinNative.Matches(joinData, QuickJoin.Attempt.Server)) QuickJoin.Cancel();
        }
        private static void Postfix(FejdStartup __instance, ServerJoinData joinData) { QuickJoin.Accepted(__instance, joinData); }
    }
}
