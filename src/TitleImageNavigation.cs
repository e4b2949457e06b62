/*
 * Links a title image button into the title menu's keyboard and gamepad navigation through
 * reflected private fields. Attach moves the image to the end of the menu's button array and links
 * it both ways to the first and last usable buttons, saving their earlier navigation. Restore
 * undoes those links, removes the image from the array and moves the menu's selection off it.
 * SyncSelected keeps the menu's selected-button field in step with the event system's selection.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class TitleImageNavigation
    {
        private static readonly FieldInfo Buttons =
            AccessTools.Field(typeof(FejdStartup), "m_menuButtons");

        private static readonly FieldInfo Selected =
            AccessTools.Field(typeof(FejdStartup), "m_menuSelectedButton");

        /// <summary>
        /// Navigation of the two wrap buttons as it was before Attach, keyed by button. Restore
        /// reads it and then empties it.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> Original =
            new Dictionary<Selectable, Navigation>();

        /// <summary>
        /// The menu and image currently attached. Restore needs both to undo the change.
        /// </summary>
        private static FejdStartup _startup;
        private static Button _image;

        /// <summary>
        /// Only buttons in the menu array are copied, so a selection outside the menu leaves the
        /// field as it was.
        /// </summary>
        internal static void SyncSelected(FejdStartup startup)
        {
            EventSystem events = EventSystem.current;
            if (!startup || !events || !events.currentSelectedGameObject || Selected == null ||
                !MenuInputs.TitleVisible(startup))
            {
                return;
            }

            Button button = events.currentSelectedGameObject.GetComponent<Button>();
            if (button && Buttons?.GetValue(startup) is Button[] buttons && buttons.Contains(button))
            {
                Selected.SetValue(startup, button);
            }
        }

        /// <summary>
        /// Calling again with the same menu and image does nothing while the image is still usable
        /// and in the array. Anything else restores first, so at most one image is attached at a
        /// time.
        /// </summary>
        internal static void Attach(FejdStartup startup, Button image)
        {
            if (_startup == startup && _image == image && image && image.interactable &&
                Buttons?.GetValue(startup) is Button[] current && current.Contains(image))
            {
                return;
            }
            Restore();
            if (!startup || !image || !image.interactable || Buttons == null)
            {
                return;
            }

            if (!(Buttons.GetValue(startup) is Button[] menu))
            {
                return;
            }

            // The image is removed before being appended last, so a repeat attach never lists it
            // twice.
            Button[] visualOrder = menu
                .Where(b => b && b != image)
                .ToArray();
            if (visualOrder.Length == 0)
            {
                return;
            }

            _startup = startup;
            _image = image;

            Buttons.SetValue(startup, visualOrder.Concat(new[] { image }).ToArray());

            // The wrap links join the first and last usable buttons, skipping hidden or disabled
            // ones. Only a button's own state counts, as the whole menu may be hidden just now.
            Button[] active = visualOrder.Where(b =>
                b.gameObject.activeSelf && b.IsInteractable()).ToArray();
            if (active.Length == 0)
            {
                return;
            }

            // For example with usable buttons Start, Settings, Quit: Up from Start and Down from
            // Quit reach the image, whose Up goes to Quit and whose Down goes to Start.
            Button first = active[0];
            Button last = active[active.Length - 1];
            // Saved before any change so Restore can put back the earlier links. When first and
            // last are the same button, both writes store the same value.
            Original[first] = first.navigation;
            Original[last] = last.navigation;

            Navigation firstNavigation = first.navigation;
            firstNavigation.mode = Navigation.Mode.Explicit;
            firstNavigation.selectOnUp = image;
            first.navigation = firstNavigation;

            Navigation lastNavigation = last.navigation;
            lastNavigation.mode = Navigation.Mode.Explicit;
            lastNavigation.selectOnDown = image;
            last.navigation = lastNavigation;

            image.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = last,
                selectOnDown = first
            };
        }

        /// <summary>
        /// Resets only links that still point at the image, so navigation that other code changed
        /// since Attach is kept. The mode returns to its saved value only when both links match the
        /// saved ones.
        /// </summary>
        internal static void Restore()
        {
            foreach (KeyValuePair<Selectable, Navigation> pair in Original)
            {
                // Buttons destroyed since Attach are skipped.
                if (!pair.Key)
                {
                    continue;
                }
                Navigation navigation = pair.Key.navigation;
                if (navigation.selectOnUp == _image)
                {
                    navigation.selectOnUp = pair.Value.selectOnUp;
                }
                if (navigation.selectOnDown == _image)
                {
                    navigation.selectOnDown = pair.Value.selectOnDown;
                }
                if ((navigation.selectOnUp == pair.Value.selectOnUp) &&
                    (navigation.selectOnDown == pair.Value.selectOnDown))
                {
                    navigation.mode = pair.Value.mode;
                }
                pair.Key.navigation = navigation;
            }
            Original.Clear();

            if (_startup && Buttons?.GetValue(_startup) is Button[] buttons)
            {
                Button[] restored = buttons.Where(b => b != _image).ToArray();
                Buttons.SetValue(_startup, restored);

                Button selected = Selected?.GetValue(_startup) as Button;
                // If the menu had the image selected, the first visible and usable button takes
                // over. The event system's selection moves to it too if it was on the image.
                if (selected == _image)
                {
                    Button replacement = restored.FirstOrDefault(b =>
                        b && b.gameObject.activeInHierarchy && b.IsInteractable());
                    Selected.SetValue(_startup, replacement);
                    if (replacement && _image && EventSystem.current &&
                        EventSystem.current.currentSelectedGameObject == _image.gameObject)
                    {
                        replacement.Select();
                    }
                }
            }

            _startup = null;
            _image = null;
        }
    }
}
