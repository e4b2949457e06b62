using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlbeRel.ScrubbedTitleScreen
{
    /// <summary>
    /// The plain rules behind the page fade, the tip lists, the page image fit, the tip scale and the
    /// recognition of the game's logo, kept apart from Unity objects.
    /// </summary>
    internal static class PresentationMath
    {
        /// <summary>
        /// Rises evenly from 0 to 1 over the duration. Example: 0.1 s into a quarter-second fade gives
        /// 0.4.
        /// </summary>
        internal static float PageFadeOpacity(float elapsed, float duration) =>
            Math.Min(1f, Math.Max(0f, elapsed / duration));

        /// <summary>
        /// The inline list separates tips with ||. Blank entries are dropped, so "a|| ||b" is two tips.
        /// </summary>
        internal static string[] Messages(string tips) =>
            Clean((tips ?? "").Split(new[] { "||" }, StringSplitOptions.None));

        /// <summary>
        /// One tip per line of the file; blank lines are dropped. No file loaded (null) means no tips.
        /// </summary>
        internal static string[] FileMessages(string text) =>
            text == null ? Array.Empty<string>() : Clean(text.Split('\n'));

        private static string[] Clean(string[] parts) =>
            parts.Select(part => part.Trim()).Where(part => part.Length != 0).ToArray();

        /// <summary>
        /// Size and UV rectangle of a page image in its container. Contain scales the whole image to
        /// fit inside; Cover scales it to fill the container and cuts the overflow evenly from both
        /// sides through the UV rectangle. Neither changes the image's proportions. Example: a 200×100
        /// image in a 100×100 container gives 100×50 with full UVs for Contain, and 100×100 showing the
        /// middle half (u 0.25, width 0.5) for Cover.
        /// </summary>
        internal static (float width, float height, float u, float v, float uWidth, float uHeight) Fit(
            float containerWidth, float containerHeight, float textureWidth, float textureHeight, BackgroundFit fit)
        {
            // A container or texture without area has nothing to show.
            if (!(containerWidth > 0f && containerHeight > 0f && textureWidth > 0f && textureHeight > 0f))
                return (0f, 0f, 0f, 0f, 1f, 1f);
            float horizontal = containerWidth / textureWidth, vertical = containerHeight / textureHeight;
            if (fit == BackgroundFit.Contain)
            {
                float scale = Math.Min(horizontal, vertical);
                return (textureWidth * scale, textureHeight * scale, 0f, 0f, 1f, 1f);
            }
            float cover = Math.Max(horizontal, vertical);
            float uWidth = containerWidth / (textureWidth * cover), uHeight = containerHeight / (textureHeight * cover);
            return (containerWidth, containerHeight, (1f - uWidth) / 2f, (1f - uHeight) / 2f, uWidth, uHeight);
        }

        /// <summary>
        /// Shrinks the configured scale in 5% steps until the tip's preferred size, measured with the
        /// text wrapped at the width that scale leaves, fits the maximum width and height. The steps
        /// stop at about a twentieth of the configured scale, where a tip too long to fit overflows.
        /// </summary>
        internal static float FitTipScale(float scale, float width, float height, Func<float, (float, float)> preferred)
        {
            float candidate = scale;
            for (int step = 0; step < 60; step++)
            {
                (float preferredWidth, float preferredHeight) = preferred(candidate);
                if (preferredWidth * candidate <= width && preferredHeight * candidate <= height) break;
                candidate *= .95f;
            }
            return candidate;
        }

        /// <summary>
        /// A title-screen image belongs to the game's logo when the word "logo" stands in its object's
        /// or sprite's name. Words are split at separators and where lower case turns upper, so
        /// "valheim_logo" and "LogoSubtitle" count while "Logout" does not.
        /// </summary>
        internal static bool IsNativeLogo(string name, string sprite) => HasLogoWord(name) || HasLogoWord(sprite);

        private static bool HasLogoWord(string text) =>
            Regex.Split(text ?? "", "[^A-Za-z0-9]+|(?<=[a-z0-9])(?=[A-Z])")
                .Any(word => string.Equals(word, "logo", StringComparison.OrdinalIgnoreCase));
    }
}
