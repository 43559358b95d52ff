/*
 * Classifies WPF keys for the viewer as navigation, event shortcut, alphanumeric or stop-play
 * keys, and maps F1 to F10 combined with Ctrl or Alt into 30 shortcut slots.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace ralvaTra.Signum.Data
{
    public static class FENVEZAKeys
    {
        /// <summary>
        /// Next and Prior are the WPF names for Page Down and Page Up.
        /// </summary>
        public static readonly Key[] NavigationKeys = new[]
            {
                Key.Right,
                Key.Left,
                Key.Next,
                Key.Prior,
                Key.Home,
                Key.End,
                Key.A,
                Key.D
            };

        public static readonly Key[] EventShortcutKeys = new[]
            {
                Key.F1,
                Key.F2,
                Key.F3,
                Key.F4,
                Key.F5,
                Key.F6,
                Key.F7,
                Key.F8,
                Key.F9,
                Key.F10
            };

        public static bool IsNavigationKey(Key key)
        {
            return NavigationKeys.Contains(key);
        }

        public static bool IsEventShortcutKey(this Key key)
        {
            return EventShortcutKeys.Contains(key);
        }

        /// <summary>
        /// F1 to F10 give 0 to 9; Ctrl adds 10 and Alt adds 20, read from live keyboard state, and
        /// Ctrl wins when both are down. E.g. Ctrl+F3 gives 12. A key outside the list returns -1
        /// with no offset.
        /// </summary>
        public static int GetEventShortcutKeyIndex(this Key key)
        {
            Boolean ctrlIsDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            Boolean altIsDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            Int32 addIndex = ctrlIsDown ? 10 : altIsDown ? 20 : 0;
            Int32 index = Array.FindIndex(EventShortcutKeys, k => k == key);
            if (index >= 0)
            {
                index = index + addIndex;
            }

            return index;
        }

        public static bool IsAlphanumericKey(Key key)
        {
            char character;
            return IsAlphanumericKey(key, out character);
        }

        public static bool IsAlphanumericKey(this Key key, out char character)
        {
            var res = false;
            string characterString = key.ToString();
            // Multi-character key names count only for digit-row and numpad digit keys, whose last
            // name character is the digit, e.g. NumPad7 gives '7' and D3 gives '3'.
            if (characterString.Length != 1)
            {
                res = Key.D0 <= key && key <= Key.D9 || Key.NumPad0 <= key && key <= Key.NumPad9;
            }
            else
            {
                // A single-character name counts only if that character is a word or whitespace
                // character.
                characterString = Regex.Replace(characterString, "[^\\w\\s]", string.Empty);
                res = characterString.Length == 1;
            }

            if (res)
            {
                character = characterString.Last();
            }
            else
            {
                character = '\0';
            }

            return res;
        }

        /// <summary>
        /// False for CapsLock and for the keys from NumLock to RightAlt in enum order, which are
        /// NumLock, Scroll and the Shift, Ctrl and Alt keys; true for every other key.
        /// </summary>
        public static bool IsStopPlayKey(Key key)
        {
            if (key < Key.NumLock || key > Key.RightAlt)
            {
                if (key != Key.CapsLock)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
