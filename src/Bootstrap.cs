/*
 * Harmony patches and static controllers for a title-screen server shortcut, a server information
 * page, a changelog text override and an "sts reload" console command. A click on the title or a
 * pause-menu entry either joins at once or opens a YesNoPopup page that can step from splash to
 * confirmation before joining. QuickJoin keeps a single JoinAttempt and moves it through stages as
 * game callbacks arrive: Queued, ChoosingCharacter, Connecting, or LeavingWorld first when
 * switching from inside a world. ServerPage tracks which popup is its own and uses frame counters
 * so one key press is not handled twice. Menu.Update and FejdStartup.UpdateKeyboard are skipped
 * while the page owns input.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace AlbeRel.ScrubbedTitleScreen
{
    /// <summary>
    /// Postfix on ChangeLog.GetPlatformText that lets ProjectChangelog.Replace rewrite the returned
    /// text in place through the ref result.
    /// </summary>
    [HarmonyPatch(typeof(ChangeLog), "GetPlatformText")]
    internal static class ProjectChangelogTextPatch
    {
        private static void Postfix(
            ChangeLog __instance,
            ref string __result)
        {
            ProjectChangelog.Replace(__instance, ref __result);
        }
    }

    /// <summary>
    /// State of one join in progress, held in QuickJoin.Attempt from the moment it is queued or a
    /// world is left until it succeeds, fails or is cancelled.
    /// </summary>
    internal sealed class JoinAttempt
    {
        internal ServerTarget Server;
        internal JoinStage Stage;
        /// <summary>
        /// The Game that was running when Switch began; FrontendReady only queues the join once
        /// this reference reads as destroyed.
        /// </summary>
        internal Game Origin;
        internal FejdStartup Frontend;
        internal ZNet Network;
        /// <summary>
        /// Character identity captured from the running profile by Switch, so
        /// SelectCurrentCharacter can pick the same character after logout.
        /// </summary>
        internal long CharacterId;
        internal string CharacterFilename;
        internal string CharacterSource;
        /// <summary>
        /// True for title-screen joins, which pick the most recently used character instead of the
        /// captured one.
        /// </summary>
        internal bool UseRecentCharacter;
    }
    internal static class QuickJoin
    {
        private static ConfigEntry<string> _name;
        private static ConfigEntry<string> _address;
        private static ConfigEntry<string> _password;
        /// <summary>
        /// Null means no join is in flight; every entry point refuses to start while it is set, so
        /// at most one attempt exists.
        /// </summary>
        internal static JoinAttempt Attempt;
        /// <summary>
        /// Endpoint and password the server last rejected; CanSupplyPassword uses the pair so the
        /// same rejected password is not sent again automatically.
        /// </summary>
        private static string _rejectedEndpoint;
        private static string _rejectedPassword;
        internal static bool HasServer =>
            ReadServer(out _);

        /// <summary>
        /// Falls back in order: the parsed server's name, then "Information" for a blank Name, then
        /// the trimmed Name, e.g. Name " Hub " with no valid Address gives "Hub".
        /// </summary>
        internal static string PageName =>
            ReadServer(out ServerTarget server) ?
                server.Name : string.IsNullOrWhiteSpace(_name?.Value) ? "Information" : _name.Value.Trim();

        /// <summary>
        /// JoiningAvailable is read first so the warning appears before any config is bound; a
        /// non-blank Address that fails to parse only warns, leaving the information page usable.
        /// </summary>
        internal static void Initialize(ConfigFile config)
        {
            JoiningAvailable = JoinNative.Available;
            if (!JoiningAvailable)
                Plugin.Warn("Valheim joining API changed; server shortcuts cannot connect. Local artwork and information pages remain available.");

            _name = ConfigMigration.Bind(config, "Server", "Name", "",
                new ConfigDescription(
                    "Name shown in the menus and server page. Blank uses the hostname, or Information if no Address is set."));
            _address = ConfigMigration.Bind(config, "Server", "Address", "",
                new ConfigDescription(
                    "Server IP or hostname, optionally with :port. Example: play.example.com:2456. The default port is 2456. Blank disables joining, not the information page."));
            _password = ConfigMigration.Bind(config, "Server", "Password", "",
                new ConfigDescription(
                    "Password entered automatically. Blank lets Valheim ask if needed."));
            // Any edit to the three server entries refreshes the title image and the pause-menu
            // join button without a restart.
            _name.SettingChanged += SettingsChanged;
            _address.SettingChanged += SettingsChanged;
            _password.SettingChanged += SettingsChanged;
            if (!string.IsNullOrWhiteSpace(_address.Value) && !HasServer)
                Plugin.Warn("Server Address is invalid; joining is disabled. Local splash artwork and tips remain accessible.");
        }

        private static bool ReadServer(out ServerTarget target) =>
            ServerTarget.TryCreate(_name?.Value, _address?.Value, _password?.Value, out target);

        private static void SettingsChanged(object sender, EventArgs args)
        {
            // While Plugin.Reloading is set, these change events do not trigger a refresh.
            if (Plugin.Reloading)
                return;
            Plugin.RefreshCustomImage(FejdStartup.instance, false);
            PauseJoinButton.Refresh(Menu.instance);
        }

        /// <summary>
        /// Restores the confirmation UI, clears the current-server record and cancels any attempt
        /// before unhooking events and removing the pause button.
        /// </summary>
        internal static void Dispose()
        {
            SwitchConfirmation.Restore(null);
            CurrentServer.Clear();
            Cancel();
            _name.SettingChanged -= SettingsChanged;
            _address.SettingChanged -= SettingsChanged;
            _password.SettingChanged -= SettingsChanged;
            PauseJoinButton.Destroy();
            _rejectedPassword = null;
            _rejectedEndpoint = null;
        }

        internal static bool GetServer(out ServerTarget target) =>
            ReadServer(out target);

        /// <summary>
        /// Refuses while the main menu is hidden, the changelog or a popup is showing, an attempt
        /// exists, matchmaking is missing or the Address doesn't parse; otherwise it queues the
        /// endpoint and waits for Accepted.
        /// </summary>
        internal static void JoinFromLogo()
        {
            FejdStartup startup = FejdStartup.instance;
            if (!JoiningAvailable || !startup || !startup.m_mainMenu || !startup.m_mainMenu.activeInHierarchy ||
                (startup.m_changeLog && startup.m_changeLog.activeInHierarchy) ||
                UnifiedPopup.IsVisible() || Attempt != null ||
                ZSteamMatchmaking.instance == null || !ReadServer(out ServerTarget target))
                return;

            Attempt = new JoinAttempt
            {
                Server = target,
                Stage = JoinStage.Queued,
                UseRecentCharacter = true
            };
            ZSteamMatchmaking.instance.QueueServerJoin(target.Endpoint);
        }

        /// <summary>
        /// Starts a switch from inside a world: the attempt begins at LeavingWorld and the join is
        /// only queued later, by FrontendReady.
        /// </summary>
        internal static void Switch(ServerTarget target, Menu menu)
        {
            if (!JoiningAvailable || Attempt != null || !menu || !Game.instance || Game.instance.IsShuttingDown())
                return;
            Attempt = new JoinAttempt { Server = target, Stage = JoinStage.LeavingWorld, Origin = Game.instance };
            PlayerProfile profile = Game.instance.GetPlayerProfile();
            if (profile != null)
            {
                Attempt.CharacterId = profile.GetPlayerID();
                Attempt.CharacterFilename = profile.GetFilename();
                Attempt.CharacterSource = profile.m_fileSource.ToString();
            }
            // Logs out through the pause menu's own confirm path, which leaves the world before
            // the title screen returns.
            menu.OnLogoutYes();
        }

        /// <summary>
        /// Called when the title screen becomes ready. A switch continues only if its origin Game
        /// is gone and no new Game exists; any other pending attempt, in any stage, is cancelled
        /// here.
        /// </summary>
        internal static void FrontendReady()
        {
            if (Attempt?.Stage == JoinStage.LeavingWorld && !Attempt.Origin && !Game.instance &&
                ZSteamMatchmaking.instance != null)
            {
                Attempt.Stage = JoinStage.Queued;
                ZSteamMatchmaking.instance.QueueServerJoin(Attempt.Server.Endpoint);
            }
            else
                Cancel();
        }

        /// <summary>
        /// Clears the native join request for the attempt's server before dropping the attempt, so
        /// a stale request isn't left queued.
        /// </summary>
        internal static void Cancel()
        {
            if (Attempt != null)
                JoinNative.ClearRequest(Attempt.Server);
            Attempt = null;
        }

        internal static void ConnectionFailed(FejdStartup startup)
        {
            // Reacts only to failures belonging to this attempt: it must be connecting, from the
            // same FejdStartup, and for the matching server.
            if (!startup || Attempt?.Stage != JoinStage.Connecting || Attempt.Frontend != startup ||
                !JoinNative.Matches(startup.GetServerToJoin(), Attempt.Server))
                return;
            Cancel();
            JoinNative.ReturnToMenu(startup);
        }

        internal static void Accepted(FejdStartup startup, ServerJoinData requested)
        {
            // Ignores acceptance of any server other than the one this attempt queued.
            if (Attempt?.Stage != JoinStage.Queued || !JoinNative.Matches(requested, Attempt.Server))
                return;
            // The startup's queued join must still be this server; if something replaced it, the
            // attempt is cancelled instead of starting a character.
            if (JoinNative.Matches(JoinNative.Queued(startup), Attempt.Server))
            {
                Attempt.Stage = JoinStage.ChoosingCharacter;
                // If character selection returns false, OnCharacterStart isn't called and the
                // attempt stays at ChoosingCharacter.
                if (Attempt.UseRecentCharacter
                        ? JoinNative.SelectMostRecentCharacter(startup)
                        : JoinNative.SelectCurrentCharacter(startup, Attempt))
                    startup.OnCharacterStart();
            }
            else
                Cancel();
        }

        internal static void Success(ZNet net, ZRpc rpc)
        {
            // Counts as success only for a client connection whose server peer uses this rpc.
            if (Attempt?.Stage != JoinStage.Connecting || net.IsServer() ||
                ZNet.GetConnectionStatus() != ZNet.ConnectionStatus.Connected ||
                net.GetServerPeer()?.m_rpc != rpc)
                return;
            // A successful connect forgets any earlier password rejection.
            _rejectedPassword = null;
            _rejectedEndpoint = null;
            Attempt = null;
        }

        internal static void Error(ZNet net, ZRpc rpc, int error)
        {
            // Only errors from the server peer of a connecting client end the attempt.
            if (Attempt?.Stage != JoinStage.Connecting || net.IsServer() ||
                !net.GetPeers().Exists(peer => peer.m_server && peer.m_rpc == rpc))
                return;
            // Remembers a rejected password with its endpoint, e.g. "abc" on host:2456; later
            // attempts with that same pair won't auto-supply it until the Address or Password
            // changes or a connect succeeds.
            if (error == (int)ZNet.ConnectionStatus.ErrorPassword)
            {
                _rejectedEndpoint = Attempt.Server.Endpoint;
                _rejectedPassword = Attempt.Server.Password;
            }
            Cancel();
        }

        /// <summary>
        /// True only while connecting, with a non-empty configured password, and when the endpoint
        /// or password differs from the last rejected pair.
        /// </summary>
        internal static bool CanSupplyPassword =>
            Attempt?.Stage == JoinStage.Connecting &&
            !string.IsNullOrEmpty(Attempt.Server.Password) &&
            (_rejectedEndpoint != Attempt.Server.Endpoint ||
             _rejectedPassword != Attempt.Server.Password);

        /// <summary>
        /// Defaults to true and is set from JoinNative.Available during Initialize.
        /// </summary>
        internal static bool JoiningAvailable { get; private set; } = true;
    }

    /// <summary>
    /// Adds an "sts" console command to Terminal's private static command table, read through
    /// reflection, keeping any command it displaces.
    /// </summary>
    internal static class ReloadCommand
    {
        private static readonly FieldInfo Commands =
            AccessTools.Field(typeof(Terminal), "commands");

        private static Terminal.ConsoleCommand _command;
        private static Terminal.ConsoleCommand _previous;

        /// <summary>
        /// Returns without effect if the command table can't be read or this command was already
        /// created.
        /// </summary>
        internal static void Register()
        {
            Dictionary<string, Terminal.ConsoleCommand> commands = Commands?.GetValue(null) as Dictionary<string, Terminal.ConsoleCommand>;
            if (commands == null)
                return;

            // The prior "sts" entry is looked up before the new command is built so Dispose can
            // put it back.
            commands.TryGetValue("sts", out Terminal.ConsoleCommand existing);

            if (_command != null)
                return;

            _previous = existing;
            _command = new Terminal.ConsoleCommand(
                "sts", "sts reload — reload Scrubbed Title Screen config and PNGs.",
                args =>
                {
                    // Accepts exactly "sts reload", case-insensitive, and prints Plugin.Reload's
                    // returned text to the console.
                    if (args.Length != 2 || !string.Equals(args[1], "reload", StringComparison.OrdinalIgnoreCase))
                    {
                        args.Context.AddString("Usage: sts reload");
                        return;
                    }
                    args.Context.AddString(Plugin.Reload());
                }, false, false, false, false, false, false,
                () => new List<string> { "reload" }, false, false, false);
        }

        internal static void Dispose()
        {
            Dictionary<string, Terminal.ConsoleCommand> commands = Commands?.GetValue(null) as Dictionary<string, Terminal.ConsoleCommand>;
            // Only acts if "sts" still maps to this command, so a command registered later by
            // someone else is left alone; otherwise the displaced entry is restored or the key
            // removed.
            if (commands != null && commands.TryGetValue("sts", out Terminal.ConsoleCommand current) &&
                ReferenceEquals(current, _command))
            {
                if (_previous != null)
                    commands["sts"] = _previous;
                else
                    commands.Remove("sts");
            }

            _previous = null;
            _command = null;
        }
    }

    /// <summary>
    /// Registers the command each time Terminal.InitTerminal runs; Register itself skips repeats.
    /// </summary>
    [HarmonyPatch(typeof(Terminal), "InitTerminal")]
    internal static class ReloadCommandPatch
    {
        private static void Postfix() =>
            ReloadCommand.Register();
    }


    /// <summary>
    /// Owns the server information popup: which YesNoPopup is its own, the stage it shows, and
    /// frame stamps that keep one input from acting twice.
    /// </summary>
    internal static class ServerPage
    {
        /// <summary>
        /// Frame in which the page last closed; HandleBack swallows input for that frame so the
        /// closing key doesn't reach the menu too. -1 means never.
        /// </summary>
        internal static int ClosedFrame { get; private set; } = -1;
        private static PopupBase _page;
        private static ServerTarget _server;
        private static Menu _menu;
        /// <summary>
        /// Set when Close is requested while the page isn't the visible popup; Shown then closes
        /// it, and Proceed and Join refuse to act.
        /// </summary>
        private static bool _invalidated;
        private static bool _fromPause;
        private static bool _returnToSplash;
        /// <summary>
        /// Proceed ignores input in the frame the page opened or changed stage, so the press that
        /// opened it does not also confirm it.
        /// </summary>
        private static int _openedFrame;
        private static int _stageChangedFrame = -1;

        internal static ServerPageStage Stage { get; private set; }
        internal static bool ReturnToSplash => _returnToSplash;

        internal static bool FromPauseMenu => _fromPause;
        internal static string ContinueLabel
        {
            get
            {
                if (!Connected)
                    return "Join";
                return "Connected";
            }
        }
        internal static bool HasServer => _server != null;
        internal static bool CanJoin => HasServer && !Connected && QuickJoin.JoiningAvailable;
        /// <summary>
        /// Excludes the frame of a stage change, when the stage has just become Splash.
        /// </summary>
        internal static bool Browsing =>
            Active && Stage == ServerPageStage.Splash && Time.frameCount != _stageChangedFrame;

        internal static bool Active { get; private set; }

        internal static bool Connected => CurrentServer.IsConfigured(_server);

        /// <summary>
        /// The page can open with no valid server as long as there is confirmation content or tips
        /// to show.
        /// </summary>
        internal static bool CanOpen(out ServerTarget server, bool fromPause = false)
        {
            bool configured = QuickJoin.GetServer(out server);
            return configured || HasContent(fromPause);
        }

        private static bool HasContent(bool fromPause)
        {
            if (ConfirmationPresentation.HasContent())
                return true;
            TipSettings settings = PresentationSettings.PageTips(fromPause);
            return settings != null && settings.HasContent;
        }

        internal static void FromTitle()
        {
            FejdStartup startup = FejdStartup.instance;
            if (PresentationSettings.TitleClickAction.Value == ServerClickAction.Disabled || !startup ||
                !startup.m_mainMenu || !startup.m_mainMenu.activeInHierarchy ||
                (startup.m_changeLog && startup.m_changeLog.activeInHierarchy) ||
                UnifiedPopup.IsVisible() || !MenuInputs.TitleVisible(startup) ||
                MenuInputs.TextEntryActive() ||
                QuickJoin.Attempt != null || !CanOpen(out ServerTarget server))
                return;

            // With a server and joining available, the title click action chooses an immediate
            // join, the page opened at Confirmation, or otherwise the Splash stage.
            if (server != null && QuickJoin.JoiningAvailable &&
                PresentationSettings.TitleClickAction.Value == ServerClickAction.JoinImmediately)
                QuickJoin.JoinFromLogo();
            else
                Open(server, null,
                    server != null && QuickJoin.JoiningAvailable &&
                    PresentationSettings.TitleClickAction.Value == ServerClickAction.ShowJoinPrompt
                        ? ServerPageStage.Confirmation : ServerPageStage.Splash);
        }

        /// <summary>
        /// Besides the title checks, this also hides the entry when CurrentServer.ShouldHide says
        /// so for the configured server.
        /// </summary>
        internal static void FromPause(Menu menu)
        {
            if (PresentationSettings.PauseEntryAction.Value == ServerClickAction.Disabled || !menu ||
                !menu.m_menuDialog || !menu.m_menuDialog.gameObject.activeInHierarchy ||
                UnifiedPopup.IsVisible() || QuickJoin.Attempt != null || !CanOpen(out ServerTarget server, true) ||
                CurrentServer.ShouldHide(server, PresentationSettings.HideOnCurrentServer.Value))
                return;

            // Never switches or prompts when already on the configured server; the page then opens
            // at Splash.
            if (server != null && QuickJoin.JoiningAvailable &&
                PresentationSettings.PauseEntryAction.Value == ServerClickAction.JoinImmediately &&
                !CurrentServer.IsConfigured(server))
                QuickJoin.Switch(server, menu);
            else
                Open(server, menu,
                    server != null && QuickJoin.JoiningAvailable && !CurrentServer.IsConfigured(server) &&
                    PresentationSettings.PauseEntryAction.Value == ServerClickAction.ShowJoinPrompt
                        ? ServerPageStage.Confirmation : ServerPageStage.Splash);
        }

        /// <summary>
        /// Resets all page state before pushing, and does nothing if UnifiedPopup isn't available.
        /// </summary>
        private static void Open(ServerTarget server, Menu menu, ServerPageStage stage, bool returnToSplash = false)
        {
            if (!UnifiedPopup.IsAvailable())
                return;

            _server = server;
            _menu = menu;
            // Unity's object-to-bool conversion: true only when a live Menu was passed.
            _fromPause = menu;
            _invalidated = false;
            Stage = stage;
            _returnToSplash = returnToSplash;
            _openedFrame = Time.frameCount;
            _stageChangedFrame = -1;
            // Message chain: no server gives an empty message; connected, pause-menu and title
            // entries each get their own prompt text.
            BottomInformation.NewJoinOpening();
            string message = server == null ? "" :
                Connected ? "You are connected to this server." :
                menu ? "Save your character, log out, and join this server?" :
                    "Join this server with your most recently selected character?";
            // Both callbacks capture this popup, so clicks from an older page instance fail the
            // _page check and do nothing.
            PopupBase expected = null;
            _page = expected = new YesNoPopup(
                QuickJoin.PageName, message,
                () => Proceed(expected), () => Back(expected), false, true);
            // Hides the title image before the popup is pushed.
            Plugin.SetTitleImageVisible(false, false);
            UnifiedPopup.Push(_page);
        }

        private static void Proceed(PopupBase expected)
        {
            if (!Active || _page != expected || _invalidated || !CanJoin ||
                QuickJoin.Attempt != null || Time.frameCount == _openedFrame)
                return;
            // From Splash with ConfirmBeforeJoining set, Join advances to Confirmation and marks
            // Back to return to Splash; otherwise it joins directly.
            if (Stage == ServerPageStage.Splash && PresentationSettings.ConfirmBeforeJoining.Value)
                ChangeStage(ServerPageStage.Confirmation, true);
            else
                Join();
        }

        private static void Back(PopupBase expected)
        {
            // Back is ignored in the frame the stage changed, so the press that changed it doesn't
            // undo it.
            if (!Active || _page != expected || Time.frameCount == _stageChangedFrame)
                return;
            // A confirmation reached from Splash goes back to Splash; one opened directly, or an
            // invalidated page, closes.
            if (Stage == ServerPageStage.Confirmation && _returnToSplash && !_invalidated)
                ChangeStage(ServerPageStage.Splash, false);
            else
                Close();
        }

        /// <summary>
        /// Stamps both frame fields with the current frame, so neither Proceed nor Back acts again
        /// until the next frame.
        /// </summary>
        private static void ChangeStage(ServerPageStage stage, bool returnToSplash)
        {
            Stage = stage;
            _returnToSplash = returnToSplash;
            _openedFrame = _stageChangedFrame = Time.frameCount;
            SwitchConfirmation.RefreshStage();
        }

        private static void Join()
        {
            if (!Active || _invalidated || !CanJoin || QuickJoin.Attempt != null)
                return;

            // Copies the state first because Close clears the server and menu fields.
            ServerTarget server = _server;
            Menu pauseMenu = _menu;
            bool fromPause = _fromPause;
            Close();
            // A pause-menu page switches only if its menu still exists; a title page joins from
            // the logo.
            if (fromPause)
            {
                if (pauseMenu)
                    QuickJoin.Switch(server, pauseMenu);
            }
            else
                QuickJoin.JoinFromLogo();
        }

        /// <summary>
        /// Called with whichever popup becomes visible; Active is true only when it is this page.
        /// </summary>
        internal static void Shown(PopupBase popup)
        {
            Active = _page != null && popup == _page;
            if (!Active)
                return;
            if (_invalidated)
            {
                Close();
                return;
            }
            // If SwitchConfirmation.Apply throws, the page is closed, the confirmation UI is
            // restored even if closing fails, and a warning is logged.
            try
            {
                SwitchConfirmation.Apply();
            }
            catch (Exception exception)
            {
                try { Close(); }
                finally { SwitchConfirmation.Restore(null); }
                Plugin.Warn("Server page could not open; returned to the menu: " + exception.Message);
            }
        }

        internal static void Suspended() => Active = false;

        /// <summary>
        /// While hidden behind another popup, closing only sets the invalidated flag; the page is
        /// popped when it is next shown.
        /// </summary>
        internal static void Close()
        {
            if (!Active)
            {
                if (_page != null)
                    _invalidated = true;
                return;
            }
            Menu menu = _menu;
            _page = null;
            _server = null;
            _menu = null;
            Active = false;
            ClosedFrame = Time.frameCount;
            // Pops the top popup, which is this page because Active is only true while it is the
            // visible one.
            UnifiedPopup.Pop();
            // Focus was on the page's buttons, which are gone with it.
            if (menu) PauseJoinButton.Select(menu);
        }

        /// <summary>
        /// After Close, _page is only still set if the page was not visible; it is then removed
        /// from UnifiedPopup's private stack by reflection.
        /// </summary>
        internal static void Disabled()
        {
            Close();
            object unifiedPopup = AccessTools.Field(typeof(UnifiedPopup), "instance")?.GetValue(null);
            Stack<PopupBase> popupStack = unifiedPopup == null ? null :
                AccessTools.Field(typeof(UnifiedPopup), "popupStack")?.GetValue(unifiedPopup) as Stack<PopupBase>;
            if (_page != null && popupStack != null)
            {
                // ToArray lists the stack top-first, so pushing from the last index back keeps the
                // order: bottom A, page P, top B gives [B, P, A], and pushing A then B rebuilds A
                // under B.
                PopupBase[] preserved = popupStack.ToArray();
                popupStack.Clear();
                for (int index = preserved.Length - 1; index >= 0; --index)
                    if (preserved[index] != _page)
                        popupStack.Push(preserved[index]);
            }
            Active = false;
            _page = null;
            _server = null;
            _menu = null;
        }

        /// <summary>
        /// Return value is whether Menu.Update or FejdStartup.UpdateKeyboard may run: false in the
        /// frame the page closed and while it is active, true otherwise.
        /// </summary>
        internal static bool HandleBack()
        {
            if (ClosedFrame == Time.frameCount)
                return false;
            if (!Active)
                return true;
            // Escape or gamepad B acts as Back on the visible page.
            if (ZInput.GetKeyDown(KeyCode.Escape, true) || ZInput.GetButtonDown("JoyButtonB"))
                Back(_page);
            return false;
        }
    }

    [HarmonyPatch(typeof(Menu), "Update")]
    internal static class ServerPagePauseInputPatch
    {
        /// <summary>
        /// Skips the pause menu's Update while the page owns input.
        /// </summary>
        private static bool Prefix() => ServerPage.HandleBack();
    }

    [HarmonyPatch(typeof(FejdStartup), "UpdateKeyboard")]
    internal static class ServerPageTitleInputPatch
    {
        private static bool Prefix(FejdStartup __instance)
        {
            if (!ServerPage.HandleBack())
                return false;
            // After the page lets input through, the title image navigation selection is synced
            // before the title keyboard handler runs.
            TitleImageNavigation.SyncSelected(__instance);
            return true;
        }
    }
}
