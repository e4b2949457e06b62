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
        private const string TitleImage = "Scrubbed_Title_Screen/TitleImage.png";

        /// <summary>The value saved for a key in a section of the config file's text, or null.</summary>
        private static string Saved(string text, string section, string key)
        {
            bool inSection = false;
            foreach (string line in text.Split('\n').Select(item => item.Trim()))
            {
                if (line.StartsWith("[")) inSection = line == "[" + section + "]";
                else if (inSection && !line.StartsWith("#") && line.StartsWith(key + " ="))
                    return line.Substring(key.Length + 2).Trim();
            }
            return null;
        }

        [Fact]
        public void Load_WritesTheConfigSections_PatchesTheGame_AndAddsTheCommand()
        {
            Start();

            string[] sections = ConfigText.Split('\n').Select(line => line.Trim()).Where(line => line.StartsWith("[")).ToArray();
            Assert.Equal(new[]
            {
                "[1. Server]", "[2. Title Image]", "[3. Title Branding]", "[4. Join Page]", "[5. Join Page Button]",
                "[6. Join Page Tips]", "[7. Title Screen Tips]", "[8. Project Changelog]", "[9. In-game Page Tips]"
            }, sections);
            Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
            Assert.Equal("Usage: sts reload", Type("sts"));
        }

        [Fact]
        public void Migration_CarriesOldValuesIntoTheNewKeys_AndDropsTheOldOnes()
        {
            Start("[Server]\nTitle quick login = true\nName = Old Hall\n\n" +
                  "[Bottom information]\nText = First||Second\nFont scale = 1\nOffset Y = 50\n\n" +
                  "[Join confirmation]\nPNG file = Art/Old.png\n\n" +
                  "[Custom title image]\nHover sound file = Sounds/Old\n");

            string text = ConfigText;
            Assert.Equal("JoinImmediately", Saved(text, "1. Server", "Title click action"));
            Assert.Equal("Old Hall", Saved(text, "1. Server", "Name"));
            Assert.Equal("First||Second", Saved(text, "6. Join Page Tips", "Tips"));
            // The old default scale and offset map to the new defaults.
            Assert.Equal("3", Saved(text, "6. Join Page Tips", "Font scale"));
            Assert.Equal("20", Saved(text, "6. Join Page Tips", "Offset Y"));
            Assert.Equal("Art/Old.png", Saved(text, "4. Join Page", "PNG file"));
            Assert.Equal("Sounds/Old", Saved(text, "2. Title Image", "Title hover sound file"));
            foreach (string old in new[] { "Server", "Bottom information", "Join confirmation", "Custom title image" })
                Assert.False(ConfigMigration.HasSection(text, old), old);
            Assert.Null(Saved(text, "2. Title Image", "Hover sound file"));
        }

        [Fact]
        public void TitleScreen_ShownAfterTheLoad_HidesTheModdedNotice()
        {
            LoadPlugin();
            ValheimStandIn.StartGame();
            StandIn.Step(2);

            Assert.Contains("Text \"Start Game\"", Screen);
            Assert.DoesNotContain("modded game", Screen);
        }

        [Fact]
        public void HideLogo_HidesTheGameLogo_AndTurningItOffBringsItBack()
        {
            Start("[3. Title Branding]\nHide Valheim logo = true\n");
            Assert.DoesNotContain("Logo", Screen);

            PresentationSettings.HideValheim.Value = false;
            StandIn.Step();

            Assert.Contains("Image \"Logo\" sprite valheim_logo", Screen);
            Assert.Contains("Image \"LogoSubtitle\"", Screen);
        }

        [Fact]
        public void Changelog_ShowsTheFile_AndClearingTheSettingRestoresTheGamesText()
        {
            Write("Changes.txt", "Our <color=#ffcc00>own</color> changes");
            Start("[8. Project Changelog]\nText file = Changes.txt\n");

            Click("Text \"Show Changelog\"");
            Assert.Contains("Text \"Our own changes\"", Screen);

            PresentationSettings.ChangelogFile.Value = "";
            StandIn.Step();
            Assert.DoesNotContain("Our own changes", Screen);
            Assert.Contains("Patch notes", Screen);
        }

        [Fact]
        public void StsReload_RereadsConfigAndFiles_AndReportsTheHoverSounds()
        {
            Write("Tips.txt", "Old tip");
            Wav("Scrubbed_Title_Screen/TitleImage_Hover.wav", .5f);
            Start("[7. Title Screen Tips]\nEnabled = true\nUse join page tips = false\nTips file = Tips.txt\n");
            Assert.Contains("Text \"Old tip\"", Screen);

            Write("Tips.txt", "New tip");
            File.WriteAllText(Path.Combine(Folder, ConfigName),
                ConfigText.Replace("Hide Valheim logo = false", "Hide Valheim logo = true"));
            string printed = Type("sts reload");

            Assert.Contains("Title hover sound: TitleImage_Hover.wav; start at 0 s", printed);
            Assert.Contains("Join hover sound: JoinButton_Hover (not found", printed);
            Assert.Contains("Text \"New tip\"", Screen);
            Assert.DoesNotContain("Logo", Screen);
            Assert.Equal("Usage: sts reload", Type("sts reload now"));
        }

        [Fact]
        public void InvalidAddress_WarnsOnce_DisablesJoining_AndTheInformationPageStillOpens()
        {
            Write("Scrubbed_Title_Screen/JoinTips.txt", "Read the rules");
            Start("[1. Server]\nAddress = not a host/name\n");
            Assert.Single(Regex.Matches(Warnings, "Server Address is invalid"));

            Click("Text \"Information\"");

            Assert.Contains("Text \"Read the rules\"", Screen);
            Assert.Contains("Text \"Back\"", Screen);
            Assert.DoesNotContain("Text \"Join\"", Screen);
        }

        [Fact]
        public void Unload_RemovesThePatches_AndRestoresTheGamesScreenAndCommand()
        {
            Png(TitleImage, 120, 60, 0xCC2222FF);
            Start("[3. Title Branding]\nHide Valheim logo = true\n");
            Assert.Contains("ScrubbedTitleScreen_TitleImage", Screen);

            Unload();

            Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
            Assert.Contains("Image \"Logo\"", Screen);
            Assert.DoesNotContain("ScrubbedTitleScreen_", Screen);
            Assert.StartsWith("Unknown command", Type("sts reload"));
        }
    }
}
