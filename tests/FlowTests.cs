/*
 * These tests start the game through Harness, with config text, PNGs and text files written into
 * the temporary config folder first. They then drive the screen with clicks, key presses and
 * console lines, and read StandIn.Describe output. One test per branch covers what a title-image
 * click does, which look the Join button takes and what it falls back to, how hover-sound failures
 * are reported, which tip source and order the title tips use, when a rejected password is sent
 * again, and how failed joins and disconnects return keyboard navigation to the page entry.
 * Server-side effects are checked through each DedicatedServer's ReceivedPasswords and Players
 * lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace AlbeRel.ScrubbedTitleScreen.Tests
{
    /// <summary>The branches of the jobs' flows: click actions, Join button looks, tip sources and joining rules.</summary>
    public class FlowTests : Harness
    {
        /// <summary>
        /// No test here sets the title image's PNG file, so the plugin is expected to read this
        /// path on its own.
        /// </summary>
        private const string TitleImage = "Scrubbed_Title_Screen/TitleImage.png";

        [Theory]
        [InlineData(ServerClickAction.JoinImmediately)]
        [InlineData(ServerClickAction.ShowJoinPrompt)]
        [InlineData(ServerClickAction.Disabled)]
        public void TitleClickAction_DecidesWhatAClickOnTheTitleImageDoes(ServerClickAction action)
        {
            // The registered port is 2456, the same as ValheimStandIn.DefaultPort, so a config
            // Address with no port reaches this server.
            DedicatedServer server = ValheimStandIn.RegisterServer("play.example.com:2456");
            Png(TitleImage, 200, 100, 0xDD2222FF);
            Start("[1. Server]\nAddress = play.example.com\nTitle click action = " + action + "\n", "Astrid");

            // Thirty frames give JoinImmediately time to finish its connection before Players is
            // read.
            Click("ScrubbedTitleScreen_TitleImage", 30);

            // Only JoinImmediately lets the recent character in; the prompt and Disabled both
            // leave the Players list empty.
            Assert.Equal(action == ServerClickAction.JoinImmediately ? new[] { "Astrid" } : new string[0], server.Players);
            Assert.Equal(action == ServerClickAction.ShowJoinPrompt, Screen.Contains("Join this server with your most recently selected character?"));
            // With Disabled, the click must not open the join page either, which shows as no Back
            // button.
            if (action == ServerClickAction.Disabled)
                Assert.DoesNotContain("Text \"Back", Screen);
        }

        /// <summary>
        /// Each row pairs an appearance with the screen line it must draw. CustomImage shows
        /// JoinButton.png at 100x40, TitleImage reuses the 200x100 title texture, and Text draws a
        /// plain "Join" label.
        /// </summary>
        [Theory]
        [InlineData(JoinButtonAppearance.CustomImage, "ScrubbedTitleScreen_JoinButtonImage\" texture 100x40 #22AA22FF")]
        [InlineData(JoinButtonAppearance.TitleImage, "ScrubbedTitleScreen_JoinButtonImage\" texture 200x100 #DD2222FF")]
        [InlineData(JoinButtonAppearance.Text, "Text \"Join\"")]
        public void JoinButton_TakesTheConfiguredLook_AndLeadsToTheConfirmation(JoinButtonAppearance appearance, string shown)
        {
            Png(TitleImage, 200, 100, 0xDD2222FF);
            Png("Scrubbed_Title_Screen/JoinButton.png", 100, 40, 0x22AA22FF);
            // No server is registered because the test stops at the confirmation and never
            // connects.
            Start("[1. Server]\nAddress = play.example.com\n\n[5. Join Page Button]\nAppearance = " + appearance + "\n");

            Click("ScrubbedTitleScreen_TitleImage");
            Assert.Contains(shown, Screen);
            Assert.Equal(appearance == JoinButtonAppearance.Text, !Screen.Contains("JoinButtonImage"));

            // The fragment that identified the button is also what Click centres on, so this click
            // presses the button in whatever look it took.
            Click(shown);
            Assert.Contains("Join this server with your most recently selected character?", Screen);
        }

        [Fact]
        public void ArtworkSetToAMissingFile_GivesWayToTheBackdropAndTheTextButton()
        {
            Png(TitleImage, 200, 100, 0xDD2222FF);
            Png("Scrubbed_Title_Screen/JoinBackground.png", 64, 36, 0x101080FF);
            Png("Scrubbed_Title_Screen/Pages/01.png", 64, 36, 0x801010FF);
            // An existing but empty folder, used below as the image pages folder, so that no page
            // image can be found.
            Directory.CreateDirectory(Path.Combine(Folder, "Empty"));
            Start("[1. Server]\nAddress = play.example.com\n\n[5. Join Page Button]\nAppearance = TitleImage\n");
            Click("ScrubbedTitleScreen_TitleImage");
            // Before any change, the TitleImage look works, since the title image exists.
            Assert.Contains("ScrubbedTitleScreen_JoinButtonImage\" texture 200x100 #DD2222FF", Screen);

            // No JoinButton.png: the title image may not stand in for it.
            PresentationSettings.ButtonAppearance.Value = JoinButtonAppearance.CustomImage;
            // Missing.png is never written, so the join page's artwork setting points at nothing.
            Setting<string>("4. Join Page", "PNG file").Value = "Scrubbed_Title_Screen/Missing.png";
            Setting<string>("4. Join Page", "Image pages folder").Value = "Empty";
            // One frame lets the changed settings reach the open page.
            StandIn.Step();
            // PageDown would advance to a page image if one had been loaded.
            Press(KeyCode.PageDown);

            Assert.DoesNotContain("JoinButtonImage", Screen);
            Assert.Contains("Text \"Join\"", Screen);
            // The join background's colour marker must be gone too, because the page's PNG file
            // setting no longer names it.
            Assert.DoesNotContain("#101080FF", Screen);
            Assert.DoesNotContain("#801010FF", Screen);
        }

        [Fact]
        public void UndecodableHoverSound_IsReportedOnce()
        {
            Png(TitleImage, 200, 100, 0xDD2222FF);
            // The file exists but holds text, so it can be found but not decoded as audio.
            Write("Sounds/Hover.flac", "not audio");
            Start("[1. Server]\nAddress = play.example.com\n\n[2. Title Image]\nTitle hover sound file = Sounds/Hover.flac\n", "Astrid");
            // Leaving for the character selection and coming back builds the title again, and the
            // warning must still not repeat.
            Click("Text \"Start Game\"");
            Click("Text \"Back\"");
            // Warnings is the standard error stream that Harness captures for the whole test.
            Assert.Single(Regex.Matches(Warnings, "Hover sound could not load"));
        }

        [Fact]
        public void TitleTips_ReuseTheJoinLists_OpeningsFirst_ThenTheFileShuffled()
        {
            // The opening tip must come before any tip from the shared list.
            Write("Scrubbed_Title_Screen/OpeningTips.txt", "Welcome");
            Write("Scrubbed_Title_Screen/JoinTips.txt", "One\nTwo\nThree");
            // Only Enabled is set, so the tips come from the join page's files through the
            // defaults.
            Start("[7. Title Screen Tips]\nEnabled = true\n");
            Assert.Contains("Text \"Welcome\"", Screen);

            var drawn = new List<string>();
            // Forty-five draws are fifteen bags of three tips.
            for (int step = 0; step < 45; step++)
            {
                Press(KeyCode.PageDown);
                // The group is empty when none of the three tips is on screen, which makes the
                // comparisons below fail.
                drawn.Add(Regex.Match(Screen, "Text \"(One|Two|Three)\"").Groups[1].Value);
            }
            // The first bag holds each tip once; sorted by ordinal text order that reads One,
            // Three, Two.
            Assert.Equal(new[] { "One", "Three", "Two" }, drawn.Take(3).OrderBy(tip => tip));
            // In file order every bag would come One, Two, Three; fifteen shuffled bags all do so less than once in 10^9 runs.
            Assert.NotEqual(Enumerable.Range(0, 45).Select(step => new[] { "One", "Two", "Three" }[step % 3]), drawn);
        }

        [Theory]
        [InlineData("Password", "secret")]
        [InlineData("Address", "other.example.com")]
        public void RejectedPassword_IsNotSentAgain_UntilItOrTheAddressChanges(string key, string value)
        {
            // This server accepts "secret", while the config below saves "wrong".
            DedicatedServer server = ValheimStandIn.RegisterServer("play.example.com:2456", "secret");
            // The other server accepts "wrong", so a join there with the saved password succeeds.
            DedicatedServer other = ValheimStandIn.RegisterServer("other.example.com:2456", "wrong");
            // Turning the confirmation off makes Join connect straight away.
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\nPassword = wrong\n\n" +
                  "[4. Join Page]\nConfirm before joining = false\n", "Astrid");

            JoinFromTitle("Text \"Example Hall\"");
            // The first attempt sends the saved password, and the server rejects it.
            Assert.Equal(new[] { "wrong" }, server.ReceivedPasswords);
            Assert.Contains("Text \"Incorrect password\"", Screen);
            Click("Text \"OK\"");

            JoinFromTitle("Text \"Example Hall\"");
            // The second attempt sends nothing new; the game's own password prompt appears in its
            // place.
            Assert.Equal(new[] { "wrong" }, server.ReceivedPasswords);
            Assert.Contains("Text \"Password required\"", Screen);
            // Five frames let the cancelled prompt close before the setting changes.
            Click("Text \"Cancel\"", 5);

            // Changing either key ends the rejection, so the next join may send a password again.
            Setting<string>("1. Server", key).Value = value;
            JoinFromTitle("Text \"Example Hall\"");
            // After an Address change, the join goes to the other server, whose password is the
            // saved one.
            DedicatedServer joined = key == "Address" ? other : server;
            // For a Password change, the first server sees "wrong" and then "secret"; for an
            // Address change, the other server sees "wrong" once.
            Assert.Equal(key == "Address" ? new[] { "wrong" } : new[] { "wrong", "secret" }, joined.ReceivedPasswords);
            Assert.Equal(new[] { "Astrid" }, joined.Players);
        }

        [Fact]
        public void UnknownAddress_FailsOnTheTitleScreen_AndTheEntryCanBeTriedAgain()
        {
            // No server is registered at nowhere.example.com, so the connection cannot succeed.
            Start("[1. Server]\nName = Example Hall\nAddress = nowhere.example.com\n\n[4. Join Page]\nConfirm before joining = false\n", "Astrid");

            JoinFromTitle("Text \"Example Hall\"");
            Assert.Contains("Text \"Failed to connect\"", Screen);
            Click("Text \"OK\"");

            // After the failure the title entry must not be left disabled.
            Assert.DoesNotMatch("Text \"Example Hall\" at .*disabled", Screen);
            JoinFromTitle("Text \"Example Hall\"");
            // A second attempt reaches the connection again and fails the same way.
            Assert.Contains("Text \"Failed to connect\"", Screen);
        }

        [Fact]
        public void FailedSwitchFromThePauseMenu_LeavesTheTitleEntryInTheKeyboardNavigation()
        {
            // Only the other server exists, so a switch to play.example.com from the pause menu
            // fails.
            ValheimStandIn.RegisterServer("other.example.com:2456");
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n\n[4. Join Page]\nConfirm before joining = false\n", "Astrid");
            JoinThroughTheGame("other.example.com:2456");
            Press(KeyCode.Escape);
            Click("Text \"Example Hall\"");
            // Forty frames cover leaving the current server and the failed connection.
            Click("Text \"Join\"", 40);
            Click("Text \"OK\"");

            // Down then Up moves the focus away and back, so the entry is selected only if it is
            // still part of the navigation.
            Press(KeyCode.DownArrow);
            Press(KeyCode.UpArrow);
            Assert.Matches("Text \"Example Hall\" at .* \\[selected\\]", Screen);
        }

        [Fact]
        public void TitleEntry_BuiltWhileTheMenuIsHidden_JoinsTheKeyboardNavigation()
        {
            // With no config written, the plugin writes its defaults with an empty Name and an
            // empty Address.
            Start(null, "Astrid");
            // The title menu is hidden during the reload, so the entry is built while it is not
            // shown.
            Click("Text \"Start Game\"");
            // The edit relies on the default file holding the lines "Name = " and "Address = "
            // with nothing after them.
            File.WriteAllText(Path.Combine(Folder, ConfigName),
                ConfigText.Replace("Name = \n", "Name = Example Hall\n").Replace("Address = \n", "Address = play.example.com\n"));
            Type("sts reload");
            Click("Text \"Back\"");

            Press(KeyCode.DownArrow);
            Press(KeyCode.UpArrow);
            Assert.Matches("Text \"Example Hall\" at .* \\[selected\\]", Screen);
        }

        [Fact]
        public void StsReload_RereadsThePages_AndClosesAPageOfAnotherServer()
        {
            // The background and the three pages have distinct colours, so the screen line shows
            // which image is up.
            Png("Scrubbed_Title_Screen/JoinBackground.png", 64, 36, 0x101080FF);
            foreach (var (number, colour) in new[] { ("01", 0x801010FFu), ("02", 0x108010FFu), ("03", 0x808010FFu) })
                Png("Scrubbed_Title_Screen/Pages/" + number + ".png", 64, 36, colour);
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n", "Astrid");
            Click("Text \"Example Hall\"");
            // The page opens on the background; two PageDowns move to 01 and then to 02, the green
            // marker checked below.
            Press(KeyCode.PageDown);
            Press(KeyCode.PageDown);
            Assert.Contains("#108010FF", Screen);

            // The page shown is deleted: its neighbour takes its place.
            File.Delete(Path.Combine(Folder, "Scrubbed_Title_Screen/Pages/02.png"));
            Type("sts reload");
            // After the reload the shown page is 03, the one that followed the deleted 02.
            Assert.Contains("#808010FF", Screen);

            foreach (string page in Directory.GetFiles(Path.Combine(Folder, "Scrubbed_Title_Screen/Pages"))) File.Delete(page);
            // Pointing the config at another server makes the open page belong to a server that is
            // no longer configured.
            File.WriteAllText(Path.Combine(Folder, ConfigName), ConfigText.Replace("Address = play.example.com", "Address = other.example.com"));
            Type("sts reload");
            // The reload closes that page, so its Back button is gone.
            Assert.DoesNotContain("Text \"Back\"", Screen);

            Click("Text \"Example Hall\"");
            Press(KeyCode.PageDown);
            // With every page file deleted, neither of the remaining page images may come back
            // after paging.
            Assert.DoesNotContain("#801010FF", Screen);
            Assert.DoesNotContain("#808010FF", Screen);
        }

        [Fact]
        public void TheClickThatClosesThePage_LeavesTheTitleTip()
        {
            // InOrder makes Beta follow Alpha. The bottom anchor and a width of 1800 on a
            // 1920-wide screen put the tip across most of the bottom edge, where the page's click
            // could also reach it.
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n\n[7. Title Screen Tips]\nEnabled = true\nUse join page tips = false\nTips = Alpha||Beta\n" +
                  "Tip order = InOrder\nAnchor = BottomCenter\nMaximum width = 1800\n");
            Assert.Contains("Text \"Alpha\"", Screen);
            Click("Text \"Example Hall\"");
            Click("Text \"Back\"");
            // Alpha is still shown, so the click that pressed Back did not also advance the tip;
            // clicking a tip advances it elsewhere.
            Assert.Contains("Text \"Alpha\"", Screen);
        }

        [Fact]
        public void ClosingThePausePage_GivesTheKeyboardBackToTheMenu()
        {
            ValheimStandIn.RegisterServer("other.example.com:2456");
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n", "Astrid");
            JoinThroughTheGame("other.example.com:2456");
            Press(KeyCode.Escape);
            // From the pause menu's first selection, Up then Return opens the page, as the Back
            // button below shows.
            Press(KeyCode.UpArrow);
            Press(KeyCode.Return);
            Assert.Contains("Text \"Back\"", Screen);

            // Escape closes only the page; the pause menu stays open.
            Press(KeyCode.Escape);
            Press(KeyCode.UpArrow);
            // Up reaching Quit shows the keyboard is driving the pause menu again, not the closed
            // page.
            Assert.Matches("Text \"Quit\" at .* \\[selected\\]", Screen);
        }

        [Fact]
        public void DisconnectedWithThePausePageOpen_TheTitleTakesTheKeyboardAgain()
        {
            ValheimStandIn.RegisterServer("other.example.com:2456");
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n", "Astrid");
            JoinThroughTheGame("other.example.com:2456");
            Press(KeyCode.Escape);
            Click("Text \"Example Hall\"");

            // An error RPC on the server peer's connection disconnects the client while the page
            // is open.
            ZNet.instance.RPC_Error(ZNet.instance.GetServerPeer().m_rpc, (int)ZNet.ConnectionStatus.ErrorDisconnected);
            // Ten frames let the game return to the title screen and show its message.
            StandIn.Step(10);
            Click("Text \"OK\"");
            // Down then Up must land on the title entry, so the title screen has the keyboard
            // again.
            Press(KeyCode.DownArrow);
            Press(KeyCode.UpArrow);
            Assert.Matches("Text \"Example Hall\" at .* \\[selected\\]", Screen);
        }

        [Fact]
        public void JoiningAnotherServer_CancelsTheQuickJoin_AndKeepsItsPassword()
        {
            ValheimStandIn.RegisterServer("play.example.com:2456", "secret");
            DedicatedServer other = ValheimStandIn.RegisterServer("other.example.com:2456", "other");
            // No character was played yet, so the game asks which one to join with.
            ValheimStandIn.AddCharacter("Astrid");
            Start("[1. Server]\nAddress = play.example.com\nPassword = secret\nTitle click action = JoinImmediately\n");
            // The entry is labelled with the address because the config sets no Name.
            Click("Text \"play.example.com\"");
            Assert.Contains("Text \"Character: Astrid\"", Screen);

            // The game's own join is queued while the quick join waits on the character selection.
            ZSteamMatchmaking.instance.QueueServerJoin("other.example.com:2456");
            StandIn.Step();
            // Thirty frames let the game's join run its connection.
            Click("Text \"Start\"", 30);

            // The quick join's saved password "secret" must not reach the other server, which
            // would reject it anyway.
            Assert.Empty(other.ReceivedPasswords);
            // The other server receives no password at all, and the game asks for one in the usual
            // way.
            Assert.Contains("Text \"Password required\"", Screen);
        }

        [Fact]
        public void CurrentServer_IsTheSameMachineByAddress_ButNotOnAnotherPort()
        {
            DedicatedServer named = ValheimStandIn.RegisterServer("play.example.com:2456");
            // The name is made to resolve to this IP literal, so both name the same machine.
            named.Address = IPAddress.Parse("10.0.0.7");
            // RegisterServer gives a second port on a known host name the first one's address, so
            // this port also resolves to 10.0.0.7.
            ValheimStandIn.RegisterServer("play.example.com:2457");
            // The config names the machine by IP literal with the default port 2456.
            Start("[1. Server]\nName = Example Hall\nAddress = 10.0.0.7\n", "Astrid");

            JoinThroughTheGame("play.example.com:2456");
            Press(KeyCode.Escape);
            Click("Text \"Example Hall\"");
            // Joined at the same address and port, the page marks the server as Connected and
            // disables the button.
            Assert.Matches("Text \"Connected\" at .* \\[disabled\\]", Screen);

            Press(KeyCode.Escape);
            Click("Text \"Logout\"");
            // Five frames let the logout finish before the next join.
            Click("Text \"Yes\"", 5);
            JoinThroughTheGame("play.example.com:2457");
            Press(KeyCode.Escape);
            Click("Text \"Example Hall\"");
            // Port 2457 shares the address but not the port, so the page offers Join instead of
            // Connected.
            Assert.Contains("Text \"Join\"", Screen);
            Assert.DoesNotContain("Connected\"", Screen);
        }
    }
}
