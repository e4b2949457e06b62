/*
 * Harmony patches follow a quick-join attempt, held in QuickJoin.Attempt, through the game's join,
 * handshake, logout and teardown steps, and tell CurrentServer when a server is joined, connected
 * or destroyed. A join to the attempt's server moves it to Connecting, and the handshake records
 * the attempt's ZNet and may set the password for that one call. Peer info reports success and RPC
 * errors are passed on. A join to another server, backing out of character select, declining the
 * EULA, an aborted logout or destruction of the attempt's network cancels the attempt, and connect
 * errors report failure. Each patch reads the same static attempt, and several act only when it is
 * null or at one stage.
 */
using System;
using HarmonyLib;

namespace AlbeRel.ScrubbedTitleScreen
{
    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.JoinServer))]
    static class JoiningPatch
    {
        static void Prefix(FejdStartup __instance)
        {
            // CurrentServer is told before the attempt check, so manual joins are tracked as well
            // as quick joins.
            CurrentServer.Joining(__instance.GetServerToJoin());
            if (QuickJoin.Attempt == null) return;
            // Joining a server other than the attempt's target drops the attempt instead of
            // carrying it into the unrelated connection.
            if (!JoinNative.Matches(__instance.GetServerToJoin(), QuickJoin.Attempt.Server))
                QuickJoin.Cancel();
            else
            {
                QuickJoin.Attempt.Stage = JoinStage.Connecting;
                QuickJoin.Attempt.Frontend = __instance;
            }
        }

        static void Postfix(FejdStartup __instance)
        {
            // If the attempt is still Connecting after JoinServer, but no scene load is scheduled
            // and the loading screen is hidden, the join did not start and is reported as a
            // failure.
            if (QuickJoin.Attempt?.Stage == JoinStage.Connecting
                && !__instance.IsInvoking("LoadMainSceneIfBackendSelected")
                && !__instance.m_loading.activeSelf)
                QuickJoin.ConnectionFailed(__instance);
        }
    }

    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.OnSelelectCharacterBack))]
    static class CharacterBackPatch
    {
        static void Prefix() => QuickJoin.Cancel();
    }

    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowConnectError), new[] { typeof(ZNet.ConnectionStatus) })]
    static class ConnectionFailurePatch
    {
        static void Prefix(FejdStartup __instance) => QuickJoin.ConnectionFailed(__instance);
    }

    [HarmonyPatch(typeof(EulaWindow), "DeclineButton")]
    static class EulaDeclinedPatch
    {
        static void Prefix() => QuickJoin.Cancel();
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_ClientHandshake))]
    static class PasswordPatch
    {
        /// <summary>
        /// Carries whether the game's password was overwritten, and its old value, from Prefix to
        /// Finalizer.
        /// </summary>
        internal struct Scope { internal bool Changed; internal string Previous; }

        static void Prefix(ZNet __instance, ZRpc rpc, bool needPassword, out Scope __state)
        {
            // With the default state Changed is false, so Finalizer leaves the password alone
            // after any early return.
            __state = default(Scope);
            // Only a handshake arriving from the server peer of a Connecting attempt is handled,
            // and a hosting ZNet is skipped.
            if (__instance.IsServer()
                || !(QuickJoin.Attempt?.Stage == JoinStage.Connecting
                     && __instance.GetPeers().Exists(peer => peer.m_server && peer.m_rpc == rpc)))
                return;

            QuickJoin.Attempt.Network = __instance;
            if (!needPassword) return;
            __state = new Scope { Changed = true, Previous = FejdStartup.ServerPassword };
            // Null is passed when QuickJoin.CanSupplyPassword is false.
            JoinNative.Password(QuickJoin.CanSupplyPassword ? QuickJoin.Attempt.Server.Password : null);
        }

        /// <summary>
        /// The finalizer runs even when the handshake throws, so the temporary password is always
        /// put back, and returning the exception unchanged keeps it propagating.
        /// </summary>
        static Exception Finalizer(Exception __exception, Scope __state)
        {
            if (__state.Changed) JoinNative.Password(__state.Previous);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
    static class ConnectedPatch
    {
        static void Postfix(ZNet __instance, ZRpc rpc)
        {
            CurrentServer.Connected(__instance, rpc);
            QuickJoin.Success(__instance, rpc);
        }
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_Error))]
    static class ErrorPatch
    {
        static void Prefix(ZNet __instance, ZRpc rpc, int error) => QuickJoin.Error(__instance, rpc, error);
    }

    [HarmonyPatch(typeof(Game), nameof(Game.ContinueLogout))]
    static class LogoutDecisionPatch
    {
        static void Postfix(Game __instance)
        {
            // ContinueLogout that did not begin a shutdown means the logout did not go ahead, so
            // an attempt waiting to leave the world is cancelled.
            if (QuickJoin.Attempt?.Stage == JoinStage.LeavingWorld && !__instance.IsShuttingDown())
                QuickJoin.Cancel();
        }
    }

    [HarmonyPatch(typeof(Menu), nameof(Menu.OnLogoutNo))]
    static class LogoutCancelPatch
    {
        static void Prefix() => QuickJoin.Cancel();
    }

    [HarmonyPatch(typeof(Menu), nameof(Menu.Hide))]
    static class LeaveMenuPatch
    {
        static void Prefix()
        {
            CrosshairVisibility.Restore();
            // Closing the menu while the game keeps running abandons a LeavingWorld attempt, and
            // the Game.instance check skips this when no game exists.
            if (QuickJoin.Attempt?.Stage == JoinStage.LeavingWorld && Game.instance && !Game.instance.IsShuttingDown())
                QuickJoin.Cancel();
        }
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnDestroy))]
    static class NetworkDestroyedPatch
    {
        static void Prefix(ZNet __instance)
        {
            CurrentServer.Destroyed(__instance);
            // Only the attempt's own ZNet, destroyed while still Connecting, cancels it.
            if (QuickJoin.Attempt != null && QuickJoin.Attempt.Network == __instance
                && QuickJoin.Attempt.Stage == JoinStage.Connecting)
                QuickJoin.Cancel();
        }
    }
}
