/*
 * Recognizes an Enter press from a key event, accepting either the Enter key or the raw platform
 * key code 10.
 */
using System.Windows.Input;

namespace HERE.Account.Phone.Pages.Helpers
{
    /// <summary>
    /// Helper class to manage handling of some specific keys.
    /// </summary>
    public static class KeyHandlingHelper
    {
        public static bool IsEnterKey(KeyEventArgs e)
        {
            return (e.Key == Key.Enter) || (e.PlatformKeyCode == 10);
        }
    }
}
