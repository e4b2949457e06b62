/*
 * Substitutes a local text file for the start screen's changelog text and can put the game's own
 * text back. Replace acts only for the ChangeLog that is the start screen's m_changeLog. It
 * records that owner and the game's text, and swaps in the file only when the file has non-blank
 * content. Refresh rewrites the visible text field from GetPlatformText after a config edit, and
 * Dispose restores the recorded game text when a replacement was applied.
 */
using HarmonyLib;
using TMPro;

namespace AlbeRel.ScrubbedTitleScreen;

static class ProjectChangelog
{
  static readonly LocalTextFile File = new("Project changelog");
  static ChangeLog _owner;
  static string _native;
  static bool _custom;
  static bool _applied;

  internal static void Replace(ChangeLog owner, ref string text)
  {
    FejdStartup startup = FejdStartup.instance;
    if (!startup || !startup.m_changeLog ||
        startup.m_changeLog.GetComponent<ChangeLog>() != owner)
      return;
    _owner = owner;
    _native = text;
    string custom = File.Read(PresentationSettings.ChangelogFile?.Value);
    _custom = !string.IsNullOrWhiteSpace(custom);
    if (!_custom) return;
    text = custom;
    _applied = true;
  }

  internal static void Refresh(FejdStartup startup)
  {
    if (!startup || !startup.m_changeLog) return;
    ChangeLog owner = startup.m_changeLog.GetComponent<ChangeLog>();
    // Skips the work when no file is configured and no replacement is on screen, since there is
    // nothing to apply or undo.
    if (!owner || (string.IsNullOrWhiteSpace(PresentationSettings.ChangelogFile?.Value) && !_applied)) return;
    string text = owner.GetPlatformText();
    if (AccessTools.Field(typeof(ChangeLog), "m_textField")?.GetValue(owner)
        is TMP_Text field && field) field.text = text;
    _applied = _custom;
  }

  internal static void Reload() => File.Invalidate();

  internal static void Dispose()
  {
    TMP_Text field = _owner
      ? AccessTools.Field(typeof(ChangeLog), "m_textField")?.GetValue(_owner) as TMP_Text
      : null;
    if (_applied && field) field.text = _native;
    _owner = null;
    _native = null;
    _custom = _applied = false;
    File.Read("");
  }
}
