/*
 * Turns a communication failure into a localized caption and message and shows them in a modal
 * message box with only an OK button, unless the failure asks to be silent. Each listed failure
 * reason picks its own pair of resource strings. Exceptions, aborts and any reason without its own
 * case share the general error pair.
 */
using System.Windows;

using CydeNo.Services;

using Place = CydeNo.Services.Entities.Place.Place;

namespace CydeNo.UIComponents.Helper
{
    /// <summary>
    /// ErrorHelper 
    /// </summary>
    public static class ErrorHelper
    {
        public static void ShowErrorMessage(CommunicationFailure failure, string debugInfo = null)
        {
            // Returning here, before any string lookup, means a suppressed failure shows no dialog
            // at all.
            if (failure.SuppressMessage)
            {
                return;
            }
            string caption;
            string message;

            // Every branch, the default included, assigns both caption and message, which lets the
            // compiler accept their use in the Show call.
            switch (failure.Reason)
            {
                case CommunicationFailReason.CommunicationTimeout:
                    caption = i18n.LocalizedResourceStrings.COMMUNICATION_CONNECTION_TIMEOUT_CAPTION;
                    message = i18n.LocalizedResourceStrings.COMMUNICATION_CONNECTION_TIMEOUT_MESSAGE;
                    break;
                case CommunicationFailReason.CommunicationException:
                case CommunicationFailReason.CommunicationAborted:
                    caption = i18n.LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_CAPTION;
                    message = i18n.LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_MESSAGE;
                    break;
                case CommunicationFailReason.CommunicationNoNetwork:
                    caption = i18n.LocalizedResourceStrings.COMMUNICATION_NO_CONNECTION_CAPTION;
                    message = i18n.LocalizedResourceStrings.COMMUNICATION_NO_CONNECTION_MESSAGE;
                    break;
                case CommunicationFailReason.CommunicationNoRoaming:
                    caption = i18n.LocalizedResourceStrings.COMMUNICATION_NO_ROAMING_CAPTION;
                    message = i18n.LocalizedResourceStrings.COMMUNICATION_NO_ROAMING_MESSAGE;
                    break;
                case CommunicationFailReason.AddContentFailed:
                    caption = i18n.LocalizedResourceStrings.ADDCONTENT_ERROR_CAPTION;
                    message = i18n.LocalizedResourceStrings.ADDCONTENT_ERROR_MESSAGE;
                    break;
                // Any reason not matched above falls back to the same general text used for
                // exceptions and aborts, so the user still sees a dialog.
                default:
                    caption = i18n.LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_CAPTION;
                    message = i18n.LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_MESSAGE;
                    break;
            }
            // WPF's MessageBox.Show blocks the calling thread until the user dismisses the dialog.
            MessageBox.Show(message, caption, MessageBoxButton.OK);
        }
    }
}
