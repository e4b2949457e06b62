/*
 * These tests cover one plugin feature each, in the game started through Harness. The Saved helper
 * reads values back out of the written config text, so layout and migration can be checked. Other
 * tests click, press keys, move the pointer or type console lines, and compare the StandIn screen
 * description against expected texture sizes, colour markers, positions and labels. Live changes
 * go either through PresentationSettings entries or through Setting, and a frame is stepped before
 * any check.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace AlbeRel.ScrubbedTitleScreen.Tests
{
    /// <summary>One test per job the plugin offers, each through the plugin's start in the stand-in game.</summary>
    public class JobTests : Harness
    {
        /// <summary>
        /// None of these tests sets the title image's PNG file, so the image is expected at this
        /// path.
        /// </summary>
        private const string TitleImage = "Scrubbed_Title_Screen/TitleImage.png";

        /// <summary>The value saved for a key in a section of the config file's text, or null.</summary>
        private static string Saved(string text, string section, string key)
        {
            // The section is tracked line by line, and every header resets it, so a key with the
            // same name in another section never matches.
            bool inSection = false;
            foreach (string line in text.Split('\n').Select(item => item.Trim()))
            {
                // For example, with section "1. Server" and key "Name", the line "Name = Old Hall"
                // skips the key and " =" (four characters plus two) and returns "Old Hall".
                if (line.StartsWith("[")) inSection = line == "[" + section + "]";
                else if (inSection && !line.StartsWith("#") && line.StartsWith(key + " ="))
                    return line.Substring(key.Length + 2).Trim();
            }
            // Null when the section or key is absent, or only a commented line holds the key.
            return null;
        }

        [Fact]
        public void Load_WritesTheConfigSections_PatchesTheGame_AndAddsTheCommand()
        {
            // With no config written, the plugin creates every section with its default values.
            Start();

            // Only the header lines are kept, in file order, so the check covers both the names
            // and their order.
            string[] sections = ConfigText.Split('\n').Select(line => line.Trim()).Where(line => line.StartsWith("[")).ToArray();
            Assert.Equal(new[]
            {
                "[1. Server]", "[2. Title Image]", "[3. Title Branding]", "[4. Join Page]", "[5. Join Page Button]",
                "[6. Join Page Tips]", "[7. Title Screen Tips]", "[8. Project Changelog]", "[9. In-game Page Tips]"
            }, sections);
            // Patches registered under the plugin's Guid show that the load applied them.
            Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
            // "sts" on its own must print the usage line.
            Assert.Equal("Usage: sts reload", Type("sts"));
        }

        [Fact]
        public void Migration_CarriesOldValuesIntoTheNewKeys_AndDropsTheOldOnes()
        {
            // Old section names and keys; each is expected to move into its numbered section and
            // new key.
            Start("[Server]\nTitle quick login = true\nName = Old Hall\n\n" +
                  "[Bottom information]\nText = First||Second\nFont scale = 1\nOffset Y = 50\n\n" +
                  "[Join confirmation]\nPNG file = Art/Old.png\n\n" +
                  "[Custom title image]\nHover sound file = Sounds/Old\n");

            string text = ConfigText;
            // The old quick-login switch set to true becomes the JoinImmediately click action.
            Assert.Equal("JoinImmediately", Saved(text, "1. Server", "Title click action"));
            Assert.Equal("Old Hall", Saved(text, "1. Server", "Name"));
            Assert.Equal("First||Second", Saved(text, "6. Join Page Tips", "Tips"));
            // The old default scale and offset map to the new defaults.
            Assert.Equal("3", Saved(text, "6. Join Page Tips", "Font scale"));
            Assert.Equal("20", Saved(text, "6. Join Page Tips", "Offset Y"));
            Assert.Equal("Art/Old.png", Saved(text, "4. Join Page", "PNG file"));
            Assert.Equal("Sounds/Old", Saved(text, "2. Title Image", "Title hover sound file"));
            // HasSection is checked on the rewritten text, so no old header may remain.
            foreach (string old in new[] { "Server", "Bottom information", "Join confirmation", "Custom title image" })
                Assert.False(ConfigMigration.HasSection(text, old), old);
            // The moved hover sound must not also be left under its old key name.
            Assert.Null(Saved(text, "2. Title Image", "Hover sound file"));
        }

        [Fact]
        public void TitleScreen_ShownAfterTheLoad_HidesTheModdedNotice()
        {
            // The plugin loads before the game starts, the reverse of the order Start uses.
            LoadPlugin();
            ValheimStandIn.StartGame();
            // Two frames let the title screen's Start run after the plugin is already in place.
            StandIn.Step(2);

            Assert.Contains("Text \"Start Game\"", Screen);
            Assert.DoesNotContain("modded game", Screen);
        }

        [Fact]
        public void HideLogo_HidesTheGameLogo_AndTurningItOffBringsItBack()
        {
            Start("[3. Title Branding]\nHide Valheim logo = true\n");
            Assert.DoesNotContain("Logo", Screen);

            // Changing the entry directly is expected to bring the logo back without a reload.
            PresentationSettings.HideValheim.Value = false;
            StandIn.Step();

            Assert.Contains("Image \"Logo\" sprite valheim_logo", Screen);
            Assert.Contains("Image \"LogoSubtitle\"", Screen);
        }

        [Fact]
        public void TitleImage_SwapsAndSoundsOnHover_AndOnlyItsVisiblePixelsTakeTheClick()
        {
            // Opaque on its left 120 of 200 pixels, transparent on the rest.
            Png(TitleImage, 200, 100, (x, y) => x < 120 ? 0xDD2222FFu : 0u);
            Png("Scrubbed_Title_Screen/TitleImage_Hover.png", 200, 100, (x, y) => x < 120 ? 0x2222DDFFu : 0u);
            Wav("Scrubbed_Title_Screen/TitleImage_Hover.wav", 1f);
            // Hover sound playback starts 0.5 s into the file, and clicks count up to 20 pixels
            // beyond the visible pixels.
            Start("[1. Server]\nAddress = play.example.com\n\n[2. Title Image]\nTitle hover start at (seconds) = 0.5\nExtra hover area = 20\n");
            // TopCenter, 40 below the top edge, at its own size.
            Assert.Contains("RawImage \"ScrubbedTitleScreen_TitleImage\" texture 200x100 #DD2222FF at (860,940 200x100)", Screen);

            // The point (900, 990) lies 40 pixels into the image from its left edge at 860, inside
            // the opaque part.
            StandIn.MovePointer(900f, 990f);
            StandIn.Step(2);
            Assert.Contains("texture 200x100 #2222DDFF", Screen);
            Match sound = Regex.Match(Screen, "Sound \"TitleImage_Hover.wav\" volume 0.50 at sample (\\d+)");
            // At 44100 samples a second, a start at 0.5 s means the play position is at least
            // sample 22050.
            Assert.True(sound.Success && int.Parse(sound.Groups[1].Value) >= 22050, Screen);

            StandIn.MovePointer(100f, 100f);
            StandIn.Step(2);
            Assert.Contains("texture 200x100 #DD2222FF", Screen);
            // A volume below 0.5 means the sound is fading out after the pointer left.
            Assert.Matches("Sound \"TitleImage_Hover.wav\" volume 0.[0-4]", Screen);
            StandIn.Step(15);
            // Fifteen more frames are enough for the faded sound to stop.
            Assert.DoesNotContain("Sound", Screen);

            // The x value 1045 is 185 pixels in, past the opaque edge at 980 (860 plus 120) by 65
            // pixels, beyond the extra 20.
            StandIn.Click(1045f, 990f);
            StandIn.Step(2);
            // That click falls on neither visible pixels nor the extra area, so no page opens.
            Assert.DoesNotContain("Text \"Back\"", Screen);
            // Transparent too, but within the extra hover area beside the visible pixels.
            StandIn.Click(990f, 990f);
            // The x value 990 is 10 pixels past the opaque edge, within the 20-pixel extra area.
            StandIn.Step(2);
            Assert.Contains("Text \"Back\"", Screen);
        }

        [Fact]
        public void TitleImage_KeyboardFocusDrawsTheFocusFrame()
        {
            Png(TitleImage, 200, 100, 0xDD2222FF);
            Png("Scrubbed_Title_Screen/TitleImage_Hover.png", 200, 100, 0x2222DDFF);
            Start("[1. Server]\nAddress = play.example.com\n");
            // No frame is drawn before the keyboard is used.
            Assert.DoesNotContain("ArtworkFocusFrame", Screen);

            // Down then Up moves the focus onto the title image from the menu.
            Press(KeyCode.DownArrow);
            Press(KeyCode.UpArrow);

            Assert.Contains("ArtworkFocusFrame \"ScrubbedTitleScreen_ArtworkFocus\"", Screen);
            // Keyboard focus shows the hover texture, just as the pointer does.
            Assert.Contains("texture 200x100 #2222DDFF", Screen);
            Press(KeyCode.Return);
            Assert.Contains("Text \"Back\"", Screen);
        }

        [Fact]
        public void TitlePageEntry_WithoutArtwork_IsAMenuButtonInTheKeyboardNavigation()
        {
            // No title PNG is written, so the entry falls back to a text button named after the
            // server.
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n");
            Assert.Contains("Text \"Example Hall\"", Screen);

            Press(KeyCode.DownArrow);
            Press(KeyCode.UpArrow);
            Assert.Matches("Text \"Example Hall\" at .* \\[selected\\]", Screen);

            Press(KeyCode.Return);
            Assert.Contains("Text \"Back\"", Screen);
            Assert.Contains("Text \"Join\"", Screen);
        }

        [Fact]
        public void TitleTips_ChangeByKeyClickAndTimer_OverADarkBacking()
        {
            Start("[7. Title Screen Tips]\nEnabled = true\nUse join page tips = false\nTips = Alpha||Beta||Gamma\n" +
                  "Tip order = InOrder\nChange tips every (seconds) = 1\n");
            Assert.Contains("Text \"Alpha\"", Screen);
            // The backing is drawn behind the tip text.
            Assert.Contains("SoftTipBacking", Screen);

            Press(KeyCode.PageDown);
            Assert.Contains("Text \"Beta\"", Screen);
            // Clicking the shown tip advances it by one.
            Click("Text \"Beta\"");
            Assert.Contains("Text \"Gamma\"", Screen);
            StandIn.Step(60);
            // After the timer, the order wraps from Gamma back to Alpha.
            Assert.Contains("Text \"Alpha\"", Screen);
            // PageUp steps backward and wraps from Alpha to Gamma.
            Press(KeyCode.PageUp);
            Assert.Contains("Text \"Gamma\"", Screen);
        }

        [Fact]
        public void Changelog_ShowsTheFile_AndClearingTheSettingRestoresTheGamesText()
        {
            // The file holds a colour tag, and the screen is expected to show the words without
            // it.
            Write("Changes.txt", "Our <color=#ffcc00>own</color> changes");
            Start("[8. Project Changelog]\nText file = Changes.txt\n");

            Click("Text \"Show Changelog\"");
            Assert.Contains("Text \"Our own changes\"", Screen);

            // An empty file setting hands the changelog back to the game's own text.
            PresentationSettings.ChangelogFile.Value = "";
            StandIn.Step();
            Assert.DoesNotContain("Our own changes", Screen);
            Assert.Contains("Patch notes", Screen);
        }

        [Fact]
        public void ServerPage_ShowsItsImagesAndTips_PagesThroughThem_AndEscapeCloses()
        {
            Png("Scrubbed_Title_Screen/JoinBackground.png", 64, 36, 0x101080FF);
            Png("Scrubbed_Title_Screen/Pages/01.png", 64, 36, 0x801010FF);
            Png("Scrubbed_Title_Screen/Pages/02.png", 64, 36, 0x108010FF);
            Write("Scrubbed_Title_Screen/JoinTips.txt", "First tip\nSecond tip\nThird tip");
            // Images change every second, and tips follow file order.
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n\n[4. Join Page]\nChange images every (seconds) = 1\n\n" +
                  "[6. Join Page Tips]\nTip order = InOrder\n");

            Click("Text \"Example Hall\"");
            // The background opens at alpha 0 and fades in.
            Assert.Matches("ScrubbedTitleScreen_JoinImage\" texture 64x36 #101080FF at \\(0,0 1920x1080\\) alpha 0", Screen);
            StandIn.Step(20);
            // After 20 frames the line ends right after the area, with no alpha suffix, so the
            // background is fully shown.
            Assert.Contains("ScrubbedTitleScreen_JoinImage\" texture 64x36 #101080FF at (0,0 1920x1080)\n", Screen);
            Assert.Contains("Text \"First tip\"", Screen);
            Assert.Contains("Text \"Back\"", Screen);
            Assert.Contains("Text \"Join\"", Screen);

            // One PageDown advances the image and the tip together, from the background to 01 and
            // from the first tip to the second.
            Press(KeyCode.PageDown);
            Assert.Contains("#801010FF", Screen);
            Assert.Contains("Text \"Second tip\"", Screen);
            // A click on the page at the screen's horizontal centre also advances both.
            StandIn.Click(960f, 900f);
            StandIn.Step(2);
            Assert.Contains("#108010FF", Screen);
            Assert.Contains("Text \"Third tip\"", Screen);
            // The image timer wraps back to the background after the last page.
            StandIn.Step(60);
            Assert.Contains("#101080FF", Screen);

            // Escape closes the page and returns to the title menu.
            Press(KeyCode.Escape);
            Assert.DoesNotContain("ScrubbedTitleScreen_JoinImage", Screen);
            Assert.Contains("Text \"Start Game\"", Screen);
        }

        [Fact]
        public void QuickJoin_JoinsWithTheRecentCharacterAndTheSavedPassword()
        {
            DedicatedServer server = ValheimStandIn.RegisterServer("play.example.com:2456", "secret");
            // Harness marks Astrid, the first one named, as the recent character.
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\nPassword = secret\n", "Astrid", "Ragnar");
            // Played last since the title screen was built: neither the first nor the shown character.
            PlatformPrefs.SetString("profile", "ragnar");

            Click("Text \"Example Hall\"");
            Click("Text \"Join\"");
            Assert.Contains("Join this server with your most recently selected character?", Screen);
            // Escape steps back to the page first.
            Press(KeyCode.Escape);
            Assert.DoesNotContain("Join this server", Screen);
            // The page's Join opens the prompt again.
            Click("Text \"Join\"");
            // This click confirms, with thirty frames for the connection.
            Click("Text \"Join\"", 30);

            Assert.Equal(new[] { "secret" }, server.ReceivedPasswords);
            // The character chosen is the one saved as recent at the time of joining, not the one
            // at startup.
            Assert.Equal(new[] { "Ragnar" }, server.Players);
            Assert.Contains("Connected to play.example.com:2456 as Ragnar", Screen);
        }

        [Fact]
        public void PauseEntry_SwitchesToTheServerWithTheSameCharacter_AndSaysConnectedThere()
        {
            DedicatedServer main = ValheimStandIn.RegisterServer("play.example.com:2456");
            DedicatedServer other = ValheimStandIn.RegisterServer("other.example.com:2456");
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n\n[4. Join Page]\nConfirm before joining = false\n",
                "Astrid", "Ragnar");
            // The game's own join, to another server, with the second character.
            JoinThroughTheGame("other.example.com:2456");
            // The Return on the character selection joined with Astrid.
            Assert.Equal(new[] { "Astrid" }, other.Players);

            Press(KeyCode.Escape);
            Click("Text \"Example Hall\"");
            // Forty frames cover leaving the other server and connecting to this one.
            Click("Text \"Join\"", 40);
            // The switch keeps the character that was in play.
            Assert.Equal(new[] { "Astrid" }, main.Players);
            Assert.Contains("Connected to play.example.com:2456 as Astrid", Screen);

            Press(KeyCode.Escape);
            Click("Text \"Example Hall\"");
            Assert.Matches("Text \"Connected\" at .* \\[disabled\\]", Screen);
            Press(KeyCode.Escape);
            // With this setting on, the entry disappears while connected to its own server.
            Setting<bool>("1. Server", "Hide on current server").Value = true;
            StandIn.Step();
            Assert.DoesNotContain("Example Hall", Screen);
        }

        [Fact]
        public void Crosshair_HiddenWhileThePauseMenuOrThePageIsOpen()
        {
            ValheimStandIn.RegisterServer("play.example.com:2456");
            Start("[1. Server]\nName = Example Hall\nAddress = play.example.com\n\n[4. Join Page]\nConfirm before joining = false\n", "Astrid");
            // Without the confirmation, this goes straight into the game.
            JoinFromTitle("Text \"Example Hall\"");
            Assert.Contains("Image \"Crosshair\"", Screen);

            Press(KeyCode.Escape);
            // The pause menu hides the crosshair, and the open page keeps it hidden.
            Assert.DoesNotContain("Crosshair", Screen);
            Click("Text \"Example Hall\"");
            Assert.DoesNotContain("Crosshair", Screen);
            // Escape closes the page, then the menu.
            Press(KeyCode.Escape);
            Assert.Contains("Text \"Continue\"", Screen);
            Assert.DoesNotContain("Crosshair", Screen);
            Press(KeyCode.Escape);
            // The second Escape closes the menu, and the crosshair returns.
            Assert.Contains("Image \"Crosshair\"", Screen);
        }

        [Fact]
        public void LiveSettings_RefreshTheTipsTheTitleImageAndAnOpenPage()
        {
            // JoinButton.png exists, so the default button look can use it.
            Png("Scrubbed_Title_Screen/JoinButton.png", 100, 40, 0x2222AAFF);
            Start("[1. Server]\nAddress = play.example.com\n\n[7. Title Screen Tips]\nEnabled = true\nUse join page tips = false\nTips = One\n");
            Assert.Contains("Text \"One\"", Screen);

            PresentationSettings.TitleTips.Tips.Value = "Two";
            Png("Art/Title.png", 80, 40, 0x22AA22FF);
            // Setting binds through the plugin's own ConfigFile and so returns the same entry the
            // plugin reads.
            Setting<string>("2. Title Image", "PNG file").Value = "Art/Title.png";
            // One frame applies both changes, the tips and the title image.
            StandIn.Step();

            Assert.Contains("Text \"Two\"", Screen);
            Assert.Contains("RawImage \"ScrubbedTitleScreen_TitleImage\" texture 80x40 #22AA22FF", Screen);
            Click("ScrubbedTitleScreen_TitleImage");
            // With the default look and JoinButton.png present, the Join button is drawn as an
            // image.
            Assert.Contains("ScrubbedTitleScreen_JoinButtonImage", Screen);
            PresentationSettings.ButtonAppearance.Value = JoinButtonAppearance.Text;
            StandIn.Step();
            Assert.DoesNotContain("ScrubbedTitleScreen_JoinButtonImage", Screen);
            Assert.Contains("Text \"Join\"", Screen);

            // The TitleImage look makes the button copy the title image, so it follows the next
            // change.
            PresentationSettings.ButtonAppearance.Value = JoinButtonAppearance.TitleImage;
            Png("Art/New.png", 120, 60, 0xAA22AAFF);
            Setting<string>("2. Title Image", "PNG file").Value = "Art/New.png";
            StandIn.Step();
            // The open page's button now shows the new 120x60 title image.
            Assert.Contains("ScrubbedTitleScreen_JoinButtonImage\" texture 120x60 #AA22AAFF", Screen);
        }

        [Fact]
        public void StsReload_RereadsConfigAndFiles_AndReportsTheHoverSounds()
        {
            Write("Tips.txt", "Old tip");
            // A silent half-second WAV sits at the title hover sound's default path.
            Wav("Scrubbed_Title_Screen/TitleImage_Hover.wav", .5f);
            Start("[7. Title Screen Tips]\nEnabled = true\nUse join page tips = false\nTips file = Tips.txt\n");
            Assert.Contains("Text \"Old tip\"", Screen);

            Write("Tips.txt", "New tip");
            // The config text the plugin wrote is edited on disk, so only a reload can apply it.
            File.WriteAllText(Path.Combine(Folder, ConfigName),
                ConfigText.Replace("Hide Valheim logo = false", "Hide Valheim logo = true"));
            // Type returns what the console printed for the line, which includes a report on each
            // hover sound.
            string printed = Type("sts reload");

            // No start offset is configured, so the report gives 0 s.
            Assert.Contains("Title hover sound: TitleImage_Hover.wav; start at 0 s", printed);
            Assert.Contains("Join hover sound: JoinButton_Hover (not found", printed);
            Assert.Contains("Text \"New tip\"", Screen);
            Assert.DoesNotContain("Logo", Screen);
            // Any extra word after reload prints the usage line instead of reloading.
            Assert.Equal("Usage: sts reload", Type("sts reload now"));
        }

        [Fact]
        public void InvalidAddress_WarnsOnce_DisablesJoining_AndTheInformationPageStillOpens()
        {
            Write("Scrubbed_Title_Screen/JoinTips.txt", "Read the rules");
            // A space and a slash make this address invalid.
            Start("[1. Server]\nAddress = not a host/name\n");
            // The warning appears once, even though the address is read as the game starts and the
            // plugin loads.
            Assert.Single(Regex.Matches(Warnings, "Server Address is invalid"));

            Click("Text \"Information\"");

            Assert.Contains("Text \"Read the rules\"", Screen);
            Assert.Contains("Text \"Back\"", Screen);
            // The page still opens, but with no Join button, because joining is disabled.
            Assert.DoesNotContain("Text \"Join\"", Screen);
        }

        [Fact]
        public void Unload_RemovesThePatches_AndRestoresTheGamesScreenAndCommand()
        {
            Png(TitleImage, 120, 60, 0xCC2222FF);
            Start("[1. Server]\nAddress = play.example.com\n\n[3. Title Branding]\nHide Valheim logo = true\n");
            Click("ScrubbedTitleScreen_TitleImage");
            Assert.Contains("Text \"Back\"", Screen);

            // Unload destroys the plugin object and steps one frame.
            Unload();

            Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
            // The game's modded-game notice, hidden while the plugin ran, is back.
            Assert.Contains("You are playing a modded game", Screen);
            Assert.Contains("Image \"Logo\"", Screen);
            Assert.DoesNotContain("ScrubbedTitleScreen_", Screen);
            Assert.DoesNotContain("Text \"Back\"", Screen);
            // The sts command was removed with the plugin.
            Assert.StartsWith("Unknown command", Type("sts reload"));
        }
    }
}
