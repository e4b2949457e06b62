/*
 * Groups the config entries for one tip area and reads the tip lists they point to. The
 * constructor binds every key of its section through PresentationSettings, so the entries join the
 * shared list that drives refreshes. It must run inside PresentationSettings.Initialize, because
 * the renamed keys depend on the migration snapshot held there. Messages prefers the tips file and
 * falls back to the inline Tips list, while OpeningMessages comes only from the opening file, and
 * HasContent combines both with Enabled. ReloadFile drops the cached file contents so the next
 * read loads them again.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace AlbeRel.ScrubbedTitleScreen;

sealed class TipSettings
{
  internal ConfigEntry<bool> Enabled;
  internal ConfigEntry<bool> Bold;
  internal ConfigEntry<TipOrder> Order;
  internal ConfigEntry<string> Tips;
  internal ConfigEntry<string> TipsFile;
  internal ConfigEntry<string> OpeningFile;
  internal ConfigEntry<float> Interval;
  /// <summary>
  /// Separate readers for the regular and the opening tips file, each created with a name derived
  /// from the section.
  /// </summary>
  readonly LocalTextFile _file;
  readonly LocalTextFile _openingFile;
  internal ConfigEntry<ScreenAnchor> Anchor;
  internal ConfigEntry<float> Scale;
  internal ConfigEntry<float> Width;
  internal ConfigEntry<float> Height;
  internal ConfigEntry<float> X;
  internal ConfigEntry<float> Y;
  internal ConfigEntry<float> Backing;
  internal ConfigEntry<float> EdgeSoftness;
  internal ConfigEntry<Color> Color;

  internal void ReloadFile()
  {
    _file.Invalidate();
    _openingFile.Invalidate();
  }

  internal string[] OpeningMessages() =>
    PresentationMath.FileMessages(_openingFile.Read(OpeningFile.Value));

  /// <summary>
  /// True only when Enabled is on and at least one of the two lists has an entry. Reading it reads
  /// both files.
  /// </summary>
  internal bool HasContent => Enabled.Value && (Messages().Length > 0 ||
    OpeningMessages().Length > 0);

  /// <summary>
  /// A null read falls back to splitting the inline Tips string. Any non-null file text, even empty
  /// text, is used instead of Tips.
  /// </summary>
  internal string[] Messages()
  {
    string file = _file.Read(TipsFile.Value);
    return file is null ? PresentationMath.Messages(Tips.Value) :
      PresentationMath.FileMessages(file);
  }

  /// <summary>
  /// The defaults passed in come from the PresentationSettings migration of older tip settings.
  /// reuseJoinList marks the title-screen group: it also binds ReuseJoinTips, leaves both file
  /// paths blank by default, and adds notes that the lists apply only when join page tips are not
  /// reused. The In-game Page Tips section gets wording for the pause-menu page. height defaults to
  /// 160 when not passed.
  /// </summary>
  internal TipSettings(string section, bool enabled, string tips,
    float scale, float width, float x, float y, Color color,
    ScreenAnchor anchor = ScreenAnchor.BottomCenter, bool reuseJoinList = false,
    float height = 160f)
  {
    _file = new(section);
    _openingFile = new(section + " opening tips");
    bool pagePlacement = section == "In-game Page Tips";
    Enabled = PresentationSettings.Bind(section, "Enabled", enabled,
      $"Show tips on the {(reuseJoinList ? "title screen" : pagePlacement ? "server page opened from the pause menu" : "server page")}. This does not change Valheim's loading-screen tips." +
      (pagePlacement ? " Used when Use shared page tips is false." : ""));
    if (reuseJoinList)
    {
      PresentationSettings.ReuseJoinTips = PresentationSettings.Bind(section,
        "Use join page tips", true,
        "Use the tip lists from [6. Join Page Tips]. False uses the lists below. Title tip layout and timing remain separate.");
    }
    // Removes this section's retired controls hint key without migrating it.
    PresentationSettings.DiscardHint(section, "Show controls hint");
    OpeningFile = PresentationSettings.Bind(section, "Opening tips file",
      reuseJoinList ? "" : "Scrubbed_Title_Screen/OpeningTips.txt",
      $"Tips shown first in file order. One tip per line; use <br> for a line break. The list restarts when the page opens, but not after join confirmation.\nPath from BepInEx/config or a full path. Blank skips opening tips. A failed replacement keeps the last working file. Run sts reload after editing.{(reuseJoinList ? " Used only when Use join page tips is false." : "")}");
    TipsFile = PresentationSettings.Bind(section, "Tips file",
      reuseJoinList ? "" : "Scrubbed_Title_Screen/JoinTips.txt",
      $"Regular tips after the opening tips. One tip per line; use <br> for a line break.\nPath from BepInEx/config or a full path. Clear it to use Tips below. If no file has loaded, a missing file uses Tips; a failed replacement keeps the last working file. Run sts reload after editing.{(reuseJoinList ? " Used only when Use join page tips is false." : "")}");
    Tips = PresentationSettings.Bind(section, "Tips", tips,
      "Tips entered here instead of a file. Separate tips with ||; use <br> for a line break. Clear Tips file to use this list." +
      (reuseJoinList ? " Used only when Use join page tips is false." : ""));
    Order = PresentationSettings.Bind(section, "Tip order", TipOrder.Random,
      "Random shuffles all regular tips before repeating. InOrder follows the file or list. Opening tips always follow file order.");
    Interval = PresentationSettings.Number(section, "Change tips every (seconds)",
      0f, 0f, 3600f, "Seconds between automatic tip changes; 0 turns them off. Manual changes restart the timer. It pauses when hidden or during join confirmation.");
    Anchor = PresentationSettings.Bind(section, "Anchor", anchor,
      "Screen position for tips. Offset X and Y move them from this point.");
    Scale = PresentationSettings.Number(section, "Font scale", scale, .5f, 6f,
      "Tip size: 1 = normal, 3 = triple. Also scales <size> tags. Long tips shrink to fit the maximum width and height.");
    Width = PresentationSettings.Number(section, "Maximum width", width, 200f, 1800f,
      "Maximum tip width in UI pixels. Text wraps to stay inside this width.");
    Height = PresentationSettings.Number(section, "Maximum height", height, 40f, 500f,
      "Maximum tip height in UI pixels. Long tips shrink to stay inside this height.");
    X = PresentationSettings.Number(section, "Offset X",
      x, -PresentationSettings.OffsetLimit, PresentationSettings.OffsetLimit,
      "UI pixels from the anchor. Positive moves right; negative moves left.");
    Y = PresentationSettings.Number(section, "Offset Y",
      y, -PresentationSettings.OffsetLimit, PresentationSettings.OffsetLimit,
      "UI pixels from the anchor. Positive moves up; negative moves down.");
    Color = PresentationSettings.Bind(section, "Color", color,
      "Tip text color. <color> tags can give individual words their own colors.");
    Bold = PresentationSettings.Bind(section, "Bold text", true,
      "Use bold tip text. Both styles have an outline.");
    // Migrates the old "Text backing opacity" value. The converter maps it into the darkness this
    // key now holds, depending on the colour space.
    Backing = PresentationSettings.RenamedNumber(section, "Text backing opacity",
      section, "Tip background darkness", .9f, 0f, 1f,
      "Darkness behind tips: 0 = none, 0.5 = medium, 1 = black. Text color is separate.",
      value => TipBackingGeometry.Darkness(value, PresentationSettings.LinearColorSpace));
    // Moves Edge softness to Background edge softness in the same section, copying the number
    // without conversion.
    EdgeSoftness = PresentationSettings.RenamedNumber(section,
      "Edge softness", section, "Background edge softness", TipBackingGeometry.DefaultSoftness, 0f,
      120f,
      "Width of the fading background edge in UI pixels. 0 gives a sharp edge.");
  }
}
