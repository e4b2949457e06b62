/*
 * LocalTextFile reads a text file named by a configuration value. A relative value is resolved
 * against the BepInEx config folder. The text is cached by full path and UTC write time, and the
 * last good text is kept when the file is missing or fails to load. A warning is logged only when
 * its message changes. MenuInputs inspects FejdStartup's UI, reading two non-public fields by
 * reflection, to decide whether the title menu or its artwork is showing and whether a text field
 * has input focus.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal sealed class LocalTextFile
    {
        internal LocalTextFile(string label) { _label = label; }
        /// <summary>
        /// Clearing _attempted makes the next Read reload even when the path and write time are
        /// unchanged.
        /// </summary>
        internal void Invalidate() { _attempted = false; }

        internal string Read(string configured)
        {
            // A blank setting resets all cached state, including the last warning.
            if (string.IsNullOrWhiteSpace(configured))
            {
                _text = _path = _warning = null;
                _attempted = false;
                return null;
            }

            try
            {
                // A relative value such as "notes.txt" becomes the config folder plus that name,
                // and GetFullPath normalises it so the later comparison with _path matches.
                string path = Path.GetFullPath(Path.IsPathRooted(configured.Trim())
                    ? configured.Trim()
                    : Path.Combine(Paths.ConfigPath, configured.Trim()));
                // A missing file keeps the previously loaded text rather than clearing it.
                if (!File.Exists(path)) return _text;

                DateTime stamp = File.GetLastWriteTimeUtc(path);
                if (_attempted && path == _path && stamp == _stamp) return _text;

                _path = path;
                _stamp = stamp;
                _attempted = true;
                // The strict UTF-8 decoder throws on invalid bytes. Path and stamp are stored
                // first, so after such a failure the same unchanged file is not read again until
                // it changes or Invalidate is called.
                _text = File.ReadAllText(path, new UTF8Encoding(false, true));
                _warning = null;
            }
            catch (Exception exception)
            {
                string warning = _label + " could not load: " + configured + ": " + exception.Message;
                // Repeating the same failure does not log again on every call.
                if (_warning != warning) { Plugin.Warn(warning); _warning = warning; }
            }

            return _text;
        }

        readonly string _label;
        string _text, _path, _warning;
        DateTime _stamp;
        bool _attempted;
    }

    internal static class MenuInputs
    {
        internal static bool TitleArtworkVisible(FejdStartup startup)
        {
            // With no visible changelog, the artwork is visible exactly when the title menu is.
            if (startup == null || !startup.m_changeLog || !startup.m_changeLog.activeInHierarchy)
                return TitleVisible(startup);

            // With the changelog open, the artwork still shows as long as the main menu is active
            // and no popup or settings window covers it.
            if (!startup.m_mainMenu || !startup.m_mainMenu.activeInHierarchy || UnifiedPopup.IsVisible())
                return false;
            GameObject settings = Settings?.GetValue(startup) as GameObject;
            return !settings || !settings.activeInHierarchy;
        }

        internal static bool TitleVisible(FejdStartup startup)
        {
            if (startup == null || !startup.m_mainMenu || !startup.m_mainMenu.activeInHierarchy
                || UnifiedPopup.IsVisible() || startup.m_changeLog && startup.m_changeLog.activeInHierarchy)
                return false;
            // When a reflected field is not found it is null, and that check is skipped.
            if (MenuList != null)
            {
                GameObject menu = MenuList.GetValue(startup) as GameObject;
                if (!menu || !menu.activeInHierarchy) return false;
            }
            GameObject settings = Settings?.GetValue(startup) as GameObject;
            return !settings || !settings.activeInHierarchy;
        }

        internal static bool TextEntryActive()
        {
            if (Console.IsVisible() || TextInput.IsVisible() || Chat.instance && Chat.instance.HasFocus()) return true;
            EventSystem events = EventSystem.current;
            GameObject focused = events != null ? events.currentSelectedGameObject : null;
            if (!focused) return false;
            // GetComponentInParent lets focus on a child of an input field, such as its text area,
            // count as text entry.
            TMP_InputField tmp = focused.GetComponentInParent<TMP_InputField>();
            InputField legacy = focused.GetComponentInParent<InputField>();
            return tmp && tmp.isFocused || legacy && legacy.isFocused;
        }

        static readonly FieldInfo MenuList = AccessTools.Field(typeof(FejdStartup), "m_menuList");
        static readonly FieldInfo Settings = AccessTools.Field(typeof(FejdStartup), "m_settingsPopup");
    }
}
