/*
 * Holds every configuration entry of the mod as static fields and binds them all in one pass
 * through Initialize. That pass also carries values from older key names, sections and layouts
 * into the current keys. Bind and Number register each new entry in Entries, and Old reads a
 * legacy key and then removes its definition. Renamed, RenamedNumber and ClickAction copy a legacy
 * value only while the previous config contents are held in _previous, which exists only for the
 * duration of Initialize. After binding, Changed listens for edits and sends each one to the
 * refresh of the screen, page or sound it affects, and Dispose unhooks it and clears the shared
 * state.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace AlbeRel.ScrubbedTitleScreen;

static class PresentationSettings
{
  /// <summary>
  /// Used as the range for every offset entry, from -OffsetLimit to OffsetLimit, so an X or Y
  /// offset stays within plus or minus 10000 UI pixels.
  /// </summary>
  internal const float OffsetLimit = 10000f;
  internal static ConfigEntry<bool> HideValheim;
  internal static ConfigEntry<bool> HideOnCurrentServer;
  internal static ConfigEntry<bool> EnvironmentBackdrop;
  internal static ConfigEntry<bool> ShowMessage;
  internal static ConfigEntry<bool> ConfirmBeforeJoining;
  internal static ConfigEntry<bool> ReuseJoinTips;
  internal static ConfigEntry<bool> UseSharedPauseTips;
  internal static ConfigEntry<bool> ClickCyclesTips;
  internal static ConfigEntry<bool> ClickCyclesImages;
  internal static ConfigEntry<float> ImageInterval;
  internal static ConfigEntry<TipOrder> ImageOrder;
  internal static ConfigEntry<JoinButtonAppearance> ButtonAppearance;
  internal static ConfigEntry<ServerClickAction> TitleClickAction;
  internal static ConfigEntry<ServerClickAction> PauseEntryAction;
  /// <summary>
  /// Every entry bound through Bind or Number, including those bound by TipSettings. Changed
  /// ignores settings that are not in this list, apart from the server identity keys it checks
  /// first.
  /// </summary>
  static readonly List<ConfigEntryBase> Entries = new();
  internal static ConfigEntry<string> BackgroundFile;
  internal static ConfigEntry<string> JoinButtonFile;
  internal static ConfigEntry<string> HoverSoundFile;
  internal static ConfigEntry<string> ImagePagesFolder;
  internal static ConfigEntry<string> ChangelogFile;
  internal static ConfigEntry<float> HoverSoundVolume;
  internal static ConfigEntry<float> HoverSoundStart;
  internal static ConfigEntry<float> HoverSoundFade;
  internal static ConfigEntry<float> TitleHoverPadding;
  internal static ConfigEntry<bool> HoverSoundStopOnExit;
  internal static ConfigEntry<string> JoinHoverSoundFile;
  internal static ConfigEntry<float> JoinHoverSoundVolume;
  internal static ConfigEntry<float> JoinHoverSoundStart;
  internal static ConfigEntry<float> JoinHoverSoundFade;
  internal static ConfigEntry<bool> JoinHoverSoundStopOnExit;
  internal static ConfigEntry<BackgroundFit> Fit;
  internal static ConfigEntry<ScreenAnchor> ControlsAnchor;
  internal static ConfigEntry<ScreenAnchor> ImageAnchor;
  internal static ConfigEntry<float> ControlsX;
  internal static ConfigEntry<float> ControlsY;
  internal static ConfigEntry<float> ControlsScale;
  internal static ConfigEntry<float> ImageX;
  internal static ConfigEntry<float> ImageY;
  internal static ConfigEntry<float> ImageScale;
  internal static ConfigEntry<float> Dimming;

  /// <summary>
  /// The three tip groups are built near the end of Initialize. JoinTips and TitleTips take
  /// defaults derived from the old Bottom information section, and PauseTips uses fixed defaults.
  /// </summary>
  internal static TipSettings JoinTips;
  internal static TipSettings TitleTips;
  internal static TipSettings PauseTips;

  /// <summary>
  /// Only a page opened from the pause menu with Use shared page tips turned off gets PauseTips;
  /// everything else gets JoinTips. Before Initialize, UseSharedPauseTips is null, and null ==
  /// false is false, so JoinTips is returned.
  /// </summary>
  internal static TipSettings PageTips(bool fromPause) =>
    fromPause && UseSharedPauseTips?.Value == false ? PauseTips : JoinTips;

  /// <summary>
  /// Set at the start of Initialize so the binding helpers, including those called from the
  /// TipSettings constructor, can reach the file; cleared by Dispose.
  /// </summary>
  static ConfigFile _config;
  /// <summary>
  /// Read by the converter that TipSettings passes for the old backing opacity, so Initialize
  /// assigns it before any TipSettings is constructed.
  /// </summary>
  internal static bool LinearColorSpace { get; private set; }

  /// <summary>
  /// Binds through ConfigMigration with a plain description and records the entry so Changed reacts
  /// to edits of it.
  /// </summary>
  internal static ConfigEntry<T> Bind<T>(string section, string key, T value,
    string description)
  {
    ConfigEntry<T> entry = ConfigMigration.Bind(_config, section, key, value,
      new ConfigDescription(description));
    Entries.Add(entry);
    return entry;
  }

  /// <summary>
  /// Like Bind, but adds an AcceptableValueRange so the entry is limited to min through max.
  /// </summary>
  internal static ConfigEntry<float> Number(string section, string key, float value,
    float min, float max, string description)
  {
    ConfigEntry<float> entry = ConfigMigration.Bind(_config, section, key, value,
      new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
    Entries.Add(entry);
    return entry;
  }

  /// <summary>
  /// Binds a legacy key only to read its stored value, or value when none is stored. It then
  /// removes the definition from the config so the key is no longer a live setting. The entry is
  /// not added to Entries.
  /// </summary>
  static T Old<T>(string section, string key, T value)
  {
    ConfigEntry<T> entry = ConfigMigration.Bind(_config, section, key, value,
      new ConfigDescription(""));
    T result = entry.Value;
    _config.Remove(entry.Definition);
    return result;
  }

  /// <summary>
  /// Reads a retired bool key and drops it; the value read is discarded.
  /// </summary>
  internal static void DiscardHint(string section, string key) =>
    Old(section, key, false);

  /// <summary>
  /// Moves a setting to a new section or key. The old value is read and its definition removed
  /// before the new key binds. The old value overwrites the new entry only when the previous config
  /// set the old key but not the new one, so a config that already has the new key keeps it.
  /// Because it depends on _previous, it only migrates during Initialize.
  /// </summary>
  static ConfigEntry<T> Renamed<T>(string oldSection, string oldKey, string section,
    string key, T value, string description)
  {
    T inherited = Old(oldSection, oldKey, value);
    ConfigEntry<T> entry = Bind(section, key, value, description);
    if (
      ConfigMigration.HasCurrentSetting(_previous, oldSection, oldKey) &&
        !ConfigMigration.HasCurrentSetting(_previous, section, key)
    )
      entry.Value = inherited;
    return entry;
  }

  /// <summary>
  /// Same migration as Renamed for ranged floats, with an optional convert applied to the inherited
  /// value before it is stored. Without convert, the old number is copied unchanged.
  /// </summary>
  internal static ConfigEntry<float> RenamedNumber(string oldSection, string oldKey,
    string section, string key, float value, float min, float max, string description,
    System.Func<float, float> convert = null)
  {
    float inherited = Old(oldSection, oldKey, value);
    ConfigEntry<float> entry = Number(section, key, value, min, max, description);
    if (
      ConfigMigration.HasCurrentSetting(_previous, oldSection, oldKey) &&
        !ConfigMigration.HasCurrentSetting(_previous, section, key)
    )
      entry.Value = convert is null ? inherited : convert(inherited);
    return entry;
  }

  /// <summary>
  /// Turns an old bool quick-login key in the Server section into a ServerClickAction. When the old
  /// key was set and the new one is not, true becomes JoinImmediately and false becomes
  /// ShowServerPage. Otherwise the entry keeps its stored value or the ShowServerPage default.
  /// </summary>
  static ConfigEntry<ServerClickAction> ClickAction(string oldKey, string key,
    string description)
  {
    bool inherited = Old("Server", oldKey, false);
    ConfigEntry<ServerClickAction> entry = Bind("Server", key,
      ServerClickAction.ShowServerPage, description);
    if (
      ConfigMigration.HasSetting(_previous, "Server", oldKey) &&
        !ConfigMigration.HasCurrentSetting(_previous, "Server", key)
    )
      entry.Value = inherited
        ? ServerClickAction.JoinImmediately
        : ServerClickAction.ShowServerPage;
    return entry;
  }

  /// <summary>
  /// Previous config contents from ConfigMigration.Previous. It holds a value only while Initialize
  /// runs, and the finally block sets it back to null.
  /// </summary>
  static string _previous;

  /// <summary>
  /// Must run before any entry is read. Automatic saving is off while binding, so migrated
  /// assignments do not each write the file. The original flag is restored in finally, and then a
  /// single Save runs if saving was on. Changed is subscribed only after that, so migration
  /// assignments never reach it.
  /// </summary>
  internal static void Initialize(ConfigFile config, bool linearColorSpace = true)
  {
    LinearColorSpace = linearColorSpace;
    _config = config;
    bool save = config.SaveOnConfigSet;
    string previous = _previous = ConfigMigration.Previous(config);
    // Whether the old Bottom information and Join confirmation sections existed decides below
    // whether their values are read and used as defaults for the new keys.
    bool hadBottom = ConfigMigration.HasSection(previous, "Bottom information");
    bool hadLogin = ConfigMigration.HasSection(previous, "Join confirmation");
    config.SaveOnConfigSet = false;
    try
    {
      TitleHoverPadding = Number("Custom title image", "Extra hover area", 15f, 0f, 100f,
        "Expands the title image's hover and click area around its visible shapes to bridge transparent gaps.\nMeasured in menu UI pixels; 0 keeps the current area. Run sts reload after editing the config file.");
      HoverSoundFile = Renamed("Custom title image", "Hover sound file",
        "Custom title image", "Title hover sound file",
        "Scrubbed_Title_Screen/TitleImage_Hover",
        "Sound for the title image. Join sound is in [5. Join Page Button].\nPath from BepInEx/config or a full path. Supports WAV, Ogg and MP3; without an extension, checks in that order. Blank disables sound. Run sts reload after changing files.");
      HoverSoundVolume = RenamedNumber("Custom title image", "Hover sound volume",
        "Custom title image", "Title hover volume", .5f, 0f, 1f,
        "Title image sound volume: 0 = silent, 1 = full. Also follows Valheim's sound volume.");
      HoverSoundStart = RenamedNumber("Custom title image", "Hover sound start time",
        "Custom title image", "Title hover start at (seconds)", 0f, 0f, 3600f,
        "Skip this many seconds into the title sound. 0 starts at the beginning; it does not delay playback. If past the end, plays from the beginning. Run sts reload after editing the config file.");
      HoverSoundStopOnExit = Renamed("Custom title image",
        "Stop sound when mouse leaves", "Custom title image",
        "Stop title sound when mouse leaves", true,
        "True: fade out when the mouse leaves the title image. False: let the sound finish. Hovering again restarts it.");
      HoverSoundFade = RenamedNumber("Custom title image", "Hover sound fade out time",
        "Custom title image", "Title hover fade out (seconds)", .2f, 0f, 3f,
        "Seconds to fade out after the mouse leaves the title image. 0 stops immediately.\nUsed when Stop title sound when mouse leaves is true.");
      // Both retired hint keys are read and removed without being carried into any new setting.
      DiscardHint("Custom title image", "Show action hint");
      DiscardHint("Join Page Button", "Show action hint");
      HideValheim = Bind("Title branding", "Hide Valheim logo", false,
        "Hide Valheim's whole title logo, including its subtitle. Your custom image is controlled separately in [2. Title Image].");
      // Carries over the retired Deep North setting: when it was true and Hide Valheim logo is not
      // yet set, the logo is hidden.
      if (
        Old("Title branding", "Hide Deep North logo", false) &&
          !ConfigMigration.HasCurrentSetting(_previous, "Title branding",
            "Hide Valheim logo")
      )
        HideValheim.Value = true;
      HideOnCurrentServer = Bind("Server", "Hide on current server", false,
        "True: hide this server's pause-menu entry when already connected to it.\nFalse: keep the page available so players can read its tips and artwork.");
      TitleClickAction = ClickAction("Title quick login", "Title click action",
        "Title image or entry action: ShowServerPage opens the page; ShowJoinPrompt asks to join; JoinImmediately joins; Disabled hides the entry and leaves the image decorative.\nPage content can be viewed without an Address.");
      PauseEntryAction = ClickAction("Pause quick login", "Pause entry action",
        "Pause-menu entry action: ShowServerPage opens the page; ShowJoinPrompt asks to join; JoinImmediately saves and switches; Disabled hides the entry.\nIf already connected or no Address is set, the entry opens the page for reading.");
      // With an old Join confirmation section, its backdrop, image path and fit become the
      // defaults of the Join Page keys. Without that section, a fresh config gets Cover, while an
      // old config that never set Image fit gets Contain.
      bool backdropDefault = hadLogin
        ? Old("Join confirmation", "Environment backdrop", true) : true;
      string imageDefault = hadLogin
        ? Old("Join confirmation", "PNG file", "Scrubbed_Title_Screen/JoinBackground.png")
        : "Scrubbed_Title_Screen/JoinBackground.png";
      BackgroundFit fitDefault = hadLogin
        ? Old("Join confirmation", "Image fit", BackgroundFit.Contain)
        : BackgroundFit.Cover;
      EnvironmentBackdrop = Bind("Join Page", "Environment backdrop", backdropDefault,
        "When no page image is available, show Valheim's scene behind the server page.\nFalse uses a plain dark background instead.");
      BackgroundFile = Bind("Join Page", "PNG file", imageDefault,
        "Opening server-page image. Path from BepInEx/config or a full path. A blank or missing file uses Environment backdrop.");
      ImagePagesFolder = Bind("Join Page", "Image pages folder",
        "Scrubbed_Title_Screen/Pages",
        "Folder for extra backgrounds named 01.png, 02.png, and so on. Path from BepInEx/config or a full path. They join the opening PNG; tips can appear on every image. Blank disables extra images.");
      ClickCyclesTips = Bind("Join Page", "Click cycles tips", true,
        "Click outside buttons or use the next/previous shortcuts to change tips. Independent of Click cycles images.");
      ClickCyclesImages = Bind("Join Page", "Click cycles images", true,
        "Click outside buttons or use the next/previous shortcuts to change images. Independent of Click cycles tips.");
      ImageOrder = Bind("Join Page", "Image order", TipOrder.InOrder,
        "InOrder shows the opening PNG, then numbered images. Random shuffles all images before repeating, including the opening PNG.");
      ImageInterval = Number("Join Page", "Change images every (seconds)", 0f, 0f, 3600f,
        "Seconds between automatic image changes; 0 turns them off. Manual changes restart the timer. It pauses when hidden or during join confirmation. Tip timing is separate.");
      Fit = Bind("Join Page", "Image fit", fitDefault,
        "Contain: show the whole image, with space around it if needed.\nCover: fill the screen, cropping edges if needed. Neither stretches the image.");
      Dimming = Number("Join Page", "Background dimming", 0f, 0f, 1f,
        "Darken all server-page images: 0 = original brightness, 1 = black.");
      ConfirmBeforeJoining = Bind("Join Page", "Confirm before joining", true,
        "Ask for confirmation when Join is clicked. False starts joining immediately.");
      ShowMessage = Bind("Join Page", "Show login message", true,
        "Show the question above Yes and No inside the join confirmation.");
      ControlsAnchor = Renamed("Join Page", "Controls anchor",
        "Join Page", "Login panel anchor", ScreenAnchor.Center,
        "Screen position of the join confirmation. Use the offsets below to move it.");
      ControlsX = RenamedNumber("Join Page", "Controls offset X",
        "Join Page", "Login panel offset X", 0f, -OffsetLimit, OffsetLimit,
        "UI pixels from the anchor. Positive moves right; negative moves left.");
      ControlsY = RenamedNumber("Join Page", "Controls offset Y",
        "Join Page", "Login panel offset Y", 0f, -OffsetLimit, OffsetLimit,
        "UI pixels from the anchor. Positive moves up; negative moves down.");
      ControlsScale = RenamedNumber("Join Page", "Controls scale",
        "Join Page", "Login panel scale", 1f, .3f, 2f,
        "Size of the confirmation panel: 1 = normal, 0.5 = half size.");
      // The old Enabled flag is the fallback for the old Use title image flag. Use title image, or
      // Enabled where it is absent, being true switches a fresh Appearance to TitleImage.
      bool inheritedEnabled = Old("Join Page Join Image", "Enabled", false);
      bool inheritedTitleImage = Old("Join Page Button", "Use title image",
        inheritedEnabled);
      ButtonAppearance = Bind("Join Page Button", "Appearance",
        JoinButtonAppearance.CustomImage,
        "CustomImage uses JoinButton.png; TitleImage uses the title image; Text uses a Valheim-style button. Missing artwork uses Text.\nImage placement is set below; the text button stays at the bottom right.");
      if (
        !ConfigMigration.HasCurrentSetting(_previous, "Join Page Button", "Appearance") &&
          inheritedTitleImage
      )
        ButtonAppearance.Value = JoinButtonAppearance.TitleImage;
      JoinButtonFile = Bind("Join Page Button", "PNG file",
        "Scrubbed_Title_Screen/JoinButton.png",
        "Join button image on the server page. Path from BepInEx/config, or a full path.\nFor a hover image, add _Hover before .png in the same folder. Used when Appearance is CustomImage.");
      ImageAnchor = Renamed("Join Page Join Image", "Anchor",
        "Join Page Button", "Anchor", ScreenAnchor.TopCenter,
        "Screen position of the Join image. Use Offset X and Y to move it. Title image placement is separate.");
      ImageX = RenamedNumber("Join Page Join Image", "Offset X",
        "Join Page Button", "Offset X", 0f, -OffsetLimit,
        OffsetLimit,
        "UI pixels from the anchor. Positive moves right; negative moves left.\nArtwork may extend beyond the screen, including its transparent margins.");
      ImageY = RenamedNumber("Join Page Join Image", "Offset Y",
        "Join Page Button", "Offset Y", -40f, -OffsetLimit,
        OffsetLimit,
        "UI pixels from the anchor. Positive moves up; negative moves down.\nTopCenter with Y = 0 places the top PNG edge at the top of the screen. Transparent margins may need a positive Y.");
      ImageScale = RenamedNumber("Join Page Join Image", "Scale",
        "Join Page Button", "Scale", .2f, .01f, 10f,
        "PNG size multiplier: 0.2 = 20% of its original dimensions.\nHover artwork uses the same size and position.");
      JoinHoverSoundFile = Renamed("Join Page Button", "Hover sound file",
        "Join Page Button", "Join hover sound file",
        "Scrubbed_Title_Screen/JoinButton_Hover",
        "Sound for the Join image. Title sound is in [2. Title Image].\nPath from BepInEx/config or a full path. Supports WAV, Ogg and MP3; without an extension, checks in that order. Blank disables sound. Run sts reload after changing files.");
      JoinHoverSoundVolume = RenamedNumber("Join Page Button", "Hover sound volume",
        "Join Page Button", "Join hover volume", .5f, 0f, 1f,
        "Join image sound volume: 0 = silent, 1 = full. Also follows Valheim's sound volume.");
      JoinHoverSoundStart = RenamedNumber("Join Page Button", "Hover sound start time",
        "Join Page Button", "Join hover start at (seconds)", 0f, 0f, 3600f,
        "Skip this many seconds into the Join sound. 0 starts at the beginning; it does not delay playback. If past the end, plays from the beginning. Run sts reload after editing the config file.");
      JoinHoverSoundStopOnExit = Renamed("Join Page Button",
        "Stop sound when mouse leaves", "Join Page Button",
        "Stop Join sound when mouse leaves", true,
        "True: fade out when the mouse leaves the Join image. False: let the sound finish. Closing the page always stops it.");
      JoinHoverSoundFade = RenamedNumber("Join Page Button", "Hover sound fade out time",
        "Join Page Button", "Join hover fade out (seconds)", .2f, 0f, 3f,
        "Seconds to fade out after the mouse leaves the Join image. 0 stops immediately.\nUsed when Stop Join sound when mouse leaves is true.");
      // Reads the old Bottom information values once each. A value falls back to the old default
      // when the section exists but the key does not, and to the new default when the section is
      // absent. The title Y offset differs between the two cases: 20 for an old config, -20 for a
      // fresh one.
      string oldText = hadBottom ? Old("Bottom information", "Text", "") : "";
      bool oldEnabled = hadBottom ? Old("Bottom information", "Enabled", true) : true;
      InformationScreens oldScreen = hadBottom
        ? Old("Bottom information", "Show on", InformationScreens.JoinConfirmation)
        : InformationScreens.Both;
      float oldScale = hadBottom ? Old("Bottom information", "Font scale", 1f) : 1f;
      float oldWidth = hadBottom ? Old("Bottom information", "Maximum width", 900f) : 900f;
      float oldX = hadBottom ? Old("Bottom information", "Offset X", 0f) : 0f;
      float oldY = hadBottom ? Old("Bottom information", "Offset Y", 50f) : 50f;
      float oldTitleY = hadBottom ? Old("Bottom information", "Title offset Y", 20f) : -20f;
      Color oldColor = hadBottom ? Old("Bottom information", "Color", Color.white)
        : Color.white;
      // JoinTips is enabled unless the old tips were limited to the title screen. An old Font
      // scale of 1 becomes 3 and any other value is kept, and an old Offset Y of 50 becomes 20. A
      // fresh config gives: enabled, scale 3, width 900, Y 0, Center anchor, height 240.
      JoinTips = new("Join Page Tips",
        oldEnabled && oldScreen != InformationScreens.TitleScreen, oldText,
        oldScale == 1f ? 3f : oldScale, oldWidth, oldX, hadBottom
          ? (oldY == 50f ? 20f : oldY) : 0f,
        oldColor, hadBottom ? ScreenAnchor.BottomCenter : ScreenAnchor.Center, false,
        240f);
      // TitleTips is enabled by default only when an old Bottom information section showed tips on
      // the title screen. A fresh config therefore starts with title tips off, scale 1, Y -20 and
      // TopCenter. reuseJoinList is true here, which makes the constructor bind ReuseJoinTips.
      TitleTips = new("Title Screen Tips",
        hadBottom && oldEnabled && oldScreen != InformationScreens.JoinConfirmation,
        "", hadBottom ? oldScale : 1f, oldWidth, oldX, oldTitleY,
        oldColor, hadBottom ? ScreenAnchor.BottomCenter : ScreenAnchor.TopCenter, true);
      UseSharedPauseTips = Bind("In-game Page Tips",
        "Use shared page tips", true,
        "Use the content and appearance from [6. Join Page Tips] in the pause menu. False uses the settings below. Images, Join button and click actions are always shared.");
      // PauseTips has no legacy source; its defaults are the same ones a fresh config gives
      // JoinTips.
      PauseTips = new TipSettings("In-game Page Tips", true, "",
        3f, 900f, 0f, 0f, Color.white, ScreenAnchor.Center, false, 240f);
      ChangelogFile = Bind("Project changelog", "Text file", "",
        "Replace Valheim's changelog text with this file. Path from BepInEx/config or a full path. Clear to restore Valheim's changelog. A failed replacement keeps the last working file.\nSupports <color> and <size> tags. Run sts reload after editing.");
    }
    finally
    {
      // Runs even if a bind throws, so the file's autosave flag is not left off and the migration
      // snapshot is released.
      config.SaveOnConfigSet = save;
      _previous = null;
    }
    if (save) config.Save();
    config.SettingChanged += Changed;
  }

  /// <summary>
  /// Receives every setting change after Initialize. Server identity edits close an open page
  /// first. Any other change must belong to Entries and arrive outside a full reload, and then each
  /// matching section triggers its refresh. Several conditions can match one change, so a single
  /// edit may refresh more than one screen. Sections are compared by their numbered names, such as
  /// "4. Join Page".
  /// </summary>
  static void Changed(object sender, SettingChangedEventArgs args)
  {
    string section = args.ChangedSetting.Definition.Section;
    string key = args.ChangedSetting.Definition.Key;
    // Changing server identity closes an open page, also during a reload, which does not rebuild
    // the page's server. This runs before the Entries check because these keys are not bound in
    // this class.
    if (section == "1. Server" &&
        (key == "Name" || key == "Address" || key == "Password"))
      ServerPage.Close();
    // During a full reload everything else is rebuilt anyway, so per-setting refreshes are skipped.
    if (Plugin.Reloading) return;
    if (!Entries.Contains(args.ChangedSetting)) return;
    // images is true for changes that can alter which images or tip lists are shown: any Server
    // entry, the Join Page image path or folder, or the listed keys of the Join Page and In-game
    // Page tip groups. These refresh the start screen's custom image and the pause-menu join
    // button.
    bool images = section == "1. Server" || (section == "4. Join Page" &&
        (key == "PNG file" || key == "Image pages folder")) ||
      ((section == "6. Join Page Tips" || section == "9. In-game Page Tips") &&
        key is "Enabled" or "Tips" or "Tips file" or "Opening tips file" or
          "Use shared page tips");
    if (images || section == "2. Title Image")
    {
      Plugin.RefreshCustomImage(FejdStartup.instance);
      PauseJoinButton.Refresh(Menu.instance);
    }
    // An open page's Join button can show the title image.
    if (section == "2. Title Image" && key == "PNG file" &&
        ButtonAppearance.Value == JoinButtonAppearance.TitleImage)
      SwitchConfirmation.Refresh(false, false, false, true);
    if (section == "3. Title Branding")
      TitleBranding.Refresh(FejdStartup.instance);
    if (section == "8. Project Changelog")
      ProjectChangelog.Refresh(FejdStartup.instance);
    // Join Page tip edits reach the title screen only while it uses the join page tip lists.
    if (section == "7. Title Screen Tips" ||
        (section == "6. Join Page Tips" && ReuseJoinTips.Value))
      BottomInformation.RefreshTitle(FejdStartup.instance);
    // Tip changes refresh the open page only for the group it displays. Join Page tips apply
    // unless the page came from the pause menu with its own tips, and In-game tips apply only to a
    // pause-menu page.
    if ((section == "6. Join Page Tips" && (!ServerPage.FromPauseMenu || UseSharedPauseTips.Value)) ||
        (section == "9. In-game Page Tips" && ServerPage.FromPauseMenu))
      SwitchConfirmation.Refresh(false, false, true, false);
    // For the Join Page section, the second flag is set for image changes. The fourth flag is set
    // for the confirmation panel keys, whose names begin with Login panel, and for Show login
    // message.
    if (section == "4. Join Page")
      SwitchConfirmation.Refresh(false,
        key == "PNG file" || key == "Image pages folder" || key == "Image order", false,
        key.StartsWith("Login panel") || key == "Show login message");
    // Join button sound entries are told apart by comparing against the bound entries and only
    // reload audio. Any other button setting refreshes the page with the fourth flag.
    if (section == "5. Join Page Button")
    {
      bool audio = args.ChangedSetting == JoinHoverSoundFile ||
        args.ChangedSetting == JoinHoverSoundVolume ||
        args.ChangedSetting == JoinHoverSoundStart ||
        args.ChangedSetting == JoinHoverSoundStopOnExit ||
        args.ChangedSetting == JoinHoverSoundFade;
      if (audio) ServerPageControls.RefreshAudio();
      else SwitchConfirmation.Refresh(false, false, false, true);
    }
  }

  /// <summary>
  /// Reverses Initialize: unhooks Changed from the file it was attached to and empties Entries and
  /// the migration state. A later Initialize therefore starts with no entries and a single
  /// subscription.
  /// </summary>
  internal static void Dispose()
  {
    if (_config is not null) _config.SettingChanged -= Changed;
    _config = null;
    _previous = null;
    Entries.Clear();
    ConfigMigration.Clear();
  }
}
