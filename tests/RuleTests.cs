/*
 * Unit tests written with xUnit that pin down the plugin's rules, one group per class. The groups
 * cover reading a server address into a host and port, stepping through tips in order or in
 * shuffled bags, a cycle timer, moving config keys to a renamed section, UI placement and
 * tip-backing geometry, presentation math, an image hit mask, and cached loading of text, PNG and
 * hover-audio files. The classes built on Harness lay out files through Write, Png and Wav and
 * read logged output through Warnings. The other classes call static methods or build fresh
 * instances, so no state passes between cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace AlbeRel.ScrubbedTitleScreen.Tests
{
    /// <summary>The rules the jobs rest on, each group through the plugin's own classes.</summary>
    public class ServerAddressRules
    {
        /// <summary>
        /// Each case gives an input, the expected host and port, and the endpoint rebuilt from
        /// them. A bare host gets port 2456 and surrounding spaces are trimmed. A bracketed IPv6
        /// literal comes back lowercased and compressed, with its brackets put back in the
        /// endpoint.
        /// </summary>
        [Theory]
        [InlineData("play.example.com", "play.example.com", 2456, "play.example.com:2456")]
        [InlineData(" 10.0.0.5:2457 ", "10.0.0.5", 2457, "10.0.0.5:2457")]
        [InlineData("[2001:DB8:0::1]:2458", "2001:db8::1", 2458, "[2001:db8::1]:2458")]
        public void TryCreate_ReadsTheHostAndPort(string address, string host, int port, string endpoint)
        {
            // TryCreate must accept null for its first and third arguments when the address itself
            // is valid.
            Assert.True(ServerTarget.TryCreate(null, address, null, out ServerTarget target));
            Assert.Equal(host, target.Host);
            Assert.Equal(port, target.Port);
            Assert.Equal(endpoint, target.Endpoint);
        }

        /// <summary>
        /// The rejected inputs are: empty, a colon with no port, port 0 and port 65536 (so ports
        /// run 1 to 65535), a path after the host, and a space inside the host.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("play.example.com:")]
        [InlineData("play.example.com:0")]
        [InlineData("play.example.com:65536")]
        [InlineData("play.example.com/path")]
        [InlineData("play example.com")]
        public void TryCreate_RejectsWhatIsNotAHostWithAPort(string address) =>
            Assert.False(ServerTarget.TryCreate("Hall", address, "", out _));
    }

    public class TipNavigationRules
    {
        /// <summary>
        /// Openings are shown once before the tips, and only the tips wrap.
        /// </summary>
        [Fact]
        public void Openings_ComeFirstOnce_ThenInOrderTipsWrap()
        {
            var navigation = new TipNavigation(new[] { "a", "b" }, TipOrder.InOrder, null, new[] { "o1", "o2" });
            var seen = new List<string> { navigation.Current };
            // Current is the first view and each Move(1) returns the next, so five moves give the
            // other five views: o1, o2, a, b, a, b.
            for (int step = 0; step < 5; step++) seen.Add(navigation.Move(1));
            Assert.Equal(new[] { "o1", "o2", "a", "b", "a", "b" }, seen);
        }

        [Fact]
        public void Random_DrawsEachTipOncePerBag_AndNeverTheSameTipTwiceInARowAcrossARefill()
        {
            // Each of the forty seeds gives its own shuffle. With four tips, twelve views span
            // three bags of four, and each bag must hold all four tips.
            for (int seed = 0; seed < 40; seed++)
            {
                var navigation = new TipNavigation(new[] { "a", "b", "c", "d" }, TipOrder.Random, new System.Random(seed));
                var drawn = new List<string> { navigation.Current };
                for (int step = 0; step < 11; step++) drawn.Add(navigation.Move(1));
                for (int bag = 0; bag < 3; bag++)
                    Assert.Equal(4, drawn.Skip(bag * 4).Take(4).Distinct().Count());
                // Checking every adjacent pair also covers the seams where one bag ends and the
                // refilled bag begins.
                for (int index = 1; index < drawn.Count; index++)
                    Assert.NotEqual(drawn[index - 1], drawn[index]);
            }
        }

        [Fact]
        public void Random_GoesBackAndForwardThroughItsHistory()
        {
            var navigation = new TipNavigation(new[] { "a", "b", "c", "d", "e" }, TipOrder.Random, new System.Random(3));
            var forward = new List<string> { navigation.Current, navigation.Move(1), navigation.Move(1) };
            // Moving back walks the recorded draws, and a step back from the first entry stays on
            // it instead of wrapping. Moving forward afterwards replays the same draws rather than
            // drawing new ones.
            Assert.Equal(forward[1], navigation.Move(-1));
            Assert.Equal(forward[0], navigation.Move(-1));
            Assert.Equal(forward[0], navigation.Move(-1));
            Assert.Equal(forward[1], navigation.Move(1));
            Assert.Equal(forward[2], navigation.Move(1));
        }

        [Fact]
        public void Select_AtOnce_TakesTheChoiceOutOfTheBag_AndPutsTheUnshownDrawBack()
        {
            for (int seed = 0; seed < 40; seed++)
            {
                // As the server page does when it keeps the opening picture: a choice made before any draw was shown.
                var navigation = new TipNavigation(new[] { "", "p1", "p2" }, TipOrder.Random, new System.Random(seed));
                // Select runs before any Move, so the draw behind Current was never shown. The
                // three views must still be three different entries: the chosen entry leaves the
                // bag and the unshown draw goes back into it.
                navigation.Select(0);
                Assert.Equal(3, new[] { navigation.Current, navigation.Move(1), navigation.Move(1) }.Distinct().Count());
            }
        }

        [Fact]
        public void Matches_OnlyTheSameTipsOrderAndOpenings()
        {
            // Matches compares the tip list, the order and the openings. Leaving out openings the
            // navigation was built with counts as a difference.
            var navigation = new TipNavigation(new[] { "a" }, TipOrder.InOrder, null, new[] { "o" });
            Assert.True(navigation.Matches(new[] { "a" }, TipOrder.InOrder, new[] { "o" }));
            Assert.False(navigation.Matches(new[] { "a" }, TipOrder.Random, new[] { "o" }));
            Assert.False(navigation.Matches(new[] { "a" }, TipOrder.InOrder));
            Assert.False(navigation.Matches(new[] { "b" }, TipOrder.InOrder, new[] { "o" }));
        }
    }

    public class CycleTimerRules
    {
        [Fact]
        public void FiresEachInterval_OnlyWhileActive()
        {
            // Time adds up only while the third argument is true. The first 0.6 stays short of 1,
            // the inactive 5 seconds add nothing, and the next 0.6 brings the total to 1.2, which
            // fires. After firing the count starts again, so one more 0.6 does not fire.
            var timer = new CycleTimer();
            Assert.False(timer.Tick(.6f, 1f, true));
            Assert.False(timer.Tick(5f, 1f, false));
            Assert.True(timer.Tick(.6f, 1f, true));
            Assert.False(timer.Tick(.6f, 1f, true));
        }

        [Fact]
        public void ALongStallFiresOnce_AndAManualStepOrNewIntervalRestartsTheCount()
        {
            var timer = new CycleTimer();
            // A 30-second frame fires once, not thirty times, and leaves nothing over, so the
            // following 0.5 does not fire.
            Assert.True(timer.Tick(30f, 1f, true));
            Assert.False(timer.Tick(.5f, 1f, true));
            // A manual tick does not fire and starts the count over, so 0.9 after it stays short
            // of 1. Under the new 2-second interval the next 0.9 alone stays short, and adding 1.1
            // reaches 2 and fires.
            Assert.False(timer.Tick(.9f, 1f, true, manual: true));
            Assert.False(timer.Tick(.9f, 1f, true));
            Assert.False(timer.Tick(.9f, 2f, true));
            Assert.True(timer.Tick(1.1f, 2f, true));
        }

        [Theory]
        [InlineData(0f)]
        [InlineData(float.PositiveInfinity)]
        public void AnIntervalThatIsNotAPositiveNumberNeverFires(float interval)
        {
            // Zero and infinity must both never fire, even with 100-second ticks, so only a finite
            // interval above zero counts down.
            var timer = new CycleTimer();
            for (int tick = 0; tick < 5; tick++) Assert.False(timer.Tick(100f, interval, true));
        }
    }

    public class ConfigMigrationRules : Harness
    {
        /// <summary>
        /// Lines starting with # or ## are comments even when they read like keys, and keys may be
        /// padded with spaces. The text has two sections, the plain one and the numbered one.
        /// </summary>
        private const string Text = "## Name = commented\n[Server]\n# Password = also a comment\n  Name  = Hall\n\n[1. Server]\nAddress = a\n";

        [Fact]
        public void HasSetting_ReadsKeysOfTheExactSectionOnly_SkippingComments()
        {
            // Section names must match exactly, case included, and a key is found only in its own
            // section. Null text gives false.
            Assert.True(ConfigMigration.HasSetting(Text, "Server", "Name"));
            Assert.False(ConfigMigration.HasSetting(Text, "Server", "Password"));
            Assert.False(ConfigMigration.HasSetting(Text, "server", "Name"));
            Assert.False(ConfigMigration.HasSetting(Text, "1. Server", "Name"));
            // HasCurrentSetting looks under the numbered section that the plain name maps to, so
            // Address is found even though only the numbered section holds it.
            Assert.True(ConfigMigration.HasCurrentSetting(Text, "Server", "Address"));
            Assert.True(ConfigMigration.HasSection(Text, "1. Server"));
            Assert.False(ConfigMigration.HasSetting(null, "Server", "Name"));
        }

        [Fact]
        public void Bind_MovesAnOldValue_ButAValueSavedUnderTheNewSectionWins()
        {
            // Name appears only in the old section, while Address appears in both.
            string path = Write("migration.cfg", "[Server]\nName = Old\nAddress = old.example.com\n\n[1. Server]\nAddress = new.example.com\n");
            try
            {
                var config = new ConfigFile(path, false);
                // Bind is given the old section name. Name takes the old value because the new
                // section lacks it. Address keeps the value already saved under the new section.
                ConfigEntry<string> name = ConfigMigration.Bind(config, "Server", "Name", "", new ConfigDescription(""));
                ConfigEntry<string> address = ConfigMigration.Bind(config, "Server", "Address", "", new ConfigDescription(""));
                config.Save();

                Assert.Equal("Old", name.Value);
                Assert.Equal("new.example.com", address.Value);
                // After Save the old section must be gone from the file, so migrated keys end up
                // written only under the new name.
                Assert.False(ConfigMigration.HasSection(File.ReadAllText(path), "Server"));
            }
            finally
            {
                // Clear sits in finally so it runs even when an assertion fails.
                ConfigMigration.Clear();
            }
        }
    }

    public class PlacementAndGeometryRules
    {
        [Fact]
        public void Bounded_KeepsTheElementInsideTheParentWithAMargin()
        {
            var parent = new Vector2(1000f, 400f);
            var size = new Vector2(100f, 50f);
            // Inside: unchanged.
            Assert.Equal(new Vector2(30f, -40f), UiPlacement.Bounded(parent, size, new Vector2(.5f, 1f), new Vector2(30f, -40f)));
            // Pushed against the margins: 20 wide (5% capped at 20), 20 high (5% of 400).
            Assert.Equal(new Vector2(20f, -20f), UiPlacement.Bounded(parent, size, new Vector2(0f, 1f), new Vector2(-500f, 100f)));
            // Wider than the parent: it hugs the low edge.
            Assert.Equal(20f, UiPlacement.Bounded(parent, new Vector2(2000f, 50f), new Vector2(0f, 0f), new Vector2(300f, 0f)).x);
        }

        [Fact]
        public void TipBacking_FitsThePaddedText_AndKeepsItsSoftnessInside()
        {
            // At scale 1 the padding is 12 across and 8 down, plus the softness of 10 on every
            // side, giving 144 by 56. At scale 5 the text grows to 500 by 50 but the padding is
            // only 32 and 20, so padding does not grow in step with scale.
            Assert.Equal(new Vector2(100f + 2f * (12f + 10f), 20f + 2f * (8f + 10f)), TipBackingGeometry.Fit(new Vector2(100f, 20f), 1f, 10f));
            Assert.Equal(new Vector2(500f + 2f * 32f, 50f + 2f * 20f), TipBackingGeometry.Fit(new Vector2(100f, 10f), 5f, 0f));
            // A zero or infinite width means there is nothing to back.
            Assert.False(TipBackingGeometry.HasContent(new Vector2(0f, 10f)));
            Assert.False(TipBackingGeometry.HasContent(new Vector2(float.PositiveInfinity, 10f)));
            // Asking for 48 gives 15, which is half of the box's 30 height.
            Assert.Equal(15f, TipBackingGeometry.Softness(new Vector2(100f, 30f), 48f));
        }

        [Fact]
        public void TipBacking_OpacityAndDarknessAreInverse_AndEqualInGammaSpace()
        {
            // Without the gamma flag, opacity equals the darkness given. With it, 0.5 maps to
            // about 0.78, and Darkness undoes Opacity, so 0.3 comes back as 0.3.
            Assert.Equal(.5f, TipBackingGeometry.Opacity(.5f, false));
            Assert.InRange(TipBackingGeometry.Opacity(.5f, true), .78f, .79f);
            Assert.InRange(TipBackingGeometry.Darkness(TipBackingGeometry.Opacity(.3f, true), true), .299f, .301f);
            // Alpha falls from 1 at 0 to 0 at 1.5.
            Assert.Equal(1f, TipBackingGeometry.Alpha(0f));
            Assert.Equal(0f, TipBackingGeometry.Alpha(1.5f));
        }

        [Fact]
        public void TipBacking_FollowsItsTargetAtAnyFrameRate_AndSnapsWhenClose()
        {
            // One 0.02 s step and two 0.01 s steps must land within 0.01 of each other, which ties
            // the easing to elapsed time rather than to frame count.
            Vector2 once = TipBackingGeometry.Follow(Vector2.zero, new Vector2(100f, 0f), .02f);
            Vector2 twice = TipBackingGeometry.Follow(TipBackingGeometry.Follow(Vector2.zero, new Vector2(100f, 0f), .01f), new Vector2(100f, 0f), .01f);
            Assert.InRange(once.x - twice.x, -.01f, .01f);
            // Within 0.05 of the target the position snaps exactly onto it, and a negative time
            // step leaves the position where it was.
            Assert.Equal(new Vector2(100f, 0f), TipBackingGeometry.Follow(new Vector2(99.95f, 0f), new Vector2(100f, 0f), .001f));
            Assert.Equal(Vector2.zero, TipBackingGeometry.Follow(Vector2.zero, new Vector2(100f, 0f), -1f));
        }

        [Fact]
        public void StartSample_TurnsSecondsIntoASample_AndStartsOverPastTheEnd()
        {
            // Seconds are multiplied by the 44100 rate, so 0.5 s gives 22050. An offset at or past
            // the clip's end, or NaN, restarts from sample 0.
            Assert.Equal(22050, TitleHoverSound.StartSample(.5f, 44100, 44100));
            Assert.Equal(0, TitleHoverSound.StartSample(1f, 44100, 44100));
            Assert.Equal(0, TitleHoverSound.StartSample(float.NaN, 44100, 44100));
        }
    }

    public class PresentationMathRules
    {
        [Fact]
        public void PageFadeOpacity_RisesEvenlyToOne()
        {
            // Opacity is elapsed time over duration, so 0.1 / 0.25 gives 0.4. Past the duration it
            // holds at 1.
            Assert.Equal(0f, PresentationMath.PageFadeOpacity(0f, .25f));
            Assert.Equal(.4f, PresentationMath.PageFadeOpacity(.1f, .25f), 4);
            Assert.Equal(1f, PresentationMath.PageFadeOpacity(.3f, .25f));
        }

        [Fact]
        public void TipLists_SplitAndDropBlankEntries()
        {
            // Messages splits on ||, trims each part and drops blank ones, keeping <br> as text.
            // FileMessages does the same with lines of either break style. Null gives an empty
            // list for both.
            Assert.Equal(new[] { "a", "b<br>c" }, PresentationMath.Messages(" a || ||b<br>c||"));
            Assert.Empty(PresentationMath.Messages(null));
            Assert.Equal(new[] { "one", "two" }, PresentationMath.FileMessages("one\r\n\r\n two \n"));
            Assert.Empty(PresentationMath.FileMessages(null));
        }

        [Fact]
        public void Fit_ContainShowsAll_CoverFillsAndCropsEvenly()
        {
            // The first pair is the area and the second is the image. The result is the drawn size
            // followed by the UV rect's origin and extent.
            Assert.Equal((100f, 50f, 0f, 0f, 1f, 1f), PresentationMath.Fit(100f, 100f, 200f, 100f, BackgroundFit.Contain));
            // Contain fits a 200×100 image into 100×50 and shows the whole image. Cover fills the
            // box and crops evenly: u runs 0.25 to 0.75 for the wide image, and v does the same
            // for the tall one. A zero-width area gives zero size and the full UV rect.
            Assert.Equal((100f, 100f, .25f, 0f, .5f, 1f), PresentationMath.Fit(100f, 100f, 200f, 100f, BackgroundFit.Cover));
            Assert.Equal((100f, 100f, 0f, .25f, 1f, .5f), PresentationMath.Fit(100f, 100f, 100f, 200f, BackgroundFit.Cover));
            Assert.Equal((0f, 0f, 0f, 0f, 1f, 1f), PresentationMath.Fit(0f, 100f, 100f, 200f, BackgroundFit.Cover));
        }

        [Fact]
        public void FitTipScale_ShrinksUntilTheTipFits()
        {
            // A tip 300 wide and 100 high at any wrap: it fits 200×200 from a scale of 2/3 down.
            float scale = PresentationMath.FitTipScale(2f, 200f, 200f, candidate => (300f, 100f));
            // The scale only has to land between 0.63 and 2/3, so the search may stop a little
            // below the exact fit.
            Assert.InRange(scale, .63f, 2f / 3f);
            // A tip that already fits at scale 1 keeps scale 1.
            Assert.Equal(1f, PresentationMath.FitTipScale(1f, 400f, 200f, candidate => (300f, 100f)));
        }

        /// <summary>
        /// logout contains the letters logo yet must not match, so logo has to stand as a word of
        /// the name, not just a run of letters. A capitalised Logo at the start still counts.
        /// </summary>
        [Theory]
        [InlineData("LogoSubtitle", "", true)]
        [InlineData("Image", "valheim_logo_main", true)]
        [InlineData("ExitToMenu", "logout_icon", false)]
        public void IsNativeLogo_MatchesTheWordLogo(string name, string sprite, bool logo) =>
            Assert.Equal(logo, PresentationMath.IsNativeLogo(name, sprite));
    }

    public class ArtworkHitMaskRules : Harness
    {
        [Fact]
        public void Contains_CountsOpaquePixelsInsideTheProbe()
        {
            // One opaque pixel at (2, 1) from the bottom left of a 4×4 image; one nearly clear pixel at (0, 3).
            Png("mask.png", 4, 4, (x, y) => x == 2 && y == 2 ? 0xFFFFFFFFu : x == 0 && y == 0 ? 0xFFFFFF0Cu : 0u);
            // The Png callback counts y from the top, so y == 2 in four rows is row 1 from the
            // bottom, and y == 0 is row 3. LoadImage replaces the 2×2 size with the PNG's own 4×4.
            var texture = new Texture2D(2, 2);
            ImageConversion.LoadImage(texture, File.ReadAllBytes(Path.Combine(Folder, "mask.png")));
            var mask = new ArtworkHitMask(texture);

            // The probe is a centre and half extents in 0–1 texture coordinates, so (0.6, 0.3)
            // falls inside pixel (2, 1).
            Assert.True(mask.Contains(.6f, .3f, .01f, .01f));
            // A half width of 0.3 around u = 0.3 reaches u = 0.6, inside column 2 (0.5 to 0.75). A
            // half width of 0.1 stops at 0.4.
            Assert.True(mask.Contains(.3f, .3f, .3f, .01f));
            Assert.False(mask.Contains(.3f, .3f, .1f, .01f));
            // This probe covers pixel (0, 3), whose low alpha must not count as opaque. A probe
            // wholly outside the texture finds nothing.
            Assert.False(mask.Contains(.1f, .9f, .1f, .1f));
            Assert.False(mask.Contains(2f, 2f, .1f, .1f));
        }
    }

    public class FileRules : Harness
    {
        [Fact]
        public void LocalTextFile_CachesByStamp_KeepsTextWhenMissingOrBroken_AndWarnsOnce()
        {
            Start();
            var file = new LocalTextFile("Tips");
            string path = Write("tips.txt", "first");
            var stamp = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(path, stamp);
            // Read takes a path relative to the harness folder as well as an absolute one, as the
            // later calls show.
            Assert.Equal("first", file.Read("tips.txt"));

            File.WriteAllText(path, "second");
            File.SetLastWriteTimeUtc(path, stamp);
            // New text under an unchanged write time still returns the cached text, because the
            // cache keys on the stamp. Invalidate forces a fresh read.
            Assert.Equal("first", file.Read("tips.txt"));
            file.Invalidate();
            Assert.Equal("second", file.Read("tips.txt"));

            File.WriteAllBytes(path, new byte[] { 0xC3, 0x28 });
            // Bytes that fail to load keep the last good text. A later stamp on the same bytes
            // keeps it again and does not log a second warning.
            Assert.Equal("second", file.Read(path));
            File.SetLastWriteTimeUtc(path, stamp.AddHours(1));
            Assert.Equal("second", file.Read(path));
            Assert.Single(Regex.Matches(Warnings, "Tips could not load"));

            File.Delete(path);
            // After the file is deleted the last text is still returned, while a blank path gives
            // null.
            Assert.Equal("second", file.Read("tips.txt"));
            Assert.Null(file.Read(" "));
        }

        [Fact]
        public void OptionalPng_ReusesAnUnchangedFile_KeepsTheOldImageOnFailure_AndDropsItWhenAsked()
        {
            Start();
            var png = new OptionalPng("Art");
            Png("art.png", 4, 2, 0xFF0000FF);
            Texture2D first = png.Load("art.png");
            Assert.NotNull(first);
            // An absolute path to the same unchanged file returns the very same texture object,
            // and IsLoadedFrom ignores case in the name.
            Assert.Same(first, png.Load(Path.Combine(Folder, "art.png")));
            Assert.True(png.IsLoadedFrom(Path.Combine(Folder, "ART.png")));

            File.WriteAllText(Path.Combine(Folder, "art.png"), "not a picture");
            File.SetLastWriteTimeUtc(Path.Combine(Folder, "art.png"), DateTime.UtcNow.AddMinutes(1));
            // An undecodable file with a newer stamp and a non-PNG extension each keep the first
            // texture, and each logs its own warning.
            Assert.Same(first, png.Load("art.png"));
            Write("art.jpg", "x");
            Assert.Same(first, png.Load("art.jpg"));
            Assert.Contains("Art could not load: The PNG could not be decoded.", Warnings);
            Assert.Contains("Art could not load: The image must be a PNG.", Warnings);

            // A missing file keeps the old image by default. Passing false drops it and returns
            // null, and after StandIn.Step the first texture compares false, as a destroyed Unity
            // object does.
            Assert.Same(first, png.Load("missing.png"));
            Assert.Null(png.Load("missing.png", false));
            StandIn.Step();
            Assert.False(first);
        }

        [Fact]
        public void HoverAudio_ResolvesAnExtensionlessName_AndDescribesTheFile()
        {
            Write("Sounds/Hover.OGG", "x");
            Wav("Sounds/Hover.wav", .1f);
            Write("Sounds/Only.MP3", "x");
            Write("Sounds/Odd.flac", "x");

            // Given a name with no extension, Resolve picks Hover.wav over Hover.OGG, accepts an
            // MP3 with its case intact, and returns an empty string for a blank name.
            Assert.Equal(Path.Combine(Folder, "Sounds/Hover.wav"), HoverAudioFormat.Resolve("Sounds/Hover"));
            Assert.Equal(Path.Combine(Folder, "Sounds/Only.MP3"), HoverAudioFormat.Resolve("Sounds/Only"));
            Assert.Equal("", HoverAudioFormat.Resolve(" "));
            // Describe shows off for an empty name and adds the start offset when one is set. It
            // flags an unsupported extension, and for a name it cannot find it says cached audio
            // may remain.
            Assert.Equal("off", HoverAudioFormat.Describe("", 0f));
            Assert.Equal("Hover.wav; start at 1.25 s", HoverAudioFormat.Describe("Sounds/Hover", 1.25f));
            Assert.Equal("Odd.flac (unsupported format)", HoverAudioFormat.Describe("Sounds/Odd.flac", 0f));
            Assert.Equal("Gone (not found; cached audio may remain)", HoverAudioFormat.Describe("Sounds/Gone", 0f));
        }
    }
}
